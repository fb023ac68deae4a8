/*
 * Watches a PC/SC smart-card reader on a background thread and raises DataReceived with the card's
 * ATR when a card is newly detected. The constructor only creates the context and starts the
 * thread. The thread establishes the context on a pass where its handle is still zero, and on
 * later passes connects to the first matching reader every 100 ms. A change from no card to card
 * triggers two APDU exchanges and then the event. Dispose clears the loop flag, joins the thread
 * and only then releases the shared context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SwipeDemo.Utils;
using System.Threading;

using PCSC;

using log4net;

namespace SwipeDemo.Controller
{
    class ChipCardReader
    {
        /// <summary>
        /// One logger is shared by every instance.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ChipCardReader));

        /// <summary>
        /// Class for EventArgs Contents
        /// </summary>
        public class DataReceivedEventArgs : EventArgs
        {
            /// <summary>
            /// Holds the ATR as hex pairs separated by spaces, for example bytes 0x3B and 0xFF
            /// become "3B FF".
            /// </summary>
            private String data;

            public String Data
            {
                get { return data; }
                set { data = value; }
            }

            public DataReceivedEventArgs(String Data)
            {
                data = Data;
            }
        }

        Thread chipCardThread;
        public event EventHandler<DataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Readers are matched by prefix with StartsWith, so any reader name that begins with one
        /// of these entries is accepted.
        /// </summary>
        List<string> supportedReaderNames = new List<string>
        {
            "OMNIKEY CardMan 3x21",
            "CALREFEN GmbH SmartCard Reader CT"
        };

        /// <summary>
        /// Shared by the constructor, the polling thread and Dispose; a zero Handle means the
        /// context has not been established yet.
        /// </summary>
        SCardContext hContext = null;
        SCardReader hReader = null;

        /// <summary>
        /// The polling loop reads this flag and Dispose clears it to end the loop.
        /// </summary>
        bool chipCardThreadEnabled = true;

        public ChipCardReader()
        {
            if (log.IsDebugEnabled) { log.Debug(LogUtils.GetEnterLog(System.Reflection.MethodBase.GetCurrentMethod())); }

            try
            {
                // The context is only created here; the polling thread establishes it.
                hContext = new SCardContext();

                hReader = null;

                // The thread starts inside the constructor, so a card found before a handler is
                // attached is dropped by the null check where the event is raised.
                chipCardThread = new Thread(ChipCardMethod);
                chipCardThread.Name = "ChipCardThread";
                chipCardThread.Start();

                var Reader = new SCardReader(hContext);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            if (log.IsDebugEnabled) { log.Debug(LogUtils.GetLeaveLog(System.Reflection.MethodBase.GetCurrentMethod())); }
        }

        private void ChipCardMethod()
        {
            // Both flags start false, so a card already present on the first connect counts as a
            // change.
            bool IsCardPresent = false;
            bool WasCardPresent = IsCardPresent;

            while (chipCardThreadEnabled)
            {
                try
                {
                    if (hContext.Handle == System.IntPtr.Zero)
                    {
                        try
                        {
                            // Failures are swallowed, and the handle stays zero, so establishing
                            // is retried on the next pass after the sleep.
                            hContext.Establish(SCardScope.System);
                            hReader = new SCardReader(hContext);
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        var readerNames = hContext.GetReaders();
                        // FirstOrDefault keeps GetReaders order, so the first listed reader that
                        // matches any prefix wins.
                        var ReaderName = readerNames.FirstOrDefault(ar => supportedReaderNames.Any(sr => ar.StartsWith(sr)));

                        // Only SCardError.Success counts as a card present; every other result is
                        // treated as no card.
                        IsCardPresent = hReader.Connect(ReaderName, SCardShareMode.Shared, SCardProtocol.Any) == SCardError.Success;
                        // Only transitions act: a card left inserted raises the event once, and
                        // removal just resets WasCardPresent without an event.
                        if (IsCardPresent != WasCardPresent)
                        {
                            WasCardPresent = IsCardPresent;
                            if (IsCardPresent)
                            {
                                var atr = BitConverter.ToString(hContext.GetReaderStatus(ReaderName).Atr).Replace('-', ' ');

                                IntPtr pioSendPci;
                                // An unsupported protocol throws to the outer catch after
                                // WasCardPresent is already true, so nothing is retried until the
                                // card is removed and reinserted.
                                switch (hReader.ActiveProtocol)
                                {
                                    case SCardProtocol.T0:
                                        pioSendPci = SCardPCI.T0;
                                        break;
                                    case SCardProtocol.T1:
                                        pioSendPci = SCardPCI.T1;
                                        break;
                                    default:
                                        throw new PCSCException(SCardError.ProtocolMismatch, string.Format("Protocol not supported: {0}", hReader.ActiveProtocol.ToString()));
                                }

                                // Select master-file
                                byte[] sendBuffer;
                                SCardError sc;
                                byte[] receiveBuffer = new byte[256];
                                sendBuffer = new byte[] { 0x00, 0xa4, 0x00, 0x00, 0x02, 0x3F, 0x00, 0x00 };
                                sc = hReader.Transmit(pioSendPci, sendBuffer, ref receiveBuffer);

                                // Ask for Geldkarte; Transmit cut the buffer to the last answer's length
                                receiveBuffer = new byte[256];
                                sendBuffer = new byte[] { 0x00, 0xb0, 0x00, 0x05, 10 };
                                sc = hReader.Transmit(pioSendPci, sendBuffer, ref receiveBuffer);

                                // The event carries only the ATR and its handlers run on the
                                // polling thread.
                                if (DataReceived != null) DataReceived(this, new DataReceivedEventArgs(atr));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and polling continues.
                    log.Error(ex);
                }

                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // The polling thread is stopped before the context is released, so no call of it
            // runs against a context that is being released.
            this.chipCardThreadEnabled = false;
            // Join waits for the current pass, including its 100 ms sleep, to finish.
            this.chipCardThread.Join();

            try
            {
                // Release is attempted only when the context was established.
                if (hContext.Handle != System.IntPtr.Zero) hContext.Release();
            }
            catch (Exception ex) { log.Warn(ex); };
        }
    }
}
