using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// The add-in found through MEF, as the host finds it, and its commands.
	/// </summary>
	[Collection("DeviceService")]
	public class ZenraRiaTests
	{
		private const string Contract = "SystemManagement.Generic";

		private static Response Send(string command, string payload = "")
		{
			using (var container = new CompositionContainer(new AssemblyCatalog(typeof(ZenraRia.Entry.AddinEntry).Assembly)))
			{
				var addin = container.GetExportedValues<IAddin>().Single();
				Assert.Equal("ZenraRia", addin.Name);
				return addin.HandleRequest(new Request { Contract = Contract, Command = command, Payload = payload }, null);
			}
		}

		[Fact]
		public void ThresholdCheckValueIsWrittenAndReadPerBattery()
		{
			DeviceEnv.Ensure();
			try
			{
				Assert.True((bool)JObject.Parse(Send("ChangeThresholdCheckValCommand", "{\"BatteryNum\":\"2\",\"CheckVal\":\"1\"}").Payload)["Success"]);

				var read = JObject.Parse(Send("GetThresholdCheckValCommand", "{\"BatteryNum\":\"2\"}").Payload);
				Assert.Equal("1", (string)read["CheckVal"]);
				Assert.Equal("", (string)JObject.Parse(Send("GetThresholdCheckValCommand", "{\"BatteryNum\":\"9\"}").Payload)["CheckVal"]);

				var broken = Send("ChangeThresholdCheckValCommand", "not json");
				Assert.NotEqual(0, broken.ErrorCode);
				Assert.False((bool)JObject.Parse(broken.Payload)["Success"]);
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\CALTETIX", false);
			}
		}

		[Fact]
		public void WindowVersionIsElevenFromBuild22000()
		{
			var key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
			try
			{
				// The command leaves its key open, and Mono's registry then keeps that key's values for
				// the process, so one build number is read per run.
				SetBuild(key, "22631");
				Assert.True((bool)JObject.Parse(Send("GetWindowVersion").Payload)["IsWindows11"]);
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows NT", false);
			}
		}

		private static void SetBuild(string key, string build)
		{
			using (var version = Registry.LocalMachine.CreateSubKey(key))
			{
				version.SetValue("CurrentBuildNumber", build);
			}
		}

		[Fact]
		public void PowerPlanCommandsReachThePowerApiAndReportItsAbsence()
		{
			var all = Send("GetAllPowerPlanCommand");
			Assert.False((bool)JObject.Parse(all.Payload)["Success"]);
			Assert.Contains("PowerEnumerate", all.ErrorDesc);

			var badGuid = Send("SetActivePowerPlanCommand", "{\"ActivePowerSchemeGuid\":\"not-a-guid\"}");
			Assert.Equal(new System.FormatException().HResult, badGuid.ErrorCode);
		}

		[Fact]
		public void StartPowerMgrSucceedsWhenTheToolIsMissing()
		{
			Assert.True((bool)JObject.Parse(Send("StartPowerMgrCommand").Payload)["Success"]);
		}

		[Fact]
		public void UnknownCommandIsAnswered404()
		{
			var response = Send("NoSuchCommand");
			Assert.Equal(404, response.ErrorCode);
			Assert.Equal(Contract + "-NoSuchCommand is not supported", response.ErrorDesc);
		}
	}
}
