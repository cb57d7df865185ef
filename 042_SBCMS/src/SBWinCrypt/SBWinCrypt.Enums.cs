namespace SBWinCrypt
{
	/// <summary>Certificate encoding types (wincrypt.h).</summary>
	public enum CertEncodingMode : uint
	{
		X509_ASN_ENCODING = 0x00000001,
		PKCS_7_ASN_ENCODING = 0x00010000
	}

	/// <summary>CertOpenStore flags and system store locations (wincrypt.h).</summary>
	public enum CertStoreOptions : uint
	{
		CERT_STORE_DELETE_FLAG = 0x00000010,
		CERT_STORE_READONLY_FLAG = 0x00008000,
		CERT_STORE_OPEN_EXISTING_FLAG = 0x00004000,
		CERT_STORE_CREATE_NEW_FLAG = 0x00002000,
		CERT_SYSTEM_STORE_CURRENT_USER = 0x00010000,
		CERT_SYSTEM_STORE_LOCAL_MACHINE = 0x00020000,
		CERT_SYSTEM_STORE_CURRENT_SERVICE = 0x00040000,
		CERT_SYSTEM_STORE_SERVICES = 0x00050000,
		CERT_SYSTEM_STORE_USERS = 0x00060000,
		CERT_SYSTEM_STORE_CURRENT_USER_GROUP_POLICY = 0x00070000,
		CERT_SYSTEM_STORE_LOCAL_MACHINE_GROUP_POLICY = 0x00080000,
		CERT_SYSTEM_STORE_LOCAL_MACHINE_ENTERPRISE = 0x00090000
	}

	/// <summary>Store provider types for CertOpenStore (wincrypt.h).</summary>
	public enum CertStoreProvider : uint
	{
		CERT_STORE_PROV_MEMORY = 2,
		CERT_STORE_PROV_REG = 4,
		CERT_STORE_PROV_SYSTEM_W = 10
	}

	/// <summary>CertAddEncodedCertificateToStore dispositions.</summary>
	public enum CertStoreAddDisposition : uint
	{
		CERT_STORE_ADD_NEW = 1,
		CERT_STORE_ADD_USE_EXISTING = 2,
		CERT_STORE_ADD_REPLACE_EXISTING = 3,
		CERT_STORE_ADD_ALWAYS = 4
	}

	/// <summary>CryptAcquireContext flags.</summary>
	public enum CryptAcquireFlags : uint
	{
		CRYPT_VERIFYCONTEXT = 0xF0000000,
		CRYPT_NEWKEYSET = 0x00000008,
		CRYPT_DELETEKEYSET = 0x00000010,
		CRYPT_MACHINE_KEYSET = 0x00000020,
		CRYPT_SILENT = 0x00000040
	}

	/// <summary>Key-set flags of a certificate's key provider info.</summary>
	public enum CryptAcquireCertificateFlags : uint
	{
		CRYPT_MACHINE_KEYSET = 0x00000020
	}

	/// <summary>CryptImportKey flags.</summary>
	public enum CryptImportKeyFlags : uint
	{
		CRYPT_EXPORTABLE = 0x00000001,
		CRYPT_USER_PROTECTED = 0x00000002
	}

	/// <summary>CryptExportKey blob types.</summary>
	public enum ExportKeyBlobType : uint
	{
		SIMPLEBLOB = 0x1,
		PUBLICKEYBLOB = 0x6,
		PRIVATEKEYBLOB = 0x7
	}

	/// <summary>CryptGetProvParam parameters.</summary>
	public enum CryptGetProvParamOptions : uint
	{
		PP_ENUMALGS = 1,
		PP_ENUMCONTAINERS = 2,
		PP_NAME = 4,
		PP_CONTAINER = 6
	}

	/// <summary>Key specs of a key container.</summary>
	public enum KeySpecOptions : uint
	{
		AT_KEYEXCHANGE = 1,
		AT_SIGNATURE = 2
	}
}
