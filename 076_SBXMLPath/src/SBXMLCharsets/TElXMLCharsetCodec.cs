using System;
using System.IO;
using System.Text;
using SBXMLDefs;

namespace SBXMLCharsets
{
	/// <summary>
	/// Codec for any other charset that .NET knows by name (UTF-16, ISO-8859-x, windows-125x ...):
	/// bytes are fed to the charset's decoder one at a time until it yields a character.
	/// </summary>
	public class TElXMLCharsetCodec : TElXMLCodec
	{
		protected Encoding FEncoding;
		protected Decoder FDecoder;
		private readonly byte[] FByte = new byte[1];
		private readonly char[] FChars = new char[2];

		public TElXMLCharsetCodec(Stream aStream, Encoding aEncoding) : base(aStream)
		{
			FEncoding = aEncoding;
			FDecoder = aEncoding.GetDecoder();
			SetCharsetName(aEncoding.WebName.ToUpperInvariant());
		}

		protected override void SetSPos(long aPos)
		{
			base.SetSPos(aPos);
			FDecoder.Reset();
		}

		protected override int DecodeChar()
		{
			while (true)
			{
				FByte[0] = (byte)ReadByteOrFail();
				int n = FDecoder.GetChars(FByte, 0, 1, FChars, 0, false);
				if (n == 1)
					return FChars[0];
				if (n == 2)
					return char.ConvertToUtf32(FChars[0], FChars[1]);
			}
		}

		protected override void EncodeChar(int Code)
		{
			byte[] b = FEncoding.GetBytes(char.ConvertFromUtf32(Code));
			FStream.Write(b, 0, b.Length);
		}

		public override void WriteStartup()
		{
			if (FWriteBOM)
			{
				byte[] b = FEncoding.GetPreamble();
				FStream.Write(b, 0, b.Length);
			}
		}

		/// <summary>
		/// Gives the UTF-8 codec for UTF-8 and a charset codec for any other name .NET knows; an
		/// unknown name is an encoding error.
		/// </summary>
		public static TElXMLCodec CreateCodec(string CharsetName, Stream aStream)
		{
			if (string.IsNullOrEmpty(CharsetName) || string.Equals(CharsetName, "utf-8", StringComparison.OrdinalIgnoreCase) || string.Equals(CharsetName, "utf8", StringComparison.OrdinalIgnoreCase))
				return new TElXMLUTF8Codec(aStream);
			Encoding enc;
			try
			{
				enc = Encoding.GetEncoding(CharsetName, new EncoderReplacementFallback("?"), new DecoderExceptionFallback());
			}
			catch (ArgumentException)
			{
				throw new EElXMLEncodingError(725025, "Unsupported encoding: " + CharsetName);
			}
			return new TElXMLCharsetCodec(aStream, enc);
		}
	}
}
