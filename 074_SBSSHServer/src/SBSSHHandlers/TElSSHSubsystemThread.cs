using SBSSHCommon;

namespace SBSSHHandlers
{
	/// <summary>
	/// Runs a synchronous subsystem handler on a thread of its own; the handler is freed when it
	/// ends.
	/// </summary>
	public class TElSSHSubsystemThread : SBThreading.TElThread
	{
		protected TElCustomSSHSubsystemHandler FHandler;
		protected TElSSHTunnelConnection FConnection;

		public TElSSHSubsystemThread(TElCustomSSHSubsystemHandler Handler, TElSSHTunnelConnection Connection, bool CreateSuspended) : base(true)
		{
			FHandler = Handler;
			FConnection = Connection;
			FreeOnTerminate = true;
			if (!CreateSuspended)
				Resume();
		}

		protected override void Execute()
		{
			try
			{
				FHandler.Run();
			}
			finally
			{
				FHandler.Destroy();
			}
		}

		public TElCustomSSHSubsystemHandler Handler => FHandler;
		public TElSSHTunnelConnection Connection => FConnection;
	}
}
