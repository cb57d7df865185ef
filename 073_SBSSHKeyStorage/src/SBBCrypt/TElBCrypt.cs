using System;
using System.Numerics;

namespace SBBCrypt
{
	/// <summary>
	/// The bcrypt core hash that bcrypt_pbkdf runs per block: an expensive Blowfish key schedule (salt and key
	/// mixed in 64 times) encrypting "OxychromaticBlowfishSwatDynamite" 64 times.
	/// </summary>
	public class TElBCrypt
	{
		static readonly uint[] InitialState = PiWords(18 + 4 * 256);

		/// <summary>
		/// Blowfish's initial P-array and S-boxes: the hexadecimal digits of pi's fraction, taken as
		/// 32-bit words (pi = 16 arctan 1/5 - 4 arctan 1/239, worked out in fixed point).
		/// </summary>
		static uint[] PiWords(int Count)
		{
			int bits = Count * 32 + 64;
			BigInteger one = BigInteger.One << bits;
			BigInteger pi = 16 * ArcTanInv(5, one) - 4 * ArcTanInv(239, one);
			pi = (pi - 3 * one) >> 64;
			uint[] Result = new uint[Count];
			for (int i = Count - 1; i >= 0; i--)
			{
				Result[i] = (uint)(pi & uint.MaxValue);
				pi >>= 32;
			}
			return Result;
		}

		static BigInteger ArcTanInv(int X, BigInteger One)
		{
			BigInteger term = One / X, sum = term, x2 = X * X;
			for (int n = 1; term != 0; n++)
			{
				term /= x2;
				sum += ((n & 1) == 1 ? -term : term) / (2 * n + 1);
			}
			return sum;
		}

		uint[] P = new uint[18];
		uint[][] S = new uint[4][];

		TElBCrypt()
		{
			Array.Copy(InitialState, P, 18);
			for (int i = 0; i < 4; i++)
			{
				S[i] = new uint[256];
				Array.Copy(InitialState, 18 + i * 256, S[i], 0, 256);
			}
		}

		uint F(uint X)
		{
			return ((S[0][X >> 24] + S[1][(X >> 16) & 0xff]) ^ S[2][(X >> 8) & 0xff]) + S[3][X & 0xff];
		}

		void Encipher(ref uint L, ref uint R)
		{
			uint xl = L ^ P[0], xr = R;
			for (int i = 1; i <= 16; i += 2)
			{
				xr ^= F(xl) ^ P[i];
				xl ^= F(xr) ^ P[i + 1];
			}
			L = xr ^ P[17];
			R = xl;
		}

		static uint StreamToWord(byte[] Data, ref int Pos)
		{
			uint w = 0;
			for (int i = 0; i < 4; i++)
			{
				w = (w << 8) | Data[Pos];
				Pos = (Pos + 1) % Data.Length;
			}
			return w;
		}

		/// <summary>
		/// The key schedule: Key is XORed into the P-array, then P and S are refilled by enciphering the
		/// chained block, XORed with the next words of Data when Data is given.
		/// </summary>
		void Expand(byte[] Data, byte[] Key)
		{
			int j = 0;
			for (int i = 0; i < 18; i++)
				P[i] ^= StreamToWord(Key, ref j);
			j = 0;
			uint l = 0, r = 0;
			for (int i = 0; i < 18 + 4 * 256; i += 2)
			{
				if (Data != null)
				{
					l ^= StreamToWord(Data, ref j);
					r ^= StreamToWord(Data, ref j);
				}
				Encipher(ref l, ref r);
				if (i < 18)
				{
					P[i] = l;
					P[i + 1] = r;
				}
				else
				{
					S[(i - 18) >> 8][(i - 18) & 0xff] = l;
					S[(i - 18) >> 8][((i - 18) & 0xff) + 1] = r;
				}
			}
		}

		/// <summary>
		/// bcrypt_hash of bcrypt_pbkdf: Key and Salt are the SHA-512 digests of the passphrase and the
		/// salted block; CipherText receives the 32 bytes, each 32-bit word little-endian.
		/// </summary>
		public static void EncryptRaw32(byte[] Key, byte[] Salt, ref byte[] CipherText)
		{
			TElBCrypt state = new TElBCrypt();
			state.Expand(Salt, Key);
			for (int i = 0; i < 64; i++)
			{
				state.Expand(null, Salt);
				state.Expand(null, Key);
			}
			byte[] magic = System.Text.Encoding.ASCII.GetBytes("OxychromaticBlowfishSwatDynamite");
			uint[] cdata = new uint[8];
			int j = 0;
			for (int i = 0; i < 8; i++)
				cdata[i] = StreamToWord(magic, ref j);
			for (int i = 0; i < 64; i++)
				for (int k = 0; k < 8; k += 2)
					state.Encipher(ref cdata[k], ref cdata[k + 1]);
			if (CipherText == null || CipherText.Length < 32)
				CipherText = new byte[32];
			for (int i = 0; i < 8; i++)
			{
				CipherText[4 * i] = (byte)cdata[i];
				CipherText[4 * i + 1] = (byte)(cdata[i] >> 8);
				CipherText[4 * i + 2] = (byte)(cdata[i] >> 16);
				CipherText[4 * i + 3] = (byte)(cdata[i] >> 24);
			}
		}
	}
}
