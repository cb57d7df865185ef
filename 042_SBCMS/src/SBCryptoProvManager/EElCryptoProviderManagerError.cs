namespace SBCryptoProvManager
{
	/// <summary>
	/// Error raised by the crypto provider manager (registering, unregistering, choosing the
	/// default provider).
	/// </summary>
	public class EElCryptoProviderManagerError : SBCryptoProv.EElCryptoProviderError
	{
		public EElCryptoProviderManagerError(string Message) : base(Message)
		{
		}
	}
}
