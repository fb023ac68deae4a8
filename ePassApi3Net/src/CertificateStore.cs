using Calrefen.EPass.Certificates;

namespace Calrefen.EPass {
  /// <summary>
  /// Helper class to access native certificate store functions.
  /// </summary>
  public class CertificateStore {
    /// <summary>
    /// One shared store object, created on the first read of Instance and returned on every later
    /// read.
    /// </summary>
    static CertificateStore instance;
    public static CertificateStore Instance {
      get {
        if (instance == null) {
          instance = new CertificateStore();
        }
        return instance;
      }
    }

    /// <summary>
    /// Private, so Instance is the only way to get a store.
    /// </summary>
    private CertificateStore() {
    }

    /// <summary>
    /// Saves the certificate database to a file.
    /// Warning: This function is experimental and may be changed. Do not use this in your product.
    /// </summary>
    /// <param name="filename">Name of the database file.</param>
    public void SaveCertificateDatabase(string filename) {
      EPassFunctions.Instance.SaveCertificateDatabase(filename);
    }

    /// <summary>
    /// Loads the certificate database from a file.
    /// Warning: This function is experimental and may be changed. Do not use this in your product.
    /// </summary>
    /// <param name="filename">Name of the database file.</param>
    public void LoadCertificateDatabase(string filename) {
      EPassFunctions.Instance.LoadCertificateDatabase(filename);
    }

    /// <summary>
    /// Adds a certificate to the certificate store.
    /// </summary>
    /// <param name="cert">The certificate that should be added.</param>
    public void AddCertificate(Certificate cert) {
      EPassFunctions.Instance.AddCertificate(cert);
    }

    /// <summary>
    /// Removes a certificate from the certificate store.
    /// </summary>
    /// <param name="cert">The certificate that should be removed.</param>
    public void RemoveCertificate(Certificate cert) {
      EPassFunctions.Instance.RemoveCertificate(cert);
    }

    /// <summary>
    /// Gets all root certificates which are contained within the current certificate store.
    /// </summary>
    /// <returns>An array of root certificates.</returns>
    public Certificate[] GetRootCertificates() {
      // The result lists all CV roots first, then all X509 roots, in the order the native store
      // reports them.
      CvCertificate[] cvCertificates = GetCvRootCertificates();
      X509Certificate[] x509Certificates = GetX509RootCertificates();
      System.Collections.Generic.List<Certificate> certificates = new System.Collections.Generic.List<Certificate>();
      for (int i = 0; i < cvCertificates.Length; i++) {
        certificates.Add(cvCertificates[i]);
      }
      for (int i = 0; i < x509Certificates.Length; i++) {
        certificates.Add(x509Certificates[i]);
      }
      // An empty store gives an empty array, not null.
      return certificates.ToArray();
    }

    /// <summary>
    /// Gets all root CV certificates which are contained within the current certificate store.
    /// </summary>
    /// <returns>An array of root CV certificates.</returns>
    CvCertificate[] GetCvRootCertificates() {
      // A null parent asks for root certificates. CvCertificate.GetChildCertificates passes itself
      // here instead to list its own children.
      int certCount = EPassFunctions.Instance.GetCvCertificateCount(null);
      CvCertificate[] certs = new CvCertificate[certCount];
      // The count is read once before the loop, so indexes run from 0 to count - 1 of the store as
      // it was at that moment.
      for (int i = 0; i < certCount; i++) {
        certs[i] = EPassFunctions.Instance.GetCvCertificate(null, i);
      }
      return certs;
    }

    /// <summary>
    /// Gets all root X509 certificates which are contained within the current certificate store.
    /// </summary>
    /// <returns>An array of root X509 certificates.</returns>
    X509Certificate[] GetX509RootCertificates() {
      // This uses the same null-parent convention as the CV roots. With no X509 roots this returns
      // an empty array, whereas GetChildCertificates returns null.
      int certCount = EPassFunctions.Instance.GetX509CertificateCount(null);
      X509Certificate[] certs = new X509Certificate[certCount];
      for (int i = 0; i < certCount; i++) {
        certs[i] = EPassFunctions.Instance.GetX509Certificate(null, i);
      }
      return certs;
    }

    /// <summary>
    /// Adds a revocation list to the certificate store.
    /// </summary>
    /// <param name="revocationList">The revocation list to be added.</param>
    /// <remarks>
    /// This method does not have an effect on passport terminals.
    /// </remarks>
    public void AddRevocationList(RevocationList revocationList) {
      EPassFunctions.Instance.AddRevocationList(revocationList);
    }

    /// <summary>
    /// Gets all revocation lists which are contained within the current certificate store.
    /// </summary>
    /// <returns>An array of revocation lists.</returns>
    /// <remarks>
    /// This method does not have an effect on passport terminals.
    /// </remarks>
    public RevocationList[] GetAllRevocationLists() {
      return EPassFunctions.Instance.GetAllRevocationLists();
    }

    /// <summary>
    /// Removes a revocation list from the certificate store.
    /// </summary>
    /// <param name="revocationList">The revocation list to be removed.</param>
    /// <remarks>
    /// This method does not have an effect on passport terminals.
    /// </remarks>
    public void RemoveRevocationList(RevocationList revocationList) {
      EPassFunctions.Instance.RemoveRevocationList(revocationList);
    }

    /// <summary>
    /// Adds a master list to the certificate store.
    /// </summary>
    /// <param name="masterList">The master list to be added.</param>
    /// <remarks>
    /// This method does not have an effect on passport terminals.
    /// </remarks>
    public void AddMasterList(MasterList masterList) {
      EPassFunctions.Instance.AddMasterList(masterList);
    }

    /// <summary>
    /// Gets all master lists which are contained within the current certificate store.
    /// </summary>
    /// <returns>An array of master lists.</returns>
    /// <remarks>
    /// This method does not have an effect on passport terminals.
    /// </remarks>
    public MasterList[] GetAllMasterLists() {
      return EPassFunctions.Instance.GetAllMasterLists();
    }

    /// <summary>
    /// Removes a master list from the certificate store.
    /// </summary>
    /// <param name="masterList">The master list to be removed.</param>
    /// <remarks>
    /// This method does not have an effect on passport terminals.
    /// </remarks>
    public void RemoveMasterList(MasterList masterList) {
      EPassFunctions.Instance.RemoveMasterList(masterList);
    }

  }
}
