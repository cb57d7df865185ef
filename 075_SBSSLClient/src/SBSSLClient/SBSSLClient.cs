/*
 * Declares the callback signature reporting a closed connection's sender and reason.
 */
namespace SBSSLCommon
{
	public delegate void TSBCloseConnectionEvent(object Sender, TSBCloseReason CloseReason);
}
