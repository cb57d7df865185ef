/*
 * Holds the per-connection state of an SSL/TLS client for its SSLv2, SSLv3, TLS and DTLS paths,
 * and provides helpers that work on that state. SSL23SendClientHello builds a ClientHello in the
 * SSLv2 layout inside FOutBuffer and sends it. It then feeds the same bytes into the SSL3 or TLS
 * handshake hash and switches reception to SSL3/TLS record headers. SSLParseSRPKeyExchange reads
 * the server's SRP values, checks the prime and the signature, and only then loads them into
 * FSRPParams; on any failure it sends an alert and closes instead. The certificate-type and EC
 * accessors edit FExtensions, ResetCryptos frees every current and previous cipher and key object,
 * and FinalizeZlib ends both compression streams.
 */
using System;
using SBSSLCommon;
using SBSSLConstants;
using SBConstants;
using SBCryptoProv;
using SBCryptoProvManager;
using SBCustomCertStorage;
using SBCustomCrypto;
using SBPublicKeyCrypto;
using SBRandom;
using SBSymmetricCrypto;
using SBUtils;
using SBX509;
using SBZlib;
namespace SBSSLClient
{
	#region Class TElSSLClient
	[System.ComponentModel.ToolboxItem(true)]
	public partial class TElSSLClient : SBSSLCommon.TElSSLClass
	{
		/// <summary>
		/// Protocol version announced by the server; the TLS path keeps its own copy in
		/// FTLS1ServerVersion.
		/// </summary>
		protected internal SBSSLConstants.TSSLVersion FSSLServerVersion;
		protected internal bool FConnectionOpened;
		protected internal bool FIsShuttingDown;
		protected internal SBSSLCommon.TSBCloseConnectionEvent FOnCloseConnection;
		protected internal TSBChooseCertificateEvent FOnCertificateChoose;
		protected internal TSBCertificateNeededEvent FOnCertificateNeeded;
		protected internal TSBCertificateNeededExEvent FOnCertificateNeededEx;
		protected internal TSBRawPublicKeyNeededEvent FOnRawPublicKeyNeeded;
		protected internal TSBClientKeyNeededEvent FOnKeyNeeded;
		protected internal TSBCertificateStatusEvent FOnCertificateStatus;
		protected internal SBSSLCommon.TSBRenegotiationRequestEvent FOnRenegotiationRequest;

		protected internal SBPublicKeyCrypto.TElRSAKeyMaterial FRSAParams;
		protected internal SBPublicKeyCrypto.TElDHKeyMaterial FDHParams;
		protected internal SBPublicKeyCrypto.TElDSAKeyMaterial FDSSParams;
		protected internal SBPublicKeyCrypto.TElSRPKeyMaterial FSRPParams;
		protected internal SBPublicKeyCrypto.TElECKeyMaterial FECParams;
		protected internal byte[] FECKey;
		protected internal int FECCurve;
		protected internal bool FCertificateRequestReceived;

		protected internal SBSSLConstants.TSBCertificateTypeExtension FUsedCertificateTypeExtension;

		/// <summary>
		/// Incoming bytes gather in FByteBuffer; FByteBufferIndex counts what is stored so far, and
		/// FByteBufferNeeded is how many bytes must arrive before parsing can go on.
		/// SSL23SendClientHello resets these to 0 and 1.
		/// </summary>
		protected internal byte[] FByteBuffer;
		protected internal int FByteBufferIndex;
		protected internal int FByteBufferNeeded;
		/// <summary>
		/// Outgoing scratch buffer; SSL23SendClientHello writes the hello from index 2, so it must
		/// be at least 11 + payload + 16 bytes long.
		/// </summary>
		protected internal byte[] FOutBuffer;

		protected internal byte[] FByteHandshakeBuffer;
		protected internal byte[] FHandshakeBufferToSecret;
		protected internal int FByteHandshakeBufferIndex;
		protected internal int FHandshakeBufferToSecretIndex;

		protected internal byte[] FTmpBuffer;
		/// <summary>
		/// 16 random bytes sent as the SSLv2 challenge; the same bytes also become the last 16
		/// bytes of the SSL3/TLS client random.
		/// </summary>
		protected internal byte[] FSSL2Challenge;
		protected internal TSSL2CipherSuite[] FSSL2ClientCipherSuites;
		protected internal byte[] FSSL2ClientReadKey;
		protected internal uint FSSL2ClientSequenceNumber;
		protected internal byte[] FSSL2ClientWriteKey;
		protected internal byte[] FSSL2ConnectionID;
		protected internal TSSL2CipherSuite FSSL2CurrentCipherSuite;
		protected internal byte[] FSSL2InitVector;
		protected internal byte[] FSSL2MasterKey;
		protected internal byte[] FSSL2ServerCertificate;
		protected internal byte[] FSSL2CertificateChallengeData;
		protected internal byte FSSL2PaddingLength;
		protected internal SBSSLCommon.TSBReceiveState FSSL2ReceiveState;
		protected internal ushort FSSL2RecordLength;
		protected internal TSSL2CipherSuite[] FSSL2ServerCipherSuites;
		protected internal uint FSSL2ServerSequenceNumber;
		protected internal byte[] FSSL2SessionID;
		protected internal TSSL2State FSSL2State;

		protected internal SBSymmetricCrypto.TElSymmetricCrypto FInputCrypto;
		protected internal SBSymmetricCrypto.TElSymmetricCrypto FOutputCrypto;
		protected internal byte[] FInputGCMNonce;
		protected internal SBSymmetricCrypto.TElSymmetricKeyMaterial FInputKeyMaterial;
		protected internal SBSymmetricCrypto.TElSymmetricKeyMaterial FOutputKeyMaterial;
		/// <summary>
		/// The Prev* cipher and key objects sit beside the current ones; ResetCryptos frees both
		/// sets.
		/// </summary>
		protected internal SBSymmetricCrypto.TElSymmetricCrypto FPrevInputCrypto;
		protected internal SBSymmetricCrypto.TElSymmetricKeyMaterial FPrevInputKeyMaterial;
		protected internal SBSymmetricCrypto.TElSymmetricCrypto FPrevOutputCrypto;
		protected internal SBSymmetricCrypto.TElSymmetricKeyMaterial FPrevOutputKeyMaterial;

		/// <summary>
		/// Must already hold at least 32 bytes when SSL23SendClientHello writes indexes 0 to 31 on
		/// the SSLv3-only path.
		/// </summary>
		protected internal byte[] FSSL3ClientRandom;
		protected internal byte[] FSSL3ServerRandom;
		protected internal TSSL3CipherSuite[] FSSL3CipherSuites;
		protected internal byte[] FSSL3PreMasterSecret;
		protected internal byte[] FSSL3DHPreMasterSecret;
		protected internal byte[] FSSL3EncryptedPreMasterSecret;
		protected internal byte[] FSSL3MasterSecret;
		protected internal byte[] FSSL3ClientWriteMACSecret;
		protected internal byte[] FSSL3ServerWriteMACSecret;
		protected internal byte[] FSSL3TempServerWriteMACSecret;
		protected internal byte[] FSSL3ClientWriteKey;
		protected internal byte[] FSSL3ServerWriteKey;
		protected internal byte[] FSSL3ClientWriteIV;
		protected internal byte[] FSSL3ServerWriteIV;
		protected internal TSSL3CipherSuite FSSL3CurrentCipherSuite;
		protected internal TSSL3CipherSuite FSSL3PrevCipherSuite;
		protected internal TSSL3State FSSL3State;
		protected internal long FSSL3ClientSeqNum;
		protected internal long FSSL3ServerSeqNum;
		protected internal SBSSLCommon.TSBReceiveState FSSL3ReceiveState;
		protected internal ushort FSSL3RecordLength;
		protected internal SBSSLCommon.TSSL3ContentType FSSL3RecordType;

		protected internal long FTLS1ClientSeqNum;
		protected internal long FTLS1ServerSeqNum;
		protected internal long FTLS1PrevClientSeqNum;
		protected internal int FTLS1ClientEpoch;
		protected internal int FTLS1ServerEpoch;
		protected internal int FTLS1LastPacketEpoch;
		/// <summary>
		/// Must already hold at least 32 bytes when SSL23SendClientHello fills it on the TLS path:
		/// 16 zero bytes, then the 16-byte challenge.
		/// </summary>
		protected internal byte[] FTLS1ClientRandom;
		protected internal byte[] FTLS1ServerRandom;
		protected internal byte[] FTLS1SessionID;
		protected internal TSSL3CipherSuite[] FTLS1CipherSuites;
		protected internal byte[] FTLS1PreMasterSecret;
		protected internal byte[] FTLS1DHPreMasterSecret;
		protected internal byte[] FTLS1ECPreMasterSecret;
		protected internal byte[] FTLS1PSKPreMasterSecret;
		protected internal byte[] FTLS1MasterSecret;
		protected internal byte[] FTLS1ClientWriteMACSecret;
		protected internal byte[] FTLS1ServerWriteMACSecret;
		protected internal byte[] FTLS1TempServerWriteMACSecret;
		protected internal byte[] FTLS1PrevClientWriteMACSecret;
		protected internal byte[] FTLS1PrevServerWriteMACSecret;
		protected internal byte[] FTLS1ClientWriteKey;
		protected internal byte[] FTLS1ServerWriteKey;
		protected internal byte[] FTLS1ClientWriteIV;
		protected internal byte[] FTLS1ServerWriteIV;
		protected internal TSSL3CipherSuite FTLS1CurrentCipherSuite;
		protected internal TSSL3CipherSuite FTLS1PrevCipherSuite;
		protected internal TSSL3State FTLS1State;
		protected internal SBSSLCommon.TSBReceiveState FTLS1ReceiveState;
		protected internal ushort FTLS1RecordLength;
		protected internal SBSSLCommon.TSSL3ContentType FTLS1RecordType;
		protected internal SBSSLConstants.TSSLVersion FTLS1ServerVersion;

		protected internal SBSSLConstants.TSSLVersion FDTLSVersionID;

		protected internal SBZlib.TZlibContext FTLS1ZlibInputCtx;
		protected internal SBZlib.TZlibContext FTLS1ZlibOutputCtx;
		/// <summary>
		/// Set while the matching zlib context is live; FinalizeZlib finalizes only contexts whose
		/// flag is set and always clears both flags.
		/// </summary>
		protected internal bool FZlibInputInitialized;
		protected internal bool FZlibOutputInitialized;

		protected internal bool FKeyAvailable;
		protected internal bool FNegotiationFailed;
		protected internal bool FSecureHandshake;

		protected internal SBCustomCertStorage.TElCustomCertStorage FCertStorage;

		protected internal bool FSessionClosed;
		protected internal bool FRenegotiating;

		protected internal SBCustomCertStorage.TElCustomCertStorage FClientCertStorage;
		protected internal SBCustomCertStorage.TElMemoryCertStorage FClientCertificates;
		protected internal SBCustomCrypto.TElKeyMaterialStorage FClientRawKeyStorage;
		protected internal SBCustomCrypto.TElKeyMaterialStorage FClientRawKeys;
		protected internal int FClientRawKeyIndex;

		/// <summary>
		/// Extensions this client offers. The certificate-type and EC accessors below write into it
		/// and switch the extension on.
		/// </summary>
		protected internal SBSSLCommon.TElClientSSLExtensions FExtensions;
		protected internal SBSSLCommon.TElServerSSLExtensions FPeerExtensions;
		protected internal byte[] FPSKIdentityHint;
		protected internal int FMaxFragmentLength;

		protected internal byte[] FHandshakeSpool;

		protected internal byte[] FDTLSCookie;
		protected internal bool FDTLSHelloVerifyRequestReceived;
		protected internal byte[] FDTLSHandshakeCache;

		protected internal byte[] FClientHelloCache;

		protected internal int FCertHashAlgorithm;
		protected internal int FClientCertHashAlgorithm;
		protected internal SBSSLCommon.TSBSignatureAlgorithm FClientCertSigAlgorithm;

		protected internal string FSRPUsername;
		protected internal string FSRPPassword;

		protected internal byte[] FSessionTicket;

		protected internal byte[] FLastClientVerify;
		protected internal byte[] FLastServerVerify;

		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

		protected internal bool FUseNewClientCertificateTypeExtension;
		protected internal bool FUseNewServerCertificateTypeExtension;
		protected internal bool FUseExtendedMasterSecret;

		protected internal byte[] FSSL3SessionID;

		protected internal SBX509.TElX509CertificateChain FChain;

		/// <summary>
		/// Reading also sets the server certificate-type extension Enabled and sets its
		/// ExtensionType, so a plain query leaves the extension switched on.
		/// </summary>
		protected internal SBSSLConstants.TElSSLCertificateType FGetCertType(int Index)
		{
			FExtensions.ServerCertificateType.Enabled = true;
			SBSSLConstants.TElSSLCertificateType ct = FExtensions.ServerCertificateType.GetCertType(Index);
			FExtensions.ServerCertificateType.ExtensionType = 9;
			return ct;
		}

		/// <summary>
		/// Setting a slot also switches the extension on and sets its ExtensionType, the same as
		/// the getter.
		/// </summary>
		protected internal void FSetCertType(int Index, SBSSLConstants.TElSSLCertificateType Value)
		{
			FExtensions.ServerCertificateType.Enabled = true;
			FExtensions.ServerCertificateType.SetCertType(Index, Value);
			FExtensions.ServerCertificateType.ExtensionType = 9;
		}

		/// <summary>
		/// Client-side twin of FGetCertType: reading switches the client certificate-type extension
		/// on as well.
		/// </summary>
		protected internal SBSSLConstants.TElSSLCertificateType FGetClientCertType(int Index)
		{
			FExtensions.ClientCertificateType.Enabled = true;
			SBSSLConstants.TElSSLCertificateType ct = FExtensions.ClientCertificateType.GetCertType(Index);
			FExtensions.ClientCertificateType.ExtensionType = 9;
			return ct;
		}

		protected internal void FSetClientCertType(int Index, SBSSLConstants.TElSSLCertificateType Value)
		{
			FExtensions.ClientCertificateType.Enabled = true;
			FExtensions.ClientCertificateType.SetCertType(Index, Value);
			FExtensions.ClientCertificateType.ExtensionType = 9;
		}

		/// <summary>
		/// Frees each current and previous cipher and key object that is not null. A local of type
		/// object goes into FreeAndNil because a C# ref argument must match the parameter type
		/// exactly; the result is then cast and written back into the field.
		/// </summary>
		protected internal void ResetCryptos()
		{
			object tmp;

			if (FInputCrypto != null)
			{
				tmp = FInputCrypto;
				SBUtils.__Global.FreeAndNil(ref tmp);
				FInputCrypto = (SBSymmetricCrypto.TElSymmetricCrypto)tmp;
			}
			if (FOutputCrypto != null)
			{
				tmp = FOutputCrypto;
				SBUtils.__Global.FreeAndNil(ref tmp);
				FOutputCrypto = (SBSymmetricCrypto.TElSymmetricCrypto)tmp;
			}
			if (FInputKeyMaterial != null)
			{
				tmp = FInputKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tmp);
				FInputKeyMaterial = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tmp;
			}
			if (FOutputKeyMaterial != null)
			{
				tmp = FOutputKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tmp);
				FOutputKeyMaterial = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tmp;
			}
			if (FPrevInputCrypto != null)
			{
				tmp = FPrevInputCrypto;
				SBUtils.__Global.FreeAndNil(ref tmp);
				FPrevInputCrypto = (SBSymmetricCrypto.TElSymmetricCrypto)tmp;
			}
			if (FPrevInputKeyMaterial != null)
			{
				tmp = FPrevInputKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tmp);
				FPrevInputKeyMaterial = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tmp;
			}
			if (FPrevOutputCrypto != null)
			{
				tmp = FPrevOutputCrypto;
				SBUtils.__Global.FreeAndNil(ref tmp);
				FPrevOutputCrypto = (SBSymmetricCrypto.TElSymmetricCrypto)tmp;
			}
			if (FPrevOutputKeyMaterial != null)
			{
				tmp = FPrevOutputKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tmp);
				FPrevOutputKeyMaterial = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tmp;
			}
		}

		/// <summary>
		/// Stores the curve flag first, then sets the ExtensionType and enables the extension, so
		/// any curve change makes the extension go out.
		/// </summary>
		protected internal void FSetECCurves(int Index, bool Enabled)
		{
			FExtensions.ECCurves.SetCurves(Index, Enabled);
			FExtensions.ECCurves.ExtensionType = 10;
			FExtensions.ECCurves.Enabled = true;
		}

		protected internal void FSetECPoints(int Index, bool Enabled)
		{
			FExtensions.ECPoints.SetPointType((byte)Index, Enabled);
			FExtensions.ECPoints.ExtensionType = 11;
			FExtensions.ECPoints.Enabled = true;
		}

		/// <summary>
		/// Unlike the certificate-type getters, this does not enable anything: while the extension
		/// is disabled every curve reads as false.
		/// </summary>
		protected internal bool FGetECCurves(int Index)
		{
			bool Result;

			if (FExtensions.ECCurves.Enabled)
			{
				Result = FExtensions.ECCurves.IsCurveEnabled(Index);
			}
			else
			{
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// Returns false for every point type while ECPoints is disabled, whatever flags it holds.
		/// </summary>
		protected internal bool FGetECPoints(int Index)
		{
			bool Result;

			if (FExtensions.ECPoints.Enabled)
			{
				Result = FExtensions.ECPoints.GetPointType((byte)Index);
			}
			else
			{
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// The 64 KiB output buffer only gives the compressor room to flush its final output; that
		/// data is not kept and the buffer is released.
		/// </summary>
		protected internal void FinalizeZlib()
		{
			byte[] outputBuffer = null;

			try
			{
				if (FZlibOutputInitialized)
				{
					uint outputSize = 65536;
					SBUtils.__Global.SetLength(ref outputBuffer, (int)outputSize);
					SBZlib.__Global.FinalizeCompressionEx(ref FTLS1ZlibOutputCtx, ref outputBuffer, ref outputSize);
				}

				if (FZlibInputInitialized)
				{
					SBZlib.__Global.FinalizeDecompressionEx(ref FTLS1ZlibInputCtx);
				}
			}
			finally
			{
				FZlibOutputInitialized = false;
				FZlibInputInitialized = false;
				SBUtils.__Global.ReleaseArray(ref outputBuffer);
			}
		}

		/// <summary>
		/// Maps each suite component to a provider algorithm id and asks the global default crypto
		/// provider manager whether it is supported. Any id of 0 skips that check; the first
		/// unsupported id makes the result false.
		/// </summary>
		protected internal bool IsCipherSuiteSupportedByCryptoProvider(SBSSLCommon.TSBEncryptAlgorithm EncAlg, SBSSLCommon.TSBDigestAlgorithm DigAlg, SBSSLCommon.TSBKeyExchangeAlgorithm KexAlg, SBSSLCommon.TSBSignatureAlgorithm SigAlg)
		{
			int I;
			int HashAlg = 32767;
			int SecAlg, SecAlgParam, PubKeyAlg, SignAlg;

			for (I = 0; I <= 5; I++)
			{
				if (y[I] == DigAlg)
				{
					HashAlg = z[I];
					break;
				}
			}

			SecAlg = 32767;
			SecAlgParam = 0;
			// Same lookup for the cipher: ab gives the id and ac the extra parameter passed with
			// it. Both stay at 32767 and 0 when nothing matches.
			for (I = 0; I <= 15; I++)
			{
				if (aa[I] == EncAlg)
				{
					SecAlg = ab[I];
					SecAlgParam = ac[I];
					break;
				}
			}

			PubKeyAlg = 32767;
			for (I = 0; I <= 14; I++)
			{
				if (ad[I] == KexAlg)
				{
					PubKeyAlg = ae[I];
					break;
				}
			}

			SignAlg = 32767;
			for (I = 0; I <= 4; I++)
			{
				if (af[I] == SigAlg)
				{
					SignAlg = ag[I];
					break;
				}
			}

			bool Result = false;
			if (HashAlg != 0)
			{
				if (!SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(HashAlg, 0))
				{
					return Result;
				}
			}

			if (SecAlg != 0)
			{
				if (!SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(SecAlg, SecAlgParam))
				{
					return Result;
				}
			}

			if (PubKeyAlg != 0)
			{
				if (!SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(PubKeyAlg, 0))
				{
					// An unsupported key-exchange id is tolerated only when it equals 29704 and
					// the manager's engine type is not cetFIPS; any other unsupported id, or that
					// id under the FIPS engine, fails the check.
					if ((PubKeyAlg != 29704) || (SBCryptoProvManager.__Global.DefaultCryptoProviderManager().EngineType == SBCryptoProvManager.TSBCryptoEngineType.cetFIPS))
					{
						return Result;
					}
				}
			}

			if (SignAlg != 0)
			{
				if (!SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(SignAlg, 0))
				{
					return Result;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads the prime, the generator, the salt and the server value in that order. The salt
		/// has a 1-byte length prefix and the other three have 2-byte prefixes. Whatever follows
		/// them is the signature block.
		/// </summary>
		protected internal void SSLParseSRPKeyExchange(byte[] Buffer)
		{
			TElSSLClient Self = this;
			byte[] prime = null;
			byte[] gene = null;
			byte[] salt = null;
			byte[] gb = null;

			int SrcIndex;
			int tmpLength = 0;
			// i counts the bytes taken by the four fields, so Buffer[0..i) is the signed data and
			// the signature starts at i.
			int i = 0;

			SrcIndex = 0;
			int DataLen;
			if (Buffer != null)
			{
				DataLen = Buffer.Length;
			}
			else
			{
				DataLen = 0;
			}

			try
			{
				prime = SBSSLCommon.__Global.ReadLengthPrefixedArray(Buffer, SrcIndex, DataLen, 2, ref tmpLength);
				// A prime shorter than 128 bytes is rejected. For example, a 64-byte prime throws
				// here, while a 256-byte one passes on to the trust check.
				if ((prime != null ? prime.Length : 0) < 128)
				{
					throw new SBUtils.ESecureBlackboxError("SRP prime is too short");
				}
				else
				{
					// Option bit 32 also requires the prime to be one IsTrustedSRPPrime accepts.
					if (((Options & 32) == 32) && (!Self.IsTrustedSRPPrime(prime)))
					{
						throw new SBUtils.ESecureBlackboxError("SRP prime is not trusted");
					}
				}

				SrcIndex += tmpLength;
				DataLen -= tmpLength;
				i += tmpLength;
				gene = SBSSLCommon.__Global.ReadLengthPrefixedArray(Buffer, SrcIndex, DataLen, 2, ref tmpLength);
				SrcIndex += tmpLength;
				DataLen -= tmpLength;
				i += tmpLength;
				salt = SBSSLCommon.__Global.ReadLengthPrefixedArray(Buffer, SrcIndex, DataLen, 1, ref tmpLength);
				SrcIndex += tmpLength;
				DataLen -= tmpLength;
				i += tmpLength;
				// SrcIndex is not advanced after the last field; DataLen still shrinks, so DataLen
				// ends as the number of bytes left after offset i.
				gb = SBSSLCommon.__Global.ReadLengthPrefixedArray(Buffer, SrcIndex, DataLen, 2, ref tmpLength);
				DataLen -= tmpLength;
				i += tmpLength;
			}
			catch (System.Exception E_)
			{
				// When the default handler says so, the exception is rethrown; otherwise any read
				// or validation error becomes a decode_error alert, an error report and a closed
				// connection.
				if (SBUtils.__Global.DefaultExceptionHandler(E_))
				{
					throw;
				}

				Self.SSLSendAlert(SBSSLCommon.TSBAlertLevel.alDefault, SBSSLCommon.TSBAlertDescription.adDecodeError);
				Self.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.TSBAlertDescription.adDecodeError), true, false);
				DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
				return;
			}

			/* verify signature */
			if (!Self.SSL3ValidateKeyExchangeSignature(Buffer, 0, i, Buffer, i, DataLen))
			{
				// A bad signature sends handshake_failure and returns before FSRPParams is
				// touched, so the server's values are never loaded.
				Self.SSLSendAlert(SBSSLCommon.TSBAlertLevel.alDefault, SBSSLCommon.TSBAlertDescription.adHandshakeFailure);
				Self.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.TSBAlertDescription.adHandshakeFailure), true, false);
				DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
				return;
			}

			// Reached only after parsing and the signature check both succeed.
			FSRPParams.LoadPublicValues(prime, gene, salt, gb);
		}

		protected internal bool IsTrustedSRPPrime(byte[] N)
		{
			return SBPublicKeyCrypto.TElSRPPublicKeyCrypto.MetaClass.Instance.IsTrustedPrime(N);
		}

		protected internal void SSL23SendClientHello()
		{
			TElSSLClient Self = this;
			int payloadSize;
			int tmpLength, i;
			byte[] tmpArray = default;
			byte[] prependedHandshakeMessage = null;

			try
			{
				// TLS takes precedence: with the TLS flag set, the SSLv3 branch is skipped even if
				// SSLv3 is also enabled.
				tmpLength = 0;
				tmpArray = FOutBuffer;
				if ((FVersions & 4/* sbSSLv31 */) == 4/* sbSSLv31 */)
				{
					/* write payload */
					Self.TLS1Init();
					// Bytes from index 2 follow the SSLv2 CLIENT-HELLO layout: message type 1,
					// then two version bytes, then the cipher-spec, session-id and challenge
					// lengths.
					tmpArray[2] = 1;
					tmpArray[3] = 3;
					// The highest enabled flag picks the minor version byte: 3 if flag 16 is set,
					// else 2 if flag 8 is set, else 1. For example, FVersions = 4|8 gives version
					// bytes 3,2.
					if ((FVersions & 16/* sbTLSv11 */) == 16/* sbTLSv11 */)
					{
						tmpArray[4] = 3;
					}
					else
					{
						if ((FVersions & 8/* sbSSLv32 */) == 8/* sbSSLv32 */)
						{
							tmpArray[4] = 2;
						}
						else
						{
							tmpArray[4] = 1;
						}
					}
					tmpLength = FTLS1CipherSuites != null ? FTLS1CipherSuites.Length : 0;
				}
				else
				{
					// Mask 6 equal to 2 means SSLv3 is enabled without flag 4, so this branch runs
					// only on the SSLv3-only path.
					if ((FVersions & 6/* SSLv30Or31 */) == 2/* sbSSLv30 */)
					{
						/* write payload */
						Self.SSL3Init();
						tmpArray[2] = 1;
						tmpArray[3] = 3;
						tmpArray[4] = 0;
						tmpLength = FSSL3CipherSuites != null ? FSSL3CipherSuites.Length : 0;
					}
				}
				// Records the version bytes just written as the highest version this client
				// offered.
				FClientMaxVersion.Major = tmpArray[3];
				FClientMaxVersion.Minor = tmpArray[4];


				// Each suite takes 3 bytes. For example, 2 SSLv2 suites and 10 TLS suites give 36
				// bytes (0x00, 0x24).
				payloadSize = ((FSSL2ClientCipherSuites != null ? FSSL2ClientCipherSuites.Length : 0) + tmpLength) * 3;
				tmpArray[5] = (byte)(((payloadSize) >> 8) & 0xFF);
				tmpArray[6] = (byte)((payloadSize) & 0xFF);
				// Session-id length is 0, and the challenge length is 16.
				tmpArray[7] = 0;
				tmpArray[8] = 0;
				tmpArray[9] = 0;
				tmpArray[10] = 16;
				for (i = 0; i <= ((FSSL2ClientCipherSuites != null ? FSSL2ClientCipherSuites.Length : 0) - 1); i++)
				{
					tmpArray[11 + i * 3] = FSSL2ClientCipherSuites[i].First;
					tmpArray[11 + i * 3 + 1] = FSSL2ClientCipherSuites[i].Second;
					tmpArray[11 + i * 3 + 2] = FSSL2ClientCipherSuites[i].Third;
				}
				if ((FVersions & 4/* sbSSLv31 */) == 4/* sbSSLv31 */)
				{
					/* convert the cipher suites */
					for (i = 0; i <= ((FTLS1CipherSuites != null ? FTLS1CipherSuites.Length : 0) - 1); i++)
					{
						tmpArray[11 + i * 3 + 0 + (FSSL2ClientCipherSuites != null ? FSSL2ClientCipherSuites.Length : 0) * 3] = 0;
						tmpArray[11 + i * 3 + 1 + (FSSL2ClientCipherSuites != null ? FSSL2ClientCipherSuites.Length : 0) * 3] = FTLS1CipherSuites[i].First;
						tmpArray[11 + i * 3 + 2 + (FSSL2ClientCipherSuites != null ? FSSL2ClientCipherSuites.Length : 0) * 3] = FTLS1CipherSuites[i].Second;
					}

					/* generate client random */
					SBUtils.__Global.SetLength(ref FSSL2Challenge, 16);
					// The challenge follows the suites at 11 + payloadSize. The 32-byte client
					// random is 16 zero bytes followed by the challenge, so the server can derive
					// the same random from it.
					for (i = 0; i <= 15; i++)
					{
						FSSL2Challenge[i + 0] = (byte)SBRandom.__Global.SBRndGenerate((uint)256);
						tmpArray[11 + payloadSize + i] = FSSL2Challenge[i + 0];
						FTLS1ClientRandom[i] = 0;
						FTLS1ClientRandom[i + 16] = FSSL2Challenge[i + 0];
					}
				}
				else
				{
					if ((FVersions & 6/* SSLv30Or31 */) == 2/* sbSSLv30 */)
					{
						/* convert the cipher suites */
						for (i = 0; i <= ((FSSL3CipherSuites != null ? FSSL3CipherSuites.Length : 0) - 1); i++)
						{
							tmpArray[11 + i * 3 + 0 + (FSSL2ClientCipherSuites != null ? FSSL2ClientCipherSuites.Length : 0) * 3] = 0;
							tmpArray[11 + i * 3 + 1 + (FSSL2ClientCipherSuites != null ? FSSL2ClientCipherSuites.Length : 0) * 3] = FSSL3CipherSuites[i].First;
							tmpArray[11 + i * 3 + 2 + (FSSL2ClientCipherSuites != null ? FSSL2ClientCipherSuites.Length : 0) * 3] = FSSL3CipherSuites[i].Second;
						}

						/* generate client random */
						SBUtils.__Global.SetLength(ref FSSL2Challenge, 16);
						for (i = 0; i <= 15; i++)
						{
							FSSL2Challenge[i + 0] = (byte)SBRandom.__Global.SBRndGenerate((uint)256);
							tmpArray[11 + payloadSize + i] = FSSL2Challenge[i + 0];
							FSSL3ClientRandom[i] = 0;
							FSSL3ClientRandom[i + 16] = FSSL2Challenge[i + 0];
						}
					}
				}

				FSSL2State = TSSL2State.stClientHelloSent;
				// The message is 9 header bytes, the suites and 16 challenge bytes. With the
				// example above that is 9 + 36 + 16 = 61 bytes.
				Self.SSL2SendOnRecordLayer(9 + payloadSize + 16);

				if ((FVersions & 4/* sbSSLv31 */) == 4/* sbSSLv31 */)
				{
					/* compute hash */
					SBUtils.__Global.SetLength(ref prependedHandshakeMessage, 9 + payloadSize + 16);
					SBUtils.__Global.SBMove(tmpArray, 2, prependedHandshakeMessage, 0, prependedHandshakeMessage.Length);
					Self.TLS1AddToHash(prependedHandshakeMessage);
					FSSLVersion.Major = 2;
					FSSLVersion.Minor = 31;
					// The reply is expected as SSL3/TLS records, so only the receive state for the
					// chosen protocol is armed.
					FTLS1ReceiveState = TSBReceiveState.rsRecordHeaderWanted;
				}
				else
				{
					if ((FVersions & 6/* SSLv30Or31 */) == 2/* sbSSLv30 */)
					{
						/* compute hash */
						SBUtils.__Global.SetLength(ref prependedHandshakeMessage, 9 + payloadSize + 16);
						SBUtils.__Global.SBMove(tmpArray, 2, prependedHandshakeMessage, 0, prependedHandshakeMessage.Length);
						Self.SSL3AddToHash(prependedHandshakeMessage);
						FSSLVersion.Major = 2;
						FSSLVersion.Minor = 30;
						FSSL3ReceiveState = TSBReceiveState.rsRecordHeaderWanted;
					}
				}
				FByteBufferIndex = 0;
				FByteBufferNeeded = 1;
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref tmpArray);
				SBUtils.__Global.ReleaseArray(ref prependedHandshakeMessage);
			}
		}
	}
	#endregion
}
