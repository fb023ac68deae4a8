/*
 * Maps fixed section names of a read document onto typed wrapper objects. Each getter asks
 * GetPropertyInfo, inherited from ProcessorBase, for one literal name and hands the non-null
 * result to that section's wrapper constructor, so the lookup and the document state live in the
 * base, and this class adds only the name-to-type mapping. No getter caches or changes anything,
 * so getters can be called in any order and as often as needed.
 */
using Calrefen.EPass.Types;

namespace Calrefen.ePass
{
    /// <summary>
    /// Every section getter returns null when the read document has no property of that name, so
    /// callers must check before use.
    /// </summary>
    public sealed class Processor : ProcessorBase
    {
        /// <summary>
        /// The identifier defaults to "Any" and is passed to the base with no processor options.
        /// </summary>
        public Processor(string identifier = IDENTIFIER_ANY) :
            base(identifier, ProcessorOptionType.None) { }

        /// <summary>
        /// A new wrapper is built on each access, so repeated reads give separate objects over the
        /// same property.
        /// </summary>
        public SessionInfo Session
        {
            get
            {
                // The literal string is the only link between this getter and the document's
                // section, so it must match the base's property name exactly, letter case
                // included.
                var prop = GetPropertyInfo("Session");
                // The null test comes before construction, so a wrapper constructor is never
                // called with a null property.
                return prop == null ? null : new SessionInfo(prop);
            }
        }

        public ChipInfo ChipInfo
        {
            get
            {
                var prop = GetPropertyInfo("ChipInfo");
                // The property shares its name with its type; in the expression new
                // ChipInfo(prop), C# resolves ChipInfo to the type, not to this property, so no
                // recursion occurs.
                return prop == null ? null : new ChipInfo(prop);
            }
        }

        public CommonData CommonData
        {
            get
            {
                var prop = GetPropertyInfo("CommonData");
                return prop == null ? null : new CommonData(prop);
            }
        }

        public DocumentSecurity DocumentSecurity
        {
            get
            {
                var prop = GetPropertyInfo("DocumentSecurity");
                return prop == null ? null : new DocumentSecurity(prop);
            }
        }

        public EFInfo EF
        {
            get
            {
                // The looked-up name is "EF", not the type name EFInfo, so renaming the type does
                // not affect which section is read.
                var prop = GetPropertyInfo("EF");
                return prop == null ? null : new EFInfo(prop);
            }
        }

        public MRZData MRZData
        {
            get
            {
                var prop = GetPropertyInfo("MRZData");
                return prop == null ? null : new MRZData(prop);
            }
        }

        public BiometricFace BiometricFace
        {
            get
            {
                // Only the face section gets a dedicated wrapper type, BiometricFace, rather than
                // the shared list wrapper.
                var prop = GetPropertyInfo("BiometricFace");
                return prop == null ? null : new BiometricFace(prop);
            }
        }

        /// <summary>
        /// Finger, iris and other biometrics share the BiometricList wrapper; only the face has its
        /// own type.
        /// </summary>
        public BiometricList BiometricFinger
        {
            get
            {
                var prop = GetPropertyInfo("BiometricFinger");
                return prop == null ? null : new BiometricList(prop);
            }
        }

        public BiometricList BiometricIris
        {
            get
            {
                // Same wrapper type as BiometricFinger; only the name string decides which section
                // the list reads.
                var prop = GetPropertyInfo("BiometricIris");
                return prop == null ? null : new BiometricList(prop);
            }
        }

        public BiometricList BiometricOther
        {
            get
            {
                var prop = GetPropertyInfo("BiometricOther");
                return prop == null ? null : new BiometricList(prop);
            }
        }

        public ImageInfo PortraitImage
        {
            get
            {
                // PortraitImage and SignatureImage both build ImageInfo, distinguished solely by
                // the name passed here.
                var prop = GetPropertyInfo("PortraitImage");
                return prop == null ? null : new ImageInfo(prop);
            }
        }

        public ImageInfo SignatureImage
        {
            get
            {
                var prop = GetPropertyInfo("SignatureImage");
                return prop == null ? null : new ImageInfo(prop);
            }
        }

        public PersonalDetails PersonalDetails
        {
            get
            {
                var prop = GetPropertyInfo("PersonalDetails");
                return prop == null ? null : new PersonalDetails(prop);
            }
        }

        public DocumentDetails DocumentDetails
        {
            get
            {
                // PersonalDetails and DocumentDetails are separate properties, each with its own
                // wrapper type.
                var prop = GetPropertyInfo("DocumentDetails");
                return prop == null ? null : new DocumentDetails(prop);
            }
        }            

        public DLData DLData
        {
            get
            {
                var prop = GetPropertyInfo("DLData");
                return prop == null ? null : new DLData(prop);
            }
        }

        public EUDLTextElements EUDLTextElements
        {
            get
            {
                // As with ChipInfo, the property and its type share the name EUDLTextElements, and
                // the new expression resolves to the type.
                var prop = GetPropertyInfo("EUDLTextElements");
                return prop == null ? null : new EUDLTextElements(prop);
            }
        }

        public LicenseHolderInformation LicenseHolderInformation
        {
            get
            {
                var prop = GetPropertyInfo("LicenseHolderInformation");
                return prop == null ? null : new LicenseHolderInformation(prop);
            }
        }

        public IssuingAuthorityDetails IssuingAuthorityDetails
        {
            get
            {
                // A document without this section yields null here even when other sections are
                // present, so each section must be checked on its own.
                var prop = GetPropertyInfo("IssuingAuthorityDetails");
                return prop == null ? null : new IssuingAuthorityDetails(prop);
            }
        }            

        /// <summary>
        /// Sections that apply to one country or one document type are null for documents that lack
        /// them.
        /// </summary>
        public OtherDetailsNLD OtherDetailsNLD
        {
            get
            {
                var prop = GetPropertyInfo("OtherDetailsNLD");
                return prop == null ? null : new OtherDetailsNLD(prop);
            }
        }

        public OtherDetailsDZA OtherDetailsDZA
        {
            get
            {
                // Same pattern as OtherDetailsNLD, under its own name and wrapper type.
                var prop = GetPropertyInfo("OtherDetailsDZA");
                return prop == null ? null : new OtherDetailsDZA(prop);
            }
        }

        /// <summary>
        /// Validation results are a property of their own, read the same way as the data sections.
        /// </summary>
        public ValidationInfo Validations
        {
            get
            {
                // The looked-up name "Validations" differs from the wrapper type ValidationInfo,
                // so the string, not the type name, decides which section is read.
                var prop = GetPropertyInfo("Validations");
                return prop == null ? null : new ValidationInfo(prop);
            }
        }

        public BEID BEID
        {
            get
            {
                // As with ChipInfo, new BEID(prop) resolves to the type BEID, not to this property
                // of the same name.
                var prop = GetPropertyInfo("BEID");
                return prop == null ? null : new BEID(prop);
            }
        }
    }
}
