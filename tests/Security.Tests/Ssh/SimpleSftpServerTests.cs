using System.IO;
using SBSftpServer;
using SBSimpleSFTPServer;
using SBSSHServer;
using Xunit;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// TElSimpleSFTPServer (069) serving a user's folder to OpenSSH's sftp over its session
	/// threads, its SSH and SFTP engines opened past their licence checks.
	/// </summary>
	public class SimpleSftpServerTests
	{
		class OpenedEngine : TElSFTPServer
		{
			public override void Open() => InternalOpen();
		}

		class OpenedSession : TElSimpleSFTPServerSessionThread
		{
			protected override TElSSHServer CreateServer() => new SSHServerTests.OpenedServer();
			protected override void OpenServer() => ((SSHServerTests.OpenedServer)FSSHServer).Start();
		}

		class OpenedSimpleServer : TElSimpleSFTPServer
		{
			public OpenedSimpleServer() : base(null) { }
			protected internal override SBSimpleSSHServer.TElSimpleSSHServerSessionThread CreateSessionThread() => new OpenedSession { SFTPServer = this };
		}

		[Fact]
		public void EngineOpenIsRefusedWithoutLicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElSFTPServer(null).Open());
		}

		/// Sftp logs in by password, lists, gets, puts, makes a folder and renames in the
		/// user's BasePath; ".." reaches nothing outside it; a read-only server refuses the put.
		[Fact]
		public void ServesAUsersFolderToOpenSSH()
		{
			string D = Sshd.Temp("simplesftp"), Root = Directory.CreateDirectory(D + "/root").FullName;
			File.WriteAllText(Root + "/hello.txt", new string('h', 70000));
			File.WriteAllText(D + "/secret.txt", "beside the base");
			var S = new OpenedSimpleServer { Host = "127.0.0.1", Port = Sshd.FreePort(), KeyStorage = Keys.Of(SSHServerTests.Key(D, "host", "dsa")), SessionTimeout = 15000 };
			S.Users.Add(new SBSimpleSSHServer.TElSSHUser { Name = "dave", Password = "pw", BasePath = Root });
			S.OnGetServerObject += (object o, ref TElSFTPServer Server) => Server = new OpenedEngine();
			S.Active = true;
			try
			{
				Sshd.WaitForPort(S.Port);
				File.WriteAllText(D + "/batch", "ls -l\nget hello.txt " + D + "/got.txt\nput " + D + "/got.txt back.txt\nmkdir sub\nrename back.txt sub/moved.txt\n-get ../secret.txt " + D + "/leak.txt\n-put " + D + "/got.txt sub/../../escaped.txt\n");
				string Out = SSHServerTests.Ssh(S.Port, "-o BatchMode=no -o PreferredAuthentications=password -o PubkeyAuthentication=no -b " + D + "/batch dave@127.0.0.1", "pw", "sftp");
				Assert.True(Out.Contains("|exit=0") && Out.Contains("hello.txt"), Out);
				Assert.Equal(70000, new FileInfo(D + "/got.txt").Length);
				Assert.Equal(70000, new FileInfo(Root + "/sub/moved.txt").Length);
				Assert.False(File.Exists(D + "/leak.txt") || File.Exists(D + "/escaped.txt"), Out);
				S.ReadOnly = true;
				File.WriteAllText(D + "/batch", "put " + D + "/got.txt again.txt\n");
				Out = SSHServerTests.Ssh(S.Port, "-o BatchMode=no -o PreferredAuthentications=password -o PubkeyAuthentication=no -b " + D + "/batch dave@127.0.0.1", "pw", "sftp");
				Assert.False(File.Exists(Root + "/again.txt"), Out);
				Assert.DoesNotContain("|exit=0", Out);
			}
			finally
			{
				S.Active = false;
				Directory.Delete(D, true);
			}
		}

		/// The SFTP server over a container storage: a user whose BasePath is "/docs" lists
		/// that folder and puts a new file into it.
		[Fact]
		public void ServesAStorageThroughTheContainerAdapter()
		{
			string D = Sshd.Temp("solfssftp");
			Directory.CreateDirectory(D + "/store/docs");
			File.WriteAllText(D + "/store/docs/a.txt", "alpha");
			File.WriteAllText(D + "/store/top.txt", "top");
			var S = new OpenedSimpleServer { Host = "127.0.0.1", Port = Sshd.FreePort(), KeyStorage = Keys.Of(SSHServerTests.Key(D, "host", "dsa")), SessionTimeout = 15000,
				FileSystemAdapter = new SBSolFSAdapter.TElSolidFileSystemAdapter { Storage = new CBFS_Storage.SolFSStorage(D + "/store") } };
			S.Users.Add(new SBSimpleSSHServer.TElSSHUser { Name = "erin", Password = "pw", BasePath = "/docs" });
			S.OnGetServerObject += (object o, ref TElSFTPServer Server) => Server = new OpenedEngine();
			S.Active = true;
			try
			{
				Sshd.WaitForPort(S.Port);
				File.WriteAllText(D + "/batch", "ls\nput " + D + "/batch new.txt\n");
				string Out = SSHServerTests.Ssh(S.Port, "-o BatchMode=no -o PreferredAuthentications=password -o PubkeyAuthentication=no -b " + D + "/batch erin@127.0.0.1", "pw", "sftp");
				Assert.True(Out.Contains("|exit=0") && Out.Contains("a.txt") && !Out.Contains("top.txt"), Out);
				Assert.True(File.Exists(D + "/store/docs/new.txt"), Out);
			}
			finally
			{
				S.Active = false;
				Directory.Delete(D, true);
			}
		}
	}
}
