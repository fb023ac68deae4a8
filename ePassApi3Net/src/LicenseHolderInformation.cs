/*
 * Holds license-holder attributes from a map entry: gender, height and weight as nullable integers
 * with no unit conversion here, and the remaining fields as strings, each null when missing.
 */
namespace Calrefen.ePass
{
    public class LicenseHolderInformation : MapObject
    {
        internal LicenseHolderInformation(PropertyInfo info) : base(info) { }

        public int? Gender { get { return GetInt("Gender"); } }
        public int? Height { get { return GetInt("Height"); } }
        public int? Weight { get { return GetInt("Weight"); } }
        public string EyeColor { get { return GetString("EyeColor"); } }
        public string HairColor { get { return GetString("HairColor"); } }
        public string PlaceOfBirth { get { return GetString("PlaceOfBirth"); } }
        public string PlaceOfResidence { get { return GetString("PlaceOfResidence"); } }
    }
}
