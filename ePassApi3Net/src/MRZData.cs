/*
 * Exposes machine-readable-zone fields from a map entry; every field is read as a string except
 * IDFormat, and an absent key gives null. Most fields come in groups: the raw value, the checksum
 * as read, a calculated checksum, and for dates extra normalised forms. Comparing the stored and
 * calculated checksums is left to the caller.
 */
namespace Calrefen.ePass
{
    public class MRZData : MapObject
    {
        internal MRZData(PropertyInfo info) : base(info) { }

        /// <summary>
        /// Null when the entry has no IDFormat key.
        /// </summary>
        public int? IDFormat { get { return GetInt("IDFormat"); } }
        /// <summary>
        /// The key is spelled Mrz here, not MRZ.
        /// </summary>
        public string MRZ { get { return GetString("Mrz"); } }
        /// <summary>
        /// Each line is a separate key; a line whose key is absent returns null.
        /// </summary>
        public string MrzLine1 { get { return GetString("MrzLine1"); } }
        public string MrzLine2 { get { return GetString("MrzLine2"); } }
        public string MrzLine3 { get { return GetString("MrzLine3"); } }
        public string MrzComposite { get { return GetString("MrzComposite"); } }
        public string DocumentTypeCode { get { return GetString("DocumentTypeCode"); } }
        public string IssuerCountryCode { get { return GetString("IssuerCountryCode"); } }
        public string DocumentNumber { get { return GetString("DocumentNumber"); } }
        /// <summary>
        /// Each Checksum and ChecksumCalculated pair is read separately; nothing in this class
        /// checks that the two agree.
        /// </summary>
        public string DocumentNumberChecksum { get { return GetString("DocumentNumberChecksum"); } }
        public string DocumentNumberChecksumCalculated { get { return GetString("DocumentNumberChecksumCalculated"); } }
        /// <summary>
        /// The Full variants are distinct keys from DocumentNumber, and both are returned exactly
        /// as stored.
        /// </summary>
        public string FullDocumentNumber { get { return GetString("FullDocumentNumber"); } }
        public string FullDocumentNumberChecksum { get { return GetString("FullDocumentNumberChecksum"); } }
        public string FullDocumentNumberChecksumCalculated { get { return GetString("FullDocumentNumberChecksumCalculated"); } }
        public string DocumentNumberOptional { get { return GetString("DocumentNumberOptional"); } }
        public string DocumentNumberOptionalChecksum { get { return GetString("DocumentNumberOptionalChecksum"); } }
        public string DocumentNumberOptionalChecksumCalculated { get { return GetString("DocumentNumberOptionalChecksumCalculated"); } }
        /// <summary>
        /// BirthDate, BirthDateIso and BirthDateCentury are separate keys, so no date conversion
        /// happens in this class.
        /// </summary>
        public string BirthDate { get { return GetString("BirthDate"); } }
        public string BirthDateIso { get { return GetString("BirthDateIso"); } }
        public string BirthDateCentury { get { return GetString("BirthDateCentury"); } }
        public string BirthDateChecksum { get { return GetString("BirthDateChecksum"); } }
        public string BirthDateChecksumCalculated { get { return GetString("BirthDateChecksumCalculated"); } }
        /// <summary>
        /// The three sex codes are read from three separate keys and returned verbatim.
        /// </summary>
        public string Sex { get { return GetString("Sex"); } }
        public string SexIcao { get { return GetString("SexIcao"); } }
        public string SexIso { get { return GetString("SexIso"); } }
        /// <summary>
        /// Expiry date follows the same pattern as birth date, but has no Century key.
        /// </summary>
        public string ExpiryDate { get { return GetString("ExpiryDate"); } }
        public string ExpiryDateIso { get { return GetString("ExpiryDateIso"); } }
        public string ExpiryDateChecksum { get { return GetString("ExpiryDateChecksum"); } }
        public string ExpiryDateChecksumCalculated { get { return GetString("ExpiryDateChecksumCalculated"); } }
        public string Nationality { get { return GetString("Nationality"); } }
        public string OptionalData { get { return GetString("OptionalData"); } }
        public string OptionalDataChecksum { get { return GetString("OptionalDataChecksum"); } }
        public string OptionalDataChecksumCalculated { get { return GetString("OptionalDataChecksumCalculated"); } }
        public string MrzCompositeChecksum { get { return GetString("MrzCompositeChecksum"); } }
        public string MrzCompositeChecksumCalculated { get { return GetString("MrzCompositeChecksumCalculated"); } }
        /// <summary>
        /// The name fields are separate keys; FullName is not assembled here from PrimaryName and
        /// SecondaryName.
        /// </summary>
        public string FullName { get { return GetString("FullName"); } }
        public string PrimaryName { get { return GetString("PrimaryName"); } }
        public string SecondaryName { get { return GetString("SecondaryName"); } }
        public string FullNameLocal { get { return GetString("FullNameLocal"); } }
        public string Authority { get { return GetString("Authority"); } }
        public string PersonalNumber { get { return GetString("PersonalNumber"); } }
        public string PersonalNumberChecksum { get { return GetString("PersonalNumberChecksum"); } }
        public string PersonalNumberChecksumCalculated { get { return GetString("PersonalNumberChecksumCalculated"); } }
        public string Address { get { return GetString("Address"); } }
        public string Disambiguation { get { return GetString("Disambiguation"); } }
    }
}
