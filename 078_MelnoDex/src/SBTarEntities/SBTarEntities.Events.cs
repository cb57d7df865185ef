namespace SBTarEntities
{
	public delegate void TSBTarFileHeaderLoadedEvent(object Sender, TElTarFileHeader Header);
	public delegate void TSBTarArchiveErrorEvent(object Sender, int ErrorCode, string ErrorMessage, ref bool TryContinue);
}
