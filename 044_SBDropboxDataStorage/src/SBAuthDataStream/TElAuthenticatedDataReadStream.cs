using System;
using System.IO;

namespace SBAuthDataStream
{
	/// <summary>
	/// Takes data with per-block digests (see the write stream), checks each block's digest
	/// against the data and writes the data alone to the destination; a mismatch fails with
	/// "Data authentication failed". Without digests in the data (external) it computes them into
	/// CachedDigests for the caller to compare. FinalizeOutput ends the last, partial block.
	/// </summary>
	public class TElAuthenticatedDataReadStream : Stream
	{
		protected Stream FDest;
		protected TElAuthenticatedDataDigester FDigester;
		protected int FBlockSize;
		protected int FHashSize;
		protected TSBAuthenticatedDataDigestsLocation FLocation;
		protected long FBlock;
		protected long FFirstBlock;
		protected SBUtils.TElByteArrayList FCachedDigests = new SBUtils.TElByteArrayList();
		protected MemoryStream FBuffer = new MemoryStream();
		protected bool FFinalized;

		public TElAuthenticatedDataReadStream(Stream Dest, int DigestAlgorithm, long BlockSize, int HashSize, TSBAuthenticatedDataDigestsLocation Location, byte[] MACKey, long FirstBlock, SBUtils.TSBProgressEvent OnProgress)
		{
			FDest = Dest;
			FDigester = new TElAuthenticatedDataDigester(DigestAlgorithm, MACKey, HashSize);
			FBlockSize = (int)BlockSize;
			FHashSize = HashSize;
			FLocation = Location;
			FBlock = FFirstBlock = FirstBlock;
		}

		int StoredBlockSize { get { return FBlockSize + (FLocation == TSBAuthenticatedDataDigestsLocation.addlEmbedded ? FHashSize : 0); } }

		void Fail()
		{
			throw new SBDataStorage.EElDataStorageSecurityHandlerError("Data authentication failed");
		}

		void Block(byte[] Data, int Index, int Count, byte[] Stored)
		{
			byte[] Digest = FDigester.Digest(FBlock++, Data, Index, Count);
			if (Stored != null && !SBUtils.__Global.CompareContent(Digest, Stored))
				Fail();
			FCachedDigests.Add(Digest);
			FDest.Write(Data, Index, Count);
		}

		/// <summary>Passes on the whole stored blocks gathered so far.</summary>
		void Drain(bool All)
		{
			byte[] Data = FBuffer.GetBuffer();
			int Len = (int)FBuffer.Length, P = 0, Size = StoredBlockSize;
			while (Len - P >= Size || (All && Len > P))
			{
				int N = Math.Min(Size, Len - P);
				if (FLocation == TSBAuthenticatedDataDigestsLocation.addlEmbedded)
				{
					if (N <= FHashSize)
						Fail();
					Block(Data, P, N - FHashSize, SBUtils.__Global.Copy(Data, P + N - FHashSize, FHashSize));
				}
				else
					Block(Data, P, N, null);
				P += N;
			}
			MemoryStream Rest = new MemoryStream();
			Rest.Write(Data, P, Len - P);
			FBuffer = Rest;
		}

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			FBuffer.Write(Buffer, Offset, Count);
			if (FLocation != TSBAuthenticatedDataDigestsLocation.addlAppended)
				Drain(false);
		}

		/// <summary>
		/// Ends the data. Appended digests are split off here: n blocks of data are followed by n
		/// digests, so the data length D solves D + n * HashSize = total.
		/// </summary>
		public void FinalizeOutput()
		{
			if (FFinalized)
				return;
			FFinalized = true;
			if (FLocation != TSBAuthenticatedDataDigestsLocation.addlAppended)
			{
				Drain(true);
				return;
			}
			byte[] Data = FBuffer.ToArray();
			long Blocks = 0;
			while (Blocks * (FBlockSize + FHashSize) < Data.Length)
				Blocks++;
			long DataSize = Data.Length - Blocks * FHashSize;
			if (Blocks > 0 && DataSize <= (Blocks - 1) * FBlockSize)
				Fail();
			for (long i = 0; i < Blocks; i++)
			{
				int Start = (int)(i * FBlockSize);
				Block(Data, Start, (int)Math.Min(FBlockSize, DataSize - Start), SBUtils.__Global.Copy(Data, (int)(DataSize + i * FHashSize), FHashSize));
			}
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			throw new NotSupportedException();
		}

		public override bool CanRead { get { return false; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return true; } }

		public override long Length { get { throw new NotSupportedException(); } }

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

		/// <summary>The digests of the blocks taken so far, in order.</summary>
		public SBUtils.TElByteArrayList CachedDigests { get { return FCachedDigests; } }
	}
}
