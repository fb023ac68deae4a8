/*
 * Declares the managed entry points into the native ePassApi3Native.dll library, plus helpers that
 * turn its status codes into exceptions. Two families of imports sit side by side. The first
 * returns a plain int status and hands data back through out IntPtr pointers, often with an extra
 * dataHandle. The second returns ePass.Result and works through opaque IntPtr handles, map and
 * list accessors, caller-supplied StringBuilder or byte buffers with a by-reference size, and
 * stdcall callback delegates. AssertApi2 checks an int status and AssertApi3 checks an
 * ePass.Result, throwing EPass.EPassException or ePass.ePassException on anything other than
 * success.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Calrefen.ePassInternal
{
    /// <summary>
    /// Has no instance state: apart from the nested delegate types, every member is static. The
    /// DllImport attributes set only the library name, so each import uses the marshaling defaults.
    /// Plain string arguments therefore travel as ANSI char pointers, and bool parameters or
    /// returns travel as 4-byte Win32 BOOL values.
    /// </summary>
    internal class ePassNative
    {
        #region Delegate Functions

        /// <summary>
        /// Unlike the delegates below, this one has no UnmanagedFunctionPointer attribute, so it is
        /// marshaled with the default calling convention and character set. It is the callback type
        /// passed to EPassFrameworkInit. A delegate handed to native code must stay referenced from
        /// managed code for as long as native code may call it, because the function pointer does
        /// not keep the delegate alive.
        /// </summary>
        public delegate void TLoggingCallback(string message);

        /// <summary>
        /// Signature for callbacks registered through ePassSetCustomInterface. The callback returns
        /// an ePass.Result to the native caller rather than throwing, so an exception escaping into
        /// native code must be avoided inside it. Both the registration and the callback carry an
        /// IntPtr ctx.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate ePass.Result ePassCustomFunction(IntPtr ctx, IntPtr sender, IntPtr datahandle);

        /// <summary>
        /// Enumeration callback used by ePassListEnumerateIndexedBLOBs. Data arrives as a raw
        /// pointer plus a byte count rather than a managed array, so getting the bytes into a
        /// byte[] needs Marshal.Copy with size as the length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void ePassEnumerateBLOBFunction(IntPtr ctx, IntPtr data, int size);

        /// <summary>
        /// Enumeration callback used by ePassEnumerateCerts and ePassEnumerateCertChilds. It
        /// receives one IntPtr handle per call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void ePassEnumerateHandleFunction(IntPtr ctx, IntPtr handle);

        /// <summary>
        /// Enumeration callback used by ePassEnumerateReader, ePassMapEnumerateKeys and
        /// ePassListEnumerateIndexedStrings. The LPStr parameter is converted into a new managed
        /// string on each invocation.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void ePassEnumerateStringFunction(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string str);

        /// <summary>
        /// Logging callback registered with ePassRegisterLogging. Unlike the other callbacks, it
        /// carries no ctx pointer, so any state it needs has to come from the delegate's own
        /// target.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void ePassLoggingFunction(ePass.LogLevel level, [MarshalAs(UnmanagedType.LPStr)] string logmessage);

        /// <summary>
        /// Callback registered with ePassSetReaderStateChangedHandler. It receives the reader name
        /// as an ANSI string together with the new reader and passport states.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void ePassReaderStateChangedFunction(IntPtr ctx,
            [MarshalAs(UnmanagedType.LPStr)] string reader,
            ePass.ReaderState readerstate, ePass.PassportState passportstate);

        #endregion Delegate Functions

        #region API 2 Functions (Obsolete)

        /// <summary>
        /// Takes the logging callback plus two int option values and returns an int status meant
        /// for AssertApi2. The delegate passed here falls under the keep-alive rule noted on
        /// TLoggingCallback.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassFrameworkInit(TLoggingCallback loggingCallback, int loggingOptions, int settings);
        /// <summary>
        /// Returns an int status like the other functions in this group.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassFrameworkDestroy();

        /// <summary>
        /// Returns the readers as a count plus a raw pointer, along with a separate dataHandle.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetPassportReaders(out int readersCount, out IntPtr readers, out IntPtr dataHandle);
        /// <summary>
        /// shareMode and useShortFieldIdentifiers are plain ints, not enums or bools. The reader
        /// name is marshaled as an ANSI string.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetPassports(string reader, int shareMode,
            int useShortFieldIdentifiers, out int passportIDsCount, out IntPtr passportIDs, out IntPtr dataHandle);

        /// <summary>
        /// Takes a raw pointer and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassFree(IntPtr ptr);

        /// <summary>
        /// Takes a passport pointer plus an int disconnect mode.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassFreePassport(IntPtr ptr, int disconnectMode);

        /// <summary>
        /// Takes a SAM card pointer and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassFreeSAMCard(IntPtr ptr);

        /// <summary>
        /// Returns void, so the status cannot go through AssertApi2. The text comes back as a raw
        /// pointer that still has to be turned into a managed string.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern void EPassGetErrorString(int errorCode, out IntPtr errorString);
        /// <summary>
        /// Returns void and yields the description as a raw pointer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern void EPassGetLastErrorDescription(out IntPtr errorMessage);

        /// <summary>
        /// Takes the reader name as an ANSI string and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassActivateAntenna(string reader);

        /// <summary>
        /// Takes the reader name as an ANSI string, like EPassActivateAntenna.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassDeactivateAntenna(string reader);

        /// <summary>
        /// The array is passed as a pointer to its first element, so size tells the native side how
        /// many bytes to use. The response comes back as a raw pointer with no length output in
        /// this signature.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassSendAPDU(string reader, byte[] apdu, int size, out IntPtr response);

        /// <summary>
        /// Returns an EPass.Types.ReaderState directly rather than a status code, after waiting up
        /// to timeout.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern EPass.Types.ReaderState EPassReaderStateChanged(string reader, int timeout);

        /// <summary>
        /// Produces a passport pointer that the later passport calls in this group take as their
        /// first argument.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassInitPassport(string passportID, int shareMode, int useShortFieldIdentifiers, out IntPtr passport);
        /// <summary>
        /// Produces a SAM card pointer. EPassPerformEIDSAM takes it together with a passport
        /// pointer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassInitSAMCard(string reader, out IntPtr samcard);

        /// <summary>
        /// The MRZ is passed as an ANSI string.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassPerformBac(IntPtr passport, string mrz);
        /// <summary>
        /// The secret is passed as an ANSI string, with secretType as a plain int.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassPerformPace(IntPtr passport, string secret, int secretType);
        /// <summary>
        /// euIdl is marshaled as a 4-byte BOOL.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassPerformBap(IntPtr passport, string mrz, bool euIdl);

        /// <summary>
        /// Takes the SAM card pointer from EPassInitSAMCard and the passport pointer from
        /// EPassInitPassport.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassPerformEIDSAM(IntPtr samcard, IntPtr passport);

        /// <summary>
        /// Reports flags, EAC version and access protocol as plain ints, along with a dataHandle.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetPassportInfo(IntPtr passport, out int flags,
            out int eacVersion, out int accessProtocol, out IntPtr dataHandle);

        /// <summary>
        /// Yields the ATR as a raw pointer with no accompanying length in this signature.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetATR(IntPtr passport, out IntPtr ATR);

        /// <summary>
        /// Takes the size as a plain int and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassSetMaxAPDUSize(IntPtr passport, int size);
        /// <summary>
        /// Reports the current size through an out int.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetMaxAPDUSize(IntPtr passport, out int size);
        /// <summary>
        /// Takes only the passport pointer and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassPerformActiveAuthentication(IntPtr passport);
        /// <summary>
        /// Takes only the passport pointer, like EPassPerformActiveAuthentication.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassPerformChipAuthentication(IntPtr passport);
        /// <summary>
        /// Returns the data groups as a single int mask, with source as a plain int.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetDatagroups(IntPtr passport, int source, out int datagroupMask);

        /// <summary>
        /// Returns a 4-byte BOOL comparison result rather than an int status, so it does not go
        /// through AssertApi2.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern bool EPassCompareEFIndex(IntPtr passport);

        /// <summary>
        /// Output is a byte count plus a raw data pointer, together with a dataHandle.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetFile(IntPtr passport, int type, out int bufferSize, out IntPtr data,
            out IntPtr dataHandle);
        /// <summary>
        /// Follows the same size, pointer and dataHandle output pattern as EPassGetFile, selected
        /// by data group number.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetDatagroup(IntPtr passport, int datagroup, out int bufferSize,
            out IntPtr data, out IntPtr dataHandle);
        /// <summary>
        /// Returns a 4-byte BOOL rather than a status code. The MRZ is passed as an ANSI string.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern bool EPassCompareMRZ(IntPtr passport, string mrz);


        /// <summary>
        /// Takes no arguments and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassInitPassiveAuthenticationLocalStorage();
        /// <summary>
        /// Takes no arguments and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassClearPassiveAuthenticationInterface();

        /// <summary>
        /// Each of the six check results comes back as a separate out int. fetchCSCACertificate is
        /// an int, not a bool.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassCheckFileSignature(IntPtr passport, int file, int fetchCSCACertificate, out int documentSignerTrustStatus, out int documentSignerCertificateSignatureCheck, out int fileSignatureCheck, out int fileMessageDigestCheck, out int documentSignerCertificateValidity, out int countrySignerCertificateValidity);
        /// <summary>
        /// dataBuffers is a single raw pointer, while bufferSizes is an int array copied to the
        /// callee only ([In]). Its length is expected to match certificateCount.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassCheckFileSignatureWithCSCACertificates(IntPtr passport, int fileType, int certificateCount, IntPtr dataBuffers, [In] int[] bufferSizes, out int documentSignerTrustStatus, out int documentSignerCertificateSignatureCheck, out int fileSignatureCheck, out int fileMessageDigestCheck, out int documentSignerCertificateValidity, out int countrySignerCertificateValidity);
        /// <summary>
        /// Returns both the certificate and the signer ID as size and pointer pairs.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetDocumentSignerCertificate(IntPtr passport, int fileType, out int certificateBufferSize, out IntPtr certificate, out int certificateSignerIDSize, out IntPtr certificateSignerID);
        /// <summary>
        /// Reports the hash check through an out int, separate from the returned status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassCheckDatagroupHash(IntPtr passport, int datagroup, out int result);

        /// <summary>
        /// Takes no arguments and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassInitTerminalAuthenticationLocalStorage();
        /// <summary>
        /// Takes no arguments and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassClearTerminalAuthenticationInterface();
        /// <summary>
        /// Takes only the passport pointer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassPerformTerminalAuthentication(IntPtr passport);

        /// <summary>
        /// Input is a managed byte array with its size passed first. The MRZ output is a raw
        /// pointer accompanied by a dataHandle.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetMRZ(int bufferSize, byte[] buffer, out IntPtr mrz, out IntPtr dataHandle);

        /// <summary>
        /// Reports an image count together with one set of image outputs: pointer, size, format,
        /// subtype and timestamp. It also returns a dataHandle of the kind EPassGetAdditionalImage
        /// takes.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetImage(int rawDataSize, byte[] rawDataBuffer, out int imagesCount,
            out IntPtr imageData, out int imageDataSize, out int imageFormat, out int subtype, out IntPtr timestamp, out IntPtr dataHandle);
        /// <summary>
        /// Takes a dataHandle and an image number instead of raw input bytes. Its outputs mirror
        /// those of EPassGetImage, minus the count and handle.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetAdditionalImage(IntPtr dataHandle, int imageNumber, out IntPtr imageData,
            out int imageDataSize, out int imageFormat, out int subtype, out IntPtr timestamp);
        /// <summary>
        /// Every text field arrives as a size plus a raw pointer. The other-names field
        /// additionally reports a count and a maximum string size, which the caller needs to step
        /// through that block.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetAdditionalPersonalDetails(int rawDataSize, byte[] rawData,
            out int fullNameSize, out IntPtr fullName,
            out int otherNamesCount, out IntPtr otherNames, out int otherNamesMaxSize, out int personalNumberSize, out IntPtr personalNumber,
            out int dateOfBirthSize, out IntPtr dateOfBirth,
            out int placeOfBirthSize, out IntPtr placeOfBirth,
            out int permanentAddressSize, out IntPtr permanentAddress,
            out int telephoneNumberSize, out IntPtr telephoneNumber,
            out int professionSize, out IntPtr profession,
            out int titleSize, out IntPtr title,
            out int personalSummarySize, out IntPtr personalSummary,
            out int docNumbersSize, out IntPtr docNumber,
            out int custodyInfoSize, out IntPtr custodyInfo,
            out int tdNumbersSize, out IntPtr tdNumbers,
            out int proofOfCitizenshipSize, out IntPtr proofOfCitizenship, out IntPtr dataHandle);

        /// <summary>
        /// Follows the same size and pointer pattern as the personal details call. Other people's
        /// names come with a count and a maximum string size, and front and rear images are
        /// returned as raw byte blocks.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetAdditionalDocumentDetails(int rawDataSize, byte[] rawData,
            out int issuingAuthoritySize, out IntPtr issuingAuthority,
            out int dateOfIssueSize, out IntPtr dateOfIssue,
            out int otherPeopleNamesCount, out IntPtr otherPeopleNames, out int otherNamesMaxStringSize,
            out int endorsementsSize, out IntPtr endorsements,
            out int taxExitRequirementsSize, out IntPtr taxExitRequirements,
            out int frontImageSize, out IntPtr frontImage,
            out int rearImageSize, out IntPtr rearImage,
            out int personalizationTimeSize, out IntPtr personalizationTime,
            out int serialNumberOfPersonalizationSystemSize, out IntPtr serialNumberOfPersonalizationSystem,
            out IntPtr dataHandle);

        /// <summary>
        /// Categories are reported as a count, a pointer and a maximum entry size. The other fields
        /// are size and pointer pairs.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetIDLMandatoryTextElements(int rawDataSize, byte[] rawData,
            out int familyNameSize, out IntPtr familyName,
            out int givenNamesSize, out IntPtr givenNames,
            out int dateOfBirthSize, out IntPtr dateOfBirth,
            out int dateOfIssueSize, out IntPtr dateOfIssue,
            out int dateOfExpirySize, out IntPtr dateOfExpiry,
            out int issuingCountrySize, out IntPtr issuingCountry,
            out int issuingAuthoritySize, out IntPtr issuingAuthority,
            out int licenseNumberSize, out IntPtr licenseNumber,
            out int categoriesCount, out IntPtr categories, out int categoriesMaxSize,
            out IntPtr dataHandle);

        /// <summary>
        /// Uses the same pattern as EPassGetIDLMandatoryTextElements, with more text fields and the
        /// same three-value categories output.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetEUIdlTextElements(int rawDataSize, byte[] rawData,
            out int typeApprovalNumberSize, out IntPtr typeApprovalNumber,
            out int issuingMemberStateSize, out IntPtr issuingMemberState,
            out int surnameSize, out IntPtr surname,
            out int otherNamesSize, out IntPtr otherNames,
            out int dateOfBirthSize, out IntPtr dateOfBirth,
            out int placeOfBirthSize, out IntPtr placeOfBirth,
            out int nationalitySize, out IntPtr nationality,
            out int genderSize, out IntPtr gender,
            out int dateOfIssueSize, out IntPtr dateOfIssue,
            out int dateOfExpirySize, out IntPtr dateOfExpiry,
            out int issuingAuthoritySize, out IntPtr issuingAuthority,
            out int administrativeNumberSize, out IntPtr administrativeNumber,
            out int documentNumberSize, out IntPtr documentNumber,
            out int placeOfResidenceSize, out IntPtr placeOfResidence,
            out int categoriesCount, out IntPtr categories, out int categoriesMaxSize,
            out IntPtr dataHandle);

        /// <summary>
        /// Gender, height and weight come back as plain ints. The remaining fields are size and
        /// pointer pairs.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetIDLOptionalLicenseHolderDetails(int rawDataSize, byte[] rawData,
            out int gender, out int height, out int weight,
            out int eyeColorSize, out IntPtr eyeColor,
            out int hairColorSize, out IntPtr hairColor,
            out int placeOfBirthSize, out IntPtr placeOfBirth,
            out int normalPlaceOfResidenceSize, out IntPtr normalPlaceOfResidence,
            out IntPtr dataHandle);

        /// <summary>
        /// Only the administrative number is a size and pointer pair. The three discriminator and
        /// issuer values are plain ints.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetIDLOptionalIssuingAuthorityDetails(int rawDataSize, byte[] rawData,
            out int administrativeNumberSize, out IntPtr administrativeNumber,
            out int documentDiscriminator, out int dataDiscriminator, out int issuerIDNumber,
            out IntPtr dataHandle);

        /// <summary>
        /// Each field arrives as a size plus a raw pointer, followed by a dataHandle.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetEIDSAMPersonalDetails(int rawDataSize, byte[] rawData,
            out int NameSize, out IntPtr Name,
            out int sexCodeSize, out IntPtr sexCode,
            out int ethnicCodeSize, out IntPtr ethnicCode,
            out int birthDateSize, out IntPtr birthDate,
            out int addressSize, out IntPtr address,
            out int idNumberSize, out IntPtr idNumber,
            out int issuerSize, out IntPtr issuer,
            out int effectDateSize, out IntPtr effectDate,
            out int expiryDateSize, out IntPtr expiryDate,
            out IntPtr dataHandle);

        /// <summary>
        /// Mirrors EPassGetImage for the IDL data: an image count, one set of image outputs and a
        /// dataHandle.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetIDLImages(int rawDataSize, byte[] rawDataBuffer, out int imagesCount,
            out IntPtr imageData, out int imageDataSize, out int imageFormat, out int subtype, 
            out IntPtr timestamp, out IntPtr dataHandle);
        /// <summary>
        /// Mirrors EPassGetAdditionalImage, taking a dataHandle and an image number.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetAdditionalIDLImage(IntPtr dataHandle, int imageNumber, out IntPtr imageData,
            out int imageDataSize, out int imageFormat, out int subtype, out IntPtr timestamp);

        /// <summary>
        /// Formats are passed as plain ints. The converted image comes back as a size, a raw
        /// pointer and a dataHandle.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassConvertImage(int sourceFormat, int sourceDataSize, byte[] sourceData, int targetFormat,
            out int targetBufferSize, out IntPtr targetBuffer, out IntPtr dataHandle);

        /// <summary>
        /// The file name is marshaled as an ANSI string.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassLoadCertificateDatabase(string filename);
        /// <summary>
        /// The file name is marshaled as an ANSI string.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassSaveCertificateDatabase(string filename);
        /// <summary>
        /// Returns a certificate reference, which EPassSetCVCertificateKey takes as its first
        /// argument.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassAddCVCertificate(byte[] certificateDataBuffer, int certificateDataBufferSize, out IntPtr certificateReference);
        /// <summary>
        /// The key bytes are passed with an explicit size.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassSetCVCertificateKey(IntPtr certificateReference, byte[] keyDataBuffer, int keyDataSize);
        /// <summary>
        /// Count and index variants take a parent pointer, so children are read by looping index
        /// from 0 to count minus 1.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetCVCertificateCount(IntPtr parent, out int count);
        /// <summary>
        /// Takes a parent pointer and an index, matching the count from EPassGetCVCertificateCount.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetCVCertificate(IntPtr parent, int index, out IntPtr certificate);
        /// <summary>
        /// Takes the certificate bytes with an explicit size and yields a certificate pointer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassAddX509Certificate(byte[] certificateDataBuffer, int certificateDataBufferSize, out IntPtr certificate);
        /// <summary>
        /// Takes a parent pointer, like its CV counterpart.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetX509CertificateCount(IntPtr parent, out int count);
        /// <summary>
        /// Takes a parent pointer and an index, matching the count from
        /// EPassGetX509CertificateCount.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetX509Certificate(IntPtr parent, int index, out IntPtr certificate);
        /// <summary>
        /// Takes a certificate pointer and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassRemoveCertificate(IntPtr certificate);
        /// <summary>
        /// Returns the bytes as a pointer plus a size, along with a dataHandle.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetRawCertificate(IntPtr certificate, out IntPtr data, out int dataSize, out IntPtr dataHandle);
        /// <summary>
        /// Uses the same pointer, size and dataHandle output pattern as EPassGetRawCertificate.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetPrivateKey(IntPtr certificate, out IntPtr data, out int dataSize, out IntPtr dataHandle);
        /// <summary>
        /// The string-like outputs are raw pointers, while terminalType, holderRole and keyLength
        /// are plain ints.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetCVCertificateInfo(byte[] certificateDataBuffer, int certificateDataBufferSize,
            out IntPtr authorityReference, out IntPtr holderReference, out IntPtr countryCode, 
            out IntPtr effectiveDate, out IntPtr expirationDate, 
            out int terminalType, out int holderRole, out IntPtr hashAlgorithm, out int keyLength, out IntPtr dataHandle);
        /// <summary>
        /// Unlike the CV variant, this returns no dataHandle; subject, issuer and country code come
        /// back as raw pointers.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetX509CertificateInfo(byte[] certificateDataBuffer, int certificateDataBufferSize,
            out IntPtr subject, out IntPtr issuer, out IntPtr countryCode);
        /// <summary>
        /// Takes the list bytes with an explicit size and yields a revocation list pointer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassAddRevocationList(byte[] dataBuffer, int dataBufferSize, out IntPtr revocationList);
        /// <summary>
        /// The count here is global rather than per parent, so EPassGetRevocationList is indexed
        /// from 0 to count minus 1.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetRevocationListCount(out int count);
        /// <summary>
        /// Takes an index into the global count from EPassGetRevocationListCount.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetRevocationList(int index, out IntPtr revocationList);
        /// <summary>
        /// Takes a revocation list pointer and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassRemoveRevocationList(IntPtr revocationList);
        /// <summary>
        /// Uses the same pointer, size and dataHandle output pattern as EPassGetRawCertificate.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetRawRevocationList(IntPtr revocationList, out IntPtr data, out int dataSize, out IntPtr dataHandle);
        /// <summary>
        /// Yields the info as a raw pointer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetRevocationListInfo(IntPtr revocationList, out IntPtr info);
        /// <summary>
        /// Takes the list bytes with an explicit size and yields a master list pointer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassAddMasterList(byte[] dataBuffer, int dataBufferSize, out IntPtr masterList);
        /// <summary>
        /// Yields the info as a raw pointer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetMasterListInfo(IntPtr masterList, out IntPtr info);
        /// <summary>
        /// A global count, like the revocation list count, pairing with EPassGetMasterList by
        /// index.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetMasterListCount(out int count);
        /// <summary>
        /// Takes an index into the global count from EPassGetMasterListCount.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetMasterList(int index, out IntPtr masterList);
        /// <summary>
        /// Takes a master list pointer and returns an int status.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassRemoveMasterList(IntPtr masterList);
        /// <summary>
        /// Uses the same pointer, size and dataHandle output pattern as EPassGetRawCertificate.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern int EPassGetRawMasterList(IntPtr masterList, out IntPtr data, out int dataSize, out IntPtr dataHandle);

        #endregion API 2 Functions (Obsolete)

        #region EPassApi3Native

        /// <summary>
        /// The callback is a delegate passed to native code, so it must stay referenced from
        /// managed code while registered.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassRegisterLogging(ePass.LogLevel loglevel, ePassLoggingFunction callback);
        /// <summary>
        /// prettystr is a plain int, not a bool.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassThreadStartLogging(ePass.LogLevel loglevel, int prettystr);
        /// <summary>
        /// The StringBuilder is marshaled as an ANSI buffer sized by its capacity. size travels by
        /// reference in both directions, so the value seen after the call can differ from the value
        /// passed in.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassThreadGetLoggingText([MarshalAs(UnmanagedType.LPStr)] StringBuilder logtext, ref int size);

        /// <summary>
        /// Takes no arguments and returns an ePass.Result.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassInitialize();
        /// <summary>
        /// Takes no arguments and returns an ePass.Result.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassTerminate();
        /// <summary>
        /// The rules are passed as an ANSI string.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassSetMrzRules(string mrzrules);
        /// <summary>
        /// Uses the same StringBuilder plus by-reference size pattern as ePassThreadGetLoggingText.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassGetLastErrorMessage([MarshalAs(UnmanagedType.LPStr)] StringBuilder message, ref int size);

        /// <summary>
        /// The count is passed by reference, so its initial value is sent to the callee as well.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassGetReaderCount(string readertype, ref int count);

        /// <summary>
        /// Selects one reader by its enumeration index and copies its identifier into the caller's
        /// buffer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassGetReader(string readertype, int enumeration, [MarshalAs(UnmanagedType.LPStr)] StringBuilder identifier, ref int size);

        /// <summary>
        /// The callback is invoked through ePassEnumerateStringFunction with ctx alongside each
        /// string.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassEnumerateReader(string readertype, ePassEnumerateStringFunction enumfunc, IntPtr ctx);

        /// <summary>
        /// Both type strings are ANSI, and the result lands in a StringBuilder with a by-reference
        /// size.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassGetReaderOfDevice(string readertype, string devicetype, [MarshalAs(UnmanagedType.LPStr)] StringBuilder reader, ref int size);

        /// <summary>
        /// Returns the ReaderState directly rather than an ePass.Result, taking the state already
        /// known and a timeout.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.ReaderState ePassGetReaderStateChanged(string identifier, ePass.ReaderState oldstate, int timeout);

        /// <summary>
        /// Fills the reader buffer, with its by-reference size, on return.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassWaitForPassport(string identifier, int timeout, [MarshalAs(UnmanagedType.LPStr)] StringBuilder reader, ref int size);
        /// <summary>
        /// Registers a callback delegate, which must stay referenced while native code may call it.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassSetReaderStateChangedHandler(string readertype, ePassReaderStateChangedFunction func, IntPtr ctx);
        /// <summary>
        /// The caller allocates the result array. [Out] marks it as filled by the callee, and size
        /// goes both ways by reference.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassSendVendorCommand(string identifier, ePass.VendorCommand cmd, [Out] Byte[] result, ref int size);

        #endregion

        /// <summary>
        /// Takes a bare IntPtr handle and returns an ePass.Result.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassDestroyHandle(IntPtr handle);

        #region Connection approach only

        /// <summary>
        /// The handle is passed by reference rather than as an out parameter, so its current value
        /// is sent to the callee too.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassGetCertHandle(ePass.CertItemType certtype, [In] Byte[] data, int size, ref IntPtr handle);

        /// <summary>
        /// options is a 64-bit unsigned value, and the handle is returned by reference.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassGetHandle(string identifier, UInt64 options, ref IntPtr handle);

        /// <summary>
        /// Runs a scenario on a handle with option flags.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassPerform(IntPtr handle, ePass.PerformScenario scenario, ePass.PerformOptionType options);
        /// <summary>
        /// Extends ePassPerform with a key string, marshaled as ANSI, and its key type.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassPerformEx(IntPtr handle, ePass.PerformScenario scenario, ePass.PerformOptionType options, string key, ePass.KeyType keytype);

        /// <summary>
        /// Takes a handle and a connection type.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassConnection(IntPtr handle, ePass.ConnectionType connectiontype);
        /// <summary>
        /// Takes a handle and application flags.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassSelectApp(IntPtr handle, ePass.ApplicationType appflags);
        /// <summary>
        /// Takes a handle and authentication flags.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassAuthenticate(IntPtr handle, ePass.AuthenticationType authenticateflags);
        /// <summary>
        /// Extends ePassAuthenticate with a key string and its key type.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassAuthenticateEx(IntPtr handle, ePass.AuthenticationType authenticateflags, string key, ePass.KeyType keytype);
        /// <summary>
        /// files is a 64-bit unsigned value, like the options of ePassGetHandle.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassReadFiles(IntPtr handle, UInt64 files);
        /// <summary>
        /// The APDU bytes go to the callee only ([In]), with their size passed separately.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassSendAPDU(IntPtr handle, [In] Byte[] apdu, int size);

        #endregion Connection approach only

        #region Results

        #region Item

        /* info get */
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassItemGetInfo(IntPtr itemhandle, ref ePass.ItemType type, ref int count);

        #endregion

        #region Map

        /* key iteration */
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetKey(IntPtr handle, int index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder key, ref int size);
        /// <summary>
        /// Returns the key as a raw pointer and size instead of copying it into a StringBuilder
        /// like ePassMapGetKey.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetKeyPointer(IntPtr maphandle, int index, ref IntPtr key, ref int size);
        /// <summary>
        /// Delivers each key through ePassEnumerateStringFunction together with ctx.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapEnumerateKeys(IntPtr maphandle, ePassEnumerateStringFunction enumfunc, IntPtr ctx);

        /* property info */
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetPropertyInfo(IntPtr handle, string key, ref ePass.ItemType type, ref int count);

        /* property getters */
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetPropertyHandle(IntPtr handle, string key, ref IntPtr nodehandle);
        /// <summary>
        /// Copies the value into a caller-sized ANSI buffer, whereas
        /// ePassMapGetPropertyStringPointer returns a raw pointer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetPropertyString(IntPtr handle, string key, [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, ref int size);
        /// <summary>
        /// Returns the value as a raw pointer and size instead of copying it into a buffer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetPropertyStringPointer(IntPtr maphandle, string key, ref IntPtr value, ref int size);
        /// <summary>
        /// The value is passed by reference, so its prior value is also sent to the callee.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetPropertyInt(IntPtr handle, string key, ref int value);
        /// <summary>
        /// Returns a 64-bit signed value by reference.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetPropertyBigInt(IntPtr handle, string key, ref Int64 value);
        /// <summary>
        /// Returns a double by reference.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetPropertyDouble(IntPtr handle, string key, ref Double value);
        /// <summary>
        /// The caller allocates the array and size travels both ways, as with the string buffers.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetPropertyBLOB(IntPtr handle, string key, [Out] Byte[] data, ref int size);
        /// <summary>
        /// Returns a raw pointer and size rather than filling a managed array.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapGetPropertyBLOBPointer(IntPtr maphandle, string key, ref IntPtr data, ref int size);

        /* property setters */
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapSetPropertyItem(IntPtr maphandle, string key, IntPtr itemhandle);
        /// <summary>
        /// Both key and value are marshaled as ANSI strings.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapSetPropertyString(IntPtr handle, string key, string value);
        /// <summary>
        /// Sets a plain int value under the given key.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapSetPropertyInt(IntPtr handle, string key, int value);
        /// <summary>
        /// Sets a 64-bit signed value under the given key.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapSetPropertyBigInt(IntPtr handle, string key, Int64 value);
        /// <summary>
        /// Sets a double value under the given key.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapSetPropertyDouble(IntPtr handle, string key, Double value);
        /// <summary>
        /// The bytes go to the callee only ([In]), with an explicit size.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassMapSetPropertyBLOB(IntPtr handle, string key, [In] Byte[] data, int size);

        #endregion

        #region List

        /* index info */
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassListGetIndexedInfo(IntPtr handle, int index, ref ePass.ItemType type, ref int count);

        /* index getters */
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassListGetIndexedHandle(IntPtr handle, int index, ref IntPtr nodehandle);
        /// <summary>
        /// Uses the list counterpart of the map string getter: an index instead of a key, and a
        /// caller-sized buffer.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassListGetIndexedString(IntPtr handle, int index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, ref int size);
        /// <summary>
        /// Returns the indexed string as a raw pointer and size.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassListGetIndexedStringPointer(IntPtr listhandle, int index, ref IntPtr value, ref int size);
        /// <summary>
        /// Delivers each string through ePassEnumerateStringFunction with ctx.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassListEnumerateIndexedStrings(IntPtr listhandle, ePassEnumerateStringFunction enumfunc, IntPtr ctx);

        /// <summary>
        /// The caller allocates the array, and size travels both ways by reference.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassListGetIndexedBLOB(IntPtr handle, int index, [Out] Byte[] data, ref int size);
        /// <summary>
        /// Returns the indexed blob as a raw pointer and size.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassListGetIndexedBLOBPointer(IntPtr listhandle, int index, ref IntPtr data, ref int size);
        /// <summary>
        /// Delivers each blob as a pointer and size through ePassEnumerateBLOBFunction.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassListEnumerateIndexedBLOBs(IntPtr listhandle, ePassEnumerateBLOBFunction enumfunc, IntPtr ctx);

        /* index setters */
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassListSetIndexedBLOB(IntPtr handle, int index, [In] Byte[] data, int size);

        #endregion

        #region Certificates

        /// <summary>
        /// Count per certificate type, pairing with ePassCertStoreGetHandle by index.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassCertStoreCount(ePass.CertItemType certtype, ref int count);

        /// <summary>
        /// Takes a certificate type and an index into the count from ePassCertStoreCount.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassCertStoreGetHandle(ePass.CertItemType certtype, int index, ref IntPtr handle);

        /// <summary>
        /// Delivers each certificate handle of the given type through ePassEnumerateHandleFunction.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassEnumerateCerts(ePass.CertItemType certtype, ePassEnumerateHandleFunction enumfunc, IntPtr ctx);

        /// <summary>
        /// Reports the item's type and number of children, which bounds the enumeration index of
        /// ePassCertStoreGetChild.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassCertStoreGetInfo(IntPtr handle, ref ePass.CertItemType certtype, ref int countchilds);

        /// <summary>
        /// Takes a handle and an enumeration index bounded by the child count from
        /// ePassCertStoreGetInfo.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassCertStoreGetChild(IntPtr handle, int enumeration, ref IntPtr child);

        /// <summary>
        /// Delivers each child handle through ePassEnumerateHandleFunction.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassEnumerateCertChilds(IntPtr handle, ePassEnumerateHandleFunction enumfunc, IntPtr ctx);

        /// <summary>
        /// Takes only a certificate type.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassCertStoreClear(ePass.CertItemType certtype);

        #endregion

        #region Custom Interfacing

        /// <summary>
        /// Registers a callback for a scope and interface type; the delegate must stay referenced
        /// while it may be called.
        /// </summary>
        [DllImport("ePassApi3Native.dll")]
        public static extern ePass.Result ePassSetCustomInterface(IntPtr scope, ePass.CustomInterfaceType type, ePassCustomFunction func, IntPtr ctx);

        #endregion

        #endregion Results

        /// <summary>
        /// Imports are bound to the library only on their first call, so calling this before any
        /// extern here lets EPassNativeResources.LoadDll run first.
        /// </summary>
        static public void Preload()
        {
            EPassNativeResources.LoadDll();
        }

        /// <summary>
        /// Throws for any status other than 0. For example, 0 returns normally, while 5 throws an
        /// EPass.EPassException carrying (EPass.Types.Result)5.
        /// </summary>
        static public void AssertApi2(int result)
        {
            if (result != 0)
            {
                throw new EPass.EPassException((EPass.Types.Result)result);
            }
        }

        /// <summary>
        /// Throws ePass.ePassException for every value other than Succeeded.
        /// </summary>
        static public void AssertApi3(ePass.Result result)
        {
            if (result != ePass.Result.Succeeded)
            {
                throw new ePass.ePassException(result);
            }
        }

        // assert and return true if the result matches the provided code
        static public bool AssertApi3(ePass.Result result, ePass.Result returncheck)
        {
            // An expected code counts as a match even when it is an error. For example, if
            // returncheck equals result, the method returns true without throwing. When
            // returncheck is Succeeded, the method returns true or throws, but never returns
            // false.
            if (result == returncheck)
                return true;

            // Reached only when result differs from returncheck. Any such non-success throws,
            // while Succeeded falls through and returns false.
            if (result != ePass.Result.Succeeded)
            {
                throw new ePass.ePassException(result);
            }

            return false;
        }

        /// <summary>
        /// Throws unconditionally, even when result is Succeeded, so callers use it only after
        /// deciding the result is a failure.
        /// </summary>
        static public void AlertApi3(ePass.Result result)
        {
            throw new ePass.ePassException(result);
        }

    }
}
