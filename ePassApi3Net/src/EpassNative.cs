using System;
using System.Runtime.InteropServices;

using Calrefen.EPass.Types;

namespace Calrefen.EPass
{
	class EpassNative
	{
#if (__MonoCS__)
		private const string __DLL_NAME__ = "ePassApi3Native";
#else
		private const string __DLL_NAME__ = "ePassApi3Native.dll";
#endif

		public delegate void TLoggingCallback(string message);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassFrameworkInit")]
		public static extern Int32 EPassFrameworkInit(TLoggingCallback loggingCallback, Int32 loggingOptions, Int32 settings);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassFrameworkDestroy")]
		public static extern Int32 EPassFrameworkDestroy();

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetPassportReaders")]
		public static extern Int32 EPassGetPassportReaders(out Int32 readersCount, out IntPtr readers, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetPassports")]
		public static extern Int32 EPassGetPassports(string reader, Int32 shareMode, Int32 useShortFieldIdentifiers, out Int32 passportIDsCount, out IntPtr passportIDs, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassFree")]
		public static extern Int32 EPassFree(IntPtr ptr);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetErrorString")]
		public static extern void EPassGetErrorString(Int32 errorCode, out IntPtr errorString);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetLastErrorDescription")]
		public static extern void EPassGetLastErrorDescription(out IntPtr errorMessage);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassInitPassport")]
		public static extern Int32 EPassInitPassport(string passportID, Int32 shareMode, Int32 useShortFieldIdentifiers, out IntPtr passport);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassPerformBac")]
		public static extern Int32 EPassPerformBac(IntPtr passport, string mrz);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassPerformPace")]
		public static extern Int32 EPassPerformPace(IntPtr passport, string secret, Int32 secretType);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassPerformBap")]
		public static extern Int32 EPassPerformBap(IntPtr passport, string mrz);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetPassportInfo")]
		public static extern Int32 EPassGetPassportInfo(IntPtr passport, out Int32 flags, out Int32 eacVersion, out Int32 accessProtocol, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetATR")]
		public static extern Int32 EPassGetATR(IntPtr passport, out IntPtr ATR);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassSetMaxAPDUSize")]
		public static extern Int32 EPassSetMaxAPDUSize(IntPtr passport, Int32 size);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetMaxAPDUSize")]
		public static extern Int32 EPassGetMaxAPDUSize(IntPtr passport, out Int32 size);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassPerformActiveAuthentication")]
		public static extern Int32 EPassPerformActiveAuthentication(IntPtr passport);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassPerformChipAuthentication")]
		public static extern Int32 EPassPerformChipAuthentication(IntPtr passport);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetDatagroups")]
		public static extern Int32 EPassGetDatagroups(IntPtr passport, Int32 source, out Int32 datagroupMask);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetFile")]
		public static extern Int32 EPassGetFile(IntPtr passport, Int32 type, out Int32 bufferSize, out IntPtr data, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetDatagroup")]
		public static extern Int32 EPassGetDatagroup(IntPtr passport, Int32 datagroup, out Int32 bufferSize, out IntPtr data, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassInitPassiveAuthenticationLocalStorage")]
		public static extern Int32 EPassInitPassiveAuthenticationLocalStorage();

		[DllImport(__DLL_NAME__, EntryPoint = "EPassClearPassiveAuthenticationInterface")]
		public static extern Int32 EPassClearPassiveAuthenticationInterface();

		[DllImport(__DLL_NAME__, EntryPoint = "EPassCheckFileSignature")]
		public static extern Int32 EPassCheckFileSignature(IntPtr passport, Int32 file, Int32 fetchCSCACertificate, out Int32 documentSignerTrustStatus, out Int32 documentSignerCertificateSignatureCheck, out Int32 fileSignatureCheck, out Int32 fileMessageDigestCheck, out Int32 documentSignerCertificateValidity, out Int32 countrySignerCertificateValidity);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassCheckFileSignatureWithCSCACertificates")]
		public static extern Int32 EPassCheckFileSignatureWithCSCACertificates(IntPtr passport, Int32 fileType, Int32 certificateCount, IntPtr dataBuffers, Int32[] bufferSizes, out Int32 documentSignerTrustStatus, out Int32 documentSignerCertificateSignatureCheck, out Int32 fileSignatureCheck, out Int32 fileMessageDigestCheck, out Int32 documentSignerCertificateValidity, out Int32 countrySignerCertificateValidity);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetDocumentSignerCertificate")]
		public static extern Int32 EPassGetDocumentSignerCertificate(IntPtr passport, Int32 fileType, out Int32 certificateBufferSize, out IntPtr certificate, out Int32 certificateSignerIDSize, out IntPtr certificateSignerID);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassCheckDatagroupHash")]
		public static extern Int32 EPassCheckDatagroupHash(IntPtr passport, Int32 datagroup, out Int32 result);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassInitTerminalAuthenticationLocalStorage")]
		public static extern int EPassInitTerminalAuthenticationLocalStorage();

		[DllImport(__DLL_NAME__, EntryPoint = "EPassClearTerminalAuthenticationInterface")]
		public static extern int EPassClearTerminalAuthenticationInterface();

		[DllImport(__DLL_NAME__, EntryPoint = "EPassPerformTerminalAuthentication")]
		public static extern Int32 EPassPerformTerminalAuthentication(IntPtr passport);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetMRZ")]
		public static extern Int32 EPassGetMRZ(Int32 bufferSize, byte[] buffer, out IntPtr mrz, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetImage")]
		public static extern Int32 EPassGetImage( Int32 rawDataSize, byte[] rawDataBuffer, out Int32 imagesCount, out IntPtr imageData, out Int32 imageDataSize, out Int32 imageFormat, out Int32 subtype, out IntPtr timestamp, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetAdditionalImage")]
		public static extern Int32 EPassGetAdditionalImage( IntPtr dataHandle, Int32 imageNumber, out IntPtr imageData, out Int32 imageDataSize, out Int32 imageFormat, out Int32 subtype, out IntPtr timestamp);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetAdditionalPersonalDetails")]
		public static extern Int32 EPassGetAdditionalPersonalDetails(Int32 rawDataSize, byte[] rawData, out Int32 fullNameSize, out IntPtr fullName, out Int32 otherNamesCount, out IntPtr otherNames, out Int32 otherNamesMaxSize, out Int32 personalNumberSize, out IntPtr personalNumber, out Int32 dateOfBirthSize, out IntPtr dateOfBirth, out Int32 placeOfBirthSize, out IntPtr placeOfBirth, out Int32 permanentAddressSize, out IntPtr permanentAddress, out Int32 telephoneNumberSize, out IntPtr telephoneNumber, out Int32 professionSize, out IntPtr profession, out Int32 titleSize, out IntPtr title, out Int32 personalSummarySize, out IntPtr personalSummary, out Int32 docNumbersSize, out IntPtr docNumber, out Int32 custodyInfoSize, out IntPtr custodyInfo, out Int32 tdNumbersSize, out IntPtr tdNumbers, out Int32 proofOfCitizenshipSize, out IntPtr proofOfCitizenship, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetAdditionalDocumentDetails")]
		public static extern Int32 EPassGetAdditionalDocumentDetails( Int32 rawDataSize, byte[] rawData, out Int32 issuingAuthoritySize, out IntPtr issuingAuthority, out Int32 dateOfIssueSize, out IntPtr dateOfIssue, out Int32 otherPeopleNamesCount, out IntPtr otherPeopleNames, out Int32 otherNamesMaxStringSize, out Int32 endorsementsSize, out IntPtr endorsements, out Int32 taxExitRequirementsSize, out IntPtr taxExitRequirements, out Int32 frontImageSize, out IntPtr frontImage, out Int32 rearImageSize, out IntPtr rearImage, out Int32 personalizationTimeSize, out IntPtr personalizationTime, out Int32 serialNumberOfPersonalizationSystemSize, out IntPtr serialNumberOfPersonalizationSystem, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassConvertImage")]
		public static extern Int32 EPassConvertImage(Int32 sourceFormat, Int32 sourceDataSize, byte[] sourceData, Int32 targetFormat, out Int32 targetBufferSize, out IntPtr targetBuffer, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassLoadCertificateDatabase")]
		public static extern Int32 EPassLoadCertificateDatabase(string filename);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassSaveCertificateDatabase")]
		public static extern Int32 EPassSaveCertificateDatabase(string filename);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassAddCVCertificate")]
		public static extern Int32 EPassAddCVCertificate(byte[] certificateDataBuffer, Int32 certificateDataBufferSize, out IntPtr certificateReference);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassSetCVCertificateKey")]
		public static extern Int32 EPassSetCVCertificateKey(IntPtr certificateReference, byte[] keyDataBuffer, Int32 keyDataSize);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetCVCertificateCount")]
		public static extern Int32 EPassGetCVCertificateCount(IntPtr parent, out Int32 count);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetCVCertificate")]
		public static extern Int32 EPassGetCVCertificate(IntPtr parent, Int32 index, out IntPtr certificate);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassAddX509Certificate")]
		public static extern Int32 EPassAddX509Certificate(byte[] certificateDataBuffer, Int32 certificateDataBufferSize, out IntPtr certificate);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetX509CertificateCount")]
		public static extern Int32 EPassGetX509CertificateCount(IntPtr parent, out Int32 count);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetX509Certificate")]
		public static extern Int32 EPassGetX509Certificate(IntPtr parent, Int32 index, out IntPtr certificate);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassRemoveCertificate")]
		public static extern Int32 EPassRemoveCertificate(IntPtr certificate);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetRawCertificate")]
		public static extern Int32 EPassGetRawCertificate(IntPtr certificate, out IntPtr data, out Int32 dataSize, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetPrivateKey")]
		public static extern Int32 EPassGetPrivateKey(IntPtr certificate, out IntPtr data, out Int32 dataSize, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetCVCertificateInfo")]
		public static extern Int32 EPassGetCVCertificateInfo(byte[] certificateDataBuffer, Int32 certificateDataBufferSize, out IntPtr authorityReference, out IntPtr holderReference, out IntPtr countryCode, out IntPtr effectiveDate, out IntPtr expirationDate, out Int32 terminalType, out Int32 holderRole, out IntPtr hashAlgorithm, out Int32 keyLength, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetX509CertificateInfo")]
		public static extern Int32 EPassGetX509CertificateInfo(byte[] certificateDataBuffer, Int32 certificateDataBufferSize, out IntPtr subject, out IntPtr issuer, out IntPtr countryCode);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassAddRevocationList")]
		public static extern Int32 EPassAddRevocationList(byte[] dataBuffer, Int32 dataBufferSize, out IntPtr revocationList);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetRevocationListCount")]
		public static extern Int32 EPassGetRevocationListCount(out Int32 count);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetRevocationList")]
		public static extern Int32 EPassGetRevocationList(Int32 index, out IntPtr revocationList);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassRemoveRevocationList")]
		public static extern Int32 EPassRemoveRevocationList(IntPtr revocationList);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetRawRevocationList")]
		public static extern Int32 EPassGetRawRevocationList(IntPtr revocationList, out IntPtr data, out Int32 dataSize, out IntPtr dataHandle);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassAddMasterList")]
		public static extern Int32 EPassAddMasterList(byte[] dataBuffer, Int32 dataBufferSize, out IntPtr masterList);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetMasterListInfo")]
		public static extern Int32 EPassGetMasterListInfo(IntPtr masterList, out IntPtr info);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetMasterListCount")]
		public static extern Int32 EPassGetMasterListCount(out Int32 count);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetMasterList")]
		public static extern Int32 EPassGetMasterList(Int32 index, out IntPtr masterList);
	
		[DllImport(__DLL_NAME__, EntryPoint = "EPassRemoveMasterList")]
		public static extern Int32 EPassRemoveMasterList(IntPtr masterList);

		[DllImport(__DLL_NAME__, EntryPoint = "EPassGetRawMasterList")]
		public static extern Int32 EPassGetRawMasterList(IntPtr masterList, out IntPtr data, out Int32 dataSize, out IntPtr dataHandle);

		public static void Assert(Int32 result)
		{
		    if (result != 0)
                throw new EPassException((Types.Result)result);
		}
	}
}
