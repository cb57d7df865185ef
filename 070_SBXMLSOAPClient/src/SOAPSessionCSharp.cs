/*
 * Holds shared state for the SOAP client: one parameters manager reached through a static
 * accessor, a set of error message texts, and an exception type for parameter errors. The manager
 * is built once, when __Global is first used, so every caller of SOAPParametersManager gets the
 * same instance and sees changes made by others. Unit adds nothing beyond inheriting these static
 * members. The exception type forwards each constructor overload to the matching one on its base,
 * so it can be caught apart from other SOAP errors while carrying the same codes and messages.
 */
using System;

namespace SBXMLSOAPClient
{
	/// <summary>
	/// Empty subclass; because static members are inherited by name, Unit.SOAPParametersManager()
	/// reaches the same shared instance as __Global.
	/// </summary>
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}

	public class __Global
	{
		/// <summary>
		/// Created by the static initializer before the first use of __Global, and shared by the
		/// whole assembly through the accessor below.
		/// </summary>
		internal static TElXMLSOAPParametersManager SOAPParametersManagerInt = new TElXMLSOAPParametersManager();

		internal const string SSOAPInvalidParameterName              = "Invalid parameter name";
		internal const string SSOAPNoHTTPClient                      = "HTTPClient is missing";
		internal const string SSOAPInvalidPartsListParameter         = "Invalid PartsList parameter";
		internal const string SSOAPInvalidBooleanValue               = "Invalid boolean value";
		internal const string SSOAPUnsupportedOperation              = "This operation is not supported";
		/// <summary>
		/// These three, and the status code text below, hold a single {0} placeholder for the
		/// offending value or code; the messages above are fixed texts.
		/// </summary>
		internal const string SSOAPParamNotANumber                   = "Parameter value '{0}' is not a number";
		internal const string SSOAPParamNotABase64                   = "Parameter value '{0}' is not a Base64 encoded binary";
		internal const string SSOAPParamNotADateTime                 = "Parameter value '{0}' is not a properly formatted DateTime";
		internal const string SSOAPUnexpectedHTTPStatusCode          = "Unexpected HTTP status code: {0}";

		public __Global()
		{
		}

		/// <summary>
		/// Returns the shared field itself, not a new manager, so settings made through one caller
		/// apply to all others.
		/// </summary>
		public static TElXMLSOAPParametersManager SOAPParametersManager()
		{
			{
				return SOAPParametersManagerInt;
			}
		}
	}

	public class EElXMLSOAPParameterError : SBXMLSOAPCore.EElXMLSOAPError
	{

		/// <summary>
		/// Each overload passes its arguments unchanged to the base constructor with the same
		/// signature; they differ only in whether a supplementary code is given and whether one to
		/// four parameters are int or string.
		/// </summary>
		public EElXMLSOAPParameterError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// From here the overloads take a finished message rather than a format, optionally with a
		/// flag for inserting the error code or an inner exception.
		/// </summary>
		public EElXMLSOAPParameterError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElXMLSOAPParameterError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		/// <summary>
		/// Message-only form, with no error code given.
		/// </summary>
		public EElXMLSOAPParameterError(string AMessage) : base(AMessage)
		{
		}
	}
}
