namespace SBTypes
{
	/// <summary>
	/// How transferred file names are cased.
	/// </summary>
	public enum TSBCaseConversion
	{
		ccNone,
		ccLowerCase,
		ccUpperCase
	}
}
