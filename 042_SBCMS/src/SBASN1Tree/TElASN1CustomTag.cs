using System;
using System.IO;
using SBASN1;
using SBUtils;

namespace SBASN1Tree
{
	/// <summary>
	/// A node of a parsed or built ASN.1 tree. TagId is the whole identifier octet (class,
	/// constructed bit and number). TagOffset and TagSize tell where the element stood in the
	/// data it was loaded from, header included.
	/// </summary>
	public abstract class TElASN1CustomTag : TSBDisposableBase
	{
		protected byte FTagId;
		protected bool FWriteHeader = true;
		protected bool FUndefSize;
		protected internal long FTagOffset;
		protected internal long FTagSize;
		protected internal int FHeaderSize;

		public byte TagId
		{
			get { return FTagId; }
			set { FTagId = value; }
		}

		/// <summary>
		/// The tag number without the class and constructed bits.
		/// </summary>
		public byte TagNum
		{
			get { return (byte)(FTagId & 0x1F); }
		}

		public abstract bool IsConstrained { get; }

		/// <summary>
		/// When false, SaveToBuffer writes the content alone, without tag and length.
		/// </summary>
		public bool WriteHeader
		{
			get { return FWriteHeader; }
			set { FWriteHeader = value; }
		}

		/// <summary>
		/// The indefinite length form (BER): set when loaded so, and written so when set.
		/// </summary>
		public bool UndefSize
		{
			get { return FUndefSize; }
			set { FUndefSize = value; }
		}

		public long TagOffset
		{
			get { return FTagOffset; }
		}

		public long TagSize
		{
			get { return FTagSize; }
		}

		public bool CheckType(byte ATagId, bool AConstrained)
		{
			return (FTagId == ATagId) && (IsConstrained == AConstrained);
		}

		/// <summary>
		/// The tag as the type its caller assigns it to (a checked cast at run time).
		/// </summary>
		public static dynamic op_Implicit(TElASN1CustomTag Tag)
		{
			return Tag;
		}

		public abstract bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Size);

		public bool LoadFromBuffer(byte[] Buffer)
		{
			return LoadFromBuffer(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
		}

		/// <summary>
		/// Bytes SaveToBuffer writes.
		/// </summary>
		internal abstract long GetEncodedSize();

		internal abstract void WriteTo(Stream Dest);

		/// <summary>
		/// Writes the element at Buffer[StartIndex] and sets Size to its length; when Size is
		/// less than that, only sets Size and returns false.
		/// </summary>
		public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			long Need = GetEncodedSize();
			if (Size < Need)
			{
				Size = (int)Need;
				return false;
			}
			if ((Buffer == null) || (Buffer.Length < StartIndex + Need))
				Array.Resize(ref Buffer, (int)(StartIndex + Need));
			MemoryStream Dest = new MemoryStream(Buffer, StartIndex, (int)Need);
			WriteTo(Dest);
			Size = (int)Need;
			return true;
		}

		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			return SaveToBuffer(ref Buffer, 0, ref Size);
		}

		public void SaveToStream(Stream Dest)
		{
			WriteTo(Dest);
		}

		internal static int LengthSize(long Len)
		{
			int Result = 1;
			if (Len >= 0x80)
				for (long L = Len; L != 0; L >>= 8)
					Result++;
			return Result;
		}

		internal static void WriteLength(Stream Dest, long Len)
		{
			if (Len < 0x80)
			{
				Dest.WriteByte((byte)Len);
				return;
			}
			int Count = LengthSize(Len) - 1;
			Dest.WriteByte((byte)(0x80 | Count));
			for (int i = Count - 1; i >= 0; i--)
				Dest.WriteByte((byte)(Len >> (i * 8)));
		}

		static int ReadByte(Stream Source, long End)
		{
			int B = (Source.Position < End) ? Source.ReadByte() : -1;
			if (B < 0)
				throw new EASN1StreamEnd("Unexpected end of ASN.1 data");
			return B;
		}

		/// <summary>
		/// Reads one element of Source that ends by End. Base is added to positions to give
		/// TagOffset; primitive contents longer than MaxSimpleTagLength (when above zero) stay in
		/// Source as a data source instead of being read.
		/// </summary>
		internal static TElASN1CustomTag ReadTag(Stream Source, long End, long Base, int MaxSimpleTagLength)
		{
			long Start = Source.Position;
			byte Id = (byte)ReadByte(Source, End);
			if ((Id & 0x1F) == 0x1F)
				throw new EASN1Error("Multi-byte ASN.1 tags are not supported");
			int B = ReadByte(Source, End);
			long Len = -1;
			if (B < 0x80)
				Len = B;
			else if (B > 0x80)
			{
				int Count = B & 0x7F;
				if (Count > 8)
					throw new EASN1Error("Invalid ASN.1 length");
				Len = 0;
				for (int i = 0; i < Count; i++)
					Len = (Len << 8) | (uint)ReadByte(Source, End);
				if (Len < 0)
					throw new EASN1Error("Invalid ASN.1 length");
			}
			int HeaderSize = (int)(Source.Position - Start);
			if ((Len >= 0) && (Len > End - Source.Position))
				throw new EASN1StreamEnd("ASN.1 length exceeds the data");
			TElASN1CustomTag Result;
			if ((Id & 0x20) != 0)
			{
				TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
				Tag.FUndefSize = Len < 0;
				long ContentEnd = (Len < 0) ? End : Source.Position + Len;
				for (;;)
				{
					if (Len < 0)
					{
						// the contents end at two zero bytes
						int B1 = ReadByte(Source, End);
						int B2 = ReadByte(Source, End);
						if ((B1 == 0) && (B2 == 0))
							break;
						Source.Position -= 2;
					}
					else if (Source.Position >= ContentEnd)
						break;
					Tag.FFields.Add(ReadTag(Source, ContentEnd, Base, MaxSimpleTagLength));
				}
				Result = Tag;
			}
			else
			{
				if (Len < 0)
					throw new EASN1Error("Indefinite length of a primitive ASN.1 element");
				TElASN1SimpleTag Tag = new TElASN1SimpleTag();
				if ((MaxSimpleTagLength > 0) && (Len > MaxSimpleTagLength) && !(Source is TElASN1BufferStream))
				{
					Tag.DataSource.Init(Source, Source.Position, Len);
					Source.Position += Len;
				}
				else
				{
					byte[] Content = new byte[Len];
					int Done = 0;
					while (Done < Len)
					{
						int N = Source.Read(Content, Done, (int)(Len - Done));
						if (N <= 0)
							throw new EASN1StreamEnd("Unexpected end of ASN.1 data");
						Done += N;
					}
					Tag.DataSource.Init(Content);
				}
				Result = Tag;
			}
			Result.FTagId = Id;
			Result.FTagOffset = Base + Start;
			Result.FTagSize = Source.Position - Start;
			Result.FHeaderSize = HeaderSize;
			return Result;
		}

		/// <summary>
		/// A read-only view of a byte range; its contents are read into memory, never kept as a
		/// data source over it.
		/// </summary>
		internal class TElASN1BufferStream : MemoryStream
		{
			public TElASN1BufferStream(byte[] Buffer, int StartIndex, int Size) : base(Buffer ?? new byte[0], StartIndex, Size, false)
			{
			}
		}
	}
}
