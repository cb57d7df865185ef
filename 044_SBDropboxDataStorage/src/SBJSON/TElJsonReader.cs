using System;
using System.Globalization;
using System.Text;

namespace SBJSON
{
	/// <summary>
	/// The recursive-descent parser behind TElJsonEntity.Read.
	/// </summary>
	internal sealed class TElJsonReader
	{
		readonly string FText;
		int FPos;

		internal TElJsonReader(string Text)
		{
			FText = Text;
		}

		internal bool AtEnd
		{
			get { return FPos >= FText.Length; }
		}

		internal EElJsonError Error(string Message)
		{
			return new EElJsonError(Message + " at position " + FPos.ToString(CultureInfo.InvariantCulture));
		}

		internal void SkipSpace()
		{
			while (FPos < FText.Length && (FText[FPos] == ' ' || FText[FPos] == '\t' || FText[FPos] == '\r' || FText[FPos] == '\n' || FText[FPos] == '\uFEFF'))
				FPos++;
		}

		void Expect(char C)
		{
			SkipSpace();
			if (AtEnd || FText[FPos] != C)
				throw Error("'" + C + "' expected");
			FPos++;
		}

		bool TryWord(string W)
		{
			if (string.CompareOrdinal(FText, FPos, W, 0, W.Length) != 0)
				return false;
			FPos += W.Length;
			return true;
		}

		internal TElJsonEntity ReadValue()
		{
			SkipSpace();
			if (AtEnd)
				throw Error("Value expected");
			char C = FText[FPos];
			if (C == '{')
				return ReadObject();
			if (C == '[')
				return ReadArray();
			if (C == '"')
				return new TElJsonValue(ReadString());
			if (TryWord("true"))
				return new TElJsonValue(true);
			if (TryWord("false"))
				return new TElJsonValue(false);
			if (TryWord("null"))
				return new TElJsonValue();
			return TElJsonValue.FromNumberText(ReadNumber());
		}

		TElJsonObject ReadObject()
		{
			TElJsonObject Result = new TElJsonObject();
			Expect('{');
			SkipSpace();
			if (!AtEnd && FText[FPos] == '}')
			{
				FPos++;
				return Result;
			}
			while (true)
			{
				SkipSpace();
				if (AtEnd || FText[FPos] != '"')
					throw Error("Name expected");
				string Name = ReadString();
				Expect(':');
				Result.set_Value(Name, ReadValue());
				SkipSpace();
				if (!AtEnd && FText[FPos] == ',')
				{
					FPos++;
					continue;
				}
				Expect('}');
				return Result;
			}
		}

		TElJsonArray ReadArray()
		{
			TElJsonArray Result = new TElJsonArray();
			Expect('[');
			SkipSpace();
			if (!AtEnd && FText[FPos] == ']')
			{
				FPos++;
				return Result;
			}
			while (true)
			{
				Result.Append(ReadValue());
				SkipSpace();
				if (!AtEnd && FText[FPos] == ',')
				{
					FPos++;
					continue;
				}
				Expect(']');
				return Result;
			}
		}

		string ReadString()
		{
			FPos++;
			StringBuilder SB = new StringBuilder();
			while (true)
			{
				if (AtEnd)
					throw Error("Unterminated string");
				char C = FText[FPos++];
				if (C == '"')
					return SB.ToString();
				if (C != '\\')
				{
					if (C < 0x20)
						throw Error("Control character in string");
					SB.Append(C);
					continue;
				}
				if (AtEnd)
					throw Error("Unterminated escape");
				char E = FText[FPos++];
				switch (E)
				{
					case '"': SB.Append('"'); break;
					case '\\': SB.Append('\\'); break;
					case '/': SB.Append('/'); break;
					case 'b': SB.Append('\b'); break;
					case 'f': SB.Append('\f'); break;
					case 'n': SB.Append('\n'); break;
					case 'r': SB.Append('\r'); break;
					case 't': SB.Append('\t'); break;
					case 'u':
						int Code;
						if (FPos + 4 > FText.Length || !int.TryParse(FText.Substring(FPos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out Code))
							throw Error("Bad \\u escape");
						SB.Append((char)Code);
						FPos += 4;
						break;
					default:
						throw Error("Bad escape");
				}
			}
		}

		string ReadNumber()
		{
			int Start = FPos;
			if (FPos < FText.Length && FText[FPos] == '-')
				FPos++;
			int Digits = FPos;
			while (FPos < FText.Length && char.IsDigit(FText[FPos]))
				FPos++;
			if (FPos == Digits)
				throw Error("Value expected");
			if (FPos < FText.Length && FText[FPos] == '.')
			{
				FPos++;
				while (FPos < FText.Length && char.IsDigit(FText[FPos]))
					FPos++;
			}
			if (FPos < FText.Length && (FText[FPos] == 'e' || FText[FPos] == 'E'))
			{
				FPos++;
				if (FPos < FText.Length && (FText[FPos] == '+' || FText[FPos] == '-'))
					FPos++;
				while (FPos < FText.Length && char.IsDigit(FText[FPos]))
					FPos++;
			}
			return FText.Substring(Start, FPos - Start);
		}
	}
}
