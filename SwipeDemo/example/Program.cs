/*
 * Joins every argument after the mode into one text, using the trimmed contents of any argument
 * that names an existing file, and hands that text or its ASCII bytes to TravelDocumentTools. Each
 * parse returns a uint handle that the getters read from, and the handle is deleted at the end of
 * its branch. A single timestamp from T.Now() feeds every expiry and flight-date calculation, so
 * they all agree.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using T = Calrefen.TravelDoc.TravelDocumentTools;

// Parses an MRZ, a boarding pass barcode or a bank card track with TravelDocumentTools and prints its fields.
static class Program
{
	static void P(string name, object value) => Console.WriteLine($"  {name,-24} {value}");

	static int Main(string[] args)
	{
		// Needs a mode plus at least one text. Any first word other than the three modes also
		// gives the usage line and exit code 2.
		if (args.Length < 2 || !new[] { "mrz", "bcbp", "card" }.Contains(args[0]))
		{
			Console.WriteLine("usage: TravelDocExample mrz|bcbp|card TEXT-OR-FILE...   (MRZ lines may be given one per argument)");
			return 2;
		}
		// Arguments A and B become "A\nB". File contents are trimmed, so a trailing newline adds
		// no empty line.
		string text = string.Join("\n", args.Skip(1).Select(a => File.Exists(a) ? File.ReadAllText(a).Trim() : a));
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		long now = T.Now();
		if (args[0] == "mrz")
		{
			uint h = T.NewMrzData(text);
			int layout = T.MrzDataGetLayout(h);
			// A layout value that matches none of the four constants prints unknown.
			P("layout", layout == T.MRZ_ICAO_TD1 ? "TD1" : layout == T.MRZ_ICAO_TD2 ? "TD2" : layout == T.MRZ_ICAO_PASSPORT ? "TD3 (passport)" : layout == T.MRZ_ICAO_VISA ? "visa" : "unknown");
			P("document type", T.MrzDataGetDocType(h));
			P("issuing country", T.MrzDataGetIssuingCountry(h));
			P("primary name", T.MrzDataGetPrimaryName(h));
			P("secondary name", T.MrzDataGetSecondaryName(h));
			P("document number", $"{T.MrzDataGetDocNumber(h)} check {T.MrzDataGetDocNumberCheck(h)}");
			P("nationality", T.MrzDataGetNationality(h));
			P("birth (YY-MM-DD)", $"{T.MrzDataGetBirthYear(h)}-{T.MrzDataGetBirthMonth(h)}-{T.MrzDataGetBirthDay(h)} check {T.MrzDataGetBirthCheck(h)}");
			P("sex", T.MrzDataGetSex(h));
			P("expiry (YY-MM-DD)", $"{T.MrzDataGetExpiryYear(h)}-{T.MrzDataGetExpiryMonth(h)}-{T.MrzDataGetExpiryDay(h)} check {T.MrzDataGetExpiryCheck(h)}");
			P("optional data", $"'{T.MrzDataGetOptionalDataLine0(h)}' '{T.MrzDataGetOptionalDataLine1(h)}' check {T.MrzDataGetOptionalCheck(h)}");
			P("composite check", T.MrzDataGetCompositeCheck(h));
			P("check digits valid", T.MrzDataIsValidChecksums(h) ? "yes" : "NO");
			// Unlike the other getters, this one checks the raw text rather than the handle.
			P("ICAO format", T.MrzDataGetIsIcaoComplient(text) ? "yes" : "no");
			P("days/months till expiry", $"{T.MrzDataCalculateDaysTillExpiry(h, now)} / {T.MrzDataCalculateMonthsTillExpiry(h, now)}");
			T.DeleteMrzData(h);
		}
		else if (args[0] == "bcbp")
		{
			P("boarding pass (IATA 792)", T.IsBcbpBarcode(bytes, bytes.Length) ? "yes" : "no");
			// The segment count is recomputed at each loop test. Each segment gets its own handle,
			// which is deleted before the next one is made.
			for (int s = 0; s < T.GetBcbpNumberOfSegments(bytes, bytes.Length); s++)
			{
				uint h = T.NewBcbpSegment(bytes, bytes.Length, s);
				Console.WriteLine($"segment {s} of {T.BcbpSegmentGetNumberOfLegsEncoded(h)} legs");
				P("passenger", T.BcbpSegmentGetPassengerName(h));
				P("PNR code", T.BcbpSegmentGetOperatingCarrierPnrCode(h));
				P("from", $"{T.BcbpSegmentGetFromCityAirportCode(h)} {T.AirportIataCodeToName(T.BcbpSegmentGetFromCityAirportCode(h))}");
				P("to", $"{T.BcbpSegmentGetToCityAirportCode(h)} {T.AirportIataCodeToName(T.BcbpSegmentGetToCityAirportCode(h))}");
				P("flight", $"{T.BcbpSegmentGetOperatingCarrierDesignator(h)} {T.BcbpSegmentGetFlightNumber(h)} ({T.AirlineIataCodeToName(T.BcbpSegmentGetOperatingCarrierDesignator(h))})");
				// The year, month and day are printed, padded to four and two digits, only when
				// the calculation returns SUCCESS; otherwise only the raw day value shows.
				bool dated = T.BcbpSegmentCalculateDateOfFlight(h, now, out int y, out int m, out int d) == T.SUCCESS;
				P("date of flight", $"day {T.BcbpSegmentGetDateOfFlight(h)}" + (dated ? $" = {y:0000}-{m:00}-{d:00}" : ""));
				P("compartment/seat/seq", $"{T.BcbpSegmentGetCompartmentCode(h)} {T.BcbpSegmentGetSeatNumber(h)} {T.BcbpSegmentGetCheckInSequenceNumber(h)}");
				P("passenger status", T.BcbpSegmentGetPassengerStatus(h));
				P("version", T.BcbpSegmentGetVersionNumber(h));
				P("frequent flyer", $"{T.BcbpSegmentGetFrequentFlyerAirlineDesignator(h)} {T.BcbpSegmentGetFrequentFlyerNumber(h)}");
				T.DeleteBcbpSegment(h);
			}
		}
		else
		{
			uint h = T.NewBankCard(bytes, bytes.Length);
			short type = T.BankCardGetType(h);
			// A type that matches neither constant prints unknown.
			P("type", type == T.MSR_CREDIT_CARD ? "credit card" : type == T.MSR_EC_CARD ? "EC card" : "unknown");
			P("issuer", T.BankCardGetNameOfIssuer(h));
			P("PAN", T.BankCardGetPan(h));
			P("bank id / account", $"{T.BankCardGetBankIdentificationCode(h)} / {T.BankCardGetAccountNumber(h)}");
			P("holder", T.BankCardGetNameOfHolder(h));
			P("expiry (YY-MM)", $"{T.BankCardGetExpiryYear(h)}-{T.BankCardGetExpiryMonth(h)}");
			P("days till expiry", T.BankCardCalculateDaysTillExpiry(h, now));
			T.DeleteBankCard(h);
		}
		// Every mode returns 0 whatever the parse found; only a usage error gives 2.
		return 0;
	}
}
