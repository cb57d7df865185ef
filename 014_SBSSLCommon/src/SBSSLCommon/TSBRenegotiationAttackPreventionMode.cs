namespace SBSSLCommon
{
	/// <summary>
	/// How the renegotiation_info extension (RFC 5746) is enforced: rapmCompatible never checks
	/// it, rapmStrict requires it, rapmAuto checks it when the peer sends it.
	/// </summary>
	public enum TSBRenegotiationAttackPreventionMode
	{
		rapmCompatible,
		rapmStrict,
		rapmAuto
	}
}
