namespace SwipeDemo.Model
{
    /// <summary>
    /// The kinds of data the demo reads: optical MRZ, magnetic stripe, barcode, contact chip card ATR,
    /// and the RFID chip's MRZ (DG1) and face (DG2).
    /// </summary>
    public enum ScanDataTypes
    {
        Mrz,
        Msr,
        Bcr,
        Chip,
        RfidDg1,
        RfidDg2
    }
}
