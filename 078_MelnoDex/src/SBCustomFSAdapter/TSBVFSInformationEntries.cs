namespace SBCustomFSAdapter
{
	/// <summary>The InfoFlags bits of SetEntryInformation.</summary>
	public static class TSBVFSInformationEntries
	{
		public const int eiAttributes = 1;
		public const int eiDateModified = 2;
		public const int eiDateCreated = 4;
		public const int eiDateAccessed = 8;
	}
}
