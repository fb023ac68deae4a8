/*
 * Drives the API 3 Processor and SimpleProcessor against the reader folders that EPassTests
 * builds. Its static constructor runs when this class first reads EPassTests.Readers. Each test
 * instance sets EPASS_READERS, initializes Api and resets the global settings to full
 * authentication and all files, and Dispose terminates Api. Tests cover whole Perform runs,
 * per-processor settings overriding the globals, step-by-step commands, MRZ rules, wrong keys, and
 * forged or inconsistent chip data. The Collection attribute runs them serially with EPassTests,
 * because both use the process-wide environment variable.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Calrefen.ePass;
using Xunit;

namespace Calrefen.Tests
{
    /// <summary>
    /// API 3 processors (Calrefen.ePass): Processor and SimpleProcessor reading the ePass stand-in's
    /// sample document with EPassTests' readers, their step commands, settings and MRZ rules.
    /// </summary>
    [Collection("ePass")]
    public class ProcessorTests : IDisposable
    {
        /// <summary>
        /// Reader and Mrz are compile-time constants taken from EPassTests; LicenceKey is the same
        /// BAP key used in BapReadsTheDrivingLicenceFace.
        /// </summary>
        private const string Reader = EPassTests.Reader, Mrz = EPassTests.Mrz, LicenceKey = "D1UTO12345678901234567890ABCDE";

        public ProcessorTests()
        {
            // Reading EPassTests.Readers, a static readonly field, triggers EPassTests' static
            // constructor, so the reader folders exist even if only this class runs.
            Environment.SetEnvironmentVariable("EPASS_READERS", EPassTests.Readers);
            Api.Initialize();
            // These globals are the baseline a Processor uses unless it sets its own
            // DoAuthentications or ReadMRTDFiles.
            Api.Settings.DoAuthentications = AuthenticationType.FULL;
            Api.Settings.ReadMRTDFiles = MRTDFileFlag.ALL;
        }

        public void Dispose()
        {
            Api.SetMrzRules("");
            Api.Terminate();
        }

        [Fact]
        public void ProcessorFillsTheSectionsFromThePassport()
        {
            using (var p = new Processor(Reader))
            {
                // PACE succeeds here, so BAC is reported NotPerformed even though FULL is set
                // globally.
                Assert.True(p.Perform(PerformScenario.Default, Mrz));
                Assert.Equal(Reader, p.Readername);
                Assert.Equal(ApplicationType.MRTD, p.Session.AppSelected);
                Assert.Equal(PerformResult.Succeeded, p.Session.PACE);
                Assert.Equal(PerformResult.Succeeded, p.Session.PassiveAuthentication);
                Assert.Equal(PerformResult.NotPerformed, p.Session.BAC);
                Assert.False(p.ChipInfo.ActiveAuthenticationAvailable);
                Assert.Equal("1.7", p.CommonData.LDSVersion);
                // DatagroupList is the comma-joined form of the four groups named in COM.
                Assert.Equal("1,2,11,12", p.CommonData.DatagroupList);

                var hashes = p.DocumentSecurity.DatagroupHashes.HashInfos.ToList();
                // Datagroup is nullable, hence the int? array; entries come in ascending group
                // order.
                Assert.Equal(new int?[] { 1, 2, 11, 12 }, hashes.Select(h => h.Datagroup));
                Assert.All(hashes, h => Assert.Equal(DatagroupHashMatchType.Match, h.Match));
                Assert.Equal("CN=Sample Document Signer,O=Sample,C=UT", p.DocumentSecurity.DSCertificate.Subject);
                Assert.Equal(ValidityCheckType.Valid, p.DocumentSecurity.Validity.Result);
                Assert.Equal(ValidationResult.Valid, p.Validations.ChipDataAuthenticity);
                Assert.Equal(ValidationResult.Valid, p.Validations.CrossCheckMRZ);

                MRZData mrz = p.MRZData;
                Assert.Equal(Mrz, mrz.MRZ);
                Assert.Equal("C01X00T47", mrz.DocumentNumber);
                // Worked check digit: C01X00T47 with C=12, X=33, T=29 and weights 7,3,1 repeating
                // gives 84+0+1+231+0+0+203+12+7=538, so the digit is 8.
                Assert.Equal("8", mrz.DocumentNumberChecksumCalculated);
                Assert.Equal("1990-03-12", mrz.BirthDateIso);
                // Given names come first and are separated by spaces, unlike
                // PersonalDetails.FullName below, which keeps the MRZ filler form.
                Assert.Equal("ANNA MARIA SAMPLE", mrz.FullName);
                // 0x61 is the ICAO 9303 tag that opens DG1, so EF.DG01 holds the raw file
                // including its tag.
                Assert.Equal(new byte[] { 0x61 }, p.EF.DG01.Take(1));
                using (Image face = p.BiometricFace.Image)
                    Assert.Equal(new Size(90, 120), face.Size);
                Assert.Equal("SAMPLE<<ANNA<MARIA", p.PersonalDetails.FullName);
                // GetString is zero-based: index 1 is the second other name.
                Assert.Equal("MUSTER<<ANNA", p.PersonalDetails.OtherNames.GetString(1));
                Assert.Equal("PS-0042", p.DocumentDetails.PersonalizationDeviceSN);
                Assert.Null(p.DLData);
            }
        }

        [Fact]
        public void TheLicenceKeyOpensTheDrivingLicenceInTheMrtdDlScenario()
        {
            using (var p = new Processor())
            {
                // In MRTD_DL the licence key fails PACE but opens the EUDL application through
                // BAP, so licence data is filled and MRZ data stays null.
                Assert.True(p.Perform(PerformScenario.MRTD_DL, LicenceKey));
                Assert.Equal(PerformResult.Failed, p.Session.PACE);
                Assert.Equal(PerformResult.Succeeded, p.Session.BAP);
                Assert.Equal(ApplicationType.EUDL, p.Session.AppSelected);
                Assert.Equal("SAMPLE", p.DLData.FamilyName);
                Assert.Equal("2035-01-01", p.DLData.DateOfExpiryIso);
                Assert.Equal("BE", p.EUDLTextElements.Categories.GetString(2));
                Assert.NotNull(p.BiometricFace.Data);
                Assert.Null(p.MRZData);
            }
        }

        [Fact]
        public void SimpleProcessorSetsTheFlatKeys()
        {
            using (var p = new SimpleProcessor(Reader))
            {
                // The key is only the second MRZ line; ImgConversion makes the processor also fill
                // the converted face fields read below.
                Assert.True(p.Perform(PerformScenario.Default, PerformOptionType.ImgConversion, Mrz.Substring(44)));
                Assert.Equal(Mrz, p.MRZ);
                Assert.Equal(PerformResult.Succeeded, p.PACE);
                // These are counts, not lists: COM and SOD each name four groups.
                Assert.Equal(4, p.DatagroupsCOM);
                Assert.Equal(4, p.DatagroupsSOD);
                Assert.Equal("CN=Sample Document Signer,O=Sample,C=UT", p.DSCertificateInfo);
                Assert.Equal(p.GetDGHashStored(2), p.GetDGHashComputed(2));
                Assert.Equal(1, p.GetDGHashMatch(11));
                // 0x60 is the ICAO 9303 tag that opens EF.COM.
                Assert.Equal(0x60, p.GetEF("COM")[0]);
                Assert.Equal(ImageFormat.JPG, p.BiometricFaceImgFormat);
                using (Image face = p.BiometricFaceImageConverted)
                    Assert.Equal(new Size(90, 120), face.Size);
                // The converted bytes start with the PNG signature, 0x89 then 'P', while the
                // stored face format stays JPG.
                Assert.Equal(new byte[] { 0x89, (byte)'P' }, p.BiometricFaceImgConverted.Take(2));
                Assert.Equal(ItemType.None, p.GetType("Session"));
            }
        }

        [Fact]
        public void ChipAndActiveAuthenticationFollowTheAccessProtocol()
        {
            // The variable is left changed here; the next test's constructor resets it.
            Environment.SetEnvironmentVariable("EPASS_READERS", EPassApi2Tests.Readers);
            using (var p = new Processor(EPassApi2Tests.Eac))
            {
                // This per-processor value replaces the global FULL; TA is not requested, so it
                // stays NotPerformed while AA and CA succeed.
                p.DoAuthentications = AuthenticationType.BAC | AuthenticationType.AA | AuthenticationType.CA;
                Assert.True(p.Perform(PerformScenario.Default, Mrz));
                Assert.Equal(PerformResult.Succeeded, p.Session.ActiveAuthentication);
                Assert.Equal(PerformResult.Succeeded, p.Session.ChipAuthentication);
                Assert.Equal(ValidationResult.Valid, p.Validations.ChipAuthenticity);
                Assert.Equal(PerformResult.NotPerformed, p.Session.TerminalAuthentication);
                Assert.Equal(EACVersion.Version1, p.ChipInfo.ChipAuthenticationVersion);
                Assert.Equal(EACVersion.Version1, p.ChipInfo.TerminalAuthenticationVersion);
                Assert.Equal("3B8C80015055534D4F4E4550415353AB", BitConverter.ToString(p.ATR).Replace("-", ""));
            }
        }

        [Fact]
        public void StepCommandsConnectSelectAuthenticateReadAndSendApdus()
        {
            using (var p = new Processor(Reader))
            {
                // Selecting an application fails until a connection is made.
                Assert.False(p.SelectApp(ApplicationType.MRTD));
                Assert.True(p.Connection(ConnectionType.ConnectShared));
                Assert.False(p.SelectApp(ApplicationType.BEID));
                Assert.True(p.SelectApp(ApplicationType.MRTD));
                // Before authentication a GET CHALLENGE (INS 0x84) is accepted but a READ BINARY
                // (INS 0xB0) is not.
                Assert.True(p.SendAPDU(new byte[] { 0, 0x84, 0, 0, 8 }));
                Assert.False(p.SendAPDU(new byte[] { 0, 0xB0, 0, 0, 4 }));
                Assert.False(p.Read(MRTDFileFlag.DG01));
                Assert.False(p.Authenticate(AuthenticationType.BAC, Mrz.Replace("9003129", "9003139")));
                Assert.True(p.Authenticate(AuthenticationType.BAC, Mrz));
                // Read fetches only the requested files, so without DG02 and SOD the face and
                // document security stay null.
                Assert.True(p.Read(MRTDFileFlag.DG01 | MRTDFileFlag.EFCOM));
                Assert.Equal(PerformResult.Succeeded, p.Session.BAC);
                Assert.Equal("C01X00T47", p.MRZData.DocumentNumber);
                Assert.Null(p.BiometricFace);
                Assert.Null(p.DocumentSecurity);
                // After DisconnectReset, further reads fail.
                Assert.True(p.Connection(ConnectionType.DisconnectReset));
                Assert.False(p.Read(MRTDFileFlag.DG02));
            }
        }

        [Fact]
        public void ProcessorSettingsOverrideTheGlobalOnes()
        {
            // The globals are narrowed to BAC and two files, and this Processor has no values of
            // its own yet, so it uses them.
            Api.Settings.ReadMRTDFiles = MRTDFileFlag.DG01 | MRTDFileFlag.EFCOM;
            Api.Settings.DoAuthentications = AuthenticationType.BAC;
            using (var p = new Processor(Reader))
            {
                // With Key set as a property, Perform runs without a key argument, and the second
                // Perform reuses it.
                p.Key = Mrz;
                Assert.True(p.Perform(PerformScenario.Default));
                Assert.Equal(PerformResult.Succeeded, p.Session.BAC);
                Assert.Equal(PerformResult.NotPerformed, p.Session.PassiveAuthentication);
                Assert.NotNull(p.MRZData);
                Assert.Null(p.BiometricFace);

                // The processor's own ReadMRTDFiles overrides the narrowed global, so the same
                // processor now also reads the face and the SOD.
                p.ReadMRTDFiles = MRTDFileFlag.ALL;
                Assert.True(p.Perform(PerformScenario.Default));
                Assert.NotNull(p.BiometricFace);
                Assert.NotNull(p.DocumentSecurity);
            }
        }

        [Fact]
        public void MrzRulesOfTheDetectedTypeMustHold()
        {
            using (var p = new Processor(Reader))
            {
                Api.SetMrzRules("ID3Line1Regex=^X\nMRPLine2Regex=^[A-Z0-9<]{44}$");
                Assert.True(p.Perform(PerformScenario.Default, Mrz));
                Assert.NotNull(p.MRZData);

                string file = Path.GetTempFileName();
                File.WriteAllText(file, "MRPLine1Regex=^P<D<<\n");
                Api.SetMrzRules(file);
                Assert.False(p.Perform(PerformScenario.Default, Mrz));
                Assert.Null(p.MRZData);
                Assert.NotNull(p.PersonalDetails);

                // An invalid regular expression makes SetMrzRules throw this API's ePassException.
                Assert.Throws<ePassException>(() => Api.SetMrzRules("MRPLine1Regex=(("));
            }
        }

        [Fact]
        public void WrongKeyFailsAndReadsNothing()
        {
            using (var p = new Processor(Reader))
            {
                // Neither a wrong birth date nor a wrong CAN opens the chip, so nothing is read
                // and MRZData and EF stay null.
                Assert.False(p.Perform(PerformScenario.Default, Mrz.Replace("9003129", "9003139")));
                Assert.False(p.Perform(PerformScenario.Default, "654321", KeyType.CAN));
                Assert.Equal(PerformResult.Failed, p.Session.PACE);
                Assert.Null(p.MRZData);
                Assert.Null(p.EF);
            }
        }

        [Fact]
        public void WrongCheckDigitAndForgedGroupAreReported()
        {
            // A private reader folder keeps the edited chip data away from the shared readers.
            string readers = Path.Combine(Path.GetTempPath(), "epass-digit-" + Guid.NewGuid()), dir = Path.Combine(readers, "Digit Reader");
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Path.Combine(EPassTests.Readers, Reader)))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            // Both the key and the chip get 7 as the document number's check digit, so
            // authentication still succeeds while the stored digit differs from the calculated 8.
            string bad = Mrz.Replace("C01X00T478", "C01X00T477"), chip = Path.Combine(dir, "chip.txt");
            File.WriteAllText(chip, File.ReadAllText(chip).Replace("C01X00T478", "C01X00T477"));
            Environment.SetEnvironmentVariable("EPASS_READERS", readers);
            using (var p = new Processor("Digit Reader"))
            {
                Assert.True(p.Perform(PerformScenario.Default, bad));
                Assert.Equal("7", p.MRZData.DocumentNumberChecksum);
                Assert.Equal("8", p.MRZData.DocumentNumberChecksumCalculated);
                // The digit mismatch marks the MRZ cross check Suspicious without making Perform
                // fail.
                Assert.Equal(ValidationResult.Suspicious, p.Validations.CrossCheckMRZ);
            }

            Environment.SetEnvironmentVariable("EPASS_READERS", EPassTests.Readers);
            using (var p = new Processor("Forged Reader"))
            {
                Assert.True(p.Perform(PerformScenario.Default, Mrz));
                // Index 2 is the third hash entry, which is DG11 in the order 1, 2, 11, 12.
                Assert.Equal(DatagroupHashMatchType.NoMatch, p.DocumentSecurity.DatagroupHashes[2].Match);
                // SupiciousDG names the forged group, and its bad hash fails passive
                // authentication while Perform still returns true.
                Assert.Equal(11, p.Validations.SupiciousDG);
                Assert.Equal(ValidationResult.Suspicious, p.Validations.ChipDataAuthenticity);
                Assert.Equal(PerformResult.Failed, p.Session.PassiveAuthentication);
            }
        }

        [Fact]
        public void ProcessorIdentifiersAreChecked()
        {
            // An empty or null reader name gives ArgumentNullException, not ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new Processor(""));
            Assert.Throws<ArgumentNullException>(() => new SimpleProcessor(null));
            // The IDENTIFIER values of MapObject, ListObject and CertObject are refused as reader
            // names with ArgumentException.
            foreach (string id in new[] { MapObject.IDENTIFIER, ListObject.IDENTIFIER, CertObject.IDENTIFIER })
                Assert.Throws<ArgumentException>(() => new Processor(id));
        }
    }
}
