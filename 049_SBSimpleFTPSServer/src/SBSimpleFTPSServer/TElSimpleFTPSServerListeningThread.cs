using System;
using System.Collections.Generic;
using System.Threading;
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
	/// <summary>
	/// Background thread that polls the listening socket, offers each accepted connection to the
	/// OnNewConnection handler, and closes any connection the handler rejects or that arrives with
	/// no handler set.
	/// </summary>
	public class TElSimpleFTPSServerListeningThread : SBThreading.TElThread
	{
	  protected internal bool FDisposed;
		protected internal SBSocket.TElSocket FSocket;
		protected internal TElSimpleFTPSServer FOwner;
		protected internal TSBSimpleFTPSListenerNewConnectionEvent FOnNewConnection;
		protected internal SBUtils.TNotifyEvent FOnClose;
		protected internal SBSocket.TElSocket FNewSocket;
		protected internal bool FReject;
		/// <summary>
		/// Factory type that lets the threading library create this thread class by type. Its
		/// new(Boolean) overload ignores the flag and always creates the thread suspended.
		/// </summary>
		public new class MetaClass : SBThreading.TElThread.MetaClass
		{
		  internal static readonly TElSimpleFTPSServerListeningThread.MetaClass fInstance = new TElSimpleFTPSServerListeningThread.MetaClass();
		  public static TElSimpleFTPSServerListeningThread.MetaClass Instance { get {return fInstance;} }
		  public override System.Type ActualType {get { return typeof(TElSimpleFTPSServerListeningThread);}}
		  public override Object @new(Boolean CreateSuspended)
		  {
		    return new TElSimpleFTPSServerListeningThread(CreateSuspended);
		  }
		  public virtual Object @new(TElSimpleFTPSServer Owner)
		  {
		    return new TElSimpleFTPSServerListeningThread(Owner);
		  }
		}
		/// <summary>
		/// Runs the handler with FReject passed by reference, so the handler's last write decides.
		/// Execute sets FReject to false just before this call, so a handler that never writes it
		/// accepts the connection.
		/// </summary>
		protected internal void DoNewConnection()
		{
			if (FOnNewConnection != null)
			{
				FOnNewConnection(this, FNewSocket, ref FReject);
			}
		}

		/// <summary>
		/// The nested try blocks fix the shutdown order. The listening socket is closed first, then
		/// a non-fatal error is passed to DefaultExceptionHandler, and OnClose fires last, even
		/// when an error is rethrown.
		/// </summary>
		protected override void Execute()
		{
			try
			{
				try
				{
					try
					{
						while (!Terminated)
						{
							// Cleared on every pass so that a timeout with no new connection
							// leaves null rather than the previous pass's socket.
							FNewSocket = null;
							// Waits at most 1 in the library's timeout unit, so the loop checks
							// Terminated regularly and Terminate takes effect without waiting for
							// a client.
							FSocket.Accept(1, ref FNewSocket);
							if (FNewSocket != null)
							{
								// Connections are refused by default: with no handler attached,
								// the else branch sets FReject and the socket is closed.
								FReject = false;
								if (FOnNewConnection != null)
								{
									DoNewConnection();
								}
								else
								{
									FReject = true;
								}
								// An error while closing one rejected socket goes to
								// DefaultExceptionHandler. Unless that handler asks for a rethrow,
								// the accept loop keeps running.
								try
								{
									if (FReject)
									{
										FNewSocket.Close(true);
										// FreeAndNil takes an object by reference, so the field
										// goes through a temporary. Writing the result back leaves
										// FNewSocket null after the free.
										object TempSocket = FNewSocket;
										SBUtils.__Global.FreeAndNil(ref TempSocket);
										FNewSocket = TempSocket as SBSocket.TElSocket;
									}
								}
								catch (System.Exception E)
								{
								  if (SBUtils.__Global.DefaultExceptionHandler(E))
								    throw;
								}
							}
							// Yields for 1 ms on every pass so the loop does not spin when the
							// accept returns at once.
							System.Threading.Thread.Sleep((int)1);
						}
					}
					finally
					{
						// Runs whether the loop ended normally or by an exception, so the
						// listening socket is always closed before OnClose fires.
						FSocket.Close(true);
					}
				}
				catch (System.Exception E)
				{
				  if (SBUtils.__Global.DefaultExceptionHandler(E))
				    throw;
				}
			}
			finally
			{
				// Fires on the listening thread, not the caller's thread. Subscribers must marshal
				// the call themselves if they need another thread.
				if (FOnClose != null)
				{
					FOnClose(this);
				}
			}
		}

		/// <summary>
		/// The FDisposed guard makes repeated calls do nothing. The socket is freed only when
		/// Disposing is true, that is, on an explicit dispose.
		/// </summary>
		protected virtual void Dispose(bool Disposing)
		{
		  if (!FDisposed)
		  {
		    try
		    {
		      if (Disposing)
		      {
		        object TempSocket = FSocket;
		        SBUtils.__Global.FreeAndNil(ref TempSocket);
		        FSocket = TempSocket as TElSocket;
		        System.GC.SuppressFinalize(this);
		      }
		      FDisposed = true;
		    }
		    finally
		    {
		    }
		  }
		}
		/// <summary>
		/// The flag is ignored: this constructor chains to the owner constructor, which always
		/// passes true to the base class, so the thread starts suspended with no owner.
		/// </summary>
		public TElSimpleFTPSServerListeningThread(bool CreateSuspended) : this(null)
		{
		}

		/// <summary>
		/// Created suspended so that Socket and the event handlers can be set before Execute starts
		/// reading them.
		/// </summary>
		public TElSimpleFTPSServerListeningThread(TElSimpleFTPSServer Owner) : base(true)
		{
		  FDisposed = false;
			FOwner = Owner;
			FOnNewConnection = null;
			FOnClose = null;
		}

		/// <summary>
		/// Must be set to a listening socket before the thread resumes. Execute calls Accept and
		/// Close on it without checking for null.
		/// </summary>
		public SBSocket.TElSocket Socket
		{
			get { return FSocket; }
			set { FSocket = value; }
		}

		/// <summary>
		/// Several handlers may be combined. Each one sees the Reject value left by the previous
		/// handler.
		/// </summary>
		public event TSBSimpleFTPSListenerNewConnectionEvent OnNewConnection
		{
			add { FOnNewConnection = (TSBSimpleFTPSListenerNewConnectionEvent) Delegate.Combine(FOnNewConnection, value); }
			remove { FOnNewConnection = (TSBSimpleFTPSListenerNewConnectionEvent) Delegate.Remove(FOnNewConnection, value); }
		}

		/// <summary>
		/// Raised once when Execute ends, after the listening socket is closed.
		/// </summary>
		public event SBUtils.TNotifyEvent OnClose
		{
			add { FOnClose = (SBUtils.TNotifyEvent) Delegate.Combine(FOnClose, value); }
			remove { FOnClose = (SBUtils.TNotifyEvent) Delegate.Remove(FOnClose, value); }
		}

		public override SBThreading.TElThread.MetaClass GetMetaClass()
		{
			return TElSimpleFTPSServerListeningThread.MetaClass.Instance;
		}

	}
}
