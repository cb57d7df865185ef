using SBUtils;

namespace SBCryptoProv
{
	public partial class __Global
	{
		/// Property, parameter and object-type names of the PKCS#11 provider and key containers.
		public static readonly TBufferTypeConst SB_KEYPROP_ID = (TBufferTypeConst)"id@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_ISSUER = (TBufferTypeConst)"issuer@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_LABEL = (TBufferTypeConst)"label@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_SUBJECT = (TBufferTypeConst)"subject@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_SERIAL_NUMBER = (TBufferTypeConst)"serial-number@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_CREATE_FREE_OBJECT = (TBufferTypeConst)"p11-create-free-object@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_CREATE_PUBLIC = (TBufferTypeConst)"p11-create-public@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_ID = (TBufferTypeConst)"p11-id@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_LABEL = (TBufferTypeConst)"p11-label@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_PERSISTENT = (TBufferTypeConst)"p11-persistent@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_PRIVATE = (TBufferTypeConst)"p11-private@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_PUBKEY_HANDLE = (TBufferTypeConst)"p11-pubkey-handle@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_SENSITIVE = (TBufferTypeConst)"p11-sensitive@mivazo.com";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_SUBJECT = (TBufferTypeConst)"p11-subject@mivazo.com";
		public static readonly TBufferTypeConst SB_OBJPROP_ID = (TBufferTypeConst)"object-id@mivazo.com";
		public static readonly TBufferTypeConst SB_OBJTYPE_DATA = (TBufferTypeConst)"data-object@mivazo.com";
		public static readonly TBufferTypeConst SB_OBJTYPE_X509CERTIFICATE = (TBufferTypeConst)"x509-certificate-object@mivazo.com";
		public static readonly TBufferTypeConst SB_PROVPROP_SESSION_HANDLE = (TBufferTypeConst)"session-handle@mivazo.com";
		/// Algorithm schemes, the EC public point, and the smart-card provider's, keys' and objects' properties.
		public static readonly TBufferTypeConst SB_ALGSCHEME_PKCS1 = (TBufferTypeConst)"pkcs#1";
		public static readonly TBufferTypeConst SB_ALGSCHEME_OAEP = (TBufferTypeConst)"oaep";
		public static readonly TBufferTypeConst SB_ALGSCHEME_PSS = (TBufferTypeConst)"pss";
		public static readonly TBufferTypeConst SB_KEYPROP_RSA_KEYFORMAT_PKCS1 = (TBufferTypeConst)"pkcs#1";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_Q = (TBufferTypeConst)"ec-q@mivazo.com";
		public static readonly TBufferTypeConst SB_OBJPROP_OBJECT_TYPE = (TBufferTypeConst)"object-type@mivazo.com";
		public static readonly TBufferTypeConst SB_OBJPROP_SC_OBJ_HANDLE = (TBufferTypeConst)"sc-obj-handle@mivazo.com";
		public static readonly TBufferTypeConst SB_OBJPROP_SC_KEY_HANDLE = (TBufferTypeConst)"sc-key-handle@mivazo.com";
		public static readonly TBufferTypeConst SB_PROVPROP_READER_NAME = (TBufferTypeConst)"reader-name@mivazo.com";
		public static readonly TBufferTypeConst SB_PROVPROP_SC_HANDLE = (TBufferTypeConst)"sc-handle@mivazo.com";
		public static readonly TBufferTypeConst SB_PROVPROP_SC_AID = (TBufferTypeConst)"sc-aid@mivazo.com";
		public static readonly TBufferTypeConst SB_PROVPROP_SC_DATA = (TBufferTypeConst)"sc-data@mivazo.com";
		public static readonly TBufferTypeConst SB_PROVPROP_SC_MODULUS = (TBufferTypeConst)"sc-modulus@mivazo.com";
		public static readonly TBufferTypeConst SB_PROVPROP_SC_EXP = (TBufferTypeConst)"sc-exp@mivazo.com";
	}
}
