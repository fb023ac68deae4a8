/*
 * Presents a native list as DatagroupHashInfo elements, by index or by lazy enumeration, wrapping
 * each present index through GetIndexedInfo.
 */
using System.Collections.Generic;

namespace Calrefen.ePass
{
    public class DatagroupHashList : ListObject
    {
        internal DatagroupHashList(PropertyInfo info) : base(info) { }

        public DatagroupHashInfo GetHashInfo(int index)
        {
            IndexedInfo info = GetIndexedInfo(index);
            // An index that the native list reports as not found yields null rather than an
            // exception.
            return info == null ? null : new DatagroupHashInfo(info);
        }

        public DatagroupHashInfo this[int index]
        {
            get { return GetHashInfo(index); }
        }

        public IEnumerable<DatagroupHashInfo> HashInfos
        {
            get
            {
                // Lazy: Size and each element are read as the enumeration advances, and indices
                // that come back not found are skipped instead of being yielded as null.
                for (int i = 0; i < Size; ++i)
                {
                    IndexedInfo info = GetIndexedInfo(i);
                    if (info != null)
                        yield return new DatagroupHashInfo(info);
                }
            }
        }
    }
}
