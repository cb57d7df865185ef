using System;
using System.IO;

namespace SBDataStorageUtils
{
	/// <summary>
	/// A stream over another that reports each read and write (OnAfterRead, OnAfterWrite); with an
	/// offset and a count it reads only that window of the base stream, from the offset on.
	/// </summary>
	public class TElProxyStream : Stream
	{
		protected internal Stream FBaseStream;
		protected internal long FOffset;
		protected internal long FCount = -1;
		protected internal long FTotalRead;
		protected internal long FTotalWritten;

		public event TSBProxyStreamReadWriteEvent OnAfterRead;
		public event TSBProxyStreamReadWriteEvent OnAfterWrite;

		public TElProxyStream(Stream BaseStream)
		{
			FBaseStream = BaseStream;
		}

		/// <summary>Reads at most Count bytes of BaseStream from Offset (Seek first when Seek is set).</summary>
		public TElProxyStream(Stream BaseStream, long Offset, long Count, bool Seek) : this(BaseStream)
		{
			FOffset = Offset;
			FCount = Count;
			if (Seek)
				BaseStream.Position = Offset;
		}

		public long TotalRead { get { return FTotalRead; } }

		public long TotalWritten { get { return FTotalWritten; } }

		public override bool CanRead { get { return FBaseStream.CanRead; } }
		public override bool CanSeek { get { return FCount < 0 && FBaseStream.CanSeek; } }
		public override bool CanWrite { get { return FCount < 0 && FBaseStream.CanWrite; } }
		public override long Length { get { return FCount < 0 ? FBaseStream.Length : Math.Min(FCount, Math.Max(0, FBaseStream.Length - FOffset)); } }
		public override long Position
		{
			get { return FCount < 0 ? FBaseStream.Position : FTotalRead; }
			set { if (FCount < 0) FBaseStream.Position = value; else throw new NotSupportedException(); }
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			if (FCount >= 0)
				Count = (int)Math.Min(Count, FCount - FTotalRead);
			int N = Count > 0 ? FBaseStream.Read(Buffer, Offset, Count) : 0;
			FTotalRead += N;
			if (OnAfterRead != null)
				OnAfterRead(this, N);
			return N;
		}

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			FBaseStream.Write(Buffer, Offset, Count);
			FTotalWritten += Count;
			if (OnAfterWrite != null)
				OnAfterWrite(this, Count);
		}

		public override long Seek(long Offset, SeekOrigin Origin)
		{
			if (FCount >= 0)
				throw new NotSupportedException();
			return FBaseStream.Seek(Offset, Origin);
		}

		public override void SetLength(long Value)
		{
			FBaseStream.SetLength(Value);
		}

		public override void Flush()
		{
			FBaseStream.Flush();
		}
	}
}
