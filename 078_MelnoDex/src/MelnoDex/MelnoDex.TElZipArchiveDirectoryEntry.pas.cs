/*
 * Represents one file or directory of a ZIP archive as a node in a tree, keeping working copies of
 * both its local and its central file header. Reading fills those copies through
 * LoadFromLocalFileHeader and LoadFromCentralFileHeader, which decode the name, directory flag,
 * DOS or Unix attributes, timestamps, strong-encryption data and signatures. The getters read the
 * local copy only while no central header has been loaded, and read the central copy otherwise.
 * Setters write both copies at once, and sizes, offsets and disk numbers move into Zip64
 * extensions when a value no longer fits its field. UpdateInternalFileData pushes the decoded
 * state back into the headers and recomputes the version needed to extract. Children are held in
 * the entry list plus two name maps, one exact and one lowercased, which the add, rename and
 * remove methods keep in step and report to the owning reader.
 */
namespace MelnoDex
{
	using System;
	using SBArcBase;
	using System.IO;
	using SBUtils;
	using SBZipUtils;
	using SBZipEntities;
	using SBStrUtils;
	using SBDictionary;
	using static SBUtils.__Global;
	using static SBStrUtils.__Global;
	
	public partial class TElZipArchiveDirectoryEntry : TElArchiveDirectoryEntry
	{
		/// <summary>
		/// DOS-side attributes and times. For host 0 its raw byte comes from the low byte of the
		/// external attributes, and for host 3 it is derived from the Unix attributes.
		/// </summary>
		protected internal TElZipDosFileAttributes FAttributes;
		/// <summary>
		/// Unix mode, owner IDs and times, filled only when the host system byte is 3.
		/// </summary>
		protected internal TElZipUnixFileAttributes FUnixAttributes;
		/// <summary>
		/// Holds the strong-encryption extension. FStrongEncryptionInfoLoaded says whether it was
		/// filled, and only then does UpdateInternalFileData write it back into the headers.
		/// </summary>
		protected internal TElZipStrongEncryptionInfo FStrongEncryptionInfo;
		/// <summary>
		/// The getters read this local copy only while FLocalHeaderLoaded is set and
		/// FCentralHeaderLoaded is not, and most setters write both copies.
		/// </summary>
		protected internal TElZipLocalFileHeader FLocalFileHeader;
		/// <summary>
		/// Only the central copy carries VersionMadeBy, the comment, the local header offset and
		/// the disk number start, so those members have no local counterpart.
		/// </summary>
		protected internal TElZipCentralFileHeader FCentralFileHeader;
		protected internal string FExtractionPath;
		protected internal Stream FExtractionStream;
		protected internal string FInputPath;
		protected internal Stream FInputStream;
		protected internal byte[] FInputData;
		protected internal bool FFreeInputStream;
		protected internal bool FAlreadyCompressed;
		/// <summary>
		/// Set at the end of LoadFromLocalFileHeader, even for a masked header. Together with
		/// FCentralHeaderLoaded it decides which header copy the getters read.
		/// </summary>
		protected internal bool FLocalHeaderLoaded;
		protected internal bool FCentralHeaderLoaded;
		protected internal bool FStrongEncryptionInfoLoaded;
		protected internal bool FProcess;
		/// <summary>
		/// Signature infos built from the central header. ClearSignatures frees each one before
		/// emptying the list.
		/// </summary>
		protected internal TSBDisposableObjectList FSignatures;
		/// <summary>
		/// Full name as stored in the archive: the parent path plus the last component, ending in
		/// "/" for directories.
		/// </summary>
		protected internal string FFileName;
		/// <summary>
		/// Last path component. FileName returns it, and the parent's maps hold this entry under
		/// it.
		/// </summary>
		protected internal string FFileNameLastComponent;
		/// <summary>
		/// Maps a child's exact last component to the child. FEntriesDictNoCase holds the same
		/// children under the lowercased name for case-insensitive lookups.
		/// </summary>
		protected internal TElDictionary FEntriesDict;
		protected internal TElDictionary FEntriesDictNoCase;
		/// <summary>
		/// Compression method numbers as stored in the headers. AdjustVersionToExtract and the
		/// compression-level accessors compare against the same literal values.
		/// </summary>
		public const uint SB_ZIP_COMPRESSION_STORED = 0;
		public const uint SB_ZIP_COMPRESSION_DEFLATED = 8;
		public const uint SB_ZIP_COMPRESSION_DEFLATED64 = 9;
		public const uint SB_ZIP_COMPRESSION_BZIP2 = 12;
		public const uint SB_ZIP_COMPRESSION_LZMA = 14;
		
		/// <summary>
		/// Frees every signature info and then empties the list. The do-while form runs indices 0
		/// to Count - 1 and is skipped entirely when the list is empty.
		/// </summary>
		protected internal void ClearSignatures()
		{
			int i;
			int tmp = FSignatures.Count - 1;
			i = 0;
			if (i <= tmp)
			{
				tmp++;
				do
				{
					(FSignatures[i] as TElZipStrongEncryptionSignatureInfo).Free();
					i++;
				}
				while (!(i == tmp));
			}
			FSignatures.Clear();
		}
		
		protected internal bool LocalHeaderChanged()
		{
			return false;
		}
		
		protected internal bool NeedsRecompression()
		{
			return false;
		}
		
		/// <summary>
		/// Recomputes the minimum version needed to extract from scratch. It starts at 10 and
		/// raises the value for each feature in use, so the result is the largest requirement and
		/// can be lower than the value stored before. Example: deflate (8) with a Zip64 extension
		/// in either header goes 10, 20, 45. An encrypted stored entry with strong encryption, an
		/// algorithm from the first group and UseOAEP false goes 10, 20, 50, 61. The result is
		/// written to both headers through VersionToExtract.
		/// </summary>
		protected internal void AdjustVersionToExtract()
		{
			uint curVersion;
			uint tmp2;
			curVersion = 10;
			// CompressionMethod returns the real method even behind the WinZip AES marker 99, so
			// an AES entry using deflate still needs 20 here.
			if (CompressionMethod == 8 && curVersion < 20)
			{
				curVersion = 20;
			}
			// Traditional encryption needs 2.0, whose readers check one header byte only.
			if (Encrypted && curVersion < 20)
			{
				curVersion = 20;
			}
			if (CompressionMethod == 9 && curVersion < 21)
			{
				curVersion = 21;
			}
			if ((FLocalFileHeader.Extensions.Zip64Info != null || FCentralFileHeader.Extensions.Zip64Info != null) && curVersion < 45)
			{
				curVersion = 45;
			}
			if (CompressionMethod == 12 && curVersion < 46)
			{
				curVersion = 46;
			}
			if (CompressionMethod == 14 && curVersion < 63)
			{
				curVersion = 63;
			}
			// Strong-encryption requirements apply only when both the encrypted bit and the
			// strong-encryption bit are set. The algorithm identifier selects 50, 51 or 63, and
			// any other identifier adds nothing beyond 10.
			if (Encrypted && StrongEncryption)
			{
				if (StrongEncryptionInfo.EncryptionAlgorithm == 26113 ||
				StrongEncryptionInfo.EncryptionAlgorithm == 26121 ||
				StrongEncryptionInfo.EncryptionAlgorithm == 26115 ||
				StrongEncryptionInfo.EncryptionAlgorithm == 26114 ||
				StrongEncryptionInfo.EncryptionAlgorithm == 26625)
				{
					tmp2 = 50;
				}
				else if (StrongEncryptionInfo.EncryptionAlgorithm == 26126 ||
				StrongEncryptionInfo.EncryptionAlgorithm == 26127 ||
				StrongEncryptionInfo.EncryptionAlgorithm == 26128 ||
				StrongEncryptionInfo.EncryptionAlgorithm == 26370)
				{
					tmp2 = 51;
				}
				else if (StrongEncryptionInfo.EncryptionAlgorithm == 26400 ||
				StrongEncryptionInfo.EncryptionAlgorithm == 26401)
				{
					tmp2 = 63;
				}
				else
				{
					tmp2 = 10;
				}
				if (curVersion < tmp2)
				{
					curVersion = tmp2;
				}
				// Without OAEP the entry needs at least 61. When an earlier step already reached
				// 63, the value stays 63.
				if (!StrongEncryptionInfo.UseOAEP && curVersion < 61)
				{
					curVersion = 61;
				}
			}
			VersionToExtract = curVersion;
		}
		
		/// <summary>
		/// Copies a parsed local header into FLocalFileHeader and decodes the name, directory flag,
		/// times and strong-encryption data from it. When bit 13 (8192, the bit LocalHeaderMasked
		/// tests) is set, only the copy and the loaded flag are kept, and the name, attributes and
		/// times stay as they were. FileAttributesCompatibility is read from the central copy's
		/// VersionMadeBy, so the host-dependent parts use whatever that copy holds at call time.
		/// </summary>
		protected internal void LoadFromLocalFileHeader(TElZipLocalFileHeader Header)
		{
			FLocalFileHeader.Assign(Header);
			if ((FLocalFileHeader.GeneralBitFlag & 8192u) == 0)
			{
				// Bit 11 (2048) marks the raw name bytes as UTF-8, and that overrides the owner's
				// filename origin preference.
				if ((FLocalFileHeader.GeneralBitFlag & 2048u) != 0)
				{
					FFileName = UTF8ToStr(FLocalFileHeader.FileName);
					FFileNameLastComponent = PathLastComponent(FFileName);
				}
				else
				{
					// Without bit 11 the owning reader's preference decides. Regular decodes the
					// raw bytes. Strict requires a UTF-8 name extension whose CRC32Valid is true
					// and throws otherwise. Greedy uses such an extension when it is present and
					// valid, and falls back to the raw bytes otherwise. Any other preference
					// leaves FFileName unchanged.
					switch ((FOwner as TElZipReader).FilenameOriginPreference)
					{
						case TExtractorFilenameOriginPreference.fopRegular:
						{
							FFileName = (FOwner as TElZipReader).FilenameFromBytes(FLocalFileHeader.FileName);
							break;
						}
						case TExtractorFilenameOriginPreference.fopUTF8Strict:
						{
							TElZipEntityExtension tmpUTF8NameExtension = FLocalFileHeader.Extensions.ExtensionByType(28789u, 0);
							if (tmpUTF8NameExtension != null && (tmpUTF8NameExtension as TElZipEntityUTF8FileNameExtension).CRC32Valid)
							{
								FFileName = UTF8ToStr((tmpUTF8NameExtension as TElZipEntityUTF8FileNameExtension).FileName);
							}
							else
							{
								throw new EElZipFatalError(124934, "Invalid local file header");
							}
							break;
						}
						case TExtractorFilenameOriginPreference.fopUTF8Greedy:
						{
							TElZipEntityExtension tmpUTF8NameExtension2 = FLocalFileHeader.Extensions.ExtensionByType(28789u, 0);
							if (tmpUTF8NameExtension2 != null && (tmpUTF8NameExtension2 as TElZipEntityUTF8FileNameExtension).CRC32Valid)
							{
								FFileName = UTF8ToStr((tmpUTF8NameExtension2 as TElZipEntityUTF8FileNameExtension).FileName);
							}
							else
							{
								FFileName = (FOwner as TElZipReader).FilenameFromBytes(FLocalFileHeader.FileName);
							}
							break;
						}
						default:
						{
							break;
						}
					}
					FFileNameLastComponent = PathLastComponent(FFileName);
				}

				// The directory flag here comes from the name alone. LoadFromCentralFileHeader can
				// later set it from the external attributes.
				FIsDirectory = PathIsDirectory(FFileName);
				FAttributes.RawLastModTime = FLocalFileHeader.LastModFileTime;
				FAttributes.RawLastModDate = FLocalFileHeader.LastModFileDate;
				
				// For host 0 the DOS directory bit mirrors the name-derived flag. For host 3 the
				// extended timestamp extension is preferred, and each time is taken only when its
				// availability flag is set, converted from UTC Unix seconds to local time.
				if (FileAttributesCompatibility == 0)
				{
					FAttributes.Directory = IsDirectory;
				}
				else if (FileAttributesCompatibility == 3)
				{
					FAttributes.Directory = IsDirectory;
					
					if (FLocalFileHeader.Extensions.ExtendedTimestamp != null)
					{
						if (FLocalFileHeader.Extensions.ExtendedTimestamp.ModifyTimeAvailable)
							FUnixAttributes.ModifyTime = UTCTimeToLocalTime(UnixTimeToDateTime(FLocalFileHeader.Extensions.ExtendedTimestamp.ModifyTime));

						if (FLocalFileHeader.Extensions.ExtendedTimestamp.AccessTimeAvailable)
							FUnixAttributes.AccessTime = UTCTimeToLocalTime(UnixTimeToDateTime(FLocalFileHeader.Extensions.ExtendedTimestamp.AccessTime));

						if (FLocalFileHeader.Extensions.ExtendedTimestamp.CreateTimeAvailable)
							FUnixAttributes.CreateTime = UTCTimeToLocalTime(UnixTimeToDateTime(FLocalFileHeader.Extensions.ExtendedTimestamp.CreateTime));
					}
					else if (FCentralFileHeader.Extensions.Unix1 != null)
					{
						FUnixAttributes.ModifyTime = UTCTimeToLocalTime(UnixTimeToDateTime(FCentralFileHeader.Extensions.Unix1.ModifyTime));
						FUnixAttributes.AccessTime = UTCTimeToLocalTime(UnixTimeToDateTime(FCentralFileHeader.Extensions.Unix1.AccessTime));
						if (FCentralFileHeader.Extensions.Unix1.UIDAndGIDAvailable)
						{
							FUnixAttributes.UID = FCentralFileHeader.Extensions.Unix1.UID;
							FUnixAttributes.GID = FCentralFileHeader.Extensions.Unix1.GID;
						}
					}
				}
				// Hosts 0 and 10 take modify, access and create times from tag 1 of the NTFS
				// extension, when the local header has one.
				if (FileAttributesCompatibility == 0 || FileAttributesCompatibility == 10)
				{
					if (FLocalFileHeader.Extensions.NTFS != null && FLocalFileHeader.Extensions.NTFS.Tag1 != null)
					{
						FAttributes.ModTime = FLocalFileHeader.Extensions.NTFS.Tag1.ModifyTime;
						FAttributes.AccessTime = FLocalFileHeader.Extensions.NTFS.Tag1.AccessTime;
						FAttributes.CreateTime = FLocalFileHeader.Extensions.NTFS.Tag1.CreateTime;
					}
				}
				// The strong-encryption extension is read from Header itself rather than the copy.
				// Marking it loaded makes UpdateInternalFileData write it back later.
				if (Header.Extensions.StrongEncryptionHeader != null)
				{
					FStrongEncryptionInfo.FStrongEncryptionExtension.Assign(Header.Extensions.StrongEncryptionHeader);
					FStrongEncryptionInfoLoaded = true;
				}
			}
			// Set even for a masked header, so the getters read the local copy until a central
			// header is loaded.
			FLocalHeaderLoaded = true;
		}

		/// <summary>
		/// Copies a parsed central directory header and decodes the same items as
		/// LoadFromLocalFileHeader, plus the external file attributes and the signatures. Assign
		/// runs first, so the host branches below see the copied VersionMadeBy. Once this method
		/// finishes, FCentralHeaderLoaded makes every getter read the central copy.
		/// </summary>
		protected internal void LoadFromCentralFileHeader(TElZipCentralFileHeader Header)
		{
			FCentralFileHeader.Assign(Header);
		
			// The raw DOS date and time are always taken from the central header, replacing
			// whatever the local header supplied earlier.
			FAttributes.RawLastModTime = FCentralFileHeader.LastModFileTime;
			FAttributes.RawLastModDate = FCentralFileHeader.LastModFileDate;

			if ((FCentralFileHeader.GeneralBitFlag & 2048u) != 0)
			{
				FFileName = UTF8ToStr(FCentralFileHeader.FileName);
				FFileNameLastComponent = PathLastComponent(FFileName);
			}
			else
			{
				switch ((FOwner as TElZipReader).FilenameOriginPreference)
				{
					case TExtractorFilenameOriginPreference.fopRegular:
					{
						FFileName = (FOwner as TElZipReader).FilenameFromBytes(FCentralFileHeader.FileName);
						break;
					}
					case TExtractorFilenameOriginPreference.fopUTF8Strict:
					{
						TElZipEntityExtension tmpUTF8NameExtension = FCentralFileHeader.Extensions.ExtensionByType(28789u, 0);
						if (tmpUTF8NameExtension != null && (tmpUTF8NameExtension as TElZipEntityUTF8FileNameExtension).CRC32Valid)
						{
							FFileName = UTF8ToStr((tmpUTF8NameExtension as TElZipEntityUTF8FileNameExtension).FileName);
						}
						else
						{
							throw new EElZipFatalError(124934, "Invalid local file header");
						}
						break;
					}
					case TExtractorFilenameOriginPreference.fopUTF8Greedy:
					{
						TElZipEntityExtension tmpUTF8NameExtension2 = FCentralFileHeader.Extensions.ExtensionByType(28789u, 0);
						if (tmpUTF8NameExtension2 != null && (tmpUTF8NameExtension2 as TElZipEntityUTF8FileNameExtension).CRC32Valid)
						{
							FFileName = UTF8ToStr((tmpUTF8NameExtension2 as TElZipEntityUTF8FileNameExtension).FileName);
						}
						else
						{
							FFileName = (FOwner as TElZipReader).FilenameFromBytes(FCentralFileHeader.FileName);
						}
						break;
					}
					default:
					{
						break;
					}
				}
				FFileNameLastComponent = PathLastComponent(FFileName);
			}

			// Host 0 keeps only the low byte of the 32-bit external attributes as DOS attributes.
			// The entry is a directory if that byte says so or if the name looks like a directory.
			if (FileAttributesCompatibility == 0)
			{
				FAttributes.RawAttributes = (byte)FCentralFileHeader.ExternalFileAttributes;
				FIsDirectory = FAttributes.Directory;
				if (PathIsDirectory(FFileName))
					FIsDirectory = true;
			}
			else if (FileAttributesCompatibility == 3)
			{
				// Host 3 keeps the full external attributes as Unix attributes and derives the DOS
				// byte from them. A FileType value of 2 marks a directory, and so does a
				// directory-like name.
				FUnixAttributes.RawAttributes = FCentralFileHeader.ExternalFileAttributes;
				FAttributes.RawAttributes = FUnixAttributes.DOSAttributes;
				FIsDirectory = (int)FUnixAttributes.FileType == 2;
				
				// Owner IDs come from the UIDAndGID extension when present and from Unix2
				// otherwise. With neither extension, the previous values stay.
				if (FCentralFileHeader.Extensions.UIDAndGID != null)
				{
					FUnixAttributes.UID = FCentralFileHeader.Extensions.UIDAndGID.UID;
					FUnixAttributes.GID = FCentralFileHeader.Extensions.UIDAndGID.GID;
				}
				else if (FCentralFileHeader.Extensions.Unix2 != null)
				{
					FUnixAttributes.UID = FCentralFileHeader.Extensions.Unix2.UID;
					FUnixAttributes.GID = FCentralFileHeader.Extensions.Unix2.GID;
				}
				
				// Times prefer the extended timestamp extension, each gated by its availability
				// flag. Unix1 is used only when that extension is absent, and it always sets both
				// the modify and access time.
				if (FCentralFileHeader.Extensions.ExtendedTimestamp != null)
				{
					if (FCentralFileHeader.Extensions.ExtendedTimestamp.ModifyTimeAvailable)
						FUnixAttributes.ModifyTime = UTCTimeToLocalTime(UnixTimeToDateTime(FCentralFileHeader.Extensions.ExtendedTimestamp.ModifyTime));

					if (FCentralFileHeader.Extensions.ExtendedTimestamp.AccessTimeAvailable)
						FUnixAttributes.AccessTime = UTCTimeToLocalTime(UnixTimeToDateTime(FCentralFileHeader.Extensions.ExtendedTimestamp.AccessTime));

					if (FCentralFileHeader.Extensions.ExtendedTimestamp.CreateTimeAvailable)
						FUnixAttributes.CreateTime = UTCTimeToLocalTime(UnixTimeToDateTime(FCentralFileHeader.Extensions.ExtendedTimestamp.CreateTime));
				}
				else if (FCentralFileHeader.Extensions.Unix1 != null)
				{
					FUnixAttributes.ModifyTime = UTCTimeToLocalTime(UnixTimeToDateTime(FCentralFileHeader.Extensions.Unix1.ModifyTime));
					FUnixAttributes.AccessTime = UTCTimeToLocalTime(UnixTimeToDateTime(FCentralFileHeader.Extensions.Unix1.AccessTime));
				}
				
				if (PathIsDirectory(FFileName))
					FIsDirectory = true;
			}
			else
			{
				// Any other host gets the directory flag from the name and copies it into the DOS
				// attributes.
				FIsDirectory = PathIsDirectory(FFileName);
				FAttributes.Directory = IsDirectory;
			}
			
			if (FileAttributesCompatibility == 0 || FileAttributesCompatibility == 10)
			{
				if (FCentralFileHeader.Extensions.NTFS != null && FCentralFileHeader.Extensions.NTFS.Tag1 != null)
				{
					FAttributes.ModTime = FCentralFileHeader.Extensions.NTFS.Tag1.ModifyTime;
					FAttributes.AccessTime = FCentralFileHeader.Extensions.NTFS.Tag1.AccessTime;
					FAttributes.CreateTime = FCentralFileHeader.Extensions.NTFS.Tag1.CreateTime;
				}
			}

			if (Header.Extensions.StrongEncryptionHeader != null)
			{
				FStrongEncryptionInfo.FStrongEncryptionExtension.Assign(Header.Extensions.StrongEncryptionHeader);
				FStrongEncryptionInfoLoaded = true;
			}
			// Signatures are rebuilt only when the header carries at least one. ClearSignatures
			// runs first so a reload does not keep old entries. A header with zero signatures
			// leaves the current list as it is.
			if (Header.Extensions.SignatureCount > 0)
			{
				ClearSignatures();
				int i;
				int tmp;
				TElZipStrongEncryptionSignatureInfo tmpSignatureInfo;
				tmp = Header.Extensions.SignatureCount - 1;
				i = 0;
				if (i <= tmp)
				{
					tmp++;
					do
					{
						// Each signature extension is copied into a new info object and parsed by
						// LoadFromExtension before it joins FSignatures, which ClearSignatures
						// later frees.
						tmpSignatureInfo = new TElZipStrongEncryptionSignatureInfo();
						tmpSignatureInfo.FSignatureExtension.Assign(Header.Extensions.get_Signatures(i));
						tmpSignatureInfo.LoadFromExtension();
						FSignatures.Add(tmpSignatureInfo);
						i++;
					}
					while (!(i == tmp));
				}
			}
			FCentralHeaderLoaded = true;
		}

		/// <summary>
		/// Writes the entry's decoded state back into both header copies: the DOS date and time,
		/// the name bytes and bit 11, the external attributes, the timestamp, owner and NTFS
		/// extensions, and the strong-encryption header. AdjustVersionToExtract runs last because
		/// it depends on the flags and on Zip64 extensions that other setters may have added.
		/// </summary>
		protected internal virtual void UpdateInternalFileData()
		{
			FLocalFileHeader.LastModFileTime = FAttributes.RawLastModTime;
			FLocalFileHeader.LastModFileDate = FAttributes.RawLastModDate;
			FCentralFileHeader.LastModFileTime = FAttributes.RawLastModTime;
			FCentralFileHeader.LastModFileDate = FAttributes.RawLastModDate;
			// With a writer owner set to UTF-8 names, the name is encoded as UTF-8 and bit 11 is
			// set in both headers. Otherwise the owner encodes the name and bit 11 is cleared, so
			// the flag matches the bytes written in either case.
			if (FOwner is TElZipWriter && (FOwner as TElZipWriter).UseUTF8Filenames)
			{
				FLocalFileHeader.FileName = StrToUTF8(FFileName);
				FCentralFileHeader.FileName = FLocalFileHeader.FileName;
				FLocalFileHeader.GeneralBitFlag = FLocalFileHeader.GeneralBitFlag | 2048u;
				FCentralFileHeader.GeneralBitFlag = FCentralFileHeader.GeneralBitFlag | 2048u;
			}
			else
			{
				FLocalFileHeader.FileName = (FOwner as TElZipReader).FilenameToBytes(FFileName);
				FCentralFileHeader.FileName = FLocalFileHeader.FileName;
				FLocalFileHeader.GeneralBitFlag = FLocalFileHeader.GeneralBitFlag & ~2048u;
				FCentralFileHeader.GeneralBitFlag = FCentralFileHeader.GeneralBitFlag & ~2048u;
			}
			// Host 0 stores the DOS attribute byte as the external attributes. It takes the
			// directory flag from that byte through the IsDirectory setter, which rebuilds the
			// name when the flag changes.
			if (FileAttributesCompatibility == 0)
			{
				FCentralFileHeader.ExternalFileAttributes = FAttributes.RawAttributes;
				IsDirectory = FAttributes.Directory;
			} else if (FileAttributesCompatibility == 3)
			{
				// Host 3 stores the Unix attributes. When any Unix time is available, it writes an
				// extended timestamp extension to both headers, creating the extension where it is
				// missing.
				FCentralFileHeader.ExternalFileAttributes = FUnixAttributes.RawAttributes;
				if (FUnixAttributes.ModifyTimeAvailable || FUnixAttributes.AccessTimeAvailable || FUnixAttributes.CreateTimeAvailable)
				{
					if (FLocalFileHeader.Extensions.ExtendedTimestamp == null)
					{
						FLocalFileHeader.Extensions.AddExtension(21589u);
					}
					if (FCentralFileHeader.Extensions.ExtendedTimestamp == null)
					{
						FCentralFileHeader.Extensions.AddExtension(21589u);
					}
					// The local copy carries each available time. The central copy carries only
					// the modify time, because its create and access flags are always cleared.
					FLocalFileHeader.Extensions.ExtendedTimestamp.ModifyTimeAvailable = FUnixAttributes.ModifyTimeAvailable;
					FLocalFileHeader.Extensions.ExtendedTimestamp.CreateTimeAvailable = FUnixAttributes.CreateTimeAvailable;
					FLocalFileHeader.Extensions.ExtendedTimestamp.AccessTimeAvailable = FUnixAttributes.AccessTimeAvailable;
					FCentralFileHeader.Extensions.ExtendedTimestamp.ModifyTimeAvailable = FUnixAttributes.ModifyTimeAvailable;
					FCentralFileHeader.Extensions.ExtendedTimestamp.CreateTimeAvailable = false;
					FCentralFileHeader.Extensions.ExtendedTimestamp.AccessTimeAvailable = false;
					if (FUnixAttributes.ModifyTimeAvailable)
					{
						// Times are converted from local time to UTC Unix seconds and narrowed to
						// uint.
						FLocalFileHeader.Extensions.ExtendedTimestamp.ModifyTime = (uint)DateTimeToUnixTime(LocalTimeToUTCTime(FUnixAttributes.ModifyTime));
						FCentralFileHeader.Extensions.ExtendedTimestamp.ModifyTime = (uint)DateTimeToUnixTime(LocalTimeToUTCTime(FUnixAttributes.ModifyTime));
					}
					if (FUnixAttributes.AccessTimeAvailable)
						FLocalFileHeader.Extensions.ExtendedTimestamp.AccessTime = (uint)DateTimeToUnixTime(LocalTimeToUTCTime(FUnixAttributes.AccessTime));
					if (FUnixAttributes.CreateTimeAvailable)
						FLocalFileHeader.Extensions.ExtendedTimestamp.CreateTime = (uint)DateTimeToUnixTime(LocalTimeToUTCTime(FUnixAttributes.CreateTime));
				}
				// Owner IDs go into a UIDAndGID extension in both headers, created when missing.
				// The lines below use that property without a null check and rely on AddExtension
				// having created it.
				if (FUnixAttributes.UIDAndGIDAvailable)
				{
					if (FLocalFileHeader.Extensions.UIDAndGID == null)
					{
						FLocalFileHeader.Extensions.AddExtension(30837u);
					}
					if (FCentralFileHeader.Extensions.UIDAndGID == null)
					{
						FCentralFileHeader.Extensions.AddExtension(30837u);
					}
					FLocalFileHeader.Extensions.UIDAndGID.UID = FUnixAttributes.UID;
					FLocalFileHeader.Extensions.UIDAndGID.GID = FUnixAttributes.GID;
					FCentralFileHeader.Extensions.UIDAndGID.UID = FUnixAttributes.UID;
					FCentralFileHeader.Extensions.UIDAndGID.GID = FUnixAttributes.GID;
				}
			}
			// Hosts 0 and 10 write the available DOS-side times into tag 1 of an NTFS extension in
			// both headers. The extension, or just the tag, is added where needed.
			if (FileAttributesCompatibility == 0 || FileAttributesCompatibility == 10)
			{
				if (FAttributes.ModifyTimeAvailable || FAttributes.AccessTimeAvailable || FAttributes.CreateTimeAvailable)
				{
					if (FLocalFileHeader.Extensions.NTFS == null)
					{
						FLocalFileHeader.Extensions.AddExtension(10u);
						FLocalFileHeader.Extensions.NTFS.AddTag(1u);
					}
					else if (FLocalFileHeader.Extensions.NTFS.Tag1 == null)
					{
						FLocalFileHeader.Extensions.NTFS.AddTag(1u);
					}
					if (FCentralFileHeader.Extensions.NTFS == null)
					{
						FCentralFileHeader.Extensions.AddExtension(10u);
						FCentralFileHeader.Extensions.NTFS.AddTag(1u);
					}
					else if (FCentralFileHeader.Extensions.NTFS.Tag1 == null)
					{
						FCentralFileHeader.Extensions.NTFS.AddTag(1u);
					}
					if (FAttributes.ModifyTimeAvailable)
					{
						FLocalFileHeader.Extensions.NTFS.Tag1.ModifyTime = FAttributes.ModTime;
						FCentralFileHeader.Extensions.NTFS.Tag1.ModifyTime = FAttributes.ModTime;
					}
					if (FAttributes.AccessTimeAvailable)
					{
						FLocalFileHeader.Extensions.NTFS.Tag1.AccessTime = FAttributes.AccessTime;
						FCentralFileHeader.Extensions.NTFS.Tag1.AccessTime = FAttributes.AccessTime;
					}
					if (FAttributes.CreateTimeAvailable)
					{
						FLocalFileHeader.Extensions.NTFS.Tag1.CreateTime = FAttributes.CreateTime;
						FCentralFileHeader.Extensions.NTFS.Tag1.CreateTime = FAttributes.CreateTime;
					}
				}
			}
			// A strong-encryption header is written back only if it was loaded or flagged through
			// StrongEncryptionInfoLoaded. It is added as an extension to each header and filled
			// from FStrongEncryptionInfo.
			if (FStrongEncryptionInfoLoaded)
			{
				FLocalFileHeader.Extensions.AddExtension(23u);
				FLocalFileHeader.Extensions.StrongEncryptionHeader.Assign(FStrongEncryptionInfo.FStrongEncryptionExtension);
				FCentralFileHeader.Extensions.AddExtension(23u);
				FCentralFileHeader.Extensions.StrongEncryptionHeader.Assign(FStrongEncryptionInfo.FStrongEncryptionExtension);
			}
			AdjustVersionToExtract();
		}

		/// <summary>
		/// Builds the path recursively from the parent's Path and this entry's last component, and
		/// an entry without a parent yields just its own FileName. Unlike FFileName, no "/" is
		/// appended here for directories.
		/// </summary>
		protected internal string GetPath()
		{
			string Result;
			if (Parent != null)
				Result = PathConcatenate(Parent.Path, FileName);
			else
				Result = FileName;
				
			return Result;
		}

		/// <summary>
		/// Shifts the host byte out of VersionMadeBy: 0x031E gives 3, and the constructor's 20
		/// gives 0.
		/// </summary>
		protected internal byte GetFileAttributesCompatibility()
		{
			return (byte)(VersionMadeBy >> 8);
		}

		/// <summary>The host system (high byte of VersionMadeBy) whose attributes the entry keeps.</summary>
		protected internal void SetFileAttributesCompatibility(byte Value)
		{
			// Keeps the low byte and replaces the high byte. Value 3 with VersionMadeBy 20 gives
			// 0x0314, which is 788.
			VersionMadeBy = ((uint)Value << 8) | (VersionMadeBy & 0xFF);
		}

		/// <summary>
		/// Reads the method from the active header copy. The WinZip AES marker 99 is replaced by
		/// the real method from the AES extension, or by 65535 when that extension is missing.
		/// </summary>
		protected internal uint GetCompressionMethod()
		{
			uint Result;
			if (FLocalHeaderLoaded && !FCentralHeaderLoaded)
			{
				Result = FLocalFileHeader.CompressionMethod;
				if (Result == 99)
				{
					if (FLocalFileHeader.Extensions.WinZipAesInfo != null)
					{
						Result = FLocalFileHeader.Extensions.WinZipAesInfo.ActualCompressionMethod;
					}
					else
					{
						Result = 65535;
					}
				}
			}
			else
			{
				Result = FCentralFileHeader.CompressionMethod;
				if (Result == 99)
				{
					if (FCentralFileHeader.Extensions.WinZipAesInfo != null)
					{
						Result = FCentralFileHeader.Extensions.WinZipAesInfo.ActualCompressionMethod;
					}
					else
					{
						Result = 65535;
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// For a WinZip-encrypted entry the headers keep 99 and the real method goes into the AES
		/// extension of each header. Otherwise both headers get Value. The version needed to
		/// extract is recomputed in both cases.
		/// </summary>
		protected internal void SetCompressionMethod(uint Value)
		{
			if (WinZipEncryption)
			{
				FCentralFileHeader.Extensions.WinZipAesInfo.ActualCompressionMethod = Value;
				FLocalFileHeader.Extensions.WinZipAesInfo.ActualCompressionMethod = Value;
			}
			else
			{
				FCentralFileHeader.CompressionMethod = Value;
				FLocalFileHeader.CompressionMethod = Value;
			}
			AdjustVersionToExtract();
		}

		/// <summary>
		/// Decodes bits 1 and 2 of the flags for deflate (8) and deflate64 (9): 0 gives 6, 0x2
		/// gives 9, 0x4 gives 3 and 0x6 gives 1. Other methods report 0.
		/// </summary>
		protected internal uint GetCompressionLevel()
		{
			uint Result;
			if ((CompressionMethod == 8 || CompressionMethod == 9))
			{
				if ((Flags & 0x6) == 0)
				{
					Result = 6;
				}
				else if ((Flags & 0x6) == 0x2)
				{
					Result = 9;
				}
				else if ((Flags & 0x6) == 0x4)
				{
					Result = 3;
				}
				else
				{
					Result = 1;
				}
			}
			else
			{
				Result = 0;
			}
			return Result;
		}

		/// <summary>
		/// Maps a level onto those bits in bands: 8 and above sets 0x2, 6 to 7 clears them, 3 to 5
		/// sets 0x4, and below 3 sets 0x6. The round trip loses detail, so setting 7 reads back as
		/// 6. For other methods nothing changes, so the method has to be set first.
		/// </summary>
		protected internal void SetCompressionLevel(uint Value)
		{
			if ((CompressionMethod == 8 || CompressionMethod == 9))
			{
				if (Value >= 8)
				{
					// Only bits 1 and 2 are replaced and the other flag bits are kept. The write
					// reaches both headers through Flags.
					Flags = (Flags & ~(uint)0x6) | 0x2;
				}
				else if (Value >= 6)
				{
					Flags = (Flags & ~(uint)0x6) | 0x0;
				}
				else if (Value >= 3)
				{
					Flags = (Flags & ~(uint)0x6) | 0x4;
				}
				else
				{
					Flags = (Flags & ~(uint)0x6) | 0x6;
				}
			}
		}

		/// <summary>
		/// Like the other getters, this reads the local copy only before a central header is
		/// loaded.
		/// </summary>
		protected internal uint GetCRC32()
		{
			uint Result;
			if (FLocalHeaderLoaded && !FCentralHeaderLoaded)
			{
				Result = FLocalFileHeader.CRC32;
			}
			else
			{
				Result = FCentralFileHeader.CRC32;
			}
			return Result;
		}

		/// <summary>
		/// The setters write both copies so the two headers stay equal.
		/// </summary>
		protected internal void SetCRC32(uint Value)
		{
			FLocalFileHeader.CRC32 = Value;
			FCentralFileHeader.CRC32 = Value;
		}

		protected internal uint GetVersionToExtract()
		{
			uint Result;
			if (FLocalHeaderLoaded && !FCentralHeaderLoaded)
			{
				Result = FLocalFileHeader.VersionToExtract;
			}
			else
			{
				Result = FCentralFileHeader.VersionToExtract;
			}
			return Result;
		}

		protected internal void SetVersionToExtract(uint Value)
		{
			FLocalFileHeader.VersionToExtract = Value;
			FCentralFileHeader.VersionToExtract = Value;
		}

		/// <summary>
		/// VersionMadeBy exists only in the central header, so there is no local fallback.
		/// </summary>
		protected internal uint GetVersionMadeBy()
		{
			return FCentralFileHeader.VersionMadeBy;
		}

		protected internal void SetVersionMadeBy(uint Value)
		{
			FCentralFileHeader.VersionMadeBy = Value;
		}

		/// <summary>
		/// Bit 0 of the flags marks encryption. StrongEncryption tests bit 6 (64) separately.
		/// </summary>
		protected internal bool GetEncrypted()
		{
			return !((Flags & 1u) == 0);
		}

		protected internal void SetEncrypted(bool Value)
		{
			if (Value)
			{
				Flags = Flags | 1u;
			}
			else
			{
				Flags = Flags & ~1u;
			}
		}

		protected internal bool GetStrongEncryption()
		{
			return !((Flags & 64u) == 0);
		}

		protected internal void SetStrongEncryption(bool Value)
		{
			if (Value)
			{
				Flags = Flags | 64u;
			}
			else
			{
				Flags = Flags & ~64u;
			}
		}

		/// <summary>
		/// Bit 13 (8192) is the same bit that makes LoadFromLocalFileHeader skip decoding.
		/// </summary>
		protected internal bool GetLocalHeaderMasked()
		{
			return !((Flags & 8192u) == 0);
		}

		protected internal void SetLocalHeaderMasked(bool Value)
		{
			if (Value)
			{
				Flags = Flags | 8192u;
			}
			else
			{
				Flags = Flags & ~8192u;
			}
		}

		protected internal uint GetFlags()
		{
			uint Result;
			if (FLocalHeaderLoaded && !FCentralHeaderLoaded)
			{
				Result = FLocalFileHeader.GeneralBitFlag;
			}
			else
			{
				Result = FCentralFileHeader.GeneralBitFlag;
			}
			return Result;
		}

		/// <summary>
		/// Every flag-based setter above goes through here, so both copies always receive the same
		/// value.
		/// </summary>
		protected internal void SetFlags(uint Value)
		{
			FCentralFileHeader.GeneralBitFlag = Value;
			FLocalFileHeader.GeneralBitFlag = Value;
		}

		/// <summary>
		/// Before a central header is loaded, the offset is the local header's own position.
		/// Afterwards it is the central field, replaced by the Zip64 value when the field holds the
		/// 0xFFFFFFFF sentinel and a Zip64 extension exists.
		/// </summary>
		protected internal ulong GetLocalHeaderOffset()
		{
			ulong Result;
			if (FLocalHeaderLoaded && !FCentralHeaderLoaded)
			{
				Result = FLocalFileHeader.Position;
			}
			else
			{
				Result = FCentralFileHeader.LocalHeaderOffset;
				if (Result == 0xFFFFFFFFL && FCentralFileHeader.Extensions.Zip64Info != null)
					Result = FCentralFileHeader.Extensions.Zip64Info.RelativeHeaderOffset;
			}
			return Result;
		}

		/// <summary>
		/// Values below 0xFFFFFFFF fit the 32-bit field and are also mirrored into an existing
		/// Zip64 extension. For 0xFFFFFFFF itself and above, the sentinel is stored and the real
		/// value goes into a Zip64 extension on the central header only, since only that header has
		/// this field.
		/// </summary>
		protected internal void SetLocalHeaderOffset(ulong Value)
		{
			if (Value < 0xFFFFFFFFL)
			{
				FCentralFileHeader.LocalHeaderOffset = (uint)Value;
				if (FCentralFileHeader.Extensions.Zip64Info != null)
				{
					FCentralFileHeader.Extensions.Zip64Info.RelativeHeaderOffset = Value;
				}
			}
			else
			{
				FCentralFileHeader.LocalHeaderOffset = (uint)0xFFFFFFFFL;
				FCentralFileHeader.Extensions.AddExtension(1u);
				FCentralFileHeader.Extensions.Zip64Info.RelativeHeaderOffset = Value;
			}
		}

		/// <summary>
		/// The data offset is known only from a loaded local header, and is 0 otherwise.
		/// </summary>
		protected internal ulong GetDataOffset()
		{
			ulong Result;
			if (FLocalHeaderLoaded)
			{
				Result = FLocalFileHeader.DataOffset;
			}
			else
			{
				Result = 0;
			}
			return Result;
		}

		/// <summary>
		/// An entry with only a local header reports disk 0. Otherwise the 16-bit field is used,
		/// and 65535 is the sentinel that defers to the Zip64 extension's DiskStart.
		/// </summary>
		protected internal uint GetDiskNumberStart()
		{
			uint Result;
			if (FLocalHeaderLoaded && !FCentralHeaderLoaded)
			{
				Result = 0;
			}
			else
			{
				Result = FCentralFileHeader.DiskNumberStart;
				if (Result == 65535 && FCentralFileHeader.Extensions.Zip64Info != null)
					Result = FCentralFileHeader.Extensions.Zip64Info.DiskStart;
			}
			return Result;
		}

		/// <summary>
		/// Uses the same sentinel scheme as the offset: values below 65535 fit the field, and
		/// anything else stores 65535 and moves the value into a central Zip64 extension.
		/// </summary>
		protected internal void SetDiskNumberStart(uint Value)
		{
			if (Value < 65535)
			{
				FCentralFileHeader.DiskNumberStart = Value;
				if (FCentralFileHeader.Extensions.Zip64Info != null)
				{
					FCentralFileHeader.Extensions.Zip64Info.DiskStart = Value;
				}
			}
			else
			{
				FCentralFileHeader.DiskNumberStart = 65535;
				FCentralFileHeader.Extensions.AddExtension(1u);
				FCentralFileHeader.Extensions.Zip64Info.DiskStart = Value;
			}
		}

		/// <summary>
		/// The entry comment is kept as raw bytes in the central header only.
		/// </summary>
		protected internal byte[] GetComment()
		{
			return FCentralFileHeader.Comment;
		}

		protected internal void SetComment(byte[] Value)
		{
			FCentralFileHeader.Comment = Value;
		}

		/// <summary>
		/// Picks the active header copy. When its 32-bit size is the 0xFFFFFFFF sentinel and a
		/// Zip64 extension exists, the 64-bit value from the extension is returned; without the
		/// extension the sentinel itself is returned.
		/// </summary>
		protected internal override ulong GetCompressedSize()
		{
			ulong Result;
			if (FLocalHeaderLoaded && !FCentralHeaderLoaded)
			{
				Result = FLocalFileHeader.CompressedSize;
				if (Result == 0xFFFFFFFFL && FLocalFileHeader.Extensions.Zip64Info != null)
				{
					Result = FLocalFileHeader.Extensions.Zip64Info.CompressedSize;
				}
			}
			else
			{
				Result = FCentralFileHeader.CompressedSize;
				if (Result == 0xFFFFFFFFL && FCentralFileHeader.Extensions.Zip64Info != null)
				{
					Result = FCentralFileHeader.Extensions.Zip64Info.CompressedSize;
				}
			}
			return Result;
		}

		/// <summary>
		/// Switches to Zip64 when either the compressed size or FileSize reaches 0xFFFFFFFF, so
		/// both sizes move together. Example: with FileSize 5,000,000,000 and Value 3,000,000,000,
		/// the sentinel is still written to both headers and 3,000,000,000 goes into each Zip64
		/// extension.
		/// </summary>
		protected internal override void SetCompressedSize(ulong Value)
		{
			if (Value < 0xFFFFFFFFL && FileSize < 0xFFFFFFFFL)
			{
				FLocalFileHeader.CompressedSize = (uint)Value;
				FCentralFileHeader.CompressedSize = (uint)Value;
				// An existing Zip64 extension is kept in step even when the 32-bit field is
				// enough.
				if (FLocalFileHeader.Extensions.Zip64Info != null)
				{
					FLocalFileHeader.Extensions.Zip64Info.CompressedSize = Value;
				}
				if (FCentralFileHeader.Extensions.Zip64Info != null)
				{
					FCentralFileHeader.Extensions.Zip64Info.CompressedSize = Value;
				}
			}
			else
			{
				FLocalFileHeader.CompressedSize = (uint)0xFFFFFFFFL;
				FLocalFileHeader.Extensions.AddExtension(1u);
				FLocalFileHeader.Extensions.Zip64Info.CompressedSize = Value;
				FCentralFileHeader.CompressedSize = (uint)0xFFFFFFFFL;
				FCentralFileHeader.Extensions.AddExtension(1u);
				FCentralFileHeader.Extensions.Zip64Info.CompressedSize = Value;
			}
		}

		/// <summary>
		/// Creation time is known only for host 3 with an available Unix create time. Otherwise the
		/// result is a DateTime with zero ticks.
		/// </summary>
		protected internal override DateTime GetFileDateCreated()
		{
			DateTime Result = new DateTime(0);
			if (FileAttributesCompatibility == 3 && UnixAttributes.CreateTimeAvailable)
				Result = UnixAttributes.CreateTime;
			return Result;
		}

		/// <summary>
		/// Ignored unless the host byte is 3, so FileAttributesCompatibility has to be set first.
		/// </summary>
		protected internal override void SetFileDateCreated(DateTime Value)
		{
			if (FileAttributesCompatibility == 3)
				UnixAttributes.CreateTime = Value;
		}

		/// <summary>
		/// Starts from the DOS-side modify time and prefers the Unix modify time on host 3 when it
		/// is available.
		/// </summary>
		protected internal override DateTime GetFileDateModified()
		{
			DateTime Result = Attributes.ModTime;
			if (FileAttributesCompatibility == 3 && UnixAttributes.ModifyTimeAvailable)
				Result = UnixAttributes.ModifyTime;
			return Result;
		}

		/// <summary>
		/// Always writes the DOS-side time, and also writes the Unix time on host 3.
		/// </summary>
		protected internal override void SetFileDateModified(DateTime Value)
		{
			Attributes.ModTime = Value;
			if (FileAttributesCompatibility == 3)
				UnixAttributes.ModifyTime = Value;
		}

		/// <summary>
		/// Same rule as the creation time: host 3 with an available access time, otherwise zero
		/// ticks.
		/// </summary>
		protected internal override DateTime GetFileDateAccessed()
		{
			DateTime Result = new DateTime(0);
			if (FileAttributesCompatibility == 3 && UnixAttributes.AccessTimeAvailable)
				Result = UnixAttributes.AccessTime;
			return Result;
		}

		protected internal override void SetFileDateAccessed(DateTime Value)
		{
			if (FileAttributesCompatibility == 3)
				UnixAttributes.AccessTime = Value;
		}

		protected internal override string GetFileName()
		{
			return FFileNameLastComponent;
		}

		/// <summary>
		/// Renames the entry within the parent's maps. The trimmed name is rejected silently if the
		/// parent's exact map already holds it, which includes setting the current name again.
		/// Otherwise the old keys are removed, the new ones are added, and FFileName is rebuilt
		/// from the parent path with "/" appended for directories. Only the exact map is checked
		/// for a clash. FParent must be set before this runs, or the entry is not registered.
		/// </summary>
		protected internal override void SetFileName(string Value)
		{
			string Trimmed = PathTrim(Value);
			if (Parent != null && Parent.FEntriesDict.ContainsKey(Trimmed))
				return;
			if (Parent != null && FFileNameLastComponent != null && FFileNameLastComponent.Length > 0)
			{
				Parent.FEntriesDict.Remove(FFileNameLastComponent);
				Parent.FEntriesDictNoCase.Remove(StringToLower(FFileNameLastComponent));
			}
			FFileNameLastComponent = Trimmed;
			if (Parent != null && FFileNameLastComponent != null && FFileNameLastComponent.Length > 0)
			{
				Parent.FEntriesDict.SetItem(FFileNameLastComponent, this);
				Parent.FEntriesDictNoCase.SetItem(StringToLower(FFileNameLastComponent), this);
			}
			// The full name is rebuilt from the parent's Path, which recurses up to the root.
			if (Parent != null)
				FFileName = ZipPathReverseSlashes(PathConcatenate(Parent.Path, FFileNameLastComponent));
			else
				FFileName = FFileNameLastComponent;
			if (IsDirectory)
				FFileName += "/";
		}

		/// <summary>
		/// Follows the same active-copy and 0xFFFFFFFF sentinel rules as the compressed size.
		/// </summary>
		protected internal override ulong GetFileSize()
		{
			ulong Result;
			if (FLocalHeaderLoaded && !FCentralHeaderLoaded)
			{
				Result = FLocalFileHeader.OriginalSize;
				if (Result == 0xFFFFFFFFL && FLocalFileHeader.Extensions.Zip64Info != null)
					Result = FLocalFileHeader.Extensions.Zip64Info.OriginalSize;
			}
			else
			{
				Result = FCentralFileHeader.OriginalSize;
				if (Result == 0xFFFFFFFFL && FCentralFileHeader.Extensions.Zip64Info != null)
					Result = FCentralFileHeader.Extensions.Zip64Info.OriginalSize;
			}
			return Result;
		}

		/// <summary>
		/// Below 0xFFFFFFFF the 32-bit fields are used and any Zip64 extension is mirrored.
		/// Otherwise both headers get the sentinel plus a Zip64 value.
		/// </summary>
		protected internal override void SetFileSize(ulong Value)
		{
			if (Value < 0xFFFFFFFFL)
			{
				FLocalFileHeader.OriginalSize = (uint)Value;
				FCentralFileHeader.OriginalSize = (uint)Value;
				if (FLocalFileHeader.Extensions.Zip64Info != null)
				{
					FLocalFileHeader.Extensions.Zip64Info.OriginalSize = Value;
				}
				if (FCentralFileHeader.Extensions.Zip64Info != null)
				{
					FCentralFileHeader.Extensions.Zip64Info.OriginalSize = Value;
				}
			}
			else
			{
				FLocalFileHeader.OriginalSize = (uint)0xFFFFFFFFL;
				FLocalFileHeader.Extensions.AddExtension(1u);
				FLocalFileHeader.Extensions.Zip64Info.OriginalSize = Value;
				FCentralFileHeader.OriginalSize = (uint)0xFFFFFFFFL;
				FCentralFileHeader.Extensions.AddExtension(1u);
				FCentralFileHeader.Extensions.Zip64Info.OriginalSize = Value;
				// Re-stores the current compressed size, because SetCompressedSize moves to Zip64
				// whenever FileSize needs it. Example: a central CompressedSize of 1000 is read
				// back as 1000 and rewritten as the sentinel, with 1000 in the Zip64 extensions.
				SetCompressedSize(GetCompressedSize());
			}
		}

		protected internal override bool GetIsDirectory()
		{
			return FIsDirectory;
		}

		/// <summary>
		/// Acts only when the flag changes. The last component is captured first, then the flag is
		/// flipped and RefreshFileName rebuilds FFileName with or without the trailing "/", and
		/// finally the DOS directory bit follows. The parent's maps are left alone because the last
		/// component stays the same.
		/// </summary>
		protected internal override void SetIsDirectory(bool Value)
		{
			if (Value != IsDirectory)
			{
				string fn = FileName;
				FIsDirectory = Value;
				RefreshFileName(fn);
				FAttributes.Directory = Value;
			}
		}

		/// <summary>
		/// WinZip AES is detected by the marker method 99 in the active header copy.
		/// </summary>
		protected internal bool GetWinZipEncryption()
		{
			return FLocalHeaderLoaded && !FCentralHeaderLoaded ? FLocalFileHeader.CompressionMethod == 99 : FCentralFileHeader.CompressionMethod == 99;
		}

		/// <summary>
		/// The early return on no change matters, because enabling twice would save 99 into the AES
		/// extension as the real method. Each header is switched on its own: enabling saves its
		/// method into a new AES extension before setting 99, and disabling restores the saved
		/// method before removing the extension.
		/// </summary>
		protected internal void SetWinZipEncryption(bool Value)
		{
			if (Value == WinZipEncryption)
				return;
			if (Value)
			{
				FLocalFileHeader.Extensions.AddExtension(39169u);
				FLocalFileHeader.Extensions.WinZipAesInfo.ActualCompressionMethod = FLocalFileHeader.CompressionMethod;
				FLocalFileHeader.CompressionMethod = 99;
				FCentralFileHeader.Extensions.AddExtension(39169u);
				FCentralFileHeader.Extensions.WinZipAesInfo.ActualCompressionMethod = FCentralFileHeader.CompressionMethod;
				FCentralFileHeader.CompressionMethod = 99;
			}
			else
			{
				FLocalFileHeader.CompressionMethod = FLocalFileHeader.Extensions.WinZipAesInfo.ActualCompressionMethod;
				FLocalFileHeader.Extensions.RemoveExtensionByType(39169u, -1);
				FCentralFileHeader.CompressionMethod = FCentralFileHeader.Extensions.WinZipAesInfo.ActualCompressionMethod;
				FCentralFileHeader.Extensions.RemoveExtensionByType(39169u, -1);
			}
		}

		/// <summary>
		/// Returns 0 when the entry is not AES-encrypted or when the active copy lacks the AES
		/// extension.
		/// </summary>
		protected internal uint GetWinZipEncryptionVersion()
		{
			uint Result = 0;
			if (WinZipEncryption)
			{
				if (FLocalHeaderLoaded && !FCentralHeaderLoaded)
				{
					if (FLocalFileHeader.Extensions.WinZipAesInfo != null)
						Result = FLocalFileHeader.Extensions.WinZipAesInfo.Version;
				}
				else
				{
					if (FCentralFileHeader.Extensions.WinZipAesInfo != null)
						Result = FCentralFileHeader.Extensions.WinZipAesInfo.Version;
				}
			}
			return Result;
		}

		/// <summary>
		/// Only versions 1 and 2 are accepted, and any other value throws. On an entry without
		/// WinZip encryption the call does nothing, even for invalid values.
		/// </summary>
		protected internal void SetWinZipEncryptionVersion(uint Value)
		{
			if (WinZipEncryption)
			{
				if (Value == 1 || Value == 2)
				{
					FLocalFileHeader.Extensions.WinZipAesInfo.Version = Value;
					FCentralFileHeader.Extensions.WinZipAesInfo.Version = Value;
				}
				else
				{
					throw new EElZipFatalError(124931, "Invalid property value");
				}
			}
		}

		/// <summary>
		/// Translates the stored strength code into bits: 1 is 128, 2 is 192 and 3 is 256. Any
		/// other code is returned unchanged, and a non-AES entry gives 0.
		/// </summary>
		protected internal uint GetWinZipAesKeySize()
		{
			uint Result = 0;
			if (WinZipEncryption)
			{
				if (LocalHeaderLoaded && !FCentralHeaderLoaded)
				{
					if (FLocalFileHeader.Extensions.WinZipAesInfo != null)
						Result = FLocalFileHeader.Extensions.WinZipAesInfo.KeyStrength;
				}
				else
				{
					if (FCentralFileHeader.Extensions.WinZipAesInfo != null)
						Result = FCentralFileHeader.Extensions.WinZipAesInfo.KeyStrength;
				}
				if (Result == 1)
				{
					Result = 128;
				}
				else if (Result == 2)
				{
					Result = 192;
				}
				else if (Result == 3)
				{
					Result = 256;
				}
			}
			return Result;
		}

		/// <summary>
		/// Inverse of the getter: only 128, 192 and 256 are accepted, others throw, and the code is
		/// written to both headers' AES extensions. On a non-AES entry the call is ignored, so
		/// WinZipEncryption has to be enabled first.
		/// </summary>
		protected internal void SetWinZipAesKeySize(uint Value)
		{
			if (WinZipEncryption)
			{
				uint keyStrengthVal;
				if (Value == 128)
				{
					keyStrengthVal = 1;
				}
				else if (Value == 192)
				{
					keyStrengthVal = 2;
				}
				else if (Value == 256)
				{
					keyStrengthVal = 3;
				}
				else
				{
					throw new EElZipFatalError(124931, "Invalid property value");
				}
				FLocalFileHeader.Extensions.WinZipAesInfo.KeyStrength = (byte)keyStrengthVal;
				FCentralFileHeader.Extensions.WinZipAesInfo.KeyStrength = (byte)keyStrengthVal;
			}
		}

		/// <summary>
		/// Rebuilds both name fields from Value the same way SetFileName does, but without the
		/// duplicate check and without touching the parent's maps. If Value differs from the old
		/// component, those maps keep the old key.
		/// </summary>
		protected internal void RefreshFileName(string Value)
		{
			FFileNameLastComponent = PathTrim(Value);
			if (Parent != null)
				FFileName = ZipPathReverseSlashes(PathConcatenate(Parent.Path, FFileNameLastComponent));
			else
				FFileName = FFileNameLastComponent;
			if (IsDirectory)
				FFileName += "/";
		}

		protected internal int GetSignatureCount()
		{
			return FSignatures.Count;
		}

		/// <summary>
		/// An entry counts as signed when at least one signature was loaded from its central
		/// header.
		/// </summary>
		protected internal bool GetSigned()
		{
			return FSignatures.Count > 0;
		}

		protected internal TElZipArchiveDirectoryEntry GetParent()
		{
			return FParent as TElZipArchiveDirectoryEntry;
		}

		protected internal TElZipArchiveDirectoryEntry GetEntries(int Index)
		{
			return InternalGetEntries(Index) as TElZipArchiveDirectoryEntry;
		}

		/// <summary>
		/// An out-of-range index returns null instead of throwing.
		/// </summary>
		protected internal TElZipStrongEncryptionSignatureInfo GetSignature(int Index)
		{
			return Index >= 0 && Index < FSignatures.Count ? (FSignatures[Index] as TElZipStrongEncryptionSignatureInfo) : null;
		}
		
		public TElZipArchiveDirectoryEntry() : this(null)
		{
		}

		public TElZipArchiveDirectoryEntry(TElBaseArchive Owner) : base(Owner)
		{
			// An owner, when given, must be a TElZipReader; the parameterless constructor passes
			// null.
			if (Owner != null && !(Owner is TElZipReader))
				throw new EElZipFatalError(124929, "Invalid class owner");
			// Every owned object is created here, so the accessors use the header copies and
			// attribute objects without null checks. Both loaded flags start false, which makes
			// the central copy the active one.
			FSignatures = new TSBDisposableObjectList();
			FAttributes = new TElZipDosFileAttributes();
			FUnixAttributes = new TElZipUnixFileAttributes();
			FExtractionPath = "";
			FExtractionStream = null;
			FInputPath = "";
			FInputStream = null;
			FFreeInputStream = false;
			FInputData = EmptyArray();
			FLocalFileHeader = new TElZipLocalFileHeader();
			FCentralFileHeader = new TElZipCentralFileHeader();
			FLocalHeaderLoaded = false;
			FCentralHeaderLoaded = false;
			FStrongEncryptionInfoLoaded = false;
			FStrongEncryptionInfo = new TElZipStrongEncryptionInfo();
			FProcess = true;
			FAlreadyCompressed = false;
			FFileName = "";
			FFileNameLastComponent = "";
			FEntriesDict = new TElDictionary();
			FEntriesDictNoCase = new TElDictionary();
			// These assignments go through the setters: version to extract 10 goes to both
			// headers, and VersionMadeBy 20 has high byte 0, which makes the host system 0 until
			// it is changed.
			VersionToExtract = 10;
			VersionMadeBy = 20;
		}

		/// <summary>
		/// ClearEntries runs first because it frees every child recursively and empties the name
		/// maps, which are freed afterwards. Streams are only dropped, not closed, and
		/// FreeInputStream is not consulted here.
		/// </summary>
		public override void Destroy()
		{
			ClearEntries();
			ClearSignatures();
			object tmpvar = FAttributes;
			FreeAndNil(ref tmpvar);
			FAttributes = (TElZipDosFileAttributes) tmpvar;
			tmpvar = FUnixAttributes;
			FreeAndNil(ref tmpvar);
			FUnixAttributes = (TElZipUnixFileAttributes) tmpvar;
			tmpvar = FCentralFileHeader;
			FreeAndNil(ref tmpvar);
			FCentralFileHeader = (TElZipCentralFileHeader) tmpvar;
			tmpvar = FLocalFileHeader;
			FreeAndNil(ref tmpvar);
			FLocalFileHeader = (TElZipLocalFileHeader) tmpvar;
			tmpvar = FStrongEncryptionInfo;
			FreeAndNil(ref tmpvar);
			FStrongEncryptionInfo = (TElZipStrongEncryptionInfo) tmpvar;
			tmpvar = FEntriesDict;
			FreeAndNil(ref tmpvar);
			FEntriesDict = (TElDictionary) tmpvar;
			tmpvar = FEntriesDictNoCase;
			FreeAndNil(ref tmpvar);
			FEntriesDictNoCase = (TElDictionary) tmpvar;
			tmpvar = FSignatures;
			FreeAndNil(ref tmpvar);
			FSignatures = (TSBDisposableObjectList) tmpvar;
			ReleaseString(ref FExtractionPath);
			ReleaseString(ref FInputPath);
			ReleaseString(ref FFileName);
			ReleaseString(ref FFileNameLastComponent);
			FExtractionStream = null;
			FInputStream = null;
			ReleaseArray(ref FInputData);
			base.Destroy();
		}

		/// <summary>
		/// Drops signatures and frees all child entries, but leaves the headers, name and
		/// attributes as they are.
		/// </summary>
		public void Clear()
		{
			ClearSignatures();
			ClearEntries();
		}

		/// <summary>
		/// Returns the existing entry for APath if one exists. Otherwise it creates the missing
		/// chain: each intermediate component becomes a directory entry, reused when already
		/// present, and the call recurses into it with the rest of the path. A file entry returns
		/// null. New entries are reported to the owning reader through DoEntryAdded.
		/// </summary>
		public TElZipArchiveDirectoryEntry AddEntry(string APath)
		{
			TElZipArchiveDirectoryEntry Result;
			if (!IsDirectory)
			{
				Result = null;
				return Result;
			}
			Result = EntryWithPath(APath);
			if (Result != null)
				return Result;
			string Head = ZipPathFirstComponent(APath);
			// An empty head means APath is taken whole as the name of a child of this directory.
			if (Head == null || Head.Length == 0)
			{
				Result = new TElZipArchiveDirectoryEntry(FOwner);
				// FParent is set before FileName so SetFileName can register the child in this
				// directory's maps.
				Result.FParent = this;
				Result.FileName = APath;
				// A directory-like path turns on IsDirectory, which rebuilds the full name with a
				// trailing "/".
				if (PathIsDirectory(APath))
					Result.IsDirectory = true;
				AddEntry(Result);
				(FOwner as TElZipReader).DoEntryAdded(Result);
			}
			else
			{
				TElZipArchiveDirectoryEntry Temp = EntryWithName(Head) as TElZipArchiveDirectoryEntry;
				if (Temp == null)
				{
					Temp = new TElZipArchiveDirectoryEntry(FOwner);
					Temp.FParent = this;
					Temp.FileName = Head;
					Temp.IsDirectory = true;
					AddEntry(Temp);
					(FOwner as TElZipReader).DoEntryAdded(Temp);
				}
				Result = Temp.AddEntry(PathCutFirstComponent(APath));
			}
			ReleaseString(ref Head);
			return Result;
		}

		/// <summary>
		/// Adds APath as a single child name without splitting it into components, and returns an
		/// existing child when EntryWithPath finds one. EntryWithPath's whole-name fallback is what
		/// lets such names be found again.
		/// </summary>
		public TElZipArchiveDirectoryEntry AddUnparsedEntry(string APath)
		{
			if (!IsDirectory)
			{
				TElZipArchiveDirectoryEntry Result = null;
				return Result;
			}
			{
				TElZipArchiveDirectoryEntry Result = EntryWithPath(APath);
				if (Result != null)
					return Result;
				Result = new TElZipArchiveDirectoryEntry(FOwner);
				Result.FParent = this;
				Result.FileName = APath;
				if (PathIsDirectory(APath))
					Result.IsDirectory = true;
				AddEntry(Result);
				
				(FOwner as TElZipReader).DoEntryAdded(Result);
				return Result;
			}
		}

		/// <summary>
		/// Works like AddEntry but does not look up the full path first. Only intermediate
		/// directories are reused, and a new object is created for the last component every time.
		/// </summary>
		public TElZipArchiveDirectoryEntry AddNewEntry(string APath)
		{
			if (!IsDirectory)
			{
				TElZipArchiveDirectoryEntry Result = null;
				return Result;
			}
			{
				TElZipArchiveDirectoryEntry Result;
				string Head = ZipPathFirstComponent(APath);
				if (Head == null || Head.Length == 0)
				{
					Result = new TElZipArchiveDirectoryEntry(FOwner);
					Result.FParent = this;
					Result.FileName = APath;
					if (PathIsDirectory(APath))
						Result.IsDirectory = true;
					AddEntry(Result);
					
					(FOwner as TElZipReader).DoEntryAdded(Result);
				}
				else
				{
					TElZipArchiveDirectoryEntry Temp = EntryWithName(Head);
					if (Temp == null)
					{
						Temp = new TElZipArchiveDirectoryEntry(FOwner);
						Temp.FParent = this;
						Temp.FileName = Head;
						Temp.IsDirectory = true;
						AddEntry(Temp);
						
						(FOwner as TElZipReader).DoEntryAdded(Temp);
					}
					Result = Temp.AddNewEntry(PathCutFirstComponent(APath));
				}
				ReleaseString(ref Head);
				return Result;
			}
		}

		/// <summary>
		/// Empties the entry's own subtree, reports the removal, and drops its keys from both maps
		/// before the base removal. Entry.FileName returns the last component, which is the same
		/// key SetFileName registered.
		/// </summary>
		public bool RemoveEntry(TElZipArchiveDirectoryEntry Entry)
		{
			Entry.ClearEntries();
			(FOwner as TElZipReader).DoEntryRemoved(Entry);
			FEntriesDict.Remove(Entry.FileName);
			FEntriesDictNoCase.Remove(StringToLower(Entry.FileName));
			return base.InternalRemoveEntry(Entry);
		}

		public bool RemoveEntry(string APath)
		{
			return RemoveEntry(APath, true);
		}

		/// <summary>
		/// Walks the path one component at a time, optionally case-insensitive, and removes the
		/// final match. A file entry or any missing component gives false.
		/// </summary>
		public bool RemoveEntry(string APath, bool CaseSensitive)
		{
			bool Result = false;
			if (!IsDirectory)
			{
				return Result;
			}
			string Head = ZipPathFirstComponent(APath);
			if (Head == null || Head.Length == 0)
			{
				TElZipArchiveDirectoryEntry Temp = EntryWithName(APath, CaseSensitive);
				if (Temp != null)
				{
					Result = RemoveEntry(Temp);
				}
			}
			else
			{
				TElZipArchiveDirectoryEntry Temp = EntryWithName(Head, CaseSensitive);
				if (Temp != null)
				{
					Result = Temp.RemoveEntry(PathCutFirstComponent(APath), CaseSensitive);
				}
			}
			ReleaseString(ref Head);
			return Result;
		}

		/// <summary>
		/// Works depth first: each child clears its own children, is reported removed to the owner,
		/// and is freed. Then the list and both maps are emptied, so no key still points at a freed
		/// entry.
		/// </summary>
		protected internal override void ClearEntries()
		{
			int i;
			int tmp = FEntries.Count - 1;
			TElZipArchiveDirectoryEntry Entry;
			i = 0;
			if (i <= tmp)
			{
				tmp++;
				do
				{
					Entry = FEntries[i] as TElZipArchiveDirectoryEntry;
					Entry.ClearEntries();
					(FOwner as TElZipReader).DoEntryRemoved(Entry);
					object tmpvar = Entry;
					FreeAndNil(ref tmpvar);
					Entry = (TElZipArchiveDirectoryEntry) tmpvar;
					i++;
				}
				while (!(i == tmp));
			}
			FEntries.Clear();
			FEntriesDict.Clear();
			FEntriesDictNoCase.Clear();
		}

		public int RemoveEntries(string Filter)
		{
			int Result;
			Result = 0;
			return Result;
		}

		public TElZipArchiveDirectoryEntry EntryWithName(string AName)
		{
			return EntryWithName(AName, true);
		}

		/// <summary>
		/// Names are trimmed with PathTrim before lookup, and a case-insensitive lookup lowercases
		/// the name and uses the second map. A file entry has no children and returns null.
		/// </summary>
		public TElZipArchiveDirectoryEntry EntryWithName(string AName, bool CaseSensitive)
		{
			TElZipArchiveDirectoryEntry Result = null;
			if (!IsDirectory)
			{
				return Result;
			}
			string Trimmed = PathTrim(AName);
			try
			{
				if (CaseSensitive)
				{
					Result = FEntriesDict.GetItem(Trimmed) as TElZipArchiveDirectoryEntry;
				}
				else
				{
					Result = FEntriesDictNoCase.GetItem(StringToLower(Trimmed)) as TElZipArchiveDirectoryEntry;
				}
			}
			finally
			{
				ReleaseString(ref Trimmed);
			}
			return Result;
		}

		public TElZipArchiveDirectoryEntry EntryWithPath(string APath)
		{
			return EntryWithPath(APath, true);
		}

		/// <summary>
		/// Resolves the path component by component. If no child matches the first component, the
		/// whole path is tried as one name, so entries added by AddUnparsedEntry are still found,
		/// and an exception during that fallback yields null.
		/// </summary>
		public TElZipArchiveDirectoryEntry EntryWithPath(string APath, bool CaseSensitive)
		{
			TElZipArchiveDirectoryEntry Result;
			if (!IsDirectory)
			{
				Result = null;
				return Result;
			}
			string Head = ZipPathFirstComponent(APath);
			if (Head == null || Head.Length == 0)
			{
				Result = EntryWithName(APath, CaseSensitive);
			}
			else
			{
				TElZipArchiveDirectoryEntry Temp;
				Temp = EntryWithName(Head, CaseSensitive);
				if (Temp == null)
				{
					try
					{
						Result = EntryWithName(APath, CaseSensitive);
					}
					catch (Exception)
					{
						Result = null;
					}
				}
				else
				{
					Result = Temp.EntryWithPath(PathCutFirstComponent(APath), CaseSensitive);
				}
			}
			ReleaseString(ref Head);
			return Result;
		}
		
		public bool LocalHeaderLoaded
		{
			get { return FLocalHeaderLoaded; }
		}

		public bool CentralHeaderLoaded
		{
			get { return FCentralHeaderLoaded; }
		}

		/// <summary>
		/// Settable, so a caller can make UpdateInternalFileData write FStrongEncryptionInfo even
		/// when no header supplied it.
		/// </summary>
		public bool StrongEncryptionInfoLoaded
		{
			get { return FStrongEncryptionInfoLoaded; }
			set { FStrongEncryptionInfoLoaded = value; }
		}

		public TElZipArchiveDirectoryEntry Parent
		{
			get { return GetParent(); }
		}

		/// <summary>
		/// The IndexerName attribute gives this indexer the name Entries. The result is cast with
		/// as, so a child of another entry type comes back as null.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Entries")]
		public TElZipArchiveDirectoryEntry this[int Index]
		{
			get { return GetEntries(Index); }
		}

		public string Path
		{
			get { return GetPath(); }
		}

		/// <summary>
		/// Reading uses the active header copy, and writing sets both copies.
		/// </summary>
		public uint Flags
		{
			get { return GetFlags(); }
			set { SetFlags(value); }
		}

		public uint CompressionMethod
		{
			get { return GetCompressionMethod(); }
			set { SetCompressionMethod(value); }
		}

		public uint CompressionLevel
		{
			get { return GetCompressionLevel(); }
			set { SetCompressionLevel(value); }
		}

		public uint CRC32
		{
			get { return GetCRC32(); }
			set { SetCRC32(value); }
		}

		public uint VersionToExtract
		{
			get { return GetVersionToExtract(); }
			set { SetVersionToExtract(value); }
		}

		public uint VersionMadeBy
		{
			get { return GetVersionMadeBy(); }
			set { SetVersionMadeBy(value); }
		}

		/// <summary>
		/// The host system byte: 0 and 3 select DOS or Unix attribute handling above, and 10 also
		/// enables the NTFS time extension.
		/// </summary>
		public byte FileAttributesCompatibility
		{
			get { return GetFileAttributesCompatibility(); }
			set { SetFileAttributesCompatibility(value); }
		}

		public bool Encrypted
		{
			get { return GetEncrypted(); }
			set { SetEncrypted(value); }
		}

		public bool Signed
		{
			get { return GetSigned(); }
		}

		public bool StrongEncryption
		{
			get { return GetStrongEncryption(); }
			set { SetStrongEncryption(value); }
		}

		public bool WinZipEncryption
		{
			get { return GetWinZipEncryption(); }
			set { SetWinZipEncryption(value); }
		}

		public uint WinZipEncryptionVersion
		{
			get { return GetWinZipEncryptionVersion(); }
			set { SetWinZipEncryptionVersion(value); }
		}

		public uint WinZipAesKeySize
		{
			get { return GetWinZipAesKeySize(); }
			set { SetWinZipAesKeySize(value); }
		}

		public bool LocalHeaderMasked
		{
			get { return GetLocalHeaderMasked(); }
			set { SetLocalHeaderMasked(value); }
		}

		public ulong LocalHeaderOffset
		{
			get { return GetLocalHeaderOffset(); }
			set { SetLocalHeaderOffset(value); }
		}

		public ulong DataOffset
		{
			get { return GetDataOffset(); }
		}

		public uint DiskNumberStart
		{
			get { return GetDiskNumberStart(); }
			set { SetDiskNumberStart(value); }
		}

		public TElZipStrongEncryptionInfo StrongEncryptionInfo
		{
			get { return FStrongEncryptionInfo; }
		}

		public int SignatureCount
		{
			get { return GetSignatureCount(); }
		}

		public TElZipStrongEncryptionSignatureInfo get_Signatures(int Index)
		{
			return GetSignature(Index);
		}

		public bool Process
		{
			get { return FProcess; }
			set { FProcess = value; }
		}

		public TElZipDosFileAttributes Attributes
		{
			get { return FAttributes; }
		}

		public TElZipUnixFileAttributes UnixAttributes
		{
			get { return FUnixAttributes; }
		}

		public byte[] Comment
		{
			get { return GetComment(); }
			set { SetComment(value); }
		}

		public string ExtractionPath
		{
			get { return FExtractionPath; }
			set { FExtractionPath = value; }
		}

		public Stream ExtractionStream
		{
			get { return FExtractionStream; }
			set { FExtractionStream = value; }
		}

		public string InputPath
		{
			get { return FInputPath; }
			set { FInputPath = value; }
		}

		/// <summary>
		/// A plain reference that this class neither opens nor closes. FreeInputStream is only
		/// stored here.
		/// </summary>
		public Stream InputStream
		{
			get { return FInputStream; }
			set { FInputStream = value; }
		}

		/// <summary>
		/// Starts as an empty array, and Destroy releases it.
		/// </summary>
		public byte[] InputData
		{
			get { return FInputData; }
			set { FInputData = value; }
		}

		public bool FreeInputStream
		{
			get { return FFreeInputStream; }
			set { FFreeInputStream = value; }
		}

	}
}
