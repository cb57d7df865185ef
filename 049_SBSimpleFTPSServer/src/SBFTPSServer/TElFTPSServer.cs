using System;
using System.ComponentModel;
using SBUtils;
using SBStrUtils;
using SBSSLCommon;
using SBSSLServer;
using SBCustomCertStorage;
using SBFTPSCommon;
using SBSessionPool;
using System.Globalization;
using SBRandom;

namespace SBFTPSServer {
[ToolboxItem(true)]
public partial class TElFTPSServer : TSBControlBase
{
	protected internal bool FDisposed;
	protected internal bool FActive;
	protected internal bool FAuthenticated;
	/// <summary>
	/// Set by TYPE; PrepareTransfer copies it into FCurrentASCIIMode, so a TYPE sent while a
	/// transfer runs only affects the next transfer.
	/// </summary>
	protected internal bool FASCIIMode;
	protected internal bool FCurrentASCIIMode;
	protected internal bool FPassiveMode;
	/// <summary>
	/// Set by EPSV ALL; from then on PASV answers 421 and PORT and EPRT answer 550, until
	/// InternalOpen clears it for a new session.
	/// </summary>
	protected internal bool FExtPassiveOnly;
	protected internal TElFTPSServerMessageTable FMessageTable;
	/// <summary>
	/// Control bytes not yet ending in LF; ProcessCommandData consumes every complete line and
	/// keeps the unfinished tail here for the next call.
	/// </summary>
	protected internal byte[] FCommandSpool = new byte[0];
	/// <summary>
	/// Bytes waiting for OnCmdSend: plain reply text, or TLS records from HandleSSLServerSend once
	/// the control channel is encrypted; SendReplyData empties it in one call.
	/// </summary>
	protected internal byte[] FReplySpool = new byte[0];
	/// <summary>
	/// Reply text written while the control TLS session exists but is not yet active;
	/// HandleSSLServerOpenConnection sends it through TLS when the handshake completes.
	/// </summary>
	protected internal byte[] FReplySSLSpool;
	/// <summary>
	/// Data-channel spools come as buffer plus fill count: In holds plaintext from the client,
	/// InSSL raw TLS bytes from the client, Out plaintext for the client and OutSSL TLS bytes for
	/// the client; each grows when a write would pass its end.
	/// </summary>
	protected internal byte[] FDataInSpool = new byte[65536 + 1024];
	protected internal int FDataInSpoolLen;
	protected internal byte[] FDataInSSLSpool = new byte[65536 + 1024];
	protected internal int FDataInSSLSpoolLen;
	protected internal byte[] FDataOutSpool = new byte[65536 + 1024];
	protected internal int FDataOutSpoolLen;
	protected internal byte[] FDataOutSSLSpool = new byte[65536 + 1024];
	protected internal int FDataOutSSLSpoolLen;
	/// <summary>
	/// Host-side spool: on downloads it holds bytes from OnTransferDataNeeded or listing lines
	/// before ASCII conversion, on uploads bytes waiting to be handed to OnTransferDataAvailable.
	/// </summary>
	protected internal byte[] FTransferSpool = new byte[65536 + 1024];
	protected internal int FTransferSpoolLen;
	/// <summary>
	/// Scratch buffer passed to OnDataReceive and OnTransferDataNeeded; its length caps each read,
	/// so a TransferBlockSize above 65536 gives no larger blocks in TransferDataNeeded.
	/// </summary>
	protected internal byte[] FTmpBuffer = new byte[65536];
	/// <summary>
	/// Output of one ProcessTransferData pass after ASCII line conversion, before it is appended to
	/// FDataOutSpool.
	/// </summary>
	protected internal byte[] FDataBlock = new byte[65536];
	protected internal bool FDownloadInProgress;
	protected internal bool FUploadInProgress;
	protected internal bool FTransferAborted;
	/// <summary>
	/// FTransferDataFinished means the source has no more bytes (set by TransferDataFinished, or by
	/// TransferDataAvailable when the data channel drops); FTransferFinished means PerformTransfer
	/// has stopped moving data and only the channel's end remains.
	/// </summary>
	protected internal bool FTransferFinished;
	protected internal bool FTransferDataFinished;
	protected internal bool FListInProgress;
	protected internal bool FListCompleted;
	/// <summary>
	/// FTransferSize and FTransferProgress feed OnTransferProgress; progress counts source bytes
	/// consumed, so in ASCII mode it can differ from the number of bytes actually sent.
	/// </summary>
	protected internal bool FTransferSizeKnown;
	protected internal long FTransferSize;
	/// <summary>
	/// Size from the last accepted ALLO; STOR and APPE take it as the expected transfer size, and
	/// TransferCompleted and AbortTransfer reset it to 0.
	/// </summary>
	protected internal long FAllocateSize;
	protected internal long FTransferProgress;
	/// <summary>
	/// Reply gate: cleared at the start of each command and set by the first reply, so later
	/// replies for the same command are dropped unless code clears it again on purpose.
	/// </summary>
	protected internal bool FReplySent;
	protected internal string FUsername;
	protected internal string FSystemType;
	/// <summary>
	/// FLastCommand is the verb being handled and names replies sent from transfer code;
	/// FLastTransferCommand is set when the data channel connects and decides how
	/// TransferDataNeeded formats listings and which final reply TransferCompleted sends.
	/// </summary>
	protected internal string FLastCommand;
	protected internal string FLastTransferCommand;
	protected internal int FTransferBlockSize;
	/// <summary>
	/// Upper bound on listing entries fetched per TransferDataNeeded call; 64 by default.
	/// </summary>
	protected internal int FTransferListItems;
	/// <summary>
	/// Pending rename: RNFR sets both fields, any command other than RNTO clears them in
	/// InternalProcessCommand, and RNTO clears them after its attempt.
	/// </summary>
	protected internal bool FWasRNFR;
	protected internal string FRenameFrom;
	protected internal bool FImplicitSSL;
	/// <summary>
	/// Bit flags read by the command handlers: 1 allows USER on a plain control channel, 2 enables
	/// TLS at all (PROT, implicit TLS), 4 allows AUTH and PBSZ, 8 allows CCC, 16 allows clear data
	/// (PROT C, AUTH TLS-C), 32 allows protected data (PROT P, AUTH SSL or TLS-P); the default 63
	/// sets all six.
	/// </summary>
	protected internal int FSecurityOptions;
	protected internal bool FControlChannelEncrypted;
	/// <summary>
	/// Marks a CCC in progress so the TLS close is not taken as the client hanging up;
	/// ReadCommandData drops the TLS server once it has gone inactive.
	/// </summary>
	protected internal bool FClearingControlChannel;
	protected internal bool FDataChannelEncrypted;
	/// <summary>
	/// FEncryptDataChannel is the protection asked for by PROT or the AUTH variant;
	/// FDataChannelEncrypted tells whether the current data connection actually runs through
	/// FDataSSLServer.
	/// </summary>
	protected internal bool FEncryptDataChannel;
	protected internal bool FControlChannelClosed;
	/// <summary>
	/// Internal data channel state: NotConnected, Pending, EstablishingSSL, Connected, then
	/// Disconnected or ShuttingDownSSL at the end; PerformTransfer's branches follow it.
	/// </summary>
	protected internal TSBFTPSInternalConnectionStatus FDataChannelStatus;
	/// <summary>
	/// FTplServer carries the TLS settings exposed by the public properties; FCmdSSLServer and
	/// FDataSSLServer are assigned from it when their channel starts TLS and freed when that
	/// channel ends.
	/// </summary>
	protected internal SBSSLServer.TElSSLServer FTplServer;
	protected internal SBSSLServer.TElSSLServer FCmdSSLServer;
	protected internal SBSSLServer.TElSSLServer FDataSSLServer;
	/// <summary>
	/// Bit flags of file facts requested from handlers and shown by MLST, MLSD, FEAT and STAT: 1
	/// size, 4 type, 8 modify, 16 create, 32 UNIX.mode; OPTS MLST rewrites them.
	/// </summary>
	protected internal int FMLSDFileAttributes;
	/// <summary>
	/// One shared info object filled by every lookup and listing callback in turn; callers set
	/// IncludedAttributes before each request and read the result right after it.
	/// </summary>
	protected internal TElFTPSServerFileInfo FTemporaryFileInfo;
	/// <summary>
	/// Chooses UTF-8 or the default encoding for parameters, replies and listing lines; OPTS UTF8
	/// ON or OFF switches it, and it starts true.
	/// </summary>
	protected internal bool FUseUTF8;
	protected internal TNotifyEvent FOnOpen;
	protected internal TSBReceiveEvent FOnCmdReceive;
	protected internal TSBSendEvent FOnCmdSend;
	protected internal TSBReceiveEvent FOnDataReceive;
	protected internal TSBSendEvent FOnDataSend;
	protected internal TSBReceiveEvent FOnTransferDataNeeded;
	protected internal TSBSendEvent FOnTransferDataAvailable;
	protected internal TSBFTPSServerTransferProgressEvent FOnTransferProgress;
	protected internal TNotifyEvent FOnTransferCompleted;
	protected internal TNotifyEvent FOnAbortTransfer;
	protected internal TNotifyEvent FOnClose;
	protected internal TSBFTPSServerUsernameReceivedEvent FOnUsernameReceived;
	protected internal TSBFTPSServerCommandReceivedEvent FOnCommandReceived;
	protected internal TSBFTPSServerCommandUnhandledEvent FOnCommandUnhandled;
	protected internal TSBFTPSServerCommandProcessedEvent FOnCommandProcessed;
	protected internal TSBFTPSServerPasswordAuthEvent FOnPasswordAuth;
	protected internal TSBFTPSServerBeforeSendReplyEvent FOnBeforeSendReply;
	protected internal TSBFTPSServerDirectoryRequestEvent FOnWorkingDirectoryRequest;
	protected internal TSBFTPSServerDirectoryRequestEvent FOnMakeDirectoryRequest;
	protected internal TSBFTPSServerDirectoryRequestEvent FOnRemoveDirectoryRequest;
	protected internal TSBFTPSServerRestartTransferRequestEvent FOnRestartTransferRequest;
	protected internal TSBFTPSServerDirectoryRequestEvent FOnChangeDirectoryRequest;
	protected internal TSBFTPSServerDataPortChangeEvent FOnDataPortChange;
	protected internal TSBFTPSServerPassiveModeRequestEvent FOnPassiveModeRequest;
	protected internal TSBFTPSServerDataConnectionNeededEvent FOnDataConnectionNeeded;
	protected internal TSBFTPSServerDataConnectionCloseEvent FOnDataConnectionClose;
	protected internal TSBFTPSServerDirectoryRequestEvent FOnFileListRequest;
	protected internal TSBFTPSServerFileListItemRequestEvent FOnFileListItemRequest;
	protected internal TNotifyEvent FOnFileListCompleted;
	protected internal TSBFTPSServerInformationRequestEvent FOnStatusRequest;
	protected internal TSBFTPSServerFileRequestEvent FOnFileRetrieveRequest;
	protected internal TSBFTPSServerFileAllocateEvent FOnFileAllocate;
	protected internal TSBFTPSServerFileRequestEvent FOnFileStoreRequest;
	protected internal TSBFTPSServerFileRequestEvent FOnFileAppendRequest;
	protected internal TSBFTPSServerFileInfoNeededEvent FOnFileInfoNeeded;
	protected internal TSBFTPSServerFileRequestEvent FOnFileRemoveRequest;
	protected internal TSBFTPSServerFileRenameRequestEvent FOnFileRenameRequest;
	protected internal TSBFTPSServerEstablishSecureConnectionEvent FOnEstablishSecureConnection;
	protected internal TSBFTPSServerHostRequestEvent FOnHostRequest;
	protected internal TSBFTPSServerExtPassiveModeRequestEvent FOnExtPassiveModeRequest;
	protected internal TSBFTPSServerSiteCommandEvent FOnSiteCommand;

	/// <summary>
	/// Null-safe lengths: a null string or array counts as 0, which the parsers rely on for missing
	/// parameters and unset listing fields.
	/// </summary>
	private static int length(string Value)
	{
		return Value != null ? Value.Length : 0;
	}

	private static int length(Array Value)
	{
		return Value != null ? Value.Length : 0;
	}

	protected internal bool GetTransferInProgress()
	{
		return FDownloadInProgress || FUploadInProgress;
	}

	/// <summary>
	/// Encodes outgoing text (replies, listing lines) with the encoding chosen by FUseUTF8;
	/// ConvertStringToLocal is the matching decoder for incoming parameters.
	/// </summary>
	protected internal byte[] ConvertStringFromLocal(string St)
	{
		byte[] Result;
		if (FUseUTF8)
			Result = SBStrUtils.__Global.StrToUTF8(St);
		else
			Result = SBStrUtils.__Global.StrToDefEncoding(St);
		return Result;
	}

	protected internal string ConvertStringToLocal(byte[] St)
	{
		string Result;
		if (FUseUTF8)
			Result = SBStrUtils.__Global.UTF8ToStr(St);
		else
			Result = SBStrUtils.__Global.DefEncodingToStr(St);
		return Result;
	}

	/// <summary>
	/// Builds one ls -l style line for LIST and STAT; a null FileInfo yields the header line 'total
	/// 8' that LIST sends first. Example: a 1234-byte file without UNIX.mode, modified on day 5 of
	/// a month at 10:07 within the last 180 days, gives the rwx string for mode 0777, the link,
	/// user and group columns, '        1234 ', the month name, '   5', ' 10:07 ' and the name plus
	/// CRLF.
	/// </summary>
	protected internal string ListLineForFile(TElFTPSServerFileInfo FileInfo)
	{
		string Result;
		string temp;
		if (FileInfo == null) {
			Result = "total 8\r\n";
		} else {
			// Mode source: with the UNIX.mode bit (32) the handler's value is used; otherwise
			// directories get 0x41FF (directory type bit plus 0777) and every other entry 0x1FF
			// (0777).
			if (FileInfo.AttributeIncluded(32)) {
				Result = SBFTPSCommon.__Global.UnixPermissionsToStringRwx((uint)FileInfo.UnixPermissions);
			} else if (FileInfo.FileType == TSBFTPSServerFileType.fstDirectory) {
				Result = SBFTPSCommon.__Global.UnixPermissionsToStringRwx(0x41FF);
			} else {
				Result = SBFTPSCommon.__Global.UnixPermissionsToStringRwx(0x1FF);
			}
			Result += "    1";
			Result += " user    ";
			Result += " group     ";
			temp = SBStrUtils.__Global.IntToStr(FileInfo.Size);
			// Right-aligns the size in 12 columns; numbers of 12 digits or more are left unpadded.
			while (length(temp) < 12) {
				temp = " " + temp;
			}
			Result += temp + " ";
			// ModificationDate.Month runs 1..12, so Month - 1 indexes MonthNames 0..11.
			Result += MonthNames[FileInfo.ModificationDate.Month - 1] + " ";
			temp = SBStrUtils.__Global.IntToStr(FileInfo.ModificationDate.Day);
			while (length(temp) < 4) {
				temp = " " + temp;
			}
			Result += temp;
			// Entries older than 180 days before the current UTC time show the year; newer ones
			// show HH:MM zero-padded, so 9:05 becomes '09:05'.
			if (SBUtils.__Global.DateTimeBefore(FileInfo.ModificationDate, SBUtils.__Global.DateTimeAddDays(SBUtils.__Global.DateTimeUtcNow(), -180))) {
				Result += " " + SBStrUtils.__Global.IntToStr(FileInfo.ModificationDate.Year) + " ";
			} else {
				temp = SBStrUtils.__Global.IntToStr(SBUtils.__Global.DateTimeGetHour(FileInfo.ModificationDate));
				while (length(temp) < 2) {
					temp = "0" + temp;
				}
				Result += " " + temp;
				temp = SBStrUtils.__Global.IntToStr(SBUtils.__Global.DateTimeGetMinute(FileInfo.ModificationDate));
				while (length(temp) < 2) {
					temp = "0" + temp;
				}
				Result += ":" + temp + " ";
			}
			Result += FileInfo.Name + "\r\n";
		}
		return Result;
	}

	/// <summary>
	/// Builds an MLSD or MLST entry: facts in the order type, size, modify, create, UNIX.mode, each
	/// as 'name=value;' and only when its bit is in IncludedAttributes, then a space, the name and
	/// CRLF. Example: a 1234-byte file with bits 1 and 4 gives 'type=file;size=1234; a.txt' plus
	/// CRLF.
	/// </summary>
	protected internal string MListLineForFile(TElFTPSServerFileInfo FileInfo)
	{
		string Result = "";

		// File types other than these three add no type fact even when bit 4 is set.
		if (FileInfo.AttributeIncluded(4)) {
			if (FileInfo.FileType == TSBFTPSServerFileType.fstDirectory) {
				Result += "type=dir;";
			} else if (FileInfo.FileType == TSBFTPSServerFileType.fstFile) {
				Result += "type=file;";
			} else if (FileInfo.FileType == TSBFTPSServerFileType.fstCurrentDirectory) {
				Result += "type=cdir;";
			}
		}
		// Size is left out for directories even when the size bit is requested.
		if (FileInfo.AttributeIncluded(1)
			&& FileInfo.FileType != TSBFTPSServerFileType.fstDirectory)
			Result += "size=" + SBStrUtils.__Global.IntToStr(FileInfo.Size) + ";";
		if (FileInfo.AttributeIncluded(8))
			Result += "modify=" + SBFTPSCommon.__Global.DateTimeToFTPTimeVal(FileInfo.ModificationDate) + ";";
		if (FileInfo.AttributeIncluded(16))
			Result += "create=" + SBFTPSCommon.__Global.DateTimeToFTPTimeVal(FileInfo.CreationDate) + ";";
		if (FileInfo.AttributeIncluded(32))
			Result += "UNIX.mode=" + SBFTPSCommon.__Global.UnixPermissionsToStringOct((uint)FileInfo.UnixPermissions) + ";";

		Result += " " + FileInfo.Name + "\r\n";

		return Result;
	}

	/// <summary>
	/// Moves the next control bytes into FCommandSpool. Plain: at most 256 bytes per call straight
	/// from OnCmdReceive. Encrypted: FCmdSSLServer.DataAvailable pulls raw bytes from OnCmdReceive
	/// through HandleSSLServerReceive and delivers plaintext through HandleSSLServerData.
	/// </summary>
	protected internal void ReadCommandData()
	{
		int Size;
		int I;
		byte[] Buffer;
		if (FControlChannelEncrypted) {
			object TempObj;
			// After CCC the TLS server goes inactive once its close completes; it is freed here
			// and the call returns without reading, so the next DataAvailable reads plain text.
			if (FClearingControlChannel && !FCmdSSLServer.Active) {
				TempObj = FCmdSSLServer;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FCmdSSLServer = (SBSSLServer.TElSSLServer)TempObj;
				FControlChannelEncrypted = false;
				FClearingControlChannel = false;
				return;
			}
			FCmdSSLServer.DataAvailable();
			// HandleSSLServerCloseConnection sets this when the client ends TLS outside CCC; the
			// control TLS session is torn down and the session is closed below.
			if (FControlChannelClosed) {
				FCmdSSLServer.Close(true);
				TempObj = FCmdSSLServer;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FCmdSSLServer = (SBSSLServer.TElSSLServer)TempObj;
				FControlChannelEncrypted = false;
			}
		} else {
			Size = 256;
			I = length(FCommandSpool);
			Buffer = new byte[Size];
			FOnCmdReceive(this, ref Buffer, Size, out Size);
			if (Size > 0) {
				SBUtils.__Global.SetLength(ref FCommandSpool, I + Size);
				SBUtils.__Global.SBMove(Buffer, 0, FCommandSpool, I, Size);
			}
		}
		// Only HandleSSLServerCloseConnection sets this flag; Close then aborts any transfer,
		// frees the TLS servers and fires OnClose.
		if (FControlChannelClosed) {
			Close();
		}
	}

	/// <summary>
	/// Splits FCommandSpool at each LF, trims the CR/LF run before it and passes each line to
	/// ProcessCommand; the unfinished tail moves to the front. Example: 'NOOP', CR, LF, 'PWD' runs
	/// NOOP with 4 bytes and leaves 'PWD' (3 bytes) waiting for its LF.
	/// </summary>
	protected internal void ProcessCommandData()
	{
		int I = 0;
		int J = 0;
		int L = length(FCommandSpool);
		int K;
		while (J < L) {
			if (FCommandSpool[J] == 10) {
				K = J;
				// Walks back over trailing CR and LF; for a bare CRLF line K ends at I - 1, so
				// ProcessCommand gets Size 0 and the empty verb goes to the unhandled path.
				while (K >= I && (FCommandSpool[K] == 10 || FCommandSpool[K] == 13)) {
					K--;
				}
				ProcessCommand(FCommandSpool, I, K - I + 1);
				// Skips the LF and any following whitespace, blank lines included; J only moves
				// past the LF here, so progress depends on IsWhitespace accepting byte 10.
				while (J < L && SBFTPSCommon.__Global.IsWhitespace(FCommandSpool[J])) {
					J++;
				}
				I = J;
			} else {
				J++;
			}
		}
		// Keeps the incomplete line by shifting it to the start and shrinking the array; when
		// every byte was consumed the length becomes 0.
		if (I < L) {
			SBUtils.__Global.SBMove(FCommandSpool, I, FCommandSpool, 0, L - I);
		}
		SBUtils.__Global.SetLength(ref FCommandSpool, L - I);
	}

	/// <summary>
	/// Flushes all queued control bytes in one OnCmdSend call; replies produced later in the same
	/// DataAvailable, by PerformTransfer, wait for the next call.
	/// </summary>
	protected internal void SendReplyData()
	{
		if (length(FReplySpool) > 0) {
			FOnCmdSend(this, FReplySpool);
			FReplySpool = new byte[0];
		}
	}

	/// <summary>
	/// Override point for one command line; Index and Size mark the line inside Command, already
	/// stripped of its CR/LF.
	/// </summary>
	protected internal virtual void ProcessCommand(byte[] Command, int Index, int Size)
	{
		SBUtils.__Global.CheckLicenseKey();
		InternalProcessCommand(Command, Index, Size);
	}

	/// <summary>ProcessCommand past its licence check.</summary>
	internal void InternalProcessCommand(byte[] Command, int Index, int Size)
	{
		byte[] ByteBuf = null;

		string cmd;
		string strU;
		int I = 0;
		// Leading bytes with values 240 and up are dropped before the verb is read.
		while (Size > 0 && Command[Index] >= 240) {
			Index++;
			Size--;
		}
		// The verb is everything up to the first whitespace byte, read with StringOfBytes rather
		// than the session encoding and upper-cased with the invariant culture.
		while (I < Size && !SBFTPSCommon.__Global.IsWhitespace(Command[Index + I])) {
			I++;
		}
		ByteBuf = new byte[I];
		SBUtils.__Global.SBMove(Command, Index, ByteBuf, 0, I);
		cmd = SBUtils.__Global.StringOfBytes(ByteBuf);
		cmd = cmd.ToUpper(CultureInfo.InvariantCulture);
		// The parameter starts after exactly one separator byte and loses only trailing
		// whitespace. Example: 'RETR  a.txt ' (12 bytes) gives verb 'RETR' and parameter ' a.txt',
		// keeping the second space.
		if (Size > I) {
			ByteBuf = new byte[Size - I - 1];
			SBUtils.__Global.SBMove(Command, Index + I + 1, ByteBuf, 0, Size - I - 1);
			I = length(ByteBuf);
			while (I > 0 && SBFTPSCommon.__Global.IsWhitespace(ByteBuf[I - 1])) {
				I--;
			}
			SBUtils.__Global.SetLength(ref ByteBuf, I);
			strU = ConvertStringToLocal(ByteBuf);
		} else {
			strU = "";
		}
		// Reopens the reply gate so this command's first reply goes out.
		FReplySent = false;
		FLastCommand = cmd;
		// OnCommandReceived can take a command over completely; when it sets handled, no reply is
		// sent here and a pending rename is not cleared.
		if (FOnCommandReceived != null) {
			bool handled = false;
			FOnCommandReceived(this, cmd, strU, ref handled);
			if (handled)
				return;
		}
		// Any command other than RNTO drops a pending RNFR, so RNTO must come directly after RNFR.
		if (FWasRNFR && !(SBUtils.__Global.CompareStr(cmd, "RNTO") == 0)) {
			FWasRNFR = false;
			FRenameFrom = "";
		}
		if (SBUtils.__Global.CompareStr(cmd, "CWD") == 0) {
			ProcessCommandCwd(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "PWD") == 0) {
			ProcessCommandPwd(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "LIST") == 0) {
			ProcessCommandList(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "DELE") == 0) {
			ProcessCommandDele(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "ABOR") == 0) {
			ProcessCommandAbor(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "MDTM") == 0) {
			ProcessCommandMdtm(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "MKD") == 0) {
			ProcessCommandMkd(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "NLST") == 0) {
			ProcessCommandNlst(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "MLST") == 0) {
			ProcessCommandMlst(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "MLSD") == 0) {
			ProcessCommandMlsd(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "PASS") == 0) {
			ProcessCommandPass(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "PASV") == 0) {
			ProcessCommandPasv(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "PORT") == 0) {
			ProcessCommandPort(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "QUIT") == 0) {
			ProcessCommandQuit(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "RETR") == 0) {
			ProcessCommandRetr(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "RMD") == 0) {
			ProcessCommandRmd(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "RNFR") == 0) {
			ProcessCommandRnfr(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "RNTO") == 0) {
			ProcessCommandRnto(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "SIZE") == 0) {
			ProcessCommandSize(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "ALLO") == 0) {
			ProcessCommandAllo(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "STOR") == 0) {
			ProcessCommandStor(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "APPE") == 0) {
			ProcessCommandAppe(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "TYPE") == 0) {
			ProcessCommandType(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "USER") == 0) {
			ProcessCommandUser(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "HELP") == 0) {
			ProcessCommandHelp(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "NOOP") == 0) {
			ProcessCommandNoop(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "CDUP") == 0) {
			ProcessCommandCdup(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "STAT") == 0) {
			ProcessCommandStat(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "SYST") == 0) {
			ProcessCommandSyst(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "REST") == 0) {
			ProcessCommandRest(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "FEAT") == 0) {
			ProcessCommandFeat(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "HOST") == 0) {
			ProcessCommandHost(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "OPTS") == 0) {
			ProcessCommandOpts(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "AUTH") == 0) {
			ProcessCommandAuth(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "PBSZ") == 0) {
			ProcessCommandPbsz(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "PROT") == 0) {
			ProcessCommandProt(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "CCC") == 0) {
			ProcessCommandCcc(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "REIN") == 0) {
			ProcessCommandRein(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "MODE") == 0) {
			ProcessCommandMode(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "EPRT") == 0) {
			ProcessCommandEPrt(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "EPSV") == 0) {
			ProcessCommandEPsv(strU);
		} else if (SBUtils.__Global.CompareStr(cmd, "SITE") == 0) {
			ProcessCommandSite(strU);
		} else {
			bool handled = false;
			if (FOnCommandUnhandled != null) {
				FOnCommandUnhandled(this, FLastCommand, strU, ref handled);
			}
			if (!handled) {
				SendCommandReply(cmd, strU, 502);
			}
		}
	}

	protected internal virtual void ProcessCommandNoop(string Param)
	{
		SendCommandReply("NOOP", Param, 200);
	}

	/// <summary>
	/// An empty name gets 332; a plain control channel gets 534 unless SecurityOptions bit 1 allows
	/// it. Not handled by OnUsernameReceived gives 331 but stores no name, so the following PASS
	/// gets 503; handled with allownopassword cleared logs the user in at once with 230; handled
	/// otherwise gives 331 and keeps the name for PASS.
	/// </summary>
	protected internal virtual void ProcessCommandUser(string Param)
	{
		if (length(Param) == 0) {
			SendCommandReply("USER", Param, 332);
			return;
		} else if (!(FControlChannelEncrypted) && (FSecurityOptions & 1) == 0) {
			SendCommandReply("USER", Param, 534);
			return;
		}
		bool handled = false;
		bool allownopassword = true;
		if (FOnUsernameReceived != null) {
			FOnUsernameReceived(this, Param, ref handled, ref allownopassword);
		}
		if (handled) {
			if (!allownopassword) {
				SendCommandReply("USER", Param, 230);
				FAuthenticated = true;
			} else {
				SendCommandReply("USER", Param, 331);
			}
			FUsername = Param;
		} else {
			SendCommandReply("USER", Param, 331);
			FUsername = "";
		}
	}

	/// <summary>
	/// Needs a name kept by USER; OnPasswordAuth setting handled gives 230 and login, otherwise the
	/// reply is 530 and the name is forgotten, so USER must be sent again.
	/// </summary>
	protected internal virtual void ProcessCommandPass(string Param)
	{
		if (length(FUsername) == 0) {
			SendCommandReply("PASS", "", 503);
			return;
		}
		bool handled = false;
		if (FOnPasswordAuth != null) {
			FOnPasswordAuth(this, FUsername, Param, ref handled);
		}
		if (handled) {
			FAuthenticated = true;
			SendCommandReply("PASS", "", 230);
		} else {
			FUsername = "";
			SendCommandReply("PASS", "", 530);
		}
	}

	/// <summary>
	/// The 215 reply is built from SystemType directly rather than the message table; with the
	/// default it reads 'WINDOWS Type: L8'.
	/// </summary>
	protected internal virtual void ProcessCommandSyst(string Param)
	{
		string temp;
		if (!FAuthenticated) {
			SendCommandReply("SYST", "", 530);
			return;
		}
		if (length(Param) > 0) {
			SendCommandReply("SYST", "", 501);
			return;
		}

		temp = FSystemType + " " + "Type: L8";
		SendReply(215, temp, "SYST", false);
	}

	/// <summary>
	/// The handler fills curDir and must set Code to 0; leaving the preset 0x19800 maps through
	/// VFSCodeToFTPCode's default branch to 450. On success the 257 template's %dir% is replaced by
	/// curDir.
	/// </summary>
	protected internal virtual void ProcessCommandPwd(string Param)
	{
		int Code;
		string curDir;
		string str;
		if (!FAuthenticated) {
			SendCommandReply("PWD", "", 530);
			return;
		}
		if (length(Param) > 0) {
			SendCommandReply("PWD", "", 501);
			return;
		}
		curDir = "";
		Code = 0x19800;
		if (FOnWorkingDirectoryRequest != null) {
			FOnWorkingDirectoryRequest(this, ref curDir, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("PWD", "", VFSCodeToFTPCode(Code));
			return;
		}
		str = FMessageTable.GetMessage(257, FLastCommand as string);
		if (SBStrUtils.__Global.StringIndexOf(str, "%dir%") >= 0)
			str = str.Replace("%dir%", curDir);
		SendReply(257, str, FLastCommand as string, false);
	}

	/// <summary>
	/// Accepts 'A', 'A N', 'I' with any argument and 'L 8'; other forms get 501, other types or
	/// byte sizes 504. A second character must be a space followed by at least one more character,
	/// so 'AN' and 'A ' both get 501. Only FASCIIMode changes; L 8 leaves the mode as it was.
	/// </summary>
	protected internal virtual void ProcessCommandType(string Param)
	{
		char TypeStr;
		string ParamStr = null;
		if (!FAuthenticated) {
			SendCommandReply("TYPE", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("TYPE", "", 501);
			return;
		}
		TypeStr = char.ToUpper(Param[0]);
		if (length(Param) > 1) {
			if (length(Param) < 3 || Param[1] != ' ') {
				SendCommandReply("TYPE", Param, 501);
				return;
			}
			ParamStr = SBStrUtils.__Global.StringSubstring(Param, 2, length(Param) - 2);
		}
		if (TypeStr == 'A') {
			if (length(ParamStr) == 0 || SBUtils.__Global.CompareStr(ParamStr, "N") == 0) {
				FASCIIMode = true;
			} else {
				SendCommandReply("TYPE", Param, 501);
				return;
			}
		} else if (TypeStr == 'I') {
			FASCIIMode = false;
		} else if (TypeStr == 'L') {
			if (SBUtils.__Global.CompareStr(ParamStr, "8") != 0) {
				SendCommandReply("TYPE", Param, 504);
				return;
			}
		} else {
			SendCommandReply("TYPE", Param, 504);
			return;
		}
		SendCommandReply("TYPE", Param, 200);
	}

	/// <summary>
	/// Only decimal digits pass, then the value must parse as a 64-bit number, with a parse result
	/// of -1 refused. The server keeps no offset: OnRestartTransferRequest must store the position
	/// and set okay, else 550. Success sends 350 with %pos% replaced by the digits as typed.
	/// </summary>
	protected internal virtual void ProcessCommandRest(string Param)
	{
		int I;
		bool okay;
		string msg;
		long position;
		if (!FAuthenticated) {
			SendCommandReply("REST", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("REST", "", 501);
			return;
		}
		for (I = 0; I <= length(Param) - 1; I++) {
			if (Param[I] < 48 || Param[I] > 57) {
				SendCommandReply("REST", "", 501);
				return;
			}
		}
		position = SBStrUtils.__Global.StrToInt64Def(Param, -1);
		if (position == -1) {
			SendCommandReply("REST", "", 501);
			return;
		}
		okay = false;
		if (FOnRestartTransferRequest != null) {
			FOnRestartTransferRequest(this, position, ref okay);
		}
		if (!okay) {
			SendCommandReply("REST", "", 550);
		} else {
			msg = FMessageTable.GetMessage(350, FLastCommand);
			if (SBStrUtils.__Global.StringIndexOf(msg, "%pos%") >= 0)
				msg = msg.Replace("%pos%", Param);
			SendReply(350, msg, FLastCommand, false);
		}
	}

	/// <summary>
	/// Any argument gets 500. Otherwise 221 is queued before Close, and DataAvailable still flushes
	/// it because SendReplyData runs after command processing.
	/// </summary>
	protected internal virtual void ProcessCommandQuit(string Param)
	{
		if (length(Param) > 0) {
			SendCommandReply("QUIT", Param, 500);
		} else {
			SendCommandReply("QUIT", Param, 221);
			Close();
		}
	}

	/// <summary>
	/// The handler may change curDir, but the reply names the parameter as sent; a code left at the
	/// preset gives 450.
	/// </summary>
	protected internal virtual void ProcessCommandCwd(string Param)
	{
		int Code;
		string curDir;
		if (!FAuthenticated) {
			SendCommandReply("CWD", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("CWD", "", 501);
			return;
		}
		Code = 0x19800;
		curDir = Param;
		if (FOnChangeDirectoryRequest != null) {
			FOnChangeDirectoryRequest(this, ref curDir, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("CWD", Param, VFSCodeToFTPCode(Code));
		} else {
			SendCommandReply("CWD", Param, 250);
		}
	}

	protected internal virtual void ProcessCommandPasv(string Param)
	{

		bool okay;
		int I;
		int J;
		int K = 0;
		int Port = 0;
		int[] multiplier;
		string host = null;
		string str;
		multiplier = new int[6];
		if (!FAuthenticated) {
			SendCommandReply("PASV", "", 530);
			return;
		}
		if (FExtPassiveOnly) {
			SendCommandReply("PASV", "", 421);
			return;
		}
		if (length(Param) > 0) {
			SendCommandReply("PASV", "", 501);
			return;
		}
		if (SBUtils.__Global.GetTimeLen() != 1 && !__Global.TickCounter()) {
			SendCommandReply("PASV", "", 421);
			return;
		}
		okay = false;
		if (FOnPassiveModeRequest != null) {
			FOnPassiveModeRequest(this, ref host, ref Port, ref okay);
		}
		if (!okay) {
			SendCommandReply("PASV", Param, 421);
			return;
		}
		J = 0;
		// At each dot, or at the last character, the digits since K form the next group; the last
		// character is itself a digit and is added separately.
		for (I = 0; I <= length(host) - 1; I++) {
			if (!(host[I] >= 48 && host[I] <= 57 || host[I] == '.')) {
				SendCommandReply("PASV", Param, 421);
				return;
			}
			if (host[I] == '.' || I >= length(host) - 1) {
				J++;
				if (J > 4) {
					SendCommandReply("PASV", Param, 421);
					return;
				}
				multiplier[J - 1] = 0;
				for (; K <= I - 1; K++) {
					multiplier[J - 1] = multiplier[J - 1] * 10 + host[K] - '0';
				}
				if (host[I] != '.') {
					multiplier[J - 1] = multiplier[J - 1] * 10 + host[I] - '0';
				}
				K = I + 1;
			}
		}
		// The port is split into its high and low bytes for the p1,p2 fields of the reply.
		multiplier[4] = Port >> 8;
		multiplier[5] = Port & 255;
		host = "(" + SBStrUtils.__Global.IntToStr(multiplier[0]) + "," + SBStrUtils.__Global.IntToStr(multiplier[1]) + "," + SBStrUtils.__Global.IntToStr(multiplier[2]) + "," + SBStrUtils.__Global.IntToStr(multiplier[3]) + "," + SBStrUtils.__Global.IntToStr(multiplier[4]) + "," + SBStrUtils.__Global.IntToStr(multiplier[5]) + ")";
		str = FMessageTable.GetMessage(227, "PASV");
		if (SBStrUtils.__Global.StringIndexOf(str, "%address%") >= 0)
			str = str.Replace("%address%", host);
		SendReply(227, str, "PASV", false);
		FPassiveMode = true;
	}

	/// <summary>
	/// Needs login, no running transfer and both list handlers. OnFileListRequest opens the listing
	/// and must set the code to 0, then DoDataConnectionNeeded asks for the data connection. On
	/// success the transfer is set up with the 'total 8' header already spooled and
	/// TransferDataNeeded fetches entries; on failure DoDataConnectionNeeded has already replied
	/// and no transfer starts.
	/// </summary>
	protected internal virtual void ProcessCommandList(string Param)
	{
		int Code;
		bool pending = false;
		string path;
		if (!FAuthenticated) {
			SendCommandReply("LIST", "", 530);
			return;
		}
		if (TransferInProgress) {
			SendCommandReply("LIST", Param, 550);
			return;
		}
		if (FOnFileListRequest == null || FOnFileListItemRequest == null) {
			SendCommandReply("LIST", Param, 550);
			return;
		}
		Code = 0x19800;
		path = Param;
		FOnFileListRequest(this, ref path, ref Code);
		if (Code != 0) {
			SendCommandReply("LIST", Param, VFSCodeToFTPCode(Code));
			return;
		}
		DoDataConnectionNeeded(ref pending);
		if (pending) {
			// Cleared so the transfer's final reply can still go out for this command.
			FReplySent = false;
			pending = false;
			// PrepareTransfer zeroes the spool and every transfer flag, so it must run before the
			// header is stored and before the in-progress flags are set.
			PrepareTransfer();
			// The header line is stored as raw bytes rather than through the session encoding.
			byte[] temp = SBUtils.__Global.BytesOfString(ListLineForFile(null));
			if (length(temp) > 0 && length(temp) < length(FTransferSpool)) {
				FTransferSpoolLen = length(temp);
				SBUtils.__Global.SBMove(temp, 0, FTransferSpool, 0, FTransferSpoolLen);
			} else
				FTransferSpoolLen = 0;
			FDownloadInProgress = true;
			FListInProgress = true;
		}
	}

	/// <summary>
	/// Same setup as LIST without a header line; TransferDataNeeded then sends bare names, one per
	/// CRLF line.
	/// </summary>
	protected internal virtual void ProcessCommandNlst(string Param)
	{
		int Code;
		bool pending = false;
		string path;
		if (!FAuthenticated) {
			SendCommandReply("NLST", "", 530);
			return;
		}
		if (TransferInProgress) {
			SendCommandReply("NLST", Param, 550);
			return;
		}
		if (FOnFileListRequest == null || FOnFileListItemRequest == null) {
			SendCommandReply("NLST", Param, 550);
			return;
		}
		Code = 0x19800;
		path = Param;
		FOnFileListRequest(this, ref path, ref Code);
		if (Code != 0) {
			SendCommandReply("NLST", Param, VFSCodeToFTPCode(Code));
			return;
		}
		DoDataConnectionNeeded(ref pending);
		if (pending) {
			FReplySent = false;
			pending = false;
			PrepareTransfer();
			FDownloadInProgress = true;
			FListInProgress = true;
		}
	}

	/// <summary>
	/// Answers on the control channel with one entry for the parameter, using the facts selected by
	/// OPTS MLST. The reply is built raw as '250-' plus the message, a line of a leading space and
	/// the entry, then '250 End'; for example ' type=file;size=12; a.txt' sits between them.
	/// </summary>
	protected internal virtual void ProcessCommandMlst(string Param)
	{
		int Code;
		string temp;
		string line;
		if (!FAuthenticated) {
			SendCommandReply("MLST", "", 530);
			return;
		}
		if (TransferInProgress) {
			SendCommandReply("MLST", Param, 550);
			return;
		}
		if (FOnFileInfoNeeded == null) {
			SendCommandReply("MLST", Param, 550);
			return;
		}
		Code = 0x19800;
		FTemporaryFileInfo.IncludedAttributes = FMLSDFileAttributes;
		DoFileInfoNeeded(Param, FTemporaryFileInfo, ref Code);
		if (Code != 0) {
			SendCommandReply("MLST", Param, VFSCodeToFTPCode(Code));
			return;
		}
		line = MListLineForFile(FTemporaryFileInfo);
		temp = FMessageTable.GetMessage(250, "MLST");
		if (SBStrUtils.__Global.StringIndexOf(temp, "%path%") >= 0)
			temp = temp.Replace("%path%", Param);
		temp = SBStrUtils.__Global.IntToStr(250) + "-" + temp + "\r\n";
		temp += " " + line;
		temp += SBStrUtils.__Global.IntToStr(250) + " End\r\n";
		SendReply(250, temp, "MLST", true);
	}

	/// <summary>
	/// Like LIST without the header line, with entries formatted by MListLineForFile.
	/// </summary>
	protected internal virtual void ProcessCommandMlsd(string Param)
	{
		int Code;
		bool pending = false;
		string path;
		if (!FAuthenticated) {
			SendCommandReply("MLSD", "", 530);
			return;
		}
		if (TransferInProgress) {
			SendCommandReply("MLSD", Param, 550);
			return;
		}
		if (FOnFileListRequest == null || FOnFileListItemRequest == null) {
			SendCommandReply("MLSD", Param, 550);
			return;
		}
		Code = 0x19800;
		path = Param;
		FOnFileListRequest(this, ref path, ref Code);
		if (Code != 0) {
			SendCommandReply("MLSD", Param, VFSCodeToFTPCode(Code));
			return;
		}
		DoDataConnectionNeeded(ref pending);
		if (pending) {
			FReplySent = false;
			pending = false;
			PrepareTransfer();
			// Turns ASCII line conversion off for this listing whatever TYPE says; the entries
			// already end in CRLF.
			FCurrentASCIIMode = false;
			FDownloadInProgress = true;
			FListInProgress = true;
		}
	}

	/// <summary>
	/// Looks the file up with only the size bit so the transfer size can be reported, but the
	/// lookup's code is then replaced by the preset, so only OnFileRetrieveRequest decides success.
	/// A negative Size means unknown. When no data connection results, AbortTransfer tells the host
	/// through OnAbortTransfer.
	/// </summary>
	protected internal virtual void ProcessCommandRetr(string Param)
	{
		int Code = 0;
		bool pending = false;
		if (!FAuthenticated) {
			SendCommandReply("RETR", "", 530);
			return;
		}
		if (TransferInProgress) {
			SendCommandReply("RETR", Param, 550);
			return;
		}
		FTemporaryFileInfo.IncludedAttributes = 1;
		DoFileInfoNeeded(Param, FTemporaryFileInfo, ref Code);
		Code = 0x19800;
		if (FOnFileRetrieveRequest != null) {
			FOnFileRetrieveRequest(this, Param, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("RETR", Param, VFSCodeToFTPCode(Code));
			return;
		}
		DoDataConnectionNeeded(ref pending);
		if (pending) {
			FReplySent = false;
			PrepareTransfer();
			// Must follow PrepareTransfer, which resets the size fields.
			FTransferSizeKnown = FTemporaryFileInfo.Size >= 0;
			if (FTransferSizeKnown) {
				FTransferSize = FTemporaryFileInfo.Size;
			} else {
				FTransferSize = 0;
			}
			FDownloadInProgress = true;
		} else {
			AbortTransfer();
		}
	}

	/// <summary>
	/// During a transfer it aborts, drops the data connection and sends two replies, 426 then 226,
	/// reopening the gate in between; with no transfer it sends only 226.
	/// </summary>
	protected internal virtual void ProcessCommandAbor(string Param)
	{
		if (!FAuthenticated) {
			SendCommandReply("ABOR", "", 530);
			return;
		}
		if (length(Param) > 0) {
			SendCommandReply("ABOR", Param, 500);
			return;
		}
		if (TransferInProgress) {
			AbortTransfer();
			DataConnectionClosed(true);
			SendCommandReply("ABOR", Param, 426);
			FReplySent = false;
			SendCommandReply("ABOR", Param, 226);
		} else {
			SendCommandReply("ABOR", Param, 226);
		}
	}

	/// <summary>
	/// Refused while a transfer runs; a parse result of -1 gives 501. OnFileAllocate can veto with
	/// 452; with no handler the size is accepted and kept for the next STOR or APPE.
	/// </summary>
	protected internal virtual void ProcessCommandAllo(string Param)
	{
		long size;
		bool okay;
		if (!FAuthenticated) {
			SendCommandReply("ALLO", "", 530);
			return;
		}
		if (TransferInProgress) {
			SendCommandReply("ALLO", Param, 550);
			return;
		}
		size = SBStrUtils.__Global.StrToInt64Def(Param, -1);
		if (size == -1) {
			SendCommandReply("ALLO", Param, 501);
			return;
		}
		okay = true;
		if (FOnFileAllocate != null) {
			FOnFileAllocate(this, size, ref okay);
		}
		if (!okay) {
			SendCommandReply("ALLO", Param, 452);
			return;
		}
		FAllocateSize = size;
		SendCommandReply("ALLO", Param, 200);
	}

	/// <summary>
	/// OnFileStoreRequest must set Code to 0 to accept, so with no handler every upload is refused
	/// with 450. With a data connection the upload starts, taking the ALLO size as expected size
	/// when one was given; without one AbortTransfer runs.
	/// </summary>
	protected internal virtual void ProcessCommandStor(string Param)
	{
		int Code;
		bool pending = false;
		if (!FAuthenticated) {
			SendCommandReply("STOR", "", 530);
			return;
		}
		if (TransferInProgress) {
			SendCommandReply("STOR", Param, 550);
			return;
		}
		Code = 0x19800;
		if (FOnFileStoreRequest != null) {
			FOnFileStoreRequest(this, Param, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("STOR", Param, VFSCodeToFTPCode(Code));
			return;
		}
		DoDataConnectionNeeded(ref pending);
		if (pending) {
			FReplySent = false;
			PrepareTransfer();
			// Set after PrepareTransfer, which zeroes FTransferSize.
			if (FAllocateSize > 0) {
				FTransferSize = FAllocateSize;
			}
			FUploadInProgress = true;
		} else {
			AbortTransfer();
		}
	}

	/// <summary>
	/// Same flow as STOR but asks OnFileAppendRequest; TransferCompleted has no APPE case, so
	/// completion goes through its fallback branch and replies 250.
	/// </summary>
	protected internal virtual void ProcessCommandAppe(string Param)
	{
		int Code;
		bool pending = false;
		if (!FAuthenticated) {
			SendCommandReply("APPE", "", 530);
			return;
		}
		if (TransferInProgress) {
			SendCommandReply("APPE", Param, 550);
			return;
		}
		Code = 0x19800;
		if (FOnFileAppendRequest != null) {
			FOnFileAppendRequest(this, Param, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("APPE", Param, VFSCodeToFTPCode(Code));
			return;
		}
		DoDataConnectionNeeded(ref pending);
		if (pending) {
			FReplySent = false;
			PrepareTransfer();
			if (FAllocateSize > 0) {
				FTransferSize = FAllocateSize;
			}
			FUploadInProgress = true;
		} else {
			AbortTransfer();
		}
	}

	/// <summary>
	/// Sends '..' through OnChangeDirectoryRequest, so the handler resolves the parent itself; a
	/// code left at the preset gives 450.
	/// </summary>
	protected internal virtual void ProcessCommandCdup(string Param)
	{
		int Code;
		string dir;
		if (!FAuthenticated) {
			SendCommandReply("CDUP", "", 530);
			return;
		}
		if (length(Param) > 0) {
			SendCommandReply("CDUP", "", 501);
			return;
		}
		Code = 0x19800;
		dir = "..";
		if (FOnChangeDirectoryRequest != null) {
			FOnChangeDirectoryRequest(this, ref dir, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("CDUP", Param, VFSCodeToFTPCode(Code));
		} else {
			SendCommandReply("CDUP", Param, 250);
		}
	}

	/// <summary>
	/// Size is reported only in binary mode: under TYPE A the lookup is skipped and the attributes
	/// cleared, so the reply is 550. In binary mode the handler must return 0 and keep the size bit
	/// set for a 213 reply.
	/// </summary>
	protected internal virtual void ProcessCommandSize(string Param)
	{
		int Code;
		string str;
		if (!FAuthenticated) {
			SendCommandReply("SIZE", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("SIZE", "", 501);
			return;
		}
		Code = 0x19800;
		if (!FASCIIMode) {
			FTemporaryFileInfo.IncludedAttributes = 1;
			DoFileInfoNeeded(Param, FTemporaryFileInfo, ref Code);
		} else {
			FTemporaryFileInfo.IncludedAttributes = 0;
		}
		if (Code != 0) {
			SendCommandReply("SIZE", Param, VFSCodeToFTPCode(Code));
		} else if (!(FTemporaryFileInfo.AttributeIncluded(1))) {
			SendCommandReply("SIZE", Param, 550);
		} else {
			str = SBStrUtils.__Global.IntToStr(FTemporaryFileInfo.Size);
			SendReply(213, str, "SIZE", false);
		}
	}

	/// <summary>
	/// The handler must return 0 and keep bit 8 set; the reply is 213 with the modification time in
	/// FTP time-value form.
	/// </summary>
	protected internal virtual void ProcessCommandMdtm(string Param)
	{
		int Code;
		string str;
		if (!FAuthenticated) {
			SendCommandReply("MDTM", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("MDTM", "", 501);
			return;
		}
		Code = 0x19800;
		FTemporaryFileInfo.IncludedAttributes = 8;
		DoFileInfoNeeded(Param, FTemporaryFileInfo, ref Code);
		if (Code != 0) {
			SendCommandReply("MDTM", Param, VFSCodeToFTPCode(Code));
		} else if (!(FTemporaryFileInfo.AttributeIncluded(8))) {
			SendCommandReply("MDTM", Param, 550);
		} else {
			str = SBFTPSCommon.__Global.DateTimeToFTPTimeVal(FTemporaryFileInfo.ModificationDate);
			SendReply(213, str, "MDTM", false);
		}
	}

	/// <summary>
	/// Unlike CWD, the 257 reply uses path as the handler left it, so the handler can report the
	/// created directory's final name.
	/// </summary>
	protected internal virtual void ProcessCommandMkd(string Param)
	{
		int Code;
		string path;
		string str;
		if (!FAuthenticated) {
			SendCommandReply("MKD", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("MKD", "", 501);
			return;
		}
		Code = 0x19800;
		path = Param;
		if (FOnMakeDirectoryRequest != null) {
			FOnMakeDirectoryRequest(this, ref path, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("MKD", Param, VFSCodeToFTPCode(Code));
		} else {
			str = FMessageTable.GetMessage(257, FLastCommand as string);
			if (SBStrUtils.__Global.StringIndexOf(str, "%dir%") >= 0)
				str = str.Replace("%dir%", path);
			SendReply(257, str, FLastCommand as string, false);
		}
	}

	/// <summary>
	/// Removal is left entirely to OnRemoveDirectoryRequest; code 0 gives 250, the preset gives
	/// 450.
	/// </summary>
	protected internal virtual void ProcessCommandRmd(string Param)
	{
		int Code;
		string path;
		if (!FAuthenticated) {
			SendCommandReply("RMD", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("RMD", "", 501);
			return;
		}
		Code = 0x19800;
		path = Param;
		if (FOnRemoveDirectoryRequest != null) {
			FOnRemoveDirectoryRequest(this, ref path, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("RMD", Param, VFSCodeToFTPCode(Code));
		} else {
			SendCommandReply("RMD", Param, 250);
		}
	}

	protected internal virtual void ProcessCommandDele(string Param)
	{
		int Code;
		if (!FAuthenticated) {
			SendCommandReply("DELE", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("DELE", "", 501);
			return;
		}
		Code = 0x19800;
		if (FOnFileRemoveRequest != null) {
			FOnFileRemoveRequest(this, Param, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("DELE", Param, VFSCodeToFTPCode(Code));
			return;
		}
		SendCommandReply("DELE", Param, 250);
	}

	/// <summary>
	/// Checks that the source exists through OnFileInfoNeeded with the type bit, calling it
	/// directly rather than through DoFileInfoNeeded; with no handler the preset gives 450. Success
	/// stores the source name and replies 350.
	/// </summary>
	protected internal virtual void ProcessCommandRnfr(string Param)
	{
		int Code;
		if (!FAuthenticated) {
			SendCommandReply("RNFR", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("RNFR", "", 501);
			return;
		}
		Code = 0x19800;
		if (FOnFileInfoNeeded != null) {
			FTemporaryFileInfo.IncludedAttributes = 4;
			FOnFileInfoNeeded(this, Param, FTemporaryFileInfo, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("RNFR", Param, VFSCodeToFTPCode(Code));
		} else {
			FWasRNFR = true;
			FRenameFrom = Param;
			SendCommandReply("RNFR", Param, 350);
		}
	}

	/// <summary>
	/// Needs a pending RNFR, else 503; the rename state is cleared after the attempt whatever its
	/// result.
	/// </summary>
	protected internal virtual void ProcessCommandRnto(string Param)
	{
		int Code;
		if (!FAuthenticated) {
			SendCommandReply("RNTO", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("RNTO", "", 501);
			return;
		}
		if (!FWasRNFR) {
			SendCommandReply("RNTO", "", 503);
			return;
		}
		Code = 0x19800;
		if (FOnFileRenameRequest != null) {
			FOnFileRenameRequest(this, FRenameFrom, Param, ref Code);
		}
		if (Code != 0) {
			SendCommandReply("RNTO", Param, VFSCodeToFTPCode(Code));
		} else {
			SendCommandReply("RNTO", Param, 250);
		}
		FWasRNFR = false;
		FRenameFrom = "";
	}

	/// <summary>
	/// Builds the feature list raw between '211-' and '211 END': UTF8 always; HOST, SIZE with MDTM,
	/// and REST STREAM only when their handlers are set; MLST facts starred when selected in
	/// FMLSDFileAttributes; PBSZ, AUTH and CCC only with SecurityOptions bits 4 and 2; PROT
	/// variants from bits 16 and 32 when bit 2 is set.
	/// </summary>
	protected internal virtual void ProcessCommandFeat(string Param)
	{
		string temp;
		if (!FAuthenticated) {
			SendCommandReply("FEAT", "", 530);
			return;
		}
		if (length(Param) > 0) {
			SendCommandReply("FEAT", "", 501);
			return;
		}
		temp = FMessageTable.GetMessage(211, "FEAT");
		temp = SBStrUtils.__Global.IntToStr(211) + "-" + temp + "\r\n";
		temp += " UTF8\r\n";
		if (FOnHostRequest != null) {
			temp += " HOST\r\n";
		}
		if (FOnFileInfoNeeded != null) {
			temp += " SIZE\r\n MDTM\r\n";
		}
		if (FOnRestartTransferRequest != null) {
			temp += " REST STREAM\r\n";
		}
		// UNIX.mode can be selected with OPTS MLST but is not listed here.
		temp += " MLST ";
		if ((FMLSDFileAttributes & 4) != 0)
			temp += "Type*,";
		else
			temp += "Type,";
		if ((FMLSDFileAttributes & 1) != 0)
			temp += "Size*,";
		else
			temp += "Size,";
		if ((FMLSDFileAttributes & 8) != 0)
			temp += "Modify*,";
		else
			temp += "Modify,";
		if ((FMLSDFileAttributes & 16) != 0)
			temp += "Create*";
		else
			temp += "Create";
		temp += "\r\n MLSD\r\n";
		if ((FSecurityOptions & 4) != 0 && (FSecurityOptions & 2) != 0) {
			temp += " PBSZ\r\n";
			temp += " AUTH TLS";
			if ((FSecurityOptions & 16) != 0)
				temp += ";SSL;TLS-C";
			if ((FSecurityOptions & 32) != 0)
				temp += ";TLS-P";
			temp += "\r\n";
			if ((FSecurityOptions & 8) != 0)
				temp += " CCC\r\n";
		}
		if ((FSecurityOptions & 2) != 0) {
			if ((FSecurityOptions & 16) != 0 && (FSecurityOptions & 32) != 0)
				temp += " PROT C;P;\r\n";
			else if ((FSecurityOptions & 16) != 0)
				temp += " PROT C\r\n";
			else if ((FSecurityOptions & 32) != 0)
				temp += " PROT P\r\n";
		}
		temp += SBStrUtils.__Global.IntToStr(211) + " END\r\n";
		SendReply(211, temp, "FEAT", true);
	}

	/// <summary>
	/// Splits the argument at its first space into option and value, both upper-cased. 'MLST'
	/// replaces FMLSDFileAttributes with the facts listed in the value and replies with the
	/// resulting set; 'UTF8 ON' or 'UTF8 OFF' switches the encoding; anything else gets 501.
	/// </summary>
	protected internal virtual void ProcessCommandOpts(string Param)
	{
		bool proceed;
		int I;
		int J;
		string s = null;
		string t = null;
		string u = null;
		if (!FAuthenticated) {
			SendCommandReply("OPTS", "", 530);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("OPTS", "", 501);
			return;
		}
		I = 0;
		for (J = 0; J <= length(Param) - 1; J++) {
			if (Param[J] == ' ') {
				s = SBStrUtils.__Global.StringSubstring(Param, 0, J - 0);
				t = SBStrUtils.__Global.StringSubstring(Param, J + 1, length(Param) - J - 1);
				break;
			}
		}
		if (length(s) == 0) {
			s = Param;
			t = "";
		}
		s = s.ToUpper(CultureInfo.InvariantCulture);
		t = t.ToUpper(CultureInfo.InvariantCulture);
		proceed = false;
		if (SBUtils.__Global.CompareStr(s, "MLST") == 0) {
			FMLSDFileAttributes = 0;
			I = 0;
			// A fact counts only when a ';' follows it. Example: 'type;size;' selects bits 4 and 1
			// (value 5), while 'type;size' selects only type; unknown names are skipped and an
			// empty list clears every fact.
			for (J = 0; J <= length(t) - 1; J++) {
				if (t[J] == ';') {
					s = SBStrUtils.__Global.StringSubstring(t, I, J - I);
					if (SBUtils.__Global.CompareStr(s, "TYPE") == 0) {
						FMLSDFileAttributes |= 4;
					} else if (SBUtils.__Global.CompareStr(s, "SIZE") == 0) {
						FMLSDFileAttributes |= 1;
					} else if (SBUtils.__Global.CompareStr(s, "MODIFY") == 0) {
						FMLSDFileAttributes |= 8;
					} else if (SBUtils.__Global.CompareStr(s, "CREATE") == 0) {
						FMLSDFileAttributes |= 16;
					} else if (SBUtils.__Global.CompareStr(s, "UNIX.MODE") == 0) {
						FMLSDFileAttributes |= 32;
					}
					I = J + 1;
				}
			}
			u = "MLST OPTS ";
			if ((FMLSDFileAttributes & 4) != 0) {
				u += "Type;";
			}
			if ((FMLSDFileAttributes & 1) != 0) {
				u += "Size;";
			}
			if ((FMLSDFileAttributes & 8) != 0) {
				u += "Modify;";
			}
			if ((FMLSDFileAttributes & 16) != 0) {
				u += "Create;";
			}
			if ((FMLSDFileAttributes & 32) != 0) {
				u += "UNIX.mode;";
			}
			proceed = true;
		} else if (SBUtils.__Global.CompareStr(s, "UTF8") == 0) {
			if (SBUtils.__Global.CompareStr(t, "ON") == 0) {
				FUseUTF8 = true;
				proceed = true;
				u = "OPTS UTF8 " + FMessageTable.GetMessage(200, "");
			} else if (SBUtils.__Global.CompareStr(t, "OFF") == 0) {
				FUseUTF8 = false;
				proceed = true;
				u = "OPTS UTF8 " + FMessageTable.GetMessage(200, "");
			}
		}
		if (proceed) {
			SendReply(200, u, "OPTS", false);
		} else {
			SendCommandReply("OPTS", Param, 501);
		}
	}

	/// <summary>
	/// Looks up a 214 text keyed 'HELP &lt;TOPIC&gt;' and falls back to the general 'HELP' text. It
	/// is sent raw with only '214-' prepended and %code% replaced, so the table text must carry its
	/// own CRLFs and closing line. No login is required.
	/// </summary>
	protected internal virtual void ProcessCommandHelp(string Param)
	{
		string str;
		if (length(Param) > 0) {
			str = FMessageTable.GetMessage(214, "HELP " + Param.ToUpper(CultureInfo.InvariantCulture));
		} else {
			str = "";
		}
		if (length(str) == 0) {
			str = FMessageTable.GetMessage(214, "HELP");
		}
		str = SBStrUtils.__Global.IntToStr(214) + "-" + str;
		if (SBStrUtils.__Global.StringIndexOf(str, "%code%") >= 0)
			str = str.Replace("%code%", SBStrUtils.__Global.IntToStr(214));
		SendReply(214, str, "HELP", true);
	}

	/// <summary>
	/// Without an argument, OnStatusRequest supplies text for a 200 reply, or 450 when it stays
	/// empty. With a path, the entry is looked up with the current MLST facts, which must include
	/// type; a directory is listed inline into a 212 reply, a file gives one line in a 213 reply.
	/// </summary>
	protected internal virtual void ProcessCommandStat(string Param)
	{
		int Code = 0;
		string status;
		string str;
		if (!FAuthenticated) {
			SendCommandReply("STAT", "", 530);
			return;
		}
		if (length(Param) == 0) {
			status = "";
			if (FOnStatusRequest != null) {
				FOnStatusRequest(this, ref status);
			}
			if (SBStrUtils.__Global.SBLength(status) > 0) {
				str = FMessageTable.GetMessage(200, "STAT");
				str = str.Replace("%param%", Param);
				str = str.Replace("%status%", status);
				SendReply(200, str, "STAT", false);
			} else {
				SendCommandReply("STAT", Param, 450);
			}
			return;
		}
		FTemporaryFileInfo.IncludedAttributes = FMLSDFileAttributes;
		DoFileInfoNeeded(Param, FTemporaryFileInfo, ref Code);
		if (Code != 0) {
			SendCommandReply("STAT", Param, VFSCodeToFTPCode(Code));
			return;
		}
		if (!(FTemporaryFileInfo.AttributeIncluded(4))) {
			SendCommandReply("STAT", Param, 450);
			return;
		}
		if (FTemporaryFileInfo.FileType == TSBFTPSServerFileType.fstDirectory) {
			if (FOnFileListRequest == null || FOnFileListItemRequest == null) {
				SendCommandReply("STAT", Param, 450);
				return;
			}
			str = Param;
			Code = 0x19800;
			FOnFileListRequest(this, ref str, ref Code);
			if (Code != 0) {
				SendCommandReply("STAT", Param, VFSCodeToFTPCode(Code));
				return;
			}
			status = "";
			// Collects entries until the item handler returns a non-zero code; the whole listing
			// is built in memory before the single reply.
			do {
				FTemporaryFileInfo.IncludedAttributes = FMLSDFileAttributes;
				FOnFileListItemRequest(this, FTemporaryFileInfo, ref Code);
				if (Code == 0) {
					status += ListLineForFile(FTemporaryFileInfo);
				}
			} while (Code == 0);
			str = FMessageTable.GetMessage(212, "STAT");
			str = str.Replace("%param%", Param);
			str = str.Replace("%status%", status);
			SendReply(212, str, "STAT", false);
		} else {
			status = ListLineForFile(FTemporaryFileInfo);
			str = FMessageTable.GetMessage(213, "STAT");
			str = str.Replace("%param%", Param);
			str = str.Replace("%status%", status);
			SendReply(213, str, "STAT", false);
		}
	}

	/// <summary>
	/// Allowed before login, only with SecurityOptions bits 4 and 2. TLS keeps the current data
	/// protection, TLS-C forces clear data (needs bit 16), SSL and TLS-P force protected data (need
	/// bit 32). The 234 reply is queued before EstablishCommandSSLSession switches the channel, so
	/// it goes out in plain text; login is then reset and must be repeated over TLS.
	/// </summary>
	protected internal virtual void ProcessCommandAuth(string Param)
	{
		string mechanism;
		if (length(Param) == 0) {
			SendCommandReply("AUTH", "", 501);
			return;
		}
		if ((FSecurityOptions & 4) == 0 || (FSecurityOptions & 2) == 0) {
			SendCommandReply("AUTH", Param, 534);
			return;
		}
		mechanism = Param.ToUpper(CultureInfo.InvariantCulture);
		if (SBUtils.__Global.CompareStr(mechanism, "TLS") == 0) {
			SendCommandReply("AUTH", Param, 234);
			EstablishCommandSSLSession();
			FAuthenticated = false;
		} else if (SBUtils.__Global.CompareStr(mechanism, "TLS-C") == 0) {
			if ((FSecurityOptions & 16) == 0) {
				SendCommandReply("AUTH", Param, 534);
				return;
			}
			SendCommandReply("AUTH", Param, 234);
			EstablishCommandSSLSession();
			FAuthenticated = false;
			FEncryptDataChannel = false;
		} else if (SBUtils.__Global.CompareStr(mechanism, "SSL") == 0 || SBUtils.__Global.CompareStr(mechanism, "TLS-P") == 0) {
			if ((FSecurityOptions & 32) == 0) {
				SendCommandReply("AUTH", Param, 534);
				return;
			}
			SendCommandReply("AUTH", Param, 234);
			EstablishCommandSSLSession();
			FAuthenticated = false;
			FEncryptDataChannel = true;
		} else {
			SendCommandReply("AUTH", Param, 504);
			return;
		}
	}

	/// <summary>
	/// Needs bit 4; only '0' is accepted as buffer size.
	/// </summary>
	protected internal virtual void ProcessCommandPbsz(string Param)
	{
		if ((FSecurityOptions & 4) == 0) {
			SendCommandReply("PBSZ", Param, 534);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("PBSZ", Param, 501);
			return;
		}
		if (SBUtils.__Global.CompareStr(Param, "0") != 0) {
			SendCommandReply("PBSZ", Param, 501);
		} else {
			SendCommandReply("PBSZ", Param, 200);
		}
	}

	/// <summary>
	/// Needs bit 2. 'C' clears and 'P' sets FEncryptDataChannel when bit 16 or 32 allows it; the
	/// choice takes effect on the next data connection set up by DoDataConnectionNeeded.
	/// </summary>
	protected internal virtual void ProcessCommandProt(string Param)
	{
		if ((FSecurityOptions & 2) == 0) {
			SendCommandReply("PROT", Param, 534);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("PROT", Param, 501);
			return;
		}
		if (SBUtils.__Global.CompareStr(Param, "C") == 0) {
			if ((FSecurityOptions & 16) != 0) {
				FEncryptDataChannel = false;
				SendCommandReply("PROT", Param, 200);
			} else {
				SendCommandReply("PROT", Param, 534);
			}
		} else if (SBUtils.__Global.CompareStr(Param, "P") == 0) {
			if ((FSecurityOptions & 32) != 0) {
				FEncryptDataChannel = true;
				SendCommandReply("PROT", Param, 200);
			} else {
				SendCommandReply("PROT", Param, 534);
			}
		} else {
			SendCommandReply("PROT", Param, 504);
		}
	}

	/// <summary>
	/// Needs login, bits 4 and 8, no argument and an encrypted control channel (533 otherwise). The
	/// 200 reply goes out through TLS first, then ClearCommandSSLSession starts the TLS close and
	/// ReadCommandData completes the switch to plain text.
	/// </summary>
	protected internal virtual void ProcessCommandCcc(string Param)
	{
		if (!FAuthenticated) {
			SendCommandReply("OPTS", "", 530);
			return;
		}
		if ((FSecurityOptions & 4) == 0 || (FSecurityOptions & 8) == 0) {
			SendCommandReply("AUTH", Param, 534);
			return;
		}
		if (length(Param) > 0) {
			SendCommandReply("CCC", "", 501);
			return;
		}
		if (!FControlChannelEncrypted) {
			SendCommandReply("CCC", Param, 533);
		} else {
			SendCommandReply("CCC", Param, 200);
			ClearCommandSSLSession();
		}
	}

	/// <summary>
	/// Resets login, TYPE, user name and pending rename and aborts any transfer, but keeps the TLS
	/// state, data protection and UTF-8 setting; replies 220.
	/// </summary>
	protected internal virtual void ProcessCommandRein(string Param)
	{
		if (length(Param) > 0) {
			SendCommandReply("REIN", Param, 501);
			return;
		}
		FAuthenticated = false;
		FASCIIMode = true;
		FUsername = "";
		FWasRNFR = false;
		if (TransferInProgress) {
			AbortTransfer();
			DataConnectionClosed(true);
		}
		SendCommandReply("REIN", Param, 220);
	}

	/// <summary>
	/// OnVirtualHostRequest, stored in FOnHostRequest, sets the reply code; it is 250 when no
	/// handler is set.
	/// </summary>
	protected internal virtual void ProcessCommandHost(string Param)
	{
		int Code;
		if (length(Param) == 0) {
			SendCommandReply("HOST", "", 501);
			return;
		}
		Code = 250;
		if (FOnHostRequest != null) {
			FOnHostRequest(this, Param, ref Code);
		}
		SendCommandReply("HOST", Param, Code);
	}

	/// <summary>
	/// Only stream mode 'S' is accepted.
	/// </summary>
	protected internal virtual void ProcessCommandMode(string Param)
	{
		if (length(Param) == 0 || Param.ToUpper() != "S") {
			SendCommandReply("MODE", Param, 501);
		} else {
			SendCommandReply("MODE", Param, 200);
		}
	}

	protected internal virtual void ProcessCommandPort(string Param)
	{
		bool okay;
		string[] parts;
		int I;
		int J;
		int[] values = new int[6];
		if (!FAuthenticated) {
			SendCommandReply("PORT", "", 530);
			return;
		}
		if (FExtPassiveOnly) {
			SendCommandReply("PORT", "", 550);
			return;
		}
		if (SBUtils.__Global.GetTimeLen() != 1 && !__Global.TickCounter()) {
			SendCommandReply("PORT", "", 421);
			Close();
			return;
		}
		// h1,h2,h3,h4,p1,p2 (RFC 959): the client's IPv4 address and port, each a byte
		parts = SBStrUtils.__Global.StringSplit(Param, ',', true);
		if (length(parts) != 6) {
			SendCommandReply("PORT", "", 501);
			return;
		}
		for (I = 0; I <= 5; I++) {
			if (!(SBStrUtils.__Global.TryStrToInt(parts[I].Trim(), out J) && J >= 0 && J <= 255)) {
				SendCommandReply("PORT", "", 501);
				return;
			}
			values[I] = J;
		}
		J = (values[4] << 8) | values[5];
		if (J == 0) {
			SendCommandReply("PORT", "", 501);
			return;
		}
		okay = false;
		if (FOnDataPortChange != null) {
			FOnDataPortChange(this, values[0] + "." + values[1] + "." + values[2] + "." + values[3], J, ref okay);
		}
		if (!okay) {
			SendCommandReply("PORT", "", 425);
		} else {
			FPassiveMode = false;
			SendCommandReply("PORT", "", 200);
		}
	}

	/// <summary>
	/// Expects three fields: protocol 1 (address of digits and dots) or 2 (digits and colons), the
	/// address, and a port in 1..65535. Other protocols get 522 naming '1,2'. OnDataPortChange gets
	/// the address text as sent and must set okay; success selects active mode.
	/// </summary>
	protected internal virtual void ProcessCommandEPrt(string Param)
	{
		bool okay;
		string[] parts;
		string str;
		int I;
		if (!FAuthenticated) {
			SendCommandReply("EPRT", "", 530);
			return;
		}
		if (FExtPassiveOnly) {
			SendCommandReply("EPRT", "", 550);
			return;
		}
		if (length(Param) == 0) {
			SendCommandReply("EPRT", "", 501);
			return;
		}
		if (SBUtils.__Global.GetTimeLen() != 1 && !__Global.TickCounter()) {
			SendCommandReply("EPRT", "", 421);
			Close();
			return;
		}
		parts = SBStrUtils.__Global.StringSplit(Param, '|', true);
		if (length(parts) != 3) {
			SendCommandReply("EPRT", "", 501);
			return;
		}
		if (parts[0] == "1") {
			str = parts[1];
			for (I = 0; I <= length(str) - 1; I++) {
				if (str[I] != '.' && !(str[I] >= 48 && str[I] <= 57)) {
					SendCommandReply("EPRT", "", 501);
					SBUtils.__Global.ReleaseString(ref str);
					return;
				}
			}
			SBUtils.__Global.ReleaseString(ref str);
		} else if (parts[0] == "2") {
			str = parts[1];
			for (I = 0; I <= length(str) - 1; I++) {
				if (str[I] != ':' && !(str[I] >= 48 && str[I] <= 57)) {
					SendCommandReply("EPRT", "", 501);
					SBUtils.__Global.ReleaseString(ref str);
					return;
				}
			}
			SBUtils.__Global.ReleaseString(ref str);
		} else {
			SendCommandReply("EPRT", "1,2", 522);
			return;
		}
		if (!((SBStrUtils.__Global.TryStrToInt(parts[2], out I) && I >= 1) && I <= 65535)) {
			SendCommandReply("EPRT", "", 501);
			return;
		}
		okay = false;
		if (FOnDataPortChange != null) {
			FOnDataPortChange(this, parts[1], I, ref okay);
		}
		if (!okay) {
			SendCommandReply("EPRT", "", 425);
		} else {
			FPassiveMode = false;
			SendCommandReply("EPRT", "", 200);
		}
	}

	/// <summary>
	/// 'ALL' locks the session into extended passive mode and replies 200. Otherwise the argument
	/// must be empty, '1' or '2'; OnExtPassiveModeRequest returns the port and must set okay.
	/// Success replies 229 with '|||port|', for example '|||50000|'; failure gives 550 with no
	/// argument or 522 offering the other protocol.
	/// </summary>
	protected internal virtual void ProcessCommandEPsv(string Param)
	{
		bool okay;
		int J = 0;
		if (!FAuthenticated) {
			SendCommandReply("EPSV", "", 530);
			return;
		}
		if (SBStrUtils.__Global.StringEquals(Param, "ALL", true)) {
			FExtPassiveOnly = true;
			SendCommandReply("EPSV", "", 200);
			return;
		}
		if (!SBStrUtils.__Global.StringIsEmpty(Param) && Param != "1"
				&& Param != "2") {
			SendCommandReply("EPSV", "", 501);
			return;
		}
		if (SBUtils.__Global.GetTimeLen() != 1 && !__Global.TickCounter()) {
			SendCommandReply("EPSV", "", 421);
			Close();
			return;
		}
		okay = false;
		if (FOnExtPassiveModeRequest != null) {
			FOnExtPassiveModeRequest(this, Param, ref J, ref okay);
		}
		if (!okay) {
			if (SBStrUtils.__Global.StringIsEmpty(Param)) {
				SendCommandReply("EPSV", Param, 550);
			} else if (Param == "1") {
				SendCommandReply("EPSV", "2", 522);
			} else if (Param == "2") {
				SendCommandReply("EPSV", "1", 522);
			} else {
				SendCommandReply("EPSV", "1,2", 522);
			}
		} else {
			SendCommandReply("EPSV", "|||" + SBStrUtils.__Global.IntToStr(J) + "|", 229);
			FPassiveMode = true;
		}
	}

	/// <summary>
	/// OnSiteCommand sets the code (502 by default) and may supply full reply text; with text,
	/// SendCustomReply formats it under that code, otherwise the message table template is used.
	/// </summary>
	protected internal virtual void ProcessCommandSite(string Param)
	{
		int Code;
		string Reply = SBStrUtils.__Global.EmptyString;
		if (!FAuthenticated) {
			SendCommandReply("SITE", "", 530);
			return;
		}
		Code = 502;
		if (FOnSiteCommand != null) {
			FOnSiteCommand(this, Param, ref Code, ref Reply);
		}
		if (length(Reply) > 0) {
			SendCustomReply(Code, Reply);
		} else {
			SendCommandReply("SITE", Param, Code);
		}
	}

	/// <summary>
	/// Sends one reply unless FReplySent is already set. OnBeforeSendReply may change code and
	/// text; OnCommandProcessed fires except for a reply naming the running transfer's command
	/// while it is in progress. Non-raw text is split at LF, each line trimmed and prefixed with
	/// the code, '-' on all but the last. Example: 220 and 'Hello' LF 'World' give '220-Hello' CRLF
	/// '220 World' CRLF.
	/// </summary>
	protected internal void SendReply(int Code, string Reply, string Command, bool Raw)
	{
		byte[] Buff = new byte[0];
		if (FReplySent) {
			return;
		}
		string str = Reply;
		if (FOnBeforeSendReply != null) {
			FOnBeforeSendReply(this, ref Code, ref str, Command);
		}
		if (FOnCommandProcessed != null) {
			if (!TransferInProgress || SBUtils.__Global.CompareStr(Command, FLastTransferCommand) != 0) {
				FOnCommandProcessed(this, Command, Code);
			}
		}
		int J = 0;
		string temp = "";
		int I;
		int K;
		string line;
		// Empty text yields no bytes, yet the gate below is still set.
		if (!Raw) {
			for (I = 0; I <= length(str) - 1; I++) {
				if (str[I] == '\n' || I == length(str) - 1) {
					K = I;
					while (K >= J && SBFTPSCommon.__Global.IsWhitespace((byte)str[K])) {
						K--;
					}
					line = SBStrUtils.__Global.StringSubstring(str, J, K - J + 1);
					temp = temp + SBStrUtils.__Global.IntToStr(Code) + new string(((I == length(str) - 1) ? ' ' : '-'), 1) + line + "\r\n";
					J = I + 1;
				}
			}
		} else {
			temp = str;
		}
		Buff = ConvertStringFromLocal(temp);
		// Routes the bytes through the active control TLS session, into FReplySSLSpool while its
		// handshake is pending, or into FReplySpool for SendReplyData.
		if (FControlChannelEncrypted) {
			if (FCmdSSLServer.Active) {
				FCmdSSLServer.SendData(Buff);
			} else {
				J = length(FReplySSLSpool);
				SBUtils.__Global.SetLength(ref FReplySSLSpool, J + length(Buff));
				SBUtils.__Global.SBMove(Buff, 0, FReplySSLSpool, J, length(Buff));
			}
		} else {
			J = length(FReplySpool);
			SBUtils.__Global.SetLength(ref FReplySpool, J + length(Buff));
			SBUtils.__Global.SBMove(Buff, 0, FReplySpool, J, length(Buff));
		}
		FReplySent = true;
	}

	/// <summary>
	/// Takes the template for this code and command from the message table and fills %cmd% and
	/// %param%.
	/// </summary>
	protected internal void SendCommandReply(string Command, string Parameters, int Reply)
	{
		string s = FMessageTable.GetMessage(Reply, Command);
		if (SBStrUtils.__Global.StringIndexOf(s, "%cmd%") >= 0) {
			s = s.Replace("%cmd%", Command);
		}
		if (SBStrUtils.__Global.StringIndexOf(s, "%param%") >= 0) {
			s = s.Replace("%param%", Parameters);
		}
		SendReply(Reply, s, Command, false);
	}

	/// <summary>
	/// Always starts from the preset code, overwriting what the caller passed; with no handler the
	/// caller sees that code (450 after mapping) and Info keeps its previous contents.
	/// </summary>
	protected internal void DoFileInfoNeeded(string Path, TElFTPSServerFileInfo Info, ref int ErrorCode)
	{
		ErrorCode = 0x19800;
		if (FOnFileInfoNeeded != null) {
			FOnFileInfoNeeded(this, Path, Info, ref ErrorCode);
		}
	}

	/// <summary>
	/// Asks OnDataConnectionNeeded for the data channel state. Disconnected: 425, or 226 when it
	/// had been connected. Pending: 150 when newly requested, and CheckDataConnection asks again
	/// later. Connected: 125 when newly requested, FLastTransferCommand is recorded, and with data
	/// protection a TLS server is built and the state moves to EstablishingSSL. No handler: 451.
	/// Success is true for pending or connected.
	/// </summary>
	protected internal void DoDataConnectionNeeded(ref bool Success)
	{
		TSBFTPSInternalConnectionStatus OldStatus;
		TSBFTPSConnectionStatus CurStatus = default(TSBFTPSConnectionStatus);
		Success = false;
		if (FOnDataConnectionNeeded != null) {
			OldStatus = FDataChannelStatus;
			FOnDataConnectionNeeded(this, ref CurStatus);
			if (CurStatus == TSBFTPSConnectionStatus.fcsDisconnected) {
				FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisNotConnected;
			} else if (CurStatus == TSBFTPSConnectionStatus.fcsPending) {
				FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisPending;
			} else {
				FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisConnected;
			}
			if (FDataChannelStatus != TSBFTPSInternalConnectionStatus.fcisNotConnected) {
				Success = true;
				if (FDataChannelStatus == TSBFTPSInternalConnectionStatus.fcisConnected) {
					if (OldStatus == TSBFTPSInternalConnectionStatus.fcisNotConnected) {
						SendCommandReply(FLastCommand as string, "", 125);
						// Reopens the gate so the transfer's final reply can still be sent for
						// this command.
						FReplySent = false;
					}
					// Set only on connection, so for a pending connection the transfer command is
					// recorded when CheckDataConnection later finds it connected.
					FLastTransferCommand = FLastCommand as string;
					if (FEncryptDataChannel) {
						FDataSSLServer = new TElSSLServer(null);
						FDataSSLServer.AssignFromTemplate(FTplServer);
						FDataSSLServer.OnReceive += HandleSSLServerReceive;
						FDataSSLServer.OnSend += HandleSSLServerSend;
						FDataSSLServer.OnData += HandleSSLServerData;
						FDataSSLServer.OnOpenConnection += HandleSSLServerOpenConnection;
						FDataSSLServer.OnCloseConnection += HandleSSLServerCloseConnection;
						if (FOnEstablishSecureConnection != null) {
							FOnEstablishSecureConnection(this, FDataSSLServer);
						}
						// The TLS spools are reset right after Open so only this session's bytes
						// pass through them; HandleSSLServerOpenConnection sets Connected when the
						// handshake ends.
						FDataSSLServer.Open();
						FDataInSSLSpoolLen = 0;
						FDataOutSSLSpoolLen = 0;
						FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisEstablishingSSL;
						FDataChannelEncrypted = true;
					}
				} else if (OldStatus == TSBFTPSInternalConnectionStatus.fcisNotConnected) {
					SendCommandReply(FLastCommand as string, "", 150);
					FReplySent = false;
				}
			} else if (OldStatus == TSBFTPSInternalConnectionStatus.fcisConnected) {
				SendCommandReply(FLastCommand as string, "", 226);
			} else {
				SendCommandReply(FLastCommand as string, "", 425);
			}
		} else {
			SendCommandReply(FLastCommand as string, "", 451);
		}
	}

	/// <summary>
	/// Called by PerformTransfer until the channel is connected: re-polls a pending connection,
	/// then pumps the data TLS handshake by reading, feeding buffered bytes to FDataSSLServer and
	/// sending what it produced.
	/// </summary>
	protected internal void CheckDataConnection()
	{
		bool tmpbool = false;
		if (FDataChannelStatus == TSBFTPSInternalConnectionStatus.fcisPending) {
			DoDataConnectionNeeded(ref tmpbool);
		}
		if (FDataChannelStatus == TSBFTPSInternalConnectionStatus.fcisEstablishingSSL) {
			ReceiveData();
			// Relies on FDataSSLServer reading through HandleSSLServerReceive, which removes from
			// the spool whatever it hands out.
			while (FDataInSSLSpoolLen > 0) {
				FDataSSLServer.DataAvailable();
			}
			SendData();
		}
	}

	/// <summary>
	/// Reads what the data connection has (OnDataReceive) into the spool the transfer takes it
	/// from: the TLS record spool on an encrypted channel, else the plain one.
	/// </summary>
	protected internal void ReceiveData()
	{
		int Size = 0;
		FOnDataReceive(this, ref FTmpBuffer, length(FTmpBuffer), out Size);
		if (Size <= 0)
			return;
		if (FDataChannelEncrypted) {
			if (length(FDataInSSLSpool) < FDataInSSLSpoolLen + Size)
				SBUtils.__Global.SetLength(ref FDataInSSLSpool, FDataInSSLSpoolLen + Size);
			SBUtils.__Global.SBMove(FTmpBuffer, 0, FDataInSSLSpool, FDataInSSLSpoolLen, Size);
			FDataInSSLSpoolLen += Size;
		} else {
			if (length(FDataInSpool) < FDataInSpoolLen + Size)
				SBUtils.__Global.SetLength(ref FDataInSpool, FDataInSpoolLen + Size);
			SBUtils.__Global.SBMove(FTmpBuffer, 0, FDataInSpool, FDataInSpoolLen, Size);
			FDataInSpoolLen += Size;
		}
	}

	/// <summary>
	/// Takes the next block of a download: up to TransferListItems entries of a listing (LIST,
	/// NLST or MLSD lines; the listing ends when OnFileListItemRequest gives an error code), or
	/// up to TransferBlockSize bytes of a file from OnTransferDataNeeded; then hands them on
	/// to the data spool.
	/// </summary>
	protected internal void TransferDataNeeded()
	{
		int Code = 0;
		int Size = 0;
		byte[] Line;
		if (FListInProgress) {
			// The loop stops at the first non-zero item code, whose entry is not written, and
			// marks the listing complete.
			for (int I = 0; I < FTransferListItems && !FListCompleted; I++) {
				FTemporaryFileInfo.IncludedAttributes = FMLSDFileAttributes;
				FOnFileListItemRequest(this, FTemporaryFileInfo, ref Code);
				if (Code != 0) {
					FListCompleted = true;
					break;
				}
				// The line format follows FLastTransferCommand: NLST bare names, MLSD fact lines,
				// anything else ls -l lines.
				if (SBUtils.__Global.CompareStr(FLastTransferCommand, "NLST") == 0)
					Line = ConvertStringFromLocal(FTemporaryFileInfo.Name + "\r\n");
				else if (SBUtils.__Global.CompareStr(FLastTransferCommand, "MLSD") == 0)
					Line = ConvertStringFromLocal(MListLineForFile(FTemporaryFileInfo));
				else
					Line = ConvertStringFromLocal(ListLineForFile(FTemporaryFileInfo));
				// Grows with 16 KiB to spare so further lines fit before the next resize.
				if (length(FTransferSpool) < FTransferSpoolLen + length(Line))
					SBUtils.__Global.SetLength(ref FTransferSpool, FTransferSpoolLen + length(Line) + 16 * 1024);
				SBUtils.__Global.SBMove(Line, 0, FTransferSpool, FTransferSpoolLen, length(Line));
				FTransferSpoolLen += length(Line);
			}
			// A finished listing is flushed through TransferDataFinished as the last block;
			// otherwise the new lines are passed on now.
			if (FListCompleted)
				TransferDataFinished();
			else
				ProcessTransferData(false);
			return;
		}
		// At most TransferBlockSize bytes per call, capped by FTmpBuffer's length of 65536.
		FOnTransferDataNeeded(this, ref FTmpBuffer, Math.Min(FTransferBlockSize, length(FTmpBuffer)), out Size);
		if (Size > 0) {
			if (length(FTransferSpool) < FTransferSpoolLen + Size)
				SBUtils.__Global.SetLength(ref FTransferSpool, FTransferSpoolLen + Size);
			SBUtils.__Global.SBMove(FTmpBuffer, 0, FTransferSpool, FTransferSpoolLen, Size);
			FTransferSpoolLen += Size;
		}
		// the handler may have called TransferDataFinished before these last bytes came in
		ProcessTransferData(FTransferDataFinished);
	}

	/// <summary>
	/// Moves bytes one stage along. Download: FTransferSpool to FDataOutSpool, in ASCII mode
	/// rewriting each LF-terminated line to end in CRLF and holding back an unfinished last line
	/// until Last or FTransferDataFinished. Upload: FDataInSpool is appended to FTransferSpool
	/// unchanged, whatever the mode. FTransferProgress counts source bytes taken.
	/// </summary>
	protected internal void ProcessTransferData(bool Last)
	{
		int I;
		int J;
		int K;
		int L;
		int size = 0;
		if (FDownloadInProgress && FTransferSpoolLen > 0) {
			if (FCurrentASCIIMode) {
				J = 0;
				// Example: a, LF, b, CR, LF, c yields a, CR, LF, b, CR, LF (6 bytes), keeps 'c' in
				// the spool and adds 5 to progress; newsize = L + (K - J + 1) + 2 counts the line
				// without its CRs plus the new CRLF.
				for (I = 0; I <= FTransferSpoolLen - 1; I++) {
					if (FTransferSpool[I] == 10) {
						K = I - 1;
						// Only the CRs directly before the LF are dropped; a CR elsewhere in the
						// line stays.
						while (K >= J && FTransferSpool[K] == 13) {
							K--;
						}
						L = size;
						int newsize = L + K + 3 - J;
						if (length(FDataBlock) < newsize) {
							SBUtils.__Global.SetLength(ref FDataBlock, Math.Max(newsize, length(FDataBlock) + 16 * 1024));
						}
						size = newsize;
						// K < J means an empty line, so only CRLF is written.
						if (K >= J) {
							SBUtils.__Global.SBMove(FTransferSpool, J, FDataBlock, L, K - J + 1);
						}
						FDataBlock[newsize - 2] = 13;
						FDataBlock[newsize - 1] = 10;
						J = I + 1;
					}
				}
				if (J > 0) {
					L = FTransferSpoolLen - J;
					if (L > 0) {
						SBUtils.__Global.SBMove(FTransferSpool, J, FTransferSpool, 0, L);
					}
					FTransferSpoolLen = L;
					FTransferProgress += J;
				}
				// On the last pass the held-back tail is sent as is, with no line ending added.
				if (Last || FTransferDataFinished) {
					L = size;
					if (length(FDataBlock) < L + FTransferSpoolLen) {
						SBUtils.__Global.SetLength(ref FDataBlock, Math.Max(L + FTransferSpoolLen, length(FDataBlock) + 16 * 1024));
					}
					size = L + FTransferSpoolLen;
					SBUtils.__Global.SBMove(FTransferSpool, 0, FDataBlock, L, FTransferSpoolLen);
					FTransferProgress += FTransferSpoolLen;
					FTransferSpoolLen = 0;
				}

			} else {
				if (length(FDataBlock) < FTransferSpoolLen) {
					SBUtils.__Global.SetLength(ref FDataBlock, FTransferSpoolLen);
				}
				size = FTransferSpoolLen;
				SBUtils.__Global.SBMove(FTransferSpool, 0, FDataBlock, 0, FTransferSpoolLen);

				FTransferProgress += FTransferSpoolLen;
				FTransferSpoolLen = 0;
			}
			if (size > 0) {
				L = FDataOutSpoolLen;
				if (length(FDataOutSpool) < L + size) {
					SBUtils.__Global.SetLength(ref FDataOutSpool, Math.Max(L + size, length(FDataOutSpool) + 16 * 1024));
				}
				FDataOutSpoolLen = L + size;
				SBUtils.__Global.SBMove(FDataBlock, 0, FDataOutSpool, L, size);
			}
		} else if (FUploadInProgress && FDataInSpoolLen > 0) {
			L = FTransferSpoolLen;
			if (length(FTransferSpool) < L + FDataInSpoolLen) {
				SBUtils.__Global.SetLength(ref FTransferSpool, L + FDataInSpoolLen);
			}
			FTransferSpoolLen = L + FDataInSpoolLen;
			SBUtils.__Global.SBMove(FDataInSpool, 0, FTransferSpool, L, FDataInSpoolLen);
			FTransferProgress += FDataInSpoolLen;
			FDataInSpoolLen = 0;
		}
	}

	/// <summary>
	/// Upload step: moves received bytes into FTransferSpool and hands a copy to
	/// OnTransferDataAvailable. When the data channel has dropped or its TLS is shutting down, the
	/// size becomes the progress so far and FTransferDataFinished is set. OnTransferProgress can
	/// cancel by setting its flag, which PerformTransfer turns into a 426 reply.
	/// </summary>
	protected internal void TransferDataAvailable()
	{
		bool finish = FDataChannelStatus == TSBFTPSInternalConnectionStatus.fcisDisconnected;
		finish = finish || FDataChannelStatus == TSBFTPSInternalConnectionStatus.fcisShuttingDownSSL;
		ProcessTransferData(finish);
		if (FTransferSpoolLen > 0) {
			FOnTransferDataAvailable((object)this, SBUtils.__Global.CloneArray(FTransferSpool, 0, FTransferSpoolLen));
			FTransferSpoolLen = 0;
		}
		if (finish) {
			FTransferSize = FTransferProgress;
			FTransferSizeKnown = true;
			if (FTransferSpoolLen == 0) {
				FTransferDataFinished = true;
			}
		}
		if (FOnTransferProgress != null) {
			finish = false;
			FOnTransferProgress(this, FTransferProgress, FTransferSize, ref finish);
			if (finish) {
				FTransferAborted = true;
				return;
			}
		}
	}

	/// <summary>
	/// Plain: FDataOutSpool goes to OnDataSend as a copy. Protected: plaintext goes into
	/// FDataSSLServer first, its records arrive in FDataOutSSLSpool through HandleSSLServerSend and
	/// are sent in the same call, so output produced here leaves at once.
	/// </summary>
	protected internal void SendData()
	{
		if (!FDataChannelEncrypted) {
			if (FDataOutSpoolLen > 0) {
				FOnDataSend((object)this, SBUtils.__Global.CloneArray(FDataOutSpool, 0, FDataOutSpoolLen));
				FDataOutSpoolLen = 0;
			}
		} else {
			if (FDataOutSpoolLen > 0) {
				FDataSSLServer.SendData(FDataOutSpool, 0, FDataOutSpoolLen);
				FDataOutSpoolLen = 0;
			}
			if (FDataOutSSLSpoolLen > 0) {
				FOnDataSend((object)this, SBUtils.__Global.CloneArray(FDataOutSSLSpool, 0, FDataOutSSLSpoolLen));
				FDataOutSSLSpoolLen = 0;
			}
		}
	}

	/// <summary>
	/// Resets spools and transfer flags before a new transfer and fixes the ASCII mode for the
	/// whole transfer.
	/// </summary>
	protected internal virtual void PrepareTransfer()
	{
		FTransferSpoolLen = 0;
		FDataInSpoolLen = 0;
		FDataInSSLSpoolLen = 0;
		FDataOutSpoolLen = 0;
		FDataOutSSLSpoolLen = 0;
		FDownloadInProgress = false;
		FUploadInProgress = false;
		FListInProgress = false;
		FListCompleted = false;
		FTransferAborted = false;
		FTransferFinished = false;
		FTransferDataFinished = false;
		FTransferSizeKnown = false;
		FTransferSize = 0;
		FTransferProgress = 0;
		FCurrentASCIIMode = FASCIIMode;
	}

	/// <summary>
	/// One transfer step per DataAvailable. It first waits for the data channel and any TLS
	/// handshake to be connected. Downloads fetch data unless the source is done, send, and once
	/// the source is done and the out spool empty begin the channel's end. Uploads receive and hand
	/// data on. Last it completes the transfer after TLS shutdown or a plain disconnect, or turns
	/// an abort into 426.
	/// </summary>
	protected internal void PerformTransfer()
	{

		try {
			if (FDataChannelStatus == TSBFTPSInternalConnectionStatus.fcisNotConnected
				|| FDataChannelStatus == TSBFTPSInternalConnectionStatus.fcisPending
				|| FDataChannelStatus == TSBFTPSInternalConnectionStatus.fcisEstablishingSSL) {
				CheckDataConnection();
				if (FDataChannelStatus != TSBFTPSInternalConnectionStatus.fcisConnected) {
					return;
				}
			}
			if (!FTransferFinished) {
				if (FDownloadInProgress) {
					if (!FTransferDataFinished) {
						TransferDataNeeded();
					}
					// On a protected channel buffered incoming TLS bytes are fed to FDataSSLServer
					// before sending, and new bytes are read afterwards for the next step.
					if (FDataChannelEncrypted) {
						while (FDataInSSLSpoolLen > 0) {
							FDataSSLServer.DataAvailable();
						}
						SendData();
						ReceiveData();
					} else {
						SendData();
					}

					if (FTransferDataFinished && (FDataOutSpoolLen == 0)) {
						FTransferFinished = true;
						// A protected channel is closed with Close(false) and drained in the
						// ShuttingDownSSL branch; a plain one is marked Disconnected and completed
						// in this same call.
						if (FDataChannelEncrypted) {
							FDataSSLServer.Close(false);
							FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisShuttingDownSSL;
						} else {
							FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisDisconnected;
						}
					}
				} else if (FUploadInProgress) {
					if (FDataChannelEncrypted) {
						ReceiveData();
						while (FDataInSSLSpoolLen > 0) {
							FDataSSLServer.DataAvailable();
						}
						SendData();
					} else {
						ReceiveData();
					}

					if (!FTransferDataFinished) {
						TransferDataAvailable();
					}
					// The host ends an upload by calling CloseDataConnection, which marks the
					// channel Disconnected and the transfer finished.
					if (FTransferDataFinished) {
						FTransferFinished = true;
					}
				}
			}
			// Completion waits until the TLS server is inactive and its last records are sent.
			if (FDataChannelStatus == TSBFTPSInternalConnectionStatus.fcisShuttingDownSSL) {
				ReceiveData();
				if (FDataSSLServer.Active) {
					FDataSSLServer.DataAvailable();
				}
				SendData();
				if (!(FDataSSLServer.Active) && FDataOutSSLSpoolLen == 0) {
					TransferCompleted();
					DataConnectionClosed(true);
				}
			} else if (FTransferAborted) {
				AbortTransfer();
				DataConnectionClosed(true);
				SendCommandReply(FLastCommand as string, "", 426);
			} else if (FTransferFinished && FDataChannelStatus == TSBFTPSInternalConnectionStatus.fcisDisconnected) {
				TransferCompleted();
				DataConnectionClosed(true);
			}
		} catch (Exception E) {
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			AbortTransfer();
			DataConnectionClosed(true);
			SendCommandReply(FLastCommand as string, "", 426);
		}
	}

	/// <summary>
	/// Fires OnTransferCompleted, clears the matching in-progress flags and sends 226 for LIST,
	/// NLST, MLSD, RETR and STOR, with OnFileListCompleted after listings; any other command takes
	/// the 250 branch under FLastCommand. The ALLO size is cleared at the end.
	/// </summary>
	protected internal void TransferCompleted()
	{
		if (FOnTransferCompleted != null) {
			FOnTransferCompleted(this);
		}
		if (SBUtils.__Global.CompareStr(FLastTransferCommand, "LIST") == 0) {
			// Flags are cleared before the 226 so SendReply sees no transfer in progress and
			// OnCommandProcessed fires for it.
			FDownloadInProgress = false;
			FListInProgress = false;
			SendCommandReply("LIST", "", 226);
			if (FOnFileListCompleted != null) {
				FOnFileListCompleted(this);
			}
		} else if (SBUtils.__Global.CompareStr(FLastTransferCommand, "NLST") == 0) {
			FDownloadInProgress = false;
			FListInProgress = false;
			SendCommandReply("NLST", "", 226);
			if (FOnFileListCompleted != null) {
				FOnFileListCompleted(this);
			}
		} else if (SBUtils.__Global.CompareStr(FLastTransferCommand, "MLSD") == 0) {
			FDownloadInProgress = false;
			FListInProgress = false;
			SendCommandReply("MLSD", "", 226);
			if (FOnFileListCompleted != null) {
				FOnFileListCompleted(this);
			}
		} else if (SBUtils.__Global.CompareStr(FLastTransferCommand, "RETR") == 0) {
			FDownloadInProgress = false;
			SendCommandReply("RETR", "", 226);
		} else if (SBUtils.__Global.CompareStr(FLastTransferCommand, "STOR") == 0) {
			FUploadInProgress = false;
			SendCommandReply("STOR", "", 226);
		} else {
			FUploadInProgress = false;
			FDownloadInProgress = false;
			FListInProgress = false;
			SendCommandReply(FLastCommand as string, "", 250);
		}
		FAllocateSize = 0;
	}

	/// <summary>
	/// Notifies the host and drops all spooled data and size state; FTransferAborted and the
	/// finished flags stay as they are until PrepareTransfer.
	/// </summary>
	protected internal void AbortTransfer()
	{
		if (FOnAbortTransfer != null) {
			FOnAbortTransfer(this);
		}
		FTransferSpoolLen = 0;
		FDataInSpoolLen = 0;
		FDataInSSLSpoolLen = 0;
		FDataOutSpoolLen = 0;
		FDataOutSSLSpoolLen = 0;
		FDownloadInProgress = false;
		FUploadInProgress = false;
		FListInProgress = false;
		FTransferSizeKnown = false;
		FTransferSize = 0;
		FAllocateSize = 0;
		FTransferProgress = 0;
	}

	/// <summary>
	/// Frees the data TLS server when one was used, passing !Forced to its Close; either way the
	/// state returns to NotConnected and OnDataConnectionClose fires.
	/// </summary>
	protected internal void DataConnectionClosed(bool Forced)
	{
		object TempObj;
		if (FDataChannelEncrypted) {
			FDataSSLServer.Close(!Forced);
			FDataChannelEncrypted = false;
			FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisNotConnected;
			TempObj = FDataSSLServer;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FDataSSLServer = (SBSSLServer.TElSSLServer)TempObj;
			if (FOnDataConnectionClose != null) {
				FOnDataConnectionClose(this);
			}
		} else {
			FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisNotConnected;
			if (FOnDataConnectionClose != null) {
				FOnDataConnectionClose(this);
			}
		}
	}

	/// <summary>
	/// Builds the control TLS server from the template, wires its events to the shared handlers,
	/// which tell channels apart by Sender, lets OnEstablishSecureConnection adjust it and opens
	/// it; from then on SendReply routes replies through it.
	/// </summary>
	protected internal void EstablishCommandSSLSession()
	{
		FCmdSSLServer = new TElSSLServer(null);
		FCmdSSLServer.AssignFromTemplate(FTplServer);
		FCmdSSLServer.OnReceive += HandleSSLServerReceive;
		FCmdSSLServer.OnSend += HandleSSLServerSend;
		FCmdSSLServer.OnData += HandleSSLServerData;
		FCmdSSLServer.OnOpenConnection += HandleSSLServerOpenConnection;
		FCmdSSLServer.OnCloseConnection += HandleSSLServerCloseConnection;
		if (FOnEstablishSecureConnection != null) {
			FOnEstablishSecureConnection(this, FCmdSSLServer);
		}
		FCmdSSLServer.Open();
		FControlChannelEncrypted = true;
	}

	/// <summary>
	/// Marks the close as a CCC so HandleSSLServerCloseConnection does not set
	/// FControlChannelClosed.
	/// </summary>
	protected internal void ClearCommandSSLSession()
	{
		FClearingControlChannel = true;
		FCmdSSLServer.Close(false);
	}

	/// <summary>
	/// Decrypted bytes: control plaintext is appended to FCommandSpool for ProcessCommandData, data
	/// plaintext to FDataInSpool, which grows by at least 16 KiB.
	/// </summary>
	protected internal void HandleSSLServerData(object Sender, byte[] Buffer)
	{
		int I;
		int J = length(Buffer);
		if (Sender == FCmdSSLServer) {
			I = length(FCommandSpool) + J;
			SBUtils.__Global.SetLength(ref FCommandSpool, I);
			SBUtils.__Global.SBMove(Buffer, 0, FCommandSpool, I - J, J);
		} else if (Sender == FDataSSLServer) {
			I = FDataInSpoolLen + J;
			if (length(FDataInSpool) < I) {
				SBUtils.__Global.SetLength(ref FDataInSpool, Math.Max(I, length(FDataInSpool) + 16 * 1024));
			}
			FDataInSpoolLen = I;
			SBUtils.__Global.SBMove(Buffer, 0, FDataInSpool, I - J, J);
		}
	}

	/// <summary>
	/// Supplies encrypted input: the control server reads straight from OnCmdReceive, the data
	/// server from FDataInSSLSpool. Example: 100 buffered bytes and MaxSize 64 hand out 64 and move
	/// the other 36 to the front.
	/// </summary>
	protected internal void HandleSSLServerReceive(object Sender, ref byte[] Buffer, int MaxSize, out int Written)
	{
		int I;
		if (Sender == FCmdSSLServer) {
			I = MaxSize;
			FOnCmdReceive(this, ref Buffer, I, out Written);
		} else if (Sender == FDataSSLServer) {
			if (MaxSize > FDataInSSLSpoolLen)
				I = FDataInSSLSpoolLen;
			else
				I = MaxSize;
			SBUtils.__Global.SBMove(FDataInSSLSpool, 0, Buffer, 0, I);
			if (I < FDataInSSLSpoolLen) {
				SBUtils.__Global.SBMove(FDataInSSLSpool, I, FDataInSSLSpool, 0, FDataInSSLSpoolLen - I);
			}
			FDataInSSLSpoolLen -= I;
			Written = I;
		} else {
			Written = 0;
		}
	}

	/// <summary>
	/// Encrypted output: control records go to FReplySpool, sent by SendReplyData; data records go
	/// to FDataOutSSLSpool, sent by SendData.
	/// </summary>
	protected internal void HandleSSLServerSend(object Sender, byte[] Buffer)
	{
		int I;
		int J = length(Buffer);
		if (Sender == FCmdSSLServer) {
			I = length(FReplySpool) + J;
			SBUtils.__Global.SetLength(ref FReplySpool, I);
			SBUtils.__Global.SBMove(Buffer, 0, FReplySpool, I - J, J);
		} else if (Sender == FDataSSLServer) {
			I = FDataOutSSLSpoolLen + J;
			if (length(FDataOutSSLSpool) < I) {
				SBUtils.__Global.SetLength(ref FDataOutSSLSpool, Math.Max(I, length(FDataOutSSLSpool) + 16 * 1024));
			}
			SBUtils.__Global.SBMove(Buffer, 0, FDataOutSSLSpool, I - J, J);
			FDataOutSSLSpoolLen = I;
		}
	}

	/// <summary>
	/// Control handshake done: replies held in FReplySSLSpool go out through TLS. Data handshake
	/// done: the channel becomes Connected so PerformTransfer can move data.
	/// </summary>
	protected internal void HandleSSLServerOpenConnection(object Sender)
	{
		if (Sender == FCmdSSLServer
				&& length(FReplySSLSpool) > 0) {
			FCmdSSLServer.SendData(FReplySSLSpool);
			FReplySSLSpool = new byte[0];
		} else if (Sender == FDataSSLServer) {
			FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisConnected;
		}
	}

	/// <summary>
	/// A control close outside CCC marks the channel closed for ReadCommandData; a data close with
	/// records still unsent moves to ShuttingDownSSL so they are flushed first.
	/// </summary>
	protected internal void HandleSSLServerCloseConnection(object Sender, TSBCloseReason CloseReason)
	{
		if (Sender == FCmdSSLServer) {
			if (!FClearingControlChannel) {
				FControlChannelClosed = true;
			}
		} else if (Sender == FDataSSLServer && FDataOutSSLSpoolLen > 0) {
			FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisShuttingDownSSL;
		}
	}

	/// <summary>
	/// Maps handler error codes to reply codes: 0 to 250, three specific codes to 550, one to 504,
	/// anything else, including the preset 0x19800, to 450.
	/// </summary>
	protected internal int VFSCodeToFTPCode(int Code)
	{
		int Result;
		switch (Code) {
			case 0:
				Result = 250;
				break;
			case 103426:
			case 103427:
			case 103429:
				Result = 550;
				break;
			case 103511:
				Result = 504;
				break;
			default:
				Result = 450;
				break;
		}
		return Result;
	}

	/// <summary>
	/// Closes an active session, then frees the shared file-info object and the TLS template.
	/// </summary>
	protected override void Dispose(bool Disposing)
	{
		if (!FDisposed) {
			try {
				if (Disposing) {
					if (FActive) {
						Close();
					}
					object TempObj;
					TempObj = FTemporaryFileInfo;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					FTemporaryFileInfo = (TElFTPSServerFileInfo)TempObj;
					TempObj = FTplServer;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					FTplServer = (SBSSLServer.TElSSLServer)TempObj;
					GC.SuppressFinalize(this);
				}
				FDisposed = true;
			} finally {
				base.Dispose(Disposing);
			}
		}
	}

	/// <summary>
	/// This indexer and the TLS properties below read and write the template server FTplServer,
	/// from which each control and data TLS server is assigned when created.
	/// </summary>
	[System.Runtime.CompilerServices.IndexerName("CipherSuites")]
	public bool this[short Index]
	{
		get { return GetCipherSuite(Index); }
		set { SetCipherSuite(Index, value); }
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
public	bool GetCipherSuite(short Index)
	{
		return FTplServer.get_CipherSuites(Index);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
public	void SetCipherSuite(short Index, bool Value)
	{
		FTplServer.set_CipherSuites(Index, Value);
	}

public	int get_CipherSuitePriorities(short Index)
	{
		return GetCipherSuitePriority(Index);
	}

public	void set_CipherSuitePriorities(short Index, int Value)
	{
		SetCipherSuitePriority(Index, Value);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
public	int GetCipherSuitePriority(short Index)
	{
		return FTplServer.get_CipherSuitePriorities(Index);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
public	void SetCipherSuitePriority(short Index, int Value)
	{
		FTplServer.set_CipherSuitePriorities(Index, Value);
	}

public	bool get_CompressionAlgorithms(short Index)
	{
		return GetCompressionAlgorithms(Index);
	}

public	void set_CompressionAlgorithms(short Index, bool Value)
	{
		SetCompressionAlgorithms(Index, Value);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
public	bool GetCompressionAlgorithms(short Index)
	{
		return FTplServer.get_CompressionAlgorithms(Index);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
public	void SetCompressionAlgorithms(short Index, bool Value)
	{
		FTplServer.set_CompressionAlgorithms(Index, Value);
	}

	public short Versions
	{
		get { return GetVersions(); }
		set { SetVersions(value); }
	}

	public short GetVersions()
	{
		return FTplServer.Versions;
	}

	public void SetVersions(short Value)
	{
		FTplServer.Versions = Value;
	}

	public bool ClientAuthentication
	{
		get { return GetClientAuthentication(); }
		set { SetClientAuthentication(value); }
	}

	public bool GetClientAuthentication()
	{
		return FTplServer.ClientAuthentication;
	}

	public void SetClientAuthentication(bool Value)
	{
		FTplServer.ClientAuthentication = Value;
	}

	public TSBAuthenticationLevel AuthenticationLevel
	{
		get { return GetAuthenticationLevel(); }
		set { SetAuthenticationLevel(value); }
	}
	public TSBAuthenticationLevel GetAuthenticationLevel()
	{
		return FTplServer.AuthenticationLevel;
	}

	public void SetAuthenticationLevel(TSBAuthenticationLevel Value)
	{
		FTplServer.AuthenticationLevel = Value;
	}

	public bool ForceCertificateChain
	{
		get { return GetForceCertificateChain(); }
		set { SetForceCertificateChain(value); }
	}

	public bool GetForceCertificateChain()
	{
		return FTplServer.ForceCertificateChain;
	}

	public void SetForceCertificateChain(bool Value)
	{
		FTplServer.ForceCertificateChain = Value;
	}

	public TElCustomCertStorage CertStorage
	{
		get { return GetCertStorage(); }
		set { SetCertStorage(value); }
	}

	public TElCustomCertStorage GetCertStorage()
	{
		return FTplServer.CertStorage;
	}

	public void SetCertStorage(TElCustomCertStorage Value)
	{
		FTplServer.CertStorage = Value;
	}

	public TElCustomCertStorage ClientCertStorage
	{
		get { return GetClientCertStorage(); }
		set { SetClientCertStorage(value); }
	}

	public TElCustomCertStorage GetClientCertStorage()
	{
		return FTplServer.ClientCertStorage;
	}

	public void SetClientCertStorage(TElCustomCertStorage Value)
	{
		FTplServer.ClientCertStorage = Value;
	}

	public TElSessionPool SessionPool
	{
		get
		{
			return GetSessionPool();
		}
		set
		{
			SetSessionPool(value);
		}
	}

	public TElSessionPool GetSessionPool()
	{
		return FTplServer.SessionPool;
	}

	public void SetSessionPool(TElSessionPool Value)
	{
		FTplServer.SessionPool = Value;
	}

	/// <summary>
	/// The control and data SSL getters report the live session and return fixed values (0, 1 or
	/// null) when that channel has no TLS server.
	/// </summary>
	public short GetControlChannelSSLCompressionAlgorithm()
	{
		if (FCmdSSLServer != null) {
			return (short)FCmdSSLServer.CompressionAlgorithm;
		} else {
			return 0;
		}
	}

	public short GetControlChannelSSLCipherSuite()
	{
		if (FCmdSSLServer != null) {
			return FCmdSSLServer.CipherSuite.Index;
		} else {
			return 0;
		}
	}

	public short GetControlChannelSSLVersion()
	{
		if (FCmdSSLServer != null) {
			return FCmdSSLServer.CurrentVersion;
		} else {
			return 1;
		}
	}

	public TElSSLConnectionInfo GetControlChannelSSLConnectionInfo()
	{
		if (FCmdSSLServer != null) {
			return FCmdSSLServer.ConnectionInfo;
		} else {
			return null;
		}
	}

	public short GetDataChannelSSLCompressionAlgorithm()
	{
		if (FDataSSLServer != null) {
			return (short)FDataSSLServer.CompressionAlgorithm;
		} else {
			return 0;
		}
	}

	public short GetDataChannelSSLCipherSuite()
	{
		if (FDataSSLServer != null) {
			return FDataSSLServer.CipherSuite.Index;
		} else {
			return 0;
		}
	}

	public short GetDataChannelSSLVersion()
	{
		if (FDataSSLServer != null) {
			return FDataSSLServer.CurrentVersion;
		} else {
			return 1;
		}
	}

	public TElSSLConnectionInfo GetDataChannelSSLConnectionInfo()
	{
		if (FDataSSLServer != null) {
			return FDataSSLServer.ConnectionInfo;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Defaults: ASCII mode, UTF-8, SystemType 'WINDOWS', all six SecurityOptions bits (63), MLST
	/// facts 31 (including size, type, modify and create), 64 listing entries and 65536 bytes per
	/// transfer step. MessageTable stays null and must be assigned before Open.
	/// </summary>
	public TElFTPSServer(TSBComponentBase AOwner)
	{
		FDisposed = false;
		FActive = false;
		FPassiveMode = false;
		FExtPassiveOnly = false;
		FDataInSpoolLen = 0;
		FDataOutSpoolLen = 0;
		FDataInSSLSpoolLen = 0;
		FDataOutSSLSpoolLen = 0;
		FTransferSpoolLen = 0;
		FUsername = "";
		FSystemType = "WINDOWS";
		FLastCommand = "";
		FLastTransferCommand = "";
		FRenameFrom = "";
		FASCIIMode = true;
		FDownloadInProgress = false;
		FUploadInProgress = false;
		FTransferBlockSize = 65536;
		FTransferListItems = 64;
		FWasRNFR = false;
		FImplicitSSL = false;
		FSecurityOptions = 63;
		FControlChannelEncrypted = false;
		FClearingControlChannel = false;
		FDataChannelEncrypted = false;
		FEncryptDataChannel = false;
		FControlChannelClosed = false;
		FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisNotConnected;
		FCmdSSLServer = null;
		FDataSSLServer = null;
		FMLSDFileAttributes = 31;
		FTemporaryFileInfo = new TElFTPSServerFileInfo();
		FTemporaryFileInfo.IncludedAttributes = FMLSDFileAttributes;
		FUseUTF8 = true;

		FOnOpen = null;
		FOnCmdReceive = null;
		FOnCmdSend = null;
		FOnDataReceive = null;
		FOnDataSend = null;
		FOnTransferDataNeeded = null;
		FOnTransferDataAvailable = null;
		FOnTransferProgress = null;
		FOnAbortTransfer = null;
		FOnClose = null;
		FOnCommandReceived = null;
		FOnCommandUnhandled = null;
		FOnCommandProcessed = null;
		FOnUsernameReceived = null;
		FOnBeforeSendReply = null;
		FOnWorkingDirectoryRequest = null;
		FOnMakeDirectoryRequest = null;
		FOnRemoveDirectoryRequest = null;
		FOnRestartTransferRequest = null;
		FOnChangeDirectoryRequest = null;
		FOnDataPortChange = null;
		FOnPassiveModeRequest = null;
		FOnDataConnectionNeeded = null;
		FOnDataConnectionClose = null;
		FOnFileListRequest = null;
		FOnFileListItemRequest = null;
		FOnFileListCompleted = null;
		FOnFileRetrieveRequest = null;
		FOnFileStoreRequest = null;
		FOnFileAppendRequest = null;
		FOnFileInfoNeeded = null;
		FOnFileRemoveRequest = null;
		FOnFileRenameRequest = null;
		FOnTransferCompleted = null;
		FOnStatusRequest = null;
		FOnEstablishSecureConnection = null;
		FMessageTable = null;
		FAllocateSize = 0;

		FTplServer = new TElSSLServer();
	}

	public TElFTPSServer() : this((TSBComponentBase)null)
	{
	}

	public virtual void Open()
	{
		SBUtils.__Global.CheckLicenseKey(5);
		if (!SBUtils.__Global.SwSPackageIncluded(10)) {
			throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
		}
		InternalOpen();
	}

	/// <summary>Open past its licence check: checks the handlers, greets the client.</summary>
	internal void InternalOpen()
	{
		// The transfer and command paths call these six handlers without null checks, so all of
		// them must be set.
		if (FOnCmdReceive == null || FOnCmdSend == null) {
			throw new EElFTPSServerError("Receive or send handler not set");
		}
		if (FOnDataReceive == null || FOnDataSend == null) {
			throw new EElFTPSServerError("Receive or send handler not set");
		}
		if (FOnTransferDataNeeded == null || FOnTransferDataAvailable == null) {
			throw new EElFTPSServerError("Receive or send handler not set");
		}
		if (FMessageTable == null) {
			throw new EElFTPSServerError("No message table assigned");
		}
		if (FActive) {
			throw new EElFTPSServerError("Server is already open");
		}
		SBRandom.__Global.SBRndSeed(SBUtils.__Global.EmptyArray());
		// Resets per-session channel state, spools and the reply gate; FAuthenticated is cleared
		// by Close instead.
		FControlChannelEncrypted = false;
		FClearingControlChannel = false;
		FDataChannelEncrypted = false;
		FEncryptDataChannel = false;
		FControlChannelClosed = false;
		FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisNotConnected;
		FPassiveMode = false;
		FExtPassiveOnly = false;
		FCommandSpool = new byte[0];
		FReplySpool = new byte[0];
		FReplySSLSpool = new byte[0];
		FDataInSpoolLen = 0;
		FDataOutSpoolLen = 0;
		FReplySent = false;
		FWasRNFR = false;
		FActive = true;
		// Implicit TLS, with bit 2, starts the control TLS session before the greeting, so the 220
		// waits in FReplySSLSpool until the handshake completes.
		if (FImplicitSSL && ((FSecurityOptions & 2) != 0)) {
			FCmdSSLServer = new TElSSLServer(null);
			FCmdSSLServer.AssignFromTemplate(FTplServer);
			FCmdSSLServer.OnReceive += HandleSSLServerReceive;
			FCmdSSLServer.OnSend += HandleSSLServerSend;
			FCmdSSLServer.OnData += HandleSSLServerData;
			FCmdSSLServer.OnOpenConnection += HandleSSLServerOpenConnection;
			FCmdSSLServer.OnCloseConnection += HandleSSLServerCloseConnection;
			if (FOnEstablishSecureConnection != null) {
				FOnEstablishSecureConnection(this, FCmdSSLServer);
			}
			FCmdSSLServer.Open();
			FControlChannelEncrypted = true;
		}
		if (SBUtils.__Global.GetTimeLen() != 1) {
			FMessageTable.Greeting = string.Format("Welcome to SecureBlackbox FTP server (this is a TIME-LIMITED version that will expire in {0} days)", SBUtils.__Global.GetRemainingDays());
		}
		// The greeting is only queued; the host's first DataAvailable call flushes it through
		// SendReplyData.
		SendReply(220, FMessageTable.Greeting, "", false);
	}

	/// <summary>
	/// Throws when not open; aborts a running transfer, frees both TLS servers, logs out and fires
	/// OnClose. FReplySpool is not cleared, so a queued QUIT reply can still be flushed.
	/// </summary>
	public void Close()
	{
		if (!FActive) {
			throw new EElFTPSServerError("Server is not opened");
		}
		if (TransferInProgress) {
			AbortTransfer();
			DataConnectionClosed(true);
		}
		FActive = false;
		FAuthenticated = false;
		object TempObj;
		if (FCmdSSLServer != null) {
			TempObj = FCmdSSLServer;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FCmdSSLServer = (SBSSLServer.TElSSLServer)TempObj;
		}
		if (FDataSSLServer != null) {
			TempObj = FDataSSLServer;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FDataSSLServer = (SBSSLServer.TElSSLServer)TempObj;
		}
		if (FOnClose != null) {
			FOnClose(this);
		}
	}

	/// <summary>
	/// For the host to call when the data socket closes: marks the channel Disconnected, unless it
	/// never connected, and the transfer finished, so the next PerformTransfer completes it.
	/// </summary>
	public void CloseDataConnection()
	{
		if (FDataChannelStatus != TSBFTPSInternalConnectionStatus.fcisNotConnected) {
			FDataChannelStatus = TSBFTPSInternalConnectionStatus.fcisDisconnected;
		}
		FTransferFinished = true;
	}

	/// <summary>
	/// For OnTransferDataNeeded handlers to call at end of data: flushes the spool as the last
	/// block, so an ASCII tail without LF is sent, fixes the size at the progress so far and marks
	/// the source done.
	/// </summary>
	public void TransferDataFinished()
	{
		ProcessTransferData(true);
		FTransferSize = FTransferProgress;
		FTransferSizeKnown = true;
		FTransferDataFinished = true;
	}

	/// <summary>
	/// Main entry point, to call whenever control or data bytes may be available: read control
	/// bytes, run every complete command, flush replies, then take one transfer step. Replies
	/// produced by that step go out on the next call.
	/// </summary>
	public void DataAvailable()
	{
		if (!FActive) {
			throw new EElFTPSServerError("Server is not opened");
		}
		ReadCommandData();
		ProcessCommandData();
		SendReplyData();
		if (FUploadInProgress || FDownloadInProgress) {
			PerformTransfer();
		}
	}

	/// <summary>
	/// Clears the reply gate so this reply goes out even after another for the same command; the
	/// text is formatted like any non-raw reply.
	/// </summary>
	public void SendCustomReply(int Code, string Reply)
	{
		if (FReplySent) {
			FReplySent = false;
		}
		SendReply(Code, Reply, FLastCommand as string, false);
	}

	/// <summary>
	/// Changes only the template, which TLS sessions started after this call are assigned from.
	/// </summary>
	public void AssignTLSParamsFromTemplate(SBSSLServer.TElSSLServer Tpl)
	{
		FTplServer.AssignFromTemplate(Tpl);
	}

	/// <summary>
	/// Like AssignTLSParamsFromTemplate, it affects only the template used for sessions started
	/// later.
	/// </summary>
	public void ConfigureTLS(SBSSLServer.TSBServerSSLPredefinedConfiguration Configuration)
	{
		FTplServer.Configure(Configuration);
	}

	public bool Active {
		get { return FActive; }
	}
	public bool ASCIIMode {
		get { return FASCIIMode; }
	}
	/// <summary>
	/// Writable: setting it lets the commands that check it run without USER and PASS.
	/// </summary>
	public bool Authenticated {
		get { return FAuthenticated; }
		set { FAuthenticated = value; }
	}
	public bool PassiveMode {
		get { return FPassiveMode; }
	}
	public bool ExtPassiveOnly {
		get { return FExtPassiveOnly; }
	}
	public TElFTPSServerMessageTable MessageTable {
		get { return FMessageTable; }
		set { FMessageTable = value; }
	}
	public string LastCommand {
		get { return FLastCommand; }
	}
	public string LastTransferCommand {
		get { return FLastTransferCommand; }
	}
	public bool TransferInProgress {
		get { return GetTransferInProgress(); }
	}
	public bool ControlChannelEncrypted {
		get { return FControlChannelEncrypted; }
	}
	public bool DataChannelEncrypted {
		get { return FDataChannelEncrypted; }
	}

	public short ControlChannelCipherSuite {
		get { return GetControlChannelSSLCipherSuite(); }
	}
	public short ControlChannelSSLVersion {
		get { return GetControlChannelSSLVersion(); }
	}
	public short ControlChannelSSLCompressionAlgorithm {
		get { return GetControlChannelSSLCompressionAlgorithm(); }
	}
	public TElSSLConnectionInfo ControlChannelSSLConnectionInfo {
		get { return GetControlChannelSSLConnectionInfo(); }
	}
	public short DataChannelCipherSuite {
		get { return GetDataChannelSSLCipherSuite(); }
	}
	public short DataChannelSSLVersion {
		get { return GetDataChannelSSLVersion(); }
	}
	public short DataChannelSSLCompressionAlgorithm {
		get { return GetDataChannelSSLCompressionAlgorithm(); }
	}
	public TElSSLConnectionInfo DataChannelSSLConnectionInfo {
		get { return GetDataChannelSSLConnectionInfo(); }
	}
	public string SystemType {
		get { return FSystemType; }
		set { FSystemType = value; }
	}
	public bool ImplicitSSL {
		get { return FImplicitSSL; }
		set { FImplicitSSL = value; }
	}
	public int SecurityOptions {
		get { return FSecurityOptions; }
		set { FSecurityOptions = value; }
	}
	public bool UseUTF8
	{
		get { return FUseUTF8; }
		set { FUseUTF8 = value; }
	}
	/// <summary>
	/// Read per block in TransferDataNeeded and capped there at 65536 by FTmpBuffer.
	/// </summary>
	public int TransferBlockSize {
		get { return FTransferBlockSize; }
		set { FTransferBlockSize = value; }
	}
#pragma warning disable CS0067
	/// <summary>
	/// Each event accessor combines or removes delegates on its backing field, so several handlers
	/// can be attached; for events with ref or out results the handler attached last runs last and
	/// its values prevail.
	/// </summary>
	public event TNotifyEvent OnOpen
	{
		add {
			FOnOpen = (TNotifyEvent)Delegate.Combine(FOnOpen, value);
		}
		remove
		{
			FOnOpen = (TNotifyEvent)Delegate.Remove(FOnOpen, value);
		}
	}
	public event TSBReceiveEvent OnCmdReceive
	{
		add
		{
			FOnCmdReceive = (TSBReceiveEvent)Delegate.Combine(FOnCmdReceive, value);
		}
		remove
		{
			FOnCmdReceive = (TSBReceiveEvent)Delegate.Remove(FOnCmdReceive, value);
		}
	}
	public event TSBSendEvent OnCmdSend
	{
		add
		{
			FOnCmdSend = (TSBSendEvent)Delegate.Combine(FOnCmdSend, value);
		}
		remove
		{
			FOnCmdSend = (TSBSendEvent)Delegate.Remove(FOnCmdSend, value);
		}
	}
	public event TSBReceiveEvent OnDataReceive
	{
		add
		{
			FOnDataReceive = (TSBReceiveEvent)Delegate.Combine(FOnDataReceive, value);
		}
		remove
		{
			FOnDataReceive = (TSBReceiveEvent)Delegate.Remove(FOnDataReceive, value);
		}
	}
	public event TSBSendEvent OnDataSend
	{
		add
		{
			FOnDataSend = (TSBSendEvent)Delegate.Combine(FOnDataSend, value);
		}
		remove
		{
			FOnDataSend = (TSBSendEvent)Delegate.Remove(FOnDataSend, value);
		}
	}
	public event TSBReceiveEvent OnTransferDataNeeded
	{
		add
		{
			FOnTransferDataNeeded = (TSBReceiveEvent)Delegate.Combine(FOnTransferDataNeeded, value);
		}
		remove
		{
			FOnTransferDataNeeded = (TSBReceiveEvent)Delegate.Remove(FOnTransferDataNeeded, value);
		}
	}
	public event TSBSendEvent OnTransferDataAvailable
	{
		add
		{
			FOnTransferDataAvailable = (TSBSendEvent)Delegate.Combine(FOnTransferDataAvailable, value);
		}
		remove
		{
			FOnTransferDataAvailable = (TSBSendEvent)Delegate.Remove(FOnTransferDataAvailable, value);
		}
	}
	public event TSBFTPSServerTransferProgressEvent OnTransferProgress
	{
		add
		{
			FOnTransferProgress = (TSBFTPSServerTransferProgressEvent)Delegate.Combine(FOnTransferProgress, value);
		}
		remove
		{
			FOnTransferProgress = (TSBFTPSServerTransferProgressEvent)Delegate.Remove(FOnTransferProgress, value);
		}
	}
	public event TNotifyEvent OnTransferCompleted
	{
		add
		{
			FOnTransferCompleted = (TNotifyEvent)Delegate.Combine(FOnTransferCompleted, value);
		}
		remove
		{
			FOnTransferCompleted = (TNotifyEvent)Delegate.Remove(FOnTransferCompleted, value);
		}
	}
	public event TNotifyEvent OnAbortTransfer
	{
		add
		{
			FOnAbortTransfer = (TNotifyEvent)Delegate.Combine(FOnAbortTransfer, value);
		}
		remove
		{
			FOnAbortTransfer = (TNotifyEvent)Delegate.Remove(FOnAbortTransfer, value);
		}
	}
	public event TNotifyEvent OnClose
	{
		add
		{
			FOnClose = (TNotifyEvent)Delegate.Combine(FOnClose, value);
		}
		remove
		{
			FOnClose = (TNotifyEvent)Delegate.Remove(FOnClose, value);
		}
	}
	public event TSBFTPSServerCommandReceivedEvent OnCommandReceived
	{
		add
		{
			FOnCommandReceived = (TSBFTPSServerCommandReceivedEvent)Delegate.Combine(FOnCommandReceived, value);
		}
		remove
		{
			FOnCommandReceived = (TSBFTPSServerCommandReceivedEvent)Delegate.Remove(FOnCommandReceived, value);
		}
	}
	public event TSBFTPSServerCommandUnhandledEvent OnCommandUnhandled
	{
		add
		{
			FOnCommandUnhandled = (TSBFTPSServerCommandUnhandledEvent)Delegate.Combine(FOnCommandUnhandled, value);
		}
		remove
		{
			FOnCommandUnhandled = (TSBFTPSServerCommandUnhandledEvent)Delegate.Remove(FOnCommandUnhandled, value);
		}
	}
	public event TSBFTPSServerCommandProcessedEvent OnCommandProcessed
	{
		add
		{
			FOnCommandProcessed = (TSBFTPSServerCommandProcessedEvent)Delegate.Combine(FOnCommandProcessed, value);
		}
		remove
		{
			FOnCommandProcessed = (TSBFTPSServerCommandProcessedEvent)Delegate.Remove(FOnCommandProcessed, value);
		}
	}
	public event TSBFTPSServerBeforeSendReplyEvent OnBeforeSendReply
	{
		add
		{
			FOnBeforeSendReply = (TSBFTPSServerBeforeSendReplyEvent)Delegate.Combine(FOnBeforeSendReply, value);
		}
		remove
		{
			FOnBeforeSendReply = (TSBFTPSServerBeforeSendReplyEvent)Delegate.Remove(FOnBeforeSendReply, value);
		}
	}
	public event TSBFTPSServerUsernameReceivedEvent OnUsernameReceived
	{
		add
		{
			FOnUsernameReceived = (TSBFTPSServerUsernameReceivedEvent)Delegate.Combine(FOnUsernameReceived, value);
		}
		remove
		{
			FOnUsernameReceived = (TSBFTPSServerUsernameReceivedEvent)Delegate.Remove(FOnUsernameReceived, value);
		}
	}
	public event TSBFTPSServerPasswordAuthEvent OnPasswordAuth
	{
		add
		{
			FOnPasswordAuth = (TSBFTPSServerPasswordAuthEvent)Delegate.Combine(FOnPasswordAuth, value);
		}
		remove
		{
			FOnPasswordAuth = (TSBFTPSServerPasswordAuthEvent)Delegate.Remove(FOnPasswordAuth, value);
		}
	}
	public event TSBFTPSServerDirectoryRequestEvent OnWorkingDirectoryRequest
	{
		add
		{
			FOnWorkingDirectoryRequest = (TSBFTPSServerDirectoryRequestEvent)Delegate.Combine(FOnWorkingDirectoryRequest, value);
		}
		remove
		{
			FOnWorkingDirectoryRequest = (TSBFTPSServerDirectoryRequestEvent)Delegate.Remove(FOnWorkingDirectoryRequest, value);
		}
	}
	public event TSBFTPSServerDirectoryRequestEvent OnMakeDirectoryRequest
	{
		add
		{
			FOnMakeDirectoryRequest = (TSBFTPSServerDirectoryRequestEvent)Delegate.Combine(FOnMakeDirectoryRequest, value);
		}
		remove
		{
			FOnMakeDirectoryRequest = (TSBFTPSServerDirectoryRequestEvent)Delegate.Remove(FOnMakeDirectoryRequest, value);
		}
	}
	public event TSBFTPSServerDirectoryRequestEvent OnRemoveDirectoryRequest
	{
		add
		{
			FOnRemoveDirectoryRequest = (TSBFTPSServerDirectoryRequestEvent)Delegate.Combine(FOnRemoveDirectoryRequest, value);
		}
		remove
		{
			FOnRemoveDirectoryRequest = (TSBFTPSServerDirectoryRequestEvent)Delegate.Remove(FOnRemoveDirectoryRequest, value);
		}
	}
	public event TSBFTPSServerRestartTransferRequestEvent OnRestartTransferRequest
	{
		add
		{
			FOnRestartTransferRequest = (TSBFTPSServerRestartTransferRequestEvent)Delegate.Combine(FOnRestartTransferRequest, value);
		}
		remove
		{
			FOnRestartTransferRequest = (TSBFTPSServerRestartTransferRequestEvent)Delegate.Remove(FOnRestartTransferRequest, value);
		}
	}
	public event TSBFTPSServerDirectoryRequestEvent OnChangeDirectoryRequest
	{
		add
		{
			FOnChangeDirectoryRequest = (TSBFTPSServerDirectoryRequestEvent)Delegate.Combine(FOnChangeDirectoryRequest, value);
		}
		remove
		{
			FOnChangeDirectoryRequest = (TSBFTPSServerDirectoryRequestEvent)Delegate.Remove(FOnChangeDirectoryRequest, value);
		}
	}
	public event TSBFTPSServerDataPortChangeEvent OnDataPortChange
	{
		add
		{
			FOnDataPortChange = (TSBFTPSServerDataPortChangeEvent)Delegate.Combine(FOnDataPortChange, value);
		}
		remove
		{
			FOnDataPortChange = (TSBFTPSServerDataPortChangeEvent)Delegate.Remove(FOnDataPortChange, value);
		}
	}
	public event TSBFTPSServerPassiveModeRequestEvent OnPassiveModeRequest
	{
		add
		{
			FOnPassiveModeRequest = (TSBFTPSServerPassiveModeRequestEvent)Delegate.Combine(FOnPassiveModeRequest, value);
		}
		remove
		{
			FOnPassiveModeRequest = (TSBFTPSServerPassiveModeRequestEvent)Delegate.Remove(FOnPassiveModeRequest, value);
		}
	}
	public event TSBFTPSServerDataConnectionNeededEvent OnDataConnectionNeeded
	{
		add
		{
			FOnDataConnectionNeeded = (TSBFTPSServerDataConnectionNeededEvent)Delegate.Combine(FOnDataConnectionNeeded, value);
		}
		remove
		{
			FOnDataConnectionNeeded = (TSBFTPSServerDataConnectionNeededEvent)Delegate.Remove(FOnDataConnectionNeeded, value);
		}
	}
	public event TSBFTPSServerDataConnectionCloseEvent OnDataConnectionClose
	{
		add
		{
			FOnDataConnectionClose = (TSBFTPSServerDataConnectionCloseEvent)Delegate.Combine(FOnDataConnectionClose, value);
		}
		remove
		{
			FOnDataConnectionClose = (TSBFTPSServerDataConnectionCloseEvent)Delegate.Remove(FOnDataConnectionClose, value);
		}
	}
	public event TSBFTPSServerDirectoryRequestEvent OnFileListRequest
	{
		add
		{
			FOnFileListRequest = (TSBFTPSServerDirectoryRequestEvent)Delegate.Combine(FOnFileListRequest, value);
		}
		remove
		{
			FOnFileListRequest = (TSBFTPSServerDirectoryRequestEvent)Delegate.Remove(FOnFileListRequest, value);
		}
	}
	public event TSBFTPSServerFileListItemRequestEvent OnFileListItemRequest
	{
		add
		{
			FOnFileListItemRequest = (TSBFTPSServerFileListItemRequestEvent)Delegate.Combine(FOnFileListItemRequest, value);
		}
		remove
		{
			FOnFileListItemRequest = (TSBFTPSServerFileListItemRequestEvent)Delegate.Remove(FOnFileListItemRequest, value);
		}
	}
	public event TNotifyEvent OnFileListCompleted
	{
		add
		{
			FOnFileListCompleted = (TNotifyEvent)Delegate.Combine(FOnFileListCompleted, value);
		}
		remove
		{
			FOnFileListCompleted = (TNotifyEvent)Delegate.Remove(FOnFileListCompleted, value);
		}
	}
	public event TSBFTPSServerFileRequestEvent OnFileRetrieveRequest
	{
		add
		{
			FOnFileRetrieveRequest = (TSBFTPSServerFileRequestEvent)Delegate.Combine(FOnFileRetrieveRequest, value);
		}
		remove
		{
			FOnFileRetrieveRequest = (TSBFTPSServerFileRequestEvent)Delegate.Remove(FOnFileRetrieveRequest, value);
		}
	}
	public event TSBFTPSServerFileAllocateEvent OnFileAllocate
	{
		add
		{
			FOnFileAllocate = (TSBFTPSServerFileAllocateEvent)Delegate.Combine(FOnFileAllocate, value);
		}
		remove
		{
			FOnFileAllocate = (TSBFTPSServerFileAllocateEvent)Delegate.Remove(FOnFileAllocate, value);
		}
	}
	public event TSBFTPSServerFileRequestEvent OnFileStoreRequest
	{
		add
		{
			FOnFileStoreRequest = (TSBFTPSServerFileRequestEvent)Delegate.Combine(FOnFileStoreRequest, value);
		}
		remove
		{
			FOnFileStoreRequest = (TSBFTPSServerFileRequestEvent)Delegate.Remove(FOnFileStoreRequest, value);
		}
	}
	public event TSBFTPSServerFileRequestEvent OnFileAppendRequest
	{
		add
		{
			FOnFileAppendRequest = (TSBFTPSServerFileRequestEvent)Delegate.Combine(FOnFileAppendRequest, value);
		}
		remove
		{
			FOnFileAppendRequest = (TSBFTPSServerFileRequestEvent)Delegate.Remove(FOnFileAppendRequest, value);
		}
	}
	public event TSBFTPSServerFileInfoNeededEvent OnFileInfoNeeded
	{
		add
		{
			FOnFileInfoNeeded = (TSBFTPSServerFileInfoNeededEvent)Delegate.Combine(FOnFileInfoNeeded, value);
		}
		remove
		{
			FOnFileInfoNeeded = (TSBFTPSServerFileInfoNeededEvent)Delegate.Remove(FOnFileInfoNeeded, value);
		}
	}
	public event TSBFTPSServerFileRequestEvent OnFileRemoveRequest
	{
		add
		{
			FOnFileRemoveRequest = (TSBFTPSServerFileRequestEvent)Delegate.Combine(FOnFileRemoveRequest, value);
		}
		remove
		{
			FOnFileRemoveRequest = (TSBFTPSServerFileRequestEvent)Delegate.Remove(FOnFileRemoveRequest, value);
		}
	}
	public event TSBFTPSServerFileRenameRequestEvent OnFileRenameRequest
	{
		add
		{
			FOnFileRenameRequest = (TSBFTPSServerFileRenameRequestEvent)Delegate.Combine(FOnFileRenameRequest, value);
		}
		remove
		{
			FOnFileRenameRequest = (TSBFTPSServerFileRenameRequestEvent)Delegate.Remove(FOnFileRenameRequest, value);
		}
	}
	public event TSBFTPSServerInformationRequestEvent OnStatusRequest
	{
		add
		{
			FOnStatusRequest = (TSBFTPSServerInformationRequestEvent)Delegate.Combine(FOnStatusRequest, value);
		}
		remove
		{
			FOnStatusRequest = (TSBFTPSServerInformationRequestEvent)Delegate.Remove(FOnStatusRequest, value);
		}
	}
	/// <summary>
	/// Backs FOnHostRequest: both the HOST command's reply code and the HOST line in FEAT depend on
	/// it.
	/// </summary>
	public event TSBFTPSServerHostRequestEvent OnVirtualHostRequest
	{
		add
		{
			FOnHostRequest = (TSBFTPSServerHostRequestEvent)Delegate.Combine(FOnHostRequest, value);
		}
		remove
		{
			FOnHostRequest = (TSBFTPSServerHostRequestEvent)Delegate.Remove(FOnHostRequest, value);
		}
	}
	public event TSBFTPSServerEstablishSecureConnectionEvent OnEstablishSecureConnection
	{
		add
		{
			FOnEstablishSecureConnection = (TSBFTPSServerEstablishSecureConnectionEvent)Delegate.Combine(FOnEstablishSecureConnection, value);
		}
		remove
		{
			FOnEstablishSecureConnection = (TSBFTPSServerEstablishSecureConnectionEvent)Delegate.Remove(FOnEstablishSecureConnection, value);
		}
	}
	public event TSBFTPSServerExtPassiveModeRequestEvent OnExtPassiveModeRequest
	{
		add
		{
			FOnExtPassiveModeRequest = (TSBFTPSServerExtPassiveModeRequestEvent)Delegate.Combine(FOnExtPassiveModeRequest, value);
		}
		remove
		{
			FOnExtPassiveModeRequest = (TSBFTPSServerExtPassiveModeRequestEvent)Delegate.Remove(FOnExtPassiveModeRequest, value);
		}
	}
	public event TSBFTPSServerSiteCommandEvent OnSiteCommand
	{
		add
		{
			FOnSiteCommand = (TSBFTPSServerSiteCommandEvent)Delegate.Combine(FOnSiteCommand, value);
		}
		remove
		{
			FOnSiteCommand = (TSBFTPSServerSiteCommandEvent)Delegate.Remove(FOnSiteCommand, value);
		}
	}
#pragma warning restore CS0067
	/// <summary>
	/// Indexed by month number minus one in ListLineForFile.
	/// </summary>
	private static readonly string[] MonthNames = new string[]{"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};
}}
