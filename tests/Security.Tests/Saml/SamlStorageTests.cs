using SBXMLSAMLCommon;
using Xunit;

namespace Security.Tests.Saml
{
	public class SamlStorageTests
	{
		// Sessions get fresh ids and an expiry, are found and removed by id; artifacts are
		// found by the handle's bytes, an unknown handle gives an empty body
		[Fact]
		public void SessionsAndArtifactsAreKeptAndFound()
		{
			var sessions = new TElMemorySessionManager();
			var a = new TElSAMLSession { URL = "/a" };
			var b = new TElSAMLSession { URL = "/b" };
			a.Generate(60000);
			b.Generate(60000);
			Assert.NotEqual(a.Session, b.Session);
			Assert.True(a.Expires > System.DateTime.UtcNow);
			sessions.Add(a);
			sessions.Add(b);
			Assert.Same(b, sessions.Find(b.Session));
			Assert.Same(a, sessions.Remove(a.Session));
			Assert.Null(sessions.Find(a.Session));
			Assert.Equal(1, sessions.Count);

			var artifacts = new TElMemoryArtifactStorage();
			Assert.True(artifacts.Add(new byte[] { 0, 4, 1, 2 }, "<Response/>"));
			Assert.Equal("<Response/>", artifacts.Get(new byte[] { 0, 4, 1, 2 }));
			Assert.Equal("", artifacts.Get(new byte[] { 0, 4, 1, 3 }));
		}

		// While one thread holds the session manager's lock, another thread's Add waits
		[Fact]
		public void LockedSessionManagerMakesOtherThreadsWait()
		{
			var sessions = new TElMemorySessionManager();
			sessions.Lock();
			var add = new System.Threading.Thread(() => sessions.Add(new TElSAMLSession()));
			add.Start();
			Assert.False(add.Join(300));
			sessions.Unlock();
			Assert.True(add.Join(5000));
			Assert.Equal(1, sessions.Count);
		}
	}
}
