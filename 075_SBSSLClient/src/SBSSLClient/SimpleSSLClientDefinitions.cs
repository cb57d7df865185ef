/*
 * Declares the shared data shapes of an SSL/TLS client: a struct that carries a client certificate
 * and its private key as raw bytes, enums for certificate kinds, close reasons, predefined
 * configurations, roles and SSL 2.0 and SSL 3.0-style handshake states, cipher suite descriptors,
 * and event delegates. The delegates are the hooks through which the client asks the host
 * application for certificates, keys or a raw public key, lets it choose among certificates, or
 * reports certificate status. Wherever a handler must answer, the answer comes back through ref
 * parameters rather than a return value.
 */
using System;

namespace SBSSLClient
{

	/// <summary>
	/// Both byte arrays are plain fields with no length or format checks, so whatever bytes the
	/// caller puts here are stored as they are.
	/// </summary>
	public struct TClientCertificate
	{
		public TClientCertificateType CertificateType;
		public byte[] CertificateData;
		public byte[] PrivateKeyData; 
	}

	public enum TClientCertificateType
	{
	   ccRSA,
	   ccDSS,
	   ccRSADH,
	   ccDSSDH,
	   ccECDSA,
	   ccRSA_ECDH,
	   ccECDSA_ECDH
	}

	public enum TCloseExplain {
	    ceNormal,
		ceBadHandshake,
		ceServerClose 
	}

	/// <summary>
	/// The handler answers by writing to the ref parameters, and it may replace each buffer. Each
	/// size travels as a separate int next to its array rather than being taken from the array's
	/// length.
	/// </summary>
	public delegate void TSBCertificateNeededEvent(Object Sender, ref byte[] CertificateBuffer,
		ref int CertificateSize, ref byte[] PrivateKeyBuffer, ref int PrivateKeySize, 
		TClientCertificateType CertificateType); 

	public delegate void TSBCertificateNeededExEvent(Object Sender, ref SBX509.TElX509Certificate Certificate);

	public delegate void TSBCertificateStatusEvent(Object Sender, SBSSLCommon.TSBCertificateStatusType StatusType,
		 System.Collections.ArrayList Data); 
 
	/// <summary>
	/// The handler writes its choice back through the ref CertificateIndex, which the caller reads
	/// after the event returns.
	/// </summary>
	public delegate void TSBChooseCertificateEvent(Object Sender, SBX509.TElX509Certificate[] Certificates,
      ref int CertificateIndex);
      
	/// <summary>
	/// Given the hint string, one handler call supplies both the identity and the key bytes through
	/// the two ref parameters.
	/// </summary>
	public delegate void TSBClientKeyNeededEvent(Object Sender, string Hint, ref string Identity, ref byte[] Key);

	 
	public enum TSBClientSSLPredefinedConfiguration
	{
		/// <summary>
		/// Default settings are recommended for common usage. 
		/// </summary>
		scpcDefault,
		/// <summary>
		/// This configuration provides comprehensive settings including support for all available TLS extensions. 
		/// </summary>
		scpcComprehensive,
		/// <summary>
		/// This configuration provides highly secure settings that enforces secure cipher suites and version usage. 
		/// </summary>
		scpcHighlySecure,  
		/// <summary>
		/// This configuration provides deprecated set of parameters that enables outdated cipher suites and SSL 3.0 presence. 
		/// </summary>
		scpcOld 
	}

	public delegate void TSBRawPublicKeyNeededEvent(Object Sender, ref SBPublicKeyCrypto.TElPublicKeyMaterial RawPublicKey);

	public enum TSBRole
	{
	  sClient,
	  sServer
	}

	/// <summary>
	/// First, Second and Third hold the three-byte cipher kind code used by SSL 2.0, while
	/// TSSL3CipherSuite needs only First and Second.
	/// </summary>
	public struct TSSL2CipherSuite
	{
	  public short Index;
	  public byte First;
	  public byte Second;
	  public byte Third;
	  public SBSSLCommon.TSBEncryptAlgorithm EncryptAlgorithm;
	  public bool Exportable;
	  public byte HashSize;
	}

	public enum TSSL2ContentType  
	{

	  ctError,
	  ctClientHello,
	  ctClientMasterKey,
	  ctClientFinished,
	  ctServerHello,
	  ctServerVerify,
	  ctServerFinished,
	  ctRequestCertificate,
	  ctClientCertificate
	}

	public enum TSSL2SequenceNumberOwner
	{
	  snServer,
	  snClient
	}

	/// <summary>
	/// Values run from 0 for stAlone to 8 for stClosed, declared in the order of the handshake
	/// steps they name.
	/// </summary>
	public enum TSSL2State
	{
	  stAlone,
	  stClientHelloSent,
	  stServerHelloReceived,
	  stClientMasterKeySent,
	  stServerVerifyReceived,
	  stClientFinishedSent,
	  stServerFinishedReceived,
	  stEncryptedDataTransfer,
	  stClosed
	}

	public struct TSSL3CipherSuite
	{
	  public short Index;
	  public byte First;
	  public byte Second;
	  public bool Exportable;
	  public SBSSLCommon.TSBEncryptAlgorithm EncryptAlgorithm;
	  public SBSSLCommon.TSBDigestAlgorithm DigestAlgorithm;
	  public SBSSLCommon.TSBKeyExchangeAlgorithm KeyExchangeAlgorithm;
	  public SBSSLCommon.TSBSignatureAlgorithm SignatureAlgorithm;
	  public int PRFHashAlgorithm;
	  public byte HashSize;
	  public byte RealHashSize;
	  public byte KeySize;
	  public byte IVSize;
	  public byte BlockSize;
	  public byte PaddingSize;
	  public bool AEADCipher;
	}

	public enum TSSL3State
	{
	  st3Alone,
	  st3ClientHelloSent,
	  st3ServerHelloReceived,
	  st3CertificateReceived,
	  st3ServerKeyExchangeReceived,
	  st3CertificateSent,
	  st3ClientKeyExchangeSent,
	  st3CertificateVerifySent,
	  st3ClientChangeCipherSpecSent,
	  st3FinishedSent,
	  st3ServerChangeCipherSpecReceived,
	  st3ServerFinishedReceived,
	  st3EncryptedDataTransfer,
	  /// <summary>
	  /// This member is declared after st3EncryptedDataTransfer, so its value is 13, higher than
	  /// that of the data-transfer state. Comparing these values by size therefore does not follow
	  /// the order of the handshake.
	  /// </summary>
	  st3ServerHelloDoneReceived,
	  stUnknown
	}
} 
