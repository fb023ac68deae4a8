/*
 * Wraps a signed-data map, returning the blobs and strings as read and wrapping the DSCertificate,
 * CSCertificate and Validity sub-entries in their own typed objects. Each getter reads again on
 * every access, so a new wrapper is built per call, and a null PropertyInfo yields null rather
 * than a wrapper.
 */
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
	public class SignedData : MapObject
	{
		internal SignedData(PropertyInfo info)
			: base(info)
		{
		}

		public CertificateInfo DSCertificate
		{
			get
			{
				PropertyInfo info = GetPropertyInfo("DSCertificate");
				return info == null ? null : new CertificateInfo(info);
			}
		}

		public CertificateInfo CSCertificate
		{
			get
			{
				PropertyInfo info = GetPropertyInfo("CSCertificate");
				return info == null ? null : new CertificateInfo(info);
			}
		}

		public byte[] Content
		{
			get { return GetBlob("Content"); }
		}

		public string ContentType
		{
			get { return GetString("ContentType"); }
		}

		public byte[] ContentTypeRaw
		{
			get { return GetBlob("ContentTypeRaw"); }
		}

		public byte[] SignerInfo
		{
			get { return GetBlob("SignerInfo"); }
		}

		public ValidityInfo Validity
		{
			get
			{
				PropertyInfo info = GetPropertyInfo("Validity");
				return info == null ? null : new ValidityInfo(info);
			}
		}
	}
}
