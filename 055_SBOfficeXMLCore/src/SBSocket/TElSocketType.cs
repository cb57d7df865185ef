namespace SBSocket
{
	public enum TElSocketType
	{
		istStream,
		istDatagram
	}
}
