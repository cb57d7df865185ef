/*
 * Runs a background thread that listens on a local address and port for local port forwarding, and
 * hands each accepted connection to its OnAccept handler. Execute binds and listens, records the
 * port actually bound, raises OnListeningStarted, and then polls Accept with a 2000 ms timeout
 * until the thread is terminated. Each incoming socket passes through the intercept's Accept and
 * the owner's event-style OnAccept, and either one can reject it. Rejected sockets are closed. On
 * exit the listening socket is closed and the owning session, if set, is notified.
 */
using System;
using SBSocket;
using SBUtils;
using SBThreading;

namespace SBSSHForwarding
{
    /// <summary>
    /// Owned by a TElSSHForwardingSession, whose local-port subclass receives
    /// OnServerThreadTerminate when Execute finishes.
    /// </summary>
    public class TElSSHLPFListeningThread : TElThread, IDisposable, IElDisposalTarget
    {
        internal TElSocket FSocket;
        internal string FAddress;
        internal int FPort;
        internal TSBSSHLPFAcceptEvent FOnAccept;
        internal TNotifyEvent FOnListeningStarted;
        internal TElSSHForwardingSession FOwner;
        internal bool FListeningStarted;
        /// <summary>
        /// This is the port actually listened on: the system-chosen port when FPort is 0, otherwise
        /// FPort. It is set only after Bind and Listen succeed.
        /// </summary>
        internal int FBoundPort;
        internal TElSSHTunnelState FState;
        internal bool FUseIPv6;
        /// <summary>
        /// Holds the IPv6 state the socket reports after listening, as opposed to the requested
        /// FUseIPv6.
        /// </summary>
        internal bool FUsingIPv6;
        internal TElDisposalHelper FDisposalHelper;

        protected override void Execute()
        {
            try
            {
                // The listen settings have to be applied before Bind is called.
                FSocket.ListenBinding.LocalIntfAddress = FAddress;
                FSocket.ListenBinding.Port = FPort;
                FSocket.UseIPv6 = FUseIPv6;

                try
                {
                    if (FSocket.Bind() != 0)
                    {
                        throw new EElSSHForwardingError("Failed to bind server socket");
                    }
                    if (FSocket.Listen() != 0)
                    {
                        throw new EElSSHForwardingError("Failed to bind server socket");
                    }
                    // Port 0 lets the system pick a free port, so the real number is read back
                    // from the socket. For example, FPort 8080 gives FBoundPort 8080, while FPort
                    // 0 gives whatever BoundPort reports.
                    if (FPort == 0)
                    {
                        FBoundPort = FSocket.BoundPort;
                    }
                    else
                    {
                        FBoundPort = FPort;
                    }
                    FUsingIPv6 = FSocket.UsingIPv6;
                }
                catch (Exception E)
                {
                    // Exceptions that the global handler says to propagate are rethrown. Any other
                    // exception is recorded as a non-fatal error on the session and ends the
                    // thread without listening.
                    if (SBUtils.__Global.DefaultExceptionHandler(E))
                    {
                        throw;
                    }
                    if (FOwner != null)
                    {
                        FOwner.FLastNonFatalError = 24578;
                        FOwner.FNonFatalError = true;
                    }
                    Terminate();
                    return;
                }

                // The event fires before FListeningStarted is set, so a handler that reads the
                // flag still sees false.
                if (FOnListeningStarted != null)
                {
                    FOnListeningStarted(this);
                }
                FListeningStarted = true;

                TElSocket NewSocket;

                try
                {
                    try
                    {
                        // Because Accept times out after 2000 ms, the loop rechecks Terminated
                        // regularly instead of blocking indefinitely.
                        while (!Terminated)
                        {
                            NewSocket = null;
                            FSocket.Accept(2000, ref NewSocket);
                            // A timed-out accept leaves NewSocket null, and the loop simply tries
                            // again.
                            if ((NewSocket != null) && (FOnAccept != null))
                            {
                                bool Reject = false;

                                // The rejection hooks run only when the session has an owner. The
                                // intercept runs first, then the owner's OnAccept event, but only
                                // if the owner is a TElSSHLocalPortForwarding and the intercept
                                // did not reject.
                                if ((FOwner != null) && (FOwner.FOwner != null))
                                {
                                    if (FOwner.FOwner.FIntercept != null)
                                    {
                                        FOwner.FOwner.FIntercept.Accept(NewSocket, ref Reject);
                                    }

                                    // event-style
                                    if ((!Reject) && (FOwner.FOwner is TElSSHLocalPortForwarding) &&
                                        ((FOwner.FOwner as TElSSHLocalPortForwarding).FOnAccept != null))
                                    {
                                        (FOwner.FOwner as TElSSHLocalPortForwarding).FOnAccept(FOwner.FOwner, NewSocket,
                                            ref Reject);
                                    }
                                }

                                // Even when no handler rejected the connection, these two global
                                // checks can still force a rejection.
                                if ((SBUtils.__Global.GetTimeLen() != 1) && !__Global.TickCounter())
                                {
                                    Reject = true;
                                }
                                if (!Reject)
                                {
                                    FOnAccept(this, NewSocket);
                                }
                                else
                                {
                                    try
                                    {
                                        // Closing a rejected socket is best-effort: errors are
                                        // swallowed unless the global handler asks for a rethrow.
                                        NewSocket.Close(true);
                                    }
                                    catch (Exception E)
                                    {
                                        if (SBUtils.__Global.DefaultExceptionHandler(E))
                                        {
                                            throw;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Releases the listening socket however the accept loop ends, including by
                        // exception.
                        FSocket.Close(true);
                    }
                }
                catch (Exception E)
                {
                    if (SBUtils.__Global.DefaultExceptionHandler(E))
                    {
                        throw;
                    }
                }
            }
            finally
            {
                // The owner is cast to TElSSHLocalPortForwardingSession for the notification, so
                // it is expected to be that type.
                if (FOwner != null)
                {
                    (FOwner as TElSSHLocalPortForwardingSession).OnServerThreadTerminate(this);
                }
            }
        }

        public new class MetaClass : TElThread.MetaClass
        {
            /// <summary>
            /// A single shared metaclass instance, created by the static constructor and returned
            /// by Instance and GetMetaClass.
            /// </summary>
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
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
                    return typeof(TElSSHLPFListeningThread);
                }
            }

            static MetaClass()
            {
                fInstance = new TElSSHLPFListeningThread.MetaClass();
            }

            /// <summary>
            /// A factory overload that mirrors the main constructor's parameters.
            /// </summary>
            public object @new(TElSSHForwardingSession Owner, string Address, int Port, bool UseIPv6)
            {
                return new TElSSHLPFListeningThread(Owner, Address, Port, UseIPv6);
            }

            public override object @new(bool CreateSuspended)
            {
                return new TElSSHLPFListeningThread(CreateSuspended);
            }
        }

        public TElSSHLPFListeningThread(TElSSHForwardingSession Owner, string Address, int Port, bool UseIPv6) : base(true)
        {
            FDisposalHelper = new TElDisposalHelper();
            FOwner = Owner;
            FAddress = Address;
            FPort = Port;
            FUseIPv6 = UseIPv6;
            FSocket = new TElSocket();
            FSocket.SocketType = TElSocketType.istStream;
        }

        public TElSSHLPFListeningThread(bool CreateSuspended) : base(true)
        {
            FDisposalHelper = new TElDisposalHelper();
            FOwner = null;
            FSocket = new TElSocket();
            FSocket.SocketType = TElSocketType.istStream;
            FListeningStarted = false;
        }

        public virtual void Destroy()
        {
            object tempFSocket = FSocket;
            // FreeAndNil takes an object-typed ref, so the socket goes through a temporary and the
            // result is copied back into FSocket.
            SBUtils.__Global.FreeAndNil(ref tempFSocket);
            FSocket = (TElSocket)(tempFSocket);
        }

        public void Dispose()
        {
            FDisposalHelper.DisposeOfMe(this, true);
        }

        public event TSBSSHLPFAcceptEvent OnAccept
        {
            add
            {
                // Handlers are combined, so every subscriber receives each accepted socket.
                FOnAccept = Delegate.Combine(FOnAccept, value) as TSBSSHLPFAcceptEvent;
            }

            remove
            {
                FOnAccept = Delegate.Remove(FOnAccept, value) as TSBSSHLPFAcceptEvent;
            }
        }

        public event TNotifyEvent OnListeningStarted
        {
            add
            {
                FOnListeningStarted = Delegate.Combine(FOnListeningStarted, value) as TNotifyEvent;
            }

            remove
            {
                FOnListeningStarted = Delegate.Remove(FOnListeningStarted, value) as TNotifyEvent;
            }
        }

        public override TElThread.MetaClass GetMetaClass()
        {
            return TElSSHLPFListeningThread.MetaClass.fInstance;
        }
    }
}
