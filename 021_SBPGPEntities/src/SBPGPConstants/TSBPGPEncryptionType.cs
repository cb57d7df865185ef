namespace SBPGPConstants
{
	/// <summary>
	/// What a message is encrypted for: recipients' public keys, passphrases, or both.
	/// </summary>
	public enum TSBPGPEncryptionType
	{
		etPublicKey,
		etPassphrase,
		etBoth
	}
}
