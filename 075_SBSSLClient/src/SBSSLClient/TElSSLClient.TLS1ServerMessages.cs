/*
 * Processes the handshake messages a TLS or DTLS client receives from the server, and decrypts and
 * checks the MAC of incoming records. ServerHello parsing checks the version, stores the server
 * random, session ID, cipher suite and extensions, runs the renegotiation-info check, and only
 * then sets FTLS1State. ServerHelloDone sends the client's whole answering flight. ServerFinished
 * checks the server's verify data and opens the connection. FRenegotiating, FKeyAvailable,
 * FSecureHandshake and the saved verify data are shared across these steps. Record decryption
 * picks the cipher object by DTLS epoch, then uses the ChaCha20-Poly1305, GCM or plain path.
 */
using System;
using SBSymmetricCrypto;
using SBPoly1305;
using SBSSLCommon;
using static SBUtils.__Global;
using static SBSSLCommon.__Global;

namespace SBSSLClient {
   public partial class TElSSLClient {

      /// <summary>
      /// The body is read at fixed offsets: 2 version bytes, a 32-byte random at offset 2, the
      /// session ID length at 34, the ID at 35, two cipher suite bytes, one compression byte, then
      /// extensions. Every rejection sends a fatal alert, sets FNegotiationFailed, reports the
      /// error, closes the connection and returns before FTLS1State changes.
      /// </summary>
      protected internal void TLS1ParseServerHello(byte[] Buffer) {
         int Length = 0;
         byte[] buf = null;
         byte[] info = null;
         SetLength(ref info, 0);
         buf = Buffer;
         // Both version bytes must exist before they are read.
         if ((Buffer == null) || (Buffer.LongLength < 2)) {
            TLS1SendAlert(TSBAlertLevel.alFatal, TSBAlertDescription.adIllegalParameter);
            FNegotiationFailed = true;
            DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adIllegalParameter), true, false);
            DoCloseConnection(TSBCloseReason.crError);
            return;
         }
         FTLS1ServerVersion.Major = buf[0];
         FTLS1ServerVersion.Minor = buf[1];
         // Version 3.0 is refused with insufficient_security, not illegal_parameter.
         if ((FTLS1ServerVersion.Major == 3) && (FTLS1ServerVersion.Minor == 0)) {
            TLS1SendAlert(TSBAlertLevel.alFatal, TSBAlertDescription.adInsufficientSecurity);
            FNegotiationFailed = true;
            DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adInsufficientSecurity), true, false);
            DoCloseConnection(TSBCloseReason.crError);
            return;
         }
         // Over TLS only 3.1, 3.2 and 3.3 pass. Over DTLS the version must equal FDTLSVersionID
         // exactly.
         if ((!FUseDTLS && (FTLS1ServerVersion.Major != 3 || !(FTLS1ServerVersion.Minor == 1 || FTLS1ServerVersion.Minor == 2 || FTLS1ServerVersion.Minor == 3))) ||
            (FUseDTLS && ((FTLS1ServerVersion.Major != FDTLSVersionID.Major) || (FTLS1ServerVersion.Minor != FDTLSVersionID.Minor)))) {
            TLS1SendAlert(TSBAlertLevel.alFatal, TSBAlertDescription.adIllegalParameter);
            FNegotiationFailed = true;
            DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adIllegalParameter), true, false);
            DoCloseConnection(TSBCloseReason.crError);
            return;
         }
         FSSLVersion = FTLS1ServerVersion;

         // The minor version maps to a bit in FVersions: 1 to 4, 2 to 8, 3 to 16. The bit must be
         // enabled. For example, a 3.3 reply with bit 16 clear gets protocol_version. DTLS always
         // gives 8, whatever its minor value.
         if ((FTLS1ServerVersion.Minor == 1) && ((FVersions & 4) == 4)) {
            FVersion = 4;
         } else {
            if (((FTLS1ServerVersion.Minor == 2) && ((FVersions & 8) == 8)) || FUseDTLS) {
               FVersion = 8;
            } else {
               if ((FTLS1ServerVersion.Minor == 3) && ((FVersions & 16) == 16)) {
                  FVersion = 16;
               } else {
                  TLS1SendAlert(TSBAlertLevel.alFatal, TSBAlertDescription.adProtocolVersion);
                  FNegotiationFailed = true;
                  DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adProtocolVersion), true, false);
                  DoCloseConnection(TSBCloseReason.crError);
                  return;
               }
            }
         }

         // 35 bytes reach up to and including the session ID length byte.
         if (Buffer.LongLength < 35) {
            TLS1SendAlert(TSBAlertLevel.alFatal, TSBAlertDescription.adIllegalParameter);
            FNegotiationFailed = true;
            DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adIllegalParameter), true, false);
             DoCloseConnection(TSBCloseReason.crError);
             return;
         }
         SBMove(buf, 2, FTLS1ServerRandom, 0, 32);
         Length = buf[34];
         // 38 is 35 plus two cipher suite bytes plus one compression byte, so the buffer must hold
         // 38 + Length bytes. For example, a 32-byte ID needs at least 70.
         if ((Length > 32) || (Length > Buffer.Length - 38)) {
            TLS1SendAlert(TSBAlertLevel.alFatal, TSBAlertDescription.adIllegalParameter);
            FNegotiationFailed = true;
            DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adIllegalParameter), true, false);
            DoCloseConnection(TSBCloseReason.crError);
            return;
         }
         // Keeps the flag as it was before the session ID comparison, so the stateless-TLS branch
         // below can restore it.
         bool val = FRenegotiating;
         if (FRenegotiating) {
            // If the server returns a session ID other than the stored one, the abbreviated path
            // is dropped and the stored key is marked unavailable.
            if (!CompareMem(buf, 35, FTLS1SessionID, 0, Length)) {
               FRenegotiating = false;
               FKeyAvailable = false;
            }
         }

         SetLength(ref FTLS1SessionID, Length);
         SBMove(buf, 35, FTLS1SessionID, 0, Length);
         // TLS1GetCipherSuite sets FTLS1CurrentCipherSuite. The suite it picks must be enabled in
         // CipherSuites at its index.
         TLS1GetCipherSuite(buf[35 + Length], buf[36 + Length]);
         if (!CipherSuites[FTLS1CurrentCipherSuite.Index]) {
            TLS1SendAlert(TSBAlertLevel.alFatal, TSBAlertDescription.adIllegalParameter);
            FNegotiationFailed = true;
            DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adIllegalParameter), true, false);
            DoCloseConnection(TSBCloseReason.crError);
            return;
         }
         byte compressionAlgorithm = buf[37 + Length];
         // Only value 1 selects Deflate. Any other value leaves FCompressionAlgorithm as it was.
         if (compressionAlgorithm == 1) {
            FCompressionAlgorithm = TSBCompressionAlgorithm.caDeflate;
         }
         // Extensions are parsed only when bits 1 and 2 of Versions are both clear. The rest of
         // the buffer after the compression byte is passed on, and it may be empty.
         if ((Versions & 1) == 0 &&
             (Versions & 2) == 0) {
            TLS1ParseExtensions(Buffer, 38 + Length, Buffer.Length - 38 - Length);
         }
         // When both sides use StatelessTLS, the flag from before the ID check comes back. When
         // only the client does and the server sent no session ID, the abbreviated path is
         // abandoned.
         if (((FExtensions.StatelessTLS) && (FPeerExtensions.StatelessTLS))) {
            FRenegotiating = val;
         } else {
            if (FExtensions.StatelessTLS && FRenegotiating && !FPeerExtensions.StatelessTLS && (FTLS1SessionID == null || (FTLS1SessionID != null && FTLS1SessionID.Length == 0))) {
               FRenegotiating = false;
            }
         }
         if (!FRenegotiating) {
            FKeyAvailable = false;
         }
         if (FRenegotiationAttackPreventionMode == TSBRenegotiationAttackPreventionMode.rapmStrict ||
             FRenegotiationAttackPreventionMode == TSBRenegotiationAttackPreventionMode.rapmAuto)
         {
            // The check passes only in these cases. In secure renegotiation, the peer's info must
            // be exactly 24 bytes: the 12 saved client verify bytes, then the 12 saved server
            // verify bytes. In an initial handshake, the extension must be empty. In auto mode
            // only, the extension may be absent. Strict mode fails without it.
            bool attackMitigated = false;
            if (FPeerExtensions.RenegotiationInfo.Enabled) {
               info = FPeerExtensions.RenegotiationInfo.Info;
               if (FSecureHandshake) {
                  if ((info != null) && (info.Length == 24) && (FLastClientVerify != null) && (FLastClientVerify
                      .Length == 12) && (FLastServerVerify != null) && (FLastServerVerify.Length == 12) && CompareMem(info, 0, FLastClientVerify, 0, 12) &&
                     CompareMem(info, 12, FLastServerVerify, 0, 12)) {
                     attackMitigated = true;
                  }
               } else {
                  if ((info == null) || (info.Length == 0)) {
                     attackMitigated = true;
                  }
               }
            } else {
               if (FRenegotiationAttackPreventionMode == TSBRenegotiationAttackPreventionMode.rapmAuto)
               {
                  attackMitigated = true;
               }
            }

            if (!attackMitigated) {
               TLS1SendAlert(TSBAlertLevel.alFatal, TSBAlertDescription.adHandshakeFailure);
               FNegotiationFailed = true;
               DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adHandshakeFailure), true, false);
               DoCloseConnection(TSBCloseReason.crError);
               return;
            }
         }
         // This state is reached only after every check above has passed.
         FTLS1State = TSSL3State.st3ServerHelloReceived;
      }

      /// <summary>
      /// Chooses the parser from the key exchange of the suite picked in ServerHello. RSA is parsed
      /// here only for exportable suites. Any algorithm not listed leaves the message unread.
      /// </summary>
      protected internal void TLS1ParseServerKeyExchange(byte[] Buffer)
      {
         if (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaDH ||
            FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaDHE ||
            FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaDHanon) {
            SSLParseDHEKeyExchange(Buffer);
         } else if (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaRSA &&
                    FTLS1CurrentCipherSuite.Exportable) {
            SSLParseRSAKeyExchange(Buffer);
         } else if (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaPSK ||
                  FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaGOSTPSK) {
            SSLParsePSKKeyExchange(Buffer);
         } else if (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaDHEPSK) {
            SSLParseDHEPSKKeyExchange(Buffer);
         } else if (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaECDHEPSK) {
            SSLParseECDHEPSKKeyExchange(Buffer);
         } else if (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaSRP) {
            SSLParseSRPKeyExchange(Buffer);
         } else if (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaECDH ||
                    FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaECDHE ||
                    FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaECDHAnon ||
                    FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaECMQV ||
                    FTLS1CurrentCipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaECMQVAnon) {
            SSLParseECKeyExchange(FTLS1CurrentCipherSuite.KeyExchangeAlgorithm, Buffer, true);
         }
      }

      /// <summary>
      /// The state is set first. The client's flight then goes out in a fixed order: certificate,
      /// key exchange, certificate verify, ChangeCipherSpec, Finished.
      /// </summary>
      protected internal void TLS1ParseServerHelloDone() {
         FTLS1State = TSSL3State.st3ServerHelloDoneReceived;
         bool sentUrl = FExtensions.ClientCertURLs.Enabled && FPeerExtensions.ClientCertURLs.Enabled;
         // With stateless TLS on both sides, a pending abbreviated handshake becomes a full one,
         // and the stored key is discarded.
         if (FRenegotiating && FExtensions.StatelessTLS && FPeerExtensions.StatelessTLS) {
            FRenegotiating = false;
            FKeyAvailable = false;
         }
         // A certificate message is sent only when one was requested and the key exchange is not
         // DH, NULL or SRP. The URL form is used when both sides enabled ClientCertURLs.
         if (FCertificateRequestReceived &&
             (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm != TSBKeyExchangeAlgorithm.kaDH) &&
             (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm != TSBKeyExchangeAlgorithm.kaNULL) &&
             (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm != TSBKeyExchangeAlgorithm.kaSRP)) {
            if (!sentUrl) {
               TLS1SendClientCertificate();
            } else {
               TLS1SendClientCertificateURLs();
            }
         }
         if (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm != TSBKeyExchangeAlgorithm.kaNULL) {
            TLS1SendClientKeyExchange();
         }
         // CertificateVerify follows only if there is something to prove: client certificates,
         // URLs, or a negotiated known certificate type. The same DH, NULL and SRP exclusions
         // apply.
         if ((FCertificateRequestReceived) &&
             (FClientCertificates.Count > 0 || sentUrl ||
              (FPeerExtensions.ClientCertificateType.Enabled && FPeerExtensions.ClientCertificateType.CertType != SBSSLConstants.TElSSLCertificateType.ctUnknown)) &&
             (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm != TSBKeyExchangeAlgorithm.kaDH) &&
             (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm != TSBKeyExchangeAlgorithm.kaNULL) &&
             (FTLS1CurrentCipherSuite.KeyExchangeAlgorithm != TSBKeyExchangeAlgorithm.kaSRP)) {
            TLS1SendCertificateVerify();
         }
         // ChangeCipherSpec must come before Finished, so that Finished goes out under the new
         // keys.
         TLS1SendChangeCipherSpec();
         TLS1SendClientFinished();
      }

      /// <summary>
      /// If DoRenegotiationRequest allows it, handshake buffers and the DTLS message sequence are
      /// reset and FSecureHandshake is set. The next ServerHello is then checked against the saved
      /// verify data.
      /// </summary>
      protected internal void TLS1ParseServerHelloRequest() {
         if (DoRenegotiationRequest()) {
            FSecureHandshake = true;
            FByteHandshakeBufferIndex = 0;
            FRenegotiating = false;
            FDTLSHandshakeMessageSeq = 0;
            // For DTLS the flight is opened before the ClientHello and flushed after it, so the
            // hello goes out as one retransmittable flight.
            if (FUseDTLS) {
               if (FDTLSRetransmissionTimer != null) {
                  FDTLSRetransmissionTimer.Interval = TimerValue;
               }
               DTLSInitFlight();
            }
            TLS1SendClientHello(false);
            if (FUseDTLS) {
               DTLSFlushFlight();
            }
         } else {
            // A refusal is only a warning-level alert. The connection is not closed here.
            TLS1SendAlert(TSBAlertLevel.alWarning, TSBAlertDescription.adNoRenegotiation);
            DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adNoRenegotiation), false, false);
         }
      }

      /// <summary>
      /// The received verify data must match the locally computed server Finished digest in both
      /// length and content. Otherwise decrypt_error is sent and the connection is closed.
      /// </summary>
      protected internal void TLS1ParseServerFinished(byte[] Buffer) {
         byte[] b1 = null;
         byte[] buf = null;
         try {
            SetLength(ref buf, 4);
            b1 = TLS1CalculateFinishedDigest(TSBRole.sServer);
            int bufferLen = (Buffer == null) ? 0 : Buffer.Length;
            int digestLen = (b1 == null) ? 0 : b1.Length;
            if ((bufferLen != digestLen) || (!CompareMem(b1, 0, Buffer, 0, digestLen))) {
               TLS1SendAlert(TSBAlertLevel.alFatal, TSBAlertDescription.adDecryptError);
               DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adDecryptError), true, false);
               DoCloseConnection(TSBCloseReason.crError);
               return;
            }
            // Kept for the renegotiation-info comparison in a later ServerHello.
            FLastServerVerify = CloneArray(b1);

            FTLS1State = TSSL3State.st3ServerFinishedReceived;
            FTLS1State = TSSL3State.st3EncryptedDataTransfer;
            FActive = true;
            // On the abbreviated path the server's Finished comes first. It is added to the
            // handshake hash before the client builds its own Finished.
            if (FRenegotiating) {
               if (!FUseDTLS) {
                  // Builds the 4-byte handshake header again: type 0x14 and a 24-bit length of 12.
                  // It goes in front of the 12 verify bytes.
                  buf[0] = 0x14; buf[1] = 0; buf[2] = 0; buf[3] = 0x0C;
                  TLS1AddToHash(buf);
                  TLS1AddToHash(Buffer);
               } else {
                  int start;
                  // With Options bit 2 set, the first 12 bytes of the cached DTLS message are left
                  // out of the hash.
                  if ((Options & 2) == 2) {
                     start = 12;
                  } else {
                     start = 0;
                  }
                  TLS1AddToHash(CloneArray(FDTLSHandshakeCache, start, FDTLSHandshakeCache.Length - start));
               }
               TLS1SendChangeCipherSpec();
               TLS1SendClientFinished();
               DoOpenConnectionInternal();
            } else {
               DoOpenConnectionInternal();
            }
            if (FUseDTLS && FDTLSRetransmissionTimer != null) {
               FDTLSRetransmissionTimer.Interval = 10000;
            }
         } finally {
            ReleaseArray(ref b1);
            ReleaseArray(ref buf);
         }
      }

      /// <summary>
      /// Decrypts one record body from InBuffer into OutBuffer, and sets Len to the plaintext
      /// length. Returns false on short input or authentication failure.
      /// </summary>
      protected internal bool TLS1DecryptRecord(TSSL3ContentType ContentType, byte[] InBuffer, ref byte[] OutBuffer, ref int Len) {
         bool result = true;
         SBSymmetricCrypto.TElSymmetricCrypto scr;
         byte[] b1 = null;
         byte[] b128 = null;
         byte[] b16 = new byte[16];
         byte[] tempBuf = null;
         int msgLen;

         byte[] aBuf = null;

         SetLength(ref b1, 0);
         SetLength(ref b128, 0);

         try {
            // DTLS records may arrive from the current epoch, which uses FInputCrypto, or from the
            // one before, which uses FPrevInputCrypto. Any other epoch reports error 73734 and
            // closes the connection.
            if (FUseDTLS) {
               if (FTLS1LastPacketEpoch == FTLS1ServerEpoch) {
                  scr = FInputCrypto;
               } else {
                  if (FTLS1LastPacketEpoch == FTLS1ServerEpoch - 1) {
                     scr = FPrevInputCrypto;
                  } else {
                     scr = null;
                  }
               }
            } else {
               scr = FInputCrypto;
            }

            if (scr == null) {
               DoError(73734, true, false);
               DoCloseConnection(TSBCloseReason.crError);
               return false;
            }

            SetLength(ref aBuf, Len);
            // The last 16 bytes are the Poly1305 tag. For example, with Len 100, bytes 0 to 83 are
            // ciphertext and bytes 84 to 99 are the tag. Inputs under 16 bytes return false with
            // Len 0.
            if (scr.Mode == TSBSymmetricCryptoMode.cmChaCha20Poly1305) {
               if (Len < 16) {
                  Len = 0;
                  return false;
               }
               msgLen = Len - 16;

               b1 = TLS1BuildChaChaNonce(TSBRole.sServer, FTLS1LastPacketEpoch);

               // The additional data is built from the ciphertext length, not the full record
               // length.
               b128 = TLS1GenerateAEADAdditionalData(TSBRole.sServer, ContentType, msgLen, FTLS1LastPacketEpoch);

               scr.TagSize = 16;
               scr.Nonce = b1;
               ((TElAEADChaCha20Poly1305SymmetricCrypto) scr).AAD = b128;

               SetLength(ref tempBuf, msgLen);
               SBMove(InBuffer, 0, tempBuf, 0, tempBuf.Length);
               SBMove(InBuffer, msgLen, b16, 0, b16.Length);
               ((TElAEADChaCha20Poly1305SymmetricCrypto) scr).Tag = b16;

               ((TElAEADChaCha20Poly1305SymmetricCrypto) scr).Poly1305Mode = TSBPoly1305Mode.pmIPSec7539;
               int outputCount = msgLen;
               SetLength(ref aBuf, msgLen);

               // A decryption exception, including a tag mismatch if the cipher signals it that
               // way, returns false with Len 0 and does not propagate.
               try {
                  scr.DecryptUpdate(tempBuf, 0, msgLen, ref aBuf, 0, ref outputCount);
                  SetLength(ref aBuf, outputCount);
                  SBMove(aBuf, 0, OutBuffer, 0, outputCount);
                  Len = outputCount;
                  result = true;
               } catch (System.Exception) {
                  Len = 0;
                  result = false;
               }
            } else if (scr.Mode == TSBSymmetricCryptoMode.cmGCM) {
               // this is AEAD cipher, we have to decode using associated data aka header
               if (Len < 8) {
                  Len = 0;
                  return false;
               }
               msgLen = Len - 8;
               b1 = TLS1BuildRemoteAEADNonce(InBuffer, 0, 8);
               byte[] aad = TLS1GenerateAEADAdditionalData(TSBRole.sServer, ContentType, msgLen - 16, FTLS1LastPacketEpoch);
               scr.TagSize = 16;
               scr.Nonce = b1;
               SetLength(ref aBuf, 0);
               int outLen = 0;
               // The first call uses an empty output buffer to learn the needed size. The second
               // call decrypts into a buffer of that size.
               scr.DecryptAEAD(aad, 0, aad.Length, InBuffer, 8, msgLen, ref aBuf, 0, ref outLen);
               SetLength(ref aBuf, outLen);
               scr.DecryptAEAD(aad, 0, aad.Length, InBuffer, 8, msgLen, ref aBuf, 0, ref outLen);
               // A negative output length means failure.
               if (outLen >= 0) {
                  SBMove(aBuf, 0, OutBuffer, 0, outLen);
                  Len = outLen;
               } else {
                  result = false;
               }
            } else {
               // Other modes decrypt Len bytes and set Len to the output length through the ref
               // argument.
               scr.DecryptUpdate(InBuffer, 0, Len, ref aBuf, 0, ref Len);
               SBMove(aBuf, 0, OutBuffer, 0, Len);
            }
         } finally {
            ReleaseArray(ref aBuf);
         }

         return result;
      }

      /// <summary>
      /// Recomputes the server MAC over the record minus its trailing MAC and padding, and compares
      /// it with the received MAC.
      /// </summary>
      protected internal bool TLS1VerifyMAC(byte[] Buffer, TSSL3ContentType ContentType, int DTLSEpoch, long DTLSSeqNum) {
         byte[] finDig = null;
         byte[] buf = null;
         int HashSize, Sz;
         byte PaddingSize;
         TSBDigestAlgorithm DigestAlgorithm;
         int RealHashSize, IVSize;
         try {
            // While FSecureHandshake is set, sizes and digest come from FTLS1PrevCipherSuite
            // instead of the current suite.
            if (FSecureHandshake) {
               DigestAlgorithm = FTLS1PrevCipherSuite.DigestAlgorithm;
               RealHashSize = FTLS1PrevCipherSuite.RealHashSize;
               IVSize = FTLS1PrevCipherSuite.IVSize;
            } else {
               DigestAlgorithm = FTLS1CurrentCipherSuite.DigestAlgorithm;
               RealHashSize = FTLS1CurrentCipherSuite.RealHashSize;
               IVSize = FTLS1CurrentCipherSuite.IVSize;
            }
            // A NULL digest means the record carries no MAC, so it passes.
            if (DigestAlgorithm == TSBDigestAlgorithm.daNULL) {
               return true;
            }

            if ((Buffer == null) || (Buffer.LongLength == 0)) {
               return false;
            }

            int Len = Buffer.Length;
            // With an IV, the cipher is taken as a block cipher. The last byte is the padding
            // length, and one is added for that byte itself. For example, a final byte of 3 strips
            // 4 bytes.
            if (IVSize > 0) {
               if (Len > 0) {
                  PaddingSize = (byte)(Buffer[Len - 1] + 1);
               } else {
                  return false;
               }
            } else {
               PaddingSize = 0;
            }

            // 64 bytes is the room given for the computed MAC. HashSize returns its real length.
            HashSize = 64;
            SetLength(ref buf, HashSize);

            // For example, with Len 64, RealHashSize 20 and padding 4, the MAC covers bytes 0 to
            // 39 and is expected at 40 to 59.
            if ((Len - RealHashSize - PaddingSize >= 0)) {
               finDig = SBUtils.__Global.Copy(Buffer, 0, Len - RealHashSize - PaddingSize);
               TLS1CalculateMACData(finDig, ContentType, TSBRole.sServer, ref buf, ref HashSize, DTLSEpoch, DTLSSeqNum);
               Sz = RealHashSize;
            } else {
               PaddingSize = 0;
               finDig = SBUtils.__Global.Copy(Buffer, 0, Len);
               TLS1CalculateMACData(finDig, ContentType, TSBRole.sServer, ref buf, ref HashSize, DTLSEpoch, DTLSSeqNum);
               Sz = 0;
            }
            // A computed MAC whose length differs from the suite's RealHashSize fails the check.
            if (Sz != HashSize) {
               SBUtils.__Global.CompareMem(Buffer, 0, Buffer, 0, (int)SBUtils.__Global.Min(Buffer.LongLength, HashSize));
               return false;
            }
            return CompareMem(Buffer, Len - RealHashSize - PaddingSize, buf, 0, HashSize);
         } finally {
            ReleaseArray(ref buf);
            ReleaseArray(ref finDig);
         }
      }
   }
}
