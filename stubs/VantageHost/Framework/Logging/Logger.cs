// Stand-in for the host's logging library as the user-session apps call it
// (Logging.Logger.Setup(Configuration) and Logger.Log(LogSeverity, message)).
// Lines go to <log folder>/<LogIdentifier><FileNameEnding>.log; the file is started anew when it
// passes FileSizeRollOverKb.
using System;
using System.IO;

namespace Logging
{
	public static class Logger
	{
		/// <summary>
		/// The callers use several spellings of the same levels; each spelling is kept.
		/// </summary>
		public enum LogSeverity
		{
			Debug,
			Info,
			INFO = Info,
			Information = Info,
			Warning,
			WARN = Warning,
			Error,
			ERROR = Error,
			Error_1 = Error,
			Critical
		}

		public class Configuration
		{
			public string LogIdentifier { get; set; }
			public string FileNameEnding { get; set; }
			public int FileSizeRollOverKb { get; set; }
			public bool IsEnabled { get; set; }
		}

		private static readonly object Lock = new object();
		private static Configuration _configuration = new Configuration { LogIdentifier = "Vantage", FileSizeRollOverKb = 5120, IsEnabled = true };

		public static void Setup(Configuration configuration)
		{
			_configuration = configuration;
		}

		public static void Log(LogSeverity severity, string message)
		{
			var cfg = _configuration;
			if (cfg == null || !cfg.IsEnabled)
			{
				return;
			}
			Evritra.VantageService.Utilities.LogUtil.Writers.FileWriter.Append(cfg.LogIdentifier + cfg.FileNameEnding, severity.ToString(), message, cfg.FileSizeRollOverKb);
		}
	}
}
