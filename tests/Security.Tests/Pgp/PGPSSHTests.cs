using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SBPGPKeys;
using SBSSHCommon;
using Security.Tests.Ssh;
using SBPGPSSH;
using SBSSHKeyStorage;
using Xunit;

namespace Security.Tests.Pgp
{
	/// <summary>
	/// 059: gpg's keys wrapped as SSH keys, and the auth handler signing and checking
	/// as the SSH server and client ask it, our client logging in to our server with an
	/// OpenPGP key.
	/// </summary>
	public class PGPSSHTests
	{
		const int HostKeyAlgorithmPGPRSA = 6, HostKeyAlgorithmPGPDSS = 7, SHA1 = 28929;

		static TElPGPKeyring Ring()
		{
			TElPGPKeyring R = new TElPGPKeyring();
			R.Load(GpgKeys.Stream(GpgKeys.RsaPublic + GpgKeys.DsaPublic), GpgKeys.Stream(GpgKeys.RsaSecret + GpgKeys.DsaSecret), true);
			R.get_SecretKeys(0).Passphrase = GpgKeys.Passphrase;
			return R;
		}

		static TElSSHPGPKey Wrap(TElPGPKeyring R, int i)
		{
			TElSSHPGPKey K = new TElSSHPGPKey();
			K.Import(R.get_SecretKeys(i));
			K.Import(R.get_PublicKeys(i));
			return K;
		}

		[Fact]
		public void GpgKeysAreWrappedAsSSHKeysOfTheirAlgorithm()
		{
			TElPGPKeyring R = Ring();
			TElSSHPGPKey Pub = new TElSSHPGPKey();
			Pub.Import(R.get_PublicKeys(0));
			Assert.Equal(TSBSSHKeyFormat.kfPGP, Pub.KeyFormat);
			Assert.Equal(0, Pub.Algorithm);
			Assert.False(Pub.IsPrivate);
			TElSSHPGPKey Dsa = Wrap(R, 1);
			Assert.Equal(1, Dsa.Algorithm);
			Assert.True(Dsa.IsPrivate);
			TElSSHPGPAuthHandler H = new TElSSHPGPAuthHandler();
			Assert.Equal(SHA1, H.HashAlgFromKey(Dsa));
			Assert.Equal(-1, H.HashAlgFromKey(Pub));
			byte[] Blob = H.GetKeyBlob(Pub);
			Assert.Equal("\0\0\0\u000cpgp-sign-rsa", Encoding.ASCII.GetString(Blob, 0, 16));
			Assert.Empty(H.GetKeyBlob(new TElSSHKey()));
			// a key holding only its secret half is passed over when the server looks for a host key
			TElSSHPGPKey Sec = new TElSSHPGPKey();
			Sec.Import(R.get_SecretKeys(0));
			Assert.Equal(1, H.FindKeyByAlgorithm(Keys.Of(Sec, Wrap(R, 0)), HostKeyAlgorithmPGPRSA));
		}

		[Fact]
		public void PGPSignaturesAreMadeAndCheckedAsTheSSHServerAndClientAskThem()
		{
			TElPGPKeyring R = Ring();
			TElSSHPGPAuthHandler Server = new TElSSHPGPAuthHandler();
			new SBSSHServer.TElSSHServer().AddAuthHandler(Server);
			byte[] Hash = Encoding.ASCII.GetBytes("session exchange hash"), Other = Encoding.ASCII.GetBytes("another hash");
			for (int i = 0; i < 2; i++)
			{
				TElSSHPGPKey K = Wrap(R, i);
				byte[] Name = SBPGPConstants.__Global.C_PGP_SIGN_RSA, Blob = Server.GetKeyBlob(K);
				if (i == 1)
					Name = SBPGPConstants.__Global.C_PGP_SIGN_DSS;
				byte[] Sig = Server.CalculateServerSignature(K, Hash);
				bool Valid = false;
				// the server checking a client's publickey request signed by this key
				Assert.True(Server.ServerValidateClientSignature(Name, Blob, Sig, Hash, ref Valid));
				Assert.True(Valid);
				Assert.True(Server.ServerValidateClientSignature(Name, Blob, Sig, Other, ref Valid));
				Assert.False(Valid);
				Assert.False(Server.ServerValidateClientSignature(Encoding.ASCII.GetBytes("ssh-rsa"), Blob, Sig, Hash, ref Valid));
				// the client checking the server's host key signature; its OnKeyValidate has the last word
				foreach (bool Accept in new[] { true, false })
				{
					SBSSHClient.TElSSHClient Client = new SBSSHClient.TElSSHClient();
					TElSSHKey Seen = null;
					Client.OnKeyValidate += (object S, TElSSHKey Key, ref bool Validate) => { Seen = Key; Validate = Accept; };
					TElSSHPGPAuthHandler H = new TElSSHPGPAuthHandler();
					Client.AddAuthHandler(H);
					int Err = 0;
					string Msg = "";
					Assert.True(H.ValidateServerSignature(5 + i, Blob, Sig, Hash, SHA1, ref Err, ref Msg));
					Assert.Equal(Accept ? 0 : 109, Err);
					Assert.Equal(K.PGPPublicKey.KeyID(), ((TElSSHPGPKey)Seen).PGPPublicKey.KeyID());
					Assert.Equal(1 - i, Seen.Algorithm == 0 ? 1 : 0);
				}
				int E = 0;
				string M = "";
				new TElSSHPGPAuthHandler().ValidateServerSignature(5 + i, Blob, Sig, Other, SHA1, ref E, ref M);
				Assert.Equal(109, E);
			}
		}
		/// <summary>
		/// The client (072) checks the server's (074) OpenPGP host key (pgp-sign-rsa) and
		/// logs in with gpg's RSA key through their auth handlers and runs a command; the DSA key,
		/// which the server doesn't take, is refused; a host key that OnKeyValidate refuses ends the
		/// connection before authentication.
		/// </summary>
		[Fact]
		public void ClientLogsInToTheServerWithAnOpenPGPKey()
		{
			TElPGPKeyring R = Ring();
			byte[] Trusted = R.get_PublicKeys(0).KeyFP();
			foreach (int i in new[] { 0, 1, 2 })
			{
				var L = new TcpListener(IPAddress.Loopback, 0);
				L.Start();
				var S = new SSHServerTests.OpenedServer { KeyStorage = Keys.Of(Wrap(R, 0)) };
				S.AddAuthHandler(new TElSSHPGPAuthHandler());
				S.OnAuthPublicKey += (object o, string u, TElSSHKey k, ref bool a) => a = u == "alice" && k is TElSSHPGPKey && SBUtils.__Global.CompareMem(((TElSSHPGPKey)k).PGPPublicKey.KeyFP(), Trusted);
				S.OnOpenCommand += (o, c, cmd) => { c.SendData(Encoding.UTF8.GetBytes("ran " + cmd + "\n")); c.Close(0, true); };
				SSHServerTests.Serve(L, S);
				var C = new SshConnection(((IPEndPoint)L.LocalEndpoint).Port, "alice", Keys.Of(Wrap(R, i % 2))) { AcceptHostKey = i < 2 };
				C.AddAuthHandler(new TElSSHPGPAuthHandler());
				int Failed = 0;
				C.OnAuthenticationFailed += (o, t) => Failed = t;
				var Cmd = new TElCommandSSHTunnel { Command = "whoami", TunnelList = C.Tunnels };
				var Out = new StringBuilder();
				var Done = new ManualResetEvent(false);
				Cmd.OnOpen += (o, Conn) =>
				{
					Conn.OnData += (x, d) => Out.Append(Encoding.UTF8.GetString(d));
					Conn.OnClose += (x, t) => Done.Set();
				};
				C.Start();
				if (i == 0)
				{
					Assert.True(Done.WaitOne(20000));
					Assert.Equal("ran whoami\n", Out.ToString());
					C.Close(false);
				}
				else
				{
					Assert.True(C.Closed.WaitOne(20000));
					Assert.Equal(i == 1 ? SBSSHConstants.__Global.SSH_AUTH_TYPE_PUBLICKEY : 0, Failed);
				}
				Assert.Equal(Trusted, ((TElSSHPGPKey)C.ServerKey).PGPPublicKey.KeyFP());
				C.Socket.Close();
				L.Stop();
			}
		}
	}
}
