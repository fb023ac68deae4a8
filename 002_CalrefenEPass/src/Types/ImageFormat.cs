namespace Calrefen.EPass.Types
{
    public enum ImageFormat
    {
        Unknown = 0,
        /// <summary>
        /// Numbering is implicit: Bmp is 1 and LosslessJpeg 6, so inserting a member shifts later
        /// values.
        /// </summary>
        Bmp,
        Png,
        Jpeg,
        Jpeg2K,
        Wsq,
        LosslessJpeg
    }
}
