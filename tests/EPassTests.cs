/*
 * Exercises the ePass Framework and Passport API against file-based sample readers. The static
 * constructor copies the sample reader folder into two reader folders under a fresh temp
 * directory, and marks DG11 of the second one as forged. Each test instance points EPASS_READERS
 * at that directory before initializing the Framework singleton, and finalizes the framework on
 * dispose. Tests open a passport through Open, which gets, initializes and authenticates it, and
 * then release it. The Collection attribute keeps these tests, and ProcessorTests in the same
 * collection, from running in parallel, because the environment variable and the framework are
 * process-wide.
 */
using System;
using System.Drawing;
using System.IO;
using Calrefen.EPass;
using Calrefen.EPass.Types;
using Xunit;

namespace Calrefen.Tests
{
    /// <summary>
    /// The console sample's jobs through Framework and Passport, on the ePass stand-in with a copy of
    /// its sample reader (stubs/epass/readers) and a forged document beside it.
    /// </summary>
    [Collection("ePass")]
    public class EPassTests : IDisposable
    {
        /// <summary>
        /// Both 44-character lines of a passport MRZ; from index 44 onward comes the line with
        /// document number, birth date and expiry, which PACE and SimpleProcessor take as key.
        /// </summary>
        internal const string Mrz = "P<UTOSAMPLE<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<<<C01X00T478UTO9003129F3501014<<<<<<<<<<<<<<08";
        internal const string Reader = "Sample Reader 0";
        /// <summary>
        /// A new Guid per process keeps the folder unique, so File.Copy in the static constructor,
        /// which throws on an existing target, never meets files from an earlier run;
        /// ProcessorTests reads this field too.
        /// </summary>
        internal static readonly string Readers = Path.Combine(Path.GetTempPath(), "epass-readers-" + Guid.NewGuid());

        static EPassTests()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the output directory towards the root until an ancestor holds
            // stubs/epass/readers; if none does, GetDirectoryName returns null at the root and
            // Path.Combine throws, failing the type initializer.
            while (!Directory.Exists(Path.Combine(dir, "stubs/epass/readers")))
                dir = Path.GetDirectoryName(dir);
            string sample = Path.Combine(dir, "stubs/epass/readers", Reader);
            foreach (string reader in new[] { Reader, "Forged Reader" })
            {
                Directory.CreateDirectory(Path.Combine(Readers, reader));
                foreach (string file in Directory.GetFiles(sample))
                    File.Copy(file, Path.Combine(Readers, reader, Path.GetFileName(file)));
            }
            // Runs after the copies, so only Forged Reader's chip.txt gets the extra line; DG11
            // should then fail its hash check on that reader while DG1 still passes.
            File.AppendAllText(Path.Combine(Readers, "Forged Reader/chip.txt"), "Forged=DG11\n");
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so EPASS_READERS is restored here after any
        /// test that redirected it, and only then is the framework started.
        /// </summary>
        public EPassTests()
        {
            Environment.SetEnvironmentVariable("EPASS_READERS", Readers);
            Framework.Instance.InitializeFramework();
        }

        public void Dispose()
        {
            Framework.Instance.FinalizeFramework();
        }

        /// <summary>
        /// Bundles the three calls in the order the API needs: reads before Authenticate are
        /// refused, as WrongKeyAndReadsBeforeAuthenticationAreRefused shows.
        /// </summary>
        private static Passport Open(string reader, AuthenticationType type, string secret, SecretType secretType, bool euIdl = false)
        {
            Passport passport = Framework.Instance.GetPassport(reader, ShareMode.Shared);
            passport.Initialize(ShareMode.Shared);
            passport.Authenticate(type, secret, secretType, euIdl);
            return passport;
        }

        private static void AssertPng(BiometricImage face)
        {
            // Checks a real conversion: the sample face must come out as PNG of 90 by 120 pixels;
            // the Image is disposed by the using block.
            BiometricImage png = Framework.Instance.ConvertImage(face, ImageFormat.Png);
            Assert.Equal(ImageFormat.Png, png.Format);
            using (Image image = png.Image)
                Assert.Equal(new Size(90, 120), image.Size);
        }

        [Fact]
        public void ReaderListNamesTheReadersAndIsEmptyWithoutOne()
        {
            // The root holds one subfolder per reader, and the expected names are in alphabetical
            // order.
            Assert.Equal(new[] { "Forged Reader", Reader }, Framework.Instance.GetPassportReaderList());

            // A reader's own folder holds only files and no reader subfolders, so no readers may
            // be listed; the next test's constructor resets the variable.
            Environment.SetEnvironmentVariable("EPASS_READERS", Path.Combine(Readers, Reader));
            Assert.Empty(Framework.Instance.GetPassportReaderList());
        }

        [Fact]
        public void BacReadGivesGroupsMrzFaceAndDetailsWithValidHashes()
        {
            Passport passport = Open(Reader, AuthenticationType.BAC, Mrz, SecretType.MRZ);
            // The finally releases the card even when an assertion fails, so later tests can open
            // the same reader.
            try
            {
                Assert.Equal(new[] { 1, 2, 11, 12 }, passport.GetDatagroups(FileType.SOD));
                Assert.NotEmpty(passport.ReadFile(FileType.SOD));
                Assert.Equal(Mrz, passport.GetMrz((int)DataGroup.DG1));
                BiometricImage face = passport.GetImages((int)FeatureGroup.FaceBiometrics)[0];
                Assert.Equal(ImageFormat.Jpeg, face.Format);
                Assert.StartsWith("Image info - Size: " + face.Data.Length + " /Format: Jpeg", $"{face}");
                AssertPng(face);
                PersonalDetails person = passport.GetPersonalDetails();
                Assert.Equal("SAMPLE<<ANNA<MARIA", person.FullName);
                // OtherNames keeps its order; ProcessorTests reads the second entry with
                // GetString(1).
                Assert.Equal(new[] { "SAMPLE<<ANNE", "MUSTER<<ANNA" }, person.OtherNames);
                Assert.Equal("SAMPLETOWN<UTOPIA", person.PlaceOfBirth);
                DocumentDetails document = passport.GetDocumentDetails();
                Assert.Equal("SAMPLETOWN PASSPORT OFFICE", document.IssuingAuthority);
                Assert.Equal("PS-0042", document.SerialNumberOfPersonalizationSystem);
                foreach (int dg in new[] { 1, 2, 11, 12 })
                    Assert.Equal(AuthenticationResult.Valid, passport.CheckDatagroupHash(dg));
            }
            finally
            {
                passport.Release(DisconnectMode.ResetCard);
            }
        }

        [Fact]
        public void PaceReadsWithTheMrzOrTheCan()
        {
            // PACE is tried once with the second MRZ line as key and once with a CAN, and each
            // pass releases the card before the next opens it.
            foreach (var secret in new[] { Tuple.Create(Mrz.Substring(44), SecretType.MRZ), Tuple.Create("123456", SecretType.CAN) })
            {
                Passport passport = Open(Reader, AuthenticationType.PACE, secret.Item1, secret.Item2);
                Assert.Equal(new[] { 1, 2, 11, 12 }, passport.GetDatagroups(FileType.COM));
                Assert.Equal(Mrz, passport.GetMrz((int)DataGroup.DG1));
                passport.Release(DisconnectMode.ResetCard);
            }
        }

        [Fact]
        public void BapReadsTheDrivingLicenceFace()
        {
            // With euIdl set to true, BAP opens the licence application, whose COM lists only
            // groups 1 and 6.
            Passport passport = Open(Reader, AuthenticationType.BAP, "D1UTO12345678901234567890ABCDE", SecretType.MRZ, true);
            Assert.Equal(new[] { 1, 6 }, passport.GetDatagroups(FileType.ComIdl));
            AssertPng(passport.GetIDLImages((int)FeatureGroupNationalDD.FaceBiometricsEU)[0]);
            passport.Release(DisconnectMode.ResetCard);
        }

        [Fact]
        public void AntennaOffHidesThePassport()
        {
            // Deactivation returns true when it switches the antenna off; a second call while it
            // is off returns false.
            Assert.True(Framework.Instance.DeactivateAntenna(Reader));
            try
            {
                Assert.Null(Framework.Instance.GetPassport(Reader, ShareMode.Shared));
                Assert.False(Framework.Instance.DeactivateAntenna(Reader));
            }
            finally
            {
                // Reactivation sits in finally so a failed assertion cannot leave the antenna off
                // for later tests.
                Assert.True(Framework.Instance.ActivateAntenna(Reader));
            }
            Assert.NotNull(Framework.Instance.GetPassport(Reader, ShareMode.Shared));
        }

        [Fact]
        public void WrongKeyAndReadsBeforeAuthenticationAreRefused()
        {
            Passport passport = Framework.Instance.GetPassport(Reader, ShareMode.Shared);
            passport.Initialize(ShareMode.Shared);
            // A read after Initialize but before any Authenticate is refused with
            // CardErrorAccessDenied.
            var e = Assert.Throws<EPassException>(() => passport.ReadDatagroup(1));
            Assert.Equal(Result.CardErrorAccessDenied, e.ResultCode);
            // The birth date is moved by one day, so BAC is refused with the same code.
            e = Assert.Throws<EPassException>(() => passport.Authenticate(AuthenticationType.BAC, Mrz.Replace("9003129", "9003139"), SecretType.MRZ));
            Assert.Equal(Result.CardErrorAccessDenied, e.ResultCode);
            // The failed BAC leaves the passport unauthenticated, so listing groups still throws.
            Assert.Throws<EPassException>(() => passport.GetDatagroups(FileType.SOD));
            passport.Release();
        }

        [Fact]
        public void ForgedGroupChecksInvalid()
        {
            Passport passport = Open("Forged Reader", AuthenticationType.BAC, Mrz, SecretType.MRZ);
            // Only DG11 was marked forged by the static constructor, so DG1 on the same reader
            // keeps a valid hash.
            Assert.Equal(AuthenticationResult.Invalid, passport.CheckDatagroupHash(11));
            Assert.Equal(AuthenticationResult.Valid, passport.CheckDatagroupHash(1));
            passport.Release();
        }
    }
}
