// The single class-reference object of each class of this unit, set by its class constructor.
namespace SBSSHTerm
{
	partial class TElTerminalInfo
	{
		public partial class MetaTElTerminalInfo
		{
			internal static MetaTElTerminalInfo Instance;
		}
	}

	partial class EElTerminalException
	{
		public partial class MetaEElTerminalException
		{
			internal static MetaEElTerminalException Instance;
		}
	}

	partial class TSBChangeNotification
	{
		protected internal partial class MetaTSBChangeNotification
		{
			internal static MetaTSBChangeNotification Instance;
		}
	}

}
