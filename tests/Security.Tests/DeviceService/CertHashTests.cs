using System.IO;
using Evritra.VantageService.ContractHandler.Certhash;
using Evritra.VantageService.Utilities;
using Xunit;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// The cert-hash list from memory, the file cache or the cloud stand-in, and its contract.
	/// </summary>
	[Collection("DeviceService")]
	public class CertHashTests
	{
		private static string CacheFile => VantageConfigUtil.ServiceConfigRoot + "\\CertHash.xml";

		[Fact]
		public void GetCertHashDownloadsCachesAndAnswersTheContract()
		{
			DeviceEnv.Ensure();
			Directory.CreateDirectory(VantageConfigUtil.ServiceConfigRoot);
			var config = new CerthashConfig();
			config.ClearMemCache();

			Assert.Equal(new[] { "A1B2", "C3D4" }, config.GetCertHash().Hash);
			Assert.True(File.Exists(CacheFile));

			config.ClearMemCache();
			Assert.Equal(new[] { "A1B2", "C3D4" }, config.FetchFromFileCache().Hash);

			var response = CerthashResponder.HandleContract(CerthashResponder.GetCommand, null);
			Assert.Equal("{\"hashList\":[\"A1B2\",\"C3D4\"]}", response.Payload);
			Assert.Null(CerthashResponder.HandleContract("Other", null));
		}

		[Fact]
		public void TamperedCacheFileIsRejectedAndRemoved()
		{
			DeviceEnv.Ensure();
			Directory.CreateDirectory(VantageConfigUtil.ServiceConfigRoot);
			var config = new CerthashConfig();
			config.ClearMemCache();
			// Downloads, or keeps the cache it already has when the list is unchanged.
			config.FetchFromOnline();
			Assert.True(File.Exists(CacheFile));
			File.WriteAllText(CacheFile, File.ReadAllText(CacheFile).Replace("A1B2", "FFFF"));

			config.ClearMemCache();
			Assert.Null(config.FetchFromFileCache());
			Assert.False(File.Exists(CacheFile));
		}
	}
}
