using System;

namespace Calrefen.ePass
{
    /// <summary>
    /// Detailed information of a TAData object.
    /// </summary>
    public class TADataInfo : CustomInterfaceInfoBase
    {
        internal TADataInfo(IntPtr sender, IntPtr handle)
            : base(sender, handle)
        { }

        /// <summary>
        /// Authority description strings available inside the passport's database.
        /// </summary>
        public ListObject AuthorityReferences { get { return GetListObject("AuthorityReferences"); } }

        /// <summary>
        /// An empty list that must be filled during execution of the Get-Cert-Chain handler with the certificate chain.
        /// </summary>
        public ListObject CertificateChain { get { return GetListObject("CertificateChain"); } set { Set("CertificateChain", value); } }

        /// <summary>
        /// Likely the chain already held by the passport, compared with CertificateChain, which the
        /// handler fills in.
        /// </summary>
        public ListObject StoredCertificateChain { get { return GetListObject("StoredCertificateChain"); } }
        public byte[] SignatureAlgorithmIdentifier { get { return GetBlob("SignatureAlgorithmIdentifier"); } }

        /// <summary>
        /// The handler writes its choice here; assigning null throws, because .Value is read.
        /// </summary>
        public int? SelectedAuthorityReference { get { return GetInt("SelectedAuthorityReference"); } set { Set("SelectedAuthorityReference", value.Value); } }
        public byte[] HolderReference { get { return GetBlob("HolderReference"); } }
        public byte[] Challenge { get { return GetBlob("Challenge"); } }
        public byte[] HashedChallenge { get { return GetBlob("HashedChallenge"); } }
        public byte[] CalculatedSignature { get { return GetBlob("CalculatedSignature"); } }
        /// <summary>
        /// Set by the Sign-Challenge handler to return the signature it computed.
        /// </summary>
        public byte[] Signature { get { return GetBlob("Signature"); } set { Set("Signature", value); } }
    }
}
