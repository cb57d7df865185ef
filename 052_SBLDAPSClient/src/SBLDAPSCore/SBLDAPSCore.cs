/*
 * Declares two exception classes so callers can tell LDAPS failures apart by type.
 * EElLDAPSClientError is raised by the message-framing helpers in SBLDAPSUtils, and
 * EElLDAPSFilterError by the filter-string encoders there. Neither class adds fields or logic.
 * Every constructor passes its arguments unchanged to the ESecureBlackboxError constructor with
 * the same signature, so codes and message text are handled by that base class.
 */
using System;
using SBUtils;

namespace SBLDAPSCore
{

	/// <summary>
	/// Raised for malformed LDAP messages. GetMessageLenSize, GetMessageLen and GetMessageType pass
	/// SB_LDAP_ERROR_WRONG_MESSAGE as AErrorCode with a fixed text. Catching this type apart from
	/// EElLDAPSFilterError separates faults in received data from bad filter input.
	/// </summary>
	public class EElLDAPSClientError : ESecureBlackboxError
	{
		/// <summary>
		/// The overloads that take ASupplErrorCode carry a second numeric code beside AErrorCode.
		/// After the codes come a format string and its parameters, each typed string or int.
		/// </summary>
		public EElLDAPSClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElLDAPSClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// The overloads without a supplementary code take up to four format parameters. Only the
		/// string and int mixes declared here exist, so passing another mix of types needs a new
		/// overload.
		/// </summary>
		public EElLDAPSClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElLDAPSClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElLDAPSClientError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElLDAPSClientError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSClientError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSClientError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSClientError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElLDAPSClientError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// AInsertErrorCodeToMessage is handed on as given; this class does not change the message
		/// itself.
		/// </summary>
		public EElLDAPSClientError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		/// <summary>
		/// Passes on the causing exception, for wrapping a lower-level failure in an LDAPS client
		/// error.
		/// </summary>
		public EElLDAPSClientError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElLDAPSClientError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElLDAPSClientError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElLDAPSClientError(string AMessage) : base(AMessage)
		{
		}
	}

	/// <summary>
	/// Raised while encoding an LDAP filter string. The causes are a missing '=', an empty
	/// attribute or value, unbalanced parentheses, an unknown operator, or the unsupported ':'
	/// form. It also wraps other failures during tag building when DefaultExceptionHandler does not
	/// ask for a rethrow.
	/// </summary>
	public class EElLDAPSFilterError : ESecureBlackboxError
	{
		/// <summary>
		/// These overloads mirror EElLDAPSClientError one for one, so a filter error can be built
		/// with the same argument shapes as a client error.
		/// </summary>
		public EElLDAPSFilterError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElLDAPSFilterError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		/// <summary>
		/// Every throw in SBLDAPSUtils uses this form. The message is either a fixed text or
		/// SInternalError joined to the caught exception's message.
		/// </summary>
		public EElLDAPSFilterError(string AMessage) : base(AMessage)
		{
		}
	}

}
