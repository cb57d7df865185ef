namespace SBMessages
{
	/// <summary>
	/// The kind of signature a message signer makes: with a public key (PKCS#7 SignedData) or a
	/// MAC (AuthenticatedData).
	/// </summary>
	public enum TSBMessageSignatureType
	{
		mstPublicKey,
		mstMAC
	}
}
