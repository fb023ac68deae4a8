/*
 * Carries the visual personalization data of a document as read-only values set once by an
 * internal constructor. The getters hand back the stored references, so the name array and both
 * image arrays are shared with the caller rather than copied.
 */
namespace Calrefen.EPass.Types {
  /// <summary>
  /// Represents detailed visual personalization information for M+1 (E-)ID's.
  /// </summary>
  public class DocumentDetails {
    string issuingAuthority;
    string dateOfIssue;
    string[] otherPeopleNames;
    string endorsements;
    string taxExitRequirements;
    byte[] frontImage;
    byte[] rearImage;
    string personalizationTime;
    string serialNumberOfPersonalizationSystem;

    /// <summary>
    /// Each underscore-prefixed argument is stored unchanged in the field of the same name. Nothing
    /// is checked, so any of them may be null.
    /// </summary>
    internal DocumentDetails(string _issuingAuthority, string _dateOfIssue, string[] _otherPeopleNames, string _endorsements, string _taxExitRequirements, byte[] _frontImage, byte[] _rearImage, string _personalizationTime, string _serialNumberOfPersonalizationSystem) {
      this.issuingAuthority = _issuingAuthority;
      this.dateOfIssue = _dateOfIssue;
      this.otherPeopleNames = _otherPeopleNames;
      this.endorsements = _endorsements;
      this.taxExitRequirements = _taxExitRequirements;
      this.frontImage = _frontImage;
      this.rearImage = _rearImage;
      this.personalizationTime = _personalizationTime;
      this.serialNumberOfPersonalizationSystem = _serialNumberOfPersonalizationSystem;
    }

    public string IssuingAuthority {
      get { return issuingAuthority; }
    }

    public string DateOfIssue {
      get { return dateOfIssue; }
    }

    public string Endorsements {
      get { return endorsements; }
    }

    public string TaxExitRequirements {
      get { return taxExitRequirements; }
    }

    public string PersonalizationTime {
      get { return personalizationTime; }
    }

    public string SerialNumberOfPersonalizationSystem {
      get { return serialNumberOfPersonalizationSystem; }
    }

    public string[] OtherPeopleNames {
      get { return otherPeopleNames; }
    }

    /// <summary>
    /// The front and rear images are raw bytes with no format attached, unlike BiometricImage,
    /// which carries an ImageFormat.
    /// </summary>
    public byte[] FrontImage {
      get { return frontImage; }
    }
    public byte[] RearImage {
      get { return rearImage; }
    }
  }
}
