/*
 * Maps each interface type of one scope to its registered ProxyItem. Setting a function replaces
 * any earlier registration, and setting null removes it.
 */
using System;
using System.Collections.Generic;

namespace Calrefen.ePass
{
    /// <summary>
    /// Internal store of the custom interfaces registered for a scope.
    /// </summary>
    class CustomInterfaceStore : Dictionary<CustomInterfaceType, ProxyItemBase>
    {
        public IntPtr ScopeHandle { get; private set; }

        public CustomInterfaceStore(IntPtr scopeHandle)
        {
            ScopeHandle = scopeHandle;
        }

        public void SetFunction(CustomInterfaceType type, CustomFunction function)
        {
            // The old proxy is disposed first because disposal clears the native slot for this
            // type. Doing it after the new registration would clear the new one.
            if (ContainsKey(type))
                this[type].Dispose();

            if (function == null)
            {
                if (ContainsKey(type))
                    Remove(type);
            }
            else
                this[type] = new ProxyItem(ScopeHandle, type, function);
        }

        public bool HasFunction(CustomInterfaceType type)
        {
            return ContainsKey(type);
        }
    }
}
