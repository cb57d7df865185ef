/*
 * Public operations on the storage class that read files and revisions, search, copy, move,
 * restore, preview and link objects, and manage sharing. Most methods are thin wrappers that pick
 * an identifier and call a lower-level request method (DS*, Files*, Sharing*, PaperDocs*).
 * Temporary parameter objects, handlers and result objects are freed with FreeAndNil unless they
 * are returned to the caller. Paged listings loop on a cursor or next-start value until no more
 * results remain. Sharing calls that return a job ID are polled every 5 seconds until they finish
 * or AsyncOperationTimeout passes.
 */
namespace SBDropboxDataStorage
{

using System;
using SBDataStorage;
using SBUtils;
using SBStringList;
using System.IO;
using static SBUtils.__Global;
using static SBThreading.__Global;

public partial class TElDropboxDataStorage : TElCustomDataStorage
{
    /// <summary>
    /// Reads the content of a file object into Strm, optionally at a given revision. Only
    /// TElDropboxDataStorageFile is accepted, and any other kind raises error 129067. If the read
    /// produces a security handler that differs from the object's current one, the new handler
    /// replaces the old one, which is freed.
    /// </summary>
    public void ReadObject(TElDropboxDataStorageFileSystemObject Obj, string Rev, Stream Strm)
    {
        TElDropboxObjectReadParams readParams;
        TElCustomDataStorageSecurityHandler handler;
        string idToUse;
        TSBDropboxDataStorageIdentifierType idTypeToUse;
        object oldHandler;
        object paramsObj;

        readParams = null;
        idToUse = null;
        idTypeToUse = default(TSBDropboxDataStorageIdentifierType);
        if (Obj is TElDropboxDataStorageFile)
        {
            // The object's existing handler is passed to the read by ref, so DSReadObject can use
            // it or replace it.
            if (Obj.FHandler != null)
            {
                handler = Obj.FHandler;
            }
            else
            {
                handler = null;
            }
            // Fills idToUse and idTypeToUse from the object. If no identifier can be chosen, error
            // 129030 is raised and nothing is read.
            if ((Obj as TElDropboxDataStorageFile).GetMostAppropriatePath(true, true, true, ref idToUse, ref idTypeToUse))
            {
                try
                {
                // A null or empty Rev keeps the identifier chosen above; for example Rev "abc"
                // becomes "rev:abc", and "rev:abc" is used unchanged.
                if (Rev != null && Rev.Length > 0)
                {
                    // The requested revision is read by its "rev:" identifier, as the object's own is.
                    idToUse = SBStrUtils.__Global.StringStartsWith(Rev, "rev:") ? Rev : "rev:" + Rev;
                    idTypeToUse = TSBDropboxDataStorageIdentifierType.ditRevision;
                }
                readParams = new TElDropboxObjectReadParams(idToUse, idTypeToUse, null, true);
                DSReadObject(Strm, Obj, readParams, ref handler);
                // Only a different, non-null handler is adopted. The old handler is freed first,
                // so the object never ends up holding a freed handler or two owned ones.
                if ((handler != null) && (handler != Obj.FHandler))
                {
                    if (Obj.FHandler != null)
                    {
                        oldHandler = Obj.FHandler;
                        FreeAndNil(ref oldHandler);
                    }
                    Obj.FHandler = handler;
                }
                }
                finally
                {
                    // The read parameters are freed even when the read throws.
                    paramsObj = readParams;
                    FreeAndNil(ref paramsObj);
                }

            }
            else
            {
                throw new EElDropboxDataStorageError(129030, "Bad parameters");
            }

        }
        else
            throw new EElDropboxDataStorageError(129067, "Invalid object kind");
    }

    /// <summary>
    /// Reads Size bytes starting at Offset from the object at Path; Read receives the count
    /// reported by DSReadBlock.
    /// </summary>
    public void ReadBlock(string Path, Stream Strm, long Offset, long Size, ref long Read)
    {
        ReadBlock(Path, TSBDropboxDataStorageIdentifierType.ditPath, Strm, Offset, Size, ref Read);
    }

    /// <summary>
    /// No object is supplied, so a handler created during the block read has no owner and is freed
    /// right after the call.
    /// </summary>
    public void ReadBlock(string Identifier, TSBDropboxDataStorageIdentifierType IdentifierType, Stream Strm, long Offset, long Size, ref long Read)
    {
        TElDropboxObjectReadParams readParams;
        object tmp;

        readParams = null;
        readParams = new TElDropboxObjectReadParams(Identifier, IdentifierType, null, true);
        TElCustomDataStorageSecurityHandler handlerDummy;
        try
        {
        handlerDummy = null;
        DSReadBlock(Offset, Size, Strm, ref Read, null, readParams, ref handlerDummy);
        if (handlerDummy != null)
        {
            tmp = handlerDummy;
            FreeAndNil(ref tmp);
        }
        }
        finally
        {
            tmp = readParams;
            FreeAndNil(ref tmp);
        }

    }

    /// <summary>
    /// Runs a filename search and, when IncludeDeleted is set, a second search for deleted
    /// filenames. Both append to the same Objects list, so results from the two modes follow each
    /// other in it.
    /// </summary>
    public void Search(string Path, string Query, bool IncludeDeleted, TElDataStorageObjectList Objects)
    {
        Search(Path, Query, TSBDropboxSearchMode.dsmFilename, Objects);
        if (IncludeDeleted)
        {
            Search(Path, Query, TSBDropboxSearchMode.dsmDeletedFilename, Objects);
        }
    }

    public void Search(string Path, string Query, TElDataStorageObjectList Objects)
    {
        Search(Path, Query, false, Objects);
    }

    /// <summary>
    /// Collects every page in pages of 100, starting at 0. Each call sets more and the next start
    /// offset by ref; for example, if a page reports more with next 100, the next call starts at
    /// 100. The loop stops on the first page that reports no more.
    /// </summary>
    public void Search(string Path, string Query, TSBDropboxSearchMode SearchMode, TElDataStorageObjectList Objects)
    {
        int next = 0;
        bool more;
        do
        {
            more = false;
            Search(Path, Query, next, 100, SearchMode, Objects, ref more, ref next);
        }
        while (more);
    }

    /// <summary>
    /// Fetches a single page; the caller carries NextStart into the next call's Start while
    /// MoreResultsAvailable is true.
    /// </summary>
    public void Search(string Path, string Query, int Start, int MaxResults, TSBDropboxSearchMode SearchMode, TElDataStorageObjectList Objects, ref bool MoreResultsAvailable, ref int NextStart)
    {
        FilesSearch(Path, Query, Start, MaxResults, SearchMode, Objects, ref MoreResultsAvailable, ref NextStart);
    }

    public TElCustomDataStorageObject CopyObject(string SourcePath, string DestPath, TElCustomDataStorageSecurityHandler NewHandler)
    {
        return CopyObject(SourcePath, DestPath, false, false, NewHandler);
    }

    /// <summary>
    /// Only files can be copied through this overload; folders and other kinds raise error 129067.
    /// The source is the file's lower-case path.
    /// </summary>
    public TElCustomDataStorageObject CopyObject(TElDropboxDataStorageFileSystemObject Obj, string DestPath, TElCustomDataStorageSecurityHandler NewHandler)
    {
        if (Obj is TElDropboxDataStorageFile)
        {
            return CopyObject((Obj as TElDropboxDataStorageFile).PathLower, DestPath, false, false, NewHandler);
        }
        else
            throw new EElDropboxDataStorageError(129067, "Invalid object kind");

    }

    /// <summary>
    /// Copies by path with an empty copy reference. No source object or handler is supplied, so a
    /// handler produced by the call is freed. The returned object belongs to the caller; the copy
    /// parameters are freed even on failure.
    /// </summary>
    public TElCustomDataStorageObject CopyObject(string SourcePath, string DestPath, bool AllowSharedFolder, bool AutoRename, TElCustomDataStorageSecurityHandler NewHandler)
    {
        TElCustomDataStorageObject res;
        TElDropboxObjectCopyParams copyParams;
        TElCustomDataStorageSecurityHandler dummyHandler;
        object tmp;

        copyParams = null;
        copyParams = new TElDropboxObjectCopyParams(SourcePath, DestPath, "", AllowSharedFolder, AutoRename, null);
        try
        {
        dummyHandler = null;
        res = DSCopyObject(null, copyParams, ref dummyHandler, NewHandler);
        if (dummyHandler != null)
        {
            tmp = dummyHandler;
            FreeAndNil(ref tmp);
        }
        }
        finally
        {
            tmp = copyParams;
            FreeAndNil(ref tmp);
        }
        return res;
    }

    public void CopyObjects(TElStringList SourcePaths, TElStringList DestPaths, ref string AsyncJobID)
    {
        CopyObjects(SourcePaths, DestPaths, false, false, ref AsyncJobID);
    }

    /// <summary>
    /// Starts a batch copy; the pairing of SourcePaths and DestPaths is left to FilesCopyBatch. The
    /// returned job ID is meant for polling with CopyObjectsCompleted.
    /// </summary>
    public void CopyObjects(TElStringList SourcePaths, TElStringList DestPaths, bool AllowSharedFolder, bool AutoRename, ref string AsyncJobID)
    {
        AsyncJobID = FilesCopyBatch(SourcePaths, DestPaths, AllowSharedFolder, AutoRename);
    }

    public bool CopyObjectsCompleted(string AsyncJobID)
    {
        return FilesCopyBatchCheck(AsyncJobID);
    }

    /// <summary>
    /// Copies from a copy reference rather than a path, so the source path is empty and CopyRef
    /// fills the reference slot. Cleanup and ownership are the same as in the path-based copy.
    /// </summary>
    public TElCustomDataStorageObject CopyObjectFromRef(string CopyRef, string DestPath, TElCustomDataStorageSecurityHandler NewHandler)
    {
        TElCustomDataStorageObject res;
        TElDropboxObjectCopyParams copyParams;
        TElCustomDataStorageSecurityHandler dummyHandler;
        object tmp;

        copyParams = null;
        copyParams = new TElDropboxObjectCopyParams("", DestPath, CopyRef, false, false, null);
        try
        {
        dummyHandler = null;
        res = DSCopyObject(null, copyParams, ref dummyHandler, NewHandler);
        if (dummyHandler != null)
        {
            tmp = dummyHandler;
            FreeAndNil(ref tmp);
        }
        }
        finally
        {
            tmp = copyParams;
            FreeAndNil(ref tmp);
        }
        return res;
    }

    /// <summary>
    /// Returns only the reference string. The metadata object from the request is freed, and the
    /// expiration time it reports is discarded.
    /// </summary>
    public string CreateCopyReference(string Path)
    {
        DateTime exp;
        TElDropboxDataStorageFileSystemObject dummyObj;
        string res;
        object tmp;

        exp = default(DateTime);
        res = null;
        dummyObj = FilesCopyReferenceGet(Path, ref res, ref exp);
        tmp = dummyObj;
        FreeAndNil(ref tmp);
        return res;
    }

    /// <summary>
    /// Unlike CopyObject and GetPreview, this accepts both files and folders and uses their
    /// lower-case paths.
    /// </summary>
    public string CreateCopyReference(TElDropboxDataStorageFileSystemObject Obj)
    {
        if (Obj is TElDropboxDataStorageFile)
        {
            return CreateCopyReference((Obj as TElDropboxDataStorageFile).PathLower);
        }
        else
            if (Obj is TElDropboxDataStorageFolder)
        {
            return CreateCopyReference((Obj as TElDropboxDataStorageFolder).PathLower);
        }
        else
            throw new EElDropboxDataStorageError(129067, "Invalid object kind");

    }

    public void GetPreview(string Path, Stream Strm)
    {
        GetPreview(Path, TSBDropboxDataStorageIdentifierType.ditPath, Strm);
    }

    /// <summary>
    /// Picks the most specific identifier the file has: its revision if non-empty, else its ID if
    /// non-empty, else its lower-case path. Obj is passed along to the request, and the return
    /// value is ignored here.
    /// </summary>
    public void GetPreview(TElDropboxDataStorageFileSystemObject Obj, Stream Strm)
    {
        string id;
        TSBDropboxDataStorageIdentifierType idType;

        if (Obj is TElDropboxDataStorageFile)
        {
            if ((Obj as TElDropboxDataStorageFile).Revision != null && (Obj as TElDropboxDataStorageFile).Revision.Length > 0)
            {
                id = (Obj as TElDropboxDataStorageFile).Revision;
                idType = TSBDropboxDataStorageIdentifierType.ditRevision;
            }
            else
                if ((Obj as TElDropboxDataStorageFile).ID != null && (Obj as TElDropboxDataStorageFile).ID.Length > 0)
            {
                id = (Obj as TElDropboxDataStorageFile).ID;
                idType = TSBDropboxDataStorageIdentifierType.ditID;
            }
            else
            {
                id = (Obj as TElDropboxDataStorageFile).PathLower;
                idType = TSBDropboxDataStorageIdentifierType.ditPath;
            }
            FilesGetPreview(id, idType, Strm, Obj);
        }
        else
            throw new EElDropboxDataStorageError(129067, "Invalid object kind");

    }

    /// <summary>
    /// No object is supplied, so the object returned by the request is freed straight away and only
    /// the stream content remains.
    /// </summary>
    public void GetPreview(string Identifier, TSBDropboxDataStorageIdentifierType IdentifierType, Stream Strm)
    {
        TElDropboxDataStorageFileSystemObject dummyObj;
        object tmp;
        dummyObj = FilesGetPreview(Identifier, IdentifierType, Strm, null);
        tmp = dummyObj;
        FreeAndNil(ref tmp);
    }

    /// <summary>
    /// The temporary link is written into res by ref; the object returned alongside it is freed.
    /// </summary>
    public string GetDirectLink(string Path)
    {
        string res;
        TElDropboxDataStorageFileSystemObject dummyObj;
        object tmp;
        res = "";
        dummyObj = FilesGetTemporaryLink(Path, null, ref res);
        tmp = dummyObj;
        FreeAndNil(ref tmp);
        return res;
    }

    /// <summary>
    /// Only files are accepted. The link comes back in res, which starts empty and so stays empty
    /// if the request sets nothing.
    /// </summary>
    public string GetDirectLink(TElDropboxDataStorageFileSystemObject Obj)
    {
        string res;
        if (Obj is TElDropboxDataStorageFile)
        {
            res = "";
            FilesGetTemporaryLink((Obj as TElDropboxDataStorageFile).PathLower, Obj, ref res);
        }
        else
            throw new EElDropboxDataStorageError(129067, "Invalid object kind");

        return res;
    }

    public void GetThumbnail(string Path, string ImageFormat, TSBDropboxImageSize Size, Stream Stream)
    {
        GetThumbnail(Path, TSBDropboxDataStorageIdentifierType.ditPath, ImageFormat, Size, Stream);
    }

    /// <summary>
    /// Uses the same identifier priority as GetPreview, revision then ID then lower-case path,
    /// before requesting the thumbnail.
    /// </summary>
    public void GetThumbnail(TElDropboxDataStorageFileSystemObject Obj, string ImageFormat, TSBDropboxImageSize Size, Stream Stream)
    {
        string id;
        TSBDropboxDataStorageIdentifierType idType;

        if (Obj is TElDropboxDataStorageFile)
        {
            if ((Obj as TElDropboxDataStorageFile).Revision != null && (Obj as TElDropboxDataStorageFile).Revision.Length > 0)
            {
                id = (Obj as TElDropboxDataStorageFile).Revision;
                idType = TSBDropboxDataStorageIdentifierType.ditRevision;
            }
            else
                if ((Obj as TElDropboxDataStorageFile).ID != null && (Obj as TElDropboxDataStorageFile).ID.Length > 0)
            {
                id = (Obj as TElDropboxDataStorageFile).ID;
                idType = TSBDropboxDataStorageIdentifierType.ditID;
            }
            else
            {
                id = (Obj as TElDropboxDataStorageFile).PathLower;
                idType = TSBDropboxDataStorageIdentifierType.ditPath;
            }
            FilesGetThumbnail(id, idType, ImageFormat, Size, Stream, Obj);
        }
        else
            throw new EElDropboxDataStorageError(129067, "Invalid object kind");

    }

    public void GetThumbnail(string Identifier, TSBDropboxDataStorageIdentifierType IdentifierType, string ImageFormat, TSBDropboxImageSize Size, Stream Stream)
    {
        TElDropboxDataStorageFileSystemObject dummyObj;
        object tmp;
        dummyObj = FilesGetThumbnail(Identifier, IdentifierType, ImageFormat, Size, Stream, null);
        tmp = dummyObj;
        FreeAndNil(ref tmp);
    }

    /// <summary>
    /// Moves with both shared-folder and auto-rename options turned off.
    /// </summary>
    public void RenameObject(string SourcePath, string DestPath)
    {
        RenameObject(SourcePath, DestPath, false, false);
    }

    /// <summary>
    /// Files and folders are both accepted; the source is the lower-case path, and Obj is passed to
    /// the move request.
    /// </summary>
    public void RenameObject(TElDropboxDataStorageFileSystemObject Obj, string DestPath)
    {
        string source;

        if (Obj is TElDropboxDataStorageFile)
        {
            source = (Obj as TElDropboxDataStorageFile).PathLower;
        }
        else
            if (Obj is TElDropboxDataStorageFolder) {
            source = (Obj as TElDropboxDataStorageFolder).PathLower;
        }
        else
        {
            throw new EElDropboxDataStorageError(129067, "Invalid object kind");
        }

        FilesMove(source, DestPath, false, false, Obj);
    }

    /// <summary>
    /// Nothing is passed in to receive the result, so the object returned by the move is freed.
    /// </summary>
    public void RenameObject(string SourcePath, string DestPath, bool AllowSharedFolder, bool AutoRename)
    {
        TElDropboxDataStorageFileSystemObject dummyObj;
        object tmp;

        dummyObj = FilesMove(SourcePath, DestPath, AllowSharedFolder, AutoRename, null);
        tmp = dummyObj;
        FreeAndNil(ref tmp);
    }

    public void RenameObjects(TElStringList SourcePaths, TElStringList DestPaths, ref string AsyncJobID)
    {
        RenameObjects(SourcePaths, DestPaths, false, false, ref AsyncJobID);
    }
    
    /// <summary>
    /// Starts a batch move and returns a job ID for polling with RenameObjectsCompleted.
    /// </summary>
    public void RenameObjects(TElStringList SourcePaths, TElStringList DestPaths, bool AllowSharedFolder, bool AutoRename, ref string AsyncJobID)
    {
        AsyncJobID = FilesMoveBatch(SourcePaths, DestPaths, AllowSharedFolder, AutoRename);
    }

    public bool RenameObjectsCompleted(string AsyncJobID)
    {
        return FilesMoveBatchCheck(AsyncJobID);
    }

    public void RestoreObject(string Path, string Rev)
    {
        RestoreObject(Path, Rev, false);
    }

    /// <summary>
    /// When AcquireObject is false, the restored object is freed and null is returned. When it is
    /// true, the caller owns the returned object and must free it.
    /// </summary>
    public TElDropboxDataStorageFileSystemObject RestoreObject(string Path, string Rev, bool AcquireObject)
    {
        TElDropboxDataStorageFileSystemObject res;
        object tmp;

        res = FilesRestore(Path, Rev);
        if (!AcquireObject)
        {
            tmp = res;
            FreeAndNil(ref tmp);
            res = null;
        }
        return res;
    }

    /// <summary>
    /// -1 is passed as MaxRevisions, and whether the file is deleted is discarded.
    /// </summary>
    public void ListRevisions(string Path, TElDataStorageObjectList Objects)
    {
        bool dummy;
        dummy = false;
        ListRevisions(Path, -1, Objects, ref dummy);
    }

    public void ListRevisions(TElDropboxDataStorageFileSystemObject Obj, TElDataStorageObjectList Objects)
    {
        ListRevisions(Obj, -1, Objects);
    }

    public void ListRevisions(string Path, int MaxRevisions, TElDataStorageObjectList Objects, ref bool IsDeleted)
    {
        FilesListRevisions(Path, MaxRevisions, Objects, ref IsDeleted);
    }

    /// <summary>
    /// Only files are accepted; other kinds raise error 129074, not the 129067 used elsewhere in
    /// this class.
    /// </summary>
    public void ListRevisions(TElDropboxDataStorageFileSystemObject Obj, int MaxRevisions, TElDataStorageObjectList Objects)
    {
        bool dummy;

        dummy = false;
        if (Obj is TElDropboxDataStorageFile)
            ListRevisions((Obj as TElDropboxDataStorageFile).PathLower, MaxRevisions, Objects, ref dummy);
        else
            throw new EElDropboxDataStorageError(129074, "Wrong object type");

    }

    /// <summary>
    /// Saving a URL runs as a job; SaveURLCompleted polls it by the returned ID.
    /// </summary>
    public void SaveURL(string Path, string URL, ref string AsyncJobID)
    {
        AsyncJobID = FilesSaveURL(Path, URL);
    }

    public bool SaveURLCompleted(string AsyncJobID)
    {
        return FilesSaveURLCheckJobStatus(AsyncJobID);
    }

    /// <summary>
    /// The first call requests 100 IDs per page and sets cursor and hasMore. Each continuation
    /// passes in the latest cursor and gets the next one back by ref, adding to ObjectIDs until
    /// hasMore is false.
    /// </summary>
    public void ListDocuments(TSBDropboxDocumentFilter FilterBy, TSBDropboxDocumentSortMode SortBy, TSBDropboxDocumentSortOrder SortOrder, TElStringList ObjectIDs)
    {
        bool hasMore;
        string cursor;

        hasMore = false;
        cursor = null;
        PaperDocsList(FilterBy, SortBy, SortOrder, ObjectIDs, 100, ref cursor, ref hasMore);
        while (hasMore)
        {
            PaperDocsListContinue(cursor, ObjectIDs, ref cursor, ref hasMore);
        }
    }

    public void InviteFileUsers(string Identifier, TElStringList Users, string InvitationMessage, bool IsComment, bool Quiet, TSBDropboxObjectAccessLevel AccessLevel)
    {
        SharingAddFileMember(Identifier, Users, InvitationMessage, IsComment, Quiet, AccessLevel);
    }

    public void RemoveFileUser(string Identifier, string User)
    {
        SharingRemoveFileMember2(Identifier, User);
    }
    
    public void UnshareFile(string Identifier)
    {
        SharingUnshareFile(Identifier);
    }

    public void UpdateFileUser(string Identifier, string User, TSBDropboxObjectAccessLevel AccessLevel)
    {
        SharingUpdateFileMember(Identifier, User, AccessLevel);
    }

    public void InviteFolderUsers(string SharedFolderID, TElStringList Users, TSBDropboxObjectAccessLevel AccessLevel, string InvitationMessage, bool Quiet)
    {
        SharingAddFolderMember(SharedFolderID, Users, AccessLevel, InvitationMessage, Quiet);
    }

    /// <summary>
    /// When removal returns a non-empty job ID, the job is polled: checked, then a 5000 ms sleep,
    /// then a timeout test measured from the first poll. With AsyncOperationTimeout 12000, checks
    /// run at about 0, 5000 and 10000 ms, and the test after the third sleep (15000 &gt; 12000)
    /// throws error 129087. A timeout of zero or less waits without limit.
    /// </summary>
    public void RemoveFolderUser(string SharedFolderID, string User, bool LeaveACopy)
    {
        string job;
        uint sleepTicks;

        job = null;
        SharingRemoveFolderMember(SharedFolderID, User, LeaveACopy, ref job);
        if (job != null && job.Length > 0)
        {
            sleepTicks = GetTickCount();
            while (true)
            {
                if (SharingCheckRemoveMemberJobStatus(job))
                {
                    break;
                }
                Sleep(5000);
                if (AsyncOperationTimeout > 0 && TickDiff(sleepTicks, GetTickCount()) > (uint)AsyncOperationTimeout)
                    throw new EElDropboxDataStorageError(129087, "Operation timeout");
            }
        }
    }

    public void UpdateFolderUser(string SharedFolderID, string User, TSBDropboxObjectAccessLevel AccessLevel)
    {
        SharingUpdateFolderMember(SharedFolderID, User, AccessLevel);
    }

    public void UpdateFolderPolicy(string SharedFolderID, TSBDropboxObjectUserPolicy UserPolicy, TSBDropboxACLUpdatePolicy AclUpdatePolicy, TSBDropboxSharedLinkPolicy SharedLinkPolicy)
    {
        SharingUpdateFolderPolicy(SharedFolderID, UserPolicy, AclUpdatePolicy, SharedLinkPolicy);
    }

    /// <summary>
    /// SharedFolderID may be set directly by the share request, or later by the job check when
    /// sharing runs as a job. Polling and timeout work as in RemoveFolderUser.
    /// </summary>
    public void ShareFolder(string Path, TSBDropboxObjectUserPolicy UserPolicy, TSBDropboxACLUpdatePolicy AclUpdatePolicy, TSBDropboxSharedLinkPolicy SharedLinkPolicy, ref string SharedFolderID)
    {
        string job;
        uint sleepTicks;

        job = null;
        SharingShareFolder(Path, UserPolicy, AclUpdatePolicy, SharedLinkPolicy, true, ref job, ref SharedFolderID);
        if (job != null && job.Length > 0)
        {
            sleepTicks = GetTickCount();
            while (true)
            {
                if (SharingCheckShareJobStatus(job, ref SharedFolderID))
                {
                    break;
                }
                Sleep(5000);
                if (AsyncOperationTimeout > 0 && TickDiff(sleepTicks, GetTickCount()) > (uint)AsyncOperationTimeout)
                    throw new EElDropboxDataStorageError(129087, "Operation timeout");
            }
        }
    }

    /// <summary>
    /// The job is checked with the share-job status call; the folder ID it reports is not needed
    /// and goes into a local that is thrown away.
    /// </summary>
    public void UnshareFolder(string SharedFolderID, bool LeaveACopy)
    {
        string job;
        uint sleepTicks;
        string id;

        job = null;
        id = null;
        SharingUnshareFolder(SharedFolderID, LeaveACopy, ref job);
        if (job != null && job.Length > 0)
        {
            sleepTicks = GetTickCount();
            while (true)
            {
                if (SharingCheckShareJobStatus(job, ref id))
                {
                    break;
                }
                Sleep(5000);
                if (AsyncOperationTimeout > 0 && TickDiff(sleepTicks, GetTickCount()) > (uint)AsyncOperationTimeout)
                    throw new EElDropboxDataStorageError(129087, "Operation timeout");
            }
        }
    }

    public void MountFolder(string SharedFolderID)
    {
        SharingMountFolder(SharedFolderID);
    }

    public void UnmountFolder(string SharedFolderID)
    {
        SharingUnmountFolder(SharedFolderID);
    }

    public void RelinquishFileAccess(string Identifier)
    {
        SharingRelinquishFileMembership(Identifier);
    }

    /// <summary>
    /// Polls the relinquish job the same way UnshareFolder does, discarding the reported folder ID.
    /// </summary>
    public void RelinquishFolderAccess(string SharedFolderID, bool LeaveACopy)
    {
        string job;
        uint sleepTicks;
        string id;

        job = null;
        id = null;
        SharingRelinquishFolderMembership(SharedFolderID, LeaveACopy, ref job);
        if (job != null && job.Length > 0)
        {
            sleepTicks = GetTickCount();
            while (true)
            {
                if (SharingCheckShareJobStatus(job, ref id))
                {
                    break;
                }
                Sleep(5000);
                if (AsyncOperationTimeout > 0 && TickDiff(sleepTicks, GetTickCount()) > (uint)AsyncOperationTimeout)
                    throw new EElDropboxDataStorageError(129087, "Operation timeout");
            }
        }
    }

    /// <summary>
    /// The returned shared-link object is not freed here, so the caller owns it.
    /// </summary>
    public TElDropboxDataStorageSharedLink AcquireSharedLink(string Link, string SubPath, string Password)
    {
        return SharingGetSharedLinkMetadata(Link, SubPath, Password, null);
    }

    public TElDropboxDataStorageSharedLink AcquireSharedLink(string Link)
    {
        return SharingGetSharedLinkMetadata(Link, "", "", null);
    }

    /// <summary>
    /// Only the link string is returned; the link object is freed in the finally block after its
    /// Link is read. A null result gives an empty string.
    /// </summary>
    public string CreateSharedLink(string Path, TSBDropboxSharedObjectVisibility Visibility, string Password, DateTime Expires)
    {
        TElDropboxDataStorageSharedLink link;
        object tmp;

        link = null;
        link = SharingCreateSharedLinkWithSettings(Path, Visibility, Password, Expires);
        try
        {
        if (link != null)
            return link.Link;
        else
            return "";
        }
        finally
        {
            tmp = link;
            FreeAndNil(ref tmp);
        }
    }

    /// <summary>
    /// Uses public visibility, no password and EmptyDateTime() for Expires.
    /// </summary>
    public string CreateSharedLink(string Path)
    {
        return CreateSharedLink(Path, TSBDropboxSharedObjectVisibility.sovPublic, "", EmptyDateTime());
    }

    public void ReadSharedLink(string Link, Stream Stream)
    {
        ReadSharedLink(Link, "", "", Stream);
    }

    /// <summary>
    /// The content is written to Stream; the link metadata returned with it is freed.
    /// </summary>
    public void ReadSharedLink(string Link, string SubPath, string Password, Stream Stream)
    {
        TElDropboxDataStorageSharedLink obj;
        object tmp;
        obj = SharingGetSharedLinkFile(Link, SubPath, Password, Stream, null);
        tmp = obj;
        FreeAndNil(ref tmp);
    }

    public void ListSharedLinks(TElDataStorageObjectList List)
    {
        ListSharedLinks("", TSBDropboxDataStorageIdentifierType.ditPath, false, List);
    }
    
    /// <summary>
    /// Only the first call carries Identifier, IdentifierType and DirectOnly. Continuation calls
    /// pass empty or default filters and rely on the cursor alone, which each call updates by ref
    /// until hasMore is false.
    /// </summary>
    public void ListSharedLinks(string Identifier, TSBDropboxDataStorageIdentifierType IdentifierType, bool DirectOnly, TElDataStorageObjectList List)
    {
        string cursor;
        bool hasMore;

        cursor = null;
        hasMore = false;
        SharingListSharedLinks(Identifier, IdentifierType, DirectOnly, cursor, List, ref cursor, ref hasMore);
        while (hasMore)
        {
            SharingListSharedLinks("", TSBDropboxDataStorageIdentifierType.ditPath, false, cursor, List, ref cursor, ref hasMore);
        }
    }

    /// <summary>
    /// Collects all shared links into a temporary list and copies each Link into an array sized to
    /// the count. With 3 links, stop becomes 2 and then 3, and the loop fills indexes 0, 1 and 2.
    /// With no links the loop is skipped. The list is freed after the return value is taken.
    /// </summary>
    public string[] ListSharedLinks()
    {
        string[] res;
        TElDataStorageObjectList links;
        int i;
        object tmp;

        res = null;
        links = new TElDataStorageObjectList();
        try
        {
        ListSharedLinks( links);
        SetLength(ref res, links.Count);
        int stop = links.Count - 1;
        i = 0;
        if (i <= stop) { stop++; 
        do
        {
            res[i] = (links[i] as TElDropboxDataStorageSharedLink).Link;
            i++;
        } 
while (i != stop);
}
        return res;
       }
        finally
        {
            tmp = links;
            FreeAndNil(ref tmp);
        }
    }

    /// <summary>
    /// Only the side effect of the change matters here; the updated link object is freed.
    /// </summary>
    public void ModifySharedLink(string Link, TSBDropboxSharedObjectVisibility Visibility, string Password, DateTime Expires, bool RemoveExpiration)
    {
        TElDropboxDataStorageSharedLink obj;
        object tmp;

        obj = SharingModifySharedLinkSettings(Link, Visibility, Password, Expires, RemoveExpiration);
        tmp = obj;
        FreeAndNil(ref tmp);
    }

    public void RevokeSharedLink(string Link)
    {
        SharingRevokeSharedLink(Link);
    }

    /// <summary>
    /// Requests file metadata with an empty action set. The returned object belongs to the caller.
    /// </summary>
    public TElDropboxDataStorageSharedFile AcquireSharedFile(string Identifier)
    {
        return SharingGetFileMetadata(Identifier, (TElSet)new object[0], null);
    }

    /// <summary>
    /// Wraps the single Action in a one-element set.
    /// </summary>
    public TElDropboxDataStorageSharedFile AcquireSharedFile(string Identifier, TSBDropboxSharedFileAction Action)
    {
        TElSet actions;

        actions = (TElSet)new TSBDropboxSharedFileAction []
        {
            Action  };
        return SharingGetFileMetadata(Identifier, actions, null);
    }

    public TElDropboxDataStorageSharedFile AcquireSharedFile(string Identifier, TElSet Actions)
    {
        return 
            this.
                SharingGetFileMetadata(Identifier, Actions, null);
    }

    /// <summary>
    /// Requests folder metadata with an empty action set. The returned object belongs to the
    /// caller.
    /// </summary>
    public TElDropboxDataStorageSharedFolder AcquireSharedFolder(string SharedFolderID)
    {
        return SharingGetFolderMetadata(SharedFolderID, (TElSet)new object[0], null);
    }

    public TElDropboxDataStorageSharedFolder AcquireSharedFolder(string SharedFolderID, TSBDropboxSharedFolderAction Action)
    {
        TElSet actions;
        actions = (TElSet)new TSBDropboxSharedFolderAction []
        {
            Action  };
        return SharingGetFolderMetadata(SharedFolderID, actions, null);
    }

    public TElDropboxDataStorageSharedFolder AcquireSharedFolder(string SharedFolderID, TElSet Actions)
    {
        return 
            this.
                SharingGetFolderMetadata(SharedFolderID, Actions, null);
    }

    /// <summary>
    /// Lists shared folders through the set-based overload, passing an empty action set.
    /// </summary>
    public void ListSharedFolders(TElDataStorageObjectList List)
    {
        ListSharedFolders((TElSet)new object[0], List);
    }
}

}
