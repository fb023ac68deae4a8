/*
 * Carries one ScanData with an event; ToString adds that data's own text, its type and value.
 */
using System;

namespace SwipeDemo.Model
{
    public class DataScanEventArgs : EventArgs
    {
        public ScanData ScannedData { get; }

        public DataScanEventArgs(ScanData scannedData)
        {
            ScannedData = scannedData;
        }

        public override string ToString()
        {
            // A null ScannedData gives empty braces.
            return base.ToString() + "{" + ScannedData + "}";
        }
    }
}
