/*
 * Wraps a signature-validity map: Digests and SigningTime are returned as read, and each check
 * property reads an integer code, passing -1 as the GetInt fallback, and turns it into a
 * ValidityCheckType through one shared converter.
 */
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
	public class ValidityInfo : MapObject
	{
		internal ValidityInfo(PropertyInfo info)
			: base(info)
		{
		}

		public byte[] Digests
		{
			get { return GetBlob("Digests"); }
		}

		public string SigningTime
		{
			get { return GetString("SigningTime"); }
		}

		/// <summary>
		/// Codes 0 and 1 map to Invalid and Valid; 2 means NotYetValid only when checkperiod is
		/// set, so DigestCheck given 2 returns Unknown, as does the -1 fallback.
		/// </summary>
		private ValidityCheckType _to_ValidityCheckType(int result, bool checkperiod = false)
		{
			if (result == 0) return ValidityCheckType.Invalid;
			else if (result == 1) return ValidityCheckType.Valid;
			else if (checkperiod && result == 2) return ValidityCheckType.NotYetValid;
			else return ValidityCheckType.Unknown;
		}

		public ValidityCheckType DSPeriodCheck
		{
			get { return _to_ValidityCheckType(GetInt("DSPeriodCheckEnum", -1), true); }
		}
		public ValidityCheckType CSPeriodCheck
		{
			get { return _to_ValidityCheckType(GetInt("CSPeriodCheckEnum", -1), true); }
		}
		public ValidityCheckType DigestCheck
		{
			get { return _to_ValidityCheckType(GetInt("DigestCheckEnum", -1), false); }
		}
		public ValidityCheckType FileSignatureCheck
		{
			get { return _to_ValidityCheckType(GetInt("FileSignatureCheck", -1), false); }
		}
		public ValidityCheckType DSSignatureCheck
		{
			get { return _to_ValidityCheckType(GetInt("DSSignatureCheck", -1), false); }
		}
		public ValidityCheckType Result
		{
			get { return _to_ValidityCheckType(GetInt("ResultEnum", -1), false); }

		}
	}
}
