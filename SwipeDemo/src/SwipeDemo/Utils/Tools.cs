using System;
using System.Text;

namespace SwipeDemo.Utils
{
    static class Tools
    {
        /// <summary>One byte per character (SITA frames are ASCII).</summary>
        public static byte[] StringToByteArray(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>The lines of a text separated by '\r' and/or '\n', joined with the platform's line break.</summary>
        public static string PartitionStringInLines(string text)
        {
            return string.Join(Environment.NewLine, text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
