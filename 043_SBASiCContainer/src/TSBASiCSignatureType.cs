#pragma warning disable 1591
namespace SBASiCContainer
{
	/// <summary>The kind of signature an ASiC container entry holds.</summary>
	public enum TSBASiCSignatureType
	{
		astUnknown,
		astCAdES,
		astXAdES,
		astTimestamp
	}
}
