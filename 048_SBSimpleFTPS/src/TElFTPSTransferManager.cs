/*
 * Downloads a file range into a stream, either through the owner client on one connection or
 * across several connections at once. In the split case, Execute cuts the byte count into pieces.
 * The owner client receives the first piece on the calling thread, while every other piece becomes
 * a chunk with a copied client and its own thread, all writing through one
 * TElMultipartStreamAccess. Execute then polls the chunk states under FChunksCS, retries failed
 * ranges with the owner client and reports progress. On every exit it stops the active chunks
 * before freeing the stream access.
 */
using System;
using System.Collections;
using System.Threading;
using SBSharedResource;
using SBUtils;

namespace SBSimpleFTPS
{
	public class TElFTPSTransferManager : TSBDisposableBase
	{
		protected internal TElSimpleFTPSClient FOwner;
		protected internal string FFilename;
		protected internal string FDir;
		protected internal System.IO.Stream FStream;
		protected internal long FStartPos;
        protected internal long FEndPos;

        /// <summary>
        /// Holds only the chunks that run on their own threads; the first piece is kept outside
        /// this list.
        /// </summary>
        protected internal ArrayList FChunks;
		protected internal TElSharedResource FChunksCS;

		protected internal int FConcurrentConnections;

		/// <summary>
		/// Counts bytes finished on the calling thread: the first piece plus each failed range
		/// retried there.
		/// </summary>
		protected internal long FProgressDone;

		/// <summary>
		/// The chunk acquires its stream part in its own constructor; it is built and listed under
		/// the write lock.
		/// </summary>
		protected internal void AddChunk(long StartPos, long EndPos, TElSimpleFTPSClient Cli, bool CreateCopy, TElMultipartStreamAccess StreamAccess)
		{
			FChunksCS.WaitToWrite();
			try
			{
				TElFTPSTransferChunk Chunk = new TElFTPSTransferChunk(FFilename, FDir, StartPos, EndPos, Cli, CreateCopy, StreamAccess);
				FChunks.Add(Chunk);
			}
			finally
			{
				FChunksCS.Done();
			}
		}

		/// <summary>
		/// Active chunks are stopped first, so no transfer thread is still using a chunk when it is
		/// disposed.
		/// </summary>
		protected internal void ClearChunks()
		{
			TerminateActiveChunks();
			FChunksCS.WaitToWrite();
			try
			{
				for (int i = 0; i <= FChunks.Count - 1; i++)
					((TElFTPSTransferChunk)FChunks[i]).Dispose();
				FChunks.Clear();
			}
			finally
			{
				FChunksCS.Done();
			}
		}

		/// <summary>
		/// Setting FTerminate makes the chunk's progress handler return Cancel as true. The loop
		/// then sleeps in 20 ms steps until the thread's finish handler moves the state away from
		/// tcsActive. The list lock is held for the whole wait.
		/// </summary>
		protected internal void TerminateActiveChunks()
		{
			FChunksCS.WaitToWrite();
			try
			{
				for (int i = 0; i <= FChunks.Count - 1; i++)
				{
					if (((TElFTPSTransferChunk)FChunks[i]).FState == TSBFTPSTransferChunkState.tcsActive)
					{
						try
						{
							((TElFTPSTransferChunk)FChunks[i]).FTerminate = true;
							while (((TElFTPSTransferChunk)FChunks[i]).FState == TSBFTPSTransferChunkState.tcsActive)
							{
								Thread.Sleep(20);
							}
						}
						catch (Exception E)
						{
							// The exception is rethrown only when DefaultExceptionHandler returns
							// true; otherwise the loop goes on to the next chunk.
							if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
						}
					}
				}
			}
			finally
			{
				FChunksCS.Done();
			}
		}

		/// <summary>
		/// Current starts from FProgressDone and adds the live counts of listed chunks that have
		/// not failed, since a failed range is counted in FProgressDone once retried. Total sums
		/// FTotal of the listed chunks only, which leaves out the first piece.
		/// </summary>
		protected internal void GetProgress(ref long Current, ref long Total)
		{
			Current = FProgressDone;
			Total = 0;

			FChunksCS.WaitToWrite();
			try
			{
				for (int i = 0; i <= FChunks.Count - 1; i++)				
				{
					TElFTPSTransferChunk Chunk = (TElFTPSTransferChunk)FChunks[i];

					Chunk.FProgressCS.WaitToRead();
					try
					{
						Total += Chunk.FTotal;
						if (Chunk.FState != TSBFTPSTransferChunkState.tcsFailed)
							Current += Chunk.FCurrent;
					}
					finally
					{
						Chunk.FProgressCS.Done();
					}
				}
			}
			finally
			{
				FChunksCS.Done();
			}
		}

		public TElFTPSTransferManager(TElSimpleFTPSClient Owner, string Filename, 
			string Dir, System.IO.Stream Stream, long StartPos, long EndPos) : base()
		{
			FFilename = Filename;
			FDir = Dir;
			FStream = Stream;
			FStartPos = StartPos;
			FEndPos = EndPos;
			FOwner = Owner;

			FConcurrentConnections = FOwner.FConcurrentConnections;

			FChunks = new ArrayList();
            FChunksCS = new TElSharedResource();

			FProgressDone = 0;
		}

		public override void Destroy()
		{
			// Chunks are cleared while FChunks and FChunksCS still exist, because ClearChunks uses
			// both.
			ClearChunks();
			object Chunks = FChunks;
			SBUtils.__Global.FreeAndNil(ref Chunks);
			FChunks = null;
			object ChunksCS = FChunksCS;
			SBUtils.__Global.FreeAndNil(ref ChunksCS);
			FChunksCS = null;
			base.Destroy();
		}

		public void Execute()
		{
			long FileSize;
			long OrigStreamExtraSize;
			long RangeSize;
			long PieceSize;
			long StartPos;
			long EndPos;
			int i;
			string sv;

			TSBFTPSTransferChunkState ChunkState;

			TElFTPSTransferChunk FirstChunk = null;

			FileSize = 0;
			uint LastAccessTime;

			if (FStartPos > 0)
				StartPos = FStartPos;
			else
				StartPos = 0;

			EndPos = FEndPos;

			// From here on, StartPos holds the number of bytes to fetch, not an offset. With no
			// usable end, the size comes from SIZE: for example, FStartPos 100 and a reported size
			// of 1000 give 900 bytes ending at 1000. A size of 0 (no SIZE support, another reply
			// code, or an unparsable or zero value) becomes -1, meaning unknown.
			if (FEndPos < 1 || FEndPos < StartPos)
			{
				if (FOwner.FExtSIZESupported && FOwner.FUseSIZECmd)
				{
					int respcode = FOwner.SendCmd("SIZE " + FOwner.QuoteParams(FFilename), __Global.SizeAccCodes);
					if (respcode == 213)
					{
						sv = SBStrUtils.__Global.StringSubstring(FOwner.FLastGotString, 4, ((FOwner.FLastGotString != null) ? FOwner.FLastGotString.Length : 0) - 4 - 2);
						FileSize = SBStrUtils.__Global.StrToInt64Def(sv, 0);
					}
				}
				if (FileSize == 0)
					StartPos = -1;
				else
				{
					StartPos = FileSize - StartPos;
					EndPos = FileSize;
				}
			}
			else
			{
				StartPos = FEndPos - StartPos;
				EndPos = FEndPos;
			}

			// An unknown or small size, fewer than two connections, or FTransferType 0 falls back
			// to one Receive of the original range. FForceSingleConnection is reset in finally, so
			// a failure does not leave the owner in that mode.
			if (StartPos == -1 || StartPos < FOwner.FMinSizeForConcurrentDownload ||
				FConcurrentConnections < 2 ||
				FOwner.FTransferType == 0)
			{
				FOwner.FForceSingleConnection = true;
				try
				{
					FOwner.Receive(FFilename, FStream, FStartPos, FEndPos);
				}
				finally
				{
					FOwner.FForceSingleConnection = false;
				}
			}
			else
			{
				// The stream grows by the full byte count up front, so every part can write its
				// range in any order.
				TElMultipartStreamAccess StreamAccess = new TElMultipartStreamAccess(FStream, StartPos);
				try
				{
					// Each piece is count / connections bytes, starting at FStartPos; the last
					// piece is stretched to EndPos to take the remainder. For example, 902 bytes
					// from 100 over 4 connections give 100-325, 325-550, 550-775 and 775-1002.
					PieceSize = StartPos / FConcurrentConnections;

					OrigStreamExtraSize = FStartPos;

					for (i = 0; i <= FConcurrentConnections - 1; i++)
					{
						RangeSize = OrigStreamExtraSize + PieceSize;
						if (RangeSize > EndPos)
							RangeSize = EndPos;

						if (i == (FConcurrentConnections - 1) && RangeSize < EndPos)
							RangeSize = EndPos;

						// The first piece gets no copied client or thread and is not listed, so it
						// is received below on this thread.
						if (i == 0)
							FirstChunk = new TElFTPSTransferChunk(FFilename, FDir, OrigStreamExtraSize, RangeSize, FOwner, false, StreamAccess);
						else
							AddChunk(OrigStreamExtraSize, RangeSize, FOwner, true, StreamAccess);
						OrigStreamExtraSize = RangeSize;
					}

					FChunksCS.WaitToRead();
					try
					{
						// The listed chunks are started before the first piece is received, so all
						// connections transfer at the same time.
						for (i = 0; i <= FChunks.Count - 1; i++)
							((TElFTPSTransferChunk)FChunks[i]).Run();
					}
					finally
					{
						FChunksCS.Done();
					}

					try
					{
						FOwner.FForceSingleConnection = true;
						try
						{
							FOwner.Receive(FFilename, FirstChunk.FStream, FirstChunk.FStartPos, FirstChunk.FEndPos);
						}
						finally
						{
							FOwner.FForceSingleConnection = false;
						}
						FProgressDone = FirstChunk.FEndPos - FirstChunk.FStartPos;
					}
					finally
					{
						// The first chunk is freed whether Receive succeeded or failed; its stream
						// part stays with the stream access until that is freed.
						object FirstChunkObj = FirstChunk;
						SBUtils.__Global.FreeAndNil(ref FirstChunkObj);
						FirstChunk = null;
					}

					LastAccessTime = SBUtils.__Global.GetTickCount();

					while (true)
					{
						bool AllAreDone = false;

						FChunksCS.WaitToWrite();
						try
						{
							AllAreDone = true;
							for (i = 0; i <= FChunks.Count - 1; i++)
							{
								ChunkState = ((TElFTPSTransferChunk)FChunks[i]).FState;

								// A failed range is retried once, on this thread with the owner
								// client, while the list lock is held. If the retry fails, or the
								// chunk kept an error that must go on up, the active chunks are
								// stopped and the exception propagates.
								if (ChunkState == TSBFTPSTransferChunkState.tcsFailed)
								{
									try
									{
										if (((TElFTPSTransferChunk)FChunks[i]).FError != null)
											throw ((TElFTPSTransferChunk)FChunks[i]).FError;
										FOwner.FForceSingleConnection = true;
										try
										{
											FOwner.Receive(FFilename, ((TElFTPSTransferChunk)FChunks[i]).FStream,
												((TElFTPSTransferChunk)FChunks[i]).FStartPos,
												((TElFTPSTransferChunk)FChunks[i]).FEndPos);
											((TElFTPSTransferChunk)FChunks[i]).FState = TSBFTPSTransferChunkState.tcsSucceeded;
											FProgressDone += ((TElFTPSTransferChunk)FChunks[i]).FEndPos - ((TElFTPSTransferChunk)FChunks[i]).FStartPos;
											LastAccessTime = SBUtils.__Global.GetTickCount();
										}
										finally
										{
											FOwner.FForceSingleConnection = false;
										}
									}
									catch (Exception E)
									{
										if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;

										TerminateActiveChunks();
										throw;
									}
								}
								else if (ChunkState != TSBFTPSTransferChunkState.tcsSucceeded)
									AllAreDone = false;
							}

							// The loop ends only once every listed chunk has succeeded, and break
							// still runs the finally below, so the list lock is released.
							if (AllAreDone)
								break;

						}
						finally
						{
							FChunksCS.Done();
						}

						// Progress is reported once more than 1000 ticks have passed since the
						// last successful retry or report, with a total of 0.
						if (SBUtils.__Global.TickDiff(LastAccessTime, SBUtils.__Global.GetTickCount()) > 1000)
						{
							bool Cancel = false;
							FOwner.DoProgress(FProgressDone, 0, ref Cancel);
							LastAccessTime = SBUtils.__Global.GetTickCount();
							// A cancel from the progress handler throws, and the outer finally
							// then stops the active chunks.
							if (Cancel)
								throw new SBUtils.EElOperationCancelledError("Synchronous operation has been cancelled");
						}

						Thread.Sleep(0);
					}
				}
				finally
				{
					// This runs on every exit, so no chunk thread is still writing through a part
					// when the stream access frees its parts.
					TerminateActiveChunks();
					object StreamAccessObj = StreamAccess;
					SBUtils.__Global.FreeAndNil(ref StreamAccessObj);
					StreamAccess = null;
				}
			}
		}
	}
}
