using System;
using SBUtils;

using SBThreading;

namespace SBSimpleFTPS
{
	/// <summary>
	/// Runs one chunk end to end: open, log in, change directory, Receive the range, then close. It
	/// always calls OnFinish, so the chunk leaves tcsActive.
	/// </summary>
	internal class TElFTPSTransferThread : TElThread
	{
		protected internal TElFTPSTransferChunk FChunk;
		protected internal bool FSucceeded;
		protected internal TNotifyEvent FOnFinish;

		protected override void Execute()
		{
			Exception Ex;
			try
			{
				// Any exception is recorded as failure, which makes the manager's Execute retry
				// the range on its own thread; one the default handler asks to rethrow is kept as
				// the chunk's error instead, and the transfer ends with it.
				FChunk.FClient.Open();
				try
				{
					FChunk.FClient.Login();
					FChunk.FOwner.DoInnerClientLoggedIn(FChunk.FClient);
					FChunk.FClient.Cwd(FChunk.FDir);
					FChunk.FClient.Receive(FChunk.FFilename, FChunk.FStream, FChunk.FStartPos, FChunk.FEndPos);
					FSucceeded = true;
				}
				finally
				{
					try
					{
						// Close runs even after a failed transfer, so the inner connection is not
						// left open.
						FChunk.FClient.Close(true);
					}
					catch (Exception E)
					{
						Ex = E;
						if (SBUtils.__Global.DefaultExceptionHandler(Ex)) throw;
					}
				}
			}
			catch (Exception E)
			{
				Ex = E;
				if (SBUtils.__Global.DefaultExceptionHandler(Ex)) FChunk.FError = Ex;

				FSucceeded = false;
			}

			if (FOnFinish != null)
				FOnFinish(this);
			// Drops the chunk reference after finishing, since the thread frees itself on
			// terminate.
			FChunk = null;
		}

		/// <summary>
		/// Created suspended, so the thread does nothing until TElFTPSTransferChunk.Run calls
		/// Resume.
		/// </summary>
		public TElFTPSTransferThread(TElFTPSTransferChunk Chunk) : base(true)
		{
			FChunk = Chunk;
			FSucceeded = false;
		}

		public TElFTPSTransferThread(bool CreateSuspended) : base(CreateSuspended)
		{
			
		}

		// [----------- Event accessors -----------]
		public event TNotifyEvent OnFinish
		{
			add
			{
				FOnFinish = (TNotifyEvent)Delegate.Combine(FOnFinish, value);
			}
			remove
			{
				FOnFinish = (TNotifyEvent)Delegate.Remove(FOnFinish, value);
			}
		}

		// A function to get the metaclass instance
		public override TElThread.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public new class MetaClass : TElThread.MetaClass
		{
			internal static readonly MetaClass fInstance;

			public MetaClass()
			{
				
			}

			public new static MetaClass Instance 
			{ 				
				get 
				{ 
					return fInstance; 
				} 
			}

			public override Type ActualType 
			{
				get
				{
					return typeof(TElFTPSTransferThread);
				}
			}

			static MetaClass()
			{
				fInstance = new MetaClass();
			}	

			#region Forwarding methods
			public object @new(TElFTPSTransferChunk Chunk)
			{
				return new TElFTPSTransferThread(Chunk);
			}

			public override object @new(bool CreateSuspended)
			{
				return new TElFTPSTransferThread(CreateSuspended);
			}
			#endregion
		}
	}
}
