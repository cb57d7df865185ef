using System;
using System.Threading;
using SBUtils;

namespace SBThreading
{
	/// <summary>
	/// A re-entrant lock: Acquire, then Release on the same thread.
	/// </summary>
	public partial class TElCriticalSection : TSBDisposableBase
	{
		readonly object FLock = new object();

		public TElCriticalSection() : base()
		{
		}

		public void Acquire()
		{
			Monitor.Enter(FLock);
		}

		public void Release()
		{
			Monitor.Exit(FLock);
		}
	}
}
