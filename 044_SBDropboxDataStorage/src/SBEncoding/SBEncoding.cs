using System;
using System.Text;
using SBUtils;

namespace SBEncoding
{
	/// <summary>
	/// The SBEncoding unit: Base64 (RFC 4648, with line wrapping at 64 chars on request), the
	/// URL-safe Base64 alphabet, Base16 and URL percent-encoding (RFC 3986).
	/// </summary>
	public static partial class __Global
	{
		const int LineLength = 64;

		static string Wrap(string S, bool WrapLines)
		{
			if (!WrapLines || S.Length <= LineLength)
				return S;
			StringBuilder SB = new StringBuilder(S.Length + S.Length / LineLength * 2);
			for (int i = 0; i < S.Length; i += LineLength)
			{
				if (i > 0)
					SB.Append("\r\n");
				SB.Append(S, i, Math.Min(LineLength, S.Length - i));
			}
			return SB.ToString();
		}

		public static string Base64EncodeArray(byte[] Data, bool WrapLines)
		{
			return Wrap(Convert.ToBase64String(Data ?? new byte[0]), WrapLines);
		}

		/// <summary>
		/// The bytes of Base64 text; white space is skipped. Raises FormatException on bad input.
		/// </summary>
		public static byte[] Base64DecodeArray(string S)
		{
			StringBuilder SB = new StringBuilder();
			foreach (char C in S ?? "")
				if (!char.IsWhiteSpace(C))
					SB.Append(C);
			return Convert.FromBase64String(SB.ToString());
		}

		/// <summary>The Base64 text of Data as ASCII bytes.</summary>
		public static byte[] Base64EncodeBinary(byte[] Data, bool WrapLines)
		{
			return Encoding.ASCII.GetBytes(Base64EncodeArray(Data, WrapLines));
		}

		/// <summary>The bytes of Base64 text given as ASCII bytes; empty when it is not Base64.</summary>
		public static byte[] Base64DecodeBinary(byte[] Data)
		{
			try
			{
				return Base64DecodeArray(Encoding.ASCII.GetString(Data ?? new byte[0]));
			}
			catch (FormatException)
			{
				return new byte[0];
			}
		}

		/// <summary>
		/// Base64 of the string's chars taken as bytes (one per char).
		/// </summary>
		public static string Base64EncodeString(string S, bool WrapLines)
		{
			return Base64EncodeArray(SBUtils.__Global.BytesOfString(S), WrapLines);
		}

		public static string Base64DecodeString(string S)
		{
			return SBUtils.__Global.StringOfBytes(Base64DecodeArray(S));
		}

		/// <summary>
		/// Encodes InSize bytes of InBuf from InIndex into OutBuf at OutIndex. When OutBuf is too
		/// small, OutSize is set to the size needed and false comes back.
		/// </summary>
		public static bool Base64Encode(byte[] InBuf, int InIndex, int InSize, ref byte[] OutBuf, int OutIndex, ref int OutSize, bool WrapLines)
		{
			byte[] R = SBUtils.__Global.BytesOfString(Wrap(Convert.ToBase64String(InBuf ?? new byte[0], InIndex, InSize), WrapLines));
			if (OutBuf == null || OutBuf.Length - OutIndex < R.Length || OutSize < R.Length)
			{
				OutSize = R.Length;
				return false;
			}
			Buffer.BlockCopy(R, 0, OutBuf, OutIndex, R.Length);
			OutSize = R.Length;
			return true;
		}

		public static bool Base64Encode(byte[] InBuf, ref byte[] OutBuf, ref int OutSize, bool WrapLines)
		{
			return Base64Encode(InBuf, 0, InBuf == null ? 0 : InBuf.Length, ref OutBuf, 0, ref OutSize, WrapLines);
		}

		/// <summary>
		/// Decodes Base64 bytes into OutBuf: 0 on success; 1 when OutBuf is too small (OutSize is
		/// then the size needed); 2 when the input isn't Base64.
		/// </summary>
		public static int Base64Decode(byte[] InBuf, ref byte[] OutBuf, ref int OutSize)
		{
			byte[] R;
			try
			{
				R = Base64DecodeArray(SBUtils.__Global.StringOfBytes(InBuf));
			}
			catch (FormatException)
			{
				return 2;
			}
			if (OutBuf == null || OutBuf.Length < R.Length || OutSize < R.Length)
			{
				OutSize = R.Length;
				return 1;
			}
			Buffer.BlockCopy(R, 0, OutBuf, 0, R.Length);
			OutSize = R.Length;
			return 0;
		}

		/// <summary>
		/// As Base64Decode, for Base64 text stored as UTF-16LE.
		/// </summary>
		public static int Base64UnicodeDecode(byte[] InBuf, ref byte[] OutBuf, ref int OutSize)
		{
			return Base64Decode(SBUtils.__Global.BytesOfString(Encoding.Unicode.GetString(InBuf ?? new byte[0])), ref OutBuf, ref OutSize);
		}

		public static string Base64ToBase64Url(string S)
		{
			return (S ?? "").TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		public static string Base64UrlToBase64(string S)
		{
			string R = (S ?? "").Replace('-', '+').Replace('_', '/');
			return R.PadRight(R.Length + (4 - R.Length % 4) % 4, '=');
		}

		/// <summary>
		/// The bytes of hex text (upper or lower case); raises FormatException on bad input.
		/// </summary>
		public static byte[] Base16DecodeString(string S)
		{
			string H = (S ?? "").Trim();
			if (H.Length % 2 != 0)
				throw new FormatException("Odd number of hex digits");
			byte[] Result = new byte[H.Length / 2];
			for (int i = 0; i < Result.Length; i++)
				Result[i] = Convert.ToByte(H.Substring(i * 2, 2), 16);
			return Result;
		}

		/// <summary>
		/// Percent-encodes all but the unreserved chars, over UTF-8.
		/// </summary>
		public static string URLEncode(string S)
		{
			StringBuilder SB = new StringBuilder();
			foreach (byte B in Encoding.UTF8.GetBytes(S ?? ""))
			{
				char C = (char)B;
				if ((C >= 'A' && C <= 'Z') || (C >= 'a' && C <= 'z') || (C >= '0' && C <= '9') || C == '-' || C == '_' || C == '.' || C == '~')
					SB.Append(C);
				else
					SB.Append('%').Append(B.ToString("X2"));
			}
			return SB.ToString();
		}

		/// <summary>
		/// Decodes %XX escapes (as UTF-8); with PlusAsSpace a '+' is a space (form encoding).
		/// </summary>
		public static string URLDecode(string S, bool PlusAsSpace = false)
		{
			string T = S ?? "";
			byte[] Buf = new byte[T.Length];
			int N = 0;
			for (int i = 0; i < T.Length; i++)
			{
				char C = T[i];
				if (C == '%' && i + 2 < T.Length && Uri.IsHexDigit(T[i + 1]) && Uri.IsHexDigit(T[i + 2]))
				{
					Buf[N++] = Convert.ToByte(T.Substring(i + 1, 2), 16);
					i += 2;
				}
				else if (C == '+' && PlusAsSpace)
					Buf[N++] = (byte)' ';
				else
				{
					byte[] U = Encoding.UTF8.GetBytes(C.ToString());
					if (N + U.Length > Buf.Length)
						Array.Resize(ref Buf, N + U.Length + T.Length);
					Buffer.BlockCopy(U, 0, Buf, N, U.Length);
					N += U.Length;
				}
			}
			return Encoding.UTF8.GetString(Buf, 0, N);
		}
	}
}
