using Calrefen.SwipeReaderVcomAPI;
using SwipeDemo.Utils;
using System;

namespace SwipeDemo.Controller
{
    /// <summary>
    /// The swipe reader: its SITA frames (config key ScannerPort), its buzzer through the VCOM
    /// control channel that ConnectThread opens, and the scan settings.
    /// </summary>
    class Scanner : SitaPort<Scanner>
    {
        public static SwipeSettings Settings { get; } = new SwipeSettings { ScanRfid = Convert.ToBoolean(Config.GetConfig("ScanRfid")) };

        public static void UseBuzzerGood()
        {
            MPR8200Vcom_ApiIntf.VComUseBuzzerIndicator(MPR8200Vcom_ApiIntf.Buzzer_SINGLE_BEEP);
        }

        public static void UseBuzzerBad()
        {
            MPR8200Vcom_ApiIntf.VComUseBuzzerIndicator(MPR8200Vcom_ApiIntf.Buzzer_TRIPPLE_BEEP);
        }
    }
}
