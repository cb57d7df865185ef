using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SBUtils;
using SBX509;
using SBSSLConstants;

namespace SBSSLCommon
{
	/// <summary>
	/// The base of the SSL/TLS client and server: the settings (versions, cipher suites and
	/// their priorities, options), the events by which the engine talks to its transport and to
	/// the application, and the record reader. The transport is the caller's: OnSend hands out
	/// bytes to send, DataAvailable pulls received bytes through OnReceive and feeds whole
	/// records to the side's ParseRecord; SendData sends application data.
	/// Versions are the flags 1 SSL 2.0, 2 SSL 3.0, 4 TLS 1.0, 8 TLS 1.1, 16 TLS 1.2 (DTLS 1.0
	/// and 1.2 run under the TLS 1.1 and 1.2 flags); Version is the one negotiated.
	/// </summary>
	public partial class TElSSLClass : TSBControlBase
	{
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();
			public static MetaClass Instance { get { return fInstance; } }
			public virtual Type ActualType { get { return typeof(TElSSLClass); } }
			public virtual object @new() { return new TElSSLClass(); }
		}

		public virtual MetaClass GetMetaClass() { return MetaClass.fInstance; }

		protected internal TSBReceiveEvent FOnReceive;
		protected internal TSBSendEvent FOnSend;
		protected internal TSBDataEvent FOnData;
		protected internal TSBErrorEvent FOnError;
		protected internal TSBOpenConnectionEvent FOnOpenConnection;
		protected internal TNotifyEvent FOnCiphersNegotiated;
		protected internal TSBExtensionsReceivedEvent FOnExtensionsReceived;
		protected internal TSBExtensionsPreparedEvent FOnExtensionsPrepared;
		protected internal TSBCertificateValidateEvent FOnCertificateValidate;
		protected internal TSBSSLRemoteSignEvent FOnRemoteSign;

		protected internal bool FUseDTLS;
		protected internal short FVersions = 28;
		protected internal int FVersion;
		protected internal TSSLVersion FSSLVersion;
		protected internal TSSLVersion FClientMaxVersion;
		protected internal bool[] FCipherSuites;
		protected internal int[] FCipherSuitePriorities;
		protected internal int FOptions;
		protected internal bool FActive;
		protected internal TSBCompressionAlgorithm FCompressionAlgorithm;
		protected internal bool FCompressionEnabled;
		protected internal TSBRenegotiationAttackPreventionMode FRenegotiationAttackPreventionMode = TSBRenegotiationAttackPreventionMode.rapmAuto;
		protected internal TElSSLConnectionInfo FConnectionInfo;
		protected internal ArrayList FCertTypeHandlers = new ArrayList();
		protected internal TElSSLRetransmissionTimer FDTLSRetransmissionTimer;

		protected internal int FDatagramSize = 1200;
		protected internal bool FSplitLongData = true;
		protected internal bool FUseRetransmissionTimer = true;
		protected internal int FTimerValue = 1000;
		protected internal bool FAutoAdjustTimerValue = true;
		protected internal bool FDTLSUseVerificationRequests = true;
		protected internal int FDTLSHandshakeMessageSeq;

		/// <summary>Received bytes not yet taken as whole records.</summary>
		protected internal byte[] FRecvBuffer = new byte[0];
		protected internal int FRecvCount;
		/// <summary>Handshake bytes of a record not yet forming whole messages.</summary>
		protected internal byte[] FHandshakeFragment = new byte[0];
		protected internal bool FClosing;

		public TElSSLClass() : base()
		{
			FCipherSuites = new bool[SBSSLConstants.__Global.SB_SUITE_LAST + 1];
			FCipherSuitePriorities = new int[SBSSLConstants.__Global.SB_SUITE_LAST + 1];
			// every suite with a certificate-based key exchange, a cipher and a MAC (no NULL,
			// anonymous or RC4 suites)
			for (int i = 0; i < SBSSLConstants.__Global.TLS1Suites.Length; i++)
				FCipherSuites[i] = SBSSLConstants.__Global.TLS1SuitesSignatures[i] != TSBSignatureAlgorithm.saAnonymous &&
					SBSSLConstants.__Global.TLS1SuitesEncryptions[i] != TSBEncryptAlgorithm.eaNULL &&
					SBSSLConstants.__Global.TLS1SuitesEncryptions[i] != TSBEncryptAlgorithm.eaRC4;
		}

		public TElSSLClass(Component AOwner) : this() { }

		#region Events and helpers for the sides

		protected internal void DoSend(byte[] Buffer)
		{
			if (FOnSend != null && Buffer != null && Buffer.Length > 0)
				FOnSend(this, Buffer);
		}

		protected internal void DoData(byte[] Buffer)
		{
			if (FOnData != null && Buffer != null && Buffer.Length > 0)
				FOnData(this, Buffer);
		}

		protected internal void DoError(int ErrorCode, bool Fatal, bool Remote)
		{
			if (FOnError != null)
				FOnError(this, ErrorCode, Fatal, Remote);
		}

		protected internal virtual void DoOpenConnection()
		{
			FActive = true;
			if (FOnOpenConnection != null)
				FOnOpenConnection(this);
		}

		protected internal void DoCiphersNegotiated()
		{
			if (FOnCiphersNegotiated != null)
				FOnCiphersNegotiated(this);
		}

		protected internal void DoExtensionsReceived()
		{
			if (FOnExtensionsReceived != null)
				FOnExtensionsReceived(this);
		}

		protected internal void DoExtensionsPrepared()
		{
			if (FOnExtensionsPrepared != null)
				FOnExtensionsPrepared(this);
		}

		/// <summary>
		/// Asks OnCertificateValidate about a certificate of the peer; without a handler a
		/// certificate is refused.
		/// </summary>
		protected internal bool DoCertificateValidate(TElX509Certificate Certificate)
		{
			TSBCertificateValidity Validity = TSBCertificateValidity.cvInvalid;
			int Reason = 0;
			if (FOnCertificateValidate != null)
				FOnCertificateValidate(this, Certificate, ref Validity, ref Reason);
			return Validity == TSBCertificateValidity.cvOk || Validity == TSBCertificateValidity.cvSelfSigned;
		}

		/// <summary>The error code and alert of an exception met inside the engine.</summary>
		protected internal void RaiseInternalException(string Message)
		{
			throw new ESecureBlackboxError(ERROR_SSL_INTERNAL, Message);
		}

		public const int ERROR_SSL_INTERNAL = 0x12000 + 21;

		#endregion

		#region The record reader

		/// <summary>
		/// Takes what the transport has received (one OnReceive call) and processes every whole
		/// record in it; a partial record waits for the next call.
		/// </summary>
		public virtual void DataAvailable()
		{
			TSBReceiveEvent Recv = GetOnReceive();
			if (Recv == null)
				return;
			byte[] Buf = new byte[FUseDTLS ? 65536 : 16384 + 2048 + 5];
			int Written;
			Recv(this, ref Buf, Buf.Length, out Written);
			if (Written <= 0)
				return;
			if (FUseDTLS)
			{
				// a datagram holds whole records
				ProcessDatagram(Buf, Written);
				return;
			}
			if (FRecvBuffer.Length < FRecvCount + Written)
				Array.Resize(ref FRecvBuffer, Math.Max(FRecvCount + Written, FRecvBuffer.Length * 2));
			System.Buffer.BlockCopy(Buf, 0, FRecvBuffer, FRecvCount, Written);
			FRecvCount += Written;
			int Pos = 0;
			while (!FClosing)
			{
				int Avail = FRecvCount - Pos;
				int Len;
				if (Avail < 2)
					break;
				if (IsSSL2Record(FRecvBuffer, Pos))
				{
					int HdrLen = (FRecvBuffer[Pos] & 0x80) != 0 ? 2 : 3;
					Len = HdrLen + (((FRecvBuffer[Pos] & (HdrLen == 2 ? 0x7F : 0x3F)) << 8) | FRecvBuffer[Pos + 1]);
					if (Avail < Len)
						break;
					ParseSSL2Record(SBUtils.__Global.CloneArray(FRecvBuffer, Pos, Len));
					Pos += Len;
					continue;
				}
				if (Avail < 5)
					break;
				Len = (FRecvBuffer[Pos + 3] << 8) | FRecvBuffer[Pos + 4];
				if (Len > 16384 + 2048)
				{
					// record_overflow
					ReportRecordError(TSBAlertDescription.adRecordOverflow);
					break;
				}
				if (Avail < 5 + Len)
					break;
				TSSLVersion Ver;
				Ver.Major = FRecvBuffer[Pos + 1];
				Ver.Minor = FRecvBuffer[Pos + 2];
				ParseRecord(FRecvBuffer[Pos], Ver, SBUtils.__Global.CloneArray(FRecvBuffer, Pos + 5, Len), 0, 0);
				Pos += 5 + Len;
			}
			if (FClosing)
				Pos = FRecvCount;
			System.Buffer.BlockCopy(FRecvBuffer, Pos, FRecvBuffer, 0, FRecvCount - Pos);
			FRecvCount -= Pos;
		}

		/// <summary>The DTLS records (RFC 6347 4.1: 13-byte headers) of one datagram.</summary>
		protected internal void ProcessDatagram(byte[] Buf, int Size)
		{
			int Pos = 0;
			while (Pos + 13 <= Size && !FClosing)
			{
				int Len = (Buf[Pos + 11] << 8) | Buf[Pos + 12];
				if (Pos + 13 + Len > Size)
					break;
				TSSLVersion Ver;
				Ver.Major = Buf[Pos + 1];
				Ver.Minor = Buf[Pos + 2];
				int Epoch = (Buf[Pos + 3] << 8) | Buf[Pos + 4];
				long Seq = 0;
				for (int i = 5; i < 11; i++)
					Seq = (Seq << 8) | Buf[Pos + i];
				ParseRecord(Buf[Pos], Ver, SBUtils.__Global.CloneArray(Buf, Pos + 13, Len), Epoch, Seq);
				Pos += 13 + Len;
			}
		}

		/// <summary>
		/// An SSL 2.0 record (its length header has the high bit set) may come only as the first
		/// record, while no version is agreed.
		/// </summary>
		protected internal virtual bool IsSSL2Record(byte[] Buf, int Pos)
		{
			return false;
		}

		protected internal virtual void ParseSSL2Record(byte[] Record)
		{
		}

		/// <summary>One SSL 3.0/TLS/DTLS record: its content type, version and body.</summary>
		protected internal virtual void ParseRecord(int ContentType, TSSLVersion Version, byte[] Body, int Epoch, long SeqNum)
		{
		}

		protected internal virtual void ReportRecordError(TSBAlertDescription Desc)
		{
			DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(Desc), true, false);
			FClosing = true;
		}

		/// <summary>
		/// Splits the handshake data of one record into whole messages (4-byte headers; DTLS:
		/// 12-byte headers, one message a record), keeping a partial message for the next record.
		/// </summary>
		protected internal ArrayList SplitHandshakeMessages(byte[] Buffer)
		{
			ArrayList Result = new ArrayList();
			byte[] Data = SBUtils.__Global.Length(FHandshakeFragment) > 0 ? SBUtils.__Global.SBConcatArrays(FHandshakeFragment, Buffer) : Buffer;
			int Hdr = FUseDTLS ? 12 : 4;
			int Pos = 0;
			int Total = SBUtils.__Global.Length(Data);
			while (Total - Pos >= Hdr)
			{
				int Len = (Data[Pos + 1] << 16) | (Data[Pos + 2] << 8) | Data[Pos + 3];
				if (Total - Pos < Hdr + Len)
					break;
				Result.Add(SBUtils.__Global.CloneArray(Data, Pos, Hdr + Len));
				Pos += Hdr + Len;
			}
			FHandshakeFragment = SBUtils.__Global.CloneArray(Data, Pos, Total - Pos);
			return Result;
		}

		#endregion

		#region Public interface

		/// <summary>Starts a connection: the client sends its hello, the server waits for one.</summary>
		public virtual void Open()
		{
			FActive = false;
			FClosing = false;
			FRecvCount = 0;
			FHandshakeFragment = new byte[0];
			if (FConnectionInfo != null)
				FConnectionInfo.Reset();
		}

		/// <summary>Ends the connection; unless Silent, a close_notify alert is sent first.</summary>
		public virtual void Close(bool Silent)
		{
			FActive = false;
			FClosing = true;
		}

		public void SendData(byte[] Buffer)
		{
			SendData(Buffer, 0, SBUtils.__Global.Length(Buffer));
		}

		/// <summary>Sends application data, in records of at most MaxDataSize bytes.</summary>
		public virtual void SendData(byte[] Buffer, int Offset, int Count)
		{
		}

		public void SendText(string S)
		{
			SendData(System.Text.Encoding.UTF8.GetBytes(S ?? ""));
		}

		[SpecialName]
		public bool get_CipherSuites(short Index)
		{
			return Index >= 0 && Index < FCipherSuites.Length && FCipherSuites[Index];
		}

		[SpecialName]
		public void set_CipherSuites(short Index, bool Value)
		{
			if (Index >= 0 && Index < FCipherSuites.Length)
				FCipherSuites[Index] = Value;
		}

		[SpecialName]
		public int get_CipherSuitePriorities(short Index)
		{
			return Index >= 0 && Index < FCipherSuitePriorities.Length ? FCipherSuitePriorities[Index] : 0;
		}

		[SpecialName]
		public void set_CipherSuitePriorities(short Index, int Value)
		{
			if (Index >= 0 && Index < FCipherSuitePriorities.Length)
				FCipherSuitePriorities[Index] = Value;
		}

		/// <summary>Switches off the suites that DTLS forbids (stream ciphers, RFC 6347 4.1.2.2).</summary>
		protected internal void DisableNonDTLSCipherSuites()
		{
			for (int i = 0; i < SBSSLConstants.__Global.TLS1Suites.Length; i++)
				if (SBSSLConstants.__Global.TLS1SuitesEncryptions[i] == TSBEncryptAlgorithm.eaRC4)
					FCipherSuites[i] = false;
		}

		public void AddCertTypeHandler(TElSSLCertificateTypeHandler Handler)
		{
			if (!FCertTypeHandlers.Contains(Handler))
				FCertTypeHandlers.Add(Handler);
		}

		public void RemoveCertTypeHandler(TElSSLCertificateTypeHandler Handler)
		{
			FCertTypeHandlers.Remove(Handler);
		}

		public TElSSLCertificateTypeHandler GetCertTypeHandler(TElSSLCertificateType CertType)
		{
			foreach (TElSSLCertificateTypeHandler h in FCertTypeHandlers)
				if (h.GetCertificateType() == CertType)
					return h;
			return null;
		}

		/// <summary>Suites, versions and options of another object of the same side.</summary>
		public virtual void AssignFromTemplate(TElSSLClass Template)
		{
			FVersions = Template.FVersions;
			FOptions = Template.FOptions;
			Array.Copy(Template.FCipherSuites, FCipherSuites, FCipherSuites.Length);
			Array.Copy(Template.FCipherSuitePriorities, FCipherSuitePriorities, FCipherSuitePriorities.Length);
			FCompressionEnabled = Template.FCompressionEnabled;
			FRenegotiationAttackPreventionMode = Template.FRenegotiationAttackPreventionMode;
			FOnCertificateValidate = Template.FOnCertificateValidate;
		}

		public bool Active { get { return FActive; } }
		public short Versions { get { return FVersions; } set { FVersions = value; } }
		/// <summary>The negotiated version flag (see the class).</summary>
		public short CurrentVersion { get { return (short)FVersion; } }
		public int Options { get { return FOptions; } set { FOptions = value; } }
		public bool[] CipherSuites { get { return FCipherSuites; } }
		public TSBCompressionAlgorithm CompressionAlgorithm { get { return FCompressionAlgorithm; } }
		/// <summary>Offer (client) or accept (server) DEFLATE record compression.</summary>
		public bool CompressionEnabled { get { return FCompressionEnabled; } set { FCompressionEnabled = value; } }
		public TSBRenegotiationAttackPreventionMode RenegotiationAttackPreventionMode { get { return FRenegotiationAttackPreventionMode; } set { FRenegotiationAttackPreventionMode = value; } }
		public TElSSLConnectionInfo ConnectionInfo { get { return FConnectionInfo; } }

		public event TSBSendEvent OnSend { add { FOnSend += value; } remove { FOnSend -= value; } }
		public event TSBReceiveEvent OnReceive { add { SetOnReceive(value); } remove { SetOnReceive(null); } }
		public event TSBDataEvent OnData { add { FOnData += value; } remove { FOnData -= value; } }
		public event TSBErrorEvent OnError { add { FOnError += value; } remove { FOnError -= value; } }
		public event TSBOpenConnectionEvent OnOpenConnection { add { FOnOpenConnection += value; } remove { FOnOpenConnection -= value; } }
		public event TNotifyEvent OnCiphersNegotiated { add { FOnCiphersNegotiated += value; } remove { FOnCiphersNegotiated -= value; } }
		public event TSBExtensionsReceivedEvent OnExtensionsReceived { add { FOnExtensionsReceived += value; } remove { FOnExtensionsReceived -= value; } }
		public event TSBExtensionsPreparedEvent OnExtensionsPrepared { add { FOnExtensionsPrepared += value; } remove { FOnExtensionsPrepared -= value; } }
		public event TSBCertificateValidateEvent OnCertificateValidate { add { FOnCertificateValidate += value; } remove { FOnCertificateValidate -= value; } }
		public event TSBSSLRemoteSignEvent OnRemoteSign { add { FOnRemoteSign += value; } remove { FOnRemoteSign -= value; } }

		#endregion

		#region DTLS settings

		protected virtual byte[] GenerateCookie()
		{
			return SBUtils.__Global.EmptyArray();
		}

		protected internal virtual void DTLSIncHandshakeMessageSeq()
		{
			FDTLSHandshakeMessageSeq++;
		}

		protected internal virtual void SetOnReceive(TSBReceiveEvent Handler)
		{
			FOnReceive = Handler;
		}

		protected internal virtual TSBReceiveEvent GetOnReceive()
		{
			return FOnReceive;
		}

		protected internal virtual bool RetransmissionTimerNeeded()
		{
			return false;
		}

		protected internal virtual void DTLSResetSequenceNumber(bool Own)
		{
		}

		protected internal int GetMaxDataSize()
		{
			return FUseDTLS ? FDatagramSize - 13 - 64 : 16384;
		}

		protected internal void SetDatagramSize(int Value)
		{
			FDatagramSize = Value;
		}

		protected internal void SetTimerValue(int Value)
		{
			FTimerValue = Value;
			if (FDTLSRetransmissionTimer != null)
				FDTLSRetransmissionTimer.Interval = Value;
		}

		protected internal virtual bool UseClientVerification { get { return FDTLSUseVerificationRequests; } set { FDTLSUseVerificationRequests = value; } }
		public virtual int DatagramSize { get { return FDatagramSize; } set { SetDatagramSize(value); } }
		public virtual int MaxDataSize { get { return GetMaxDataSize(); } }
		public virtual bool SplitLongData { get { return FSplitLongData; } set { FSplitLongData = value; } }
		public virtual bool UseRetransmissionTimer { get { return FUseRetransmissionTimer; } set { FUseRetransmissionTimer = value; } }
		public virtual int TimerValue { get { return FTimerValue; } set { SetTimerValue(value); } }
		public virtual bool AutoAdjustTimerValue { get { return FAutoAdjustTimerValue; } set { FAutoAdjustTimerValue = value; } }

		#endregion
	}
}
