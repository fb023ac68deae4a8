/*
 * Every query and indicator call runs between VComOpen and VComClose, and the info objects are
 * disposed before the indicator calls. The exit code is 1 when opening fails or either indicator
 * call fails, otherwise 0.
 */
using System;
using Calrefen.SwipeReaderVcomAPI;

namespace VcomExample
{
    // Opens the swipe reader's control channel, prints the API and firmware versions, shows a green LED, beeps and closes.
    internal static class Program
    {
        private const int VendorId = 0x1234;
        private const int ProductId = 0x8200;

        private static int Main()
        {
            if (!MPR8200Vcom_ApiIntf.VComOpen(VendorId, ProductId))
            {
                // The ids print as four lowercase hex digits, here 1234:8200; VComClose is not
                // called on this path.
                Console.Error.WriteLine("No reader {0:x4}:{1:x4} (result {2})", VendorId, ProductId, MPR8200Vcom_ApiIntf.VComGetLastResultCode());
                return 1;
            }
            using (var api = new TAPIInfo())
            using (var firmware = new TFwInfo())
            {
                MPR8200Vcom_ApiIntf.VComGetAPIVersion(api);
                MPR8200Vcom_ApiIntf.VComGetFirmwareVersion(firmware);
                Console.WriteLine("API version {0}.{1} ({2} {3})", api.Version, api.Number, api.CompileDate, api.CompileTime);
                Console.WriteLine("Firmware: {0}", firmware.Version);
            }
            // The && skips the beep when the LED call fails, but the channel is still closed
            // before returning.
            bool ok = MPR8200Vcom_ApiIntf.VComSetLedIndicator(MPR8200Vcom_ApiIntf.LED_GREEN)
                && MPR8200Vcom_ApiIntf.VComUseBuzzerIndicator(MPR8200Vcom_ApiIntf.Buzzer_SINGLE_BEEP);
            Console.WriteLine(ok ? "LED green, beep" : "LED/buzzer failed");
            MPR8200Vcom_ApiIntf.VComClose();
            return ok ? 0 : 1;
        }
    }
}
