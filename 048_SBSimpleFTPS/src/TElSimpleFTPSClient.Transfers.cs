using System;
using System.IO;
using SBCustomFSAdapter;
using SBStringList;
using SBStrUtils;
using SBTypes;
using SBUtils;

namespace SBSimpleFTPS {
public partial class TElSimpleFTPSClient : TSBComponentBase {
    
    /// <summary>
    /// Receives the specified file from server.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <F>StartPos</F> indicates the start position of reception in the file. If <F>StartPos</F> is <C>0</C>, then the data is received from
    /// the beginning of the file. If <F>EndPos</F> is <C>0</C> or less than <F>StartPos</F>, the file is received
    /// from a given position till its end.
    /// </para>
    /// </remarks>
    public void Receive(System.String Filename, System.Int64 StartPos, System.Int64 EndPos) {
        TElSimpleFTPSClient self = this;
        System.Int64 len = 0;
        System.Int64 RecvSize = 0;
        System.Int32 FSize = 0;
        System.String s = null;
        byte[] Bytes = null;
        byte[] BytesBin = null;
        try {
            SBUtils.__Global.SetLength(ref this.FRecvBufferD, 0);
            if ((this.FConcurrentConnections <= 1) || (this.FForceSingleConnection)) {
                SBUtils.__Global.SetLength(ref BytesBin, 0);
                self.PrepareTransfer(this.TransferType);
                len = 0;
                if ((StartPos > 0)) {
                    RecvSize = StartPos;
                } else {
                    RecvSize = 0;
                }
                // Past the requested range, or open-ended: the length comes from SIZE when the
                // server supports it and the option is on, otherwise RecvSize becomes -1 and the
                // transfer runs until the data connection ends.
                if (((EndPos < 1) || (EndPos < RecvSize))) {
                    if (((this.FExtSIZESupported) && (this.FUseSIZECmd))) {
                        FSize = self.SendCmd((("SIZE " + self.QuoteParams(Filename))), __Global.SizeAccCodes);
                        if ((FSize == 213)) {
                            // The reply looks like "213 <size>" plus the line terminator, so the
                            // text starts at index 4 and the last two characters are dropped; for
                            // "213 1024" followed by CR LF the substring is "1024". A value that
                            // does not parse gives 0, which is handled as an unknown size.
                            s = SBStrUtils.__Global.StringSubstring(this.FLastGotString, 4, (((this.FLastGotString != null) ? this.FLastGotString.Length : 0) - 4) - 2);
                            len = SBStrUtils.__Global.StrToInt64Def(s, 0);
                        }
                    }
                    if ((len == 0)) {
                        RecvSize = -1;
                    } else {
                        // Bytes still to receive from the resume point; for a SIZE of 1000 and
                        // StartPos 300 this is 700.
                        RecvSize = len - RecvSize;
                    }
                } else {
                    // EndPos is used as an exclusive bound here, so StartPos 100 and EndPos 200
                    // request 100 bytes.
                    RecvSize = EndPos - RecvSize;
                }
                // REST has to be sent before RETR so that the server starts the data stream at the
                // offset.
                if ((StartPos > 0)) {
                    self.SendCmd((("REST " + SBStrUtils.__Global.IntToStr(StartPos))), __Global.RestAccCodes);
                }
                System.Int64 rcvd = 0;
                System.Int64 total = RecvSize;
                // The command is sent without waiting for its final reply; that reply arrives on
                // the control channel during or after the data transfer and is read inside the
                // loop or in the finally block.
                self.IntSendCmd((("RETR " + self.QuoteParams(Filename))), __Global.RetrAccCodes, true, false);
                // In active mode the server connects to the client, so the listening socket is
                // accepted only after RETR has been sent.
                if ((!(this.PassiveMode))) {
                    self.ListenData();
                }
                System.Int32 RetCode = 0;
                System.Boolean TransferDone = false;
                System.Boolean Abort = false;
                System.UInt32 TransferStart = SBUtils.__Global.GetTickCount();
                try {
                    System.Int32 _RetCode;
                    System.UInt32 LastCheck = 0;
                    for (; ; ) {
                        System.Boolean GetFromBuf = false;
                        if ((this.TransferType == 0)) {
                            // In ASCII mode the data is read line by line. When option bit 8 is
                            // set, lines are not split, so lines are not reported to
                            // DoTextDataLine.
                            TransferDone = self.GetDataText(ref s, ref Bytes, !(((this.FOptions & 8) == 8)));
                            if ((this.FRecvStream != null)) {
                                if (((Bytes != null) && (Bytes.Length > 0))) {
                                    this.FRecvStream.Write(Bytes, 0, Bytes.Length);
                                }
                                if ((TransferDone)) {
                                    // After the last chunk the local line terminator is written
                                    // once more, so the stream ends with a newline.
                                    this.FRecvStream.Write(this.FLocalNewLineConvention, 0, ((this.FLocalNewLineConvention != null) ? this.FLocalNewLineConvention.Length : 0));
                                }
                            }
                            if (((!(((this.FOptions & 8) == 8))) && ((TransferDone) || ((Bytes != null) && (Bytes.Length > 0))))) {
                                self.DoTextDataLine(s, Bytes);
                            }
                            rcvd = rcvd + ((Bytes != null) ? Bytes.Length : 0);
                            // The terminator length is added on every pass, which makes rcvd count
                            // converted local bytes rather than bytes on the wire.
                            rcvd = rcvd + ((this.FLocalNewLineConvention != null) ? this.FLocalNewLineConvention.Length : 0);
                            GetFromBuf = ((Bytes != null) && (Bytes.Length > 0));
                            Abort = false;
                            self.DoProgress(total, rcvd, ref Abort);
                            if ((Abort)) {
                                throw new SBUtils.EElOperationCancelledError("Synchronous operation has been cancelled");
                            }
                            // When the line read did not complete the transfer, the loop ends
                            // unless bit 8 is set and data actually arrived.
                            if (((!(TransferDone)) && ((!(((this.FOptions & 8) == 8))) || ((Bytes == null) || (Bytes.Length == 0))))) {
                                break;
                            }
                        } else {
                            // Each read is capped at the buffer size. With an unknown size (-1)
                            // every read requests a full buffer.
                            if (((RecvSize < 0) || (RecvSize > this.FFTPBufferSize))) {
                                FSize = this.FFTPBufferSize;
                            } else {
                                FSize = (System.Int32)RecvSize;
                            }
                            if ((self.GetDataBinary(FSize, ref BytesBin))) {
                                if ((this.FRecvStream != null)) {
                                    this.FRecvStream.Write(BytesBin, 0, ((BytesBin != null) ? BytesBin.Length : 0));
                                }
                                self.DoBinaryData(BytesBin);
                                GetFromBuf = ((BytesBin != null) && (BytesBin.Length > 0));
                                Abort = false;
                                // With an unknown size, progress is reported against len, which is
                                // 0 in this case, so only the byte count moves.
                                if ((RecvSize == -1)) {
                                    rcvd = rcvd + ((BytesBin != null) ? BytesBin.Length : 0);
                                    self.DoProgress(len, rcvd, ref Abort);
                                } else {
                                    // With a known size, progress is the part already taken off
                                    // RecvSize; total - RecvSize goes 0..total.
                                    self.DoProgress(total, total - RecvSize, ref Abort);
                                }
                                if ((Abort)) {
                                    throw new SBUtils.EElOperationCancelledError("Synchronous operation has been cancelled");
                                }
                                // RecvSize is only counted down while positive, so -1 stays fixed
                                // and 0 keeps asking GetDataBinary for zero bytes until it returns
                                // false.
                                if ((RecvSize > 0)) {
                                    RecvSize = RecvSize - ((BytesBin != null) ? BytesBin.Length : 0);
                                }
                            } else {
                                break;
                            }
                        }
                        System.UInt32 ct = SBUtils.__Global.GetTickCount();
                        // The control channel is polled only until a reply has been seen. It is
                        // polled when the poll interval has passed or when the last read brought
                        // no data, so an early error reply (for example 4xx or 5xx) stops the
                        // transfer without waiting for the data side.
                        if ((((RetCode != 0)) ? false : ((SBUtils.__Global.TickDiff(LastCheck, ct) > this.FCtlPollInterval) || (!(GetFromBuf))))) {
                            try {
                                RetCode = self.GetReply(false);
                            } finally {
                                LastCheck = ct;
                            }
                        }
                        // A reply that arrives mid-transfer has to be one of the transfer codes,
                        // otherwise the download aborts with the reply code.
                        if (((RetCode != 0) && (!(self.CheckReply((System.Int16)(RetCode), __Global.TransAccCodes))))) {
                            throw new EElFTPSUnacceptedReplyError(115713, RetCode, "Unaccepted server reply code %d", RetCode);
                        }
                        // A NOOP is sent as a keep-alive during long transfers, but only while no
                        // reply has arrived and data is still expected. This stops idle control
                        // connections from being dropped by firewalls.
                        if ((((this.FTransferKeepAliveInterval > 0) && (RetCode == 0)) && !((RecvSize == 0)))) {
                            System.UInt32 TransferNow = SBUtils.__Global.GetTickCount();
                            if ((SBUtils.__Global.TickDiff(TransferStart, TransferNow) > this.FTransferKeepAliveInterval)) {
                                _RetCode = self.IntSendCmd("NOOP", __Global.AnyAccCodes, new System.Int16[] {}, false, false);
                                // Any reply other than 200 is treated as the transfer's own
                                // completion reply that came before the NOOP answer. It is kept in
                                // RetCode, and the NOOP reply is read next.
                                if ((_RetCode != 200)) {
                                    RetCode = _RetCode;
                                    _RetCode = self.GetReply(true);
                                    self.CheckReply((System.Int16)(_RetCode), __Global.OKAccCodes);
                                }
                                // The keep-alive timer is reset after each NOOP, so NOOPs go out
                                // at most once per interval.
                                TransferStart = TransferNow;
                            }
                        }
                    }
                    Abort = false;
                    // Final progress is reported as complete so that callers see 100% even when
                    // the counts were estimates.
                    self.DoProgress(total, total, ref Abort);
                } finally {
                    // The zlib state must be flushed and the data channel closed before the final
                    // reply is read, because servers send the 226 only after the data connection
                    // has closed.
                    self.FinalizeZLib();
                    // The graceful-close flag is sampled before the close, which may change it. It
                    // decides the message if the control reply then fails.
                    System.Boolean ClosedGracefully = this.FSSLClosedGracefullyD;
                    try {
                        self.CloseDataConnection();
                    }
                    catch (System.Exception E) {
                        if (SBUtils.__Global.DefaultExceptionHandler(E)) {
                            throw;
                        }
                    }
                    if ((RetCode == 0)) {
                        try {
                            RetCode = self.GetReply(true);
                        } catch (EElFTPSError E) {
                            // An error code of 0 with a clean TLS close on the data channel means
                            // every byte arrived but the control channel went silent, so a clearer
                            // error is raised.
                            if (((E.ErrorCode == 0) && (ClosedGracefully))) {
                                throw new EElFTPSError(114689, "Server stopped responding on control channel (transfer succeeded)");
                            }
                            throw;
                        }
                    }
                }
                // The reply is checked again here only for unknown-size transfers or when bytes
                // were still expected. Otherwise a completed known-size download is accepted as
                // is.
                if ((((total == -1) || (RecvSize > 0)) && (!(self.CheckReply((System.Int16)(RetCode), __Global.TransAccCodes))))) {
                    throw new EElFTPSUnacceptedReplyError(115713, RetCode, "Unaccepted server reply code %d", RetCode);
                }
            } else {
                System.String CurDir = self.GetCurrentDir();
                // With more than one concurrent connection the transfer manager splits the file
                // across connections. It needs the current directory because it opens its own
                // sessions.
                this.FTransferManager = new TElFTPSTransferManager(this, Filename, CurDir, this.FRecvStream, StartPos, EndPos);
                try {
                    this.FTransferManager.Execute();
                } finally {
                    // The manager is freed and the field cleared even when Execute throws, so a
                    // later call never sees a stale manager.
                    System.Object Manager = this.FTransferManager;
                    SBUtils.__Global.FreeAndNil(ref Manager);
                    this.FTransferManager = null;
                }
            }
        } finally {
            SBUtils.__Global.ReleaseArray(ref Bytes);
            SBUtils.__Global.ReleaseArray(ref BytesBin);
            SBUtils.__Global.ReleaseString(ref s);
        }
    }
    
    /// <summary>
    /// Receives the specified file from server into the stream.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <F>StartPos</F> indicates the start position of reception in the file. If <F>StartPos</F> is <C>0</C>, then the data is received from
    /// the beginning of the file. If <F>EndPos</F> is <C>0</C> or less than <F>StartPos</F>, the file is received
    /// from a given position till its end.
    /// </para>
    /// </remarks>
    public void Receive(System.String Filename, System.IO.Stream Stream, System.Int64 StartPos, System.Int64 EndPos) {
        TElSimpleFTPSClient self = this;
        // The target stream is passed through a field to the overload that does the work. It is
        // cleared in finally so that later calls without a stream do not write into this one.
        this.FRecvStream = Stream;
        try {
            self.Receive(Filename, StartPos, EndPos);
        } finally {
            this.FRecvStream = null;
        }
    }
    
    /// <summary>
    /// Reinitializes connection and logs out a user if any.
    /// </summary>
    /// <remarks>
    /// This method sends REIN command to server that causes to logout user account.
    /// </remarks>
    public void Reinitialize() {
        TElSimpleFTPSClient self = this;
        System.Int32 RetCode = self.SendCmd("REIN", __Global.ReinAccCodes);
        // REIN may first answer 120 ("service ready in nnn minutes"). The real completion then
        // follows, and it must be 220.
        if ((RetCode == 120)) {
            RetCode = self.GetReply(true);
            if ((RetCode != 220)) {
                throw new EElFTPSUnacceptedReplyError(115713, RetCode, "Unaccepted server reply code %d", RetCode);
            }
        }
    }
    
    /// <summary>
    /// Removes directory on server.
    /// </summary>
    /// <remarks>
    /// This method removes directory specified by <F>Path</F> argument.
    /// </remarks>
    public void RemoveDir(System.String Path) {
        TElSimpleFTPSClient self = this;
        self.SendCmd((("RMD " + self.QuoteParams(Path))), __Global.RMDAccCodes);
    }
    
    /// <summary>
    /// Renames/moves file or directory on server.
    /// </summary>
    /// <remarks>
    /// This method allows to rename or move directory or file on server. <F>SourceFile</F> specifies the source name, and <F>DestFile</F> specifies the destination name.
    /// The actual behavior depends on server version. Usually it's possible to rename or move file to other directory and to rename directory.
    /// </remarks>
    public void Rename(System.String SourceFile, System.String DestFile) {
        TElSimpleFTPSClient self = this;
        // RNFR and RNTO must be sent in this order as a pair. SendCmd fails on an unaccepted code,
        // so RNTO is never sent if RNFR was rejected.
        self.SendCmd("RNFR " + self.QuoteParams(SourceFile), __Global.RNFRAccCodes);
        self.SendCmd("RNTO " + self.QuoteParams(DestFile), __Global.RNTOAccCodes);
    }
    
    /// <summary>
    /// Initiates renegotiation of cipher suite and encryption keys.
    /// </summary>
    /// <remarks>
    /// This method starts the renegotiation of the cipher suite and the per-connection cryptographic keys between client
    /// and server.
    /// </remarks>
    public void RenegotiateCiphers() {
        this.FClient.RenegotiateCiphers();
    }
    
    /// <summary>
    /// Sends a command to a server.
    /// </summary>
    /// <remarks>
    /// This method allows to send any kind of command to a server. <F>Command</F> parameter defines a command to send to
    /// a server. <F>AcceptCodes</F> parameter contains a set of reply codes that are acceptable.
    /// </remarks>
    public System.Int16 SendCmd(System.String Command, System.Int16[] AcceptCodes) {
        TElSimpleFTPSClient self = this;
        // The empty intermediate-code list means any preliminary reply is treated as final and
        // checked against AcceptCodes.
        return self.IntSendCmd(Command, AcceptCodes, new System.Int16[] {}, false, false);
    }
    
    /// <summary>
    /// Sends a command to a server.
    /// </summary>
    /// <remarks>
    /// This method allows to send any kind of command to a server. <F>Command</F> parameter defines a command to send to
    /// a server. <F>AcceptCodes</F> parameter contains a set of reply codes that are acceptable. <F>IntermediateAcceptCodes</F> parameter
    /// contains a set of reply codes that indicates intermediate results.
    /// </remarks>
    public System.Int16 SendCmd(System.String Command, System.Int16[] AcceptCodes, System.Int16[] IntermediateAcceptCodes) {
        TElSimpleFTPSClient self = this;
        return self.IntSendCmd(Command, AcceptCodes, IntermediateAcceptCodes, false, false);
    }
    
    /// <summary>
    /// Sends specified stream to server under the specified filename.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <F>StartPos</F> indicates the start position of transmission in the stream. If <F>StartPos</F> is <C>0</C>, then the data is sent from
    /// the beginning of the stream. If <F>EndPos</F> is <C>0</C>, beyond the stream size or less than <F>StartPos</F>, the data is sent
    /// from a given position till its end.
    /// </para>
    /// <para>
    /// <F>FileName</F> specifies the remote filename under which the data is sent. If the <F>FileName</F> is empty, a default
    /// name is generated by the server.
    /// </para>
    /// <para>
    /// The <F>Append</F> parameter indicates whether the file should be overwritten (<C>False</C>) or appended (<C>True</C>).
    /// </para>
    /// <para>
    /// <F>RestartFrom</F> parameter specifies the position in remote file to upload the data to.
    /// </para>
    /// </remarks>
    public void Send(System.IO.Stream Stream, System.String FileName, System.Int64 StartPos, System.Int64 EndPos, System.Boolean Append, System.Int64 RestartFrom = 0) {
        TElSimpleFTPSClient self = this;
        System.String cmd = null;
        System.Int64 RestartLen;
        System.Int64 len;
        System.Int64 SendLen;
        System.Int64 tLen;
        System.Int64 ReadLen;
        System.Boolean Abort;
        System.Int32 TransError;
        System.Int32 _RetCode;
        System.UInt32 TransferStart;
        System.UInt32 TransferNow;
        byte[] Bytes = null;
        if ((SBUtils.__Global.GetTimeLen() != 1)) {
            __Global.TickCounter();
        }
        try {
            // STOU is sent without a name so that the server picks a unique one. Append and the
            // name only matter when a name is given.
            if ((SBStrUtils.__Global.StringIsEmpty(FileName))) {
                cmd = "STOU";
            } else {
                if ((Append)) {
                    cmd = "APPE " + self.QuoteParams(FileName);
                } else {
                    cmd = "STOR " + self.QuoteParams(FileName);
                }
            }
            if ((StartPos < 1)) {
                StartPos = 0;
            }
            // Streams that cannot seek or report a length throw here, and the length becomes -1,
            // which means the size is unknown.
            try {
                Stream.Position = StartPos;
                RestartLen = Stream.Length;
            } catch (System.Exception E) {
                if (SBUtils.__Global.DefaultExceptionHandler(E)) {
                    throw;
                }
                RestartLen = -1;
            }
            // Unlike Receive, EndPos is inclusive here. An EndPos that is out of range or 0 is
            // clamped to the last byte, so a 1000-byte stream with StartPos 0 sends bytes 0..999.
            if (((RestartLen >= 0) && (((EndPos < StartPos) || (EndPos > RestartLen)) || (EndPos == 0)))) {
                EndPos = RestartLen - 1;
            } else {
                // For an unknown length, an EndPos below StartPos turns into an open-ended send
                // that runs until Read returns 0.
                if ((((RestartLen == -1) && (EndPos >= 0))) && (EndPos < StartPos)) {
                    EndPos = -1;
                }
            }
            self.PrepareTransfer(this.TransferType);
            if ((EndPos >= 0)) {
                // The inclusive range gives the count; StartPos 100 and EndPos 199 send 100 bytes.
                len = EndPos - StartPos + 1;
                SendLen = len;
            } else {
                SendLen = -1;
                len = -1;
            }
            // With option bit 16 the server is asked to reserve space first. SendLen is cast to
            // Int32, so sizes above 2 GB do not pass through this call intact.
            if ((((this.FOptions & 16) == 16) && (SendLen > 0))) {
                self.Allocate((System.Int32)(SendLen));
            }
            // RestartFrom sets the remote write offset through REST, independently of the local
            // StartPos.
            if ((RestartFrom > 0)) {
                self.SendCmd(((("REST " + SBStrUtils.__Global.IntToStr(RestartFrom)))), __Global.RestAccCodes);
            }
            // The store command is sent without waiting for the final reply, as in Receive. The
            // completion reply comes after the data channel closes.
            self.IntSendCmd(cmd, __Global.RetrAccCodes, true, true);
            if ((!(this.PassiveMode))) {
                self.ListenData();
            }
            _RetCode = 0;
            TransferStart = SBUtils.__Global.GetTickCount();
            try {
                ReadLen = 0;
                for (; ; ) {
                    if ((SendLen < 0)) {
                        SBUtils.__Global.SetLength(ref Bytes, this.FFTPWriteBufferSize);
                        tLen = this.FFTPWriteBufferSize;
                    } else {
                        // For a known length the loop ends once the requested byte count is used
                        // up, even if the stream holds more data.
                        if ((!(len > 0))) {
                            break;
                        } else {
                            if ((len > this.FFTPWriteBufferSize)) {
                                tLen = this.FFTPWriteBufferSize;
                            } else {
                                tLen = len;
                            }
                            SBUtils.__Global.SetLength(ref Bytes, (System.Int32)(tLen));
                        }
                    }
                    try {
                        ReadLen = Stream.Read(Bytes, 0, (System.Int32)(tLen));
                    } catch (System.Exception E) {
                        if (SBUtils.__Global.DefaultExceptionHandler(E)) {
                            throw;
                        }
                        // A failed read that the handler does not rethrow counts as end of data,
                        // so the upload finishes short without raising an error.
                        ReadLen = 0;
                    }
                    if ((ReadLen == 0)) {
                        break;
                    } else {
                        // A short read trims the buffer so that only the bytes actually read are
                        // sent.
                        if ((ReadLen < tLen)) {
                            SBUtils.__Global.SetLength(ref Bytes, (System.Int32)(ReadLen));
                        }
                    }
                    self.SendDataBinary(Bytes);
                    // After each block the control channel is checked once without blocking, until
                    // a reply appears, so a server rejection stops the upload early.
                    if ((_RetCode == 0)) {
                        _RetCode = self.GetReply(false);
                        if ((((_RetCode != 0)) && (!(self.CheckReply((System.Int16)(_RetCode), __Global.TransAccCodes))))) {
                            throw new EElFTPSUnacceptedReplyError(115713, _RetCode, "Unaccepted server reply code %d", _RetCode);
                        }
                    }
                    Abort = false;
                    // Progress is taken before len is decremented, so it lags one block behind.
                    // With an unknown size both values stay at -1.
                    self.DoProgress(SendLen, SendLen - len, ref Abort);
                    if ((Abort)) {
                        throw new SBUtils.EElOperationCancelledError("Synchronous operation has been cancelled");
                    }
                    if ((SendLen >= 0)) {
                        len = len - ReadLen;
                    }
                    if ((((this.FTransferKeepAliveInterval > 0) && (_RetCode == 0)) && !((len == 0)))) {
                        TransferNow = SBUtils.__Global.GetTickCount();
                        if ((SBUtils.__Global.TickDiff(TransferStart, TransferNow) > this.FTransferKeepAliveInterval)) {
                            TransError = self.IntSendCmd("NOOP", __Global.AnyAccCodes, false, false);
                            // As in Receive, any reply other than 200 is taken as the transfer
                            // reply that arrived early, and the pending NOOP reply is read after
                            // it.
                            if ((TransError != 200)) {
                                _RetCode = TransError;
                                TransError = self.GetReply(true);
                                self.CheckReply((System.Int16)(TransError), __Global.OKAccCodes);
                            }
                            TransferStart = TransferNow;
                        }
                    }
                }
                Abort = false;
                // Final progress is reported as complete after the loop.
                self.DoProgress(SendLen, SendLen, ref Abort);
            } finally {
                // The data channel has to be closed before the final reply is awaited, because the
                // server sends the completion code only after the closing.
                self.FinalizeZLib();
                try {
                    self.CloseDataConnection();
                }
                catch (System.Exception E) {
                    if (SBUtils.__Global.DefaultExceptionHandler(E)) {
                        throw;
                    }
                }
                if ((_RetCode == 0)) {
                    _RetCode = self.GetReply(true);
                }
            }
            if ((!(self.CheckReply((System.Int16)(_RetCode), __Global.TransAccCodes)))) {
                throw new EElFTPSUnacceptedReplyError(115713, _RetCode, "Unaccepted server reply code %d", _RetCode);
            }
        } finally {
            SBUtils.__Global.ReleaseArray(ref Bytes);
            SBUtils.__Global.ReleaseString(ref cmd);
        }
    }
    
    /// <summary>
    /// Appends the stream data to the specified remote file.
    /// </summary>
    /// <remarks>
    /// The data is sent from the <F>RestartFrom</F> position of the stream till its end and is written to the remote file
    /// starting at the same position.
    /// </remarks>
    public void Send(System.IO.Stream Stream, System.String FileName, System.Int64 RestartFrom) {
        TElSimpleFTPSClient self = this;
        System.Int64 Last;
        try {
            // Last is the inclusive end index, so this sends from RestartFrom to the end of the
            // stream and appends at the same remote offset. An unknown length (-1) makes the send
            // open-ended.
            Last = Stream.Length - 1;
        } catch (System.Exception E) {
            if (SBUtils.__Global.DefaultExceptionHandler(E)) {
                throw;
            }
            Last = -1;
        }
        self.Send(Stream, FileName, RestartFrom, Last, true, RestartFrom);
    }
    
    /// <summary>
    /// Sends specified stream to server under the specified filename.
    /// </summary>
    /// <remarks>
    /// The whole stream is sent and the remote file is overwritten. If the <F>FileName</F> is empty, a default
    /// name is generated by the server.
    /// </remarks>
    public void Send(System.IO.Stream Stream, System.String FileName) {
        TElSimpleFTPSClient self = this;
        System.Int64 Last;
        try {
            // The inclusive end index is the stream length minus 1. A length of -1 (unknown) makes
            // Send read until Read returns 0.
            Last = Stream.Length - 1;
        } catch (System.Exception E) {
            if (SBUtils.__Global.DefaultExceptionHandler(E)) {
                throw;
            }
            Last = -1;
        }
        self.Send(Stream, FileName, 0, Last, false, 0);
    }
    
    /// <summary>
    /// Downloads a file specified by <F>RemoteFileName</F>.
    /// </summary>
    /// <remarks>
    /// This method downloads a specified by <F>RemoteFileName</F> file into the file, specified by <F>LocalFileName</F>.
    /// </remarks>
    public void DownloadFile(System.String RemoteFileName, System.String LocalFileName) {
        TElSimpleFTPSClient self = this;
        TSBFileTransferMode Mode = default(TSBFileTransferMode);
        // -1 means no explicit restart offset. In resume mode the local size is then used.
        System.Int64 RestartFrom = -1;
        self.DownloadFile(RemoteFileName, LocalFileName, Mode, RestartFrom);
    }
    
    /// <summary>
    /// Downloads a file specified by <F>RemoteFileName</F>.
    /// </summary>
    /// <remarks>
    /// This method downloads a specified by <F>RemoteFileName</F> file into the file, specified by <F>LocalFileName</F>.
    /// </remarks>
    public void DownloadFile(System.String RemoteFileName, System.String LocalFileName, TSBFileTransferMode Mode) {
        TElSimpleFTPSClient self = this;
        System.Int64 RestartFrom = -1;
        self.DownloadFile(RemoteFileName, LocalFileName, Mode, RestartFrom);
    }
    
    /// <summary>
    /// Downloads a file specified by <F>RemoteFileName</F>.
    /// </summary>
    /// <remarks>
    /// This method downloads a specified by <F>RemoteFileName</F> file into the file, specified by <F>LocalFileName</F>.
    /// </remarks>
    public void DownloadFile(System.String RemoteFileName, System.String LocalFileName, TSBFileTransferMode Mode, System.Int64 RestartFrom) {
        TElSimpleFTPSClient self = this;
        self.InternalDownloadFile(RemoteFileName, LocalFileName, Mode, RestartFrom, false);
    }
    
    /// <summary>
    /// Uploads a local file.
    /// </summary>
    /// <remarks>
    /// This method uploads a specified by <F>LocalFileName</F> file into the file, specified by <F>RemoteFileName</F>.
    /// </remarks>
    public void UploadFile(System.String LocalFileName, System.String RemoteFileName) {
        TElSimpleFTPSClient self = this;
        TSBFileTransferMode Mode = default(TSBFileTransferMode);
        System.Int64 RestartFrom = -1;
        self.UploadFile(LocalFileName, RemoteFileName, Mode, RestartFrom);
    }
    
    /// <summary>
    /// Uploads a local file.
    /// </summary>
    /// <remarks>
    /// This method uploads a specified by <F>LocalFileName</F> file into the file, specified by <F>RemoteFileName</F>.
    /// </remarks>
    public void UploadFile(System.String LocalFileName, System.String RemoteFileName, TSBFileTransferMode Mode) {
        TElSimpleFTPSClient self = this;
        System.Int64 RestartFrom = -1;
        self.UploadFile(LocalFileName, RemoteFileName, Mode, RestartFrom);
    }
    
    /// <summary>
    /// Uploads a local file.
    /// </summary>
    /// <remarks>
    /// This method uploads a specified by <F>LocalFileName</F> file into the file, specified by <F>RemoteFileName</F>.
    /// </remarks>
    public void UploadFile(System.String LocalFileName, System.String RemoteFileName, TSBFileTransferMode Mode, System.Int64 RestartFrom) {
        TElSimpleFTPSClient self = this;
        self.InternalUploadFile(LocalFileName, RemoteFileName, Mode, RestartFrom, false);
    }
    
    /// <summary>
    /// Downloads a file specified by <F>RemoteFileName</F>.
    /// </summary>
    /// <remarks>
    /// This method downloads a specified by <F>RemoteFileName</F> file into the stream, specified by <F>LocalStream</F>.
    /// </remarks>
    public void DownloadStream(System.String RemoteFileName, System.IO.Stream LocalStream, TSBFileTransferMode Mode, System.Int64 RestartFrom) {
        TElSimpleFTPSClient self = this;
        System.Int64 TotalLen;
        System.Int64 len = 0;
        bool FSizeKnown = false;
        System.Boolean RestartOkay;
        try {
            // A failed size query is tolerated. Without a known size the resume check below is
            // skipped.
            TotalLen = self.GetFileSize(RemoteFileName);
            FSizeKnown = true;
        }
        catch (System.Exception E) {
            if (SBUtils.__Global.DefaultExceptionHandler(E)) {
                throw;
            }
            TotalLen = -1;
        }
        RestartOkay = true;
        if ((Mode == TSBFileTransferMode.ftmAppend)) {
            // Append mode writes the whole remote file after the existing local data, so len stays
            // 0 and the download starts at remote offset 0.
            LocalStream.Seek(0, SeekOrigin.End);
        } else {
            if ((Mode == TSBFileTransferMode.ftmResume)) {
                if ((RestartFrom != -1)) {
                    len = RestartFrom;
                } else {
                    len = LocalStream.Length;
                }
                // The explicit offset may not go past the local data, because that would leave a
                // gap in the stream.
                if (len > LocalStream.Length) {
                    throw new EElFTPSError(116739, (System.Int32)(len), "Resume offset (%d) is too large", (System.Int32)(len));
                }
                if ((RestartFrom != -1)) {
                    LocalStream.Seek(RestartFrom, SeekOrigin.Begin);
                } else {
                    LocalStream.Seek(0, SeekOrigin.End);
                }
                // When the local copy is already as long as the remote file or longer, nothing is
                // downloaded and the stream is left unchanged.
                if ((FSizeKnown)) {
                    RestartOkay = len < TotalLen;
                } else {
                    RestartOkay = true;
                }
            }
        }
        if ((RestartOkay)) {
            // EndPos -1 makes Receive read from the offset to the end of the remote file.
            self.Receive(RemoteFileName, LocalStream, len, -1);
        }
    }
    
    /// <summary>
    /// Uploads a local stream.
    /// </summary>
    /// <remarks>
    /// This method uploads the data of <F>LocalStream</F> into the file, specified by <F>RemoteFileName</F>.
    /// </remarks>
    public void UploadStream(System.IO.Stream LocalStream, System.String RemoteFileName, TSBFileTransferMode Mode, System.Int64 RestartFrom) {
        TElSimpleFTPSClient self = this;
        self.InternalUploadStream(LocalStream, RemoteFileName, Mode, RestartFrom, false);
    }
    
    /// <summary>
    /// Downloads files from the specified path with the files filter.
    /// </summary>
    /// <remarks>
    /// This method finds all files with the specified name filter and downloads them to the specified path. If the <F>Recursive</F> parameter is <C>True</C>, subdirectories are downloaded too.
    /// </remarks>
    public void DownloadFiles(System.String RemotePath, System.String RemoteMask, System.String LocalPath, TSBFileTransferMode Mode, System.Boolean CaseSensitive, TSBCaseConversion CaseConversion, System.Boolean Recursive) {
        TElSimpleFTPSClient self = this;
        TSBFileCopyMode CopyMode = default(TSBFileCopyMode);
        self.DownloadFiles(RemotePath, RemoteMask, LocalPath, Mode, CopyMode, CaseSensitive, CaseConversion, Recursive);
    }
    
    /// <summary>
    /// Downloads files from the specified path with the files filter.
    /// </summary>
    /// <remarks>
    /// This method finds all files with the specified name filter and downloads them to the specified path. If the <F>Recursive</F> parameter is <C>True</C>, subdirectories are downloaded too.
    /// </remarks>
    public void DownloadFiles(System.String RemotePath, System.String RemoteMask, System.String LocalPath, TSBFileTransferMode Mode, TSBFileCopyMode CopyMode, System.Boolean CaseSensitive, TSBCaseConversion CaseConversion, System.Boolean Recursive) {
        TElSimpleFTPSClient self = this;
        try {
            self.RecursiveDownloadFiles(RemotePath, RemoteMask, LocalPath, Mode, CopyMode, CaseSensitive, CaseConversion, Recursive);
        }
        catch (EElFTPInternalMultipleFileOperationCancellationException) {
            return;
        }
        catch (System.Exception) {
            throw;
        }
    }
    
    /// <summary>
    /// Uploads files from the specified path with the files filter.
    /// </summary>
    /// <remarks>
    /// This method finds all files with the specified name filter and uploads them to the specified path. If the <F>Recursive</F> parameter is <C>True</C>, subdirectories are uploaded too.
    /// </remarks>
    public void UploadFiles(System.String LocalPath, System.String LocalMask, System.String RemotePath, TSBFileTransferMode Mode, System.Boolean CaseSensitive, TSBCaseConversion CaseConversion, System.Boolean Recursive) {
        TElSimpleFTPSClient self = this;
        TSBFileCopyMode CopyMode = default(TSBFileCopyMode);
        self.UploadFiles(LocalPath, LocalMask, RemotePath, Mode, CopyMode, CaseSensitive, CaseConversion, Recursive);
    }
    
    /// <summary>
    /// Uploads files from the specified path with the files filter.
    /// </summary>
    /// <remarks>
    /// This method finds all files with the specified name filter and uploads them to the specified path. If the <F>Recursive</F> parameter is <C>True</C>, subdirectories are uploaded too.
    /// </remarks>
    public void UploadFiles(System.String LocalPath, System.String LocalMask, System.String RemotePath, TSBFileTransferMode Mode, TSBFileCopyMode CopyMode, System.Boolean CaseSensitive, TSBCaseConversion CaseConversion, System.Boolean Recursive) {
        TElSimpleFTPSClient self = this;
        SBCustomFSAdapter.TElCustomFileSystemAdapter fs = self.CurrentFSAdapter();
        System.String s;
        System.String s1;
        System.String remote;
        System.Boolean Skip;
        System.Boolean Cancel;
        bool Errored = false;
        System.Int32 Error = 0;
        System.String ErrorText = SBStrUtils.__Global.EmptyString;
        TElStringList SourceFilesList;
        // In synchronize mode the sources are deleted only after every file has been processed, so
        // they are collected here. In move mode each file is deleted right after its own upload.
        if ((CopyMode == TSBFileCopyMode.fcmSynchronize)) {
            SourceFilesList = new SBStringList.TElStringList();
        } else {
            SourceFilesList = null;
        }
        try {
            // FCreatedPaths keeps track of the remote directories created during this call. It is
            // freed in the outer finally.
            this.FCreatedPaths = new SBStringList.TElStringList();
            TElStringList Dirs = new SBStringList.TElStringList();
            TElStringList CleanDirs = new SBStringList.TElStringList();
            try {
                SBCustomFSAdapter.TElVFSEntryInformationList EntryList;
                System.Int32 EnumResult = fs.EnumDirectoryEntries(LocalPath, LocalMask, Recursive, out EntryList);
                try {
                    if ((EnumResult != 0)) {
                        SBCustomFSAdapter.__Global.RaiseVFSAdapterError(EnumResult, LocalPath);
                    }
                    for (System.Int32 i = 0, Last = EntryList.Count - 1; i <= Last; i += 1) {
                        if ((EntryList[i].FileType == SBCustomFSAdapter.TSBFileType.ftDirectory)) {
                            s = EntryList[i].FullName;
                            // Directory names get a trailing separator so that the prefix test
                            // below matches only entries inside that directory, and "a" does not
                            // match "ab".
                            if ((!(SBStrUtils.__Global.StringEndsWith(s, new System.String(fs.PathSeparator, 1)))) && (!(SBStrUtils.__Global.StringEndsWith(s, new System.String(fs.PathSeparator2, 1))))) {
                                s = s + new System.String(fs.PathSeparator, 1);
                            }
                            Dirs.Add(s);
                        }
                    }
                    // A directory is kept only if some entry has its path as a prefix. Since the
                    // directory's own entry lacks the trailing separator, only its contents
                    // qualify.
                    if ((!(this.CopyEmptyDirs))) {
                        for (System.Int32 i = 0, Last = Dirs.Count - 1; i <= Last; i += 1) {
                            for (System.Int32 j = 0, LastEntry = EntryList.Count - 1; j <= LastEntry; j += 1) {
                                if ((SBStrUtils.__Global.StringIndexOf(EntryList[j].FullName, Dirs.get_Strings(i)) == 0)) {
                                    CleanDirs.Add(Dirs.get_Strings(i));
                                    break;
                                }
                            }
                        }
                    }
                    TElStringList dirs_list;
                    if ((this.FCopyEmptyDirs)) {
                        dirs_list = Dirs;
                    } else {
                        dirs_list = CleanDirs;
                    }
                    // Remote directories are created before any file, in enumeration order, so
                    // parents come before children.
                    for (System.Int32 i = 0; i < dirs_list.Count; i += 1) {
                        s1 = dirs_list.get_Strings(i);
                        if ((CaseConversion == TSBCaseConversion.ccLowerCase)) {
                            s = s1.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        } else {
                            if ((CaseConversion == TSBCaseConversion.ccUpperCase)) {
                                s = s1.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                            } else {
                                s = s1;
                            }
                        }
                        // Remote paths always use "/", whatever the local separator, and exactly
                        // one separator is placed between RemotePath and the entry.
                        if ((!(SBStrUtils.__Global.StringEndsWith(RemotePath, "/")))) {
                            remote = RemotePath + "/" + s;
                        } else {
                            remote = RemotePath + s;
                        }
                        if ((fs.PathSeparator != '/')) {
                            remote = SBStrUtils.__Global.StringReplace(remote, new System.String(fs.PathSeparator, 1), "/");
                        }
                        Skip = false;
                        Cancel = false;
                        if ((!(self.DirectoryExists(remote)))) {
                            self.ConditionallyCreateRemoteDirectory(remote, ref Skip, ref Cancel);
                        }
                        // The handler asked to cancel the whole operation.
                        if ((Cancel)) {
                            return;
                        }
                        // The handler chose to skip this directory. Its entries and its remaining
                        // subdirectories are dropped so that none of them is uploaded or created.
                        if ((Skip)) {
                            System.Int32 pp = 0;
                            while (pp < EntryList.Count) {
                                if ((self.IsEntryInDirectory(EntryList[pp], s1, fs))) {
                                    EntryList.Remove(pp);
                                } else {
                                    pp++;
                                }
                            }
                            // Only later directories are checked, because the current index must
                            // stay valid for the loop.
                            pp = i + 1;
                            while (pp < dirs_list.Count) {
                                if ((self.IsNameInDirectory(dirs_list.get_Strings(pp), s1))) {
                                    dirs_list.RemoveAt(pp);
                                } else {
                                    pp++;
                                }
                            }
                        }
                    }
                    for (System.Int32 i = 0, Last = EntryList.Count - 1; i <= Last; i += 1) {
                        if ((EntryList[i].FileType == SBCustomFSAdapter.TSBFileType.ftDirectory)) {
                            continue;
                        }
                        s1 = EntryList[i].FullName;
                        if ((CaseConversion == TSBCaseConversion.ccLowerCase)) {
                            // File names are converted with the library helpers, while directory
                            // names above use invariant culture. Both change only the remote name;
                            // the local path always uses s1.
                            s = SBStrUtils.__Global.StringToLower(s1);
                        } else {
                            if ((CaseConversion == TSBCaseConversion.ccUpperCase)) {
                                s = SBStrUtils.__Global.StringToUpper(s1);
                            } else {
                                s = s1;
                            }
                        }
                        if ((!(SBStrUtils.__Global.StringEndsWith(RemotePath, "/")))) {
                            remote = RemotePath + "/" + s;
                        } else {
                            remote = RemotePath + s;
                        }
                        if ((fs.PathSeparator != '/')) {
                            remote = SBStrUtils.__Global.StringReplace(remote, new System.String(fs.PathSeparator, 1), "/");
                        }
                        try {
                            Skip = false;
                            Cancel = false;
                            // The handler can skip this file or cancel the whole batch
                            // before the upload.
                            self.DoFileOperation(TSBFtpFileOperation.ffoUploadFile, remote, LocalPath + new System.String(fs.PathSeparator, 1) + s1, ref Skip, ref Cancel);
                            if ((Cancel)) {
                                return;
                            }
                            if ((!(Skip))) {
                                bool Errored1 = false;
                                try {
                                    self.InternalUploadFile(LocalPath + new System.String(fs.PathSeparator, 1) + s1, remote, Mode, -1, true);
                                }
                                catch (EElFTPInternalMultipleFileOperationCancellationException) {
                                    return;
                                }
                                catch (System.Exception E) {
                                    if (SBUtils.__Global.DefaultExceptionHandler(E)) {
                                        throw;
                                    }
                                    // In throw mode the first failed file ends the batch.
                                    // Otherwise the error is recorded, and only the last error is
                                    // raised at the end.
                                    if ((this.OperationErrorHandling == TSBOperationErrorHandling.oehThrowException)) {
                                        throw;
                                    }
                                    Errored1 = true;
                                    Errored = true;
                                    ErrorText = E.Message;
                                    if ((E is SBUtils.ESecureBlackboxError)) {
                                        Error = ((SBUtils.ESecureBlackboxError)(E)).ErrorCode;
                                    } else {
                                        Error = -1;
                                    }
                                }
                                Cancel = false;
                                // A file the upload skipped because its criteria were not met
                                // counts as not transferred, so it is never deleted locally in
                                // move or synchronize mode.
                                if (this.FOpCriteriaNotMet) {
                                    Errored1 = true;
                                    Error = 116740;
                                }
                                if ((!(Errored1))) {
                                    if ((CopyMode == TSBFileCopyMode.fcmMove)) {
                                        fs.FileDelete(LocalPath + new System.String(fs.PathSeparator, 1) + s1);
                                    } else {
                                        if ((CopyMode == TSBFileCopyMode.fcmSynchronize)) {
                                            SourceFilesList.Add(LocalPath + new System.String(fs.PathSeparator, 1) + s1);
                                        }
                                    }
                                }
                                if ((Errored1)) {
                                    self.DoFileOperationResult(TSBFtpFileOperation.ffoUploadFile, remote, LocalPath + new System.String(fs.PathSeparator, 1) + s1, Error, ErrorText, ref Cancel);
                                } else {
                                    self.DoFileOperationResult(TSBFtpFileOperation.ffoUploadFile, remote, LocalPath + new System.String(fs.PathSeparator, 1) + s1, 0, "", ref Cancel);
                                }
                                if ((Cancel)) {
                                    return;
                                }
                            }
                        }
                        finally {
                            SBUtils.__Global.ReleaseString(ref s);
                            SBUtils.__Global.ReleaseString(ref remote);
                            SBUtils.__Global.ReleaseString(ref s1);
                        }
                    }
                }
                finally {
                    System.Object Entries = EntryList;
                    SBUtils.__Global.FreeAndNil(ref Entries);
                }
                // This runs only if the loop finished without a return. A cancelled batch keeps
                // all of its source files.
                if ((CopyMode == TSBFileCopyMode.fcmSynchronize)) {
                    for (System.Int32 i = 0, Last = SourceFilesList.Count - 1; i <= Last; i += 1) {
                        fs.FileDelete(SourceFilesList.get_Strings(i));
                    }
                }
                // The collected error is raised only after the source deletion, so in synchronize
                // mode the files that did upload are still removed.
                if ((Errored && (this.OperationErrorHandling != TSBOperationErrorHandling.oehIgnoreErrors))) {
                    throw new EElFTPSError(Error, ErrorText);
                }
            }
            finally {
                System.Object Temp = this.FCreatedPaths;
                SBUtils.__Global.FreeAndNil(ref Temp);
                this.FCreatedPaths = null;
                Temp = Dirs;
                SBUtils.__Global.FreeAndNil(ref Temp);
                Temp = CleanDirs;
                SBUtils.__Global.FreeAndNil(ref Temp);
            }
        }
        finally {
            if ((CopyMode == TSBFileCopyMode.fcmSynchronize)) {
                System.Object SourceFiles = SourceFilesList;
                SBUtils.__Global.FreeAndNil(ref SourceFiles);
            }
        }
    }
    
    /// <summary>
    /// Removes file.
    /// </summary>
    /// <remarks>
    /// This method removes an existing file on server by the name specified (<F>Filename</F> parameter).
    /// </remarks>
    public void RemoveFile(System.String Filename) {
        TElSimpleFTPSClient self = this;
        self.Delete(Filename);
    }
}
} // namespace SBSimpleFTPS
