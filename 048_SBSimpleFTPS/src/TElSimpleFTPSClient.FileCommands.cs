/*
 * Implements the client's single-command FTP operations and the parsing of machine-readable
 * listing lines. Most methods build a command line, quoting path arguments through QuoteParams,
 * and send it through SendCmd with a list of accepted reply codes. Results are read back from
 * FLastGotString, the text of the last reply. Directory listings go through
 * ExecuteCommandWithDataTransfer, which fills a TElStringList that callers may parse into
 * TElFTPFileInfo objects with ParseMLSDEntry or ParseFileListEntry. Several queries try a series
 * of server extensions in turn, and Close, Interrupt and ClearCommandChannel share the connection
 * flags FActive, FKnockedToOpen and the TLS-closure flags.
 */
using System;
using System.Security;

namespace SBSimpleFTPS
{
    public partial class TElSimpleFTPSClient : SBUtils.TSBComponentBase
    {
        
        /// <summary>
        /// Splits one MLSD/MLST fact line into ';'-terminated facts and a file name, and maps the
        /// facts into the record passed by reference. For example, "type=file;size=1024; notes.txt"
        /// yields the facts "type=file" and "size=1024", the name "notes.txt", FileType 2 and
        /// FileSize 1024.
        /// </summary>
        public static void ParseMLSDEntry(string Entry, /* out */ ref TSBFTPFileInfo FileInfo)
        {
            string tmp = default(string);
            // Holds the "name=value" facts so they can be looked up by name further down; it is
            // freed in the finally block even when parsing throws.
            SBStringList.TElStringList props = new SBStringList.TElStringList();
            try
            {
                FileInfo.EntryFormat = 3;
                FileInfo.RawData = Entry;
                int curPos = 0;
                int pos = curPos;
                // Scans character by character. curPos marks the start of the current fact and pos
                // the character being tested; a null Entry gives length 0, so the loop does not
                // run.
                while (pos < (Entry?.Length ?? 0))
                {
                    // A ';' closes the fact from curPos up to but not including the ';'. Only
                    // ';'-terminated text becomes a fact, so anything between the last ';' and the
                    // space is not kept.
                    if (Entry[pos] == ';')
                    {
                        string st = SBStrUtils.__Global.StringSubstring(Entry, curPos, pos - curPos);
                        props.Add(st);
                        SBUtils.__Global.ReleaseString(ref st);
                        curPos = pos + 1;
                        pos = curPos;
                    }
                    else
                    {
                        // The first space outside a closed fact ends the fact list: everything
                        // after it, spaces included, is the file name. If the entry contains no
                        // space, FileName is left unchanged.
                        if (Entry[pos] == ' ')
                        {
                            string st = SBStrUtils.__Global.StringSubstring(Entry, pos + 1, (Entry?.Length ?? 0) - pos - 1);
                            FileInfo.FileName = st;
                            SBUtils.__Global.ReleaseString(ref st);
                            break;
                        }
                        pos += 1;
                    }
                }
                // The type fact is lowercased before comparison, so "Dir" and "DIR" match "dir". A
                // missing type fact leaves FileType as it was.
                tmp = SBStrUtils.__Global.StringToLower(props.Value("type"));
                if (!SBStrUtils.__Global.StringIsEmpty(tmp))
                {
                    if (SBStrUtils.__Global.StringEquals(tmp, "dir"))
                    {
                        FileInfo.FileType = 1;
                    }
                    else
                    {
                        // A "pdir" fact whose name is exactly ".." counts as a plain directory
                        // (1); any other parent-directory entry gets type 6.
                        if (SBStrUtils.__Global.StringEquals(tmp, "pdir"))
                        {
                            if (SBStrUtils.__Global.StringEquals(FileInfo.FileName, ".."))
                            {
                                FileInfo.FileType = 1;
                            }
                            else
                            {
                                FileInfo.FileType = 6;
                            }
                        }
                        else
                        {
                            if (SBStrUtils.__Global.StringEquals(tmp, "cdir"))
                            {
                                FileInfo.FileType = 5;
                            }
                            else
                            {
                                if (SBStrUtils.__Global.StringEquals(tmp, "file"))
                                {
                                    FileInfo.FileType = 2;
                                }
                                else
                                {
                                    // Any unrecognised type value falls back to 0.
                                    FileInfo.FileType = 0;
                                }
                            }
                        }
                    }
                }
                tmp = props.Value("size");
                // A missing or non-numeric size fact gives 0, not an error.
                FileInfo.FileSize = SBStrUtils.__Global.StrToInt64Def(tmp, 0);
                tmp = props.Value("modify");
                // The modify fact is only parsed when present, so an entry without it keeps the
                // previous FileDate.
                if (!SBStrUtils.__Global.StringIsEmpty(tmp))
                {
                    FileInfo.FileDate = SBUtils.__Global.GeneralizedTimeToDateTime(tmp);
                }
            }
            finally
            {
                object tmpObject = props;
                SBUtils.__Global.FreeAndNil(ref tmpObject);
                props = (SBStringList.TElStringList)(tmpObject);
                SBUtils.__Global.ReleaseString(ref tmp);
            }
        }
        
        /// <summary>
        /// Object overload: parses into a temporary record and copies it into FileInfo with Assign.
        /// When FileInfo is null, nothing is parsed and no exception is raised.
        /// </summary>
        public static void ParseMLSDEntry(string Entry, TElFTPFileInfo FileInfo)
        {
            TSBFTPFileInfo tmpInfo = new TSBFTPFileInfo();
            if (FileInfo != null)
            {
                ParseMLSDEntry(Entry, /* out */ ref tmpInfo);
                FileInfo.Assign(tmpInfo);
                // Cleanup is called only on the path that used the record.
                tmpInfo.Cleanup();
            }
        }
        
        public void Abort()
        {
            SendCmd("ABOR", __Global.AborAccCodes);
        }
        
        public void Acct(string AcctInfo)
        {
            SendCmd("ACCT " + AcctInfo, __Global.AcctAccCodes);
        }
        
        public void Allocate(int Size)
        {
            // The size goes out as a decimal integer, e.g. Allocate(4096) sends "ALLO 4096".
            SendCmd("ALLO " + SBStrUtils.__Global.IntToStr(Size), __Global.OKAccCodes);
        }
        
        /// <summary>
        /// Copies connection, TLS, proxy, SOCKS and web-tunnel settings from another client. It
        /// copies no live connection state such as sockets or the current session. Binding, header
        /// and DNS settings are copied through their own Assign methods rather than by replacing
        /// the objects.
        /// </summary>
        public void Assign(TElSimpleFTPSClient Source)
        {
            TElSimpleFTPSClient TmpSource;
            int I = 0;
            // The type test also rejects a null Source, because null is never an instance of a
            // class, so a null argument raises EElFTPSError.
            if (!(Source is TElSimpleFTPSClient))
            {
                throw new EElFTPSError("The passed parameter is not a valid TElSimpleFTPSClient object");
            }
            TmpSource = Source;
            this.FAuthCmd = TmpSource.FAuthCmd;
            this.FSSLMode = TmpSource.FSSLMode;
            this.FFTPBufferSize = TmpSource.FFTPBufferSize;
            this.FFTPTextBufferSize = TmpSource.FFTPTextBufferSize;
            this.FUseSSL = TmpSource.FUseSSL;
            this.FUseIPv6 = TmpSource.FUseIPv6;
            this.FModeZSupported = TmpSource.FModeZSupported;
            this.FModeZ = TmpSource.FModeZ;
            this.FModeZSet = TmpSource.FModeZSet;
            this.FModeZFinalize = TmpSource.FModeZFinalize;
            this.FZCompressionLevel = TmpSource.FZCompressionLevel;
            this.FEncryptDataChannel = TmpSource.FEncryptDataChannel;
            this.FPassiveMode = TmpSource.FPassiveMode;
            this.FPassword = TmpSource.FPassword;
            this.FUsername = TmpSource.FUsername;
            this.FTransferType = TmpSource.FTransferType;
            this.FProxySettings.ProxyType = TmpSource.ProxySettings.ProxyType;
            this.FProxySettings.Port = TmpSource.ProxySettings.Port;
            this.FProxySettings.Host = TmpSource.ProxySettings.Host;
            this.FProxySettings.Username = TmpSource.ProxySettings.Username;
            this.FProxySettings.Password = TmpSource.ProxySettings.Password;
            this.FCmdSocketBinding.Assign(TmpSource.FCmdSocketBinding);
            this.FDataSocketBinding.Assign(TmpSource.FDataSocketBinding);
            this.FSocketTimeout = TmpSource.FSocketTimeout;
            this.FListenTimeout = TmpSource.FListenTimeout;
            this.FTransferTimeout = TmpSource.FTransferTimeout;
            this.FCtlPollInterval = TmpSource.FCtlPollInterval;
            this.FAddress = TmpSource.FAddress;
            this.FPort = TmpSource.FPort;
            this.FPasvHost = TmpSource.FPasvHost;
            this.FPasvPort = TmpSource.FPasvPort;
            this.FUseSIZECmd = TmpSource.FUseSIZECmd;
            this.FUseFEATCmd = TmpSource.FUseFEATCmd;
            this.FAdjustPasvAddress = TmpSource.FAdjustPasvAddress;
            this.FUseSSLSessionResumption = TmpSource.FUseSSLSessionResumption;
            this.FIncomingSpeedLimit = TmpSource.FIncomingSpeedLimit;
            this.FOutgoingSpeedLimit = TmpSource.FOutgoingSpeedLimit;
            this.FLocalNewLineConvention = TmpSource.FLocalNewLineConvention;
            this.FConcurrentConnections = TmpSource.FConcurrentConnections;
            this.FMinSizeForConcurrentDownload = TmpSource.FMinSizeForConcurrentDownload;
            this.Versions = TmpSource.Versions;
            this.CertStorage = TmpSource.CertStorage;
            this.ClientCertStorage = TmpSource.ClientCertStorage;
            int tmpStep7 = 232;
            I = 0;
            if (I <= tmpStep7)
            {
                tmpStep7++;
                do
                {
                    this[(short)(I)] = TmpSource[(short)(I)];
                    this.set_CipherSuitePriorities((short)(I), TmpSource.get_CipherSuitePriorities((short)(I)));
                    I++;
                } while (!(I == tmpStep7));
            }
            // The same inclusive pattern covers compression-algorithm indices 0 and 1, two entries
            // in all.
            int tmpStep10 = 1;
            I = 0;
            if (I <= tmpStep10)
            {
                tmpStep10++;
                do
                {
                    this.set_CompressionAlgorithms((short)(I), TmpSource.get_CompressionAlgorithms((short)(I)));
                    I++;
                } while (!(I == tmpStep10));
            }
            this.FSocksAuthentication = TmpSource.FSocksAuthentication;
            this.FSocksPassword = TmpSource.FSocksPassword;
            this.FSocksPort = TmpSource.FSocksPort;
            this.FSocksResolveAddress = TmpSource.FSocksResolveAddress;
            this.FSocksServer = TmpSource.FSocksServer;
            this.FSocksUserCode = TmpSource.FSocksUserCode;
            this.FSocksVersion = TmpSource.FSocksVersion;
            this.FSocksUseIPv6 = TmpSource.FSocksUseIPv6;
            this.FUseSocks = TmpSource.FUseSocks;
            this.FUseWebTunneling = TmpSource.FUseWebTunneling;
            this.FWebTunnelAddress = TmpSource.FWebTunnelAddress;
            this.FWebTunnelAuthentication = TmpSource.FWebTunnelAuthentication;
            this.FWebTunnelPassword = TmpSource.FWebTunnelPassword;
            this.FWebTunnelPort = TmpSource.FWebTunnelPort;
            this.FWebTunnelUserId = TmpSource.FWebTunnelUserId;
            this.FWebTunnelRequestHeaders.Assign(TmpSource.FWebTunnelRequestHeaders);
            this.FProxyResult = TmpSource.FProxyResult;
            this.FUseProxySettingsForDataChannel = TmpSource.FUseProxySettingsForDataChannel;
            this.FSocket.DNS.Assign(TmpSource.FSocket.DNS);
            TmpSource = null;
        }
        
        public void CDUp()
        {
            SendCmd("CDUP", __Global.CDUpAccCodes);
        }
        
        public void ClearCommandChannel()
        {
            ClearCommandChannel(true);
        }
        
        /// <summary>
        /// Sends CCC so the control channel drops out of TLS after authentication. The command goes
        /// through SendEnc while TLS is still active, then the TLS layer is shut down either
        /// gracefully or at once. When FClient is not active, the method does nothing.
        /// </summary>
        public void ClearCommandChannel(bool GracefulSSLClosure)
        {
            if (this.FClient.Active)
            {
                DoControlSend("CCC", SBUtils.__Global.BytesOfString("CCC"));
                SendEnc(true, SBUtils.__Global.BytesOfString("CCC\r\n"));
                int tmp = GetReply(true);
                // FState is reset before the reply code is checked, so it is reset even when the
                // server rejects CCC and the exception below is thrown.
                this.FState = 0;
                if (!CheckReply((short)(tmp), __Global.CCCAccCodes))
                {
                    throw new EElFTPSUnacceptedReplyError(115713, tmp, "Unaccepted server reply code %d", tmp);
                }
                // While the TLS layer is being closed on purpose, FIgnoreSSLClose is set so the
                // closure is not treated as a connection failure. It is cleared again once
                // shutdown completes; an exception thrown during shutdown leaves it set.
                this.FIgnoreSSLClose = true;
                if (GracefulSSLClosure)
                {
                    // Options is set to 1 only for the graceful close and is restored to 0 in the
                    // finally block even if closing throws.
                    this.FClient.Options = 1;
                    try
                    {
                        this.FClient.Close(false);
                        // Keeps pumping incoming data so the server's side of the TLS close can be
                        // processed. The loop exits when the TLS client becomes inactive or an
                        // error is flagged in FErrorOccuredC.
                        while (this.FClient.Active && !this.FErrorOccuredC)
                        {
                            DataAvailable(false);
                        }
                    }
                    finally
                    {
                        this.FClient.Options = 0;
                    }
                    // When bit 0 of FOptions is set, the client waits 700 ms and then sends NOOP
                    // with an empty list of accepted codes.
                    if ((1 & this.FOptions) == 1)
                    {
                        System.Threading.Thread.Sleep(700);
                        SendCmd("NOOP", new short[]{});
                    }
                }
                else
                {
                    this.FClient.Close(true);
                }
                this.FIgnoreSSLClose = false;
                // After the channel is in clear text, a TLS close-notify seen later on input is to
                // be ignored.
                this.FIgnoreSSLCloseNotifyOnInput = true;
            }
        }
        
        /// <summary>
        /// Drops the connection at once without sending QUIT: the data socket, if any, and the
        /// control socket are both closed with the true argument. If port knocking opened the port,
        /// the knock sequence is run again with the true flag before the state is reset.
        /// </summary>
        public void Interrupt()
        {
            if (this.FDataSocket != null)
            {
                this.FDataSocket.Close(true);
            }
            this.FSocket.Close(true);
            if (this.FKnockedToOpen && !(this.FPortKnock == null))
            {
                this.FPortKnock.Knock(this.FSocket.Address, true);
            }
            this.FKnockedToOpen = false;
            this.FActive = false;
        }
        
        /// <summary>
        /// Orderly shutdown: the data connection is closed first, then QUIT is sent unless Silent,
        /// then the TLS client and the socket are closed. Port-knock and active state are reset the
        /// same way as in Interrupt.
        /// </summary>
        public void Close(bool Silent = default(bool))
        {
            CloseDataConnection();
            try
            {
                if (!Silent)
                {
                    SendCmd("QUIT", new short[]{});
                }
            }
            catch (Exception E)
            {
                // If QUIT fails and DefaultExceptionHandler does not ask for a rethrow, Silent is
                // switched on so the following Close calls run in silent mode.
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                {
                    throw;
                }
                Silent = true;
            }
            this.FClient.Close(Silent);
            this.FSocket.Close(Silent);
            if (this.FKnockedToOpen && !(this.FPortKnock == null))
            {
                this.FPortKnock.Knock(this.FSocket.Address, true);
            }
            this.FKnockedToOpen = false;
            this.FActive = false;
        }
        
        public void Cwd(string APath)
        {
            SendCmd("CWD " + QuoteParams(APath), __Global.CwdAccCodes);
        }
        
        public void Delete(string AFilename)
        {
            SendCmd("DELE " + QuoteParams(AFilename), __Global.DeleAccCodes);
        }
        
        /// <summary>
        /// Sends PWD and extracts the quoted path. For the reply `257 "/pub/files" is current`,
        /// dropping the first four characters leaves `"/pub/files" is current`; the text after the
        /// first quote up to the next quote gives /pub/files.
        /// </summary>
        public string GetCurrentDir()
        {
            string Result = default(string);
            int p = 0;
            string tmp = "";
            SendCmd("PWD", __Global.PwdAccCodes);
            Result = SBStrUtils.__Global.StringSubstring(this.FLastGotString, 4, (this.FLastGotString?.Length ?? 0) - 4);
            p = SBStrUtils.__Global.StringIndexOf(Result, '"');
            // With no quote at all, everything after the reply code is returned, including any
            // trailing text.
            if (p < 0)
            {
                return Result;
            }
            Result = SBStrUtils.__Global.StringSubstring(Result, p + 1, (Result?.Length ?? 0) - p - 1);
            p = SBStrUtils.__Global.StringIndexOf(Result, '"');
            if (p >= 0)
            {
                tmp = SBStrUtils.__Global.StringSubstring(Result, 0, p - 0);
                return tmp;
            }
            else
            {
                // With only an opening quote, everything after it is returned.
                return Result;
            }
        }
        
        /// <summary>
        /// Same extraction as GetCurrentDir applied to the SYST reply. A reply without quotes
        /// returns the whole text after the four-character code prefix.
        /// </summary>
        public string GetServerSystem()
        {
            string Result = default(string);
            int p = 0;
            string tmp = "";
            SendCmd("SYST", __Global.SystAccCodes);
            Result = SBStrUtils.__Global.StringSubstring(this.FLastGotString, 4, (this.FLastGotString?.Length ?? 0) - 4);
            p = SBStrUtils.__Global.StringIndexOf(Result, '"');
            if (p < 0)
            {
                return Result;
            }
            Result = SBStrUtils.__Global.StringSubstring(Result, p + 1, (Result?.Length ?? 0) - p - 1);
            p = SBStrUtils.__Global.StringIndexOf(Result, '"');
            if (p >= 0)
            {
                tmp = SBStrUtils.__Global.StringSubstring(Result, 0, p - 0);
                return tmp;
            }
            else
            {
                return Result;
            }
        }
        
        public void MLSD()
        {
            MLSD((SBStringList.TElStringList)null);
        }
        
        /// <summary>
        /// The fourth argument is true exactly when no result list is given, so the null-list
        /// overloads pass that flag together with a null list.
        /// </summary>
        public void MLSD(SBStringList.TElStringList ResultList)
        {
            ExecuteCommandWithDataTransfer("MLSD", __Global.ListAccCodes, __Global.TransAccCodes, ResultList == null, ResultList);
        }
        
        /// <summary>
        /// Runs MLSD into a temporary string list and parses each line into a new TElFTPFileInfo
        /// appended to ResultList. A line that fails to parse is freed and skipped unless
        /// DefaultExceptionHandler asks for a rethrow.
        /// </summary>
        public void MLSD(System.Collections.ArrayList ResultList)
        {
            SBStringList.TElStringList TmpResult;
            int i = 0;
            TElFTPFileInfo fi = default(TElFTPFileInfo);
            TmpResult = new SBStringList.TElStringList();
            try
            {
                ExecuteCommandWithDataTransfer("MLSD", __Global.ListAccCodes, __Global.TransAccCodes, false, TmpResult);
                // With an empty listing the bound is -1, the if test fails and no parsing happens.
                int tmpStep21 = (TmpResult.Count) - 1;
                i = 0;
                if (i <= tmpStep21)
                {
                    tmpStep21++;
                    do
                    {
                        try
                        {
                            fi = new TElFTPFileInfo();
                            ParseMLSDEntry(TmpResult.get_Strings(i), fi);
                            ResultList.Add(fi);
                        }
                        catch (Exception E)
                        {
                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                            {
                                throw;
                            }
                            object tmpObject = fi;
                            SBUtils.__Global.FreeAndNil(ref tmpObject);
                            fi = (TElFTPFileInfo)(tmpObject);
                        }
                        i++;
                    } while (!(i == tmpStep21));
                }
            }
            finally
            {
                // The temporary line list is freed whether the transfer or parsing succeeded or
                // not; the parsed objects in ResultList are kept.
                object tmpObject = TmpResult;
                SBUtils.__Global.FreeAndNil(ref tmpObject);
                TmpResult = (SBStringList.TElStringList)(tmpObject);
            }
        }
        
        public void MLSD(string Path)
        {
            MLSD(Path, null);
        }
        
        public void MLSD(string Path, SBStringList.TElStringList ResultList)
        {
            ExecuteCommandWithDataTransfer("MLSD " + QuoteParams(Path), __Global.ListAccCodes, __Global.TransAccCodes, ResultList == null, ResultList);
        }
        
        /// <summary>
        /// Same as the parameterless ArrayList overload, but the listing command names a quoted
        /// path.
        /// </summary>
        public void MLSD(string Path, System.Collections.ArrayList ResultList)
        {
            SBStringList.TElStringList TmpResult;
            int i = 0;
            TElFTPFileInfo fi = default(TElFTPFileInfo);
            TmpResult = new SBStringList.TElStringList();
            try
            {
                ExecuteCommandWithDataTransfer("MLSD " + QuoteParams(Path), __Global.ListAccCodes, __Global.TransAccCodes, false, TmpResult);
                int tmpStep22 = (TmpResult.Count) - 1;
                i = 0;
                if (i <= tmpStep22)
                {
                    tmpStep22++;
                    do
                    {
                        try
                        {
                            fi = new TElFTPFileInfo();
                            ParseMLSDEntry(TmpResult.get_Strings(i), fi);
                            ResultList.Add(fi);
                        }
                        catch (Exception E)
                        {
                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                            {
                                throw;
                            }
                            object tmpObject = fi;
                            SBUtils.__Global.FreeAndNil(ref tmpObject);
                            fi = (TElFTPFileInfo)(tmpObject);
                        }
                        i++;
                    } while (!(i == tmpStep22));
                }
            }
            finally
            {
                object tmpObject = TmpResult;
                SBUtils.__Global.FreeAndNil(ref tmpObject);
                TmpResult = (SBStringList.TElStringList)(tmpObject);
            }
        }
        
        /// <summary>
        /// Queries one path with MLST and fills FileInfo from the fact line. It returns true only
        /// when the reply had at least three lines and parsing succeeded; a swallowed parse
        /// exception leaves it false.
        /// </summary>
        public bool MLST(string Path, TElFTPFileInfo FileInfo)
        {
            SBStringList.TElStringList List;
            string Props = default(string);
            TSBFTPFileInfo tmpInfo = new TSBFTPFileInfo();
            bool Result = default(bool);
            List = new SBStringList.TElStringList();
            try
            {
                SendCmd("MLST " + QuoteParams(Path), __Global.MLSTAccCodes);
                // Assigning Text splits the reply into lines. A multi-line MLST reply has an
                // opening line, the fact line and a closing line, so index 1 holds the facts.
                List.Text = this.FLastGotString;
                if (List.Count >= 3)
                {
                    try
                    {
                        // The first character of the fact line, the leading space of the reply
                        // line, is dropped before parsing.
                        Props = SBStrUtils.__Global.StringSubstring(List.get_Strings(1), 1, (List.get_Strings(1)?.Length ?? 0) - 1);
                        ParseMLSDEntry(Props, /* out */ ref tmpInfo);
                        FileInfo.Assign(tmpInfo);
                        Result = true;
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
            finally
            {
                object tmpObject = List;
                SBUtils.__Global.FreeAndNil(ref tmpObject);
                List = (SBStringList.TElStringList)(tmpObject);
                SBUtils.__Global.ReleaseString(ref Props);
                tmpInfo.Cleanup();
            }
            return Result;
        }
        
        public void CreateCompletePath(string Path)
        {
            InternalCreateCompletePath(Path, true);
        }
        
        public void NOOP()
        {
            SendCmd("NOOP", __Global.OKAccCodes);
        }
        
        /// <summary>
        /// Tests a directory by trying to change into it and then changing back to the directory
        /// current at the start. Only reply code 250 counts as existing.
        /// </summary>
        public bool DirectoryExists(string Path)
        {
            string OldDir = default(string);
            short r = default(short);
            bool Result = default(bool);
            OldDir = GetCurrentDir();
            // IntSendCmd is used here instead of SendCmd, with the extra flags false, and its
            // reply code is read back directly.
            r = IntSendCmd("CWD " + QuoteParams(Path), __Global.DirExistsAccCodes, false, false);
            Result = (r == 250);
            // The working directory is restored after either result, so a failed CWD and a
            // successful one both end in the starting directory.
            Cwd(OldDir);
            SBUtils.__Global.ReleaseString(ref OldDir);
            return Result;
        }
        
        /// <summary>
        /// A file counts as existing when GetFileSize returns 0 or more. A directory or an unknown
        /// name gives -1. Exceptions that DefaultExceptionHandler does not ask to rethrow yield
        /// false.
        /// </summary>
        public bool FileExists(string AFilename)
        {
            try
            {
                return GetFileSize(AFilename) > -1;
            }
            catch (Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                {
                    throw;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Tries, in order, SIZE (when the server supports it and FUseSIZECmd is set), then MLST
        /// (when supported), then a LIST of the name. It returns -1 when nothing usable is found or
        /// the entry is not a plain file.
        /// </summary>
        public long GetFileSize(string AFilename)
        {
            string Props = null;
            SBStringList.TElStringList l;
            TElFTPFileInfo fi = default(TElFTPFileInfo);
            long Result = -1;
            short r = default(short);
            if (this.ExtSIZESupported && FUseSIZECmd)
            {
                // The transfer type is set first to match TransferType: type 0 gets TYPE A, any
                // other value TYPE I. This makes the SIZE figure match the mode the file would be
                // transferred in.
                switch (TransferType)
                {
                    case 0:
                        try
                        {
                            SendCmd("TYPE A", __Global.OKAccCodes);
                        }
                        catch (EElFTPSUnacceptedReplyError E)
                        {
                            // A rejected TYPE A with code 202 is tolerated; any other error code
                            // is rethrown.
                            if (E.ErrorCode != 202)
                            {
                                throw;
                            }
                        }
                        break;
                    default:
                        SendCmd("TYPE I", __Global.OKAccCodes);
                        break;
                }
                r = SendCmd("SIZE " + QuoteParams(AFilename), __Global.SizeAccCodes);
                if (r == 213)
                {
                    // Drops the four-character code prefix and the final two characters of the
                    // reply. For example "213 1024\r\n" gives "1024". Any "bytes" word is removed
                    // and the rest trimmed before parsing; a non-numeric value gives 0.
                    Props = SBStrUtils.__Global.StringSubstring(this.FLastGotString, 4, (this.FLastGotString?.Length ?? 0) - 4 - 2);
                    Props = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringReplace(Props, "bytes", ""));
                    Result = SBStrUtils.__Global.StrToInt64Def(Props, 0);
                    SBUtils.__Global.ReleaseString(ref Props);
                    return Result;
                }
                else
                {
                    // A 550 reply returns -1 at once without trying other methods. Other accepted
                    // codes fall through to MLST or LIST.
                    if (r == 550)
                    {
                        return Result;
                    }
                }
            }
            l = new SBStringList.TElStringList();
            try
            {
                if (this.ExtMLSTSupported)
                {
                    r = SendCmd("MLST " + QuoteParams(AFilename), __Global.MLSTAccCodes);
                    // Only a 250 reply is split into lines, and only a 250 reply with at least
                    // three lines is parsed.
                    if (r == 250)
                    {
                        l.Text = this.FLastGotString;
                    }
                    if ((r == 250) && (l.Count >= 3))
                    {
                        try
                        {
                            Props = SBStrUtils.__Global.StringSubstring(l.get_Strings(1), 1, (l.get_Strings(1)?.Length ?? 0) - 1);
                            fi = new TElFTPFileInfo();
                            try
                            {
                                ParseMLSDEntry(Props, fi);
                                // Only entries parsed as type 2 report a size, so directories keep
                                // the -1 result.
                                if (fi.FileType == 2)
                                {
                                    Result = fi.Size;
                                }
                            }
                            finally
                            {
                                object tmpObject1 = fi;
                                SBUtils.__Global.FreeAndNil(ref tmpObject1);
                                fi = (TElFTPFileInfo)(tmpObject1);
                            }
                        }
                        catch (Exception E)
                        {
                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                            {
                                throw;
                            }
                        }
                        SBUtils.__Global.ReleaseString(ref Props);
                    }
                }
                else
                {
                    // Without MLST, the name is listed over a data connection and only the first
                    // returned line is parsed, using the LIST line parser.
                    ExecuteCommandWithDataTransfer("LIST " + QuoteParams(AFilename), __Global.ListAccCodes, __Global.TransAccCodes, false, l);
                    if (l.Count > 0)
                    {
                        try
                        {
                            fi = new TElFTPFileInfo();
                            try
                            {
                                ParseFileListEntry(l.get_Strings(0), fi);
                                if (fi.FileType == 2)
                                {
                                    Result = fi.Size;
                                }
                            }
                            finally
                            {
                                object tmpObject2 = fi;
                                SBUtils.__Global.FreeAndNil(ref tmpObject2);
                                fi = (TElFTPFileInfo)(tmpObject2);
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
                }
            }
            finally
            {
                object tmpObject3 = l;
                SBUtils.__Global.FreeAndNil(ref tmpObject3);
                l = (SBStringList.TElStringList)(tmpObject3);
            }
            return Result;
        }
        
        /// <summary>
        /// Returns the modification time from MDTM if supported, otherwise from MLST, otherwise
        /// from a LIST of the name. The result starts as the current time, and that value is
        /// returned when no plain-file time is found.
        /// </summary>
        public System.DateTime GetFileTime(string AFilename)
        {
            System.DateTime Result = default(System.DateTime);
            string Props = null;
            SBStringList.TElStringList l;
            TElFTPFileInfo fi = null;
            Result = SBUtils.__Global.DateTimeNow();
            if (this.ExtMDTMSupported)
            {
                SendCmd("MDTM " + QuoteParams(AFilename), __Global.MDTMAccCodes);
                // As with SIZE, the code prefix and the final two characters are removed. The
                // remaining timestamp text is converted with GeneralizedTimeToDateTime.
                Props = SBStrUtils.__Global.StringSubstring(this.FLastGotString, 4, (this.FLastGotString?.Length ?? 0) - 4 - 2);
                Result = SBUtils.__Global.GeneralizedTimeToDateTime(Props);
                SBUtils.__Global.ReleaseString(ref Props);
            }
            else
            {
                l = new SBStringList.TElStringList();
                try
                {
                    if (this.ExtMLSTSupported)
                    {
                        SendCmd("MLST " + QuoteParams(AFilename), __Global.MLSTAccCodes);
                        l.Text = this.FLastGotString;
                        // Unlike GetFileSize, the reply code is not compared with 250 here; only
                        // the line count gates parsing.
                        if (l.Count >= 3)
                        {
                            try
                            {
                                Props = SBStrUtils.__Global.StringSubstring(l.get_Strings(1), 1, (l.get_Strings(1)?.Length ?? 0) - 1);
                                fi = new TElFTPFileInfo();
                                try
                                {
                                    ParseMLSDEntry(Props, fi);
                                    // Only an entry of type 2 replaces the default time;
                                    // directories keep the current time.
                                    if (fi.FileType == 2)
                                    {
                                        Result = fi.FileDate;
                                    }
                                }
                                finally
                                {
                                    object tmpObject6 = fi;
                                    SBUtils.__Global.FreeAndNil(ref tmpObject6);
                                    fi = (TElFTPFileInfo)(tmpObject6);
                                }
                            }
                            catch (Exception E)
                            {
                                if (SBUtils.__Global.DefaultExceptionHandler(E))
                                {
                                    throw;
                                }
                            }
                            SBUtils.__Global.ReleaseString(ref Props);
                        }
                    }
                    else
                    {
                        ExecuteCommandWithDataTransfer("LIST " + QuoteParams(AFilename), __Global.ListAccCodes, __Global.TransAccCodes, false, l);
                        if (l.Count > 0)
                        {
                            try
                            {
                                fi = new TElFTPFileInfo();
                                try
                                {
                                    ParseFileListEntry(l.get_Strings(0), fi);
                                    if (fi.FileType == 2)
                                    {
                                        Result = fi.FileDate;
                                    }
                                }
                                finally
                                {
                                    object tmpObject4 = fi;
                                    SBUtils.__Global.FreeAndNil(ref tmpObject4);
                                    fi = (TElFTPFileInfo)(tmpObject4);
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
                    }
                }
                finally
                {
                    object tmpObject5 = l;
                    SBUtils.__Global.FreeAndNil(ref tmpObject5);
                    l = (SBStringList.TElStringList)(tmpObject5);
                }
            }
            return Result;
        }
        
        public bool SetFileTime(string AFilename, System.DateTime NewDate)
        {
            bool Result = default(bool);
            Result = true;
            if (this.ExtMFMTSupported)
            {
                // The generalized timestamp goes before the file name, and only the file name is
                // passed through quoting. Without MFMT support, false is returned and
                // nothing is sent.
                SendCmd("MFMT " + SBUtils.__Global.DateTimeToGeneralizedTime(NewDate) + " " + QuoteParams(AFilename), __Global.MDTMAccCodes);
            }
            else
            {
                Result = false;
            }
            return Result;
        }
        
        /// <summary>
        /// Asks the server for a checksum of the file or a byte range of it and returns the reply
        /// text after the code, without the final two characters. CheckMethod 0, 1 and 2 select
        /// XCRC, XMD5 and XSHA1.
        /// </summary>
        public string GetRemoteChecksum(string AFileName, short CheckMethod, long StartPoint = -1, long EndPoint = -1)
        {
            string Result = default(string);
            string parameters = "";
            // The start offset is sent only when 0 or more, and the end offset only when it is
            // greater than the start. For example, StartPoint 0 and EndPoint 99 give " 0 99",
            // while StartPoint 10 and EndPoint 5 give " 10".
            if (StartPoint >= 0)
            {
                parameters = " " + SBStrUtils.__Global.IntToStr(StartPoint);
                if (EndPoint > StartPoint)
                {
                    parameters = parameters + " " + SBStrUtils.__Global.IntToStr(EndPoint);
                }
            }
            switch (CheckMethod)
            {
                case 0:
                    SendCmd("XCRC " + QuoteParams(AFileName) + parameters, __Global.CheckSumAccCodes);
                    break;
                
                case 1:
                    SendCmd("XMD5 " + QuoteParams(AFileName) + parameters, __Global.CheckSumAccCodes);
                    break;
                
                case 2:
                    SendCmd("XSHA1 " + QuoteParams(AFileName) + parameters, __Global.CheckSumAccCodes);
                    break;
            }
            Result = SBStrUtils.__Global.StringSubstring(this.FLastGotString, 4, (this.FLastGotString?.Length ?? 0) - 4 - 2);
            SBUtils.__Global.ReleaseString(ref parameters);
            return Result;
        }
        
        /// <summary>
        /// Computes a checksum over an inclusive byte range of a local file, for comparison with
        /// GetRemoteChecksum. Method 0 is a CRC-32, and methods 1 and 2 create a TElHashFunction
        /// from the numeric identifiers below. It returns an empty string only if nothing is
        /// assigned later.
        /// </summary>
        public string GetLocalChecksum(string AFileName, short CheckMethod, long StartPoint = -1, long EndPoint = -1)
        {
            string Result = default(string);
            System.IO.FileStream fs = default(System.IO.FileStream);
            byte[] BufData = null;
            long rd = default(long);
            long st = default(long);
            long e = default(long);
            uint crc = 0;
            SBHashFunction.TElHashFunction h = null;
            try
            {
                Result = "";
                st = StartPoint;
                e = EndPoint;
                fs = new System.IO.FileStream(AFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // A negative start means the beginning of the file.
                if (st < 0)
                {
                    st = 0;
                }
                // A negative EndPoint, or an end before the start, means the last byte of the
                // file. Offsets are inclusive, so a range of 0 to 9 covers 10 bytes.
                if ((e < st) || EndPoint < 0)
                {
                    e = fs.Length - 1;
                }
                SBUtils.__Global.SetLength(ref BufData, 1024);
                fs.Position = st;
                // Each read takes at most 1024 bytes, or fewer for the final piece. For a
                // 2500-byte file read whole, the range is 0 to 2499 and the reads are 1024, 1024
                // and then 2499 - 2048 + 1 = 452 bytes.
                if (e - st >= 1024)
                {
                    rd = 1024;
                }
                else
                {
                    rd = e - st + 1;
                }
                crc = 0;
                h = null;
                switch (CheckMethod)
                {
                    case 0:
                        // The CRC starts at all ones and is XORed with all ones at the end, the
                        // usual CRC-32 convention.
                        crc = 0xFFFFFFFF;
                        break;
                    
                    case 1:
                        h = new SBHashFunction.TElHashFunction(28930, (SBCryptoProv.TElCustomCryptoProvider)null);
                        break;
                    
                    case 2:
                        h = new SBHashFunction.TElHashFunction(28929, (SBCryptoProv.TElCustomCryptoProvider)null);
                        break;
                }
                // The loop stops when the range is exhausted or a read returns 0 bytes at end of
                // file. st advances by the bytes actually read, not the bytes requested.
                while ((st <= e) && (rd > 0))
                {
                    // rd is overwritten with the count actually read, so only filled bytes of the
                    // buffer go into the checksum.
                    rd = fs.Read(BufData, 0, ((int)(rd)));
                    if (CheckMethod == 0)
                    {
                        crc = SBCRC.__Global.CRC32(BufData, 0, ((int)(rd)), crc);
                    }
                    else
                    {
                        h.Update(BufData, 0, ((int)(rd)));
                    }
                    st += rd;
                    if (e - st >= 1024)
                    {
                        rd = 1024;
                    }
                    else
                    {
                        rd = e - st + 1;
                    }
                }
                fs.Close();
                if (CheckMethod == 0)
                {
                    // The CRC is printed as exactly 8 hex digits, so leading zeros are kept when
                    // it is compared with a server checksum; it goes to IntToHex unsigned.
                    Result = SBUtils.__Global.IntToHex(crc ^ 0xFFFFFFFF, 8);
                }
                else
                {
                    Result = SBUtils.__Global.BinaryToString(h.Finish());
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref BufData);
            }
            return Result;
        }
        
        public void GetNameList()
        {
            GetNameList("");
        }
        
        /// <summary>
        /// Sends NLST, with Parameters appended verbatim when non-empty. Unlike the path-taking
        /// commands, the parameters do not go through QuoteParams, so the caller must supply any
        /// quoting. The result list is always null and the flag true.
        /// </summary>
        public void GetNameList(string Parameters)
        {
            string cmd = default(string);
            if (!SBStrUtils.__Global.StringIsEmpty(Parameters))
            {
                cmd = "NLST " + Parameters;
            }
            else
            {
                cmd = "NLST";
            }
            ExecuteCommandWithDataTransfer(cmd, __Global.ListAccCodes, __Global.TransAccCodes, true, null);
            SBUtils.__Global.ReleaseString(ref cmd);
        }
        
        public void GetFileList()
        {
            GetFileList("", null);
        }
        
        public void GetFileList(string Parameters)
        {
            GetFileList(Parameters, null);
        }
        
        /// <summary>
        /// Sends LIST with optional verbatim parameters. When ResultList is null, the flag passed
        /// to ExecuteCommandWithDataTransfer is true, as in the MLSD overloads.
        /// </summary>
        public void GetFileList(string Parameters, SBStringList.TElStringList ResultList)
        {
            string cmd = default(string);
            if (!SBStrUtils.__Global.StringIsEmpty(Parameters))
            {
                cmd = "LIST " + Parameters;
            }
            else
            {
                cmd = "LIST";
            }
            ExecuteCommandWithDataTransfer(cmd, __Global.ListAccCodes, __Global.TransAccCodes, ResultList == null, ResultList);
            SBUtils.__Global.ReleaseString(ref cmd);
        }
    }
}
