#pragma warning disable 1591
namespace SBASiCContainer
{
	/// <summary>What verification found for an ASiC signature.</summary>
	public enum TSBASiCSignatureValidity
	{
		asvUnknown,
		asvValid,
		asvInvalid,
		asvReferenceCorrupted
	}
}
