using System.IO;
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
			public void Start() => InternalOpen();
		}

		[Fact]
		public void OpenIsRefusedWithoutLicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElSimpleSFTPClient().Open());
		}

		/// J067.1: downloads by mask (recursive) and by expression, an upload, a missing file.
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
	}
}
