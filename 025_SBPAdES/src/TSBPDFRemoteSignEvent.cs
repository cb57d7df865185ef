namespace SBPAdES
{
	/// <summary>
	/// Asks the handler's owner to sign Hash elsewhere (remote signing) and return the value.
	/// </summary>
	public delegate void TSBPDFRemoteSignEvent(object Sender, byte[] Hash, ref byte[] SignedHash);
}
