using System;
using SBCryptoProvBuiltInSym;

namespace SBDES
{
	/// <summary>
	/// DES (FIPS 46-3) blocks for the built-in ciphers. A key schedule (16 x 48 bytes) holds the
	/// packed key and its direction; the rounds run in .NET's DES.
	/// </summary>
	public class __Global
	{
		internal static void ExpandKey(byte[] Key, int Offset, bool Encrypt, ref byte[,] ExpandedKey)
		{
			if ((Key == null) || (Key.Length < Offset + 8))
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			byte[] K = new byte[8];
			Array.Copy(Key, Offset, K, 0, 8);
			ExpandedKey = new byte[16, 48];
			TElBlockCipherEngines.Store(TElBlockCipherEngines.Pack(K, Encrypt, 768), ExpandedKey);
		}

		public static void ExpandKeyForEncryption(byte[] Key, ref byte[,] ExpandedKey)
		{
			ExpandKey(Key, 0, true, ref ExpandedKey);
		}

		public static void ExpandKeyForDecryption(byte[] Key, ref byte[,] ExpandedKey)
		{
			ExpandKey(Key, 0, false, ref ExpandedKey);
		}

		/// <summary>
		/// Runs one 8-byte block through the schedule (any array holding a packed DES key).
		/// </summary>
		internal static void Process(byte[] InBuf, Array Key, byte[] OutBuf)
		{
			byte[] K;
			bool Encrypt;
			TElBlockCipherEngines.Unpack(TElBlockCipherEngines.BytesOf(Key), out K, out Encrypt);
			TElBlockCipherEngines.ProcessBlock("DES", K, Encrypt, InBuf, 0, OutBuf, 0);
		}

		public static void Encrypt(byte[] InBuf, byte[,] Key, ref byte[] OutBuf)
		{
			Process(InBuf, Key, OutBuf);
		}

		public static void Decrypt(byte[] InBuf, byte[,] Key, ref byte[] OutBuf)
		{
			Process(InBuf, Key, OutBuf);
		}
	}
}
