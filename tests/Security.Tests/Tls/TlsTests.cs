using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SBDTLSServer;
using SBSSLClient;
using SBSSLCommon;
using SBSSLServer;
using SBUtils;
using Security.Tests.Http;
using Security.Tests.X509;
using Xunit;
using static Security.Tests.Tls.TlsPeers;

namespace Security.Tests.Tls
{
	/// The engine's client and server with each other and
	/// with openssl; the record and handshake checks they rest on.
	public class TlsTests
	{
		[Fact]
		public void ClientAndServerHandshakeExchangeDataAndCloseInMemory()
		{
			var c = new TElSSLClient();
			var s = new TElSSLServer();
			Only(c, ADH_AES128_GCM);
			Only(s, ADH_AES128_GCM);
			var ab = new Queue<byte>();
			var ba = new Queue<byte>();
			Join(c, s, ab, ba);
			string atServer = "", atClient = "";
			TSBCloseReason? closed = null;
			s.OnData += (o, b) => { atServer += Encoding.ASCII.GetString(b); if (atServer.EndsWith("ping")) s.SendText("pong"); };
			c.OnData += (o, b) => atClient += Encoding.ASCII.GetString(b);
			s.OnCloseConnection += (o, r) => closed = r;
			s.Open();
			c.Open();
			Pump(c, s, ab, ba);
			Assert.True(c.Active);
			Assert.True(s.Active);
			Assert.Equal(16, c.CurrentVersion);
			Assert.Equal(ADH_AES128_GCM, s.ConnectionInfo.Ciphersuite);

			c.SendData(new byte[40000]);
			c.SendText("ping");
			Pump(c, s, ab, ba);
			Assert.Equal(40004, atServer.Length);
			Assert.EndsWith("ping", atServer);
			Assert.Equal("pong", atClient);

			c.Close(false);
			Pump(c, s, ab, ba);
			Assert.Equal(TSBCloseReason.crClose, closed);
			Assert.False(s.Active);
		}

		[Theory]
		[InlineData("rsa", "AES128-SHA256", 0)]
		[InlineData("ec", "ECDHE-ECDSA-AES256-GCM-SHA384", 29)] // openssl offers X25519 first
		public void ServerWithCertificateAnswersOpenSslClient(string kind, string cipher, int curve)
		{
			string dir = Behind.TempDir();
			var s = new TElSSLServer();
			s.CertStorage = ServerCertificate(dir, kind);
			int port = Loopback.FreePort();
			var l = new TcpListener(IPAddress.Loopback, port);
			l.Start();
			var p = Start("s_client -connect 127.0.0.1:" + port + " -tls1_2 -cipher " + cipher, dir);
			var sock = l.AcceptSocket();
			l.Stop();
			string got = "";
			Attach(s, sock);
			s.OnData += (o, b) => { got += Encoding.ASCII.GetString(b); s.SendText("pong\n"); };
			s.Open();
			p.StandardInput.WriteLine("ping");
			Run(s, sock, () => got.Length > 0);
			Run(s, sock, () => false, 1);
			sock.Close();
			string output = Finish(p);
			Assert.Equal("ping\n", got);
			Assert.Contains("Cipher is " + cipher, output);
			Assert.Contains("pong", output);
			Assert.Equal(curve, s.ConnectionInfo.NamedECCurve);
		}

		[Fact]
		public void ClientTalksToOpenSslServer()
		{
			string dir = Behind.TempDir();
			int port = Loopback.FreePort();
			var p = Start("s_server -nocert -rev -naccept 1 -accept " + port + " -cipher ADH-AES128-SHA256:@SECLEVEL=0", dir);
			try
			{
				var sock = Connect(port);
				var c = new TElSSLClient();
				Only(c, ADH_AES128_SHA256);
				Attach(c, sock);
				string got = "";
				c.OnData += (o, b) => got += Encoding.ASCII.GetString(b);
				c.OnOpenConnection += o => c.SendText("hello\n");
				c.Open();
				Run(c, sock, () => got.Contains("\n"));
				Assert.Equal("olleh\n", got);
				Assert.Equal(ADH_AES128_SHA256, c.ConnectionInfo.Ciphersuite);
				sock.Close();
			}
			finally
			{
				try { p.Kill(); } catch (SystemException) { } // it may have ended on its own (Mono: InvalidOperationException or Win32Exception)
			}
		}

		[Fact]
		public void FallbackConnectionIsRefusedByOpenSslServerThatCanDoMore()
		{
			string dir = Behind.TempDir();
			int port = Loopback.FreePort();
			var p = Start("s_server -nocert -naccept 1 -accept " + port + " -cipher ADH-AES128-SHA:@SECLEVEL=0", dir);
			try
			{
				var sock = Connect(port);
				var c = new TElSSLClient();
				Only(c, ADH_AES128_SHA);
				c.Versions = 4;
				c.Extensions.FallbackConnection = true;
				Attach(c, sock);
				int alert = 0;
				c.OnError += (o, e, fatal, remote) => { if (remote) alert = e; };
				c.Open();
				Run(c, sock, () => c.Active || alert != 0);
				// TLS_FALLBACK_SCSV (RFC 7507) in a TLS 1.0 hello to a server that can do TLS 1.2
				Assert.Equal(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adInappropriateFallback), alert);
				sock.Close();
			}
			finally
			{
				try { p.Kill(); } catch (SystemException) { } // it may have ended on its own (Mono: InvalidOperationException or Win32Exception)
			}
		}

		[Fact]
		public void ClientStopsAtTheCertificateLicenceCheck()
		{
			string dir = Behind.TempDir();
			Behind.OpenSsl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=localhost");
			int port = Loopback.FreePort();
			var p = Start("s_server -cert c.pem -key k.pem -naccept 1 -accept " + port, dir);
			try
			{
				var sock = Connect(port);
				var c = new TElSSLClient();
				Attach(c, sock);
				c.Open();
				Assert.Throws<EElLicenseError>(() => Run(c, sock, () => c.Active));
				sock.Close();
			}
			finally
			{
				try { p.Kill(); } catch (SystemException) { } // it may have ended on its own (Mono: InvalidOperationException or Win32Exception)
			}
		}

		[Fact]
		public void DtlsFactoryAndServerAnswerOpenSslClient()
		{
			string dir = Behind.TempDir();
			var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			int port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
			IPEndPoint peer = null;
			var f = new TElDTLSServerFactory();
			TElDTLSServer srv = null;
			byte[] pending = null;
			string got = "";
			int created = 0;
			// a late retransmission may come after the socket is closed: it goes nowhere
			Action<byte[]> send = b => { try { udp.Send(b, b.Length, peer); } catch (ObjectDisposedException) { } };
			f.OnSend += (o, b, id) => send(b);
			f.OnServerCreated += (o, s, id) =>
			{
				srv = s;
				created++;
				Only(s, ADH_AES128_GCM);
				s.OnSend += (x, b) => send(b);
				s.OnReceive += (object x, ref byte[] b, int m, out int w) => { w = 0; if (pending != null) { Array.Copy(pending, b, pending.Length); w = pending.Length; pending = null; } };
				s.OnData += (x, b) => { got += Encoding.ASCII.GetString(b); s.SendText("pong\n"); };
			};
			var p = Start("s_client -dtls1_2 -connect 127.0.0.1:" + port + " -cipher ADH-AES128-GCM-SHA256:@SECLEVEL=0", dir);
			p.StandardInput.WriteLine("ping");
			udp.Client.ReceiveTimeout = 300;
			var until = DateTime.Now.AddSeconds(15);
			while (got.Length == 0 && DateTime.Now < until)
			{
				byte[] d;
				try { d = udp.Receive(ref peer); } catch (SocketException) { continue; }
				if (srv == null)
					f.ProcessRequest(d, 0, d.Length, Encoding.ASCII.GetBytes(peer.ToString()));
				else
				{
					pending = d;
					lock (srv) srv.DataAvailable();
				}
			}
			Thread.Sleep(500);
			p.StandardInput.Close();
			string output = Finish(p);
			udp.Close();
			Assert.Equal(1, created);
			Assert.Equal("ping\n", got);
			Assert.Contains("pong", output);
		}

		[Fact]
		public void ClientCurvesExtensionDecidesTheServersCurve()
		{
			var c = new TElSSLClient();
			var s = new TElSSLServer();
			Only(c, AECDH_AES128_SHA);
			Only(s, AECDH_AES128_SHA);
			c.Extensions.ECCurves.SetCurves(24, true);
			c.Extensions.ECCurves.Enabled = true;
			var ab = new Queue<byte>();
			var ba = new Queue<byte>();
			Join(c, s, ab, ba);
			s.Open();
			c.Open();
			Pump(c, s, ab, ba);
			Assert.True(c.Active);
			Assert.True(s.PeerExtensions.ECCurves.Enabled);
			Assert.Equal(24, s.ConnectionInfo.NamedECCurve);
			Assert.True(c.PeerExtensions.RenegotiationInfo.Enabled);
		}

		[Fact]
		public void SuitesGoOutByPriorityAndTheServerPicksByItsOwn()
		{
			var c = new TElSSLClient();
			var s = new TElSSLServer();
			Only(c, ADH_AES128_SHA, ADH_AES128_GCM);
			Only(s, ADH_AES128_SHA, ADH_AES128_GCM);
			c.set_CipherSuitePriorities(ADH_AES128_SHA, 5);
			s.set_CipherSuitePriorities(ADH_AES128_GCM, 5);
			var ab = new Queue<byte>();
			var ba = new Queue<byte>();
			Join(c, s, ab, ba);
			s.Open();
			c.Open();
			byte[] hello = ab.ToArray();
			// record (5), handshake header (4), version, random, empty session id: the suites' length, then the first suite
			Assert.Equal(new byte[] { 0, 4, 0x00, 0x34, 0x00, 0xA6 }, new byte[] { hello[44], hello[45], hello[46], hello[47], hello[48], hello[49] });
			Pump(c, s, ab, ba);
			Assert.Equal(ADH_AES128_GCM, c.ConnectionInfo.Ciphersuite);
		}

		[Fact]
		public void TamperedRecordIsRefusedWithBadRecordMac()
		{
			var c = new TElSSLClient();
			var s = new TElSSLServer();
			Only(c, ADH_AES128_SHA);
			Only(s, ADH_AES128_SHA);
			var ab = new Queue<byte>();
			var ba = new Queue<byte>();
			Join(c, s, ab, ba);
			var errors = new List<int>();
			s.OnError += (o, e, fatal, remote) => errors.Add(e);
			string got = null;
			s.OnData += (o, b) => got = "data";
			s.Open();
			c.Open();
			Pump(c, s, ab, ba);
			c.SendText("secret");
			byte[] rec = ab.ToArray();
			ab.Clear();
			rec[rec.Length - 1] ^= 1;
			foreach (var x in rec) ab.Enqueue(x);
			s.DataAvailable();
			Assert.Null(got);
			Assert.Equal(new[] { SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adBadRecordMac) }, errors.ToArray());
			Assert.False(s.Active);
		}

		[Fact]
		public void DtlsRecordOfAnEpochWithoutCipherIsNotTakenAsDecrypted()
		{
			var c = new TElSSLClient();
			c.FUseDTLS = true;
			c.FTLS1ServerEpoch = 1;
			c.FTLS1LastPacketEpoch = 3;
			byte[] plain = new byte[16];
			int len = 16;
			Assert.False(c.TLS1DecryptRecord(TSSL3ContentType.ctApplicationData, new byte[16], ref plain, ref len));
		}

		[Theory]
		[InlineData(16, 16, ADH_AES128_SHA, ADH_AES128_GCM, TSBAlertDescription.adHandshakeFailure)]
		[InlineData(4, 16, ADH_AES128_SHA, ADH_AES128_SHA, TSBAlertDescription.adProtocolVersion)]
		public void NegotiationFailuresAreReportedToBothSides(short clientVersions, short serverVersions, short clientSuite, short serverSuite, TSBAlertDescription alert)
		{
			var c = new TElSSLClient();
			var s = new TElSSLServer();
			c.Versions = clientVersions;
			s.Versions = serverVersions;
			Only(c, clientSuite);
			Only(s, serverSuite);
			var ab = new Queue<byte>();
			var ba = new Queue<byte>();
			Join(c, s, ab, ba);
			int clientError = 0;
			c.OnError += (o, e, fatal, remote) => { if (remote) clientError = e; };
			s.Open();
			c.Open();
			Pump(c, s, ab, ba);
			Assert.False(c.Active);
			Assert.Equal(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(alert), clientError);
		}
	}
}
