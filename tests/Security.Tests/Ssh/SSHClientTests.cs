using System.IO;
using System.Text;
using System.Threading;
using SBSSHCommon;
using SBSSHKeyStorage;
using Xunit;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// The SSH client (072) and the SFTP client (067) against a test-owned OpenSSH server.
	/// </summary>
	public class SSHClientTests
	{
		[Fact]
		public void OpenIsRefusedWithoutLicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new SBSSHClient.TElSSHClient().Open());
			Assert.Throws<SBUtils.EElLicenseError>(() => new SBSimpleSSH.TElSimpleSSHClient().Open());
		}

		/// A command's output and exit status through TElSSHClient, logged in with an
		/// ECDSA key.
		[Fact]
		public void CommandOverSSHClient()
		{
			using (var Server = new Sshd("ecdsa"))
			{
				var C = new SshConnection(Server.Port, Server.User, Keys.Of(Server.UserKey()));
				var Cmd = new TElCommandSSHTunnel { Command = "echo hello; exit 3" };
				Cmd.TunnelList = C.Tunnels;
				var Out = new StringBuilder();
				var Done = new ManualResetEvent(false);
				int Exit = -1;
				Cmd.OnOpen += (o, Conn) =>
				{
					Conn.OnData += (x, d) => Out.Append(Encoding.UTF8.GetString(d));
					Conn.OnClose += (x, t) => { Exit = Conn.ExitStatus; Done.Set(); };
				};
				C.Start();
				Assert.True(Done.WaitOne(20000));
				Assert.Equal("hello\n", Out.ToString());
				Assert.Equal(3, Exit);
				Assert.Contains(C.HostKeyFingerprint + " ", Sshd.Run("ssh-keygen", "-l -E sha256 -f " + Server.Dir + "/host_rsa.pub"));
				C.Close(false);
			}
		}

		/// TElSimpleSSHClient's blocking calls: standard input to a command, its output
		/// and exit status.
		[Fact]
		public void SimpleClientPipesACommand()
		{
			using (var Server = new Sshd())
			{
				var S = new SimpleClient { Address = "127.0.0.1", Port = Server.Port, Username = Server.User, KeyStorage = Keys.Of(Server.UserKey()), Command = "tr a-z A-Z; exit 7" };
				S.OnKeyValidate += (object o, TElSSHKey k, ref bool v) => v = true;
				S.Start();
				S.SendText("piped text\n");
				S.SendEOF();
				Assert.Equal("PIPED TEXT\n", Encoding.UTF8.GetString(S.ReceiveAll()));
				Assert.Equal(7, S.ExitStatus);
				S.Close();
			}
		}

		class SimpleClient : SBSimpleSSH.TElSimpleSSHClient
		{
			public void Start() => InternalOpen();
		}

		[Fact]
		public void RejectedHostKeyOrUnknownUserKeyEndsTheConnection()
		{
			using (var Server = new Sshd())
			{
				var C = new SshConnection(Server.Port, Server.User, Keys.Of(Server.UserKey())) { AcceptHostKey = false };
				C.Start();
				Assert.True(C.Closed.WaitOne(20000));
				var Other = new TElSSHKey();
				Sshd.Run("ssh-keygen", "-q -t rsa -N \"\" -f " + Server.Dir + "/other");
				Assert.Equal(0, Other.LoadPrivateKey(Server.Dir + "/other", ""));
				int Failed = 0;
				C = new SshConnection(Server.Port, Server.User, Keys.Of(Other));
				C.OnAuthenticationFailed += (o, t) => Failed = t;
				C.Start();
				Assert.True(C.Closed.WaitOne(20000));
				Assert.Equal(SBSSHConstants.__Global.SSH_AUTH_TYPE_PUBLICKEY, Failed);
				Assert.Equal(14, C.ServerCloseReason);
			}
		}

		/// TElSftpStream over a file of the server: write, seek, read, length.
		[Fact]
		public void SftpStreamReadsWritesAndSeeks()
		{
			using (var Server = new Sshd())
			{
				var C = new SshConnection(Server.Port, Server.User, Keys.Of(Server.UserKey()));
				var Sub = new TElSubsystemSSHTunnel();
				Sub.TunnelList = C.Tunnels;
				var Sftp = new SBSftp.TElSftpClient { Tunnel = Sub };
				C.Start();
				Assert.True(Sftp.WaitForVersion(20000));
				byte[] Data = new byte[100000];
				new System.Random(1).NextBytes(Data);
				string Remote = Server.Dir + "/stream.bin";
				using (var W = Sftp.OpenStream(Remote, 2 | 8 | 16))
					W.Write(Data, 0, Data.Length);
				Assert.Equal(Data, File.ReadAllBytes(Remote));
				var Closed = Sftp.OpenStream(Remote, 1);
				Closed.Close();
				using (var R = Sftp.OpenStream(Remote, 1))
				{
					// disposing a closed stream closes nothing: R has the handle the server freed
					Closed.Dispose();
					Assert.Equal(Data.Length, R.Length);
					R.Seek(50000, SeekOrigin.Begin);
					byte[] B = new byte[10];
					Assert.Equal(10, R.Read(B, 0, 10));
					Assert.Equal(Data[50000], B[0]);
					Assert.Equal(Data[50009], B[9]);
				}
				Assert.Throws<SBSftpCommon.EElSFTPError>(() => Sftp.RemoveFileSync(Server.Dir + "/none"));
				C.Close(false);
			}
		}

		[Fact]
		public void ServerConfInclusionOperatorsTellSupersetAndSubset()
		{
			SBSSHClient.TServerConf A = new SBSSHClient.TServerConf(new ulong[4]), B = A;
			A.Set(1);
			A.Set(70);
			B.Set(70);
			Assert.True(A >= B);
			Assert.False(B >= A);
			Assert.True(B <= A);
			Assert.False(A <= B);
		}
	}
}
