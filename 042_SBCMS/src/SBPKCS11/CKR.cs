namespace SBPKCS11
{
	/// <summary>
	/// PKCS#11 return values (CKR_).
	/// </summary>
	public static class CKR
	{
		public const uint CKR_OK = 0x0;
	}
}
