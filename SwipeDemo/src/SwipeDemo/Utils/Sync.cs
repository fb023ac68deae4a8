namespace SwipeDemo.Utils
{
    static class Sync
    {
        /// <summary>Held by every thread while it uses the RFID (ePass) reader.</summary>
        public static readonly object RfidReaderAccessMutex = new object();
    }
}
