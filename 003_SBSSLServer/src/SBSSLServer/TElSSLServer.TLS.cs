using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using SBUtils;
using SBX509;
using SBSSLCommon;
using SBSSLConstants;
using SBCustomCertStorage;
using SBPublicKeyCrypto;
using SBSymmetricCrypto;
using SBHashFunction;
using SBSessionPool;

namespace SBSSLServer
{
	/// <summary>
	/// The TLS side of the server (RFC 2246, 4346, 5246; DTLS RFC 6347): ClientHello, the
	/// server's flight, the client's key exchange, certificate and CertificateVerify, the key
	/// schedule, record protection and compression; with the state, settings and events that
	/// the other pieces of the class use. The server runs full handshakes (a client's request to
	/// renegotiate is declined with no_renegotiation).
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public partial class TElSSLServer
	{
		public new class MetaClass : TElSSLClass.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();
			public static new MetaClass Instance { get { return fInstance; } }
			public override Type ActualType { get { return typeof(TElSSLServer); } }
			public override object @new() { return new TElSSLServer(); }
		}

		public override TElSSLClass.MetaClass GetMetaClass() { return MetaClass.fInstance; }

		protected internal byte[] FOutBuffer = new byte[65536 + 2048];
		protected internal TSSL2SecureParams FSSL2SecureParams;
		protected internal TSSL3SecureParams FSSL3SecureParams;
		protected internal TSSL3SecureParams FTLS1SecureParams;
		protected internal TSBServerState FServerState;
		protected internal bool FError;
		protected internal bool FSecureHandshake;
		protected internal bool FRenegotiating;
		protected internal bool FStatelessRenegotiating;
		protected internal long FServerSeqNum;
		protected internal long FPrevServerSeqNum;
		protected internal long FClientSeqNum;
		protected internal int FTLS1ServerEpoch;
		protected internal int FTLS1ClientEpoch;
		protected internal byte FRecordContentType;
		protected internal TElSymmetricCrypto FInputCrypto;
		protected internal TElSymmetricCrypto FOutputCrypto;
		protected internal TElSymmetricKeyMaterial FInputKeyMaterial;
		protected internal TElSymmetricKeyMaterial FOutputKeyMaterial;
		protected internal TElHashFunction FHandshakeMD5;
		protected internal TElHashFunction FHandshakeSHA1;
		protected internal MemoryStream FHandshakeBuffer = new MemoryStream();
		protected internal TElCustomCertStorage FCertStorage;
		protected internal TElCustomCertStorage FClientCertStorage;
		protected internal int FCertificateIndex = -1;
		protected internal bool FForceCertificateChain;
		protected internal bool FClientAuthentication;
		protected internal TSBAuthenticationLevel FAuthenticationLevel = TSBAuthenticationLevel.alRequestCert;
		protected internal bool FClientCertReceived;
		protected internal TElSSLServerCertificateList FLastChain = new TElSSLServerCertificateList();
		protected internal TElSSLServerCertificateList FClientCerts = new TElSSLServerCertificateList();
		/// <summary>The handler of the certificate type agreed other than X.509 (RFC 6091), else null; the client's key and its certificate-algorithm code.</summary>
		protected internal TElSSLCertificateTypeHandler FCertTypeHandler;
		protected internal TElPublicKeyMaterial FClientKey;
		protected internal int FClientKeyAlgorithm;
		protected internal TElSessionPool FSessionPool;
		protected internal TElServerSSLExtensions FExtensions = new TElServerSSLExtensions();
		protected internal TElClientSSLExtensions FPeerExtensions = new TElClientSSLExtensions();
		protected internal int FMaxFragmentLength = 16384;
		protected internal int FMinDHKeyLength;
		protected internal bool FUseUniqueDHKeys = true;
		protected internal TElDHKeyMaterial FDHParams;
		protected internal TElDHKeyMaterial FKeyExchangeDHParams;
		protected internal TElDSAKeyMaterial FDSSParams;
		protected internal TElECKeyMaterial FECParams;
		protected internal TElSRPKeyMaterial FSRPParams;
		protected internal byte[] FCompressionResult;
		protected internal byte[] FDecompressionResult;
		protected internal SBZlib.TZlibContext FZlibInputCtx;
		protected internal SBZlib.TZlibContext FZlibOutputCtx;
		protected internal bool FZlibInitialized;
		protected internal byte[] FLastClientVerify;
		protected internal byte[] FLastServerVerify;
		protected internal byte[] FClientHelloCache;
		protected internal bool FClientHelloReceived;
		protected internal byte[] FDTLSCookie;
		protected internal byte[] FDTLSHandshakeCache;
		protected internal bool FSSL2PaddingUsed;
		protected internal bool FExtendedMasterSecretUsed;
		protected internal bool FServerWriteActive;
		protected internal byte[] FTLS1PreMasterSecret;
		protected internal byte[] FTLS1DHX;
		protected internal byte[] FTLS1ECD;
		protected internal int FTLS1ECCurve;
		protected internal int FTLS1PeerHashCode = -1;

		protected internal TSBCloseConnectionEvent FOnCloseConnection;
		protected internal TSBServerKeyNeededEvent FOnKeyNeeded;
		protected internal TSBServerSessionCreatedEvent FOnSessionCreated;
		protected internal TSBServerSessionReusedEvent FOnSessionReused;
		protected internal TSBCertificateURLsEvent FOnCertificateURLs;
		protected internal TSBRenegotiationStartEvent FOnRenegotiationStart;
		protected internal TSBServerSrpDbNeededEvent FOnSrpDbNeeded;

		public TElSSLServer() : base()
		{
			FConnectionInfo = new TElServerSSLConnectionInfo(this);
			FDHParams = new TElDHKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			FKeyExchangeDHParams = new TElDHKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			FECParams = new TElECKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			FSRPParams = new TElSRPKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			FDSSParams = new TElDSAKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
		}

		public TElSSLServer(Component Owner) : this()
		{
		}

		#region Open, close, data, records

		/// <summary>Readies the server for a client's hello (it sends nothing before one).</summary>
		public override void Open()
		{
			base.Open();
			FServerState = TSBServerState.ssBeforeNegotiation;
			FError = false;
			FSecureHandshake = false;
			FRenegotiating = false;
			FStatelessRenegotiating = false;
			FServerWriteActive = false;
			FClientCertReceived = false;
			FClientHelloReceived = false;
			FExtendedMasterSecretUsed = false;
			FServerSeqNum = 0;
			FClientSeqNum = 0;
			FPrevServerSeqNum = 0;
			FTLS1ServerEpoch = 0;
			FTLS1ClientEpoch = 0;
			FVersion = 0;
			FCompressionAlgorithm = TSBCompressionAlgorithm.caNone;
			FSSLVersion.Major = (byte)(FUseDTLS ? 254 : 3);
			FSSLVersion.Minor = (byte)(FUseDTLS ? 255 : 1);
			FTLS1SecureParams = default(TSSL3SecureParams);
			FTLS1SecureParams.ClientRandom = new byte[32];
			FTLS1SecureParams.ServerRandom = new byte[32];
			FTLS1SecureParams.MasterSecret = new byte[48];
			FSSL3SecureParams = default(TSSL3SecureParams);
			FSSL3SecureParams.ClientRandom = new byte[32];
			FSSL3SecureParams.ServerRandom = new byte[32];
			FSSL3SecureParams.MasterSecret = new byte[48];
			FHandshakeMD5 = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (SBCryptoProv.TElCustomCryptoProvider)null);
			FHandshakeSHA1 = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, (SBCryptoProv.TElCustomCryptoProvider)null);
			FHandshakeBuffer = new MemoryStream();
			FPeerExtensions.Clear();
			FClientCerts.Clear();
			FLastChain.Clear();
			ResetCryptos();
			if (FUseDTLS)
				DTLSOpen();
		}

		public override void Close(bool Silent)
		{
			if (!Silent && !FClosing && FServerState != TSBServerState.ssBeforeNegotiation)
				TLS1SendServerAlert(1, 0);
			DoCloseConnection(TSBCloseReason.crClose);
		}

		public override void SendData(byte[] Buffer, int Offset, int Count)
		{
			if (FServerState != TSBServerState.ssApplicationDataTransfer)
				throw new EElSecureServerError(ERROR_SSL_INTERNAL, "The connection is not open");
			int Max = FUseDTLS ? GetMaxDataSize() : FMaxFragmentLength;
			while (Count > 0)
			{
				int n = Math.Min(Count, Max);
				if (FVersion == 2)
					SSL3SendEncrypted((byte)23, SBUtils.__Global.CloneArray(Buffer, Offset, n));
				else
					TLS1SendEncrypted((byte)23, SBUtils.__Global.CloneArray(Buffer, Offset, n), FTLS1ServerEpoch);
				Offset += n;
				Count -= n;
			}
		}

		protected internal void DoCloseConnection(TSBCloseReason CloseReason)
		{
			bool First = !FClosing || FActive;
			FClosing = true;
			FActive = false;
			if (FUseDTLS)
				DTLSStopRetransmissionTimer();
			if (First && FOnCloseConnection != null)
				FOnCloseConnection(this, CloseReason);
			FOnCloseConnection = First ? FOnCloseConnection : FOnCloseConnection;
		}

		protected internal override void ParseRecord(int ContentType, TSSLVersion Version, byte[] Body, int Epoch, long SeqNum)
		{
			if (FError)
				return;
			FRecordContentType = (byte)ContentType;
			if (FUseDTLS)
			{
				// records of other epochs than the client's current and previous one, and replays, are dropped
				bool Prev = Epoch == FTLS1ClientEpoch - 1;
				if (Epoch != FTLS1ClientEpoch && !Prev || DTLSIsReplayed(SeqNum, Prev))
					return;
			}
			if (FVersion == 2)
				SSL3ParseOnRecordLayer(Body, Body.Length);
			else
				TLS1ParseOnRecordLayer(Body, Body.Length, Epoch, SeqNum);
		}

		protected internal void ResetCryptos()
		{
			FInputCrypto = null;
			FOutputCrypto = null;
			FInputKeyMaterial = null;
			FOutputKeyMaterial = null;
		}

		/// <summary>The handshake messages as sent and received (TLS 1.2 transcript, RFC 7627 session hash).</summary>
		protected internal void AddToHandshakeBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			if (Buffer != null && Size > 0)
				FHandshakeBuffer.Write(Buffer, StartIndex, Size);
		}

		void HashHandshake(byte[] Msg, int Index, int Size)
		{
			FHandshakeMD5.Update(Msg, Index, Size);
			FHandshakeSHA1.Update(Msg, Index, Size);
			AddToHandshakeBuffer(Msg, Index, Size);
		}

		protected internal byte[] GetSessionID()
		{
			return FVersion == 2 ? SBUtils.__Global.CloneArray(FSSL3SecureParams.SessionID) :
				FVersion == 1 ? SBUtils.__Global.CloneArray(FSSL2SecureParams.SessionID) : SBUtils.__Global.CloneArray(FTLS1SecureParams.SessionID);
		}

		/// <summary>An alert (level, wire description); encrypted once the server's keys are in force.</summary>
		protected internal void TLS1SendServerAlert(int AlertLevel, int AlertDescription)
		{
			if (FClosing && AlertDescription != 0)
				return;
			byte[] A = new byte[] { (byte)AlertLevel, (byte)AlertDescription };
			if (FServerWriteActive)
				TLS1SendEncrypted((byte)21, A, FTLS1ServerEpoch);
			else
				TLS1SendOnRecordLayer(21, A, FTLS1ServerEpoch);
		}

		void TLS1Fail(TSBAlertDescription Desc)
		{
			TLS1SendServerAlert(2, SBSSLCommon.__Global.ConvertAlertDescriptionToSSLError(Desc));
			DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(Desc), true, false);
			DoCloseConnection(TSBCloseReason.crError);
			FError = true;
		}

		/// <summary>Sends Buffer1 and Buffer2 as records of at most MaxFragmentLength bytes.</summary>
		protected internal void TLS1SendFragmented(byte ContentType, byte[] Buffer1, byte[] Buffer2, bool Encrypted)
		{
			byte[] All = SBUtils.__Global.SBConcatArrays(Buffer1 ?? SBUtils.__Global.EmptyArray(), Buffer2 ?? SBUtils.__Global.EmptyArray());
			int Max = Math.Max(FMaxFragmentLength, 512);
			for (int Pos = 0; Pos < All.Length; Pos += Max)
			{
				byte[] Part = SBUtils.__Global.CloneArray(All, Pos, Math.Min(Max, All.Length - Pos));
				int Saved = FMaxFragmentLength;
				FMaxFragmentLength = int.MaxValue;
				try
				{
					if (Encrypted)
						TLS1SendEncrypted(ContentType, Part, FTLS1ServerEpoch);
					else
						TLS1SendOnRecordLayer(ContentType, Part, FTLS1ServerEpoch);
				}
				finally
				{
					FMaxFragmentLength = Saved;
				}
			}
		}

		#endregion

		#region Handshake messages received

		/// <summary>
		/// The handshake data of a record (TLS: one or more messages, a message may continue in
		/// the next record) or one whole DTLS message (12-byte header) of a flight.
		/// </summary>
		protected internal void TLS1ParseOnHandshakeLayer(byte[] Buffer)
		{
			foreach (byte[] Msg in SplitHandshakeMessages(Buffer))
			{
				if (FError || FClosing)
					return;
				int Hdr = FUseDTLS ? 12 : 4;
				int Type = Msg[0];
				byte[] Body = SBUtils.__Global.CloneArray(Msg, Hdr, Msg.Length - Hdr);
				int HashFrom = FUseDTLS && (Options & 2) == 2 ? 12 : 0;
				switch (Type)
				{
					case 1:
						if (FServerState == TSBServerState.ssApplicationDataTransfer || FServerState == TSBServerState.ssServerFinishedReceived)
						{
							// renegotiation is not offered
							TLS1SendServerAlert(1, 100);
							DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adNoRenegotiation), false, false);
							break;
						}
						if (FServerState != TSBServerState.ssBeforeNegotiation)
						{
							TLS1Fail(TSBAlertDescription.adUnexpectedMessage);
							return;
						}
						HashHandshake(Msg, HashFrom, Msg.Length - HashFrom);
						TLS1ParseClientHello(Body);
						break;
					case 11:
						HashHandshake(Msg, HashFrom, Msg.Length - HashFrom);
						TLS1ParseClientCertificate(Body);
						break;
					case 16:
						if (FServerState != TSBServerState.ssClientHelloReceived || FTLS1PreMasterSecret != null)
						{
							TLS1Fail(TSBAlertDescription.adUnexpectedMessage);
							return;
						}
						HashHandshake(Msg, HashFrom, Msg.Length - HashFrom);
						TLS1ParseClientKeyExchange(Body);
						break;
					case 15:
						TLS1ParseCertificateVerify(Body);
						HashHandshake(Msg, HashFrom, Msg.Length - HashFrom);
						break;
					case 20:
						if (FServerState != TSBServerState.ssClientChangeCipherSpecReceived)
						{
							TLS1Fail(TSBAlertDescription.adUnexpectedMessage);
							return;
						}
						FDTLSHandshakeCache = Msg;
						TLS1ParseClientFinished(Body);
						break;
					default:
						TLS1Fail(TSBAlertDescription.adUnexpectedMessage);
						return;
				}
			}
		}

		/// <summary>
		/// ClientHello (RFC 5246 7.4.1.2): picks the version, the suite (by the server's
		/// priorities, among those the client offers and the server's certificates allow), the
		/// compression and the extensions, then sends the server's flight.
		/// </summary>
		protected internal void TLS1ParseClientHello(byte[] Body)
		{
			try
			{
				int Pos = 0, Len = 0;
				if (Body.Length < 38)
					throw new ESecureBlackboxError("ClientHello is too short");
				int Major = Body[0], Minor = Body[1];
				SBUtils.__Global.SBMove(Body, 2, FTLS1SecureParams.ClientRandom, 0, 32);
				Pos = 34;
				byte[] Sid = SBSSLCommon.__Global.ReadLengthPrefixedArray(Body, Pos, Body.Length - Pos, 1, ref Len);
				Pos += Len;
				if (FUseDTLS)
				{
					byte[] Cookie = SBSSLCommon.__Global.ReadLengthPrefixedArray(Body, Pos, Body.Length - Pos, 1, ref Len);
					Pos += Len;
					if (FDTLSUseVerificationRequests && SBUtils.__Global.Length(FDTLSCookie) > 0 && !SBUtils.__Global.CompareMem(Cookie, FDTLSCookie))
					{
						TLS1Fail(TSBAlertDescription.adIllegalParameter);
						return;
					}
				}
				byte[] Suites = SBSSLCommon.__Global.ReadLengthPrefixedArray(Body, Pos, Body.Length - Pos, 2, ref Len);
				Pos += Len;
				byte[] Comp = SBSSLCommon.__Global.ReadLengthPrefixedArray(Body, Pos, Body.Length - Pos, 1, ref Len);
				Pos += Len;
				var Exts = SBSSLCommon.__Global.TLS1ReadExtensions(Body, Pos, Body.Length - Pos, FPeerExtensions);
				if (Exts == null)
					throw new ESecureBlackboxError("Malformed extensions");

				// the version: the highest the both of us take
				int Chosen = 0;
				if (FUseDTLS)
				{
					// DTLS 1.2 (254.253) runs under the TLS 1.2 flag, DTLS 1.0 (254.255) under TLS 1.1
					if (Major == 254 && Minor <= 253 && (FVersions & 16) != 0) { Chosen = 16; FSSLVersion.Minor = 253; }
					else if ((FVersions & 8) != 0) { Chosen = 8; FSSLVersion.Minor = 255; }
					FSSLVersion.Major = 254;
				}
				else if (Major == 3)
				{
					for (int v = Math.Min(Minor, 3); v >= 1 && Chosen == 0; v--)
						if ((FVersions & (2 << v)) != 0)
						{
							Chosen = 2 << v;
							FSSLVersion.Major = 3;
							FSSLVersion.Minor = (byte)v;
						}
				}
				if (Chosen == 0 && !FUseDTLS && Major == 3 && Minor == 0 && (FVersions & 2) != 0)
				{
					if (!SSL3TakeClientHello(Body, Suites))
						TLS1Fail(TSBAlertDescription.adHandshakeFailure);
					return;
				}
				if (Chosen == 0)
				{
					TLS1Fail(TSBAlertDescription.adProtocolVersion);
					return;
				}
				FVersion = Chosen;
				DoExtensionsReceived();

				// the extensions that matter here
				int PeerHash = -1;
				bool EC = false;
				bool SCSV = false;
				var Curves = new System.Collections.Generic.List<int>();
				foreach (var e in Exts)
				{
					if (e.Key == 23)
						FExtendedMasterSecretUsed = true;
					else if (e.Key == 9 && e.Value.Length > 0)
					{
						FPeerExtensions.ServerCertificateType.ExtensionData = SBUtils.__Global.CloneArray(e.Value, 1, e.Value.Length - 1);
						FPeerExtensions.ServerCertificateType.Enabled = true;
					}
					else if (e.Key == 13 && FVersion >= 16)
					{
						// the first RSA/ECDSA hash the client takes among SHA-256, SHA-384, SHA-512, SHA-1
						for (int i = 2; i + 1 < e.Value.Length && PeerHash < 0; i += 2)
							if (e.Value[i] >= 2 && e.Value[i] <= 6 && e.Value[i] != 3)
								PeerHash = e.Value[i];
					}
				}
				if (FPeerExtensions.ECCurves.Enabled)
					for (int i = 0; i < FPeerExtensions.ECCurves.CurveCount; i++)
						if (SBSSLCommon.__Global.TLS1IsCurveSupported(FPeerExtensions.ECCurves.get_Curves(i)))
							Curves.Add(FPeerExtensions.ECCurves.get_Curves(i));
				FTLS1PeerHashCode = FVersion >= 16 ? (PeerHash < 0 ? 2 : PeerHash) : -1;
				for (int i = 0; i + 1 < Suites.Length; i += 2)
					if (Suites[i] == 0 && Suites[i + 1] == 0xFF)
						SCSV = true;
				// the signalling suite stands for an empty renegotiation_info (RFC 5746 3.3)
				if (SCSV)
					FPeerExtensions.RenegotiationInfo.Enabled = true;
				if (FRenegotiationAttackPreventionMode == TSBRenegotiationAttackPreventionMode.rapmStrict && !SCSV && !FPeerExtensions.RenegotiationInfo.Enabled)
				{
					TLS1Fail(TSBAlertDescription.adHandshakeFailure);
					return;
				}

				// the certificate type (RFC 6091): the first of the client's list that is X.509 or has a handler
				TElClientCertificateTypeSSLExtension Types = FPeerExtensions.ServerCertificateType;
				FCertTypeHandler = null;
				FExtensions.ServerCertificateType.Enabled = Types.Enabled;
				if (Types.Enabled)
				{
					int t = 0;
					while (t < Types.GetCertTypesCount() && Types[t] != TElSSLCertificateType.ctX509 && GetCertTypeHandler(Types[t]) == null)
						t++;
					if (t == Types.GetCertTypesCount())
					{
						TLS1Fail(TSBAlertDescription.adUnsupportedCertificate);
						return;
					}
					FExtensions.ServerCertificateType.CertType = Types[t];
					if (Types[t] != TElSSLCertificateType.ctX509)
						FCertTypeHandler = GetCertTypeHandler(Types[t]);
				}

				// the suite
				int Best = -1, BestPrio = int.MinValue;
				for (int i = 0; i + 1 < Suites.Length; i += 2)
				{
					int Idx = SBSSLConstants.__Global.TLS1SuiteByCode(Suites[i], Suites[i + 1]);
					if (Idx <= 0 || !get_CipherSuites((short)Idx) || (Idx >= SBSSLConstants.__Global.SB_SUITE_FIRST_TLS12 && FVersion < 16))
						continue;
					if (FUseDTLS && SBSSLConstants.__Global.TLS1SuitesEncryptions[Idx] == TSBEncryptAlgorithm.eaRC4)
						continue;
					TSBKeyExchangeAlgorithm K = SBSSLConstants.__Global.TLS1SuitesExchanges[Idx];
					bool IsEC = K == TSBKeyExchangeAlgorithm.kaECDHE || K == TSBKeyExchangeAlgorithm.kaECDHAnon;
					if (IsEC && Curves.Count == 0)
						continue;
					if (K != TSBKeyExchangeAlgorithm.kaRSA && K != TSBKeyExchangeAlgorithm.kaDHE && K != TSBKeyExchangeAlgorithm.kaDHanon && !IsEC)
						continue;
					TSBSignatureAlgorithm SA = SBSSLConstants.__Global.TLS1SuitesSignatures[Idx];
					byte[] Key = null;
					if (FCertTypeHandler != null ? SA != TSBSignatureAlgorithm.saAnonymous && FCertTypeHandler.GetDataForRemote(Idx, SBSSLCommon.__Global.TLS1CertTypeExchange(K, SA), ref Key, 0) < 0
						: FindCertificate(SA, K) < -1)
						continue;
					int Prio = get_CipherSuitePriorities((short)Idx);
					if (Best < 0 || Prio > BestPrio)
					{
						Best = Idx;
						BestPrio = Prio;
						EC = IsEC;
					}
				}
				if (Best < 0)
				{
					TLS1Fail(TSBAlertDescription.adHandshakeFailure);
					return;
				}
				FTLS1SecureParams.CipherSuite = TLS1GetCipherSuite(Best);
				FCertificateIndex = FindCertificate(FTLS1SecureParams.CipherSuite.SignatureAlgorithm, FTLS1SecureParams.CipherSuite.KeyExchangeAlgorithm);
				if (EC)
				{
					// the first group of the client's list that the server computes with
					FTLS1ECCurve = Curves[0];
					if (SBSSLCommon.__Global.GetCurveByTlsCurve(FTLS1ECCurve) != 0)
						FECParams.Curve = SBSSLCommon.__Global.GetCurveByTlsCurve(FTLS1ECCurve);
				}
				FCompressionAlgorithm = FCompressionEnabled && Array.IndexOf(Comp, (byte)1) >= 0 ? TSBCompressionAlgorithm.caDeflate : TSBCompressionAlgorithm.caNone;
				FServerState = TSBServerState.ssClientHelloReceived;
				FClientHelloReceived = true;
				DoCiphersNegotiated();

				TLS1SendServerHello(Sid);
				if (FTLS1SecureParams.CipherSuite.SignatureAlgorithm != TSBSignatureAlgorithm.saAnonymous)
					TLS1SendServerCertificate();
				if (FTLS1SecureParams.CipherSuite.KeyExchangeAlgorithm != TSBKeyExchangeAlgorithm.kaRSA)
					TLS1SendServerKeyExchange();
				if (FClientAuthentication && FTLS1SecureParams.CipherSuite.SignatureAlgorithm != TSBSignatureAlgorithm.saAnonymous)
					TLS1SendCertificateRequest();
				TLS1SendOnHandshakeLayer(14, SBUtils.__Global.EmptyArray());
			}
			catch (ESecureBlackboxError)
			{
				if (!FError)
					TLS1Fail(TSBAlertDescription.adDecodeError);
			}
		}

		/// <summary>
		/// The index in CertStorage of a certificate with its private key that fits the suite's
		/// signature (and RSA key transport); -1 for anonymous suites, -2 when none fits.
		/// </summary>
		protected internal int FindCertificate(TSBSignatureAlgorithm Sig, TSBKeyExchangeAlgorithm Kex)
		{
			if (Sig == TSBSignatureAlgorithm.saAnonymous)
				return -1;
			int Want = Sig == TSBSignatureAlgorithm.saRSA ? 0 : Sig == TSBSignatureAlgorithm.saECDSA ? 21 : 4;
			if (FCertStorage != null)
				for (int i = 0; i < FCertStorage.Count; i++)
				{
					TElX509Certificate C = FCertStorage[i];
					if (C.PrivateKeyExists && (C.PublicKeyAlgorithm == Want || Want == 4 && C.PublicKeyAlgorithm != 0 && C.PublicKeyAlgorithm != 21))
						return i;
				}
			return -2;
		}

		/// <summary>The server's own key: of its certificate, or of the agreed certificate type's handler.</summary>
		protected internal TElPublicKeyMaterial OwnKey()
		{
			return FCertTypeHandler != null ? (TElPublicKeyMaterial)FCertTypeHandler.GetKeyMaterial() : FCertStorage[FCertificateIndex].KeyMaterial;
		}

		protected internal TSSLCipherSuite TLS1GetCipherSuite(int Index)
		{
			TSSLCipherSuite S = default(TSSLCipherSuite);
			S.Index = (short)Index;
			S.first = __Global.TLS1SuitesFirsts[Index];
			S.second = __Global.TLS1SuitesSeconds[Index];
			S.Exportable = __Global.TLS1SuitesExportables[Index];
			S.EncryptAlgorithm = __Global.TLS1SuitesEncryptions[Index];
			S.DigestAlgorithm = __Global.TLS1SuitesDigests[Index];
			S.KeyExchangeAlgorithm = __Global.TLS1SuitesExchanges[Index];
			S.SignatureAlgorithm = __Global.TLS1SuitesSignatures[Index];
			S.PRFHashAlgorithm = __Global.TLS1SuitesPRFs[Index];
			S.HashSize = (byte)__Global.TLS1SuitesHashSizes[Index];
			S.RealHashSize = (byte)__Global.TLS1SuitesHashSizes[Index];
			S.KeySize = (byte)__Global.TLS1SuitesKeySizes[Index];
			S.IVSize = (byte)__Global.TLS1SuitesIVSizes[Index];
			S.BlockSize = (byte)__Global.TLS1SuitesIVSizes[Index];
			S.AEADCipher = SBSSLConstants.__Global.IsAEADCipher(S.EncryptAlgorithm);
			return S;
		}

		/// <summary>The client's certificate chain (RFC 5246 7.4.6), checked through OnCertificateValidate.</summary>
		protected internal void TLS1ParseClientCertificate(byte[] Body)
		{
			if (FCertTypeHandler != null)
			{
				if (!SBSSLCommon.__Global.TLS1ReadCertTypeCertificate(FCertTypeHandler, Body, out FClientKey, out FClientKeyAlgorithm))
					TLS1Fail(TSBAlertDescription.adBadCertificate);
				else if (!(FClientCertReceived = FClientKey != null) && FAuthenticationLevel == TSBAuthenticationLevel.alRequireCert)
					TLS1Fail(TSBAlertDescription.adHandshakeFailure);
				return;
			}
			int Total = Body.Length >= 3 ? (Body[0] << 16) | (Body[1] << 8) | Body[2] : -1;
			if (Total != Body.Length - 3)
			{
				TLS1Fail(TSBAlertDescription.adDecodeError);
				return;
			}
			FClientCerts.Clear();
			for (int Pos = 3; Pos + 3 <= Body.Length;)
			{
				int L = (Body[Pos] << 16) | (Body[Pos + 1] << 8) | Body[Pos + 2];
				if (Pos + 3 + L > Body.Length)
				{
					TLS1Fail(TSBAlertDescription.adDecodeError);
					return;
				}
				TElX509Certificate C = new TElX509Certificate((Component)null);
				C.LoadFromBuffer(SBUtils.__Global.CloneArray(Body, Pos + 3, L));
				FClientCerts.Add(C, false);
				Pos += 3 + L;
			}
			FClientCertReceived = FClientCerts.Count > 0;
			if (!FClientCertReceived)
			{
				if (FAuthenticationLevel == TSBAuthenticationLevel.alRequireCert)
					TLS1Fail(TSBAlertDescription.adHandshakeFailure);
				return;
			}
			if (!DoCertificateValidate(FClientCerts[0]))
				TLS1Fail(TSBAlertDescription.adBadCertificate);
			FClientKey = FClientCerts[0].KeyMaterial;
			FClientKeyAlgorithm = FClientCerts[0].PublicKeyAlgorithm;
		}

		/// <summary>
		/// ClientKeyExchange (RFC 5246 7.4.7): the RSA-encrypted premaster secret (a wrong one is
		/// replaced by a random one, 7.4.7.1), or the client's DH or ECDH value; then the keys.
		/// </summary>
		protected internal void TLS1ParseClientKeyExchange(byte[] Body)
		{
			int Len = 0;
			try
			{
				switch (FTLS1SecureParams.CipherSuite.KeyExchangeAlgorithm)
				{
					case TSBKeyExchangeAlgorithm.kaRSA:
						byte[] Enc = FVersion >= 4 ? SBSSLCommon.__Global.ReadLengthPrefixedArray(Body, 0, Body.Length, 2, ref Len) : Body;
						byte[] Fake = new byte[48];
						SBRandom.__Global.SBRndGenerate(Fake, 0, 48);
						byte[] Pre = SBSSLCommon.__Global.TLS1RSADecrypt(OwnKey(), Enc);
						if (Pre == null || Pre.Length != 48)
							Pre = Fake;
						FTLS1PreMasterSecret = Pre;
						break;
					case TSBKeyExchangeAlgorithm.kaDHE:
					case TSBKeyExchangeAlgorithm.kaDHanon:
						byte[] Yc = SBSSLCommon.__Global.ReadLengthPrefixedArray(Body, 0, Body.Length, 2, ref Len);
						FKeyExchangeDHParams.LoadPeerY(Yc, 0, Yc.Length);
						FTLS1PreMasterSecret = SBSSLCommon.__Global.TLS1DHAgree(FKeyExchangeDHParams.P, Yc, FTLS1DHX);
						break;
					case TSBKeyExchangeAlgorithm.kaECDHE:
					case TSBKeyExchangeAlgorithm.kaECDHAnon:
						byte[] Q = SBSSLCommon.__Global.ReadLengthPrefixedArray(Body, 0, Body.Length, 1, ref Len);
						FTLS1PreMasterSecret = SBSSLCommon.__Global.TLS1ECAgree(FTLS1ECCurve, FTLS1ECD, Q);
						break;
					default:
						TLS1Fail(TSBAlertDescription.adHandshakeFailure);
						return;
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				TLS1Fail(TSBAlertDescription.adIllegalParameter);
				return;
			}
			TLS1CalculateMasterSecret();
			TLS1CalculateKeys();
			FServerState = TSBServerState.ssClientHelloReceived;
		}

		/// <summary>CertificateVerify (RFC 5246 7.4.8): the client's signature over the transcript so far.</summary>
		protected internal void TLS1ParseCertificateVerify(byte[] Body)
		{
			if (!FClientCertReceived)
			{
				TLS1Fail(TSBAlertDescription.adUnexpectedMessage);
				return;
			}
			int Hash = -1, Sig = -1, Pos = 0, Len = 0;
			if (FVersion >= 16 && Body.Length >= 2)
			{
				Hash = Body[0];
				Sig = Body[1];
				Pos = 2;
			}
			byte[] Signature;
			try
			{
				Signature = SBSSLCommon.__Global.ReadLengthPrefixedArray(Body, Pos, Body.Length - Pos, 2, ref Len);
			}
			catch (ESecureBlackboxError)
			{
				TLS1Fail(TSBAlertDescription.adDecodeError);
				return;
			}
			if (!SBSSLCommon.__Global.TLS1VerifySignature(FClientKey, FClientKeyAlgorithm, Hash, Sig, FHandshakeBuffer.ToArray(), Signature))
				TLS1Fail(TSBAlertDescription.adDecryptError);
		}

		#endregion

		#region Handshake messages sent

		protected internal void TLS1SendServerHello(byte[] ClientSessionID)
		{
			SBRandom.__Global.SBRndGenerate(FTLS1SecureParams.ServerRandom, 0, 32);
			FTLS1SecureParams.SessionID = new byte[32];
			SBRandom.__Global.SBRndGenerate(FTLS1SecureParams.SessionID, 0, 32);
			MemoryStream S = new MemoryStream();
			S.WriteByte(FSSLVersion.Major);
			S.WriteByte(FSSLVersion.Minor);
			S.Write(FTLS1SecureParams.ServerRandom, 0, 32);
			S.WriteByte(32);
			S.Write(FTLS1SecureParams.SessionID, 0, 32);
			S.WriteByte(FTLS1SecureParams.CipherSuite.first);
			S.WriteByte(FTLS1SecureParams.CipherSuite.second);
			S.WriteByte((byte)FCompressionAlgorithm);
			FExtensions.RenegotiationInfo.Enabled = FPeerExtensions.RenegotiationInfo.Enabled;
			FExtensions.RenegotiationInfo.Info = SBUtils.__Global.EmptyArray();
			bool EC = FTLS1SecureParams.CipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaECDHE ||
				FTLS1SecureParams.CipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaECDHAnon;
			DoExtensionsPrepared();
			byte[] Ext = SBSSLCommon.__Global.TLS1WriteExtensions(new TElCustomSSLExtension[] { FExtensions.RenegotiationInfo, FExtensions.ServerCertificateType },
				EC ? SBSSLCommon.__Global.TLS1ExtensionItem(11, new byte[] { 1, 0 }) : null,
				FExtendedMasterSecretUsed ? SBSSLCommon.__Global.TLS1ExtensionItem(23, SBUtils.__Global.EmptyArray()) : null,
				FExtensions.StatelessTLS && FPeerExtensions.StatelessTLS && FSessionPool != null ? SBSSLCommon.__Global.TLS1ExtensionItem(35, SBUtils.__Global.EmptyArray()) : null);
			S.Write(Ext, 0, Ext.Length);
			TLS1SendOnHandshakeLayer(2, S.ToArray());
			FServerState = TSBServerState.ssClientHelloReceived;
		}

		protected internal void TLS1SendServerCertificate()
		{
			if (FCertTypeHandler != null)
			{
				TSSLCipherSuite CS = FTLS1SecureParams.CipherSuite;
				TLS1SendOnHandshakeLayer(11, SBSSLCommon.__Global.TLS1CertTypeCertificate(FCertTypeHandler, CS.Index, CS.KeyExchangeAlgorithm, CS.SignatureAlgorithm));
				return;
			}
			ArrayList Chain = new ArrayList();
			if (FForceCertificateChain)
				GetCertificateChain(Chain);
			else
				Chain.Add(FCertStorage[FCertificateIndex]);
			SaveCertificateChain(Chain);
			MemoryStream S = new MemoryStream();
			foreach (TElX509Certificate C in Chain)
			{
				byte[] P = SBSSLCommon.__Global.TLS1Prefixed(C.CertificateBinary, 3);
				S.Write(P, 0, P.Length);
			}
			TLS1SendOnHandshakeLayer(11, SBSSLCommon.__Global.TLS1Prefixed(S.ToArray(), 3));
		}

		/// <summary>
		/// ServerKeyExchange (RFC 5246 7.4.3, RFC 8422 5.4): a fresh DH key in the shared group or
		/// a fresh EC key on the chosen curve, signed by the certificate's key but for anonymous
		/// suites.
		/// </summary>
		protected internal void TLS1SendServerKeyExchange()
		{
			byte[] Params;
			if (FTLS1SecureParams.CipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaECDHE ||
				FTLS1SecureParams.CipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaECDHAnon)
			{
				byte[] Q;
				SBSSLCommon.__Global.TLS1ECGenerate(FTLS1ECCurve, out FTLS1ECD, out Q);
				Params = SBUtils.__Global.SBConcatArrays(new byte[] { 3, (byte)(FTLS1ECCurve >> 8), (byte)FTLS1ECCurve }, SBSSLCommon.__Global.TLS1Prefixed(Q, 1));
			}
			else
			{
				TElSecureServerEnvironment Env = __Global.SSLServerEnvironment();
				Env.FSharedResource.WaitToRead();
				byte[] P, G;
				try
				{
					if (FMinDHKeyLength != 0 && Env.FBits < FMinDHKeyLength)
						Env.RegenerateDH(FMinDHKeyLength);
					P = Env.FDHParams.P;
					G = Env.FDHParams.G;
				}
				finally
				{
					Env.FSharedResource.Done();
				}
				byte[] Y;
				SBSSLCommon.__Global.TLS1DHGenerate(P, G, out FTLS1DHX, out Y);
				FKeyExchangeDHParams.LoadPublic(P, 0, P.Length, G, 0, G.Length, SBUtils.__Global.EmptyArray(), 0, 0);
				FDHParams.LoadPublic(P, 0, P.Length, G, 0, G.Length, Y, 0, Y.Length);
				Params = SBUtils.__Global.SBConcatArrays(SBSSLCommon.__Global.TLS1Prefixed(P, 2), SBSSLCommon.__Global.TLS1Prefixed(G, 2), SBSSLCommon.__Global.TLS1Prefixed(Y, 2));
			}
			if (FTLS1SecureParams.CipherSuite.SignatureAlgorithm != TSBSignatureAlgorithm.saAnonymous)
			{
				int KeyAlg = FCertTypeHandler != null ? FCertTypeHandler.GetPublicKeyAlgorithm() : FCertStorage[FCertificateIndex].PublicKeyAlgorithm;
				byte[] Signed = SBUtils.__Global.SBConcatArrays(FTLS1SecureParams.ClientRandom, FTLS1SecureParams.ServerRandom, Params);
				byte[] Sig;
				try
				{
					Sig = SBSSLCommon.__Global.TLS1Sign(OwnKey(), KeyAlg, FTLS1PeerHashCode, Signed);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					TLS1Fail(TSBAlertDescription.adInternalError);
					return;
				}
				byte[] SigField = SBSSLCommon.__Global.TLS1Prefixed(Sig, 2);
				if (FVersion >= 16)
					SigField = SBUtils.__Global.SBConcatArrays((byte)FTLS1PeerHashCode, (byte)(KeyAlg == 0 ? 1 : KeyAlg == 21 ? 3 : 2), SigField);
				Params = SBUtils.__Global.SBConcatArrays(Params, SigField);
			}
			TLS1SendOnHandshakeLayer(12, Params);
		}

		/// <summary>CertificateRequest (RFC 5246 7.4.4): RSA, DSA and ECDSA certificates, the CA names when StrictCertRequest.</summary>
		protected internal void TLS1SendCertificateRequest()
		{
			MemoryStream S = new MemoryStream();
			S.Write(new byte[] { 3, 1, 2, 64 }, 0, 4);
			if (FVersion >= 16)
			{
				byte[] A = SBSSLCommon.__Global.TLS1Prefixed(new byte[] { 4, 1, 5, 1, 2, 1, 4, 3, 5, 3, 2, 3, 4, 2, 2, 2 }, 2);
				S.Write(A, 0, A.Length);
			}
			if (FExtensions.StrictCertRequest)
			{
				byte[] CA = new byte[65536];
				int CALen = CA.Length;
				SaveCANames(ref CA, 0, ref CALen);
				S.Write(CA, 0, CALen);
			}
			else
				S.Write(new byte[] { 0, 0 }, 0, 2);
			TLS1SendOnHandshakeLayer(13, S.ToArray());
		}

		/// <summary>ChangeCipherSpec; from it on the server's records are protected by the new keys.</summary>
		protected internal void TLS1SendServerChangeCipherSpec()
		{
			if (FUseDTLS)
			{
				// the pre-standard DTLS of OpenSSL (Options bit 2) puts the message_seq in ChangeCipherSpec
				DTLSScheduleChangeCipherSpecMessage(new byte[] { 1, 0, 0 }, 0, (Options & 2) == 2 ? 3 : 1);
				FServerWriteActive = true;
				return;
			}
			if (!FSecureHandshake)
			{
				FServerSeqNum = -1;
				TLS1SendOnRecordLayer(20, new byte[] { 1 }, 0);
			}
			else
			{
				TLS1SendEncrypted((byte)20, new byte[] { 1 }, 0);
				FServerSeqNum = 0;
			}
			FServerWriteActive = true;
		}

		/// <summary>The server's Finished; the connection is open after it.</summary>
		protected internal void TLS1SendServerFinished()
		{
			byte[] V = TLS1CalculateFinishedDigest(TSBEndPoint.epServer);
			FLastServerVerify = SBUtils.__Global.CloneArray(V);
			TLS1SendOnHandshakeLayer(20, V);
			if (FError)
				return;
			if (FClientAuthentication && FAuthenticationLevel == TSBAuthenticationLevel.alRequireCert && !FClientCertReceived)
			{
				TLS1Fail(TSBAlertDescription.adCertificateRequired);
				return;
			}
			object UserData = null;
			bool Skip = false;
			if (FOnSessionCreated != null)
				FOnSessionCreated(this, FTLS1SecureParams.SessionID, ref UserData, ref Skip);
			if (FSessionPool != null)
				FSessionPool.Add(this, FVersion, FTLS1SecureParams.MasterSecret, FTLS1SecureParams.SessionID, FClientCertReceived, UserData, Skip);
			FServerState = TSBServerState.ssApplicationDataTransfer;
			(FConnectionInfo as TElServerSSLConnectionInfo).Initialize2((short)FVersion, __Global.TLS1Suites[FTLS1SecureParams.CipherSuite.Index],
				FLastChain, FClientCerts, GetSessionID(), FRenegotiating, FECParams.Curve);
			if (FUseDTLS)
				DTLSStopRetransmissionTimer();
			DoOpenConnection();
		}

		/// <summary>
		/// NewSessionTicket (RFC 5077 3.3, 4): version, suite and master secret, encrypted and
		/// MACed with the session pool's ticket keys (AES-128-CBC, HMAC-SHA-256).
		/// </summary>
		protected internal void TLS1SendNewSessionTicket()
		{
			byte[] State = new byte[4 + 48];
			State[0] = FSSLVersion.Major;
			State[1] = FSSLVersion.Minor;
			State[2] = FTLS1SecureParams.CipherSuite.first;
			State[3] = FTLS1SecureParams.CipherSuite.second;
			SBUtils.__Global.SBMove(FTLS1SecureParams.MasterSecret, 0, State, 4, 48);
			byte[] IV = new byte[16];
			SBRandom.__Global.SBRndGenerate(IV, 0, 16);
			byte[] Key = SBUtils.__Global.CloneArray(FSessionPool.StatelessSymmetricKey, 0, 16);
			TElSymmetricCrypto C = SBSSLCommon.__Global.TLS1CreateCipher(TSBEncryptAlgorithm.eaAES128, Key, IV, true);
			byte[] Enc = SBSSLCommon.__Global.TLS1CipherUpdate(C, SBSSLCommon.__Global.TLS1PadCBC(State, null, 16, false), true);
			byte[] KeyName = new byte[16];
			using (var h = SBSSLCommon.__Global.TLS1CreateHash(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256))
				Array.Copy(h.ComputeHash(FSessionPool.StatelessHMACKey), KeyName, 16);
			byte[] Ticket = SBUtils.__Global.SBConcatArrays(KeyName, IV, SBSSLCommon.__Global.TLS1Prefixed(Enc, 2));
			using (var m = SBSSLCommon.__Global.TLS1CreateHMAC(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, FSessionPool.StatelessHMACKey))
				Ticket = SBUtils.__Global.SBConcatArrays(Ticket, m.ComputeHash(Ticket));
			byte[] Body = SBUtils.__Global.SBConcatArrays(new byte[] { 0, 0, 0x1C, 0x20 }, SBSSLCommon.__Global.TLS1Prefixed(Ticket, 2));
			TLS1SendOnHandshakeLayer(4, Body);
		}

		#endregion

		#region Keys and records

		protected internal void TLS1CalculateMasterSecret()
		{
			if (FExtendedMasterSecretUsed)
				FTLS1SecureParams.MasterSecret = SBSSLCommon.__Global.TLS1PRF(FVersion, FTLS1SecureParams.CipherSuite.PRFHashAlgorithm, FTLS1PreMasterSecret,
					"extended master secret", SBSSLCommon.__Global.TLS1TranscriptHash(FVersion, FTLS1SecureParams.CipherSuite.PRFHashAlgorithm, FHandshakeBuffer.ToArray()), 48);
			else
				FTLS1SecureParams.MasterSecret = SBSSLCommon.__Global.TLS1PRF(FVersion, FTLS1SecureParams.CipherSuite.PRFHashAlgorithm, FTLS1PreMasterSecret,
					"master secret", SBUtils.__Global.SBConcatArrays(FTLS1SecureParams.ClientRandom, FTLS1SecureParams.ServerRandom), 48);
			SBUtils.__Global.ReleaseArray(ref FTLS1PreMasterSecret);
			FTLS1PreMasterSecret = SBUtils.__Global.EmptyArray();
		}

		/// <summary>The key block (RFC 5246 6.3).</summary>
		protected internal void TLS1CalculateKeys()
		{
			TSSLCipherSuite S = FTLS1SecureParams.CipherSuite;
			int M = S.RealHashSize, K = S.KeySize, I = S.IVSize;
			byte[] B = SBSSLCommon.__Global.TLS1PRF(FVersion, S.PRFHashAlgorithm, FTLS1SecureParams.MasterSecret, "key expansion",
				SBUtils.__Global.SBConcatArrays(FTLS1SecureParams.ServerRandom, FTLS1SecureParams.ClientRandom), 2 * (M + K + I));
			FTLS1SecureParams.ClientWriteMACSecret = SBUtils.__Global.CloneArray(B, 0, M);
			FTLS1SecureParams.ServerWriteMACSecret = SBUtils.__Global.CloneArray(B, M, M);
			FTLS1SecureParams.ClientWriteKey = SBUtils.__Global.CloneArray(B, 2 * M, K);
			FTLS1SecureParams.ServerWriteKey = SBUtils.__Global.CloneArray(B, 2 * M + K, K);
			FTLS1SecureParams.ClientWriteIV = SBUtils.__Global.CloneArray(B, 2 * (M + K), I);
			FTLS1SecureParams.ServerWriteIV = SBUtils.__Global.CloneArray(B, 2 * (M + K) + I, I);
		}

		/// <summary>The ciphers of both directions, from the key block (at the client's ChangeCipherSpec).</summary>
		protected internal void TLS1InitializeKeys()
		{
			ResetCryptos();
			TSSLCipherSuite S = FTLS1SecureParams.CipherSuite;
			FInputCrypto = SBSSLCommon.__Global.TLS1CreateCipher(S.EncryptAlgorithm, FTLS1SecureParams.ClientWriteKey, FTLS1SecureParams.ClientWriteIV, false);
			FOutputCrypto = SBSSLCommon.__Global.TLS1CreateCipher(S.EncryptAlgorithm, FTLS1SecureParams.ServerWriteKey, FTLS1SecureParams.ServerWriteIV, true);
			FTLS1SecureParams.PrevCipherSuite = S;
			FTLS1SecureParams.PrevClientWriteMACSecret = FTLS1SecureParams.ClientWriteMACSecret;
			FTLS1SecureParams.PrevServerWriteMACSecret = FTLS1SecureParams.ServerWriteMACSecret;
		}

		/// <summary>Finished verify data (RFC 5246 7.4.9) of the client or the server.</summary>
		protected internal byte[] TLS1CalculateFinishedDigest(TSBEndPoint EndPoint)
		{
			return SBSSLCommon.__Global.TLS1PRF(FVersion, FTLS1SecureParams.CipherSuite.PRFHashAlgorithm, FTLS1SecureParams.MasterSecret,
				EndPoint == TSBEndPoint.epClient ? "client finished" : "server finished",
				SBSSLCommon.__Global.TLS1TranscriptHash(FVersion, FTLS1SecureParams.CipherSuite.PRFHashAlgorithm, FHandshakeBuffer.ToArray()), 12);
		}

		TSSLCipherSuite ActiveSuite
		{
			get { return FSecureHandshake ? FTLS1SecureParams.PrevCipherSuite : FTLS1SecureParams.CipherSuite; }
		}

		/// <summary>The MAC of a record the server sends (EndPoint epServer) or receives.</summary>
		protected internal void TLS1CalculateMAC(byte[] Buffer, byte ContentType, TSBEndPoint EndPoint, ref byte[] MAC, ref int MACSize, int Epoch, long SeqNum)
		{
			TSSLCipherSuite S = ActiveSuite;
			if (S.DigestAlgorithm == TSBDigestAlgorithm.daNULL)
			{
				MAC = SBUtils.__Global.EmptyArray();
				MACSize = 0;
				return;
			}
			long Seq = FUseDTLS ? SBSSLCommon.__Global.TLS1DTLSSeq(Epoch, SeqNum) : SeqNum;
			MAC = SBSSLCommon.__Global.TLS1RecordMAC(S.DigestAlgorithm, EndPoint == TSBEndPoint.epServer ? FTLS1SecureParams.ServerWriteMACSecret :
				FTLS1SecureParams.ClientWriteMACSecret, Seq, ContentType, FSSLVersion, Buffer, 0, SBUtils.__Global.Length(Buffer));
			MACSize = MAC.Length;
		}

		/// <summary>
		/// Checks the MAC of a received record whose data, MAC and (block ciphers) padding are in
		/// Buffer.
		/// </summary>
		protected internal bool TLS1VerifyMAC(byte[] Buffer, int ContentType, int DTLSEpoch, long DTLSSeqNum)
		{
			TSSLCipherSuite S = ActiveSuite;
			if (S.DigestAlgorithm == TSBDigestAlgorithm.daNULL)
				return true;
			int Len = SBUtils.__Global.Length(Buffer);
			bool Block = S.EncryptAlgorithm != TSBEncryptAlgorithm.eaRC4 && S.EncryptAlgorithm != TSBEncryptAlgorithm.eaNULL;
			int Pad = Block ? (Len > 0 ? Buffer[Len - 1] + 1 : 1) : 0;
			int DataLen = Len - S.RealHashSize - Pad;
			if (DataLen < 0)
				return false;
			byte[] MAC = null;
			int MACSize = 0;
			TLS1CalculateMAC(SBUtils.__Global.CloneArray(Buffer, 0, DataLen), (byte)ContentType, TSBEndPoint.epClient, ref MAC, ref MACSize, DTLSEpoch,
				FUseDTLS ? DTLSSeqNum : FClientSeqNum);
			return MACSize == S.RealHashSize && SBUtils.__Global.CompareMem(Buffer, DataLen, MAC, 0, MACSize);
		}

		/// <summary>
		/// The protected form of a record: MAC and padding added and encrypted (CBC, with an
		/// explicit IV from TLS 1.1 on), or encrypted with its nonce and tag (AEAD).
		/// </summary>
		protected internal void TLS1Encrypt(byte ContentType, byte[] Buffer, byte[] MAC, ref byte[] EncBuffer, ref int EncLen, bool ApplyPadding, int Epoch)
		{
			TSSLCipherSuite S = ActiveSuite;
			long Seq = FUseDTLS ? SBSSLCommon.__Global.TLS1DTLSSeq(Epoch, Epoch == FTLS1ServerEpoch ? FServerSeqNum : FPrevServerSeqNum) : FServerSeqNum;
			if (S.AEADCipher)
				EncBuffer = SBSSLCommon.__Global.TLS1EncryptAEAD(FOutputCrypto, FTLS1SecureParams.ServerWriteIV, Seq,
					SBSSLCommon.__Global.TLS1RecordHeader(Seq, ContentType, FSSLVersion, SBUtils.__Global.Length(Buffer)), Buffer);
			else if (S.EncryptAlgorithm == TSBEncryptAlgorithm.eaRC4)
				EncBuffer = SBSSLCommon.__Global.TLS1CipherUpdate(FOutputCrypto, SBUtils.__Global.SBConcatArrays(Buffer ?? SBUtils.__Global.EmptyArray(), MAC), true);
			else
				EncBuffer = SBSSLCommon.__Global.TLS1CipherUpdate(FOutputCrypto, SBSSLCommon.__Global.TLS1PadCBC(Buffer, MAC, S.BlockSize, FVersion >= 8), true);
			EncLen = EncBuffer.Length;
		}

		/// <summary>
		/// Decrypts a received record in place: CBC and stream ciphers leave its length, AEAD
		/// leaves the plaintext and its length in Size; false when an AEAD tag is wrong.
		/// </summary>
		protected internal bool TLS1Decrypt(int ContentType, ref byte[] Buffer, ref int Size, bool PrevEpoch)
		{
			TSSLCipherSuite S = ActiveSuite;
			if (FInputCrypto == null)
				return false;
			if (!S.AEADCipher)
			{
				if (S.EncryptAlgorithm != TSBEncryptAlgorithm.eaRC4 && (S.BlockSize == 0 || Size % S.BlockSize != 0))
					return false;
				byte[] Out = SBSSLCommon.__Global.TLS1CipherUpdate(FInputCrypto, SBUtils.__Global.CloneArray(Buffer, 0, Size), false);
				Buffer = Out;
				return Out.Length == Size;
			}
			if (Size < 8 + 16)
				return false;
			long Seq = FUseDTLS ? SBSSLCommon.__Global.TLS1DTLSSeq(FTLS1ClientEpoch, FClientSeqNum) : FClientSeqNum;
			int PlainLen = Size - 8 - 16;
			byte[] AAD = SBSSLCommon.__Global.TLS1RecordHeader(Seq, ContentType, FSSLVersion, PlainLen);
			FInputCrypto.TagSize = 16;
			FInputCrypto.Nonce = SBUtils.__Global.SBConcatArrays(FTLS1SecureParams.ClientWriteIV, SBUtils.__Global.CloneArray(Buffer, 0, 8));
			byte[] Plain = new byte[PlainLen];
			int OutLen = PlainLen;
			FInputCrypto.DecryptAEAD(AAD, 0, AAD.Length, Buffer, 8, Size - 8, ref Plain, 0, ref OutLen);
			if (OutLen != PlainLen)
				return false;
			Buffer = Plain;
			Size = PlainLen;
			return true;
		}

		/// <summary>DEFLATE record compression (RFC 3749): the record's data, flushed, into FCompressionResult.</summary>
		protected internal bool TLS1Compress(byte[] Buffer)
		{
			try
			{
				if (!FZlibInitialized)
				{
					SBZlib.__Global.InitializeCompressionEx(ref FZlibOutputCtx, 6);
					SBZlib.__Global.InitializeDecompressionEx(ref FZlibInputCtx, true);
					FZlibInitialized = true;
				}
				uint Size = (uint)(SBUtils.__Global.Length(Buffer) + 1024 + 64);
				byte[] Out = new byte[Size];
				SBZlib.__Global.CompressEx(ref FZlibOutputCtx, Buffer ?? SBUtils.__Global.EmptyArray(), (uint)SBUtils.__Global.Length(Buffer), ref Out, ref Size, true);
				FCompressionResult = SBUtils.__Global.CloneArray(Out, 0, (int)Size);
				return true;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return false;
			}
		}

		protected internal bool TLS1Decompress(byte[] Buffer)
		{
			try
			{
				if (!FZlibInitialized)
				{
					SBZlib.__Global.InitializeCompressionEx(ref FZlibOutputCtx, 6);
					SBZlib.__Global.InitializeDecompressionEx(ref FZlibInputCtx, true);
					FZlibInitialized = true;
				}
				MemoryStream Out = new MemoryStream();
				SBZlib.__Global.DecompressEx(ref FZlibInputCtx, Buffer, (uint)SBUtils.__Global.Length(Buffer),
					delegate(byte[] Data, int Size, object Param) { Out.Write(Data, 0, Size); return true; }, null);
				FDecompressionResult = Out.ToArray();
				return FDecompressionResult.Length <= 16384;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return false;
			}
		}

		/// <summary>A heartbeat request (RFC 6520) is answered with its payload; the server sends none.</summary>
		protected internal void TLS1ParseOnHeartbeatLayer(byte[] Buffer)
		{
			if (SBUtils.__Global.Length(Buffer) < 3 || Buffer[0] != 1)
				return;
			int Len = (Buffer[1] << 8) | Buffer[2];
			if (3 + Len + 16 > Buffer.Length)
				return;
			byte[] Resp = new byte[3 + Len + 16];
			Resp[0] = 2;
			Resp[1] = Buffer[1];
			Resp[2] = Buffer[2];
			SBUtils.__Global.SBMove(Buffer, 3, Resp, 3, Len);
			SBRandom.__Global.SBRndGenerate(Resp, 3 + Len, 16);
			TLS1SendEncrypted((byte)24, Resp, FTLS1ServerEpoch);
		}

		#endregion

		#region Certificates and keys of the server

		/// <summary>Keeps the certificate sent as the server chain of the connection.</summary>
		protected internal void SaveCertificate(TElX509Certificate Certificate)
		{
			FLastChain.Clear();
			FLastChain.Add(Certificate, false);
		}

		protected internal void SaveCertificateChain(ArrayList Chain)
		{
			FLastChain.Clear();
			foreach (TElX509Certificate C in Chain)
				FLastChain.Add(C, false);
		}

		/// <summary>The chosen certificate and its issuers found in CertStorage, leaf first.</summary>
		protected internal void GetCertificateChain(ArrayList Chain)
		{
			TElX509Certificate C = FCertStorage[FCertificateIndex];
			Chain.Add(C);
			while (!C.SelfSigned && Chain.Count < 16)
			{
				TElX509Certificate Issuer = null;
				for (int i = 0; i < FCertStorage.Count && Issuer == null; i++)
					if (!Chain.Contains(FCertStorage[i]) && SBMessages.__Global.CompareRDN(FCertStorage[i].SubjectRDN, C.IssuerRDN))
						Issuer = FCertStorage[i];
				if (Issuer == null)
					break;
				Chain.Add(Issuer);
				C = Issuer;
			}
		}

		/// <summary>
		/// The certificate_authorities of a CertificateRequest: the subjects of ClientCertStorage,
		/// each with a 2-byte length, after the 2-byte length of the list.
		/// </summary>
		protected internal void SaveCANames(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			MemoryStream S = new MemoryStream();
			if (FClientCertStorage != null)
				for (int i = 0; i < FClientCertStorage.Count; i++)
				{
					byte[] N = new byte[4096];
					int L = N.Length;
					if (FClientCertStorage[i].SubjectRDN.SaveToBuffer(ref N, ref L))
					{
						byte[] P = SBSSLCommon.__Global.TLS1Prefixed(SBUtils.__Global.CloneArray(N, 0, L), 2);
						S.Write(P, 0, P.Length);
					}
				}
			byte[] R = SBSSLCommon.__Global.TLS1Prefixed(S.ToArray(), 2);
			SBUtils.__Global.SBMove(R, 0, Buffer, StartIndex, R.Length);
			Size = R.Length;
		}

		/// <summary>Signs a 36-byte MD5 and SHA-1 digest (SSL 3.0 key exchange) with the certificate's RSA key.</summary>
		protected internal bool SignRSA(TElX509Certificate Certificate, byte[] Hash, ref byte[] Signature, ref int SignatureLength)
		{
			try
			{
				TElRSAPublicKeyCrypto C = new TElRSAPublicKeyCrypto();
				C.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
				C.UseAlgorithmPrefix = false;
				C.InputIsHash = true;
				C.KeyMaterial = Certificate.KeyMaterial;
				int Size = SBUtils.__Global.Length(Signature);
				C.SignDetached(Hash, 0, Hash.Length, ref Signature, 0, ref Size);
				SignatureLength = Size;
				return Size > 0;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				return false;
			}
		}

		/// <summary>A fresh private and public DH value in the group of Params.</summary>
		protected internal void GenerateDHPrivateAndPublicValues(TElDHKeyMaterial Params, int Bits)
		{
			byte[] X, Y;
			SBSSLCommon.__Global.TLS1DHGenerate(Params.P, Params.G, out X, out Y);
			Params.FKey.SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_DH_X, X);
			Params.FKey.SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_DH_Y, Y);
		}

		#endregion

		#region Settings and events

		public TElCustomCertStorage CertStorage { get { return FCertStorage; } set { FCertStorage = value; } }
		public TElCustomCertStorage ClientCertStorage { get { return FClientCertStorage; } set { FClientCertStorage = value; } }
		public bool ClientAuthentication { get { return FClientAuthentication; } set { FClientAuthentication = value; } }
		public TSBAuthenticationLevel AuthenticationLevel { get { return FAuthenticationLevel; } set { FAuthenticationLevel = value; } }
		public TElSessionPool SessionPool { get { return FSessionPool; } set { FSessionPool = value; } }
		/// <summary>Send the certificate's issuers found in CertStorage after it.</summary>
		public bool ForceCertificateChain { get { return FForceCertificateChain; } set { FForceCertificateChain = value; } }
		public TElServerSSLExtensions Extensions { get { return FExtensions; } }
		public TElClientSSLExtensions PeerExtensions { get { return FPeerExtensions; } }
		public int MinDHKeyLength { get { return FMinDHKeyLength; } set { FMinDHKeyLength = value; } }
		public TElCustomCertStorage ClientCertificates { get { return FClientCerts; } }
		public TSSLCipherSuite CipherSuite { get { return FTLS1SecureParams.CipherSuite; } }

		public event TSBCloseConnectionEvent OnCloseConnection { add { FOnCloseConnection += value; } remove { FOnCloseConnection -= value; } }
		public event TSBServerKeyNeededEvent OnKeyNeeded { add { FOnKeyNeeded += value; } remove { FOnKeyNeeded -= value; } }
		public event TSBServerSessionCreatedEvent OnSessionCreated { add { FOnSessionCreated += value; } remove { FOnSessionCreated -= value; } }
		public event TSBServerSessionReusedEvent OnSessionReused { add { FOnSessionReused += value; } remove { FOnSessionReused -= value; } }
		public event TSBCertificateURLsEvent OnCertificateURLs { add { FOnCertificateURLs += value; } remove { FOnCertificateURLs -= value; } }
		public event TSBRenegotiationStartEvent OnRenegotiationStart { add { FOnRenegotiationStart += value; } remove { FOnRenegotiationStart -= value; } }
		public event TSBServerSrpDbNeededEvent OnSrpDbNeeded { add { FOnSrpDbNeeded += value; } remove { FOnSrpDbNeeded -= value; } }

		#endregion
	}
}
