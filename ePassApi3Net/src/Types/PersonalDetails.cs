/*
 * Carries personal and document fields read from a chip. Only the constructor sets them, and the
 * getters return them unchanged. Other names are held as a string array and proof of citizenship
 * as raw bytes. Both arrays are returned by reference, so changes a caller makes to them show up
 * in later reads.
 */
namespace Calrefen.EPass.Types
{
    public class PersonalDetails
    {
        private string fullName;

        private string[] otherNames;

        private string personalNumber;

        private string dateOfBirth;

        private string placeOfBirth;

        private string permanentAddress;

        private string telephoneNumber;

        private string profession;

        private string title;

        private string personalSummary;

        private string docNumber;

        private string tdNumbers;

        private byte[] proofOfCitizenship;

        private string custodyInfo;

        /// <summary>
        /// The parameter order differs from the field order: custody info comes before the TD
        /// numbers, and proof of citizenship is last. Since most parameters are strings, swapped
        /// arguments compile without error, so callers must keep to this order.
        /// </summary>
        internal PersonalDetails(string _fullName, string[] _otherNames, string _personalNumber, string _dateOfBirth, string _placeOfBirth, string _permanentAddress, string _telephoneNumber, string _profession, string _title, string _personalSummary, string _docNumber, string _custodyInfo, string _tdNumbers, byte[] _proofOfCitizenship)
        {
            this.fullName = _fullName;
            this.otherNames = _otherNames;
            this.personalNumber = _personalNumber;
            this.dateOfBirth = _dateOfBirth;
            this.placeOfBirth = _placeOfBirth;
            this.permanentAddress = _permanentAddress;
            this.telephoneNumber = _telephoneNumber;
            this.profession = _profession;
            this.title = _title;
            this.personalSummary = _personalSummary;
            this.docNumber = _docNumber;
            this.custodyInfo = _custodyInfo;
            this.tdNumbers = _tdNumbers;
            this.proofOfCitizenship = _proofOfCitizenship;
        }

        public string FullName
        {
            get { return fullName; }
        }

        /// <summary>
        /// The array is passed on as given; it may be null or empty, and no copy is made.
        /// </summary>
        public string[] OtherNames
        {
            get { return otherNames; }
        }

        public string PersonalNumber
        {
            get { return personalNumber; }
        }

        /// <summary>
        /// The date of birth stays the string given to the constructor, with no parsing or checking
        /// here.
        /// </summary>
        public string DateOfBirth
        {
            get { return dateOfBirth; }
        }

        public string PlaceOfBirth
        {
            get { return placeOfBirth; }
        }

        public string PermanentAddress
        {
            get { return permanentAddress; }
        }

        public string TelephoneNumber
        {
            get { return telephoneNumber; }
        }

        public string Profession
        {
            get { return profession; }
        }

        public string Title
        {
            get { return title; }
        }

        public string PersonalSummary
        {
            get { return personalSummary; }
        }

        public string DocNumber
        {
            get { return docNumber; }
        }

        public string CustodyInfo
        {
            get { return custodyInfo; }
        }

        public string TDNumbers
        {
            get { return tdNumbers; }
        }

        /// <summary>
        /// Returns the same byte array the constructor received.
        /// </summary>
        public byte[] ProofOfCitizenship
        {
            get { return proofOfCitizenship; }
        }
    }
}
