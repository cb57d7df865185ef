using SBUtils;
using Xunit;

namespace Security.Tests.Core
{
	public class LicenseTests
	{
		[Fact]
		public void PlaceholderAndUnsignedKeysAreRefused()
		{
			SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
			Assert.Throws<EElLicenseError>(() => SBUtils.__Global.CheckLicenseKey());
			Assert.Throws<EElLicenseError>(() => SBUtils.__Global.CheckLicenseKey(11));
			Assert.False(SBUtils.__Global.SwSPackageIncluded(6));
			Assert.False(TElSet.op_In(TSBLicenseType.ltXML, SBUtils.__Global.GetLicense()));

			// a key whose structure reads (version, magic, date, licensee) but carries no valid
			// signature
			SBUtils.__Global.SetLicenseKey("301D020101040401020304040420260101300C0400" + "0C084C6963656E736565");
			Assert.Throws<EElLicenseError>(() => SBUtils.__Global.CheckLicenseKey());
			Assert.Equal(0u, SBUtils.__Global.GetTimeLen());
			Assert.NotEqual(0, SBUtils.__Global.GetVersion());
		}
	}
}
