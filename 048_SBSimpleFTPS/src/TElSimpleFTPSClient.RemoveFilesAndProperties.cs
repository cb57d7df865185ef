/*
 * Deletes files on an FTP server and exposes the client's settings, connection state and events as
 * properties. The path-and-mask overload first changes to the target directory. It then lists that
 * directory, using MLSD when the server reported MLST support and a plain listing otherwise. It
 * collects the names that match an expression, a regular expression or wildcard masks separated by
 * '|', and recurses into subdirectories when asked. Only after the saved working directory is
 * restored does it delete the collected names by full path. Each deletion goes through
 * DoFileOperation, then Delete, then DoFileOperationResult, and OperationErrorHandling decides
 * whether a failed Delete is rethrown at once or the run continues.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using SBX509;
using SBCustomCertStorage;
using SBPublicKeyCrypto;
using SBTypes;
using SBUtils;
using SBSSLCommon;
using SBSSLClient;
using SBSocket;
using SBStrUtils;
using SBPortKnock;
using SBStringList;
using SBCustomFSAdapter;
namespace SBSimpleFTPS
{
	public partial class TElSimpleFTPSClient : TSBComponentBase
  {
    /// <summary>
    /// Matching names are collected first and deleted afterwards, so no file is removed while the
    /// listing is still being walked. With Recursive set, each subdirectory is handled by a
    /// recursive call with the same Mask and then removed with RemoveDir, whether or not any of its
    /// files matched. Without Recursive, subdirectories are skipped entirely.
    /// </summary>
    public void RemoveFiles(string Path, string Mask, bool CaseSensitive, bool Recursive)
    {
    	TElSimpleFTPSClient _ = this;
      TElStringList List;
    	ArrayList FileList;
    	int I, i;
    	bool Matches;
    	string exprStr;
    	object Obj;

    	// An empty path ends the call at once, and every later Path[Path.Length - 1] access relies
    	// on this.
    	if (SBStrUtils.__Global.StringIsEmpty(Path))
    		return;

    	TElFTPFileInfo FI;

    	SBExprEval.TElBuiltinExpressionEvaluator EE = null;
    	TElStringList StrList = null;
    	TElStringTokenizer Tokenizer = null;
    	string RegExpr = null;
    	System.Text.RegularExpressions.Regex Regex = null;
    	string Dir;
    	exprStr = "";

    	bool ErrorOccured = false;
    	int ErrorCode = 0;
    	string ErrorMessage = SBStrUtils.__Global.EmptyString;
    	List = new TElStringList();
    	// The mask prefix selects the matching mode, checked in this order: "expr:" uses the
    	// built-in expression evaluator, "regex:" a .NET regular expression, and anything else a
    	// set of wildcard masks.
    	if (SBStrUtils.__Global.StringStartsWith(Mask, "expr:", true))
    	{
    		// 5 is the length of "expr:", so "expr:abc" leaves "abc" as the expression.
    		exprStr = SBStrUtils.__Global.StringSubstring(Mask, 5, Mask.Length - 5);
    		EE = new SBExprEval.TElBuiltinExpressionEvaluator();
    		EE.Expression = exprStr;
    	}
    	else if (SBStrUtils.__Global.StringStartsWith(Mask, "regex:", true))
    	{
    		// 6 is the length of "regex:", so "regex:^log" gives the pattern "^log". The Regex is
    		// built with default options, so CaseSensitive has no effect in this mode. An invalid
    		// pattern throws here, before any server command is sent.
    		RegExpr = SBStrUtils.__Global.StringSubstring(Mask, 6, Mask.Length - 6);
    		Regex = new System.Text.RegularExpressions.Regex(RegExpr);
    	}
    	else
    	{
    		// An empty RegExpr marks wildcard mode for the check inside the loop. The mask is
    		// split on '|', so "*.txt|*.log" yields two masks, and a name matching either one is
    		// deleted.
    		RegExpr = SBStrUtils.__Global.EmptyString;
    		Tokenizer = new TElStringTokenizer();
    		Tokenizer.Delimiters = "|";
    		Tokenizer.SourceString = Mask;
    		StrList = Tokenizer.GetAll();
    	}

    	try
    	{
    		string realPath;
    		if (Path[Path.Length - 1] != '/')
    			realPath = Path + "/";
    		else
    			realPath = Path;

    		// FileList holds the listed TElFTPFileInfo entries until the loop takes each one out;
    		// the list object itself is freed in the finally below.
    		FileList = new ArrayList();
    		try
    		{
    			// The listing calls below work on the current remote directory, so the caller's
    			// directory is saved here. It is restored in the finally even when the listing or
    			// a recursive call fails.
    			Dir = _.GetCurrentDir();
    			try
    			{
    				_.Cwd(Path);
    				// MLSD is used only when the server reported MLST support. Otherwise
    				// GetFileList is given an empty path, so it lists the directory reached by the
    				// Cwd above.
    				if (_.ExtMLSTSupported)
    					_.MLSD(FileList);
    				else
    					_.GetFileList("", FileList);

    				for (I = 0; I < FileList.Count; I++)
    				{
    					FI = FileList[I] as TElFTPFileInfo;
    					// The slot is cleared before the entry is examined, so ownership passes to
    					// FI and the FreeAndNil calls in this loop release it rather than the
    					// list.
    					FileList[I] = null;
    					// Self, parent and bare "/" entries are dropped, since recursing into them
    					// would revisit the same directory or an enclosing one.
    					if (FI.Name == "." || FI.Name == ".." || FI.Name == "/")
    					{
    						Obj = FI;
    						SBUtils.__Global.FreeAndNil(ref Obj);
    						FI = (TElFTPFileInfo)Obj;
    						continue;
    					}

    					// Entries with FileType 1 are handled as directories here: recursed into
    					// and then removed, or simply skipped and freed when Recursive is false.
    					if (FI.FileType == 1)
    					{
    						if (!Recursive)
    						{
    							Obj = FI;
    							SBUtils.__Global.FreeAndNil(ref Obj);
    							FI = (TElFTPFileInfo)Obj;
    							continue;
    						}

    						// Joins without doubling the separator at the root: Path "/" and name
    						// "a" give "/a", while Path "/x" gives "/x/a".
    						if (Path != "/")
    							realPath = Path + "/" + FI.Name;
    						else
    							realPath = Path + FI.Name;

    						// The recursive call changes directory itself and restores the
    						// directory it found in its own finally, so the outer walk over
    						// FileList is unaffected. It also deletes its own matches before
    						// RemoveDir runs. An exception from it, including its own end-of-run
    						// EElFTPSError, or from RemoveDir is not caught in this method and
    						// ends it once the finally blocks have run.
    						_.RemoveFiles(realPath, Mask, CaseSensitive, Recursive);

    						_.RemoveDir(realPath);
    						SBUtils.__Global.ReleaseString(ref realPath);
    					}
    					else
    					{
    						// Expression mode: the variables are cleared and refilled for each
    						// file before ResultValue is read, so the expression sees only this
    						// file's values. FileCTime and FileMTime both receive FI.FileDate. The
    						// cast throws if the result is not a boolean.
    						if (!SBStrUtils.__Global.StringIsEmpty(exprStr))
    						{
    							EE.Variables.Clear();
    							EE.Variables.Add("CurrentTime", SBUtils.__Global.UTCNow());
    							EE.Variables.Add("FileName", FI.Name);
    							EE.Variables.Add("FileSize", FI.Size);
    							EE.Variables.Add("FileCTime", FI.FileDate);
    							EE.Variables.Add("FileMTime", FI.FileDate);

    							Matches = (bool)EE.ResultValue;
    						}
    						else if (!SBStrUtils.__Global.StringIsEmpty(RegExpr))
    							Matches = Regex.IsMatch(FI.Name);
    						else
    						{
    							Matches = false;
    							// Wildcard mode: the first matching mask ends the search. If the
    							// mask list is empty, Matches stays false and nothing is deleted.
    							for (i = 0; i < StrList.Count; i++)
    							{
    								if (SBStrUtils.__Global.FilenameMatchesMask(FI.Name, StrList[i], CaseSensitive))
    								{
    									Matches = true;
    									break;
    								}
    							}
    						}

    						// Only the bare name is kept; the full path is rebuilt from Path in
    						// the deletion pass.
    						if (Matches)
    							List.Add(FI.Name);
    					}

    					// Releases the entry taken out of FileList; directories that were recursed
    					// into reach this point too.
    					Obj = FI;
    					SBUtils.__Global.FreeAndNil(ref Obj);
    					FI = (TElFTPFileInfo)Obj;
    				}
    			}
    			finally
    			{
    				try
    				{
    					_.Cwd(Dir);
    				}
    				catch (Exception E)
    				{
    					// A failure to return to the saved directory is rethrown only when the
    					// result of DefaultExceptionHandler converts to true; otherwise it is
    					// swallowed.
    					if (System.Convert.ToBoolean(SBUtils.__Global.DefaultExceptionHandler(E)))
    						throw;
    				}
    				SBUtils.__Global.ReleaseString(ref Dir);
    			}
    		}
    		finally
    		{
    			// FreeAndNil takes an object variable by reference, so the list is passed through
    			// Obj and the nulled result is cast back. The same pattern releases each helper in
    			// the outer finally.
    			Obj = FileList;
    			SBUtils.__Global.FreeAndNil(ref Obj);
    			FileList = (ArrayList)Obj;
    		}

    		// Deletion pass: it runs after the working directory has been restored, so each name
    		// is joined to Path rather than used on its own.
    		for (I = 0; I < List.Count; I++)
    		{
    			try
    			{
    				bool WasOp = false;
    				bool CancelLocal = false;
    				// Path is non-empty here because of the early return. "/pub" plus "a.txt"
    				// gives "/pub/a.txt", and "/pub/" gives the same result.
    				if ((Path.Length > 0) && (Path[Path.Length - 1] != '/'))
    					realPath = Path + "/" + List[I];
    				else
    					realPath = Path + List[I];

    				// DoFileOperation is consulted before each deletion. If it sets CancelLocal,
    				// the method returns at once. If it sets WasOp, the file counts as handled,
    				// and neither Delete nor DoFileOperationResult is called.
    				_.DoFileOperation(TSBFtpFileOperation.ffoDeleteFile, realPath, "", ref WasOp, ref CancelLocal);

    				// Returning here skips the end-of-run check, so failures already recorded in
    				// ErrorOccured are not thrown.
    				if (CancelLocal)
    					return;

    				if (!WasOp)
    				{
    					bool ProcessError = false;
    					try
    					{
    						_.Delete(realPath);
    					}
    					catch (Exception E)
    					{
    						// The order matters: DefaultExceptionHandler is consulted first, and
    						// oehStopOnFailure rethrows next. Any other mode records the failure
    						// and moves on to the next name. Only ESecureBlackboxError updates
    						// ErrorCode, so other exceptions keep the previous code (0 if nothing
    						// failed before), while ErrorMessage always takes the latest message.
    						if (System.Convert.ToBoolean(SBUtils.__Global.DefaultExceptionHandler(E)))
    							throw;

    						if (_.OperationErrorHandling == TSBOperationErrorHandling.oehStopOnFailure)
    							throw;
    						else
    						{
    							ErrorOccured = true;
    							ProcessError = true;
    							ErrorMessage = E.Message;
    							if (E is ESecureBlackboxError)
    								ErrorCode = (E as ESecureBlackboxError).ErrorCode;
    						}
    					}
    					// CancelLocal is reset so that only the result callback's own answer can
    					// stop the run here. A failed file passes the recorded code and message; a
    					// deleted one passes 0 and an empty string.
    					CancelLocal = false;
    					if (ProcessError)
    						_.DoFileOperationResult(TSBFtpFileOperation.ffoDeleteFile, realPath, "", ErrorCode, ErrorMessage, ref CancelLocal);
    					else
    						_.DoFileOperationResult(TSBFtpFileOperation.ffoDeleteFile, realPath, "", 0, "", ref CancelLocal);

    					if (CancelLocal)
    						return;
    				}
    			}
    			finally
    			{
    				// Runs on every iteration, including the cancellation returns, because a
    				// return inside try still executes the finally.
    				SBUtils.__Global.ReleaseString(ref realPath);
    			}
    		}
    	}
    	finally
    	{
    		// Runs on normal completion, on the cancellation returns and on exceptions raised
    		// after the mask was parsed. Helpers belonging to the modes that were not chosen are
    		// still null at this point.
    		Obj = Regex;
    		SBUtils.__Global.FreeAndNil(ref Obj);
    		Regex = (System.Text.RegularExpressions.Regex)Obj;
    		Obj = List;
    		SBUtils.__Global.FreeAndNil(ref Obj);
    		List = (TElStringList)Obj;
    		Obj = StrList;
    		SBUtils.__Global.FreeAndNil(ref Obj);
    		StrList = (TElStringList)Obj;
    		Obj = Tokenizer;
    		SBUtils.__Global.FreeAndNil(ref Obj);
    		Tokenizer = (TElStringTokenizer)Obj;
    		Obj = EE;
    		SBUtils.__Global.FreeAndNil(ref Obj);
    		EE = (SBExprEval.TElBuiltinExpressionEvaluator)Obj;
    		SBUtils.__Global.ReleaseString(ref RegExpr);
    		SBUtils.__Global.ReleaseString(ref exprStr);
    	}
    	// Recorded failures surface here as a single EElFTPSError carrying the last recorded code
    	// and message; with two failed files, only the second file's message is reported.
    	// oehIgnoreErrors suppresses the throw, and under oehStopOnFailure a failure has already
    	// been rethrown before this point.
    	if (ErrorOccured && (_.OperationErrorHandling != TSBOperationErrorHandling.oehIgnoreErrors))
    		throw new EElFTPSError(ErrorCode, ErrorMessage);
    }

    /// <summary>
    /// Deletes each string in List as a complete remote path, in order, using the same
    /// DoFileOperation, Delete and DoFileOperationResult sequence as the mask overload. Unlike that
    /// overload it keeps no run-wide error flag and throws nothing at the end, so outside
    /// oehStopOnFailure a failure is reported only through DoFileOperationResult. A null list does
    /// nothing.
    /// </summary>
    public void RemoveFiles(TElStringList List)
    {
    	TElSimpleFTPSClient _ = this;
    	int I;
    	bool WasOp, WasCancelled;
    	string ErrorMessage = null;

    	if (List == null)
    		return;

    	int ErrorCode = 0;
    	bool ProcessError;
    	for (I = 0; I < List.Count; I++)
    	{
    		// Both flags are reset for every entry so that the previous file's answer does not
    		// carry over.
    		WasOp = false;
    		WasCancelled = false;
    		_.DoFileOperation(TSBFtpFileOperation.ffoDeleteFile, List[I], "", ref WasOp, ref WasCancelled);

    		if (WasCancelled)
    			return;

    		if (!WasOp)
    		{
    			ProcessError = false;
    			try
    			{
    				_.Delete(List[I]);
    			}
    			catch (Exception E)
    			{
    				if (System.Convert.ToBoolean(SBUtils.__Global.DefaultExceptionHandler(E)))
    					throw;

    				if (_.OperationErrorHandling == TSBOperationErrorHandling.oehStopOnFailure)
    					throw;
    				else
    				{
    					ProcessError = true;
    					ErrorMessage = E.Message;
    					// Other exceptions get ErrorCode -1, so each failure reports its own code
    					// rather than a leftover one.
    					if (E is ESecureBlackboxError)
    						ErrorCode = (E as ESecureBlackboxError).ErrorCode;
    					else
    						ErrorCode = -1;
    				}
    			}

    			WasCancelled = false;
    			if (ProcessError)
    				_.DoFileOperationResult(TSBFtpFileOperation.ffoDeleteFile, List[I], "", ErrorCode, ErrorMessage, ref WasCancelled);
    			else
    				_.DoFileOperationResult(TSBFtpFileOperation.ffoDeleteFile, List[I], "", 0, "", ref WasCancelled);
    		
    			if (WasCancelled)
    				return;
    		}
    	}
    }

    /// <summary>
    /// Copies the array into a temporary TElStringList and delegates to the list overload; a null
    /// array yields an empty list and no operations. The temporary list is freed even if a deletion
    /// throws.
    /// </summary>
    public void RemoveFiles(string[] List)
    {
    	TElSimpleFTPSClient _ = this;
    	int I;
    	TElStringList SL = new TElStringList();
    	try
    	{
    		if (List != null)
    			for(I = 0; I<List.Length; I++)
    				SL.Add(List[I]);

    		_.RemoveFiles(SL);
    	}
    	finally
    	{
    		object Obj = SL;
    		SBUtils.__Global.FreeAndNil(ref Obj);
    		SL = (TElStringList)Obj;
    	}
    }

    /// <summary>
    /// Backed by FOnProgressInternal. The 'as' cast stores null once the last handler is removed,
    /// because Delegate.Remove returns null in that case.
    /// </summary>
    protected internal event TSBProgressEvent OnProgressInternal
    {
    	add{ FOnProgressInternal = Delegate.Combine(FOnProgressInternal, value) as TSBProgressEvent; }
    	remove{ FOnProgressInternal = Delegate.Remove(FOnProgressInternal, value) as TSBProgressEvent; }
    }
    /// <summary>
    /// Read-only, forwarded to GetCipherSuite on each read.
    /// </summary>
    public System.Int16 CipherSuite {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetCipherSuite();
    	}
    }
    public System.Int16 CompressionAlgorithm {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetCompressionAlgorithm();
    	}
    }
    
    /// <summary>
    /// Other .NET languages see this indexer under the name CipherSuites. It reads and writes
    /// per-index flags through GetCipherSuites and SetCipherSuites.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("CipherSuites")]
    public bool this[System.Int16 Index] {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetCipherSuites(Index);
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetCipherSuites(Index, (value));
    	}
    }
    
    /// <summary>
    /// A second Int16 indexer would have the same signature as the one above, so these indexed
    /// settings are exposed as get_/set_ method pairs that forward the index unchanged.
    /// </summary>
    public int get_CipherSuitePriorities(System.Int16 Index) {
    	TElSimpleFTPSClient _ = this;
    	return _.GetCipherSuitePriority(Index);
    }
    public void set_CipherSuitePriorities(System.Int16 Index, int value) {
    	TElSimpleFTPSClient _ = this;
    	_.SetCipherSuitePriority(Index, (value));
    }
    
    public bool get_CompressionAlgorithms(System.Int16 Index) {
    	TElSimpleFTPSClient _ = this;
    	return _.GetCompressionAlgorithms(Index);
    }
    public void set_CompressionAlgorithms(System.Int16 Index, bool value) {
    	TElSimpleFTPSClient _ = this;
    	_.SetCompressionAlgorithms(Index, (value));
    }
    public System.Int16 Version {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetVersion();
    	}
    }
    /// <summary>
    /// Active, LastReceivedReply and the Ext*Supported flags have no setter and only report values
    /// held in fields. RemoveFiles reads ExtMLSTSupported to choose MLSD.
    /// </summary>
    public bool Active {
    	get {
    		return FActive;
    	}
    }
    public string LastReceivedReply {
    	get {
    		return FLastGotString;
    	}
    }
    public bool ModeZSupported {
    	get {
    		return FModeZSupported;
    	}
    }
    public bool ExtMLSTSupported {
    	get {
    		return FExtMLSTSupported;
    	}
    }
    public bool ExtMDTMSupported {
    	get {
    		return FExtMDTMSupported;
    	}
    }
    public bool ExtMFMTSupported {
    	get {
    		return FExtMFMTSupported;
    	}
    }
    public bool ExtSIZESupported {
    	get {
    		return FExtSIZESupported;
    	}
    }
    public bool ExtRESTSupported {
    	get {
    		return FExtRESTSupported;
    	}
    }
    public bool ExtXCRCSupported {
    	get {
    		return FExtXCRCSupported;
    	}
    }
    public bool ExtXMD5Supported {
    	get {
    		return FExtXMD5Supported;
    	}
    }
    public bool ExtXSHA1Supported {
    	get {
    		return FExtXSHA1Supported;
    	}
    }
    public bool ExtOPTSUTF8Supported {
    	get {
    		return FExtOPTSUTF8Supported;
    	}
    }
    public bool ExtHOSTSupported {
    	get {
    		return FExtHOSTSupported;
    	}
    }
    /// <summary>
    /// Returns and stores the array reference itself, so later changes a caller makes to that array
    /// are seen through this property.
    /// </summary>
    public byte[] LocalNewLineConvention {
    	get {
    		return FLocalNewLineConvention;
    	}
    	set {
    		FLocalNewLineConvention = value;
    	}
    }
    public bool UsingIPv6 {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetUsingIPv6();
    	}
    }
    public int WebTunnelResult {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetWebTunnelResult();
    	}
    }
    public string RemoteHost {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetRemoteHost();
    	}
    }
    public string RemoteIP {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetRemoteIP();
    	}
    }
    /// <summary>
    /// The byte counters are read-only and are returned exactly as stored.
    /// </summary>
    public long TotalBytesSent {
    	get {
    		return FTotalBytesSent;
    	}
    }
    public long TotalBytesReceived {
    	get {
    		return FTotalBytesReceived;
    	}
    }
    public long TotalDataBytesSent {
    	get {
    		return FTotalDataBytesSent;
    	}
    }
    public long TotalDataBytesReceived {
    	get {
    		return FTotalDataBytesReceived;
    	}
    }
    /// <summary>
    /// Browsable(false) hides the socket from design-time property lists; it stays reachable from
    /// code.
    /// </summary>
    [Browsable(false)]
    public TElSocket Socket {
    	get {
    		return FSocket;
    	}
    }
    [Browsable(false)]
    public TElSocket DataSocket {
    	get {
    		return FDataSocket;
    	}
    }
    public TElSSLClient SSLClient {
    	get {
    		return FClient;
    	}
    }
    public TElSSLClient DataSSLClient {
    	get {
    		return FDataClient;
    	}
    }
    /// <summary>
    /// Several properties, such as this one, read the field directly but assign through a Set
    /// method. Plain ones such as Port write the field with no checks, so the value is stored as
    /// given.
    /// </summary>
    public string Address {
    	get {
    		return FAddress;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetAddress(value);
    	}
    }
    public System.Int16 AuthCmd {
    	get {
    		return FAuthCmd;
    	}
    	set {
    		FAuthCmd = value;
    	}
    }
    public int Port {
    	get {
    		return FPort;
    	}
    	set {
    		FPort = value;
    	}
    }
    public string Username {
    	get {
    		return FUsername;
    	}
    	set {
    		FUsername = value;
    	}
    }
    public string Password {
    	get {
    		return FPassword;
    	}
    	set {
    		FPassword = value;
    	}
    }
    public string VirtualHostName {
    	get {
    		return FVHostName;
    	}
    	set {
    		FVHostName = value;
    	}
    }
    public string AccountInfo {
    	get {
    		return FAccountInfo;
    	}
    	set {
    		FAccountInfo = value;
    	}
    }
    public bool PassiveMode {
    	get {
    		return FPassiveMode;
    	}
    	set {
    		FPassiveMode = value;
    	}
    }
    /// <summary>
    /// The SRP credentials are both read and written through Get/Set methods rather than fields.
    /// </summary>
    public string SRPUsername {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetSRPUsername();
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetSRPUsername(value);
    	}
    }
    public string SRPPassword {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetSRPPassword();
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetSRPPassword(value);
    	}
    }
    public System.Int16 TransferType {
    	get {
    		return FTransferType;
    	}
    	set {
    		FTransferType = value;
    	}
    }
    public bool UseIPv6 {
    	get {
    		return FUseIPv6;
    	}
    	set {
    		FUseIPv6 = value;
    	}
    }
    public bool UseSSL {
    	get {
    		return FUseSSL;
    	}
    	set {
    		FUseSSL = value;
    	}
    }
    /// <summary>
    /// ModeZ is assigned through SetModeZ, while ModeZLevel writes FZCompressionLevel directly.
    /// </summary>
    public bool ModeZ {
    	get {
    		return FModeZ;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetModeZ((value));
    	}
    }
    public byte ModeZLevel {
    	get {
    		return FZCompressionLevel;
    	}
    	set {
    		FZCompressionLevel = value;
    	}
    }
    public System.Int16 Versions {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetVersions();
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetVersions((value));
    	}
    }
    public TElCustomCertStorage CertStorage {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetCertStorage();
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetCertStorage((value));
    	}
    }
    public TElCustomCertStorage ClientCertStorage {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetClientCertStorage();
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetClientCertStorage((value));
    	}
    }
    public TSBSSLMode SSLMode {
    	get {
    		return FSSLMode;
    	}
    	set {
    		FSSLMode = value;
    	}
    }
    public bool EncryptDataChannel {
    	get {
    		return FEncryptDataChannel;
    	}
    	set {
    		FEncryptDataChannel = value;
    	}
    }
    /// <summary>
    /// The three buffer sizes are read from fields but assigned through their own Set methods.
    /// </summary>
    public int FTPBufferSize {
    	get {
    		return FFTPBufferSize;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetFTPBufferSize(value);
    	}
    }
    public int FTPTextBufferSize {
    	get {
    		return FFTPTextBufferSize;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetFTPTextBufferSize(value);
    	}
    }
    public int FTPWriteBufferSize {
    	get {
    		return FFTPWriteBufferSize;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetFTPWriteBufferSize(value);
    	}
    }
    public TElFTPProxySettings ProxySettings {
    	get {
    		return FProxySettings;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetProxySettings((value));
    	}
    }
    public TElSocketSettings SocketSettings {
    	get {
    		return FSocketSettings;
    	}
    }
    public int SocketTimeout {
    	get {
    		return FSocketTimeout;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetSocketTimeout(value);
    	}
    }
    public int TransferTimeout {
    	get {
    		return FTransferTimeout;
    	}
    	set {
    		FTransferTimeout = value;
    	}
    }
    public int CtlPollInterval {
    	get {
    		return FCtlPollInterval;
    	}
    	set {
    		FCtlPollInterval = value;
    	}
    }
    public TElClientSSLExtensions Extensions {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetExtensions();
    	}
    }
    public TElCustomSSLExtensions PeerExtensions {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetPeerExtensions();
    	}
    }
    public TElClientSocketBinding CommandSocketBinding {
    	get {
    		return FCmdSocketBinding;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetCmdSocketBinding((value));
    	}
    }
    public TElClientSocketBinding DataSocketBinding {
    	get {
    		return FDataSocketBinding;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetDataSocketBinding((value));
    	}
    }
    public TElCustomFileSystemAdapter FileSystemAdapter {
    	get {
    		return FFileSystemAdapter;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetFileSystemAdapter((value));
    	}
    }
    public TElPortKnock PortKnock {
    	get {
    		return FPortKnock;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetPortKnock((value));
    	}
    }
    public int TransferKeepAliveInterval {
    	get {
    		return FTransferKeepAliveInterval;
    	}
    	set {
    		FTransferKeepAliveInterval = value;
    	}
    }
    public int ListenTimeout {
    	get {
    		return FListenTimeout;
    	}
    	set {
    		FListenTimeout = value;
    	}
    }
    public bool UseSIZECmd {
    	get {
    		return FUseSIZECmd;
    	}
    	set {
    		FUseSIZECmd = value;
    	}
    }
    public bool UseFEATCmd {
    	get {
    		return FUseFEATCmd;
    	}
    	set {
    		FUseFEATCmd = value;
    	}
    }
    public bool AdjustPasvAddress {
    	get {
    		return FAdjustPasvAddress;
    	}
    	set {
    		FAdjustPasvAddress = value;
    	}
    }
    public bool UseSSLSessionResumption {
    	get {
    		return FUseSSLSessionResumption;
    	}
    	set {
    		FUseSSLSessionResumption = value;
    	}
    }
    public TSBRenegotiationAttackPreventionMode RenegotiationAttackPreventionMode {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetRenegotiationAttackPreventionMode();
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetRenegotiationAttackPreventionMode((value));
    	}
    }
    public int IncomingSpeedLimit {
    	get {
    		return FIncomingSpeedLimit;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetIncomingSpeedLimit(value);
    	}
    }
    public int OutgoingSpeedLimit {
    	get {
    		return FOutgoingSpeedLimit;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetOutgoingSpeedLimit(value);
    	}
    }
    public int ConcurrentConnections {
    	get {
    		return FConcurrentConnections;
    	}
    	set {
    		FConcurrentConnections = value;
    	}
    }
    public long MinSizeForConcurrentDownload {
    	get {
    		return FMinSizeForConcurrentDownload;
    	}
    	set {
    		FMinSizeForConcurrentDownload = value;
    	}
    }
    public int Options {
    	get {
    		return FOptions;
    	}
    	set {
    		FOptions = value;
    	}
    }
    public System.Int16 SSLOptions {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetSSLOptions();
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetSSLOptions((value));
    	}
    }
    public TSBParamQuoteMode QuoteParameters {
    	get {
    		return FParamQuoteMode;
    	}
    	set {
    		FParamQuoteMode = value;
    	}
    }
    public char QuoteParamChar {
    	get {
    		return FParamQuoteChar;
    	}
    	set {
    		FParamQuoteChar = value;
    	}
    }
    public int SocksAuthentication {
    	get {
    		return FSocksAuthentication;
    	}
    	set {
    		FSocksAuthentication = value;
    	}
    }
    public string SocksPassword {
    	get {
    		return FSocksPassword;
    	}
    	set {
    		FSocksPassword = value;
    	}
    }
    public int SocksPort {
    	get {
    		return FSocksPort;
    	}
    	set {
    		FSocksPort = value;
    	}
    }
    public bool SocksResolveAddress {
    	get {
    		return FSocksResolveAddress;
    	}
    	set {
    		FSocksResolveAddress = value;
    	}
    }
    public string SocksServer {
    	get {
    		return FSocksServer;
    	}
    	set {
    		FSocksServer = value;
    	}
    }
    public string SocksUserCode {
    	get {
    		return FSocksUserCode;
    	}
    	set {
    		FSocksUserCode = value;
    	}
    }
    public int SocksVersion {
    	get {
    		return FSocksVersion;
    	}
    	set {
    		FSocksVersion = value;
    	}
    }
    /// <summary>
    /// The only virtual property in this class, so a subclass can override it.
    /// </summary>
    public virtual bool SocksUseIPv6 {
    	get {
    		return FSocksUseIPv6;
    	}
    	set {
    		FSocksUseIPv6 = value;
    	}
    }
    public bool UseSocks {
    	get {
    		return FUseSocks;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetUseSocks((value));
    	}
    }
    public bool UseWebTunneling {
    	get {
    		return FUseWebTunneling;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetUseWebTunneling((value));
    	}
    }
    public string WebTunnelAddress {
    	get {
    		return FWebTunnelAddress;
    	}
    	set {
    		FWebTunnelAddress = value;
    	}
    }
    public int WebTunnelAuthentication {
    	get {
    		return FWebTunnelAuthentication;
    	}
    	set {
    		FWebTunnelAuthentication = value;
    	}
    }
    public string WebTunnelPassword {
    	get {
    		return FWebTunnelPassword;
    	}
    	set {
    		FWebTunnelPassword = value;
    	}
    }
    public int WebTunnelPort {
    	get {
    		return FWebTunnelPort;
    	}
    	set {
    		FWebTunnelPort = value;
    	}
    }
    public string WebTunnelUserId {
    	get {
    		return FWebTunnelUserId;
    	}
    	set {
    		FWebTunnelUserId = value;
    	}
    }
    /// <summary>
    /// Returns the stored list object itself, so callers fill it in place because there is no
    /// setter.
    /// </summary>
    public TElStringList WebTunnelRequestHeaders {
    	get {
    		return FWebTunnelRequestHeaders;
    	}
    }
    /// <summary>
    /// Response headers and body are produced by Get methods on each read rather than held in a
    /// field here.
    /// </summary>
    public TElStringList WebTunnelResponseHeaders {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetWebTunnelResponseHeaders();
    	}
    }
    public string WebTunnelResponseBody {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetWebTunnelResponseBody();
    	}
    }
    public bool UseProxySettingsForDataChannel {
    	get {
    		return FUseProxySettingsForDataChannel;
    	}
    	set {
    		FUseProxySettingsForDataChannel = value;
    	}
    }
    public bool PreserveExistingFileTimes {
    	get {
    		return FPreserveExistingFileTimes;
    	}
    	set {
    		FPreserveExistingFileTimes = value;
    	}
    }
    public bool CopyEmptyDirs {
    	get {
    		return FCopyEmptyDirs;
    	}
    	set {
    		FCopyEmptyDirs = value;
    	}
    }
    public bool DeleteFailedDownloads {
    	get {
    		return FDeleteFailedDownloads;
    	}
    	set {
    		FDeleteFailedDownloads = value;
    	}
    }
    public string RemoteCharset {
    	get {
    		return FRemoteCharset;
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetRemoteCharset(value);
    	}
    }
    public TElRemoteSigningParams RemoteSigningParams {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetRemoteSigningParams();
    	}
    }
    public TElDNSSettings DNS {
    	get {
    		TElSimpleFTPSClient _ = this;
    		return _.GetDNS();
    	}
    	set {
    		TElSimpleFTPSClient _ = this;
    		_.SetDNS((value));
    	}
    }
    /// <summary>
    /// Controls how RemoveFiles treats a failed Delete. oehStopOnFailure rethrows at once, and
    /// oehIgnoreErrors lets the path-and-mask overload finish without throwing. Any other value
    /// makes that overload throw the last failure after every name has been tried.
    /// </summary>
    public TSBOperationErrorHandling OperationErrorHandling {
    	get {
    		return FOperationErrorHandling;
    	}
    	set {
    		FOperationErrorHandling = value;
    	}
    }
    /// <summary>
    /// Each public event combines or removes handlers on its own backing field. Removing a handler
    /// that was never added leaves the field unchanged.
    /// </summary>
    public event TSBFTPSTextDataEvent OnTextDataLine
    {
    	add{ FOnTextDataLine = Delegate.Combine(FOnTextDataLine, value) as TSBFTPSTextDataEvent; }
    	remove{ FOnTextDataLine = Delegate.Remove(FOnTextDataLine, value) as TSBFTPSTextDataEvent; }
    }
    public event TSBFTPSTextDataAsStringEvent OnTextDataLineAsString
    {
    	add{ FOnTextDataLineAsString = Delegate.Combine(FOnTextDataLineAsString, value) as TSBFTPSTextDataAsStringEvent; }
    	remove{ FOnTextDataLineAsString = Delegate.Remove(FOnTextDataLineAsString, value) as TSBFTPSTextDataAsStringEvent; }
    }
    public event TSBFTPSBinaryDataEvent OnBinaryData
    {
    	add{ FOnBinaryData = Delegate.Combine(FOnBinaryData, value) as TSBFTPSBinaryDataEvent; }
    	remove{ FOnBinaryData = Delegate.Remove(FOnBinaryData, value) as TSBFTPSBinaryDataEvent; }
    }
    public event TSBCertificateValidateEvent OnCertificateValidate
    {
    	add{ FOnCertificateValidate = Delegate.Combine(FOnCertificateValidate, value) as TSBCertificateValidateEvent; }
    	remove{ FOnCertificateValidate = Delegate.Remove(FOnCertificateValidate, value) as TSBCertificateValidateEvent; }
    }
    public event TSBCertificateNeededExEvent OnCertificateNeededEx
    {
    	add{ FOnCertificateNeededEx = Delegate.Combine(FOnCertificateNeededEx, value) as TSBCertificateNeededExEvent; }
    	remove{ FOnCertificateNeededEx = Delegate.Remove(FOnCertificateNeededEx, value) as TSBCertificateNeededExEvent; }
    }
    /// <summary>
    /// This event keeps no field here and forwards subscription to AddOnCiphersNegotiated and
    /// RemoveOnCiphersNegotiated.
    /// </summary>
    public event TNotifyEvent OnCiphersNegotiated
    {
    	add{ TElSimpleFTPSClient _ = this;_.AddOnCiphersNegotiated(value); }
    	remove{ TElSimpleFTPSClient _ = this;_.RemoveOnCiphersNegotiated(value); }
    }
    public event TSBErrorEvent OnSSLError
    {
    	add{ FOnSSLError = Delegate.Combine(FOnSSLError, value) as TSBErrorEvent; }
    	remove{ FOnSSLError = Delegate.Remove(FOnSSLError, value) as TSBErrorEvent; }
    }
    public event TSBCertificateStatusEvent OnCertificateStatus
    {
    	add{ FOnCertificateStatus = Delegate.Combine(FOnCertificateStatus, value) as TSBCertificateStatusEvent; }
    	remove{ FOnCertificateStatus = Delegate.Remove(FOnCertificateStatus, value) as TSBCertificateStatusEvent; }
    }
  }
}
