namespace SBSASL
{
	/// <summary>
	/// What a SASL mechanism protects beyond authentication.
	/// </summary>
	public enum TSBSASLSecurityLevel
	{
		saslAuthOnly,
		saslAuthIntegrity,
		saslAuthConfidentiality
	}
}
