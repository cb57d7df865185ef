namespace SBXMLSec
{
	/// <summary>
	/// What an EncryptedData holds, by the values of the xedt* constants.
	/// </summary>
	public static class TSBXMLEncryptedDataType
	{
		public const short xedtElement = 0;
		public const short xedtContent = 1;
	}
}
