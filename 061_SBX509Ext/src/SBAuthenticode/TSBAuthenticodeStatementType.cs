namespace SBAuthenticode
{
	/// <summary>
	/// The statement type of an Authenticode signature (the signer's purpose).
	/// </summary>
	public enum TSBAuthenticodeStatementType
	{
		acsUnknown,
		acsIndividual,
		acsCommercial
	}
}
