namespace Calrefen.EPass.Types
{
    public enum CertificateValidity
    {
        /// <summary>
        /// Valid is 0, so an unset value reads as Valid.
        /// </summary>
        Valid = 0,
        Invalid = 1,
        NotYetValid = 2,
        Unknown = 3
    }
}
