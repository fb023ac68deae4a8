using System;

namespace Calrefen.ePass
{
    /// <summary>
    /// A store entry of any type, for callers that pick the type at run time.
    /// </summary>
    public class CertItem : CertObject
    {
        public CertItem(CertItemType type, Byte[] data) : base(type, data) { }
        public CertItem(CertItemType type, Int32 index) : base(type, index) { }
    }
}
