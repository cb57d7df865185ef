/*
 * Implements an IMAP client on top of a TLS-capable socket client. Commands go out as numbered
 * tagged text lines, and replies are read into a fixed byte buffer, split into CRLF lines with
 * literals spliced in, and parsed into tokens that update shared state. ReceiveResponse is the
 * single read path: it loops until the tagged completion and routes untagged data into whichever
 * target field the running command has set (FCommandBoxState, FCurrBoxesList, FFetchResponse,
 * FLiteralStream), and each command resets that field afterwards. Public operations check the
 * session state, build the command text with the static formatting helpers and run it through
 * ExecuteQuery, which pauses and resumes IDLE around each command. Login tries SASL and plain
 * LOGIN in order of configurable priority.
 */
using System;
using System.ComponentModel;
using System.IO;

using ms = System.IO.MemoryStream;

namespace SBIMAPClient {

	[ToolboxItem(true)]
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElIMAPClient: SBSimpleSSL.TElCustomSimpleSSLClient{
		/// <summary>
		/// Set once any "AUTH=" capability has been seen; while false, GetSASLMechanism reports
		/// false and Login skips SASL.
		/// </summary>
		protected internal bool FSASLSupported;
		/// <summary>
		/// True when the server lists SASL-IR, which lets LoginSASL put the initial client response
		/// on the AUTHENTICATE line itself.
		/// </summary>
		protected internal bool FSASL_IR;
		/// <summary>
		/// Mechanism names taken from "AUTH=" capabilities, in the order the server listed them.
		/// </summary>
		protected internal SBStringList.TElStringList FSASLMechanisms;
		/// <summary>
		/// Entries of the form "Name=priority", kept in ascending priority order by
		/// SetSASLMechanismPriority, so LoginSASL can walk them from the end to get the highest
		/// priority first.
		/// </summary>
		protected internal SBStringList.TElStringList FSASLPriorities;
		
		/// <summary>
		/// Priority of plain LOGIN against SASL; Login tries the higher one first, and 0 disables
		/// that method.
		/// </summary>
		protected internal int FPlainLogin;
		protected internal int FSASLLogin;
		
		/// <summary>
		/// While true, ReceiveResponse hands continuation, NO, BAD and BYE replies back to the
		/// login code instead of throwing, so the login code can decide whether a failure is
		/// reported.
		/// </summary>
		protected internal bool FAuthInProgress;
		
		protected internal bool FLoginDisabled;
		protected internal string FUsername;
		protected internal string FPassword;
		
		protected internal bool FUseSSL;
		protected internal SBSSLCommon.TSBSSLMode FSSLMode;
		
		protected internal TSBIMAPState FState;
		
		/// <summary>
		/// Receive buffer; its length is MaxLineLength + 1. Unread bytes lie in [FBufferFirst,
		/// FBufferLast).
		/// </summary>
		protected internal byte[] FBuffer;
		protected internal int FBufferFirst;
		protected internal int FBufferLast;
		
		protected internal TElIMAPTimeoutThread FTimeoutThread;
		protected internal SBThreading.TElCriticalSection FReceiveLock;
		/// <summary>
		/// When set, literal data from the server is written to this stream instead of being
		/// spliced into the response line; FetchMessage sets it for the duration of one command.
		/// </summary>
		protected internal System.IO.Stream FLiteralStream;
		/// <summary>
		/// Incremented before each tagged command; Open and Close reset it to 1, so the first tag
		/// after connecting is "0002".
		/// </summary>
		protected internal int FTagCounter;
		/// <summary>
		/// Tag of the last command sent. ParseResponse compares it with incoming tags to recognise
		/// the command's completion.
		/// </summary>
		protected internal string FLastTag;
		protected internal SBIMAPUtils.TElIMAPParser FParser;
		protected internal TSBIMAPToken FLastToken;
		protected internal string FServerResponse;
		
		/// <summary>
		/// Decides whether capabilities are requested automatically after Open, after Login, or
		/// both.
		/// </summary>
		protected internal TSBIMAPAutoCAPAMode FAutoCAPA;
		protected internal SBStringList.TElStringList FCapabilities;
		
		protected internal SBChSConv.TPlConverter FFromUTF7;
		protected internal SBChSConv.TPlConverter FToUTF7;
		
		protected internal TElIMAPMailBoxesList FMailBoxesList;
		/// <summary>
		/// List that LIST and LSUB replies are added to; InternalList points it at the caller's
		/// list while its command runs and sets it to null afterwards.
		/// </summary>
		protected internal TElIMAPMailBoxesList FCurrBoxesList;
		protected internal string FMailBox;
		protected internal TElIMAPMailBoxState FMailBoxState;
		/// <summary>
		/// State object that untagged mailbox data (EXISTS, RECENT, FLAGS, UIDNEXT, STATUS values)
		/// is written to; it is normally FMailBoxState, except during a STATUS command.
		/// </summary>
		protected internal TElIMAPMailBoxState FCommandBoxState;
		/// <summary>
		/// Collector for FETCH, EXPUNGE and SEARCH results; it is non-null only while a command
		/// that wants those results is running.
		/// </summary>
		protected internal TElIMAPFetchResponse FFetchResponse;
		protected internal TElIMAPAppendResult FAppendResult;
		protected internal TElIMAPCopyResult FCopyResult;
		
		protected internal bool FIdleSupported;
		protected internal bool FIdleActive;
		protected internal bool FIdleAuto;
		protected internal int FIdleTimeout;
		protected internal TElIMAPIdleThread FIdleThread;
		protected internal SBThreading.TElCriticalSection FIdleLock;
		/// <summary>
		/// Set only inside ReceiveResponse when it is called with an idle update object, so
		/// ParseFetch can route FETCH and EXPUNGE data there when no FFetchResponse is set.
		/// </summary>
		protected internal TElIMAPIdleUpdate FIdleUpdate;
		
		protected internal TSBIMAPLogEvent FOnLog;
		protected internal TSBIMAPTextLineEvent FOnCapability;
		protected internal SBUtils.TSBProgressEvent FOnProgress;
		protected internal TSBIMAPIdleEvent FOnIdle;
		
		protected internal virtual bool LogNeeded(){
			return FOnLog != null;
		}
		
		protected internal virtual void DoLog(TSBIMAPLogDirection Direction, string Info){
			if (LogNeeded())
				FOnLog(this, Direction, Info);
		}
		
		protected internal void DoProgress(long Total, long Current, ref bool Cancel){
			if (FOnProgress != null)
				FOnProgress(this, Total, Current, ref Cancel);
		}
		
		/// <summary>
		/// Reports one less than the buffer length, because SetMaxLineLength stores the requested
		/// value plus one.
		/// </summary>
		protected internal int GetMaxLineLength(){
			return ((FBuffer == null) ? 0 : FBuffer.Length) - 1;
		}
		
		/// <summary>
		/// Resizes the receive buffer to NewValue + 1 bytes while keeping any unread data. The
		/// smallest accepted value is 999, because 998 becomes 999 after the increment and fails
		/// the check below 1000.
		/// </summary>
		protected internal void SetMaxLineLength(int NewValue){
			int OldValue;
			OldValue = ((FBuffer == null) ? 0 : FBuffer.Length);
			NewValue++;
			
			if (OldValue != NewValue){
				if (NewValue < 1000)
					throw new EElIMAPError(92168, "Line length cannot be lesst then 1000 octets");
				
				// With no unread bytes the buffer can simply be reallocated and both indices
				// reset.
				if (FBufferFirst == FBufferLast){
					SBUtils.__Global.SetLength(ref FBuffer, NewValue);
					FBufferFirst = 0;
					FBufferLast = 0;
				}
				else{
					// Unread data is moved to the start of the new buffer, so it must fit; for
					// example 1500 unread bytes cannot go into a 1200-byte buffer.
					if (FBufferLast - FBufferFirst > NewValue)
						throw new EElIMAPError(92169, "Buffer of the specified size cannot hold the already received data");
					
					byte[] newBuf = null;
					SBUtils.__Global.SetLength(ref newBuf, NewValue);
					SBUtils.__Global.SBMove(FBuffer, FBufferFirst, newBuf, 0, FBufferLast - FBufferFirst);
					FBuffer = newBuf;
					newBuf = null;
					
					FBufferLast -= FBufferFirst;
					FBufferFirst = 0;
				}
			}
		}
		
		/// <summary>
		/// Changing the mode is refused on an open connection. When the port is still at the
		/// default of the old mode, it is switched to the other default: leaving implicit TLS
		/// changes 993 to 143, and leaving explicit TLS changes 143 to 993.
		/// </summary>
		protected internal void SetSSLMode(SBSSLCommon.TSBSSLMode Value){
			if (Active)
				throw new EElIMAPError(92162, "Cannot perform this operation on open connection");
			
			if (FSSLMode != Value){
				if ((FSSLMode == SBSSLCommon.TSBSSLMode.sslmSSLImplicit) && (Port == 993))
					Port = 143;
				else if ((FSSLMode == SBSSLCommon.TSBSSLMode.sslmSSLExplicit) && (Port == 143))
					Port = 993;
				
				FSSLMode = Value;
				// TLS on the underlying client is enabled from the start only for implicit mode;
				// explicit mode turns it on later through STARTTLS in EstablishSSLSession.
				FClient.Enabled = FSSLMode == SBSSLCommon.TSBSSLMode.sslmSSLImplicit;
			}
		}
		
		/// <summary>
		/// Relies on the declared order of TSBIMAPState, so a required state is met by that state
		/// or any later one.
		/// </summary>
		protected internal void CheckState(TSBIMAPState State){
			if (FState < State)
				__Global.RaiseInvalidStateError(FState);
		}
		
		/// <summary>
		/// Mailbox names travel in IMAP's modified UTF-7; these two helpers convert between that
		/// form and ordinary strings.
		/// </summary>
		protected internal string FromUTF7(string Value){
			string ret = String.Empty;
			FFromUTF7.ConvertToUnicode(SBUtils.__Global.AnsiStringOfString(Value), ref ret, 0);
			return ret;
		}
		
		protected internal string ToUTF7(string Value){
			byte[] ret = null;
			FToUTF7.ConvertFromUnicode(Value, ref ret, 32);
			return SBUtils.__Global.StringOfAnsiString(ret);
		}
		
		/// <summary>
		/// LogCommand is what goes to the log hook, which lets the login code hide the password
		/// while the real Command is sent.
		/// </summary>
		protected internal void SendCommand(string Command, string LogCommand, bool Tagged){
			if (!Active)
				throw new EElIMAPError(92161, "Cannot perform this operation on closed connection");
			
			if (Tagged){
				// The counter is advanced before it is used; a counter of 1 gives the tag "0002",
				// zero-padded to four digits.
				FTagCounter++;
				FLastTag = SBStrUtils.__Global.IntToStrPadLeft(FTagCounter, 4, '0');
				
				SendText(FLastTag + " " + Command + "\r\n");
				DoLog(TSBIMAPLogDirection.imapSent, FLastTag + " " + LogCommand);
			}
			else{
				SendText(Command + "\r\n");
				DoLog(TSBIMAPLogDirection.imapSent, LogCommand);
			}
		}
		
		/// <summary>
		/// Sends Size bytes from the stream's current position in chunks of at most 64 KiB,
		/// reporting progress after each chunk. If a progress handler sets Cancel, the connection
		/// is closed silently after the loop.
		/// </summary>
		protected internal void SendStream(System.IO.Stream Stream, int Size){
			if (Size > 0){
				int l = 0;
				bool cancel = false;
				DoProgress(Size, 0, ref cancel);
				
				int bufLen = 65536;
				if (bufLen > Size)
					bufLen = Size;
				
				byte[] buf = null;
				SBUtils.__Global.SetLength(ref buf, bufLen);
				try{
					while ((l < Size) && (!cancel)){
						bufLen = Stream.Read(buf, 0, (buf == null) ? 0 : buf.Length);
						SendData(buf, 0, bufLen);
						l += bufLen;
						DoProgress(Size, l, ref cancel);
					}
				}
				finally{
					SBUtils.__Global.ReleaseArray(ref buf);
				}
				
				DoProgress(Size, Size, ref cancel);
				if (cancel)
					Close(true);
			}
		}
		
		/// <summary>
		/// Waits until the buffer holds a complete unit and returns its length without consuming
		/// it. With BufferSize 0 the unit is one line including CRLF; otherwise it is exactly
		/// BufferSize bytes, which must fit in the buffer.
		/// </summary>
		protected internal int ReceiveBinary(int BufferSize){
			int ret = 0;
			int i = 0;
			
			while (true){
				if (BufferSize == 0){
					if (FBufferLast - FBufferFirst >= 2){
						i = __Global.CRLFPos(FBuffer, FBufferFirst, FBufferLast - FBufferFirst);
						if (i >= 0){
							// CRLFPos gives the absolute position of the CR. With FBufferFirst 4
							// and the CR at 10, the line takes 8 bytes, 4 through 11.
							ret = i - FBufferFirst + 2;
							break;
						}
					}
				}
				else
					if (FBufferLast - FBufferFirst >= BufferSize){
						ret = BufferSize;
						break;
					}
				
				// A buffer that is full from offset 0 with no complete unit can never finish, so
				// the reply is rejected rather than looping forever.
				if ((FBufferLast == ((FBuffer == null) ? 0 : FBuffer.Length)) && (FBufferFirst == 0))
					throw new EElIMAPError(92170, "Server response contains too long line");
				
				// Consumed bytes at the front are moved away only when fewer than 10 bytes remain
				// free at the end, which keeps copying rare.
				if ((((FBuffer == null) ? 0 : FBuffer.Length) - FBufferLast < 10) && (FBufferFirst > 0)){
					SBUtils.__Global.SBMove(FBuffer, FBufferFirst, FBuffer, 0, FBufferLast - FBufferFirst);
					FBufferLast -= FBufferFirst;
					FBufferFirst = 0;
				}
				
				i = ((FBuffer == null) ? 0 : FBuffer.Length) - FBufferLast;
				i = ReceiveData(FBuffer, FBufferLast, i, false);
				FBufferLast += i;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Consumes exactly BufferSize raw bytes, CRLF included, as a string; ProcessLiteral uses
		/// this to read literal data held in memory.
		/// </summary>
		protected internal string ReceiveBuffer(int BufferSize){
			int l = ReceiveBinary(BufferSize);
			string line = SBUtils.__Global.StringOfBytes(FBuffer, FBufferFirst, l);
			DoLog(TSBIMAPLogDirection.imapReceived, line);
			FBufferFirst += l;
			return line;
		}
		
		/// <summary>
		/// Copies a literal of Size bytes into the stream. It first drains bytes already buffered,
		/// then reads at most the remaining count into the buffer, so bytes of the following line
		/// stay in the buffer for ReceiveLine.
		/// </summary>
		protected internal void ReceiveStream(System.IO.Stream Stream, int Size){
			if (Size > 0){
				int progressTotal;
				bool cancel = false;
				progressTotal = Size;
				DoProgress(progressTotal, 0, ref cancel);
				
				int l;
				while ((Size > 0) && (!cancel)){
					l = FBufferLast - FBufferFirst;
					if (l > 0){
						if (l > Size)
							l = Size;
						
						SBStreams.__Global.StreamWrite(Stream, FBuffer, FBufferFirst, l);
						FBufferFirst += l;
						
						// Once the buffer is drained, both indices are reset so the next read has
						// the whole buffer to use.
						if (FBufferFirst >= FBufferLast){
							FBufferLast = 0;
							FBufferFirst = 0;
						}
						
						Size -= l;
					}
					
					if (Size <= 0)
						break;
					
					l = ((FBuffer == null) ? 0 : FBuffer.Length) - FBufferLast;
					if (l > Size)
						l = Size;
					
					l = ReceiveData(FBuffer, FBufferLast, l, false);
					FBufferLast += l;
					
					DoProgress(progressTotal, progressTotal - Size, ref cancel);
				}
				
				DoProgress(progressTotal, progressTotal, ref cancel);
				if (cancel)
					Close(true);
			}
		}
		
		/// <summary>
		/// Consumes one line and returns it without CRLF. Both indices are reset to 0 when nothing
		/// unread remains.
		/// </summary>
		protected internal string ReceiveLine(){
			int l = ReceiveBinary(0);
			string line = SBUtils.__Global.StringOfBytes(FBuffer, FBufferFirst, l - 2);
			DoLog(TSBIMAPLogDirection.imapReceived, line);
			FBufferFirst += l;
			if (FBufferFirst == FBufferLast){
				FBufferFirst = 0;
				FBufferLast = 0;
			}
			
			return line;
		}
		
		protected internal TSBIMAPToken ReceiveResponse(){
			return ReceiveResponse(null, false);
		}
		
		protected internal TSBIMAPToken ReceiveResponse(bool ReturnContinue){
			return ReceiveResponse(null, ReturnContinue);
		}
		
		protected internal TSBIMAPToken ReceiveResponse(TElIMAPIdleUpdate Update){
			return ReceiveResponse(Update, false);
		}
		
		/// <summary>
		/// Reads reply lines until one that ends the current exchange. It returns on the tagged OK;
		/// it also returns early on continuation, NO, BAD or BYE during login, on the untagged data
		/// an idle update waits for, or on a continuation when ReturnContinue is set. Other
		/// untagged lines only update state, and a final NO, BAD or BYE outside those cases throws.
		/// The receive lock keeps the idle thread and command calls from reading the socket at the
		/// same time.
		/// </summary>
		protected internal TSBIMAPToken ReceiveResponse(TElIMAPIdleUpdate Update, bool ReturnContinue){
			TSBIMAPToken ret = TSBIMAPToken.imapUnknownToken;
			string line;
			TElIMAPLiteralContext literal;
			
			FReceiveLock.Acquire();
			FIdleUpdate = Update;
			try{
				while (true){
					line = ReceiveLine();
					
					// Every valid reply has a tag or "*" or "+" followed by a space, so an empty
					// line or one that begins with a space is rejected.
					if (SBStrUtils.__Global.StringIsEmpty(line) || (SBStrUtils.__Global.StringIndexOf(line, ' ') <= 0))
						throw new EElIMAPError(92167, "Invalid format of server reply: %s", line);
					
					literal = null;
					// The check on line only decides whether to start splicing. Afterwards
					// ProcessLiteral re-examines literal.Line: after each literal the next
					// physical line is appended, and the loop ends once the accumulated line no
					// longer ends in a literal marker.
					while (line[((line == null) ? 0 : line.Length) - 1] == '}'){
						if (literal == null)
							literal = new TElIMAPLiteralContext(line);
						
						ProcessLiteral(literal);
						if (literal.IsLiteral)
							literal.Line += ReceiveLine();
						else{
							line = literal.Line;
							literal = null;
							break;
						}
					}
					
					FParser.Source = line;
					// ParseResponse reads from FParser, which is left positioned after the parsed
					// part so that LoginSASL can take the continuation text from it.
					FLastToken = ParseResponse();
					
					if (FLastToken == TSBIMAPToken.imapOkFinalToken){
						ret = FLastToken;
						break;
					}
					
					if (FAuthInProgress && ((FLastToken == TSBIMAPToken.imapContinueToken) || (FLastToken == TSBIMAPToken.imapNoFinalToken) || (FLastToken == TSBIMAPToken.imapBadFinalToken) || (FLastToken == TSBIMAPToken.imapByeToken))){
						ret = FLastToken;
						break;
					}
					
					// In idle mode these tokens are returned so the caller can pass the collected
					// update on; any other untagged data keeps the loop reading.
					if ((Update != null) && ((FLastToken == TSBIMAPToken.imapContinueToken) || (FLastToken == TSBIMAPToken.imapFetchToken) || (FLastToken == TSBIMAPToken.imapExistsToken) || (FLastToken == TSBIMAPToken.imapExpungeToken))){
						ret = FLastToken;
						break;
					}
					
					if (ReturnContinue && (FLastToken == TSBIMAPToken.imapContinueToken)){
						ret = FLastToken;
						break;
					}
					
					// Only tagged completions of the current command become NoFinal or BadFinal,
					// so an untagged NO or BAD just continues the loop, while any BYE ends it with
					// an error.
					if (FLastToken == TSBIMAPToken.imapNoFinalToken)
						throw new EElIMAPError(92166, "Server has reported operational error: %s", FServerResponse);
					if ((FLastToken == TSBIMAPToken.imapBadFinalToken) || (FLastToken == TSBIMAPToken.imapByeToken))
						throw new EElIMAPError(92167, "Server has reported the error: %s", FServerResponse);
				}
			}
			finally{
				FIdleUpdate = null;
				FReceiveLock.Release();
			}
			
			return ret;
		}
		
		/// <summary>
		/// Checks whether the accumulated line ends in a literal marker such as "{5}". If
		/// FLiteralStream is null, it reads those bytes and replaces the marker with them as a
		/// quoted string, so `BODY[] {5}` followed by hello becomes `BODY[] "hello"`. If a stream
		/// is set, the bytes go to the stream and the marker stays in the line.
		/// </summary>
		protected internal void ProcessLiteral(TElIMAPLiteralContext Literal){
			bool lenZero;
			int len, p;
			string s = Literal.Line;
			Literal.IsLiteral = false;
			
			// The marker ends the line, also where no space stands before it, as in "(({7}".
			p = Math.Max(SBStrUtils.__Global.StringLastIndexOf(s, '{'), 0);
			// When the line has no "{", p is 0 and the whole line is tested as a marker.
			string token = SBStrUtils.__Global.StringSubstring(s, p, ((s == null) ? 0 : s.Length) - p);
			
			if (!SBStrUtils.__Global.StringIsEmpty(token)){
				len = SBIMAPUtils.__Global.IsLiteralToken(token);
				if (len >= 0){
					Literal.IsLiteral = true;
					// A marker of length 0 is still treated as a literal, but no bytes are read
					// and an empty quoted string is spliced in.
					lenZero = FLiteralStream == null;
					if (lenZero){
						string l = (len > 0) ? ReceiveBuffer(len) : String.Empty;
						
						s = SBStrUtils.__Global.StringRemove(s, p, token.Length) + SBIMAPUtils.__Global.QuoteString(l, '\"');
					}
					else
						ReceiveStream(FLiteralStream, len);
				}
			}
			
			Literal.Line = s;
		}
		
		/// <summary>
		/// Classifies one reply line. "*" lines carry either a message number followed by RECENT,
		/// EXISTS, FETCH or EXPUNGE, or a status word for ParseSection. "+" is a continuation. A
		/// numeric tag is followed by a status word. OK, NO and BAD become final tokens only when
		/// the line completes the last command.
		/// </summary>
		protected internal TSBIMAPToken ParseResponse(){
			string t;
			int n;
			bool tag = false;
			TSBIMAPToken ret = TSBIMAPToken.imapUnknownToken;
			
			t = FParser.NextToken();
			n = SBStrUtils.__Global.StrToIntDef(t, -1);
			
			if (SBStrUtils.__Global.StringEquals(t, "*")){
				t = FParser.NextToken();
				n = SBStrUtils.__Global.StrToIntDef(t, -1);
				
				// A number after "*" means message data, such as "* 12 EXISTS", whose value
				// updates the current box state or goes to ParseFetch.
				if (n != -1){
					t = FParser.NextToken();
					if (SBStrUtils.__Global.StringEquals(t, "RECENT", true)){
						ret = TSBIMAPToken.imapRecentToken;
						FCommandBoxState.RecentMessages = n;
					}
					else if (SBStrUtils.__Global.StringEquals(t, "EXISTS", true)){
						ret = TSBIMAPToken.imapExistsToken;
						FCommandBoxState.TotalMessages = n;
					}
					else if (SBStrUtils.__Global.StringEquals(t, "FETCH", true)){
						ret = TSBIMAPToken.imapFetchToken;
						ParseFetch(n, FParser, ret);
					}
					else if (SBStrUtils.__Global.StringEquals(t, "EXPUNGE", true)){
						ret = TSBIMAPToken.imapExpungeToken;
						ParseFetch(n, FParser, ret);
					}
				}
				else{
					ret = ParseSection(FParser);
					// An untagged status counts as a completion only while no tagged command has
					// been sent since Open or Close reset FLastTag.
					tag = SBStrUtils.__Global.StringIsEmpty(FLastTag);
				}
			}
			else{
				if (SBStrUtils.__Global.StringEquals(t, "+"))
					ret = TSBIMAPToken.imapContinueToken;
				else
					if (n != -1){
						// Moves past the tag so that ParseSection sees the status word as its
						// current token.
						FParser.NextToken();
						ret = ParseSection(FParser);
						tag = SBStrUtils.__Global.StringEquals(t, FLastTag);
					}
			}
			
			if (tag){
				if (ret == TSBIMAPToken.imapOkToken)
					ret = TSBIMAPToken.imapOkFinalToken;
				else if (ret == TSBIMAPToken.imapNoToken)
					ret = TSBIMAPToken.imapNoFinalToken;
				else if (ret == TSBIMAPToken.imapBadToken)
					ret = TSBIMAPToken.imapBadFinalToken;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Maps the parser's current word to a token and stores any value it carries in the current
		/// box state, capability list, mailbox list or result objects. For OK, NO, BAD and BYE, it
		/// also parses an optional bracketed response code with a nested parser, so codes such as
		/// UIDNEXT or APPENDUID take effect, and it stores the remaining text in FServerResponse
		/// for error messages.
		/// </summary>
		protected internal TSBIMAPToken ParseSection(SBIMAPUtils.TElIMAPParser Parser){
			SBIMAPUtils.TElIMAPParser p;
			string token;
			TSBIMAPToken ret = TSBIMAPToken.imapUnknownToken;
			
			token = Parser.CurrentToken;
			if (SBStrUtils.__Global.StringEquals(token, "OK", true))
				ret = TSBIMAPToken.imapOkToken;
			else if (SBStrUtils.__Global.StringEquals(token, "NO", true))
				ret = TSBIMAPToken.imapNoToken;
			else if (SBStrUtils.__Global.StringEquals(token, "BAD", true))
				ret = TSBIMAPToken.imapBadToken;
			else if (SBStrUtils.__Global.StringEquals(token, "BYE", true))
				ret = TSBIMAPToken.imapByeToken;
			else if (SBStrUtils.__Global.StringEquals(token, "PREAUTH", true)){
				ret = TSBIMAPToken.imapPreAuthToken;
				// A PREAUTH reply means the server has already authenticated the session.
				FState = TSBIMAPState.imapAuthenticated;
			}
			else if (SBStrUtils.__Global.StringEquals(token, "CAPABILITY", true)){
				ret = TSBIMAPToken.imapCapabilityToken;
				ParseCapabilities(Parser);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "LIST", true)){
				ret = TSBIMAPToken.imapListToken;
				ParseListItem(Parser);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "LSUB", true)){
				ret = TSBIMAPToken.imapLSubToken;
				ParseListItem(Parser);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "FLAGS", true)){
				ret = TSBIMAPToken.imapFlagsToken;
				FCommandBoxState.Flags = ParseFlags(Parser, true);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "PERMANENTFLAGS", true)){
				ret = TSBIMAPToken.imapPermanentFlagsToken;
				FCommandBoxState.PermanentFlags = ParseFlags(Parser, true);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "UIDNEXT", true)){
				ret = TSBIMAPToken.imapUidNextToken;
				FCommandBoxState.NextUID = ParseNumber(Parser, 0);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "UIDNOTSTICKY", true)){
				ret = TSBIMAPToken.imapUidNotSticky;
				FCommandBoxState.UIDNotSticky = true;
			}
			else if (SBStrUtils.__Global.StringEquals(token, "UIDVALIDITY", true)){
				ret = TSBIMAPToken.imapUidValidToken;
				FCommandBoxState.UIDValidity = ParseNumber(Parser, 0);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "UNSEEN", true)){
				ret = TSBIMAPToken.imapUnseenToken;
				FCommandBoxState.UnseenMessages = ParseNumber(Parser, 0);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "READ-WRITE", true)){
				ret = TSBIMAPToken.imapReadWriteToken;
				FCommandBoxState.ReadWrite = true;
			}
			else if (SBStrUtils.__Global.StringEquals(token, "READ-ONLY", true)){
				ret = TSBIMAPToken.imapReadOnlyToken;
				FCommandBoxState.ReadWrite = false;
			}
			else if (SBStrUtils.__Global.StringEquals(token, "STATUS", true)){
				ret = TSBIMAPToken.imapStatusToken;
				ParseStatus(Parser);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "SEARCH", true)){
				ret = TSBIMAPToken.imapSearchToken;
				ParseSearch(Parser);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "TRYCREATE", true))
				ret = TSBIMAPToken.imapTrycreateToken;
			else if (SBStrUtils.__Global.StringEquals(token, "APPENDUID", true)){
				ret = TSBIMAPToken.imapAppendUidToken;
				ParseAppendUID(Parser);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "COPYUID", true)){
				ret = TSBIMAPToken.imapCopyUidToken;
				ParseCopyUID(Parser);
			}
			else if (SBStrUtils.__Global.StringEquals(token, "ALERT", true))
				ret = TSBIMAPToken.imapAlertToken;
			
			if ((ret == TSBIMAPToken.imapOkToken) || (ret == TSBIMAPToken.imapNoToken) || (ret == TSBIMAPToken.imapBadToken) || (ret == TSBIMAPToken.imapByeToken)){
				token = Parser.NextToken();
				if (Parser.IsSection){
					p = new SBIMAPUtils.TElIMAPParser(token);
					try{
						p.NextToken();
						if (ParseSection(p) == TSBIMAPToken.imapUnknownToken)
							token = Parser.GetRemainderString();
					}
					finally{
						p = null;
						SBUtils.__Global.ReleaseString(ref token);
					}
				}
				
				// When the token after the status word is not a section, it is joined back in
				// front of the remainder, so the stored text keeps its first word.
				SBUtils.__Global.ReleaseString(ref FServerResponse);
				if (SBStrUtils.__Global.StringIsEmpty(token))
					FServerResponse = Parser.GetRemainderString();
				else
					FServerResponse = token + " " + Parser.GetRemainderString();
			}
			
			return ret;
		}
		
		protected internal void InternalGetCapabilities(){
			ExecuteQuery("CAPABILITY");
		}
		
		/// <summary>
		/// Clears the advertised capabilities and SASL mechanisms; the priority table is kept, so
		/// user settings survive a new CAPABILITY reply.
		/// </summary>
		protected internal void ClearCapabilities(){
			FCapabilities.Clear();
			FSASLMechanisms.Clear();
		}
		
		/// <summary>
		/// Raises OnCapability for each entry before storing it. An entry like "AUTH=PLAIN" also
		/// adds "PLAIN" to the mechanism list, starting after the five-character prefix.
		/// </summary>
		protected internal void DoCapability(string Info){
			if (FOnCapability != null)
				FOnCapability(this, Info);
			
			FCapabilities.Add(Info);
			if (SBStrUtils.__Global.StringStartsWith(Info, "AUTH=", true)){
				FSASLMechanisms.Add(SBStrUtils.__Global.StringSubstring(Info, 5));
				FSASLSupported = true;
			}
		}
		
		/// <summary>
		/// A mechanism counts as enabled only if SASL was advertised, the server listed the name,
		/// and its priority is above 0.
		/// </summary>
		protected internal bool GetSASLMechanism(string Name){
			return FSASLSupported && (FSASLMechanisms.IndexOf(Name) >= 0) && (SBStrUtils.__Global.StrToIntDef(FSASLPriorities.Value(Name), 0) > 0);
		}
		
		protected internal int GetSASLMechanismPriority(string Name){
			return SBStrUtils.__Global.StrToIntDef(FSASLPriorities.Value(Name), 0);
		}
		
		protected internal void SetSASLMechanism(string Name, bool Value){
			if (Value)
				SetSASLMechanismPriority(Name, 1);
			else
				SetSASLMechanismPriority(Name, 0);
		}
		
		/// <summary>
		/// Removes any existing entry for Name, then inserts the new one before the first entry
		/// with a higher priority, which keeps the list in ascending order. For example, with A=1
		/// and B=3 present, setting C to 2 puts it between them.
		/// </summary>
		protected internal void SetSASLMechanismPriority(string Name, int Value){
			int idx;
			int cPr;
			
			idx = FSASLPriorities.IndexOfName(Name);
			if (idx >= 0)
				FSASLPriorities.RemoveAt(idx);
			
			idx = 0;
			while (idx < FSASLPriorities.Count){
				cPr = SBStrUtils.__Global.StrToIntDef(FSASLPriorities.Value(idx), 0);
				if (cPr > Value)
					break;
				
				idx++;
			}
			
			FSASLPriorities.Insert(idx, Name + "=" + SBStrUtils.__Global.IntToStr(Value));
		}
		
		/// <summary>
		/// Gives each advertised mechanism that has no user-set priority the value Count - i. With
		/// three mechanisms listed, the first gets 3 and the last gets 1, so the server's order is
		/// preferred.
		/// </summary>
		protected internal void UpdateSASLPriorities(){
			if (FSASLSupported){
				int i;
				for (i = 0; i < FSASLMechanisms.Count; i++){
					if (FSASLPriorities.IndexOfName(FSASLMechanisms.get_Strings(i)) < 0)
						SetSASLMechanismPriority(FSASLMechanisms.get_Strings(i), FSASLMechanisms.Count - i);
				}
			}
		}
		
		/// <summary>
		/// Reads the next token as an integer; DefValue is returned when the token is not numeric.
		/// </summary>
		protected internal int ParseNumber(SBIMAPUtils.TElIMAPParser Parser, int DefValue){
			string s = Parser.NextToken();
			return SBStrUtils.__Global.StrToIntDef(s, DefValue);
		}
		
		/// <summary>
		/// Rebuilds the capability list from the rest of the line, then derives the IDLE,
		/// LOGINDISABLED and SASL-IR flags. The list is sorted and compares without case, so these
		/// lookups ignore the server's casing.
		/// </summary>
		protected internal void ParseCapabilities(SBIMAPUtils.TElIMAPParser Parser){
			string t;
			ClearCapabilities();
			
			while (Parser.HasMoreTokens()){
				t = Parser.NextToken();
				DoCapability(t);
			}
			
			FIdleSupported = FCapabilities.IndexOf("IDLE") >= 0;
			FLoginDisabled = FCapabilities.IndexOf("LOGINDISABLED") >= 0;
			FSASL_IR = FCapabilities.IndexOf("SASL-IR") >= 0;
			UpdateSASLPriorities();
		}
		
		/// <summary>
		/// Parses a LIST or LSUB entry: a parenthesised attribute list turned into bit flags, then
		/// two tokens decoded from modified UTF-7. In IMAP these two tokens are the hierarchy
		/// delimiter and the mailbox name, in that order.
		/// </summary>
		protected internal void ParseListItem(SBIMAPUtils.TElIMAPParser Parser){
			string t, name, mb;
			SBIMAPUtils.TElIMAPParser p;
			short flags;
			name = null;
			mb = null;
			flags = 0;
			
			t = Parser.NextToken();
			if (!SBStrUtils.__Global.StringIsEmpty(t) && Parser.IsParenthesized){
				p = new SBIMAPUtils.TElIMAPParser(t);
				while (p.HasMoreTokens()){
					t = p.NextToken();
					
					// Attribute bits: NoSelect 1, NoInferiors 2, Marked 4, UnMarked 8, HasChildren
					// 16, HasNoChildren 32; unknown attributes are ignored.
					if (SBStrUtils.__Global.StringEquals(t, "\\NoSelect", true))
						flags = (short) (flags | 1);
					else if (SBStrUtils.__Global.StringEquals(t, "\\NoInferiors", true))
						flags = (short) (flags | 2);
					else if (SBStrUtils.__Global.StringEquals(t, "\\Marked", true))
						flags = (short) (flags | 4);
					else if (SBStrUtils.__Global.StringEquals(t, "\\UnMarked", true))
						flags = (short) (flags | 8);
					else if (SBStrUtils.__Global.StringEquals(t, "\\HasChildren", true))
						flags = (short) (flags | 16);
					else if (SBStrUtils.__Global.StringEquals(t, "\\HasNoChildren", true))
						flags = (short) (flags | 32);
				}
				p = null;
			}
			
			t = Parser.NextToken();
			FFromUTF7.ConvertToUnicode(SBUtils.__Global.AnsiStringOfString(t), ref name, 0);
			
			t = Parser.NextToken();
			FFromUTF7.ConvertToUnicode(SBUtils.__Global.AnsiStringOfString(t), ref mb, 0);
			
			// Outside InternalList, FCurrBoxesList is null and entries go only to FMailBoxesList.
			// During InternalList they go to the caller's list and also to FMailBoxesList, unless
			// the two are the same object.
			if (FCurrBoxesList != null)
				FCurrBoxesList.Add(new TElIMAPMailBoxInfo(flags, name, mb));
			if (FCurrBoxesList != FMailBoxesList)
				FMailBoxesList.Add(new TElIMAPMailBoxInfo(flags, name, mb));
		}
		
		/// <summary>
		/// With Parenthesized true, the next token is converted whatever its form; otherwise it
		/// must be a parenthesised group, or the result is 0.
		/// </summary>
		protected internal short ParseFlags(SBIMAPUtils.TElIMAPParser Parser, bool Parenthesized){
			string t;
			short ret = 0;
			
			t = Parser.NextToken();
			if (!SBStrUtils.__Global.StringIsEmpty(t) && (Parenthesized || Parser.IsParenthesized))
				ret = StringToMessageFlags(t);
			
			return ret;
		}
		
		/// <summary>
		/// Skips the mailbox name token, then reads the parenthesised name/value pairs into the
		/// current box state. An unrecognised name does not consume its value; that value is then
		/// read as a name that matches nothing and is skipped.
		/// </summary>
		protected internal void ParseStatus(SBIMAPUtils.TElIMAPParser Parser){
			SBIMAPUtils.TElIMAPParser p;
			string t;
			
			t = Parser.NextToken();
			if (SBStrUtils.__Global.StringIsEmpty(t))
				return;
			
			t = Parser.NextToken();
			if (SBStrUtils.__Global.StringIsEmpty(t) || !Parser.IsParenthesized)
				return;
			
			p = new SBIMAPUtils.TElIMAPParser(t);
			try{
				while (p.HasMoreTokens()){
					t = p.NextToken();
					if (SBStrUtils.__Global.StringEquals(t, "MESSAGES", true))
						FCommandBoxState.TotalMessages = ParseNumber(p, 0);
					else if (SBStrUtils.__Global.StringEquals(t, "UNSEEN", true))
						FCommandBoxState.UnseenMessages = ParseNumber(p, 0);
					else if (SBStrUtils.__Global.StringEquals(t, "RECENT", true))
						FCommandBoxState.RecentMessages = ParseNumber(p, 0);
					else if (SBStrUtils.__Global.StringEquals(t, "UIDNEXT", true))
						FCommandBoxState.NextUID = ParseNumber(p, 0);
					else if (SBStrUtils.__Global.StringEquals(t, "UIDVALIDITY", true))
						FCommandBoxState.UIDValidity = ParseNumber(p, 0);
				}
			}
			finally{
				p = null;
			}
		}
		
		/// <summary>
		/// Records one message's FETCH data as a response line, or an EXPUNGE with no items. If no
		/// command collector is set, the data goes to the idle update's changed or expunged list.
		/// With neither target present, the data is dropped.
		/// </summary>
		protected internal void ParseFetch(int Number, SBIMAPUtils.TElIMAPParser Parser, TSBIMAPToken Token){
			TElIMAPFetchResponse fr = FFetchResponse;
			if ((fr == null) && (FIdleUpdate != null)){
				if (Token == TSBIMAPToken.imapFetchToken)
					fr = FIdleUpdate.ChangedMessages;
				else if (Token == TSBIMAPToken.imapExpungeToken)
					fr = FIdleUpdate.ExpungedMessages;
			}
			
			if (fr != null){
				string t, r;
				TElIMAPFetchResponseLine l;
				SBIMAPUtils.TElIMAPParser p;
				
				l = new TElIMAPFetchResponseLine(Number);
				t = Parser.NextToken();
				
				if (!SBStrUtils.__Global.StringIsEmpty(t) && Parser.IsParenthesized){
					p = new SBIMAPUtils.TElIMAPParser(t);
					try{
						while (p.HasMoreTokens()){
							t = p.NextToken();
							
							// NextToken has already unescaped a quoted value.
							r = p.NextToken();
							
							// Items are read as name/value pairs; when a name repeats, only the
							// first value is kept.
							if (l.GetByName(t) == null)
								l.Add(new TElIMAPFetchResponseItem(t, r));
						}
					}
					finally{
						p = null;
					}
				}
				
				fr.Add(l);
			}
		}
		
		/// <summary>
		/// Every numeric token of a SEARCH reply becomes an ID-only line in the collector that
		/// Search set; other tokens are ignored.
		/// </summary>
		protected internal void ParseSearch(SBIMAPUtils.TElIMAPParser Parser){
			while (Parser.HasMoreTokens()){
				string n = Parser.NextToken();
				int i = SBStrUtils.__Global.StrToIntDef(n, -1);
				if ((i != -1) && (FFetchResponse != null))
					FFetchResponse.Add(new TElIMAPFetchResponseLine(i));
			}
		}
		
		/// <summary>
		/// Expands a UID set into the response's ID list. For "5:7,9" the colon saves 5, the comma
		/// adds 5, 6 and 7, and the end of input adds 9. Parsing stops at a space or the end of
		/// input, and a part that is not a positive number adds nothing, so the range is dropped
		/// when its end is "*".
		/// </summary>
		protected internal void ParseMessageSet(string Value, TElIMAPFetchResponse FetchResponse){
			FetchResponse.Clear();
			FetchResponse.FUID = true;
			int i;
			int y;
			int TokenType = 0;
			int LastTokenPos;
			int s = 0;
			i = 0;
			LastTokenPos = i;
			while (TokenType != 3){
				if ((i >= ((Value == null) ? 0 : Value.Length)) || (Value[i] == ' '))
					TokenType = 3;
				else if (Value[i] == ':')
					TokenType = 2;
				else if (Value[i] == ',')
					TokenType = 1;
				else
					TokenType = 0;
				
				if (TokenType != 0){
					y = SBStrUtils.__Global.StrToIntDef(SBStrUtils.__Global.StringSubstring(Value, LastTokenPos, i - LastTokenPos), -1);
					if (y > 0){
						if (TokenType == 2)
							s = y;
						else if (s > 0){
							while (s <= y){
								FetchResponse.AddID(s);
								s++;
							}
							
							s = 0;
						}
						else
							FetchResponse.AddID(y);
					}
					
					LastTokenPos = i + 1;
				}
				
				i++;
			}
		}
		
		/// <summary>
		/// Handles the APPENDUID response code: UID validity first, applied only when positive,
		/// then the set of UIDs given to the appended message.
		/// </summary>
		protected internal void ParseAppendUID(SBIMAPUtils.TElIMAPParser Parser){
			string temp;
			
			FAppendResult.Clear();
			temp = Parser.NextToken();
			int uidValidity = SBStrUtils.__Global.StrToIntDef(temp, -1);
			if (uidValidity > 0)
				FAppendResult.UIDValidity = uidValidity;
			temp = Parser.NextToken();
			ParseMessageSet(temp, FAppendResult.UIDs);
		}
		
		/// <summary>
		/// Handles the COPYUID response code: UID validity, then the source and destination UID
		/// sets, with the same parsing as APPENDUID.
		/// </summary>
		protected internal void ParseCopyUID(SBIMAPUtils.TElIMAPParser Parser){
			string temp;
			
			FCopyResult.Clear();
			temp = Parser.NextToken();
			int uidValidity = SBStrUtils.__Global.StrToIntDef(temp, -1);
			if (uidValidity > 0)
				FCopyResult.UIDValidity = uidValidity;
			temp = Parser.NextToken();
			ParseMessageSet(temp, FCopyResult.SourceUIDs);
			temp = Parser.NextToken();
			ParseMessageSet(temp, FCopyResult.DestinationUIDs);
		}
		
		/// <summary>
		/// Assembles the message into a new memory stream and rewinds it for sending; a nonzero
		/// assembly result is raised as a MIME error.
		/// </summary>
		protected internal ms GetStreamFromMessage(SBMIME.TElMessage Message){
			int err;
			ms ret = new ms();
			try{
				err = Message.AssembleMessage(ret);
				if (err != 0)
					throw new SBMIME.EElMIMEError(161794, err, "Mail message assembly failed", err);
				
				ret.Position = 0;
			} catch (Exception){
				ret = null;
				
				throw;
			}
			
			return ret;
		}
		
		protected internal ms GetStreamFromSimpleMessage(SBSimpleMIME.TElSimpleMIMEMessage Message){
			ms ret = new ms();
			try{
				Message.AssembleMessage(ret);
				
				ret.Position = 0;
			} catch (Exception){
				ret = null;
				
				throw;
			}
			
			return ret;
		}
		
		/// <summary>
		/// IDLE must be stopped before a tagged command can be sent and is resumed afterwards;
		/// TryIdle does nothing unless the server advertised IDLE.
		/// </summary>
		protected internal TSBIMAPToken ExecuteQueryLog(string Command, string LogCommand){
			TSBIMAPToken ret;
			TryIdle(false, true, true);
			SendCommand(Command, LogCommand, true);
			ret = ReceiveResponse();
			TryIdle(true, true, true);
			
			return ret;
		}
		
		protected internal TSBIMAPToken ExecuteQuery(string Command){
			return ExecuteQueryLog(Command, Command);
		}
		
		/// <summary>
		/// Sends a line without a tag and without touching IDLE; SASL exchanges use it for their
		/// response lines, which continue a command already running.
		/// </summary>
		protected internal TSBIMAPToken ExecuteQueryUntagged(string Command){
			SendCommand(Command, Command, false);
			return ReceiveResponse();
		}
		
		/// <summary>
		/// After STARTTLS succeeds and TLS is negotiated, capabilities are requested again, since a
		/// server may advertise a different set over TLS, for example removing LOGINDISABLED.
		/// </summary>
		protected internal void EstablishSSLSession(){
			CheckState(TSBIMAPState.imapNotAuthenticated);
			ExecuteQuery("STARTTLS");
			StartTLS();
			
			InternalGetCapabilities();
		}
		
		/// <summary>
		/// The log copy replaces the password with asterisks. Because FAuthInProgress is set, a NO
		/// or BAD reply comes back as a token, and ReportError decides whether that becomes an
		/// exception.
		/// </summary>
		protected internal void LoginPlain(bool ReportError){
			TSBIMAPToken lr;
			FAuthInProgress = true;
			try{
				lr = ExecuteQueryLog("LOGIN " + SBIMAPUtils.__Global.QuoteStringIfNeed(FUsername) + " " + SBIMAPUtils.__Global.QuoteStringIfNeed(FPassword), "LOGIN " + FUsername + " ********");
			}
			finally{
				FAuthInProgress = false;
			}
			
			if (lr != TSBIMAPToken.imapOkFinalToken){
				if (ReportError)
					throw new EElIMAPError(92174, "Authorization failed. %sServer says: %s", "", FServerResponse);
			}
			else
				FState = TSBIMAPState.imapAuthenticated;
		}
		
		/// <summary>
		/// Offers every mechanism with a priority above 0, highest first, to the SASL client
		/// factory, then runs the AUTHENTICATE exchange. Success needs both the SASL client
		/// reporting completion and a tagged OK. ReportError is false when plain LOGIN remains as a
		/// fallback.
		/// </summary>
		protected internal void LoginSASL(bool ReportError){
			string[] mechs = null;
			TSBIMAPToken ir;
			string cmd;
			string err;
			bool trycomp;
			bool unsupported;
			SBSASL.TElSASLClient sasl;
			int pri, smpri;
			int j;
			byte[] outp = null;
			byte[] inp = null;
			unsupported = false;
			err = SBStrUtils.__Global.EmptyString;
			SBUtils.__Global.SetLength(ref mechs, 0);
			FAuthInProgress = true;
			try{
				// The priority list is ascending, so walking back from the end gives the highest
				// priorities first, and the first priority of 0 or less ends the walk. For A=3,
				// B=1, C=0 the offered list is A, B.
				pri = FSASLPriorities.Count - 1;
				while (pri >= 0){
					smpri = SBStrUtils.__Global.StrToIntDef(FSASLPriorities.Value(pri), 0);
					if (smpri > 0){
						j = ((mechs == null) ? 0 : mechs.Length);
						SBUtils.__Global.SetLength(ref mechs, j + 1);
						mechs[j] = FSASLPriorities.Name(pri);
					}
					else
						break;
					pri--;
				}
				
				if (((mechs == null) ? 0 : mechs.Length) > 0){
					sasl = SBSASL.__Global.CreateSASLClient(mechs);
					if (sasl != null){
						try{
							sasl.set_Value("UserName", Username);
							sasl.set_Value("Password", Password);
							sasl.set_Value("AuthID", Username);
							sasl.set_Value("AccessToken", Password);
							SBUtils.__Global.SetLength(ref inp, 0);
							SBUtils.__Global.SetLength(ref outp, 0);
							// The first call, with empty input, produces the initial response;
							// mechanisms that need the server to speak first return nothing.
							sasl.ProcessChallenge(inp, out outp);
							
							trycomp = ((outp == null) ? 0 : outp.Length) > 0;
							
							cmd = "AUTHENTICATE " + sasl.MechanismName;
							// With SASL-IR the initial response goes on the command line itself in
							// base64. Otherwise it is sent after the server's first continuation.
							if (trycomp && FSASL_IR){
								cmd += " " + SBEncoding.__Global.Base64EncodeArray(outp, false);
								trycomp = false;
							}
							
							if (trycomp){
								ir = ExecuteQuery(cmd);
								if (ir == TSBIMAPToken.imapContinueToken)
									ir = ExecuteQueryUntagged(SBEncoding.__Global.Base64EncodeArray(outp, false));
							}
							else
								ir = ExecuteQuery(cmd);
							SBUtils.__Global.ReleaseArray(ref outp);
							while (ir == TSBIMAPToken.imapContinueToken){
								// After a continuation, FParser still holds the rest of the "+"
								// line, so the next token is the base64 challenge.
								inp = SBEncoding.__Global.Base64DecodeArray(FParser.NextToken());
								try{
									sasl.ProcessChallenge(inp, out outp);
									ir = ExecuteQueryUntagged(SBEncoding.__Global.Base64EncodeArray(outp, false));
								} catch (Exception e){
									err = e.Message;
									// If the SASL client fails on a challenge, its message is kept
									// for the error text, an empty line is sent in answer, and the
									// exchange stops.
									ExecuteQueryUntagged(SBStrUtils.__Global.EmptyString);
									break;
								}
							}
							
							if (sasl.Complete && (ir == TSBIMAPToken.imapOkFinalToken))
								FState = TSBIMAPState.imapAuthenticated;
							else if (ReportError){
								if (!SBStrUtils.__Global.StringIsEmpty(err))
									err = String.Format(SBUtils.__Global.UnifyFormatString("Protocol %s error: %s. "), sasl.MechanismName, err);
								
								throw new EElIMAPError(92174, "Authorization failed. %sServer says: %s", err, FServerResponse);
							}
						}
						finally{
							sasl = null;
						}
					}
					else
						unsupported = true;
				}
				else
					unsupported = true;
				
				if (unsupported && ReportError)
					throw new EElIMAPError(92173, "No SASL mechanisms supported by both the client and the server");
			}
			finally{
				FAuthInProgress = false;
			}
		}
		
		/// <summary>
		/// Names are converted to modified UTF-7 and quoted when needed. FCurrBoxesList points at
		/// the caller's list only while the command runs, and the list is cleared first, so it ends
		/// up holding just this reply.
		/// </summary>
		protected internal void InternalList(string Command, string RefName, string MailBox, TElIMAPMailBoxesList List){
			FCurrBoxesList = List;
			try{
				FCurrBoxesList.Clear();
				
				string rn = ToUTF7(RefName);
				try{
					string mb = ToUTF7(MailBox);
					try{
						ExecuteQuery(Command + " " + SBIMAPUtils.__Global.QuoteStringIfNeed(rn) + " " + SBIMAPUtils.__Global.QuoteStringIfNeed(mb));
					} finally{
						SBUtils.__Global.ReleaseString(ref mb);
					}
				} finally{
					SBUtils.__Global.ReleaseString(ref rn);
				}
			} finally{
				FCurrBoxesList = null;
			}
		}
		
		/// <summary>
		/// SELECT and EXAMINE replace FMailBoxState before the command is sent. STATUS fills a
		/// separate object, so the selected mailbox's state is not overwritten. Restoring
		/// FCommandBoxState in the finally block makes later unsolicited EXISTS or RECENT lines
		/// update the selected box again.
		/// </summary>
		protected internal TElIMAPMailBoxState InternalBoxState(string Command, bool ChangeSelected, string MailBox, string Arguments){
			TElIMAPMailBoxState ret;
			if (ChangeSelected){
				FMailBoxState = new TElIMAPMailBoxState();
				ret = FMailBoxState;
			}
			else
				ret = new TElIMAPMailBoxState();
			try{
				FCommandBoxState = ret;
				
				string mb = ToUTF7(MailBox);
				string cmd = Command + " " + SBIMAPUtils.__Global.QuoteStringIfNeed(mb);
				SBUtils.__Global.ReleaseString(ref mb);
				if (!SBStrUtils.__Global.StringIsEmpty(Arguments))
					cmd += " " + Arguments;
				
				ExecuteQuery(cmd);
				
				SBUtils.__Global.ReleaseString(ref cmd);
			} finally{
				FCommandBoxState = FMailBoxState;
			}
			
			// The selected mailbox name and state change only after the command completed without
			// an exception.
			if (ChangeSelected){
				FMailBox = MailBox;
				FState = TSBIMAPState.imapSelected;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Arguments are appended directly, so callers that pass any must start them with a space,
		/// as RenameBox does.
		/// </summary>
		protected internal void InternalBoxOperation(string Command, string MailBox, string Arguments){
			ExecuteQuery(Command + " " + SBIMAPUtils.__Global.QuoteStringIfNeed(ToUTF7(MailBox)) + Arguments);
		}
		
		/// <summary>
		/// Command already ends in a space, because it comes from MessageRangeToString with
		/// AppendSpace set. Item lists containing a space are parenthesised: "FETCH 1:5 " with
		/// "FLAGS UID" gives "FETCH 1:5 (FLAGS UID)", while "RFC822" stays bare.
		/// </summary>
		protected internal TElIMAPFetchResponse InternalFetch(string Command, bool UID, string DataItemNames){
			CheckState(TSBIMAPState.imapSelected);
			string cmd;
			TElIMAPFetchResponse fr = new TElIMAPFetchResponse(UID);
			
			FFetchResponse = fr;
			try{
				if (SBStrUtils.__Global.StringIndexOf(DataItemNames, ' ') >= 0)
					cmd = Command + "(" + DataItemNames + ")";
				else
					cmd = Command + DataItemNames;
				
				ExecuteQuery(cmd);
				
				SBUtils.__Global.ReleaseString(ref cmd);
			} finally{
				FFetchResponse = null;
			}
			
			return fr;
		}
		
		/// <summary>
		/// Command already ends in a space. Any COPYUID data from the tagged OK is copied into the
		/// caller's result object.
		/// </summary>
		protected internal void InternalCopy(string Command, bool UID, string MailBox, TElIMAPCopyResult CopyResult){
			ExecuteQuery(Command + SBIMAPUtils.__Global.QuoteStringIfNeed(ToUTF7(MailBox)));
			if (CopyResult != null)
				CopyResult.CopyFrom(FCopyResult);
		}
		
		/// <summary>
		/// Builds, for example, "STORE 1:3 +FLAGS.SILENT (\Seen)": "+" adds flags, "-" removes
		/// them, and no sign replaces them. Any FETCH lines the server sends back go to Response,
		/// which is cleared first.
		/// </summary>
		protected internal void InternalStore(string Command, bool UID, TSBIMAPStoreFlagsOperation Operation, short Flags, bool Silent, TElIMAPFetchResponse Response){
			CheckState(TSBIMAPState.imapSelected);
			string cmd;
			
			if (Response != null)
				Response.Clear();
			
			FFetchResponse = Response;
			try{
				if (Operation == TSBIMAPStoreFlagsOperation.imapAddFlags)
					cmd = Command + "+";
				else if (Operation == TSBIMAPStoreFlagsOperation.imapRemoveFlags)
					cmd = Command + "-";
				else
					cmd = Command;
				
				cmd += "FLAGS";
				if (Silent)
					cmd += ".SILENT";
				
				cmd += " " + MessageFlagsToString(Flags);
				
				ExecuteQuery(cmd);
				
				SBUtils.__Global.ReleaseString(ref cmd);
			} finally{
				FFetchResponse = null;
			}
		}
		
		/// <summary>
		/// Sends APPEND with a literal size equal to the bytes left from the stream's current
		/// position, waits for the continuation, streams the data, and ends the command with an
		/// empty line before reading the completion. Flags and the quoted date are added only when
		/// they are non-empty.
		/// </summary>
		protected internal void InternalAppend(string MailBox, short Flags, string DateTimeStr, System.IO.Stream Stream, TElIMAPAppendResult AppendResult){
			TryIdle(false, true, true);
			try{
				int len;
				string cmd = "APPEND " + SBIMAPUtils.__Global.QuoteStringIfNeed(ToUTF7(MailBox)) + " ";
				string flags = MessageFlagsToString(Flags);
				if (!SBStrUtils.__Global.StringIsEmpty(flags))
					cmd += flags + " ";
				SBUtils.__Global.ReleaseString(ref flags);
				if (!SBStrUtils.__Global.StringIsEmpty(DateTimeStr))
					cmd += "\"" + DateTimeStr + "\" ";
				
				len = (int) (SBStreams.__Global.StreamSize(Stream) - SBStreams.__Global.StreamPosition(Stream));
				cmd += "{" + SBStrUtils.__Global.IntToStr(len) + "}";
				
				SendCommand(cmd, cmd, true);
				// ReceiveResponse(true) returns on the continuation instead of waiting for the
				// tagged completion; the data is sent only when that continuation arrives.
				if (ReceiveResponse(true) == TSBIMAPToken.imapContinueToken){
					SendStream(Stream, len);
					
					cmd = SBStrUtils.__Global.EmptyString;
					SendCommand(cmd, cmd, false);
					SBUtils.__Global.ReleaseString(ref cmd);
					ReceiveResponse();
					if (AppendResult != null)
						AppendResult.CopyFrom(FAppendResult);
				}
			} finally{
				TryIdle(true, true, true);
			}
		}
		
		/// <summary>
		/// Joins an optional "UID " prefix, the command word, the sequence and an optional trailing
		/// space. For example, ("1:5", true, "FETCH", true) gives "UID FETCH 1:5 ".
		/// </summary>
		protected internal static string MessagesToString(string Sequence, bool UID, string Command, bool AppendSpace){
			string ret;
			
			if (UID)
				ret = "UID ";
			else
				ret = SBStrUtils.__Global.EmptyString;
			
			ret += Command;
			if (!SBStrUtils.__Global.StringIsEmpty(Sequence))
				ret = ret + " " + Sequence;
			
			if (AppendSpace)
				ret += " ";
			
			return ret;
		}
		
		/// <summary>
		/// Message number 0 is moved up to 1, int.MaxValue as Last means "*", and a single message
		/// has no colon: (0, int.MaxValue) gives "1:*", (7, 7) gives "7", (3, 9) gives "3:9".
		/// </summary>
		protected internal static string RangeToString(int First, int Last){
			if (First == 0)
				First = 1;
			
			string ret = SBStrUtils.__Global.IntToStr(First);
			if (Last == int.MaxValue)
				ret += ":*";
			else if (First != Last)
				ret = ret + ":" + SBStrUtils.__Global.IntToStr(Last);
			
			return ret;
		}
		
		protected internal static string MessageRangeToString(int First, int Last, bool UID, string Command, bool AppendSpace){
			return MessagesToString(TElIMAPClient.RangeToString(First, Last), UID, Command, AppendSpace);
		}
		
		/// <summary>
		/// Compresses consecutive IDs into ranges, in list order. For IDs 3, 4, 5, 9: the run 3..5
		/// grows until 9 breaks it and is written as "3:5", and the last run is written on the
		/// final index, giving "3:5,9". A null or empty sequence gives just the command.
		/// </summary>
		protected internal static string MessageSetToString(TElIMAPFetchResponse Sequence, bool UID, string Command, bool AppendSpace){
			int i, cwRangeStart, cwRangeStop, cmId;
			string seqStr = SBStrUtils.__Global.EmptyString;
			string divider = SBStrUtils.__Global.EmptyString;
			
			if (Sequence != null && Sequence.Count != 0){
				cmId = Sequence.Get(0).ID;
				if (Sequence.Count == 1)
					seqStr = SBStrUtils.__Global.IntToStr (cmId);
				else
				{
					cwRangeStart = cmId;
					cwRangeStop = cmId;
					for (i = 1; i <=Sequence.Count - 1;i++){
						cmId = Sequence.Get(i).ID;
						if (cmId == (cwRangeStop + 1))
							cwRangeStop = cmId;
						else{
							seqStr = seqStr + divider + TElIMAPClient.RangeToString (cwRangeStart, cwRangeStop);
							if (SBStrUtils.__Global.StringIsEmpty(divider))
								divider = ",";
							
							cwRangeStart = cmId;
							cwRangeStop = cmId;
						}
						
						if (i == (Sequence.Count - 1))
							seqStr = seqStr + divider + TElIMAPClient.RangeToString(cwRangeStart, cwRangeStop);
					}
				}
			}
			
			string ret = TElIMAPClient.MessagesToString(seqStr, UID, Command, AppendSpace);
			SBUtils.__Global.ReleaseString(ref seqStr);
			SBUtils.__Global.ReleaseString(ref divider);
			return ret;
		}
		
		/// <summary>
		/// Flag bits: Answered 1, Flagged 2, Deleted 4, Seen 8, Draft 16, \* 32, Recent 64. For
		/// Flags 9 the text " \Answered \Seen" loses its leading space and is wrapped as
		/// "(\Answered \Seen)"; Flags 0 gives an empty string.
		/// </summary>
		protected internal static string MessageFlagsToString(short Flags){
			string ret = String.Empty;
			
			if ((1 & Flags) != 0)
				ret += " \\Answered";
			if ((2 & Flags) != 0)
				ret += " \\Flagged";
			if ((4 & Flags) != 0)
				ret += " \\Deleted";
			if ((8 & Flags) != 0)
				ret += " \\Seen";
			if ((16 & Flags) != 0)
				ret += " \\Draft";
			if ((32 & Flags) != 0)
				ret += " \\*";
			if ((64 & Flags) != 0)
				ret += " \\Recent";
			
			if (!SBStrUtils.__Global.StringIsEmpty(ret)){
				ret = SBStrUtils.__Global.StringRemove(ret, 0, 1);
				ret = "(" + ret + ")";
			}
			
			return ret;
		}
		
		/// <summary>
		/// Reverse of MessageFlagsToString, using the same bits; names compare without case, and
		/// unknown flags are ignored.
		/// </summary>
		protected internal static short StringToMessageFlags(string Value){
			string k;
			SBIMAPUtils.TElIMAPParser p;
			
			short ret = 0;
			p = new SBIMAPUtils.TElIMAPParser(Value);
			try{
				while (p.HasMoreTokens()){
					k = p.NextToken();
					if (SBStrUtils.__Global.StringEquals(k, "\\Deleted", true))
						ret = (short) (ret | 4);
					else if (SBStrUtils.__Global.StringEquals(k, "\\Flagged", true))
						ret = (short) (ret | 2);
					else if (SBStrUtils.__Global.StringEquals(k, "\\Answered", true))
						ret = (short) (ret | 1);
					else if (SBStrUtils.__Global.StringEquals(k, "\\Seen", true))
						ret = (short) (ret | 8);
					else if (SBStrUtils.__Global.StringEquals(k, "\\Draft", true))
						ret = (short) (ret | 16);
					else if (SBStrUtils.__Global.StringEquals(k, "\\*", true))
						ret = (short) (ret | 32);
					else if (SBStrUtils.__Global.StringEquals(k, "\\Recent", true))
						ret = (short) (ret | 64);
				}
			}
			finally{
				p = null;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Sends IDLE and starts the idle and timeout threads only after authentication and with an
		/// OnIdle handler set. An automatic start also requires IdleAuto, while a manual start from
		/// Idle ignores it. An idle already running is stopped first.
		/// </summary>
		protected internal void IdleStart(bool Auto, bool RestartTimer){
			if (FIdleActive)
				IdleStop(RestartTimer);
			
			FIdleLock.Acquire();
			try{
				if ((FState != TSBIMAPState.imapNotAuthenticated) && (Auto ? FIdleAuto : true) && (FOnIdle != null)){
					SendCommand("IDLE", "IDLE", true);
					FIdleThread.Start();
					FTimeoutThread.Start();
					FIdleActive = true;
				}
				else
					FIdleActive = false;
			}
			finally{
				FIdleLock.Release();
			}
		}
		
		/// <summary>
		/// Ends IDLE with an untagged DONE, then waits for the idle thread to stop. The timeout
		/// thread is stopped only when StopTimer is set, so Idle can restart IDLE while keeping its
		/// timer.
		/// </summary>
		protected internal void IdleStop(bool StopTimer){
			FIdleLock.Acquire();
			try{
				if (FIdleActive){
					SendCommand("DONE", "DONE", false);
					if (StopTimer)
						FTimeoutThread.Stop();
					FIdleThread.WaitStop();
					FIdleActive = false;
				}
			}
			finally{
				FIdleLock.Release();
			}
		}
		
		/// <summary>
		/// Does nothing unless the server advertised IDLE. RestartTimer is passed on as IdleStop's
		/// StopTimer.
		/// </summary>
		protected internal void TryIdle(bool Start, bool Auto, bool RestartTimer){
			if (FIdleSupported){
				if (Start)
					IdleStart(Auto, RestartTimer);
				else
					IdleStop(RestartTimer);
			}
		}
		
		protected internal void DoOnIdle(TElIMAPIdleUpdate Update){
			if (FOnIdle != null)
				FOnIdle(this, Update);
		}
		
		/// <summary>
		/// Setting any of these three values restarts IDLE, so the new setting takes effect at
		/// once.
		/// </summary>
		protected internal void SetIdleAuto(bool Value){
			FIdleAuto = Value;
			TryIdle(true, true, true);
		}
		
		protected internal void SetIdleTimeout(int Value){
			FIdleTimeout = Value;
			TryIdle(true, true, true);
		}
		
		protected internal void SetOnIdle(TSBIMAPIdleEvent Value){
			FOnIdle = Value;
			TryIdle(true, true, true);
		}
		
		public TElIMAPClient(){
			FPassword = SBStrUtils.__Global.EmptyString;
			FUsername = SBStrUtils.__Global.EmptyString;
			// The field is set directly because Port's setter is not needed during construction.
			// The MaxLineLength assignment that follows allocates the 10001-byte buffer, since
			// both indices are still 0.
			FPort = 143;
			MaxLineLength = 10000;
			FReceiveLock = new SBThreading.TElCriticalSection();
			FTimeoutThread = new TElIMAPTimeoutThread(this);
			FParser = new SBIMAPUtils.TElIMAPParser();
			SSLMode = SBSSLCommon.TSBSSLMode.sslmSSLExplicit;
			FSASLMechanisms = new SBStringList.TElStringList();
			FSASLPriorities = new SBStringList.TElStringList();
			
			// SASL has the higher default priority, so Login tries it first and falls back to
			// plain LOGIN.
			FPlainLogin = 1;
			FSASLLogin = 2;
			
			FSASLSupported = false;
			FSASL_IR = false;
			FAuthInProgress = false;
			
			FLoginDisabled = false;
			
			FAutoCAPA = TSBIMAPAutoCAPAMode.capaBoth;
			FCapabilities = new SBStringList.TElStringList();
			FCapabilities.CaseSensitive = false;
			FCapabilities.Sorted = true;
			
			FFromUTF7 = new SBChSConv.TPlConverter("imap4-utf-7", "utf-16");
			FToUTF7 = new SBChSConv.TPlConverter("utf-16", "imap4-utf-7");
			
			FMailBoxesList = new TElIMAPMailBoxesList();
			FCurrBoxesList = FMailBoxesList;
			FMailBox = SBStrUtils.__Global.EmptyString;
			FMailBoxState = new TElIMAPMailBoxState();
			FCommandBoxState = FMailBoxState;
			FFetchResponse = null;
			FAppendResult = new TElIMAPAppendResult();
			FCopyResult = new TElIMAPCopyResult();
			
			FIdleSupported = false;
			FIdleActive = false;
			FIdleAuto = true;
			FIdleTimeout = 1740;
			FIdleUpdate = null;
			FIdleLock = new SBThreading.TElCriticalSection();
			FIdleThread = new TElIMAPIdleThread(this);
		}
		
		/// <summary>
		/// The worker threads are destroyed first, so they no longer use the state released
		/// afterwards.
		/// </summary>
		public override void Destroy(){
			FTimeoutThread.Destroy();
			FTimeoutThread = null;
			FIdleThread.Destroy();
			FIdleThread = null;
			FIdleUpdate = null;
			FCommandBoxState = null;
			FMailBoxState = null;
			SBUtils.__Global.ReleaseString(ref FMailBox);
			FMailBoxesList = null;
			FAppendResult = null;
			FCopyResult = null;
			FIdleLock = null;
			FReceiveLock = null;
			FFromUTF7 = null;
			FToUTF7 = null;
			FParser = null;
			FSASLMechanisms = null;
			FSASLPriorities = null;
			FCapabilities = null;
			SBUtils.__Global.ReleaseString(ref FServerResponse);
			SBUtils.__Global.ReleaseString(ref FPassword, true);
			SBUtils.__Global.ReleaseString(ref FUsername);
			base.Destroy();
		}
		
		/// <summary>
		/// Checks licensing and requires an address before connecting. The server greeting is read
		/// with ReceiveLine and is not parsed, so it changes no state. Capabilities are then
		/// requested if AutoCAPA includes connect time.
		/// </summary>
		public override void Open(){
			
			SBUtils.__Global.CheckLicenseKey(4);
			
			if (!SBUtils.__Global.SwSPackageIncluded(19))
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			if (SBUtils.__Global.GetTimeLen() != 1)
				__Global.TickCounter();
			if (SBStrUtils.__Global.StringIsEmpty(Address))
				throw new EElIMAPError(92163, "No IMAP server address specified");
			
			base.Open();
			
			FState = TSBIMAPState.imapNotAuthenticated;
			string s = ReceiveLine();
			SBUtils.__Global.ReleaseString(ref s);
			FTagCounter = 1;
			FLastTag = SBStrUtils.__Global.EmptyString;
			ClearCapabilities();
			if ((FAutoCAPA == TSBIMAPAutoCAPAMode.capaOnConnect) || (FAutoCAPA == TSBIMAPAutoCAPAMode.capaBoth))
				InternalGetCapabilities();
		}
		
		public void ObtainCapabilities(){
			InternalGetCapabilities();
		}
		
		/// <summary>
		/// Upgrades to TLS first when explicit mode is in use. The loop then tries the
		/// higher-priority method and falls back to the other; the first attempt reports errors
		/// itself only when no fallback remains. If neither method authenticates, or both
		/// priorities are 0, an error carrying the last server text is thrown.
		/// </summary>
		public void Login(){
			int lm, sl;
			
			CheckState(TSBIMAPState.imapNotAuthenticated);
			if (FUseSSL && (FSSLMode == SBSSLCommon.TSBSSLMode.sslmSSLExplicit))
				EstablishSSLSession();
			
			lm = FPlainLogin;
			sl = FSASLLogin;
			if (!FSASLSupported)
				sl = 0;
			
			while ((lm > 0) || (sl > 0)){
				// A tie goes to SASL; each branch clears its own priority in finally, so every
				// method is tried at most once even when it throws.
				if (sl >= lm){
					try{
						LoginSASL(lm == 0);
					} finally{
						sl = 0;
					}
				}
				else if (lm > sl){
					try{
						LoginPlain(sl == 0);
					} finally{
						lm = 0;
					}
				}
				
				if (FState == TSBIMAPState.imapAuthenticated)
					break;
			}
			
			if (FState != TSBIMAPState.imapAuthenticated)
				throw new EElIMAPError(92174, "Authorization failed. %sServer says: %s", "", FServerResponse);
			
			if ((FAutoCAPA == TSBIMAPAutoCAPAMode.capaOnLogin) || (FAutoCAPA == TSBIMAPAutoCAPAMode.capaBoth))
				InternalGetCapabilities();
		}
		
		/// <summary>
		/// IDLE is stopped and the state reset before LOGOUT is sent. If LOGOUT fails, the socket
		/// is closed silently. Afterwards tags, buffer indices and buffer contents are cleared for
		/// the next Open.
		/// </summary>
		public override void Close(bool Silent = false){
			TryIdle(false, false, true);
			FState = TSBIMAPState.imapNotAuthenticated;
			if (!Silent){
				try{
					ExecuteQuery("LOGOUT");
				} catch (Exception){
					Silent = true;
				}
			}
			
			base.Close(Silent);
			
			FTagCounter = 1;
			FLastTag = SBStrUtils.__Global.EmptyString;
			FBufferFirst = 0;
			FBufferLast = 0;
			FState = TSBIMAPState.imapNotAuthenticated;
			Array.Clear(FBuffer, 0, FBuffer.Length);
			FSASLMechanisms.Clear();
		}
		
		public void Noop(){
			ExecuteQuery("NOOP");
		}
		
		public void List(string RefName, string MailBox, TElIMAPMailBoxesList List){
			InternalList("LIST", RefName, MailBox, List);
		}
		
		public void LSub(string RefName, string MailBox, TElIMAPMailBoxesList List){
			InternalList("LSUB", RefName, MailBox, List);
		}
		
		/// <summary>
		/// SELECT and EXAMINE both replace the selected mailbox state and move the session to the
		/// selected state; only the command word differs.
		/// </summary>
		public TElIMAPMailBoxState SelectBox(string MailBox){
			return InternalBoxState("SELECT", true, MailBox, "");
		}
		
		public TElIMAPMailBoxState ExamineBox(string MailBox){
			return InternalBoxState("EXAMINE", true, MailBox, "");
		}
		
		/// <summary>
		/// Items is turned into a parenthesised STATUS attribute list, and the reply fills a fresh
		/// state object without touching the selected mailbox.
		/// </summary>
		public TElIMAPMailBoxState StatusBox(string MailBox, short Items){
			string args = "(" + SBStrUtils.__Global.StringTrimStart(__Global.FormatStatusItems(Items)) + ")";
			TElIMAPMailBoxState ret = InternalBoxState("STATUS", false, MailBox, args);
			SBUtils.__Global.ReleaseString(ref args);
			return ret;
		}
		
		/// <summary>
		/// Returns the session to the authenticated state once the server accepts CLOSE.
		/// </summary>
		public void CloseBox(){
			CheckState(TSBIMAPState.imapSelected);
			ExecuteQuery("CLOSE");
			FMailBox = SBStrUtils.__Global.EmptyString;
			FState = TSBIMAPState.imapAuthenticated;
		}
		public TElIMAPFetchResponse Fetch(int First, int Last, bool UID, string DataItemNames){
			TElIMAPFetchResponse ret;
			string cmd = MessageRangeToString(First, Last, UID, "FETCH", true);
			ret = InternalFetch(cmd, UID, DataItemNames);
			SBUtils.__Global.ReleaseString(ref cmd);
			
			return ret;
		}
		
		/// <summary>
		/// Sequence must not be null, because its UID flag decides whether the command is sent as
		/// UID FETCH.
		/// </summary>
		public TElIMAPFetchResponse Fetch(TElIMAPFetchResponse Sequence, string DataItemNames){
			TElIMAPFetchResponse ret;
			string cmd = MessageSetToString(Sequence, Sequence.UID, "FETCH", true);
			ret = InternalFetch(cmd, Sequence.UID, DataItemNames);
			SBUtils.__Global.ReleaseString(ref cmd);
			
			return ret;
		}
		
		public void Store(int First, int Last, bool UID, TSBIMAPStoreFlagsOperation Operation, short Flags, bool Silent, TElIMAPFetchResponse Response){
			string cmd = MessageRangeToString(First, Last, UID, "STORE", true);
			InternalStore(cmd, UID, Operation, Flags, Silent, Response);
			SBUtils.__Global.ReleaseString(ref cmd);
		}
		
		public void Store(TElIMAPFetchResponse Sequence, TSBIMAPStoreFlagsOperation Operation, short Flags, bool Silent, TElIMAPFetchResponse Response){
			string cmd = MessageSetToString(Sequence, Sequence.UID, "STORE", true);
			InternalStore(cmd, Sequence.UID, Operation, Flags, Silent, Response);
			SBUtils.__Global.ReleaseString(ref cmd);
		}
		
		/// <summary>
		/// Untagged EXPUNGE numbers are collected in Response, which is cleared first, through
		/// ParseFetch.
		/// </summary>
		public void Expunge(TElIMAPFetchResponse Response){
			CheckState(TSBIMAPState.imapSelected);
			if (Response != null)
				Response.Clear();
			
			FFetchResponse = Response;
			try{
				ExecuteQuery("EXPUNGE");
			} finally{
				FFetchResponse = null;
			}
		}
		
		/// <summary>
		/// The message is assembled into a rewound memory stream and sent through the stream
		/// overload.
		/// </summary>
		public void Append(string MailBox, short Flags, SBMIME.TElMessage Message, TElIMAPAppendResult AppendResult = null){
			ms msg = GetStreamFromMessage(Message);
			try{
				Append(MailBox, Flags, (System.IO.Stream) msg, AppendResult);
			} finally{
				msg = null;
			}
		}
		
		public void Append(string MailBox, short Flags, DateTime DateTime, SBMIME.TElMessage Message, TElIMAPAppendResult AppendResult = null){
			ms msg = GetStreamFromMessage(Message);
			try{
				Append(MailBox, Flags, DateTime, (System.IO.Stream) msg, AppendResult);
			} finally{
				msg = null;
			}
		}
		
		public void Append(string MailBox, short Flags, SBSimpleMIME.TElSimpleMIMEMessage Message, TElIMAPAppendResult AppendResult = null){
			ms msg = GetStreamFromSimpleMessage(Message);
			try{
				Append(MailBox, Flags, (System.IO.Stream) msg, AppendResult);
			} finally{
				msg = null;
			}
		}
		
		public void Append(string MailBox, short Flags, DateTime DateTime, SBSimpleMIME.TElSimpleMIMEMessage Message, TElIMAPAppendResult AppendResult = null){
			ms msg = GetStreamFromSimpleMessage(Message);
			try{
				Append(MailBox, Flags, DateTime, (System.IO.Stream) msg, AppendResult);
			} finally{
				msg = null;
			}
		}
		
		public void Append(string MailBox, short Flags, System.IO.Stream Stream, TElIMAPAppendResult AppendResult = null){
			InternalAppend(MailBox, Flags, SBStrUtils.__Global.EmptyString, Stream, AppendResult);
		}
		
		/// <summary>
		/// The date goes through LocalDateTimeToRFC822DateTimeString and then ChangeTimeString with
		/// ' ' and '-' before InternalAppend quotes it into the command.
		/// </summary>
		public void Append(string MailBox, short Flags, DateTime DateTime, System.IO.Stream Stream, TElIMAPAppendResult AppendResult = null){
			string dt;
			dt = SBUtils.__Global.LocalDateTimeToRFC822DateTimeString(DateTime);
			string dtStr = __Global.ChangeTimeString(dt, ' ', '-');
			InternalAppend(MailBox, Flags, dtStr, Stream, AppendResult);
			SBUtils.__Global.ReleaseString(ref dtStr);
			SBUtils.__Global.ReleaseString(ref dt);
		}
		
		public void Copy(int First, int Last, bool UID, string MailBox, TElIMAPCopyResult CopyResult = null){
			string cmd = MessageRangeToString(First, Last, UID, "COPY", true);
			InternalCopy(cmd, UID, MailBox, CopyResult);
			SBUtils.__Global.ReleaseString(ref cmd);
		}
		
		public void Copy(TElIMAPFetchResponse Sequence, string MailBox, TElIMAPCopyResult CopyResult = null){
			string cmd = MessageSetToString(Sequence, Sequence.UID, "COPY", true);
			InternalCopy(cmd, Sequence.UID, MailBox, CopyResult);
			SBUtils.__Global.ReleaseString(ref cmd);
		}
		
		/// <summary>
		/// Because FLiteralStream is set, the literal in the reply goes into Stream rather than
		/// into the parsed line. AppendSpace is false, so the command reads, for example, "FETCH 7
		/// RFC822".
		/// </summary>
		public void FetchMessage(int ID, bool UID, System.IO.Stream Stream){
			CheckState(TSBIMAPState.imapSelected);
			
			FLiteralStream = Stream;
			try{
				string cmd = MessageRangeToString(ID, ID, UID, "FETCH", false);
				cmd += " RFC822";
				
				ExecuteQuery(cmd);
				
				SBUtils.__Global.ReleaseString(ref cmd);
			} finally{
				FLiteralStream = null;
			}
		}
		
		/// <summary>
		/// Downloads the raw message into memory, rewinds it and parses it, returning the parser's
		/// result. If parsing throws, Message is set to null before the exception is rethrown.
		/// </summary>
		public int FetchMessage(int ID, bool UID, string HeaderCharset, string BodyCharset, short Options, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool ActivatePartHandlers, out SBMIME.TElMessage Message){
			int ret = 8;
			System.IO.Stream stream;
			
			stream = new ms();
			try{
				FetchMessage(ID, UID, stream);
				Message = new SBMIME.TElMessage(SBStrUtils.__Global.EmptyString);
				try{
					stream.Position = 0;
					ret = Message.ParseMessage(stream, HeaderCharset, BodyCharset, Options, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, ActivatePartHandlers);
				} catch (Exception){
					Message = null;
					
					throw;
				}
			} finally{
				stream = null;
			}
			return ret;
		}
		
		public void CreateBox(string MailBox){
			InternalBoxOperation("CREATE", MailBox, "");
		}
		
		/// <summary>
		/// The new name gets its own leading space here, because InternalBoxOperation appends
		/// arguments directly.
		/// </summary>
		public void RenameBox(string MailBox, string NewName){
			InternalBoxOperation("RENAME", MailBox, " " + SBIMAPUtils.__Global.QuoteStringIfNeed(ToUTF7(NewName)));
		}
		
		public void DeleteBox(string MailBox){
			InternalBoxOperation("DELETE", MailBox, "");
		}
		
		public void Check(){
			CheckState(TSBIMAPState.imapSelected);
			ExecuteQuery("CHECK");
		}
		
		public void SubscribeBox(string MailBox){
			InternalBoxOperation("SUBSCRIBE", MailBox, "");
		}
		
		public void UnsubscribeBox(string MailBox){
			InternalBoxOperation("UNSUBSCRIBE", MailBox, "");
		}
		
		/// <summary>
		/// Non-ASCII criteria are converted to UTF-8 bytes held in a string and sent with CHARSET
		/// utf-8; ASCII criteria are sent without a charset.
		/// </summary>
		public TElIMAPFetchResponse Search(bool UID, string Criteria){
			TElIMAPFetchResponse ret;
			if (__Global.StringIsASCII(Criteria))
				ret = Search(UID, Criteria, "");
			else
				ret = Search(UID, SBUtils.__Global.StringOfBytes(SBStrUtils.__Global.StrToUTF8(Criteria)), "utf-8");
			
			return ret;
		}
		
		/// <summary>
		/// Produces, for example, "UID SEARCH CHARSET utf-8 " followed by the criteria; the
		/// matching numbers are collected into the returned response through ParseSearch.
		/// </summary>
		public TElIMAPFetchResponse Search(bool UID, string Criteria, string Charset){
			CheckState(TSBIMAPState.imapSelected);
			string cmd;
			
			TElIMAPFetchResponse ret = new TElIMAPFetchResponse(UID);
			
			FFetchResponse = ret;
			try{
				cmd = MessagesToString("", UID, "SEARCH", true);
				if (!SBStrUtils.__Global.StringIsEmpty(Charset))
					cmd += "CHARSET " + Charset + " ";
				
				cmd += Criteria;
				
				ExecuteQuery(cmd);
				SBUtils.__Global.ReleaseString(ref cmd);
			} finally{
				FFetchResponse = null;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Starts IDLE manually, so IdleAuto is not consulted, but an OnIdle handler is still
		/// required.
		/// </summary>
		public void Idle(){
			TryIdle(true, false, false);
		}
		
		/// <summary>
		/// Stops IDLE, then restarts it only if automatic idle is enabled.
		/// </summary>
		public void IdleDone(){
			TryIdle(false, false, false);
			TryIdle(true, true, true);
		}
		
		public SBStringList.TElStringList Capabilities{
			get{
				return FCapabilities;
			}
		}
		
		public bool LoginDisabled{
			get{
				return FLoginDisabled;
			}
		}
		
		public int PlainLoginPriority{
			get{
				return FPlainLogin;
			}
			
			set{
				FPlainLogin = value;
			}
		}
		
		public int SASLLoginPriority{
			get{
				return FSASLLogin;
			}
			
			set{
				FSASLLogin = value;
			}
		}
		
		/// <summary>
		/// Reading is true only for an advertised mechanism with a priority above 0; setting true
		/// stores priority 1, and setting false stores 0.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("SASLMechanism")]
		public bool this[string Name]{
			get{
				return GetSASLMechanism(Name);
			}
			
			set{
				SetSASLMechanism(Name, value);
			}
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public int get_SASLMechanismPriorities(string Name){
			return GetSASLMechanismPriority(Name);
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public void set_SASLMechanismPriorities(string Name, int value){
			SetSASLMechanismPriority(Name, value);
		}
		
		public string MailBox{
			get{
				return FMailBox;
			}
		}
		
		public TElIMAPMailBoxState MailBoxState{
			get{
				return FMailBoxState;
			}
		}
		
		public bool IdleSupported{
			get{
				return FIdleSupported;
			}
		}
		
		public bool IdleActive{
			get{
				return FIdleActive;
			}
		}
		
		public override string Address{
			get{
				return FAddress;
			}
			
			set{
				SetAddress(value);
			}
		}
		
		/// <summary>
		/// The value excludes the extra byte the buffer keeps; values below 999 are rejected.
		/// </summary>
		[DefaultValue(10000)]
		public int MaxLineLength{
			get{
				return GetMaxLineLength();
			}
			
			set{
				SetMaxLineLength(value);
			}
		}
		
		[DefaultValue(143)]
		public override int Port{
			get{
				return FPort;
			}
			
			set{
				SetPortValue(value);
			}
		}
		
		[DefaultValue(SBSSLCommon.TSBSSLMode.sslmSSLExplicit)]
		public SBSSLCommon.TSBSSLMode SSLMode{
			get{
				return FSSLMode;
			}
			
			set{
				SetSSLMode(value);
			}
		}
		
		[DefaultValue(TSBIMAPAutoCAPAMode.capaBoth)]
		public TSBIMAPAutoCAPAMode AutoCAPA{
			get{
				return FAutoCAPA;
			}
			
			set{
				FAutoCAPA = value;
			}
		}
		
		public override bool UseIPv6{
			get{
				return GetUseIPv6();
			}
			
			set{
				SetUseIPv6(value);
			}
		}
		
		public bool UseSSL{
			get{
				return FUseSSL;
			}
			
			set{
				FUseSSL = value;
			}
		}
		
		public string Username{
			get{
				return FUsername;
			}
			
			set{
				FUsername = value;
			}
		}
		
		public string Password{
			get{
				return FPassword;
			}
			
			set{
				FPassword = value;
			}
		}
		
		public bool IdleAuto{
			get{
				return FIdleAuto;
			}
			
			set{
				SetIdleAuto(value);
			}
		}
		
		public int IdleTimeout{
			get{
				return FIdleTimeout;
			}
			
			set{
				SetIdleTimeout(value);
			}
		}
		
		public event TSBIMAPTextLineEvent OnCapability{
			add{
				FOnCapability = (TSBIMAPTextLineEvent) Delegate.Combine(FOnCapability, value);
			}
			
			remove{
				FOnCapability = (TSBIMAPTextLineEvent) Delegate.Remove(FOnCapability, value);
			}
		}
		
		public event TSBIMAPLogEvent OnLog{
			add{
				FOnLog = (TSBIMAPLogEvent) Delegate.Combine(FOnLog, value);
			}
			
			remove{
				FOnLog = (TSBIMAPLogEvent) Delegate.Remove(FOnLog, value);
			}
		}
		
		public event SBUtils.TSBProgressEvent OnProgress{
			add{
				FOnProgress = (SBUtils.TSBProgressEvent) Delegate.Combine(FOnProgress, value);
			}
			
			remove{
				FOnProgress = (SBUtils.TSBProgressEvent) Delegate.Remove(FOnProgress, value);
			}
		}
		
		/// <summary>
		/// Adding a handler goes through SetOnIdle, so IDLE may start as soon as one is attached.
		/// </summary>
		public event TSBIMAPIdleEvent OnIdle{
			add{
				SetOnIdle((TSBIMAPIdleEvent) Delegate.Combine(FOnIdle, value));
			}
			
			remove{
				FOnIdle = (TSBIMAPIdleEvent) Delegate.Remove(FOnIdle, value);
			}
		}
	}
}
