using System.Collections.Generic;
using System.IO;
using System.Threading;
using SBSimpleSftp;
using SBSSHKeyStorage;
using SBTypes;
using Xunit;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// TElSimpleSFTPClient (067) against a test-owned sshd, opened past its licence check.
	/// </summary>
	public class SimpleSftpClientTests
	{
		class OpenedClient : TElSimpleSFTPClient
		{
			/// <summary>The bytes the connection has sent since it logged in.</summary>
			public long Sent;

			public void Start()
			{
				InternalOpen();
				FSSHClient.OnSend += (S, B) => Interlocked.Add(ref Sent, B.Length);
			}
		}

		[Fact]
		public void OpenIsRefusedWithoutLicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElSimpleSFTPClient().Open());
		}

		/// Downloads by mask (recursive) and by expression, an upload, a missing file.
		[Fact]
		public void DownloadsByMaskAndExpressionAndUploads()
		{
			using (var Server = new Sshd())
			{
				string R = Server.Dir + "/remote";
				Directory.CreateDirectory(R + "/sub");
				File.WriteAllText(R + "/a.txt", "small");
				File.WriteAllText(R + "/b.log", new string('x', 100));
				File.WriteAllText(R + "/sub/c.txt", "deep");
				var C = new OpenedClient { Address = "127.0.0.1", Port = Server.Port, Username = Server.User, KeyStorage = Keys.Of(Server.UserKey()), SocketTimeout = 20000 };
				C.OnKeyValidate += (object o, TElSSHKey k, ref bool v) => v = true;
				C.Start();
				try
				{
					string L = Sshd.Temp("sftp-mask"), E = Sshd.Temp("sftp-expr");
					C.DownloadFiles(R, "*.txt", L, TSBFileTransferMode.ftmOverwrite, true, TSBCaseConversion.ccNone, true);
					Assert.Equal("small", File.ReadAllText(L + "/a.txt"));
					Assert.Equal("deep", File.ReadAllText(L + "/sub/c.txt"));
					Assert.False(File.Exists(L + "/b.log"));
					// a move that downloads nothing (new-name mode, the local file there, no rename handler) keeps the original
					C.DownloadFiles(R, "a.txt", L, TSBFileTransferMode.ftmSaveWithNewName, true, TSBCaseConversion.ccNone, false, TSBFileCopyMode.fcmMove);
					Assert.True(File.Exists(R + "/a.txt"));
					C.DownloadFiles(R, "expr:FileSize > 50 and FileName <> 'a.txt'", E, TSBFileTransferMode.ftmOverwrite, true, TSBCaseConversion.ccNone, false);
					Assert.Equal(new[] { E + "/b.log" }, Directory.GetFiles(E));
					C.UploadFile(L + "/sub/c.txt", R + "/up.txt", TSBFileTransferMode.ftmOverwrite);
					Assert.Equal("deep", File.ReadAllText(R + "/up.txt"));
					Assert.Throws<SBSftpCommon.EElSFTPError>(() => C.DownloadFile(R + "/none", L + "/none"));
				}
				finally
				{
					C.Close(true);
				}
			}
		}

		/// What 079's SFTPConnect sets reaches the connection: zlib compression (1 MB of
		/// zeros goes up in few bytes and comes back whole), a keep-alive each second while idle,
		/// the version as the bit of Versions.
		[Fact]
		public void SettingsReachTheConnection()
		{
			using (var Server = new Sshd())
			{
				string R = Server.Dir + "/remote", L = Sshd.Temp("sftp-settings");
				Directory.CreateDirectory(R);
				var C = new OpenedClient { Address = "127.0.0.1", Port = Server.Port, Username = Server.User, KeyStorage = Keys.Of(Server.UserKey()), SocketTimeout = 20000,
					Versions = 127, CompressionLevel = 6, ForceCompression = true, KeepAlivePeriod = 1 };
				C.set_CompressionAlgorithms(1, true);
				C.set_CompressionAlgorithms(2, true);
				C.OnKeyValidate += (object o, TElSSHKey k, ref bool v) => v = true;
				C.Start();
				try
				{
					Assert.Equal(8, C.Version);
					File.WriteAllBytes(L + "/zero", new byte[1 << 20]);
					long Sent = C.Sent;
					C.UploadFile(L + "/zero", R + "/zero");
					Assert.InRange(C.Sent - Sent, 1, 100000);
					C.DownloadFile(R + "/zero", L + "/back");
					Assert.Equal(new byte[1 << 20], File.ReadAllBytes(L + "/back"));
					Sent = C.Sent;
					Thread.Sleep(2500);
					Assert.True(C.Sent > Sent);
				}
				finally
				{
					C.Close(true);
				}
			}
		}

		/// A Versions set without OpenSSH's 3 is refused; AuthAttempts 1 tries the password
		/// and keyboard-interactive once each (both through PAM here, refused; the server would
		/// allow a third try, and the open waits SocketTimeout for the SFTP version).
		[Fact]
		public void VersionsAndAuthAttemptsBoundTheLogin()
		{
			using (var Server = new Sshd("rsa", "UsePAM yes\nPasswordAuthentication yes\nKbdInteractiveAuthentication yes\nMaxAuthTries 3\n"))
			{
				var V = new OpenedClient { Address = "127.0.0.1", Port = Server.Port, Username = Server.User, KeyStorage = Keys.Of(Server.UserKey()), SocketTimeout = 20000, Versions = 1 | 16 | 32 | 64 };
				V.OnKeyValidate += (object o, TElSSHKey k, ref bool v) => v = true;
				Assert.Throws<EElSimpleSFTPClientError>(() => V.Start());
				Assert.Equal(100, V.LastSyncError);
				var A = new OpenedClient { Address = "127.0.0.1", Port = Server.Port, Username = Server.User, Password = "wrong", AuthenticationTypes = 4 | 16, AuthAttempts = 1, SocketTimeout = 12000 };
				var Tried = new List<int>();
				A.OnKeyValidate += (object o, TElSSHKey k, ref bool v) => v = true;
				A.OnAuthenticationKeyboard += (o, Prompts, Echo, Responses) => Responses.Add("wrong");
				A.OnAuthenticationAttempt += (o, Type, Param) => Tried.Add(Type);
				Assert.Throws<EElSimpleSFTPClientError>(() => A.Start());
				Assert.Equal(new[] { 4, 16 }, Tried);
			}
		}
	}
}
