using System;
using System.Collections;
using System.IO;
using System.Threading;
using SBSocket;
using SBSSHClient;
using SBSSHCommon;
using SBSSHKeyStorage;
using SBSftp;
using SBSftpCommon;
using SBTypes;

namespace SBSimpleSftp
{
	public delegate void TSBSftpFileOperationEvent(object Sender, TSBSftpFileOperation Operation, string RemotePath, string LocalPath, ref bool Skip, ref bool Cancel);

	public delegate void TSBSftpFileOperationResultEvent(object Sender, TSBSftpFileOperation Operation, string RemotePath, string LocalPath, int ErrorCode, string Comment, ref bool Cancel);

	public delegate void TSBSftpFileNameChangeNeededEvent(object Sender, ref string FileName, ref bool Force);

	/// <summary>
	/// An SFTP client on a socket of its own: Open connects to Address:Port, logs in over SSH,
	/// opens the sftp subsystem and then serves the file calls through TElSftpClient; a thread
	/// reads the connection meanwhile, and with KeepAlivePeriod (seconds) a timer sends an
	/// SSH_MSG_IGNORE that often. In ASCIIMode transfers turn each line end (CR LF or LF) into
	/// the server's ("newline" of its VERSION, else LF) on the way up and into
	/// Environment.NewLine on the way down.
	/// </summary>
	public partial class TElSimpleSFTPClient
	{
		protected TElSocket FSocket;
		protected TElSimpleSFTPEngine FSSHClient, FLastClose;
		protected TElSSHClientTunnelList FTunnelList;
		protected TElSubsystemSSHTunnel FTunnel;
		protected TElSftpClient FSftpClient;
		protected Thread FReader;
		protected Timer FKeepAliveTimer;
		protected int FErrorCode, FLastSyncError;
		protected bool FCopyEmptyDirs, FPreserveExistingFileTimes, FAdjustFileTimes, FDeleteFailedDownloads;
		protected SBCustomFSAdapter.TElCustomFileSystemAdapter FFileSystemAdapter, FDefaultFSAdapter = new SBDiskFSAdapter.TElDiskFileSystemAdapter();
		protected ArrayList FAuthHandlers = new ArrayList();
		protected TSSHKeyValidateEvent FOnKeyValidate;
		protected TSBSftpFileOperationEvent FOnFileOperation;
		protected TSBSftpFileOperationResultEvent FOnFileOperationResult;
		protected TSBSftpFileNameChangeNeededEvent FOnFileNameChangeNeeded;
		protected bool[] FCompressionAlgorithms = { true, false, false };
		protected int[] FMacAlgorithmPriorities = new int[16];

		/// <summary>
		/// The SSH client of the connection; it tells when the ciphers are in force and which
		/// authentication it tries.
		/// </summary>
		protected internal class TElSimpleSFTPEngine : TElSSHClient
		{
			public TElSimpleSFTPClient Owner;
			bool FAuthStarted;

			internal void Start() => InitializeClient();

			public void KeepAlive()
			{
				try
				{
					if (Active)
						SendMessage(SSH_MSG_IGNORE, Str(""));
				}
				catch (Exception E) when (!SBUtils.__Global.DefaultExceptionHandler(E))
				{
				}
			}

			protected override void DispatchPacket(byte[] Payload)
			{
				base.DispatchPacket(Payload);
				if (Payload.Length > 0 && Payload[0] == SSH_MSG_NEWKEYS)
					Owner.OnCiphersNegotiated?.Invoke(Owner);
			}

			protected override void TryNextAuthentication(string Allowed)
			{
				if (!FAuthStarted)
				{
					FAuthStarted = true;
					Owner.OnAuthenticationStart?.Invoke(Owner, AuthenticationTypes);
				}
				string Before = FLastAuthMethod;
				base.TryNextAuthentication(Allowed);
				if (FLastAuthMethod != Before && FLastAuthMethod != "")
					Owner.OnAuthenticationAttempt?.Invoke(Owner, AuthTypeOf(FLastAuthMethod), null);
			}
		}

		public TElSimpleSFTPClient() : base()
		{
		}

		public void AddAuthHandler(TElSSHAuthHandler Handler)
		{
			if (!FAuthHandlers.Contains(Handler))
				FAuthHandlers.Add(Handler);
		}

		public void RemoveAuthHandler(TElSSHAuthHandler Handler) => FAuthHandlers.Remove(Handler);

		/// <summary>
		/// Connects, logs in and opens the SFTP session.
		/// </summary>
		public void Open()
		{
			SBUtils.__Global.CheckLicenseKey(3);
			if (!SBUtils.__Global.SwSPackageIncluded(13))
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			InternalOpen();
		}

		internal void InternalOpen()
		{
			if (FOnKeyValidate == null)
				throw new EElSimpleSFTPClientError(SBSimpleSSH.__Global.SUnassignedValidationHandler);
			if (Active)
				throw new EElSimpleSFTPClientError("Connection already established");
			FLastSyncError = 0;
			FSocket = new TElSocket { Address = Address, Port = Port };
			int Res = FSocket.Connect(SocketTimeout);
			if (Res != 0)
			{
				FLastSyncError = Res;
				throw new EElSimpleSFTPClientError(Res, SBSimpleSSH.__Global.SConnFailed + " (" + Res + ")");
			}
			var Client = new TElSimpleSFTPEngine { Owner = this, UserName = Username, Password = Password, KeyStorage = KeyStorage, SoftwareName = SoftwareName, AuthenticationTypes = AuthenticationTypes,
				AuthAttempts = AuthAttempts, CompressionLevel = CompressionLevel, ForceCompression = ForceCompression };
			for (int i = 0; i < FCompressionAlgorithms.Length; i++)
				Client.set_CompressionAlgorithms(i, FCompressionAlgorithms[i]);
			foreach (TElSSHAuthHandler H in FAuthHandlers)
				Client.AddAuthHandler(H);
			FSSHClient = FLastClose = Client;
			Client.OnSend += (S, Buffer) =>
			{
				int Pos = 0, Written = 0;
				while (Pos < Buffer.Length && FSocket.Send(Buffer, Pos, Buffer.Length - Pos, ref Written) == 0 && Written > 0)
					Pos += Written;
			};
			Client.OnReceive += (object S, ref byte[] Buffer, int MaxSize, out int Written) =>
			{
				Written = 0;
				if (FSocket.Receive(ref Buffer, MaxSize, ref Written) != 0 || Written == 0)
					Client.Close(true);
			};
			Client.OnKeyValidate += (object S, TElSSHKey Key, ref bool Validate) => FOnKeyValidate?.Invoke(this, Key, ref Validate);
			Client.OnAuthenticationFailed += (S, T) => OnAuthenticationFailed?.Invoke(this, T);
			Client.OnAuthenticationKeyboard += (S, P, E, R) => OnAuthenticationKeyboard?.Invoke(this, P, E, R);
			Client.OnAuthenticationSuccess += (S, E) => OnAuthenticationSuccess?.Invoke(this);
			Client.OnError += (S, E) => { FLastSyncError = E; OnError?.Invoke(this, E); };
			Client.OnCloseConnection += S => OnCloseConnection?.Invoke(this);
			FTunnelList = new TElSSHClientTunnelList();
			Client.TunnelList = FTunnelList;
			FTunnel = new TElSubsystemSSHTunnel();
			FTunnel.TunnelList = FTunnelList;
			FTunnel.OnError += (S, E, D) => FLastSyncError = E;
			FSftpClient = new TElSftpClient { Tunnel = FTunnel, Timeout = SocketTimeout > 0 ? SocketTimeout : 60000, Versions = Versions };
			FSftpClient.OnError += (S, E, M) => FLastSyncError = E;
			Client.Start();
			FReader = new Thread(() =>
			{
				try
				{
					while (Client.Active)
						Client.DataAvailable();
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
				}
			}) { IsBackground = true };
			FReader.Start();
			if (KeepAlivePeriod > 0)
				FKeepAliveTimer = new Timer(S => Client.KeepAlive(), null, KeepAlivePeriod * 1000, KeepAlivePeriod * 1000);
			if (!FSftpClient.WaitForVersion(SocketTimeout > 0 ? SocketTimeout : 60000))
			{
				int Reason = Client.ServerCloseReason;
				Close(true);
				if (FLastSyncError == 0)
					FLastSyncError = Reason != 0 ? Reason : 1;
				throw new EElSimpleSFTPClientError(FLastSyncError, SBSimpleSSH.__Global.SConnError + " (" + FLastSyncError + ")");
			}
		}

		public void Close(bool Forced)
		{
			FKeepAliveTimer?.Dispose();
			FKeepAliveTimer = null;
			if (FSSHClient != null && FSSHClient.Active)
				FSSHClient.Close(Forced);
			FSocket?.Close(Forced);
			FReader?.Join(5000);
			FSSHClient = null;
		}

		public new void Dispose()
		{
			Close(true);
			base.Dispose();
		}

		TElSftpClient Sftp => FSftpClient != null && Active ? FSftpClient : throw new EElSimpleSFTPClientError(SBSimpleSSH.__Global.SNotConnected);

		protected internal SBCustomFSAdapter.TElCustomFileSystemAdapter CurrentFSAdapter() => FFileSystemAdapter ?? FDefaultFSAdapter;

		#region Remote calls

		public byte[] OpenDirectory(string Path) => Sftp.OpenDirectorySync(Path);

		/// <summary>Reads the whole listing of an open directory into Entries (TElSftpFileInfo).</summary>
		public void ReadDirectory(byte[] Handle, ArrayList Entries)
		{
			while (Sftp.ReadDirectorySync(Handle, Entries))
			{
			}
		}

		public void CloseHandle(byte[] Handle) => Sftp.CloseHandleSync(Handle);

		public void RequestAttributes(string Path, bool FollowSymLinks, TElSftpFileAttributes Attributes)
		{
			TElSftpFileAttributes A = Sftp.RequestAttributesSync(Path, FollowSymLinks);
			if (Attributes != null)
				A.CopyTo(Attributes);
		}

		public void SetAttributes(string Path, TElSftpFileAttributes Attributes) => Sftp.SetAttributesSync(Path, Attributes);

		/// <summary>True when Path names something on the server (a missing entry, not an error).</summary>
		public bool FileExists(string Path)
		{
			try
			{
				Sftp.RequestAttributesSync(Path, true);
				return true;
			}
			catch (EElSFTPError E) when (E.ErrorCode == 2)
			{
				return false;
			}
		}

		public long GetFileSize(string Path) => Sftp.RequestAttributesSync(Path, true).Size;

		public void MakeDirectory(string Path, TElSftpFileAttributes Attributes) => Sftp.MakeDirectorySync(Path, Attributes);

		public void RemoveFile(string Path) => Sftp.RemoveFileSync(Path);

		public void RenameFile(string OldPath, string NewPath) => Sftp.RenameFileSync(OldPath, NewPath);

		public void CreateSymLink(string LinkPath, string TargetPath) => Sftp.CreateSymLinkSync(LinkPath, TargetPath);

		public string RequestAbsolutePath(string Path) => Sftp.RequestAbsolutePathSync(Path);

		/// <summary>
		/// Removes a folder; with Recursive its content first.
		/// </summary>
		public void RemoveDirectory(string Path, bool Recursive)
		{
			if (Recursive)
				foreach (TElSftpFileInfo I in List(Path))
				{
					string Full = Path.TrimEnd('/') + "/" + I.Name;
					if (I.Attributes.Directory)
						RemoveDirectory(Full, true);
					else
						RemoveFile(Full);
				}
			Sftp.RemoveDirectorySync(Path);
		}

		ArrayList List(string Path)
		{
			var Entries = new ArrayList();
			byte[] Handle = OpenDirectory(Path);
			try
			{
				ReadDirectory(Handle, Entries);
			}
			finally
			{
				CloseHandle(Handle);
			}
			var Res = new ArrayList();
			foreach (TElSftpFileInfo E in Entries)
				if (E.Name != "." && E.Name != "..")
					Res.Add(E);
			return Res;
		}

		public void ListDirectory(string Path, ArrayList Listing) => ListDirectory(Path, Listing, "*", true, true, true);

		/// <summary>
		/// The entries of a remote folder whose names match Mask ('|'-separated file masks).
		/// </summary>
		public void ListDirectory(string Path, ArrayList Listing, string Mask, bool CaseSensitive, bool IncludeFiles, bool IncludeDirectories)
		{
			foreach (TElSftpFileInfo I in List(Path))
				if ((I.Attributes.Directory ? IncludeDirectories : IncludeFiles) && MatchesMasks(I.Name, Mask, CaseSensitive))
					Listing.Add(I);
		}

		static bool MatchesMasks(string Name, string Mask, bool CaseSensitive)
		{
			if (string.IsNullOrEmpty(Mask))
				return true;
			foreach (string M in Mask.Split('|'))
				if (SBStrUtils.__Global.FilenameMatchesMask(Name, M, CaseSensitive))
					return true;
			return false;
		}

		/// <summary>The server's home folder of a user (the home-directory extension).</summary>
		public void QueryHomeDirectory(string Username, TElSftpFileInfo Info)
		{
			var Names = new ArrayList();
			Sftp.ExtendedNameRequestSync("home-directory", SBSSHUtils.__Global.WriteString(SBStrUtils.__Global.StrToUTF8(Username), false), Names);
			if (Names.Count == 0)
				throw new EElSFTPError(5, "No home directory in the answer");
			((TElSftpFileInfo)Names[0]).CopyTo(Info);
		}

		/// <summary>The space left on the device of Path (the space-available extension).</summary>
		public void QueryAvailableSpace(string Path, TElSftpSpaceAvailableReply Reply)
		{
			Reply.ReplyData = Sftp.ExtendedRequestSync("space-available", SBSSHUtils.__Global.WriteString(SBStrUtils.__Global.StrToUTF8(Path), false));
			Reply.LoadFromBuffer();
		}

		/// <summary>Copies a file on the server (the copy-file extension).</summary>
		public void CopyRemoteFile(string Source, string Destination, bool Overwrite)
		{
			Sftp.ExtendedRequestSync("copy-file", SBUtils.__Global.SBConcatMultipleArrays(new byte[][] {
				SBSSHUtils.__Global.WriteString(SBStrUtils.__Global.StrToUTF8(Source), false),
				SBSSHUtils.__Global.WriteString(SBStrUtils.__Global.StrToUTF8(Destination), false), new byte[] { (byte)(Overwrite ? 1 : 0) } }));
		}

		#endregion

		#region Transfers

		/// <summary>
		/// Copies a remote file into Stream from RestartFrom (-1: the start; ftmAppendToEnd and
		/// ftmResume go on from the stream's end).
		/// </summary>
		public void DownloadStream(string RemoteFileName, Stream Stream, TSBFileTransferMode Mode, long RestartFrom)
		{
			long Offset = RestartFrom >= 0 ? RestartFrom : 0;
			if (Mode == TSBFileTransferMode.ftmResume && RestartFrom < 0)
				Offset = Stream.Length;
			if (Mode == TSBFileTransferMode.ftmAppendToEnd || Mode == TSBFileTransferMode.ftmResume)
				Stream.Seek(0, SeekOrigin.End);
			byte[] Handle = Sftp.OpenFileSync(RemoteFileName, 1, null);
			Stream Target = ASCIIMode ? new MemoryStream() : Stream;
			try
			{
				long Total = GetFileSize(RemoteFileName), Done = Offset;
				byte[] Buffer = new byte[Math.Max(DownloadBlockSize, 4096)];
				int N;
				bool Cancel = false;
				while ((N = Sftp.ReadSync(Handle, Done, Buffer, 0, Buffer.Length)) > 0)
				{
					Target.Write(Buffer, 0, N);
					Done += N;
					OnProgress?.Invoke(this, Total, Done, ref Cancel);
					if (Cancel)
						throw new EElSimpleSFTPClientError(120838, "Transfer cancelled");
				}
				if (ASCIIMode)
				{
					byte[] Text = ConvertLineEnds(((MemoryStream)Target).ToArray(), Environment.NewLine);
					Stream.Write(Text, 0, Text.Length);
				}
			}
			finally
			{
				CloseHandle(Handle);
			}
		}

		/// <summary>
		/// Each CR LF or LF of Data as NewLine; the other bytes stay.
		/// </summary>
		static byte[] ConvertLineEnds(byte[] Data, string NewLine)
		{
			var Latin1 = System.Text.Encoding.GetEncoding(28591);
			return Latin1.GetBytes(System.Text.RegularExpressions.Regex.Replace(Latin1.GetString(Data), "\r?\n", NewLine));
		}

		/// <summary>
		/// Writes Stream to a remote file (ftmAppendToEnd / ftmResume: after what it holds).
		/// </summary>
		protected void InternalUploadStream(Stream Stream, string RemoteFileName, TSBFileTransferMode Mode, long RestartFrom, bool CalledWithinMultiFileOperation)
		{
			if (ASCIIMode)
			{
				var Text = new MemoryStream();
				Stream.CopyTo(Text);
				Stream = new MemoryStream(ConvertLineEnds(Text.ToArray(), Sftp.NewLine));
			}
			bool Append = Mode == TSBFileTransferMode.ftmAppendToEnd || Mode == TSBFileTransferMode.ftmResume;
			long Offset = 0;
			if (Append && FileExists(RemoteFileName))
				Offset = RestartFrom >= 0 ? RestartFrom : GetFileSize(RemoteFileName);
			if (Mode == TSBFileTransferMode.ftmResume)
				Stream.Seek(Offset, SeekOrigin.Begin);
			byte[] Handle = Sftp.OpenFileSync(RemoteFileName, Append ? 2 | 8 : 2 | 8 | 16, null);
			try
			{
				long Total = Stream.Length, Done = Stream.Position;
				byte[] Buffer = new byte[Math.Max(UploadBlockSize, 4096)];
				int N;
				bool Cancel = false;
				while ((N = Stream.Read(Buffer, 0, Buffer.Length)) > 0)
				{
					Sftp.WriteSync(Handle, Offset, Buffer, 0, N);
					Offset += N;
					Done += N;
					OnProgress?.Invoke(this, Total, Done, ref Cancel);
					if (Cancel)
						throw new EElSimpleSFTPClientError(120838, "Transfer cancelled");
				}
			}
			finally
			{
				CloseHandle(Handle);
			}
		}

		public void DownloadFile(string RemoteFileName, string LocalFileName, TSBFileTransferMode Mode = TSBFileTransferMode.ftmOverwrite) => InternalDownloadFile(RemoteFileName, LocalFileName, Mode, -1L, false);

		public void UploadFile(string LocalFileName, string RemoteFileName, TSBFileTransferMode Mode = TSBFileTransferMode.ftmOverwrite) => InternalUploadFile(LocalFileName, RemoteFileName, Mode, -1L, false);

		/// <summary>
		/// Downloads the files of RemotePath that match RemoteMask ("expr:", "regex:" or '|'-separated masks).
		/// </summary>
		public void DownloadFiles(string RemotePath, string RemoteMask, string LocalPath, TSBFileTransferMode Mode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive, TSBFileCopyMode CopyMode = TSBFileCopyMode.fcmCopy)
		{
			try
			{
				RecursiveDownloadFiles(RemotePath, RemoteMask, LocalPath, Mode, CopyMode, CaseSensitive, CaseConversion, Recursive);
			}
			catch (EElInternalMultipleFileOperationCancellationException)
			{
			}
		}

		/// <summary>
		/// Uploads the files of LocalPath that match LocalMask (';'-separated masks, or "regex:"),
		/// creating the remote folders on the way.
		/// </summary>
		public void UploadFiles(string LocalPath, string LocalMask, string RemotePath, TSBFileTransferMode Mode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive)
		{
			var FS = CurrentFSAdapter();
			int Res = FS.EnumDirectoryEntries(LocalPath, LocalMask, Recursive, out SBCustomFSAdapter.TElVFSEntryInformationList Entries);
			if (Res != 0)
				SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(FS, Res, LocalPath);
			foreach (SBCustomFSAdapter.TElVFSEntryInformation E in Entries)
			{
				if (E.FileType != SBCustomFSAdapter.TSBFileType.ftFile)
					continue;
				string Rel = E.FullName.Replace(FS.PathSeparator, '/');
				if (CaseConversion == TSBCaseConversion.ccLowerCase)
					Rel = Rel.ToLowerInvariant();
				else if (CaseConversion == TSBCaseConversion.ccUpperCase)
					Rel = Rel.ToUpperInvariant();
				string Remote = RemotePath.TrimEnd('/') + "/" + Rel;
				for (int i = Rel.IndexOf('/'); i >= 0; i = Rel.IndexOf('/', i + 1))
				{
					string Dir = RemotePath.TrimEnd('/') + "/" + Rel.Substring(0, i);
					if (!FileExists(Dir))
						MakeDirectory(Dir, null);
				}
				bool Skip = false, Cancel = false;
				string Local = LocalPath.TrimEnd(FS.PathSeparator) + FS.PathSeparator + E.FullName;
				DoFileOperation(TSBSftpFileOperation.sfoUploadFile, Remote, Local, ref Skip, ref Cancel);
				if (Cancel)
					return;
				if (Skip)
					continue;
				InternalUploadFile(Local, Remote, Mode, -1L, true);
				DoFileOperationResult(TSBSftpFileOperation.sfoUploadFile, Remote, Local, 0, "", ref Cancel);
				if (Cancel)
					return;
			}
		}

		/// <summary>
		/// Removes the files of RemotePath that match RemoteMask, with Recursive in its subfolders too.
		/// </summary>
		public void RemoveFiles(string RemotePath, string RemoteMask, bool CaseSensitive, bool Recursive)
		{
			foreach (TElSftpFileInfo I in List(RemotePath))
			{
				string Full = RemotePath.TrimEnd('/') + "/" + I.Name;
				if (I.Attributes.Directory)
				{
					if (Recursive)
						RemoveFiles(Full, RemoteMask, CaseSensitive, true);
				}
				else if (MatchesMasks(I.Name, RemoteMask, CaseSensitive))
				{
					bool Skip = false, Cancel = false, Failed = false, Err = false;
					int Code = 0;
					string Msg = "";
					PostTransferDeleteRemoteFile(Full, ref Err, ref Failed, ref Code, ref Msg, ref Skip, ref Cancel);
					if (Cancel)
						return;
				}
			}
		}

		protected void DoFileOperation(TSBSftpFileOperation Operation, string RemotePath, string LocalPath, ref bool Skip, ref bool Cancel) => FOnFileOperation?.Invoke(this, Operation, RemotePath, LocalPath, ref Skip, ref Cancel);

		protected void DoFileOperationResult(TSBSftpFileOperation Operation, string RemotePath, string LocalPath, int ErrorCode, string Comment, ref bool Cancel) => FOnFileOperationResult?.Invoke(this, Operation, RemotePath, LocalPath, ErrorCode, Comment, ref Cancel);

		/// <summary>
		/// Creates a local folder, telling the file-operation events before and after.
		/// </summary>
		protected void ConditionallyCreateLocalDirectory(string LocalPath, SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter, ref bool Skip, ref bool Cancel)
		{
			Skip = false;
			Cancel = false;
			DoFileOperation(TSBSftpFileOperation.sfoMakeDirectory, "", LocalPath, ref Skip, ref Cancel);
			if (Cancel || Skip)
				return;
			int Res = FSAdapter.DirectoryMake(LocalPath);
			if (Res != 0 && OperationErrorHandling == TSBOperationErrorHandling.oehStopOnFailure)
				SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(FSAdapter, Res, LocalPath);
			DoFileOperationResult(TSBSftpFileOperation.sfoMakeDirectory, "", LocalPath, Res, "", ref Cancel);
		}

		/// <summary>
		/// Deletes a remote file after its transfer, recording a failure unless the errors stop the operation.
		/// </summary>
		protected void PostTransferDeleteRemoteFile(string FileName, ref bool ErrorOccurred, ref bool CurrentFailed, ref int LastErrorCode, ref string LastErrorMessage, ref bool Skip, ref bool Cancel)
		{
			DoFileOperation(TSBSftpFileOperation.sfoDeleteFile, FileName, "", ref Skip, ref Cancel);
			if (Cancel || Skip)
				return;
			CurrentFailed = false;
			try
			{
				RemoveFile(FileName);
			}
			catch (Exception E)
			{
				if (OperationErrorHandling == TSBOperationErrorHandling.oehStopOnFailure || SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				CurrentFailed = ErrorOccurred = true;
				LastErrorMessage = E.Message;
				if (E is SBUtils.ESecureBlackboxError)
					LastErrorCode = ((SBUtils.ESecureBlackboxError)E).ErrorCode;
			}
			Cancel = false;
			DoFileOperationResult(TSBSftpFileOperation.sfoDeleteFile, FileName, "", CurrentFailed ? LastErrorCode : 0, CurrentFailed ? LastErrorMessage : "", ref Cancel);
		}

		#endregion

		public bool Active => FSSHClient != null && FSSHClient.Active && FSftpClient != null && FSftpClient.Active;
		public string Address { get; set; } = "";
		public int Port { get; set; } = 22;
		public string Username { get; set; } = "";
		public string Password { get; set; } = "";
		public string SoftwareName { get; set; } = "SecureBlackbox";
		public int SocketTimeout { get; set; } = 60000;
		public int AuthenticationTypes { get; set; } = 2 | 4 | 16;
		public int AuthAttempts { get; set; } = 1;
		public TSBSSHAuthOrder SSHAuthOrder { get; set; }
		public TElSSHCustomKeyStorage KeyStorage { get; set; }
		public int LastSyncError => FLastSyncError;
		/// <summary>Why the server closed the connection: its DISCONNECT text, else the reason code.</summary>
		public string ServerCloseReason => FLastClose == null || FLastClose.ServerCloseDescription != "" || FLastClose.ServerCloseReason == 0 ? FLastClose?.ServerCloseDescription ?? "" : FLastClose.ServerCloseReason.ToString();
		public string ServerSoftwareName => FSSHClient?.ServerSoftwareName ?? "";
		/// <summary>The negotiated SFTP version as a bit of Versions (1 shl n), 0 when not connected.</summary>
		public int Version => FSftpClient != null && FSftpClient.Active ? 1 << FSftpClient.Version : 0;
		public short Versions { get; set; } = 8;
		public bool ASCIIMode { get; set; }
		public int PipelineLength { get; set; } = 32;
		public int DownloadBlockSize { get; set; } = 32768;
		public int UploadBlockSize { get; set; } = 32768;
		public bool AutoAdjustTransferBlock { get; set; }
		public bool AutoAdjustCiphers { get; set; }
		public int CompressionLevel { get; set; } = 9;
		public bool ForceCompression { get; set; }
		public int KeepAlivePeriod { get; set; }
		public bool AdjustFileTimes { get => FAdjustFileTimes; set => FAdjustFileTimes = value; }
		public bool PreserveExistingFileTimes { get => FPreserveExistingFileTimes; set => FPreserveExistingFileTimes = value; }
		public bool CopyEmptyDirs { get => FCopyEmptyDirs; set => FCopyEmptyDirs = value; }
		public bool DeleteFailedDownloads { get => FDeleteFailedDownloads; set => FDeleteFailedDownloads = value; }
		public TSBOperationErrorHandling OperationErrorHandling { get; set; } = TSBOperationErrorHandling.oehStopOnFailure;
		public SBCustomFSAdapter.TElCustomFileSystemAdapter FileSystemAdapter { get => FFileSystemAdapter; set => FFileSystemAdapter = value; }
		public TElSftpClient SftpClient => FSftpClient;

		[System.Runtime.CompilerServices.SpecialName]
		public bool get_CompressionAlgorithms(int Index) => FCompressionAlgorithms[Index];

		[System.Runtime.CompilerServices.SpecialName]
		public void set_CompressionAlgorithms(int Index, bool Value) => FCompressionAlgorithms[Index] = Value;

		[System.Runtime.CompilerServices.SpecialName]
		public int get_MacAlgorithmPriorities(int Index) => FMacAlgorithmPriorities[Index];

		[System.Runtime.CompilerServices.SpecialName]
		public void set_MacAlgorithmPriorities(int Index, int Value) => FMacAlgorithmPriorities[Index] = Value;

		public event TSSHKeyValidateEvent OnKeyValidate { add => FOnKeyValidate += value; remove => FOnKeyValidate -= value; }
		public event TSBSftpFileOperationEvent OnFileOperation { add => FOnFileOperation += value; remove => FOnFileOperation -= value; }
		public event TSBSftpFileOperationResultEvent OnFileOperationResult { add => FOnFileOperationResult += value; remove => FOnFileOperationResult -= value; }
		public event TSBSftpFileNameChangeNeededEvent OnFileNameChangeNeeded { add => FOnFileNameChangeNeeded += value; remove => FOnFileNameChangeNeeded -= value; }
		public event SBUtils.TSBProgressEvent OnProgress;
		public event TSSHErrorEvent OnError;
		public event TSSHCloseConnectionEvent OnCloseConnection;
		public event TSSHAuthenticationFailedEvent OnAuthenticationFailed;
		public event TSSHAuthenticationKeyboardEvent OnAuthenticationKeyboard;
		public event TSSHAuthenticationStartEvent OnAuthenticationStart;
		public event TSSHAuthenticationAttemptEvent OnAuthenticationAttempt;
		public event SBUtils.TNotifyEvent OnAuthenticationSuccess;
		public event SBUtils.TNotifyEvent OnCiphersNegotiated;
	}
}
