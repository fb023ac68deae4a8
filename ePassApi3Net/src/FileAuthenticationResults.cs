using Calrefen.EPass.Types;

namespace Calrefen.EPass
{
	/// <summary>
	/// Holds the six outcomes of one document signature check, fixed at construction; only code in
	/// this assembly can create an instance.
	/// </summary>
	public class FileAuthenticationResults
	{
		private Calrefen.EPass.Types.AuthenticationResult documentSignerTrustStatus;
		private Calrefen.EPass.Types.AuthenticationResult documenttSignerCertificateSignatureCheck;
		private Calrefen.EPass.Types.AuthenticationResult fileSignatureCheck;
		private Calrefen.EPass.Types.AuthenticationResult fileMessageDigestCheck;
		private Calrefen.EPass.Types.CertificateValidity documentSignerCertificateValidity;
		private Calrefen.EPass.Types.CertificateValidity countrySignerCertificateValidity;

		internal FileAuthenticationResults(Calrefen.EPass.Types.AuthenticationResult documentSignerTrustStatus,
                                  Calrefen.EPass.Types.AuthenticationResult documenttSignerCertificateSignatureCheck,
		                          Calrefen.EPass.Types.AuthenticationResult fileSignatureCheck,
                                  Calrefen.EPass.Types.AuthenticationResult fileMessageDigestCheck,
		                          Calrefen.EPass.Types.CertificateValidity documentSignerCertificateValidity,
                                  Calrefen.EPass.Types.CertificateValidity countrySignerCertificateValidity)
		{
			this.documentSignerTrustStatus = documentSignerTrustStatus;
			this.documenttSignerCertificateSignatureCheck = documenttSignerCertificateSignatureCheck;
			this.fileSignatureCheck = fileSignatureCheck;
			this.fileMessageDigestCheck = fileMessageDigestCheck;
			this.documentSignerCertificateValidity = documentSignerCertificateValidity;
			this.countrySignerCertificateValidity = countrySignerCertificateValidity;
		}

		#region Public Methods

		/// <summary>
		/// True only when all six values equal 0, which this check treats as passing; any other
		/// value in any single field makes the whole result false. The order of the checks does not
		/// change the outcome.
		/// </summary>
		public bool AllValid()
		{
			if (documentSignerTrustStatus != 0)
				return false;
			if (documenttSignerCertificateSignatureCheck != 0)
				return false;
			if (fileSignatureCheck != 0)
				return false;
			if (fileMessageDigestCheck != 0)
				return false;
			if (documentSignerCertificateValidity != 0)
				return false;
			if (countrySignerCertificateValidity != 0)
				return false;
			return true;
		}
		
        /// <summary>
        /// Each property returns the value given at construction; none can change afterwards.
        /// </summary>
        public Calrefen.EPass.Types.AuthenticationResult DocumentSignerTrustStatus { get { return documentSignerTrustStatus; } }
    
	    public Calrefen.EPass.Types.AuthenticationResult DocumenttSignerCertificateSignatureCheck { get { return documenttSignerCertificateSignatureCheck; } }

	    public Calrefen.EPass.Types.AuthenticationResult FileSignatureCheck { get { return fileSignatureCheck; } }

	    public Calrefen.EPass.Types.AuthenticationResult FileMessageDigestCheck { get { return fileMessageDigestCheck; } }

	    public Calrefen.EPass.Types.CertificateValidity DocumentSignerCertificateValidity { get { return documentSignerCertificateValidity; } }
    
	    public Calrefen.EPass.Types.CertificateValidity CountrySignerCertificateValidity { get { return countrySignerCertificateValidity; } }
        #endregion
	}
	
}
