/*
 * Converts key blobs, each an 8-byte header followed by little-endian key material, to and from
 * ASN.1 DER key encodings. ParseMSKeyBlob checks the header with ParsePublicKeyStruc and then
 * reads the RSA or DSS sub-header. It reverses each little-endian block into a big-endian array
 * and passes the arrays to EncodeRSAPublicKey, the SBRSA encoder or DSS2PrivateKey. WriteMSKeyBlob
 * works the other way: EstimateBlobSize checks the DER input and sizes the output, the header is
 * written, and WriteRSAPrivateKey or WriteDSSPrivateKey appends the body. No method keeps state
 * between calls; results pass only through the OutBuffer and OutSize arguments.
 */
namespace SBMSKeyBlob
{
	using System;
	using System.Runtime.InteropServices;
	using SBMath;
	using SBUtils;
	using SBRSA;
	using SBDSA;
	using SBASN1Tree;
	
	
	/// <summary>
	/// Static holder for the blob constants and conversion routines; it has no instance state.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{

		/// <summary>
		/// Error codes returned by ParseMSKeyBlob and its helpers; 0 means success.
		/// </summary>
		public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_BLOB_TYPE = 0x2101;
		public const int SB_MSKEYBLOB_ERROR_INVALID_FORMAT = 0x2102;
		public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_VERSION = 0x2103;
		public const int SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL = 0x2104;
		public const int SB_MSKEYBLOB_ERROR_NO_PRIVATE_KEY = 0x2105;
		public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_ALGORITHM = 0x2106;

		/// <summary>
		/// Key kinds accepted as the BlobType argument of WriteMSKeyBlob and EstimateBlobSize.
		/// </summary>
		public const int SB_KEY_BLOB_RSA = 0x01;
		public const int SB_KEY_BLOB_DSS = 0x02;

		/// <summary>
		/// Values allowed in the first header byte; ParsePublicKeyStruc rejects any other.
		/// MS_VERSION is the only accepted second byte and is also what WriteMSKeyBlob writes.
		/// </summary>
		internal const int MS_SIMPLEKEYBLOB = 0x01;
		internal const int MS_PUBLICKEYBLOB = 0x06;
		internal const int MS_PRIVATEKEYBLOB = 0x07;
		internal const int MS_PLAINTEXTKEYBLOB = 0x08;
		internal const int MS_VERSION = 0x02;

		/// <summary>
		/// Returns 0 or an error code, and BlobType receives the first header byte once it passes
		/// validation. On success OutBuffer holds a DER key, or for the two non-key blob types the
		/// raw payload, and OutSize holds its length.
		/// </summary>
		public static int ParseMSKeyBlob(byte[] Buffer, ref byte[] OutBuffer, ref int OutSize, out int BlobType)
		{ 
			byte[] F_P = null;
			byte[] F_Q = null;
			byte[] F_dP = null;
			byte[] F_dQ = null;
			byte[] F_G = null;
			byte[] F_X = null;
			byte[] F_Y = null;
			int I;
			uint D;
			uint N;
			uint R;
			byte[] VKeyUsage = new byte[4];
			I = 0;
			BlobType = 0;
			// A null buffer counts as empty, so the 8-byte header check rejects it instead of
			// throwing.
			int BufferLen = (Buffer == null) ? 0 : Buffer.Length;
			if (BufferLen < 8)
			{
				return SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
			}

			int result = ParsePublicKeyStruc(Buffer, I, out BlobType, out D);
			if (result != 0)
			{
				return result;
			}
			BufferLen -= 8;
			I += 8;
			
			// Simple and plaintext blobs are not decoded: the bytes after the header are copied as
			// they are. OutSize is set to the payload length even when the buffer is too small, so
			// a caller can retry with that size; a 40-byte blob yields 32.
			if ((BlobType != MS_PUBLICKEYBLOB) && (BlobType != MS_PRIVATEKEYBLOB))
			{
				if (OutSize < BufferLen)
				{
					result = SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
				}
				else
				{

					SBUtils.__Global.Move(Buffer, I, OutBuffer, 0, BufferLen);
					result = 0;
				}
				OutSize = BufferLen;
				return result;
			}
			// The RSA sub-header is 12 bytes (magic, bit length, public exponent); the DSS
			// sub-header read later is 8 bytes, which this check also covers.
			if (BufferLen < 12)
			{
				return SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
			}
			// D is the key algorithm value from header bytes 4 to 7. The two values here take the
			// RSA path and the one below takes the DSS path; any other value gives
			// UNSUPPORTED_ALGORITHM.
			if ((D == 0xA400u) || (D == 0x2400u))
			{
				result = ParseRSAPUBKEY(Buffer, I, BlobType, out N, out R);
				if (result != 0)
				{
					return result;
				}
				// R is stored as four big-endian bytes so the encoders receive it as an ASN.1
				// integer body; R = 65537 gives 00 01 00 01.
				VKeyUsage[0] = (byte) (R >> 24);
				VKeyUsage[1] = (byte) (R >> 16 & 255);
				VKeyUsage[2] = (byte) (R >> 8 & 255);
				VKeyUsage[3] = (byte) (R & 255);
				BufferLen -= 12;
				I += 12;

				// N is the bit length, so N/8 is the modulus byte count; a 1024-bit key needs 128
				// bytes here.
				if (BufferLen < (int) (N / 8))
				{
					return SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
				}

				if (BlobType == MS_PUBLICKEYBLOB)
				{
					// The blob stores the modulus little-endian. The loop reverses it into F_P so
					// that F_P[0] is the most significant byte, as DER expects.
					SBUtils.__Global.SetLength(ref F_P, (int) (N >> 3));
					int P_Temp_1 = (int) ((N >> 3) - 1);
					int J = 0;
					if (J <= P_Temp_1)
						do
						{
							F_P[J] = Buffer[I + (int) (N >> 3) - J - 1];
							J++;
						}
						while (J != P_Temp_1 + 1);

					if (EncodeRSAPublicKey(F_P, VKeyUsage, ref OutBuffer, ref OutSize))
						result = 0;
					else
						result = SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
				}
				else
				{
					// A private body holds two N/8-byte blocks and five N/16-byte blocks, N/2 +
					// N/16 bytes in all; for N = 1024 that is 128 + 320 + 128 = 576.
					if ((long) BufferLen < (long) (N >> 1) + (long) (N >> 4))
					{
						return SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
					}
					SBUtils.__Global.SetLength(ref F_P, (int) (N >> 3));
					SBUtils.__Global.SetLength(ref F_Q, (int) (N >> 3));
					SBUtils.__Global.SetLength(ref F_dP, (int) (N >> 4));
					SBUtils.__Global.SetLength(ref F_dQ, (int) (N >> 4));
					SBUtils.__Global.SetLength(ref F_G, (int) (N >> 4));
					SBUtils.__Global.SetLength(ref F_X, (int) (N >> 4));
					SBUtils.__Global.SetLength(ref F_Y, (int) (N >> 4));
					int P_Temp_2 = (int) ((N >> 3) - 1);
					int J = 0;
					if (J <= P_Temp_2)
						do
						{
							// Both full-size blocks are reversed in one pass. F_P comes from the
							// start of the body, and F_Q from the last block, which begins after
							// the modulus and the five half-size blocks (offset N/8 + 5N/16, which
							// is 448 for N = 1024).
							F_P[J] = Buffer[I + (int) (N >> 3) - J - 1];
							F_Q[J] = Buffer[I + (int) ((N >> 3 << 1) + 5 * (N >> 4)) - J - 1];
							J++;
						}
						while (J != P_Temp_2 + 1);

					int P_Temp_3 = (int) ((N >> 4) - 1);
					J = 0;
					if (J <= P_Temp_3)
						do
						{
							// The five N/16 blocks follow the modulus and are read into F_dP,
							// F_dQ, F_G, F_Y and F_X in that order. Each index starts at the
							// block's last byte and walks back, reversing the block to big-endian.
							// For N = 1024 the blocks start at 128, 192, 256, 320 and 384.
							F_dP[J] = Buffer[I + (int) ((N >> 3) + (N >> 4)) - J - 1];
							F_dQ[J] = Buffer[I + (int) ((N >> 3) + (N >> 4 << 1)) - J - 1];
							F_G[J] = Buffer[I + (int) ((N >> 3) + (3 * (ulong) N >> 4)) - J - 1];
							F_Y[J] = Buffer[I + (int) ((N >> 3) + (N >> 4 << 2)) - J - 1];
							F_X[J] = Buffer[I + (int) ((N >> 3) + (5 * (ulong) N >> 4)) - J - 1];
							J++;
						}
						while (J != P_Temp_3 + 1);

					// The arrays reach the encoder in the order F_P, exponent bytes, F_Q, then the
					// five half-size blocks; a false return is mapped to BUFFER_TOO_SMALL.
					if (SBRSA.__Global.EncodePrivateKey(F_P, VKeyUsage, F_Q, F_dP, F_dQ, F_G, F_Y, F_X, ref OutBuffer, ref OutSize))
						result = 0;
					else
						result = SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
				}
			}
			else if (D == 0x2200u)
			{
				// DSS is accepted only in private blobs; a public DSS blob gives NO_PRIVATE_KEY.
				if (BlobType != MS_PRIVATEKEYBLOB)
				{
					return SB_MSKEYBLOB_ERROR_NO_PRIVATE_KEY;
				}
				// The magic and the bit length take 8 bytes. P is the byte length of the large
				// values, 128 for a 1024-bit key.
				ParseDSSPUBKEY(Buffer, I, out N);
				BufferLen -= 8;
				I += 8;
				int P = (int) (N >> 3);
				// DSS2PrivateKey reads two P-byte values and two 20-byte values, 2P + 40 bytes in
				// all; for P = 128 that is 296.
				if (BufferLen < 2 * P + 40)
				{
					return SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
				}
				// The second argument is the body offset and the third is P, matching
				// DSS2PrivateKey's (Buffer, P, BytesInKey) parameters.
				result = DSS2PrivateKey(Buffer, I, P, ref OutBuffer, ref OutSize);
			}
			else
			{
				result = SB_MSKEYBLOB_ERROR_UNSUPPORTED_ALGORITHM;
			}
			
			return result;
		}

		/// <summary>
		/// Writes a private key blob from the DER key in Buffer and returns true on success, with
		/// OutSize set to the bytes written. OutSize = -1 makes the method allocate OutBuffer
		/// itself; any other value is taken as the caller's capacity.
		/// </summary>
		public static bool WriteMSKeyBlob(byte[] Buffer, ref byte[] OutBuffer, ref int OutSize, byte BlobType)
		{
			int N; 
			uint D;
			int I;
			int J;
			bool result;
			try
			{
				// EstimateBlobSize throws when Buffer lacks the expected ASN.1 shape, and that
				// throw becomes false with OutSize 0.
				N = EstimateBlobSize(Buffer, BlobType);
			}
			catch
			{
				OutSize = 0;
				result = false;
				return result;
			}
			// When the capacity is too small, OutSize returns the estimate, so a second call with
			// a buffer of that size can succeed.
			if ((N > OutSize) && (OutSize != -1))
			{
				OutSize = N;
				result = false;
				return result;
			}
			if (OutSize == -1)
			{
				SBUtils.__Global.SetLength(ref OutBuffer, N);
				OutSize = N;
			}
			J = 0;
			// The first header byte is always the private blob type value, followed by the version
			// and two zero bytes.
			OutBuffer[J] = 0x07;
			OutBuffer[J + 1] = MS_VERSION;
			OutBuffer[J + 2] = 0x00;
			OutBuffer[J + 3] = 0x00;
			if (BlobType == SB_KEY_BLOB_DSS)
				D = 0x220000u;
			else if (BlobType == SB_KEY_BLOB_RSA)
				D = 0xA40000u;
			else
				D = 0;

			// D is written high byte first, so 0xA40000 becomes 00 A4 00 00. ParsePublicKeyStruc
			// reads that back little-endian as 0xA400, an RSA value ParseMSKeyBlob accepts;
			// 0x220000 likewise reads back as 0x2200.
			OutBuffer[J + 4] = (byte) (D >> 24);
			OutBuffer[J + 5] = (byte) (D >> 16 & 255);
			OutBuffer[J + 6] = (byte) (D >> 8 & 255);
			OutBuffer[J + 7] = (byte) (D & 255);
			J += 8;
			if (D == 0x220000u)
				I = WriteDSSPrivateKey(Buffer, ref OutBuffer, J);
			else if (D == 0xA40000u)
				I = WriteRSAPrivateKey(Buffer, ref OutBuffer, J);
			else
				I = -1;
			// The writers return the body length or -1. For an unknown BlobType, D stays 0 and the
			// call fails after the 8 header bytes are already in OutBuffer.
			if (I != -1)
			{
				OutSize = 8 + I;
				result = true;
			}
			else
				result = false;
			return result;
		}
		
		/// <summary>
		/// Checks the 8-byte header at Index and returns 0 or an error code; callers must first
		/// ensure 8 bytes are present, as ParseMSKeyBlob does.
		/// </summary>
		internal static int ParsePublicKeyStruc(byte[] Buffer, int Index, out int BlobType, out uint KeyAlg)
		{
			int result;

			BlobType = 0;
			KeyAlg = 0;
			byte B = Buffer[Index];
			if (!((B == MS_SIMPLEKEYBLOB) || (B == MS_PUBLICKEYBLOB) || (B == MS_PRIVATEKEYBLOB) || (B == MS_PLAINTEXTKEYBLOB)))
			{
				result = SB_MSKEYBLOB_ERROR_UNSUPPORTED_BLOB_TYPE;
				return result;
			}
			BlobType = Buffer[Index];
			Index++;
			if (Buffer[Index] != MS_VERSION)
			{
				result = SB_MSKEYBLOB_ERROR_UNSUPPORTED_VERSION;
				return result;
			}
			Index++;
			// Bytes 2 and 3 must both be zero.
			if ((Buffer[Index] != 0) || (Buffer[Index + 1] != 0))
			{
				result = SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
				return result;
			}
			Index += 2;
			// Bytes 4 to 7 form KeyAlg, read little-endian; 00 A4 00 00 gives 0xA400.
			KeyAlg = (uint) Buffer[Index + 3] << 24
			         | (uint) Buffer[Index + 2] << 16
			         | (uint) Buffer[Index + 1] << 8
			         | Buffer[Index + 0];
			return 0;
		}
		
		/// <summary>
		/// Reads the 12-byte RSA sub-header as three little-endian 32-bit values: magic, bit length
		/// and public exponent.
		/// </summary>
		internal static int ParseRSAPUBKEY(byte[] Buffer, int Index, int BlobType, out uint BitLen, out uint PubExp)
		{
			uint Magic;
			int result = 0;

			BitLen = 0;
			PubExp = 0;
			Magic = (uint) Buffer[Index + 3] << 24
			        | (uint) Buffer[Index + 2] << 16
			        | (uint) Buffer[Index + 1] << 8
			        | Buffer[Index + 0];
			// The magic must match the blob type: a public blob needs the first value and a
			// private blob the second. A mismatch gives INVALID_FORMAT and leaves BitLen and
			// PubExp at zero.
			if (!((Magic == 0x31415352 && BlobType == MS_PUBLICKEYBLOB) || // RSA1
			    (Magic == 0x32415352 && BlobType == MS_PRIVATEKEYBLOB))) // RSA2 
			{
				result = SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
				return result;
			}

			Index += 4;
			BitLen = (uint) Buffer[Index + 3] << 24
			         | (uint) Buffer[Index + 2] << 16
			         | (uint) Buffer[Index + 1] << 8
			         | Buffer[Index + 0];
			Index += 4;
			PubExp = (uint) Buffer[Index + 3] << 24
			         | (uint) Buffer[Index + 2] << 16
			         | (uint) Buffer[Index + 1] << 8
			         | Buffer[Index + 0];
			return result;
		}

		/// <summary>
		/// Reads the 8-byte DSS sub-header: a magic that must be one of two values, then the
		/// little-endian bit length, which stays 0 when the magic is rejected.
		/// </summary>
		internal static int ParseDSSPUBKEY(byte[] Buffer, int Index, out uint BitLen)
		{
			uint Magic;
			int result = 0;

			BitLen = 0;
			Magic = (uint) Buffer[Index + 3] << 24
			        | (uint) Buffer[Index + 2] << 16
			        | (uint) Buffer[Index + 1] << 8
			        | Buffer[Index + 0];
			if (Magic != 0x31535344 && Magic != 0x32535344)
			{
				result = SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
				return result;
			}

			Index += 4;
			BitLen = (uint) Buffer[Index + 3] << 24
			         | (uint) Buffer[Index + 2] << 16
			         | (uint) Buffer[Index + 1] << 8
			         | Buffer[Index + 0];
			return result;
		}

		/// <summary>
		/// Builds a DER SEQUENCE (tag 48) of two INTEGERs (tag 2) from big-endian Modulus and
		/// Exponent and returns SaveToBuffer's result.
		/// </summary>
		internal static bool EncodeRSAPublicKey(byte[] Modulus, byte[] Exponent, ref byte[] OutBuffer, ref int OutSize)
		{
			byte[] F_Temp = null;
			int LastByte;
			TElASN1ConstrainedTag keyPkcs1;
			TElASN1SimpleTag keyField;
			
			int LMLen = (Modulus == null) ? 0 : Modulus.Length;
			int LELen = (Exponent == null) ? 0 : Exponent.Length;
			// creating pkcs1 key
			keyPkcs1 = new TElASN1ConstrainedTag();
			keyPkcs1.TagId = 48;
			keyField = keyPkcs1.GetField(keyPkcs1.AddField(false)) as TElASN1SimpleTag;
			keyField.TagId = 2;
			// DER integers are signed, so a first byte of 0x80 or more gets a zero byte prepended;
			// a 128-byte modulus starting 0xC3 becomes a 129-byte integer body. LastByte is the
			// offset where the value is copied.
			if (Modulus[0] < 128)
			{
				SBUtils.__Global.SetLength(ref F_Temp, LMLen);
				LastByte = 0;
			}
			else
			{
				SBUtils.__Global.SetLength(ref F_Temp, LMLen + 1);
				F_Temp[0] = 0;
				LastByte = 1;
			}
			SBUtils.__Global.Move(Modulus, 0, F_Temp, LastByte, LMLen);
			keyField.Content = F_Temp;
			keyField = keyPkcs1.GetField(keyPkcs1.AddField(false)) as TElASN1SimpleTag;
			keyField.TagId = 2;
			// F_Temp is resized for the exponent. The four-byte form from ParseMSKeyBlob, such as
			// 00 01 00 01, starts below 128 and stays 4 bytes.
			if (Exponent[0] < 128)
			{
				SBUtils.__Global.SetLength(ref F_Temp, LELen);
				LastByte = 0;
			}
			else
			{
				SBUtils.__Global.SetLength(ref F_Temp, LELen + 1);
				F_Temp[0] = 0;
				LastByte = 1;
			}
			SBUtils.__Global.Move(Exponent, 0, F_Temp, LastByte, LELen);
			keyField.Content = F_Temp;
			return keyPkcs1.SaveToBuffer(ref OutBuffer, ref OutSize);
		}
		
		/// <summary>
		/// Converts a DSS private body at offset P into a DSA private key. The body holds
		/// BytesInKey bytes for F_P, 20 for F_Q, BytesInKey for F_G and 20 for F_X, each stored
		/// little-endian and reversed here by filling from the end.
		/// </summary>
		internal static int DSS2PrivateKey(byte[] Buffer, int P, int BytesInKey, ref byte[] OutBuffer, ref int OutSize)
		{
			byte[] F_P = null;
			byte[] F_Q = null;
			byte[] F_G = null;
			byte[] F_X = null;
			byte[] F_Y = null;
			int R;
			TLInt P_G;
			TLInt P_X;
			TLInt P_VKey;
			TLInt P_VMod;
			
			int Idx = P;
			SBUtils.__Global.SetLength(ref F_P, BytesInKey);
			for (R = BytesInKey - 1; R >= 0; R--)
			{
				F_P[R] = Buffer[Idx];
				Idx++;
			}
			SBUtils.__Global.SetLength(ref F_Q, 20);
			for (R = 19; R >= 0; R--)
			{
				F_Q[R] = Buffer[Idx];
				Idx++;
			}
			SBUtils.__Global.SetLength(ref F_G, BytesInKey);
			for (R = BytesInKey - 1; R >= 0; R--)
			{
				F_G[R] = Buffer[Idx];
				Idx++;
			}
			SBUtils.__Global.SetLength(ref F_X, 20);
			for (R = 19; R >= 0; R--)
			{
				F_X[R] = Buffer[Idx];
				Idx++;
			}

			// F_Y is sized to F_G.Length + 4 bytes, or 4 bytes if F_G is null.
			int LOutBufferLen = 0;
			if (F_G == null)
				LOutBufferLen = 4;
			else
				LOutBufferLen = F_G.Length + 4;
			
			SBUtils.__Global.SetLength(ref F_Y, LOutBufferLen);
			// This first encoding uses the freshly sized F_Y, so a too-small output buffer is
			// reported before the modular exponentiation runs; the second call overwrites its
			// output.
			if (!SBDSA.__Global.EncodePrivateKey(F_P, F_Q, F_G, F_Y, F_X, ref OutBuffer, ref OutSize))
			{
				return SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
			}
			
			SBMath.__Global.LCreate(out P_G);
			SBMath.__Global.LCreate(out P_X);
			SBMath.__Global.LCreate(out P_VKey);
			SBMath.__Global.LCreate(out P_VMod);

			// P_VKey, P_VMod and P_G are loaded from F_X, F_G and F_P. LMModPower leaves its
			// result in P_X, which becomes the F_Y passed to the final encoding.
			SBUtils.__Global.PointerToLInt(ref P_VKey, F_X, 20);
			SBUtils.__Global.PointerToLInt(ref P_VMod, F_G, BytesInKey);
			SBUtils.__Global.PointerToLInt(ref P_G, F_P, BytesInKey);
			SBMath.__Global.LMModPower(P_VMod, P_VKey, P_G, ref P_X, null, null, false);
			
			// F_Y is sized at four bytes per unit of P_X.Length before LIntToPointer fills it.
			SBUtils.__Global.SetLength(ref F_Y, P_X.Length * 4);
			SBUtils.__Global.LIntToPointer(P_X, ref F_Y);
		
			// Each LCreate above is paired with an LDestroy here once the value is copied out.
			SBMath.__Global.LDestroy(ref P_G);
			SBMath.__Global.LDestroy(ref P_X);
			SBMath.__Global.LDestroy(ref P_VKey);
			SBMath.__Global.LDestroy(ref P_VMod);
			
			if (SBDSA.__Global.EncodePrivateKey(F_P, F_Q, F_G, F_Y, F_X, ref OutBuffer, ref OutSize))
				return 0;
			else
				return SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
		}

		/// <summary>
		/// Validates the DER input for WriteMSKeyBlob and returns a size estimate for the output.
		/// Any shape mismatch throws, and an unknown BlobType yields 0.
		/// </summary>
		internal static int EstimateBlobSize(byte[] Buffer, byte BlobType)
		{
			TElASN1ConstrainedTag tag;
			int result;

			if (BlobType == SB_KEY_BLOB_RSA)
			{
				tag = new TElASN1ConstrainedTag();
				if (!tag.LoadFromBuffer(Buffer))
				{
					throw new Exception("");
				}

				// The input must be a single constructed element; for RSA that element must hold
				// nine fields.
				if (tag.Count != 1 || !tag.GetField(0).IsConstrained)
				{
					throw new Exception("");
				}
				if (((TElASN1ConstrainedTag) tag.GetField(0)).Count != 9)
				{
					throw new Exception("");
				}
				// The content length L of field 1 gives 5L + 16. A 129-byte field (a 128-byte
				// modulus plus a sign byte) gives 661, while the blob WriteRSAPrivateKey writes
				// for it is 8 + 12 + 128 + 320 + 128 = 596 bytes.
				result = (((TElASN1SimpleTag) ((TElASN1ConstrainedTag) tag.GetField(0)).GetField(1)).Content == null) ? 0 : ((TElASN1SimpleTag) ((TElASN1ConstrainedTag) tag.GetField(0)).GetField(1)).Content.Length;
				return result * 5 + 16;
			}
			if (BlobType == SB_KEY_BLOB_DSS)
			{
				tag = new TElASN1ConstrainedTag();
				if (!tag.LoadFromBuffer(Buffer))
				{
					throw new Exception("");
				}

				if (tag.Count != 1 || !tag.GetField(0).IsConstrained)
				{
					throw new Exception("");
				}
				// For DSS the constructed element must hold six fields.
				if (((TElASN1ConstrainedTag) tag.GetField(0)).Count != 6)
				{
					throw new Exception("");
				}

				// The content length L of field 1 gives 2L + 96; L = 129 gives 354.
				result = (((TElASN1SimpleTag) ((TElASN1ConstrainedTag) tag.GetField(0)).GetField(1)).Content == null) ? 0 : ((TElASN1SimpleTag) ((TElASN1ConstrainedTag) tag.GetField(0)).GetField(1)).Content.Length;

				return result * 2 + 96;
			}
			return 0;
		}

		/// <summary>
		/// Writes a DSS private body at Offset in Dest and returns its length, or -1 when decoding
		/// fails; the caller has already written the 8-byte header.
		/// </summary>
		internal static int WriteDSSPrivateKey(byte[] Buffer, ref byte[] Dest, int Offset)
		{
			int LPrivateLen;
			int LPrivateAllLen;
			int LPublicLen;
			int LPublicAllLen;
			int P_Pad;
			int Idx;
			int i;
			byte[] LPrivateKey = null;
			byte[] LPublicKey = null;
			byte[] F_P = null;
			byte[] F_Q = null;
			byte[] F_G = null;
			
			int BitLength = -1;
			LPrivateLen = 0;
			LPrivateAllLen = 0;
			LPublicLen = 0;
			LPublicAllLen = 0;
			P_Pad = 0;
			// This first DecodePrivateKey call passes no buffers and only fills in the lengths; if
			// any length is not positive, the method returns -1.
			SBDSA.__Global.DecodePrivateKey(Buffer, LPrivateKey, ref LPrivateLen, ref LPublicKey, ref LPublicAllLen,
			                                    ref F_G, ref P_Pad, ref F_P, ref LPublicLen,
			                                    ref F_Q, ref LPrivateAllLen);
			if ((LPrivateLen <= 0) || (LPublicAllLen <= 0) || (P_Pad <= 0) || (LPrivateAllLen <= 0) || (LPublicLen <= 0))
			{
				return BitLength;
			}

			// With arrays of the reported lengths, the second call fills them, and four of the
			// arrays are then cut to the lengths it reports.
			SBUtils.__Global.SetLength(ref LPrivateKey, LPrivateLen);
			SBUtils.__Global.SetLength(ref LPublicKey, LPublicAllLen);
			SBUtils.__Global.SetLength(ref F_G, P_Pad);
			SBUtils.__Global.SetLength(ref F_P, LPublicLen);
			SBUtils.__Global.SetLength(ref F_Q, LPrivateAllLen);
			
			if (!SBDSA.__Global.DecodePrivateKey(Buffer, LPrivateKey, ref LPrivateLen, ref LPublicKey, ref LPublicAllLen,
			                                    ref F_G, ref P_Pad, ref F_P, ref LPublicLen,
			                                    ref F_Q, ref LPrivateAllLen))
			{
				return BitLength;
			}

			SBUtils.__Global.SetLength(ref LPrivateKey, LPrivateLen);
			SBUtils.__Global.SetLength(ref LPublicKey, LPublicAllLen);
			SBUtils.__Global.SetLength(ref F_G, P_Pad);
			SBUtils.__Global.SetLength(ref F_Q, LPrivateAllLen);
			// Leading zero bytes are dropped one per pass. All of them are stripped from
			// LPrivateKey; LPublicKey and F_Q are stripped only while more than 20 bytes remain;
			// F_G only while it is longer than LPrivateKey.
			while (LPrivateKey[0] == 0)
				LPrivateKey = SBUtils.__Global.Copy(LPrivateKey, 1, LPrivateKey == null ? 0 : LPrivateKey.Length);
			while ((LPublicKey[0] == 0) && (LPublicKey == null ? 0 : LPublicKey.Length) > 20)
				LPublicKey = SBUtils.__Global.Copy(LPublicKey, 1, LPublicKey == null ? 0 : LPublicKey.Length);
			while ((F_G[0] == 0) && (F_G == null ? 0 : F_G.Length) > (LPrivateKey == null ? 0 : LPrivateKey.Length))
				F_G = SBUtils.__Global.Copy(F_G, 1, F_G == null ? 0 : F_G.Length);
			while ((F_Q[0] == 0) && (F_Q == null ? 0 : F_Q.Length) > 20)
				F_Q = SBUtils.__Global.Copy(F_Q, 1, F_Q == null ? 0 : F_Q.Length);
			LPrivateLen = LPrivateKey == null ? 0 : LPrivateKey.Length;
			LPublicAllLen = LPublicKey == null ? 0 : LPublicKey.Length;
			P_Pad = F_G == null ? 0 : F_G.Length;
			LPrivateAllLen = F_Q == null ? 0 : F_Q.Length;

			// The bit length comes from the trimmed LPrivateKey, so 128 bytes gives 1024; it is
			// stored little-endian after the four magic bytes.
			BitLength = LPrivateLen << 3;
			Idx = Offset;
			Dest[Idx + 0] = (byte) 0x44; // D
			Dest[Idx + 1] = (byte) 0x53; // S
			Dest[Idx + 2] = (byte) 0x53; // S
			Dest[Idx + 3] = (byte) 0x32; // 2
			Dest[Idx + 4] = (byte) (BitLength & 255);
			Dest[Idx + 5] = (byte) (BitLength >> 8 & 255);
			Dest[Idx + 6] = (byte) (BitLength >> 16 & 255);
			Dest[Idx + 7] = (byte) (BitLength >> 24 & 255);
			Idx += 8;

			// Each value is written reversed, so the blob holds it little-endian.
			for (i = LPrivateLen - 1; i >= 0; i--)
			{
				Dest[Idx + i] = LPrivateKey[LPrivateLen - i - 1];
			}
			Idx += LPrivateLen;
			for (i = LPublicAllLen - 1; i >= 0; i--)
			{
				Dest[Idx + i] = LPublicKey[LPublicAllLen - i - 1];
			}
			Idx += LPublicAllLen;
			for (i = P_Pad - 1; i >= 0; i--)
			{
				Dest[Idx + i] = F_G[P_Pad - i - 1];
			}
			Idx += P_Pad;
			// F_G is padded with zero bytes up to LPrivateLen, making its block as long as the
			// first one.
			if (P_Pad < LPrivateLen)
			{
				for (i = 0; i < LPrivateLen - P_Pad; i++)
				{
					Dest[Idx + i] = 0;
				}
				Idx += LPrivateLen - P_Pad;
			}
			for (i = LPrivateAllLen - 1; i >= 0; i--)
			{
				Dest[Idx + i] = F_Q[LPrivateAllLen - i - 1];
			}
			Idx += LPrivateAllLen;
			// F_Q is padded with zero bytes to a fixed 20-byte block.
			for (i = 0; i <= 19 - LPrivateAllLen; i++)
			{
				Dest[Idx + i] = 0;
			}
			Idx += 20 - LPrivateAllLen;

			// The body ends with four 0xFF bytes and then 20 bytes from SBRndGenerate(256), each
			// in the range 0 to 255. With LPrivateLen 128 and LPublicAllLen 20, the body is 8 +
			// 128 + 20 + 128 + 20 + 4 + 20 = 328 bytes.
			for (i = 0; i <= 3; i++)
			{
				Dest[Idx + i] = 0xFF;
			}
			Idx += 4;
			for (i = 0; i <= 19; i++)
			{
				Dest[Idx + i] = (byte) SBRandom.__Global.SBRndGenerate(256);
			}
			Idx += 20;

			return Idx - Offset;
		}

		/// <summary>
		/// Writes an RSA private body at Offset in Dest from a DER key and returns its length. It
		/// returns -1 unless the input is one constructed element holding at least nine simple
		/// fields.
		/// </summary>
		internal static int WriteRSAPrivateKey(byte[] Buffer, ref byte[] Dest, int Offset)
		{
			int I;
			int Idx;
			TElASN1ConstrainedTag Tag;
			int BitLength;
			TElASN1SimpleTag Fld;
			byte[] Mod;
			byte[] Exp;
			byte[] Pad = null;
			int Len;
			
			int result = -1;
			Tag = new TElASN1ConstrainedTag();
			if (!Tag.LoadFromBuffer(Buffer))
				return result;
			if (Tag.Count != 1 || !Tag.GetField(0).IsConstrained || ((TElASN1ConstrainedTag) Tag.GetField(0)).Count < 9)
				return result;
			for (I = 0; I <= 8; I++)
			{
				if (((TElASN1ConstrainedTag) Tag.GetField(0)).GetField(I).IsConstrained)
					return result;
			}
			Fld = ((TElASN1ConstrainedTag) Tag.GetField(0)).GetField(1) as TElASN1SimpleTag;
			Mod = Fld.Content;
			I = 0;

			// Leading zero bytes of field 1 are skipped, so the bit length counts only significant
			// bytes; a 129-byte field starting 00 gives 128 bytes and BitLength 1024.
			while (I <= (Mod == null ? 0 : Mod.Length) && Mod[I] == 0)
			{
				I++;
			}
			Mod = SBUtils.__Global.Copy(Mod, I, Mod == null ? 0 : Mod.Length);
			
			BitLength = (Mod == null ? 0 : Mod.Length) << 3;
			Idx = Offset;
			Dest[Idx + 0] = 0x52; // R
			Dest[Idx + 1] = 0x53; // S
			Dest[Idx + 2] = 0x41; // A
			Dest[Idx + 3] = 0x32; // 2
			Dest[Idx + 4] = (byte) (BitLength & 255);
			Dest[Idx + 5] = (byte) (BitLength >> 8 & 255);
			Dest[Idx + 6] = (byte) (BitLength >> 16 & 255);
			Dest[Idx + 7] = (byte) (BitLength >> 24);
			Fld = ((TElASN1ConstrainedTag) Tag.GetField(0)).GetField(2) as TElASN1SimpleTag;
			Exp = Fld.Content;
			// The field 2 value must fit in four bytes. A shorter value is left-padded with zeros
			// and written reversed, so 01 00 01 becomes 00 01 00 01 and is stored as 01 00 01 00.
			if ((Exp == null ? 0 : Exp.Length) > 4)
				return result;
			if ((Exp == null ? 0 : Exp.Length) < 4)
			{
				SBUtils.__Global.SetLength(ref Pad, 4);
				SBUtils.__Global.FillChar(Pad, 4, (byte) 0, 0);
				SBUtils.__Global.Move(Exp, 0, Pad, 4 - (Exp == null ? 0 : Exp.Length), Exp == null ? 0 : Exp.Length);
				SBUtils.__Global.SetLength(ref Exp, 4);
				SBUtils.__Global.Move(Pad, 0, Exp, 0, 4);
			}
			Dest[Idx + 8] = Exp[3];
			Dest[Idx + 9] = Exp[2];
			Dest[Idx + 10] = Exp[1];
			Dest[Idx + 11] = Exp[0];
			Idx += 12;

			// Mod is written reversed after the 12 bytes of magic, bit length and exponent.
			for (I = (Mod == null ? 0 : Mod.Length) - 1; I >= 0; I--)
			{
				Dest[Idx + I] = Mod[Mod == null ? 0 : Mod.Length - I - 1];
			}
			Idx += (Mod == null ? 0 : Mod.Length);

			// Fields 4 to 8 are handled the same way: leading zeros are stripped, the value is
			// left-padded to BitLength/16 bytes and written reversed. For BitLength 1024 each
			// field takes 64 bytes, matching the five half-size blocks ParseMSKeyBlob reads.
			Fld = ((TElASN1ConstrainedTag) Tag.GetField(0)).GetField(4) as TElASN1SimpleTag;
			Exp = Fld.Content;
			I = 0;

			while (Exp[I] == 0)
			{
				I++;
			}
			Exp = SBUtils.__Global.Copy(Exp, I, Exp == null ? 0 : Exp.Length);
			Len = BitLength / 16;
			if ((Exp == null ? 0 : Exp.Length) < Len)
			{
				SBUtils.__Global.SetLength(ref Pad, Len);
				SBUtils.__Global.FillChar(Pad, Len, (byte) 0, 0);
				SBUtils.__Global.Move(Exp, 0, Pad, Len - (Exp == null ? 0 : Exp.Length), Exp == null ? 0 : Exp.Length);
				SBUtils.__Global.SetLength(ref Exp, Len);
				SBUtils.__Global.Move(Pad, 0, Exp, 0, Len);
			}
			for (I = (Exp == null ? 0 : Exp.Length) - 1; I >= 0; I--)
			{
				Dest[Idx + I] = Exp[(Exp == null ? 0 : Exp.Length) - I - 1];
			}
			Idx += (Exp == null ? 0 : Exp.Length);

			Fld = ((TElASN1ConstrainedTag) Tag.GetField(0)).GetField(5) as TElASN1SimpleTag;
			Exp = Fld.Content;
			I = 0;

			while (Exp[I] == 0)
			{
				I++;
			}
			Exp = SBUtils.__Global.Copy(Exp, I, Exp == null ? 0 : Exp.Length);
			Len = BitLength / 16;
			if ((Exp == null ? 0 : Exp.Length) < Len)
			{
				SBUtils.__Global.SetLength(ref Pad, Len);
				SBUtils.__Global.FillChar(Pad, Len, (byte) 0, 0);
				SBUtils.__Global.Move(Exp, 0, Pad, Len - (Exp == null ? 0 : Exp.Length), Exp == null ? 0 : Exp.Length);
				SBUtils.__Global.SetLength(ref Exp, Len);
				SBUtils.__Global.Move(Pad, 0, Exp, 0, Len);
			}
			for (I = (Exp == null ? 0 : Exp.Length) - 1; I >= 0; I--)
			{
				Dest[Idx + I] = Exp[(Exp == null ? 0 : Exp.Length) - I - 1];
			}
			Idx += (Exp == null ? 0 : Exp.Length);

			Fld = ((TElASN1ConstrainedTag) Tag.GetField(0)).GetField(6) as TElASN1SimpleTag;
			Exp = Fld.Content;
			I = 0;

			while (Exp[I] == 0)
			{
				I++;
			}
			Exp = SBUtils.__Global.Copy(Exp, I, Exp == null ? 0 : Exp.Length);
			Len = BitLength / 16;
			if ((Exp == null ? 0 : Exp.Length) < Len)
			{
				SBUtils.__Global.SetLength(ref Pad, Len);
				SBUtils.__Global.FillChar(Pad, Len, (byte) 0, 0);
				SBUtils.__Global.Move(Exp, 0, Pad, Len - (Exp == null ? 0 : Exp.Length), Exp == null ? 0 : Exp.Length);
				SBUtils.__Global.SetLength(ref Exp, Len);
				SBUtils.__Global.Move(Pad, 0, Exp, 0, Len);
			}
			for (I = (Exp == null ? 0 : Exp.Length) - 1; I >= 0; I--)
			{
				Dest[Idx + I] = Exp[(Exp == null ? 0 : Exp.Length) - I - 1];
			}
			Idx += (Exp == null ? 0 : Exp.Length);

			Fld = ((TElASN1ConstrainedTag) Tag.GetField(0)).GetField(7) as TElASN1SimpleTag;
			Exp = Fld.Content;
			I = 0;

			while (Exp[I] == 0)
			{
				I++;
			}
			Exp = SBUtils.__Global.Copy(Exp, I, Exp == null ? 0 : Exp.Length);
			Len = BitLength / 16;
			if ((Exp == null ? 0 : Exp.Length) < Len)
			{
				SBUtils.__Global.SetLength(ref Pad, Len);
				SBUtils.__Global.FillChar(Pad, Len, (byte) 0, 0);
				SBUtils.__Global.Move(Exp, 0, Pad, Len - (Exp == null ? 0 : Exp.Length), Exp == null ? 0 : Exp.Length);
				SBUtils.__Global.SetLength(ref Exp, Len);
				SBUtils.__Global.Move(Pad, 0, Exp, 0, Len);
			}
			for (I = (Exp == null ? 0 : Exp.Length) - 1; I >= 0; I--)
			{
				Dest[Idx + I] = Exp[(Exp == null ? 0 : Exp.Length) - I - 1];
			}
			Idx += (Exp == null ? 0 : Exp.Length);

			Fld = ((TElASN1ConstrainedTag) Tag.GetField(0)).GetField(8) as TElASN1SimpleTag;
			Exp = Fld.Content;
			I = 0;

			while (Exp[I] == 0)
			{
				I++;
			}
			Exp = SBUtils.__Global.Copy(Exp, I, Exp == null ? 0 : Exp.Length);
			Len = BitLength / 16;
			if ((Exp == null ? 0 : Exp.Length) < Len)
			{
				SBUtils.__Global.SetLength(ref Pad, Len);
				SBUtils.__Global.FillChar(Pad, Len, (byte) 0, 0);
				SBUtils.__Global.Move(Exp, 0, Pad, Len - (Exp == null ? 0 : Exp.Length), Exp == null ? 0 : Exp.Length);
				SBUtils.__Global.SetLength(ref Exp, Len);
				SBUtils.__Global.Move(Pad, 0, Exp, 0, Len);
			}
			for (I = (Exp == null ? 0 : Exp.Length) - 1; I >= 0; I--)
			{
				Dest[Idx + I] = Exp[(Exp == null ? 0 : Exp.Length) - I - 1];
			}
			Idx += (Exp == null ? 0 : Exp.Length);

			// Field 3 is written last, padded to BitLength/8 bytes, and becomes the full-size
			// block that ParseMSKeyBlob reads into F_Q.
			Fld = ((TElASN1ConstrainedTag) Tag.GetField(0)).GetField(3) as TElASN1SimpleTag;
			Exp = Fld.Content;
			I = 0;

			while (Exp[I] == 0)
			{
				I++;
			}
			Exp = SBUtils.__Global.Copy(Exp, I, Exp == null ? 0 : Exp.Length);
			Len = BitLength / 8;
			if ((Exp == null ? 0 : Exp.Length) < Len)
			{
				SBUtils.__Global.SetLength(ref Pad, Len);
				SBUtils.__Global.FillChar(Pad, Len, (byte) 0, 0);
				SBUtils.__Global.Move(Exp, 0, Pad, Len - (Exp == null ? 0 : Exp.Length), Exp == null ? 0 : Exp.Length);
				SBUtils.__Global.SetLength(ref Exp, Len);
				SBUtils.__Global.Move(Pad, 0, Exp, 0, Len);
			}
			for (I = (Exp == null ? 0 : Exp.Length) - 1; I >= 0; I--)
			{
				Dest[Idx + I] = Exp[(Exp == null ? 0 : Exp.Length) - I - 1];
			}
			Idx += (Exp == null ? 0 : Exp.Length);

			// For BitLength 1024 the body is 12 + 128 + 5 × 64 + 128 = 588 bytes; WriteMSKeyBlob
			// adds the 8 header bytes.
			return Idx - Offset;
		}
	}
}
