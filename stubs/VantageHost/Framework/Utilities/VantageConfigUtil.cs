// Stand-in for the host's folder settings (Evritra.VantageService.Utilities.VantageConfigUtil).
// The roots lie under %ProgramData% as on Windows; here ProgramData is read from the environment
// (falling back to the common application data folder), so a run can point them at a folder of
// its own.
using System;
using System.IO;

namespace Evritra.VantageService.Utilities
{
	public static class VantageConfigUtil
	{
		private static string ProgramData =>
			Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

		public static string ConfigurationRoot => Path.Combine(ProgramData, "Evritra", "Vantage");

		public static string ServiceConfigRoot => Path.Combine(ConfigurationRoot, "VantageService");

		public static string AddinRootFolder => Path.Combine(ConfigurationRoot, "Addins");
	}
}
