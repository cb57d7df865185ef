using SBSSHCommon;
using SBSSHHandlers;
using global::System;
using SBSSHKeyStorage;
using SBSSHPubKeyServer;
using SBSSHPubKeyCommon;
using SBSharedResource;



namespace SBSSHPubKeyHandler
{
	/// <summary>
	/// Represents SSH PublicKey subsystem handler.
	/// <para>
	/// This component serves the public key subsystem of a single SSH session on the server side.
	/// It passes the data received through the channel to the associated TElSSHPublicKeyServer
	/// and sends its responses back to the channel.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="TElCustomSSHSubsystemHandler">TElCustomSSHSubsystemHandler</seealso>
	public class TElPublicKeySSHSubsystemHandler : TElCustomSSHSubsystemHandler
	{
		/// <summary>
		/// Class reference for TElPublicKeySSHSubsystemHandler component.
		/// </summary>
		public class MetaClass : TElCustomSSHSubsystemHandler.MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			new public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			/// <inheritdoc cref="System.Object.GetType()"/>
			override public Type ActualType {
				get
				{
					return typeof(TElPublicKeySSHSubsystemHandler);
				}
			}

			/// <summary>
			/// Creates a new instance of the TElPublicKeySSHSubsystemHandler component.
			/// </summary>
			/// <returns>Initialized instance of TElPublicKeySSHSubsystemHandler.</returns>
			override public object @new()
            {
				return new TElPublicKeySSHSubsystemHandler();
            }

			/// <summary>
			/// Creates a new instance of the TElPublicKeySSHSubsystemHandler component.
			/// </summary>
			/// <param name="Connection">The associated <see cref="SBSSHCommon.TElSSHTunnelConnection">TElSSHTunnelConnection</see> component.</param>
			/// <param name="Delayed">True to create subsystem handler in a delayed mode, false to run it instantly.</param>
			/// <returns>Initialized instance of TElPublicKeySSHSubsystemHandler.</returns>
			override public object @new(TElSSHTunnelConnection Connection, bool Delayed)
			{
				return new TElPublicKeySSHSubsystemHandler(Connection, Delayed);
			}
			/// <summary>
			/// Creates a new instance of the TElPublicKeySSHSubsystemHandler component that uses the specified public key server.
			/// </summary>
			/// <param name="Connection">The associated <see cref="SBSSHCommon.TElSSHTunnelConnection">TElSSHTunnelConnection</see> component.</param>
			/// <param name="Delayed">True to create subsystem handler in a delayed mode, false to run it instantly.</param>
			/// <param name="AServer">The public key server that processes the subsystem requests.</param>
			/// <returns>Initialized instance of TElPublicKeySSHSubsystemHandler.</returns>
			public virtual object @new(TElSSHTunnelConnection Connection, bool Delayed, TElSSHPublicKeyServer AServer)
			{
				return new TElPublicKeySSHSubsystemHandler(Connection, Delayed, AServer);
			}

		}

		/// <summary>
		/// Server that carries the subsystem protocol. Initialize creates one when none was passed
		/// in, so it is never null after construction unless Initialize throws.
		/// </summary>
		protected TElSSHPublicKeyServer FServer;
		/// <summary>
		/// Ownership flag for FServer; none of the code shown here reads or sets it.
		/// </summary>
		protected bool FServerOwned;

		/// <summary>
		/// Pull callback for the public key server: it copies MaxSize bytes from the input spool
		/// into the start of Buffer, waiting for those that have not come yet (the server asks for
		/// a whole field, which may come in several channel messages); Written is less only when
		/// the channel closes or the handler is terminated.
		/// </summary>
		private void PubKeyServerReceive(Object Sender, ref byte[] Buffer, int MaxSize, ref int Written)
		{
			for (Written = 0; Written < MaxSize && !Terminated() && Connected; )
				if ((Written += ReceiveData(ref Buffer, Written, MaxSize - Written)) < MaxSize)
					WaitForInputData(100);
		}

		/// <summary>
		/// Push callback: the server's responses go straight to the channel, and they are dropped
		/// without error once the handler is no longer connected.
		/// </summary>
		private void PubKeyServerSend(Object Sender, byte[] Buffer, int Offset, int Size)
		{
			SendData(Buffer, Offset, Size);
		}


		/// <summary>
		/// Synchronous loop. It wakes at least every 100 ms so that a termination request or a
		/// dropped connection is noticed even when no data arrives.
		/// </summary>
		protected override void Execute()
		{
			while (!Terminated() && Connected)
			{
				// The return value is ignored because the spool length is checked again below; a
				// timeout simply leads to a new round of the loop.
				WaitForInputData(100);

				// Checked again after the wait because the connection may have closed, or
				// termination may have been requested, while the loop was blocked.
				if ((Terminated() || !Connected))
					break;

				// Keeps calling the server until the spool is drained, since one wake-up can
				// follow several data chunks. If DataAvailable ever consumes nothing, this inner
				// loop does not end.
				while (ReceiveLength() > 0)
					FServer.DataAvailable();
			}
		}

		/// <summary>
		/// This runs from the base constructor, before the body of the three-argument constructor.
		/// A server passed in as AServer is therefore not yet stored here, and a default server is
		/// created and wired up in its place.
		/// </summary>
		protected override void Initialize()
		{
			if (FServer == null)
			{
				// Default server, built when the caller supplied none, so that the subsystem is
				// always served.
				FServer = new TElSSHPublicKeyServer(null);
			}

			if (FServer != null)
			{
				// The events are wired before Open so that anything the server sends or reads
				// while opening already reaches the channel.
				FServer.OnReceive += new TSBSSHPublicKeyReceiveEvent(PubKeyServerReceive);
				FServer.OnSend += new TSBSSHPublicKeySendEvent(PubKeyServerSend);
				FServer.Open();
			}
			else
			{
				throw new EElSSHPublicKeyError("Server was not assigned");
			}
		}

		/// <summary>
		/// Closes the server but does not unhook its events. This override does not call the base
		/// NFinalize, so UnbindConnection is not reached through this path.
		/// </summary>
		protected override void NFinalize()
		{
			if (FServer != null)
				FServer.Close();
		}

		/// <summary>
		/// Unhooks and closes the previous server, then wires OnReceive and OnSend to the new
		/// server and opens it, so that it is connected to the channel.
		/// </summary>
		protected void SetServer(TElSSHPublicKeyServer Value)
		{
			if (FServer != Value)
			{
				if (FServer != null)
				{
					FServer.OnReceive -= new TSBSSHPublicKeyReceiveEvent(PubKeyServerReceive);
					FServer.OnSend -= new TSBSSHPublicKeySendEvent(PubKeyServerSend);
					FServer.Close();
				}
				FServer = Value;
				if (FServer != null)
				{
					FServer.OnReceive += new TSBSSHPublicKeyReceiveEvent(PubKeyServerReceive);
					FServer.OnSend += new TSBSSHPublicKeySendEvent(PubKeyServerSend);
					FServer.Open();
				}
			}
		}

		/// <inheritdoc cref="TElCustomSSHSubsystemHandler.HandlerType"/>
		public override TSBSSHSubsystemHandlerType HandlerType()
		{
			// Synchronous, so Run drives Execute on the caller's thread, and incoming data is
			// spooled instead of being passed to Read.
			return TSBSSHSubsystemHandlerType.shtSynchronous;
		}

		/// <summary>
		/// Creates and initializes an instance of SBSSHPubKeyHandler TElPublicKeySSHSubsystemHandler.
		/// </summary>
		public TElPublicKeySSHSubsystemHandler() : this(null, true) { }

		/// <summary>
		/// Creates and initializes an instance of SBSSHPubKeyHandler TElPublicKeySSHSubsystemHandler.
		/// </summary>
		/// <param name="Connection">Reference to TElSSHTunnelConnection component that should carry forwarded information.</param>
		/// <param name="Delayed">Pass <see cref="SBConstants.Fals">False</see> to start handler instantly, <see cref="SBConstants.Tru">True</see> after manual invocation of the Run() method.</param>
		public TElPublicKeySSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed) : base(Connection, Delayed) { }

		/// <summary>
		/// Creates and initializes an instance of SBSSHPubKeyHandler TElPublicKeySSHSubsystemHandler.
		/// </summary>
		/// <param name="Connection">Reference to TElSSHTunnelConnection component that should carry forwarded information.</param>
		/// <param name="Delayed">Pass <see cref="SBConstants.Fals">False</see> to start handler instantly, <see cref="SBConstants.Tru">True</see> after manual invocation of the Run() method.</param>
		/// <param name="AServer">The public key server that processes the subsystem requests.</param>
		public TElPublicKeySSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed, TElSSHPublicKeyServer AServer) : base(Connection, Delayed)
		{
			// A null AServer keeps the server that Initialize already created. Otherwise this
			// assignment replaces it, and it happens only after Initialize has run.
			if (AServer != null)
				SetServer(AServer);
		}


		/// <summary>
		/// The public key server that processes the subsystem requests.
		/// </summary>
		public TElSSHPublicKeyServer Server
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



		/// <summary>
		/// Gets a value that indicates the class instance which can be used to reference class members, such as constants, variables, classes and methods.
		/// </summary>
		override public TElCustomSSHSubsystemHandler.MetaClass GetMetaClass()
        {
			return MetaClass.fInstance;
		}
	}


} // - namespace
