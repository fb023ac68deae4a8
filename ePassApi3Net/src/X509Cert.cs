/*
 * Wraps one X.509 item of the certificate store, which can be reached by index, by raw bytes or by
 * a native handle. It exposes the item's child certificates and the parts of its subject and
 * issuer names. Counting and child lookups go through ePassNative using the object's own handle.
 * The name properties read named string fields through the base class.
 */
using System;
using Calrefen.EPass.Types;
using Calrefen.EPass;
using Calrefen.ePassInternal;
using System.Collections.Generic;

namespace Calrefen.ePass
{
    public sealed class X509Cert : CertObject
    {
        public X509Cert(Byte[] data) : base(CertItemType.X509, data) { }
        public X509Cert(Int32 index) : base(CertItemType.X509, index) { }
        internal X509Cert(IntPtr handle) : base(CertItemType.X509, handle) { }

        #region Getters

        public int ChildCount
        {
            get
            {
                int count = 0;
                // type is only a ref slot for the native call; its starting value Any is replaced
                // or ignored, and only count is returned.
                CertItemType type = CertItemType.Any;
                ePassNative.AssertApi3(ePassNative.ePassCertStoreGetInfo(Handle, ref type, ref count));
                return count;
            }
        }

        public X509Cert GetChild(int index)
        {
            IntPtr itemHandle = IntPtr.Zero;
            ePassNative.AssertApi3(ePassNative.ePassCertStoreGetChild(Handle, index, ref itemHandle));
            return new X509Cert(itemHandle);
        }

        public IEnumerable<X509Cert> Childs
        {
            get
            {
                // ChildCount is a native call and is evaluated again on each pass, unlike
                // CertStore's iterators, which read their count once.
                for (int i = 0; i < ChildCount; i++)
                  yield return GetChild(i);
            }
        }

        public string SubjectCountry { get { return GetString("SubjectCountry"); } }
        public string SubjectOrganization { get { return GetString("SubjectOrganization"); } }
        public string SubjectOrganizationUnit { get { return GetString("SubjectOrganizationUnit"); } }
        public string SubjectCommon { get { return GetString("SubjectCommon"); } }
        public string IssuerCountry { get { return GetString("IssuerCountry"); } }
        public string IssuerOrganization { get { return GetString("IssuerOrganization"); } }
        public string IssuerOrganizationUnit { get { return GetString("IssuerOrganizationUnit"); } }
        public string IssuerCommon { get { return GetString("IssuerCommon"); } }
        #endregion
    }
}
