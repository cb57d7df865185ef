// Stand-ins for the host's file utilities: secured folders (Evritra.VantageService.Utilities.
// FileSystemUtil; on Windows the folder gets an ACL for SYSTEM and administrators, here it is
// created plainly), streamed file copy, and cabinet extraction (Evritra.VantageService.Utilities.
// CabUtil; done by gcab, Debian package gcab).
using System;
using System.Diagnostics;
using System.IO;

namespace Evritra.VantageService.Utilities.FileSystemUtil
{
	public static class SystemSecureFolder
	{
		public static bool CreateFolder(string path)
		{
			try
			{
				Directory.CreateDirectory(path);
				return true;
			}
			catch (Exception e)
			{
				LogUtil.Logger.Warn("CreateFolder " + path + " failed: " + e.Message);
				return false;
			}
		}
	}

	public static class FileExtensions
	{
		/// <summary>
		/// Copies source to destination through streams, replacing the destination.
		/// </summary>
		public static void StreamingCopy(this string source, string destination)
		{
			using (var input = File.OpenRead(source))
			using (var output = File.Create(destination))
			{
				input.CopyTo(output);
			}
		}
	}
}

namespace Evritra.VantageService.Utilities.CabUtil
{
	public class Cab : IDisposable
	{
		private readonly string _path;

		public Cab(string path)
		{
			_path = path;
		}

		/// <summary>
		/// Extracts every file into the destination folder; false when the tool fails.
		/// </summary>
		public bool UnPack(string destination)
		{
			// Paths written Windows-style are handed to the tool with this system's separator.
			var info = new ProcessStartInfo("gcab", $"-x -C \"{NativePath(destination)}\" \"{NativePath(_path)}\"")
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardError = true
			};
			using (var process = Process.Start(info))
			{
				var error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					LogUtil.Logger.Warn("UnPack " + _path + " failed: " + error);
				}
				return process.ExitCode == 0;
			}
		}

		internal static string NativePath(string path)
		{
			return System.IO.Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', '/');
		}

		public void Dispose()
		{
		}
	}
}
