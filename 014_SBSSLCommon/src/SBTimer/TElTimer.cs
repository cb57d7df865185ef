using System;
using System.Threading;
using SBUtils;

namespace SBTimer
{
	/// <summary>
	/// A timer that raises OnTimer every Interval milliseconds while Enabled (on a pool thread).
	/// </summary>
	public class TElTimer : TSBDisposableBase
	{
		protected internal Timer FTimer;
		protected internal int FInterval = 1000;
		protected internal bool FEnabled;
		protected internal TNotifyEvent FOnTimer;

		void Tick(object State)
		{
			if (FEnabled && FOnTimer != null)
				FOnTimer(this);
		}

		void Update()
		{
			if (FTimer == null)
				FTimer = new Timer(Tick, null, Timeout.Infinite, Timeout.Infinite);
			FTimer.Change(FEnabled ? FInterval : Timeout.Infinite, FEnabled ? FInterval : Timeout.Infinite);
		}

		public override void Destroy()
		{
			FEnabled = false;
			if (FTimer != null)
				FTimer.Dispose();
			FTimer = null;
			base.Destroy();
		}

		public bool Enabled { get { return FEnabled; } set { FEnabled = value; Update(); } }
		public int Interval { get { return FInterval; } set { FInterval = value; if (FEnabled) Update(); } }
		public event TNotifyEvent OnTimer { add { FOnTimer += value; } remove { FOnTimer -= value; } }
	}
}
