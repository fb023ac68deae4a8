namespace Calrefen.EPass.Types
{
    public enum AccessProtocol
    {
        Plain = 0,
        BAC = 1,
        PACE = 2,
        /// <summary>
        /// BAP has no AuthenticationType counterpart, so Authenticate cannot request it.
        /// </summary>
        BAP = 3
    }
}
