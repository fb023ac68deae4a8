using System;

namespace Calrefen.EPass.Types
{
    public enum SettingsFlag
    {
        /// <summary>
        /// Bit values that ApiSettings ORs together. Obsolete with false only warns.
        /// </summary>
        [Obsolete("Moved to configuration file. See documentation.", false)]
        AutoAntennaConfig = 0x01,
        [Obsolete("Moved to configuration file. See documentation.", false)]
        UsePentaAutoAntennaConfig = 0x02
    }
}
