/*
 * Registers a progress reporter for a scope and hands each native callback to it as a
 * PerformProgressInfo.
 */
using System;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// Internal proxy for custom progress reporters.
    /// </summary>
    class PerformProgressProxyItem : ProxyItemBase
    {
        public CustomProgressReporter Func { get; private set; }

        /// <summary>
        /// The field keeps the delegate reachable while native code holds its pointer.
        /// </summary>
        private ePassNative.ePassCustomFunction _proxyDel;

        public PerformProgressProxyItem(IntPtr scope, CustomProgressReporter func)
            : base(scope, CustomInterfaceType.Perform_Progress)
        {
            Func = func;

            IntPtr xctx = IntPtr.Zero;
            _proxyDel = _proxy;
            ePassNative.AssertApi3(ePassNative.ePassSetCustomInterface(scope, Type, _proxyDel, xctx));
        }

        public Result _proxy(IntPtr xctx, IntPtr sender, IntPtr handle)
        {
            if (handle != IntPtr.Zero && Func != null)
                Func(new PerformProgressInfo(sender, handle));
            // Succeeded is returned whether or not the reporter ran, so a zero handle or missing
            // reporter never fails the operation.
            return Result.Succeeded;
        }
    }
}
