/*
 * Downloads a remote directory tree that is filtered by a mask, and downloads or uploads single
 * files while applying the transfer mode's rules for targets that already exist.
 * RecursiveDownloadFiles lists one remote directory and recurses into its subdirectories. It picks
 * files by expression, regular expression or '|'-separated masks, and runs each one through
 * InternalDownloadFile between the DoFileOperation and DoFileOperationResult callbacks.
 * InternalDownloadFile and InternalUploadFile use FErrorCode as a side channel: they clear it at
 * entry and set it to 120837 on several skip paths, and the recursive loop reads it after each
 * call. Cancellation is carried by EElInternalMultipleFileOperationCancellationException, which
 * passes through the per-file error handling without being caught there.
 */
using System;

namespace SBSimpleSftp
{
	public partial class TElSimpleSFTPClient : SBUtils.TSBControlBase, SBSSHCommon.IElSSHAuthHandlerContainer
	{
		protected void RecursiveDownloadFiles(string RemotePath, string RemoteMask, string LocalPath, SBTypes.TSBFileTransferMode Mode, 
			SBTypes.TSBFileCopyMode CopyMode, bool CaseSensitive, SBTypes.TSBCaseConversion CaseConversion, bool Recursive)
		{
			System.Collections.ArrayList Entries = null;
			SBStringList.TElStringList MatchingEntries = null;
			int i = 0;
			int j = 0;
			byte[] Handle = SBUtils.__Global.EmptyArray();
			string ResultName = null;
			string ExprStr = null;
			SBExprEval.TElBuiltinExpressionEvaluator ExprEval = null;
			bool ExprMatchesFile;
			SBStringList.TElStringList Masks = null;
			SBStringList.TElStringTokenizer Tokenizer = null;
			string RegexStr = null;
			System.Text.RegularExpressions.Regex Regex = null;
			string RemoteDirectoryName;
			string RemoteFileName;
			string LocalFileName;
			// These values build up across the file loop. A failure on one file does not stop the
			// loop unless error handling rethrows, and only the last code and message reach the
			// final throw.
			bool ErrorOccurred = false;
			bool CurrentFailed = false;
			int LastErrorCode = 0;
			string LastErrorMessage = "";
			object Tmp;
			ExprStr = "";
			// All local file system access, including the path separator used to build local
			// names, goes through this adapter.
			SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter = this.CurrentFSAdapter();
			// An empty remote path returns before any directory is created locally or opened
			// remotely.
			if (string.IsNullOrEmpty(RemotePath))
			{
				return;
			}
			// The mask takes one of three forms: "expr:" followed by an expression, "regex:"
			// followed by a pattern, or a plain list of masks separated by '|'.
			if (SBStrUtils.__Global.StringStartsWith(RemoteMask, "expr:", true))
			{
				// The text after the five-character prefix becomes the expression, which is
				// evaluated once for each file below.
				ExprStr = RemoteMask.Substring(5, RemoteMask.Length - 5);
				ExprEval = new SBExprEval.TElBuiltinExpressionEvaluator();
				ExprEval.Expression = ExprStr;
			}
			else if (SBStrUtils.__Global.StringStartsWith(RemoteMask, "regex:", true))
			{
				RegexStr = RemoteMask.Substring(6, RemoteMask.Length - 6);
				// A pattern that cannot be parsed throws here, before any remote call is made.
				Regex = new System.Text.RegularExpressions.Regex(RegexStr);
				Masks = null;
				Tokenizer = null;
			}
			else
			{
				RegexStr = "";
				Tokenizer = new SBStringList.TElStringTokenizer();
				Tokenizer.Delimiters = "|";
				Tokenizer.SourceString = RemoteMask;
				// For example, "*.txt|*.log" yields two masks, and a file is accepted if any one
				// of them matches.
				Masks = Tokenizer.GetAll();
			}
			SBStringList.TElStringList DeletedEntries;
			// The list is only allocated in move mode, and every later use of it is guarded by the
			// same mode check.
			if (CopyMode == SBTypes.TSBFileCopyMode.fcmMove)
			{
				DeletedEntries = new SBStringList.TElStringList();
			}
			else
			{
				DeletedEntries = null;
			}
			bool Skip = false;
			bool Cancel = false;
			// With FCopyEmptyDirs set, the local directory is created before listing, so remote
			// directories with no matching files still appear locally.
			if (FCopyEmptyDirs && !FSAdapter.DirectoryExists(LocalPath))
			{
				Skip = false;
				Cancel = false;
				this.ConditionallyCreateLocalDirectory(LocalPath, FSAdapter, ref Skip, ref Cancel);
				if (Skip)
				{
					return;
				}
				if (Cancel)
				{
					throw new EElInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");
				}
			}
			MatchingEntries = new SBStringList.TElStringList();

			try
			{
				// The directory is opened with a trailing slash, so "/data" is opened as "/data/".
				if (!SBStrUtils.__Global.StringEndsWith(RemotePath, "/"))
				{
					RemoteDirectoryName = RemotePath + "/";
				}
				else
				{
					RemoteDirectoryName = RemotePath;
				}
				Handle = this.OpenDirectory(RemoteDirectoryName);

				try
				{
					Entries = new System.Collections.ArrayList();
					try
					{
						// Each entry's name is copied out before the finally block frees the entry
						// objects, so nothing after this loop touches them.
						this.ReadDirectory(Handle, Entries);
						for (i = 0; i <= Entries.Count - 1; i++)
						{
							// The "." and ".." entries are skipped so that recursion never climbs
							// back into the current or parent directory.
							if ((((SBSftpCommon.TElSftpFileInfo)(Entries[i])).Name == ".") || (((SBSftpCommon.TElSftpFileInfo)(Entries[i])).Name == ".."))
							{
								continue;
							}
							else if (!IsPlainEntryName(((SBSftpCommon.TElSftpFileInfo)(Entries[i])).Name, FSAdapter.PathSeparator))
							{
								continue;
							}
							else if (((SBSftpCommon.TElSftpFileInfo)(Entries[i])).Attributes.Directory)
							{
								// Directories are never tested against the mask. With Recursive
								// set, every subdirectory is entered and the mask applies only to
								// the files inside it.
								if (!Recursive)
								{
									continue;
								}
								// Case conversion applies only to the local subdirectory name. The
								// remote path below keeps the name exactly as the server returned
								// it.
								ResultName = ((SBSftpCommon.TElSftpFileInfo)(Entries[i])).Name;
								if (CaseConversion == SBTypes.TSBCaseConversion.ccLowerCase)
								{
									ResultName = ResultName.ToLower(System.Globalization.CultureInfo.InvariantCulture);
								}
								else if (CaseConversion == SBTypes.TSBCaseConversion.ccUpperCase)
								{
									ResultName = ResultName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
								}
								// For example, "/data" plus "sub" gives "/data/sub", and "/" plus
								// "sub" gives "/sub".
								if (RemotePath.Length > 0 && !SBStrUtils.__Global.StringEndsWith(RemotePath, "/"))
								{
									RemoteDirectoryName = RemotePath + "/" + ((SBSftpCommon.TElSftpFileInfo)(Entries[i])).Name;
								}
								else
								{
									RemoteDirectoryName = RemotePath + ((SBSftpCommon.TElSftpFileInfo)(Entries[i])).Name;
								}
								// Recursion happens while this level's directory handle is still
								// open, so each nesting level holds one open handle until its own
								// listing finishes.
								this.RecursiveDownloadFiles(RemoteDirectoryName, RemoteMask, LocalPath + new string(FSAdapter.PathSeparator, 1) + ResultName, Mode, CopyMode, CaseSensitive, CaseConversion, Recursive);
							}
							else
							{
								SBSftpCommon.TElSftpFileInfo FileInfo = (SBSftpCommon.TElSftpFileInfo)(Entries[i]);
								if (!SBStrUtils.__Global.StringIsEmpty(ExprStr))
								{
									// The variables are cleared for each file, so a size or time
									// from the previous file does not linger when this file's
									// attributes lack it.
									ExprEval.Variables.Clear();
									ExprEval.Variables.Add("CurrentTime", SBUtils.__Global.UTCNow());
									ExprEval.Variables.Add("FileName", FileInfo.Name);
									// Size and times are only added when the server included the
									// matching attribute flag, so an expression may see fewer
									// variables for some files.
									if (FileInfo.Attributes.IsAttributeIncluded(1))
									{
										ExprEval.Variables.Add("FileSize", FileInfo.Attributes.Size);
									}
									if (FileInfo.Attributes.IsAttributeIncluded(256))
									{
										ExprEval.Variables.Add("FileCTime", FileInfo.Attributes.CTime);
									}
									if (FileInfo.Attributes.IsAttributeIncluded(128))
									{
										ExprEval.Variables.Add("FileMTime", FileInfo.Attributes.MTime);
									}
									// The result is unboxed to bool, which throws
									// InvalidCastException if the expression does not evaluate to
									// a boolean.
									ExprMatchesFile = (bool)ExprEval.ResultValue;
								}
								else if (!SBStrUtils.__Global.StringIsEmpty(RegexStr))
								{
									ExprMatchesFile = Regex.IsMatch(FileInfo.Name);
								}
								else
								{
									ExprMatchesFile = false;
									// The first mask that matches ends the search. The null check
									// covers the expr and regex modes, where Masks is never set.
									for (j = 0; Masks != null && j <= Masks.Count - 1; j++)
									{
										if (SBStrUtils.__Global.FilenameMatchesMask(FileInfo.Name, Masks.get_Strings(j), CaseSensitive))
										{
											ExprMatchesFile = true;
											break;
										}
									}
								}
								if (ExprMatchesFile)
								{
									MatchingEntries.Add(FileInfo.Name);
								}
							}
						}
					}
					finally
					{
						// The entries are freed even when reading or matching throws part way
						// through.
						for (i = 0; i <= Entries.Count - 1; i++)
						{
							((SBUtils.TSBDisposableBase)(Entries[i])).Free();
						}
						Tmp = Entries;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						Entries = null;
					}
				}
				finally
				{
					// The handle is closed after all subdirectories have been processed but before
					// any file of this level is downloaded.
					this.CloseHandle(Handle);
				}

				ErrorOccurred = false;
				LastErrorCode = 0;
				LastErrorMessage = "";
				// Without FCopyEmptyDirs, the local directory is only created when at least one
				// file here matched. The user can skip this directory or cancel the whole
				// operation.
				if (!FCopyEmptyDirs && MatchingEntries.Count > 0 && !FSAdapter.DirectoryExists(LocalPath))
				{
					Skip = false;
					Cancel = false;
					this.ConditionallyCreateLocalDirectory(LocalPath, FSAdapter, ref Skip, ref Cancel);
					if (Skip)
					{
						return;
					}
					if (Cancel)
					{
						throw new EElInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");
					}
				}

				for (i = 0; i <= MatchingEntries.Count - 1; i++)
				{
					if (CaseConversion == SBTypes.TSBCaseConversion.ccLowerCase)
					{
						ResultName = MatchingEntries.get_Strings(i).ToLower(System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (CaseConversion == SBTypes.TSBCaseConversion.ccUpperCase)
					{
						ResultName = MatchingEntries.get_Strings(i).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
					}
					else
					{
						ResultName = MatchingEntries.get_Strings(i);
					}
					Skip = false;
					Cancel = false;
					if (RemotePath.Length > 0 && !SBStrUtils.__Global.StringEndsWith(RemotePath, "/"))
					{
						RemoteFileName = RemotePath + "/" + MatchingEntries.get_Strings(i);
					}
					else
					{
						RemoteFileName = RemotePath + MatchingEntries.get_Strings(i);
					}
					// This avoids a doubled separator: "/tmp/dl/" plus "a.txt" and "/tmp/dl" plus
					// "a.txt" both give "/tmp/dl/a.txt".
					if (!string.IsNullOrEmpty(LocalPath) && LocalPath[LocalPath.Length - 1] == FSAdapter.PathSeparator)
					{
						LocalFileName = LocalPath + ResultName;
					}
					else
					{
						LocalFileName = LocalPath + new string(FSAdapter.PathSeparator, 1) + ResultName;
					}
					// The handler can skip this file or cancel the whole operation before any
					// transfer starts.
					this.DoFileOperation(SBSftpCommon.TSBSftpFileOperation.sfoDownloadFile, RemoteFileName, LocalFileName, ref Skip, ref Cancel);
					if (Cancel)
					{
						throw new EElInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");
					}
					if (!Skip)
					{
						CurrentFailed = false;
						try
						{
							// RestartFrom -1 skips the resume offset check, and passing true makes
							// a cancel during local directory creation throw instead of returning
							// quietly.
							this.InternalDownloadFile(RemoteFileName, LocalFileName, Mode, -1L, true);
						}
						catch (EElInternalMultipleFileOperationCancellationException)
						{
							// Cancellation is rethrown untouched so it reaches the outermost
							// multi-file call instead of being counted as one file's failure.
							throw;
						}
						catch (Exception E)
						{
							// The exception is rethrown when the policy is to stop on failure or
							// when DefaultExceptionHandler returns true. Otherwise it is recorded
							// and the loop moves on to the next file.
							if (OperationErrorHandling == SBTypes.TSBOperationErrorHandling.oehStopOnFailure || SBUtils.__Global.DefaultExceptionHandler(E))
							{
								throw;
							}
							CurrentFailed = true;
							ErrorOccurred = true;
							LastErrorMessage = E.Message;
							if (E is SBUtils.ESecureBlackboxError)
							{
								LastErrorCode = ((SBUtils.ESecureBlackboxError)E).ErrorCode;
							}
						}
						Cancel = false;
						// A file skipped inside InternalDownloadFile is reported as failed with
						// that code, which also keeps it from being deleted below.
						if (FErrorCode == 120837)
						{
							CurrentFailed = true;
							LastErrorCode = FErrorCode;
						}
						if (CurrentFailed)
						{
							this.DoFileOperationResult(SBSftpCommon.TSBSftpFileOperation.sfoDownloadFile, RemoteFileName, LocalPath + new string(FSAdapter.PathSeparator, 1) + ResultName, LastErrorCode, LastErrorMessage, ref Cancel);
						}
						else
						{
							this.DoFileOperationResult(SBSftpCommon.TSBSftpFileOperation.sfoDownloadFile, RemoteFileName, LocalPath + new string(FSAdapter.PathSeparator, 1) + ResultName, 0, "", ref Cancel);
						}
						if (Cancel)
						{
							throw new EElInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");
						}
						// Remote deletion only happens after a download that neither failed nor
						// was skipped.
						if (!CurrentFailed)
						{
							if (CopyMode == SBTypes.TSBFileCopyMode.fcmMove)
							{
								// In move mode, deletion is put off until every file in this
								// directory has been handled.
								DeletedEntries.Add(RemoteFileName);
							}
							else if (CopyMode == SBTypes.TSBFileCopyMode.fcmCopyAndDelete)
							{
								// Copy-and-delete removes each remote file right after its own
								// download.
								this.PostTransferDeleteRemoteFile(RemoteFileName, ref ErrorOccurred, ref CurrentFailed, ref LastErrorCode, ref LastErrorMessage, ref Skip, ref Cancel);
								if (Cancel)
								{
									// Returning here, and at the matching return below, also skips
									// the final error check, because it sits after the finally
									// block.
									return;
								}
							}
						}
					}
				}

				if (CopyMode == SBTypes.TSBFileCopyMode.fcmMove)
				{
					for (i = 0; i <= DeletedEntries.Count - 1; i++)
					{
						this.PostTransferDeleteRemoteFile(DeletedEntries.get_Strings(i), ref ErrorOccurred, ref CurrentFailed, ref LastErrorCode, ref LastErrorMessage, ref Skip, ref Cancel);
						if (Cancel)
						{
							return;
						}
					}
				}
			}
			finally
			{
				// The helpers are freed on every exit path, including the cancellation exception.
				Tmp = ExprEval;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				ExprEval = null;
				Tmp = Regex;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Regex = null;
				Tmp = MatchingEntries;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				MatchingEntries = null;
				Tmp = Masks;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Masks = null;
				Tmp = Tokenizer;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Tokenizer = null;
				SBUtils.__Global.ReleaseString(ref ExprStr);
				SBUtils.__Global.ReleaseString(ref RegexStr);
				if (CopyMode == SBTypes.TSBFileCopyMode.fcmMove)
				{
					Tmp = DeletedEntries;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					DeletedEntries = null;
				}
			}
			// One error is raised after all files have been tried, carrying the last recorded code
			// and message, unless errors are set to be ignored.
			if (ErrorOccurred && OperationErrorHandling != SBTypes.TSBOperationErrorHandling.oehIgnoreErrors)
			{
				throw new EElSimpleSFTPClientError(LastErrorCode, LastErrorMessage, LastErrorCode);
			}
		}

		/// <summary>
		/// Rejects empty, "." and ".." names, and names containing '/' or the local separator, so
		/// joining a name onto LocalPath always gives a direct child of it.
		/// </summary>
		private static bool IsPlainEntryName(string Name, char Separator)
		{
			return !string.IsNullOrEmpty(Name) && Name != "." && Name != ".." && Name.IndexOf('/') < 0 && Name.IndexOf(Separator) < 0;
		}

		/// <summary>
		/// Downloads one file to LocalFileName. FErrorCode is reset to 0 at entry and set to 120837
		/// only when the file is skipped because of Skip, same-size or new-name rules. Callers read it after
		/// the call to tell "skipped" from "done".
		/// </summary>
		protected void InternalDownloadFile(string RemoteFileName, string LocalFileName, SBTypes.TSBFileTransferMode Mode, long RestartFrom, bool CalledWithinMultiFileOperation)
		{
			System.IO.Stream Stream = null;
			string DirectoryName;
			SBSftpCommon.TElSftpFileAttributes Attributes;
			int Res;
			SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter;
			long LocalSize;
			long RemoteSize;
			SBCustomFSAdapter.TElVFSEntryInformation EntryInfo;
			DateTime SavedCTime = default(DateTime);
			DateTime SavedMTime = default(DateTime);
			DateTime SavedATime = default(DateTime);
			string TargetName;
			bool Overwrite;
			bool NameAccepted;
			bool Skip;
			bool Cancel;
			bool Created;
			long WrittenBytes;
			object Tmp;
			FSAdapter = this.CurrentFSAdapter();
			bool TimesSaved = false;
			FErrorCode = 0;
			// ftmSkip only checks that the local file exists. Size and dates play no part.
			if (Mode == SBTypes.TSBFileTransferMode.ftmSkip && FSAdapter.FileExists(LocalFileName))
			{
				FErrorCode = 120837;
				return;
			}
			// The size comparison only runs when both files exist. If either is missing, the
			// download goes ahead as a normal overwrite or create.
			if (Mode == SBTypes.TSBFileTransferMode.ftmOverwriteIfDiffSize && FSAdapter.FileExists(LocalFileName) && this.FileExists(RemoteFileName))
			{
				EntryInfo = new SBCustomFSAdapter.TElVFSEntryInformation();
				try
				{
					FSAdapter.GetEntryInformation(LocalFileName, EntryInfo);
					// When a local entry of any other type sits at the target name, error 120836
					// is raised instead of a size comparison.
					if ((int)EntryInfo.FileType == 1)
					{
						LocalSize = EntryInfo.Size;
						RemoteSize = this.GetFileSize(RemoteFileName);
						// For example, local 1024 and remote 1024 bytes skips the file, while 1024
						// against 2048 goes on to download.
						if (LocalSize == RemoteSize)
						{
							FErrorCode = 120837;
							return;
						}
					}
					else
					{
						throw new EElSimpleSFTPClientError(120836, "Destination entry %s exists and is not a file - can not override", LocalFileName);
					}
				}
				finally
				{
					Tmp = EntryInfo;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					EntryInfo = null;
				}
			}
			// The parent of the full local path is created if it is missing. A Skip answer returns
			// without transferring the file.
			DirectoryName = FSAdapter.GetDirectoryName(FSAdapter.GetFullPath(LocalFileName));
			if (!FSAdapter.DirectoryExists(DirectoryName))
			{
				Skip = false;
				Cancel = false;
				this.ConditionallyCreateLocalDirectory(DirectoryName, FSAdapter, ref Skip, ref Cancel);
				if (Skip)
				{
					return;
				}
				if (Cancel)
				{
					// A cancel inside a multi-file run throws so the caller's loop stops. A
					// standalone call just returns.
					if (CalledWithinMultiFileOperation)
					{
						throw new EElInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");
					}
					return;
				}
			}
			TargetName = LocalFileName;
			// Without a handler, or when the handler returns "", the existing file is kept and the
			// download is skipped with 120837.
			if (Mode == SBTypes.TSBFileTransferMode.ftmSaveWithNewName && FSAdapter.FileExists(TargetName))
			{
				NameAccepted = false;
				Overwrite = false;
				if (FOnFileNameChangeNeeded != null)
				{
					// The handler is asked again until it returns an unused name, sets Overwrite,
					// or returns "" to give up. Without a handler, an existing file means the
					// download is skipped.
					do
					{
						FOnFileNameChangeNeeded(this, ref TargetName, ref Overwrite);
						if (TargetName == "")
						{
							break;
						}
						if (!FSAdapter.FileExists(TargetName) || Overwrite)
						{
							NameAccepted = true;
						}
					} while (!NameAccepted);
				}
				if (!NameAccepted)
				{
					FErrorCode = 120837;
					return;
				}
			}
			else if (Mode == SBTypes.TSBFileTransferMode.ftmRenameAndOverwrite && FSAdapter.FileExists(TargetName))
			{
				NameAccepted = false;
				Overwrite = false;
				if (FOnFileNameChangeNeeded != null)
				{
					do
					{
						FOnFileNameChangeNeeded(this, ref TargetName, ref Overwrite);
						if (TargetName == "")
						{
							break;
						}
						if (!FSAdapter.FileExists(TargetName) || Overwrite)
						{
							NameAccepted = true;
						}
					} while (!NameAccepted);
					// The existing local file is moved to the name chosen by the handler, deleting
					// whatever is at that name first if Overwrite was set. TargetName is then
					// reset, so the download is written under the original name.
					if (TargetName != "")
					{
						if (LocalFileName != TargetName)
						{
							if (Overwrite && FSAdapter.FileExists(TargetName))
							{
								FSAdapter.FileDelete(TargetName);
							}
							FSAdapter.FileMove(LocalFileName, TargetName);
						}
						TargetName = LocalFileName;
					}
				}
				// If no name was accepted, the method returns without downloading and without
				// setting the skip code.
				if (!NameAccepted)
				{
					return;
				}
			}
			Created = false;
			// The existing file's times are read before its stream is opened for writing, so they
			// can be restored after the download changes them.
			if (FSAdapter.FileExists(TargetName) && FPreserveExistingFileTimes)
			{
				Res = FSAdapter.FileGetTimes(TargetName, ref SavedCTime, ref SavedMTime, ref SavedATime);
				if (Res == 0)
				{
					TimesSaved = true;
				}
			}
			// Modes other than append and resume, or a target that does not exist yet, open a new
			// stream and mark the file as created by this call.
			if ((Mode != SBTypes.TSBFileTransferMode.ftmAppendToEnd && Mode != SBTypes.TSBFileTransferMode.ftmResume) || !FSAdapter.FileExists(TargetName))
			{
				Res = FSAdapter.GetFileStream(TargetName, 4u, (SBCustomFSAdapter.TSBFileShareMode)2, ref Stream);
				if (Res != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(FSAdapter, Res, TargetName);
				}
				Created = true;
			}
			else if (Mode == SBTypes.TSBFileTransferMode.ftmAppendToEnd)
			{
				Res = FSAdapter.GetFileStream(TargetName, 10u, (SBCustomFSAdapter.TSBFileShareMode)2, ref Stream);
				if (Res != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(FSAdapter, Res, TargetName);
				}
			}
			else
			{
				Res = FSAdapter.GetFileStream(TargetName, 10u, (SBCustomFSAdapter.TSBFileShareMode)2, ref Stream);
				if (Res != 0)
				{
					SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(FSAdapter, Res, TargetName);
				}
				// When resuming, an explicit RestartFrom beyond the local file's current size
				// raises 120833 after the stream is released.
				if (RestartFrom != -1L && FSAdapter.FileGetSize(Stream) < RestartFrom)
				{
					Tmp = Stream;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					Stream = null;
					throw new EElSimpleSFTPClientError(120833, "Resume offset %d is too large", (int)RestartFrom);
				}
			}
			WrittenBytes = -1L;
			try
			{
				try
				{
					this.DownloadStream(RemoteFileName, Stream, Mode, RestartFrom);
				}
				finally
				{
					// The position is read in the finally block, so it is known even when the
					// download throws.
					WrittenBytes = Stream.Position;
					Tmp = Stream;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					Stream = null;
				}
			}
			catch (Exception)
			{
				// A failed download only deletes a file that this call created and that received
				// no bytes. Existing files and partial downloads are kept.
				if (Created && FDeleteFailedDownloads && WrittenBytes == 0L)
				{
					FSAdapter.FileDelete(TargetName);
				}
				throw;
			}
			// Saved local times take precedence. The remote file's times are only copied when
			// there was nothing to restore.
			if (TimesSaved)
			{
				Res = FSAdapter.FileSetTimes(TargetName, SavedCTime, SavedMTime, SavedATime);
				if (Res != 0)
				{
					throw new EElSimpleSFTPClientError(120834, "Failed to write file attributes");
				}
			}
			else if (FAdjustFileTimes)
			{
				Attributes = new SBSftpCommon.TElSftpFileAttributes();
				try
				{
					Attributes.IncludedAttributes = 448;
					this.RequestAttributes(RemoteFileName, true, Attributes);
					// Zero modification or access times count as failure to read the attributes. A
					// missing creation time falls back to the modification time.
					if (Attributes.MTimeCardinal == 0u || Attributes.ATimeCardinal == 0u)
					{
						throw new EElSimpleSFTPClientError("Failed to read file attributes");
					}
					if (Attributes.CTimeCardinal == 0u)
					{
						Attributes.CTimeCardinal = Attributes.MTimeCardinal;
					}
					Res = FSAdapter.FileSetTimes(TargetName, Attributes.CTime, Attributes.MTime, Attributes.ATime);
					if (Res != 0)
					{
						throw new EElSimpleSFTPClientError(120834, "Failed to write file attributes");
					}
				}
				finally
				{
					Tmp = Attributes;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					Attributes = null;
				}
			}
		}

		/// <summary>
		/// Uploads one file with the same mode rules as downloads.
		/// </summary>
		protected void InternalUploadFile(string LocalFileName, string RemoteFileName, SBTypes.TSBFileTransferMode Mode, long RestartFrom, bool CalledWithinMultiFileOperation)
		{
			System.IO.Stream Stream = null;
			DateTime LocalCTime = default(DateTime);
			DateTime LocalATime = default(DateTime);
			DateTime LocalMTime = default(DateTime);
			DateTime RemoteCTime = default(DateTime);
			DateTime RemoteMTime = default(DateTime);
			DateTime RemoteATime = default(DateTime);
			SBSftpCommon.TElSftpFileAttributes Attributes;
			int Res;
			SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter;
			long LocalSize;
			long RemoteSize;
			SBCustomFSAdapter.TElVFSEntryInformation EntryInfo;
			bool TimesSaved;
			string TargetName;
			bool Overwrite = false;
			bool NameAccepted;
			object Tmp;
			FSAdapter = this.CurrentFSAdapter();
			TimesSaved = false;
			FErrorCode = 0;
			// ftmSkip checks only whether the remote file exists; size and date play no part.
			if (Mode == SBTypes.TSBFileTransferMode.ftmSkip && this.FileExists(RemoteFileName))
			{
				FErrorCode = 120837;
				return;
			}
			// The comparison needs both files. A local entry that is not a regular file raises
			// 120835.
			if (Mode == SBTypes.TSBFileTransferMode.ftmOverwriteIfDiffSize && this.FileExists(RemoteFileName) && FSAdapter.FileExists(LocalFileName))
			{
				EntryInfo = new SBCustomFSAdapter.TElVFSEntryInformation();
				try
				{
					FSAdapter.GetEntryInformation(LocalFileName, EntryInfo);
					if ((int)EntryInfo.FileType == 1)
					{
						LocalSize = EntryInfo.Size;
						RemoteSize = this.GetFileSize(RemoteFileName);
						// Equal sizes skip the upload with 120837, and any difference uploads over
						// the remote file.
						if (LocalSize == RemoteSize)
						{
							FErrorCode = 120837;
							return;
						}
					}
					else
					{
						throw new EElSimpleSFTPClientError(120835, "Source entry %s exists and is not a file - can not read", LocalFileName);
					}
				}
				finally
				{
					Tmp = EntryInfo;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					EntryInfo = null;
				}
			}
			TargetName = RemoteFileName;
			if (Mode == SBTypes.TSBFileTransferMode.ftmSaveWithNewName && this.FileExists(TargetName))
			{
				NameAccepted = false;
				if (FOnFileNameChangeNeeded != null)
				{
					do
					{
						FOnFileNameChangeNeeded(this, ref TargetName, ref Overwrite);
						if (TargetName == "")
						{
							break;
						}
						if (!this.FileExists(TargetName) || Overwrite)
						{
							NameAccepted = true;
						}
					} while (!NameAccepted);
				}
				// If no name was accepted, the upload is abandoned and the remote file is left as
				// it is.
				if (!NameAccepted)
				{
					return;
				}
			}
			else if (Mode == SBTypes.TSBFileTransferMode.ftmRenameAndOverwrite && this.FileExists(TargetName))
			{
				NameAccepted = false;
				if (FOnFileNameChangeNeeded != null)
				{
					do
					{
						FOnFileNameChangeNeeded(this, ref TargetName, ref Overwrite);
						if (TargetName == "")
						{
							break;
						}
						if (!this.FileExists(TargetName) || Overwrite)
						{
							NameAccepted = true;
						}
					} while (!NameAccepted);
					// The existing remote file is renamed to the handler's name, removing any file
					// there first if Overwrite was set. The upload then goes to the original
					// remote name.
					if (TargetName != "")
					{
						if (RemoteFileName != TargetName)
						{
							if (Overwrite && this.FileExists(TargetName))
							{
								this.RemoveFile(TargetName);
							}
							this.RenameFile(RemoteFileName, TargetName);
						}
						TargetName = RemoteFileName;
					}
				}
				if (!NameAccepted)
				{
					return;
				}
			}
			// Existing remote times are requested before the upload overwrites them, and written
			// back afterwards.
			if (FPreserveExistingFileTimes && this.FileExists(TargetName))
			{
				Attributes = new SBSftpCommon.TElSftpFileAttributes();
				try
				{
					Attributes.IncludedAttributes = 448;
					this.RequestAttributes(TargetName, true, Attributes);
					RemoteCTime = Attributes.CTime;
					RemoteMTime = Attributes.MTime;
					RemoteATime = Attributes.ATime;
					TimesSaved = true;
				}
				finally
				{
					Tmp = Attributes;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					Attributes = null;
				}
			}
			// Only the local read stream is opened here. The transfer itself, including mode and
			// resume handling, is done by InternalUploadStream.
			Res = FSAdapter.GetFileStream(LocalFileName, 1u, (SBCustomFSAdapter.TSBFileShareMode)2, ref Stream);
			if (Res != 0)
			{
				SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(FSAdapter, Res, LocalFileName);
			}
			try
			{
				this.InternalUploadStream(Stream, TargetName, Mode, RestartFrom, CalledWithinMultiFileOperation);
			}
			finally
			{
				Tmp = Stream;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Stream = null;
			}
			if (TimesSaved)
			{
				Attributes = new SBSftpCommon.TElSftpFileAttributes();
				try
				{
					Attributes.IncludedAttributes = 448;
					// The saved DateTime values are converted to Unix time for the SFTP time
					// fields.
					Attributes.ATimeCardinal = (uint)SBUtils.__Global.DateTimeToUnixTime(RemoteATime);
					Attributes.MTimeCardinal = (uint)SBUtils.__Global.DateTimeToUnixTime(RemoteMTime);
					Attributes.CTimeCardinal = (uint)SBUtils.__Global.DateTimeToUnixTime(RemoteCTime);
					this.SetAttributes(TargetName, Attributes);
				}
				finally
				{
					Tmp = Attributes;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					Attributes = null;
				}
			}
			else if (FAdjustFileTimes)
			{
				// Local file times are copied to the remote file. If they cannot be read, an error
				// is raised even though the upload itself succeeded.
				Res = FSAdapter.FileGetTimes(LocalFileName, ref LocalCTime, ref LocalMTime, ref LocalATime);
				if (Res == 0)
				{
					Attributes = new SBSftpCommon.TElSftpFileAttributes();
					try
					{
						Attributes.IncludedAttributes = 448;
						Attributes.ATimeCardinal = (uint)SBUtils.__Global.DateTimeToUnixTime(LocalATime);
						Attributes.MTimeCardinal = (uint)SBUtils.__Global.DateTimeToUnixTime(LocalMTime);
						Attributes.CTimeCardinal = (uint)SBUtils.__Global.DateTimeToUnixTime(LocalCTime);
						this.SetAttributes(TargetName, Attributes);
					}
					finally
					{
						Tmp = Attributes;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						Attributes = null;
					}
				}
				else
				{
					throw new EElSimpleSFTPClientError("Failed to read file attributes");
				}
			}
		}
	}
}
