// The single class-reference object of each class of this unit, set by its class constructor.
namespace SBSimpleSSH
{
	partial class TElSimpleSSHClient
	{
		public partial class MetaTElSimpleSSHClient
		{
			internal static MetaTElSimpleSSHClient Instance;
		}
	}

}
