namespace SBPKIAsync
{
	/// <summary>
	/// What a computation token computes in the background.
	/// </summary>
	public enum TSBPublicKeyComputationTokenType
	{
		attElgamalEncrypt = 0,
		attElgamalSign = 1,
		attPrimeGeneration = 2,
		attDSASign = 3,
		attRSAGeneration = 4,
		attDSAGeneration = 5,
		attElgamalGeneration = 6
	}
}
