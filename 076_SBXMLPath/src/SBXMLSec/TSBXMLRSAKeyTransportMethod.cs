namespace SBXMLSec
{
	/// <summary>
	/// RSA key transport, by the values of the xkt* constants.
	/// </summary>
	public static class TSBXMLRSAKeyTransportMethod
	{
		public const short rktmPKCS1 = 0;
		public const short rktmOAEP = 1;
	}
}
