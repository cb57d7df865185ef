// The single class-reference object of each class of this unit, set by its class constructor.
namespace SBSSHKeyStorage
{
	partial class TElSSHKey
	{
		public partial class MetaTElSSHKey
		{
			internal static MetaTElSSHKey Instance;
		}
	}

	partial class TElSSHCustomKeyStorage
	{
		public partial class MetaTElSSHCustomKeyStorage
		{
			internal static MetaTElSSHCustomKeyStorage Instance;
		}
	}

	partial class TElSSHMemoryKeyStorage
	{
		public partial class MetaTElSSHMemoryKeyStorage
		{
			internal static MetaTElSSHMemoryKeyStorage Instance;
		}
	}

}
