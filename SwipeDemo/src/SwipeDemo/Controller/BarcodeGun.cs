namespace SwipeDemo.Controller
{
    /// <summary>
    /// The barcode gun: its SITA frames on the serial port of the config key BarcodeGunPort.
    /// </summary>
    class BarcodeGun : SitaPort<BarcodeGun>
    {
    }
}
