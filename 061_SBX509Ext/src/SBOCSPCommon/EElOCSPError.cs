/*
 * Exception type for OCSP errors, derived from ESecureBlackboxError, whose constructors pass their
 * arguments unchanged to the base class.
 */
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBASN1Tree;
using SBX509;
using SBX509Ext;
using SBRDN;
using SBCryptoProv;

namespace SBOCSPCommon
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class EElOCSPError : SBUtils.ESecureBlackboxError
	{
		public EElOCSPError() : base()
		{
		}

		public EElOCSPError(string Message, System.Exception InnerException) : base(Message, InnerException)
		{
		}

		public EElOCSPError(string Message) : base(Message)
		{
		}

		/// <summary>
		/// Code and Fake go to the base unchanged, and Fake is 0 when the caller omits it.
		/// </summary>
		public EElOCSPError(string Message, int Code, [DefaultParameterValue(0)]int Fake) : base(Message, Code, Fake)
		{
		}
	}
}
