using System.Diagnostics;
using System.IO;
using SBSimpleFTPS;
using Security.Tests.Ssh;
using Xunit;

namespace Security.Tests.Ftp
{
	/// <summary>
	/// TElSimpleFTPSClient (048) over plain FTP against a test-owned vsftpd on 127.0.0.1 and a free
	/// port (anonymous login, writable folder), opened past its licence check.
	/// </summary>
	public class SimpleFtpsClientTests
	{
		class OpenedClient : TElSimpleFTPSClient
		{
			public void Start() => InternalOpen();
		}

		[Fact]
		public void OpenIsRefusedWithoutLicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElSimpleFTPSClient().Open());
		}

		/// The local CRC32 is the standard one (its check value, top bit set, in 8 digits).
		[Fact]
		public void LocalChecksumIsTheStandardCrc32()
		{
			string F = Path.GetTempFileName();
			File.WriteAllText(F, "123456789");
			Assert.Equal("CBF43926", new TElSimpleFTPSClient().GetLocalChecksum(F, 0));
			File.Delete(F);
		}

		/// A Windows listing with a four-digit year keeps that year.
		[Fact]
		public void WindowsListingEntryKeepsAFullYear()
		{
			var Info = new TElFTPFileInfo();
			new TElSimpleFTPSClient().ParseFileListEntry("03-14-2021  02:30PM                 1234 a b.txt", Info);
			Assert.Equal(new System.DateTime(2021, 3, 14, 14, 30, 0), Info.FileDate);
			Assert.Equal("a b.txt", Info.Name);
		}

		/// Logs in, makes a folder and goes into it, uploads, renames and downloads
		/// (passive), and a missing folder is refused.
		[Fact]
		public void LogsInBrowsesAndTransfers()
		{
			string Root = Sshd.Temp("ftp-root"), Local = Sshd.Temp("ftp-local");
			int Port = Sshd.FreePort();
			File.WriteAllText(Root + "/vsftpd.conf", "listen=YES\nlisten_address=127.0.0.1\nlisten_port=" + Port + "\nbackground=NO\nrun_as_launching_user=YES\n" +
				"anonymous_enable=YES\nno_anon_password=YES\nanon_root=" + Root + "\nlocal_enable=NO\nwrite_enable=YES\nanon_upload_enable=YES\n" +
				"anon_mkdir_write_enable=YES\nanon_other_write_enable=YES\nanon_world_readable_only=NO\npasv_address=127.0.0.1\nseccomp_sandbox=NO\n");
			var Server = Process.Start(new ProcessStartInfo("/usr/sbin/vsftpd", Root + "/vsftpd.conf") { UseShellExecute = false });
			try
			{
				Sshd.WaitForPort(Port);
				File.WriteAllText(Local + "/a.txt", "ftp data");
				var C = new OpenedClient { Address = "127.0.0.1", Port = Port, Username = "anonymous", Password = "test@", UseSSL = false, PassiveMode = true, SocketTimeout = 10000, TransferTimeout = 10000 };
				C.Start();
				try
				{
					C.Login();
					C.MakeDir("box");
					C.Cwd("box");
					Assert.Equal(Root + "/box", C.GetCurrentDir());
					C.UploadFile(Local + "/a.txt", "up.txt");
					C.Rename("up.txt", "moved.txt");
					Assert.Equal("ftp data", File.ReadAllText(Root + "/box/moved.txt"));
					C.DownloadFile("moved.txt", Local + "/back.txt");
					Assert.Equal("ftp data", File.ReadAllText(Local + "/back.txt"));
					Assert.Throws<EElFTPSUnacceptedReplyError>(() => C.Cwd("/none"));
					// Over two connections the second one's Open meets the licence check: the download ends with that error
					C.ConcurrentConnections = 2;
					C.MinSizeForConcurrentDownload = 1;
					var Two = System.Threading.Tasks.Task.Run(() => C.DownloadFile("moved.txt", Local + "/two.txt"));
					Assert.True(((System.IAsyncResult)Two).AsyncWaitHandle.WaitOne(20000), "the download did not end");
					Assert.IsType<SBUtils.EElLicenseError>(Two.Exception.InnerException);
				}
				finally
				{
					C.Close(true);
				}
			}
			finally
			{
				Server.Kill();
				Server.WaitForExit(5000);
				Directory.Delete(Root, true);
				Directory.Delete(Local, true);
			}
		}
	}
}
