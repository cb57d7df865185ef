/*
 * Supplies constants and static helpers for reading and writing SSH key data. It has error codes,
 * algorithm ids and raw byte markers. Two helpers turn a passphrase into cipher key bytes: one by
 * MD5, one by SHA-1. PuTTYHMACSimple computes an HMAC-SHA1 over data, keyed from a passphrase.
 * Other helpers build PKCS-encoded RSA and DSS private key blobs with a two-pass encoder call
 * (size query, then fill), scan CR/LF-delimited lines in byte buffers, and write length-prefixed
 * integers. The static constructor fills the shared AnsiString fields before any member is used.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using SBUtils;
using SBRandom;
using SBX509;
using SBStringList;
using SBMath;
using SBDSA;
using SBRSA;
using SBPEM;
using SBMD;
using SBSHA;
using SBSSHUtils;
using SB3DES;
using SBAES;
using SBHMAC;
using SBSSHCommon;
using SecureBlackbox.System;
namespace SBSSHKeyStorage
{
	public class __Global
	{
		/// <summary>
		/// Algorithm ids, with 65535 meaning no algorithm was given.
		/// </summary>
		public const int ALGORITHM_RSA = 0;
		public const int ALGORITHM_DSS = 1;
		public const int ALGORITHM_NOT_SPECIFIED = 65535;
		/// <summary>
		/// Error codes run consecutively from 3329 to 3338.
		/// </summary>
		public const int SB_ERROR_SSH_KEYS_INVALID_PUBLIC_KEY = 3329;
		public const int SB_ERROR_SSH_KEYS_INVALID_PRIVATE_KEY = 3330;
		public const int SB_ERROR_SSH_KEYS_FILE_READ_ERROR = 3331;
		public const int SB_ERROR_SSH_KEYS_FILE_WRITE_ERROR = 3332;
		public const int SB_ERROR_SSH_KEYS_UNSUPPORTED_ALGORITHM = 3333;
		public const int SB_ERROR_SSH_KEYS_INTERNAL_ERROR = 3334;
		public const int SB_ERROR_SSH_KEYS_BUFFER_TOO_SMALL = 3335;
		public const int SB_ERROR_SSH_KEYS_NO_PRIVATE_KEY = 3336;
		public const int SB_ERROR_SSH_KEYS_INVALID_PASSPHRASE = 3337;
		public const int SB_ERROR_SSH_KEYS_UNSUPPORTED_PEM_ALGORITHM = 3338;
		/// <summary>
		/// The Data of COLON, BACKSLASH and DBLQUOTE is set in the static constructor, not here.
		/// </summary>
		internal static readonly AnsiString COLON;
		/// <summary>
		/// GetLine compares each byte against this value to set its ColonFound flag.
		/// </summary>
		internal static readonly byte COLON_B = 58;
		internal static readonly AnsiString BACKSLASH;
		internal static readonly byte[] CRLF = new byte[] { 10 };
		internal static readonly AnsiString DBLQUOTE;
		internal static readonly byte[] SSHKEY_BEGIN_MARKER = new byte[] { 45, 45, 45, 45, 32, 66, 69, 71, 73, 78, 32, 83, 83, 72, 50, 32, 80, 85, 66, 76, 73, 67, 32, 75, 69, 89, 32, 45, 45, 45, 45 };
		internal static readonly byte[] SSHKEY_END_MARKER = new byte[] { 45, 45, 45, 45, 32, 69, 78, 68, 32, 83, 83, 72, 50, 32, 80, 85, 66, 76, 73, 67, 32, 75, 69, 89, 32, 45, 45, 45, 45 };
		internal static readonly byte[] SSHKEY_PRIVATE_BEGIN_MARKER = new byte[] { 45, 45, 45, 45, 32, 66, 69, 71, 73, 78, 32, 83, 83, 72, 50, 32, 69, 78, 67, 82, 89, 80, 84, 69, 68, 32, 80, 82, 73, 86, 65, 84, 69, 32, 75, 69, 89, 32, 45, 45, 45, 45 };
		internal static readonly byte[] SSHKEY_PRIVATE_END_MARKER = new byte[] { 45, 45, 45, 45, 32, 69, 78, 68, 32, 83, 83, 72, 50, 32, 69, 78, 67, 82, 89, 80, 84, 69, 68, 32, 80, 82, 73, 86, 65, 84, 69, 32, 75, 69, 89, 32, 45, 45, 45, 45 };
		/// <summary>
		/// Each prefix is a 4-byte big-endian length of 7 followed by seven bytes, the same layout
		/// WriteInt produces.
		/// </summary>
		internal static readonly byte[] SSHKEY_PREFIX_RSA = new byte[] { 0, 0, 0, 7, 115, 115, 104, 45, 114, 115, 97 };
		internal static readonly byte[] SSHKEY_PREFIX_DSS = new byte[] { 0, 0, 0, 7, 115, 115, 104, 45, 100, 115, 115 };
		internal static readonly byte[] SSHKEY_HEADER_SUBJECT = new byte[] { 83, 117, 98, 106, 101, 99, 116, 58, 32 };
		internal static readonly byte[] SSHKEY_HEADER_COMMENT = new byte[] { 67, 111, 109, 109, 101, 110, 116, 58, 32 };
		internal static readonly byte[] PuTTYKeyCounter0 = new byte[] { 0, 0, 0, 0 };
		internal static readonly byte[] PuTTYKeyCounter1 = new byte[] { 0, 0, 0, 1 };

		static __Global()
		{
			COLON.Data = new byte[] { 58 };
			BACKSLASH.Data = new byte[] { 92 };
			DBLQUOTE.Data = new byte[] { 34 };
			SBSSHKeyStorage();
		}

		/// <summary>
		/// Always returns a new array of NewLength bytes, or an empty one if NewLength is negative,
		/// holding the first min(Source.Length, NewLength) bytes of Source; for example, a 40-byte
		/// source cut to 32 keeps bytes 0 to 31, and a null source gives all zeros.
		/// </summary>
		private static byte[] SetLength(byte[] Source, int NewLength)
		{
			byte[] Result = new byte[(NewLength < 0) ? 0 : NewLength];
			if (NewLength > 0 && Source != null)
			{
				int count = (Source.Length > NewLength) ? NewLength : Source.Length;
				if (count > 0)
				{
					Array.Copy(Source, Result, count);
				}
			}
			return Result;
		}

		/// <summary>
		/// Returns 24 bytes: MD5(passphrase) followed by the first 8 bytes of MD5(passphrase
		/// followed by that first digest).
		/// </summary>
		internal static byte[] SSHCOMDeriveKey([In] byte[] Passphrase)
		{
			byte[] Result = new byte[16];
			TMessageDigest128 Digest;
			Digest = SBMD.Unit.HashMD5(Passphrase);
			SBUtils.__Global.Move(SBUtils.__Global.StructureToByteArray(Digest), 0, Result, 0, 16);
			// Result still holds only the 16-byte first digest here, so the second hash covers the
			// passphrase plus that digest; Result is grown to 24 only afterwards.
			Digest = SBMD.Unit.HashMD5((byte[])((TBufferTypeConst)Passphrase + (TBufferTypeConst)Result));
			Result = SetLength(Result, 24);
			SBUtils.__Global.Move(SBUtils.__Global.StructureToByteArray(Digest), 0, Result, 16, 8);
			return Result;
		}

		/// <summary>
		/// Derives the CRT exponents d mod (p-1) and d mod (q-1) from the given components, then
		/// hands all eight values to the RSA encoder.
		/// </summary>
		internal static byte[] BuildPKCSRSABlob([In] byte[] PublicModulus, [In] byte[] PublicExponent, [In] byte[] PrivateExponent, [In] byte[] P, [In] byte[] Q, [In] byte[] U, bool Unused = false)
		{
			byte[] Result = null;
			TLInt PMinus1 = default(TLInt);
			SBMath.Unit.LCreate(out PMinus1);
			TLInt QMinus1 = default(TLInt);
			SBMath.Unit.LCreate(out QMinus1);
			TLInt PrivExp = default(TLInt);
			SBMath.Unit.LCreate(out PrivExp);
			TLInt Tmp = default(TLInt);
			SBMath.Unit.LCreate(out Tmp);
			SBUtils.__Global.PointerToLInt(ref PMinus1, P);
			SBMath.Unit.LDec(ref PMinus1);
			SBUtils.__Global.PointerToLInt(ref QMinus1, Q);
			SBMath.Unit.LDec(ref QMinus1);
			SBUtils.__Global.PointerToLInt(ref PrivExp, PrivateExponent);
			SBMath.Unit.LMod(PrivExp, PMinus1, ref Tmp);
			int Size = 0;
			// The buffer gets four bytes per unit of Tmp.Length, and LIntToPointer writes the
			// value into it.
			byte[] Exponent1 = SetLength(null, Tmp.Length << 2);
			SBUtils.__Global.LIntToPointer(Tmp, ref Exponent1, ref Size);
			SBMath.Unit.LMod(PrivExp, QMinus1, ref Tmp);
			byte[] Exponent2 = SetLength(null, Tmp.Length << 2);
			SBUtils.__Global.LIntToPointer(Tmp, ref Exponent2, ref Size);
			// The big integers are released before encoding, because only the byte arrays are
			// needed from here on.
			SBMath.Unit.LDestroy(ref PMinus1);
			SBMath.Unit.LDestroy(ref QMinus1);
			SBMath.Unit.LDestroy(ref PrivExp);
			SBMath.Unit.LDestroy(ref Tmp);
			// Size must be reset here because LIntToPointer left a value in it. The first encode
			// call, with a null buffer, reports the needed size; the second fills a buffer of that
			// size, and the result is then trimmed to the final Size.
			Size = 0;
			SBRSA.Unit.EncodePrivateKey(PublicModulus, PublicExponent, PrivateExponent, P, Q, Exponent1, Exponent2, U, ref Result, ref Size);
			Result = SetLength(Result, Size);
			SBRSA.Unit.EncodePrivateKey(PublicModulus, PublicExponent, PrivateExponent, P, Q, Exponent1, Exponent2, U, ref Result, ref Size);
			Result = SetLength(Result, Size);
			return Result;
		}

		/// <summary>
		/// Uses the same two-pass pattern as the RSA blob: query the length, size the buffer,
		/// encode again, then trim.
		/// </summary>
		internal static byte[] BuildPKCSDSSBlob([In] byte[] P, [In] byte[] Q, [In] byte[] G, [In] byte[] Y, [In] byte[] X)
		{
			byte[] Result = null;
			int LenRes = 0;
			SBDSA.Unit.EncodePrivateKey(P, Q, G, Y, X, ref Result, ref LenRes);
			Result = SetLength(Result, LenRes);
			SBDSA.Unit.EncodePrivateKey(P, Q, G, Y, X, ref Result, ref LenRes);
			Result = SetLength(Result, LenRes);
			return Result;
		}

		/// <summary>
		/// Key is SHA-1(PuTTYKeyCounter0 || passphrase) followed by SHA-1(PuTTYKeyCounter1 || passphrase), 40 bytes cut to 32.
		/// Both counters are 4-byte big-endian 0 and 1.
		/// </summary>
		internal static byte[] PuTTYDeriveKey([In] string Passphrase)
		{
			byte[] result;
			SBSHA.TSHA1Context Ctx = new SBSHA.TSHA1Context();
			Ctx.Initialize();
			SBSHA.Unit.InitializeSHA1(ref Ctx);
			SBSHA.Unit.HashSHA1(ref Ctx, PuTTYKeyCounter0, 4);
			SBSHA.Unit.HashSHA1(ref Ctx, SBUtils.__Global.BytesOfString(Passphrase));
			TMessageDigest160 Digest = SBSHA.Unit.FinalizeSHA1(ref Ctx);
			result = SBUtils.__Global.DigestToBinary160(Digest);
			// Reinitializing the same context starts a second, independent hash, so the first
			// digest does not feed into it.
			SBSHA.Unit.InitializeSHA1(ref Ctx);
			SBSHA.Unit.HashSHA1(ref Ctx, PuTTYKeyCounter1, 4);
			SBSHA.Unit.HashSHA1(ref Ctx, SBUtils.__Global.BytesOfString(Passphrase));
			Digest = SBSHA.Unit.FinalizeSHA1(ref Ctx);
			result = (byte[])((TBufferTypeConst)result + (TBufferTypeConst)SBUtils.__Global.DigestToBinary160(Digest));
			result = SetLength(result, 32);
			return result;
		}

		/// <summary>
		/// HMAC-SHA1 over Data. The key is the 20-byte SHA-1 of the literal prefix followed by the
		/// passphrase, padded to the 64-byte SHA-1 block. The inner hash is SHA-1 of the key XOR
		/// 0x36 followed by Data, and the outer hash is SHA-1 of the key XOR 0x5C followed by the
		/// inner digest.
		/// </summary>
		internal static TMessageDigest160 PuTTYHMACSimple([In] string Passphrase, [In] byte[] Data)
		{
			int i;
			int KeyLen;
			SBSHA.TSHA1Context Ctx1 = new SBSHA.TSHA1Context();
			Ctx1.Initialize();
			SBSHA.TSHA1Context Ctx2 = new SBSHA.TSHA1Context();
			Ctx2.Initialize();
			byte[] Key = null;
			TMessageDigest160 EKey;
			byte[] Nk = SBUtils.__Global.BytesOfString("putty-private-key-file-mac-key" + Passphrase);
			EKey = SBSHA.Unit.HashSHA1(Nk);
			byte[] KeyDigest = new byte[20];
			SBUtils.__Global.Move(SBUtils.__Global.StructureToByteArray(EKey), 0, KeyDigest, 0, 20);
			Key = SetLength(Key, 64);
			KeyLen = (KeyDigest != null) ? KeyDigest.Length : 0;
			for (i = 0; i < KeyLen; i++)
			{
				Key[i] = (byte)(KeyDigest[i] ^ 0x36);
			}

			// The zero padding XOR 0x36 is just 0x36, so the 44 bytes after the 20-byte digest are
			// filled with that value.
			SBUtils.__Global.FillChar(Key, 64 - KeyLen, 0x36, KeyLen);

			SBSHA.Unit.InitializeSHA1(ref Ctx1);
			SBSHA.Unit.HashSHA1(ref Ctx1, Key, 64);
			for (i = 0; i < KeyLen; i++)
			{
				Key[i] = (byte)(KeyDigest[i] ^ 0x5C);
			}

			SBUtils.__Global.FillChar(Key, 64 - KeyLen, 0x5C, KeyLen);

			// Both padded keys are hashed into their contexts before Data, which lets the key
			// buffer be wiped before the message is processed.
			SBSHA.Unit.InitializeSHA1(ref Ctx2);
			SBSHA.Unit.HashSHA1(ref Ctx2, Key, 64);

			// Clears the padded key bytes once both contexts have absorbed them.
			SBUtils.__Global.FillChar(Key, 64, 0, 0);

			SBSHA.Unit.HashSHA1(ref Ctx1, Data);

			EKey = SBSHA.Unit.FinalizeSHA1(ref Ctx1);

			// The outer hash covers the 20-byte inner digest.
			SBSHA.Unit.HashSHA1(ref Ctx2, SBUtils.__Global.StructureToByteArray(EKey));

			return SBSHA.Unit.FinalizeSHA1(ref Ctx2);
		}

		/// <summary>
		/// Moves Index forward past every CR and LF byte, lowering Size to match, and stops at the
		/// first other byte or when Size reaches 0; both are passed by ref so the caller's position
		/// is updated.
		/// </summary>
		internal static void SkipEOL([In] byte[] P, ref int Index, ref int Size)
		{
			while (Size > 0 && (P[Index] == 13 | P[Index] == 10))
			{
				++Index;
				--Size;
			}
		}

		/// <summary>
		/// Counts the bytes up to the next CR or LF, or up to the end of Size, and returns 0 for an
		/// empty line. Index and Size are passed by value, so the caller must advance past the
		/// returned length itself. ColonFound reports whether any byte in the line is a colon.
		/// </summary>
		internal static int GetLine([In] byte[] P, int Index, int Size, ref bool ColonFound)
		{
			int Result = 0;
			ColonFound = false;
			while (Size > 0 && (P[Index] != 13 & P[Index] != 10))
			{
				if (P[Index] == COLON_B)
				{
					ColonFound = true;
				}
				++Index;
				--Size;
				++Result;
			}
			return Result;
		}

		/// <summary>
		/// Writes a 4-byte big-endian length followed by the bytes. If the first byte has its high
		/// bit set, a zero byte is inserted and counted, so the value reads as non-negative. For
		/// example, {0x80,0x01} becomes 00 00 00 03 00 80 01, and null or empty input gives 00 00
		/// 00 00.
		/// </summary>
		internal static byte[] WriteInt([In] byte[] S)
		{
			byte[] Result = null;
			int LenS = (S != null) ? S.Length : 0;
			bool EmptyFirstByte = false;
			if (((S != null) ? S.Length : 0) > 0 && S[0] >= 0x80)
			{
				++LenS;
				EmptyFirstByte = true;
			}
			Result = SetLength(Result, 4);
			Result[0] = (byte)(LenS >> 24);
			Result[1] = (byte)((LenS >> 16) & 0xFF);
			Result[2] = (byte)((LenS >> 8) & 0xFF);
			Result[3] = (byte)(LenS & 0xFF);
			if (EmptyFirstByte)
			{
				Result = (byte[])((TBufferTypeConst)Result + (TBufferTypeConst)'\0' + (TBufferTypeConst)S);
			}
			else
			{
				Result = (byte[])((TBufferTypeConst)Result + (TBufferTypeConst)S);
			}

			return Result;
		}

		/// <summary>
		/// Empty; the static constructor calls it last.
		/// </summary>
		public static void SBSSHKeyStorage()
		{
		}
	}

	/// <summary>
	/// The unit's older name; its members are those of __Global.
	/// </summary>
	public class Unit : __Global
	{
	}
}
