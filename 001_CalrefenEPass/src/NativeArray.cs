using System;
using System.Runtime.InteropServices;

namespace Calrefen.EPass
{
    /// <summary>
    /// Secure container for internal usage.
    /// </summary>
    /// <remarks>The garbage collector may move referenced data inside the memory! 
	/// This would cause severe problems with external dll functions. 
	/// This container requests an fix of the memory position. 
	/// After using it the container must be freed.
	/// </remarks>
    internal struct NativeArray
    {
        private GCHandle pinnedArray;
        private IntPtr address;

		/// <summary>
        /// Creates a new container from a byte array.
        /// </summary>
        /// <param name="bytes">Information to containerize.</param>
        internal NativeArray( byte[] bytes )
        {
            // Pinning stops the garbage collector from moving the array, so the address stays
            // valid until Free is called.
            pinnedArray = GCHandle.Alloc( bytes, GCHandleType.Pinned );
            // The address is taken once while pinned and cached, so DataPointer does not allocate
            // another handle.
            address = pinnedArray.AddrOfPinnedObject();
        }

        /// <summary>
        /// Reads the memory position of the containerized information.
        /// </summary>
        internal IntPtr DataPointer
        {
            get { return address; }
        }

        /// <summary>
        /// Release the security fixation of the memory position.
		/// The garbage collector may move the information again.
        /// </summary>
        internal void Free()
        {
            // After this the cached address may point to moved memory and must not be handed to
            // native code again.
            pinnedArray.Free();
        }
    }
}
