/*
 * Declares the Win32 provider's exception type, which passes its message, code and extra argument
 * unchanged to the base provider error.
 */
using System.Runtime.InteropServices;

namespace SBCryptoProvWin32 
{
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
internal class EElWin32CryptoProviderError : SBCryptoProv.EElCryptoProviderError
{
	public EElWin32CryptoProviderError(string Message)
		: base(Message)
	{
	}

	/// <summary>
	/// Fake defaults to 0 and is forwarded together with Code.
	/// </summary>
	public EElWin32CryptoProviderError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
		: base(Message, Code, Fake)
	{
	}
}
}
