using System;

namespace Calrefen.ePass
{
    class IndexedInfo : ItemInfo
    {
        /// <summary>
        /// Index records where this item came in the read order of its sender.
        /// </summary>
        internal IndexedInfo(IntPtr handle, ItemType type, int index)
            : base(handle, type)
        {
            Index = index;
        }

        /// <summary>
        /// Returns the read order of this info in relation to other infos of this sender.
        /// </summary>
        public int Index { get; private set; }
    }
}
