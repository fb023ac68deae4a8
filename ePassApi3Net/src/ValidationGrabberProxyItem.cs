/*
 * Registers a managed callback with native code as the validation grabber of a scope; each native
 * call wraps the handle in a ValidationGrabberInfo and passes it to the stored handler.
 */
using System;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// Internal proxy for custom ValidationGrabbers.
    /// </summary>
    class ValidationGrabberProxyItem : ProxyItemBase
    {
        public CustomValidationGrabber Func { get; private set; }

        /// <summary>
        /// Held in a field so the delegate given to native code is not collected while registered.
        /// </summary>
        private ePassNative.ePassCustomFunction _proxyDel;

        public ValidationGrabberProxyItem(IntPtr scope, CustomValidationGrabber func)
            : base(scope, CustomInterfaceType.Grabber_Validation)
        {
            Func = func;

            IntPtr xctx = IntPtr.Zero;
            _proxyDel = _proxy;
            ePassNative.AssertApi3(ePassNative.ePassSetCustomInterface(scope, Type, _proxyDel, xctx));
        }

        /// <summary>
        /// A zero handle or null handler skips the call.
        /// </summary>
        public Result _proxy(IntPtr xctx, IntPtr sender, IntPtr handle)
        {
            // Like the data grabber, this proxy always reports success.
            if (handle != IntPtr.Zero && Func != null)
                Func(new ValidationGrabberInfo(sender, handle));
            return Result.Succeeded;
        }
    }
}
