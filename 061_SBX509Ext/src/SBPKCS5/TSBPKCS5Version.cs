namespace SBPKCS5
{
	/// <summary>
	/// PKCS#5 password-based encryption scheme 1 or 2.
	/// </summary>
	public enum TSBPKCS5Version
	{
		sbP5v1,
		sbP5v2
	}
}
