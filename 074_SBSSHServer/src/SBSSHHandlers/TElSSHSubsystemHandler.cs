/*
 * Declares two internal static holders, each with a single public
 * TElCustomSSHSubsystemHandler.MetaClass field named Value.
 */
using SBUtils;

namespace SBSSHHandlers
{
	internal static class TElSSHSubsystemHandlerClass
	{
		public static TElCustomSSHSubsystemHandler.MetaClass Value;
	}

	internal static class ElSSHSubsystemHandlerClass
	{
		public static TElCustomSSHSubsystemHandler.MetaClass Value;
	}
}
