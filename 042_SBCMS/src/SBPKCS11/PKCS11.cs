namespace SBPKCS11
{
	/// <summary>
	/// PKCS#11 key attribute types (CKA_) the object classes read.
	/// </summary>
	public static class PKCS11
	{
		public const uint CKA_SUBJECT = 0x101;
		public const uint CKA_SENSITIVE = 0x103;
		public const uint CKA_DECRYPT = 0x105;
		public const uint CKA_UNWRAP = 0x107;
		public const uint CKA_SIGN = 0x108;
		public const uint CKA_SIGN_RECOVER = 0x109;
		public const uint CKA_EXTRACTABLE = 0x162;
		public const uint CKA_ALWAYS_AUTHENTICATE = 0x202;
	}
}
