/*
 * Runs the SwipeDemo controller and main form in this process and checks what the window and the
 * current scan data set show as device data arrives. SwipeDemoFixture prepares the device folders,
 * the environment variables, an X display when none is set, and socat pseudo-terminals at the
 * configured serial port paths. It then creates the main form once for the whole class. Tests feed
 * input in four ways: frames written into a socat's input, files written or moved in the device
 * folders, direct OnDataScanned calls, and antenna switching through Place. All tests share one
 * controller, one data set and the same folders, so each deletes the data it waits for and
 * restores whatever it moves or changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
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
        /// <summary>
        /// The "N" format gives a GUID as 32 hex digits, so separate runs get separate folders;
        /// Dispose deletes this one with everything in it.
        /// </summary>
        internal readonly string Dir = Path.Combine(Path.GetTempPath(), "swipedemo-" + Guid.NewGuid().ToString("N"));
        /// <summary>Per port's config key, the socat whose input goes to the port.</summary>
        internal readonly Dictionary<string, Process> Ports = new Dictionary<string, Process>();
        /// <summary>The private Xvfb's shell, held so that its input is not closed by the finalizer.</summary>
        private readonly Process xvfb;

        /// <summary>
        /// The folders, file copies and environment variables are all in place before the form and
        /// controller are created below, and so are the port links.
        /// </summary>
        public SwipeDemoFixture()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "dda/SwipeReader"));
            Directory.CreateDirectory(Path.Combine(Dir, "vcom"));
            // The relative path climbs three folders from the test output folder to the stubs
            // folder; the fixture moves only its own copy, never the source.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/vcom/device/device.txt"), Path.Combine(Dir, "vcom/device.txt"));
            Environment.SetEnvironmentVariable("EPASS_READERS", EPassTests.Readers);
            Environment.SetEnvironmentVariable("VCOM_DEVICE", Path.Combine(Dir, "vcom"));
            Environment.SetEnvironmentVariable("DDA_DEVICES", Path.Combine(Dir, "dda"));
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                // Xvfb picks a free display and prints its number; it is ended when this process ends (closing the shell's input).
                // -noreset: a server that resets when its last client leaves drops the connections made meanwhile.
                xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"Xvfb -displayfd 1 -nolisten tcp -noreset 2>/dev/null & read _; kill $!\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
                // With -displayfd 1, Xvfb writes the display number it chose to the shell's
                // output, so the first line read is that number and DISPLAY becomes ":" followed
                // by it.
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            }
            // Each configured serial port gets its own socat, kept in Ports under the config key
            // that Write takes.
            foreach (string key in new[] { "ScannerPort", "BarcodeGunPort" })
            {
                // Clears anything left at the configured path, such as a link from an earlier run,
                // so the wait below passes only once this socat has made its own link.
                File.Delete(Config.GetConfig(key));
                // socat opens a raw pseudo-terminal without echo, links it at the configured port
                // path and copies its standard input into it; wait-slave holds the transfer until
                // the other side is opened.
                Ports[key] = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,wait-slave,link={Config.GetConfig(key)} stdio") { UseShellExecute = false, RedirectStandardInput = true });
                // socat makes the link some time after it starts, so the loop waits for it before
                // starting the next port.
                SwipeDemoTests.WaitFor(() => File.Exists(Config.GetConfig(key)));
            }

            // Tests take the sample document off the ePass reader and put it back: the program has to have seen it first.
            bool seen = false;
            // The |= keeps seen true once any event reports a card present, even if a later event
            // reports it gone.
            EventHandler<RfidCardPresentEventArgs> present = (s, e) => seen |= e.RfidCardPresent;
            RfidThread.Instance.RfidCardPresent += present;
            // Once MainForm is set, MainController.Instance is required to exist; everything below
            // goes through it.
            MainController.MainForm = new formMain();
            Assert.NotNull(MainController.Instance);
            // Setup finishes only once the program has seen the document on the ePass reader,
            // which Place relies on, and the DDA reader is connected.
            SwipeDemoTests.WaitFor(() => seen && DDADev_SwipeReader.Instance.IsConnected());
            // Removed so that this handler does not stay on the shared RfidThread after setup.
            RfidThread.Instance.RfidCardPresent -= present;
        }

        public void Dispose()
        {
            // The controller and the reader thread are stopped before the socat inputs are closed
            // and before the folder with the device copies is deleted.
            MainController.Instance.Dispose();
            RfidThread.Instance.Stop();
            // socat ends at the end of its input (it may already have ended with the closed port).
            foreach (Process socat in Ports.Values)
                socat.StandardInput.Close();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The "ePass" collection groups this class with any other of that name, so none of their tests
    /// run in parallel with these; the fixture is built once and shared by every test here.
    /// </summary>
    [Collection("ePass")]
    public class SwipeDemoTests : IClassFixture<SwipeDemoFixture>
    {
        /// <summary>
        /// Two MRZ lines of 44 characters, each ended by '\r'; the data set's Mrz holds them
        /// without the '\r's, as the tests compare.
        /// </summary>
        private const string MrzLines = "P<UTOSAMPLE<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<<<\rC01X00T478UTO9003129F3501014<<<<<<<<<<<<<<08\r";
        private static readonly string Stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs");
        private readonly SwipeDemoFixture fixture;
        /// <summary>
        /// Read each time a test instance is created, which happens after the fixture's constructor
        /// has set MainForm.
        /// </summary>
        private readonly formMain form = MainController.MainForm;
        private MainController Controller => MainController.Instance;
        private ScanDataSet Set => MainController.Instance.CurrentScanDataSet;
        /// <summary>
        /// The DDA reader writes one line per beep into its device folder; Beeps counts these lines
        /// by how they end.
        /// </summary>
        private string BuzzerLog => Path.Combine(fixture.Dir, "dda/SwipeReader/buzzer.log");

        /// <summary>
        /// xunit makes a new instance for every test, so each test first waits for the device and
        /// ePass support, for example after an earlier test unplugged something.
        /// </summary>
        public SwipeDemoTests(SwipeDemoFixture fixture)
        {
            this.fixture = fixture;
            WaitFor(() => form.DeviceConnected && form.DeviceSupportsEpass);
        }

        /// <summary>Polls for up to a minute (a slow machine), then asserts.</summary>
        internal static void WaitFor(Func<bool> condition)
        {
            // 600 polls of 100 ms make the minute; the assertion checks the condition once more,
            // so a condition that turns true just after the last poll still passes.
            for (int i = 0; i < 600 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>The texts the window shows.</summary>
        private string Window() => string.Join("\n", form.Controls[0].Controls.Cast<Control>().Select(c => c.Text));

        /// <summary>
        /// Flush is needed because StandardInput is buffered; without it the frame may never reach
        /// the pseudo-terminal while the test waits.
        /// </summary>
        private void Write(string portKey, string frame)
        {
            fixture.Ports[portKey].StandardInput.Write(frame);
            fixture.Ports[portKey].StandardInput.Flush();
        }

        private void ScanMrz(string mrz)
        {
            // Hands the MRZ straight to the controller's handler, without going through a port;
            // for chip data the window shows the last argument as milliseconds (see the test that
            // passes 5).
            Controller.OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.Mrz, mrz, 0)));
        }

        /// <summary>
        /// An empty string matches every line, so Beeps("") is the total count; a missing log
        /// counts as 0.
        /// </summary>
        private int Beeps(string timings) => File.Exists(BuzzerLog) ? File.ReadAllLines(BuzzerLog).Count(l => l.EndsWith(timings)) : 0;

        /// <summary>
        /// Takes the document off the ePass reader (antenna off), runs the action, and puts it back; returns once the
        /// program has handled the document: its RfidThread handlers run in turn, so the one added here runs last.
        /// </summary>
        private void Place(Action whileOff = null)
        {
            // The first reader of the list is the one whose antenna is switched and whose chip.txt
            // ChipMrzIsSplitInLinesByDocumentFormat edits.
            string reader = Framework.Instance.GetPassportReaderList()[0];
            // Stays null until the first event, so the waits below react only to events raised
            // after the handler was added.
            bool? present = null;
            EventHandler<RfidCardPresentEventArgs> seen = (s, e) => present = e.RfidCardPresent;
            RfidThread.Instance.RfidCardPresent += seen;
            try
            {
                // The antenna calls are made under the program's reader lock, so they do not
                // interleave with the program's own reader accesses.
                lock (Sync.RfidReaderAccessMutex)
                    Framework.Instance.DeactivateAntenna(reader);
                // The program must register the removal first; otherwise the present event below
                // would not be a new placement.
                WaitFor(() => present == false);
                whileOff?.Invoke();
                lock (Sync.RfidReaderAccessMutex)
                    Framework.Instance.ActivateAntenna(reader);
                WaitFor(() => present == true);
            }
            finally
            {
                // Removed in finally, so a failed wait does not leave this handler on the shared
                // RfidThread.
                RfidThread.Instance.RfidCardPresent -= seen;
            }
        }

        /// <summary>
        /// The connected state and the firmware label follow whether the VCOM device file exists.
        /// Renaming it to .away unplugs the device, and renaming it back returns it with the same
        /// firmware.
        /// </summary>
        [Fact]
        public void VcomDeviceAppearingAndDisappearingSwitchesTheStateAndTheFirmware()
        {
            string device = Path.Combine(fixture.Dir, "vcom/device.txt"), away = device + ".away";
            // The firmware label is set just after the connected state.
            WaitFor(() => form.Firmware == "Firmware VCOM-SIM 2.4.1");
            Assert.StartsWith("Swipe reader\nconnected\n", Window());
            File.Move(device, away);
            try
            {
                WaitFor(() => !form.DeviceConnected && form.Firmware == "");
                Assert.StartsWith("Swipe reader\nnot connected\n", Window());
            }
            finally
            {
                // Restored even on failure, so later tests and the fixture keep a device.
                File.Move(away, device);
            }
            WaitFor(() => form.DeviceConnected && form.Firmware == "Firmware VCOM-SIM 2.4.1");
            // After the device reconnects, the ePass reader state is back to ready as well.
            Assert.Contains("ePass reader\nready", Window());
        }

        [Fact]
        public void DdaDeviceShowsMrzAndTrackAndScannerFramesAreDroppedWhileItIsUnplugged()
        {
            string device = Path.Combine(fixture.Dir, "dda/SwipeReader"), away = Path.Combine(fixture.Dir, "SwipeReader");
            // The DDA reader takes its data from files named ocr and msr in its folder; DORA
            // instead of ANNA tells this MRZ apart from the one other tests scan.
            File.WriteAllText(Path.Combine(device, "ocr"), MrzLines.Replace("ANNA", "DORA"));
            File.WriteAllText(Path.Combine(device, "msr"), "%B4111111111111111^MUSTERMANN/ERIKA^2912101?");
            // The window shows the data just after the data set holds it.
            WaitFor(() => Window().Contains("MRZ\nP<UTOSAMPLE<<DORA<MARIA") && Window().Contains("MSR track\n%B4111111111111111^MUSTERMANN/ERIKA^2912101?\n"));
            Assert.Equal(MrzLines.Replace("ANNA", "DORA").Replace("\r", ""), Set.Mrz);
            // The stored track is wrapped as 0x02, the track, 0x03 and a zero byte.
            Assert.Contains("\u0002%B4111111111111111^MUSTERMANN/ERIKA^2912101?\u0003\0", Encoding.ASCII.GetString((byte[])Set.Get(ScanDataTypes.Msr).Data));

            // The handler added here runs after the program's.
            bool handled = false;
            EventHandler<Scanner.SitaFrameReceivedEventArgs> seen = (s, e) => handled = true;
            // Moving the whole folder out of dda unplugs the reader. The handler is added only
            // once the window shows the reader disconnected, so handled marks a frame that arrived
            // while it was unplugged.
            Directory.Move(device, away);
            try
            {
                WaitFor(() => !form.DeviceConnected);
                Scanner.SitaFrameReceived += seen;
                // A barcode frame of the same shape is shown after reconnection below, so only the
                // unplugged state keeps DROPPED out of the window.
                Write("ScannerPort", "\u001E\u0002DROPPED\u0003\u001F");
                WaitFor(() => handled);
                Assert.DoesNotContain("DROPPED", Window());
            }
            finally
            {
                Scanner.SitaFrameReceived -= seen;
                // The folder is moved back even on failure, so later tests and Dispose find it.
                Directory.Move(away, device);
            }
            WaitFor(() => form.DeviceConnected);
            // This frame shows that the port still delivers after reconnection.
            Write("ScannerPort", "\u001E\u0002TAKEN\u0003\u001F");
            WaitFor(() => Window().Contains("Barcode\nTAKEN"));
        }

        [Fact]
        public void SitaFramesOfBothPortsShowByKindAndTheMrzBecomesTheRfidKey()
        {
            // The shared set may still hold these values from earlier tests; deleting them means
            // the wait below passes only on data from this write.
            Set.Delete(ScanDataTypes.Mrz);
            Set.Delete(ScanDataTypes.Msr);
            // One write holds leading junk, an MRZ frame (0x1C … 0x1D) and a track frame (0x0E …
            // 0x0F); the junk before the first start byte is skipped and both frames are taken.
            Write("ScannerPort", "junk\u001C\u0002" + MrzLines + "\u0003\u001D\u000E\u0002;4111111111111111=2912?\u0003\u000F");
            WaitFor(() => Set.Mrz != null && Set.Get(ScanDataTypes.Msr) != null);
            Assert.Equal(MrzLines.Replace("\r", ""), Set.Mrz);
            Assert.Equal(Set.Mrz, Controller.RfidKey);
            // The track's payload: the frame without its first byte, its last byte made 0.
            Assert.Equal("\u0002;4111111111111111=2912?\u0003\0", Encoding.ASCII.GetString((byte[])Set.Get(ScanDataTypes.Msr).Data));

            // The barcode frame (0x1E … 0x1F) is taken from either port. Unlike the track, its
            // stored data is the whole frame, and the port name in the text tells which write was
            // shown.
            foreach (string port in new[] { "ScannerPort", "BarcodeGunPort" })
            {
                Write(port, "\u001E\u0002M1DESMARAIS/LUC " + port + "\u0003\u001F");
                WaitFor(() => Window().Contains("Barcode\nM1DESMARAIS/LUC " + port + "\n"));
                Assert.Equal("\u001E\u0002M1DESMARAIS/LUC " + port + "\u0003\u001F", Encoding.ASCII.GetString((byte[])Set.Get(ScanDataTypes.Bcr).Data));
            }
            // Barcodes do not replace the MRZ: the window still shows it, split into its lines.
            Assert.Contains("MRZ\nP<UTOSAMPLE<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<<<\nC01X00T478UTO9003129F3501014<<<<<<<<<<<<<<08\n", Window());
        }

        [Fact]
        public void FrameWithAWrongEndByteIsDroppedAtTheNextFramesStart()
        {
            Set.Delete(ScanDataTypes.Mrz);
            // BROKEN opens like an MRZ frame but ends with 0x1F. The next 0x1C starts a new frame,
            // so BROKEN is dropped and only the following MRZ is stored.
            Write("ScannerPort", "\u001C\u0002BROKEN\u001F\u001C\u0002" + MrzLines + "\u0003\u001D");
            // The key is set just after the data set holds the MRZ.
            WaitFor(() => Set.Mrz != null && Controller.RfidKey == Set.Mrz);
            Assert.Equal(MrzLines.Replace("\r", ""), Set.Mrz);
        }

        [Fact]
        public void DocumentPlacedOnTheReaderIsReadWithTheOpticalMrzOrRefusedWithAnother()
        {
            // These counts are baselines, because the log keeps beeps from earlier tests. The
            // asserts show the first pattern follows a successful chip read and the second a
            // refused one.
            int good = Beeps("high 500 low 0 duration 500"), bad = Beeps("high 500 low 100 duration 1700");
            // One digit of the second line differs from the chip's MRZ, so the read is refused:
            // one refusal beep, no good beep, no chip MRZ and empty chip fields.
            ScanMrz(MrzLines.Replace("9003129", "9003139"));
            Place();
            Assert.Equal(bad + 1, Beeps("high 500 low 100 duration 1700"));
            Assert.Equal(good, Beeps("high 500 low 0 duration 500"));
            Assert.Null(Set.RfidMrz);
            Assert.Contains("Chip MRZ\n\nChip face\n", Window());

            // The chip's own MRZ, with '\n' between its lines, is accepted as the key; the read
            // adds two good beeps and puts the face image in RfidDg2.
            ScanMrz(MrzLines.Replace('\r', '\n'));
            Place();
            Assert.Equal(Set.Mrz, Set.RfidMrz);
            Assert.IsAssignableFrom<Image>(Set.Get(ScanDataTypes.RfidDg2).Data);
            Assert.Equal(good + 2, Beeps("high 500 low 0 duration 500"));
            // Each chip label carries its read time in milliseconds, matched by \d+ because it
            // varies from run to run.
            Assert.Matches("Chip MRZ \\(\\d+ ms\\)\nP<UTOSAMPLE<<ANNA<MARIA<{21}\nC01X00T478UTO9003129F3501014<{14}08\nChip face \\(\\d+ ms\\)", Window());
        }

        [Fact]
        public void EPassReaderGoingAwayShowsNotConnectedAndReadyAgainWhenBack()
        {
            // Moving the readers' folder takes away every reader in it; finally moves it back for
            // the tests that follow.
            string away = EPassTests.Readers + ".away";
            try
            {
                // Under the lock, the program still holds the reader that has gone.
                lock (Sync.RfidReaderAccessMutex)
                {
                    // The folder is moved while the program is kept off the reader, and the check
                    // straight after already finds no passport.
                    Directory.Move(EPassTests.Readers, away);
                    Assert.False(EPassController.GetInstance().IsPassportPresent());
                }
                WaitFor(() => Window().Contains("ePass reader\nnot connected"));
            }
            finally
            {
                Directory.Move(away, EPassTests.Readers);
            }
            WaitFor(() => Window().Contains("ePass reader\nready"));
            ScanMrz(MrzLines);
            // With the chip MRZ cleared, the equality after Place proves that a read was made
            // after the reader came back.
            Set.Delete(ScanDataTypes.RfidDg1);
            Place();
            Assert.Equal(Set.Mrz, Set.RfidMrz);
        }

        [Fact]
        public void ChipMrzIsSplitInLinesByDocumentFormat()
        {
            // The MRZ1=, MRZ2= … lines of this file give the chip's MRZ; the original text is kept
            // so that finally can restore it.
            string chip = Path.Combine(EPassTests.Readers, Framework.Instance.GetPassportReaderList()[0], "chip.txt");
            string sample = File.ReadAllText(chip);
            // The same holder's data in three layouts: three lines of 30 characters, two lines of
            // 36, and the two lines of 44 of MrzLines.
            var formats = new[]
            {
                new[] { "I<UTOD231458907<<<<<<<<<<<<<<<", "7408122F1204159UTO<<<<<<<<<<<6", "ERIKSSON<<ANNA<MARIA<<<<<<<<<<" },
                new[] { "I<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<", "D231458907UTO7408122F1204159<<<<<<<6" },
                MrzLines.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries),
            };
            try
            {
                foreach (string[] lines in formats)
                {
                    ScanMrz(string.Join("\r", lines));
                    // While the document is off the reader, the chip file is rewritten: first the
                    // new MRZn= lines, numbered from 1, then the sample with its own MRZ lines
                    // removed by the multiline regex.
                    Place(() => File.WriteAllText(chip, string.Join("", lines.Select((line, i) => $"MRZ{i + 1}={line}\n")) + Regex.Replace(sample, "^MRZ.*\n", "", RegexOptions.Multiline)));
                    // DG1 comes back split into the layout's lines, joined by Environment.NewLine.
                    Assert.Equal(string.Join(Environment.NewLine, lines), Set.Get(ScanDataTypes.RfidDg1).Data);
                }
            }
            finally
            {
                // Restoring also goes through Place, so the program reads the original chip again
                // before the next test.
                Place(() => File.WriteAllText(chip, sample));
            }
        }

        [Fact]
        public void NoChipReadWithoutAKeyOrWithScanRfidOff()
        {
            ScanMrz(MrzLines);
            Set.Delete(ScanDataTypes.RfidDg1);
            // Beeps("") counts every beep, so any chip read attempt in this test would change it.
            int beeps = Beeps("");
            // With an empty key, placing the document starts no read.
            Controller.RfidKey = "";
            Place();
            // ScanRfid is a shared setting, so finally switches it back on for later tests; with
            // it off, even a valid key reads nothing.
            Scanner.Settings.ScanRfid = false;
            try
            {
                Controller.RfidKey = Set.Mrz;
                Place();
            }
            finally
            {
                Scanner.Settings.ScanRfid = true;
            }
            Assert.Null(Set.RfidMrz);
            Assert.Equal(beeps, Beeps(""));
        }

        [Fact]
        public void NewOpticalMrzThatDiffersFromTheChipsMakesTheChipDataStale()
        {
            string other = MrzLines.Replace("SAMPLE", "OTHERS");
            ScanMrz(other);
            // The chip's DG1 for MrzLines arrives while the optical MRZ is the differing one; the
            // 5 shows as "(5 ms)" in the window.
            Controller.OnDataScanned(this, new DataScanEventArgs(new ScanData(ScanDataTypes.RfidDg1, Tools.PartitionStringInLines(MrzLines), 5)));

            ScanMrz(MrzLines);
            // Once the optical MRZ matches the chip's, the chip MRZ is shown; scanning the other
            // MRZ again clears it and empties the chip fields.
            Assert.NotNull(Set.RfidMrz);
            Assert.Contains("Chip MRZ (5 ms)\nP<UTOSAMPLE", Window());
            ScanMrz(other);
            Assert.Null(Set.RfidMrz);
            Assert.Contains("Chip MRZ\n\nChip face\n", Window());
        }

        [Fact]
        public void InsertedChipCardShowsItsAtr()
        {
            string card = Path.Combine(Stubs, "card/card.txt");
            // Substring(4) drops the "ATR=" prefix of the card file's line.
            string atr = File.ReadLines(card).First(line => line.StartsWith("ATR=")).Substring(4);
            // The card file path is quoted so that it reaches vcard as one argument; using
            // disposes the Process after finally has killed it.
            using (Process vcard = Process.Start(new ProcessStartInfo(Path.Combine(Stubs, "card/vcard"), "\"" + card + "\"") { UseShellExecute = false }))
            {
                try
                {
                    WaitFor(() => Window().Contains("Chip card ATR\n" + atr + "\n"));
                    Assert.Equal(atr, Set.Get(ScanDataTypes.Chip).Data);
                }
                finally
                {
                    vcard.Kill();
                }
            }
        }
    }
}
