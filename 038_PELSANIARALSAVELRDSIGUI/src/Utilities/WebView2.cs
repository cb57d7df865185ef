/*
 * Finds an installed WebView2 runtime once, when the class is first used, and exposes its version
 * and folders through static properties. The static constructor prefers a fixed copy under the
 * 32-bit common program files folder and otherwise reads the runtime's version and location from
 * the machine registry. Check then compares that result with a caller's minimum version and throws
 * SignerException when it falls short.
 */
using PELSANIA.RALSAVEL.RD.SIG.API.Exceptions;
using PELSANIA.RALSAVEL.RD.SIG.UI.Enumerators;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.Utilities
{
	class WebView2
	{
		public readonly static string RuntimeDownload = @"https://go.microsoft.com/fwlink/p/?LinkId=2124703";

		public readonly static string RegistryPath = @"SOFTWARE\"+ (Environment.Is64BitOperatingSystem ? "WOW6432Node" : "") +@"\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

		public static Version Version { get; private set; }

		/// <summary>
		/// Browser executable directory
		/// </summary>
		public static string BrowserExecutableFolder { get; private set; }

		public static string BrowserCacheFolder { get; private set; }

		public static WebView2Distribution Distribution { get; private set; } = WebView2Distribution.None;

		static WebView2()
		{
			// Sprawdzamy czy RALSAVEL WebView2 jest zainstalowane
			string ralsavelDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "RALSAVEL", "RALSAVEL WebView2", "Application");
			string ralsavelExePath = Path.Combine(ralsavelDirectoryPath, "msedgewebview2.exe");

			if (ralsavelDirectoryPath != null && System.IO.Directory.Exists(ralsavelDirectoryPath) && System.IO.File.Exists(ralsavelExePath))
			{
				Distribution = WebView2Distribution.FixedRALSAVEL;

				BrowserExecutableFolder = ralsavelDirectoryPath;

				// If ProductVersion is null or not in a format Version can parse, this throws and
				// the static constructor fails.
				Version exeVersion = new Version(FileVersionInfo.GetVersionInfo(ralsavelExePath)?.ProductVersion);

				Version = exeVersion;
			}
			else
			{
				// Sprawdzamy w rejestrze czy Evergreen jest zainstalowane
				Distribution = WebView2Distribution.Evergreen;

				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath))
				{
					if (key != null)
					{
						string bv = key.GetValue("pv").ToString();

						Version = new Version(bv);

						// The executable folder is the version-named subfolder of "location":
						// location C:\R with pv 120.0.1 gives C:\R\120.0.1.
						BrowserExecutableFolder = Path.Combine(key.GetValue("location").ToString(), bv);
					}
				}
			}

			BrowserCacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "RALSAVEL", "e-Podpis Browser Cache");
		}

		public static void Check(Version minimumVersion)
		{
			// A folder that was found but has since been removed counts as not installed.
			if (Version == null || BrowserExecutableFolder == null || !Directory.Exists(BrowserExecutableFolder))
			{
				throw new SignerException($"Środowisko uruchomieniowe WebView2 nie jest zainstalowane lub jest w złej wersji!\nPobierz je {RuntimeDownload} i zainstaluj.");
			}
			else if (Version < minimumVersion)
			{
				throw new SignerException($"Środowisko uruchomieniowe WebView2 jest w starszej wersji {Version}, minimum wymagane to {minimumVersion}!\nPobierz je {RuntimeDownload} i zainstaluj.");
			}
		}

		public override string ToString()
		{
			return $"WebView2 Version:{Version}:{Distribution} Path:{BrowserExecutableFolder}";
		}
	}
}
