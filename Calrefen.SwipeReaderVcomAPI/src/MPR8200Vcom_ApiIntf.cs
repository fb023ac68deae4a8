/*
 * Managed wrappers over a native card-reader library. The static class forwards each call to the
 * P/Invoke class: opening and closing a device by vendor and product id, reading version
 * information, managing groups, and driving the LED, buzzer and digital display. Each object
 * wrapper holds a native pointer in a HandleRef, plus a flag saying whether it owns that pointer,
 * and frees the native object on Dispose or finalization only when it owns it. DebugHandler lets a
 * subclass override OnEvent so that native code can call back into managed code through a
 * delegate.
 */
namespace Calrefen.SwipeReaderVcomAPI {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Each property reads or writes the native object through its own accessor call, so nothing is
/// cached on the managed side; VComGetAPIVersion takes an instance of this type.
/// </summary>
public class TAPIInfo : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper reachable for the length of any native call that uses the
  /// pointer; Dispose resets it to zero.
  /// </summary>
  internal HandleRef swigCPtr;
  /// <summary>
  /// True only for objects this wrapper allocated, as the public constructor passes true; it is
  /// cleared before the delete so the native object is freed at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal TAPIInfo(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper yields a zero handle, so native code receives a null pointer instead of the
  /// wrapper throwing.
  /// </summary>
  internal static HandleRef getCPtr(TAPIInfo obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs only if Dispose was never called, because Dispose suppresses finalization.
  /// </summary>
  ~TAPIInfo() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      // Repeated Dispose calls are harmless: once the handle is zero, only SuppressFinalize runs
      // again. A wrapper built with cMemoryOwn false drops its pointer without deleting the native
      // object.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          MPR8200Vcom_ApiIntfPINVOKE.delete_TAPIInfo(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Every get and set crosses into native code, so reading the same property twice makes two
  /// native calls.
  /// </summary>
  public string CompileTime {
    set {
      MPR8200Vcom_ApiIntfPINVOKE.TAPIInfo_CompileTime_set(swigCPtr, value);
    } 
    get {
      string ret = MPR8200Vcom_ApiIntfPINVOKE.TAPIInfo_CompileTime_get(swigCPtr);
      return ret;
    } 
  }

  public string CompileDate {
    set {
      MPR8200Vcom_ApiIntfPINVOKE.TAPIInfo_CompileDate_set(swigCPtr, value);
    } 
    get {
      string ret = MPR8200Vcom_ApiIntfPINVOKE.TAPIInfo_CompileDate_get(swigCPtr);
      return ret;
    } 
  }

  public int Version {
    set {
      MPR8200Vcom_ApiIntfPINVOKE.TAPIInfo_Version_set(swigCPtr, value);
    } 
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.TAPIInfo_Version_get(swigCPtr);
      return ret;
    } 
  }

  public int Number {
    set {
      MPR8200Vcom_ApiIntfPINVOKE.TAPIInfo_Number_set(swigCPtr, value);
    } 
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.TAPIInfo_Number_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// Allocates a fresh native object and takes ownership, so Dispose or the finalizer will delete
  /// it.
  /// </summary>
  public TAPIInfo() : this(MPR8200Vcom_ApiIntfPINVOKE.new_TAPIInfo(), true) {
  }

}

public class MPR8200Vcom_ApiIntf {
  /// <summary>
  /// These values are properties fetched from native code on each read, not C# constants, so they
  /// cannot be used as case labels or attribute arguments.
  /// </summary>
  public static int API_VERSION {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.API_VERSION_get();
      return ret;
    } 
  }

  public static int API_NUMBER {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.API_NUMBER_get();
      return ret;
    } 
  }

  public static int API_RELEASE {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.API_RELEASE_get();
      return ret;
    } 
  }

  public static int RC_SUCCESS {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.RC_SUCCESS_get();
      return ret;
    } 
  }

  public static int RC_ERROR {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.RC_ERROR_get();
      return ret;
    } 
  }

  public static int LED_BLACK {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.LED_BLACK_get();
      return ret;
    } 
  }

  public static int LED_GREEN {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.LED_GREEN_get();
      return ret;
    } 
  }

  public static int LED_BLUE {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.LED_BLUE_get();
      return ret;
    } 
  }

  public static int LED_TURQUOISE {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.LED_TURQUOISE_get();
      return ret;
    } 
  }

  public static int LED_RED {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.LED_RED_get();
      return ret;
    } 
  }

  public static int LED_YELLOW {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.LED_YELLOW_get();
      return ret;
    } 
  }

  public static int LED_PURPLE {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.LED_PURPLE_get();
      return ret;
    } 
  }

  public static int LED_WHITE {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.LED_WHITE_get();
      return ret;
    } 
  }

  public static int Buzzer_NONE {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.Buzzer_NONE_get();
      return ret;
    } 
  }

  public static int Buzzer_SINGLE_BEEP {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.Buzzer_SINGLE_BEEP_get();
      return ret;
    } 
  }

  public static int Buzzer_DOUBLE_BEEP {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.Buzzer_DOUBLE_BEEP_get();
      return ret;
    } 
  }

  public static int Buzzer_TRIPPLE_BEEP {
    get {
      int ret = MPR8200Vcom_ApiIntfPINVOKE.Buzzer_TRIPPLE_BEEP_get();
      return ret;
    } 
  }

  public static int VComGetLastResultCode() {
    int ret = MPR8200Vcom_ApiIntfPINVOKE.VComGetLastResultCode();
    return ret;
  }

  public static void VComGetLastErrorText(string Error, int Length) {
    MPR8200Vcom_ApiIntfPINVOKE.VComGetLastErrorText(Error, Length);
  }

  public static void VComSetLastError(int Error, string Text) {
    MPR8200Vcom_ApiIntfPINVOKE.VComSetLastError(Error, Text);
  }

  public static bool VComOpen(int VendorId, int ProductId) {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComOpen(VendorId, ProductId);
    return ret;
  }

  public static bool VComClose() {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComClose();
    return ret;
  }

  public static bool VComIsOpen() {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComIsOpen();
    return ret;
  }

  public static bool VComGetAPIVersion(TAPIInfo Info) {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComGetAPIVersion(TAPIInfo.getCPtr(Info));
    // If the native call left an exception pending, that exception is thrown here and ret is
    // discarded, so this method can throw rather than return false.
    if (MPR8200Vcom_ApiIntfPINVOKE.SWIGPendingException.Pending) throw MPR8200Vcom_ApiIntfPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool VComGetFirmwareVersion(TFwInfo Info) {
    // A null Info is passed to native code as a zero pointer, as getCPtr returns an empty handle
    // for null.
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComGetFirmwareVersion(TFwInfo.getCPtr(Info));
    if (MPR8200Vcom_ApiIntfPINVOKE.SWIGPendingException.Pending) throw MPR8200Vcom_ApiIntfPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static bool VComGetGroupComment(int Value, string Comment) {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComGetGroupComment(Value, Comment);
    return ret;
  }

  public static bool VComDeleteConfig() {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComDeleteConfig();
    return ret;
  }

  public static bool VComGotoVendorMode() {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComGotoVendorMode();
    return ret;
  }

  public static bool VComGetGroupCount(out int Value) {
    // The count arrives through the out parameter, and the bool is the call's own result.
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComGetGroupCount(out Value);
    return ret;
  }

  public static bool VComSetActiveGroup(int Value) {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComSetActiveGroup(Value);
    return ret;
  }

  public static bool VComGetActiveGroup(out int Value) {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComGetActiveGroup(out Value);
    return ret;
  }

  public static bool VComSetDigiDisplay(bool Value) {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComSetDigiDisplay(Value);
    return ret;
  }

  public static bool VComGetDigiDisplay(out bool Value) {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComGetDigiDisplay(out Value);
    return ret;
  }

  public static bool VComSetLedIndicator(int Value) {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComSetLedIndicator(Value);
    return ret;
  }

  public static bool VComGetLedIndicator(out int Value) {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComGetLedIndicator(out Value);
    return ret;
  }

  public static bool VComUseBuzzerIndicator(int Value) {
    bool ret = MPR8200Vcom_ApiIntfPINVOKE.VComUseBuzzerIndicator(Value);
    return ret;
  }

  public static void VComSetupDebug(SWIGTYPE_p_f_int_p_q_const__char_int_p_char_p_char__void DbgFnc, int DbgLvl) {
    // Only the raw pointer is passed and no reference to DbgFnc is kept here, unlike
    // SetupDebugHandler.
    MPR8200Vcom_ApiIntfPINVOKE.VComSetupDebug(SWIGTYPE_p_f_int_p_q_const__char_int_p_char_p_char__void.getCPtr(DbgFnc), DbgLvl);
  }

  /// <summary>
  /// Registers the native object behind Handler. Handler is held here until the next call, so its
  /// finalizer cannot delete that native object while it is registered.
  /// </summary>
  public static void SetupDebugHandler(DebugHandler Handler, int DbgLvl) {
    MPR8200Vcom_ApiIntfPINVOKE.SetupDebugHandler(DebugHandler.getCPtr(Handler), DbgLvl);
    // Stored after registration. Passing another handler or null releases the previous one, which
    // may then be finalized and, if it owns its native object, delete it.
    debugHandler = Handler;
  }

  /// <summary>
  /// The only reference in this class that keeps the registered handler alive.
  /// </summary>
  private static DebugHandler debugHandler;

}

/// <summary>
/// Lets a subclass override OnEvent so native code can call back into it; the constructor builds
/// the native object and connects the callback.
/// </summary>
public class DebugHandler : IDisposable {
  internal HandleRef swigCPtr;
  protected bool swigCMemOwn;
  /// <summary>
  /// Keeps the delegate handed to native code reachable for as long as this object lives, so the
  /// garbage collector cannot reclaim it while native code may still call it.
  /// </summary>
  private SwigDelegateDebugHandler_0 swigDelegate0;

  internal DebugHandler(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DebugHandler obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DebugHandler() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          MPR8200Vcom_ApiIntfPINVOKE.delete_DebugHandler(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public delegate void SwigDelegateDebugHandler_0(int Timestamp, string Domain, int Level, string Function, string Temp);

  /// <summary>
  /// The exact parameter list used by reflection to find the OnEvent overload that matches the
  /// delegate signature.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[]{typeof(int), typeof(string), typeof(int), typeof(string), typeof(string)};

  public virtual void OnEvent(int Timestamp, string Domain, int Level, string Function, string Temp) {
    // The base type and subclasses call different native entry points, so a subclass calling
    // base.OnEvent reaches the explicit one.
    if (this.GetType() == typeof(DebugHandler))
      MPR8200Vcom_ApiIntfPINVOKE.DebugHandler_OnEvent(swigCPtr, Timestamp, Domain, Level, Function, Temp);
    else
      MPR8200Vcom_ApiIntfPINVOKE.DebugHandler_OnEventSwigExplicitDebugHandler(swigCPtr, Timestamp, Domain, Level, Function, Temp);
  }

  public DebugHandler() : this(MPR8200Vcom_ApiIntfPINVOKE.new_DebugHandler(), true) {
    // Connecting runs in the constructor, so the callback is wired before the object is handed to
    // SetupDebugHandler.
    SwigDirectorConnect();
  }

  private void SwigDirectorConnect() {
    // A delegate is created only when a subclass overrides OnEvent; otherwise swigDelegate0 stays
    // null and null is passed to the connect call.
    if (SwigDerivedClassHasMethod("OnEvent", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateDebugHandler_0(SwigDirectorOnEvent);
    MPR8200Vcom_ApiIntfPINVOKE.DebugHandler_director_connect(swigCPtr, swigDelegate0);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    // OnEvent is public and virtual, so this lookup finds the most-derived declaration with these
    // parameter types.
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    // For a class that derives from DebugHandler and overrides OnEvent, DeclaringType is that
    // class and the result is true. Without an override, DeclaringType is DebugHandler itself, and
    // IsSubclassOf returns false for the same type.
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(DebugHandler));
    return hasDerivedMethod;
  }

  private void SwigDirectorOnEvent(int Timestamp, string Domain, int Level, string Function, string Temp) {
    // Virtual dispatch sends the native callback to the subclass override.
    OnEvent(Timestamp, Domain, Level, Function, Temp);
  }

}

/// <summary>
/// Holds an opaque native pointer but never owns or frees it, so there is no Dispose or finalizer.
/// </summary>
public class SWIGTYPE_p_f_int_p_q_const__char_int_p_char_p_char__void {
  internal HandleRef swigCPtr;

  /// <summary>
  /// futureUse is not read.
  /// </summary>
  internal SWIGTYPE_p_f_int_p_q_const__char_int_p_char_p_char__void(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Lets subclasses start with a zero pointer, which getCPtr passes on unchanged.
  /// </summary>
  protected SWIGTYPE_p_f_int_p_q_const__char_int_p_char_p_char__void() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_f_int_p_q_const__char_int_p_char_p_char__void obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
