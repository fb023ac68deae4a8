/*
 * Wraps the native handle given to a data grabber callback and reads the current item's properties
 * by key.
 */
using System;

namespace Calrefen.ePass
{
    /// <summary>
    /// Information concerning the current information
    /// </summary>
    public class DataGrabberInfo : CustomInterfaceInfoBase
    {
        internal DataGrabberInfo(IntPtr sender, IntPtr handle)
            : base(sender, handle)
        { }

        public String Source { get { return GetString("Source"); } }
        public String Name { get { return GetString("Name"); } }
        public int? Index { get { return GetInt("Index"); } }
        public String Fullname { get { return GetString("Fullname"); } }
        /// <summary>
        /// ValueType tells which of StringValue, BlobValue or IntValue fits, since all three read
        /// the same "Value" key.
        /// </summary>
        public ItemType ValueType { get { return GetType("Value"); } }
        public String StringValue { get { return GetString("Value"); } }
        public Byte[] BlobValue { get { return GetBlob("Value"); } }
        public int? IntValue { get { return GetInt("Value"); } }
    }
}
