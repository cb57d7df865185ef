/*
 * Collects the Authenticode layer's shared pieces: numeric error codes and message texts, aliases
 * for digest and statement enum values, and helpers used while reading or signing PE files. The
 * digest helpers translate a TSBAuthenticodeDigestAlgorithm between its integer algorithm id, its
 * OID and its display name, so the enum order, the id table in GetDigestAlgorithm and the reverse
 * switch in GetAuthenticodeDigestAlgorithm(int) must be edited together. The PE checksum helpers
 * share a TChecksumContext passed by ref and must run in order: InitializeChecksum once,
 * CalcChecksum for each chunk of data, then FinalizeChecksum once. The remaining helpers hash a
 * whole buffer, encode SpcSpOpusInfo, map statement types to OIDs and copy certificates between
 * storages.
 */
using System;
using System.IO;
using SBHashFunction;
using SBConstants;
using SBUtils;
using SBStrUtils;
using SBRandom;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBCustomCertStorage;
using SBX509;
using SBTSPCommon;
using SBASN1Tree;
using SBASN1;
using SBSHA2;
using SBPublicKeyCrypto;
using SBZlib;
using SBPKCS7Utils;

namespace SBAuthenticode
{
	public static class __Global
	{
		
		/// <summary>
		/// The specific error codes count up from this base, one per failure, from 0x2401 to
		/// 0x240E, so a new code would take the next value after 0x240E.
		/// </summary>
		public const int SB_AUTHENTICODE_ERROR_BASE = 0x2400;
		public const int SB_AUTHENTICODE_ERROR_INVALID_ARGUMENT = 0x2401;
		public const int SB_AUTHENTICODE_ERROR_CANCELLED = 0x2402;
		public const int SB_AUTHENTICODE_ERROR_FILE_TOO_SMALL = 0x2403;
		public const int SB_AUTHENTICODE_ERROR_INVALID_EXECUTABLE = 0x2404;
		public const int SB_AUTHENTICODE_ERROR_INVALID_PE_FORMAT = 0x2405;
		public const int SB_AUTHENTICODE_ERROR_NO_SIGNATURES = 0x2406;
		public const int SB_AUTHENTICODE_ERROR_SIGNATURE_CORRUPTED = 0x2407;
		public const int SB_AUTHENTICODE_ERROR_FILE_NOT_OPEN = 0x2408;
		public const int SB_AUTHENTICODE_ERROR_SIGNATURE_NOT_LAST = 0x2409;
		public const int SB_AUTHENTICODE_ERROR_SIGNATURE_TIMESTAMPED = 0x240A;
		public const int SB_AUTHENTICODE_ERROR_CANNOT_TIMESTAMP = 0x240B;
		public const int SB_AUTHENTICODE_ERROR_INVALID_TIMESTAMP = 0x240C;
		public const int SB_AUTHENTICODE_ERROR_NO_PENDING_TIMESTAMP = 0x240D;
		public const int SB_AUTHENTICODE_ERROR_SIGNATURE_NOT_SUPPORTED = 0x240E;
		internal const string SAuthenticodeCannotTimestamp = @"Failed to generate a timestamp request";
		internal const string SAuthenticodeInvalidTimestampResponse = @"Invalid response from timestamp server";
		internal const string SAuthenticodeNoPendingTimestamp = @"No pending timestamp; call StartTimestamp method first";
		/// <summary>
		/// A composite format string for string.Format: {0} takes the PE header offset read from
		/// the file and {1} the file size.
		/// </summary>
		internal const string SAuthenticodeInvalidHeaderOffset = @"PE header offset {0} is greater then file size {1}";
		internal const int AuthenticodeTagMark = 0x3456;
		/// <summary>
		/// Short aliases for TSBAuthenticodeDigestAlgorithm members; each names exactly the same
		/// value as its acd-prefixed member, so either spelling can be passed to the helpers below.
		/// </summary>
		public const TSBAuthenticodeDigestAlgorithm acMD5 = TSBAuthenticodeDigestAlgorithm.acdMD5;
		public const TSBAuthenticodeDigestAlgorithm acSHA1 = TSBAuthenticodeDigestAlgorithm.acdSHA1;
		public const TSBAuthenticodeDigestAlgorithm acSHA224 = TSBAuthenticodeDigestAlgorithm.acdSHA224;
		public const TSBAuthenticodeDigestAlgorithm acSHA256 = TSBAuthenticodeDigestAlgorithm.acdSHA256;
		public const TSBAuthenticodeDigestAlgorithm acSHA384 = TSBAuthenticodeDigestAlgorithm.acdSHA384;
		public const TSBAuthenticodeDigestAlgorithm acSHA512 = TSBAuthenticodeDigestAlgorithm.acdSHA512;
		public const TSBAuthenticodeDigestAlgorithm acSHA3_224 = TSBAuthenticodeDigestAlgorithm.acdSHA3_224;
		public const TSBAuthenticodeDigestAlgorithm acSHA3_256 = TSBAuthenticodeDigestAlgorithm.acdSHA3_256;
		public const TSBAuthenticodeDigestAlgorithm acSHA3_384 = TSBAuthenticodeDigestAlgorithm.acdSHA3_384;
		public const TSBAuthenticodeDigestAlgorithm acSHA3_512 = TSBAuthenticodeDigestAlgorithm.acdSHA3_512;
		/// <summary>
		/// The alias names differ from the members they stand for: acPrivate is acsIndividual,
		/// while acCommercial is acsCommercial.
		/// </summary>
		public const TSBAuthenticodeStatementType acPrivate = TSBAuthenticodeStatementType.acsIndividual;
		public const TSBAuthenticodeStatementType acCommercial = TSBAuthenticodeStatementType.acsCommercial;
		
		#region declare internal static constant SAuthenticodeStreamTooSmall
		internal const string SAuthenticodeStreamTooSmall = @"File size is too small, so it is not a correct EXE-file";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidEXE
		internal const string SAuthenticodeInvalidEXE = @"The file seems not to be a valid EXE-file as it doesn't contain a correct MZ stamp";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidPE
		internal const string SAuthenticodeInvalidPE = @"The file seems not to be a valid PE-file as it doesn't contain a correct PE stamp";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidSignatureParameters
		internal const string SAuthenticodeInvalidSignatureParameters = @"Signature parameters are invalid";
		#endregion
		
		#region declare internal static constant SAuthenticodeSignatureTooSmall
		internal const string SAuthenticodeSignatureTooSmall = @"Signature section is too small, so it must be corrupted";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidSignatureSize
		internal const string SAuthenticodeInvalidSignatureSize = @"Actual signature size differs from the size stored in the signature";
		#endregion
		
		#region declare internal static constant SAuthenticodeMagicNumberNotFound
		internal const string SAuthenticodeMagicNumberNotFound = @"There is no ""magic"" number, the signature must be corrupted";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidContentType
		internal const string SAuthenticodeInvalidContentType = @"Invalid authenticode content type";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidSignedData
		internal const string SAuthenticodeInvalidSignedData = @"Invalid authenticode signed data";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidStructure
		internal const string SAuthenticodeInvalidStructure = @"Invalid authenticode signed data structure";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidPEImageDataOID
		internal const string SAuthenticodeInvalidPEImageDataOID = @"Invalid PE image data OID";
		#endregion
		
		/// <summary>
		/// The same text as the ASCII stamp below, written with a zero byte before each character,
		/// which is the big-endian 16-bit layout a BMPString uses.
		/// </summary>
		internal static readonly SBConstants.TByteArrayConst SB_AUTHENTICODE_PE_IMAGE_DATA_UNICODE_STAMP = (SBConstants.TByteArrayConst)"\0<\0<\0<\0O\0b\0s\0o\0l\0e\0t\0e\0>\0>\0>";
		/// <summary>
		/// The ASCII counterpart of the stamp above, one byte per character.
		/// </summary>
		internal static readonly SBConstants.TByteArrayConst SB_AUTHENTICODE_PE_IMAGE_DATA_ASCII_STAMP = (SBConstants.TByteArrayConst)"<<<Obsolete>>>";
		/// <summary>The file name the signer writes into SpcPeImageData: the BMPString form.</summary>
		internal static readonly SBConstants.TByteArrayConst SB_AUTHENTICODE_PE_IMAGE_DATA_STAMP = SB_AUTHENTICODE_PE_IMAGE_DATA_UNICODE_STAMP;
		
		#region declare internal static constant SAuthenticodeInvalidPEImageDataStructure
		internal const string SAuthenticodeInvalidPEImageDataStructure = @"Invalid PE image data structure";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidPEImageDataFlags
		internal const string SAuthenticodeInvalidPEImageDataFlags = @"PE image data flags are not supported";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidPEImageDataStamp
		internal const string SAuthenticodeInvalidPEImageDataStamp = @"Invalid PE image stamp";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidDigest
		internal const string SAuthenticodeInvalidDigest = @"Cannot get signed digest";
		#endregion
		
		#region declare internal static constant SAuthenticodeNoSignatures
		internal const string SAuthenticodeNoSignatures = @"No authenticode signature";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidAlgorithm
		internal const string SAuthenticodeInvalidAlgorithm = @"Invalid algorithm or unsupported algorithm";
		#endregion
		
		#region declare internal static constant SAuthenticodeFileNotOpen
		internal const string SAuthenticodeFileNotOpen = @"No PE file open";
		#endregion
		
		#region declare internal static constant SAuthenticodeSignatureNotLast
		internal const string SAuthenticodeSignatureNotLast = @"Authenticode block is not at the file end so, it's not safe to remove it";
		#endregion
		
		#region declare internal static constant SAuthenticodeSignatureTimestamped
		internal const string SAuthenticodeSignatureTimestamped = @"Cannot change a timestamped signature, remove the timestamp first";
		#endregion
		
		internal static readonly SBConstants.TByteArrayConst SB_OID_TIMESTAMP_REQUEST = (SBConstants.TByteArrayConst)"";
		
		#region declare internal static constant SAuthenticodeUnknownStatement
		internal const string SAuthenticodeUnknownStatement = @"Statement type cannot have ""unknown"" value";
		#endregion
		
		#region declare internal static constant SAuthenticodeNoPrivateKey
		internal const string SAuthenticodeNoPrivateKey = @"The signing certificate must have its private key available";
		#endregion
		
		#region declare internal static constant SAuthenticodeNilSigningCertificate
		internal const string SAuthenticodeNilSigningCertificate = @"Signing certificate cannot be null/nil";
		#endregion
		
		#region declare internal static constant SAuthenticodeCancelled
		internal const string SAuthenticodeCancelled = @"Operation cancelled";
		#endregion
		
		#region declare internal static constant SAuthenticodeInvalidArgument
		internal const string SAuthenticodeInvalidArgument = @"Invalid argument value";
		#endregion
		
		/// <summary>
		/// Counts TickCounter calls; it starts at zero and within this class only TickCounter
		/// changes it.
		/// </summary>
		internal static long G_TickCounter = 0;
		
		#region declare internal class procedure TickCounter
		internal static void TickCounter()
		{
			G_TickCounter++;
		}
		#endregion

		
		#region declare internal class function UInt32ToBytes(Value : cardinal) : ByteArray
		/// <summary>
		/// Writes Value least significant byte first, the inverse of BytesToUInt32; for example
		/// 0x12345678 becomes the bytes 78 56 34 12.
		/// </summary>
		internal static byte[] UInt32ToBytes(uint Value)
		{
			byte[] Result = default(byte[]);
			SBUtils.__Global.SetLength(ref Result, 4);
			Result[ 0 ] = (byte)(Value & 0xFF);
			Result[ 1 ] = (byte)((Value >> 8) & 0xFF);
			Result[ 2 ] = (byte)((Value >> 16) & 0xFF);
			Result[ 3 ] = (byte)((Value >> 24) & 0xFF);
			return Result;
		}
		#endregion

		
		#region declare internal class function HashBuffer(Algorithm : integer; const Buffer : ByteArray) : ByteArray
		/// <summary>
		/// Digests the whole buffer in one pass with the integer algorithm id given, not the
		/// Authenticode enum; a null or empty buffer skips Update, so the result is the digest of
		/// empty input.
		/// </summary>
		internal static byte[] HashBuffer(int Algorithm, byte[] Buffer)
		{
			byte[] Result = default(byte[]);
			SBHashFunction.TElHashFunction Hash = new SBHashFunction.TElHashFunction(Algorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				// Null is read as length zero, so a null buffer does not throw here.
				int __LocalHashLength = (Buffer != null) ? Buffer.Length : 0;
				if (__LocalHashLength != 0)
				{
					Hash.Update(Buffer, 0, __LocalHashLength);
				}
				
				Result = Hash.Finish();
			}
			finally
			{
				// FreeAndNil takes its argument as ref object, so the hash goes through an object
				// local and is copied back; being in finally, it frees the hash even when Update
				// or Finish throws.
				object o_Hash = Hash;
				SBUtils.__Global.FreeAndNil(ref o_Hash);
				Hash = (SBHashFunction.TElHashFunction)o_Hash;
			}
			return Result;
		}
		#endregion

		
		/// <summary>
		/// SpcSpOpusInfo: SEQUENCE { programName [0] { [0] BMPString }, moreInfo [1] { [0] IA5String } },
		/// each part left out when empty.
		/// </summary>
		public static byte[] FormatSignatureInfo(string Description, string URL)
		{
			// Both parts start as empty arrays, so a part left out adds no bytes to the sequence,
			// and with neither given the result is an empty SEQUENCE.
			byte[] Name = SBUtils.__Global.EmptyArray(), Link = SBUtils.__Global.EmptyArray();
			// The description is encoded as UTF-16 big-endian, matching BMPString, wrapped first
			// in the implicit tag 0x80 and then in the constructed tag 0xA0.
			if (!string.IsNullOrEmpty(Description))
				Name = SBASN1.__Global.WritePrimitive(0xA0, SBASN1.__Global.WritePrimitive(0x80, System.Text.Encoding.BigEndianUnicode.GetBytes(Description)));
			// Encoding.ASCII turns every character above 0x7F into '?', so a URL with non-ASCII
			// characters is written altered rather than rejected.
			if (!string.IsNullOrEmpty(URL))
				Link = SBASN1.__Global.WritePrimitive(0xA1, SBASN1.__Global.WritePrimitive(0x80, System.Text.Encoding.ASCII.GetBytes(URL)));
			return SBASN1.__Global.WriteSequence(new byte[][] { Name, Link });
		}

		/// <summary>The OID of a digest algorithm given as its TSBAuthenticodeDigestAlgorithm value.</summary>
		public static byte[] GetACHashAlgOID(short Algorithm)
		{
			// The short is cast to the enum without a range check; a value matching no case falls
			// to the default of GetDigestAlgorithmOID and yields an empty array.
			return GetDigestAlgorithmOID((TSBAuthenticodeDigestAlgorithm)Algorithm);
		}

		/// <summary>The little-endian 32-bit value at Index, as PE headers store it.</summary>
		public static uint BytesToUInt32(byte[] Buffer, int Index)
		{
			// The caller must keep Index + 3 inside Buffer; for example the bytes 78 56 34 12 at
			// Index give 0x12345678.
			return (uint)(Buffer[Index] | (Buffer[Index + 1] << 8) | (Buffer[Index + 2] << 16) | (Buffer[Index + 3] << 24));
		}

		/// <summary>Starts the PE image checksum (the CheckSum field of the optional header).</summary>
		public static void InitializeChecksum(ref TChecksumContext Context)
		{
			// Must run before the first CalcChecksum; a context reused without it would carry over
			// the previous sum and a stale odd byte.
			Context.Current = 0;
			Context.Buffer = 0;
			Context.BufferInUse = false;
		}

		/// <summary>
		/// Adds Size bytes to the checksum as little-endian 16-bit words with the carry folded in;
		/// an odd byte waits in the context for the next call.
		/// </summary>
		public static void CalcChecksum(ref TChecksumContext Context, byte[] Buffer, uint Size)
		{
			uint i = 0;
			// A byte left over from the previous call is the low half of a word whose high half is
			// this buffer's first byte, so a leftover 0x34 followed by 0x12 adds 0x1234; i then
			// starts at 1 so that first byte is not counted twice.
			if (Context.BufferInUse && (Size > 0))
			{
				AddChecksumWord(ref Context, (uint)(Context.Buffer | (Buffer[0] << 8)));
				Context.BufferInUse = false;
				i = 1;
			}
			// Size, not Buffer.Length, bounds the loop, so Size must not exceed the array length;
			// with Size zero the context is left unchanged.
			for (; i + 1 < Size; i += 2)
				AddChecksumWord(ref Context, (uint)(Buffer[i] | (Buffer[i + 1] << 8)));
			// An odd last byte is kept in the context instead of padded, so chunk boundaries don't
			// change the sum: feeding 12 34 56 in one call or as 12 and then 34 56 adds the same
			// word 0x3412 and leaves 0x56 waiting.
			if (i < Size)
			{
				Context.Buffer = Buffer[i];
				Context.BufferInUse = true;
			}
		}

		/// <summary>The checksum of the bytes fed in (an odd last byte padded with zero) plus the file size.</summary>
		public static uint FinalizeChecksum(ref TChecksumContext Context, uint FileSize)
		{
			// Only here is a trailing odd byte padded: it is added as a word whose high byte is
			// zero.
			if (Context.BufferInUse)
			{
				AddChecksumWord(ref Context, Context.Buffer);
				Context.BufferInUse = false;
			}
			// AddChecksumWord keeps Current within 16 bits, and the file size is then added as a
			// full 32-bit value: a sum of 0x1234 for a file of 0x400 bytes returns 0x1634.
			return (Context.Current & 0xFFFF) + FileSize;
		}

		/// <summary>
		/// Adds with end-around carry, folding any carry out of bit 15 back into the low bits, so
		/// Current never exceeds 0xFFFF after a call.
		/// </summary>
		private static void AddChecksumWord(ref TChecksumContext Context, uint Word)
		{
			Context.Current += Word;
			// For example 0xFFFF + 0x0002 = 0x10001, which folds to 0x0001 + 0x1 = 0x0002.
			Context.Current = (Context.Current & 0xFFFF) + (Context.Current >> 16);
		}

		#region declare public class function GetDigestAlgorithm(Algorithm : TElAuthenticodeDigestAlgorithm) : integer
		/// <summary>
		/// Looks the id up by the enum's ordinal, so the table must list ids in the enum's
		/// declaration order; GetAuthenticodeDigestAlgorithm(int) is its inverse and must change
		/// with it.
		/// </summary>
		public static int GetDigestAlgorithm(TSBAuthenticodeDigestAlgorithm Algorithm)
		{
			// Position 0 holds 0xFFFF, which the reverse mapping does not recognise; an ordinal
			// past the eleventh entry throws IndexOutOfRangeException.
			int[] cc  = new int[] {0xFFFF, 0x7102, 0x7101, 0x7107, 0x7104, 0x7105, 0x7106, 0x710F, 0x7112, 0x7110, 0x7111};
			return cc[(int)Algorithm];
		}
		#endregion

		
		#region declare public class function GetDigestAlgorithmOID(Algorithm : TElAuthenticodeDigestAlgorithm) : ByteArray;
		/// <summary>
		/// Any member without a case, acdUnknown among them, yields an empty array rather than an
		/// error, so callers can test the length to detect it.
		/// </summary>
		public static byte[] GetDigestAlgorithmOID(TSBAuthenticodeDigestAlgorithm Algorithm)
		{
			byte[] Result = default(byte[]);
			switch (Algorithm)
			{
				case TSBAuthenticodeDigestAlgorithm.acdMD5:
				{
					Result = (byte[])(byte[])(SBConstants.__Global.SB_OID_MD5);
					break;
				}
				
				case TSBAuthenticodeDigestAlgorithm.acdSHA1:
				{
					Result = (byte[])(byte[])(SBConstants.__Global.SB_OID_SHA1);
					break;
				}
				
				case TSBAuthenticodeDigestAlgorithm.acdSHA224:
				{
					Result = (byte[])(byte[])(SBConstants.__Global.SB_OID_SHA224);
					break;
				}
				
				case TSBAuthenticodeDigestAlgorithm.acdSHA256:
				{
					Result = (byte[])(byte[])(SBConstants.__Global.SB_OID_SHA256);
					break;
				}
				
				case TSBAuthenticodeDigestAlgorithm.acdSHA384:
				{
					Result = (byte[])(byte[])(SBConstants.__Global.SB_OID_SHA384);
					break;
				}
				
				case TSBAuthenticodeDigestAlgorithm.acdSHA512:
				{
					Result = (byte[])(byte[])(SBConstants.__Global.SB_OID_SHA512);
					break;
				}
				
				case TSBAuthenticodeDigestAlgorithm.acdSHA3_224:
				{
					Result = (byte[])(byte[])(SBConstants.__Global.SB_OID_SHA3_224);
					break;
				}
				
				case TSBAuthenticodeDigestAlgorithm.acdSHA3_256:
				{
					Result = (byte[])(byte[])(SBConstants.__Global.SB_OID_SHA3_256);
					break;
				}
				
				case TSBAuthenticodeDigestAlgorithm.acdSHA3_384:
				{
					Result = (byte[])(byte[])(SBConstants.__Global.SB_OID_SHA3_384);
					break;
				}
				
				case TSBAuthenticodeDigestAlgorithm.acdSHA3_512:
				{
					Result = (byte[])(byte[])(SBConstants.__Global.SB_OID_SHA3_512);
					break;
				}
				
				default:
				{
					Result = SBUtils.__Global.EmptyArray();
					break;
				}
				
			}
			return Result;
		}
		#endregion

		
		#region declare public class function GetAuthenticodeDigestAlgorithm(Algorithm : integer) : TElAuthenticodeDigestAlgorithm
		/// <summary>
		/// The inverse of the table in GetDigestAlgorithm; any id not listed, that table's 0xFFFF
		/// included, gives acdUnknown.
		/// </summary>
		public static TSBAuthenticodeDigestAlgorithm GetAuthenticodeDigestAlgorithm(int Algorithm)
		{
			TSBAuthenticodeDigestAlgorithm Result = TSBAuthenticodeDigestAlgorithm.acdUnknown;
			switch (Algorithm)
			{
				case 0x7101:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdSHA1;
					break;
				}
				
				case 0x7102:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdMD5;
					break;
				}
				
				case 0x7107:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdSHA224;
					break;
				}
				
				case 0x7104:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdSHA256;
					break;
				}
				
				case 0x7105:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdSHA384;
					break;
				}
				
				case 0x7106:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdSHA512;
					break;
				}
				
				case 0x710F:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdSHA3_224;
					break;
				}
				
				case 0x7112:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdSHA3_256;
					break;
				}
				
				case 0x7110:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdSHA3_384;
					break;
				}
				
				case 0x7111:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdSHA3_512;
					break;
				}
				
				default:
				{
					Result = TSBAuthenticodeDigestAlgorithm.acdUnknown;
					break;
				}
				
			}
			return Result;
		}
		#endregion

		
		#region declare public class function GetAuthenticodeDigestAlgorithm(OID : ByteArray) : TElAuthenticodeDigestAlgorithm
		/// <summary>
		/// Compares the OID by content against each known digest OID in turn and returns the first
		/// match; an OID matching none gives acdUnknown.
		/// </summary>
		public static TSBAuthenticodeDigestAlgorithm GetAuthenticodeDigestAlgorithm(byte[] OID)
		{
			TSBAuthenticodeDigestAlgorithm Result = TSBAuthenticodeDigestAlgorithm.acdUnknown;
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5))
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdMD5;
			}
			else
			{
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1))
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdSHA1;
			}
			else
			{
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224))
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdSHA224;
			}
			else
			{
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256))
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdSHA256;
			}
			else
			{
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384))
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdSHA384;
			}
			else
			{
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512))
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdSHA512;
			}
			else
			{
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA3_224))
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdSHA3_224;
			}
			else
			{
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA3_256))
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdSHA3_256;
			}
			else
			{
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA3_384))
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdSHA3_384;
			}
			else
			{
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA3_512))
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdSHA3_512;
			}
			else
			{
				Result = TSBAuthenticodeDigestAlgorithm.acdUnknown;
			}
			}
			}
			}
			}
			}
			}
			}
			}
			}
			return Result;
		}
		#endregion

		
		#region declare public class function GetAuthenticodeDigestAlgorithmName(Algorithm : TElAuthenticodeDigestAlgorithm) : string
		/// <summary>
		/// Goes through GetDigestAlgorithm first, so an enum value outside its table throws before
		/// any name lookup.
		/// </summary>
		public static string GetAuthenticodeDigestAlgorithmName(TSBAuthenticodeDigestAlgorithm Algorithm)
		{
			int lThirdPartyAlgorithm = GetDigestAlgorithm(Algorithm);
			return SBConstants.__Global.GetAlgorithmNameByAlgorithm(lThirdPartyAlgorithm);
		}
		#endregion

		
		#region declare internal class function GetStatementTypeOID(StatementType : TSBAuthenticodeStatementType) : ByteArray
		/// <summary>
		/// Clones the constant so the caller gets its own array; any statement type other than the
		/// two listed gives an empty array.
		/// </summary>
		internal static byte[] GetStatementTypeOID(TSBAuthenticodeStatementType StatementType)
		{
			byte[] Result = default(byte[]);
			switch (StatementType)
			{
				case TSBAuthenticodeStatementType.acsIndividual:
				{
					Result = SBUtils.__Global.CloneArray((byte[])SBConstants.__Global.SB_OID_SPC_INDIVIDUAL_SP_KEY_PURPOSE);
					break;
				}
				
				case TSBAuthenticodeStatementType.acsCommercial:
				{
					Result = SBUtils.__Global.CloneArray((byte[])SBConstants.__Global.SB_OID_SPC_COMMERCIAL_SP_KEY_PURPOSE);
					break;
				}
				
				default:
				{
					Result = SBUtils.__Global.EmptyArray();
					break;
				}
				
			}
			return Result;
		}
		#endregion

		
		/// <summary>
		/// A null storage on either side makes this a no-op; otherwise every certificate of
		/// FromStorage is added to ToStorage in index order, and an empty source adds nothing.
		/// </summary>
		internal static void CopyCertificates(SBCustomCertStorage.TElCustomCertStorage FromStorage, SBCustomCertStorage.TElCustomCertStorage ToStorage)
		{
			if ((FromStorage == null) || (ToStorage == null))
				return;

			for (int i = 0; i <= FromStorage.Count-1; i++)
			{
				SBX509.TElX509Certificate Cert = FromStorage.get_Certificates(i);
				ToStorage.Add(Cert, true);
			}
		}
		
		
	}
}
