/*
 * Key-related crypto provider error whose three constructors forward their arguments unchanged to
 * the matching EElCryptoProviderError constructor, adding no state.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SBCryptoProv
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class EElCryptoKeyError : EElCryptoProviderError
	{
		public EElCryptoKeyError(string Message)
			: base(Message)
		{
		}

		public EElCryptoKeyError(int ErrorCode, string Message) : base(ErrorCode, Message) {}

		public EElCryptoKeyError(string Message, int Code, [Optional][DefaultParameterValue(0)] int Fake)
			: base(Message, Code, Fake)
		{
		}
	}
}
