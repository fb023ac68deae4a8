/*
 * Wraps an image entry, from either a map or a list element, exposing its format code, its raw and
 * converted bytes, and System.Drawing images decoded from those bytes on every access.
 */
using System.Drawing;
using System.IO;

namespace Calrefen.ePass
{
    public class ImageInfo : MapObject
    {
        internal ImageInfo(PropertyInfo info) : base(info) { }
        internal ImageInfo(IndexedInfo info) : base(info) { }

        /// <summary>
        /// .Value throws InvalidOperationException if the ImageFormat key is absent.
        /// </summary>
        public ImageFormat ImageFormat { get { return (ImageFormat)GetInt("ImageFormat").Value; } }
        public byte[] Data { get { return GetBlob("Image"); } }
        public byte[] ConvertedData { get { return GetBlob("ConvertedImage"); } }

        public Image Image
        {
            get
            {
                byte[] data = Data;
                if (data == null)
                    return null;

                // The stream is left open because Image.FromStream needs it to stay open for the
                // lifetime of the returned Image; each call decodes a new Image.
                MemoryStream stream = new MemoryStream(data);
                return Image.FromStream(stream);
            }
        }

        public Image ConvertedImage
        {
            get
            {
                byte[] data = ConvertedData;
                if (data == null)
                    return null;

                MemoryStream stream = new MemoryStream(data);
                return Image.FromStream(stream);
            }
        }
    }
}
