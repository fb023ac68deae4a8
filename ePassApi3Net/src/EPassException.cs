/*
 * Wraps an API failure as an exception that carries a Result code next to the usual message and
 * inner exception; each internal constructor stores the code, and ResultCode reads it back.
 */
using System;

using Calrefen.EPass.Types;

namespace Calrefen.EPass
{
    /// <summary>
    /// Exception used by the EPass api.
    /// </summary>
    public class EPassException : System.Exception
    {
        /// <summary>
        /// Assigned by every constructor and never changed afterwards.
        /// </summary>
        private Result resultCode;

        internal EPassException( Result resultCode )
        {
            this.resultCode = resultCode;
        }
        
        internal EPassException( Result resultCode, string message )
            : base( message )
        {
            this.resultCode = resultCode;
        }
        
        /// <summary>
        /// string.Format runs before the base constructor, so a bad format or too few args throws
        /// FormatException instead; format "code {0}" with args { 5 } gives "code 5".
        /// </summary>
        internal EPassException( Result resultCode, string format, params object[] args )
            : base( string.Format( format, args ) )
        {
            this.resultCode = resultCode;
        }
        
        internal EPassException( Result resultCode, string message, Exception innerException )
            : base( message, innerException )
        {
            this.resultCode = resultCode;
        }
        
        internal EPassException( Result resultCode, string format, Exception innerException, params object[] args )
            : base( string.Format( format, args ), innerException )
        {
            this.resultCode = resultCode;
        }
        
        /// <summary>
        /// The result code comes from the argument, not from info.
        /// </summary>
        internal EPassException( Result resultCode, System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context )
        {
            this.resultCode = resultCode;
        }


        /// <summary>
        /// Gets the result code of the api command.
        /// </summary>
        public Result ResultCode
        {
            get	{ return resultCode; }
        }
    }
}
