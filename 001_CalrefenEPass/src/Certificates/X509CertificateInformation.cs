using System;

namespace Calrefen.EPass.Certificates
{
    /// <summary>
    /// Contains information about a (X509) certificate
    /// </summary>
    public class X509CertificateInformation : CertificateInformation
    {
        private String subject;
        private String issuer;
        private String countryCode;

        /// <summary>
        /// Internal, so instances are created only inside this assembly; values are stored as
        /// given, without null or format checks.
        /// </summary>
        internal X509CertificateInformation(String subject, String issuer,String countryCode)
        {
            this.subject = subject;
            this.issuer = issuer;
            this.countryCode = countryCode;
        }
        
        /// <returns> the subject</returns>
        public String Subject
        {
            get { return subject;}
        }
        /// <returns> the issuer </returns>
        public String Issuer
        {
         get { return issuer;}
        }
        /// <returns> the CountryCode </returns>
        public String CountryCode
        {
         get { return countryCode;}
        }

        /// <summary>
        /// Gets as string
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // String concatenation turns a null field into an empty string, so ToString never
            // throws; a null issuer gives "subject: X /Issuer:  /Country code: NL".
            return "subject: " + subject + " /Issuer: " + issuer + " /Country code: " + countryCode;
        }
    }
}
