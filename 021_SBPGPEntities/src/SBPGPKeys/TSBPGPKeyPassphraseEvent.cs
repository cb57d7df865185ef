namespace SBPGPKeys
{
	/// <summary>
	/// Asked for the passphrase of a secret key; Cancel gives up on that key.
	/// </summary>
	public delegate void TSBPGPKeyPassphraseEvent(object Sender, TElPGPCustomSecretKey Key, ref string Passphrase, ref bool Cancel);
}
