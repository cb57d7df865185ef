using SBSharedResource;
using SBUtils;

using SBThreading;

namespace SBSimpleFTPS
{
	/// <summary>
	/// One byte range, StartPos to EndPos, of the remote file, written into its own part of the
	/// shared output stream.
	/// </summary>
	public class TElFTPSTransferChunk : TSBDisposableBase
	{
		protected internal long FStartPos;
		protected internal long FEndPos;
		protected internal TElSimpleFTPSClient FClient;
		protected internal bool FDisposeClient;
		protected internal TElThread FThread;
		protected internal string FFilename;
		protected internal string FDir;
		protected internal TSBFTPSTransferChunkState FState;
		protected internal System.IO.Stream FStream;
		protected internal TElMultipartStreamAccess FStreamAccess;

		protected internal long FTotal;
		protected internal long FCurrent;
		protected internal TElSharedResource FProgressCS;

		protected internal TElSimpleFTPSClient FOwner;
		protected internal bool FTerminate;
		/// <summary>The error that ended the chunk and must end the transfer (a refused licence).</summary>
		protected internal System.Exception FError;

		/// <summary>
		/// Runs on the transfer thread when it finishes. The state, set after the part and the
		/// client are released, ends the wait in TerminateActiveChunks and the polling loop in
		/// Execute. A failed chunk keeps its part, as Execute retries the range into it; the stream
		/// access frees that part at the end.
		/// </summary>
		protected internal void HandleThreadTerminate(object Sender)
		{
			if (((TElFTPSTransferThread)Sender).FSucceeded)
				FStreamAccess.ReleasePart(FStream);
			FOwner.DoInnerClientDestroyed(FClient);
			if (((TElFTPSTransferThread)Sender).FSucceeded)
				FState = TSBFTPSTransferChunkState.tcsSucceeded;
			else
				FState = TSBFTPSTransferChunkState.tcsFailed;
		}

		/// <summary>
		/// Returning FTerminate as Cancel is how TerminateActiveChunks stops a running transfer.
		/// </summary>
		protected internal void HandleProgressInternal(object Sender, long Total, long Current, ref bool Cancel)
		{
			FProgressCS.WaitToWrite();
			try
			{
				FTotal = Total;
				FCurrent = Current;
			}
			finally
			{
				FProgressCS.Done();
			}

			Cancel = FTerminate;
		}

		public TElFTPSTransferChunk(string Filename, string Dir, long StartPos, long EndPos,
			TElSimpleFTPSClient Client, bool CreateCopy, TElMultipartStreamAccess StreamAccess) : base()
		{
			FFilename = Filename;
			FDir = Dir;
			FStartPos = StartPos;
			FEndPos = EndPos;

			FStreamAccess = StreamAccess;
			// The part is exactly EndPos - StartPos bytes long, so writes past the range are cut
			// off.
			FStream = StreamAccess.AcquirePart(StartPos, EndPos - StartPos);

			FProgressCS = new TElSharedResource();

			// A copied client needs its own connection. The certificate, key, SSL-error and
			// logging handlers are copied by hand next to Assign.
			if (CreateCopy)
			{
				FClient = new TElSimpleFTPSClient();
				FDisposeClient = true;
				FClient.Assign(Client);
				FClient.FOnCertificateValidate = Client.FOnCertificateValidate;
				FClient.FOnCertificateNeededEx = Client.FOnCertificateNeededEx;
				FClient.FOnSSLError = Client.FOnSSLError;
				FClient.FOnKeyNeeded = Client.FOnKeyNeeded;
				// Control Channel Logging
				FClient.FOnControlSend = Client.FOnControlSend;
				FClient.FOnControlReceive = Client.FOnControlReceive;

				FClient.OnProgressInternal += HandleProgressInternal;

				Client.DoInnerClientCreated(FClient);
				FClient.FForceSingleConnection = true;

				FThread = new TElFTPSTransferThread(this);
				((TElFTPSTransferThread)FThread).OnFinish += HandleThreadTerminate;
				// The thread frees itself on finish, so this object keeps no ownership of it after
				// Run.
				FThread.FreeOnTerminate = true;
			}
			else
			{
				FClient = Client;
				FDisposeClient = false;
			}
			FOwner = Client;

			FCurrent = 0;
			// Clamped at 0 so an empty or inverted range never reports a negative total.
			FTotal = SBUtils.__Global.Max(FEndPos - FStartPos, 0L);
			FTerminate = false;

			FState = TSBFTPSTransferChunkState.tcsPrepared;
		}

		public override void Destroy()
		{
			if (FDisposeClient)
			{
				object Client = FClient;
				SBUtils.__Global.FreeAndNil(ref Client);
				FClient = null;
			}
			object ProgressCS = FProgressCS;
			SBUtils.__Global.FreeAndNil(ref ProgressCS);
			FProgressCS = null;
			SBUtils.__Global.ReleaseString(ref FFilename);
			SBUtils.__Global.ReleaseString(ref FDir);
			base.Destroy();
		}

		/// <summary>
		/// State is set to active before the thread resumes, so a fast finish cannot be overwritten
		/// back to tcsActive.
		/// </summary>
		public void Run()
		{
			FState = TSBFTPSTransferChunkState.tcsActive;
			FThread.Resume();
		}
	} /* TElFTPSTransferChunk */
}
