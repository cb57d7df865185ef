// The single class-reference object of each class of this unit, set by its class constructor.
namespace SBSSHKeyStorage
{
	partial class TElSSHKey
	{
		public partial class MetaTElSSHKey
		{
			internal static MetaTElSSHKey bz;
		}
	}

	partial class TElSSHCustomKeyStorage
	{
		public partial class MetaTElSSHCustomKeyStorage
		{
			internal static MetaTElSSHCustomKeyStorage cb;
		}
	}

	partial class TElSSHMemoryKeyStorage
	{
		public partial class MetaTElSSHMemoryKeyStorage
		{
			internal static MetaTElSSHMemoryKeyStorage ck;
		}
	}

}
