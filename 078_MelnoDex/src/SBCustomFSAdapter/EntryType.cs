namespace SBCustomFSAdapter
{
	/// <summary>An entry's kind as TSBFileType numbers it, under the names the archive writers use.</summary>
	public enum EntryType
	{
		Entry_Unknown = 0,
		Entry_File = 1,
		Entry_Directory = 2
	}
}
