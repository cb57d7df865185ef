using System;

namespace SBXMLDefs
{
	/// <summary>
	/// Raised when an EncryptedData or EncryptedKey element has the wrong structure.
	/// </summary>
	public class EElXMLEncryptedDataStructureError : EElXMLEncryptionError
	{
		public EElXMLEncryptedDataStructureError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLEncryptedDataStructureError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLEncryptedDataStructureError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLEncryptedDataStructureError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElXMLEncryptedDataStructureError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElXMLEncryptedDataStructureError(string AMessage) : base(AMessage)
		{
		}
	}
}
