using System;
using System.IO;
using SBCookieMgr;
using SBStringList;
using Xunit;

namespace Security.Tests.Http
{
	/// The cookie jar.
	public class CookieManagerTests
	{
		static TElStringList List(params string[] Lines)
		{
			var l = new TElStringList();
			foreach (var s in Lines)
				l.Add(s);
			return l;
		}

		[Fact]
		public void CookiesAreMatchedByDomainPathAndSecurityAndSurviveSaveAndLoad()
		{
			var m = new TElCookieManager();
			int format;
			string exp = DateTime.UtcNow.AddDays(2).ToString("R");
			m.SetCookiesForURL("http://www.example.com/app/login", List(
				"sid=abc; Path=/app",
				"theme=dark; Domain=example.com; Path=/; Expires=" + exp,
				"tok=t1; Path=/app/admin; Secure; Expires=" + exp,
				"bad=1; Domain=other.org"), DateTime.UtcNow, 1);
			// a path outside the request's is refused (RFC 2109 4.3.2)
			Assert.Equal("sid=abc; theme=dark", m.GetCookiesForURL("https://www.example.com/app/admin/x", false, out format));
			m.SetCookiesForURL("https://www.example.com/app/admin/login", List("tok=t1; Path=/app/admin; Secure; Expires=" + exp), DateTime.UtcNow, 1);
			Assert.Equal("sid=abc; theme=dark", m.GetCookiesForURL("http://www.example.com/app/page", false, out format));
			Assert.Equal("tok=t1; sid=abc; theme=dark", m.GetCookiesForURL("https://www.example.com/app/admin/x", false, out format));
			Assert.Equal("theme=dark", m.GetCookiesForURL("http://shop.example.com/", false, out format));
			Assert.Equal("", m.GetCookiesForURL("http://other.org/", false, out format));

			// a cookie set again with a past date is removed
			m.SetCookiesForURL("http://www.example.com/", List("theme=x; Domain=example.com; Path=/; Expires=" + DateTime.UtcNow.AddDays(-1).ToString("R")), DateTime.UtcNow, 1);
			Assert.Equal("sid=abc", m.GetCookiesForURL("http://www.example.com/app/", false, out format));

			// only persistent cookies are saved
			var ms = new MemoryStream();
			m.SaveToStream(ms);
			ms.Position = 0;
			var m2 = new TElCookieManager();
			m2.LoadFromStream(ms);
			Assert.Equal("", m2.GetCookiesForURL("http://www.example.com/app/", false, out format));
			Assert.Equal("tok=t1", m2.GetCookiesForURL("https://www.example.com/app/admin/", false, out format));
		}

		[Fact]
		public void DomainMustBeFoundInTheHostAndDefaultPathIsTheRequestsFolder()
		{
			var m = new TElCookieManager();
			int format;
			m.SetCookiesForURL("https://shop.test.net/login", List("sid=1", "pref=2; Domain=test.net; Path=/"), DateTime.UtcNow, 1);
			// hosts one character shorter than the domain (".shop.test.net", ".test.net") are not in it
			Assert.Equal("", m.GetCookiesForURL("https://elsewhere.org/", false, out format));
			Assert.Equal("", m.GetCookiesForURL("https://other.io/", false, out format));
			// a host that begins with the domain's labels is in it where it ends with them
			Assert.Equal("pref=2", m.GetCookiesForURL("https://test.net.a.test.net/", false, out format));
			Assert.Equal("pref=2", m.GetCookiesForURL("https://test.net.test.net/", false, out format));
			Assert.Equal("", m.GetCookiesForURL("https://test.net.evil.com/", false, out format));
			// RFC 6265 5.1.4: without Path the request's path up to its last '/', here "/"
			Assert.Equal("sid=1; pref=2", m.GetCookiesForURL("https://shop.test.net/cart", false, out format));
		}

		[Fact]
		public void AHostOrPathEqualToTheCookiesMatchesAndEachCookieOfABatchStartsPersistent()
		{
			var m = new TElCookieManager();
			int format;
			// RFC 6265 5.1.3 and 5.1.4: identical strings match
			m.SetCookiesForURL("http://test.net/app", List("tok=5; Path=/app", "d=1; Domain=test.net; Path=/"), DateTime.UtcNow, 1);
			Assert.Equal("tok=5; d=1", m.GetCookiesForURL("http://test.net/app", false, out format));
			Assert.Equal("tok=5; d=1", m.GetCookiesForURL("http://test.net/app/x", false, out format));
			Assert.Equal("d=1", m.GetCookiesForURL("http://test.net/application", false, out format));
			Assert.Equal("", m.GetCookiesForURL("http://nottest.net/app", false, out format));
			Assert.Equal("", m.GetCookiesForURL("http://shop.test.net.evil.com/app", false, out format));

			// a session cookie before a persistent one in the same batch leaves it persistent
			m.SetCookiesForURL("http://test.net/", List("sess=1", "keep=2; Expires=" + DateTime.UtcNow.AddDays(3).ToString("R")), DateTime.UtcNow, 1);
			var ms = new MemoryStream();
			m.SaveToStream(ms);
			ms.Position = 0;
			var m2 = new TElCookieManager();
			m2.LoadFromStream(ms);
			Assert.Equal("keep=2", m2.GetCookiesForURL("http://test.net/", false, out format));
		}
	}
}
