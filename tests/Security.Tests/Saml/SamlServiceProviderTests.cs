using System;
using System.Collections.Generic;
using System.Text;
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

		/// The IdP's certificate is given as the SP's copy of it (its setter copies behind Clone's
		/// check), and the SP checks the response's signature past the XML verifier's checks.
		static TElSAMLServiceProvider NewSP(string Root, string IdP, SBXMLSAMLCommon.TElMemorySessionManager Sessions, SBX509.TElX509Certificate IdPCert)
		{
			var sp = new TElSAMLServiceProvider { FIDPSigningCertificate = IdPCert, FLicensedHandlers = true };
			sp.URL = Root;
			sp.SessionManager = Sessions;
			sp.ProtectedResources.Add("/private/report.txt");
			sp.AddIDPSingleSignOnService(new TElSAMLEndpoint { Binding = 8, Location = IdP });
			sp.OnResourceOpen += (object o, string url, ref object handle) => handle = new System.IO.MemoryStream(Encoding.ASCII.GetBytes("report for " + url));
			sp.OnResourceRead += (object o, object handle, ref byte[] buf, ref int size) => size = ((System.IO.Stream)handle).Read(buf, 0, size);
			sp.OnResourceClose += (o, handle) => ((System.IO.Stream)handle).Dispose();
			return sp;
		}

		/// The IdP's answer to an AuthnRequest in the Redirect binding: a Response with an assertion
		/// about alice, signed with the IdP's key, posted to the request's ACS.
		static string IdPAnswer(string RequestURL, SBX509.TElX509Certificate IdPCert)
		{
			var binding = new TElSAMLRedirectBinding();
			var request = new SBXMLSAMLProtocol.TElSAMLAuthnRequestElement();
			var doc = new SBXMLCore.TElXMLDOMDocument();
			doc.LoadFromStream(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(binding.LoadRequest(RequestURL))));
			request.LoadFromXML(doc.DocumentElement);
			var resp = new SBXMLSAMLProtocol.TElSAMLResponseElement { ID = "_resp1", Version = "2.0", IssueInstant = DateTime.UtcNow, InResponseTo = request.ID, Destination = request.AssertionConsumerServiceURL };
			resp.Status = new SBXMLSAMLProtocol.TElSAMLStatusElement();
			resp.Status.StatusCode = new SBXMLSAMLProtocol.TElSAMLStatusCodeElement { Value = "urn:oasis:names:tc:SAML:2.0:status:Success" };
			var assertion = new SBXMLSAMLCore.TElSAMLAssertionElement { ID = "_a1", Version = "2.0", IssueInstant = DateTime.UtcNow };
			assertion.Issuer = new SBXMLSAMLCore.TElSAMLIssuerElement { Value = "http://idp.test" };
			assertion.Subject = new SBXMLSAMLCore.TElSAMLSubjectElement { ID = new SBXMLSAMLCore.TElSAMLNameIDElement { Value = "alice" } };
			resp.AddAssertion(assertion);
			resp.Handler = new SBXMLSAMLCore.TElSAMLSignatureHandler { Certificate = IdPCert, FLicensed = true };
			resp.Signed = true;
			var outDoc = SamlSecurityTests.Load(SamlSecurityTests.Unkeyed(SamlSecurityTests.Save(resp)));
			return new TElSAMLPOSTBinding { URL = request.AssertionConsumerServiceURL, RelayState = binding.RelayState }.SaveResponse(outDoc);
		}

		// A browser-like client (the HTTPS client with a SAML adapter) asks the
		// SP for a protected resource; the SP redirects it to the IdP with an AuthnRequest, the IdP's
		// signed Response is posted to the SP's ACS, and the SP checks it with the IdP's certificate,
		// accepts it and supplies the resource
		[Fact]
		public void ServiceProviderSignsOnThroughTheIdPAndSuppliesTheResource()
		{
			int port = Loopback.FreePort(), idpPort = Loopback.FreePort();
			string root = "http://127.0.0.1:" + port, idp = "http://127.0.0.1:" + idpPort + "/idp/sso";
			var sessions = new SBXMLSAMLCommon.TElMemorySessionManager();
			Security.Tests.XmlSec.XadesTests.CertKey(out var idpCert, out _);
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			var idpListener = Loopback.Serve(idpPort, ctx =>
			{
				byte[] b = Encoding.UTF8.GetBytes(IdPAnswer(ctx.Request.Url.AbsoluteUri, idpCert));
				ctx.Response.ContentType = "text/html";
				ctx.Response.ContentLength64 = b.Length;
				ctx.Response.OutputStream.Write(b, 0, b.Length);
				ctx.Response.Close();
			});
			try
			{
				var servers = new List<Thread>();
				for (int i = 0; i < 3; i++)
					servers.Add(Serve(listener, NewSP(root, idp, sessions, idpCert)));
				var adapter = new SBXMLSAMLCommon.TElSAMLAdapter();
				adapter.SAMLSettings.Enabled = true;
				var client = new TElHTTPSClient { SAMLAdapter = adapter, SocketTimeout = 5000 };
				// the browser's cookie jar
				var cookies = new Dictionary<string, string>();
				client.OnRedirection += (object s, string old, ref string url, ref bool allow) =>
				{
					for (int i = 0; i < client.ResponseHeaders.Count; i++)
					{
						string h = client.ResponseHeaders.get_Strings(i);
						if (h.StartsWith("Set-Cookie:", StringComparison.OrdinalIgnoreCase))
						{
							string c = h.Substring(11).Split(';')[0].Trim();
							cookies[c.Substring(0, c.IndexOf('='))] = c;
						}
					}
					client.RequestHeaders.Clear();
					if (cookies.Count > 0)
						client.RequestHeaders.Add("Cookie: " + string.Join("; ", cookies.Values));
				};
				var output = new System.IO.MemoryStream();
				client.OutputStream = output;
				Assert.Equal(200, client.Get(root + "/private/report.txt"));
				Assert.Equal("report for /private/report.txt", Encoding.ASCII.GetString(output.ToArray()));
				Assert.True(cookies.ContainsKey("SBBSESSION"));
				Assert.Equal(1, adapter.SAMLSettings.State);
				client.Close(true);
				// the SP's request handling starts behind the licence check
				bool accepted = false;
				Assert.Throws<SBUtils.EElLicenseError>(() => NewSP(root, idp, sessions, idpCert).ProcessHeaders(new TElHTTPServerRequestParams(), ref accepted));
			}
			finally
			{
				listener.Stop();
				idpListener.Close();
			}
		}
	}
}
