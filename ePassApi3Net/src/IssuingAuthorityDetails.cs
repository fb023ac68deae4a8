/*
 * Read-only view of issuing-authority fields in a map entry. The numeric fields come back as int?,
 * and every getter returns null when its key is absent.
 */
namespace Calrefen.ePass
{
    public class IssuingAuthorityDetails : MapObject
    {
        internal IssuingAuthorityDetails(PropertyInfo info) : base(info) { }

        public string AdministativeNumber { get { return GetString("AdministativeNumber"); } }
        public int? DocumentDiscriminator { get { return GetInt("DocumentDiscriminator"); } }
        public int? DataDiscriminator { get { return GetInt("DataDiscriminator"); } }
        public int? IssuerIDNumber { get { return GetInt("IssuerIDNumber"); } }
    }
}
