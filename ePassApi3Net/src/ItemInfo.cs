/*
 * Pairs a native handle with its item type; both are fixed at construction.
 */
using System;

namespace Calrefen.ePass
{
    class ItemInfo
    {
        internal ItemInfo(IntPtr handle, ItemType type)
        {
            Handle = handle;
            Type = type;
        }

        public IntPtr Handle { get; private set; }
        public ItemType Type { get; private set; }
    }
}
