/*
 * Shared constants for the crypto provider layer: integer codes for algorithm classes, symmetric
 * modes and padding; property-name buffers used to get and set key, algorithm and context
 * properties; verification result codes; and numeric error codes. The property names are byte
 * buffers built from strings, and lookups such as GetKeyProp take them as byte arrays, so a name
 * is identified by its contents. The error codes are derived from a facility base plus a flag, as
 * shown below.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBUtils;
namespace SBCryptoProv
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// Algorithm class codes, numbered 0 to 4 with 0 meaning no class.
		/// </summary>
		public const int SB_ALGCLASS_NONE = 0;
		public const int SB_ALGCLASS_BLOCK = 1;
		public const int SB_ALGCLASS_STREAM = 2;
		public const int SB_ALGCLASS_PUBLICKEY = 3;
		public const int SB_ALGCLASS_HASH = 4;
		/// <summary>
		/// Symmetric cipher mode codes. 0 selects a default, and the other four each name one
		/// specific mode.
		/// </summary>
		public const int SB_SYMENC_MODE_DEFAULT = 0;
		public const int SB_SYMENC_MODE_BLOCK = 1;
		public const int SB_SYMENC_MODE_CBC = 2;
		public const int SB_SYMENC_MODE_CFB8 = 3;
		public const int SB_SYMENC_MODE_CTR = 4;
		/// <summary>
		/// Padding codes for symmetric encryption: 0 means no padding, 1 selects PKCS#5 padding.
		/// </summary>
		public const int SB_SYMENC_PADDING_NONE = 0;
		public const int SB_SYMENC_PADDING_PKCS5 = 1;
		/// <summary>
		/// Provider-level property naming the path of a library to load; it is kept separate from
		/// the key, algorithm and context names below.
		/// </summary>
		public static readonly TBufferTypeConst SB_PROVPROP_DLL_PATH = (TBufferTypeConst)"dll-path@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_KEYFORMAT = (TBufferTypeConst)"key-format@mivazo.com";
		/// <summary>
		/// The same text is used for SB_CTXPROP_HASH_ALGORITHM, and salt-size, trailer-field and
		/// mgf-algorithm also each appear under both a key and a context name. Each such pair
		/// converts to identical bytes, so both names match the same property.
		/// </summary>
		public static readonly TBufferTypeConst SB_KEYPROP_HASH_ALGORITHM = (TBufferTypeConst)"hash-algorithm@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_MGF_ALGORITHM = (TBufferTypeConst)"mgf-algorithm@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_TRAILER_FIELD = (TBufferTypeConst)"trailer-field@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_SALT_SIZE = (TBufferTypeConst)"salt-size@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_STRLABEL = (TBufferTypeConst)"strlabel@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_RSA_M = (TBufferTypeConst)"rsa-m@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_RSA_E = (TBufferTypeConst)"rsa-e@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_RSA_D = (TBufferTypeConst)"rsa-d@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_STRICT_VALIDATION = (TBufferTypeConst)"dsa-strict@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_RSA_RAWKEY = (TBufferTypeConst)"rsa-raw-key@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_P = (TBufferTypeConst)"dsa-p@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_Q = (TBufferTypeConst)"dsa-q@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_G = (TBufferTypeConst)"dsa-g@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_X = (TBufferTypeConst)"dsa-x@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_Y = (TBufferTypeConst)"dsa-y@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_QBITS = (TBufferTypeConst)"dsa-qbits@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_CURVE = (TBufferTypeConst)"ec-curve@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_QX = (TBufferTypeConst)"ec-qx@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_QY = (TBufferTypeConst)"ec-qy@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_D = (TBufferTypeConst)"ec-d@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_ELGAMAL_P = (TBufferTypeConst)"elg-p@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_ELGAMAL_G = (TBufferTypeConst)"elg-g@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_ELGAMAL_X = (TBufferTypeConst)"elg-x@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_ELGAMAL_Y = (TBufferTypeConst)"elg-y@mivazo.com";
		/// <summary>
		/// Diffie-Hellman key properties. TElBuiltInDHPublicKeyCrypto reads DH_G, DH_X and DH_P
		/// when encrypting and DH_PEER_Y, DH_X and DH_P when decrypting; DH_Y is not read there.
		/// </summary>
		public static readonly TBufferTypeConst SB_KEYPROP_DH_P = (TBufferTypeConst)"dh-p@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DH_G = (TBufferTypeConst)"dh-g@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DH_X = (TBufferTypeConst)"dh-x@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DH_Y = (TBufferTypeConst)"dh-y@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_DH_PEER_Y = (TBufferTypeConst)"dh-peer-y@mivazo.com";
		/// <summary>
		/// Properties carrying handles into external key stores rather than key numbers themselves.
		/// </summary>
		public static readonly TBufferTypeConst SB_KEYPROP_WIN32_CERTCONTEXT = (TBufferTypeConst)"win32-certcontext@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_EFFECTIVE_KEY_LENGTH = (TBufferTypeConst)"effective-key-length@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_KEY_HANDLE = (TBufferTypeConst)"p11-key-handle@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_SESSION_HANDLE = (TBufferTypeConst)"p11-session-handle@mivazo.com";
		/// <summary>
		/// Algorithm properties describe an algorithm itself, independent of any key or context.
		/// </summary>
		public static readonly TBufferTypeConst SB_ALGPROP_DIGEST_SIZE = (TBufferTypeConst)"digest-size@mivazo.com";
		public static readonly TBufferTypeConst SB_ALGPROP_BLOCK_SIZE = (TBufferTypeConst)"block-size@mivazo.com";
		public static readonly TBufferTypeConst SB_ALGPROP_DEFAULT_KEY_SIZE = (TBufferTypeConst)"default-key-size@mivazo.com";
		/// <summary>
		/// Context properties tune one running operation, for example whether the input is already
		/// a hash or how many keystream bytes to skip.
		/// </summary>
		public static readonly TBufferTypeConst SB_CTXPROP_SKIP_KEYSTREAM_BYTES = (TBufferTypeConst)"skip-keystream-bytes@mivazo.com";
		public static readonly TBufferTypeConst SB_CTXPROP_USE_ALGORITHM_PREFIX = (TBufferTypeConst)"use-algorithm-prefix@mivazo.com";
		public static readonly TBufferTypeConst SB_CTXPROP_HASH_ALGORITHM = (TBufferTypeConst)"hash-algorithm@mivazo.com";
		public static readonly TBufferTypeConst SB_CTXPROP_INPUT_IS_HASH = (TBufferTypeConst)"input-is-hash@mivazo.com";
		public static readonly TBufferTypeConst SB_CTXPROP_HASH_FUNC_OID = (TBufferTypeConst)"hash-func-oid@mivazo.com";
		public static readonly TBufferTypeConst SB_CTXPROP_ALGORITHM_SCHEME = (TBufferTypeConst)"alg-scheme@mivazo.com";
		public static readonly TBufferTypeConst SB_CTXPROP_SALT_SIZE = (TBufferTypeConst)"salt-size@mivazo.com";
		public static readonly TBufferTypeConst SB_CTXPROP_TRAILER_FIELD = (TBufferTypeConst)"trailer-field@mivazo.com";
		public static readonly TBufferTypeConst SB_CTXPROP_MGF_ALGORITHM = (TBufferTypeConst)"mgf-algorithm@mivazo.com";
		/// <summary>
		/// Results of a signature verification: 0 means success, and each of the three other values
		/// names a different failure reason.
		/// </summary>
		public const int SB_VR_SUCCESS = 0;
		public const int SB_VR_INVALID_SIGNATURE = 1;
		public const int SB_VR_KEY_NOT_FOUND = 2;
		public const int SB_VR_FAILURE = 3;
		/// <summary>
		/// The facility base 86016 plus the flag 2048 gives 88064. The codes below add a small
		/// offset to it: 88065 is +1, 88066 is +2, 88069 is +5, 88070 is +6 and 88071 is +7.
		/// </summary>
		public const int ERROR_FACILITY_CRYPTOPROV = 86016;
		public const int ERROR_CRYPTOPROV_ERROR_FLAG = 2048;
		public const int ERROR_CP_NOT_INITIALIZED = 88065;
		public const int ERROR_CP_FEATURE_NOT_SUPPORTED = 88066;
		public const int ERROR_CP_INVALID_KEY_SIZE = 88069;
		public const int ERROR_CP_INVALID_IV_SIZE = 88070;
		public const int ERROR_CP_BUFFER_TOO_SMALL = 88071;
		/// <summary>
		/// This general error code is a plain 1, outside the facility-plus-flag range above.
		/// </summary>
		public const int SB_CRYPTOPROV_GENERAL_ERROR = 1;
		public __Global()
		{
		}
	}
}
