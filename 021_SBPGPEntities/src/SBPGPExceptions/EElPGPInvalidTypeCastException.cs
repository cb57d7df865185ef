using System;

namespace SBPGPExceptions
{
	/// <summary>
	/// Raised when a PGP entity is assigned from or to an object of another type.
	/// </summary>
	public class EElPGPInvalidTypeCastException : SBUtils.ESecureBlackboxError
	{
		public EElPGPInvalidTypeCastException(string AMessage) : base(AMessage) {}
	}
}
