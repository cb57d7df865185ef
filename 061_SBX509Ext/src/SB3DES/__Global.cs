using System;

namespace SB3DES
{
	/// <summary>
	/// Triple DES (EDE, SP 800-67) over three DES schedules. Encryption runs E(K1) D(K2) E(K3),
	/// decryption D(K3) E(K2) D(K1); a 16-byte key uses K1 again as K3.
	/// </summary>
	public class __Global
	{
		private static void Keys(byte[] Key, out int K1, out int K2, out int K3)
		{
			if ((Key == null) || ((Key.Length != 16) && (Key.Length != 24)))
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			K1 = 0;
			K2 = 8;
			K3 = (Key.Length == 24) ? 16 : 0;
		}

		public static void ExpandKeyForEncryption(byte[] Key, ref byte[][,] ExpandedKey)
		{
			int K1, K2, K3;
			Keys(Key, out K1, out K2, out K3);
			ExpandedKey = new byte[3][,];
			SBDES.__Global.ExpandKey(Key, K1, true, ref ExpandedKey[0]);
			SBDES.__Global.ExpandKey(Key, K2, false, ref ExpandedKey[1]);
			SBDES.__Global.ExpandKey(Key, K3, true, ref ExpandedKey[2]);
		}

		public static void ExpandKeyForDecryption(byte[] Key, ref byte[][,] ExpandedKey)
		{
			int K1, K2, K3;
			Keys(Key, out K1, out K2, out K3);
			ExpandedKey = new byte[3][,];
			SBDES.__Global.ExpandKey(Key, K3, false, ref ExpandedKey[0]);
			SBDES.__Global.ExpandKey(Key, K2, true, ref ExpandedKey[1]);
			SBDES.__Global.ExpandKey(Key, K1, false, ref ExpandedKey[2]);
		}

		/// <summary>
		/// Runs the three stages of Key in order; each stage's schedule knows its direction.
		/// </summary>
		public static void Encrypt(byte[] InBuf, uint[][] Key, ref byte[] OutBuf)
		{
			byte[] A = new byte[8];
			byte[] B = new byte[8];
			Array.Copy(InBuf, 0, A, 0, 8);
			SBDES.__Global.Process(A, Key[0], B);
			SBDES.__Global.Process(B, Key[1], A);
			SBDES.__Global.Process(A, Key[2], B);
			Array.Copy(B, 0, OutBuf, 0, 8);
		}

		public static void Decrypt(byte[] InBuf, uint[][] Key, ref byte[] OutBuf)
		{
			Encrypt(InBuf, Key, ref OutBuf);
		}
	}
}
