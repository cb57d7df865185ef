using System.Net;
using System.Net.Sockets;
using System.Threading;
using SBSocket;
using Xunit;

namespace Security.Tests.Core
{
	public class SocketTests
	{
		static TElSocket Listen()
		{
			TElSocket L = new TElSocket();
			L.ListenBinding.LocalIntfAddress = "127.0.0.1";
			Assert.Equal(0, L.Bind());
			Assert.Equal(0, L.Listen());
			return L;
		}

		static void Exchange(TElSocket Client, TElSocket Server)
		{
			int N = 0;
			Assert.Equal(0, Client.Send(new byte[] { 1, 2, 3 }, 0, 3, ref N));
			Assert.Equal(3, N);
			Assert.True(Server.CanReceive(2000));
			byte[] Buf = null;
			Assert.Equal(0, Server.Receive(ref Buf, 16, ref N));
			Assert.Equal(3, N);
			Assert.Equal(3, Buf[2]);
		}

		[Fact]
		public void ConnectsDirectlyAndThroughSocks5()
		{
			TElSocket L = Listen();
			TElSocket C = new TElSocket { Address = "127.0.0.1", Port = L.BoundPort };
			Assert.Equal(0, C.Connect(2000));
			TElSocket S = null;
			Assert.Equal(0, L.Accept(2000, ref S));
			Assert.Equal(TSBSocketState.ssConnected, S.State);
			Exchange(C, S);
			C.Close(false);
			int N = 0;
			byte[] Buf = null;
			Assert.True(S.CanReceive(2000));
			Assert.Equal(0, S.Receive(ref Buf, 16, ref N));
			Assert.Equal(0, N); // the peer has closed

			// a SOCKS 5 server that takes no authentication and relays one connection
			TcpListener Proxy = new TcpListener(IPAddress.Loopback, 0);
			Proxy.Start();
			Thread T = new Thread(() =>
			{
				using (TcpClient In = Proxy.AcceptTcpClient())
				{
					NetworkStream P = In.GetStream();
					byte[] H = new byte[3];
					P.Read(H, 0, 3);
					P.Write(new byte[] { 5, 0 }, 0, 2);
					byte[] Req = new byte[10];
					int R = 0;
					while (R < 10)
						R += P.Read(Req, R, 10 - R);
					using (TcpClient Out = new TcpClient())
					{
						Out.Connect(new IPAddress(new byte[] { Req[4], Req[5], Req[6], Req[7] }), (Req[8] << 8) | Req[9]);
						P.Write(new byte[] { 5, 0, 0, 1, 127, 0, 0, 1, 0, 0 }, 0, 10);
						byte[] D = new byte[3];
						R = 0;
						while (R < 3)
							R += P.Read(D, R, 3 - R);
						Out.GetStream().Write(D, 0, 3);
						Thread.Sleep(500);
					}
				}
			});
			T.Start();
			TElSocket V = new TElSocket { Address = "127.0.0.1", Port = L.BoundPort, UseSocks = true, SocksServer = "127.0.0.1", SocksPort = ((IPEndPoint)Proxy.LocalEndpoint).Port };
			Assert.Equal(0, V.Connect(2000));
			Assert.Equal(0, V.ProxyResult);
			TElSocket S2 = null;
			Assert.Equal(0, L.Accept(2000, ref S2));
			Exchange(V, S2);
			T.Join();
			Proxy.Stop();
			L.Close(true);
			Assert.Equal(TElSocket.SB_SOCKET_ERROR_STATE, L.Accept(0, ref S2)); // closed: not listening
		}
	}
}
