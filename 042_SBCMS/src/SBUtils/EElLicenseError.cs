using System;
using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>
	/// Raised when the licence key is missing, can't be verified or doesn't cover a package.
	/// </summary>
	public partial class EElLicenseError : ESecureBlackboxError
	{
		public EElLicenseError(string Message) : base(Message) {}

		public EElLicenseError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}

		public EElLicenseError(int ErrorCode, string Message) : base(ErrorCode, Message) {}
	}
}
