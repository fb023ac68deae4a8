/*
 * Tests the older Calrefen.EPass API (Framework, Passport, CertificateStore) on three folder
 * readers that the static constructor builds once per run: a copy of EPassTests' sample reader, an
 * EAC reader and a tampered reader. The static constructor also uses the openssl tool to make a
 * PKI in the EAC reader's folder: a CSCA, a document signer, AA and CA keys, a CRL revoking the
 * signer and two master lists. Cv builds the RSA CV chain of CVCA, DV and terminal in code.
 * CertStoreAndCallbackTests uses these internal files, keys and certificates too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Calrefen.EPass;
using Calrefen.EPass.Certificates;
using Calrefen.EPass.Types;
using Xunit;

namespace Calrefen.Tests
{
    /// <summary>
    /// Legacy API 2 jobs beyond the console sample: chip details, active, chip, terminal and passive
    /// authentication, the certificate store and logging. The PKI is made for the run: X.509 with the
    /// openssl tool, CV certificates (RSA) here; the EAC document holds keys for AA and CA and trusts
    /// the CVCA made here.
    /// </summary>
    [Collection("ePass")]
    public class EPassApi2Tests : IDisposable
    {
        internal const string Eac = "EAC Reader";
        const string Tampered = "Tampered Reader", Can = "123456";
        /// <summary>
        /// A fresh folder for each run, in which every subfolder is a reader. Pki, the EAC reader's
        /// folder, also holds the generated files that its chip.txt names.
        /// </summary>
        internal static readonly string Readers = Path.Combine(Path.GetTempPath(), "epass-api2-" + Guid.NewGuid());
        static readonly string Pki = Path.Combine(Readers, Eac);
        internal static readonly RSA CvcaKey = RSA.Create(1024), DvKey = RSA.Create(1024), IsKey = RSA.Create(1024);
        /// <summary>
        /// Role 3 puts 0xC0 in the role byte (CVCA), 2 gives 0x80 (domestic DV) and 0 gives 0x00
        /// (terminal). The CVCA signs itself, and each other certificate is signed with the key of
        /// the one above it.
        /// </summary>
        internal static readonly byte[] Cvca = Cv("UTCVCA00001", "UTCVCA00001", 3, CvcaKey, CvcaKey);
        internal static readonly byte[] Dv = Cv("UTCVCA00001", "UTDV0000001", 2, DvKey, CvcaKey);
        internal static readonly byte[] Is = Cv("UTDV0000001", "UTIS0000001", 0, IsKey, DvKey);

        /// <summary>
        /// Each reader gets a copy of every file of the sample reader. The EAC and tampered readers
        /// also get chip.txt lines naming the AA and CA keys, the CVCA to trust, an ATR and a
        /// maximum APDU size of 1024, and the tampered one adds Forged=SOD.
        /// </summary>
        static EPassApi2Tests()
        {
            string sample = Path.Combine(EPassTests.Readers, EPassTests.Reader);
            foreach (string reader in new[] { Eac, Tampered, EPassTests.Reader })
            {
                Directory.CreateDirectory(Path.Combine(Readers, reader));
                foreach (string file in Directory.GetFiles(sample))
                    File.Copy(file, Path.Combine(Readers, reader, Path.GetFileName(file)));
                if (reader != EPassTests.Reader)
                    File.AppendAllText(Path.Combine(Readers, reader, "chip.txt"), "AA.Key=aa.key\nCA.Key=ca.key\nTA.CVCA=cvca.cvc\nATR=3B8C80015055534D4F4E4550415353AB\nMaxAPDUSize=1024\n" + (reader == Tampered ? "Forged=SOD\n" : ""));
            }
            // Makes a self-signed P-256 CSCA, a DS signed by it and the AA and CA keys. It then
            // sets up a minimal openssl ca whose index.txt records the DS as revoked, writes the
            // CRL as DER, and writes the CSCA as DER. The commands run in order in one script, so
            // each one can use the files of those before it.
            Openssl("openssl req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -keyout csca.key -out csca.pem -subj /C=UT/CN=UT-CSCA -days 3650",
                "openssl req -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -keyout ds.key -subj /C=UT/CN=UT-DS | openssl x509 -req -CA csca.pem -CAkey csca.key -days 365 -out ds.pem",
                "for k in aa ca; do openssl genpkey -algorithm EC -pkeyopt ec_paramgen_curve:P-256 -out $k.key; done",
                "printf '[ca]\\ndefault_ca=c\\n[c]\\ndatabase=index.txt\\ndefault_md=sha256\\ndefault_crl_days=30\\n' > ca.cnf; touch index.txt",
                "openssl ca -config ca.cnf -keyfile csca.key -cert csca.pem -revoke ds.pem",
                "openssl ca -config ca.cnf -keyfile csca.key -cert csca.pem -gencrl | openssl crl -outform DER -out crl.der",
                "openssl x509 -in csca.pem -outform DER -out csca.der");
            // The master list content is SEQUENCE { INTEGER 0, SET { CSCA } }. Tlv(0x02, new
            // byte[1]) gives 02 01 00.
            File.WriteAllBytes(Path.Combine(Pki, "mlc.der"), Tlv(0x30, Tlv(0x02, new byte[1]), Tlv(0x31, File.ReadAllBytes(Path.Combine(Pki, "csca.der")))));
            // Signs that content twice as CMS with the ICAO master list content type and the CSCA
            // as signer, giving ml.der and ml2.der with the same list.
            Openssl("for m in ml ml2; do openssl cms -sign -nodetach -binary -econtent_type 2.23.136.1.1.2 -in mlc.der -signer csca.pem -inkey csca.key -outform DER -out $m.der; done");
            File.WriteAllBytes(Path.Combine(Pki, "cvca.cvc"), Cvca);
            // The tampered reader gets the same DS, keys and CVCA. Passing true replaces any file
            // of the same name copied from the sample reader.
            foreach (string file in new[] { "ds.pem", "ds.key", "aa.key", "ca.key", "cvca.cvc" })
                File.Copy(Path.Combine(Pki, file), Path.Combine(Readers, Tampered, file), true);
        }

        /// <summary>
        /// Writes the commands to make.sh in the PKI folder and runs it with bash -e, which stops
        /// at the first failing command. Standard error is read to the end before WaitForExit, so a
        /// full pipe cannot stall the child. A nonzero exit fails the test with that text.
        /// </summary>
        static void Openssl(params string[] commands)
        {
            File.WriteAllLines(Path.Combine(Pki, "make.sh"), commands);
            var info = new ProcessStartInfo("bash", "-e make.sh") { WorkingDirectory = Pki, UseShellExecute = false, RedirectStandardError = true };
            using (Process p = Process.Start(info))
            {
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, error);
            }
        }

        /// <summary>
        /// Builds BER-TLV. A tag above 0xFF takes two bytes, high byte first, so 0x7F21 gives 7F
        /// 21. A length below 0x80 is one byte, up to 0xFF it is 81 LL, and from 0x100 it is 82 HH
        /// LL; a 300-byte value gets 82 01 2C. The last step writes the low length byte in every
        /// case.
        /// </summary>
        static byte[] Tlv(int tag, params byte[][] parts)
        {
            byte[] v = parts.SelectMany(p => p).ToArray();
            var t = new List<byte>();
            if (tag > 0xFF)
                t.Add((byte)(tag >> 8));
            t.Add((byte)tag);
            if (v.Length >= 0x100)
                t.AddRange(new byte[] { 0x82, (byte)(v.Length >> 8) });
            else if (v.Length >= 0x80)
                t.Add(0x81);
            t.Add((byte)v.Length);
            return t.Concat(v).ToArray();
        }

        /// <summary>A CV certificate (TR-03110) with an RSA key, id-TA-RSA-v1-5-SHA-256 (alg 5: -SHA-512), inspection system, signed with SHA-256.</summary>
        internal static byte[] Cv(string car, string chr, int role, RSA key, RSA signer, byte alg = 2)
        {
            RSAParameters k = key.ExportParameters(false);
            // Each character of the yyMMdd text becomes one byte from 0 to 9, the unpacked BCD
            // form that CV dates use.
            Func<DateTime, byte[]> date = d => d.ToString("yyMMdd").Select(c => (byte)(c - '0')).ToArray();
            // Body 7F4E holds, in order: profile identifier 00; CAR; public key 7F49 with OID
            // 0.4.0.127.0.7.2.2.2.1 plus alg, modulus 81 and exponent 82; CHR; CHAT 7F4C with the
            // inspection system OID and the role in the top two bits of its one data byte;
            // effective date yesterday; expiry one year on.
            byte[] body = Tlv(0x7F4E, Tlv(0x5F29, new byte[1]), Tlv(0x42, Encoding.ASCII.GetBytes(car)),
                Tlv(0x7F49, Tlv(0x06, new byte[] { 4, 0, 0x7F, 0, 7, 2, 2, 2, 1, alg }), Tlv(0x81, k.Modulus), Tlv(0x82, k.Exponent)),
                Tlv(0x5F20, Encoding.ASCII.GetBytes(chr)), Tlv(0x7F4C, Tlv(0x06, new byte[] { 4, 0, 0x7F, 0, 7, 3, 1, 2, 1 }), Tlv(0x53, new[] { (byte)(role << 6) })),
                Tlv(0x5F25, date(DateTime.UtcNow.AddDays(-1))), Tlv(0x5F24, date(DateTime.UtcNow.AddYears(1))));
            // 5F37 is a SHA-256 PKCS#1 v1.5 signature over the whole 7F4E body whatever alg says.
            // The certificate is 7F21 holding body and signature.
            return Tlv(0x7F21, body, Tlv(0x5F37, signer.SignData(body, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)));
        }

        /// <summary>The private key as PKCS#1 RSAPrivateKey (DER).</summary>
        internal static byte[] Pkcs1(RSA key)
        {
            // RSAPrivateKey is a SEQUENCE of INTEGERs: version 0, n, e, d, p, q, dP, dQ, qInv.
            RSAParameters p = key.ExportParameters(true);
            return Tlv(0x30, new[] { new byte[1], p.Modulus, p.Exponent, p.D, p.P, p.Q, p.DP, p.DQ, p.InverseQ }.Select(b =>
            {
                // Leading zero bytes are dropped, and a value of all zeros keeps a single 0, so
                // the version becomes 02 01 00. A value whose first byte is 0x80 or more gets a 00
                // in front to stay positive. A 1024-bit modulus of 128 bytes therefore grows to
                // 129 and is tagged 02 81 81 00.
                b = b.SkipWhile(x => x == 0).DefaultIfEmpty().ToArray();
                return Tlv(0x02, b[0] >= 0x80 ? new byte[1].Concat(b).ToArray() : b);
            }).ToArray());
        }

        internal static byte[] Pki_(string file) => File.ReadAllBytes(Path.Combine(Pki, file));

        public EPassApi2Tests()
        {
            // EPASS_READERS is process-wide, and each ePass test class points it at its own folder
            // before initializing.
            Environment.SetEnvironmentVariable("EPASS_READERS", Readers);
            Framework.Instance.InitializeFramework();
        }

        /// <summary>
        /// Tests here change both authentication modes and fill the store. Before FinalizeFramework
        /// the modes are set back to Disabled and a zero-byte database file is loaded into the
        /// store.
        /// </summary>
        public void Dispose()
        {
            Framework.Instance.PassiveAuthenticationMode = PassiveAuthenticationMode.Disabled;
            Framework.Instance.TerminalAuthenticationMode = TerminalAuthenticationMode.Disabled;
            string empty = Path.Combine(Readers, "empty.db");
            File.WriteAllBytes(empty, new byte[0]);
            Framework.Instance.CertStore.LoadCertificateDatabase(empty);
            Framework.Instance.FinalizeFramework();
        }

        /// <summary>
        /// Gets the passport, initializes it and authenticates, the order every test here uses.
        /// </summary>
        static Passport Open(string reader, AuthenticationType type, string secret, SecretType secretType)
        {
            Passport passport = Framework.Instance.GetPassport(reader, ShareMode.Shared);
            passport.Initialize(ShareMode.Shared);
            passport.Authenticate(type, secret, secretType);
            return passport;
        }

        /// <summary>
        /// Asserts that the action throws EPassException with the given result code.
        /// </summary>
        static void Fails(Result result, Action action)
        {
            Assert.Equal(result, Assert.Throws<EPassException>(action).ResultCode);
        }

        /// <summary>
        /// The EAC reader's ATR and its 1024-byte APDU limit come from the lines added to its
        /// chip.txt, and PACE with the CAN gives EAC version 2 with AA and EAC flagged. The limit
        /// can go down to 512 but not up to 2048, past the chip's 1024. The sample reader opened
        /// with BAC reports no EAC and neither flag.
        /// </summary>
        [Fact]
        public void PassportInformationAtrAndApduSizeComeFromTheChip()
        {
            Passport passport = Open(Eac, AuthenticationType.PACE, Can, SecretType.CAN);
            PassportInformation info = passport.PassportInformation;
            Assert.Equal(AccessProtocol.PACE, info.AccessProtocol);
            Assert.Equal(EacVersion.Version2, info.EacVersion);
            Assert.True(info.PassportFlags.ActivteAuthenticationSupported && info.PassportFlags.ExtendedAccessControlSupported);
            Assert.Equal("3B8C80015055534D4F4E4550415353AB", passport.GetATR());
            Assert.Equal(1024, passport.GetMaxAPDUSize());
            passport.SetMaxAPDUSize(512);
            Assert.Equal(512, passport.GetMaxAPDUSize());
            Fails(Result.InvalidParameter, () => passport.SetMaxAPDUSize(2048));
            passport.Release();

            passport = Open(EPassTests.Reader, AuthenticationType.BAC, EPassTests.Mrz, SecretType.MRZ);
            info = passport.PassportInformation;
            Assert.Equal(AccessProtocol.BAC, info.AccessProtocol);
            Assert.Equal(EacVersion.NotSupported, info.EacVersion);
            Assert.False(info.PassportFlags.ActivteAuthenticationSupported || info.PassportFlags.ExtendedAccessControlSupported);
            passport.Release();
        }

        /// <summary>
        /// Active authentication before any access control fails with CardErrorAccessDenied. After
        /// BAC the SOD lists groups 1, 2, 11, 12, 14 and 15, where 14 and 15 carry the CA and AA
        /// keys, and both protocols then run. The sample reader answers NotSupported to both.
        /// </summary>
        [Fact]
        public void ActiveAndChipAuthenticationNeedAccessAndTheirGroups()
        {
            Passport passport = Framework.Instance.GetPassport(Eac, ShareMode.Shared);
            passport.Initialize(ShareMode.Shared);
            Fails(Result.CardErrorAccessDenied, passport.PerformActiveAuthentication);
            passport.Authenticate(AuthenticationType.BAC, EPassTests.Mrz, SecretType.MRZ);
            Assert.Equal(new[] { 1, 2, 11, 12, 14, 15 }, passport.GetDatagroups(FileType.SOD));
            passport.PerformActiveAuthentication();
            passport.PerformChipAuthentication();
            passport.Release();

            passport = Open(EPassTests.Reader, AuthenticationType.BAC, EPassTests.Mrz, SecretType.MRZ);
            Fails(Result.NotSupported, passport.PerformActiveAuthentication);
            Fails(Result.NotSupported, passport.PerformChipAuthentication);
            passport.Release();
        }

        /// <summary>
        /// Goes through TA's conditions one at a time. It gives NotSupported while the mode is
        /// Disabled and FunctionFailed before chip authentication. It gives
        /// BuildCertificateChainFailed with an empty store, and again while the terminal has no
        /// key. It gives InvalidKeyReference with the DV's key and succeeds with the terminal's own
        /// key. Keys are set on the object already added, and the store sees them.
        /// </summary>
        [Fact]
        public void TerminalAuthenticationTakesTheChainFromTheStoreInLocalStorageMode()
        {
            Passport passport = Open(Eac, AuthenticationType.BAC, EPassTests.Mrz, SecretType.MRZ);
            Fails(Result.NotSupported, passport.PerformTerminalAuthentication);
            Framework.Instance.TerminalAuthenticationMode = TerminalAuthenticationMode.LocalStorage;
            Fails(Result.FunctionFailed, passport.PerformTerminalAuthentication);
            passport.PerformChipAuthentication();
            Fails(Result.BuildCertificateChainFailed, passport.PerformTerminalAuthentication);
            CertificateStore store = Framework.Instance.CertStore;
            var terminal = new CvCertificate(Is);
            foreach (byte[] cert in new[] { Cvca, Dv })
                store.AddCertificate(new CvCertificate(cert));
            store.AddCertificate(terminal);
            Fails(Result.BuildCertificateChainFailed, passport.PerformTerminalAuthentication);
            terminal.SetCertificateKey(Pkcs1(DvKey));
            Fails(Result.InvalidKeyReference, passport.PerformTerminalAuthentication);
            terminal.SetCertificateKey(Pkcs1(IsKey));
            passport.PerformTerminalAuthentication();
            passport.Release();
        }

        /// <summary>
        /// In LocalStorage mode with no CSCA, the SOD signature and digests are valid, but the DS
        /// is untrusted and its certificate signature is not checked. The master list's CSCA makes
        /// every check valid. The CRL then makes the DS certificate Invalid while its trust status
        /// stays Valid.
        /// </summary>
        [Fact]
        public void PassiveAuthenticationTrustsTheCscasOfTheStoreAndItsRevocations()
        {
            Framework.Instance.PassiveAuthenticationMode = PassiveAuthenticationMode.LocalStorage;
            Func<FileAuthenticationResults> check = () =>
            {
                Passport p = Open(Eac, AuthenticationType.BAC, EPassTests.Mrz, SecretType.MRZ);
                FileAuthenticationResults results = p.CheckFileSignature(FileType.SOD);
                p.Release();
                return results;
            };
            FileAuthenticationResults r = check();
            Assert.Equal(AuthenticationResult.Invalid, r.DocumentSignerTrustStatus);
            Assert.Equal(AuthenticationResult.NotChecked, r.DocumenttSignerCertificateSignatureCheck);
            Assert.Equal(AuthenticationResult.Valid, r.FileSignatureCheck);
            Assert.Equal(AuthenticationResult.Valid, r.FileMessageDigestCheck);

            Framework.Instance.CertStore.AddMasterList(new MasterList(Pki_("ml.der")));
            Assert.True(check().AllValid());
            Framework.Instance.CertStore.AddRevocationList(new RevocationList(Pki_("crl.der")));
            r = check();
            Assert.Equal(CertificateValidity.Invalid, r.DocumentSignerCertificateValidity);
            Assert.Equal(AuthenticationResult.Valid, r.DocumentSignerTrustStatus);
        }

        /// <summary>
        /// The DS certificate from the SOD must equal the generated ds.pem, compared through its
        /// Base64 body. Given only the DS as trusted, trust is Invalid. The sample reader's SOD is
        /// not all valid without given certificates but is all valid given its own DS. The tampered
        /// reader keeps a valid file signature while its digest check is Invalid.
        /// </summary>
        [Fact]
        public void GivenCscasDecideTrustAndATamperedSodFailsItsDigest()
        {
            Passport passport = Open(Eac, AuthenticationType.BAC, EPassTests.Mrz, SecretType.MRZ);
            RawCertificate ds = passport.GetDocumentSignerCertificate(FileType.SOD);
            Assert.Equal(File.ReadAllText(Path.Combine(Pki, "ds.pem")).Split('\n').Where(l => !l.StartsWith("-----")).Aggregate("", (a, l) => a + l.Trim()), Convert.ToBase64String(ds.RawData));
            FileAuthenticationResults r = passport.CheckFileSignature(FileType.SOD, new[] { ds });
            Assert.Equal(AuthenticationResult.Invalid, r.DocumentSignerTrustStatus);
            passport.Release();

            passport = Open(EPassTests.Reader, AuthenticationType.BAC, EPassTests.Mrz, SecretType.MRZ);
            Assert.False(passport.CheckFileSignature(FileType.SOD).AllValid());
            Assert.True(passport.CheckFileSignature(FileType.SOD, new[] { passport.GetDocumentSignerCertificate(FileType.SOD) }).AllValid());
            passport.Release();

            passport = Open(Tampered, AuthenticationType.BAC, EPassTests.Mrz, SecretType.MRZ);
            r = passport.CheckFileSignature(FileType.SOD, new RawCertificate[0]);
            Assert.Equal(AuthenticationResult.Valid, r.FileSignatureCheck);
            Assert.Equal(AuthenticationResult.Invalid, r.FileMessageDigestCheck);
            passport.Release();
        }

        /// <summary>
        /// A certificate of type Unknown around an empty DER SEQUENCE (30 00), with no children and
        /// no information, which the store must refuse with InvalidParameter.
        /// </summary>
        class UnknownCertificate : Certificate
        {
            public UnknownCertificate() : base(new byte[] { 0x30, 0 }, CertificateType.Unknown) { }
            public override Certificate[] GetChildCertificates() => null;
            public override CertificateInformation CertificateInformation => null;
        }

        /// <summary>
        /// Adds the CSCA, the CV chain terminal first, a master list and the CRL, then saves,
        /// removes every root and the master list, and loads again. The load must bring back the
        /// CVCA and CSCA roots in that order, with the DV and terminal under the CVCA and only the
        /// terminal keyed. The master list summary and the CRL must also return. X.509 parsing of
        /// the CVCA fails with DecodingFailed, and the DV added twice gives ItemExists.
        /// </summary>
        [Fact]
        public void StoreKeepsCertificateTreesAndListsAcrossSaveAndLoad()
        {
            CertificateStore store = Framework.Instance.CertStore;
            Fails(Result.InvalidParameter, () => store.AddCertificate(new UnknownCertificate()));
            Fails(Result.DecodingFailed, () => store.AddCertificate(new X509Certificate(Cvca)));
            foreach (Certificate cert in new Certificate[] { new X509Certificate(Pki_("csca.der")), new CvCertificate(Is), new CvCertificate(Dv), new CvCertificate(Cvca) })
                store.AddCertificate(cert);
            store.AddMasterList(new MasterList(Pki_("ml.der")));
            store.AddRevocationList(new RevocationList(Pki_("crl.der")));
            Fails(Result.ItemExists, () => store.AddCertificate(new CvCertificate(Dv)));
            ((CvCertificate)store.GetRootCertificates()[0].GetChildCertificates()[0].GetChildCertificates()[0]).SetCertificateKey(Pkcs1(IsKey));

            string db = Path.Combine(Readers, "store.db");
            store.SaveCertificateDatabase(db);
            foreach (Certificate cert in store.GetRootCertificates())
                store.RemoveCertificate(cert);
            store.RemoveMasterList(store.GetAllMasterLists()[0]);
            Assert.Equal(1, store.GetRootCertificates().Length);
            store.LoadCertificateDatabase(db);

            Certificate[] roots = store.GetRootCertificates();
            Assert.Equal(new[] { Cvca, Pki_("csca.der") }, roots.Select(c => c.RawData));
            Certificate dv = roots[0].GetChildCertificates().Single(), terminal = dv.GetChildCertificates().Single();
            Assert.Equal(Is, terminal.RawData);
            Assert.Null(terminal.GetChildCertificates());
            Assert.Equal(Pkcs1(IsKey), terminal.GetPrivateKey());
            Assert.Null(dv.GetPrivateKey());
            var cv = (CvCertificateInformation)dv.CertificateInformation;
            // KeyLength is the 1024-bit size of the DV's RSA key, and the expiration date is the
            // one Cv wrote, a year from the run.
            Assert.Equal(new object[] { "UTCVCA00001", "UTDV0000001", "UT", CertificateHolderRole.DomesticDV, TerminalType.InspectionSystem, "SHA-256", 1024, DateTime.UtcNow.AddYears(1).ToString("yyyy-MM-dd") },
                new object[] { cv.AuthorityReference, cv.HolderReference, cv.CountryCode, cv.HolderRole, cv.TerminalType, cv.HashAlgorithm, cv.KeyLength, cv.ExpirationDate });
            var x509 = (X509CertificateInformation)roots[1].CertificateInformation;
            Assert.Equal(new[] { "CN=UT-CSCA,C=UT", "CN=UT-CSCA,C=UT", "UT" }, new[] { x509.Subject, x509.Issuer, x509.CountryCode });
            Assert.Equal(Pki_("ml.der"), store.GetAllMasterLists().Single().RawData);
            Assert.Equal("Master list signed by /C=UT/CN=UT-CSCA: 1 CSCA certificates", store.GetAllMasterLists()[0].GetMasterListInfo());
            RevocationList crl = store.GetAllRevocationLists().Single();
            Assert.Equal(Pki_("crl.der"), crl.RawData);
            store.RemoveRevocationList(crl);
            Assert.Empty(store.GetAllRevocationLists());
        }

#pragma warning disable 618
        [Fact]
        public void LogEventReceivesTheLinesOfTheNativeLibrary()
        {
            var lines = new List<string>();
            Framework.LoggingHandler handler = (sender, e) => lines.Add(e.LogMessage);
            Framework.Instance.logEvent += handler;
            Open(EPassTests.Reader, AuthenticationType.BAC, EPassTests.Mrz, SecretType.MRZ).Release();
            Framework.Instance.logEvent -= handler;
            Assert.Contains("document on reader 'Sample Reader 0' opened", lines);
            Assert.Contains("authenticated with protocol 1", lines);
        }
#pragma warning restore 618
    }
}
