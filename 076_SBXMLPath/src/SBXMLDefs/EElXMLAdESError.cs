using System;

namespace SBXMLDefs
{
	/// <summary>
	/// Raised by the XAdES elements, signer and verifier.
	/// </summary>
	public class EElXMLAdESError : EElXMLSecurityError
	{
		public EElXMLAdESError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLAdESError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLAdESError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLAdESError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElXMLAdESError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElXMLAdESError(string AMessage) : base(AMessage)
		{
		}
	}
}
