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
using static SBUtils.__Global;
using static SBSSLCommon.__Global;
using static SBSSLConstants.__Global;

namespace SBSSLClient
{
	/// <summary>
	/// Where the client's own signatures are made: by the certificate's key, or (CertificateIndex
	/// at least 0) through OnRemoteSign for the certificate at that index.
	/// </summary>
	public struct TSBRemoteSigningParams
	{
		public int CertificateIndex;
	}

	/// <summary>
	/// The TLS side of the client (RFC 2246, 4346, 5246): ClientHello, the key exchange, the key
	/// schedule, record protection, the handshake parser and the alerts; with the state, settings
	/// and events that the other pieces of the class use.
	/// </summary>
	public partial class TElSSLClient
	{
		public new class MetaClass : TElSSLClass.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();
			public static new MetaClass Instance { get { return fInstance; } }
			public override Type ActualType { get { return typeof(TElSSLClient); } }
			public override object @new() { return new TElSSLClient(); }
		}

		public override TElSSLClass.MetaClass GetMetaClass() { return MetaClass.fInstance; }

		protected internal TSBRemoteSigningParams FRemoteSigningParams;
		/// <summary>The handshake messages so far (Finished, CertificateVerify, extended master secret).</summary>
		protected internal MemoryStream FTLS1Handshake = new MemoryStream();
		protected internal bool FReadEncrypted;
		protected internal bool FWriteEncrypted;
		protected internal bool FExtendedMasterSecretUsed;
		protected internal byte[] FECDHPrivate;
		protected internal int FTLS1ECCurve;
		protected internal TElX509Certificate FServerCertificate;
		/// <summary>The server's public key, from its certificate or its negotiated certificate type, and its certificate-algorithm code.</summary>
		protected internal TElPublicKeyMaterial FServerKey;
		protected internal int FServerKeyAlgorithm;
		protected internal bool FCertTypeKeySent;
		protected internal TElSymmetricCrypto FWriteCrypto;
		protected internal TSSL3CipherSuite FTLS1WriteCipherSuite;

		// What IsCipherSuiteSupportedByCryptoProvider asks the crypto provider for: the hash (y, z),
		// the cipher and its mode (aa, ab, ac), the key exchange (ad, ae: 29704 ECDH) and the
		// signature algorithm (af, ag) of a suite; 0 asks for nothing.
		static readonly TSBDigestAlgorithm[] y = { TSBDigestAlgorithm.daNULL, TSBDigestAlgorithm.daMD5, TSBDigestAlgorithm.daSHA,
			TSBDigestAlgorithm.daSHA256, TSBDigestAlgorithm.daSHA384, TSBDigestAlgorithm.daSHA512 };
		static readonly int[] z = { 0, 0x7102, 0x7101, 0x7104, 0x7105, 0x7106 };
		static readonly TSBEncryptAlgorithm[] aa = { TSBEncryptAlgorithm.eaNULL, TSBEncryptAlgorithm.eaRC4, TSBEncryptAlgorithm.eaRC2,
			TSBEncryptAlgorithm.eaDES, TSBEncryptAlgorithm.ea3DES, TSBEncryptAlgorithm.eaIDEA, TSBEncryptAlgorithm.eaAES128,
			TSBEncryptAlgorithm.eaAES256, TSBEncryptAlgorithm.eaCamellia128, TSBEncryptAlgorithm.eaCamellia256, TSBEncryptAlgorithm.eaSeed,
			TSBEncryptAlgorithm.eaAES128GCM, TSBEncryptAlgorithm.eaAES256GCM, TSBEncryptAlgorithm.eaChaCha20Poly1305,
			TSBEncryptAlgorithm.eaNULL, TSBEncryptAlgorithm.eaNULL };
		static readonly int[] ab = { 0, 0x7001, 0x7004, 0x7002, 0x7003, 0x7014, 0x7005, 0x7007, 0x7019, 0x701B, 0x7020, 0x7005, 0x7007, 32767, 0, 0 };
		static readonly int[] ac = new int[16];
		static readonly TSBKeyExchangeAlgorithm[] ad = { TSBKeyExchangeAlgorithm.kaNULL, TSBKeyExchangeAlgorithm.kaRSA, TSBKeyExchangeAlgorithm.kaDH,
			TSBKeyExchangeAlgorithm.kaDHE, TSBKeyExchangeAlgorithm.kaDHanon, TSBKeyExchangeAlgorithm.kaPSK, TSBKeyExchangeAlgorithm.kaDHEPSK,
			TSBKeyExchangeAlgorithm.kaRSAPSK, TSBKeyExchangeAlgorithm.kaSRP, TSBKeyExchangeAlgorithm.kaECDH, TSBKeyExchangeAlgorithm.kaECDHE,
			TSBKeyExchangeAlgorithm.kaECDHAnon, TSBKeyExchangeAlgorithm.kaECDHEPSK, TSBKeyExchangeAlgorithm.kaECMQV, TSBKeyExchangeAlgorithm.kaECMQVAnon };
		static readonly int[] ae = { 0, 0x7401, 0x7407, 0x7407, 0x7407, 0, 0x7407, 0x7401, 0, 29704, 29704, 29704, 29704, 32767, 32767 };
		static readonly TSBSignatureAlgorithm[] af = { TSBSignatureAlgorithm.saAnonymous, TSBSignatureAlgorithm.saRSA, TSBSignatureAlgorithm.saDSA,
			TSBSignatureAlgorithm.saECDSA, TSBSignatureAlgorithm.saNull };
		static readonly int[] ag = { 0, 0x7401, 0x7402, 0x7405, 0 };

		public TElSSLClient() : base()
		{
			FOutBuffer = new byte[65536 + 2048];
			FTLS1ClientRandom = new byte[32];
			FTLS1ServerRandom = new byte[32];
			FSSL3ClientRandom = new byte[32];
			FSSL3ServerRandom = new byte[32];
			FExtensions = new TElClientSSLExtensions();
			FPeerExtensions = new TElServerSSLExtensions();
			FClientCertificates = new TElMemoryCertStorage();
			FChain = new TElX509CertificateChain();
			FConnectionInfo = new TElSSLConnectionInfo(this);
			FMaxFragmentLength = 16384;
			FRemoteSigningParams.CertificateIndex = -1;
			FDHParams = new TElDHKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			FSRPParams = new TElSRPKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
		}

		public TElSSLClient(Component AOwner) : this()
		{
		}

		#region Open, close, data

		public override void Open()
		{
			base.Open();
			FConnectionOpened = false;
			FIsShuttingDown = false;
			FNegotiationFailed = false;
			FSessionClosed = false;
			FRenegotiating = false;
			FSecureHandshake = false;
			FKeyAvailable = false;
			FCertificateRequestReceived = false;
			FReadEncrypted = false;
			FWriteEncrypted = false;
			FExtendedMasterSecretUsed = false;
			FServerCertificate = null;
			FServerKey = null;
			FChain = new TElX509CertificateChain();
			FPeerExtensions.Clear();
			ResetCryptos();
			FWriteCrypto = null;
			FSSL2State = TSSL2State.stAlone;
			FSSL3State = TSSL3State.st3Alone;
			if ((FVersions & 1) == 1)
				SSL2Negotiate();
			else
			{
				TLS1Init();
				TLS1GetCipherSuites();
				TLS1SendClientHello(false);
			}
		}

		public override void Close(bool Silent)
		{
			if (FActive && !Silent && !FClosing)
				SSLSendAlert(TSBAlertLevel.alWarning, TSBAlertDescription.adCloseNotify);
			DoCloseConnection(TSBCloseReason.crClose);
		}

		public override void SendData(byte[] Buffer, int Offset, int Count)
		{
			if (!FActive)
				throw new ESecureBlackboxError(SB_ERROR_SSL_NOT_CONNECTED, "The connection is not open");
			int Max = FUseDTLS ? GetMaxDataSize() : FMaxFragmentLength;
			while (Count > 0)
			{
				int n = Math.Min(Count, Max);
				if (FSSL2State == TSSL2State.stEncryptedDataTransfer && FVersion == 1)
					SSL2SendEncrypted(CloneArray(Buffer, Offset, n));
				else
					TLS1SendEncrypted(23, CloneArray(Buffer, Offset, n));
				Offset += n;
				Count -= n;
			}
		}

		public const int SB_ERROR_SSL_NOT_CONNECTED = 0x12000 + 40;

		/// <summary>
		/// Ends the connection once: the engine is closed and OnCloseConnection raised.
		/// </summary>
		protected internal void DoCloseConnection(TSBCloseReason CloseReason)
		{
			FClosing = true;
			if (FSessionClosed && FIsShuttingDown)
				return;
			FIsShuttingDown = true;
			FSessionClosed = true;
			FActive = false;
			if (FOnCloseConnection != null)
				FOnCloseConnection(this, CloseReason);
		}

		protected internal void DoOpenConnectionInternal()
		{
			FConnectionOpened = true;
			FConnectionInfo.Initialize((short)FVersion, FVersion == 1 ? FSSL2CurrentCipherSuite.Index : FTLS1CurrentCipherSuite.Index,
				null, FClientCertificates, FTLS1SessionID, FRenegotiating);
			FConnectionInfo.FEncryptionAlgorithm = FTLS1CurrentCipherSuite.EncryptAlgorithm;
			FConnectionInfo.FKeyExchangeAlgorithm = FTLS1CurrentCipherSuite.KeyExchangeAlgorithm;
			FConnectionInfo.FSignatureAlgorithm = FTLS1CurrentCipherSuite.SignatureAlgorithm;
			FConnectionInfo.FDigestAlgorithm = FTLS1CurrentCipherSuite.DigestAlgorithm;
			FConnectionInfo.FAEADCipher = FTLS1CurrentCipherSuite.AEADCipher;
			FConnectionInfo.FNamedECCurve = FTLS1ECCurve;
			FSecureHandshake = false;
			FRenegotiating = false;
			DoOpenConnection();
		}

		protected internal bool DoRenegotiationRequest()
		{
			bool Allow = false;
			if (FOnRenegotiationRequest != null)
				FOnRenegotiationRequest(this, ref Allow);
			return Allow;
		}

		protected internal void DoCertificateNeeded(ref byte[] CertificateBuffer, ref int CertificateSize, ref byte[] PrivateKeyBuffer,
			ref int PrivateKeySize, TClientCertificateType CertificateType)
		{
			if (FOnCertificateNeeded != null)
				FOnCertificateNeeded(this, ref CertificateBuffer, ref CertificateSize, ref PrivateKeyBuffer, ref PrivateKeySize, CertificateType);
			else
			{
				CertificateSize = 0;
				PrivateKeySize = 0;
			}
		}

		/// <summary>The client certificates of ClientCertStorage become the ones sent.</summary>
		protected internal void CopyClientCertificates()
		{
			FClientCertificates.Clear();
			for (int i = 0; i < FClientCertStorage.Count; i++)
				FClientCertificates.Add(FClientCertStorage[i], true);
		}

		/// <summary>Asks OnCertificateNeededEx for the chain, one certificate a call, until none.</summary>
		protected internal void RequestCertificateChain()
		{
			FClientCertificates.Clear();
			while (FOnCertificateNeededEx != null)
			{
				TElX509Certificate Cert = null;
				FOnCertificateNeededEx(this, ref Cert);
				if (Cert == null)
					break;
				FClientCertificates.Add(Cert, true);
			}
		}

		protected internal byte[] SignRemote(TElPublicKeyMaterial KeyMaterial, TElPublicKeyCrypto Crypto, byte[] Hash)
		{
			byte[] Result = EmptyArray();
			if (FOnRemoteSign != null)
				FOnRemoteSign(this, KeyMaterial, Crypto, Hash, ref Result);
			return Result;
		}

		protected internal void RaiseInternalException()
		{
			RaiseInternalException("Internal error");
		}

		#endregion

		#region Records

		protected internal override bool IsSSL2Record(byte[] Buf, int Pos)
		{
			return (FVersions & 1) == 1 && FSSL2State != TSSL2State.stAlone && FTLS1State == TSSL3State.st3Alone &&
				FSSLVersion.Major == 2 && (Buf[Pos] & 0x80) != 0;
		}

		protected internal override void ParseSSL2Record(byte[] Record)
		{
			int Hdr = (Record[0] & 0x80) != 0 ? 2 : 3;
			FSSL2PaddingLength = Hdr == 3 ? Record[2] : (byte)0;
			FVersion = 1;
			FSSLVersion.Minor = 0;
			SSL2ParseOnRecordLayer(CloneArray(Record, Hdr, Record.Length - Hdr), Record.Length - Hdr);
		}

		protected internal override void ParseRecord(int ContentType, TSSLVersion Version, byte[] Body, int Epoch, long SeqNum)
		{
			TLS1ParseOnRecordLayer(ContentType, Body, Epoch, SeqNum);
		}

		protected internal void TLS1ParseOnRecordLayer(int ContentType, byte[] Body, int Epoch, long SeqNum)
		{
			byte[] Data = Body;
			TSSL3ContentType CT = (ContentType >= 20 && ContentType <= 23) ? (TSSL3ContentType)(ContentType - 20) : TSSL3ContentType.ctUnknown;
			if (FReadEncrypted)
			{
				int Len = Length(Body);
				byte[] Out = new byte[Len + 64];
				FTLS1LastPacketEpoch = Epoch;
				TSSL3CipherSuite Suite = FSecureHandshake ? FTLS1PrevCipherSuite : FTLS1CurrentCipherSuite;
				bool Ok = TLS1DecryptRecord(CT, Body, ref Out, ref Len) && Len >= 0;
				if (Ok && !Suite.AEADCipher)
				{
					int Ofs = (FVersion >= 8 && Suite.IVSize > 0) ? Suite.IVSize : 0;
					Data = CloneArray(Out, Ofs, Math.Max(Len - Ofs, 0));
					Ok = Len - Ofs >= Suite.RealHashSize + (Suite.IVSize > 0 ? 1 : 0) && TLS1VerifyMAC(Data, CT, Epoch, SeqNum);
					if (Ok)
					{
						int Pad = Suite.IVSize > 0 ? Data[Data.Length - 1] + 1 : 0;
						Data = CloneArray(Data, 0, Data.Length - Suite.RealHashSize - Pad);
					}
				}
				else if (Ok)
					Data = CloneArray(Out, 0, Len);
				if (!Ok)
				{
					TLS1SendAlert(TSBAlertLevel.alFatal, TSBAlertDescription.adBadRecordMac);
					DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adBadRecordMac), true, false);
					DoCloseConnection(TSBCloseReason.crError);
					return;
				}
				FTLS1ServerSeqNum++;
			}
			switch (ContentType)
			{
				case 20:
					TLS1ParseChangeCipherSpec();
					break;
				case 21:
					TLS1ParseAlert(Data);
					break;
				case 22:
					foreach (byte[] Msg in SplitHandshakeMessages(Data))
					{
						if (FClosing)
							break;
						TLS1ParseOnHandshakeLayer(Msg);
					}
					break;
				case 23:
					if (FActive)
						DoData(Data);
					else
						TLS1Fail(TSBAlertDescription.adUnexpectedMessage);
					break;
			}
		}

		protected internal void TLS1Fail(TSBAlertDescription Desc)
		{
			FNegotiationFailed = !FActive;
			TLS1SendAlert(TSBAlertLevel.alFatal, Desc);
			DoError(ConvertAlertDescriptionToErrorCode(Desc), true, false);
			DoCloseConnection(TSBCloseReason.crError);
		}

		protected internal void TLS1ParseChangeCipherSpec()
		{
			if (!FKeyAvailable || FReadEncrypted && !FSecureHandshake)
			{
				TLS1Fail(TSBAlertDescription.adUnexpectedMessage);
				return;
			}
			FInputCrypto = TLS1CreateCipher(FTLS1CurrentCipherSuite.EncryptAlgorithm, FTLS1ServerWriteKey, FTLS1ServerWriteIV, false);
			FTLS1PrevCipherSuite = FTLS1CurrentCipherSuite;
			FTLS1PrevServerWriteMACSecret = CloneArray(FTLS1ServerWriteMACSecret);
			FReadEncrypted = true;
			FTLS1ServerSeqNum = 0;
			FTLS1State = TSSL3State.st3ServerChangeCipherSpecReceived;
		}

		protected internal void TLS1ParseAlert(byte[] Data)
		{
			if (Length(Data) < 2)
			{
				TLS1Fail(TSBAlertDescription.adDecodeError);
				return;
			}
			if (Data[1] == 0)
			{
				if (!FClosing)
					TLS1SendAlert(TSBAlertLevel.alWarning, TSBAlertDescription.adCloseNotify);
				DoCloseConnection(TSBCloseReason.crClose);
			}
			else if (Data[0] == 2)
			{
				FNegotiationFailed = !FActive;
				DoError(ConvertAlertDescriptionToErrorCode(ConvertSSLError(Data[1])), true, true);
				DoCloseConnection(TSBCloseReason.crError);
			}
			else
				DoError(ConvertAlertDescriptionToErrorCode(ConvertSSLError(Data[1])), false, true);
		}

		/// <summary>One whole handshake message (4-byte header and body).</summary>
		protected internal void TLS1ParseOnHandshakeLayer(byte[] Msg)
		{
			int Type = Msg[0];
			byte[] Body = CloneArray(Msg, 4, Msg.Length - 4);
			bool Hello = FTLS1State == TSSL3State.st3ClientHelloSent;
			if (Type != 0 && Type != 20)
				TLS1AddToHash(Msg);
			switch (Type)
			{
				case 0:
					if (FActive)
						TLS1ParseServerHelloRequest();
					break;
				case 2:
					if (!Hello) { TLS1Fail(TSBAlertDescription.adUnexpectedMessage); return; }
					TLS1ParseServerHello(Body);
					if (FTLS1State == TSSL3State.st3ServerHelloReceived)
					{
						DoCiphersNegotiated();
						DoExtensionsReceived();
					}
					break;
				case 11:
					TLS1ParseServerCertificate(Body);
					break;
				case 12:
					TLS1ParseServerKeyExchange(Body);
					break;
				case 13:
					TLS1ParseCertificateRequest(Body);
					break;
				case 14:
					if (FTLS1State == TSSL3State.st3ClientHelloSent || FTLS1State == TSSL3State.st3Alone) { TLS1Fail(TSBAlertDescription.adUnexpectedMessage); return; }
					TLS1ParseServerHelloDone();
					break;
				case 4:
					FSessionTicket = CloneArray(Body, Math.Min(6, Body.Length), Math.Max(Body.Length - 6, 0));
					break;
				case 22:
					if (FOnCertificateStatus != null && Body.Length > 4)
					{
						ArrayList L = new ArrayList();
						L.Add(CloneArray(Body, 4, Body.Length - 4));
						FOnCertificateStatus(this, (TSBCertificateStatusType)Body[0], L);
					}
					break;
				case 20:
					if (!FReadEncrypted) { TLS1Fail(TSBAlertDescription.adUnexpectedMessage); return; }
					TLS1ParseServerFinished(Body);
					break;
				default:
					TLS1Fail(TSBAlertDescription.adUnexpectedMessage);
					break;
			}
		}

		/// <summary>A TLS record, encrypted once ChangeCipherSpec has been sent.</summary>
		protected internal void TLS1SendEncrypted(int ContentType, byte[] Buffer)
		{
			byte[] Payload = Buffer ?? EmptyArray();
			if (FWriteEncrypted)
			{
				TSSL3CipherSuite Suite = FTLS1WriteCipherSuite;
				long Seq = FUseDTLS ? TLS1DTLSSeq(FTLS1ClientEpoch, FTLS1ClientSeqNum) : FTLS1ClientSeqNum;
				if (Suite.AEADCipher)
				{
					byte[] AAD = TLS1RecordHeader(Seq, ContentType, FSSLVersion, Payload.Length);
					Payload = TLS1EncryptAEAD(FWriteCrypto, FTLS1ClientWriteIV, Seq, AAD, Payload);
				}
				else
				{
					byte[] MAC = Suite.DigestAlgorithm == TSBDigestAlgorithm.daNULL ? EmptyArray() :
						TLS1RecordMAC(Suite.DigestAlgorithm, FTLS1PrevClientWriteMACSecret, Seq, ContentType, FSSLVersion, Payload, 0, Payload.Length);
					if (Suite.IVSize > 0)
						Payload = TLS1CipherUpdate(FWriteCrypto, TLS1PadCBC(Payload, MAC, Suite.IVSize, FVersion >= 8), true);
					else if (FWriteCrypto != null)
						Payload = TLS1CipherUpdate(FWriteCrypto, SBConcatArrays(Payload, MAC), true);
					else
						Payload = SBConcatArrays(Payload, MAC);
				}
			}
			TLS1SendOnRecordLayer(ContentType, Payload);
		}

		protected internal void TLS1SendOnRecordLayer(int ContentType, byte[] Payload)
		{
			byte[] Rec = new byte[5 + Payload.Length];
			Rec[0] = (byte)ContentType;
			Rec[1] = FSSLVersion.Major == 3 ? FSSLVersion.Major : (byte)3;
			Rec[2] = FSSLVersion.Major == 3 ? FSSLVersion.Minor : (byte)1;
			TLS1PutInt(Rec, 3, Payload.Length, 2);
			SBMove(Payload, 0, Rec, 5, Payload.Length);
			DoSend(Rec);
			if (FWriteEncrypted)
				FTLS1ClientSeqNum++;
		}

		/// <summary>A handshake message: added to the transcript and sent.</summary>
		protected internal void TLS1SendHandshake(int Type, byte[] Body)
		{
			byte[] Msg = new byte[4 + Length(Body)];
			Msg[0] = (byte)Type;
			TLS1PutInt(Msg, 1, Length(Body), 3);
			SBMove(Body, 0, Msg, 4, Length(Body));
			TLS1AddToHash(Msg);
			TLS1SendEncrypted(22, Msg);
		}

		protected internal void TLS1SendAlert(TSBAlertLevel AlertLevel, TSBAlertDescription AlertDescription)
		{
			if (FSessionClosed)
				return;
			byte Level = (byte)AlertLevel;
			if (AlertLevel == TSBAlertLevel.alDefault)
				Level = (byte)(AlertDescription == TSBAlertDescription.adCloseNotify || AlertDescription == TSBAlertDescription.adNoRenegotiation ||
					AlertDescription == TSBAlertDescription.adUserCanceled ? 1 : 2);
			TLS1SendEncrypted(21, new byte[] { Level, ConvertAlertDescriptionToSSLError(AlertDescription) });
		}

		protected internal void SSL3SendAlert(TSBAlertLevel AlertLevel, TSBAlertDescription AlertDescription)
		{
			TLS1SendAlert(AlertLevel, AlertDescription);
		}

		/// <summary>An SSL 2.0 ERROR message (only no-cipher, no-certificate, bad- and unsupported-certificate exist).</summary>
		protected internal void SSL2SendAlert(TSBAlertDescription AlertDescription)
		{
			int Code = AlertDescription == TSBAlertDescription.adNoCertificate ? 2 : AlertDescription == TSBAlertDescription.adBadCertificate ? 4 :
				AlertDescription == TSBAlertDescription.adUnsupportedCertificate ? 6 : 1;
			FOutBuffer[2] = 0;
			FOutBuffer[3] = 0;
			FOutBuffer[4] = (byte)Code;
			SSL2SendOnRecordLayer(3);
		}

		#endregion

		#region Hello and the suites

		/// <summary>A fresh TLS handshake: randoms, sequence numbers, transcript.</summary>
		protected internal void TLS1Init()
		{
			FTLS1ClientRandom = new byte[32];
			SBRandom.__Global.SBRndGenerate(FTLS1ClientRandom, 0, 32);
			FTLS1ServerRandom = new byte[32];
			FTLS1ClientSeqNum = 0;
			FTLS1ServerSeqNum = 0;
			FTLS1ClientEpoch = 0;
			FTLS1ServerEpoch = 0;
			FTLS1State = TSSL3State.st3Alone;
			FTLS1Handshake = new MemoryStream();
			FHandshakeFragment = EmptyArray();
		}

		protected internal void SSL3Init()
		{
			FSSL3ClientRandom = new byte[32];
			SBRandom.__Global.SBRndGenerate(FSSL3ClientRandom, 0, 32);
			FSSL3ServerRandom = new byte[32];
			FSSL3ClientSeqNum = 0;
			FSSL3ServerSeqNum = 0;
			FSSL3State = TSSL3State.st3Alone;
			FTLS1Handshake = new MemoryStream();
		}

		protected internal void TLS1AddToHash(byte[] Buffer)
		{
			FTLS1Handshake.Write(Buffer, 0, Length(Buffer));
		}

		protected internal void SSL3AddToHash(byte[] Buffer)
		{
			TLS1AddToHash(Buffer);
		}

		/// <summary>The highest TLS minor version enabled (1 TLS 1.0, 2 TLS 1.1, 3 TLS 1.2).</summary>
		protected internal int TLS1MaxMinor()
		{
			return (FVersions & 16) != 0 ? 3 : (FVersions & 8) != 0 ? 2 : 1;
		}

		TSSL3CipherSuite[] GetSortedSuites(int Count)
		{
			ArrayList Suites = new ArrayList();
			for (int i = 0; i < Count; i++)
				if (get_CipherSuites(TLS1Suites[i]) && IsCipherSuiteSupportedByCryptoProvider(TLS1SuitesEncryptions[i], TLS1SuitesDigests[i],
					TLS1SuitesExchanges[i], TLS1SuitesSignatures[i]) && (!FUseDTLS || TLS1SuitesEncryptions[i] != TSBEncryptAlgorithm.eaRC4))
					Suites.Add(new TElCipherSuiteSortHelper(TLS1Suites[i], i, this));
			Suites.Sort(new TCipherSuiteSortFuncClass());
			TSSL3CipherSuite[] Result = new TSSL3CipherSuite[Suites.Count];
			for (int i = 0; i < Suites.Count; i++)
				Result[i] = TLS1SuiteByIndex(((TElCipherSuiteSortHelper)Suites[i]).FPrivateIndex);
			return Result;
		}

		/// <summary>The enabled suites the crypto provider can run, by priority.</summary>
		protected internal void TLS1GetCipherSuites()
		{
			FTLS1CipherSuites = GetSortedSuites(TLS1MaxMinor() == 3 ? TLS1Suites.Length : SB_SUITE_FIRST_TLS12);
		}

		protected internal void SSL3GetCipherSuites()
		{
			FSSL3CipherSuites = GetSortedSuites(SB_SUITE_FIRST_TLS12);
		}

		protected internal TSSL3CipherSuite TLS1SuiteByIndex(int i)
		{
			TSSL3CipherSuite S = default(TSSL3CipherSuite);
			S.Index = (short)i;
			S.First = TLS1SuitesFirsts[i];
			S.Second = TLS1SuitesSeconds[i];
			S.Exportable = TLS1SuitesExportables[i];
			S.EncryptAlgorithm = TLS1SuitesEncryptions[i];
			S.DigestAlgorithm = TLS1SuitesDigests[i];
			S.KeyExchangeAlgorithm = TLS1SuitesExchanges[i];
			S.SignatureAlgorithm = TLS1SuitesSignatures[i];
			S.PRFHashAlgorithm = TLS1SuitesPRFs[i];
			S.HashSize = (byte)TLS1SuitesHashSizes[i];
			S.RealHashSize = (byte)TLS1SuitesHashSizes[i];
			S.KeySize = (byte)TLS1SuitesKeySizes[i];
			S.IVSize = (byte)TLS1SuitesIVSizes[i];
			S.BlockSize = (byte)TLS1SuitesIVSizes[i];
			S.AEADCipher = IsAEADCipher(S.EncryptAlgorithm);
			return S;
		}

		/// <summary>The suite the server chose; an unknown one becomes suite 0, which is never enabled.</summary>
		protected internal void TLS1GetCipherSuite(byte First, byte Second)
		{
			int i = TLS1SuiteByCode(First, Second);
			if (FTLS1State != TSSL3State.st3Alone)
				FTLS1PrevCipherSuite = FTLS1CurrentCipherSuite;
			FTLS1CurrentCipherSuite = TLS1SuiteByIndex(i < 0 ? 0 : i);
			bool Offered = false;
			foreach (TSSL3CipherSuite s in FTLS1CipherSuites ?? new TSSL3CipherSuite[0])
				if (s.Index == FTLS1CurrentCipherSuite.Index)
					Offered = true;
			if (!Offered)
				FTLS1CurrentCipherSuite.Index = 0;
		}

		static readonly byte[] SignatureAlgorithms = {
			4, 1, 5, 1, 6, 1, 4, 3, 5, 3, 6, 3, 2, 1, 2, 3, 4, 2, 2, 2 };

		/// <summary>
		/// ClientHello (RFC 5246 7.4.1.2): the highest version enabled, the client random, the
		/// session to resume (when ReuseSession and one is held), the suites by priority, the
		/// compression methods and the extensions.
		/// </summary>
		protected internal void TLS1SendClientHello(bool ReuseSession)
		{
			int Minor = TLS1MaxMinor();
			FClientMaxVersion.Major = 3;
			FClientMaxVersion.Minor = (byte)Minor;
			if (FSSLVersion.Major != 3)
			{
				FSSLVersion.Major = 3;
				FSSLVersion.Minor = 1;
			}
			if (FTLS1CipherSuites == null)
				TLS1GetCipherSuites();
			if (FActive)
			{
				FTLS1ClientRandom = new byte[32];
				SBRandom.__Global.SBRndGenerate(FTLS1ClientRandom, 0, 32);
				FTLS1Handshake = new MemoryStream();
			}
			MemoryStream S = new MemoryStream();
			S.WriteByte(3);
			S.WriteByte((byte)Minor);
			S.Write(FTLS1ClientRandom, 0, 32);
			byte[] Sid = ReuseSession ? (FTLS1SessionID ?? EmptyArray()) : EmptyArray();
			S.WriteByte((byte)Sid.Length);
			S.Write(Sid, 0, Sid.Length);
			bool EC = false;
			byte[] Suites = new byte[FTLS1CipherSuites.Length * 2 + (FExtensions.FallbackConnection ? 2 : 0)];
			for (int i = 0; i < FTLS1CipherSuites.Length; i++)
			{
				Suites[i * 2] = FTLS1CipherSuites[i].First;
				Suites[i * 2 + 1] = FTLS1CipherSuites[i].Second;
				TSBKeyExchangeAlgorithm K = FTLS1CipherSuites[i].KeyExchangeAlgorithm;
				EC |= K == TSBKeyExchangeAlgorithm.kaECDHE || K == TSBKeyExchangeAlgorithm.kaECDH || K == TSBKeyExchangeAlgorithm.kaECDHAnon;
			}
			if (FExtensions.FallbackConnection)
				Suites[Suites.Length - 2] = 0x56; // TLS_FALLBACK_SCSV, 0x5600 (RFC 7507)
			byte[] P = TLS1Prefixed(Suites, 2);
			S.Write(P, 0, P.Length);
			if (FCompressionEnabled)
				S.Write(new byte[] { 2, 1, 0 }, 0, 3);
			else
				S.Write(new byte[] { 1, 0 }, 0, 2);
			FExtensions.RenegotiationInfo.Info = FActive ? (FLastClientVerify ?? EmptyArray()) : EmptyArray();
			FExtensions.RenegotiationInfo.Enabled = FRenegotiationAttackPreventionMode != TSBRenegotiationAttackPreventionMode.rapmCompatible || FActive;
			DoExtensionsPrepared();
			byte[] Groups = null, Points = null, SigAlgs = null, EMS = null, Ticket = null;
			if (EC && !FExtensions.ECCurves.Enabled)
				Groups = TLS1ExtensionItem(10, new byte[] { 0, 8, 0, 29, 0, 23, 0, 24, 0, 25 });
			if (EC && !FExtensions.ECPoints.Enabled)
				Points = TLS1ExtensionItem(11, new byte[] { 1, 0 });
			if (Minor == 3)
				SigAlgs = TLS1ExtensionItem(13, TLS1Prefixed(SignatureAlgorithms, 2));
			if (FUseExtendedMasterSecret)
				EMS = TLS1ExtensionItem(23, EmptyArray());
			if (FExtensions.StatelessTLS)
				Ticket = TLS1ExtensionItem(35, FSessionTicket ?? EmptyArray());
			byte[] Ext = TLS1WriteExtensions(new TElCustomSSLExtension[] { FExtensions.RenegotiationInfo, FExtensions.ECCurves, FExtensions.ECPoints,
				FExtensions.ClientCertURLs, FExtensions.ServerCertificateType }, Groups, Points, SigAlgs, EMS, Ticket);
			S.Write(Ext, 0, Ext.Length);
			FClientHelloCache = S.ToArray();
			TLS1SendHandshake(1, FClientHelloCache);
			FTLS1State = TSSL3State.st3ClientHelloSent;
		}

		/// <summary>The extensions of ServerHello (RFC 5246 7.4.1.4) into PeerExtensions.</summary>
		protected internal void TLS1ParseExtensions(byte[] Buffer, int Index, int Size)
		{
			var L = TLS1ReadExtensions(Buffer, Index, Size, FPeerExtensions);
			if (L == null)
			{
				TLS1Fail(TSBAlertDescription.adDecodeError);
				return;
			}
			foreach (var e in L)
				if (e.Key == 23 && FUseExtendedMasterSecret)
					FExtendedMasterSecretUsed = true;
				else if (e.Key == 9)
				{
					// the one certificate type of RFC 6091, for the server's and the client's certificate
					FPeerExtensions.ServerCertificateType.ExtensionData = e.Value;
					FPeerExtensions.ServerCertificateType.Enabled = true;
					FPeerExtensions.ClientCertificateType.Assign(FPeerExtensions.ServerCertificateType);
					FUsedCertificateTypeExtension = TSBCertificateTypeExtension.cteCertType;
				}
		}

		/// <summary>The handler of the certificate type the server chose other than X.509; null for X.509.</summary>
		protected internal TElSSLCertificateTypeHandler TLS1CertTypeHandler()
		{
			TElServerCertificateTypeSSLExtension T = FPeerExtensions.ServerCertificateType;
			return T.Enabled && T.CertType != TElSSLCertificateType.ctX509 ? GetCertTypeHandler(T.CertType) : null;
		}

		#endregion

		#region Server messages

		/// <summary>The server's certificate chain (RFC 5246 7.4.2), checked through OnCertificateValidate.</summary>
		protected internal void TLS1ParseServerCertificate(byte[] Body)
		{
			if (FPeerExtensions.ServerCertificateType.Enabled && FPeerExtensions.ServerCertificateType.CertType != TElSSLCertificateType.ctX509)
			{
				if (!TLS1ReadCertTypeCertificate(TLS1CertTypeHandler(), Body, out FServerKey, out FServerKeyAlgorithm) || FServerKey == null)
					TLS1Fail(TSBAlertDescription.adBadCertificate);
				else
					FTLS1State = TSSL3State.st3CertificateReceived;
				return;
			}
			if (Length(Body) < 3)
			{
				TLS1Fail(TSBAlertDescription.adDecodeError);
				return;
			}
			int Total = (Body[0] << 16) | (Body[1] << 8) | Body[2];
			int Pos = 3;
			FChain = new TElX509CertificateChain();
			while (Pos + 3 <= Math.Min(Body.Length, 3 + Total))
			{
				int L = (Body[Pos] << 16) | (Body[Pos + 1] << 8) | Body[Pos + 2];
				if (Pos + 3 + L > Body.Length)
					break;
				TElX509Certificate C = new TElX509Certificate((System.ComponentModel.Component)null);
				C.LoadFromBuffer(CloneArray(Body, Pos + 3, L));
				FChain.Add(C);
				Pos += 3 + L;
			}
			if (FChain.Count == 0)
			{
				TLS1Fail(TSBAlertDescription.adBadCertificate);
				return;
			}
			FServerCertificate = FChain[0];
			FServerKey = FServerCertificate.KeyMaterial;
			FServerKeyAlgorithm = FServerCertificate.PublicKeyAlgorithm;
			if (!DoCertificateValidate(FServerCertificate))
			{
				TLS1Fail(TSBAlertDescription.adBadCertificate);
				return;
			}
			FTLS1State = TSSL3State.st3CertificateReceived;
		}

		protected internal void TLS1ParseCertificateRequest(byte[] Body)
		{
			FCertificateRequestReceived = true;
			if (FClientCertStorage != null && FClientCertStorage.Count > 0)
				CopyClientCertificates();
			else if (FOnCertificateNeededEx != null)
				RequestCertificateChain();
		}

		/// <summary>An RSA key for the exchange (export suites): modulus and exponent, signed.</summary>
		protected internal void SSLParseRSAKeyExchange(byte[] Buffer)
		{
			int Len = 0, Pos = 0;
			try
			{
				byte[] M = ReadLengthPrefixedArray(Buffer, Pos, Buffer.Length - Pos, 2, ref Len); Pos += Len;
				byte[] E = ReadLengthPrefixedArray(Buffer, Pos, Buffer.Length - Pos, 2, ref Len); Pos += Len;
				if (!SSL3ValidateKeyExchangeSignature(Buffer, 0, Pos, Buffer, Pos, Buffer.Length - Pos))
				{
					TLS1Fail(TSBAlertDescription.adDecryptError);
					return;
				}
				FRSAParams = new TElRSAKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
				FRSAParams.LoadPublic(M, 0, M.Length, E, 0, E.Length);
			}
			catch (ESecureBlackboxError)
			{
				TLS1Fail(TSBAlertDescription.adDecodeError);
			}
		}

		/// <summary>Ephemeral or anonymous DH parameters: p, g, Ys, and (but for anonymous suites) a signature.</summary>
		protected internal void SSLParseDHEKeyExchange(byte[] Buffer)
		{
			int Len = 0, Pos = 0;
			try
			{
				byte[] P = ReadLengthPrefixedArray(Buffer, Pos, Buffer.Length - Pos, 2, ref Len); Pos += Len;
				byte[] G = ReadLengthPrefixedArray(Buffer, Pos, Buffer.Length - Pos, 2, ref Len); Pos += Len;
				byte[] Y = ReadLengthPrefixedArray(Buffer, Pos, Buffer.Length - Pos, 2, ref Len); Pos += Len;
				if (P.Length < 64)
				{
					TLS1Fail(TSBAlertDescription.adInsufficientSecurity);
					return;
				}
				if (FTLS1CurrentCipherSuite.SignatureAlgorithm != TSBSignatureAlgorithm.saAnonymous &&
					!SSL3ValidateKeyExchangeSignature(Buffer, 0, Pos, Buffer, Pos, Buffer.Length - Pos))
				{
					TLS1Fail(TSBAlertDescription.adDecryptError);
					return;
				}
				FDHParams.LoadPublic(P, 0, P.Length, G, 0, G.Length, Y, 0, Y.Length);
				FTLS1State = TSSL3State.st3ServerKeyExchangeReceived;
			}
			catch (ESecureBlackboxError)
			{
				TLS1Fail(TSBAlertDescription.adDecodeError);
			}
		}

		protected internal void SSLParsePSKKeyExchange(byte[] Buffer)
		{
			int Len = 0;
			try
			{
				FPSKIdentityHint = ReadLengthPrefixedArray(Buffer, 0, Length(Buffer), 2, ref Len);
				FTLS1State = TSSL3State.st3ServerKeyExchangeReceived;
			}
			catch (ESecureBlackboxError)
			{
				TLS1Fail(TSBAlertDescription.adDecodeError);
			}
		}

		protected internal void SSLParseDHEPSKKeyExchange(byte[] Buffer)
		{
			int Len = 0;
			try
			{
				FPSKIdentityHint = ReadLengthPrefixedArray(Buffer, 0, Length(Buffer), 2, ref Len);
				byte[] Rest = CloneArray(Buffer, Len, Buffer.Length - Len);
				int Pos = 0, L = 0;
				byte[] P = ReadLengthPrefixedArray(Rest, Pos, Rest.Length - Pos, 2, ref L); Pos += L;
				byte[] G = ReadLengthPrefixedArray(Rest, Pos, Rest.Length - Pos, 2, ref L); Pos += L;
				byte[] Y = ReadLengthPrefixedArray(Rest, Pos, Rest.Length - Pos, 2, ref L);
				FDHParams.LoadPublic(P, 0, P.Length, G, 0, G.Length, Y, 0, Y.Length);
				FTLS1State = TSSL3State.st3ServerKeyExchangeReceived;
			}
			catch (ESecureBlackboxError)
			{
				TLS1Fail(TSBAlertDescription.adDecodeError);
			}
		}

		protected internal void SSLParseECDHEPSKKeyExchange(byte[] Buffer)
		{
			int Len = 0;
			try
			{
				FPSKIdentityHint = ReadLengthPrefixedArray(Buffer, 0, Length(Buffer), 2, ref Len);
				SSLParseECKeyExchange(TSBKeyExchangeAlgorithm.kaECDHEPSK, CloneArray(Buffer, Len, Buffer.Length - Len), false);
			}
			catch (ESecureBlackboxError)
			{
				TLS1Fail(TSBAlertDescription.adDecodeError);
			}
		}

		/// <summary>
		/// ServerECDHParams (RFC 8422 5.4): a named curve (type 3) and the server's point, then the
		/// signature when Signed and the suite is not anonymous.
		/// </summary>
		protected internal void SSLParseECKeyExchange(TSBKeyExchangeAlgorithm KeyExchange, byte[] Buffer, bool Signed)
		{
			if (Length(Buffer) < 4 || Buffer[0] != 3)
			{
				TLS1Fail(TSBAlertDescription.adIllegalParameter);
				return;
			}
			int Curve = (Buffer[1] << 8) | Buffer[2];
			int L = Buffer[3];
			if (4 + L > Buffer.Length || !TLS1IsCurveSupported(Curve))
			{
				TLS1Fail(TSBAlertDescription.adIllegalParameter);
				return;
			}
			if (Signed && KeyExchange != TSBKeyExchangeAlgorithm.kaECDHAnon &&
				!SSL3ValidateKeyExchangeSignature(Buffer, 0, 4 + L, Buffer, 4 + L, Buffer.Length - 4 - L))
			{
				TLS1Fail(TSBAlertDescription.adDecryptError);
				return;
			}
			FTLS1ECCurve = Curve;
			FECCurve = GetCurveByTlsCurve(Curve);
			FECKey = CloneArray(Buffer, 4, L);
			FTLS1State = TSSL3State.st3ServerKeyExchangeReceived;
		}

		/// <summary>
		/// Checks the server's signature over client random, server random and the parameters
		/// (RFC 5246 7.4.3): in TLS 1.2 with the hash and signature it names, before it with
		/// MD5 and SHA-1 (RSA) or SHA-1 (DSA, ECDSA), by the key of the server certificate.
		/// </summary>
		protected internal bool SSL3ValidateKeyExchangeSignature(byte[] Params, int ParamsIndex, int ParamsSize, byte[] Sig, int SigIndex, int SigSize)
		{
			if (FServerKey == null)
				return false;
			int HashAlg = -1, SigAlg = -1;
			if (FVersion >= 16)
			{
				if (SigSize < 2)
					return false;
				HashAlg = Sig[SigIndex];
				SigAlg = Sig[SigIndex + 1];
				SigIndex += 2;
				SigSize -= 2;
			}
			int Len = 0;
			byte[] Signature;
			try
			{
				Signature = ReadLengthPrefixedArray(Sig, SigIndex, SigSize, 2, ref Len);
			}
			catch (ESecureBlackboxError)
			{
				return false;
			}
			byte[] Data = SBConcatArrays(FTLS1ClientRandom, FTLS1ServerRandom, CloneArray(Params, ParamsIndex, ParamsSize));
			return TLS1VerifySignature(FServerKey, FServerKeyAlgorithm, HashAlg, SigAlg, Data, Signature);
		}

		#endregion

		#region Client messages and keys

		/// <summary>
		/// ClientKeyExchange (RFC 5246 7.4.7): the premaster secret encrypted to the server's RSA
		/// key, or the client's DH or ECDH public value; then the master secret and key block.
		/// </summary>
		protected internal void TLS1SendClientKeyExchange()
		{
			byte[] Body;
			byte[] Pre;
			try
			{
				switch (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm)
				{
					case TSBKeyExchangeAlgorithm.kaRSA:
						Pre = new byte[48];
						SBRandom.__Global.SBRndGenerate(Pre, 0, 48);
						Pre[0] = FClientMaxVersion.Major;
						Pre[1] = FClientMaxVersion.Minor;
						TElPublicKeyMaterial Key = FRSAParams != null && FTLS1CurrentCipherSuite.Exportable ? (TElPublicKeyMaterial)FRSAParams : FServerKey;
						byte[] Enc = TLS1RSAEncrypt(Key, Pre);
						Body = FVersion >= 4 ? TLS1Prefixed(Enc, 2) : Enc;
						break;
					case TSBKeyExchangeAlgorithm.kaDH:
					case TSBKeyExchangeAlgorithm.kaDHE:
					case TSBKeyExchangeAlgorithm.kaDHanon:
						byte[] X, Y;
						TLS1DHGenerate(FDHParams.P, FDHParams.G, out X, out Y);
						Pre = TLS1DHAgree(FDHParams.P, FDHParams.PeerY, X);
						Body = TLS1Prefixed(Y, 2);
						break;
					case TSBKeyExchangeAlgorithm.kaECDH:
					case TSBKeyExchangeAlgorithm.kaECDHE:
					case TSBKeyExchangeAlgorithm.kaECDHAnon:
						byte[] Q;
						TLS1ECGenerate(FTLS1ECCurve, out FECDHPrivate, out Q);
						Pre = TLS1ECAgree(FTLS1ECCurve, FECDHPrivate, FECKey);
						Body = TLS1Prefixed(Q, 1);
						break;
					default:
						TLS1Fail(TSBAlertDescription.adHandshakeFailure);
						return;
				}
			}
			catch (Exception E)
			{
				if (DefaultExceptionHandler(E))
					throw;
				TLS1Fail(TSBAlertDescription.adIllegalParameter);
				return;
			}
			FTLS1PreMasterSecret = Pre;
			TLS1SendHandshake(16, Body);
			TLS1CalculateMasterSecret();
			TLS1CalculateKeys();
			FTLS1State = TSSL3State.st3ClientKeyExchangeSent;
		}

		protected internal void TLS1CalculateMasterSecret()
		{
			if (FExtendedMasterSecretUsed)
				FTLS1MasterSecret = TLS1PRF(FVersion, FTLS1CurrentCipherSuite.PRFHashAlgorithm, FTLS1PreMasterSecret, "extended master secret",
					TLS1TranscriptHash(FVersion, FTLS1CurrentCipherSuite.PRFHashAlgorithm, FTLS1Handshake.ToArray()), 48);
			else
				FTLS1MasterSecret = TLS1PRF(FVersion, FTLS1CurrentCipherSuite.PRFHashAlgorithm, FTLS1PreMasterSecret, "master secret",
					SBConcatArrays(FTLS1ClientRandom, FTLS1ServerRandom), 48);
			ReleaseArray(ref FTLS1PreMasterSecret);
		}

		/// <summary>The key block (RFC 5246 6.3): MAC keys, cipher keys and IVs of both directions.</summary>
		protected internal void TLS1CalculateKeys()
		{
			TSSL3CipherSuite S = FTLS1CurrentCipherSuite;
			int M = S.RealHashSize, K = S.KeySize, I = S.IVSize;
			byte[] B = TLS1PRF(FVersion, S.PRFHashAlgorithm, FTLS1MasterSecret, "key expansion", SBConcatArrays(FTLS1ServerRandom, FTLS1ClientRandom), 2 * (M + K + I));
			FTLS1ClientWriteMACSecret = CloneArray(B, 0, M);
			FTLS1ServerWriteMACSecret = CloneArray(B, M, M);
			FTLS1ClientWriteKey = CloneArray(B, 2 * M, K);
			FTLS1ServerWriteKey = CloneArray(B, 2 * M + K, K);
			FTLS1ClientWriteIV = CloneArray(B, 2 * (M + K), I);
			FTLS1ServerWriteIV = CloneArray(B, 2 * (M + K) + I, I);
			FKeyAvailable = true;
		}

		/// <summary>ChangeCipherSpec, then the new keys protect what the client sends.</summary>
		protected internal void TLS1SendChangeCipherSpec()
		{
			if (FSessionClosed || !FKeyAvailable)
				return;
			TLS1SendEncrypted(20, new byte[] { 1 });
			FWriteCrypto = TLS1CreateCipher(FTLS1CurrentCipherSuite.EncryptAlgorithm, FTLS1ClientWriteKey, FTLS1ClientWriteIV, true);
			FOutputCrypto = FWriteCrypto;
			FTLS1WriteCipherSuite = FTLS1CurrentCipherSuite;
			FTLS1PrevClientWriteMACSecret = CloneArray(FTLS1ClientWriteMACSecret);
			FWriteEncrypted = true;
			FTLS1ClientSeqNum = 0;
			FTLS1State = TSSL3State.st3ClientChangeCipherSpecSent;
		}

		protected internal void TLS1SendClientFinished()
		{
			if (FSessionClosed || !FKeyAvailable)
				return;
			byte[] V = TLS1CalculateFinishedDigest(TSBRole.sClient);
			FLastClientVerify = CloneArray(V);
			TLS1SendHandshake(20, V);
			FTLS1State = TSSL3State.st3FinishedSent;
		}

		/// <summary>Finished verify data (RFC 5246 7.4.9) of the client or the server.</summary>
		protected internal byte[] TLS1CalculateFinishedDigest(TSBRole Role)
		{
			return TLS1PRF(FVersion, FTLS1CurrentCipherSuite.PRFHashAlgorithm, FTLS1MasterSecret,
				Role == TSBRole.sClient ? "client finished" : "server finished",
				TLS1TranscriptHash(FVersion, FTLS1CurrentCipherSuite.PRFHashAlgorithm, FTLS1Handshake.ToArray()), 12);
		}

		protected internal void TLS1SendClientCertificate()
		{
			TElSSLCertificateTypeHandler H = TLS1CertTypeHandler();
			if (H != null)
			{
				byte[] B = TLS1CertTypeCertificate(H, FTLS1CurrentCipherSuite.Index, FTLS1CurrentCipherSuite.KeyExchangeAlgorithm, FTLS1CurrentCipherSuite.SignatureAlgorithm);
				FCertTypeKeySent = B.Length > 4;
				TLS1SendHandshake(11, B);
				FTLS1State = TSSL3State.st3CertificateSent;
				return;
			}
			MemoryStream S = new MemoryStream();
			for (int i = 0; i < FClientCertificates.Count; i++)
			{
				byte[] C = TLS1Prefixed(FClientCertificates[i].CertificateBinary, 3);
				S.Write(C, 0, C.Length);
			}
			TLS1SendHandshake(11, TLS1Prefixed(S.ToArray(), 3));
			FTLS1State = TSSL3State.st3CertificateSent;
		}

		/// <summary>CertificateURL (RFC 6066 5): the URLs of ClientCertURLs, without hashes.</summary>
		protected internal void TLS1SendClientCertificateURLs()
		{
			MemoryStream S = new MemoryStream();
			for (int i = 0; i < FExtensions.ClientCertURLs.URLs.Count; i++)
			{
				byte[] U = TLS1Prefixed(System.Text.Encoding.ASCII.GetBytes(FExtensions.ClientCertURLs.URLs[i]), 2);
				S.Write(U, 0, U.Length);
				S.WriteByte(0);
			}
			byte[] L = TLS1Prefixed(S.ToArray(), 2);
			TLS1SendHandshake(21, SBConcatArrays((byte)0, L));
			FTLS1State = TSSL3State.st3CertificateSent;
		}

		/// <summary>CertificateVerify (RFC 5246 7.4.8): the transcript signed by the client's key.</summary>
		protected internal void TLS1SendCertificateVerify()
		{
			TElSSLCertificateTypeHandler H = TLS1CertTypeHandler();
			TElX509Certificate Cert = FClientCertificates.Count > 0 ? FClientCertificates[0] : null;
			if (H != null ? !FCertTypeKeySent : Cert == null || !Cert.PrivateKeyExists && FOnRemoteSign == null)
				return;
			TElPublicKeyMaterial Key = H != null ? (TElPublicKeyMaterial)H.GetKeyMaterial() : Cert.KeyMaterial;
			int KeyAlg = H != null ? H.GetPublicKeyAlgorithm() : Cert.PublicKeyAlgorithm;
			byte[] Data = FTLS1Handshake.ToArray();
			int SigAlg = KeyAlg == 21 ? 3 : KeyAlg == 0 ? 1 : 2;
			byte[] Sig = TLS1Sign(Key, KeyAlg, FVersion >= 16 ? 4 : -1, Data);
			byte[] Body = TLS1Prefixed(Sig, 2);
			if (FVersion >= 16)
				Body = SBConcatArrays((byte)4, (byte)SigAlg, Body);
			TLS1SendHandshake(15, Body);
			FTLS1State = TSSL3State.st3CertificateVerifySent;
		}

		/// <summary>
		/// The read side's record MAC (RFC 5246 6.2.3.1): for role sServer the MAC of a record the
		/// server sent, under the server write MAC key in force.
		/// </summary>
		protected internal void TLS1CalculateMACData(byte[] Buffer, TSSL3ContentType ContentType, TSBRole Role, ref byte[] MAC, ref int MACSize, int DTLSEpoch, long DTLSSeqNum)
		{
			TSSL3CipherSuite S = Role == TSBRole.sServer ? (FSecureHandshake ? FTLS1PrevCipherSuite : FTLS1CurrentCipherSuite) : FTLS1WriteCipherSuite;
			long Seq = Role == TSBRole.sServer ? (FUseDTLS ? TLS1DTLSSeq(DTLSEpoch, DTLSSeqNum) : FTLS1ServerSeqNum) : FTLS1ClientSeqNum;
			byte[] R = TLS1RecordMAC(S.DigestAlgorithm, Role == TSBRole.sServer ? FTLS1PrevServerWriteMACSecret : FTLS1PrevClientWriteMACSecret,
				Seq, 20 + (int)ContentType, FSSLVersion, Buffer, 0, Length(Buffer));
			MAC = R;
			MACSize = R.Length;
		}

		/// <summary>The AEAD additional data (RFC 5246 6.2.3.3) of a record of Role.</summary>
		protected internal byte[] TLS1GenerateAEADAdditionalData(TSBRole Role, TSSL3ContentType ContentType, int Len, int Epoch)
		{
			long Seq = Role == TSBRole.sServer ? FTLS1ServerSeqNum : FTLS1ClientSeqNum;
			if (FUseDTLS)
				Seq = TLS1DTLSSeq(Epoch, Seq);
			return TLS1RecordHeader(Seq, 20 + (int)ContentType, FSSLVersion, Len);
		}

		/// <summary>The GCM nonce of a received record: the server's fixed IV and the explicit part.</summary>
		protected internal byte[] TLS1BuildRemoteAEADNonce(byte[] Buffer, int Index, int Size)
		{
			return SBConcatArrays(FTLS1ServerWriteIV, CloneArray(Buffer, Index, Size));
		}

		/// <summary>The ChaCha20-Poly1305 nonce (RFC 7905 2): the write IV xor the padded sequence number.</summary>
		protected internal byte[] TLS1BuildChaChaNonce(TSBRole Role, int Epoch)
		{
			byte[] IV = CloneArray(Role == TSBRole.sServer ? FTLS1ServerWriteIV : FTLS1ClientWriteIV);
			long Seq = Role == TSBRole.sServer ? FTLS1ServerSeqNum : FTLS1ClientSeqNum;
			if (FUseDTLS)
				Seq = TLS1DTLSSeq(Epoch, Seq);
			for (int i = 0; i < 8 && i < IV.Length; i++)
				IV[IV.Length - 1 - i] ^= (byte)(Seq >> (8 * i));
			return IV;
		}

		#endregion

		#region SSL 2.0 messages

		/// <summary>
		/// SERVER-HELLO (SSL 2.0): session-id hit, the server certificate, its cipher specs and the
		/// connection id; then CLIENT-MASTER-KEY.
		/// </summary>
		protected internal void SSL2ParseServerHello(byte[] Buffer)
		{
			int n = Length(Buffer);
			if (n < 11)
			{
				SSL2Error(TSBAlertDescription.adDecodeError, false);
				DoCloseConnection(TSBCloseReason.crError);
				return;
			}
			int CertLen = (Buffer[5] << 8) | Buffer[6], SpecLen = (Buffer[7] << 8) | Buffer[8], IdLen = (Buffer[9] << 8) | Buffer[10];
			if (11 + CertLen + SpecLen + IdLen > n || SpecLen % 3 != 0)
			{
				SSL2Error(TSBAlertDescription.adDecodeError, false);
				DoCloseConnection(TSBCloseReason.crError);
				return;
			}
			FSSL2ServerCertificate = CloneArray(Buffer, 11, CertLen);
			FSSL2ServerCipherSuites = new TSSL2CipherSuite[SpecLen / 3];
			for (int i = 0; i < SpecLen / 3; i++)
			{
				FSSL2ServerCipherSuites[i].First = Buffer[11 + CertLen + i * 3];
				FSSL2ServerCipherSuites[i].Second = Buffer[12 + CertLen + i * 3];
				FSSL2ServerCipherSuites[i].Third = Buffer[13 + CertLen + i * 3];
			}
			FSSL2ConnectionID = CloneArray(Buffer, 11 + CertLen + SpecLen, IdLen);
			FServerCertificate = new TElX509Certificate((System.ComponentModel.Component)null);
			FServerCertificate.LoadFromBuffer(FSSL2ServerCertificate);
			if (!DoCertificateValidate(FServerCertificate))
			{
				SSL2SendAlert(TSBAlertDescription.adBadCertificate);
				SSL2Error(TSBAlertDescription.adBadCertificate, false);
				DoCloseConnection(TSBCloseReason.crError);
				return;
			}
			FSSL2State = TSSL2State.stServerHelloReceived;
			SSL2ChooseCipherSuite();
			if (!FSessionClosed)
				SSL2SendClientMasterKey();
		}

		/// <summary>An SSL 2.0 ERROR message from the server.</summary>
		protected internal void SSL2ParseError(byte[] Buffer)
		{
			int Code = Length(Buffer) >= 3 ? (Buffer[1] << 8) | Buffer[2] : 0;
			TSBAlertDescription D = Code == 2 ? TSBAlertDescription.adNoCertificate : Code == 4 ? TSBAlertDescription.adBadCertificate :
				Code == 6 ? TSBAlertDescription.adUnsupportedCertificate : TSBAlertDescription.adHandshakeFailure;
			SSL2Error(D, true);
			FSSL2State = TSSL2State.stClosed;
			DoCloseConnection(TSBCloseReason.crError);
		}

		#endregion

		#region Settings and events

		public TElCustomCertStorage CertStorage { get { return FCertStorage; } set { FCertStorage = value; } }
		public TElCustomCertStorage ClientCertStorage { get { return FClientCertStorage; } set { FClientCertStorage = value; } }
		public TElClientSSLExtensions Extensions { get { return FExtensions; } }
		public TElServerSSLExtensions PeerExtensions { get { return FPeerExtensions; } }
		public TElX509CertificateChain ServerCertificateChain { get { return FChain; } }
		public string SRPUserName { get { return FSRPUsername; } set { FSRPUsername = value; } }
		public string SRPPassword { get { return FSRPPassword; } set { FSRPPassword = value; } }
		/// <summary>Offer the extended master secret (RFC 7627).</summary>
		public bool UseExtendedMasterSecret { get { return FUseExtendedMasterSecret; } set { FUseExtendedMasterSecret = value; } }

		public event TSBCloseConnectionEvent OnCloseConnection { add { FOnCloseConnection += value; } remove { FOnCloseConnection -= value; } }
		public event TSBChooseCertificateEvent OnCertificateChoose { add { FOnCertificateChoose += value; } remove { FOnCertificateChoose -= value; } }
		public event TSBCertificateNeededEvent OnCertificateNeeded { add { FOnCertificateNeeded += value; } remove { FOnCertificateNeeded -= value; } }
		public event TSBCertificateNeededExEvent OnCertificateNeededEx { add { FOnCertificateNeededEx += value; } remove { FOnCertificateNeededEx -= value; } }
		public event TSBClientKeyNeededEvent OnKeyNeeded { add { FOnKeyNeeded += value; } remove { FOnKeyNeeded -= value; } }
		public event TSBCertificateStatusEvent OnCertificateStatus { add { FOnCertificateStatus += value; } remove { FOnCertificateStatus -= value; } }
		public event TSBRenegotiationRequestEvent OnRenegotiationRequest { add { FOnRenegotiationRequest += value; } remove { FOnRenegotiationRequest -= value; } }

		#endregion
	}
}
