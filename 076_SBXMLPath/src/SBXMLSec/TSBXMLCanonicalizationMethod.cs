namespace SBXMLSec
{
	/// <summary>
	/// Canonicalization methods as the DOM nodes take them (GetOuterXMLCanonical).
	/// </summary>
	public static class TSBXMLCanonicalizationMethod
	{
		public const short cmInclusive = 1;
	}
}
