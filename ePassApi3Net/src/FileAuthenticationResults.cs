/*
 * Holds the six outcomes of checking one file's signature chain as a read-only snapshot: the four
 * AuthenticationResult values cover the document signer's trust status, the signer certificate's
 * signature, the file signature and its message digest, and the two CertificateValidity values
 * cover the document signer and country signer certificates. Only code in this assembly can create
 * it, because the constructor is internal. The values are fixed at construction, and callers read
 * them one by one through the getters or combine them with AllValid.
 */
using Calrefen.EPass.Types;

namespace Calrefen.EPass
{
	public class FileAuthenticationResults
	{
		private Calrefen.EPass.Types.AuthenticationResult documentSignerTrustStatus;
		private Calrefen.EPass.Types.AuthenticationResult documentSignerCertificateSignatureCheck;
		private Calrefen.EPass.Types.AuthenticationResult fileSignatureCheck;
		private Calrefen.EPass.Types.AuthenticationResult fileMessageDigestCheck;
		private Calrefen.EPass.Types.CertificateValidity documentSignerCertificateValidity;
		private Calrefen.EPass.Types.CertificateValidity countrySignerCertificateValidity;

		/// <summary>
		/// The parameter order matches the six out values, from trust status to country signer
		/// validity, that the native file-signature-check imports return.
		/// </summary>
		internal FileAuthenticationResults(Calrefen.EPass.Types.AuthenticationResult documentSignerTrustStatus,
                                  Calrefen.EPass.Types.AuthenticationResult documentSignerCertificateSignatureCheck,
		                          Calrefen.EPass.Types.AuthenticationResult fileSignatureCheck,
                                  Calrefen.EPass.Types.AuthenticationResult fileMessageDigestCheck,
		                          Calrefen.EPass.Types.CertificateValidity documentSignerCertificateValidity,
                                  Calrefen.EPass.Types.CertificateValidity countrySignerCertificateValidity)
		{
			this.documentSignerTrustStatus = documentSignerTrustStatus;
			this.documentSignerCertificateSignatureCheck = documentSignerCertificateSignatureCheck;
			this.fileSignatureCheck = fileSignatureCheck;
			this.fileMessageDigestCheck = fileMessageDigestCheck;
			this.documentSignerCertificateValidity = documentSignerCertificateValidity;
			this.countrySignerCertificateValidity = countrySignerCertificateValidity;
		}

		#region Public Methods

		/// <summary>
		/// True only when all six values are Valid; any other value in any single field makes the
		/// whole result false. The order of the checks does not change the outcome.
		/// </summary>
		public bool AllValid()
		{
			// Each check returns at the first field that is not Valid, so a result such as an
			// invalid trust status with every other field Valid still gives false.
			if (documentSignerTrustStatus != AuthenticationResult.Valid)
				return false;
			if (documentSignerCertificateSignatureCheck != AuthenticationResult.Valid)
				return false;
			if (fileSignatureCheck != AuthenticationResult.Valid)
				return false;
			if (fileMessageDigestCheck != AuthenticationResult.Valid)
				return false;
			if (documentSignerCertificateValidity != CertificateValidity.Valid)
				return false;
			if (countrySignerCertificateValidity != CertificateValidity.Valid)
				return false;
			return true;
		}
		
        /// <summary>
        /// The getters return the stored values unchanged, and no setter exists, so the snapshot
        /// cannot change after construction.
        /// </summary>
        public Calrefen.EPass.Types.AuthenticationResult DocumentSignerTrustStatus { get { return documentSignerTrustStatus; } }
    
	    public Calrefen.EPass.Types.AuthenticationResult DocumenttSignerCertificateSignatureCheck { get { return documentSignerCertificateSignatureCheck; } }

	    public Calrefen.EPass.Types.AuthenticationResult FileSignatureCheck { get { return fileSignatureCheck; } }

	    public Calrefen.EPass.Types.AuthenticationResult FileMessageDigestCheck { get { return fileMessageDigestCheck; } }

	    public Calrefen.EPass.Types.CertificateValidity DocumentSignerCertificateValidity { get { return documentSignerCertificateValidity; } }
    
	    public Calrefen.EPass.Types.CertificateValidity CountrySignerCertificateValidity { get { return countrySignerCertificateValidity; } }
        #endregion
	}
	
}
