/*
 * Event data carrying a connection flag; ToString appends that flag in braces after the base text
 * for logging.
 */
using System;
using System.Text;

using log4net;
using SwipeDemo.Utils;

using Calrefen.EPass;

namespace SwipeDemo.Controller
{
    public class EPassConnectEventArgs : EventArgs
    {
        public Boolean IsConnected = false;

        public EPassConnectEventArgs(Boolean isConnected)
        {
            this.IsConnected = isConnected;
        }

        public override string ToString()
        {
            return base.ToString() + "{" + LogUtils.GetString(nameof(IsConnected), IsConnected) + "}";
        }
    }
}
