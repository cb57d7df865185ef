/*
 * Models file and deleted entries of a remote Dropbox store as local objects, plus small parameter
 * holders that carry the options of list, fetch, write, read and copy requests. A file object is
 * filled from a JSON metadata object by LoadFromJSON, and can be reset, assigned and cloned. Its
 * storage operations are handed to the owning storage FStorage, keyed by the lower-case path
 * FPathLower or, for sharing calls, by FID. Sharing calls refuse to run while FID is empty. The
 * deleted-entry type keeps existence checks, restore and revision listing but throws on delete,
 * copy and rename, while the parameter classes only keep their constructor arguments for reading
 * back.
 */
using System;
using System.Collections;
using System.IO;

using SBConstants;
using SBCustomCertStorage;
using SBDataStorage;
using SBUtils;
using SBJSON;
using SBStrUtils;
using SBStringList;

namespace SBDropboxDataStorage
{
    /// <summary>
    /// One file entry. Its metadata fields hold the Reset defaults (empty strings, empty dates,
    /// size -1) until LoadFromJSON or Assign overwrites them.
    /// </summary>
    public class TElDropboxDataStorageFile : TElDropboxDataStorageFileSystemObject
    {
        /// <summary>
        /// Server-side identifier. While it is empty every sharing method below throws, and
        /// GetMostAppropriatePath uses it only when no revision is set.
        /// </summary>
        protected internal string FID;
        protected internal DateTime FClientModified;
        protected internal DateTime FServerModified;
        /// <summary>
        /// Revision text as received, which may lack the "rev:" prefix that GetMostAppropriatePath
        /// adds.
        /// </summary>
        protected internal string FRevision;
        /// <summary>
        /// Holds -1 after Reset as the marker for an unknown size; LoadFromJSON replaces it with
        /// the "size" value.
        /// </summary>
        protected internal long FSize;
        protected internal TElDropboxMediaInfo FMediaInfo;
        protected internal TElDropboxFolderSharingInfo FSharingInfo;
        /// <summary>
        /// Owned list created in the constructor and released in Destroy; Assign does not copy it.
        /// </summary>
        protected internal ArrayList FPropertyGroups;
        protected internal bool FHasExplicitSharedMembers;
        /// <summary>
        /// Copied with CloneArray by Assign and cut to length zero by Reset; LoadFromJSON leaves it
        /// as it was.
        /// </summary>
        protected internal byte[] FSecMetadata;

        protected internal void ClearPropertyGroups()
        {
        }

        /// <summary>
        /// Runs the base loader first so the inherited fields are set, then reads the file-specific
        /// keys. Nested media and sharing objects are loaded into the existing instances only when
        /// their keys are present, so an absent key leaves those instances with whatever they held
        /// before.
        /// </summary>
        protected internal override void LoadFromJSON(TElJsonObject Obj)
        {
            base.LoadFromJSON(Obj);
            FID = Obj.GetStringValue("id");
            // The empty default lets one StringIsEmpty test cover both a missing key and an empty
            // value; either case gives EmptyDateTime, and only non-empty text is parsed as ISO
            // 8601.
            string Tmp = Obj.GetStringValue("client_modified", "");
            if (!SBStrUtils.__Global.StringIsEmpty(Tmp))
                FClientModified = SBUtils.__Global.ISO8601TimeToDateTime(Tmp);
            else
                FClientModified = SBUtils.__Global.EmptyDateTime();
            Tmp = Obj.GetStringValue("server_modified", "");
            if (!SBStrUtils.__Global.StringIsEmpty(Tmp))
                FServerModified = SBUtils.__Global.ISO8601TimeToDateTime(Tmp);
            else
                FServerModified = SBUtils.__Global.EmptyDateTime();
            FRevision = Obj.GetStringValue("rev", "");
            FSize = Obj.GetIntegerValue("size");
            // With no "media_info" key FMediaInfo is not reset here, so stale media data survives
            // unless Reset ran first.
            var mediaInfo = Obj.GetObjectIfExists("media_info");
            if (mediaInfo != null)
                FMediaInfo.LoadFromJSON(mediaInfo);
            TElJsonObject sharingInfo = Obj.GetObjectIfExists("sharing_info");
            if (sharingInfo != null)
                FSharingInfo.LoadFromJSON(sharingInfo);
            // Falls back to false when the key is missing.
            FHasExplicitSharedMembers = Obj.GetBooleanValue("has_explicit_shared_members", false);
        }

        /// <summary>
        /// Builds the owned sub-objects before calling Reset, because Reset calls Reset on
        /// FMediaInfo and FSharingInfo and needs both to exist.
        /// </summary>
        public TElDropboxDataStorageFile(TElDropboxDataStorage AStorage) : base(AStorage)
        {
            FMediaInfo = new TElDropboxMediaInfo();
            FSharingInfo = new TElDropboxFolderSharingInfo();
            FPropertyGroups = new ArrayList();
            Reset();
        }

        /// <summary>
        /// Each owned object goes through the object-typed Tmp because FreeAndNil takes an object
        /// by reference, and the result is cast back into the typed field. The base Destroy runs
        /// last, after the file's own objects are handled.
        /// </summary>
        public override void Destroy()
        {
            ClearPropertyGroups();
            object Tmp = FPropertyGroups;
            SBUtils.__Global.FreeAndNil(ref Tmp);
            FPropertyGroups = (ArrayList)Tmp;
            Tmp = FMediaInfo;
            SBUtils.__Global.FreeAndNil(ref Tmp);
            FMediaInfo = (TElDropboxMediaInfo)Tmp;
            Tmp = FSharingInfo;
            SBUtils.__Global.FreeAndNil(ref Tmp);
            FSharingInfo = (TElDropboxFolderSharingInfo)Tmp;
            base.Destroy();
        }

        /// <summary>
        /// Base fields are copied for any source, but file fields only when the source is also a
        /// file; otherwise they keep their current values. Dates and the metadata array go through
        /// clone helpers, and the media and sharing data are assigned into this object's own
        /// instances rather than sharing the source's.
        /// </summary>
        public override void Assign(TElCustomDataStorageObject Source)
        {
            base.Assign(Source);
            if (Source is TElDropboxDataStorageFile)
            {
                FID = (Source as TElDropboxDataStorageFile).FID;
                FClientModified = SBUtils.__Global.DateTimeClone((Source as TElDropboxDataStorageFile).FClientModified);
                FServerModified = SBUtils.__Global.DateTimeClone((Source as TElDropboxDataStorageFile).FServerModified);
                FRevision = (Source as TElDropboxDataStorageFile).FRevision;
                FSize = (Source as TElDropboxDataStorageFile).FSize;
                FHasExplicitSharedMembers = (Source as TElDropboxDataStorageFile).FHasExplicitSharedMembers;
                FSecMetadata = SBUtils.__Global.CloneArray((Source as TElDropboxDataStorageFile).FSecMetadata);
                FMediaInfo.Assign((Source as TElDropboxDataStorageFile).FMediaInfo);
                FSharingInfo.Assign((Source as TElDropboxDataStorageFile).FSharingInfo);
            }
        }

        /// <summary>
        /// Creates a new file bound to the same storage and copies state with Assign, so the clone
        /// shares FStorage but owns separate media and sharing objects.
        /// </summary>
        public override TElCustomDataStorageObject Clone()
        {
            TElCustomDataStorageObject Result = new TElDropboxDataStorageFile(FStorage);
            Result.Assign(this);
            return Result;
        }

        /// <summary>
        /// Base Reset runs first, then the file fields return to their defaults, including size -1
        /// and a zero-length metadata array.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            FID = "";
            FClientModified = SBUtils.__Global.EmptyDateTime();
            FServerModified = SBUtils.__Global.EmptyDateTime();
            FRevision = "";
            FSize = -1;
            FMediaInfo.Reset();
            FSharingInfo.Reset();
            ClearPropertyGroups();
            FHasExplicitSharedMembers = false;
            SBUtils.__Global.SetLength(ref FSecMetadata, 0);
        }

        /// <summary>
        /// Matches only the entry type "file".
        /// </summary>
        public override bool MatchesTag(string Tag)
        {
            return SBStrUtils.__Global.StringEquals(Tag, "file");
        }

        /// <summary>
        /// Chooses one identifier in priority order: revision, then ID, then lower-case path, and
        /// writes it to ID with its kind in IDType. A field counts only when it is non-null and
        /// non-empty. Returns false when all three are empty, and then ID and IDType keep their
        /// incoming values.
        /// </summary>
        public bool GetMostAppropriatePath(bool UsePath, bool UseRev, bool UseID, 
            ref string ID, ref TSBDropboxDataStorageIdentifierType IDType)
        {
            bool Result = true;
            string tmpStr = FRevision;
            int tmpStrLen;
            if (tmpStr != null)
                tmpStrLen = tmpStr.Length;
            else
                tmpStrLen = 0;
            if (tmpStrLen > 0)
            {
                ID = FRevision;
                // A revision "a1b2" becomes "rev:a1b2", while "rev:a1b2" is passed on unchanged.
                if (!SBStrUtils.__Global.StringStartsWith(ID, "rev:"))
                    ID = "rev:" + ID;
                IDType = TSBDropboxDataStorageIdentifierType.ditRevision;
            }
            else
            {
                tmpStr = FID;
                if (tmpStr != null)
                    tmpStrLen = tmpStr.Length;
                else
                    tmpStrLen = 0;
                if (tmpStrLen > 0)
                {
                    ID = FID;
                    IDType = TSBDropboxDataStorageIdentifierType.ditID;
                }
                else
                {
                    tmpStr = FPathLower;
                    if (tmpStr != null)
                        tmpStrLen = tmpStr.Length;
                    else
                        tmpStrLen = 0;
                    if (tmpStrLen > 0)
                    {
                        ID = FPathLower;
                        IDType = TSBDropboxDataStorageIdentifierType.ditPath;
                    }
                    else
                        Result = false;
                }
            }
            return Result;
        }

        /// <summary>
        /// Answered by the storage from the path, not from the loaded fields.
        /// </summary>
        public override bool IsMetadataObject()
        {
            return FStorage.IsMetadataObject(FPathLower);
        }

        /// <summary>
        /// A file is never a metadata directory, so this returns false without asking the storage.
        /// </summary>
        public override bool IsMetadataDirectory()
        {
            return false;
        }

        /// <summary>
        /// Existence is checked through the storage by path, so it does not rely on the loaded
        /// metadata.
        /// </summary>
        public override bool Exists()
        {
            return FStorage.ObjectExists(FPathLower);
        }

        /// <summary>
        /// Passes the whole object rather than a path.
        /// </summary>
        public override void Refresh()
        {
            FStorage.RefreshObject(this);
        }

        public override void Delete()
        {
            FStorage.DeleteObject(FPathLower);
        }

        public override void DeletePermanently()
        {
            FStorage.DeleteObjectPermanently(FPathLower);
        }

        /// <summary>
        /// The storage result is cast through object to the file-system object type; a result of
        /// any other type raises InvalidCastException.
        /// </summary>
        public override TElDropboxDataStorageFileSystemObject Copy(string DestPath, TElCustomDataStorageSecurityHandler NewHandler)
        {
            return (TElDropboxDataStorageFileSystemObject)(object)FStorage.CopyObject(FPathLower, DestPath, NewHandler);
        }

        public override TElDropboxDataStorageFileSystemObject Copy(string DestPath, 
            bool AllowSharedFolder, bool AutoRename, TElCustomDataStorageSecurityHandler NewHandler)
        {
            return (TElDropboxDataStorageFileSystemObject)(object)FStorage.CopyObject(FPathLower, 
                DestPath, AllowSharedFolder, AutoRename, NewHandler);
        }

        /// <summary>
        /// Asks the storage for a copy reference to this path; the deleted-entry class throws
        /// instead.
        /// </summary>
        public override string CreateCopyReference()
        {
            return FStorage.CreateCopyReference(FPathLower);
        }

        public override void Rename(string DestPath)
        {
            FStorage.RenameObject(FPathLower, DestPath);
        }

        /// <summary>
        /// Uses FPathLower as the source and forwards the shared-folder and auto-rename flags to
        /// the storage.
        /// </summary>
        public override void Rename(string SourcePath, string DestPath, bool AllowSharedFolder, bool AutoRename)
        {
            FStorage.RenameObject(FPathLower, DestPath, AllowSharedFolder, AutoRename);
        }

        /// <summary>
        /// Uploads Data to the file's current path, passing only the security handler.
        /// </summary>
        public void Write(Stream Data, TElCustomDataStorageSecurityHandler Handler)
        {
            FStorage.WriteObject(FPathLower, Data, Handler);
        }

        /// <summary>
        /// Forwards every upload option unchanged; no check on Rev, WriteMode or ClientModified
        /// happens here.
        /// </summary>
        public void Write(string ContentType, TSBDropboxDataStorageWriteMode WriteMode, string Rev, 
            bool AutoRename, DateTime ClientModified, bool Mute, Stream Data, 
            TElCustomDataStorageSecurityHandler Handler)
        {
            FStorage.WriteObject(FPathLower, ContentType, WriteMode, Rev, AutoRename, ClientModified, Mute, Data, Handler);
        }

        public void Read(Stream Strm)
        {
            FStorage.ReadObject(FPathLower, Strm);
        }

        /// <summary>
        /// Reads Size bytes starting at Offset into Strm; Read is passed by reference for the
        /// storage to set.
        /// </summary>
        public void ReadBlock(Stream Strm, long Offset, long Size, ref long Read)
        {
            FStorage.ReadBlock(FPathLower, Strm, Offset, Size, ref Read);
        }

        public void GetPreview(Stream Strm)
        {
            FStorage.GetPreview(FPathLower, Strm);
        }

        public string GetDirectLink()
        {
            return FStorage.GetDirectLink(FPathLower);
        }

        /// <summary>
        /// ImageFormat and Size are passed through as given, and the image is written into the
        /// caller's Stream.
        /// </summary>
        public void GetThumbnail(string ImageFormat, TSBDropboxImageSize Size, Stream Stream)
        {
            FStorage.GetThumbnail(FPathLower, ImageFormat, Size, Stream);
        }

        /// <summary>
        /// Restores the revision named by Rev at this file's path.
        /// </summary>
        public void Restore(string Rev)
        {
            FStorage.RestoreObject(FPathLower, Rev);
        }

        public void ListRevisions(TElDataStorageObjectList Objects)
        {
            FStorage.ListRevisions(FPathLower, Objects);
        }

        /// <summary>
        /// IsDeleted is passed by reference so the storage can return a flag along with the filled
        /// list.
        /// </summary>
        public void ListRevisions(int MaxRevisions, TElDataStorageObjectList Objects, ref bool IsDeleted)
        {
            FStorage.ListRevisions(FPathLower, MaxRevisions, Objects, ref IsDeleted);
        }

        /// <summary>
        /// Like every sharing method below, this needs a non-empty FID, which only LoadFromJSON or
        /// Assign sets, and throws EElDropboxDataStorageError before any storage call when it is
        /// missing. The storage call is keyed by FID, not by path.
        /// </summary>
        public void InviteUsers(TElStringList Users, string InvitationMessage, bool IsComment, bool Quiet, TSBDropboxObjectAccessLevel AccessLevel)
        {
            string tmpStr = FID;
            int tmpStrLen;
            if (tmpStr != null)
                tmpStrLen = tmpStr.Length;
            else
                tmpStrLen = 0;
            if (tmpStrLen == 0)
                throw new EElDropboxDataStorageError(129089, "File is not shared");
            FStorage.InviteFileUsers(FID, Users, InvitationMessage, IsComment, Quiet, AccessLevel);
        }

        /// <summary>
        /// Same FID guard as InviteUsers, then removes one user by ID.
        /// </summary>
        public void RemoveUser(string User)
        {
            string tmpStr = FID;
            int tmpStrLen;
            if (tmpStr != null)
                tmpStrLen = tmpStr.Length;
            else
                tmpStrLen = 0;
            if (tmpStrLen == 0)
                throw new EElDropboxDataStorageError(129089, "File is not shared");
            FStorage.RemoveFileUser(FID, User);
        }

        /// <summary>
        /// Same FID guard; a file built fresh and never loaded always fails here because Reset
        /// leaves FID empty.
        /// </summary>
        public void Unshare()
        {
            string tmpStr = FID;
            int tmpStrLen;
            if (tmpStr != null)
                tmpStrLen = tmpStr.Length;
            else
                tmpStrLen = 0;
            if (tmpStrLen == 0)
                throw new EElDropboxDataStorageError(129089, "File is not shared");
            FStorage.UnshareFile(FID);
        }

        /// <summary>
        /// Same FID guard, then changes the access level of one user.
        /// </summary>
        public void UpdateUser(string User, TSBDropboxObjectAccessLevel AccessLevel)
        {
            string tmpStr = FID;
            int tmpStrLen;
            if (tmpStr != null)
                tmpStrLen = tmpStr.Length;
            else
                tmpStrLen = 0;
            if (tmpStrLen == 0)
                throw new EElDropboxDataStorageError(129089, "File is not shared");
            FStorage.UpdateFileUser(FID, User, AccessLevel);
        }

        /// <summary>
        /// Same FID guard, then gives up the current account's access through the storage.
        /// </summary>
        public void RelinquishAccess()
        {
            string tmpStr = FID;
            int tmpStrLen;
            if (tmpStr != null)
                tmpStrLen = tmpStr.Length;
            else
                tmpStrLen = 0;
            if (tmpStrLen == 0)
                throw new EElDropboxDataStorageError(129089, "File is not shared");
            FStorage.RelinquishFileAccess(FID);
        }

        /// <summary>
        /// Same FID guard; the storage fills the caller-supplied List.
        /// </summary>
        public void ListUsers(bool IncludeInherited, ArrayList List)
        {
            string tmpStr = FID;
            int tmpStrLen;
            if (tmpStr != null)
                tmpStrLen = tmpStr.Length;
            else
                tmpStrLen = 0;
            if (tmpStrLen == 0)
                throw new EElDropboxDataStorageError(129089, "File is not shared");
            FStorage.ListSharedFileUsers(FID, IncludeInherited, List);
        }

        /// <summary>
        /// Same FID guard, with the Actions set also passed to the storage.
        /// </summary>
        public void ListUsers(TElSet Actions, bool IncludeInherited, ArrayList List)
        {
            string tmpStr = FID;
            int tmpStrLen;
            if (tmpStr != null)
                tmpStrLen = tmpStr.Length;
            else
                tmpStrLen = 0;
            if (tmpStrLen == 0)
                throw new EElDropboxDataStorageError(129089, "File is not shared");
            FStorage.ListSharedFileUsers(FID, Actions, IncludeInherited, List);
        }

        public string ID
        {
            get { return FID; }
        }

        public DateTime ClientModified
        {
            get { return FClientModified; }
        }

        public DateTime ServerModified
        {
            get { return FServerModified; }
        }

        public string Revision
        {
            get { return FRevision; }
        }

        /// <summary>
        /// Returns -1 until metadata is loaded or assigned.
        /// </summary>
        public long Size
        {
            get { return FSize; }
        }

        /// <summary>
        /// Returns the owned instance itself, not a copy.
        /// </summary>
        public TElDropboxMediaInfo MediaInfo
        {
            get { return FMediaInfo; }
        }

        public TElDropboxFolderSharingInfo SharingInfo
        {
            get { return FSharingInfo; }
        }

        public bool HasExplicitSharedMembers
        {
            get { return FHasExplicitSharedMembers; }
        }
    }

    /// <summary>
    /// A "deleted" entry with no file-specific fields. Existence, refresh, metadata checks, restore
    /// and revision listing still go to the storage by path, while delete, copy, copy-reference and
    /// rename throw before any storage call.
    /// </summary>
    public class TElDropboxDataStorageDeletedObject : TElDropboxDataStorageFileSystemObject
    {
        public override TElCustomDataStorageObject Clone()
        {
            // Assign here copies only the inherited fields, since this class adds none.
            TElCustomDataStorageObject Result = new TElDropboxDataStorageDeletedObject(FStorage);
            Result.Assign(this);
            return Result;
        }

        public override bool MatchesTag(string Tag)
        {
            return SBStrUtils.__Global.StringEquals(Tag, "deleted");
        }

        public override bool Exists()
        {
            return FStorage.ObjectExists(FPathLower);
        }

        public override void Refresh()
        {
            FStorage.RefreshObject(this);
        }

        public override bool IsMetadataObject()
        {
            return FStorage.IsMetadataObject(FPathLower);
        }

        /// <summary>
        /// Unlike the file class, which answers false, this asks the storage by path.
        /// </summary>
        public override bool IsMetadataDirectory()
        {
            return FStorage.IsMetadataDirectory(FPathLower);
        }

        /// <summary>
        /// Deleting an entry that is already deleted is refused with an exception.
        /// </summary>
        public override void Delete()
        {
            throw new EElDropboxDataStorageError(129090, "Cannot delete a deleted object");
        }

        /// <summary>
        /// Permanent deletion is refused the same way as Delete.
        /// </summary>
        public override void DeletePermanently()
        {
            throw new EElDropboxDataStorageError(129090, "Cannot delete a deleted object");
        }

        /// <summary>
        /// Both Copy overloads and CreateCopyReference throw the same error.
        /// </summary>
        public override TElDropboxDataStorageFileSystemObject Copy(string DestPath, TElCustomDataStorageSecurityHandler NewHandler)
        {
            throw new EElDropboxDataStorageError(129091, "Cannot copy a deleted object");
        }

        public override TElDropboxDataStorageFileSystemObject Copy(string DestPath, bool AllowSharedFolder, bool AutoRename, TElCustomDataStorageSecurityHandler NewHandler)
        {
            throw new EElDropboxDataStorageError(129091, "Cannot copy a deleted object");
        }

        public override string CreateCopyReference()
        {
            throw new EElDropboxDataStorageError(129091, "Cannot copy a deleted object");
        }

        /// <summary>
        /// Both Rename overloads throw instead of calling the storage.
        /// </summary>
        public override void Rename(string DestPath)
        {
            throw new EElDropboxDataStorageError(129091, "Cannot copy a deleted object");
        }

        public override void Rename(string SourcePath, string DestPath, bool AllowSharedFolder, bool AutoRename)
        {
            throw new EElDropboxDataStorageError(129091, "Cannot copy a deleted object");
        }

        /// <summary>
        /// Restore stays available for deleted entries and passes the chosen revision to the
        /// storage.
        /// </summary>
        public void Restore(string Rev)
        {
            FStorage.RestoreObject(FPathLower, Rev);
        }

        public void ListRevisions(TElDataStorageObjectList Objects)
        {
            FStorage.ListRevisions(FPathLower, Objects);
        }

        /// <summary>
        /// Same path-based revision listing as on a file, with IsDeleted set by the storage.
        /// </summary>
        public void ListRevisions(int MaxRevisions, TElDataStorageObjectList Objects, ref bool IsDeleted)
        {
            FStorage.ListRevisions(FPathLower, MaxRevisions, Objects, ref IsDeleted);
        }

        public TElDropboxDataStorageDeletedObject(TElDropboxDataStorage AStorage)
            : base(AStorage)
        {
        }

    }

    /// <summary>
    /// Abstract base for shared entries with only a parameterless constructor.
    /// </summary>
    public abstract class TElDropboxDataStorageSharedObject : TElDropboxDataStorageObject
    {
        public TElDropboxDataStorageSharedObject()
        {
        }
    }

    /// <summary>
    /// Bundles one request's target identifier, its kind and an extra string list. Pars is kept by
    /// reference, not copied, and Destroy only clears that reference, so the list stays with
    /// whoever passed it in.
    /// </summary>
    internal class TElDropboxBaseParams : TSBDisposableBase
    {
        protected string FIdentifier;
        protected TSBDropboxDataStorageIdentifierType FIdentifierType;
        protected TElStringList FPars;

        public TElDropboxBaseParams(string Identifier, 
            TSBDropboxDataStorageIdentifierType IdentifierType, TElStringList Pars)
        {
            FPars = Pars;
            FIdentifier = Identifier;
            FIdentifierType = IdentifierType;
        }

        public override void Destroy()
        {
            FPars = null;
            base.Destroy();
        }

        public string Identifier
        {
            get { return FIdentifier; }
        }

        public TSBDropboxDataStorageIdentifierType IdentifierType
        {
            get { return FIdentifierType; }
        }

        public TElStringList Pars
        {
            get { return FPars; }
        }
    }

    /// <summary>
    /// Adds listing options; FileLimit is stored as given with no range check.
    /// </summary>
    internal class TElDropboxListParams : TElDropboxBaseParams
    {
        protected bool FRecursive;
        protected int FFileLimit;
        protected bool FIncludeMediaInfo;
        protected bool FIncludeDeleted;
        protected bool FIncludeHasExplicitSharedMembers;

        public TElDropboxListParams(string Identifier, 
            TSBDropboxDataStorageIdentifierType IdentifierType, bool Recursive,
            int FileLimit, bool IncludeMediaInfo, bool IncludeDeleted,
            bool IncludeHasExplicitSharedMembers, TElStringList Pars) 
            : base(Identifier, IdentifierType, Pars)
        {
            FRecursive = Recursive;
            FFileLimit = FileLimit;
            FIncludeMediaInfo = IncludeMediaInfo;
            FIncludeDeleted = IncludeDeleted;
            FIncludeHasExplicitSharedMembers = IncludeHasExplicitSharedMembers;
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public bool Recursive
        {
            get { return FRecursive; }
        }

        public int FileLimit
        {
            get { return FFileLimit; }
        }

        public bool IncludeMediaInfo
        {
            get { return FIncludeMediaInfo; }
        }

        public bool IncludeDeleted
        {
            get { return FIncludeDeleted; }
        }

        public bool IncludeHasExplicitSharedMembers
        {
            get { return FIncludeHasExplicitSharedMembers; }
        }
    }

    /// <summary>
    /// Same inclusion flags as the listing parameters but with no recursion or limit.
    /// </summary>
    internal class TElDropboxAcquireParams : TElDropboxBaseParams
    {
        protected bool FIncludeMediaInfo;
        protected bool FIncludeDeleted;
        protected bool FIncludeHasExplicitSharedMembers;

        public TElDropboxAcquireParams(string Identifier, 
            TSBDropboxDataStorageIdentifierType IdentifierType,
            bool IncludeMediaInfo, bool IncludeDeleted,
            bool IncludeHasExplicitSharedMembers, TElStringList Pars) 
            : base(Identifier, IdentifierType, Pars)
        {
            FIncludeMediaInfo = IncludeMediaInfo;
            FIncludeDeleted = IncludeDeleted;
            FIncludeHasExplicitSharedMembers = IncludeHasExplicitSharedMembers;
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public bool IncludeMediaInfo
        {
            get { return FIncludeMediaInfo; }
        }

        public bool IncludeDeleted
        {
            get { return FIncludeDeleted; }
        }

        public bool IncludeHasExplicitSharedMembers
        {
            get { return FIncludeHasExplicitSharedMembers; }
        }
    }

    /// <summary>
    /// Holds the upload options for one write; Destroy releases FContentType before the base clears
    /// Pars.
    /// </summary>
    internal class TElDropboxObjectWriteParams : TElDropboxBaseParams
    {
        protected string FContentType;
        protected TSBDropboxDataStorageWriteMode FWriteMode;
        protected string FRev;
        protected bool FAutoRename;
        protected DateTime FClientModified;
        protected bool FMute;

        public TElDropboxObjectWriteParams(string Identifier,
            TSBDropboxDataStorageIdentifierType IdentifierType, string ContentType,
            TSBDropboxDataStorageWriteMode WriteMode, string Rev,
            bool AutoRename, DateTime ClientModified,
            bool Mute, TElStringList Pars) :
            base(Identifier, IdentifierType, Pars)
        {
            FContentType = ContentType;
            FWriteMode = WriteMode;
            FRev = Rev;
            FAutoRename = AutoRename;
            FClientModified = ClientModified;
            FMute = Mute;
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FContentType);
            base.Destroy();
        }

        public string ContentType
        {
            get { return FContentType; }
        }

        public TSBDropboxDataStorageWriteMode WriteMode
        {
            get { return FWriteMode; }
        }

        public string Rev
        {
            get { return FRev; }
        }

        public bool AutoRename
        {
            get { return FAutoRename; }
        }

        public DateTime ClientModified
        {
            get { return FClientModified; }
        }

        public bool Mute
        {
            get { return FMute; }
        }
    }

    /// <summary>
    /// Adds only the flag for progress reporting to the base fields.
    /// </summary>
    internal class TElDropboxObjectReadParams : TElDropboxBaseParams
    {
        protected bool FReportOperationProgress;

        public TElDropboxObjectReadParams(string Identifier,
            TSBDropboxDataStorageIdentifierType IdentifierType,
            TElStringList Pars, bool ReportOperationProgress) 
            : base(Identifier, IdentifierType, Pars)
        {
            FReportOperationProgress = ReportOperationProgress;
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public bool ReportOperationProgress
        {
            get { return FReportOperationProgress; }
        }
    }

    /// <summary>
    /// The source path always becomes the identifier with kind ditPath, so copies are addressed by
    /// path only; CopyRef is kept next to DestPath.
    /// </summary>
    internal class TElDropboxObjectCopyParams : TElDropboxBaseParams
    {
        protected string FDestPath;
        protected bool FAllowSharedFolder;
        protected bool FAutoRename;
        protected string FCopyRef;

        public TElDropboxObjectCopyParams(string SourcePath, string DestPath, 
            string CopyReference, bool AllowSharedFolder, bool AutoRename,
            TElStringList Pars)
            : base(SourcePath, TSBDropboxDataStorageIdentifierType.ditPath, Pars)
        {
            FDestPath = DestPath;
            FCopyRef = CopyReference;
            FAllowSharedFolder = AllowSharedFolder;
            FAutoRename = AutoRename;
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public string DestPath
        {
            get { return FDestPath; }
        }

        public bool AllowSharedFolder
        {
            get { return FAllowSharedFolder; }
        }

        public bool AutoRename
        {
            get { return FAutoRename; }
        }

        public string CopyRef
        {
            get { return FCopyRef; }
        }
    }

    /// <summary>
    /// Sets path and display path to "/" and the name to "Dropbox" after the base folder
    /// constructor runs, so these values replace whatever that constructor assigned.
    /// </summary>
    internal class TElDropboxDataStorageRootFolder : TElDropboxDataStorageFolder
    {
        public TElDropboxDataStorageRootFolder(TElDropboxDataStorage AStorage) : 
            base(AStorage)
        {
            FPathLower = "/";
            FPathDisplay = "/";
            FName = "Dropbox";
        }
    }
}
