using SBUtils;

namespace SBPKCS7
{
	/// <summary>
	/// Error raised when a PKCS#7 message can't be read or written; the message carries the
	/// SB_PKCS7_ERROR_* code.
	/// </summary>
	public class EPKCS7Error : ESecureBlackboxError
	{
		public EPKCS7Error(string Message) : base(Message)
		{
		}
	}
}
