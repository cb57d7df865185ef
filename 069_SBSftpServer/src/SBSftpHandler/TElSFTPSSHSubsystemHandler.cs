/*
 * Connects an SFTP server engine to one SSH subsystem channel. Initialize takes the server passed
 * to the constructor, or creates and owns one. It then routes the engine's reads and writes
 * through the channel and opens it. Execute polls the channel and lets the engine run while unread
 * bytes remain. NFinalize closes the server and frees it only when owned.
 */
namespace SBSftpHandler
{
	using System;

	using SBUtils;
	using SBSSHCommon;
	using SBSSHHandlers;
	using SBSftpCommon;
	using SBSftpServer;

    public class TElSFTPSSHSubsystemHandler : TElCustomSSHSubsystemHandler
    {
		private string FNewLineConvention;

		private short FVersion;
		private short FVersions;
  
		protected TElSFTPServer FServer;
		/// <summary>
		/// When true, NFinalize frees the server after closing it; Initialize sets it when it
		/// creates the server itself.
		/// </summary>
		protected bool FServerOwned;

		/// <summary>
		/// Example: maxSize 10, first read 4, next read 0 (waits), then 6, so Written reaches 10;
		/// fewer come back only if terminated or disconnected.
		/// </summary>
		private void SftpServerReceive(System.Object sender, 
			ref System.Byte[] Buffer, int maxSize, ref int Written)
		{
			// The engine reads whole fields: waits until maxSize bytes came or the channel ended.
			Written = 0;
			while (Written < maxSize && !Terminated() && Connected)
			{
				// Each read appends at offset Written, so earlier bytes in Buffer are kept.
				int N = ReceiveData(ref Buffer, Written, maxSize - Written);
				Written += N;
				// Nothing arrived, so it waits for input rather than spinning.
				if (N == 0)
					WaitForInputData(100);
			}
		}

		private void SftpServerSend(System.Object sender, 
			System.Byte[] Buffer, int Offset, int size)
		{
			SendData(Buffer, Offset, size);
		}

		/// <summary>
		/// Polling loop: after each wait, DataAvailable is called while ReceiveLength reports
		/// unread bytes, and the engine pulls them through SftpServerReceive.
		/// </summary>
		protected override void Execute()
		{
			while ((!Terminated()) && Connected)
			{
				WaitForInputData(100);
			
				// Checked again after the wait, so a channel closed meanwhile is not processed.
				if (Terminated() || !Connected)
					break;
				
				while ((ReceiveLength() > 0) && (!Terminated()) && (Connected))
				{
					FServer.DataAvailable();
				}
			}
		}

        protected override void Initialize()
		{
			// The base constructor runs this before the server given to the constructor is stored.
			if (FServer == null)
			{
				FServer = GGivenServer;
				GGivenServer = null;
			}
			// No server was given, so a private one is made and marked owned.
			if (FServer == null)
			{
				SetServer(new TElSFTPServer(null));
				FServerOwned = true;
			}

			if (FServer != null)
			{
				// The handlers are attached before Open, so the engine already has channel I/O
				// once opened.
				FServer.OnReceive += new TElSFTPServerReceiveEvent(SftpServerReceive);
				FServer.OnSend += new TElSFTPServerSendEvent(SftpServerSend);
				FServer.Open();
			}
			else
				throw new EElSFTPError("Server was not assigned");
		}

        protected override void NFinalize()
		{
			if (FServer != null)
			{
				FServer.Close();
                if (FServerOwned)
                {
                    // FreeAndNil takes an object reference, so the field passes through tmp and
                    // gets back what FreeAndNil leaves.
                    object tmp = FServer;
                    SBUtils.__Global.FreeAndNil(ref tmp);
                    FServer = (TElSFTPServer)tmp;
                }
			}
		}

		[ThreadStatic]
		static TElSFTPServer GGivenServer;

		/// <summary>Keeps the server given to a constructor for Initialize, which the base constructor calls.</summary>
		static bool Given(TElSFTPServer AServer, bool Delayed)
		{
			// Thread-static, so constructions on other threads don't see this value; Delayed is
			// returned unchanged so the call fits inside the base-constructor argument list.
			GGivenServer = AServer;
			return Delayed;
		}

		protected void SetServer(TElSFTPServer Value)
		{
			// Only the reference is replaced: handlers stay on the old server, ownership is
			// unchanged and the new server is not opened.
			if (FServer != Value)
			{
				FServer = Value;
			}
		}

        public override TSBSSHSubsystemHandlerType HandlerType()
        {
            return TSBSSHSubsystemHandlerType.shtSynchronous;
        }


        public TElSFTPSSHSubsystemHandler()
            : this(null, true)
        {
        }

        public TElSFTPSSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed
			): 
			base(Connection, Delayed)
        {
			FServerOwned = false;
			FVersions = 0x78;
        }

        public TElSFTPSSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed, 
			TElSFTPServer AServer)
			 : 
			base(Connection, Given(AServer, Delayed))
        {
			// A given server is stored again and marked not owned, so NFinalize closes it but does
			// not free it.
			if (AServer != null)
			{
				FServer = AServer;
				FServerOwned = false;
			}
			FVersions = 0x78;
		}

		public short Version
		{
			get
			{
				return FVersion;
			}
		}

		public short Versions
		{
			get
			{
				return FVersions;
			}
			set
			{
				FVersions = value;
			}
		}


		public string NewLineConvention
		{
			get
			{
				return FNewLineConvention;
			}
			set
			{
				FNewLineConvention = value;
			}
		}

		public TElSFTPServer Server
		{
			get
			{
				return FServer;
			}
			set
			{
				SetServer(value);
			}
		}

		public bool ServerOwned
		{
			get
			{
				return FServerOwned;
			}
			set
			{
				FServerOwned = value;
			}
		}

		public class MetaClass : TElCustomSSHSubsystemHandler.MetaClass
		{
			new internal static readonly MetaClass fInstance;
			public MetaClass() : base() { }
			public new static MetaClass Instance { get{ return fInstance; } }
			public override System.Type ActualType { get{return typeof(TElSFTPSSHSubsystemHandler);} }

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override object @new()
			{
				return new TElSFTPSSHSubsystemHandler();
			}

			public override object @new(TElSSHTunnelConnection Connection, bool Delayed)
			{
				return new TElSFTPSSHSubsystemHandler(Connection, Delayed);
			}

			public virtual object @new(TElSSHTunnelConnection Connection, bool Delayed,
				TElSFTPServer AServer)
			{
				return new TElSFTPSSHSubsystemHandler(Connection, Delayed, AServer);
			}
		}

		override public TElCustomSSHSubsystemHandler.MetaClass GetMetaClass() 
		{ 
			return MetaClass.Instance;
		}
	}
}
