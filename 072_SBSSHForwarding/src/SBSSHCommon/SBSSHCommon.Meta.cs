// The single class-reference object of each class of this unit, set by its class constructor.
namespace SBSSHCommon
{
	partial class TElSSHTunnelConnection
	{
		public partial class MetaTElSSHTunnelConnection
		{
			internal static MetaTElSSHTunnelConnection bu;
		}
	}

	partial class TElCustomSSHTunnel
	{
		public partial class MetaTElCustomSSHTunnel
		{
			internal static MetaTElCustomSSHTunnel bv;
		}
	}

	partial class TElSSHTunnelList
	{
		public partial class MetaTElSSHTunnelList
		{
			internal static MetaTElSSHTunnelList bw;
		}
	}

	partial class TElSSHClass
	{
		public partial class MetaTElSSHClass
		{
			internal static MetaTElSSHClass bx;
		}
	}

	partial class EElSSHException
	{
		public partial class MetaEElSSHException
		{
			internal static MetaEElSSHException ca;
		}
	}

	partial class TElShellSSHTunnel
	{
		public partial class MetaTElShellSSHTunnel
		{
			internal static MetaTElShellSSHTunnel cc;
		}
	}

	partial class TElCommandSSHTunnel
	{
		public partial class MetaTElCommandSSHTunnel
		{
			internal static MetaTElCommandSSHTunnel cd;
		}
	}

	partial class TElSubsystemSSHTunnel
	{
		public partial class MetaTElSubsystemSSHTunnel
		{
			internal static MetaTElSubsystemSSHTunnel ce;
		}
	}

	partial class TElRemotePortForwardSSHTunnel
	{
		public partial class MetaTElRemotePortForwardSSHTunnel
		{
			internal static MetaTElRemotePortForwardSSHTunnel cf;
		}
	}

	partial class TElLocalPortForwardSSHTunnel
	{
		public partial class MetaTElLocalPortForwardSSHTunnel
		{
			internal static MetaTElLocalPortForwardSSHTunnel cg;
		}
	}

	partial class TElX11ForwardSSHTunnel
	{
		public partial class MetaTElX11ForwardSSHTunnel
		{
			internal static MetaTElX11ForwardSSHTunnel ch;
		}
	}

	partial class TElAuthenticationAgentSSHTunnel
	{
		public partial class MetaTElAuthenticationAgentSSHTunnel
		{
			internal static MetaTElAuthenticationAgentSSHTunnel ci;
		}
	}

	partial class EElSSHSilentException
	{
		public partial class MetaEElSSHSilentException
		{
			internal static MetaEElSSHSilentException cj;
		}
	}

}
