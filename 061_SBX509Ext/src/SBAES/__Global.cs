using System;
using SBCryptoProvBuiltInSym;

namespace SBAES
{
	/// <summary>
	/// AES (FIPS 197) blocks for the built-in cipher. A key schedule holds the packed key and its
	/// direction; the rounds run in .NET's AES.
	/// </summary>
	public class __Global
	{
		private static void ExpandKey(byte[] Key, int Size, ref uint[] ExpandedKey)
		{
			if ((Key == null) || (Key.Length != Size))
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			ExpandedKey = new uint[16];
			TElBlockCipherEngines.Store(TElBlockCipherEngines.Pack(Key, true, 64), ExpandedKey);
		}

		/// <summary>
		/// Turns an encryption schedule into the decryption one.
		/// </summary>
		private static void ToDecryption(ref uint[] ExpandedKey)
		{
			byte[] Key;
			bool Encrypt;
			TElBlockCipherEngines.Unpack(TElBlockCipherEngines.BytesOf(ExpandedKey), out Key, out Encrypt);
			ExpandedKey = new uint[16];
			TElBlockCipherEngines.Store(TElBlockCipherEngines.Pack(Key, false, 64), ExpandedKey);
		}

		private static void Process(byte[] InBuf, int InIndex, uint[] Key, byte[] OutBuf, int OutIndex)
		{
			byte[] K;
			bool Encrypt;
			TElBlockCipherEngines.Unpack(TElBlockCipherEngines.BytesOf(Key), out K, out Encrypt);
			TElBlockCipherEngines.ProcessBlock("AES", K, Encrypt, InBuf, InIndex, OutBuf, OutIndex);
		}

		public static void ExpandKeyForEncryption128(byte[] Key, ref uint[] ExpandedKey) { ExpandKey(Key, 16, ref ExpandedKey); }
		public static void ExpandKeyForEncryption192(byte[] Key, ref uint[] ExpandedKey) { ExpandKey(Key, 24, ref ExpandedKey); }
		public static void ExpandKeyForEncryption256(byte[] Key, ref uint[] ExpandedKey) { ExpandKey(Key, 32, ref ExpandedKey); }
		public static void ExpandKeyForDecryption128(ref uint[] ExpandedKey) { ToDecryption(ref ExpandedKey); }
		public static void ExpandKeyForDecryption192(ref uint[] ExpandedKey) { ToDecryption(ref ExpandedKey); }
		public static void ExpandKeyForDecryption256(ref uint[] ExpandedKey) { ToDecryption(ref ExpandedKey); }

		public static void Encrypt128(byte[] InBuf, int InIndex, uint[] Key, ref byte[] OutBuf, int OutIndex) { Process(InBuf, InIndex, Key, OutBuf, OutIndex); }
		public static void Encrypt192(byte[] InBuf, int InIndex, uint[] Key, ref byte[] OutBuf, int OutIndex) { Process(InBuf, InIndex, Key, OutBuf, OutIndex); }
		public static void Encrypt256(byte[] InBuf, int InIndex, uint[] Key, ref byte[] OutBuf, int OutIndex) { Process(InBuf, InIndex, Key, OutBuf, OutIndex); }
		public static void Decrypt128(byte[] InBuf, uint[] Key, ref byte[] OutBuf) { Process(InBuf, 0, Key, OutBuf, 0); }
		public static void Decrypt192(byte[] InBuf, uint[] Key, ref byte[] OutBuf) { Process(InBuf, 0, Key, OutBuf, 0); }
		public static void Decrypt256(byte[] InBuf, uint[] Key, ref byte[] OutBuf) { Process(InBuf, 0, Key, OutBuf, 0); }
	}
}
