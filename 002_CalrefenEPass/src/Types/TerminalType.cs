namespace Calrefen.EPass.Types
{
    public enum TerminalType
    {
        InspectionSystem = 0,
        AuthenticationTerminal = 1,
        SignatureTerminal = 2,
        /// <summary>
        /// Unknown is 3, so an unset value is InspectionSystem, not Unknown.
        /// </summary>
        Unknown = 3
    }
}
