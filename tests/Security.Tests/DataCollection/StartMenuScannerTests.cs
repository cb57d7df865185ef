using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using StartMenuScanner.StartMenuScanner;
using Xunit;

namespace Security.Tests.DataCollection
{
	public class StartMenuScannerTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "startmenu-" + Guid.NewGuid().ToString("N"));

		public StartMenuScannerTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
			// Paths joined with backslashes land beside the folder where they are not separators.
			foreach (var file in Directory.GetFiles(Path.GetDirectoryName(_dir), Path.GetFileName(_dir) + "*"))
				File.Delete(file);
		}

		/// <summary>
		/// A shell link with a local base path in its link info, arguments and an icon location.
		/// </summary>
		internal static void WriteLink(string file, string target, string arguments, string icon, int iconIndex)
		{
			var w = new BinaryWriter(File.Create(file));
			w.Write(0x4C);
			w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
			w.Write(0x2u | 0x20u | 0x40u | 0x80u);
			w.Write(new byte[0x38 - 0x18]);
			w.Write(iconIndex);
			w.Write(new byte[0x4C - 0x3C]);
			var path = Encoding.Default.GetBytes(target + "\0");
			int volumeOffset = 0x1C, baseOffset = volumeOffset + 0x11, suffixOffset = baseOffset + path.Length;
			w.Write(suffixOffset + 1);
			w.Write(0x1C);
			w.Write(1);
			w.Write(volumeOffset);
			w.Write(baseOffset);
			w.Write(0);
			w.Write(suffixOffset);
			w.Write(0x11);
			w.Write(new byte[0x0D]);
			w.Write(path);
			w.Write((byte)0);
			foreach (var text in new[] { arguments, icon })
			{
				w.Write((ushort)text.Length);
				w.Write(Encoding.Unicode.GetBytes(text));
			}
			w.Write(0);
			w.Close();
		}

		[Fact]
		public void ShortcutBecomesAnAppItemAndIsSavedAsJson()
		{
			string exe = Path.Combine(_dir, "Editor.exe");
			File.WriteAllText(exe, "");
			string link = Path.Combine(_dir, "My Editor.lnk");
			WriteLink(link, exe, "--new", exe, 2);

			var item = DesktopAppItem.Create(link);
			Assert.Equal("Editor", item.ProcessName);
			Assert.Equal("My Editor", item.DisplayName);
			Assert.Equal(exe, item.TargetPath);
			Assert.Equal("--new", item.Arguments);
			Assert.Equal(2, item.IconIndex);

			string json = Path.Combine(_dir, "appList.json");
			Assert.True(AppListInfo.Save(new List<AppItem> { item }, json));
			var saved = JArray.Parse(File.ReadAllText(json)).Single();
			Assert.Equal("Editor", (string)saved["ProcessName"]);
			Assert.Null(saved["ShortCutPath"]);
		}

		[Fact]
		public void ShortcutToAMissingOrNonExeTargetIsNoApp()
		{
			string text = Path.Combine(_dir, "notes.txt");
			File.WriteAllText(text, "");
			WriteLink(Path.Combine(_dir, "Notes.lnk"), text, "", "", 0);
			WriteLink(Path.Combine(_dir, "Gone.lnk"), Path.Combine(_dir, "gone.exe"), "", "", 0);
			File.WriteAllText(Path.Combine(_dir, "Broken.lnk"), "not a link");

			Assert.Null(DesktopAppItem.Create(Path.Combine(_dir, "Notes.lnk")));
			Assert.Null(DesktopAppItem.Create(Path.Combine(_dir, "Gone.lnk")));
			Assert.Null(DesktopAppItem.Create(Path.Combine(_dir, "Broken.lnk")));
			Assert.False(AppListInfo.Save(new List<AppItem>(), Path.Combine(_dir, "empty.json")));
			Assert.False(File.Exists(Path.Combine(_dir, "empty.json")));
		}

		[Fact]
		public void ScanAddsTheSpecialEntriesWithTheirIcons()
		{
			// The icons go under the local application data, here a folder of the test.
			string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dir);
			try
			{
				DesktopAppMgr.Instanse.CacheAppList().Wait();
				Assert.True(Directory.Exists(EnvironmentPath.AppIconsDir));
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
			}
			var apps = DesktopAppMgr.Instanse.GetAppsInfo();
			Assert.Equal(new[] { "CALTETIX_TEAMS_RUNNING", "CALTETIX_USB", "CALTETIX_DISPLAY" }, apps.Skip(apps.Count - 3).Select(a => a.ProcessName));
			Assert.True(DesktopAppMgr.DirIconToPng(_dir, _dir) == false);
		}
	}
}
