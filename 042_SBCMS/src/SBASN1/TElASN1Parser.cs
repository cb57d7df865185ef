using SBUtils;

namespace SBASN1
{
	/// <summary>
	/// The event-driven ASN.1 reader. The library only holds it as a field type
	/// (TElOCSPClient.FASN1Parser) and calls none of its members, so it declares none; trees are
	/// read with SBASN1Tree.TElASN1ConstrainedTag.
	/// </summary>
	public class TElASN1Parser : TSBDisposableBase
	{
	}
}
