using System;

using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SBSimpleFTPSServer;
using SBUtils;
using SBCustomFSAdapter;
using SBSSLServer;
using SBFTPSServer;
using SBSocket;
using SBSessionPool;
using SBCustomCertStorage;
using SBSSLCommon;
using SBDiskFSAdapter;
using SBSharedResource;

namespace SBSimpleFTPSServer
{
	/// <summary>
	/// FTP/FTPS server component
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class TElSimpleFTPSServer : TSBComponentBase
	{
		protected internal bool FDisposed;

		protected internal String FHost;
		protected internal String FPassiveModeHost;
		protected internal String FDataHost;
		protected internal Int32 FPort;
	
		protected internal Boolean FUseIPv6;
	
		protected internal Int32 FDataPortRangeFrom;
		protected internal Int32 FDataPortRangeTo;
		protected internal Boolean FAutoAdjustPortAddress;
	
		protected internal Int32 FSessionTimeout;
		protected internal Int32 FHandshakeTimeout;

		protected internal Boolean FActive;
		protected internal Boolean FUseUTF8;
		protected internal Boolean FImplicitSSL;
		protected internal Boolean FAllowAnonymous;

		protected internal TElSimpleFTPSServerListeningThread FListeningThread;
		protected internal System.Collections.ArrayList FSessionThreads;
		protected internal TElFTPSServerMessageTable FMessageTable;
	
		protected internal TElSharedResource FSharedResource;

		protected internal String FRootDirectory;
		protected internal Int32 FIncomingSpeedLimit;
		protected internal Int32 FOutgoingSpeedLimit;
		protected internal Boolean FReadOnly;

		protected internal TElFTPSUsers FUsers;
		protected internal TElSSLServer FTplServer;
		protected internal TElCustomFileSystemAdapter FDefaultFSAdapter;
		protected internal TElCustomFileSystemAdapter FFileSystemAdapter;

		protected internal TSBSimpleFTPSServerBeforeNewConnectionEvent FOnBeforeNewConnection;
		protected internal TSBSimpleFTPSServerNewConnectionEvent FOnNewConnection;
		protected internal TSBSimpleFTPSServerCloseConnectionEvent FOnCloseConnection;
		protected internal TSBSimpleFTPSServerAuthAttemptEvent FOnAuthAttempt;
		protected internal TSBFTPSServerCommandReceivedEvent FOnCommandReceived;
		protected internal TSBFTPSServerCommandProcessedEvent FOnCommandProcessed;
		protected internal TSBFTPSServerTransferProgressEvent FOnTransferProgress;
		protected internal TNotifyEvent FOnTransferCompleted;
		protected internal TSBFTPSServerExceptionEvent FOnSessionException;
		protected internal TSBFTPSServerCommandUnhandledEvent FOnCommandUnhandled;
		protected internal TSBFTPSServerSiteCommandEvent FOnSiteCommand;
		protected internal TSBFTPSServerBeforeSendReplyEvent FOnBeforeSendReply;
		protected internal TSBFTPSServerFileAllocateEvent FOnFileAllocate;
		protected internal TSBSimpleFTPSServerGetServerObjectEvent FOnGetServerObject;
	
		protected internal TElClientSocketBinding FLocalBinding;
		protected internal TElSocketSettings FSocketSettings;

		/// <summary>
		/// Runs on the listening thread for each accepted socket. The before-connection handler can
		/// veto it; a rejected socket gets no session.
		/// </summary>
		protected internal void HandleListenerNewConnection(object Sender, TElSocket Socket, ref Boolean Reject)
		{
			Reject = false;
			DoBeforeNewConnection(Socket, ref Reject);
	
			if (!Reject)
			{
				TElSimpleFTPSServerSessionThread Session = null;

				// The session list is shared with Stop and with session close handlers running on
				// other threads, so all list changes happen under the write lock.
				FSharedResource.WaitToWrite();
				try
				{
					Socket.ApplySettings(FSocketSettings);
				
					// The session thread is created suspended and is only resumed at the end of
					// this method, so every setting below is in place before it handles the
					// client.
					Session = new TElSimpleFTPSServerSessionThread(Socket, this);
		
					// The thread frees itself when it finishes. The server keeps a reference only
					// in FSessionThreads, and HandleSessionThreadClose removes that reference.
					Session.FreeOnTerminate = true;
					Session.OnClose += HandleSessionThreadClose;
					// Handlers are copied from the server when the session is created. Handlers
					// added to the server later do not reach sessions that are already running.
					Session.OnAuthAttempt += this.FOnAuthAttempt;
					Session.OnCommandReceived += this.FOnCommandReceived;
					Session.OnCommandProcessed += this.FOnCommandProcessed;
					Session.OnCommandUnhandled += this.FOnCommandUnhandled;
					Session.OnTransferProgress += this.FOnTransferProgress;
					Session.OnTransferCompleted += this.FOnTransferCompleted;
					Session.OnException += this.FOnSessionException;
					Session.OnSiteCommand += this.FOnSiteCommand;
					Session.OnBeforeSendReply += this.FOnBeforeSendReply;
					Session.OnFileAllocate += this.FOnFileAllocate;

					// An empty DataHost means data connections listen on the same local address as
					// the control connection was accepted on.
					if (!String.IsNullOrEmpty(FDataHost) && FDataHost.Length > 0)
						Session.ListenAddress = FDataHost;
					else
						Session.ListenAddress = Socket.BoundAddress;

					// This is passed as is, even when empty. Whatever the session does with an
					// empty value is left to the session.
					Session.PassiveModeAddress = FPassiveModeHost;

					Session.AllowAnonymous = this.AllowAnonymous;
					// The Int32 timeouts are cast to UInt32 without a check. A negative value
					// wraps to a very large timeout, for example -1 becomes 4294967295.
					Session.SessionTimeout = (UInt32)this.SessionTimeout;
					Session.HandshakeTimeout = (UInt32)this.HandshakeTimeout;
					Session.FTPSServer.MessageTable = FMessageTable;
					Session.FTPSServer.ImplicitSSL = FImplicitSSL;
					// TLS settings are copied from the template server, so changes to cipher
					// suites or certificates affect only sessions accepted after the change.
					Session.FTPSServer.AssignTLSParamsFromTemplate(FTplServer);
					Session.FTPSServer.UseUTF8 = FUseUTF8;
					Session.RootDirectory = this.RootDirectory;
					Session.IncomingSpeedLimit = FIncomingSpeedLimit;
					Session.OutgoingSpeedLimit = FOutgoingSpeedLimit;
					Session.DataPortRangeFrom = FDataPortRangeFrom;
					Session.DataPortRangeTo = FDataPortRangeTo;
					Session.AutoAdjustPortAddress = FAutoAdjustPortAddress;
					Session.OutgoingLocalBinding = FLocalBinding;

					// The session goes into the list while the lock is held. This way Stop, which
					// also takes the lock, always sees it before it is resumed.
					FSessionThreads.Add(Session);
				} finally
				{
					// The lock is released before OnNewConnection fires and before the session is
					// resumed. A handler that calls Stop or opens a session therefore cannot
					// deadlock on the lock. Only the release sits in finally: when setup throws,
					// the error goes on and no session is announced or started.
					FSharedResource.Done();
				}
				this.DoNewConnection(Session);
				Session.Resume();
			}
		}

		/// <summary>
		/// Called from the session thread when it closes. The close event fires before the session
		/// is removed from the list, so during the handler the session is still counted.
		/// </summary>
		protected internal void HandleSessionThreadClose(object Sender)
		{
			TElSimpleFTPSServer _Self = this;
			
			_Self.DoCloseConnection(Sender as TElSimpleFTPSServerSessionThread);
			FSharedResource.WaitToWrite();
			try
			{
				// A session that is not in the list, for example one already removed by Stop,
				// makes this call do nothing.
				FSessionThreads.Remove(Sender);
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Reject is reset to false before the handler runs, so a connection is accepted unless a
		/// handler sets Reject to true.
		/// </summary>
		protected internal void DoBeforeNewConnection(TElSocket Socket, ref Boolean Reject)
		{
			
			Reject = false;
			if (FOnBeforeNewConnection != null)
				FOnBeforeNewConnection(this, Socket.RemoteAddress, Socket.BoundPort, ref Reject);
		}

		protected internal void DoNewConnection(TElSimpleFTPSServerSessionThread Session)
		{
			if (FOnNewConnection != null)
				FOnNewConnection(this, Session);
		}

		protected internal void DoCloseConnection(TElSimpleFTPSServerSessionThread Session)
		{
			if (FOnCloseConnection != null)
				FOnCloseConnection(this, Session);
		}

		/// <summary>
		/// Returns null when no OnGetServerObject handler is attached or the handler leaves Result
		/// unset.
		/// </summary>
		protected internal virtual TElFTPSServer CreateServerObject()
		{
			TElFTPSServer Result = null;
			if (FOnGetServerObject != null)
				FOnGetServerObject(this, ref Result);

			return Result;
		}

		/// <summary>
		/// A user-supplied adapter takes priority. Otherwise the disk adapter created in the
		/// constructor is used.
		/// </summary>
		protected internal TElCustomFileSystemAdapter CurrentFSAdapter()
		{
			if (FFileSystemAdapter == null)
			{
				return FDefaultFSAdapter;
			}
			else
			{
				return FFileSystemAdapter;
			}
		}

		protected internal void SetFileSystemAdapter(TElCustomFileSystemAdapter Value)
		{
			FFileSystemAdapter = Value;
		}

		/// <summary>
		/// Copies the settings into the server's own binding object, so the caller's Binding is not
		/// held. Sessions share this one instance.
		/// </summary>
		protected internal void SetLocalBinding(TElClientSocketBinding Binding)
		{
			FLocalBinding.Assign(Binding);
		}

		/// <summary>
		/// The server is stopped before its objects are freed, because running sessions still use
		/// the shared resource, settings and template. Once all sessions are gone, FSharedResource
		/// is freed last, since Stop needs it while it waits.
		/// </summary>
		protected override void Dispose(Boolean Disposing)
		{
			TElSimpleFTPSServer _Self = this;
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						if (FActive)
						{
							_Self.Stop();
						}
						object Obj = FUsers;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FUsers = (TElFTPSUsers)Obj;
						Obj = FSessionThreads;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FSessionThreads = (System.Collections.ArrayList)Obj;
						Obj = FDefaultFSAdapter;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FDefaultFSAdapter = (TElCustomFileSystemAdapter)Obj;
						Obj = FLocalBinding;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FLocalBinding = (TElClientSocketBinding)Obj;
						Obj = FMessageTable;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FMessageTable = (TElFTPSServerMessageTable)Obj;
						Obj = FSocketSettings;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FSocketSettings = (TElSocketSettings)Obj;
						Obj = FTplServer;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FTplServer = (TElSSLServer)Obj;
						Obj = FSharedResource;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FSharedResource = (TElSharedResource)Obj;
						GC.SuppressFinalize(this);
					}
					// The flag is set even when Disposing is false, so a later call does nothing.
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Boolean GetCipherSuite(Int16 Index)
		{	return FTplServer.get_CipherSuites(Index);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetCipherSuite(Int16 Index, Boolean Value)
		{	FTplServer.set_CipherSuites(Index, Value);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public Int32 GetCipherSuitePriority(Int16 Index)
		{	return FTplServer.get_CipherSuitePriorities(Index);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetCipherSuitePriority(Int16 Index, Int32 Value)
		{	FTplServer.set_CipherSuitePriorities(Index, Value);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public Boolean GetCompressionAlgorithms(Int16 Index)
		{	return FTplServer.get_CompressionAlgorithms(Index);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetCompressionAlgorithms(Int16 Index, Boolean Value)
		{	FTplServer.set_CompressionAlgorithms(Index, Value);
		}

		public Int16 GetVersions()
		{	return FTplServer.Versions;
		}

		public void SetVersions(Int16 Value)
		{	FTplServer.Versions = Value;
		}

		public Boolean GetClientAuthentication()
		{	return FTplServer.ClientAuthentication;
		}

		public void SetClientAuthentication(Boolean Value)
		{	FTplServer.ClientAuthentication = Value;
		}

		public TSBAuthenticationLevel GetAuthenticationLevel()
		{	return FTplServer.AuthenticationLevel;
		}

		public void SetAuthenticationLevel(TSBAuthenticationLevel Value)
		{	FTplServer.AuthenticationLevel = Value;
		}

		public Boolean GetForceCertificateChain()
		{	return FTplServer.ForceCertificateChain;
		}

		public void SetForceCertificateChain(Boolean Value)
		{	FTplServer.ForceCertificateChain = Value;
		}

		public TElCustomCertStorage GetCertStorage()
		{	return FTplServer.CertStorage;
		}

		public void SetCertStorage(TElCustomCertStorage Value)
		{	FTplServer.CertStorage = Value;
		}

		public TElCustomCertStorage GetClientCertStorage()
		{	return FTplServer.ClientCertStorage;
		}

		public void SetClientCertStorage(TElCustomCertStorage Value)
		{	FTplServer.ClientCertStorage = Value;
		}

		public TElSessionPool GetSessionPool()
		{	return FTplServer.SessionPool;
		}

		public void SetSessionPool(TElSessionPool Value)
		{	FTplServer.SessionPool = Value;
		}

		/// <summary>
		/// The defaults are port 21, UTF-8 on, a session timeout of 360000 ms (6 minutes) and a
		/// handshake timeout of 20000 ms (20 seconds). A data port range of 0 to 0 means any port.
		/// AOwner is not used.
		/// </summary>
		public TElSimpleFTPSServer(TSBComponentBase AOwner) : base()
		{
			
			FDisposed = false;
		
			FActive = false;
			FImplicitSSL = false;
			FAllowAnonymous = false;
			FUseUTF8 = true;
		
			FPort = 21;
		
			FDataPortRangeFrom = 0;
			FDataPortRangeTo = 0;
			FPassiveModeHost = "";
			FAutoAdjustPortAddress = false;
		
			FUseIPv6 = false;
			FHost = "";
			FDataHost = "";
		
			FSessionTimeout = 360000;
			FHandshakeTimeout = 20000;
		
			FListeningThread = null;
			FSessionThreads = new System.Collections.ArrayList();
			FMessageTable = new TElFTPSServerMessageTable();
			FMessageTable.SetDefaults();
			FSharedResource = new TElSharedResource();
		
			FRootDirectory="";
		
			FIncomingSpeedLimit=0;
			FOutgoingSpeedLimit=0;

			FFileSystemAdapter=null;
		
			FLocalBinding = new TElClientSocketBinding();

			FDefaultFSAdapter = new TElDiskFileSystemAdapter();
			FOnBeforeNewConnection=null;
			FOnNewConnection=null;
			FOnCloseConnection=null;
			FOnAuthAttempt=null;
			FOnCommandReceived=null;
			FOnCommandProcessed=null;
			FOnTransferProgress=null;
			FOnTransferCompleted=null;
			FOnCommandUnhandled=null;
			FOnSiteCommand=null;
			FOnBeforeSendReply=null;
			FOnFileAllocate=null;
			FUsers = new TElFTPSUsers(null);
			FTplServer = new TElSSLServer();
		
			FSocketSettings = new TElSocketSettings((TElSocket)null);
		}

		public TElSimpleFTPSServer() : this (null) { }

		/// <summary>
		/// This checks the license and throws if the needed package is not included. A server that
		/// is already running is stopped first, so calling Start again restarts it with the current
		/// settings.
		/// </summary>
		public void Start()
		{
			TElSimpleFTPSServer _Self = this;
			
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(10))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			InternalStart();
		}

		/// <summary>Start past its licence check: binds, listens and starts the listening thread.</summary>
		internal void InternalStart()
		{
			TElSimpleFTPSServer _Self = this;
			if  (_Self.Active)
				_Self.Stop();

			TElSocket Socket = new TElSocket();
		
			Socket.SocketType = 0;
			Socket.ListenBinding.LocalIntfAddress = FHost;
			Socket.ListenBinding.Port = FPort;
			Socket.UseIPv6 = FUseIPv6;
			Socket.ListenBinding.DualStack = FSocketSettings.DualStack;
			
			// Bind and Listen return nonzero on failure. In that case the server throws and stays
			// inactive, and no listening thread is started.
			if (Socket.Bind() != 0)
			{
				throw new EElSimpleFTPSServerError("Failed to bind server socket");
			}
			
			if (Socket.Listen() != 0)
			{
				throw new EElSimpleFTPSServerError("Failed to listen on server socket");
			}
			
			// The listening thread frees itself on terminate and owns the listening socket from
			// this point on.
			FListeningThread = new TElSimpleFTPSServerListeningThread(this);
			FListeningThread.FreeOnTerminate = true;
			FListeningThread.OnNewConnection += HandleListenerNewConnection;
			FListeningThread.Socket = Socket;
			FListeningThread.Resume();
			FActive = true;
		}

		/// <summary>
		/// Does nothing if the server is not active. Otherwise it blocks until every session has
		/// closed and been removed from the list.
		/// </summary>
		public void Stop()
		{
			TElSimpleFTPSServer _Self = this;
			if (_Self.Active)
			{
				// The listener stops first, so no new sessions join while the existing ones are
				// being shut down.
				FListeningThread.Terminate();
				FListeningThread = null;
				FSharedResource.WaitToWrite();
				try
				{
					// The first pass only signals each session to terminate. The lock is released
					// before waiting, so sessions can take it when they remove themselves.
					for (int I = 0, stop = FSessionThreads.Count - 1; I <= stop; I++)
						(FSessionThreads[I] as TElSimpleFTPSServerSessionThread).Terminate();
				} finally
				{
					FSharedResource.Done();
				}
				
				FSharedResource.WaitToWrite();
				try
				{
					// A session that never started executing will never run its close handler. It
					// is therefore removed here, otherwise the wait below would never end. The
					// index advances only when nothing was removed.
					for (int I = 0; I < FSessionThreads.Count; )
					{
						Boolean noIncrement = false;
						if (!(FSessionThreads[I] as TElSimpleFTPSServerSessionThread).Executed)
						{
							FSessionThreads.Remove(FSessionThreads[I]);
							noIncrement = true;
						}
						
						if (!noIncrement)
							I++;
					}
				} finally
				{
					FSharedResource.Done();
				}
				// Polls every 10 ms under the read lock until the close handlers have emptied the
				// list. There is no time limit, so a session that never closes blocks Stop
				// forever.
				while(true)
				{
					FSharedResource.WaitToRead();
					try
					{
						if (FSessionThreads.Count == 0)
						{
							break;
						}
					} finally
					{
						FSharedResource.Done();
					}
					
					System.Threading.Thread.Sleep(10);
				}
				FActive = false;
			}
		}

		public void AssignTLSParamsFromTemplate(TElSSLServer Tpl)
		{	FTplServer.AssignFromTemplate(Tpl);
		}

		public void ConfigureTLS(SBSSLServer.TSBServerSSLPredefinedConfiguration Configuration)
		{	FTplServer.Configure(Configuration);
		}

		/// <summary>
		/// Indicates if the server is active
		/// </summary>
		public Boolean Active
		{
			get
			{	return FActive;
			}
		}

		/// <summary>
		/// FTP server message table
		/// </summary>
		public TElFTPSServerMessageTable MessageTable
		{
			get
			{	return FMessageTable;
			}
		}

		/// <summary>
		/// Binding for outgoing connections of the sessions.
		/// </summary>
		public TElClientSocketBinding OutgoingLocalBinding
		{
			get
			{	return FLocalBinding;
			}

			// The value's settings are copied into the existing binding object, and the property
			// keeps returning the same instance.
			set
			{	SetLocalBinding(value);
			}
		}

		public TElSocketSettings SocketSettings
		{
			get
			{	return FSocketSettings;
			}
		}

		/// <summary>
		/// Cipher suites enabled for TLS
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CipherSuites")]
		public Boolean this[Int16 Index]
		{
			set
			{	((TElSimpleFTPSServer)this).SetCipherSuite(Index, value);
			}
			
			get
			{	return ((TElSimpleFTPSServer)this).GetCipherSuite(Index);
			}
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public Int32 get_CipherSuitePriorities(short Index) {
			return ((TElSimpleFTPSServer)this).GetCipherSuitePriority(Index);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_CipherSuitePriorities(short Index, Int32 value) {
			((TElSimpleFTPSServer)this).SetCipherSuitePriority(Index, value);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public Boolean get_CompressionAlgorithms(short Index) {
			return ((TElSimpleFTPSServer)this).GetCompressionAlgorithms(Index);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_CompressionAlgorithms(short Index, Boolean value) {
			((TElSimpleFTPSServer)this).SetCompressionAlgorithms(Index, value);
		}
		public Int16 Versions
		{
			get
			{	return ((TElSimpleFTPSServer)this).GetVersions();
			}
			
			set
			{	((TElSimpleFTPSServer)this).SetVersions(value);
			}
		}

		public Boolean ClientAuthentication
		{
			get
			{	return ((TElSimpleFTPSServer)this).GetClientAuthentication();
			}
			
			set
			{	((TElSimpleFTPSServer)this).SetClientAuthentication(value);
			}
		}

		public TSBAuthenticationLevel AuthenticationLevel
		{
			get
			{	return ((TElSimpleFTPSServer)this).GetAuthenticationLevel();
			}
			
			set
			{	((TElSimpleFTPSServer)this).SetAuthenticationLevel(value);
			}
		}

		public Boolean ForceCertificateChain
		{
			get
			{	return ((TElSimpleFTPSServer)this).GetForceCertificateChain();
			}
			
			set
			{	((TElSimpleFTPSServer)this).SetForceCertificateChain(value);
			}
		}

		public TElCustomCertStorage CertStorage
		{
			get
			{	return ((TElSimpleFTPSServer)this).GetCertStorage();
			}
			
			set
			{	((TElSimpleFTPSServer)this).SetCertStorage(value);
			}
		}

		public TElSessionPool SessionPool
		{
			get
			{	return ((TElSimpleFTPSServer)this).GetSessionPool();
			}
			
			set
			{	((TElSimpleFTPSServer)this).SetSessionPool(value);
			}
		}

		public TElCustomCertStorage ClientCertStorage
		{
			get
			{	return ((TElSimpleFTPSServer)this).GetClientCertStorage();
			}
			
			set
			{	((TElSimpleFTPSServer)this).SetClientCertStorage(value);
			}
		}

		/// <summary>
		/// A host name of the ftp server to listen
		/// </summary>
		public String Host
		{
			get
			{	return FHost;
			}
			
			set
			{	FHost = value;
			}
		}

		/// <summary>
		/// Address where FTP client should try to connect in passive mode.
		/// </summary>
		public String PassiveModeHost
		{
			get
			{	return FPassiveModeHost;
			}
			
			set
			{	FPassiveModeHost = value;
			}
		}

		/// <summary>
		/// Data host for the ftp server to listen
		/// </summary>
		public String DataHost
		{
			get
			{	return FDataHost;
			}
			
			set
			{	FDataHost = value;
			}
		}

		/// <summary>
		/// A port number of ftp server to listen
		/// </summary>
		public Int32 Port
		{
			get
			{	return FPort;
			}
			
			set
			{	FPort = value;
			}
		}

		/// <summary>
		/// First port of port range (inclusive) that is used for data transfers. Default is 0 - any port.
		/// </summary>
		public Int32 DataPortRangeFrom
		{
			get
			{	return FDataPortRangeFrom;
			}
			
			set
			{	FDataPortRangeFrom = value;
			}
		}

		/// <summary>
		/// Last port of port range (inclusive) that is used for data transfers. Default is 0 - any port.
		/// </summary>
		public Int32 DataPortRangeTo
		{
			get
			{	return FDataPortRangeTo;
			}
			
			set
			{	FDataPortRangeTo = value;
			}
		}

		/// <summary>
		/// Indicates if the sessions should adjust the data connection address to the control connection.
		/// </summary>
		public Boolean AutoAdjustPortAddress
		{
			get
			{	return FAutoAdjustPortAddress;
			}
			
			set
			{	FAutoAdjustPortAddress = value;
			}
		}

		/// <summary>
		/// Indicates if an IPv6 protocol is to be used for communication
		/// </summary>
		public Boolean UseIPv6
		{
			get
			{	return FUseIPv6;
			}
			
			set
			{	FUseIPv6 = value;
			}
		}

		/// <summary>
		/// Time of session inactivity, in milliseconds before the session will be terminated
		/// </summary>
		public Int32 SessionTimeout
		{
			get
			{	return FSessionTimeout;
			}
			
			set
			{	FSessionTimeout = value;
			}
		}

		/// <summary>
		/// Time in milliseconds to perform TLS handshake
		/// </summary>
		public Int32 HandshakeTimeout
		{
			get
			{	return FHandshakeTimeout;
			}
			
			set
			{	FHandshakeTimeout = value;
			}
		}

		/// <summary>
		/// The path to the anonymous/default/virtual file system root
		/// </summary>
		public String RootDirectory
		{
			get
			{	return FRootDirectory;
			}
			
			set
			{	FRootDirectory = value;
			}
		}

		/// <summary>
		/// Controls whether client can write data to FTP server's file system or not
		/// </summary>
		public Boolean ReadOnly
		{
			get
			{	return FReadOnly;
			}
			
			set
			{	FReadOnly = value;
			}
		}

		/// <summary>
		/// Incoming speed limit for the sessions
		/// </summary>
		public Int32 IncomingSpeedLimit
		{
			get
			{	return FIncomingSpeedLimit;
			}
			
			set
			{	FIncomingSpeedLimit = value;
			}
		}

		/// <summary>
		/// Outgoing speed limit for the sessions
		/// </summary>
		public Int32 OutgoingSpeedLimit
		{
			get
			{	return FOutgoingSpeedLimit;
			}
			
			set
			{	FOutgoingSpeedLimit = value;
			}
		}

		/// <summary>
		/// File system adapter
		/// </summary>
		public TElCustomFileSystemAdapter FileSystemAdapter
		{
			get
			{	return FFileSystemAdapter;
			}
			
			set
			{	((TElSimpleFTPSServer)this).SetFileSystemAdapter(value);
			}
		}

		/// <summary>
		/// Indicates if anonymous authentication is allowed
		/// </summary>
		public Boolean AllowAnonymous
		{
			get
			{	return FAllowAnonymous;
			}
			
			set
			{	FAllowAnonymous = value;
			}
		}

		/// <summary>
		/// Indicates if the server should use implicit SSL connection type
		/// </summary>
		public Boolean ImplicitSSL
		{
			get
			{	return FImplicitSSL;
			}
			
			set
			{	FImplicitSSL = value;
			}
		}

		/// <summary>
		/// Indicates if the server should use UTF8 encoding
		/// </summary>
		public Boolean UseUTF8
		{
			get
			{	return FUseUTF8;
			}
			
			set
			{	FUseUTF8 = value;
			}
		}

		/// <summary>
		/// List of FTPS users
		/// </summary>
		public TElFTPSUsers Users
		{
			get
			{	return FUsers;
			}
		}

		/// <summary>
		/// An event handler that allows to process incoming connection before it is accepted
		/// </summary>
		public event TSBSimpleFTPSServerBeforeNewConnectionEvent OnBeforeNewConnection
		{
			add
			{	FOnBeforeNewConnection = Delegate.Combine(FOnBeforeNewConnection, value) as TSBSimpleFTPSServerBeforeNewConnectionEvent;
			}
			
			remove
			{	FOnBeforeNewConnection = Delegate.Remove(FOnBeforeNewConnection, value) as TSBSimpleFTPSServerBeforeNewConnectionEvent;
			}
		}

		/// <summary>
		/// An event handler that is called when a new session is accepted
		/// </summary>
		public event TSBSimpleFTPSServerNewConnectionEvent OnNewConnection
		{
			add
			{	FOnNewConnection = Delegate.Combine(FOnNewConnection, value) as TSBSimpleFTPSServerNewConnectionEvent;
			}
			
			remove
			{	FOnNewConnection = Delegate.Remove(FOnNewConnection, value) as TSBSimpleFTPSServerNewConnectionEvent;
			}
		}

		/// <summary>
		/// An event handler that is called when a session is terminated
		/// </summary>
		public event TSBSimpleFTPSServerCloseConnectionEvent OnCloseConnection
		{
			add
			{	FOnCloseConnection = Delegate.Combine(FOnCloseConnection, value) as TSBSimpleFTPSServerCloseConnectionEvent;
			}
			
			remove
			{	FOnCloseConnection = Delegate.Remove(FOnCloseConnection, value) as TSBSimpleFTPSServerCloseConnectionEvent;
			}
		}

		/// <summary>
		/// An event handler that is called when a client attempts to authorize itself in the server
		/// </summary>
		public event TSBSimpleFTPSServerAuthAttemptEvent OnAuthAttempt
		{
			add
			{	FOnAuthAttempt = Delegate.Combine(FOnAuthAttempt, value) as TSBSimpleFTPSServerAuthAttemptEvent;
			}
			
			remove
			{	FOnAuthAttempt = Delegate.Remove(FOnAuthAttempt, value) as TSBSimpleFTPSServerAuthAttemptEvent;
			}
		}

		/// <summary>
		/// An event handler that is called when a command is received from the client
		/// </summary>
		public event TSBFTPSServerCommandReceivedEvent OnCommandReceived
		{
			add
			{	FOnCommandReceived = Delegate.Combine(FOnCommandReceived, value) as TSBFTPSServerCommandReceivedEvent;
			}
			
			remove
			{	FOnCommandReceived = Delegate.Remove(FOnCommandReceived, value) as TSBFTPSServerCommandReceivedEvent;
			}
		}

		/// <summary>
		/// A handler for the event, fired before sending a reply
		/// </summary>
		public event TSBFTPSServerBeforeSendReplyEvent OnBeforeSendReply
		{
			add
			{	FOnBeforeSendReply = Delegate.Combine(FOnBeforeSendReply, value) as TSBFTPSServerBeforeSendReplyEvent;
			}
			
			remove
			{	FOnBeforeSendReply = Delegate.Remove(FOnBeforeSendReply, value) as TSBFTPSServerBeforeSendReplyEvent;
			}
		}

		/// <summary>
		/// An event handler that is called when a command is processed
		/// </summary>
		public event TSBFTPSServerCommandProcessedEvent OnCommandProcessed
		{
			add
			{	FOnCommandProcessed = Delegate.Combine(FOnCommandProcessed, value) as TSBFTPSServerCommandProcessedEvent;
			}
			
			remove
			{	FOnCommandProcessed = Delegate.Remove(FOnCommandProcessed, value) as TSBFTPSServerCommandProcessedEvent;
			}
		}

		/// <summary>
		/// A callback function called by the session to indicate progress of the file transfers
		/// </summary>
		public event TSBFTPSServerTransferProgressEvent OnTransferProgress
		{
			add
			{	FOnTransferProgress = Delegate.Combine(FOnTransferProgress, value) as TSBFTPSServerTransferProgressEvent;
			}
			
			remove
			{	FOnTransferProgress = Delegate.Remove(FOnTransferProgress, value) as TSBFTPSServerTransferProgressEvent;
			}
		}

		/// <summary>
		/// A callback function called by the session on completion of data transfer
		/// </summary>
		public event TNotifyEvent OnTransferCompleted
		{
			add
			{	FOnTransferCompleted = Delegate.Combine(FOnTransferCompleted, value) as TNotifyEvent;
			}
			
			remove
			{	FOnTransferCompleted = Delegate.Remove(FOnTransferCompleted, value) as TNotifyEvent;
			}
		}

		/// <summary>
		/// An event handler that is called when an exception occurs in session
		/// </summary>
		public event TSBFTPSServerExceptionEvent OnSessionException
		{
			add
			{	FOnSessionException = Delegate.Combine(FOnSessionException, value) as TSBFTPSServerExceptionEvent;
			}
			
			remove
			{	FOnSessionException = Delegate.Remove(FOnSessionException, value) as TSBFTPSServerExceptionEvent;
			}
		}

		/// <summary>
		/// A handler for the event, fired when command was unhandled
		/// </summary>
		public event TSBFTPSServerCommandUnhandledEvent OnCommandUnhandled
		{
			add
			{	FOnCommandUnhandled = Delegate.Combine(FOnCommandUnhandled, value) as TSBFTPSServerCommandUnhandledEvent;
			}
			
			remove
			{	FOnCommandUnhandled = Delegate.Remove(FOnCommandUnhandled, value) as TSBFTPSServerCommandUnhandledEvent;
			}
		}

		/// <summary>
		/// An event handler that is called when a SITE command is received
		/// </summary>
		public event TSBFTPSServerSiteCommandEvent OnSiteCommand
		{
			add
			{	FOnSiteCommand = Delegate.Combine(FOnSiteCommand, value) as TSBFTPSServerSiteCommandEvent;
			}
			
			remove
			{	FOnSiteCommand = Delegate.Remove(FOnSiteCommand, value) as TSBFTPSServerSiteCommandEvent;
			}
		}

		/// <summary>
		/// A handler that is called after the client issues ALLO command
		/// </summary>
		public event TSBFTPSServerFileAllocateEvent OnFileAllocate
		{
			add
			{	FOnFileAllocate = Delegate.Combine(FOnFileAllocate, value) as TSBFTPSServerFileAllocateEvent;
			}
			
			remove
			{	FOnFileAllocate = Delegate.Remove(FOnFileAllocate, value) as TSBFTPSServerFileAllocateEvent;
			}
		}

		/// <summary>
		/// A handler for OnGetServerObject event, which occurs when a TElFTPSServer instance is requested to handle connection
		/// </summary>
		public event TSBSimpleFTPSServerGetServerObjectEvent OnGetServerObject
		{
			add
			{	FOnGetServerObject = Delegate.Combine(FOnGetServerObject, value) as TSBSimpleFTPSServerGetServerObjectEvent;
			}
			
			remove
			{	FOnGetServerObject = Delegate.Remove(FOnGetServerObject, value) as TSBSimpleFTPSServerGetServerObjectEvent;
			}
		}

	}
}
