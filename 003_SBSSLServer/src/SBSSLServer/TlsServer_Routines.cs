namespace SBSSLServer
{
			// * Event types
	public delegate void TSBCloseConnectionEvent(object Sender, int CloseDescription);
}
