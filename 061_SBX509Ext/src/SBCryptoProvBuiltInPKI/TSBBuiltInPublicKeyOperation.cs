namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// The operation a built-in public key crypto object performs.
	/// </summary>
	public enum TSBBuiltInPublicKeyOperation
	{
		pkoEncrypt,
		pkoDecrypt,
		pkoSign,
		pkoSignDetached,
		pkoVerify,
		pkoVerifyDetached
	}
}
