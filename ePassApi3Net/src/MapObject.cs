/*
 * Wraps a native map handle with typed setters and getters keyed by string. Each setter forwards
 * to the native call that matches its value type and passes any failure to AssertApi3. Each getter
 * passes PropertyNotFound as the tolerated result and returns null, a caller default or
 * ItemType.None for an absent key. Nested maps and lists are reached through GetPropertyInfo,
 * which pairs this handle with a key for the wrapper to build on. Record classes such as
 * CertificateInfo derive from MapObject and read their fields through these getters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    public class MapObject : PropertyObject
    {
        public const string IDENTIFIER = "Map";

        /// <summary>
        /// Creates an empty native map through ePassGetHandle with the Map identifier.
        /// </summary>
        public MapObject() : base(ItemType.Map)
        {
            var handle = IntPtr.Zero;
            ePassNative.AssertApi3(ePassNative.ePassGetHandle(IDENTIFIER, 0, ref handle));
            Handle = handle;
        }
        /// <summary>
        /// The unmanaged flag is only forwarded to the base constructor.
        /// </summary>
        internal MapObject(IntPtr handle, bool unmanaged = false) : base(handle, ItemType.Map, unmanaged) { }

        internal MapObject(PropertyInfo info) : base(info) { }
        internal MapObject(IndexedInfo info) : base(info) { }

        public void Set(string key, string value)
        {
            ePassNative.AssertApi3(ePassNative.ePassMapSetPropertyString(Handle,
                key, value));
        }

        public void Set(string key, int value)
        {
            ePassNative.AssertApi3(ePassNative.ePassMapSetPropertyInt(Handle,
                key, value));
        }

        public void Set(string key, long value)
        {
            ePassNative.AssertApi3(ePassNative.ePassMapSetPropertyBigInt(Handle,
                key, value));
        }

        /// <summary>
        /// Booleans are stored as int 1 or 0, and GetBool reads any nonzero int as true, so Set(k,
        /// true) followed by GetBool(k) gives true.
        /// </summary>
        public void Set(string key, bool value)
        {
            ePassNative.AssertApi3(ePassNative.ePassMapSetPropertyInt(Handle,
                key, value ? 1 : 0));
        }

        public void Set(string key, double value)
        {
            ePassNative.AssertApi3(ePassNative.ePassMapSetPropertyDouble(Handle,
                key, value));
        }

        /// <summary>
        /// value must be non-null, because its Length becomes the native size argument.
        /// </summary>
        public void Set(string key, byte[] value)
        {
            ePassNative.AssertApi3(ePassNative.ePassMapSetPropertyBLOB(Handle,
                key, value, value.Length));
        }

        /// <summary>
        /// Only the child's native handle is passed; the child wrapper itself is not stored in this
        /// map.
        /// </summary>
        public void Set(string key, MapObject value)
        {
            ePassNative.AssertApi3(ePassNative.ePassMapSetPropertyItem(Handle,
                key, value.Handle));
        }

        public void Set(string key, ListObject value)
        {
            ePassNative.AssertApi3(ePassNative.ePassMapSetPropertyItem(Handle,
                key, value.Handle));
        }

        /// <summary>
        /// Reads through a pointer to the native text and copies valueLen bytes as ANSI, so the
        /// result is a separate managed string.
        /// </summary>
        public string GetString(string key)
        {
            var valuePtr = IntPtr.Zero;
            var valueLen = 0;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyStringPointer(Handle,
                key, ref valuePtr, ref valueLen), Result.PropertyNotFound))
                return null;

            return Marshal.PtrToStringAnsi(valuePtr, valueLen);
        }

        /// <summary>
        /// Uses two calls: the first, with a null buffer, gets the required length, and the second
        /// fills a StringBuilder with that capacity; the JSON properties use this path.
        /// </summary>
        protected string GetStringBuffer(string key)
        {
            var valueLen = 0;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyString(Handle,
                key, null, ref valueLen), Result.PropertyNotFound))
                return null;

            var buffer = new StringBuilder(valueLen);
            ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyString(Handle, key, buffer, ref valueLen));

            return buffer.ToString();
        }

        public int? GetInt(string key)
        {
            var result = 0;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyInt(Handle,
                key, ref result), Result.PropertyNotFound))
                return null;

            return result;
        }

        public long? GetBigInt(string key)
        {
            var result = 0L;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyBigInt(Handle,
                key, ref result), Result.PropertyNotFound))
                return null;

            return result;
        }

        /// <summary>
        /// Same lookup as GetInt(string), but returns deft for an absent key; for example,
        /// GetInt("Match", -1) gives -1 when Match is missing. Other failures still go to
        /// AssertApi3.
        /// </summary>
        protected int GetInt(string key, int deft)
        {
            var result = 0;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyInt(Handle,
                key, ref result), Result.PropertyNotFound))
                return deft;

            return result;
        }

        protected long GetBigInt(string key, long deft)
        {
            var result = 0L;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyBigInt(Handle,
                key, ref result), Result.PropertyNotFound))
                return deft;

            return result;
        }

        /// <summary>
        /// Reads the int property: 0 gives false, any other value gives true, and an absent key
        /// gives null.
        /// </summary>
        public bool? GetBool(string key)
        {
            var result = 0;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyInt(Handle,
                key, ref result), Result.PropertyNotFound))
                return null;

            return result != 0;
        }

        public double? GetDouble(string key)
        {
            var result = 0.0;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyDouble(Handle,
                key, ref result), Result.PropertyNotFound))
                return null;

            return result;
        }

        public byte[] GetBlob(string key)
        {
            var blobPtr = IntPtr.Zero;
            var blobLen = 0;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyBLOBPointer(Handle,
                key, ref blobPtr, ref blobLen), Result.PropertyNotFound))
                return null;

            // As in the list version, an empty blob comes back as null rather than as an empty
            // array.
            if (blobPtr == IntPtr.Zero || blobLen == 0)
                return null;

            var result = new byte[blobLen];
            Marshal.Copy(blobPtr, result, 0, blobLen);
            return result;
        }

        /// <summary>
        /// Returns ItemType.None for an absent key, and the element count reported natively is
        /// discarded. This adds a string-parameter overload beside object.GetType rather than
        /// replacing it.
        /// </summary>
        public ItemType GetType(string key)
        {
            var type = ItemType.None;
            var count = 0;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyInfo(Handle,
                key, ref type, ref count), Result.PropertyNotFound))
                return ItemType.None;

            return type;
        }

        /// <summary>
        /// Both JSON forms are read as map properties named prettyJSON and JSON through the
        /// buffer-copy path.
        /// </summary>
        public string prettyJSON
        {
            get { return GetStringBuffer("prettyJSON"); }
        }

        public string JSON
        {
            get { return GetStringBuffer("JSON"); }
        }

        /// <summary>
        /// index runs from 0 to Size - 1; an index reported as not found gives null.
        /// </summary>
        public string GetKey(int index)
        {
            var keyPtr = IntPtr.Zero;
            var keyLen = 0;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetKeyPointer(Handle, index, ref keyPtr, ref keyLen), Result.PropertyNotFound))
                return null;

            return Marshal.PtrToStringAnsi(keyPtr, keyLen);
        }

        /// <summary>
        /// Lazy: each key is fetched only as the enumeration advances.
        /// </summary>
        public IEnumerable<string> Keys
        {
            get
            {
                for (int i = 0; i < Size; ++i)
                {
                    yield return GetKey(i);
                }
            }
        }

        /// <summary>
        /// Returns null for an absent key; otherwise returns a PropertyInfo holding this map's
        /// handle, the entry's type and the key, which the MapObject and ListObject constructors
        /// accept.
        /// </summary>
        internal PropertyInfo GetPropertyInfo(string key)
        {
            var type = ItemType.None;
            var count = 0;
            if (ePassNative.AssertApi3(ePassNative.ePassMapGetPropertyInfo(Handle,
                key, ref type, ref count), Result.PropertyNotFound))
                return null;

            return new PropertyInfo(Handle, type, key);
        }

        public MapObject GetMapObject(string key)
        {
            var info = GetPropertyInfo(key);
            if (info == null)
                return null;

            // The entry's type is not checked; the caller decides whether to read it as a map or a
            // list.
            return new MapObject(info);
        }

        public ListObject GetListObject(string key)
        {
            var info = GetPropertyInfo(key);
            if (info == null)
                return null;

            return new ListObject(info);
        }
    }
}
