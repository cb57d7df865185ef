using System;

namespace SBPGPExceptions
{
	/// <summary>
	/// Raised when OpenPGP data can't be read, or a key can't be found or unlocked.
	/// </summary>
	public class EElPGPError : SBUtils.ESecureBlackboxError
	{
		public EElPGPError(string AMessage) : base(AMessage) {}

		public EElPGPError(string AMessage, Exception InnerException) : base(AMessage, InnerException) {}
	}
}
