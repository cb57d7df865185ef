/*
 * Presents a ZIP-based office package held in a caller's stream as a set of named part streams
 * that can be read, created, replaced and deleted, and writes all changes back as a single new
 * archive. Opening reads the archive directory, then loads the manifest and the mimetype part from
 * it. Every part that is opened or created is cached in FStreamList, and deleted archive parts are
 * remembered in FDeletedPathes. Lookups check the deleted list first, then the cache, then the
 * archive. Flush compresses the surviving archive entries and the cached streams into a temporary
 * stream, copies the result over the original bytes and reopens the reader. Close runs Flush
 * before it releases everything.
 */
using System;
using System.IO;
using System.Collections;
using SBStrUtils;
using SBMath;
using SBUtils;
using SBConstants;
using SBOfficeCommon;
using SBStringList;
using SBArcBase;
using MelnoDex;
using SBXMLDefs;
using SBXMLCore;
using SBOfficeXMLCore;
using SBTypes;

namespace SBOfficePackage
{
	[PopulateAsyncMethods(true)]
	public partial class TElOpenOfficePackage : TSBDisposableBase
	{
		private Stream FStream;

		/// <summary>
		/// Position in FStream where the archive begins. Flush rewrites and truncates the stream
		/// from here, so bytes before it are left as they are.
		/// </summary>
		private long FStreamOffset;

		/// <summary>
		/// When true, Close frees FStream. Otherwise only the reference is dropped.
		/// </summary>
		private bool FOwnStream;

		private TElZipReader FZipReader;

		/// <summary>
		/// One TElOfficeZipStreamInfo per part opened, created or registered since the last Flush,
		/// searched linearly by normalized path. Writable entries stay here until Flush so their
		/// data can be compressed into the new archive.
		/// </summary>
		private ArrayList FStreamList;

		/// <summary>
		/// Normalized paths of archive entries deleted since the last Flush. GetStream and
		/// StreamExists hide these paths, and Flush leaves them out.
		/// </summary>
		private TElStringList FDeletedPathes;

		private TSBOfficeCloseTemporaryStreamEvent FOnCloseTemporaryStream;

		private TSBOfficeCreateTemporaryStreamEvent FOnCreateTemporaryStream;

		private TSBOfficeGetDataStreamEvent FOnGetDataStream;

		private TSBOfficeCloseDataStreamEvent FOnCloseDataStream;

		private string FMimeType;

		private TElOpenOfficeXMLManifest FManifest;

		private int FCompressionLevel;

		/// <summary>
		/// Set from the Open argument. It blocks CreateStream, CreateEntry, DeleteStream, opening a
		/// part for writing, and makes Flush do nothing.
		/// </summary>
		private bool FIsReadOnly;

		private bool FOpened;

		public event TSBOfficeCreateTemporaryStreamEvent OnCreateTemporaryStream
		{
			add
			{
				FOnCreateTemporaryStream = (TSBOfficeCreateTemporaryStreamEvent)Delegate.Combine(FOnCreateTemporaryStream, value);
			}
			remove
			{
				FOnCreateTemporaryStream = (TSBOfficeCreateTemporaryStreamEvent)Delegate.Remove(FOnCreateTemporaryStream, value);
			}
		}

		public event TSBOfficeCloseTemporaryStreamEvent OnCloseTemporaryStream
		{
			add
			{
				FOnCloseTemporaryStream = (TSBOfficeCloseTemporaryStreamEvent)Delegate.Combine(FOnCloseTemporaryStream, value);
			}
			remove
			{
				FOnCloseTemporaryStream = (TSBOfficeCloseTemporaryStreamEvent)Delegate.Remove(FOnCloseTemporaryStream, value);
			}
		}

		public event TSBOfficeGetDataStreamEvent OnGetDataStream
		{
			add
			{
				FOnGetDataStream = (TSBOfficeGetDataStreamEvent)Delegate.Combine(FOnGetDataStream, value);
			}
			remove
			{
				FOnGetDataStream = (TSBOfficeGetDataStreamEvent)Delegate.Remove(FOnGetDataStream, value);
			}
		}

		public event TSBOfficeCloseDataStreamEvent OnCloseDataStream
		{
			add
			{
				FOnCloseDataStream = (TSBOfficeCloseDataStreamEvent)Delegate.Combine(FOnCloseDataStream, value);
			}
			remove
			{
				FOnCloseDataStream = (TSBOfficeCloseDataStreamEvent)Delegate.Remove(FOnCloseDataStream, value);
			}
		}

		/// <summary>
		/// The handler may supply its own stream and decide whether the package frees it. If no
		/// handler is set, or the handler leaves Stream null, a MemoryStream is used and freed by
		/// the package. The method therefore never returns a null stream.
		/// </summary>
		private void DoCreateTemporaryStream(ulong ExpectedSize, ref Stream Stream, ref bool FreeOnClose)
		{
			Stream = null;
			FreeOnClose = true;
			if (FOnCreateTemporaryStream != null)
			{
				FOnCreateTemporaryStream(this, ExpectedSize, ref Stream, ref FreeOnClose);
			}

			if (Stream == null)
			{
				Stream = new MemoryStream();
				FreeOnClose = true;
			}
		}

		/// <summary>
		/// Streams marked FreeOnClose are freed here and the handler is not called. Any other
		/// stream is handed back through OnCloseTemporaryStream, so the party that created it can
		/// dispose of it.
		/// </summary>
		private void DoCloseTemporaryStream(Stream Stream, bool FreeOnClose)
		{
			if (FreeOnClose)
			{
				object TempObj;
				TempObj = Stream;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Stream = (Stream)TempObj;
				return;
			}
			if (FOnCloseTemporaryStream != null)
				FOnCloseTemporaryStream(this, Stream);
		}

		/// <summary>
		/// The zip writer calls this for each entry it compresses. GetStream returns the cached
		/// stream or extracts the old archive entry into a temporary one. The stream is also stored
		/// on the entry so HandleCompressionFinished can release it through CloseStream.
		/// </summary>
		private void HandleCompressionStreamNeeded(object Sender, TElZipArchiveDirectoryEntry Entry, ref Stream Stream)
		{
			Stream = GetStream(Entry.Path);
			if (Stream != null)
				Stream.Position = 0;

			Entry.InputStream = Stream;
		}

		private void HandleCompressionFinished(object Sender, TElZipArchiveDirectoryEntry Entry)
		{
			if (Entry.InputStream != null)
			{
				// CloseStream frees read-only cached copies, but writable ones stay in FStreamList
				// until Flush clears the list.
				CloseStream(Entry.InputStream);
				Entry.InputStream = null;
			}
		}

		private void ExtractPackageInfo()
		{
			TElZipArchiveDirectoryEntry Entry;
			Stream Stream;
			TElXMLDOMDocument Manifest;
			byte[] MimeTypeData = null;
			// The compression level of the existing manifest entry is reused for all deflated
			// entries on the next Flush. Without that entry, level 6 is used.
			Entry = FZipReader.Directory.EntryWithPath("META-INF/manifest.xml");
			if (Entry != null)
			{
				FCompressionLevel = (int)Entry.CompressionLevel;
			}
			else
				FCompressionLevel = 6;
			try
			{
				/* Reading manifest data */
				Stream = GetStream("META-INF/manifest.xml");
				if (Stream == null)
					throw new EElOfficePackageError(733704, "Manifest stream not found");
				try
				{
					Manifest = new TElXMLDOMDocument();
					try
					{
						Manifest.LoadFromStream(Stream);
						// The manifest is read from the DOM's root element. A missing manifest or
						// mimetype part makes the whole Open fail.
						FManifest.LoadFromXML(Manifest.DocumentElement);
					}
					finally
					{
						object TempObj;
						TempObj = Manifest;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						Manifest = (TElXMLDOMDocument)TempObj;
						// The DOM document has just been freed, so the manifest's link to its
						// element is cleared rather than left pointing into it.
						FManifest.XMLElement = null;
					}
				}
				finally
				{
					CloseStream(Stream);
				}

				/* Reading MIME Media Type data */
				Stream = GetStream("mimetype");
				if (Stream == null)
					throw new EElOfficePackageError(733705, "MIME Media Type stream not found");
				try
				{
					SBUtils.__Global.SetLength(ref MimeTypeData, (int)Stream.Length);
					// The whole part is read with one Read call into a buffer sized to
					// Stream.Length, and the bytes are converted to a string without any further
					// decoding.
					Stream.Read(MimeTypeData, 0, MimeTypeData != null ? MimeTypeData.Length : 0);
					FMimeType = SBUtils.__Global.StringOfBytes(MimeTypeData);
				}
				finally
				{
					CloseStream(Stream);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref MimeTypeData);
			}
		}

		/// <summary>
		/// Removes only the first character when it is a slash or backslash, so "/content.xml" and
		/// "content.xml" address the same part. Every public method that takes a path runs it
		/// through here before comparing it.
		/// </summary>
		private string NormalizePath(string Path)
		{
			string Result;
			Result = SBStrUtils.__Global.PathNormalizeSlashes(Path);
			int RStringHelperTmp0 = 0;
			if (Result != null) RStringHelperTmp0 = Result.Length; else RStringHelperTmp0 = 0;
			if (RStringHelperTmp0 > 0 && ((int)Result[0] == (int)'\\' || (int)Result[0] == (int)'/'))
			{
				Result = Result.Substring(1);
			}

			return Result;
		}

		/// <summary>
		/// Writes the value to the mimetype part at once and records it as the media type of the
		/// manifest's root "/" entry. On a read-only package, GetStream with ReadOnly false throws
		/// before anything is written.
		/// </summary>
		private void SetMimeType(string Value)
		{
			Stream Stream;
			FMimeType = Value;
			byte[] s = default(byte[]);
			try
			{
				s = SBUtils.__Global.BytesOfString(Value);
				/* Saving MIME type to 'mimetype' stream */
				Stream = GetStream("mimetype", false);
				if (Stream == null)
					Stream = CreateStream("mimetype", (ulong)(s != null ? s.Length : 0));
				try
				{
					Stream.Write(s, 0, s != null ? s.Length : 0);
					// Truncating at the write position keeps a shorter value from leaving old
					// trailing bytes in the stream.
					Stream.SetLength(Stream.Position);
				}
				finally
				{
					CloseStream(Stream);
				}

				/* Updating manifest */
				TElOpenOfficeXMLManifestFileEntry RightValue = FManifest.GetFileEntryByFullPath("/");
				if (RightValue == null)
				{
					FManifest.Add("/", FMimeType);
				}
				else
					RightValue.MediaType = FMimeType;
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref s);
			}
		}

		public TElOpenOfficePackage()
		{
			// The reader is created empty here and opened later by Open and Flush. Destroy frees
			// it.
			FZipReader = new TElZipReader(null);
			FStreamList = new ArrayList();
			FDeletedPathes = new TElStringList();
			FManifest = new TElOpenOfficeXMLManifest();
			FMimeType = String.Empty;
		}

		public override void Destroy()
		{
			// Close runs Flush, so pending changes are written before the owned objects are freed.
			if (FOpened)
				Close();
			object TempObj;
			TempObj = FManifest;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FManifest = (TElOpenOfficeXMLManifest)TempObj;
			TempObj = FDeletedPathes;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FDeletedPathes = (TElStringList)TempObj;
			TempObj = FStreamList;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FStreamList = (ArrayList)TempObj;
			TempObj = FZipReader;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FZipReader = (TElZipReader)TempObj;
			base.Destroy();
		}

		/// <summary>
		/// Starts an empty writable package on Stream without reading it. Parts added afterwards
		/// are written out on Flush or Close, beginning at the stream's current position.
		/// </summary>
		public void CreateNew(Stream Stream, bool OwnStream)
		{
			Close();

			FStream = Stream;
			FStreamOffset = Stream.Position;
			FOwnStream = OwnStream;
			FIsReadOnly = false;
			FOpened = true;
			FCompressionLevel = 6;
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
		/// The current Stream.Position becomes the archive start. Opening always closes the
		/// previous package first, which also flushes it.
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
				// On a failed read the half-opened state is reset through Close and the exception
				// is rethrown.
				Close();
				throw;

			}
		}

		/// <summary>
		/// Uses an external reader instead of reading the stream here. The package's own reader is
		/// freed and replaced, and Destroy will later free the supplied one. Because no Open call
		/// is made on the reader, it must already be open on the same archive, and StreamOffset
		/// must give where that archive starts in Stream.
		/// </summary>
		public void Open(Stream Stream, long StreamOffset, bool OwnStream, bool ReadOnly, TElZipReader ZipReader)
		{
			Close();
			object TempObj;
			TempObj = FZipReader;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FZipReader = (TElZipReader)TempObj;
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

		public void FlushManifest()
		{
			TElXMLDOMDocument Document;
			Stream Stream;
			// Nothing is written unless the manifest reports a change, which avoids creating a
			// manifest part that was not needed.
			if (!FManifest.IsModified)
				return;

			Document = new TElXMLDOMDocument();
			try
			{
				Document.AppendChild(FManifest.SaveToXML(Document));
				Stream = GetStream("META-INF/manifest.xml", false);
				if (Stream == null)
					Stream = CreateStream("META-INF/manifest.xml", 65536);
				try
				{
					Document.SaveToStream(Stream);
					// Truncation drops any tail left from a longer earlier manifest.
					Stream.SetLength(Stream.Position);
				}
				finally
				{
					CloseStream(Stream);
				}
			}
			finally
			{
				object TempObj;
				TempObj = Document;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Document = (TElXMLDOMDocument)TempObj;
			}

			FManifest.IsModified = false;
		}

		/// <summary>
		/// Writes the package back to its stream: the manifest is flushed, then the mimetype entry
		/// (first and stored), every entry of the opened archive that was not deleted and every
		/// stream created since are compressed into a new archive that replaces the old bytes.
		/// </summary>
		public void Flush()
		{
			Stream Temp = null;
			bool FreeTemp = false;
			TElZipWriter ZipWriter;
			if (!FOpened || FIsReadOnly)
				return;
			FlushManifest();
			// 1000000 is only the size hint given to OnCreateTemporaryStream for the whole new
			// archive.
			DoCreateTemporaryStream(1000000, ref Temp, ref FreeTemp);
			ZipWriter = new TElZipWriter(null);
			try
			{
				ZipWriter.CreateArchive();
				ZipWriter.OnCompressionStreamNeeded += HandleCompressionStreamNeeded;
				ZipWriter.OnCompressionFinished += HandleCompressionFinished;
				// Adding mimetype before everything else makes it the first entry of the new
				// archive. AddDirectoryEntries then skips it, because the writer already holds
				// that path.
				if (StreamExists("mimetype"))
					SetupEntryCompression(ZipWriter.Directory.AddEntry("mimetype"));
				AddDirectoryEntries(ZipWriter, FZipReader.Directory);
				// This loop adds parts that exist only in the cache, such as newly created streams
				// or registered entries. Paths already taken from the old archive are not added
				// twice, and their data still comes from the cache, because GetStream searches the
				// cache first.
				for (int I = 0; I <= FStreamList.Count - 1; I++)
				{
					string Path = (FStreamList[I] as TElOfficeZipStreamInfo).Path;
					if (ZipWriter.Directory.EntryWithPath(Path) == null)
						SetupEntryCompression(ZipWriter.Directory.AddEntry(Path));
				}
				ZipWriter.Compress(Temp);
				// The reader is closed before FStream is overwritten, since it reads from the same
				// bytes.
				FZipReader.Close();
				FStream.Position = FStreamOffset;
				SBStreams.__Global.CopyStream(Temp, FStream, 0, Temp.Length, true);
				// The stream is cut at the end of the copied archive, so a smaller archive leaves
				// no trailing old data.
				FStream.SetLength(FStream.Position);
			}
			finally
			{
				object TempObj = ZipWriter;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				DoCloseTemporaryStream(Temp, FreeTemp);
			}
			// The cached streams and deleted paths described the old bytes: they are dropped and
			// the reader is reopened on the new archive.
			for (int I = 0; I <= FStreamList.Count - 1; I++)
			{
				TElOfficeZipStreamInfo StreamInfo = FStreamList[I] as TElOfficeZipStreamInfo;
				if (!StreamInfo.CustomData)
					DoCloseTemporaryStream(StreamInfo.Stream, StreamInfo.FreeOnClose);
				StreamInfo.Stream = null;
			}
			FStreamList.Clear();
			FDeletedPathes.Clear();
			FStream.Position = FStreamOffset;
			FZipReader.Open(FStream);
		}

		/// <summary>
		/// The order matters: Flush must run while the cached streams and the reader are still
		/// available. Afterwards custom data streams go back through OnCloseDataStream, other
		/// streams through DoCloseTemporaryStream, and FStream is freed only when the package owns
		/// it.
		/// </summary>
		public void Close()
		{
			if (!FOpened)
				return;

			Flush();
			FManifest.Clear();
			FMimeType = String.Empty;
			TElOfficeZipStreamInfo StreamInfo;
			for (int I = 0; I <= FStreamList.Count - 1; I++)
			{
				StreamInfo = FStreamList[I] as TElOfficeZipStreamInfo;
				if (StreamInfo.CustomData)
				{
					if (StreamInfo.Stream != null && FOnCloseDataStream != null)
						FOnCloseDataStream(this, StreamInfo.Stream);
				}
				else
					DoCloseTemporaryStream(StreamInfo.Stream, StreamInfo.FreeOnClose);

				StreamInfo.Stream = null;
				object TempObj;
				TempObj = StreamInfo;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				StreamInfo = (TElOfficeZipStreamInfo)TempObj;
			}

			FStreamList.Clear();
			FDeletedPathes.Clear();
			FZipReader.Close();
			if (FOwnStream)
			{
				object TempObj;
				TempObj = FStream;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FStream = (Stream)TempObj;
			}
			else
				FStream = null;

			FStreamOffset = 0;
			FOwnStream = false;
			FOpened = false;
		}

		/// <summary>
		/// Registers a part whose data is not held by the package. GetStream asks OnGetDataStream
		/// for it the first time it is needed. A path deleted earlier is undeleted, and a path
		/// already in the cache throws.
		/// </summary>
		public void CreateEntry(string Path)
		{
			int Index;
			TElOfficeZipStreamInfo StreamInfo;
			if (FIsReadOnly)
				throw new EElOfficePackageError(733700, "Failed to create part stream (package is read-only)");

			Path = NormalizePath(Path);
			Index = FDeletedPathes.IndexOf(Path);
			if (Index >= 0)
				FDeletedPathes.RemoveAt(Index);

			for (int I = 0; I <= FStreamList.Count - 1; I++)
				if ((FStreamList[I] as TElOfficeZipStreamInfo).Path == Path)
					throw new EElOfficePackageError(733707, "The stream already exists ({0})", Path);

			StreamInfo = new TElOfficeZipStreamInfo();
			StreamInfo.Stream = null;
			StreamInfo.FreeOnClose = false;
			StreamInfo.CustomData = true;
			StreamInfo.ArchiveEntry = null;
			StreamInfo.Path = Path;
			// Marked read-only so CloseStream releases the fetched stream but keeps the entry, and
			// GetStream can ask the handler again later.
			StreamInfo.IsReadOnly = true;
			FStreamList.Add(StreamInfo);
		}

		public Stream CreateStream(string Path, ulong ExpectedStreamSize)
		{
			int Index;
			Stream Stream = null;
			TElOfficeZipStreamInfo StreamInfo;
			bool FreeOnClose = false;
			if (FIsReadOnly)
				throw new EElOfficePackageError(733700, "Failed to create part stream (package is read-only)");

			// Only the cache is checked for duplicates. A path that exists in the archive but has
			// not been opened can be created, and on Flush the new stream replaces the archive's
			// content for it.
			Path = NormalizePath(Path);
			Index = FDeletedPathes.IndexOf(Path);
			if (Index >= 0)
				FDeletedPathes.RemoveAt(Index);

			for (int I = 0; I <= FStreamList.Count - 1; I++)
				if ((FStreamList[I] as TElOfficeZipStreamInfo).Path == Path)
					throw new EElOfficePackageError(733707, "The stream already exists ({0})", Path);

			DoCreateTemporaryStream(ExpectedStreamSize, ref Stream, ref FreeOnClose);
			if (Stream == null)
				return Stream;

			StreamInfo = new TElOfficeZipStreamInfo();
			StreamInfo.Stream = Stream;
			StreamInfo.FreeOnClose = FreeOnClose;
			StreamInfo.CustomData = false;
			StreamInfo.ArchiveEntry = null;
			StreamInfo.Path = Path;
			// A created stream is writable, so CloseStream keeps it until Flush writes it into the
			// archive.
			StreamInfo.IsReadOnly = false;
			FStreamList.Add(StreamInfo);
			return Stream;
		}

		public Stream GetStream(string Path)
		{
			return GetStream(Path, true);
		}

		/// <summary>
		/// Lookup order is the deleted list, then the cache, then the archive. It returns null for
		/// deleted, unknown or directory paths. Each result is rewound to position 0. Requesting
		/// write access on a read-only package throws.
		/// </summary>
		public Stream GetStream(string Path, bool ReadOnly)
		{
			TElZipArchiveDirectoryEntry Entry;
			TElOfficeZipStreamInfo StreamInfo;
			bool FreeOnClose = false;
			if (FIsReadOnly && !ReadOnly)
				throw new EElOfficePackageError(733706, "Failed to open part stream for writing");

			Stream Result = null;
			Path = NormalizePath(Path);
			if (FDeletedPathes.IndexOf(Path) >= 0)
				return Result;

			for (int I = 0; I <= FStreamList.Count - 1; I++)
			{
				if ((FStreamList[I] as TElOfficeZipStreamInfo).Path == Path)
				{
					Result = (FStreamList[I] as TElOfficeZipStreamInfo).Stream;
					// A cached entry without a stream is a custom data entry that was closed or
					// not fetched yet. It can be fetched again only for reading.
					if (Result == null)
					{
						if (!ReadOnly)
							throw new EElOfficePackageError(733706, "Failed to open part stream for writing");

						if ((FStreamList[I] as TElOfficeZipStreamInfo).CustomData && FOnGetDataStream != null)
						{
							FOnGetDataStream(this, Path, ref Result);
							(FStreamList[I] as TElOfficeZipStreamInfo).Stream = Result;
						}

						if (Result == null)
							return Result;
					}

					Result.Position = 0;
					// Once a part has been opened for writing it stays writable, so a later
					// CloseStream no longer releases it and Flush writes its current contents.
					if (!ReadOnly && (FStreamList[I] as TElOfficeZipStreamInfo).IsReadOnly)
						(FStreamList[I] as TElOfficeZipStreamInfo).IsReadOnly = false;

					return Result;
				}
			}

			Entry = FZipReader.Directory.EntryWithPath(Path);
			if (Entry == null || Entry.IsDirectory)
				return Result;

			// The archive entry's uncompressed size is the size hint for the temporary copy, which
			// is cached before extraction fills it.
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
			Entry.ExtractionStream = Result;
			try 
			{
				FZipReader.Extract(Entry, "");
			}
			finally
			{
				Entry.ExtractionStream = null;
			}

			Result.Position = 0;
			return Result;
		}

		/// <summary>
		/// Looks up the stream by reference. Only read-only entries are released. Writable and
		/// created streams stay cached for Flush. A custom data entry keeps its place with a null
		/// stream, and any other read-only entry is removed and its temporary copy closed.
		/// </summary>
		public void CloseStream(Stream Stream)
		{
			TElOfficeZipStreamInfo StreamInfo;
			if (Stream == null)
				return;

			for (int I = 0; I <= FStreamList.Count - 1; I++)
			{
				if ((FStreamList[I] as TElOfficeZipStreamInfo).Stream == Stream)
				{
					StreamInfo = FStreamList[I] as TElOfficeZipStreamInfo;
					if (StreamInfo.IsReadOnly)
					{
						StreamInfo.Stream = null;
						if (StreamInfo.CustomData)
						{
							if (Stream != null && FOnCloseDataStream != null)
								FOnCloseDataStream(this, Stream);
						}
						else
						{
							DoCloseTemporaryStream(Stream, StreamInfo.FreeOnClose);
							FStreamList.RemoveAt(I);
							object TempObj;
							TempObj = StreamInfo;
							SBUtils.__Global.FreeAndNil(ref TempObj);
							StreamInfo = (TElOfficeZipStreamInfo)TempObj;
						}
					}

					break;
				}
			}
		}

		/// <summary>
		/// Works like the reference overload, but finds the entry by normalized path, so it also
		/// works when the caller no longer holds the stream.
		/// </summary>
		public void CloseStream(string Path)
		{
			TElOfficeZipStreamInfo StreamInfo;
			Path = NormalizePath(Path);
			for (int I = 0; I <= FStreamList.Count - 1; I++)
			{
				if ((FStreamList[I] as TElOfficeZipStreamInfo).Path == Path)
				{
					StreamInfo = FStreamList[I] as TElOfficeZipStreamInfo;
					if (StreamInfo.IsReadOnly)
					{
						if (StreamInfo.CustomData)
						{
							if (StreamInfo.Stream != null && FOnCloseDataStream != null)
								FOnCloseDataStream(this, StreamInfo.Stream);
							StreamInfo.Stream = null;
						}
						else
						{
							DoCloseTemporaryStream(StreamInfo.Stream, StreamInfo.FreeOnClose);
							StreamInfo.Stream = null;
							FStreamList.RemoveAt(I);
							object TempObj;
							TempObj = StreamInfo;
							SBUtils.__Global.FreeAndNil(ref TempObj);
							StreamInfo = (TElOfficeZipStreamInfo)TempObj;
						}
					}

					break;
				}
			}
		}

		/// <summary>
		/// The cached entry is released whatever its read-only state. The path joins the deleted
		/// list only when the current archive has an entry for it, so a part created since the last
		/// Flush simply disappears.
		/// </summary>
		public void DeleteStream(string Path)
		{
			TElOfficeZipStreamInfo StreamInfo;
			TElZipArchiveDirectoryEntry Entry;
			if (FIsReadOnly)
				throw new EElOfficePackageError(733699, "Failed to delete part stream (package is read-only)");

			Path = NormalizePath(Path);
			for (int I = 0; I <= FStreamList.Count - 1; I++)
			{
				if ((FStreamList[I] as TElOfficeZipStreamInfo).Path == Path)
				{
					StreamInfo = FStreamList[I] as TElOfficeZipStreamInfo;
					if (StreamInfo.CustomData)
					{
						if (StreamInfo.Stream != null && FOnCloseDataStream != null)
							FOnCloseDataStream(this, StreamInfo.Stream);
					}
					else
						DoCloseTemporaryStream(StreamInfo.Stream, StreamInfo.FreeOnClose);

					StreamInfo.Stream = null;
					FStreamList.RemoveAt(I);
					object TempObj;
					TempObj = StreamInfo;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					StreamInfo = (TElOfficeZipStreamInfo)TempObj;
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
		/// A cached path counts even when its stream is currently null, as with a registered custom
		/// data entry. Archive directories do not count.
		/// </summary>
		public bool StreamExists(string Path)
		{
			TElZipArchiveDirectoryEntry Entry;
			bool Result = false;
			Path = NormalizePath(Path);
			if (FDeletedPathes.IndexOf(Path) >= 0)
				return Result;

			for (int I = 0; I <= FStreamList.Count - 1; I++)
				if ((FStreamList[I] as TElOfficeZipStreamInfo).Path == Path)
				{
					Result = true;
					return Result;
				}

			Entry = FZipReader.Directory.EntryWithPath(Path);
			if (Entry == null || Entry.IsDirectory)
				return Result;

			return true;
		}

		/* TElOpenOfficePackage.IsReadOnly */
		public bool IsReadOnly
		{
			get 
			{
				return FIsReadOnly;
			}
		}

		public string MimeType
		{
			get 
			{
				return FMimeType;
			}
			set 
			{
				SetMimeType(value);
			}
		}

		/* TElOpenOfficePackage.Manifest */
		public TElOpenOfficeXMLManifest Manifest
		{
			get 
			{
				return FManifest;
			}
		}

		/// <summary>
		/// The value is applied to deflated entries on the next Flush. Opening a package overwrites
		/// it with the level read from the manifest entry.
		/// </summary>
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

		/* TElOpenOfficePackage.ZipReader */
		public TElZipReader ZipReader
		{
			get 
			{
				return FZipReader;
			}
		}

		/// <summary>
		/// In the ZIP format, method 0 stores data as it is and method 8 is deflate. The mimetype
		/// part and parts that the manifest marks as encrypted are stored, and all other parts are
		/// deflated at FCompressionLevel.
		/// </summary>
		private void SetupEntryCompression(TElZipArchiveDirectoryEntry ZipEntry)
		{
			if (ZipEntry.Path == "mimetype")
			{
				ZipEntry.CompressionMethod = 0;
			}
			else 
			{
				TElOpenOfficeXMLManifestFileEntry ManifestEntry = FManifest.GetFileEntryByFullPath(SBStrUtils.__Global.ZipPathReverseSlashes(ZipEntry.Path));
				if ((ManifestEntry != null) && ManifestEntry.IsEncrypted)
				{
					ZipEntry.CompressionMethod = 0;
				}
				else 
				{
					ZipEntry.CompressionMethod = 8;
					ZipEntry.CompressionLevel = (uint)FCompressionLevel;
				}
			}
		}

		/// <summary>
		/// Walks the old archive's directory tree recursively. Directories are always re-created,
		/// while files are added only if their path is not in the deleted list. The data for each
		/// file is fetched later through HandleCompressionStreamNeeded.
		/// </summary>
		private void AddDirectoryEntries(TElZipWriter ZipWriter, TElZipArchiveDirectoryEntry DirEntry)
		{
			TElZipArchiveDirectoryEntry Entry;
			for (int I = 0; I <= DirEntry.EntriesCount - 1; I++)
			{
				Entry = DirEntry[I];
				if (Entry.IsDirectory)
				{
					ZipWriter.Directory.AddEntry(Entry.Path).IsDirectory = true;
					AddDirectoryEntries(ZipWriter, Entry);
				}
				else if (FDeletedPathes.IndexOf(Entry.Path) < 0)
				{
					SetupEntryCompression(ZipWriter.Directory.AddEntry(Entry.Path));
				}
			}
		}
	}

	/// <summary>
	/// Holds a path, a stream and a read-only flag. Unlike TElOfficeZipStreamInfo, it owns its
	/// stream and frees it in Destroy.
	/// </summary>
	internal class TElOfficeDirectoryStreamInfo : TSBDisposableBase
	{
		private Stream FStream;

		private string FPath;

		private bool FIsReadOnly;

		public TElOfficeDirectoryStreamInfo()
		{
			FPath = SBStrUtils.__Global.EmptyString;
			FStream = null;
			FIsReadOnly = false;
		}

		public override void Destroy()
		{
			object TempObj;
			TempObj = FStream;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FStream = (Stream)TempObj;
			SBUtils.__Global.ReleaseString(ref FPath);
			base.Destroy();
		}

		public Stream Stream
		{
			get 
			{
				return FStream;
			}
			set 
			{
				FStream = value;
			}
		}

		public string Path
		{
			get 
			{
				return FPath;
			}
			set 
			{
				FPath = value;
			}
		}

		public bool IsReadOnly
		{
			get 
			{
				return FIsReadOnly;
			}
			set 
			{
				FIsReadOnly = value;
			}
		}
	}

	/// <summary>
	/// A cache record for one part in the package. It does not own its stream: Destroy only drops
	/// the references, and the package closes the stream beforehand.
	/// </summary>
	internal class TElOfficeZipStreamInfo : TSBDisposableBase
	{
		private Stream FStream;

		private TElZipArchiveDirectoryEntry FArchiveEntry;

		private string FPath;

		/// <summary>
		/// Passed back to DoCloseTemporaryStream to decide whether the package frees the stream or
		/// hands it to OnCloseTemporaryStream.
		/// </summary>
		private bool FFreeOnClose;

		/// <summary>
		/// When true, CloseStream may release the stream. When false, the data is kept for Flush.
		/// </summary>
		private bool FIsReadOnly;

		/// <summary>
		/// True for parts registered with CreateEntry. Their streams come from OnGetDataStream and
		/// are returned through OnCloseDataStream instead of the temporary-stream events.
		/// </summary>
		private bool FCustomData;

		public TElOfficeZipStreamInfo()
		{
			FPath = SBStrUtils.__Global.EmptyString;
			FStream = null;
			FArchiveEntry = null;
			FFreeOnClose = false;
			FIsReadOnly = false;
			FCustomData = false;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FPath);
			FStream = null;
			FArchiveEntry = null;
			base.Destroy();
		}

		public bool FreeOnClose
		{
			get 
			{
				return FFreeOnClose;
			}
			set 
			{
				FFreeOnClose = value;
			}
		}

		public Stream Stream
		{
			get 
			{
				return FStream;
			}
			set 
			{
				FStream = value;
			}
		}

		public TElZipArchiveDirectoryEntry ArchiveEntry
		{
			get 
			{
				return FArchiveEntry;
			}
			set 
			{
				FArchiveEntry = value;
			}
		}

		public string Path
		{
			get 
			{
				return FPath;
			}
			set 
			{
				FPath = value;
			}
		}

		public bool IsReadOnly
		{
			get 
			{
				return FIsReadOnly;
			}
			set 
			{
				FIsReadOnly = value;
			}
		}

		public bool CustomData
		{
			get 
			{
				return FCustomData;
			}
			set 
			{
				FCustomData = value;
			}
		}
	}
}
