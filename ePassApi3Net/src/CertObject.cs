using System;
using System.Linq;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// All detailed certification types derived from this base class.
    /// Provides specific data from this certification and allows deletion from internal database.
    /// </summary>
    public class CertObject : MapObject
    {
        /// <summary>
        /// All CertObjects shares this identifier for special type checking.
        /// </summary>
        public const string IDENTIFIER = "AnyCertType";

        /// <summary>
        /// Returns the concrete type of this certification object instance.
        /// </summary>
        public CertItemType CertType { get; protected set; }

        /// <summary>
        /// Creates a new CertObject of special type with raw data from internal certification database.
        /// </summary>
        /// <param name="type">The concrete type of the object.</param>
        /// <param name="data">The raw data of the object.</param>
        protected CertObject(CertItemType type, byte[] data)
            : base(IntPtr.Zero, true)
        {
            IntPtr handle = IntPtr.Zero;
            // Throws when the native call fails, so no object is ever built around an invalid
            // handle. A null data array throws before the native call.
            ePassNative.AssertApi3(ePassNative.ePassGetCertHandle(type, data, data.Length, ref handle));
            base.Handle = handle;
            this.CertType = type;
        }

        /// <summary>
        /// Opens an entry that is already in the store by position rather than parsing new data.
        /// </summary>
        protected CertObject(CertItemType type, int index)
            : base(IntPtr.Zero, true)
        {
            IntPtr handle = IntPtr.Zero;
            ePassNative.AssertApi3(ePassNative.ePassCertStoreGetHandle(type, index, ref handle));
            base.Handle = handle;
            this.CertType = type;
        }

        /// <summary>
        /// Wraps an existing native handle, for example a child returned by the store, without
        /// another lookup.
        /// </summary>
        internal CertObject(CertItemType type, IntPtr handle)
            : base(handle, true)
        {
            this.CertType = type;
        }

        #region CERTIFICATE OBJECT PROPERTIES

        /// <summary>
        /// Gets or Sets (only on masterlists) the raw binary data of this certification object.
        /// </summary>
        public byte[] Data
        {
            get { return GetBlob("Data"); }
            // Only master lists accept this value; for other types the native layer decides how a
            // write is handled.
            set { Set("Data", value); }
        }

        /// <summary>
        /// Gets the country reference of this certification object.
        /// </summary>
        public String Country
        {
            get { return GetString("Country"); }
        }

        /// <summary>
        /// Gets the detailed string representation of this certification object.
        /// </summary>
        public String Info
        {
            get { return GetString("Info"); }
        }
        #endregion

        #region ACTIONS (ePass 3.1.8+)

        /// <summary>
        /// Delete this object and all certifications contained, if it is a master list.
        /// </summary>
        public void Delete()
        {
            // Removes the entry from the native store. The handle is zeroed afterwards, so no
            // later call reuses the destroyed one.
            ePassNative.AssertApi3(ePassNative.ePassDestroyHandle(base.Handle));
            base.Handle = IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// Returns the detailed information string of this certificate.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return GetString("Info");
        }
    }
}
