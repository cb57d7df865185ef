using System.Collections;
using System.Reflection;
using System.Threading;
using SBSessionPool;
using SBUtils;
using Xunit;

namespace Security.Tests.Tls
{
	public class SessionPoolTests
	{
		/// <summary>
		/// What TElSessionPool.Add does after its licence check: a context with the pool's clock
		/// time goes into the list.
		/// </summary>
		static void Put(TElSessionPool pool, byte[] id, byte[] master, object info)
		{
			var list = (ArrayList)typeof(TElSessionPool).GetField("FList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pool);
			TSBSessionContext ctx;
			ctx.SessionID = (byte[])id.Clone();
			ctx.MasterKey = (byte[])master.Clone();
			ctx.Version = 3;
			ctx.StartTime = SBUtils.__Global.GetTickCount();
			ctx.AuthDone = true;
			ctx.SessionInfo = info;
			ctx.FreeOnRelease = false;
			list.Add(ctx);
		}

		[Fact]
		public void AddIsRefusedWithoutALicence()
		{
			var pool = new TElSessionPool();
			Assert.Throws<EElLicenseError>(() => pool.Add(null, 3, new byte[48], new byte[] { 1 }, true, null, false));
		}

		[Fact]
		public void ContextsAreFoundCopiedRemovedAndExpire()
		{
			var pool = new TElSessionPool();
			pool.Timeout = 300;
			pool.Interval = 0;
			var released = new ArrayList();
			pool.OnSessionReleased += (s, id, info) => released.Add(info);
			Put(pool, new byte[] { 1, 2 }, new byte[] { 9, 9 }, "first");
			Put(pool, new byte[] { 3, 4 }, new byte[] { 8, 8 }, "second");

			var ctx = (TSBSessionContext)pool.GetContext(new byte[] { 1, 2 });
			Assert.Equal(new byte[] { 9, 9 }, ctx.MasterKey);
			Assert.False(ctx.FreeOnRelease);
			Assert.Null(pool.GetContext(new byte[] { 5 }));

			pool.Remove(new byte[] { 3, 4 });
			Assert.Null(pool.GetContext(new byte[] { 3, 4 }));
			Assert.Equal(new object[] { "second" }, released.ToArray());

			Thread.Sleep(400);
			Assert.Null(pool.GetContext(new byte[] { 1, 2 }));
			pool.Remove(new byte[] { 7 });
			Assert.Equal(new object[] { "second", "first" }, released.ToArray());
			Assert.Equal(16, pool.StatelessSymmetricKey.Length);
		}
	}
}
