namespace SBCryptoProvManager
{
	/// <summary>
	/// The kind of provider manager that lends only FIPS 140 validated providers; code that must
	/// refuse non-approved algorithms (the archives' traditional encryption) checks for it.
	/// </summary>
	public abstract class TElFIPSCompliantCryptoProviderManager : SBCryptoProv.TElCustomCryptoProviderManager
	{
	}
}
