/*
 * Runs one client connection of a simple SFTP server. It extends the SSH session thread so that an
 * "sftp" subsystem request gets an SFTP protocol handler, and that handler's events are routed to
 * the Do* methods here. When the owning server has assigned a matching event, a Do* method passes
 * the request to it. Otherwise it falls back to a default that works through a file system
 * adapter, which GetFSAdapter creates once per session and roots at the user's base path or at the
 * server's SFTP base directory. Write-type operations consult CheckReadOnly first, and most
 * default path-based operations refuse ".." escapes through CheckOutsideBase. Adapter result codes
 * become SFTP status numbers through ConvertSftpError, and the Fill* helpers build listing lines
 * and attributes from adapter entries.
 */
using System;
using System.Collections.Generic;
using SBSimpleSSHServer;
using SBSSHHandlers;
using SBSftpHandler;
using SBSftpServer;
using SBSftpCommon;
using SBSSHCommon;
using SBSSHServer;
using SBCustomFSAdapter;
using SBDiskFSAdapter;
using SBTypes;
using SBStrUtils;
using SBStringList;
using SBUtils;
using SBConstants;
using SBHashFunction;
using SBThreading;
using System.IO;

namespace SBSimpleSFTPServer
{
	/// <summary>
	/// Session thread that adds SFTP handling on top of the SSH session. It reads its settings,
	/// default owner names and event handlers from the owning TElSimpleSFTPServer in FSFTPServer.
	/// </summary>
	public class TElSimpleSFTPServerSessionThread : TElSimpleSSHServerSessionThread
	{
		/// <summary>
		/// Indexed by month minus one in FormatListDate, so index 0 is the first month.
		/// </summary>
		private static readonly string[] MonthNames = new string[] {"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};

		/// <summary>
		/// Created lazily by GetFSAdapter on first use and kept for the rest of the session; every
		/// default file operation and every open handle goes through this one instance.
		/// </summary>
		protected internal TElCustomFileSystemAdapter FFSAdapter;
		/// <summary>
		/// Owning server whose ReadOnly flag, defaults and events are consulted on almost every
		/// request without a null check, so it must be set before the session handles any SFTP
		/// traffic.
		/// </summary>
		protected internal TElSimpleSFTPServer FSFTPServer;

		public TElSimpleSFTPServerSessionThread()
		{
		}

		/// <summary>
		/// Gives access to the owning server; RequestServerObject is the only method here that
		/// tolerates it being null.
		/// </summary>
		public TElSimpleSFTPServer SFTPServer
		{
			get  
			{ 
				return FSFTPServer;
			}
			
			set  
			{ 
				FSFTPServer = value;
			}
		}
		
		/// <summary>
		/// Reading this creates the session's adapter on first access, with the same base-path
		/// selection as GetFSAdapter.
		/// </summary>
		public TElCustomFileSystemAdapter FSAdapter
		{
			get  
			{ 
				
				return GetFSAdapter();
			}
		}
		
		/// <summary>
		/// Fills Reply with one digest per block over a byte range of an open handle. Returns false
		/// when the algorithm is unknown, the range runs past the end of the file, or a read fails.
		/// It seeks the handle, so the handle's position changes as a side effect.
		/// </summary>
		protected internal bool CalculateFileHash(object Handle, TElSftpCheckFileExtension Ext, TElSftpCheckFileReply Reply)
		{
			int HashAlg = 0;
			string Algs;
			int J, K, L;
			long Size, Remaining, BlockSize, Processed;
			byte[] Buffer = null;
			TElHashFunction Hash = null;
			int fRemotePos = 0;
			
			bool result = false;

            // Only the first name of a comma-separated list is used; for example "sha256,md5"
            // becomes "sha256", and "md5" is ignored.
            Algs = Ext.HashAlgorithms;
            if (SBStrUtils.__Global.SBPos(',', Algs) >= 0) 
            {
                Algs = SBStrUtils.__Global.StringSubstring(Algs, 0, SBStrUtils.__Global.SBPos(',', Algs));
            }
            
            // Names are matched exactly against these lowercase strings, so any other spelling
            // falls through to the unsupported case.
            if (Algs == "md5")
            {
                HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_MD5;
            }
            else if (Algs == "sha1")
            {
                HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
            }
            else if (Algs == "sha224")
            {
                HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA224;
            }
            else if (Algs == "sha256")
            {
                HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
            }
            else if (Algs == "sha384")
            {
                HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
            }
            else if (Algs == "sha512")
            {
                HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
            }
            else
            {
                // An unknown algorithm fails before any file access, and no hash object has been
                // created yet.
                return result;
            }

            // Created outside the try block, so the finally block below only ever frees a fully
            // constructed object.
            Hash = new TElHashFunction(HashAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
            try
            {
				GetFSAdapter().FileSeek(Handle, Ext.StartOffset, TSBFileSeekOrigin.soBeginning);
				// Measured after the seek, so Size counts the bytes from StartOffset to the end of
				// the file. For example, a 1000-byte file with StartOffset 200 gives Size 800.
				Size = GetFSAdapter().FileGetSize(Handle) - GetFSAdapter().FileGetPosition(Handle);
				Remaining = Ext.DataLength;

				// A DataLength of 0 means "hash everything from StartOffset to the end".
				if (Remaining == 0) 
				{
					Remaining = Size;
				}

				// Asking for more bytes than remain after the offset fails the request instead of
				// hashing a short range.
				if (Remaining > Size) 
				{
					return result;
				}
                
				// A BlockSize of 0 means the whole range is one block, which yields a single
				// digest.
				BlockSize = (long)Ext.BlockSize;
				if (BlockSize == 0) 
				{
					BlockSize = Remaining;
				}
                // Ceiling division gives the block count. For example, Remaining 100000 with
                // BlockSize 32768 gives (100000+32767)/32768 = 4 blocks. An empty range leaves
                // BlockSize at 0, so K is 0, no digests are produced, and the method still returns
                // true.
                K = BlockSize == 0 ? 0 : (int)((Remaining + BlockSize - 1) / BlockSize);
				// The algorithm is set and Hashes is cleared before reading. After a failure part
				// way through, Reply can therefore already hold some block digests.
				Reply.HashAlgorithm = HashAlg;
				Reply.Hashes.Clear();

                // A fixed 16384-byte buffer is reused for every read, whatever the block size.
                SBUtils.__Global.SetLength(ref Buffer, 16384);
				for (J = 0; J < K; J++) 
				{
					Processed = 0;
					// Shortens only the final block. In the example above, the fourth block
					// becomes 100000 - 3*32768 = 1696 bytes.
					if (BlockSize > Remaining) 
					{
						BlockSize = Remaining;
					}

					while (Processed < BlockSize)
					{
						// Each read asks for at most the buffer size and never crosses the end of
						// the current block, so a digest never mixes bytes from two blocks.
						L = 16384;
						if (L > BlockSize - Processed)
						{
							L = (int)(BlockSize - Processed);
						}
						// A nonzero fRemotePos after the read is treated as a failed read and
						// aborts the whole hash request.
						L = GetFSAdapter().FileRead(Handle, Buffer, 0, L, ref fRemotePos);
						if (fRemotePos != 0)
						{
							return result;
						}

						Processed += L;
						Remaining -= L;
						Hash.Update(Buffer, 0, L);
						// When a block is complete, its digest is appended and the hash is reset.
						// Hashes therefore ends up with exactly one entry per block, in file
						// order.
						if (Processed >= BlockSize)
						{
							Reply.Hashes.Add(Hash.Finish());
							Hash.Reset();
						}
					}
				}
				
				result = true;
            }
            finally
            {
                // Runs on every exit, including the early false returns inside the try, so the
                // hash object is always freed.
                object Tmp = Hash;
                SBUtils.__Global.FreeAndNil(ref Tmp);
            }

            return result;
		}

		/// <summary>
		/// Returns true when the server is read-only, after setting status 12 and "Permission
		/// denied". Callers go ahead with the operation only when this returns false.
		/// </summary>
		protected internal bool CheckReadOnly(ref int ErrCode, ref string ErrComment)
		{
			bool result;
				
			if (FSFTPServer.ReadOnly)
			{
				ErrCode = 12;
                ErrComment = "Permission denied";

				result = true;
			}
			else
				result = false;

			return result;
		}

		/// <summary>
		/// Returns true when Path climbs above the base folder through "..", which the FTP server's
		/// sessions refuse too; ErrCode and ErrComment are then filled in for the client.
		/// </summary>
		protected internal bool CheckOutsideBase(string Path, ref int ErrCode, ref string ErrComment)
		{
			int Depth = 0;
			// Walks the normalized segments while tracking depth: +1 for a name, -1 for "..", no
			// change for ".". The path is refused as soon as the depth goes negative. For example,
			// "a/../../b" runs 1, 0, -1 and is refused, while "a/b/../c" runs 1, 2, 1, 2 and is
			// allowed.
			foreach (string S in SBStrUtils.__Global.StringSplit(SBStrUtils.__Global.PathNormalizeSlashes(Path), '/', true))
				if ((Depth += S == ".." ? -1 : S == "." ? 0 : 1) < 0)
				{
					ErrCode = 3;
					ErrComment = "Permission denied";
					return true;
				}
			return false;
		}

		/// <summary>
		/// Remaps the SFTP open flags into the adapter's mode bits. Bits 1, 2 and 16 keep their
		/// values, bits 4 and 8 trade places, and every other bit is dropped. For example, Modes 5
		/// (1|4) becomes 1|8 = 9.
		/// </summary>
		protected internal int ConvertSftpMode(int Modes)
		{
			int result = 0;

			if ((Modes & 1) != 0)
				result |= 1;
			if ((Modes & 2) != 0)
				result |= 2;
			// Bits 4 and 8 deliberately cross over here and on the next test; changing either test
			// alone breaks the mapping.
			if ((Modes & 4) != 0)
				result |= 8;
			if ((Modes & 8) != 0)
				result |= 4;
			if ((Modes & 16) != 0)
				result |= 16;

			return result;
		}

		/// <summary>
		/// Chooses the share mode from bit 1 of the access value only: set gives fsDelete, clear
		/// gives fsDenyWrite.
		/// </summary>
		protected internal TSBFileShareMode ConvertSftpAccess(int Access)
		{
			TSBFileShareMode result;
			if ((Access & 1) != 0)
                result = TSBFileShareMode.fsDelete;
            else
                result = TSBFileShareMode.fsDenyWrite;
    
            return result;
		}

        /// <summary>
        /// Translates adapter result codes into the SFTP status numbers sent to the client. Zero
        /// stays zero (success).
        /// </summary>
        protected internal int ConvertSftpError(int ErrCode)
        {
            int result;

            switch (ErrCode)
            {
                case 103426:
                    result = 2;
                    break;

                case 103427:
                    result = 10;
                    break;

                case 103429:
                    result = 3;
                    break;

                case 0:
                    result = 0;
                    break;

                case 103443:
                    result = 12;
                    break;

                case 103447:
                    result = 28;
                    break;

                case 103474:
                    result = 8;
                    break;

                case 103511:
                    result = 23;
                    break;

                case 104536:
                    result = 13;
                    break;

                // Any adapter code not listed becomes 4, the generic failure status that the
                // handlers here also use with "Operation failed".
                default:
                    result = 4;
                    break;
            }

            return result;
        }

        protected internal void FillSftpFileInfo(TElVFSEntryInformation SrcInfo, TElSftpFileInfo DstInfo)
        {
        	DstInfo.Name = SrcInfo.Name;
            DstInfo.LongName = FillSftpFileLongName(SrcInfo);
            FillSftpFileAttribs(SrcInfo, DstInfo.Attributes);
        }

        /// <summary>
        /// Copies an adapter entry into SFTP attributes. Read flags are always set for everyone,
        /// write flags depend on the entry type and the server's ReadOnly setting, and ownership
        /// always comes from the server defaults.
        /// </summary>
        protected internal void FillSftpFileAttribs(TElVFSEntryInformation SrcInfo, TElSftpFileAttributes DstAttrs)
        {
            // Directory is reset and ACEs are cleared first, so only the directory case below can
            // mark the entry as a directory.
            DstAttrs.Directory = false;
            DstAttrs.ClearACEs();
            DstAttrs.Size = SrcInfo.Size;
            DstAttrs.AllocationSize = SrcInfo.Size;
            DstAttrs.UserRead = true;
            DstAttrs.GroupRead = true;
            DstAttrs.OtherRead = true;
            switch (SrcInfo.FileType)
            {
                case TSBFileType.ftRegularFile:
                    DstAttrs.FileType = TSBSftpFileType.ftRegular;
                    break;

                case TSBFileType.ftDirectory:
                    DstAttrs.Directory = true;
                    DstAttrs.FileType = TSBSftpFileType.ftDirectory;
                    // Permissions is assigned only for directories; the other file types do not
                    // touch it here.
                    DstAttrs.Permissions = 16384;
                    break;

                case TSBFileType.ftSymbolicLink:
                    DstAttrs.FileType = TSBSftpFileType.ftSymbolicLink;
                    break;

                default:
                    DstAttrs.FileType = TSBSftpFileType.ftUnknown;
                    break;
            }

            // Only regular files on a writable server get write flags. Directories and symbolic
            // links are reported without them, even on a writable server.
            if (!FSFTPServer.ReadOnly && SrcInfo.FileType == TSBFileType.ftRegularFile)
            {
                DstAttrs.UserWrite = true;
                DstAttrs.GroupWrite = true;
                DstAttrs.OtherWrite = true;
            }

            DstAttrs.MTime = SrcInfo.DateModified;
            DstAttrs.CTime = SrcInfo.DateCreated;
            DstAttrs.ATime = SrcInfo.DateAccessed;
            DstAttrs.UntranslatedName = SrcInfo.Name;

            // Ownership is reported uniformly as ID 0 with the server's default user and group
            // names, even when the entry has its own OwnerName.
            DstAttrs.UID = 0;
            DstAttrs.GID = 0;
            DstAttrs.Owner = SBUtils.__Global.BytesOfString(FSFTPServer.FDefaultOwnerUsername);
            DstAttrs.Group = SBUtils.__Global.BytesOfString(FSFTPServer.FDefaultOwnerGroup);

			// A fixed mask is sent as IncludedAttributes; keep it in step with the fields assigned
			// above.
			DstAttrs.IncludedAttributes = 262655;
        }

		/// <summary>
		/// Builds the ls-style long name line that clients display: type letter, permission
		/// triples, link count, owner, group, size, date and name.
		/// </summary>
		protected internal string FillSftpFileLongName(TElVFSEntryInformation SrcInfo)
		{
			string result, //owner name
				r, w, x;

            if (SrcInfo.FileType == TSBFileType.ftDirectory)
            {
                result = "d";
            }
            else
            {
                result = "-";
            }

            // r, w and x hold the user, group and other permission triples, not single letters.
            // Each triple starts with "r" and then gets a write character and "-".
            r = "r";
            w = "r";
            x = "r";

            // Bit 1 of the entry's Attributes, or a read-only server, removes write from all three
            // triples. Otherwise a regular file reads "-rw-rw-rw-" and a directory reads
            // "drw-rw-rw-".
            if ((SrcInfo.Attributes & 1) == 1 || FSFTPServer.ReadOnly)
            {
                r += "-"; w += "-"; x += "-";
            }
            else
            {
                r += "w"; w += "w"; x += "w";
            }

            r += "-"; w += "-"; x += "-";

            result += r + w + x + " ";

            // The link count column is always 1.
            result += "  1 ";

            r = SrcInfo.OwnerName;
            if (string.IsNullOrEmpty(r))
            {
                r = FSFTPServer.FDefaultOwnerUsername;
            }

            // The owner name is cut to 8 characters and then padded to 8. The group name is only
            // padded, so a longer group name widens the line.
            result += SBStrUtils.__Global.StringPadRight(SBStrUtils.__Global.StringSubstring(r, 0, 8), ' ', 8) + " ";
            result += SBStrUtils.__Global.StringPadRight(FSFTPServer.FDefaultOwnerGroup, ' ', 8) + " ";

            // The size is right-aligned in 8 columns; larger numbers simply take more room.
            w = SBStrUtils.__Global.IntToStr(SrcInfo.Size);
            result += SBStrUtils.__Global.StringPadLeft(w, ' ', 8) + " ";
            result += FormatListDate(SrcInfo.DateModified) + " ";

            result += SrcInfo.Name;
            
            return result;
		}

        /// <summary>
        /// Appends a synthetic "." or ".." directory entry to a listing, taking its attributes and
        /// times from the adapter's information for Path itself or for its parent. Any other
        /// DirName gets the values of a freshly created entry.
        /// </summary>
        protected internal void AddArtificialDirectoryEntry(TElVFSEntryInformationList List, string Path, string DirName)
        {
            TElVFSEntryInformation CurEntry = new TElVFSEntryInformation();
            CurEntry.FileType = TSBFileType.ftDirectory;
            CurEntry.Name = DirName;
            CurEntry.FullName = DirName;
            CurEntry.Size = 0;
            // Any exception from the lookup is swallowed, so the entry is still added, with
            // default attributes and times, when the information cannot be read.
            try
            {
                string _Path;
				// A separator is added only when Path does not already end in a slash or
				// backslash, so "dir" and "dir/" both lead to "dir/..".
				if (!(SBStrUtils.__Global.StringEndsWith(Path, "/") || SBStrUtils.__Global.StringEndsWith(Path, "\\")))
                {
                    _Path = "/";
                }
                else
                {
                    _Path = "";
                }

                TElVFSEntryInformation EntryInfo = new TElVFSEntryInformation();
                try
                {
                    if (DirName == ".")
                    {
                        GetFSAdapter().GetEntryInformation(Path, EntryInfo);
                    }
                    else if (DirName == "..")
                    {
                        GetFSAdapter().GetEntryInformation(Path + _Path + "..", EntryInfo);
                    }

                    // These values come from the lookup when one ran. For a name other than "." or
                    // ".." they are the defaults of the unused EntryInfo.
                    CurEntry.Attributes = EntryInfo.Attributes;
                    CurEntry.DateAccessed = EntryInfo.DateAccessed;
                    CurEntry.DateCreated = EntryInfo.DateCreated;
                    CurEntry.DateModified = EntryInfo.DateModified;
                }
                finally
                {
                    object Tmp = EntryInfo;
                    SBUtils.__Global.FreeAndNil(ref Tmp);
                }
            }
            catch (Exception)
            {
            }

            // The entry is appended after the real entries, so "." and ".." come last in the
            // listing.
            List.Add(CurEntry);
        }

		/// <summary>
		/// Open and close are notifications only; with no event assigned, nothing happens.
		/// </summary>
		protected internal void DoSftpOpen(Object Sender)
		{
			if (FSFTPServer.FOnSFTPOpen != null)
				FSFTPServer.FOnSFTPOpen(this);
		}

		protected internal void DoSftpClose(Object Sender)
		{
			if (FSFTPServer.FOnSFTPClose != null)
				FSFTPServer.FOnSFTPClose(this);
		}

		/// <summary>
		/// The default closes the adapter handle. No read-only check is made, so handles can always
		/// be closed.
		/// </summary>
		protected internal void DoSftpCloseHandle(Object Sender, Object Data, ref int ErrCode, 
			ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPCloseHandle != null)
				FSFTPServer.FOnSFTPCloseHandle(this, Data, ref ErrCode, ref ErrComment);
			else
			{
				GetFSAdapter().FileClose(Data);
				ErrCode = 0;
			}
		}

		/// <summary>
		/// The read-only check comes before the event, so an assigned handler is never asked on a
		/// read-only server. The default path ignores Attributes.
		/// </summary>
		protected internal void DoSftpCreateDirectory(Object Sender, string Path, TElSftpFileAttributes Attributes,
			ref int ErrCode, ref string ErrComment)
		{
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPCreateDirectory != null)
					FSFTPServer.FOnSFTPCreateDirectory(this, Path, Attributes, ref ErrCode, ref ErrComment);
				else if (!CheckOutsideBase(Path, ref ErrCode, ref ErrComment))
					ErrCode = ConvertSftpError(GetFSAdapter().DirectoryMake(Path));
			}
		}

		/// <summary>
		/// Frees the search record built by DoSftpFindFirst. The default assumes Data is that
		/// record type.
		/// </summary>
		protected internal void DoSftpFindClose(Object Sender, Object Data, ref int ErrCode, ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPFindClose != null)
				FSFTPServer.FOnSFTPFindClose(this, Data, ref ErrCode, ref ErrComment);
			else
			{
				(Data as TElSimpleSSHsftpSearchRec).Free();

				ErrCode = 0;
			}
		}

		/// <summary>
		/// Starts a listing. The default enumerates the directory, appends "." and "..", returns
		/// the first entry at once and stores the list in a search record in Data for
		/// DoSftpFindNext.
		/// </summary>
		protected internal void DoSftpFindFirst(Object Sender, string Path, ref object Data, TElSftpFileInfo Info, 
			ref int ErrCode, ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPFindFirst != null)
				FSFTPServer.FOnSFTPFindFirst(this, Path, ref Data, Info, ref ErrCode, ref ErrComment);
			else if (!CheckOutsideBase(Path, ref ErrCode, ref ErrComment))
			{
				TElVFSEntryInformationList InfoList;
				// A nonzero result skips everything below, so Data is left unset and no record
				// needs freeing.
				ErrCode = ConvertSftpError(GetFSAdapter().EnumDirectoryEntries(Path, "*.*", false, out InfoList));
				if (ErrCode == 0)
				{
					AddArtificialDirectoryEntry(InfoList, Path, ".");
                    AddArtificialDirectoryEntry(InfoList, Path, "..");

					// Because "." and ".." are always appended, index 0 exists even for an empty
					// directory. With two files, the first file is returned here, and the second
					// file, ".", and ".." follow through DoSftpFindNext.
					FillSftpFileInfo(InfoList[0], Info);
					
					// Current starts at 1 because entry 0 has already been returned.
					Data = new TElSimpleSSHsftpSearchRec();
					(Data as TElSimpleSSHsftpSearchRec).InfoList = InfoList;
					(Data as TElSimpleSSHsftpSearchRec).Current = 1;
				}
			}
		}

		/// <summary>
		/// Returns the next stored entry and advances Current. Status 1 ends the listing, and a
		/// null Data gives 4.
		/// </summary>
		protected internal void DoSftpFindNext(Object Sender, Object Data, TElSftpFileInfo Info, ref int ErrCode, 
			ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPFindNext != null)
				FSFTPServer.FOnSFTPFindNext(this, Data, Info, ref ErrCode, ref ErrComment);
			else
			{
				if (Data != null)
				{
					TElSimpleSSHsftpSearchRec rec = Data as TElSimpleSSHsftpSearchRec;
					// With four entries, Current 1, 2 and 3 return entries. When Current reaches
					// 4, the else branch sets status 1.
					if (rec.InfoList.Count > rec.Current)
					{
						FillSftpFileInfo(rec.InfoList[rec.Current], Info);
						rec.Current = rec.Current + 1;
					}
					else
						ErrCode = 1;

				}
				else
					ErrCode = 4;
			}
		}

		/// <summary>
		/// Opens a file. The read-only check applies only to write-type modes, so read-only servers
		/// still allow opening files for reading.
		/// </summary>
		protected internal void DoSftpOpenFile(Object Sender, string Path, int Modes, int Access, UInt32 DesiredAccess,
			TElSftpFileAttributes Attributes, ref Object Data, ref int ErrCode, ref string ErrComment)
		{
			int fModes = ConvertSftpMode(Modes);
			// The mask 30 covers converted bits 2, 4, 8 and 16. Because 4 and 8 only swap places,
			// any of those four bits in the original Modes counts as a write mode; Modes 1 alone
			// does not.
			bool IsWriteMode = (fModes & 30) != 0;

			if (!IsWriteMode || !CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				// The event receives the original SFTP Modes, not the converted value used by the
				// adapter default.
				if (FSFTPServer.FOnSFTPOpenFile != null)
					FSFTPServer.FOnSFTPOpenFile(this, Path, Modes, Access, DesiredAccess, Attributes, ref Data, ref ErrCode, ref ErrComment);
				else if (!CheckOutsideBase(Path, ref ErrCode, ref ErrComment))
					ErrCode = ConvertSftpError(GetFSAdapter().FileOpen(Path, (uint)fModes, ConvertSftpAccess(Access), ref Data));
			}
		}

		/// <summary>
		/// Reads from an open handle. The default seeks to Offset on every call, so requests can
		/// arrive at any offset and in any order.
		/// </summary>
		protected internal void DoSftpReadFile(Object Sender, Object Data, long Offset, ref byte[] Buffer, int BufferOffset, 
			int Count, ref int Read, ref int ErrCode, ref string ErrComment)
		{
			int fRemotePos = 0;

			if (FSFTPServer.FOnSFTPReadFile != null)
				FSFTPServer.FOnSFTPReadFile(this, Data, Offset, ref Buffer, BufferOffset, Count, ref Read, ref ErrCode, ref ErrComment);
			else
			{
				GetFSAdapter().FileSeek(Data, Offset, TSBFileSeekOrigin.soBeginning);
				Read = GetFSAdapter().FileRead(Data, Buffer, BufferOffset, Count, ref fRemotePos);
				// A nonzero fRemotePos counts as failure. Otherwise zero bytes read gives status
				// 1, for example when reading at exactly the end of the file.
				if (fRemotePos != 0)
				{
					ErrCode = 4;
					ErrComment = "Write operation failed";
				}
				else
					if (Read > 0)
					ErrCode = 0;
				else
					ErrCode = 1;
			}
		}

		/// <summary>
		/// Removes a path as a file if one exists there, otherwise as a directory. If neither
		/// exists, it reports 2 with "File not found".
		/// </summary>
		protected internal void DoSftpRemove(Object Sender, string Path, ref int ErrCode, ref string ErrComment)
		{
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPRemove != null)
					FSFTPServer.FOnSFTPRemove(this, Path, ref ErrCode, ref ErrComment);
				else if (!CheckOutsideBase(Path, ref ErrCode, ref ErrComment))
				{
					// Files are checked before directories, so a path that the adapter reports as
					// both is deleted as a file.
					if (GetFSAdapter().FileExists(Path))
						ErrCode = ConvertSftpError(GetFSAdapter().FileDelete(Path));
					else if (GetFSAdapter().DirectoryExists(Path))
						ErrCode = ConvertSftpError(GetFSAdapter().DirectoryRemove(Path));
					else
					{
						ErrCode = 2;
                        ErrComment = "File not found";
					}
				}
			}
		}

		/// <summary>
		/// The default checks both paths against the base; the first refused path fills the error
		/// and the move is skipped. Flags is not used by the default.
		/// </summary>
		protected internal void DoSftpRenameFile(Object Sender, string OldPath, string NewPath, int Flags, 
			ref int ErrCode, ref string ErrComment)
		{
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPRenameFile != null)
					FSFTPServer.FOnSFTPRenameFile(this, OldPath, NewPath, Flags, ref ErrCode, ref ErrComment);
				else if (!CheckOutsideBase(OldPath, ref ErrCode, ref ErrComment) && !CheckOutsideBase(NewPath, ref ErrCode, ref ErrComment))
					ErrCode = ConvertSftpError(GetFSAdapter().FileMove(OldPath, NewPath));
			}
		}

        protected internal void DoSftpRequestAbsolutePath(Object Sender, string Path, ref string AbsolutePath, 
            TSBSftpRealpathControl Control, TElStringList ComposePath, ref int ErrCode, ref string ErrComment)
		{
        	// The error outputs are cleared before the event runs, so a handler that does not
        	// touch them reports success.
        	ErrCode = 0;
       	 	ErrComment = "";
       		
            if (FSFTPServer.FOnSFTPRequestAbsolutePath != null)
                FSFTPServer.FOnSFTPRequestAbsolutePath(this, Path, ref AbsolutePath, Control, ComposePath, ref ErrCode, ref ErrComment);
            else
            {
                // The default only normalizes the path text with SftpNormalizePath. Control and
                // ComposePath are not used, and no base check is made here.
                AbsolutePath = Path;
                AbsolutePath = SBStrUtils.__Global.SftpNormalizePath(AbsolutePath);
            }
		}

		/// <summary>
		/// Returns attributes for a path. The default ignores FollowSymLinks and fills Attributes
		/// only when the lookup succeeds.
		/// </summary>
		protected internal void DoSftpRequestAttributes(Object Sender, string Path, bool FollowSymLinks, 
			TElSftpFileAttributes Attributes, ref int ErrCode, ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPRequestAttributes != null)
				FSFTPServer.FOnSFTPRequestAttributes(this, Path, FollowSymLinks, Attributes, ref ErrCode, ref ErrComment);
			else if (!CheckOutsideBase(Path, ref ErrCode, ref ErrComment))
			{
				TElVFSEntryInformation Info = new TElVFSEntryInformation();
				try
				{
					ErrCode = ConvertSftpError(GetFSAdapter().GetEntryInformation(Path, Info));
					if (ErrCode == 0)
						FillSftpFileAttribs(Info, Attributes);
				}
				finally
				{
					object Tmp = Info;
					SBUtils.__Global.FreeAndNil(ref Tmp);
				}
			}
		}

		/// <summary>
		/// Attribute queries by handle have no default; without an event they answer 8,
		/// "Unsupported".
		/// </summary>
		protected internal void DoSftpRequestAttributes2(Object Sender, Object Data, TElSftpFileAttributes Attributes,
			ref int ErrCode, ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPRequestAttributes2 != null)
				FSFTPServer.FOnSFTPRequestAttributes2(this, Data, Attributes, ref ErrCode, ref ErrComment);
			else
			{
				ErrCode = 8;
                ErrComment = "Unsupported";
			}
		}

		/// <summary>
		/// Sets attributes for a path. The default handles only the three timestamps; any other
		/// attribute in the request is ignored.
		/// </summary>
		protected internal void DoSftpSetAttributes(Object Sender, string Path, TElSftpFileAttributes Attributes,
			ref int ErrCode, ref string ErrComment)
		{
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPSetAttributes != null)
					FSFTPServer.FOnSFTPSetAttributes(this, Path, Attributes, ref ErrCode, ref ErrComment);
				else if (!CheckOutsideBase(Path, ref ErrCode, ref ErrComment))
				{
					TElVFSEntryInformation Info = new TElVFSEntryInformation();
					try
					{
						// Request bits 64, 128 and 256 select access, modify and create time,
						// which map to adapter flags 8, 2 and 4. For example, IncludedAttributes
						// 192 gives Flags 8|2 = 10.
						int Flags = 0;
						if ((Attributes.IncludedAttributes & 64) == 64)
						{
							Info.DateAccessed = Attributes.ATime;
							Flags |= 8;
						}
						if ((Attributes.IncludedAttributes & 128) == 128)
						{
							Info.DateModified = Attributes.MTime;
							Flags |= 2;
						}
						if ((Attributes.IncludedAttributes & 256) == 256)
						{
							Info.DateCreated = Attributes.CTime;
							Flags |= 4;
						}
						// A request with none of the three time bits is answered as unsupported
						// rather than as an empty success.
						if (Flags != 0)
							ErrCode = ConvertSftpError(GetFSAdapter().SetEntryInformation(Path, Info, Flags));
						else
						{
							ErrCode = 8;
                            ErrComment = "Unsupported";
						}
					}
					finally
					{
						object Tmp = Info;
						SBUtils.__Global.FreeAndNil(ref Tmp);
					}
				}
			}
		}

		/// <summary>
		/// Writes to an open handle at Offset, with a seek on every call like DoSftpReadFile.
		/// </summary>
		protected internal void DoSftpWriteFile(Object Sender, Object Data, long Offset, byte[] Buffer,
			int BufferOffset, int Count, ref int ErrCode, ref string ErrComment)
		{
			int Written;
			int fRemotePos = 0;
			Written = 0;
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPWriteFile != null)
					FSFTPServer.FOnSFTPWriteFile(this, Data, Offset, Buffer, BufferOffset, Count, ref ErrCode, ref ErrComment);
				else
				{
					// A zero-length write skips the adapter entirely, and because Written 0 equals
					// Count 0, it reports success.
					if (Count > 0)
					{
						GetFSAdapter().FileSeek(Data, Offset, TSBFileSeekOrigin.soBeginning);
						Written = GetFSAdapter().FileWrite(Data, Buffer, BufferOffset, Count, ref fRemotePos);
					}

					// A short write counts as failure. For example, 100 bytes written out of 4096
					// gives 4, "Write operation failed".
					if (fRemotePos == 0 && Written == Count)
						ErrCode = 0;
					else
					{
						ErrCode = 4;
						ErrComment = "Write operation failed";
					}
				}
			}
		}

		/// <summary>
		/// Hashes a file by name. The default opens it itself, hashes it with CalculateFileHash and
		/// always closes the handle in the finally block.
		/// </summary>
		protected internal void DoSftpRequestFileHash(Object Sender, TElSftpCheckFileExtension Extension, 
			TElSftpCheckFileReply Reply, ref int ErrCode, ref string ErrComment)
		{
			object Handle = null;
			if (FSFTPServer.FOnSFTPRequestFileHash != null)
				FSFTPServer.FOnSFTPRequestFileHash(this, Extension, Reply, ref ErrCode, ref ErrComment);
			else if (!CheckOutsideBase(Extension.Name, ref ErrCode, ref ErrComment))
			{
				// Success is set up front; only a false result from CalculateFileHash changes it.
				ErrCode = 0;

				// Mode value 1 is what ConvertSftpMode gives for a plain SFTP read open, so the
				// file is opened for reading.
				GetFSAdapter().FileOpen(Extension.Name, 1u,
					TSBFileShareMode.fsDenyWrite, ref Handle);
				try
				{
					if (!CalculateFileHash(Handle, Extension, Reply))
					{
						ErrCode = 4;
						ErrComment = "Operation failed";
					}
				}
				finally
				{
					GetFSAdapter().FileClose(Handle);
				}
			}
		}

		/// <summary>
		/// Hashes through a handle that the client already holds. CalculateFileHash moves that
		/// handle's position, which does not affect later reads or writes because they always seek
		/// first.
		/// </summary>
		protected internal void DoSftpRequestFileHashByHandle(Object Sender, Object Data, TElSftpCheckFileExtension Extension, 
			TElSftpCheckFileReply Reply, ref int ErrCode, ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPRequestFileHashByHandle != null)
				FSFTPServer.FOnSFTPRequestFileHashByHandle(this, Data, Extension, Reply, ref ErrCode, ref ErrComment);
			else
			{
				ErrCode = 0;

				if (!CalculateFileHash(Data, Extension, Reply))
				{
					ErrCode = 4;
					ErrComment = "Operation failed";
				}
			}
		}

		/// <summary>
		/// A notification only; nothing is done without an event.
		/// </summary>
		protected internal void DoSftpError(Object Sender, int ErrCode, string ErrComment)
		{
			if (FSFTPServer.FOnSFTPError != null)
				FSFTPServer.FOnSFTPError(this, ErrCode, ErrComment);
		}

		/// <summary>
		/// Like the other operations below without a built-in default, this answers 8,
		/// "Unsupported", unless the server's event is assigned.
		/// </summary>
		protected internal void DoSftpServerRequestAvailableSpace(object Sender, string Path, TElSftpSpaceAvailableReply Reply, 
			ref int ErrCode, ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPRequestAvailableSpace != null)
                FSFTPServer.FOnSFTPRequestAvailableSpace(this, Path, Reply, ref ErrCode, ref ErrComment);
            else
            {
            	ErrCode = 8;
                ErrComment = "Unsupported";
            }
		}

		protected internal void DoSftpTextSeek(Object Sender, Object Data, long LineNumber, ref int ErrCode, 
			ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPTextSeek != null)
                FSFTPServer.FOnSFTPTextSeek(this, Data, LineNumber, ref ErrCode, ref ErrComment);
            else
            {
            	ErrCode = 8;
                ErrComment = "Unsupported";
            }
		}

		/// <summary>
		/// The read-only check runs before the event, so on a read-only server even an assigned
		/// handler is never reached; the same holds for the other write-type stubs below.
		/// </summary>
		protected internal void DoSftpMakeTempFolder(Object Sender, ref string Path, ref int ErrCode, ref string ErrComment)
		{
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPMakeTempFolder != null)
	                FSFTPServer.FOnSFTPMakeTempFolder(this, ref Path, ref ErrCode, ref ErrComment);
	            else
	            {
	            	ErrCode = 8;
	                ErrComment = "Unsupported";
	            }
			}
		}

		protected internal void DoSftpCopyRemoteData(Object Sender, Object ReadFromData, long ReadFromOffset,
			Object WriteToData, long WriteToOffset, long DataLength, ref int ErrCode, ref string ErrComment)
		{
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPCopyRemoteData != null)
	                FSFTPServer.FOnSFTPCopyRemoteData(this, ReadFromData, ReadFromOffset, WriteToData, WriteToOffset, 
	                	DataLength, ref ErrCode, ref ErrComment);
	            else
	            {
	            	ErrCode = 8;
	                ErrComment = "Unsupported";
	            }
			}
		}

		protected internal void DoSftpRequestTempFolder(Object Sender, ref string Path, ref int ErrCode, ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPRequestTempFolder != null)
                FSFTPServer.FOnSFTPRequestTempFolder(this, ref Path, ref ErrCode, ref ErrComment);
            else
            {
            	ErrCode = 8;
                ErrComment = "Unsupported";
            }
		}

		protected internal void DoSftpCopyRemoteFile(Object Sender, string Source, string Destination, bool Overwrite,
			ref int ErrCode, ref string ErrComment)
		{
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPCopyRemoteFile != null)
	                FSFTPServer.FOnSFTPCopyRemoteFile(this, Source, Destination, Overwrite, ref ErrCode, ref ErrComment);
	            else
	            {
	            	ErrCode = 8;
	                ErrComment = "Unsupported";
	            }
			}
		}

		protected internal void DoSftpReadSymLink(Object Sender, string Path, TElSftpFileInfo Info, ref int ErrCode, 
			ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPReadSymLink != null)
                FSFTPServer.FOnSFTPReadSymLink(this, Path, Info, ref ErrCode, ref ErrComment);
            else
            {
            	ErrCode = 8;
                ErrComment = "Unsupported";
            }
		}

		/// <summary>
		/// Without an event, Send is false, so no vendor ID is sent.
		/// </summary>
		protected internal void DoSftpSendVendorID(Object Sender, TElSftpVendorIDExtension VendorID, out bool Send)
		{
			if (FSFTPServer.FOnSFTPSendVendorID != null)
                FSFTPServer.FOnSFTPSendVendorID(this, VendorID, out Send);
            else
            	Send = false;
		}

		protected internal void DoSftpRequestStatVFS(Object Sender, string Path, TElSftpStatVFSReply Reply, ref int ErrCode, 
			ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPRequestStatVFS != null)
                FSFTPServer.FOnSFTPRequestStatVFS(this, Path, Reply, ref ErrCode, ref ErrComment);
            else
            {
            	ErrCode = 8;
                ErrComment = "Unsupported";
            }
		}

		protected internal void DoSftpCreateHardLink(Object Sender, string NewLinkPath, string ExistingPath, 
			ref int ErrCode, ref string ErrComment)
		{
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPCreateHardLink != null)
	                FSFTPServer.FOnSFTPCreateHardLink(this, NewLinkPath, ExistingPath, ref ErrCode, ref ErrComment);
	            else
	            {
	            	ErrCode = 8;
	                ErrComment = "Unsupported";
	            }
			}
		}

		/// <summary>
		/// Supplies a home directory for a user name.
		/// </summary>
		protected internal void DoSftpRequestHomeDirectory(Object Sender, string Username, ref string HomeDir, 
			ref int ErrCode, ref string ErrComment)
		{
			if (FSFTPServer.FOnSFTPRequestHomeDirectory != null)
                FSFTPServer.FOnSFTPRequestHomeDirectory(this, Username, ref HomeDir, ref ErrCode, ref ErrComment);
            else
            {
                // The default "./" is relative to the adapter's BasePath, so every user starts at
                // the root of their own base folder.
                ErrCode = 0;
                ErrComment = "";
                HomeDir = "./";
            }
		}

		protected internal void DoSftpSetAttributes2(Object Sender, Object Data, TElSftpFileAttributes Attributes, 
			ref int ErrCode, ref string ErrComment)
		{
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPSetAttributes2 != null)
	                FSFTPServer.FOnSFTPSetAttributes2(this, Data, Attributes, ref ErrCode, ref ErrComment);
	            else
	            {
	            	ErrCode = 8;
	                ErrComment = "Unsupported";
	            }
			}
		}

		protected internal void DoSftpCreateSymLink(Object Sender, string LinkPath, string TargetPath, ref int ErrCode, 
			ref string ErrComment)
		{
			if (!CheckReadOnly(ref ErrCode, ref ErrComment))
			{
				if (FSFTPServer.FOnSFTPCreateSymLink != null)
	                FSFTPServer.FOnSFTPCreateSymLink(this, LinkPath, TargetPath, ref ErrCode, ref ErrComment);
	            else
	            {
	            	ErrCode = 8;
	                ErrComment = "Unsupported";
	            }
			}
		}

		/// <summary>
		/// Builds the thread for a subsystem request. For "sftp" it creates an SFTP handler, hooks
		/// every handler event to this session's Do* methods and copies the server's protocol
		/// settings; other names go to the base class.
		/// </summary>
		protected internal override TElSSHSubsystemThread GetInternalSubsystem(TElSSHTunnelConnection Conn, string Subsystem)
		{
            TElSSHSubsystemThread result;
            
            // The subsystem name is compared in lowercase, so "SFTP" also matches.
            if (SBUtils.__Global.LowerCase(Subsystem) == "sftp")
            {
                TElSFTPSSHSubsystemHandler Handler;
                // A server object supplied through the server's event is used when there is one;
                // otherwise the handler is built without it.
                TElSFTPServer server = RequestServerObject();
                if (server != null)
                {
                    Handler = new TElSFTPSSHSubsystemHandler(Conn, true, server);
                    // Marks the supplied server object as owned by the handler.
                    Handler.ServerOwned = true;
                    result = new TElSSHSubsystemThread(Handler, Conn, true);
                }
                else
                {
                    result = new TElSSHSubsystemThread(new TElSFTPSSHSubsystemHandler(Conn, true), Conn, true);
                }

                // All event hookups and settings must be in place before the thread is returned;
                // if any step throws, the half-built thread is freed and the exception is
                // rethrown.
                try
                {
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnOpen += new TNotifyEvent(DoSftpOpen);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnClose += new TNotifyEvent(DoSftpClose);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnCloseHandle += new TElSFTPServerCloseHandleEvent(DoSftpCloseHandle);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnCreateDirectory += new TElSFTPServerCreateDirectoryEvent(DoSftpCreateDirectory);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnFindClose += new TElSFTPServerFindCloseEvent(DoSftpFindClose);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnFindFirst += new TElSFTPServerFindFirstEvent(DoSftpFindFirst);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnFindNext += new TElSFTPServerFindNextEvent(DoSftpFindNext);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnOpenFile += new TElSFTPServerOpenFileEvent(DoSftpOpenFile);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnReadFile += new TElSFTPServerReadEvent(DoSftpReadFile);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRemove += new TElSFTPServerRemoveEvent(DoSftpRemove);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRenameFile += new TElSFTPServerRenameFileEvent(DoSftpRenameFile);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRequestAbsolutePath += new TElSFTPServerRequestAbsolutePathEvent(DoSftpRequestAbsolutePath);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRequestAttributes += new TElSFTPServerRequestAttributesEvent(DoSftpRequestAttributes);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRequestAttributes2 += new TElSFTPServerRequestAttributes2Event(DoSftpRequestAttributes2);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnSetAttributes += new TElSFTPServerSetAttributesEvent(DoSftpSetAttributes);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnWriteFile += new TElSFTPServerWriteEvent(DoSftpWriteFile);
					(result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRequestFileHash += new TElSFTPServerRequestFileHashEvent(DoSftpRequestFileHash);
					(result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRequestFileHashByHandle += new TElSFTPServerRequestFileHashByHandleEvent(DoSftpRequestFileHashByHandle);

                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnError += new TSBSftpErrorEvent(DoSftpError);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRequestAvailableSpace += new TElSFTPServerRequestAvailableSpaceEvent(DoSftpServerRequestAvailableSpace);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnMakeTempFolder += new TElSFTPServerReturnPathEvent(DoSftpMakeTempFolder);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRequestTempFolder += new TElSFTPServerReturnPathEvent(DoSftpRequestTempFolder);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnCopyRemoteFile += new TElSFTPServerCopyRemoteFileEvent(DoSftpCopyRemoteFile);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnReadSymLink += new TElSFTPServerReadSymLinkEvent(DoSftpReadSymLink);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnSendVendorID += new TElSFTPServerSendVendorIDEvent(DoSftpSendVendorID);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRequestStatVFS += new TElSFTPServerRequestStatVFSEvent(DoSftpRequestStatVFS);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnCreateHardLink += new TElSFTPServerCreateHardLinkEvent(DoSftpCreateHardLink);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnRequestHomeDirectory += new TElSFTPServerRequestHomeDirectoryEvent(DoSftpRequestHomeDirectory);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnSetAttributes2 += new TElSFTPServerSetAttributes2Event(DoSftpSetAttributes2);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.OnCreateSymLink += new TElSFTPServerCreateSymLinkEvent(DoSftpCreateSymLink);
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.Versions = FSFTPServer.Versions;
                    (result.Handler as SBSftpHandler.TElSFTPSSHSubsystemHandler).Server.FilenameCharset = FSFTPServer.FilenameCharset;
                }
                catch (Exception)
                {
                    object Tmp = result;
                    SBUtils.__Global.FreeAndNil(ref Tmp);
                    throw;
                }
            }
            else
			{
				// Any other subsystem name gets the SSH session's own behaviour.
				result = base.GetInternalSubsystem(Conn, Subsystem);
			}

			return result;
		}

		/// <summary>
		/// Formats the date column of a listing line: month name, day padded with spaces to two
		/// places, then "HH:MM" for times between 180 days before and one day after the current UTC
		/// time, otherwise the year padded to five characters.
		/// </summary>
		private string FormatListDate(DateTime D)
		{
            string result;

            int Y = 0, M = 0, DD = 0, HH = 0, MM = 0, SS = 0, MS = 0;
            try
            {
                SBStrUtils.__Global.DecodeDateTime(D, ref Y, ref M, ref DD, ref HH, ref MM, ref SS, ref MS);

                // A month outside 1..12 would make this index throw, and the catch below would
                // then supply the fixed fallback text.
                result = MonthNames[M - 1] + " " + SBStrUtils.__Global.StringPadLeft(SBStrUtils.__Global.IntToStr((int)DD), ' ', 2) + " ";
                if (SBUtils.__Global.DateTimeAfter(D, SBUtils.__Global.DateTimeAddDays(SBUtils.__Global.UTCNow(), -180))
                  && SBUtils.__Global.DateTimeBefore(D, SBUtils.__Global.DateTimeAddDays(SBUtils.__Global.UTCNow(), 1)))
                {
                    result += SBStrUtils.__Global.StringPadLeft(SBStrUtils.__Global.IntToStr((int)HH), '0', 2) + ":" + SBStrUtils.__Global.StringPadLeft(SBStrUtils.__Global.IntToStr((int)MM), '0', 2);
                }
                else
                {
                    // The year is padded on the right so it fills the same five columns as "
                    // HH:MM" minus the leading space, which keeps the name column aligned.
                    result += SBStrUtils.__Global.StringPadRight(SBStrUtils.__Global.IntToStr((int)Y), ' ', 5);
                }
            }
            catch (Exception)
            {
                // Any failure while decoding or formatting yields a fixed date string, so listing
                // lines are always produced.
                result = "Jan  1  1970";
            }

            return result;
		}

		/// <summary>
		/// Returns the session's adapter, creating it on first call. Its BasePath is chosen once,
		/// so later changes to the user's or server's base path do not reach a session that already
		/// has an adapter.
		/// </summary>
		protected internal TElCustomFileSystemAdapter GetFSAdapter()
		{
			if (FFSAdapter == null)
			{
				if (FSFTPServer.FileSystemAdapter != null)
				{
					// A configured adapter is not used directly; the session works on its Clone,
					// while the server's own adapter instance is not touched. Without one, a disk
					// adapter is created.
					FFSAdapter = FSFTPServer.FileSystemAdapter.Clone();
				}
				else
				{
					FFSAdapter = new TElDiskFileSystemAdapter();
				}

				// The user list is locked only for the lookup and is unlocked in the finally
				// block, even if the lookup throws.
				FOwner.Users.Lock();

				try
				{
					TElSSHUser user = FOwner.Users.FindSSHUser(FSSHServer.Username);
					// A user with a non-empty BasePath gets that folder; everyone else gets the
					// server's SFTPBaseDir.
					if (user != null && !SBStrUtils.__Global.StringIsEmpty(user.BasePath))
					{
						FFSAdapter.BasePath = user.BasePath;
					}
					else
					{
						FFSAdapter.BasePath = FSFTPServer.SFTPBaseDir;
					}
				}
				finally
				{
					FOwner.Users.Unlock();
				}
			}

			return FFSAdapter;
		}

		/// <summary>
		/// Runs the base SSH setup first, then allows the "sftp" subsystem only when the server
		/// enables it; GetInternalSubsystem handles the request later.
		/// </summary>
		protected internal override void SetupServer()
		{
			base.SetupServer();

			if (FSFTPServer.AllowSftp)
				FSSHServer.AllowedSubsystems.Add("sftp");
		}

		/// <summary>
		/// Asks the server's event for an SFTP server object to use for this session. It returns
		/// null when there is no server or no event, or when the event leaves the value unset;
		/// subclasses may override it.
		/// </summary>
		protected internal virtual TElSFTPServer RequestServerObject()
		{
			TElSFTPServer result = null;

            if (FSFTPServer != null && FSFTPServer.FOnGetServerObject != null)
            {
            	FSFTPServer.FOnGetServerObject(FSFTPServer, ref result);
            }

            return result;
		}
		
		
		
		/// <summary>
		/// Class reference for this thread type. It reports the concrete type and creates new
		/// instances without a direct constructor call.
		/// </summary>
		public class MetaClass : TElSimpleSSHServerSessionThread.MetaClass
		{
			
			public override Type ActualType 
			{
        		get { return typeof(TElSimpleSFTPServerSessionThread); }
			}
			
			/// <summary>
			/// A single shared instance, created once by the static constructor below.
			/// </summary>
			internal readonly static TElSimpleSFTPServerSessionThread.MetaClass fInstance;

			public static TElSimpleSFTPServerSessionThread.MetaClass Instance
			{
				get { return fInstance; }
			}
			
			public MetaClass(){}
		
			static MetaClass()
			{
				fInstance = new TElSimpleSFTPServerSessionThread.MetaClass();
			}
			
			/// <summary>
			/// Creates a fresh session thread with no server or adapter set; FSFTPServer still has
			/// to be assigned before use.
			/// </summary>
			public object @new()
			{
				return new TElSimpleSFTPServerSessionThread();
			}
		}
		/// <summary>
		/// Hands out the shared class reference, so code holding only the base thread type can
		/// create more threads of this concrete type.
		/// </summary>
		public override TElThread.MetaClass GetMetaClass(){
			return TElSimpleSFTPServerSessionThread.MetaClass.fInstance;
		}
	}
}
