/*
 * Face biometric record adding a nullable FaceImageType; both constructors only forward their info
 * to BiometricInfo.
 */
using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
	public sealed class BiometricFace : BiometricInfo
	{
		internal BiometricFace(PropertyInfo info) : base(info) { }
		internal BiometricFace(IndexedInfo info) : base(info) { }

		public int? FaceImageType
		{
			get { return GetInt("FaceImageType"); }
		}
	}
}
