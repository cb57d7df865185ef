using System;

namespace SBAuthDataStream
{
	/// <summary>
	/// The digest of one block of data: HMAC with MACKey (plain hash without a key) of the
	/// block's number (8 bytes, big-endian) and its bytes, cut to HashSize bytes.
	/// </summary>
	public class TElAuthenticatedDataDigester : SBUtils.TSBDisposableBase
	{
		protected int FAlgorithm;
		protected byte[] FMACKey;
		protected int FHashSize;

		public TElAuthenticatedDataDigester(int Algorithm, byte[] MACKey, int HashSize)
		{
			FAlgorithm = Algorithm;
			FMACKey = MACKey ?? new byte[0];
			FHashSize = HashSize;
		}

		/// <summary>The digest's length: HashSize, or the hash's own when HashSize is 0.</summary>
		public int HashSize
		{
			get { return FHashSize > 0 ? FHashSize : SBHashFunction.TElHashFunction.GetDigestSizeBits(FAlgorithm, null) / 8; }
		}

		public byte[] Digest(long BlockIndex, byte[] Buffer, int Index, int Count)
		{
			SBHashFunction.TElHashFunction Hash;
			if (FMACKey.Length > 0)
			{
				SBHashFunction.TElHMACKeyMaterial Key = new SBHashFunction.TElHMACKeyMaterial(null);
				Key.Key = FMACKey;
				Hash = new SBHashFunction.TElHashFunction(SBConstants.__Global.GetHMACAlgorithmByHashAlgorithm(FAlgorithm), Key);
			}
			else
				Hash = new SBHashFunction.TElHashFunction(FAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
			byte[] Number = new byte[8];
			for (int i = 0; i < 8; i++)
				Number[i] = (byte)(BlockIndex >> (56 - 8 * i));
			Hash.Update(Number, 0, 8);
			Hash.Update(Buffer, Index, Count);
			byte[] Result = Hash.Finish();
			return FHashSize > 0 && FHashSize < Result.Length ? SBUtils.__Global.Copy(Result, 0, FHashSize) : Result;
		}
	}
}
