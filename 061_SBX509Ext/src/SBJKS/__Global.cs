/*
 * JKS error codes plus byte-level helpers. It wraps DateTime arithmetic, converts unsigned
 * integers to and from 1 to 4 byte big-endian buffers, and turns strings into 16-bit code units.
 * StringToUniBe builds on StringToWide and swaps each byte pair, so the high byte comes first.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBX509;
using SBASN1;
using SBConstants;
using SBPKCS7;
using SBRDN;
using SBPublicKeyCrypto;
using SBCustomCertStorage;
using SBASN1Tree;
using SBRSA;
using SBDSA;
using SBSymmetricCrypto;
using SBCryptoProv;

namespace SBJKS { 
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public sealed class __Global {
	// JKS error codes
	public const int E_JKS_FORMAT_ERROR = 1;
	public const int E_JKS_READ_ERROR = 2;
	public const int E_JKS_WRITE_ERROR = 3;
	public const int E_JKS_VERSION_ERROR = 4;
	public const int E_JKS_KEY_FORMAT_ERROR = 5;
	public const int E_JKS_UNKNOWN_CERT = 6;
	public const int E_JKS_CHECKSUM = 7;
	public const int E_JKS_SIGNATURE = 8;
	public const int E_JKS_NO_SPACE = 9;

	private __Global() {
	}

	internal static DateTime IncDay(DateTime ADate, int Delta) {
		return ADate.AddDays(Delta);
	}

	internal static DateTime IncMilliSecond(DateTime ATime, int Delta) {
		return ATime.AddMilliseconds(Delta);
	}

	internal static int DaysBetween(DateTime ADate1, DateTime ADate2) {
		// TimeSpan.Days truncates toward zero and the sign is then dropped, so 1.5 days apart in
		// either order gives 1.
		TimeSpan ts = ADate1.Subtract(ADate2); int td = ts.Days;
		if (td < 0) {
			td = -td;
		}
		return td;
	}

	internal static int MilliSecondOfTheDay(DateTime ADate) {
		// Fractional milliseconds are cut off by the int cast.
		return (int) ADate.TimeOfDay.TotalMilliseconds;
	}

	internal static uint BEData2Int(byte[] Buffer, int Len) {
		// Lengths outside 1 to 4 give 0 rather than an error. For example, {0x01, 0x02} with Len 2
		// gives 0x0102, which is 258.
		switch (Len) {
			case 1:
				return Buffer[0];
			case 2:
				return (uint) (Buffer[0] << 8) + Buffer[1];
			case 3:
				return (uint) (Buffer[0] << 16) + (uint) (Buffer[1] << 8) + 
				Buffer[2];
			case 4:
				return (uint) (Buffer[0] << 24) + (uint) (Buffer[1] << 16) + 
	(uint) (Buffer[2] << 8) + Buffer[3];
			default:
				return 0;
		}
	}

	/// <summary>
	/// Fills Buffer[0..Len-1] from the end, least significant byte last, so 258 with Len 2 writes
	/// {0x01, 0x02}. Bits above 8*Len are dropped. A Len below 1 writes nothing. Buffer is not
	/// resized and must already hold Len bytes.
	/// </summary>
	internal static void Int2BEData(uint Data, ref byte[] Buffer, int Len) {
		int i, I_ENDVAR1;
		I_ENDVAR1 = 1;
		i = Len;
		if (i >= I_ENDVAR1) {
			I_ENDVAR1 -= 1;
			do {
				Buffer[i - 1] = (byte) (Data & 0xFF);
				Data = Data >> 8;
				i -= 1;
			} while (i != I_ENDVAR1);
		}
	}

	// PKCS12 to BMP
	internal static byte[] StringToWide(string St) {
		int i;
		// Convert the string to UNICODE
		byte[] ConvBuf = SBUtils.__Global.BytesOfString(St);
		int ConvLen = (ConvBuf != null) ? ConvBuf.Length : 0;
		// Convert an UNICODE character to a BIG-ENDIAN format
		byte[] res = new byte[ConvLen * 2];
		// Each character becomes its 16-bit code unit, low byte first, so the result is twice the
		// byte count (one byte per character).
		for (i = 1; i <= ConvLen; i++) {
			if (St[i - 1] <= 127) {
				res[(i - 1) * 2] = ConvBuf[i - 1];
				res[((i - 1) * 2) + 1] = 0x00;
			} else {
				res[(i - 1) * 2] = (byte) St[i - 1];
				res[((i - 1) * 2) + 1] = (byte) (St[i - 1] >> 8);
			}
		}
		return res;
	}

	internal static byte[] StringToUniBe(string St) {
		byte[] temp;
		int i; byte tmp_B;
		temp = SBJKS.__Global.StringToWide(St);
		int I_ENDVAR2;
		// One swap per character of St, so temp must hold 2 * St.Length bytes. For 'A',
		// StringToWide gives 41 00 and the swap makes it 00 41.
		I_ENDVAR2 = (St != null) ? St.Length : 0;
		i = 1;
		if (i <= I_ENDVAR2) {
			I_ENDVAR2 += 1;
			do {
				tmp_B = temp[(i - 1) * 2];
				temp[(i - 1) * 2] = temp[((i - 1) * 2) + 1];
				temp[((i - 1) * 2) + 1] = tmp_B;
				i += 1;
			} while (i != I_ENDVAR2);
		}
		return temp;
	}
}
}
