namespace SBFileDataStorage
{
	/// <summary>A file storage operation failed.</summary>
	public class EElFileDataStorageError : SBDataStorage.EElDataStorageError
	{
		public EElFileDataStorageError(string AMessage) : base(AMessage)
		{
		}

		public EElFileDataStorageError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
	}
}
