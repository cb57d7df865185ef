namespace SBCustomFSAdapter
{
	public enum TSBFileType
	{
		ftUnknown = 0,
		ftFile = 1,
		ftRegular = 1,
		ftRegularFile = 1,
		ftDirectory = 2,
		ftSymbolicLink = 3
	}
}
