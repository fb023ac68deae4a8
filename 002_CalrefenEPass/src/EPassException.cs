using System;
using System.Runtime.Serialization;

using Calrefen.EPass.Types;

namespace Calrefen.EPass {
  public class EPassException : Exception {
    private Result resultCode;

    /// <summary>
    /// Every constructor takes the Result of the failed native call, so ResultCode is always set.
    /// All constructors are internal, so only this library creates these exceptions.
    /// </summary>
    internal EPassException(Result resultCode) {
      this.resultCode = resultCode;
    }

    internal EPassException(Result resultCode, string message) : base(message) {
      this.resultCode = resultCode;
    }

    /// <summary>
    /// Format and args go through string.Format. A placeholder without a matching argument throws
    /// FormatException before this exception exists.
    /// </summary>
    internal EPassException(Result resultCode, string format, params object[] args) : base(string.Format(format, args)) {
      this.resultCode = resultCode;
    }

    internal EPassException(Result resultCode, string message, Exception innerException) : base(message, innerException) {
      this.resultCode = resultCode;
    }

    internal EPassException(Result resultCode, string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException) {
      this.resultCode = resultCode;
    }

    /// <summary>
    /// The result code comes from the argument, not from the serialized info.
    /// </summary>
    internal EPassException(Result resultCode, SerializationInfo info, StreamingContext context) : base(info, context) {
      this.resultCode = resultCode;
    }

    /// <summary>
    /// Result Code of the D-Fill library function call which caused the exception.
    /// </summary>
    public Result ResultCode {
      get {
        return resultCode;
      }
    }
  }
}
