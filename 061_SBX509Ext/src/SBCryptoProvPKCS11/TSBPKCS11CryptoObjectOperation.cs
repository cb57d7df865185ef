namespace SBCryptoProvPKCS11
{
	/// <summary>
	/// The token object a key container is about to create.
	/// </summary>
	public enum TSBPKCS11CryptoObjectOperation
	{
		pcooCreateSecretKey,
		pcooCreateCertificate,
		pcooCreateData
	}
}
