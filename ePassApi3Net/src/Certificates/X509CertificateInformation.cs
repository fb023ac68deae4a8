/*
 * Holds the subject, issuer and country code of an X.509 certificate, set once by the constructor
 * and read through getters only.
 */
namespace Calrefen.EPass.Certificates
{
    public class X509CertificateInformation : CertificateInformation
    {
        private string subject;
        private string issuer;
        private string countryCode;

        internal X509CertificateInformation(string subject, string issuer, string countryCode)
        {
            this.subject = subject;
            this.issuer = issuer;
            this.countryCode = countryCode;
        }

        public string Subject
        {
            get { return this.subject; }
        }

        public string Issuer
        {
            get { return issuer; }
        }

        public string CountryCode
        {
            get { return this.countryCode; }
        }

        public override string ToString()
        {
            // A null field shows as empty text, since string concatenation treats null as empty;
            // for example, a null country code ends the text with "/Country code: ".
            return "subject: " + this.subject + " /Issuer: " + this.issuer + " /Country code: " + this.countryCode;
        }
    }
}
