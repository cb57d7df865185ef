using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SBHTTPSClient;
using SBHTTPSServer;
using SBSAMLServiceProvider;
using SBXMLSAMLBind;
using SBXMLSAMLMetadata;
using Security.Tests.Http;
using Xunit;

namespace Security.Tests.Saml
{
	public class SamlServiceProviderTests
	{
		/// The service provider on one loopback connection, its request handling entered after the
		/// licence check in ProcessHeaders.
		static Thread Serve(TcpListener Listener, TElSAMLServiceProvider SP)
		{
			var t = new Thread(() =>
			{
				Socket sock;
				try { sock = Listener.AcceptSocket(); } catch (Exception) { return; }
				sock.ReceiveTimeout = 5000;
				SP.FHTTPSServer.OnRequestHeadersReceived -= SP.DoRequestHeadersReceived;
				SP.FHTTPSServer.OnRequestHeadersReceived += (object o, TElHTTPServerRequestParams r, ref bool acc) => SP.ProcessHeadersLicensed(r, ref acc);
				SP.OnSend += (o, b) => { try { sock.Send(b); } catch (SocketException) { } };
				SP.OnReceive += (object o, ref byte[] b, int m, out int w) => { try { w = sock.Receive(b, 0, m, SocketFlags.None); } catch (SocketException) { w = 0; } };
				SP.Open();
				while (SP.Active && sock.Poll(5000000, SelectMode.SelectRead) && sock.Available > 0)
					SP.DataAvailable();
				sock.Close();
			}) { IsBackground = true };
			t.Start();
			return t;
		}

		// J066.1: a request for a protected resource without a session is sent on to the IdP's
		// single sign-on service with an AuthnRequest in the Redirect binding, naming the SP's ACS
		[Fact]
		public void ProtectedResourceRedirectsToTheIdPWithAnAuthnRequest()
		{
			int port = Loopback.FreePort();
			string root = "http://127.0.0.1:" + port;
			var sp = new TElSAMLServiceProvider();
			sp.URL = root;
			sp.SessionManager = new SBXMLSAMLCommon.TElMemorySessionManager();
			sp.ProtectedResources.Add("/private/report.txt");
			sp.AddIDPSingleSignOnService(new TElSAMLEndpoint { Binding = 8, Location = "http://127.0.0.1:1/idp/sso" });
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			try
			{
				Thread server = Serve(listener, sp);
				var client = new TElHTTPSClient();
				client.SocketTimeout = 5000;
				string target = null;
				client.OnRedirection += (object s, string old, ref string url, ref bool allow) => { target = url; allow = false; };
				Assert.Equal(302, client.Get(root + "/private/report.txt"));
				client.Close(true);
				Assert.True(server.Join(10000));
				Assert.StartsWith("http://127.0.0.1:1/idp/sso?SAMLRequest=", target);
				var binding = new TElSAMLRedirectBinding();
				string xml = binding.LoadRequest(target);
				Assert.Contains("AuthnRequest", xml);
				Assert.Contains("AssertionConsumerServiceURL=\"" + root + "/sp/AssertionConsumerService\"", xml);
				Assert.Equal(root + "/private/report.txt", binding.RelayState);
			}
			finally
			{
				listener.Stop();
			}
		}
	}
}
