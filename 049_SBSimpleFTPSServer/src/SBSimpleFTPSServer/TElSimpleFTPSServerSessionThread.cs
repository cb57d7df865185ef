/*
 * Runs one FTPS client session on its own thread. The constructor wires a TElFTPSServer protocol
 * object to the handlers here, which supply control and data socket I/O, logins, path resolution
 * and file operations through a file-system adapter. Execute polls in a loop: it gives the
 * protocol object a turn, flushes the command spool and the data spool to their sockets, closes a
 * data connection once its data has drained, and enforces the handshake and session timeouts. In
 * this class the send handlers only append to the spools, and only Execute writes them to sockets.
 * Listing state is shared from the list request through the item, completion and abort handlers,
 * and FRestartAt is consumed by the next retrieve or store.
 */
using System;
using System.ComponentModel;
using SBCustomFSAdapter;

namespace SBSimpleFTPSServer
{
public class TElSimpleFTPSServerSessionThread : SBThreading.TElThread
{
	
	/// <summary>
	/// Guards Dispose so its teardown runs at most once.
	/// </summary>
	protected internal bool FDisposed;

	/// <summary>
	/// Protocol engine for this session, taken from the owner's CreateServerObject or created
	/// directly; Dispose frees it.
	/// </summary>
	protected internal SBFTPSServer.TElFTPSServer FFTPSServer;

	protected internal TElSimpleFTPSServer FOwner;

	/// <summary>
	/// Control connection passed to the constructor; Dispose frees it, so the caller gives up
	/// ownership.
	/// </summary>
	protected internal SBSocket.TElSocket FSocket;

	/// <summary>
	/// Current data connection, or null when there is none; connected outbound in active mode or
	/// accepted from FDataListeningSocket in passive mode.
	/// </summary>
	protected internal SBSocket.TElSocket FDataSocket;

	/// <summary>
	/// Pending control bytes; the array is resized on every append and send, so its length is
	/// exactly the number of bytes still to send.
	/// </summary>
	protected internal byte[] FCmdSpool;

	/// <summary>
	/// Pending data bytes; only the first FDataSpoolLen bytes are valid, and the capacity grows but
	/// never shrinks.
	/// </summary>
	protected internal byte[] FDataSpool;

	protected internal int FDataSpoolLen;

	/// <summary>
	/// Passive-mode listener, rebuilt on each passive or extended passive request and freed by
	/// CloseDataConnection.
	/// </summary>
	protected internal SBSocket.TElSocket FDataListeningSocket;

	/// <summary>
	/// Entries of a directory listing being streamed item by item, read from position
	/// FDirListIndex.
	/// </summary>
	protected internal SBCustomFSAdapter.TElVFSEntryInformationList FDirList;

	/// <summary>
	/// Single entry when a listing targets a file; FileInfoNeeded also uses it briefly and frees
	/// it.
	/// </summary>
	protected internal SBCustomFSAdapter.TElVFSEntryInformation FDirListEntry;

	protected internal int FDirListIndex;

	/// <summary>
	/// Adapter handle of the file being retrieved or stored; null between transfers.
	/// </summary>
	protected internal object FOpenedFile;

	/// <summary>
	/// True while FDirList or FDirListEntry still holds items for the protocol object to fetch.
	/// </summary>
	protected internal bool FListStarted;

	/// <summary>
	/// Compared with TickDiff of GetTickCount readings since FLastActivityTime; 0 disables the
	/// check.
	/// </summary>
	protected internal uint FSessionTimeout;

	/// <summary>
	/// Applies only until the first command arrives (FCmdReceived); 0 disables it.
	/// </summary>
	protected internal uint FHandshakeTimeout;

	/// <summary>
	/// Set by the first received command; it switches the handshake timeout off for the rest of the
	/// session.
	/// </summary>
	protected internal bool FCmdReceived;

	/// <summary>
	/// Passed to Connect when the server opens an active-mode data connection.
	/// </summary>
	protected internal uint FSocketTimeout;

	protected internal bool FAllowAnonymous;

	protected internal bool FAnonymousLogin;

	protected internal string FListenAddress;

	/// <summary>
	/// When not empty, this address is announced in passive replies instead of the listener's bound
	/// address.
	/// </summary>
	protected internal string FPassiveModeAddress;

	/// <summary>
	/// Active-mode target set by a port change; defaults to the control peer's address.
	/// </summary>
	protected internal string FDataAddress;

	/// <summary>
	/// Active-mode target port; defaults to 20 until the client sends a port change.
	/// </summary>
	protected internal int FDataPort;

	protected internal TSBSimpleFTPSServerAuthAttemptEvent FOnAuthAttempt;

	protected internal SBFTPSServer.TSBFTPSServerBeforeSendReplyEvent FOnBeforeSendReply;

	protected internal SBFTPSServer.TSBFTPSServerCommandReceivedEvent FOnCommandReceived;

	protected internal SBFTPSServer.TSBFTPSServerCommandProcessedEvent FOnCommandProcessed;

	protected internal SBFTPSServer.TSBFTPSServerTransferProgressEvent FOnTransferProgress;

	protected internal SBFTPSServer.TSBFTPSServerSiteCommandEvent FOnSiteCommand;

	protected internal SBUtils.TNotifyEvent FOnTransferCompleted;

	protected internal TSBFTPSServerExceptionEvent FOnException;

	protected internal SBUtils.TNotifyEvent FOnClose;

	protected internal SBFTPSServer.TSBFTPSServerFileAllocateEvent FOnFileAllocate;

	/// <summary>
	/// Tick count of the last successful send or receive on either connection; both timeouts
	/// measure from it.
	/// </summary>
	protected internal uint FLastActivityTime;

	protected internal string FCurrentDirectory;

	protected internal string FRootDirectory;

	/// <summary>
	/// Offset from a restart request; the next retrieve or store uses it, and almost every other
	/// handler resets it to 0.
	/// </summary>
	protected internal long FRestartAt;

	/// <summary>
	/// Copied onto each data socket when it is opened; a user's nonzero limit replaces it at login.
	/// </summary>
	protected internal int FIncomingSpeedLimit;

	protected internal int FOutgoingSpeedLimit;

	/// <summary>
	/// Deferred close request: Execute holds back control replies while it is set and closes the
	/// data connection once FDataSpoolLen reaches 0.
	/// </summary>
	protected internal bool FCloseDataConnection;

	protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter FFileSystemAdapter;

	/// <summary>
	/// When true, Dispose frees FFileSystemAdapter; set when the adapter is cloned at login.
	/// </summary>
	protected internal bool FReleaseFileSystemAdapter;

	/// <summary>
	/// Together with FDataPortRangeTo, bounds the ports that passive listeners may bind.
	/// </summary>
	protected internal int FDataPortRangeFrom;

	protected internal int FDataPortRangeTo;

	/// <summary>
	/// When true, active mode ignores the client-given address and connects to the control peer's
	/// address.
	/// </summary>
	protected internal bool FAutoAdjustPortAddress;

	protected internal SBFTPSServer.TSBFTPSServerCommandUnhandledEvent FOnCommandUnhandled;

	/// <summary>
	/// Owned by this object; the setter copies into it with Assign instead of replacing it.
	/// </summary>
	protected internal SBSocket.TElClientSocketBinding FLocalBinding;

	/// <summary>
	/// True only during HandleFTPSServerFileAppendRequest, so the store handler keeps an existing
	/// file's content.
	/// </summary>
	protected internal bool FAppend;

	/// <summary>
	/// Factory used by the threading framework to create and identify session threads.
	/// </summary>
	public class MetaClass : SBThreading.TElThread.MetaClass
	{
		internal static readonly TElSimpleFTPSServerSessionThread.MetaClass fInstance;
		
		public MetaClass()
		{
		}

		static MetaClass()
		{
			fInstance = new TElSimpleFTPSServerSessionThread.MetaClass();
		}

		public static TElSimpleFTPSServerSessionThread.MetaClass Instance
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
				return typeof(TElSimpleFTPSServerSessionThread);
			}
		}

		public virtual object @new(SBSocket.TElSocket Socket, TElSimpleFTPSServer Owner)
		{
			return new TElSimpleFTPSServerSessionThread(Socket, Owner);
		}

		/// <summary>
		/// CreateSuspended is not used; the thread gets no socket and no owner.
		/// </summary>
		public override object @new(bool CreateSuspended)
		{
			return new TElSimpleFTPSServerSessionThread(CreateSuspended);
		}

	}

	/// <summary>
	/// Session loop; it returns when the session closes, times out, is terminated or fails, and
	/// FOnClose fires on every exit path.
	/// </summary>
	protected override void Execute()
	{
		byte[] spool;
		int spoolLen;
		int sent = 0;
		uint now;
		try
		{
			FLastActivityTime = SBUtils.__Global.GetTickCount();
			FFTPSServer.Open();
			// Stops once the protocol object goes inactive; it closes itself when the peer
			// disconnects or a send fails.
			while (!Terminated && FFTPSServer.Active)
			{
				// Gives the protocol object a turn; any bytes it emits come back through the send
				// handlers and land in the spools flushed below.
				FFTPSServer.DataAvailable();
				spool = FCmdSpool;
				if (spool != null)
					spoolLen = spool.Length;
				else
					spoolLen = 0;
				// a transfer's last reply goes after its data connection has sent all and closed
				if (spoolLen > 0 && !(FCloseDataConnection && DataConnectionOpened) && FSocket.State == SBSocket.TSBSocketState.ssConnected && FSocket.CanSend(0))
				{
					// Send receives the requested count and returns the count it sent. For
					// example, with 100 bytes spooled and 40 sent, the last 60 are moved to the
					// front and the spool is cut to 60.
					sent = FCmdSpool.Length;
					if (FSocket.Send(FCmdSpool, 0, sent, ref sent) != 0)
					{
						// A control send error ends the whole session.
						FFTPSServer.Close();
						break;
					}
					else
					{
						if (sent > 0)
						{
							FLastActivityTime = SBUtils.__Global.GetTickCount();
							if (sent < FCmdSpool.Length)
								SBUtils.__Global.SBMove(FCmdSpool, sent, FCmdSpool, 0, (FCmdSpool.Length - sent));

							SBUtils.__Global.SetLength(ref FCmdSpool, (FCmdSpool.Length - sent));
						}
					}
				}

				// Data flush, limited to what the socket accepts now; the rest waits for a later
				// pass.
				if (FDataSpoolLen > 0 && DataConnectionOpened && FDataSocket.CanSend(0))
				{
					sent = FDataSpoolLen;
					// A data send error ends only the transfer and the data connection; the
					// control session continues.
					if (FDataSocket.Send(FDataSpool, 0, sent, ref sent) != 0)
					{
						FFTPSServer.CloseDataConnection();
						FFTPSServer.TransferDataFinished();
						CloseDataConnection();
					}
					else
					{

						if (sent > 0)
						{
							FLastActivityTime = SBUtils.__Global.GetTickCount();
							if (sent < FDataSpoolLen)
								SBUtils.__Global.SBMove(FDataSpool, sent, FDataSpool, 0, (FDataSpoolLen - sent));

							FDataSpoolLen -= sent;
						}
					}
				}

				// Deferred close requested by HandleFTPSServerDataConnectionClose, done only after
				// every queued data byte has been sent.
				if (DataConnectionOpened && FCloseDataConnection && FDataSpoolLen == 0)
					CloseDataConnection();


				// A client that connects but sends no command within FHandshakeTimeout is dropped.
				if (!FCmdReceived && FHandshakeTimeout > 0)
				{
					now = SBUtils.__Global.GetTickCount();
					if (SBUtils.__Global.TickDiff(FLastActivityTime, now) > FHandshakeTimeout)
					{
						FFTPSServer.Close();
						FSocket.Close( true );
						break;
					}
				}

				// Idle timeout; any successful send or receive restarts it by updating
				// FLastActivityTime.
				if (FSessionTimeout > 0)
				{
					now = SBUtils.__Global.GetTickCount();
					if (SBUtils.__Global.TickDiff(FLastActivityTime, now) > FSessionTimeout)
					{
						FFTPSServer.Close();
						FSocket.Close( true );
						break;
					}
				}

				// The control socket dropped, so the protocol object is closed; the inactive check
				// below then ends the loop.
				if (FSocket.State != SBSocket.TSBSocketState.ssConnected && FFTPSServer.Active)
					FFTPSServer.Close();

				if (Terminated)
				{
					FFTPSServer.Close();
					FSocket.Close( true );
					break;
				}

				if (!FFTPSServer.Active)
				{
					FSocket.Close( true );
					break;
				}

				
				// Polling loop; the 1 ms sleep yields the CPU between passes.
				System.Threading.Thread.Sleep(1);
			}
		}
		catch(Exception ex)
		{
				// DefaultExceptionHandler decides whether to rethrow; otherwise the error is
				// reported through FOnException and the control socket is closed.
				if (SBUtils.__Global.DefaultExceptionHandler(ex))
					throw;

			if (FOnException != null)
				FOnException( this, ex );

			FSocket.Close( true );
		}
		finally
		{
			if (FOnClose != null)
				FOnClose( this );
		}
	}

	/// <summary>
	/// Active mode connects out and frees the socket on any failure, so FDataSocket is null
	/// afterwards. Passive mode tries one Accept, and FDataSocket may stay null until a later call.
	/// </summary>
	protected internal void OpenDataConnection()
	{
		int connectResult;
		object obj;
		if (!FFTPSServer.PassiveMode)
		{
			FDataSocket = new SBSocket.TElSocket();
			FDataSocket.ApplySettings(FOwner.SocketSettings);
			FDataSocket.UseIPv6 = FOwner.UseIPv6;
			// A client-given address is used only when AutoAdjustPortAddress is off; otherwise the
			// data connection goes to the control peer.
			if (((FDataAddress != null) ? FDataAddress.Length : 0) > 0 && !AutoAdjustPortAddress)
				FDataSocket.Address = FDataAddress;
			else
				FDataSocket.Address = FSocket.RemoteAddress;

			FDataSocket.Port = FDataPort;
			FDataSocket.IncomingSpeedLimit = FIncomingSpeedLimit;
			FDataSocket.OutgoingSpeedLimit = FOutgoingSpeedLimit;
			FDataSocket.OutgoingLocalBinding = FLocalBinding;
			try
			{
				connectResult = FDataSocket.Connect((int)FSocketTimeout);
			}
			catch(Exception)
			{
				
				// A thrown connect error is handled the same way as a nonzero result.
				connectResult = -1;
			}
			if (connectResult != 0)
			{
				obj = FDataSocket;
				SBUtils.__Global.FreeAndNil(ref obj);
				FDataSocket = (SBSocket.TElSocket) obj;
			}
		}
		else
			if (FDataListeningSocket != null)
		{
			FDataListeningSocket.Accept(1, ref FDataSocket);
			if (FDataSocket != null)
			{
				FDataSocket.IncomingSpeedLimit = FIncomingSpeedLimit;
				FDataSocket.OutgoingSpeedLimit = FOutgoingSpeedLimit;
				FDataSocket.ApplySettings(FOwner.SocketSettings);
				// With the global quick-disposal flag, the listener is freed right after the first
				// accept, so each passive request serves one connection.
				if (__Global.G_FTPQuickListeningSocketDisposal)
				{
					obj = FDataListeningSocket;
					SBUtils.__Global.FreeAndNil(ref obj);
					FDataListeningSocket = (SBSocket.TElSocket) obj;
				}
			}
		}

		// A new connection starts without a pending deferred close.
		FCloseDataConnection = false;
	}

	/// <summary>
	/// Drops any unsent data and frees both the listener and the data socket, leaving both null.
	/// </summary>
	protected internal void CloseDataConnection()
	{
		FDataSpoolLen = 0;
		object obj;
		if (FDataListeningSocket != null)
		{
			FDataListeningSocket.Close( true );
			obj = FDataListeningSocket;
			SBUtils.__Global.FreeAndNil(ref obj);
			FDataListeningSocket = (SBSocket.TElSocket) obj;
		}

		if (FDataSocket != null)
		{
			FDataSocket.Close( true );
			obj = FDataSocket;
			SBUtils.__Global.FreeAndNil(ref obj);
			FDataSocket = (SBSocket.TElSocket) obj;
		}

	}

	/// <summary>
	/// Returns true and sets ErrCode when the owner is read-only; when it returns false ErrCode is
	/// left as it was, so callers set their own value.
	/// </summary>
	protected internal bool CheckReadOnly(ref int ErrCode)
	{
		bool readOnly;
		readOnly = FOwner.ReadOnly;
		if (readOnly)
			ErrCode = 0x19413;
		return readOnly;
	}

	/// <summary>
	/// Resolves Path against FCurrentDirectory into an absolute path with "/" separators. Both "/"
	/// and "\" are accepted as separators. For example, "/pub/a" with "../b/./c" gives "/pub/b/c".
	/// An empty Path returns the current directory, and a leading separator ignores it. A ".."
	/// above the root returns "", which callers treat as an invalid path.
	/// </summary>
	protected internal string AppendToCurrentDirectory(string Path)
	{
		string joined;
		SBStringList.TElStringList parts = null;
		int start, stop, last;
		string result;
		if (((Path != null) ? Path.Length : 0) == 0)
			return FCurrentDirectory;

		try
		{
			parts = new SBStringList.TElStringList();
			if (Path[0] != '/' && Path[0] != '\\')
			{
				start = 0;
				while (start <= ((FCurrentDirectory != null) ? FCurrentDirectory.Length : 0) - 1)
				{
					// Skips a single separator; with doubled separators the next pass finds an
					// empty segment, and the stop > start test drops it.
					if (FCurrentDirectory[start] == '/' || FCurrentDirectory[start] == '\\')
						start++;

					stop = start;
					while (stop <= ((FCurrentDirectory != null) ? FCurrentDirectory.Length : 0) - 1 && FCurrentDirectory[stop] != '/' && FCurrentDirectory[stop] != '\\')
						stop++;

					if (stop > start)
						parts.Add(SBStrUtils.__Global.StringSubstring(FCurrentDirectory, start, stop - start));

					start = stop;
				}
			}

			start = 0;
			while (start <= ((Path != null) ? Path.Length : 0) - 1)
			{
				if (Path[start] == '/' || Path[start] == '\\')
					start++;

				stop = start;
				while (stop <= ((Path != null) ? Path.Length : 0) - 1 && Path[stop] != '/' && Path[stop] != '\\')
					stop++;

				if (stop > start)
					parts.Add(SBStrUtils.__Global.StringSubstring(Path, start, stop - start));

				start = stop;
			}

			start = 0;
			while (start < parts.Count)
			{
				// Each ".." removes itself and the segment before it. For example, [pub, a, .., b]
				// at index 2 becomes [pub, b], and the scan resumes at index 1.
				if (parts.Strings[start] == "..")
				{
					if (start == 0)
						return "";

					parts.RemoveAt(start);
					parts.RemoveAt(start - 1);
					start--;
				}
				else
					if (parts.Strings[start] == ".")
					parts.RemoveAt(start);
				else
					start++;
			}

			// Every segment cancelled out, so the path resolves to the root.
			if (parts.Count == 0)
				result = "/";
			else
			{
				joined = "";
				last = parts.Count - 1;
				start = 0;
				if (start <= last)
					do
				{
					// Each segment gets a leading "/", so the result starts with a separator and
					// never ends with one.
					joined = joined + "/" + parts.Strings[start];
					start++;
				} while (start != last + 1);
				result = joined;
			}
		}
		finally
		{
			object obj = parts;
			SBUtils.__Global.FreeAndNil(ref obj);
			parts = (SBStringList.TElStringList) obj;
		}
		return result;
	}

	/// <summary>
	/// Resolves Path, then switches "/" to the adapter's separator; an empty result stays empty so
	/// callers can reject it.
	/// </summary>
	protected internal string LocalPathForPath(string Path)
	{
		string result;
		result = AppendToCurrentDirectory(Path);
		if (((result != null) ? result.Length : 0) > 0)
			result = result.Replace('/', FFileSystemAdapter.PathSeparator);

		return result;
	}

	/// <summary>
	/// Copies only the attributes FTPSAttributes asks for, then sets IncludedAttributes to 2 plus
	/// the bits actually filled. For example, a request for bits 1 and 8 yields 2|1|8 = 11. Name is
	/// always copied.
	/// </summary>
	protected internal void ConvertFileAttributes(SBCustomFSAdapter.TElVFSEntryInformation VFSEntry, SBFTPSServer.TElFTPSServerFileInfo FTPSAttributes)
	{
		int included = 2;
		FTPSAttributes.Name = VFSEntry.Name;
		if (FTPSAttributes.AttributeIncluded(1))
		{
			FTPSAttributes.Size = VFSEntry.Size;
			included |= 1;
		}

		if (FTPSAttributes.AttributeIncluded(4))
		{
			if (VFSEntry.FileType == TSBFileType.ftDirectory)
				FTPSAttributes.FileType = SBFTPSServer.TSBFTPSServerFileType.fstDirectory;
			else
				FTPSAttributes.FileType = SBFTPSServer.TSBFTPSServerFileType.fstFile;

			included |= 4;
		}

		if (FTPSAttributes.AttributeIncluded(8))
		{
			FTPSAttributes.ModificationDate = VFSEntry.DateModified;
			included |= 8;
		}

		if (FTPSAttributes.AttributeIncluded(16))
		{
			FTPSAttributes.CreationDate = VFSEntry.DateCreated;
			included |= 16;
		}

		FTPSAttributes.IncludedAttributes = included;
	}

	/// <summary>
	/// Writes incoming upload bytes to the open file; an adapter error becomes an exception thrown
	/// back into the protocol object. With no open file the bytes are dropped.
	/// </summary>
	protected internal void HandleFTPSServerTransferDataAvailable(object Sender, byte[] Buffer)
	{
		int errorCode = 0;
		if (FOpenedFile != null)
		{
			FFileSystemAdapter.FileWrite(FOpenedFile, Buffer, 0, (Buffer != null) ? Buffer.Length : 0, ref errorCode);
			if (errorCode != 0)
				throw new EElSimpleFTPSServerError(errorCode, "Write operation failed due to error %d", errorCode);
		}

	}

	/// <summary>
	/// Appends outgoing data to FDataSpool, growing it by at least 16384 bytes. For example,
	/// capacity 66560, length 60000 and a 10000-byte buffer give newLen 70000, and the capacity
	/// becomes max(70000, 82944) = 82944.
	/// </summary>
	protected internal void HandleFTPSServerDataSend(object Sender, byte[] Buffer)
	{
		int oldLen = FDataSpoolLen;
		int newLen = oldLen + ((Buffer != null) ? Buffer.Length : 0);
		if (((FDataSpool != null) ? FDataSpool.Length : 0) < newLen)
			SBUtils.__Global.SetLength( ref FDataSpool, (int)(SBUtils.__Global.Max((long)newLen, (long)(((FDataSpool != null) ? FDataSpool.Length : 0) + 16384))));

		SBUtils.__Global.SBMove(Buffer, 0, FDataSpool, oldLen, (Buffer != null) ? Buffer.Length : 0);
		FDataSpoolLen = newLen;
	}

	/// <summary>
	/// Grows the command spool to exactly its old length plus the buffer, keeping its length equal
	/// to the bytes pending.
	/// </summary>
	protected internal void HandleFTPSServerCmdSend(object Sender, byte[] Buffer)
	{
		int oldLen = ((FCmdSpool != null) ? FCmdSpool.Length : 0);
		SBUtils.__Global.SetLength( ref FCmdSpool, oldLen + ((Buffer != null) ? Buffer.Length : 0));
		SBUtils.__Global.SBMove(Buffer, 0, FCmdSpool, oldLen, (Buffer != null) ? Buffer.Length : 0);
	}

	/// <summary>
	/// The file is closed before FOnTransferCompleted runs, so listeners see the transfer finished.
	/// </summary>
	protected internal void HandleFTPSServerTransferCompleted(object Sender)
	{
		if (FOpenedFile != null)
		{
			FFileSystemAdapter.FileClose(FOpenedFile);
			FOpenedFile = null;
		}

		if (FOnTransferCompleted != null)
			FOnTransferCompleted( this );

	}

	protected internal void HandleFTPSServerOpen(object Sender)
	{
		FRestartAt = 0L;
	}

	protected internal void HandleFTPSServerClose(object Sender)
	{
		FRestartAt = 0L;
	}

	/// <summary>
	/// Only flags the data connection for closing, so Execute can first flush queued data; the file
	/// is closed at once.
	/// </summary>
	protected internal void HandleFTPSServerDataConnectionClose(object Sender)
	{
		if (DataConnectionOpened)
			FCloseDataConnection = true;

		if (FOpenedFile != null)
		{
			FFileSystemAdapter.FileClose(FOpenedFile);
			FOpenedFile = null;
		}

	}

	/// <summary>
	/// Frees whichever listing source is still held and resets the walk, so the next list request
	/// starts clean.
	/// </summary>
	protected internal void HandleFTPSServerFileListCompleted(object Sender)
	{
		object obj;
		FRestartAt = 0L;
		if (FListStarted)
		{
			if (FDirListEntry != null)
			{
				obj = FDirListEntry;
				SBUtils.__Global.FreeAndNil(ref obj);
				FDirListEntry = (SBCustomFSAdapter.TElVFSEntryInformation) obj;
			}
			else
				if (FDirList != null)
			{
				obj = FDirList;
				SBUtils.__Global.FreeAndNil(ref obj);
				FDirList = (SBCustomFSAdapter.TElVFSEntryInformationList) obj;
			}

			FDirListIndex = 0;
			FListStarted = false;
		}

	}

	/// <summary>
	/// Closes the open file and drops any listing in progress; the data connection itself is left
	/// as it is.
	/// </summary>
	protected internal void HandleFTPSServerAbortTransfer(object Sender)
	{
		object obj;
		FRestartAt = 0L;
		if (FOpenedFile != null)
		{
			FFileSystemAdapter.FileClose(FOpenedFile);
			FOpenedFile = null;
		}

		if (FListStarted)
		{
			if (FDirListEntry != null)
			{
				obj = FDirListEntry;
				SBUtils.__Global.FreeAndNil(ref obj);
				FDirListEntry = (SBCustomFSAdapter.TElVFSEntryInformation) obj;
			}
			else
			{
				obj = FDirList;
				SBUtils.__Global.FreeAndNil(ref obj);
				FDirList = (SBCustomFSAdapter.TElVFSEntryInformationList) obj;
			}

			FListStarted = false;
			FDirListIndex = 0;
		}

	}

	protected internal void HandleFTPSServerCommandProcessed(object Sender, string Command, int ReplyCode)
	{
		if (FOnCommandProcessed != null)
			FOnCommandProcessed( this, Command, ReplyCode );

	}

	/// <summary>
	/// Reports fcsConnected when a socket is already up. Otherwise it tries to open one and reports
	/// fcsPending if a passive listener is still waiting, or if an active socket exists in a
	/// nonzero state; else it reports fcsDisconnected.
	/// </summary>
	protected internal void HandleFTPSServerDataConnectionNeeded(object Sender, ref SBFTPSServer.TSBFTPSConnectionStatus Status)
	{
		if (DataConnectionOpened)
			Status = SBFTPSServer.TSBFTPSConnectionStatus.fcsConnected;
		else
		{
			OpenDataConnection();
			Status = SBFTPSServer.TSBFTPSConnectionStatus.fcsDisconnected;
			if (DataConnectionOpened)
				Status = SBFTPSServer.TSBFTPSConnectionStatus.fcsConnected;
			else
				if (FFTPSServer.PassiveMode && FDataListeningSocket != null)
				Status = SBFTPSServer.TSBFTPSConnectionStatus.fcsPending;
			else
				if (!FFTPSServer.PassiveMode && FDataSocket != null && FDataSocket.State != 0)
				Status = SBFTPSServer.TSBFTPSConnectionStatus.fcsPending;
		}
	}

	protected internal void HandleFTPSServerCommandUnhandled(object Sender, string Command, string Parameters, ref bool Ignore)
	{
		if (FOnCommandUnhandled != null)
			FOnCommandUnhandled( this, Command, Parameters, ref Ignore );

	}

	protected internal void HandleFTPSServerCommandReceived(object Sender, string Command, string Parameters, ref bool Ignore)
	{
		// The first command disables the handshake timeout in Execute.
		FCmdReceived = true;
		if (FOnCommandReceived != null)
			FOnCommandReceived( this, Command, Parameters, ref Ignore );

	}

	protected internal void HandleFTPSServerTransferProgress(object Sender, long Progress, long Total, ref bool Abort)
	{
		if (FOnTransferProgress != null)
			FOnTransferProgress( this, Progress, Total, ref Abort );

	}

	/// <summary>
	/// Reads control bytes only when the socket reports readable data, so it does not block. Zero
	/// bytes from a readable socket mean the peer closed, and the protocol object is closed. A
	/// receive error is thrown as an exception.
	/// </summary>
	protected internal void HandleFTPSServerCmdReceive(object Sender, ref byte[] Buffer, int MaxSize, out int Written)
	{
		int result, received;
		received = 0;
		if (FSocket.State == SBSocket.TSBSocketState.ssConnected && FSocket.CanReceive(0))
		{
			result = FSocket.Receive(ref Buffer, MaxSize, ref received);
			if (result != 0)
				throw new EElSimpleFTPSServerError("Control channel transfer error");

			if (received > 0)
				FLastActivityTime = SBUtils.__Global.GetTickCount();
			else
				if (received == 0)
				FFTPSServer.Close();

			Written = received;
		}
		else
			Written = 0;

	}

	/// <summary>
	/// In passive mode the client's data connection is accepted here on first use.
	/// </summary>
	protected internal void HandleFTPSServerDataReceive(object Sender, ref byte[] Buffer, int MaxSize, out int Written)
	{
		int result;
		if (FFTPSServer.PassiveMode && FDataListeningSocket != null && FDataSocket == null)
			OpenDataConnection();

		if (FDataSocket != null && FDataSocket.State == SBSocket.TSBSocketState.ssConnected && FDataSocket.CanReceive(0))
		{
			Written = 0;
			result = FDataSocket.Receive(ref Buffer, MaxSize, ref Written);
			if (result != 0)
				throw new EElSimpleFTPSServerError("Data channel transfer error");

			if (Written > 0)
				FLastActivityTime = SBUtils.__Global.GetTickCount();
			else
				if (Written == 0)
				FFTPSServer.CloseDataConnection();

		}
		else
			Written = 0;

	}

	/// <summary>
	/// Back-pressure: once 262144 bytes are queued it returns 0 so Execute can drain the spool
	/// first. Otherwise it reads up to MaxSize bytes from the file and signals the end of data when
	/// the position reaches the file size.
	/// </summary>
	protected internal void HandleFTPSServerTransferDataNeeded(object Sender, ref byte[] Buffer, int MaxSize, out int Written)
	{
		int errorCode = 0;
		if (FDataSpoolLen < 262144 && FOpenedFile != null)
		{
			Written = FFileSystemAdapter.FileRead(FOpenedFile, Buffer, 0, MaxSize, ref errorCode);
			if (errorCode != 0)
				throw new EElSimpleFTPSServerError(errorCode, "Read operation failed due to error %d", errorCode);

			if (FFileSystemAdapter.FileGetPosition(FOpenedFile) == FFileSystemAdapter.FileGetSize(FOpenedFile))
				FFTPSServer.TransferDataFinished();
		}
		else
			Written = 0;

	}

	/// <summary>
	/// "anonymous" is matched without regard to case and allowed only if AllowAnonymous is set; any
	/// other name passes here and is checked at the password step.
	/// </summary>
	protected internal void HandleFTPSServerUsernameReceived(object Sender, string Login, ref bool Allow, ref bool NeedsPassword)
	{
		if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Login), "anonymous") == 0)
			Allow = AllowAnonymous;
		else
			Allow = true;

		NeedsPassword = true;
	}

	/// <summary>
	/// FOnAuthAttempt runs after the built-in decision and may reverse it either way. The user list
	/// is locked only while the user record is read. A matching user's BasePath replaces
	/// RootDirectory, and its nonzero speed limits replace the session's limits.
	/// </summary>
	protected internal void HandleFTPSServerPasswordAuth(object Sender, string Login, string Password, ref bool Allow)
	{
		if (AllowAnonymous && SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Login), "anonymous") == 0)
		{
			Allow = true;
			if (FOnAuthAttempt != null)
				FOnAuthAttempt( this, Login, Password, ref Allow );

			if (Allow)
				FAnonymousLogin = true;

		}
		else
		{
			FOwner.Users.Lock();
			try
			{
				SBFTPSServer.TElFTPSUser user = FOwner.Users.FindFTPSUser(Login);
				if (user != null)
				{
					Allow = user.IsValidPassword(Password);
					if (!SBStrUtils.__Global.StringIsEmpty( user.BasePath))
						RootDirectory = user.BasePath;

					if (user.IncomingSpeedLimit != 0)
						FIncomingSpeedLimit = user.IncomingSpeedLimit;

					if (user.OutgoingSpeedLimit != 0)
						FOutgoingSpeedLimit = user.OutgoingSpeedLimit;

				}
				else
					Allow = false;

			}
			finally
			{
				FOwner.Users.Unlock();
			}

			if (FOnAuthAttempt != null)
				FOnAuthAttempt( this, Login, Password, ref Allow );

			// Any non-anonymous login attempt clears the anonymous flag, whatever the outcome.
			FAnonymousLogin = false;
		}

		// On the first successful login the owner's adapter is cloned and rooted at
		// FRootDirectory; this thread owns the clone and frees it in Dispose.
		if (Allow && FFileSystemAdapter == null)
		{
			FFileSystemAdapter = FOwner.CurrentFSAdapter().Clone();
			FFileSystemAdapter.BasePath = FRootDirectory;
			FReleaseFileSystemAdapter = true;
		}

	}

	protected internal void HandleFTPSServerWorkingDirectoryRequest(object Sender, ref string Directory, ref int ErrorCode)
	{
		FRestartAt = 0L;
		Directory = FCurrentDirectory;
		ErrorCode = 0;
	}

	/// <summary>
	/// Directory is replaced with the resolved absolute path for the reply; read-only mode leaves
	/// the error set by CheckReadOnly.
	/// </summary>
	protected internal void HandleFTPSServerMakeDirectoryRequest(object Sender, ref string Directory, ref int ErrorCode)
	{
		string path;
		string localPath;
		FRestartAt = 0L;
		if (!CheckReadOnly(ref ErrorCode))
		{
			ErrorCode = 0;
			path = AppendToCurrentDirectory(Directory);
			if (((path != null) ? path.Length : 0) > 0)
			{
				Directory = path;
				localPath = LocalPathForPath(path);
				if (((localPath != null) ? localPath.Length : 0) > 0)
					ErrorCode = FFileSystemAdapter.DirectoryMake(localPath);

			}

		}

	}

	/// <summary>
	/// Removes the directory only when the adapter reports that it exists.
	/// </summary>
	protected internal void HandleFTPSServerRemoveDirectoryRequest(object Sender, ref string Directory, ref int ErrorCode)
	{
		string path;
		FRestartAt = 0L;
		if (!CheckReadOnly(ref ErrorCode))
		{
			ErrorCode = 0;
			path = AppendToCurrentDirectory(Directory);
			if (((path != null) ? path.Length : 0) > 0)
			{
				path = LocalPathForPath(path);
				if (((path != null) ? path.Length : 0) > 0 && FFileSystemAdapter.DirectoryExists(path))
					ErrorCode = FFileSystemAdapter.DirectoryRemove(path);

			}

		}

	}

	/// <summary>
	/// Records the offset for the next retrieve or store; the client must send the transfer command
	/// next, because other handlers reset it.
	/// </summary>
	protected internal void HandleFTPSServerRestartTransferRequest(object Sender, long Position, ref bool Success)
	{
		FRestartAt = Position;
		Success = true;
	}

	/// <summary>
	/// The directory must exist through the adapter; the stored current directory is the resolved
	/// absolute path, or "/" when resolution gave an empty string.
	/// </summary>
	protected internal void HandleFTPSServerChangeDirectoryRequest(object Sender, ref string Directory, ref int ErrorCode)
	{
		string path;
		FRestartAt = 0L;
		path = AppendToCurrentDirectory(Directory);
		if (FFileSystemAdapter.DirectoryExists(LocalPathForPath(path)))
		{
			if (((path != null) ? path.Length : 0) > 0)
				FCurrentDirectory = path;
			else
				FCurrentDirectory = "/";

			ErrorCode = 0;
		}
		else
			ErrorCode = 0x19403;

	}

	/// <summary>
	/// Connects out at once when the client names a port, and reports success either way; a failed
	/// connect leaves FDataSocket null, which HandleFTPSServerDataConnectionNeeded reports later.
	/// </summary>
	protected internal void HandleFTPSServerDataPortChange(object Sender, string Address, int Port, ref bool Success)
	{
		FRestartAt = 0L;
		FDataAddress = Address;
		FDataPort = Port;
		OpenDataConnection();
		Success = true;
	}

	/// <summary>
	/// Replaces any previous listener with a fresh one on an ephemeral port inside the configured
	/// range. The announced address is PassiveModeAddress when set; a wildcard bind announces the
	/// control socket's local address instead.
	/// </summary>
	protected internal void HandleFTPSServerPassiveModeRequest(object Sender, ref string Address, ref int Port, ref bool Success)
	{
		Success = false;
		object obj;
		if (FDataListeningSocket != null)
		{
			obj = FDataListeningSocket;
			SBUtils.__Global.FreeAndNil(ref obj);
			FDataListeningSocket = (SBSocket.TElSocket) obj;
		}

		FDataListeningSocket = new SBSocket.TElSocket((Component)null);
		FDataListeningSocket.ListenBinding.LocalIntfAddress = FListenAddress;
		FDataListeningSocket.ListenBinding.Port = 0;
		FDataListeningSocket.ListenBinding.PortRangeFrom = FDataPortRangeFrom;
		FDataListeningSocket.ListenBinding.PortRangeTo = FDataPortRangeTo;
		FDataListeningSocket.UseIPv6 = false;
		FDataListeningSocket.ListenBinding.DualStack = FOwner.FSocketSettings.DualStack;
		try
		{
			if (FDataListeningSocket.Bind() != 0)
				throw new EElSimpleFTPSServerError("Failed to bind server socket");

			if (FDataListeningSocket.Listen() != 0)
				throw new EElSimpleFTPSServerError("Failed to bind server socket");

			Port = FDataListeningSocket.BoundPort;
			if (((FPassiveModeAddress != null) ? FPassiveModeAddress.Length : 0) > 0)
				Address = FPassiveModeAddress;
			else
				if (FDataListeningSocket.BoundAddress == "0.0.0.0")
				Address = FSocket.BoundAddress;
			else
				Address = FDataListeningSocket.BoundAddress;

			Success = true;
		}
		catch(Exception ex)
		{
				// If the error is not rethrown, the session thread is terminated and Success stays
				// false.
				if (SBUtils.__Global.DefaultExceptionHandler(ex))
					throw;

			Terminate();
		}
	}

	protected internal void HandleFTPSServerExtPassiveModeRequest(object Sender, string Protocol, ref int Port, ref bool Success)
	{
		Success = false;
		object obj;
		if (FDataListeningSocket != null)
		{
			obj = FDataListeningSocket;
			SBUtils.__Global.FreeAndNil(ref obj);
			FDataListeningSocket = (SBSocket.TElSocket) obj;
		}

		// Protocol "1" on an IPv6 control connection or "2" on an IPv4 one is refused with Success
		// false.
		if ((Protocol == "1" && FSocket.UsingIPv6) || (Protocol == "2" && !FSocket.UsingIPv6))
			return;

		FDataListeningSocket = new SBSocket.TElSocket((Component)null);
		// Binds on the control connection's local address, since only a port goes back to the
		// client.
		FDataListeningSocket.ListenBinding.LocalIntfAddress = FSocket.BoundAddress;
		FDataListeningSocket.ListenBinding.Port = 0;
		FDataListeningSocket.ListenBinding.PortRangeFrom = FDataPortRangeFrom;
		FDataListeningSocket.ListenBinding.PortRangeTo = FDataPortRangeTo;
		FDataListeningSocket.UseIPv6 = (Protocol == "2") || FSocket.UsingIPv6;
		if (FDataListeningSocket.UseIPv6)
			FDataListeningSocket.ListenBinding.DualStack = FOwner.SocketSettings.DualStack;

		try
		{
			if (FDataListeningSocket.Bind() != 0)
				throw new EElSimpleFTPSServerError("Failed to bind server socket");

			if (FDataListeningSocket.Listen() != 0)
				throw new EElSimpleFTPSServerError("Failed to bind server socket");

			Port = FDataListeningSocket.BoundPort;
			Success = true;
		}
		catch(Exception ex)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(ex))
				throw;

			Terminate();
		}
	}

	/// <summary>
	/// Strips a leading "-l" option. A path containing "*" becomes a mask applied to the current
	/// directory, with directories removed from the results. A directory is enumerated, and a plain
	/// file becomes a one-entry listing. Anything else leaves ErrorCode 0 with no listing started.
	/// </summary>
	protected internal void HandleFTPSServerFileListRequest(object Sender, ref string Directory, ref int ErrorCode)
	{
		string localPath, mask = "*.*";
		object obj;
		FRestartAt = 0L;
		ErrorCode = 0;
		bool maskGiven = false;
		if (SBStrUtils.__Global.StringStartsWith(Directory, "-l"))
		{
			Directory = SBStrUtils.__Global.StringReplace(Directory, "-l", "");
			if (SBStrUtils.__Global.StringStartsWith(Directory, " "))
				Directory = SBStrUtils.__Global.StringTrimStart(Directory);

		}

		if (SBStrUtils.__Global.StringIndexOf(Directory, '*')>= 0)
		{
			localPath = LocalPathForPath(FCurrentDirectory);
			mask = Directory;
			maskGiven = true;
		}
		else
			localPath = LocalPathForPath(AppendToCurrentDirectory(Directory));

		if (FFileSystemAdapter.DirectoryExists(localPath) || maskGiven)
		{
			ErrorCode = FFileSystemAdapter.EnumDirectoryEntries(localPath, mask, false, out FDirList);
			if (ErrorCode == 0)
			{
				// The Count check is needed because RemoveDirectories indexes Count - 1 before
				// testing it.
				if (maskGiven && FDirList.Count > 0)
					RemoveDirectories(FDirList);

				FListStarted = true;
				FDirListIndex = 0;
			}
		}
		else
			if (FFileSystemAdapter.FileExists(localPath))
		{
			FDirListEntry = new SBCustomFSAdapter.TElVFSEntryInformation();
			ErrorCode = FFileSystemAdapter.GetEntryInformation(localPath, FDirListEntry);
			if (ErrorCode != 0)
			{
				obj = FDirListEntry;
				SBUtils.__Global.FreeAndNil(ref obj);
				FDirListEntry = (SBCustomFSAdapter.TElVFSEntryInformation) obj;
			}
			else
				FListStarted = true;
		}

		SBUtils.__Global.ReleaseString( ref localPath);
		SBUtils.__Global.ReleaseString( ref mask);
	}

	/// <summary>
	/// Hands out one entry per call. ErrorCode stays at its initial nonzero value when nothing is
	/// left, which ends the listing. For example, with [".", "..", "a"] and a command other than
	/// LIST, the first call skips to index 2, returns "a", and then frees the list.
	/// </summary>
	protected internal void HandleFTPSServerFileListItemRequest(object Sender, SBFTPSServer.TElFTPSServerFileInfo FileInfo, ref int ErrorCode)
	{
		bool isList;
		object obj;
		FRestartAt = 0L;
		ErrorCode = 0x19800;
		if (FListStarted)
		{
			if (FDirListEntry != null)
			{
				ConvertFileAttributes(FDirListEntry, FileInfo);
				obj = FDirListEntry;
				SBUtils.__Global.FreeAndNil(ref obj);
				FDirListEntry = (SBCustomFSAdapter.TElVFSEntryInformation) obj;
				FListStarted = false;
				ErrorCode = 0;
			}
			else
			{
				isList = FFTPSServer.LastTransferCommand == "LIST";
				// "." and ".." are passed through only for LIST; every other listing command skips
				// them.
				while (!isList && FDirListIndex < FDirList.Count && (FDirList[FDirListIndex].Name == "." || FDirList[FDirListIndex].Name == ".."))
					FDirListIndex++;

				if (FDirListIndex < FDirList.Count)
				{
					ConvertFileAttributes(FDirList[FDirListIndex], FileInfo);
					FDirListIndex++;
					ErrorCode = 0;
				}

				if (FDirListIndex >= FDirList.Count)
				{
					FListStarted = false;
					obj = FDirList;
					SBUtils.__Global.FreeAndNil(ref obj);
					FDirList = (SBCustomFSAdapter.TElVFSEntryInformationList) obj;
				}
			}
		}

	}

	/// <summary>
	/// Opens the file for shared reading into FOpenedFile. The stored restart offset is applied
	/// only when it lies strictly inside the file; otherwise reading starts at 0. It is cleared
	/// afterwards in either case.
	/// </summary>
	protected internal void HandleFTPSServerFileRetrieveRequest(object Sender, string Path, ref int ErrorCode)
	{
		string localPath;
		ErrorCode = 0x19800;
		localPath = LocalPathForPath(AppendToCurrentDirectory(Path));
		if (((localPath != null) ? localPath.Length : 0) > 0)
		{
			try
			{
				ErrorCode = FFileSystemAdapter.FileOpen(localPath, 1u, TSBFileShareMode.smSharedRead, ref FOpenedFile);
				if (ErrorCode == 0)
				{
					if (FRestartAt > 0 && FRestartAt<FFileSystemAdapter.FileGetSize(FOpenedFile))
						FFileSystemAdapter.FileSeek(FOpenedFile, FRestartAt, TSBFileSeekOrigin.soBeginning);

					FRestartAt = 0L;
				}
			}
			catch(Exception ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(ex))
					throw;
			}
		}

	}

	/// <summary>
	/// Uses FDirListEntry as scratch space and always frees it; ErrorCode stays nonzero if the
	/// entry cannot be read.
	/// </summary>
	protected internal void HandleFTPSServerFileInfoNeeded(object Sender, string Path, SBFTPSServer.TElFTPSServerFileInfo FileInfo, ref int ErrorCode)
	{
		string path;
		object obj;
		ErrorCode = 0x19800;
		path = LocalPathForPath(AppendToCurrentDirectory(Path));
		FDirListEntry = new SBCustomFSAdapter.TElVFSEntryInformation();
		try
		{
			if (FFileSystemAdapter.GetEntryInformation(path, FDirListEntry) == 0)
			{
				ConvertFileAttributes(FDirListEntry, FileInfo);
				ErrorCode = 0;
			}
		}
		finally
		{
			obj = FDirListEntry;
			SBUtils.__Global.FreeAndNil(ref obj);
			FDirListEntry = (SBCustomFSAdapter.TElVFSEntryInformation) obj;
		}
	}

	/// <summary>
	/// With no FOnFileAllocate handler, every allocation request succeeds.
	/// </summary>
	protected internal void HandleFTPSServerFileAllocate(object Sender, long Size, ref bool Success)
	{
		FRestartAt = 0L;
		if (FOnFileAllocate != null)
			FOnFileAllocate( this, Size, ref Success );
		else
			Success = true;

	}

	/// <summary>
	/// An existing file is opened with mode 2, plus 16 when neither appending nor restarting; a new
	/// file is opened with mode 4. Adapter exceptions that are not rethrown leave ErrorCode at its
	/// initial nonzero value.
	/// </summary>
	protected internal void HandleFTPSServerFileStoreRequest(object Sender, string Path, ref int ErrorCode)
	{
		string localPath;
		if (!CheckReadOnly(ref ErrorCode))
		{
			ErrorCode = 0x19800;
			localPath = LocalPathForPath(AppendToCurrentDirectory(Path));
			if (((localPath != null) ? localPath.Length : 0) > 0)
			{
				try
				{
					if (FFileSystemAdapter.FileExists(localPath))
					{
						uint openMode = 2u;
						if (!FAppend && FRestartAt == 0)
							openMode |= 16u;

						ErrorCode = FFileSystemAdapter.FileOpen(localPath, openMode, TSBFileShareMode.smNone, ref FOpenedFile);
					}
					else
						ErrorCode = FFileSystemAdapter.FileOpen(localPath, 4u, TSBFileShareMode.smNone, ref FOpenedFile);

					if (ErrorCode == 0)
					{
						// For example, size 1000 with restart 400 writes from offset 400; an
						// offset at or past the size writes from the end.
						if (FRestartAt<FFileSystemAdapter.FileGetSize(FOpenedFile))
							FFileSystemAdapter.FileSeek(FOpenedFile, FRestartAt, TSBFileSeekOrigin.soBeginning);
						else
							FFileSystemAdapter.FileSeek(FOpenedFile, 0L, TSBFileSeekOrigin.soEnd);

						FRestartAt = 0L;
					}
				}
				catch(Exception ex)
				{
						if (SBUtils.__Global.DefaultExceptionHandler(ex))
							throw;

					ErrorCode = 0x19800;
				}
			}

		}

	}

	/// <summary>
	/// FAppend is set around the store call and cleared in finally, so it cannot leak into a later
	/// store; a successful open is then moved to the end of the file.
	/// </summary>
	protected internal void HandleFTPSServerFileAppendRequest(object Sender, string Path, ref int ErrorCode)
	{
		FRestartAt = 0L;
		FAppend = true;
		try
		{
			HandleFTPSServerFileStoreRequest(Sender, Path, ref ErrorCode);
			if (ErrorCode == 0)
				FFileSystemAdapter.FileSeek(FOpenedFile, 0L, TSBFileSeekOrigin.soEnd);

		}
		finally
		{
			FAppend = false;
		}
	}

	/// <summary>
	/// A missing file returns its own error code without calling the adapter.
	/// </summary>
	protected internal void HandleFTPSServerFileRemoveRequest(object Sender, string Path, ref int ErrorCode)
	{
		string localPath;
		FRestartAt = 0L;
		if (!CheckReadOnly(ref ErrorCode))
		{
			ErrorCode = 0x19800;
			localPath = LocalPathForPath(AppendToCurrentDirectory(Path));
			if (FFileSystemAdapter.FileExists(localPath))
				ErrorCode = FFileSystemAdapter.FileDelete(localPath);
			else
				ErrorCode = 0x19402;

		}

	}

	/// <summary>
	/// Both names are resolved against the current directory before the adapter moves the file.
	/// </summary>
	protected internal void HandleFTPSServerFileRenameRequest(object Sender, string OldName, string NewName, ref int ErrorCode)
	{
		string oldPath, newPath;
		FRestartAt = 0L;
		if (!CheckReadOnly(ref ErrorCode))
		{
			oldPath = LocalPathForPath(AppendToCurrentDirectory(OldName));
			newPath = LocalPathForPath(AppendToCurrentDirectory(NewName));
			ErrorCode = FFileSystemAdapter.FileMove(oldPath, newPath);
		}

	}

	protected internal void HandleFTPSServerStatusRequest(object Sender, ref string Status)
	{
		FRestartAt = 0L;
		Status = "OK";
	}

	protected internal void HandleFTPSServerSiteCommand(object Sender, string Parameters, ref int ErrorCode, ref string Response)
	{
		FRestartAt = 0L;
		if (FOnSiteCommand != null)
			FOnSiteCommand( this, Parameters, ref ErrorCode, ref Response );

	}

	protected internal void HandleFTPSServerBeforeSendReply(object Sender, ref int Code, ref string Reply, string Command)
	{
		if (FOnBeforeSendReply != null)
			FOnBeforeSendReply( this, ref Code, ref Reply, Command );
	}

	/// <summary>
	/// True only for an existing data socket in the connected state; a pending passive listener
	/// does not count.
	/// </summary>
	protected internal bool GetDataConnectionOpened()
	{
		return FDataSocket != null && FDataSocket.State == SBSocket.TSBSocketState.ssConnected;
	}

	/// <summary>
	/// Trims the path and, when an adapter already exists, changes its BasePath at once.
	/// </summary>
	protected internal void SetRootDirectory(string Directory)
	{
		FRootDirectory = SBStrUtils.__Global.PathTrim(Directory);
		if (FFileSystemAdapter != null)
			FFileSystemAdapter.BasePath = FRootDirectory;

	}

	/// <summary>
	/// Trims the value, and an empty result becomes "/"; the directory is not checked for
	/// existence.
	/// </summary>
	protected internal void SetCurrentDirectory(string Directory)
	{
		FCurrentDirectory = SBStrUtils.__Global.PathTrim(Directory);
		if (((FCurrentDirectory != null) ? FCurrentDirectory.Length : 0) == 0)
			FCurrentDirectory = "/";

	}

	/// <summary>
	/// Copies Binding into the owned FLocalBinding, so the caller keeps its own object.
	/// </summary>
	protected internal void SetLocalBinding(SBSocket.TElClientSocketBinding Binding)
	{
		FLocalBinding.Assign(Binding);
	}

	/// <summary>
	/// Closes the data connection before the protocol object, frees the adapter only when this
	/// thread owns it, then frees the binding, the protocol object and the control socket.
	/// </summary>
	protected virtual void Dispose(bool Disposing)
	{
		object obj;
		if (!FDisposed)
		{
			try
			{
				if (DataConnectionOpened)
					CloseDataConnection();

				if (FFTPSServer.Active)
					FFTPSServer.Close();

				if (FReleaseFileSystemAdapter)
				{
					obj = FFileSystemAdapter;
					SBUtils.__Global.FreeAndNil(ref obj);
					FFileSystemAdapter = (SBCustomFSAdapter.TElCustomFileSystemAdapter) obj;
				}

				obj = FLocalBinding;
				SBUtils.__Global.FreeAndNil(ref obj);
				FLocalBinding = (SBSocket.TElClientSocketBinding) obj;
				obj = FFTPSServer;
				SBUtils.__Global.FreeAndNil(ref obj);
				FFTPSServer = (SBFTPSServer.TElFTPSServer) obj;
				obj = FSocket;
				SBUtils.__Global.FreeAndNil(ref obj);
				FSocket = (SBSocket.TElSocket) obj;
				FDisposed = true;
			}
			finally
			{
			}
		}
	}

	/// <summary>
	/// Sets the defaults and then attaches every handler to the protocol object; Execute's Open
	/// must come after this wiring.
	/// </summary>
	public TElSimpleFTPSServerSessionThread(SBSocket.TElSocket Socket, TElSimpleFTPSServer Owner)
		: base(true)
	{
		FOwner = Owner;
		FDisposed = false;
		FSessionTimeout = 360000;
		FSocketTimeout = 5000;
		FHandshakeTimeout = 20000;
		FSocket = Socket;
		FIncomingSpeedLimit = 0;
		FOutgoingSpeedLimit = 0;
		FDataPortRangeFrom = 0;
		FDataPortRangeTo = 0;
		FAutoAdjustPortAddress = false;
		FAllowAnonymous = false;
		FAnonymousLogin = false;
		// Until a port change arrives, active mode targets the control peer's address on port 20.
		FDataAddress = (Socket != null) ? Socket.RemoteAddress : "";
		FListenAddress = "";
		FPassiveModeAddress = "";
		FDataPort = 20;
		FDataSocket = null;
		FDataListeningSocket = null;
		FOnAuthAttempt = null;
		FOnCommandReceived = null;
		FOnCommandProcessed = null;
		FOnCommandUnhandled = null;
		FOnTransferProgress = null;
		FOnTransferCompleted = null;
		FOnSiteCommand = null;
		FOnFileAllocate = null;
		FOnClose = null;
		FOpenedFile = null;
		FRootDirectory = "";
		FCurrentDirectory = "/";
		FRestartAt = 0L;
		FListStarted = false;
		SBUtils.__Global.SetLength(ref FCmdSpool, 0);
		// Initial data spool capacity; HandleFTPSServerDataSend grows it when needed.
		SBUtils.__Global.SetLength(ref FDataSpool, 66560);
		FDataSpoolLen = 0;
		FCloseDataConnection = false;
		FFileSystemAdapter = null;
		FReleaseFileSystemAdapter = false;
		FLocalBinding = new SBSocket.TElClientSocketBinding();
		// The owner may supply a configured protocol object; when there is no owner, or it returns
		// null, a default one is created.
		if (FOwner != null)
			FFTPSServer = FOwner.CreateServerObject();

		if (FFTPSServer == null)
			FFTPSServer = new SBFTPSServer.TElFTPSServer((SBUtils.TSBComponentBase)null);

		FFTPSServer.OnCmdReceive += new SBSSLCommon.TSBReceiveEvent( HandleFTPSServerCmdReceive);
		FFTPSServer.OnCmdSend += new SBSSLCommon.TSBSendEvent( HandleFTPSServerCmdSend);
		FFTPSServer.OnDataReceive += new SBSSLCommon.TSBReceiveEvent( HandleFTPSServerDataReceive);
		FFTPSServer.OnDataSend += new SBSSLCommon.TSBSendEvent( HandleFTPSServerDataSend);
		FFTPSServer.OnCommandReceived += new SBFTPSServer.TSBFTPSServerCommandReceivedEvent( HandleFTPSServerCommandReceived);
		FFTPSServer.OnCommandProcessed += new SBFTPSServer.TSBFTPSServerCommandProcessedEvent( HandleFTPSServerCommandProcessed);
		FFTPSServer.OnCommandUnhandled += new SBFTPSServer.TSBFTPSServerCommandUnhandledEvent( HandleFTPSServerCommandUnhandled);
		FFTPSServer.OnTransferProgress += new SBFTPSServer.TSBFTPSServerTransferProgressEvent( HandleFTPSServerTransferProgress);
		FFTPSServer.OnTransferCompleted += new SBUtils.TNotifyEvent( HandleFTPSServerTransferCompleted);
		FFTPSServer.OnTransferDataNeeded += new SBSSLCommon.TSBReceiveEvent( HandleFTPSServerTransferDataNeeded);
		FFTPSServer.OnTransferDataAvailable += new SBSSLCommon.TSBSendEvent( HandleFTPSServerTransferDataAvailable);
		FFTPSServer.OnOpen += new SBUtils.TNotifyEvent( HandleFTPSServerOpen);
		FFTPSServer.OnClose += new SBUtils.TNotifyEvent( HandleFTPSServerClose);
		FFTPSServer.OnUsernameReceived += new SBFTPSServer.TSBFTPSServerUsernameReceivedEvent( HandleFTPSServerUsernameReceived);
		FFTPSServer.OnPasswordAuth += new SBFTPSServer.TSBFTPSServerPasswordAuthEvent( HandleFTPSServerPasswordAuth);
		FFTPSServer.OnBeforeSendReply += new SBFTPSServer.TSBFTPSServerBeforeSendReplyEvent( HandleFTPSServerBeforeSendReply);
		FFTPSServer.OnWorkingDirectoryRequest += new SBFTPSServer.TSBFTPSServerDirectoryRequestEvent( HandleFTPSServerWorkingDirectoryRequest);
		FFTPSServer.OnMakeDirectoryRequest += new SBFTPSServer.TSBFTPSServerDirectoryRequestEvent( HandleFTPSServerMakeDirectoryRequest);
		FFTPSServer.OnRemoveDirectoryRequest += new SBFTPSServer.TSBFTPSServerDirectoryRequestEvent( HandleFTPSServerRemoveDirectoryRequest);
		FFTPSServer.OnRestartTransferRequest += new SBFTPSServer.TSBFTPSServerRestartTransferRequestEvent( HandleFTPSServerRestartTransferRequest);
		FFTPSServer.OnChangeDirectoryRequest += new SBFTPSServer.TSBFTPSServerDirectoryRequestEvent( HandleFTPSServerChangeDirectoryRequest);
		FFTPSServer.OnDataPortChange += new SBFTPSServer.TSBFTPSServerDataPortChangeEvent( HandleFTPSServerDataPortChange);
		FFTPSServer.OnPassiveModeRequest += new SBFTPSServer.TSBFTPSServerPassiveModeRequestEvent( HandleFTPSServerPassiveModeRequest);
		FFTPSServer.OnDataConnectionNeeded += new SBFTPSServer.TSBFTPSServerDataConnectionNeededEvent( HandleFTPSServerDataConnectionNeeded);
		FFTPSServer.OnDataConnectionClose += new SBFTPSServer.TSBFTPSServerDataConnectionCloseEvent( HandleFTPSServerDataConnectionClose);
		FFTPSServer.OnFileListRequest += new SBFTPSServer.TSBFTPSServerDirectoryRequestEvent( HandleFTPSServerFileListRequest);
		FFTPSServer.OnFileListItemRequest += new SBFTPSServer.TSBFTPSServerFileListItemRequestEvent( HandleFTPSServerFileListItemRequest);
		FFTPSServer.OnFileRetrieveRequest += new SBFTPSServer.TSBFTPSServerFileRequestEvent( HandleFTPSServerFileRetrieveRequest);
		FFTPSServer.OnFileInfoNeeded += new SBFTPSServer.TSBFTPSServerFileInfoNeededEvent( HandleFTPSServerFileInfoNeeded);
		FFTPSServer.OnAbortTransfer += new SBUtils.TNotifyEvent( HandleFTPSServerAbortTransfer);
		FFTPSServer.OnFileAllocate += new SBFTPSServer.TSBFTPSServerFileAllocateEvent( HandleFTPSServerFileAllocate);
		FFTPSServer.OnFileStoreRequest += new SBFTPSServer.TSBFTPSServerFileRequestEvent( HandleFTPSServerFileStoreRequest);
		FFTPSServer.OnFileAppendRequest += new SBFTPSServer.TSBFTPSServerFileRequestEvent( HandleFTPSServerFileAppendRequest);
		FFTPSServer.OnFileRemoveRequest += new SBFTPSServer.TSBFTPSServerFileRequestEvent( HandleFTPSServerFileRemoveRequest);
		FFTPSServer.OnFileRenameRequest += new SBFTPSServer.TSBFTPSServerFileRenameRequestEvent( HandleFTPSServerFileRenameRequest);
		FFTPSServer.OnStatusRequest += new SBFTPSServer.TSBFTPSServerInformationRequestEvent( HandleFTPSServerStatusRequest);
		FFTPSServer.OnExtPassiveModeRequest += new SBFTPSServer.TSBFTPSServerExtPassiveModeRequestEvent( HandleFTPSServerExtPassiveModeRequest);
		FFTPSServer.OnSiteCommand += new SBFTPSServer.TSBFTPSServerSiteCommandEvent( HandleFTPSServerSiteCommand);
	}

	/// <summary>
	/// Builds a session with no socket and no owner; CreateSuspended is not used.
	/// </summary>
	public TElSimpleFTPSServerSessionThread(bool CreateSuspended)
		: this(null, null)
	{
	}

	public SBSocket.TElSocket Socket
	{
		get
		{
			return FSocket;
		}
	}

	public SBFTPSServer.TElFTPSServer FTPSServer
	{
		get
		{
			return FFTPSServer;
		}
	}

	public string ListenAddress
	{
		get
		{
			return FListenAddress;
		}
		set
		{
			FListenAddress = value;
		}
	}

	public string PassiveModeAddress
	{
		get
		{
			return FPassiveModeAddress;
		}
		set
		{
			FPassiveModeAddress = value;
		}
	}

	/// <summary>
	/// Session idle limit checked in Execute; 0 disables it.
	/// </summary>
	public uint SessionTimeout
	{
		get
		{
			return FSessionTimeout;
		}
		set
		{
			FSessionTimeout = value;
		}
	}

	public uint HandshakeTimeout
	{
		get
		{
			return FHandshakeTimeout;
		}
		set
		{
			FHandshakeTimeout = value;
		}
	}

	public uint SocketTimeout
	{
		get
		{
			return FSocketTimeout;
		}
		set
		{
			FSocketTimeout = value;
		}
	}

	public int IncomingSpeedLimit
	{
		get
		{
			return FIncomingSpeedLimit;
		}
		set
		{
			FIncomingSpeedLimit = value;
		}
	}

	public int OutgoingSpeedLimit
	{
		get
		{
			return FOutgoingSpeedLimit;
		}
		set
		{
			FOutgoingSpeedLimit = value;
		}
	}

	public int DataPortRangeFrom
	{
		get
		{
			return FDataPortRangeFrom;
		}
		set
		{
			FDataPortRangeFrom = value;
		}
	}

	public int DataPortRangeTo
	{
		get
		{
			return FDataPortRangeTo;
		}
		set
		{
			FDataPortRangeTo = value;
		}
	}

	/// <summary>
	/// When true, active-mode data connections go to the control peer's address instead of the
	/// client-given one.
	/// </summary>
	public bool AutoAdjustPortAddress
	{
		get
		{
			return FAutoAdjustPortAddress;
		}
		set
		{
			FAutoAdjustPortAddress = value;
		}
	}

	public bool AllowAnonymous
	{
		get
		{
			return FAllowAnonymous;
		}
		set
		{
			FAllowAnonymous = value;
		}
	}

	/// <summary>
	/// The setter trims the value and passes it to the adapter if one exists.
	/// </summary>
	public string RootDirectory
	{
		get
		{
			return FRootDirectory;
		}
		set
		{
			SetRootDirectory(value);
		}
	}

	public string CurrentDirectory
	{
		get
		{
			return FCurrentDirectory;
		}
		set
		{
			SetCurrentDirectory(value);
		}
	}

	public bool AnonymousLogin
	{
		get
		{
			return FAnonymousLogin;
		}
	}

	public bool DataConnectionOpened
	{
		get
		{
			return GetDataConnectionOpened();
		}
	}

	/// <summary>
	/// The setter does not change ReleaseFileSystemAdapter; if the adapter is still null at login,
	/// a clone is made and owned.
	/// </summary>
	public SBCustomFSAdapter.TElCustomFileSystemAdapter FileSystemAdapter
	{
		get
		{
			return FFileSystemAdapter;
		}
		set
		{
			FFileSystemAdapter = value;
		}
	}

	public bool ReleaseFileSystemAdapter
	{
		get
		{
			return FReleaseFileSystemAdapter;
		}
		set
		{
			FReleaseFileSystemAdapter = value;
		}
	}

	/// <summary>
	/// The setter copies into the owned binding; the getter returns that owned instance.
	/// </summary>
	public SBSocket.TElClientSocketBinding OutgoingLocalBinding
	{
		get
		{
			return FLocalBinding;
		}
		set
		{
			SetLocalBinding(value);
		}
	}

	/// <summary>
	/// Handlers run after the built-in password check and may change Allow.
	/// </summary>
	public event TSBSimpleFTPSServerAuthAttemptEvent OnAuthAttempt
	{
		add
		{
			FOnAuthAttempt = (TSBSimpleFTPSServerAuthAttemptEvent)Delegate.Combine(FOnAuthAttempt, value);
		}
		remove
		{
			FOnAuthAttempt = (TSBSimpleFTPSServerAuthAttemptEvent)Delegate.Remove(FOnAuthAttempt, value);
		}
	}
	
	public event SBFTPSServer.TSBFTPSServerCommandReceivedEvent OnCommandReceived
	{
		add
		{
			FOnCommandReceived = (SBFTPSServer.TSBFTPSServerCommandReceivedEvent)Delegate.Combine(FOnCommandReceived, value);
		}
		remove
		{
			FOnCommandReceived = (SBFTPSServer.TSBFTPSServerCommandReceivedEvent)Delegate.Remove(FOnCommandReceived, value);
		}
	}
	
	public event SBFTPSServer.TSBFTPSServerCommandProcessedEvent OnCommandProcessed
	{
		add
		{
			FOnCommandProcessed = (SBFTPSServer.TSBFTPSServerCommandProcessedEvent)Delegate.Combine(FOnCommandProcessed, value);
		}
		remove
		{
			FOnCommandProcessed = (SBFTPSServer.TSBFTPSServerCommandProcessedEvent)Delegate.Remove(FOnCommandProcessed, value);
		}
	}
	
	public event SBFTPSServer.TSBFTPSServerBeforeSendReplyEvent OnBeforeSendReply
	{
		add
		{
			FOnBeforeSendReply = (SBFTPSServer.TSBFTPSServerBeforeSendReplyEvent)Delegate.Combine(FOnBeforeSendReply, value);
		}
		remove
		{
			FOnBeforeSendReply = (SBFTPSServer.TSBFTPSServerBeforeSendReplyEvent)Delegate.Remove(FOnBeforeSendReply, value);
		}
	}
	
	public event SBFTPSServer.TSBFTPSServerTransferProgressEvent OnTransferProgress
	{
		add
		{
			FOnTransferProgress = (SBFTPSServer.TSBFTPSServerTransferProgressEvent)Delegate.Combine(FOnTransferProgress, value);
		}
		remove
		{
			FOnTransferProgress = (SBFTPSServer.TSBFTPSServerTransferProgressEvent)Delegate.Remove(FOnTransferProgress, value);
		}
	}
	
	public event SBUtils.TNotifyEvent OnTransferCompleted
	{
		add
		{
			FOnTransferCompleted = (SBUtils.TNotifyEvent)Delegate.Combine(FOnTransferCompleted, value);
		}
		remove
		{
			FOnTransferCompleted = (SBUtils.TNotifyEvent)Delegate.Remove(FOnTransferCompleted, value);
		}
	}
	
	public event SBUtils.TNotifyEvent OnClose
	{
		add
		{
			FOnClose = (SBUtils.TNotifyEvent)Delegate.Combine(FOnClose, value);
		}
		remove
		{
			FOnClose = (SBUtils.TNotifyEvent)Delegate.Remove(FOnClose, value);
		}
	}
	
	public event TSBFTPSServerExceptionEvent OnException
	{
		add
		{
			FOnException = (TSBFTPSServerExceptionEvent)Delegate.Combine(FOnException, value);
		}
		remove
		{
			FOnException = (TSBFTPSServerExceptionEvent)Delegate.Remove(FOnException, value);
		}
	}
	
	public event SBFTPSServer.TSBFTPSServerCommandUnhandledEvent OnCommandUnhandled
	{
		add
		{
			FOnCommandUnhandled = (SBFTPSServer.TSBFTPSServerCommandUnhandledEvent)Delegate.Combine(FOnCommandUnhandled, value);
		}
		remove
		{
			FOnCommandUnhandled = (SBFTPSServer.TSBFTPSServerCommandUnhandledEvent)Delegate.Remove(FOnCommandUnhandled, value);
		}
	}
	
	public event SBFTPSServer.TSBFTPSServerSiteCommandEvent OnSiteCommand
	{
		add
		{
			FOnSiteCommand = (SBFTPSServer.TSBFTPSServerSiteCommandEvent)Delegate.Combine(FOnSiteCommand, value);
		}
		remove
		{
			FOnSiteCommand = (SBFTPSServer.TSBFTPSServerSiteCommandEvent)Delegate.Remove(FOnSiteCommand, value);
		}
	}
	
	public event SBFTPSServer.TSBFTPSServerFileAllocateEvent OnFileAllocate
	{
		add
		{
			FOnFileAllocate = (SBFTPSServer.TSBFTPSServerFileAllocateEvent)Delegate.Combine(FOnFileAllocate, value);
		}
		remove
		{
			FOnFileAllocate = (SBFTPSServer.TSBFTPSServerFileAllocateEvent)Delegate.Remove(FOnFileAllocate, value);
		}
	}

	public override SBThreading.TElThread.MetaClass GetMetaClass()
	{ 
		return TElSimpleFTPSServerSessionThread.MetaClass.fInstance; 
	}

	/// <summary>
	/// Walks from the end so that removing an entry does not shift the entries still to be visited;
	/// the list must not be empty.
	/// </summary>
	private void RemoveDirectories(SBCustomFSAdapter.TElVFSEntryInformationList List)
	{
		SBCustomFSAdapter.TElVFSEntryInformation entry;
		var i = List.Count - 1;
		do
		{
			entry = List[i];
			if (entry.FileType == SBCustomFSAdapter.TSBFileType.ftDirectory)
				List.Remove(i);

			i--;
		} while (!(i<0));
	}
}
}
