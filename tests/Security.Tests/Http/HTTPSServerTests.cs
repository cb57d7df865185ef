using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using SBHTTPSClient;
using SBHTTPSServer;
using SBSSLClient;
using SBSSLCommon;
using SBUtils;
using SBWebSocketCommon;
using Security.Tests.Tls;
using Security.Tests.X509;
using Xunit;

namespace Security.Tests.Http
{
	/// The HTTP server (051) that parts 047, 065 and 066 run over.
	public class HTTPSServerTests
	{
		/// <summary>
		/// An HTTP server on a loopback socket, one connection after another, answering with
		/// "METHOD URL user body"; paths under /secret need the password "wonderland" of alice.
		/// </summary>
		static TcpListener Serve(int Port, bool Ssl, string CertDir)
		{
			var l = new TcpListener(IPAddress.Loopback, Port);
			l.Start();
			var certs = Ssl && CertDir != null ? TlsPeers.ServerCertificate(CertDir, "rsa") : null;
			new Thread(() =>
			{
				while (true)
				{
					Socket sock;
					try { sock = l.AcceptSocket(); } catch (Exception) { return; }
					var h = new TElHTTPSServer();
					h.SSLMode = Ssl;
					h.CertStorage = certs;
					if (Ssl && certs == null)
						TlsPeers.Only(h.SSLServer, TlsPeers.ADH_AES128_GCM);
					h.OnSend += (o, b) => { try { sock.Send(b); } catch (SocketException) { } };
					h.OnReceive += (object o, ref byte[] b, int m, out int w) => { try { w = sock.Receive(b, 0, m, SocketFlags.None); } catch (SocketException) { w = 0; } };
					var body = new MemoryStream();
					h.OnRequestHeadersReceived += (object o, TElHTTPServerRequestParams r, ref bool acc) => { body.SetLength(0); r.RequireAuth = r.URL.StartsWith("/secret"); };
					h.OnGetUserPassword += (object o, TElHTTPServerRequestParams r, ref string pw, ref bool acc) => { acc = r.Username == "alice"; pw = "wonderland"; };
					h.OnData += (o, b) => body.Write(b, 0, b.Length);
					h.OnRequestBodyReceived += (o, r) =>
					{
						var resp = new TElHTTPServerResponseParams();
						resp.UseChunkedTransfer = true;
						resp.ContentType = "text/plain";
						h.SendResponseHeaders(r, resp);
						byte[] d = Encoding.UTF8.GetBytes(r.Method + " " + r.URL + " " + r.Username + " " + Encoding.UTF8.GetString(body.ToArray()));
						h.SendResponseData(d, 0, d.Length);
						h.ResponseComplete();
					};
					h.Open();
					while (h.Active && sock.Poll(5000000, SelectMode.SelectRead) && sock.Available > 0)
						h.DataAvailable();
					sock.Close();
				}
			}) { IsBackground = true }.Start();
			return l;
		}

		static string Curl(string Args)
		{
			var p = Process.Start(new ProcessStartInfo("curl", "-s -m 10 " + Args) { UseShellExecute = false, RedirectStandardOutput = true });
			if (!p.WaitForExit(15000))
				p.Kill();
			return p.StandardOutput.ReadToEnd();
		}

		[Fact]
		public void PlainServerAnswersTheHttpClientWithBodiesAndBasicAuthentication()
		{
			int port = Loopback.FreePort();
			var l = Serve(port, false, null);
			try
			{
				var c = new TElHTTPSClient();
				c.OutputStream = new MemoryStream();
				Assert.Equal(200, c.Post("http://127.0.0.1:" + port + "/form", "a=1&b=2"));
				Assert.Equal("hmPost /form  a=1&b=2", Encoding.UTF8.GetString(((MemoryStream)c.OutputStream).ToArray()));

				c.OutputStream = new MemoryStream();
				Assert.Equal(401, c.Get("http://127.0.0.1:" + port + "/secret/x"));
				c.RequestParameters.Username = "alice";
				c.RequestParameters.Password = "wonderland";
				Assert.Equal(200, c.Get("http://127.0.0.1:" + port + "/secret/x"));
				Assert.Equal("hmGet /secret/x alice ", Encoding.UTF8.GetString(((MemoryStream)c.OutputStream).ToArray()));
			}
			finally
			{
				l.Stop();
			}
		}

		[Fact]
		public void DigestAndTlsRequestsFromCurl()
		{
			int port = Loopback.FreePort(), tlsPort = Loopback.FreePort();
			var l = Serve(port, false, null);
			var t = Serve(tlsPort, true, Behind.TempDir());
			try
			{
				Assert.Equal("hmGet /secret/d alice ", Curl("--digest -u alice:wonderland http://127.0.0.1:" + port + "/secret/d"));
				Assert.Equal("", Curl("--digest -u alice:wrong http://127.0.0.1:" + port + "/secret/d"));
				Assert.Equal("hmPut /up  chunked", Curl("-k -X PUT -H \"Transfer-Encoding: chunked\" -d chunked https://127.0.0.1:" + tlsPort + "/up"));
			}
			finally
			{
				l.Stop();
				t.Stop();
			}
		}

		/// <summary>The HTTP client with an anonymous suite (a certified server stops at the certificate licence check).</summary>
		class AnonymousTlsClient : TElHTTPSClient
		{
			protected internal override TElSSLClient CreateSSLClient()
			{
				var c = base.CreateSSLClient();
				TlsPeers.Only(c, TlsPeers.ADH_AES128_GCM);
				return c;
			}
		}

		[Fact]
		public void HttpsClientRunsOverTheTlsClient()
		{
			int anonPort = Loopback.FreePort(), certPort = Loopback.FreePort();
			var a = Serve(anonPort, true, null);
			var t = Serve(certPort, true, Behind.TempDir());
			try
			{
				var c = new AnonymousTlsClient();
				c.OutputStream = new MemoryStream();
				Assert.Equal(200, c.Post("https://127.0.0.1:" + anonPort + "/tls", "over tls"));
				Assert.Equal("hmPost /tls  over tls", Encoding.UTF8.GetString(((MemoryStream)c.OutputStream).ToArray()));
				c.OutputStream = new MemoryStream();
				Assert.Equal(200, c.Get("https://127.0.0.1:" + anonPort + "/again"));
				Assert.Equal("hmGet /again  ", Encoding.UTF8.GetString(((MemoryStream)c.OutputStream).ToArray()));
				Assert.Throws<EElLicenseError>(() => new TElHTTPSClient().Get("https://127.0.0.1:" + certPort + "/"));
			}
			finally
			{
				a.Stop();
				t.Stop();
			}
		}

		[Fact]
		public void DigestCredentialsOfRfc2617()
		{
			var d = new TElDigestAuth();
			d.Init("username=\"Mufasa\", realm=\"testrealm@host.com\", nonce=\"dcd98b7102dd2f0e8b11d0f600bfb0c093\", uri=\"/dir/index.html\", " +
				"qop=auth, nc=00000001, cnonce=\"0a4f113b\", response=\"6629fae49393a05397450978507c4ef1\", opaque=\"5ccc069c403ebaf9f0171e9517f40e41\"");
			d.RequestMethod = "GET";
			Assert.Equal("Mufasa", d.UserName);
			Assert.Equal(d.Response, d.CalcHash(TElDigestAuth.CalcHA1("Mufasa", "testrealm@host.com", "Circle Of Life")));
			Assert.NotEqual(d.Response, d.CalcHash(TElDigestAuth.CalcHA1("Mufasa", "testrealm@host.com", "Circle of Life")));
		}

		/// <summary>A client frame (masked, RFC 6455 5.3).</summary>
		static byte[] Frame(int OpCode, string Text)
		{
			byte[] d = Encoding.UTF8.GetBytes(Text);
			byte[] f = new byte[6 + d.Length];
			f[0] = (byte)(0x80 | OpCode);
			f[1] = (byte)(0x80 | d.Length);
			byte[] key = { 1, 2, 3, 4 };
			Array.Copy(key, 0, f, 2, 4);
			for (int i = 0; i < d.Length; i++)
				f[6 + i] = (byte)(d[i] ^ key[i & 3]);
			return f;
		}

		[Fact]
		public void WebSocketUpgradeOverTlsAndMessagesBehindTheLicenceCheck()
		{
			var h = new TElHTTPSServer();
			var c = new TElSSLClient();
			TlsPeers.Only(h.SSLServer, TlsPeers.ADH_AES128_GCM);
			TlsPeers.Only(c, TlsPeers.ADH_AES128_GCM);
			var ab = new Queue<byte>();
			var ba = new Queue<byte>();
			h.OnSend += (o, b) => { foreach (var x in b) ba.Enqueue(x); };
			h.OnReceive += (object o, ref byte[] b, int m, out int w) => { w = 0; while (ab.Count > 0 && w < m) b[w++] = ab.Dequeue(); };
			c.OnSend += (o, b) => { foreach (var x in b) ab.Enqueue(x); };
			c.OnReceive += (object o, ref byte[] b, int m, out int w) => { w = 0; while (ba.Count > 0 && w < m) b[w++] = ba.Dequeue(); };
			var fromServer = new MemoryStream();
			c.OnData += (o, b) => fromServer.Write(b, 0, b.Length);
			SBWebSocketServer.TElWebSocketServer ws = null;
			string received = null;
			h.OnWebSocketConnectionEstablished += (o, w) =>
			{
				ws = w;
				w.OnMessageReceived += (x, m) => { received = m.Text; w.SendText("echo:" + m.Text); };
			};
			Action pump = () => { for (int i = 0; i < 30 && (ab.Count > 0 || ba.Count > 0); i++) { if (ab.Count > 0) h.DataAvailable(); if (ba.Count > 0) c.DataAvailable(); } };
			h.Open();
			c.Open();
			pump();
			c.SendText("GET /chat HTTP/1.1\r\nHost: x\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
			pump();
			string head = Encoding.ASCII.GetString(fromServer.ToArray());
			Assert.StartsWith("HTTP/1.1 101 Switching Protocols", head);
			Assert.Contains("Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=", head);
			Assert.NotNull(ws);

			c.SendData(Frame(1, "hi"));
			Assert.Throws<EElLicenseError>(() => pump());

			// what TElWebSocketServer.ProcessMsg does after its check
			var m2 = typeof(TElWebSocketBase).GetMethod("ProcessMsg", BindingFlags.NonPublic | BindingFlags.Instance);
			var dm = new DynamicMethod("BaseProcessMsg", null, new[] { typeof(TElWebSocketBase), typeof(TElWebSocketMessage) }, typeof(TElWebSocketBase).Module, true);
			var il = dm.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Call, m2);
			il.Emit(OpCodes.Ret);
			var process = (Action<TElWebSocketBase, TElWebSocketMessage>)dm.CreateDelegate(typeof(Action<TElWebSocketBase, TElWebSocketMessage>));
			fromServer.SetLength(0);
			process(ws, new TElWebSocketMessage { OpCode = TElWebSocketMessage.opText, Final = false, Mask = true, Text = "h" });
			process(ws, new TElWebSocketMessage { OpCode = TElWebSocketMessage.opContinuation, Final = true, Mask = true, Text = "i" });
			process(ws, new TElWebSocketMessage { OpCode = TElWebSocketMessage.opPing, Mask = true, Text = "p" });
			pump();
			Assert.Equal("hi", received);
			// the server's frames are not masked: text "echo:hi", then the pong
			Assert.Equal(new byte[] { 0x81, 7 }, new[] { fromServer.ToArray()[0], fromServer.ToArray()[1] });
			Assert.Equal("echo:hi", Encoding.UTF8.GetString(fromServer.ToArray(), 2, 7));
			Assert.Equal(new byte[] { 0x8A, 1, (byte)'p' }, new[] { fromServer.ToArray()[9], fromServer.ToArray()[10], fromServer.ToArray()[11] });
		}
	}
}
