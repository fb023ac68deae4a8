/*
 * Extracts the native module that matches the process bitness from embedded resources into a temp
 * folder and loads it. If that fails, it probes the C++ runtime DLLs to give a clearer reason,
 * then throws. A failed write is tolerated only when the file already on disk hashes the same as
 * the embedded resource.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;

namespace Calrefen.ePassInternal
{
    class EPassNativeResources
    {
        public const string __NET_MODULE_NAME__ = "ePassApi3Net";
        public const string __NATIVE_DLL_NAME__ = "ePassApi3Native.dll";
        public const string __NATIVE_MODULE_NAME__ = "ePassApi3";

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string lpLibFileName);

        /// <summary>
        /// Reads the whole stream and returns its SHA-256 as uppercase hex without separators, so
        /// bytes AB 01 give "AB01" and a full hash gives 64 characters. The stream is disposed
        /// here, so callers must pass one they no longer need.
        /// </summary>
        private static string CalculateChecksum(Stream fs)
        {
            using (fs)
            {
                if (fs == null)
                    throw new Exception("Internal Resources Error");
                else
                {
                    using (Stream bs = new BufferedStream(fs, 120000)) // 120 kB
                    {
                        SHA256Managed sha = new SHA256Managed();
                        byte[] hash = sha.ComputeHash(bs);
                        return BitConverter.ToString(hash).Replace("-", string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Load appropriate platform for current process (x86 or x64) if not already loaded.
        /// </summary>
        internal static void LoadDll()
        {
            IntPtr vHandle = IntPtr.Zero;
            Exception error = null;
            // A pointer size of 8 means a 64-bit process, which selects the x64 resource and
            // folder.
            bool IsX64 = IntPtr.Size == 8;

            try
            {
                string platform = IsX64 ? "x64" : "x86";
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // The folder name joins platform and assembly version, so different builds and
                // bitnesses extract their module to separate places.
                string folderName = "ePassApi3." + platform + "." + version;
                string storageFolder = Path.Combine(Path.GetTempPath(), folderName);
                if (!Directory.Exists(storageFolder))
                    Directory.CreateDirectory(storageFolder);

                // only the dll
                string dllResourcePath = "Calrefen.ePassApi3.Resources." + platform + "." + __NATIVE_MODULE_NAME__ + ".dll";
                string dllWritePath = Path.Combine(storageFolder, __NATIVE_DLL_NAME__);

                // The hash is taken from its own resource stream because CalculateChecksum
                // disposes what it reads. The second stream below is used for copying.
                string dllSha256 = CalculateChecksum(Assembly.GetExecutingAssembly().GetManifestResourceStream(dllResourcePath));

                using (Stream dllStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(dllResourcePath))
                {
                    try
                    {
                        // Write the library to the TEMP folder
                        using (Stream output = File.Create(dllWritePath))
                        {
                            byte[] buffer = new byte[4096];
                            // Copies in 4096-byte blocks until Read returns 0 at the end of the
                            // stream.
                            while (true)
                            {
                                int c = dllStream.Read(buffer, 0, 4096);
                                if (c < 1)
                                    break;

                                output.Write(buffer, 0, c);
                            }
                        }
                    }
                    catch
                    {
                        // Writing can fail, for example when an existing copy is still open
                        // elsewhere. That copy is then accepted only if its hash equals the
                        // embedded resource's. If the file cannot even be opened, that error
                        // propagates to the outer catch.
                        string dllFileSha256 = CalculateChecksum(File.OpenRead(dllWritePath));
                        if (!dllFileSha256.Equals(dllSha256))
                        {
                            throw new IOException("Failed loading native library. Consistency check failed.");
                        }
                    }
                }
                // LoadLibrary returns a zero handle on failure instead of throwing, which is what
                // sends control into the diagnostics in the finally block.
                vHandle = LoadLibrary(dllWritePath);
            }
            catch (Exception e) { error = e; }
            finally
            {
                // Any failure above, including a thrown consistency check, arrives here with a
                // zero handle and is kept in error. The probes below only pick a clearer message,
                // and the method always throws on this path.
                if (vHandle == IntPtr.Zero)
                {
                    StringBuilder errorSB = new StringBuilder();
                    errorSB.Append("Unable to load native library. ");

                    // A missing C++ runtime is reported ahead of any other cause, with a download
                    // hint matching the process bitness.
                    vHandle = LoadLibrary("vcruntime140.dll");
                    if (vHandle == IntPtr.Zero)
                    {
                        errorSB.AppendLine("Microsoft Visual C++ Redistributable VS 2015-2022 not found.");
                        errorSB.Append("Please download from: ");
                        if (IsX64)
                            errorSB.Append("https://aka.ms/vs/17/release/vc_redist.x64.exe");
                        else
                            errorSB.Append("https://aka.ms/vs/17/release/vc_redist.x86.exe");

                        throw new IOException(errorSB.ToString());
                    }

                    // vcruntime140_1.dll ships only with newer x64 redistributables, so in a 64-bit
                    // process finding the first runtime but not this one means an outdated install.
                    vHandle = LoadLibrary("vcruntime140_1.dll");
                    if (IsX64 && vHandle == IntPtr.Zero)
                    {
                        errorSB.AppendLine("Latest Microsoft Visual C++ Redistributable VS 2015-2022 not found.");
                        errorSB.Append("Please download from: ");
                        errorSB.Append("https://aka.ms/vs/17/release/vc_redist.x64.exe");

                        throw new IOException(errorSB.ToString());
                    }

                    // The runtimes loaded, so the extracted module itself could not be written or loaded.
                    errorSB.Append(error != null ? error.Message : "Dll not found");
                    throw new IOException(errorSB.ToString(), error);
                }
            }
        }
    }
}
