using System;
using System.Collections.Generic;

namespace SBHTTPSCommon
{
	/// <summary>
	/// The byte ranges of a Range header ("bytes=0-99,200-"). An open end is -1; a suffix range
	/// ("-500") has start -1. A header that can't be parsed gives one range of -2..-2.
	/// </summary>
	public class TElHTTPRanges
	{
		readonly List<long[]> FRanges = new List<long[]>();

		public int RangeCount { get { return FRanges.Count; } }
		public long get_RangeStart(int Index) { return FRanges[Index][0]; }
		public long get_RangeEnd(int Index) { return FRanges[Index][1]; }

		public void Clear() { FRanges.Clear(); }

		public void AddRange(long Start, long End) { FRanges.Add(new long[] { Start, End }); }

		public void Assign(TElHTTPRanges Source)
		{
			FRanges.Clear();
			foreach (long[] R in Source.FRanges)
				FRanges.Add((long[])R.Clone());
		}

		public void Parse(string Value)
		{
			FRanges.Clear();
			string S = Value.Trim();
			if (!S.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
			{
				AddRange(-2, -2);
				return;
			}
			foreach (string Part in S.Substring(6).Split(','))
			{
				string P = Part.Trim();
				int Dash = P.IndexOf('-');
				long Start, End;
				if (Dash < 0 || !ParsePart(P.Substring(0, Dash), out Start) || !ParsePart(P.Substring(Dash + 1), out End) || (Start < 0 && End < 0))
				{
					FRanges.Clear();
					AddRange(-2, -2);
					return;
				}
				AddRange(Start, End);
			}
		}

		static bool ParsePart(string S, out long V)
		{
			V = -1;
			return S.Trim().Length == 0 || long.TryParse(S.Trim(), out V);
		}

		public override string ToString()
		{
			string[] Parts = new string[FRanges.Count];
			for (int i = 0; i < FRanges.Count; i++)
				Parts[i] = (FRanges[i][0] < 0 ? "" : FRanges[i][0].ToString()) + "-" + (FRanges[i][1] < 0 ? "" : FRanges[i][1].ToString());
			return "bytes=" + string.Join(",", Parts);
		}
	}
}
