using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Security.Tests.Http;

namespace Security.Tests.Ldap
{
	/// <summary>
	/// A slapd (Debian's OpenLDAP server) of the test's own on 127.0.0.1: an mdb database under
	/// dc=example,dc=com in a temporary folder, the admin cn=admin,dc=example,dc=com / secret,
	/// seeded from LDIF, stopped on Dispose.
	/// </summary>
	sealed class Slapd : IDisposable
	{
		public const string Base = "dc=example,dc=com";
		public const string Admin = "cn=admin,dc=example,dc=com";
		public const string Secret = "secret";
		readonly string FDir;
		readonly Process FProcess;
		public readonly int Port;

		public Slapd(string SeedLdif = "", string ExtraSchema = null)
		{
			FDir = Path.Combine(Path.GetTempPath(), "slapd-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(FDir, "db"));
			string Schemas = "include /etc/ldap/schema/core.schema\ninclude /etc/ldap/schema/cosine.schema\ninclude /etc/ldap/schema/inetorgperson.schema\n";
			if (ExtraSchema != null)
			{
				File.WriteAllText(Path.Combine(FDir, "extra.schema"), ExtraSchema);
				Schemas += "include " + Path.Combine(FDir, "extra.schema") + "\n";
			}
			string Conf = Path.Combine(FDir, "slapd.conf");
			File.WriteAllText(Conf, Schemas +
				"pidfile " + Path.Combine(FDir, "slapd.pid") + "\n" +
				"modulepath /usr/lib/ldap\nmoduleload back_mdb\n" +
				"database mdb\nmaxsize 10485760\nsuffix \"" + Base + "\"\nrootdn \"" + Admin + "\"\nrootpw " + Secret + "\n" +
				"directory " + Path.Combine(FDir, "db") + "\n" +
				"access to * by * read\n");
			string Ldif = Path.Combine(FDir, "seed.ldif");
			File.WriteAllText(Ldif, "dn: " + Base + "\nobjectClass: dcObject\nobjectClass: organization\no: Example\ndc: example\n\n" +
				"dn: ou=people," + Base + "\nobjectClass: organizationalUnit\nou: people\n\n" + SeedLdif);
			Run("/usr/sbin/slapadd", "-f " + Conf + " -l " + Ldif);
			Port = Loopback.FreePort();
			FProcess = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", "-f " + Conf + " -h ldap://127.0.0.1:" + Port + "/ -d 0")
				{ UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
			for (int i = 0; i < 100; i++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", Port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			Dispose();
			throw new InvalidOperationException("slapd did not start");
		}

		static void Run(string File_, string Args)
		{
			var P = Process.Start(new ProcessStartInfo(File_, Args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
			if (!P.WaitForExit(30000))
				P.Kill();
			string Err = P.StandardError.ReadToEnd();
			if (P.ExitCode != 0)
				throw new InvalidOperationException(File_ + " failed: " + Err);
		}

		public void Dispose()
		{
			try
			{
				if (!FProcess.HasExited)
				{
					FProcess.Kill();
					FProcess.WaitForExit(5000);
				}
			}
			catch (Exception)
			{
			}
			try { Directory.Delete(FDir, true); } catch (Exception) { }
		}
	}
}
