using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SBUtils;

namespace SBStringList
{
	/// <summary>
	/// A list of strings, each with an optional object, as Pascal's TStringList: kept in order
	/// when Sorted (equal lines kept, in the order added), "name=value" lines read through Names and
	/// Values, and Text joins the lines with CRLF.
	/// </summary>
	public partial class TElStringList : System.Collections.ArrayList
	{
		readonly List<object> FObjects = new List<object>();
		bool FSorted;
		bool FCaseSensitive;
		char FNameValueSeparator = '=';
		char FDelimiter = ',';
		char FQuoteChar = '"';
		int FUpdateCount;
		TNotifyEvent FOnChange;

		public TElStringList() : base()
		{
		}

		string Line(int Index)
		{
			return (string)base[Index];
		}

		/// <summary>
		/// The line at Index (the list's own indexer is typed as the strings it holds).
		/// </summary>
		public new string this[int Index]
		{
			get { return get_Strings(Index); }
			set { set_Strings(Index, value); }
		}

		public string get_Strings(int Index)
		{
			return Line(Index);
		}

		public void set_Strings(int Index, string Value)
		{
			base[Index] = Value ?? "";
			Changed();
		}

		/// <summary>
		/// The lines by index, as Pascal's Strings[] property.
		/// </summary>
		public TElStringListStrings Strings
		{
			get { return new TElStringListStrings(this); }
		}

		public struct TElStringListStrings
		{
			readonly TElStringList FList;

			internal TElStringListStrings(TElStringList List)
			{
				FList = List;
			}

			public string this[int Index]
			{
				get { return FList.get_Strings(Index); }
				set { FList.set_Strings(Index, value); }
			}
		}

		public object get_Objects(int Index)
		{
			return FObjects[Index];
		}

		public void set_Objects(int Index, object Value)
		{
			FObjects[Index] = Value;
		}

		/// <summary>
		/// The name part of line Index, or "" when the line has no separator.
		/// </summary>
		public string get_Names(int Index)
		{
			string S = Line(Index);
			int P = S.IndexOf(FNameValueSeparator);
			return P < 0 ? "" : S.Substring(0, P);
		}

		/// <summary>
		/// The value of the first line whose name is Name, or "".
		/// </summary>
		public string get_Values(string Name)
		{
			int I = IndexOfName(Name);
			return I < 0 ? "" : ValueFromIndex(I);
		}

		/// <summary>
		/// Sets the value of Name: an empty value removes the line, a new name adds one.
		/// </summary>
		public void set_Values(string Name, string Value)
		{
			int I = IndexOfName(Name);
			if (string.IsNullOrEmpty(Value))
			{
				if (I >= 0)
					Delete(I);
			}
			else if (I < 0)
				Add(Name + FNameValueSeparator + Value);
			else
				set_Strings(I, Name + FNameValueSeparator + Value);
		}

		public string Name(int Index)
		{
			return get_Names(Index);
		}

		public string Value(int Index)
		{
			return ValueFromIndex(Index);
		}

		public string ValueFromIndex(int Index)
		{
			string S = Line(Index);
			int P = S.IndexOf(FNameValueSeparator);
			return P < 0 ? "" : S.Substring(P + 1);
		}

		public bool Sorted
		{
			get { return FSorted; }
			set
			{
				if (FSorted == value)
					return;
				FSorted = value;
				if (value)
					Sort();
			}
		}

		public bool CaseSensitive
		{
			get { return FCaseSensitive; }
			set
			{
				FCaseSensitive = value;
				if (FSorted)
					Sort();
			}
		}

		public char NameValueSeparator
		{
			get { return FNameValueSeparator; }
			set { FNameValueSeparator = value; }
		}

		public char Delimiter
		{
			get { return FDelimiter; }
			set { FDelimiter = value; }
		}

		public char QuoteChar
		{
			get { return FQuoteChar; }
			set { FQuoteChar = value; }
		}

		public TNotifyEvent OnChange
		{
			get { return FOnChange; }
			set { FOnChange = value; }
		}

		int CompareStrings(string S1, string S2)
		{
			return FCaseSensitive ? string.CompareOrdinal(S1, S2) : string.Compare(S1, S2, StringComparison.OrdinalIgnoreCase);
		}

		void Changed()
		{
			if (FUpdateCount == 0 && FOnChange != null)
				FOnChange(this);
		}

		public void BeginUpdate()
		{
			FUpdateCount++;
		}

		public void EndUpdate()
		{
			if (FUpdateCount > 0 && --FUpdateCount == 0)
				Changed();
		}

		/// <summary>
		/// Binary search of a sorted list: true when found; Index is the first match, or where S
		/// would go.
		/// </summary>
		public bool Find(string S, ref int Index)
		{
			int L = 0, H = Count - 1;
			bool Result = false;
			while (L <= H)
			{
				int I = (L + H) >> 1;
				int C = CompareStrings(Line(I), S);
				if (C < 0)
					L = I + 1;
				else
				{
					H = I - 1;
					if (C == 0)
						Result = true;
				}
			}
			Index = L;
			return Result;
		}

		public override int Add(object S)
		{
			return AddObject(Convert.ToString(S), null);
		}

		/// <summary>
		/// Appends S or, when Sorted, inserts it in order after any equal lines.
		/// </summary>
		public int AddObject(string S, object AObject)
		{
			S = S ?? "";
			int Index = Count;
			if (FSorted)
			{
				Find(S, ref Index);
				while (Index < Count && CompareStrings(Line(Index), S) == 0)
					Index++;
			}
			base.Insert(Index, S);
			FObjects.Insert(Index, AObject);
			Changed();
			return Index;
		}

		public void AddStrings(TElStringList Strings)
		{
			BeginUpdate();
			try
			{
				for (int i = 0; i < Strings.Count; i++)
					AddObject(Strings.get_Strings(i), Strings.get_Objects(i));
			}
			finally
			{
				EndUpdate();
			}
		}

		public void Assign(TElStringList Source)
		{
			BeginUpdate();
			try
			{
				Clear();
				if (Source != null)
					AddStrings(Source);
			}
			finally
			{
				EndUpdate();
			}
		}

		public override void Insert(int Index, object S)
		{
			InsertObject(Index, Convert.ToString(S), null);
		}

		public void InsertObject(int Index, string S, object AObject)
		{
			if (FSorted)
				throw new ESecureBlackboxError("Operation not allowed on sorted list");
			base.Insert(Index, S ?? "");
			FObjects.Insert(Index, AObject);
			Changed();
		}

		public void Delete(int Index)
		{
			RemoveAt(Index);
		}

		public override void RemoveAt(int Index)
		{
			base.RemoveAt(Index);
			FObjects.RemoveAt(Index);
			Changed();
		}

		public override void Clear()
		{
			if (Count == 0)
				return;
			base.Clear();
			FObjects.Clear();
			Changed();
		}

		/// <summary>
		/// The index of the first line equal to S (case-insensitive unless CaseSensitive), or -1.
		/// </summary>
		public override int IndexOf(object Value)
		{
			string S = Convert.ToString(Value);
			if (FSorted)
			{
				int I = 0;
				return Find(S, ref I) ? I : -1;
			}
			for (int i = 0; i < Count; i++)
				if (CompareStrings(Line(i), S) == 0)
					return i;
			return -1;
		}

		public int IndexOfName(string Name)
		{
			for (int i = 0; i < Count; i++)
			{
				string S = Line(i);
				int P = S.IndexOf(FNameValueSeparator);
				if (P >= 0 && CompareStrings(S.Substring(0, P), Name ?? "") == 0)
					return i;
			}
			return -1;
		}

		public int IndexOfObject(object AObject)
		{
			return FObjects.IndexOf(AObject);
		}

		public void Exchange(int Index1, int Index2)
		{
			object S = base[Index1];
			base[Index1] = base[Index2];
			base[Index2] = S;
			object O = FObjects[Index1];
			FObjects[Index1] = FObjects[Index2];
			FObjects[Index2] = O;
			Changed();
		}

		/// <summary>
		/// Sorts the lines (a stable sort, objects moving with their lines).
		/// </summary>
		public override void Sort()
		{
			int[] Order = new int[Count];
			for (int i = 0; i < Order.Length; i++)
				Order[i] = i;
			List<string> S = new List<string>();
			for (int i = 0; i < Order.Length; i++)
				S.Add(Line(i));
			List<object> O = new List<object>(FObjects);
			Array.Sort(Order, (A, B) => { int C = CompareStrings(S[A], S[B]); return C != 0 ? C : A.CompareTo(B); });
			for (int i = 0; i < Order.Length; i++)
			{
				base[i] = S[Order[i]];
				FObjects[i] = O[Order[i]];
			}
			Changed();
		}

		/// <summary>
		/// The lines, each ended with CRLF; setting splits at CRLF, LF or CR.
		/// </summary>
		public string Text
		{
			get
			{
				StringBuilder SB = new StringBuilder();
				for (int i = 0; i < Count; i++)
					SB.Append(Line(i)).Append("\r\n");
				return SB.ToString();
			}
			set
			{
				BeginUpdate();
				try
				{
					Clear();
					string T = value ?? "";
					int Start = 0;
					while (Start < T.Length)
					{
						int P = Start;
						while (P < T.Length && T[P] != '\r' && T[P] != '\n')
							P++;
						Add(T.Substring(Start, P - Start));
						if (P < T.Length && T[P] == '\r')
							P++;
						if (P < T.Length && T[P] == '\n')
							P++;
						Start = P;
					}
				}
				finally
				{
					EndUpdate();
				}
			}
		}

		/// <summary>
		/// The lines joined by Delimiter, quoting those that hold the delimiter, a quote or a
		/// space; setting parses the same form.
		/// </summary>
		public string DelimitedText
		{
			get
			{
				StringBuilder SB = new StringBuilder();
				for (int i = 0; i < Count; i++)
				{
					string S = Line(i);
					if (i > 0)
						SB.Append(FDelimiter);
					if (S.Length == 0 || S.IndexOf(FDelimiter) >= 0 || S.IndexOf(FQuoteChar) >= 0 || S.IndexOf(' ') >= 0)
						SB.Append(FQuoteChar).Append(S.Replace(FQuoteChar.ToString(), new string(FQuoteChar, 2))).Append(FQuoteChar);
					else
						SB.Append(S);
				}
				return SB.ToString();
			}
			set
			{
				BeginUpdate();
				try
				{
					Clear();
					string T = value ?? "";
					int P = 0;
					while (P < T.Length)
					{
						while (P < T.Length && T[P] == ' ')
							P++;
						StringBuilder SB = new StringBuilder();
						if (P < T.Length && T[P] == FQuoteChar)
						{
							P++;
							while (P < T.Length)
							{
								if (T[P] == FQuoteChar)
								{
									if (P + 1 < T.Length && T[P + 1] == FQuoteChar)
									{
										SB.Append(FQuoteChar);
										P += 2;
										continue;
									}
									P++;
									break;
								}
								SB.Append(T[P++]);
							}
						}
						else
							while (P < T.Length && T[P] != FDelimiter && T[P] != ' ')
								SB.Append(T[P++]);
						Add(SB.ToString());
						while (P < T.Length && T[P] == ' ')
							P++;
						if (P < T.Length && T[P] == FDelimiter)
							P++;
					}
				}
				finally
				{
					EndUpdate();
				}
			}
		}

		public string CommaText
		{
			get
			{
				char D = FDelimiter, Q = FQuoteChar;
				FDelimiter = ',';
				FQuoteChar = '"';
				try { return DelimitedText; }
				finally { FDelimiter = D; FQuoteChar = Q; }
			}
			set
			{
				char D = FDelimiter, Q = FQuoteChar;
				FDelimiter = ',';
				FQuoteChar = '"';
				try { DelimitedText = value; }
				finally { FDelimiter = D; FQuoteChar = Q; }
			}
		}

		public void LoadFromStream(Stream Stream)
		{
			using (StreamReader R = new StreamReader(Stream, Encoding.UTF8, true, 4096, true))
				Text = R.ReadToEnd();
		}

		public void SaveToStream(Stream Stream)
		{
			byte[] B = Encoding.UTF8.GetBytes(Text);
			Stream.Write(B, 0, B.Length);
		}

		public void LoadFromFile(string FileName)
		{
			using (FileStream F = new FileStream(FileName, FileMode.Open, FileAccess.Read))
				LoadFromStream(F);
		}

		public void SaveToFile(string FileName)
		{
			using (FileStream F = new FileStream(FileName, FileMode.Create, FileAccess.Write))
				SaveToStream(F);
		}
	}
}
