// Stand-in for the host's service logger (Evritra.VantageService.Utilities.LogUtil.Logger):
// Setup(writer[, level]) once, then Trace/Debug/Info/Warn/Error or Log(level, message).
namespace Evritra.VantageService.Utilities.LogUtil
{
	using Evritra.VantageService.Utilities.LogUtil.Writers;

	public static class Logger
	{
		public enum Level
		{
			Trace,
			Debug,
			Info,
			INFO = Info,
			Warn,
			Error
		}

		private static FileWriter _writer = new FileWriter("VantageService");
		private static Level _level = Level.Info;

		/// <summary>
		/// Entries below the level are dropped.
		/// </summary>
		public static void Setup(FileWriter writer, Level level = Level.Info)
		{
			_writer = writer;
			_level = level;
		}

		public static void Log(Level level, string message)
		{
			if (level >= _level)
			{
				_writer?.Write(level.ToString(), message);
			}
		}

		public static void Trace(string message) => Log(Level.Trace, message);
		public static void Debug(string message) => Log(Level.Debug, message);
		public static void Info(string message) => Log(Level.Info, message);
		public static void Warn(string message) => Log(Level.Warn, message);
		public static void Error(string message) => Log(Level.Error, message);
	}
}

// The service's own modules (namespace Evritra.VantageService.*) reach the same logger as
// LogUtil.Logger; this is that name inside their namespace.
namespace Evritra.VantageService.LogUtil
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
