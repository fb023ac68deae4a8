namespace Calrefen.EPass.Types
{
    public enum CertificateHolderRole
    {
        Terminal = 0,
        ForeignDV = 1,
        DomesticDV = 2,
        CVCA = 3,
        /// <summary>
        /// Unknown is 4, not 0, so default(CertificateHolderRole) is Terminal.
        /// </summary>
        Unknown = 4
    }
}
