using System;
using System.Security;
using System.Security.Permissions;
using System.IO;
using SBCustomCertStorage;
using SBUtils;
using SBX509;
using SBASN1;
using SBConstants;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBSharedResource;
using SBStrUtils;
using SBX509Ext;
using SBPublicKeyCrypto;
using SBPKCS11;
using SBPKCS12;
using SBTypes;
using SBPEM;
using SBHashFunction;
using SBASN1Tree;
using SBAES;
using SBDSA;
using SBECC;
using SBEncoding;
using SBHTTPSClient;
using SBRC2;
using SBRSA;
using SBRandom;
using SBSocket;
using SBSymmetricCrypto;
using SBTwofish;
using SBJSON;
using SBDataStorage;
using SBDataStorageUtils;
using SBXMLDefs;
using SBXMLCore;
using SBSASL;
namespace SBAWSDataStorage
{
    /// <remarks>
 /// Possible values for <see cref="SBAWSDataStorage.TElAWSS3DataStorage.AWSAuthType">TElAWSS3DataStorage.AWSAuthType</see> property.
 /// </remarks>
    public enum TSBAWSAuthType : int
    {
		/// <summary>
		/// awsaAccessKey is 0, so a zero-initialized field of this type means access key
		/// authentication.
		/// </summary>
		awsaAccessKey = 0, 
		awsaCertificate = 1, 
    }

    /// <remarks>
 /// Possible values for <see cref="SBAWSDataStorage.TElAWSCustomDataStorage.Protocol">TElAWSCustomDataStorage.Protocol</see> property.
 /// </remarks>
    public enum TSBAWSProtocol : int
    {
		/// <summary>
		/// REST is 0 and so is the value of an unassigned field of this type.
		/// </summary>
		awspREST = 0, 
		awspSOAP = 1, 
    }

    /// <remarks>
 /// Possible values of the <see cref="SBAWSDataStorage.TSBAWSS3AccessControlGrantee.GranteeType">TSBAWSS3AccessControlGrantee.GranteeType</see> property.
 /// </remarks>
    public enum TSBAWSS3AccessControlGranteeType : int
    {
		/// <summary>
		/// Unknown is 0, so a grantee whose type was never set reads as unknown.
		/// </summary>
		acqtUnknown = 0, 
		acgtCanonicalUser = 1, 
		acgtAmazonCustomerByEmail = 2, 
		acgtGroup = 3, 
		acgtAuthenticatedUsersGroup = 4, 
		acgtAllUsersGroup = 5, 
		acgtLogDeliveryGroup = 6, 
    }

    /// <remarks>
 /// Possible values for the permission specified in <see cref="SBAWSDataStorage.TSBAWSS3AccessControlGrant">TSBAWSS3AccessControlGrant</see> class.
 /// </remarks>
    public enum TSBAWSS3AccessControlPermission : int
    {
		/// <summary>
		/// These are single values, not flags. Read 1 combined with Write 2 would give 3, which is
		/// acpReadACP.
		/// </summary>
		acpUnknown = 0, 
		acpRead = 1, 
		acpWrite = 2, 
		acpReadACP = 3, 
		acpWriteACP = 4, 
		acpFullControl = 5, 
    }

    /// <remarks>
 /// Fires just before the HTTP request is signed for submission to the server.
 /// </remarks>
 /// <param name="Sender">Event sender.</param>
 /// <param name="HttpClient">HTTP client used to submit the request.</param>
    public delegate void TSBAWSS3BeforeRequestSigningEvent(object Sender, TElHTTPSClient HttpClient);
    /// <remarks>
 /// Possible values for <see cref="SBAWSDataStorage.TElAWSS3DataStorage.BucketAccessType">TElAWSS3DataStorage.BucketAccessType</see> property.
 /// </remarks>
    public enum TSBAWSS3BucketAccessType : int
    {
		/// <summary>
		/// Auto is 0 and therefore the default access type.
		/// </summary>
		awsbatAuto = 0, 
		awsbatVirtualHost = 1, 
		awsbatVirtualPath = 2, 
    }

    /// <remarks>
 /// Possible values for the <see cref="SBAWSDataStorage.TSBAWSS3BucketConfiguration.Versioning">TSBAWSS3BucketConfiguration.Versioning</see> property.
 /// </remarks>
    public enum TSBAWSS3BucketVersioning : int
    {
		/// <summary>
		/// Enabled is 0, so default(TSBAWSS3BucketVersioning) and a zero-filled field mean
		/// versioning enabled, not disabled.
		/// </summary>
		bvEnabled = 0, 
		bvSuspended = 1, 
		bvDisabled = 2, 
    }
    
    
    /// <remarks>
 /// Possible values for <see cref="SBAWSDataStorage.TSBAWSS3ReadObjectConditions.Condition">TSBAWSS3ReadObjectConditions.Condition</see> property.
 /// </remarks>
    public enum TSBAWSS3ReadObjectCondition : int
    {
		/// <summary>
		/// None is 0, the value of a condition that was never set. A value of this type holds one
		/// condition only.
		/// </summary>
		awsrNone = 0, 
		awsrIfModifiedSince = 1, 
		awsrIfUnmodifiedSince = 2, 
		awsrIfMatch = 3, 
		awsrIfNoneMatch = 4, 
    }

    /// <remarks>
 /// Possible values for the <see cref="SBAWSDataStorage.TSBAWSS3OpenBucketParams.Region">TSBAWSS3OpenBucketParams.Region</see> property.
 /// </remarks>
    public enum TSBAWSS3Region : int
    {
        /// <summary>
        /// Custom is 0 and Default is 1, so a zero-initialized region is Custom, not Default.
        /// Members are not grouped by geography; a new region needs the next unused number, 16, so
        /// stored values keep their meaning.
        /// </summary>
        awsrCustom = 0,
        awsrDefault = 1,
        awsrUSStandard = 2,
        awsrUSWestOregon = 3,
        awsrUSWestNCalifornia = 4,
        awsrEUIreland = 5,
        awsrEUFrankfurt = 6,
        awsrAPSingapore = 7,
        awsrAPSydney = 8,
        awsrAPTokyo = 9,
        awsrSASaoPaulo = 10,
        awsrAPSeoul = 11,
        awsrUSEastOhio = 12,
        awsrCanadaCentral = 13,
        awsrAPMumbai = 14,
        awsrEULondon = 15,
    }
    
    
    /// <summary>
    /// Static holder for one int shared across the process; the option value is a plain int.
    /// </summary>
    internal static class TSBAWSS3DataStorageOption
    {
        public static int Value;
    }

    /// <summary>
    /// Same pattern for the options value, shared by every user of this class.
    /// </summary>
    internal static class TSBAWSS3DataStorageOptions
    {
        public static int Value;
    }
}
namespace SBAuthDataStream
{
    /// <remarks>
 /// Specifies whether digests are stored and how.
 /// </remarks>
    public enum TSBAuthenticatedDataDigestsLocation : int
    {
		/// <summary>
		/// NoDigests is 0. The numbers differ from TSBDSDigestLocation, where Appended is 1 and
		/// Embedded 2; here Embedded is 2 and Appended 3, so one enum cannot be cast to the other.
		/// </summary>
		addlNoDigests = 0, 
		addlExternal = 1, 
		addlEmbedded = 2, 
		addlAppended = 3, 
    }
}
namespace SBBoxDataStorage
{
    /// <remarks>
 /// This type represents possible types of collaboration ownership.
 /// </remarks>
    public enum TSBBoxCollaborationRole : int
    {
		/// <summary>
		/// Unknown is 0 in each Box enum here, so a zero-initialized value reads as unknown.
		/// </summary>
		bcrUnknown = 0, 
		bcrEditor = 1, 
		bcrViewer = 2, 
		bcrPreviewer = 3, 
		bcrUploader = 4, 
		bcrPreviewerUploader = 5, 
		/// <summary>
		/// Combined roles are members with their own numbers, not bit combinations.
		/// PreviewerUploader is 5, while Previewer 3 OR Uploader 4 would be 7, which is CoOwner.
		/// </summary>
		bcrViewerUploader = 6, 
		bcrCoOwner = 7, 
    }

    /// <remarks>
 /// This type represents possible types of collaboration status.
 /// </remarks>
    public enum TSBBoxCollaborationStatus : int
    {
		bcsUnknown = 0, 
		bcsPending = 1, 
		bcsRejected = 2, 
		bcsAccepted = 3, 
    }

    /// <remarks>
 /// This type represents possible types of user roles within groups.
 /// </remarks>
    public enum TSBBoxGroupRole : int
    {
		bgrUnknown = 0, 
		bgrMember = 1, 
		bgrAdmin = 2, 
    }

    /// <remarks>
 /// This type represents Box object states.
 /// </remarks>
    public enum TSBBoxObjectStatus : int
    {
		bosUnknown = 0, 
		bosActive = 1, 
		bosTrashed = 2, 
    }

    /// <remarks>
 /// This type represents possible types of shared link access levels.
 /// </remarks>
    public enum TSBBoxSharedLinkAccess : int
    {
		bslUnknown = 0, 
		bslOpen = 1, 
		bslCollaborators = 2, 
		bslCompany = 3, 
    }

    /// <remarks>
 /// This type represents Box object sync states.
 /// </remarks>
    public enum TSBBoxSyncState : int
    {
		bssUnknown = 0, 
		bssNotSynced = 1, 
		bssPartiallySynced = 2, 
		bssSynced = 3, 
    }

    /// <remarks>
 /// This type represents possible types of user roles.
 /// </remarks>
    public enum TSBBoxUserRole : int
    {
		burUnknown = 0, 
		burAdmin = 1, 
		burCoadmin = 2, 
		burUser = 3, 
    }

    /// <remarks>
 /// This type represents Box user states.
 /// </remarks>
    public enum TSBBoxUserStatus : int
    {
		busUnknown = 0, 
		busActive = 1, 
		busInactive = 2, 
    }
}
namespace SBDataStorage
{
    /// <summary>
 /// Indicates auth info type for data storage.
 /// </summary>
    public enum TSBDSDataAuthInfoType : int
    {
		/// <summary>
		/// None is 0 and the default.
		/// </summary>
		aitNone = 0, 
		aitBasic = 1, 
		aitExtended = 2, 
    }

    /// <summary>
 /// Indicates storage feature.
 /// </summary>
    public enum TSBDSDataStorageFeature : int
    {
		/// <summary>
		/// Features are numbered 0 to 7 in sequence, so they are positions, not bit masks.
		/// BlockRead 2 OR BlockWrite 3 gives 3, which is only BlockWrite.
		/// </summary>
		dsfObjectRead = 0, 
		dsfObjectWrite = 1, 
		dsfBlockRead = 2, 
		dsfBlockWrite = 3, 
		dsfMetadataGet = 4, 
		dsfMetadataSet = 5, 
		dsfCopy = 6, 
		dsfDelete = 7, 
    }

    public enum TSBDSDigestLocation : int
    {
		/// <summary>
		/// Local is 0 and the default. The order differs from TSBAuthenticatedDataDigestsLocation.
		/// </summary>
		dlLocal = 0, 
		dlAppended = 1, 
		dlEmbedded = 2, 
    }

    /// <remarks>
 /// Creates temporary stream.
 /// </remarks>
 /// <param name="Sender">Event sender.</param>
 /// <param name="Stream">Stream.</param>
 /// <param name="ReleaseStreamAfterUse">Whether stream is released after use.</param>
    public delegate void TSBDataStorageCreateTemporaryStreamEvent(object Sender, ref Stream Stream, 
		ref bool ReleaseStreamAfterUse);
    /// <summary>
 /// Indicates data storage operation.
 /// </summary>
    public enum TSBDataStorageOperation : int
    {
		/// <summary>
		/// dsoNone is 0. Operation events receive one member, not a combination.
		/// </summary>
		dsoNone = 0, 
		dsoRead = 1, 
		dsoWrite = 2, 
		dsoList = 3, 
		dsoDelete = 4, 
		dsoCopy = 5, 
		dsoRename = 6, 
		dsoReadInfo = 7, 
		dsoWriteInfo = 8, 
		dsoOther = 9, 
		dsoLock = 10, 
		dsoUnlock = 11, 
    }

    /// <remarks>
 /// Indication of the completed operation.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Operation">Finished operation.</param>
    public delegate void TSBDataStorageOperationFinishEvent(object Sender, 
		TSBDataStorageOperation Operation);
    /// <remarks>
 /// Indication of the initializing operation.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Operation">Initialized operation.</param>
 /// <param name="Cancel">Cancellation flag.</param>
    public delegate void TSBDataStorageOperationStartEvent(object Sender, 
		TSBDataStorageOperation Operation, ref bool Cancel);
    /// <remarks>
 /// Indicates end-user operation progress.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Operation">Operation.</param>
 /// <param name="Total">Bytes total.</param>
 /// <param name="Current">Bytes completed.</param>
 /// <param name="Cancel">Cancellation flag.</param>
    public delegate void TSBDataStorageProgressEvent(object Sender, 
		TSBDataStorageOperation Operation, long Total, long Current, 
		ref bool Cancel);
    /// <remarks>
 /// Contains the progress information.
 /// </remarks>
 /// <param name="Operation">Operation.</param>
 /// <param name="Total">Total number of bytes.</param>
 /// <param name="Current">Number of bytes completed.</param>
 /// <param name="Data">Additional data.</param>
 /// <param name="Cancel">Cancel the process.</param>
    public delegate void TSBDataStorageProgressFunc(TSBDataStorageOperation Operation, 
		long Total, long Current, object Data, ref bool Cancel);
    /// <summary>
 /// Signals whether signature found.
 /// </summary>
 /// <param name="Sender">Event sender.</param>
 /// <param name="Success">Invocation result.</param>
 /// <param name="ErrorCode">Reason of error.</param>
 /// <param name="Verifier">Signature verifier. Supplies new message.</param>
 /// <param name="TryAgain">Perform operation again.</param>
    public delegate void TSBDataStorageSecHandlerSignatureFoundEvent(object Sender, bool Success, int ErrorCode,
	    SBMessages.TElMessageVerifier Verifier, ref bool TryAgain);
    /// <summary>
 /// Signals signing preparedness.
 /// </summary>
 /// <param name="Sender">Event sender.</param>
    public delegate void TSBDataStorageSecHandlerSigningPreparedEvent(object Sender, SBMessages.TElMessageSigner Signer);
    /// <summary>
 /// Indicates encoding handler feature.
 /// </summary>
    public enum TSBEncodingHandlerFeature : int
    {
		/// <summary>
		/// Features are positions 0 to 3, not flags.
		/// </summary>
		ehfObjectEncoding = 0, 
		ehfObjectDecoding = 1, 
		ehfRandomAccessEncoding = 2, 
		ehfRandomAccessDecoding = 3, 
    }

    /// <remarks>
 /// Notifies of the security handler creation.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Obj">Processed object.</param>
 /// <param name="Handler">Created handler.</param>
    public delegate void TSBFDSSecurityHandlerCreatedEvent(object Sender, 
		TElCustomDataStorageObject Obj, object Data, 
		TElCustomDataStorageSecurityHandler Handler);
    /// <remarks>
 /// Requests standard encryption/decryption handler.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Obj">Processed object.</param>
 /// <param name="Handler">Handler.</param>
    public delegate void TSBFDSSecurityHandlerNeededEvent(object Sender, 
		TElCustomDataStorageObject Obj, object Data, 
		ref TElCustomDataStorageSecurityHandler Handler);
    /// <summary>
    /// Static holder with an untyped object Value shared by the whole process; users cast it
    /// themselves.
    /// </summary>
    internal static class TSBDataStorageOperationParams
    {
        public static object Value;
    }

    /// <summary>
    /// Holds a metaclass reference, so code can create key protection handlers of a type chosen at
    /// run time.
    /// </summary>
    internal static class TElDSKeyProtectionHandlerClass
    {
        public static TElDSCustomKeyProtectionHandler.MetaClass Value;
    }

    /// <summary>
    /// Same pattern for security handler metaclasses.
    /// </summary>
    internal static class TElDataStorageSecurityHandlerClass
    {
        public static TElCustomDataStorageSecurityHandler.MetaClass Value;
    }

    /// <summary>
    /// Same pattern for encoding handler metaclasses.
    /// </summary>
    internal static class TElDataStorageEncodingHandlerClass
    {
        public static TElCustomDataStorageEncodingHandler.MetaClass Value;
    }
}
namespace SBDataStorageUtils
{
    /// <remarks>
 /// Returns the block of data read.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Offset">Offset in a stream.</param>
 /// <param name="Buffer">Buffer for data.</param>
 /// <param name="StartIndex">Start index in buffer.</param>
 /// <param name="MaxSize">Max data size.</param>
 /// <param name="Read">Data read.</param>
 /// <param name="Last">Block is last.</param>
    public delegate void TSBProtectedObjectBlockReadEvent(object Sender, long Offset,
	    byte[] Buffer, int StartIndex, int MaxSize, ref int Read, ref bool Last);
    /// <remarks>
 /// Returns the part of object body.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Buffer">Buffer.</param>
 /// <param name="StartIndex">Start index.</param>
 /// <param name="Size">Size of data.</param>
    public delegate void TSBProtectedObjectBodyBlockEvent(object Sender, 
		byte[] Buffer, int StartIndex, int Size);
    /// <summary>
 /// Metadata location.
 /// </summary>
    public enum TSBProtectedObjectMetadataLocation : int
    {
		/// <summary>
		/// UnprotectedObject is 0, so a zero-initialized location means an unprotected object, not
		/// NoMetadata.
		/// </summary>
		omlUnprotectedObject = 0, 
		omlNoMetadata = 1, 
		omlExternal = 2, 
		omlExternalObject = 3, 
		omlBeginning = 4, 
		omlEnd = 5, 
		/// <summary>Metadata written in clear ahead of the data: the beginning.</summary>
		omlEncodedPlaintext = omlBeginning, 
    }

    /// <remarks>
 /// Occurs when encoder requires metadata.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Metadata">Metadata.</param>
    public delegate void TSBProtectedObjectMetadataNeededEvent(object Sender, 
		ref byte[] Metadata);
    /// <remarks>
 /// Occurs when metadata object is received from a cryptogram with external metadata.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="ObjName">External object name.</param>
    public delegate void TSBProtectedObjectMetadataObjectNameReceivedEvent(object Sender, 
		string ObjName);
    /// <remarks>
 /// Occurs when metadata is received.
 /// </remarks>
 /// <param name="Sender">Caller.</param>
 /// <param name="Metadata">Metadata.</param>
    public delegate void TSBProtectedObjectMetadataReceivedEvent(object Sender, 
		byte[] Metadata);
    /// <remarks>
 /// Returns output stream.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Stream">Stream.</param>
    public delegate void TSBProtectedObjectOutputStreamNeededEvent(object Sender, 
		ref Stream Stream);
    /// <remarks>
 /// Returns part of body.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Buffer">Returned buffer.</param>
 /// <param name="StartIndex">Index of first value that should be written.</param>
 /// <param name="Size">Size of data.</param>
    public delegate void TSBProtectedObjectReadEvent(object Sender, byte[] Buffer, 
		int StartIndex, int Size);
    /// <summary>
 /// Object read strategy.
 /// </summary>
    public enum TSBProtectedObjectReadStrategy : int
    {
		/// <summary>
		/// MinimizeBlockReads is 0 and the default strategy.
		/// </summary>
		orsMinimizeBlockReads = 0, 
		orsMinimizeTraffic = 1, 
    }

    /// <remarks>
 /// Fires when the body of a stream is being read.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Offset">Offset in a stream.</param>
 /// <param name="DestStream">Destination stream to read to.</param>
 /// <param name="MaxCount">Max data size.</param>
 /// <param name="Read">Data read.</param>
 /// <param name="Last">Whether this block is the last one.</param>
    public delegate void TSBProtectedObjectStreamReadEvent(object Sender, long Offset, 
		Stream DestStream, long MaxCount, ref long Read, ref bool Last);
    /// <remarks>
 /// Event handler for notification on write.
 /// </remarks>
 /// <param name="Sender">Caller object.</param>
 /// <param name="Buffer">Buffer.</param>
 /// <param name="StartIndex">Offset.</param>
 /// <param name="Size">Size of data.</param>
    public delegate void TSBProtectedObjectWriteEvent(object Sender, byte[] Buffer, 
		int StartIndex, int Size);
    /// <remarks>
 /// Invoked before write.
 /// </remarks>
 /// <param name="Sender">Event sender.</param>
 /// <param name="Buffer">Written buffer.</param>
 /// <param name="StartIndex">Start index.</param>
 /// <param name="Count">Bytes count.</param>
 /// <param name="Skip">Skip write operation.</param>
    public delegate void TSBProxyStreamBeforeWriteEvent(object Sender, byte[] Buffer, 
		int StartIndex, int Count, ref bool Skip);
    /// <remarks>
 /// Invoked after new portion of data were read/written.
 /// </remarks>
 /// <param name="Sender">Event sender.</param>
 /// <param name="Count">Current portion bytes count.</param>
    public delegate void TSBProxyStreamReadWriteEvent(object Sender, long Count);
}
namespace SBDropboxDataStorage
{
    /// <remarks>
 /// Describes Dropbox shared file modification policy.
 /// </remarks>
    public enum TSBDropboxACLUpdatePolicy : int
    {
		/// <summary>
		/// Unknown is 0 here and in the account type below, so unset values read as unknown.
		/// </summary>
		aupUnknown = 0, 
		aupOwner = 1, 
		aupEditors = 2, 
    }

    /// <remarks>
 /// Describes Dropbox account type.
 /// </remarks>
    public enum TSBDropboxAccountType : int
    {
		datUnknown = 0, 
		datBasic = 1, 
		datPro = 2, 
		datBusiness = 3, 
    }

    /// <remarks>
 /// Describes a type of Dropbox identifier.
 /// </remarks>
    public enum TSBDropboxDataStorageIdentifierType : int
    {
		/// <summary>
		/// Path is 0, so an identifier type left unset means a path.
		/// </summary>
		ditPath = 0, 
		ditID = 1, 
		ditRevision = 2, 
		// The same values under the names of the file-sync store's other generations.
		sitPath = ditPath,
		sitID = ditID,
		sitRevision = ditRevision,
		ditRev = ditRevision,
		didtFileRev = ditRevision,
		sditOldStyleRevision = ditRevision,
    }
}
