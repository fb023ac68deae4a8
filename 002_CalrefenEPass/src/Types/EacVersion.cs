namespace Calrefen.EPass.Types
{
    public enum EacVersion
    {
        /// <summary>
        /// Zero is NotSupported, the value of an unset field.
        /// </summary>
        NotSupported = 0,
        Version1 = 1,
        Version2 = 2
    }
}
