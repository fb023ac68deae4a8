using System;
using System.Runtime.InteropServices;

namespace Calrefen.EPass {
  /// <summary>
  /// Makes a managed byte array accessible to unmanaged code.
  /// </summary>
  internal struct NativeArray {
    GCHandle pinnedArray;
    IntPtr address;

    /// <summary>
    /// Pins a byte array so that it can be passed to unmanaged code.
    /// </summary>
    /// <param name="bytes">A managed array of bytes.</param>
    internal NativeArray(byte[] bytes) {
      // Pinning stops the GC from moving the array, so DataPointer stays valid until Free is
      // called. Each pin must be freed exactly once, or the array stays pinned.
      pinnedArray = GCHandle.Alloc(bytes, GCHandleType.Pinned);
      address = pinnedArray.AddrOfPinnedObject();
    }

    /// <summary>
    /// The address (pointer) of the pinned array.
    /// </summary>
    internal IntPtr DataPointer {
      get { return address; }
    }
    /// <summary>
    /// Releases the pin on the array.
    /// </summary>
    internal void Free() {
      // After this, DataPointer must not reach native code. Since this is a struct, copies share
      // one handle, and freeing through any copy frees it for all of them.
      pinnedArray.Free();
    }
  }
}
