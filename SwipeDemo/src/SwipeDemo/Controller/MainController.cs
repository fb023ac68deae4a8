/*
 * Connects the demo's reading devices to the main form. MainController subscribes to frame, data
 * and connection events from the scanner, the barcode gun, the chip card reader, the RFID thread
 * and the DDA swipe reader. It turns recognised frames into typed ScanData items and passes them
 * to OnDataScanned, which stores them in one shared ScanDataSet on the UI thread and asks the form
 * to show them. A stored MRZ becomes the RFID key, which a later card-present event uses to read
 * data groups 1 and 2 from a passport chip, under a lock shared with the swipe reader's connect
 * loop. DDADev_SwipeReader wraps one DDA device: a polling thread connects it, reports connection
 * changes and waits for the RFID reader, while its MSR and OCR events are rewrapped as framed
 * strings.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Reflection;
using SwipeDemo.Model;
using SwipeDemo.Utils;
using SwipeDemo.View;
using Calrefen.DDA;
using Calrefen.EPass.Types;
using System.Diagnostics;
using System.Threading;

namespace SwipeDemo.Controller
{
    /// <summary>
    /// Reached only through Instance, because the constructor is private; the constructor wires
    /// every device subscription once, and Dispose undoes the device side.
    /// </summary>
    class MainController
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MainController));

        public static bool allDevicesConnected;

        /// <summary>
        /// The one ScanDataSet kept for the controller's lifetime. The constructor subscribes to
        /// its PropertyChanged, so code replaces its contents and never the object itself.
        /// </summary>
        private ScanDataSet _currentScanDataSet = new ScanDataSet();

        public ScanDataSet CurrentScanDataSet
        {
            get
            {
                return _currentScanDataSet;
            }
            set
            {
                // The incoming set's values are copied into the existing object rather than
                // assigning value, so the PropertyChanged subscription and any bindings to this
                // instance stay attached. OnAllPropertiesChanged is called once, after all three
                // values are in place.
                _currentScanDataSet.ScanData = value.ScanData;
                _currentScanDataSet.SetScanDuration(value.ScanDurationValue);
                _currentScanDataSet.SetTotalDuration(value.TotalDurationValue);

                _currentScanDataSet.OnAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Static form reference used by every handler below when events arrive; it is assigned
        /// through MainForm.
        /// </summary>
        static formMain viewMainForm = null;


        private static MainController _mainController = null;

        
        public static formMain MainForm
        {
            get
            {
                return viewMainForm;
            }

            set           
            {
                viewMainForm = value;
            }
        }

        /// <summary>
        /// Holds the MRZ text copied from the scan set when its "Mrz" property changes; while it is
        /// empty, OnRfidCardPresent makes no chip read.
        /// </summary>
        private string rfid_key = "";
        public string RfidKey
        {
            get
            {
                return rfid_key;
            }

            set
            {
                rfid_key = value;
            }
        }

        public static MainController Instance
        {
            get
            {
                // Created on first access, passing MainForm. The constructor only logs the form,
                // but the handlers dereference viewMainForm when events arrive, so MainForm must
                // be set before any device can report data.
                if (_mainController == null)
                    _mainController = new MainController(MainForm);
                return _mainController;
            }
        }

        private bool ExternalBarcodeConnected = false;

        private ChipCardReader chipCardReader = null;

        /// <summary>
        /// Handlers are attached before DDADev_SwipeReader.Instance.Initialize runs, so frames from
        /// the device that Initialize creates already reach this controller. EPassConnect from both
        /// ConnectThread and the swipe reader goes to the same OnEPassDeviceConnect.
        /// </summary>
        private MainController(formMain form)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
                log.Debug(LogUtils.GetParamLog("form", form));
            }

            Scanner.SitaFrameReceived += Scanner_SitaFrameReceived;
            BarcodeGun.SitaFrameReceived += BarcodeGun_SitaFrameReceived;

            ConnectThread.Instance.SwipeReaderConnect += OnSwipeReaderConnect;
            ConnectThread.Instance.EPassConnect += OnEPassDeviceConnect;
            _currentScanDataSet.PropertyChanged += _currentScanDataSet_PropertyChanged;

            DDADev_SwipeReader.Instance.SwipeReaderFrameReceived += SwipeReader_SwipeReaderFrameReceived;

            chipCardReader = new ChipCardReader();
            chipCardReader.DataReceived += ChipCardReader_DataReceived;

            DDADev_SwipeReader.Instance.DDADeviceConnected += new EventHandler<DDADev_SwipeReader.DDaDeviceConnectedEventArgs>(Instance_DDADeviceConnected);

            DDADev_SwipeReader.Instance.EPassConnect += OnEPassDeviceConnect;
            DDADev_SwipeReader.Instance.Initialize();

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodInfo.GetCurrentMethod()));
            }
        }

        /// <summary>
        /// Raised from the swipe reader's connect thread by notifyConnectionState, and only when
        /// the connection state differs from the last one sent.
        /// </summary>
        private void Instance_DDADeviceConnected(object sender, DDADev_SwipeReader.DDaDeviceConnectedEventArgs e)
        {
            viewMainForm.SwitchConnectSwipeReader(e.Connected);
        }

        /// <summary>
        /// Stops ConnectThread first, then the chip reader and the static devices, and only then
        /// unhooks and disposes the swipe reader. Removing with a new delegate works because
        /// delegates with the same target and method compare equal.
        /// </summary>
        public void Dispose()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
            }

            ConnectThread.Instance.Terminate(5000);

            chipCardReader.Dispose();

            Scanner.Disconnect();
            BarcodeGun.Disconnect();
            DDADev_SwipeReader.Instance.SwipeReaderFrameReceived -= SwipeReader_SwipeReaderFrameReceived;

            DDADev_SwipeReader.Instance.DDADeviceConnected -= new EventHandler<DDADev_SwipeReader.DDaDeviceConnectedEventArgs>(Instance_DDADeviceConnected);

            DDADev_SwipeReader.Instance.Dispose();

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodInfo.GetCurrentMethod()));
            }
        }

        /// <summary>
        /// Only "Mrz" acts here: copying the scanned MRZ into RfidKey is what enables later chip
        /// reads. The other property names are listed but do nothing.
        /// </summary>
        private void _currentScanDataSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
                log.Debug(LogUtils.GetParamLog("sender", sender));
                log.Debug(LogUtils.GetParamLog("e", e));
            }

            switch (e.PropertyName)
            {
                case "ApiMrz":
                    break;
                case "Mrz":
                    RfidKey = _currentScanDataSet.Mrz;
                    break;
                case "Barcode":
                    break;
                case "Chip":
                    break;
                case "Msr":
                    break;
                case "VisImage":
                    break;
                case "IrImage":
                    break;
                case "UvImage":
                    break;
                case "Uv3Image":
                    break;
                case "FacialImage":
                    break;
                case "RfidDg1":
                    break;
                case "RfidDg2":
                    break;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodInfo.GetCurrentMethod()));
            }
        }


        #region SwipeReader
        /// <summary>
        /// Takes the bytes from Tools.StringToByteArray, drops the first byte (the frame's lead
        /// character) and replaces the final byte with 0. For example, five bytes b0 b1 b2 b3 b4
        /// become b1 b2 b3 0. The frame must yield at least two bytes.
        /// </summary>
        private byte[] SitaFrame_split(string frame)
        {
            byte[] frameBytes = Tools.StringToByteArray(frame);
            byte[] Msr = new byte[frameBytes.Length - 1];
            for (int i = 0; i < frameBytes.Length - 1; i++)
            {
                Msr[i] = frameBytes[i + 1];
            }
            Msr[Msr.Length - 1] = 0;
            return Msr;
        }

        private void SwipeReader_SwipeReaderFrameReceived(object sender, DDADev_SwipeReader.SwipeReaderFrameReceivedEventArgs e)
        {
            switch (e.Frame[0])
            {
                case '\u000E':
                    byte[] Msr = SitaFrame_split(e.Frame);
                    OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.Msr, Msr, 0)));
                    break;
                case '\u001C':
                    // The whole OCR frame, markers included, goes to SitaDataHandler.HandleOcr,
                    // and its result becomes the Mrz item's data.
                    OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.Mrz, SitaDataHandler.HandleOcr(e.Frame), 0)));
                    break;
            }
        }
        #endregion

        #region barcodeGun
        private void BarcodeGun_SitaFrameReceived(object sender, BarcodeGun.SitaFrameReceivedEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
                log.Debug(LogUtils.GetParamLog("e", e));
            }

            switch (e.Frame[0])
            {
                case '\u001E':
                    viewMainForm.UIThread(() =>
                        {
                            byte[] Bcr = Tools.StringToByteArray(e.Frame);
                            OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.Bcr, Bcr, 0)));
                        });
                    break;
                    
            }

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodInfo.GetCurrentMethod()));
            }
        }
        #endregion

        #region scanner
        private void Scanner_SitaFrameReceived(object sender, Scanner.SitaFrameReceivedEventArgs e)
        {

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
                log.Debug(LogUtils.GetParamLog("e", e));
            }

            // Frames are dropped while the form reports no device connected, so a frame arriving
            // before the connection flag is set is lost rather than queued.
            if (viewMainForm.DeviceConnected)
            {


                switch (e.Frame[0])
                {
                    case '\u000E':
                        viewMainForm.UIThread(() =>
                        {
                            byte[] Msr = SitaFrame_split(e.Frame);
                            OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.Msr, Msr, 0)));
                        });
                        break;

                    case '\u001C':
                        viewMainForm.UIThread(() =>
                        {
                            OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.Mrz, SitaDataHandler.HandleOcr(e.Frame), 0)));

                        });
                        break;


                    case '\u001E':
                        viewMainForm.UIThread(() =>
                        {
                            byte[] Bcr = Tools.StringToByteArray(e.Frame);
                            OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.Bcr, Bcr, 0)));
                        });
                        break;
                }
            }
            else
            {
                log.Debug("Received SITA frame while device not connected. Ignoring frame...");
            }

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodInfo.GetCurrentMethod()));
            }
        }
        #endregion

        #region ChipCardReader
        private void ChipCardReader_DataReceived(object sender, ChipCardReader.DataReceivedEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
                log.Debug(LogUtils.GetParamLog("sender", sender));
                log.Debug(LogUtils.GetParamLog("e", e));
            }

            // The good beep sounds before the data is dispatched, and e.Data is passed unchanged
            // as the Chip item.
            UseBuzzerGood();
            
            viewMainForm.UIThread(() =>
            {
                OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.Chip, e.Data, 0)));
            });

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodInfo.GetCurrentMethod()));
            }
        }
        #endregion

        

        void OnSwipeReaderConnect(object sender, SwipeReaderConnectEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
                log.Debug(LogUtils.GetParamLog("sender", sender));
                log.Debug(LogUtils.GetParamLog("e", e));
            }

            // The connection flag goes to the form directly, on the event's thread; only the
            // firmware label is set inside UIThread. When disconnected, the label is cleared to
            // empty text.
            viewMainForm.SwitchConnectSwipeReader(e.IsConnected);
            viewMainForm.UIThread(() =>
            {
                if (e.IsConnected)
                {
                    viewMainForm.Firmware = "Firmware " + e.Firmware;
                }
                else
                {
                    viewMainForm.Firmware = "";
                }
            });

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodInfo.GetCurrentMethod()));
            }
        }

        void OnEPassDeviceConnect(object sender, EPassConnectEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
                log.Debug(LogUtils.GetParamLog("sender", sender));
                log.Debug(LogUtils.GetParamLog("e", e));
            }

            // The form's ePass indicator is updated first, for both connect and disconnect.
            viewMainForm.SwitchConnectEPass(e.IsConnected);

            if (e.IsConnected)
            {
                // The handler is removed before it is added, so repeated connects with no disconnect
                // in between add it once. On a disconnect, it is removed only when the form says the
                // device supports ePass.
                RfidThread.Instance.RfidCardPresent -= OnRfidCardPresent;
                RfidThread.Instance.RfidCardPresent += OnRfidCardPresent;
                RfidThread.Instance.Start();
                
            }
            else
            {
                if (viewMainForm.DeviceSupportsEpass)
                {
                    RfidThread.Instance.RfidCardPresent -= OnRfidCardPresent;
                    RfidThread.Instance.Stop();
                }
            }

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodInfo.GetCurrentMethod()));
            }
        }

        void OnRfidCardPresent(object sender, RfidCardPresentEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
                log.Debug(LogUtils.GetParamLog("sender", sender));
                log.Debug(LogUtils.GetParamLog("e", e));
            }

            // Reads the chip only when a card is present, an MRZ key exists and the scanner
            // settings enable RFID scanning; otherwise it only logs.
            Object scannedDataItem = null;
            double duration = 0;
            DateTime dtStart = new DateTime();

            Debug.Print("RFID card present: " + e.RfidCardPresent);

                if (e.RfidCardPresent == true && !string.IsNullOrEmpty(rfid_key) && Scanner.Settings.ScanRfid == true)
                {
                    // The same lock is held by the swipe reader's connect thread while it waits
                    // for the RFID reader, so a chip read and that wait never overlap.
                    lock (Sync.RfidReaderAccessMutex)
                    {
                        try
                        {
                            // dtStart is set again before each data group, so each duration covers
                            // only one read and is in milliseconds.
                            dtStart = DateTime.Now;

                            // The stored MRZ is passed as the access key with every line feed
                            // turned into a carriage return; the stored key itself is not changed.
                            bool pasConn = EPassController.GetInstance().ConnectToPassport(rfid_key.Replace('\n', '\r'));

                                if (pasConn)
                                {
                                    Debug.Print("Reading DG1");

                                    try
                                    {
                                        dtStart = DateTime.Now;
                                        string mrz = EPassController.GetInstance().GetMrz((int)DataGroup.DG1);
                                        duration = (DateTime.Now - dtStart).TotalMilliseconds;

                                        if (mrz != null)
                                        {
                                            // A raw 90-character MRZ becomes three lines of 30, 72
                                            // becomes two of 36, and 88 becomes two of 44. Any
                                            // other length is passed on unchanged. For 90, the
                                            // break at 60 is inserted first, because inserting at
                                            // 30 first would shift the later position by one.
                                            if (mrz.Length == 90)
                                            {
                                                mrz = mrz.Insert(60, "\r");
                                                mrz = mrz.Insert(30, "\r");
                                            }
                                            else if (mrz.Length == 72)
                                            {
                                                mrz = mrz.Insert(36, "\r");
                                            }
                                            else if (mrz.Length == 88)
                                            {
                                                mrz = mrz.Insert(44, "\r");
                                            }
                                        }
                                        scannedDataItem = mrz;

                                        // A null MRZ sends nothing and gives no beep, but the DG2
                                        // read below is still attempted.
                                        if (scannedDataItem != null)
                                        {
                                            OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.RfidDg1, Tools.PartitionStringInLines(scannedDataItem.ToString()), duration)));
                                            UseBuzzerGood();
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        // On a DG1 failure, the bad beep is queued on the UI
                                        // thread, a warning is logged and the exception is
                                        // rethrown. The outer catch then logs it, so DG2 is not
                                        // read, and the finally block still disconnects.
                                        viewMainForm.UIThread(() =>
                                        {
                                            UseBuzzerBad();
                                        });
                                        log.Warn("Retrieving MRZ from RFID chip failed!");
                                        throw exc;
                                    }

                                    dtStart = DateTime.Now;
                                    Debug.Print("Reading DG2");
                                    try
                                    {
                                        dtStart = DateTime.Now;
                                        // The DG2 result is passed on unchanged as the RfidDg2
                                        // item, with its own duration; a null result sends
                                        // nothing.
                                        scannedDataItem = EPassController.GetInstance().GetImage((int)DataGroup.DG2);
                                        duration = (DateTime.Now - dtStart).TotalMilliseconds;
                                        if (scannedDataItem != null)
                                        {
                                            OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.RfidDg2, scannedDataItem, duration)));
                                            UseBuzzerGood();
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        viewMainForm.UIThread(() =>
                                        {
                                            UseBuzzerBad();
                                        });
                                        log.Warn("Retrieving facial image from RFID chip failed!");
                                        throw exc;
                                    }
                                }
                                else
                                {
                                    // When no connection to the passport can be made, the bad beep
                                    // sounds, and the finally block below still calls
                                    // DisconnectFromPassport.
                                    viewMainForm.UIThread(() =>
                                    {
                                        UseBuzzerBad();
                                    });
                                    log.Debug("Connect to card failed.");
                                }
                        }
                        catch (Exception exc)
                        {
                            Debug.Print("Error during reading");
                            log.Error(exc);
                        }
                        finally
                        {
                            log.Debug("Call DisconnectFromPassport()");
                            // Runs after success, after a failed read and after a failed connect,
                            // so the passport session is closed before the lock is released.
                            EPassController.GetInstance().DisconnectFromPassport();
                        }
                    }
                }


            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodInfo.GetCurrentMethod()));
            }
        }

        internal void OnDataScanned(object sender, DataScanEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
                log.Debug(LogUtils.GetParamLog("sender", sender));
                log.Debug(LogUtils.GetParamLog("e", e));
            }

            // A newly scanned MRZ that differs from the one read from the chip removes the stored
            // DG1 and DG2, so chip data from an earlier document is not shown with a new MRZ.
            if (e.ScannedData.ScanDataType == ScanDataTypes.Mrz)
            {
                if (e.ScannedData.Line != _currentScanDataSet.RfidMrz)
                {
                    _currentScanDataSet.Delete(ScanDataTypes.RfidDg1);
                    _currentScanDataSet.Delete(ScanDataTypes.RfidDg2);
                }
            }

            // The item is stored before the form is told about it, so HandleScannedData can read
            // the new value from the set. Storing an MRZ here is what raises the "Mrz" change that
            // updates RfidKey.
            viewMainForm.UIThread(() =>
            {
                _currentScanDataSet.Set(e.ScannedData.ScanDataType, e.ScannedData);

                viewMainForm.HandleScannedData(e.ScannedData.ScanDataType);
            });
           
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodInfo.GetCurrentMethod()));
            }
        }

        /// <summary>
        /// Each device is tried separately and its errors are discarded, so a missing or failing
        /// scanner does not stop the swipe reader's beep, and the reverse. When both devices are
        /// present, both sound.
        /// </summary>
        private void UseBuzzerGood()
        {
            try
            {
                Scanner.UseBuzzerGood();
            }
            catch (Exception) { }
            try
            {
                DDADev_SwipeReader.Instance.UseBuzzerGood();
            }
            catch (Exception) { }
        }

        private void UseBuzzerBad()
        {
            try
            {
                Scanner.UseBuzzerBad();
            }
            catch (Exception) { }
            try
            {
                DDADev_SwipeReader.Instance.UseBuzzerBad();
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Singleton wrapper around one DDA device. A polling thread manages the connection and the
    /// RFID reader wait, while the device's MSR and OCR events are rewrapped into framed strings
    /// for SwipeReaderFrameReceived.
    /// </summary>
    public class DDADev_SwipeReader
    {
        public class SwipeReaderFrameReceivedEventArgs : EventArgs
        {
            /// <summary>
            /// Framed text built by device_MsrEvent or device_OcrEvent; its first character tells
            /// subscribers which kind of frame it is.
            /// </summary>
            private string frame;

            public string Frame
            {
                get { return frame; }
                set { frame = value; }
            }

            public SwipeReaderFrameReceivedEventArgs(string Frame)
            {
                this.frame = Frame;
            }
        }
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DDADev_SwipeReader));

        private Thread _connectThread;
        private string firmware;
        /// <summary>
        /// isPlugged and isConnected are written by the connect thread; IsConnected returns the
        /// cached value and does not query the device.
        /// </summary>
        private bool isPlugged = false;
        private bool isConnected = false;
        /// <summary>
        /// Starts false, so while the device stays disconnected from the start no
        /// DDADeviceConnected event is raised.
        /// </summary>
        private bool _lastSentConnectionState = false;
        /// <summary>
        /// Starts true, so the first connect attempt also waits five seconds; device_PluggedEvent
        /// sets it again on each replug.
        /// </summary>
        private bool _replugged = true;
        /// <summary>
        /// Set only by Dispose; both the outer polling loop and the RFID reader wait loop check it.
        /// </summary>
        private bool _shutdown = false;

        public event EventHandler<EPassConnectEventArgs> EPassConnect;
        public event EventHandler<SwipeReaderFrameReceivedEventArgs> SwipeReaderFrameReceived;

        public class DDaDeviceConnectedEventArgs : EventArgs
        {
            /// <summary>
            /// Carries the state passed by notifyConnectionState, which differs from the last state
            /// sent.
            /// </summary>
            private bool connected;

            public bool Connected
            {
                get { return connected; }
                set { connected = value; }
            }

            public DDaDeviceConnectedEventArgs(bool connected)
            {
                this.connected = connected;
            }
        }
        public event EventHandler<DDaDeviceConnectedEventArgs> DDADeviceConnected;
        
        /// <summary>
        /// Starts the DDA library and the polling thread as soon as the singleton is built. The
        /// device itself is created later by Initialize, so until then the loop finds device null
        /// and only checks whether anything is plugged in.
        /// </summary>
        private DDADev_SwipeReader()
        {
            try
            {
                DDALib.Initialize();
                 _connectThread = new Thread(connectThread);
                //Set ddaDevice filter if needed (See documentation for possible filters)
                DDADeviceManager.DeviceFilter = "";
                _connectThread.Start();
            }
            catch (DDAException e)
            {
                log.Error(e);
            }
        }

        public string Firmware
        {
            get
            {
                return firmware;
            }
        }

        /// <summary>
        /// Built by the static initializer on first use of the type, which starts the polling
        /// thread before any caller has run Initialize.
        /// </summary>
        public static DDADev_SwipeReader Instance = new DDADev_SwipeReader();

        private Calrefen.DDA.DDADevice device;

        public Calrefen.DDA.DDADevice Device
        {
            get
            {
                return device;
            }
        }

        public DDABuzzer Buzzer
        {
            get
            {
                // A new DDABuzzer is created on every access, so UseBuzzer takes one per beep and
                // sets the timings on that one before sounding it. It returns null when there is
                // no device or the device has no buzzers.
                return (Instance?.Device?.NumberOfBuzzers ?? 0) > 0 ? new DDABuzzer(Instance?.Device, 0) : null;
            }
        }

        /// <summary>
        /// Both beeps go through UseBuzzer with fixed timings; the good and bad patterns differ
        /// only in their low time and duration.
        /// </summary>
        public void UseBuzzerGood()
        {
            UseBuzzer(500, 0, 500);
        }

        public void UseBuzzerBad()
        {
            UseBuzzer(500, 100, 1700);
        }

        private void UseBuzzer(int highTime, int lowTime, int duration)
        {
            DDABuzzer buzzer = Buzzer;
            if (buzzer != null)
            {
                buzzer.HighTime = highTime;
                buzzer.LowTime = lowTime;
                buzzer.Duration = duration;
                buzzer.UseBuzzer();
            }
        }

        /// <summary>
        /// Unhooks and disposes the device first, then sets _shutdown so the polling loop and the
        /// reader wait end. Only after that does it terminate the library.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (device != null)
                {
                    device.MsrEvent -= device_MsrEvent;
                    device.OcrEvent -= device_OcrEvent;
                    device.PluggedEvent -= device_PluggedEvent;
                    device.Dispose();
                }

                _shutdown = true;

                // The loop sleeps one second per pass, and up to five more after a replug, so
                // waiting 10000 ms for the thread usually lets it finish before Abort is used.
                if (!_connectThread.Join(10000))
                    _connectThread.Abort();

                DDALib.Terminate();
            }
            catch (DDAException e)
            {
                log.Error(e);
            }
        }
        
        //Event Handler for DDAOcrEvent
        private void device_OcrEvent(object sender, DDAOcrEventArgs args)
        {
            try
            {
                string strResult = Convert.ToString('\u001C') +
                    "\u0002" + new System.Text.ASCIIEncoding().GetString(args.Content) + "\u0003" +
                    "\u001D";

                SwipeReaderFrameReceived?.Invoke(null, new SwipeReaderFrameReceivedEventArgs(strResult));
            }
            catch (DDAException e)
            {
                log.Error(e);
            }
        }

        //Event Handler for DDAMsrEvent
        private void device_MsrEvent(object sender, DDAMsrEventArgs args)
        {
            try
            {
                string strResult = Convert.ToString('\u000E') +
                    "\u0002" + new System.Text.ASCIIEncoding().GetString(args.Content) + "\u0003" +
                    "\u000F";

                SwipeReaderFrameReceived?.Invoke(null, new SwipeReaderFrameReceivedEventArgs(strResult));
            }
            catch (DDAException e)
            {
                log.Error(e);
            }
        }

        public void Initialize()
        {
            try
            {
                // The device is chosen by the "DDADeviceName" config value. When no device is
                // created, no handlers are attached and the polling loop never connects.
                string deviceName = Config.GetConfigEx("DDADeviceName");
                device = DDADeviceManager.CreateDevice(deviceName);
                if (device != null)
                {
                    device.PluggedEvent += device_PluggedEvent;
                    device.MsrEvent += device_MsrEvent;
                    device.OcrEvent += device_OcrEvent;
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        void device_PluggedEvent(object sender, DDADeviceAttachStatusEventArgs args)
        {
            try
            {
                // A plug-in only sets _replugged, leaving the reconnect to the polling thread
                // after its five-second wait. An unplug disconnects the device but leaves
                // isConnected for the loop to reset.
                if (args.Plugged)
                {
                    _replugged = true;
                }
                else
                {
                    device.Disconnect();
                }
            }
            catch (DDAException e)
            {
                log.Error(e);
            }
        }

        public bool IsPlugged()
        {
            try
            {
                // True when any DDA device is enumerated, not only the configured one; the result
                // is also cached in isPlugged.
                string[] devicelist = DDADeviceManager.EnumDevices();
                if (devicelist.Length > 0)
                {
                    isPlugged = true;
                    return isPlugged;
                }
                else
                {
                    isPlugged = false;
                    return isPlugged;
                }
            }
            catch (DDAException e)
            {
                log.Error(e);
                return false;
            }
        }

        public bool IsConnected()
        {
            return isConnected;
        }

        public void connectThread()
        {
            // Polls once a second until Dispose sets _shutdown. A pass either connects an
            // unconnected device, repeats the current state to notifyConnectionState (which drops
            // repeats), or reports disconnected when nothing is plugged in.
            do
            {
                try
                {
                    //See is device is plugged
                    isPlugged = IsPlugged();
                    if (isPlugged)
                    {
                        if (!isConnected)
                        {
                            try
                            {
                                if (device != null)
                                {
                                    if (_replugged)
                                    {
                                        Thread.Sleep(5000);
                                        _replugged = false;
                                    }
                                    // After Connect, the device's own IsConnected decides the
                                    // state, and that state is reported on every attempt.
                                    isConnected = device.IsConnected();
                                    device.Connect();
                                    isConnected = device.IsConnected();
                                    notifyConnectionState(isConnected);
                                    if (isConnected)
                                    {
                                        if (Convert.ToBoolean(Config.GetConfig("ScanRfid")))
                                        {
                                            log.Debug("ScanRfid is TRUE");
                                            // Holds the reader lock that OnRfidCardPresent also
                                            // takes, while it polls UpdateReaders and
                                            // IsReaderReadyToUse once a second until the reader is
                                            // ready or shutdown begins.
                                            lock (Sync.RfidReaderAccessMutex)
                                            {
                                                if (!EPassController.GetInstance().IsReaderReadyToUse())
                                                {
                                                    log.Debug("Wait until RFID reader ready to use ...");
                                                    while (!EPassController.GetInstance().IsReaderReadyToUse() && !_shutdown)
                                                    {
                                                        EPassController.GetInstance().UpdateReaders();
                                                        Thread.Sleep(1000);
                                                    }

                                                    if (_shutdown)
                                                    {
                                                        // This break is outside the inner while, so it
                                                        // leaves the outer do loop and ends the polling
                                                        // thread, releasing the lock on the way out.
                                                        break;
                                                    }

                                                    if (EPassController.GetInstance().IsReaderReadyToUse())
                                                    {
                                                        // The scanner's good beep marks the reader becoming
                                                        // ready; EPassConnect below then reports the current
                                                        // readiness, true or false.
                                                        Scanner.UseBuzzerGood();

                                                        log.Debug("ePassport device connected.");
                                                    }

                                                    EPassConnect?.Invoke(this, new EPassConnectEventArgs(EPassController.GetInstance().IsReaderReadyToUse()));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            log.Debug("ScanRfid is FALSE");
                                        }
                                    }
                                }
                            }
                            catch (DDAException)
                            {
                                // A failed connect is reported as disconnected, and the next pass
                                // retries after the one-second sleep.
                                isConnected = false;
                                notifyConnectionState(isConnected);
                            }
                        }
                        else
                        {
                            notifyConnectionState(isConnected);
                        }
                    }
                    else
                    {
                        isConnected = false;
                        notifyConnectionState(isConnected);
                    }
                    Thread.Sleep(1000);
                }
                catch (DDAException e)
                {
                    log.Error(e);
                }
            } while (!_shutdown);
        }

        //Notify device connection state
        private void notifyConnectionState(bool isConnected)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodInfo.GetCurrentMethod()));
                log.Debug(LogUtils.GetParamLog("isConnected", isConnected));
            }

            // Raises an event only on a change. For example, the states false, false, true, true,
            // false raise one event for true and then one for false.
            if (isConnected != _lastSentConnectionState)
            {
                _lastSentConnectionState = isConnected;
                DDADeviceConnected?.Invoke(this, new DDaDeviceConnectedEventArgs(isConnected));
            }
        }
    }

    /// <summary>
    /// Carries the card-present flag that OnRfidCardPresent checks before it attempts any chip
    /// read.
    /// </summary>
    public class RfidCardPresentEventArgs : EventArgs
    {
        private bool rfidCardPresent = false;

        public bool RfidCardPresent
        {
            get { return rfidCardPresent; }
            set { rfidCardPresent = value; }
        }

        public RfidCardPresentEventArgs(bool RfidcardPresent)
        {
            rfidCardPresent = RfidcardPresent;
        }
    }
}
