namespace Calrefen.EPass.Types
{
    public enum PassiveAuthenticationMode
    {
        /// <summary>
        /// Zero is Disabled, the value of an unset field.
        /// </summary>
        Disabled = 0,
        LocalStorage = 1,
    }
}
