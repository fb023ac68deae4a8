/*
 * Scans every static method in the Framework assembly for DllImport attributes, ignores kernel32,
 * drops a .dll suffix so both spellings count once, and requires that exactly one library name
 * remains: ePassApi3Native.
 */
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Calrefen.EPass;
using Xunit;

namespace Calrefen.Tests
{
    public class NativeImportTests
    {
        // API 2 and API 3 must reach one native library, so that both share its state.
        [Fact]
        public void EveryEPassImportNamesTheOneNativeLibrary()
        {
            var libraries = typeof(Framework).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => m.GetCustomAttribute<DllImportAttribute>())
                .Where(a => a != null && a.Value != "kernel32")
                .Select(a => a.Value.Replace(".dll", ""))
                .Distinct().ToArray();

            Assert.Equal(new[] { "ePassApi3Native" }, libraries);
        }
    }
}
