using System;
using System.Collections.Generic;
using System.Linq;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// Retrieve information about a certificate (CVCert), 
    /// which often is an element of the certificate chain of a documents EF.SOD.
    /// </summary>
    public sealed class CVCert : CertObject
    {
        /// <summary>
        /// Creates a new CVCert instance from raw data.
        /// </summary>
        /// <param name="data">Raw data of the certificate.</param>
        public CVCert(Byte[] data)
            : base(CertItemType.CV, data)
        { }

        /// <summary>
        /// Access a stored CVCert from database by index.
        /// </summary>
        /// <param name="index">The index inside a 0 based indexed list.</param>
        public CVCert(int index)
            : base(CertItemType.CV, index)
        { }

        /// <summary>
        /// Creates and returns a CVCert instance from an internal handle.
        /// </summary>
        /// <param name="handle">The internal handle.</param>
        internal CVCert(IntPtr handle)
            : base(CertItemType.CV, handle)
        { }

        /// <summary>
        /// Retrieve the number of child certificates contained by this CVCert.
        /// </summary>
        public int ChildCount
        {
            // The type output of the info call is not used here; only the count is returned.
            get
            {
                int cnt = 0;
                CertItemType type = CertItemType.Any;
                // Asks the native store for the number of children of this certificate.
                ePassNative.AssertApi3(ePassNative.ePassCertStoreGetInfo(base.Handle, ref type, ref cnt));
                return cnt;
            }
        }

        /// <summary>
        /// Retrieve a certain child certificate from a CVCert's child list by index.
        /// </summary>
        /// <param name="index">The index inside a 0 based indexed list.</param>
        /// <returns>A sub CVCert instance.</returns>
        public CVCert GetChild(int index)
        {
            IntPtr chandle = IntPtr.Zero;
            // The child index must be lower than ChildCount; native failure throws through
            // AssertApi3.
            ePassNative.AssertApi3(ePassNative.ePassCertStoreGetChild(Handle, index, ref chandle));
            return new CVCert(chandle);
        }

        /// <summary>
        /// Iterate the child CVCert instances of this CVCert.
        /// </summary>
        public IEnumerable<CVCert> Childs
        {
            // The count is read once before the loop, so changes to the store during iteration are
            // not seen.
            get { for (int i = 0, m = ChildCount; i < m; ++i) yield return GetChild(i); yield break; }
        }

        #region PROPERTIES

        /// <summary>
        /// The private key of this CVCert.
        /// </summary>
        public byte[] PrivateKey
        {
            get { return GetBlob("PrivateKey"); }
            // The value is passed to the native map as is; whether it is kept or checked is up to
            // the native layer.
            set { Set("PrivateKey", value); }
        }

        /// <summary>
        /// Apparent certificate issuer public key reference of this CVCert.
        /// </summary>
        public String AuthorityReference
        {
            get { return GetString("AuthorityReference"); }
        }

        /// <summary>
        /// Apparent certificate subject public key reference of this CVCert.
        /// </summary>
        public String HolderReference
        {
            get { return GetString("HolderReference"); }
        }

        /// <summary>
        /// Valid from date of this CVCert.
        /// </summary>
        public String EffectiveDate
        {
            get { return GetString("EffectiveDate"); }
        }

        /// <summary>
        /// Valid to date of this CVCert.
        /// </summary>
        public String ExpiryDate
        {
            get { return GetString("ExpiryDate"); }
        }

        /// <summary>
        /// Used hash algorithm to hash chip information.
        /// </summary>
        public String HashAlgorithm
        {
            get { return GetString("HashAlgorithm"); }
        }

        /// <summary>
        /// Purpose this CVCert is valid for.
        /// </summary>
        public String HolderRole
        {
            get { return GetString("HolderRole"); }
        }

        /// <summary>
        /// Levels of authorisation this CVCert grants.
        /// </summary>
        public String TerminalType
        {
            get { return GetString("TerminalType"); }
        }
        #endregion
    }
}
