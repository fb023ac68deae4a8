namespace Calrefen.EPass.Types
{
    public enum AuthenticationResult
    {
        /// <summary>
        /// There are no explicit values, so Valid is 0 and default(AuthenticationResult) reads as
        /// Valid.
        /// </summary>
        Valid,
        Invalid,
        NotChecked
    }
}
