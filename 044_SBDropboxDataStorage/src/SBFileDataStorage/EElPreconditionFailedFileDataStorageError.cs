namespace SBFileDataStorage
{
	/// <summary>The object's ETag differs from the one the caller expected; ETag is the object's current one.</summary>
	public class EElPreconditionFailedFileDataStorageError : EElFileDataStorageError
	{
		protected byte[] FETag;

		public EElPreconditionFailedFileDataStorageError(string AMessage, byte[] ETag) : base(AMessage)
		{
			FETag = ETag;
		}

		public byte[] ETag { get { return FETag; } }
	}
}
