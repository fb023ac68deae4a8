/*
 * Builds a 32-bit settings word for the native API by OR-ing flag values together. AddFlag can
 * only add bits; assigning Value replaces the whole word.
 */
using System;

namespace Calrefen.EPass.Types
{
    public class ApiSettings
    {
        private UInt32 value;

        public ApiSettings()
        {
            value = 0;
        }

        public ApiSettings(SettingsFlag[] flags)
        {
            // A null array throws here; duplicate flags are harmless, since OR-ing the same bit
            // twice changes nothing.
            foreach(SettingsFlag flag in flags)
            {
                value |= (uint)flag;
            }
        }

        public void AddFlag(SettingsFlag flag)
        {
            value |= (uint)flag;
        }

        /// <summary>
        /// The value which will be transmitted to the native API
        /// </summary>
        public UInt32 Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
    }
}
