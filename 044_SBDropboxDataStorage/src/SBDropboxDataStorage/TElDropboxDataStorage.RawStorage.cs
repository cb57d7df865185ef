/*
 * Implements the raw storage operations of a Dropbox-backed data storage: listing folders,
 * reading, writing and copying objects, acquiring objects, and reading or writing secured
 * metadata. Each operation takes its settings from a typed params object passed as Data, or falls
 * back to fields of a file or folder object, and raises a Bad parameters error when neither fits.
 * Unless passthrough or embedded metadata mode is on, data operations are paired with an operation
 * on a separate metadata file. That file's path is derived by ConstructMetadataPath from
 * FMetadataLocation, FMetadataDirName and FMetadataExtension. Listing, copying, writing and
 * progress-reporting reads are bracketed by DSStartOperation and DSFinishOperation. Temporary JSON
 * objects, streams and returned objects the caller does not receive are released through
 * FreeAndNil in finally blocks.
 */
using System;
using System.Collections;
using System.IO;
using SBJSON;
using SBHTTPSClient;
using SBDataStorage;
using SBDataStorageUtils;

namespace SBDropboxDataStorage
{
  public partial class TElDropboxDataStorage : TElCustomDataStorage
  {
    /// <summary>
    /// Fetches one further page of folder members for a cursor and appends user, group and invitee
    /// entries to List, in that order. It reports the next cursor through NewCursor and HasMore so
    /// a caller can keep calling it until HasMore is false.
    /// </summary>
    protected internal void SharingListFolderMembersContinue(string Cursor, ArrayList List, ref string NewCursor, ref bool HasMore)
    {
      // The request body is owned here and freed in the outer finally, even when the POST itself
      // throws.
      TElJsonObject JSON = new TElJsonObject();
      object Tmp;
      try
      {
        JSON.SetStringValue("cursor", Cursor);
        TElJsonEntity Resp = PerformPost("https://api.dropboxapi.com/2/sharing/list_folder_members/continue", JSON, "application/json", 200, false);

        try
        {
          // A response that is not a JSON object is rejected before any field is read, and the
          // inner finally still frees it.
          if (!(Resp is TElJsonObject))
            throw new EElDropboxDataStorageError(129060, "Invalid JSON response");

          TElJsonArray Array = (Resp as TElJsonObject).GetArrayIfExists("users");
          if (Array != null)
          {
            int i = 0;
            // i and __ advance together, so i walks every index from 0 to Length - 1. An empty
            // array runs no iterations.
            for (int __ = 0, __end = Array.Length - 1; __ <= __end; i++, __++)
            {
              // Array elements that are not JSON objects are skipped silently rather than treated
              // as errors.
              if (Array[i] is TElJsonObject)
              {
                TElDropboxUserMembershipInfo UMI = new TElDropboxUserMembershipInfo();
                try
                {
                  UMI.LoadFromJSON(Array[i] as TElJsonObject);
                  List.Add(UMI);
                }
                catch (Exception)
                {
                  // A half-loaded entry is freed before being dropped. In LiberalMode the bad
                  // entry is simply omitted and the loop continues, otherwise the whole call
                  // fails.
                  Tmp = UMI;
                  SBUtils.__Global.FreeAndNil(ref Tmp);
                  if (!LiberalMode)
                    throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
                }
              }
            }
          }

          Array = (Resp as TElJsonObject).GetArrayIfExists("groups");
          if (Array != null)
          {
            int i = 0;
            for (int __ = 0, __end = Array.Length - 1; __ <= __end; i++, __++)
            {
              if (Array[i] is TElJsonObject)
              {
                TElDropboxGroupMembershipInfo GMI = new TElDropboxGroupMembershipInfo();
                try
                {
                  GMI.LoadFromJSON(Array[i] as TElJsonObject);
                  List.Add(GMI);
                }
                catch (Exception)
                {
                  Tmp = GMI;
                  SBUtils.__Global.FreeAndNil(ref Tmp);
                  if (!LiberalMode)
                    throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
                }
              }
            }
          }

          Array = (Resp as TElJsonObject).GetArrayIfExists("invitees");
          if (Array != null)
          {
            int i = 0;
            for (int __ = 0, __end = Array.Length - 1; __ <= __end; i++, __++)
            {
              if (Array[i] is TElJsonObject)
              {
                TElDropboxInviteeMembershipInfo IMI = new TElDropboxInviteeMembershipInfo();
                try
                {
                  IMI.LoadFromJSON(Array[i] as TElJsonObject);
                  List.Add(IMI);
                }
                catch (Exception)
                {
                  Tmp = IMI;
                  SBUtils.__Global.FreeAndNil(ref Tmp);
                  if (!LiberalMode)
                    throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
                }
              }
            }
          }

          string NCur = (Resp as TElJsonObject).GetStringValue("cursor", "");
          NewCursor = NCur;
          // HasMore is derived from the cursor alone: any non-empty cursor in the response means
          // another page is requested, and a missing cursor yields "" and stops paging.
          HasMore = (NewCursor != null) && (NewCursor.Length > 0);
        }
        finally
        {
          Tmp = Resp;
          SBUtils.__Global.FreeAndNil(ref Tmp);
        }
      }
      finally
      {
        Tmp = JSON;
        SBUtils.__Global.FreeAndNil(ref Tmp);
      }
    }

    /// <summary>
    /// Lists a folder into ObjList, following continuation cursors, then optionally lists the
    /// matching metadata folder and merges its entries into the data objects.
    /// </summary>
    protected internal override void DSList(object Data, TElDataStorageObjectList ObjList)
    {
      DSStartOperation(TSBDataStorageOperation.dsoList);
      int FileLimit;
      string Id;
      bool IncludeMediaInfo;
      bool IncludeDeleted;
      bool IncludeHasExplicitSharedMembers;
      bool Recursive;
      if (Data is TElDropboxListParams)
      {
        FileLimit = (Data as TElDropboxListParams).FileLimit;
        Id = (Data as TElDropboxListParams).Identifier;
        // The root is passed as an empty string, which is how the Dropbox API names the root
        // folder for listing.
        if (Id == "/")
          Id = "";
        IncludeMediaInfo = (Data as TElDropboxListParams).IncludeMediaInfo;
        IncludeDeleted = (Data as TElDropboxListParams).IncludeDeleted;
        IncludeHasExplicitSharedMembers = (Data as TElDropboxListParams).IncludeHasExplicitSharedMembers;
        Recursive = (Data as TElDropboxListParams).Recursive;
      }
      else
      {
        // Without typed params the call lists the root folder, non-recursively, with no item
        // limit.
        FileLimit = -1;
        Id = "";
        IncludeMediaInfo = false;
        IncludeDeleted = false;
        IncludeHasExplicitSharedMembers = false;
        Recursive = false;
      }

      string Cursor = "";
      bool HasMore = false;
      // Any previous contents of ObjList are discarded, so the result reflects only this listing.
      ObjList.Clear();

      // Holds entries of the metadata folder only; it is freed in the finally, after
      // CombineObjectsWithMetadata has used it.
      TElDataStorageObjectList List = new TElDataStorageObjectList();
      try
      {
        FilesListFolder(Id, Recursive, IncludeMediaInfo, IncludeDeleted, IncludeHasExplicitSharedMembers, ObjList, ref Cursor, ref HasMore);

        // FileLimit -1 means unlimited. The limit is checked only between pages, so the result can
        // exceed it by up to one page. For example, with FileLimit 100 and pages of 80, the first
        // page gives 80 < 100, a second page brings 160, and paging then stops.
        while (HasMore && ((FileLimit == -1) || (FileLimit > ObjList.Count)))
          FilesListFolderContinue(Cursor, ObjList, ref Cursor, ref HasMore);

        if (!PassthroughMode && !FEmbeddedMetadataMode)
        {
          // The metadata folder is only listed when metadata lives in a dedicated folder and
          // FPickMetadataOnList is set. Otherwise List stays empty but is still passed to
          // CombineObjectsWithMetadata.
          if ((FMetadataLocation == TSBDropboxMetadataLocation.dmlMetadataSubdir ||
            FMetadataLocation == TSBDropboxMetadataLocation.dmlMetadataDir) && FPickMetadataOnList)
          {
            string P = ConstructMetadataFolder(Id);
            HasMore = false;
            Cursor = "";
            // The metadata folder is listed non-recursively and without a limit, reusing Cursor
            // and HasMore after resetting them.
            FilesListFolder(P, false, false, IncludeDeleted, false, List, ref Cursor, ref HasMore);
            while (HasMore)
              FilesListFolderContinue(Cursor, List, ref Cursor, ref HasMore);
          }
          CombineObjectsWithMetadata(ObjList, List);
        }
      }
      finally
      {
        object Tmp = List;
        SBUtils.__Global.FreeAndNil(ref Tmp);
      }
      DSFinishOperation(TSBDataStorageOperation.dsoList);
    }

    /// <summary>
    /// Downloads a range of an object into Stream, identified either by read params or by the best
    /// path of a file object. Read receives the size of Stream after the download.
    /// </summary>
    protected internal override void DSRawReadBlock(long Offset, long Size, Stream Stream, ref long Read, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
    {
      string ObjPath = null;
      bool ReportOperationProgress;

      // Receives the identifier type from GetMostAppropriatePath; the value itself is not used
      // afterwards.
      TSBDropboxDataStorageIdentifierType Dummy = default(TSBDropboxDataStorageIdentifierType);
      if (Data is TElDropboxObjectReadParams)
      {
        ObjPath = (Data as TElDropboxObjectReadParams).Identifier;
        ReportOperationProgress = (Data as TElDropboxObjectReadParams).ReportOperationProgress;
      }
      else if (Obj is TElDropboxDataStorageFile)
      {
        // A file object that cannot supply any usable path is rejected as bad parameters.
        if (!(Obj as TElDropboxDataStorageFile).GetMostAppropriatePath(true, true, true, ref ObjPath, ref Dummy))
          throw new EElDropboxDataStorageError(129030, "Bad parameters");
        ReportOperationProgress = true;
      }
      else
        throw new EElDropboxDataStorageError(129030, "Bad parameters");

      Stream DataStream;
      if (ReportOperationProgress)
      {
        DSStartOperation(TSBDataStorageOperation.dsoRead);
        // Progress is reported through a proxy stream wrapped around the caller's stream. Without
        // progress reporting the download writes straight into Stream and no operation bracket is
        // opened.
        DataStream = CreateProxyStream(Stream, Size, false, ProgressFunc);
      }
      else
        DataStream = Stream;

      TElDropboxDataStorageFileSystemObject Dummy2;
      object Tmp;

      try
      {
        // When Obj is null the object returned by FilesDownload has no other owner and is freed at
        // once. When Obj is supplied it is passed to FilesDownload and the returned object is not
        // freed here.
        Dummy2 = FilesDownload(ObjPath, Offset, Size, DataStream, Obj as TElDropboxDataStorageFileSystemObject);
        if (Obj == null)
        {
          Tmp = Dummy2;
          SBUtils.__Global.FreeAndNil(ref Tmp);
        }
      }
      finally
      {
        // Only the proxy created above is freed; the caller's stream is never released here.
        if (DataStream != Stream)
        {
          Tmp = DataStream;
          SBUtils.__Global.FreeAndNil(ref Tmp);
        }
      }

      // When the response carried a zero content length, an explicit 0/0 progress event is
      // reported so the callback still sees the read.
      if ((FHttpClient.ContentLength == 0) && ReportOperationProgress)
        ReportProgress(ProgressFunc, TSBDataStorageOperation.dsoRead, 0, 0);
      // This is the size of the whole destination stream, so content already in Stream before the
      // call is included in Read.
      Read = SBStreams.__Global.StreamSize(Stream);

      if (ReportOperationProgress)
        DSFinishOperation(TSBDataStorageOperation.dsoRead);
    }

    /// <summary>
    /// Reads a whole object by passing -1 for both offset and size to DSRawReadBlock; the byte
    /// count it produces is discarded.
    /// </summary>
    protected internal override void DSRawReadObject(Stream Stream, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
    {
      long Dummy = 0;
      DSRawReadBlock(-1, -1, Stream, ref Dummy, Obj, Data, ProgressFunc);
    }

    /// <summary>
    /// Copies an object either by source path or by a saved copy reference. It then copies or
    /// rewrites the associated metadata file and returns the new object to the caller.
    /// </summary>
    protected internal override TElCustomDataStorageObject DSRawCopyObject(TElCustomDataStorageObject Obj, object Data, byte[] SecMetadata, bool PreserveMetadata, TSBDataStorageProgressFunc ProgressFunc)
    {
      // In embedded mode there is no separate metadata file to write, so supplying metadata is
      // refused before anything is copied.
      if (FEmbeddedMetadataMode && (SecMetadata != null && SecMetadata.Length > 0))
        throw new EElDropboxDataStorageError(129027, "Attempt to access metadata files in embedded metadata mode");

      DSStartOperation(TSBDataStorageOperation.dsoCopy);

      string SrcPath;
      string DestPath;
      string CopyRef;
      bool AllowSharedFolder;
      bool AutoRename;
      if (Data is TElDropboxObjectCopyParams)
      {
        TElDropboxObjectCopyParams Params = Data as TElDropboxObjectCopyParams;
        SrcPath = Params.Identifier;
        DestPath = Params.DestPath;
        CopyRef = Params.CopyRef;
        AllowSharedFolder = Params.AllowSharedFolder;
        AutoRename = Params.AutoRename;
      }
      else if (Obj is TElDropboxDataStorageFileSystemObject)
      {
        if (Obj is TElDropboxDataStorageFile)
          SrcPath = (Obj as TElDropboxDataStorageFile).PathLower;
        else if (Obj is TElDropboxDataStorageFolder)
          SrcPath = (Obj as TElDropboxDataStorageFolder).PathLower;
        else
          throw new EElDropboxDataStorageError(129067, "Invalid object kind");

        CopyRef = "";
        bool Found = false;
        int Index = 0;
        // Probes successive candidate destinations until one does not exist. For example, if index
        // 0 and 1 exist and 2 does not, DestPath is the path built for index 2. Each probe is a
        // separate ObjectExists call.
        do
        {
          DestPath = ConstructCopyPath(SrcPath, Index);
          if (ObjectExists(DestPath))
            Index++;
          else
            Found = true;
        }
        while (!Found);
        AllowSharedFolder = false;
        AutoRename = false;
      }
      else
        throw new EElDropboxDataStorageError(129030, "Bad parameters");

      // An empty source path means the copy goes through a copy reference. There is then no source
      // metadata file to copy, so preserving metadata is refused.
      if ((SrcPath == null || SrcPath.Length == 0) && !PassthroughMode && !FEmbeddedMetadataMode && PreserveMetadata)
        throw new EElDropboxDataStorageError(129059, "Cannot preserve metadata on copy by reference");

      TElCustomDataStorageObject Dummy;

      // The copy reference takes precedence only when it is non-empty; otherwise the path-based
      // copy is used.
      if (CopyRef == null || CopyRef.Length == 0)
        Dummy = FilesCopy(SrcPath, DestPath, AllowSharedFolder, AutoRename);
      else
        Dummy = FilesCopyReferenceSave(CopyRef, DestPath);

      if (!PassthroughMode && !FEmbeddedMetadataMode)
      {
        string DstPath = ConstructMetadataPath(DestPath);
        // Preserving copies the source's metadata file beside the new object. Otherwise a new file
        // gets SecMetadata written, and an empty SecMetadata makes DSSetSecMetadata delete any
        // metadata file at the destination.
        if (PreserveMetadata)
        {
          string SrcPathM = ConstructMetadataPath(SrcPath);
          TElCustomDataStorageObject Dummy2 = FilesCopy(SrcPathM, DstPath, false, false);
          object Tmp = Dummy2;
          SBUtils.__Global.FreeAndNil(ref Tmp);
        }
        else if (Dummy is TElDropboxDataStorageFile)
          DSSetSecMetadata(SecMetadata, Dummy, null);
      }

      DSFinishOperation(TSBDataStorageOperation.dsoCopy);
      return Dummy;
    }

    /// <summary>
    /// Returns a file's secured metadata, loading it lazily into the file's cached FSecMetadata, or
    /// reads it for a path given in params.
    /// </summary>
    protected internal override bool DSGetSecMetadata(TElCustomDataStorageObject Obj, object Data, ref byte[] SecMetadata)
    {
      if (FEmbeddedMetadataMode)
        throw new EElDropboxDataStorageError(129027, "Attempt to access metadata files in embedded metadata mode");

      // A null Obj is allowed and falls through to the params branch; any non-file object is
      // rejected.
      if ((Obj != null) && !(Obj is TElDropboxDataStorageFile))
        throw new EElDropboxDataStorageError(129067, "Invalid object kind");

      bool Result;
      if (Obj != null)
      {
        TElDropboxDataStorageFile File = Obj as TElDropboxDataStorageFile;
        // The metadata file is fetched only for secured files whose cache is still empty. Later
        // calls return the cached bytes without a network request.
        if (File.FSecured && (File.FSecMetadata == null || File.FSecMetadata.Length == 0))
          GetObjectMetadata(File.PathLower, ref File.FSecMetadata);
        // A clone is returned so the caller cannot alter the cached array.
        SecMetadata = SBUtils.__Global.CloneArray(File.FSecMetadata);
        Result = true;
      }
      else if (Data is TElDropboxBaseParams)
      {
        // Only path identifiers can locate a metadata file. Other identifier types or an empty
        // path return true with SecMetadata left unchanged.
        if (((Data as TElDropboxBaseParams).IdentifierType == TSBDropboxDataStorageIdentifierType.ditPath) &&
          ((Data as TElDropboxBaseParams).Identifier != null) &&
          ((Data as TElDropboxBaseParams).Identifier.Length > 0))
          Result = GetObjectMetadata((Data as TElDropboxBaseParams).Identifier, ref SecMetadata);
        else
          Result = true;
      }
      else
        throw new EElDropboxDataStorageError(129030, "Bad parameters");

      return Result;
    }

    /// <summary>
    /// Writes secured metadata to the metadata file derived from the object's or params' path, or
    /// deletes that file when the metadata is empty. The object's cached copy is kept in step with
    /// the file.
    /// </summary>
    protected internal override void DSSetSecMetadata(byte[] SecMetadata, TElCustomDataStorageObject Obj, object Data)
    {
      if (FEmbeddedMetadataMode)
        throw new EElDropboxDataStorageError(129027, "Attempt to access metadata files in embedded metadata mode");

      string Path;
      if (Obj is TElDropboxDataStorageFile)
        Path = (Obj as TElDropboxDataStorageFile).PathLower;
      else if ((Data is TElDropboxObjectWriteParams)
        && ((Data as TElDropboxObjectWriteParams).IdentifierType == TSBDropboxDataStorageIdentifierType.ditPath))
        Path = (Data as TElDropboxObjectWriteParams).Identifier;
      else
        throw new EElDropboxDataStorageError(129030, "Bad parameters");

      object Tmp;
      Path = ConstructMetadataPath(Path);
      if ((SecMetadata != null) && (SecMetadata.Length > 0))
      {
        MemoryStream MS = new MemoryStream();
        try
        {
          SBStreams.__Global.StreamWrite(MS, SecMetadata);

          SBStreams.__Global.StreamRewind(MS);
          // The upload overwrites any existing metadata file and passes an empty revision.
          TElDropboxDataStorageFileSystemObject Dummy = FilesUpload(Path, "application/octet-stream", TSBDropboxDataStorageWriteMode.wmOverwrite,
            "", false, SBUtils.__Global.UTCNow(), true, MS, null);
          if (Dummy != null)
          {
            Tmp = Dummy;
            SBUtils.__Global.FreeAndNil(ref Tmp);
          }
        }
        finally
        {
          Tmp = MS;
          SBUtils.__Global.FreeAndNil(ref Tmp);
        }

        if (Obj != null)
        {
          // The cache receives a clone, so later changes to the caller's array do not leak into
          // the object.
          SBUtils.__Global.ReleaseArray(ref (Obj as TElDropboxDataStorageFile).FSecMetadata);
          (Obj as TElDropboxDataStorageFile).FSecMetadata = SBUtils.__Global.CloneArray(SecMetadata);
        }
      }
      else
      {
        // Empty or null metadata means removing the metadata file, and the cached bytes are
        // cleared to length zero.
        TElDropboxDataStorageFileSystemObject Dummy = FilesDelete(Path);
        Tmp = Dummy;
        SBUtils.__Global.FreeAndNil(ref Tmp);
        if (Obj != null)
          SBUtils.__Global.SetLength(ref (Obj as TElDropboxDataStorageFile).FSecMetadata, 0);
      }
    }

    /// <summary>
    /// Block writes are not offered by this storage; writes go through DSRawWriteObject as a whole
    /// object.
    /// </summary>
    protected internal override void DSRawWriteBlock(Stream Stream, long Count, long Offset, byte[] SecMetadata, bool OverwriteMetadata, ref long Written, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
    {
      throw new EElDropboxDataStorageError(129026, "Unsupported operation");
    }

    /// <summary>
    /// Uploads a whole stream as one object, in a single request or as a chunked upload session. It
    /// then writes or deletes the separate metadata file to match SecMetadata.
    /// </summary>
    protected internal override void DSRawWriteObject(Stream Stream, long Count, byte[] SecMetadata, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
    {
      if (FEmbeddedMetadataMode && (SecMetadata != null && SecMetadata.Length > 0))
        throw new EElDropboxDataStorageError(129027, "Attempt to access metadata files in embedded metadata mode");

      string Id;
      string Rev;
      bool AutoRename;
      bool Mute;
      TSBDropboxDataStorageWriteMode WriteMode;
      DateTime ClientModified;
      string Ct;
      object Tmp;
      TElDropboxObjectWriteParams Params = Data as TElDropboxObjectWriteParams;
      if (Params != null)
      {
        Id = Params.Identifier;
        Rev = Params.Rev;
        AutoRename = Params.AutoRename;
        Mute = Params.Mute;
        WriteMode = Params.WriteMode;
        ClientModified = Params.ClientModified;
        Ct = Params.ContentType;
      }
      else
      {
        if (!(Obj is TElDropboxDataStorageFile))
          throw new EElDropboxDataStorageError(129030, "Bad parameters");
        Id = (Obj as TElDropboxDataStorageFile).PathLower;
        Rev = (Obj as TElDropboxDataStorageFile).Revision;
        AutoRename = false;
        Mute = false;
        // Without params the write mode follows the file: a known revision gives an update of that
        // revision, otherwise the storage-wide Overwrite flag picks overwrite or add.
        if (Rev != null && Rev.Length > 0)
          WriteMode = TSBDropboxDataStorageWriteMode.wmUpdate;
        else if (Overwrite)
          WriteMode = TSBDropboxDataStorageWriteMode.wmOverwrite;
        else
          WriteMode = TSBDropboxDataStorageWriteMode.wmAdd;
        ClientModified = SBUtils.__Global.UTCNow();
        Ct = "";
      }

      if (Ct == null || (Ct.Length == 0))
        Ct = "application/octet-stream";

      long Sz = SBDataStorageUtils.__Global.TryGetStreamSize(Stream);
      // Chunking is decided from the full stream size before Count is applied. An unknown size
      // (-1) always uses a session.
      bool Chunked = (Sz >= ChunkedUploadThreshold) || (Sz == -1);
      // Count only shortens the size given to the proxy. For example, Count 10 on a 50-byte stream
      // gives Sz 10, while Count 0 or a shorter stream leaves Sz unchanged.
      if ((Count > 0) && (Sz > Count))
        Sz = Count;

      DSStartOperation(TSBDataStorageOperation.dsoWrite);

      // Stream is replaced by the progress proxy, which is the object freed in the finally below.
      Stream = CreateProxyStream(Stream, Sz, true, ProgressFunc);
      TElDropboxDataStorageFileSystemObject Dummy;
      try
      {
        if (Chunked)
        {
          long Offset = 0;
          string SessionId = FilesUploadSessionStart(false, Ct, null);
          bool CompleteMade = false;
          try
          {
            for (; ; )
            {
              // Each window reads at most ChunkedUploadChunkSize bytes starting at Offset. For
              // example, with 10 bytes and a chunk size of 4, windows send 4, 4, 2 and then 0
              // bytes, leaving Offset at 10.
              Stream Stream2 = new TElProxyStream(Stream, Offset, ChunkedUploadChunkSize, true);
              try
              {
                FilesUploadSessionAppendV2(SessionId, Offset, false, Ct, Stream2);
                // The session ends only after an append that read nothing, so a final empty append
                // is always sent before finishing.
                if ((Stream2 as TElProxyStream).TotalRead == 0)
                {
                  CompleteMade = true;
                  break;
                }
                Offset += (Stream2 as TElProxyStream).TotalRead;
              }
              finally
              {
                Tmp = Stream2;
                SBUtils.__Global.FreeAndNil(ref Tmp);
              }
            }
          }
          finally
          {
            // The session is finished only after a clean end of data. An exception during appends
            // skips the finish call and propagates after the finally blocks free their streams.
            if (CompleteMade)
            {
              Dummy = FilesUploadSessionFinish(SessionId, Offset, Id, WriteMode, Rev, AutoRename, ClientModified, Mute, Ct, null, Obj as TElDropboxDataStorageFileSystemObject);
              if (Obj == null)
              {
                Tmp = Dummy;
                SBUtils.__Global.FreeAndNil(ref Tmp);
              }
            }
          }
        }
        else
        {
          Dummy = FilesUpload(Id, Ct, WriteMode, Rev, AutoRename, ClientModified, Mute, Stream, Obj as TElDropboxDataStorageFileSystemObject);
          if (Obj == null)
          {
            Tmp = Dummy;
            SBUtils.__Global.FreeAndNil(ref Tmp);
          }
        }
      }
      finally
      {
        Tmp = Stream;
        SBUtils.__Global.FreeAndNil(ref Tmp);
      }
      // The write operation is closed before the metadata step, which is bracketed separately as
      // dsoWriteInfo only when metadata is uploaded.
      DSFinishOperation(TSBDataStorageOperation.dsoWrite);

      if (!PassthroughMode && !FEmbeddedMetadataMode)
      {
        string SecPath = ConstructMetadataPath(Id);

        if ((SecMetadata != null) && (SecMetadata.Length > 0))
        {
          DSStartOperation(TSBDataStorageOperation.dsoWriteInfo);
          MemoryStream MS = new MemoryStream();
          try
          {
            SBStreams.__Global.StreamWrite(MS, SecMetadata);
            SBStreams.__Global.StreamRewind(MS);
            TElDropboxDataStorageFileSystemObject Dummy2 = FilesUpload(SecPath, "application/octet-stream",
              TSBDropboxDataStorageWriteMode.wmOverwrite, "", false, SBUtils.__Global.UTCNow(), true, MS, null);
            if (Dummy2 != null)
            {
              Tmp = Dummy2;
              SBUtils.__Global.FreeAndNil(ref Tmp);
            }
          }
          finally
          {
            Tmp = MS;
            SBUtils.__Global.FreeAndNil(ref Tmp);
          }
          if (Obj != null)
          {
            SBUtils.__Global.ReleaseArray(ref (Obj as TElDropboxDataStorageFile).FSecMetadata);
            (Obj as TElDropboxDataStorageFile).FSecMetadata = SBUtils.__Global.CloneArray(SecMetadata);
          }
          DSFinishOperation(TSBDataStorageOperation.dsoWriteInfo);
        }
        else
        {
          // With no metadata supplied, any existing metadata file for the object is deleted and
          // the cached bytes are cleared.
          TElDropboxDataStorageFileSystemObject Dummy2 = FilesDelete(SecPath);
          Tmp = Dummy2;
          SBUtils.__Global.FreeAndNil(ref Tmp);
          if (Obj != null)
            SBUtils.__Global.SetLength(ref (Obj as TElDropboxDataStorageFile).FSecMetadata, 0);
        }
      }
    }

    /// <summary>
    /// Builds a storage object from acquire params. The root is created locally without a request;
    /// other identifiers are resolved through FilesGetMetadata.
    /// </summary>
    protected internal override TElCustomDataStorageObject DSAcquireObject(object Data)
    {
      TElCustomDataStorageObject Result;

      if (Data == null)
        Result = new TElDropboxDataStorageRootFolder(this);
      else if (Data is TElDropboxAcquireParams)
      {
        TElDropboxAcquireParams Params = Data as TElDropboxAcquireParams;
        // An empty identifier of any type, or the path "/", is treated as the root folder.
        if (SBStrUtils.__Global.StringIsEmpty(Params.Identifier) || ((Params.IdentifierType == TSBDropboxDataStorageIdentifierType.ditPath) && (Params.Identifier == "/")))
          Result = new TElDropboxDataStorageRootFolder(this);
        else
          Result = FilesGetMetadata(Params.Identifier, Params.IdentifierType, Params.IncludeMediaInfo,
            Params.IncludeDeleted, Params.IncludeHasExplicitSharedMembers, null);
      }
      else
        throw new EElDropboxDataStorageError(129030, "Bad parameters");

      return Result;
    }

    /// <summary>
    /// Maps a data path to its metadata file path for the configured location, and returns "" in
    /// embedded mode.
    /// </summary>
    protected internal string ConstructMetadataPath(string Path)
    {
      string Result;

      if (FEmbeddedMetadataMode)
        Result = "";
      else
      {
        switch (FMetadataLocation)
        {
          case TSBDropboxMetadataLocation.dmlDataOnly:
            Result = Path;
            // A path ending in "/" names a folder, which has no metadata file in this layout. For
            // example, "/a/b.txt" with extension "meta" becomes "/a/b.txt.meta".
            if (SBStrUtils.__Global.StringEndsWith(Result, "/"))
              throw new EElDropboxDataStorageError(129062, "Cannot construct metadata path for the directory");
            // Here the dot and extension are appended unconditionally, while the other two cases
            // add them only when FMetadataExtension is non-empty.
            Result = Result + "." + FMetadataExtension;
            break;
          case TSBDropboxMetadataLocation.dmlMetadataSubdir:
            // The folder part is given a trailing "/", then FMetadataDirName and the file name are
            // joined with no separator inserted between them.
            Result = CanonicalizeFolderPath(SBStrUtils.__Global.SBExtractFilePath(Path)) + FMetadataDirName + SBStrUtils.__Global.SBExtractFileName(Path);
            if (FMetadataExtension != null && FMetadataExtension.Length > 0)
              Result = Result + "." + FMetadataExtension;
            break;
          case TSBDropboxMetadataLocation.dmlMetadataDir:
            // Mirrors the data tree under one top-level folder. For example, "/a/b.txt" with dir
            // name "meta" and extension "x" becomes "/meta/a/b.txt.x".
            Result = "/" + FMetadataDirName;
            if (!SBStrUtils.__Global.StringStartsWith(Path, "/"))
              Result += "/";
            Result += Path;
            if (FMetadataExtension != null && FMetadataExtension.Length > 0)
              Result = Result + "." + FMetadataExtension;
            break;
          default:
            throw new EElDropboxDataStorageError(129063, "Unsupported metadata location");
        }
      }

      return Result;
    }

    /// <summary>
    /// Ensures a folder path ends with "/". An empty or null input becomes "/" and "/a" becomes
    /// "/a/".
    /// </summary>
    protected internal string CanonicalizeFolderPath(string P)
    {
      string Result;

      if (SBStrUtils.__Global.StringIsEmpty(P))
        Result = "/";
      else if (!SBStrUtils.__Global.StringEndsWith(P, "/"))
        Result = P + "/";
      else
        Result = P;
      return Result;
    }

    /// <summary>
    /// Gives the folder holding metadata files for a data folder, matching the layout
    /// ConstructMetadataPath uses. DSList uses it to find metadata to merge.
    /// </summary>
    protected internal string ConstructMetadataFolder(string Folder)
    {
      if (FEmbeddedMetadataMode)
        throw new EElDropboxDataStorageError(129027, "Attempt to access metadata files in embedded metadata mode");

      string Result;
      switch (FMetadataLocation)
      {
        // In data-only mode metadata files sit beside the data, so the folder is the data folder
        // itself.
        case TSBDropboxMetadataLocation.dmlDataOnly:
          Result = Folder;
          break;
        case TSBDropboxMetadataLocation.dmlMetadataSubdir:
          Result = CanonicalizeFolderPath(Folder) + FMetadataDirName;
          break;
        case TSBDropboxMetadataLocation.dmlMetadataDir:
          // For the root, "" maps to "/" + FMetadataDirName + "/".
          Result = "/" + FMetadataDirName;
          if (!SBStrUtils.__Global.StringStartsWith(Folder, "/"))
            Result += "/";
          Result += Folder;
          break;
        default:
          throw new EElDropboxDataStorageError(129063, "Unsupported metadata location");
      }

      return Result;
    }

    /// <summary>
    /// Loads metadata bytes for a path into Metadata, which is emptied first. Failures return false
    /// unless DefaultExceptionHandler asks for a rethrow.
    /// </summary>
    protected internal bool GetObjectMetadata(string Path, ref byte[] Metadata)
    {
      SBUtils.__Global.SetLength(ref Metadata, 0);

      try
      {
        object Tmp;
        if (!FEmbeddedMetadataMode)
        {
          string P = ConstructMetadataPath(Path);

          MemoryStream MS = new MemoryStream();
          try
          {
            TElDropboxObjectReadParams Params = new TElDropboxObjectReadParams(P, TSBDropboxDataStorageIdentifierType.ditPath, null, false);
            try
            {
              // The metadata file is read through DSRawReadObject with no object, so the path in
              // Params decides what is downloaded.
              DSRawReadObject(MS, null, Params, null);
            }
            finally
            {
              Tmp = Params;
              SBUtils.__Global.FreeAndNil(ref Tmp);
            }

            // The buffer is sized to the downloaded length and filled from the start of the
            // stream. An empty metadata file still returns true with zero bytes.
            SBUtils.__Global.SetLength(ref Metadata, (int)MS.Length);
            MS.Position = 0;
            MS.Read(Metadata, 0, Metadata != null ? Metadata.Length : 0);
            return true;
          }
          finally
          {
            Tmp = MS;
            SBUtils.__Global.FreeAndNil(ref Tmp);
          }
        }
        else
        {
          TElDropboxObjectReadParams Params = new TElDropboxObjectReadParams(Path, TSBDropboxDataStorageIdentifierType.ditPath, null, false);
          try
          {
            // In embedded mode the metadata comes from the data object itself, and success means
            // at least one byte was found.
            DSGetEmbSecMetadata(null, Params, ref Metadata);

            return (Metadata != null) && (Metadata.Length > 0);
          }
          finally
          {
            Tmp = Params;
            SBUtils.__Global.FreeAndNil(ref Tmp);
          }
        }
      }
      catch (Exception E)
      {
        // Whether the exception propagates or turns into a false result is left to
        // DefaultExceptionHandler.
        if (SBUtils.__Global.DefaultExceptionHandler(E))
          throw;
        return false;
      }
    }
  }
}
