/*
 * Returns the raw bytes of each elementary file stored in a map entry, keyed by file name. Every
 * getter copies the native blob into a new array and returns null when the key is absent or the
 * blob is empty.
 */
namespace Calrefen.ePass
{
    public class EFInfo : MapObject
    {
        internal EFInfo(PropertyInfo info) : base(info) { }

        /// <summary>
        /// Key names differ from the property names here: CardAccess reads CARDACCESS and Common
        /// reads COM.
        /// </summary>
        public byte[] CardAccess { get { return GetBlob("CARDACCESS"); } }
        public byte[] Common { get { return GetBlob("COM"); } }
        public byte[] SOD { get { return GetBlob("SOD"); } }
        public byte[] CVCA { get { return GetBlob("CVCA"); } }
        public byte[] DG01 { get { return GetBlob("DG01"); } }
        public byte[] DG02 { get { return GetBlob("DG02"); } }
        public byte[] DG03 { get { return GetBlob("DG03"); } }
        public byte[] DG04 { get { return GetBlob("DG04"); } }
        public byte[] DG05 { get { return GetBlob("DG05"); } }
        public byte[] DG06 { get { return GetBlob("DG06"); } }
        public byte[] DG07 { get { return GetBlob("DG07"); } }
        public byte[] DG08 { get { return GetBlob("DG08"); } }
        public byte[] DG09 { get { return GetBlob("DG09"); } }
        public byte[] DG10 { get { return GetBlob("DG10"); } }
        public byte[] DG11 { get { return GetBlob("DG11"); } }
        public byte[] DG12 { get { return GetBlob("DG12"); } }
        public byte[] DG13 { get { return GetBlob("DG13"); } }
        public byte[] DG14 { get { return GetBlob("DG14"); } }
        public byte[] DG15 { get { return GetBlob("DG15"); } }
        public byte[] DG16 { get { return GetBlob("DG16"); } }

        public byte[] DG(int dg)
        {
            // Pads one-digit numbers with a leading zero so the keys match the fixed getters:
            // DG(7) reads "DG07" and DG(14) reads "DG14".
            return GetBlob("DG" + (dg < 10 ? "0" : "") + dg.ToString());
        }
    }
}
