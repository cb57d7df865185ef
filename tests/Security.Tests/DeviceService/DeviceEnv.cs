using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Evritra.VantageService.Utilities.Addin;
using VantageCloud;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// One environment for all device-service tests of a run: ProgramData in a temp folder, a
	/// trusted signing certificate, and the cloud stand-in on 127.0.0.1 serving a signed config
	/// and cert-hash list. The service's folders are read once per process, so they are set once.
	/// </summary>
	internal static class DeviceEnv
	{
		public const string ConfigPath = "/config/Default.xml";
		private static readonly object Lock = new object();
		private static bool _ready;

		public static string Root { get; private set; }
		public static string CloudRoot => Path.Combine(Root, "cloud");
		public static CloudServer Cloud { get; private set; }
		public static X509Certificate2 Signer { get; private set; }
		/// <summary>
		/// The add-in that the config subscribes to, published on the cloud stand-in.
		/// </summary>
		public static UpdateComponent FooAddin { get; private set; }

		public static void Ensure()
		{
			lock (Lock)
			{
				if (_ready)
				{
					return;
				}
				Root = Path.Combine(Path.GetTempPath(), "device-service-tests-" + Process.GetCurrentProcess().Id);
				Directory.CreateDirectory(Root);
				EventHandler cleanup = (s, e) => { try { Directory.Delete(Root, true); } catch { } };
				AppDomain.CurrentDomain.ProcessExit += cleanup;
				AppDomain.CurrentDomain.DomainUnload += cleanup;
				var programData = Path.Combine(Root, "ProgramData");
				Environment.SetEnvironmentVariable("ProgramData", programData);
				Environment.SetEnvironmentVariable("programdata", programData);

				Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=VantageTest -days 2", Root);
				Run("openssl", "pkcs12 -export -inkey key.pem -in cert.pem -out signer.pfx -passout pass:x -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", Root);
				Environment.SetEnvironmentVariable("VANTAGE_TRUSTED_CERT", Path.Combine(Root, "cert.pem"));
				Signer = new X509Certificate2(Path.Combine(Root, "signer.pfx"), "x", X509KeyStorageFlags.Exportable);

				Directory.CreateDirectory(Path.Combine(CloudRoot, "config"));
				Directory.CreateDirectory(Path.Combine(CloudRoot, "certhash"));
				FooAddin = AddinUpdateTests.Publish("FooAddin");
				File.WriteAllText(Path.Combine(CloudRoot, "config", "Default.xml"), Sign(Config.Replace("{cab}", FooAddin.Hash).Replace("{manifest}", FooAddin.ManifestHash)));
				File.WriteAllText(Path.Combine(CloudRoot, "certhash", "VantageCertHash.xml"),
					Sign("<VantageCertHash><Hash>A1B2</Hash><Hash>C3D4</Hash></VantageCertHash>"));
				Cloud = new CloudServer(CloudRoot);
				Cloud.Start();
				Environment.SetEnvironmentVariable("VANTAGE_CONFIG_LOCATION", Cloud.Url + "config/");
				Environment.SetEnvironmentVariable("VANTAGE_CERTHASH_URL", Cloud.Url + "certhash/VantageCertHash.xml");
				Environment.SetEnvironmentVariable("VANTAGE_PACKAGES_LOCATION", Cloud.Url.TrimEnd('/'));
				_ready = true;
			}
		}

		/// <summary>
		/// Every entry at 100 % (or 0 %), so the rolls are certain; one feature is filtered out.
		/// FooAddin's hashes are those of the add-in published on the stand-in.
		/// </summary>
		private const string Config =
			"<VantageConfig>" +
			"<Subscription><Services><Service name=\"Evritra Vantage Service\"><Choices><Choice version=\"3.0.0.0\" percent=\"100\" file=\"VantageService.3.0.0.0.cab\" hash=\"AA\" /></Choices></Service></Services>" +
			"<Addins><Addin name=\"FooAddin\" runAs=\"User\"><Choices><Choice version=\"1.0.0.0\" percent=\"100\" file=\"FooAddin.1.0.0.0.cab\" hash=\"{cab}\" manifestHash=\"{manifest}\" /></Choices></Addin></Addins></Subscription>" +
			"<FrontEnd><Entries><MainApp name=\"Main\"><Choices><Choice version=\"2.0\" percent=\"100\" /></Choices></MainApp></Entries></FrontEnd>" +
			"<Features><Feature name=\"FeatureOn\" percent=\"100\" /><Feature name=\"FeatureOff\" percent=\"0\" />" +
			"<Feature name=\"FeatureFiltered\" percent=\"100\"><Filter><![CDATA[{\"==\":[1,2]}]]></Filter></Feature></Features>" +
			"<Settings><Setting key=\"theme\"><Choices><Choice percent=\"100\"><Value>dark</Value></Choice></Choices></Setting></Settings>" +
			"</VantageConfig>";

		/// <summary>
		/// Adds an enveloped signature over the whole document, made with the trusted certificate.
		/// </summary>
		public static string Sign(string xml)
		{
			var doc = new XmlDocument { PreserveWhitespace = true };
			doc.LoadXml(xml);
			var signed = new SignedXml(doc) { SigningKey = Signer.GetRSAPrivateKey() };
			signed.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
			var reference = new Reference("") { DigestMethod = SignedXml.XmlDsigSHA256Url };
			reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			signed.AddReference(reference);
			signed.KeyInfo = new KeyInfo();
			signed.KeyInfo.AddClause(new KeyInfoX509Data(Signer));
			signed.ComputeSignature();
			doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
			return doc.OuterXml;
		}

		public static string Sha256(string path)
		{
			using (var sha = SHA256.Create())
			{
				return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
			}
		}

		/// <summary>
		/// Packs the folder's files into a cab; signed with the trusted certificate unless told not.
		/// </summary>
		public static void MakeCab(string cabPath, string folder, bool signed = true)
		{
			var plain = signed ? cabPath + ".unsigned" : cabPath;
			var files = string.Join(" ", Array.ConvertAll(Directory.GetFiles(folder), f => "\"" + Path.GetFileName(f) + "\""));
			Run("gcab", $"-c \"{plain}\" {files}", folder);
			if (signed)
			{
				Run("osslsigncode", $"sign -pkcs12 \"{Path.Combine(Root, "signer.pfx")}\" -pass x -in \"{plain}\" -out \"{cabPath}\"", folder);
				File.Delete(plain);
			}
		}

		public static void Run(string exe, string arguments, string folder)
		{
			var info = new ProcessStartInfo(exe, arguments)
			{
				WorkingDirectory = folder,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			using (var process = Process.Start(info))
			{
				var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					throw new InvalidOperationException(exe + " " + arguments + ": " + output);
				}
			}
		}

		/// <summary>
		/// Polls until the condition holds or the time is up.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
		{
			var watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < milliseconds)
			{
				if (condition())
				{
					return true;
				}
				System.Threading.Thread.Sleep(100);
			}
			return condition();
		}
	}
}
