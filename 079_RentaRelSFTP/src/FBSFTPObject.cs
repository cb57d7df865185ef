/*
 * Wraps one library SFTP client behind connection settings, transfer and file-system calls, and
 * events for the action framework. Settings are plain properties that Connect copies onto the
 * client. The SFTPClient property creates that client lazily and wires it to private handlers,
 * which turn library callbacks into log messages and into progress, file-operation and error
 * events. Every remote operation goes through SFTPClient and rewraps any failure as
 * FBSFTPOperationException. Reset, which Disconnect and Dispose also use, closes and disposes the
 * client, so the next access builds a fresh one from the stored settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SBSftpCommon;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop; 

namespace RentaRel.SFTP
{

    public class FBSFTPObject : IProjectObject, IDisposable
    {
        /// <summary>
        /// Authentication kinds as single-bit flags. They are OR-ed into and masked out of the
        /// client's AuthenticationTypes, and AuthTypeToString maps them to names.
        /// </summary>
        private const int AuthTypePublicKey = 2;
        private const int AuthTypePassword = 4;
        private const int AuthTypeKeyboard = 16;

        public string UserName { get; set; }
        public string ServerName { get; set; }
        public string Password { get; set; }
        public string PrivateKeyFile { get; set; }
        public string PrivateKeyPassword { get; set; }
        /// <summary>
        /// Copied onto the client on every Connect; stays 6 until changed.
        /// </summary>
        public int CompressionLevel { get; set; } = 6;
        public int SocketTimeout { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// When non-empty, the server key fingerprint formatted in the key-validation callback must
        /// equal this exactly (ordinal, case-sensitive), or validation fails. When empty, any key
        /// is accepted.
        /// </summary>
        public string ExpectedServerKey { get; set; }
        /// <summary>
        /// Written by the key-validation callback on each connect attempt and cleared by Reset.
        /// </summary>
        public string ReceivedServerKey { get; set; }
        public bool MaintainTimestamps { get; set; }
        public bool ForceCompression { get; set; }
        private bool _disableCompression;
        private bool _asciiMode;

        /// <summary>
        /// Turning this on also clears ForceCompression; turning it off leaves ForceCompression
        /// unchanged. Connect reads it to switch the client's compression algorithms.
        /// </summary>
        public bool DisableCompression
        {
            get { return _disableCompression; }
            set
            {
                _disableCompression = value;

                if(_disableCompression)
                    ForceCompression = false;
            }
        }

        /// <summary>
        /// The getter reads the live client when one exists and the stored value otherwise. The
        /// setter writes both, so a client created later gets the value in the SFTPClient getter.
        /// </summary>
        public bool AsciiMode
        {
            get { return (_sFTPClient == null) ? _asciiMode : _sFTPClient.ASCIIMode; }
            set
            {
                if (_sFTPClient != null)
                    _sFTPClient.ASCIIMode = value;
                _asciiMode = value;
            }
        }

        /// <summary>
        /// Returns the index of the highest set bit in the client's version mask, matching
        /// GenerateVersions, where bit n stands for version n. For a mask of 8 the loop shifts four
        /// times (8, 4, 2, 1) and v goes from -1 to 3. With no client or a zero mask the result is
        /// -1.
        /// </summary>
        public int ServerSFTPVersion
        {
            get
            {
                int version = 0;
                int v = -1;

                if (_sFTPClient != null) version = _sFTPClient.Version;

                while (version > 0)
                {
                    version = version >> 1;
                    v++;
                }

                return v;
            }
        }

        public string ServerSoftwareName
        {
            get { return (_sFTPClient == null ? "Not available" : _sFTPClient.ServerSoftwareName); }
        }

        public event EventHandler<FileOperationEventArgs> FileOperation;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<SendMessageEventArgs> MessageSent;
        public event EventHandler<ConnectionErrorEventArgs> Error;

        /// <summary>
        /// The library license is set on every construction, before any client can be created.
        /// AllowedProtocols starts from SFTPProtocols(true).
        /// </summary>
        public FBSFTPObject(string connectionName)
        {
            Name = connectionName;
            AllowedProtocols = new SFTPProtocols(true);
            InitialiseSFTP();
        }

        public bool IsLegacyClient()
        {
            return true;
        }

        /// <summary>
        /// Starts true and is changed only by the key-validation callback, and only when an
        /// expected key is configured. Connect checks it to tell a key mismatch apart from other
        /// failures. Reset does not touch it.
        /// </summary>
        private bool _validationSuccessful = true;
        private void LogMessage(SendMessageEventArgs args)
        {
            MessageSent?.Invoke(this, args);
        }

        /// <summary>
        /// Null until SFTPClient is first used and null again after Reset. Members that must not
        /// create a client check this field instead of the property.
        /// </summary>
        private SBSimpleSftp.TElSimpleSFTPClient _sFTPClient;

        internal SBSimpleSftp.TElSimpleSFTPClient SFTPClient
        {
            get
            {
                if (_sFTPClient == null)
                {
                    // Pipeline length 1 and a 32768-byte download block are fixed here.
                    // AutoAdjustCiphers and ASCII mode are copied from this object's stored
                    // values, because their setters could not reach a client that did not exist
                    // yet.
                    _sFTPClient = new SBSimpleSftp.TElSimpleSFTPClient
                    {
                        PipelineLength = 1,
                        DownloadBlockSize = 32768,
                        AutoAdjustTransferBlock = true,
                        AutoAdjustCiphers = this.AutoAdjustCiphers,
                    };

                    _sFTPClient.set_MacAlgorithmPriorities(3, 0);
                    _sFTPClient.set_MacAlgorithmPriorities(1, 0);

                    _sFTPClient.OnProgress += this.SFTPClient_ProgressEvent;
					_sFTPClient.OnFileOperation += this.SFTPClient_FileOperation;
                
                    _sFTPClient.OnError +=
                        this.SFTPClient_OnError;
					_sFTPClient.OnCloseConnection +=
                        this.SFTPClient_OnCloseConnection;
					_sFTPClient.OnAuthenticationFailed +=
                        this.SFTPClient_OnAuthenticationFailed;
					_sFTPClient.OnAuthenticationStart +=
                        this.SFTPClient_OnAuthenticationStart;
					_sFTPClient.OnAuthenticationKeyboard +=
                        this.SFTPClient_OnAuthenticationKeyboard;
                    _sFTPClient.OnAuthenticationSuccess +=
                        this.SFTPClient_OnAuthenticationSuccess;
                    _sFTPClient.OnCiphersNegotiated +=
                        this.SFTPClient_OnCiphersNegotiated;
                    _sFTPClient.OnAuthenticationAttempt +=
                        this.SFTPClient_OnAuthenticationAttempt;
                    _sFTPClient.OnKeyValidate +=
                        this.SFTPClient_OnKeyValidate;
                    _sFTPClient.ASCIIMode = AsciiMode;
                }
                return _sFTPClient;
            }
        }

        private bool _autoAdjustCiphers;

        public bool AutoAdjustCiphers
        {
            get { return _autoAdjustCiphers; }
            set
            {
                _autoAdjustCiphers = value;
                // Pushes the value only to a live client; otherwise it waits in the field for the
                // lazy getter.
                if (_sFTPClient != null)
                    SFTPClient.AutoAdjustCiphers = value;
            }
        }

        private void SFTPClient_OnAuthenticationSuccess(object sender)
        {
            LogMessage(
                new SendMessageEventArgs("Authenticated OK.", MessageType.Fine));
        }

        private void SFTPClient_OnAuthenticationAttempt(object sender, int authType, object authParam)
        {
            LogMessage(
                new SendMessageEventArgs(
                    "Attempting Authentication type: [" +
                    AuthTypeToString(authType) + "]", MessageType.Fine));

        }

        private void SFTPClient_OnCiphersNegotiated(object sender)
        {
            LogMessage(
                new SendMessageEventArgs("Ciphers Negotiated", MessageType.Fine));
        }

        /// <summary>
        /// Runs during Open. It formats the server key's MD5 fingerprint with DigestToStr128, then
        /// stores and logs it. The key is accepted when no expected key is set or when the two
        /// strings match exactly.
        /// </summary>
        private void SFTPClient_OnKeyValidate(object sender,
                                              SBSSHKeyStorage.TElSSHKey serverKey,
                                              ref bool validate)
        {
            ReceivedServerKey = SBUtils.__Global.DigestToStr128(serverKey.FingerprintMD5, true);

            LogMessage(
                new SendMessageEventArgs(
                    "Received Server Key [" + ReceivedServerKey + "]. ", MessageType.Fine));
            
            if (!string.IsNullOrEmpty(ExpectedServerKey))
            {
                validate = ExpectedServerKey.Equals(ReceivedServerKey);
                _validationSuccessful = validate;
            }
            else
            {
                validate = true;
            }
        }

        /// <summary>
        /// Responses are cleared first so earlier answers are not sent again. With exactly one
        /// prompt, the stored Password is the answer. Any other prompt count gets a single empty
        /// response, and the keyboard-interactive flag is removed from the client's
        /// AuthenticationTypes.
        /// </summary>
        private void SFTPClient_OnAuthenticationKeyboard(
            object sender, SBStringList.TElStringList prompts, bool[] echo, SBStringList.TElStringList responses)
		{
            responses.Clear();
            if (prompts.Count == 1)
            {
                LogMessage(
                    new SendMessageEventArgs("Attempting Keyboard Authentication.", MessageType.Fine));

                responses.Add(Password);
            } else
            {
                responses.Add("");
                _sFTPClient.AuthenticationTypes &= ~AuthTypeKeyboard;
            }
        }

		private void SFTPClient_OnAuthenticationStart(object sender, int supportedAuths)
        {
            LogMessage(new SendMessageEventArgs("Starting Authentication...", MessageType.Fine));
        }

        private void SFTPClient_OnAuthenticationFailed(object sender, int authenticationType)
        {
            LogMessage(new SendMessageEventArgs("Authentication failed - type [" + AuthTypeToString(authenticationType) + "]",
                                                MessageType.Error));
        }

        /// <summary>
        /// Sets the library-wide license key; the constructor calls it before any client object is
        /// built.
        /// </summary>
        private static void InitialiseSFTP()
        {
            SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
        }

        private void SFTPClient_OnCloseConnection(object sender)
        {
            LogMessage(
                new SendMessageEventArgs(
                    "Connection closed. " + SFTPClient.ServerCloseReason, MessageType.Fine));
        }

        /// <summary>
        /// Passes the library error code and the server's close reason to Error subscribers.
        /// </summary>
        private void SFTPClient_OnError(object sender, int errorCode)
        {
            var closedReason = SFTPClient.ServerCloseReason;

            Error?.Invoke(this, new ConnectionErrorEventArgs(errorCode, closedReason));
        }

        /// <summary>
        /// With no subscriber, the library's cancel flag is left alone. Otherwise a subscriber can
        /// request cancellation through args.Cancel, but a cancel the library has already set is
        /// never cleared here.
        /// </summary>
        private void SFTPClient_ProgressEvent(object sender, long total, long current, ref bool cancel)
        {
            if (ProgressChanged == null)
                return;

            var args = new ProgressChangedEventArgs(total, current);
            ProgressChanged(this, args);

            if (!cancel)
                cancel = args.Cancel;
        }

        /// <summary>
        /// Without a subscriber, skip and cancel keep the library's values. With one, both are
        /// overwritten by whatever the subscriber left in the args.
        /// </summary>
        private void SFTPClient_FileOperation(
            object sender, SBSftpCommon.TSBSftpFileOperation operation, string remotePath, string localPath, ref bool skip, ref bool cancel)
        {
            if(FileOperation == null) return;

            var args = new FileOperationEventArgs(remotePath, localPath);
            FileOperation(this, args);

            skip = args.Skip;
            cancel = args.Cancel;
        }

        public string Category
        {
            get { return "SFTP"; }
        }

        /// <summary>
        /// Closes the connection, detaches handlers, disposes the client and nulls the field. The
        /// next SFTPClient access then starts over with a new client configured from this object's
        /// properties. ReceivedServerKey is cleared even when no client existed.
        /// </summary>
        public void Reset()
        {
            if (_sFTPClient != null)
            {
                _sFTPClient.Close(false);
                _sFTPClient.OnProgress -= SFTPClient_ProgressEvent;
                _sFTPClient.OnFileOperation -= SFTPClient_FileOperation;

                _sFTPClient.OnError -= SFTPClient_OnError;
                _sFTPClient.OnCloseConnection -= SFTPClient_OnCloseConnection;
                _sFTPClient.OnAuthenticationFailed -= SFTPClient_OnAuthenticationFailed;
                _sFTPClient.OnAuthenticationStart -= SFTPClient_OnAuthenticationStart;
                _sFTPClient.OnAuthenticationKeyboard -= SFTPClient_OnAuthenticationKeyboard;
                _sFTPClient.OnAuthenticationSuccess -= SFTPClient_OnAuthenticationSuccess;

                _sFTPClient.ASCIIMode = AsciiMode;

                _sFTPClient.Dispose();
                _sFTPClient = null;
            }

            ReceivedServerKey = null;
        }

        /// <summary>
        /// Maps the library's private-key loading result codes to text for exception messages; any
        /// code not listed gives "Unknown Error".
        /// </summary>
        private string GetKeyErrorString(int error)
        {
            switch (error)
            {
                case 3329:
                    return "Public key is invalid";
                case 3330:
                    return "Private key is invalid";
                case 3331:
                    return "Error of reading from file";
                case 3332:
                    return "Error of writing to file";
                case 3333:
                    return "Algorithm is unsupported";
                case 3334:
                    return "Internal error";
                case 3335:
                    return "Buffer is too small";
                case 3336:
                    return "There is no private key";
                case 3337:
                    return "Wrong password for private key";
                case 3338:
                    return "PEM algorithm is unsupported";
                case 3339:
                    return "Unsupported curve";
                default:
                    return "Unknown Error";
            }
        }

        /// <summary>
        /// Names single flags only; a combined mask or any other value yields "Unknown".
        /// </summary>
        private string AuthTypeToString(int authType)
        {
            switch (authType)
            {
                case AuthTypePassword:
                    return "Password";
                case AuthTypeKeyboard:
                    return "Keyboard Interactive";
                case AuthTypePublicKey:
                    return "Public Key";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Copies all stored settings onto the client, then opens it. IsConnected runs first and
        /// creates the client if none exists. With disconnectIfConnected false, a live session is
        /// left in place and Open is still called. Authentication allows keyboard-interactive and
        /// password, with keyboard-interactive tried last, and adds public key when PrivateKeyFile
        /// is set. Only one attempt is allowed.
        /// </summary>
        public void Connect(bool disconnectIfConnected = true)
        {
            if (IsConnected() && (disconnectIfConnected))
                Disconnect();

            SFTPClient.Address = ServerName;
            SFTPClient.Port = Port;
            SFTPClient.Username = UserName;
            SFTPClient.SocketTimeout = SocketTimeout;
            SFTPClient.AdjustFileTimes = MaintainTimestamps;
            SFTPClient.AuthAttempts = 1;
            SFTPClient.Versions = GenerateVersions();
            SFTPClient.CompressionLevel = CompressionLevel;
            SFTPClient.ForceCompression = ForceCompression;

            // The same two compression algorithm entries are switched off or on together, so an
            // earlier connect's choice never carries over.
            if (DisableCompression)
            {
                SFTPClient.set_CompressionAlgorithms(1, false);
                SFTPClient.set_CompressionAlgorithms(2, false);
                LogMessage(
                    new SendMessageEventArgs("Compression disabled on client.", MessageType.Fine));
            }
            else
            {
                SFTPClient.set_CompressionAlgorithms(1, true);
                SFTPClient.set_CompressionAlgorithms(2, true);
            }
            SFTPClient.Password = Password;
            SFTPClient.AuthenticationTypes = AuthTypeKeyboard |
                                             AuthTypePassword;
            SFTPClient.SSHAuthOrder = SBSSHCommon.TSBSSHAuthOrder.aoKbdIntLast;

            LogMessage(
                new SendMessageEventArgs(
                    "Setting Authtypes to keyboard and password", MessageType.Fine));

            // Each connect that uses a key file gets a new in-memory key storage, so keys from
            // earlier connects are not kept. Without a passphrase the key is loaded with an empty
            // one. A non-zero result throws before anything is opened.
            if (!string.IsNullOrEmpty(PrivateKeyFile))
            {
                var result = 0;
                SFTPClient.KeyStorage = new SBSSHKeyStorage.TElSSHMemoryKeyStorage();
                var privateKey = new SBSSHKeyStorage.TElSSHKey();
                
                LogMessage(
                    new SendMessageEventArgs(
                        "Loading private key file " + PrivateKeyFile, MessageType.Fine));
                if (!string.IsNullOrEmpty(PrivateKeyPassword))
                {
                    result = privateKey.LoadPrivateKey(PrivateKeyFile, PrivateKeyPassword);
                    if (result != 0)
                        throw new FBSFTPOperationException("Error loading private key with password : " +
                                                           GetKeyErrorString(result));
                }
                else
                {
                    result = privateKey.LoadPrivateKey(PrivateKeyFile, "");
                    if (result != 0)
                        throw new FBSFTPOperationException("Error loading private key : " +
                                                           GetKeyErrorString(result));
                }
                SFTPClient.KeyStorage.Add(privateKey);
                SFTPClient.AuthenticationTypes |= AuthTypePublicKey;

                LogMessage(
                    new SendMessageEventArgs(
                        "Adding public key to AuthTypes", MessageType.Fine));
            }

            try
            {
                // Open is what triggers the key-validation and authentication callbacks above.
                SFTPClient.Open();
            }
            catch(SBSimpleSftp.EElSimpleSFTPClientError e)
            {
                // Library errors are reported with LastSyncError when it is non-zero. Otherwise
                // the exception's ErrorCode is turned into system error text through
                // Win32Exception, falling back to an empty message if that lookup throws. The
                // client is not reset on this path.
                if (SFTPClient.LastSyncError != 0)
                {
                    throw new FBSFTPOperationException($"Failed to connect to remote server. Code [{SFTPClient.LastSyncError}]  Message [{e.Message}]  ", e);
                }
                else
                {
                    string message;
                    try
                    {
                        message = new System.ComponentModel.Win32Exception(e.ErrorCode).Message;
                    }
                    catch
                    {
                        message = String.Empty;
                    }

                    throw new FBSFTPOperationException($"Failed to connect to remote server. Code [{e.ErrorCode}]  Message [{message}]  ", e);
                }
            }
            catch (Exception e)
            {
                // A recorded key mismatch is reported with both fingerprints, no inner exception,
                // and the client kept. Any other failure resets the client first.
                if (!_validationSuccessful)
                {
                    throw new FBSFTPOperationException(
                        "Failed to connect to remote server as the server key is invalid. Received key '" +
                        ReceivedServerKey + "' but was expecting '" + ExpectedServerKey + "'.");
                }
                else
                {
                    Reset();
                    throw new FBSFTPOperationException(
                        "Failed to connect to remote server. " + e.Message, e);
                }
            }
        }

        /// <summary>
        /// Builds the version bitmask in which bit n means version n. Bit 0 is always set, and each
        /// allowed version adds its own bit. Allowing only versions three and four gives 1 | 8 | 16
        /// = 25.
        /// </summary>
        short GenerateVersions()
        {
            short versions = 1;
            if (AllowedProtocols.VersionOne)
            {
                versions |= 2;
            }
            if (AllowedProtocols.VersionTwo)
            {
                versions |= 4;
            }
            if (AllowedProtocols.VersionThree)
            {
                versions |= 8;
            }
            if (AllowedProtocols.VersionFour)
            {
                versions |= 16;
            }
            if (AllowedProtocols.VersionFive)
            {
                versions |= 32;
            }
            if (AllowedProtocols.VersionSix)
            {
                versions |= 64;
            }

            return versions;
        }

        public void Disconnect()
        {
            Reset();
        }

        /// <summary>
        /// Active alone is not trusted; the session is confirmed by listing the current directory.
        /// A failed probe closes the client without disposing it and returns false. Reading
        /// SFTPClient here creates a client if none exists.
        /// </summary>
        public bool IsConnected()
        {
            if ( SFTPClient.Active )
            {
                var dummy = new System.Collections.ArrayList();
                try
                {
                    SFTPClient.ListDirectory(".", dummy);
                    return true;
                }
                catch(Exception)
                {
                    SFTPClient.Close(false);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the period on the current client only. The value is not stored on this object, so a
        /// client rebuilt after Reset does not get it.
        /// </summary>
        public void KeepConnectionAlive(int keepAlivePeriod)
        {
            SFTPClient.KeepAlivePeriod = keepAlivePeriod;
        }

        /// <summary>
        /// Returns true whenever the attribute request does not throw. Nothing checks that the path
        /// is a directory, and every error, including a lost connection, reads as false.
        /// </summary>
        public bool DirectoryExists(string directoryName)
        {
            try
            {
                SFTPClient.RequestAttributes(directoryName, false, null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void CreateDirectory(String directoryName, SBSftpCommon.TElSftpFileAttributes attribs)
        {
            try
            {
                SFTPClient.MakeDirectory(directoryName, attribs);
            }
            catch(Exception e)
            {
                throw new FBSFTPOperationException("Failed to create directory.", e);
            }
        }

        public void Reconnect()
        {
            Connect(false);
        }

        public void UploadFiles(string localPath, string localMask, string remotePath, bool caseSensitive, bool recursive,
                                           SBTypes.TSBFileTransferMode mode, SBTypes.TSBCaseConversion caseConversion)
        {
            try
            {
                SFTPClient.UploadFiles(localPath, localMask, remotePath, mode, caseSensitive, caseConversion, recursive);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Failed to upload file to remote server. " + e.Message, e);
            }
        }

        /// <summary>
        /// This wrapper and RemoveFiles keep only the cause's message in the new exception, not the
        /// exception itself.
        /// </summary>
        public void UploadFile(string localFileName, string remoteFileName, SBTypes.TSBFileTransferMode mode)
        {
            try
            {
                SFTPClient.UploadFile(localFileName, remoteFileName, mode);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Upload of '" + localFileName + "' to '" +
                                                   remoteFileName +
                                                   "' failed: " + e.Message);
            }
        }

        public void DownloadFile(string localFileName, string remoteFileName, SBTypes.TSBFileTransferMode mode)
        {
            bool existsBeforeDownload = false;
            try
            {
                existsBeforeDownload = File.Exists(localFileName);
                SFTPClient.DownloadFile(remoteFileName, localFileName, mode);
            }
            catch (Exception e)
            {
                //the download may have failed part way though, don't leave a truncated file behind
                //only delete the file if it didn't exist before we started downloading
                if (existsBeforeDownload || !File.Exists(localFileName))
                {
                    throw new FBSFTPOperationException("Could not download file: " + e.Message, e);
                }
                // Deletion errors are swallowed so that the download error, not the cleanup error,
                // reaches the caller.
                try
                {
                    File.Delete(localFileName);
                }
                catch
                {
                }

                throw new FBSFTPOperationException("Could not download file: " + e.Message, e);
            }
        }

        public void DownloadFiles(string localPath, string remoteMask, string remotePath, bool caseSensitive, bool recursive,
                                  SBTypes.TSBFileTransferMode mode, SBTypes.TSBCaseConversion caseConversion)
        {
            try
            {
                SFTPClient.DownloadFiles(remotePath, remoteMask, localPath, mode, caseSensitive, caseConversion, recursive);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Could not download files: " + e.Message, e);
            }
        }

        public void RemoveFile(string remoteFileName)
        {
            try
            {
                SFTPClient.RemoveFile(remoteFileName);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Failed to remove remote file '" + remoteFileName +
                                                   "'. " + e.Message, e);
            }
        }

        public void RemoveFiles(string remoteMask, string remotePath, bool caseSensitive, bool recursive)
        {
            try
            {
                SFTPClient.RemoveFiles(remotePath, remoteMask, caseSensitive, recursive);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Failed to remove files on remote server. " + e.Message);
            }
        }

        public void RenameFile(string oldRemoteFile, string newRemoteFile)
        {
            try
            {
                SFTPClient.RenameFile(oldRemoteFile, newRemoteFile);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Failed to rename file '" + oldRemoteFile +
                                                   "' to '" + newRemoteFile +
                                                   "'. " + e.Message, e);
            }
        }

        /// <summary>
        /// Because this is an iterator, nothing is requested from the server until the caller
        /// starts enumerating, and the wrapped exception is thrown at that point, not at the call.
        /// The whole listing is fetched into memory before the first item is yielded.
        /// </summary>
        public IEnumerable<TElSftpFileInfo> ListDirectory(string remotePath, string remoteMask,
                                              bool caseSensitive, bool includeFiles, bool includeDirectories)
        {
            System.Collections.ArrayList files = new System.Collections.ArrayList();
            try
            {
                SFTPClient.ListDirectory(remotePath, files, remoteMask, caseSensitive, includeFiles,
                                         includeDirectories);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Failed to get file listing of directory. " + e.Message, e);
            }

            foreach(TElSftpFileInfo file in files)
            {
                yield return file;
            }
        }

        public void QueryAvailableSpace(string path, SBSftpCommon.TElSftpSpaceAvailableReply spaceAvailable)
        {
            try
            {
                SFTPClient.QueryAvailableSpace(path, spaceAvailable);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Failed to query path for available space. " + e.Message, e);
            }
        }


        public string QueryHomeDir(string username, bool useLongPath)
        {
            var info = new SBSftpCommon.TElSftpFileInfo();
            try
            {
                SFTPClient.QueryHomeDirectory(username, info);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Failed to query home directory for user '" + username +
                                                   "'. " + e.Message, e);
            }
            // useLongPath selects the LongName of the returned info; otherwise the plain Name is
            // returned.
            if (useLongPath)
                return info.LongName;
            return info.Name;
        }

        public void RemoteCopyFile(string source, string destination, bool allowOverwrite)
        {
            try
            {
                SFTPClient.CopyRemoteFile(source, destination, allowOverwrite);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Failed to copy remote source file '" + source +
                                                   "' to destination file '" + destination + "'. " + e.Message, e);
            }
        }

        public void RemoveDirectory(string path, bool recursive)
        {
            try
            {
                SFTPClient.RemoveDirectory(path, recursive);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Failed to remove directory '" + path + "'. " + e.Message, e);
            }
        }

        public void CreateSymLink(string linkPath, string targetPath)
        {
            try
            {
                SFTPClient.CreateSymLink(linkPath, targetPath);
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException("Failed to create symlink '" + linkPath + " -> " + targetPath +
                                                   "'. " + e.Message, e);
            }
        }

        public string Name { get; set; }
        public SFTPProtocols AllowedProtocols { get; set; }
        
        public SBSftpCommon.TElSftpFileAttributes RequestFileAttributes(string remoteFile)
        {
            try
            {
                var sftpFileAttributes = new SBSftpCommon.TElSftpFileAttributes();
                SFTPClient.RequestAttributes(remoteFile, true, sftpFileAttributes);
                return sftpFileAttributes;
            }
            catch (Exception e)
            {
                throw new FBSFTPOperationException($"Failed to retreive file attributes for ['{remoteFile}']. Error: [{e.Message}]", e);
            }
        }

        /// <summary>
        /// Resets only when a client exists, so disposing twice or before any connection does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_sFTPClient != null)
                Reset();
        }
    }
}
