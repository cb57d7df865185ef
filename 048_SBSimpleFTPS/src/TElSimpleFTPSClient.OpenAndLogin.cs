/*
 * Lists remote directories and connects and logs in an FTP/FTPS client. The listing methods send
 * LIST or MLSD over a data transfer and parse each returned line into a TElFTPFileInfo. They then
 * filter entries by type and by a mask that is either an expression, a regular expression or
 * "|"-separated filename masks. Open runs a licence check and calls InternalOpen, which resets
 * per-session state and connects. Login then reads the server greeting, can switch the command
 * channel to TLS through EstablishSSLSession, and sends proxy-specific USER/PASS sequences. It
 * finishes with PBSZ/PROT, FEAT and MODE Z. FFTPState moves from 0 to 1 after connecting and to 2
 * after Login succeeds.
 */
using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;

using SBUtils;
using SBTypes;
using SBSSLClient;
using SBSSLCommon;
using SBX509;
using SBStringList;
using SBStrUtils;
using SBRandom;

namespace SBSimpleFTPS
{
	public partial class TElSimpleFTPSClient : TSBComponentBase
	{
		/// <summary>
		/// Adds a parsed TElFTPFileInfo to ResultList for each LIST line that parses and that the
		/// event handler does not reject. Each added object belongs to the caller's list from then
		/// on.
		/// </summary>
		public void GetFileList(string Parameters, System.Collections.ArrayList ResultList)
		{
			string cmd;
			SBStringList.TElStringList lines;
			TElFTPFileInfo fileInfo = null;
			
			// With an empty Parameters the bare LIST command is sent, so the server lists its
			// current directory.
			if (!SBStrUtils.__Global.StringIsEmpty(Parameters))
				cmd = "LIST " + Parameters;
			else
				cmd = "LIST";
			
			lines = new SBStringList.TElStringList();
			try
			{
				// The whole listing is read into lines before any parsing starts. A parse failure
				// therefore cannot interrupt the data transfer.
				this.ExecuteCommandWithDataTransfer(cmd, SBSimpleFTPS.__Global.ListAccCodes, SBSimpleFTPS.__Global.TransAccCodes, false, lines);
				bool accept;
				for (int i = 0; i < lines.Count; i++)
				{
					try
					{
						// A fresh object is made for each line, so entries already added to
						// ResultList are never changed by later iterations.
						fileInfo = new TElFTPFileInfo();
						this.ParseFileListEntry(lines.get_Strings(i), fileInfo);
						accept = true;
						// The handler sees the raw line and the parsed object and can set accept
						// to false to drop the entry. It can also adjust fileInfo before it is
						// stored.
						if (FOnAfterParseFileListEntry != null)
							FOnAfterParseFileListEntry(this, lines.get_Strings(i), fileInfo, ref accept);
						
						if (accept)
							ResultList.Add(fileInfo);
					}
					catch (System.Exception e)
					{
						// When DefaultExceptionHandler returns true the exception propagates and
						// ends the listing. Otherwise only this line is skipped and the loop goes
						// on with the next one.
						if (SBUtils.__Global.DefaultExceptionHandler(e))
							throw;
						
						// FreeAndNil takes a ref object, so the typed variable goes through an
						// object local and the nulled value is copied back.
						object _fileInfo = fileInfo;
						SBUtils.__Global.FreeAndNil(ref _fileInfo);
						fileInfo = (TElFTPFileInfo)_fileInfo;
					}
				}
			}

			finally
			{
				// Runs on success and on failure, so the line buffer is released even when an
				// exception propagates from the loop.
				object _lines = lines;
				SBUtils.__Global.FreeAndNil(ref _lines);
				lines = (SBStringList.TElStringList)_lines;
			}
		}

		/// <summary>
		/// Lists Path, or the current directory when Path is null or empty, into Listing after
		/// filtering by type and Mask. Only kept entries are added; rejected ones are freed.
		/// </summary>
		public void ListDirectory(string Path, System.Collections.ArrayList Listing, string Mask, bool CaseSensitive, bool IncludeFiles, bool IncludeDirectories)
		{
			string bakDir, cmdString = null;

			bool requireFilter, r; 
			SBStringList.TElStringList filters = null;
			SBStringList.TElStringTokenizer tokenizer = null;
			SBStringList.TElStringList files;
			string maskRegex = null;
			System.Text.RegularExpressions.Regex maskRegExpr = null;
			string expression = "";
			SBExprEval.TElBuiltinExpressionEvaluator exprEval = null;
			TElFTPFileInfo fileInfo = null;
			bakDir = "";
			// A non-empty Path means changing into it first and changing back to the saved
			// directory in the outer finally. The caller's working directory is therefore
			// unchanged afterwards.
			requireFilter = (Path != null) && (Path.Length > 0);
			if (requireFilter)
				bakDir = this.GetCurrentDir();
			try
			{
				if (requireFilter)
					this.Cwd(Path);
				
				// MLSD is used when the server supports the MLST extension. The parser chosen per
				// line below must follow the same flag.
				if (this.ExtMLSTSupported)
					cmdString = "MLSD";
				else
					cmdString = "LIST";
				
				// Mask has three forms, chosen by a case-insensitive prefix. For example,
				// "expr:FileSize > 0" keeps "FileSize > 0", since 5 characters are cut. "regex:^a"
				// keeps "^a", since 6 are cut. "*.txt|*.log" becomes two filename masks.
				if (SBStrUtils.__Global.StringStartsWith(Mask, "expr:", true))
				{
					expression = SBStrUtils.__Global.StringSubstring(Mask, 5, Mask.Length - 5);
					exprEval = new SBExprEval.TElBuiltinExpressionEvaluator();
					exprEval.Expression = expression;
				}
				else if (SBStrUtils.__Global.StringStartsWith(Mask, "regex:", true))
				{
					maskRegex = SBStrUtils.__Global.StringSubstring(Mask, 6, Mask.Length - 6);
					// An invalid pattern throws here, before any listing is requested. The outer
					// finally still restores the directory.
					maskRegExpr = new System.Text.RegularExpressions.Regex(maskRegex);
					filters = null;
					tokenizer = null;
				}
				else
				{
					maskRegex = SBStrUtils.__Global.EmptyString;
					tokenizer = new SBStringList.TElStringTokenizer();
					tokenizer.Delimiters = "|";
					tokenizer.SourceString = Mask;
					// The tokenizer splits Mask on "|". Each piece is tried as a separate mask
					// below.
					filters = tokenizer.GetAll();
				}
				
				try
				{
					files = new SBStringList.TElStringList();
					try
					{
						this.ExecuteCommandWithDataTransfer(cmdString, SBSimpleFTPS.__Global.ListAccCodes, SBSimpleFTPS.__Global.TransAccCodes, false, files);
						for (int i = 0; i < files.Count; i++)
						{
							try
							{
								fileInfo = new TElFTPFileInfo();
								if (this.ExtMLSTSupported)
									ParseMLSDEntry(files.get_Strings(i), fileInfo);
								else
									this.ParseFileListEntry(files.get_Strings(i), fileInfo);
								
								// Type 1 passes only when IncludeDirectories is set, and types 2
								// and 3 only when IncludeFiles is set. Any other type is rejected
								// before the mask is consulted.
								if (((fileInfo.FileType == 2 || fileInfo.FileType == 3) && IncludeFiles) || (fileInfo.FileType == 1 && IncludeDirectories))
								{
									// An expression takes precedence over a regex, and a regex
									// over plain masks. Only the mode set up from Mask has
									// non-empty state here.
									if (!SBStrUtils.__Global.StringIsEmpty(expression))
									{
										// Variables are cleared and refilled per entry, so one
										// entry's values never leak into the next evaluation.
										// FileCTime and FileMTime both come from FileDate, and the
										// result must be a bool or the cast throws.
										exprEval.Variables.Clear();
										exprEval.Variables.Add("CurrentTime", SBUtils.__Global.UTCNow());
										exprEval.Variables.Add("FileName", fileInfo.Name);
										exprEval.Variables.Add("FileSize", fileInfo.Size);
										exprEval.Variables.Add("FileCTime", fileInfo.FileDate);
										exprEval.Variables.Add("FileMTime", fileInfo.FileDate);
										r = (bool)exprEval.ResultValue;
									}
									else if (!SBStrUtils.__Global.StringIsEmpty(maskRegex))
										r = maskRegExpr.IsMatch(fileInfo.Name);
									else
									{
										r = false;
										// The entry is kept when any mask matches; the loop stops
										// at the first match. An empty filter list keeps nothing.
										for (int j = 0; j < filters.Count; j++)
										{
											if (SBStrUtils.__Global.FilenameMatchesMask(fileInfo.Name, filters.get_Strings(j), CaseSensitive))
											{
												r = true;
												break;
											}
										}
									}
								}
								else
									r = false;
								
								// A kept object goes to the caller's Listing; a rejected one is
								// freed at once.
								if (r)
									Listing.Add(fileInfo);
								else
								{
									object fileInfo1 = fileInfo;
									SBUtils.__Global.FreeAndNil(ref fileInfo1);
									fileInfo = (TElFTPFileInfo)fileInfo1;
								}
							}
							catch (System.Exception e)
							{
								// As in GetFileList, a swallowed exception drops only the current
								// entry.
								if (SBUtils.__Global.DefaultExceptionHandler(e))
									throw;
								
								object fileInfo1 = fileInfo;
								SBUtils.__Global.FreeAndNil(ref fileInfo1);
								fileInfo = (TElFTPFileInfo)fileInfo1;
							}
						}
					}
					finally
					{
						object _files = files;
						SBUtils.__Global.FreeAndNil(ref _files);
						files = (SBStringList.TElStringList)_files;
					}
				}
				finally
				{
					// Releases whatever the chosen mask mode created, before the outer finally
					// changes the directory back.
					object _maskRegExpr = maskRegExpr;
					SBUtils.__Global.FreeAndNil(ref _maskRegExpr);
					maskRegExpr = (System.Text.RegularExpressions.Regex)_maskRegExpr;
					object _tokenizer = tokenizer;
					SBUtils.__Global.FreeAndNil(ref _tokenizer);
					tokenizer = (SBStringList.TElStringTokenizer)_tokenizer;
					object _filters = filters;
					SBUtils.__Global.FreeAndNil(ref _filters);
					filters = (SBStringList.TElStringList)_filters;
					object _exprEval = exprEval;
					SBUtils.__Global.FreeAndNil(ref _exprEval);
					exprEval = (SBExprEval.TElBuiltinExpressionEvaluator)_exprEval;
					SBUtils.__Global.ReleaseString(ref maskRegex);
					SBUtils.__Global.ReleaseString(ref expression);
				}
			}

			finally
			{
				// A failure while restoring the directory is filtered by DefaultExceptionHandler,
				// so it can be swallowed instead of hiding an earlier exception.
				if (requireFilter)
				{
					try
					{
						this.Cwd(bakDir);
					}
					catch (System.Exception e)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(e))
							throw;
					}
				}
				
				SBUtils.__Global.ReleaseString(ref bakDir);
				SBUtils.__Global.ReleaseString(ref cmdString);
			}
		}

		/// <summary>
		/// Behaves like the non-recursive overload, but also sets each entry's Path. When Recursive
		/// is set, it descends into subdirectories and appends their matches to the same Listing.
		/// </summary>
		public void ListDirectory(string Path, System.Collections.ArrayList Listing, string Mask, bool CaseSensitive, bool IncludeFiles, bool IncludeDirectories, bool Recursive)
		{
			string bakDir, cmdString = null;

			bool requireFilter, r; 
			SBStringList.TElStringList filters = null;
			SBStringList.TElStringTokenizer tokenizer = null;
			SBStringList.TElStringList files;
			string curPath, maskRegex = null;
			System.Text.RegularExpressions.Regex maskRegExpr = null;
			string expression = "";
			SBExprEval.TElBuiltinExpressionEvaluator exprEval = null;
			TElFTPFileInfo fileInfo = null;
			bakDir = "";
			requireFilter = (Path != null) && (Path.Length > 0);
			if (requireFilter)
				bakDir = this.GetCurrentDir();
			try
			{
				if (requireFilter)
					this.Cwd(Path);
				
				if (this.ExtMLSTSupported)
					cmdString = "MLSD";
				else
					cmdString = "LIST";
				
				if (SBStrUtils.__Global.StringStartsWith(Mask, "expr:", true))
				{
					expression = SBStrUtils.__Global.StringSubstring(Mask, 5, Mask.Length - 5);
					exprEval = new SBExprEval.TElBuiltinExpressionEvaluator();
					exprEval.Expression = expression;
				}
				else if (SBStrUtils.__Global.StringStartsWith(Mask, "regex:", true))
				{
					maskRegex = SBStrUtils.__Global.StringSubstring(Mask, 6, Mask.Length - 6);
					maskRegExpr = new System.Text.RegularExpressions.Regex(maskRegex);
					filters = null;
					tokenizer = null;
				}
				else
				{
					maskRegex = SBStrUtils.__Global.EmptyString;
					tokenizer = new SBStringList.TElStringTokenizer();
					tokenizer.Delimiters = "|";
					tokenizer.SourceString = Mask;
					filters = tokenizer.GetAll();
				}
				
				try
				{
					files = new SBStringList.TElStringList();
					try
					{
						this.ExecuteCommandWithDataTransfer(cmdString, SBSimpleFTPS.__Global.ListAccCodes, SBSimpleFTPS.__Global.TransAccCodes, false, files);
						for (int i = 0; i < files.Count; i++)
						{
							try
							{
								fileInfo = new TElFTPFileInfo();
								if (this.ExtMLSTSupported)
									ParseMLSDEntry(files.get_Strings(i), fileInfo);
								else
									this.ParseFileListEntry(files.get_Strings(i), fileInfo);
								
								// Path gets a trailing slash unless it is "/". For example, Path
								// "/pub" gives "/pub/" and Path "/" stays "/". A null or empty
								// Path gives "/".
								fileInfo.Path = Path;
								if (Path != "/")
									fileInfo.Path = fileInfo.Path + "/";
								
								// "." and ".." are skipped so the recursion cannot loop back to
								// the same or parent directory. Children are listed before the
								// directory's own entry is filtered, so nested matches appear in
								// Listing ahead of it.
								if (Recursive && fileInfo.FileType == 1 && fileInfo.Name != "." && fileInfo.Name != "..")
								{
									curPath = fileInfo.Path + fileInfo.Name;
									// The outer listing is already buffered in files, so the
									// nested call can run its own transfer. It changes into
									// curPath and restores the directory itself; for example
									// "/pub/" plus "docs" gives "/pub/docs".
									this.ListDirectory(curPath, Listing, Mask, CaseSensitive, IncludeFiles, IncludeDirectories, Recursive);
								}
								
								if (((fileInfo.FileType == 2 || fileInfo.FileType == 3) && IncludeFiles) || (fileInfo.FileType == 1 && IncludeDirectories))
								{
									if (!SBStrUtils.__Global.StringIsEmpty(expression))
									{
										exprEval.Variables.Clear();
										exprEval.Variables.Add("CurrentTime", SBUtils.__Global.UTCNow());
										exprEval.Variables.Add("FileName", fileInfo.Name);
										exprEval.Variables.Add("FileSize", fileInfo.Size);
										exprEval.Variables.Add("FileCTime", fileInfo.FileDate);
										exprEval.Variables.Add("FileMTime", fileInfo.FileDate);
										r = (bool)exprEval.ResultValue;
									}
									else if (!SBStrUtils.__Global.StringIsEmpty(maskRegex))
										r = maskRegExpr.IsMatch(fileInfo.Name);
									else
									{
										r = false;
										for (int j = 0; j < filters.Count; j++)
										{
											if (SBStrUtils.__Global.FilenameMatchesMask(fileInfo.Name, filters.get_Strings(j), CaseSensitive))
											{
												r = true;
												break;
											}
										}
									}
								}
								else
									r = false;
								
								// As in the other overload, kept entries go to Listing and
								// rejected ones are freed.
								if (r)
									Listing.Add(fileInfo);
								else
								{
									object fileInfo1 = fileInfo;
									SBUtils.__Global.FreeAndNil(ref fileInfo1);
									fileInfo = (TElFTPFileInfo)fileInfo1;
								}
							}
							catch (System.Exception e)
							{
								if (SBUtils.__Global.DefaultExceptionHandler(e))
									throw;
								
								object fileInfo1 = fileInfo;
								SBUtils.__Global.FreeAndNil(ref fileInfo1);
								fileInfo = (TElFTPFileInfo)fileInfo1;
							}
						}
					}
					finally
					{
						object _files = files;
						SBUtils.__Global.FreeAndNil(ref _files);
						files = (SBStringList.TElStringList)_files;
					}
				}
				finally
				{
					object _maskRegExpr = maskRegExpr;
					SBUtils.__Global.FreeAndNil(ref _maskRegExpr);
					maskRegExpr = (System.Text.RegularExpressions.Regex)_maskRegExpr;
					object _tokenizer = tokenizer;
					SBUtils.__Global.FreeAndNil(ref _tokenizer);
					tokenizer = (SBStringList.TElStringTokenizer)_tokenizer;
					object _filters = filters;
					SBUtils.__Global.FreeAndNil(ref _filters);
					filters = (SBStringList.TElStringList)_filters;
					object _exprEval = exprEval;
					SBUtils.__Global.FreeAndNil(ref _exprEval);
					exprEval = (SBExprEval.TElBuiltinExpressionEvaluator)_exprEval;
					SBUtils.__Global.ReleaseString(ref maskRegex);
					SBUtils.__Global.ReleaseString(ref expression);
				}
			}

			finally
			{
				if (requireFilter)
				{
					try
					{
						this.Cwd(bakDir);
					}
					catch (System.Exception e)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(e))
							throw;
					}
				}
				
				SBUtils.__Global.ReleaseString(ref bakDir);
				SBUtils.__Global.ReleaseString(ref cmdString);
			}
		}

		/// <summary>
		/// Runs the licence checks, then InternalOpen. It throws EElLicenseError when neither of
		/// the two checked packages is included.
		/// </summary>
		public void Open()
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if ((!SBUtils.__Global.SwSPackageIncluded(9) && (!SBUtils.__Global.SwSPackageIncluded(10))))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			InternalOpen();
		}

		/// <summary>Open past its licence check: connects to the server.</summary>
		internal void InternalOpen()
		{
			SBRandom.__Global.SBRndSeed(SBUtils.__Global.EmptyArray());
			// Resets session state and buffers so a client that is opened again starts with
			// nothing from its previous connection.
			FFTPState = 0;
			FLastGotString = "";
			FState = 0;
			SBUtils.__Global.SetLength(ref FInBuffer, 0);
			SBUtils.__Global.SetLength(ref FRecvBufferC, 0);
			SBUtils.__Global.SetLength(ref FRecvBufferD, 0);
			FErrorOccuredC = false;
			FErrorOccuredD = false;
			FEODOccuredD = false;
			// Every server extension flag starts false and is set again only by what the new
			// server reports. A stale flag would otherwise pick MLSD or other extension commands
			// for a server without them.
			FExtMLSTSupported = false;
			FExtMDTMSupported = false;
			FExtMFMTSupported = false;
			FExtSIZESupported = false;
			FExtRESTSupported = false;
			FExtXCRCSupported = false;
			FExtXMD5Supported = false;
			FExtXSHA1Supported = false;
			FExtOPTSUTF8Supported = false;
			FExtHOSTSupported = false;
			FModeZSupported = false;
			// If the connection fails, the exception leaves FActive unchanged and FFTPState at 0.
			this.ConnectViaProxy();
			FActive = true;
			FFTPState = 1;
			// The traffic totals are zeroed only after ConnectViaProxy returns, so they count from
			// that point.
			FTotalBytesSent = 0;
			FTotalBytesReceived = 0;
			FTotalDataBytesSent = 0;
			FTotalDataBytesReceived = 0;
		}

		public void InternalValidate(ref SBX509.TSBCertificateValidity Validity, ref int Reason)
		{
			// Forwards certificate validation to the TLS client object, which updates Validity and
			// Reason in place.
			FClient.InternalValidate(ref Validity, ref Reason);
		}

		/// <summary>
		/// Sends AUTH on the plain command channel, then runs the TLS handshake over it. It sets
		/// FState to 1 on success and throws on refusal, error or timeout.
		/// </summary>
		public void EstablishSSLSession()
		{
			bool isSSLAccepted = false;
			if (FAuthCmd == 0)
			{
				// With FAuthCmd 0 the four AUTH parameters are tried in order. A success ends the
				// loop.
				for (int i = 0; i <= 3; i++)
				{
					try
					{
						this.SendCmd("AUTH " + SBSimpleFTPS.__Global.AuthCmdParams[i], SBSimpleFTPS.__Global.AuthAccCodes);
						isSSLAccepted = true;
					}
					catch (EElFTPSError e)
					{
						// A reply code of 500 or above moves on to the next parameter. A lower
						// code breaks out with isSSLAccepted still false, which leads to the error
						// thrown below.
						if (e.ErrorCode >= 500)
							continue;
					}
					break;
				}
			}
			else
			{
				try
				{
					// A non-zero FAuthCmd picks one parameter, 1-based. For example, FAuthCmd 2
					// sends AuthCmdParams[1] and nothing else is tried.
					this.SendCmd("AUTH " + SBSimpleFTPS.__Global.AuthCmdParams[FAuthCmd - 1], SBSimpleFTPS.__Global.AuthAccCodes);
					isSSLAccepted = true;
				}
				catch (System.Exception e)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(e))
						throw;
				}
			}
			
			if (!isSSLAccepted)
				throw new EElFTPSError("Error occured while enabling SSL/TLS on command channel");
			
			// The error flag is cleared before Open so a stale error from earlier cannot end the
			// wait loop at once.
			FErrorOccuredC = false;
			FClient.Open();
			bool timeout = false;
			uint tc = SBUtils.__Global.GetTickCount();
			// The handshake is driven by calling DataAvailable repeatedly until the client becomes
			// active or reports an error.
			while (!FClient.Active && !FErrorOccuredC)
			{
				// A TransferTimeout of 0 or less means no limit. Otherwise the wait ends once the
				// tick difference reaches TransferTimeout, in the units GetTickCount returns.
				if ((this.TransferTimeout > 0) && (SBUtils.__Global.TickDiff(tc, SBUtils.__Global.GetTickCount()) >= (uint)this.TransferTimeout))
				{
					timeout = true;
					break;
				}
				FClient.DataAvailable();
			}
			
			// FState records whether the command channel is now under TLS. On failure it is set
			// back to 0 before throwing, with a separate error code for timeout.
			if (FClient.Active)
				FState = 1;
			else
			{
				FState = 0;
				if (timeout)
					throw new EElFTPSError(73730, "Timeout occured while enabling SSL/TLS on command channel");
				throw new EElFTPSError(75782, "Error occured while enabling SSL/TLS on command channel");
			}
		}

		/// <summary>
		/// Reads the greeting and authenticates. It returns the greeting text, which is the reply
		/// received before any later command is sent.
		/// </summary>
		public string Login()
		{
			string ftpHost;
			bool r1, r2;
			// A 120 reply is followed by another reply, so a second one is read. Anything other
			// than 220 at that point fails the login.
			short reply = this.GetReply(true);
			if (reply == 120)
				reply = this.GetReply(true);
			
			if (reply != 220)
				throw new EElFTPSUnacceptedReplyError(115713, reply, "Unaccepted server reply code %d", reply);
			
			short tmpResult;
			string sTime = this.LastReceivedReply;
			// In explicit mode TLS is set up before HOST and the credentials, so these are not
			// sent in plain text.
			if (FUseSSL && (FSSLMode == SBSSLCommon.TSBSSLMode.sslmSSLExplicit))
				EstablishSSLSession();
			
			if (FExtHOSTSupported)
			{
				string virtualHost = FVHostName;
				if (!SBStrUtils.__Global.StringIsEmpty(virtualHost))
					this.SendCmd("HOST " + QuoteParams(virtualHost), SBSimpleFTPS.__Global.OKAccCodes);
			}
			
			// The port is added only when it differs from 21. For example, port 2121 gives Address
			// followed by ":2121".
			if (FPort != 21)
				ftpHost = this.Address + ":" + SBStrUtils.__Global.IntToStr(FPort);
			else
				ftpHost = this.Address;
			
			// tmpResult keeps the reply to the last PASS sent, or 0 if no PASS was sent. The ACCT
			// step below reads it.
			tmpResult = 0;
			switch (this.ProxySettings.ProxyType)
			{
				case 0: // No proxy 
					// A 230 reply to USER means no password is needed, so PASS is sent only after
					// 331.
					if (this.SendCmd("USER " + FUsername, new short[]{230, 331}) == 331)
						tmpResult = this.SendCmd("PASS " + FPassword, new short[]{230, 332});
					break;
				case 1: // USER fwuser and PASS fwpassword, then USER ftpuser@ftpserver and PASS ftppassword
				{
					string proxyUserName = this.ProxySettings.Username;
					if ((proxyUserName != null ? proxyUserName.Length : 0) > 0)
					{
						if (this.SendCmd("USER " + this.ProxySettings.Username, new short[]{230, 331}) == 331)
							tmpResult = this.SendCmd("PASS " + this.ProxySettings.Password, new short[]{230, 332});
					}
					
					if (this.SendCmd("USER " + FUsername + "@" + ftpHost, new short[]{230, 331}) == 331)
						tmpResult = this.SendCmd("PASS " + FPassword, new short[]{230, 332});
					break;
				}
				case 2: // SITE proxy: USER fwuser and PASS fwpassword, then SITE ftpserver, then USER ftpuser and PASS ftppassword
				{
					string proxyUserName = this.ProxySettings.Username;
					if ((proxyUserName != null ? proxyUserName.Length : 0) > 0)
					{
						if (this.SendCmd("USER " + this.ProxySettings.Username, new short[]{230, 331}) == 331)
							tmpResult = this.SendCmd("PASS " + this.ProxySettings.Password, new short[]{230, 332});
					}
					
					// The SITE and OPEN steps accept only a 220 reply.
					this.SendCmd("SITE " + ftpHost, new short[]{220});
					if (this.SendCmd("USER " + FUsername, new short[]{230, 331}) == 331)
						tmpResult = this.SendCmd("PASS " + FPassword, new short[]{230, 332});
					break;
				}
				case 3: // OPEN proxy: USER fwuser then PASS fwpassword then OPEN ftpserver then USER ftpuser and PASS ftppassword
				{
					string proxyUserName = this.ProxySettings.Username;
					if ((proxyUserName != null ? proxyUserName.Length : 0) > 0)
					{
						if (this.SendCmd("USER " + this.ProxySettings.Username, new short[]{230, 331}) == 331)
							tmpResult = this.SendCmd("PASS " + this.ProxySettings.Password, new short[]{230, 332});
					}
					
					this.SendCmd("OPEN " + ftpHost, new short[]{220});
					if (this.SendCmd("USER " + FUsername, new short[]{230, 331}) == 331)
						tmpResult = this.SendCmd("PASS " + FPassword, new short[]{230, 332});
					break;
				}
				case 4: // Name aggregation: USER ftpuser@fwuser@ftpserver and PASS ftppassword@fwpassword
				{
					// The target user, proxy user and host go in one USER command. The proxy
					// password is appended to PASS only when it is non-empty.
					if (this.SendCmd("USER " + FUsername + "@" + this.ProxySettings.Username + "@" + ftpHost, new short[]{230, 331}) == 331)
					{
						string proxyPassword = this.ProxySettings.Password;
						if ((proxyPassword != null ? proxyPassword.Length : 0) > 0)
							tmpResult = this.SendCmd("PASS " + FPassword + "@" + this.ProxySettings.Password, new short[]{230, 332});
						else
							tmpResult = this.SendCmd("PASS " + FPassword, new short[]{230, 332});
					}
					break;
				}
				case 5: // USER fwuser and PASS fwpassword, then USER ftpuser and PASS ftppassword
				{
					string proxyUserName = this.ProxySettings.Username;
					if ((proxyUserName != null ? proxyUserName.Length : 0) > 0)
					{
						if (this.SendCmd("USER " + this.ProxySettings.Username, new short[]{230, 331}) == 331)
							tmpResult = this.SendCmd("PASS " + this.ProxySettings.Password, new short[]{230, 332});
					}
					
					if (this.SendCmd("USER " + FUsername, new short[]{230, 331}) == 331)
						tmpResult = this.SendCmd("PASS " + FPassword, new short[]{230, 332});
					break;
				}
				// An unknown proxy type sends no login commands at all.
				default:
					break;
			}
			
			bool containsAccountInfo;
			// ACCT is sent only when the last PASS returned 332 and account information is set.
			containsAccountInfo = (tmpResult == 332) && ((FAccountInfo != null ? FAccountInfo.Length : 0) > 0);
			if (containsAccountInfo)
				this.SendCmd("ACCT " + FAccountInfo, SBSimpleFTPS.__Global.AcctAccCodes);
			
			if (FUseSSL)
			{
				// PBSZ and PROT are both attempted. TrySendSecurityCommand reports success as a
				// bool, and the results are combined below.
				r1 = TrySendSecurityCommand("PBSZ 0", SBSimpleFTPS.__Global.PbszAccCodes);
				if (FEncryptDataChannel)
					r2 = TrySendSecurityCommand("PROT P", SBSimpleFTPS.__Global.OKAccCodes);
				else
					r2 = TrySendSecurityCommand("PROT C", SBSimpleFTPS.__Global.OKAccCodes);
				
				// Only a failed PROT P with encryption requested throws. It does not throw when
				// both commands failed and bit 4 of Options is set. For example, PBSZ failing,
				// PROT P failing and bit 4 set gives r2 = true, so no exception.
				if ((!r1 && !r2) && (Options & 4) == 4)
					r2 = FEncryptDataChannel;
				else if (!r2)
					r2 = false;
				else
					r2 = FEncryptDataChannel;
				
				if (r2 != FEncryptDataChannel)
					throw new EElFTPSError("Server does not support requested data channel protection mode");
			}
			
			// FEAT runs after login, so the extension flags reset in InternalOpen can reflect this
			// server.
			if (this.UseFEATCmd)
				GetFeatures();
			
			// MODE Z is requested only when it is wanted and FModeZSupported is set after the
			// feature check.
			if (FModeZ && FModeZSupported)
				this.SendModeRequest(true);
			
			// On a time-limited licence, a warning with the remaining days is passed to
			// DoControlSend.
			if (SBUtils.__Global.GetTimeLen() != 1)
			{
				string message = "";
				message = string.Format("WARNING: This is a TIME-LIMITED version of SecureBlackbox that will expire in {0} days", new object[] { SBUtils.__Global.GetRemainingDays() });
				this.DoControlSend(message, SBStrUtils.__Global.StrToUTF8(message));
			}
			
			// State 2 is set only after every step above succeeds, so a failed login leaves the
			// state at 1.
			FFTPState = 2;
			return sTime;
		}

		public void MakeDir(string Path)
		{
			// The path goes through QuoteParams before it is appended to MKD.
			this.SendCmd("MKD " + QuoteParams(Path), SBSimpleFTPS.__Global.MKDAccCodes);
		}

		public void MountStruct(string Path)
		{
			this.SendCmd("SMNT " + QuoteParams(Path), SBSimpleFTPS.__Global.SMNTAccCodes);
		}

		/// <summary>
		/// Both overloads forward with zero for the two trailing arguments.
		/// </summary>
		public void Receive(string Filename)
		{
			Receive(Filename, 0, 0);
		}

		public void Receive(string Filename, System.IO.Stream Stream)
		{
			Receive(Filename, Stream, 0, 0);
		}
	}
}
