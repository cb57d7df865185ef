using System;
using System.IO;
using SBUtils;
using SBConstants;
using SBException;
using SBSSLSessionCache;
using SBSocket;
using SBWinsock;
using SBSSLSocket;
using SBSSLTrustLibrary;
using SBASN1Objects;
using SBSSLPKIFormats;
using SBX509;
using SBSSLExtension;
using SBSSLCommon;
using SBSMIMEUtils;
using SBCustomCertStorage;
using SBRandom;
using SBSSLPrivateKeyStorage;
using SBSSLCipher;
using SBPEMUtils;
using SBTrustStorage;
using SBCDP;
using SBPDFCrypto;
using SBRelativeSeek;
using SBECCConstants;
using SBCryptoProv;
using SBThreading;
using SBPublicKeyCrt;
using SBSHA2;
using SBSSLCertStorage;
using SBBlindSeek;
using SBUsers;
using SBFTPSServer;
using SBSSLFilePrivateKeyStorage;
using SBSSLCRLStorage;
using SBSCPKCS8Utils;
using SBSSLServer;
using SBDateTime;
using SBHTTPConstants;
using SBSMIME;
using SBHTTPSConstants;
using SBX509Utils;
using SBECCUtils;
using SBSCPublicKey;
using SBCacheDataPool;
using SBHTTPSClient;
using SBScheduledTasks;
using SBLDAPFilter;
using SBLDAPClient;
using SBOID;
using SBPublicKeyCryptography;
using SBHTTPProxyConstants;
using SBASN1Tree;
using SBPKCS7;
using SBPEM;
using SBX509Extensions;
using SBOCSPUtils;
using SBNameValue;
using SBEncoding;
using SBX509Exceptions;
using SBPKCS7Utils;
using SBHTTPConnection;
using SBInternetProxy;
using SBPKCS12;
using SBHTTPClient;
using SBHTTPServer;
using SBHTTPUtils;
using SBOCSPClient;
using SBCRLCommon;
using SBStromokAccess;
using SBLDAP;
using SBPEMKeyPair;
using SBHTTPClientUtils;
using SBHTTPCookies;
using SBRawPKI;
using SBASN1;
using SBOCSPExceptions;
using SBInputProvider;
using SBCustomCertificateStorage;
using SBCustomCertStores;
using SBLDAPStore;
using SBPublicKeyCrtExtCDP;
using SBPFX;
using SBPublicKeyCrtExtPC;
using SBPublicKeyCrtExtKU;
using SBPublicKeyCrtExtSKI;
using SBPublicKeyCrtExtAKI;
using SBPublicKeyCrtExtAIA;
using SBCrl;
using SBCrlEntryExtReasonCode;
using SBCRLStorage;
using SBLDIF;
using SBLDIFObject;
using SBLDAPConstants;
using SBLDAPObject;
using SBPrivateKeyCrt;
using SBRSAKeyMaterial;
using SBSSHKeyMaterial;
using SBSSHCommon;
using SBDSAKeyMaterial;
using SBGostKeyMaterial;
using SBDHKeyMaterial;
using SBRSASSA;
using SBRSA;
using SBECCKeyMaterial;
using SBECDSA;
using SBDSA;
using SBRijndael;
using SBGOSTCrypt;
using SBECGOST;
using SBGOST;
using SBECDH;
using SBDH;
using SBECMQVSchemeClient;
using SBECMQVSchemeCommon;
using SBGOST2012;
using SBECDHC;
using SBConnection;
using SBCustomCryptoProvider;
using SBConstantsArrays;
using SBXMLConstants;
using SBDNSUtils;
using SBRandomDRBG;
using SBSSHFileStream;
using SBMD2;
using SBSSLConstants;
using SBSASLCommon;
using SBMD5;
using SBSHA1;
using SBMD4;
using SBALERT;
using SBDNS;
using SBGOST341194;
using SBXMLUtils;
using SBDNSMessages;
using SBXMLDefs;
using SBRC4;
using SBHMAC;
using SBHashFunction;
using SBBase64;
using SBSharedResource;
using SBByteArrayOperations;
using SBCustomCertStoragePKCS11;
using SBEncoding;
using SBPKCS5v2;
using SBConstantsArrays;
using SBSimpleDFT;
using SBCipher;
using SBPKCS12Utils;
using SBASN1Tree;
using SBASN1Debug;
using SBWindowsCertStorage;
using SBPKCS11;
using SBECDHC;
using SBECDH;
using SBConstants;
using SBDSA;
using SBDH;
using SBECDSA;
using SBGOST2012;
using SBMD4;
using SBGOST341194;
using SBHMAC;
using SBHashFunction;
using SBDNSMessages;
using SBX509Extensions;
using SBPublicKeyCrtExtAIA;
using SBPublicKeyCrtExtSKI;
using SBPublicKeyCrtExtAKI;
using SBPublicKeyCrtExtCDP;
using SBPublicKeyCrtExtKU;
using SBPublicKeyCrtExtPC;
using SBX509Exceptions;
using SBCrlEntryExtReasonCode;
using SBCrl;
using SBECGOST;
using SBGOSTCrypt;
using SBGOST;
using SBSSHKeyMaterial;
using SBSSHCommon;
using SBRijndael;
using SBRC4;
using SBPKCS5v2;
using SBSHA2;
using SBMD2;
using SBMD5;
using SBSHA1;
using SBECDSA;
using SBDSA;
using SBRSASSA;
using SBRSA;
using SBDHKeyMaterial;
using SBRawPKI;
using SBECCUtils;
using SBECCKeyMaterial;
using SBRSAKeyMaterial;
using SBDSAKeyMaterial;
using SBGostKeyMaterial;
using SBX509Utils;
using SBPKCS12Utils;
using SBOCSPExceptions;
using SBOCSPUtils;

namespace SBFTPSServer
{
	/// <summary>
	/// The public status shown to handlers, such as TSBFTPSServerDataConnectionNeededEvent, which
	/// sets it through a ref parameter.
	/// </summary>
	public enum TSBFTPSConnectionStatus : int
	{
		fcsDisconnected,
		fcsPending,
		fcsConnected
	}

	/// <summary>
	/// The order of the values follows the connection's life: connect, TLS handshake, connected,
	/// TLS shutdown, closed. Both enums are backed by int, so reordering the values changes their
	/// numbers.
	/// </summary>
	public enum TSBFTPSInternalConnectionStatus : int
	{
		fcisNotConnected,
		fcisPending,
		fcisEstablishingSSL,
		fcisConnected,
		fcisShuttingDownSSL,
		fcisDisconnected
	}

	public delegate void TSBFTPSServerBeforeSendReplyEvent(System.Object Sender, ref int Code, ref String Reply, String Command);
	public delegate void TSBFTPSServerCommandProcessedEvent(System.Object Sender, String Command, int ReplyCode);
	public delegate void TSBFTPSServerCommandReceivedEvent(System.Object Sender, String Command, String Parameters, ref bool Ignore);
	public delegate void TSBFTPSServerCommandUnhandledEvent(System.Object Sender, String Command, String Parameters, ref bool Ignore);
	public delegate void TSBFTPSServerDataConnectionCloseEvent(System.Object Sender);
	/// <summary>
	/// The handler reports the data connection's state by writing to Status.
	/// </summary>
	public delegate void TSBFTPSServerDataConnectionNeededEvent(System.Object Sender, ref TSBFTPSConnectionStatus Status);
	public delegate void TSBFTPSServerDataPortChangeEvent(System.Object Sender, String Address, int Port, ref bool Success);
	/// <summary>
	/// A non-zero ErrorCode that the handler sets is read by the caller. Directory is passed by
	/// reference so the handler can rewrite the path.
	/// </summary>
	public delegate void TSBFTPSServerDirectoryRequestEvent(System.Object Sender, ref String Directory, ref int ErrorCode);
	public delegate void TSBFTPSServerEstablishSecureConnectionEvent(System.Object Sender, SBSSLServer.TElSSLServer Server);
	public delegate void TSBFTPSServerExtPassiveModeRequestEvent(System.Object Sender, String Protocol, ref int Port, ref bool Success);
	public delegate void TSBFTPSServerFileAllocateEvent(System.Object Sender, long Size, ref bool Success);
	public delegate void TSBFTPSServerFileInfoNeededEvent(System.Object Sender, String Path, TElFTPSServerFileInfo Info, ref int ErrorCode);
	public delegate void TSBFTPSServerFileListItemRequestEvent(System.Object Sender, TElFTPSServerFileInfo Item, ref int ErrorCode);
	public delegate void TSBFTPSServerFileRenameRequestEvent(System.Object Sender, String OldName, String NewName, ref int ErrorCode);
	public delegate void TSBFTPSServerFileRequestEvent(System.Object Sender, String Path, ref int ErrorCode);

	public enum TSBFTPSServerFileType : int
	{
		fstFile,
		fstDirectory,
		fstCurrentDirectory
	}
	#pragma warning disable 0649

	/// <summary>
	/// Attribute values are held as a plain int. Both fields keep their default of 0 unless
	/// assigned elsewhere.
	/// </summary>
	internal static class TSBFTPSServerFileAttribute
	{
		public static int Value;	
	}
	internal static class TSBFTPSServerFileAttributes
	{
		public static int Value;	
	}
	public delegate void TSBFTPSServerHostRequestEvent(System.Object Sender, String Host, ref int ErrorCode);
	public delegate void TSBFTPSServerInformationRequestEvent(System.Object Sender, ref String Information);
	public delegate void TSBFTPSServerPassiveModeRequestEvent(System.Object Sender, ref String Address, ref int Port, ref bool Success);
	public delegate void TSBFTPSServerPasswordAuthEvent(System.Object Sender, String Login, String Password, ref bool Allow);
	public delegate void TSBFTPSServerRestartTransferRequestEvent(System.Object Sender, long Offset, ref bool Success);
	public delegate void TSBFTPSServerSiteCommandEvent(System.Object Sender, String Parameters, ref int ErrorCode, ref String Response);
	/// <summary>
	/// Setting Abort to true asks for the running transfer to stop.
	/// </summary>
	public delegate void TSBFTPSServerTransferProgressEvent(System.Object Sender, long Progress, long Total, ref bool Abort);
	/// <summary>
	/// The handler decides both whether the login may proceed and whether a password step follows.
	/// </summary>
	public delegate void TSBFTPSServerUsernameReceivedEvent(System.Object Sender, String Login, ref bool Allow, ref bool NeedsPassword);

    #pragma warning restore 0649
}
