namespace SBASN1Tree
{
	/// <summary>
	/// Where an element stands in the processed buffer: offsets are indexes into it.
	/// </summary>
	public class TElASN1TagInfo
	{
		protected byte[] FBuffer;
		protected byte FTagID;
		protected bool FConstrained;
		protected int FIndex;
		protected int FOffset;
		protected int FHeaderSize;
		protected int FSize;
		protected int FContentSize;

		internal TElASN1TagInfo(byte[] Buffer, TElASN1CustomTag Tag, int Index)
		{
			FBuffer = Buffer;
			FTagID = Tag.TagId;
			FConstrained = Tag.IsConstrained;
			FIndex = Index;
			FOffset = (int)Tag.TagOffset;
			FHeaderSize = Tag.FHeaderSize;
			FSize = (int)Tag.TagSize;
			FContentSize = FSize - FHeaderSize - ((Tag.IsConstrained && Tag.UndefSize) ? 2 : 0);
		}

		public byte TagID
		{
			get { return FTagID; }
		}

		public bool Constrained
		{
			get { return FConstrained; }
		}

		/// <summary>
		/// The element's index among its siblings.
		/// </summary>
		public int Index
		{
			get { return FIndex; }
		}

		public int Offset
		{
			get { return FOffset; }
		}

		public int HeaderSize
		{
			get { return FHeaderSize; }
		}

		public int ContentOffset
		{
			get { return FOffset + FHeaderSize; }
		}

		public int ContentSize
		{
			get { return FContentSize; }
		}

		/// <summary>
		/// Header and content together.
		/// </summary>
		public int Size
		{
			get { return FSize; }
		}

		/// <summary>
		/// The content octets as a string, one character per byte.
		/// </summary>
		public string SaveToString()
		{
			return SBUtils.__Global.StringOfBytes(FBuffer, ContentOffset, FContentSize);
		}
	}
}
