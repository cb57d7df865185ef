namespace SBTypes
{
	/// <summary>
	/// When command parameters are put in quotes: never, when they hold a space, always.
	/// </summary>
	public enum TSBParamQuoteMode
	{
		pqmSilent,
		pqmOnSpace,
		pqmAlways
	}
}
