/*
 * Holds what was read about a passport's EAC version, access protocol and flags. The constructor
 * sets them once and the getters expose them read-only. ToString joins all three into one line for
 * display.
 */
using Calrefen.EPass.Types;

namespace Calrefen.EPass
{
    public class PassportInformation
    {
        private EacVersion eacVersion;

        private PassportFlags flags;

        private AccessProtocol accessProtocol;

        internal PassportInformation(EacVersion eacVersion, AccessProtocol accessProtocol, PassportFlags flags)
        {
            this.eacVersion = eacVersion;
            this.accessProtocol = accessProtocol;
            this.flags = flags;
        }

        public EacVersion EacVersion
        {
            get { return eacVersion; }
        }

        public PassportFlags PassportFlags
        {
            get { return flags; }
        }

        public AccessProtocol AccessProtocol
        {
            get { return accessProtocol; }
        }

        public override string ToString()
        {
            // Flags is checked explicitly and printed as the word null when missing, so ToString
            // does not throw on it.
            return "EacVersion: " + eacVersion + " /Flags: " + (flags != null ? flags.ToString() : "null") + " /AccessProtocol: " + accessProtocol;  
        }
    }
}
