namespace Calrefen.EPass.Types
{
    public class PassportFlags
    {
        private bool activateAuthenticationSupported;

        private bool extendedAccessControlSupported;

        /// <summary>
        /// Values are fixed at construction, and the type has no setters.
        /// </summary>
        internal PassportFlags(bool activeAuthenticationSupport, bool extendedAccessControllSupport)
        {
            activateAuthenticationSupported = activeAuthenticationSupport;
            extendedAccessControlSupported = extendedAccessControllSupport;
        }

        public bool ActivteAuthenticationSupported
        {
            get { return activateAuthenticationSupported; }
        }

        public bool ExtendedAccessControlSupported
        {
            get { return extendedAccessControlSupported; }
        }

        /// <summary>
        /// Booleans print as True or False, e.g. "ActiveAuthenticationSupport: True
        /// /ExtendedAccessControlSupport: False".
        /// </summary>
        public override string ToString()
        {
            return "ActiveAuthenticationSupport: " + activateAuthenticationSupported + " /ExtendedAccessControlSupport: " + extendedAccessControlSupported;
        }
    }
}
