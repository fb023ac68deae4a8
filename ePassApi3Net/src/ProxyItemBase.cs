using System;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    /// <summary>
    /// Internal object used as proxy for custom interfaces.
    /// Implements Dispose pattern for rare cases of manual custom function removal.
    /// </summary>
    class ProxyItemBase : IDisposable
    {
        public IntPtr ScopeHandle { get; private set; }
        public CustomInterfaceType Type { get; private set; }

        protected ProxyItemBase(IntPtr scope, CustomInterfaceType type)
        {
            ScopeHandle = scope;
            Type = type;
        }

        public void Dispose()
        {
            IntPtr xctx = IntPtr.Zero;
            // Registering null for this scope and type removes the native callback; the proxy's
            // own delegate field is not cleared.
            ePassNative.AssertApi3(ePassNative.ePassSetCustomInterface(ScopeHandle, Type, null, xctx));
        }
    }
}
