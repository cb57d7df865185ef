using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Security.Tests.Http;

namespace Security.Tests.Mail
{
	/// <summary>
	/// A dovecot (Debian's IMAP/POP3 server) of the test's own on 127.0.0.1: its config, the
	/// user alice / wonderland and her Maildir in a temporary folder, stopped on Dispose.
	/// </summary>
	sealed class Dovecot : IDisposable
	{
		public const string User = "alice";
		public const string Password = "wonderland";
		readonly string FDir;
		readonly Process FProcess;
		public readonly int ImapPort = Loopback.FreePort();
		public readonly int Pop3Port = Loopback.FreePort();

		/// <summary>Messages (RFC 5322 text) put in the inbox before the server starts.</summary>
		public Dovecot(params string[] Inbox)
		{
			FDir = Path.Combine(Path.GetTempPath(), "dovecot-" + Guid.NewGuid().ToString("N"));
			string Box = Path.Combine(FDir, "home", User, "Maildir");
			foreach (string Sub in new[] { "cur", "new", "tmp" })
				Directory.CreateDirectory(Path.Combine(Box, Sub));
			for (int i = 0; i < Inbox.Length; i++)
				File.WriteAllText(Path.Combine(Box, "new", "100" + i + ".test" + i), Inbox[i].Replace("\r\n", "\n"));
			File.WriteAllText(Path.Combine(FDir, "passwd"), User + ":{PLAIN}" + Password + "\n");
			// Mail processes may not run as root: the mail then belongs to nobody.
			string Uid = Run("/usr/bin/id", "-u"), Gid = Run("/usr/bin/id", "-g");
			if (Uid == "0")
			{
				Uid = Gid = "65534";
				Run("/bin/chown", "-R 65534:65534 " + Path.Combine(FDir, "home"));
			}
			string Conf = Path.Combine(FDir, "dovecot.conf");
			File.WriteAllText(Conf,
				"base_dir = " + FDir + "/run\nstate_dir = " + FDir + "/state\nlog_path = " + FDir + "/log\n" +
				"protocols = imap pop3\nlisten = 127.0.0.1\nssl = no\ndisable_plaintext_auth = no\nauth_mechanisms = plain login\n" +
				"passdb {\n driver = passwd-file\n args = scheme=PLAIN " + FDir + "/passwd\n}\n" +
				"userdb {\n driver = static\n args = uid=" + Uid + " gid=" + Gid + " home=" + FDir + "/home/%u\n}\n" +
				"mail_location = maildir:~/Maildir\n" +
				"service imap-login {\n inet_listener imap {\n  port = " + ImapPort + "\n }\n inet_listener imaps {\n  port = 0\n }\n}\n" +
				"service pop3-login {\n inet_listener pop3 {\n  port = " + Pop3Port + "\n }\n inet_listener pop3s {\n  port = 0\n }\n}\n");
			FProcess = Process.Start(new ProcessStartInfo("/usr/sbin/dovecot", "-F -c " + Conf)
				{ UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
			for (int i = 0; i < 100; i++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", ImapPort))
					using (new TcpClient("127.0.0.1", Pop3Port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			Dispose();
			throw new InvalidOperationException("dovecot did not start");
		}

		static string Run(string File_, string Args)
		{
			var P = Process.Start(new ProcessStartInfo(File_, Args) { UseShellExecute = false, RedirectStandardOutput = true });
			string Out = P.StandardOutput.ReadToEnd().Trim();
			if (!P.WaitForExit(10000))
				P.Kill();
			return Out;
		}

		public void Dispose()
		{
			try
			{
				// TERM lets the master stop its login, auth and mail processes too.
				Run("/bin/kill", "-TERM " + FProcess.Id);
				if (!FProcess.WaitForExit(5000))
					FProcess.Kill();
			}
			catch (Exception)
			{
			}
			try { Directory.Delete(FDir, true); } catch (Exception) { }
		}
	}
}
