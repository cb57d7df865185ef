using SBCryptoProvBuiltInSym;

namespace SBCamellia
{
	/// <summary>
	/// Camellia (RFC 3713) 16-byte blocks. The schedule keeps the packed key and direction in its
	/// first K row; the rounds run in BouncyCastle's Camellia.
	/// </summary>
	public class __Global
	{
		private static void ExpandKey(byte[] Key, bool Encrypt, ref TSBCamelliaExpandedKey ExpandedKey)
		{
			if ((Key == null) || ((Key.Length != 16) && (Key.Length != 24) && (Key.Length != 32)))
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			ExpandedKey.K = new uint[][] { new uint[9] };
			ExpandedKey.KE = new uint[0][];
			ExpandedKey.KW = new uint[0][];
			TElBlockCipherEngines.Store(TElBlockCipherEngines.Pack(Key, Encrypt, 36), ExpandedKey.K[0]);
		}

		public static void ExpandKeyForEncryption(byte[] Key, ref TSBCamelliaExpandedKey ExpandedKey)
		{
			ExpandKey(Key, true, ref ExpandedKey);
		}

		public static void ExpandKeyForDecryption(byte[] Key, ref TSBCamelliaExpandedKey ExpandedKey)
		{
			ExpandKey(Key, false, ref ExpandedKey);
		}

		/// <summary>
		/// Runs one block in the direction the schedule was made for; LongKey (192 and 256-bit
		/// keys) is implied by the key itself.
		/// </summary>
		public static void EncryptBlock(byte[] InBuf, int InIndex, ref byte[] OutBuf, int OutIndex, ref TSBCamelliaExpandedKey ExpandedKey, bool LongKey)
		{
			byte[] K;
			bool Encrypt;
			TElBlockCipherEngines.Unpack(TElBlockCipherEngines.BytesOf(ExpandedKey.K[0]), out K, out Encrypt);
			TElBlockCipherEngines.ProcessBlock("Camellia", K, Encrypt, InBuf, InIndex, OutBuf, OutIndex);
		}
	}
}
