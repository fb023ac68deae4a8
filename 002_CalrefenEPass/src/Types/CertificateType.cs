namespace Calrefen.EPass.Types
{
    public enum CertificateType
    {
        /// <summary>
        /// Zero is Unknown, so an unset value reads as Unknown.
        /// </summary>
        Unknown = 0,
        X509 = 1,
        CV = 2,
    }
}
