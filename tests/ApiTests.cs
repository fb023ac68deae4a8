/*
 * Tests the static ePass API against readers that are subfolders of the folder named by
 * EPASS_READERS, mostly the sample reader that EPassTests sets up. Each test runs between the
 * Initialize in the constructor and the Terminate in Dispose. The tests cover reader listing and
 * state, the global settings map, MapObject and ListObject trees and their JSON, logging, vendor
 * commands and raw APDUs. [Collection("ePass")] makes xUnit run these tests one at a time with the
 * other ePass classes, which share the environment variable and the library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calrefen.ePass;
using Xunit;

namespace Calrefen.Tests
{
    /// <summary>
    /// API 3 (Calrefen.ePass): session, readers, settings, property tree, logging, vendor commands
    /// and APDUs, on the ePass stand-in with EPassTests' readers.
    /// </summary>
    [Collection("ePass")]
    public class ApiTests : IDisposable
    {
        private const string Reader = EPassTests.Reader;

        public ApiTests()
        {
            // The variable is set before every Initialize because ReadersAreFilteredByKindOrName
            // points it at another folder, and the variable is process-wide.
            Environment.SetEnvironmentVariable("EPASS_READERS", EPassTests.Readers);
            Api.Initialize();
        }

        public void Dispose()
        {
            Api.Terminate();
        }

        /// <summary>
        /// Expects Initialize to have written the native library into a temp folder named after the
        /// assembly version, with the same bytes as libePassApi3Native.so beside the assembly. It
        /// also expects /proc/self/maps, the process's mapped files on Linux, to name just one path
        /// holding ePassApi3Native.
        /// </summary>
        [Fact]
        public void InitializeLoadsTheEmbeddedLibraryAsTheOneNativeModule()
        {
            string version = typeof(Api).Assembly.GetName().Version.ToString();
            string extracted = Path.Combine(Path.GetTempPath(), "ePassApi3.x64." + version, "ePassApi3Native.dll");
            string beside = Path.Combine(Path.GetDirectoryName(typeof(Api).Assembly.Location), "libePassApi3Native.so");
            Assert.Equal(File.ReadAllBytes(beside), File.ReadAllBytes(extracted));

            // Each maps line ends in the mapped file's path, which starts at the first '/'.
            // Distinct folds the several mappings of one file into one entry.
            var modules = File.ReadAllLines("/proc/self/maps").Where(l => l.Contains("ePassApi3Native"))
                .Select(l => l.Substring(l.IndexOf('/'))).Distinct();
            Assert.Single(modules);

            // A second Terminate must fail with NotInitialized. Initialize then runs again so that
            // Dispose's Terminate still has a session to end.
            Api.Terminate();
            Assert.Equal(Result.NotInitialized, Assert.Throws<ePassException>(() => Api.Terminate()).Code);
            Api.Initialize();
        }

        /// <summary>
        /// Readers reads EPASS_READERS again on each call, so setting it after Initialize changes
        /// the listing. With no argument all three folders come back. The Gate readers match
        /// READER_ANYCL, the Desk CT reader matches READER_ANYCT, none match READER_NONE, and a
        /// plain name matches only that reader.
        /// </summary>
        [Fact]
        public void ReadersAreFilteredByKindOrName()
        {
            string dir = Path.Combine(Path.GetTempPath(), "epass-filter-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(dir, "Desk CT 0"));
            Directory.CreateDirectory(Path.Combine(dir, "Gate 1"));
            Directory.CreateDirectory(Path.Combine(dir, "Gate 2"));
            Environment.SetEnvironmentVariable("EPASS_READERS", dir);

            Assert.Equal(new[] { "Desk CT 0", "Gate 1", "Gate 2" }, Api.Readers());
            Assert.Equal(new[] { "Gate 1", "Gate 2" }, Api.Readers(Api.READER_ANYCL));
            Assert.Equal(new[] { "Desk CT 0" }, Api.Readers(Api.READER_ANYCT));
            Assert.Empty(Api.Readers(Api.READER_NONE));
            Assert.Equal(new[] { "Gate 2" }, Api.Readers("Gate 2"));
        }

        /// <summary>
        /// GetReaderState takes the state the caller already knows and a timeout in milliseconds.
        /// With timeout 0 it answers Present at once. After the antenna is switched off it answers
        /// Absent against a known Present. An unknown reader gives Error instead of throwing.
        /// DeactivateAntenna is true only when it really switches the antenna off.
        /// </summary>
        [Fact]
        public void WaitForPassportWaitsForTheDocumentAndTimesOutWithoutOne()
        {
            Assert.Equal(ReaderState.Present, Api.GetReaderState(Reader, ReaderState.Unknown, 0));
            Assert.True(Api.DeactivateAntenna(Reader));
            Assert.False(Api.DeactivateAntenna(Reader));
            Assert.Equal(ReaderState.Absent, Api.GetReaderState(Reader, ReaderState.Present, 100));
            Assert.Equal(ReaderState.Error, Api.GetReaderState("No Such Reader", ReaderState.Absent, 100));

            // With no document, WaitForPassport gives up after its 100 ms and throws with a
            // message containing "no document".
            var e = Assert.Throws<ePassException>(() => Api.WaitForPassport(Reader, 100));
            Assert.Contains("no document", e.GetMessage());

            // The antenna comes back 200 ms later on a pool thread. The 5000 ms wait must
            // therefore return Present when the state changes, not at its timeout, and
            // WaitForPassport then returns the reader's name.
            Task.Delay(200).ContinueWith(t => Api.ActivateAntenna(Reader));
            Assert.Equal(ReaderState.Present, Api.GetReaderState(Reader, ReaderState.Absent, 5000));
            Assert.Equal(Reader, Api.WaitForPassport(Reader, 1000));
        }

        /// <summary>
        /// Api.Settings is one global map. Values read back with their types, a key never set such
        /// as MaxReconnections reads as null, and JSON shows the entries set in compact form.
        /// </summary>
        [Fact]
        public void SettingsAreTheGlobalMap()
        {
            Api.Settings.MaxAPDUSize = 231;
            Api.Settings.DoAuthentications = AuthenticationType.BAC | AuthenticationType.PA;
            Api.Settings.Charset = "UTF-8";

            Assert.Equal(231, Api.Settings.MaxAPDUSize);
            Assert.Equal(AuthenticationType.BAC | AuthenticationType.PA, Api.Settings.DoAuthentications);
            Assert.Null(Api.Settings.MaxReconnections);
            Assert.Contains("\"MaxAPDUSize\":231", Api.Settings.JSON);
            Assert.Contains("\"Charset\":\"UTF-8\"", Api.Settings.JSON);
        }

        /// <summary>
        /// Setting "i" a second time replaces its value in place, so Size stays 6 and Keys keep the
        /// order of first insertion. A missing key gives null from every getter, GetKey past the
        /// last index gives null and GetType gives None. Reading an existing key as the wrong type
        /// throws InvalidParameter.
        /// </summary>
        [Fact]
        public void MapValuesReadBackAndAbsentKeysGiveNull()
        {
            using (var map = new MapObject())
            {
                map.Set("s", "text");
                map.Set("i", -7);
                map.Set("l", 1L << 40);
                map.Set("d", 2.5);
                map.Set("b", new byte[] { 1, 2, 3 });
                map.Set("t", true);
                map.Set("i", 8);

                Assert.Equal("text", map.GetString("s"));
                Assert.Equal(8, map.GetInt("i"));
                Assert.Equal(1L << 40, map.GetBigInt("l"));
                Assert.Equal(2.5, map.GetDouble("d"));
                Assert.Equal(new byte[] { 1, 2, 3 }, map.GetBlob("b"));
                Assert.True(map.GetBool("t"));
                Assert.Equal(ItemType.BigInt, map.GetType("l"));
                Assert.Equal(6, map.Size);
                Assert.Equal(new[] { "s", "i", "l", "d", "b", "t" }, map.Keys);

                Assert.Null(map.GetString("x"));
                Assert.Null(map.GetInt("x"));
                Assert.Null(map.GetBigInt("x"));
                Assert.Null(map.GetDouble("x"));
                Assert.Null(map.GetBlob("x"));
                Assert.Null(map.GetMapObject("x"));
                Assert.Null(map.GetKey(6));
                Assert.Equal(ItemType.None, map.GetType("x"));
                Assert.Equal(Result.InvalidParameter, Assert.Throws<ePassException>(() => map.GetString("i")).Code);
            }
        }

        /// <summary>
        /// Child and list are disposed before root.JSON is read, and the test expects their content
        /// to stay in the root.
        /// </summary>
        [Fact]
        public void ItemsNestAndOutliveTheirHandlesAsJson()
        {
            using (var root = new MapObject())
            {
                using (var child = new MapObject())
                using (var list = new ListObject())
                {
                    child.Set("name", "A \"B\"");
                    // The first Set(0, ...) on the empty list adds an element and the later one
                    // replaces it, so the list ends as [{0}, {1, 2}].
                    list.Set(0, new byte[] { 0xFF });
                    list.Set(1, new byte[] { 1, 2 });
                    list.Set(0, new byte[] { 0 });
                    root.Set("child", child);
                    root.Set("list", list);
                    root.Set("n", 1.5);
                }

                // Blobs are written as Base64, so byte 0 gives "AA==" and bytes 1, 2 give "AQI=".
                // Inner quotes are escaped, and prettyJSON indents by two spaces and puts a space
                // after each colon.
                Assert.Equal("{\"child\":{\"name\":\"A \\\"B\\\"\"},\"list\":[\"AA==\",\"AQI=\"],\"n\":1.5}", root.JSON);
                Assert.Equal("{\n  \"child\": {\n    \"name\": \"A \\\"B\\\"\"\n  },\n  \"list\": [\n    \"AA==\",\n    \"AQI=\"\n  ],\n  \"n\": 1.5\n}", root.prettyJSON);

                // Each GetListObject or GetMapObject call returns a new handle to the nested item,
                // disposed on its own. An index past the end of the list gives null.
                using (var list = root.GetListObject("list"))
                {
                    Assert.Equal(2, list.Size);
                    Assert.Equal(new byte[] { 1, 2 }, list.GetBlob(1));
                    Assert.Null(list.GetMapObject(2));
                }
                using (var child = root.GetMapObject("child"))
                    Assert.Equal("A \"B\"", child.GetString("name"));
                using (var child = root.GetMapObject("child"))
                    Assert.Equal(ItemType.Map, child.Type);
            }
        }

        /// <summary>
        /// While the custom logger is set for Error, the "already on" error reaches the callback as
        /// level plus message, and the thread log text is null afterwards. With thread logging
        /// alone at Error, the successful GET CHALLENGE adds nothing and the antenna error adds one
        /// newline-ended line. The first read empties the text, so the second read is null.
        /// </summary>
        [Fact]
        public void LoggingGoesToTheCallbackOrTheThreadText()
        {
            var messages = new List<string>();
            Api.SetCustomLogging(LogLevel.Error, (level, message) => messages.Add(level + " " + message));
            Api.ActivateAntenna(Reader);
            Api.ThreadStartLogging(LogLevel.Trace);
            Api.SetCustomLogging(LogLevel.None, null);
            Assert.Equal(new[] { "Error error 1: antenna of 'Sample Reader 0' is already on" }, messages);
            Assert.Null(Api.ThreadGetLoggingText());

            Api.ThreadStartLogging(LogLevel.Error);
            Api.SendAPDU(Reader, new byte[] { 0, 0x84, 0, 0, 8 });
            Api.ActivateAntenna(Reader);
            Assert.Equal("error 1: antenna of 'Sample Reader 0' is already on\n", Api.ThreadGetLoggingText());
            Assert.Null(Api.ThreadGetLoggingText());
        }

        /// <summary>
        /// The bitrate starts at B106 and a value set stays on that reader, while an unknown reader
        /// still reads B106. ResetField answers false, and TxBitrateGet yields null, null and 0
        /// from the three result forms.
        /// </summary>
        [Fact]
        public void VendorCommandsAnswerFromTheReader()
        {
            Assert.Equal("RFID reader stand-in 1.0", Api.GetFirmwareVersion(Reader));
            Assert.Equal(Bitrate.B106, Api.GetBitrate(Reader));
            Api.SetBitrate(Reader, Bitrate.B424);
            Assert.Equal(Bitrate.B424, Api.GetBitrate(Reader));
            Assert.Equal(Bitrate.B106, Api.GetBitrate("Forged Reader"));

            Api.SetAntennaStatus(Reader, false);
            Assert.False(Api.GetAntennaStatus(Reader));
            Api.SetAntennaStatus(Reader, true);
            Assert.True(Api.GetAntennaStatus(Reader));

            Assert.False(Api.SendVendorCommand(Reader, VendorCommand.ResetField));
            Assert.Null(Api.SendVendorCommandResult(Reader, VendorCommand.TxBitrateGet));
            Assert.Null(Api.SendVendorCommandResultString(Reader, VendorCommand.TxBitrateGet));
            Assert.Equal(0, Api.SendVendorCommandResultInt(Reader, VendorCommand.TxBitrateGet));
        }

        /// <summary>
        /// SELECT by AID (00 A4 04 0C) of A0 00 00 02 47 10 01, the ICAO eMRTD application, answers
        /// 9000, and with a changed last byte it answers 6A82, not found. GET CHALLENGE with Le 8
        /// answers eight bytes as 16 hex digits followed by 9000. READ BINARY answers 6982,
        /// security status not satisfied, because no secure messaging was set up.
        /// </summary>
        [Fact]
        public void ApdusReachTheChipWhichRefusesReadsWithoutSecureMessaging()
        {
            Assert.Equal("9000", Api.SendAPDU(Reader, new byte[] { 0, 0xA4, 4, 0x0C, 7, 0xA0, 0, 0, 2, 0x47, 0x10, 0x01 }));
            Assert.Equal("6A82", Api.SendAPDU(Reader, new byte[] { 0, 0xA4, 4, 0x0C, 7, 0xA0, 0, 0, 2, 0x47, 0x10, 0x02 }));
            Assert.Matches("^[0-9A-F]{16}9000$", Api.SendAPDU(Reader, new byte[] { 0, 0x84, 0, 0, 8 }));
            Assert.Equal("6982", Api.SendAPDU(Reader, new byte[] { 0, 0xB0, 0, 0, 4 }));

            // With the antenna off an APDU gets no answer and SendAPDU returns null. The antenna
            // is switched back on afterwards.
            Api.DeactivateAntenna(Reader);
            Assert.Null(Api.SendAPDU(Reader, new byte[] { 0, 0x84, 0, 0, 8 }));
            Api.ActivateAntenna(Reader);
        }
    }
}
