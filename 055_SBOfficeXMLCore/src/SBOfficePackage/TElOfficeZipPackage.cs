/*
 * Keeps an Office package as a ZIP archive read through a TElZipReader opened on a caller's
 * stream, with changes held in temporary streams. GetStream extracts an entry, or the joined
 * pieces of a part stored as a directory, into a temporary stream listed in FStreamList.
 * CreateStream lists an empty stream, and DeleteStream records paths in FDeletedPathes.
 * GetZipPackageStream writes a new archive from the surviving reader entries plus the listed
 * streams, pulling data through the compression event handlers. Flush copies that archive back
 * over the source stream at its offset, clears all temporary state and reopens the reader.
 */
using System;
using System.IO;
using SBArcBase;
using MelnoDex;
using SBOfficeCommon;
using SBStrUtils;
using SBConstants;
using System.Collections;
using SBStringList;
using SBUtils;
using SBTypes;

namespace SBOfficePackage {
#pragma warning disable 1591
#pragma warning disable 219

    [PopulateAsyncMethods(true)]
    public partial class TElOfficeZipPackage : TElOfficePackage
    {
        /// <summary>
        /// Called by the ZIP writer during Compress for each entry it is about to compress. It
        /// finds the part's data by path, so pending edits, reader extracts and newly created
        /// streams all feed the writer the same way. The stream is rewound because a part stream
        /// may have been left at any position by earlier reads or writes. It is also stored on the
        /// entry so HandleCompressionFinished can hand it back.
        /// </summary>
        private void HandleCompressionStreamNeeded(object Sender, TElZipArchiveDirectoryEntry Entry, ref Stream Stream)
        {
            Stream = GetStream(Entry.Path);
            if (Stream != null)
            {
                Stream.Position = 0;
            }
            Entry.InputStream = Stream;
        }

        /// <summary>
        /// Hands the entry's stream back through CloseStream once compression of that entry ends.
        /// CloseStream releases only read-only streams, so edited or created parts stay listed
        /// until Flush or Close. Clearing InputStream keeps a later callback from closing the same
        /// stream twice.
        /// </summary>
        private void HandleCompressionFinished(object Sender, TElZipArchiveDirectoryEntry Entry)
        {
            if (Entry.InputStream != null)
            {
                CloseStream(Entry.InputStream);
                Entry.InputStream = null;
            }
        }

        /// <summary>
        /// Source stream holding the archive, and the target that Flush writes into.
        /// </summary>
        protected internal Stream FStream;

        /// <summary>
        /// Position in FStream where the archive starts; Flush writes the rebuilt archive back from
        /// this offset and reopens the reader there.
        /// </summary>
        protected internal long FStreamOffset;

        /// <summary>
        /// When true, Close frees FStream; otherwise it only drops the reference.
        /// </summary>
        protected internal bool FOwnStream;

        protected internal TElZipReader FZipReader;

        /// <summary>
        /// Holds one TElOfficeZipStreamInfo per part stream currently extracted or created, looked
        /// up by Path or by Stream.
        /// </summary>
        protected internal ArrayList FStreamList;

        /// <summary>
        /// Paths of reader entries treated as removed: GetStream returns null for them and
        /// AddDirectoryEntries leaves them out of the new archive.
        /// </summary>
        protected internal TElStringList FDeletedPathes;

        /// <summary>
        /// Cached archive built by GetZipPackageStream, kept until CloseZipPackageStream.
        /// </summary>
        protected internal Stream FZipPackageStream;

        /// <summary>
        /// Deflate level applied to every entry written; taken from the content-types entry on
        /// open, 6 otherwise.
        /// </summary>
        protected internal int FCompressionLevel;

        /// <summary>
        /// FreeOnClose flag for FZipPackageStream as reported by DoCreateTemporaryStream.
        /// </summary>
        protected internal bool FOwnZipPackageStream;

        /// <summary>
        /// Registers a new empty writable part stream; its data reaches the archive only when
        /// GetZipPackageStream runs.
        /// </summary>
        protected internal override Stream CreateStream(string Path, UInt64 ExpectedStreamSize)
        {
            Stream Result;
            TElOfficeZipStreamInfo StreamInfo;
            int i;
            bool FreeOnClose;

            FreeOnClose = false;
            if (FIsReadOnly)
                throw new EElOfficePackageError(733700, "Failed to create part stream (package is read-only)");
            // Creating a stream at a deleted path undoes the deletion, so the new content replaces
            // the old entry instead of being hidden.
            i = FDeletedPathes.IndexOf(Path);
            if (i >= 0)
                FDeletedPathes.RemoveAt(i);
            // Only streams already listed count as duplicates; a path that still exists only in
            // the reader is allowed and the new stream takes precedence in GetStream.
            for (int _ = 0; _ < FStreamList.Count; _++)
            {
                if ((FStreamList[_] as TElOfficeZipStreamInfo).Path == Path)
                    throw new EElOfficePackageError(733707, "The stream already exists ({0})", Path);
            }
            Result = null;
            // The temporary stream may come back null, in which case nothing is listed and null is
            // returned.
            DoCreateTemporaryStream(ExpectedStreamSize, ref Result, ref FreeOnClose);
            if (Result == null)
                return Result;
            StreamInfo = new TElOfficeZipStreamInfo();
            StreamInfo.Stream = Result;
            StreamInfo.FreeOnClose = FreeOnClose;
            // A created stream has no ArchiveEntry and is writable, so CloseStream keeps it until
            // Flush or Close.
            StreamInfo.CustomData = false;
            StreamInfo.ArchiveEntry = null;
            StreamInfo.Path = Path;
            StreamInfo.IsReadOnly = false;
            FStreamList.Add(StreamInfo);
            return Result;
        }

        /// <summary>
        /// Finds a part's data in order: deleted paths give null, then an already listed stream is
        /// reused, then the reader's entry is extracted into a new temporary stream. A missing
        /// entry gives null.
        /// </summary>
        protected internal override Stream GetStream(string Path, bool ReadOnly)
        {
            Stream Result;
            TElZipArchiveDirectoryEntry Entry;
            TElZipArchiveDirectoryEntry SubEntry;
            TElOfficeZipStreamInfo StreamInfo;
            long TotalStreamSize;
            int i;
            bool FreeOnClose;

            FreeOnClose = false;
            // A read-only package refuses only write access; read access still proceeds.
            if (FIsReadOnly && !ReadOnly)
                throw new EElOfficePackageError(733706, "Failed to open part stream for writing");
            Result = null;
            if (FDeletedPathes.IndexOf(Path) >= 0)
                return Result;
            for (int _ = 0; _ < FStreamList.Count; _++)
            {
                if ((FStreamList[_] as TElOfficeZipStreamInfo).Path == Path)
                {
                    Result = (FStreamList[_] as TElOfficeZipStreamInfo).Stream;
                    Result.Position = 0;
                    // Reopening a listed stream for writing marks it writable, so later
                    // CloseStream calls keep it; the reverse never happens.
                    if (!ReadOnly && (FStreamList[_] as TElOfficeZipStreamInfo).IsReadOnly)
                    {
                        (FStreamList[_] as TElOfficeZipStreamInfo).IsReadOnly = false;
                    }
                    return Result;
                }
            }
            // Only entries not yet listed reach the reader, so edits held in FStreamList always
            // win over archive content.
            Entry = FZipReader.Directory.EntryWithPath(Path);
            if (Entry == null)
                return Result;
            if (!Entry.IsDirectory)
            {
                DoCreateTemporaryStream(Entry.FileSize, ref Result, ref FreeOnClose);
                if (Result == null)
                    return Result;
                StreamInfo = new TElOfficeZipStreamInfo();
                StreamInfo.Stream = Result;
                StreamInfo.FreeOnClose = FreeOnClose;
                StreamInfo.CustomData = false;
                StreamInfo.ArchiveEntry = Entry;
                StreamInfo.Path = Path;
                StreamInfo.IsReadOnly = ReadOnly;
                FStreamList.Add(StreamInfo);
                // The reader writes the extracted data into Result; the extraction stream is
                // cleared in finally so the entry does not keep a reference if Extract throws.
                Entry.ExtractionStream = Result;
                try
                {
                    FZipReader.Extract(Entry, "");
                }
                finally
                {
                    Entry.ExtractionStream = null;
                }
            }
            else
            {
                // A directory entry holds a part split into pieces: numbered pieces for indices 0,
                // 1, … until one is missing, then a final piece for the next index. Sizes are
                // summed as a hint for the temporary stream.
                TotalStreamSize = 0;
                i = 0;
                SubEntry = Entry.EntryWithPath(SBOfficeXMLCore.__Global.FormatLogicalItemSuffixName(i, false, true));
                while ((SubEntry != null) && !SubEntry.IsDirectory)
                {
                    TotalStreamSize += (long)SubEntry.FileSize;
                    i++;
                    SubEntry = Entry.EntryWithPath(SBOfficeXMLCore.__Global.FormatLogicalItemSuffixName(i, false, true));
                }
                // Without a final piece the directory is not a split part, and null is returned.
                // Example: pieces 0 and 1 present, final piece for index 2 present, so the size is
                // size0 + size1 + size2.
                SubEntry = Entry.EntryWithPath(SBOfficeXMLCore.__Global.FormatLogicalItemSuffixName(i, true, true));
                if ((SubEntry == null) || SubEntry.IsDirectory)
                    return Result;
                TotalStreamSize += (long)SubEntry.FileSize;
                DoCreateTemporaryStream((UInt64)TotalStreamSize, ref Result, ref FreeOnClose);
                if (Result == null)
                    return Result;
                StreamInfo = new TElOfficeZipStreamInfo();
                StreamInfo.Stream = Result;
                StreamInfo.FreeOnClose = FreeOnClose;
                StreamInfo.CustomData = false;
                StreamInfo.ArchiveEntry = Entry;
                StreamInfo.Path = Path;
                StreamInfo.IsReadOnly = ReadOnly;
                FStreamList.Add(StreamInfo);
                // Second pass with the same naming extracts each piece in order into the one
                // stream, so their contents are joined end to end.
                i = 0;
                SubEntry = Entry.EntryWithPath(SBOfficeXMLCore.__Global.FormatLogicalItemSuffixName(i, false, true));
                while ((SubEntry != null) && !SubEntry.IsDirectory)
                {
                    SubEntry.ExtractionStream = Result;
                    try
                    {
                        FZipReader.Extract(SubEntry, "");
                    }
                    finally
                    {
                        SubEntry.ExtractionStream = null;
                    }
                    i++;
                    SubEntry = Entry.EntryWithPath(SBOfficeXMLCore.__Global.FormatLogicalItemSuffixName(i, false, true));
                }
                SubEntry = Entry.EntryWithPath(SBOfficeXMLCore.__Global.FormatLogicalItemSuffixName(i, true, true));
                if ((SubEntry != null) && !SubEntry.IsDirectory)
                {
                    SubEntry.ExtractionStream = Result;
                    try
                    {
                        FZipReader.Extract(SubEntry, "");
                    }
                    finally
                    {
                        SubEntry.ExtractionStream = null;
                    }
                }
            }
            // Rewound so the caller reads from the start of the extracted data.
            Result.Position = 0;
            return Result;
        }

        /// <summary>
        /// Releases a listed stream only if it is read-only. Writable streams stay listed so their
        /// edits are written by GetZipPackageStream. Null or unlisted streams are ignored.
        /// </summary>
        protected internal override void CloseStream(Stream Stream)
        {
            TElOfficeZipStreamInfo StreamInfo;

            if (Stream == null)
                return;
            for (int _ = 0; _ < FStreamList.Count; _++)
            {
                if ((FStreamList[_] as TElOfficeZipStreamInfo).Stream == Stream)
                {
                    StreamInfo = FStreamList[_] as TElOfficeZipStreamInfo;
                    if (StreamInfo.IsReadOnly)
                    {
                        StreamInfo.Stream = null;
                        DoCloseTemporaryStream(Stream, StreamInfo.FreeOnClose);
                        FStreamList.RemoveAt(_);
                        // The list entry is removed before the info object is freed, so
                        // FStreamList never holds a freed item.
                        object Freed = StreamInfo;
                        SBUtils.__Global.FreeAndNil(ref Freed);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Same rule as the Stream overload, matched by path; only the first matching entry is
        /// considered.
        /// </summary>
        protected internal override void CloseStream(string Path)
        {
            TElOfficeZipStreamInfo StreamInfo;

            for (int _ = 0; _ < FStreamList.Count; _++)
            {
                if ((FStreamList[_] as TElOfficeZipStreamInfo).Path == Path)
                {
                    StreamInfo = FStreamList[_] as TElOfficeZipStreamInfo;
                    if (StreamInfo.IsReadOnly)
                    {
                        DoCloseTemporaryStream(StreamInfo.Stream, StreamInfo.FreeOnClose);
                        StreamInfo.Stream = null;
                        FStreamList.RemoveAt(_);
                        object Freed = StreamInfo;
                        SBUtils.__Global.FreeAndNil(ref Freed);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Drops any listed stream for the path whatever its access mode, then records the path
        /// only if the reader holds such an entry. Created-only paths just disappear, and repeated
        /// deletes add no duplicate.
        /// </summary>
        protected internal override void DeleteStream(string Path)
        {
            TElOfficeZipStreamInfo StreamInfo;
            TElZipArchiveDirectoryEntry Entry;

            if (FIsReadOnly)
                throw new EElOfficePackageError(733701, "Failed to delete part stream (package is read-only)");
            for (int _ = 0; _ < FStreamList.Count; _++)
            {
                if ((FStreamList[_] as TElOfficeZipStreamInfo).Path == Path)
                {
                    StreamInfo = FStreamList[_] as TElOfficeZipStreamInfo;
                    DoCloseTemporaryStream(StreamInfo.Stream, StreamInfo.FreeOnClose);
                    StreamInfo.Stream = null;
                    FStreamList.RemoveAt(_);
                    object Freed = StreamInfo;
                    SBUtils.__Global.FreeAndNil(ref Freed);
                    break;
                }
            }
            if (FDeletedPathes.IndexOf(Path) >= 0)
                return;
            Entry = FZipReader.Directory.EntryWithPath(Path);
            if (Entry == null)
                return;
            FDeletedPathes.Add(Path);
        }

        /// <summary>
        /// Turns a part URI into an archive path: slashes are normalized, then one leading slash or
        /// backslash is removed, e.g. "/word/document.xml" gives "word/document.xml".
        /// </summary>
        protected internal override string GetPathFromURI(string URI)
        {
            string Result;

            Result = SBStrUtils.__Global.PathNormalizeSlashes(URI);
            if ((Result != null ? Result.Length : 0) > 0 && (Result[0] == '\\' || Result[0] == '/'))
                Result = Result.Substring(1);
            return Result;
        }

        /// <summary>
        /// Builds the relationships part path for a part: its directory, then "_rels", then the
        /// part name plus ".rels". For example, "word/document.xml" gives "document.xml.rels"
        /// inside "word" joined with "_rels". An empty last component, as for the package root,
        /// gives the root "_rels" with ".rels".
        /// </summary>
        protected internal override string GetRelationshipsPath(string PartPath)
        {
            string Result;

            Result = SBStrUtils.__Global.PathLastComponent(PartPath);
            if ((Result != null ? Result.Length : 0) == 0)
            {
                Result = SBStrUtils.__Global.PathConcatenate("_rels", ".rels");
            }
            else
            {
                Result = SBStrUtils.__Global.PathConcatenate(SBStrUtils.__Global.PathConcatenate(SBStrUtils.__Global.PathCutLastComponent(PartPath), "_rels"), Result + ".rels");
            }
            return Result;
        }

        /// <summary>
        /// Also records the compression level of the content-types entry so rewritten entries keep
        /// it; a missing entry falls back to 6.
        /// </summary>
        protected internal override void ExtractPackageInfo()
        {
            TElZipArchiveDirectoryEntry Entry;

            base.ExtractPackageInfo();
            Entry = FZipReader.Directory.EntryWithName("[Content_Types].xml");
            if (Entry != null)
            {
                FCompressionLevel = (int)Entry.CompressionLevel;
            }
            else
            {
                FCompressionLevel = 6;
            }
        }

        /// <summary>
        /// Part discovery walks the reader's directory tree, starting at its root.
        /// </summary>
        protected internal override void ReadParts()
        {
            ReadDirectoryParts(FZipReader.Directory);
        }

        public TElOfficeZipPackage()
            : base()
        {
            // The reader is owned by the package and freed in Destroy unless replaced by the
            // five-argument Open.
            FZipReader = new TElZipReader(null);
            FStreamList = new ArrayList();
            FDeletedPathes = new TElStringList();
            FStream = null;
            FStreamOffset = 0;
            FOwnStream = false;
            FCompressionLevel = 6;
            FZipPackageStream = null;
            FOwnZipPackageStream = false;
        }

        /// <summary>
        /// Closes first, so temporary streams and an owned source stream are released before the
        /// lists and reader are freed.
        /// </summary>
        public override void Destroy()
        {
            object Freed;

            if (FOpened)
            {
                Close();
            }
            Freed = FDeletedPathes;
            SBUtils.__Global.FreeAndNil(ref Freed);
            FDeletedPathes = (TElStringList)Freed;
            Freed = FStreamList;
            SBUtils.__Global.FreeAndNil(ref Freed);
            FStreamList = (ArrayList)Freed;
            Freed = FZipReader;
            SBUtils.__Global.FreeAndNil(ref Freed);
            FZipReader = (TElZipReader)Freed;
            base.Destroy();
        }

        public void Open(Stream Stream)
        {
            Open(Stream, false, false);
        }

        public void Open(Stream Stream, bool OwnStream)
        {
            Open(Stream, OwnStream, false);
        }

        /// <summary>
        /// Any previous package is closed first. The current position of Stream becomes the archive
        /// offset used later by Flush. If reading the archive or package info fails, the package is
        /// closed again and the exception rethrown, so no half-open state remains.
        /// </summary>
        public void Open(Stream Stream, bool OwnStream, bool ReadOnly)
        {
            Close();

            FStream = Stream;
            FStreamOffset = Stream.Position;
            FOwnStream = OwnStream;
            FIsReadOnly = ReadOnly;
            FOpened = true;
            try
            {
                FZipReader.Open(FStream);
                ExtractPackageInfo();
            }
            catch (Exception)
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// Adopts the given reader in place of the owned one, freeing the old reader first. The
        /// reader is not opened here, so ExtractPackageInfo reads its directory as it already is.
        /// From then on this package frees the adopted reader in Destroy.
        /// </summary>
        public void Open(Stream Stream, long StreamOffset, bool OwnStream, bool ReadOnly, TElZipReader ZipReader)
        {
            Close();

            object Freed = FZipReader;
            SBUtils.__Global.FreeAndNil(ref Freed);
            FZipReader = (TElZipReader)Freed;
            FZipReader = ZipReader;
            FStream = Stream;
            FStreamOffset = StreamOffset;
            FOwnStream = OwnStream;
            FIsReadOnly = ReadOnly;
            FOpened = true;
            try
            {
                ExtractPackageInfo();
            }
            catch (Exception)
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// Does nothing for read-only packages. Otherwise the archive is rebuilt, the reader is
        /// closed so it no longer reads FStream, and the new bytes overwrite FStream from
        /// FStreamOffset.
        /// </summary>
        public override void Flush()
        {
            Stream ZIPPackageStream;
            TElOfficeZipStreamInfo StreamInfo;

            if (IsReadOnly)
                return;
            ZIPPackageStream = GetZipPackageStream();
            // If the built stream is the source stream itself, nothing is copied.
            if ((object)ZIPPackageStream == (object)FStream)
                return;
            FZipReader.Close();
            try
            {
                FStream.Position = FStreamOffset;
                SBStreams.__Global.CopyStream(ZIPPackageStream, FStream, 0, ZIPPackageStream.Length, true);
                // Truncates FStream at the end of the copied data, so a shorter archive leaves no
                // old bytes behind.
                FStream.SetLength(FStream.Position);
            }
            finally
            {
                // The cached archive is released even if the copy fails, so a later call builds it
                // anew.
                CloseZipPackageStream();
            }
            // All part streams, writable ones included, are released because their contents now
            // live in FStream; deletions are likewise already applied.
            for (int _ = 0; _ < FStreamList.Count; _++)
            {
                StreamInfo = FStreamList[_] as TElOfficeZipStreamInfo;
                DoCloseTemporaryStream(StreamInfo.Stream, StreamInfo.FreeOnClose);
                StreamInfo.Stream = null;
                object Freed = StreamInfo;
                SBUtils.__Global.FreeAndNil(ref Freed);
            }
            FStreamList.Clear();
            FDeletedPathes.Clear();
            FStream.Position = FStreamOffset;
            // Reopening makes the reader reflect the rewritten archive for later GetStream calls.
            FZipReader.Open(FStream);
        }

        /// <summary>
        /// Releases every part stream and the cached archive, closes the reader, frees FStream only
        /// when owned, and resets offset and compression level. It does nothing when the package is
        /// not open.
        /// </summary>
        public override void Close()
        {
            TElOfficeZipStreamInfo StreamInfo;

            if (!FOpened)
                return;
            base.Close();
            for (int _ = 0; _ < FStreamList.Count; _++)
            {
                StreamInfo = FStreamList[_] as TElOfficeZipStreamInfo;
                FStreamList[_] = null;
                DoCloseTemporaryStream(StreamInfo.Stream, StreamInfo.FreeOnClose);
                StreamInfo.Stream = null;
            }
            FStreamList.Clear();
            FDeletedPathes.Clear();
            CloseZipPackageStream();
            FZipReader.Close();
            if (FOwnStream)
            {
                object Freed = FStream;
                SBUtils.__Global.FreeAndNil(ref Freed);
                FStream = (Stream)Freed;
            }
            else
            {
                FStream = null;
            }
            FStreamOffset = 0;
            FOwnStream = false;
            FCompressionLevel = 6;
        }

        /// <summary>
        /// Builds the package as a new ZIP archive: the model parts are flushed first, then every
        /// entry of the opened archive that was not deleted and every stream created since is
        /// written. The result is cached until CloseZipPackageStream.
        /// </summary>
        public override Stream GetZipPackageStream()
        {
            TElZipWriter ZipWriter;

            // A cached archive is reused as is, so edits made after the first build are not
            // included until CloseZipPackageStream or Flush clears it.
            if (FZipPackageStream != null)
            {
                FZipPackageStream.Position = 0;
                return FZipPackageStream;
            }
            // Model data is written into part streams before any entry is added, so the writer
            // picks up the current properties, relationships and content types.
            FlushCoreProperties();
            FlushRelationships();
            FlushPackageRelationships();
            FlushContentTypes();
            DoCreateTemporaryStream(1000000, ref FZipPackageStream, ref FOwnZipPackageStream);
            ZipWriter = new TElZipWriter(null);
            try
            {
                ZipWriter.CreateArchive();
                ZipWriter.OnCompressionStreamNeeded += HandleCompressionStreamNeeded;
                ZipWriter.OnCompressionFinished += HandleCompressionFinished;
                // Entries are only declared here; their data is pulled later through
                // HandleCompressionStreamNeeded during Compress.
                AddDirectoryEntries(ZipWriter, FZipReader.Directory);
                // Created streams with no reader entry are added once; paths already added from
                // the reader are skipped so no entry is duplicated.
                for (int _ = 0; _ < FStreamList.Count; _++)
                {
                    string Path = (FStreamList[_] as TElOfficeZipStreamInfo).Path;
                    if (ZipWriter.Directory.EntryWithPath(Path) == null)
                        SetupZipEntry(ZipWriter.Directory.AddEntry(Path));
                }
                FZipPackageStream.Position = 0;
                ZipWriter.Compress(FZipPackageStream);
                // Truncates the output in case the temporary stream held more than the new
                // archive.
                FZipPackageStream.SetLength(FZipPackageStream.Position);
            }
            catch (Exception)
            {
                // On failure the half-written archive is discarded so the cache never holds a
                // broken result.
                CloseZipPackageStream();
                throw;
            }
            finally
            {
                object Freed = ZipWriter;
                SBUtils.__Global.FreeAndNil(ref Freed);
            }
            FZipPackageStream.Position = 0;
            return FZipPackageStream;
        }

        /// <summary>
        /// Recurses into directories and adds every non-deleted file entry under its full path, so
        /// split-part pieces are copied as separate entries.
        /// </summary>
        private void AddDirectoryEntries(TElZipWriter ZipWriter, TElZipArchiveDirectoryEntry DirEntry)
        {
            TElZipArchiveDirectoryEntry Entry;
            for (int I = 0; I < DirEntry.EntriesCount; I++)
            {
                Entry = DirEntry[I];
                if (Entry.IsDirectory)
                    AddDirectoryEntries(ZipWriter, Entry);
                else if (FDeletedPathes.IndexOf(Entry.Path) < 0)
                    SetupZipEntry(ZipWriter.Directory.AddEntry(Entry.Path));
            }
        }

        /// <summary>
        /// Releases the cached archive; the field is cleared in finally so a failing release still
        /// leaves no stale reference.
        /// </summary>
        public override void CloseZipPackageStream()
        {
            if (FZipPackageStream == null)
                return;
            try
            {
                DoCloseTemporaryStream(FZipPackageStream, FOwnZipPackageStream);
            }
            finally
            {
                FZipPackageStream = null;
            }
        }

        public int CompressionLevel
        {
            get
            {
                return FCompressionLevel;
            }

            set
            {
                FCompressionLevel = value;
            }
        }

        public TElZipReader ZipReader
        {
            get
            {
                return FZipReader;
            }
        }

        public new class MetaClass : TElOfficePackage.MetaClass
        {
            public MetaClass()
            : base()
            {
            }

            internal static readonly TElOfficeZipPackage.MetaClass fInstance;

            public static TElOfficeZipPackage.MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElOfficeZipPackage);
                }
            }

            static MetaClass()
            {
                fInstance = new TElOfficeZipPackage.MetaClass();
            }
            public override object @new()
            {
                return new TElOfficeZipPackage();
            }
        }
        

        public override TElOfficePackage.MetaClass GetMetaClass()
        {
            return TElOfficeZipPackage.MetaClass.fInstance;
        }

        /// <summary>
        /// Every written entry uses deflate at the package's current compression level.
        /// </summary>
        private void SetupZipEntry(TElZipArchiveDirectoryEntry ZipEntry)
        {
            ZipEntry.CompressionMethod = 8/*SB_ZIP_CDM_DEFLATE*/;
            ZipEntry.CompressionLevel = (uint)this.FCompressionLevel;
        }

        /// <summary>
        /// Turns archive entries into package parts. Names starting with '[', such as the
        /// content-types entry, are skipped. Each path is converted to a normalized part URI and
        /// its content type is looked up.
        /// </summary>
        private void ReadDirectoryParts(TElZipArchiveDirectoryEntry DirEntry)
        {
            TElZipArchiveDirectoryEntry Entry;
            TElZipArchiveDirectoryEntry SubEntry;
            TElOfficePackagePart PackagePart;
            string s;
            string URI;
            string ContentType;
            bool Defaulted;
            int i;

            s = null;
            URI = null;
            ContentType = null;
            Defaulted = false;
            try
            {
                for (int _ = 0; _ < DirEntry.EntriesCount; _++)
                {
                    Entry = DirEntry[_];
                    s = SBStrUtils.__Global.PathLastComponent(Entry.Path);
                    if ((s != null ? s.Length : 0) > 0 && s[0] == '[')
                        continue;
                    URI = SBOfficeXMLCore.__Global.NormalizePartURI(SBOfficeXMLCore.__Global.ConvertPartIRIToURI(Entry.Path));
                    ContentType = GetContentType(URI, ref Defaulted);
                    // When Defaulted is set, a directory is a part only if its numbered pieces end
                    // in a final piece; otherwise it is searched as a plain folder. i then holds
                    // the number of numbered pieces, 0 for a plain file.
                    if (Defaulted)
                    {
                        i = 0;
                        if (Entry.IsDirectory)
                        {
                            SubEntry = Entry.EntryWithPath(SBOfficeXMLCore.__Global.FormatLogicalItemSuffixName(i, false, true));
                            while ((SubEntry != null) && !SubEntry.IsDirectory)
                            {
                                i++;
                                SubEntry = Entry.EntryWithPath(SBOfficeXMLCore.__Global.FormatLogicalItemSuffixName(i, false, true));
                            }
                            SubEntry = Entry.EntryWithPath(SBOfficeXMLCore.__Global.FormatLogicalItemSuffixName(i, true, true));
                            if ((SubEntry == null) || SubEntry.IsDirectory)
                            {
                                ReadDirectoryParts(Entry);
                                continue;
                            }
                        }
                        // Relationship entries are not listed as parts.
                        if (ContentType == "application/vnd.openxmlformats-package.relationships+xml")
                            continue;
                        // Two entries that map to the same normalized URI make the package
                        // invalid.
                        if (GetPart(URI) != null)
                            throw new EElOfficePackageError(733708, "Duplicate part ({0})", URI);
                        PackagePart = new TElOfficePackagePart(this, Entry.Path, URI, ContentType, i);
                        FParts.Add(PackagePart);
                    }
                    else if (Entry.IsDirectory)
                    {
                        // When Defaulted is not set, directories are only searched for parts and
                        // file entries add nothing.
                        ReadDirectoryParts(Entry);
                    }
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref s);
                SBUtils.__Global.ReleaseString(ref URI);
                SBUtils.__Global.ReleaseString(ref ContentType);
            }
        }
    }

#pragma warning restore 219
#pragma warning restore 1591
}
