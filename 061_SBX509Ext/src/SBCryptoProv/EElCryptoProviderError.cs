using SBUtils;

namespace SBCryptoProv
{
	/// <summary>
	/// Error raised for crypto provider failures; both constructors pass straight to the base error
	/// type.
	/// </summary>
	public class EElCryptoProviderError : ESecureBlackboxError
	{
		public
		 EElCryptoProviderError(string Message) : base(Message)
		{
		}

		// -------------------------------------------------------------------------

		public
		 EElCryptoProviderError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}
	}
}
