using System;
using System.IO;

using SBMIMEStream;

namespace SBMIMEEnc
{
	/// <summary>
	/// The "8bit" transfer encoding (RFC 2045): data passes unchanged. Reading gives at most
	/// StreamLen bytes of the underlying stream (all of it for -1); writing passes the bytes on
	/// and, with SplitOnLen above 0, breaks a line with CRLF once it reaches that length.
	/// </summary>
	public class TEl8BitStream : TElCustomMIMEStream
	{
		protected Stream FStream;
		protected long FStreamLen;
		protected int FSplitOnLen;
		protected long FPosition;
		protected int FLineLen;

		public static string GetEncodingName()
		{
			return MetaClass.Instance.GetEncodingName();
		}

		public TEl8BitStream() : this(new MemoryStream(), -1, 0)
		{
		}

		public TEl8BitStream(Stream Stream, int StreamLen = -1, int SplitOnLen = 0) : base()
		{
			FStream = Stream;
			FStreamLen = StreamLen;
			FSplitOnLen = SplitOnLen;
		}

		protected internal override long GetSize()
		{
			long Rest = FStream.CanSeek ? FStream.Length - FStream.Position + FPosition : FPosition;
			return FStreamLen >= 0 ? Math.Min(FStreamLen, Rest) : Rest;
		}

		public override long Position
		{
			get { return FPosition; }
			set { }
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			if (FStreamLen >= 0)
				Count = (int)Math.Min(Count, Math.Max(0, FStreamLen - FPosition));
			int N = Count > 0 ? FStream.Read(Buffer, Offset, Count) : 0;
			FPosition += N;
			return N;
		}

		public override int WriteEx(byte[] Buffer, int Offset, int Count)
		{
			for (int i = Offset; i < Offset + Count; i++)
			{
				byte B = Buffer[i];
				FStream.WriteByte(B);
				FLineLen = B == 10 ? 0 : FLineLen + 1;
				if (FSplitOnLen > 0 && FLineLen >= FSplitOnLen)
				{
					FStream.WriteByte(13);
					FStream.WriteByte(10);
					FLineLen = 0;
				}
			}
			FPosition += Count;
			return Count;
		}

		public override TElCustomMIMEStream.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public new class MetaClass : TElCustomMIMEStream.MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static new MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TEl8BitStream); }
			}

			public virtual string GetEncodingName()
			{
				return "8bit";
			}

			public override object @new()
			{
				return new TEl8BitStream();
			}

			public virtual object @new(Stream Stream, int StreamLen, int SplitOnLen)
			{
				return new TEl8BitStream(Stream, StreamLen, SplitOnLen);
			}
		}
	}
}
