/*
 * Event data for a swipe-reader connection change, carrying the connection flag and firmware text;
 * ToString reports only the flag, not Firmware.
 */
using System;

using log4net;

using SwipeDemo.Utils;

namespace SwipeDemo.Controller
{
    public class SwipeReaderConnectEventArgs : EventArgs
    {
        public bool IsConnected = false;
        public String Firmware = "";

        public SwipeReaderConnectEventArgs(Boolean isConnected, String firmware)
        {
            this.IsConnected = isConnected;
            // Firmware takes whatever the caller passes, replacing its empty-string default.
            this.Firmware = firmware;
        }

        public override string ToString()
        {
            return base.ToString() + "{" + LogUtils.GetString(nameof(IsConnected), IsConnected) + "}";
        }
    }
}
