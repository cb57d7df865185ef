namespace SBXMLSec
{
	/// <summary>
	/// The key-wrap algorithms, by the values of SBXMLSec's xwm* constants.
	/// </summary>
	public static class TSBXMLKeyWrapMethod
	{
		public const short kwm3DES = 0;
		public const short kwmAES128 = 1;
		public const short kwmAES192 = 2;
		public const short kwmAES256 = 3;
	}
}
