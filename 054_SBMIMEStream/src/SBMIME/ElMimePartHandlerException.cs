using System;

namespace SBMIME
{
	/// <summary>
	/// Raised by a message part handler; the S/MIME and PGP/MIME errors derive from it.
	/// </summary>
	public class ElMimePartHandlerException : SBUtils.ESecureBlackboxError
	{
		public ElMimePartHandlerException(string AMessage) : base(AMessage) {}
		public ElMimePartHandlerException(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}
		public ElMimePartHandlerException(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}
		public ElMimePartHandlerException(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {}
		public ElMimePartHandlerException(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}
		public ElMimePartHandlerException(int AErrorCode, string AMessageFormat, params object[] Params) : base(AErrorCode, AMessageFormat, Params) {}
		public ElMimePartHandlerException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, params object[] Params) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Params) {}
	}
}
