/*
 * Wraps an X.509 certificate, built either around a native reference or around raw bytes, and asks
 * the shared EPassFunctions instance for its details and its child certificates. Information is
 * fetched once and kept in the base-class information field. Children are fetched again on every
 * call, first by count and then one by one by index.
 */
using Calrefen.EPass.Types;
using System;

namespace Calrefen.EPass.Certificates
{
    public class X509Certificate : Certificate
    {
        internal X509Certificate(IntPtr reference)
            : base(CertificateType.X509, reference)
        {
        }

        internal X509Certificate(IntPtr reference, byte[] rawData)
            : base(CertificateType.X509, reference, rawData)
        {
        }

        public X509Certificate(byte[] rawData)
            : base(rawData, CertificateType.X509)
        {
        }

        public override CertificateInformation CertificateInformation
        {
            get
            {
                if (information == null)
                {
                    information = EPassFunctions.Instance.GetCertificateInformation(this);
                }
                // If the stored information is not an X509CertificateInformation, this cast throws
                // InvalidCastException.
                return (X509CertificateInformation)information;
            }
        }

        public override Certificate[] GetChildCertificates()
        {
            int childCertificateCount = EPassFunctions.Instance.GetX509CertificateCount(this);

            // A count of zero gives null, not an empty array, so callers must check for null.
            if (childCertificateCount == 0)
            {
                return null;
            }

            X509Certificate[] childCertificates = new X509Certificate[childCertificateCount];

            for (int i = 0; i < childCertificateCount; i++)
            {
                childCertificates[i] = EPassFunctions.Instance.GetX509Certificate(this, i);
            }

            return childCertificates;
        }
    }
}
