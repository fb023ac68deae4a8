/*
 * Static entry point to a native certificate store, grouped by CertItemType. Counting and clearing
 * go straight to native calls, and their return codes pass through ePassNative.AssertApi3. The Get
 * methods wrap a store index in a new object. The Add methods hand raw bytes to the matching
 * constructor, which does the rest. The four enumerable properties combine the two: each reads the
 * count for one type and yields a fresh wrapper for every index from 0 up to that count.
 */
using System.Collections.Generic;
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
    public class CertStore
    {
        public static int GetCount(CertItemType type)
        {
            // count starts at 0 and is filled in by the native call through the ref parameter.
            int count = 0;
            ePassNative.AssertApi3(ePassNative.ePassCertStoreCount(type, ref count));
            return count;
        }

        public static void Clear(CertItemType type)
        {
            ePassNative.AssertApi3(ePassNative.ePassCertStoreClear(type));
        }

        public static CertItem GetItem(CertItemType type, int index)
        {
            return new CertItem(type, index);
        }

        public static X509Cert GetX509Cert(int index)
        {
            return new X509Cert(index);
        }

        public static CVCert GetCVCert(int index)
        {
            return new CVCert(index);
        }

        public static Masterlist GetMasterlist(int index)
        {
            return new Masterlist(index);
        }

        public static Revocationlist GetRevocationlist(int index)
        {
            return new Revocationlist(index);
        }

        /// <summary>
        /// Nothing here touches the store itself; whatever adding means is left to the
        /// CertItem(type, data) constructor.
        /// </summary>
        public static CertItem AddItem(CertItemType type, byte[] data)
        {
            return new CertItem(type, data);
        }

        public static X509Cert AddX509Cert(byte[] data)
        {
            return new X509Cert(data);
        }

        public static CVCert AddCVCert(byte[] data)
        {
            return new CVCert(data);
        }

        public static Masterlist AddMasterlist(byte[] data)
        {
            return new Masterlist(data);
        }

        public static Revocationlist AddRevocationlist(byte[] data)
        {
            return new Revocationlist(data);
        }

        public static IEnumerable<X509Cert> X509Certs
        {
            get
            {
                // As an iterator, this body runs only when enumeration starts, and the count is
                // read once at that point. With 3 X.509 items it yields indices 0, 1 and 2 even if
                // the store changes during the loop. The three properties below work the same way.
                for (int i = 0, count = GetCount(CertItemType.X509); i < count; i++)
                    yield return GetX509Cert(i);
            }
        }

        public static IEnumerable<CVCert> CVCerts
        {
            get
            {
                for (int i = 0, count = GetCount(CertItemType.CV); i < count; i++)
                    yield return GetCVCert(i);
            }
        }

        public static IEnumerable<Masterlist> Masterlists
        {
            get
            {
                for (int i = 0, count = GetCount(CertItemType.Masterlist); i < count; i++)
                    yield return GetMasterlist(i);
            }
        }

        public static IEnumerable<Revocationlist> Revocationlists
        {
            get
            {
                for (int i = 0, count = GetCount(CertItemType.Revocationlist); i < count; i++)
                    yield return GetRevocationlist(i);
            }
        }
    }
}
