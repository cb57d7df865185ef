namespace SBSSLCommon
{
	/// <summary>
	/// The engine hands out bytes to be sent to the peer.
	/// </summary>
	public delegate void TSBSendEvent(object Sender, byte[] Buffer);

	/// <summary>
	/// The engine asks for up to MaxSize bytes received from the peer; Written is how many were
	/// put into Buffer (0: none yet).
	/// </summary>
	public delegate void TSBReceiveEvent(object Sender, ref byte[] Buffer, int MaxSize, out int Written);

	/// <summary>
	/// Application data received (decrypted) from the peer.
	/// </summary>
	public delegate void TSBDataEvent(object Sender, byte[] Buffer);
}
