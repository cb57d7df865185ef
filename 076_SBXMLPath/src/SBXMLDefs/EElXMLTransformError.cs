using System;

namespace SBXMLDefs
{
	/// <summary>
	/// Raised by the transforms and the canonicalisation chain.
	/// </summary>
	public class EElXMLTransformError : EElXMLSecurityError
	{
		public EElXMLTransformError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLTransformError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLTransformError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLTransformError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElXMLTransformError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElXMLTransformError(string AMessage) : base(AMessage)
		{
		}
	}
}
