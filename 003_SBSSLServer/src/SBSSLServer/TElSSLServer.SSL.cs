using System;
using System.IO;
using SBUtils;
using SBX509;
using SBSSLCommon;

namespace SBSSLServer
{
	/// <summary>
	/// The server's SSL 2.0 record writer and its SSL 3.0 handshake reader (RFC 6101); both
	/// versions are off unless Versions enables them.
	/// </summary>
	public partial class TElSSLServer
	{
		/// <summary>An SSL 2.0 record: 2-byte header (high bit set) and the data.</summary>
		protected internal void SSL2SendOnRecordLayer(byte[] Buffer)
		{
			int n = SBUtils.__Global.Length(Buffer);
			byte[] R = new byte[2 + n];
			R[0] = (byte)(0x80 | (n >> 8));
			R[1] = (byte)n;
			SBUtils.__Global.SBMove(Buffer, 0, R, 2, n);
			DoSend(R);
			FServerSeqNum++;
		}

		/// <summary>
		/// An encrypted SSL 2.0 record: MAC, data and block padding under the server write key,
		/// with a 3-byte header giving the padding length when there is padding.
		/// </summary>
		protected internal void SSL2SendEncrypted(byte[] Buffer)
		{
			int Block = FOutputCrypto.IsStreamCipher ? 1 : FOutputCrypto.BlockSize;
			int n = SBUtils.__Global.Length(Buffer);
			int PadSize = Block > 1 ? (Block - (n + 16) % Block) % Block : 0;
			byte[] Pad = new byte[PadSize];
			byte[] MAC = null;
			SSL2CalculateMAC(Buffer, Pad, PadSize, TSBEndPoint.epServer, ref MAC);
			byte[] Enc = null;
			int EncSize = 0;
			SSL2Encrypt(Buffer, MAC, Pad, PadSize, ref Enc, ref EncSize);
			byte[] R;
			if (PadSize > 0)
			{
				R = new byte[3 + EncSize];
				R[0] = (byte)((EncSize >> 8) & 0x3F);
				R[1] = (byte)EncSize;
				R[2] = (byte)PadSize;
				SBUtils.__Global.SBMove(Enc, 0, R, 3, EncSize);
			}
			else
			{
				R = new byte[2 + EncSize];
				R[0] = (byte)(0x80 | (EncSize >> 8));
				R[1] = (byte)EncSize;
				SBUtils.__Global.SBMove(Enc, 0, R, 2, EncSize);
			}
			DoSend(R);
			FServerSeqNum++;
		}

		/// <summary>The SSL 3.0 key block (RFC 6101 6.2.2): MAC secrets, keys and IVs.</summary>
		protected internal void SSL3CalculateKeys()
		{
			TSSLCipherSuite S = FSSL3SecureParams.CipherSuite;
			int Need = 2 * (S.HashSize + S.KeySize + S.IVSize);
			MemoryStream B = new MemoryStream();
			for (int i = 0; B.Length < Need; i++)
			{
				byte[] P = null;
				byte[] Prefix = new byte[i + 1];
				for (int j = 0; j <= i; j++)
					Prefix[j] = (byte)('A' + i);
				SSL3CalculateSingleKeyBlock(Prefix, ref P);
				B.Write(P, 0, P.Length);
			}
			byte[] K = B.ToArray();
			int Pos = 0;
			FSSL3SecureParams.ClientWriteMACSecret = SBUtils.__Global.CloneArray(K, Pos, S.HashSize); Pos += S.HashSize;
			FSSL3SecureParams.ServerWriteMACSecret = SBUtils.__Global.CloneArray(K, Pos, S.HashSize); Pos += S.HashSize;
			FSSL3SecureParams.ClientWriteKey = SBUtils.__Global.CloneArray(K, Pos, S.KeySize); Pos += S.KeySize;
			FSSL3SecureParams.ServerWriteKey = SBUtils.__Global.CloneArray(K, Pos, S.KeySize); Pos += S.KeySize;
			FSSL3SecureParams.ClientWriteIV = SBUtils.__Global.CloneArray(K, Pos, S.IVSize); Pos += S.IVSize;
			FSSL3SecureParams.ServerWriteIV = SBUtils.__Global.CloneArray(K, Pos, S.IVSize);
		}

		/// <summary>
		/// A ClientHello for SSL 3.0 (the client's highest version is 3.0 and SSL 3.0 is enabled):
		/// a suite of the SSL 3.0 table that the client offers and the certificates allow, then
		/// the server's flight.
		/// </summary>
		protected internal bool SSL3TakeClientHello(byte[] Body, byte[] Suites)
		{
			int Best = -1, BestPrio = int.MinValue;
			for (int i = 0; i + 1 < Suites.Length; i += 2)
			{
				TSSLCipherSuite C = SSL3GetCipherSuite(Suites[i], Suites[i + 1]);
				if (C.Index <= 0 || C.first != Suites[i] || C.second != Suites[i + 1] || !get_CipherSuites(C.Index))
					continue;
				if (C.KeyExchangeAlgorithm != TSBKeyExchangeAlgorithm.kaRSA && C.KeyExchangeAlgorithm != TSBKeyExchangeAlgorithm.kaDHE ||
					C.SignatureAlgorithm == TSBSignatureAlgorithm.saECDSA || FindCertificate(C.SignatureAlgorithm, C.KeyExchangeAlgorithm) < -1)
					continue;
				int Prio = get_CipherSuitePriorities(C.Index);
				if (Best < 0 || Prio > BestPrio)
				{
					Best = C.Index;
					BestPrio = Prio;
				}
			}
			if (Best < 0)
				return false;
			FVersion = 2;
			FSSLVersion.Major = 3;
			FSSLVersion.Minor = 0;
			FSSL3SecureParams.CipherSuite = SSL3GetCipherSuite(Best);
			FSSL3SecureParams.ClientRandom = SBUtils.__Global.CloneArray(Body, 2, 32);
			FCertificateIndex = FindCertificate(FSSL3SecureParams.CipherSuite.SignatureAlgorithm, FSSL3SecureParams.CipherSuite.KeyExchangeAlgorithm);
			if (FSSL3SecureParams.CipherSuite.SignatureAlgorithm == TSBSignatureAlgorithm.saDSA)
				FDSSParams.Assign(FCertStorage[FCertificateIndex].KeyMaterial);
			FServerState = TSBServerState.ssClientHelloReceived;
			SSL3SendServerHello();
			SSL3SendServerCertificate();
			if (FSSL3SecureParams.CipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaDHE)
				SSL3SendServerKeyExchange();
			if (FClientAuthentication)
				SSL3SendServerCertificateRequest();
			SSL3SendServerHelloDone();
			return true;
		}

		/// <summary>The SSL 3.0 handshake messages of a record after ClientHello.</summary>
		protected internal void SSL3ParseOnHandshakeLayer(byte[] Buffer)
		{
			foreach (byte[] Msg in SplitHandshakeMessages(Buffer))
			{
				if (FError || FClosing)
					return;
				int Type = Msg[0];
				byte[] Body = SBUtils.__Global.CloneArray(Msg, 4, Msg.Length - 4);
				if (Type != 20 && Type != 15)
				{
					FHandshakeMD5.Update(Msg);
					FHandshakeSHA1.Update(Msg);
					AddToHandshakeBuffer(Msg, 0, Msg.Length);
				}
				switch (Type)
				{
					case 11:
						TLS1ParseClientCertificate(Body);
						break;
					case 16:
						byte[] Pre;
						if (FSSL3SecureParams.CipherSuite.KeyExchangeAlgorithm == TSBKeyExchangeAlgorithm.kaRSA)
						{
							Pre = SBSSLCommon.__Global.TLS1RSADecrypt(FCertStorage[FCertificateIndex].KeyMaterial, Body);
							if (Pre == null || Pre.Length != 48)
							{
								Pre = new byte[48];
								SBRandom.__Global.SBRndGenerate(Pre, 0, 48);
							}
						}
						else
						{
							int Len = 0;
							byte[] Yc = SBSSLCommon.__Global.ReadLengthPrefixedArray(Body, 0, Body.Length, 2, ref Len);
							Pre = SBSSLCommon.__Global.TLS1DHAgree(FKeyExchangeDHParams.P, Yc, FKeyExchangeDHParams.X);
						}
						SSL3CalculateMasterSecret(Pre);
						SSL3CalculateKeys();
						break;
					case 15:
						byte[] V = null;
						SSL3CalculateClientVerify(ref V);
						int SigLen = 0;
						TElX509Certificate C = FClientCerts.Count > 0 ? FClientCerts[0] : null;
						if (C == null || !SBSSLCommon.__Global.TLS1VerifyDigest(C.KeyMaterial, C.PublicKeyAlgorithm,
							C.PublicKeyAlgorithm == 0 ? V : SBUtils.__Global.CloneArray(V, 16, 20),
							SBSSLCommon.__Global.ReadLengthPrefixedArray(Body, 0, Body.Length, 2, ref SigLen)))
						{
							SSL3SendServerAlert(2, 42);
							DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adBadCertificate), true, false);
							DoCloseConnection(TSBCloseReason.crError);
							FError = true;
							return;
						}
						FHandshakeMD5.Update(Msg);
						FHandshakeSHA1.Update(Msg);
						AddToHandshakeBuffer(Msg, 0, Msg.Length);
						break;
					case 20:
						SSL3ParseClientFinished(Body);
						break;
					default:
						SSL3SendServerAlert(2, 10);
						DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adUnexpectedMessage), true, false);
						DoCloseConnection(TSBCloseReason.crError);
						FError = true;
						return;
				}
			}
		}
	}
}
