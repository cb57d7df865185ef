using Microsoft.Win32;
using evnedor.WPF.BatterySaver;
using Xunit;

namespace Security.Tests.DataCollection
{
	/// <summary>
	/// The prompt's choices in HKCU (here Mono's registry).
	/// </summary>
	public class BatterySaverTests
	{
		const string UserKey = @"SOFTWARE\CALTETIX\NPSpeed\PowerSavingMode";

		[Fact]
		public void ChoicesAreSeededOnceAndThenSaved()
		{
			Registry.CurrentUser.DeleteSubKeyTree(UserKey, false);
			try
			{
				Assert.True(Entry.InitRegistry());
				using (var key = Registry.CurrentUser.OpenSubKey(UserKey))
				{
					Assert.Equal(0, key.GetValue("firstOpen"));
					Assert.Equal("2023/01/01 00:00:00", key.GetValue("openTime"));
				}

				Entry.product.openAgain = 1;
				Entry.SaveOpenAgain();
				Entry.SaveFirstOpen();
				Assert.True(Entry.InitRegistry());
				using (var key = Registry.CurrentUser.OpenSubKey(UserKey))
				{
					Assert.Equal(1, key.GetValue("firstOpen"));
					Assert.Equal(1, key.GetValue("openAgain"));
				}

				Entry.SetBatteryLifeRemainingText("135", "59");
				Assert.Equal("2時間15分", Entry.nowTime);
				Assert.Equal("0時間59分", Entry.afterTime);
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(UserKey, false);
			}
		}

		[Fact]
		public void ProductRulesDecideWhichPromptApplies()
		{
			var product = new Product { firstOpen = 1, openAgain = 1, expireDays = 7, openTime = System.DateTime.Now.AddDays(-8).ToString() };
			Assert.False(product.IsFirstOpen());
			Assert.True(product.IsOpenAgain());
			Assert.True(product.IsOverDays());
			product.openTime = System.DateTime.Now.AddDays(-6).ToString();
			Assert.False(product.IsOverDays());
		}
	}
}
