/*
 * Bit masks and codes passed to the native API. Enums marked Flags combine by bitwise OR, and
 * several of their members are ready-made unions of others; the rest are plain codes that must not
 * be combined. Some names also exist in Calrefen.EPass.Types with different values, so code
 * importing both namespaces must qualify them.
 */
using System;

namespace Calrefen.ePass
{
    [Flags]
    public enum ApplicationType : ulong
    {
        None = 0,
        /// <summary>
        /// Any is 2^24 - 1, covering the low 24 bits. DL is IDL|EUDL (4|8 = 12), MRTD_DL adds MRTD
        /// (14), and BELID is BEID|BEIDPIC (32|64 = 96).
        /// </summary>
        Any = 16777215,
        MF = 1,
        MRTD = 2,
        IDL = 4,
        EUDL = 8,
        DL = 12,
        MRTD_DL = 14,
        BEID = 32,
        BEIDPIC = 64,
        BELID = 96,
    }

    [Flags]
    public enum AuthenticationType : ulong
    {
        None = 0,
        BAC = 1,
        BAP = 2,
        PACE = 4,
        PACECAM = 8,
        /// <summary>
        /// PACEFULL is PACE|PACECAM (4|8 = 12), BASICACCESS is BAC|BAP|PACE|PACECAM (15), EAC is
        /// CA|TA (768), and FULL sets every bit.
        /// </summary>
        PACEFULL = 12,
        BASICACCESS = 15,
        AA = 16,
        PA = 32,
        CA = 256,
        TA = 512,
        EAC = 768,
        FULL = ulong.MaxValue,
        /// <summary>
        /// 4915 = 4096 + 512 + 256 + 32 + 16 + 2 + 1, that is AutoAppSelection|TA|CA|PA|AA|BAP|BAC,
        /// leaving out the PACE and PACECAM bits.
        /// </summary>
        AllExceptPACE = 4915,
        AutoAppSelection = 4096,
    }

    [Flags]
    public enum BEIDFileFlag : ulong
    {
        NONE = 0,
        ID = 1,
        ID_SGN = 2,
        ADDRESS = 4,
        ADDRESS_SGN = 8,
        PHOTO = 16,
        PUK = 32,
        PREFERENCES = 64,
        BASICKEY = 128,
        ODF = 256,
        TOKENINFO = 512,
        AODF = 1024,
        PRKDF = 2048,
        CDF = 4096,
        CERT2 = 8192,
        CERT3 = 16384,
        CERT4 = 32768,
        CERT6 = 65536,
        CERT8 = 131072,
        ALL = ulong.MaxValue,
    }

    public enum BiometricType
    {
        None = 0,
        Face = 1,
        Finger = 2,
        Iris = 3,
        Other = 4,
    }

    public enum Bitrate
    {
        None = -1,
        B106 = 0,
        B212 = 1,
        B424 = 2,
        B848 = 3,
    }

    /// <summary>
    /// Not a flags enum. Any (131071) has every bit of the four certificate types set, and the same
    /// four numbers reappear in ItemType, so certificate kinds share codes with generic item types.
    /// </summary>
    public enum CertItemType : long
    {
        Any = 131071,
        None = 0,
        X509 = 65537,
        CV = 65538,
        Masterlist = 65792,
        Revocationlist = 66048,
    }

    public enum ConnectionType : ulong
    {
        ConnectExclusiv = 1048577,
        ConnectShared = 1048578,
        ConnectDirect = 1048579,
        DisconnectLeave = 2097152,
        DisconnectReset = 2097168,
        DisconnectUnpower = 2097184,
        DisconnectEject = 2097200,
        ReconnectSharedReset = 4198912,
    }

    public enum CustomInterfaceType : ulong
    {
        Grabber_Data = 1,
        Grabber_Validation = 2,
        Perform_Progress = 3,
        PACE_Select = 16,
        CA_Select = 256,
        TA_GetCertChain = 4096,
        TA_SignChallenge = 8192,
        MDLDataRetrieval = 1048576,
    }

    public enum DatagroupHashMatchType
    {
        Unknown = 0,
        Match = 1,
        NoMatch = 2,
    }

    public enum DeviceType : ulong
    {
        PENTA = 1,
        ICON = 2,
        IDENTY = 3,
        PENTA4X = 16,
        ID1GO = 32,
        ID1GO_INTERNAL = 48,
        ID1GO_EXTERNAL = 64,
    }

    public enum EACVersion
    {
        None = 0,
        Version1 = 1,
        Version2 = 2,
        Version1and2 = 3,
        Version3 = 4,
    }

    public enum ImageFormat
    {
        Unknown = 0,
        BMP = 1,
        PNG = 2,
        JPG = 3,
        JP2 = 4,
        WSQ = 5,
        LJP = 6,
        WLT = 7,
        PPM = 8,
    }

    public enum ItemType : ulong
    {
        None = 0,
        Int = 1,
        BigInt = 2,
        Double = 3,
        String = 4,
        Blob = 5,
        Map = 16,
        List = 17,
        AnyCertificate = 131071,
        X509 = 65537,
        CV = 65538,
        Masterlist = 65792,
        Revocationlist = 66048,
    }

    [Flags]
    public enum KeyType : ulong
    {
        MRZ = 1,
        CAN = 2,
        /// <summary>
        /// AUTO (255) includes both the MRZ and CAN bits.
        /// </summary>
        AUTO = 255,
    }

    public enum LogLevel
    {
        None = 0,
        Error = 1,
        Warn = 2,
        Info = 3,
        Debug = 4,
        Trace = 5,
    }

    [Flags]
    public enum MRTDFileFlag : ulong
    {
        NONE = 0,
        DG01 = 1,
        DG02 = 2,
        DG03 = 4,
        DG04 = 8,
        DG05 = 16,
        DG06 = 32,
        DG07 = 64,
        DG08 = 128,
        DG09 = 256,
        DG10 = 512,
        DG11 = 1024,
        DG12 = 2048,
        DG13 = 4096,
        DG14 = 8192,
        DG15 = 16384,
        DG16 = 32768,
        /// <summary>
        /// The EF entries sit at bits 40 to 46, well above DG01 to DG16 in bits 0 to 15, so both
        /// groups fit in one mask; ALL also sets the unused bits.
        /// </summary>
        EFATRINFO = 1099511627776UL,
        EFDIR = 2199023255552UL,
        EFCARDACCESS = 4398046511104UL,
        EFCARDSECURITY = 8796093022208UL,
        EFSOD = 17592186044416UL,
        EFCOM = 35184372088832UL,
        EFCVCA = 70368744177664UL,
        ALL = ulong.MaxValue,
    }

    public enum PassportState
    {
        Unknown = -1,
        Ready = 1,
        Unready = 0,
    }
}
