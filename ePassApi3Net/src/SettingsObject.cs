/*
 * Exposes named settings as typed properties over a MapObject. Each getter reads one key and each
 * setter writes it back.
 */
using System;

namespace Calrefen.ePass
{
    public class SettingsObject : MapObject
    {
        internal SettingsObject()
            : base(IntPtr.Zero, false)
        { }

        /// <summary>
        /// Every setter of a nullable property reads value.Value, so assigning null throws
        /// InvalidOperationException instead of clearing the key.
        /// </summary>
        public int? MaxAPDUSize { get { return GetInt("MaxAPDUSize"); } set { Set("MaxAPDUSize", value.Value); } }
        public bool? ChipDataAuthenticityConsistency { get { return GetBool("ChipDataAuthenticityConsistency"); } set { Set("ChipDataAuthenticityConsistency", value.Value); } }
        public bool? StrictSignatureFormat { get { return GetBool("StrictSignatureFormat"); } set { Set("StrictSignatureFormat", value.Value); } }
        /// <summary>
        /// A missing value reads as ImageFormat.Unknown rather than null.
        /// </summary>
        public ImageFormat TargetImageFormat { get { var i = GetInt("TargetImageFormat"); return i.HasValue ? (ImageFormat)i.Value : ImageFormat.Unknown; } set { Set("TargetImageFormat", (int)value); } }
        public int? MaxReconnections { get { return GetInt("MaxReconnections"); } set { Set("MaxReconnections", value.Value); } }
        public int? MaxMRZPermutation { get { return GetInt("MaxMRZPermutation"); } set { Set("MaxMRZPermutation", value.Value); } }
        public bool? FirmwareCheck { get { return GetBool("FirmwareCheck"); } set { Set("FirmwareCheck", value.Value); } }
        public int? WaitForChipTimeout { get { return GetInt("WaitForChipTimeout"); } set { Set("WaitForChipTimeout", value.Value); } }
        public int? WaitForChipAbsentTimeout { get { return GetInt("WaitForChipAbsentTimeout"); } set { Set("WaitForChipAbsentTimeout", value.Value); } }
        public int? ChipAccessTimeout { get { return GetInt("ChipAccessTimeout"); } set { Set("ChipAccessTimeout", value.Value); } }
        public int? MaxConnectionRetries { get { return GetInt("MaxConnectionRetries"); } set { Set("MaxConnectionRetries", value.Value); } }
        /// <summary>
        /// A missing value becomes -1, which as a ulong has all 64 bits set, so the getter returns
        /// every flag instead of null. The setter casts through ulong to long, so high flag bits
        /// survive as a negative long.
        /// </summary>
        public AuthenticationType? DoAuthentications { get { var u = GetBigInt("DoAuthentications"); return (AuthenticationType)(ulong)(u.HasValue ? u.Value : -1L); } set { Set("DoAuthentications", (long)(ulong)value.Value); } }
        public long? ReadFiles { get { return GetBigInt("ReadFiles"); } set { Set("ReadFiles", value.Value); } }
        /// <summary>
        /// ReadMRTDFiles and ReadBEIDFiles are two flag views of the same "ReadFiles" bits. Reading
        /// either with no stored value throws, because ReadFiles.Value is taken.
        /// </summary>
        public MRTDFileFlag ReadMRTDFiles { get { return (MRTDFileFlag)(ulong)ReadFiles.Value; } set { ReadFiles = (long)(ulong)value; } }
        public BEIDFileFlag ReadBEIDFiles { get { return (BEIDFileFlag)(ulong)ReadFiles.Value; } set { ReadFiles = (long)(ulong)value; } }

        public string Charset { get { return GetString("Charset"); } set { Set("Charset", value); } }
        public int? ConfidentialLogLevel { get { return GetInt("ConfidentialLogLevel"); } set { Set("ConfidentialLogLevel", value.Value); } }
    }
}
