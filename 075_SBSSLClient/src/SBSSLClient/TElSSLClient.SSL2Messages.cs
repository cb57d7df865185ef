/*
 * Runs the client side of the SSL 2.0 handshake and record layer. SSL2Negotiate starts with an SSL
 * 2.0 or compatible ClientHello, and each received record goes through SSL2ParseOnRecordLayer into
 * SSL2ParseRecord, which dispatches on the message type byte and the current FSSL2State.
 * FSSL2State is moved forward as messages are sent: hello, master key, client finished, then
 * encrypted data transfer. Outgoing messages are built in the shared FOutBuffer. Plain handshake
 * messages leave bytes 0–1 for the two-byte header that SSL2SendOnRecordLayer(int) fills in, while
 * encrypted messages go through SSL2SendEncrypted, which adds the MAC, padding and a two- or
 * three-byte header.
 */
namespace SBSSLClient {
	using System;
	
	public partial class TElSSLClient : SBSSLCommon.TElSSLClass
	{
		
		protected internal void  SSL2Negotiate() {
			// check that in SSL 2.0 mode (that's not defaults) SSL 3.0 and TLS are off
			if ((FVersions & 6) != 0) {
				// Then SSL 3.0 and/or TLS 1.0 supported, so just send ClientHello
				SSL3GetCipherSuites();
				// Both suite lists are gathered before the compatible hello so it can offer SSL
				// 3.0 and TLS suites.
				TLS1GetCipherSuites();
				SSL23SendClientHello();
			}
			else {
				// only SSL 2.0 is allowed - so send SSL 2.0 ClientHello
				SSL2SendClientHello();
			}
		}
		
		/// <summary>
		/// Buffer holds one record body without its header, and Size is its length. Before
		/// ClientHelloSent state ends, records are in the clear; after that each decrypted record
		/// is laid out as MAC (HashSize bytes), then data, then FSSL2PaddingLength padding bytes.
		/// </summary>
		protected internal void  SSL2ParseOnRecordLayer(byte[]  Buffer, int Size) {
			byte[]  bt = null;
			try {
				// The server sequence number is counted for every received record, including ones
				// rejected below.
				FSSL2ServerSequenceNumber++;
				if (FSSL2State == TSSL2State.stClientHelloSent) {
					SSL2ParseRecord(SBUtils.__Global.Copy(Buffer, 0, Size));
				}
				else {
					bt = SBUtils.__Global.Copy(Buffer, 0, Size);
					SSL2DecryptRecord(ref bt);
					// ofs is the data length. For example, Size 48, HashSize 16 and padding 5 give
					// ofs 27: bytes 16..42 are the data.
					int ofs = Size - FSSL2CurrentCipherSuite.HashSize - FSSL2PaddingLength;
					if ((ofs < 0) || (FSSL2PaddingLength < 0) || (FSSL2CurrentCipherSuite.HashSize + ofs > SSL2Length(bt))) {
						SSL2Error(SBSSLCommon.TSBAlertDescription.adHandshakeFailure, false);
						return;
					}
					// Shifts the data over the MAC to the start of the buffer, then truncates it
					// to ofs bytes, so SSL2ParseRecord sees only the message.
					SBUtils.__Global.SBMove(bt, FSSL2CurrentCipherSuite.HashSize, bt, 0, ofs);
					SBUtils.__Global.SetLength(ref bt, ofs);
					SSL2ParseRecord(bt);
				}
			}
			finally {
				// bt stays null on the plaintext path, so only the decrypted copy is released
				// here.
				SBUtils.__Global.ReleaseArray(ref bt);
			}
		}
		
		/// <summary>
		/// Records are ignored once the state is closed or when empty. Byte 0 is the SSL 2.0
		/// message type, and a type that is not handled here is silently dropped. Each handled type
		/// is accepted only in the states listed; otherwise an unexpected-message error is raised.
		/// </summary>
		protected internal void  SSL2ParseRecord(byte[]  Buffer) {
			if ((FSSL2State != TSSL2State.stClosed) && (SSL2Length(Buffer) > 0)) {
				switch (Buffer[0]) {
					case 0:
						SSL2ParseError(Buffer);
						break;
					
					
					case 4:
						if (FSSL2State == TSSL2State.stClientHelloSent)
							SSL2ParseServerHello(Buffer);
						else
							SSL2Error(SBSSLCommon.TSBAlertDescription.adUnexpectedMessage, false);
						break;
					
					
					case 5:
						if ( (FSSL2State == TSSL2State.stClientFinishedSent) || (FSSL2State == TSSL2State.stClientMasterKeySent) )
							SSL2ParseServerVerify(Buffer);
						else
							SSL2Error(SBSSLCommon.TSBAlertDescription.adUnexpectedMessage, false);
						break;
					
					
					case 6:
						if ( (FSSL2State == TSSL2State.stClientFinishedSent) || (FSSL2State == TSSL2State.stServerVerifyReceived) )
							SSL2ParseServerFinished(Buffer);
						else
							SSL2Error(SBSSLCommon.TSBAlertDescription.adUnexpectedMessage, false);
						break;
					
					
					case 7:
						if ((FSSL2State == TSSL2State.stServerVerifyReceived) || (FSSL2State == TSSL2State.stClientFinishedSent) )
							SSL2ParseRequestCertificate(Buffer);
						else if (FSSL2State != TSSL2State.stClosed)
							SSL2Error(SBSSLCommon.TSBAlertDescription.adUnexpectedMessage, false);
						break;
					
					default:
						break;
					
				}
			}
		}
		
		/// <summary>
		/// The bytes after the type byte become the session ID that a later renegotiating
		/// ClientHello resends. An empty buffer leaves the previous session ID unchanged.
		/// </summary>
		protected internal void  SSL2ParseServerFinished(byte[]  Buffer) {
			if (SSL2Length(Buffer) > 0) {
				SBUtils.__Global.SetLength(ref FSSL2SessionID, SSL2Length(Buffer) - 1);
				if (SSL2Length(Buffer) > 0)
					SBUtils.__Global.SBMove(Buffer, 1, FSSL2SessionID, 0, SSL2Length(Buffer) - 1);
			}
			FSSL2State = TSSL2State.stEncryptedDataTransfer;

			// The connection counts as open only here, after the server has finished, and the open
			// notification follows.
			FActive = true;
			DoOpenConnectionInternal();
		}
		
		/// <summary>
		/// The message must be the type byte followed by exactly the 16-byte challenge sent in the
		/// ClientHello (17 bytes in all). A length mismatch or differing bytes is a handshake
		/// failure.
		/// </summary>
		protected internal void  SSL2ParseServerVerify(byte[]  Buffer) {
			if (SSL2Length(Buffer) != SSL2Length(FSSL2Challenge) + 1) {
				SSL2Error(SBSSLCommon.TSBAlertDescription.adHandshakeFailure, false);
				return;
			}
			if (!SBUtils.__Global.CompareMem(Buffer, 1, FSSL2Challenge, 0)) {
				SSL2Error(SBSSLCommon.TSBAlertDescription.adHandshakeFailure, false);
				return;
			}
			
			// During renegotiation the client finished message is not sent from here.
			if (!FRenegotiating)
				SSL2SendClientFinish();
		}
		
		/// <summary>
		/// Byte 1 is the authentication type and bytes 2.. are the server's challenge, saved for
		/// the signature built in SSL2SendClientCertificate. The certificate comes from three
		/// sources in order: a non-empty client storage, the certificate-needed event, or the
		/// DoCertificateNeeded callback.
		/// </summary>
		protected internal void  SSL2ParseRequestCertificate(byte[]  Buffer) {
			byte[]  @out = null;
			byte[]  outKey = null;
			try {
				int BufferLen = SSL2Length(Buffer);
				if (BufferLen < 2) {
					SSL2Error(SBSSLCommon.TSBAlertDescription.adHandshakeFailure, false);
					return;
				}
				if (Buffer[1] != 1)
					SSL2SendAlert(SBSSLCommon.TSBAlertDescription.adHandshakeFailure);
				
				// For example, a 18-byte message yields 16 bytes of challenge data.
				SBUtils.__Global.SetLength(ref FSSL2CertificateChallengeData, BufferLen - 2);
				SBUtils.__Global.SBMove(Buffer, 2, FSSL2CertificateChallengeData, 0, BufferLen - 2);
				
				FCertificateRequestReceived = true;

				if (FClientCertStorage != null && FClientCertStorage.Count > 0) {
					CopyClientCertificates();
					SSL2SendClientCertificate();
				}
				else if (FOnCertificateNeededEx != null)
				{
					// retrieving it from application
					RequestCertificateChain();
					
					if (FClientCertificates.Count > 0)
						SSL2SendClientCertificate();
					else
					{
						// The event gave no certificate, so a no-certificate error is reported and
						// the connection is closed.
						DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.TSBAlertDescription.adNoCertificate), true, false);
						DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
					}
				}
				else
				{
					// The callback gets 4096-byte buffers and reports back the used lengths. A
					// zero or negative length for either the certificate or the key means no
					// certificate.
					int certLen = 4096, keyLen = 4096;
					SBUtils.__Global.SetLength(ref @out, certLen);
					SBUtils.__Global.SetLength(ref outKey, keyLen);
					
					DoCertificateNeeded(ref @out, ref certLen, ref outKey, ref keyLen, TClientCertificateType.ccRSA);
					
					if (certLen <= 0 || keyLen <= 0)
					{
						DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.TSBAlertDescription.adBadCertificate), true, false);
						DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
						return;
					}

					var Cert = new SBX509.TElX509Certificate((SBUtils.TSBComponentBase) null);
					Cert.LoadFromBuffer(@out);
					Cert.LoadKeyFromBuffer(outKey);
					
					// The loaded certificate with its key is added to FClientCertificates, where
					// SSL2SendClientCertificate takes entry 0.
					FClientCertificates.Add(Cert, true);
					
					SSL2SendClientCertificate();
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref @out);
				SBUtils.__Global.ReleaseArray(ref outKey);
			}
		}
		
		/// <summary>
		/// Pads Buffer for block ciphers, computes the MAC over the padded data, then encrypts MAC
		/// and data in one continuous cipher stream before sending. Padding is BlockSize minus
		/// BufferLen mod BlockSize, so aligned data gets a full block; for example, 16 bytes with
		/// block size 8 get 8 padding bytes, and 13 bytes get 3.
		/// </summary>
		protected internal void  SSL2SendEncrypted(byte[]  Buffer) {
			byte[]  @out = null;
			byte[]  Data = null;
			byte[]  outBuf = null;
			try {
				int BufferLen = SSL2Length(Buffer);
				uint Padding;
				if (FOutputCrypto.IsStreamCipher)
					Padding = 0;
				else
					Padding = (uint) (FOutputCrypto.BlockSize - (BufferLen % FOutputCrypto.BlockSize));
				
				SBUtils.__Global.SetLength(ref @out, BufferLen + (int) Padding);
				SBUtils.__Global.SBMove(Buffer, 0, @out, 0, BufferLen);
				// Padding bytes are random, not zeros.
				SBRandom.__Global.SBRndGenerate(@out, BufferLen, (int) Padding);
				BufferLen = BufferLen + (int) Padding;
				
				int OutLen = 16;
				SBUtils.__Global.SetLength(ref Data, 16);
				// The MAC uses the client sequence number before it is incremented, since the
				// increment happens inside SSL2SendOnRecordLayer.
				SSL2CalcMACData(@out, 0, BufferLen, TSSL2SequenceNumberOwner.snClient, ref Data);
				
				// The real MAC length is taken from Data after the call, not from the initial 16.
				OutLen = SSL2Length(Data);
				SBUtils.__Global.SetLength(ref outBuf, OutLen + BufferLen);
				
				// Encrypting the MAC first and the data second keeps the cipher state in wire
				// order.
				FOutputCrypto.EncryptUpdate(Data, 0, OutLen, ref outBuf, 0, ref OutLen);
				FOutputCrypto.EncryptUpdate(@out, 0, BufferLen, ref outBuf, OutLen, ref BufferLen);
				
				// With padding, the three-byte header form carries the padding count. A stream
				// cipher uses the two-byte form.
				if (Padding != 0)
					SSL2SendOnRecordLayer(SBUtils.__Global.CloneArray(outBuf, 0, OutLen), SBUtils.__Global.CloneArray(outBuf, OutLen, BufferLen), SBUtils.__Global.EmptyArray(), (byte) Padding);
				else
					SSL2SendOnRecordLayer(SBUtils.__Global.CloneArray(outBuf, 0, OutLen), SBUtils.__Global.CloneArray(outBuf, OutLen, BufferLen));
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref @out);
				SBUtils.__Global.ReleaseArray(ref Data);
				SBUtils.__Global.ReleaseArray(ref outBuf);
			}
		}
		
		/// <summary>
		/// Sends a record with the two-byte header: the top bit is set and the low 15 bits hold the
		/// combined body length. For example, 300 bytes give 0x81 0x2C. Each record sent advances
		/// the client sequence number.
		/// </summary>
		protected internal void  SSL2SendOnRecordLayer(byte[]  Buffer1, byte[]  Buffer2) {

			byte[]  @out = null;
			try {
				int BufferLen = SSL2Length(Buffer1) + SSL2Length(Buffer2);
				FSSL2ClientSequenceNumber++;
				SBUtils.__Global.SetLength(ref @out, 2);
				@out[0] = (byte) ((BufferLen >> 8) & 0x7f | 0x80);
				@out[1] = (byte) (BufferLen & 0xff);
				DoSend(@out);
				DoSend(Buffer1);
				DoSend(Buffer2);
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref @out);
			}
		}
		
		/// <summary>
		/// Sends a record with the three-byte header, whose top bit is clear and whose third byte
		/// is the padding count. Arguments that are null or not byte arrays add nothing to the
		/// length. The length excludes the header itself.
		/// </summary>
		protected internal void  SSL2SendOnRecordLayer(Object Buffer1, Object Buffer2, Object Buffer3, byte Padding) {

			byte[]  @out = null;
			try {
				int BufferLen = 0;

				if (Buffer1 != null)
				{
					int staticTempVar = BufferLen;
					int? staticTempVar2 = null;
					if (Buffer1 is byte[])
						staticTempVar2 = SSL2Length(Buffer1 as byte[]);
					if (staticTempVar2 == null)
						staticTempVar2 = 0;
					BufferLen = staticTempVar + staticTempVar2.Value;
				}
				if (Buffer2 != null)
				{
					int staticTempVar3 = BufferLen;
					int? staticTempVar4 = null;
					if (Buffer2 is byte[])
						staticTempVar4 = SSL2Length(Buffer2 as byte[]);
					if (staticTempVar4 == null)
						staticTempVar4 = 0;
					BufferLen = staticTempVar3 + staticTempVar4.Value;
				}
				if (Buffer3 != null)
				{
					int staticTempVar5 = BufferLen;
					int? staticTempVar6 = null;
					if (Buffer3 is byte[])
						staticTempVar6 = SSL2Length(Buffer3 as byte[]);
					if (staticTempVar6 == null)
						staticTempVar6 = 0;
					BufferLen = staticTempVar5 + staticTempVar6.Value;
				}
				
				FSSL2ClientSequenceNumber++;
				SBUtils.__Global.SetLength(ref @out, 3);
				@out[0] = (byte) (((BufferLen >> 8) & 0x7f));
				@out[1] = (byte) (BufferLen & 0xff);
				@out[2] = Padding;
				DoSend(@out);
				if (Buffer1 != null)
					DoSend(Buffer1 as byte[]);
				if (Buffer2 != null)
					DoSend(Buffer2 as byte[]);
				if (Buffer3 != null)
					DoSend(Buffer3 as byte[]);
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref @out);
			}
		}
		
		/// <summary>
		/// Frames a message already built in FOutBuffer at offset 2. Size is the body length
		/// without the header, and Size+2 bytes are copied out and sent.
		/// </summary>
		protected internal void  SSL2SendOnRecordLayer(int Size) {

			byte[]  @out = null;
			try {
				FOutBuffer[0] = (byte) (0x80 | ((Size >> 8) & 0x7f));
				FOutBuffer[1] = (byte) (Size & 0xff);
				FSSL2ClientSequenceNumber++;
				SBUtils.__Global.SetLength(ref @out, Size + 2);
				SBUtils.__Global.SBMove(FOutBuffer, 0, @out, 0, SSL2Length(@out));
				DoSend(@out);
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref @out);
			}
		}
		
		/// <summary>
		/// The state is set before sending. Byte 0 is the client finished type, followed by the
		/// connection ID, and the whole message goes out encrypted.
		/// </summary>
		protected internal void  SSL2SendClientFinish() {
			FSSL2State = TSSL2State.stClientFinishedSent;
			FOutBuffer[0] = 3;
			byte[]  @out = null;
			try
			{
				SBUtils.__Global.SBMove(FSSL2ConnectionID, 0, FOutBuffer, 1, SSL2Length(FSSL2ConnectionID));
				
				SBUtils.__Global.SetLength(ref @out, SSL2Length(FSSL2ConnectionID) + 1);
				SBUtils.__Global.SBMove(FOutBuffer, 0, @out, 0, SSL2Length(@out));
				
				SSL2SendEncrypted(@out);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref @out);
			}
		}
		
		/// <summary>
		/// Layout from offset 2: type, two-byte version, cipher spec length, session ID length,
		/// challenge length 16, then three-byte cipher specs, session ID and challenge. Bytes 0–1
		/// are left for the record header.
		/// </summary>
		protected internal void  SSL2SendClientHello() {
			FOutBuffer[2] = 1;
			FOutBuffer[3] = 0;
			FOutBuffer[4] = 2;
			int CipherSpecsLen = SSL2Length(FSSL2ClientCipherSuites) * 3;
			FOutBuffer[5] = (byte) ((CipherSpecsLen >> 8) & 0xff);
			FOutBuffer[6] = (byte) (CipherSpecsLen & 0xff);
			
			int SessionIDLen;
			if (FRenegotiating)
			{
				// A session ID is offered only when renegotiating, using the one saved from the
				// last server finished message.
				SessionIDLen = SSL2Length(FSSL2SessionID);
				FOutBuffer[7] = (byte) ((SessionIDLen >> 8) & 0xff);
				FOutBuffer[8] = (byte) (SessionIDLen & 0xff);
			}
			else
			{
				SessionIDLen = 0;
				FOutBuffer[7] = 0;
				FOutBuffer[8] = 0;
			}
			FOutBuffer[9] = 0;
			FOutBuffer[10] = 16;
			
			for (int i = 0, stop = SSL2Length(FSSL2ClientCipherSuites) - 1; i <= stop; i++) {
				FOutBuffer[i * 3 + 11] = FSSL2ClientCipherSuites[i].First;
				FOutBuffer[i * 3 + 12] = FSSL2ClientCipherSuites[i].Second;
				FOutBuffer[i * 3 + 13] = FSSL2ClientCipherSuites[i].Third;
			}
			
			if (FRenegotiating)
			{
				for (int i = 0, stop = SessionIDLen - 1; i <= stop; i++)
					FOutBuffer[CipherSpecsLen + 11 + i] = FSSL2SessionID[i];
			}
			
			// A fresh 16-byte random challenge is kept so SSL2ParseServerVerify can check the
			// server echoes it.
			SBUtils.__Global.SetLength(ref FSSL2Challenge, 16);
			for (int i = 1; i <= 16; i++)
			{
				FSSL2Challenge[i - 1 + 0] = (byte) SBRandom.__Global.SBRndGenerate( 256);
			}
			SBUtils.__Global.SBMove(FSSL2Challenge, 0, FOutBuffer, CipherSpecsLen + 11 + SessionIDLen, 16);
			
			FSSL2State = TSSL2State.stClientHelloSent;

		    // 11 + 14 equals the 9 header bytes after offset 2 plus 16 challenge bytes. With three
		    // suites and no session ID, this gives 9 + 25 = 34, so a 36-byte frame.
		    SSL2SendOnRecordLayer(CipherSpecsLen + 11 + 14 + SessionIDLen);
			
		}
		
		/// <summary>
		/// Builds the master key for the current cipher, derives the session keys, then sends the
		/// master key RSA-encrypted with the server's key. Failure in key derivation or encryption
		/// sends a handshake-failure alert, reports it and closes.
		/// </summary>
		protected internal void  SSL2SendClientMasterKey() {
			// Algorithm values 1, 2 and 5 use a 16-byte key, 3 uses 8 bytes and 4 uses 24 bytes.
			// Any other value keeps the current length.
			int StaticTempVar = (int) FSSL2CurrentCipherSuite.EncryptAlgorithm;
			if (StaticTempVar == 1 || StaticTempVar == 2 || StaticTempVar == 5)
			{
				SBUtils.__Global.SetLength(ref FSSL2MasterKey, 16);
			}
			else if (StaticTempVar == 3)
			{
				SBUtils.__Global.SetLength(ref FSSL2MasterKey, 8);
			}
			else if (StaticTempVar == 4)
			{
				SBUtils.__Global.SetLength(ref FSSL2MasterKey, 24);
			}
			int stop = SSL2Length(FSSL2MasterKey);
			for (int i = 1; i <= stop; i++)
			{
				// One is added to each random value before it is stored.
				FSSL2MasterKey[i - 1 + 0] = (byte) (SBRandom.__Global.SBRndGenerate( 254) + 1);
			}
			try
			{
				SSL2GenerateKeys();
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw ;
				SSL2SendAlert(SBSSLCommon.TSBAlertDescription.adHandshakeFailure);
				
				DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.TSBAlertDescription.adHandshakeFailure), true, false);
				DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
				return ;
			}
			
			int ClearKeyLen;
			int KeyOfs;
			int KeyLen;
			
			// For exportable suites, all but the last 5 bytes are sent in the clear, and only
			// those 5 are encrypted. For example, a 16-byte key sends 11 bytes in the clear and
			// encrypts bytes 11..15.
			if (FSSL2CurrentCipherSuite.Exportable)
			{
				ClearKeyLen = 11;
				KeyOfs = SSL2Length(FSSL2MasterKey) - 4 - 1;
				KeyLen = 5;
			}
			else
			{
				ClearKeyLen = 0;
				KeyOfs = 0;
				KeyLen = SSL2Length(FSSL2MasterKey);
			}
			
			byte[]  @out = null;
			int OutLen;
			try
			{
				try
				{
					using (var RSA = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto((SBCryptoProv.TElCustomCryptoProvider) null))
					{
						RSA.KeyMaterial = (SBPublicKeyCrypto.TElPublicKeyMaterial)FRSAParams;
						RSA.CryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1;
						OutLen = 0;
						((SBPublicKeyCrypto.TElPublicKeyCrypto)RSA).Encrypt(FSSL2MasterKey, KeyOfs, KeyLen, ref @out, 0, ref OutLen);
						SBUtils.__Global.SetLength(ref @out, OutLen);
						
						((SBPublicKeyCrypto.TElPublicKeyCrypto)RSA).Encrypt(FSSL2MasterKey, KeyOfs, KeyLen, ref @out, 0, ref OutLen);
					} // using RSA
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					SSL2SendAlert(SBSSLCommon.TSBAlertDescription.adHandshakeFailure);
					
					DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.TSBAlertDescription.adHandshakeFailure), true, false);
					DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
					return ;
				}
				
				// Layout: type, three-byte cipher kind, clear key length, encrypted key length, IV
				// length, then clear key, encrypted key and IV.
				FOutBuffer[2] = 2;
				FOutBuffer[3] = FSSL2ServerCipherSuites[0].First;
				FOutBuffer[4] = FSSL2ServerCipherSuites[0].Second;
				FOutBuffer[5] = FSSL2ServerCipherSuites[0].Third;
				FOutBuffer[6] = (byte) (ClearKeyLen >> 8);
				FOutBuffer[7] = (byte) (ClearKeyLen & 0xff);
				FOutBuffer[8] = (byte) (OutLen >> 8);
				FOutBuffer[9] = (byte) (OutLen & 0xff);

				int ivLen;
				int temp_0 = (int) FSSL2CurrentCipherSuite.EncryptAlgorithm;
				// Algorithm values 2, 3, 4 and 5 carry an 8-byte IV, and all others carry none.
				if (temp_0 == 2 || temp_0 == 5 || temp_0 == 4 || temp_0 == 3)
				{
					ivLen = 8;
				}
				else
				{
					ivLen = 0;
				}

				FOutBuffer[10] = (byte) (ivLen >> 8);
				FOutBuffer[11] = (byte) (ivLen & 0xff);
				
				SBUtils.__Global.SBMove(FSSL2MasterKey, 0, FOutBuffer, 12, ClearKeyLen);
				// RecordLen counts from offset 0, including the two header bytes, which is why 2
				// is subtracted below. For example, 11 clear bytes, a 128-byte RSA block and an
				// 8-byte IV give 151 - 2 + 8 = 157.
				int RecordLen = ClearKeyLen + 12;
				SBUtils.__Global.SBMove(@out, 0, FOutBuffer, RecordLen, OutLen);
				RecordLen += OutLen;
				
				if (ivLen > 0)
				{
					SBUtils.__Global.SBMove(FSSL2InitVector, 0, FOutBuffer, OutLen + ClearKeyLen + 12, ivLen);
				}
				FSSL2State = TSSL2State.stClientMasterKeySent;
				SSL2SendOnRecordLayer(RecordLen - 2 + ivLen);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref @out);
			}
		}
		
		/// <summary>
		/// Signs a hash over client read key, client write key, the server's certificate challenge
		/// and the server certificate, then sends the first client certificate and the signature
		/// encrypted. Unlike plain handshake messages, the message starts at byte 0 because
		/// SSL2SendEncrypted adds its own header.
		/// </summary>
		protected internal void  SSL2SendClientCertificate() {
			
			int  len;
			byte[]  Challenge = null;
			byte[]  fingerprint = null;
			byte[]  signature = null;
			byte[]  @out = null;
			
			try
			{
				Challenge = SBUtils.__Global.SBConcatArrays(FSSL2ClientReadKey, FSSL2ClientWriteKey);
				int ChalLen = SSL2Length(Challenge);
				
				SBUtils.__Global.SetLength(ref Challenge, ChalLen + SSL2Length(FSSL2CertificateChallengeData) + SSL2Length(FSSL2ServerCertificate));
				SBUtils.__Global.SBMove(FSSL2CertificateChallengeData, 0, Challenge, ChalLen + 0, SSL2Length(FSSL2CertificateChallengeData));
				SBUtils.__Global.SBMove(FSSL2ServerCertificate, 0, Challenge, ChalLen + SSL2Length(FSSL2CertificateChallengeData) + 0, SSL2Length(FSSL2ServerCertificate));
				
				// The hash algorithm is chosen by the numeric identifier passed here.
				using (var HashFunc = new SBHashFunction.TElHashFunction(28930, (SBCryptoProv.TElCustomCryptoProvider) null))
				{
					HashFunc.Update(Challenge, 0, SSL2Length(Challenge));
					fingerprint = HashFunc.Finish();
				} // using HashFunc
				
				var Cert = ((SBCustomCertStorage.TElCustomCertStorage)FClientCertificates).get_Certificates(0);
				try
				{
					using (var RSAKey = new SBPublicKeyCrypto.TElRSAKeyMaterial())
					{
						RSAKey.Assign(Cert.KeyMaterial);
						using (var RSA = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION, (SBCryptoProv.TElCustomCryptoProvider) null))
						{
							RSA.KeyMaterial = (SBPublicKeyCrypto.TElPublicKeyMaterial)RSAKey;
							RSA.InputIsHash = true;
							RSA.UseAlgorithmPrefix = true;
							RSA.CryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1;
							if ( (FRemoteSigningParams.CertificateIndex >= 0) && (FOnRemoteSign != null) )
							{
								// Remote signing is used when a certificate index is set and a
								// remote-sign handler exists. A result longer than 8192 - 128
								// bytes raises an internal exception.
								signature = SignRemote(RSAKey, RSA, fingerprint);
								len = SSL2Length(signature);
								if (len > 8192 - 128) RaiseInternalException();
							}
							else
							{
								// As with encryption, the first SignDetached call sizes the
								// signature and the second fills it.
								len = 0; ((SBPublicKeyCrypto.TElPublicKeyCrypto)RSA).SignDetached(fingerprint, 0, SSL2Length(fingerprint), ref signature, 0, ref len); SBUtils.__Global.SetLength(ref signature, len); ((SBPublicKeyCrypto.TElPublicKeyCrypto)RSA).SignDetached(fingerprint, 0, SSL2Length(fingerprint), ref signature, 0, ref len); SBUtils.__Global.SetLength(ref signature, len);
							}
						} // using RSA
					} // using RSAKey
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw ;
					len = 0;
				}
				
				// The certificate is cut so that certificate plus signature fit in 65530 bytes.
				int CertLen = (int) SBUtils.__Global.Min(Cert.CertificateSize, 65530 - SSL2Length(signature));
				// Bytes: type, certificate type 1, two-byte certificate length, two-byte signature
				// length, then certificate and signature.
				FOutBuffer[0] = 8;
				FOutBuffer[1] = 1;
				FOutBuffer[2] = (byte) ((CertLen >> 8) & 255);
				FOutBuffer[3] = (byte) ((CertLen) & 255);
				FOutBuffer[4] = (byte) ((len >> 8) & 255);
				FOutBuffer[5] = (byte) ((len) & 255);
				SBUtils.__Global.SBMove(Cert.CertificateBinary, 0, FOutBuffer, 6, CertLen);
				SBUtils.__Global.SBMove(signature, 0, FOutBuffer, 6 + CertLen, SSL2Length(signature));
				
				SBUtils.__Global.SetLength(ref @out, 6 + CertLen + SSL2Length(signature));
				SBUtils.__Global.SBMove(FOutBuffer, 0, @out, 0, SSL2Length(@out));
				
				// wrap signed certificate into SSL record, and send it then
				SSL2SendEncrypted(@out);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Challenge);
				SBUtils.__Global.ReleaseArray(ref fingerprint);
				SBUtils.__Global.ReleaseArray(ref signature);
				SBUtils.__Global.ReleaseArray(ref @out);
			}
		}
		
		/// <summary>
		/// Treats null arrays as empty, so callers can measure unset fields without checks.
		/// </summary>
		private static int SSL2Length(Array Value) {
			return Value != null ? Value.Length : 0;
		}
	}
}
