using System.Threading;
using SBHTTPSServer;
using Xunit;

namespace Security.Tests.Http
{
	public class HTTPServerSessionTests
	{
		[Fact]
		public void MemorySessionManagerFindsSessionsByIdCodeAndTokens()
		{
			var m = new TElHTTPMemorySessionManager();
			var s1 = new TElHTTPSession();
			s1.Generate(60000);
			s1.AuthCode = "code1";
			s1.AccessToken = "at1";
			s1.RefreshToken = "rt1";
			var s2 = new TElHTTPSession();
			s2.Generate(60000);
			m.Add(s1);
			m.Add(s2);
			Assert.Equal(32, s1.SessionID.Length);
			Assert.NotEqual(s1.SessionID, s2.SessionID);
			Assert.Same(s2, m.FindBySessionID(s2.SessionID));
			Assert.Same(s1, m.FindByAuthCode("code1"));
			Assert.Same(s1, m.FindByAccessToken("at1"));
			Assert.Same(s1, m.FindByRefreshToken("rt1"));
			Assert.Null(m.FindByAccessToken("nope"));

			s1.ResetOAuth2();
			Assert.Null(m.FindByAuthCode("code1"));
			Assert.Same(s1, m.Remove(s1.SessionID));
			Assert.Null(m.FindBySessionID(s1.SessionID));
		}

		[Fact]
		public void LockedSessionManagerMakesOtherThreadsWait()
		{
			var m = new TElHTTPMemorySessionManager();
			m.Lock();
			var add = System.Threading.Tasks.Task.Run(() => m.Add(new TElHTTPSession()));
			Assert.False(add.Wait(300));
			m.Unlock();
			Assert.True(add.Wait(5000));
			Assert.Equal(1, m.Count);
		}

		[Fact]
		public void SessionExpiresAfterItsTimeToLive()
		{
			var s = new TElHTTPSession();
			Assert.False(s.IsExpired());
			s.Generate(50);
			Assert.False(s.IsExpired());
			Thread.Sleep(120);
			Assert.True(s.IsExpired());
		}

		[Fact]
		public void ApplicationStorageFindsRegisteredClient()
		{
			var st = new TElHTTPOAuth2MemoryApplicationStorage();
			var app = new TElHTTPOAuth2ApplicationInfo("demo", "http://127.0.0.1/cb");
			app.Generate();
			st.Add(app);
			Assert.Equal(1, st.Count);
			Assert.Same(app, st.Find(app.ClientID));
			Assert.NotEqual("", app.ClientSecret);
			Assert.Null(st.Find("other"));
		}

		[Fact]
		public void RequestIsAuthenticatedByItsSessionFlags()
		{
			var p = new TElHTTPServerRequestParams();
			Assert.True(p.IsAuthenticated());
			p.RequireAuth = true;
			Assert.False(p.IsAuthenticated());
			p.Session = new TElHTTPSession { Authenticated = true };
			Assert.True(p.IsAuthenticated());
			p.RequireOAuth2 = true;
			Assert.False(p.IsAuthenticated());
			p.Session.OAuth2Authenticated = true;
			Assert.True(p.IsAuthenticated());
			p.Session = null;
			p.SkipAuth = true;
			Assert.True(p.IsAuthenticated());
		}
	}
}
