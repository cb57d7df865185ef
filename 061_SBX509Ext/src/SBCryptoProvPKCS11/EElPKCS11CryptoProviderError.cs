namespace SBCryptoProvPKCS11
{
	/// <summary>
	/// An error of the PKCS#11 crypto provider or of its key container.
	/// </summary>
	public class EElPKCS11CryptoProviderError : SBCryptoProv.EElCryptoProviderError
	{
		public EElPKCS11CryptoProviderError(string Message) : base(Message)
		{
		}

		public EElPKCS11CryptoProviderError(int Code, string Message) : base(Message, Code, 0)
		{
		}
	}
}
