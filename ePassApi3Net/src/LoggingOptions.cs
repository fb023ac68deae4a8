/*
 * Builds a logging bit mask by OR-ing LogFlag values into one unsigned number, starting from zero.
 */
using System;

using Calrefen.EPass.Types;

namespace Calrefen.EPass
{
	[Obsolete("Logging is handled API internally")]
	public class LoggingOptions
	{
		private uint value;

		public LoggingOptions()
		{
			value = 0;
		}

		public LoggingOptions(LogFlag[] flags)
		{
			// An empty array leaves the mask at zero, and repeated flags change nothing.
			foreach (LogFlag flag in flags)
				value |= (uint)flag;
		}

		public void AddFlag(LogFlag flag)
		{
			value |= (uint)flag;
		}

		public uint Value
		{
			get { return value; }
			set { this.value = value; }
		}
	}
}
