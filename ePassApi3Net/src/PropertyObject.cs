/*
 * Owns one native item handle, taken directly or looked up from a parent map by name or a parent
 * list by index. Dispose releases it unless the object was marked unmanaged. Size asks the native
 * side again on every read.
 */
using System;
using Calrefen.EPass.Types;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    public class PropertyObject : IDisposable
    {
        public IntPtr Handle { get; protected set; }
        public int Size
        {
            get
            {
                ItemType type = ItemType.None;
                int size = 0;
                ePassNative.AssertApi3(ePassNative.ePassItemGetInfo(Handle, ref type, ref size));
                return size;
            }
        }
        public ItemType Type { get; private set; }

        /// <summary>
        /// Only the handle constructor can set this; the lookup constructors leave it false, so
        /// their handles are destroyed on Dispose.
        /// </summary>
        internal bool Unmanaged { get; private set; }    // Unmanaged Handle call not destroy handle

        internal PropertyObject(ItemType type)
        {
            Handle = IntPtr.Zero;
            Type = type;
        }

        internal PropertyObject(IntPtr handle, ItemType type, bool unmanaged = false)
        {
            Handle = handle;
            Type = type;
            Unmanaged = unmanaged;
        }

        internal PropertyObject(PropertyInfo info)
        {
            IntPtr handle = IntPtr.Zero;
            ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyHandle(info.Handle, info.Name, ref handle));
            Handle = handle;
            Type = info.Type;
        }

        internal PropertyObject(IndexedInfo info)
        {
            IntPtr handle = IntPtr.Zero;
            ePassNative.AssertApi3(ePassNative.ePassListGetIndexedHandle(info.Handle, info.Index, ref handle));
            Handle = handle;
            Type = info.Type;
        }
        #region Dispose

        public void Dispose()
        {
            // Setting Handle to zero afterwards makes repeated Dispose calls do nothing. No
            // finalizer is declared, so a handle that is never disposed is never released here.
            if (!Unmanaged && Handle != IntPtr.Zero)
            {
                ePassNative.ePassDestroyHandle(Handle);
                Handle = IntPtr.Zero;
            }
        }
        #endregion
    }
}
