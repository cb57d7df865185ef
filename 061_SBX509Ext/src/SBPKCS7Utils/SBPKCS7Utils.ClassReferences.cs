// The class-reference objects of the descriptor classes: each descriptor's static constructor
// stores its single instance here; the descendants' descriptors take it as their class parent.

namespace SBPKCS7Utils
{
	public partial class TElPKCS7Attributes
	{
		public partial class TElPKCS7AttributesClass
		{
			public static TElPKCS7AttributesClass Instance;
		}
	}
}
