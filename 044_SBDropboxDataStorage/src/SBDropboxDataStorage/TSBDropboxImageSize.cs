namespace SBDropboxDataStorage
{
	/// <summary>Values of the file-sync service's JSON field of this name.</summary>
	public enum TSBDropboxImageSize
	{
		isW1024H768,
		isW128H128,
		isW32H32,
		isW640H480,
		isW64H64
	}
}
