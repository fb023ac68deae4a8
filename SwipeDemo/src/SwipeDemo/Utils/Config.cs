using System.Configuration;

namespace SwipeDemo.Utils
{
    /// <summary>
    /// The program's appSettings: DDADeviceName, ScanRfid, VcomVendorId/VcomProductId (the swipe
    /// reader's control channel), ScannerPort and BarcodeGunPort (serial ports of the SITA frames).
    /// </summary>
    static class Config
    {
        /// <summary>The setting, or null when it is missing.</summary>
        public static string GetConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>The setting; throws when it is missing.</summary>
        public static string GetConfigEx(string key)
        {
            return GetConfig(key) ?? throw new ConfigurationErrorsException("Setting " + key + " is missing");
        }
    }
}
