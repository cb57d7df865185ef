using System;
using SBCryptoProvBuiltInSym;

namespace SBRC2
{
	/// <summary>
	/// RC2 (RFC 2268) blocks with the effective key length equal to the key length, and the
	/// RC2-CBC parameters of RFC 8018. The schedule holds the packed key; the rounds run in
	/// BouncyCastle's RC2.
	/// </summary>
	public class __Global
	{
		public static void ExpandKey(byte[] Key, ref ushort[] ExpandedKey)
		{
			if ((ExpandedKey == null) || (ExpandedKey.Length != 64))
				ExpandedKey = new ushort[64];
			TElBlockCipherEngines.Store(TElBlockCipherEngines.Pack(Key, true, 128), ExpandedKey);
		}

		private static void Process(byte[] InBuf, ushort[] Key, byte[] OutBuf, bool Encrypt)
		{
			byte[] K;
			bool Dummy;
			TElBlockCipherEngines.Unpack(TElBlockCipherEngines.BytesOf(Key), out K, out Dummy);
			TElBlockCipherEngines.ProcessBlock("RC2", K, Encrypt, InBuf, 0, OutBuf, 0);
		}

		public static void Encrypt(byte[] InBuf, ushort[] Key, ref byte[] OutBuf)
		{
			Process(InBuf, Key, OutBuf, true);
		}

		public static void Decrypt(byte[] InBuf, ushort[] Key, ref byte[] OutBuf)
		{
			Process(InBuf, Key, OutBuf, false);
		}

		/// <summary>
		/// Reads RC2-CBC-Parameter ::= SEQUENCE { rc2ParameterVersion INTEGER OPTIONAL, iv OCTET
		/// STRING }; a bare OCTET STRING is the IV alone. The version maps to the effective key
		/// bits (160: 40, 120: 64, 58: 128, 256 and up: itself); an absent version means 32.
		/// </summary>
		public static bool ParseASN1Params(byte[] Params, ref byte[] IV, ref int KeyBits)
		{
			if ((Params == null) || (Params.Length < 2))
				return false;
			int Pos = 0;
			if (Params[0] == 0x04)
			{
				IV = ReadElement(Params, ref Pos);
				KeyBits = 32;
				return IV != null;
			}
			if (Params[0] != 0x30)
				return false;
			byte[] Seq = ReadElement(Params, ref Pos);
			if (Seq == null)
				return false;
			Pos = 0;
			KeyBits = 32;
			if ((Seq.Length > 0) && (Seq[0] == 0x02))
			{
				byte[] Version = ReadElement(Seq, ref Pos);
				if ((Version == null) || (Version.Length == 0) || (Version.Length > 4))
					return false;
				int V = 0;
				for (int i = 0; i < Version.Length; i++)
					V = (V << 8) | Version[i];
				if (V == 160) KeyBits = 40;
				else if (V == 120) KeyBits = 64;
				else if (V == 58) KeyBits = 128;
				else if (V >= 256) KeyBits = V;
				else return false;
			}
			if ((Pos >= Seq.Length) || (Seq[Pos] != 0x04))
				return false;
			IV = ReadElement(Seq, ref Pos);
			return IV != null;
		}

		public static void WriteASN1Params(byte[] IV, int KeyBits, ref byte[] Params)
		{
			int V;
			if (KeyBits == 40) V = 160;
			else if (KeyBits == 64) V = 120;
			else if (KeyBits == 128) V = 58;
			else V = KeyBits;
			byte[] Version = (V < 128) ? new byte[] { (byte)V } : (V < 32768) ? new byte[] { (byte)(V >> 8), (byte)V } : new byte[] { 0, (byte)(V >> 16), (byte)(V >> 8), (byte)V };
			int IVLen = (IV != null) ? IV.Length : 0;
			int Len = 2 + Version.Length + 2 + IVLen;
			Params = new byte[2 + Len];
			int P = 0;
			Params[P++] = 0x30;
			Params[P++] = (byte)Len;
			Params[P++] = 0x02;
			Params[P++] = (byte)Version.Length;
			Array.Copy(Version, 0, Params, P, Version.Length);
			P += Version.Length;
			Params[P++] = 0x04;
			Params[P++] = (byte)IVLen;
			if (IVLen > 0)
				Array.Copy(IV, 0, Params, P, IVLen);
		}

		private static byte[] ReadElement(byte[] Buffer, ref int Pos)
		{
			if (Pos + 2 > Buffer.Length)
				return null;
			int Len = Buffer[Pos + 1];
			int Start = Pos + 2;
			if (Len > 0x80)
			{
				int N = Len & 0x7F;
				if ((N > 2) || (Start + N > Buffer.Length))
					return null;
				Len = 0;
				for (int i = 0; i < N; i++)
					Len = (Len << 8) | Buffer[Start + i];
				Start += N;
			}
			else if (Len == 0x80)
				return null;
			if (Start + Len > Buffer.Length)
				return null;
			byte[] Result = new byte[Len];
			Array.Copy(Buffer, Start, Result, 0, Len);
			Pos = Start + Len;
			return Result;
		}
	}
}
