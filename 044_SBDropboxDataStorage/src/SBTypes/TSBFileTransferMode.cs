namespace SBTypes
{
	/// <summary>
	/// What a transfer does when the target file exists.
	/// </summary>
	public enum TSBFileTransferMode
	{
		ftmOverwrite,
		ftmSkip,
		ftmAppendToEnd,
		ftmResume,
		ftmOverwriteIfDiffSize,
		ftmSaveWithNewName,
		ftmRenameAndOverwrite,
		ftmCreateNew,
		ftmSkipIfExists,
		ftmSaveUnique,
		ftmReplaceIfNewer,
		ftmAppend = ftmAppendToEnd
	}
}
