using SBCryptoProvBuiltInSym;

namespace SBIDEA
{
	/// <summary>
	/// IDEA 8-byte blocks with 128-bit keys. The schedule (52 subkeys) holds the packed key and
	/// direction; the rounds run in BouncyCastle's IDEA.
	/// </summary>
	public class __Global
	{
		public static void ExpandKeyForEncryption(byte[] Key, out ushort[] ExpandedKey)
		{
			if ((Key == null) || (Key.Length != 16))
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			ExpandedKey = new ushort[52];
			TElBlockCipherEngines.Store(TElBlockCipherEngines.Pack(Key, true, 104), ExpandedKey);
		}

		public static void ExpandKeyForDecryption(ushort[] EncryptionKey, out ushort[] ExpandedKey)
		{
			byte[] K;
			bool Encrypt;
			TElBlockCipherEngines.Unpack(TElBlockCipherEngines.BytesOf(EncryptionKey), out K, out Encrypt);
			ExpandedKey = new ushort[52];
			TElBlockCipherEngines.Store(TElBlockCipherEngines.Pack(K, false, 104), ExpandedKey);
		}

		private static void Process(byte[] InBuf, ushort[] Key, byte[] OutBuf)
		{
			byte[] K;
			bool Encrypt;
			TElBlockCipherEngines.Unpack(TElBlockCipherEngines.BytesOf(Key), out K, out Encrypt);
			TElBlockCipherEngines.ProcessBlock("IDEA", K, Encrypt, InBuf, 0, OutBuf, 0);
		}

		public static void Encrypt(byte[] InBuf, ushort[] Key, ref byte[] OutBuf)
		{
			Process(InBuf, Key, OutBuf);
		}

		public static void Decrypt(byte[] InBuf, ushort[] Key, ref byte[] OutBuf)
		{
			Process(InBuf, Key, OutBuf);
		}
	}
}
