/*
 * Registers a managed terminal authentication Get-Cert-Chain handler for a scope and relays each
 * native callback to it as a TADataInfo. It returns the handler's Result, or Result.Failed if the
 * handle is zero or no handler is set.
 */
using System;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// Internal proxy for custom terminal authentication Get-Cert-Chain implementations.
    /// </summary>
    class TAGetCertChainProxyItem : ProxyItemBase
    {
        public CustomTAGetCertChainHandler Func { get; private set; }

        /// <summary>
        /// The field keeps the delegate reachable while native code holds its pointer.
        /// </summary>
        private ePassNative.ePassCustomFunction _proxyDel;

        public TAGetCertChainProxyItem(IntPtr scope, CustomTAGetCertChainHandler func)
            : base(scope, CustomInterfaceType.TA_GetCertChain)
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
