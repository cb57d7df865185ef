namespace SBDC
{
	/// <summary>
	/// Which certificates the signer returns with the signature. The older names of the same
	/// values: rcNoCertificates, scoNone and sbdorcRequestNone for none, sbdorcFirstOnly for the
	/// signer only.
	/// </summary>
	public enum TSBDCRequestedCertificatesOption
	{
		rcoNONE = 0,
		rcoSignerOnly,
		rcoSignerWithChain,
		rcoAll,
		rcNoCertificates = rcoNONE,
		scoNone = rcoNONE,
		sbdorcRequestNone = rcoNONE,
		sbdorcFirstOnly = rcoSignerOnly
	}
}
