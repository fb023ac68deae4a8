/*
 * Checks the TravelDocumentTools functions against sample MRZs, boarding pass barcodes, bank card
 * tracks and code lookups. Each New… call returns a uint handle, the getters read from that
 * handle, and the matching Delete… call frees it. Several inputs are built from DateTime.Now, so
 * that expiry and flight-date calculations made against the library's Now() have known results.
 */
using System;
using System.Text;
using Xunit;
using T = Calrefen.TravelDoc.TravelDocumentTools;

namespace Calrefen.Tests
{
    public class TravelDocTests
    {
        // ICAO 9303 specimens: passport (TD3), ID card (TD1 and TD2) of one holder.
        const string Td3 = "P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<\nL898902C36UTO7408122F1204159ZE184226B<<<<<10";
        /// <summary>
        /// The TD1 sample separates its three 30-character lines with "\r\n", where Td3 uses '\n'.
        /// </summary>
        const string Td1 = "I<UTOD231458907<<<<<<<<<<<<<<<\r\n7408122F1204159UTO<<<<<<<<<<<6\r\nERIKSSON<<ANNA<MARIA<<<<<<<<<<";
        /// <summary>
        /// TD2 has no separator at all: its 72 characters still read as two lines of 36, as the
        /// layout test shows.
        /// </summary>
        const string Td2 = "I<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<D231458907UTO7408122F1204159<<<<<<<6";

        /// <summary>
        /// ASCII gives one byte per character, so a string's Length equals its byte count, which
        /// the calls that pass track.Length rely on.
        /// </summary>
        static byte[] B(string s) => Encoding.ASCII.GetBytes(s);

        [Fact]
        public void MrzFieldsChecksAndExpiry()
        {
            uint h = T.NewMrzData(Td3);
            Assert.Equal(T.MRZ_ICAO_PASSPORT, T.MrzDataGetLayout(h));
            Assert.Equal(2, T.MrzDataGetNumberOfLines(h));
            Assert.Equal("L898902C36UTO7408122F1204159ZE184226B<<<<<10", T.MrzDataGetLine(h, 1));
            // In the returned names, '<' filler becomes spaces, and the double '<<' splits the
            // primary name from the secondary one.
            Assert.Equal(("P", "UTO", "ERIKSSON", "ANNA MARIA", "L898902C3", '6'), (T.MrzDataGetDocType(h), T.MrzDataGetIssuingCountry(h),
                T.MrzDataGetPrimaryName(h), T.MrzDataGetSecondaryName(h), T.MrzDataGetDocNumber(h), T.MrzDataGetDocNumberCheck(h)));
            Assert.Equal(("74", "08", "12", 'F', "12", "04", "15"), (T.MrzDataGetBirthYear(h), T.MrzDataGetBirthMonth(h), T.MrzDataGetBirthDay(h),
                T.MrzDataGetSex(h), T.MrzDataGetExpiryYear(h), T.MrzDataGetExpiryMonth(h), T.MrzDataGetExpiryDay(h)));
            Assert.Equal(("ZE184226B", '1', '0'), (T.MrzDataGetOptionalDataLine1(h), T.MrzDataGetOptionalCheck(h), T.MrzDataGetCompositeCheck(h)));
            Assert.True(T.MrzDataIsValidChecksums(h));
            // The sample's expiry fields lie in the past, so the day count is negative.
            Assert.True(T.MrzDataCalculateDaysTillExpiry(h, T.Now()) < 0);
            T.DeleteMrzData(h);

            // The first 45 characters are the first line and its '\n'. The 21 characters added
            // next (document number and check digit, nationality, birth date and check digit, sex)
            // put the new yyMMdd expiry where the sample's is.
            h = T.NewMrzData(Td3.Substring(0, 45) + "L898902C36UTO7408122F" + DateTime.Now.AddDays(40).ToString("yyMMdd") + "9ZE184226B<<<<<10");
            Assert.Equal(40, T.MrzDataCalculateDaysTillExpiry(h, T.Now()));
            // Forty days count as one whole month.
            Assert.Equal(1, T.MrzDataCalculateMonthsTillExpiry(h, T.Now()));
            T.DeleteMrzData(h);
        }

        [Theory]
        [InlineData(Td1, 1, "D23145890", true)]
        [InlineData(Td2, 2, "D23145890", true)]
        [InlineData(Td3, 3, "L898902C3", true)]
        [InlineData("I<UTOD231458907<<<<<<<<<<<<<<<\n7408122F1204159UTO<<<<<<<<<<<7\nERIKSSON<<ANNA<MARIA<<<<<<<<<<", 1, "D23145890", false)] // composite
        [InlineData("P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<\nL898902C37UTO7408122F1204159ZE184226B<<<<<10", 3, "L898902C3", false)] // document number
        [InlineData("P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<\nL898902C36UTO7408122F1204159ZE184226B<<<<<20", 3, "L898902C3", false)] // personal number
        [InlineData("V<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<\nL8988901C4XXX4009078F96121096ZE184226B<<<<<<", 4, "L8988901C", true)]
        public void MrzLayoutsAreToldApartAndWrongCheckDigitsReported(string mrz, int layout, string number, bool valid)
        {
            // Every row is also compared with the TD1 sample. Equality follows the document
            // number, so even the TD1 row with a wrong composite digit equals it.
            uint h = T.NewMrzData(mrz), td1 = T.NewMrzData(Td1);
            // The row's layout value indexes this array; index 0, MRZ_UNKNOWN, is used by no row.
            int[] layouts = { T.MRZ_UNKNOWN, T.MRZ_ICAO_TD1, T.MRZ_ICAO_TD2, T.MRZ_ICAO_PASSPORT, T.MRZ_ICAO_VISA };
            Assert.Equal(layouts[layout], T.MrzDataGetLayout(h));
            Assert.Equal(number, T.MrzDataGetDocNumber(h));
            Assert.Equal(valid, T.MrzDataIsValidChecksums(h));
            Assert.Equal(number == "D23145890", T.MrzDataIsEqual(h, td1));
            T.DeleteMrzData(h);
            T.DeleteMrzData(td1);
        }

        [Fact]
        public void BoardingPassWithTwoLegs()
        {
            DateTime flight = DateTime.Now.AddDays(5);
            // "M2" declares two legs; the second leg's text begins at DEF456.
            string bcbp = "M2DESMARAIS/LUC       EABC123 YULFRAAC 0834 " + flight.DayOfYear.ToString("000") + "J001A0025 14A>6180WW6325BAC 0014123456002"
                + "29014123456789000AC AC 1234567890123   Y20KXYZ" + "DEF456 FRAGVALX 0357 327Y012C0030 12B29724987654321000LX                    N1PC^104ABCD";
            byte[] data = B(bcbp);
            Assert.True(T.IsBcbpBarcode(data, data.Length));
            Assert.Equal(2, T.GetBcbpNumberOfSegments(data, data.Length));

            uint first = T.NewBcbpSegment(data, data.Length, 0), second = T.NewBcbpSegment(data, data.Length, 1);
            Assert.Equal(('M', '2', "DESMARAIS/LUC", 'E', "ABC123", "YUL", "FRA", "AC", "0834"), (T.BcbpSegmentGetFormatCode(first),
                T.BcbpSegmentGetNumberOfLegsEncoded(first), T.BcbpSegmentGetPassengerName(first), T.BcbpSegmentGetElectronicTicketIndicator(first),
                T.BcbpSegmentGetOperatingCarrierPnrCode(first), T.BcbpSegmentGetFromCityAirportCode(first), T.BcbpSegmentGetToCityAirportCode(first),
                T.BcbpSegmentGetOperatingCarrierDesignator(first), T.BcbpSegmentGetFlightNumber(first)));
            Assert.Equal(('J', "001A", "0025", '6', "6325", "AC", "0014123456002", "1234567890123", "XYZ"), (T.BcbpSegmentGetCompartmentCode(first),
                T.BcbpSegmentGetSeatNumber(first), T.BcbpSegmentGetCheckInSequenceNumber(first), T.BcbpSegmentGetVersionNumber(first),
                T.BcbpSegmentGetDateOfIssueOfBoardingPass(first), T.BcbpSegmentGetAirlineDesingatorOfBoardingPassIssuer(first),
                T.BcbpSegmentGetBaggageTagLicencePlateNumber(first), T.BcbpSegmentGetFrequentFlyerNumber(first), T.BcbpSegmentGetIndividualAirlineUse(first)));
            // The pass holds the flight date only as its three-digit day of the year; the full
            // date is worked out from that day and the current time.
            Assert.Equal(T.SUCCESS, T.BcbpSegmentCalculateDateOfFlight(first, T.Now(), out int y, out int m, out int d));
            Assert.Equal(flight.Date, new DateTime(y, m, d));

            // The second leg returns the same passenger name, and its date of flight comes back as
            // the raw three digits.
            Assert.Equal(("DESMARAIS/LUC", "DEF456", "FRA", "GVA", "LX", "0357", "327", "012C", "724", 'N'), (T.BcbpSegmentGetPassengerName(second),
                T.BcbpSegmentGetOperatingCarrierPnrCode(second), T.BcbpSegmentGetFromCityAirportCode(second), T.BcbpSegmentGetToCityAirportCode(second),
                T.BcbpSegmentGetOperatingCarrierDesignator(second), T.BcbpSegmentGetFlightNumber(second), T.BcbpSegmentGetDateOfFlight(second),
                T.BcbpSegmentGetSeatNumber(second), T.BcbpSegmentGetAirlineNumericCode(second), T.BcbpSegmentGetIdAdIndicator(second)));
            // Index 2 is past the two legs, so 0 comes back instead of a handle.
            Assert.Equal(0u, T.NewBcbpSegment(data, data.Length, 2));

            // Only the name is changed, so the match is decided by the name: DESMARAIS/LUC matches
            // the DESMARAIS<<LUC MRZ and not the original.
            uint luc = T.NewMrzData(Td3.Replace("ERIKSSON<<ANNA<MARIA", "DESMARAIS<<LUC<<<<<<")), anna = T.NewMrzData(Td3);
            Assert.True(T.IsBcbpMatchingMrz(first, luc));
            Assert.False(T.IsBcbpMatchingMrz(first, anna));
            foreach (uint h in new[] { first, second }) T.DeleteBcbpSegment(h);
            foreach (uint h in new[] { luc, anna }) T.DeleteMrzData(h);

            // Cut to its first 100 characters, the text is no longer recognised as a boarding
            // pass.
            byte[] cut = B(bcbp.Substring(0, 100));
            Assert.False(T.IsBcbpBarcode(cut, cut.Length));
        }

        [Theory]
        [InlineData(2)]
        [InlineData(-2)]
        public void BankCardTrackExpiredOrValid(int months)
        {
            DateTime expiry = DateTime.Now.AddMonths(months);
            // Track 1 (%B…?) and track 2 (;…?) both carry the expiry as the yyMM of a date the
            // given number of months ahead or behind.
            byte[] track = B($"%B4111111111111111^ERIKSSON/ANNA^{expiry:yyMM}1010000000000000?;4111111111111111={expiry:yyMM}10100000000?");
            uint card = T.NewBankCard(track, track.Length), anna = T.NewMrzData(Td3), luc = T.NewMrzData(Td3.Replace("ERIKSSON<<ANNA", "DESMARAIS<<LUC"));
            // The bank identification code is the first 6 digits of the 16-digit PAN, and the
            // account number is the next 9, which leaves out the last digit.
            Assert.Equal((T.MSR_CREDIT_CARD, T.ISSUER_VISA, "4111111111111111", "ERIKSSON/ANNA", "411111", "111111111"), (T.BankCardGetType(card),
                T.BankCardGetNameOfIssuer(card), T.BankCardGetPan(card), T.BankCardGetNameOfHolder(card), T.BankCardGetBankIdentificationCode(card),
                T.BankCardGetAccountNumber(card)));
            Assert.Equal((expiry.ToString("yy"), expiry.ToString("MM")), (T.BankCardGetExpiryYear(card), T.BankCardGetExpiryMonth(card)));
            // Counts up to the last day of the expiry month: the month's first day, plus one
            // month, minus one day, minus today. +2 months gives a positive count and -2 a
            // negative one.
            int lastDay = (new DateTime(expiry.Year, expiry.Month, 1).AddMonths(1).AddDays(-1) - DateTime.Today).Days;
            Assert.Equal(lastDay, T.BankCardCalculateDaysTillExpiry(card, T.Now()));
            Assert.Equal(months > 0, lastDay >= 0);
            // Matching goes by holder name: ERIKSSON/ANNA matches the ERIKSSON<<ANNA MRZ, and the
            // DESMARAIS<<LUC one fails.
            Assert.Equal(T.SUCCESS, T.IsBankCardMatchingMrz(card, anna));
            Assert.Equal(T.FAILED, T.IsBankCardMatchingMrz(card, luc));
            T.DeleteBankCard(card);
            T.DeleteMrzData(anna);
            T.DeleteMrzData(luc);
        }

        [Theory]
        [InlineData(";5555555555554444=30121010000000000000?", "MasterCard", 2)]
        [InlineData(";378282246310005=30121010000000000000?", "American Express", 2)]
        [InlineData(";6759649826438453=30121010000000000000?", "Other", 1)]
        [InlineData(";4111111111111112=30121010000000000000?", "Invalid", 0)]
        public void CardIssuerAndTypeFollowTheNumber(string track, string issuer, int type)
        {
            // Each track is given alone. The type returns as a short: 2 for the two named issuers,
            // 1 for Other and 0 for Invalid, whose number differs from the Visa PAN above only in
            // its last digit.
            uint card = T.NewBankCard(B(track), track.Length);
            Assert.Equal((issuer, (short)type), (T.BankCardGetNameOfIssuer(card), T.BankCardGetType(card)));
            T.DeleteBankCard(card);
        }

        [Fact]
        public void BarcodeTypeFromSymbologyIdentifier()
        {
            // The "]" prefix decides the type: "]Q1" gives QR, "]L0" gives PDF, and data without
            // the prefix is invalid.
            Assert.Equal(T.BCR_TYPE_AEM_QR, T.GetBarcodeType(B("]Q1M1X"), 6));
            Assert.Equal(T.BCR_TYPE_AEM_PDF, T.GetBarcodeType(B("]L0M1X"), 6));
            Assert.Equal(T.BCR_TYPE_INVALID, T.GetBarcodeType(B("M1X"), 3));
        }

        [Fact]
        public void CodesToNames()
        {
            // Airlines are found by two- or three-letter code, and places by three- or four-letter
            // code, including the city code LON. A code of the wrong kind, or an unknown one,
            // gives UNKNOWN_STRING.
            Assert.Equal(("Lufthansa", "Lufthansa", "Frankfurt am Main", "Frankfurt am Main", "London"), (T.AirlineIataCodeToName("LH"),
                T.AirlineIataCodeToName("DLH"), T.AirportIataCodeToName("FRA"), T.AirportIataCodeToName("EDDF"), T.AirportIataCodeToName("LON")));
            Assert.Equal((T.UNKNOWN_STRING, T.UNKNOWN_STRING), (T.AirlineIataCodeToName("FRA"), T.AirportIataCodeToName("QQQ")));
        }
    }
}
