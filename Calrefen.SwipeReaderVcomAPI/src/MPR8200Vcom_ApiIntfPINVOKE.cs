/*
 * Declares the P/Invoke entry points into the native MPR8200Vcom_ApiIntf library: constant
 * getters, lifetime and field accessors for native info structs, VCom* calls that mostly report
 * success as a bool, and the debug-handler hooks. Initialising the class first creates two helper
 * instances, and their static constructors register managed callbacks with the native library. One
 * callback turns a native null-argument report into a pending ArgumentNullException; the other
 * builds managed strings. Such exceptions are parked in SWIGPendingException, and Retrieve hands
 * each one back once and clears it.
 */
namespace Calrefen.SwipeReaderVcomAPI {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Holds only static members, reached through the type name; the helper callbacks are registered
/// when the class is initialised, which the first call to any member here triggers.
/// </summary>
class MPR8200Vcom_ApiIntfPINVOKE {

  /// <summary>
  /// Hands native code the callback that raises ArgumentNullException for a null reference argument.
  /// </summary>
  protected class SWIGExceptionHelper {

    /// <summary>
    /// The parameter order must match what the native side passes: the message first, then the
    /// parameter name.
    /// </summary>
    public delegate void ExceptionArgumentDelegate(string message, string paramName);

    /// <summary>
    /// Kept in a static field so the delegate stays reachable for the life of the process; native
    /// code keeps only a function pointer, and a collected delegate would leave it calling into
    /// freed memory.
    /// </summary>
    static ExceptionArgumentDelegate argumentNullDelegate = new ExceptionArgumentDelegate(SetPendingArgumentNullException);

    [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="SWIGRegisterExceptionArgumentCallbacks_MPR8200Vcom_ApiIntf")]
    public static extern void SWIGRegisterExceptionArgumentCallbacks_MPR8200Vcom_ApiIntf(ExceptionArgumentDelegate argumentNullDelegate);

    /// <summary>
    /// Records the exception instead of throwing it, so control returns to native code normally;
    /// ArgumentNullException takes the parameter name first, so the arguments are passed in the
    /// reverse of this method's order.
    /// </summary>
    static void SetPendingArgumentNullException(string message, string paramName) {
      SWIGPendingException.Set(new ArgumentNullException(paramName, message));
    }

    /// <summary>
    /// Runs once, before the first use of SWIGExceptionHelper, which here is the construction of
    /// swigExceptionHelper.
    /// </summary>
    static SWIGExceptionHelper() {
      SWIGRegisterExceptionArgumentCallbacks_MPR8200Vcom_ApiIntf(argumentNullDelegate);
    }
  }

  /// <summary>
  /// The instance carries no state; creating it is what forces the static constructor, and so the
  /// callback registration, to run during this class's own initialisation.
  /// </summary>
  protected static SWIGExceptionHelper swigExceptionHelper = new SWIGExceptionHelper();

  /// <summary>
  /// The exception raised by native code during a call, kept per thread until the wrapper rethrows it.
  /// </summary>
  public class SWIGPendingException {
    /// <summary>
    /// Each thread has its own slot, so an exception set on one thread is only seen by Retrieve on
    /// that same thread.
    /// </summary>
    [ThreadStatic]
    private static Exception pendingException = null;
    /// <summary>
    /// Unlike pendingException, this counter is shared by all threads and only changed under the
    /// lock; Pending and Retrieve test it first and skip the thread slot when it is zero.
    /// </summary>
    private static int numExceptionsPending = 0;

    /// <summary>
    /// True only when the shared count is above zero and the current thread's slot is filled; a
    /// count raised by another thread alone gives false.
    /// </summary>
    public static bool Pending {
      get {
        return numExceptionsPending > 0 && pendingException != null;
      }
    }

    /// <summary>
    /// A second Set on a thread before Retrieve is treated as fatal: the earlier exception's text
    /// goes into the message, the new one becomes the inner exception, and the slot keeps the
    /// earlier one.
    /// </summary>
    public static void Set(Exception e) {
      if (pendingException != null)
        throw new ApplicationException("FATAL: An earlier pending exception from unmanaged code was missed and thus not thrown (" + pendingException.ToString() + ")", e);
      pendingException = e;
      // The slot is per thread and needs no lock; only the shared counter is changed under it.
      lock(typeof(MPR8200Vcom_ApiIntfPINVOKE)) {
        numExceptionsPending++;
      }
    }

    /// <summary>
    /// Returns the pending exception and empties the slot, so a second call returns null; with
    /// nothing pending it also returns null and leaves the counter unchanged.
    /// </summary>
    public static Exception Retrieve() {
      Exception e = null;
      if (numExceptionsPending > 0 && pendingException != null) {
        e = pendingException;
        pendingException = null;
        lock(typeof(MPR8200Vcom_ApiIntfPINVOKE)) {
          numExceptionsPending--;
        }
      }
      return e;
    }
  }

  /// <summary>
  /// Lets native code return strings as managed copies, so nothing native is left to free.
  /// </summary>
  protected class SWIGStringHelper {

    /// <summary>
    /// Receives a string that the marshaller has already converted from a native char pointer; the
    /// return value goes back to native code.
    /// </summary>
    public delegate string SWIGStringDelegate(string message);
    /// <summary>
    /// Static for the same reason as argumentNullDelegate: native code keeps only the function
    /// pointer.
    /// </summary>
    static SWIGStringDelegate stringDelegate = new SWIGStringDelegate(CreateString);

    [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="SWIGRegisterStringCallback_MPR8200Vcom_ApiIntf")]
    public static extern void SWIGRegisterStringCallback_MPR8200Vcom_ApiIntf(SWIGStringDelegate stringDelegate);

    /// <summary>
    /// Returns its argument unchanged, because the marshaller already made the managed copy when it
    /// built the argument.
    /// </summary>
    static string CreateString(string cString) {
      return cString;
    }

    /// <summary>
    /// Registers once per process, on first use of SWIGStringHelper.
    /// </summary>
    static SWIGStringHelper() {
      SWIGRegisterStringCallback_MPR8200Vcom_ApiIntf(stringDelegate);
    }
  }

  /// <summary>
  /// Like swigExceptionHelper, created only so the helper's static constructor runs during this
  /// class's initialisation.
  /// </summary>
  static protected SWIGStringHelper swigStringHelper = new SWIGStringHelper();

  // The explicit static constructor makes the helpers above register before the first native call.
  static MPR8200Vcom_ApiIntfPINVOKE() {
  }

  /// <summary>
  /// Each constant getter calls into the native library on every use; nothing here caches the
  /// values.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_API_VERSION_get")]
  public static extern int API_VERSION_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_API_NUMBER_get")]
  public static extern int API_NUMBER_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_API_RELEASE_get")]
  public static extern int API_RELEASE_get();

  /// <summary>
  /// RC_SUCCESS and RC_ERROR are ints, the type VComGetLastResultCode returns, so the two can be
  /// compared.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_RC_SUCCESS_get")]
  public static extern int RC_SUCCESS_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_RC_ERROR_get")]
  public static extern int RC_ERROR_get();

  /// <summary>
  /// LED_* values are ints, matching the parameter of VComSetLedIndicator and the out value of
  /// VComGetLedIndicator.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_LED_BLACK_get")]
  public static extern int LED_BLACK_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_LED_GREEN_get")]
  public static extern int LED_GREEN_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_LED_BLUE_get")]
  public static extern int LED_BLUE_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_LED_TURQUOISE_get")]
  public static extern int LED_TURQUOISE_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_LED_RED_get")]
  public static extern int LED_RED_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_LED_YELLOW_get")]
  public static extern int LED_YELLOW_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_LED_PURPLE_get")]
  public static extern int LED_PURPLE_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_LED_WHITE_get")]
  public static extern int LED_WHITE_get();

  /// <summary>
  /// Buzzer_* values are ints, the type VComUseBuzzerIndicator takes.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_Buzzer_NONE_get")]
  public static extern int Buzzer_NONE_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_Buzzer_SINGLE_BEEP_get")]
  public static extern int Buzzer_SINGLE_BEEP_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_Buzzer_DOUBLE_BEEP_get")]
  public static extern int Buzzer_DOUBLE_BEEP_get();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_Buzzer_TRIPPLE_BEEP_get")]
  public static extern int Buzzer_TRIPPLE_BEEP_get();

  /// <summary>
  /// The HandleRef keeps the owning wrapper reachable until the native call returns, so a finalizer
  /// cannot free the struct mid-call; a zero handle is passed on unchecked.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_TAPIInfo_CompileTime_set")]
  public static extern void TAPIInfo_CompileTime_set(HandleRef jarg1, string jarg2);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_TAPIInfo_CompileTime_get")]
  public static extern string TAPIInfo_CompileTime_get(HandleRef jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_TAPIInfo_CompileDate_set")]
  public static extern void TAPIInfo_CompileDate_set(HandleRef jarg1, string jarg2);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_TAPIInfo_CompileDate_get")]
  public static extern string TAPIInfo_CompileDate_get(HandleRef jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_TAPIInfo_Version_set")]
  public static extern void TAPIInfo_Version_set(HandleRef jarg1, int jarg2);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_TAPIInfo_Version_get")]
  public static extern int TAPIInfo_Version_get(HandleRef jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_TAPIInfo_Number_set")]
  public static extern void TAPIInfo_Number_set(HandleRef jarg1, int jarg2);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_TAPIInfo_Number_get")]
  public static extern int TAPIInfo_Number_get(HandleRef jarg1);

  /// <summary>
  /// Returns a raw pointer for a managed wrapper to store with ownership; delete_TAPIInfo later
  /// takes it back as a HandleRef.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_new_TAPIInfo")]
  public static extern IntPtr new_TAPIInfo();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_delete_TAPIInfo")]
  public static extern void delete_TAPIInfo(HandleRef jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_TFwInfo_Version_get")]
  public static extern string TFwInfo_Version_get(HandleRef jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_new_TFwInfo")]
  public static extern IntPtr new_TFwInfo();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_delete_TFwInfo")]
  public static extern void delete_TFwInfo(HandleRef jarg1);

  /// <summary>
  /// No handle or context argument is passed to the last-error functions, so the error state they
  /// read and write is held on the native side.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComGetLastResultCode")]
  public static extern int VComGetLastResultCode();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComGetLastErrorText")]
  public static extern void VComGetLastErrorText(string jarg1, int jarg2);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComSetLastError")]
  public static extern void VComSetLastError(int jarg1, string jarg2);

  /// <summary>
  /// bool returns use default marshalling, a 4-byte Win32 BOOL in which any non-zero value reads as
  /// true.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComOpen")]
  public static extern bool VComOpen(int jarg1, int jarg2);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComClose")]
  public static extern bool VComClose();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComIsOpen")]
  public static extern bool VComIsOpen();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComGetAPIVersion")]
  public static extern bool VComGetAPIVersion(HandleRef jarg1);

  /// <summary>
  /// Native code fills a TFwInfo the caller allocated; TFwInfo.getCPtr turns a null wrapper into a
  /// zero pointer instead of throwing.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComGetFirmwareVersion")]
  public static extern bool VComGetFirmwareVersion(HandleRef jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComGetGroupComment")]
  public static extern bool VComGetGroupComment(int jarg1, string jarg2);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComDeleteConfig")]
  public static extern bool VComDeleteConfig();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComGotoVendorMode")]
  public static extern bool VComGotoVendorMode();

  /// <summary>
  /// out int is passed as a pointer and read back after the call whatever bool is returned, so
  /// check the result before trusting the value.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComGetGroupCount")]
  public static extern bool VComGetGroupCount(out int jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComSetActiveGroup")]
  public static extern bool VComSetActiveGroup(int jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComGetActiveGroup")]
  public static extern bool VComGetActiveGroup(out int jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComSetDigiDisplay")]
  public static extern bool VComSetDigiDisplay(bool jarg1);

  /// <summary>
  /// out bool also marshals as a 4-byte BOOL, so the native side must write a full int.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComGetDigiDisplay")]
  public static extern bool VComGetDigiDisplay(out bool jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComSetLedIndicator")]
  public static extern bool VComSetLedIndicator(int jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComGetLedIndicator")]
  public static extern bool VComGetLedIndicator(out int jarg1);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComUseBuzzerIndicator")]
  public static extern bool VComUseBuzzerIndicator(int jarg1);

  /// <summary>
  /// Both take a handler's HandleRef and an int; the HandleRef only guards the call itself, so the
  /// handler wrapper must stay referenced from managed code as long as native code may use it.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_VComSetupDebug")]
  public static extern void VComSetupDebug(HandleRef jarg1, int jarg2);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_SetupDebugHandler")]
  public static extern void SetupDebugHandler(HandleRef jarg1, int jarg2);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_new_DebugHandler")]
  public static extern IntPtr new_DebugHandler();

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_delete_DebugHandler")]
  public static extern void delete_DebugHandler(HandleRef jarg1);

  /// <summary>
  /// The two OnEvent entry points share one signature, so passing the wrong one compiles; only the
  /// name tells them apart.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_DebugHandler_OnEvent")]
  public static extern void DebugHandler_OnEvent(HandleRef jarg1, int jarg2, string jarg3, int jarg4, string jarg5, string jarg6);

  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_DebugHandler_OnEventSwigExplicitDebugHandler")]
  public static extern void DebugHandler_OnEventSwigExplicitDebugHandler(HandleRef jarg1, int jarg2, string jarg3, int jarg4, string jarg5, string jarg6);

  /// <summary>
  /// Native code stores the delegate's function pointer, so the caller must keep delegate0
  /// reachable for as long as the handler is connected.
  /// </summary>
  [DllImport("MPR8200Vcom_ApiIntf", EntryPoint="CSharp_DebugHandler_director_connect")]
  public static extern void DebugHandler_director_connect(HandleRef jarg1, DebugHandler.SwigDelegateDebugHandler_0 delegate0);
}

}
