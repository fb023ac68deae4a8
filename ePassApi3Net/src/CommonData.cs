/*
 * Wraps a map entry holding the LDS and Unicode versions plus the datagroup count and list; each
 * getter returns null when its key is absent.
 */
namespace Calrefen.ePass
{
    public class CommonData : MapObject
    {
        internal CommonData(PropertyInfo info) : base(info) { }

        public string LDSVersion { get { return GetString("LDSVersion"); } }
        public string UnicodeVersion { get { return GetString("UnicodeVersion"); } }
        public int? Datagroups { get { return GetInt("Datagroups"); } }
        public string DatagroupList { get { return GetString("DatagroupList"); } }
    }
}
