using System;

namespace SBXMLDefs
{
	/// <summary>
	/// Raised while encrypting XML or reading encryption settings.
	/// </summary>
	public class EElXMLEncryptionError : EElXMLSecurityError
	{
		public EElXMLEncryptionError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLEncryptionError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLEncryptionError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLEncryptionError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElXMLEncryptionError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElXMLEncryptionError(string AMessage) : base(AMessage)
		{
		}
	}
}
