/*
 * A partial FTPS client class with helpers for the rest of the class. It creates remote directory
 * chains and deletes files after a transfer, reporting each step through events. On the control
 * channel it reads and parses replies. On the data channel it negotiates the transfer type,
 * passive or active mode and optional zlib compression, then splits received text into lines or
 * passes binary blocks. TLS client callbacks for both channels are routed to proxy send and
 * receive and to the public events. A transfer follows a set order: PrepareTransfer, then the
 * command, then data reading, then the final reply.
 */
using System;
using System.Collections;
using SBCustomFSAdapter;
using SBPublicKeyCrypto;
using SBSocket;
using SBSSLCommon;
using SBStringList;
using SBStrUtils;
using SBUtils;
using SBX509;
using SBZlib;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBZlib.__Global;
using static SBSimpleFTPS.__Global;

namespace SBSimpleFTPS
{
  public partial class TElSimpleFTPSClient: TSBComponentBase
  {
    
    /// <summary>
    /// Creates Path and any missing parents on the server. A trailing slash is stripped first; the
    /// path is skipped when it has no final name or is already in FCreatedPaths; otherwise the
    /// parent is handled through CreateCompletePath before MakeDirectory makes the last segment.
    /// </summary>
    protected internal void InternalCreateCompletePath(string Path, bool IgnoreKnownPaths)
    {
      string FixedPath = null;
      // Example: "/pub/data/" becomes "/pub/data". Without this, SBExtractFileName would return an
      // empty name and the call would create nothing.
      if (StringEndsWith(Path, "/"))
        FixedPath = StringSubstring(Path, 0, (Path == null ? 0 : Path.Length) - 1);
      else
        FixedPath = Path;
      // An empty final name means nothing is left to create, for example when Path is "/" and
      // becomes "".
      if (SBExtractFileName(FixedPath) == "")
        return;
      if ((!IgnoreKnownPaths) && (FCreatedPaths != null) && FCreatedPaths.IndexOf(FixedPath) > 0)
        return;
      if (!DirectoryExists(FixedPath))
      {
        // Parents must exist first, because MakeDirectory changes into the parent before making
        // the child.
        CreateCompletePath(SBExtractFilePath(FixedPath));
        MakeDirectory(FixedPath);
        // Recording the path lets later calls in the same run skip the DirectoryExists round trip.
        // When IgnoreKnownPaths is set, the cache is neither read nor written.
        if ((!IgnoreKnownPaths) && (FCreatedPaths != null))
          FCreatedPaths.Add(FixedPath);
      }
    }
    
    /// <summary>
    /// Deletes a local file through the adapter. OnFileOperation fires first and may set Skip or
    /// Cancel, and OnFileOperationResult fires after. Errors are rethrown when
    /// DefaultExceptionHandler or oehThrowException asks for it. Otherwise they go into the ref
    /// parameters, and ErrorHappened is only ever set to true here, never cleared.
    /// </summary>
    protected internal void PostTransferDeleteLocalFile(TElCustomFileSystemAdapter FileSystemAdapter, string FileName, ref bool ErrorHappened, ref bool LastOpFailed, ref int LastErrCode, ref string LastErrMsg, ref bool Skip, ref bool Cancel)
    {
      // An empty remote path with a filled local path tells handlers that this is a local-side
      // delete.
      DoFileOperation(TSBFtpFileOperation.ffoDeleteFile, "", FileName, ref Skip, ref Cancel);
      if (Cancel)
        return;
      if (!Skip)
      {
        // Reset so that a failure left over from an earlier file does not leak into this file's
        // result event.
        LastOpFailed = false;
        try
        {
          FileSystemAdapter.FileDelete(FileName);
        }
        catch (Exception E)
        {
          if (DefaultExceptionHandler(E))
            throw;
          if (OperationErrorHandling == SBTypes.TSBOperationErrorHandling.oehThrowException)
            throw;
          else
          {
            LastOpFailed = true;
            ErrorHappened = true;
            LastErrMsg = E.Message;
            // -1 marks an exception that carries no library error code.
            if (E is ESecureBlackboxError)
              LastErrCode = (E as ESecureBlackboxError).ErrorCode;
            else
              LastErrCode = -1;
          }
        }
        // Cancel is cleared so that only the result handler decides whether to stop.
        Cancel = false;
        if (LastOpFailed)
          DoFileOperationResult(TSBFtpFileOperation.ffoDeleteFile, "", FileName, LastErrCode, LastErrMsg, ref Cancel);
        else
          DoFileOperationResult(TSBFtpFileOperation.ffoDeleteFile, "", FileName, 0, "", ref Cancel);
        if (Cancel)
          return;
      }
    }
    
    /// <summary>
    /// Remote counterpart of PostTransferDeleteLocalFile. It removes the file over the control
    /// connection with RemoveFile and uses the same skip, cancel, error-recording and result-event
    /// sequence, with the remote path filled instead of the local one.
    /// </summary>
    protected internal void PostTransferDeleteRemoteFile(string FileName, ref bool ErrorHappened, ref bool LastOpFailed, ref int LastErrCode, ref string LastErrMsg, ref bool Skip, ref bool Cancel)
    {
      DoFileOperation(TSBFtpFileOperation.ffoDeleteFile, FileName, "", ref Skip, ref Cancel);
      if (Cancel)
        return;
      if (!Skip)
      {
        LastOpFailed = false;
        try
        {
          RemoveFile(FileName);
        }
        catch (Exception E)
        {
          if (DefaultExceptionHandler(E))
            throw;
          if (OperationErrorHandling == SBTypes.TSBOperationErrorHandling.oehThrowException)
            throw;
          else
          {
            LastOpFailed = true;
            ErrorHappened = true;
            LastErrMsg = E.Message;
            if (E is ESecureBlackboxError)
              LastErrCode = (E as ESecureBlackboxError).ErrorCode;
          }
        }
        Cancel = false;
        if (LastOpFailed)
          DoFileOperationResult(TSBFtpFileOperation.ffoDeleteFile, FileName, "", LastErrCode, LastErrMsg, ref Cancel);
        else
          DoFileOperationResult(TSBFtpFileOperation.ffoDeleteFile, FileName, "", 0, "", ref Cancel);
        if (Cancel)
          return;
      }
    }
    
    /// <summary>
    /// Returns the numeric code of the next complete reply, reading more control data while
    /// ReadReply finds none buffered. Example: "226 Transfer complete" gives 226.
    /// </summary>
    protected internal short GetReply(bool Wait)
    {
      string FReply = null;
      bool ExReadDone = false;
      while (!ReadReply(ref FReply))
      {
        // With Wait false, exactly one non-blocking read is tried; 0 then means that no reply has
        // arrived yet.
        if (!(Wait) && ExReadDone)
          return 0;
        ReadFromCtl(!Wait);
        ExReadDone = true;
      }
      // The full reply text is kept so callers can inspect it after only the code is returned.
      FLastGotString = FReply;
      if ((FReply == null ? 0 : FReply.Length) < 4)
      {
        ReleaseString(ref FReply);
        throw new EElFTPSError("Invalid server reply");
      }
      string Code = StringSubstring(FReply, 0, 3);
      // A reply with non-numeric leading characters gives -1, which the check below rejects along
      // with 0.
      short Result = (short)(StrToIntDef(Code, -1));
      ReleaseString(ref FReply);
      ReleaseString(ref Code);
      if (Result <= 0)
        throw new EElFTPSError("Invalid server reply");
      return Result;
    }
    
    /// <summary>
    /// Sets up the data connection before a transfer command is sent. Type 0 selects ASCII and any
    /// other value selects binary. It then negotiates passive or active mode, creates fresh zlib
    /// contexts when mode Z is active, and zeroes the text buffer and byte counters.
    /// </summary>
    protected internal void PrepareTransfer(short ATransferType)
    {
      string s = null;
      int n = 0;
      switch (ATransferType)
      {
        case 0: 
          try
          {
            SendCmd("TYPE A", OKAccCodes);
          }
          catch (EElFTPSUnacceptedReplyError E)
          {
            if (E.ErrorCode != 202)
              throw;
          }
          break;
        default: 
          SendCmd("TYPE I", OKAccCodes);
          break;
      }
      if (PassiveMode)
      {
        // EPSV and EPRT are used over IPv6 because PASV and PORT carry IPv4 addresses only.
        if (UsingIPv6)
        {
          SendCmd("EPSV", EPasvAccCodes);
          ParseExtendedPassiveReply(ref s, ref n);
        }
        else
        {
          SendCmd("PASV", PasvAccCodes);
          ParsePasvInfo(ref s, ref n);
        }
        FPasvHost = s;
        FPasvPort = n;
        // The address from the passive reply is replaced with the control socket's address, so the
        // data connection goes to the host the control connection reached, whatever address the
        // server reported.
        if (FAdjustPasvAddress)
        {
          s = FSocket.Address;
          if (FPasvHost != s)
            FPasvHost = s;
        }
      }
      else
      {
        // Active mode binds the local listener first, so that FormatPortArgument can describe its
        // address and port in the PORT or EPRT argument.
        BindData();
        FormatPortArgument(ref s);
        if (UsingIPv6)
          SendCmd("EPRT " + s, OKAccCodes);
        else
          SendCmd("PORT " + s, OKAccCodes);
      }
      // Clearing the length drops leftover bytes from a previous listing; the buffer's capacity is
      // kept.
      FZTextBufferLen = 0;
      // New contexts are created on every transfer. The Initialized flags are checked by
      // GetDataText, GetDataBinary and SendDataBinary before they use the contexts.
      if (FModeZ && FModeZSupported)
      {
        SBZlib.__Global.InitializeCompressionEx(ref FZSendContext, FZCompressionLevel);
        SBZlib.__Global.InitializeDecompressionEx(ref FZReceiveContext);
        FZSendContextInitialized = true;
        FZReceiveContextInitialized = true;
      }
      FTotalDataBytesSent = 0;
      FTotalDataBytesReceived = 0;
    }
    
    /// <summary>
    /// Returns one line from the data channel. FZTextBuffer holds FZTextBufferLen valid bytes; a
    /// CRLF-terminated line returns true and the rest is shifted to the front. Example: "ab\r\ncd"
    /// gives m=2, n=2, K=2, TextBuf "ab", and leaves "cd" with length 2. At end of stream, leftover
    /// bytes come back with false.
    /// </summary>
    protected internal bool GetDataText(ref string s, ref byte[] TextBuf, bool NeedString)
    {
      bool Result = false;
      byte[] TmpBuf = null;
      int n = 0;
      int m = 0;
      bool Remove = false;
      try
      {
        SetLength(ref TmpBuf, 0);
        SetLength(ref TextBuf, 0);
        SetLength(ref s, 0);
        // Bit value 8 of FOptions also lets unterminated partial data be returned as soon as any
        // is buffered.
        Remove = ((8 & FOptions) == 8);
        while (true)
        {
          m = IndexOfBytePair(FZTextBuffer, FZTextBufferLen, 13, 10);
          int L = FZTextBufferLen;
          if ((m != -1) || (Remove && (L > 0)))
          {
            int K = 0;
            if (m != -1)
            {
              n = m;
              K = 2;
            }
            else
            {
              // A lone trailing CR is held back because it may be the first half of a CRLF split
              // across reads. Example: "cd\r" gives n=2 and keeps the "\r".
              if (FZTextBuffer[L - 1] != 13)
                n = L;
              else
                n = L - 1;
              K = 0;
            }
            TextBuf = CopyBytes(FZTextBuffer, n);
            if (NeedString)
              s = ConvertFromRemoteEncoding(TextBuf);
            else
              s = "";
            if ((L - n - K) > 0)
            {
              SBMove(FZTextBuffer, n + K, FZTextBuffer, 0, (L - n - K));
              FZTextBufferLen = L - n - K;
            }
            else
              FZTextBufferLen = 0;
            if (m != -1)
              Result = true;
            // A partial line is returned with false. ExecuteCommandWithDataTransfer keeps looping
            // because the string is non-empty.
            if ((m == -1) && Remove && (n > 0))
            {
              Result = false;
              break;
            }
            // If nothing was taken (for example, the buffer holds only "\r" in Remove mode), the
            // loop reads more data instead of returning an empty result.
            if (Result || n > 0)
              break;
          }
          int TO = 0;
          // A TransferTimeout of 0 is passed to CanReceive as -1.
          if (TransferTimeout == 0)
            TO = -1;
          else
            TO = TransferTimeout;
          // Reading stops when no decrypted bytes are pending in FRecvBufferD and the socket
          // reports nothing within the timeout.
          if ((FRecvBufferD == null || FRecvBufferD.Length == 0) && !(FDataSocket.CanReceive(TO)))
            break;
          SetLength(ref TmpBuf, FFTPTextBufferSize);
          int E = ReceiveEnc(false, ref TmpBuf, false, ref n);
          if (E != 0)
            throw new EElFTPSError(E, "Data channel transfer error %d", E);
          // Zero bytes received means the data stream has ended.
          if (n < 1)
            break;
          if (FModeZ && FModeZSupported)
          {
            if (!(FZReceiveContextInitialized))
              throw new EElFTPSError("Uninitialized ZLib context");
            DecompressEx(ref FZReceiveContext, TmpBuf, (uint)n, new TSBZLibOutputFunc(ZlibOutputFuncText), null);
          }
          else
          {
            int P = FZTextBufferLen;
            // The buffer grows only when its capacity is too small, so capacity can exceed
            // FZTextBufferLen.
            if ((FZTextBuffer == null ? 0 : FZTextBuffer.Length) < P + n)
              SetLength(ref FZTextBuffer, P + n);
            SBMove(TmpBuf, 0, FZTextBuffer, P, n);
            FZTextBufferLen = P + n;
          }
          // Limits the buffer to 16 MiB, so a stream without line breaks cannot grow memory
          // without bound.
          if ((FZTextBuffer == null ? 0 : FZTextBuffer.Length) > (16 * 1024 * 1024))
            throw new EElFTPSError("The size of internal buffer has been exceeded");
        }
        // Bytes left without a terminator at end of stream are returned as a final line, with
        // false.
        if (!(Result) && (TextBuf == null || TextBuf.Length == 0) && FZTextBufferLen > 0)
        {
          TextBuf = CopyBytes(FZTextBuffer, FZTextBufferLen);
          if (NeedString)
            s = ConvertFromRemoteEncoding(TextBuf);
          else
            s = "";
          FZTextBufferLen = 0;
        }
      }
      finally
      {
        ReleaseArray(ref TmpBuf);
      }
      return Result;
    }
    
    /// <summary>
    /// Reads up to Max bytes into Data and returns false only when nothing arrived. In mode Z, Data
    /// holds the decompressed output collected in FZlibSpool, so its length can differ from the
    /// received count and may even be 0 while true is returned.
    /// </summary>
    protected internal bool GetDataBinary(int Max, ref byte[] Data)
    {
      int n = 0;
      SetLength(ref Data, 0);
      SetLength(ref Data, Max);
      int E = ReceiveEnc(false, ref Data, false, ref n);
      if (E != 0)
        throw new EElFTPSError(E, "Data channel transfer error %d", E);
      if (n == 0)
        return false;
      if (FModeZ && FModeZSupported)
      {
        if (!(FZReceiveContextInitialized))
          throw new EElFTPSError("Uninitialized ZLib context");
        // Cleared because ZlibOutputFunc appends to the spool.
        SetLength(ref FZlibSpool, 0);
        DecompressEx(ref FZReceiveContext, Data, (uint)n, new TSBZLibOutputFunc(ZlibOutputFunc), null);
        SetLength(ref Data, FZlibSpool == null ? 0 : FZlibSpool.Length);
        SBMove(FZlibSpool, 0, Data, 0, Data == null ? 0 : Data.Length);
      }
      else
        SetLength(ref Data, n);
      return true;
    }
    
    /// <summary>
    /// Sends a block on the data channel. With mode Z active and not finalizing, the block is
    /// compressed with a flush; otherwise d is sent as it is.
    /// </summary>
    protected internal void SendDataBinary(byte[] d)
    {
      byte[] cbuf = null;
      if (FModeZ && FModeZSupported && !(FModeZFinalize))
      {
        try
        {
          if (!(FZSendContextInitialized))
            throw new EElFTPSError("Uninitialized ZLib context");
          // 255 bytes of headroom over the input; for example, a 1000-byte block gets a 1255-byte
          // output buffer. clen is passed in as the capacity and comes back as the compressed
          // size, which trims cbuf.
          uint clen = (uint)(255 + (d == null ? 0 : d.Length));
          SetLength(ref cbuf, (int)(clen));
          SBZlib.__Global.CompressEx(ref FZSendContext, d, (uint)(d == null ? 0 : d.Length), ref cbuf, ref clen, true);
          SetLength(ref cbuf, (int)(clen));
          SendEnc(false, cbuf);
        }
        finally
        {
          ReleaseArray(ref cbuf);
        }
      }
      else
        SendEnc(false, d);
    }
    
    /// <summary>
    /// Accepts any reply when the list is null, empty, or starts with AnyAccCodes[0]. Otherwise the
    /// code must be listed. Example: 226 against {226, 250} is accepted and 550 is not.
    /// </summary>
    protected internal bool CheckReply(short Reply, short[] AcceptCodes)
    {
      bool Result = true;
      if ((((AcceptCodes) == null) || ((AcceptCodes.Length == 0))) || (AcceptCodes[0] == AnyAccCodes[0]))
        return Result;
      if (AcceptCodes != null)
      {
        for (int I = 0; I <= AcceptCodes.Length - 1; I++)
        {
          if (Reply == AcceptCodes[I])
            return Result;
        }
      }
      return false;
    }
    
    /// <summary>
    /// Pumps the control TLS client. With AllowZero it polls without waiting; otherwise it waits
    /// SocketTimeout, where 0 maps to -1. FClient.DataAvailable then processes incoming records,
    /// which reaches HandleSecureClientReceive and the data and close handlers.
    /// </summary>
    protected internal void DataAvailable(bool AllowZero)
    {
      if (AllowZero)
      {
        if (FSocket.CanReceive(0))
          FClient.DataAvailable();
      }
      else
      {
        int TO = 0;
        if (SocketTimeout == 0)
          TO = -1;
        else
          TO = SocketTimeout;
        if (FSocket.CanReceive(TO))
          FClient.DataAvailable();
      }
    }
    
    /// <summary>
    /// Data-channel counterpart. It waits -1 when TransferTimeout is 0, and a fixed 200 for any
    /// other TransferTimeout value.
    /// </summary>
    protected internal void DataAvailableD(bool AllowZero)
    {
      if (AllowZero)
      {
        if (FDataSocket.CanReceive(0))
          FDataClient.DataAvailable();
      }
      else
      {
        int TO = 0;
        if (TransferTimeout == 0)
          TO = -1;
        else
          TO = 200;
        if (FDataSocket.CanReceive(TO))
          FDataClient.DataAvailable();
      }
    }
    
    /// <summary>
    /// Starts TLS on the control connection and pumps it until the handshake makes FClient.Active
    /// or HandleSecureClientCloseConnection sets FErrorOccuredC. FState becomes 1 on success and 0
    /// on failure.
    /// </summary>
    protected internal bool EstablishImplicitSession()
    {
      bool Result = false;
      // Cleared first so that an earlier error flag does not end the loop at once.
      FErrorOccuredC = false;
      FClient.Open();
      while (!(FClient.Active) && !(FErrorOccuredC))
        DataAvailable(false);
      if (FClient.Active)
        FState = 1;
      else
      {
        FState = 0;
        return Result;
      }
      return true;
    }
    
    protected internal void HandleSecureClientError(
      object Sender, 
      int ErrorCode, 
      bool Fatal, 
      bool Remote)
    {
      if (FOnSSLError != null)
        FOnSSLError(this, ErrorCode, Fatal, Remote);
    }
    
    /// <summary>
    /// TLS output is sent through the proxy layer. True selects the control channel; the D handlers
    /// pass false for the data channel.
    /// </summary>
    protected internal void HandleSecureClientSend(object Sender, byte[] Buffer)
    {
      SendViaProxy(true, Buffer);
    }
    
    protected internal void HandleSecureClientReceive(object Sender, ref byte[] Buffer, int MaxSize, out int Written)
    {
      Written = 0; ReceiveViaProxy(true, ref Buffer, MaxSize, false, ref Written);
    }
    
    /// <summary>
    /// FRecvBufferC is overwritten, not appended to, with each decrypted chunk.
    /// </summary>
    protected internal void HandleSecureClientData(object Sender, byte[] Buffer)
    {
      SetLength(ref FRecvBufferC, Buffer == null ? 0 : Buffer.Length);
      SBMove(Buffer, 0, FRecvBufferC, 0, Buffer == null ? 0 : Buffer.Length);
    }
    
    protected internal void HandleSecureClientOpenConnection(object Sender)
    {
    }
    
    /// <summary>
    /// A TLS close on the control channel counts as an error unless FIgnoreSSLClose is set, which
    /// also ends the EstablishImplicitSession loop.
    /// </summary>
    protected internal void HandleSecureClientCloseConnection(
      object Sender, 
      TSBCloseReason CloseReason)
    {
      if (!FIgnoreSSLClose)
        FErrorOccuredC = true;
    }
    
    /// <summary>
    /// Validity starts as invalid with reason 0, so only the OnCertificateValidate handler can
    /// accept the server certificate. With no handler assigned, validation throws.
    /// </summary>
    protected internal void HandleSecureClientCertificateValidate(
      object Sender, 
      TElX509Certificate Certificate, 
      ref TSBCertificateValidity Validity, 
      ref int Reason)
    {
      Validity = TSBCertificateValidity.cvInvalid;
      Reason = 0;
      if (FOnCertificateValidate != null)
        FOnCertificateValidate(this, Certificate, ref Validity, ref Reason);
      else
        throw new EElFTPSError("Certificate validation handler is not assigned. Please handle the OnCertificateValidate event and implement proper certificate validation code there.");
    }
    
    protected internal void HandleSecureClientCertificateNeededEx(
      object Sender, 
      ref TElX509Certificate Certificate)
    {
      if (FOnCertificateNeededEx != null)
        FOnCertificateNeededEx(this, ref Certificate);
    }
    
    protected internal void HandleSecureClientSendD(object Sender, byte[] Buffer)
    {
      SendViaProxy(false, Buffer);
    }
    
    protected internal void HandleSecureClientReceiveD(object Sender, ref byte[] Buffer, int MaxSize, out int Written)
    {
      Written = 0; ReceiveViaProxy(false, ref Buffer, MaxSize, false, ref Written);
    }
    
    /// <summary>
    /// Data-channel counterpart. GetDataText treats a non-empty FRecvBufferD as pending data before
    /// polling the socket.
    /// </summary>
    protected internal void HandleSecureClientDataD(object Sender, byte[] Buffer)
    {
      SetLength(ref FRecvBufferD, Buffer == null ? 0 : Buffer.Length);
      SBMove(Buffer, 0, FRecvBufferD, 0, Buffer == null ? 0 : Buffer.Length);
    }
    
    protected internal void HandleSecureClientOpenConnectionD(object Sender)
    {
    }
    
    /// <summary>
    /// Any data-channel TLS close marks end of data. It counts as graceful only when FDataClient is
    /// enabled and the reason is crClose.
    /// </summary>
    protected internal void HandleSecureClientCloseConnectionD(
      object Sender, 
      TSBCloseReason CloseReason)
    {
      FEODOccuredD = true;
      FSSLClosedGracefullyD = FDataClient.Enabled && CloseReason == TSBCloseReason.crClose;
    }
    
    /// <summary>
    /// The data channel shares the control channel's validation event, defaults and no-handler
    /// exception.
    /// </summary>
    protected internal void HandleSecureClientCertificateValidateD(
      object Sender, 
      TElX509Certificate Certificate, 
      ref TSBCertificateValidity Validity, 
      ref int Reason)
    {
      Validity = TSBCertificateValidity.cvInvalid;
      Reason = 0;
      if (FOnCertificateValidate != null)
        FOnCertificateValidate(this, Certificate, ref Validity, ref Reason);
      else
        throw new EElFTPSError("Certificate validation handler is not assigned. Please handle the OnCertificateValidate event and implement proper certificate validation code there.");
    }
    
    protected internal void HandleSecureClientCertificateNeededExD(
      object Sender, 
      ref TElX509Certificate Certificate)
    {
      if (FOnCertificateNeededEx != null)
        FOnCertificateNeededEx(this, ref Certificate);
    }
    
    /// <summary>
    /// Appends each decompressed chunk to FZlibSpool, growing it by exactly Size. Returning true
    /// lets decompression continue.
    /// </summary>
    protected internal bool ZlibOutputFunc(byte[] Buffer, int Size, object Param)
    {
      int n = FZlibSpool == null ? 0 : FZlibSpool.Length;
      SetLength(ref FZlibSpool, n + Size);
      SBMove(Buffer, 0, FZlibSpool, n, Size);
      return true;
    }
    
    /// <summary>
    /// Appends after the valid length of FZTextBuffer and grows it only when capacity is short, so
    /// GetDataText sees decompressed text exactly as it sees raw bytes.
    /// </summary>
    protected internal bool ZlibOutputFuncText(byte[] Buffer, int Size, object Param)
    {
      int n = FZTextBufferLen;
      if ((FZTextBuffer == null ? 0 : FZTextBuffer.Length) < n + Size)
        SetLength(ref FZTextBuffer, n + Size);
      SBMove(Buffer, 0, FZTextBuffer, n, Size);
      FZTextBufferLen = n + Size;
      return true;
    }
    
    protected internal void DoFileOperation(TSBFtpFileOperation Operation, string RemotePath, string LocalPath, ref bool Skip, ref bool Cancel)
    {
      if (FOnFileOperation != null)
        FOnFileOperation(this, Operation, RemotePath, LocalPath, ref Skip, ref Cancel);
    }
    
    protected internal void DoFileOperationResult(
      TSBFtpFileOperation Operation, 
      string RemotePath, 
      string LocalPath, 
      int ErrorCode, 
      string Comment, 
      ref bool Cancel)
    {
      if (FOnFileOperationResult != null)
        FOnFileOperationResult(this, Operation, RemotePath, LocalPath, ErrorCode, Comment, ref Cancel);
    }
    
    /// <summary>
    /// Adds the transfer manager's aggregate figures to the per-file ones. Example: a file at 400
    /// of 1000, with the manager reporting 5000 done of 20000, gives Current 5400 and Total 21000.
    /// The internal handler runs only if the public handler did not cancel.
    /// </summary>
    protected internal void DoProgress(long Total, long Current, ref bool Cancel)
    {
      long n = 0;
      long m = 0;
      if (FTransferManager != null)
      {
        FTransferManager.GetProgress(ref m, ref n);
        Total += n;
        Current += m;
      }
      if (FOnProgress != null)
        FOnProgress(this, Total, Current, ref Cancel);
      if ((Cancel == false) && FOnProgressInternal != null)
        FOnProgressInternal(this, Total, Current, ref Cancel);
    }
    
    /// <summary>
    /// The byte form fires before the string form for the same line.
    /// </summary>
    protected internal void DoTextDataLine(string Text, byte[] TextBuf)
    {
      if (FOnTextDataLine != null)
        FOnTextDataLine(this, TextBuf);
      if (FOnTextDataLineAsString != null)
        FOnTextDataLineAsString(this, Text);
    }
    
    protected internal void DoControlSend(string Text, byte[] TextBuf)
    {
      if (FOnControlSend != null)
        FOnControlSend(this, TextBuf);
      if (FOnControlSendAsString != null)
        FOnControlSendAsString(this, Text);
    }
    
    protected internal void DoControlReceive(string Text, byte[] TextBuf)
    {
      if (FOnControlReceive != null)
        FOnControlReceive(this, TextBuf);
      if (FOnControlReceiveAsString != null)
        FOnControlReceiveAsString(this, Text);
    }
    
    
    protected internal void DoBinaryData(byte[] Data)
    {
      if (FOnBinaryData != null)
        FOnBinaryData(this, Data);
    }
    
    protected internal void DoCertificateStatus(object Sender, TSBCertificateStatusType StatusType, ArrayList Data)
    {
      if (FOnCertificateStatus != null)
        FOnCertificateStatus(this, StatusType, Data);
    }
    
    protected internal void DoExtensionsReceived(object Sender)
    {
      if (FOnExtensionsReceived != null)
        FOnExtensionsReceived(this);
    }
    
    protected internal void DoExtensionsPrepared(object Sender)
    {
      if (FOnExtensionsPrepared != null)
        FOnExtensionsPrepared(this);
    }
    
    /// <summary>
    /// IsData tells the handler whether the request came from the data-channel TLS client rather
    /// than the control one.
    /// </summary>
    protected internal void DoRenegotiationRequest(object Sender, ref bool Allow)
    {
      bool IsData = object.ReferenceEquals(Sender, FDataClient);
      if (FOnRenegotiationRequest != null)
        FOnRenegotiationRequest(this, IsData, ref Allow);
    }
    
    protected internal void DoRemoteSign(
      object Sender, 
      TElPublicKeyMaterial KeyMaterial, 
      TElPublicKeyCrypto Crypto, 
      byte[] Hash, 
      ref byte[] SignedHash)
    {
      bool IsData = object.ReferenceEquals(Sender, FDataClient);
      if (FOnRemoteSign != null)
        FOnRemoteSign(this, IsData, KeyMaterial, Crypto, Hash, ref SignedHash);
    }
    
    protected internal void DoKeyNeeded(object Sender, string Hint, ref string Identity, ref byte[] Key)
    {
      if (FOnKeyNeeded != null)
        FOnKeyNeeded(this, Hint, ref Identity, ref Key);
    }
    
    protected internal void DoInnerClientCreated(TElSimpleFTPSClient Client)
    {
      if (FOnInnerClientCreated != null)
        FOnInnerClientCreated(this, Client);
    }
    
    protected internal void DoInnerClientLoggedIn(TElSimpleFTPSClient Client)
    {
      if (FOnInnerClientLoggedIn != null)
        FOnInnerClientLoggedIn(this, Client);
    }
    
    protected internal void DoInnerClientDestroyed(TElSimpleFTPSClient Client)
    {
      if (FOnInnerClientDestroyed != null)
        FOnInnerClientDestroyed(this, Client);
    }
    
    /// <summary>
    /// Handles a control reply that arrives while the data connection is being set up. It acts only
    /// when no reply is stored yet: it reads without blocking, parses the code, and sets
    /// AbortConnect when the code is not in FAsyncCodes. The first code is kept in FAsyncReply,
    /// which ExecuteCommandWithDataTransfer then uses instead of waiting in GetReply.
    /// </summary>
    protected internal void HandleCtlSocketReply(
      object Sender, 
      TElSocket Socket, 
      int State, 
      ref bool AbortConnect)
    {
      string AString = null;
      AbortConnect = false;
      if (FAsyncReply <= 0)
      {
        ReadFromCtl(true);
        if (ReadReply(ref AString))
        {
          FLastGotString = AString;
          if ((AString == null ? 0 : AString.Length) < 4)
            throw new EElFTPSError(115714, "Invalid server reply");
          int ServerReply = StrToIntDef(StringSubstring(AString, 0, 3), -1);
          ReleaseString(ref AString);
          if (ServerReply <= 0)
            throw new EElFTPSError(115714, "Invalid server reply");
          AbortConnect = !CheckReply((short)(ServerReply), FAsyncCodes);
          if (FAsyncReply <= 0)
            FAsyncReply = ServerReply;
        }
      }
    }
    
    /// <summary>
    /// Reads up to FFTPBufferSize bytes and appends them to FInBuffer, which ReadReply consumes. A
    /// zero-byte read is an error unless AllowZero is set.
    /// </summary>
    protected internal void ReadFromCtl(bool AllowZero)
    {
      byte[] buf = null;
      int n = 0;
      try
      {
        SetLength(ref buf, FFTPBufferSize);
        int E = ReceiveEnc(true, ref buf, AllowZero, ref n);
        if (E != 0)
          throw new EElFTPSError(E, "Control channel transfer error %d", E);
        if ((n == 0) && !(AllowZero))
          throw new EElFTPSError(114690, "Control channel transfer error %d", 114690);
        int l = FInBuffer == null ? 0 : FInBuffer.Length;
        SetLength(ref FInBuffer, l + n);
        SBMove(buf, 0, FInBuffer, l, n);
      }
      finally
      {
        ReleaseArray(ref buf);
      }
    }
    
    /// <summary>
    /// Runs a command whose output arrives as text lines on the data channel, with data logging
    /// suspended. Lines go to the text event or into ResponseData. The final reply, either the one
    /// already stored by HandleCtlSocketReply or one read now, must match DataAcceptCodes or error
    /// 115713 is raised.
    /// </summary>
    protected internal void ExecuteCommandWithDataTransfer(
      string Command, 
      short[] CmdAcceptCodes, 
      short[] DataAcceptCodes, 
      bool DataViaEvent, 
      TElStringList ResponseData)
    {
      string AString = null;
      byte[] Buffer = null;
      int SrvReply = 0;
      // Read before logging is switched off, so the final LogData call gets the option's value.
      bool Remove = (8 & FOptions) == 8;
      LogData(false);
      try
      {
        try
        {
          PrepareTransfer(0);
          SetLength(ref FRecvBufferD, 0);
          FAsyncReply = 0;
          try
          {
            IntSendCmd(Command, CmdAcceptCodes, true, false);
          }
          catch (Exception E)
          {
            if (DefaultExceptionHandler(E))
              throw;
            // In passive mode, when an accepted reply has already arrived, the next reply is read
            // before rethrowing so the control channel stays in step.
            if (PassiveMode && FAsyncReply > 0 && CheckReply((short)(FAsyncReply), CmdAcceptCodes))
              GetReply(true);
            throw;
          }
          SrvReply = 0;
          FAsyncReply = 0;
          try
          {
            try
            {
              // Active mode accepts the server's connection only after the command is sent.
              if (!(PassiveMode))
                ListenData();
              while (GetDataText(ref AString, ref Buffer, true) || (AString != null && AString.Length > 0))
              {
                if (DataViaEvent)
                  DoTextDataLine(AString, Buffer);
                else if (ResponseData != null)
                  ResponseData.Add(AString);
              }
              CloseDataConnection();
            }
            finally
            {
              // The final reply is taken even when reading data fails, so the control channel does
              // not keep an unread reply.
              if (FAsyncReply == 0)
                SrvReply = GetReply(true);
              else
                SrvReply = FAsyncReply;
            }
          }
          catch (EElSocketError)
          {
            // Socket errors always propagate. Other errors are dropped unless
            // DefaultExceptionHandler asks for a rethrow, and the reply check still runs.
            throw;
          }
          catch (Exception E)
          {
            if (DefaultExceptionHandler(E))
              throw;
          }
          if (!(CheckReply((short)(SrvReply), DataAcceptCodes)))
            throw new EElFTPSUnacceptedReplyError(115713, SrvReply, "Unaccepted server reply code %d", SrvReply);
        }
        finally
        {
          ReleaseArray(ref Buffer);
        }
      }
      finally
      {
        LogData(Remove);
      }
    }
    
    /// <summary>
    /// Creates the last path segment from inside its parent, then changes back. Example: "/pub/new"
    /// changes into the parent part and makes "new". A failure while restoring the directory is
    /// ignored unless DefaultExceptionHandler asks for a rethrow.
    /// </summary>
    protected internal void MakeDirectory(string Path)
    {
      string PathToRestore = GetCurrentDir();
      try
      {
        Cwd(SBExtractFilePath(Path));
        MakeDir(SBExtractFileName(Path));
      }
      finally
      {
        try
        {
          Cwd(PathToRestore);
        }
        catch(Exception E)
        {
          if (DefaultExceptionHandler(E))
            throw;
          // just ignore the error, should not affect MakeDirectory procedure result
        }
        ReleaseString(ref PathToRestore);
      }
    }
  }

}
