/*
 * Holds the storage layer's message strings, numeric error codes and internal identifiers, plus
 * lazily created global factories for security, encoding and key-protection handlers. It also
 * defines two handler base classes whose members return empty values, do nothing, or throw until a
 * subclass overrides them. A MetaClass singleton beside each handler lets callers create an
 * instance from a class reference. The envelopedData handler protects a data key with a PKCS#7
 * enveloped message: SetKey encrypts the key for the certificates in CertStorage, and Load reads a
 * saved envelope and records its recipient identifiers. GetKey later decrypts the envelope with
 * CertStorage and caches the result until ClearCache or Reset.
 */
using System;
using System.ComponentModel;
using System.IO;
using SBConstants;
using SBMessages;
using SBPKCS7;
using SBPKCS7Utils;
using SBStrUtils;
using SBUtils;

namespace SBDataStorage
{
	/// <summary>
	/// Static holder for every shared constant, global variable and factory accessor; Unit derives
	/// from it so the same members can also be reached through that name.
	/// </summary>
	public class __Global
	{
		
		#region Public constants
		
		/// <summary>
		/// Exception messages; the ones ending in Str or Int hold a {0} placeholder for
		/// String.Format, as DecryptKey does with SDecryptionErrorInt and SetKey does with
		/// SEncryptionErrorInt.
		/// </summary>
		public const string SBadSecurityInfo = "Bad security info";
		
		public const string SBadContentType = "Bad content type";
		
		public const string SBadKeyInfo = "Bad key info record";
		
		public const string SBadEnvelopedData = "Bad enveloped data";
		
		public const string SBadAuthInfo = "Bad data authentication info";
		
		public const string SInternalError = "Internal error";
		
		public const string SUnsupportedOperation = "Unsupported operation";
		
		public const string SNoEncryptionCertificatesFound = "No encryption certificates found";
		
		public const string SNoEncryptionKeyMaterialFound = "No encryption key material found";
		
		public const string SBadKeyMaterial = "Bad key material";
		
		public const string SFailedToCreateSecurityHandler = "Failed to create security handler of the needed type";
		
		public const string SFailedToExtractKeyMaterial = "Failed to extract key material";
		
		public const string SObjectIsStoredInUnencryptedForm = "Object is stored in unencrypted form";
		
		public const string SEncryptionKeyNotAvailable = "Encryption key is not available";
		
		public const string SObjectDoesNotExist = "Object does not exist";
		
		public const string SBadBlockSize = "Bad block size";
		
		public const string SOffsetShouldBeAMultipleOfBlockSize = "Offset should be a multiple of block size";
		
		public const string SSizeShouldBeAMultipleOfBlockSize = "Size should be a multiple of block size";
		
		public const string SDataAuthenticationFailed = "Data authentication failed";
		
		public const string SCannotCopyUnprotectedObjectToProtected = "Cannot copy unprotected object to protected";
		
		public const string SCannotCopyProtectedObjectToUnprotected = "Cannot copy protected object to unprotected";
		
		public const string SUnsupportedSecurityHandlerType = "Unsupported security handler type";
		
		public const string SRandomAccessNotSupported = "Random access to encoded objects is not supported";
		
		public const string SExtAuthNotSupportedByHandler = "Extended authentication information is not supported by the selected encoding handler";
		
		public const string SKeyEncryptionAlgorithmNotSet = "Key encryption algorithm is not set";
		
		public const string SUnsupportedHMACAlgorithm = "Unsupported HMAC algorithm";
		
		public const string SBadUserDataChecksum = "Bad user data checksum";
		
		public const string SUnsupportedDataEncryptionAlgorithm = "Unsupported data encryption algorithm";
		
		public const string SUnsupportedKeyEncryptionAlgorithm = "Unsupported key encryption algorithm";
		
		public const string SUnsupportedAuthInfoType = "Unsupported auth info type";
		
		public const string SPerBlockAccessUnsupported = "Per block access is not supported in this mode";
		
		public const string SOperationUnsupportedInExtMDMode = "Operation is unsupported in external metadata mode";
		
		public const string SNoSigningCertificate = "No signing-capable certificate found";
		
		public const string SMetadataDigestMismatch = "Metadata digest mismatch";
		
		public const string SIncompatibleDestinationSecurityHandler = "Incompatible destination security handler or its configuration";
		
		public const string SStreamObjectIsBad = "Stream object is bad";
		
		public const string SInvalidAccountInfo = "Invalid account info object";
		
		public const string SInvalidJsonResponse = "Invalid JSON response";
		
		public const string SInvalidObjectKind = "Invalid object kind";
		
		public const string SInvalidObjectID = "Invalid object identifier";
		
		public const string SWrongObjectType = "Wrong object type";
		
		public const string SAttemptToAccessMetadataFilesInEmbMDMode = "Attempt to access metadata files in embedded metadata mode";
		
		public const string SOperationTimeout = "Operation timeout";
		
		public const string SFolderNotShared = "Folder is not shared";
		
		public const string SFileNotShared = "File is not shared";
		
		public const string SCantDeleteDeletedObject = "Cannot delete a deleted object";
		
		public const string SCantCopyDeletedObject = "Cannot copy a deleted object";
		
		public const string SUnsupportedObjectType = "Unsupported object type";
		
		public const string SHandlerAlreadyRegisteredStr = "The handler ({0}) already registered";
		
		public const string SHandlerNotFoundStr = "The handler ({0}) not found";
		
		public const string SEncodingHandlerAlreadyRegisteredStr = "The encoding handler ({0}) already registered";
		
		public const string SEncodingHandlerNotFoundStr = "The encoding handler ({0}) not found";
		
		public const string SBadSecurityInfoInt = "Bad security info, error {0}";
		
		public const string SDecryptionErrorInt = "Decryption error ({0})";
		
		public const string SEncryptionErrorInt = "Encryption error ({0})";
		
		public const string SSignatureValidationFailed = "Signature validation failed ({0})";
		
		#endregion
		
		#region Types declaration
		
		#endregion
		
		#region Constants declaration
		
		/// <summary>
		/// The cloud error codes are built from these two values: SB_CLOUD_ERROR_BASE is 126976 +
		/// 2048 = 129024, and each code below is that base plus a small offset, e.g.
		/// SB_CLOUD_ERROR_INTERNAL_ERROR = 129024 + 1.
		/// </summary>
		public const int ERROR_FACILITY_CLOUD = 126976;
		
		public const int ERROR_CLOUD_ERROR_FLAG = 2048;
		
		public const int SB_CLOUD_ERROR_BASE = 129024;
		
		public const int SB_CLOUD_ERROR_INTERNAL_ERROR = 129025;
		
		public const int SB_CLOUD_ERROR_UNSUPPORTED_OPERATION = 129026;
		
		public const int SB_CLOUD_ERROR_UNSUPPORTED_MD_LOCATION = 129063;
		
		public const int SB_CLOUD_ERROR_WRONG_METADATA_MODE = 129027;
		
		public const int SB_CLOUD_ERROR_CRC_CHECK_IN_PT_ONLY = 129028;
		
		public const int SB_CLOUD_ERROR_HTTP_REQUEST_FAILED = 129029;
		
		public const int SB_CLOUD_ERROR_BAD_PARAMETERS = 129030;
		
		public const int SB_CLOUD_ERROR_LISTING_COMPLETED = 129031;
		
		public const int SB_CLOUD_ERROR_OBJECT_EXISTS = 129032;
		
		public const int SB_CLOUD_ERROR_NOT_IMPLEMENTED = 129033;
		
		public const int SB_CLOUD_ERROR_NO_BUCKET = 129034;
		
		public const int SB_CLOUD_ERROR_UNEXPECTED_MESSAGE = 129035;
		
		public const int SB_CLOUD_ERROR_VERSIONING_DISABLED = 129036;
		
		public const int SB_CLOUD_ERROR_BAD_NOTIFY_CONFIG = 129037;
		
		public const int SB_CLOUD_ERROR_OPERATION_FAILED = 129038;
		
		public const int SB_CLOUD_ERROR_NO_HTTP_CLIENT = 129039;
		
		public const int SB_CLOUD_ERROR_INVALID_OBJECT_NAME = 129040;
		
		public const int SB_CLOUD_ERROR_INVALID_JSON_RESPONSE = 129060;
		
		public const int SB_CLOUD_ERROR_INVALID_ACCOUNT_INFO = 129065;
		
		public const int SB_CLOUD_ERROR_INVALID_OBJECT_KIND = 129067;
		
		public const int SB_CLOUD_ERROR_INVALID_OPERATION = 129067;
		
		public const int SB_CLOUD_ERROR_INVALID_RESPONSE = 129069;
		
		public const int SB_CLOUD_ERROR_INVALID_OBJECT_ID = 129078;
		
		public const int SB_CLOUD_ERROR_INVALID_AUTH_CODE = 129058;
		
		public const int SB_CLOUD_ERROR_INTERRUPTED_BY_USER = 129042;
		
		public const int SB_CLOUD_ERROR_STORAGE_NOT_FOUND = 129043;
		
		public const int SB_CLOUD_ERROR_STREAM_NOT_READABLE = 129044;
		
		public const int SB_CLOUD_ERROR_STREAM_NOT_WRITEABLE = 129045;
		
		public const int SB_CLOUD_ERROR_EDIT_MEDIA_URL_NOT_FOUND = 129046;
		
		public const int SB_CLOUD_ERROR_UNSUPPORTED_FEATURE = 129047;
		
		public const int SB_CLOUD_ERROR_CANT_MODIFY_METADATA = 129048;
		
		public const int SB_CLOUD_ERROR_CANT_COPY_FOLDERS = 129049;
		
		public const int SB_CLOUD_ERROR_EDIT_URL_NOT_FOUND = 129050;
		
		public const int SB_CLOUD_ERROR_OBJECT_NOT_FOUND = 129051;
		
		public const int SB_CLOUD_ERROR_AUTH_FAILED = 129052;
		
		public const int SB_CLOUD_ERROR_OBJECT_NOT_FOLDER = 129053;
		
		public const int SB_CLOUD_ERROR_OBJECT_URL_NOT_AVAIL = 129054;
		
		public const int SB_CLOUD_ERROR_FILE_INACCESSIBLE = 129055;
		
		public const int SB_CLOUD_ERROR_AUTH_NOT_STARTED = 129056;
		
		public const int SB_CLOUD_ERROR_UPLOAD_NOT_STARTED = 129057;
		
		public const int SB_CLOUD_ERROR_UPLOAD_NOT_COMPLETED = 129075;
		
		public const int SB_CLOUD_ERROR_CANT_PRESERVE_METADATA = 129059;
		
		public const int SB_CLOUD_ERROR_FAILED_GET_COPY_REF = 129061;
		
		public const int SB_CLOUD_ERROR_CANT_CONSTRUCT_MDPATH = 129062;
		
		public const int SB_CLOUD_ERROR_BAD_JSON_OBJ = 129066;
		
		public const int SB_CLOUD_ERROR_PROPERTY_NOT_FOUND = 129068;
		
		public const int SB_CLOUD_ERROR_RESUME_UPLOAD_FAILED = 129070;
		
		public const int SB_CLOUD_ERROR_RESUME_INVALID_RANGE = 129071;
		
		public const int SB_CLOUD_ERROR_SERVER_REPORTED_ERROR = 129072;
		
		public const int SB_CLOUD_ERROR_NO_RESUME_ID = 129073;
		
		public const int SB_CLOUD_ERROR_WRONG_OBJECT_TYPE = 129074;
		
		public const int SB_CLOUD_ERROR_COMMENTS_NOT_ENABLED = 129076;
		
		public const int SB_CLOUD_ERROR_TAGS_NOT_ENABLED = 129077;
		
		public const int SB_CLOUD_ERROR_NO_AUTH_EVENT_HANDLER = 129079;
		
		public const int SB_CLOUD_ERROR_COPY_FAILED = 129080;
		
		public const int SB_CLOUD_ERROR_COPY_TIMEOUT = 129081;
		
		public const int SB_CLOUD_ERROR_ACCESS_DENIED = 129082;
		
		public const int SB_CLOUD_ERROR_CONTENT_NOT_READY = 129083;
		
		public const int SB_CLOUD_ERROR_FAILED_BITS_SESSION = 129084;
		
		public const int SB_CLOUD_ERROR_ACCESS_TOKEN_EXPIRED = 129085;
		
		public const int SB_CLOUD_ERROR_BAD_STREAM = 129086;
		
		public const int SB_CLOUD_ERROR_OPERATION_TIMEOUT = 129087;
		
		public const int SB_CLOUD_ERROR_FOLDER_NOT_SHARED = 129088;
		
		public const int SB_CLOUD_ERROR_FILE_NOT_SHARED = 129089;
		
		public const int SB_CLOUD_ERROR_CANT_DELETE_DELETED_OBJECT = 129090;
		
		public const int SB_CLOUD_ERROR_CANT_COPY_DELETED_OBJECT = 129091;
		
		public const int SB_CLOUD_ERROR_UNSUPPORTED_OBJECT_TYPE = 129092;
		
		public const string SB_DEFSECHANDLER_MD_NAME = "eldosdefsecinfo";
		
		public const string SB_CONTENTLENGTH_MD_NAME = "eldoscontentlength";

		#endregion
		
		#region Variables declaration
		/// <summary>
		/// Incremented only by TickCounter; shared process-wide because it is static.
		/// </summary>
		internal static long G_TickCounter = 0;
		/// <summary>
		/// Null until KeyProtectionHandlersFactory first runs; that accessor creates and registers
		/// it.
		/// </summary>
		internal static TElDSKeyProtectionHandlersFactory G_KeyProtectionHandlersFactory = null;
		
		/// <summary>
		/// Object identifiers under one common prefix, each sub-identifier extending the one above
		/// it with one more arc.
		/// </summary>
		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_AUTHINFO = "2.16.840.1.101.3.5.1.1";
		
		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_AUTHINFO_NONE = "2.16.840.1.101.3.5.1.1.1";
		
		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_AUTHINFO_BASIC = "2.16.840.1.101.3.5.1.1.2";
		
		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_AUTHINFO_EXTENDED = "2.16.840.1.101.3.5.1.1.3";
		
		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_SECINFO = "2.16.840.1.101.3.5.1.2";
		
		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_SECINFO_DEFAULT = "2.16.840.1.101.3.5.1.2.1";
		
		/// <summary>
		/// Three distinct byte values, one per digest location named here, so that code comparing
		/// against them can tell the locations apart.
		/// </summary>
		internal static byte SB_DIGEST_LOCATION_LOCAL = 1;
		
		internal static byte SB_DIGEST_LOCATION_APPENDED_TO_DATA = 2;
		
		internal static byte SB_DIGEST_LOCATION_EMBEDDED_TO_DATA = 3;
		
		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_ENCINFO = "2.16.840.1.101.3.5.1.3";
		
		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_DATAINFO = "2.16.840.1.101.3.5.1.4";

		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_TRAILER = "2.16.840.1.101.3.5.1.5";
		
		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_TRAILER_PROPERTY = "2.16.840.1.101.3.5.1.5.1";

		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_TRAILER_PROPERTY_DATA_HASH = "2.16.840.1.101.3.5.1.5.1.1";

		internal static readonly SBConstants.TByteArrayConst SB_OID_MIVAZO_TRAILER_PROPERTY_METADATA_HASH = "2.16.840.1.101.3.5.1.5.1.2";
		
		/// <summary>
		/// These two fields stay null until their public accessors below create the factories on
		/// first use.
		/// </summary>
		internal static TElDataStorageSecurityHandlersFactory G_DataStorageSecurityHandlersFactory = null;

		internal static TElDataStorageEncodingHandlersFactory G_DataStorageEncodingHandlersFactory = null;

		#endregion
		
		#region Global functions
		/// <summary>
		/// Creates the security handlers factory on the first call and registers it through
		/// RegisterGlobalObject; every later call returns that same instance.
		/// </summary>
		public static TElDataStorageSecurityHandlersFactory DataStorageSecurityHandlersFactory()
		{
            if (G_DataStorageSecurityHandlersFactory == null)
			{
				G_DataStorageSecurityHandlersFactory = new SBDataStorage.TElDataStorageSecurityHandlersFactory();

                SBUtils.__Global.RegisterGlobalObject(G_DataStorageSecurityHandlersFactory);
			}

            return G_DataStorageSecurityHandlersFactory;
		}

		/// <summary>
		/// Same lazy pattern as DataStorageSecurityHandlersFactory, applied to the encoding
		/// handlers factory.
		/// </summary>
		public static TElDataStorageEncodingHandlersFactory DataStorageEncodingHandlersFactory()
		{
            if (G_DataStorageEncodingHandlersFactory == null)
			{
				G_DataStorageEncodingHandlersFactory = new SBDataStorage.TElDataStorageEncodingHandlersFactory();

                SBUtils.__Global.RegisterGlobalObject(G_DataStorageEncodingHandlersFactory);
			}

            return G_DataStorageEncodingHandlersFactory;
		}
		#endregion
		
		#region Local functions
		internal static void TickCounter()
		{
			G_TickCounter++;
		}

		/// <summary>
		/// Internal accessor using the same lazy create-and-register pattern for the key protection
		/// handlers factory.
		/// </summary>
		internal static TElDSKeyProtectionHandlersFactory KeyProtectionHandlersFactory()
		{
			if (G_KeyProtectionHandlersFactory == null)
			{
				G_KeyProtectionHandlersFactory = new TElDSKeyProtectionHandlersFactory();

				SBUtils.__Global.RegisterGlobalObject(G_KeyProtectionHandlersFactory);
			}

			return G_KeyProtectionHandlersFactory;
		}
		
		#endregion
	}
	
	
	/// <summary>
	/// Adds no members; it only exposes the __Global members under a second class name.
	/// </summary>
	public class Unit : __Global {}

	#region Class TElDSCustomKeyProtectionHandler

	/// <summary>
	/// Base for key protection handlers; every member here returns an empty array, an empty string
	/// or false, or does nothing, so a subclass must override them to store and recover a real key.
	/// </summary>
	public class TElDSCustomKeyProtectionHandler : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// The key of Algorithm's length made from a generic key: the key itself when its length
		/// fits, else SHA-256 of a counter byte and the key, block after block, cut to the length.
		/// </summary>
		protected static byte[] GenerateRawEncryptionKey(byte[] Key, int Algorithm)
		{
			int KeyLen = 0, BlockLen = 0;
			// Asks the symmetric crypto factory for the default key length of Algorithm; an
			// unknown algorithm or a non-positive length ends in an exception before any key bytes
			// are produced.
			if (!new SBSymmetricCrypto.TElSymmetricCryptoFactory().GetDefaultKeyAndBlockLengths(Algorithm, ref KeyLen, ref BlockLen) || KeyLen <= 0)
				throw new EElKeyProtectionHandlerError("Unsupported key encryption algorithm");
			// The copy keeps the caller's array apart from the returned key.
			if (Key != null && Key.Length == KeyLen)
				return SBUtils.__Global.CloneArray(Key);
			// Example: for a 10-byte key and KeyLen 32, one SHA-256 block over byte 0 followed by
			// the key gives 32 bytes, used whole; for KeyLen 48, blocks for counters 0 and 1 give
			// 64 bytes, cut to the first 48. A null key is hashed as an empty array.
			byte[] Result = new byte[0];
			using (System.Security.Cryptography.SHA256 H = System.Security.Cryptography.SHA256.Create())
				for (byte i = 0; Result.Length < KeyLen; i++)
					Result = SBUtils.__Global.SBConcatArrays(Result, H.ComputeHash(SBUtils.__Global.SBConcatArrays(new byte[] { i }, Key ?? new byte[0])));
			return SBUtils.__Global.CloneArray(Result, 0, KeyLen);
		}

		
		#region Class MetaClass
		
		public class MetaClass
		{		
			#region Class Instance
			
			internal static readonly TElDSCustomKeyProtectionHandler.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TElDSCustomKeyProtectionHandler.MetaClass();
			}

			public static TElDSCustomKeyProtectionHandler.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			#endregion
			
			public virtual System.Type ActualType
			{
				get
				{
					return typeof(SBDataStorage.TElDSCustomKeyProtectionHandler);
				}
			}			
			public virtual object @new()
			{
				return new SBDataStorage.TElDSCustomKeyProtectionHandler();
			}
		}
		#endregion
		
		/// <summary>
		/// Starts as an empty array; Destroy releases it through ReleaseArray.
		/// </summary>
		protected byte[] FKey = null;

			public TElDSCustomKeyProtectionHandler()
			{
				FKey = SBUtils.__Global.EmptyArray();
			}

			/// <summary>
			/// Releases the key buffer; subclasses call this through base.Destroy after their own
			/// cleanup.
			/// </summary>
			public override void Destroy()
			{
				SBUtils.__Global.ReleaseArray(ref FKey);
			}

			public virtual byte[] GetOID()
			{
				return SBUtils.__Global.EmptyArray();
			}

			public virtual string GetDescription()
			{
				return SBStrUtils.__Global.EmptyString;
			}

			public virtual void Load(byte[] Buffer)
			{
			}

			public virtual byte[] Save()
			{
				return SBUtils.__Global.EmptyArray();
			}

			/// <summary>
			/// Returns a fresh handler of the same class; each subclass overrides it to return its
			/// own type.
			/// </summary>
			public virtual TElDSCustomKeyProtectionHandler CreateInstance()
			{
				return new TElDSCustomKeyProtectionHandler();
			}

			public virtual byte[] GetKey()
			{
				return SBUtils.__Global.EmptyArray();
			}

			public virtual void SetKey(byte[] Key)
			{
			}

			public virtual void Reset()
			{
			}

			public virtual bool KeyAvailable()
			{
				return false;
			}

			public virtual void ClearCache()
			{
			}
		#region External
		public virtual TElDSCustomKeyProtectionHandler.MetaClass GetMetaClass()
		{
			return TElDSCustomKeyProtectionHandler.MetaClass.fInstance;
		}
		#endregion
	}

	#endregion

	#region Class TElCustomDataStorageEncodingHandler

	/// <summary>
	/// Base for encoding handlers; the stream creation, instance creation and load/save members
	/// throw "Unsupported operation" until overridden, and IsFeatureSupported reports false for
	/// every feature.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class TElCustomDataStorageEncodingHandler : SBUtils.TSBComponentBase
	{
		
		#region Class MetaClass
		
		public class MetaClass
		{		
			#region Class Instance
			
			internal static readonly TElCustomDataStorageEncodingHandler.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TElCustomDataStorageEncodingHandler.MetaClass();
			}

			public static TElCustomDataStorageEncodingHandler.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			#endregion
			
			public virtual System.Type ActualType
			{
				get
				{
					return typeof(SBDataStorage.TElCustomDataStorageEncodingHandler);
				}
			}			
			public virtual object @new()
			{
				return new SBDataStorage.TElCustomDataStorageEncodingHandler();
			}
		}
		#endregion
		
		#region Internal

		/// <summary>
		/// Overrides wrap BaseStream in an encoding stream over Count bytes; ReleaseSourceStream
		/// says whether that stream takes ownership of the base stream.
		/// </summary>
		protected internal virtual System.IO.Stream CreateEncodingStream(System.IO.Stream BaseStream, long Count, bool ReleaseSourceStream)
		{
			throw new SBDataStorage.EElDataStorageEncodingHandlerError("Unsupported operation");
		}

		protected internal virtual System.IO.Stream CreateDecodingStream(System.IO.Stream DestStream, bool ReleaseDestStream)
		{
			throw new SBDataStorage.EElDataStorageEncodingHandlerError("Unsupported operation");
		}

		protected internal virtual TElCustomDataStorageEncodingHandler CreateInstance()
		{
			throw new SBDataStorage.EElDataStorageEncodingHandlerError("Unsupported operation");
		}

		protected internal virtual void InternalLoad(byte[] Data)
		{
			throw new SBDataStorage.EElDataStorageEncodingHandlerError("Unsupported operation");
		}

		protected internal virtual byte[] InternalSave()
		{
			throw new SBDataStorage.EElDataStorageEncodingHandlerError("Unsupported operation");
		}

		protected internal virtual void InitializeHandler()
		{
		}

		protected internal virtual void FinalizeHandler()
		{
		}
		
		/// <summary>
		/// Returning false for every feature means callers must treat the base handler as
		/// supporting none of them.
		/// </summary>
		protected internal virtual bool IsFeatureSupported(SBDataStorage.TSBEncodingHandlerFeature Feat)
		{
			return false;
		}
		#endregion
		
		#region Constructor / Destructor

		/// <summary>
		/// InitializeHandler is virtual, so an override runs here before the derived constructor
		/// body; it must not rely on state that the derived constructor sets.
		/// </summary>
		public TElCustomDataStorageEncodingHandler()
		{
            InitializeHandler();
		}

		/// <summary>
		/// FinalizeHandler runs before base.Destroy so that the subclass can release its resources
		/// while the component is still intact.
		/// </summary>
		public override void Destroy()
		{
            FinalizeHandler();

			base.Destroy();
		}
		#endregion
		
		public virtual void Reset()
		{
		}

		public virtual byte[] GetOID()
		{
			return SBUtils.__Global.EmptyArray();
		}

		public virtual string GetDescription()
		{
			return "";
		}
		#region External
		public virtual TElCustomDataStorageEncodingHandler.MetaClass GetMetaClass()
		{
			return TElCustomDataStorageEncodingHandler.MetaClass.fInstance;
		}
		#endregion
	}

	#endregion

	#region Class TElDSEnvelopedDataKeyProtectionHandler

	/// <summary>
	/// Wraps a data key in a PKCS#7 enveloped message. FEnvelopedData holds the saved form and
	/// FCachedKey the plain key; GetKey fills the cache on demand, and ClearCache or Reset empties
	/// it.
	/// </summary>
	public class TElDSEnvelopedDataKeyProtectionHandler : TElDSCustomKeyProtectionHandler
	{
		
		#region Class MetaClass
		
		public new class MetaClass : TElDSCustomKeyProtectionHandler.MetaClass
		{		
			#region Class Instance
			
			internal new static readonly TElDSEnvelopedDataKeyProtectionHandler.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TElDSEnvelopedDataKeyProtectionHandler.MetaClass();
			}

			public new static TElDSEnvelopedDataKeyProtectionHandler.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			#endregion
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(SBDataStorage.TElDSEnvelopedDataKeyProtectionHandler);
				}
			}			
			public override object @new()
			{
				return new SBDataStorage.TElDSEnvelopedDataKeyProtectionHandler();
			}
		}
		#endregion
		
		#region Internal

		/// <summary>
		/// Algorithm, BitsInKey and UseOAEP are read only by SetKey; Reset and the constructor
		/// return them to the same defaults.
		/// </summary>
		protected int FAlgorithm = 0;

		protected int FBitsInKey = 0;

		/// <summary>
		/// An empty array means no decrypted key is held; GetKey and KeyAvailable both test its
		/// length, not null.
		/// </summary>
		protected byte[] FCachedKey = null;

		/// <summary>
		/// Owned TElPKCS7Issuer copies filled by Load; Reset frees each one before clearing the
		/// list.
		/// </summary>
		protected System.Collections.ArrayList FCertIDs = null;

		/// <summary>
		/// Not owned: Destroy only drops the reference. Both DecryptKey and SetKey hand it to the
		/// message classes, so it must hold the needed certificates before either runs.
		/// </summary>
		protected SBCustomCertStorage.TElCustomCertStorage FCertStorage = null;

		protected byte[] FEnvelopedData = null;

		protected bool FUseOAEP = false; // BC-446 (default is actually false)

		protected int GetCertIDCount()
		{
			return FCertIDs.Count;
		}

		/// <summary>
		/// Decrypts FEnvelopedData with the certificates in FCertStorage and replaces FCachedKey;
		/// any non-zero result from Decrypt becomes an exception that carries that code, and the
		/// cache is left as it was.
		/// </summary>
		protected void DecryptKey()
		{
			TElMessageDecryptor FMessDecr = null;
			byte[] decrKey = null;
			FMessDecr = new TElMessageDecryptor();
			try
			{
				FMessDecr.DecryptionOptions = 1;
				FMessDecr.CertStorage = FCertStorage;

				int Length = (FEnvelopedData != null) ? FEnvelopedData.Length : 0;
				// The output buffer is sized to the input length; Decrypt reports the bytes
				// actually written through Length, and the clone keeps only those bytes.
				SBUtils.__Global.SetLength(ref decrKey, Length);
				int __tmpDecrEnkey = FMessDecr.Decrypt(FEnvelopedData, 0, (FEnvelopedData != null) ? FEnvelopedData.Length : 0, decrKey, 0, ref Length);
				if (__tmpDecrEnkey != 0)
				{
					throw new SBDataStorage.EElKeyProtectionHandlerError(String.Format(SBDataStorage.__Global.SDecryptionErrorInt, __tmpDecrEnkey));
				}
				else
				{
					FCachedKey = SBUtils.__Global.CloneArray(decrKey, 0, Length);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref decrKey);
				// FreeAndNil takes an object by reference, so the typed variable goes through an
				// object temporary and is then assigned back.
				object __tmpfm = FMessDecr;
				SBUtils.__Global.FreeAndNil(ref __tmpfm);
				FMessDecr = (TElMessageDecryptor)__tmpfm;
			}
		}

		protected TElPKCS7Issuer GetCertID(int Index)
		{
			return FCertIDs[Index] as TElPKCS7Issuer;
		}
		#endregion
		
		#region Constructor / Destructor

		public TElDSEnvelopedDataKeyProtectionHandler()
			: base()
		{
			FAlgorithm = 28679;
			FBitsInKey = 256;
			FCachedKey = SBUtils.__Global.EmptyArray();
			FCertIDs = new System.Collections.ArrayList();
			FCertStorage = null;
			FEnvelopedData = SBUtils.__Global.EmptyArray();
			FUseOAEP = false;
		}

		public override void Destroy()
		{
			Reset();

			object __tmpFCertIDs = FCertIDs;
			SBUtils.__Global.FreeAndNil(ref __tmpFCertIDs);
			FCertIDs = (System.Collections.ArrayList)__tmpFCertIDs;

			FCertStorage = null;

			SBUtils.__Global.ReleaseArray(ref FCachedKey);

			SBUtils.__Global.ReleaseArray(ref FEnvelopedData);

			base.Destroy();
		}
		#endregion
		
		public override byte[] GetOID()
		{
			return (byte[])SBPKCS7.__Global.SB_OID_PKCS7_ENVELOPED_DATA;
		}

		public override string GetDescription()
		{
			return "PKCS7-compliant envelopedData key container handler";
		}

		public override TElDSCustomKeyProtectionHandler CreateInstance()
		{
			return new TElDSEnvelopedDataKeyProtectionHandler();
		}

		/// <summary>
		/// Reset runs first, so it discards earlier recipients, cached key and settings, though it
		/// keeps CertStorage. The decryption here runs with no certificate storage set and only
		/// serves to read the recipient list; no key is cached.
		/// </summary>
		public override void Load(byte[] Buffer)
		{
			byte[] decrKey = null;
			Reset();
			FEnvelopedData = SBUtils.__Global.CloneArray(Buffer);
			TElMessageDecryptor FMessDecr = new TElMessageDecryptor();
			try
			{
				FMessDecr.DecryptionOptions = 1;

				int Length = (Buffer != null) ? Buffer.Length : 0;
				SBUtils.__Global.SetLength(ref decrKey, Length);
				int resKey = FMessDecr.Decrypt(Buffer, 0, (Buffer != null) ? Buffer.Length : 0, decrKey, 0, ref Length);
				// Only these two result codes mark the buffer as unusable; other failures are
				// expected without certificates, and Load keeps the recipients it could read.
				if ((resKey == 8193) || (resKey == 8198))
				{
					throw new SBDataStorage.EElKeyProtectionHandlerError(SBDataStorage.__Global.SBadEnvelopedData);
				}

				// Each issuer is copied with Assign because the decryptor that owns the originals
				// is freed in the finally block.
				for (int i = 0, __tmpTo = FMessDecr.CertIDCount - 1; i <= __tmpTo; i++)
				{
					TElPKCS7Issuer NewIssuer = new TElPKCS7Issuer();
					NewIssuer.Assign(FMessDecr[i]);
					FCertIDs.Add(NewIssuer);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref decrKey);
				object __tmpfm = FMessDecr;
				SBUtils.__Global.FreeAndNil(ref __tmpfm);
				FMessDecr = (TElMessageDecryptor)__tmpfm;
			}
		}

		/// <summary>
		/// Returns the stored array itself: it is empty after Reset, set by Load or SetKey
		/// otherwise.
		/// </summary>
		public override byte[] Save()
		{
			return FEnvelopedData;
		}

		/// <summary>
		/// An empty cache triggers DecryptKey, which throws when the envelope cannot be opened with
		/// CertStorage; the returned array is the cached one.
		/// </summary>
		public override byte[] GetKey()
		{
			TElDSEnvelopedDataKeyProtectionHandler __tmpSelf = this;
			if (((FCachedKey != null) ? FCachedKey.Length : 0) == 0)
			{
				__tmpSelf.DecryptKey();
			}
			return FCachedKey;
		}

		/// <summary>
		/// Encrypts Key for every certificate in CertStorage using the current Algorithm, BitsInKey
		/// and UseOAEP settings. FCertIDs is not changed, so CertIDCount still shows what the last
		/// Load read.
		/// </summary>
		public override void SetKey(byte[] Key)
		{
			SBMessages.TElMessageEncryptor fMessEncr = null;
			byte[] encrKey = null;
			fMessEncr = new SBMessages.TElMessageEncryptor();
			try
			{
				fMessEncr.EncryptionOptions = 2;
				fMessEncr.CertStorage = FCertStorage;
				fMessEncr.Algorithm = FAlgorithm;
				fMessEncr.BitsInKey = FBitsInKey;
				fMessEncr.UseUndefSize = false;
				fMessEncr.UseOAEP = FUseOAEP;
				int messEncrResult = 0;
				int Length = 0;
				// First pass with no output buffer and Length 0 only learns the needed size; its
				// result is ignored and the second pass does the real encryption.
				fMessEncr.Encrypt(Key, 0, (Key != null) ? Key.Length : 0, encrKey, 0, ref Length);
				SBUtils.__Global.SetLength(ref encrKey, Length);
				messEncrResult = fMessEncr.Encrypt(Key, 0, (Key != null) ? Key.Length : 0, encrKey, 0, ref Length);
				if (messEncrResult == 0)
				{
					FEnvelopedData = SBUtils.__Global.CloneArray(encrKey, 0, Length);
				}
				else
				{
					throw new SBDataStorage.EElKeyProtectionHandlerError(String.Format(SBDataStorage.__Global.SEncryptionErrorInt, messEncrResult));
				}

				// Reached only on success, so a failed encryption leaves the previous envelope and
				// cached key as they were; the caller's array becomes the cached key.
				FCachedKey = Key;
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref encrKey);
				object __tmpfm = fMessEncr;
				SBUtils.__Global.FreeAndNil(ref __tmpfm);
				fMessEncr = (TElMessageEncryptor)__tmpfm;
			}
		}

		/// <summary>
		/// Frees every issuer object, empties the envelope and cached key, and restores the
		/// constructor defaults for Algorithm, BitsInKey and UseOAEP; CertStorage is kept.
		/// </summary>
		public override void Reset()
		{
			for (int i = 0, __tmpTo = FCertIDs.Count - 1; i <= __tmpTo; i++)
			{
				TElPKCS7Issuer issuer = FCertIDs[i] as TElPKCS7Issuer;
				// The slot is cleared before the object is freed so the list holds no reference to
				// a freed issuer before Clear runs.
				FCertIDs[i] = null;
				object __tmpissuer = issuer;
				SBUtils.__Global.FreeAndNil(ref __tmpissuer);
				issuer = (TElPKCS7Issuer)__tmpissuer;
			}

			FCertIDs.Clear();
			FAlgorithm = 28679;
			FBitsInKey = 256;

			SBUtils.__Global.SetLength(ref FEnvelopedData, 0);
			SBUtils.__Global.SetLength(ref FCachedKey, 0);
			FUseOAEP = false; // BC-446 (default is actually false)
		}

		/// <summary>
		/// Answers without throwing for ordinary failures: a cached key means true, otherwise one
		/// decryption attempt decides.
		/// </summary>
		public override bool KeyAvailable()
		{
			TElDSEnvelopedDataKeyProtectionHandler __tmpSelf = this;
			bool Result = false;
			// if there is a cached key, then it must be available
			if (((FCachedKey != null) ? FCachedKey.Length : 0) > 0)
			{
				return true;
			}

			// try to decrypt the key with stored certificates
			try
			{
				__tmpSelf.DecryptKey();
				if (((FCachedKey != null) ? FCachedKey.Length : 0) > 0)
				{
					Result = true;
				}
				else
				{
					Result = false;
				}
			}
			catch (System.Exception E)
			{
				// DefaultExceptionHandler decides whether the exception is rethrown; when it is
				// not, a failed decryption is reported as false.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;

				Result = false;
			}

			return Result;
		}

		/// <summary>
		/// Only the plain key is dropped; the envelope is kept, so the next GetKey decrypts it
		/// again with CertStorage.
		/// </summary>
		public override void ClearCache()
		{
			SBUtils.__Global.SetLength(ref FCachedKey, 0);
		}
		#region Properties
		// Returns an issuer used for encryption of the message.
		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public SBPKCS7Utils.TElPKCS7Issuer this[int Index]
		{
			// Index runs from 0 to CertIDCount - 1; an index outside that range throws from the
			// ArrayList.
			get { return GetCertID(Index); }
		}

		// Returns the number of issuers used for encryption.
		public int CertIDCount
		{
			get { return GetCertIDCount(); }
		}

		public SBCustomCertStorage.TElCustomCertStorage CertStorage
		{
			get { return FCertStorage; }
			set { FCertStorage = value; }
		}

		public int Algorithm
		{
			// Read only by SetKey; a key loaded through Load is decrypted by whatever algorithm
			// the envelope names.
			get { return FAlgorithm; }
			set { FAlgorithm = value; }
		}

		public int BitsInKey
		{
			get { return FBitsInKey; }
			set { FBitsInKey = value; }
		}

		public bool UseOAEP
		{
			get { return FUseOAEP; }
			set { FUseOAEP = value; }
		}
		#endregion
		#region External
		/// <summary>
		/// Returns this class's own MetaClass singleton, so factories that work from the base type
		/// still create envelopedData handlers.
		/// </summary>
		public override TElDSCustomKeyProtectionHandler.MetaClass GetMetaClass()
		{
			return TElDSEnvelopedDataKeyProtectionHandler.MetaClass.fInstance;
		}
		#endregion
	}

	#endregion
}
