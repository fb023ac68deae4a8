/*
 * Holds the parsed fields of one CV certificate as read-only values set through an internal
 * constructor. CvCertificate asks EPassFunctions for this object the first time its
 * CertificateInformation property is read and keeps it in its information field. Dates, references
 * and the hash algorithm stay as the strings supplied, and nothing here parses or validates them.
 */
using Calrefen.EPass.Types;

namespace Calrefen.EPass.Certificates {
  /// <summary>
  /// Precise information about a CV certificate.
  /// </summary>
  /// <remarks>
  /// This class does only exist once for each CV certificate and is used as the informative part of a CV certificate.
  /// </remarks>
  public class CvCertificateInformation : CertificateInformation {
    string authorityReference;
    string holderReference;
    string countryCode;
    string effectiveDate;
    string expirationDate;
    string hashAlgorithm;
    TerminalType terminalType;
    CertificateHolderRole holderRole;
    int keyLength;

    /// <summary>
    /// Arguments are positional, and the hash algorithm and key length come after the terminal type
    /// and holder role rather than in field order, so a caller must follow this sequence. No
    /// argument is checked, so null strings are kept as null.
    /// </summary>
    internal CvCertificateInformation(string authorityReference, string holderReference, string countryCode, string effectiveDate, string expirationDate, TerminalType terminalType, CertificateHolderRole holderRole, string hashAlgorithm, int keyLength) {
      this.authorityReference = authorityReference;
      this.holderReference = holderReference;
      this.countryCode = countryCode;
      this.effectiveDate = effectiveDate;
      this.expirationDate = expirationDate;
      this.terminalType = terminalType;
      this.holderRole = holderRole;
      this.hashAlgorithm = hashAlgorithm;
      this.keyLength = keyLength;
    }

    public string AuthorityReference {
      get {
        return authorityReference;
      }
    }

    public string HolderReference {
      get {
        return holderReference;
      }
    }

    public string CountryCode {
      get {
        return countryCode;
      }
    }

    public string EffectiveDate {
      get {
        return effectiveDate;
      }
    }

    public string ExpirationDate {
      get {
        return expirationDate;
      }
    }

    public TerminalType TerminalType {
      get {
        return terminalType;
      }
    }

    public CertificateHolderRole HolderRole {
      get {
        return holderRole;
      }
    }

    public string HashAlgorithm {
      get {
        return hashAlgorithm;
      }
    }

    public int KeyLength {
      get {
        return keyLength;
      }
    }

    /// <summary>
    /// Joins every field into one line, in an order that differs from the constructor's. A null
    /// string field shows as nothing between its labels, and the enum fields print through their
    /// own ToString.
    /// </summary>
    public override string ToString() {
      return "AuthorityReference: " + authorityReference + " /HolderReference: " + holderReference + " /CountryCode: " + countryCode + " /EffectiveDate: " + effectiveDate + " /ExpirationDate: " + expirationDate + " /TerminalType: " + terminalType + " /KeyLength: " + keyLength + " /HashAlgorithm: " + hashAlgorithm + " /HolderRole: " + holderRole;
    }
  }
}
