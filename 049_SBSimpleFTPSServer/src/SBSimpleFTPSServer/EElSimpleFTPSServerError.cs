/*
 * Defines the error type raised by the simple FTPS server layer as a subclass of
 * EElFTPSServerError. Every constructor passes its arguments unchanged to the base constructor
 * with the same signature, so message formatting and error-code storage all happen in the base
 * class. The overloads come in groups: ones with a supplementary error code plus format
 * parameters, ones with a primary code and up to four format parameters, and plain message forms.
 * Because the class adds no state or behaviour, code that catches EElFTPSServerError also catches
 * this type.
 */
using System;
using SBUtils;
using SBConstants;
using SBSocket;
using SBX509;
using SBSSLCommon;
using SBCustomCertStorage;
using SBRandom;
using SBCryptoProv;
using SBThreading;
using SBSHA2;
using SBFTPSServer;
using SBSSLServer;
using SBHTTPSClient;
using SBASN1Tree;
using SBPKCS7;
using SBEncoding;
using SBPKCS7Utils;
using SBPKCS12;
using SBOCSPClient;
using SBASN1;
using SBCRLStorage;
using SBSSHCommon;
using SBRSA;
using SBDSA;
using SBXMLUtils;
using SBXMLDefs;
using SBRC4;
using SBHMAC;
using SBHashFunction;
using SBSharedResource;
using SBEncoding;
using SBASN1Tree;
using SBConstants;
using SBDSA;
using SBHMAC;
using SBHashFunction;
using SBSSHCommon;
using SBRC4;
using SBSHA2;
using SBDSA;
using SBRSA;

namespace SBSimpleFTPSServer
{
	#pragma warning disable 0649

	/// <summary>
	/// Internal and behaviourally identical to its base; only the runtime type tells errors from
	/// this layer apart.
	/// </summary>
	internal class EElSimpleFTPSServerError : SBFTPSServer.EElFTPSServerError
	{
		/// <summary>
		/// Supplementary-code overloads come first: a primary code, a second code, a format string
		/// and one or two parameters in the int/string combinations shown.
		/// </summary>
		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, String Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// Without a supplementary code, up to four integer parameters can be passed for the format
		/// string.
		/// </summary>
		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// The flag is forwarded to the base, which decides whether the error code is inserted into
		/// the message text.
		/// </summary>
		public EElSimpleFTPSServerError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		/// <summary>
		/// Keeps the triggering exception as the inner exception so the original cause is preserved
		/// when this error is thrown.
		/// </summary>
		public EElSimpleFTPSServerError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElSimpleFTPSServerError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		/// <summary>
		/// Message-only form; any error code is whatever the base constructor assigns.
		/// </summary>
		public EElSimpleFTPSServerError(String AMessage) : base(AMessage)
		{
		}
	}

    #pragma warning restore 0649
}
