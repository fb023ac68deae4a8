namespace SwipeDemo.Model
{
    /// <summary>
    /// One piece of read data: text (MRZ, ATR), bytes (MSR, barcode) or an image (face), and how long
    /// the read took in milliseconds (0 when not measured).
    /// </summary>
    public class ScanData
    {
        public ScanDataTypes ScanDataType { get; }
        public object Data { get; }
        public double Duration { get; }

        public ScanData(ScanDataTypes scanDataType, object data, double durationMs)
        {
            ScanDataType = scanDataType;
            Data = data;
            Duration = durationMs;
        }

        /// <summary>The text data with its line breaks removed, so that MRZs compare by content; null for other data.</summary>
        public string Line => (Data as string)?.Replace("\r", "").Replace("\n", "");

        public override string ToString()
        {
            return ScanDataType + ": " + Data;
        }
    }
}
