using System;
using System.Threading;
using SBUtils;

namespace SBSharedResource
{
	/// <summary>
	/// Guards a resource shared between threads. WaitToRead and WaitToWrite take the guard (it is
	/// re-entrant on one thread, so a reader may go on to write), Done gives back the last one taken.
	/// </summary>
	public partial class TElSharedResource : TSBDisposableBase
	{
		readonly object FLock = new object();

		public TElSharedResource() : base()
		{
		}

		/// <summary>
		/// While false, the guard is not taken (for an object being torn down).
		/// </summary>
		public bool Enabled { get; set; } = true;

		public void WaitToRead()
		{
			if (Enabled)
				Monitor.Enter(FLock);
		}

		public void WaitToWrite()
		{
			if (Enabled)
				Monitor.Enter(FLock);
		}

		public void Done()
		{
			if (Monitor.IsEntered(FLock))
				Monitor.Exit(FLock);
		}
	}
}
