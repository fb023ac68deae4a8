using System;

namespace Calrefen.ePass
{
    /// <summary>
    /// Base of all information objects handed to custom interfaces.
    /// </summary>
    public class CustomInterfaceInfoBase : MapObject
    {
        internal CustomInterfaceInfoBase(IntPtr sender, IntPtr handle)
            : base(handle, true)
        {
            // Sender is kept as a raw handle and is not wrapped or owned.
            Sender = sender;
        }

        /// <summary>
        /// The internal handle of the object that raised the call.
        /// </summary>
        public IntPtr Sender { get; private set; }
    }
}
