namespace Calrefen.TravelDoc
{
	using System;
	using System.Text.RegularExpressions;

	/// <summary>
	/// This is the API which provides functions for parsing barcodes, bar code
	/// semantics and others.
	/// </summary>
	public class TravelDocumentTools
	{
		/// <summary>
		/// The function succeeded
		/// </summary>
		public static int SUCCESS {
		  // Every code constant is fetched from the native library on each read, so compare
		  // returned status values with these properties rather than with literal numbers.
		  get {
		    int ret = TravelDocumentToolsPINVOKE.SUCCESS_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// The function failed
		/// </summary>
		public static int FAILED {
		  get {
		    int ret = TravelDocumentToolsPINVOKE.FAILED_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// One or more of the function arguments are invalid
		/// </summary>
		public static int INVALID_ARGUMENTS {
		  get {
		    int ret = TravelDocumentToolsPINVOKE.INVALID_ARGUMENTS_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// The function is not implemented
		/// </summary>
		public static int NOT_IMPLEMENTED {
		  get {
		    int ret = TravelDocumentToolsPINVOKE.NOT_IMPLEMENTED_get();
		    return ret;
		  }
		}
		
		public static int UNKNOWN {
		  get {
		    int ret = TravelDocumentToolsPINVOKE.UNKNOWN_get();
		    return ret;
		  }
		}

		//
		// Types for GetBarcodeType

		/// <summary>
		/// Barcode is not supported
		/// </summary>
		public static char BCR_TYPE_INVALID {
		  // The barcode kind is a char code. Compare the result of GetBarcodeType with these
		  // properties.
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_INVALID_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Aztec code
		/// </summary>
		public static char BCR_TYPE_AEM_ATZTEC {
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_AEM_ATZTEC_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// QR code
		/// </summary>
		public static char BCR_TYPE_AEM_QR {
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_AEM_QR_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// PDF-417
		/// </summary>
		public static char BCR_TYPE_AEM_PDF {
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_AEM_PDF_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Data Matrix code
		/// </summary>
		public static char BCR_TYPE_AEM_DM {
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_AEM_DM_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Code 128
		/// </summary>
		public static char BCR_TYPE_AEM_CODE128 {
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_AEM_CODE128_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Code 39
		/// </summary>
		public static char BCR_TYPE_AEM_CODE39 {
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_AEM_CODE39_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// EAN-13 barcode
		/// </summary>
		public static char BCR_TYPE_AEM_EAN13 {
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_AEM_EAN13_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Interleaved 2 of 5 barcode
		/// </summary>
		public static char BCR_TYPE_AEM_IN2OF5 {
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_AEM_IN2OF5_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Indutrial 2 of 5 barcode
		/// </summary>
		public static char BCR_TYPE_AEM_INDU2OF5_1 {
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_AEM_INDU2OF5_1_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Industrial 2 of 5 barcode (alternative)
		/// </summary>
		public static char BCR_TYPE_AEM_INDU2OF5_2 {
		  get {
		    char ret = TravelDocumentToolsPINVOKE.BCR_TYPE_AEM_INDU2OF5_2_get();
		    return ret;
		  }
		}

		//
		// All  well-defined MRZ types which are subject to the Regexp test.

		/// <summary>
		/// MRZ type is unkown
		/// </summary>
		public static int MRZ_UNKNOWN {
		  // MrzDataGetLayout returns one of these layout values.
		  get {
		    int ret = TravelDocumentToolsPINVOKE.MRZ_UNKNOWN_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Travel Document size 1
		/// </summary>
		public static int MRZ_ICAO_TD1 {
		  get {
		    int ret = TravelDocumentToolsPINVOKE.MRZ_ICAO_TD1_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Travel Document size 2
		/// </summary>
		public static int MRZ_ICAO_TD2 {
		  get {
		    int ret = TravelDocumentToolsPINVOKE.MRZ_ICAO_TD2_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Travel Document size 3
		/// </summary>
		public static int MRZ_ICAO_PASSPORT {
		  get {
		    int ret = TravelDocumentToolsPINVOKE.MRZ_ICAO_PASSPORT_get();
		    return ret;
		  }
		}
		
		//
		// According to the following link several pages in a row of a passport can be interpreted at once, in such a case
		//	the very last line is formatted as a travel-documents
		//
		//	[[http://de.wikipedia.org/wiki/Maschinenlesbare_Zone]]
		// 
		// http://de.wikipedia.org/wiki/Maschinenlesbare_Zone#Datenstruktur ICAO recommends to use formatting length in
		//	all cases of MRZ. For some kind of special Passports the last line is formatted within 31CHAR instead of
		//	the defined 36CHAR. So we have to deal with two differently MRZ optional-data lines
		
		/// <summary> Travel Document size USA-Visa ??? only assumed
		/// </summary>
		public static int MRZ_ICAO_VISA {
		  get {
		    int ret = TravelDocumentToolsPINVOKE.MRZ_ICAO_VISA_get();
		    return ret;
		  }
		}

		//
		// Types for BankCardGetType

		/// <summary>
		/// Magnetic card type is unknown
		/// </summary>
		public static short MSR_UNKNOWN {
		  get {
		    short ret = TravelDocumentToolsPINVOKE.MSR_UNKNOWN_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// EC Card
		/// </summary>
		public static short MSR_EC_CARD {
		  get {
		    short ret = TravelDocumentToolsPINVOKE.MSR_EC_CARD_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Credit Card
		/// </summary>
		public static short MSR_CREDIT_CARD {
		  get {
		    short ret = TravelDocumentToolsPINVOKE.MSR_CREDIT_CARD_get();
		    return ret;
		  }
		}

		/// <summary>
		/// Unknown name
		/// </summary>
		public static string UNKNOWN_STRING {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.UNKNOWN_STRING_get();
		    return ret;
		  }
		}

		//
		// common system functions

		/// <summary>
		/// returns the current time in a time format which are used across this library that may be changed
		///	later!
		/// </summary>
		public static long Now()
		{
			// The value is in this library's own time format, not DateTime ticks. Feed it only to
			// the Calculate* and expiry functions here, which take the same format.
			return TravelDocumentToolsPINVOKE.Now();
		}


		//
		// Functions for working with BCBP barcode formatted data.

		/// <summary>
		/// Returns how often this barcode should be multiple interpreted due to given security keys
		/// </summary>
		public static int GetBcbpNumberOfSegments(byte[] buffer, int size)
		{
			// The count depends on the security keys encoded in the barcode, not only on the
			// number of legs. Use it as the upper bound for the segment index passed to
			// NewBcbpSegment.
			return TravelDocumentToolsPINVOKE.GetBcbpNumberOfSegments(buffer, size);
		}

		/// <summary>
		/// Returns a new handle, which may be used for working with the barcode-parsing function set unless
		///	it is deleted by <see cref="DeleteBcbpSegment"/>. Unless the handle has been deleted due to
		///	an error, the caller must be released by <see cref="DeleteBcbpSegment"/>
		///	Before parsing the bar-code all data about the major references are extracted (length, version,
		///	parent, children). The first record (segment = 0) contains information common to all flight
		///	leg coupons (legs). Each additional flight leg has a corresponding repeated data
		///	(conditional unique) block. The Conditional and Security Data block is only present once in
		///	the encoding. It does not repeat for each flight leg.
		/// </summary>
		public static uint NewBcbpSegment(byte[] buffer, int size, int segment)
		{
			// Each successful call returns a handle that must be passed to DeleteBcbpSegment
			// exactly once. Segment 0 holds the data common to all legs, so leg segments should be
			// asked for only up to the count reported by GetBcbpNumberOfSegments.
			return TravelDocumentToolsPINVOKE.NewBcbpSegment(buffer, size, segment);
		}
		
		/// <summary>
		/// This function releases all used system objects and memory for a given handle if they were
		///	used with any barcode-parsing function. Never close a handle without having released it first
		///	by calling <see cref="DeleteBcbpSegment"/>
		/// </summary>
		public static void DeleteBcbpSegment(uint handle)
		{
			TravelDocumentToolsPINVOKE.DeleteBcbpSegment(handle);
		}
		
		/// <summary>
		/// Returns the ASCII format code defined by IATA barcode format
		/// </summary>
		public static char BcbpSegmentGetFormatCode(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetFormatCode(handle);
		}
		
		/// <summary>
		/// Returns the ASCII format code defined by IATA specifying a number of segmented
		///	coupons encoded in this document
		/// </summary>
		public static char BcbpSegmentGetNumberOfLegsEncoded(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetNumberOfLegsEncoded(handle);
		}
		
		/// <summary>
		/// Returns the STring of the Passengers name
		/// </summary>
		public static string BcbpSegmentGetPassengerName(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetPassengerName(handle);
		}
		
		/// <summary>
		/// Returns the ASCII identification of this item is an electronic ticket
		/// </summary>
		public static char BcbpSegmentGetElectronicTicketIndicator(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetElectronicTicketIndicator(handle);
		}
		
		/// <summary>
		/// Returns the STring of the operating carriers passenger name record locator
		/// </summary>
		public static string BcbpSegmentGetOperatingCarrierPnrCode(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetOperatingCarrierPnrCode(handle);
		}
		
		/// <summary>
		/// Returns the source city airport code
		/// </summary>
		public static string BcbpSegmentGetFromCityAirportCode(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetFromCityAirportCode(handle);
		}
		
		/// <summary>
		/// Returns the destination city airport code
		/// </summary>
		public static string BcbpSegmentGetToCityAirportCode(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetToCityAirportCode(handle);
		}
		
		/// <summary>
		/// Returns the operating carrier designator
		/// </summary>
		public static string BcbpSegmentGetOperatingCarrierDesignator(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetOperatingCarrierDesignator(handle);
		}
		
		/// <summary>
		/// Returns the flight number
		/// </summary>
		public static string BcbpSegmentGetFlightNumber(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetFlightNumber(handle);
		}
		
		/// <summary>
		/// Returns the date of flight in Julian-Format!
		///	Only the day within a year is encoded. See <see cref="BcbpSegmentCalculateDateOfFlight"/>
		///	for a correct calculation
		/// </summary>
		public static string BcbpSegmentGetDateOfFlight(uint handle)
		{
			// Only the day within the year is returned. Use BcbpSegmentCalculateDateOfFlight to
			// get a full calendar date.
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetDateOfFlight(handle);
		}
		
		/// <summary>
		/// Returns the compartment code of the flights class, see IATA-Std for details or
		///	aeroroutes.com!
		/// </summary>
		public static char BcbpSegmentGetCompartmentCode(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetCompartmentCode(handle);
		}
		
		/// <summary>
		/// Returns the seat number as string
		/// </summary>
		public static string BcbpSegmentGetSeatNumber(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetSeatNumber(handle);
		}
		
		/// <summary>
		/// Returns the check in sequence number of passenger as string
		/// </summary>
		public static string BcbpSegmentGetCheckInSequenceNumber(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetCheckInSequenceNumber(handle);
		}
		
		/// <summary>
		/// Returns the passenger status, see IATA-Std for details!
		/// </summary>
		public static char BcbpSegmentGetPassengerStatus(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetPassengerStatus(handle);
		}
		
		/// <summary>
		/// Returns the Version number defined in and encoded in that barcode, see IATA-Std for details!
		/// </summary>
		public static char BcbpSegmentGetVersionNumber(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetVersionNumber(handle);
		}
		
		/// <summary>
		/// Returns the Descrition of the passenger, see IATA-Std for details!
		/// </summary>
		public static char BcbpSegmentGetPassengerDescription(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetPassengerDescription(handle);
		}
		
		/// <summary>
		/// Returns the source of check in, see IATA-Std for details!
		/// </summary>
		public static char BcbpSegmentGetSourceOfCheckIn(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetSourceOfCheckIn(handle);
		}
		
		/// <summary>
		/// Returns the source of boarding pass issuance, see IATA-Std for details!
		/// </summary>
		public static char BcbpSegmentGetSourceOfBoardingPassIssuance(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetSourceOfBoardingPassIssuance(handle);
		}
		
		/// <summary>
		/// Returns the date of boarding pass issuance in Julian-Format!
		///	Only the day within a year is encoded. See <see cref="BcbpSegmentCalculateDateOfFlight"/>
		///	for a correct calculation
		/// </summary>
		public static string BcbpSegmentGetDateOfIssueOfBoardingPass(uint handle)
		{
			// This is a day-of-year string just like the flight date, so the year has to be worked
			// out separately.
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetDateOfIssueOfBoardingPass(handle);
		}
		
		/// <summary>
		/// Returns the type of document, for details see IATA-Std for details
		/// </summary>
		public static char BcbpSegmentGetDocumentType(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetDocumentType(handle);
		}
		
		/// <summary>
		/// Returns the Designator used for the boarding-pass issuance or <see cref="UNKNOWN_STRING"/>
		///	in case of document is not a boarding-pass
		/// </summary>
		public static string BcbpSegmentGetAirlineDesingatorOfBoardingPassIssuer(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetAirlineDesingatorOfBoardingPassIssuer(handle);
		}
		
		/// <summary>
		/// Returns the Bagage-Tag-Licence-Plate-Number encoded in that boarding pass.
		/// </summary>
		public static string BcbpSegmentGetBaggageTagLicencePlateNumber(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetBaggageTagLicencePlateNumber(handle);
		}
		
		/// <summary>
		/// Returns the Airline-Numeric-Code encoded in that boarding pass.
		/// </summary>
		public static string BcbpSegmentGetAirlineNumericCode(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetAirlineNumericCode(handle);
		}
		
		/// <summary>
		/// Returns the Document-Form-Serial-Number encoded in that boarding pass.
		/// </summary>
		public static string BcbpSegmentGetDocumentFormSerialNumber(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetDocumentFormSerialNumber(handle);
		}

		/// <summary>
		/// Returns the Selectee-Indicator defined in that barcode, see IATA-Std for details!
		/// </summary>
		public static char BcbpSegmentGetSelecteeIndicator(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetSelecteeIndicator(handle);
		}
		
		/// <summary>
		/// Returns the International-Documentation-Verification defined in that barcode, see IATA-Std for details!
		/// </summary>
		public static char BcbpSegmentGetInternationalDocumentationVerification(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetInternationalDocumentationVerification(handle);
		}
		
		/// <summary>
		/// Returns the Marketing-Carrier-Designator defined in that barcode, see IATA-Std for details!
		/// </summary>
		public static string BcbpSegmentGetMarketingCarrierDesignator(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetMarketingCarrierDesignator(handle);
		}
		
		/// <summary>
		/// Returns the Frequent-Flyer-Airlines-Designator defined in that barcode, see IATA-Std for details!
		/// </summary>
		public static string BcbpSegmentGetFrequentFlyerAirlineDesignator(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetFrequentFlyerAirlineDesignator(handle);
		}
		
		/// <summary>
		/// Returns the Frequent-Flyer-Number defined in that barcode, see IATA-Std for details!
		/// </summary>
		public static string BcbpSegmentGetFrequentFlyerNumber(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetFrequentFlyerNumber(handle);
		}
		
		/// <summary>
		/// Returns the Id-Ad-Indicator, see IATA-Std for details!
		/// </summary>
		public static char BcbpSegmentGetIdAdIndicator(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetIdAdIndicator(handle);
		}
		
		/// <summary>
		/// Returns the Free-Baggage-Allowance-Code defined in that barcode, see IATA-Std for details!
		/// </summary>
		public static string BcbpSegmentGetFreeBaggageAllowence(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetFreeBaggageAllowence(handle);
		}
		
		/// <summary>
		/// Returns the data field reserved for individual airline use
		/// </summary>
		public static string BcbpSegmentGetIndividualAirlineUse(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BcbpSegmentGetIndividualAirlineUse(handle);
		}

		/// <summary>
		/// Calculates the (Gregorian) year, month and day-Of-Month of this bcbp segment from given timestamp.
		///	The flight is assumed to occur at current, last or next year and month depending on difference between
		///	day of flight and timestamp given by his function. The software receiving this bcbp specifies the current time and
		///	that function decides if flight date is assigned to last, next or current year
		/// </summary>
		public static int BcbpSegmentCalculateDateOfFlight(uint handle,long now,out int year,out int month,out int dayOfMonth)
		{
			// The native side chooses the year, and may shift the month, by comparing the encoded
			// day of year with now. The out values are meaningful only when the returned status
			// equals SUCCESS. Pass the value from Now() here, because now must use this library's
			// own time format.
			return TravelDocumentToolsPINVOKE.BcbpSegmentCalculateDateOfFlight(handle,now,out year,out  month,out  dayOfMonth);
		}
		
		//
		// the following routines are needed as any MRZ or BCBP barcode has coded only the flight numbers and mnemonics but
		// not he names of airlines or destinations themselves  We want to display the destination itself not their unfriendly
		// number.

		/// <summary>
		/// Returns the the name of an airline (e.g. Lufthansa, German Airlines) specified by IATA or ICAO code,
		///	What we mean with codes: IATA-Code 'LH' (2 letters) is assigned to Lufthansa, German Airlines
		///	ICAO-Code 'DLH' (3 letters) is assigned to Lufthansa, German Airlines
		/// </summary>
		public static string AirlineIataCodeToName(string code)
		{
			return TravelDocumentToolsPINVOKE.AirlineIataCodeToName(code);
		}
		
		/// <summary>
		/// Returns the the name of an airport (e.g. Frankfurt am Main (FRA) ) specified by IATA or ICAO code, or by the
		///	city it is assigned to. The function returns the very first name of that city or airport that applies to this
		///	code if both city and airport are assigned to the same code.
		///	Some examples:
		///	IATA-Code 'FRA' (3 letters) is assigned to Airport 'Frankfurt am Main' it is located at 'Frankfurt'.
		///	This function will return the name of that airport or that given city whatever comes first.
		///	ICAO-Code 'EDDF' (4 letters) is assigned the same.
		/// </summary>
		public static string AirportIataCodeToName(string code)
		{
			return TravelDocumentToolsPINVOKE.AirportIataCodeToName(code);
		}

		//
		// buffer-based MRZ barcode functions

		//
		// Create a new instance of an MRZ-Container by raw-data

		/// <summary>
		/// Returns a new handle for the given MRZ data, which must be released
		///	by calling <see cref="DeleteMrzData"/>
		/// </summary>
		public static uint NewMrzData(string source)
		{
			// The handle returned here must later be passed to DeleteMrzData exactly once, even
			// when the data turns out invalid. Use MrzDataGetLayout afterwards to learn which
			// layout the parser recognised.
			return TravelDocumentToolsPINVOKE.NewMrzData(source);
		}
		
		/// <summary>
		/// This function releases all used system objects and memory
		///	for a given handle if they were used with any MRZ-Function.
		///	Never close a handle without having released it first by calling
		///	<see cref="NewMrzData"/>
		/// </summary>
		public static void DeleteMrzData(uint handle)
		{
			TravelDocumentToolsPINVOKE.DeleteMrzData(handle);
		}

		/// <summary>
		/// Returns the MRZ-xyz ID this instance is compatible with
		/// </summary>
		public static int MrzDataGetLayout(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetLayout(handle);
		}
		
		/// <summary>
		/// Returns true if all MRZ-checksums are OK and false otherwise.
		///
		///	The algorithm used for checksum validation is the same for all identifiers.
		/// </summary>
		public static bool MrzDataIsValidChecksums(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataIsValidChecksums(handle);
		}
		
		/// <summary>
		/// Returns true if the MRZ code given as string is conform to IACO 9303 and false if it does not do so.
		///
		///	This function examines the format of the MRZ only.
		///
		///	This function does not check the document for completeness, most types of travel-documents are limited
		///	to a subset the ICAO-Codec allows.
		///
		///	A special word for alpha-country-codes, see
		///	http://en.wikipedia.org/wiki/ISO_3166-1_alpha-3 for details! The ICAO-9303 demands country-mnemonics
		///	built from a subset of 'ISO 3166-1' (see above) with  alpha-codes only!
		/// </summary>
		public static bool MrzDataGetIsIcaoComplient(string mrz)
		{
			// Only the format is tested: a string that matches any one of the three patterns
			// counts as compliant, and check digits are never computed here. The patterns are
			// anchored with ^ at the start but not at the end, so trailing characters after a full
			// match still pass. A null mrz makes Regex.IsMatch throw ArgumentNullException.
			return ((regexIcaoTd1.IsMatch(mrz))== true ||
			    (regexIcaoTd2.IsMatch(mrz)) == true ||
			    (regexIcaoTd3.IsMatch(mrz)) == true);	
		}
		
		/// <summary>
		/// Returns a multi-line string of data-pattern at index line.
		///
		///	Please note that the index of the 'lines[]' array ALWAYS starts with 0 and there are no gaps.
		///	<see cref="MrzDataGetNumberOfLines"/> returns the number of usable lines.
		/// </summary>
		public static string MrzDataGetLine(uint handle,int line)
		{
			// Line indices run from 0 with no gaps, up to MrzDataGetNumberOfLines(handle) - 1.
			return TravelDocumentToolsPINVOKE.MrzDataGetLine(handle,line);
		}
		
		/// <summary>
		/// Returns the number of MRZ lines allocated
		/// </summary>
		public static int MrzDataGetNumberOfLines(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetNumberOfLines(handle);
		}
		
		/// <summary>
		/// Returns the Document-TYpe as string
		/// </summary>
		public static string MrzDataGetDocType(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetDocType(handle);
		}
		
		/// <summary>
		/// Returns the Issuing-Country as string
		/// </summary>
		public static string MrzDataGetIssuingCountry(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetIssuingCountry(handle);
		}
		
		/// <summary>
		/// Returns the Primary-Name as string
		/// </summary>
		public static string MrzDataGetPrimaryName(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetPrimaryName(handle);
		}
		
		/// <summary>
		/// Returns the Secondary-Name as string
		/// </summary>
		public static string MrzDataGetSecondaryName(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetSecondaryName(handle);
		}
		
		/// <summary>
		/// Returns the Document-Number as string
		/// </summary>
		public static string MrzDataGetDocNumber(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetDocNumber(handle);
		}
		
		/// <summary>
		/// Returns the Document-Number-Check as string
		/// </summary>
		public static char MrzDataGetDocNumberCheck(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetDocNumberCheck(handle);
		}
		
		/// <summary>
		/// Returns the Nationality as string
		/// </summary>
		public static string MrzDataGetNationality(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetNationality(handle);
		}
		
		/// <summary>
		/// Returns the Year of Birth as string
		/// </summary>
		public static string MrzDataGetBirthYear(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetBirthYear(handle);
		}

		/// <summary>
		/// Returns the Month of Birth as string
		/// </summary>
		public static string MrzDataGetBirthMonth(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetBirthMonth(handle);
		}
		
		/// <summary>
		/// Returns the Day of Birth as string
		/// </summary>
		public static string MrzDataGetBirthDay(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetBirthDay(handle);
		}
		
		/// <summary>
		/// Returns the Check of Birth as string
		/// </summary>
		public static char MrzDataGetBirthCheck(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetBirthCheck(handle);
		}
		
		/// <summary>
		/// Returns the Sex as string
		/// </summary>
		public static char MrzDataGetSex(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetSex(handle);
		}
		
		/// <summary>
		/// Returns the Year of Expiry as string
		/// </summary>
		public static string MrzDataGetExpiryYear(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetExpiryYear(handle);
		}
		
		/// <summary>
		/// Returns the Month of Expiry as string
		/// </summary>
		public static string MrzDataGetExpiryMonth(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetExpiryMonth(handle);
		}
		
		/// <summary>
		/// Returns the Day of Expiry as string
		/// </summary>
		public static string MrzDataGetExpiryDay(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetExpiryDay(handle);
		}
		
		/// <summary>
		/// Returns the CHeck of Expiry as string
		/// </summary>
		public static char MrzDataGetExpiryCheck(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetExpiryCheck(handle);
		}
		
		/// <summary>
		/// Returns the optional-data for line 0 as string
		/// </summary>
		public static string MrzDataGetOptionalDataLine0(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetOptionalDataLine0(handle);
		}
		
		/// <summary>
		/// Returns the optional-data for line 1 as string
		/// </summary>
		public static string MrzDataGetOptionalDataLine1(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetOptionalDataLine1(handle);
		}
		
		/// <summary>
		/// Returns the optional check as string. The use of this is not specified in the very last version of IACO spec!
		/// </summary>
		public static char MrzDataGetOptionalCheck(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetOptionalCheck(handle);
		}
		
		/// <summary>
		/// Returns the composite check as string
		/// </summary>
		public static char MrzDataGetCompositeCheck(uint handle)
		{
			return TravelDocumentToolsPINVOKE.MrzDataGetCompositeCheck(handle);
		}
		
		/// <summary>
		/// Tool-Function - calculates the days left out from given timestamp till the date of expiry.
		/// Returns negative value if document is expired.
		/// </summary>
		public static int MrzDataCalculateDaysTillExpiry(uint handle,long now)
		{
			// The result is negative once the expiry date lies before now. now must use the same
			// time format as Now().
			return TravelDocumentToolsPINVOKE.MrzDataCalculateDaysTillExpiry(handle,now);
		}
		
		/// <summary>
		/// Tool-Function - calculates the months left out from given timestamp till the date of expiry.
		/// Returns negative value if document is expired.
		/// </summary>
		public static int MrzDataCalculateMonthsTillExpiry(uint handle,long now)
		{
			// Same sign rule as the day count: a negative result means the document has expired.
			return TravelDocumentToolsPINVOKE.MrzDataCalculateMonthsTillExpiry(handle,now);
		}
		
		/// <summary>
		/// Checks first Data against second Data, returns true if first and second data are equal
		///	(document ID and country ID and Date fof birth) and false otherwise. This function might be used in those small
		///	system to check if first data is recorded from the same person as the second date
		/// </summary>
		public static bool MrzDataIsEqual(uint handleA,uint handleB)
		{
			// Equality covers only the document number, the country and the date of birth, so two
			// reads of one document with different optional data still compare equal.
			return TravelDocumentToolsPINVOKE.MrzDataIsEqual(handleA,handleB);
		}
		
		//
		// buffer-based barcode functions

		/// <summary>
		/// Returns barcode type
		/// </summary>
		public static char GetBarcodeType(byte[] buffer, int size)
		{
			return TravelDocumentToolsPINVOKE.GetBarcodeType(buffer, size);
		}
		
		/// <summary>
		/// Verifies if a barcode is compliant to IATA bardcode-specifications for IATA Resolution 792/1
		///	or RP 1725
		/// </summary>
		public static bool IsBcbpBarcode(byte[] buffer, int size)
		{
			return TravelDocumentToolsPINVOKE.IsBcbpBarcode(buffer, size);
		}
		
		//
		// Returns true if any given BCBP instance matches any given MRZ instance, this
		//	function is of interest only if your application does have two handles which
		//	should be compared. This occurs normaly if a travel-ID i swiped and within a
		//	barcode, so the values are read from different instances
		//	You must use the first segment of this barcode unless you want to compare
		//	next segment described within current segment to a given description
		public static bool IsBcbpMatchingMrz(uint bcbp, uint mrz)
		{
			// Compares two handles of different kinds, so both must still be live. Pass the
			// segment-0 handle unless a particular leg segment is meant to be compared.
			return TravelDocumentToolsPINVOKE.IsBcbpMatchingMrz(bcbp, mrz);
		}
		
		//
		// Magnetic-Stripe-Reader functions
		//
		// Create a new instance of a Bank-Card-Container by raw-data
		public static uint NewBankCard(byte[] buffer, int size)
		{
			// The handle returned here must be passed to DeleteBankCard exactly once. Every
			// BankCard* getter needs a handle that has not yet been deleted.
			return TravelDocumentToolsPINVOKE.NewBankCard(buffer, size);
		}
		
		/// <summary>
		/// This function releases all used system objects and memory
		///	for a given handle if they were used with any Bank-Card-Function.
		///	Never close a handle without having released it first by calling
		///	<see cref="NewBankCard"/>
		/// </summary>
		public static void DeleteBankCard(uint handle)
		{
			TravelDocumentToolsPINVOKE.DeleteBankCard(handle);
		}
		
		/// <summary>
		/// Compare the result with MSR_UNKNOWN, MSR_EC_CARD and MSR_CREDIT_CARD.
		/// </summary>
		public static short BankCardGetType(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BankCardGetType(handle);
		}

		/// <summary>
		/// Card, Issuing Network is unkown
		/// </summary>
		public static string ISSUER_INVALID {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.ISSUER_INVALID_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Card Issuer Identifier if it is not defined here
		/// </summary>
		public static string ISSUER_OTHER {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.ISSUER_OTHER_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// MasterCard
		/// </summary>
		public static string ISSUER_MASTERCARD {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.ISSUER_MASTERCARD_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Diners Club / Carte Blanche
		/// </summary>
		public static string ISSUER_DINERS_CLUB {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.ISSUER_DINERS_CLUB_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// American Express
		/// </summary>
		public static string ISSUER_AMERICAN_EXPRESS {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.ISSUER_AMERICAN_EXPRESS_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// Visa
		/// </summary>
		public static string ISSUER_VISA {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.ISSUER_VISA_get();
		    return ret;
		  }
		}
		
		public static string ISSUER_DISCOVER {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.ISSUER_DISCOVER_get();
		    return ret;
		  }
		}
		
		public static string ISSUER_JPN_CREDIT_BUREAU {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.ISSUER_JPN_CREDIT_BUREAU_get();
		    return ret;
		  }
		}
		
		/// <summary>
		/// AirPlus Company Card
		/// </summary>
		public static string ISSUER_AIRPLUS_COMPANY {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.ISSUER_AIRPLUS_COMPANY_get();
		    return ret;
		  }
		}
		
		public static string ISSUER_AIRPLUS_CARGO {
		  get {
		    string ret = TravelDocumentToolsPINVOKE.ISSUER_AIRPLUS_CARGO_get();
		    return ret;
		  }
		}

		/// <summary>
		/// Compare the result with the ISSUER_* strings defined above.
		/// </summary>
		public static string BankCardGetNameOfIssuer(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BankCardGetNameOfIssuer(handle);
		}
		
		public static string BankCardGetPan(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BankCardGetPan(handle);
		}
		
		public static string BankCardGetNameOfHolder(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BankCardGetNameOfHolder(handle);
		}
		
		public static string BankCardGetBankIdentificationCode(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BankCardGetBankIdentificationCode(handle);
		}
		
		public static string BankCardGetAccountNumber(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BankCardGetAccountNumber(handle);
		}
		
		public static string BankCardGetExpiryYear(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BankCardGetExpiryYear(handle);
		}
		
		public static string BankCardGetExpiryMonth(uint handle)
		{
			return TravelDocumentToolsPINVOKE.BankCardGetExpiryMonth(handle);
		}
		
		/// <summary>
		/// Tool-Function - calculates the days left out from given timestamp till the date of expiry.
		/// Returns negative value if document is expired.
		/// </summary>
		public static int BankCardCalculateDaysTillExpiry(uint handle,long now)
		{
			// A negative result means the card has expired relative to now. Cards carry only a
			// year and month of expiry, so the exact day is chosen by the native side.
			return TravelDocumentToolsPINVOKE.BankCardCalculateDaysTillExpiry(handle,now);
		}
		
		//
		// implementation of security checks

		public static int IsBankCardMatchingMrz(uint card,uint mrz)
		{
			// This returns an int status code rather than a bool, so compare the result with the
			// code constants such as SUCCESS instead of treating it as true or false.
			return TravelDocumentToolsPINVOKE.IsBankCardMatchingMrz(card,mrz);
		}

		//
		// Never change anything below this point, this regexes are well formatted and should not be changed!
		//

		private static readonly Regex regexIcaoTd1 = new Regex("(^[A-Za-z0-9<]{2})([A-Za-z<]{3})([A-Za-z<0-9]{9})([0-9]{1})([A-Za-z<0-9]{15})([\r\n]*)([0-9]{6})([0-9]{1})([FMU<]{1})([0-9]{6})([0-9]{1})([A-Za-z<]{3})([A-Za-z<0-9]{11})([0-9]{1})([\r\n]*)([A-Za-z<0-9]{30})");

		/// <summary>
		/// This pattern accepts two 36-character lines (2+3+31, then 9+1+3+6+1+1+6+1+7+1). Any run
		/// of CR or LF characters between them is allowed, including none, so one unbroken
		/// 72-character string matches too.
		/// </summary>
		private static readonly Regex regexIcaoTd2 = new Regex("(^[A-Za-z<]{2})([A-Za-z<]{3})([A-Za-z<0-9]{31})([\r\n]*)([A-Za-z<0-9]{9})([0-9]{1})([A-Za-z<]{3})([0-9]{6})([0-9]{1})([FMU<]{1})([0-9]{6})([0-9]{1})([A-Za-z<0-9]{7})([0-9]{1})");

		/// <summary>
		/// This pattern accepts two 44-character lines (2+3+39, then 9+1+3+6+1+1+6+1+14+1+1). The
		/// optional-data check position allows '&lt;' as well as a digit, while every other check
		/// position demands a digit.
		/// </summary>
		private static readonly Regex regexIcaoTd3 = new Regex("(^[A-Za-z<]{2})([A-Za-z<]{3})([A-Za-z<0-9]{39})([\r\n]*)([A-Za-z<0-9]{9})([0-9]{1})([A-Za-z<]{3})([0-9]{6})([0-9]{1})([FMU<]{1})([0-9]{6})([0-9]{1})([A-Za-z<0-9]{14})([0-9<]{1})([0-9]{1})");
	}
}
