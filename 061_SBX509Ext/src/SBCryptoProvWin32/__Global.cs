/*
 * Holds the state and constants shared by the Win32 crypto provider code. It has one lazily
 * created provider instance, four-byte algorithm identifier buffers and algorithm scheme name
 * strings. It also has a helper that strips leading zero bytes from a big-endian parameter.
 */
using System;
using SBUtils;
using SBConstants;
using SBTypes;
using SBSymmetricCrypto;

namespace SBCryptoProvWin32
{
    public sealed class __Global
    {
	
		private __Global()
		{
		}
		
		/// <summary>
		/// Cached provider, filled on the first call to Win32CryptoProvider and reused by later
		/// calls.
		/// </summary>
		internal static SBCryptoProv.TElCustomCryptoProvider Win32CryptoProv;

		internal static readonly TBufferTypeConst CALG_RSA_KEYX_ID = (TBufferTypeConst)"\x00\xa4\x00\x00";
		internal static readonly TBufferTypeConst CALG_DES_ID = (TBufferTypeConst)"\x01\x66\x00\x00";
		internal static readonly TBufferTypeConst CALG_3DES_ID = (TBufferTypeConst)"\x03\x66\x00\x00";
		internal static readonly TBufferTypeConst CALG_RC2_ID = (TBufferTypeConst)"\x02\x66\x00\x00";
		internal static readonly TBufferTypeConst CALG_RC4_ID = (TBufferTypeConst)"\x01\x68\x00\x00";
		internal static readonly TBufferTypeConst CALG_AES_128_ID = (TBufferTypeConst)"\x0E\x66\x00\x00";
		internal static readonly TBufferTypeConst CALG_AES_192_ID = (TBufferTypeConst)"\x0F\x66\x00\x00";
		internal static readonly TBufferTypeConst CALG_AES_256_ID = (TBufferTypeConst)"\x10\x66\x00\x00";
		internal static readonly TBufferTypeConst CALG_AES_ID = (TBufferTypeConst)"\x11\x66\x00\x00";
		internal static readonly TBufferTypeConst BLOB_ID_AND_RESERVED = (TBufferTypeConst)"\x01\x02\x00\x00";

		internal static readonly uint KP_IV = 0x00000001;

		internal static readonly TBufferTypeConst SB_ALGSCHEME_PKCS1 = (TBufferTypeConst)"pkcs#1";

		internal static readonly TBufferTypeConst SB_ALGSCHEME_OAEP = (TBufferTypeConst)"oaep";

		internal static readonly TBufferTypeConst SB_ALGSCHEME_PSS = (TBufferTypeConst)"pss";
	
		/// <summary>
		/// Creates the provider on the first call only; every later call returns that same object.
		/// </summary>
		public static SBCryptoProv.TElCustomCryptoProvider Win32CryptoProvider()
		{
			if (Win32CryptoProv == null)
				Win32CryptoProv = new TElWin32CryptoProvider();
			return Win32CryptoProv;
		}

		/// <summary>
		/// Removes leading zero bytes but never returns an empty array: a null, empty or all-zero
		/// input yields the single byte {0}.
		/// </summary>
		internal static byte[] TrimParam(byte[] Par)
		{
			int L = 0;
			while ((L < (((Par) != null) ? ((System.Array)Par).Length : 0)) && (Par[L] == 0))
				L++;
			// Copies from the first non-zero byte to the end, for example {0,0,5,7} becomes {5,7}.
			byte[] Result = SBUtils.__Global.Copy(Par, L, (((Par) != null) ? ((System.Array)Par).Length : 0) - L);
			// Reached when the input had no non-zero byte, for example {0,0}, which leaves nothing
			// after the copy.
			if ((((Result) != null) ? ((System.Array)Result).Length : 0) == 0)
			{
				SBUtils.__Global.SetLength(ref Result, 1);
				Result[0] = 0;
			}
			return Result;
		}		
    }
}
