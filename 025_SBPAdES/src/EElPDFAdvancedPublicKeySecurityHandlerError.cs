using System;
using SBPDFSecurity;

namespace SBPAdES
{
	/// <summary>
	/// An error of the PAdES handler; the second code, where given, is the result of the failed
	/// step (a TSA's status).
	/// </summary>
	public class EElPDFAdvancedPublicKeySecurityHandlerError : EElPDFPublicKeySecurityHandlerError
	{
		public EElPDFAdvancedPublicKeySecurityHandlerError(int AErrorCode, string AMessage)
			: base(AErrorCode, AMessage) { }

		public EElPDFAdvancedPublicKeySecurityHandlerError(int AErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, AMessageFormat, Param1) { }

		public EElPDFAdvancedPublicKeySecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessage)
			: base(AErrorCode, ASupplErrorCode, AMessage) { }

		public EElPDFAdvancedPublicKeySecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
	}
}
