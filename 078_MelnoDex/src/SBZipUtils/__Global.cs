using System;

namespace SBZipUtils
{
	public static class __Global
	{
		/// <summary>The charset of names stored without the UTF-8 flag: the DOS code page 437.</summary>
		public static string OEMEncodingName()
		{
			return "ibm437";
		}

		/// <summary>Writes Value little-endian at Index, growing Buffer when it is too short.</summary>
		public static void UINT32ToBuffer(ref byte[] Buffer, int Index, uint Value)
		{
			if (Buffer == null || Buffer.Length < Index + 4)
				Array.Resize(ref Buffer, Index + 4);
			Buffer[Index] = (byte)Value;
			Buffer[Index + 1] = (byte)(Value >> 8);
			Buffer[Index + 2] = (byte)(Value >> 16);
			Buffer[Index + 3] = (byte)(Value >> 24);
		}

		/// <summary>A copy of Buffer with its bytes in reverse order (CryptoAPI keeps big numbers little-endian).</summary>
		public static byte[] ReverseBuffer(byte[] Buffer)
		{
			if (Buffer == null)
				return new byte[0];
			byte[] Result = (byte[])Buffer.Clone();
			Array.Reverse(Result);
			return Result;
		}

		/// <summary>The hash algorithm of an archive's hash id (0x8003 MD5, 0x8004 SHA-1, 0x800C..0x800E SHA-2).</summary>
		public static int ZipHashAlgorithmToSBB(int Algorithm)
		{
			switch (Algorithm)
			{
				case 0x8003: return SBConstants.__Global.SB_ALGORITHM_DGST_MD5;
				case 0x8004: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
				case 0x800C: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
				case 0x800D: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
				case 0x800E: return SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
				default: throw new EElZipError(124944, "Invalid hash algorithm");
			}
		}

		/// <summary>Sets the three keys to their starting values (APPNOTE 6.1).</summary>
		public static void ZipInitializeEncryption(ref TSBZIPEncryptionContext Ctx)
		{
			Ctx.Key0 = 0x12345678;
			Ctx.Key1 = 0x23456789;
			Ctx.Key2 = 0x34567890;
		}

		static void UpdateKeys(ref TSBZIPEncryptionContext Ctx, byte B)
		{
			Ctx.Key0 = SBCRC.__Global.CRC32Table()[(Ctx.Key0 ^ B) & 0xFF] ^ (Ctx.Key0 >> 8);
			Ctx.Key1 = (Ctx.Key1 + (Ctx.Key0 & 0xFF)) * 134775813 + 1;
			Ctx.Key2 = SBCRC.__Global.CRC32Table()[(Ctx.Key2 ^ (Ctx.Key1 >> 24)) & 0xFF] ^ (Ctx.Key2 >> 8);
		}

		static byte DecryptByte(ref TSBZIPEncryptionContext Ctx)
		{
			uint T = (Ctx.Key2 | 2) & 0xFFFF;
			return (byte)((T * (T ^ 1)) >> 8);
		}

		/// <summary>Feeds Size bytes of Data (the password) into the keys.</summary>
		public static void ZipUpdateKeys(ref TSBZIPEncryptionContext Ctx, byte[] Data, int Start, int Size)
		{
			for (int i = 0; i < Size; i++)
				UpdateKeys(ref Ctx, Data[Start + i]);
		}

		public static void ZipEncrypt(ref TSBZIPEncryptionContext Ctx, byte[] InBuffer, int InIndex, int Size, ref byte[] OutBuffer, int OutIndex)
		{
			for (int i = 0; i < Size; i++)
			{
				byte P = InBuffer[InIndex + i];
				OutBuffer[OutIndex + i] = (byte)(P ^ DecryptByte(ref Ctx));
				UpdateKeys(ref Ctx, P);
			}
		}

		public static void ZipDecrypt(ref TSBZIPEncryptionContext Ctx, byte[] InBuffer, int InIndex, int Size, ref byte[] OutBuffer, int OutIndex)
		{
			for (int i = 0; i < Size; i++)
			{
				byte P = (byte)(InBuffer[InIndex + i] ^ DecryptByte(ref Ctx));
				UpdateKeys(ref Ctx, P);
				OutBuffer[OutIndex + i] = P;
			}
		}

		/// <summary>
		/// Strong encryption's key from SHA-1 over Data (the password, or the IV and the random
		/// data): the digest, xored into 64 bytes of 0x36 and of 0x5C, each hashed again, gives 40
		/// key bytes of which the cipher takes KeySize.
		/// </summary>
		public static byte[] ZipStrongDeriveKey(byte[] Data, int KeySize)
		{
			using (System.Security.Cryptography.SHA1 H = System.Security.Cryptography.SHA1.Create())
			{
				byte[] Digest = H.ComputeHash(Data);
				byte[] Result = new byte[40];
				for (int Half = 0; Half < 2; Half++)
				{
					byte[] Buf = new byte[64];
					for (int i = 0; i < 64; i++)
						Buf[i] = (byte)((Half == 0 ? 0x36 : 0x5C) ^ (i < Digest.Length ? Digest[i] : 0));
					Array.Copy(H.ComputeHash(Buf), 0, Result, 20 * Half, 20);
				}
				return SBUtils.__Global.Copy(Result, 0, KeySize);
			}
		}

		/// <summary>The key bytes of a strong encryption algorithm id at BitLen (DES and 3DES keys carry parity bits).</summary>
		public static int ZipStrongKeySize(uint Algorithm, uint BitLen)
		{
			switch (Algorithm)
			{
				case 0x6601: return 8;
				case 0x6603: return 24;
				case 0x6609: return 16;
				default: return (int)BitLen / 8;
			}
		}

		/// <summary>A packed MS-DOS date and time (local time) as a DateTime; an invalid pair gives 1980-01-01.</summary>
		public static DateTime DosDateTimeToDateTime(uint Date, uint Time)
		{
			try
			{
				return new DateTime((int)((Date >> 9) & 0x7F) + 1980, (int)Math.Max(1, (Date >> 5) & 0x0F), (int)Math.Max(1, Date & 0x1F),
					(int)((Time >> 11) & 0x1F), (int)((Time >> 5) & 0x3F), (int)(Time & 0x1F) * 2);
			}
			catch (ArgumentOutOfRangeException)
			{
				return new DateTime(1980, 1, 1);
			}
		}

		public static void DateTimeToDosDateTime(DateTime Value, out uint Date, out uint Time)
		{
			if (Value.Year < 1980)
				Value = new DateTime(1980, 1, 1);
			Date = (uint)(((Value.Year - 1980) << 9) | (Value.Month << 5) | Value.Day);
			Time = (uint)((Value.Hour << 11) | (Value.Minute << 5) | (Value.Second / 2));
		}
	}
}
