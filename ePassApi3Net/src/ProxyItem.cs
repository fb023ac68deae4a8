/*
 * Registers a generic CustomFunction for any interface type on a scope. On each native callback it
 * calls the function with that type, the sender converted to int and a MapObject over the handle.
 */
using System;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// Internal object used as proxy for custom interfaces.
    /// </summary>
    class ProxyItem : ProxyItemBase
    {
        public CustomFunction Func { get; private set; }

        private ePassNative.ePassCustomFunction _proxyDel;

        public ProxyItem(IntPtr scopehandle, CustomInterfaceType type, CustomFunction func)
            : base(scopehandle, type)
        {
            Func = func;
            IntPtr xctx = IntPtr.Zero;
            _proxyDel = _proxy;
            ePassNative.AssertApi3(ePassNative.ePassSetCustomInterface(scopehandle, Type, _proxyDel, xctx));
        }

        public Result _proxy(IntPtr xctx, IntPtr sender, IntPtr handle)
        {
            // A zero handle or no function yields Result.Succeeded without calling anything.
            if (handle == IntPtr.Zero)
                return Result.Succeeded;
            else
                return Func != null ? Func(Type, (int)sender, new MapObject(handle, true)) : Result.Succeeded;
        }
    }
}
