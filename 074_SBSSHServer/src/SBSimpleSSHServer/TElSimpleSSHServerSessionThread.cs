using System;
using System.Collections;
using SBUtils;
using SBSocket;
using SBThreading;
using SBSSHCommon;
using SBSSHKeyStorage;
using SBSSHServer;
using SBSSHHandlers;

namespace SBSimpleSSHServer
{
	public delegate void TSBSimpleSSHServerBeforeNewConnectionEvent(System.Object Sender, string RemoteAddress, int RemotePort, ref bool Reject);

	public delegate void TSBSimpleSSHServerNewConnectionEvent(System.Object Sender, TElSimpleSSHServerSessionThread Session);

	/// <summary>
	/// One connection of the simple server: an SSH server engine over the accepted socket, set
	/// up from the owner (its keys, its users, what it allows, its events), read until the client
	/// leaves or a timeout passes; subsystems run in threads of their own.
	/// </summary>
	public class TElSimpleSSHServerSessionThread : TElThread
	{
		protected internal TElSimpleSSHServer FOwner;
		protected internal TElSSHServer FSSHServer;
		protected internal TElSocket FSocket;
		protected internal ArrayList FSubsystems = new ArrayList();
		/// <summary>The sockets listening for server (remote) forwardings, by "address:port".</summary>
		protected internal Hashtable FForwardings = new Hashtable();
		protected internal TNotifyEvent FOnSessionTerminate;
		protected internal volatile bool FSocketClosed;

		public TElSimpleSSHServerSessionThread() : base(true)
		{
		}

		public TElSimpleSSHServer Owner { get => FOwner; set => FOwner = value; }
		public TElSocket Socket { get => FSocket; set => FSocket = value; }
		public TElSSHServer SSHServer => FSSHServer;
		public int SessionTimeout { get; set; }
		public int HandshakeTimeout { get; set; }
		public event TNotifyEvent OnSessionTerminate { add => FOnSessionTerminate += value; remove => FOnSessionTerminate -= value; }

		protected virtual TElSSHServer CreateServer() => new TElSSHServer();

		/// <summary>
		/// Opens the engine over the socket (Open, with its licence check).
		/// </summary>
		protected virtual void OpenServer() => FSSHServer.Open();

		/// <summary>
		/// The engine, set up from the owner.
		/// </summary>
		protected internal virtual void SetupServer()
		{
			TElSimpleSSHServer O = FOwner;
			FSSHServer = CreateServer();
			FSSHServer.KeyStorage = O.FKeyStorage != null && O.FKeyStorage.Count > 0 ? O.FKeyStorage : O.FInternalKeyStorage;
			FSSHServer.AuthenticationTypes = O.FAuthenticationTypes;
			if (!string.IsNullOrEmpty(O.FSoftwareName))
				FSSHServer.SoftwareName = O.FSoftwareName;
			FSSHServer.OnSend += (S, Buffer) =>
			{
				int Pos = 0, Written = 0;
				while (!FSocketClosed && Pos < Buffer.Length && FSocket.Send(Buffer, Pos, Buffer.Length - Pos, ref Written) == 0 && Written > 0)
					Pos += Written;
			};
			FSSHServer.OnReceive += (object S, ref byte[] Buffer, int MaxSize, out int Written) =>
			{
				Written = 0;
				if (FSocket.Receive(ref Buffer, MaxSize, ref Written) != 0 || Written == 0)
					FSocketClosed = true;
			};
			FSSHServer.OnAuthPassword += (object S, string User, string Password, ref bool Accept, ref bool Change) =>
			{
				if (O.FOnAuthPassword != null)
					O.FOnAuthPassword(this, User, Password, ref Accept, ref Change);
				else
				{
					TElSSHUser U = FindUser(User);
					Accept = U != null && !string.IsNullOrEmpty(U.Password) && U.Password == Password;
				}
			};
			FSSHServer.OnAuthPublicKey += (object S, string User, TElSSHKey Key, ref bool Accept) =>
			{
				if (O.FOnAuthPublicKey != null)
					O.FOnAuthPublicKey(this, User, Key, ref Accept);
				else
				{
					TElSSHUser U = FindUser(User);
					Accept = U != null && U.Keys != null && U.Keys.IndexOf(Key) >= 0;
				}
			};
			FSSHServer.OnBeforeOpenShell += (object S, TElSSHTunnelConnection C, ref bool Accept) =>
			{
				Accept = O.FAllowShell;
				O.FOnBeforeOpenShell?.Invoke(this, C, ref Accept);
			};
			FSSHServer.OnBeforeOpenCommand += (object S, TElSSHTunnelConnection C, string Command, ref bool Accept) =>
			{
				Accept = O.FAllowCommand;
				O.FOnBeforeOpenCommand?.Invoke(this, C, Command, ref Accept);
			};
			// the public-key subsystem (GetInternalSubsystem) is offered when the host answers its requests
			if (O.FOnPubKeyAdd != null || O.FOnPubKeyRemove != null || O.FOnPubKeyList != null)
			{
				FSSHServer.AllowedSubsystems.Add("publickey");
				FSSHServer.AllowedSubsystems.Add("publickey@vandyke.com");
			}
			FSSHServer.OnBeforeOpenSubsystem += (object S, string Subsystem, TElSSHTunnelConnection C, ref bool Accept) =>
			{
				Accept = FSSHServer.AllowedSubsystems.IndexOf(Subsystem) >= 0;
				O.FOnBeforeOpenSubsystem?.Invoke(this, Subsystem, C, ref Accept);
			};
			FSSHServer.OnBeforeOpenSession += (object S, ref bool Accept) =>
			{
				Accept = true;
				O.FOnBeforeOpenSession?.Invoke(this, ref Accept);
			};
			FSSHServer.OnBeforeOpenClientForwarding += (object S, string DestHost, int DestPort, string SrcHost, int SrcPort, ref bool Accept) =>
			{
				Accept = O.FAllowClientForwarding;
				O.FOnBeforeOpenClientForwarding?.Invoke(this, DestHost, DestPort, SrcHost, SrcPort, ref Accept);
			};
			FSSHServer.OnOpenClientForwarding += (S, C, DestHost, DestPort, SrcHost, SrcPort) =>
			{
				if (O.FOnOpenClientForwarding != null)
					O.FOnOpenClientForwarding(this, C, DestHost, DestPort, SrcHost, SrcPort);
				else
					StartSubsystem(new SBSSHForwardingHandlers.TElClientTCPForwardingSSHSubsystemHandler(C, true) { Host = DestHost, Port = DestPort }, C);
			};
			FSSHServer.OnServerForwardingRequest += (object S, string Address, int Port, ref bool Accept, ref int RealPort) =>
			{
				Accept = O.FAllowServerForwarding;
				O.FOnServerForwardingRequest?.Invoke(this, Address, Port, ref Accept, ref RealPort);
				if (Accept)
					Accept = ListenForwarded(Address, Port, ref RealPort);
			};
			FSSHServer.OnOpenServerForwarding += (S, C) =>
			{
				if (O.FOnOpenServerForwarding != null)
					O.FOnOpenServerForwarding(this, C);
				else
					StartSubsystem(new SBSSHForwardingHandlers.TElServerTCPForwardingSSHSubsystemHandler(C, true) { Socket = (TElSocket)C.Data }, C);
			};
			FSSHServer.OnServerForwardingFailed += (S, Data) =>
			{
				((TElSocket)Data).Close(true);
				O.FOnServerForwardingFailed?.Invoke(this, Data);
			};
			FSSHServer.OnServerForwardingCancel += (S, Address, Port) =>
			{
				lock (FForwardings)
				{
					(FForwardings[Address + ":" + Port] as TElSocket)?.Close(true);
					FForwardings.Remove(Address + ":" + Port);
				}
				O.FOnServerForwardingCancel?.Invoke(this, Address, Port);
			};
			FSSHServer.OnOpenShell += (S, C) => O.FOnOpenShell?.Invoke(this, C);
			FSSHServer.OnOpenCommand += (S, C, Command) => O.FOnOpenCommand?.Invoke(this, C, Command);
			FSSHServer.OnOpenSession += (S, C) => O.FOnOpenSession?.Invoke(this, C);
			FSSHServer.OnOpenSubsystem += (S, C, Subsystem) =>
			{
				TElSSHSubsystemThread T = GetInternalSubsystem(C, Subsystem);
				if (T != null)
					StartSubsystem(T);
				else
					O.FOnOpenSubsystem?.Invoke(this, C, Subsystem);
			};
			FSSHServer.OnAuthAttempt += (object S, string User, int AuthType, ref bool Accept) => O.FOnAuthAttempt?.Invoke(this, User, AuthType, ref Accept);
			FSSHServer.OnAuthFailed += (S, AuthType) => O.FOnAuthFailed?.Invoke(this, AuthType);
			FSSHServer.OnError += (S, Code) => O.FOnError?.Invoke(this, Code);
			FSSHServer.OnOpenConnection += S => O.FOnOpenConnection?.Invoke(this);
			FSSHServer.OnCloseConnection += S => O.FOnCloseConnection?.Invoke(this);
		}

		TElSSHUser FindUser(string Name)
		{
			FOwner.Users.Lock();
			try
			{
				return FOwner.Users.FindSSHUser(Name);
			}
			finally
			{
				FOwner.Users.Unlock();
			}
		}

		/// <summary>
		/// The handler thread of a subsystem the session serves itself (the public-key subsystem
		/// here), or null.
		/// </summary>
		protected internal virtual TElSSHSubsystemThread GetInternalSubsystem(TElSSHTunnelConnection Conn, string Subsystem)
		{
			if (Subsystem != "publickey" && Subsystem != "publickey@vandyke.com")
				return null;
			var Handler = new SBSSHPubKeyHandler.TElPublicKeySSHSubsystemHandler(Conn, true);
			TElSimpleSSHServer O = FOwner;
			var Server = Handler.Server;
			if (O.FOnPubKeyAdd != null) Server.OnAdd += O.FOnPubKeyAdd;
			if (O.FOnPubKeyRemove != null) Server.OnRemove += O.FOnPubKeyRemove;
			if (O.FOnPubKeyList != null) Server.OnList += O.FOnPubKeyList;
			if (O.FOnPubKeyListAttributes != null) Server.OnListAttributes += O.FOnPubKeyListAttributes;
			if (O.FOnPubKeyAttributeSupported != null) Server.OnAttributeSupported += O.FOnPubKeyAttributeSupported;
			if (O.FOnPubKeyOpen != null) Server.OnOpen += O.FOnPubKeyOpen;
			if (O.FOnPubKeyClose != null) Server.OnClose += O.FOnPubKeyClose;
			if (O.FOnPubKeyError != null) Server.OnError += O.FOnPubKeyError;
			if (O.FOnPubKeyStatus != null) Server.OnStatus += O.FOnPubKeyStatus;
			return new TElSSHSubsystemThread(Handler, Conn, true);
		}

		/// <summary>
		/// Listens on Address and Port for a server (remote) forwarding; each connection accepted
		/// there goes to the client in a forwarded-tcpip channel, its socket in the channel's Data.
		/// </summary>
		protected bool ListenForwarded(string Address, int Port, ref int RealPort)
		{
			var L = new TElSocket { SocketType = TElSocketType.istStream };
			// "" is every address; a name that can't be resolved is refused, not taken as that
			L.ListenBinding.LocalIntfAddress = Address == "" ? "" : L.IPFromHost(Address, false);
			L.ListenBinding.Port = Port;
			if (Address != "" && L.ListenBinding.LocalIntfAddress == "" || L.Bind() != 0 || L.Listen() != 0)
				return false;
			int Bound = RealPort = L.BoundPort;
			lock (FForwardings)
				FForwardings[Address + ":" + Bound] = L;
			new System.Threading.Thread(() =>
			{
				try
				{
					while (!FSocketClosed && L.State == TSBSocketState.ssListening)
					{
						TElSocket N = null;
						if (L.Accept(250, ref N) == 0 && N != null)
							FSSHServer.OpenServerForwarding(Address, Bound, N.RemoteAddress, 0, N);
					}
				}
				catch (Exception)
				{
					// the forwarding was cancelled or the session closed while accepting
				}
				L.Close(true);
			}) { IsBackground = true }.Start();
			return true;
		}

		protected void StartSubsystem(TElCustomSSHSubsystemHandler Handler, TElSSHTunnelConnection Conn) => StartSubsystem(new TElSSHSubsystemThread(Handler, Conn, true));

		protected void StartSubsystem(TElSSHSubsystemThread Thread)
		{
			lock (FSubsystems)
				FSubsystems.Add(Thread);
			Thread.Resume();
		}

		protected override void Execute()
		{
			try
			{
				OpenServer();
				DateTime Started = DateTime.UtcNow, LastData = DateTime.UtcNow;
				while (!Terminated && !FSocketClosed && FSSHServer.Active)
				{
					if (FSocket.CanReceive(250))
					{
						FSSHServer.DataAvailable();
						LastData = DateTime.UtcNow;
					}
					if (HandshakeTimeout > 0 && FSSHServer.Username == "" && (DateTime.UtcNow - Started).TotalMilliseconds > HandshakeTimeout)
						break;
					if (SessionTimeout > 0 && (DateTime.UtcNow - LastData).TotalMilliseconds > SessionTimeout)
						break;
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
			}
			finally
			{
				lock (FSubsystems)
					foreach (TElSSHSubsystemThread T in FSubsystems)
						T.Handler?.Terminate();
				lock (FForwardings)
					foreach (TElSocket L in FForwardings.Values)
						L.Close(true);
				FSocketClosed = true;
				FSocket.Close(true);
				FOnSessionTerminate?.Invoke(this);
			}
		}

		public class MetaClass : TElThread.MetaClass
		{
			public override Type ActualType => typeof(TElSimpleSSHServerSessionThread);
		}
	}

	/// <summary>
	/// Listens on the owner's host and port and hands each accepted socket to the owner.
	/// </summary>
	public class TElSimpleSSHServerListeningThread : TElThread
	{
		protected TElSocket FSocket;

		public TElSimpleSSHServerListeningThread(bool CreateSuspended) : base(CreateSuspended)
		{
		}

		public TElSimpleSSHServer Owner { get; set; }

		protected override void Execute()
		{
			FSocket = new TElSocket { SocketType = TElSocketType.istStream, UseIPv6 = Owner.UseIPv6 };
			FSocket.ListenBinding.LocalIntfAddress = Owner.Host;
			FSocket.ListenBinding.Port = Owner.Port;
			if (FSocket.Bind() != 0 || FSocket.Listen() != 0)
				throw new SBSSHCommon.EElSSHError(SBSSHForwarding.__Global.ERROR_SSH_TCP_BIND_FAILED, "Failed to bind server socket");
			try
			{
				while (!Terminated)
				{
					TElSocket NewSocket = null;
					FSocket.Accept(250, ref NewSocket);
					if (NewSocket == null)
						continue;
					bool Reject = false;
					Owner.HandleNewConnection(NewSocket, ref Reject);
					if (Reject)
						NewSocket.Close(true);
				}
			}
			finally
			{
				FSocket.Close(true);
			}
		}
	}

	public static class __Global
	{
		/// <summary>
		/// Ends the session threads of List and waits for them.
		/// </summary>
		public static void TerminateThreadList(ArrayList List, SBSharedResource.TElSharedResource Access)
		{
			object[] Threads;
			Access.WaitToRead();
			try
			{
				Threads = List.ToArray();
			}
			finally
			{
				Access.Done();
			}
			foreach (TElThread T in Threads)
				T.Terminate();
			foreach (TElThread T in Threads)
				T.WaitFor();
		}
	}
}
