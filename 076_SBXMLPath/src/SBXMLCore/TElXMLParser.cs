using System;
using System.Text;
using SBUtils;
using SBXMLCharsets;
using SBXMLParser;

namespace SBXMLCore
{
	/// <summary>
	/// Character-level reader and writer under the DOM nodes, which parse and save themselves
	/// through it. Last holds the current character, read from LastPos; sPos is the codec position
	/// after it, so setting sPos and calling NextChar moves the reader anywhere in the stream.
	/// Writes go to fOEnc, the codec of the string or stream being written.
	/// </summary>
	public class TElXMLParser : TSBDisposableBase
	{
		public const int TagXMLDecl = 1;
		public const int TagDocType = 2;
		public const int TagEntityReference = 3;
		public const int TagElement = 4;
		public const int TagEnd = 7;
		public const int TagPI = 8;
		public const int TagCDATA = 9;
		public const int TagComment = 10;

		private const int ParseErrorCode = 725044;

		protected internal TElXMLDOMDocument FOwner;
		protected internal TElXMLCodec fDocEnc;
		protected internal TElXMLCodec fOEnc;
		protected internal bool FNormalizeEOL;
		/// <summary>
		/// The current character; #0 once the input is used up.
		/// </summary>
		public char Last;
		public long LastPos;
		/// <summary>
		/// Set when the last character of the input has been consumed, so Last holds nothing.
		/// </summary>
		public bool FLastCharUsed;

		/// <param name="aLoading">set when the parser reads a document, clear for one that only writes</param>
		/// <param name="aEncoding">the input encoding the document chose its codec by ("" for its own)</param>
		/// <param name="aNormalizeEOL">turns CR LF and lone CR into LF while reading, as XML asks</param>
		/// <remarks>The codecs are set by the document (fDocEnc, fOEnc); the first two arguments only
		/// tell how it was made.</remarks>
		public TElXMLParser(TElXMLDOMDocument aOwner, bool aLoading, string aEncoding, bool aNormalizeEOL) : base()
		{
			FOwner = aOwner;
			FNormalizeEOL = aNormalizeEOL;
			FLastCharUsed = true;
		}

		public override void Destroy()
		{
			FOwner = null;
			fDocEnc = null;
			fOEnc = null;
			base.Destroy();
		}

		public long sPos
		{
			get { return (fDocEnc != null) ? fDocEnc.SPos : 0; }
			set
			{
				if (fDocEnc != null)
					fDocEnc.SPos = value;
			}
		}

		public bool sEOF()
		{
			return FLastCharUsed;
		}

		public void NextChar()
		{
			if ((fDocEnc == null) || fDocEnc.SEOF)
			{
				LastPos = sPos;
				Last = '\0';
				FLastCharUsed = true;
				return;
			}
			LastPos = fDocEnc.SPos;
			Last = fDocEnc.NextChar();
			FLastCharUsed = false;
			if (FNormalizeEOL && (Last == '\r'))
			{
				Last = '\n';
				if (!fDocEnc.SEOF)
				{
					long p = fDocEnc.SPos;
					if (fDocEnc.NextChar() != '\n')
						fDocEnc.SPos = p;
				}
			}
		}

		/// <summary>
		/// Tells whether the input at Last starts with s. A match is consumed unless Peek is set; a
		/// mismatch consumes nothing.
		/// </summary>
		public bool CheckFor(string s, bool Peek)
		{
			if (FLastCharUsed || (s.Length == 0) || (Last != s[0]))
				return false;
			if (s.Length == 1)
			{
				if (!Peek)
					NextChar();
				return true;
			}
			long savedPos = sPos;
			char savedLast = Last;
			long savedLastPos = LastPos;
			int i = 1;
			NextChar();
			while ((i < s.Length) && !FLastCharUsed && (Last == s[i]))
			{
				i++;
				NextChar();
			}
			bool found = i == s.Length;
			if (!found || Peek)
			{
				sPos = savedPos;
				Last = savedLast;
				LastPos = savedLastPos;
				FLastCharUsed = false;
			}
			return found;
		}

		private static string TagMarkup(int Tag)
		{
			switch (Tag)
			{
				case TagXMLDecl: return "<?xml";
				case TagDocType: return "<!DOCTYPE";
				case TagEntityReference: return "&";
				case TagElement: return "<";
				case TagEnd: return "</";
				case TagPI: return "<?";
				case TagCDATA: return "<![CDATA[";
				case TagComment: return "<!--";
				default: return null;
			}
		}

		/// <summary>
		/// Returns the first of the markup codes whose markup starts at Last, consuming it unless
		/// Peek is set; 0 when none does, which means character data.
		/// </summary>
		public int CheckForMulti(int[] Tags, bool Peek)
		{
			for (int i = 0; i < Tags.Length; i++)
			{
				string m = TagMarkup(Tags[i]);
				if ((m != null) && CheckFor(m, Peek))
					return Tags[i];
			}
			return 0;
		}

		/// <summary>
		/// Reads a name; false, with nothing consumed, when Last can't start one.
		/// </summary>
		public bool GetNMtok(ref string s)
		{
			if (FLastCharUsed || !__Global.isXMLnmtok1(Last))
				return false;
			StringBuilder sb = new StringBuilder();
			while (!FLastCharUsed && __Global.isXMLnmtok(Last))
			{
				sb.Append(Last);
				NextChar();
			}
			s = sb.ToString();
			return true;
		}

		public void SkipBlank()
		{
			while (!FLastCharUsed && __Global.isXMLblank(Last))
				NextChar();
		}

		private static bool InSet(char c, int Flags)
		{
			if (((Flags & ParserCharSetFlags.hCSF_WS) != 0) && __Global.isXMLblank(c))
				return true;
			if (((Flags & ParserCharSetFlags.hCSF_NUMBER) != 0) && (c >= '0') && (c <= '9'))
				return true;
			if (((Flags & ParserCharSetFlags.hCSF_HEX) != 0) && (((c >= '0') && (c <= '9')) || ((c >= 'a') && (c <= 'f')) || ((c >= 'A') && (c <= 'F'))))
				return true;
			if (((Flags & (ParserCharSetFlags.hCSF_TEXT | ParserCharSetFlags.hCSF_ATTR_DQ | ParserCharSetFlags.hCSF_ATTR_SQ)) != 0) && ((c == '<') || (c == '&')))
				return true;
			if (((Flags & ParserCharSetFlags.hCSF_ATTR_DQ) != 0) && (c == '"'))
				return true;
			if (((Flags & ParserCharSetFlags.hCSF_ATTR_SQ) != 0) && (c == '\''))
				return true;
			return false;
		}

		/// <summary>
		/// Reads up to the first character of the stop set or the end of input. Inside attribute
		/// values blanks become spaces, as XML normalises them.
		/// </summary>
		public string GetUntil(int Flags)
		{
			bool attr = (Flags & (ParserCharSetFlags.hCSF_ATTR_DQ | ParserCharSetFlags.hCSF_ATTR_SQ)) != 0;
			StringBuilder sb = new StringBuilder();
			while (!FLastCharUsed && !InSet(Last, Flags))
			{
				sb.Append((attr && __Global.isXMLblank(Last)) ? ' ' : Last);
				NextChar();
			}
			return sb.ToString();
		}

		public void GetUntilSkip(int Flags)
		{
			while (!FLastCharUsed && !InSet(Last, Flags))
				NextChar();
		}

		public string GetWhile(int Flags)
		{
			StringBuilder sb = new StringBuilder();
			while (!FLastCharUsed && InSet(Last, Flags))
			{
				sb.Append(Last);
				NextChar();
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads up to Terminator and consumes it; the terminator is part of the result only when
		/// IncludeTerminator is set. The end of input before it is a syntax error.
		/// </summary>
		public string UntilString(string Terminator, bool IncludeTerminator)
		{
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				if (FLastCharUsed)
					RaiseExc("\"" + Terminator + "\" expected");
				if ((Last == Terminator[0]) && CheckFor(Terminator, false))
				{
					if (IncludeTerminator)
						sb.Append(Terminator);
					return sb.ToString();
				}
				sb.Append(Last);
				NextChar();
			}
		}

		public void ExpectString(string s)
		{
			if (!CheckFor(s, false))
				RaiseExc("\"" + s + "\" expected");
		}

		/// <summary>
		/// Raises a syntax error that names the stream position of the current character.
		/// </summary>
		public void RaiseExc(string Msg)
		{
			throw new EXMLDOMSyntax(ParseErrorCode, Msg + " (position " + LastPos.ToString() + ")");
		}

		protected TElXMLCodec OutCodec()
		{
			return (fOEnc != null) ? fOEnc : fDocEnc;
		}

		public void Write(char c)
		{
			OutCodec().Write(c);
		}

		public void Write(string s)
		{
			OutCodec().Write(s);
		}

		/// <summary>
		/// Writes text that must stay together, such as the two halves of a surrogate pair.
		/// </summary>
		public void WriteTextElement(string s)
		{
			OutCodec().Write(s);
		}
	}
}
