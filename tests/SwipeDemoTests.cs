using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Calrefen.EPass;
using SwipeDemo.Controller;
using SwipeDemo.Model;
using SwipeDemo.Utils;
using SwipeDemo.View;
using Xunit;

namespace Calrefen.Tests
{
    /// <summary>
    /// Starts SwipeDemo's MainController once, as the program does, on the stand-ins: EPassTests' copy of
    /// the ePass readers, a copy of the VCOM sample device, a DDA device folder, and socat pseudo-terminals
    /// for the serial ports of tests/App.config, fed through socat's input; on a private Xvfb when there
    /// is no display. The VCOM reader is one native state shared with VcomTests, so test collections run
    /// one at a time (xunit.runner.json).
    /// </summary>
    public class SwipeDemoFixture : IDisposable
    {
        internal readonly string Dir = Path.Combine(Path.GetTempPath(), "swipedemo-" + Guid.NewGuid().ToString("N"));
        /// <summary>Per port's config key, the socat whose input goes to the port.</summary>
        internal readonly Dictionary<string, Process> Ports = new Dictionary<string, Process>();
        /// <summary>The private Xvfb's shell, held so that its input is not closed by the finalizer.</summary>
        private readonly Process xvfb;

        public SwipeDemoFixture()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "dda/SwipeReader"));
            Directory.CreateDirectory(Path.Combine(Dir, "vcom"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/vcom/device/device.txt"), Path.Combine(Dir, "vcom/device.txt"));
            Environment.SetEnvironmentVariable("EPASS_READERS", EPassTests.Readers);
            Environment.SetEnvironmentVariable("VCOM_DEVICE", Path.Combine(Dir, "vcom"));
            Environment.SetEnvironmentVariable("DDA_DEVICES", Path.Combine(Dir, "dda"));
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                // Xvfb picks a free display and prints its number; it is ended when this process ends (closing the shell's input).
                // -noreset: a server that resets when its last client leaves drops the connections made meanwhile.
                xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"Xvfb -displayfd 1 -nolisten tcp -noreset 2>/dev/null & read _; kill $!\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            }
            foreach (string key in new[] { "ScannerPort", "BarcodeGunPort" })
            {
                File.Delete(Config.GetConfig(key));
                Ports[key] = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,wait-slave,link={Config.GetConfig(key)} stdio") { UseShellExecute = false, RedirectStandardInput = true });
                SwipeDemoTests.WaitFor(() => File.Exists(Config.GetConfig(key)));
            }

            MainController.MainForm = new formMain();
            Assert.NotNull(MainController.Instance);
        }

        public void Dispose()
        {
            MainController.Instance.Dispose();
            RfidThread.Instance.Stop();
            // socat ends at the end of its input (it may already have ended with the closed port).
            foreach (Process socat in Ports.Values)
                socat.StandardInput.Close();
            Directory.Delete(Dir, true);
        }
    }

    [Collection("ePass")]
    public class SwipeDemoTests : IClassFixture<SwipeDemoFixture>
    {
        private const string MrzLines = "P<UTOSAMPLE<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<<<\rC01X00T478UTO9003129F3501014<<<<<<<<<<<<<<08\r";
        private readonly SwipeDemoFixture fixture;
        private readonly formMain form = MainController.MainForm;
        private MainController Controller => MainController.Instance;
        private ScanDataSet Set => MainController.Instance.CurrentScanDataSet;

        public SwipeDemoTests(SwipeDemoFixture fixture)
        {
            this.fixture = fixture;
            WaitFor(() => form.DeviceConnected && form.DeviceSupportsEpass);
        }

        internal static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        private void Write(string portKey, string frame)
        {
            fixture.Ports[portKey].StandardInput.Write(frame);
            fixture.Ports[portKey].StandardInput.Flush();
        }

        private void ScanMrz(string mrz)
        {
            Controller.OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.Mrz, mrz, 0)));
        }

        [Fact]
        public void WindowShowsTheReaderStatesAndTheFirmware()
        {
            // The firmware label is set just after the connected state.
            WaitFor(() => form.Firmware == "Firmware VCOM-SIM 2.4.1");
            Assert.True(form.DeviceConnected);
            Assert.True(form.DeviceSupportsEpass);
        }

        [Fact]
        public void SitaFramesOfBothPortsReachTheDataSetAndTheMrzBecomesTheRfidKey()
        {
            Set.Delete(ScanDataTypes.Mrz);
            Set.Delete(ScanDataTypes.Bcr);
            Write("ScannerPort", "junk\u001C\u0002" + MrzLines + "\u0003\u001D");
            Write("BarcodeGunPort", "\u001E\u0002M1DESMARAIS/LUC\u0003\u001F");

            WaitFor(() => Set.Mrz != null && Set.Get(ScanDataTypes.Bcr) != null);
            Assert.Equal(MrzLines.Replace("\r", ""), Set.Mrz);
            Assert.Equal(Set.Mrz, Controller.RfidKey);
            Assert.Contains("M1DESMARAIS/LUC", Encoding.ASCII.GetString((byte[])Set.Get(ScanDataTypes.Bcr).Data));
        }

        [Fact]
        public void DocumentPlacedOnTheReaderIsReadWithTheOpticalMrzOrRefusedWithAnother()
        {
            string reader = Framework.Instance.GetPassportReaderList()[0];
            string buzzerLog = Path.Combine(fixture.Dir, "dda/SwipeReader/buzzer.log");
            Action place = () =>
            {
                lock (Sync.RfidReaderAccessMutex)
                    Framework.Instance.DeactivateAntenna(reader);
                Thread.Sleep(1000);
                lock (Sync.RfidReaderAccessMutex)
                    Framework.Instance.ActivateAntenna(reader);
            };

            ScanMrz(MrzLines.Replace("9003129", "9003139"));
            place();
            WaitFor(() => File.Exists(buzzerLog) && File.ReadAllText(buzzerLog).Contains("buzzer 0 high 500 low 100 duration 1700"));
            Assert.Null(Set.RfidMrz);

            ScanMrz(MrzLines.Replace('\r', '\n'));
            place();
            WaitFor(() => Set.Get(ScanDataTypes.RfidDg2) != null);
            Assert.Equal(Set.Mrz, Set.RfidMrz);
            Assert.IsAssignableFrom<Image>(Set.Get(ScanDataTypes.RfidDg2).Data);
            Assert.Contains("buzzer 0 high 500 low 0 duration 500", File.ReadAllText(buzzerLog));
        }

        [Fact]
        public void NewOpticalMrzThatDiffersFromTheChipsMakesTheChipDataStale()
        {
            string other = MrzLines.Replace("SAMPLE", "OTHERS");
            ScanMrz(other);
            Controller.OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.RfidDg1, Tools.PartitionStringInLines(MrzLines), 5)));

            ScanMrz(MrzLines);
            Assert.NotNull(Set.RfidMrz);
            ScanMrz(other);
            Assert.Null(Set.RfidMrz);
        }
    }
}
