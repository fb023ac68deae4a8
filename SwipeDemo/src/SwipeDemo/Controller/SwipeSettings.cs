/*
 * Holds a bindable flag for whether RFID scanning is on and raises property-change notifications
 * so bound listeners re-read values. The get and set scan-settings methods wrap their work in
 * debug enter and leave logging, and log exceptions instead of rethrowing them.
 */
using Res;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using SwipeDemo.Utils;

namespace SwipeDemo.Controller
{
    class SwipeSettings : INotifyPropertyChanged
    {
        private RfidScanSettings rfidScanSettings = new RfidScanSettings();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter raises a ScanRfid change on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool ScanRfid
        {
            get { return scanRfid; }
            set
            {
                scanRfid = value;
                OnPropertyChanged("ScanRfid");
            }
        }

        /// <summary>
        /// With no subscribers, the null-conditional invoke does nothing.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Notifies listeners that ScanInfrared and ScanRed changed, so they re-read them. A
        /// handler exception is logged, not propagated.
        /// </summary>
        public void GetScanSettings()
        {            
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodBase.GetCurrentMethod()));
            }

            try
            {                
                OnPropertyChanged("ScanInfrared");
                OnPropertyChanged("ScanRed");
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodBase.GetCurrentMethod()));
            }
        }

        public void SetScanSettings()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetEnterLog(MethodBase.GetCurrentMethod()));
            }

            try
            {                                
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            if (log.IsDebugEnabled)
            {
                log.Debug(LogUtils.GetLeaveLog(MethodBase.GetCurrentMethod()));
            }
        }

        /// <summary>
        /// A static logger shared by every instance. The IsDebugEnabled checks skip building enter
        /// and leave messages when debug logging is off.
        /// </summary>
        private static readonly log4net.ILog log =
          log4net.LogManager.GetLogger(typeof(Scanner));

        /// <summary>
        /// Formats any code as a label, for example 5 gives "unknown result (5)".
        /// </summary>
        static public string resultToName(int result)
        {
            return "unknown result (" + result.ToString() + ")";            
        }
       
        /// <summary>
        /// Backing field for ScanRfid, false until set.
        /// </summary>
        private bool scanRfid = false;

    }
}
