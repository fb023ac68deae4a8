/*
 * Read-only view of one certificate's entries in a native property map. Each getter looks up a
 * fixed key when called and returns null if that key is absent, so nothing is cached and every
 * access queries the native map again.
 */
namespace Calrefen.ePass
{
    public class CertificateInfo : MapObject
    {
        internal CertificateInfo(PropertyInfo info) : base(info) { }

        public string Issuer { get { return GetString("Issuer"); } }
        public byte[] IssuerRaw { get { return GetBlob("IssuerRaw"); } }
        public string CountryCode { get { return GetString("CountryCode"); } }
        /// <summary>
        /// The blob getters return a new copy of the native bytes, or null when the key is absent
        /// or the blob is empty.
        /// </summary>
        public byte[] SerialNumber { get { return GetBlob("SerialNumber"); } }
        public string Subject { get { return GetString("Subject"); } }
        public string SignatureAlgorithm { get { return GetString("SignatureAlgorithm"); } }
        public string ValidFrom { get { return GetString("ValidFrom"); } }
        public string ValidUntil { get { return GetString("ValidUntil"); } }
        public byte[] AuthorityKeyIdentifier { get { return GetBlob("AuthorityKeyIdentifier"); } }
        public byte[] Data { get { return GetBlob("Data"); } }
    }
}
