/*
 * Holds an unmanaged pointer in a HandleRef so native calls can receive it.
 */
using System;
using System.Runtime.InteropServices;

namespace Calrefen.TravelDoc {

public class SWIGTYPE_p_TDTCcIssuer {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_TDTCcIssuer(IntPtr cPtr, bool futureUse) {
    // Using this as the HandleRef wrapper keeps the object reachable during a native call.
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_TDTCcIssuer() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_TDTCcIssuer obj) {
    // A null wrapper yields a zero pointer instead of throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
