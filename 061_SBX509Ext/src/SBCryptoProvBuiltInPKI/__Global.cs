using SBUtils;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// Unit-level helpers of the built-in public-key keys: the RSA key-format property values
	/// (the names the algorithm schemes use) and parameter trimming.
	/// </summary>
	public class __Global
	{
		protected __Global()
		{
		}

		internal static readonly TBufferTypeConst SB_KEYPROP_RSA_KEYFORMAT_PKCS1 = (TBufferTypeConst)"pkcs#1";
		internal static readonly TBufferTypeConst SB_KEYPROP_RSA_KEYFORMAT_OAEP = (TBufferTypeConst)"oaep";
		internal static readonly TBufferTypeConst SB_KEYPROP_RSA_KEYFORMAT_PSS = (TBufferTypeConst)"pss";

		/// <summary>
		/// A big-endian integer parameter without its leading zero bytes.
		/// </summary>
		internal static byte[] TrimParam(byte[] Value)
		{
			return SBUtils.__Global.TrimParam(Value);
		}
	}
}
