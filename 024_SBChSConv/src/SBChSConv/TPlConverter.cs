using System;
using System.Text;
using SBUtils;

namespace SBChSConv
{
	/// <summary>
	/// Converts text bytes from the charset SrcCharsetName to DstCharsetName ("unicode" and
	/// "utf-16" name UTF-16LE), over .NET's encodings.
	/// </summary>
	public class TPlConverter : TSBDisposableBase
	{
		protected string FSrcCharsetName = "unicode";
		protected string FDstCharsetName = "unicode";

		public TPlConverter()
		{
		}

		public TPlConverter(string SrcCharsetName, string DstCharsetName)
		{
			FSrcCharsetName = SrcCharsetName;
			FDstCharsetName = DstCharsetName;
		}

		protected static Encoding EncodingOf(string Name)
		{
			string N = (Name ?? "").ToLowerInvariant();
			if (N == "" || N == "unicode" || N == "utf-16" || N == "utf-16le")
				return new UnicodeEncoding(false, false);
			return Encoding.GetEncoding(N);
		}

		/// <summary>Converts Source; Flags are not used.</summary>
		public void Convert(byte[] Source, ref byte[] Dest, int Flags)
		{
			if (Source == null || Source.Length == 0)
			{
				Dest = new byte[0];
				return;
			}
			Dest = EncodingOf(FDstCharsetName).GetBytes(EncodingOf(FSrcCharsetName).GetString(Source));
		}

		/// <summary>Decodes Source from the source charset; Flags are not used.</summary>
		public void ConvertToUnicode(byte[] Source, ref string Dest, int Flags)
		{
			string S = Encoding.GetEncoding(28591).GetString(Source ?? new byte[0]);
			Dest = IsIMAPUTF7(FSrcCharsetName) ? FromIMAPUTF7(S) : EncodingOf(FSrcCharsetName).GetString(Source ?? new byte[0]);
		}

		/// <summary>Encodes Source in the destination charset; Flags are not used.</summary>
		public void ConvertFromUnicode(string Source, ref byte[] Dest, int Flags)
		{
			Dest = IsIMAPUTF7(FDstCharsetName) ? Encoding.ASCII.GetBytes(ToIMAPUTF7(Source ?? "")) : EncodingOf(FDstCharsetName).GetBytes(Source ?? "");
		}

		protected static bool IsIMAPUTF7(string Name)
		{
			return string.Equals(Name, "imap4-utf-7", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>RFC 3501 5.1.3 mailbox names: "&amp;" opens base64 (with ",") of UTF-16BE, "-" closes it.</summary>
		protected static string FromIMAPUTF7(string S)
		{
			StringBuilder Result = new StringBuilder();
			for (int i = 0; i < S.Length; i++)
			{
				int j = S[i] == '&' ? S.IndexOf('-', i) : -1;
				if (j < 0)
					Result.Append(S[i]);
				else if (j == i + 1)
					Result.Append('&');
				else
				{
					string B = S.Substring(i + 1, j - i - 1).Replace(',', '/');
					Result.Append(Encoding.BigEndianUnicode.GetString(System.Convert.FromBase64String(B.PadRight((B.Length + 3) / 4 * 4, '='))));
				}
				if (j >= 0)
					i = j;
			}
			return Result.ToString();
		}

		protected static string ToIMAPUTF7(string S)
		{
			StringBuilder Result = new StringBuilder();
			for (int i = 0; i < S.Length; )
			{
				if (S[i] >= ' ' && S[i] <= '~')
				{
					Result.Append(S[i] == '&' ? "&-" : S[i].ToString());
					i++;
					continue;
				}
				int j = i;
				while (j < S.Length && (S[j] < ' ' || S[j] > '~'))
					j++;
				Result.Append('&').Append(System.Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(S.Substring(i, j - i))).TrimEnd('=').Replace('/', ',')).Append('-');
				i = j;
			}
			return Result.ToString();
		}

		public string SrcCharsetName { get { return FSrcCharsetName; } set { FSrcCharsetName = value; } }

		public string DstCharsetName { get { return FDstCharsetName; } set { FDstCharsetName = value; } }
	}
}
