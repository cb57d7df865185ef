/*
 * Runs an SSH server component. Setting Active to true first makes sure a host key exists, then
 * starts a listening thread, and HandleNewConnection is the per-socket entry point that builds a
 * session thread for each accepted socket the before-connection handler does not reject. Session
 * threads are configured from this component's settings and recorded in a connection list guarded
 * by a shared-resource lock. They are removed from it again when they raise OnSessionTerminate.
 * Setting Active to false stops the listener before terminating the remaining sessions. User
 * handlers are kept in multicast delegate fields exposed as events.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using System.ComponentModel;

using SBUtils;
using SBSocket;
using SBSharedResource;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBStrUtils;
using SBTypes;
using SBStreams;
using SBHashFunction;
using SBPEM;
using SBSSHConstants;
using SBSSHKeyStorage;
using SBSSHCommon;
using SBCryptoProv;

namespace SBSimpleSSHServer
{
	/// <summary>
	/// Component that owns the listening thread, the list of live session threads and the shared
	/// configuration each new session copies. Properties can be read and written at any time; only
	/// KeyStorage refuses changes while the server is active.
	/// </summary>
	[ToolboxItem(true)]
	public class TElSimpleSSHServer : TSBComponentBase
	{
		
		
		/// <summary>
		/// Shell and command requests default to allowed in the constructor. The forwarding flags
		/// and FForceCompression keep the bool default of false.
		/// </summary>
		protected internal bool FAllowShell;
		protected internal bool FAllowCommand;
		protected internal bool FAllowClientForwarding;
		protected internal bool FAllowServerForwarding;
		protected internal bool FForceCompression;

		/// <summary>
		/// Factory for session threads. An override can return a subclass, and HandleNewConnection
		/// then sets its owner, socket, timeouts and terminate handler the same way as for the base
		/// type.
		/// </summary>
		protected internal virtual TElSimpleSSHServerSessionThread CreateSessionThread()
		{
			return new TElSimpleSSHServerSessionThread();
		}

		/// <summary>
		/// Non-null exactly while the server is active, because GetActive reports Active purely
		/// from this reference and SetActive assigns or clears it.
		/// </summary>
		protected internal TElSimpleSSHServerListeningThread FListeningThread;
		/// <summary>
		/// The data port range bounds are only stored here and stay 0 unless set through
		/// DataPortRangeFrom and DataPortRangeTo.
		/// </summary>
		protected internal int FDataPortRangeTo;
		/// <summary>
		/// Both timeouts are copied into each session thread when it is created, so a later change
		/// affects only sessions accepted afterwards.
		/// </summary>
		protected internal int FSessionTimeout;
		protected internal int FHandshakeTimeout;
		protected internal int FPort;
		protected internal int FDataPortRangeFrom;
		protected internal string FHost;
		/// <summary>
		/// Caller-supplied host key storage. SetKeyStorage refuses to replace it while the server
		/// is active, because EnsureKeysReady only inspects it when activation starts.
		/// </summary>
		protected internal SBSSHKeyStorage.TElSSHCustomKeyStorage FKeyStorage;
		protected internal TElSSHUsers FUsers;
		/// <summary>
		/// Fallback storage created by EnsureKeysReady when no usable caller storage exists. This
		/// component creates it and releases it in Destroy.
		/// </summary>
		protected internal SBSSHKeyStorage.TElSSHCustomKeyStorage FInternalKeyStorage;
		/// <summary>
		/// Live session threads. Every Add and Remove happens between
		/// FConnectionsAccess.WaitToWrite and Done, because additions come from HandleNewConnection
		/// while removals come from each session's terminate notification.
		/// </summary>
		protected internal System.Collections.ArrayList FConnections;
		protected internal SBSharedResource.TElSharedResource FConnectionsAccess;
		protected internal bool FUseIPv6;

		/// <summary>
		/// Guarantees at least one host key before listening starts, by generating an internal RSA
		/// key when the caller gave no keys. Once FInternalKeyStorage is assigned the check fails
		/// on every later call, so generation is attempted at most once per component instance.
		/// </summary>
		protected internal void EnsureKeysReady()
		{
			// Example: KeyStorage null or with Count 0, and no internal storage yet, gives true
			// and a key is generated. KeyStorage holding one key gives false and nothing is
			// created.
			if (
				(FKeyStorage != null ? FKeyStorage.Count == 0 : true)
				&& FInternalKeyStorage == null
			)
			{
				// The internal storage is assigned before the key is generated. If Generate
				// throws, the field stays set and later activations will not try again.
				this.FInternalKeyStorage = new SBSSHKeyStorage.TElSSHMemoryKeyStorage((System.ComponentModel.Component)(null));
				SBSSHKeyStorage.TElSSHKey Key = new SBSSHKeyStorage.TElSSHKey();
				try
				{
					// Generates a 2048-bit RSA key in place on the new key object.
					Key.Generate(SBSSHKeyStorage.__Global.ALGORITHM_RSA, 2048);
					this.FInternalKeyStorage.Add(Key);
				}
				finally
				{
					// The local key object is released whether or not generation or Add succeeded.
					// The value the helper leaves in the temporary is cast back into the local.
					object o = Key;
					SBUtils.__Global.FreeAndNil(ref o);
					Key = (SBSSHKeyStorage.TElSSHKey)o;
				}
			}
		}

		/// <summary>
		/// Authentication order starts at the enum's default value. Like the other settings on
		/// these lines, it is only stored by this class.
		/// </summary>
		protected internal SBSSHCommon.TSBSSHAuthOrder FSSHAuthOrder;
		protected internal string FSoftwareName;
		protected internal int FCompressionLevel;
		protected internal int FAuthenticationTypes;
		protected internal bool FCloseIfNoActiveTunnels;
		protected internal bool FUseUTF8;

		/// <summary>
		/// Reports active when a listening thread exists, so Active turns false as soon as
		/// SetActive clears FListeningThread.
		/// </summary>
		protected internal bool GetActive()
		{
			return this.FListeningThread != null;
		}
		
		/// <summary>
		/// Called with each accepted socket. Reject is set by DoBeforeNewConnection and left true
		/// for the caller to see when the user handler vetoes the connection; otherwise a session
		/// thread is built, registered and resumed.
		/// </summary>
		protected internal void HandleNewConnection(SBSocket.TElSocket NewSocket, ref bool Reject)
		{
			TElSimpleSSHServerSessionThread Thread = null;
			// Reject is reset to false inside this call, so the value passed in by the caller
			// never decides the outcome.
			this.DoBeforeNewConnection(NewSocket, ref Reject);
			if (!Reject)
			{
				// Applies the component's shared socket settings to the accepted socket before any
				// session code touches it.
				NewSocket.ApplySettings(this.FSocketSettings);
				Thread = this.CreateSessionThread();
				Thread.Owner = this;
				// Owner is assigned first so SetupServer can read the server's configuration from
				// it. The socket and timeouts are attached afterwards.
				Thread.SetupServer();
				Thread.Socket = NewSocket;
				Thread.SessionTimeout = this.SessionTimeout;
				Thread.HandshakeTimeout = this.HandshakeTimeout;
				// The terminate handler is hooked before the thread runs, so a session that ends
				// immediately is still removed from FConnections.
				Thread.OnSessionTerminate += new SBUtils.TNotifyEvent(this.HandleTerminateConnection);
				// The thread is added under the write lock and before Resume. This keeps
				// HandleTerminateConnection from trying to remove it before it is present.
				FConnectionsAccess.WaitToWrite();
				try
				{
					FConnections.Add(Thread);
				}
				finally
				{
					FConnectionsAccess.Done();
				}
				// OnNewConnection sees a fully configured thread that is already listed but not
				// yet resumed.
				this.DoNewConnection(Thread);
				// Only now does the session thread start running its protocol work.
				Thread.Resume();
			}
		}

		/// <summary>
		/// Terminate callback for session threads, where Sender is the thread that raised it.
		/// ArrayList.Remove ignores items not in the list, so a repeated or late notification
		/// leaves the list unchanged.
		/// </summary>
		protected internal void HandleTerminateConnection(System.Object Sender)
		{
			FConnectionsAccess.WaitToWrite();
			try
			{
				FConnections.Remove(Sender);
			}
			finally
			{
				FConnectionsAccess.Done();
			}
		}

		protected internal string FRemoteCharset;
		protected internal bool FObfuscateHandshake;
		protected internal string FObfuscationPassword;
		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		/// <summary>
		/// Custom text encoding kept alongside UseUTF8 and RemoteCharset. This class only stores
		/// it.
		/// </summary>
		protected internal System.Text.Encoding FCustomEncoding;
		
		/// <summary>
		/// One settings object shared by all accepted sockets through ApplySettings. It is created
		/// in the constructor without a socket and released in Destroy.
		/// </summary>
		protected internal SBSocket.TElSocketSettings FSocketSettings;
		
		/// <summary>
		/// Handler fields stay null until subscribed through the matching event. A null field means
		/// no handler, as the Do methods below test.
		/// </summary>
		protected internal SBSSHServer.TSSHAuthPasswordEvent FOnAuthPassword;
		protected internal SBSSHCommon.TSSHAuthenticationFailedEvent FOnAuthFailed;
		protected internal SBSSHServer.TSSHServerForwardingRequestEvent FOnServerForwardingRequest;
		protected internal SBSSHServer.TSSHOpenSubsystemEvent FOnOpenSubsystem;
		protected internal SBSSHServer.TSSHOpenShellEvent FOnOpenShell;
		protected internal SBSSHServer.TSSHAuthKeyboardEvent FOnAuthKeyboard;
		protected internal SBSSHServer.TSSHOpenCommandEvent FOnOpenCommand;
		protected internal SBSSHServer.TSSHAuthKeyboardResponseEvent FOnAuthKeyboardResponse;
		protected internal SBSSHServer.TSSHAuthBannerEvent FOnAuthBanner;
		protected internal SBSSHServer.TSSHAuthHostbasedEvent FOnAuthHostbased;
		protected internal SBSSHServer.TSSHBeforeOpenSubsystemEvent FOnBeforeOpenSubsystem;
		protected internal SBSSHServer.TSSHBeforeOpenShellEvent FOnBeforeOpenShell;
		protected internal SBSSHServer.TSSHBeforeOpenCommandEvent FOnBeforeOpenCommand;
		protected internal SBSSHServer.TSSHOpenServerForwardingEvent FOnOpenServerForwarding;
		protected internal SBSSHServer.TSSHOpenClientForwardingEvent FOnOpenClientForwarding;
		protected internal SBSSHServer.TSSHOpenSessionEvent FOnOpenSession;
		protected internal SBSSHServer.TSSHAuthPasswordChangeEvent FOnAuthPasswordChange;
		protected internal SBSSHServer.TSSHServerForwardingCancelEvent FOnServerForwardingCancel;
		protected internal SBSSHServer.TSSHFurtherAuthNeededEvent FOnFurtherAuthNeeded;
		protected internal SBSSHServer.TSSHSpecialMessageEvent FOnSpecialMessageReceived;
		protected internal SBSSHServer.TSSHAuthPublicKeyEvent FOnAuthPublicKey;
		protected internal SBSSHServer.TSSHAuthAttemptEvent FOnAuthAttempt;
		protected internal SBSSHServer.TSSHServerForwardingFailedEvent FOnServerForwardingFailed;
		protected internal SBSSHServer.TSSHBeforeOpenClientForwardingEvent FOnBeforeOpenClientForwarding;
		protected internal SBSSHServer.TSSHBeforeOpenSessionEvent FOnBeforeOpenSession;
		protected internal SBSSHCommon.TSSHOpenConnectionEvent FOnOpenConnection;
		protected internal SBSSHCommon.TSSHCloseConnectionEvent FOnCloseConnection;
		protected internal SBSSHCommon.TSSHErrorEvent FOnError;
		protected internal SBSSHPubKeyCommon.TSBSSHPublicKeyListEvent FOnPubKeyList;
		protected internal SBSSHPubKeyCommon.TSBSSHPublicKeyListAttributesEvent FOnPubKeyListAttributes;
		protected internal SBSSHPubKeyCommon.TSBSSHPublicKeyAddEvent FOnPubKeyAdd;
		protected internal SBSSHPubKeyCommon.TSBSSHPublicKeyReceiveEvent FOnPubKeyReceive;
		protected internal SBSSHPubKeyCommon.TSBSSHPublicKeyAttrubuteSupportedEvent FOnPubKeyAttributeSupported;
		protected internal SBUtils.TNotifyEvent FOnPubKeyOpen;
		protected internal SBSSHPubKeyCommon.TSBSSHPublicKeyStatusEvent FOnPubKeyStatus;
		protected internal SBSSHPubKeyCommon.TSBSSHPublicKeySendEvent FOnPubKeySend;
		protected internal SBSSHPubKeyCommon.TSBSSHPublicKeyErrorEvent FOnPubKeyError;
		protected internal SBUtils.TNotifyEvent FOnPubKeyClose;
		protected internal SBSSHPubKeyCommon.TSBSSHPublicKeyRemoveEvent FOnPubKeyRemove;
		protected internal SBSSHCommon.TSSHKexInitReceivedEvent FOnKexInitReceived;
		protected internal SBSSHServer.TSSHEnvironmentVariableReceivedEvent FOnEnvironmentVariableReceived;
		/// <summary>
		/// Consulted for every accepted socket before a session thread exists.
		/// </summary>
		protected internal TSBSimpleSSHServerBeforeNewConnectionEvent FOnBeforeNewConnection;
		/// <summary>
		/// Raised once per accepted connection with the new session thread.
		/// </summary>
		protected internal TSBSimpleSSHServerNewConnectionEvent FOnNewConnection;
		
		/// <summary>
		/// Reject is forced to false so connections are accepted when no handler is attached. The
		/// handler receives the remote address and bound port and may set Reject to true to refuse
		/// the socket.
		/// </summary>
		protected internal void DoBeforeNewConnection(SBSocket.TElSocket Socket, ref bool Reject)
		{
			Reject = false;
			if (FOnBeforeNewConnection != null)
				FOnBeforeNewConnection(this, Socket.RemoteAddress, Socket.BoundPort, ref Reject);
		}

		/// <summary>
		/// Invokes the new-connection handlers only when at least one is subscribed. The delegate
		/// can be null after the last handler is removed.
		/// </summary>
		protected internal void DoNewConnection(TElSimpleSSHServerSessionThread Session)
		{
			if (FOnNewConnection != null)
				FOnNewConnection(this, Session);
		}

		/// <summary>
		/// Starts or stops the server. Repeating the current state does nothing, because each
		/// branch requires the opposite current value.
		/// </summary>
		protected internal void SetActive(bool Value)
		{
			if (Value && !this.Active)
			{
				// Keys are ensured before the listener exists, so a key generation exception
				// leaves the server inactive.
				this.EnsureKeysReady();
				// Owner is assigned before Resume, so the listening thread has its server
				// reference when it starts working.
				this.FListeningThread = new TElSimpleSSHServerListeningThread(true);
				this.FListeningThread.Owner = this;
				this.FListeningThread.Resume();
			}
			else if (Value == false && this.Active == true)
			{
				// Shutdown order matters: the listener is told to stop and waited for before it is
				// released, so no new connection arrives while the session list is being torn
				// down.
				this.FListeningThread.Terminate();
				this.FListeningThread.WaitFor();
				// The listener reference goes through a temporary for the release helper and is
				// cast back, after which Active reports false.
				System.Object o = this.FListeningThread;
				SBUtils.__Global.FreeAndNil(ref o);
				this.FListeningThread = (TElSimpleSSHServerListeningThread)o;
				// Terminates the session threads still registered. The list and its lock are
				// passed together so the helper can use the same locking as the add and remove
				// paths.
				__Global.TerminateThreadList(FConnections, FConnectionsAccess);
			}
		}

		protected internal SBSSHKeyStorage.TElSSHCustomKeyStorage GetKeyStorage()
		{
			return this.FKeyStorage;
		}

		/// <summary>
		/// Rejects a change while active because the running sessions were set up against the
		/// storage checked at activation.
		/// </summary>
		protected internal void SetKeyStorage(SBSSHKeyStorage.TElSSHCustomKeyStorage Value)
		{
			if (this.Active)
			{
                throw new EElSSHError("Can not change KeyStorage on active server");
			}
			this.FKeyStorage = Value;
		}

		/// <summary>
		/// Unlike SetKeyStorage, this setter does not check Active, so the manager can be replaced
		/// at any time.
		/// </summary>
		protected internal void SetCryptoProviderManager(SBCryptoProv.TElCustomCryptoProviderManager Value)
		{
			this.FCryptoProviderManager = Value;
		}

		public TElSimpleSSHServer(SBUtils.TSBComponentBase AOwner) : base()
		{
			this.FHost = "0.0.0.0";
			this.FPort = 22;
			this.FAllowShell = true;
			this.FAllowCommand = true;
			this.FSessionTimeout = 360000;
			this.FHandshakeTimeout = 30000;
			this.FConnections = new System.Collections.ArrayList();
			this.FConnectionsAccess = new SBSharedResource.TElSharedResource();
			// Set through the property rather than the field; the setter only assigns
			// FCompressionLevel. No range check is applied to 9 or to any later value.
			this.CompressionLevel = 9;
			this.FSSHAuthOrder = default(SBSSHCommon.TSBSSHAuthOrder);
			// The default authentication types value 30 is stored as-is and not interpreted by
			// this class.
			this.FAuthenticationTypes = 30;
			this.CloseIfNoActiveTunnels = true;
			// Users and socket settings are created here and owned by the component until Destroy
			// releases them.
			this.FUsers = new TElSSHUsers(null);
			this.FSocketSettings = new SBSocket.TElSocketSettings((SBSocket.TElSocket)null);
		}

		/// <summary>
		/// Tears down in dependency order. It deactivates first so the listener and every session
		/// thread are stopped before the lock, connection list and key storage they use are
		/// released.
		/// </summary>
		public override void Destroy()
		{
			// Going through the Active property runs the full SetActive shutdown, including
			// waiting for the listener. It does nothing when the server is already inactive.
			this.Active = false;
			System.Object o;
			// Each owned object is passed to the release helper through a temporary, and whatever
			// the helper leaves there is cast back into the field.
			o = FSocketSettings;
			SBUtils.__Global.FreeAndNil(ref o);
			FSocketSettings = (SBSocket.TElSocketSettings)o;
			o = FUsers;
			SBUtils.__Global.FreeAndNil(ref o);
			FUsers = (TElSSHUsers)o;
			o = FConnectionsAccess;
			SBUtils.__Global.FreeAndNil(ref o);
			FConnectionsAccess = (SBSharedResource.TElSharedResource)o;
			o = FConnections;
			SBUtils.__Global.FreeAndNil(ref o);
			FConnections = (System.Collections.ArrayList)o;
			// Only the internally generated storage is released. The caller-supplied FKeyStorage
			// is left to its owner.
			o = FInternalKeyStorage;
			SBUtils.__Global.FreeAndNil(ref o);
			FInternalKeyStorage = (SBSSHKeyStorage.TElSSHCustomKeyStorage)o;
			// The base destroy runs last, after every owned member has been handled.
			base.Destroy();
		}

		/// <summary>
		/// Exposes the fallback storage so code inside the assembly can reach the generated key. It
		/// is null until EnsureKeysReady creates it.
		/// </summary>
		protected internal SBSSHKeyStorage.TElSSHCustomKeyStorage InternalKeyStorage { get { return FInternalKeyStorage; } }  

		/// <summary>
		/// Read-only reference, but the settings object itself can be changed, and changes apply to
		/// sockets accepted afterwards.
		/// </summary>
		public SBSocket.TElSocketSettings SocketSettings { get { return FSocketSettings; } }  

		/// <summary>
		/// Reading tests for a listening thread. Writing starts or stops the server through
		/// SetActive.
		/// </summary>
		public bool Active { get { return GetActive(); } set { SetActive(value); } }

		public bool AllowShell { get { return FAllowShell; } set { FAllowShell = value; } }

		public bool AllowCommand { get { return FAllowCommand; } set { FAllowCommand = value; } }

		public bool AllowClientForwarding { get { return FAllowClientForwarding; } set { FAllowClientForwarding = value; } }

		public bool AllowServerForwarding { get { return FAllowServerForwarding; } set { FAllowServerForwarding = value; } }

		public bool ForceCompression { get { return FForceCompression; } set { FForceCompression = value; } }

		public string Host { get { return FHost; } set { FHost = value; } }

		public int Port { get { return FPort; } set { FPort = value; } }

		public int DataPortRangeFrom { get { return FDataPortRangeFrom; } set { FDataPortRangeFrom = value; } }

		public int DataPortRangeTo { get { return FDataPortRangeTo; } set { FDataPortRangeTo = value; } }

		public bool UseIPv6 { get { return FUseIPv6; } set { FUseIPv6 = value; } }

		public int SessionTimeout { get { return FSessionTimeout; } set { FSessionTimeout = value; } }

		public int HandshakeTimeout { get { return FHandshakeTimeout; } set { FHandshakeTimeout = value; } }

		/// <summary>
		/// The setter throws EElSSHError while the server is active. The getter always returns the
		/// caller-supplied storage, never the internal fallback.
		/// </summary>
		public SBSSHKeyStorage.TElSSHCustomKeyStorage KeyStorage { get { return GetKeyStorage(); } set { SetKeyStorage(value); } }

		public SBSSHCommon.TSBSSHAuthOrder SSHAuthOrder { get { return FSSHAuthOrder; } set { FSSHAuthOrder = value; } }

		public string SoftwareName { get { return FSoftwareName; } set { FSoftwareName = value; } }

		/// <summary>
		/// Stored without validation, so any int is accepted.
		/// </summary>
		public int CompressionLevel { get { return FCompressionLevel; } set { FCompressionLevel = value; } }

		public int AuthenticationTypes { get { return FAuthenticationTypes; } set { FAuthenticationTypes = value; } }

		public bool CloseIfNoActiveTunnels { get { return FCloseIfNoActiveTunnels; } set { FCloseIfNoActiveTunnels = value; } }

		public bool UseUTF8 { get { return FUseUTF8; } set { FUseUTF8 = value; } }

		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager { get { return FCryptoProviderManager; } set { SetCryptoProviderManager(value); } }

		public System.Text.Encoding CustomEncoding { get { return FCustomEncoding; } set { FCustomEncoding = value; } }

		public string RemoteCharset { get { return FRemoteCharset; } set { FRemoteCharset = value; } }

		public bool ObfuscateHandshake { get { return FObfuscateHandshake; } set { FObfuscateHandshake = value; } }

		public string ObfuscationPassword { get { return FObfuscationPassword; } set { FObfuscationPassword = value; } }

		
		
		
		
		/// <summary>
		/// Read-only reference created in the constructor and released in Destroy.
		/// </summary>
		public TElSSHUsers Users { get { return FUsers; } }  
		
		/// <summary>
		/// Each event uses explicit accessors over its field. Delegate.Combine appends a handler to
		/// the multicast list and accepts a null starting field.
		/// </summary>
		public event SBSSHServer.TSSHAuthAttemptEvent OnAuthAttempt
		{
			add
			{
				FOnAuthAttempt = (SBSSHServer.TSSHAuthAttemptEvent) Delegate.Combine(FOnAuthAttempt, value);
			}
			remove
			{
				// Delegate.Remove drops the last matching occurrence and leaves the list unchanged
				// when the handler is absent. Removing the only handler returns null.
				FOnAuthAttempt = (SBSSHServer.TSSHAuthAttemptEvent) Delegate.Remove(FOnAuthAttempt, value);
			}
		}



		public event SBSSHCommon.TSSHAuthenticationFailedEvent OnAuthFailed
		{
			add
			{
				FOnAuthFailed = (SBSSHCommon.TSSHAuthenticationFailedEvent) Delegate.Combine(FOnAuthFailed, value);
			}
			remove
			{
				FOnAuthFailed = (SBSSHCommon.TSSHAuthenticationFailedEvent) Delegate.Remove(FOnAuthFailed, value);
			}
		}



		public event SBSSHServer.TSSHAuthBannerEvent OnAuthBanner
		{
			add
			{
				FOnAuthBanner = (SBSSHServer.TSSHAuthBannerEvent) Delegate.Combine(FOnAuthBanner, value);
			}
			remove
			{
				FOnAuthBanner = (SBSSHServer.TSSHAuthBannerEvent) Delegate.Remove(FOnAuthBanner, value);
			}
		}



		public event SBSSHServer.TSSHAuthPasswordEvent OnAuthPassword
		{
			add
			{
				FOnAuthPassword = (SBSSHServer.TSSHAuthPasswordEvent) Delegate.Combine(FOnAuthPassword, value);
			}
			remove
			{
				FOnAuthPassword = (SBSSHServer.TSSHAuthPasswordEvent) Delegate.Remove(FOnAuthPassword, value);
			}
		}



		public event SBSSHServer.TSSHAuthPasswordChangeEvent OnAuthPasswordChange
		{
			add
			{
				FOnAuthPasswordChange = (SBSSHServer.TSSHAuthPasswordChangeEvent) Delegate.Combine(FOnAuthPasswordChange, value);
			}
			remove
			{
				FOnAuthPasswordChange = (SBSSHServer.TSSHAuthPasswordChangeEvent) Delegate.Remove(FOnAuthPasswordChange, value);
			}
		}



		public event SBSSHServer.TSSHAuthPublicKeyEvent OnAuthPublicKey
		{
			add
			{
				FOnAuthPublicKey = (SBSSHServer.TSSHAuthPublicKeyEvent) Delegate.Combine(FOnAuthPublicKey, value);
			}
			remove
			{
				FOnAuthPublicKey = (SBSSHServer.TSSHAuthPublicKeyEvent) Delegate.Remove(FOnAuthPublicKey, value);
			}
		}



		public event SBSSHServer.TSSHAuthHostbasedEvent OnAuthHostbased
		{
			add
			{
				FOnAuthHostbased = (SBSSHServer.TSSHAuthHostbasedEvent) Delegate.Combine(FOnAuthHostbased, value);
			}
			remove
			{
				FOnAuthHostbased = (SBSSHServer.TSSHAuthHostbasedEvent) Delegate.Remove(FOnAuthHostbased, value);
			}
		}

		
		
		
		
		public event SBSSHServer.TSSHAuthKeyboardEvent OnAuthKeyboard
		{
			add
			{
				FOnAuthKeyboard = (SBSSHServer.TSSHAuthKeyboardEvent) Delegate.Combine(FOnAuthKeyboard, value);
			}
			remove
			{
				FOnAuthKeyboard = (SBSSHServer.TSSHAuthKeyboardEvent) Delegate.Remove(FOnAuthKeyboard, value);
			}
		}



		public event SBSSHServer.TSSHAuthKeyboardResponseEvent OnAuthKeyboardResponse
		{
			add
			{
				FOnAuthKeyboardResponse = (SBSSHServer.TSSHAuthKeyboardResponseEvent) Delegate.Combine(FOnAuthKeyboardResponse, value);
			}
			remove
			{
				FOnAuthKeyboardResponse = (SBSSHServer.TSSHAuthKeyboardResponseEvent) Delegate.Remove(FOnAuthKeyboardResponse, value);
			}
		}



		public event SBSSHServer.TSSHFurtherAuthNeededEvent OnFurtherAuthNeeded
		{
			add
			{
				FOnFurtherAuthNeeded = (SBSSHServer.TSSHFurtherAuthNeededEvent) Delegate.Combine(FOnFurtherAuthNeeded, value);
			}
			remove
			{
				FOnFurtherAuthNeeded = (SBSSHServer.TSSHFurtherAuthNeededEvent) Delegate.Remove(FOnFurtherAuthNeeded, value);
			}
		}




		// Connection and Session events

		public event SBSSHServer.TSSHBeforeOpenSessionEvent OnBeforeOpenSession
		{
			add
			{
				FOnBeforeOpenSession = (SBSSHServer.TSSHBeforeOpenSessionEvent) Delegate.Combine(FOnBeforeOpenSession, value);
			}
			remove
			{
				FOnBeforeOpenSession = (SBSSHServer.TSSHBeforeOpenSessionEvent) Delegate.Remove(FOnBeforeOpenSession, value);
			}
		}



		public event SBSSHServer.TSSHBeforeOpenShellEvent OnBeforeOpenShell
		{
			add
			{
				FOnBeforeOpenShell = (SBSSHServer.TSSHBeforeOpenShellEvent) Delegate.Combine(FOnBeforeOpenShell, value);
			}
			remove
			{
				FOnBeforeOpenShell = (SBSSHServer.TSSHBeforeOpenShellEvent) Delegate.Remove(FOnBeforeOpenShell, value);
			}
		}



		public event SBSSHServer.TSSHBeforeOpenCommandEvent OnBeforeOpenCommand
		{
			add
			{
				FOnBeforeOpenCommand = (SBSSHServer.TSSHBeforeOpenCommandEvent) Delegate.Combine(FOnBeforeOpenCommand, value);
			}
			remove
			{
				FOnBeforeOpenCommand = (SBSSHServer.TSSHBeforeOpenCommandEvent) Delegate.Remove(FOnBeforeOpenCommand, value);
			}
		}



		public event SBSSHServer.TSSHBeforeOpenSubsystemEvent OnBeforeOpenSubsystem
		{
			add
			{
				FOnBeforeOpenSubsystem = (SBSSHServer.TSSHBeforeOpenSubsystemEvent) Delegate.Combine(FOnBeforeOpenSubsystem, value);
			}
			remove
			{
				FOnBeforeOpenSubsystem = (SBSSHServer.TSSHBeforeOpenSubsystemEvent) Delegate.Remove(FOnBeforeOpenSubsystem, value);
			}
		}



		public event SBSSHServer.TSSHBeforeOpenClientForwardingEvent OnBeforeOpenClientForwarding
		{
			add
			{
				FOnBeforeOpenClientForwarding = (SBSSHServer.TSSHBeforeOpenClientForwardingEvent) Delegate.Combine(FOnBeforeOpenClientForwarding, value);
			}
			remove
			{
				FOnBeforeOpenClientForwarding = (SBSSHServer.TSSHBeforeOpenClientForwardingEvent) Delegate.Remove(FOnBeforeOpenClientForwarding, value);
			}
		}
		
		
		
		public event SBSSHServer.TSSHOpenSessionEvent OnOpenSession
		{
			add
			{
				FOnOpenSession = (SBSSHServer.TSSHOpenSessionEvent) Delegate.Combine(FOnOpenSession, value);
			}
			remove
			{
				FOnOpenSession = (SBSSHServer.TSSHOpenSessionEvent) Delegate.Remove(FOnOpenSession, value);
			}
		}



		public event SBSSHServer.TSSHOpenShellEvent OnOpenShell
		{
			add
			{
				FOnOpenShell = (SBSSHServer.TSSHOpenShellEvent) Delegate.Combine(FOnOpenShell, value);
			}
			remove
			{
				FOnOpenShell = (SBSSHServer.TSSHOpenShellEvent) Delegate.Remove(FOnOpenShell, value);
			}
		}



		public event SBSSHServer.TSSHOpenCommandEvent OnOpenCommand
		{
			add
			{
				FOnOpenCommand = (SBSSHServer.TSSHOpenCommandEvent) Delegate.Combine(FOnOpenCommand, value);
			}
			remove
			{
				FOnOpenCommand = (SBSSHServer.TSSHOpenCommandEvent) Delegate.Remove(FOnOpenCommand, value);
			}
		}



		public event SBSSHServer.TSSHOpenSubsystemEvent OnOpenSubsystem
		{
			add
			{
				FOnOpenSubsystem = (SBSSHServer.TSSHOpenSubsystemEvent) Delegate.Combine(FOnOpenSubsystem, value);
			}
			remove
			{
				FOnOpenSubsystem = (SBSSHServer.TSSHOpenSubsystemEvent) Delegate.Remove(FOnOpenSubsystem, value);
			}
		}



		public event SBSSHServer.TSSHOpenClientForwardingEvent OnOpenClientForwarding
		{
			add
			{
				FOnOpenClientForwarding = (SBSSHServer.TSSHOpenClientForwardingEvent) Delegate.Combine(FOnOpenClientForwarding, value);
			}
			remove
			{
				FOnOpenClientForwarding = (SBSSHServer.TSSHOpenClientForwardingEvent) Delegate.Remove(FOnOpenClientForwarding, value);
			}
		}
		
		
		
		public event SBSSHServer.TSSHOpenServerForwardingEvent OnOpenServerForwarding
		{
			add
			{
				FOnOpenServerForwarding = (SBSSHServer.TSSHOpenServerForwardingEvent) Delegate.Combine(FOnOpenServerForwarding, value);
			}
			remove
			{
				FOnOpenServerForwarding = (SBSSHServer.TSSHOpenServerForwardingEvent) Delegate.Remove(FOnOpenServerForwarding, value);
			}
		}



		public event SBSSHServer.TSSHServerForwardingFailedEvent OnServerForwardingFailed
		{
			add
			{
				FOnServerForwardingFailed = (SBSSHServer.TSSHServerForwardingFailedEvent) Delegate.Combine(FOnServerForwardingFailed, value);
			}
			remove
			{
				FOnServerForwardingFailed = (SBSSHServer.TSSHServerForwardingFailedEvent) Delegate.Remove(FOnServerForwardingFailed, value);
			}
		}



		public event SBSSHServer.TSSHServerForwardingRequestEvent OnServerForwardingRequest
		{
			add
			{
				FOnServerForwardingRequest = (SBSSHServer.TSSHServerForwardingRequestEvent) Delegate.Combine(FOnServerForwardingRequest, value);
			}
			remove
			{
				FOnServerForwardingRequest = (SBSSHServer.TSSHServerForwardingRequestEvent) Delegate.Remove(FOnServerForwardingRequest, value);
			}
		}



		public event SBSSHServer.TSSHServerForwardingCancelEvent OnServerForwardingCancel
		{
			add
			{
				FOnServerForwardingCancel = (SBSSHServer.TSSHServerForwardingCancelEvent) Delegate.Combine(FOnServerForwardingCancel, value);
			}
			remove
			{
				FOnServerForwardingCancel = (SBSSHServer.TSSHServerForwardingCancelEvent) Delegate.Remove(FOnServerForwardingCancel, value);
			}
		}
		
		
		
		public event SBSSHServer.TSSHSpecialMessageEvent OnSpecialMessageReceived
		{
			add
			{
				FOnSpecialMessageReceived = (SBSSHServer.TSSHSpecialMessageEvent) Delegate.Combine(FOnSpecialMessageReceived, value);
			}
			remove
			{
				FOnSpecialMessageReceived = (SBSSHServer.TSSHSpecialMessageEvent) Delegate.Remove(FOnSpecialMessageReceived, value);
			}
		}



		public event SBSSHCommon.TSSHKexInitReceivedEvent OnKexInitReceived
		{
			add
			{
				FOnKexInitReceived = (SBSSHCommon.TSSHKexInitReceivedEvent) Delegate.Combine(FOnKexInitReceived, value);
			}
			remove
			{
				FOnKexInitReceived = (SBSSHCommon.TSSHKexInitReceivedEvent) Delegate.Remove(FOnKexInitReceived, value);
			}
		}



		public event SBSSHServer.TSSHEnvironmentVariableReceivedEvent OnEnvironmentVariableReceived
		{
			add
			{
				FOnEnvironmentVariableReceived = (SBSSHServer.TSSHEnvironmentVariableReceivedEvent) Delegate.Combine(FOnEnvironmentVariableReceived, value);
			}
			remove
			{
				FOnEnvironmentVariableReceived = (SBSSHServer.TSSHEnvironmentVariableReceivedEvent) Delegate.Remove(FOnEnvironmentVariableReceived, value);
			}
		}



		/// <summary>
		/// Subscribers are called through DoBeforeNewConnection. With several handlers, the Reject
		/// value left by the last one called decides.
		/// </summary>
		public event TSBSimpleSSHServerBeforeNewConnectionEvent OnBeforeNewConnection
		{
			add
			{
				FOnBeforeNewConnection = (TSBSimpleSSHServerBeforeNewConnectionEvent) Delegate.Combine(FOnBeforeNewConnection, value);
			}
			remove
			{
				FOnBeforeNewConnection = (TSBSimpleSSHServerBeforeNewConnectionEvent) Delegate.Remove(FOnBeforeNewConnection, value);
			}
		}


		/// <summary>
		/// Subscribers are called through DoNewConnection before the session thread is resumed, so
		/// they can still adjust the thread.
		/// </summary>
		public event TSBSimpleSSHServerNewConnectionEvent OnNewConnection
		{
			add
			{
				FOnNewConnection = (TSBSimpleSSHServerNewConnectionEvent) Delegate.Combine(FOnNewConnection, value);
			}
			remove
			{
				FOnNewConnection = (TSBSimpleSSHServerNewConnectionEvent) Delegate.Remove(FOnNewConnection, value);
			}
		}



		/// <summary>
		/// Stored in FOnOpenConnection through the same combine and remove pattern as the other
		/// events.
		/// </summary>
		public event SBSSHCommon.TSSHOpenConnectionEvent OnOpenConnection
		{
			add
			{
				FOnOpenConnection = (SBSSHCommon.TSSHOpenConnectionEvent) Delegate.Combine(FOnOpenConnection, value);
			}
			remove
			{
				FOnOpenConnection = (SBSSHCommon.TSSHOpenConnectionEvent) Delegate.Remove(FOnOpenConnection, value);
			}
		}	
		
		
		
		public event SBSSHCommon.TSSHCloseConnectionEvent OnCloseConnection
		{
			add
			{
				FOnCloseConnection = (SBSSHCommon.TSSHCloseConnectionEvent) Delegate.Combine(FOnCloseConnection, value);
			}
			remove
			{
				FOnCloseConnection = (SBSSHCommon.TSSHCloseConnectionEvent) Delegate.Remove(FOnCloseConnection, value);
			}
		}
		
		
		
		/// <summary>
		/// Error handlers are kept in FOnError. The shown code never invokes them itself.
		/// </summary>
		public event SBSSHCommon.TSSHErrorEvent OnError
		{
			add
			{
				FOnError = (SBSSHCommon.TSSHErrorEvent) Delegate.Combine(FOnError, value);
			}
			remove
			{
				FOnError = (SBSSHCommon.TSSHErrorEvent) Delegate.Remove(FOnError, value);
			}
		}
		
		
		
		// PubKey events

		public event SBSSHPubKeyCommon.TSBSSHPublicKeyReceiveEvent OnPubKeyReceive
		{
			add
			{
				FOnPubKeyReceive = (SBSSHPubKeyCommon.TSBSSHPublicKeyReceiveEvent) Delegate.Combine(FOnPubKeyReceive, value);
			}
			remove
			{
				FOnPubKeyReceive = (SBSSHPubKeyCommon.TSBSSHPublicKeyReceiveEvent) Delegate.Remove(FOnPubKeyReceive, value);
			}
		}



		public event SBSSHPubKeyCommon.TSBSSHPublicKeySendEvent OnPubKeySend
		{
			add
			{
				FOnPubKeySend = (SBSSHPubKeyCommon.TSBSSHPublicKeySendEvent) Delegate.Combine(FOnPubKeySend, value);
			}
			remove
			{
				FOnPubKeySend = (SBSSHPubKeyCommon.TSBSSHPublicKeySendEvent) Delegate.Remove(FOnPubKeySend, value);
			}
		}



		/// <summary>
		/// Uses the plain notify signature, so handlers receive only the sender.
		/// </summary>
		public event SBUtils.TNotifyEvent OnPubKeyClose
		{
			add
			{
				FOnPubKeyClose = (SBUtils.TNotifyEvent) Delegate.Combine(FOnPubKeyClose, value);
			}
			remove
			{
				FOnPubKeyClose = (SBUtils.TNotifyEvent) Delegate.Remove(FOnPubKeyClose, value);
			}
		}



		public event SBSSHPubKeyCommon.TSBSSHPublicKeyErrorEvent OnPubKeyError
		{
			add
			{
				FOnPubKeyError = (SBSSHPubKeyCommon.TSBSSHPublicKeyErrorEvent) Delegate.Combine(FOnPubKeyError, value);
			}
			remove
			{
				FOnPubKeyError = (SBSSHPubKeyCommon.TSBSSHPublicKeyErrorEvent) Delegate.Remove(FOnPubKeyError, value);
			}
		}



		/// <summary>
		/// Paired with OnPubKeyClose and uses the same notify delegate type.
		/// </summary>
		public event SBUtils.TNotifyEvent OnPubKeyOpen
		{
			add
			{
				FOnPubKeyOpen = (SBUtils.TNotifyEvent) Delegate.Combine(FOnPubKeyOpen, value);
			}
			remove
			{
				FOnPubKeyOpen = (SBUtils.TNotifyEvent) Delegate.Remove(FOnPubKeyOpen, value);
			}
		}



		public event SBSSHPubKeyCommon.TSBSSHPublicKeyStatusEvent OnPubKeyStatus
		{
			add
			{
				FOnPubKeyStatus = (SBSSHPubKeyCommon.TSBSSHPublicKeyStatusEvent) Delegate.Combine(FOnPubKeyStatus, value);
			}
			remove
			{
				FOnPubKeyStatus = (SBSSHPubKeyCommon.TSBSSHPublicKeyStatusEvent) Delegate.Remove(FOnPubKeyStatus, value);
			}
		}



		public event SBSSHPubKeyCommon.TSBSSHPublicKeyAddEvent OnPubKeyAdd
		{
			add
			{
				FOnPubKeyAdd = (SBSSHPubKeyCommon.TSBSSHPublicKeyAddEvent) Delegate.Combine(FOnPubKeyAdd, value);
			}
			remove
			{
				FOnPubKeyAdd = (SBSSHPubKeyCommon.TSBSSHPublicKeyAddEvent) Delegate.Remove(FOnPubKeyAdd, value);
			}
		}



		public event SBSSHPubKeyCommon.TSBSSHPublicKeyRemoveEvent OnPubKeyRemove
		{
			add
			{
				FOnPubKeyRemove = (SBSSHPubKeyCommon.TSBSSHPublicKeyRemoveEvent) Delegate.Combine(FOnPubKeyRemove, value);
			}
			remove
			{
				FOnPubKeyRemove = (SBSSHPubKeyCommon.TSBSSHPublicKeyRemoveEvent) Delegate.Remove(FOnPubKeyRemove, value);
			}
		}



		public event SBSSHPubKeyCommon.TSBSSHPublicKeyListEvent OnPubKeyList
		{
			add
			{
				FOnPubKeyList = (SBSSHPubKeyCommon.TSBSSHPublicKeyListEvent) Delegate.Combine(FOnPubKeyList, value);
			}
			remove
			{
				FOnPubKeyList = (SBSSHPubKeyCommon.TSBSSHPublicKeyListEvent) Delegate.Remove(FOnPubKeyList, value);
			}
		}



		public event SBSSHPubKeyCommon.TSBSSHPublicKeyListAttributesEvent OnPubKeyListAttributes
		{
			add
			{
				FOnPubKeyListAttributes = (SBSSHPubKeyCommon.TSBSSHPublicKeyListAttributesEvent) Delegate.Combine(FOnPubKeyListAttributes, value);
			}
			remove
			{
				FOnPubKeyListAttributes = (SBSSHPubKeyCommon.TSBSSHPublicKeyListAttributesEvent) Delegate.Remove(FOnPubKeyListAttributes, value);
			}
		}



		/// <summary>
		/// Last public-key event. It follows the same accessor pattern, with handlers stored in
		/// FOnPubKeyAttributeSupported.
		/// </summary>
		public event SBSSHPubKeyCommon.TSBSSHPublicKeyAttrubuteSupportedEvent OnPubKeyAttributeSupported
		{
			add
			{
				FOnPubKeyAttributeSupported = (SBSSHPubKeyCommon.TSBSSHPublicKeyAttrubuteSupportedEvent) Delegate.Combine(FOnPubKeyAttributeSupported, value);
			}
			remove
			{
				FOnPubKeyAttributeSupported = (SBSSHPubKeyCommon.TSBSSHPublicKeyAttrubuteSupportedEvent) Delegate.Remove(FOnPubKeyAttributeSupported, value);
			}
		}

		
	}
}
