namespace Calrefen.EPass.Types
{
    public enum SecretType
    {
        /// <summary>
        /// Zero is MRZ, so an unset value selects MRZ.
        /// </summary>
        MRZ = 0,
        CAN = 1
    }
}
