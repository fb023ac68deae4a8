/*
 * Tests the ePass API's certificate store and its custom callbacks on the EAC reader and PKI that
 * EPassApi2Tests builds, imported here as Pki. The constructor points EPASS_READERS at those
 * readers, turns on all authentications and all MRTD files, and empties the store. Dispose empties
 * the store again before Terminate, so each test sees only the entries it adds itself.
 * Certificates come from the files generated in the EAC reader's folder, with Der turning PEM into
 * DER. CV certificates and keys come from Pki's static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calrefen.ePass;
using Xunit;
using Pki = Calrefen.Tests.EPassApi2Tests;

namespace Calrefen.Tests
{
    /// <summary>
    /// API 3's certificate store (CertStore and the certificate classes) and its custom interfaces,
    /// global and per processor, on EPassApi2Tests' PKI and EAC document.
    /// </summary>
    [Collection("ePass")]
    public class CertStoreAndCallbackTests : IDisposable
    {
        public CertStoreAndCallbackTests()
        {
            Environment.SetEnvironmentVariable("EPASS_READERS", Pki.Readers);
            Api.Initialize();
            Api.Settings.DoAuthentications = AuthenticationType.FULL;
            Api.Settings.ReadMRTDFiles = MRTDFileFlag.ALL;
            CertStore.Clear(CertItemType.Any);
        }

        public void Dispose()
        {
            CertStore.Clear(CertItemType.Any);
            Api.Terminate();
        }

        /// <summary>
        /// Keeps the Base64 lines of a PEM file and drops its "-----" BEGIN and END lines. It then
        /// decodes the joined text, which gives the DER bytes. Pki_ reads the file from the EAC
        /// reader's folder.
        /// </summary>
        static byte[] Der(string pem) => Convert.FromBase64String(string.Concat(Encoding.ASCII.GetString(Pki.Pki_(pem)).Split('\n').Where(l => !l.StartsWith("-----"))));

        /// <summary>
        /// The DS certificate is filed as a child of the CSCA that issued it, so the X.509 count
        /// stays 1. CV certificates are added terminal first, yet the store still builds the CVCA,
        /// DV, terminal tree. A key set on the terminal through the DV's child reads back through
        /// the store's root, and a one-byte key on the DV is refused.
        /// </summary>
        [Fact]
        public void CertStoreAnswersFromTheCertificatesAdded()
        {
            X509Cert csca = CertStore.AddX509Cert(Pki.Pki_("csca.der"));
            CertStore.AddX509Cert(Der("ds.pem"));
            Assert.Equal(1, CertStore.GetCount(CertItemType.X509));
            Assert.Equal(new[] { "UT", "UT-CSCA", "UT-CSCA", "UT" }, new[] { csca.SubjectCountry, csca.SubjectCommon, csca.IssuerCommon, csca.Country });
            Assert.Contains("UT-CSCA", csca.Info);
            Assert.Equal("UT-DS", csca.Childs.Single().SubjectCommon);

            foreach (byte[] cv in new[] { Pki.Is, Pki.Dv, Pki.Cvca })
                CertStore.AddCVCert(cv);
            CVCert dv = CertStore.CVCerts.Single().Childs.Single();
            // ExpiryDate is the yyyy-MM-dd form of the expiry that Pki.Cv writes, one year after
            // the certificates were made.
            Assert.Equal(new[] { "UTCVCA00001", "UTDV0000001", "UT", "DomesticDV", "InspectionSystem", "SHA-256", DateTime.UtcNow.AddYears(1).ToString("yyyy-MM-dd") },
                new[] { dv.AuthorityReference, dv.HolderReference, dv.Country, dv.HolderRole, dv.TerminalType, dv.HashAlgorithm, dv.ExpiryDate });
            dv.GetChild(0).PrivateKey = Pki.Pkcs1(Pki.IsKey);
            Assert.Equal(Pki.Pkcs1(Pki.IsKey), CertStore.GetCVCert(0).GetChild(0).GetChild(0).PrivateKey);
            Assert.Throws<ePassException>(() => dv.PrivateKey = new byte[] { 1 });

            Revocationlist crl = CertStore.AddRevocationlist(Pki.Pki_("crl.der"));
            Assert.Equal(Pki.Pki_("crl.der"), CertStore.Revocationlists.Single().Data);
            Assert.Equal(new[] { "UT", "UT-CSCA" }, new[] { crl.IssuerCountry, crl.IssuerCommon });
            // Clear(CV) removes only the CV tree, so the X.509 entry and the revocation list stay,
            // giving counts 0, 1 and 1.
            CertStore.Clear(CertItemType.CV);
            Assert.Equal(new[] { 0, 1, 1 }, new[] { CertItemType.CV, CertItemType.X509, CertItemType.Revocationlist }.Select(CertStore.GetCount));

            // The handle of a cleared entry reaches none added since.
            for (int i = 0; i < 8; i++)
            {
                CertStore.Clear(CertItemType.Any);
                X509Cert old = CertStore.AddX509Cert(Pki.Pki_("csca.der"));
                CertStore.Clear(CertItemType.X509);
                CertStore.AddX509Cert(Der("ds.pem"));
                // old still refers to the CSCA entry cleared two lines up. Deleting it must leave
                // the DS added since in place, so the count of all entries stays 1.
                old.Delete();
                Assert.Equal(1, CertStore.GetCount(CertItemType.Any));
            }
        }

        /// <summary>
        /// pa runs a full Perform with the sample MRZ and returns the passive authentication
        /// result. It succeeds with an empty store, and with the master list, whose CSCA then shows
        /// as the CS certificate. It fails once the CRL revoking the DS is added. It also fails
        /// with an empty store and the processor's CS certificate set to the DS, and the DS
        /// signature check is then Invalid.
        /// </summary>
        [Fact]
        public void PassiveAuthenticationChecksTheDocumentSignerAgainstTheCscasAndRevocationLists()
        {
            using (var p = new Processor(Pki.Eac))
            {
                Func<PerformResult> pa = () => { Assert.True(p.Perform(PerformScenario.Default, EPassTests.Mrz)); return p.Session.PassiveAuthentication; };
                Assert.Equal(PerformResult.Succeeded, pa());
                CertStore.AddMasterlist(Pki.Pki_("ml.der"));
                Assert.Equal(PerformResult.Succeeded, pa());
                Assert.Equal("CN=UT-CSCA,C=UT", p.DocumentSecurity.CSCertificate.Subject);
                CertStore.AddRevocationlist(Pki.Pki_("crl.der"));
                Assert.Equal(PerformResult.Failed, pa());
                CertStore.Clear(CertItemType.Any);
                p.CSCertificate = Der("ds.pem");
                Assert.Equal(PerformResult.Failed, pa());
                Assert.Equal(ValidityCheckType.Invalid, p.DocumentSecurity.Validity.DSSignatureCheck);
            }
        }

        /// <summary>
        /// The master list's CSCA does not count as an X.509 entry, yet it is the second item of
        /// all kinds. Replacing Data with ml2, a second signed copy of the same list, keeps two
        /// items. CRL data is refused as master list data. Delete takes the list's CSCA with it,
        /// leaving no items.
        /// </summary>
        [Fact]
        public void DeletingAMasterlistRemovesItsCertificates()
        {
            Masterlist ml = CertStore.AddMasterlist(Pki.Pki_("ml.der"));
            Assert.Equal(new[] { "UT", "UT-CSCA" }, new[] { ml.IssuerCountry, ml.IssuerCommon });
            Assert.StartsWith(DateTime.UtcNow.ToString("yyyy-"), ml.SigningTime);
            Assert.Equal(0, CertStore.GetCount(CertItemType.X509));
            Assert.Equal(Pki.Pki_("csca.der"), CertStore.GetItem(CertItemType.Any, 1).Data);
            ml.Data = Pki.Pki_("ml2.der");
            Assert.Equal(Pki.Pki_("ml2.der"), CertStore.GetMasterlist(0).Data);
            Assert.Equal(2, CertStore.GetCount(CertItemType.Any));
            Assert.Throws<ePassException>(() => ml.Data = Pki.Pki_("crl.der"));
            ml.Delete();
            Assert.Equal(0, CertStore.GetCount(CertItemType.Any));
        }

        // A SHA-512 terminal below the SHA-256 DV; the handler signs with the store's key of it.
        static readonly byte[] Is512 = Pki.Cv("UTDV0000001", "UTIS0000001", 0, Pki.IsKey, Pki.DvKey, 5);

        /// <summary>
        /// Hands back the signature the library computed with the terminal key held in the store,
        /// or an empty one when it computed none.
        /// </summary>
        static Result Sign(TADataInfo info)
        {
            info.Signature = info.CalculatedSignature ?? new byte[0];
            return Result.Succeeded;
        }

        /// <summary>
        /// Checks that the chip names the CVCA as its trusted authority. It then returns the DV
        /// followed by the SHA-512 terminal certificate as the chain.
        /// </summary>
        static Result Chain(TADataInfo info)
        {
            Assert.Equal("UTCVCA00001", info.AuthorityReferences.GetString(0));
            info.CertificateChain.Set(0, Pki.Dv);
            info.CertificateChain.Set(1, Is512);
            return Result.Succeeded;
        }

        /// <summary>
        /// Is512 goes into the store with its private key so that Sign gets a CalculatedSignature.
        /// The PACE handler takes the last protocol offered, which is expected to be
        /// id-PACE-ECDH-GM-AES-CBC-CMAC-256. The CA handler chooses nothing, and CA ends with
        /// id-CA-ECDH-AES-CBC-CMAC-128. TA succeeds with the chain that Chain supplies.
        /// </summary>
        [Fact]
        public void EachCallbackIsCalledDuringPerformAndItsAnswerIsUsed()
        {
            var states = new List<PerformProgressState>();
            var data = new List<string>();
            var validations = new List<string>();
            Api.SetCustomProgressReporter(i => { });
            Api.SetCustomProgressReporter(i => states.Add(i.StateEnum));
            Api.SetCustomDataGrabber(i => data.Add(i.Fullname));
            Api.SetCustomValidationGrabber(i => validations.Add(i.Validation + "=" + i.ResultEnum));
            CertStore.AddCVCert(Is512).PrivateKey = Pki.Pkcs1(Pki.IsKey);
            using (var p = new Processor(Pki.Eac))
            {
                p.SetCustomPACESelectHandler(i => { i.Selected = i.Protocols.Size - 1; return Result.Succeeded; });
                p.SetCustomCASelectHandler(i => Result.Succeeded);
                p.SetCustomTAGetCertChainHandler(Chain);
                p.SetCustomTASignChallengeHandler(Sign);
                Assert.True(p.Perform(PerformScenario.Default, EPassTests.Mrz));
                Assert.Equal("0.4.0.127.0.7.2.2.4.2.4", p.Session.GetString("PACEProtocol"));
                Assert.Equal("0.4.0.127.0.7.2.2.3.2.2", p.Session.GetString("CAProtocol"));
                Assert.Equal(PerformResult.Succeeded, p.Session.TerminalAuthentication);
            }
            // Perform is expected to report its steps in this order and to end with Finished. The
            // data grabber gets each item's full path, and the validation grabber gets each check
            // with its result.
            Assert.Equal(new[] { PerformProgressState.SearchChip, PerformProgressState.BasicAccess, PerformProgressState.ChipAuthentication,
                PerformProgressState.TerminalAuthentication, PerformProgressState.ActiveAuthentication, PerformProgressState.ReadingCommonFile },
                states.Take(6).ToArray());
            Assert.Equal(PerformProgressState.Finished, states.Last());
            Assert.Contains("MRZData/DocumentNumber", data);
            Assert.Contains("ChipDataAuthenticity=Valid", validations);
        }

        /// <summary>
        /// Only the processor's newest PACE handler runs, not the replaced one or the global one,
        /// and its Failed answer fails PACE and the whole Perform. Setting the processor handler to
        /// null lets the global one run. A failing generic TA_GetCertChain function, which gets its
        /// input as a map, fails terminal authentication only, while Perform and chip
        /// authentication still succeed.
        /// </summary>
        [Fact]
        public void AFailingHandlerFailsItsStepAndAReplacedOneIsTheOneCalled()
        {
            var calls = new List<string>();
            Api.SetCustomPACESelectHandler(i => { calls.Add("global"); return Result.Succeeded; });
            using (var p = new Processor(Pki.Eac))
            {
                p.SetCustomPACESelectHandler(i => { calls.Add("old"); return Result.Succeeded; });
                p.SetCustomPACESelectHandler(i => { calls.Add("new"); return Result.Failed; });
                Assert.False(p.Perform(PerformScenario.Default, EPassTests.Mrz));
                Assert.Equal(PerformResult.Failed, p.Session.PACE);
                p.SetCustomPACESelectHandler(null);
                p.SetCustomFunction(CustomInterfaceType.TA_GetCertChain, (type, sender, map) =>
                {
                    calls.Add(type + " " + map.GetListObject("AuthorityReferences").GetString(0));
                    return Result.Failed;
                });
                Assert.True(p.Perform(PerformScenario.Default, EPassTests.Mrz));
                Assert.Equal(PerformResult.Succeeded, p.Session.ChipAuthentication);
                Assert.Equal(PerformResult.Failed, p.Session.TerminalAuthentication);
            }
            Assert.Equal(new[] { "new", "global", "TA_GetCertChain UTCVCA00001" }, calls);
        }
    }
}
