using System;
using System.IO;

namespace SBAuthDataStream
{
	/// <summary>
	/// Reads its source in blocks of BlockSize and gives the data out with a digest per block:
	/// after each block (embedded), all after the data (appended), or none, the digests staying
	/// in CachedDigests (external). Blocks are numbered from FirstBlock.
	/// </summary>
	public class TElAuthenticatedDataWriteStream : Stream
	{
		protected Stream FSource;
		protected TElAuthenticatedDataDigester FDigester;
		protected int FBlockSize;
		protected TSBAuthenticatedDataDigestsLocation FLocation;
		protected long FBlock;
		protected long FCount;
		protected long FTaken;
		protected SBUtils.TElByteArrayList FCachedDigests = new SBUtils.TElByteArrayList();
		protected MemoryStream FPending = new MemoryStream();
		protected int FPendingPos;
		protected bool FSourceDone;

		public TElAuthenticatedDataWriteStream(Stream Source, int DigestAlgorithm, long BlockSize, int HashSize, TSBAuthenticatedDataDigestsLocation Location, byte[] MACKey, long FirstBlock, long Count, SBUtils.TSBProgressEvent OnProgress)
		{
			FSource = Source;
			FDigester = new TElAuthenticatedDataDigester(DigestAlgorithm, MACKey, HashSize);
			FBlockSize = (int)BlockSize;
			FLocation = Location;
			FBlock = FirstBlock;
			FCount = Count;
		}

		/// <summary>Reads the next block and queues it, with its digest where they go.</summary>
		bool NextBlock()
		{
			if (FSourceDone)
				return false;
			byte[] Block = new byte[FBlockSize];
			int Want = FCount > 0 ? (int)Math.Min(FBlockSize, FCount - FTaken) : FBlockSize, Got = 0, N;
			while (Got < Want && (N = FSource.Read(Block, Got, Want - Got)) > 0)
				Got += N;
			FTaken += Got;
			FPending = new MemoryStream();
			FPendingPos = 0;
			if (Got > 0)
			{
				byte[] Digest = FDigester.Digest(FBlock++, Block, 0, Got);
				FCachedDigests.Add(Digest);
				FPending.Write(Block, 0, Got);
				if (FLocation == TSBAuthenticatedDataDigestsLocation.addlEmbedded)
					FPending.Write(Digest, 0, Digest.Length);
			}
			if (Got < Want || Got == 0 || (FCount > 0 && FTaken >= FCount))
			{
				FSourceDone = true;
				if (FLocation == TSBAuthenticatedDataDigestsLocation.addlAppended)
					for (int i = 0; i < FCachedDigests.Count; i++)
						FPending.Write(FCachedDigests[i], 0, FCachedDigests[i].Length);
			}
			return FPending.Length > 0;
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			int Done = 0;
			while (Done < Count)
			{
				if (FPendingPos >= FPending.Length && !NextBlock())
					break;
				int N = (int)Math.Min(Count - Done, FPending.Length - FPendingPos);
				Array.Copy(FPending.GetBuffer(), FPendingPos, Buffer, Offset + Done, N);
				FPendingPos += N;
				Done += N;
			}
			return Done;
		}

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			throw new NotSupportedException();
		}

		public override bool CanRead { get { return true; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return false; } }

		/// <summary>The data (Count, or what the source holds) and the digests that go with it.</summary>
		public override long Length
		{
			get
			{
				long Data = FCount > 0 ? FCount : FSource.Length - FSource.Position + FTaken;
				return Data + (FLocation == TSBAuthenticatedDataDigestsLocation.addlExternal ? 0 : (Data + FBlockSize - 1) / FBlockSize * FDigester.HashSize);
			}
		}

		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

		public override void Flush()
		{
		}

		public override long Seek(long Offset, SeekOrigin Origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long Value)
		{
			throw new NotSupportedException();
		}

		/// <summary>The digests of the blocks given out so far, in order.</summary>
		public SBUtils.TElByteArrayList CachedDigests { get { return FCachedDigests; } }
	}
}
