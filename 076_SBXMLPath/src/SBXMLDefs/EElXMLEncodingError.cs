using System;

namespace SBXMLDefs
{
	/// <summary>
	/// Raised by the character codecs when input can't be decoded or ends too early.
	/// </summary>
	public class EElXMLEncodingError : EElXMLError
	{
		public EElXMLEncodingError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLEncodingError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElXMLEncodingError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElXMLEncodingError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElXMLEncodingError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElXMLEncodingError(string AMessage) : base(AMessage)
		{
		}
	}
}
