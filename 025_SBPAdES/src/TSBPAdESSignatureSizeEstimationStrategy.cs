namespace SBPAdES
{
	/// <summary>
	/// How the room reserved for the signature is estimated: a predefined size, a simple estimate
	/// from the certificates, or a smart one that also asks the TSA for a timestamp to measure.
	/// </summary>
	public enum TSBPAdESSignatureSizeEstimationStrategy
	{
		psesPredefined,
		psesSimple,
		psesSmart
	}
}
