namespace Res
{
    /// <summary>
    /// The RFID scan options that SwipeSettings holds; none are read yet.
    /// </summary>
    class RfidScanSettings
    {
    }
}
