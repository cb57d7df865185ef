using System.IO;
using Evritra.VantageService.Addin;
using Evritra.VantageService.AutoUpdate;
using Evritra.VantageService.AutoUpdate.Updater;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Xunit;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// An add-in package downloaded from the cloud stand-in, its signature
	/// checked, unpacked and validated against its signed metadata.
	/// </summary>
	[Collection("DeviceService")]
	public class AddinUpdateTests
	{
		/// <summary>
		/// Builds an add-in folder (a dll and its signed metadata) and returns the folder.
		/// </summary>
		private static string MakeAddinFiles(string name, bool tamper = false)
		{
			var folder = Path.Combine(DeviceEnv.Root, "build", name);
			Directory.CreateDirectory(folder);
			var dll = Path.Combine(folder, name + ".dll");
			File.WriteAllText(dll, "add-in code of " + name);
			var metadata = $"<PackageMetadata><Assemblies><Assembly Name=\"{name}.dll\" Hash=\"{DeviceEnv.Sha256(dll)}\" /></Assemblies></PackageMetadata>";
			File.WriteAllText(Path.Combine(folder, "PackageMetaData.xml"), DeviceEnv.Sign(metadata));
			if (tamper)
			{
				File.AppendAllText(dll, " changed after signing");
			}
			return folder;
		}

		/// <summary>
		/// Publishes manifest and cab under Addins/NAME/VERSION/ of the cloud stand-in.
		/// </summary>
		internal static UpdateComponent Publish(string name, bool tamper = false, bool signCab = true)
		{
			var version = "1.0.0.0";
			var target = Path.Combine(DeviceEnv.CloudRoot, "Addins", name, version);
			Directory.CreateDirectory(target);
			var cab = Path.Combine(target, name + "." + version + ".cab");
			DeviceEnv.MakeCab(cab, MakeAddinFiles(name, tamper), signCab);
			var manifest = Path.Combine(target, "AddinManifest.xml");
			File.WriteAllText(manifest, "<AddinManifest Name=\"" + name + "\" />");
			return new UpdateComponent { Name = name, Version = version, File = Path.GetFileName(cab), Hash = DeviceEnv.Sha256(cab), ManifestHash = DeviceEnv.Sha256(manifest) };
		}

		[Fact]
		public void DoUpdateDownloadsVerifiesAndUnpacksTheAddin()
		{
			DeviceEnv.Ensure();
			var component = Publish("GoodAddin");
			var updater = new AddinComponentUpdater(component, DeviceEnv.Cloud.Url.TrimEnd('/'));

			Assert.True(updater.NeedUpdate());
			Assert.True(updater.DoUpdate(out var installationPath));

			Assert.True(File.Exists(Path.Combine(installationPath, "GoodAddin.dll")));
			Assert.True(AddinValidator.ValidateAddin(installationPath));
			var temp = VantageConfigUtil.ServiceConfigRoot + "\\Update\\Addins\\GoodAddin\\";
			Assert.Equal("ready", File.ReadAllText(temp + "State"));
			Assert.False(File.Exists(temp + component.File));
			// the manifest now beside the version folder tells the next round that nothing is to do
			Assert.False(updater.NeedUpdate());
		}

		[Fact]
		public void ActivateUpdatesTheSubscribedAddin()
		{
			DeviceEnv.Ensure();
			UpdateManager.Activate();
			var folder = VantageConfigUtil.AddinRootFolder + "\\FooAddin\\";
			Assert.True(DeviceEnv.WaitFor(() => File.Exists(folder + "AddinManifest.xml") && AddinValidator.ValidateAddin(folder + "1.0.0.0\\"), 30000));
			Assert.Equal(DeviceEnv.FooAddin.ManifestHash, DeviceEnv.Sha256(folder + "AddinManifest.xml"));
		}

		[Fact]
		public void UnsignedOrTamperedPackagesAreNotInstalled()
		{
			DeviceEnv.Ensure();
			var unsigned = new AddinComponentUpdater(Publish("UnsignedAddin", signCab: false), DeviceEnv.Cloud.Url.TrimEnd('/'));
			Assert.False(unsigned.DoUpdate(out _));
			Assert.False(Directory.Exists(VantageConfigUtil.AddinRootFolder + "\\\\UnsignedAddin\\1.0.0.0\\"));

			var badHash = Publish("BadHashAddin");
			badHash.Hash = "00";
			Assert.False(new AddinComponentUpdater(badHash, DeviceEnv.Cloud.Url.TrimEnd('/')).DoUpdate(out _));
			Assert.Equal("downloading", File.ReadAllText(VantageConfigUtil.ServiceConfigRoot + "\\Update\\Addins\\BadHashAddin\\State"));

			var tampered = new AddinComponentUpdater(Publish("TamperedAddin", tamper: true), DeviceEnv.Cloud.Url.TrimEnd('/'));
			Assert.False(tampered.DoUpdate(out var path));
			Assert.True(File.Exists(Path.Combine(path, "TamperedAddin.dll")));
			Assert.False(AddinValidator.ValidateAddin(path));
		}

		[Fact]
		public void ValidateAddinNeedsTrustedMetadataAndMatchingFiles()
		{
			DeviceEnv.Ensure();
			Assert.True(AddinValidator.ValidateAddin(MakeAddinFiles("PlainAddin")));

			var unsignedMetadata = MakeAddinFiles("UnsignedMetadata");
			File.WriteAllText(Path.Combine(unsignedMetadata, "PackageMetaData.xml"), "<PackageMetadata><Assemblies /></PackageMetadata>");
			Assert.False(AddinValidator.ValidateAddin(unsignedMetadata));

			Assert.False(AddinValidator.ValidateAddin(Path.Combine(DeviceEnv.Root, "no-such-addin")));
		}
	}
}
