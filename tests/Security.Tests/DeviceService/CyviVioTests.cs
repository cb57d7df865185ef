using System;
using CyviVio.Utils;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// The power and product utilities.
	/// </summary>
	[Collection("DeviceService")]
	public class CyviVioTests
	{
		[Fact]
		public void IsConsumerReadsTheProductFamily()
		{
			try
			{
				using (var info = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CALTETIX\MachineInfo"))
				{
					info.SetValue("ProductFamily", "Consumer");
					Assert.True(ProductUtils.IsConsumer());
					info.SetValue("ProductFamily", "consumer");
					Assert.False(ProductUtils.IsConsumer());
					info.SetValue("ProductFamily", 1, RegistryValueKind.DWord);
					Assert.Throws<InvalidCastException>(() => ProductUtils.IsConsumer());
				}
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CALTETIX", false);
			}
			Assert.False(ProductUtils.IsConsumer());
		}

		[Fact]
		public void PowerCapabilityAndPlansNeedTheWindowsPowerApi()
		{
			// The power-mode utilities hold a WPF message window, and WPF is not part of Mono.
			var error = Assert.Throws<TypeLoadException>(() => PowerModeUtils.IsModernStandbySupport());
			Assert.Contains("PresentationCore", error.Message);
			Assert.Throws<DllNotFoundException>(() => PowerSchemeUtils.GetPowerBlackoutTimeAC());
		}
	}
}
