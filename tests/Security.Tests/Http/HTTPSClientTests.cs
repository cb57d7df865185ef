using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using SBHTTPSClient;
using SBOAuth2;
using SBStringList;
using Xunit;

namespace Security.Tests.Http
{
	public class HTTPSClientTests
	{
		static string Body(Stream s) { return Encoding.UTF8.GetString(((MemoryStream)s).ToArray()); }

		[Fact]
		public void PostSendsRequestParametersAndReadsChunkedGzipReply()
		{
			int port = Loopback.FreePort();
			string seen = null;
			using (var l = Loopback.Serve(port, ctx =>
			{
				seen = ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " | " + ctx.Request.Headers["Cookie"] + " | " + ctx.Request.ContentType +
					" | " + ctx.Request.Headers["If-Match"] + " | " + new StreamReader(ctx.Request.InputStream).ReadToEnd();
				var zipped = new MemoryStream();
				using (var gz = new GZipStream(zipped, CompressionMode.Compress, true))
				{
					var b = Encoding.UTF8.GetBytes(new string('x', 5000) + "end");
					gz.Write(b, 0, b.Length);
				}
				ctx.Response.SendChunked = true;
				ctx.Response.AddHeader("Content-Encoding", "gzip");
				ctx.Response.OutputStream.Write(zipped.ToArray(), 0, (int)zipped.Length);
				ctx.Response.Close();
			}))
			using (var client = new TElHTTPSClient())
			{
				client.OutputStream = new MemoryStream();
				client.RequestParameters.ContentType = "text/plain";
				client.RequestParameters.IfMatch = "\"v1\"";
				client.RequestParameters.Cookies.Add("a=1");
				client.RequestParameters.Cookies.Add("b=2");
				Assert.Equal(200, client.Post("http://127.0.0.1:" + port + "/up?x=1", "hello"));
				Assert.Equal("POST /up?x=1 | a=1; b=2 | text/plain | \"v1\" | hello", seen);
				string text = Body(client.OutputStream);
				Assert.Equal(5003, text.Length);
				Assert.EndsWith("end", text);
				Assert.Equal("gzip", client.GetHeaderByName(client.ResponseHeaders, "Content-Encoding"));
			}
		}

		[Fact]
		public void SeeOtherTurnsPostIntoGetAndKeptConnectionIsReused()
		{
			int port = Loopback.FreePort();
			var ports = new System.Collections.Generic.List<int>();
			using (var l = Loopback.Serve(port, ctx =>
			{
				lock (ports) ports.Add(ctx.Request.RemoteEndPoint.Port);
				if (ctx.Request.Url.AbsolutePath == "/form")
				{
					ctx.Response.StatusCode = 303;
					ctx.Response.RedirectLocation = "/done";
				}
				else
				{
					var b = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod);
					ctx.Response.OutputStream.Write(b, 0, b.Length);
				}
				ctx.Response.Close();
			}))
			using (var client = new TElHTTPSClient())
			{
				client.OutputStream = new MemoryStream();
				string from = null, to = null;
				client.OnRedirection += (object s, string o, ref string n, ref bool allow) => { from = o; to = n; };
				Assert.Equal(200, client.Post("http://127.0.0.1:" + port + "/form", "a=b"));
				Assert.Equal("GET", Body(client.OutputStream));
				Assert.Equal("http://127.0.0.1:" + port + "/done", to);
				Assert.Equal(2, ports.Count);
				Assert.Equal(ports[0], ports[1]);

				client.MaxRedirections = 0;
				Assert.Equal(303, client.Post("http://127.0.0.1:" + port + "/form", "a=b"));
				Assert.Equal("/done", client.GetHeaderByName(client.ResponseHeaders, "Location"));
			}
		}

		[Fact]
		public void RefusedConnectionAndUnknownSchemeRaiseClientErrors()
		{
			using (var client = new TElHTTPSClient())
			{
				client.SocketTimeout = 2000;
				Assert.Throws<EElHTTPSClientError>(() => client.Get("http://127.0.0.1:" + Loopback.FreePort() + "/"));
				Assert.Throws<EElHTTPSClientError>(() => client.Get("ftp://127.0.0.1/"));
			}
		}

		[Fact]
		public void OAuth2AuthorizationCodeFlowThroughRedirectReceiverAndRefresh()
		{
			int port = Loopback.FreePort(), redirectPort = Loopback.FreePort();
			using (var server = new OAuth2Server.TokenEndpoint(port))
			using (var client = new TElHTTPSClient())
			using (var receiver = new TElOAuth2RedirectReceiver())
			{
				var oauth = new TElOAuth2Client();
				oauth.GrantType = TSBOAuth2GrantType.oauthAuthorizationCode;
				oauth.AuthURL = server.BaseURL + "/authorize";
				oauth.TokenURL = server.BaseURL + "/token";
				oauth.ClientID = server.ClientID;
				oauth.ClientSecret = server.ClientSecret;
				oauth.RedirectURL = "http://127.0.0.1:" + redirectPort + "/cb";
				oauth.State = "st42";
				receiver.Activate("127.0.0.1", (ushort)redirectPort);

				TElOAuth2Request req = oauth.Start();
				Assert.Equal(1, req.Method);
				// The browser's part: open the authorization URL and follow its redirection to the
				// receiver, which answers with its page.
				client.OutputStream = new MemoryStream();
				var browse = System.Threading.Tasks.Task.Run(() => client.Get(req.URL));
				while (!receiver.Receive()) System.Threading.Thread.Sleep(20);
				Assert.Equal(200, browse.Result);

				req = oauth.Process(receiver.ReceivedHeaders, null);
				Assert.Equal(2, req.Method);
				Assert.Equal(oauth.TokenURL, req.URL);
				client.OutputStream = new MemoryStream();
				client.RequestParameters.ContentType = "application/x-www-form-urlencoded";
				client.RequestParameters.Authorization = SBOAuth2.__Global.GetHeaderByName(req.Header, "Authorization");
				int code = client.Post(req.URL, req.Body);
				Assert.True(code == 200, Body(client.OutputStream) + " / " + Encoding.ASCII.GetString(req.Body));
				Assert.Null(oauth.Process(client.ResponseHeaders, ((MemoryStream)client.OutputStream).ToArray()));
				Assert.True(oauth.Complete);
				Assert.StartsWith("at", oauth.AccessToken);
				// The reply's expires_in of 3600 seconds sets ExpiresAt, in UTC as the storages compare it.
				Assert.InRange(oauth.ExpiresAt, DateTime.UtcNow.AddSeconds(3500), DateTime.UtcNow.AddSeconds(3600));

				string first = oauth.AccessToken;
				// A refresh reply carries no state; the state set for the redirect stays.
				req = oauth.Refresh();
				client.OutputStream = new MemoryStream();
				Assert.Equal(200, client.Post(req.URL, req.Body));
				Assert.Null(oauth.Process(client.ResponseHeaders, ((MemoryStream)client.OutputStream).ToArray()));
				Assert.NotEqual(first, oauth.AccessToken);

				client.RequestParameters.Authorization = "";
				client.RequestParameters.Password = oauth.AccessToken;
				client.UseOAuth2 = true;
				client.OutputStream = new MemoryStream();
				Assert.Equal(200, client.Get(server.BaseURL + "/resource"));
				Assert.Equal("resource of alice", Body(client.OutputStream));
			}
		}

		[Fact]
		public void ParametersAreFoundAfterALongerNameEndingInTheirs()
		{
			// A redirect such as "?session_state=a&state=b" holds the name looked for inside an
			// earlier one.
			var found = System.Threading.Tasks.Task.Run(() =>
				SBOAuth2.__Global.GetQueryParam("session_state=a&state=b", "state") + " " +
				SBOAuth2.__Global.GetHeaderParam("text/plain; xcharset=a; charset=utf-8", "charset"));
			Assert.True(found.Wait(5000));
			Assert.Equal("b utf-8", found.Result);
		}

		[Fact]
		public void OAuth2ServerErrorIsRaisedWithItsCode()
		{
			int port = Loopback.FreePort();
			using (var server = new OAuth2Server.TokenEndpoint(port))
			using (var client = new TElHTTPSClient())
			{
				var oauth = new TElOAuth2Client();
				oauth.GrantType = TSBOAuth2GrantType.oauthResourceOwnerPassword;
				oauth.TokenURL = server.BaseURL + "/token";
				oauth.ClientID = server.ClientID;
				oauth.ClientSecret = server.ClientSecret;
				oauth.UserName = "alice";
				oauth.Password = "wrong";
				TElOAuth2Request req = oauth.Start();
				client.OutputStream = new MemoryStream();
				client.RequestParameters.ContentType = "application/x-www-form-urlencoded";
				client.RequestParameters.Authorization = SBOAuth2.__Global.GetHeaderByName(req.Header, "Authorization");
				Assert.Equal(400, client.Post(req.URL, req.Body));
				var e = Assert.Throws<EElOAuth2ServerError>(() => oauth.Process(client.ResponseHeaders, ((MemoryStream)client.OutputStream).ToArray()));
				Assert.Equal("invalid_grant", e.Error);
				Assert.Equal(SBOAuth2.__Global.SB_OAUTH2_SERVER_ERROR_INVALID_GRANT, e.ErrorCode);
			}
		}
	}
}
