using System;
using SBAppleCertStorage;
using SBCryptoProv;
using SBCryptoProvWin32;
using SBUtils;
using SBWinCertStorage;
using Xunit;

namespace Security.Tests.X509.Tokens
{
	/// <summary>
	/// The OS certificate stores and the CryptoAPI provider are macOS- and Windows-only. Here they
	/// construct, refuse to open with their own errors, and release cleanly.
	/// </summary>
	public class OsStoreTests
	{
		[Fact]
		public void KeychainNeedsTheAppleSecurityFramework()
		{
			var storage = new TElAppleCertStorage();
			Assert.Equal(0, storage.Count);
			// Naming a keychain opens it at once through the Security framework, which is not here.
			Assert.Throws<DllNotFoundException>(() => storage.Keychains.Add("/tmp/none.keychain"));
			Assert.Equal(0, storage.Count);
			storage.Dispose();
		}

		[Fact]
		public void WindowsSystemStoreFailsToOpenHere()
		{
			var storage = new TElWinCertStorage();
			Assert.Equal(0, storage.Count);
			Assert.Throws<EElCertStorageError>(() => storage.SystemStores.Add("MY"));
			Assert.Equal(0, storage.Count);
			storage.Dispose();
		}

		[Fact]
		public void CryptoApiProviderOffersRsaAndDsaKeysOnly()
		{
			var provider = new TElWin32CryptoProvider();
			provider.Init();
			Assert.True(provider.IsAlgorithmSupported(0x7401, 0));
			Assert.True(provider.IsAlgorithmSupported(0x7402, 0));
			Assert.False(provider.IsAlgorithmSupported(0x7005, 0));
			TElCustomCryptoKey key = provider.CreateKey(0x7401, 0, null);
			Assert.IsType<TElWin32CryptoKey>(key);
			Assert.ThrowsAny<EElCryptoProviderError>(() => provider.CreateKey(0x7005, 0, null));
			Assert.ThrowsAny<EElCryptoProviderError>(() => provider.DeleteKey(ref key));
			provider.ReleaseKey(ref key);
			provider.Deinit();
		}
	}
}
