using SBCryptoProvBuiltInSym;

namespace SBCAST128
{
	/// <summary>
	/// CAST-128 (RFC 2144) 8-byte blocks with 128-bit keys. The schedule holds the packed key; the
	/// rounds run in BouncyCastle's CAST5.
	/// </summary>
	public class __Global
	{
		public static void ExpandKey(byte[] Key, ref uint[] ExpandedKey)
		{
			if ((Key == null) || (Key.Length == 0) || (Key.Length > 16))
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			ExpandedKey = new uint[32];
			TElBlockCipherEngines.Store(TElBlockCipherEngines.Pack(Key, true, 128), ExpandedKey);
		}

		private static void Process(ref byte[] OutBuf, int OutIndex, byte[] InBuf, int InIndex, uint[] Key, bool Encrypt)
		{
			byte[] K;
			bool Dummy;
			TElBlockCipherEngines.Unpack(TElBlockCipherEngines.BytesOf(Key), out K, out Dummy);
			TElBlockCipherEngines.ProcessBlock("CAST128", K, Encrypt, InBuf, InIndex, OutBuf, OutIndex);
		}

		public static void Encrypt16(ref byte[] OutBuf, int OutIndex, byte[] InBuf, int InIndex, ref uint[] Key)
		{
			Process(ref OutBuf, OutIndex, InBuf, InIndex, Key, true);
		}

		public static void Decrypt16(ref byte[] OutBuf, int OutIndex, byte[] InBuf, int InIndex, ref uint[] Key)
		{
			Process(ref OutBuf, OutIndex, InBuf, InIndex, Key, false);
		}
	}
}
