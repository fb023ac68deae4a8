using System;

using Calrefen.EPass.Types;

namespace Calrefen.EPass.Certificates {
  /// <summary>
  /// Base class for all certificates.
  /// </summary>
  public abstract class Certificate {
    byte[] rawData;
    /// <summary>
    /// Native handle. It stays IntPtr.Zero for certificates built from raw data until Reference is
    /// assigned.
    /// </summary>
    internal IntPtr reference;
    CertificateType type;
    /// <summary>
    /// Cache that derived classes fill on the first read of CertificateInformation.
    /// </summary>
    protected CertificateInformation information;

    /// <summary>
    /// This constructor takes only a handle, so RawData stays null.
    /// </summary>
    internal Certificate(CertificateType type, IntPtr reference) {
      this.type = type;
      this.reference = reference;
    }

    internal Certificate(CertificateType type, IntPtr reference, byte[] rawData) {
      this.type = type;
      this.reference = reference;
      this.rawData = rawData;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Certificate"/> class using given raw data.
    /// </summary>
    /// <param name="rawData">The raw certificate data.</param>
    /// <param name="type">The certificate type.</param>
    public Certificate(byte[] rawData, CertificateType type) {
      // No native handle is created here, so reference stays IntPtr.Zero.
      this.rawData = rawData;
      this.type = type;
    }

    /// <summary>
    /// Retrieves all child certificates.
    /// </summary>
    /// <returns>Array of child certificates or null if there are no child certificates.</returns>
    public abstract Certificate[] GetChildCertificates();

    /// <summary>
    /// Raw data of this certificate.
    /// </summary>
    public byte[] RawData {
      get {
        return this.rawData;
      }
    }

    /// <summary>
    /// Gets the current <see cref="Calrefen.EPass.Types.CertificateType"/> of this certificate.
    /// </summary>
    public CertificateType CertificateType {
      get {
        return this.type;
      }
    }

    /// <summary>
    /// Gets detailed certificate information.
    /// </summary>
    public abstract CertificateInformation CertificateInformation {
      get;
    }

    internal IntPtr Reference {
      get {
        return this.reference;
      }
      set {
        this.reference = value;
      }
    }

    /// <summary>
    /// Gets the private key which corresponds to the certificate.
    /// <remarks>
    /// This method is only supported by the D-Flash 1/D-Fill version.
    /// </remarks>
    /// </summary>
    public byte[] GetPrivateKey() {
      // Every call asks the native library again; the key is not cached.
      return EPassFunctions.Instance.GetPrivateKey(this);
    }
  }

  /// <summary>
  /// Base class of certificate information classes.
  /// </summary>
  public abstract class CertificateInformation {
    ///<summary>
    /// Returns a string that represents the current object.
    ///</summary>
    ///
    ///<returns>
    /// A string that represents the current object.
    ///</returns>
    ///<filterpriority>2</filterpriority>
    public abstract override string ToString();
  }
}
