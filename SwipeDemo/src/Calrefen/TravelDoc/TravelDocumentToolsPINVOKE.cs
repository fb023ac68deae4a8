// The P/Invoke half of the SWIG binding TravelDocumentTools, in the shape SWIG generates for C#.
// The native library it loads, TravelDocumentTools, is the stand-in in stubs/traveldoc.

namespace Calrefen.TravelDoc {

/// <summary>
/// Static-only binding grouped into result codes, Bcbp segment, Mrz data and bank-card functions;
/// each native object is reached through a uint handle returned by its New* call and handed back to
/// its Delete* call.
/// </summary>
class TravelDocumentToolsPINVOKE {

  /// <summary>
  /// Registers a managed string factory with the native library; this class registers no exception
  /// callback, only this one.
  /// </summary>
  protected class SWIGStringHelper {

    /// <summary>
    /// The signature must match the native callback: one string in, one string out.
    /// </summary>
    public delegate string SWIGStringDelegate(string message);
    /// <summary>
    /// Held in a static field because native code keeps only the function pointer; if the delegate
    /// were collected, the next native string return would call into freed memory.
    /// </summary>
    static SWIGStringDelegate stringDelegate = new SWIGStringDelegate(CreateString);

    /// <summary>
    /// The entry point name carries this library's suffix; it is called once, from the static
    /// constructor below.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="SWIGRegisterStringCallback_TravelDocumentTools")]
    public static extern void SWIGRegisterStringCallback_TravelDocumentTools(SWIGStringDelegate stringDelegate);

    /// <summary>
    /// Returns its argument unchanged; the marshaller already made the managed copy when converting
    /// the native char pointer into the parameter.
    /// </summary>
    static string CreateString(string cString) {
      return cString;
    }

    /// <summary>
    /// Runs once per process, the first time SWIGStringHelper is used, which happens when
    /// swigStringHelper is created.
    /// </summary>
    static SWIGStringHelper() {
      SWIGRegisterStringCallback_TravelDocumentTools(stringDelegate);
    }
  }

  /// <summary>
  /// The object holds no state; creating it only triggers the helper's static constructor during
  /// this class's initialisation.
  /// </summary>
  static protected SWIGStringHelper swigStringHelper = new SWIGStringHelper();

  /// <summary>
  /// An empty explicit static constructor keeps the type from being beforefieldinit, so the field
  /// initialiser above runs exactly at first access instead of at a time the runtime chooses.
  /// </summary>
  static TravelDocumentToolsPINVOKE() {
  }

  /// <summary>
  /// Result codes come back as ints; BcbpSegmentCalculateDateOfFlight and IsBankCardMatchingMrz
  /// also return int, so their results can be compared with these.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_SUCCESS_get")]
  public static extern int SUCCESS_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_FAILED_get")]
  public static extern int FAILED_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_INVALID_ARGUMENTS_get")]
  public static extern int INVALID_ARGUMENTS_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_NOT_IMPLEMENTED_get")]
  public static extern int NOT_IMPLEMENTED_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_UNKNOWN_get")]
  public static extern int UNKNOWN_get();

  /// <summary>
  /// Barcode type codes are chars; with the default ANSI charset a char return is marshalled as one
  /// byte, and GetBarcodeType returns the same type.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_INVALID_get")]
  public static extern char BCR_TYPE_INVALID_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_AEM_ATZTEC_get")]
  public static extern char BCR_TYPE_AEM_ATZTEC_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_AEM_QR_get")]
  public static extern char BCR_TYPE_AEM_QR_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_AEM_PDF_get")]
  public static extern char BCR_TYPE_AEM_PDF_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_AEM_DM_get")]
  public static extern char BCR_TYPE_AEM_DM_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_AEM_CODE128_get")]
  public static extern char BCR_TYPE_AEM_CODE128_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_AEM_CODE39_get")]
  public static extern char BCR_TYPE_AEM_CODE39_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_AEM_EAN13_get")]
  public static extern char BCR_TYPE_AEM_EAN13_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_AEM_IN2OF5_get")]
  public static extern char BCR_TYPE_AEM_IN2OF5_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_AEM_INDU2OF5_1_get")]
  public static extern char BCR_TYPE_AEM_INDU2OF5_1_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BCR_TYPE_AEM_INDU2OF5_2_get")]
  public static extern char BCR_TYPE_AEM_INDU2OF5_2_get();

  /// <summary>
  /// Mrz layout codes are ints, the type MrzDataGetLayout returns.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MRZ_UNKNOWN_get")]
  public static extern int MRZ_UNKNOWN_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MRZ_ICAO_TD1_get")]
  public static extern int MRZ_ICAO_TD1_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MRZ_ICAO_TD2_get")]
  public static extern int MRZ_ICAO_TD2_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MRZ_ICAO_PASSPORT_get")]
  public static extern int MRZ_ICAO_PASSPORT_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MRZ_ICAO_VISA_get")]
  public static extern int MRZ_ICAO_VISA_get();

  /// <summary>
  /// Card type codes are shorts, matching the return type of BankCardGetType.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MSR_UNKNOWN_get")]
  public static extern short MSR_UNKNOWN_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MSR_EC_CARD_get")]
  public static extern short MSR_EC_CARD_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MSR_CREDIT_CARD_get")]
  public static extern short MSR_CREDIT_CARD_get();

  /// <summary>
  /// Each call builds a new managed string from native memory, so two calls give equal but distinct
  /// objects; compare with Equals, not by reference.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_UNKNOWN_STRING_get")]
  public static extern string UNKNOWN_STRING_get();

  /// <summary>
  /// Returns a 64-bit value of the same type as the long taken by the Calculate* functions, so its
  /// result can be passed to them directly.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_Now")]
  public static extern long Now();

  /// <summary>
  /// The byte array is passed as a pointer to its first element and marked In, so nothing is copied
  /// back; the pointer carries no length of its own.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_GetBcbpNumberOfSegments")]
  public static extern int GetBcbpNumberOfSegments([global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] jarg1, int jarg2);

  /// <summary>
  /// Returns a uint handle used as the first argument of every BcbpSegment* getter below; the
  /// handle is opaque here and nothing in this class checks it for zero.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_NewBcbpSegment")]
  public static extern uint NewBcbpSegment([global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] jarg1, int jarg2, int jarg3);

  /// <summary>
  /// Takes the handle from NewBcbpSegment; the uint type gives no protection against passing an Mrz
  /// or bank-card handle instead, so callers must keep the kinds apart.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_DeleteBcbpSegment")]
  public static extern void DeleteBcbpSegment(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetFormatCode")]
  public static extern char BcbpSegmentGetFormatCode(uint jarg1);

  /// <summary>
  /// Comes back as a char, not an int, so turning it into a number is left to the caller.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetNumberOfLegsEncoded")]
  public static extern char BcbpSegmentGetNumberOfLegsEncoded(uint jarg1);

  /// <summary>
  /// String getters return a fresh managed string on each call, so reading one field twice costs
  /// two native calls and two allocations.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetPassengerName")]
  public static extern string BcbpSegmentGetPassengerName(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetElectronicTicketIndicator")]
  public static extern char BcbpSegmentGetElectronicTicketIndicator(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetOperatingCarrierPnrCode")]
  public static extern string BcbpSegmentGetOperatingCarrierPnrCode(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetFromCityAirportCode")]
  public static extern string BcbpSegmentGetFromCityAirportCode(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetToCityAirportCode")]
  public static extern string BcbpSegmentGetToCityAirportCode(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetOperatingCarrierDesignator")]
  public static extern string BcbpSegmentGetOperatingCarrierDesignator(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetFlightNumber")]
  public static extern string BcbpSegmentGetFlightNumber(uint jarg1);

  /// <summary>
  /// Returns the date as a string; BcbpSegmentCalculateDateOfFlight is the variant that takes a
  /// long and returns ints.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetDateOfFlight")]
  public static extern string BcbpSegmentGetDateOfFlight(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetCompartmentCode")]
  public static extern char BcbpSegmentGetCompartmentCode(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetSeatNumber")]
  public static extern string BcbpSegmentGetSeatNumber(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetCheckInSequenceNumber")]
  public static extern string BcbpSegmentGetCheckInSequenceNumber(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetPassengerStatus")]
  public static extern char BcbpSegmentGetPassengerStatus(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetVersionNumber")]
  public static extern char BcbpSegmentGetVersionNumber(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetPassengerDescription")]
  public static extern char BcbpSegmentGetPassengerDescription(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetSourceOfCheckIn")]
  public static extern char BcbpSegmentGetSourceOfCheckIn(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetSourceOfBoardingPassIssuance")]
  public static extern char BcbpSegmentGetSourceOfBoardingPassIssuance(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetDateOfIssueOfBoardingPass")]
  public static extern string BcbpSegmentGetDateOfIssueOfBoardingPass(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetDocumentType")]
  public static extern char BcbpSegmentGetDocumentType(uint jarg1);

  /// <summary>
  /// The entry point name spells Desingator as it stands; it must stay identical to the native
  /// export, or the first call fails with EntryPointNotFoundException.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetAirlineDesingatorOfBoardingPassIssuer")]
  public static extern string BcbpSegmentGetAirlineDesingatorOfBoardingPassIssuer(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetBaggageTagLicencePlateNumber")]
  public static extern string BcbpSegmentGetBaggageTagLicencePlateNumber(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetAirlineNumericCode")]
  public static extern string BcbpSegmentGetAirlineNumericCode(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetDocumentFormSerialNumber")]
  public static extern string BcbpSegmentGetDocumentFormSerialNumber(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetSelecteeIndicator")]
  public static extern char BcbpSegmentGetSelecteeIndicator(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetInternationalDocumentationVerification")]
  public static extern char BcbpSegmentGetInternationalDocumentationVerification(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetMarketingCarrierDesignator")]
  public static extern string BcbpSegmentGetMarketingCarrierDesignator(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetFrequentFlyerAirlineDesignator")]
  public static extern string BcbpSegmentGetFrequentFlyerAirlineDesignator(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetFrequentFlyerNumber")]
  public static extern string BcbpSegmentGetFrequentFlyerNumber(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetIdAdIndicator")]
  public static extern char BcbpSegmentGetIdAdIndicator(uint jarg1);

  /// <summary>
  /// Allowence must likewise keep the export's exact spelling.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetFreeBaggageAllowence")]
  public static extern string BcbpSegmentGetFreeBaggageAllowence(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentGetIndividualAirlineUse")]
  public static extern string BcbpSegmentGetIndividualAirlineUse(uint jarg1);

  /// <summary>
  /// Returns an int result and writes three ints through out parameters, which are read back
  /// whatever the result, so check the return against the result codes before using them; the long
  /// has the type Now returns.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BcbpSegmentCalculateDateOfFlight")]
  public static extern int BcbpSegmentCalculateDateOfFlight(uint jarg1, long jarg2, out int jarg3, out int jarg4, out int jarg5);

  /// <summary>
  /// Takes and returns strings; the argument is marshalled as an ANSI char pointer for the length
  /// of the call, and the result is a new managed string.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_AirlineIataCodeToName")]
  public static extern string AirlineIataCodeToName(string jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_AirportIataCodeToName")]
  public static extern string AirportIataCodeToName(string jarg1);

  /// <summary>
  /// Builds from a string instead of a byte array, unlike NewBcbpSegment and NewBankCard; returns a
  /// uint handle for the MrzData* calls.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_NewMrzData")]
  public static extern uint NewMrzData(string jarg1);

  /// <summary>
  /// Nothing in this class tracks whether a handle has been deleted, so that bookkeeping belongs to
  /// the caller.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_DeleteMrzData")]
  public static extern void DeleteMrzData(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetLayout")]
  public static extern int MrzDataGetLayout(uint jarg1);

  /// <summary>
  /// The bool return marshals as a 4-byte BOOL, as in the other bool externs here.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataIsValidChecksums")]
  public static extern bool MrzDataIsValidChecksums(uint jarg1);

  /// <summary>
  /// Takes an int index next to the handle; no bounds check happens on the managed side.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetLine")]
  public static extern string MrzDataGetLine(uint jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetNumberOfLines")]
  public static extern int MrzDataGetNumberOfLines(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetDocType")]
  public static extern string MrzDataGetDocType(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetIssuingCountry")]
  public static extern string MrzDataGetIssuingCountry(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetPrimaryName")]
  public static extern string MrzDataGetPrimaryName(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetSecondaryName")]
  public static extern string MrzDataGetSecondaryName(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetDocNumber")]
  public static extern string MrzDataGetDocNumber(uint jarg1);

  /// <summary>
  /// Check values come back as single chars, separate from the string fields they sit next to.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetDocNumberCheck")]
  public static extern char MrzDataGetDocNumberCheck(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetNationality")]
  public static extern string MrzDataGetNationality(uint jarg1);

  /// <summary>
  /// Birth and expiry dates come back as separate year, month and day strings, not as a date type,
  /// so any parsing is left to the caller.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetBirthYear")]
  public static extern string MrzDataGetBirthYear(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetBirthMonth")]
  public static extern string MrzDataGetBirthMonth(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetBirthDay")]
  public static extern string MrzDataGetBirthDay(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetBirthCheck")]
  public static extern char MrzDataGetBirthCheck(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetSex")]
  public static extern char MrzDataGetSex(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetExpiryYear")]
  public static extern string MrzDataGetExpiryYear(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetExpiryMonth")]
  public static extern string MrzDataGetExpiryMonth(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetExpiryDay")]
  public static extern string MrzDataGetExpiryDay(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetExpiryCheck")]
  public static extern char MrzDataGetExpiryCheck(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetOptionalDataLine0")]
  public static extern string MrzDataGetOptionalDataLine0(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetOptionalDataLine1")]
  public static extern string MrzDataGetOptionalDataLine1(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetOptionalCheck")]
  public static extern char MrzDataGetOptionalCheck(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataGetCompositeCheck")]
  public static extern char MrzDataGetCompositeCheck(uint jarg1);

  /// <summary>
  /// Both take the handle and a long of Now's type; the int results are passed through with no
  /// managed check.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataCalculateDaysTillExpiry")]
  public static extern int MrzDataCalculateDaysTillExpiry(uint jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataCalculateMonthsTillExpiry")]
  public static extern int MrzDataCalculateMonthsTillExpiry(uint jarg1, long jarg2);

  /// <summary>
  /// Takes two handles and returns bool; both are plain uints, so passing handles of another kind
  /// still compiles.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_MrzDataIsEqual")]
  public static extern bool MrzDataIsEqual(uint jarg1, uint jarg2);

  /// <summary>
  /// Classifies a raw byte buffer without creating a handle, so nothing has to be deleted
  /// afterwards; the result has the char type of the BCR_TYPE_* values.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_GetBarcodeType")]
  public static extern char GetBarcodeType([global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] jarg1, int jarg2);

  /// <summary>
  /// Like GetBarcodeType, it takes the bytes directly and leaves no handle behind.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_IsBcbpBarcode")]
  public static extern bool IsBcbpBarcode([global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] jarg1, int jarg2);

  /// <summary>
  /// The entry point name puts the Bcbp handle first and the Mrz handle second; both are uint, so
  /// swapped arguments compile.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_IsBcbpMatchingMrz")]
  public static extern bool IsBcbpMatchingMrz(uint jarg1, uint jarg2);

  /// <summary>
  /// Creates from raw bytes and returns a uint handle for the BankCard* calls; DeleteBankCard takes
  /// it back.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_NewBankCard")]
  public static extern uint NewBankCard([global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_DeleteBankCard")]
  public static extern void DeleteBankCard(uint jarg1);

  /// <summary>
  /// Returns a short, the type of the MSR_* constants.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BankCardGetType")]
  public static extern short BankCardGetType(uint jarg1);

  /// <summary>
  /// Issuer names are strings of the type BankCardGetNameOfIssuer returns; compare them by value,
  /// since each call builds a new string.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_ISSUER_INVALID_get")]
  public static extern string ISSUER_INVALID_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_ISSUER_OTHER_get")]
  public static extern string ISSUER_OTHER_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_ISSUER_MASTERCARD_get")]
  public static extern string ISSUER_MASTERCARD_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_ISSUER_DINERS_CLUB_get")]
  public static extern string ISSUER_DINERS_CLUB_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_ISSUER_AMERICAN_EXPRESS_get")]
  public static extern string ISSUER_AMERICAN_EXPRESS_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_ISSUER_VISA_get")]
  public static extern string ISSUER_VISA_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_ISSUER_DISCOVER_get")]
  public static extern string ISSUER_DISCOVER_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_ISSUER_JPN_CREDIT_BUREAU_get")]
  public static extern string ISSUER_JPN_CREDIT_BUREAU_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_ISSUER_AIRPLUS_COMPANY_get")]
  public static extern string ISSUER_AIRPLUS_COMPANY_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_ISSUER_AIRPLUS_CARGO_get")]
  public static extern string ISSUER_AIRPLUS_CARGO_get();

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BankCardGetNameOfIssuer")]
  public static extern string BankCardGetNameOfIssuer(uint jarg1);

  /// <summary>
  /// Each of these returns a new managed string per call.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BankCardGetPan")]
  public static extern string BankCardGetPan(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BankCardGetNameOfHolder")]
  public static extern string BankCardGetNameOfHolder(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BankCardGetBankIdentificationCode")]
  public static extern string BankCardGetBankIdentificationCode(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BankCardGetAccountNumber")]
  public static extern string BankCardGetAccountNumber(uint jarg1);

  /// <summary>
  /// Expiry comes as year and month strings only; BankCardCalculateDaysTillExpiry is the call that
  /// takes a long and returns an int.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BankCardGetExpiryYear")]
  public static extern string BankCardGetExpiryYear(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BankCardGetExpiryMonth")]
  public static extern string BankCardGetExpiryMonth(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_BankCardCalculateDaysTillExpiry")]
  public static extern int BankCardCalculateDaysTillExpiry(uint jarg1, long jarg2);

  /// <summary>
  /// Returns an int rather than the bool that IsBcbpMatchingMrz returns, so its result cannot be
  /// used directly as a condition and must be compared against an int value.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("TravelDocumentTools", EntryPoint="CSharp_IsBankCardMatchingMrz")]
  public static extern int IsBankCardMatchingMrz(uint jarg1, uint jarg2);
}

}
