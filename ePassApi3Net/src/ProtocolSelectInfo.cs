using System;
using System.Linq;

namespace Calrefen.ePass
{
    /// <summary>
    /// Information concerning the current protocol selection for custom protocol select handlers.
    /// </summary>
    public class ProtocolSelectInfo : CustomInterfaceInfoBase
    {
        internal ProtocolSelectInfo(IntPtr sender, IntPtr handle)
            : base(sender, handle)
        { }

        public ListObject Protocols { get { return GetListObject("Protocols"); } }

        /// <summary>
        /// The index of the selected protocol inside the Protocols list.
        /// The encoded OID of the selected protocol can be taken from Protocols[Selected].
        /// </summary>
        public int? Selected { get { return GetInt("Selected"); } set { Set("Selected", value.Value); } }
    }
}
