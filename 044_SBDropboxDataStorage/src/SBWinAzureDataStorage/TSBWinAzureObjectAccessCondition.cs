namespace SBWinAzureDataStorage
{
	/// <summary>
	/// The precondition a blob read, copy or write is made under (If-Modified-Since and the like).
	/// </summary>
	public enum TSBWinAzureObjectAccessCondition
	{
		msoaNone,
		msoaIfModifiedSince,
		msoaIfUnmodifiedSince,
		msoaIfMatch,
		msoaIfNoneMatch
	}
}
