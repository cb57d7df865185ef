namespace SBZipEntities
{
	public delegate void TSBZipLocalFileHeaderLoadedEvent(object Sender, TElZipLocalFileHeader Header);

	public delegate void TSBZipCentralFileHeaderLoadedEvent(object Sender, TElZipCentralFileHeader Header);

	public delegate void TSBZipDataDescriptorLoadedEvent(object Sender, TElZipLocalFileHeader Header);

	public delegate void TSBZipFileDataEvent(object Sender, TElZipLocalFileHeader Header);

	/// <summary>
	/// Decodes a processed (compressed or encrypted) central directory: takes Size input bytes of
	/// Buffer (0 once the input is over) and hands back at most ProcessedSize decoded bytes; 0 back
	/// after the input is over ends the directory.
	/// </summary>
	public delegate void TSBZipCentralDirectoryProcessEvent(object Sender, byte[] Buffer, int Index, int Size, ref byte[] ProcessedData, int ProcessedIndex, ref int ProcessedSize);

	/// <summary>A damaged record; TryContinue says whether reading goes on past it.</summary>
	public delegate void TSBZipArchiveErrorEvent(object Sender, int ErrorCode, string ErrorMessage, ref bool TryContinue);

	/// <summary>Receives a record's bytes when it is saved through Save.</summary>
	public delegate void TSBZipWriteEvent(object Sender, object UserData, byte[] Buffer, int Index, int Size);
}
