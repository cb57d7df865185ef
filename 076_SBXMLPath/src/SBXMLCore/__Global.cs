using System;
using System.Globalization;
using System.IO;

namespace SBXMLCore
{
	/// <summary>
	/// Character classes of XML names (XML 1.0, appendix B, read through the Unicode categories),
	/// name helpers and the node type numbers of the DOM.
	/// </summary>
	public class __Global
	{
		public const int XML_ELEMENT_NODE = 1;
		public const int XML_TEXT_NODE = 3;
		public const int XML_COMMENT_NODE = 8;
		public const int ELEMENT_NODE = XML_ELEMENT_NODE;
		public const int ntElement = XML_ELEMENT_NODE;

		private const byte cpBaseChar = 1;
		private const byte cpIdeographic = 2;
		private const byte cpDigit = 4;
		private const byte cpCombining = 8;
		private const byte cpExtender = 16;
		private const byte cpBlank = 32;

		private static byte[] XMLCharProps;
		public static bool XMLCharPropsInitialized;

		/// <summary>
		/// Fills the table of character classes once; the testers below call it on first use.
		/// </summary>
		public static void InitializeXMLCharProps()
		{
			byte[] props = new byte[65536];
			for (int i = 0; i < 65536; i++)
			{
				char c = (char)i;
				byte p = 0;
				if ((c >= '\u4E00' && c <= '\u9FA5') || c == '\u3007' || (c >= '\u3021' && c <= '\u3029'))
					p = cpIdeographic;
				else if ((c & 0xF800) == 0xD800)
					p = cpBaseChar;
				else
				{
					switch (CharUnicodeInfo.GetUnicodeCategory(c))
					{
						case UnicodeCategory.UppercaseLetter:
						case UnicodeCategory.LowercaseLetter:
						case UnicodeCategory.TitlecaseLetter:
						case UnicodeCategory.OtherLetter:
						case UnicodeCategory.LetterNumber:
							p = cpBaseChar;
							break;
						case UnicodeCategory.ModifierLetter:
							p = cpExtender;
							break;
						case UnicodeCategory.DecimalDigitNumber:
							p = cpDigit;
							break;
						case UnicodeCategory.NonSpacingMark:
						case UnicodeCategory.SpacingCombiningMark:
						case UnicodeCategory.EnclosingMark:
							p = cpCombining;
							break;
					}
				}
				if (c == '\u00B7' || c == '\u02D0' || c == '\u02D1' || c == '\u0387' || c == '\u0640' || c == '\u0E46' || c == '\u0EC6' || c == '\u3005' || (c >= '\u3031' && c <= '\u3035') || (c >= '\u309D' && c <= '\u309E') || (c >= '\u30FC' && c <= '\u30FE'))
					p = cpExtender;
				if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
					p = cpBlank;
				props[i] = p;
			}
			XMLCharProps = props;
			XMLCharPropsInitialized = true;
		}

		private static bool HasProp(char c, byte Prop)
		{
			if (!XMLCharPropsInitialized)
				InitializeXMLCharProps();
			return (XMLCharProps[c] & Prop) != 0;
		}

		public static bool isXMLBaseChar(char c)
		{
			return HasProp(c, cpBaseChar);
		}

		public static bool isXMLIdeographic(char c)
		{
			return HasProp(c, cpIdeographic);
		}

		public static bool isXMLDigit(char c)
		{
			return HasProp(c, cpDigit);
		}

		public static bool isXMLCombining(char c)
		{
			return HasProp(c, cpCombining);
		}

		public static bool isXMLExtender(char c)
		{
			return HasProp(c, cpExtender);
		}

		public static bool isXMLblank(char c)
		{
			return (c == ' ') || (c == '\t') || (c == '\r') || (c == '\n');
		}

		private static bool isXMLLetter(char c)
		{
			return HasProp(c, (byte)(cpBaseChar | cpIdeographic));
		}

		/// <summary>
		/// Characters that may start a name: a letter, '_' or ':'.
		/// </summary>
		public static bool isXMLnmtok1(char c)
		{
			return (c == '_') || (c == ':') || isXMLLetter(c);
		}

		/// <summary>
		/// Characters that may follow in a name.
		/// </summary>
		public static bool isXMLnmtok(char c)
		{
			return (c == '_') || (c == ':') || (c == '.') || (c == '-') || HasProp(c, (byte)(cpBaseChar | cpIdeographic | cpDigit | cpCombining | cpExtender));
		}

		/// <summary>
		/// "a:b" gives "a"; a name without a colon gives "".
		/// </summary>
		public static string XMLGetPrefix(string Name)
		{
			int i = (Name != null) ? Name.IndexOf(':') : -1;
			return (i > 0) ? Name.Substring(0, i) : "";
		}

		/// <summary>
		/// "a:b" gives "b"; a name without a colon is returned whole.
		/// </summary>
		public static string XMLGetLocalName(string Name)
		{
			int i = (Name != null) ? Name.IndexOf(':') : -1;
			return (i >= 0) ? Name.Substring(i + 1) : ((Name != null) ? Name : "");
		}

		/// <summary>
		/// Fills Buf from the stream's current position; a stream that ends first is an error.
		/// </summary>
		public static void ReadArr(Stream Stream, byte[] Buf)
		{
			int done = 0;
			while (done < Buf.Length)
			{
				int n = Stream.Read(Buf, done, Buf.Length - done);
				if (n <= 0)
					throw new SBXMLDefs.EElXMLError(725047, "Failed to load RawData.");
				done += n;
			}
		}

	}
}
