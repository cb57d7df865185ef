using System;

namespace SBXMLDefs
{
	/// <summary>
	/// Raised while decrypting XML.
	/// </summary>
	public class EElXMLDecryptionError : EElXMLEncryptionError
	{
		public EElXMLDecryptionError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLDecryptionError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLDecryptionError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLDecryptionError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElXMLDecryptionError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElXMLDecryptionError(string AMessage) : base(AMessage)
		{
		}
	}
}
