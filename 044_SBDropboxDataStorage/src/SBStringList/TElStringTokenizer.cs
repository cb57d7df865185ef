using System;
using System.Text;
using SBUtils;

namespace SBStringList
{
	/// <summary>
	/// Splits SourceString at any of the Delimiters chars. A delimiter inside OpeningQuote ...
	/// ClosingQuote doesn't split; TrimQuotes drops those quotes from a token and TrimSpaces its
	/// outer spaces; empty tokens are returned unless ReturnEmptyTokens is false.
	/// </summary>
	public partial class TElStringTokenizer : TSBDisposableBase
	{
		string FSourceString = "";
		string FDelimiters = " ";
		int FPosition;

		public TElStringTokenizer() : base()
		{
			ReturnEmptyTokens = true;
			OpeningQuote = '"';
			ClosingQuote = '"';
		}

		public string SourceString
		{
			get { return FSourceString; }
			set
			{
				FSourceString = value ?? "";
				Reset();
			}
		}

		public string Delimiters
		{
			get { return FDelimiters; }
			set { FDelimiters = value ?? ""; }
		}

		public bool ReturnEmptyTokens { get; set; }

		public bool TrimSpaces { get; set; }

		public bool TrimQuotes { get; set; }

		public char OpeningQuote { get; set; }

		public char ClosingQuote { get; set; }

		public void Reset()
		{
			FPosition = 0;
		}

		string Finish(string Token)
		{
			if (TrimSpaces)
				Token = Token.Trim(' ', '\t');
			if (TrimQuotes && Token.Length >= 2 && Token[0] == OpeningQuote && Token[Token.Length - 1] == ClosingQuote)
				Token = Token.Substring(1, Token.Length - 2);
			return Token;
		}

		/// <summary>
		/// The next token into Token; false when none is left.
		/// </summary>
		public bool GetNext(ref string Token)
		{
			while (FPosition <= FSourceString.Length)
			{
				if (FPosition == FSourceString.Length)
				{
					// the text after the last delimiter is a token of its own
					if (FPosition > 0 && FDelimiters.IndexOf(FSourceString[FPosition - 1]) >= 0 && ReturnEmptyTokens)
					{
						FPosition++;
						Token = "";
						return true;
					}
					FPosition++;
					return false;
				}
				StringBuilder SB = new StringBuilder();
				bool Quoted = false;
				while (FPosition < FSourceString.Length)
				{
					char C = FSourceString[FPosition];
					if (Quoted)
						Quoted = C != ClosingQuote;
					else if (C == OpeningQuote)
						Quoted = true;
					else if (FDelimiters.IndexOf(C) >= 0)
						break;
					SB.Append(C);
					FPosition++;
				}
				if (FPosition < FSourceString.Length)
					FPosition++;
				else
					FPosition = FSourceString.Length + 1;
				string T = Finish(SB.ToString());
				if (T.Length > 0 || ReturnEmptyTokens)
				{
					Token = T;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The rest of the source, not split; false when nothing is left.
		/// </summary>
		public bool GetRest(ref string Rest)
		{
			if (FPosition >= FSourceString.Length)
				return false;
			Rest = Finish(FSourceString.Substring(FPosition));
			FPosition = FSourceString.Length + 1;
			return true;
		}

		/// <summary>
		/// All tokens from the start, in a new list.
		/// </summary>
		public TElStringList GetAll()
		{
			TElStringList Result = new TElStringList();
			Reset();
			string T = null;
			while (GetNext(ref T))
				Result.Add(T);
			return Result;
		}
	}
}
