/*
 * Public enums shared by the API: protocol and authentication kinds, certificate roles and
 * validity, file and data group identifiers, reader and card modes, and the Result codes the
 * delegates return. None is marked Flags, so each value is a single code. Several repeat names
 * from Calrefen.ePass with different members; for example, ImageFormat's Jpeg is 3 in both, but
 * this one has no PPM entry.
 */
using System;

namespace Calrefen.EPass.Types
{
    public enum AccessProtocol
    {
        Plain = 0,
        BAC = 1,
        PACE = 2,
        BAP = 3,
    }

    public enum AuthenticationResult
    {
        Valid = 0,
        Invalid = 1,
        NotChecked = 2,
    }

    /// <summary>
    /// Values 0 to 3 match AccessProtocol, and EIDSAM and PACEBAC extend the list. This differs
    /// from the bit-mask AuthenticationType in Calrefen.ePass.
    /// </summary>
    public enum AuthenticationType
    {
        Plain = 0,
        BAC = 1,
        PACE = 2,
        BAP = 3,
        EIDSAM = 4,
        PACEBAC = 5,
    }

    public enum CertificateHolderRole
    {
        Terminal = 0,
        ForeignDV = 1,
        DomesticDV = 2,
        CVCA = 3,
        Unknown = 4,
    }

    public enum CertificateType
    {
        Unknown = 0,
        X509 = 1,
        CV = 2,
    }

    public enum CertificateValidity
    {
        Valid = 0,
        Invalid = 1,
        NotYetValid = 2,
        Unknown = 3,
    }

    /// <summary>
    /// Each value equals its data group number, so DG11 is 11 rather than a position in the list.
    /// </summary>
    public enum DataGroup
    {
        DG1 = 1,
        DG2 = 2,
        DG11 = 11,
        DG12 = 12,
    }

    public enum DisconnectMode
    {
        LeaveCard = 0,
        ResetCard = 1,
        UnpowerCard = 2,
        EjectCard = 3,
    }

    public enum EacVersion
    {
        NotSupported = 0,
        Version1 = 1,
        Version2 = 2,
    }

    public enum FileType
    {
        Unknown = 0,
        SOD = 1,
        COM = 2,
        CVCA = 3,
        CardSecurity = 4,
        CardAccess = 5,
        ChipSecurity = 6,
        ComIdl = 7,
        SodIdl = 8,
    }

    /// <summary>
    /// The data group that holds a feature of the passport application.
    /// </summary>
    public enum FeatureGroup
    {
        FaceBiometrics = 2,
    }

    /// <summary>
    /// The data group that holds a feature of the driving licence application.
    /// </summary>
    public enum FeatureGroupNationalDD
    {
        FaceBiometricsEU = 6,
    }

    public enum Gender
    {
        Unknown = 0,
        Male = 1,
        Female = 2,
    }

    public enum ImageFormat
    {
        Unknown = 0,
        Bmp = 1,
        Png = 2,
        Jpeg = 3,
        Jpeg2K = 4,
        Wsq = 5,
        LosslessJpeg = 6,
        Wavelets = 7,
    }

    public enum PassiveAuthenticationMode
    {
        Disabled = 0,
        LocalStorage = 1,
    }

    internal enum ReaderState
    {
        /// <summary>
        /// Both failure states are negative, while every card state from Absent upward is 0 or
        /// more.
        /// </summary>
        Unknown = -1,
        Error = -2,
        Absent = 0,
        Present = 1,
        Unpowered = 2,
        InUse = 3,
        Exclusive = 4,
        Mute = 5,
    }

    public enum Result
    {
        /// <summary>
        /// Codes are grouped in ranges: 1 to 6 general, 10 to 14 files and encoding, 20 to 26 card
        /// errors, 30 to 35 certificates and chains, 40 to 42 remote service, and 201 for devices.
        /// Undefined is -1, and only 0 means Success.
        /// </summary>
        Undefined = -1,
        Success = 0,
        FunctionFailed = 1,
        NotSupported = 2,
        NoValidLicense = 3,
        NotInitialized = 4,
        InvalidParameter = 5,
        InvalidReference = 6,
        FileNotFound = 10,
        WriteFailed = 11,
        DecodingFailed = 12,
        EncodingFailed = 13,
        ItemExists = 14,
        CardError = 20,
        CardErrorCommunicationFailure = 21,
        CardErrorInvalidCommand = 22,
        CardErrorInvalidParameter = 23,
        CardErrorInvalidReference = 24,
        CardErrorFileNotFound = 25,
        CardErrorAccessDenied = 26,
        UnknownCertificateHolderReference = 30,
        UnknownCertificateAuthorityReference = 31,
        BuildCertificateChainFailed = 32,
        InvalidKeyReference = 33,
        InvalidCertificate = 34,
        SelectApplicationFailed = 35,
        RemoteServiceNoResponse = 40,
        RemoteServiceAuthenticationError = 41,
        RemoteServiceCommunicationError = 42,
        NoSupportedDevice = 201,
    }

    public enum SecretType
    {
        MRZ = 0,
        CAN = 1,
    }

    public enum SettingsFlag
    {
        /// <summary>
        /// Every member is marked obsolete and points to the configuration file, so new code has no
        /// value here to use.
        /// </summary>
        [Obsolete("Moved to configuration file. See documentation.")]
        AutoAntennaConfig = 1,
        [Obsolete("Moved to configuration file. See documentation.")]
        UsePentaAutoAntennaConfig = 2,
    }

    public enum ShareMode
    {
        Exclusive = 0,
        Shared = 1,
        Direct = 2,
    }

    public enum TerminalAuthenticationMode
    {
        Disabled = 0,
        LocalStorage = 1,
    }

    public enum TerminalType
    {
        InspectionSystem = 0,
        AuthenticationTerminal = 1,
        SignatureTerminal = 2,
        Unknown = 3,
    }
}
