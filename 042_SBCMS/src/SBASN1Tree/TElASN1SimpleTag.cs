using System;
using System.IO;

namespace SBASN1Tree
{
	/// <summary>
	/// A primitive element: tag and content octets.
	/// </summary>
	public class TElASN1SimpleTag : TElASN1CustomTag
	{
		protected TElASN1DataSource FDataSource = new TElASN1DataSource();

		public static TElASN1SimpleTag CreateInstance()
		{
			return new TElASN1SimpleTag();
		}

		public override bool IsConstrained
		{
			get { return false; }
		}

		public byte[] Content
		{
			get { return FDataSource.ToBuffer(); }
			set { FDataSource.Init(value ?? new byte[0]); }
		}

		public TElASN1DataSource DataSource
		{
			get { return FDataSource; }
		}

		/// <summary>
		/// Loads the one primitive element that starts at Buffer[StartIndex].
		/// </summary>
		public override bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			try
			{
				TElASN1SimpleTag Tag = ReadTag(new TElASN1BufferStream(Buffer, StartIndex, Size), Size, StartIndex, 0) as TElASN1SimpleTag;
				if (Tag == null)
					return false;
				FTagId = Tag.FTagId;
				FTagOffset = Tag.FTagOffset;
				FTagSize = Tag.FTagSize;
				FHeaderSize = Tag.FHeaderSize;
				Tag.FDataSource.Clone(FDataSource);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		internal override long GetEncodedSize()
		{
			long Len = FDataSource.Size;
			return FWriteHeader ? 1 + LengthSize(Len) + Len : Len;
		}

		internal override void WriteTo(Stream Dest)
		{
			if (FWriteHeader)
			{
				Dest.WriteByte(FTagId);
				WriteLength(Dest, FDataSource.Size);
			}
			FDataSource.WriteTo(Dest);
		}
	}
}
