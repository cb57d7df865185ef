using System;
using System.Collections;
using System.Numerics;
using System.Threading;
using SBUtils;
using SBSSHCommon;
using SBSSHKeyStorage;

namespace SBSSHServer
{
	/// <summary>
	/// The server's side of the transport it shares with the client (TElSSHClass): the field
	/// block, the key exchange as server, the dispatch of the client's messages to the parsers
	/// and the senders the parsers call.
	/// </summary>
	public partial class TElSSHServer
	{
		#region Fields

		protected internal TSSHServerState FServerState;
		protected internal TSSHServerProtService FActiveService;
		protected internal TElSSHServerAdditionalSettings FAdditionalSettings;
		protected internal byte[] FOutBuffer = new byte[262144 + 1024];
		protected internal byte[] FInSpool;
		protected internal string FUserName = "", FPassword = "", FClientUserName = "", FClientHostName = "";
		protected internal byte[] FClientSoftwareName = SBUtils.__Global.EmptyArray();
		protected internal string FClientCloseReason = "";
		protected internal byte[] FChangePwdPrompt = SBUtils.__Global.EmptyArray();
		protected internal int FAuthenticationTypes;
		protected internal int[] FAuthPriorities;
		protected internal TSBSSHAuthOrder FAuthOrder;
		protected internal TSBSSHBannerSendStage FBannerSendStage;
		protected internal int FSSH2LastUserauthMethod;
		protected internal byte[] FSSH2UserauthAlgName, FSSH2UserauthKeyBlob;
		protected internal bool FSSH2AuthenticationPassed;
		protected internal SBStringList.TElStringList FKeyboardRequests, FPassedKeys, FAllowedSubsystems;
		protected internal ArrayList FAllowedServerForwardings, FChannelPool;
		protected internal SBSSHTerm.TElTerminalInfo FTermInfo;
		protected internal int FMinWindowSize, FDefaultWindowSize;
		protected internal int FLastChannelIndex, FLastError, FKexKeyIndex = -1, FPublicKeyAlgorithm = -1;
		protected internal bool FRenegotiating, FKexInitSent, FAfterSendKexInit, FNegotiationInProgress;
		protected internal TElSSHCustomKeyStorage FKexKeyStorage;
		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		protected internal SBX509.TElX509Certificate FPeerCert;
		protected internal byte[] FServerNewLine;
		protected internal object FPendingKeys;
		protected internal SBSSHCommon.TSSH1State FSSH2State;
		protected internal uint FSSH2ServerSequenceNumber, FSSH2ClientSequenceNumber;
		protected internal long FTotalBytesSent, FTotalBytesReceived;
		protected internal int dhNMi, dhNMa;
		protected internal bool FZlibInitialized;
		protected internal SBZlib.TZlibContext FSSH2CompressionCtx, FSSH2DecompressionCtx;
		protected internal bool FObfuscateHandshake, FObfuscationSeedReceived, FObfuscationInitialized, FObfuscationFailed;
		// The cipher state of the original per-side transport; the shared transport keeps its own.
		protected internal int FEncryptionAlgorithmCS, FEncryptionAlgorithmSC;
		protected internal SBSymmetricCrypto.TElSymmetricCrypto FInputCrypto, FInputCrypto1, FOutputCrypto, FOutputCrypto1;
		protected internal SBSymmetricCrypto.TElSymmetricKeyMaterial FInputKeyMaterial, FInputKeyMaterial1, FOutputKeyMaterial, FOutputKeyMaterial1;
		protected internal byte[] FClientIV, FServerIV;
		protected internal uint FClientCounterLow, FClientCounterHigh, FServerCounterLow, FServerCounterHigh;
		protected internal bool FClientCounterSet, FServerCounterSet;
		protected internal TElSSHECDHParams FECDHParams = new TElSSHECDHParams();
		protected internal TElSSHECDHParams FC25519Params = new TElSSHECDHParams(), FC448Params = new TElSSHECDHParams();
		protected internal TSSHBeforeOpenX11ForwardingEvent FOnBeforeOpenX11Forwarding;
		protected internal TSSHOpenX11ForwardingEvent FOnOpenX11Forwarding;
		protected internal TSSHX11ForwardingRequestEvent FOnX11ForwardingRequest;
		protected internal SBSSHCommon.TSSHAuthenticationFailedEvent FOnAuthFailed;
		protected internal TSSHAuthAttemptEvent FOnAuthAttempt;
		protected internal TSSHAuthBannerEvent FOnAuthBanner;
		protected internal TSSHAuthHostbasedEvent FOnAuthHostbased;
		protected internal TSSHAuthKeyboardEvent FOnAuthKeyboard;
		protected internal TSSHAuthKeyboardResponseEvent FOnAuthKeyboardResponse;
		protected internal TSSHAuthPasswordChangeEvent FOnAuthPasswordChange;
		protected internal TSSHAuthPasswordEvent FOnAuthPassword;
		protected internal TSSHAuthPublicKeyEvent FOnAuthPublicKey;
		protected internal TSSHBeforeOpenClientForwardingEvent FOnBeforeOpenClientForwarding;
		protected internal TSSHBeforeOpenCommandEvent FOnBeforeOpenCommand;
		protected internal TSSHBeforeOpenSessionEvent FOnBeforeOpenSession;
		protected internal TSSHBeforeOpenShellEvent FOnBeforeOpenShell;
		protected internal TSSHBeforeOpenSubsystemEvent FOnBeforeOpenSubsystem;
		protected internal TSSHEnvironmentVariableReceivedEvent FOnEnvironmentVariableReceived;
		protected internal TSSHFurtherAuthNeededEvent FOnFurtherAuthNeeded;
		protected internal TSSHOpenClientForwardingEvent FOnOpenClientForwarding;
		protected internal TSSHOpenCommandEvent FOnOpenCommand;
		protected internal TSSHOpenServerForwardingEvent FOnOpenServerForwarding;
		protected internal TSSHOpenSessionEvent FOnOpenSession;
		protected internal TSSHOpenShellEvent FOnOpenShell;
		protected internal TSSHOpenSubsystemEvent FOnOpenSubsystem;
		protected internal TSSHServerForwardingCancelEvent FOnServerForwardingCancel;
		protected internal TSSHServerForwardingFailedEvent FOnServerForwardingFailed;
		protected internal TSSHServerForwardingRequestEvent FOnServerForwardingRequest;
		protected internal TSSHSpecialMessageEvent FOnSpecialMessageReceived;
		protected internal TSSHTerminalRequestEvent FOnTerminalRequest;

		#endregion

		/// <summary>The methods a client may log in with (SSH_AUTH_TYPE_ flags).</summary>
		public int AuthenticationTypes { get => FAuthenticationTypes; set => FAuthenticationTypes = value; }

		#region Transport join

		/// <summary>
		/// The server's identification, its KEXINIT offering the host-key algorithms of its keys.
		/// </summary>
		protected override void SendIdentificationString()
		{
			FIsServer = true;
			ResetTransport();
			FHostKeyAlgorithms.Clear();
			for (int i = 0; FKeyStorage != null && i < FKeyStorage.Count; i++)
			{
				TElSSHKey Key = FKeyStorage.get_Keys(i);
				string Name = Key.Algorithm == 0 ? "ssh-rsa" : Key.Algorithm == 1 ? "ssh-dss" : Key.Algorithm == 2 && Key.CurveID >= 0 ? "ecdsa-sha2-" + SBSSHConstants.__Global.SSH2CurveIdentifierStrings[Key.CurveID] : null;
				if (Key.KeyFormat == TSBSSHKeyFormat.kfPGP)
					Name = Key.Algorithm == 0 ? "pgp-sign-rsa" : "pgp-sign-dss";
				if (Name != null && FHostKeyAlgorithms.IndexOf(Name) < 0)
					FHostKeyAlgorithms.Add(Name);
			}
			base.SendIdentificationString();
			SSH2SendKexInit();
			FKexInitSent = true;
		}

		/// <summary>
		/// The key exchange continues when the client's KEXDH_INIT comes; the key it signs with
		/// is the first of the storage for the negotiated algorithm.
		/// </summary>
		protected override void KexInitReceived()
		{
			FServerState = TSSHServerState.ssKex;
			FClientSoftwareName = SBUtils.__Global.BytesOfString(FRemoteSoftwareName);
			FPublicKeyAlgorithm = FSSH2Params.ServerHostKeyAlgorithm;
			FKexKeyIndex = -1;
			for (int i = 0; FKeyStorage != null && i < FKeyStorage.Count && FKexKeyIndex < 0; i++)
			{
				TElSSHKey Key = FKeyStorage.get_Keys(i);
				int Id = Key.KeyFormat == TSBSSHKeyFormat.kfPGP ? -1 : Key.Algorithm == 0 ? 1 : Key.Algorithm == 1 ? 0 : Key.Algorithm == 2 ? 8 + Key.CurveID : -1;
				if (Id == FSSH2Params.ServerHostKeyAlgorithm)
					FKexKeyIndex = i;
			}
			// a key of an auth handler's algorithm (pgp-sign-*): the handler finds it
			for (int i = 0; FKexKeyIndex < 0 && GetAuthHandler(i) != null; i++)
				FKexKeyIndex = GetAuthHandler(i).FindKeyByAlgorithm(FKeyStorage, FSSH2Params.ServerHostKeyAlgorithm);
		}

		/// <summary>
		/// KEXDH_INIT: the server's half f, the shared K, the exchange hash H signed with the host
		/// key, then NEWKEYS.
		/// </summary>
		protected void SSH2ParseClientKexDHInit(byte[] Payload)
		{
			var R = new TElSSHMessageReader(Payload, 1);
			BigInteger E = R.MPInt(), P = DHPrime();
			if (FKexKeyIndex < 0 || E <= 1 || E >= P - 1)
			{
				DoError(SBSSHConstants.__Global.ERROR_SSH_KEY_EXCHANGE_FAILED);
				CloseByError(SBSSHConstants.__Global.SSH_DISCONNECT_KEY_EXCHANGE_FAILED, "Key exchange failed");
				return;
			}
			GenerateDHKey();
			BigInteger K = BigInteger.ModPow(E, FDHPrivate, P);
			byte[] HostKeyBlob = GetKeyBlob(FKeyStorage.get_Keys(FKexKeyIndex));
			FExchangeHash = ComputeExchangeHash(HostKeyBlob, E, FDHPublic, K);
			if (FSSH2Params.SessionID == null)
				FSSH2Params.SessionID = FExchangeHash;
			byte[] Signature = SSH2CalculateSignature(FExchangeHash, FKexKeyIndex);
			if (!FActive || Signature == null || Signature.Length == 0)
				return;
			SendMessage(SSH_MSG_KEXDH_REPLY, Str(HostKeyBlob), MPInt(FDHPublic), Str(Signature));
			DeriveKeys(K);
			SendNewKeys();
		}

		protected override void NewKeysReceived()
		{
			FServerState = TSSHServerState.ssReady;
			FRenegotiating = false;
		}

		/// <summary>
		/// Hands each of the client's messages to its parser; the parsers read the message from
		/// its type byte on.
		/// </summary>
		protected override void HandleMessage(byte[] Payload)
		{
			int Size = Payload.Length;
			switch (Payload[0])
			{
				case SSH_MSG_KEXDH_INIT:
					SSH2ParseClientKexDHInit(Payload);
					return;
				case SSH_MSG_SERVICE_REQUEST:
					{
						byte[] Service = SBSSHUtils.__Global.ReadBuffer(Payload, 1, Size);
						string Name = SBUtils.__Global.StringOfBytes(Service);
						if (Name == "ssh-userauth" || (Name == "ssh-connection" && FSSH2AuthenticationPassed))
						{
							FActiveService = Name == "ssh-userauth" ? TSSHServerProtService.spsUserauth : TSSHServerProtService.spsConnection;
							SSH2SendClientServiceAccept(Service);
							if (FActiveService == TSSHServerProtService.spsUserauth && FBannerSendStage == TSBSSHBannerSendStage.bssBeforeAuth && FOnAuthBanner != null)
								SSH2SendUserauthBanner();
						}
						else
							CloseByError(SBSSHConstants.__Global.SSH_DISCONNECT_SERVICE_NOT_AVAILABLE, "Service not available");
					}
					return;
			}
			if (FActiveService == TSSHServerProtService.spsNone)
			{
				CloseByError(SBSSHConstants.__Global.SSH_DISCONNECT_PROTOCOL_ERROR, "Invalid packet");
				return;
			}
			switch (Payload[0])
			{
				case SBSSHConstants.__Global.SSH2_MSG_USERAUTH_REQUEST:
					if (!FSSH2AuthenticationPassed)
						SSH2ParseClientUserauthRequest(Payload, Size);
					return;
				case SBSSHConstants.__Global.SSH2_MSG_USERAUTH_INFO_RESPONSE:
					SSH2ParseClientUserauthInfoResponse(Payload, Size);
					return;
			}
			if (!FSSH2AuthenticationPassed)
			{
				CloseByError(SBSSHConstants.__Global.SSH_DISCONNECT_PROTOCOL_ERROR, "Invalid packet");
				return;
			}
			switch (Payload[0])
			{
				case SSH_MSG_GLOBAL_REQUEST: SSH2ParseClientGlobalRequest(Payload, Size); break;
				case SSH_MSG_CHANNEL_OPEN: SSH2ParseClientChannelOpen(Payload, Size); break;
				case SSH_MSG_CHANNEL_OPEN_CONFIRMATION: SSH2ParseClientChannelOpenConfirmation(Payload, Size); break;
				case SSH_MSG_CHANNEL_OPEN_FAILURE: SSH2ParseClientChannelOpenFailure(Payload, Size); break;
				case SSH_MSG_CHANNEL_WINDOW_ADJUST: SSH2ParseClientChannelWindowAdjust(Payload, Size); break;
				case SSH_MSG_CHANNEL_DATA: SSH2ParseClientChannelData(Payload, Size); break;
				case SSH_MSG_CHANNEL_EXTENDED_DATA: SSH2ParseClientChannelExtendedData(Payload, Size); break;
				case SSH_MSG_CHANNEL_EOF: SSH2ParseClientChannelEOF(Payload, Size); break;
				case SSH_MSG_CHANNEL_CLOSE: SSH2ParseClientChannelClose(Payload, Size); break;
				case SSH_MSG_CHANNEL_REQUEST: SSH2ParseClientChannelRequest(Payload, Size); break;
				case SSH_MSG_CHANNEL_SUCCESS: SSH2ParseClientChannelSuccess(Payload, Size); break;
				case SSH_MSG_CHANNEL_FAILURE: SSH2ParseClientChannelFailure(Payload, Size); break;
				case SSH_MSG_REQUEST_SUCCESS:
				case SSH_MSG_REQUEST_FAILURE:
					break;
				default:
					DoSpecialMessageReceived(Payload[0], Payload, Size);
					SendMessage(SSH_MSG_UNIMPLEMENTED, U32(FRecvSequence - 1));
					break;
			}
		}

		protected override void DoCloseConnection()
		{
			if (!FActive)
				return;
			ClearChannels();
			base.DoCloseConnection();
		}

		/// <summary>
		/// Sends the message at FOutBuffer[5], Size bytes long (the layout the senders build).
		/// </summary>
		protected internal void SSH2SendOnTransportLayer(int Size)
		{
			byte[] Payload = new byte[Size];
			Array.Copy(FOutBuffer, 5, Payload, 0, Size);
			FTotalBytesSent += Size;
			SendPacket(Payload);
		}

		#endregion

		#region Channels

		/// <summary>
		/// A new channel of the server (RemoteChannel unset until the client confirms it).
		/// </summary>
		protected internal void SSH2CreateChannel(TElCustomSSHTunnel Tunnel, ref TElSSHServerTunnelConnection Connection)
		{
			Connection = new TElSSHServerTunnelConnection();
			SSH2CreateChannel(Connection, Tunnel);
			Connection.FRemoteChannel = -1;
			Connection.FLocalWindowSize = FDefaultWindowSize;
			FLastChannelIndex = Connection.FLocalChannel;
		}

		protected internal TElSSHServerTunnelConnection SSH2GetTunnelConnectionByLocalChannel(uint Channel)
		{
			return SSH2GetTunnelConnectionByLocalChannel((int)Channel) as TElSSHServerTunnelConnection;
		}

		/// <summary>
		/// Takes a closed channel out of the table and tells its owner.
		/// </summary>
		protected internal void SSH2DestroyChannel(TElSSHServerTunnelConnection Connection)
		{
			lock (Connection.FWindowLock)
				Monitor.PulseAll(Connection.FWindowLock);
			ChannelClosed(Connection);
		}

		protected internal void ClearChannels()
		{
			CloseAllChannels();
		}

		protected internal void SSH2SendChannelOpenConfirmation(uint RemoteChannel, uint LocalChannel, int WindowSize, int MaxPacketSize)
		{
			SendMessage(SSH_MSG_CHANNEL_OPEN_CONFIRMATION, U32(RemoteChannel), U32(LocalChannel), U32(FDefaultWindowSize), U32(SSH_MAX_PACKET));
		}

		protected internal void SSH2SendChannelOpenFailure(uint RemoteChannel, int Reason, byte[] Description, byte[] LanguageTag)
		{
			SendMessage(SSH_MSG_CHANNEL_OPEN_FAILURE, U32(RemoteChannel), U32(Reason), Str(Description), Str(LanguageTag ?? SBUtils.__Global.EmptyArray()));
		}

		protected internal void SSH2SendChannelWindowAdjust(uint RemoteChannel, uint Bytes) => SendMessage(SSH_MSG_CHANNEL_WINDOW_ADJUST, U32(RemoteChannel), U32(Bytes));

		protected internal void SSH2SendChannelSuccess(uint RemoteChannel) => SendMessage(SSH_MSG_CHANNEL_SUCCESS, U32(RemoteChannel));

		protected internal void SSH2SendChannelFailure(uint RemoteChannel) => SendMessage(SSH_MSG_CHANNEL_FAILURE, U32(RemoteChannel));

		protected internal void SSH2SendChannelClose(uint RemoteChannel) => SendMessage(SSH_MSG_CHANNEL_CLOSE, U32(RemoteChannel));

		protected internal void SSH2SendRequestSuccess(byte[] Data) => SendMessage(SSH_MSG_REQUEST_SUCCESS, Data ?? SBUtils.__Global.EmptyArray());

		protected internal void SSH2SendRequestFailure() => SendMessage(SSH_MSG_REQUEST_FAILURE);

		/// <summary>
		/// Opens a forwarded-tcpip channel to the client for a connection to a forwarded port.
		/// </summary>
		protected internal void SSH2SendChannelOpenForwardedTcpIp(TElSSHServerTunnelConnection Connection, string Address, int Port, string SrcHost, int SrcPort)
		{
			SendMessage(SSH_MSG_CHANNEL_OPEN, Str("forwarded-tcpip"), U32(Connection.FLocalChannel), U32(FDefaultWindowSize), U32(SSH_MAX_PACKET),
				Str(Address), U32(Port), Str(SrcHost), U32(SrcPort));
		}

		protected internal void SSH2SendChannelOpenX11(TElSSHServerTunnelConnection Connection, string OrigHost, int OrigPort)
		{
			SendMessage(SSH_MSG_CHANNEL_OPEN, Str("x11"), U32(Connection.FLocalChannel), U32(FDefaultWindowSize), U32(SSH_MAX_PACKET), Str(OrigHost), U32(OrigPort));
		}

		/// <summary>
		/// Checks the terminal modes of a pty-req (RFC 4254 section 8: opcode bytes, each with a
		/// 32-bit value, up to TTY_OP_END); the terminal info keeps none of them.
		/// </summary>
		protected internal void SSH2DecodePtyModes(byte[] Modes, SBSSHTerm.TElTerminalInfo Info)
		{
			int i = 0;
			while (Modes != null && i < Modes.Length && Modes[i] != 0 && Modes[i] < 160)
				i += 5;
			if (Modes != null && i > Modes.Length)
				throw new EElSSHError(SBSSHConstants.__Global.ERROR_SSH_INVALID_PACKET, "Invalid terminal modes");
		}

		#endregion

		#region Authentication

		/// <summary>
		/// A cipher object for an SSH_EA_ algorithm (AES in CBC mode for the AES numbers), or null.
		/// </summary>
		protected internal SBSymmetricCrypto.TElSymmetricCrypto SSH2GetSymmetricCrypto(int Algorithm)
		{
			switch (Algorithm)
			{
				case SBSSHConstants.__Global.SSH_EA_AES128:
				case SBSSHConstants.__Global.SSH_EA_AES192:
				case SBSSHConstants.__Global.SSH_EA_AES256:
					return new SBSymmetricCrypto.TElAESSymmetricCrypto(SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, (SBCryptoProv.TElCustomCryptoProvider)null);
				case SBSSHConstants.__Global.SSH_EA_3DES:
					return new SBSymmetricCrypto.TEl3DESSymmetricCrypto(SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, (SBCryptoProv.TElCustomCryptoProvider)null);
				default:
					return null;
			}
		}

		/// <summary>
		/// The second cipher of chacha20-poly1305, which the shared transport doesn't offer.
		/// </summary>
		protected internal SBSymmetricCrypto.TElSymmetricCrypto SSH2GetChaCha20SymmetricCrypto() => null;

		protected internal byte[] SSH2FormatSupportedAuthTypes()
		{
			var Names = new System.Collections.Generic.List<string>();
			if ((FAuthenticationTypes & SBSSHConstants.__Global.SSH_AUTH_TYPE_PUBLICKEY) != 0) Names.Add("publickey");
			if ((FAuthenticationTypes & SBSSHConstants.__Global.SSH_AUTH_TYPE_PASSWORD) != 0) Names.Add("password");
			if ((FAuthenticationTypes & SBSSHConstants.__Global.SSH_AUTH_TYPE_HOSTBASED) != 0) Names.Add("hostbased");
			if ((FAuthenticationTypes & SBSSHConstants.__Global.SSH_AUTH_TYPE_KEYBOARD) != 0) Names.Add("keyboard-interactive");
			return SBUtils.__Global.BytesOfString(string.Join(",", Names.ToArray()));
		}

		protected internal void SSH2SendUserauthFailure(byte[] Methods, bool PartialSuccess) => SendMessage(SBSSHConstants.__Global.SSH2_MSG_USERAUTH_FAILURE, Str(Methods), Bool(PartialSuccess));

		protected internal void SSH2SendUserauthSuccess()
		{
			SendMessage(SBSSHConstants.__Global.SSH2_MSG_USERAUTH_SUCCESS);
			FSSH2AuthenticationPassed = true;
			FActiveService = TSSHServerProtService.spsConnection;
			if (FBannerSendStage == TSBSSHBannerSendStage.bssAfterSuccess && FOnAuthBanner != null)
				SSH2SendUserauthBanner();
		}

		protected internal void SSH2SendUserauthPkOk() => SendMessage(SBSSHConstants.__Global.SSH2_MSG_USERAUTH_PK_OK, Str(FSSH2UserauthAlgName), Str(FSSH2UserauthKeyBlob));

		protected internal void SSH2SendUserauthChangePwdReq() => SendMessage(SBSSHConstants.__Global.SSH2_MSG_USERAUTH_PK_OK, Str(FChangePwdPrompt), Str(""));

		protected internal void SSH2SendUserauthBanner()
		{
			string Banner = "";
			byte[] Language = SBUtils.__Global.EmptyArray();
			if (FOnAuthBanner != null)
				FOnAuthBanner(this, FUserName, FSSH2LastUserauthMethod, ref Banner, ref Language);
			if (!string.IsNullOrEmpty(Banner))
				SendMessage(SBSSHConstants.__Global.SSH2_MSG_USERAUTH_BANNER, Str(Banner), Str(Language ?? SBUtils.__Global.EmptyArray()));
		}

		protected internal bool DoAuthAttempt(string Username, int AuthType)
		{
			bool Accept = (FAuthenticationTypes & AuthType) != 0 || AuthType == 0;
			if (FOnAuthAttempt != null)
				FOnAuthAttempt(this, Username, AuthType, ref Accept);
			return Accept;
		}

		protected internal bool DoAuthPassword(string Username, string Password, ref bool ChangeRequest)
		{
			bool Accept = false;
			if (FOnAuthPassword != null)
				FOnAuthPassword(this, Username, Password, ref Accept, ref ChangeRequest);
			if (!Accept)
				DoAuthFailed(SBSSHConstants.__Global.SSH_AUTH_TYPE_PASSWORD);
			return Accept;
		}

		protected internal bool DoAuthPasswordChange(string Username, string OldPassword, string NewPassword)
		{
			bool Accept = false;
			if (FOnAuthPasswordChange != null)
				FOnAuthPasswordChange(this, Username, OldPassword, NewPassword, ref Accept);
			return Accept;
		}

		/// <summary>
		/// Whether the user may log in with the key of KeyBlob (checked here before its signature is).
		/// </summary>
		protected internal bool DoAuthPublicKey(string Username, byte[] KeyBlob)
		{
			bool Accept = false;
			TElSSHKey Key = KeyBlob2Key(KeyBlob, null, null);
			if (Key != null && FOnAuthPublicKey != null)
				FOnAuthPublicKey(this, Username, Key, ref Accept);
			if (!Accept)
				DoAuthFailed(SBSSHConstants.__Global.SSH_AUTH_TYPE_PUBLICKEY);
			return Accept;
		}

		protected internal bool DoAuthHostbased(string Username, string ClientUsername, string ClientHostname, byte[] KeyBlob)
		{
			bool Accept = false;
			TElSSHKey Key = KeyBlob2Key(KeyBlob, null, null);
			if (Key != null && FOnAuthHostbased != null)
				FOnAuthHostbased(this, Username, ClientUsername, ClientHostname, Key, ref Accept);
			return Accept;
		}

		protected internal bool DoAuthKeyboardResponse(SBStringList.TElStringList Requests, SBStringList.TElStringList Responses, ref string Name, ref string Instruction, SBStringList.TElStringList NewRequests, TElBits Echoes)
		{
			bool Accept = false;
			if (FOnAuthKeyboardResponse != null)
				FOnAuthKeyboardResponse(this, Requests, Responses, ref Name, ref Instruction, NewRequests, Echoes, ref Accept);
			return Accept;
		}

		/// <summary>The data a client signs for public-key or host-based login, hashed with SHA-1, with PKCS #1's DigestInfo header when AddOAEPPrefix.</summary>
		protected internal byte[] SSH2PrepareUserauthSignature(bool AddOAEPPrefix, ref byte[] Src, byte[] Username, byte[] ServiceName, bool PublicKeyAuth, byte[] AlgName, byte[] KeyBlob, byte[] ClientHostname, byte[] ClientUsername)
			=> GetAuthSignatureDigestSHA1(AddOAEPPrefix, ref Src, Username, ServiceName, PublicKeyAuth, AlgName, KeyBlob, ClientHostname, ClientUsername);

		protected internal byte[] SSH2PrepareUserauthSignature(bool UseSHA2, bool AddOAEPPrefix, ref byte[] Src, byte[] Username, byte[] ServiceName, bool PublicKeyAuth, byte[] AlgName, byte[] KeyBlob, byte[] ClientHostname, byte[] ClientUsername)
			=> GetAuthSignatureDigest(UseSHA2, AddOAEPPrefix, ref Src, Username, ServiceName, PublicKeyAuth, AlgName, KeyBlob, ClientHostname, ClientUsername);

		protected internal byte[] SSH2PrepareUserauthSignature(int HashAlg, ref byte[] Src, byte[] Username, byte[] ServiceName, bool PublicKeyAuth, byte[] AlgName, byte[] KeyBlob, byte[] ClientHostname, byte[] ClientUsername)
			=> ComputeAuthSignatureHash(HashAlg, ref Src, Username, ServiceName, PublicKeyAuth, AlgName, KeyBlob, ClientHostname, ClientUsername);

		protected internal void ErrorPatternSignature() => throw new EElSSHError(SBSSHConstants.__Global.ERROR_SSH_AUTHENTICATION_FAILED, "Invalid signature");

		protected internal void ErrorKeyBlob() => throw new EElSSHError(SBSSHConstants.__Global.ERROR_SSH_AUTHENTICATION_FAILED, "Invalid key blob");

		/// <summary>An X.509 key's algorithm (by the certificate's number) suits ECDSA.</summary>
		protected internal bool ECDSACheckAlgorithm(int PublicKeyAlgorithm) => PublicKeyAlgorithm == 21;

		protected internal static bool IsX509Algorithm(int Algorithm) => Algorithm == 2 || Algorithm == 3 || (Algorithm >= 21 && Algorithm <= 36);

		protected internal static bool IsNewX509Algorithm(int Algorithm) => Algorithm >= 21 && Algorithm <= 36;

		/// <summary>
		/// The certificate part of an RFC 6187 key blob: the count and the chain (here the key's
		/// certificate), then no OCSP responses.
		/// </summary>
		protected internal byte[] SaveCertsAndOCSPs(TElSSHKey Key)
		{
			byte[] Der;
			Key.Certificate.SaveToBuffer(out Der);
			return SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { U32(1), Str(Der), U32(0) });
		}

		protected internal string DecodeString(byte[] S) => SBStrUtils.__Global.UTF8ToStr(S ?? SBUtils.__Global.EmptyArray());

		protected internal byte[] EncodeString(string S) => SBStrUtils.__Global.StrToUTF8(S ?? "");

		protected internal void DoDataDebug(byte[] Description) => FOnDebugData?.Invoke(this, Description);

		#endregion
	}

	public enum TSSHServerState
	{
		ssBefore,
		ssKex,
		ssReady
	}

	public enum TSSHServerProtService
	{
		spsNone,
		spsUserauth,
		spsConnection
	}

	/// <summary>
	/// The error codes the parsers report through OnError.
	/// </summary>
	internal static class Errors
	{
		public const int SSH_INVALID_PACKET = SBSSHConstants.__Global.ERROR_SSH_INVALID_PACKET;
		public const int SSH_INVALID_CHANNEL_ID = SBSSHConstants.__Global.ERROR_SSH_PROTOCOL_ERROR;
	}

	/// <summary>
	/// The reason codes of SSH_MSG_DISCONNECT (RFC 4253 section 11.1).
	/// </summary>
	internal enum TIdSSHDisconnectReasons
	{
		SSH_DISCONNECT_HOST_NOT_ALLOWED_TO_CONNECT = 1,
		SSH_DISCONNECT_PROTOCOL_ERROR = 2,
		SSH_DISCONNECT_KEY_EXCHANGE_FAILED = 3,
		SSH_DISCONNECT_MAC_ERROR = 5,
		SSH_DISCONNECT_SERVICE_NOT_AVAILABLE = 7,
		SSH_DISCONNECT_BY_APPLICATION = 11,
		SSH_DISCONNECT_NO_MORE_AUTH_METHODS_AVAILABLE = 14
	}

	/// <summary>
	/// The server's side of an elliptic-curve key exchange: its public value.
	/// </summary>
	public class TElSSHECDHParams
	{
		public byte[] Q, PublicKey, PrivateKey;
	}

	/// <summary>
	/// A channel of the server: the numbers and window as the parsers read and set them, and
	/// what kind of channel the server opened it as (forwarded port, X11).
	/// </summary>
	public class TElSSHServerTunnelConnection : TElSSHTunnelConnection
	{
		protected internal bool FServerPF, FX11F;
		protected internal string FX11Host = "";
		protected internal int FX11Port;

		public new uint RemoteChannel { get => unchecked((uint)FRemoteChannel); set => FRemoteChannel = unchecked((int)value); }
		public new uint LocalChannel => (uint)FLocalChannel;

		public new uint WindowSize
		{
			get => (uint)Math.Max(FWindowSize, 0);
			set
			{
				lock (FWindowLock)
				{
					FWindowSize = (int)Math.Min(value, (uint)int.MaxValue);
					Monitor.PulseAll(FWindowLock);
				}
			}
		}

		public int MaxPacketSize { get => FMaxPacketSize; set => FMaxPacketSize = value; }
		public int LocalWindowSize { get => FLocalWindowSize; set => FLocalWindowSize = value; }
		public new bool LocalChannelClosed { get => FLocalChannelClosed; set => FLocalChannelClosed = value; }
		public new bool RemoteChannelClosed { get => FRemoteChannelClosed; set => FRemoteChannelClosed = value; }

		public void DoEOF(ref bool CloseChannel) => CloseChannel = DoEOF();
	}
}
