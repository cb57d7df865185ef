namespace SBSocket
{
	public enum TSBSocketState
	{
		ssNotASocket,
		ssInitializing,
		ssConnecting,
		ssBound,
		ssConnected,
		ssListening
	}
}
