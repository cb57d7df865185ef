/*
 * Presents a fixed window of the shared base stream as a stream of its own. Each part keeps its
 * own position in FCurrOffset, clamped to 0..Size. Every Read or Write seeks the base stream to
 * BaseSize + StartPos + offset under the owner's lock; for example, BaseSize 50, StartPos 100 and
 * offset 10 reach base position 160. SetLength and Flush do nothing, so the window size never
 * changes.
 */
using System;
using System.IO;

using SBUtils;

namespace SBSimpleFTPS
{
	public class TElMultipartStreamPart : Stream
	{
		protected TElMultipartStreamAccess FOwner;
		protected Stream FBaseStream;
		protected long FStartPos;
		protected long FSize;
		protected long FBaseSize;
		protected long FCurrOffset;

		protected bool FDisposed;

		protected override void Dispose(bool Disposing)
		{
			// Destroy runs once and only on explicit disposal; it drops the references without
			// closing the base stream.
			if (Disposing && !FDisposed)
			{
				try
				{
					Destroy();
				}
				finally
				{
					FDisposed = true;
				}

			}
			base.Dispose(Disposing);
		}

		public TElMultipartStreamPart(TElMultipartStreamAccess Owner, Stream BaseStream,
			long BaseSize, long StartPos, long Size) : base()
		{
			FOwner = Owner;
			FBaseStream = BaseStream;
			FStartPos = StartPos;
			FBaseSize = BaseSize;
			FSize = Size;
			FCurrOffset = 0;

			FDisposed = false;
		}

		public virtual void Destroy()
		{
			FOwner = null;
			FBaseStream = null;
		}

		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return true;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override long Length
		{
			get
			{
				return FSize;
			}
		}

		public override long Position
		{
			get
			{
				return FCurrOffset;
			}
			set
			{
				FCurrOffset = SBUtils.__Global.Max(SBUtils.__Global.Min(value, FSize), 0L);
			}
		}

		public override void Flush()
		{
			
		}

		public override long Seek(long Offset, SeekOrigin Origin)
		{
			switch (Origin)
			{
				case SeekOrigin.Begin:
					FCurrOffset = SBUtils.__Global.Max(SBUtils.__Global.Min(Offset, FSize), 0L);
					break;
				case SeekOrigin.Current:
					FCurrOffset = SBUtils.__Global.Max(SBUtils.__Global.Min(FCurrOffset + Offset, FSize), 0L);
					break;
				case SeekOrigin.End:
					// Seeking from the end with a positive offset stops at Size.
					FCurrOffset = SBUtils.__Global.Max(SBUtils.__Global.Min(FSize + Offset, FSize), 0L);
					break;
			}
			return FCurrOffset;
		} 

		public override void SetLength(long Value)
		{
			
		} 

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			int Result;
			FOwner.FCS.WaitToWrite();
			try
			{
				FBaseStream.Seek(FStartPos + FCurrOffset + FBaseSize, SeekOrigin.Begin);
				// Reads no more than the bytes left in the window, so at the window's end Read
				// returns 0.
				Result = (int)Math.Min(Count, FSize - FCurrOffset);
				Result = FBaseStream.Read(Buffer, Offset, Result);
				FCurrOffset += Result;
			}
			finally
			{
				FOwner.FCS.Done();
			}
			return Result;
		} 

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			FOwner.FCS.WaitToWrite();
			try
			{
				FBaseStream.Seek(FStartPos + FCurrOffset + FBaseSize, SeekOrigin.Begin);
				// Count is cut to the bytes left in the window and the rest is dropped without an
				// error: writing 30 bytes with 10 left stores 10.
				long ToRead = SBUtils.__Global.Min(Count, FSize - FCurrOffset);
				FBaseStream.Write(Buffer, Offset, (int)ToRead);
				FCurrOffset += ToRead;
			}
			finally
			{
				FOwner.FCS.Done();
			}
		}
	} /* TElMultipartStreamPart */
}
