/*
 * Carries FTP commands and file data over two connections, a control socket and a data socket,
 * each of which can be wrapped by its own SSL/TLS client. ConnectViaProxy opens the control
 * connection, either to a configured proxy host or directly to the server. The data connection is
 * opened in one of two ways: outbound through ConnectDataViaProxy, or by BindData followed by
 * ListenData, which accepts an inbound connection. When the data channel is encrypted,
 * TuneSecureData then runs its handshake. SendEnc and ReceiveEnc route each transfer either to the
 * plain socket helpers or to the SSL clients, using FState and the encryption flags to choose.
 * Shared error and end-of-data flags, the receive buffers and the FAsyncReply and FAsyncCodes pair
 * carry state between these methods and the control-reply handler.
 */
using System;
using System.ComponentModel;
using System.IO;

using SBCustomCertStorage;
using SBConstants;
using SBSocket;
using SBPortKnock;
using SBTypes;
using SBUtils;
using SBStringList;
using SBX509;
using JalroRen;
using SBPublicKeyCrypto;
using SBSSLCommon;
using SBSSLClient;
using SBASN1;
using SBPEM;
using SBChSConv;
using SBCustomFSAdapter;
using SBZlib;

namespace SBSimpleFTPS
{
	[SBTypes.PopulateAsyncMethods(true)]
	[System.ComponentModel.ToolboxItem(true)]
	public partial class TElSimpleFTPSClient: SBUtils.TSBComponentBase
	{
	/// <summary>
	/// Short aliases for the socket states that BindData, TuneSecureData and ConnectDataViaProxy
	/// compare against.
	/// </summary>
	private const SBSocket.TSBSocketState SocketStateBound = SBSocket.TSBSocketState.ssBound;
	private const SBSocket.TSBSocketState SocketStateConnected = SBSocket.TSBSocketState.ssConnected;
	private const SBSocket.TSBSocketState SocketStateListening = SBSocket.TSBSocketState.ssListening;

	/// <summary>
	/// FClient is the SSL layer of the control channel. FDataClient is rebuilt by TuneSecureData
	/// for each secured data connection and freed by CloseDataConnection.
	/// </summary>
	protected internal SBSSLClient.TElSSLClient FClient;
	protected internal SBSSLClient.TElSSLClient FDataClient;
	protected internal SBSocket.TElSocket FSocket;
	protected internal SBSocket.TElSocketSettings FSocketSettings;
	/// <summary>
	/// A new data socket is created by ConnectDataViaProxy or BindData for each data connection.
	/// </summary>
	protected internal SBSocket.TElSocket FDataSocket;
	/// <summary>
	/// Set to true when a port-knock sequence has been sent before the control connection is made.
	/// </summary>
	protected internal bool FKnockedToOpen;
	protected internal SBPortKnock.TElPortKnock FPortKnock;
	protected internal short FFTPState;
	protected internal short FAuthCmd;
	protected internal SBSSLCommon.TSBSSLMode FSSLMode;
	protected internal int FFTPBufferSize;
	protected internal int FFTPTextBufferSize;
	protected internal int FFTPWriteBufferSize;
	protected internal bool FUseSSL;
	protected internal bool FModeZSupported;
	protected internal bool FModeZ;
	protected internal bool FModeZSet;
	protected internal bool FModeZFinalize;
	protected internal byte FZCompressionLevel;
	protected internal SBZlib.TZlibContext FZSendContext;
	protected internal SBZlib.TZlibContext FZReceiveContext;
	protected internal bool FZSendContextInitialized;
	protected internal bool FZReceiveContextInitialized;
	protected internal byte[] FZTextBuffer;
	protected internal int FZTextBufferLen;
	protected internal bool FEncryptDataChannel;
	protected internal bool FPassiveMode;
	protected internal string FPassword;
	protected internal string FUsername;
	protected internal string FAccountInfo;
	protected internal bool FActive;
	protected internal string FVHostName;
	protected internal short FTransferType;
	protected internal SBTypes.TSBParamQuoteMode FParamQuoteMode;
	protected internal char FParamQuoteChar;
	protected internal TElFTPProxySettings FProxySettings;
	protected internal SBSocket.TElClientSocketBinding FCmdSocketBinding;
	protected internal SBSocket.TElClientSocketBinding FDataSocketBinding;
	protected internal bool FPreserveExistingFileTimes;
	protected internal TSBFTPSTextDataEvent FOnTextDataLine;
	protected internal TSBFTPSTextDataAsStringEvent FOnTextDataLineAsString;
	protected internal TSBFTPSBinaryDataEvent FOnBinaryData;
	protected internal TSBFTPSTextDataEvent FOnControlSend;
	protected internal TSBFTPSTextDataEvent FOnControlReceive;
	protected internal TSBFTPSTextDataAsStringEvent FOnControlSendAsString;
	protected internal TSBFTPSTextDataAsStringEvent FOnControlReceiveAsString;
	protected internal SBSSLCommon.TSBErrorEvent FOnSSLError;
	protected internal SBX509.TSBCertificateValidateEvent FOnCertificateValidate;
	protected internal SBSSLClient.TSBCertificateNeededExEvent FOnCertificateNeededEx;
	protected internal SBUtils.TSBProgressEvent FOnProgress;
	protected internal SBUtils.TSBProgressEvent FOnProgressInternal;
	protected internal SBSSLClient.TSBCertificateStatusEvent FOnCertificateStatus;
	protected internal SBSSLCommon.TSBExtensionsReceivedEvent FOnExtensionsReceived;
	protected internal SBSSLCommon.TSBExtensionsPreparedEvent FOnExtensionsPrepared;
	protected internal SBSSLClient.TSBClientKeyNeededEvent FOnKeyNeeded;
	protected internal TSBFTPSRenegotiationRequestEvent FOnRenegotiationRequest;
	protected internal TSBFTPSRemoteSignEvent FOnRemoteSign;
	protected internal TElFTPFileOperationEvent FOnFileOperation;
	protected internal TElFTPFileOperationResultEvent FOnFileOperationResult;
	protected internal TSBFTPSFileNameChangeNeededEvent FOnFileNameChangeNeeded;
	protected internal TSBFTPSBeforeParseFileListEntry FOnBeforeParseFileListEntry;
	protected internal TSBFTPSAfterParseFileListEntry FOnAfterParseFileListEntry;
	protected internal int FSocketTimeout;
	protected internal int FListenTimeout;
	protected internal int FTransferTimeout;
	protected internal int FCtlPollInterval;
	protected internal string FAddress;
	protected internal int FPort;
	protected internal string FLastGotString;
	protected internal string FPasvHost;
	protected internal int FPasvPort;
	protected internal bool FUseSIZECmd;
	protected internal bool FUseFEATCmd;
	protected internal bool FUseIPv6;
	protected internal System.IO.Stream FRecvStream;
	/// <summary>
	/// When this is 0, control traffic bypasses FClient and goes straight through the socket in
	/// both SendEnc and ReceiveEnc.
	/// </summary>
	protected internal short FState;
	/// <summary>
	/// These hold bytes already delivered for the control (C) and data (D) channels.
	/// ReceiveEncBuffer hands them out from the front and shrinks them.
	/// </summary>
	protected internal byte[] FRecvBufferC;
	protected internal byte[] FRecvBufferD;
	/// <summary>
	/// These are the error and end-of-data flags that ReceiveViaProxy sets and that the receive and
	/// handshake loops check to stop waiting.
	/// </summary>
	protected internal bool FErrorOccuredC;
	protected internal bool FErrorOccuredD;
	protected internal bool FEODOccuredD;
	protected internal bool FSSLClosedGracefullyD;
	protected internal bool FIgnoreSSLClose;
	/// <summary>
	/// FAsyncCodes holds a copy of the reply codes that the caller accepts. FAsyncReply is the
	/// reply code seen on the control channel while the data socket was connecting or listening,
	/// and 0 means no reply arrived.
	/// </summary>
	protected internal short[] FAsyncCodes;
	protected internal int FAsyncReply;
	protected internal byte[] FInBuffer;
	protected internal bool FExtSIZESupported;
	protected internal bool FExtRESTSupported;
	protected internal bool FExtMLSTSupported;
	protected internal bool FExtMDTMSupported;
	protected internal bool FExtMFMTSupported;
	protected internal bool FExtXCRCSupported;
	protected internal bool FExtXMD5Supported;
	protected internal bool FExtXSHA1Supported;
	protected internal bool FExtHOSTSupported;
	protected internal bool FExtOPTSUTF8Supported;
	protected internal bool FAdjustPasvAddress;
	protected internal byte[] FZlibSpool;
	protected internal bool FUseSSLSessionResumption;
	protected internal int FIncomingSpeedLimit;
	protected internal int FOutgoingSpeedLimit;
	protected internal byte[] FLocalNewLineConvention;
	protected internal int FTransferKeepAliveInterval;
	protected internal bool FCopyEmptyDirs;
	protected internal bool FDeleteFailedDownloads;
	protected internal bool FOpCriteriaNotMet;
	protected internal string FRemoteCharset;
	protected internal SBChSConv.TPlConverter FRemoteEncodingToLocal;
	protected internal SBChSConv.TPlConverter FRemoteEncodingFromLocal;
	protected internal int FConcurrentConnections;
	protected internal bool FForceSingleConnection;
	protected internal long FMinSizeForConcurrentDownload;
	protected internal TElFTPSTransferManager FTransferManager;
	protected internal TSBFTPSInnerClientEvent FOnInnerClientCreated;
	protected internal TSBFTPSInnerClientEvent FOnInnerClientLoggedIn;
	protected internal TSBFTPSInnerClientEvent FOnInnerClientDestroyed;
	protected internal int FOptions;
	protected internal bool FIgnoreSSLCloseNotifyOnInput;
	protected internal int FSocksAuthentication;
	protected internal string FSocksPassword;
	protected internal int FSocksPort;
	protected internal bool FSocksResolveAddress;
	protected internal string FSocksServer;
	protected internal string FSocksUserCode;
	protected internal int FSocksVersion;
	protected internal bool FSocksUseIPv6;
	protected internal bool FUseSocks;
	protected internal bool FUseWebTunneling;
	protected internal string FWebTunnelAddress;
	protected internal int FWebTunnelAuthentication;
	protected internal string FWebTunnelPassword;
	protected internal int FWebTunnelPort;
	protected internal string FWebTunnelUserId;
	protected internal SBStringList.TElStringList FWebTunnelRequestHeaders;
	protected internal int FProxyResult;
	protected internal bool FUseProxySettingsForDataChannel;
	/// <summary>
	/// The control byte counters and the data byte counters are updated only by the plain socket
	/// paths, SendViaProxy and ReceiveViaProxy.
	/// </summary>
	protected internal long FTotalBytesSent;
	protected internal long FTotalBytesReceived;
	protected internal long FTotalDataBytesSent;
	protected internal long FTotalDataBytesReceived;
	protected internal JalroRen.TSBDNSKeyNeededEvent FOnDNSKeyNeeded;
	protected internal JalroRen.TSBDNSKeyValidateEvent FOnDNSKeyValidate;
	protected internal SBSocket.TSBDNSResolveEvent FOnDNSResolve;
	protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter FDefaultFSAdapter;
	protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter FFileSystemAdapter;
	protected internal SBTypes.TSBOperationErrorHandling FOperationErrorHandling;
	protected internal SBStringList.TElStringList FCreatedPaths;

	/// <summary>
	/// Forwards the request with this component as the sender. With no handler assigned, Key and
	/// ReleaseKey come back unchanged.
	/// </summary>
	protected internal void HandleDNSKeyNeeded(System.Object Sender, string Owner, ushort KeyTag, byte Algorithm, ref JalroRen.TElDNSPublicKeyRecord Key, ref bool ReleaseKey)
	{
		if (this.FOnDNSKeyNeeded != null)
			FOnDNSKeyNeeded(this, Owner, KeyTag, Algorithm, ref Key, ref ReleaseKey);
	}

	/// <summary>
	/// Unlike the other DNS handlers, an unassigned handler here is not ignored. It raises error
	/// 42832 instead of leaving Valid as it was passed in.
	/// </summary>
	protected internal void HandleDNSKeyValidate(System.Object Sender, JalroRen.TElDNSPublicKeyRecord Key, ref bool Valid)
	{
		if (this.FOnDNSKeyValidate != null)
			FOnDNSKeyValidate(this, Key, ref Valid);
		else
			throw new EElFTPSError(42832, "DNS key validation handler is not assigned. Please handle the OnDNSKeyValidate event and implement proper key validation code there.");
	}

	/// <summary>
	/// Forwards the resolve notification only when a handler is assigned.
	/// </summary>
	protected internal void HandleDNSResolve(System.Object Sender, string HostName, JalroRen.TElDNSResourceRecordSet Response, int aResult, byte SecurityStatus)
	{
		if (this.FOnDNSResolve != null)
			FOnDNSResolve(this, HostName, Response, aResult, SecurityStatus);
	}

	/// <summary>
	/// Subscribes directly on the control-channel SSL client, so FClient must already exist when
	/// this runs.
	/// </summary>
	protected internal void AddOnCiphersNegotiated(SBUtils.TNotifyEvent Value)
	{
		FClient.OnCiphersNegotiated += Value;
	}

	protected internal void RemoveOnCiphersNegotiated(SBUtils.TNotifyEvent Value)
	{
		FClient.OnCiphersNegotiated -= Value;
	}

	/// <summary>
	/// A user-assigned adapter takes precedence; otherwise the default adapter is returned.
	/// </summary>
	protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter CurrentFSAdapter()
	{
		SBCustomFSAdapter.TElCustomFileSystemAdapter result;
		if (FFileSystemAdapter == null)
			result = FDefaultFSAdapter;
		else
			result = FFileSystemAdapter;
		return result;
	}

	/// <summary>
	/// Sets up and connects the control socket, then raises an FTPS error if the connect fails or
	/// the implicit handshake fails.
	/// </summary>
	protected internal void ConnectViaProxy()
	{
		TElSimpleFTPSClient self = this;

		// With a proxy type other than 0 and a non-empty host, the socket is pointed at the proxy.
		// Otherwise it targets the server and takes the socket-level SOCKS and tunnel settings
		// through CopyProxySettings.
		if ((self.ProxySettings.ProxyType != 0) && !string.IsNullOrEmpty(self.ProxySettings.Host))
		{
			FSocket.Address = self.ProxySettings.Host;
			FSocket.Port = self.ProxySettings.Port;
		}
		else
		{
			FSocket.Address = self.Address;
			FSocket.Port = self.Port;
			self.CopyProxySettings(FSocket);
		}

		FSocket.OutgoingLocalBinding = FCmdSocketBinding;
		FSocket.UseIPv6 = FUseIPv6;

		// The knock goes to whichever address the socket was given, so it reaches the proxy host
		// when a proxy is in use.
		if (FPortKnock != null)
		{
			FKnockedToOpen = true;
			FPortKnock.Knock(FSocket.Address, false);
		}

		int Result = FSocket.Connect(self.SocketTimeout);
		if (Result != 0)
			throw new EElFTPSError(Result, "Connection error %d", Result);

		// In implicit mode the TLS handshake runs right after the TCP connect, before any FTP
		// command is exchanged.
		if (FUseSSL && (FSSLMode == SBSSLCommon.TSBSSLMode.sslmSSLImplicit))
		{
			if (!self.EstablishImplicitSession())
				throw new EElFTPSError(75782, "Server cannot perform SSL/TLS negotiation");
		}
	}

	/// <summary>
	/// Builds a fresh SSL client for the data channel, copies the control client's protocol
	/// settings into it, then drives the handshake until it becomes active, fails, hits end of data
	/// or times out.
	/// </summary>
	protected internal void TuneSecureData()
	{
		TElSimpleFTPSClient self = this;
		short I;
		bool PreviousReceiveData;
		uint Tm;
		bool Timeout;
		if (FDataClient != null)
		{
			object tempRef_FDataClient = FDataClient;
			SBUtils.__Global.FreeAndNil(ref tempRef_FDataClient);
			FDataClient = (SBSSLClient.TElSSLClient)tempRef_FDataClient;
		}

		FDataClient = new SBSSLClient.TElSSLClient(null);
		FDataClient.OnSend += new SBSSLCommon.TSBSendEvent(HandleSecureClientSendD);
		FDataClient.OnReceive += new SBSSLCommon.TSBReceiveEvent(HandleSecureClientReceiveD);
		FDataClient.OnData += new SBSSLCommon.TSBDataEvent(HandleSecureClientDataD);
		FDataClient.OnOpenConnection += new SBSSLCommon.TSBOpenConnectionEvent(HandleSecureClientOpenConnectionD);
		FDataClient.OnCloseConnection += new SBSSLCommon.TSBCloseConnectionEvent(HandleSecureClientCloseConnectionD);
		FDataClient.OnCertificateValidate += new SBX509.TSBCertificateValidateEvent(HandleSecureClientCertificateValidateD);
		FDataClient.OnCertificateNeededEx += new SBSSLClient.TSBCertificateNeededExEvent(HandleSecureClientCertificateNeededExD);
		FDataClient.OnError += new SBSSLCommon.TSBErrorEvent(HandleSecureClientError);
		FDataClient.OnCertificateStatus += new SBSSLClient.TSBCertificateStatusEvent(DoCertificateStatus);
		FDataClient.OnKeyNeeded += new SBSSLClient.TSBClientKeyNeededEvent(DoKeyNeeded);
		FDataClient.OnExtensionsReceived += new SBSSLCommon.TSBExtensionsReceivedEvent(DoExtensionsReceived);
		FDataClient.OnExtensionsPrepared += new SBSSLCommon.TSBExtensionsPreparedEvent(DoExtensionsPrepared);
		FDataClient.OnRenegotiationRequest += new SBSSLCommon.TSBRenegotiationRequestEvent(DoRenegotiationRequest);
		FDataClient.OnRemoteSign += new SBSSLCommon.TSBSSLRemoteSignEvent(DoRemoteSign);

		FDataClient.Versions = self.Versions;
		FDataClient.RenegotiationAttackPreventionMode = FClient.RenegotiationAttackPreventionMode;
		// The loop copies cipher suite indices 0 through 232 inclusive, which is 233 entries,
		// together with their priorities.
		for (I = 0; I <= 232; I++)
		{
			FDataClient.set_CipherSuites(I, self[I]);
			FDataClient.set_CipherSuitePriorities(I, self.get_CipherSuitePriorities(I));
		}

		FDataClient.ClientCertStorage = FClient.ClientCertStorage;
		FDataClient.RemoteSigningParams.Assign(FClient.RemoteSigningParams);

		FErrorOccuredD = false;
		FEODOccuredD = false;

		FSSLClosedGracefullyD = false;

		// Without SSL or without data-channel encryption, the client is disabled, and the
		// handshake loop below depends on how it then reports itself as active.
		FDataClient.Enabled = self.UseSSL && FEncryptDataChannel;
		// The data client resumes the control channel's session only when resumption is on and
		// both clients are enabled, with the control client active; otherwise it performs a full
		// handshake.
		if (FUseSSLSessionResumption && FDataClient.Enabled && FClient.Enabled && FClient.Active)
		{
			FDataClient.Join(FClient);
			FDataClient.Resume();
		}
		else
			FDataClient.Open();

		// A TransferTimeout of 0 means no limit. Each pass also waits up to 500 ms for data-socket
		// input, so with a timeout of 30000 the loop stops after about 30 seconds of ticks.
		Timeout = false;
		Tm = SBUtils.__Global.GetTickCount();
		while (!FDataClient.Active && !FErrorOccuredD && !FEODOccuredD)
		{
			if (self.TransferTimeout > 0)
			{
				if (SBUtils.__Global.TickDiff(Tm, SBUtils.__Global.GetTickCount()) >= (uint)self.TransferTimeout)
				{
					Timeout = true;
					break;
				}
			}
			// A control reply can arrive during the handshake. If the handler sets
			// PreviousReceiveData, the method returns without an exception and may leave
			// FDataClient inactive.
			if (FSocket.CanReceive(0))
			{
				PreviousReceiveData = false;
				self.HandleCtlSocketReply(this, FSocket, 0, ref PreviousReceiveData);
				if (PreviousReceiveData)
					return;
			}
			if (FDataSocket.CanReceive(500))
				FDataClient.DataAvailable();
		}

		// On failure the data socket is closed if it is connected. The error code tells a timeout
		// (73730) apart from any other handshake failure (75782).
		if (!FDataClient.Active)
		{
			if (FDataSocket.State == SocketStateConnected)
				FDataSocket.Close(true);
			if (Timeout)
				throw new EElFTPSError(73730, "Timeout occured while establishing SSL/TLS data connection");
			else
				throw new EElFTPSError(75782, "Error occured while establishing SSL/TLS data connection");
		}
	}

	/// <summary>
	/// Opens an outbound data connection. It returns -1 when no control reply arrived during the
	/// connect; otherwise it returns that reply code, and the socket is closed first if that reply
	/// is rejected.
	/// </summary>
	protected internal int ConnectDataViaProxy(string AHost, int APort, short[] AcceptCodes, bool Outbound)
	{
		int result;
		TElSimpleFTPSClient self = this;

		int I;
		int Res;
		bool IsProxied;
		int ResultVal = -1;
		FAsyncReply = 0;

		FDataSocket = new SBSocket.TElSocket();
		FDataSocket.SocketType = 0;

		FDataSocket.Address = AHost;
		FDataSocket.Port = APort;
		FDataSocket.UseIPv6 = UsingIPv6;
		FDataSocket.DNS.Assign(FSocket.DNS);
		if (FUseProxySettingsForDataChannel)
			self.CopyProxySettings(FDataSocket);

		FDataSocket.IncomingSpeedLimit = FIncomingSpeedLimit;
		FDataSocket.OutgoingSpeedLimit = FOutgoingSpeedLimit;
		FDataSocket.ApplySettings(FSocketSettings);
		FDataSocket.OutgoingLocalBinding = FDataSocketBinding;
		// Proxied data sockets are flagged here because the asynchronous connect below is skipped
		// for them.
		IsProxied = FDataSocket.UseSocks || FDataSocket.UseWebTunneling;


		// The accepted codes are copied into FAsyncCodes so the control-reply handler can consult
		// them while the connect is in progress; a null array gives an empty copy.
		SBUtils.__Global.SetLength(ref FAsyncCodes, AcceptCodes == null ? 0 : AcceptCodes.Length);
		if (AcceptCodes != null)
			for (I = 0; I < AcceptCodes.Length; I++)
				FAsyncCodes[I] = AcceptCodes[I];
				
		// Unless option bit 2 is set or a proxy is used, the connect runs asynchronously with
		// HandleCtlSocketReply reading the control socket. On that path only a positive result is
		// an error, whereas the blocking path requires exactly 0.
		if (((self.Options & 2) == 0)
			&& !IsProxied)
		{
			Res = FDataSocket.AsyncConnectEx(self.TransferTimeout, FSocket, false, true, new SBSocket.TElSocketSecondaryEvent(HandleCtlSocketReply));
			if (Res > 0)
				throw new EElFTPSError(Res, "Connection error %d", Res);
		}
		else
		{
			Res = FDataSocket.Connect(self.TransferTimeout);
			if (Res != 0)
				throw new EElFTPSError(Res, "Connection error %d", Res);
		}

		// If a reply arrived and either the socket did not connect or CheckReply rejects the code,
		// the socket is closed and the code returned. Exceptions from Close are swallowed unless
		// DefaultExceptionHandler asks for a rethrow.
		if (FAsyncReply != 0)
		{
			ResultVal = FAsyncReply;
			if ((FDataSocket.State != SocketStateConnected) || !self.CheckReply((short)ResultVal, AcceptCodes))
			{
				try
				{
					FDataSocket.Close(true);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
				}

				result = ResultVal;
				return result;
			}
		}

		result = ResultVal;
		return result;
	}

	/// <summary>
	/// Prepares a listening data socket on the interface the control connection is bound to, taking
	/// the port or port range from the data binding.
	/// </summary>
	protected internal void BindData()
	{
		TElSimpleFTPSClient self = this;
		int rslt;

		/* Create a data channel socket */
		FDataSocket = new SBSocket.TElSocket();
		FDataSocket.SocketType = 0;

		FDataSocket.ListenBinding.LocalIntfAddress = FSocket.BoundAddress;
		FDataSocket.ListenBinding.Port = FDataSocketBinding.Port;
		FDataSocket.ListenBinding.PortRangeFrom = FDataSocketBinding.PortRangeFrom;
		FDataSocket.ListenBinding.PortRangeTo = FDataSocketBinding.PortRangeTo;
		FDataSocket.ApplySettings(FSocketSettings);
		FDataSocket.UseIPv6 = self.UsingIPv6;
		rslt = FDataSocket.Bind();
		// Listen is attempted only when Bind returned 0 and the socket reached the bound state.
		// Anything short of listening raises an error, and when the failure is a wrong state the
		// code is 0.
		if ((rslt == 0) && (FDataSocket.State == SocketStateBound))
			rslt = FDataSocket.Listen();
		if ((rslt != 0) || (FDataSocket.State != SocketStateListening))
			throw new EElFTPSError(rslt, "Can't establish data connection due to error %d", rslt);
	}

	/// <summary>
	/// Waits for the server to connect to the listening socket while also reading control replies.
	/// A reply in ActiveModeFailCodes aborts the wait, and an accepted connection gets a TLS
	/// handshake when the data channel is encrypted.
	/// </summary>
	protected internal void ListenData()
	{
		TElSimpleFTPSClient self = this;
		int Res;
		uint Tm;
		bool FErrorOccured = false;
		Res = 0;

		Tm = SBUtils.__Global.GetTickCount();
		while (true)
		{
			// Each pass waits up to 500 ms for an incoming connection, and only when none is
			// pending does it look at the control socket.
			if (FDataSocket.CanAccept(500))
			{
				Res = FDataSocket.Accept(0);
				break;
			}
			else if (FSocket.CanReceive(0))
			{
				// FAsyncReply is cleared and the accept list emptied before the reply is handled,
				// so a nonzero value afterwards comes only from this reply.
				FAsyncReply = 0;
				SBUtils.__Global.SetLength(ref FAsyncCodes, 0);
				self.HandleCtlSocketReply(this, FSocket, 0, ref FErrorOccured);
				if (FAsyncReply != 0)
				{
					int I;
					if (__Global.ActiveModeFailCodes != null)
					{
						for (I = 0; I < __Global.ActiveModeFailCodes.Length; I++)
						{
							if (FAsyncReply == __Global.ActiveModeFailCodes[I])
							{
								FErrorOccured = true;
								break;
							}
						}
					}
				}
				if (FErrorOccured)
				{
					FDataSocket.Close(true);
					break;
				}
			}
			// A ListenTimeout of -1 waits indefinitely. Otherwise the wait ends with 10060, the
			// same timeout code SendViaProxy uses.
			if (self.ListenTimeout != -1)
			{
				if (SBUtils.__Global.TickDiff(Tm, SBUtils.__Global.GetTickCount()) > (uint)self.ListenTimeout)
				{
					Res = 10060;
					break;
				}
			}
		}

		// Only a successful accept with no failure reply goes on to the SSL/TLS handshake on the
		// data channel, and only when that channel is encrypted (as in passive mode).
		if (Res == 0)
		{
			if (!FErrorOccured)
			{
				if (FEncryptDataChannel)
					self.TuneSecureData();
			}
			else
				throw new EElFTPSError(115713, FAsyncReply, "Can't establish data connection due to unexpected response code %d", FAsyncReply);
		}
		else
			throw new EElFTPSError(Res, "Socket error %d", Res);
	}

	/// <summary>
	/// Shuts down the data channel in order: the SSL client first, then the socket with a 500 ms
	/// close wait. The socket is freed even if closing throws.
	/// </summary>
	protected internal void CloseDataConnection()
	{
		try
		{
			if (FDataSocket != null)
			{
				try
				{
					if (FDataClient != null)
					{
						FDataClient.Close(false);
						object tempRef_FDataClient = FDataClient;
						SBUtils.__Global.FreeAndNil(ref tempRef_FDataClient);
						FDataClient = (SBSSLClient.TElSSLClient)tempRef_FDataClient;
					}
					FDataSocket.Close(false, 500);
				}
				finally
				{
					object tempRef_FDataSocket = FDataSocket;
					SBUtils.__Global.FreeAndNil(ref tempRef_FDataSocket);
					FDataSocket = (SBSocket.TElSocket)tempRef_FDataSocket;
				}
			}
		}
		catch (EElFTPSError)
		{
		}
		catch (SBSocket.EElSocketError)
		{
		}
	}

	/// <summary>
	/// Writes raw bytes to the control or data socket, waiting once for the socket to become
	/// writable and then looping until every byte is sent.
	/// </summary>
	protected internal void SendViaProxy(bool Control, byte[] Data)
	{
		TElSimpleFTPSClient self = this;
		int Res;
		int SentLocal = 0;
		SBSocket.TElSocket Sock;

		if (Control)
			Sock = FSocket;
		else
			Sock = FDataSocket;

		try
		{
			int TmpVar;
			// A TransferTimeout of 0 becomes -1 for CanSend, while any other value is passed
			// through as the wait limit.
			if (self.TransferTimeout == 0)
				TmpVar = -1;
			else
				TmpVar = self.TransferTimeout;
			if (!Sock.CanSend(TmpVar))
				throw new EElFTPSError(10060, "Timeout occured");

			int SentTotal = 0;
			// Send may write only part of the buffer. With 1000 bytes and a first send of 600, the
			// next call starts at offset 600 with a count of 400. A null or empty Data array skips
			// the loop.
			while (SentTotal < ((Data != null) ? Data.Length : 0))
			{
				Res = Sock.Send(Data, SentTotal, ((Data != null) ? Data.Length : 0) - SentTotal, ref SentLocal);
				if (Res != 0)
				{
					if (Control)
						throw new EElFTPSError(Res, "Control channel transfer error %d", Res);
					else
						throw new EElFTPSError(Res, "Data channel transfer error %d", Res);
				}
				SentTotal = SentTotal + SentLocal;
			}
		}
		finally
		{
			Sock = null;
		}

		// Byte counters are increased only after the whole buffer has been sent; a failed send
		// throws before reaching this point.
		if (Control)
			FTotalBytesSent = FTotalBytesSent + ((Data != null) ? Data.Length : 0);
		else
			FTotalDataBytesSent = FTotalDataBytesSent + ((Data != null) ? Data.Length : 0);
	}

	/// <summary>
	/// Routes outgoing bytes to a channel. Control traffic goes plain while FState is 0, and data
	/// goes plain when data encryption or SSL is off; everything else is handed to the matching SSL
	/// client.
	/// </summary>
	protected internal void SendEnc(bool Control, byte[] Data)
	{
		TElSimpleFTPSClient self = this;

		if (((self.FState == 0)
				&& Control)
				|| ((!Control)
						&& (!FEncryptDataChannel
						|| !FUseSSL)))
			self.SendViaProxy(Control, Data);
		else
			if (Control)
			FClient.SendData(Data);
		else
			FDataClient.SendData(Data);
	}

	/// <summary>
	/// Reads raw bytes from one socket into Data, up to DataLen bytes. It returns the socket result
	/// and reports the byte count in Received.
	/// </summary>
	protected internal int ReceiveViaProxy(bool Control, ref byte[] Data, int DataLen, bool AllowZero, ref int Received)
	{
		int result;
		TElSimpleFTPSClient self = this;

		int Timeout;
		int Res;
		SBSocket.TElSocket Sock;

		if (Control)
			Sock = FSocket;
		else
			Sock = FDataSocket;

		try
		{
			// AllowZero turns the read into a non-waiting poll. Otherwise the wait is
			// TransferTimeout, with 0 mapped to -1.
			if (AllowZero)
				Timeout = 0;
			else
			{
				if (self.TransferTimeout == 0)
					Timeout = -1;
				else
					Timeout = self.TransferTimeout;
			}

			// When nothing becomes readable, 0 is returned with Received set to 0. Outside
			// polling, this marks end of data on the data channel or an error on the control
			// channel.
			if (!Sock.CanReceive(Timeout))
			{
				Received = 0;

				if (!AllowZero)
				{
					if (!Control)
						FEODOccuredD = true;
					else
						FErrorOccuredC = true;
				}
				return 0;
			}

			Res = Sock.Receive(ref Data, DataLen, ref Received);
			result = Res;
			// A result of 0 with 0 bytes means the peer closed. On the data channel this sets end
			// of data, and a nonzero result sets the error flag. On the control channel either
			// case sets the error flag unless polling.
			if (((result == 0) && (Received == 0)) || (result != 0))
			{
				if (Control)
				{
					if (!AllowZero)
						FErrorOccuredC = true;
				}
				else
					if ((!Control) && (result == 0) && (Received == 0))
					FEODOccuredD = true;
				else
					if (!Control && (result != 0))
						FErrorOccuredD = true;
			}
			
			if (Received > 0)
			{
				if (Control)
					FTotalBytesReceived += Received;
				else
					FTotalDataBytesReceived += Received;
			}
		}
		finally
		{
			Sock = null;
		}
		return result;
	}

	/// <summary>
	/// Hands out buffered channel bytes into Data, using Data's current length as its capacity.
	/// When the buffer is empty it first pumps DataAvailable or DataAvailableD to refill it.
	/// </summary>
	protected internal int ReceiveEncBuffer(SBSSLClient.TElSSLClient AClient, ref byte[] ARecvBuffer, ref bool AErrorOccured,
		ref bool AEODOccured, ref byte[] Data, bool AllowZero, ref int Received)
	{
		int result;
		TElSimpleFTPSClient self = this;
		uint TickStart;
		uint Elapsed;
		int CurrentTimeout;
		if (((ARecvBuffer != null) ? ARecvBuffer.Length : 0) <= 0)
		{
			Elapsed = 0;
			TickStart = SBUtils.__Global.GetTickCount();
			if (AClient == FClient)
				CurrentTimeout = self.SocketTimeout;
			else
				CurrentTimeout = self.TransferTimeout;

			// Pumping stops on buffered data, error, end of data or timeout. The timeout is
			// SocketTimeout for control and TransferTimeout for data, and 0 means no limit. When
			// polling, it stops after one empty pump.
			while ((((ARecvBuffer != null) ? ARecvBuffer.Length : 0) <= 0)
					&& (!AErrorOccured)
					&& (!AEODOccured)
					&& (CurrentTimeout == 0
					|| (int)Elapsed < CurrentTimeout))
			{
				if (AClient == FClient)
					self.DataAvailable(AllowZero);
				else
					if (AClient == FDataClient)
					self.DataAvailableD(AllowZero);
				else
					break;

				if (AllowZero && (((ARecvBuffer != null) ? ARecvBuffer.Length : 0) == 0))
					break;
				Elapsed = SBUtils.__Global.TickDiff(TickStart, SBUtils.__Global.GetTickCount());
			}
		}

		// The result is -1 only when the error flag is set. End of data or a timeout still returns
		// 0, possibly with Received at 0.
		if (AErrorOccured == false)
		{
			if (((Data != null) ? Data.Length : 0) >= ((ARecvBuffer != null) ? ARecvBuffer.Length : 0))
			{
				SBUtils.__Global.SBMove(ARecvBuffer, 0, Data, 0, (ARecvBuffer != null) ? ARecvBuffer.Length : 0);
				Received = (ARecvBuffer != null) ? ARecvBuffer.Length : 0;
				SBUtils.__Global.SetLength(ref ARecvBuffer, 0);
			}
			else
			{
				SBUtils.__Global.SBMove(ARecvBuffer, 0, Data, 0, (Data != null) ? Data.Length : 0);

				Received = (Data != null) ? Data.Length : 0;

				SBUtils.__Global.SBMove(ARecvBuffer, Received, ARecvBuffer, 0, ((ARecvBuffer != null) ? ARecvBuffer.Length : 0) - Received);
				SBUtils.__Global.SetLength(ref ARecvBuffer, ((ARecvBuffer != null) ? ARecvBuffer.Length : 0) - Received);
			}

			result = 0;
		}
		else
			result = -1;

		return result;
	}

	/// <summary>
	/// Chooses the plain socket read or the buffered SSL read for a channel. Unlike SendEnc, the
	/// data-channel choice here checks only FEncryptDataChannel.
	/// </summary>
	protected internal int ReceiveEnc(bool Control, ref byte[] Data, bool AllowZero, ref int Received)
	{
		int result;
		TElSimpleFTPSClient self = this;

		bool EODOccured;
		int Res;
		if ((Control && (self.FState == 0))
				|| (!Control && !FEncryptDataChannel))
		{
			Res = self.ReceiveViaProxy(Control, ref Data, (Data != null) ? Data.Length : 0, AllowZero, ref Received);
		}
		else
		{
			// The control channel's end-of-data flag is a local that is discarded, so
			// control-channel problems surface only through FErrorOccuredC.
			EODOccured = false;
			if (Control)
				Res = self.ReceiveEncBuffer(FClient, ref FRecvBufferC, ref FErrorOccuredC, ref EODOccured, ref Data, AllowZero, ref Received);
			else
				Res = self.ReceiveEncBuffer(FDataClient, ref FRecvBufferD, ref FErrorOccuredD, ref FEODOccuredD, ref Data, AllowZero, ref Received);
		}

		result = Res;
		return result;
	}
	}
}
