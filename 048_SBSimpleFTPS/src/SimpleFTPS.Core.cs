/*
 * Downloads files from an FTPS server into a local file system adapter and sets up and tears down
 * the client component. RecursiveDownloadFiles lists one remote directory, recurses into its
 * subdirectories, picks files by a wildcard, regex or expression mask, and hands each chosen file
 * to InternalDownloadFile. InternalDownloadFile applies the transfer mode's rules for an existing
 * local file, opens the local stream and streams the remote data into it. The constructor creates
 * the sockets and the TLS client, wires their events to this component and sets defaults; Destroy
 * releases them. ParseFileListEntry turns one raw listing line into file information, trying the
 * Unix format and then the Windows format.
 */
using System;
using System.ComponentModel;
using SBUtils;
using SBTypes;
using SBStringList;
using SBSSLCommon;
using SBSSLClient;
using SBDiskFSAdapter;

namespace SBSimpleFTPS
{
    #region TElSimpleFTPSClient

	public partial class TElSimpleFTPSClient : SBUtils.TSBComponentBase
	{
		/// <summary>
		/// Works in two phases per directory: it lists and filters first, then downloads, so it
		/// changes into RemotePath only while listing. CaseConversion changes only the local names;
		/// remote paths keep the listed spelling. Per-file errors are collected and raised once at
		/// the end, unless OperationErrorHandling asks to throw at once. A cancel from any callback
		/// becomes EElFTPInternalMultipleFileOperationCancellationException, which passes up
		/// through every recursion level.
		/// </summary>
		protected internal void  RecursiveDownloadFiles(string RemotePath, string RemoteMask, string LocalPath, TSBFileTransferMode Mode, TSBFileCopyMode CopyMode, bool CaseSensitive, TSBCaseConversion CaseConversion, bool Recursive)
		{
			SBStringList.TElStringList      Files;
			System.Collections.ArrayList    List;
			int                             i;
			int                             j;
			string                          s;
			string                          TmpRemotePath;
			bool                            MatchesMask;
			bool                            ResolveExisingConf = false;
			bool                            Failure = false;
			bool                            FileFailed = false;
			bool                            AnyFailure;
			string                          ErrM;
			int                             ErrC;
			SBCustomFSAdapter.TElCustomFileSystemAdapter
				FsAdapter;
			SBStringList.TElStringList      menu = null;
			SBStringList.TElStringTokenizer menut = null;
			string                          basicmask = null;
			System.Text.RegularExpressions.Regex regmask = null;
			SBExprEval.TElBuiltinExpressionEvaluator eval = null;
			string                          extmask;
			object                          t;

			// extmask starts empty, so the per-file check uses the expression evaluator only when
			// the "expr:" branch below has filled it.
			extmask = "";
			// A null or empty RemotePath returns before anything is listed or created.
			if (string.IsNullOrEmpty(RemotePath))
				return;

			FsAdapter = CurrentFSAdapter();

			// The mask prefix chooses one of three matchers. With no prefix the mask is split on
			// '|', so "*.txt|*.log" gives two wildcard masks, and a file matches if either one
			// does.
			if (SBStrUtils.__Global.StringStartsWith(RemoteMask, "expr:", true)) 
			{
			    // Substring(5) drops the five-character "expr:" prefix; the rest is the expression
			    // evaluated for each file.
			    extmask = RemoteMask.Substring(5, RemoteMask.Length - 5);
				eval = new SBExprEval.TElBuiltinExpressionEvaluator();
				eval.Expression = extmask;
			} else if (SBStrUtils.__Global.StringStartsWith(RemoteMask, "regex:", true)) 
			{
			    // Substring(6) drops "regex:". The Regex is built once and reused for every entry.
			    // IsMatch is not anchored, so "log" matches "catalog.txt".
			    basicmask = RemoteMask.Substring(6, RemoteMask.Length - 6);
				regmask = new System.Text.RegularExpressions.Regex(basicmask);
				menu = null;
				menut = null;
			} else 
			{
                // basicmask is left empty so the per-file check skips the regex branch and falls
                // through to the wildcard list.
                basicmask = SBStrUtils.__Global.EmptyString;
				menut = new SBStringList.TElStringTokenizer();
                menut.Delimiters = "|";
                menut.SourceString = RemoteMask;
                menu = menut.GetAll();
			}

			// With FCopyEmptyDirs the local directory is created before listing, so an empty
			// remote directory still gets a local copy. Otherwise creation waits until at least
			// one file has matched.
			if (FCopyEmptyDirs && !FsAdapter.DirectoryExists(LocalPath))
			{
				ResolveExisingConf = false;
				Failure = false;
				// ResolveExisingConf coming back true means the callback settled the conflict, so
				// this directory is skipped. Failure cancels the whole batch.
				ConditionallyCreateLocalDirectory(LocalPath, FsAdapter, ref ResolveExisingConf, ref Failure);
				if (ResolveExisingConf)
    				return;
	    		if (Failure)
		    		throw new EElFTPInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");
			}

			Files = new TElStringList();
            try
            {
				if (!SBStrUtils.__Global.StringEndsWith(RemotePath, "/"))
					TmpRemotePath = RemotePath + '/';
				else
					TmpRemotePath = RemotePath;

                // sl exists only in fcmCopyDeleteAtEnd mode. It queues the remote paths whose
                // deletion waits until every file in this directory has been downloaded.
                SBStringList.TElStringList sl = null;
                if (CopyMode == TSBFileCopyMode.fcmCopyDeleteAtEnd)
                {
                    sl = new TElStringList();
                }
                try
                {
				    string orighpath;
					List = new System.Collections.ArrayList();
					try
					{
						// The current remote directory is saved and restored in the finally.
						// Recursive calls change into subdirectories, and the caller's directory
						// must be as it was when its own listing ends.
						orighpath = GetCurrentDir();
				        try
				        {
    						Cwd(RemotePath);
    						// Both listing calls work on the current directory set by Cwd, which
    						// is why GetFileList gets an empty path.
    						if (ExtMLSTSupported)
    							MLSD(List);
    						else
    							GetFileList("", List);
			
                            // Each slot in List is cleared before its entry is handled, and the
                            // entry is freed in the finally. List therefore holds no reference to
                            // a freed entry, whether the entry is kept, skipped or throws.
                            for (i = 0; i <= List.Count - 1; i++)
                            {
                                TElFTPFileInfo Info = List[i] as TElFTPFileInfo;
                                try
                                {
                                    List[i] = null;
                                    // Dot entries are skipped. So is any name that contains '/',
                                    // '\\' or the local separator (see IsPlainListingName), so
                                    // each local path built below stays one level under LocalPath.
                                    if ((Info.Name == ".") || (Info.Name == "..") || (Info.Name == "/"))
                                    {
                                        continue;
                                    }
                                    else if (!IsPlainListingName(Info.Name, FsAdapter.PathSeparator.ToString()))
                                    {
                                        continue;
                                    }
                                    else if (Info.FileType == 1)
                                    {
                                        if (!Recursive)
                                            continue;

                                        // With ccUpperCase, a remote "docs" maps to a local "DOCS"
                                        // while the remote path keeps "docs".
                                        if (CaseConversion == TSBCaseConversion.ccLowerCase)
                                        {
                                            s = SBStrUtils.__Global.StringToLower(Info.Name);
                                        }
                                        else if (CaseConversion == TSBCaseConversion.ccUpperCase)
                                        {
                                            s = SBStrUtils.__Global.StringToUpper(Info.Name);
                                        }
                                        else
                                        {
                                            s = Info.Name;
                                        }

                                        // Adds a '/' only when one is missing: "/pub" + "docs" and
                                        // "/pub/" + "docs" both give "/pub/docs".
                                        if (RemotePath.Length > 0 && !SBStrUtils.__Global.StringEndsWith(RemotePath, "/"))
                                            TmpRemotePath = RemotePath + "/" + Info.Name;
                                        else
                                            TmpRemotePath = RemotePath + Info.Name;

                                        // A child call that ends with collected failures throws
                                        // EElFTPSError, and that leaves this listing loop through
                                        // its finally blocks.
                                        RecursiveDownloadFiles(TmpRemotePath, RemoteMask, LocalPath + FsAdapter.PathSeparator + s, Mode, CopyMode, CaseSensitive, CaseConversion, Recursive);

                                        SBUtils.__Global.ReleaseString(ref TmpRemotePath);
                                        SBUtils.__Global.ReleaseString(ref s);
                                    }
                                    else
                                    {
                                        // Variables are cleared and set again for each file.
                                        // ResultValue is cast to bool, so the expression must give
                                        // a boolean result. FileCTime and FileMTime both receive
                                        // Info.FileDate.
                                        if (!SBStrUtils.__Global.StringIsEmpty(extmask))
                                        {
                                            eval.Variables.Clear();
                                            eval.Variables.Add("CurrentTime", SBUtils.__Global.UTCNow());
                                            eval.Variables.Add("FileName", Info.Name);
                                            eval.Variables.Add("FileSize", Info.Size);
                                            eval.Variables.Add("FileCTime", Info.FileDate);
                                            eval.Variables.Add("FileMTime", Info.FileDate);
                                            MatchesMask = (bool)eval.ResultValue;
                                        }
                                        else if (!SBStrUtils.__Global.StringIsEmpty(basicmask))
                                        {
                                            MatchesMask = regmask.IsMatch(Info.Name);
                                        }
                                        else
                                        {
                                            // The first wildcard that matches stops the loop. A
                                            // null menu leaves MatchesMask false.
                                            MatchesMask = false;
                                            for (j = 0; menu != null && j <= menu.Count - 1; j++)
                                            {
                                                if (SBStrUtils.__Global.FilenameMatchesMask(Info.Name, menu.get_Strings(j), CaseSensitive))
                                                {
                                                    MatchesMask = true;
                                                    break;
                                                }
                                            }
                                        }
                                        // Only names are collected here; the downloads run after
                                        // the listing loop, once the saved directory has been
                                        // restored.
                                        if (MatchesMask)
                                            Files.Add(Info.Name);
                                    }
                                }
                                finally
                                {
                                    t = Info;
                                    SBUtils.__Global.FreeAndNil(ref t);
                                    Info = (TElFTPFileInfo)t;
                                }
                            }
                        }
				        finally
				        {
				            try
				            {
                                // A failure to return to the saved directory is rethrown only when
                                // DefaultExceptionHandler returns true; otherwise it is ignored.
                                Cwd(orighpath);
				            }
				            catch (Exception E)
				            {
				                if (SBUtils.__Global.DefaultExceptionHandler(E))
				                    throw;
				            }
                            SBUtils.__Global.ReleaseString(ref orighpath);
				        }
                    }
					finally
					{
						// List is freed even when the listing throws; its entries were already
						// freed one by one above.
						t = List;
    					SBUtils.__Global.FreeAndNil(ref t);
						List = (System.Collections.ArrayList)t;
					}

					// The failure state builds up across files, and only the last failing file's
					// code and message reach the final exception.
					AnyFailure = false;
					ErrC = 0;
					ErrM = SBStrUtils.__Global.EmptyString;

					// Deferred creation: without FCopyEmptyDirs, a local directory appears only
					// when at least one file matched.
					if (!FCopyEmptyDirs && Files.Count > 0 && !FsAdapter.DirectoryExists(LocalPath))
					{
						ResolveExisingConf = false;
						Failure = false;
						ConditionallyCreateLocalDirectory(LocalPath, FsAdapter, ref ResolveExisingConf, ref Failure);
						if (ResolveExisingConf)
    						return;
	    				if (Failure)
		    				throw new EElFTPInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");
					}

					for (i = 0; i <= Files.Count - 1; i++)
					{
						if (CaseConversion == TSBCaseConversion.ccLowerCase)
							s = SBStrUtils.__Global.StringToLower(Files.get_Strings(i));
						else if (CaseConversion == TSBCaseConversion.ccUpperCase)
							s = SBStrUtils.__Global.StringToUpper(Files.get_Strings(i));
						else
							s = Files.get_Strings(i);

						ResolveExisingConf = false;
						Failure = false;
						
						if (RemotePath.Length > 0 && !SBStrUtils.__Global.StringEndsWith(RemotePath, "/"))
							TmpRemotePath = RemotePath + "/" + Files.get_Strings(i);
						else
							TmpRemotePath = RemotePath + Files.get_Strings(i);

						try
						{
							// DoFileOperation runs before each download. It can cancel the batch
							// through Failure, or skip this file through ResolveExisingConf, in
							// which case no result callback is made.
							DoFileOperation(TSBFtpFileOperation.ffoDownloadFile, TmpRemotePath, LocalPath + FsAdapter.PathSeparator + s, ref ResolveExisingConf, ref Failure);
							if (Failure)
    							throw new EElFTPInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");
	    					if (!ResolveExisingConf)
		    				{
			    				FileFailed = false;
				    			try
					    		{
						    		// RestartFrom -1 and the multi-file flag make a local
						    		// directory creation failure inside the download cancel the
						    		// whole batch instead of returning quietly.
						    		InternalDownloadFile(TmpRemotePath, LocalPath + FsAdapter.PathSeparator + s, Mode, -1, true);
								}
    							catch (EElFTPInternalMultipleFileOperationCancellationException)
	    						{
		    						throw;
			    				}
				    			catch (Exception FileEx)
					    		{
					    			if (SBUtils.__Global.DefaultExceptionHandler(FileEx))
										throw;
					    			
					    			// With oehThrowException the first file error stops the batch;
					    			// otherwise it is recorded and the loop goes on.
					    			if (OperationErrorHandling == SBTypes.TSBOperationErrorHandling.oehThrowException)
					    				throw;
					    			
                                    FileFailed = true;
                                    AnyFailure = true;
	    							ErrM = FileEx.Message;
									if (FileEx is ESecureBlackboxError)
    									ErrC = (FileEx as ESecureBlackboxError).ErrorCode;
				    			}

								// Failure is reset so that only the result callback's answer
								// decides whether to cancel.
								Failure = false;

								// FOpCriteriaNotMet is set by InternalDownloadFile when the
								// transfer mode skipped the file. The file is reported as failed
								// with this code, but AnyFailure is left as it was, so a skipped
								// file does not raise the final error and is never deleted
								// remotely.
								if (FOpCriteriaNotMet)
    							{
	    							FileFailed = true;
		    						ErrC = 0x1c804;
			    				}

								if (FileFailed)
									DoFileOperationResult(TSBFtpFileOperation.ffoDownloadFile, TmpRemotePath, LocalPath + FsAdapter.PathSeparator + s, ErrC, ErrM, ref Failure);
    							else
	    							DoFileOperationResult(TSBFtpFileOperation.ffoDownloadFile, TmpRemotePath, LocalPath + FsAdapter.PathSeparator + s, 0, "", ref Failure);

							    if (Failure)
								    throw new EElFTPInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");

								// Only files that downloaded and were not skipped are queued for
								// deletion or deleted.
								if (!FileFailed)
								{
									if (CopyMode == TSBFileCopyMode.fcmCopyDeleteAtEnd)
										sl.Add(TmpRemotePath);
									else if (CopyMode == TSBFileCopyMode.fcmDeleteAfterCopy)
									{
                                        // In fcmDeleteAfterCopy mode the remote file is deleted at
                                        // once. A Failure from the deletion returns without
                                        // reaching the final error check.
                                        PostTransferDeleteRemoteFile(TmpRemotePath, ref AnyFailure, ref FileFailed, ref ErrC, ref ErrM, ref ResolveExisingConf, ref Failure);
										if (Failure)
											return;
									}
							    }
		    				}
						}
						finally
						{
							SBUtils.__Global.ReleaseString(ref TmpRemotePath);
							SBUtils.__Global.ReleaseString(ref s);
						}
					}

					// The deferred deletions run only after every download in this directory has
					// been attempted.
					if (CopyMode == TSBFileCopyMode.fcmCopyDeleteAtEnd)
					{
						for (i = 0; i <= sl.Count - 1; i++)
						{
							PostTransferDeleteRemoteFile(sl.get_Strings(i), ref AnyFailure, ref FileFailed, ref ErrC, ref ErrM, ref ResolveExisingConf, ref Failure);
							
							if (Failure)
								return;
						}
					}
				}
				finally
				{
				    // sl is freed only in the mode that created it.
				    if (CopyMode == TSBFileCopyMode.fcmCopyDeleteAtEnd)
				    {
						t = sl;
                        SBUtils.__Global.FreeAndNil(ref t);
						sl = (SBStringList.TElStringList)t;
				    }
				}
			}
			finally
			{
				// The mask helpers are freed here however the method leaves; the ones never
				// created are still null.
				t = regmask;
				SBUtils.__Global.FreeAndNil(ref t);
				regmask = (System.Text.RegularExpressions.Regex)t;
				t = Files;
				SBUtils.__Global.FreeAndNil(ref t);
				Files = (SBStringList.TElStringList)t;
				t = menu;
				SBUtils.__Global.FreeAndNil(ref t);
				menu = (SBStringList.TElStringList)t;
				t = menut;
				SBUtils.__Global.FreeAndNil(ref t);
				menut = (SBStringList.TElStringTokenizer)t;
				t = eval;
				SBUtils.__Global.FreeAndNil(ref t);
				eval = (SBExprEval.TElBuiltinExpressionEvaluator)t;

				SBUtils.__Global.ReleaseString(ref basicmask);
				SBUtils.__Global.ReleaseString(ref extmask);
			}

			// Collected per-file failures become one EElFTPSError unless errors are set to be
			// ignored.
			if (AnyFailure && OperationErrorHandling != SBTypes.TSBOperationErrorHandling.oehIgnoreErrors)
				throw new EElFTPSError(ErrC, ErrM);
		}

		/// <summary>
		/// Returns false for a null or empty name, for "." and "..", for any name with '/' or '\\',
		/// and for a name holding Separator when that is not empty. For example "report.txt" passes
		/// and "a/b" or "..\\x" is rejected.
		/// </summary>
		private static bool IsPlainListingName(string Name, string Separator)
		{
			if (string.IsNullOrEmpty(Name) || Name == "." || Name == "..")
				return false;
			if (Name.IndexOf('/') >= 0 || Name.IndexOf('\\') >= 0)
				return false;
			if (!string.IsNullOrEmpty(Separator) && Name.IndexOf(Separator, StringComparison.Ordinal) >= 0)
				return false;
			return true;
		}

		/// <summary>
		/// Resets FOpCriteriaNotMet and then sets it when the mode says to skip, so callers can
		/// tell a skip apart from a download. It then makes sure the local directory exists,
		/// settles renames for ftmSaveUnique and ftmReplaceIfNewer, opens the local stream
		/// according to Mode, streams the remote file into it and can restore the earlier file
		/// times.
		/// </summary>
		protected internal void InternalDownloadFile(string RemoteFileName, string LocalFileName, TSBFileTransferMode Mode, long RestartFrom, bool CalledWithinMultiFileOperation)
		{
			System.IO.Stream st = null;
			string pathLocal;
			int r;
			long ls;
			long lr;
			SBCustomFSAdapter.TElVFSEntryInformation info;
			SBCustomFSAdapter.TElCustomFileSystemAdapter fs;
			bool resolveExisingConf, Failure, fileCreated;
			long afterbytes;
			System.DateTime fileDatePreserved;
			System.DateTime fileDatePreserved1;
			System.DateTime fileDatePreserved2;
			object t;

			fileDatePreserved = System.DateTime.MinValue;
			fileDatePreserved1 = System.DateTime.MinValue;
			fileDatePreserved2 = System.DateTime.MinValue;
			
			bool fileOpenedSuccessfully;
			string fileNameToWrite;
			bool doContinue = false;
            bool fileNameChangeNeeded=false;

			fs = CurrentFSAdapter();

			FOpCriteriaNotMet = false;

			fileCreated = false;
			fileOpenedSuccessfully = false;

			// ftmCreateNew never touches an existing local file; the file is skipped.
			if (Mode == TSBFileTransferMode.ftmCreateNew && fs.FileExists(LocalFileName))
			{
				FOpCriteriaNotMet = true;
				return;
			}

			// ftmSkipIfExists skips only when both files exist and their sizes are equal. A local
			// file of 1024 bytes against a remote one of 1024 bytes is skipped; 1000 against 1024
			// is downloaded. A local entry that is not a file raises an error.
			if ((Mode == TSBFileTransferMode.ftmSkipIfExists) && fs.FileExists(LocalFileName) && FileExists(RemoteFileName))
			{
				info = new SBCustomFSAdapter.TElVFSEntryInformation();
				try
				{
					fs.GetEntryInformation(LocalFileName, info);
					if ((info.FileType == SBCustomFSAdapter.TSBFileType.ftFile))
					{
						ls = info.Size;
						lr = GetFileSize(RemoteFileName);
						if ((ls == lr))
						{
							FOpCriteriaNotMet = true;
							return;
						}
					}
					else
						throw new EElFTPSError(0x1c802, "Destination entry (\"%s\") exists and is not a file - can not override", LocalFileName);
				}
				finally
				{
					t = info;
					SBUtils.__Global.FreeAndNil(ref t);
					info = (SBCustomFSAdapter.TElVFSEntryInformation)t;
				}
			}

			// The parent directory of the full local path is created when it is missing. Outside a
			// multi-file operation, a failure here returns without downloading.
			pathLocal = fs.GetDirectoryName(fs.GetFullPath(LocalFileName));

			if (!fs.DirectoryExists(pathLocal))
			{
				resolveExisingConf = false;
				Failure = false;
				ConditionallyCreateLocalDirectory(pathLocal, fs, ref resolveExisingConf, ref Failure);
				if (resolveExisingConf)
					return;
				if (Failure)
				{
					if (CalledWithinMultiFileOperation)
						throw new EElFTPInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");
					else
						return;
				}
			}

			fileNameToWrite = LocalFileName;

			// For ftmSaveUnique on an existing file, the handler is asked for new names until one
			// does not exist or the handler sets fileNameChangeNeeded. An empty name ends the loop
			// and the download is skipped. With no handler the existing file is never overwritten.
			if (Mode == TSBFileTransferMode.ftmSaveUnique && fs.FileExists(fileNameToWrite))
			{
				doContinue = false;


				if (FOnFileNameChangeNeeded != null)
					do
					{
						FOnFileNameChangeNeeded(this, ref fileNameToWrite, ref fileNameChangeNeeded); 

                        if (fileNameToWrite == "")
						    break;

						if (!fs.FileExists(fileNameToWrite) || fileNameChangeNeeded)
							doContinue = true; 
					}
					while (!(doContinue));

				if (!doContinue)
					return;
			} else if (Mode == TSBFileTransferMode.ftmReplaceIfNewer && fs.FileExists(fileNameToWrite))
			{
				doContinue = false;


				if (FOnFileNameChangeNeeded != null)
					do
					{
						FOnFileNameChangeNeeded(this, ref fileNameToWrite, ref fileNameChangeNeeded);

                        if (fileNameToWrite == "")
						    break;
						
						if (!fs.FileExists(fileNameToWrite) || fileNameChangeNeeded)
							doContinue = true; 
					}
					while (!(doContinue));

                // With no handler, fileNameToWrite keeps LocalFileName and doContinue stays false,
                // so the method returns without moving or downloading.
                if (fileNameToWrite != "")
                {
                    if (LocalFileName != fileNameToWrite)
                    {
                        if (fileNameChangeNeeded && fs.FileExists(fileNameToWrite))
                        {
                            fs.FileDelete(fileNameToWrite);
                        }
                        fs.FileMove(LocalFileName, fileNameToWrite);
                    }
					fileNameToWrite = LocalFileName;
                }

				if (!doContinue)
					return;
			}

			// The old times are read before the file is rewritten and are restored only when this
			// read returned 0.
			if (fs.FileExists(fileNameToWrite) && FPreserveExistingFileTimes)
			{
				r = fs.FileGetTimes(fileNameToWrite, ref fileDatePreserved, ref fileDatePreserved1, ref fileDatePreserved2);
				if (r == 0)
				{
					fileOpenedSuccessfully = true;
				}
			}

            // A missing file, or any mode other than ftmAppend and ftmResume, opens with one code
            // and sets fileCreated. ftmAppend and ftmResume on an existing file open with another
            // code, so only the first branch's files can be deleted on failure.
            if ((Mode != TSBFileTransferMode.ftmAppend && Mode != TSBFileTransferMode.ftmResume) || !fs.FileExists(fileNameToWrite))
            {
                r = fs.GetFileStream(fileNameToWrite, 4, SBCustomFSAdapter.TSBFileShareMode.fsmRead, ref st);
                if (r != 0)
                    SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(fs, r, fileNameToWrite);
                fileCreated = true;
            }
            else if (Mode == TSBFileTransferMode.ftmAppend)
            {
                r = fs.GetFileStream(fileNameToWrite, 10, SBCustomFSAdapter.TSBFileShareMode.fsmRead, ref st);
                if (r != 0)
                    SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(fs, r, fileNameToWrite);
            } 
			else if (Mode == TSBFileTransferMode.ftmResume)
			{
				r = fs.GetFileStream(fileNameToWrite, 10, SBCustomFSAdapter.TSBFileShareMode.fsmRead, ref st);
				if (r != 0)
					SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(fs, r, fileNameToWrite);

				// Resume needs the local file to be at least RestartFrom bytes long: a 500-byte
				// local file with RestartFrom 1000 is closed and raises an error. A RestartFrom of
				// -1 skips the check.
				if ((RestartFrom != -1) && (fs.FileGetSize(st) < RestartFrom))
				{
					st.Close();
					t = st;
					SBUtils.__Global.FreeAndNil(ref t);
					st = (System.IO.Stream)t;

					throw new EElFTPSError(0x1c803, "Resume offset (%d) is too large", (int)RestartFrom);
				}
			}
			else
			{
				return;
			}

			// afterbytes starts at -1, so the deletion check below holds only when the stream
			// position was actually read as 0.
			afterbytes = -1;
			try
			{
				try
				{
					DownloadStream(RemoteFileName, st, Mode, RestartFrom);
				}
				finally
				{
					// The position is recorded before the stream is closed, because after Close it
					// can no longer be read.
					afterbytes = st.Position;
					st.Close();
					t = st;
					SBUtils.__Global.FreeAndNil(ref t);
					st = (System.IO.Stream)t;
				}
			}
			catch (Exception)
			{
				// A failed download deletes the local file only when this call opened it through
				// the first branch, FDeleteFailedDownloads is set and nothing was written. Partial
				// data is kept, and the original exception is always rethrown.
				if (fileCreated && FDeleteFailedDownloads && afterbytes == 0)
					fs.FileDelete(fileNameToWrite);
				throw;
			}

			if (fileOpenedSuccessfully)
			{
				// The earlier times are written back after a successful download; a nonzero result
				// raises an error.
				r = fs.FileSetTimes(fileNameToWrite, fileDatePreserved, fileDatePreserved1, fileDatePreserved2);
				if (r != 0)
					throw new EElFTPSError(0x1c805, r, "Failed to write file attributes due to error %d", r);
			}
		}

        /// <summary>
        /// These index-based accessors pass straight through to the TLS client FClient and are
        /// hidden from editor browsing.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GetCipherSuites(System.Int16 Index)
        {
            return FClient.get_CipherSuites(Index);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetCipherSuites(System.Int16 Index, bool Value)
        {
            this.FClient.set_CipherSuites(Index, Value);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Int32 GetCipherSuitePriority(System.Int16 Index)
        {
            return FClient.get_CipherSuitePriorities(Index);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetCipherSuitePriority(System.Int16 Index, Int32 Value)
        {
            this.FClient.set_CipherSuitePriorities(Index, Value);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GetCompressionAlgorithms(System.Int16 Index)
        {
            return FClient.get_CompressionAlgorithms(Index);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetCompressionAlgorithms(System.Int16 Index, bool Value)
        {
            this.FClient.set_CompressionAlgorithms(Index, Value);
        }

		/// <summary>
		/// Sets up the command socket with its DNS events and the TLS client with its events routed
		/// to this component's handlers, then assigns defaults: explicit SSL, port 21 on both FPort
		/// and FSocket.Port, and concurrent download only for files of at least 5 * 1024 * 1024 =
		/// 5242880 bytes.
		/// </summary>
		public TElSimpleFTPSClient() : base() 
		{
			FSocket = new SBSocket.TElSocket();
			FSocket.SocketType = 0;
			FSocket.OnDNSKeyNeeded += HandleDNSKeyNeeded;
			FSocket.OnDNSKeyValidate += HandleDNSKeyValidate;
			FSocket.OnDNSResolve += HandleDNSResolve;

			FDataSocket = null;
			FTransferType = 1;

			FProxySettings = new TElFTPProxySettings();
			FSocketSettings = new SBSocket.TElSocketSettings(FSocket);

			FClient = new TElSSLClient(null);
			FClient.OnError += HandleSecureClientError;
			
			FClient.OnSend += HandleSecureClientSend;
			FClient.OnReceive += HandleSecureClientReceive;
			FClient.OnData += HandleSecureClientData;
			FClient.OnOpenConnection += HandleSecureClientOpenConnection;
			FClient.OnCloseConnection += HandleSecureClientCloseConnection;
			FClient.OnCertificateValidate += HandleSecureClientCertificateValidate;
			FClient.OnCertificateNeededEx += HandleSecureClientCertificateNeededEx;
			FClient.OnCertificateStatus += new SBSSLClient.TSBCertificateStatusEvent(this.DoCertificateStatus);
			FClient.OnKeyNeeded += new SBSSLClient.TSBClientKeyNeededEvent(this.DoKeyNeeded);
			FClient.OnExtensionsReceived += new SBSSLCommon.TSBExtensionsReceivedEvent(this.DoExtensionsReceived);
			FClient.OnExtensionsPrepared += new SBSSLCommon.TSBExtensionsPreparedEvent(this.DoExtensionsPrepared);
			FClient.OnRenegotiationRequest += new SBSSLCommon.TSBRenegotiationRequestEvent(this.DoRenegotiationRequest);
			FClient.OnRemoteSign += new SBSSLCommon.TSBSSLRemoteSignEvent(this.DoRemoteSign);

            FClient.Versions = 28;

			FFTPState = 0;

			FSSLMode = SBSSLCommon.TSBSSLMode.sslmSSLExplicit;
			FState = 0;
			FUseSSL = true;
			FUseIPv6 = false;
			FFTPBufferSize = 32768;
			FFTPTextBufferSize = 2048;
			FFTPWriteBufferSize = 32768;
			FTransferTimeout = 20000;
			FSocketTimeout = 60000;
			FListenTimeout = 60000;
			FCtlPollInterval = 200;
			FPort = 21;
			FSocket.Port = 21;
			FUseSIZECmd = true;
			FUseFEATCmd = true;
			FModeZ = false;
			FModeZSupported = false;
			FZSendContextInitialized = false;
			FZReceiveContextInitialized = false;
			FModeZFinalize = false;
			FZCompressionLevel = 8;
			FAdjustPasvAddress = true;
			FUseSSLSessionResumption = false;
			// The local newline convention defaults to the CR LF byte pair.
			FLocalNewLineConvention = SBUtils.__Global.BytesOfString("\r\n");
			FConcurrentConnections = 1;
			FForceSingleConnection = false;
			FMinSizeForConcurrentDownload = 5L * 1024 * 1024;
			FOptions = 4;
			FIgnoreSSLCloseNotifyOnInput = false;
			FTransferKeepAliveInterval = 0;
			FParamQuoteChar = '"';
			FCmdSocketBinding = new SBSocket.TElClientSocketBinding();
			FDataSocketBinding = new SBSocket.TElClientSocketBinding();

			FUseSocks = false;
			FUseWebTunneling = false;

			FSocksPort = 1080;
			FSocksUserCode = SBStrUtils.__Global.EmptyString;
			FSocksPassword = SBStrUtils.__Global.EmptyString;
			FSocksVersion = (int)SBSocket.TSBSocksVersion.svSocks5;
			FSocksUseIPv6 = false;

			FWebTunnelPort = 3128;

			FProxyResult = 0;

			FUseProxySettingsForDataChannel = false;

			FTotalBytesSent = 0;
			FTotalBytesReceived = 0;
			FTotalDataBytesSent = 0;
			FTotalDataBytesReceived = 0;

            FAccountInfo = SBStrUtils.__Global.EmptyString;
            FPassword = SBStrUtils.__Global.EmptyString;
            FUsername = SBStrUtils.__Global.EmptyString;
			FAccountInfo = SBStrUtils.__Global.EmptyString;
			FAddress = SBStrUtils.__Global.EmptyString;
			FLastGotString = SBStrUtils.__Global.EmptyString;
			FPasvHost = SBStrUtils.__Global.EmptyString;

			FDefaultFSAdapter = new TElDiskFileSystemAdapter();
			FWebTunnelRequestHeaders = new TElStringList();
            FParamQuoteMode = TSBParamQuoteMode.pqmSilent;

            FPreserveExistingFileTimes = false;
            FCopyEmptyDirs = true;
            FDeleteFailedDownloads = false;

			// FZTextBuffer is sized from FFTPTextBufferSize, so this must come after that field is
			// set to 2048.
			SBUtils.__Global.SetLength(ref FZTextBuffer, FFTPTextBufferSize);
			FZTextBufferLen = 0;
		}
		
		/// <summary>
		/// CloseDataConnection runs first, while FClient and FSocket still exist. Each object is
		/// freed through the object temporary t and cast back, which leaves every field null;
		/// base.Destroy runs last.
		/// </summary>
		public override void Destroy()
		{
			Object t;
			CloseDataConnection();
			t = FClient;
			SBUtils.__Global.FreeAndNil(ref t);
			FClient = (SBSSLClient.TElSSLClient)t;
			t = FSocket;
    		SBUtils.__Global.FreeAndNil(ref t);
			FSocket = (SBSocket.TElSocket)t;
			t = FSocketSettings;
            SBUtils.__Global.FreeAndNil(ref t);
			FSocketSettings = (SBSocket.TElSocketSettings)t;

			SBUtils.__Global.ReleaseArray(ref FZTextBuffer);
			SBUtils.__Global.ReleaseString(ref FPassword);
			SBUtils.__Global.ReleaseString(ref FUsername);
			SBUtils.__Global.ReleaseString(ref FAccountInfo);
			t = FProxySettings;
			SBUtils.__Global.FreeAndNil(ref t);
			FProxySettings = (TElFTPProxySettings)t;
			t = FCmdSocketBinding;
			SBUtils.__Global.FreeAndNil(ref t);
			FCmdSocketBinding = (SBSocket.TElClientSocketBinding)t;
			t = FDataSocketBinding;
			SBUtils.__Global.FreeAndNil(ref t);
			FDataSocketBinding = (SBSocket.TElClientSocketBinding)t;
			SBUtils.__Global.ReleaseString(ref FAddress);
			SBUtils.__Global.ReleaseString(ref FLastGotString);
			SBUtils.__Global.ReleaseString(ref FPasvHost);
			t = FRecvStream;
			SBUtils.__Global.FreeAndNil(ref t);
			FRecvStream = (System.IO.Stream)t;
			SBUtils.__Global.ReleaseArray(ref FRecvBufferC);
			SBUtils.__Global.ReleaseArray(ref FRecvBufferD);
  			SBUtils.__Global.SetLength(ref FAsyncCodes, 0);
			FAsyncCodes = null;
			SBUtils.__Global.ReleaseArray(ref FInBuffer);

			SBUtils.__Global.ReleaseArray(ref FZlibSpool);

			SBUtils.__Global.ReleaseArray(ref FLocalNewLineConvention);

			SBUtils.__Global.ReleaseString(ref FRemoteCharset);
			t = FRemoteEncodingToLocal;
			SBUtils.__Global.FreeAndNil(ref t);
			FRemoteEncodingToLocal = (SBChSConv.TPlConverter)t;
			t = FRemoteEncodingFromLocal;
			SBUtils.__Global.FreeAndNil(ref t);
			FRemoteEncodingFromLocal = (SBChSConv.TPlConverter)t;
			t = FTransferManager;
			SBUtils.__Global.FreeAndNil(ref t);
			FTransferManager = (TElFTPSTransferManager)t;
            
			SBUtils.__Global.ReleaseString(ref FSocksPassword);
			SBUtils.__Global.ReleaseString(ref FSocksServer);
			SBUtils.__Global.ReleaseString(ref FSocksUserCode);
						
			SBUtils.__Global.ReleaseString(ref FWebTunnelAddress);
			SBUtils.__Global.ReleaseString(ref FWebTunnelPassword);
			SBUtils.__Global.ReleaseString(ref FWebTunnelUserId);
			t = FWebTunnelRequestHeaders;
			SBUtils.__Global.FreeAndNil(ref t);
			FWebTunnelRequestHeaders = (TElStringList)t;
            
			t = FDefaultFSAdapter;
			SBUtils.__Global.FreeAndNil(ref t);
			FDefaultFSAdapter = (SBCustomFSAdapter.TElCustomFileSystemAdapter)t;
			t = FFileSystemAdapter;
			SBUtils.__Global.FreeAndNil(ref t);
			FFileSystemAdapter = (SBCustomFSAdapter.TElCustomFileSystemAdapter)t;

			t = FCreatedPaths;
			SBUtils.__Global.FreeAndNil(ref t);
			FCreatedPaths = (TElStringList)t;

			base.Destroy();
		}
		
        /// <summary>
        /// Tries the Unix format first and the Windows format only when Unix parsing fails. A line
        /// that neither parser accepts but that starts with "total", such as "total 48", becomes a
        /// placeholder with EntryFormat, FileType and FileSize set to 0 and the raw line kept. Any
        /// other line throws EElFTPSError.
        /// </summary>
        public static void ParseFileListEntry(String Entry, ref TSBFTPFileInfo FileInfo)
        {
            bool UnixParse, WindowsParse;

            UnixParse = SBSimpleFTPS.__Global.ParseUnixFileListEntry(Entry, ref FileInfo);

            if (!UnixParse)
                WindowsParse = SBSimpleFTPS.__Global.ParseWindowsFileListEntry(Entry, ref FileInfo);
            else
                WindowsParse = false;

            if ((!UnixParse) && (!WindowsParse))
            {
                if (SBStrUtils.__Global.StringIndexOf(Entry, "total") == 0)
                {
                    FileInfo.EntryFormat = 0;
                    FileInfo.FileType = 0;
                    FileInfo.FileSize = 0;
                    FileInfo.RawData = Entry;
                }

                else
                    throw new EElFTPSError("Failed to parse file listing entry (unsupported listing format?)");
            }
        }

        /// <summary>
        /// A null FileInfo does nothing. FOnBeforeParseFileListEntry may fill FileInfo itself and
        /// set Handled to skip the built-in parsing. Otherwise the line is parsed into a temporary
        /// record and copied with Assign, and the static parser's exception for an unknown format
        /// passes through to the caller.
        /// </summary>
        public void ParseFileListEntry(String Entry, TElFTPFileInfo FileInfo)
        {
			TSBFTPFileInfo nfo = new TSBFTPFileInfo();
			
			if (FileInfo != null)
			{
				bool Handled = false;
				if (FOnBeforeParseFileListEntry != null)
				{
					FOnBeforeParseFileListEntry(this, Entry, FileInfo, ref Handled);
				}

				if (!Handled)
				{
					ParseFileListEntry(Entry, ref nfo);
					FileInfo.Assign(nfo);
				}
			}
        }
	}
	
	#endregion
}
