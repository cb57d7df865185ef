namespace SBWinAzureDataStorage
{
	/// <summary>
	/// Public access to a container: none (private), its blobs, or the whole container.
	/// </summary>
	public enum TSBWinAzureContainerAccessLevel
	{
		walPrivate,
		walBlob,
		walContainer
	}
}
