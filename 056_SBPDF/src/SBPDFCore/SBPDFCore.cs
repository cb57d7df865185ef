using System;
using System.IO;
using System.Text;
using System.Globalization;

using SBUtils;

namespace SBPDFCore
{
	/// <summary>
	/// Unit functions of SBPDFCore: byte buffers, character classes of the PDF syntax, and the
	/// helpers that read and add typed entries of dictionaries and arrays.
	/// </summary>
	public partial class __Global
	{
		/// <summary>
		/// Bit 0: white-space character; bit 1: delimiter (PDF syntax, 7.2.2).
		/// </summary>
		public static readonly byte[] PDFCharProps = MakeCharProps();

		static byte[] MakeCharProps()
		{
			byte[] Result = new byte[256];
			foreach (byte c in new byte[] { 0, 9, 10, 12, 13, 32 })
				Result[c] = 1;
			foreach (char c in "()<>[]{}/%")
				Result[c] = 2;
			return Result;
		}

		public const string HexChars = "0123456789ABCDEF";

		public static bool cndSps(byte c) { return (PDFCharProps[c] & 1) != 0; }

		public static bool cndNsps(byte c) { return (PDFCharProps[c] & 3) == 0; }

		public static bool cndSpsDelims(byte c) { return (PDFCharProps[c] & 3) != 0; }

		public static bool cndNeol(byte c) { return c != 10 && c != 13; }

		public static bool cndNaBr(byte c) { return c != 0x3E; }

		public static bool fltHex(byte c) { return ishex(c); }

		public static bool isdigit(byte c) { return c >= 0x30 && c <= 0x39; }

		public static bool isoct(byte c) { return c >= 0x30 && c <= 0x37; }

		public static bool ishex(byte c) { return isdigit(c) || (c >= 0x41 && c <= 0x46) || (c >= 0x61 && c <= 0x66); }

		/// <summary>
		/// Three octal digits of c, as written after a backslash in a literal string.
		/// </summary>
		public static byte[] tooct(byte c)
		{
			return Str2Arr(Convert.ToString(c, 8).PadLeft(3, '0'));
		}

		/// <summary>
		/// Appends to a growing buffer; Ptr counts the bytes used and the buffer doubles as needed.
		/// </summary>
		public static void AddB(ref byte[] Buf, ref int Ptr, byte B)
		{
			if (Buf == null || Ptr >= Buf.Length)
				Array.Resize(ref Buf, Math.Max(16, Ptr * 2 + 1));
			Buf[Ptr++] = B;
		}

		public static void AddB(ref byte[] Buf, ref int Ptr, byte[] Data)
		{
			int n = Data != null ? Data.Length : 0;
			if (n == 0)
				return;
			if (Buf == null || Ptr + n > Buf.Length)
				Array.Resize(ref Buf, Math.Max(16, (Ptr + n) * 2));
			Buffer.BlockCopy(Data, 0, Buf, Ptr, n);
			Ptr += n;
		}

		/// <summary>
		/// Cuts Buf to the Len bytes used and returns a copy of them, so that releasing the buffer
		/// leaves the result intact.
		/// </summary>
		public static byte[] NormB(ref byte[] Buf, int Len)
		{
			SBUtils.__Global.SetLength(ref Buf, Len);
			return SBUtils.__Global.CloneArray(Buf);
		}

		public static byte[] Str2Arr(string S) { return SBUtils.__Global.BytesOfString(S); }

		public static string Arr2Str(byte[] A) { return SBUtils.__Global.StringOfBytes(A); }

		public static bool ArrCmp(byte[] A, byte[] B)
		{
			int la = A != null ? A.Length : 0;
			int lb = B != null ? B.Length : 0;
			return la == lb && (la == 0 || SBUtils.__Global.CompareMem(A, 0, B, 0, la));
		}

		public static void ArrCpy(byte[] Src, int SrcIndex, byte[] Dest, int DestIndex, int Count)
		{
			if (Count > 0)
				Buffer.BlockCopy(Src, SrcIndex, Dest, DestIndex, Count);
		}

		/// <summary>
		/// Reads until Buf is full or the stream ends; returns the count read.
		/// </summary>
		public static long ReadArr(Stream S, byte[] Buf)
		{
			int Done = 0, n;
			int Len = Buf != null ? Buf.Length : 0;
			while (Done < Len && (n = S.Read(Buf, Done, Len - Done)) > 0)
				Done += n;
			return Done;
		}

		public static void WriteArr(Stream S, byte[] Buf)
		{
			if (Buf != null && Buf.Length > 0)
				S.Write(Buf, 0, Buf.Length);
		}

		/// <summary>
		/// Escapes a name's characters outside the regular set as #xx (7.3.5).
		/// </summary>
		public static string FormatName(string Name)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte c in SBUtils.__Global.BytesOfString(Name))
			{
				if (c < 0x21 || c > 0x7E || c == 0x23 || (PDFCharProps[c] & 3) != 0)
					sb.Append('#').Append(c.ToString("X2"));
				else
					sb.Append((char)c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// From Pos onwards finds the next end-of-line byte and returns its index; Pos moves past
		/// the end-of-line (CR LF counts once). Without one, the last index is returned.
		/// </summary>
		public static long FindCr(ref byte[] Data, ref long Pos)
		{
			long Len = Data != null ? Data.Length : 0;
			long i = Pos;
			while (i < Len && cndNeol(Data[i]))
				i++;
			if (i >= Len)
			{
				Pos = Len;
				return Len - 1;
			}
			Pos = i + 1;
			if (Data[i] == 13 && Pos < Len && Data[Pos] == 10)
				Pos++;
			return i;
		}

		/// <summary>
		/// From Pos backwards finds an end-of-line byte and returns its index; Pos moves before the
		/// whole run of end-of-line bytes. Returns -1 at the start of the data.
		/// </summary>
		public static long FindCrBack(ref byte[] Data, ref long Pos)
		{
			long i = Pos;
			while (i >= 0 && cndNeol(Data[i]))
				i--;
			if (i < 0)
			{
				Pos = -1;
				return -1;
			}
			long Result = i;
			while (i >= 0 && !cndNeol(Data[i]))
				i--;
			Pos = i;
			return Result;
		}

		/// <summary>
		/// Moves Pos forward until Cnd holds for the byte there (or the data ends).
		/// </summary>
		internal static void SkipUntil(byte[] Data, ref long Pos, fcnd Cnd)
		{
			while (Pos < Data.Length && !Cnd(Data[Pos]))
				Pos++;
		}

		/// <summary>
		/// Moves Pos forward while Cnd holds for the byte there.
		/// </summary>
		internal static void SkipWhile(byte[] Data, ref long Pos, fcnd Cnd)
		{
			while (Pos < Data.Length && Cnd(Data[Pos]))
				Pos++;
		}

		/// <summary>
		/// Pads S with leading zeroes to Len characters, or keeps its last Len characters.
		/// </summary>
		public static string AddZeroesOrCut(string S, int Len)
		{
			return S.Length >= Len ? S.Substring(S.Length - Len) : S.PadLeft(Len, '0');
		}

		/// <summary>
		/// Rounds half away from zero.
		/// </summary>
		public static long CorrectRound(double Value)
		{
			return (long)Math.Round(Value, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Follows a reference to the object it points at; other objects are returned as they are.
		/// </summary>
		static TElPDFObject Deref(TElPDFObject Obj)
		{
			if (Obj is TElPDFRef && (Obj as TElPDFRef).Obj != null)
				return (Obj as TElPDFRef).Obj.Obj;
			return Obj;
		}

		/// <summary>
		/// The entry Name of Dict resolved through references, checked to be of type T. A missing or
		/// mistyped entry raises when RaiseOnError is set, else gives null.
		/// </summary>
		static T GetTypedEntry<T>(TElPDFDictionary Dict, string Name, bool RaiseOnError) where T : TElPDFObject
		{
			TElPDFObject Obj = Dict != null ? Deref(Dict.GetItemByName(Name)) : null;
			if (Obj is T)
				return (T)Obj;
			if (RaiseOnError)
				throw new EElPDFError(720899, "Invalid or missing dictionary entry: {0}", Name);
			return null;
		}

		public static string GetNameObjectFromDictionary(TElPDFDictionary Dict, string Name, string Default, bool RaiseOnError)
		{
			TElPDFName Obj = GetTypedEntry<TElPDFName>(Dict, Name, RaiseOnError);
			return Obj != null ? Obj.Name : Default;
		}

		public static int GetIntObjectFromDictionary(TElPDFDictionary Dict, string Name, int Default, bool RaiseOnError)
		{
			TElPDFReal Obj = GetTypedEntry<TElPDFReal>(Dict, Name, RaiseOnError);
			return Obj != null ? (int)Obj.IntValue : Default;
		}

		public static double GetRealObjectFromDictionary(TElPDFDictionary Dict, string Name, double Default, bool RaiseOnError)
		{
			TElPDFReal Obj = GetTypedEntry<TElPDFReal>(Dict, Name, RaiseOnError);
			return Obj != null ? Obj.RealValue : Default;
		}

		public static bool GetBooleanObjectFromDictionary(TElPDFDictionary Dict, string Name, bool Default, bool RaiseOnError)
		{
			TElPDFBoolean Obj = GetTypedEntry<TElPDFBoolean>(Dict, Name, RaiseOnError);
			return Obj != null ? Obj.Bool : Default;
		}

		/// <summary>
		/// The decoded bytes of a string entry, or null when it is missing.
		/// </summary>
		public static byte[] GetStringObjectFromDictionary(TElPDFDictionary Dict, string Name, bool RaiseOnError)
		{
			TElPDFString Obj = GetTypedEntry<TElPDFString>(Dict, Name, RaiseOnError);
			return Obj != null ? SBUtils.__Global.BytesOfString(Obj.Str) : null;
		}

		public static TElPDFArray GetArrayObjectFromDictionary(TElPDFDictionary Dict, string Name, bool RaiseOnError)
		{
			TElPDFArray Obj = Dict != null ? Deref(Dict.GetItemByName(Name)) as TElPDFArray : null;
			// a dictionary is an array too, so it is refused here
			if (Obj is TElPDFDictionary)
				Obj = null;
			if (Obj == null && RaiseOnError)
				throw new EElPDFError(720899, "Invalid or missing dictionary entry: {0}", Name);
			return Obj;
		}

		public static TElPDFDictionary GetDictionaryObjectFromDictionary(TElPDFDictionary Dict, string Name, bool RaiseOnError)
		{
			return GetTypedEntry<TElPDFDictionary>(Dict, Name, RaiseOnError);
		}

		static void SetEntry(TElPDFDictionary Dict, string Name, TElPDFObject Value)
		{
			Dict.SetItemByName(Name, Value);
			Dict.Render = true;
		}

		public static void AddNameObjectToDictionary(TElPDFDictionary Dict, string Name, string Value, bool Overwrite = true)
		{
			if (!Overwrite && Dict.GetItemByName(Name) != null)
				return;
			TElPDFName Obj = new TElPDFName(Dict.FFile);
			Obj.Name = Value;
			SetEntry(Dict, Name, Obj);
		}

		public static void AddIntObjectToDictionary(TElPDFDictionary Dict, string Name, int Value, bool Overwrite = true)
		{
			if (!Overwrite && Dict.GetItemByName(Name) != null)
				return;
			TElPDFReal Obj = new TElPDFReal(Dict.FFile);
			Obj.IntValue = Value;
			SetEntry(Dict, Name, Obj);
		}

		public static void AddRealObjectToDictionary(TElPDFDictionary Dict, string Name, double Value)
		{
			TElPDFReal Obj = new TElPDFReal(Dict.FFile);
			Obj.RealValue = Value;
			SetEntry(Dict, Name, Obj);
		}

		public static void AddBooleanObjectToDictionary(TElPDFDictionary Dict, string Name, bool Value)
		{
			TElPDFBoolean Obj = new TElPDFBoolean(Dict.FFile);
			Obj.Bool = Value;
			SetEntry(Dict, Name, Obj);
		}

		public static TElPDFString AddStringObjectToDictionary(TElPDFDictionary Dict, string Name, byte[] Value, TPDFStringEncoding Encoding)
		{
			TElPDFString Obj = CreateString(Dict.FFile, Value, Encoding);
			SetEntry(Dict, Name, Obj);
			return Obj;
		}

		public static TElPDFArray AddRectangleObjectToDictionary(TElPDFDictionary Dict, string Name, int X1, int Y1, int X2, int Y2)
		{
			TElPDFArray Arr = new TElPDFArray(Dict.FFile);
			AddIntObjectToArray(Arr, X1);
			AddIntObjectToArray(Arr, Y1);
			AddIntObjectToArray(Arr, X2);
			AddIntObjectToArray(Arr, Y2);
			Arr.Render = true;
			SetEntry(Dict, Name, Arr);
			return Arr;
		}

		/// <summary>
		/// Sets Name to the reference Ref; an existing entry stays unless Overwrite is set.
		/// </summary>
		public static void AddReferenceToDictionary(TElPDFDictionary Dict, string Name, TElPDFRef Ref, bool Overwrite = true)
		{
			if (Overwrite || Dict.GetItemByName(Name) == null)
				SetEntry(Dict, Name, Ref);
		}

		static TElPDFString CreateString(TElPDFFile Owner, byte[] Value, TPDFStringEncoding Encoding)
		{
			TElPDFString Obj = new TElPDFString(Owner);
			Obj.Encoding = Encoding;
			Obj.Str = SBUtils.__Global.StringOfBytes(Value);
			return Obj;
		}

		static void AddToArray(TElPDFArray Arr, TElPDFObject Obj)
		{
			Arr.Add(Obj);
			Arr.Render = true;
		}

		public static void AddIntObjectToArray(TElPDFArray Arr, int Value)
		{
			TElPDFReal Obj = new TElPDFReal(Arr.FFile);
			Obj.IntValue = Value;
			Obj.After = SBUtils.__Global.EmptyArray();
			AddToArray(Arr, Obj);
		}

		public static void AddRealObjectToArray(TElPDFArray Arr, double Value)
		{
			TElPDFReal Obj = new TElPDFReal(Arr.FFile);
			Obj.RealValue = Value;
			Obj.After = SBUtils.__Global.EmptyArray();
			AddToArray(Arr, Obj);
		}

		public static void AddNameObjectToArray(TElPDFArray Arr, string Value)
		{
			TElPDFName Obj = new TElPDFName(Arr.FFile);
			Obj.Name = Value;
			Obj.After = SBUtils.__Global.EmptyArray();
			AddToArray(Arr, Obj);
		}

		public static void AddStringObjectToArray(TElPDFArray Arr, byte[] Value, TPDFStringEncoding Encoding)
		{
			TElPDFString Obj = CreateString(Arr.FFile, Value, Encoding);
			Obj.After = SBUtils.__Global.EmptyArray();
			AddToArray(Arr, Obj);
		}

		/// <summary>
		/// A new, empty stream object with its own dictionary.
		/// </summary>
		public static TElPDFStream CreateStream(TElPDFFile Owner)
		{
			TElPDFStream Result = new TElPDFStream(Owner);
			Result.Dict = new TElPDFDictionary(Owner);
			Result.Dict.After = SBUtils.__Global.EmptyArray();
			Result.CR2 = Owner.pdf_eol();
			Result.Stream = SBUtils.__Global.EmptyArray();
			return Result;
		}

		/// <summary>
		/// Deflates a stream's data (FlateDecode, zlib format). A stream that already has a filter
		/// is left as it is unless Force is set.
		/// </summary>
		public static void CompressStream(TElPDFStream Stream, bool Force)
		{
			if (Stream.Dict.GetItemByName("Filter") != null && !Force)
				return;
			byte[] Plain = Stream.Stream;
			MemoryStream ms = new MemoryStream();
			ms.WriteByte(0x78);
			ms.WriteByte(0x9C);
			using (System.IO.Compression.DeflateStream ds = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionLevel.Optimal, true))
				ds.Write(Plain, 0, Plain.Length);
			uint a = 1, b = 0;
			foreach (byte c in Plain)
			{
				a = (a + c) % 65521;
				b = (b + a) % 65521;
			}
			uint Adler = (b << 16) | a;
			ms.Write(new byte[] { (byte)(Adler >> 24), (byte)(Adler >> 16), (byte)(Adler >> 8), (byte)Adler }, 0, 4);
			Stream.Dict.RemoveItemByName("DecodeParms");
			AddNameObjectToDictionary(Stream.Dict, "Filter", "FlateDecode");
			Stream.Stream = ms.ToArray();
			Stream.FDecompressed = null;
		}

		/// <summary>
		/// PDFDocEncoding's characters for the codes that differ from Latin-1 (18..1F and 80..A0).
		/// </summary>
		static readonly string PDFDocHigh = "\u2022\u2020\u2021\u2026\u2014\u2013\u0192\u2044\u2039\u203A\u2212\u2030\u201E\u201C\u201D\u2018\u2019\u201A\u2122\uFB01\uFB02\u0141\u0152\u0160\u0178\u017D\u0131\u0142\u0153\u0161\u017E\uFFFD\u20AC";

		static readonly string PDFDocLow = "\u02D8\u02C7\u02C6\u02D9\u02DD\u02DB\u02DA\u02DC";

		/// <summary>
		/// A text string's bytes to text: UTF-16BE after FE FF, UTF-8 after EF BB BF, otherwise
		/// PDFDocEncoding (7.9.2.2).
		/// </summary>
		public static string DecodeTextString(byte[] Data)
		{
			int n = Data != null ? Data.Length : 0;
			if (n >= 2 && Data[0] == 0xFE && Data[1] == 0xFF)
				return Encoding.BigEndianUnicode.GetString(Data, 2, n - 2);
			if (n >= 3 && Data[0] == 0xEF && Data[1] == 0xBB && Data[2] == 0xBF)
				return Encoding.UTF8.GetString(Data, 3, n - 3);
			StringBuilder sb = new StringBuilder(n);
			for (int i = 0; i < n; i++)
			{
				byte c = Data[i];
				if (c >= 0x18 && c <= 0x1F)
					sb.Append(PDFDocLow[c - 0x18]);
				else if (c >= 0x80 && c <= 0xA0)
					sb.Append(PDFDocHigh[c - 0x80]);
				else
					sb.Append((char)c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Text to a text string: plain bytes where every character is printable ASCII, else
		/// UTF-16BE with its byte order mark.
		/// </summary>
		public static byte[] EncodeTextString(string S)
		{
			if (S == null)
				return SBUtils.__Global.EmptyArray();
			foreach (char c in S)
				if (c < 0x20 || c > 0x7E)
					return SBUtils.__Global.SBConcatArrays(new byte[] { 0xFE, 0xFF }, Encoding.BigEndianUnicode.GetBytes(S));
			return Encoding.ASCII.GetBytes(S);
		}

		/// <summary>
		/// A date string "D:YYYYMMDDHHmmSSOHH'mm'" (7.9.4) as UTC; missing parts take their
		/// defaults. An unreadable string gives DateTime.MinValue.
		/// </summary>
		public static DateTime DecodePDFDate(string S)
		{
			if (S == null)
				return DateTime.MinValue;
			S = S.Trim();
			if (S.StartsWith("D:"))
				S = S.Substring(2);
			int[] Parts = { 0, 1, 1, 0, 0, 0 };
			int[] Widths = { 4, 2, 2, 2, 2, 2 };
			int p = 0;
			for (int i = 0; i < 6 && p + Widths[i] <= S.Length && char.IsDigit(S[p]); i++, p += Widths[i - 1])
				if (!int.TryParse(S.Substring(p, Widths[i]), NumberStyles.None, CultureInfo.InvariantCulture, out Parts[i]))
					return DateTime.MinValue;
			if (p < 4)
				return DateTime.MinValue;
			DateTime Result;
			try
			{
				Result = new DateTime(Parts[0], Parts[1], Parts[2], Parts[3], Parts[4], Parts[5], DateTimeKind.Utc);
			}
			catch (ArgumentOutOfRangeException)
			{
				return DateTime.MinValue;
			}
			if (p < S.Length && (S[p] == '+' || S[p] == '-'))
			{
				string Tz = S.Substring(p + 1).Replace("'", "");
				int h = 0, m = 0;
				if (Tz.Length >= 2)
					int.TryParse(Tz.Substring(0, 2), out h);
				if (Tz.Length >= 4)
					int.TryParse(Tz.Substring(2, 2), out m);
				TimeSpan Offset = new TimeSpan(h, m, 0);
				Result = S[p] == '+' ? Result - Offset : Result + Offset;
			}
			return Result;
		}

		/// <summary>
		/// A UTC time as a PDF date string: "D:YYYYMMDDHHmmSSZ", or in local time with its offset
		/// ("+HH'mm'") when LocalTime is set.
		/// </summary>
		public static string EncodePDFDate(DateTime Time, bool LocalTime)
		{
			if (!LocalTime)
				return "D:" + Time.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
			DateTime Local = DateTime.SpecifyKind(Time, DateTimeKind.Utc).ToLocalTime();
			TimeSpan Offset = Local - Time;
			return "D:" + Local.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + (Offset < TimeSpan.Zero ? "-" : "+") +
				Math.Abs(Offset.Hours).ToString("00") + "'" + Math.Abs(Offset.Minutes).ToString("00") + "'";
		}
	}
}
