/*
 * String helpers for IMAP command text. QuoteString escapes a value and wraps it in a quote
 * character. QuoteStringIfNeed calls QuoteString only when the value holds a character that would
 * break an atom. UnQuoteString drops the escapes again, and IsLiteralToken reads the byte count
 * from a literal marker.
 */
using System;


namespace SBIMAPUtils
{
	using SBUtils;
	using SBStrUtils;

	public class Unit : __Global
	{
	}

	public class __Global
	{
		public static string QuoteString(String Value, char Quote)
		{
			int I;
			string RetVal;

			RetVal = Value;

			I = 0;
			while (I < ((RetVal == null) ? 0 : RetVal.Length))
			{
				if ((RetVal[I] == '\\') || (RetVal[I] == Quote))
				{
					RetVal = SBStrUtils.__Global.StringInsert(RetVal, I, '\\');
					I++;
				}

				I++;
			}

			RetVal = SBStrUtils.__Global.StringInsert(RetVal, 0, Quote);
			RetVal = SBStrUtils.__Global.StringInsert(RetVal, (RetVal == null) ? 0 : RetVal.Length, Quote);
			return RetVal;
		}

		public static string QuoteStringIfNeed(String Value)
		{
			int I;

			string RetVal;
			int P;
			if ((SBStrUtils.__Global.StringIsEmpty(Value)))
			{
				RetVal = "\"\"";
			}
			else
			{
				I = 0;
				RetVal = Value;
				while (I < ((Value == null) ? 0 : Value.Length) + 0)
				{
					// Any of ( ) { % * " \ ] or a space forces quoting with double quotes;
					// otherwise the value is returned unchanged.
					P = SBStrUtils.__Global.StringIndexOf("(){%*\"\\] ", Value[I]);
					if (P >= 0)
					{
						SBUtils.__Global.ReleaseString(ref RetVal);
						RetVal = QuoteString(Value, '\"');
						break;
					}

					I++;
				}
			}

			return RetVal;
		}

		public static string UnQuoteString(string Value, bool QuotesRemoved)
		{
			int I;
			string RetVal = Value;

			if (!QuotesRemoved)
				RetVal = SBStrUtils.__Global.StringSubstring(RetVal, 1, ((RetVal == null) ? 0 : RetVal.Length) - 2);

			I = 0;
			while (I < ((RetVal == null) ? 0 : RetVal.Length))
			{
				// Removing a backslash shifts the escaped character into position I, and the I++
				// then steps over it, so an escaped backslash survives: a, two backslashes, b
				// becomes a, one backslash, b.
				if (RetVal[I] == '\\')
					RetVal = SBStrUtils.__Global.StringRemove(RetVal, I, 1);

				I++;
			}

			return RetVal;
		}

		public static int IsLiteralToken(string Token)
		{
			int StartPos;
			int ssCurPos;
			int MessageSize;
			string SizeString;
			bool IsLiteral;
			ssCurPos = 1;
			StartPos = ssCurPos;
			// StartPos is 1, so Length + StartPos - 1 is just the token length; a literal needs
			// more than two characters and a leading brace.
			IsLiteral = (((Token == null) ? 0 : Token.Length) + StartPos - 1 > 2) &&
				(Token[0] == '{');

			while (IsLiteral && (ssCurPos < (((Token == null) ? 0 : Token.Length) + StartPos - 1)))
			{
				char Ch = Token[ssCurPos];
				if (!(((Ch >= '0') && (Ch <= '9'))))
				{
					if ((Ch == '}'))
					{
						// The closing brace must be the last character or be followed by CR LF
						// ending the token; for {123} ssCurPos stops at 4 and the digits at 1..3
						// parse to 123, while any other non-digit gives -1.
						IsLiteral = (ssCurPos == (((Token == null) ? 0 : Token.Length) + StartPos - 1 - 1)) || (ssCurPos == (((Token == null) ? 0 : Token.Length) + StartPos - 1 - 3)) && ((Token[ssCurPos + 1] == '\r') && (Token[ssCurPos + 2] == '\n'));
						break;
					}
					else
						IsLiteral = false;
				}

				ssCurPos++;
			}

			if (IsLiteral)
			{
				SizeString = SBStrUtils.__Global.StringSubstring(Token, StartPos, ssCurPos - StartPos);
				MessageSize = SBStrUtils.__Global.StrToIntDef(SizeString, -1);
			}
			else
				MessageSize = -1;

			return MessageSize;
		}

	} // class __Global

} // namespace SBIMAPUtils
