namespace SBPKCS11
{
	/// <summary>
	/// PKCS#11 attribute types (CKA_).
	/// </summary>
	public static class CKA
	{
		public const uint CKA_CLASS = 0x0;
		public const uint CKA_TOKEN = 0x1;
		public const uint CKA_LABEL = 0x3;
		public const uint CKA_APPLICATION = 0x10;
		public const uint CKA_VALUE = 0x11;
		public const uint CKA_SUBJECT = 0x101;
		public const uint CKA_ID = 0x102;
	}
}
