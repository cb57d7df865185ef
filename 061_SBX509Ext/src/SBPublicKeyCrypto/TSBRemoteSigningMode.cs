namespace SBPublicKeyCrypto
{
	/// <summary>
	/// What a remote signer is handed: the whole to-be-signed value, or its hash only.
	/// </summary>
	public enum TSBRemoteSigningMode
	{
		smDefault,
		smHash
	}
}
