/*
 * Checks the VCOM reader API against a copy of the sample device. Each test instance copies
 * device.txt into its own temp folder, points VCOM_DEVICE at it and opens the reader; Dispose
 * closes the reader and deletes the folder. Operations that change the reader add lines to
 * vcom.log in that folder, and the tests read the log back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calrefen.SwipeReaderVcomAPI;
using Xunit;
using V = Calrefen.SwipeReaderVcomAPI.MPR8200Vcom_ApiIntf;

namespace Calrefen.Tests
{
    // The reader is one native state: every VCOM test lives in this class, so none run in parallel.
    // Each test opens a fresh copy of the sample device from stubs/vcom/device.
    public class VcomTests : IDisposable
    {
        /// <summary>
        /// VComOpen succeeds only with both ids as given; changing either one by one makes it fail.
        /// </summary>
        private const int VendorId = 0x1234, ProductId = 0x8200;
        private readonly string device = Path.Combine(Path.GetTempPath(), "vcom-" + Guid.NewGuid().ToString("N"));

        public VcomTests()
        {
            Directory.CreateDirectory(device);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/vcom/device/device.txt"), Path.Combine(device, "device.txt"));
            // Set before VComOpen, so the reader opens this test's own copy.
            Environment.SetEnvironmentVariable("VCOM_DEVICE", device);
            Assert.True(V.VComOpen(VendorId, ProductId));
        }

        public void Dispose()
        {
            V.VComClose();
            Directory.Delete(device, true);
        }

        /// <summary>
        /// File.ReadAllText throws if the reader has not written a log yet.
        /// </summary>
        private string Log => File.ReadAllText(Path.Combine(device, "vcom.log"));

        [Fact]
        public void OpenReaderGivesFirmwareAndApiVersion()
        {
            Assert.True(V.VComIsOpen());
            using (var firmware = new TFwInfo())
            using (var api = new TAPIInfo())
            {
                Assert.True(V.VComGetFirmwareVersion(firmware));
                Assert.Equal("VCOM-SIM 2.4.1", firmware.Version);
                Assert.True(V.VComGetAPIVersion(api));
                Assert.Equal(V.API_VERSION, api.Version);
                Assert.Equal(V.API_NUMBER, api.Number);
            }
            Assert.True(V.VComClose());
            Assert.False(V.VComIsOpen());
        }

        [Fact]
        public void LedColourIsSetAndLogged()
        {
            Assert.True(V.VComSetLedIndicator(V.LED_RED));
            Assert.True(V.VComGetLedIndicator(out int led));
            Assert.Equal(V.LED_RED, led);
            // One past LED_WHITE is refused and leaves no log line, as the single-line log shows.
            Assert.False(V.VComSetLedIndicator(V.LED_WHITE + 1));
            Assert.Equal("led RED\n", Log);
        }

        [Fact]
        public void BuzzerIsLogged()
        {
            Assert.True(V.VComUseBuzzerIndicator(V.Buzzer_DOUBLE_BEEP));
            Assert.Equal("buzzer DOUBLE_BEEP\n", Log);
        }

        [Fact]
        public void GroupsComeFromTheDeviceAndCanBeChangedAndDeleted()
        {
            Assert.True(V.VComGetGroupCount(out int count));
            Assert.Equal(3, count);
            // The sample device has groups 1 to 3: group 3 can be made active, while 4 fails and
            // sets the last result code to RC_ERROR.
            Assert.True(V.VComSetActiveGroup(3));
            Assert.True(V.VComGetActiveGroup(out int active));
            Assert.Equal(3, active);
            Assert.False(V.VComSetActiveGroup(4));
            Assert.Equal(V.RC_ERROR, V.VComGetLastResultCode());
            // After the configuration is deleted, the count is 0 and group 1 can no longer be
            // read.
            Assert.True(V.VComDeleteConfig());
            V.VComGetGroupCount(out count);
            Assert.Equal(0, count);
            Assert.False(V.VComGetGroupComment(1, "        "));
            Assert.Equal("active group 3\nconfiguration deleted\n", Log);
        }

        private class Recorder : DebugHandler
        {
            public List<string> Events = new List<string>();
            public override void OnEvent(int Timestamp, string Domain, int Level, string Function, string Temp) => Events.Add(Level + " " + Function + ": " + Temp);
        }

        [Fact]
        public void DebugHandlerHearsEachOperationUpToItsLevel()
        {
            var recorder = new Recorder();
            try
            {
                // At level 1, only level-1 events reach the handler: the LED call adds none and
                // the failing group call adds one. At level 2, the group comment read is heard
                // too.
                V.SetupDebugHandler(recorder, 1);
                V.VComSetLedIndicator(V.LED_BLUE);
                V.VComSetActiveGroup(9);
                V.SetupDebugHandler(recorder, 2);
                V.VComGetGroupComment(2, new string(' ', 32));
                // A handler that the caller keeps no reference to still hears the reader after a collection.
                new Action(() => V.SetupDebugHandler(new Recorder { Events = recorder.Events }, 1))();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                V.VComSetActiveGroup(9);
            }
            finally
            {
                // Detaches the handler so that later tests run without it.
                V.SetupDebugHandler(null, 0);
            }
            Assert.Equal(new[] { "1 VComSetActiveGroup: no group 9", "2 VComGetGroupComment: group 2: ID card MRZ", "1 VComSetActiveGroup: no group 9" }, recorder.Events);
            GC.KeepAlive(recorder);
        }

        [Fact]
        public void CallsOnAClosedReaderFail()
        {
            V.VComClose();
            // Resets the last error, so the RC_ERROR below comes from the failing call.
            V.VComSetLastError(V.RC_SUCCESS, "");
            Assert.False(V.VComSetLedIndicator(V.LED_GREEN));
            Assert.Equal(V.RC_ERROR, V.VComGetLastResultCode());
            Assert.False(V.VComUseBuzzerIndicator(V.Buzzer_SINGLE_BEEP));
            using (var firmware = new TFwInfo())
                Assert.False(V.VComGetFirmwareVersion(firmware));
            // Calls that fail write nothing to the log.
            Assert.False(File.Exists(Path.Combine(device, "vcom.log")));
        }

        [Fact]
        public void WrongVendorOrProductIdDoesNotOpen()
        {
            V.VComClose();
            Assert.False(V.VComOpen(VendorId, ProductId + 1));
            Assert.False(V.VComOpen(VendorId + 1, ProductId));
            Assert.False(V.VComIsOpen());
        }

        [Fact]
        public void NullInfoThrowsArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(() => V.VComGetAPIVersion(null));
            Assert.Throws<ArgumentNullException>(() => V.VComGetFirmwareVersion(null));
            // The null checks throw without closing the reader.
            Assert.True(V.VComIsOpen());
        }
    }
}
