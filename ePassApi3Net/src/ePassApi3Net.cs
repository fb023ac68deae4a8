/*
 * Reads travel documents and ID cards through a native ePass library driving a smart card reader.
 * ProcessorBase gets a native handle for a reader identifier and passes each step (connect, select
 * an application, authenticate, read files, send raw APDUs, or run a whole scenario) to
 * ePassNative, turning each native result into a bool. It also keeps one callback proxy per
 * interface type in a store tied to that handle. Results are read back by string key through
 * GetString, GetBlob and GetInt from the base classes. SimpleProcessor reads flat keys on the
 * processor itself, while the MapObject, ListObject and SignedData wrappers below each read the
 * keys of one nested PropertyInfo node.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Drawing;
using System.Collections;

using Calrefen.ePassInternal;


namespace Calrefen.ePass
{
    #region Procesor Base

    /// <summary>
    /// Base for processors that own one native handle for the whole object lifetime; every native
    /// call and every callback proxy below uses that same Handle.
    /// </summary>
    public class ProcessorBase : SettingsObject
    {
        /// <summary>
        /// Identifies the responsible (first) connected smart card reader device.
        /// </summary>
        public const string IDENTIFIER_ANY = "Any";
        /// <summary>
        /// Identifies the responsible (first) connected smart card reader device, which is capable of being used in a contactless mode CL.
        /// </summary>
        public const string IDENTIFIER_CL_ANY = "AnyCL";
        /// <summary>
        /// Identifies the responsible (first) connected smart card reader device, which is capable of being used in a contact mode CT.
        /// </summary>
        public const string IDENTIFIER_CT_ANY = "AnyCT";
        /// <summary>
        /// Identifies the responsible (first) connected CALREFEN multi mode smart card reader device in contactless mode CL.
        /// </summary>
        public const string IDENTIFIER_CALREFEN_CL = "CALREFEN GmbH SmartCard Reader 0";
        /// <summary>
        /// Identifies the responsible (first) connected CALREFEN multi mode smart card reader device in contact mode CT.
        /// </summary>
        public const string IDENTIFIER_CALREFEN_CT = "CALREFEN GmbH SmartCard Reader CT 0";

        /// <summary>
        /// Holds one disposable proxy per CustomInterfaceType, each created with Handle; replacing
        /// or clearing a slot disposes the proxy that was there first.
        /// </summary>
        private CustomInterfaceStore _CustInterfaceStore = null;

        /// <summary>
        /// Protected, so only subclasses such as SimpleProcessor can open a handle; with no
        /// arguments it asks for the "Any" reader with no processor options.
        /// </summary>
        protected ProcessorBase(string identifier = IDENTIFIER_ANY, ProcessorOptionType options = ProcessorOptionType.None)
        {
            IntPtr ptr = IntPtr.Zero;

            // Null and "" both throw ArgumentNullException before any native call is made.
            if (string.IsNullOrEmpty(identifier))
                throw new ArgumentNullException("Identifier shall not be empty");

            // The unqualified IDENTIFIER and the ListObject and CertObject identifiers are
            // rejected as reader names even though they are non-empty.
            if (identifier == IDENTIFIER || identifier == ListObject.IDENTIFIER || identifier == CertObject.IDENTIFIER)
                throw new ArgumentException("Invalid identifier");

            // ePassGetHandle fills ptr by reference, and the options enum is widened to UInt64 for
            // it; the native result goes through AssertApi3 before Handle is assigned.
            ePassNative.AssertApi3(ePassNative.ePassGetHandle(identifier, (UInt64)options, ref ptr));
            Handle = ptr;
            // The store is built only after Handle is set, since it is given that handle.
            _CustInterfaceStore = new CustomInterfaceStore(Handle);
        }

        /// <summary>
        /// Runs a whole scenario with PerformOptionType.None.
        /// </summary>
        public bool Perform(PerformScenario scenario, string key = "", KeyType keytype = KeyType.AUTO)
        {
            // A null or empty key selects the keyless native call, and keytype is then ignored;
            // e.g. Perform(s) calls ePassPerform(Handle, s, None), while Perform(s, "K") calls
            // ePassPerformEx with KeyType.AUTO.
            if (string.IsNullOrEmpty(key))
            {
                // Any native result other than Result.Succeeded becomes false, with no further
                // detail for the caller.
                return (ePassNative.ePassPerform(Handle, scenario, PerformOptionType.None) == Result.Succeeded);
            }
            else
            {
                return (ePassNative.ePassPerformEx(Handle, scenario, PerformOptionType.None, key, keytype) == Result.Succeeded);
            }
         }

        /// <summary>
        /// Same key rule as the overload above, but the caller picks the PerformOptionType passed
        /// to either native call.
        /// </summary>
        public bool Perform(PerformScenario scenario, PerformOptionType options, string key = "", KeyType keytype = KeyType.AUTO)
        {
            if (string.IsNullOrEmpty(key))
            {
                return (ePassNative.ePassPerform(Handle, scenario, options) == Result.Succeeded);
            }
            else
            {
                return (ePassNative.ePassPerformEx(Handle, scenario, options, key, keytype) == Result.Succeeded);
            }
        }

        /// <summary>
        /// The single-step methods below each forward one enum to the matching native call and
        /// report only whether it returned Result.Succeeded.
        /// </summary>
        public bool Connection(ConnectionType options)
        {
            return (ePassNative.ePassConnection(Handle, options) == Result.Succeeded);
        }

        public bool SelectApp(ApplicationType options)
        {
            return (ePassNative.ePassSelectApp(Handle, options) == Result.Succeeded);
        }

        public bool Authenticate(AuthenticationType options)
        {
            return (ePassNative.ePassAuthenticate(Handle, options) == Result.Succeeded);
        }

        /// <summary>
        /// Authenticates with an explicit key; unlike Perform, an empty key is still sent to the Ex
        /// call rather than switching to the keyless variant.
        /// </summary>
        public bool Authenticate(AuthenticationType options, string key, KeyType keytype = KeyType.AUTO)
        {
            return (ePassNative.ePassAuthenticateEx(Handle, options, key, keytype) == Result.Succeeded);
        }

        /// <summary>
        /// The MRTDFileFlag value is widened to UInt64 for the native read.
        /// </summary>
        public bool Read(MRTDFileFlag options)
        {
            return (ePassNative.ePassReadFiles(Handle, (UInt64)options) == Result.Succeeded);
        }

        public bool SendAPDU(byte[] apdu)
        {
            // apdu.Length is sent as the byte count, so a null array throws NullReferenceException
            // here before any native call.
            return (ePassNative.ePassSendAPDU(Handle, apdu, apdu.Length) == Result.Succeeded);
        }

 		/// <summary>
 		/// Read-only values such as this come from string-keyed lookups in the base class, not from
 		/// the card at the time of the call.
 		/// </summary>
 		public string Readername
		{
			get { return GetString("Readername"); }
		}
		
 		public byte[] ATR
		{
			get { return GetBlob("ATR"); }
		}
		
 		public byte[] UID
		{
			get { return GetBlob("UID"); }
		}
		
 		public string CountryCode
		{
			get { return GetString("CountryCode"); }
		}
		
 		public string CountrySubCode
		{
			get { return GetString("CountrySubCode"); }
		}
		
 		/// <summary>
 		/// Stored under the "Key" property name; Perform and AuthenticateEx take a key as an
 		/// argument instead.
 		/// </summary>
 		public string Key
		{
			get { return GetString("Key"); }
			set { Set("Key", value); }
		}
		
 		public KeyType KeyType
		{
			// .Value throws InvalidOperationException when GetInt returns null, so reading KeyType
			// needs an integer to be stored under "KeyType".
			get { return (KeyType)GetInt("KeyType").Value; }
			set { Set("KeyType", (Int32)value); }
		}
		
 		/// <summary>
 		/// The setter writes the blob under "CSCertificate", and the getter reads the same key
 		/// back.
 		/// </summary>
 		public byte[] CSCertificate
		{
			get { return GetBlob("CSCertificate"); }
			set { Set("CSCertificate", value); }
		}
		#region Custom functions

        /// <summary>
        /// Empties a slot: it disposes the stored proxy and then removes the entry, so
        /// HasCustomFunction reports false for that type until a new proxy is stored.
        /// </summary>
        private void _SetCustomInterface(CustomInterfaceType type)
        {
            // delete old proxy object, if exitsts
            if (_CustInterfaceStore.ContainsKey(type))
                _CustInterfaceStore[type].Dispose();

            if (_CustInterfaceStore.ContainsKey(type))
                _CustInterfaceStore.Remove(type);
        }

        /// <summary>
        /// Fills a callback slot. The Set methods clear the slot first, since a new proxy registers
        /// itself natively when it is made and disposing the old one afterwards would clear that.
        /// </summary>
        private void _SetCustomInterface(CustomInterfaceType type, ProxyItemBase proxyitem)
        {
            // delete old proxy object, if exitsts
            if (_CustInterfaceStore.ContainsKey(type))
                _CustInterfaceStore[type].Dispose();

            // In the typed setters below, the slot was emptied just before this call, so the
            // indexer adds a new entry and the Dispose branch above finds nothing to dispose.
            _CustInterfaceStore[type] = proxyitem;
        }

        /// <summary>
        /// General setter for any CustomInterfaceType, which does its own clearing. The old proxy
        /// is disposed first. A null function then removes the entry, leaving the slot empty;
        /// otherwise a new ProxyItem is created and the indexer replaces the stored entry.
        /// </summary>
        public void SetCustomFunction(CustomInterfaceType type, CustomFunction function)
        {
            // delete old proxy object, if exitsts
            if (_CustInterfaceStore.ContainsKey(type))
                _CustInterfaceStore[type].Dispose();

            if (function == null)
            {
                if (_CustInterfaceStore.ContainsKey(type))
                    _CustInterfaceStore.Remove(type);
            }
            else
            {
                _CustInterfaceStore[type] = new ProxyItem(Handle, type, function);
            }
        }

        #region Grabber

        /// <summary>
        /// Each typed setter takes two steps: it clears the slot for its fixed interface type, then
        /// stores a new type-specific proxy only when a delegate is given. Passing null therefore
        /// just uninstalls that callback.
        /// </summary>
        public void SetCustomDataGrabber(CustomDataGrabber function)
        {
            _SetCustomInterface(CustomInterfaceType.Grabber_Data);
            if (function != null)
                _SetCustomInterface(CustomInterfaceType.Grabber_Data, new DataGrabberProxyItem(Handle, function));
        }

        /// <summary>
        /// Same clear-then-store steps for Grabber_Validation, wrapping the delegate in
        /// ValidationGrabberProxyItem.
        /// </summary>
        public void SetCustomValidationGrabber(CustomValidationGrabber function)
        {
            _SetCustomInterface(CustomInterfaceType.Grabber_Validation);
            if (function != null)
                _SetCustomInterface(CustomInterfaceType.Grabber_Validation, new ValidationGrabberProxyItem(Handle, function));
        }

        #endregion

        #region Progress

        /// <summary>
        /// Same clear-then-store steps for Perform_Progress, wrapping the delegate in
        /// PerformProgressProxyItem.
        /// </summary>
        public void SetCustomProgressReporter(CustomProgressReporter function)
        {
            _SetCustomInterface(CustomInterfaceType.Perform_Progress);
            if (function != null)
                _SetCustomInterface(CustomInterfaceType.Perform_Progress, new PerformProgressProxyItem(Handle, function));
        }

        #endregion

        #region Select Handler

        /// <summary>
        /// PACE_Select slot; a null handler leaves it empty.
        /// </summary>
        public void SetCustomPACESelectHandler(CustomPACESelectHandler function)
        {
            _SetCustomInterface(CustomInterfaceType.PACE_Select);
            if (function != null)
                _SetCustomInterface(CustomInterfaceType.PACE_Select, new PACESelectProxyItem(Handle, function));
        }

        /// <summary>
        /// CA_Select slot; a null handler leaves it empty.
        /// </summary>
        public void SetCustomCASelectHandler(CustomCASelectHandler function)
        {
            _SetCustomInterface(CustomInterfaceType.CA_Select);
            if (function != null)
                _SetCustomInterface(CustomInterfaceType.CA_Select, new CASelectProxyItem(Handle, function));
        }

        #endregion

        #region Capture

        /// <summary>
        /// TA_GetCertChain slot; the proxy is built with the same Handle as every other proxy.
        /// </summary>
        public void SetCustomTAGetCertChainHandler(CustomTAGetCertChainHandler function)
        {
            _SetCustomInterface(CustomInterfaceType.TA_GetCertChain);
            if (function != null)
                _SetCustomInterface(CustomInterfaceType.TA_GetCertChain, new TAGetCertChainProxyItem(Handle, function));
        }

        /// <summary>
        /// TA_SignChallenge slot; the same clear-then-store steps as the other typed setters.
        /// </summary>
        public void SetCustomTASignChallengeHandler(CustomTASignChallengeHandler function)
        {
            _SetCustomInterface(CustomInterfaceType.TA_SignChallenge);
            if (function != null)
                _SetCustomInterface(CustomInterfaceType.TA_SignChallenge, new TASignChallengeProxyItem(Handle, function));
        }

        #endregion

        /// <summary>
        /// True whenever a proxy is stored for the type, whichever setter placed it; after a setter
        /// is called with null it gives false.
        /// </summary>
        public bool HasCustomFunction(CustomInterfaceType type)
        {
            return _CustInterfaceStore.ContainsKey(type);
        }

        #endregion

    }
    #endregion


   #region Simple Procesor

    /// <summary>
    /// Sealed processor opened with ProcessorOptionType.SimplePropTree, exposing read results as
    /// flat string keys on the processor itself.
    /// </summary>
    public sealed class SimpleProcessor : ProcessorBase
    {
        public SimpleProcessor(string identifier = IDENTIFIER_ANY) : base(identifier, ProcessorOptionType.SimplePropTree)
        {
        }

 		/// <summary>
 		/// Prefixes the name with "EF_", so filename "DG01" reads the same key as GetEF(1).
 		/// </summary>
 		public byte[] GetEF(string filename)
		{
			return GetBlob("EF_" + filename);
		}
		
 		/// <summary>
 		/// Pads numbers below 10 with one zero: 1 gives "EF_DG01", 14 gives "EF_DG14" and 100 gives
 		/// "EF_DG100". Any value below 10, negatives included, gets the zero.
 		/// </summary>
 		public byte[] GetEF(int dg)
		{
			return GetBlob("EF_DG" + ((dg < 10) ? "0" : "") + dg.ToString());
		}
		

 		public string MRZ
		{
			get { return GetString("MRZ"); }
		}
		

 		/// <summary>
 		/// Shortcut for GetBiometricImgData(Face, 0), which reads the key "BiometricFace0ImgData".
 		/// </summary>
 		public byte[] BiometricFaceImgData
		{
			get { return GetBiometricImgData(BiometricType.Face, 0); }
		}
		
 		public byte[] BiometricFaceImgConverted
		{
			get { return GetBiometricImgConverted(BiometricType.Face, 0); }
		}
		
 		public ImageFormat BiometricFaceImgFormat
		{
            // Reads the integer under "BiometricFace0ImgFormat" through BiometricImgFormat, which
            // throws if none is stored.
            get { return BiometricImgFormat(BiometricType.Face, 0); }
		}
		
 		public Image BiometricFaceImage
		{
			get
            {
                // Missing data gives null. Otherwise Image.FromStream decodes the bytes and throws
                // ArgumentException if they are not in an image format GDI+ can read. The
                // MemoryStream is left open because an Image made from a stream needs that stream
                // for its whole lifetime.
                byte[] bytes = BiometricFaceImgData;
                if (bytes == null) return null;
                MemoryStream ms = new MemoryStream(bytes);
                return Image.FromStream(ms);
            }
		}
		
 		public Image BiometricFaceImageConverted
		{
			get
            {
                // Same null check and decoding as BiometricFaceImage, applied to the converted
                // bytes.
                byte[] bytes = BiometricFaceImgConverted;
                if (bytes == null) return null;
                MemoryStream ms = new MemoryStream(bytes);
                return Image.FromStream(ms);
            }
		}
		

        string _biokey(BiometricType type, int index, string what)
        {
            // Joins the enum name, the index and the suffix with no separator or padding: (Face,
            // 0, "ImgFormat") gives "BiometricFace0ImgFormat", and index 12 gives
            // "BiometricFace12ImgFormat".
            return "Biometric" + type.ToString() + index.ToString() + what;
        }

        public byte[] GetBiometricImgData(BiometricType type, int index)
        {
            return GetBlob(_biokey(type, index, "ImgData"));
        }

        public byte[] GetBiometricImgConverted(BiometricType type, int index)
        {
            return GetBlob(_biokey(type, index, "ImgConverted"));
        }

        public ImageFormat BiometricImgFormat(BiometricType type, int index)
        {
            // .Value throws when no integer is stored, and the cast to ImageFormat does no range
            // check, so an unknown number yields an undefined enum value rather than an error.
            return (ImageFormat)GetInt(_biokey(type, index, "ImgFormat")).Value;
        }

        /// <summary>
        /// The general form of the face image properties, for any biometric type and index, with
        /// the same null and decode behaviour.
        /// </summary>
        public Image GetBiometricImage(BiometricType type, int index)
        {
            byte[] bytes = GetBiometricImgData(type, index);
            if (bytes == null) return null;
            MemoryStream ms = new MemoryStream(bytes);
            return Image.FromStream(ms);
        }

        public Image GetBiometricImageConverted(BiometricType type, int index)
        {
            byte[] bytes = GetBiometricImgConverted(type, index);
            if (bytes == null) return null;
            MemoryStream ms = new MemoryStream(bytes);
            return Image.FromStream(ms);
        }
        
        /// <summary>
        /// The portrait and signature values use fixed keys rather than keys built by _biokey.
        /// </summary>
        public byte[] PortraitImgData
		{
			get { return GetBlob("PortraitImgData"); }
		}
		
 		public byte[] PortraitImgConverted
		{
			get { return GetBlob("PortraitImgConverted"); }
		}
		
 		public ImageFormat PortraitImgFormat
		{
			// Throws through .Value when "PortraitImgFormat" holds no integer.
			get { return (ImageFormat)GetInt("PortraitImgFormat").Value; }
		}
		
		public Image PortraitImage
		{
			get
            {
                // Returns null when no portrait bytes are stored; otherwise decodes them, keeping
                // the stream open as the face image does.
                byte[] bytes = PortraitImgData;
                if (bytes == null) return null;
                MemoryStream ms = new MemoryStream(bytes);
                return Image.FromStream(ms);
            }
		}
		
 		public Image PortraitImageConverted
		{
			get
            {
                byte[] bytes = PortraitImgConverted;
                if (bytes == null) return null;
                MemoryStream ms = new MemoryStream(bytes);
                return Image.FromStream(ms);
            }
		}
		

 		public byte[] SignatureImgData
		{
			get { return GetBlob("SignatureImgData"); }
		}
		
 		public byte[] SignatureImgConverted
		{
			get { return GetBlob("SignatureImgConverted"); }
		}
		
 		public ImageFormat SignatureImgFormat
		{
			// Cast with .Value, so a missing "SignatureImgFormat" throws rather than returning a
			// default.
			get { return (ImageFormat)GetInt("SignatureImgFormat").Value; }
		}
		
		public Image SignatureImage
		{
			get
            {
                byte[] bytes = SignatureImgData;
                if (bytes == null) return null;
                MemoryStream ms = new MemoryStream(bytes);
                return Image.FromStream(ms);
            }
		}
		
 		/// <summary>
 		/// Decodes the SignatureImgConverted bytes; it is the converted counterpart of
 		/// SignatureImage.
 		/// </summary>
 		public Image ImageConverted
		{
			get
            {
                byte[] bytes = SignatureImgConverted;
                if (bytes == null) return null;
                MemoryStream ms = new MemoryStream(bytes);
                return Image.FromStream(ms);
            }
		}
		

 		/// <summary>
 		/// Nullable, so a missing value comes back as null instead of throwing.
 		/// </summary>
 		public int? DatagroupsCOM
		{
			get { return GetInt("DatagroupsCOM"); }
		}
		
 		public int? DatagroupsSOD
		{
			get { return GetInt("DatagroupsSOD"); }
		}
		
 		public byte[] DSCertificate
		{
			get { return GetBlob("DSCertificate"); }
		}
		
 		public string DSCertificateInfo
		{
			get { return GetString("DSCertificateInfo"); }
		}
		
 		public string CSCertificateInfo
		{
			get { return GetString("CSCertificateInfo"); }
		}
		
 		public string LDSVersion
		{
			get { return GetString("LDSVersion"); }
		}
		
 		public ApplicationType AppSelected
		{
			// This getter and the two Auth getters below cast the stored integer with .Value,
			// which throws when nothing is stored under the key.
			get { return (ApplicationType)GetInt("AppSelected").Value; }
		}
		
 		public AuthenticationType AuthFailed
		{
			get { return (AuthenticationType)GetInt("AuthFailed").Value; }
		}
		
 		public AuthenticationType AuthSucceeded
		{
			get { return (AuthenticationType)GetInt("AuthSucceeded").Value; }
		}
		
 		public string ReaderConnected
		{
			get { return GetString("ReaderConnected"); }
		}
		
 		public string UsedKey
		{
			get { return GetString("UsedKey"); }
		}
		

        /// <summary>
        /// Builds the key from "DG", a two-digit number and a suffix, e.g. 2 gives
        /// "DG02_HashStored". GetDGHashComputed(2) and GetDGHashMatch(2) read the matching keys for
        /// the same group.
        /// </summary>
        public byte[] GetDGHashStored(int dg)
        {
            return GetBlob("DG" + ((dg < 10) ? "0" : "") + dg.ToString() + "_HashStored");
        }

        public byte[] GetDGHashComputed(int dg)
        {
            return GetBlob("DG" + ((dg < 10) ? "0" : "") + dg.ToString() + "_HashComputed");
        }
        
        /// <summary>
        /// Nullable, so a data group without a stored match value gives null.
        /// </summary>
        public int? GetDGHashMatch(int dg)
        {
            return GetInt("DG" + ((dg < 10) ? "0" : "") + dg.ToString() + "_HashMatch");
        }

        public bool ActiveAuthenticationAvailable
        {
            // Uses the GetInt overload with a default of 0, so a missing value reads as false and
            // any nonzero value as true.
            get { return (GetInt("AAAvailable", 0) != 0);  }
        }

        /// <summary>
        /// The three EAC version getters throw through .Value when their integer is missing.
        /// </summary>
        public EACVersion ChipAuthenticationVersion
        {
            get { return (EACVersion)GetInt("CAVersion").Value; }
        }

        public EACVersion TerminalAuthenticationVersion
        {
            get { return (EACVersion)GetInt("TAVersion").Value; }
        }

        public EACVersion EACVersion
        {
            get { return (EACVersion)GetInt("EACVersion").Value; }
        }

        /// <summary>
        /// Maps a stored status string to PerformResult: null or "" gives NotPerformed, exactly
        /// "Succeeded" or "Failed" map to themselves, and anything else gives Unknown. The
        /// comparison is ordinal and case-sensitive, so "succeeded" gives Unknown.
        /// </summary>
        private PerformResult _to_PerformResult(string result)
        {
            if (string.IsNullOrEmpty(result))
                return PerformResult.NotPerformed;

            if (result == "Succeeded")
                return PerformResult.Succeeded;
            else if (result == "Failed")
                return PerformResult.Failed;
            else
                return PerformResult.Unknown;
        }
        
        /// <summary>
        /// Each of these getters reads a status string under a short key such as "CA" or "PACE" and
        /// maps it through _to_PerformResult, so they never throw for a missing value.
        /// </summary>
        public PerformResult ChipAuthentication
        {
            get { return _to_PerformResult(GetString("CA")); }
        }
        
        public PerformResult ActiveAuthentication
        {
            get { return _to_PerformResult(GetString("AA")); }
        }
        
        public PerformResult TerminalAuthentication
        {
            get { return _to_PerformResult(GetString("TA")); }
        }
        
        public PerformResult PassiveAuthentication
        {
            get { return _to_PerformResult(GetString("PA")); }
        }

        public PerformResult PACE
        {
            get { return _to_PerformResult(GetString("PACE")); }
        }
        
        public PerformResult BAC
        {
            get { return _to_PerformResult(GetString("BAC")); }
        }

        public PerformResult BAP
        {
            get { return _to_PerformResult(GetString("BAP")); }
        }
        
        public PerformResult PACECAM
        {
            get { return _to_PerformResult(GetString("PACECAM")); }
        }

        
    }
    #endregion


    /// <summary>
    /// Read-only view over one nested property node. The internal constructor means only code in
    /// this assembly that holds a PropertyInfo can create it.
    /// </summary>
    public class DocumentDetails : MapObject
    {
        internal DocumentDetails(PropertyInfo info) : base(info)
        {
        }

		public string IssuingAuthority
		{
			get { return GetString("IssuingAuthority"); }
		}
		
		public string DateOfIssue
		{
			get { return GetString("DateOfIssue"); }
		}
		
		/// <summary>
		/// Returns the generic ListObject from GetListObject rather than a typed list.
		/// </summary>
		public ListObject OtherPersons
		{
			get { return GetListObject("OtherPersons"); }
		}
		
		public string Endorsements
		{
			get { return GetString("Endorsements"); }
		}
		
		public string TaxExitRequirements
		{
			get { return GetString("TaxExitRequirements"); }
		}
		
		public byte[] ImageOfFront
		{
			get { return GetBlob("ImageOfFront"); }
		}
		
		public byte[] ImageOfRear
		{
			get { return GetBlob("ImageOfRear"); }
		}
		
		public string PersonalizationTime
		{
			get { return GetString("PersonalizationTime"); }
		}
		
		public string PersonalizationDeviceSN
		{
			get { return GetString("PersonalizationDeviceSN"); }
		}
		
    }

    /// <summary>
    /// Map view with string fields under plain keys and under keys with "Local" appended, e.g.
    /// FamilyName and FamilyNameLocal; only Version is read as a nullable int.
    /// </summary>
    public class OtherDetailsDZA : MapObject
    {
        internal OtherDetailsDZA(PropertyInfo info) : base(info)
        {
        }

		public int? Version
		{
			get { return GetInt("Version"); }
		}
		
		public string BloodType
		{
			get { return GetString("BloodType"); }
		}
		
		public string FamilyNameLocal
		{
			get { return GetString("FamilyNameLocal"); }
		}
		
		public string GivenNamesLocal
		{
			get { return GetString("GivenNamesLocal"); }
		}
		
		public string IssuingAuthorityLocal
		{
			get { return GetString("IssuingAuthorityLocal"); }
		}
		
		public string PlaceOfBirthLocal
		{
			get { return GetString("PlaceOfBirthLocal"); }
		}
		
		public string Unknown
		{
			// Reads the key literally named "Unknown".
			get { return GetString("Unknown"); }
		}
		
		public string FamilyName
		{
			get { return GetString("FamilyName"); }
		}
		
		public string Mrz
		{
			get { return GetString("Mrz"); }
		}
		
		public string PlaceOfBirth
		{
			get { return GetString("PlaceOfBirth"); }
		}
		
		public string GivenNames
		{
			get { return GetString("GivenNames"); }
		}
		
    }

    /// <summary>
    /// Map view of personal data where every field is a string except OtherNames, which is a
    /// ListObject, and ProofOfCitizenship, which is a blob.
    /// </summary>
    public class PersonalDetails : MapObject
    {
        internal PersonalDetails(PropertyInfo info) : base(info)
        {
        }

		public string FullName
		{
			get { return GetString("FullName"); }
		}
		
		public ListObject OtherNames
		{
			get { return GetListObject("OtherNames"); }
		}
		
		public string PersonalNumber
		{
			get { return GetString("PersonalNumber"); }
		}
		
		public string BirthDate
		{
			get { return GetString("BirthDate"); }
		}
		
		public string BirthPlace
		{
			get { return GetString("BirthPlace"); }
		}
		
		public string PermanentAddress
		{
			get { return GetString("PermanentAddress"); }
		}
		
		public string Telephone
		{
			get { return GetString("Telephone"); }
		}
		
		public string Profession
		{
			get { return GetString("Profession"); }
		}
		
		public string Title
		{
			get { return GetString("Title"); }
		}
		
		public string PersonalSummary
		{
			get { return GetString("PersonalSummary"); }
		}
		
		public byte[] ProofOfCitizenship
		{
			get { return GetBlob("ProofOfCitizenship"); }
		}
		
		public string OtherValidTDnumbers
		{
			get { return GetString("OtherValidTDnumbers"); }
		}
		
		public string CustodyInformation
		{
			get { return GetString("CustodyInformation"); }
		}
		
    }

    /// <summary>
    /// Each check reads the integer stored under the check name with "Enum" appended, such as
    /// "ChipAccessEnum", and casts it to ValidationResult.
    /// </summary>
    public class ValidationInfo : MapObject
    {
        internal ValidationInfo(PropertyInfo info) : base(info)
        {
        }

		public ValidationResult ChipPresent
		{
			// .Value throws when the integer is missing, and the enum cast does not check the
			// range.
			get { return (ValidationResult)GetInt("ChipPresentEnum").Value; }
		}
		
		public ValidationResult ChipAccess
		{
			get { return (ValidationResult)GetInt("ChipAccessEnum").Value; }
		}
		
		public ValidationResult ChipAuthenticity
		{
			get { return (ValidationResult)GetInt("ChipAuthenticityEnum").Value; }
		}
		
		public ValidationResult ChipDataAuthenticity
		{
			get { return (ValidationResult)GetInt("ChipDataAuthenticityEnum").Value; }
		}
		
		public ValidationResult CrossCheckMRZ
		{
			get { return (ValidationResult)GetInt("CrossCheckMRZEnum").Value; }
		}
		
		public ValidationResult CrossCheckDatagroups
		{
			get { return (ValidationResult)GetInt("CrossCheckDatagroupsEnum").Value; }
		}
		
		public ValidationResult CrossCheckIssuer
		{
			get { return (ValidationResult)GetInt("CrossCheckIssuerEnum").Value; }
		}
		
        /// <summary>
        /// Nullable, so it yields null when nothing is stored; the key uses the same spelling as
        /// the property.
        /// </summary>
        public int? SupiciousDG
		{
			get { return GetInt("SupiciousDG"); }
		}
		
    }

    /// <summary>
    /// Map view where every field, Version included, is read as a string.
    /// </summary>
    public class BEIDAddress : MapObject
    {
        internal BEIDAddress(PropertyInfo info) : base(info)
        {
        }

		public string Version
		{
			get { return GetString("Version"); }
		}
		
		public string Street
		{
			get { return GetString("Street"); }
		}
		
		public string ZipCode
		{
			get { return GetString("ZipCode"); }
		}
		
		public string Municipality
		{
			get { return GetString("Municipality"); }
		}
		
    }

    /// <summary>
    /// Here Version is a nullable int, and SerialNr and Data are raw blobs.
    /// </summary>
    public class BEIDCardInfo : MapObject
    {
        internal BEIDCardInfo(PropertyInfo info) : base(info)
        {
        }

		public int? Version
		{
			get { return GetInt("Version"); }
		}
		
		public byte[] SerialNr
		{
			get { return GetBlob("SerialNr"); }
		}
		
		public byte[] Data
		{
			get { return GetBlob("Data"); }
		}
		
    }
    
    /// <summary>
    /// Dates appear twice, under a plain key and under a key with "Iso" appended, both as strings;
    /// nothing here parses them.
    /// </summary>
    public class BEIDInfo : MapObject
    {
        internal BEIDInfo(PropertyInfo info) : base(info)
        {
        }

		public string Version
		{
			get { return GetString("Version"); }
		}
		
		public string CardNr
		{
			get { return GetString("CardNr"); }
		}
		
		public string ChipNr
		{
			get { return GetString("ChipNr"); }
		}
		
		public string ValidityBeginDate
		{
			get { return GetString("ValidityBeginDate"); }
		}
		
		public string ValidityBeginDateIso
		{
			get { return GetString("ValidityBeginDateIso"); }
		}
		
		public string ValidityEndDate
		{
			get { return GetString("ValidityEndDate"); }
		}
		
		public string ValidityEndDateIso
		{
			get { return GetString("ValidityEndDateIso"); }
		}
		
		public string IssuingMunicipality
		{
			get { return GetString("IssuingMunicipality"); }
		}
		
		public string NationNr
		{
			get { return GetString("NationNr"); }
		}
		
		public string Surname
		{
			get { return GetString("Surname"); }
		}
		
		public string FirstNames
		{
			get { return GetString("FirstNames"); }
		}
		
		public string FirstLetterOfThirdGivenName
		{
			get { return GetString("FirstLetterOfThirdGivenName"); }
		}
		
		public string Nationality
		{
			get { return GetString("Nationality"); }
		}
		
		public string LocationOfBirth
		{
			get { return GetString("LocationOfBirth"); }
		}
		
		public string DateOfBirth
		{
			get { return GetString("DateOfBirth"); }
		}
		
		public string DateOfBirthIso
		{
			get { return GetString("DateOfBirthIso"); }
		}
		
		public string Gender
		{
			get { return GetString("Gender"); }
		}
		
		public string Nobility
		{
			get { return GetString("Nobility"); }
		}
		
		public string DocumentType
		{
			get { return GetString("DocumentType"); }
		}
		
		public string SpecialStatus
		{
			get { return GetString("SpecialStatus"); }
		}
		
		public string PhotoHash
		{
			get { return GetString("PhotoHash"); }
		}
		
		public string Duplicata
		{
			get { return GetString("Duplicata"); }
		}
		
		public string SpecialOrganization
		{
			get { return GetString("SpecialOrganization"); }
		}
		
		public string MemberOfFamily
		{
			get { return GetString("MemberOfFamily"); }
		}
		
		public string DateAndCountryOfProtection
		{
			get { return GetString("DateAndCountryOfProtection"); }
		}
		
		public string WorkPermitType
		{
			get { return GetString("WorkPermitType"); }
		}
		
		public string Vat1
		{
			get { return GetString("Vat1"); }
		}
		
		public string Vat2
		{
			get { return GetString("Vat2"); }
		}
		
		public string RegionalFileNumber
		{
			get { return GetString("RegionalFileNumber"); }
		}
		
		public string BasicKeyHash
		{
			get { return GetString("BasicKeyHash"); }
		}
		
    }

    /// <summary>
    /// Adds biometric fields to ImageInfo. It can be built from a single node through PropertyInfo
    /// or from a list entry through IndexedInfo, the form BiometricList uses.
    /// </summary>
    public class BiometricInfo : ImageInfo
    {
        internal BiometricInfo(PropertyInfo info) : base(info)
        {
        }

        internal BiometricInfo(IndexedInfo info) : base(info)
        {
        }

		public byte[] Biometric
		{
			get { return GetBlob("Biometric"); }
		}
		
		public string ICAOHeaderVersion
		{
			get { return GetString("ICAOHeaderVersion"); }
		}
		
		public string BiometricType
		{
			// Reads the key "Type", which differs from the property name.
			get { return GetString("Type"); }
		}
		
        /// <summary>
        /// Nullable, so a missing sub-type gives null.
        /// </summary>
        public int? SubType
		{
			get { return GetInt("SubType"); }
		}
		
		public string CreationDate
		{
			get { return GetString("CreationDate"); }
		}
		
		public string ValidityPeriod
		{
			get { return GetString("ValidityPeriod"); }
		}
		
		public string ReferenceCreator
		{
			get { return GetString("ReferenceCreator"); }
		}
		
		public string FormatOwner
		{
			get { return GetString("FormatOwner"); }
		}
		
		public string FormatType
		{
			get { return GetString("FormatType"); }
		}
		
    }

    public class BiometricList : ListObject
    {
        internal BiometricList(PropertyInfo info) : base(info)
        {
        }

        /// <summary>
        /// Returns null when GetIndexedInfo returns null for the index; otherwise each access
        /// creates a new wrapper object.
        /// </summary>
        public BiometricInfo this[int index]
        {
            get
            {
                IndexedInfo info = GetIndexedInfo(index);
                return (info == null) ? null : new BiometricInfo(info);
            }
        }

        /// <summary>
        /// A deferred iterator: nothing is read until enumeration, and Size is re-read on each loop
        /// test. Entries with null info are skipped, so Size 3 with a null entry at index 1 yields
        /// two items.
        /// </summary>
        public IEnumerable<BiometricInfo> BiometricItem
		{
			get
            {
                for (int i = 0; i < Size; i++)
                {
                    IndexedInfo info = GetIndexedInfo(i);
                    if (info == null) continue;
                    yield return new BiometricInfo(info);
                }
            }
		}
    }

    /// <summary>
    /// Adds security-object fields to SignedData.
    /// </summary>
    public class DocumentSecurity : SignedData
    {
        internal DocumentSecurity(PropertyInfo info) : base(info)
        {
        }

        public int? Datagroups
		{
			get { return GetInt("Datagroups"); }
		}
		
		public string DatagroupList
		{
			get { return GetString("DatagroupList"); }
		}
		
		/// <summary>
		/// Wraps the nested "DatagroupHashes" node in a new DatagroupHashList on each read, or
		/// returns null when GetPropertyInfo finds none.
		/// </summary>
		public DatagroupHashList DatagroupHashes
		{
			get 
            {
                PropertyInfo info = GetPropertyInfo("DatagroupHashes");
                return (info == null) ? null : new DatagroupHashList(info);
            }
		}
		
        /// <summary>
        /// The hash algorithm is offered both as a nullable integer here and as a string under
        /// "HashAlgorithm".
        /// </summary>
        public int? HashAlgoEnum
		{
			get { return GetInt("HashAlgoEnum"); }
		}
		
		public string HashAlgorithm
		{
			get { return GetString("HashAlgorithm"); }
		}
		
		public string SecurityObjectType
		{
			get { return GetString("SecurityObjectType"); }
		}
		
    }

    /// <summary>
    /// Map view of licence text fields, all read as strings except Categories. Dates are also given
    /// under keys with "Iso" appended.
    /// </summary>
    public class EUDLTextElements : MapObject
    {
        internal EUDLTextElements(PropertyInfo info) : base(info)
        {
        }

		public string ApprovalNumber
		{
			get { return GetString("ApprovalNumber"); }
		}
		
		public string IssuingState
		{
			get { return GetString("IssuingState"); }
		}
		
		public string Surnames
		{
			get { return GetString("Surnames"); }
		}
		
		public string OtherNames
		{
			get { return GetString("OtherNames"); }
		}
		
		public string DateOfBirth
		{
			get { return GetString("DateOfBirth"); }
		}
		
		public string DateOfBirthIso
		{
			get { return GetString("DateOfBirthIso"); }
		}
		
		public string PlaceOfBirth
		{
			get { return GetString("PlaceOfBirth"); }
		}
		
		public string Nationality
		{
			get { return GetString("Nationality"); }
		}
		
		public string Gender
		{
			get { return GetString("Gender"); }
		}
		
		public string DateOfIssue
		{
			get { return GetString("DateOfIssue"); }
		}
		
		public string DateOfIssueIso
		{
			get { return GetString("DateOfIssueIso"); }
		}
		
		public string DateOfExpiry
		{
			get { return GetString("DateOfExpiry"); }
		}
		
		public string DateOfExpiryIso
		{
			get { return GetString("DateOfExpiryIso"); }
		}
		
		public string IssuingAuthority
		{
			get { return GetString("IssuingAuthority"); }
		}
		
		public string AdministrativeNumber
		{
			get { return GetString("AdministrativeNumber"); }
		}

		public string DocumentNumber
		{
			get { return GetString("DocumentNumber"); }
		}
		
		public string PlaceOfResidence
		{
			get { return GetString("PlaceOfResidence"); }
		}
		
		/// <summary>
		/// Returns the generic ListObject for the "Categories" key.
		/// </summary>
		public ListObject Categories
		{
			get { return GetListObject("Categories"); }
		}
		
    }

    /// <summary>
    /// A second licence view with a similar key set; dates are likewise offered as plain and "Iso"
    /// strings.
    /// </summary>
    public class DLData : MapObject
    {
        internal DLData(PropertyInfo info) : base(info)
        {
        }

		public string FamilyName
		{
			get { return GetString("FamilyName"); }
		}
		
		public string GivenNames
		{
			get { return GetString("GivenNames"); }
		}
		
		public string DateOfBirth
		{
			get { return GetString("DateOfBirth"); }
		}
		
		public string DateOfBirthIso
		{
			get { return GetString("DateOfBirthIso"); }
		}
		
		public string DateOfIssue     
		{
			get { return GetString("DateOfIssue"); }
		}
		
		public string DateOfIssueIso     
		{
			get { return GetString("DateOfIssueIso"); }
		}
		
		public string DateOfExpiry     
		{
			get { return GetString("DateOfExpiry"); }
		}
		
		public string DateOfExpiryIso     
		{
			get { return GetString("DateOfExpiryIso"); }
		}
		
		public string IssuingCountry     
		{
			get { return GetString("IssuingCountry"); }
		}
		
		public string IssuingAuthority     
		{
			get { return GetString("IssuingAuthority"); }
		}
		
		public string LicenseNumber    
		{
			get { return GetString("LicenseNumber"); }
		}
		
		/// <summary>
		/// Categories comes back as a plain ListObject, as in EUDLTextElements.
		/// </summary>
		public ListObject Categories
		{
			get { return GetListObject("Categories"); }
		}
		
    }
}
