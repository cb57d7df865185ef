// Stand-in for the host's log file writer: one file per name in the log folder under the
// configuration root (VantageConfigUtil.ConfigurationRoot/Logs).
using System;
using System.IO;

namespace Evritra.VantageService.Utilities.LogUtil.Writers
{
	public class FileWriter
	{
		private static readonly object Lock = new object();

		public FileWriter(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public static string LogFolder => Path.Combine(VantageConfigUtil.ConfigurationRoot, "Logs");

		public string FilePath => Path.Combine(LogFolder, Name + ".log");

		public void Write(string level, string message) => Append(Name, level, message, 5120);

		/// <summary>
		/// A file past rollOverKb is moved to .old before the line is written. Errors of the log
		/// itself are dropped, so logging never stops the caller.
		/// </summary>
		internal static void Append(string name, string level, string message, int rollOverKb)
		{
			try
			{
				lock (Lock)
				{
					Directory.CreateDirectory(LogFolder);
					var path = Path.Combine(LogFolder, name + ".log");
					var info = new FileInfo(path);
					if (rollOverKb > 0 && info.Exists && info.Length > rollOverKb * 1024L)
					{
						File.Delete(path + ".old");
						File.Move(path, path + ".old");
					}
					File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
