using SBCryptoProvBuiltInSym;

namespace SBSerpent
{
	/// <summary>
	/// Serpent 16-byte blocks. The schedule (33 x 4 words) holds the packed key; the rounds run in
	/// BouncyCastle's Serpent.
	/// </summary>
	public class __Global
	{
		public static void ExpandKey(byte[] Key, ref uint[,] ExpandedKey)
		{
			if ((Key == null) || (Key.Length == 0) || (Key.Length > 32))
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			ExpandedKey = new uint[33, 4];
			TElBlockCipherEngines.Store(TElBlockCipherEngines.Pack(Key, true, 528), ExpandedKey);
		}

		private static byte[] KeyOf(uint[,] ExpandedKey)
		{
			byte[] K;
			bool Dummy;
			TElBlockCipherEngines.Unpack(TElBlockCipherEngines.BytesOf(ExpandedKey), out K, out Dummy);
			return K;
		}

		public static void EncryptBlock(byte[] InBuf, int InIndex, ref byte[] OutBuf, int OutIndex, uint[,] ExpandedKey)
		{
			TElBlockCipherEngines.ProcessBlock("Serpent", KeyOf(ExpandedKey), true, InBuf, InIndex, OutBuf, OutIndex);
		}

		public static void DecryptBlock(byte[] InBuf, int InIndex, ref byte[] OutBuf, int OutIndex, uint[,] ExpandedKey)
		{
			TElBlockCipherEngines.ProcessBlock("Serpent", KeyOf(ExpandedKey), false, InBuf, InIndex, OutBuf, OutIndex);
		}
	}
}
