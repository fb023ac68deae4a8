/*
 * Records whether a passport supports active authentication and extended access control, as two
 * booleans set once by the constructor.
 */
namespace Calrefen.EPass.Types
{
    public class PassportFlags
    {
        private bool activeAuthenticationSupported;

        private bool extendedAccessControlSupported;

        internal PassportFlags(bool activeAuthenticationSupport, bool extendedAccessControlSupport)
        {
            activeAuthenticationSupported = activeAuthenticationSupport;
            extendedAccessControlSupported = extendedAccessControlSupport;
        }

        public bool ActivteAuthenticationSupported
        {
            get { return activeAuthenticationSupported; }
        }

        public bool ExtendedAccessControlSupported
        {
            get { return extendedAccessControlSupported; }
        }

        public override string ToString()
        {
            // Booleans print as True or False, for example "ActiveAuthenticationSupport: True
            // /ExtendedAccessControlSupport: False".
            return "ActiveAuthenticationSupport: " + activeAuthenticationSupported + " /ExtendedAccessControlSupport: " + extendedAccessControlSupported;
        }
    }
}
