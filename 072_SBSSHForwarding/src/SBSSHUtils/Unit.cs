/*
 * Encodes and decodes the big-endian integers, multiple-precision integers, booleans and
 * length-prefixed buffers of the SSH wire format, plus small DateTime helpers. Writers return a
 * new array per call. Readers take a buffer, an offset and a size, and check lengths against the
 * size and a 32768-byte cap. On failure they throw EElSSHException with the SInvalidSize message.
 * The methods share no state and can be called in any order.
 */
using System;
using SecureBlackbox.System;
using SBUtils;
using SBSSHCommon;
using SBSSHConstants;

namespace SBSSHUtils
{
	public partial class __Global
	{
		[TResourceKeyStringAttribute]
		public const string SInvalidSize = "SBSSHUtils:SInvalidSize";
		/// <summary>
		/// Four bytes, most significant first: 0x01020304 gives 01 02 03 04.
		/// </summary>
		public static byte[] WriteUINT32(uint N)
		{
			byte[] _WriteUINT32 = default;
			var tmp1 = _WriteUINT32;
			var tmp2 = new byte[4];
			var tmp = tmp2;
			if (tmp1 != null)
				Array.Copy(tmp1, tmp, Math.Min(tmp1.Length, 4));
			_WriteUINT32 = tmp2;
			_WriteUINT32[0] = (byte)(N >> 24);
			_WriteUINT32[1] = (byte)((N >> 16) & 0xFF);
			_WriteUINT32[2] = (byte)((N >> 8) & 0xFF);
			_WriteUINT32[3] = (byte)(N & 0xFF);
			return _WriteUINT32;
		}
		
		public static byte[] WriteUINT16(ushort N)
		{
			byte[] _WriteUINT16 = default;
			var tmp3 = _WriteUINT16;
			var tmp4 = new byte[2];
			var tmp = tmp4;
			if (tmp3 != null)
				Array.Copy(tmp3, tmp, Math.Min(tmp3.Length, 2));
			_WriteUINT16 = tmp4;
			_WriteUINT16[0] = (byte)(N >> 8);
			_WriteUINT16[1] = (byte)(N & 0xFF);
			return _WriteUINT16;
		}
		
		// Uses big-endian convention.
		//  Size indicates maximum size of the bignum. 
		public static byte[] WriteBitCount(byte[] P, int Size)
		{
			int i = 0;
			byte tmp;
			uint N;
			// Skips leading zero bytes, bounded by Size rather than P.Length, so P must hold at
			// least Size bytes. For P = 00 01 FF and Size 3, i stops at 1. Byte 01 contributes 1
			// bit and the one later byte adds 8, so N is 9. Only N's low 16 bits are written out,
			// big-endian.
			while (((i) < (Size)) && (P[i] == 0))
				i++;
			// An all-zero number, or Size 0, has a bit count of 0.
			if (i < Size)
			{
				tmp = P[i];
				N = 0;
				if (tmp != 0)
				{
					do
					{
						tmp = (byte)((uint)tmp >> 1);
						N++;
					} while (tmp != 0);
				}
				N = N + (uint)((Size - i - 1) << 3);
			}
			else
				N = 0;
			byte[] _WriteBitCount = default;
			var tmp20 = _WriteBitCount;
			var tmp21 = new byte[2];
			var tmp22 = tmp21;
			if (tmp20 != null)
				Array.Copy(tmp20, tmp22, Math.Min(tmp20.Length, 2));
			_WriteBitCount = tmp21;
			_WriteBitCount[0] = (byte)(N >> 8);
			_WriteBitCount[1] = (byte)(N & 0xFF);
			return _WriteBitCount;
		}
		
		public static byte[] WriteUINT64(long N)
		{
			int i, j;
			byte[] _WriteUINT64 = default;
			var tmp23 = _WriteUINT64;
			var tmp24 = new byte[8];
			var tmp25 = tmp24;
			if (tmp23 != null)
				Array.Copy(tmp23, tmp25, Math.Min(tmp23.Length, 8));
			_WriteUINT64 = tmp24;
			i = 1;
			j = 48;
			// The top byte comes from bits 56 to 63, then the loop uses shifts 48 down to 0 for
			// bytes 1 to 7. The unsigned shift keeps a negative N's two's-complement bits.
			_WriteUINT64[0] = (byte)((long)((ulong)N >> 56));
			do
			{
				_WriteUINT64[i] = (byte)((long)((ulong)N >> (j)) & 0xFF);
				j = j - 8;
				i++;
			} while ((i) < (8));
			return _WriteUINT64;
		}
		
		// start of big-endian number
		public static byte[] ReadSSH1MPInt(byte[] Buffer, int AIndex, int Size)
		{
			// The 2-byte header is a bit count; (bits + 7) >> 3 rounds it up to bytes, so 9 bits
			// need 2 bytes.
			ushort i = (ushort)(Buffer[AIndex] << 8 | Buffer[AIndex + 1]);
			uint j = ((uint)i + (uint)7) >> 3;
			byte[] P = default;
			var tmp26 = P;
			var tmp28 = j;
			var tmp27 = tmp26;
			var tmp29 = new byte[Math.Max((int)tmp28, 0)];
			var tmp30 = tmp27;
			P = tmp29;
			if (j > 0 && tmp30 != null)
				Array.Copy(tmp30, P, Math.Min(tmp30.Length, (int)tmp28));
			// Size counts the bytes from AIndex including the header, so a 2-byte number needs a
			// Size of at least 4.
			if ((int)(Size - 2) < (P != null? P.Length : 0))
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(__Global), SInvalidSize));
			SBUtils.__Global.Move(Buffer, AIndex + 2, P, 0, P != null? P.Length : 0);
			return P;
		}
		
		public static uint ReadLength(byte[] Buffer, int AIndex, int Size)
		{
			if ((Size) < (4))
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(__Global), SInvalidSize));
			return ((uint)Buffer[AIndex] << 24) | ((uint)Buffer[AIndex + 1] << 16) | ((uint)Buffer[AIndex + 2] << 8) | Buffer[AIndex + 3];
		}
		
		public static ushort ReadUINT16(byte[] Buffer, int AIndex, int Size)
		{
			if ((Size) < (2))
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(__Global), SInvalidSize));
			return (ushort)(Buffer[AIndex] << 8 | Buffer[AIndex + 1]);
		}
		
		public static byte[] ReadSSH2MPInt(byte[] P, int AIndex, int Size, ref int HeaderSz)
		{
			int i = AIndex;
			// The length is limited to 32768 and must fit in P.Length; Size is not used.
			uint s = ((uint)P[i] << 24) | ((uint)P[i + 1] << 16) | ((uint)P[i + 2] << 8) | P[i + 3];
			if ((s > 32768) || ((long)i + 4 + (long)s > (long)P.Length))
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(__Global), SInvalidSize));
			byte[] _P = default;
			var tmp31 = _P;
			var tmp33 = s;
			var tmp32 = tmp31;
			var tmp34 = new byte[Math.Max((int)tmp33, 0)];
			var tmp35 = tmp32;
			_P = tmp34;
			if (s > 0 && tmp35 != null)
				Array.Copy(tmp35, _P, Math.Min(tmp35.Length, (int)tmp33));
			if ((_P != null? _P.Length : 0) > 32768)
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(__Global), SInvalidSize));
			// A leading 0 byte is dropped. Bytes 00 00 00 02 00 80 return {80} with HeaderSz 5. In
			// both branches HeaderSz plus the returned length equals the bytes consumed, here 6.
			if ((_P != null? _P.Length : 0) != 0 && P[i + 4] == 0)
			{
				var tmp36 = _P;
				var tmp37 = (_P != null? _P.Length : 0) - 1;
				var tmp38 = tmp36;
				_P = new byte[Math.Max(tmp37, 0)];
				if (tmp37 > 0 && tmp38 != null)
					Array.Copy(tmp38, _P, Math.Min(tmp38.Length, tmp37));
				SBUtils.__Global.Move(P, i + 5, _P, 0, _P != null? _P.Length : 0);
				HeaderSz = 5;
			}
			else
			{
				SBUtils.__Global.Move(P, i + 4, _P, 0, _P != null? _P.Length : 0);
				HeaderSz = 4;
			}
			return _P;
		}
		
		/// <summary>
		/// Any nonzero byte means true; Size 0 yields false without reading P.
		/// </summary>
		public static bool ReadBoolean(byte[] P, int AIndex, int Size)
		{
			// Size is not negative
			if ((Size) > (0) && P[AIndex] != 0)
				return true;
			else
				return false;
		}
		
		public static bool ReadBoolean(byte[] P, int Size)
		{
			if ((Size) > (0) && P[0] != 0)
				return true;
			else
				return false;
		}
		
		public static byte[] ReadBuffer(byte[] Buffer, int AIndex, int Size)
		{
			// Here Size is an end offset in Buffer, unlike ReadLength, where it is a count.
			if ((Size - AIndex) < (4))
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(__Global), SInvalidSize));
			int i = Buffer[AIndex] << 24 | Buffer[AIndex + 1] << 16 | Buffer[AIndex + 2] << 8 | Buffer[AIndex + 3];
			byte[] _ReadBuffer = default;
			// The length is signed, so a prefix with its top bit set is rejected. With AIndex 0
			// and Size 10, a length of 6 passes and 7 throws.
			if ((i >= 0) && (Size - 4 - AIndex >= i) && (i <= 32768))
			{
				var tmp39 = _ReadBuffer;
				var tmp41 = i;
				var tmp40 = tmp41;
				var tmp42 = new byte[Math.Max(i, 0)];
				var tmp43 = tmp39;
				_ReadBuffer = tmp42;
				if (i > 0 && tmp43 != null)
					Array.Copy(tmp43, _ReadBuffer, Math.Min(tmp43.Length, i));
				SBUtils.__Global.Move(Buffer, 4 + AIndex, _ReadBuffer, 0, i);
			}
			else
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(__Global), SInvalidSize));
			return _ReadBuffer;
		}
		
		public static string ReadString(byte[] Buffer, int AIndex, int Size)
		{
			if ((Size) < (4))
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(__Global), SInvalidSize));
			// Size alone covers the prefix check, but the length must fit within Size - 4 - AIndex
			// and be at most 32768.
			int i = Buffer[AIndex] << 24 | Buffer[AIndex + 1] << 16 | Buffer[AIndex + 2] << 8 | Buffer[AIndex + 3];
			string _ReadString = default;
			if ((Size - 4 - AIndex >= i) && (i <= 32768))
			{
				if (_ReadString == null)
					_ReadString = string.Empty;
				if (i > _ReadString.Length)
					_ReadString = _ReadString.PadRight(i);
				else
					_ReadString = _ReadString.Substring(0, i);
				_ReadString = SBUtils.__Global.StringOfBytes(Buffer, AIndex + 4, i);
			}
			else
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(__Global), SInvalidSize));
			return _ReadString;
		}
		
		public static long ReadUINT64(byte[] Buffer, int AIndex, int Size)
		{
			int i = AIndex;
			if (Size < 8)
				throw new EElSSHException(SecureBlackbox.System.Unit.GetResourceString(typeof(__Global), SInvalidSize));
			// A first byte of 0x80 or more gives a negative long, matching WriteUINT64.
			return ((long)Buffer[i] << 56) | ((long)Buffer[i + 1] << 48) | ((long)Buffer[i + 2] << 40) | ((long)Buffer[i + 3] << 32) | ((long)Buffer[i + 4] << 24) | ((long)Buffer[i + 5] << 16) | ((long)Buffer[i + 6] << 8) | (long)Buffer[i + 7];
		}
		
		public static System.DateTime EncodeTime(ushort Hour, ushort Min, ushort Sec, ushort MSec)
		{
			// Fields are clamped, not rejected, so Hour 25 becomes 23; the date is 1 January of
			// year 1.
			if (Hour > 23)
				Hour = 23;
			if (Min > 59)
				Min = 59;
			if (Sec > 59)
				Sec = 59;
			if (MSec > 999)
				MSec = 999;
			return new System.DateTime(1, 1, 1, (int)Hour, (int)Min, (int)Sec, (int)MSec);
		}
		
		public static System.DateTime EncodeDate(ushort Year, ushort Mon, ushort Day)
		{
			// An invalid date, such as month 13, makes the DateTime constructor throw
			// ArgumentOutOfRangeException.
			return new DateTime(Year, Mon, Day, 0, 0, 0, 0);
		}
		
		public static void DecodeTime(System.DateTime Time, ref ushort Hour, ref ushort Min, ref ushort Sec, ref ushort MSec)
		{
			// Only the time of day is copied out; the date part is ignored.
			Hour = (ushort)Time.Hour;
			Min = (ushort)Time.Minute;
			Sec = (ushort)Time.Second;
			MSec = (ushort)Time.Millisecond;
		}
		
		public static void SBSSHUtils()
		{
		}
	}
}
