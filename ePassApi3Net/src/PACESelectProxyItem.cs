/*
 * Registers a managed PACE protocol select handler for a scope and passes each native callback to
 * it as a ProtocolSelectInfo. It returns the handler's Result, or Result.Failed when the handle is
 * zero or no handler is set.
 */
using System;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// Internal proxy for custom PACE protocol select handlers.
    /// </summary>
    class PACESelectProxyItem : ProxyItemBase
    {
        public CustomPACESelectHandler Func { get; private set; }

        /// <summary>
        /// Stored so the delegate given to native code is not collected while this item lives.
        /// </summary>
        private ePassNative.ePassCustomFunction _proxyDel;

        public PACESelectProxyItem(IntPtr scope, CustomPACESelectHandler func)
            : base(scope, CustomInterfaceType.PACE_Select)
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
