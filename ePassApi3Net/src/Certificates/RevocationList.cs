using System;

namespace Calrefen.EPass.Certificates {
  /// <summary>
  /// Represents a Certificate Revocation List.
  /// </summary>
  public class RevocationList {
    /// <summary>
    /// Native handle. It stays IntPtr.Zero for lists built from raw data until Reference is
    /// assigned.
    /// </summary>
    internal IntPtr reference;
    byte[] rawData;

    internal RevocationList(IntPtr reference) {
      this.reference = reference;
    }

    internal RevocationList(IntPtr reference, byte[] rawData) {
      this.reference = reference;
      this.rawData = rawData;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RevocationList"/> class using specified raw data.
    /// </summary>
    /// <param name="rawData">The raw data.</param>
    public RevocationList(byte[] rawData) {
      // The array is kept by reference, not copied.
      this.rawData = rawData;
    }

    /// <summary>
    /// Raw data of this revocation list.
    /// </summary>
    public byte[] RawData {
      get {
        return this.rawData;
      }
    }

    internal IntPtr Reference {
      get {
        return this.reference;
      }
      set {
        this.reference = value;
      }
    }
  }
}
