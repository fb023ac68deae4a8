using System;

namespace Calrefen.ePass
{
    /// <summary>
    /// Information concerning the current progress of a chip protocol execution operation
    /// </summary>
    public class PerformProgressInfo : CustomInterfaceInfoBase
    {
        internal PerformProgressInfo(IntPtr sender, IntPtr handle)
            : base(sender, handle)
        { }

        public int? Percent { get { return GetInt("Percent"); } }
        public String State { get { return GetString("State"); } }
        /// <summary>
        /// A missing StateEnum value maps to Unknown instead of null.
        /// </summary>
        public PerformProgressState StateEnum { get { var i = GetInt("StateEnum"); return i.HasValue ? (PerformProgressState)i.Value : PerformProgressState.Unknown; } }
    }
}
