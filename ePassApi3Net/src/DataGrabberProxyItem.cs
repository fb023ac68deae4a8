/*
 * Registers a data grabber for a scope and passes each native callback to it as a DataGrabberInfo.
 * The grabber returns nothing, so the native side always gets Result.Succeeded, even for a zero
 * handle or no grabber.
 */
using System;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// Internal proxy for custom DataGrabbers.
    /// </summary>
    class DataGrabberProxyItem : ProxyItemBase
    {
        public CustomDataGrabber Func { get; private set; }

        /// <summary>
        /// The field keeps the delegate reachable while native code holds its pointer.
        /// </summary>
        private ePassNative.ePassCustomFunction _proxyDel;

        public DataGrabberProxyItem(IntPtr scope, CustomDataGrabber func)
            : base(scope, CustomInterfaceType.Grabber_Data)
        {
            Func = func;

            IntPtr xctx = IntPtr.Zero;
            _proxyDel = _proxy;
            ePassNative.AssertApi3(ePassNative.ePassSetCustomInterface(scope, Type, _proxyDel, xctx));
        }

        public Result _proxy(IntPtr xctx, IntPtr sender, IntPtr handle)
        {
            if (handle != IntPtr.Zero && Func != null)
                Func(new DataGrabberInfo(sender, handle));
            return Result.Succeeded;
        }
    }
}
