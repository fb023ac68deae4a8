using System;

namespace Calrefen.EPass.Certificates {
  /// <summary>
  /// Represents a master list containing a certificate lookup table as specified in the BSI's ICAO technical report.
  /// </summary>
  public class MasterList {
    /// <summary>
    /// Native handle. It stays IntPtr.Zero for lists built from raw data until Reference is
    /// assigned.
    /// </summary>
    internal IntPtr reference;
    byte[] rawData;

    internal MasterList(IntPtr reference) {
      this.reference = reference;
    }

    internal MasterList(IntPtr reference, byte[] rawData) {
      this.reference = reference;
      this.rawData = rawData;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MasterList"/> class using specified raw data.
    /// </summary>
    /// <param name="rawData">The raw data.</param>
    public MasterList(byte[] rawData) {
      // The array is kept by reference, not copied, so later changes by the caller show up in
      // RawData.
      this.rawData = rawData;
    }

    /// <summary>
    /// Gets information about the underlying master list.
    /// </summary>
    /// <returns>Master list information string.</returns>
    public string GetMasterListInfo() {
      return EPassFunctions.Instance.GetMasterListInfo(this);
    }

    /// <summary>
    /// Each call goes through the native info function, so ToString fails whenever
    /// GetMasterListInfo does.
    /// </summary>
    public override string ToString() {
      return GetMasterListInfo();
    }

    /// <summary>
    /// Raw data of this master list.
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
