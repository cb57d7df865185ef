namespace SBDropboxDataStorage
{
	/// <summary>What an upload does when the file exists: add (renamed), overwrite, or update a given revision.</summary>
	public enum TSBDropboxDataStorageWriteMode
	{
		wmAdd,
		wmOverwrite,
		wmUpdate,
		dswmAdd = wmAdd,
		dswmOverwrite = wmOverwrite,
		dswmUpdate = wmUpdate
	}
}
