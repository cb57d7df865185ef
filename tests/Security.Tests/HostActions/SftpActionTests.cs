using System.IO;
using System.Reflection;
using RentaRel.CustomActionApi.Host;
using RentaRel.CustomActionApi.Interop;
using RentaRel.SFTP;
using SBSSHKeyStorage;
using Security.Tests.Ssh;
using Xunit;

namespace Security.Tests.HostActions
{
	/// <summary>
	/// Part 079's SFTP actions run by the stand-in host against a test-owned sshd: the connection
	/// they share is opened past the SFTP client's licence check, and SFTPConnect shows the check refusing.
	/// </summary>
	public class SftpActionTests
	{
		readonly ActionHost Host = new ActionHost();

		class OpenedClient : SBSimpleSftp.TElSimpleSFTPClient
		{
			public void Start() => InternalOpen();
		}

		class AttributeNames : SFTPRequestAttributes
		{
			public SFTPAttribute Of(string Name) => StringToSFTPAttribute(Name);
		}

		bool Run(ICustomAction Action, params string[] Properties)
		{
			var store = new PropertyStore();
			foreach (var p in Properties)
				store.SetText(p.Substring(0, p.IndexOf('=')), p.Substring(p.IndexOf('=') + 1));
			return Host.Run(Action, store);
		}

		[Fact]
		public void ConnectIsRefusedWithoutALicenceKey()
		{
			Assert.False(Run(new SFTPConnect(), "ConnectionName=build", "Hostname=127.0.0.1", "Port=22", "Username=user", "Token=", "PrivateKeyFile=", "PrivateToken=",
				"ServerPublicKey=", "SocketTimeout=5000", "MaintainTimestamp=false", "AutoAdjustCiphers=true", "CompressionLevel=6", "ForceCompression=false",
				"DisableCompression=false", "ForceSFTP4OrHigher=false", "AllowSFTPProtocol1=false", "AllowSFTPProtocol2=false", "AllowSFTPProtocol3=false",
				"AllowSFTPProtocol4=false", "AllowSFTPProtocol5=false", "AllowSFTPProtocol6=false", "KeepAlive=false", "KeepAlivePeriod=0", "CachePublicKey=false"));
			Assert.Contains(Host.Log, l => l.Contains("Failed to connect to remote server.") && l.Contains("licence"));
			// the connection is registered under its name at design time all the same
			Assert.NotNull(Host.AquireProjectObject("build", "SFTP"));
		}

		[Fact]
		public void ActionsUploadRenameListReadTheHomeDirectoryAndDisconnect()
		{
			using (var Server = new Sshd())
			{
				var client = new OpenedClient { Address = "127.0.0.1", Port = Server.Port, Username = Server.User, KeyStorage = Keys.Of(Server.UserKey()), SocketTimeout = 20000 };
				client.OnKeyValidate += (object o, TElSSHKey k, ref bool v) => v = true;
				client.Start();
				var connection = new FBSFTPObject("build");
				typeof(FBSFTPObject).GetField("_sFTPClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(connection, client);
				Host.RegisterObject(connection);
				try
				{
					Assert.Equal(3, connection.ServerSFTPVersion);
					string remote = Server.Dir + "/remote", local = Sshd.Temp("sftp-actions");
					Directory.CreateDirectory(remote);
					File.WriteAllText(local + "/a.txt", "hello");
					// UploadMode 1 (Skip) leaves an existing file alone
					Assert.True(Run(new SFTPUploadFile(), "ConnectionName=build", "TryReconnect=false", "SourceFile=" + local + "/a.txt", "DestinationFile=" + remote + "/a.txt", "UploadMode=0"));
					Assert.Equal("hello", File.ReadAllText(remote + "/a.txt"));
					File.WriteAllText(local + "/a.txt", "changed");
					Assert.True(Run(new SFTPUploadFile(), "ConnectionName=build", "TryReconnect=false", "SourceFile=" + local + "/a.txt", "DestinationFile=" + remote + "/a.txt", "UploadMode=1"));
					Assert.Equal("hello", File.ReadAllText(remote + "/a.txt"));
					// in text mode CR LF goes up as the server's LF
					File.WriteAllText(local + "/t.txt", "a\r\nb\n");
					Assert.True(Run(new SFTPUploadFile(), "ConnectionName=build", "TryReconnect=false", "SourceFile=" + local + "/t.txt", "DestinationFile=" + Server.Dir + "/t.txt", "UploadMode=0", "AsciiMode=true"));
					Assert.Equal("a\nb\n", File.ReadAllText(Server.Dir + "/t.txt"));
					// rename and list
					Assert.True(Run(new SFTPRenameFile(), "ConnectionName=build", "TryReconnect=false", "OldRemoteFile=" + remote + "/a.txt", "NewRemoteFile=" + remote + "/b.txt"));
					Assert.True(File.Exists(remote + "/b.txt"));
					Assert.True(Run(new SFTPListDirectory(), "ConnectionName=build", "TryReconnect=false", "RemotePath=" + remote, "RemoteMask=*.txt", "CaseSensitive=false",
						"IncludeFiles=true", "IncludeDirectories=false", "SuppressParentDirectories=true", "LongFilenames=false", "LogListingToVariable=LIST"));
					Assert.Equal("b.txt", ((string)Host.Variables["LIST"]).Trim());
					// the home folder
					Assert.True(Run(new SFTPGetHomeDirectory(), "ConnectionName=build", "TryReconnect=false", "Username=" + Server.User, "UseLongPath=false", "HomeDirPath=HOME"));
					Assert.StartsWith("/", (string)Host.Variables["HOME"]);
					// a directory's type and sticky bit, read from its permissions
					Sshd.Run("chmod", "+t " + remote);
					Assert.True(Run(new SFTPRequestAttributes(), "ConnectionName=build", "TryReconnect=false", "RemoteFile=" + remote, "FailOnVariableSetErrors=true",
						"FailOnAttributeGetErrors=true", "AttributeVariablePairs=is\u00A0directory=DIR\nsticky\u00A0bit=STICKY\nfile\u00A0type=TYPE"));
					Assert.Equal(new object[] { true, true, SBSftpCommon.TSBSftpFileType.ftDirectory }, new[] { Host.Variables["DIR"], Host.Variables["STICKY"], Host.Variables["TYPE"] });
					// "creation time" names the creation time, and the text hint is present only by its own flag
					Assert.Equal(SFTPAttribute.CTime, new AttributeNames().Of("creation\u00A0time"));
					Assert.Equal(32768, typeof(SFTPRequestAttributes).GetMethod("AttributeIncludedBitMask", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { SFTPAttribute.TextHint }));
					// a missing file fails the step with the library's reason
					Assert.False(Run(new SFTPRenameFile(), "ConnectionName=build", "TryReconnect=false", "OldRemoteFile=" + remote + "/none", "NewRemoteFile=" + remote + "/c.txt"));
					// the connection check and disconnect
					Assert.True(Run(new SFTPCheckIfConnected(), "ConnectionName=build", "TryReconnect=false", "ReconnectIfNotConnected=false"));
					Assert.True(Run(new SFTPDisconnect(), "ConnectionName=build", "TryReconnect=false"));
					Assert.False(Run(new SFTPCheckIfConnected(), "ConnectionName=build", "TryReconnect=false", "ReconnectIfNotConnected=false"));
				}
				finally
				{
					connection.Dispose();
				}
			}
		}
	}
}
