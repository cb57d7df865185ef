/*
 * Shared helpers for the HTTP code: error codes and messages, gzip header flag masks, finding the
 * end of a header block in raw bytes, weekday and month name lookups for date parsing, parsing an
 * 'h:m:s' time, and the character test for multipart boundaries. All members are static and keep
 * no state.
 */
using System;
using SBConstants;
using SBUtils;
using SBStrUtils;

namespace SBHTTPSCommon
{
	public static class __Global
	{
		public const string SCannotParseGZHeader = "Invalid GZIP header.";
		public const string SCannotInflateCompressedData = "Cannot inflate compressed data.";
		public const string SUnsupportedMultipartFormat = "This format is not supported. Please use MultipartOutput property instead.";

		/// <summary>
		/// Each error code is the facility plus the protocol flag plus a small index; for example,
		/// SB_HTTP_ERROR_CONNECT_FAILED is 0x18000 + 0x800 + 1 = 0x18801.
		/// </summary>
		public const int ERROR_FACILITY_HTTP = 0x00018000;
		public const int ERROR_HTTP_PROTOCOL_ERROR_FLAG = 2048;
		public const int SB_HTTP_ERROR_CONNECT_FAILED = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x0001);
		public const int SB_HTTP_ERROR_REQUEST_NOT_COMPLETED = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x0002);
		public const int SB_HTTP_ERROR_INVALID_PROTOCOL_IN_URI = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x0003);
		public const int SB_HTTP_ERROR_DATETIME_PARSING_ERROR = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x0004);
		public const int SB_HTTP_ERROR_COMPRESSION_ERROR = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x0005);
		public const int SB_HTTP_ERROR_AUTH_FAILURE = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x0006);
		public const int SB_HTTP_ERROR_CANT_PARSE_RESPONSE = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x0007);
		public const int SB_HTTP_ERROR_CANT_PARSE_REQUEST = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x0008);
		public const int SB_HTTP_ERROR_UNKNOWN_TRANSFER_ENCODING = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x0009);
		public const int SB_HTTP_ERROR_TRANSFER_DECODING = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x000A);
		public const int SB_HTTP_ERROR_CONNECT_LOST_UNEXPECTEDLY = (ERROR_FACILITY_HTTP + ERROR_HTTP_PROTOCOL_ERROR_FLAG + (int)0x000B);

        public const int HEAD_CRC = 0x02;
        public const int EXTRA_FIELD = 0x04;
        public const int ORIG_NAME = 0x08;
        public const int COMMENT = 0x10;
        /// <summary>
        /// Mask of the top three flag bits, 5 to 7.
        /// </summary>
        public const int RESERVED = 0xE0;



        internal const string SInvalidMultipartFormContent = "Error parsing multipart content.";

		/// <summary>
		/// Finds where the header block ends, searching from Index: it looks first for CRLFCRLF and
		/// then for LFLF, and sets Delimiter to the line break in use (CRLF or LF). EndHeaderIndex
		/// is the start of that sequence and must fit inside Index + Length less its own size (4 or
		/// 2 bytes), or the method returns false. Example: with Index 0 and Length 20, CRLFCRLF at
		/// 16 is accepted.
		/// </summary>
		public static bool HTTPHeaderGetDelimiter(byte[] Header, int Index, int Length, ref byte[] Delimiter, ref int EndHeaderIndex)
		{
			bool Result = true;
			EndHeaderIndex = SBStrUtils.__Global.SBPos(SBConstants.__Global.CRLFCRLFByteArray, Header, Index);
			if ((EndHeaderIndex >= 0) && (EndHeaderIndex <= Index + Length - 4))
				Delimiter = SBConstants.__Global.CRLFByteArray;
			else
			{
				EndHeaderIndex = SBStrUtils.__Global.SBPos(SBConstants.__Global.LFLFByteArray, Header, Index);
				if ((EndHeaderIndex < 0) || (EndHeaderIndex > Index + Length - 2))
					return false;
				Delimiter = SBConstants.__Global.LFByteArray;
			}
			return Result;
		}

		/// <summary>
		/// Returns the index of the first zero byte at or after StartOffset, or Buf.Length if there
		/// is none; a null buffer returns StartOffset. For example, {0x41, 0x00} searched from 0
		/// gives 1.
		/// </summary>
		internal static int FindZero(byte[] Buf, int StartOffset)
		{
			int i = StartOffset;
			while (i < (Buf == null ? 0 : Buf.Length) && (Buf[i] != 0x00))
				i = i + 1;
			
			return i;
		}

		/// <summary>
		/// Returns the 1-based position (1 to 7) of S in WkDays, or 0 when CompareStr finds no
		/// equal entry.
		/// </summary>
		internal static int GetWkDay(string S)
		{
			int i;
			int Result = 0;
            for (i = 1; i <= 7; i++)
				if (SBUtils.__Global.CompareStr(S, SBHTTPSConstants.__Global.WkDays[i - 1]) == 0)
				{
					Result = i;
					return Result;
				}
			return Result;

		}

		/// <summary>
		/// Same lookup against WeekDays; returns 1 to 7, or 0 when nothing matches.
		/// </summary>
		internal static int GetWeekDay(string S)
		{
			int i;
			int Result = 0;
			for (i = 1; i <= 7; i++)
				if (SBUtils.__Global.CompareStr(S, SBHTTPSConstants.__Global.WeekDays[i - 1]) == 0)
				{
					Result = i;
					return Result;
				}
			return Result;

		}

		/// <summary>
		/// Returns the month number 1 to 12 from Months, or 0 when nothing matches.
		/// </summary>
		internal static int GetMon(string S)
		{
			int i;
			int Result = 0;
			for (i = 1; i <= 12; i++)
				if (SBUtils.__Global.CompareStr(S, SBHTTPSConstants.__Global.Months[i - 1]) == 0)
				{
					Result = i;
					return Result;
				}
			return Result;
		}

		/// <summary>
		/// Parses 'h:m:s' after trimming, and the trimmed text must be 5 to 8 characters long.
		/// '12:30:05' gives 12, 30 and 5. Any failure becomes EElHTTPSError with the date/time
		/// code, unless DefaultExceptionHandler asks for the original exception to be rethrown.
		/// </summary>
		internal static TimeSpan StrToTimeEx(string S)
		{
			string s;
			ushort[] b = null;
			int i, p;

			s = SBStrUtils.__Global.StringTrim(S);
			SBUtils.__Global.SetLength(ref b, 3);

			if ((s.Length < 5) || (s.Length > 8))
				throw new EElHTTPSError(SB_HTTP_ERROR_DATETIME_PARSING_ERROR, "Invalid date/time parameter");
			try
			{
				for (i = 0; i < 2; i++)
				{
					p = SBStrUtils.__Global.StringIndexOf(s, ':');
					if (p < 0)
						throw new EElHTTPSError(SB_HTTP_ERROR_DATETIME_PARSING_ERROR, "Invalid date/time parameter");
					b[i] = (ushort)SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(s, 0, p - 0));
					s = SBStrUtils.__Global.StringSubstring(s, p + 1);
				}
				// After the loop i is 2, so the remaining text fills the seconds slot.
				b[i] = (ushort)SBStrUtils.__Global.StrToInt(s);
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;

				throw new EElHTTPSError(SB_HTTP_ERROR_DATETIME_PARSING_ERROR, "Invalid date/time parameter");
			}
			// Fields are not range-checked, and TimeSpan normalises them, so '10:75:00' gives
			// 11:15:00.
			TimeSpan Result = new TimeSpan(b[0], b[1], b[2]);
			SBUtils.__Global.ReleaseArray(ref b);
			s = "";
			return Result;
		}

		/// <summary>
		/// Accepts ASCII letters, digits, space and the characters ' ( ) + _ , - . / : = ?;
		/// everything else, including non-ASCII letters, is rejected.
		/// </summary>
		internal static bool IsBoundaryChar(char Ch)
		{
			return (	((Ch >= 'a') && (Ch <= 'z')) ||
						((Ch >= 'A') && (Ch <= 'Z')) ||
						((Ch >= '0') && (Ch <= '9')) ||
						( Ch == ' ') ||
						( Ch == '\'') ||
						( Ch == '(') ||
						( Ch == ')') ||
						( Ch == '+') ||
						( Ch == '_') ||
						( Ch == ',') ||
						( Ch == '-') ||
						( Ch == '.') ||
						( Ch == '/') ||
						( Ch == ':') ||
						( Ch == '=') ||
						( Ch == '?')
				   );
		}
	}
}
