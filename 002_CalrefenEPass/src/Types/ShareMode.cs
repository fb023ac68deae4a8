namespace Calrefen.EPass.Types
{
    public enum ShareMode
    {
        /// <summary>
        /// Exclusive is 0 and the default value, but Passport starts with Shared.
        /// </summary>
        Exclusive = 0,
        Shared,
        Direct
    }
}
