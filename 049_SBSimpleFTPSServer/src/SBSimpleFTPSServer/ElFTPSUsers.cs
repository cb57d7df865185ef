using System;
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

namespace SBSimpleFTPSServer
{
	public delegate void TSBFTPSServerExceptionEvent(System.Object Sender, System.Exception Ex);
	/// <summary>
	/// Set Reject to true to have the listener close the socket. The value starts as false for each
	/// connection.
	/// </summary>
	public delegate void TSBSimpleFTPSListenerNewConnectionEvent(System.Object Sender, SBSocket.TElSocket Socket, ref bool Reject);
	public delegate void TSBSimpleFTPSServerAuthAttemptEvent(System.Object Sender, string Username, string Password, ref bool Allow);
	public delegate void TSBSimpleFTPSServerBeforeNewConnectionEvent(System.Object Sender, string RemoteIP, int RemotePort, ref bool Reject);
	public delegate void TSBSimpleFTPSServerCloseConnectionEvent(System.Object Sender, TElSimpleFTPSServerSessionThread Session);
	public delegate void TSBSimpleFTPSServerGetServerObjectEvent(System.Object Sender, ref SBFTPSServer.TElFTPSServer Server);
	public delegate void TSBSimpleFTPSServerNewConnectionEvent(System.Object Sender, TElSimpleFTPSServerSessionThread Session);

    /// <summary>
    /// User list that stores TElFTPSUser entries, each with an optional base path and
    /// outgoing/incoming speed limits.
    /// </summary>
    public class TElFTPSUsers : SBUsers.TElUsers
    {
        /// <summary>
        /// New users created by the base list are FTPS users with an empty name. The caller fills
        /// in the real values after creation.
        /// </summary>
        protected internal override SBUsers.TElCustomUser DoCreateNewUser()
        {
            return new TElFTPSUser("");
        }

        /// <summary>
        /// Throws EElUserStorageError when the entry at Index is some other user class, so the
        /// indexer never returns null for a stored entry.
        /// </summary>
        protected internal SBFTPSServer.TElFTPSUser GetFTPSUsers(int Index)
        {
            SBUsers.TElCustomUser Temp = get_Users(Index);
            SBFTPSServer.TElFTPSUser RetVal;
            if (Temp is SBFTPSServer.TElFTPSUser)
            {
                RetVal = Temp as SBFTPSServer.TElFTPSUser;
            }
            else
            {
                throw new SBUsers.EElUserStorageError("Invalid user class");
            }

            return RetVal;
        }

        public void AddFTPSUser(String UserName, String Password)
        {
            TElFTPSUser.MetaClass.Instance.AddUser(this, UserName, Password);
        }

        public void AddFTPSUser(String UserName, String Password, String BasePath)
        {
            TElFTPSUser.MetaClass.Instance.AddUser(this, UserName, Password, BasePath);
        }

        public void AddFTPSUser(String UserName, String Password, String BasePath, int OutgoingSpeedLimit, int IncomingSpeedLimit)
        {
            TElFTPSUser.MetaClass.Instance.AddUser(this, UserName, Password, BasePath, OutgoingSpeedLimit, IncomingSpeedLimit);
        }

        /// <summary>
        /// Replaces the user instead of editing it. Any base path or speed limits set earlier are
        /// lost, because the user is re-added through the two-argument overload.
        /// </summary>
        public void UpdateFTPSUser(String UserName, String Password)
        {
            DeleteUser(UserName);
            AddFTPSUser(UserName, Password);
        }

        /// <summary>
        /// Returns null both when the name is not found and when the stored user is not an FTPS
        /// user.
        /// </summary>
        public TElFTPSUser FindFTPSUser(String UserName)
        {
            SBUsers.TElCustomUser TempUser = FindUser(UserName);
            TElFTPSUser RetVal;
            if ((TempUser is TElFTPSUser))
                RetVal = (TempUser as TElFTPSUser);
            else
                RetVal = null;
            return RetVal;
        }

        /// <summary>
        /// The indexer is named FTPSUsers so that languages without indexer support can call it as
        /// a property of that name.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("FTPSUsers")]
        public TElFTPSUser this[int Index] { get {return GetFTPSUsers(Index);}}

        public TElFTPSUsers(SBUtils.TSBComponentBase AOwner): base(AOwner)
        {
        }
    }
}
