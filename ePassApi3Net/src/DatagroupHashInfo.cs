/*
 * Describes one datagroup's hash check, read from a list element: the datagroup number, both hash
 * blobs, and a match verdict decoded from an integer.
 */
namespace Calrefen.ePass
{
    public class DatagroupHashInfo : MapObject
    {
        internal DatagroupHashInfo(IndexedInfo info) : base(info) { }

        /// <summary>
        /// 1 maps to Match and 0 to NoMatch; anything else, including the -1 that Match uses when
        /// the key is absent, maps to Unknown.
        /// </summary>
        private DatagroupHashMatchType _to_DatagroupHashMatchType(int result)
        {
            if (result == 1)
                return DatagroupHashMatchType.Match;
            else if (result == 0)
                return DatagroupHashMatchType.NoMatch;

            return DatagroupHashMatchType.Unknown;
        }

        public int? Datagroup { get { return GetInt("Datagroup"); } }
        public byte[] HashComputed { get { return GetBlob("HashComputed"); } }
        public byte[] HashStored { get { return GetBlob("HashStored"); } }
        public DatagroupHashMatchType Match { get { return _to_DatagroupHashMatchType(GetInt("Match", -1)); } }
    }
}
