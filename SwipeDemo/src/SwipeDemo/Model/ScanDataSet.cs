using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SwipeDemo.Model
{
    /// <summary>
    /// The data last read of each kind. Every change is raised under the kind's name (e.g. "Mrz").
    /// </summary>
    public class ScanDataSet : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Dictionary<ScanDataTypes, ScanData> ScanData { get; set; } = new Dictionary<ScanDataTypes, ScanData>();

        public double ScanDurationValue { get; private set; }
        public double TotalDurationValue { get; private set; }

        /// <summary>The optical MRZ in one line, or null.</summary>
        public string Mrz => Get(ScanDataTypes.Mrz)?.Line;

        /// <summary>The chip's MRZ (DG1) in one line, or null.</summary>
        public string RfidMrz => Get(ScanDataTypes.RfidDg1)?.Line;

        public ScanData Get(ScanDataTypes type)
        {
            ScanData data;
            return ScanData.TryGetValue(type, out data) ? data : null;
        }

        public void Set(ScanDataTypes type, ScanData data)
        {
            ScanData[type] = data;
            OnPropertyChanged(type.ToString());
        }

        public void Delete(ScanDataTypes type)
        {
            ScanData.Remove(type);
        }

        public void SetScanDuration(double ms) => ScanDurationValue = ms;

        public void SetTotalDuration(double ms) => TotalDurationValue = ms;

        public void OnAllPropertiesChanged()
        {
            foreach (ScanDataTypes type in Enum.GetValues(typeof(ScanDataTypes)))
                OnPropertyChanged(type.ToString());
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
