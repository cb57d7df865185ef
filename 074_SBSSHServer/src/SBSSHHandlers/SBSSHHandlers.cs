using SBSSHCommon;
using global::System;
using SBSharedResource;
using System.Threading;
using SBUtils;

namespace SBSSHHandlers
{
    public class __Global
    {
        internal const string SHandlerMustBeSynchronous = "Handler must be synchronous";
    }

    public class Unit : __Global
    {
    }

    /// <summary>
    /// This is an abstract class that allows to write SSH subsystem handler (server-side) components.
    /// <para>
    /// This component is responsible for reading/writing data transferred through the subsystem and may
    /// directly write or read the data to/from the connection directly by using the specified methods.
    /// </para>
    /// <para>
    /// For synchronous handlers, override the Execute() method and deal there with the
    /// connection/channel directly. The handler may be asked to terminate through the Terminate
    /// method or the OnTerminateRequest event.
    /// </para>
    /// <para>
    /// Sample handler implementic an echo service
    ///  (it returns the data it received back to the sender, after the connection is established)
    /// is given below (generic language-agnostic pseudocode):
    /// <code>
    ///  // Execute is called when the connection is established:
    ///   procedure TElEchoHandler.Execute();
    ///   begin
    ///     // Put all of your code in a loop, that checks BOTH THE TERMINATION AND
    ///     // OTHER VITAL CONDITIONS (e.g. the conenction is still up)
    ///     while ((not Terminated) and Connected) do
    ///     begin
    ///      // Sleep a bit before checking for the incoming data again
    ///      // (50ms does not consume too many system resources but allows to process
    ///      // SSH data reasonably fast)
    ///      WaitForInputData(50);
    ///      // Go out if the connection is closed or termination was requested by othe thread
    ///      if ((Terminated) or (not Connected)) then
    ///        break;
    ///      // We can have multiple data chunks in the first processing cycle, so keep
    ///      // reading while the input spool holds data.
    ///      while (ReceiveLength &gt; 0) do
    ///      begin
    ///        // Read up to 4k bytes packet into lBuffer
    ///        lDataLength := ReceiveData(@lBuffer, 0, 4096);
    ///        // Send the data back
    ///        SendData(@lBuffer, 0, lDataLength);
    ///      end;
    ///    end;
    ///  end;
    /// </code>
    /// </para>
    /// <para>
    /// It is also possible to override the HandlerType method to return shtAsynchronous and simply
    /// override the Read method, which then receives the incoming data directly.
    /// </para>
    /// </summary>
    public class TElCustomSSHSubsystemHandler : TSBDisposableBase 
    {
            /// <summary>
            /// Class reference for TElCustomSSHSubsystemHandler component.
            /// </summary>
            public class MetaClass
            {
                internal static readonly MetaClass fInstance = new MetaClass();

                public static MetaClass Instance
                {
                    get
                    {
                        return fInstance;
                    }
                }

                public virtual Type ActualType
                {
                    get
                    {
                        return typeof(TElCustomSSHSubsystemHandler);
                    }
                }
                /// <summary>
                /// Creates a new instance of the TElCustomSSHSubsystemHandler component with the specified connection.
                /// </summary>
                /// <param name="Connection">The associated <see cref="T:SBSSHCommon.TElSSHTunnelConnection"/> component.</param>
                /// <param name="Delayed">True to create subsystem handler in a delayed fashion.</param>
                /// <returns>Initialized instance of TElCustomSSHSubsystemHandler.</returns>
                public virtual object @new(TElSSHTunnelConnection Connection, bool Delayed)
                {
                    return new TElCustomSSHSubsystemHandler(Connection, Delayed);
                }
                /// <summary>
                /// Creates a new instance of the TElCustomSSHSubsystemHandler component.
                /// </summary>
                /// <returns>Initialized instance of TElCustomSSHSubsystemHandler.</returns>
                public virtual object @new()
                {
                    return new TElCustomSSHSubsystemHandler();
                }
            }

        private TElSSHTunnelConnection FConnection;
        /// <summary>
        /// Bytes received for synchronous handlers that have not yet been read. Access goes through
        /// FSharedResource, and both null and an empty array count as empty.
        /// </summary>
        private byte[] FInputSpool;
        private bool FTerminated;
        private TSBSSHSubsystemHandlerTerminateRequest FOnTerminateRequest;
        private TNotifyEvent FOnDisconnect;
        private TNotifyEvent FOnUnsafeOperationStart;
        private TNotifyEvent FOnUnsafeOperationEnd;
        private bool FConnected;
        private TElSharedResource FSharedResource;
        /// <summary>
        /// Set when new data is spooled and reset by WaitForInputData once it is consumed. It is
        /// never set for asynchronous handlers.
        /// </summary>
        private ManualResetEvent FActivityFlag;
        private TSSHEOFEvent FOnEOF;

        protected bool FReturnExitCode;
        protected uint FExitCode;

        protected bool FFlushCachedData;

        /// <summary>
        /// Data callback from the connection. Asynchronous handlers get the data at once in Read;
        /// synchronous handlers have it appended to the spool under the write lock. A null buffer
        /// counts as 0 bytes. Data that comes while the handler's thread runs Destroy is dropped.
        /// </summary>
        void ConnData(object Sender, byte[] Buffer)
        {
            int Size = (Buffer == null) ? 0 : Buffer.Length;
            TElSharedResource Resource = FSharedResource;

            if (HandlerType() == TSBSSHSubsystemHandlerType.shtAsynchronous)
                Read(Buffer, Size);
            else if (Resource != null)
            {
                Resource.WaitToWrite();
                try
                {
                    // Destroy frees the flag under this lock
                    if (FActivityFlag == null)
                        return;
                    int i = (FInputSpool == null) ? 0 : FInputSpool.Length;
                    // The spool grows by Size and the new bytes go at the end. For example, a
                    // spool of 5 bytes plus 3 incoming bytes becomes 8 bytes, with the new data at
                    // index 5.
                    SBUtils.__Global.SetLength(ref FInputSpool, i + Size);
                    SBUtils.__Global.SBMove(Buffer, 0, FInputSpool, i, Size);
                    // The flag is set inside the lock, after the bytes are in place, so a woken
                    // reader always finds the data.
                    FActivityFlag.Set();
                }
                finally
                {
                    Resource.Done();
                }
            }
        }

        /// <summary>
        /// Close and error end the handler the same way: it is marked disconnected, unhooked from
        /// the connection, and then OnDisconnect is raised.
        /// </summary>
        void ConnClose(object Sender, TSSHCloseType CloseType)
        {
            FConnected = false;
            UnbindConnection();

            DoDisconnect();
        }

        void ConnError(object Sender, int ErrorCode)
        {
            FConnected = false;
            UnbindConnection();

            DoDisconnect();
        }

        void ConnEOF(object Sender, ref bool CloseChannel)
        {
            // The channel closes on EOF by default. An OnEOF handler may set the flag back to
            // false to keep the channel open.
            CloseChannel = true;

            if (FOnEOF != null)
                FOnEOF(Sender, ref CloseChannel);
        }

        void DoUnsafeOperationStart()
        {
            if (FOnUnsafeOperationStart != null)
                FOnUnsafeOperationStart(this);
        }

        void DoUnsafeOperationEnd()
        {
            if (FOnUnsafeOperationEnd != null)
                FOnUnsafeOperationEnd(this);
        }

        /// <summary>
        /// Unhooks every connection event and drops the reference. Calling it twice, also from the
        /// handler's thread and the connection's at once, is harmless: the reference is taken once.
        /// </summary>
        void UnbindConnection()
        {
            TElSSHTunnelConnection Conn = Interlocked.Exchange(ref FConnection, null);
            if (Conn != null)
            {
                Conn.OnData -= ConnData;
                Conn.OnClose -= ConnClose;
                Conn.OnError -= ConnError;
                Conn.OnEOF -= ConnEOF;
            }
        }

        /// <summary>
        /// For asynchronous handlers, processes the data received from the connection.
        /// </summary>
        virtual protected void Read(byte[] Buffer, int Size)
        {
        }

        /// <summary>
        /// For "Delayed" handlers, inside Execute, reads data from the channel.
        /// </summary>
        /// <param name="Buffer">Pointer to the output buffer.</param>
        /// <param name="StartIndex">Index at which to start writing in the buffer.</param>
        /// <param name="Size">Number of bytes to read.</param>
        /// <returns>The actual number of bytes that were read from the connection. It's important that you always check
        ///  the number of bytes read and do not try to process the whole buffer.</returns>
        protected int ReceiveData(ref byte[] Buffer, int StartIndex, int Size)
        {
            // The write lock is needed because reading also shrinks the spool.
            FSharedResource.WaitToWrite();
            int result, i;
            try
            {
                // Takes min(available, Size). For example, with 10 bytes spooled and Size 4, it
                // returns 4 and leaves 6. The caller must make sure Buffer has room from
                // StartIndex onward.
                result = (int)SBUtils.__Global.Min(FInputSpool == null ? 0 : FInputSpool.Length, Size);
                i = FInputSpool == null ? 0 : FInputSpool.Length;
                SBUtils.__Global.SBMove(FInputSpool, 0, Buffer, StartIndex, result);
                // Moves the unread rest to the front, and then the spool is cut down to the bytes
                // still left.
                SBUtils.__Global.SBMove(FInputSpool, result, FInputSpool, 0, i - result);
                SBUtils.__Global.SetLength(ref FInputSpool, i - result);
            }
            finally
            {
                FSharedResource.Done();
            }
            return result;
        }

        /// <summary>
        /// Writes Buffer to the associated connection.
        /// </summary>
        /// <param name="Buffer">Pointer to the buffer to send.</param>
        protected void SendData(byte[] Buffer)
        {
            SendData(Buffer, 0, (Buffer == null) ? 0 : Buffer.Length);
        }

        /// <summary>
        /// Writes Buffer to the associated connection.
        /// </summary>
        /// <param name="Buffer">Pointer to the buffer to send.</param>
        ///   <param name="Offset">Offset in the buffer at the first octet that should be transmitted.</param>
        ///   <param name="Size">Number of bytes to send.</param>
        protected void SendData(byte[] Buffer, int Offset, int Size)
        {
            // Sends are dropped without error after disconnect. The unsafe-operation events wrap
            // the call even when FConnection has already been cleared.
            if (Connected)
            {
                DoUnsafeOperationStart();
                try
                {
                    if (FConnection != null)
                	    FConnection.SendData(Buffer, Offset, Size);
                }
                finally
                {
                    DoUnsafeOperationEnd();
                }
            }
        }


        /// <summary>
        /// Sends the extended data to the associated connection.
        /// </summary>
        /// <param name="Buffer">Pointer to the buffer to send.</param>
        protected void SendExtendedData(byte[] Buffer)
        {
            SendExtendedData(Buffer, 0, (Buffer == null) ? 0 : Buffer.Length);
        }

        /// <summary>
        /// Sends the extended data to the associated connection.
        /// </summary>
        /// <param name="Buffer">Pointer to the buffer to send.</param>
        /// <param name="Offset">Offset in the buffer at the first octet that should be transmitted.</param>
        ///   <param name="Size">Number of bytes to send.</param>
        protected void SendExtendedData(byte[] Buffer, int Offset, int Size)
        {
            // Same rules as SendData: nothing is sent once disconnected, and the unsafe-operation
            // events wrap the call.
            if (Connected)
            {
                DoUnsafeOperationStart();
                try
                {
                    if (FConnection != null)
                        FConnection.SendExtendedData(Buffer, Offset, Size);
                }
                finally
                {
                    DoUnsafeOperationEnd();
                }
            }
        }

        /// <summary>
        /// For "Delayed" handlers, returns the length of data available in the input buffer.
        /// </summary>
        /// <returns>The function returns the length of data available in the input buffer.</returns>
        protected int ReceiveLength()
        {
            int result;
            // A read lock is enough here because the length is only read.
            FSharedResource.WaitToRead();
            try
            {
                result = FInputSpool == null ? 0 : FInputSpool.Length;
            }
            finally
            {
                FSharedResource.Done();
            }
            return result;
        }

        /// <summary>
        /// For delayed handlers, checks if we can write to the connection.
        /// </summary>
        /// <returns>True if we have free space in the output channel window.</returns>
        protected bool ConnectionWritable()
        {
            // Returns false once the connection has been unbound. The Connected flag is not
            // checked here.
            bool result = false;
            DoUnsafeOperationStart();
            try
            {
                if (FConnection != null)
                    result = FConnection.CanSend();
            }
            finally
            {
                DoUnsafeOperationEnd();
            }
            return result;
        }

        /// <summary>
        /// Closes the channel, sending the exit code if it is to be returned.
        /// </summary>
        /// <remarks>Whether the cached information is flushed together with the exit code
        /// is controlled by the "FlushCachedData" property.</remarks>
        protected void Disconnect()
        {
            // The finally block marks the handler disconnected and raises OnDisconnect even when
            // Close throws. A later ConnClose callback cannot raise OnDisconnect a second time,
            // because this handler is unbound only through that callback.
            if (Connected)
            {
                DoUnsafeOperationStart();
                try
                {
                    if (FConnection != null)
                    {
                        // When FReturnExitCode is set, the exit code is sent with the close, and
                        // FFlushCachedData decides whether cached data is flushed first. Otherwise
                        // the channel is closed without flushing.
                        if (FReturnExitCode)
                            FConnection.Close((int)FExitCode, FFlushCachedData);
                        else
                            FConnection.Close(false);
                    }
                }
                finally
                {
                    DoUnsafeOperationEnd();
                    FConnected = false;
                    DoDisconnect();
                }
            }
        }

        /// <summary>
        /// For synchronous handlers, this method is overriden to provide the real logic
        /// of the handler.
        /// </summary>
        virtual protected void Execute()
        {
        }

        /// <summary>
        /// For synchronous handlers, returns the flag that shows if the handler was terminated.
        /// </summary>
        virtual protected bool Terminated()
        {
            // Once Terminate has been called, the flag stays true. Until then, every check asks
            // OnTerminateRequest again.
            return FTerminated ? FTerminated : this.DoTerminateRequest();
        }

        /// <summary>
        /// Raises an OnTerminateRequest event.
        /// </summary>
        protected bool DoTerminateRequest()
        {
            bool result = false;
            if (FOnTerminateRequest != null)
                FOnTerminateRequest(this, ref result);
            return result;
        }

        /// <summary>
        /// Raises an OnDisconnect event.
        /// </summary>
        protected void DoDisconnect()
        {
            if (FOnDisconnect != null)
                FOnDisconnect(this);
        }

        /// <summary>
        /// Performs the subsystem handler initialization.
        /// </summary>
        virtual protected void Initialize()
        {
        }

        /// <summary>
        /// Performs the subsystem handler cleanup.
        /// </summary>
        virtual protected void NFinalize()
        {
            UnbindConnection();
        }

        /// <summary>
        /// Gets the value indicating subsystem handler capability.
        /// </summary>
        virtual public TSBSSHSubsystemHandlerType HandlerType()
        {
            return TSBSSHSubsystemHandlerType.shtAsynchronous;
        }

        /// <summary>
        /// Creates an instance of the TElCustomSSHSubsystemHandler for the specified connection.
        /// </summary>
        /// <param name="Connection">The associated connection.</param>
        /// <param name="Delayed">True to create subsystem handler in a delayed fashion.</param>
        public TElCustomSSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed)
        {
            // The events are hooked before Initialize and Run, so data that arrives during Execute
            // is already being spooled. Data that arrives before the shared resource exists is not
            // handled.
            FConnection = Connection;

            if (Connection != null)
            {
                FConnection.OnData += ConnData;
                FConnection.OnClose += ConnClose;
                FConnection.OnError += ConnError;
                FConnection.OnEOF += ConnEOF;
            }

            // The handler starts out connected even when Connection is null; the send calls then
            // skip the work because of the null check.
            FConnected = true;

            FSharedResource = new TElSharedResource();
            FActivityFlag = new ManualResetEvent(false);

            FReturnExitCode = false;
            FExitCode = 0;

            FFlushCachedData = false;

            // Initialize runs before the subclass constructor body, so subclass fields assigned
            // there are not yet set inside it.
            Initialize();

            // When not delayed, Run is called here. For synchronous handlers Execute then blocks
            // the constructor until the loop exits.
            if (!Delayed)
                this.Run();
        }

        /// <summary>
        /// Creates an instance of the TElCustomSSHSubsystemHandler without a connection.
        /// </summary>
        public TElCustomSSHSubsystemHandler()
        {
        }

        /// <summary>
        /// Destroys an instance of the TElCustomSSHSubsystemHandler class.
        /// </summary>
        override public void Destroy()
        {
            // NFinalize runs before the event and the lock are freed, so cleanup in subclasses can
            // still use them. The event is freed under the lock, as ConnData may be spooling data.
            NFinalize();
            FSharedResource?.WaitToWrite();
            try
            {
                object Obj = FActivityFlag;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FActivityFlag = Obj as ManualResetEvent;
            }
            finally
            {
                FSharedResource?.Done();
            }

            {
                object Obj = FSharedResource;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FSharedResource = Obj as TElSharedResource;
            }

            base.Destroy();
        }

        /// <summary>
        /// Runs a "non-asychronous" subsystem handler.
        /// </summary>
        public void Run()
        {
            // Clears an earlier Terminate, so a handler can be run again. Asynchronous handlers
            // return at once, and their work happens in Read.
            FTerminated = false;
            if (HandlerType() == TSBSSHSubsystemHandlerType.shtSynchronous)
            {
                Execute();
            }
        }

        /// <summary>
        /// Signals that the handler has received the termination request. Note that
        /// you must check the "Terminated" flag and exit from Execute.
        /// </summary>
        public void Terminate()
        {
            FTerminated = true;
        }

        /// <summary>
        /// For "Delayed" handlers, waits for input data within the specifed time.
        /// </summary>
        ///   <param name="Time">Time to wait for data (in ms).</param>
        /// <returns>True if new data has arrived during the specific time interval.</returns>
        public bool WaitForInputData(int Time)
        {
            bool result;
            // Returns at once when data is already spooled, so data that came in before the flag
            // was reset is not lost.
            if (ReceiveLength() > 0)
                result = true;
            else
            {
                // The flag is reset only after a successful wait. A timeout returns false and
                // leaves it as it was.
                result = FActivityFlag.WaitOne(Time, false);
                if (result)
                    FActivityFlag.Reset();
            }
            return result;
        }

        virtual public TElCustomSSHSubsystemHandler.MetaClass GetMetaClass()
        {
            return TElCustomSSHSubsystemHandler.MetaClass.fInstance;
        }

        /// <summary>
        /// Shows whether the handler is still connected.
        /// </summary>
        protected bool Connected { get { return FConnected; } }

        /// <summary>
        /// The associated TElSSHTunnelConnection.
        /// </summary>
        public TElSSHTunnelConnection Connection { get { return FConnection; } }

        /// <summary>
        /// Indicates if all cached data is flushed before the channel is closed.
        /// </summary>
        public bool FlushCachedData { get { return FFlushCachedData; } set { FFlushCachedData = value; } }


        /// <summary>
        /// Occurs when the handler should be stopped.
        /// </summary>
        public event TSBSSHSubsystemHandlerTerminateRequest OnTerminateRequest { add { FOnTerminateRequest = Delegate.Combine(FOnTerminateRequest, value) as TSBSSHSubsystemHandlerTerminateRequest; } remove { FOnTerminateRequest = Delegate.Remove(FOnTerminateRequest, value) as TSBSSHSubsystemHandlerTerminateRequest; } }

        /// <summary>
        /// Occurs when the handler disconnects (either requested by client or by the remote).
        /// </summary>
        public event TNotifyEvent OnDisconnect { add { FOnDisconnect = Delegate.Combine(FOnDisconnect, value) as TNotifyEvent; } remove { FOnDisconnect = Delegate.Remove(FOnDisconnect, value) as TNotifyEvent; } }

        /// <summary>
        /// Occurs when a connection-sensitive operation is started (e.g. data exchange with the connection that may block).
        /// </summary>
        public event TNotifyEvent OnUnsafeOperationStart { add { FOnUnsafeOperationStart = Delegate.Combine(FOnUnsafeOperationStart, value) as TNotifyEvent; } remove { FOnUnsafeOperationStart = Delegate.Remove(FOnUnsafeOperationStart, value) as TNotifyEvent; } }
        
        /// <summary>
        /// Occurs when a connection-sensitive operation is complete.
        /// </summary>
        public event TNotifyEvent OnUnsafeOperationEnd { add { FOnUnsafeOperationEnd = Delegate.Combine(FOnUnsafeOperationEnd, value) as TNotifyEvent; } remove { FOnUnsafeOperationEnd = Delegate.Remove(FOnUnsafeOperationEnd, value) as TNotifyEvent; } }
        
        /// <summary>
        /// Occurs when the connection receives the EOF marker.</summary>
        /// <remarks>The server may decide not to terminate the channel upon receving
        /// the marker (it does by default), accordingly setting the CloseChannel flag to False.</remarks>
        public event TSSHEOFEvent OnEOF { add { FOnEOF = Delegate.Combine(FOnEOF, value) as TSSHEOFEvent; } remove { FOnEOF = Delegate.Remove(FOnEOF, value) as TSSHEOFEvent; } }
    }


    // class TElCustomSSHSubsystemHandler
}
