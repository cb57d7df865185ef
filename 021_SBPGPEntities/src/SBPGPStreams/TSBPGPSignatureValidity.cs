namespace SBPGPStreams
{
	public enum TSBPGPSignatureValidity
	{
		svValid,
		svCorrupted,
		svUnknownAlgorithm,
		svNoKey
	}
}
