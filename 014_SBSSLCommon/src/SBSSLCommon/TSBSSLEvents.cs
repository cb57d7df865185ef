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

	/// <summary>
	/// An error in the connection: an alert received (Remote) or sent; a fatal one closes it.
	/// </summary>
	public delegate void TSBErrorEvent(object Sender, int ErrorCode, bool Fatal, bool Remote);

	/// <summary>
	/// The handshake has completed; data may flow.
	/// </summary>
	public delegate void TSBOpenConnectionEvent(object Sender);

	public delegate void TSBExtensionsReceivedEvent(object Sender);

	public delegate void TSBExtensionsPreparedEvent(object Sender);

	/// <summary>
	/// The server asks the client to renegotiate; Allow accepts.
	/// </summary>
	public delegate void TSBRenegotiationRequestEvent(object Sender, ref bool Allow);

	/// <summary>
	/// The client starts a renegotiation; Safe tells whether it uses the renegotiation_info
	/// extension.
	/// </summary>
	public delegate void TSBRenegotiationStartEvent(object Sender, bool Safe, ref bool Allow);

	/// <summary>
	/// A signature over Hash with a key held elsewhere (no private key in the certificate).
	/// </summary>
	public delegate void TSBSSLRemoteSignEvent(object Sender, SBPublicKeyCrypto.TElPublicKeyMaterial KeyMaterial,
		SBPublicKeyCrypto.TElPublicKeyCrypto Crypto, byte[] Hash, ref byte[] SignedHash);
}
