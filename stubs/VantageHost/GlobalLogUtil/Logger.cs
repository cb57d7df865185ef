// Stand-in for the host logger reached as LogUtil.Logger from outside the service's namespaces;
// it writes through the host stand-in's service logger.
namespace LogUtil
{
	using Level = Evritra.VantageService.Utilities.LogUtil.Logger.Level;
	using Target = Evritra.VantageService.Utilities.LogUtil.Logger;

	public static class Logger
	{
		public static void Trace(string message) => Target.Log(Level.Trace, message);
		public static void Debug(string message) => Target.Log(Level.Debug, message);
		public static void Info(string message) => Target.Log(Level.Info, message);
		public static void Warn(string message) => Target.Log(Level.Warn, message);
		public static void Error(string message) => Target.Log(Level.Error, message);
	}
}
