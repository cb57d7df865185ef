using System;
using System.IO;
using SBXMLDefs;

namespace SBXMLCharsets
{
	/// <summary>
	/// UTF-8 codec: the default encoding of XML documents.
	/// </summary>
	public class TElXMLUTF8Codec : TElXMLCodec
	{
		public TElXMLUTF8Codec() : this(null)
		{
		}

		public TElXMLUTF8Codec(Stream aStream) : base(aStream)
		{
			SetCharsetName("UTF-8");
		}

		/// <summary>
		/// Malformed sequences are refused rather than replaced, so a document in another encoding
		/// is not read as garbage.
		/// </summary>
		protected override int DecodeChar()
		{
			int b = ReadByteOrFail();
			if (b < 0x80)
				return b;
			int n, code;
			if ((b & 0xE0) == 0xC0)
			{
				n = 1;
				code = b & 0x1F;
			}
			else if ((b & 0xF0) == 0xE0)
			{
				n = 2;
				code = b & 0x0F;
			}
			else if ((b & 0xF8) == 0xF0)
			{
				n = 3;
				code = b & 0x07;
			}
			else
				throw new EElXMLEncodingError(725024, "TElXMLUTF8Codec: invalid UTF-8 sequence");
			for (int i = 0; i < n; i++)
			{
				int c = ReadByteOrFail();
				if ((c & 0xC0) != 0x80)
					throw new EElXMLEncodingError(725024, "TElXMLUTF8Codec: invalid UTF-8 sequence");
				code = (code << 6) | (c & 0x3F);
			}
			return code;
		}

		protected override void EncodeChar(int Code)
		{
			if (Code < 0x80)
				FStream.WriteByte((byte)Code);
			else if (Code < 0x800)
			{
				FStream.WriteByte((byte)(0xC0 | (Code >> 6)));
				FStream.WriteByte((byte)(0x80 | (Code & 0x3F)));
			}
			else if (Code < 0x10000)
			{
				FStream.WriteByte((byte)(0xE0 | (Code >> 12)));
				FStream.WriteByte((byte)(0x80 | ((Code >> 6) & 0x3F)));
				FStream.WriteByte((byte)(0x80 | (Code & 0x3F)));
			}
			else
			{
				FStream.WriteByte((byte)(0xF0 | (Code >> 18)));
				FStream.WriteByte((byte)(0x80 | ((Code >> 12) & 0x3F)));
				FStream.WriteByte((byte)(0x80 | ((Code >> 6) & 0x3F)));
				FStream.WriteByte((byte)(0x80 | (Code & 0x3F)));
			}
		}

		public override void WriteStartup()
		{
			if (FWriteBOM)
			{
				FStream.WriteByte(0xEF);
				FStream.WriteByte(0xBB);
				FStream.WriteByte(0xBF);
			}
		}

		public override TElXMLCodec.MetaClass GetMetaClass()
		{
			return TElXMLUTF8Codec.MetaClass.fInstance;
		}

		public new class MetaClass : TElXMLCodec.MetaClass
		{
			internal readonly static TElXMLUTF8Codec.MetaClass fInstance = new TElXMLUTF8Codec.MetaClass();

			public static TElXMLUTF8Codec.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElXMLUTF8Codec); }
			}

			public override object @new(Stream aStream)
			{
				return new TElXMLUTF8Codec(aStream);
			}
		}
	}
}
