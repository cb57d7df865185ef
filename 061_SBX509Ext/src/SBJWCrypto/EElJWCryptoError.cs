using SBUtils;

namespace SBJWCrypto
{
	/// <summary>
	/// An error of the JSON Web Key classes.
	/// </summary>
	public class EElJWCryptoError : ESecureBlackboxError
	{
		public EElJWCryptoError(string Message) : base(Message)
		{
		}
	}
}
