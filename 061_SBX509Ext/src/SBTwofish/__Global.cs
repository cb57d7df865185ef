using SBCryptoProvBuiltInSym;

namespace SBTwofish
{
	/// <summary>
	/// Twofish 16-byte blocks with 128, 192 or 256-bit keys.
	/// </summary>
	public class __Global
	{
		public static void ExpandKey(byte[] Key, ref TTwofishExpandedKey ExpandedKey)
		{
			if ((Key == null) || ((Key.Length != 16) && (Key.Length != 24) && (Key.Length != 32)))
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			ExpandedKey.Key = (byte[])Key.Clone();
		}

		public static void EncryptBlock(TTwofishExpandedKey ExpandedKey, byte[] InBuf, int InIndex, ref byte[] OutBuf, int OutIndex)
		{
			TElBlockCipherEngines.ProcessBlock("Twofish", ExpandedKey.Key, true, InBuf, InIndex, OutBuf, OutIndex);
		}

		public static void DecryptBlock(TTwofishExpandedKey ExpandedKey, byte[] InBuf, int InIndex, ref byte[] OutBuf, int OutIndex)
		{
			TElBlockCipherEngines.ProcessBlock("Twofish", ExpandedKey.Key, false, InBuf, InIndex, OutBuf, OutIndex);
		}
	}
}
