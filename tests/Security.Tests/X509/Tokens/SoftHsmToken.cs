using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Security.Tests.X509.Tokens
{
	/// <summary>
	/// A SoftHSM token for the PKCS#11 tests: a scratch SOFTHSM2_CONF with one token (PIN 1234)
	/// holding an RSA key pair with CKA_ID 01, whose self-signed certificate is in CertDer.
	/// Made once per test run.
	/// </summary>
	static class SoftHsmToken
	{
		public const string Pin = "1234";
		static string FModule;
		static string FDir;
		public static byte[] CertDer;

		public static string Module
		{
			get
			{
				lock (typeof(SoftHsmToken))
				{
					if (FModule == null)
						Init();
					return FModule;
				}
			}
		}

		static void Init()
		{
			string module = new[] { "/usr/lib/softhsm/libsofthsm2.so" }
				.Concat(Directory.GetDirectories("/usr/lib").Select(d => Path.Combine(d, "softhsm", "libsofthsm2.so")))
				.FirstOrDefault(File.Exists);
			if (module == null)
				throw new InvalidOperationException("SoftHSM (Debian package softhsm2) is not installed");
			FDir = Path.Combine(Path.GetTempPath(), "softhsm-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(FDir, "tokens"));
			string conf = Path.Combine(FDir, "softhsm2.conf");
			File.WriteAllText(conf, "directories.tokendir = " + Path.Combine(FDir, "tokens") + "\nobjectstore.backend = file\nlog.level = ERROR\n");
			Environment.SetEnvironmentVariable("SOFTHSM2_CONF", conf);
			Run("softhsm2-util", "--init-token --free --label test --pin " + Pin + " --so-pin 5678");
			Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=Token -days 30");
			Run("openssl", "pkcs8 -topk8 -nocrypt -in key.pem -out key8.pem");
			Run("openssl", "x509 -in cert.pem -outform DER -out cert.der");
			Run("softhsm2-util", "--import key8.pem --token test --label key1 --id 01 --pin " + Pin);
			CertDer = File.ReadAllBytes(Path.Combine(FDir, "cert.der"));
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(FDir, true); } catch (Exception) { } };
			FModule = module;
		}

		static void Run(string file, string args)
		{
			var psi = new ProcessStartInfo(file, args) { WorkingDirectory = FDir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (var p = Process.Start(psi))
			{
				string err = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0)
					throw new InvalidOperationException(file + " " + args + ": " + err);
			}
		}

		/// <summary>
		/// The index of the initialized token's slot in a loaded module.
		/// </summary>
		public static int SlotIndex(SBPKCS11Base.TElPKCS11Module Module)
		{
			for (int i = 0; i < Module.SlotCount; i++)
				if (Module.get_Slot(i).TokenPresent && Module.get_Slot(i).TokenSerial.Length > 0)
					return i;
			throw new InvalidOperationException("no initialized token");
		}
	}
}
