/*
 * Adds a property name to ItemInfo's handle and type, used for looking up a named entry in a map.
 */
using System;
using Calrefen.EPass.Types;

namespace Calrefen.ePass
{
    class PropertyInfo : ItemInfo
    {
        internal PropertyInfo(IntPtr handle, ItemType type, string name) : base(handle, type)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
