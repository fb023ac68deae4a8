/*
 * Exposes chip capability flags and EAC versions read from a native map entry.
 */
namespace Calrefen.ePass
{
    public class ChipInfo : MapObject
    {
        internal ChipInfo(PropertyInfo info) : base(info) { }

        /// <summary>
        /// A missing AAAvailable key counts as 0, so the flag reads false.
        /// </summary>
        public bool ActiveAuthenticationAvailable { get { return GetInt("AAAvailable", 0) != 0; } }
        /// <summary>
        /// GetInt(...).Value throws InvalidOperationException when the key is absent, so the three
        /// version getters need their key to be present.
        /// </summary>
        public EACVersion ChipAuthenticationVersion { get { return (EACVersion)GetInt("CAVersion").Value; } }
        public EACVersion TerminalAuthenticationVersion { get { return (EACVersion)GetInt("TAVersion").Value; } }
        public EACVersion EACVersion { get { return (EACVersion)GetInt("EACVersion").Value; } }
    }
}
