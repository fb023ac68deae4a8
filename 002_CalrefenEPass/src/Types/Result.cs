namespace Calrefen.EPass.Types
{
    public enum Result
    {
        /// <summary>
        /// Only used in C++ classes to determine that no operation was performed
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// The function returned successfully.
        /// </summary>
        Success = 0,
        /// <summary>
        /// Implicit values run 1 to 6 here, and 7 to 9 are unused.
        /// </summary>
        FunctionFailed,
        NotSupported,
        NoValidLicense,
        NotInitialized,
        InvalidParameter,
        InvalidReference,
        FileNotFound = 10,
        /// <summary>
        /// Counts on from 10, so WriteFailed is 11 and ItemExists 14.
        /// </summary>
        WriteFailed,
        /// <summary>
        /// A passport module returned and error. This could be an encoding problem, a missing label, etc. pp.
        /// </summary>
        DecodingFailed,
        EncodingFailed,
        ItemExists,
        CardError = 20,
        /// <summary>
        /// Card errors run 21 to 26 after CardError 20.
        /// </summary>
        CardErrorCommunicationFailure,
        CardErrorInvalidCommand,
        CardErrorInvalidParameter,
        CardErrorInvalidReference,
        CardErrorFileNotFound,
        CardErrorAccessDenied,
        UnknownCertificateHolderReference = 30,
        /// <summary>
        /// Values 31 to 35 follow on from 30.
        /// </summary>
        UnknownCertificateAuthorityReference,
        BuildCertificateChainFailed,
        InvalidKeyReference,
        InvalidCertificate,
        SelectApplicationFailed,
        RemoteServiceNoResponse = 40,
        RemoteServiceAuthenticationError,
        RemoteServiceCommunicationError,
        NoSupportedDevice = 201,
    }
}
