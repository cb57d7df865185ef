// The single class-reference object of each class of this unit, set by its class constructor.
namespace SBSSHClient
{
	partial class TElSSHClientTunnelList
	{
		public partial class MetaTElSSHClientTunnelList
		{
			internal static MetaTElSSHClientTunnelList Instance;
		}
	}

	partial class TElSSHClientTunnelConnection
	{
		public partial class MetaTElSSHClientTunnelConnection
		{
			internal static MetaTElSSHClientTunnelConnection Instance;
		}
	}

	partial class TElSSHClient
	{
		public partial class MetaTElSSHClient
		{
			internal static MetaTElSSHClient Instance;
		}
	}

}
