namespace SBCryptoProvPKCS11
{
	/// <summary>
	/// The shared directory of elliptic-curve parameters for PKCS#11 keys; the provider creates
	/// one on first use (PKCS11ECParamsDirectory) and nothing reads it yet.
	/// </summary>
	internal class TElPKCS11ECParamsDirectory
	{
	}
}
