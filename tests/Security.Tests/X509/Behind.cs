using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using SBX509;

namespace Security.Tests.X509
{
	/// What the certificate and key entry points do after their licence check, and openssl for
	/// making and checking test data.
	static class Behind
	{
		const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

		static object Call(object o, Type t, string name, params object[] args)
		{
			foreach (var m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
				if (m.Name == name && m.GetParameters().Length == args.Length)
					return m.Invoke(o, args);
			return Call(o, t.BaseType, name, args);
		}

		/// TElX509Certificate.LoadFromBuffer for DER input, from its ReadCertificateFromASN on.
		public static TElX509Certificate LoadCert(byte[] der)
		{
			var c = new TElX509Certificate(null);
			Call(c, typeof(TElX509Certificate), "ClearData");
			c.Extensions.ClearExtensions();
			typeof(TElX509Certificate).GetField("FAllSize", Any).SetValue(c, der.Length);
			typeof(TElX509Certificate).GetField("FPData", Any).SetValue(c, der);
			Call(c, typeof(TElX509Certificate), "ReadCertificateFromASN");
			return c;
		}

		/// The key import that LoadKeyFromBuffer reaches for a raw (PKCS#1, SEC1) key, past the
		/// PKCS#8 reader's licence check.
		public static void ImportKey(TElX509Certificate c, byte[] der)
		{
			var key = (SBCryptoProv.TElCustomCryptoKey)typeof(SBPublicKeyCrypto.TElPublicKeyMaterial).GetField("FKey", Any).GetValue(c.KeyMaterial);
			key.ImportSecret(der, 0, der.Length, null);
		}

		/// TElMemoryCertStorage.Add without the clone (which loads the copy past a licence check):
		/// the certificate itself goes into the list.
		public static void Put(SBCustomCertStorage.TElMemoryCertStorage storage, TElX509Certificate c)
		{
			var list = (System.Collections.IList)typeof(SBCustomCertStorage.TElMemoryCertStorage).GetField("FCertificateList", Any).GetValue(storage);
			list.Add(c);
		}

		public static string OpenSsl(string dir, string args)
		{
			var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
			p.WaitForExit();
			if (p.ExitCode != 0)
				throw new InvalidOperationException("openssl " + args + ": " + output);
			return output;
		}

		public static string TempDir()
		{
			string d = Path.Combine(Path.GetTempPath(), "x509-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			return d;
		}

		public static byte[] Sized(Func<byte[], int, int> call)
		{
			int size = call(null, 0);
			var b = new byte[size];
			size = call(b, size);
			Array.Resize(ref b, size);
			return b;
		}
	}
}
