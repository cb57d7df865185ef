using System;
using System.IO;
using SBUtils;
using SBXMLDefs;

namespace SBXMLCharsets
{
	/// <summary>
	/// Base of the character codecs. A codec reads characters from its stream one at a time and
	/// writes characters to it; positions are stream positions, so a node can find its raw bytes
	/// again.
	/// </summary>
	public abstract class TElXMLCodec : TSBDisposableBase
	{
		protected Stream FStream;
		protected string FCustomName;
		protected bool FWriteBOM;
		// the low half of a surrogate pair that NextChar has decoded but not yet returned
		protected int FPendingChar;

		protected virtual string GetCharsetName()
		{
			return FCustomName;
		}

		protected void SetCharsetName(string Value)
		{
			FCustomName = Value;
		}

		protected virtual bool GetSEOF()
		{
			return (FPendingChar < 0) && ((FStream == null) || (FStream.Position >= FStream.Length));
		}

		protected virtual long GetSPos()
		{
			return ((FStream != null) && FStream.CanSeek) ? FStream.Position : 0;
		}

		protected virtual void SetSPos(long aPos)
		{
			FPendingChar = -1;
			if (FStream != null)
				FStream.Position = aPos;
		}

		protected virtual long GetSSize()
		{
			return (FStream != null) ? FStream.Length : 0;
		}

		protected virtual void SetSSize(long Value)
		{
			if (FStream != null)
				FStream.SetLength(Value);
		}

		public TElXMLCodec() : this(null)
		{
		}

		public TElXMLCodec(Stream aStream) : base()
		{
			FStream = aStream;
			FCustomName = "";
			FWriteBOM = true;
			FPendingChar = -1;
		}

		public override void Destroy()
		{
			FStream = null;
			base.Destroy();
		}

		/// <summary>
		/// Reads the next byte of the stream; the end of the stream is an encoding error, since the
		/// caller checks SEOF first.
		/// </summary>
		protected int ReadByteOrFail()
		{
			int b = FStream.ReadByte();
			if (b < 0)
				throw new EElXMLEncodingError(725023, "TElXMLCodec: unexpected end of file");
			return b;
		}

		/// <summary>
		/// Returns the next character; a character outside the 16-bit range comes back as two
		/// surrogates, the second on the following call.
		/// </summary>
		public virtual char NextChar()
		{
			if (FPendingChar >= 0)
			{
				char c = (char)FPendingChar;
				FPendingChar = -1;
				return c;
			}
			int code = DecodeChar();
			if (code > 0xFFFF)
			{
				code -= 0x10000;
				FPendingChar = 0xDC00 + (code & 0x3FF);
				return (char)(0xD800 + (code >> 10));
			}
			return (char)code;
		}

		/// <summary>
		/// Decodes one code point from the stream.
		/// </summary>
		protected virtual int DecodeChar()
		{
			return ReadByteOrFail();
		}

		/// <summary>
		/// Encodes one code point to the stream.
		/// </summary>
		protected virtual void EncodeChar(int Code)
		{
			FStream.WriteByte((byte)(Code <= 0xFF ? Code : '?'));
		}

		/// <summary>
		/// Writes the byte order mark of the encoding when WriteBOM is set.
		/// </summary>
		public virtual void WriteStartup()
		{
		}

		/// <summary>
		/// A high surrogate is kept until its low half arrives, so the pair is encoded as one
		/// character.
		/// </summary>
		public virtual void Write(char c)
		{
			if ((c & 0xFC00) == 0xD800)
			{
				FPendingChar = c;
				return;
			}
			if (((c & 0xFC00) == 0xDC00) && (FPendingChar >= 0))
			{
				int code = 0x10000 + ((FPendingChar - 0xD800) << 10) + (c - 0xDC00);
				FPendingChar = -1;
				EncodeChar(code);
				return;
			}
			FPendingChar = -1;
			EncodeChar(c);
		}

		public virtual void Write(string s)
		{
			if (s == null)
				return;
			for (int i = 0; i < s.Length; i++)
				Write(s[i]);
		}

		public Stream Stream
		{
			get { return FStream; }
			set { FStream = value; FPendingChar = -1; }
		}

		public string CharsetName
		{
			get { return GetCharsetName(); }
		}

		public bool WriteBOM
		{
			get { return FWriteBOM; }
			set { FWriteBOM = value; }
		}

		public bool SEOF
		{
			get { return GetSEOF(); }
		}

		public long SPos
		{
			get { return GetSPos(); }
			set { SetSPos(value); }
		}

		public virtual TElXMLCodec.MetaClass GetMetaClass()
		{
			return null;
		}

		/// <summary>
		/// Class reference of a codec: makes a codec of the same type over another stream.
		/// </summary>
		public class MetaClass
		{
			public virtual Type ActualType
			{
				get { return typeof(TElXMLCodec); }
			}

			public virtual object @new(Stream aStream)
			{
				return null;
			}
		}
	}
}
