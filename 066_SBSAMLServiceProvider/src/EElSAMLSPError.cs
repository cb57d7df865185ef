using SBXMLSAMLCore;

namespace SBSAMLServiceProvider
{
	/// <summary>
	/// Raised by the service provider: incomplete metadata, a missing session manager or
	/// artifact storage, a wrong binding.
	/// </summary>
	public class EElSAMLSPError : EElSAMLError
	{
		public EElSAMLSPError(string AMessage) : base(AMessage)
		{
		}
	}
}
