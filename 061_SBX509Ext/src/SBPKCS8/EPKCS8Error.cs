/*
 * EPKCS8Error is the exception type for PKCS#8 errors. Both constructors pass their arguments
 * straight to ESecureBlackboxError.
 */
using SBUtils;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBX509;
using SBRSA;
using SBCryptoProv;

namespace SBPKCS8
{
	// -------------------------------------------------------------------------

	public class EPKCS8Error : ESecureBlackboxError
	{
		public
		 EPKCS8Error(string Message) : base(Message)
		{
		}

		// -------------------------------------------------------------------------

		public
		 EPKCS8Error(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}
	}
}
