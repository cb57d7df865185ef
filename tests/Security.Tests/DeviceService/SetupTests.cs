using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Evritra.Vantage.ServiceSetup.Service;
using Evritra.Vantage.SetupUtility.Model;
using Evritra.VantageService.InstallerHelper.Utilities;
using Evritra.VantageService.Utilities;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// The service setup, its folder utilities and the
	/// package-subscription models.
	/// </summary>
	[Collection("DeviceService")]
	public class SetupTests
	{
		/// <summary>
		/// The seam Setup offers: the installed package is a folder of this test, and the
		/// processes it would start (expand, the installer helper) are recorded, not run.
		/// </summary>
		private class FakeSetupUtil : ISetupUtil
		{
			public string PackageFolder;
			public List<string> Started = new List<string>();

			public string FindPackageInstallPath(string pfn) => pfn.Contains("Companion") ? PackageFolder : null;
			public bool StartProcess(Process process)
			{
				Started.Add(Path.GetFileName(process.StartInfo.FileName.Replace('\\', '/')) + " " + process.StartInfo.Arguments);
				return true;
			}
			public bool CreateSecurityFolder(string path) => Directory.CreateDirectory(path).Exists;
			public Version GetEmbededSvcVersion(string pfn) => pfn.Contains("Companion") ? new Version(1, 2, 3, 4) : new Version(0, 0, 0, 0);
		}

		[Fact]
		public void InstallExtractsTheSignedCabsAndRunsTheInstallerHelper()
		{
			DeviceEnv.Ensure();
			var package = Path.Combine(DeviceEnv.Root, "package");
			var content = Path.Combine(DeviceEnv.Root, "package-content");
			Directory.CreateDirectory(Path.Combine(package, "VantageService"));
			Directory.CreateDirectory(Path.Combine(package, "ImController"));
			Directory.CreateDirectory(content);
			File.WriteAllText(Path.Combine(content, "payload.txt"), "payload");
			DeviceEnv.MakeCab(Path.Combine(package, "VantageService", "VantageService.1.2.3.4.cab"), content);
			DeviceEnv.MakeCab(Path.Combine(package, "VantageService", "Addins.1.cab"), content);
			DeviceEnv.MakeCab(Path.Combine(package, "ImController", "imc.1.cab"), content, signed: false);

			var util = new FakeSetupUtil { PackageFolder = package };
			var root = Path.Combine(DeviceEnv.Root, "install");
			var tmp = Path.Combine(DeviceEnv.Root, "setup-tmp");
			var progress = new List<int>();
			var setup = new Setup(root, util, tmp) { ReportProgress = (p, step) => progress.Add(p) };

			// The controller cab's step asks OsInfo for ARM64, which needs Windows' Wldp.dll, so it
			// fails here: the install stops there with false.
			Assert.False(setup.Install());
			Assert.Equal(new[] { 10, 20 }, progress);
			Assert.Empty(util.Started);

			// The later steps as Install runs them: the service and add-in cabs are expanded.
			Assert.True(setup.ExtractServiceCab(Path.Combine(package, "VantageService")));
			Assert.True(setup.ExtractAddinCab(Path.Combine(package, "VantageService")));
			Assert.True(setup.RunInstallerHelper());
			Assert.Equal("1.2.3.4", setup.GetSvcCabVersion());
			Assert.Equal(3, util.Started.Count);
			Assert.StartsWith("expand.exe -F:* ", util.Started[0]);
			Assert.Contains("service.cab", util.Started[0]);
			Assert.Contains("addins.cab", util.Started[1]);
			Assert.Equal("Evritra.VantageService.InstallerHelper.exe", util.Started[2].Split(' ')[0]);
			Assert.Contains("InstFolder:\"" + root + "\\Evritra\\VantageService\\1.2.3.4\"", util.Started[2]);
			// The real seam tells a failed process by its exit code.
			Assert.False(new SetupUtil().StartProcess(new Process { StartInfo = new ProcessStartInfo("/bin/false") { UseShellExecute = false } }));
			Assert.True(new SetupUtil().StartProcess(new Process { StartInfo = new ProcessStartInfo("/bin/true") { UseShellExecute = false } }));
		}

		[Fact]
		public void InstallWithoutThePackageStops()
		{
			var setup = new Setup(Path.Combine(Path.GetTempPath(), "unused"), new FakeSetupUtil(), Path.Combine(Path.GetTempPath(), "unused-tmp"));
			Assert.Throws<FileNotFoundException>(() => setup.Install());
		}

		[Fact]
		public void ServiceStateComesFromItsRegistryEntry()
		{
			var key = @"SYSTEM\CurrentControlSet\Services\CyroRel";
			try
			{
				using (var service = Registry.LocalMachine.CreateSubKey(key))
				{
					service.SetValue("ImagePath", "\"/opt/vantage/3.1/CyroRel.exe\"");
				}
				var setup = new Setup();
				Assert.Equal("/opt/vantage/3.1/CyroRel.exe", setup.GetServiceImageFullPath("CyroRel"));
				Assert.Equal("/opt/vantage/3.1", setup.GetServiceImagePath("CyroRel"));
				Assert.Equal("0.0.0.0", setup.GetVanSvcVersion());
				Assert.Null(setup.GetServiceImagePath("NoSuchService"));
				// No service manager here.
				Assert.False(setup.IsVantageServiceExisted());
				Assert.False(setup.StartVantageServiceIfStopped());
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(key, false);
			}
		}

		[Fact]
		public void RebootDeletesOfTheServiceAreCancelledWithTheirTargets()
		{
			DeviceEnv.Ensure();
			var key = @"SYSTEM\CurrentControlSet\Control\Session Manager";
			using (var manager = Registry.LocalMachine.CreateSubKey(key))
			{
				var old = manager.GetValue("PendingFileRenameOperations");
				// Source and target in pairs; an empty target deletes the source at reboot.
				manager.SetValue("PendingFileRenameOperations", new[] { @"\??\C:\Program Files\Evritra\Vantage\old.dll", "", @"\??\C:\Temp\a.tmp", "" }, RegistryValueKind.MultiString);
				try
				{
					typeof(Setup).GetMethod("CancelRebootDeleteForVantageService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(new Setup(), null);
					Assert.Equal(new[] { @"\??\C:\Temp\a.tmp", "" }, (string[])Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + key, "PendingFileRenameOperations", null));
				}
				finally
				{
					if (old == null) manager.DeleteValue("PendingFileRenameOperations", false);
					else manager.SetValue("PendingFileRenameOperations", old, RegistryValueKind.MultiString);
				}
			}
		}

		[Fact]
		public void OsFactsNeedTheWindowsLockdownApi()
		{
			var error = Assert.Throws<TypeInitializationException>(() => OsInfo.OsVersion);
			Assert.IsType<DllNotFoundException>(error.InnerException);
			Assert.Equal(new Version(0, 0, 0, 0), new SetupUtil().GetEmbededSvcVersion("Any.Package"));
		}

		[Fact]
		public void FoldersAreCopiedMeasuredAndDeletedSparingTheExcluded()
		{
			var from = Path.Combine(Path.GetTempPath(), "device-service-dir-" + Guid.NewGuid());
			var to = from + "-copy";
			try
			{
				Directory.CreateDirectory(Path.Combine(from, "sub", "keep"));
				File.WriteAllText(Path.Combine(from, "a.txt"), "12345");
				File.WriteAllText(Path.Combine(from, "sub", "b.txt"), "123");
				File.WriteAllText(Path.Combine(from, "sub", "keep", "c.txt"), "1");

				Assert.True(DirectoryUtil.CopyFolder(from, to));
				Assert.Equal(9, DirectoryUtil.GetDirectorySize(new DirectoryInfo(to)));
				Assert.Equal(5, DirectoryUtil.GetDirectorySize(new DirectoryInfo(to), false));
				Assert.False(DirectoryUtil.CopyFolder(from + "-missing", to));

				var keep = Path.Combine(to, "sub", "keep");
				DirectoryUtil.TryDeleteDirectory(to, keep);
				Assert.True(File.Exists(Path.Combine(keep, "c.txt")));
				Assert.False(File.Exists(Path.Combine(to, "a.txt")));
				Assert.False(File.Exists(Path.Combine(to, "sub", "b.txt")));

				Assert.True(DirectoryUtil.DeleteFolder(to));
				Assert.False(Directory.Exists(to));
				Assert.True(DirectoryUtil.DeleteFolder(to));
			}
			finally
			{
				DirectoryUtil.DeleteFolder(from);
			}
		}

		[Fact]
		public void KillAllVantageProcessesEndsProgramsRunFromTheServiceFolders()
		{
			DeviceEnv.Ensure();
			var folder = Path.Combine(VantageConfigUtil.ServiceConfigRoot, "bin");
			Directory.CreateDirectory(folder);
			var program = Path.Combine(folder, "vantage-sleep");
			File.Copy("/bin/sleep", program, true);
			var outside = Process.Start("/bin/sleep", "30");
			using (var inside = Process.Start(program, "30"))
			{
				Setup.KillAllVantageProcesses();
				Assert.True(inside.WaitForExit(5000));
				Assert.False(outside.HasExited);
			}
			outside.Kill();
			outside.WaitForExit();
		}

		[Fact]
		public void PackageSubscriptionReadsPackagesAndKeepsTheirFilters()
		{
			var xml = "<ImControllerSubscription><PackageList>" +
				"<Package><PackageInformation name=\"PkgA\" /><ApplicabilityFilter><Filter kind=\"os\"><Version>10</Version></Filter></ApplicabilityFilter></Package>" +
				"<Package><PackageInformation name=\"PkgB\" /></Package>" +
				"</PackageList></ImControllerSubscription>";
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PackageSubscription));
			var subscription = (PackageSubscription)serializer.Deserialize(new StringReader(xml));

			Assert.Equal(new[] { "PkgA", "PkgB" }, subscription.PackageList.Select(p => p.PackageInformation.Name));
			var filter = Assert.Single(subscription.PackageList[0].ApplicabilityFilter);
			Assert.Equal("os", filter.Attributes.Single().Value);
			Assert.Equal("10", filter.Elements.Single().InnerText);

			Assert.True(new PluginEntity { Name = "Plugin", Version = new Version(1, 0) }.Equals(new PluginEntity { Name = "PLUGIN", Version = new Version(2, 0) }));
			Assert.False(new PluginEntity { Name = "Plugin" }.Equals(null));
			Assert.Single(new HashSet<PluginEntity> { new PluginEntity { Name = "Plugin" }, new PluginEntity { Name = "PLUGIN" } });
		}
	}
}
