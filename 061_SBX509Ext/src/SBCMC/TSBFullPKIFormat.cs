namespace SBCMC
{
	/// <summary>
	/// How a CMC full PKI message is stored: DER, or PEM text.
	/// </summary>
	public enum TSBFullPKIFormat
	{
		fpfBinary,
		fpfPEMMessage
	}
}
