using System;

namespace SBPGPUtils
{
	public class __Global
	{
		/// <summary>
		/// Maps an OpenPGP hash algorithm number (RFC 4880, 9.4) to the library's digest algorithm;
		/// an unknown number gives SB_ALGORITHM_UNKNOWN.
		/// </summary>
		public static int TranslateMDAlgorithmFromPGP(int Algorithm)
		{
			switch (Algorithm)
			{
				case 1: return SBConstants.__Global.SB_ALGORITHM_DGST_MD5;
				case 2: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
				case 3: return SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160;
				case 8: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
				case 9: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
				case 10: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
				case 11: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA224;
				default: return SBConstants.__Global.SB_ALGORITHM_UNKNOWN;
			}
		}

		/// <summary>
		/// The key ID in upper-case hex: all eight bytes, or with ShortID the last four (the short ID).
		/// </summary>
		public static string KeyID2Str(byte[] KeyID, bool ShortID)
		{
			int Len = (KeyID != null) ? KeyID.Length : 0;
			int Start = (ShortID && Len > 4) ? Len - 4 : 0;
			return SBUtils.__Global.BinaryToString(KeyID == null ? new byte[0] : KeyID, Start, Len - Start).ToUpperInvariant();
		}
	}
}
