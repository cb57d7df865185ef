/*
 * Supplies one lazily created PIV card crypto provider shared by all callers, plus two helpers
 * that strip leading zero bytes from binary values.
 */
using System;
using SBCryptoProv;
using SBUtils;
using SBStrUtils;

namespace SBCryptoProvCardPIV
{
	public static class __Global
	{
		/// <summary>
		/// Null until PIVCardCryptoProvider first runs; afterwards it holds the shared, registered
		/// instance.
		/// </summary>
		internal static SBCryptoProv.TElCustomCryptoProvider PIVCardCryptoProv;
		
		#region declare public function PIVCardCryptoProvider : TElCustomCryptoProvider
		public static SBCryptoProv.TElCustomCryptoProvider PIVCardCryptoProvider()
		{
			if (PIVCardCryptoProv == null)
			{
				PIVCardCryptoProv = new TElPIVCardCryptoProvider((SBCryptoProv.TElCustomCryptoProviderOptions)null);
				SBUtils.__Global.RegisterGlobalObject(PIVCardCryptoProv);
			}
			return PIVCardCryptoProv;
		}
		#endregion

		
		#region declare internal function TruncateZeros(const Buffer : ByteArray; Size : integer) : ByteArray
		/// <summary>
		/// Only the first Size bytes are scanned and copied, so Size must not exceed Buffer.Length;
		/// {0, 0, 5, 7} with Size 4 gives {5, 7}, and all zeros give an empty array.
		/// </summary>
		internal static byte[] TruncateZeros(byte[] Buffer, int Size)
		{
			int Index = 0;
			while ((Index <= Size - 1) && (Buffer[Index] == 0))
			{
				Index++;
			}
			return SBUtils.__Global.CloneArray(Buffer, Index, Size - Index);
		}
		#endregion

		
		#region declare internal function TrimParam(const Par : ByteArray) : ByteArray
		/// <summary>
		/// Unlike TruncateZeros, this never returns empty: {0, 0, 1} gives {1}, while null, empty
		/// or all-zero input gives the single byte {0}.
		/// </summary>
		internal static byte[] TrimParam(byte[] Par)
		{
			int ParLength = (Par != null) ? Par.Length : 0;
			int Index = 0;
			while ((Index < ParLength) && (Par[Index] == 0))
			{
				Index++;
			}
			
			byte[] Result = SBUtils.__Global.Copy(Par, Index, ParLength - Index);
			if ((Result == null) || (Result.Length == 0))
			{
				SBUtils.__Global.SetLength(ref Result, 1);
				Result[ 0 ] = 0;
			}
			return Result;
		}
		#endregion
	}
}
