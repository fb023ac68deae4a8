namespace Calrefen.EPass.Types
{
    public enum FileType
    {
        /// <summary>
        /// Used as a cache key in Passport. Unknown is the unset value.
        /// </summary>
        Unknown = 0,
        SOD = 1,
        COM = 2,
        CVCA = 3,
        CardSecurity = 4,
        CardAccess = 5,
        ChipSecurity = 6
    }
}
