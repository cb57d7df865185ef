/*
 * Defines the exception type for PDF security handler failures. It adds no state or behaviour of
 * its own. Every constructor forwards its arguments unchanged to the matching constructor of
 * SBPDFCore.EElPDFError, so a handler that catches the base type also catches this one.
 */
using System;

namespace SBPDF
{
	/// <summary>
	/// Callers can catch this type to tell security handler failures apart from other EElPDFError
	/// cases, while the base class still handles the error code and message.
	/// </summary>
	public class EElPDFSecurityHandlerError : SBPDFCore.EElPDFError
	{
		/// <summary>
		/// The overloads that take ASupplErrorCode carry a second numeric code next to AErrorCode.
		/// The string and int mix of the parameters only decides which base overload receives
		/// AMessageFormat and its values.
		/// </summary>
		public EElPDFSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		/// <summary>
		/// The overloads without ASupplErrorCode pass up to four format values. Each combination of
		/// count and types must match an existing base constructor.
		/// </summary>
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}
		/// <summary>
		/// Takes a finished message rather than a format string; AInsertErrorCodeToMessage is
		/// handed to the base unchanged.
		/// </summary>
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
			: base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}
		/// <summary>
		/// Passes the causing exception to the base as InnerException, so the first failure stays
		/// reachable from the handler.
		/// </summary>
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessage, Exception InnerException)
			: base(AErrorCode, AMessage, InnerException)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessage)
			: base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}
		public EElPDFSecurityHandlerError(int AErrorCode, string AMessage)
			: base(AErrorCode, AMessage)
		{
		}
		/// <summary>
		/// Message-only form, for cases that carry no error code.
		/// </summary>
		public EElPDFSecurityHandlerError(string AMessage)
			: base(AMessage)
		{
		}
	}

}
