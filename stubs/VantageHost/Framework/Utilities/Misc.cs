// Stand-ins for small host utilities (Evritra.VantageService.Utilities): the subscription record,
// the service version, the scheduled-task query, and the process-path extension.
using System;
using System.Diagnostics;
using System.Reflection;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities
{
	/// <summary>
	/// The components this device is subscribed to: the service itself and its add-ins.
	/// </summary>
	public class VantageSubscription : Serialization<VantageSubscription>
	{
		public UpdateComponent Service { get; set; }
		public AddinManifest[] Addins { get; set; }
	}

	public static class VentageSvcVersionDetector
	{
		/// <summary>
		/// The file version of the running program, or 0.0.0.0 when there is none.
		/// </summary>
		public static string GetVantageSvcVersion()
		{
			var entry = Assembly.GetEntryAssembly();
			var version = entry?.GetName().Version;
			return version?.ToString() ?? "0.0.0.0";
		}
	}

	public static class SchedulerTaskUtil
	{
		/// <summary>
		/// Asks schtasks for the task; true only when it answers with exit code 0. Where schtasks
		/// does not exist the start fails and the task counts as missing.
		/// </summary>
		public static bool TaskExists(string taskName)
		{
			try
			{
				var info = new ProcessStartInfo("schtasks", $"/query /tn \"{taskName}\"")
				{
					UseShellExecute = false,
					CreateNoWindow = true,
					RedirectStandardOutput = true
				};
				using (var process = Process.Start(info))
				{
					process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					return process.ExitCode == 0;
				}
			}
			catch (Exception e)
			{
				LogUtil.Logger.Debug("TaskExists failed: " + e.Message);
				return false;
			}
		}
	}

	public static class ProcessExtensions
	{
		/// <summary>
		/// The full path of the process's main module, or an empty string when it can't be read.
		/// </summary>
		public static string ProcessPath(this Process process)
		{
			try
			{
				return process.MainModule?.FileName ?? string.Empty;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
	}
}
