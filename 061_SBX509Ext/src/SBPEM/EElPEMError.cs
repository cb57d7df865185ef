using System;
using SBUtils;

namespace SBPEM
{
	/// <summary>
	/// Raised for PEM data that can't be read; Code is one of the PEM_DECODE_RESULT_ values.
	/// </summary>
	public class EElPEMError : ESecureBlackboxError
	{
		public EElPEMError(string Message, int Code) : base(Message, Code, 0)
		{
		}
	}
}
