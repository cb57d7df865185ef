/*
 * Exception raised for SMTP client errors, a subclass of the SSL command-client error type. Each
 * of its constructors does nothing itself and hands all of its arguments, in the same order, to
 * the base constructor with the matching signature. Storing codes, building the message and
 * keeping the inner exception are therefore left to the base class.
 */
using System;
using SBCmdSSLClient;

namespace SBSMTPClient
{
	public class EElSMTPError : EElSSLCmdClientError
	{
		/// <summary>
		/// Message-only form; no error code is passed to the base.
		/// </summary>
		public EElSMTPError(string AMessage):
			base(AMessage)
		{

		}

		public EElSMTPError(int AErrorCode, string AMessage):
			base(AErrorCode, AMessage)
		{

		}

		/// <summary>
		/// Adds a second, supplementary integer code ahead of the message.
		/// </summary>
		public EElSMTPError(int AErrorCode, int ASupplErrorCode, string AMessage):
			base(AErrorCode, ASupplErrorCode, AMessage)
		{

		}

		/// <summary>
		/// Passes the causing exception on to the base along with the code and message.
		/// </summary>
		public EElSMTPError(int AErrorCode, string AMessage, Exception InnerException):
			base(AErrorCode, AMessage, InnerException)
		{

		}

		public EElSMTPError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage):
			base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{

		}

		/// <summary>
		/// The overloads from here on take a format string and one to four typed parameters. Which
		/// overload is chosen depends on the mix of string and int arguments, and all of them are
		/// forwarded unchanged.
		/// </summary>
		public EElSMTPError(int AErrorCode, string AMessageFormat, string Param1):
			base (AErrorCode, AMessageFormat, Param1)
		{

		}

		public EElSMTPError(int AErrorCode, string AMessageFormat, int Param1):
			base (AErrorCode, AMessageFormat, Param1)
		{

		}

		public EElSMTPError(int AErrorCode, string AMessageFormat, string Param1, int Param2):
			base (AErrorCode, AMessageFormat, Param1, Param2)
		{

		}

		public EElSMTPError(int AErrorCode, string AMessageFormat, int Param1, string Param2):
			base (AErrorCode, AMessageFormat, Param1, Param2)
		{

		}

		public EElSMTPError(int AErrorCode, string AMessageFormat, int Param1, int Param2):
			base (AErrorCode, AMessageFormat, Param1, Param2)
		{

		}

		public EElSMTPError(int AErrorCode, string AMessageFormat, string Param1, string Param2):
			base (AErrorCode, AMessageFormat, Param1, Param2)
		{

		}

		public EElSMTPError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3):
			base (AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{

		}

		public EElSMTPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3):
			base (AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{

		}

		public EElSMTPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4):
			base (AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{

		}

		/// <summary>
		/// These overloads combine the supplementary code with a format string and one or two
		/// parameters.
		/// </summary>
		public EElSMTPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1):
			base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{

		}

		public EElSMTPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1):
			base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{

		}

		public EElSMTPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2):
			base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{

		}

		public EElSMTPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2):
			base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{

		}

		public EElSMTPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2):
			base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{

		}
	}
}
