namespace SBPublicKeyCrypto
{
	/// <summary>
	/// The operation a public key crypto object performs.
	/// </summary>
	public enum TSBPublicKeyOperation
	{
		pkoEncrypt,
		pkoDecrypt,
		pkoSign,
		pkoSignDetached,
		pkoVerify,
		pkoVerifyDetached
	}
}
