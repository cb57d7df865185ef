/*
 * EElCryptoProviderError is the exception type for crypto provider failures. Each constructor only
 * forwards its arguments to the matching ESecureBlackboxError constructor and adds no state of its
 * own.
 */
using SBUtils;

namespace SBCryptoProv
{
	public class EElCryptoProviderError : ESecureBlackboxError
	{
		/// <summary>
		/// This form takes only a message text, with no error code.
		/// </summary>
		public
		 EElCryptoProviderError(string Message) : base(Message)
		{
		}

		// -------------------------------------------------------------------------

		public
		 EElCryptoProviderError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		/// The coded forms of the base error, which provider errors pass through.
		public EElCryptoProviderError(int ErrorCode, string Message) : base(ErrorCode, Message) {}
		public EElCryptoProviderError(int ErrorCode, string Message, bool InsertErrorCodeToMessage) : base(ErrorCode, Message, InsertErrorCodeToMessage) {}
		public EElCryptoProviderError(int ErrorCode, string Message, System.Exception InnerException) : base(ErrorCode, Message, InnerException) {}
		public EElCryptoProviderError(int ErrorCode, int SupplErrorCode, string Message) : base(ErrorCode, SupplErrorCode, Message) {}
		/// <summary>
		/// Message formatting with Args is done by the base constructor, as is the optional
		/// supplementary code in the overload below.
		/// </summary>
		public EElCryptoProviderError(int ErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, MessageFormat, Args) {}
		public EElCryptoProviderError(int ErrorCode, int SupplErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, SupplErrorCode, MessageFormat, Args) {}
	}
}
