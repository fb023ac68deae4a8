/*
 * Holds certificate bytes and an optional signer ID; both arrays are kept and handed out by
 * reference, not copied.
 */
namespace Calrefen.EPass.Certificates
{
    public class RawCertificate
    {
        private byte[] rawData;

        private byte[] signerID;

        /// <summary>
        /// Leaves signerID null, so SignerID then returns null.
        /// </summary>
        internal RawCertificate(byte[] binaryData)
        {
            rawData = binaryData;
        }

        internal RawCertificate(byte[] binaryData, byte[] signerID)
        {
            rawData = binaryData;
            this.signerID = signerID;
        }

        public byte[] RawData
        {
            get { return rawData; }
        }

        public byte[] SignerID
        {
            get { return signerID; }
        }
    }
}
