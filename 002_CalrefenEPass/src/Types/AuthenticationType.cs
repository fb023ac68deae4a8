namespace Calrefen.EPass.Types
{
    public enum AuthenticationType
    {
        /// <summary>
        /// Passport.Authenticate does nothing for Plain; only BAC and PACE are handled.
        /// </summary>
        Plain = 0,
        // Basic-Access-Control
        BAC = 1,
        // Password-Authenticated Connection Establishment
        PACE = 2
    }
}
