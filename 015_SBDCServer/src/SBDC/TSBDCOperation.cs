// The response's operation is read under the newer name in the CMS unit.
global using TSBDCOperationType = SBDC.TSBDCOperation;

namespace SBDC
{
	/// <summary>
	/// Operation asked of the DC server. SIGN is the only one; the transpiler generations name it
	/// doSIGN, opSign and DCOPSign, and the CMS unit reads a signing response as Asn1 (PKCS#1) or
	/// Cms (PKCS#7) after the state's subtype.
	/// </summary>
	public enum TSBDCOperation
	{
		doSIGN = 0,
		opSign = doSIGN,
		DCOPSign = doSIGN,
		Asn1 = doSIGN,
		Cms = doSIGN
	}
}
