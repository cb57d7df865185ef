/*
 * Implements the client side of SSH port forwarding in two sessions. In the local session, each
 * tunnel gets a listening thread, and each socket it accepts becomes a forwarded-connection thread
 * bridged to a channel opened on the SSH tunnel. In the remote session, the tunnel is requested
 * from the server, and each channel the server opens becomes a connection that dials out to the
 * tunnel's destination. Both sessions keep tunnel states in FStates under FStatesCS, connections
 * in FConnections under FConnListCS, and serialize tunnel operations with FCS. User events are
 * raised through DoSynchronize, with FGuiCS held while the shared FLast* fields carry the
 * arguments and results.
 */
using System;
using System.Threading;

namespace SBSSHForwarding
{
	/// <summary>
	/// Local forwarding session: a tunnel counts as active once its listener thread is running, and
	/// it stays active until that thread terminates.
	/// </summary>
	public class TElSSHLocalPortForwardingSession : TElSSHForwardingSession
	{

      /// <summary>
      /// Runs when a listener thread ends and receives that thread as Sender, so the tunnel state
      /// comes from its FState. The finally block must clear FThread even if a handler throws,
      /// because StopListeningThread polls FThread and would otherwise wait forever.
      /// </summary>
      internal void OnServerThreadTerminate(object Sender)
		{
          TElSSHLocalPortForwardingSession self = this;
          TElSSHLocalTunnelState st;
          st = (TElSSHLocalTunnelState)(Sender as TElSSHLPFListeningThread).FState;
          try {
              // FActive is cleared before the events run, so a second termination report for the
              // same state neither raises the close event nor calls DoTunnelClosed again.
              if (st.FActive) {
                  st.FActive = false;
                 if (FOwner != null && FOwner.FOnTunnelClose != null) {
                     // FGuiCS guards FLastFwdTunnel, the field DoTunnelCloseSync reads on the
                     // synchronized thread, so overlapping event raises cannot overwrite each
                     // other's tunnel.
                     FGuiCS.Acquire();
                     try {
                         FLastFwdTunnel = st.FFwdTunnel;
                         self.DoSynchronize(new SBThreading.TThreadMethod(DoTunnelCloseSync));
                     } finally {
                         FGuiCS.Release();
                     }
                 }
                 if (st.FFwdTunnel != null) {
                     st.FFwdTunnel.DoTunnelClosed();
                 }
              }
          } finally {
              st.FThread = null;
          }
      }

      /// <summary>
      /// Runs on the listener thread for each accepted local socket. It builds a self-freeing
      /// connection thread with the owner's and tunnel's settings, registers it, starts it, and
      /// then opens an SSH channel for it.
      /// </summary>
      internal void OnServerThreadAccept(object Sender, SBSocket.TElSocket Socket)
		{
          TElSSHLocalPortForwardingSession self = this;
          TElSSHForwardedConnection conn;
          conn = new TElSSHForwardedConnection(this);
          // The connection frees itself when its thread ends; the session refers to it only
          // through its connection list.
          conn.FreeOnTerminate = true;
          conn.AutoAdjustPriority = FOwner.FAutoAdjustPriority;
          conn.KeepAlivePeriod = FOwner.KeepAlivePeriod;
          conn.Socket = Socket;
          Socket.UseIPv6 = FOwner.FUseIPv6;
          SBSSHCommon.TElLocalPortForwardSSHTunnel tunnel;
          TElSSHLocalTunnelState st;
          // The listener thread passed as Sender carries both the tunnel state and the actually
          // bound port and IP family copied below.
          st = (Sender as TElSSHLPFListeningThread).FState as TElSSHLocalTunnelState;
          conn.FTunnel = st.FFwdTunnel;
         if (st.FFwdTunnel != null) {
             conn.MaxCacheSize = st.FFwdTunnel.MaxCacheSize;
             conn.SocketReadBufSize = st.FFwdTunnel.SocketReadBufSize;
             conn.SocketWriteBufSize = st.FFwdTunnel.SocketWriteBufSize;
         }
          // This is the state's SSH-level tunnel, through which channels are opened, as distinct
          // from the FFwdTunnel settings object.
          tunnel = st.FTunnel;
          conn.FForwardedHost = st.FForwardedHost;
          conn.FForwardedPort = st.FForwardedPort;
          conn.FDestHost = st.FDestHost;
          conn.FDestPort = st.FDestPort;
          conn.FBoundPort = (Sender as TElSSHLPFListeningThread).FBoundPort;
          conn.FForwardedUsingIPv6 = (Sender as TElSSHLPFListeningThread).FUsingIPv6;
          conn.FUseDynamicForwarding = st.FFwdTunnel.FUseDynamicForwarding;
          conn.FResolveDynamicForwardingAddresses = st.FFwdTunnel.FResolveDynamicForwardingAddresses;
          conn.FDynForwardingTunnel = tunnel;
          self.AddConnectionToList(conn);
          // The connection is passed to Open below and comes back as TunnelConnection.Data or Data
          // in OnTunnelOpen, OnTunnelClose and OnTunnelError, which is how those handlers find it.
          conn.Resume();
         // With dynamic forwarding, no channel is opened here; the connection only receives the
         // tunnel in FDynForwardingTunnel.
         if (!conn.FUseDynamicForwarding) {
             FCS.Acquire();
             try {
                 // When ReportRealClientLocationToServer is set, the accepted socket's Address and
                 // Port are passed to Open; otherwise the overload without a source is used. FCS
                 // keeps channel opens from different listener threads from interleaving.
                 if ((FOwner as TElSSHLocalPortForwarding).ReportRealClientLocationToServer) {
                     string srcAddr = Socket.Address;
                     int srcPort = Socket.Port;
                     tunnel.Open(conn, srcAddr, srcPort);
                 } else {
                     (tunnel as SBSSHCommon.TElCustomSSHTunnel).Open(conn);
                 }
             } finally {
                 FCS.Release();
             }
         }
      }

      /// <summary>
      /// Runs once the listener is bound. It reports the bound port to the forwarding tunnel and
      /// records whether IPv6 ended up in use. A null state or null FFwdTunnel is ignored.
      /// </summary>
      internal void OnServerThreadListeningStarted(object Sender)
		{
          TElSSHLocalTunnelState st;
          st = ((Sender as TElSSHLPFListeningThread).FState as TElSSHLocalTunnelState);
          if (st != null && st.FFwdTunnel != null) {
              st.FFwdTunnel.DoTunnelOpened((Sender as TElSSHLPFListeningThread).FBoundPort);
              st.FFwdTunnel.FUsingIPv6 = (Sender as TElSSHLPFListeningThread).FUsingIPv6;
          }
      }

      /// <summary>
      /// The channel for a local connection is open. Storing the tunnel connection in the forwarded
      /// connection links the two sides, and the intercept, if any, is told before data flows.
      /// </summary>
      internal void OnTunnelOpen(object Sender, SBSSHCommon.TElSSHTunnelConnection TunnelConnection)
		{
          (TunnelConnection.Data as TElSSHForwardedConnection).Connection = TunnelConnection;
         if (FOwner != null && FOwner.FIntercept != null) {
             FOwner.FIntercept.ChannelOpen(TunnelConnection.Data as TElSSHForwardedConnection);
         }
      }

      /// <summary>
      /// Data is cleared before ConnClosed, so any later close or error for the same tunnel
      /// connection finds null and does not close the connection twice.
      /// </summary>
      internal void OnTunnelClose(object Sender, SBSSHCommon.TElSSHTunnelConnection TunnelConnection)
		{
          TElSSHForwardedConnection conn;
          conn = (TunnelConnection.Data as TElSSHForwardedConnection);
         if (conn != null) {
             TunnelConnection.Data = null;
             conn.ConnClosed();
         }
      }

      /// <summary>
      /// A channel failure is first reported through OnConnectionError with its code, then the
      /// connection is closed. Data that is not a forwarded connection is ignored.
      /// </summary>
      internal void OnTunnelError(object Sender, int Error, object Data)
		{
          TElSSHLocalPortForwardingSession self = this;
          TElSSHForwardedConnection conn;
          conn = (Data as TElSSHForwardedConnection);
         if (conn != null) {
             self.OnConnectionError(conn, Error);
             conn.ConnClosed();
         }
      }

      /// <summary>
      /// Creates the state, wires the channel handlers, records the state and starts the listener.
      /// If starting throws, DefaultExceptionHandler decides whether to rethrow; otherwise the
      /// error is reported through OnClientNonFatalError with FLastNonFatalError, and both
      /// non-fatal fields are reset.
      /// </summary>
      protected internal override void OpenTunnel(TElSSHForwardingTunnel Tunnel)
		{
          TElSSHLocalPortForwardingSession self = this;
          TElSSHLocalTunnelState st;
          st = new TElSSHLocalTunnelState(Tunnel);
          (st.FTunnel as SBSSHCommon.TElCustomSSHTunnel).TunnelList = FTunnelList;
          (st.FTunnel as SBSSHCommon.TElCustomSSHTunnel).OnOpen += OnTunnelOpen;
          (st.FTunnel as SBSSHCommon.TElCustomSSHTunnel).OnClose += OnTunnelClose;
          (st.FTunnel as SBSSHCommon.TElCustomSSHTunnel).OnError += OnTunnelError;
          st.Import(Tunnel);
          // The state is added before the listener starts, so SessionDisconnected still closes and
          // frees it even when starting fails.
          FStatesCS.Acquire();
          try {
              FStates.Add(st);
          } finally {
              FStatesCS.Release();
          }
         try {
             self.StartListeningThread(st);
             // FActive is set only when StartListeningThread returned without throwing.
             st.FActive = true;
         } catch (Exception E) {
             if (SBUtils.__Global.DefaultExceptionHandler(E)) {
                 throw;
             }
             self.OnClientNonFatalError(this, FLastNonFatalError);
             FNonFatalError = false;
             FLastNonFatalError = 0;
         }
      }

      /// <summary>
      /// Stops the listener first, waiting until its thread has terminated, so no new connections
      /// arrive. It then closes every open channel of the tunnel under FCS.
      /// </summary>
      protected internal override void InternalCloseTunnel(TElSSHTunnelState State)
		{
          TElSSHLocalPortForwardingSession self = this;
          TElSSHLocalTunnelState st;
          st = (State as TElSSHLocalTunnelState);
         if (st.FThread != null) {
             self.StopListeningThread(st);
         }
          FCS.Acquire();
          try {
              int i;
              for (i = 0; i <= st.FTunnel.ConnectionCount - 1; i++) {
                  st.FTunnel.get_Connections(i).Close(false);
              }
          } finally {
              FCS.Release();
          }
      }
		// called within synchronized code
		
		protected internal void DoConnectionSocksAuthMethodChooseSync()
		{
			(FOwner as TElSSHLocalPortForwarding).FOnConnectionSocksAuthMethodChoose(FOwner, FLastConn, FLastAuthMethods, ref FLastAuthMethod, ref FLastBool);
		}
		
		/// <summary>
		/// Runs on the synchronized thread. Its arguments and result travel through FLastConn,
		/// FLastStr1, FLastStr2 and FLastBool, which DoConnectionSocksAuthPassword fills and reads
		/// back. No null check is made here because the caller only synchronizes when the event is
		/// assigned.
		/// </summary>
		protected internal void DoConnectionSocksAuthPasswordSync()
		{
			(FOwner as TElSSHLocalPortForwarding).FOnConnectionSocksAuthPassword(FOwner, FLastConn, FLastStr1, FLastStr2, ref FLastBool);
		}
		
		/// <summary>
		/// Same pattern as the password variant: FLastStr1 and FLastInt carry the requested host
		/// and port, and FLastBool carries the allow flag back.
		/// </summary>
		protected internal void DoConnectionSocksConnectSync()
		{
			(FOwner as TElSSHLocalPortForwarding).FOnConnectionSocksConnect(FOwner, FLastConn, FLastStr1, FLastInt, ref FLastBool);
		}
		
		/// <summary>
		/// Lets the owner's handler pick a SOCKS authentication method. The offered methods are
		/// copied element by element into FLastAuthMethods; for example {0, 2} gives length 2 and
		/// the loop runs i = 0 and 1, while null gives length 0, stop = -1, and no copy. Without a
		/// handler, AuthMethod and Cancel stay unchanged.
		/// </summary>
		protected internal void DoConnectionSocksAuthMethodChoose(TElSSHForwardedConnection Conn, int[] AuthMethods, ref int AuthMethod, ref bool Cancel)
		{
			TElSSHLocalPortForwardingSession self = this;
			if ((FOwner as TElSSHLocalPortForwarding).FOnConnectionSocksAuthMethodChoose != null)
			{
				FGuiCS.Acquire();
				try
				{
					FLastConn = Conn;
					SBUtils.__Global.SetLength(ref FLastAuthMethods, (AuthMethods != null ? AuthMethods.Length : 0));
					int i = 0;
					int stop = (FLastAuthMethods != null ? FLastAuthMethods.Length : 0) - 1;
					if (i <= stop)
					{
						do
						{
							FLastAuthMethods[i] = AuthMethods[i];
							i++;
						} while (i != stop + 1);
					}
					FLastAuthMethod = AuthMethod;
					FLastBool = Cancel;
					// The results are read back right after this call, so it relies on
					// DoSynchronize returning only after the handler has run. FGuiCS stays held
					// until then, so the FLast* fields cannot be overwritten in between.
					self.DoSynchronize(new SBThreading.TThreadMethod(DoConnectionSocksAuthMethodChooseSync));
					AuthMethod = FLastAuthMethod;
					Cancel = FLastBool;
				}
				finally
				{
					FGuiCS.Release();
				}
			}
		}
		
		/// <summary>
		/// Asks the owner's handler whether to accept SOCKS username and password credentials;
		/// Accept keeps its incoming value when no handler is assigned.
		/// </summary>
		protected internal void DoConnectionSocksAuthPassword(TElSSHForwardedConnection Conn, string Username, string Password, ref bool Accept)
		{
			TElSSHLocalPortForwardingSession self = this;
			if ((FOwner as TElSSHLocalPortForwarding).FOnConnectionSocksAuthPassword != null)
			{
				FGuiCS.Acquire();
				try
				{
					FLastConn = Conn;
					FLastStr1 = Username;
					FLastStr2 = Password;
					FLastBool = Accept;
					self.DoSynchronize(new SBThreading.TThreadMethod(DoConnectionSocksAuthPasswordSync));
					Accept = FLastBool;
				}
				finally
				{
					FGuiCS.Release();
				}
			}
		}
		
		/// <summary>
		/// Asks the owner's handler whether a SOCKS connect to DestHost:DestPort is allowed; Allow
		/// keeps its incoming value when no handler is assigned.
		/// </summary>
		protected internal void DoConnectionSocksConnect(TElSSHForwardedConnection Conn, string DestHost, int DestPort, ref bool Allow)
		{
			TElSSHLocalPortForwardingSession self = this;
			if ((FOwner as TElSSHLocalPortForwarding).FOnConnectionSocksConnect != null)
			{
				FGuiCS.Acquire();
				try
				{
					FLastConn = Conn;
					FLastStr1 = DestHost;
					FLastInt = DestPort;
					FLastBool = Allow;
					self.DoSynchronize(new SBThreading.TThreadMethod(DoConnectionSocksConnectSync));
					Allow = FLastBool;
				}
				finally
				{
					FGuiCS.Release();
				}
			}
		}
		
		protected override void Initialize()
		{
		}
		
		protected override void FinalizeSession()
		{
		}
		
		protected override void BeforeConnecting()
		{
			base.BeforeConnecting();
		}
		
		/// <summary>
		/// Opens each AutoOpen tunnel in index order; with zero tunnels, stop is -1 and the guard
		/// skips the loop. OpenTunnel absorbs errors that DefaultExceptionHandler does not rethrow,
		/// so one failing tunnel does not stop the others.
		/// </summary>
		protected override void SessionConnected()
		{
			int i;
			int stop = FOwner.TunnelCount - 1;
			i = 0;
			if (i <= stop)
			{
				do
				{
					if (FOwner.get_Tunnels(i).AutoOpen)
						OpenTunnel(FOwner.get_Tunnels(i));
					i++;
				} while (i != stop + 1);
			}
		}
		
		/// <summary>
		/// First asks every connection to start terminating, flushing cached data if
		/// FFlushCachedData is set. It then closes, frees and forgets every tunnel state. The two
		/// locks are taken one after the other, never nested.
		/// </summary>
		protected override void SessionDisconnected()
		{
			int i;
			TElSSHTunnelState st;
			FConnListCS.Acquire();
			try
			{
				int stop = FConnections.Count - 1;
				i = 0;
				if (i <= stop)
				{
					do
					{
						(FConnections[i] as TElSSHForwardedConnection).StartTermination(FFlushCachedData);
						i++;
					} while (i != stop + 1);
				}
			}
			finally
			{
				FConnListCS.Release();
			}
			FStatesCS.Acquire();
			try
			{
				int stop = FStates.Count - 1;
				i = 0;
				if (i <= stop)
				{
					do
					{
						st = (FStates[i] as TElSSHTunnelState);
						InternalCloseTunnel(st);
						object stateobj = st;
						// FreeAndNil takes a ref object, so the state goes through an object-typed
						// temporary and is cast back, which leaves st null.
						SBUtils.__Global.FreeAndNil(ref stateobj);
						st = (TElSSHTunnelState)stateobj;
						i++;
					} while (i != stop + 1);
				}
				FStates.Clear();
			}
			finally
			{
				FStatesCS.Release();
			}
		}
		
		protected override void SocketDisconnected()
		{
		}
		
		/// <summary>
		/// Creates a listener for the state's forwarded host, port and IP family, links thread and
		/// state both ways, then polls every 10 ms until listening starts, a session or non-fatal
		/// error is flagged, or SocketTimeout elapses. A timeout of zero or less waits without
		/// limit.
		/// </summary>
		protected void StartListeningThread(TElSSHLocalTunnelState State)
		{
			TElSSHLocalPortForwardingSession self = this;
			
			uint StartTime;
			int Timeout;
			
			TElSSHLPFListeningThread thread = new TElSSHLPFListeningThread(this, State.FForwardedHost, State.FForwardedPort, State.FForwardedUseIPv6);
			thread.OnAccept += OnServerThreadAccept;
			thread.OnListeningStarted += OnServerThreadListeningStarted;
			thread.FState = State;
			thread.FreeOnTerminate = true;
			// FThread is set before Resume, so StopListeningThread and the terminate handler can
			// see the thread from the moment it runs.
			State.FThread = thread;
			Timeout = FOwner.SocketTimeout;
			StartTime = SBUtils.__Global.GetTickCount();
			thread.Resume();
			FLastNonFatalError = 0;
			while (!FError && !FNonFatalError && !thread.FListeningStarted)
			{
				Thread.Sleep(10);
				// The tick difference is taken in unsigned arithmetic, so it stays correct across
				// counter wraparound. For example, a start of 0xFFFFFF00 and a current tick of
				// 0x100 give 0x200, that is 512 ms. When the timeout passes, the listener is
				// stopped and the wait ends without throwing.
				if (Timeout > 0 && unchecked((int)(SBUtils.__Global.GetTickCount() - StartTime)) > Timeout)
				{
					self.StopListeningThread(State);
					break;
				}
			}
			// A non-fatal error during listening becomes an exception, which OpenTunnel catches
			// and reports with FLastNonFatalError.
			if (FNonFatalError)
			{
				FNonFatalError = false;
				throw new EElSSHForwardingError("Listen error");
			}
			if (FOwner != null && FOwner.FOnTunnelOpen != null)
			{
				FGuiCS.Acquire();
				try
				{
					FLastFwdTunnel = State.FFwdTunnel;
					self.DoSynchronize(new SBThreading.TThreadMethod(DoTunnelOpenSync));
				}
				finally
				{
					FGuiCS.Release();
				}
			}
		}
		
		/// <summary>
		/// Asks the thread to terminate, then blocks in 100 ms steps until OnServerThreadTerminate
		/// clears FThread. There is no timeout, so the caller waits as long as the thread takes to
		/// end.
		/// </summary>
		protected void StopListeningThread(TElSSHLocalTunnelState State)
		{
			if (State.FThread != null)
			{
				State.FThread.Terminate();
				while (State.FThread != null)
				{
					Thread.Sleep(100);
				}
			}
		}

      public override SBThreading.TElThread.MetaClass GetMetaClass()
      {
          return TElSSHLocalPortForwardingSession.MetaClass.Instance;
      }

      public TElSSHLocalPortForwardingSession(TElSSHCustomForwarding Owner) : 
          base(Owner)
		{
			
		}
		
		public TElSSHLocalPortForwardingSession(bool CreateSuspended) : 
			base(CreateSuspended)
		{
			
		}

      public new class MetaClass : TElSSHForwardingSession.MetaClass
      {

          internal static readonly MetaClass fInstance;

          public MetaClass() : 
              base()
          {
          }

          public static MetaClass Instance
          {
              get
              {
                  return fInstance;
              }
          }

          public override System.Type ActualType
          {
              get
              {
                  return typeof(TElSSHLocalPortForwardingSession);
              }
          }

          static MetaClass()
          {
			  fInstance = new SBSSHForwarding.TElSSHLocalPortForwardingSession.MetaClass();
          }

          public override object @new(bool CreateSuspended)
          {
              return new TElSSHLocalPortForwardingSession(CreateSuspended);
          }

          public object @new(TElSSHCustomForwarding Owner)
          {
              return new TElSSHLocalPortForwardingSession(Owner);
          }

      }

      /// <summary>
      /// Hand-off copy of the offered SOCKS methods and the chosen method for
      /// DoConnectionSocksAuthMethodChooseSync, guarded by FGuiCS.
      /// </summary>
      internal int[] FLastAuthMethods;
		internal int FLastAuthMethod;
	}

	/// <summary>
	/// Remote forwarding session: the server listens. A tunnel becomes active only when its setup
	/// succeeds, and each channel the server opens is turned into a connection that connects
	/// outward.
	/// </summary>
	public class TElSSHRemotePortForwardingSession : TElSSHForwardingSession
	{

      /// <summary>
      /// Runs when the server opens a channel on a remote tunnel. It builds a self-freeing
      /// connection with the tunnel's settings and destination, links both sides, and registers the
      /// connection. The intercept is told before the connection thread starts.
      /// </summary>
      private void OnTunnelOpen(object Sender, SBSSHCommon.TElSSHTunnelConnection TunnelConnection)
		{
          TElSSHRemotePortForwardingSession self = this;
          TElSSHForwardedConnection conn;
          conn = new TElSSHForwardedConnection(this);
          conn.FTunnel = self.FindStateByTunnel((Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel)).FFwdTunnel;
         if (conn.FTunnel != null) {
             conn.MaxCacheSize = conn.FTunnel.MaxCacheSize;
             conn.SocketReadBufSize = conn.FTunnel.SocketReadBufSize;
             conn.SocketWriteBufSize = conn.FTunnel.SocketWriteBufSize;
         }
          conn.FreeOnTerminate = true;
          conn.AutoAdjustPriority = FOwner.AutoAdjustPriority;
          conn.KeepAlivePeriod = FOwner.KeepAlivePeriod;
          // Unlike local forwarding, no socket is supplied; Host and Port set below name the
          // destination.
          conn.EstablishSocketConnection = true;
          conn.Host = (Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel).ToHost;
          conn.Port = (Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel).ToPort;
          conn.FBoundPort = (Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel).BoundPort;
          conn.FForwardedHost = (Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel).Host;
          conn.FForwardedPort = (Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel).Port;
          conn.FDestHost = (Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel).ToHost;
          conn.FDestPort = (Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel).ToPort;
          conn.UseOwnerProxySettings = (FOwner as TElSSHRemotePortForwarding).UseProxySettingsForForwardedConnections;
          conn.Connection = TunnelConnection;
          // Data lets OnTunnelClose and OnTunnelError find this connection later.
          TunnelConnection.Data = conn;
          self.AddConnectionToList(conn);
         if (FOwner != null && FOwner.FIntercept != null) {
             FOwner.FIntercept.ChannelOpen(conn);
         }
          conn.Resume();
      }

      private void OnTunnelClose(object Sender, SBSSHCommon.TElSSHTunnelConnection TunnelConnection)
		{
          TElSSHForwardedConnection conn;
          conn = (TunnelConnection.Data as TElSSHForwardedConnection);
         if (conn != null) {
             TunnelConnection.Data = null;
             conn.ConnClosed();
         }
      }

      /// <summary>
      /// Unlike the local session, a channel error here closes the connection without calling
      /// OnConnectionError.
      /// </summary>
      private void OnTunnelError(object Sender, int Error, object Data)
		{
          TElSSHForwardedConnection conn;
          conn = (Data as TElSSHForwardedConnection);
         if (conn != null) {
             conn.ConnClosed();
         }
      }

      /// <summary>
      /// Server accepted the forwarding request: the state becomes active, the bound port is
      /// reported to the forwarding tunnel, and the owner's open event runs synchronized with
      /// FLastFwdTunnel as its argument.
      /// </summary>
      private void OnTunnelSetupSucceeded(object Sender)
		{
          TElSSHRemotePortForwardingSession self = this;
          TElSSHTunnelState st;
          st = self.FindStateByTunnel((Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel));
         if (st != null) {
             st.FActive = true;
             if (st.FFwdTunnel != null) {
                 st.FFwdTunnel.DoTunnelOpened((Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel).BoundPort);
             }
             if (FOwner != null && FOwner.FOnTunnelOpen != null) {
                 FGuiCS.Acquire();
                 try {
                     FLastFwdTunnel = st.FFwdTunnel;
                     self.DoSynchronize(new SBThreading.TThreadMethod(DoTunnelOpenSync));
                 } finally {
                     FGuiCS.Release();
                 }
             }
         }
      }

      /// <summary>
      /// Server refused the request: the state stays inactive, a non-fatal error with code 502 is
      /// reported, and the FNonFatalError flag is reset afterwards.
      /// </summary>
      private void OnTunnelSetupFailed(object Sender)
		{
          TElSSHRemotePortForwardingSession self = this;
          TElSSHTunnelState st;
          st = self.FindStateByTunnel((Sender as SBSSHCommon.TElRemotePortForwardSSHTunnel));
         if (st != null) {
             st.FActive = false;
             self.OnClientNonFatalError(this, 502);
             FNonFatalError = false;
         }
      }

      /// <summary>
      /// No listener is involved: the request is sent with Open(null) under FCS, and the result
      /// arrives later through the setup handlers, so FActive is still false when this returns.
      /// </summary>
      protected internal override void OpenTunnel(TElSSHForwardingTunnel Tunnel)
		{
          TElSSHRemoteTunnelState st;
          st = new TElSSHRemoteTunnelState(Tunnel);
          (st.FTunnel as SBSSHCommon.TElCustomSSHTunnel).TunnelList = FTunnelList;
          (st.FTunnel as SBSSHCommon.TElCustomSSHTunnel).OnOpen += OnTunnelOpen;
          (st.FTunnel as SBSSHCommon.TElCustomSSHTunnel).OnClose += OnTunnelClose;
          (st.FTunnel as SBSSHCommon.TElCustomSSHTunnel).OnError += OnTunnelError;
          // The setup handlers are attached before Open is called, so the server's reply cannot
          // arrive unhandled.
          st.FTunnel.OnSetupSucceeded += OnTunnelSetupSucceeded;
          st.FTunnel.OnSetupFailed += OnTunnelSetupFailed;
          st.Import(Tunnel);
          FStatesCS.Acquire();
          try {
              FStates.Add(st);
          } finally {
              FStatesCS.Release();
          }
          FCS.Acquire();
          try {
              (st.FTunnel as SBSSHCommon.TElCustomSSHTunnel).Open(null);
          } finally {
              FCS.Release();
          }
      }

      /// <summary>
      /// A close request is sent to the server only for an active tunnel while the owner is still
      /// active; otherwise only local cleanup happens. Open channels are then closed, and the close
      /// event and DoTunnelClosed always follow.
      /// </summary>
      protected internal override void InternalCloseTunnel(TElSSHTunnelState State)
		{
          TElSSHRemotePortForwardingSession self = this;
          TElSSHRemoteTunnelState st;
          st = (State as TElSSHRemoteTunnelState);
          FCS.Acquire();
          try {
              if ((st.FActive && FOwner != null) && FOwner.Active) {
                  st.FTunnel.Close();
              }
              int i;
              for (i = 0; i <= st.FTunnel.ConnectionCount - 1; i++) {
                  st.FTunnel.get_Connections(i).Close(false);
              }
          } finally {
              FCS.Release();
          }
         if (FOwner != null && FOwner.FOnTunnelClose != null) {
             FGuiCS.Acquire();
             try {
                 FLastFwdTunnel = State.FFwdTunnel;
                 self.DoSynchronize(new SBThreading.TThreadMethod(DoTunnelCloseSync));
             } finally {
                 FGuiCS.Release();
             }
         }
         if (State.FFwdTunnel != null) {
             State.FFwdTunnel.DoTunnelClosed();
         }
      }
		
		/// <summary>
		/// Linear search by reference under FStatesCS; returns null when no state holds that
		/// tunnel.
		/// </summary>
		private TElSSHTunnelState FindStateByTunnel(SBSSHCommon.TElRemotePortForwardSSHTunnel Tunnel)
		{
			int i;
			TElSSHTunnelState result = null;
			FStatesCS.Acquire();
			try
			{
				int stop = FStates.Count - 1;
				i = 0;
				if (i <= stop)
				{
					do
					{
						if ((FStates[i] as TElSSHRemoteTunnelState).FTunnel == Tunnel)
						{
							result = (FStates[i] as TElSSHRemoteTunnelState);
							break;
						}
						i++;
					} while (i != stop + 1);
				}
			}
			finally
			{
				FStatesCS.Release();
			}
			return result;
		}

		protected override void Initialize()
		{
		}
		
		protected override void FinalizeSession()
		{
		}
		
		protected override void BeforeConnecting()
		{
		}
		
		/// <summary>
		/// Opens each AutoOpen tunnel in index order, as in the local session; each call only sends
		/// a request.
		/// </summary>
		protected override void SessionConnected()
		{
			int i;
			int stop = FOwner.TunnelCount - 1;
			i = 0;
			if (i <= stop)
			{
				do
				{
					if (FOwner.get_Tunnels(i).AutoOpen)
						OpenTunnel(FOwner.get_Tunnels(i));
					i++;
				} while (i != stop + 1);
			}
		}
		
		/// <summary>
		/// Same teardown order as the local session: connections start terminating, then every
		/// state is closed, freed and the list cleared.
		/// </summary>
		protected override void SessionDisconnected()
		{
			int i;
			TElSSHTunnelState st;
			FConnListCS.Acquire();
			try
			{
				int stop = FConnections.Count - 1;
				i = 0;
				if (i <= stop)
				{
					do
					{
						(FConnections[i] as TElSSHForwardedConnection).StartTermination(FFlushCachedData);
						i++;
					} while (i != stop + 1);
				}
			}
			finally
			{
				FConnListCS.Release();
			}
			FStatesCS.Acquire();
			try
			{
				int stop = FStates.Count - 1;
				i = 0;
				if (i <= stop)
				{
					do
					{
						st = (FStates[i] as TElSSHTunnelState);
						InternalCloseTunnel(st);
						object stateobj = st;
						SBUtils.__Global.FreeAndNil(ref stateobj);
						st = (TElSSHTunnelState)stateobj;
						i++;
					} while (i != stop + 1);
				}
				FStates.Clear();
			}
			finally
			{
				FStatesCS.Release();
			}
		}
		
		protected override void SocketDisconnected()
		{
		}


      public override SBThreading.TElThread.MetaClass GetMetaClass()
      {
          return TElSSHRemotePortForwardingSession.MetaClass.Instance;
      }

      public TElSSHRemotePortForwardingSession(TElSSHCustomForwarding Owner) : 
          base(Owner)
		{
			
		}
		
		public TElSSHRemotePortForwardingSession(bool CreateSuspended) : 
			base(CreateSuspended)
		{
			
		}

		
		/// <summary>
		/// Runtime class descriptor for the remote session, with one shared instance built by the
		/// static constructor.
		/// </summary>
		public new class MetaClass : TElSSHForwardingSession.MetaClass
		{

			internal static readonly MetaClass fInstance;

			public MetaClass() : 
				base()
			{
			}

			public static MetaClass Instance
			{
				get 
				{
					return fInstance;
				}

			}

			public override System.Type ActualType
			{
				get 
				{
					return typeof(TElSSHRemotePortForwardingSession);
				}

			}

			static MetaClass()
			{
				{
					fInstance = new SBSSHForwarding.TElSSHRemotePortForwardingSession.MetaClass();
				}
			}

			public override object @new(bool CreateSuspended)
			{
				return new TElSSHRemotePortForwardingSession(CreateSuspended);
			}

			public object @new(TElSSHCustomForwarding Owner)
			{
				return new TElSSHRemotePortForwardingSession(Owner);
			}
		}
	}

	/// <summary>
	/// Scheduled special message representation.
	/// </summary>
	public class TElSSHScheduledSpecialMessage
	{
		/// <summary>
		/// Message code supplied by the caller.
		/// </summary>
		protected internal int FCode;
		protected internal byte[] FData;
		
		/// <summary>
		/// Creates an instance of the special message class.
		/// </summary>
		/// <param name="Code">Message code.</param>
		/// <param name="Buffer">Message data.</param>
		/// <param name="StartIndex">Start index in the buffer.</param>
		/// <param name="Count">Amount of bytes in input buffer.</param>
		public TElSSHScheduledSpecialMessage(int Code, byte[] Buffer, int StartIndex, int Count)
		{
			FCode = Code;
			// FData holds the Count bytes of Buffer starting at StartIndex.
			FData = SBUtils.__Global.CloneArray(Buffer, StartIndex, Count);
		}
	}

	
	/// <summary>
	/// Forwarding error type; each constructor only forwards its arguments to ESecureBlackboxError.
	/// StartListeningThread throws it with a message only.
	/// </summary>
	public class EElSSHForwardingError : SBUtils.ESecureBlackboxError
	{
		public EElSSHForwardingError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : 
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : 
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : 
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessageFormat, int Param1) : 
			base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessageFormat, string Param1) : 
			base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : 
			base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessage, Exception InnerException) : 
			base(AErrorCode, AMessage, InnerException)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, int ASupplErrorCode, string AMessage) : 
			base(AErrorCode, ASupplErrorCode, AMessage)
		{
			
		}
		
		public EElSSHForwardingError(int AErrorCode, string AMessage) : 
			base(AErrorCode, AMessage)
		{
			
		}
		
		public EElSSHForwardingError(string AMessage) : 
			base(AMessage)
		{
			
		}
	}
}
