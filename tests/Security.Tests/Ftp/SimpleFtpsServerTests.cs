using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SBFTPSServer;
using SBSimpleFTPS;
using SBSimpleFTPSServer;
using Security.Tests.Ssh;
using Xunit;

namespace Security.Tests.Ftp
{
	/// <summary>
	/// TElSimpleFTPSServer (049) serving a folder on 127.0.0.1 to this tree's FTP client (048), both
	/// opened past their licence checks.
	/// </summary>
	public class SimpleFtpsServerTests
	{
		/// <summary>The engine a session opens, past its licence checks (Open and each command).</summary>
		class OpenedEngine : TElFTPSServer
		{
			public OpenedEngine() : base(null) { }
			public override void Open() => InternalOpen();
			protected internal override void ProcessCommand(byte[] Command, int Index, int Size) => InternalProcessCommand(Command, Index, Size);
		}

		class OpenedServer : TElSimpleFTPSServer
		{
			public OpenedServer() : base(null) { }
			public void Begin() => InternalStart();
			protected internal override TElFTPSServer CreateServerObject() => new OpenedEngine();
		}

		class OpenedClient : TElSimpleFTPSClient
		{
			public void Start() => InternalOpen();
		}

		[Fact]
		public void StartIsRefusedWithoutLicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElSimpleFTPSServer(null).Start());
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElFTPSServer(null).Open());
		}

		/// A user of the list logs in, lists, uploads and downloads (passive data
		/// connections), lists and downloads over active ones (PORT); curl fetches over an active
		/// one too; a wrong password and a missing file are refused.
		[Fact]
		public void ServesItsUsersToTheClient()
		{
			string Root = Sshd.Temp("ftps-root"), Local = Sshd.Temp("ftps-local");
			File.WriteAllText(Root + "/a.txt", "line one\nline two\n");
			File.WriteAllText(Local + "/up.bin", new string('u', 200000));
			var S = new OpenedServer { Host = "127.0.0.1", Port = Sshd.FreePort(), RootDirectory = Root, SessionTimeout = 10000 };
			S.Users.AddFTPSUser("bob", "pw");
			S.Begin();
			try
			{
				Sshd.WaitForPort(S.Port);
				var Bad = new OpenedClient { Address = "127.0.0.1", Port = S.Port, Username = "bob", Password = "wrong", UseSSL = false, PassiveMode = true, SocketTimeout = 5000 };
				Bad.Start();
				Assert.Throws<EElFTPSUnacceptedReplyError>(() => Bad.Login());
				Bad.Close(true);
				var C = new OpenedClient { Address = "127.0.0.1", Port = S.Port, Username = "bob", Password = "pw", UseSSL = false, PassiveMode = true, SocketTimeout = 5000, TransferTimeout = 5000 };
				C.Start();
				try
				{
					C.Login();
					var List = new ArrayList();
					C.GetFileList("", List);
					Assert.Contains(List.OfType<TElFTPFileInfo>(), I => I.Name == "a.txt" && I.Size == 18);
					// Active mode (PORT): the server connects to the client's listener
					C.PassiveMode = false;
					List.Clear();
					C.GetFileList("", List);
					Assert.Contains(List.OfType<TElFTPFileInfo>(), I => I.Name == "a.txt" && I.Size == 18);
					C.DownloadFile("a.txt", Local + "/active.txt");
					Assert.Equal("line one\nline two\n", File.ReadAllText(Local + "/active.txt"));
					C.PassiveMode = true;
					C.UploadFile(Local + "/up.bin", "up.bin");
					Assert.Equal(200000, new FileInfo(Root + "/up.bin").Length);
					C.DownloadFile("a.txt", Local + "/a.txt");
					Assert.Equal("line one\nline two\n", File.ReadAllText(Local + "/a.txt"));
					Assert.Throws<EElFTPSUnacceptedReplyError>(() => C.DownloadFile("none.txt", Local + "/none.txt"));
				}
				finally
				{
					C.Close(true);
				}
				Assert.Equal("line one\nline two\n", Curl("-s -m 8 -P 127.0.0.1 --disable-eprt ftp://bob:pw@127.0.0.1:" + S.Port + "/a.txt"));
			}
			finally
			{
				S.Stop();
				Directory.Delete(Root, true);
				Directory.Delete(Local, true);
			}
		}

		/// Explicit FTPS (AUTH TLS, protected data channel) through the TLS server engine, curl the client.
		[Fact]
		public void ServesOverTls()
		{
			string Root = Sshd.Temp("ftps-tls");
			File.WriteAllText(Root + "/a.txt", "over tls\n");
			var S = new OpenedServer { Host = "127.0.0.1", Port = Sshd.FreePort(), RootDirectory = Root, SessionTimeout = 10000 };
			S.CertStorage = Tls.TlsPeers.ServerCertificate(Root, "rsa");
			S.Users.AddFTPSUser("bob", "pw");
			S.Begin();
			try
			{
				Sshd.WaitForPort(S.Port);
				Assert.Equal("over tls\n", Curl("-s -m 8 --ssl-reqd -k ftp://bob:pw@127.0.0.1:" + S.Port + "/a.txt"));
			}
			finally
			{
				S.Stop();
				Directory.Delete(Root, true);
			}
		}

		/// A session whose engine can't be made: the engine's error reaches the caller, not
		/// a NullReferenceException from starting a session that was never made.
		[Fact]
		public void SessionSetupErrorReachesTheCaller()
		{
			var S = new FailingServer();
			var Socket = new SBSocket.TElSocket();
			bool Reject = false;
			Assert.Throws<System.InvalidOperationException>(() => S.NewConnection(Socket, ref Reject));
		}

		class FailingServer : TElSimpleFTPSServer
		{
			public FailingServer() : base(null) { }
			public void NewConnection(SBSocket.TElSocket Socket, ref bool Reject) => HandleListenerNewConnection(this, Socket, ref Reject);
			protected internal override TElFTPSServer CreateServerObject() => throw new System.InvalidOperationException("no engine");
		}

		/// The LIST line's type comes from the mode's file type (a directory's stat mode
		/// 040755), not from bit 9, which is the sticky bit (a sticky file 0101777).
		[Fact]
		public void ListModeTellsDirectoriesByFileType()
		{
			Assert.Equal("drwxr-xr-x", SBFTPSCommon.__Global.UnixPermissionsToStringRwx(0x41ED));
			Assert.Equal("-rwxrwxrwx", SBFTPSCommon.__Global.UnixPermissionsToStringRwx(0x83FF));
		}

		static string Curl(string Args)
		{
			var P = Process.Start(new ProcessStartInfo("curl", Args) { UseShellExecute = false, RedirectStandardOutput = true });
			var Out = P.StandardOutput.ReadToEndAsync();
			if (!P.WaitForExit(10000))
				P.Kill();
			return Out.Wait(1000) ? Out.Result : "";
		}
	}
}
