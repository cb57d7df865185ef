namespace SBPoly1305
{
	/// <summary>
	/// How Poly1305 is keyed and fed in the ChaCha20-Poly1305 AEAD: pmIPSec7539 is the
	/// construction of RFC 7539 2.8 (AAD and ciphertext each padded to 16 bytes, then both
	/// lengths), which TLS uses (RFC 7905).
	/// </summary>
	public enum TSBPoly1305Mode
	{
		pmIPSec7539
	}
}
