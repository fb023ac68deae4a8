/*
 * Registers a managed chip authentication select handler for a scope and relays each native
 * callback to it as a ProtocolSelectInfo. It returns the handler's Result, or Result.Failed when
 * the handle is zero or no handler is set.
 */
using System;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// Internal proxy for custom chip authentication protocol select handlers.
    /// </summary>
    class CASelectProxyItem : ProxyItemBase
    {
        public CustomCASelectHandler Func { get; private set; }

        /// <summary>
        /// The field keeps the delegate reachable while native code holds its pointer.
        /// </summary>
        private ePassNative.ePassCustomFunction _proxyDel;

        public CASelectProxyItem(IntPtr scope, CustomCASelectHandler func)
            : base(scope, CustomInterfaceType.CA_Select)
        {
            Func = func;

            IntPtr xctx = IntPtr.Zero;
            _proxyDel = _proxy;
            ePassNative.AssertApi3(ePassNative.ePassSetCustomInterface(scope, Type, _proxyDel, xctx));
        }

        public Result _proxy(IntPtr xctx, IntPtr sender, IntPtr handle)
        {
            if (handle != IntPtr.Zero && Func != null)
                return Func(new ProtocolSelectInfo(sender, handle));
            return Result.Failed;
        }
    }
}
