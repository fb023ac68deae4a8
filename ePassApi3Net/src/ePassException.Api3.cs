using System;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
	/// <summary>
	///  Represents an exception thrown by the native ePassApi.
	/// </summary>
	public class ePassException : Exception
	{
		private readonly Result _code;
		
		/// <summary>
		/// Internal, so only the wrapper raises it with a native result code.
		/// </summary>
		internal ePassException( Result code )
		{
			_code = code;
		}

		/// <summary>
		/// Error code returned by the native ePassApi.
		/// </summary>
		public Result Code { get { return _code; } }

		/// <summary>
		/// Gets more detailed infomation on the last error that occurred in the module.
		/// </summary>
		/// <returns>A <see cref="string"/> containig the last error message.</returns>
		/// <remarks><para>Call this method to get information about the last error that occurred
		/// on a thread of a process of the module.</para>
		/// <para>Useful when handling exceptions of type <see cref="ePassException"/>.</para></remarks>
		public string GetMessage()
		{
			int capacity = 0;

			// First call passes a null buffer with capacity 0, so the native function only reports
			// the required size in capacity; the second call fills a buffer of that size.
			ePassNative.ePassGetLastErrorMessage(null, ref capacity);
			var buffer = new System.Text.StringBuilder(capacity);
			ePassNative.ePassGetLastErrorMessage(buffer, ref capacity);

			return buffer.ToString();
		}
	}
}
