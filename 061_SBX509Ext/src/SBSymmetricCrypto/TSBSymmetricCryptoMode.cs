namespace SBSymmetricCrypto
{
	/// <summary>
	/// Cipher mode of a symmetric crypto object; cmDefault leaves the choice to the algorithm.
	/// </summary>
	public enum TSBSymmetricCryptoMode
	{
		cmDefault,
		cmECB,
		cmCBC,
		cmCTR,
		cmCFB8,
		/// <summary>AEAD modes: GCM (NIST SP 800-38D) and the ChaCha20-Poly1305 construction (RFC 7539).</summary>
		cmGCM,
		cmChaCha20Poly1305
	}
}
