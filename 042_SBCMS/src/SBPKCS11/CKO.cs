namespace SBPKCS11
{
	/// <summary>
	/// PKCS#11 object classes (CKO_).
	/// </summary>
	public static class CKO
	{
		public const uint CKO_DATA = 0x0;
		public const uint CKO_CERTIFICATE = 0x1;
		public const uint CKO_PUBLIC_KEY = 0x2;
		public const uint CKO_PRIVATE_KEY = 0x3;
		public const uint CKO_SECRET_KEY = 0x4;
		public const uint CKO_VENDOR_DEFINED = 0x80000000;
	}
}
