using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritra.VantageService.ConfigService;
using Evritra.VantageService.ConfigService.Algorithm;
using Evritra.VantageService.ConfigService.Algorithm.Diff;
using Evritra.VantageService.ConfigService.Algorithm.Roll;
using Evritra.VantageService.ConfigService.Entity;
using Evritra.VantageService.Utilities;
using Xunit;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// The remote config, fetched from the cloud stand-in, filtered and rolled.
	/// </summary>
	[Collection("DeviceService")]
	public class ConfigServiceTests
	{
		[Fact]
		public void InstanceFetchesFiltersAndRollsTheSignedConfig()
		{
			DeviceEnv.Ensure();
			var service = VantageConfigService.Instance;

			Assert.Equal(new[] { "FeatureOn" }, service.Features);
			Assert.Equal("dark", service.Settings["theme"]);
			Assert.Equal("2.0", service.FrontComponents["Main"]);
			Assert.Equal("3.0.0.0", service.Subscription.Service.Version);
			var addin = Assert.Single(service.Subscription.Addins);
			Assert.Equal("FooAddin", addin.Name);
			Assert.Equal(DeviceEnv.FooAddin.ManifestHash, addin.ManifestHash);
			Assert.True(File.Exists(Path.Combine(VantageConfigUtil.ConfigurationRoot, "SystemData", "ConfigService", "ConfigCache.json")));
			Assert.Equal(1, DeviceEnv.Cloud.Count(200, DeviceEnv.ConfigPath));
			// The refresh thread asks again with the ETag and is told nothing changed.
			Assert.True(DeviceEnv.WaitFor(() => DeviceEnv.Cloud.Count(304, DeviceEnv.ConfigPath) > 0));
		}

		[Fact]
		public void FilterOfAnEntryDecidesWhetherItApplies()
		{
			Assert.True(new Feature { Filter = " " }.Applicable());
			Assert.True(new Feature { Filter = "{\"<\":[1,2]}" }.Applicable());
			Assert.False(new Feature { Filter = "{\"==\":[1,2]}" }.Applicable());
			Assert.False(new Feature { Filter = "{not json" }.Applicable());
		}

		[Fact]
		public void GeneralDiffSortsKeysAndCorrectsThemByTheCurrentOnes()
		{
			var oldConfig = new Dictionary<string, Setting> { ["a"] = Setting("1"), ["b"] = Setting("1"), ["c"] = Setting("1") };
			var newConfig = new Dictionary<string, Setting> { ["a"] = Setting("1"), ["b"] = Setting("2"), ["d"] = Setting("1") };

			var diff = newConfig.GetGeneralDiff(oldConfig);
			Assert.Equal(new[] { "c" }, diff.Removed);
			Assert.Equal(new[] { "d" }, diff.Inserted);
			Assert.Equal(new[] { "b" }, diff.Modified);

			// The device holds "b" and a stale "x": "a" counts as inserted and "x" as removed.
			var corrected = newConfig.GetGeneralDiff(oldConfig, new[] { "b", "x" });
			Assert.Equal(new[] { "c", "x" }, corrected.Removed);
			Assert.Equal(new[] { "d", "a" }, corrected.Inserted);
			Assert.Equal(new[] { "b" }, corrected.Modified);

			Assert.Equal(new[] { "a", "b", "d" }, newConfig.GetGeneralDiff(null).Inserted);
		}

		[Fact]
		public void ChoiceDiffPutsEachChoiceInOneBucket()
		{
			var oldChoices = new Dictionary<string, VersionChoice> { ["1"] = Choice("1", 20), ["2"] = Choice("2", 50), ["3"] = Choice("3", 30), ["4"] = Choice("4", 10) };
			var newChoices = new Dictionary<string, VersionChoice> { ["1"] = Choice("1", 50), ["2"] = Choice("2", 20), ["3"] = Choice("3", 30), ["5"] = Choice("5", 10) };

			var diff = newChoices.GetChoiceDiff(oldChoices);
			Assert.Equal(new[] { "1" }, diff.Increased);
			Assert.Equal(new[] { "2" }, diff.Decreased);
			Assert.Equal(new[] { "3" }, diff.Untouched);
			Assert.Equal(new[] { "5" }, diff.Inserted);
			Assert.Equal(new[] { "4" }, diff.Removed);
		}

		[Fact]
		public void DiceFillsFreeSlotsInOrderAndDropsTheOverflow()
		{
			var dice = new Dice(4);
			dice.AddChoice("a", 3);
			dice.AddChoice("b", 3);
			Assert.Equal(new[] { "a", "a", "a", "b" }, dice.ChoiceArray);
			Assert.Equal("a:3%;b:1%;", dice.ToString());
			Assert.False(DiceBox.ShouldIUpdate(20, 50));
			Assert.True(DiceBox.ShouldIUpdate(50, 0));
		}

		[Fact]
		public void UpdateRollDropsRemovedAndRerollsChoicesPastTheFullShare()
		{
			var oldVal = new Dictionary<string, AbRollOutComponent> { ["gone"] = Component("gone", Choice("1", 100)), ["kept"] = Component("kept", Choice("1", 100)) };
			var newVal = new Dictionary<string, AbRollOutComponent> { ["kept"] = Component("kept", Choice("0", 100), Choice("1", 0)), ["new"] = Component("new", Choice("9", 100)) };
			var choices = new Dictionary<string, string> { ["gone"] = "1", ["kept"] = "1" };

			newVal.UpdateRoll(oldVal, choices);

			Assert.False(choices.ContainsKey("gone"));
			Assert.Equal("9", choices["new"]);
			// "1" lies past the 100 % that "0" takes, so it is rolled again and lands on "0".
			Assert.Equal("0", choices["kept"]);
		}

		private static Setting Setting(string value) =>
			new Setting { Choices = new List<SettingValue> { new SettingValue { Value = value, Percent = 100 } } };

		private static VersionChoice Choice(string version, int percent) => new VersionChoice { Version = version, Percent = percent };

		private static AbRollOutComponent Component(string name, params VersionChoice[] choices) =>
			new AbRollOutComponent { Name = name, Choices = choices.ToList() };
	}
}
