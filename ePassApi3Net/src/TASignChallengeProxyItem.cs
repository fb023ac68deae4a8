/*
 * Registers a managed terminal authentication Sign-Challenge handler for a scope and forwards each
 * native callback to it as a TADataInfo. The handler's Result goes back to native code, or
 * Result.Failed when the handle is zero or no handler exists.
 */
using System;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// Internal proxy for custom terminal authentication Sign-Challenge implementations.
    /// </summary>
    class TASignChallengeProxyItem : ProxyItemBase
    {
        public CustomTASignChallengeHandler Func { get; private set; }

        /// <summary>
        /// The field keeps the delegate reachable while native code holds its pointer.
        /// </summary>
        private ePassNative.ePassCustomFunction _proxyDel;

        public TASignChallengeProxyItem(IntPtr scope, CustomTASignChallengeHandler func)
            : base(scope, CustomInterfaceType.TA_SignChallenge)
        {
            Func = func;

            IntPtr xctx = IntPtr.Zero;
            _proxyDel = _proxy;
            ePassNative.AssertApi3(ePassNative.ePassSetCustomInterface(scope, Type, _proxyDel, xctx));
        }

        public Result _proxy(IntPtr xctx, IntPtr sender, IntPtr handle)
        {
            if (handle != IntPtr.Zero && Func != null)
                return Func(new TADataInfo(sender, handle));
            return Result.Failed;
        }
    }
}
