namespace SBXMLSec
{
	/// <summary>
	/// The data-encryption algorithms, by the values of the xem* constants.
	/// </summary>
	public static class TSBXMLSymEncrMethod
	{
		public const short semTripleDES = 0;
		public const short semAES = 1;
		public const short semCamellia = 2;
		public const short semDES = 3;
		public const short semARC4 = 4;
	}
}
