using System;
using System.CodeDom.Compiler;
using SBSSHKeyStorage;
using SBSSHCommon;
using SBStringList;
using SBSSHConstants;
using SBX509;
using SBSharedResource;
using SBUtils;
using SBConstants;
using SBSSHUtils;
using SBCryptoProv;
using SBMath;
using SBHashFunction;

namespace SBSSHServer
{
	public partial class TElSSHServer : SBSSHCommon.TElSSHClass
	{
		/// <summary>
		/// Reads the data available from the transport and processes it
		/// </summary>
		public void DataAvailable()
		{
			// Runs under the write lock for its whole length, so receiving, appending to the input
			// buffer and parsing never overlap with a send or a close on another thread.
			int BytesReceived = 0;
			FSharedResource.WaitToWrite();
			try
			{
				// FInBufferNeeded is the number of bytes the parser still wants; zero means no
				// read is pending, so nothing is received.
				if (FInBufferNeeded == 0)
					return;

                // The input buffer must hold the bytes already collected plus the ones still
                // wanted. For example, with 5 bytes at index 5 and 11 more needed, it is grown to
                // at least 16.
                if (((FInBuffer == null) ? 0 : FInBuffer.Length) < FInBufferIndex + FInBufferNeeded)
					SBSSHCommon.__Global.SSHMemoryManager().ResizeArray(ref FInBuffer, FInBufferIndex + FInBufferNeeded);
				if (((FRecvBuffer == null) ? 0 : FRecvBuffer.Length) < FInBufferNeeded)
					SBSSHCommon.__Global.SSHMemoryManager().ResizeArray(ref FRecvBuffer, FInBufferNeeded);
				// Keeps the original receive buffer, because DoReceive takes it by reference and
				// may swap in an array of its own.
				byte[] RecvBuffer = FRecvBuffer;
				try
				{
					DoReceive(ref FRecvBuffer, FInBufferNeeded, ref BytesReceived);
				}
				finally
				{
					// If DoReceive replaced the buffer, its data is copied back into the original
					// array and the original is restored. The count is first capped to
					// FInBufferNeeded, so the copy never goes past the length the original array
					// was sized to. This also runs when DoReceive throws.
					if (RecvBuffer != FRecvBuffer)
					{
						if (BytesReceived > FInBufferNeeded)
							BytesReceived = FInBufferNeeded;
						SBUtils.__Global.SBMove(FRecvBuffer, 0, RecvBuffer, 0, BytesReceived);
						FRecvBuffer = RecvBuffer;
					}
				}
				// Appends the received bytes at FInBufferIndex. A receive of zero bytes copies
				// nothing and leaves the counters unchanged.
				SBUtils.__Global.SBMove(FRecvBuffer, 0, FInBuffer, FInBufferIndex, BytesReceived);
				if (BytesReceived > 0)
				{
					FInBufferIndex += BytesReceived;
					FInBufferNeeded -= BytesReceived;
					// Parsing starts once the requested amount has fully arrived, or on every
					// chunk once the server is ready, so a ready server can act on partial data.
					if ((FInBufferNeeded <= 0) || (FServerState == TSSHServerState.ssReady))
						AnalyseBuffer();
				}
			}
			finally
			{
				FSharedResource.Done();
			}
		}
		
		/// <summary>
		/// see inherited TElSSHClass.RenegotiateCiphers
		/// </summary>
		public override void RenegotiateCiphers()
		{
			// The flag is set before KEXINIT is sent, so any reply that arrives is handled as a
			// renegotiation and not as the first key exchange.
			GetSharedResource().WaitToWrite();
			try
			{
				FRenegotiating = true;
				SSH2SendKexInit();
			}
			finally
			{
				GetSharedResource().Done();
			}
		}
		
		/// <summary>
		/// see inherited TElSSHClass.Close
		/// </summary>
		public override void Close(bool Forced  = false)
		{
			// The license is checked before the lock is taken, so a license failure leaves the
			// connection and its channels untouched.
			SBUtils.__Global.CheckLicenseKey(8);
			if (!SBUtils.__Global.SwSPackageIncluded(14))
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			FSharedResource.WaitToWrite();
			try
			{
				int i = 0;
				TElSSHServerTunnelConnection conn;
				// Closing a tunnel connection may remove it from FChannels, which shifts the next
				// entry into slot i. The index only advances when the same object is still at i;
				// otherwise the slot is checked again.
				while (i < this.FChannels.Count)
				{
					conn = this.FChannels[i] as TElSSHServerTunnelConnection;
					if ((conn != null))
					{
						conn.Close(false);
					}
					// A non-tunnel entry makes conn null, and the reference comparison fails for
					// it as well, so the loop depends on such entries being removed from the list
					// elsewhere.
					if ((i < this.FChannels.Count) && (this.FChannels[i] == (object)conn))
						i++;
				}

				// The channels are closed first, then the base transport, and only after that is
				// the state reset, so channel handlers run while the session still counts as open.
				base.Close(Forced);
				FServerState = TSSHServerState.ssBefore;
			}
			finally
			{
				FSharedResource.Done();
			}
		}
		
		/// <summary>
		/// closes the connection with specified error code and reason
		/// </summary>
		/// <param name=ErrorCode>Error code</param>
		/// <param name=Reason>Reason</param>
		public void Close(int ErrorCode, String Reason)
		{
			SBUtils.__Global.CheckLicenseKey(8);
			if (!SBUtils.__Global.SwSPackageIncluded(14))
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			FSharedResource.WaitToWrite();
			try
			{
				// The state returns to ssBefore after the error disconnect, so the object can
				// accept a new handshake.
				CloseByError(ErrorCode, Reason);
				FServerState = TSSHServerState.ssBefore;
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		#region Properties
		/// <summary>
		/// contains the close reason sent by the client
		/// </summary>
		public String ClientCloseReason
		{
			get
			{
				return FClientCloseReason;
			}
		}

		/// <summary>
		/// Contains the authenticated user name
		/// </summary>
		public String Username
		{
			get
			{
				return FUserName;
			}
		}

		/// <summary>
		/// Contains password change prompt
		/// </summary>
		public byte[] ChangePwdPrompt
		{
			get
			{
				return FChangePwdPrompt;
			}
			set
			{
				FChangePwdPrompt = value;
			}
		}

		/// <summary>
		/// Contains the priorities for supported authentication types
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("AuthTypePriorities")]
		public int this[int Index]
		{
			get
			{
				return GetAuthTypePriorities(Index);
			}
			set
			{
				SetAuthTypePriorities(Index, value);
			}
		}

		/// <summary>
		/// Contains the default window size
		/// </summary>
		public int DefaultWindowSize
		{
			get
			{
				return FDefaultWindowSize;
			}
			set
			{
				FDefaultWindowSize = value;
			}
		}

		/// <summary>
		/// Contains the minimum window size
		/// </summary>
		public int MinWindowSize
		{
			get
			{
				return FMinWindowSize;
			}
			set
			{
				FMinWindowSize = value;
			}
		}

		/// <summary>
		/// Specifies various additional settings that affect the server behavior
		/// </summary>
		public TElSSHServerAdditionalSettings AdditionalSettings
		{
			get
			{
				return FAdditionalSettings;
			}
		}

		/// <summary>
		/// Returns the client software name
		/// </summary>
		public String ClientSoftwareName
		{
			get
			{
				return GetClientSoftwareName();
			}
		}

		/// <summary>
		/// Specifies the subsystems that the server is configured to allow for invocation by the clients.
		/// </summary>
		public SBStringList.TElStringList AllowedSubsystems
		{
			get
			{
				return FAllowedSubsystems;
			}
		}
		
		/// <summary>
		/// Specifies the key storage used by the server to provide KEX-specific (e.g. DH) keypairs
		/// </summary>
		public SBSSHKeyStorage.TElSSHCustomKeyStorage KexKeyStorage
		{
			get
			{
				return FKexKeyStorage;
			}
			set
			{
				SetKexKeyStorage(value);
			}
		}

		/// <summary>
		/// Specifies whether the server operates in thread-safe mode.
		/// </summary>
		public bool ThreadSafe
		{
			get
			{
				return GetThreadSafe();
			}
			set
			{
				SetThreadSafe(value);
			}
		}

		/// <summary>
		/// Defines the stage when the server sends its SSH banner to the client.
		/// </summary>
		public TSBSSHBannerSendStage BannerSendStage
		{
			get
			{
				return FBannerSendStage;
			}
			set
			{
				FBannerSendStage = value;
			}
		}
		
		/// <summary>
		/// Specifies the order in which authentication methods are performed in the SSH protocol.
		/// </summary>
		public SBSSHCommon.TSBSSHAuthOrder SSHAuthOrder
		{
			get
			{
				return FAuthOrder;
			}
			set
			{
				FAuthOrder = value;
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Fired when user authentication is attempted.
		/// </summary>
		public event TSSHAuthAttemptEvent OnAuthAttempt
		{
			// Each accessor replaces the delegate field with a new combined or reduced delegate,
			// without locking, so handlers should be added or removed before the connection
			// starts.
			add
			{
				FOnAuthAttempt = Delegate.Combine(FOnAuthAttempt, value) as TSSHAuthAttemptEvent;
			}
			remove
			{
				FOnAuthAttempt = Delegate.Remove(FOnAuthAttempt, value) as TSSHAuthAttemptEvent;
			}
		}

		/// <summary>
		/// Fired if authentication fails.
		/// </summary>
		public event SBSSHCommon.TSSHAuthenticationFailedEvent OnAuthFailed
		{
			add
			{
				FOnAuthFailed = Delegate.Combine(FOnAuthFailed, value) as SBSSHCommon.TSSHAuthenticationFailedEvent;
			}
			remove
			{
				FOnAuthFailed = Delegate.Remove(FOnAuthFailed, value) as SBSSHCommon.TSSHAuthenticationFailedEvent;
			}
		}

		/// <summary>
		/// Fired when an authentication banner is received.
		/// </summary>
		public event TSSHAuthBannerEvent OnAuthBanner
		{
			add
			{
				FOnAuthBanner = Delegate.Combine(FOnAuthBanner, value) as TSSHAuthBannerEvent;
			}
			remove
			{
				FOnAuthBanner = Delegate.Remove(FOnAuthBanner, value) as TSSHAuthBannerEvent;
			}
		}

		/// <summary>
		/// Fired during password authentication.
		/// </summary>
		public event TSSHAuthPasswordEvent OnAuthPassword
		{
			add
			{
				FOnAuthPassword = Delegate.Combine(FOnAuthPassword, value) as TSSHAuthPasswordEvent;
			}
			remove
			{
				FOnAuthPassword = Delegate.Remove(FOnAuthPassword, value) as TSSHAuthPasswordEvent;
			}
		}

		/// <summary>
		/// Fired during password change authentication.
		/// </summary>
		public event TSSHAuthPasswordChangeEvent OnAuthPasswordChange
		{
			add
			{
				FOnAuthPasswordChange = Delegate.Combine(FOnAuthPasswordChange, value) as TSSHAuthPasswordChangeEvent;
			}
			remove
			{
				FOnAuthPasswordChange = Delegate.Remove(FOnAuthPasswordChange, value) as TSSHAuthPasswordChangeEvent;
			}
		}
		
		/// <summary>
		/// Fired during public keypair authentication.
		/// </summary>
		public event TSSHAuthPublicKeyEvent OnAuthPublicKey
		{
			add
			{
				FOnAuthPublicKey = Delegate.Combine(FOnAuthPublicKey, value) as TSSHAuthPublicKeyEvent;
			}
			remove
			{
				FOnAuthPublicKey = Delegate.Remove(FOnAuthPublicKey, value) as TSSHAuthPublicKeyEvent;
			}
		}

		/// <summary>
		/// Fired during host-based authentication.
		/// </summary>
		public event TSSHAuthHostbasedEvent OnAuthHostbased
		{
			add
			{
				FOnAuthHostbased = Delegate.Combine(FOnAuthHostbased, value) as TSSHAuthHostbasedEvent;
			}
			remove
			{
				FOnAuthHostbased = Delegate.Remove(FOnAuthHostbased, value) as TSSHAuthHostbasedEvent;
			}
		}

		/// <summary>
		/// Fired during keyboard-interactive authentication.
		/// </summary>
		public event TSSHAuthKeyboardEvent OnAuthKeyboard
		{
			add
			{
				FOnAuthKeyboard = Delegate.Combine(FOnAuthKeyboard, value) as TSSHAuthKeyboardEvent;
			}
			remove
			{
				FOnAuthKeyboard = Delegate.Remove(FOnAuthKeyboard, value) as TSSHAuthKeyboardEvent;
			}
		}

		/// <summary>
		/// Fired when responding to a keyboard-interactive query.
		/// </summary>
		public event TSSHAuthKeyboardResponseEvent OnAuthKeyboardResponse
		{
			add
			{
				FOnAuthKeyboardResponse = Delegate.Combine(FOnAuthKeyboardResponse, value) as TSSHAuthKeyboardResponseEvent;
			}
			remove
			{
				FOnAuthKeyboardResponse = Delegate.Remove(FOnAuthKeyboardResponse, value) as TSSHAuthKeyboardResponseEvent;
			}
		}
		
		/// <summary>
		/// Fired if further authentication is needed
		/// </summary>
		public event TSSHFurtherAuthNeededEvent OnFurtherAuthNeeded
		{
			add
			{
				FOnFurtherAuthNeeded = Delegate.Combine(FOnFurtherAuthNeeded, value) as TSSHFurtherAuthNeededEvent;
			}
			remove
			{
				FOnFurtherAuthNeeded = Delegate.Remove(FOnFurtherAuthNeeded, value) as TSSHFurtherAuthNeededEvent;
			}
		}

		/// <summary>
		/// Fired before a matching session request is received from a client.
		/// </summary>
		public event TSSHBeforeOpenSessionEvent OnBeforeOpenSession
		{
			add
			{
				FOnBeforeOpenSession = Delegate.Combine(FOnBeforeOpenSession, value) as TSSHBeforeOpenSessionEvent;
			}
			remove
			{
				FOnBeforeOpenSession = Delegate.Remove(FOnBeforeOpenSession, value) as TSSHBeforeOpenSessionEvent;
			}
		}
		
		/// <summary>
		/// Fired before a shell request is received from a client.
		/// </summary>
		public event TSSHBeforeOpenShellEvent OnBeforeOpenShell
		{
			add
			{
				FOnBeforeOpenShell = Delegate.Combine(FOnBeforeOpenShell, value) as TSSHBeforeOpenShellEvent;
			}
			remove
			{
				FOnBeforeOpenShell = Delegate.Remove(FOnBeforeOpenShell, value) as TSSHBeforeOpenShellEvent;
			}
		}

		/// <summary>
		/// Fired before a command execution request is received from a client.
		/// </summary>
		public event TSSHBeforeOpenCommandEvent OnBeforeOpenCommand
		{
			add
			{
				FOnBeforeOpenCommand = Delegate.Combine(FOnBeforeOpenCommand, value) as TSSHBeforeOpenCommandEvent;
			}
			remove
			{
				FOnBeforeOpenCommand = Delegate.Remove(FOnBeforeOpenCommand, value) as TSSHBeforeOpenCommandEvent;
			}
		}

		/// <summary>
		/// Fired before a subsystem request is received from a client.
		/// </summary>
		public event TSSHBeforeOpenSubsystemEvent OnBeforeOpenSubsystem
		{
			add
			{
				FOnBeforeOpenSubsystem = Delegate.Combine(FOnBeforeOpenSubsystem, value) as TSSHBeforeOpenSubsystemEvent;
			}
			remove
			{
				FOnBeforeOpenSubsystem = Delegate.Remove(FOnBeforeOpenSubsystem, value) as TSSHBeforeOpenSubsystemEvent;
			}
		}

		/// <summary>
		/// Fired before a client forwarding request is received from a client.
		/// </summary>
		public event TSSHBeforeOpenClientForwardingEvent OnBeforeOpenClientForwarding
		{
			add
			{
				FOnBeforeOpenClientForwarding = Delegate.Combine(FOnBeforeOpenClientForwarding, value) as TSSHBeforeOpenClientForwardingEvent;
			}
			remove
			{
				FOnBeforeOpenClientForwarding = Delegate.Remove(FOnBeforeOpenClientForwarding, value) as TSSHBeforeOpenClientForwardingEvent;
			}
		}
		
		/// <summary>
		/// Fired before an X11 forwarding request is received from a client.
		/// </summary>
		public event TSSHBeforeOpenX11ForwardingEvent OnBeforeOpenX11Forwarding
		{
			add
			{
				FOnBeforeOpenX11Forwarding = Delegate.Combine(FOnBeforeOpenX11Forwarding, value) as TSSHBeforeOpenX11ForwardingEvent;
			}
			remove
			{
				FOnBeforeOpenX11Forwarding = Delegate.Remove(FOnBeforeOpenX11Forwarding, value) as TSSHBeforeOpenX11ForwardingEvent;
			}
		}
		
		/// <summary>
		/// Fired after an active session is opened.
		/// </summary>
		public event TSSHOpenSessionEvent OnOpenSession
		{
			add
			{
				FOnOpenSession = Delegate.Combine(FOnOpenSession, value) as TSSHOpenSessionEvent;
			}
			remove
			{
				FOnOpenSession = Delegate.Remove(FOnOpenSession, value) as TSSHOpenSessionEvent;
			}
		}
		
		/// <summary>
		/// Fired after a shell request is received from a client.
		/// </summary>
		public event TSSHOpenShellEvent OnOpenShell
		{
			add
			{
				FOnOpenShell = Delegate.Combine(FOnOpenShell, value) as TSSHOpenShellEvent;
			}
			remove
			{
				FOnOpenShell = Delegate.Remove(FOnOpenShell, value) as TSSHOpenShellEvent;
			}
		}

		/// <summary>
		/// Fired after a command execution request is received from a client.
		/// </summary>
		public event TSSHOpenCommandEvent OnOpenCommand
		{
			add
			{
				FOnOpenCommand = Delegate.Combine(FOnOpenCommand, value) as TSSHOpenCommandEvent;
			}
			remove
			{
				FOnOpenCommand = Delegate.Remove(FOnOpenCommand, value) as TSSHOpenCommandEvent;
			}
		}

		/// <summary>
		/// Fired after a subsystem invocation request is received from a client.
		/// </summary>
		public event TSSHOpenSubsystemEvent OnOpenSubsystem
		{
			add
			{
				FOnOpenSubsystem = Delegate.Combine(FOnOpenSubsystem, value) as TSSHOpenSubsystemEvent;
			}
			remove
			{
				FOnOpenSubsystem = Delegate.Remove(FOnOpenSubsystem, value) as TSSHOpenSubsystemEvent;
			}
		}
		
		/// <summary>
		/// Fired after a client forwarding request is received from a client.
		/// </summary>
		public event TSSHOpenClientForwardingEvent OnOpenClientForwarding
		{
			add
			{
				FOnOpenClientForwarding = Delegate.Combine(FOnOpenClientForwarding, value) as TSSHOpenClientForwardingEvent;
			}
			remove
			{
				FOnOpenClientForwarding = Delegate.Remove(FOnOpenClientForwarding, value) as TSSHOpenClientForwardingEvent;
			}
		}

		/// <summary>
		/// Fired after a port forwarding is requested by the client.
		/// </summary>
		public event TSSHOpenServerForwardingEvent OnOpenServerForwarding
		{
			add
			{
				FOnOpenServerForwarding = Delegate.Combine(FOnOpenServerForwarding, value) as TSSHOpenServerForwardingEvent;
			}
			remove
			{
				FOnOpenServerForwarding = Delegate.Remove(FOnOpenServerForwarding, value) as TSSHOpenServerForwardingEvent;
			}
		}

		/// <summary>
		/// Fired after an X11 forwarding request is received from a client.
		/// </summary>
		public event TSSHOpenX11ForwardingEvent OnOpenX11Forwarding
		{
			add
			{
				FOnOpenX11Forwarding = Delegate.Combine(FOnOpenX11Forwarding, value) as TSSHOpenX11ForwardingEvent;
			}
			remove
			{
				FOnOpenX11Forwarding = Delegate.Remove(FOnOpenX11Forwarding, value) as TSSHOpenX11ForwardingEvent;
			}
		}

		/// <summary>
		/// Fired when the server fails to handle a client's port forwarding request.
		/// </summary>
		public event TSSHServerForwardingFailedEvent OnServerForwardingFailed
		{
			add
			{
				FOnServerForwardingFailed = Delegate.Combine(FOnServerForwardingFailed, value) as TSSHServerForwardingFailedEvent;
			}
			remove
			{
				FOnServerForwardingFailed = Delegate.Remove(FOnServerForwardingFailed, value) as TSSHServerForwardingFailedEvent;
			}
		}
		
		/// <summary>
		/// Fired when a client requests port forwarding from an SSH server.
		/// </summary>
		public event TSSHServerForwardingRequestEvent OnServerForwardingRequest
		{
			add
			{
				FOnServerForwardingRequest = Delegate.Combine(FOnServerForwardingRequest, value) as TSSHServerForwardingRequestEvent;
			}
			remove
			{
				FOnServerForwardingRequest = Delegate.Remove(FOnServerForwardingRequest, value) as TSSHServerForwardingRequestEvent;
			}
		}

		/// <summary>
		/// Fired when a client cancels previously requested port forwarding from an SSH server.
		/// </summary>
		public event TSSHServerForwardingCancelEvent OnServerForwardingCancel
		{
			add
			{
				FOnServerForwardingCancel = Delegate.Combine(FOnServerForwardingCancel, value) as TSSHServerForwardingCancelEvent;
			}
			remove
			{
				FOnServerForwardingCancel = Delegate.Remove(FOnServerForwardingCancel, value) as TSSHServerForwardingCancelEvent;
			}
		}
		
		/// <summary>
		/// Fired when the server receives an X11 forwarding request.
		/// </summary>
		public event TSSHX11ForwardingRequestEvent OnX11ForwardingRequest
		{
			add
			{
				FOnX11ForwardingRequest = Delegate.Combine(FOnX11ForwardingRequest, value) as TSSHX11ForwardingRequestEvent;
			}
			remove
			{
				FOnX11ForwardingRequest = Delegate.Remove(FOnX11ForwardingRequest, value) as TSSHX11ForwardingRequestEvent;
			}
		}

		/// <summary>
		/// Fired when the server receives a terminal request from an active session.
		/// </summary>
		public event TSSHTerminalRequestEvent OnTerminalRequest
		{
			add
			{
				FOnTerminalRequest = Delegate.Combine(FOnTerminalRequest, value) as TSSHTerminalRequestEvent;
			}
			remove
			{
				FOnTerminalRequest = Delegate.Remove(FOnTerminalRequest, value) as TSSHTerminalRequestEvent;
			}
		}

		/// <summary>
		/// Fired when the server receives a special message from the client.
		/// </summary>
		public event TSSHSpecialMessageEvent OnSpecialMessageReceived
		{
			add
			{
				FOnSpecialMessageReceived = Delegate.Combine(FOnSpecialMessageReceived, value) as TSSHSpecialMessageEvent;
			}
			remove
			{
				FOnSpecialMessageReceived = Delegate.Remove(FOnSpecialMessageReceived, value) as TSSHSpecialMessageEvent;
			}
		}

		/// <summary>
		/// Fired when the server receives an environment variable from the client.
		/// </summary>
		public event TSSHEnvironmentVariableReceivedEvent OnEnvironmentVariableReceived
		{
			add
			{
				FOnEnvironmentVariableReceived = Delegate.Combine(FOnEnvironmentVariableReceived, value) as TSSHEnvironmentVariableReceivedEvent;
			}
			remove
			{
				FOnEnvironmentVariableReceived = Delegate.Remove(FOnEnvironmentVariableReceived, value) as TSSHEnvironmentVariableReceivedEvent;
			}
		}
		#endregion

		#region Private

		/// <summary>
		/// Builds a 12-byte nonce from the 4-byte fixed part of the server IV, followed by a 64-bit
		/// big-endian counter. The first call loads the counter from IV bytes 4 to 11 and uses it
		/// unchanged; each later call increments it first.
		/// </summary>
		byte[] GetServerCounterNonce()
		{
			byte[] FBuf = null;

			int D;
			SBUtils.__Global.SetLength(ref FBuf, 12);
			if ((FServerIV != null) && ((FServerIV).Length >= 4))
				SBUtils.__Global.SBMove(FServerIV, 0, FBuf, 0, 4);
			// FServerIV is read here without the null or length check used above, so the IV must
			// be at least 12 bytes when the counter is first loaded.
			if (!FServerCounterSet)
			{
				FServerCounterHigh = SBUtils.__Global.SwapUInt32(FServerIV, 4);
				FServerCounterLow = SBUtils.__Global.SwapUInt32(FServerIV, 8);
				FServerCounterSet = true;
			}
			else
			if (FServerCounterLow == 0xFFFFFFFF)
			{
				FServerCounterLow = 0;
				if (FServerCounterHigh == 0xFFFFFFFF)
					FServerCounterHigh = 0;
				else
					FServerCounterHigh++;
			}
			else
				FServerCounterLow++;
			D = 4;
			SBUtils.__Global.SwapUInt32(FServerCounterHigh, ref FBuf, ref D);
			D = 8;
			SBUtils.__Global.SwapUInt32(FServerCounterLow, ref FBuf, ref D);
			return FBuf;
		}

		/// <summary>
		/// Uses the current counter as the nonce and then increments it, so the caller gets the
		/// value from before the step. It relies on the counter already being initialised, since
		/// this method never loads it from the IV.
		/// </summary>
		byte[] GetServerPostIncrementNonce()
		{
			byte[] FBuf = null;
			byte[] FBuf1 = null;
			byte[] __Result = null;
			// Both halves are serialised before the increment; changing this order would shift
			// every nonce by one.
			SBUtils.__Global.SwapUInt32(FServerCounterLow, ref FBuf);
			SBUtils.__Global.SwapUInt32(FServerCounterHigh, ref FBuf1);
			if (FServerCounterLow == 0xFFFFFFFF)
			{
				FServerCounterLow = 0;
				if (FServerCounterHigh == 0xFFFFFFFF)
					FServerCounterHigh = 0;
				else
					FServerCounterHigh++;
			}
			else
				FServerCounterLow++;
			SBUtils.__Global.SetLength(ref __Result, 12);
			if ((FServerIV != null) && (FServerIV.Length >= 4))
				SBUtils.__Global.SBMove(FServerIV, 0, __Result, 0, 4);
			SBUtils.__Global.SBMove(FBuf1, 0, __Result, 4, 4);
			SBUtils.__Global.SBMove(FBuf, 0, __Result, 8, 4);
			return __Result;
		}

		/// <summary>
		/// 8 zero bytes followed by the 32-bit big-endian outgoing packet sequence number. For
		/// example, sequence 5 gives 00..00 00000005.
		/// </summary>
		byte[] GetServerSequenceNonce()
		{
			int FInd;
			byte[] FBuf = null;
			SBUtils.__Global.SetLength(ref FBuf, 12);
			for (FInd = 0; FInd <= 7; FInd++)
				FBuf[FInd] = 0;
			FInd = 8;
			SBUtils.__Global.SwapUInt32(FSSH2ServerSequenceNumber, ref FBuf, ref FInd);
			return FBuf;
		}

		/// <summary>
		/// The client-direction copy of GetServerCounterNonce, working on the client IV and the
		/// client counters, which are kept separately so each direction keeps its own count.
		/// </summary>
		byte[] GetClientCounterNonce()
		{
			byte[] FBuf = null;
			
			int D;
			SBUtils.__Global.SetLength(ref FBuf, 12);
			if ((FClientIV != null) && ((FClientIV).Length >= 4))
				SBUtils.__Global.SBMove(FClientIV, 0, FBuf, 0, 4);
			if (!FClientCounterSet)
			{
				FClientCounterHigh = SBUtils.__Global.SwapUInt32(FClientIV, 4);
				FClientCounterLow = SBUtils.__Global.SwapUInt32(FClientIV, 8);
				FClientCounterSet = true;
			}
			else
			if (FClientCounterLow == 0xFFFFFFFF)
			{
				FClientCounterLow = 0;
				if (FClientCounterHigh == 0xFFFFFFFF)
					FClientCounterHigh = 0;
				else
					FClientCounterHigh++;
			}
			else
				FClientCounterLow++;
			D = 4;
			SBUtils.__Global.SwapUInt32(FClientCounterHigh, ref FBuf, ref D);
			D = 8;
			SBUtils.__Global.SwapUInt32(FClientCounterLow, ref FBuf, ref D);
			return FBuf;
		}

		/// <summary>
		/// The client-direction copy of GetServerPostIncrementNonce: it returns the counter from
		/// before the step, then increments it.
		/// </summary>
		byte[] GetClientPostIncrementNonce()
		{
			byte[] FBuf = null;
			byte[] FBuf1 = null;
			byte[] __Result = null;
			SBUtils.__Global.SwapUInt32(FClientCounterLow, ref FBuf);
			SBUtils.__Global.SwapUInt32(FClientCounterHigh, ref FBuf1);
			if (FClientCounterLow == 0xFFFFFFFF)
			{
				FClientCounterLow = 0;
				if (FClientCounterHigh == 0xFFFFFFFF)
					FClientCounterHigh = 0;
				else
					FClientCounterHigh++;
			}
			else
				FClientCounterLow++;
			SBUtils.__Global.SetLength(ref __Result, 12);
			if ((FClientIV != null) && (FClientIV.Length >= 4))
				SBUtils.__Global.SBMove(FClientIV, 0, __Result, 0, 4);
			SBUtils.__Global.SBMove(FBuf1, 0, __Result, 4, 4);
			SBUtils.__Global.SBMove(FBuf, 0, __Result, 8, 4);
			return __Result;
		}

		/// <summary>
		/// The client-direction copy of GetServerSequenceNonce, using the incoming sequence number.
		/// </summary>
		byte[] GetClientSequenceNonce()
		{
			int FInd;
			byte[] FBuf = null;
			SBUtils.__Global.SetLength(ref FBuf, 12);
			for (FInd = 0; FInd <= 7; FInd++)
				FBuf[FInd] = 0;
			FInd = 8;
			SBUtils.__Global.SwapUInt32(FSSH2ClientSequenceNumber, ref FBuf, ref FInd);
			return FBuf;
		}
		
		///<summary>
		/// Loads a long integer from the buffer and zero-pads it to the length of P.
		///</summary>
		private void LoadPaddedLInt(byte[] Buf, 
			ref SBMath.TLInt A,
			SBMath.TLInt P)
		{
			// When P is given, the digits above A's own length, up to P.Length, are zeroed and the
			// length is raised to match P, so later arithmetic sees operands of equal size. If A
			// is already at least as long as P, the loop does nothing and A's length is set to
			// P.Length.
			SBUtils.__Global.PointerToLInt(ref A, Buf);
			if (P != null)
			{
				for (int I = A.Length + 1; I <= P.Length; I++)
					A.Digits[I - 1] = 0;
				A.Length = P.Length;
			}
		}

		
		private void RaiseAlgorithmMismatch()
		{
			throw new SBSSHCommon.EElSSHError("Algorithm does not match key");
		}

		private void RaiseInvalidSignature()
		{
			throw new SBSSHCommon.EElSSHError("Invalid signature");
		}
		
		/// <summary>
		/// Generates the signature source data and returns the SHA-1 (SHA2-256) digest thereof
		/// </summary>
		private byte[] GetAuthSignatureDigest(bool UseSHA2, bool AddOAEPPrefix, ref byte[] Src, 				
			byte[] Username, byte[] ServiceName, bool PublicKeyAuth, byte[] AlgName, 
			byte[] KeyBlob, byte[] ClientHostname, byte[] ClientUsername)
		{
			// The signed data starts with the session identifier as a length-prefixed string. A
			// missing session ID gives a zero length and no body.
			byte[] SessionID = FSSH2Params.SessionID;
			Src = SBUtils.__Global.GetBytes32((uint)((SessionID == null) ? 0 : SessionID.Length));
			// 50 is the user-authentication request message number, which is followed by the user
			// name and the service name.
			byte[] Request = SBUtils.__Global.SBConcatArrays((byte)50,
				SBSSHUtils.__Global.WriteString(Username, false),
				SBSSHUtils.__Global.WriteString(ServiceName, false));
			// For public-key login the data is the "publickey" method name, TRUE, the algorithm
			// name and the key blob. Host-based login instead adds the client host name and the
			// client user name after the key blob, and has no boolean. The field order must match
			// what the client signed, byte for byte.
			if (PublicKeyAuth)
			{
				Request = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] {
					Request,
					SBSSHUtils.__Global.WriteString((byte[])SBSSHConstants.__Global.SSH_CONST_BUF_PUBLICKEY, false),
					SBSSHUtils.__Global.WriteBoolean(true),
					SBSSHUtils.__Global.WriteString(AlgName, false),
					SBSSHUtils.__Global.WriteString(KeyBlob, false)});
			}
			else
			{
				Request = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] {
					Request,
					SBSSHUtils.__Global.WriteString((byte[])SBSSHConstants.__Global.SSH_CONST_BUF_HOSTBASED, false),
					SBSSHUtils.__Global.WriteString(AlgName, false),
					SBSSHUtils.__Global.WriteString(KeyBlob, false),
					SBSSHUtils.__Global.WriteString(ClientHostname, false),
					SBSSHUtils.__Global.WriteString(ClientUsername, false)});
			}
			// Src is returned to the caller through the ref parameter, so it can be checked
			// against the signature as well as the digest.
			Src = SBUtils.__Global.SBConcatArrays(Src, SessionID, Request);
			
			var newSHA2Hash = false;
			if (UseSHA2) {
				newSHA2Hash = true;
			}
			
			TElHashFunction hashFunction = null;
			byte[] Result;
			#region Using
			try
			{
				// The two identifiers select the SHA-256 or the SHA-1 algorithm, as the summary
				// above says. The hash object is always freed in finally, even when hashing
				// throws.
				hashFunction = new TElHashFunction((newSHA2Hash) ? SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 : SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
				hashFunction.Update(Src, 0, Src.Length);
				Result = hashFunction.Finish();
			}
			finally
			{
				object hashFunction__ = hashFunction;
				SBUtils.__Global.FreeAndNil(ref hashFunction__);
				hashFunction = (TElHashFunction)hashFunction__;
			}
			#endregion
			// The prefix is added in front of the finished digest and is not hashed, so the
			// returned length is the prefix length plus the digest size.
			if (AddOAEPPrefix)
			{
				Result = SBUtils.__Global.SBConcatArrays(
					(byte[])SBSSHConstants.__Global.SSH_CONST_BUF_OAEP_PREFIX,
					Result);
			}
			return Result;
		}

		private byte[] GetAuthSignatureDigestSHA1(bool AddOAEPPrefix, ref byte[] Src, 				
			byte[] Username, byte[] ServiceName, bool PublicKeyAuth, byte[] AlgName, 
			byte[] KeyBlob, byte[] ClientHostname, byte[] ClientUsername)
		{
			// Always uses SHA-1. Every other argument is passed through unchanged.
			return GetAuthSignatureDigest(false, AddOAEPPrefix, ref Src, Username, ServiceName, PublicKeyAuth, AlgName, KeyBlob, ClientHostname, ClientUsername);
		}

		#endregion
	}
}
