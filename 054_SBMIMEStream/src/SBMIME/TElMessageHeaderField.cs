using System;

namespace SBMIME
{
	/// <summary>
	/// A header field: its name and its unfolded value, with the parameters of structured values
	/// ("type/subtype; name=value; ...").
	/// </summary>
	public class TElMessageHeaderField : SBUtils.TSBDisposableBase
	{
		protected internal string FName;
		protected internal string FValue;

		public TElMessageHeaderField(string Name, string Value)
		{
			FName = Name;
			FValue = Value ?? "";
		}

		/// <summary>
		/// The value before its first parameter, lower case ("multipart/signed").
		/// </summary>
		public string MainValue
		{
			get
			{
				int i = FValue.IndexOf(';');
				return (i < 0 ? FValue : FValue.Substring(0, i)).Trim().ToLowerInvariant();
			}
		}

		/// <summary>
		/// The value of parameter Param (case-insensitive, quotes removed), or "".
		/// </summary>
		public string GetParam(string Param)
		{
			int i = FValue.IndexOf(';');
			while (i >= 0 && i < FValue.Length)
			{
				int Eq = FValue.IndexOf('=', i);
				if (Eq < 0)
					break;
				string Name = FValue.Substring(i + 1, Eq - i - 1).Trim();
				string Val;
				int Next;
				int j = Eq + 1;
				while (j < FValue.Length && char.IsWhiteSpace(FValue[j]))
					j++;
				if (j < FValue.Length && FValue[j] == '"')
				{
					int Close = FValue.IndexOf('"', j + 1);
					if (Close < 0)
						Close = FValue.Length;
					Val = FValue.Substring(j + 1, Close - j - 1);
					Next = FValue.IndexOf(';', Math.Min(Close, FValue.Length));
				}
				else
				{
					Next = FValue.IndexOf(';', j);
					Val = (Next < 0 ? FValue.Substring(j) : FValue.Substring(j, Next - j)).Trim();
				}
				if (string.Equals(Name, Param, StringComparison.OrdinalIgnoreCase))
					return Val;
				i = Next;
			}
			return "";
		}

		public string Name
		{
			get { return FName; }
			set { FName = value; }
		}

		public string Value
		{
			get { return FValue; }
			set { FValue = value ?? ""; }
		}
	}
}
