using System;
using System.IO;
using SBUtils;

namespace SBASN1Tree
{
	/// <summary>
	/// The content of a primitive element: a range of a byte array, or of a stream that is read
	/// only when asked (for large contents loaded from a stream).
	/// </summary>
	public class TElASN1DataSource : TSBDisposableBase
	{
		protected byte[] FBuffer;
		protected int FStartIndex;
		protected Stream FStream;
		protected long FOffset;
		protected long FSize;

		public void Init(byte[] Value)
		{
			Init(Value, 0, (Value != null) ? Value.Length : 0);
		}

		public void Init(byte[] Buffer, int StartIndex, int Size)
		{
			FStream = null;
			FBuffer = Buffer;
			FStartIndex = StartIndex;
			FSize = Size;
		}

		public void Init(Stream Stream, long Offset, long Size)
		{
			FBuffer = null;
			FStream = Stream;
			FOffset = Offset;
			FSize = Size;
		}

		public long Size
		{
			get { return FSize; }
		}

		/// <summary>
		/// Copies up to Size bytes from Offset of the content into Buffer[StartIndex] and returns
		/// how many were copied.
		/// </summary>
		public int Read(byte[] Buffer, int StartIndex, int Size, long Offset)
		{
			if ((Offset < 0) || (Offset >= FSize))
				return 0;
			int Count = (int)Math.Min(Size, FSize - Offset);
			if (FStream == null)
			{
				Array.Copy(FBuffer, FStartIndex + Offset, Buffer, StartIndex, Count);
				return Count;
			}
			FStream.Position = FOffset + Offset;
			int Done = 0;
			while (Done < Count)
			{
				int N = FStream.Read(Buffer, StartIndex + Done, Count - Done);
				if (N <= 0)
					break;
				Done += N;
			}
			return Done;
		}

		/// <summary>
		/// The whole content; the array itself when the source is a whole array.
		/// </summary>
		public byte[] ToBuffer()
		{
			if ((FStream == null) && (FBuffer != null) && (FStartIndex == 0) && (FSize == FBuffer.Length))
				return FBuffer;
			byte[] Result = new byte[FSize];
			Read(Result, 0, Result.Length, 0);
			return Result;
		}

		/// <summary>
		/// Makes Dest a source of the same content.
		/// </summary>
		public void Clone(TElASN1DataSource Dest)
		{
			Dest.FBuffer = FBuffer;
			Dest.FStartIndex = FStartIndex;
			Dest.FStream = FStream;
			Dest.FOffset = FOffset;
			Dest.FSize = FSize;
		}

		internal void WriteTo(Stream Dest)
		{
			if (FStream == null)
			{
				if (FSize > 0)
					Dest.Write(FBuffer, FStartIndex, (int)FSize);
				return;
			}
			byte[] Chunk = new byte[65536];
			for (long Done = 0; Done < FSize; )
			{
				int N = Read(Chunk, 0, Chunk.Length, Done);
				if (N <= 0)
					throw new SBASN1.EASN1StreamEnd("The content stream ended early");
				Dest.Write(Chunk, 0, N);
				Done += N;
			}
		}
	}
}
