/*
 * Splits an IMAP response line into tokens from left to right, using one cursor into the source
 * text. NextToken reads a quoted string, a parenthesized list, a bracketed section or a plain
 * atom, strips the outer delimiters and records the kind in IsParenthesized and IsSection. The
 * Skip helpers move the cursor, and the quote and bracket skippers put it back when no closer is
 * found.
 */
namespace SBIMAPUtils
{
	using SBUtils;
	using SBStrUtils;

	public class TElIMAPParser : SBUtils.TSBDisposableBase
	{
		protected internal string FSource;
		protected internal string FToken;
		protected internal bool FParenthesized;
		protected internal bool FSection;
		/// <summary>
		/// Zero-based index of the next unread character; HasMoreTokens is true while it is below
		/// the source length.
		/// </summary>
		protected internal int FCurPos;
		protected internal int FBracketsCount;

		/// <summary>
		/// Resets the cursor and flags and skips leading spaces so the first NextToken starts on a
		/// token; the previous token text is kept.
		/// </summary>
		protected internal void SetSource(string Source)
		{
			FParenthesized = false;
			FSection = false;
			FCurPos = 0;
			FSource = Source;
			if ((HasMoreTokens()))
			{
				SkipSpaces();
			}
		}

		protected internal void SkipSpaces()
		{

			while (true)
			{
				if (((HasMoreTokens())) && (FSource[FCurPos] == ' '))
				{
					FCurPos++;
				}
				else
					break;
			}
		}

		/// <summary>
		/// A ( or [ group is skipped as a unit, so spaces inside it do not end the atom.
		/// </summary>
		protected internal void SkipUntilSpace()
		{
			char Ch;

			while (true)
			{
				if (((HasMoreTokens())))
				{
					Ch = FSource[FCurPos];
					if (Ch == '(')
					{
						FCurPos++;
						SkipUntilClosingBracket('(', ')');
					}
					else
					{
						if (Ch == '[')
						{
							FCurPos++;
							SkipUntilClosingBracket('[', ']');
						}
						else
						{
							if (Ch == ' ')
							{
								break;
							}
							else
							{
								FCurPos++;
							}
						}
					}
				}
				else
					break;
			}
		}

		protected internal bool SkipUntilClosingQuote(char Quote)
		{
			bool RetVal;

			int StartPos;
			char Ch;
			RetVal = true;
			StartPos = FCurPos;
			while (true)
			{
				if (((HasMoreTokens())))
				{
					Ch = FSource[FCurPos];
					FCurPos++;
					// A backslash followed by a backslash or the quote consumes both, so an
					// escaped quote does not close the string.
					if (Ch == '\\')
					{
						Ch = FSource[FCurPos];
						if ((Ch == '\\') || (Ch == Quote))
						{
							FCurPos++;
						}
					}
					else
					{
						if (Ch == Quote)
						{
							break;
						}
					}
				}
				else
				{
					// No closing quote: the cursor returns to where the call started and false is
					// returned.
					RetVal = false;
					FCurPos = StartPos;
					break;
				}
			}

			return RetVal;
		}

		protected internal bool SkipUntilClosingBracket(char OpeningBracket, char ClosingBracket)
		{
			bool RetVal;

			int StartPos;
			char Ch;
			RetVal = true;
			StartPos = FCurPos;
			// Depth starts at 1 because the caller has already consumed the opening bracket; for
			// (a (b) c) the inner pair raises it to 2 and back down.
			FBracketsCount = 1;
			while (true)
			{
				if (((HasMoreTokens())))
				{
					Ch = FSource[FCurPos];
					FCurPos++;
					if (Ch == ClosingBracket)
					{
						FBracketsCount--;
						if (FBracketsCount == 0)
						{
							break;
						}
					}
					else
					{
						if (Ch == OpeningBracket)
						{
							FBracketsCount++;
						}
					}

					// Quoted strings are skipped whole, so brackets inside them do not change the
					// depth.
					if (Ch == '\"')
					{
						SkipUntilClosingQuote(Ch);
					}
				}
				else
				{
					RetVal = false;
					FCurPos = StartPos;
					break;
				}
			}

			return RetVal;
		}

		public TElIMAPParser(string Source)
		{
			SetSource(Source);
		}

		public TElIMAPParser()
		{
			SetSource("");
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FSource);
			SBUtils.__Global.ReleaseString(ref FToken);
			base.Destroy();
		}

		public bool HasMoreTokens()
		{
			bool RetVal;

			RetVal = FCurPos < (((FSource == null) ? 0 : FSource.Length) + 0);
			return RetVal;
		}

		public string NextToken()
		{
			int OldPos;
			char Ch;
			bool IsQuoted;
			if ((HasMoreTokens()))
			{
				OldPos = FCurPos;
				FParenthesized = false;
				FSection = false;
				IsQuoted = false;
				Ch = FSource[FCurPos];
				FCurPos++;
				if (Ch == '\"')
				{
					SkipUntilClosingQuote(Ch);
					IsQuoted = true;
				}
				else
				{
					if (Ch == '(')
					{
						if ((SkipUntilClosingBracket('(', ')')))
						{
							FParenthesized = true;
						}
						else
						{
							// Without a matching ) the cursor is back just after the (, and the
							// token is read as an atom that keeps the (.
							SkipUntilSpace();
						}
					}
					else
					{
						if (Ch == '[')
						{
							if ((SkipUntilClosingBracket('[', ']')))
							{
								FSection = true;
							}
							else
							{
								SkipUntilSpace();
							}
						}
						else
						{
							SkipUntilSpace();
						}
					}
				}

				// Quoted, parenthesized and section tokens drop their first and last characters,
				// which are the delimiters.
				if (FParenthesized | FSection | IsQuoted)
				{
					FToken = SBStrUtils.__Global.StringSubstring(FSource, OldPos + 1, FCurPos - OldPos - 2);
				}
				else
				{
					FToken = SBStrUtils.__Global.StringSubstring(FSource, OldPos, FCurPos - OldPos);
				}

				// Only an unquoted NIL becomes the empty string; a quoted "NIL" stays as text.
				if (IsQuoted)
				{
					FToken = __Global.UnQuoteString(FToken, true);
				}
				else
					if (SBStrUtils.__Global.StringEquals(FToken, "NIL", true))
					FToken = SBStrUtils.__Global.EmptyString;

				// Trailing spaces are consumed so the next call and GetRemainderString start at
				// the following token.
				if ((HasMoreTokens()))
				{
					SkipSpaces();
				}
			}
			else
			{
				FToken = SBStrUtils.__Global.EmptyString;
				FParenthesized = false;
			}

			return FToken;
		}

		public string GetRemainderString()
		{
			string RetVal;

			RetVal = SBStrUtils.__Global.StringSubstring(FSource, FCurPos, ((FSource == null) ? 0 : FSource.Length) - FCurPos + 0);
			return RetVal;
		}

		public string Source
		{
			get
			{
				return FSource;
			}
			set
			{
				SetSource(value);

			}
		}

		public string CurrentToken
		{
			get
			{
				return FToken;
			}
		}

		public bool IsParenthesized
		{
			get
			{
				return FParenthesized;
			}
		}

		public bool IsSection
		{
			get
			{
				return FSection;
			}
		}

		public int CurrentPosition
		{
			get
			{
				return FCurPos;
			}
		}

	} // class TElIMAPParser

} // namespace SBIMAPUtils
