using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SBSSHForwarding;
using SBSSHKeyStorage;
using Xunit;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// Local, dynamic (SOCKS) and remote port forwarding through a test-owned OpenSSH
	/// server to an echo service on loopback.
	/// </summary>
	public class SSHForwardingTests
	{
		/// <summary>Opened the way Open opens it, past its licence check.</summary>
		class Local : TElSSHLocalPortForwarding { public void Start() => InternalOpen(); }
		class Remote : TElSSHRemotePortForwarding { public void Start() => InternalOpen(); }

		/// <summary>An echo service: what a connection sends comes back upper-cased, and "." once it has ended its sending.</summary>
		sealed class Echo : IDisposable
		{
			readonly TcpListener L = new TcpListener(IPAddress.Loopback, 0);
			public int Port => ((IPEndPoint)L.LocalEndpoint).Port;
			public Echo()
			{
				L.Start();
				new Thread(() =>
				{
					try
					{
						while (true)
						{
							var C = L.AcceptTcpClient();
							new Thread(() =>
							{
								var S = C.GetStream();
								byte[] B = new byte[4096];
								int N;
								try { while ((N = S.Read(B, 0, B.Length)) > 0) { byte[] U = Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(B, 0, N).ToUpperInvariant()); S.Write(U, 0, U.Length); } S.WriteByte((byte)'.'); }
								catch (System.IO.IOException) { }
								C.Close();
							}) { IsBackground = true }.Start();
						}
					}
					catch (SocketException) { }
				}) { IsBackground = true }.Start();
			}
			public void Dispose() => L.Stop();
		}

		static string Exchange(int Port, string Text, byte[] Preamble = null, int Answer = 0)
		{
			using (var C = new TcpClient("127.0.0.1", Port))
			{
				var S = C.GetStream();
				S.ReadTimeout = 20000;
				if (Preamble != null)
				{
					S.Write(Preamble, 0, Preamble.Length);
					byte[] A = new byte[Answer];
					for (int Got = 0, N; Got < Answer; Got += N)
						if ((N = S.Read(A, Got, Answer - Got)) == 0)
							throw new System.IO.IOException("closed");
					if (A[1] != 0 && A[1] != 90)
						return "refused " + A[1];
				}
				byte[] B = Encoding.ASCII.GetBytes(Text);
				S.Write(B, 0, B.Length);
				byte[] R = new byte[B.Length];
				for (int Got = 0, N; Got < R.Length; Got += N)
					if ((N = S.Read(R, Got, R.Length - Got)) == 0)
						throw new System.IO.IOException("closed");
				return Encoding.ASCII.GetString(R);
			}
		}

		/// <summary>Sends Text, ends its sending half and reads the answer to its end.</summary>
		static string HalfClosed(int Port, string Text)
		{
			using (var C = new TcpClient("127.0.0.1", Port) { ReceiveTimeout = 20000 })
			{
				C.GetStream().Write(Encoding.ASCII.GetBytes(Text), 0, Text.Length);
				C.Client.Shutdown(SocketShutdown.Send);
				return new System.IO.StreamReader(C.GetStream()).ReadToEnd();
			}
		}

		static T Connect<T>(T F, Sshd Server) where T : TElSSHCustomForwarding
		{
			F.Address = "127.0.0.1";
			F.Port = Server.Port;
			F.Username = Server.User;
			F.KeyStorage = Keys.Of(Server.UserKey());
			F.OnKeyValidate += (object o, TElSSHKey k, ref bool v) => v = true;
			return F;
		}

		[Fact]
		public void OpenIsRefusedWithoutLicence()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElSSHLocalPortForwarding().Open());
		}

		[Fact]
		public void LocalAndDynamicForwarding()
		{
			using (var Server = new Sshd())
			using (var E = new Echo())
			{
				var F = Connect(new Local(), Server);
				var Fixed = new TElSSHForwardingTunnel(F) { ForwardedHost = "127.0.0.1", DestHost = "127.0.0.1", DestPort = E.Port };
				var Socks = new TElSSHForwardingTunnel(F) { ForwardedHost = "127.0.0.1", UseDynamicForwarding = true };
				string Allowed = null;
				F.OnConnectionSocksConnect += (object o, TElSSHForwardedConnection c, string h, int p, ref bool a) => { Allowed = h + ":" + p; a = p == E.Port; };
				int Opened = 0;
				F.OnTunnelOpen += (o, t) => Interlocked.Increment(ref Opened);
				F.Start();
				Assert.True(F.Active);
				Assert.Equal(2, Opened);
				Assert.Equal("HELLO THROUGH SSH", Exchange(Fixed.BoundPort, "hello through ssh"));
				Assert.Equal("HALF CLOSED.", HalfClosed(Fixed.BoundPort, "half closed"));
				byte[] Socks4 = { 4, 1, (byte)(E.Port >> 8), (byte)E.Port, 127, 0, 0, 1, 0 };
				Assert.Equal("VIA SOCKS4", Exchange(Socks.BoundPort, "via socks4", Socks4, 8).Replace("\0", ""));
				Assert.Equal("127.0.0.1:" + E.Port, Allowed);
				byte[] Socks5 = { 5, 1, 0, 5, 1, 0, 3, 9, (byte)'l', (byte)'o', (byte)'c', (byte)'a', (byte)'l', (byte)'h', (byte)'o', (byte)'s', (byte)'t', (byte)(E.Port >> 8), (byte)E.Port };
				Assert.Equal("VIA SOCKS5", Exchange(Socks.BoundPort, "via socks5", Socks5, 12).Substring(0, 10));
				byte[] Denied = { 4, 1, 0, 9, 127, 0, 0, 1, 0 };
				Assert.Equal("refused 91", Exchange(Socks.BoundPort, "x", Denied, 8));
				F.Close();
				Assert.False(F.Active);
				Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", Fixed.BoundPort));
			}
		}

		/// After the far side has ended its sending (EOF), what the near side still sends reaches it.
		[Fact]
		public void FarSideEndsFirst()
		{
			using (var Server = new Sshd())
			{
				var L = new TcpListener(IPAddress.Loopback, 0);
				L.Start();
				var Got = System.Threading.Tasks.Task.Run(() => { using (var C = L.AcceptTcpClient()) { C.GetStream().WriteByte(33); C.Client.Shutdown(SocketShutdown.Send); return new System.IO.StreamReader(C.GetStream()).ReadToEnd(); } });
				var F = Connect(new Local(), Server);
				var T = new TElSSHForwardingTunnel(F) { ForwardedHost = "127.0.0.1", DestHost = "127.0.0.1", DestPort = ((IPEndPoint)L.LocalEndpoint).Port };
				F.Start();
				using (var C = new TcpClient("127.0.0.1", T.BoundPort) { ReceiveTimeout = 20000 })
				{
					Assert.Equal(33, C.GetStream().ReadByte());
					Assert.Equal(-1, C.GetStream().ReadByte());
					C.GetStream().Write(Encoding.ASCII.GetBytes("after its end"), 0, 13);
					C.Client.Shutdown(SocketShutdown.Send);
					Assert.True(Got.Wait(20000));
					Assert.Equal("after its end", Got.Result);
				}
				F.Close();
				L.Stop();
			}
		}

		[Fact]
		public void RemoteForwarding()
		{
			using (var Server = new Sshd())
			using (var E = new Echo())
			{
				var F = Connect(new Remote(), Server);
				int Listen = Sshd.FreePort();
				var T = new TElSSHForwardingTunnel(F) { ForwardedHost = "127.0.0.1", ForwardedPort = Listen, DestHost = "127.0.0.1", DestPort = E.Port };
				var Opened = new ManualResetEvent(false);
				F.OnTunnelOpen += (o, t) => Opened.Set();
				F.Start();
				Assert.True(Opened.WaitOne(20000));
				Assert.Equal(Listen, T.BoundPort);
				Assert.Equal("FROM THE SERVER SIDE", Exchange(Listen, "from the server side"));
				F.Close();
			}
		}

		[Fact]
		public void WrongServerEndsOpen()
		{
			var F = new Local { Address = "127.0.0.1", Port = Sshd.FreePort(), SocketTimeout = 5000 };
			F.OnKeyValidate += (object o, TElSSHKey k, ref bool v) => v = true;
			var Ex = Assert.Throws<EElSSHForwardingError>(() => F.Start());
			Assert.Contains(SBSSHForwarding.__Global.ERROR_SSH_TCP_CONNECTION_FAILED.ToString(), Ex.Message);
			Assert.Throws<EElSSHForwardingError>(() => new Local().Start());
		}
	}
}
