using System.Linq;

namespace Calrefen.ePass
{
    /// <summary>
    /// Top-level BEID element, acess informational elements on passport.
    /// </summary>
    public class BEID : MapObject
    {
        /// <summary>
        /// Every property of this element is read from the given property node.
        /// </summary>
        internal BEID(PropertyInfo info) : base(info) { }

        /// <summary>
        /// Reconstructed and rawly decoded files from passport or identity card.
        /// </summary>
        public MapObject Files { get { return GetMapObject("Files"); } }

        /// <summary>
        /// Optionally reconstructed information fields from this identity card.
        /// </summary>
        public BEIDInfo Info { get { PropertyInfo info = GetPropertyInfo("Info"); return info == null ? null : new BEIDInfo(info); } }

        /// <summary>
        /// Optionally reconstructed formatted address fields from this identity card.
        /// </summary>
        public BEIDAddress Address { get { PropertyInfo info = GetPropertyInfo("Address"); return info == null ? null : new BEIDAddress(info); } }

        /// <summary>
        /// Optional, reconstructed photo of this identity card.
        /// </summary>
        public ImageInfo Photo { get { PropertyInfo info = GetPropertyInfo("Photo"); return info == null ? null : new ImageInfo(info); } }

        /// <summary>
        /// Optional, reconstructed card information field.
        /// </summary>
        public BEIDCardInfo CardInfo { get { PropertyInfo info = GetPropertyInfo("CardInfo"); return info == null ? null : new BEIDCardInfo(info); } }
    }
}
