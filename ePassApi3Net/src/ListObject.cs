/*
 * Wraps a native list handle with index-based reads and writes. Scalar reads copy native data into
 * managed strings or arrays. Nested elements are reached through GetIndexedInfo, which turns a
 * not-found index into null and otherwise wraps the list handle and index in an IndexedInfo for a
 * MapObject or ListObject to build on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    public class ListObject : PropertyObject
    {
        public const string IDENTIFIER = "List";

        /// <summary>
        /// Creates a new empty native list by asking ePassGetHandle for the List identifier and
        /// storing the returned handle.
        /// </summary>
        public ListObject() : base(ItemType.List)
        {
            var handle = IntPtr.Zero;
            ePassNative.AssertApi3(ePassNative.ePassGetHandle(IDENTIFIER, 0, ref handle));
            Handle = handle;
        }
        internal ListObject(IntPtr handle) : base(handle, ItemType.List) { }

        internal ListObject(PropertyInfo info) : base(info) { }
        internal ListObject(IndexedInfo info) : base(info) { }

        public void Set(int index, byte[] value)
        {
            // value must not be null, because its Length is read before the native call.
            ePassNative.AssertApi3(ePassNative.ePassListSetIndexedBLOB(Handle, index, value, value.Length));
        }

        public string GetString(int index)
        {
            var valuePtr = IntPtr.Zero;
            var valueLen = 0;
            ePassNative.AssertApi3(ePassNative.ePassListGetIndexedStringPointer(Handle, index,
                ref valuePtr, ref valueLen));

            // Copies exactly valueLen bytes as ANSI text; a missing index is not tolerated here
            // and goes straight to AssertApi3.
            return Marshal.PtrToStringAnsi(valuePtr, valueLen);
        }

        public byte[] GetBlob(int index)
        {
            var blobPtr = IntPtr.Zero;
            var blobLen = 0;
            ePassNative.AssertApi3(ePassNative.ePassListGetIndexedBLOBPointer(Handle, index,
                ref blobPtr, ref blobLen));

            // An empty blob is reported as null, not as a zero-length array; otherwise the bytes
            // are copied, so the result does not depend on the native buffer.
            if (blobPtr == IntPtr.Zero || blobLen == 0)
                return null;

            var result = new byte[blobLen];
            Marshal.Copy(blobPtr, result, 0, blobLen);
            return result;
        }

        public IEnumerable<string> asStrings()
        {
            for (int i = 0; i < Size; ++i)
            {
                yield return GetString(i);
            }
        }

        internal IndexedInfo GetIndexedInfo(int index)
        {
            var type = ItemType.None;
            var count = 0;
            var res = ePassNative.ePassListGetIndexedInfo(Handle, index,
                ref type, ref count);

            // Only PropertyNotFound becomes null, and any other failure goes to AssertApi3; the
            // reported count is not used.
            if (res == Result.PropertyNotFound)
                return null;

            if (res != Result.Succeeded)
                ePassNative.AssertApi3(res);

            return new IndexedInfo(Handle, type, index);
        }

        public MapObject GetMapObject(int index)
        {
            var info = GetIndexedInfo(index);
            if (info == null)
                return null;

            // The element's type is not checked before it is wrapped as a map.
            return new MapObject(info);
        }

        public ListObject GetListObject(int index)
        {
            var info = GetIndexedInfo(index);
            if (info == null)
                return null;

            return new ListObject(info);
        }
    }
}
