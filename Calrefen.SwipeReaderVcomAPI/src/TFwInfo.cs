/*
 * Wraps a native firmware-info object behind a HandleRef: the public constructor allocates it
 * through new_TFwInfo and takes ownership, Version reads a string from it on each access, and
 * Dispose or the finalizer frees it at most once, because ownership is cleared before
 * delete_TFwInfo is called.
 */
namespace Calrefen.SwipeReaderVcomAPI {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Firmware information of the open reader, filled by VComGetFirmwareVersion. Same ownership rules
/// as TAPIInfo.
/// </summary>
public class TFwInfo : IDisposable {
  internal HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal TFwInfo(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TFwInfo obj) {
    // A null wrapper maps to a zero handle, so native calls receive a null pointer instead of a
    // NullReferenceException being thrown here.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~TFwInfo() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          MPR8200Vcom_ApiIntfPINVOKE.delete_TFwInfo(swigCPtr);
        }
        // The handle is cleared even when not owned, so later calls on a disposed wrapper pass a
        // zero pointer.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public string Version {
    get {
      string ret = MPR8200Vcom_ApiIntfPINVOKE.TFwInfo_Version_get(swigCPtr);
      return ret;
    } 
  }

  public TFwInfo() : this(MPR8200Vcom_ApiIntfPINVOKE.new_TFwInfo(), true) {
  }

}

}
