using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Security.Tests.Pgp
{
	/// <summary>
	/// Keys made once per run by Debian's gpg in a scratch home: an RSA key with an RSA encryption
	/// subkey and a DSA key, exported armoured; gpg also checks what the library writes.
	/// </summary>
	public static class GpgKeys
	{
		public const string RsaUser = "Alice Test <alice@example.org>";
		public const string DsaUser = "Bob Test <bob@example.org>";
		public const string Passphrase = "alice pass";

		static readonly Lazy<GpgKeysSet> Keys = new Lazy<GpgKeysSet>(Make);

		public static string Home { get { return Keys.Value.Home; } }
		public static string RsaPublic { get { return Keys.Value.RsaPublic; } }
		public static string RsaSecret { get { return Keys.Value.RsaSecret; } }
		public static string DsaPublic { get { return Keys.Value.DsaPublic; } }
		public static string DsaSecret { get { return Keys.Value.DsaSecret; } }

		public class GpgKeysSet
		{
			public string Home, RsaPublic, RsaSecret, DsaPublic, DsaSecret;
		}

		static GpgKeysSet Make()
		{
			GpgKeysSet S = new GpgKeysSet();
			S.Home = Path.Combine(Path.GetTempPath(), "sec-gpg-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(S.Home);
			// gpg starts an agent for the home: stop it and remove the home when the tests end
			EventHandler Stop = (o, e) =>
			{
				try
				{
					Process.Start(new ProcessStartInfo("gpgconf", "--homedir \"" + S.Home + "\" --kill gpg-agent") { UseShellExecute = false }).WaitForExit(10000);
					Directory.Delete(S.Home, true);
				}
				catch (Exception)
				{
				}
			};
			AppDomain.CurrentDomain.DomainUnload += Stop;
			AppDomain.CurrentDomain.ProcessExit += Stop;
			Gpg(S.Home, null, "--passphrase", Passphrase, "--quick-gen-key", RsaUser, "rsa2048", "sign", "never");
			Gpg(S.Home, null, "--passphrase", Passphrase, "--quick-add-key", Fingerprint(S.Home, "alice@example.org"), "rsa2048", "encr", "never");
			Gpg(S.Home, null, "--passphrase", "", "--quick-gen-key", DsaUser, "dsa2048", "sign", "never");
			S.RsaPublic = Gpg(S.Home, null, "--armor", "--export", "alice@example.org");
			S.RsaSecret = Gpg(S.Home, null, "--passphrase", Passphrase, "--armor", "--export-secret-keys", "alice@example.org");
			S.DsaPublic = Gpg(S.Home, null, "--armor", "--export", "bob@example.org");
			S.DsaSecret = Gpg(S.Home, null, "--passphrase", "", "--armor", "--export-secret-keys", "bob@example.org");
			return S;
		}

		static string Fingerprint(string Home, string User)
		{
			foreach (string Line in Gpg(Home, null, "--with-colons", "--list-keys", User).Split('\n'))
				if (Line.StartsWith("fpr:"))
					return Line.Split(':')[9];
			throw new InvalidOperationException("no fingerprint");
		}

		/// <summary>
		/// Runs gpg in batch mode on the scratch home, with Input on its standard input; returns its
		/// standard output, and throws with its error output when it fails.
		/// </summary>
		public static string Gpg(string Home, string Input, params string[] Args)
		{
			StringBuilder Line = new StringBuilder("--homedir \"" + Home + "\" --batch --yes --pinentry-mode loopback --trust-model always");
			foreach (string A in Args)
				Line.Append(" \"" + A.Replace("\"", "\\\"") + "\"");
			ProcessStartInfo Info = new ProcessStartInfo("gpg", Line.ToString());
			Info.UseShellExecute = false;
			Info.RedirectStandardInput = true;
			Info.RedirectStandardOutput = true;
			Info.RedirectStandardError = true;
			using (Process P = Process.Start(Info))
			{
				P.StandardInput.Write(Input ?? "");
				P.StandardInput.Close();
				string Err = null;
				System.Threading.Thread T = new System.Threading.Thread(() => Err = P.StandardError.ReadToEnd());
				T.Start();
				string Out = null;
				System.Threading.Thread O = new System.Threading.Thread(() => Out = P.StandardOutput.ReadToEnd());
				O.Start();
				// key generation waits on the agent: a bounded wait, the process killed past it
				if (!P.WaitForExit(60000))
				{
					P.Kill();
					throw new TimeoutException("gpg " + string.Join(" ", Args) + " did not end");
				}
				O.Join(5000);
				T.Join(5000);
				if (P.ExitCode != 0)
					throw new InvalidOperationException("gpg " + string.Join(" ", Args) + " failed: " + Err);
				return Out;
			}
		}

		public static MemoryStream Stream(string Text)
		{
			return new MemoryStream(Encoding.ASCII.GetBytes(Text));
		}
	}
}
