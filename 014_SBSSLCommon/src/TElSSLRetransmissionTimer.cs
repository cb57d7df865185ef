/*
 * Wraps a TElTimer to drive retransmission. The interval is kept locally and handed to the inner
 * timer only when Start runs. Each tick of the inner timer is forwarded to OnTimer subscribers
 * with this object as sender. Stop disables the inner timer, and Enabled reports the inner timer's
 * state.
 */
namespace SBSSLCommon
{
    using System;
    using System.Security.Cryptography;

    using SBUtils;
    using SBTimer;

    public class TElSSLRetransmissionTimer : TSBDisposableBase
    {
        internal bool GetEnabled()
        {
            {
                return FTimer.Enabled;
            }
        }

        internal TNotifyEvent FOnTimer;

        internal int FInterval;

        internal bool FEnabled;

        internal TElTimer FTimer;

        internal void HandleTimer(object Sender)
        {
            // A tick with no subscribers is ignored; the sender passed on is this wrapper, not the
            // inner timer.
            if (this.FOnTimer != null)
                this.FOnTimer(this);
        }

        public TElSSLRetransmissionTimer() : base()
        {
            this.FEnabled = false;
            this.FTimer = new TElTimer();
            this.FTimer.Enabled = false;
            // The inner timer is created disabled and wired to HandleTimer once, so Start and Stop
            // only toggle it.
            this.FTimer.OnTimer += new TNotifyEvent(this.HandleTimer);
        }

        public override void Destroy()
        {
            {
                {
                    object __temp__object0 = this.FTimer;
                    SBUtils.__Global.FreeAndNil(ref __temp__object0);
                    this.FTimer = (TElTimer)__temp__object0;
                }

                base.Destroy();
            }
        }

        public void Start()
        {
            // An Interval changed while the timer runs takes effect only at the next Start, since
            // the setter writes just FInterval.
            this.FTimer.Interval = FInterval;
            this.FTimer.Enabled = true;
        }

        public void Stop()
        {
            this.FTimer.Enabled = false;
        }

        public int Interval
        {
            get { return this.FInterval; }
            set { this.FInterval = value; }
        }

        public bool Enabled
        {
            get { return GetEnabled(); }
        }

        public event TNotifyEvent OnTimer
        {
            add { this.FOnTimer = (TNotifyEvent)Delegate.Combine(this.FOnTimer, value); }
            remove { this.FOnTimer = (TNotifyEvent)Delegate.Remove(this.FOnTimer, value); }
        }
    }
}
