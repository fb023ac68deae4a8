namespace SwipeDemo.Utils
{
    static class SitaDataHandler
    {
        /// <summary>
        /// The MRZ text of an OCR frame (0x1C STX text ETX 0x1D): the text between STX and ETX, one MRZ
        /// line per line.
        /// </summary>
        public static string HandleOcr(string frame)
        {
            int start = frame.IndexOf('\u0002') + 1;
            int end = frame.IndexOf('\u0003', start);
            return Tools.PartitionStringInLines(frame.Substring(start, (end < 0 ? frame.Length : end) - start));
        }
    }
}
