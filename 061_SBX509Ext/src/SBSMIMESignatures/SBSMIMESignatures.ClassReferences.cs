// The class-reference objects of the descriptor classes: each descriptor's static constructor
// stores its single instance here; the descendants' descriptors take it as their class parent.

namespace SBSMIMESignatures
{
	public partial class TElSMIMEMessageVerifier
	{
		public partial class MetaTElSMIMEMessageVerifier
		{
			public static MetaTElSMIMEMessageVerifier Instance;
		}
	}
	public partial class TElSMIMEMessageSigner
	{
		public partial class MetaTElSMIMEMessageSigner
		{
			public static MetaTElSMIMEMessageSigner Instance;
		}
	}
}
