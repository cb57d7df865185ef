using SBCryptoProv;
#if WINDOWS
using Microsoft.Win32.SafeHandles;
#endif
using SBPKCS11Base;
using SBUtils;
using SBX509;
using SBHashFunction;
using SBRSA;

namespace SBPKCS11Base
{
	// -------------------------------------------------------------------------

	public class EPKCS11Error : ESecureBlackboxError
	{
		public
		 EPKCS11Error(string Message) : base(Message)
		{
		}

		// -------------------------------------------------------------------------

		public
		 EPKCS11Error(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}
	}
}
