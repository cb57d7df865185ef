/*
 * SimpleSSL Client Component Exceptions
 * 
 * Implements the exceptions raised within the SimpleSSL Client module
 * 
 */

namespace SBSimpleSSL
{
	using SBUtils;

	/// <summary>
	/// Base exception for the client. Each constructor passes its arguments unchanged to the
	/// ESecureBlackboxError overload of the same shape, so all message building and code handling
	/// is left to the base class.
	/// </summary>
	public class EElSimpleSSLClientError : ESecureBlackboxError
	{

		/// <summary>
		/// Overloads with ASupplErrorCode carry a second code next to AErrorCode. Whether each
		/// Param is a string or an int decides, at compile time, which base overload receives the
		/// call.
		/// </summary>
		public EElSimpleSSLClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// The overloads without a supplementary code take up to four format arguments. Only the
		/// all-int shapes reach three or four; the one that starts with a string has three, and the
		/// other mixed shapes stop at two.
		/// </summary>
		public EElSimpleSSLClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) :
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) :
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) :
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, string AMessageFormat, string Param1, string Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, string AMessageFormat, int Param1, string Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, string AMessageFormat, string Param1, int Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, string AMessageFormat, int Param1) :
			base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, string AMessageFormat, string Param1) :
			base(AErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// Unlike the overloads above, this one takes a finished text named AMessage with no format
		/// arguments. The bool is forwarded as is to the base overload.
		/// </summary>
		public EElSimpleSSLClientError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) :
			base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		/// <summary>
		/// The inner exception is handed to the base constructor together with the code and
		/// message, so the failure that caused this error travels with it.
		/// </summary>
		public EElSimpleSSLClientError(int AErrorCode, string AMessage, System.Exception InnerException) :
			base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, int ASupplErrorCode, string AMessage) :
			base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElSimpleSSLClientError(int AErrorCode, string AMessage) :
			base(AErrorCode, AMessage)
		{
		}

		/// <summary>
		/// Takes only a message with no error code, so any code this instance reports is whatever
		/// the base constructor sets for that case.
		/// </summary>
		public EElSimpleSSLClientError(string AMessage) :
			base(AMessage)
		{
		}

	}

	/// <summary>
	/// Narrower type of EElSimpleSSLClientError, so a catch clause can single out this error, while
	/// a catch for the base type still receives it. C# does not inherit constructors, so every base
	/// constructor is repeated here and forwarded unchanged.
	/// </summary>
	public class EElSSLClientConnectionLostError : EElSimpleSSLClientError
	{

		/// <summary>
		/// The argument shapes match the base class one for one, so code that raises an
		/// EElSimpleSSLClientError can switch to this type without changing its arguments.
		/// </summary>
		public EElSSLClientConnectionLostError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// As in the base class, this all-int shape is the only one that takes four format
		/// arguments.
		/// </summary>
		public EElSSLClientConnectionLostError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) :
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) :
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) :
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, string AMessageFormat, string Param1, string Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, string AMessageFormat, int Param1, int Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, string AMessageFormat, int Param1, string Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, string AMessageFormat, string Param1, int Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, string AMessageFormat, int Param1) :
			base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, string AMessageFormat, string Param1) :
			base(AErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// The bool is forwarded unchanged, just as in the base class overload of the same shape.
		/// </summary>
		public EElSSLClientConnectionLostError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) :
			base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, string AMessage, System.Exception InnerException) :
			base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, int ASupplErrorCode, string AMessage) :
			base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElSSLClientConnectionLostError(int AErrorCode, string AMessage) :
			base(AErrorCode, AMessage)
		{
		}

		/// <summary>
		/// A message alone is enough to raise this error, with any code left to the base
		/// constructor chain.
		/// </summary>
		public EElSSLClientConnectionLostError(string AMessage) :
			base(AMessage)
		{
		}
	}
}
