/*
 * Declares the simple server's event signatures and a user store that keeps FTPS users in the
 * generic TElUsers collection. The store overrides DoCreateNewUser so that new entries are
 * TElFTPSUser objects, and adds typed lookups that cast back from the base user type. GetFTPSUsers
 * and the FTPSUsers indexer throw when an entry has another type, while FindFTPSUser returns null
 * in that case. The AddFTPSUser overloads hand everything to the TElFTPSUser metaclass's AddUser,
 * passing this store as the target.
 */
using System;
using SBUtils;
using SBConstants;
using SBSocket;
using SBX509;
using SBSSLCommon;
using SBCustomCertStorage;
using SBRandom;
using SBCryptoProv;
using SBThreading;
using SBSHA2;
using SBUsers;
using SBFTPSServer;
using SBSSLServer;
using SBHTTPSConstants;
using SBHTTPSClient;
using SBASN1Tree;
using SBPKCS7;
using SBPEM;
using SBEncoding;
using SBPKCS7Utils;
using SBPKCS12;
using SBOCSPClient;
using SBASN1;
using SBCRLStorage;
using SBSSHCommon;
using SBRSA;
using SBDSA;
using SBSSLConstants;
using SBXMLUtils;
using SBXMLDefs;
using SBRC4;
using SBHMAC;
using SBHashFunction;
using SBSharedResource;
using SBEncoding;
using SBASN1Tree;
using SBPKCS11;
using SBConstants;
using SBDSA;
using SBHMAC;
using SBHashFunction;
using SBSSHCommon;
using SBRC4;
using SBSHA2;
using SBDSA;
using SBRSA;

namespace SBSimpleFTPSServer
{
	public delegate void TSBFTPSServerExceptionEvent(System.Object Sender, System.Exception Ex);
	/// <summary>
	/// Reject is `ref`; the listener thread resets it to false before each call and closes the
	/// socket if the handler sets it to true.
	/// </summary>
	public delegate void TSBSimpleFTPSListenerNewConnectionEvent(System.Object Sender, SBSocket.TElSocket Socket, ref bool Reject);
	public delegate void TSBSimpleFTPSServerAuthAttemptEvent(System.Object Sender, string Username, string Password, ref bool Allow);
	public delegate void TSBSimpleFTPSServerBeforeNewConnectionEvent(System.Object Sender, string RemoteIP, int RemotePort, ref bool Reject);
	public delegate void TSBSimpleFTPSServerCloseConnectionEvent(System.Object Sender, TElSimpleFTPSServerSessionThread Session);
	public delegate void TSBSimpleFTPSServerGetServerObjectEvent(System.Object Sender, ref SBFTPSServer.TElFTPSServer Server);
	public delegate void TSBSimpleFTPSServerNewConnectionEvent(System.Object Sender, TElSimpleFTPSServerSessionThread Session);

    /// <summary>
    /// Typed user store: every lookup goes through the base collection and then checks that the
    /// entry is a TElFTPSUser.
    /// </summary>
    public class TElFTPSUsers : SBUsers.TElUsers
    {
        protected internal override SBUsers.TElCustomUser DoCreateNewUser()
        {
            // Creates the entry with an empty name, so the name has to be set afterwards by
            // whatever called this factory.
            return new TElFTPSUser("");
        }

        protected internal SBFTPSServer.TElFTPSUser GetFTPSUsers(int Index)
        {
            // Index checking is left to the base get_Users.
            SBUsers.TElCustomUser Temp = get_Users(Index);
            SBFTPSServer.TElFTPSUser RetVal;
            if (Temp is SBFTPSServer.TElFTPSUser)
            {
                RetVal = Temp as SBFTPSServer.TElFTPSUser;
            }
            else
            {
                // A user of another class in the store is treated as a storage error with code
                // 141324 rather than being returned as null.
                throw new SBUsers.EElUserStorageError(141324, "Invalid user class");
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

        public void UpdateFTPSUser(String UserName, String Password)
        {
            // Remove-then-add: the user is absent between the two calls, and the new entry gets
            // only what the two-argument AddFTPSUser sets, so a base path or speed limits given
            // earlier are not carried over.
            RemoveUser(UserName);
            AddFTPSUser(UserName, Password);
        }

        public TElFTPSUser FindFTPSUser(String UserName)
        {
            // A null result fails the `is` test, so a missing user and a user of the wrong class
            // both produce null.
            SBUsers.TElCustomUser TempUser = FindUser(UserName);
            TElFTPSUser RetVal;
            if ((TempUser is TElFTPSUser))
                RetVal = (TempUser as TElFTPSUser);
            else
                RetVal = null;
            return RetVal;
        }

        /// <summary>
        /// Sets the compiled indexer name to FTPSUsers; it throws like GetFTPSUsers on a mismatched
        /// type.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("FTPSUsers")]
        public TElFTPSUser this[int Index] { get {return GetFTPSUsers(Index);}}

        public TElFTPSUsers(SBUtils.TSBComponentBase AOwner): base(AOwner)
        {
        }
    }
}
