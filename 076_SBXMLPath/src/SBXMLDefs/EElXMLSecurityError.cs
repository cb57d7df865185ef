using System;

namespace SBXMLDefs
{
	/// <summary>
	/// Errors of the XML security units (signatures, encryption, transforms, XAdES).
	/// </summary>
	public class EElXMLSecurityError : EElXMLError
	{
		public EElXMLSecurityError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLSecurityError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLSecurityError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLSecurityError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElXMLSecurityError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElXMLSecurityError(string AMessage) : base(AMessage)
		{
		}
	}
}
