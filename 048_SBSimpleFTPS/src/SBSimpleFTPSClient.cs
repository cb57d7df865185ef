/*
 * Holds private helpers of an FTP-over-SSL/TLS client, together with its exception types and its
 * file and proxy record types. Command-channel bytes collect in FInBuffer, and ReadReply cuts one
 * complete reply off the front of it, decodes it and passes it to DoControlReceive. ParsePasvInfo
 * and ParseExtendedPassiveReply read the reply text held in FLastGotString to find a passive data
 * endpoint. FormatPortArgument does the reverse, writing the bound data socket's address and port
 * into a reply argument. TrySendSecurityCommand turns a refused reply into false and other
 * failures into EElFTPSError. TElFTPFileInfo and TElFTPProxySettings are plain holders that Assign
 * copies field by field.
 */
namespace SBSimpleFTPS
{
	using SBRandom;
	using SBPEM;
	using SBSSLCommon;
	using JalroRen;
	using SBMD;
	using System;
	using System.IO;
	using SBUtils;
	using SBTypes;
	using SBSocket;
	using SBSSLConstants;
	using SBX509;
	using System.Security.Cryptography;
	using SBSSHConstants;
	using SBSSLClient;
	using System.Security.Cryptography.X509Certificates;
	using SBCryptoProv;
	using SBASN1Tree;
	using SBMessages;
	using SBPKCS12;
	using SBSymmetricCrypto;
	using SBStreams;
	using System.IO.Compression;
	using SBStrUtils;
	using SBASN1;
	using SBStringList;
	using SBRSA;
	using SBDSA;

	/// <summary>
	///  <para>Allows to connect to FTP servers implementing FTP over SSL/TLS.</para>
	/// </summary>
    public partial class TElSimpleFTPSClient : SBUtils.TSBComponentBase
	{

		#region Internal Fields

		/// <summary>
		/// First three bytes of a TLS record header: content type 21 (alert) followed by protocol
		/// version 3.1, the TLS 1.0 version number.
		/// </summary>
		private static readonly byte[] TLS10AlertHeader = new byte[] { 21, 3, 1 };
		/// <summary>
		/// Same alert record header with version 3.0, the SSL 3.0 version number.
		/// </summary>
		private static readonly byte[] SSL30AlertHeader = new byte[] { 21, 3, 0 };

		#endregion

		#region Events

		/// <summary>
		/// Every event accessor below follows one pattern: Delegate.Combine appends the handler to
		/// the backing field's invocation list, and Delegate.Remove takes the last matching
		/// occurrence off it, leaving the field null once the final handler is gone.
		/// </summary>
		public event SBSSLCommon.TSBExtensionsReceivedEvent OnExtensionsReceived
		{
			// Combining with a null current value yields the handler itself, so the first
			// subscription needs no special case.
			add
			{
				FOnExtensionsReceived = System.Delegate.Combine(FOnExtensionsReceived, value) as SBSSLCommon.TSBExtensionsReceivedEvent;
			}
			remove
			{
				// Removing a handler that was never added returns the list unchanged and raises no
				// exception.
				FOnExtensionsReceived = System.Delegate.Remove(FOnExtensionsReceived, value) as SBSSLCommon.TSBExtensionsReceivedEvent;
			}
		}

		public event SBSSLCommon.TSBExtensionsPreparedEvent OnExtensionsPrepared
		{
			add
			{
				
				FOnExtensionsPrepared = System.Delegate.Combine(FOnExtensionsPrepared, value) as SBSSLCommon.TSBExtensionsPreparedEvent;
			}
			remove
			{
				
				FOnExtensionsPrepared = System.Delegate.Remove(FOnExtensionsPrepared, value) as SBSSLCommon.TSBExtensionsPreparedEvent;
			}
		}

		public event SBSSLClient.TSBClientKeyNeededEvent OnKeyNeeded
		{
			add
			{
				FOnKeyNeeded = System.Delegate.Combine(FOnKeyNeeded, value) as SBSSLClient.TSBClientKeyNeededEvent;
			}
			remove
			{
				FOnKeyNeeded = System.Delegate.Remove(FOnKeyNeeded, value) as SBSSLClient.TSBClientKeyNeededEvent;
			}
		}

		public event TSBFTPSRenegotiationRequestEvent OnRenegotiationRequest
		{
			add
			{
				FOnRenegotiationRequest = System.Delegate.Combine(FOnRenegotiationRequest, value) as TSBFTPSRenegotiationRequestEvent;
			}
			remove
			{
				FOnRenegotiationRequest = System.Delegate.Remove(FOnRenegotiationRequest, value) as TSBFTPSRenegotiationRequestEvent;
			}
		}

		public event TSBFTPSRemoteSignEvent OnRemoteSign
		{
			add
			{
				FOnRemoteSign = System.Delegate.Combine(FOnRemoteSign, value) as TSBFTPSRemoteSignEvent;
			}
			remove
			{
				FOnRemoteSign = System.Delegate.Remove(FOnRemoteSign, value) as TSBFTPSRemoteSignEvent;
			}
		}

		public event SBUtils.TSBProgressEvent OnProgress
		{
			add
			{
				FOnProgress = System.Delegate.Combine(FOnProgress, value) as SBUtils.TSBProgressEvent;
			}
			remove
			{
				FOnProgress = System.Delegate.Remove(FOnProgress, value) as SBUtils.TSBProgressEvent;
			}
		}

		public event TSBFTPSTextDataEvent OnControlSend
		{
			add
			{
				FOnControlSend = System.Delegate.Combine(FOnControlSend, value) as TSBFTPSTextDataEvent;
			}
			remove
			{
				FOnControlSend = System.Delegate.Remove(FOnControlSend, value) as TSBFTPSTextDataEvent;
			}
		}

		public event TSBFTPSTextDataEvent OnControlReceive
		{
			add
			{
				FOnControlReceive = System.Delegate.Combine(FOnControlReceive, value) as TSBFTPSTextDataEvent;
			}
			remove
			{
				FOnControlReceive = System.Delegate.Remove(FOnControlReceive, value) as TSBFTPSTextDataEvent;
			}
		}

		public event TSBFTPSTextDataAsStringEvent OnControlSendAsString
		{
			add
			{
				FOnControlSendAsString = System.Delegate.Combine(FOnControlSendAsString, value) as TSBFTPSTextDataAsStringEvent;
			}
			remove
			{
				FOnControlSendAsString = System.Delegate.Remove(FOnControlSendAsString, value) as TSBFTPSTextDataAsStringEvent;
			}
		}

		
		public event TSBFTPSTextDataAsStringEvent OnControlReceiveAsString
		{
			add
			{
				FOnControlReceiveAsString = System.Delegate.Combine(FOnControlReceiveAsString, value) as TSBFTPSTextDataAsStringEvent;
			}
			remove
			{
				FOnControlReceiveAsString = System.Delegate.Remove(FOnControlReceiveAsString, value) as TSBFTPSTextDataAsStringEvent;
			}
		}

		public event TSBFTPSInnerClientEvent OnInnerClientCreated
		{
			add
			{
				FOnInnerClientCreated = System.Delegate.Combine(FOnInnerClientCreated, value) as TSBFTPSInnerClientEvent;
			}
			remove
			{
				FOnInnerClientCreated = System.Delegate.Remove(FOnInnerClientCreated, value) as TSBFTPSInnerClientEvent;
			}
		}

		public event TSBFTPSInnerClientEvent OnInnerClientLoggedIn
		{
			add
			{
				FOnInnerClientLoggedIn = System.Delegate.Combine(FOnInnerClientLoggedIn, value) as TSBFTPSInnerClientEvent;
			}
			remove
			{
				FOnInnerClientLoggedIn = System.Delegate.Remove(FOnInnerClientLoggedIn, value) as TSBFTPSInnerClientEvent;
			}
		}

		public event TSBFTPSInnerClientEvent OnInnerClientDestroyed
		{
			add
			{
				
				FOnInnerClientDestroyed = System.Delegate.Combine(FOnInnerClientDestroyed, value) as TSBFTPSInnerClientEvent;
			}
			remove
			{
				
				FOnInnerClientDestroyed = System.Delegate.Remove(FOnInnerClientDestroyed, value) as TSBFTPSInnerClientEvent;
			}
		}
		
		public event JalroRen.TSBDNSKeyNeededEvent OnDNSKeyNeeded
		{
			add
			{
				FOnDNSKeyNeeded = System.Delegate.Combine(FOnDNSKeyNeeded, value) as JalroRen.TSBDNSKeyNeededEvent;
			}
			remove
			{
				FOnDNSKeyNeeded = System.Delegate.Remove(FOnDNSKeyNeeded, value) as JalroRen.TSBDNSKeyNeededEvent;
			}
		}

		public event JalroRen.TSBDNSKeyValidateEvent OnDNSKeyValidate
		{
			add
			{
				FOnDNSKeyValidate = System.Delegate.Combine(FOnDNSKeyValidate, value) as JalroRen.TSBDNSKeyValidateEvent;
			}
			remove
			{
				FOnDNSKeyValidate = System.Delegate.Remove(FOnDNSKeyValidate, value) as JalroRen.TSBDNSKeyValidateEvent;
			}
		}

		public event SBSocket.TSBDNSResolveEvent OnDNSResolve
		{
			add
			{
				FOnDNSResolve = System.Delegate.Combine(FOnDNSResolve, value) as SBSocket.TSBDNSResolveEvent;
			}
			remove
			{
				FOnDNSResolve = System.Delegate.Remove(FOnDNSResolve, value) as SBSocket.TSBDNSResolveEvent;
			}
		}

		public event TElFTPFileOperationEvent OnFileOperation
		{
			add
			{
				FOnFileOperation = System.Delegate.Combine(FOnFileOperation, value) as TElFTPFileOperationEvent;
			}
			remove
			{
				FOnFileOperation = System.Delegate.Remove(FOnFileOperation, value) as TElFTPFileOperationEvent;
			}
		}

		public event TElFTPFileOperationResultEvent OnFileOperationResult
		{
			add
			{
				FOnFileOperationResult = System.Delegate.Combine(FOnFileOperationResult, value) as TElFTPFileOperationResultEvent;
			}
			remove
			{
				FOnFileOperationResult = System.Delegate.Remove(FOnFileOperationResult, value) as TElFTPFileOperationResultEvent;
			}
		}

		public event TSBFTPSFileNameChangeNeededEvent OnFileNameChangeNeeded
		{
			add
			{
				FOnFileNameChangeNeeded = System.Delegate.Combine(FOnFileNameChangeNeeded, value) as TSBFTPSFileNameChangeNeededEvent;
			}
			remove
			{
				FOnFileNameChangeNeeded = System.Delegate.Remove(FOnFileNameChangeNeeded, value) as TSBFTPSFileNameChangeNeededEvent;
			}
		}

		public event TSBFTPSBeforeParseFileListEntry OnBeforeParseFileListEntry
		{
			add
			{
				FOnBeforeParseFileListEntry = System.Delegate.Combine(FOnBeforeParseFileListEntry, value) as TSBFTPSBeforeParseFileListEntry;
			}
			remove
			{
				FOnBeforeParseFileListEntry = System.Delegate.Remove(FOnBeforeParseFileListEntry, value) as TSBFTPSBeforeParseFileListEntry;
			}
		}

		public event TSBFTPSAfterParseFileListEntry OnAfterParseFileListEntry
		{
			add
			{
				FOnAfterParseFileListEntry = System.Delegate.Combine(FOnAfterParseFileListEntry, value) as TSBFTPSAfterParseFileListEntry;
			}
			remove
			{
				FOnAfterParseFileListEntry = System.Delegate.Remove(FOnAfterParseFileListEntry, value) as TSBFTPSAfterParseFileListEntry;
			}
		}

		#endregion

		#region Functions

		/// <summary>
		/// The value 8 is a bit mask in FOptions, not a bit index: true ORs it in, and false clears
		/// just that bit with ~8, leaving every other option flag as it was.
		/// </summary>
		private void SetPassiveMode(bool value)
		{
			if (value) FOptions |= 8;
			else FOptions &= ~8;
		}

		/// <summary>
		/// Sends Cmd through SendCmd with AccCodes as the reply codes to accept, and returns false
		/// instead of throwing when the reply falls outside them, so the caller can react to a
		/// refusal without handling an exception.
		/// </summary>
		private bool TrySendSecurityCommand(string Cmd, short[] AccCodes)
		{
			TElSimpleFTPSClient client = this;
			// Starts as true; only the unaccepted-reply handler clears it, and every other handler
			// leaves by throwing.
			bool result = true;
			try
			{
				client.SendCmd(Cmd, AccCodes);
			}
			catch (EElFTPSUnacceptedReplyError)
			{
				result = false;
			}
			catch (SBUtils.ESecureBlackboxError E)
			{
				// Other library errors keep their ErrorCode but get this fixed message, and the
				// original exception is not attached as an inner exception.
				throw new EElFTPSError(E.ErrorCode, "Error occured while enabling SSL/TLS on command channel");
			}
			catch (System.Exception ex)
			{
				// If the global handler returns true, the original exception propagates untouched;
				// otherwise it is replaced by an EElFTPSError with code -1.
				if (SBUtils.__Global.DefaultExceptionHandler(ex)) throw;
				throw new EElFTPSError(-1, "Error occured while enabling SSL/TLS on command channel");
			}
			return result;
		}

		/// <summary>
		/// Reads the data endpoint from the parenthesised part of FLastGotString, where the first
		/// character is a delimiter and the fields between delimiters are positional, the third
		/// being the host and the fourth the port. Host and port are cleared first, so they are
		/// empty and zero whenever the method throws.
		/// </summary>
		private void ParseExtendedPassiveReply(ref string host, ref int port)
		{
			host = "";
			port = 0;
			int openPos, closePos;
			string inner;
			char delimiter;
			SBStringList.TElStringTokenizer tokenizer;
			SBStringList.TElStringList tokens;
			object toFree;
			bool parsed = false;
			openPos = SBStrUtils.__Global.StringIndexOf(FLastGotString, '(');
			closePos = SBStrUtils.__Global.StringIndexOf(FLastGotString, ')');
			// Only the first '(' and the first ')' are used, and they must appear in that order;
			// otherwise nothing is parsed and the method throws below.
			if (openPos >= 0 && !(closePos < 0) && openPos < closePos)
			{
				inner = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(FLastGotString, openPos + 1, closePos - openPos - 1));
				// At least two characters are needed: one for the delimiter and something to
				// split.
				if ((inner != null ? inner.Length : 0) > 1)
				{
					// The delimiter is taken from the reply itself rather than fixed, so whatever
					// character the server chose is honoured.
					delimiter = inner[0];
					tokenizer = new SBStringList.TElStringTokenizer();
					try
					{
						tokenizer.Delimiters = new string(delimiter, 1);
						tokenizer.SourceString = inner;
						// Empty tokens must be kept because the fields are positional. For inner
						// text |||6446| the tokens are empty, empty, empty, 6446 and empty, so
						// index 2 is the empty host field and index 3 is the port.
						tokenizer.ReturnEmptyTokens = true;
						tokens = new SBStringList.TElStringList();
						try
						{
							tokenizer.GetAll(tokens);
							if (tokens.Count >= 4)
							{
								string hostToken = tokens.get_Strings(2);
								// An empty host field sends the data connection to the same
								// address as the control connection, read from
								// FSocket.RemoteAddress.
								if ((hostToken != null ? hostToken.Length : 0) > 0) host = tokens.get_Strings(2);
								else host = FSocket.RemoteAddress;
								port = SBStrUtils.__Global.StrToInt(tokens.get_Strings(3));
								parsed = true;
							}
						}
						finally
						{
							// The token list and the tokenizer are freed in finally blocks, so
							// both are released even when parsing throws.
							toFree = tokens;
							SBUtils.__Global.FreeAndNil(ref toFree);
							tokens = null;
						}
					}
					finally
					{
						toFree = tokenizer;
						SBUtils.__Global.FreeAndNil(ref toFree);
						tokenizer = null;
					}
				}
				// inner is released only here, in the one branch that assigned it.
				SBUtils.__Global.ReleaseString(ref inner);
			}
			// Every failure, from missing parentheses to fewer than four tokens, ends in
			// EElFTPSUnacceptedReplyError, the same type that marks a reply as not accepted.
			if (!parsed)
			{
				throw new EElFTPSUnacceptedReplyError("Invalid server reply");
			}
		}

		/// <summary>
		/// Builds the argument from the data socket's bound address and port, so that socket must
		/// already be bound before this is called.
		/// </summary>
		private void FormatPortArgument(ref string argument)
		{
			// IPv6 uses the delimited form with address family 2 and the port in decimal, for
			// example |2|::1|5001|.
			if (UsingIPv6) argument = "|2|" + FDataSocket.BoundAddress + "|" + SBStrUtils.__Global.IntToStr(FDataSocket.BoundPort) + "|";
			else
			{
				int port = FDataSocket.BoundPort;
				argument = FDataSocket.BoundAddress.Replace('.', ',') + "," + SBStrUtils.__Global.IntToStr(port >> 8) + "," + SBStrUtils.__Global.IntToStr(port & 255);
			}
		}

		/// <summary>
		/// Linear search for the first occurrence of Search. A null or empty array gives -1,
		/// because the loop ends with index equal to the length 0.
		/// </summary>
		private int IndexOfByte(byte[] Data, byte Search)
		{
			int index = 0;
			while (index < (Data != null ? Data.Length : 0) && !(Data[index] == Search)) index++;
			if (index == (Data != null ? Data.Length : 0)) index = -1;
			return index;
		}

		/// <summary>
		/// Looks only at the first Len bytes, which must not exceed Data.Length. The loop stops one
		/// short so that Data[index + 1] stays inside that range, and a Len below 2 returns -1
		/// without reading anything.
		/// </summary>
		private int IndexOfBytePair(byte[] Data, int Len, byte Search1, byte Search2)
		{
			int index;
			int result = -1;
			for (index = 0; index < Len - 1; index++)
			{
				if (Data[index] == Search1 && Data[index + 1] == Search2)
				{
					result = index;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Decodes only the first Len bytes through ConvertFromRemoteEncoding, then releases the
		/// temporary copy.
		/// </summary>
		private string DecodeRemoteString(byte[] Data, int Len)
		{
			byte[] buffer = SBUtils.__Global.SubArray(Data, 0, Len);
			string result = ConvertFromRemoteEncoding(buffer);
			SBUtils.__Global.ReleaseArray(ref buffer);
			return result;
		}

		/// <summary>
		/// Returns a new array holding the first Len bytes of Data.
		/// </summary>
		private byte[] CopyBytes(byte[] Data, int Len)
		{
			return SBUtils.__Global.CloneArray(Data, 0, Len);
		}

		/// <summary>
		/// Takes one whole reply off FInBuffer: a line "NNN text", or a multi-line reply from
		/// "NNN-text" to the line that starts with the same code and a space. False while the
		/// reply is not complete yet.
		/// </summary>
		protected internal bool ReadReply(ref string Reply)
		{
			// Start walks line by line through the buffered bytes. Only lines ended by LF (10) are
			// examined, and an empty buffer returns false at once.
			int Len = FInBuffer != null ? FInBuffer.Length : 0;
			int Start = 0;
			while (Start < Len)
			{
				// The search runs on a copy of the rest of the buffer, so its result is relative
				// to Start and is shifted to an absolute index below.
				int Eol = IndexOfByte(SBUtils.__Global.CloneArray(FInBuffer, Start, Len - Start), 10);
				// An unterminated last line means more data must arrive first, and FInBuffer is
				// left untouched.
				if (Eol < 0)
					return false;
				Eol += Start;
				// A line closes the reply when it has at least four bytes before the LF, a space
				// as its fourth byte and the same three leading bytes as the buffer's first line.
				// For 211-Features CRLF, then space MDTM CRLF, then 211 End CRLF, the first two
				// lines fail the test and the third closes a reply that spans all three.
				if (Eol - Start >= 4 && FInBuffer[Start + 3] == (byte)' ' && FInBuffer[Start] == FInBuffer[0]
					&& FInBuffer[Start + 1] == FInBuffer[1] && FInBuffer[Start + 2] == FInBuffer[2])
				{
					// The reply keeps its line terminators. Everything after its final LF stays in
					// FInBuffer for the next call, so replies that arrived together are not lost.
					byte[] ReplyBuf = SBUtils.__Global.CloneArray(FInBuffer, 0, Eol + 1);
					Reply = DecodeRemoteString(ReplyBuf, Eol + 1);
					FInBuffer = SBUtils.__Global.CloneArray(FInBuffer, Eol + 1, Len - Eol - 1);
					// Listeners get both the decoded text and the raw bytes, and only after the
					// buffer has been trimmed.
					DoControlReceive(Reply, ReplyBuf);
					return true;
				}
				Start = Eol + 1;
			}
			return false;
		}

		/// <summary>
		/// Parses a passive reply "227 ... (h1,h2,h3,h4,p1,p2)" of FLastGotString into the host
		/// and port of the data connection.
		/// </summary>
		private void ParsePasvInfo(ref string host, ref int port)
		{
			int openPos = SBStrUtils.__Global.StringIndexOf(FLastGotString, '(');
			int closePos = SBStrUtils.__Global.StringIndexOf(FLastGotString, ')');
			// Only the first '(' and the first ')' are used. If they are missing or out of order,
			// the list is empty and the count check throws a plain EElFTPSError, not the
			// unaccepted-reply type used by ParseExtendedPassiveReply.
			string[] parts = openPos >= 0 && closePos > openPos ? FLastGotString.Substring(openPos + 1, closePos - openPos - 1).Split(',') : new string[0];
			if (parts.Length != 6)
				throw new EElFTPSError("Invalid server reply");
			host = string.Join(".", parts, 0, 4).Replace(" ", "");
			port = (SBStrUtils.__Global.StrToInt(parts[4].Trim()) << 8) + SBStrUtils.__Global.StrToInt(parts[5].Trim());
		}

		/// <summary>Sets option bit 8 (lines of data handed on as they arrive) to Value.</summary>
		private void LogData(bool Value)
		{
			FOptions = Value ? FOptions | 8 : FOptions & ~8;
		}

		/// <summary>
		/// Calls TuneSecureData only when all three hold: passive mode, a data connection being set
		/// up, and FEncryptDataChannel set; otherwise it does nothing.
		/// </summary>
		private void TuneSecureDataIfNeeded(bool EstablishDataConnection)
		{
			if (PassiveMode && EstablishDataConnection && FEncryptDataChannel) TuneSecureData();
		}

		/// <summary>
		/// True when the entry's full name starts with DirName. A directory entry that ends in
		/// neither of the adapter's two separators gets the primary separator appended first, so a
		/// directory /a/b matches the DirName /a/b/ that names it.
		/// </summary>
		private bool IsEntryInDirectory(SBCustomFSAdapter.TElVFSEntryInformation Entry, string DirName, SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter)
		{
			string entryName = Entry.FullName;
			if (Entry.FileType == SBCustomFSAdapter.TSBFileType.ftDirectory && !SBStrUtils.__Global.StringEndsWith(Entry.FullName, new string(FSAdapter.PathSeparator, 1)) && !SBStrUtils.__Global.StringEndsWith(Entry.FullName, new string(FSAdapter.PathSeparator2, 1))) entryName += new string(FSAdapter.PathSeparator, 1);
			return SBStrUtils.__Global.StringIndexOf(entryName, DirName) == 0;
		}

		/// <summary>
		/// Plain prefix test with no separator handling: true only when DirName occurs at position
		/// 0 of EntryName.
		/// </summary>
		private bool IsNameInDirectory(string EntryName, string DirName)
		{
			return SBStrUtils.__Global.StringIndexOf(EntryName, DirName) == 0;
		}

		#endregion
	}

	/// <summary>
	///  General SBSimpleFTPS exception class.
	/// </summary>
	public class EElFTPSError : SBUtils.ESecureBlackboxError
	{
		#region Constructors

		/// <summary>
		/// Every constructor hands its arguments unchanged to the ESecureBlackboxError constructor
		/// with the same parameter list. The class adds no state of its own, so the error code and
		/// message formatting come from the base.
		/// </summary>
		public EElFTPSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElFTPSError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElFTPSError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElFTPSError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		
		public EElFTPSError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElFTPSError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElFTPSError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElFTPSError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPSError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElFTPSError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElFTPSError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElFTPSError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		/// <summary>
		/// The only overload that keeps an inner exception. TrySendSecurityCommand uses the
		/// two-argument code and message form, so the errors it wraps carry none.
		/// </summary>
		public EElFTPSError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}
		
		public EElFTPSError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
				
		}

		public EElFTPSError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
				
		}

		/// <summary>
		/// Message-only form, used by ParsePasvInfo for a malformed passive reply.
		/// </summary>
		public EElFTPSError(string AMessage) : base(AMessage)
		{

		}
		#endregion
	}

	/// <summary>
	///  <para>An exception this is thrown if the server reply is not accepted as valid.</para>
	/// </summary>
	public class EElFTPSUnacceptedReplyError : EElFTPSError
	{
		#region Constructors

		/// <summary>
		/// Mirrors the EElFTPSError overloads one for one. Being a subclass lets a catch block tell
		/// a refused reply apart from other errors, as TrySendSecurityCommand does by returning
		/// false.
		/// </summary>
		public EElFTPSUnacceptedReplyError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		
		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}
		
		public EElFTPSUnacceptedReplyError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
				
		}

		public EElFTPSUnacceptedReplyError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
				
		}

		/// <summary>
		/// The form thrown by ParseExtendedPassiveReply when the reply cannot be parsed.
		/// </summary>
		public EElFTPSUnacceptedReplyError(string AMessage) : base(AMessage)
		{

		}
		#endregion
	}

	/// <summary>
	/// Value-type record of one listing entry. Because it is a struct, copies are independent, and
	/// Cleanup on a copy releases only that copy's strings.
	/// </summary>
	public struct TSBFTPFileInfo
	{
		#region Fields

		public string FileName;
		public long FileSize;
		public short FileType;
		public System.DateTime FileDate;
		public short EntryFormat;
		public string RawData;

		#endregion

		#region Methods

		/// <summary>
		/// Releases the two string fields through ReleaseString and leaves the numeric and date
		/// fields as they are.
		/// </summary>
		public void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FileName);
			SBUtils.__Global.ReleaseString(ref RawData);
		}

		#endregion
	}

	/// <summary>
	/// Class form of a listing entry, with a Path that the struct lacks. It is filled from another
	/// instance or from a TSBFTPFileInfo through the Assign overloads.
	/// </summary>
	public class TElFTPFileInfo : SBUtils.TSBDisposableBase
	{
		#region Fields

		protected string FName;
		protected string FPath;
		protected long FSize;
		protected short FFileType;
		protected System.DateTime FFileDate;
		protected short FEntryFormat;
		protected string FRawData;

		#endregion

		#region Constructors & Destructors

		/// <summary>
		/// Starts with an empty date, zero size, type and format, and an empty name and raw text.
		/// FPath is not set here, so Path reads null until it is assigned.
		/// </summary>
		public TElFTPFileInfo()
		{
			FFileDate = SBUtils.__Global.EmptyDateTime();
			FFileType = 0;
			FName = SBStrUtils.__Global.EmptyString;
			FSize = 0;
			FEntryFormat = 0;
			FRawData = SBStrUtils.__Global.EmptyString;
		}

		/// <summary>
		/// Releases the name and raw text strings before the base teardown runs.
		/// </summary>
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FName);
			SBUtils.__Global.ReleaseString(ref FRawData);
			base.Destroy();
		}
		
		#endregion

		#region Methods

		/// <summary>
		/// Copies all seven fields; strings are shared as references, and .NET strings are
		/// immutable. Source must not be null.
		/// </summary>
		public void Assign(TElFTPFileInfo Source)
		{
			FName = Source.Name;
			FPath = Source.Path;
			FSize = Source.Size;
			FFileType = Source.FileType;
			FFileDate = Source.FileDate;
			FEntryFormat = Source.FEntryFormat;
			FRawData = Source.FRawData;
		}

		#endregion

		#region Properties
		
		public System.DateTime FileDate {
			get { return FFileDate; }
			set { FFileDate = value; }
		}

		public short FileType {
			get { return FFileType; }
			set { FFileType = value; }
		}

		public string Name {
			get { return FName; }
			set { FName = value; }
		}

		public string Path {
			get { return FPath; }
			set { FPath = value; }
		}

		public long Size {
			get { return FSize; }
			set { FSize = value; }
		}

		public short EntryFormat {
			get { return FEntryFormat; }
			set { FEntryFormat = value; }
		}

		public string RawData {
			get { return FRawData; }
			set { FRawData = value; }
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Copies the six struct fields. FPath keeps its current value because the struct carries
		/// no path.
		/// </summary>
		public void Assign(TSBFTPFileInfo Source)
		{
			FName = Source.FileName;
			FSize = Source.FileSize;
			FFileType = Source.FileType;
			FFileDate = Source.FileDate;
			FEntryFormat = Source.EntryFormat;
			FRawData = Source.RawData;
		}
		#endregion
	}

	/// <summary>
	/// Holds proxy connection settings. Port and ProxyType start at zero, and the three strings
	/// start empty.
	/// </summary>
	public class TElFTPProxySettings : SBUtils.TSBDisposableBase
	{
		#region Fields

		protected internal short FProxyType;
		protected internal int FPort;
		protected internal string FHost;
		protected internal string FUsername;
		protected internal string FPassword;

		#endregion

		#region Constructors & Destructors

		public TElFTPProxySettings()
		{
			FHost = SBStrUtils.__Global.EmptyString;
			FUsername = SBStrUtils.__Global.EmptyString;
			FPassword = SBStrUtils.__Global.EmptyString;
		}

		/// <summary>
		/// Releases the three string settings; Port and ProxyType are value fields and need no
		/// release.
		/// </summary>
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FHost);
			SBUtils.__Global.ReleaseString(ref FPassword);
			SBUtils.__Global.ReleaseString(ref FUsername);
			base.Destroy();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Copies all five settings field by field from Source, which must not be null. The method
		/// is virtual, so a subclass override can copy its own added fields as well.
		/// </summary>
		public virtual void Assign(TElFTPProxySettings Source)
		{
			FHost = Source.FHost;
			FPassword = Source.FPassword;
			FPort = Source.FPort;
			FProxyType = Source.FProxyType;
			FUsername = Source.FUsername;
		}

		#endregion

		#region Properties
		
		public string Host {
			get { return FHost; }
			set { FHost = value; }
		}

		public string Password {
			get { return FPassword; }
			set { FPassword = value; }
		}

		public int Port {
			get { return FPort; }
			set { FPort = value; }
		}

		public short ProxyType {
			get { return FProxyType; }
			set { FProxyType = value; }
		}

		public string Username {
			get { return FUsername; }
			set { FUsername = value; }
		}
		#endregion
	}
}
