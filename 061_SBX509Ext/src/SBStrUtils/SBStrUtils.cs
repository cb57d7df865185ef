using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using SBUtils;

namespace SBStrUtils
{
	/// <summary>
	/// The SBStrUtils unit: string helpers over System.String with 0-based indexes (a search that
	/// fails gives -1), number parsing in the invariant culture, paths, masks and URLs.
	/// </summary>
	public static partial class __Global
	{
		public const string EmptyString = "";

		#region Comparison and search

		public static bool StringIsEmpty(string S)
		{
			return string.IsNullOrEmpty(S);
		}

		public static bool StringEquals(string S1, string S2)
		{
			return string.Equals(S1 ?? "", S2 ?? "", StringComparison.Ordinal);
		}

		public static bool StringEquals(string S1, string S2, bool IgnoreCase)
		{
			return string.Equals(S1 ?? "", S2 ?? "", IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		/// <summary>
		/// Compares the first MaxLength chars of S1 from Index1 with those of S2 from Index2.
		/// </summary>
		public static bool StringEquals(string S1, int Index1, string S2, int Index2, int MaxLength)
		{
			return string.Compare(S1 ?? "", Index1, S2 ?? "", Index2, MaxLength, StringComparison.Ordinal) == 0;
		}

		public static int CompareText(string S1, string S2)
		{
			return string.Compare(S1 ?? "", S2 ?? "", StringComparison.OrdinalIgnoreCase);
		}

		public static bool StringStartsWith(string S, string Prefix)
		{
			return (S ?? "").StartsWith(Prefix ?? "", StringComparison.Ordinal);
		}

		public static bool StringStartsWith(string S, string Prefix, bool IgnoreCase)
		{
			return (S ?? "").StartsWith(Prefix ?? "", IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		public static bool StringEndsWith(string S, string Suffix)
		{
			return (S ?? "").EndsWith(Suffix ?? "", StringComparison.Ordinal);
		}

		public static bool StringEndsWith(string S, string Suffix, bool IgnoreCase)
		{
			return (S ?? "").EndsWith(Suffix ?? "", IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		public static int StringIndexOf(string S, char C)
		{
			return (S ?? "").IndexOf(C);
		}

		public static int StringIndexOf(string S, string SubS)
		{
			return (S ?? "").IndexOf(SubS ?? "", StringComparison.Ordinal);
		}

		public static int StringIndexOf(string S, char C, int StartIndex)
		{
			return StartIndex >= SBUtils.__Global.Length(S) ? -1 : S.IndexOf(C, StartIndex);
		}

		public static int StringIndexOf(string S, string SubS, int StartIndex)
		{
			return StartIndex > SBUtils.__Global.Length(S) ? -1 : S.IndexOf(SubS ?? "", StartIndex, StringComparison.Ordinal);
		}

		public static int StringLastIndexOf(string S, char C)
		{
			return (S ?? "").LastIndexOf(C);
		}

		/// <summary>
		/// The position of SubS in S from StartIndex, or -1.
		/// </summary>
		public static int SBPos(string SubS, string S, int StartIndex = 0)
		{
			return StringIndexOf(S, SubS, StartIndex);
		}

		public static int SBPos(char C, string S)
		{
			return StringIndexOf(S, C);
		}

		/// <summary>
		/// The position of the bytes SubP in P from StartIndex, or -1.
		/// </summary>
		public static int SBPos(byte[] SubP, byte[] P, int StartIndex = 0)
		{
			if (SubP == null || P == null || SubP.Length == 0)
				return -1;
			for (int i = Math.Max(StartIndex, 0); i + SubP.Length <= P.Length; i++)
			{
				int j = 0;
				while (j < SubP.Length && P[i + j] == SubP[j])
					j++;
				if (j == SubP.Length)
					return i;
			}
			return -1;
		}

		public static int SBPos(byte[] SubP, string S, int StartIndex = 0)
		{
			return SBPos(SubP, SBUtils.__Global.BytesOfString(S), StartIndex);
		}

		#endregion

		#region Pieces of strings

		public static int SBLength(string S)
		{
			return SBUtils.__Global.Length(S);
		}

		/// <summary>
		/// Up to Count chars of S from StartIndex; out-of-range parts are cut, not raised.
		/// </summary>
		public static string StringSubstring(string S, int StartIndex, int Count)
		{
			int L = SBUtils.__Global.Length(S);
			if (StartIndex < 0)
				StartIndex = 0;
			if (StartIndex >= L || Count <= 0)
				return "";
			return S.Substring(StartIndex, Math.Min(Count, L - StartIndex));
		}

		public static string StringSubstring(string S, int StartIndex)
		{
			return StringSubstring(S, StartIndex, SBUtils.__Global.Length(S));
		}

		public static string StringRemove(string S, int StartIndex, int Count)
		{
			int L = SBUtils.__Global.Length(S);
			if (StartIndex < 0 || StartIndex >= L || Count <= 0)
				return S ?? "";
			return S.Remove(StartIndex, Math.Min(Count, L - StartIndex));
		}

		/// <summary>
		/// S without its chars from StartIndex on.
		/// </summary>
		public static string StringRemove(string S, int StartIndex)
		{
			return StringRemove(S, StartIndex, SBUtils.__Global.Length(S));
		}

		public static string StringInsert(string S, int Index, string SubS)
		{
			return (S ?? "").Insert(Math.Min(Math.Max(Index, 0), SBUtils.__Global.Length(S)), SubS ?? "");
		}

		public static string StringInsert(string S, int Index, char C)
		{
			return StringInsert(S, Index, C.ToString());
		}

		public static string StringReplace(string S, string OldS, string NewS)
		{
			return string.IsNullOrEmpty(OldS) ? S ?? "" : (S ?? "").Replace(OldS, NewS ?? "");
		}

		public static string StringTrim(string S)
		{
			return (S ?? "").Trim();
		}

		public static string StringTrimStart(string S)
		{
			return (S ?? "").TrimStart();
		}

		public static string StringTrimEnd(string S)
		{
			return (S ?? "").TrimEnd();
		}

		public static string StringPadLeft(string S, char C, int TotalWidth)
		{
			return (S ?? "").PadLeft(TotalWidth, C);
		}

		public static string StringPadRight(string S, char C, int TotalWidth)
		{
			return (S ?? "").PadRight(TotalWidth, C);
		}

		public static string PrefixString(string S, int Count, char C)
		{
			return Count > 0 ? new string(C, Count) + S : S ?? "";
		}

		public static string IntToStrPadLeft(int Value, int Width, char C)
		{
			return IntToStr(Value).PadLeft(Width, C);
		}

		public static string StringToLower(string S)
		{
			return (S ?? "").ToLower();
		}

		public static string StringToUpper(string S)
		{
			return (S ?? "").ToUpper();
		}

		public static string StringToLowerInvariant(string S)
		{
			return (S ?? "").ToLowerInvariant();
		}

		public static string StringToUpperInvariant(string S)
		{
			return (S ?? "").ToUpperInvariant();
		}

		public static string SBCopy(string S)
		{
			return S ?? "";
		}

		public static string SBCopy(string S, int StartIndex, int Count)
		{
			return StringSubstring(S, StartIndex, Count);
		}

		public static byte[] SBCopy(byte[] A)
		{
			return SBUtils.__Global.CloneArray(A) ?? new byte[0];
		}

		public static byte[] SBCopy(byte[] A, int StartIndex, int Count)
		{
			return SBUtils.__Global.CloneArray(A, StartIndex, Count);
		}

		/// <summary>
		/// Splits S at Separator; with RemoveEmptyEntries the empty pieces are dropped.
		/// </summary>
		public static string[] StringSplit(string S, char Separator, bool RemoveEmptyEntries = false)
		{
			return (S ?? "").Split(new char[] { Separator }, RemoveEmptyEntries ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
		}

		/// <summary>
		/// Splits "name=value" (or with Separator) at the first separator into trimmed parts;
		/// false when S has no separator.
		/// </summary>
		public static bool StringSplitPV(string S, out string Name, out string Value, char Separator = '=')
		{
			int P = StringIndexOf(S, Separator);
			if (P < 0)
			{
				Name = StringTrim(S);
				Value = "";
				return false;
			}
			Name = S.Substring(0, P).Trim();
			Value = S.Substring(P + 1).Trim();
			return true;
		}

		#endregion

		#region Numbers

		public static string IntToStr(long Value)
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		public static string IntToStr(ulong Value)
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		public static int StrToInt(string S)
		{
			int Result;
			if (!TryStrToInt(S, out Result))
				throw new FormatException("'" + S + "' is not a valid integer value");
			return Result;
		}

		public static long StrToInt64(string S)
		{
			return long.Parse(StringTrim(S), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		public static int StrToIntDef(string S, int Default)
		{
			int Result;
			return TryStrToInt(S, out Result) ? Result : Default;
		}

		public static long StrToInt64Def(string S, long Default)
		{
			long Result;
			return TryStrToInt64(S, out Result) ? Result : Default;
		}

		/// <summary>
		/// Pascal's rules: a leading '$' marks hexadecimal digits (the DOM keeps "&amp;#x41;" as "$41").
		/// </summary>
		public static bool TryStrToInt(string S, out int Value)
		{
			S = StringTrim(S);
			if (S.StartsWith("$"))
				return int.TryParse(S.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out Value);
			return int.TryParse(S, NumberStyles.Integer, CultureInfo.InvariantCulture, out Value);
		}

		public static bool TryStrToInt64(string S, out long Value)
		{
			return long.TryParse(StringTrim(S), NumberStyles.Integer, CultureInfo.InvariantCulture, out Value);
		}

		#endregion

		#region Encodings

		public static byte[] StrToUTF8(string S)
		{
			return S == null ? new byte[0] : Encoding.UTF8.GetBytes(S);
		}

		public static string UTF8ToStr(byte[] A)
		{
			return A == null ? "" : Encoding.UTF8.GetString(A);
		}

		/// <summary>
		/// Text in the system's default code page, and back.
		/// </summary>
		public static byte[] StrToDefEncoding(string S)
		{
			return Encoding.Default.GetBytes(S ?? "");
		}

		public static string DefEncodingToStr(byte[] A)
		{
			return A == null ? "" : Encoding.Default.GetString(A);
		}

		/// <summary>
		/// The AnsiString (bytes) of A from StartIndex to EndIndex, both included.
		/// </summary>
		public static byte[] StringOfEx(byte[] A, int StartIndex, long EndIndex)
		{
			return SBUtils.__Global.CloneArray(A, StartIndex, (int)(EndIndex - StartIndex + 1));
		}

		/// <summary>
		/// UTF-16LE text of the bytes of A from StartIndex to EndIndex, both included.
		/// </summary>
		public static string WideStringOfEx(byte[] A, int StartIndex, long EndIndex)
		{
			byte[] B = StringOfEx(A, StartIndex, EndIndex);
			return Encoding.Unicode.GetString(B, 0, B.Length & ~1);
		}

		#endregion

		#region OIDs

		/// <summary>
		/// The dotted form of an OID given in its DER content bytes.
		/// </summary>
		public static string OIDToStr(byte[] OID)
		{
			if (OID == null || OID.Length == 0)
				return "";
			StringBuilder SB = new StringBuilder();
			ulong V = 0;
			bool First = true;
			foreach (byte B in OID)
			{
				V = (V << 7) | (ulong)(B & 0x7F);
				if ((B & 0x80) != 0)
					continue;
				if (First)
				{
					ulong X = V < 40 ? 0UL : (V < 80 ? 1UL : 2UL);
					SB.Append(X).Append('.').Append(V - X * 40);
					First = false;
				}
				else
					SB.Append('.').Append(V);
				V = 0;
			}
			return SB.ToString();
		}

		/// <summary>
		/// The DER content bytes of a dotted OID; an empty array when S isn't one.
		/// </summary>
		public static byte[] StrToOID(string S)
		{
			string[] Parts = StringSplit(StringTrim(S), '.');
			if (Parts.Length < 2)
				return new byte[0];
			List<byte> Result = new List<byte>();
			ulong[] Arcs = new ulong[Parts.Length];
			for (int i = 0; i < Parts.Length; i++)
				if (!ulong.TryParse(Parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out Arcs[i]))
					return new byte[0];
			for (int i = 1; i < Arcs.Length; i++)
			{
				ulong V = i == 1 ? Arcs[0] * 40 + Arcs[1] : Arcs[i];
				List<byte> Chunk = new List<byte>();
				do
				{
					Chunk.Insert(0, (byte)((V & 0x7F) | (Chunk.Count > 0 ? 0x80UL : 0UL)));
					V >>= 7;
				}
				while (V > 0);
				Result.AddRange(Chunk);
			}
			return Result.ToArray();
		}

		#endregion

		#region Paths and masks

		/// <summary>
		/// Joins two path parts with one '/' (or the separator the first one uses).
		/// </summary>
		public static string PathConcatenate(string Path1, string Path2)
		{
			Path1 = Path1 ?? "";
			Path2 = Path2 ?? "";
			if (Path1.Length == 0)
				return Path2;
			if (Path2.Length == 0)
				return Path1;
			char Sep = Path1.IndexOf('\\') >= 0 && Path1.IndexOf('/') < 0 ? '\\' : '/';
			return Path1.TrimEnd('/', '\\') + Sep + Path2.TrimStart('/', '\\');
		}

		public static string PathTrim(string Path)
		{
			string P = Path ?? "";
			return P.Length > 1 ? P.TrimEnd('/', '\\') : P;
		}

		public static string PathNormalizeSlashes(string Path)
		{
			return (Path ?? "").Replace('\\', '/');
		}

		public static bool PathIsDirectory(string Path)
		{
			return StringEndsWith(Path, "/") || StringEndsWith(Path, "\\");
		}

		public static string PathLastComponent(string Path)
		{
			string P = PathTrim(Path);
			int I = P.LastIndexOfAny(new char[] { '/', '\\' });
			return I < 0 ? P : P.Substring(I + 1);
		}

		public static string PathCutLastComponent(string Path)
		{
			string P = PathTrim(Path);
			int I = P.LastIndexOfAny(new char[] { '/', '\\' });
			return I < 0 ? "" : P.Substring(0, I + 1);
		}

		public static string SBExtractFilePath(string FileName)
		{
			return PathCutLastComponent(FileName ?? "");
		}

		public static string SBExtractFileName(string FileName)
		{
			string P = FileName ?? "";
			int I = P.LastIndexOfAny(new char[] { '/', '\\', ':' });
			return P.Substring(I + 1);
		}

		public static string SBExtractFileExt(string FileName)
		{
			string N = SBExtractFileName(FileName);
			int I = N.LastIndexOf('.');
			return I < 0 ? "" : N.Substring(I);
		}

		public static bool IsFileMask(string Path)
		{
			return (Path ?? "").IndexOfAny(new char[] { '*', '?' }) >= 0;
		}

		/// <summary>
		/// The folder part of a path whose last part is a mask.
		/// </summary>
		public static string ExtractPathFromMask(string Mask)
		{
			return IsFileMask(PathLastComponent(Mask)) ? PathCutLastComponent(Mask) : Mask ?? "";
		}

		/// <summary>
		/// True when Name fits Mask ('*' any run, '?' one char; "regex:" masks are regular
		/// expressions).
		/// </summary>
		public static bool FilenameMatchesMask(string Name, string Mask, bool CaseSensitive)
		{
			RegexOptions Opt = CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
			if (StringStartsWith(Mask, "regex:", true))
				return Regex.IsMatch(Name ?? "", Mask.Substring(6), Opt);
			string Pattern = "^" + Regex.Escape(Mask ?? "").Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return Regex.IsMatch(Name ?? "", Pattern, Opt | RegexOptions.Singleline);
		}

		/// <summary>
		/// True when every part of Path fits the part of Mask at the same depth.
		/// </summary>
		public static bool PathMatchesMask(string Path, string Mask, bool CaseSensitive = false)
		{
			string[] P = StringSplit(PathNormalizeSlashes(Path), '/', true);
			string[] M = StringSplit(PathNormalizeSlashes(Mask), '/', true);
			if (P.Length != M.Length)
				return false;
			for (int i = 0; i < P.Length; i++)
				if (!FilenameMatchesMask(P[i], M[i], CaseSensitive))
					return false;
			return true;
		}

		/// <summary>
		/// Makes an SFTP path absolute with '/' separators, resolving "." and "..".
		/// </summary>
		public static string SftpNormalizePath(string Path)
		{
			List<string> Parts = new List<string>();
			foreach (string S in StringSplit(PathNormalizeSlashes(Path), '/', true))
			{
				if (S == ".")
					continue;
				if (S == "..")
				{
					if (Parts.Count > 0)
						Parts.RemoveAt(Parts.Count - 1);
				}
				else
					Parts.Add(S);
			}
			return "/" + string.Join("/", Parts.ToArray());
		}

		public static string ZipPathTrim(string Path)
		{
			return (Path ?? "").Trim('/', '\\');
		}

		/// <summary>An archive path in the form ZIP names use: forward slashes.</summary>
		public static string ZipPathReverseSlashes(string Path)
		{
			return (Path ?? "").Replace('\\', '/');
		}

		/// <summary>
		/// The first folder of an archive path: "a/b/c" gives "a"; a single name, with or without
		/// a trailing slash ("c", "c/"), gives "" (the archive entries add it as itself).
		/// </summary>
		public static string ZipPathFirstComponent(string Path)
		{
			string P = (Path ?? "").TrimStart('/', '\\');
			int I = P.IndexOfAny(new char[] { '/', '\\' });
			return I < 0 || I == P.Length - 1 ? "" : P.Substring(0, I);
		}

		#endregion

		#region URLs

		/// <summary>
		/// Splits scheme://user:password@host:port/path?parameters#anchor. A missing scheme is
		/// DefaultProtocol; a missing port is the scheme's default (0 when unknown). With
		/// SingleNameField the user info stays whole in Username.
		/// </summary>
		public static void ParseURL(string URL, bool SingleNameField, ref string Protocol, ref string Username, ref string Password, ref string Host, ref ushort Port, ref string Path, ref string Anchor, ref string Parameters, string DefaultProtocol = "")
		{
			string S = URL ?? "";
			Protocol = DefaultProtocol ?? "";
			Username = "";
			Password = "";
			Host = "";
			Port = 0;
			Path = "";
			Anchor = "";
			Parameters = "";
			int P = S.IndexOf("://", StringComparison.Ordinal);
			if (P >= 0)
			{
				Protocol = S.Substring(0, P);
				S = S.Substring(P + 3);
			}
			int H = S.IndexOf('#');
			if (H >= 0)
			{
				Anchor = S.Substring(H + 1);
				S = S.Substring(0, H);
			}
			int Q = S.IndexOf('?');
			if (Q >= 0)
			{
				Parameters = S.Substring(Q + 1);
				S = S.Substring(0, Q);
			}
			int Slash = S.IndexOf('/');
			string Authority = Slash < 0 ? S : S.Substring(0, Slash);
			Path = Slash < 0 ? "/" : S.Substring(Slash);
			int At = Authority.LastIndexOf('@');
			if (At >= 0)
			{
				string UserInfo = Authority.Substring(0, At);
				Authority = Authority.Substring(At + 1);
				int C = UserInfo.IndexOf(':');
				if (SingleNameField || C < 0)
					Username = UserInfo;
				else
				{
					Username = UserInfo.Substring(0, C);
					Password = UserInfo.Substring(C + 1);
				}
			}
			int Colon = Authority.LastIndexOf(':');
			if (Colon >= 0 && Authority.IndexOf(']', Colon) < 0)
			{
				ushort.TryParse(Authority.Substring(Colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out Port);
				Authority = Authority.Substring(0, Colon);
			}
			else
				Port = DefaultPort(Protocol);
			Host = Authority;
		}

		static ushort DefaultPort(string Protocol)
		{
			switch (StringToLowerInvariant(Protocol))
			{
				case "http": case "ws": return 80;
				case "https": case "wss": return 443;
				case "ftp": return 21;
				case "ftps": return 990;
				case "sftp": case "ssh": return 22;
				case "ldap": return 389;
				case "ldaps": return 636;
				default: return 0;
			}
		}

		/// <summary>
		/// Joins the parts ParseURL splits; the port is left out when it is the scheme's default.
		/// </summary>
		public static string ComposeURL(string Protocol, string Username, string Password, string Host, ushort Port, string Path, string Anchor, string Parameters)
		{
			StringBuilder SB = new StringBuilder();
			if (!StringIsEmpty(Protocol))
				SB.Append(Protocol).Append("://");
			if (!StringIsEmpty(Username))
			{
				SB.Append(Username);
				if (!StringIsEmpty(Password))
					SB.Append(':').Append(Password);
				SB.Append('@');
			}
			SB.Append(Host);
			if (Port != 0 && Port != DefaultPort(Protocol))
				SB.Append(':').Append(Port);
			if (!StringIsEmpty(Path) && !Path.StartsWith("/"))
				SB.Append('/');
			SB.Append(Path);
			if (!StringIsEmpty(Parameters))
				SB.Append('?').Append(Parameters);
			if (!StringIsEmpty(Anchor))
				SB.Append('#').Append(Anchor);
			return SB.ToString();
		}

		#endregion

		#region Dates

		public static void DecodeDateTime(DateTime D, ref int Year, ref int Month, ref int Day, ref int Hour, ref int Minute, ref int Second, ref int Millisecond)
		{
			Year = D.Year;
			Month = D.Month;
			Day = D.Day;
			Hour = D.Hour;
			Minute = D.Minute;
			Second = D.Second;
			Millisecond = D.Millisecond;
		}

		#endregion
	}
}
