namespace Calrefen.EPass
{
    /// <summary>
    /// Single-bit values that can be combined; Normal covers the lower 16 bits and Everything,
    /// being -1, sets every bit.
    /// </summary>
    public enum LogFlag
    {
        Nothing = 0,
        Config = 1,
        Operations = 2,
        Authentication = 4,
        Performance = 8,
        Normal = 65535,
        Keys = 65536,
        APDUs = 131072,
        Internal = 16777216,
        Everything = -1,
    }
}
