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

		public string SrcCharsetName { get { return FSrcCharsetName; } set { FSrcCharsetName = value; } }

		public string DstCharsetName { get { return FDstCharsetName; } set { FDstCharsetName = value; } }
	}
}
