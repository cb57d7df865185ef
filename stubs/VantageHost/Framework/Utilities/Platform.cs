// Stand-ins for host utilities that wrap Windows facilities: impersonation of the signed-in user
// (Evritra.VantageService.Utilities.Impersonate), the S-mode query (Evritra.VantageService.
// Utilities.WinRTHelper), registry access (Evritra.VantageService.Utilities.RegistryUtil), the
// processor facts (DeviceInformation.OS), the user's profile folders (Evritra.Vantage.
// SetupUtility.Utilities) and a process launcher for the user session (Evritra.VantageService.
// Utilities.ProcessUtil). Here the process already runs as its user, there is no S mode, and the
// registry is Mono's.
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.Impersonate
{
	public class ImpersonateHelper : IDisposable
	{
		/// <summary>
		/// The process runs as its own user, so there is nothing to switch to.
		/// </summary>
		public bool SuccefullyImpersonated => true;

		public void Dispose()
		{
		}
	}
}

namespace Evritra.VantageService.Utilities.WinRTHelper
{
	public static class WinRtUtil
	{
		public static bool IsSmode()
		{
			return false;
		}
	}
}

namespace Evritra.VantageService.Utilities.RegistryUtil
{
	public class RegistryHelper
	{
		/// <summary>
		/// A value under HKLM, or null when the key or value is missing.
		/// </summary>
		public object GetLocalMachineValue(string path, string name)
		{
			using (var key = Registry.LocalMachine.OpenSubKey(path))
			{
				return key?.GetValue(name);
			}
		}
	}
}

namespace DeviceInformation.OS
{
	using Evritra.VantageService.Utilities.RegistryUtil;

	public class Processor
	{
		private readonly RegistryHelper _registry;

		public Processor(RegistryHelper registry)
		{
			_registry = registry;
		}

		/// <summary>
		/// Read from the system environment settings, as PROCESSOR_ARCHITECTURE.
		/// </summary>
		public ProcessorInformation ProcessorInfo => new ProcessorInformation
		{
			ProcessorType = _registry.GetLocalMachineValue(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", "PROCESSOR_ARCHITECTURE") as string
		};

		public class ProcessorInformation
		{
			public string ProcessorType { get; set; }
		}
	}
}

namespace Evritra.Vantage.SetupUtility.Utilities
{
	public static class UserProfileHelper
	{
		/// <summary>
		/// The roaming application data folder of the user the process runs as.
		/// </summary>
		public static string GetRoamingPath()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		}
	}
}

namespace Evritra.VantageService.Utilities.ProcessUtil
{
	public class ProcessLauncher : IDisposable
	{
		/// <summary>
		/// Starts the program; on Windows in the signed-in user's session, here as this process's
		/// user.
		/// </summary>
		public Process LaunchUserProcess(string fileName, string arguments, string workingDirectory, bool hidden)
		{
			var info = new ProcessStartInfo(fileName, arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = hidden,
				WorkingDirectory = workingDirectory ?? string.Empty
			};
			return Process.Start(info);
		}

		public void Dispose()
		{
		}
	}
}
