using System;

using Calrefen.EPass.Types;

namespace Calrefen.EPass.Certificates {
  /// <summary>
  /// Represents a CV certificate.
  /// </summary>
  public class CvCertificate : Certificate {
    internal CvCertificate(IntPtr reference) : base(CertificateType.CV, reference) { }

    internal CvCertificate(IntPtr reference, byte[] rawData) : base(CertificateType.CV, reference, rawData) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="CvCertificate"/> class using given raw data.
    /// </summary>
    /// <param name="rawData">The raw certificate data.</param>
    public CvCertificate(byte[] rawData) : base(rawData, CertificateType.CV) {}

    /// <summary>
    /// Gets detailed certificate information.
    /// </summary>
    public override CertificateInformation CertificateInformation {
      get {
        // Fetched from the native library on the first read, then reused for the lifetime of this
        // certificate.
        if (this.information == null) {
          this.information = EPassFunctions.Instance.GetCertificateInformation(this);
        }
        // The cast throws InvalidCastException if the cached object is not a
        // CvCertificateInformation.
        return (CvCertificateInformation)this.information;
      }
    }

    /// <summary>
    /// A placeholder method for the certificate key to be used D-Fill version 1.0.0 only.
    /// </summary>
    public void SetCertificateKey(byte[] keyData) {
      EPassFunctions.Instance.SetCVCertificateKey(this, keyData);
    }

    /// <summary>
    /// Retrieves all child certificates.
    /// </summary>
    /// <returns>Array of child certificates or null if there are no child certificates.</returns>
    public override Certificate[] GetChildCertificates() {
      // Passing this as the parent lists this certificate's children; a null parent would list the
      // roots.
      int certCount = EPassFunctions.Instance.GetCvCertificateCount(this);
      // No children gives null rather than an empty array, as the base class documents, so callers
      // must check for null.
      if (certCount == 0) {
        return null;
      }

      CvCertificate[] childCertificates = new CvCertificate[certCount];
      for (int i = 0; i < certCount; i++) {
        childCertificates[i] = EPassFunctions.Instance.GetCvCertificate(this, i);
      }
      return childCertificates;
    }
  }
}
