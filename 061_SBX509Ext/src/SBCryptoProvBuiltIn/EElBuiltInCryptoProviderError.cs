/*
 * Exception type for the built-in crypto provider. Both constructors pass their arguments
 * unchanged to SBCryptoProv.EElCryptoProviderError.
 */
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security.Permissions;

using SBUtils;
using SBX509; using SBConstants;
 
namespace SBCryptoProvBuiltIn
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class EElBuiltInCryptoProviderError : SBCryptoProv.EElCryptoProviderError
	{
		public EElBuiltInCryptoProviderError(string Message) :
			base(Message)
		{
		}
		
		/// <summary>
		/// Code and Fake go straight to the base constructor, and Fake defaults to 0 when it is
		/// left out.
		/// </summary>
		public EElBuiltInCryptoProviderError(string Message, int Code, [DefaultParameterValue(0)] int Fake) :
			base(Message, Code, Fake)
		{
		}
		
	}
}
