/*
 * Wraps the native handle given to a validation grabber callback and reads the reported validation
 * step by key.
 */
using System;

namespace Calrefen.ePass
{
    /// <summary>
    /// Information concerning the current information
    /// </summary>
    public class ValidationGrabberInfo : CustomInterfaceInfoBase
    {
        internal ValidationGrabberInfo(IntPtr sender, IntPtr handle)
            : base(sender, handle)
        { }

        public String ValidationType { get { return GetString("ValidationType"); } }
        public String Validation { get { return GetString("Validation"); } }
        public int? Index { get { return GetInt("Index"); } }
        public String Fullname { get { return GetString("Fullname"); } }
        public String Result { get { return GetString("Result"); } }
        /// <summary>
        /// When no ResultEnum value is stored, the getter falls back to ValidationResult.Unknown.
        /// Result reads a separate key as text.
        /// </summary>
        public ValidationResult ResultEnum { get { var i = GetInt("ResultEnum"); return i.HasValue ? (ValidationResult)i.Value : ValidationResult.Unknown; } }
    }
}
