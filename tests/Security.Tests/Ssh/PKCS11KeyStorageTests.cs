using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SBPKCS11Base;
using SBSSHCommon;
using SBSSHKeyStorage;
using SBSSHPKCS11KeyStorage;
using Security.Tests.X509.Tokens;
using Xunit;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// 063: SSH keys on a SoftHSM token (SoftHsmToken's token, whose RSA pair has CKA_ID 01),
	/// opened past Open's licence check.
	/// </summary>
	public class PKCS11KeyStorageTests
	{
		static TElSSHPKCS11KeyStorage OpenStorage()
		{
			var S = new TElSSHPKCS11KeyStorage { DLLName = SoftHsmToken.Module };
			S.OpenChecked();
			return S;
		}

		static TElPKCS11SessionInfo LoggedIn(TElSSHPKCS11KeyStorage S)
		{
			TElPKCS11SessionInfo Session = S.OpenSession(SoftHsmToken.SlotIndex(S.Module), false);
			Session.Login(1, SoftHsmToken.Pin);
			return Session;
		}

		[Fact]
		public void OpenAndAddAreRefusedWithoutLicence()
		{
			var S = new TElSSHPKCS11KeyStorage { DLLName = SoftHsmToken.Module };
			Assert.Throws<SBUtils.EElLicenseError>(() => S.Open());
			Assert.Throws<SBUtils.EElLicenseError>(() => S.Add(new TElSSHKey()));
			Assert.False(S.Opened);
		}

		/// The token's key pair is listed as one private key; a key added goes to the token
		/// as a private and a public object and is listed; removing it deletes both objects.
		[Fact]
		public void ListsAddsAndRemovesTokenKeys()
		{
			string Dir = Sshd.Temp("p11");
			TElSSHPKCS11KeyStorage S = OpenStorage();
			try
			{
				TElPKCS11SessionInfo Session = LoggedIn(S);
				Assert.Equal(1, S.Count);
				var Token = (TElPKCS11SSHKey)S.get_Keys(0);
				Assert.True(Token.IsPrivate);
				Assert.False(Token.IsExtractable);
				Assert.Equal(0, Token.Algorithm);
				Assert.Equal(new byte[] { 1 }, Token.KeyID);
				Assert.Equal(2048, Token.Bits);
				Assert.Equal("key1", Token.Comment);
				int Objects = Session.ObjectCount;

				Sshd.Run("ssh-keygen", "-q -t rsa -b 1024 -N \"\" -C added -f " + Dir + "/added");
				var Added = new TElSSHKey();
				Assert.Equal(0, Added.LoadPrivateKey(Dir + "/added", ""));
				// The key's material as LoadSecret makes it past PKCS#8's licence check.
				var Material = new SBPublicKeyCrypto.TElRSAKeyMaterial();
				Material.FKey.ImportSecret(Added.FKeyBlob, 0, Added.FKeyBlob.Length, null);
				Added.IntSetKeyMaterial(Material);
				S.AddChecked(0, Added, true, false, new byte[] { 7 }, SBUtils.__Global.EmptyArray());
				Assert.Equal(2, S.Count);
				Assert.Equal(Objects + 2, Session.ObjectCount);
				int Index = S.IndexOf(Added);
				Assert.True(Index >= 0);
				var Stored = (TElPKCS11SSHKey)S.get_Keys(Index);
				Assert.True(Stored.IsPrivate);
				Assert.Equal(new byte[] { 7 }, Stored.KeyID);
				Assert.Equal("added", Stored.Comment);

				S.Remove(Index);
				Assert.Equal(1, S.Count);
				S.RefreshObjectList(0);
				Assert.Equal(Objects, Session.ObjectCount);
				Assert.Equal(-1, S.IndexOf(Added));
				// Without its private part only the public key object is written.
				S.AddChecked(0, Added, false, false, new byte[] { 8 }, SBUtils.__Global.EmptyArray());
				Index = S.IndexOf(Added);
				Assert.False(S.get_Keys(Index).IsPrivate);
				Assert.Equal(Objects + 1, Session.ObjectCount);
				S.Remove(Index);
				Assert.Equal(Objects, Session.ObjectCount);
				Assert.Throws<EElSSHKeyStorageError>(() => S.Remove(5));
				// A second session on the token lists the same key under a context of its own.
				TElPKCS11SessionInfo Second = S.OpenSession(SoftHsmToken.SlotIndex(S.Module), false);
				Assert.Equal(2, S.Count);
				Assert.Same(Second, ((TElPKCS11SSHKey)S.get_Keys(1)).FSession);
			}
			finally
			{
				S.Close();
				Directory.Delete(Dir, true);
			}
			Assert.False(S.Opened);
			Assert.Throws<EElSSHKeyStorageError>(() => S.OpenSession(0, false));
		}

		/// Without blocking the thread polls the module for slot events every
		/// SlotEventMonitoringDelay ms (SoftHSM has none: CKR_NO_EVENT) until it is stopped; blocking,
		/// SoftHSM refuses the wait (CKR_FUNCTION_NOT_SUPPORTED) and the thread ends with that error.
		/// An event is handed on with the module's slot of its ID; closing stops the thread.
		[Fact]
		public void SlotEventMonitoringStartsAndStops()
		{
			var S = new TElSSHPKCS11KeyStorage { DLLName = SoftHsmToken.Module, SlotEventMonitoringDelay = 100, MonitorSlotEvents = true };
			Assert.Equal(TSBPKCS11SlotEventMonitoringMode.smmNonblocking, S.SlotEventMonitoringMode);
			S.OpenChecked();
			try
			{
				var Polling = (TElSlotEventMonitoringThread)S.FMonitoringThread;
				for (int i = 0; i < 100 && !Polling.Executed; i++)
					Thread.Sleep(20);
				Thread.Sleep(300);
				Assert.True(Polling.Executed && !Polling.Finished);

				Assert.True(Task.Run(() => S.SlotEventMonitoringMode = TSBPKCS11SlotEventMonitoringMode.smmBlocking).Wait(5000));
				Assert.True(Polling.Finished);
				Assert.Null(Polling.FatalException);
				var Blocking = (TElSlotEventMonitoringThread)S.FMonitoringThread;
				Assert.NotSame(Polling, Blocking);
				for (int i = 0; i < 100 && !Blocking.Finished; i++)
					Thread.Sleep(50);
				Assert.Equal(0x54, Assert.IsType<EElPKCS11ModuleError>(Blocking.FatalException).ErrorCode);

				TElPKCS11SlotInfo Seen = null;
				S.OnSlotEvent += (o, Slot) => Seen = Slot;
				TElPKCS11SlotInfo Token = S.Module.get_Slot(SoftHsmToken.SlotIndex(S.Module));
				S.HandleSlotEvent(Blocking, 0xFFFFFFF0);
				Assert.Null(Seen);
				S.HandleSlotEvent(Blocking, Token.SlotID);
				Assert.Same(Token, Seen);
				S.SlotEventMonitoringMode = TSBPKCS11SlotEventMonitoringMode.smmNonblocking;
			}
			finally
			{
				Assert.True(Task.Run(() => S.Close()).Wait(5000));
			}
			Assert.Null(S.FMonitoringThread);
		}

		/// TElSSHClient logs in to OpenSSH with the token's key: the key stays on the
		/// token, which signs the authentication request.
		[Fact]
		public void TokenKeySignsPublicKeyLogin()
		{
			using (var Server = new Sshd())
			{
				TElSSHPKCS11KeyStorage S = OpenStorage();
				try
				{
					LoggedIn(S);
					using (var F = new FileStream(Server.Dir + "/authorized_keys", FileMode.Create))
						Assert.Equal(0, S.get_Keys(0).SavePublicKey(F));
					var C = new SshConnection(Server.Port, Server.User, S);
					var Cmd = new TElCommandSSHTunnel { Command = "echo token" };
					Cmd.TunnelList = C.Tunnels;
					var Out = new StringBuilder();
					var Done = new ManualResetEvent(false);
					Cmd.OnOpen += (o, Conn) =>
					{
						Conn.OnData += (x, d) => Out.Append(Encoding.UTF8.GetString(d));
						Conn.OnClose += (x, t) => Done.Set();
					};
					C.Start();
					Assert.True(WaitHandle.WaitAny(new WaitHandle[] { Done, C.Closed }, 20000) == 0, C.Failure?.ToString());
					Assert.Equal("token\n", Out.ToString());
					C.Close(false);
				}
				finally
				{
					S.Close();
				}
			}
		}
	}
}
