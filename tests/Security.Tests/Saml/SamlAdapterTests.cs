using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using SBHTTPSClient;
using SBXMLCore;
using SBXMLSAMLBind;
using SBXMLSAMLCommon;
using SBXMLSAMLProtocol;
using Security.Tests.Http;
using Xunit;

namespace Security.Tests.Saml
{
	public class SamlAdapterTests
	{
		/// An auto-posting page of the POST binding that carries Element to URL.
		static string Form(TElSAMLRequestAbstractType Element, string URL)
		{
			var doc = new TElXMLDOMDocument();
			doc.AppendChild(Element.SaveToXML(doc, null));
			return new TElSAMLPOSTBinding { URL = URL, RelayState = "/sp/resource" }.SaveRequest(doc);
		}

		static string Form(TElSAMLStatusResponseType Element, string URL)
		{
			var doc = new TElXMLDOMDocument();
			doc.AppendChild(Element.SaveToXML(doc, null));
			return new TElSAMLPOSTBinding { URL = URL, RelayState = "/sp/resource" }.SaveResponse(doc);
		}

		static void Answer(HttpListenerContext Ctx, int Code, string Body)
		{
			byte[] b = Encoding.UTF8.GetBytes(Body);
			Ctx.Response.StatusCode = Code;
			Ctx.Response.ContentType = "text/html";
			Ctx.Response.ContentLength64 = b.Length;
			Ctx.Response.OutputStream.Write(b, 0, b.Length);
			Ctx.Response.Close();
		}

		static Dictionary<string, string> FormFields(HttpListenerContext Ctx)
		{
			var fields = new Dictionary<string, string>();
			string body = new StreamReader(Ctx.Request.InputStream).ReadToEnd();
			foreach (string pair in body.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
					fields[Uri.UnescapeDataString(pair.Substring(0, eq).Replace('+', ' '))] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
			}
			return fields;
		}

		// The HTTPS client with a SAML adapter follows web SSO by itself: the SP's page posts
		// an AuthnRequest on to the IdP, the IdP's login form is answered with the credentials the
		// challenge handler gives, and the IdP's SAMLResponse is posted on to the SP's ACS
		[Fact]
		public void AdapterCarriesTheClientThroughWebSSO()
		{
			int port = Loopback.FreePort();
			string root = "http://127.0.0.1:" + port;
			var seen = new List<string>();
			var listener = Loopback.Serve(port, ctx =>
			{
				string path = ctx.Request.Url.AbsolutePath;
				lock (seen) seen.Add(ctx.Request.HttpMethod + " " + path);
				if (path == "/sp/resource")
				{
					var req = new TElSAMLAuthnRequestElement { ID = "_req1", Version = "2.0", IssueInstant = DateTime.UtcNow, AssertionConsumerServiceURL = root + "/sp/acs" };
					Answer(ctx, 200, Form(req, root + "/idp/sso"));
				}
				else if (path == "/idp/sso")
				{
					string xml = Encoding.UTF8.GetString(Convert.FromBase64String(FormFields(ctx)["SAMLRequest"]));
					Answer(ctx, xml.Contains("_req1") ? 200 : 400, "<html><body>Login please</body></html>");
				}
				else if (path == "/idp/login")
				{
					var f = FormFields(ctx);
					if (f["login"] != "alice" || f["password"] != "secret")
					{
						Answer(ctx, 403, "<html><body>denied</body></html>");
						return;
					}
					var resp = new TElSAMLResponseElement { ID = "_resp1", Version = "2.0", IssueInstant = DateTime.UtcNow, InResponseTo = "_req1", Destination = root + "/sp/acs" };
					resp.Status = new SBXMLSAMLProtocol.TElSAMLStatusElement();
					resp.Status.StatusCode = new TElSAMLStatusCodeElement { Value = "urn:oasis:names:tc:SAML:2.0:status:Success" };
					Answer(ctx, 200, Form(resp, root + "/sp/acs"));
				}
				else if (path == "/sp/acs")
				{
					var f = FormFields(ctx);
					string xml = Encoding.UTF8.GetString(Convert.FromBase64String(f["SAMLResponse"]));
					Answer(ctx, 200, xml.Contains("InResponseTo=\"_req1\"") && f["RelayState"] == "/sp/resource" ? "welcome alice" : "bad response");
				}
				else
					Answer(ctx, 404, "");
			});
			try
			{
				var adapter = new TElSAMLAdapter();
				adapter.SAMLSettings.Enabled = true;
				var states = new List<short>();
				adapter.OnSAMLStateChanged += (s, state) => states.Add(state);
				adapter.OnSAMLCredentialsChallenge += (object s, string url, byte[] body, ref string target, SBStringList.TElStringList fields) =>
				{
					target = root + "/idp/login";
					fields.Add("login=alice");
					fields.Add("password=secret");
				};
				var client = new TElHTTPSClient { SAMLAdapter = adapter };
				client.SocketTimeout = 5000;
				var output = new MemoryStream();
				client.OutputStream = output;
				Assert.Equal(200, client.Get(root + "/sp/resource"));
				Assert.Equal("welcome alice", Encoding.UTF8.GetString(output.ToArray()));
				Assert.Equal(new[] { "GET /sp/resource", "POST /idp/sso", "POST /idp/login", "POST /sp/acs" }, seen.ToArray());
				Assert.Equal(new short[] { 2, 3, 4, 5, 6, 7 }, states.ToArray());
				Assert.Equal(1, adapter.SAMLSettings.State);
			}
			finally
			{
				listener.Close();
			}
		}
	}
}
