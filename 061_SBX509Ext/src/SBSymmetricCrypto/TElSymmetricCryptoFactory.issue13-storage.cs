namespace SBSymmetricCrypto
{
	public partial class TElSymmetricCryptoFactory
	{
	}
}
