/*
 * Represents one node of an in-memory tar archive tree, either a file or a directory, and converts
 * between its attributes and the 512-byte tar header. LoadFromTarFileHeader parses the octal text
 * fields of a parsed header into FAttributes, and SaveHeaderToStream writes them back as octal
 * text with a computed checksum. Directories keep their children in the inherited FEntries list
 * and in two dictionaries keyed by last name component: one exact and one lowercased. SetFileName
 * keeps those parent dictionaries and the full stored name in step. AddEntry, RemoveEntry and
 * EntryWithPath walk a path one component at a time, recursing into child directories.
 */
using System;
using System.Collections.Generic;
using SBUtils;
using SBTarEntities;
using SBTarUtils;
using SBStrUtils;
using SBDictionary;
using System.IO;
using SBArcBase;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBTarUtils.__Global;

namespace SBArcTar
{
	/// <summary>
	/// Tar-specific directory entry. FFileName holds the full slash-separated name written to the
	/// header, and FFileNameLastComponent holds the single name exposed as FileName and used as the
	/// dictionary key.
	/// </summary>
	public class TElTarArchiveDirectoryEntry: TElArchiveDirectoryEntry
	{
		protected internal TElTarFileAttributes FAttributes;

		protected internal string FExtractionPath;

		protected internal Stream FExtractionStream;

		protected internal Stream FInputStream;

		protected internal bool FProcess;

		protected internal bool FAlreadyCompressed;

		protected internal UInt64 FCompressedSize;

		protected internal string FFileName;

		protected internal string FFileNameLastComponent;

		protected internal Int64 FLocalHeaderOffset;

		protected internal UInt32 FCheckSum;

		/// <summary>
		/// Exact-case map from a child's last name component to the child, used by case-sensitive
		/// lookups.
		/// </summary>
		protected internal TElDictionary FEntriesDict;

		/// <summary>
		/// Same map keyed by the lowercased name, used when CaseSensitive is false; both maps are
		/// updated together everywhere.
		/// </summary>
		protected internal TElDictionary FEntriesDictNoCase;

		protected internal void LoadFromTarFileHeader(TElTarFileHeader Header)
		{
			FLocalHeaderOffset = Header.LocalHeaderOffset;
			// Numeric header fields are stored as octal text, so each is turned into a string,
			// trimmed and converted, e.g. a mode text of "0000644" gives 420.
			FAttributes.Mode = (UInt32 )Oct2Dec(StringTrim(StringOfBytes(Header.Base.Mode)));
			FAttributes.UID = (UInt32 )Oct2Dec(StringTrim(StringOfBytes(TruncArray(Header.Base.UID))));
			FAttributes.GID = (UInt32 )Oct2Dec(StringTrim(StringOfBytes(TruncArray(Header.Base.GID))));
			// UID and GID are flagged as available only when at least one is nonzero, so a header
			// with both zero reads as having no owner ids.
			if (FAttributes.UID != 0 || FAttributes.GID != 0)
				FAttributes.UIDAndGIDAvailable = true;
			FAttributes.FileSize = (UInt64 )Oct2Dec(StringTrim(StringOfBytes(TruncArray(Header.Base.Size))));
			FAttributes.ModifyTime = UnixTimeToDateTime(Oct2Dec(StringTrim(StringOfBytes(TruncArray(Header.Base.MTime)))));
			FCheckSum = (UInt32 )Oct2Dec(StringTrim(StringOfBytes(Header.Base.CheckSum)));
			// Only the first byte of the type flag field is kept, as a character code.
			FAttributes.FileTypeCode = (char )Header.Base.TypeFlag[0];
			FAttributes.LinkName = StringTrim(StringOfBytes(TruncArray(Header.Base.LinkName)));
			// Owner names, device numbers and prefix exist only in UStar headers, so they are left
			// untouched otherwise.
			if (Header.HasUStar)
			{
				FAttributes.HasUStar = true;
				FAttributes.UName = StringTrim(StringOfBytes(TruncArray(Header.UStar.UName)));
				FAttributes.GName = StringTrim(StringOfBytes(TruncArray(Header.UStar.GName)));
				FAttributes.DevMajor = StringTrim(StringOfBytes(TruncArray(Header.UStar.DevMajor)));
				FAttributes.DevMinor = StringTrim(StringOfBytes(TruncArray(Header.UStar.DevMinor)));
				FAttributes.Prefix = StringTrim(StringOfBytes(TruncArray(Header.UStar.Prefix)));
			}
		}

		/// <summary>
		/// Builds a 512-byte header from the current attributes and writes it at the stream's
		/// current position. The result is true only if the position advanced by exactly 512 bytes.
		/// </summary>
		protected internal bool SaveHeaderToStream(Stream Stream)
		{
			Int64 Pos;
			Int64 Size;
			string CheckSumS = "";
			byte[] Res = null;
			byte[] Arr = null;

			byte[] Bts = EmptyArray();
			TElTarFileHeader Header = new TElTarFileHeader();
			TElBaseTarHeader BaseHeader = new TElBaseTarHeader();
			TElUStarTarHeader UStarHeader = new TElUStarTarHeader();

            bool result;
			try
			{
                // 257 bytes is the size of the base header part; loading a zeroed buffer gives
                // every field a zero starting value before the fields are filled in.
                SetLength(ref Arr, 257);
                BaseHeader.LoadFromBuffer(Arr);
				BaseHeader.Name = ((TElTarWriter )FOwner).FilenameToBytes(FFileName);
				// Converting all values to octal numbers.

				CheckSumS = Dec2Oct(FAttributes.Mode, 7) + '\x0' + "";
				SetLength(ref Bts, 8);
				SBMove(BytesOfString(CheckSumS), 0, Bts, 0, 8);
				BaseHeader.Mode = Bts;

				CheckSumS = Dec2Oct(FAttributes.UID, 7) + '\x0' + "";
				SetLength(ref Bts, 8);
				SBMove(BytesOfString(CheckSumS), 0, Bts, 0, 8);
				BaseHeader.UID = Bts;

				CheckSumS = Dec2Oct(FAttributes.GID, 7) + '\x0' + "";
				SetLength(ref Bts, 8);
				SBMove(BytesOfString(CheckSumS), 0, Bts, 0, 8);
				BaseHeader.GID = Bts;

				CheckSumS = Dec2Oct((long)FAttributes.FileSize, 11) + '\x0' + "";
				SetLength(ref Bts, 12);
				SBMove(BytesOfString(CheckSumS), 0, Bts, 0, 12);
				BaseHeader.Size = Bts;

				CheckSumS = Dec2Oct(DateTimeToUnixTime(FAttributes.ModifyTime), 11) + '\x0' + "";
				SetLength(ref Bts, 12);
				SBMove(BytesOfString(CheckSumS), 0, Bts, 0, 12);
				BaseHeader.MTime = Bts;

                // The link name is cut to at most 99 characters; a null link name yields an empty
                // field.
                SetLength(ref Bts, (int)Min(99, FAttributes.LinkName != null ? FAttributes.LinkName.Length : 0));
                SBMove(BytesOfString(FAttributes.LinkName), 0, Bts, 0, (int)Min(99, FAttributes.LinkName != null ? FAttributes.LinkName.Length : 0));
				BaseHeader.LinkName = Bts;
				BaseHeader.TypeFlag[0] = (byte )FAttributes.FileTypeCode;
				// Header receives a copy of the base fields so that the checksum can be computed
				// over the assembled header.
				Header.Base.Assign(BaseHeader);
				if (FAttributes.HasUStar)
				{
					// The UStar part is the 243 bytes that follow the base part; it is rebuilt
					// from a zeroed buffer.
					SetLength(ref Arr, 243);
                    UStarHeader.LoadFromBuffer(Arr);
					SetLength(ref Bts, 8);
					// The magic is copied as 8 bytes: "ustar", two spaces and a NUL.
					SBMove(BytesOfString("ustar  \0"), 0, Bts, 0, 8);
					UStarHeader.Magic = Bts;
                    SetLength(ref Bts, (int)Min(31, FAttributes.UName != null ? FAttributes.UName.Length : 0));
                    SBMove(BytesOfString(FAttributes.UName), 0, Bts, 0, (int)Min(31, FAttributes.UName != null ? FAttributes.UName.Length : 0));
					UStarHeader.UName = Bts;
                    SetLength(ref Bts, (int)Min(31, FAttributes.GName != null ? FAttributes.GName.Length : 0));
                    SBMove(BytesOfString(FAttributes.GName), 0, Bts, 0, (int)Min(31, FAttributes.GName != null ? FAttributes.GName.Length : 0));
					UStarHeader.GName = Bts;
                    SetLength(ref Bts, (int)Min(7, FAttributes.DevMajor != null ? FAttributes.DevMajor.Length : 0));
                    SBMove(BytesOfString(FAttributes.DevMajor), 0, Bts, 0, (int)Min(7, FAttributes.DevMajor != null ? FAttributes.DevMajor.Length : 0));
					UStarHeader.DevMajor = Bts;
                    SetLength(ref Bts, (int)Min(7, FAttributes.DevMinor != null ? FAttributes.DevMinor.Length : 0));
                    SBMove(BytesOfString(FAttributes.DevMinor), 0, Bts, 0, (int)Min(7, FAttributes.DevMinor != null ? FAttributes.DevMinor.Length : 0));
					UStarHeader.DevMinor = Bts;
                    SetLength(ref Bts, (int)Min(154, FAttributes.Prefix != null ? FAttributes.Prefix.Length : 0));
                    SBMove(BytesOfString(FAttributes.Prefix), 0, Bts, 0, (int)Min(154, FAttributes.Prefix != null ? FAttributes.Prefix.Length : 0));
					UStarHeader.Prefix = Bts;
					Header.HasUStar = true;
					Header.UStar = new TElUStarTarHeader();
					Header.UStar.Assign(UStarHeader);
				}

				// The checksum is written as 6 octal digits, a NUL and a space. It is set only on
				// BaseHeader after the copy to Header, and it is not stored in FCheckSum.
				Size = (long )Header.CalculateCheckSum();
				CheckSumS = Dec2Oct(Size, 6) + '\x0' + " ";
				SetLength(ref Bts, 8);
				SBMove(BytesOfString(CheckSumS), 0, Bts, 0, 8);
				BaseHeader.CheckSum = Bts;
				// Base part goes to bytes 0..256 and UStar part to 257..499; the last 12 bytes of
				// the 512-byte block stay zero.
				SetLength(ref Res, 512);
				Arr = BaseHeader.SaveToBuffer();
				SBMove(Arr, 0, Res, 0, 257);
				Arr = UStarHeader.SaveToBuffer();
				SBMove(Arr, 0, Res, 257, 243);

				Pos = Stream.Position;
				Stream.Write(Res, 0, 512);
				Pos = Stream.Position - Pos;
				if (Pos == 512)
					result = true;
				else
					result = false;
			}
			finally
			{
				object TempObj1 = BaseHeader;
				SBUtils.__Global.FreeAndNil(ref TempObj1);
                BaseHeader = (TElBaseTarHeader)TempObj1;
				object TempObj2 = UStarHeader;
				SBUtils.__Global.FreeAndNil(ref TempObj2);
                UStarHeader = (TElUStarTarHeader)TempObj2;
				object TempObj3 = Header;
				SBUtils.__Global.FreeAndNil(ref TempObj3);
                Header = (TElTarFileHeader)TempObj3;
			}
			return result;
		}

		/// <summary>
		/// Joins the parent's Path with this entry's last component, so the path is built by
		/// recursing up to the root. The root contributes only its own FileName.
		/// </summary>
		protected internal string GetPath()
		{
            string Result;
            TElTarArchiveDirectoryEntry t = this;
            if (t.Parent != null)
                Result = PathConcatenate(t.Parent.Path, t.FileName);
            else
                Result = t.FileName;
			return Result;
		}

		protected internal override string GetFileName()
		{
			return FFileNameLastComponent;
		}

		/// <summary>
		/// Renaming updates the parent's dictionaries: the old key is removed first, otherwise
		/// lookups by the old name would still find this entry. The parent must be set before the
		/// first assignment, or the entry is never registered.
		/// </summary>
		protected internal override void SetFileName(string Value)
		{
            TElTarArchiveDirectoryEntry t = this;
			if (t.Parent != null && FFileNameLastComponent != null && FFileNameLastComponent.Length > 0)
			{
				t.Parent.FEntriesDict.Remove(FFileNameLastComponent);
				t.Parent.FEntriesDictNoCase.Remove(StringToLower(FFileNameLastComponent));
			}

			// FFileName is rebuilt from the parent path with reversed slashes, and a trailing "/"
			// is added for directories; this is the name SaveHeaderToStream writes.
			FFileNameLastComponent = ZipPathTrim(Value);
			if (t.Parent != null && FFileNameLastComponent != null && FFileNameLastComponent.Length > 0)
			{
				t.Parent.FEntriesDict.SetItem(FFileNameLastComponent, this);
				t.Parent.FEntriesDictNoCase.SetItem(StringToLower(FFileNameLastComponent), this);
			}

			string FullFileName;
			if (t.Parent != null)
				FullFileName = PathReverseSlashes(PathConcatenate(t.Parent.Path, FFileNameLastComponent));
			else
				FullFileName = FFileNameLastComponent;
			if (t.IsDirectory)
				FullFileName = FullFileName + "/";

			FFileName = FullFileName;
		}

		protected internal override UInt64 GetFileSize()
		{
			return FAttributes.FileSize;
		}

		protected internal override void SetFileSize(UInt64 Value)
		{
			FAttributes.FileSize = Value;
		}

		protected internal override bool GetIsDirectory()
		{
			return FIsDirectory;
		}

		/// <summary>
		/// Re-assigning the current name forces SetFileName to add or drop the trailing "/" in
		/// FFileName.
		/// </summary>
		protected internal override void SetIsDirectory(bool Value)
		{
            TElTarArchiveDirectoryEntry t = this;
			if (Value != t.IsDirectory)
			{
				string fn = t.FileName;
				FIsDirectory = Value;
				t.FileName = fn;
			}
		}

		protected internal override DateTime GetFileDateModified()
		{
			return FAttributes.ModifyTime;
		}

		protected internal override void SetFileDateModified(DateTime Value)
		{
			FAttributes.ModifyTime = Value;
		}

		protected internal override UInt64 GetCompressedSize()
		{
			return FCompressedSize;
		}

		/// <summary>
		/// The header carries only a modification time, so the creation and access dates read and
		/// write ModifyTime too; setting any of these three overwrites the other two.
		/// </summary>
		protected internal override DateTime GetFileDateCreated()
		{
			return FAttributes.ModifyTime;
		}

		protected internal override DateTime GetFileDateAccessed()
		{
			return FAttributes.ModifyTime;
		}

		protected internal override void SetCompressedSize(UInt64 Value)
		{
			FCompressedSize = Value;
		}

		protected internal override void SetFileDateCreated(DateTime Value)
		{
			FAttributes.ModifyTime = Value;
		}

		protected internal override void SetFileDateAccessed(DateTime Value)
		{
			FAttributes.ModifyTime = Value;
		}

		protected internal TElTarArchiveDirectoryEntry GetParent()
		{
			return FParent as TElTarArchiveDirectoryEntry;
		}

		protected internal TElTarArchiveDirectoryEntry GetEntries(int Index)
		{
            TElTarArchiveDirectoryEntry t = this;
			return t.InternalGetEntries(Index) as TElTarArchiveDirectoryEntry;
		}

        public TElTarArchiveDirectoryEntry()
            : this(null)
        {
        }

        /// <summary>
        /// Owner may be null or must be a TElTarReader; any other archive class raises
        /// EElTarFatalError. New entries start with Process set to true and empty names.
        /// </summary>
        public TElTarArchiveDirectoryEntry(SBArcBase.TElBaseArchive Owner)
            : base(Owner)
        {
            if (Owner != null && !(Owner is TElTarReader))
                throw new EElTarFatalError("Invalid class owner");
            FExtractionPath = "";
            FExtractionStream = null;
            FInputStream = null;
            FAttributes = new TElTarFileAttributes();

            FProcess = true;
            FAlreadyCompressed = false;
            FFileName = "";
            FFileNameLastComponent = "";

            FEntriesDict = new TElDictionary();
            FEntriesDictNoCase = new TElDictionary();
        }

		/// <summary>
		/// Children are cleared first, while the dictionaries still exist, and the dictionaries and
		/// attributes are freed afterwards. Extraction and input streams are only unlinked here,
		/// not freed.
		/// </summary>
		public override void Destroy()
		{
			ClearEntries();
			object TempObj = FEntriesDict;
			SBUtils.__Global.FreeAndNil(ref TempObj);
            FEntriesDict = (TElDictionary)TempObj;
			TempObj = FEntriesDictNoCase;
			SBUtils.__Global.FreeAndNil(ref TempObj);
            FEntriesDictNoCase = (TElDictionary)TempObj;
			TempObj = FAttributes;
			SBUtils.__Global.FreeAndNil(ref TempObj);
            FAttributes = (TElTarFileAttributes)TempObj;
			ReleaseString(ref FExtractionPath);
			ReleaseString(ref FFileName);
			ReleaseString(ref FFileNameLastComponent);
			FExtractionStream = null;
			FInputStream = null;
			base.Destroy();
		}

		public void Clear()
		{
			ClearEntries();
		}

		/// <summary>
		/// Returns the existing entry if APath is already present, otherwise creates it, including
		/// any missing intermediate directories. Returns null when called on a non-directory.
		/// </summary>
		public TElTarArchiveDirectoryEntry AddEntry(string APath)
		{
            TElTarArchiveDirectoryEntry t = this;
			if (!t.IsDirectory)
				return null;
            TElTarArchiveDirectoryEntry Result = t.EntryWithPath(APath);
			if (Result != null)
				return Result;

			string fn = ZipPathFirstComponent(APath);
			// An empty first component means APath names an entry directly inside this directory.
			if (fn != null && fn.Length == 0)
			{
				// adding file itself
				Result = new TElTarArchiveDirectoryEntry(FOwner);
				// FParent is set before FileName so that SetFileName registers the new entry in
				// this directory's dictionaries. IsDirectory is set afterwards, which renames
				// again to append "/".
				Result.FParent = this;
				Result.FileName = APath;
				if (PathIsDirectory(APath))
					Result.IsDirectory = true;
				t.AddEntry(Result);
				((TElTarReader )FOwner).DoEntryAdded(Result);
			}
			else
			{
				// navigate through directories
				TElTarArchiveDirectoryEntry newChild = null;
				// For a path such as "a/b/c", "a" is looked up or created as a directory, and the
				// rest "b/c" is added recursively inside it.
				newChild = t.EntryWithName(fn);
				if (newChild == null)
				{
					newChild = new TElTarArchiveDirectoryEntry(FOwner);
					newChild.FParent = this;
					newChild.FileName = fn;
					newChild.IsDirectory = true;
					t.AddEntry(newChild);
					((TElTarReader )FOwner).DoEntryAdded(newChild);
				}
				Result = newChild.AddEntry(PathCutFirstComponent(APath));
			}
			ReleaseString(ref fn);
			return Result;
		}

		/// <summary>
		/// Like AddEntry, but it does not look for an existing entry at the final level, so an
		/// existing name gets a second entry and the dictionaries then point at the newest one.
		/// </summary>
		public TElTarArchiveDirectoryEntry AddNewEntry(string APath)
		{
            TElTarArchiveDirectoryEntry Result;
            TElTarArchiveDirectoryEntry t = this;
			if (!t.IsDirectory)
				return null;

			string fn = ZipPathFirstComponent(APath);
			if (fn != null && fn.Length == 0)
			{
				// adding file itself
				Result = new TElTarArchiveDirectoryEntry(FOwner);
				Result.FParent = this;
				Result.FileName = APath;
				if (PathIsDirectory(APath))
					Result.IsDirectory = true;
				t.AddEntry(Result);
				((TElTarReader )FOwner).DoEntryAdded(Result);
			}
			else
			{
				// A component ending in ':' is skipped without creating a directory; the remainder
				// is added to this same directory, e.g. "C:/dir/f" adds "dir/f" here.
				if (fn[fn.Length - 1] != ':')
				{
					// navigate through directories
					TElTarArchiveDirectoryEntry newChild = null;
					newChild = t.EntryWithName(fn);
					if (newChild == null)
					{
						newChild = new TElTarArchiveDirectoryEntry(FOwner);
						newChild.FParent = this;
						newChild.FileName = fn;
						newChild.IsDirectory = true;
						t.AddEntry(newChild);
						((TElTarReader )FOwner).DoEntryAdded(newChild);
					}
					Result = newChild.AddNewEntry(PathCutFirstComponent(APath));
				}
				else
				{
					/* Remove the colon */
					Result = t.AddNewEntry(PathCutFirstComponent(APath));
				}
			}
			ReleaseString(ref fn);
			return Result;
		}

		/// <summary>
		/// Clears the entry's own children and raises the removal event, then drops its
		/// last-component keys from both dictionaries. The result comes from the base list removal.
		/// </summary>
		public bool RemoveEntry(TElTarArchiveDirectoryEntry Entry)
		{
            TElTarArchiveDirectoryEntry t = this;
			Entry.ClearEntries();
			((TElTarReader )FOwner).DoEntryRemoved(Entry);
			FEntriesDict.Remove(Entry.FileName);
			FEntriesDictNoCase.Remove(StringToLower(Entry.FileName));
			return t.InternalRemoveEntry(Entry);
		}

		public bool RemoveEntry(string APath)
		{
            TElTarArchiveDirectoryEntry t = this;
			return t.RemoveEntry(APath, true);
		}

		/// <summary>
		/// Walks APath component by component, like EntryWithPath, and removes the final match from
		/// its own parent. Returns false when any component is missing or this entry is not a
		/// directory.
		/// </summary>
		public bool RemoveEntry(string APath, bool CaseSensitive)
		{
            bool Result = false;
            TElTarArchiveDirectoryEntry t = this;
			if (!t.IsDirectory)
				return Result;

			string fn = ZipPathFirstComponent(APath);
			if (fn != null && fn.Length == 0)
			{
				TElTarArchiveDirectoryEntry entry = t.EntryWithName(APath, CaseSensitive);
				if (entry != null)
					Result = t.RemoveEntry(entry);
			}
			else
			{
				TElTarArchiveDirectoryEntry Child = t.EntryWithName(fn, CaseSensitive);
				if (Child != null)
					Result = Child.RemoveEntry(PathCutFirstComponent(APath), CaseSensitive);
			}
			ReleaseString(ref fn);

			return Result;
		}

		/// <summary>
		/// Depth-first: each child empties its own subtree first, then its InputStream is freed,
		/// the removal event is raised and the child is freed. The list and both dictionaries are
		/// emptied afterwards.
		/// </summary>
		protected internal override void ClearEntries()
		{
			TElTarArchiveDirectoryEntry Entry;
			for (int i = 0; i <= FEntries.Count - 1; i++)
			{
				Entry = FEntries[i] as TElTarArchiveDirectoryEntry;
				Entry.ClearEntries();
				if (Entry.FInputStream != null)
				{
					object TempObj = Entry.FInputStream;
					SBUtils.__Global.FreeAndNil(ref TempObj);
                    Entry.FInputStream = (Stream)TempObj;
				}
				((TElTarReader )FOwner).DoEntryRemoved(Entry);
				Entry.Free();
			}
			FEntries.Clear();
			FEntriesDict.Clear();
			FEntriesDictNoCase.Clear();
		}

		public TElTarArchiveDirectoryEntry EntryWithName(string AName)
		{
            TElTarArchiveDirectoryEntry t = this;
			return t.EntryWithName(AName, true);
		}

		/// <summary>
		/// Looks up a direct child by its trimmed name. Case-insensitive lookups lowercase the key
		/// and use the second dictionary, e.g. "ReadMe" and "README" both find the key "readme". A
		/// non-directory always returns null.
		/// </summary>
		public TElTarArchiveDirectoryEntry EntryWithName(string AName, bool CaseSensitive)
		{
            TElTarArchiveDirectoryEntry Result = null;
            TElTarArchiveDirectoryEntry t = this;
			if (!t.IsDirectory)
				return Result;

			string fn = ZipPathTrim(AName);
			try
			{
				if (CaseSensitive)
					Result = FEntriesDict.GetItem(fn) as TElTarArchiveDirectoryEntry;
				else
					Result = FEntriesDictNoCase.GetItem(StringToLower(fn)) as TElTarArchiveDirectoryEntry;
			}
			finally
			{
				ReleaseString(ref fn);
			}
			return Result;
		}

		public TElTarArchiveDirectoryEntry EntryWithPath(string APath)
		{
            TElTarArchiveDirectoryEntry t = this;
			return t.EntryWithPath(APath, true);
		}

		/// <summary>
		/// Resolves a multi-component path by looking up the first component here and recursing
		/// with the rest. It stops with null at the first missing component.
		/// </summary>
		public TElTarArchiveDirectoryEntry EntryWithPath(string APath, bool CaseSensitive)
		{
            TElTarArchiveDirectoryEntry Result;
            TElTarArchiveDirectoryEntry t = this;
			if (!t.IsDirectory)
				return null;

			string fn = ZipPathFirstComponent(APath);
			if (fn != null && fn.Length == 0)
			{
				Result = t.EntryWithName(APath, CaseSensitive);
			}
			else
			{
				TElTarArchiveDirectoryEntry Child = t.EntryWithName(fn, CaseSensitive);
				if (Child == null)
					Result = null;
				else
					Result = Child.EntryWithPath(PathCutFirstComponent(APath), CaseSensitive);
			}
			ReleaseString(ref fn);
			return Result;
		}

        public TElTarArchiveDirectoryEntry Parent
        {
            get
            {
                TElTarArchiveDirectoryEntry t = this;
                return t.GetParent();
            }
        }

        /// <summary>
        /// IndexerName exposes this indexer as "Entries" to languages that use named indexed
        /// properties.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Entries")]
        public TElTarArchiveDirectoryEntry this[int Index]
        {
            get
            {
                TElTarArchiveDirectoryEntry t = this;
                return t.GetEntries(Index);         
            }
        }

        public string Path
        {
            get
            {
                TElTarArchiveDirectoryEntry t = this;
                return t.GetPath();
            }
        }

        /// <summary>
        /// Set from the parsed header's offset in LoadFromTarFileHeader.
        /// </summary>
        public Int64 LocalHeaderOffset { get { return FLocalHeaderOffset; } set { FLocalHeaderOffset = value; } }

        public TElTarFileAttributes Attributes { get { return FAttributes; } }

        /// <summary>
        /// Holds the checksum parsed from the header; writing a header does not update it.
        /// </summary>
        public UInt32 CheckSum { get { return FCheckSum; } }

        /// <summary>
        /// Starts true in the constructor.
        /// </summary>
        public bool Process { get { return FProcess; } set { FProcess = value; } }

        public string ExtractionPath { get { return FExtractionPath; } set { FExtractionPath = value; } }

        public Stream ExtractionStream { get { return FExtractionStream; } set { FExtractionStream = value; } }

        /// <summary>
        /// A child's input stream is freed when its parent's ClearEntries runs; the entry's own
        /// Destroy only drops the reference.
        /// </summary>
        public Stream InputStream { get { return FInputStream; } set { FInputStream = value; } }

	}
}
