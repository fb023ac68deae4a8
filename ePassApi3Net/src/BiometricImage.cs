using System.Drawing;
using System.IO;

using Calrefen.EPass.Types;

namespace Calrefen.EPass {
  /// <summary>
  /// Represents the data of a biometric image and provides its format and orignal subtype.
  /// </summary>
  /// <remarks>
  /// If the image is a type 2 image the original subtype specifies if it is a full-frontal image or not.
  /// </remarks>
  public class BiometricImage {
    byte[] data;
    ImageFormat format;
    int subtype;
    string timestamp;

    internal BiometricImage(byte[] data, ImageFormat format, int subtype, string timestamp) {
      this.data = data;
      this.format = format;
      this.subtype = subtype;
      // A missing timestamp is stored as the text "null", so Timestamp never returns null and
      // ToString always prints a value.
      if (timestamp == null) {
        this.timestamp = "null";
      } else {
        this.timestamp = timestamp;
      }
    }

    /// <summary>
    /// The raw data of the image.
    /// </summary>
    /// <remarks>
    /// The format of the data can be obtained by the <see cref="Format"/> property.
    /// </remarks>
    public byte[] Data {
      get {
        return this.data;
      }
    }

    /// <summary>
    /// The format of the <see cref="Data"/> property.
    /// </summary>
    public ImageFormat Format {
      get {
        return this.format;
      }
    }

    /// <summary>
    /// The original subtype of the image.
    /// </summary>
    /// <remarks>
    /// If the image is a type 2 image the original subtype specifies if it is a full-frontal image or not. To convert the data to a displayable image the first 14 bytes must be skipped since this is the size of the cardholder record.
    ///  The rest (starting with the JPEG/JPEG 2000 tag) can be displayed with common image viewers. In this case the image can also be displayed with the <see cref="Image"/> property.
    /// </remarks>
    public int Subtype {
      get {
        return this.subtype;
      }
    }

    /// <summary>
    /// Gets the image referenced by the <see cref="Data"/> property as <see cref="System.Drawing.Image"/> object. This image may be displayed by the <see cref="Calrefen.EPass.EPass.GraphicsWindow"/> property.
    /// </summary>
    ///<exception cref="System.NotSupportedException">
    ///Image Format: ImageFormat.EvidentJ2K
    ///</exception>
    public Image Image {
      get {
        // GDI+ may keep reading from the stream for the lifetime of the Image, so the stream stays
        // open. Each read decodes Data again and returns a new Image, which the caller owns and
        // should dispose.
        MemoryStream stream = new MemoryStream(data);
        return Image.FromStream(stream);
      }
    }

    /// <summary>
    /// Gets the timestamp of the image.
    /// </summary>
    public string Timestamp {
      get {
        return this.timestamp;
      }
    }

    public override string ToString() {
      // For example, a 5000-byte image prints as "Image info - Size: 5000 /Format: ..." followed
      // by the format, subtype and timestamp.
      return "Image info - Size: " + data.Length + " /Format: " + format + " /Subtype: " + subtype + " /Timestamp: " + timestamp;
    }
  }
}
