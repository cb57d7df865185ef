using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SBSSHCommon;
using SBSSHKeyStorage;
using SBSSHServer;
using Xunit;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// The SSH server engine (074) on the shared transport, with OpenSSH's ssh as the client.
	/// </summary>
	public class SSHServerTests
	{
		/// <summary>Opened the way Open opens it, past its licence check.</summary>
		public class OpenedServer : TElSSHServer
		{
			public void Start()
			{
				FInBufferIndex = 0;
				FInBufferNeeded = 255;
				FServerState = TSSHServerState.ssBefore;
				SendIdentificationString();
			}
		}

		/// <summary>The simple server whose sessions open their engine past the licence check.</summary>
		public class OpenedSimpleServer : SBSimpleSSHServer.TElSimpleSSHServer
		{
			public OpenedSimpleServer() : base(null) { }

			class Session : SBSimpleSSHServer.TElSimpleSSHServerSessionThread
			{
				protected override TElSSHServer CreateServer() => new OpenedServer();
				protected override void OpenServer() => ((OpenedServer)FSSHServer).Start();
			}

			protected internal override SBSimpleSSHServer.TElSimpleSSHServerSessionThread CreateSessionThread() => new Session();
		}

		/// <summary>The SFTP subsystem handler over an engine opened past its licence check, serving Root.</summary>
		class OpenedSftpHandler : SBSftpHandler.TElSFTPSSHSubsystemHandler
		{
			/// <summary>The folder served (Initialize runs inside the base constructor).</summary>
			public static string Root;

			public OpenedSftpHandler(TElSSHTunnelConnection C) : base(C, true) { }

			protected override void Initialize()
			{
				Server = SftpServerTests.Serve(Root, null);
				Server.OnReceive += (object o, ref byte[] B, int Max, ref int W) =>
				{
					for (W = 0; W < Max && !Terminated() && Connected; )
						if ((W += ReceiveData(ref B, W, Max - W)) < Max)
							WaitForInputData(100);
				};
				Server.OnSend += (o, B, Off, N) => SendData(B, Off, N);
			}
		}

		/// <summary>
		/// The host's part: one accepted connection read in a thread of its own.
		/// </summary>
		public static void Serve(TcpListener Listener, OpenedServer S)
		{
			new Thread(() =>
			{
				using (var C = Listener.AcceptTcpClient())
				{
					C.ReceiveTimeout = 15000;
					var N = C.GetStream();
					S.OnSend += (o, b) => { try { N.Write(b, 0, b.Length); } catch (IOException) { } };
					S.OnReceive += (object o, ref byte[] b, int max, out int w) => { try { w = N.Read(b, 0, max); } catch (IOException) { w = 0; } if (w == 0) throw new EndOfStreamException(); };
					S.Start();
					try { while (S.Active) S.DataAvailable(); }
					catch (EndOfStreamException) { }
					// a close with the client's last messages unread would reset the connection and
					// could lose what was sent before it: end sending, then read to the client's end
					try { C.Client.Shutdown(SocketShutdown.Send); C.ReceiveTimeout = 2000; var Rest = new byte[4096]; while (N.Read(Rest, 0, Rest.Length) > 0) { } }
					catch (IOException) { }
					catch (SocketException) { }
				}
			}) { IsBackground = true }.Start();
		}

		public static TElSSHKey Key(string Dir, string Name, string Type)
		{
			Sshd.Run("ssh-keygen", "-q -t " + Type + " -N \"\" -C " + Name + " -f " + Dir + "/" + Name);
			var K = new TElSSHKey();
			Assert.Equal(0, K.LoadPrivateKey(Dir + "/" + Name, ""));
			return K;
		}

		/// <summary>OpenSSH's ssh with the options a test server needs (its DSA host key, no known_hosts).</summary>
		public static string Ssh(int Port, string Args, string Password = null, string Program = "ssh")
		{
			var Proc = StartSsh(Port, Args, Password, Program);
			Proc.StandardInput.Close();
			var Out = Proc.StandardOutput.ReadToEndAsync();
			var Err = Proc.StandardError.ReadToEndAsync();
			if (!Proc.WaitForExit(20000))
			{
				Proc.Kill();
				return "ssh timed out";
			}
			Task.WaitAll(new Task[] { Out, Err }, 5000);
			return Out.Result + "|exit=" + Proc.ExitCode + (Err.Result.Trim().Length > 0 ? "|" + Err.Result.Trim() : "");
		}

		/// <summary>OpenSSH's client started as Ssh starts it, its input and output left to the caller.</summary>
		public static Process StartSsh(int Port, string Args, string Password = null, string Program = "ssh")
		{
			var P = new ProcessStartInfo(Program, (Program == "sftp" ? "-P " : "-p ") + Port + " -o HostKeyAlgorithms=+ssh-dss -o StrictHostKeyChecking=no -o UserKnownHostsFile=/dev/null -o LogLevel=ERROR -o ConnectTimeout=20 " + Args)
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
			if (Password != null)
			{
				string Askpass = Path.Combine(Path.GetTempPath(), "askpass-" + Guid.NewGuid().ToString("N") + ".sh");
				File.WriteAllText(Askpass, "#!/bin/sh\necho '" + Password + "'\n");
				Sshd.Run("chmod", "700 " + Askpass);
				P.EnvironmentVariables["SSH_ASKPASS"] = Askpass;
				P.EnvironmentVariables["SSH_ASKPASS_REQUIRE"] = "force";
				P.EnvironmentVariables["DISPLAY"] = ":0";
			}
			return Process.Start(P);
		}

		[Fact]
		public void OpenIsRefusedWithoutLicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElSSHServer().Open());
		}

		/// Public-key (ECDSA, DSA) and password logins, a command's output and exit status.
		[Fact]
		public void CommandsOverOpenSSH()
		{
			string D = Sshd.Temp("srv");
			TElSSHKey Host = Key(D, "host", "dsa"), User = Key(D, "user", "ecdsa"), Dss = Key(D, "dss", "dsa");
			var L = new TcpListener(IPAddress.Loopback, 0);
			L.Start();
			int Port = ((IPEndPoint)L.LocalEndpoint).Port;
			for (int Round = 0; Round < 3; Round++)
			{
				var S = new OpenedServer { KeyStorage = Keys.Of(Host) };
				S.OnAuthPublicKey += (object o, string u, TElSSHKey k, ref bool a) => a = u == "alice" && k.FingerprintSHA256String == (Round == 2 ? Dss : User).FingerprintSHA256String;
				S.OnAuthPassword += (object o, string u, string p, ref bool a, ref bool c) => a = u == "bob" && p == "s3cret";
				S.OnOpenCommand += (o, c, cmd) => { c.SendData(Encoding.UTF8.GetBytes("ran " + cmd + "\n")); c.Close(5, true); };
				Serve(L, S);
				if (Round == 1)
					Assert.Equal("ran id\n|exit=5", Ssh(Port, "-o PreferredAuthentications=password -o PubkeyAuthentication=no bob@127.0.0.1 id", "s3cret"));
				else
					Assert.Equal("ran hostname -f\n|exit=5", Ssh(Port, "-o BatchMode=yes -o PubkeyAcceptedAlgorithms=+ssh-dss -i " + D + (Round == 0 ? "/user" : "/dss") + " alice@127.0.0.1 hostname -f"));
			}
			L.Stop();
		}

		/// The socket server logs a user of its list in by password and runs a command in a session thread.
		[Fact]
		public void SimpleServerServesItsUsers()
		{
			string D = Sshd.Temp("simple");
			var S = new OpenedSimpleServer { Host = "127.0.0.1", Port = Sshd.FreePort(), KeyStorage = Keys.Of(Key(D, "host", "dsa")), SessionTimeout = 15000 };
			S.Users.Add(new SBSimpleSSHServer.TElSSHUser { Name = "carol", Password = "pw" });
			S.OnOpenCommand += (o, c, cmd) => { c.SendData(Encoding.UTF8.GetBytes("ran " + cmd + "\n")); c.Close(0, true); };
			S.Active = true;
			try
			{
				// Active starts the listening thread, which binds the port when it runs
				Sshd.WaitForPort(S.Port);
				Assert.Equal("ran uptime\n|exit=0", Ssh(S.Port, "-o PreferredAuthentications=password -o PubkeyAuthentication=no carol@127.0.0.1 uptime", "pw"));
				Assert.StartsWith("|exit=255", Ssh(S.Port, "-o PreferredAuthentications=password -o PubkeyAuthentication=no -o NumberOfPasswordPrompts=1 carol@127.0.0.1 uptime", "wrong"));
			}
			finally
			{
				S.Active = false;
			}
		}

		/// Ssh -L and ssh -R through the simple server: the session's TCP forwarding handlers
		/// (client side: it connects to the target; server side: it takes the socket the session
		/// accepted on the forwarded port) carry data both ways, the answer after the sender has
		/// ended its half too; without AllowClientForwarding and AllowServerForwarding both are refused.
		[Fact]
		public void ForwardsTcpOverOpenSSH()
		{
			var Target = new TcpListener(IPAddress.Loopback, 0);
			Target.Start();
			int TargetPort = ((IPEndPoint)Target.LocalEndpoint).Port, LocalPort = Sshd.FreePort(), RemotePort = Sshd.FreePort();
			new Thread(() =>
			{
				try
				{
					for (;;)
						using (var C = Target.AcceptTcpClient())
						{
							byte[] Reply = Encoding.ASCII.GetBytes("pong " + new StreamReader(C.GetStream()).ReadToEnd());
							C.GetStream().Write(Reply, 0, Reply.Length);
						}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
			var S = new OpenedSimpleServer { Host = "127.0.0.1", Port = Sshd.FreePort(), KeyStorage = Keys.Of(Key(Sshd.Temp("fwd"), "host", "dsa")), SessionTimeout = 15000, AllowClientForwarding = true, AllowServerForwarding = true };
			S.Users.Add(new SBSimpleSSHServer.TElSSHUser { Name = "carol", Password = "pw" });
			S.Active = true;
			Process P = null, R = null;
			Func<int, string> Through = Port =>
			{
				Sshd.WaitForPort(Port);
				using (var C = new TcpClient("127.0.0.1", Port))
				{
					C.GetStream().Write(Encoding.ASCII.GetBytes("ping"), 0, 4);
					C.Client.Shutdown(SocketShutdown.Send);
					C.ReceiveTimeout = 10000;
					return new StreamReader(C.GetStream()).ReadToEnd();
				}
			};
			try
			{
				Sshd.WaitForPort(S.Port);
				string Login = " -o PreferredAuthentications=password -o PubkeyAuthentication=no carol@127.0.0.1";
				P = StartSsh(S.Port, "-N -L " + LocalPort + ":127.0.0.1:" + TargetPort + Login, "pw");
				Assert.Equal("pong ping", Through(LocalPort));
				R = StartSsh(S.Port, "-N -R " + RemotePort + ":127.0.0.1:" + TargetPort + Login, "pw");
				Assert.Equal("pong ping", Through(RemotePort));
				S.AllowClientForwarding = S.AllowServerForwarding = false;
				Assert.Contains("stdio forwarding failed", Ssh(S.Port, "-W 127.0.0.1:" + TargetPort + Login, "pw"));
				Assert.Contains("remote port forwarding failed", Ssh(S.Port, "-N -o ExitOnForwardFailure=yes -R " + Sshd.FreePort() + ":127.0.0.1:" + TargetPort + Login, "pw"));
			}
			finally
			{
				foreach (var Proc in new[] { P, R })
					try { Proc?.Kill(); } catch (InvalidOperationException) { }
				S.Active = false;
				Target.Stop();
			}
		}

		/// Data that reaches a forwarding handler while its thread destroys it (its connect
		/// failed) is dropped; before, the null reference ended the whole session.
		[Fact]
		public void DataForAnEndingHandlerIsDropped()
		{
			var C = new TElSSHServerTunnelConnection();
			SBSSHHandlers.TElCustomSSHSubsystemHandler H = null;
			// the session thread has taken the channel's data handlers when the handler's thread runs Destroy
			C.OnData += (o, B) => H.Destroy();
			H = new SBSSHForwardingHandlers.TElClientTCPForwardingSSHSubsystemHandler(C, true);
			C.DoData(new byte[] { 1 });
		}

		static byte[] U32(int V) => new[] { (byte)(V >> 24), (byte)(V >> 16), (byte)(V >> 8), (byte)V };
		static byte[] Field(string S) => Field(Encoding.ASCII.GetBytes(S));
		static byte[] Field(byte[] B) => U32(B.Length).Concat(B).ToArray();

		/// <summary>One packet of the public-key subsystem read from ssh's output.</summary>
		static byte[] Packet(Process P)
		{
			Func<int, byte[]> Read = N =>
			{
				var B = new byte[N];
				for (int R = 0; R < N; )
				{
					var T = P.StandardOutput.BaseStream.ReadAsync(B, R, N - R);
					Assert.True(T.Wait(10000) && T.Result > 0, "no reply");
					R += T.Result;
				}
				return B;
			};
			byte[] L = Read(4);
			return Read(L[0] << 24 | L[1] << 16 | L[2] << 8 | L[3]);
		}

		static byte[] Ask(Process P, params byte[][] Fields) => Ask(P, 0, Fields);

		/// <summary>Sends a request made of Fields, its first SplitAt bytes in a channel message of
		/// their own; returns the first packet of the answer.</summary>
		static byte[] Ask(Process P, int SplitAt, params byte[][] Fields)
		{
			byte[] Body = Fields.SelectMany(F => F).ToArray(), Out = U32(Body.Length).Concat(Body).ToArray();
			var In = P.StandardInput.BaseStream;
			In.Write(Out, 0, SplitAt);
			In.Flush();
			Thread.Sleep(SplitAt > 0 ? 300 : 0);
			In.Write(Out, SplitAt, Out.Length - SplitAt);
			In.Flush();
			return Packet(P);
		}

		static int Status(byte[] R)
		{
			Assert.Equal("status", Encoding.ASCII.GetString(R, 4, 6));
			return R[10] << 24 | R[11] << 16 | R[12] << 8 | R[13];
		}

		/// The simple server's "publickey" subsystem (RFC 4819, version 2) over OpenSSH's
		/// ssh -s: a key is added, listed and removed through the host's events; removing it again
		/// gets the host's "not found" and a blob that is no key is refused; the host's attributes
		/// are listed with their flags.
		[Fact]
		public void PublicKeySubsystemAddsListsRemoves()
		{
			string D = Sshd.Temp("pubkey");
			var S = new OpenedSimpleServer { Host = "127.0.0.1", Port = Sshd.FreePort(), KeyStorage = Keys.Of(Key(D, "host", "dsa")), SessionTimeout = 15000 };
			S.Users.Add(new SBSimpleSSHServer.TElSSHUser { Name = "carol", Password = "pw" });
			// the host keeps the blobs: the server frees the keys it hands over, and copying a key is licensed
			var Stored = new List<string>();
			Func<TElSSHKey, string> BlobOf = K =>
			{
				string Alg = null;
				int N = 0;
				K.SavePublicKeyToBlob(ref Alg, null, 0, ref N);
				var B = new byte[N];
				K.SavePublicKeyToBlob(ref Alg, B, 0, ref N);
				return Convert.ToBase64String(B, 0, N);
			};
			bool Opened = false;
			S.OnPubKeyOpen += o => Opened = true;
			S.OnPubKeyAdd += (object o, TElSSHKey K, SBSSHPubKeyCommon.TElSSHPublicKeyAttributes A, bool Overwrite, ref int E, ref string C) => Stored.Add(BlobOf(K));
			S.OnPubKeyList += (object o, ArrayList Ks, ArrayList As, ref int E, ref string C) =>
			{
				foreach (string B in Stored)
				{
					var K = new TElSSHKey();
					K.LoadPublicKeyFromBlob("ecdsa-sha2-nistp256", Convert.FromBase64String(B), 0, Convert.FromBase64String(B).Length);
					Ks.Add(K);
				}
			};
			S.OnPubKeyRemove += (object o, TElSSHKey K, ref int E, ref string C) =>
			{
				if (!Stored.Remove(BlobOf(K)))
					E = 4;
			};
			S.OnPubKeyListAttributes += (object o, SBStringList.TElStringList N, SBUtils.TElBits B, ref int E, ref string C) =>
			{
				N.Add("comment");
				B.Size = 1;
				B.set_Bits(0, true);
			};
			Key(D, "user", "ecdsa");
			byte[] Algo = Field("ecdsa-sha2-nistp256"), Blob = Field(Convert.FromBase64String(File.ReadAllText(D + "/user.pub").Split(' ')[1]));
			S.Active = true;
			Process P = null;
			try
			{
				Sshd.WaitForPort(S.Port);
				P = StartSsh(S.Port, "-s -o PreferredAuthentications=password -o PubkeyAuthentication=no carol@127.0.0.1 publickey", "pw");
				Assert.Equal(Field("version").Concat(U32(2)), Ask(P, Field("version"), U32(2)));
				Assert.True(Opened);
				Assert.Equal(0, Status(Ask(P, Field("add"), Algo, Blob, new byte[] { 0 }, U32(0))));
				Assert.Equal(Field("publickey").Concat(Algo).Concat(Blob).Concat(U32(0)), Ask(P, Field("list")));
				Assert.Equal(0, Status(Packet(P)));
				// this one split: its first 6 bytes come in a channel message of their own
				Assert.Equal(0, Status(Ask(P, 6, Field("remove"), Algo, Blob)));
				Assert.Equal(4, Status(Ask(P, Field("remove"), Algo, Blob)));
				Assert.Equal(0, Status(Ask(P, Field("list"))));
				Assert.Equal(Field("attribute").Concat(Field("comment")).Concat(new byte[] { 1 }), Ask(P, Field("listattributes")));
				Assert.Equal(0, Status(Packet(P)));
				Assert.Equal(5, Status(Ask(P, Field("add"), Algo, Field(new byte[] { 1, 2, 3 }), new byte[] { 0 }, U32(0))));
				Assert.Empty(Stored);
			}
			finally
			{
				try { P?.Kill(); } catch (InvalidOperationException) { }
				S.Active = false;
			}
		}

		/// OpenSSH's sftp gets and puts files through the SFTP subsystem handler of the server engine.
		[Fact]
		public void SftpSubsystemOverOpenSSH()
		{
			string D = Sshd.Temp("sub"), Root = Directory.CreateDirectory(D + "/root").FullName;
			File.WriteAllText(Root + "/hello.txt", new string('h', 70000));
			TElSSHKey Host = Key(D, "host", "dsa"), User = Key(D, "user", "ecdsa");
			var L = new TcpListener(IPAddress.Loopback, 0);
			L.Start();
			var S = new OpenedServer { KeyStorage = Keys.Of(Host) };
			S.OnAuthPublicKey += (object o, string u, TElSSHKey k, ref bool a) => a = k.FingerprintSHA256String == User.FingerprintSHA256String;
			S.AllowedSubsystems.Add("sftp");
			OpenedSftpHandler.Root = Root;
			S.OnOpenSubsystem += (o, c, Name) => new SBSSHHandlers.TElSSHSubsystemThread(new OpenedSftpHandler(c), c, false);
			Serve(L, S);
			File.WriteAllText(D + "/batch", "get hello.txt " + D + "/got.txt\nput " + D + "/got.txt back.txt\n");
			string Out = Ssh(((IPEndPoint)L.LocalEndpoint).Port, "-b " + D + "/batch -i " + D + "/user alice@127.0.0.1", null, "sftp");
			L.Stop();
			Assert.True(Out.Contains("|exit=0"), Out);
			Assert.Equal(70000, new FileInfo(Root + "/back.txt").Length);
		}
	}
}
