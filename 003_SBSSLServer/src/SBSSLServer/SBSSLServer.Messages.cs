/*
 * Implements the server's record and handshake message paths for TLS and DTLS. Incoming records
 * enter TLS1ParseOnRecordLayer, which picks the current or previous cipher suite, decrypts, checks
 * MAC and padding, decompresses, and dispatches by content type to the change-cipher-spec, alert,
 * handshake, application-data or heartbeat handlers. Outgoing handshake messages go through
 * TLS1SendOnHandshakeLayer, which adds a four-byte header, feeds the MD5/SHA1 transcript and
 * handshake buffer, and passes them to the plain or encrypted record sender; DTLS messages are
 * scheduled instead. TLS1SendEncrypted compresses, MACs and encrypts before TLS1SendOnRecordLayer
 * adds the record header. The sequence counters FClientSeqNum, FServerSeqNum and FPrevServerSeqNum
 * are shared by these paths and advance once per record.
 */
using System;
using System.Drawing;
using SBConstants;
using SBCustomCertStorage;
using SBHashFunction;
using SBMessages;
using SBPKCS10;
using SBPublicKeyCrypto;
using SBRandom;
using SBSocket;
using SBSSHCommon;
using SBSSLCommon;
using SBSSLConstants;
using SBUtils;
using SBX509;
using Array = System.Array;
namespace SBSSLServer
{
	public partial class TElSSLServer : TElSSLClass
	{
		/// <summary>
		/// Builds a DTLS HelloVerifyRequest body: two version bytes, a one-byte cookie length, then
		/// the cookie, so a 20-byte cookie yields a 23-byte body sent as handshake type 3. A copy
		/// of the cookie is stored in FDTLSCookie before the local array is released, so the stored
		/// value outlives this call.
		/// </summary>
		protected internal void DTLSSendHelloVerifyRequest()
		{
			byte[] Buffer = null;
			byte[] Cookie = null;
			SBUtils.__Global.SetLength(ref Cookie, 0);
			Cookie = GenerateCookie();
			FDTLSCookie = SBUtils.__Global.CloneArray(Cookie);
			SBUtils.__Global.SetLength(ref Buffer, 3 + ((Cookie != null) ? ((Array)Cookie).Length : 0));
			Buffer[0] = FSSLVersion.Major;
			Buffer[1] = FSSLVersion.Minor;
			// The byte cast keeps only the low eight bits of the cookie length.
			Buffer[2] = (byte) (((Cookie != null) ? ((Array)Cookie).Length : 0));
			SBUtils.__Global.SBMove(Cookie, 0 , Buffer, 3 , (((Cookie != null) ? ((Array)Cookie).Length : 0)) - 0);
			TLS1SendOnHandshakeLayer(3, Buffer);
			SBUtils.__Global.ReleaseArray(ref Buffer);
			SBUtils.__Global.ReleaseArray(ref Cookie);
		}

		/// <summary>
		/// Processes one received record whose type is already in FRecordContentType; Size is the
		/// used length of Buffer, and DTLSEpoch and DTLSSeqNum come from the DTLS header for MAC
		/// checking and the replay window. On a bad decryption, MAC or padding, TLS sends a fatal
		/// alert and closes, while DTLS just drops the record.
		/// </summary>
		protected internal void TLS1ParseOnRecordLayer(byte[] Buffer, int Size, int DTLSEpoch, long DTLSSeqNum)
		{
			byte[] buf = default(byte[]);
			byte[] newBuf = default(byte[]);
			
			int newSize;
			TSBEncryptAlgorithm enc; int blockSize; int macSize; bool aead;
			// With FSecureHandshake set and a state other than ssClientHelloReceived, the record
			// is decoded with PrevCipherSuite's algorithm, MAC size, block size and AEAD flag;
			// otherwise the current CipherSuite applies.
			if (FSecureHandshake && (FServerState != TSBServerState.ssClientHelloReceived))
			{
				enc = FTLS1SecureParams.PrevCipherSuite.EncryptAlgorithm;
				macSize = FTLS1SecureParams.PrevCipherSuite.RealHashSize;
				blockSize = FTLS1SecureParams.PrevCipherSuite.BlockSize;
				aead = FTLS1SecureParams.PrevCipherSuite.AEADCipher;
			}
			else
			{
				enc = FTLS1SecureParams.CipherSuite.EncryptAlgorithm;
				macSize = FTLS1SecureParams.CipherSuite.RealHashSize;
				blockSize = FTLS1SecureParams.CipherSuite.BlockSize;
				aead = FTLS1SecureParams.CipherSuite.AEADCipher;
			}
			try {
				buf = Buffer;
				// newBuf starts as a full copy so the unprotected branch can dispatch it
				// unchanged; buf aliases Buffer until replaced, which the finally block relies on
				// to avoid releasing the caller's array.
				newBuf = SBUtils.__Global.CloneArray(Buffer);
				newSize = ((Buffer != null) ? ((Array)Buffer).Length : 0);
				
				/* NOTE: skip decryption and verification for un-secure handshake calls, 
				and for DTLS when the previous session is not encrypted */
				
				if ((!((FServerState == TSBServerState.ssClientHelloReceived) || (FServerState == TSBServerState.ssServerFinishedReceived)) || FSecureHandshake) && (!FUseDTLS || (DTLSEpoch != 0))) {
					// Working copy trimmed to Size; decryption may shrink Size through the ref
					// argument.
					buf = SBUtils.__Global.Copy(Buffer, 0 , (int) (Size));
					bool isDecrypted;
					if (enc != TSBEncryptAlgorithm.eaNULL)
					{
						// The last argument flags a DTLS record whose epoch differs from
						// FTLS1ClientEpoch.
						isDecrypted = TLS1Decrypt(FRecordContentType, ref buf, ref Size, (FUseDTLS && (DTLSEpoch != FTLS1ClientEpoch)));
					}
					else {
						isDecrypted = true;
					}
					
					bool isValidMAC = false;
					bool isPaddingValid = false;
					// Versions 8 and 16 carry an explicit IV of blockSize bytes before the data
					// for non-AEAD suites; it is stripped here before the MAC check.
					bool explicitIV = (FVersion == 8) || (FVersion == 16);
					if (explicitIV && !aead)
					{
						if (blockSize <= Size)
						{
							// For example, with a 16-byte block and Size 64, newBuf receives the
							// last 48 bytes.
							newBuf = SBUtils.__Global.CloneArray(buf, blockSize, Size - blockSize);
							newSize = Size - blockSize;
						}
						else
						{
							newSize = 0;
						}
					}
					else
					{
						newBuf = buf;
						newSize = Size;
						if (aead)
						{
							// AEAD decryption authenticates the record itself, so the MAC and
							// padding flags are set to valid.
							isValidMAC = true;
							isPaddingValid = true;
						}
					}
					
					SBUtils.__Global.SetLength(ref newBuf, newSize);
					if (!aead) {
						// The replay window advances only for records whose MAC passed; the second
						// argument marks a record from the epoch just before the current client
						// epoch.
						isValidMAC = TLS1VerifyMAC(newBuf, FRecordContentType, DTLSEpoch, DTLSSeqNum);
						if (FUseDTLS && isValidMAC) {
							DTLSUpdatePacketWindow(DTLSSeqNum, (DTLSEpoch == FTLS1ClientEpoch - 1));
						}

						int padLen;
						// For block ciphers the last plaintext byte is the padding length and each
						// of the padLen bytes before it must equal it; RC4 and NULL have no
						// padding, so padLen is -1 to cancel the length byte subtracted below.
						if ((enc != TSBEncryptAlgorithm.eaRC4) && (enc != TSBEncryptAlgorithm.eaNULL)) 
						{
							if ((Size > 0) && (Size <= ((buf != null) ? ((Array)buf).Length : 0)))
							{
								padLen = buf[Size - 1];
							}
							else
							{
								// With no usable last byte, padLen equals Size so the padLen <
								// Size test fails.
								padLen = Size;
							}
							if ((Size > 0) && (padLen < Size)) 
							{
								isPaddingValid = true;
								int stop = (padLen - 1) + 1 - 1;
								for (int x = 0; x <= stop; x++)
								{
									if ((buf[Size - x - 2] != padLen))
									{
										isPaddingValid = false;
									}
								}
							}
							else
							{
								isPaddingValid = false;
							}
						}
						else {
							isPaddingValid = true;
							padLen = -1;
						}
						
						// Strips MAC, padding and the length byte: Size 64, macSize 20 and padLen
						// 3 give 64 - 20 - 3 - 1 = 40, and with a 16-byte explicit IV the payload
						// is 24 bytes.
						Size = Size - macSize - padLen - 1;
						if (explicitIV)
						{
							newSize = Size - blockSize;
						}
						else {
							newSize = Size;
						}
						
						// Clamps negative results from short or malformed records so SetLength
						// never receives a negative length.
						if (newSize < 0) 
						{
							newSize = 0;
						}
						
						SBUtils.__Global.SetLength(ref newBuf, newSize);
					}
					else {
						if (FUseDTLS) {
							DTLSUpdatePacketWindow(DTLSSeqNum, (DTLSEpoch == FTLS1ClientEpoch - 1));
						}
					}
					
					// All three flags must hold, and any failure is reported as bad_record_mac
					// without saying which check failed.
					if (((!isDecrypted || !isValidMAC) || !isPaddingValid)) 
					{
						if (!FUseDTLS)
						{
							// fatal, bad_record_mac
							TLS1SendServerAlert(2, 20);
							DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adBadRecordMac), true, false);
							DoCloseConnection(TSBCloseReason.crError);
							FError = true;
						}

						// Failed DTLS records are dropped without an alert and without advancing
						// FClientSeqNum.
						return;
					}
					
					// now perform decompression
					if (FCompressionAlgorithm != TSBCompressionAlgorithm.caNone) 
					{
						if (FCompressionAlgorithm == TSBCompressionAlgorithm.caDeflate) 
						{
							// FDecompressionResult is cleared first because TLS1Decompress fills
							// it; its copy then replaces newBuf and newSize.
							SBUtils.__Global.SetLength(ref FDecompressionResult, 0);
							if (!TLS1Decompress(newBuf))
							{
								// fatal, decompression_failure
								TLS1SendServerAlert(2, 30);
								DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adDecompressionFailure), true, false);
								DoCloseConnection(TSBCloseReason.crError);
								FError = true;
								return;
							}

							newBuf = SBUtils.__Global.CloneArray(FDecompressionResult);
							newSize = (FDecompressionResult != null) ? ((Array)FDecompressionResult).Length : 0;
						}
					}
				}
				else {
					// Plaintext DTLS records still advance the replay window.
					if (FUseDTLS) {
						DTLSUpdatePacketWindow(DTLSSeqNum, (DTLSEpoch == FTLS1ClientEpoch - 1));
					}
				}

				switch (FRecordContentType)
				{
					case 20: // change cipher spec
						if (FUseDTLS)
						{
							// A DTLS ChangeCipherSpec is acted on only when it arrives in the
							// current client epoch; copies in other epochs are ignored.
							if (FTLS1ClientEpoch == DTLSEpoch) {
								DTLSParseOnChangeCipherSpecLayer(newBuf, 0 , newSize);								
							}
						}
						else
						{
							TLS1ParseOnChangeCipherSpecLayer();
						}
						break;
					case 21: // alert
						TLS1ParseOnAlertLayer(newBuf);
						break;
					case 22: // handshake
						if (FUseDTLS)
						{
							DTLSParseOnHandshakeLayer(newBuf, 0 , newSize);
						}
						else
						{
							TLS1ParseOnHandshakeLayer(newBuf);
						}
						break;
					case 23: // application data
						if (FUseDTLS)
						{
							// Application data from the client stops the DTLS retransmission timer
							// before the data is delivered.
							DTLSStopRetransmissionTimer();
						}
						
						TLS1ParseOnApplicationDataLayer(newBuf);
						break;
					case 24: // heartbeat
						if (!FUseDTLS)
						{
							TLS1ParseOnHeartbeatLayer(newBuf);
						}
						else
						{
							DTLSParseOnHeartbeatLayer(newBuf);
						}
						break;
				}
				// Counts each dispatched record; when TLS1ParseOnChangeCipherSpecLayer resets it
				// to -1 during dispatch, this increment leaves it at 0 for the first record under
				// the new keys.
				FClientSeqNum++;
			}
			finally
			{
				// buf is released only when it was replaced by a copy, never when it is still the
				// caller's Buffer.
				if (buf != Buffer) 
				{
					SBUtils.__Global.ReleaseArray(ref buf);
				}
				
				SBUtils.__Global.ReleaseArray(ref newBuf);
			}
		}

		/// <summary>
		/// Moves the client direction to new keys. For DTLS the replay window is saved and reset
		/// and the client epoch advances; with FSecureHandshake the server's own ChangeCipherSpec
		/// is sent and keys are calculated here. Without renegotiation the keys are installed,
		/// FClientSeqNum becomes -1 so the caller's increment makes it 0, and the TLS server
		/// counter restarts at 0 while the DTLS one is left alone.
		/// </summary>
		protected internal void TLS1ParseOnChangeCipherSpecLayer()
		{
			if (FUseDTLS) 
			{
				DTLSSavePacketWindow();
				DTLSResetPacketWindow();
				FTLS1ClientEpoch++;
			}
			
			if (FSecureHandshake) 
			{
				TLS1SendServerChangeCipherSpec();
				TLS1CalculateKeys();
			}
			
			if (!FRenegotiating && !FStatelessRenegotiating) 
			{
				TLS1InitializeKeys();
				FClientSeqNum = -1;
				if (!FUseDTLS)
				{
					FServerSeqNum = 0;
				}
			}
			
			FServerState = TSBServerState.ssClientChangeCipherSpecReceived;
		}

		/// <summary>
		/// Alerts are two bytes, level then description. A record shorter than that is reported as
		/// bad_record_mac without sending an alert. Level 2 reports the error and closes; otherwise
		/// description 0 closes normally and any other warning is only reported, leaving the
		/// connection open.
		/// </summary>
		protected internal void TLS1ParseOnAlertLayer(byte[] Buffer)
		{
			int bufSize;
			bufSize = ((Buffer != null) ? ((Array)Buffer).Length : 0);
			
			// check packet length
			if (bufSize < 2) 
			{
				DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adBadRecordMac), true, false);
				DoCloseConnection(TSBCloseReason.crError);
				FError = true;
				return;
			}
			
			// notify user, close connection if required
			if (Buffer[0] == 2) 
			{
				DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.__Global.ConvertSSLError(Buffer[1])), true, true);
				DoCloseConnection(TSBCloseReason.crError);
				FError = true;
			}
			else
			{
				if (Buffer[1] == 0)
				{
					DoCloseConnection(TSBCloseReason.crClose);
				}
				else
				{
					DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.__Global.ConvertSSLError(Buffer[1])), false, true);
				}

			}
		}

		protected internal void TLS1ParseOnApplicationDataLayer(byte[] Buffer)
		{
			// Application data is passed unchanged to DoData.
			DoData(Buffer);
		}

		/// <summary>
		/// Checks the client's 12-byte verify data against the digest calculated for the client end
		/// point. Without renegotiation flags, the client Finished is then added to the transcript,
		/// followed by an optional session ticket, the server ChangeCipherSpec and the server
		/// Finished. With FRenegotiating or FStatelessRenegotiating set, nothing is sent here; the
		/// certificate policy is checked and the connection is reported open.
		/// </summary>
		protected internal void TLS1ParseClientFinished(byte[] Buffer)
		{
			byte[] finishedCheck = default(byte[]);
			byte[] handshakeType = null;
			SBUtils.__Global.SetLength(ref handshakeType, 4);
			int bufSize;
			bufSize = ((Buffer != null) ? ((Array)Buffer).Length : 0);

			try
			{
				// Fewer than 12 bytes cannot hold the verify data.
				if (bufSize < 12) 
				{
					DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adHandshakeFailure), true, false);
					DoCloseConnection(TSBCloseReason.crError);
					FError = true;
					return;
				}
				
				finishedCheck = TLS1CalculateFinishedDigest(TSBEndPoint.epClient);

				// Only the first 12 bytes are compared, so trailing bytes are ignored; a mismatch
				// sends a fatal illegal_parameter alert.
				if (!SBUtils.__Global.CompareMem(finishedCheck, 0, Buffer, 0, 12)) 
				{
					// fatal, illegal_parameter
					TLS1SendServerAlert(2, 47);
					DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adIllegalParameter), true, false);
					DoCloseConnection(TSBCloseReason.crError);
					return;
				}
				FLastClientVerify = finishedCheck;
				
				if (!FRenegotiating && !FStatelessRenegotiating) 
				{
					if (!FUseDTLS) {
						// The body arrives without its handshake header, so the header (type 20,
						// 24-bit length 12) is rebuilt and hashed with the body before the server
						// Finished is derived.
						handshakeType[0] = 20; // finished
						handshakeType[1] = 0;
						handshakeType[2] = 0;
						handshakeType[3] = 12;				

						FHandshakeMD5.Update(handshakeType);
						FHandshakeSHA1.Update(handshakeType);

						FHandshakeMD5.Update(Buffer);
						FHandshakeSHA1.Update(Buffer);

						AddToHandshakeBuffer(handshakeType, 0 , 4);
						AddToHandshakeBuffer(Buffer, 0 , bufSize);
					}
					else
					{
						int offset;
						// For DTLS the cached raw message is hashed instead; with option bit 2
						// set, the first 12 bytes of the cache are skipped.
						if ((Options & 2) == 2) 
						{
							offset = 12;
						}
						else {
							offset = 0;
						}
						
						FHandshakeMD5.Update(FDTLSHandshakeCache, offset , ((FDTLSHandshakeCache != null) ? ((Array)FDTLSHandshakeCache).Length : 0) - offset);
						FHandshakeSHA1.Update(FDTLSHandshakeCache, offset , ((FDTLSHandshakeCache != null) ? ((Array)FDTLSHandshakeCache).Length : 0) - offset);
						AddToHandshakeBuffer(FDTLSHandshakeCache, offset , ((FDTLSHandshakeCache != null) ? ((Array)FDTLSHandshakeCache).Length : 0) - offset);
					}
					// Stops if any earlier step set FError.
					if (FError)
					{
						return;
					}
					

					// if both sides support session tickets
					if((FExtensions.StatelessTLS && FPeerExtensions.StatelessTLS) && (FSessionPool!=null))
						TLS1SendNewSessionTicket();

					// send change cipher spec
					if (!FSecureHandshake) 
					{
						// With FSecureHandshake, ChangeCipherSpec was already sent when the
						// client's ChangeCipherSpec arrived, so it is not repeated.
						TLS1SendServerChangeCipherSpec();
					}
					if (FError)
					{
						return;
					}

					// derive and send our FINISHED message
					TLS1SendServerFinished();
				}
				else 
				{
					// With alRequireCert, finishing without a received client certificate is a
					// handshake failure.
					if (ClientAuthentication && (AuthenticationLevel == TSBAuthenticationLevel.alRequireCert) && 
						!FClientCertReceived) 
					{
						DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adHandshakeFailure), true, false);
						DoCloseConnection(TSBCloseReason.crError);
						FError = true;
						return;
					}

					// make up the connection info 
					short ver;
					// Minor version 3 maps to 16, 2 to 8 and anything else to 4, the same codes
					// tested for explicit IVs when parsing records.
					if (FSSLVersion.Minor == 3)
						ver = (short)16;
					else if (FSSLVersion.Minor == 2)
						ver = (short)8;
					else
						ver = (short)4;
					(FConnectionInfo as TElServerSSLConnectionInfo).Initialize2(ver, __Global.TLS1Suites[(FTLS1SecureParams.CipherSuite.Index)], FLastChain, FClientCerts, GetSessionID(), FRenegotiating, FECParams.Curve);
					DoOpenConnection();
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref finishedCheck);
				SBUtils.__Global.ReleaseArray(ref handshakeType);
			}
		}

		/// <summary>
		/// Wraps a body in a record header and sends it. TLS headers are 5 bytes: type, 0x03, minor
		/// version and a 16-bit length, so 300 bytes gives 0x01 0x2C. DTLS headers are 13 bytes
		/// with major version, 16-bit epoch and 48-bit sequence number, using FPrevServerSeqNum
		/// when Epoch is not the current server epoch.
		/// </summary>
		protected internal void TLS1SendOnRecordLayer(int ContentType, byte[] Buffer, int Epoch)
		{
			byte[] headerBuffer = null;
			int bufSize;
			long seqNum;
			byte[] tmpBuf = null;
			bufSize = ((Buffer != null) ? ((Array)Buffer).Length : 0);

			// check if buffer is too long, & if so - split it
			if (!((FServerState == TSBServerState.ssApplicationDataTransfer) || (FServerState == TSBServerState.ssClientChangeCipherSpecReceived))
				&& (bufSize > FMaxFragmentLength) && !FSecureHandshake) 
			{
				// Outside ssApplicationDataTransfer and ssClientChangeCipherSpecReceived,
				// plaintext bodies over FMaxFragmentLength are split by TLS1SendFragmented instead
				// of sent as one record.
				TLS1SendFragmented((byte) ContentType, Buffer, SBUtils.__Global.EmptyArray(), false);
				return;
			}

			if (!FUseDTLS) 
			{
				// create one
				SBUtils.__Global.SetLength(ref headerBuffer,5);
				headerBuffer[0] = (byte)ContentType;
				headerBuffer[1] = Convert.ToByte(0x03);
				headerBuffer[2] = FSSLVersion.Minor;
				headerBuffer[3] = (byte)((bufSize >> 8) & 0xFF);
				headerBuffer[4] = (byte)(bufSize & 0xFF);

				// send it
				SBUtils.__Global.SetLength(ref tmpBuf,bufSize + 5);
				SBUtils.__Global.SBMove(headerBuffer,0 , tmpBuf,0 , 5);
				SBUtils.__Global.SBMove(Buffer,0 , tmpBuf,5 , bufSize);
				DoSend(tmpBuf);
			}
			else
			{
				// NOTE: Sequence number is written in the record layer header	

				if (Epoch == FTLS1ServerEpoch) 
				{
					seqNum = FServerSeqNum;
				}
				else 
				{
					seqNum = FPrevServerSeqNum;
				}
				
				SBUtils.__Global.SetLength(ref headerBuffer, 13 + bufSize);

				headerBuffer[0] = (byte)ContentType;
				headerBuffer[1] = FSSLVersion.Major;
				headerBuffer[2] = FSSLVersion.Minor;
				headerBuffer[3] = (byte)((Epoch >> 8) & 0xFF);
				headerBuffer[4] = (byte)(Epoch & 0xFF);
				headerBuffer[5] = (byte)((seqNum >> 40) & 0xFF);
				headerBuffer[6] = (byte)((seqNum >> 32) & 0xFF);
				headerBuffer[7] = (byte)((seqNum >> 24) & 0xFF);
				headerBuffer[8] = (byte)((seqNum >> 16) & 0xFF);
				headerBuffer[9] = (byte)((seqNum >> 8) & 0xFF);
				headerBuffer[10] = (byte)(seqNum & 0xFF);
				headerBuffer[11] = (byte)(bufSize >> 8);
				headerBuffer[12] = (byte)(bufSize & 0xFF);

				// send it
				SBUtils.__Global.SBMove(Buffer, 0 , headerBuffer, 13 , bufSize);

				DoSend(headerBuffer);

			}

			// The counter used for the header advances after sending; TLS always uses
			// FServerSeqNum.
			if (!FUseDTLS)
			{
				FServerSeqNum++;
			}
			else if (Epoch == FTLS1ServerEpoch) 
			{
				FServerSeqNum++;
			}
			else 
			{
				FPrevServerSeqNum++;
			}
			
			SBUtils.__Global.ReleaseArray(ref tmpBuf);
			SBUtils.__Global.ReleaseArray(ref headerBuffer);
		}

		/// <summary>
		/// Two-part form that sends a header plus body, or data plus MAC, as one record without a
		/// separate join by the caller. Nothing is sent once FError is set. Only the 5-byte TLS
		/// header is written; Epoch selects which counter advances.
		/// </summary>
		protected internal void TLS1SendOnRecordLayer(int ContentType, byte[] Buffer1, byte[] Buffer2, int Epoch)
		{
			byte[] headerBuffer = null;
			int bufSize1, bufSize2;
			byte[] tmpBuf = null;
			if (FError)
			{
				return;
			}

			bufSize1 = ((Buffer1 != null) ? ((Array)Buffer1).Length : 0);
			bufSize2 = ((Buffer2 != null) ? ((Array)Buffer2).Length : 0);

			// check if buffer is too long, & if so - split it
			if (!((FServerState == TSBServerState.ssApplicationDataTransfer) || (FServerState == TSBServerState.ssClientChangeCipherSpecReceived))
				&& (bufSize1 + bufSize2 > FMaxFragmentLength) && !FSecureHandshake) 
			{
				TLS1SendFragmented((byte) ContentType, Buffer1, Buffer2, false);
				return;
			}
			
			// create one
			SBUtils.__Global.SetLength(ref headerBuffer, 5);
			headerBuffer[0] = (byte)ContentType;
			headerBuffer[1] = Convert.ToByte(0x03);
			headerBuffer[2] = FSSLVersion.Minor;
			headerBuffer[3] = (byte)((bufSize1 + bufSize2 >> 8) & 0xFF);
			headerBuffer[4] = (byte)((bufSize1 + bufSize2) & 0xFF);

			// send it
			SBUtils.__Global.SetLength(ref tmpBuf,5 + bufSize1 + bufSize2);
			SBUtils.__Global.SBMove(headerBuffer, 0 , tmpBuf, 0 , 5);
			SBUtils.__Global.SBMove(Buffer1, 0 , tmpBuf, 5 , (((Buffer1 != null) ? ((Array)Buffer1).Length : 0)) - 0);
			SBUtils.__Global.SBMove(Buffer2, 0 , tmpBuf, 5 + (((Buffer1 != null) ? ((Array)Buffer1).Length : 0)) , (((Buffer2 != null) ? ((Array)Buffer2).Length : 0)) - 0);
			DoSend(tmpBuf);
			if (!FUseDTLS)
			{
				FServerSeqNum++;
			}
			else if (Epoch == FTLS1ServerEpoch) 
			{
				FServerSeqNum++;
			}
			else 
			{
				FPrevServerSeqNum++;
			}
			
			SBUtils.__Global.ReleaseArray(ref tmpBuf);
			SBUtils.__Global.ReleaseArray(ref headerBuffer);
		}

		/// <summary>
		/// Frames a handshake message with its type and 24-bit length. DTLS messages go to
		/// DTLSScheduleHandshakeMessage and nothing else happens here.
		/// </summary>
		protected internal void TLS1SendOnHandshakeLayer(int HandshakeType, byte[] Buffer)
		{
			byte[] headerBuffer = null;
			byte[] tmpBuf = null;
			if (FUseDTLS)
			{
				DTLSScheduleHandshakeMessage(HandshakeType, Buffer, 0 ,
				                             (Buffer != null) ? ((Array)Buffer).Length : 0);
				
				return;
			}
			
			int size;
			size = ((Buffer != null) ? ((Array)Buffer).Length : 0);
			
			// Finished carries exactly 12 bytes of verify data after the header and is always sent
			// encrypted; it joins the transcript only when a renegotiation flag is set.
			if (HandshakeType == 20) { // finished
				SBUtils.__Global.SetLength(ref tmpBuf, 12 + 4);
				tmpBuf[0] = (byte) HandshakeType;
				tmpBuf[1] = (byte) ((size >> 16) & 0xFF);
				tmpBuf[2] = (byte) ((size >> 8) & 0xFF);
				tmpBuf[3] = (byte) (size & 0xFF);
				SBUtils.__Global.SBMove(Buffer,0 , tmpBuf,4 , 12);
				if (FRenegotiating || FStatelessRenegotiating)
				{
					FHandshakeMD5.Update(tmpBuf, 0 , 16);
					FHandshakeSHA1.Update(tmpBuf, 0 , 16);
					AddToHandshakeBuffer(tmpBuf,0 , 16);
				}

				TLS1SendEncrypted((byte) 22, tmpBuf, 0);
			}
			else 
			{
				// create a handshake message header
				SBUtils.__Global.SetLength(ref headerBuffer, 4);
				headerBuffer[0] = (byte) HandshakeType;
				headerBuffer[1] = (byte) ((size >> 16) & 0xFF);
				headerBuffer[2] = (byte) ((size >> 8) & 0xFF);
				headerBuffer[3] = (byte) (size & 0xFF);

				// note the HELLO_REQUEST packet isn't to be hashed
				if (HandshakeType != 0) 
				{
					FHandshakeMD5.Update(headerBuffer);
					FHandshakeSHA1.Update(headerBuffer);

					FHandshakeMD5.Update(Buffer);
					FHandshakeSHA1.Update(Buffer);
					AddToHandshakeBuffer(headerBuffer, 0 , 4);
					AddToHandshakeBuffer(Buffer, 0 , size);
				}

				// Before a secure handshake, messages go out in plaintext as header plus body;
				// otherwise both parts are joined and encrypted for epoch 0.
				if (!FSecureHandshake) 
				{
					TLS1SendOnRecordLayer(22, headerBuffer, Buffer, 0);
				}
				else 
				{
					TLS1SendEncrypted((byte) 22, headerBuffer, Buffer, 0);
				}
			}
			
			SBUtils.__Global.ReleaseArray(ref tmpBuf);
			SBUtils.__Global.ReleaseArray(ref headerBuffer);
		}

		/// <summary>
		/// Protects one record body and sends it. Oversized bodies are fragmented; deflate
		/// compression then replaces Buffer with FCompressionResult; non-AEAD suites get a MAC over
		/// the epoch's sequence number; the result is encrypted, or for the NULL cipher sent as
		/// body plus MAC. The suite is chosen from FSecureHandshake as on the receive side.
		/// </summary>
		protected internal void TLS1SendEncrypted(byte ContentType, byte[] Buffer, int Epoch)
		{
			byte[] macBuf = null; 
			byte[] encBuf = null;
			int bufSize;
			int maclen = 0;
			int encLen = 0;
			TSBEncryptAlgorithm encAlg;
			long seqNum;
			bool applyPadding;
			bool aead;
			if (FSecureHandshake) 
			{
				encAlg = FTLS1SecureParams.PrevCipherSuite.EncryptAlgorithm;
				aead = FTLS1SecureParams.PrevCipherSuite.AEADCipher;
			}
			else {
				encAlg = FTLS1SecureParams.CipherSuite.EncryptAlgorithm;
				aead = FTLS1SecureParams.CipherSuite.AEADCipher;
			}
			bufSize = ((Buffer != null) ? ((Array)Buffer).Length : 0);
			if (bufSize > FMaxFragmentLength)
			{
				TLS1SendFragmented(ContentType, Buffer, SBUtils.__Global.EmptyArray(), true);
				return;
			}
			
			if (FCompressionAlgorithm != TSBCompressionAlgorithm.caNone) 
			{
				if (FCompressionAlgorithm == TSBCompressionAlgorithm.caDeflate) 
				{
					SBUtils.__Global.SetLength(ref FCompressionResult, 0);
					if (!TLS1Compress(Buffer))
					{
						// fatal, internal_error
						TLS1SendServerAlert(2, 80);
						DoError(73733, true, false);
						DoCloseConnection(TSBCloseReason.crError);
						FError = true;
						return;
					}
					Buffer = FCompressionResult;
				}
			}

			if(!FUseDTLS)
			{
				seqNum = FServerSeqNum;
			}
			else if (Epoch == FTLS1ServerEpoch) 
			{
				seqNum = FServerSeqNum;
			}
			else 
			{
				seqNum = FPrevServerSeqNum;
			}
			
			// Padding is requested only for DTLS records in an epoch other than the current server
			// epoch.
			applyPadding = FUseDTLS && (Epoch != FTLS1ServerEpoch);

            if (!aead)
            {
				// macBuf gets 64 bytes as room for the MAC; maclen is passed by reference so
				// TLS1CalculateMAC can set the used length.
				maclen = 64;
                SBUtils.__Global.SetLength(ref macBuf, maclen);
                TLS1CalculateMAC(Buffer, ContentType, TSBEndPoint.epServer, ref macBuf, ref maclen, Epoch, seqNum);
            }
            else
            {
				maclen = 0;
                SBUtils.__Global.SetLength(ref macBuf, 0);
            }

			if (encAlg != TSBEncryptAlgorithm.eaNULL) 
			{
				TLS1Encrypt(ContentType, Buffer, macBuf, ref encBuf, ref encLen, applyPadding, Epoch);
				SBUtils.__Global.SBMove(encBuf, 0 , FOutBuffer, 0, encLen);
				TLS1SendOnRecordLayer(ContentType, encBuf, Epoch);
				SBUtils.__Global.ReleaseArray(ref encBuf);
			}
			else 
			{
				TLS1SendOnRecordLayer(ContentType, Buffer, macBuf, Epoch);
			}
		}

		/// <summary>
		/// Joins both parts and sends them through the single-buffer overload, so fragmentation,
		/// compression and MAC apply to the combined body.
		/// </summary>
		protected internal void TLS1SendEncrypted(byte ContentType, byte[] Buffer1, byte[] Buffer2, int Epoch)
		{
			byte[] tmpBuf = null;
			int bufSize1, bufSize2;
			bufSize1 = ((Buffer1 != null) ? ((Array)Buffer1).Length : 0);
			bufSize2 = ((Buffer2 != null) ? ((Array)Buffer2).Length : 0);
			SBUtils.__Global.SetLength(ref tmpBuf, bufSize1 + bufSize2);
			SBUtils.__Global.SBMove(Buffer1,0 , tmpBuf,0 , bufSize1);
			SBUtils.__Global.SBMove(Buffer2,0 , tmpBuf,bufSize1 , bufSize2);
			TLS1SendEncrypted(ContentType, tmpBuf, Epoch);
			SBUtils.__Global.ReleaseArray(ref tmpBuf);
		}
	}
}
