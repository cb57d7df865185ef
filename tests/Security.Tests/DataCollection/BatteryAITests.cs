extern alias core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;
using core::DataCollection.Helper;
using core::DataCollection.Rpc.Handler;
using core::PowerPredictLib;
using core::PowerPredictLib.Processes;

namespace Security.Tests.DataCollection
{
	/// <summary>
	/// The per-app runtime shares that the core serves under BatteryAI, from the prediction and the
	/// app list in the settings folder.
	/// </summary>
	[Collection("DeviceService")]
	public class BatteryAITests : IDisposable
	{
		const string PowerSavingMode = @"SOFTWARE\CALTETIX\NPSpeed\PowerSavingMode";
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "batteryai-" + Guid.NewGuid().ToString("N"));
		private readonly string _oldDir = PowerPredictHelper.Instance.batteryAIDir;

		public BatteryAITests()
		{
			Directory.CreateDirectory(Path.Combine(_dir, "Images"));
			PowerPredictHelper.Instance.batteryAIDir = _dir;
		}

		public void Dispose()
		{
			PowerPredictHelper.Instance.batteryAIDir = _oldDir;
			Registry.LocalMachine.DeleteSubKeyTree(PowerSavingMode, false);
			foreach (var file in Directory.GetFiles(Path.GetDirectoryName(_dir), Path.GetFileName(_dir) + "*"))
				File.Delete(file);
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void RunningAppsGetTheirShareOfTheEffectiveLifeTimeWithIcons()
		{
			string self = Process.GetCurrentProcess().ProcessName;
			File.WriteAllText(_dir + "\\appList.json", JsonConvert.SerializeObject(new[]
			{
				new { ProcessName = self, OriginProcessName = self, DisplayName = "Self App", TargetPath = "/opt/self/self.exe", MetroIconPath = "self.png" },
				new { ProcessName = "not-running", OriginProcessName = "not-running", DisplayName = "Idle", TargetPath = "/opt/idle.exe", MetroIconPath = "idle.png" }
			}));
			File.WriteAllText(_dir + "\\predict.json", JsonConvert.SerializeObject(new[]
			{
				new PredictResult { factor = self, energy_percent = 0.25, is_app = true },
				new PredictResult { factor = "not-running", energy_percent = 0.5, is_app = true },
				new PredictResult { factor = "explorer", energy_percent = 0.2, is_app = true },
				new PredictResult { factor = self, energy_percent = 0.001, is_app = true }
			}));
			File.WriteAllBytes(_dir + "\\Images\\self.png", new byte[] { 1, 2, 3 });

			Assert.Empty(BatteryAIHandler.GetVisualProcessDatas());

			using (var key = Registry.LocalMachine.CreateSubKey(PowerSavingMode))
				key.SetValue("EffectiveLifeTime", 300, RegistryValueKind.DWord);
			var response = BatteryAIHandler.HandleCommand("GetVisualProcessDatas", "");
			var result = JsonConvert.DeserializeObject<List<UIResult>>(response.Payload).Single();
			Assert.Equal("Self App", result.appName);
			Assert.Equal(75, result.remainTime);
			Assert.Equal("data:image/jpeg;base64,AQID", result.icon);
			Assert.Equal(1, result.display);
		}

		[Fact]
		public void PredictionGivesTheFlaggedDevicesTheirSharesAndSplitsTheRestByProcessorTime()
		{
			var apps = new List<AllApp>
			{
				new AllApp { app_name = "a", cpu_usage_of_diff = 3, is_app = true },
				new AllApp { app_name = "b", cpu_usage_of_diff = 1, is_app = false },
				new AllApp { app_name = "idle", cpu_usage_of_diff = 0, is_app = true }
			};
			var param = new Dictionary<string, object> { { "@second_display", "on" }, { "@usb_memory_flag", "off" } };

			var results = core::PowerPredictLib.Entry.Predict(apps, param);
			Assert.Equal(new[] { "a", "b", Constant.caltetix_display_name }, results.Select(r => r.factor));
			Assert.Equal(0.85 * 0.75, results[0].energy_percent, 6);
			Assert.Equal(0.15, results[2].energy_percent, 6);
			Assert.Empty(core::PowerPredictLib.Entry.Predict(new List<AllApp>(), new Dictionary<string, object>()));
		}
	}
}
