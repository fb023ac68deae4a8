using System;

namespace Calrefen.EPass
{
    /// <summary>
    /// Bit values meant to be combined. Normal (0xFFFF) covers the low 16 bits, so it includes
    /// Config through Performance but not Keys, APDUs or Internal. Everything (~0) sets all bits,
    /// which is -1 as an int.
    /// </summary>
    [Obsolete("Logging is handled by API internally")]
    public enum LogFlag
    {
        /// <summary>
        /// Disables the log.
        /// </summary>
        Nothing = 0,
        /// <summary>
        /// Logs configuration like antenna timing parameters.
        /// </summary>
        Config = 1,
        /// <summary>
        /// This level is currently not in use, it will log API function calls.
        /// </summary>
        Operations = 2,
        /// <summary>
        /// Logs messages of the authentication such as authentication parameters and results.
        /// </summary>
        Authentication = 4,
        /// <summary>
        /// Writes performance information to log file which helps to find bottlenecks in communication.
        /// </summary>
        Performance = 8,
        /// <summary>
        /// Combines all levels above.
        /// </summary>
        Normal = 0xFFFF,
        /// <summary>
        /// Logs decryption and mac keys as well as session keys.
        /// </summary>
        Keys = 0x10000,
        /// <summary>
        /// Logs APDUs that are send and received by the API.
        /// </summary>
        APDUs = 0x20000,
        /// <summary>
        /// Logs messages that are only for internal debugging purpose.
        /// </summary>
        Internal = 0x1000000,
        /// <summary>
        /// Equals everything above.
        /// </summary>
        Everything = ~0,
    }

}
