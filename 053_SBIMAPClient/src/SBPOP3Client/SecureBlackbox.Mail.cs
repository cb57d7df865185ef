namespace SBPOP3Client
{
   [System.ComponentModel.ToolboxItem(true)]
   [SBTypes.PopulateAsyncMethods(true)]
   public class TElPOP3Client : SBSimpleSSL.TElCustomSimpleSSLClient
   {
      protected internal TSBPOP3AutoCAPAMode FAutoCAPA;
      protected internal byte[] FBuffer;
      protected internal int FBufferFirst;
      protected internal int FBufferLast;
      protected internal bool FExtUIDLSupported;
      protected internal bool FExtUSERSupported;
      protected internal bool FExtAPOPSupported;
      protected internal bool FExtTOPSupported;
      protected internal bool FExtRESP_CODESSupported;
      protected internal bool FExtLOGIN_DELAYSupported;
      protected internal bool FExtEXPIRESupported;
      protected internal bool FExtIMPLEMENTATIONSupported;
      protected internal bool FExtSASLSupported;
      protected internal SBStringList.TElStringList FSASLMechanismsList;
      protected internal string[] FExtSASLMechanisms;
      protected internal SBSASL.TSBSASLSecurityLevel FSASLSecurityLevel;
      protected internal short FAuthorizations;
      protected internal int FAuthUserPriority;
      protected internal int FAuthApopPriority;
      protected internal int FAuthSaslPriority;
      protected internal string FPassword;
      protected internal string FUsername;
      protected internal int FExpire;
      protected internal bool FExpireUserChangeable;
      protected internal int FLoginDelay;
      protected internal string FImplementation;
      protected internal SBSSLCommon.TSBSSLMode FSSLMode;
      protected internal TSBPOP3State FState;
      protected internal byte[] FTimestamp;
      protected internal bool FUseSSL;
      protected internal TSBPOP3TextLineEvent FOnCapability;
      protected internal TSBPOP3LogEvent FOnLog;
      protected internal TSBPOP3TextLineEvent FOnMessageLine;
      protected internal TSBPOP3MessageIdEvent FOnMessageID;
      protected internal TSBPOP3MessageSizeEvent FOnMessageSize;
      protected internal SBUtils.TSBProgressEvent FOnProgress;
      /// <summary>
      /// Fires when the client receives an OCTET line from the contacted service in the context of CAPA handling.
      /// </summary>
      protected internal virtual void DoCapability(string Info)
      {
         if (FOnCapability != null)
            FOnCapability(this, Info);
      }

      /// <summary>
      /// Reports transferred data to the application.
      /// </summary>
      protected internal virtual void DoLog(TSBPOP3LogDirection Direction, string Info)
      {
         // LogNeeded is virtual. A descendant that overrides it must keep FOnLog non-null whenever
         // it returns true, because the handler is invoked without a further check.
         if (LogNeeded())
            FOnLog(this, Direction, Info);
      }

      /// <summary>
      /// Fires when OCTET message body line is received.
      /// </summary>
      protected internal virtual void DoMessageLine(string Line)
      {
         if (FOnMessageLine != null)
            FOnMessageLine(this, Line);
      }

      protected internal void DoMessageID(int Index, string ID)
      {
         if (FOnMessageID != null)
            FOnMessageID(this, Index, ID);
      }

      protected internal void DoMessageSize(int Index, long Size)
      {
         if (FOnMessageSize != null)
            FOnMessageSize(this, Index, Size);
      }

      /// <summary>
      /// Fires repeatedly to report on the progress of the long-running operation.
      /// </summary>
      protected internal bool DoProgressCancel(long Current, long Total)
      {
         // Defaults to not cancelled when no progress handler is attached. A download therefore
         // runs to the end when nobody listens.
         bool bT = false;
         bool Result;
         Result = false;
         if (FOnProgress != null)
         {
            // The handler receives Total before Current, the reverse of this method's parameter
            // order. Total is -1 when the size is unknown.
            FOnProgress(this, Total, Current, ref bT);
            Result = bT;
         }
         return Result;
      }

      /// <summary>
      /// Copies binary data from receive buffer to user-supplied buffer.
      /// </summary>
      /// <param name="Target">
      /// Target buffer for the data. This parameter is used if the data is
      /// received into a memory buffer.
      /// </param>
      /// <param name="StartIndex">
      /// Start index of the block (0-based).
      /// </param>
      /// <param name="Count">
      /// Number of bytes to be copied.
      /// </param>
      protected internal void CopyBinary(byte[] Target, int StartIndex, int Count)
      {
         // A zero count returns before any index is touched, so nothing is logged and no bounds
         // check runs.
         if (Count == 0)
            return;
         // Clamps the count to what is actually buffered, so a caller cannot copy past
         // FBufferLast.
         if (Count > (FBufferLast - FBufferFirst))
            Count = FBufferLast - FBufferFirst;
         // The check uses the clamped count. A null Target counts as length 0 and fails here for
         // any nonzero count.
         if ((StartIndex + Count) > (Target != null ? Target.Length : 0))
            throw new EElPOP3Error(108553, "Insufficient buffer space");
         SBUtils.__Global.SBMove(FBuffer, FBufferFirst, Target, StartIndex, Count);
         if (LogNeeded())
            DoLog(TSBPOP3LogDirection.popReceived, SBUtils.__Global.StringOfBytes(FBuffer, FBufferFirst, Count - 2));
         // Consumes the copied bytes. Resetting both indexes when they meet keeps the buffer
         // contents starting at index 0.
         FBufferFirst = FBufferFirst + Count;
         if (FBufferFirst == FBufferLast)
         {
            FBufferFirst = 0;
            FBufferLast = 0;
         }
      }

      /// <summary>
      /// Copies binary data from receive buffer to user-supplied stream.
      /// </summary>
      /// <param name="Count">
      /// Number of bytes to be copied.
      /// </param>
      protected internal void CopyBinary(System.IO.Stream Target, int Count)
      {
         if (Count == 0)
            return;
         if (Count > (FBufferLast - FBufferFirst))
            Count = FBufferLast - FBufferFirst;
         // A line beginning with '.' is written without its first byte. This reverses POP3
         // dot-stuffing, so "..x\r\n" is stored as ".x\r\n". The buffer still advances by the full
         // Count below.
         if (FBuffer[FBufferFirst] == '.')
            Target.Write(FBuffer, FBufferFirst + 1, Count - 1);
         else
            Target.Write(FBuffer, FBufferFirst, Count);
         if (LogNeeded())
            DoLog(TSBPOP3LogDirection.popReceived, SBUtils.__Global.StringOfBytes(FBuffer, FBufferFirst, Count - 2));
         FBufferFirst = FBufferFirst + Count;
         if (FBufferFirst == FBufferLast)
         {
            FBufferFirst = 0;
            FBufferLast = 0;
         }
      }

      /// <summary>
      /// Retrieves the list of POP3 server capabilities.
      /// This method is called internally by Login call unless AutoCAPA property
      /// is set to capaNone.
      /// </summary>
      /// <param name="RaiseOnFailure">
      /// Controls whether an exception is raised in case of server rejecting the command CAPA.
      /// </param>
      protected internal bool InternalGetCapabilities(bool RaiseOnFailure)
      {
         bool Result;
         string S;
         int E = default;
         string[] Tokens;

         // Sends CAPA and reads its status line. The capability lines that follow are read by the
         // loop below.
         Result = SendCommand("CAPA", out S);
         if (!Result)
         {
            // With RaiseOnFailure false, a server that rejects CAPA leaves all previously known
            // extension flags unchanged.
            if (!RaiseOnFailure)
               return Result;
            throw new EElPOP3Error(108559, "Failed to get capabilities. Server says: %s", S);
         }
         // The flags are cleared only after CAPA succeeded, so each successful CAPA replaces the
         // previous view entirely. The APOP flag is not touched here, because it comes from the
         // greeting timestamp in Open.
         FExtUIDLSupported = false;
         FExtUSERSupported = false;
         FExtTOPSupported = false;
         FExtRESP_CODESSupported = false;
         FExtLOGIN_DELAYSupported = false;
         FExtEXPIRESupported = false;
         // -1 stands for no expiry, or for no EXPIRE line at all. ExtEXPIRESupported tells the two
         // apart.
         FExpire = -1;
         FExpireUserChangeable = false;
         FExtIMPLEMENTATIONSupported = false;
         FExtSASLSupported = false;

         while (true)
         {
            S = ReceiveLine();
            // A line holding only "." ends the multi-line CAPA response.
            if (S == ".")
               break;
            // The handler sees every capability line, including ones not recognised below.
            // Matching on the known names is case-insensitive and exact, so "TOP" with trailing
            // text would not match.
            DoCapability(S);
            if (SBStrUtils.__Global.StringEquals(S, "USER", true))
               FExtUSERSupported = true;
            else
               if (SBStrUtils.__Global.StringEquals(S, "UIDL", true))
                  FExtUIDLSupported = true;
               else
                  if (SBStrUtils.__Global.StringEquals(S, "TOP", true))
                     FExtTOPSupported = true;
                  else
                     if (SBStrUtils.__Global.StringEquals(S, "RESP-CODES", true))
                        FExtRESP_CODESSupported = true;
                     else
                        if (SBStrUtils.__Global.StringStartsWith(S, "LOGIN-DELAY ", true))
                        {
                           FExtLOGIN_DELAYSupported = true;
                           // "LOGIN-DELAY" is 11 characters, so the substring starts at the space
                           // before the value. For "LOGIN-DELAY 900", trimming gives "900" and
                           // FLoginDelay becomes 900. A value that is not a number gives 0.
                           FLoginDelay = SBStrUtils.__Global.StrToIntDef(SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(S, 11)), 0);
                        }
                        else
                           if (SBStrUtils.__Global.StringStartsWith(S, "EXPIRE ", true))
                           {
                              // Splits "EXPIRE 60 USER" into three tokens and "EXPIRE NEVER" into
                              // two. Repeated spaces are presumably skipped by the split flag.
                              Tokens = SBStrUtils.__Global.StringSplit(S, ' ', true);
                              if ((Tokens != null ? Tokens.Length : 0) == 2)
                              {
                                 if (SBStrUtils.__Global.StringEquals(Tokens[1], "NEVER", true))
                                    FExpire = -1;
                                 else
                                    if (SBStrUtils.__Global.TryStrToInt(Tokens[1], out E) && (E >= 0))
                                       FExpire = E;
                                 // FExpire is either -1 or non-negative at this point, so a
                                 // two-token EXPIRE line always marks the extension as supported.
                                 // "EXPIRE NEVER" leaves FExpire at -1.
                                 if (FExpire >= 0)
                                    FExtEXPIRESupported = true;
                                 else
                                    FExtEXPIRESupported = FExpire == -1;
                              }
                              else
                                 if ((Tokens != null ? Tokens.Length : 0) >= 3)
                                 {
                                    // With three or more tokens, a second token that is not a
                                    // number leaves FExpire at -1. The extension then counts as
                                    // supported only if the USER token is present.
                                    if (SBStrUtils.__Global.TryStrToInt(Tokens[1], out E) && (E >= 0))
                                       FExpire = E;
                                    if (SBStrUtils.__Global.StringEquals(Tokens[2], "USER", true))
                                       FExpireUserChangeable = true;
                                    if (FExpire >= 0)
                                       FExtEXPIRESupported = true;
                                    else
                                       FExtEXPIRESupported = FExpireUserChangeable;
                                 }
                              SBUtils.__Global.ReleaseArray(ref Tokens);
                           }
                           else
                              if (SBStrUtils.__Global.StringStartsWith(S, "IMPLEMENTATION ", true))
                              {
                                 FExtIMPLEMENTATIONSupported = true;
                                 // "IMPLEMENTATION" is 14 characters. The substring starts at the
                                 // separating space, and trimming removes it.
                                 FImplementation = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(S, 14));
                              }
                              else
                                 if (SBStrUtils.__Global.StringStartsWith(S, "SASL ", true))
                                 {
                                    FExtSASLSupported = true;
                                    Tokens = SBStrUtils.__Global.StringSplit(S, ' ', true);
                                    // The mechanisms array holds every token after the "SASL"
                                    // keyword. "SASL PLAIN LOGIN" gives {"PLAIN", "LOGIN"}. A
                                    // later SASL line replaces the earlier list rather than adding
                                    // to it.
                                    SBUtils.__Global.SetLength(ref FExtSASLMechanisms, (Tokens != null ? Tokens.Length : 0) - 1);
                                    for (int i = 0, __end_0 = (FExtSASLMechanisms != null ? FExtSASLMechanisms.Length : 0) - 1; i <= __end_0; i++)
                                       FExtSASLMechanisms[i] = Tokens[i + 1];
                                    SBUtils.__Global.ReleaseArray(ref Tokens);
                                 }
            SBUtils.__Global.ReleaseString(ref S);
         }
         return Result;
      }

      /// <summary>
      /// Performs POP3 APOP authorization.
      /// This method is called internally by Login call unless APOP authorization
      /// is disabled.
      /// </summary>
      protected internal void LoginAPOP()
      {
         // APOP requires the greeting timestamp captured in Open. The digest is MD5 over the
         // timestamp bytes, angle brackets included, followed directly by the password bytes.
         SBMD.TMD5Context Context;
         Context = default;
         if (FState != TSBPOP3State.popAuthorization)
            __Global.RaiseInvalidStateError(FState);
         SBMD.__Global.InitializeMD5(ref Context);
         // Without a timestamp, only the password is hashed. Login does not pick APOP in that
         // case, because FExtAPOPSupported stays false.
         if ((FTimestamp != null ? FTimestamp.Length : 0) > 0)
            SBMD.__Global.HashMD5(ref Context, FTimestamp, (uint) FTimestamp.Length);
         byte[] buf = SBUtils.__Global.BytesOfString(Password);
         if ((buf != null ? buf.Length : 0) > 0)
         {
            SBMD.__Global.HashMD5(ref Context, buf, (uint) buf.Length);
            // The second argument asks for the password copy to be wiped as well as released.
            SBUtils.__Global.ReleaseArray(ref buf, true);
         }
         SBUtils.TMessageDigest128 Hash = SBMD.__Global.FinalizeMD5(ref Context);
         string CDigest = SBUtils.__Global.DigestToStr128(Hash, true);
         string S = default;
         try
         {
            // The username and digest are sent as typed, separated by single spaces. A username
            // containing a space therefore changes how the server splits the arguments.
            if (!SendCommand("APOP " + Username + " " + CDigest, out S))
               throw new EElPOP3Error(108555, "Authorization failed. Server says: %s", S);
         }
         finally
         {
            SBUtils.__Global.ReleaseString(ref CDigest);
            SBUtils.__Global.ReleaseString(ref S);
         }
         // The state changes only after +OK. On -ERR the exception leaves the session in
         // popAuthorization, so another login attempt is possible.
         FState = TSBPOP3State.popTransaction;
      }

      /// <summary>
      /// Performs POP3 USER authorization.
      /// This method is called internally by Login call unless USER authorization
      /// is disabled.
      /// </summary>
      protected internal void LoginUSER()
      {
         if (FState != TSBPOP3State.popAuthorization)
            __Global.RaiseInvalidStateError(FState);
         string S = default;
         try
         {
            // USER must be accepted before PASS is sent. A rejected USER throws, and the password
            // is never transmitted.
            if (!SendCommand("USER " + Username, out S))
               throw new EElPOP3Error(108555, "Authorization failed. Server says: %s", S);
            SBUtils.__Global.ReleaseString(ref S);
            // The password goes to the server as plain text in this command. The log event also
            // receives it, through SendCommand.
            if (!SendCommand("PASS " + Password, out S))
               throw new EElPOP3Error(108555, "Authorization failed. Server says: %s", S);
         }
         finally
         {
            SBUtils.__Global.ReleaseString(ref S);
         }
         FState = TSBPOP3State.popTransaction;
      }

      /// <summary>
      /// Performs authorization via SASL.
      /// </summary>
      protected internal void LoginSASL()
      {
         string[] SharedMechs;
         SBSASL.TElSASLClient SASLClient;
         SBStringList.TElStringList ClientMechs;
         byte[] InToken = null;
         byte[] OutToken = null;
         ClientMechs = new SBStringList.TElStringList();
         try
         {
            // The server's advertised mechanisms, from CAPA, are intersected with the mechanisms
            // enabled on this client. The shared list is ordered by CompareSASLLists.
            for (int i = 0, __end_0 = (FExtSASLMechanisms != null ? FExtSASLMechanisms.Length : 0) - 1; i <= __end_0; i++)
               ClientMechs.Add(FExtSASLMechanisms[i]);
            SharedMechs = __Global.CompareSASLLists(FSASLMechanismsList, ClientMechs);
         }
         finally
         {
            object Temp = ClientMechs;
            SBUtils.__Global.FreeAndNil(ref Temp);
            ClientMechs = (SBStringList.TElStringList) Temp;
         }
         // An empty intersection, including the case where CAPA never listed any SASL mechanisms,
         // fails before anything is sent.
         if ((SharedMechs != null ? SharedMechs.Length : 0) == 0)
            throw new EElPOP3Error(108555, "No SASL mechanisms supported by both the client and the server");
         SASLClient = SBSASL.__Global.CreateSASLClient(SharedMechs);
         try
         {
            // The same credentials are offered under several names. Each mechanism reads whichever
            // value it needs: AccessToken for token-based ones, Password for the others.
            SASLClient.set_Value("UserName", Username);
            SASLClient.set_Value("Password", Password);
            SASLClient.set_Value("AuthID", Username);
            SASLClient.set_Value("AccessToken", Password);
            FSASLSecurityLevel = SASLClient.SecurityLevel;
            SBUtils.__Global.SetLength(ref InToken, 0);
            SBUtils.__Global.SetLength(ref OutToken, 0);
            // Asks for an initial response before AUTH is sent. An empty result means the
            // mechanism waits for a server challenge first.
            SASLClient.ProcessChallenge(InToken, out OutToken);
            string CurrentLine;
            if ((OutToken != null ? OutToken.Length : 0) == 0)
            {
               // No initial response, so AUTH carries only the mechanism name.
               CurrentLine = "AUTH " + SASLClient.MechanismName;
               SendText(CurrentLine + "\r\n");
               DoLog(TSBPOP3LogDirection.popSent, CurrentLine);
               SBUtils.__Global.ReleaseString(ref CurrentLine);
            }
            else
               if (!SBStrUtils.__Global.StringEquals(SASLClient.MechanismName, "NTLM", true))
               {
                  // Most mechanisms send the initial response inline on the AUTH line,
                  // base64-encoded.
                  CurrentLine = "AUTH " + SASLClient.MechanismName + " " + SBEncoding.__Global.Base64EncodeArray(OutToken, false);
                  SBUtils.__Global.ReleaseArray(ref OutToken);
                  SendText(CurrentLine + "\r\n");
                  DoLog(TSBPOP3LogDirection.popSent, CurrentLine);
                  SBUtils.__Global.ReleaseString(ref CurrentLine);
               }
               else
               {
                  // For NTLM the first token is not sent inline. The client sends bare "AUTH
                  // NTLM", waits for an empty "+ " continuation, and only then sends the token as
                  // its own line.
                  CurrentLine = "AUTH NTLM";
                  SendText(CurrentLine + "\r\n");
                  DoLog(TSBPOP3LogDirection.popSent, CurrentLine);
                  SBUtils.__Global.ReleaseString(ref CurrentLine);
                  CurrentLine = ReceiveLine();
                  if (!SBStrUtils.__Global.StringStartsWith(CurrentLine, "+ "))
                     throw new EElPOP3Error(108552, "Invalid format of server reply: %s", CurrentLine);
                  CurrentLine = SBEncoding.__Global.Base64EncodeArray(OutToken, false);
                  SendText(CurrentLine + "\r\n");
                  DoLog(TSBPOP3LogDirection.popSent, CurrentLine);
                  SBUtils.__Global.ReleaseString(ref CurrentLine);
               }
            // Each "+ " continuation carries a base64 challenge after the two-character prefix.
            // The client answers with one base64 line until the SASL client reports completion.
            CurrentLine = ReceiveLine();
            while (!SASLClient.Complete)
            {
               // A final +OK or -ERR arriving before the mechanism completes fails here as an
               // invalid reply, because it lacks the "+ " prefix.
               if (!SBStrUtils.__Global.StringStartsWith(CurrentLine, "+ "))
                  throw new EElPOP3Error(108552, "Invalid format of server reply: %s", CurrentLine);
               InToken = SBEncoding.__Global.Base64DecodeArray(SBStrUtils.__Global.StringSubstring(CurrentLine, 2));
               SBUtils.__Global.ReleaseString(ref CurrentLine);
               SASLClient.ProcessChallenge(InToken, out OutToken);
               SBUtils.__Global.ReleaseArray(ref InToken);
               CurrentLine = SBEncoding.__Global.Base64EncodeArray(OutToken, false);
               SBUtils.__Global.ReleaseArray(ref OutToken);
               SendText(CurrentLine + "\r\n");
               DoLog(TSBPOP3LogDirection.popSent, CurrentLine);
               SBUtils.__Global.ReleaseString(ref CurrentLine);
               CurrentLine = ReceiveLine();
            }
            // After the exchange, the next line must be a normal status reply. Only +OK moves the
            // session to popTransaction.
            if (!ParseReply(CurrentLine, out string Reason))
               throw new EElPOP3Error(108555, "Authorization failed. Server says: %s", Reason);
            FState = TSBPOP3State.popTransaction;
            SBUtils.__Global.ReleaseString(ref CurrentLine);
            SBUtils.__Global.ReleaseString(ref Reason);
         }
         finally
         {
            object Temp = SASLClient;
            SBUtils.__Global.FreeAndNil(ref Temp);
            SASLClient = (SBSASL.TElSASLClient) Temp;
         }
      }

      /// <summary>
      /// Returns true, if the module should report transferred data to the user.
      /// </summary>
      protected internal virtual bool LogNeeded()
      {
         return FOnLog != null;
      }

      /// <summary>
      /// Parses a POP3 reply into a success flag and an optional description. 
      /// </summary>
      /// <param name="Reply">
      /// Reply line to be parsed.
      /// </param>
      /// <param name="Reason">
      /// Optional server reply.
      /// </param>
      protected internal bool ParseReply(string Reply, out string Reason)
      {
         // An empty line cannot be classified and is treated as a protocol error, not as failure.
         if (SBStrUtils.__Global.StringIsEmpty(Reply))
            throw new EElPOP3Error(108551, "Server reply cannot be empty");
         Reason = SBStrUtils.__Global.EmptyString;
         bool Result;
         // Prefix matching is case-sensitive. "+OK" must appear exactly, but anything may follow,
         // so "+OKAY" also counts as success.
         if (SBStrUtils.__Global.StringStartsWith(Reply, "+OK"))
         {
            Result = true;
            if ((Reply.Length) == 3)
               return Result;
            // Reason holds the text after the status token, trimmed. For "+OK 2 320", Reason is "2
            // 320", which the STAT, LIST n and UIDL n parsers rely on.
            Reason = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(Reply, 3));
         }
         else
            if (SBStrUtils.__Global.StringStartsWith(Reply, "-ERR"))
            {
               Result = false;
               if ((Reply.Length) == 4)
                  return Result;
               Reason = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(Reply, 4));
            }
            else
               throw new EElPOP3Error(108552, "Invalid format of server reply: %s", Reply);
         return Result;
      }

      /// <summary>
      /// Receives a line of a response into the receive buffer.
      /// </summary>
      /// <returns>
      /// Number of bytes received, including trailing CRLF.
      /// </returns>
      protected internal int ReceiveBinary()
      {
         // Returns one complete line that still sits in FBuffer at FBufferFirst, CRLF included.
         // The caller must consume it by advancing FBufferFirst. If it does not, the next call
         // returns the same line again.
         int CRLFPos;
         int Result;
         while (true)
         {
            // A CRLF needs at least two bytes, so the buffer is not searched until that many are
            // pending.
            if ((FBufferLast - FBufferFirst) >= 2)
            {
               CRLFPos = __Global.CRLFPos(FBuffer, FBufferFirst, FBufferLast - FBufferFirst);
               if (CRLFPos >= 0)
               {
                  // The count runs from the start of the line to the byte after LF. For "+OK\r\n"
                  // starting at FBufferFirst 0, CRLFPos is 3 and the result is 5.
                  Result = (CRLFPos - FBufferFirst) + 2;
                  return Result;
               }
            }
            // A full buffer whose pending data already starts at index 0 cannot be compacted. The
            // line is then longer than MaxLineLength, and reading further would make no progress.
            if ((FBufferLast >= (FBuffer != null ? FBuffer.Length : 0)) && (FBufferFirst == 0))
               throw new EElPOP3Error(108554, "Server response contains too long line");
            // Pending bytes are moved to the front only when fewer than 10 bytes are free and
            // there is consumed space before them. This keeps memmoves rare, but the receive call
            // never gets a tiny window when space can be reclaimed.
            if ((((FBuffer != null ? FBuffer.Length : 0) - FBufferLast) < 10) && (FBufferFirst > 0))
            {
               SBUtils.__Global.SBMove(FBuffer, FBufferFirst, FBuffer, 0, FBufferLast - FBufferFirst);
               FBufferLast = FBufferLast - FBufferFirst;
               FBufferFirst = 0;
            }
            // Reads into all the free space after FBufferLast. One network read may bring several
            // lines; the extra ones stay buffered for later calls.
            Result = (FBuffer != null ? FBuffer.Length : 0) - FBufferLast;
            Result = ReceiveData(FBuffer, FBufferLast, Result, false);
            FBufferLast = FBufferLast + Result;
         }
      }

      /// <summary>
      /// Receives a single-line response and returns it. 
      /// </summary>
      /// <returns>
      /// Contents of line without the trailing CRLF.
      /// </returns>
      protected internal string ReceiveLine()
      {
         int Count = ReceiveBinary();
         // Count - 2 drops the CRLF from the returned text and from the log.
         string Line = SBUtils.__Global.StringOfBytes(FBuffer, FBufferFirst, Count - 2);
         DoLog(TSBPOP3LogDirection.popReceived, Line);
         FBufferFirst = FBufferFirst + Count;
         // Once everything buffered has been consumed, both indexes go back to 0. The next read
         // then gets the whole buffer, and ReceiveBinary rarely needs to compact.
         if (FBufferFirst == FBufferLast)
         {
            FBufferFirst = 0;
            FBufferLast = 0;
         }
         return Line;
      }

      /// <summary>
      /// Sends a command to the server and receives a response into the receive buffer.  
      /// </summary>
      /// <param name="Command">
      /// Command name and optional arguments.
      /// </param>
      /// <param name="Reason">
      /// Optional server reply.
      /// </param>
      protected internal bool SendCommand(string Command, out string Reason)
      {
         // Checks Active before sending. A closed connection raises here instead of inside the
         // transport.
         if (!Active)
            throw new EElPOP3Error(108545, "Cannot perform this operation on closed connection");
         SendText(Command + "\r\n");
         // The command is logged exactly as sent. With PASS, the log event therefore receives the
         // password.
         DoLog(TSBPOP3LogDirection.popSent, Command);
         string S = ReceiveLine();
         bool Result = ParseReply(S, out Reason);
         SBUtils.__Global.ReleaseString(ref S);
         return Result;
      }

      protected internal void EstablishSSLSession()
      {
         if (FState != TSBPOP3State.popAuthorization)
            __Global.RaiseInvalidStateError(FState);
         // STLS is valid only before login. A refusal throws, and the connection stays in plain
         // text.
         if (!SendCommand("STLS", out string S))
            throw new EElPOP3Error(108560, "Failed to establish SSL session. Server says: %s", S);
         SBUtils.__Global.ReleaseString(ref S);
         StartTLS();
         // Capabilities are fetched again after the TLS handshake, because a server may advertise
         // different extensions once encrypted. A CAPA refusal here is ignored.
         InternalGetCapabilities(false);
      }

      protected internal void SetMaxLineLength(int NewValue)
      {
         int OldValue;
         byte[] TempBuffer = null;
         OldValue = FBuffer != null ? FBuffer.Length : 0;
         // The buffer is one byte longer than the reported maximum line length. MaxLineLength
         // 10000 gives a 10001-byte buffer, and GetMaxLineLength subtracts the byte back.
         NewValue++;
         if (OldValue != NewValue)
         {
            // The check applies after the increment, so the smallest accepted MaxLineLength is 999
            // (buffer 1000).
            if (NewValue < 1000)
               throw new EElPOP3Error(108548, "Line length cannot be lesst then 1000 octets");
            // With nothing pending, the buffer is simply resized and its indexes reset.
            if (FBufferFirst == FBufferLast)
            {
               SBUtils.__Global.SetLength(ref FBuffer, NewValue);
               FBufferFirst = 0;
               FBufferLast = 0;
            }
            else
            {
               // Pending bytes are preserved. They are copied to the start of the new buffer,
               // which must be at least as large as the unread data.
               if ((FBufferLast - FBufferFirst) > NewValue)
                  throw new EElPOP3Error(108549, "Buffer of the specified size cannot hold the already received data");
               SBUtils.__Global.SetLength(ref TempBuffer, NewValue);
               SBUtils.__Global.SBMove(FBuffer, FBufferFirst, TempBuffer, 0, FBufferLast - FBufferFirst);
               FBuffer = TempBuffer;
               TempBuffer = null;
               FBufferLast = FBufferLast - FBufferFirst;
               FBufferFirst = 0;
            }
         }
      }

      protected internal void SetSSLMode(SBSSLCommon.TSBSSLMode Value)
      {
         // The mode can change only while disconnected, because it decides whether SSL is
         // negotiated when the connection opens.
         if (Active)
            throw new EElPOP3Error(108546, "Cannot perform this operation on open connection");
         if (FSSLMode != Value)
         {
            // The port follows the mode only while it still holds the other mode's standard port.
            // Leaving implicit SSL turns 995 into 110, and leaving transparent mode turns 110 into
            // 995. A custom port is left alone.
            if ((FSSLMode == SBSSLCommon.TSBSSLMode.sslmSSLImplicit) && (Port == 995))
               Port = 110;
            else
               if ((FSSLMode == SBSSLCommon.TSBSSLMode.sslmSSLExplicit) && (Port == 110))
                  Port = 995;
            FSSLMode = Value;
            // Only sslmSSLImplicit enables the SSL layer at connect time. Explicit mode starts in plain
            // text and may upgrade later through STLS.
            FClient.Enabled = FSSLMode == SBSSLCommon.TSBSSLMode.sslmSSLImplicit;
         }
      }

      protected internal bool GetExtAPOPSupported()
      {
         if (!Active)
            throw new EElPOP3Error(108545, "Cannot perform this operation on closed connection");
         // APOP availability depends only on whether the greeting carried a <...> timestamp. It is
         // meaningful only while connected.
         return FTimestamp != null;
      }

      protected internal int GetMaxLineLength()
      {
         return (FBuffer != null ? FBuffer.Length : 0) - 1;
      }

      protected internal bool GetSSLActive()
      {
         return FClient.Active;
      }

      /// <summary>
      /// FSASLMechanismsList stores entries of the form "Name=priority". Presence of the name means
      /// the mechanism is enabled.
      /// </summary>
      protected internal bool GetSASLMechanism(string Name)
      {
         return FSASLMechanismsList.IndexOfName(Name) != -1;
      }

      protected internal void SetSASLMechanism(string Name, bool Value)
      {
         int Index = FSASLMechanismsList.IndexOfName(Name);
         // Enabling an absent mechanism adds it with priority 0. Enabling one that is already
         // present leaves its priority unchanged.
         if ((Index == -1) && Value)
            FSASLMechanismsList.Add(Name + "=0");
         if ((Index >= 0) && !Value)
            FSASLMechanismsList.RemoveAt(Index);
      }

      protected internal int GetSASLMechanismPriority(string Name)
      {
         // A disabled mechanism, or a priority that is not a number, reads as 0.
         return SBStrUtils.__Global.StrToIntDef(FSASLMechanismsList.Value(Name), 0);
      }

      protected internal void SetSASLMechanismPriority(string Name, int Value)
      {
         int Index = FSASLMechanismsList.IndexOfName(Name);
         // Only enabled mechanisms can receive a priority. Setting one re-adds the entry at the
         // end of the list.
         if (Index >= 0)
         {
            FSASLMechanismsList.RemoveAt(Index);
            FSASLMechanismsList.Add(Name + "=" + SBStrUtils.__Global.IntToStr(Value));
         }
      }

      /// <summary>
      /// The keys are the authorization bit values: 1 for USER, 2 for APOP, 4 for SASL. Any other
      /// value, including a combination of bits, has priority 0.
      /// </summary>
      protected internal int GetAuthPriority(short Auth)
      {
         int Result;
         switch (Auth)
         {
            case 1:
               {
                  Result = FAuthUserPriority;
                  break;
               }

            case 2:
               {
                  Result = FAuthApopPriority;
                  break;
               }

            case 4:
               {
                  Result = FAuthSaslPriority;
                  break;
               }

            default:
               {
                  Result = 0;
                  break;
               }
         }
         return Result;
      }

      protected internal void SetAuthPriority(short Auth, int Value)
      {
         switch (Auth)
         {
            case 1:
               {
                  FAuthUserPriority = Value;
                  break;
               }

            case 2:
               {
                  FAuthApopPriority = Value;
                  break;
               }

            case 4:
               {
                  FAuthSaslPriority = Value;
                  break;
               }
         }
      }

      protected internal bool GetAuthorization(short Auth)
      {
         // Returns true only when every bit in Auth is enabled. Passing 0 always yields true.
         return (Auth & FAuthorizations) == Auth;
      }

      protected internal void SetAuthorization(short Auth, bool Value)
      {
         if (Value)
            FAuthorizations = (short) (FAuthorizations | Auth);
         else
            FAuthorizations = (short) (FAuthorizations & ~Auth);
      }

      public TElPOP3Client()
      {
         FAutoCAPA = TSBPOP3AutoCAPAMode.capaBoth;
         FBufferFirst = 0;
         FBufferLast = 0;
         FExtUIDLSupported = true;
         FExtUSERSupported = true;
         FTimestamp = null;
         // Set through the property, so the receive buffer is allocated here with 10001 bytes.
         MaxLineLength = 10000;
         Port = 110;
         FPassword = SBStrUtils.__Global.EmptyString;
         FUsername = SBStrUtils.__Global.EmptyString;
         FImplementation = SBStrUtils.__Global.EmptyString;
         // Set through the property, which also sets whether SSL is enabled on the underlying
         // client.
         SSLMode = SBSSLCommon.TSBSSLMode.sslmSSLExplicit;
         FSASLMechanismsList = new SBStringList.TElStringList();
         // Only USER is allowed by default. APOP and SASL have priorities but stay disabled until
         // enabled explicitly.
         FAuthorizations = (short) TSBPOP3AuthorizationKind.Authorization_USER;
         // A higher value means a stronger preference. With these defaults, SASL beats APOP, which
         // beats USER, once they are enabled and supported.
         SetAuthPriority((short) TSBPOP3AuthorizationKind.Authorization_USER, 1);
         SetAuthPriority((short) TSBPOP3AuthorizationKind.Authorization_APOP, 2);
         SetAuthPriority((short) TSBPOP3AuthorizationKind.Authorization_SASL, 3);
      }
      /// <summary>
      /// it destructor
      /// </summary>
      public override void Destroy()
      {
         object Temp = FSASLMechanismsList;
         SBUtils.__Global.FreeAndNil(ref Temp);
         FSASLMechanismsList = (SBStringList.TElStringList) Temp;
         SBUtils.__Global.ReleaseArray(ref FBuffer);
         SBUtils.__Global.ReleaseArray(ref FTimestamp);
         // The second argument asks for the password string to be wiped when it is released.
         SBUtils.__Global.ReleaseString(ref FPassword, true);
         SBUtils.__Global.ReleaseString(ref FUsername);
         SBUtils.__Global.ReleaseString(ref FImplementation);
         base.Destroy();
      }
      public override void Close(bool Silent = false)
      {
         string S = null;
         // A non-silent close says QUIT first. On POP3 this also commits the DELE commands of the
         // session.
         if (!Silent)
         {
            try
            {
               SendCommand("QUIT", out S);
            }
            catch (System.Exception E)
            {
               // A failing QUIT does not stop the close, unless the global handler asks for the
               // exception to be rethrown. The transport is then closed silently.
               if (SBUtils.__Global.DefaultExceptionHandler(E))
                  throw;
               Silent = true;
            }
            SBUtils.__Global.ReleaseString(ref S);
         }
         base.Close(Silent);
         // These are reset to the assumptions used before any CAPA: USER and UIDL are assumed
         // supported, and APOP is known only after the next greeting.
         FExtUIDLSupported = true;
         FExtUSERSupported = true;
         FTimestamp = null;
         FExtAPOPSupported = false;
         FBufferFirst = 0;
         FBufferLast = 0;
         FState = TSBPOP3State.popAuthorization;
         System.Array.Clear(FBuffer, 0, FBuffer.Length);
         // The server's SASL mechanisms are known again only after the next CAPA; the mechanisms
         // enabled on this client stay.
         FExtSASLMechanisms = null;
      }
      /// <summary>
      /// <para>
      /// Deletes the specified message.
      /// </para>
      /// </summary>
      /// <param name="Index">
      /// 1-based index of the message to be deleted.
      /// </param>
      /// <remarks>
      /// <para>
      /// This method is used to delete a message from the server mailbox. 
      /// Please note that the scale of <c>Index</c> corresponds to the
      /// scale prevailing during the database's state, and <c>Index</c> will
      /// never designate a deleted message. Deletion of a message, however,
      /// will change the indexes of messages to follow. GetMessageIDList
      /// method can be used to guarantee uninterrupted tracking of all messages
      /// on the server.
      /// </para>
      /// <note type="caution">
      /// Calling the <b>Reset</b> method will result in rolling back the changes.
      /// This method can only be called when connected to the POP3 server.
      /// </note>
      /// </remarks>
      public void DeleteMessage(int Index)
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         // DELE only marks the message. Indexes of the other messages stay valid until the session
         // ends, and Reset undoes the marks.
         if (!SendCommand("DELE " + Index.ToString(), out string S))
            throw new EElPOP3Error(108557, "Failed to delete the message #%d. Server says: %s", Index, S);
      }
      /// <summary>
      /// <para>
      /// Retrieves the list of POP3 server capabilities.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This method is called internally by Login call unless AutoCAPA property
      /// is set to capaNone.
      /// </para>
      /// </remarks>
      public void GetCapabilities()
      {
         InternalGetCapabilities(true);
      }
      /// <summary>
      /// <para>
      /// Determines the number of messages on the server.
      /// </para>
      /// </summary>
      /// <param name="Messages">
      /// Number of messages on the server.
      /// </param>
      /// <param name="TotalSize">
      /// Total size of all messages.
      /// </param>
      /// <remarks>
      /// <para>
      /// This method is used to determine the number of messages on the server and the total size
      /// of all these messages. For non-blocking applications, please use GetMailboxInfoAsync. 
      /// </para>
      /// </remarks>
      public void GetMailboxInfo(out int Messages, out long TotalSize)
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         TotalSize = 0;
         string S = default;
         try
         {
            // STAT returns "+OK count size". RaiseMailboxInfoError always throws, so the code
            // after each check runs only on valid input.
            if (!SendCommand("STAT", out S))
               RaiseMailboxInfoError(S);
            // For "+OK 2 320", Reason is "2 320", the space is at index 1, Messages becomes 2 and
            // TotalSize becomes 320.
            int i = SBStrUtils.__Global.StringIndexOf(S, ' ');
            if (i < 0)
               RaiseMailboxInfoError(S);
            if (!SBStrUtils.__Global.TryStrToInt(S.Substring(0, i - 0).TrimStart(), out Messages))
               RaiseMailboxInfoError(S);
            if (!SBStrUtils.__Global.TryStrToInt64(S.Substring(i + 1).Trim(), out TotalSize))
               RaiseMailboxInfoError(S);
         }
         finally
         {
            SBUtils.__Global.ReleaseString(ref S);
         }
      }
      /// <summary>
      /// <para>
      /// Determines the size of all messages on the server.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This method is used to determine the size of all messages on the server.
      /// For non-blocking applications, please use GetMailboxSizeAsync. 
      /// </para>
      /// </remarks>
      public long GetMailboxSize()
      {
         // Each of these wrappers issues a separate STAT command.
         GetMailboxInfo(out int dummy, out long Result);
         return Result;
      }
      /// <summary>
      /// <para>
      /// Determines the number of messages on the server.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This method is used to determine the number of messages on the server.
      /// For non-blocking applications, please use GetMessageCountAsync. 
      /// </para>
      /// </remarks>
      public int GetMessageCount()
      {
         GetMailboxInfo(out int Result, out long dummy);
         return Result;
      }
      /// <summary>
      /// <para>
      /// Gets the ID of the specified message on the server.
      /// </para>
      /// </summary>
      /// <param name="Index">
      /// 1-based index of the message.
      /// </param>
      /// <remarks>
      /// <para>
      /// This method is used to get ID of a message with the specified index.
      /// For non-blocking applications, please use GetMessageIDAsync. 
      /// </para>
      /// </remarks>
      public string GetMessageID(int Index)
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         if (!SendCommand("UIDL " + Index.ToString(), out string S))
            throw new EElPOP3Error(108561, "Failed to get ID of message #%d. Server says: %s", Index, S);
         // A reply to "UIDL 3" must read "3 <uid>". A different echoed index, or no uid, is
         // treated as a malformed reply.
         S = SBStrUtils.__Global.StringTrim(S);
         string Result;
         int SpacePos = SBStrUtils.__Global.StringIndexOf(S, ' ');
         if (SpacePos > 0 && SBStrUtils.__Global.TryStrToInt(SBStrUtils.__Global.StringSubstring(S, 0, SpacePos - 0), out int ReportedIndex) && (ReportedIndex == Index))
            Result = SBStrUtils.__Global.StringTrimStart(SBStrUtils.__Global.StringSubstring(S, SpacePos + 1));
         else
            throw new EElPOP3Error(108552, "Invalid format of server reply: %s", S);
         SBUtils.__Global.ReleaseString(ref S);
         return Result;
      }
      /// <summary>
      /// List of message ids
      /// </summary>
      public void GetMessageIDList(ref TSBPOP3MessageID[] List)
      {
         List = GetMessageIDList();
      }
      /// <summary>
      /// <para>
      /// Gets list of IDs of all messages on the server.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This method is used to receive IDs of messages on the server.
      /// The scale of <c>Index</c> corresponds to the
      /// scale prevailing during the database's state, and <c>Index</c> will
      /// never designate a deleted message.
      /// For non-blocking applications, please use GetMessageIDListAsync. 
      /// </para>
      /// </remarks>
      public TSBPOP3MessageID[] GetMessageIDList()
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         string S;
         if (!SendCommand("UIDL", out S))
            throw new EElPOP3Error(108562, "Failed to get all IDs. Server says: %s", S);
         SBUtils.__Global.ReleaseString(ref S);
         int i, Index, Pos;
         // Entries are collected in server order. Index comes from each line, not from the counter
         // i, which is used only for error text.
         System.Collections.ArrayList D = new System.Collections.ArrayList();
         TSBPOP3MessageID T = default;
         try
         {
            i = 1;
            while (true)
            {
               S = ReceiveLine();
               // Lines are compared with "." before trimming, so only an exact terminator line
               // ends the list.
               if (SBStrUtils.__Global.StringEquals(S, "."))
                  break;
               S = SBStrUtils.__Global.StringTrim(S);
               Pos = SBStrUtils.__Global.StringIndexOf(S, ' ');
               // A separator at position 0 or none at all means the index or the uid is missing.
               if (Pos <= 0)
                  throw new EElPOP3Error(108561, "Failed to get ID of message #%d. Server says: %s", i, S);
               if (!SBStrUtils.__Global.TryStrToInt(SBStrUtils.__Global.StringSubstring(S, 0, Pos - 0), out Index))
                  throw new EElPOP3Error(108552, "Invalid format of server reply: %s", S);
               T = new TSBPOP3MessageID();
               T.Index = Index;
               T.ID = S.Substring(Pos + 1).TrimStart();
               D.Add(T);
               SBUtils.__Global.ReleaseString(ref S);
               i++;
            }
            // Returns an empty array when the mailbox is empty.
            return D.ToArray(typeof(TSBPOP3MessageID)) as TSBPOP3MessageID[];
         }
         finally
         {
            for (Pos = 0; Pos < D.Count; Pos++)
            {
               T = (TSBPOP3MessageID) D[Pos];
               T.Dispose();
            }
            object Temp = D;
            SBUtils.__Global.FreeAndNil(ref Temp);
            D = (System.Collections.ArrayList) Temp;
         }
      }
      /// <summary>
      /// Fills the specified list with indexes and sizes of all messages on the server.
      /// </summary>
      /// <remarks>
      /// <para>
      /// This method is used to receive sizes of messages on the server.
      /// The scale of <c>Index</c> corresponds to the
      /// scale prevailing during the database's state, and <c>Index</c> will
      /// never designate a deleted message.
      /// For non-blocking applications, please use GetMessageListAsync. 
      /// </para>
      /// </remarks>
      public void GetMessageList(ref TSBPOP3MessageSize[] List)
      {
         List = GetMessageList();
      }
      /// <summary>
      /// <para>
      /// Creates and returns the list of indexes and sizes of all the messages on the server.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This method is used to receive sizes of messages on the server.
      /// The scale of <c>Index</c> corresponds to the
      /// scale prevailing during the database's state, and <c>Index</c> will
      /// never designate a deleted message.
      /// For non-blocking applications, please use GetMessageListAsync. 
      /// </para>
      /// </remarks>
      public TSBPOP3MessageSize[] GetMessageList()
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         string S;
         // LIST returns one "index size" line per undeleted message, then a "." line.
         if (!SendCommand("LIST", out S))
            throw new EElPOP3Error(108562, "Failed to get all IDs. Server says: %s", S);
         SBUtils.__Global.ReleaseString(ref S);
         int i, Index, Pos;
         long Size = default;
         System.Collections.ArrayList D = new System.Collections.ArrayList();
         TSBPOP3MessageSize T = default;
         try
         {
            i = 1;
            while (true)
            {
               S = ReceiveLine();
               if (SBStrUtils.__Global.StringEquals(S, "."))
                  break;
               S = SBStrUtils.__Global.StringTrim(S);
               Pos = SBStrUtils.__Global.StringIndexOf(S, ' ');
               if (Pos <= 0)
                  throw new EElPOP3Error(108561, "Failed to get ID of message #%d. Server says: %s", i, S);
               if (!SBStrUtils.__Global.TryStrToInt(SBStrUtils.__Global.StringSubstring(S, 0, Pos - 0), out Index))
                  throw new EElPOP3Error(108552, "Invalid format of server reply: %s", S);
               // Sizes are parsed as 64-bit values. For "1 120", Index is 1 and Size is 120.
               if (!SBStrUtils.__Global.TryStrToInt64(SBStrUtils.__Global.StringTrimStart(SBStrUtils.__Global.StringSubstring(S, Pos + 1)), out Size))
                  throw new EElPOP3Error(108552, "Invalid format of server reply: %s", S);
               T = new TSBPOP3MessageSize();
               T.Index = Index;
               T.Size = Size;
               D.Add(T);
               i++;
            }
            return D.ToArray(typeof(TSBPOP3MessageSize)) as TSBPOP3MessageSize[];
         }
         finally
         {
            object Temp = D;
            SBUtils.__Global.FreeAndNil(ref Temp);
            D = (System.Collections.ArrayList) Temp;
         }
      }
      /// <summary>
      /// <para>
      /// Determines the size of the specified message on the server.
      /// </para>
      /// </summary>
      /// <param name="Index">
      /// 1-based index of the message.
      /// </param>
      /// <remarks>
      /// <para>
      /// This method is used to determine the size of a message on the server.
      /// For non-blocking applications, please use GetMessageSizeAsync.
      /// </para>
      /// </remarks>
      public long GetMessageSize(int Index)
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         // LIST with an argument answers on the status line itself. For "+OK 2 320", the echoed
         // index must be 2 and the size is 320.
         if (!SendCommand("LIST " + SBStrUtils.__Global.IntToStr(Index), out string S))
            throw new EElPOP3Error(108561, "Failed to get ID of message #%d. Server says: %s", Index, S);
         int SpacePos, ReportedIndex;
         SpacePos = SBStrUtils.__Global.StringIndexOf(S, ' ');
         long Result = default;
         if (SpacePos >= 0 && SBStrUtils.__Global.TryStrToInt(SBStrUtils.__Global.StringSubstring(S, 0, SpacePos - 0), out ReportedIndex) && ReportedIndex == Index && SBStrUtils.__Global.TryStrToInt64(SBStrUtils.__Global.StringSubstring(S, SpacePos + 1), out Result))
         {
            SBUtils.__Global.ReleaseString(ref S);
            return Result;
         }
         else
            throw new EElPOP3Error(108552, "Invalid format of server reply: %s", S);
      }
      /// <summary>
      /// <para>
      /// Performs login to the POP3 server.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// Of the enabled authorization methods supported by the server, the one
      /// with the greatest priority is used.
      /// For non-blocking applications, please use LoginAsync version of the method.
      /// </para>
      /// </remarks>
      public void Login()
      {
         // With UseSSL in transparent mode, Login upgrades the existing connection through STLS
         // before sending any credentials. In sslmSSLImplicit mode, TLS is already active from Open.
         if (FUseSSL)
         {
            if (FSSLMode == SBSSLCommon.TSBSSLMode.sslmSSLExplicit)
               EstablishSSLSession();
         }
         // At least one method bit must be enabled, otherwise no choice is possible.
         if (FAuthorizations == 0)
            throw new EElPOP3Error(108555, "No authorization method allowed. At least one authorization method required");
         int Priority, Temp;
         short Method;
         // The first pick follows availability: SASL if the server advertised it and it is
         // enabled, then APOP if the greeting had a timestamp, then USER. USER needs no server
         // capability.
         if (FExtSASLSupported && get_Authorization((short) TSBPOP3AuthorizationKind.Authorization_SASL))
            Method = (short) TSBPOP3AuthorizationKind.Authorization_SASL;
         else
            if (FExtAPOPSupported && get_Authorization((short) TSBPOP3AuthorizationKind.Authorization_APOP))
               Method = (short) TSBPOP3AuthorizationKind.Authorization_APOP;
            else
               if (get_Authorization((short) TSBPOP3AuthorizationKind.Authorization_USER))
                  Method = (short) TSBPOP3AuthorizationKind.Authorization_USER;
               else
                  throw new EElPOP3Error(108555, "No authorization method allowed. At least one authorization method required");
         // The later steps compare priorities. APOP replaces the first pick only with a strictly
         // greater priority, and USER then does the same. Equal priorities keep the earlier
         // choice.
         Priority = get_AuthorizationPriorities(Method);
         // With USER 5, APOP 2 and SASL 3, and both SASL and APOP available, SASL is picked first.
         // APOP at 2 loses, then USER at 5 wins.
         if ((Method != (short) TSBPOP3AuthorizationKind.Authorization_APOP) && FExtAPOPSupported && get_Authorization((short) TSBPOP3AuthorizationKind.Authorization_APOP))
         {
            Temp = get_AuthorizationPriorities((short) TSBPOP3AuthorizationKind.Authorization_APOP);
            if (Temp > Priority)
            {
               Method = (short) TSBPOP3AuthorizationKind.Authorization_APOP;
               Priority = Temp;
            }
         }
         if (Method != (short) TSBPOP3AuthorizationKind.Authorization_USER)
         {
            if (get_Authorization((short) TSBPOP3AuthorizationKind.Authorization_USER))
            {
               Temp = get_AuthorizationPriorities((short) TSBPOP3AuthorizationKind.Authorization_USER);
               if (Temp > Priority)
                  Method = (short) TSBPOP3AuthorizationKind.Authorization_USER;
            }
         }
         switch (Method)
         {
            case (short) TSBPOP3AuthorizationKind.Authorization_USER:
               {
                  LoginUSER();
                  break;
               }

            case (short) TSBPOP3AuthorizationKind.Authorization_APOP:
               {
                  LoginAPOP();
                  break;
               }

            case (short) TSBPOP3AuthorizationKind.Authorization_SASL:
               {
                  LoginSASL();
                  break;
               }
         }
         // Post-login CAPA catches extensions that a server advertises only in the transaction
         // state. A refusal here is ignored.
         if ((FAutoCAPA == TSBPOP3AutoCAPAMode.capaOnLogin) || (FAutoCAPA == TSBPOP3AutoCAPAMode.capaBoth))
            InternalGetCapabilities(false);
      }
      public override void Open()
      {
         SBUtils.__Global.CheckLicenseKey(4);
         if (!SBUtils.__Global.SwSPackageIncluded(19))
            throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
         if (SBUtils.__Global.GetTimeLen() != 1)
            __Global.TickCounter();
         if (SBStrUtils.__Global.StringIsEmpty(Address))
            throw new EElPOP3Error(108550, "No POP3 server address specified");
         // The server greeting is read right after connecting. No command may be sent before it,
         // or replies would fall out of step.
         base.Open();
         string S = ReceiveLine();
         int Pos1 = SBStrUtils.__Global.StringIndexOf(S, '<');
         int Pos2 = SBStrUtils.__Global.StringIndexOf(S, '>');
         // An APOP timestamp is the first "<...>" span of the greeting, brackets included. For
         // "+OK ready <1.2@host>", it is "<1.2@host>".
         if ((Pos1 >= 0) && (Pos2 >= 0) && (Pos2 > Pos1))
         {
            FTimestamp = SBUtils.__Global.BytesOfString(SBStrUtils.__Global.StringSubstring(S, Pos1, Pos2 - Pos1 + 1));
            FExtAPOPSupported = true;
         }
         SBUtils.__Global.ReleaseString(ref S);
         // CAPA after connecting runs after the greeting has been consumed. A refusal from an
         // older server is ignored.
         if ((FAutoCAPA == TSBPOP3AutoCAPAMode.capaOnConnect) || (FAutoCAPA == TSBPOP3AutoCAPAMode.capaBoth))
            InternalGetCapabilities(false);
      }
      /// <summary>
      /// <para>
      /// Issues the NOOP command.
      /// </para>
      /// </summary>
      public void Noop()
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         string S;
         // The status is ignored. Only transport errors and unparsable replies surface.
         SendCommand("NOOP", out S);
         SBUtils.__Global.ReleaseString(ref S);
      }
      /// <summary>
      /// <para>
      /// Issues the NOOP command.
      /// </para>
      /// </summary>
      public void Ping()
      {
         Noop();
      }
      /// <summary>
      /// <para>
      /// Receives the content of a message from server.
      /// </para>
      /// </summary>
      /// <param name="Index">
      /// 1-based index of the message.
      /// </param>
      /// <remarks>
      /// <para>
      /// This method is used to receive the content of a message with the specified index.
      /// For non-blocking applications, please use ReceiveMessageAsync.
      /// When the message content is received, the MessageLine event is fired for each line of
      /// the message. 
      /// </para>
      /// </remarks>
      public void ReceiveMessage(int Index)
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         string S;
         if (!SendCommand("RETR " + SBStrUtils.__Global.IntToStr(Index), out S))
            throw new EElPOP3Error(108556, "Failed to retrive the message #%d. Server says: %s", Index, S);
         SBUtils.__Global.ReleaseString(ref S);
         // Reads until the lone "." terminator. A line starting with an extra dot is unstuffed
         // before the handler sees it, so "..end" is delivered as ".end".
         while (true)
         {
            S = ReceiveLine();
            if (SBStrUtils.__Global.StringEquals(S, "."))
               break;
            if ((S.Length > 0) && (S[0] == '.'))
               S = SBStrUtils.__Global.StringSubstring(S, 1);
            DoMessageLine(S);
            SBUtils.__Global.ReleaseString(ref S);
         }
      }
      /// <summary>
      /// <para>
      /// Receives the content of a message from server in a variable-length buffer.
      /// </para>
      /// </summary>
      /// <param name="Index">
      /// 1-based index of the message.
      /// </param>
      /// <param name="Buffer">
      /// Target buffer for the message.
      /// </param>
      /// <param name="Offset">
      /// Offset in target buffer.
      /// </param>
      /// <param name="Count">
      /// Size of target buffer.
      /// </param>
      /// <returns>
      /// Amount of bytes received.
      /// </returns>
      /// <remarks>
      /// <para>
      /// This method is used to receive the content of a message with the specified index.
      /// For non-blocking applications, please use ReceiveMessageAsync. 
      /// </para>
      /// </remarks>
      public int ReceiveMessage(int Index, byte[] Buffer, int Offset, int Count)
      {
         int Result;

         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         long len = -1L;
         // The message size is requested with a separate LIST only when a progress handler is
         // attached. Without one, len stays -1 and the size check below is skipped.
         if (FOnProgress != null)
         {
            try
            {
               len = GetMessageSize(Index);
            }
            catch (System.Exception E)
            {
               if (SBUtils.__Global.DefaultExceptionHandler(E))
                  throw;
            }
         }
         // A message larger than the remaining space is refused before RETR. The buffer is
         // untouched and the connection stays in step.
         if ((len >= 0) && (len > Count))
            throw new EElPOP3Error(108553, "Insufficient buffer space");
         if (!SendCommand("RETR " + SBStrUtils.__Global.IntToStr(Index), out string S))
            throw new EElPOP3Error(108556, "Failed to retrive the message #%d. Server says: %s", Index, S);
         SBUtils.__Global.ReleaseString(ref S);
         Result = 0;
         while (true)
         {
            // Cancelling in the middle of a transfer leaves unread message data on the connection.
            // The connection is therefore closed without QUIT, and the bytes received so far are
            // returned.
            if (DoProgressCancel(Result, len))
            {
               Close(true);
               return Result;
            }
            int Count1 = ReceiveBinary();
            // A 3-byte line starting with '.' is the ".\r\n" terminator. It is consumed here and
            // never copied.
            if ((Count1 == 3) && (FBuffer[FBufferFirst] == '.'))
            {
               DoLog(TSBPOP3LogDirection.popReceived, ".");
               FBufferFirst = FBufferFirst + 3;
               break;
            }
            // Skipping the stuffed dot in the buffer makes the copy below start one byte later.
            // For "..x\r\n", Count1 drops from 5 to 4 and ".x\r\n" is stored.
            if (FBuffer[FBufferFirst] == '.')
            {
               FBufferFirst++;
               Count1--;
            }
            // The caller's buffer must hold every line in full. A line that does not fit throws,
            // which also leaves the rest of the message unread.
            if ((Count == 0) || (Count1 > Count) || ((Offset + Count1) > (Buffer != null ? Buffer.Length : 0)))
               throw new EElPOP3Error(108553, "Insufficient buffer space");
            CopyBinary(Buffer, Offset, Count1);
            Offset = Offset + Count1;
            // Message lines are stored with their CRLF. Offset and Count track the remaining
            // space, and Result counts the bytes stored.
            Count = Count - Count1;
            Result = Result + Count1;
         }
         return Result;
      }
      /// <summary>
      /// <para>
      /// Receives the content of a message from server in a variable-length buffer.
      /// </para>
      /// </summary>
      /// <param name="Index">
      /// 1-based index of the message.
      /// </param>
      /// <param name="Stream">
      /// Stream to save the message to.
      /// </param>
      /// <remarks>
      /// <para>
      /// This method is used to receive the content of a message with the specified index. 
      /// For non-blocking applications, please use ReceiveMessageAsync.
      /// </para>
      /// </remarks>
      public void ReceiveMessage(int Index, System.IO.Stream Stream)
      {
         long TotalProgress;

         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         long len = -1L;
         if (FOnProgress != null)
         {
            try
            {
               len = GetMessageSize(Index);
            }
            catch (System.Exception E)
            {
               if (SBUtils.__Global.DefaultExceptionHandler(E))
                  throw;
            }
         }
         if (!SendCommand("RETR " + SBStrUtils.__Global.IntToStr(Index), out string S))
            throw new EElPOP3Error(108556, "Failed to retrive the message #%d. Server says: %s", Index, S);
         SBUtils.__Global.ReleaseString(ref S);
         TotalProgress = 0;
         while (true)
         {
            if (DoProgressCancel(TotalProgress, len))
            {
               Close(true);
               return;
            }
            int Count = ReceiveBinary();
            if ((Count == 3) && (FBuffer[FBufferFirst] == '.'))
            {
               DoLog(TSBPOP3LogDirection.popReceived, ".");
               FBufferFirst = FBufferFirst + 3;
               break;
            }
            CopyBinary(Stream, Count);
            // Progress counts bytes received, CRLFs and stuffed dots included. It may therefore
            // differ slightly from the size reported by LIST.
            TotalProgress = TotalProgress + Count;
         }
      }
      /// <summary>
      /// Downloads the specified message and assigns it to the specified variable object
      /// of type TElMessage.
      /// </summary>
      /// <param name="Index">
      /// 1-based index of the message.
      /// </param>
      /// <param name="HeaderCharset">
      /// Header charset is the code page used to convert the header text of the message.
      /// If left empty, 'mime-version:' header will be looked up and the heade will be converted
      /// to UTF codepage.
      /// </param>
      /// <param name="BodyCharset">
      /// Body charset is the code page used to convert the text of the message.
      /// </param>
      /// <param name="Options">
      /// Parsing options.
      /// </param>
      /// <param name="IgnoreHeaderNativeCharset">
      /// If HeaderCharset is empty, 'mime-version:' header will be looked up and the heade will be converted
      /// to UTF codepage if there this header is valid and declares correstonfing codepage. If
      /// IgnoreNativeCharset is specified, no attemtpt to look up the header will be made and
      /// Eol will be used.
      /// </param>
      /// <param name="IgnoreBodyNativeCharset">
      /// 'content-type' header will be looked up and the header will be converted
      /// to UTF codepage if there this header is valid and declares correstonfing codepage. If
      /// IgnoreNativeCharset is specified, no attemtpt to look up the header will be made and
      /// Eol will be used.
      /// </param>
      /// <param name="ActivatePartHandlers">
      /// A flag which defines if the part handlers need to be activated during the parsing process or not.
      /// </param>
      /// <param name="Message">
      /// Target message object.
      /// </param>
      /// <returns>
      /// <para>
      /// Index of the first unparsed byte in Buffer.
      /// </para>
      /// </returns>
      /// <remarks>
      /// <para>
      /// This method is used to receive the content of a message with the specified index,
      /// and put it into the specified message object.
      /// For non-blocking applications, please use ReceiveMessageAsync.
      /// </para>
      /// </remarks>
      public int ReceiveMessage(int Index, string HeaderCharset, string BodyCharset, short Options, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool ActivatePartHandlers, out SBMIME.TElMessage Message)
      {
         // Returned unchanged only if ParseMessage is never reached. In every other path, an
         // exception leaves the method first.
         int Result = 8;
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         System.IO.Stream S = new System.IO.MemoryStream();
         try
         {
            ReceiveMessage(Index, S);
            Message = new SBMIME.TElMessage(SBStrUtils.__Global.EmptyString);
            try
            {
               // The stream is rewound, because ReceiveMessage left its position at the end.
               S.Position = 0;
               Result = Message.ParseMessage(S, HeaderCharset, BodyCharset, Options, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, ActivatePartHandlers);
            }
            catch (System.Exception)
            {
               // The half-built message is freed and the out parameter set to null, so a failed
               // parse never hands back a partly filled object.
               object Temp = Message;
               SBUtils.__Global.FreeAndNil(ref Temp);
               Message = (SBMIME.TElMessage) Temp;
               throw;
            }
         }
         finally
         {
            object Temp = S;
            SBUtils.__Global.FreeAndNil(ref Temp);
            S = (System.IO.Stream) Temp;
         }
         return Result;
      }
      /// <summary>
      /// Receives the message header only into a MIME header object.
      /// </summary>
      /// <param name="Index">
      /// 1-based index of the message on server.
      /// </param>
      /// <param name="Charset">
      /// Charset used to translate to body text.
      /// </param>
      /// <param name="IgnoreNativeCharset">
      /// Native charset will not be used to unleash other charsets during parsing.
      /// </param>
      /// <param name="Header">
      /// Target header object.
      /// </param>
      /// <returns>
      /// Index of the first unparsed byte in Buffer.
      /// </returns>
      public int ReceiveMessageHeader(int Index, ref string Charset, bool IgnoreNativeCharset, out SBMIME.TElMessageHeader Header)
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         // TOP with 0 lines returns the header block only. Lines are joined again with CRLF so the
         // header parser sees the original line endings.
         if (!SendCommand("TOP " + SBStrUtils.__Global.IntToStr(Index) + " 0", out string S))
            throw new EElPOP3Error(108563, "Failed to get header of message #%d. Server says: %s", Index, S);
         string TempBuffer;
         System.Text.StringBuilder Builder = new System.Text.StringBuilder();
         try
         {
            while (true)
            {
               S = ReceiveLine();
               // Lines are compared with "." exactly, and other lines are appended as received. No
               // dot-unstuffing is done here.
               if (SBStrUtils.__Global.StringEquals(S, "."))
                  break;
               Builder.Append(S);
               Builder.Append("\r\n");
               SBUtils.__Global.ReleaseString(ref S);
            }
            TempBuffer = Builder.ToString();
         }
         finally
         {
            object Temp = Builder;
            SBUtils.__Global.FreeAndNil(ref Temp);
            Builder = (System.Text.StringBuilder) Temp;
         }
         Header = new SBMIME.TElMessageHeader();
         int Result;
         try
         {
            Result = Header.Parse(SBUtils.__Global.AnsiStringOfString(TempBuffer), ref Charset, IgnoreNativeCharset);
            SBUtils.__Global.ReleaseString(ref TempBuffer);
         }
         catch (System.Exception)
         {
            SBUtils.__Global.ReleaseString(ref TempBuffer);
            object Temp = Header;
            SBUtils.__Global.FreeAndNil(ref Temp);
            Header = (SBMIME.TElMessageHeader) Temp;
            throw;
         }
         return Result;
      }
      public void ReceiveMessageIDList()
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         if (!SendCommand("UIDL", out string S))
            throw new EElPOP3Error(108562, "Failed to get all IDs. Server says: %s", S);
         string ID;
         int Pos, Index = default;
         while (true)
         {
            S = ReceiveLine();
            if (SBStrUtils.__Global.StringEquals(S, "."))
               break;
            S = SBStrUtils.__Global.StringTrim(S);
            Pos = SBStrUtils.__Global.StringIndexOf(S, ' ');
            // Each "index uid" line is passed to the OnMessageID handler instead of being
            // collected.
            if (Pos >= 0 && SBStrUtils.__Global.TryStrToInt(SBStrUtils.__Global.StringSubstring(S, 0, Pos - 0), out Index))
            {
               ID = SBStrUtils.__Global.StringTrimStart(SBStrUtils.__Global.StringSubstring(S, Pos + 1));
               SBUtils.__Global.ReleaseString(ref S);
               DoMessageID(Index, ID);
               SBUtils.__Global.ReleaseString(ref ID);
            }
            else
               throw new EElPOP3Error(108561, "Failed to get ID of message #%d. Server says: %s", Index, S);
         }
      }
      public void ReceiveMessageLines(int Index, int LineCount)
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         // "TOP index n" returns the header plus the first n body lines. Each line is unstuffed
         // and passed to the OnMessageLine handler.
         if (!SendCommand("TOP " + SBStrUtils.__Global.IntToStr(Index) + " " + SBStrUtils.__Global.IntToStr(LineCount), out string S))
            throw new EElPOP3Error(108556, "Failed to retrive the message #%d. Server says: %s", Index, S);
         while (true)
         {
            S = ReceiveLine();
            if (SBStrUtils.__Global.StringEquals(S, "."))
               break;
            if ((S.Length > 0) && (S[0] == '.'))
               S = SBStrUtils.__Global.StringSubstring(S, 1);
            DoMessageLine(S);
         }
      }
      public int ReceiveMessageLines(int Index, int LineCount, byte[] Buffer, int Offset, int Count)
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         if (!SendCommand("TOP " + SBStrUtils.__Global.IntToStr(Index) + " " + SBStrUtils.__Global.IntToStr(LineCount), out string S))
            throw new EElPOP3Error(108556, "Failed to retrive the message #%d. Server says: %s", Index, S);
         SBUtils.__Global.ReleaseString(ref S);
         int Result = 0;
         int Count1;
         while (true)
         {
            Count1 = ReceiveBinary();
            if ((Count1 == 3) && (FBuffer[FBufferFirst] == '.'))
            {
               DoLog(TSBPOP3LogDirection.popReceived, ".");
               FBufferFirst = FBufferFirst + 3;
               break;
            }
            if (FBuffer[FBufferFirst] == '.')
            {
               FBufferFirst++;
               Count1--;
            }
            // Same rules as the buffer form of ReceiveMessage: every line must fit completely in
            // the space left, or the call throws.
            if ((Count == 0) || (Count1 > Count) || ((Offset + Count1) > (Buffer != null ? Buffer.Length : 0)))
               throw new EElPOP3Error(108553, "Insufficient buffer space");
            CopyBinary(Buffer, Offset, Count1);
            Offset = Offset + Count1;
            Count = Count - Count1;
            Result = Result + Count1;
         }
         return Result;
      }
      public void ReceiveMessageLines(int Index, int LineCount, System.IO.Stream Stream)
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         if (!SendCommand("TOP " + SBStrUtils.__Global.IntToStr(Index) + " " + SBStrUtils.__Global.IntToStr(LineCount), out string S))
            throw new EElPOP3Error(108556, "Failed to retrive the message #%d. Server says: %s", Index, S);
         SBUtils.__Global.ReleaseString(ref S);
         while (true)
         {
            int Count = ReceiveBinary();
            if ((Count == 3) && (FBuffer[FBufferFirst] == '.'))
            {
               DoLog(TSBPOP3LogDirection.popReceived, ".");
               FBufferFirst = FBufferFirst + 3;
               break;
            }
            // Stream output removes stuffed dots inside CopyBinary, so only the terminator needs
            // handling here.
            CopyBinary(Stream, Count);
         }
      }
      public void ReceiveMessageList()
      {
         if (FState != TSBPOP3State.popTransaction)
            __Global.RaiseInvalidStateError(FState);
         if (!SendCommand("LIST", out string S))
            throw new EElPOP3Error(108565, "Failed to get size list. Server says: %s", S);
         SBUtils.__Global.ReleaseString(ref S);
         int i, Pos, Index = default;
         while (true)
         {
            S = ReceiveLine();
            if (SBStrUtils.__Global.StringEquals(S, "."))
               break;
            S = SBStrUtils.__Global.StringTrim(S);
            Pos = SBStrUtils.__Global.StringIndexOf(S, ' ');
            if (Pos > 0 && SBStrUtils.__Global.TryStrToInt(SBStrUtils.__Global.StringSubstring(S, 0, Pos - 0), out Index))
            {
               // Sizes here are parsed as 32-bit values, unlike GetMessageList, which accepts
               // 64-bit sizes.
               if (!SBStrUtils.__Global.TryStrToInt(SBStrUtils.__Global.StringTrimStart(SBStrUtils.__Global.StringSubstring(S, Pos + 1)), out i))
                  throw new EElPOP3Error(108552, "Invalid format of server reply: %s", S);
               SBUtils.__Global.ReleaseString(ref S);
               DoMessageSize(Index, i);
            }
            else
               throw new EElPOP3Error(108552, "Invalid format of server reply: %s", S);
         }
      }
      /// <summary>
      /// <para>
      /// Precesses the POP3 RSET command.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This method is used to cancel all deletions in the mailbox performed
      /// during the current session.
      /// </para>
      /// </remarks>
      public void Reset()
      {
         string S;
         // RSET is sent without a state check and its reply is ignored. Deletions are undone only
         // if the server accepts the command in its current state.
         SendCommand("RSET", out S);
      }
      /// <summary>
      /// <para>
      /// Precesses the POP3 RSET command.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This method is used to cancel all deletions in the mailbox performed
      /// during the current session.
      /// </para>
      /// </remarks>
      public void Undelete()
      {
         Reset();
      }
      /// <summary>
      /// <para>
      /// Toggles SASL mechanism usage.
      /// </para>
      /// </summary>
      /// <param name="Name">
      /// SASL mechanism name.
      /// </param>
      /// <remarks>
      /// <para>
      /// This method can be used during authorization to finetune the authorization
      /// process and it does not affect the capabilities of the client. 
      /// The client negotiates the use of authorization mechanisms that
      /// it is allowed to use with the POP3 server.
      /// </para>
      /// </remarks>
      [System.Runtime.CompilerServices.IndexerName("SASLMechanism")]
      public bool this[string Name]
      {
         get
         {
            // Indexer form of the enabled flag for a SASL mechanism, keyed by name.
            return GetSASLMechanism(Name);

         }
         set
         {
            SetSASLMechanism(Name, value);

         }
      }

      /// <summary>
      /// <para>
      /// Gets and sets priorities of individual SASL mechanisms.
      /// </para>
      /// </summary>
      /// <param name="Name">
      /// SASL mechanism name.
      /// </param>
      /// <remarks>
      /// <para>
      /// SASL mechanisms are prioritized from the greatest (which is 
      /// preferred most) to least preferred mechanism. Priorities may be set equal.
      /// </para>
      /// </remarks>
      [System.Runtime.CompilerServices.SpecialName]
      public int get_SASLMechanismPriorities(string Name)
      {
         return GetSASLMechanismPriority(Name);
      }

      /// <summary>
      /// Has an effect only for mechanisms already enabled through the indexer.
      /// </summary>
      [System.Runtime.CompilerServices.SpecialName]
      public void set_SASLMechanismPriorities(string Name, int value)
      {
         SetSASLMechanismPriority(Name, value);
      }

      /// <summary>
      /// <para>
      /// Gets and sets authorization method priorities.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// Authorization must be a non-negative integer number. Greater value
      /// of authorization represents greater priority.
      /// </para>
      /// </remarks>
      [System.Runtime.CompilerServices.SpecialName]
      public int get_AuthorizationPriorities(short Auth)
      {
         return GetAuthPriority(Auth);
      }

      /// <summary>
      /// Auth takes a single bit value (1, 2 or 4). Other values are ignored.
      /// </summary>
      [System.Runtime.CompilerServices.SpecialName]
      public void set_AuthorizationPriorities(short Auth, int value)
      {
         SetAuthPriority(Auth, value);
      }

      /// <summary>
      /// <para>
      /// Allows us to enable or disable authorization methods.
      /// </para>
      /// </summary>
      /// <param name="Auth">
      /// Authorization method to set.
      /// </param>
      /// <remarks>
      /// <para>
      /// This property allows us to enable or disable authorization methods.
      /// </para>
      /// </remarks>
      [System.Runtime.CompilerServices.SpecialName]
      public bool get_Authorization(short Auth)
      {
         return GetAuthorization(Auth);
      }

      /// <summary>
      /// Auth may combine several bits. All given methods are enabled or disabled together.
      /// </summary>
      [System.Runtime.CompilerServices.SpecialName]
      public void set_Authorization(short Auth, bool value)
      {
         SetAuthorization(Auth, value);
      }
      /// <summary>
      /// Throws when disconnected, unlike the other Ext* properties, which return the last known
      /// CAPA result.
      /// </summary>
      public bool ExtAPOPSupported
      {
         get
         {
            return GetExtAPOPSupported();
         }
      }
      public bool ExtUIDLSupported
      {
         get
         {
            return FExtUIDLSupported;
         }
      }
      public bool ExtUSERSupported
      {
         get
         {
            return FExtUSERSupported;
         }
      }
      public bool ExtTOPSupported
      {
         get
         {
            return FExtTOPSupported;
         }
      }
      public bool ExtRESP_CODESSupported
      {
         get
         {
            return FExtRESP_CODESSupported;
         }
      }
      public bool ExtLOGIN_DELAYSupported
      {
         get
         {
            return FExtLOGIN_DELAYSupported;
         }
      }
      public bool ExtEXPIRESupported
      {
         get
         {
            return FExtEXPIRESupported;
         }
      }
      public bool ExtIMPLEMENTATIONSupported
      {
         get
         {
            return FExtIMPLEMENTATIONSupported;
         }
      }
      public bool ExtSASLSupported
      {
         get
         {
            return FExtSASLSupported;
         }
      }
      public string[] ExtSASLMechanisms
      {
         get
         {
            return FExtSASLMechanisms;
         }
      }
      /// <summary>
      /// -1 when the server reported NEVER or no EXPIRE line was seen.
      /// </summary>
      public int ExtExpire
      {
         get
         {
            return FExpire;
         }
      }
      public bool ExtExpireUserChangeable
      {
         get
         {
            return FExpireUserChangeable;
         }
      }
      public int ExtLoginDelay
      {
         get
         {
            return FLoginDelay;
         }
      }
      public string ExtImplementation
      {
         get
         {
            return FImplementation;
         }
      }
      public bool SSLActive
      {
         get
         {
            return GetSSLActive();
         }
      }
      /// <summary>
      /// <para>
      /// IP address or a fully-qualified host name of the server.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This property holds IP address or a host name of the server. 
      /// </para>
      /// </remarks>
      public override string Address
      {
         get
         {
            return FAddress;
         }
         set
         {
            SetAddress(value);
         }
      }
      /// <summary>
      /// <para>
      /// Determines how CAPA parameter should be used.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// The client can automatically issue CAPA after it finished connecting
      /// to the server and/or after authentication. Available modes:
      /// capaNone - no automatic discovery.
      /// capaAfterConnect - CAPA is issued after connecting
      /// capaAfterAuthorization - CAPA is issued after authorization.
      /// capaBoth - two separate CAPA issues are performed: after connecting
      /// and after authorization.
      /// </para>
      /// </remarks>
      [System.ComponentModel.DefaultValue(TSBPOP3AutoCAPAMode.capaBoth)]
      public TSBPOP3AutoCAPAMode AutoCAPA
      {
         get
         {
            return FAutoCAPA;

         }
         set
         {
            FAutoCAPA = value;

         }
      }
      /// <summary>
      /// <para>
      /// Specifies maximum line length this client is able to process.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// The actual bufer is 1 byte wider to hold load of &#x0A;.
      /// </para>
      /// </remarks>
      [System.ComponentModel.DefaultValue(10000)]
      public int MaxLineLength
      {
         get
         {
            return GetMaxLineLength();

         }
         set
         {
            SetMaxLineLength(value);

         }
      }
      /// <summary>
      /// <para>
      /// The POP3 port to connect to (110).
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// Port property defines the remote POP3 port for the POP3 client to
      /// connect to when the Open method is called. 
      /// </para>
      /// </remarks>
      [System.ComponentModel.DefaultValue(110)]
      public override int Port
      {
         get
         {
            return FPort;

         }
         set
         {
            SetPortValue(value);

         }
      }
      /// <summary>
      /// Determines whether to use SSL to connect to the server
      /// </summary>
      [System.ComponentModel.DefaultValue(SBSSLCommon.TSBSSLMode.sslmSSLExplicit)]
      public SBSSLCommon.TSBSSLMode SSLMode
      {
         get
         {
            return FSSLMode;

         }
         set
         {
            SetSSLMode(value);

         }
      }
      /// <summary>
      /// <para>
      /// Defines if the client is to use IPv6 only.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This property indicates whether the client is on an IPv6-only system
      /// so that it uses an IPv6 network protocol, or not. 
      /// </para>
      /// </remarks>
      public override bool UseIPv6
      {
         get
         {
            return GetUseIPv6();

         }
         set
         {
            SetUseIPv6(value);

         }
      }
      /// <summary>
      /// <para>
      /// Determines whether to use SSL to connect to the server.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// This property determines whether SSL security is to be enabled when connecting.
      /// </para>
      /// </remarks>
      public bool UseSSL
      {
         get
         {
            return FUseSSL;

         }
         set
         {
            FUseSSL = value;

         }
      }
      /// <summary>
      /// <para>
      /// Defines username to use to log in to the server.
      /// </para>
      /// </summary>
      public string Username
      {
         get
         {
            return FUsername;

         }
         set
         {
            FUsername = value;

         }
      }
      /// <summary>
      /// <para>
      /// Defines password to use to log in to the server.
      /// </para>
      /// </summary>
      public string Password
      {
         get
         {
            return FPassword;

         }
         set
         {
            FPassword = value;

         }
      }
      /// <summary>
      /// <para>
      /// Occurs on capability exchange.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// An application can use this event to find out the list of 
      /// capabilities server provides and act upon them accordingly. 
      /// </para>
      /// </remarks>
      public event TSBPOP3TextLineEvent OnCapability
      {
         add
         {
            FOnCapability += value;

         }
         remove
         {
            FOnCapability -= value;

         }
      }

      /// <summary>
      /// <para>
      /// Fires to report to the application about the sent and received POP3-level data.
      /// </para>
      /// </summary>
      public event TSBPOP3LogEvent OnLog
      {
         add
         {
            FOnLog += value;

         }
         remove
         {
            FOnLog -= value;

         }
      }

      /// <summary>
      /// <para>
      /// Fires repeatedly during a ReceiveMessage call to 
      /// report to the application about the progress of message retrival. 
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// When receiving full source text of a message with ReceiveMessage call
      /// the MessageLine event fires repeately, each time a new line received.
      /// </para>
      /// </remarks>
      public event TSBPOP3TextLineEvent OnMessageLine
      {
         add
         {
            FOnMessageLine += value;

         }
         remove
         {
            FOnMessageLine -= value;

         }
      }

      /// <summary>
      /// <para>
      /// Occurs when the client receives information about the message ID.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// When listing all messages (ReceiveMessageIDList) an application may need
      /// to find out about the message IDs. This event fires when message IDs are
      /// received into the client.
      /// </para>
      /// </remarks>
      public event TSBPOP3MessageIdEvent OnMessageID
      {
         add
         {
            FOnMessageID += value;

         }
         remove
         {
            FOnMessageID -= value;

         }
      }

      /// <summary>
      /// <para>
      /// Fires when the client receives information about certain message size.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// When listing all messages (ReceiveMessageList) an application may need
      /// to find out about the messages sizes. This event fires when message size
      /// data are received.
      /// </para>
      /// </remarks>
      public event TSBPOP3MessageSizeEvent OnMessageSize
      {
         add
         {
            FOnMessageSize += value;

         }
         remove
         {
            FOnMessageSize -= value;

         }
      }

      /// <summary>
      /// <para>
      /// Fires repeatedly during lengthy operations.
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// Note that this event does not currently fire during connect/disconnect.
      /// It will only fire during actual data exchange.
      /// </para>
      /// </remarks>
      public event SBUtils.TSBProgressEvent OnProgress
      {
         add
         {
            FOnProgress += value;

         }
         remove
         {
            FOnProgress -= value;

         }
      }
      /// <summary>
      /// Always throws. The STAT parser relies on this when it reads Messages after the checks.
      /// </summary>
      private void RaiseMailboxInfoError(string Info)
      {
         throw new EElPOP3Error(108558, "Failed to get mailbox information. Server says: %s", Info);
      }
   }
}
