/*
 * Declares the shared enumerations for this namespace: progress stages of a perform run, bit-flag
 * option sets, scenario and result codes, validation and validity outcomes, reader states and
 * vendor command codes. There is no logic here. Most members have explicit values; those that do
 * not count up from the previous member.
 */
using System;

namespace Calrefen.ePass
{
    public enum PerformProgressState
    {
        Unknown = -1,
        SearchChip = 0,
        BasicAccess = 1,
        ReadingCommonFile = 2,
        ChipAuthentication = 3,
        ActiveAuthentication = 4,
        PassiveAuthentication = 5,
        TerminalAuthentication = 6,
        /// <summary>
        /// ReadingDG01 through ReadingDG16 take consecutive values 7 to 22, so data group n maps to
        /// n + 6; for example, ReadingDG11 is 17.
        /// </summary>
        ReadingDG01 = 7,
        ReadingDG02 = 8,
        ReadingDG03 = 9,
        ReadingDG04 = 10,
        ReadingDG05 = 11,
        ReadingDG06 = 12,
        ReadingDG07 = 13,
        ReadingDG08 = 14,
        ReadingDG09 = 15,
        ReadingDG10 = 16,
        ReadingDG11 = 17,
        ReadingDG12 = 18,
        ReadingDG13 = 19,
        ReadingDG14 = 20,
        ReadingDG15 = 21,
        ReadingDG16 = 22,
        Validating = 23,
        ConvertingImages = 24,
        Finished = 25,
    }

    /// <summary>
    /// Each member is a single bit, so options combine with bitwise OR; NoDisconnect |
    /// ImgConversion gives 0x1000 | 0x100000 = 0x101000.
    /// </summary>
    [Flags]
    public enum PerformOptionType : ulong
    {
        None = 0x00,
        NoDisconnect = 1 << 12,
        NoFileParsing = 1 << 13,
        NoMrzParsing = 1 << 14,
        ImgConversion = 1 << 20,
        BLE = 1 << 24
    }

    [Flags]
    public enum ProcessorOptionType : int
    {
        None = 0x00,
        SimplePropTree = 1 << 8
    }

    /// <summary>
    /// Without [Flags], ToString on an unlisted value such as 0x03 returns the number rather than
    /// member names.
    /// </summary>
    public enum PerformScenario : ulong
    {
        Default = 0x00,
        MRTD_DL = 0x01,
        BELID = 0x02
    }

    public enum PerformResult
    {
        NotPerformed = 0,
        Succeeded = 1,
        Failed = 2,
        Unknown = 3
    }

    /// <summary>
    /// Unlike PerformResult, 0 here is Succeeded, so a default-initialised Result reads as success.
    /// </summary>
    public enum Result
    {
        Undefined = -1,
        Succeeded = 0,
        Failed = 1,
        NotSupported = 2,
        NotInitialized = 4,
        InvalidParameter = 5,
        InvalidReference = 6,
        Rejected = 7,
        InsufficientBuffer = 8,
        PropertyNotFound = 9,
        FileNotFound = 10,
        WriteFailed = 11,
        DecodingFailed = 12,
        EncodingFailed = 13,
        CardError = 20,
        CardErrorCommunicationFailed = 21,
        CardErrorInvalidCommand = 22,
        CardErrorInvalidParameter = 23,
        CardErrorFileNotFound = 24,
        CardErrorAccessDenied = 25,
        UnknownCertificateHolderRef = 30,
        UnknownCertificateAuthorityRef = 31,
        CertificateChainFailed = 32,
        InvalidKeyRef = 33,
        InvalidCertificate = 34,
        SelectApplicationFailed = 35,
        NoSupportedDevice = 201
    }
    
    public enum ValidationResult
    {
        Unknown = 0,
        Valid = 1,
        Consistent = 2,
        Suspicious = 3
    }

    public enum ValidityCheckType
    {
        /// <summary>
        /// Values are implicit, from Invalid 0 to Unknown 4, so inserting a member shifts every
        /// later value.
        /// </summary>
        Invalid,
        Valid,
        NotYetValid,
        NotChecked,
        Unknown
    }

    public enum ReaderState
    {
        Unknown = -1,
        Error = -2,
        Absent = 0,
        /// <summary>
        /// Members from Present on count up from Absent: Present 1, Unpowered 2, InUse 3, Exclusive
        /// 4, Mute 5.
        /// </summary>
        Present,
        Unpowered,
        InUse,
        Exclusive,
        Mute,
    }
    
    public enum VendorCommand
    {
        GetFirmwareVersion = 0x01,
        ResetField = 0x02,
        ResetFieldWarm = 0x03,

        AntennaGet = 0x10,
        AntennaActivate = 0x11,
        AntennaDeactivate = 0x12,
        AntennaSelectBoth = 0x13,
        AntennaSelect0 = 0x14,
        AntennaSelect1 = 0x15,
        AntennaSelectNone = 0x16,
        
        /// <summary>
        /// The high nibble groups the codes, with 0x2x for BitrateGet/Set, 0x3x for TxBitrate and
        /// 0x4x for RxBitrate. In each group, low nibble 0 is Get and 1 to 4 are the Set commands
        /// in ascending rate order.
        /// </summary>
        BitrateGet = 0x20,
        BitrateSet106 = 0x21,
        BitrateSet212 = 0x22,
        BitrateSet424 = 0x23,
        BitrateSet848 = 0x24,
        
        TxBitrateGet = 0x30,
        TxBitrateSet106 = 0x31,
        TxBitrateSet212 = 0x32,
        TxBitrateSet424 = 0x33,
        TxBitrateSet848 = 0x34,

        RxBitrateGet = 0x40,
        RxBitrateSet106 = 0x41,
        RxBitrateSet212 = 0x42,
        RxBitrateSet424 = 0x43,
        RxBitrateSet848 = 0x44
    }
}
