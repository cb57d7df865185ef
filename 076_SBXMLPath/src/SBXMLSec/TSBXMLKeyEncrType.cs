namespace SBXMLSec
{
	/// <summary>
	/// How the session key is carried, by the values of the xet* constants.
	/// </summary>
	public static class TSBXMLKeyEncrType
	{
		public const short ketRSA = 0;
		public const short ketSymmetric = 1;
	}
}
