using System;
using System.Threading;
using Calrefen.SwipeReaderVcomAPI;
using SwipeDemo.Utils;

namespace SwipeDemo.Controller
{
    /// <summary>
    /// Watches the devices every half second on a background thread: opens the swipe reader's VCOM
    /// control channel (config keys VcomVendorId, VcomProductId) and raises SwipeReaderConnect on each
    /// change, with the firmware version; raises EPassConnect on each change of whether an ePass
    /// reader is ready to use.
    /// </summary>
    class ConnectThread
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ConnectThread));

        public static ConnectThread Instance { get; } = new ConnectThread();

        public event EventHandler<SwipeReaderConnectEventArgs> SwipeReaderConnect;
        public event EventHandler<EPassConnectEventArgs> EPassConnect;

        private readonly Thread thread;
        private readonly ManualResetEvent terminate = new ManualResetEvent(false);

        private ConnectThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "ConnectThread" };
            thread.Start();
        }

        private void Run()
        {
            int vendorId = Convert.ToInt32(Config.GetConfig("VcomVendorId"), 16);
            int productId = Convert.ToInt32(Config.GetConfig("VcomProductId"), 16);
            bool swipeReader = false, ePass = false;
            do
            {
                bool connected = MPR8200Vcom_ApiIntf.VComIsOpen() || MPR8200Vcom_ApiIntf.VComOpen(vendorId, productId);
                if (connected != swipeReader)
                {
                    swipeReader = connected;
                    string firmware = "";
                    if (connected)
                    {
                        using (var info = new TFwInfo())
                        {
                            MPR8200Vcom_ApiIntf.VComGetFirmwareVersion(info);
                            firmware = info.Version;
                        }
                    }
                    log.Info("Swipe reader " + (connected ? "connected, firmware " + firmware : "disconnected"));
                    SwipeReaderConnect?.Invoke(this, new SwipeReaderConnectEventArgs(connected, firmware));
                }

                bool ready;
                lock (Sync.RfidReaderAccessMutex)
                {
                    EPassController.GetInstance().UpdateReaders();
                    ready = EPassController.GetInstance().IsReaderReadyToUse();
                }
                if (ready != ePass)
                {
                    ePass = ready;
                    log.Info("ePass reader " + (ready ? "ready" : "gone"));
                    EPassConnect?.Invoke(this, new EPassConnectEventArgs(ready));
                }
            } while (!terminate.WaitOne(500));
        }

        /// <summary>Stops the thread, waiting for it up to the given time, and closes the control channel.</summary>
        public void Terminate(int milliseconds)
        {
            terminate.Set();
            thread.Join(milliseconds);
            MPR8200Vcom_ApiIntf.VComClose();
        }
    }
}
