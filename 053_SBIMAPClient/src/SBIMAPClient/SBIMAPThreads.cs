using System;
using System.Linq;
using System.Threading;
using SBUtils;
using SBStrUtils;
using SBEncoding;
using SBX509;
using SBConstants;
using SBTypes;
using SBASN1;
using SBASN1Tree;
using SBMIME;
using SBSocket;
using SBGSSAPI;
using SBCustomCertStorage;
using SBCRLStorage;
using SBMessages;
using SBWinCertStorage;


namespace SBIMAPClient
{
    /// <summary>
    /// Organizes the IMAP IDLE desynchronized code tied to the IDLE command in SBIMAPClient component.
    /// </summary>
    public class TElIMAPIdleThread : SBThreading.TElThread
    {
        
        /// <summary>
        /// The IDLE start event.
        /// </summary>
        protected internal ManualResetEvent FStart;

        /// <summary>
        /// The IDLE stop event.
        /// </summary>
        protected internal ManualResetEvent FStop;

        /// <summary>
        /// A reference to the IMAP client to be used.
        /// </summary>
        protected internal TElIMAPClient FClient;

        /// <summary>
        /// An IMAP update structure resulted from the last iteration.
        /// </summary>
        protected internal TElIMAPIdleUpdate FUpdate;

        public TElIMAPIdleThread(TElIMAPClient Client): base(true)
        {
            // The base is created with true and is resumed only after all fields are set, so
            // Execute never sees them unset.
            FStart = new ManualResetEvent(false);
            FStop = new ManualResetEvent(false);
            FUpdate = new TElIMAPIdleUpdate();
            FClient = Client;
            Resume();
        }

        public void Destroy()
        {
            Terminate();
            // Signalling Start wakes a thread blocked on FStart so it can see Terminated and leave
            // its loop.
            Start();
        }
        
        /// <summary>
        /// Invokes an IDLE loop.
        /// </summary>
        protected override void Execute()
        {
            TSBIMAPToken RespTok = new TSBIMAPToken();
            while (!Terminated)
            {
                FStart.WaitOne();
                // The events are manual-reset, so each one must be reset or the next wait would
                // return at once.
                FStart.Reset();
                try
                {
                    while (!Terminated)
                    {
                        RespTok = FClient.ReceiveResponse(FUpdate);
                        // Unknown responses are skipped without copying state or calling handlers.
                        if (RespTok == TSBIMAPToken.imapUnknownToken)
                            continue;
                        // A completion (the tagged answer to DONE) or BYE ends this IDLE loop. FStop
                        // is then set and the thread waits for the next Start.
                        if (RespTok == TSBIMAPToken.imapOkFinalToken ||
                            RespTok == TSBIMAPToken.imapNoFinalToken ||
                            RespTok == TSBIMAPToken.imapBadFinalToken ||
                            RespTok == TSBIMAPToken.imapByeToken)
                            break;
                        // The client's mailbox state is copied into the update before the handlers
                        // run, so they see it together with this response's changes.
                        FUpdate.MailBoxState.CopyFrom(FClient.MailBoxState);
                        TryCallEvents();
                    }
                }
                finally
                {
                    // In finally, so callers blocked in WaitStop are released even when
                    // ReceiveResponse throws.
                    FStop.Set();
                }
            }
            // Both events are set before they are freed, so any remaining waiter is released
            // first.
            FStop.Set();
            FStart.Set();
            object Obj = FStop;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FStop = (ManualResetEvent)Obj;
            Obj = FStart;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FStart = (ManualResetEvent)Obj;
            Obj = FUpdate;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FUpdate = (TElIMAPIdleUpdate)Obj;
        }
        
        /// <summary>
        /// Signals the start of an IDLE loop.
        /// </summary>
        public void Start()
        {
            // The events are set to null when Execute finishes, so Start is a no-op after
            // shutdown.
            if (FStart != null) FStart.Set();
        }
        
        /// <summary>
        /// Suspends the caller until the thread call exits.
        /// </summary>
        public void WaitStop()
        {
            if (FStop != null)
            {
                FStop.WaitOne();
                // Reset so the next WaitStop blocks until the following IDLE loop ends.
                FStop.Reset();
            }
        }
        
        /// <summary>
        /// Used to call encapsulating client's events synchronously from within an idle thread.
        /// </summary>
        public void TryCallEvents()
        {
            FClient.DoOnIdle(FUpdate);
            // Cleared after the handlers run, so the next update carries only new data.
            FUpdate.Clear();
        }

        public override SBThreading.TElThread.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public new class MetaClass: SBThreading.TElThread.MetaClass
        {
            internal static readonly TElIMAPIdleThread.MetaClass fInstance;

            public object @new(TElIMAPClient Client)
            {
                return new TElIMAPIdleThread(Client);
            }

            public MetaClass(): base()
            {
            }

            public new static TElIMAPIdleThread.MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElIMAPIdleThread);
                }
            }

            static MetaClass()
            {
                fInstance = new TElIMAPIdleThread.MetaClass();
            }
        }
    }

    /// <summary>
    /// Organizes the timeout code of the SBIMAPClient component.
    /// </summary>
    public class TElIMAPTimeoutThread : SBThreading.TElThread
    {
        
        /// <summary>
        /// The start signal flag.
        /// </summary>
        protected internal ManualResetEvent FStart;

        /// <summary>
        /// The IDLE session stop flag.
        /// </summary>
        protected internal ManualResetEvent FStop;

        /// <summary>
        /// A link to the calling client.
        /// </summary>
        protected internal TElIMAPClient FClient;

        public TElIMAPTimeoutThread(TElIMAPClient Client) : base(true)
        {
            // The base is created with true and is resumed only after all fields are set, so
            // Execute never sees them unset.
            FStart = new ManualResetEvent(false);
            FStop = new ManualResetEvent(false);
            FClient = Client;
            Resume();
        }

        public void Destroy()
        {
            Terminate();
            Start();
            // Stop releases the wait inside a running cycle, so the thread can reach its
            // Terminated check.
            Stop();
        }
        
        /// <summary>
        /// The entry point.
        /// </summary>
        protected override void Execute()
        {
            bool T = false;
            while (!Terminated)
            {
                FStart.WaitOne();
                FStart.Reset();
                // Destroy sets Terminate and then signals Start, so this check keeps a shutdown
                // wake-up from being taken as a new cycle.
                if (Terminated) break;
                // FIdleTimeout is in seconds and WaitOne takes milliseconds, so a timeout of 60
                // waits up to 60000 ms. The result is true only if Stop was signalled within that
                // time; then the thread just goes back to waiting for the next Start.
                T = FStop.WaitOne(FClient.FIdleTimeout * 1000, false);
                FStop.Reset();
                // Destroy also signals Stop, so this check keeps TryIdle from running during
                // shutdown.
                if (Terminated) break;
                if (!T)
                {
                    try
                    {
                        // TryIdle renews the IDLE only when the timeout passed without a Stop.
                        FClient.TryIdle(true, true, false);
                    }
                    finally
                    {
                        // In finally, so the next timeout cycle is armed without an outside Start
                        // call even if TryIdle throws.
                        Start();
                    }
                }
            }
            object Obj = FStart;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FStart = (ManualResetEvent)Obj;
            Obj = FStop;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FStop = (ManualResetEvent)Obj;
        }
        
        /// <summary>
        /// Signals the thread start.
        /// </summary>
        public void Start()
        {
            // Execute frees the events when it ends, which may happen between the check and Set.
            try { if (FStart != null) FStart.Set(); } catch (ObjectDisposedException) { }
        }
        
        /// <summary>
        /// Signals the thread that the IDLE session has been terminated.
        /// </summary>
        public void Stop()
        {
            // The events are freed and set to null when Execute finishes, so Stop is a no-op after shutdown.
            try { if (FStop != null) FStop.Set(); } catch (ObjectDisposedException) { }
        }

        public override SBThreading.TElThread.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public new class MetaClass : SBThreading.TElThread.MetaClass
        {
            internal static readonly TElIMAPTimeoutThread.MetaClass fInstance;

            public object @new(TElIMAPClient Client)
            {
                return new TElIMAPTimeoutThread(Client);
            }

            public MetaClass(): base()
            {
            }

            public new static TElIMAPTimeoutThread.MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElIMAPTimeoutThread);
                }
            }

            static MetaClass()
            {
                fInstance = new TElIMAPTimeoutThread.MetaClass();
            }
        }
    }
}
