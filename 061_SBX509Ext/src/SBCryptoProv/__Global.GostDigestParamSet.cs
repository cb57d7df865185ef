using SBUtils;

namespace SBCryptoProv
{
	public partial class __Global
	{
		/// The GOST R 34.11 parameter set (an OID) a digest is computed with.
		public static readonly TBufferTypeConst SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET = (TBufferTypeConst)"gost-r3410-digest-paramset@mivazo.com";
	}
}
