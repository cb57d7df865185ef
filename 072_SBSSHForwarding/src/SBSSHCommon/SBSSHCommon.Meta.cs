// The single class-reference object of each class of this unit, set by its class constructor.
namespace SBSSHCommon
{
	partial class TElSSHTunnelConnection
	{
		public partial class MetaTElSSHTunnelConnection
		{
			internal static MetaTElSSHTunnelConnection Instance;
		}
	}

	partial class TElCustomSSHTunnel
	{
		public partial class MetaTElCustomSSHTunnel
		{
			internal static MetaTElCustomSSHTunnel Instance;
		}
	}

	partial class TElSSHTunnelList
	{
		public partial class MetaTElSSHTunnelList
		{
			internal static MetaTElSSHTunnelList Instance;
		}
	}

	partial class TElSSHClass
	{
		public partial class MetaTElSSHClass
		{
			internal static MetaTElSSHClass Instance;
		}
	}

	partial class EElSSHException
	{
		public partial class MetaEElSSHException
		{
			internal static MetaEElSSHException Instance;
		}
	}

	partial class TElShellSSHTunnel
	{
		public partial class MetaTElShellSSHTunnel
		{
			internal static MetaTElShellSSHTunnel Instance;
		}
	}

	partial class TElCommandSSHTunnel
	{
		public partial class MetaTElCommandSSHTunnel
		{
			internal static MetaTElCommandSSHTunnel Instance;
		}
	}

	partial class TElSubsystemSSHTunnel
	{
		public partial class MetaTElSubsystemSSHTunnel
		{
			internal static MetaTElSubsystemSSHTunnel Instance;
		}
	}

	partial class TElRemotePortForwardSSHTunnel
	{
		public partial class MetaTElRemotePortForwardSSHTunnel
		{
			internal static MetaTElRemotePortForwardSSHTunnel Instance;
		}
	}

	partial class TElLocalPortForwardSSHTunnel
	{
		public partial class MetaTElLocalPortForwardSSHTunnel
		{
			internal static MetaTElLocalPortForwardSSHTunnel Instance;
		}
	}

	partial class TElX11ForwardSSHTunnel
	{
		public partial class MetaTElX11ForwardSSHTunnel
		{
			internal static MetaTElX11ForwardSSHTunnel Instance;
		}
	}

	partial class TElAuthenticationAgentSSHTunnel
	{
		public partial class MetaTElAuthenticationAgentSSHTunnel
		{
			internal static MetaTElAuthenticationAgentSSHTunnel Instance;
		}
	}

	partial class EElSSHSilentException
	{
		public partial class MetaEElSSHSilentException
		{
			internal static MetaEElSSHSilentException Instance;
		}
	}

}
