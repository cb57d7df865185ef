using System;
using System.Collections;
using SBSocket;
using SBThreading;
using SBSSHCommon;
using SBSSHClient;

namespace SBSSHForwarding
{
	/// <summary>
	/// The thread of a forwarding component's connection: it connects to the server, runs the
	/// SSH client over the socket, opens the tunnels once logged in and closes them when the
	/// connection ends; the descendants know how their kind of tunnel forwards.
	/// </summary>
	public abstract class TElSSHForwardingSession : TElThread
	{
		protected internal TElSSHCustomForwarding FOwner;
		protected internal TElSSHClient FClient;
		protected internal TElSocket FSocket;
		protected internal TElSSHClientTunnelList FTunnelList = new TElSSHClientTunnelList();
		protected internal ArrayList FStates = new ArrayList();
		protected internal ArrayList FConnections = new ArrayList();
		protected internal TElCriticalSection FCS = new TElCriticalSection();
		protected internal TElCriticalSection FGuiCS = new TElCriticalSection();
		protected internal TElCriticalSection FStatesCS = new TElCriticalSection();
		protected internal TElCriticalSection FConnListCS = new TElCriticalSection();
		protected internal TElSSHForwardingTunnel FLastFwdTunnel;
		protected internal TElSSHForwardedConnection FLastConn;
		protected internal string FLastStr1, FLastStr2;
		protected internal int FLastInt;
		protected internal bool FLastBool;
		protected internal volatile bool FConnected, FError, FNonFatalError;
		protected internal int FLastError, FLastNonFatalError;
		protected internal bool FFlushCachedData;

		/// <summary>The SSH client of the session, started past the component's own licence check.</summary>
		protected internal class TElSessionClient : TElSSHClient
		{
			internal void Start() => InitializeClient();
		}

		public TElSSHForwardingSession(TElSSHCustomForwarding Owner) : base(true)
		{
			FOwner = Owner;
		}

		public TElSSHForwardingSession(bool CreateSuspended) : base(CreateSuspended)
		{
		}

		protected abstract void Initialize();
		protected abstract void FinalizeSession();
		protected abstract void SessionConnected();
		protected abstract void SessionDisconnected();
		protected abstract void SocketDisconnected();
		protected internal abstract void OpenTunnel(TElSSHForwardingTunnel Tunnel);
		protected internal abstract void InternalCloseTunnel(TElSSHTunnelState State);

		protected virtual void BeforeConnecting()
		{
			if (FOwner.FOnBeforeConnecting != null)
				FOwner.FOnBeforeConnecting(FOwner, FClient, FSocket);
		}

		protected override void Execute()
		{
			Initialize();
			try
			{
				FSocket = new TElSocket { Address = FOwner.Address, Port = FOwner.Port, UseIPv6 = FOwner.FUseIPv6 };
				if (FSocket.Connect(FOwner.SocketTimeout) != 0)
				{
					FLastError = __Global.ERROR_SSH_TCP_CONNECTION_FAILED;
					FError = true;
					return;
				}
				var Client = new TElSessionClient { UserName = FOwner.Username, Password = FOwner.Password, KeyStorage = FOwner.KeyStorage, TunnelList = FTunnelList };
				FClient = Client;
				Client.OnSend += (S, Buffer) =>
				{
					int Pos = 0, Written = 0;
					while (Pos < Buffer.Length && FSocket.Send(Buffer, Pos, Buffer.Length - Pos, ref Written) == 0 && Written > 0)
						Pos += Written;
				};
				Client.OnReceive += (object S, ref byte[] Buffer, int MaxSize, out int Written) =>
				{
					Written = 0;
					if (FSocket.Receive(ref Buffer, MaxSize, ref Written) != 0 || Written == 0)
						Client.Close(true);
				};
				Client.OnKeyValidate += (object S, SBSSHKeyStorage.TElSSHKey Key, ref bool Validate) => FOwner.FOnKeyValidate?.Invoke(FOwner, Key, ref Validate);
				Client.OnError += (S, Code) => FLastError = Code;
				Client.OnAuthenticationSuccess += (S, E) =>
				{
					SessionConnected();
					FConnected = true;
				};
				BeforeConnecting();
				Client.Start();
				while (!Terminated && Client.Active)
					if (FSocket.CanReceive(250))
						Client.DataAvailable();
				if (FConnected)
					SessionDisconnected();
				if (Client.Active)
					Client.Close(false);
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				FError = true;
			}
			finally
			{
				if (!FConnected)
					FError = true;
				FConnected = false;
				FSocket?.Close(false);
				SocketDisconnected();
				FinalizeSession();
			}
		}

		protected internal void DoSynchronize(TThreadMethod Method) => Synchronize(Method);

		protected internal void DoTunnelOpenSync() => FOwner.FOnTunnelOpen?.Invoke(FOwner, FLastFwdTunnel);

		protected internal void DoTunnelCloseSync() => FOwner.FOnTunnelClose?.Invoke(FOwner, FLastFwdTunnel);

		protected internal void DoConnectionOpenSync() => FOwner.FOnConnectionOpen?.Invoke(FOwner, FLastConn);

		protected internal void DoConnectionCloseSync() => FOwner.FOnConnectionClose?.Invoke(FOwner, FLastConn);

		protected internal void AddConnectionToList(TElSSHForwardedConnection Conn)
		{
			FConnListCS.Acquire();
			try
			{
				FConnections.Add(Conn);
			}
			finally
			{
				FConnListCS.Release();
			}
			ConnectionEvent(Conn, DoConnectionOpenSync);
		}

		protected internal void RemoveConnectionFromList(TElSSHForwardedConnection Conn)
		{
			FConnListCS.Acquire();
			try
			{
				if (!FConnections.Contains(Conn))
					return;
				FConnections.Remove(Conn);
			}
			finally
			{
				FConnListCS.Release();
			}
			ConnectionEvent(Conn, DoConnectionCloseSync);
		}

		void ConnectionEvent(TElSSHForwardedConnection Conn, TThreadMethod Method)
		{
			FGuiCS.Acquire();
			try
			{
				FLastConn = Conn;
				DoSynchronize(Method);
			}
			finally
			{
				FGuiCS.Release();
			}
		}

		protected internal void OnConnectionError(TElSSHForwardedConnection Conn, int Error)
		{
			FGuiCS.Acquire();
			try
			{
				if (FOwner.FOnConnectionError != null)
					DoSynchronize(() => FOwner.FOnConnectionError(FOwner, Conn, Error));
			}
			finally
			{
				FGuiCS.Release();
			}
		}

		protected internal void OnClientNonFatalError(object Sender, int Error)
		{
			FGuiCS.Acquire();
			try
			{
				if (FOwner.FOnError != null)
					DoSynchronize(() => FOwner.FOnError(FOwner, Error));
			}
			finally
			{
				FGuiCS.Release();
			}
		}

		public new class MetaClass : TElThread.MetaClass
		{
			public override Type ActualType => typeof(TElSSHForwardingSession);
		}
	}
}
