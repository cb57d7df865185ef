using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Evritra.Vantage.RpcCommon;
using Evritra.VantageService.ContractHandler.EventPump;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// The service program, started as its service manager would start it.
	/// </summary>
	[Collection("DeviceService")]
	public class CyroRelTests
	{
		private const string Endpoint = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
		private const string DataCollectionKey = @"Software\CALTETIX\DataCollection";

		/// <summary>
		/// Does the service manager's part: start, session change, stop.
		/// </summary>
		private class Host : CyroRel.CyroRel
		{
			public void Begin() => OnStart(new string[0]);
			public void End() => OnStop();
			public void Session(SessionChangeReason reason, int id) => OnSessionChange(MakeDescription(reason, id));
			public void DelayLoop() => DelayPowerMgrTaskLoop();
		}

		private static SessionChangeDescription MakeDescription(SessionChangeReason reason, int id)
		{
			var ctor = typeof(SessionChangeDescription).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)
				.First(c => c.GetParameters().Length == 2);
			return (SessionChangeDescription)ctor.Invoke(new object[] { reason, id });
		}

		private static object Field(object target, string name) =>
			typeof(CyroRel.CyroRel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

		private static void Call(object target, string name) =>
			typeof(CyroRel.CyroRel).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { null, null });

		private static string Ask(string request, int timeout = 500)
		{
			try
			{
				return RpcPipe.Call(Endpoint, request, timeout);
			}
			catch (Exception)
			{
				return null;
			}
		}

		[Fact]
		public void OnStartHostsTheCoreServiceAndSessionChangesReachIt()
		{
			DeviceEnv.Ensure();
			var host = new Host();
			host.Begin();
			try
			{
				const string request = "{\"Contract\":\"VantageService.CertHash\",\"Command\":\"Get-Config\"}";
				Assert.True(DeviceEnv.WaitFor(() => Ask(request) != null, 30000));
				Assert.Contains("A1B2", Ask(request));
				Assert.Contains("\"ErrorCode\":404", Ask("{\"Contract\":\"Nobody\",\"Command\":\"x\"}"));

				SessionChangeEventArgs seen = null;
				InServiceEventAgent.Instance.SessionChangeEvent += (s, e) => seen = e;
				var fetched = DeviceEnv.Cloud.Hits.Where(h => h.Key.EndsWith(DeviceEnv.ConfigPath)).Sum(h => h.Value);
				host.Session(SessionChangeReason.SessionUnlock, 7);

				Assert.Equal(SessionChangeTrigger.Unlock, seen.Trigger);
				Assert.Equal(7, seen.SessionId);
				// An unlock makes the config service fetch again.
				Assert.True(DeviceEnv.WaitFor(() => DeviceEnv.Cloud.Hits.Where(h => h.Key.EndsWith(DeviceEnv.ConfigPath)).Sum(h => h.Value) > fetched));
			}
			finally
			{
				host.End();
			}
			Assert.Null(Ask("{\"Contract\":\"VantageService.CertHash\",\"Command\":\"Get-Config\"}"));
		}

		[Fact]
		public void DelayLoopRunsOnlyOnSupportedMachinesAndStopsOnceFlagged()
		{
			DeviceEnv.Ensure();
			try
			{
				using (var info = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CALTETIX\MachineInfo"))
				{
					info.SetValue("Brand", "Other");
					info.SetValue("ProductName", "PX1");
				}
				using (var battery = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CALTETIX\EVNEDOR Settings\SupportFunctions\Battery"))
				{
					battery.SetValue("ProductName", "PX0,PX1");
				}
				var other = new Host();
				other.DelayLoop();
				Assert.Null(Field(other, "_aTimer"));

				using (var info = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CALTETIX\MachineInfo"))
				{
					info.SetValue("Brand", "Think");
				}
				var supported = new Host();
				supported.DelayLoop();
				var timer = (System.Timers.Timer)Field(supported, "_aTimer");
				Assert.True(timer.Enabled);

				// No scheduled task here: the tick retries and leaves the timer on.
				Call(supported, "OnTimedEvent");
				Assert.True(timer.Enabled);

				var flag = (string)Field(supported, "_delayFlag");
				Directory.CreateDirectory(Path.GetDirectoryName(flag.Replace('\\', '/')));
				File.WriteAllText(flag, "");
				Call(supported, "OnTimedEvent");
				Assert.False(timer.Enabled);
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CALTETIX", false);
			}
		}

		[Fact]
		public void WizardSettingsWithConsentEnableDataCollectionOnce()
		{
			DeviceEnv.Ensure();
			var settings = CyroRelSettingsFile();
			try
			{
				// Without the wizard's package nothing is polled. (Mono's registry lowers key names, so
				// the package check never matches here; the timer is started as it would be.)
				var host = new Host();
				host.SetDataCollection();
				var timer = (System.Timers.Timer)Field(host, "lavie_wiz_timer");
				Assert.False(timer.Enabled);
				timer.Start();
				File.WriteAllText(settings, "{\"UseScreenTime\":true,\"EULA\":true}");
				Call(host, "Lavie_wiz_timer_Elapsed");

				Assert.False(timer.Enabled);
				Assert.Equal(1, CyroRel.CyroRel.GetMachineRegItemVal<int>(DataCollectionKey, "enable"));
				Assert.Equal(1, CyroRel.CyroRel.GetMachineRegItemVal<int>(DataCollectionKey, "battery_not_first_open"));
				Assert.Equal(1, CyroRel.CyroRel.GetMachineRegItemVal<int>(DataCollectionKey, "lavie_wiz_apply"));

				// Once applied, later starts poll no more.
				var later = new Host();
				later.SetDataCollection();
				Assert.False(((System.Timers.Timer)Field(later, "lavie_wiz_timer")).Enabled);
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CALTETIX", false);
				File.Delete(settings);
			}
		}

		[Fact]
		public void WithoutConsentOnlyTheAppliedMarkIsWritten()
		{
			DeviceEnv.Ensure();
			var settings = CyroRelSettingsFile();
			try
			{
				File.WriteAllText(settings, "{\"UseScreenTime\":true,\"EULA\":false}");
				Call(new Host(), "Lavie_wiz_timer_Elapsed");
				Assert.Equal(0, CyroRel.CyroRel.GetMachineRegItemVal<int>(DataCollectionKey, "enable"));
				Assert.Equal(1, CyroRel.CyroRel.GetMachineRegItemVal<int>(DataCollectionKey, "lavie_wiz_apply"));
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CALTETIX", false);
				File.Delete(settings);
			}
		}

		/// <summary>
		/// The wizard's settings file in the roaming profile, with its folder made.
		/// </summary>
		private static string CyroRelSettingsFile()
		{
			var roaming = Evritra.Vantage.SetupUtility.Utilities.UserProfileHelper.GetRoamingPath();
			Directory.CreateDirectory(Path.Combine(roaming, "CALTETIX", "LAVIE Wiz"));
			return roaming + @"\CALTETIX\LAVIE Wiz\mlcore.user.settings.json";
		}

		[Fact]
		public void InstallerRegistersTheServiceUnderItsOwnNameAsLocalSystem()
		{
			var installer = new CyroRel.ProjectInstaller();
			var process = installer.Installers.OfType<ServiceProcessInstaller>().Single();
			Assert.Equal(ServiceAccount.LocalSystem, process.Account);
			Assert.Equal(new CyroRel.CyroRel().ServiceName, installer.serviceInstaller.ServiceName);
			Assert.Equal(ServiceStartMode.Automatic, installer.serviceInstaller.StartType);
		}
	}
}
