// Stand-in for an OAuth2 authorization server (RFC 6749) on 127.0.0.1, for the OAuth2 client of
// parts 029/050: GET /authorize redirects with a code (response_type=code) or a token in the
// fragment (response_type=token), or with error=access_denied when the user declines (Consent);
// POST /token answers the authorization_code, refresh_token, password and client_credentials
// grants with JSON; GET /resource needs a bearer token. A derived server adds resources (Handle).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace OAuth2Server
{
	public class TokenEndpoint : IDisposable
	{
		readonly HttpListener FListener = new HttpListener();
		readonly Dictionary<string, string> FCodes = new Dictionary<string, string>();
		readonly Dictionary<string, string> FRefreshTokens = new Dictionary<string, string>();
		readonly HashSet<string> FAccessTokens = new HashSet<string>();
		readonly Thread FThread;
		int FCounter;

		public string ClientID = "client1";
		public string ClientSecret = "secret1";
		public string UserName = "alice";
		public string Password = "wonderland";
		/// <summary>The user's answer on the sign-in page: false declines every authorization.</summary>
		public bool Consent = true;
		public int Port { get; private set; }
		public string BaseURL { get { return "http://127.0.0.1:" + Port; } }

		public TokenEndpoint(int Port)
		{
			this.Port = Port;
			FListener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			FListener.Start();
			FThread = new Thread(Serve) { IsBackground = true };
			FThread.Start();
		}

		public void Dispose()
		{
			FListener.Close();
		}

		void Serve()
		{
			while (FListener.IsListening)
			{
				HttpListenerContext C;
				try { C = FListener.GetContext(); }
				catch (Exception) { return; }
				try { Handle(C); }
				catch (Exception E) { Reply(C, 500, "text/plain", E.Message); }
			}
		}

		string NewToken(string Prefix)
		{
			return Prefix + Interlocked.Increment(ref FCounter) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		protected virtual void Handle(HttpListenerContext C)
		{
			string Path = C.Request.Url.AbsolutePath;
			NameValueCollection Q = HttpUtility.ParseQueryString(C.Request.Url.Query);
			if (Path == "/authorize" && C.Request.HttpMethod == "GET")
			{
				if (Q["client_id"] != ClientID)
				{
					Reply(C, 400, "text/plain", "unknown client");
					return;
				}
				string Redirect = Q["redirect_uri"] ?? "";
				string State = Q["state"];
				string Location;
				if (!Consent)
					Location = Redirect + "?error=access_denied" + (State != null ? "&state=" + Uri.EscapeDataString(State) : "");
				else if (Q["response_type"] == "code")
				{
					string Code = NewToken("code");
					lock (FCodes)
						FCodes[Code] = Redirect;
					Location = Redirect + "?code=" + Code + (State != null ? "&state=" + Uri.EscapeDataString(State) : "");
				}
				else if (Q["response_type"] == "token")
				{
					string Token = NewToken("at");
					lock (FAccessTokens)
						FAccessTokens.Add(Token);
					Location = Redirect + "#access_token=" + Token + "&token_type=bearer&expires_in=3600" + (State != null ? "&state=" + Uri.EscapeDataString(State) : "");
				}
				else
					Location = Redirect + "?error=unsupported_response_type" + (State != null ? "&state=" + Uri.EscapeDataString(State) : "");
				C.Response.StatusCode = 302;
				C.Response.RedirectLocation = Location;
				C.Response.Close();
			}
			else if (Path == "/token" && C.Request.HttpMethod == "POST")
				Token(C);
			else if (Path == "/resource")
			{
				bool Ok = Authorized(C.Request);
				Reply(C, Ok ? 200 : 401, "text/plain", Ok ? "resource of " + UserName : "invalid token");
			}
			else
				Reply(C, 404, "text/plain", "not found");
		}

		/// <summary>True when the request bears an access token that this server issued.</summary>
		protected bool Authorized(HttpListenerRequest R)
		{
			string Auth = R.Headers["Authorization"] ?? "";
			lock (FAccessTokens)
				return Auth.StartsWith("Bearer ") && FAccessTokens.Contains(Auth.Substring(7));
		}

		void Token(HttpListenerContext C)
		{
			string Body;
			using (StreamReader R = new StreamReader(C.Request.InputStream, Encoding.UTF8))
				Body = R.ReadToEnd();
			NameValueCollection F = HttpUtility.ParseQueryString(Body);
			string Id = F["client_id"], Secret = F["client_secret"];
			string Auth = C.Request.Headers["Authorization"] ?? "";
			if (Auth.StartsWith("Basic "))
			{
				string[] P = Encoding.UTF8.GetString(Convert.FromBase64String(Auth.Substring(6))).Split(new[] { ':' }, 2);
				Id = P[0];
				Secret = P.Length > 1 ? P[1] : "";
			}
			if (Id != ClientID || Secret != ClientSecret)
			{
				Error(C, 401, "invalid_client", "client authentication failed");
				return;
			}
			string Grant = F["grant_type"];
			if (Grant == "authorization_code")
			{
				string Redirect;
				bool Known;
				lock (FCodes)
				{
					Known = FCodes.TryGetValue(F["code"] ?? "", out Redirect);
					FCodes.Remove(F["code"] ?? "");
				}
				if (!Known || Redirect != (F["redirect_uri"] ?? ""))
				{
					Error(C, 400, "invalid_grant", "unknown or used code");
					return;
				}
				Issue(C, F["state"], true);
			}
			else if (Grant == "refresh_token")
			{
				bool Known;
				lock (FRefreshTokens)
				{
					Known = FRefreshTokens.ContainsKey(F["refresh_token"] ?? "");
					FRefreshTokens.Remove(F["refresh_token"] ?? "");
				}
				if (!Known)
					Error(C, 400, "invalid_grant", "unknown refresh token");
				else
					Issue(C, null, true);
			}
			else if (Grant == "password")
			{
				if (F["username"] != UserName || F["password"] != Password)
					Error(C, 400, "invalid_grant", "wrong user name or password");
				else
					Issue(C, null, true);
			}
			else if (Grant == "client_credentials")
				Issue(C, null, false);
			else
				Error(C, 400, "unsupported_grant_type", "grant type " + Grant);
		}

		void Issue(HttpListenerContext C, string State, bool WithRefresh)
		{
			string Access = NewToken("at"), Refresh = NewToken("rt");
			lock (FAccessTokens)
				FAccessTokens.Add(Access);
			if (WithRefresh)
				lock (FRefreshTokens)
					FRefreshTokens[Refresh] = Access;
			Reply(C, 200, "application/json", "{\"access_token\":\"" + Access + "\",\"token_type\":\"bearer\",\"expires_in\":3600" +
				(WithRefresh ? ",\"refresh_token\":\"" + Refresh + "\"" : "") + (State != null ? ",\"state\":\"" + State + "\"" : "") + "}");
		}

		void Error(HttpListenerContext C, int Status, string Code, string Description)
		{
			Reply(C, Status, "application/json", "{\"error\":\"" + Code + "\",\"error_description\":\"" + Description + "\"}");
		}

		protected static void Reply(HttpListenerContext C, int Status, string ContentType, string Text)
		{
			byte[] B = Encoding.UTF8.GetBytes(Text);
			C.Response.StatusCode = Status;
			C.Response.ContentType = ContentType;
			C.Response.ContentLength64 = B.Length;
			C.Response.OutputStream.Write(B, 0, B.Length);
			C.Response.Close();
		}
	}
}
