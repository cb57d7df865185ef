/*
 * Builds and sends the server side of an SSL 3.0 handshake and derives the master secret and
 * key-block pieces from the session randoms. Each Send method lays its message body out in the
 * shared scratch array FOutBuffer, copies it into an exact-size array and passes it to
 * SSL3SendOnHandshakeLayer. That method adds the 4-byte handshake header, feeds the handshake
 * hashes and chooses a plain or encrypted record. Client and server randoms, session ID, cipher
 * suite and master secret all live in FSSL3SecureParams, so ServerHello must run before key
 * exchange, Finished or any key derivation reads them.
 */
namespace SBSSLServer
{
	using System;
	using System.Collections;
	using SBHashFunction;
	using SBPublicKeyCrypto;
	using SBSSLCommon;
	using SBX509;

	public partial class TElSSLServer : TElSSLClass
	{
		
		/// <summary>
		/// Wraps a body in a handshake header: type byte plus 24-bit big-endian length, e.g. a
		/// 36-byte body gives 14 00 00 24. Type 20 (Finished) is sent as one 40-byte encrypted
		/// record because it follows ChangeCipherSpec. It feeds the MD5/SHA-1 hashes and the
		/// handshake buffer only while renegotiating. For other types, every type except 0
		/// (HelloRequest) is added to the running hashes before sending. Without that, the later
		/// Finished digest would not match the client's.
		/// </summary>
		protected internal void SSL3SendOnHandshakeLayer(int HandshakeType, byte[] Buffer)
		{
			byte[] Hndsh = null;
			byte[] out_ = null;
			int BufferSize = 0;
			SBUtils.__Global.SetLength(ref Hndsh, 4);
			SBUtils.__Global.SetLength(ref out_, 40);
			BufferSize = ((Buffer == null)) ? (0) : (Buffer.Length);
			if (HandshakeType == 20)
			{
				out_[0] = (byte)(HandshakeType);
				out_[1] = (byte)(((int)(BufferSize) >> (int)(16)) & 0xFF);
				out_[2] = (byte)(((int)(BufferSize) >> (int)(8)) & 0xFF);
				out_[3] = (byte)((int)(BufferSize) & 0xFF);
				// Copies exactly 36 bytes, the size of the MD5 plus SHA-1 Finished digest, after
				// the 4-byte header, so the caller must pass at least 36 bytes.
				SBUtils.__Global.SBMove(Buffer, 0, out_, 4, 36);
				if (FRenegotiating)
				{
					FHandshakeMD5.Update(out_);
					FHandshakeSHA1.Update(out_);
					AddToHandshakeBuffer(out_, 0, 40);
				}
				SSL3SendEncrypted((byte)22, out_);
			}
			else
			{
				Hndsh[0] = (byte)(HandshakeType);
				Hndsh[1] = (byte)(((int)(BufferSize) >> (int)(16)) & 0xFF);
				Hndsh[2] = (byte)(((int)(BufferSize) >> (int)(8)) & 0xFF);
				Hndsh[3] = (byte)((int)(BufferSize) & 0xFF);
				if (HandshakeType != 0)
				{
					FHandshakeMD5.Update(Hndsh);
					FHandshakeMD5.Update(Buffer);
					FHandshakeSHA1.Update(Hndsh);
					FHandshakeSHA1.Update(Buffer);
					AddToHandshakeBuffer(Hndsh, 0, 4);
					AddToHandshakeBuffer(Buffer, 0, BufferSize);
				}
				// When the handshake runs inside an already protected connection, even handshake
				// records must go through the encrypting path.
				if (!FSecureHandshake)
				{
					SSL3SendOnRecordLayer(22, Hndsh, Buffer);
				}
				else
				{
					SSL3SendEncrypted((byte)22, Hndsh, Buffer);
				}
			}
			SBUtils.__Global.ReleaseArray(ref Hndsh);
			SBUtils.__Global.ReleaseArray(ref out_);
		}
		
		/// <summary>
		/// Protects one record for the server direction: computes a MAC of up to 20 bytes over
		/// Buffer and the content type, then either encrypts data plus MAC or, for a NULL cipher,
		/// sends the plaintext and MAC as two parts of one record.
		/// </summary>
		protected internal void SSL3SendEncrypted(  byte ContentType,   byte[] Buffer)
		{
			byte[] MAC = null;
			byte[] OutBuffer = null;
			int OutBufferSize = 0;
			int cnt = 0;
			TSBEncryptAlgorithm EncryptAlgorithm;
			// During a handshake carried inside an encrypted connection, the suite being
			// negotiated is not active yet, so the previous suite's algorithm decides whether to
			// encrypt.
			if (FSecureHandshake)
			{
				EncryptAlgorithm = FSSL3SecureParams.PrevCipherSuite.EncryptAlgorithm;
			}
			else
			{
				EncryptAlgorithm = FSSL3SecureParams.CipherSuite.EncryptAlgorithm;
			}
			cnt = 20;
			SBUtils.__Global.SetLength(ref MAC, 20);
			SSL3CalculateMAC(Buffer, ContentType, TSBEndPoint.epServer, ref MAC, ref cnt);
			SBUtils.__Global.SetLength(ref OutBuffer, OutBufferSize);
			if (EncryptAlgorithm != SBSSLCommon.TSBEncryptAlgorithm.eaNULL)
			{
				SSL3Encrypt(Buffer, MAC, ref OutBuffer, ref OutBufferSize);
				SBUtils.__Global.SBMove(OutBuffer, 0, FOutBuffer, 0, OutBufferSize);
				SSL3SendOnRecordLayer(ContentType, OutBuffer);
			}
			else
			{
				SSL3SendOnRecordLayer(ContentType, Buffer, MAC);
			}
			SBUtils.__Global.ReleaseArray(ref MAC);
			SBUtils.__Global.ReleaseArray(ref OutBuffer);
		}
		
		/// <summary>
		/// Joins two byte arrays and sends them as one protected record; a null part counts as
		/// empty. For example, a 4-byte header and a 36-byte body become one 40-byte buffer.
		/// </summary>
		protected internal void SSL3SendEncrypted(  byte ContentType,   byte[]
			Buffer1,   byte[] Buffer2)
		{
			byte[] Buffer = null;
			int BufferSize = 0;
			int SecondBufferSize = 0;
			BufferSize = ((Buffer1 == null)) ? (0) : (Buffer1.Length);
			SecondBufferSize = ((Buffer2 == null)) ? (0) : (Buffer2.Length);
			SBUtils.__Global.SetLength(ref Buffer, BufferSize + SecondBufferSize);
			SBUtils.__Global.SBMove(Buffer1, 0, Buffer, 0, BufferSize);
			SBUtils.__Global.SBMove(Buffer2, 0, Buffer, BufferSize, SecondBufferSize);
			SSL3SendEncrypted(ContentType, Buffer);
			SBUtils.__Global.ReleaseArray(ref Buffer);
		}
		
		/// <summary>
		/// Builds ServerHello in FOutBuffer: version 3.0 at offsets 0–1, 32 fresh random bytes at
		/// 2–33 (also stored as ServerRandom), session ID length at 34, session ID from 35, then
		/// two cipher-suite bytes and a zero compression byte. With a new 32-byte session ID the
		/// body is 35+32+3 = 70 bytes.
		/// </summary>
		protected internal void SSL3SendServerHello()
		{
			int i = 0;
			int n = 0;
			byte[] sh_ = null;
			FVersion = 2;
			FOutBuffer[0] = 3;
			FOutBuffer[1] = 0;
			n = 32 - 1;
			for (i = 0; i <= n; i++)
			{
				FSSL3SecureParams.ServerRandom[i] = (byte)(SBRandom.__Global.SBRndGenerate(256));
				FOutBuffer[2 + i] = FSSL3SecureParams.ServerRandom[i];
			}
			// A first handshake gets a new random 32-byte session ID; during renegotiation the
			// existing ID is reused as is, and its length may be zero.
			if (!FRenegotiating)
			{
				SBUtils.__Global.SetLength(ref FSSL3SecureParams.SessionID, 32);
				n = 32;
				FOutBuffer[34] = (byte)(n);
				n = 32 - 1;
				for (i = 0; i <= n; i++)
				{
					FSSL3SecureParams.SessionID[i] = (byte)(SBRandom.__Global.SBRndGenerate(256));
				}
				n = 32;
			}
			else
			{
				n = ((FSSL3SecureParams.SessionID == null)) ? (0) : (FSSL3SecureParams.SessionID.Length);
				FOutBuffer[34] = (byte)(n);
			}
			SBUtils.__Global.SBMove(FSSL3SecureParams.SessionID, 0, FOutBuffer, 35,
			      n);
			FOutBuffer[35 + n] = FSSL3SecureParams.CipherSuite.
				first;
			FOutBuffer[35 + n + 1] = FSSL3SecureParams.CipherSuite
				.second;
			FOutBuffer[35 + n + 1 + 1] = 0;
			SBUtils.__Global.SetLength(ref sh_, 35 + n + 1 + 1 + 1);
			SBUtils.__Global.SBMove(FOutBuffer, 0, sh_, 0, ((sh_ == null)) ? (0) : (sh_.Length));
			SSL3SendOnHandshakeLayer(2, sh_);
			SBUtils.__Global.ReleaseArray(ref sh_);
			// DH and DHE suites need the shared server environment that SSL3SendServerKeyExchange
			// later reads its DH parameters from, so it is prepared right after the hello is sent.
			if ((FSSL3SecureParams.CipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaDH) || (FSSL3SecureParams.CipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaDHE))
			{
				__Global.PrepareSSLServerEnvironment();
			}
		}
		
		/// <summary>
		/// Sends the Certificate message: a 24-bit total list length, then for each certificate a
		/// 24-bit length and its DER bytes. A single 1000-byte certificate gives list length 1003
		/// (00 03 EB), then 00 03 E8 and the data, a 1006-byte body.
		/// </summary>
		protected internal void SSL3SendServerCertificate()
		{
			int certChainSize = 0;
			int certSz = 0;
			int i = 0;
			int cnt = 0;
			ArrayList certChain;
			byte[] OutBuffer = null;
			if (!FForceCertificateChain)
			{
				SaveCertificate(FCertStorage.get_Certificates(FCertificateIndex));
				certSz = FCertStorage.get_Certificates(FCertificateIndex).CertificateSize;
				FOutBuffer[0] = (byte)((((int)(certSz + 3) >> (int)(16)) & 0xFF));
				FOutBuffer[1] = (byte)((((int)(certSz + 3) >> (int)(8)) & 0xFF));
				FOutBuffer[2] = (byte)(((int)(certSz + 3) & 0xFF));
				FOutBuffer[3] = (byte)((((int)(certSz) >> (int)(16)) & 0xFF));
				FOutBuffer[4] = (byte)((((int)(certSz) >> (int)(8)) & 0xFF));
				FOutBuffer[5] = (byte)(((int)(certSz) & 0xFF));
				SBUtils.__Global.SBMove(FCertStorage.get_Certificates(FCertificateIndex).CertificateBinary, 0, FOutBuffer, 6,
				      certSz);
				SBUtils.__Global.SetLength(ref OutBuffer, certSz + 6);
				SBUtils.__Global.SBMove(FOutBuffer, 0, OutBuffer, 0, OutBuffer.Length);
				SSL3SendOnHandshakeLayer(11, OutBuffer);
			}
			else
			{
				// Chain mode sums each certificate's size plus its 3-byte length prefix to get the
				// list length, then writes the entries in chain order starting at offset 3.
				certChain = new ArrayList();
				GetCertificateChain(certChain);
				SaveCertificateChain(certChain);
				certChainSize = 0;
				cnt = certChain.Count - 1;
				for (i = 0; i <= cnt; i++)
				{
					certChainSize += (((TElX509Certificate)(certChain[i])).CertificateSize + 3);
				}
				FOutBuffer[0] = (byte)(((int)(certChainSize) >> (int)(16)) & 0xFF);
				FOutBuffer[1] = (byte)(((int)(certChainSize) >> (int)(8)) & 0xFF);
				FOutBuffer[2] = (byte)((int)(certChainSize) & 0xFF);
				cnt = 3;
				int lastIndex = certChain.Count - 1;
				for (i = 0; i <= lastIndex; i++)
				{
					certSz = ((TElX509Certificate)(certChain[i])).CertificateSize;
					FOutBuffer[cnt] = (byte)((((int)(certSz) >> (int)(16)) & 0xFF));
					cnt++;
					FOutBuffer[cnt] = (byte)((((int)(certSz) >> (int)(8)) & 0xFF));
					cnt++;
					FOutBuffer[cnt] = (byte)(((int)(certSz) & 0xFF));
					cnt++;
					SBUtils.__Global.SBMove(((TElX509Certificate)(certChain[i])).CertificateBinary, 0, FOutBuffer, cnt,
					      certSz);
					cnt += certSz;
				}
				SBUtils.__Global.SetLength(ref OutBuffer, certChainSize + 3);
				SBUtils.__Global.SBMove(FOutBuffer, 0, OutBuffer, 0, ((OutBuffer == null)) ? (0) : (OutBuffer.Length));
				SSL3SendOnHandshakeLayer(11, OutBuffer);
			}
			SBUtils.__Global.ReleaseArray(ref OutBuffer);
		}
		
		/// <summary>
		/// Sends ServerKeyExchange with DH parameters laid out as 2-byte length plus P, 2-byte
		/// length plus G, 2-byte length plus Y. P therefore starts at 2, G at pLen+4, Y at
		/// pLen+gLen+6. A signature with its own 2-byte length follows when the suite signs with
		/// RSA or DSA.
		/// </summary>
		protected internal void SSL3SendServerKeyExchange()
		{
			int pLen = 0;
			int gLen = 0;
			int yLen = 0;
			int n = 0;
			int sign_length = 0;
			SBHashFunction.TElHashFunction fshf;
			SBHashFunction.TElHashFunction md5;
			byte[] lhash = null;
			byte[] shash = null;
			TElDSAPublicKeyCrypto crypto;
			TElDHKeyMaterial DHParams;
			byte[] P; byte[] G; byte[] Yc;
			try
			{
				DHParams = new TElDHKeyMaterial(null);
				bool unq_dh = false;
				try
				{
					// The global DH parameters are shared across connections, so they are read
					// under the shared resource's read lock. If they are shorter than
					// FMinDHKeyLength, they are regenerated to that length first.
					__Global.SSLServerEnvironment().FSharedResource.WaitToRead();
					try
					{
						if (
							(FMinDHKeyLength != 0) && 
							(__Global.SSLServerEnvironment().FBits < FMinDHKeyLength))
							__Global.SSLServerEnvironment().RegenerateDH(FMinDHKeyLength);
						//must copy params here because another thread might
						//free them
						DHParams.Assign(__Global.SSLServerEnvironment().FDHParams);
						unq_dh = __Global.SSLServerEnvironment().UseUniqueDHKeys || FUseUniqueDHKeys;
					}
					finally
					{
						__Global.SSLServerEnvironment().FSharedResource.Done();
					}
					
					P = DHParams.P;
					G = DHParams.G;
					pLen = ((P == null)) ? (0) : (P.Length);
					gLen = ((G == null)) ? (0) : (G.Length);
					//if we use unique DH keys, we need to generate the public value here
					if (unq_dh)
					{
						GenerateDHPrivateAndPublicValues(DHParams, __Global.SSLServerEnvironment().Bits);
					}
					Yc = DHParams.Y;
					yLen = ((Yc == null)) ? (0) : (Yc.Length);
					//copying public value to session's DH params
					FKeyExchangeDHParams.Assign(DHParams);
					SBUtils.__Global.SBMove(P, 0, FOutBuffer, 2, pLen);
					SBUtils.__Global.SBMove(G, 0, FOutBuffer, pLen + 4, gLen);
					SBUtils.__Global.SBMove(Yc, 0, FOutBuffer, pLen + gLen + 6, yLen);
				}
				finally
				{
					System.Object tempObj = DHParams;
					SBUtils.__Global.FreeAndNil(ref tempObj);
					DHParams = (TElDHKeyMaterial)tempObj;
				}
				FOutBuffer[0] = (byte)(((int)(pLen) >> (int)(8)) & 0xFF);
				FOutBuffer[1] = (byte)((int)(pLen) & 0xFF);
				FOutBuffer[2 + pLen] = (byte)(((int)(gLen) >> (int)(8)) & 0xFF);
				FOutBuffer[2 + pLen + 1] = (byte)((int)(gLen) & 0xFF);
				FOutBuffer[2 + pLen + 2 + gLen] = (byte)(((int)(yLen) >> (int)(8)) & 0xFF);
				FOutBuffer[2 + pLen + 2 + gLen + 1] = (byte)((int)(yLen) & 0xFF);
				// Starting at -2 lets the final size formula pLen+gLen+yLen+sign_length+8 collapse
				// to +6 when no signature is written, dropping the 2-byte signature length field.
				sign_length = -2;
				if (FSSL3SecureParams.CipherSuite.SignatureAlgorithm == TSBSignatureAlgorithm.saRSA)
				{
					// The RSA-signed value is 36 bytes: an MD5 digest (16 bytes) then a SHA-1
					// digest (20 bytes), each over client random, server random and the
					// 6+pLen+gLen+yLen parameter bytes.
					SBUtils.__Global.SetLength(ref lhash, 16 + 20);
					fshf = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (SBCryptoProv.TElCustomCryptoProvider)null);
					try
					{
						fshf.Update(FSSL3SecureParams.ClientRandom, 0, 32);
						fshf.Update(FSSL3SecureParams.ServerRandom, 0, 32);
						fshf.Update(FOutBuffer, 0, pLen + gLen + yLen + 6);
						shash = fshf.Finish();
						SBUtils.__Global.SBMove(shash, 0, lhash, 0, 16);
						SBUtils.__Global.ReleaseArray(ref shash);
					}
					finally
					{
						System.Object tempObj2 = fshf;
						SBUtils.__Global.FreeAndNil(ref tempObj2);
						fshf = (SBHashFunction.TElHashFunction)tempObj2;
					}
					md5 = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, (SBCryptoProv.TElCustomCryptoProvider)null);
					try
					{
						md5.Update(FSSL3SecureParams.ClientRandom, 0, 32);
						md5.Update(FSSL3SecureParams.ServerRandom, 0, 32);
						md5.Update(FOutBuffer, 0, pLen + gLen + yLen + 6);
						shash = md5.Finish();
						SBUtils.__Global.SBMove(shash, 0, lhash, 16, 20);
						SBUtils.__Global.ReleaseArray(ref shash);
					}
					finally
					{
						System.Object tempObj3 = md5;
						SBUtils.__Global.FreeAndNil(ref tempObj3);
						md5 = (SBHashFunction.TElHashFunction)tempObj3;
					}
					// The output buffer is sized from the certificate's public key size in bits
					// divided by 8, plus 2. SignRSA then reports the actual signature length
					// through sign_length.
					sign_length = (FCertStorage.get_Certificates(FCertificateIndex).GetPublicKeySize() >> 3) +
						2;
					SBUtils.__Global.SetLength(ref shash, sign_length);
					// On signing failure the server sends a fatal alert, reports the error and
					// closes the connection. It returns without sending the message.
					if (!SignRSA(FCertStorage.get_Certificates(FCertificateIndex), lhash, ref shash, ref sign_length))
					{
						FError = true;
						SSL3SendServerAlert(2, 80);
						DoError(73735, true, false);
						DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
						return;
					}
					SBUtils.__Global.SBMove(shash, 0, FOutBuffer, pLen + gLen + yLen + 8, sign_length);
					FOutBuffer[pLen + gLen + yLen + 6] = (byte)(((int)(sign_length) >> (int)(8)) & 0xFF);
					FOutBuffer[pLen + gLen + yLen + 7] = (byte)((int)(sign_length) & 0xFF);
				}
				else
				{
					// The DSA path signs only a 20-byte SHA-1 digest over the same randoms and
					// parameters, using FDSSParams as key material.
					if (FSSL3SecureParams.CipherSuite.SignatureAlgorithm == TSBSignatureAlgorithm.saDSA)
					{
						md5 = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, (SBCryptoProv.TElCustomCryptoProvider)null);
						try
						{
							md5.Update(FSSL3SecureParams.ClientRandom, 0, 32);
							md5.Update(FSSL3SecureParams.ServerRandom, 0, 32);
							md5.Update(FOutBuffer, 0, pLen + gLen + yLen + 6);
							shash = md5.Finish();
						}
						finally
						{
							System.Object tempObj4 = md5;
							SBUtils.__Global.FreeAndNil(ref tempObj4);
							md5 = (SBHashFunction.TElHashFunction)tempObj4;
						}
						try
						{
							crypto = new TElDSAPublicKeyCrypto(null);
							try
							{
								crypto.KeyMaterial = FDSSParams;
								crypto.InputIsHash = true;
								sign_length = 0;
								// The first call, with length 0, only asks for the required
								// signature size. The buffer is then resized and the second call
								// writes the signature.
								crypto.SignDetached(shash, 0, 20, ref lhash, 0, ref sign_length);
								SBUtils.__Global.SetLength(ref lhash, sign_length);
								crypto.SignDetached(shash, 0, 20, ref lhash, 0, ref sign_length);
							}
							finally
							{
								System.Object tempObj5 = crypto;
								SBUtils.__Global.FreeAndNil(ref tempObj5);
								crypto = (TElDSAPublicKeyCrypto)tempObj5;
							}
						}
						catch (Exception E)
						{
							// Exceptions that DefaultExceptionHandler claims are rethrown. Any
							// others end the handshake with a fatal alert and a closed connection.
							if (SBUtils.__Global.DefaultExceptionHandler(E))
								throw;
							FError = true;
							SSL3SendServerAlert(2, 80);
							DoError(73735, true, false);
							DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
							return;
						}
						n = pLen + gLen + yLen + 6;
						FOutBuffer[n] = (byte)(((int)(sign_length) >> (int)(8)) & 0xFF);
						FOutBuffer[n + 1] = (byte)((int)(sign_length) & 0xFF);
						SBUtils.__Global.SBMove(lhash, 0, FOutBuffer, n + 2, sign_length);
					}
				}
				// shash is reused here as the exact-size copy of the whole message body taken from
				// FOutBuffer.
				SBUtils.__Global.SetLength(ref shash, pLen + gLen + yLen + sign_length + 8);
				SBUtils.__Global.SBMove(FOutBuffer, 0, shash, 0, ((shash == null)) ? (0) : (shash.Length));
				SSL3SendOnHandshakeLayer(12, shash);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref lhash);
				SBUtils.__Global.ReleaseArray(ref shash);
			}
		}
		
		/// <summary>
		/// ServerHelloDone (type 14) has an empty body, so only the 4-byte header with length 0 is
		/// sent.
		/// </summary>
		protected internal void SSL3SendServerHelloDone()
		{
			
			SSL3SendOnHandshakeLayer(14, SBUtils.__Global.EmptyArray());
		}
		
		/// <summary>
		/// ChangeCipherSpec is a single byte of content type 20. In a handshake inside an encrypted
		/// connection, it goes out under the old keys, and only then are both sequence counters
		/// reset to 0 for the new keys.
		/// </summary>
		protected internal void SSL3SendServerChangeCipherSpec()
		{
			if (!FSecureHandshake)
			{
				FServerSeqNum = -1;
				SSL3SendOnRecordLayer(20, SBUtils.__Global.GetByteArrayFromByte(1));
			}
			else
			{
				SSL3SendEncrypted((byte)20, SBUtils.__Global.GetByteArrayFromByte(1));
				FClientSeqNum = 0;
				FServerSeqNum = 0;
			}
		}
		
		/// <summary>
		/// Builds CertificateRequest: a count of six at offset 0, six certificate type codes at
		/// 1–6, then the CA name list from offset 7.
		/// </summary>
		protected internal void SSL3SendServerCertificateRequest()
		{
			int caLen = 0;
			byte[] crr = null;
			FOutBuffer[0] = 6;
			FOutBuffer[1] = 3;
			FOutBuffer[2] = 4;
			FOutBuffer[3] = 5;
			FOutBuffer[4] = 6;
			FOutBuffer[5] = 1;
			FOutBuffer[6] = 2;
			if(FExtensions.StrictCertRequest) {
				// 128*2*63 = 16128 bytes is the room given to SaveCANames, which writes the names
				// and updates caLen to the length actually used.
				caLen = 128*2*63;
				SBUtils.__Global.SetLength(ref crr, caLen);
				SaveCANames(ref crr, 0, ref caLen);
				SBUtils.__Global.SBMove(crr, 0, FOutBuffer, 7, caLen);
			} else {
				// Outside strict mode the CA list is just a 2-byte zero length, so the body is 7+2
				// = 9 bytes.
				FOutBuffer[7] = 0;
				FOutBuffer[8] = 0;
				caLen = 2;
			}
			SBUtils.__Global.SetLength(ref crr, 7 + caLen);
			SBUtils.__Global.SBMove(FOutBuffer, 0, crr, 0, 7 + caLen);
			SSL3SendOnHandshakeLayer(13, crr);
			SBUtils.__Global.ReleaseArray(ref crr);
		}
		
		/// <summary>
		/// Sends Finished with the 36-byte server digest over the handshake so far. On a first
		/// handshake it then completes the connection: it checks required client authentication,
		/// stores the session and opens the connection.
		/// </summary>
		protected internal void SSL3SendServerFinished()
		{
			byte[] hash__2 = null;
			SBUtils.__Global.SetLength(ref hash__2, 36);
			SSL3CalculateFinishedDigest(TSBEndPoint.epServer, ref hash__2);
			SSL3SendOnHandshakeLayer(20, hash__2);
			SBUtils.__Global.ReleaseArray(ref hash__2);
			if (!(FRenegotiating))
			{
				// When a certificate is required but none arrived, the handshake fails here after
				// Finished is sent. FError is set and the method returns before any session is
				// stored.
				if ((ClientAuthentication) && (AuthenticationLevel == TSBAuthenticationLevel.alRequireCert) && (!FClientCertReceived))
				{
					DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.TSBAlertDescription.adCertificateRequired), true, false);
					DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
					FError = true;
					return;
				}
				Object UserData = null;
				bool skip = false;
				if (FOnSessionCreated!=null)
				{
					// The handler may attach UserData and set skip. Asking to skip while no
					// session pool exists raises an exception instead of silently dropping the
					// session.
					FOnSessionCreated(this, FSSL3SecureParams.SessionID, ref UserData, ref skip);
					if (skip && FSessionPool == null) {
						throw new EElSecureServerError("Session pool is not available, can't store session information");						
					}
				}
				if (FSessionPool != null)
				{
					FSessionPool.Add(this, 1, FSSL3SecureParams.MasterSecret, FSSL3SecureParams.SessionID, FClientCertReceived, UserData, skip);
				}
				if (!FSecureHandshake)
				{
					FClientSeqNum = 0;
				}
				// The connection info is filled before DoOpenConnection, so handlers of the open
				// event can read the negotiated suite, certificates and session ID.
				FConnectionInfo.Initialize((short)2, __Global.SSL3Suites[FSSL3SecureParams.CipherSuite.Index], FLastChain, FClientCerts, GetSessionID(), FRenegotiating);
				DoOpenConnection();
			}
		}
		
		/// <summary>
		/// HelloRequest is handshake type 0, which SSL3SendOnHandshakeLayer leaves out of the
		/// handshake hashes.
		/// </summary>
		protected internal void SSL3SendServerHelloRequest()
		{
			SSL3SendOnHandshakeLayer(0, SBUtils.__Global.EmptyArray());
		}
		
		/// <summary>
		/// Sends a two-byte alert record (level, description) as content type 21. It is encrypted
		/// once application data is flowing or while the handshake runs inside an encrypted
		/// connection, and sent in plaintext otherwise.
		/// </summary>
		protected internal void SSL3SendServerAlert(  int  AlertLevel,   int AlertDescription)
		{
			byte[] OutBuffer = null;
			SBUtils.__Global.SetLength(ref OutBuffer, 2);
			OutBuffer[0] = (byte)(AlertLevel);
			OutBuffer[1] = (byte)(AlertDescription);
			if ((FServerState == TSBServerState.ssApplicationDataTransfer) || (FSecureHandshake))
			{
				SSL3SendEncrypted((byte)21, OutBuffer);
			}
			else
			{
				SSL3SendOnRecordLayer(21, OutBuffer);
			}
			SBUtils.__Global.ReleaseArray(ref OutBuffer);
		}
	   
		/// <summary>
		/// Derives the 48-byte master secret as three 16-byte MD5 blocks written at offsets 0, 16
		/// and 32. Block k is MD5(pre-master, SHA-1(prefix k, pre-master, client random, server
		/// random)). Prefix k is the first k bytes of SingleKeys3[k-1].
		/// </summary>
		protected internal void SSL3CalculateMasterSecret(byte[] PreMasterSecret)
		{
			SBHashFunction.TElHashFunction sha1, md5;
			byte[] merged_handshake = null;
			int PreMasterSecretSize = ((PreMasterSecret == null)) ? (0) : (PreMasterSecret.Length);
			// A pre-master secret under 8 bytes does not go through the derivation. The master
			// secret is filled with random bytes instead, so the handshake proceeds but with keys
			// the client cannot share.
			if (PreMasterSecretSize < 8)
			{
				SBRandom.__Global.SBRndGenerate(FSSL3SecureParams.MasterSecret, 0, ((FSSL3SecureParams.MasterSecret == null)) ? (0) : (FSSL3SecureParams.MasterSecret.Length));
				return;
			}
			md5 = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (SBCryptoProv.TElCustomCryptoProvider)null);
			sha1 = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, (SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				sha1.Update(SBSSLCommon.__Global.SingleKeys3[0], 0, 1);
				sha1.Update(PreMasterSecret, 0, ((PreMasterSecret == null)) ? (0) : (PreMasterSecret.Length));
				sha1.Update(FSSL3SecureParams.ClientRandom, 0, 32);
				sha1.Update(FSSL3SecureParams.ServerRandom, 0, 32);
				merged_handshake = sha1.Finish();
				md5.Update(PreMasterSecret);
				md5.Update(merged_handshake);
				SBUtils.__Global.ReleaseArray(ref merged_handshake);
				merged_handshake = md5.Finish();
				SBUtils.__Global.SBMove(merged_handshake, 0, FSSL3SecureParams.MasterSecret, 0, ((merged_handshake == null)) ? (0) : (merged_handshake.Length));
				SBUtils.__Global.ReleaseArray(ref merged_handshake);
				// Both hash objects are reset so the next block starts from an empty state while
				// reusing the same instances.
				md5.Reset();
				sha1.Reset();
				sha1.Update(SBSSLCommon.__Global.SingleKeys3[1], 0, 2);
				sha1.Update(PreMasterSecret, 0, ((PreMasterSecret == null)) ? (0) : (PreMasterSecret.Length));
				sha1.Update(FSSL3SecureParams.ClientRandom, 0, 32);
				sha1.Update(FSSL3SecureParams.ServerRandom, 0, 32);
				merged_handshake = sha1.Finish();
				md5.Update(PreMasterSecret);
				md5.Update(merged_handshake);
				SBUtils.__Global.ReleaseArray(ref merged_handshake);
				merged_handshake = md5.Finish();
				SBUtils.__Global.SBMove(merged_handshake, 0, FSSL3SecureParams.MasterSecret, 16, ((merged_handshake == null)) ? (0) : (merged_handshake.Length));
				SBUtils.__Global.ReleaseArray(ref merged_handshake);
				md5.Reset();
				sha1.Reset();
				sha1.Update(SBSSLCommon.__Global.SingleKeys3[2], 0, 3);
				sha1.Update(PreMasterSecret, 0, ((PreMasterSecret == null)) ? (0) : (PreMasterSecret.Length));
				sha1.Update(FSSL3SecureParams.ClientRandom, 0, 32);
				sha1.Update(FSSL3SecureParams.ServerRandom, 0, 32);
				merged_handshake = sha1.Finish();
				md5.Update(PreMasterSecret);
				md5.Update(merged_handshake);
				SBUtils.__Global.ReleaseArray(ref merged_handshake);
				merged_handshake = md5.Finish();
				SBUtils.__Global.SBMove(merged_handshake, 0, FSSL3SecureParams.MasterSecret, 16 * 2, ((merged_handshake == null)) ? (0) : (merged_handshake.Length));
				SBUtils.__Global.ReleaseArray(ref merged_handshake);
			}
			finally
			{
				System.Object tempObj = md5;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				md5 = (SBHashFunction.TElHashFunction)tempObj;
				tempObj = sha1;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				sha1 = (SBHashFunction.TElHashFunction)tempObj;
			}
		}
		
		/// <summary>
		/// Computes one 16-byte key-block piece: MD5(master secret, SHA-1(Prefix, master secret,
		/// server random, client random)). Unlike the master-secret derivation, the server random
		/// comes before the client random here. The caller supplies a different prefix for each
		/// piece and joins the results.
		/// </summary>
		protected internal void SSL3CalculateSingleKeyBlock( byte[] Prefix,   ref byte[] P
			)
		{
			SBHashFunction.TElHashFunction sha1;
			SBHashFunction.TElHashFunction md5;
			byte[] TempArray;
			sha1 = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, (SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				sha1.Update(Prefix, 0, ((Prefix == null)) ? (0) : (Prefix.Length));
				sha1.Update(FSSL3SecureParams.MasterSecret, 0, 48);
				sha1.Update(FSSL3SecureParams.ServerRandom, 0, 32);
				sha1.Update(FSSL3SecureParams.ClientRandom, 0, 32);
				TempArray = sha1.Finish();
			}
			finally
			{
				System.Object tempObj = sha1;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				sha1 = (SBHashFunction.TElHashFunction)tempObj;
			}
			md5 = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				md5.Update(FSSL3SecureParams.MasterSecret, 0, 48);
				md5.Update(TempArray);
				SBUtils.__Global.ReleaseArray(ref TempArray);
				TempArray = md5.Finish();
			}
			finally
			{
				System.Object tempObj2 = md5;
				SBUtils.__Global.FreeAndNil(ref tempObj2);
				md5 = (SBHashFunction.TElHashFunction)tempObj2;
			}
			// P receives the new MD5 result array, replacing whatever reference the caller passed
			// in.
			P = TempArray;
		}
	}

}
