namespace SBTypes
{
	/// <summary>
	/// What a multi-file operation does when one file fails: stop, go on, or raise.
	/// </summary>
	public enum TSBOperationErrorHandling
	{
		oehStopOnFailure,
		oehIgnoreErrors,
		oehThrowException
	}
}
