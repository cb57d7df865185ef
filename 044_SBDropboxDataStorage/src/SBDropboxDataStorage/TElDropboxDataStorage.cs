/*
 * Wraps Dropbox API v2 file endpoints as internal helpers of the data storage class. Each method
 * fills a JSON request object and sends it with PerformPost for JSON-only calls, or with
 * PerformContentPost when file bytes travel in a stream. It then checks that the reply is a JSON
 * object and turns the metadata into file system objects, or reads tags and ids out of it.
 * LiberalMode decides whether a failure to build one item is swallowed or rethrown. Uploads can go
 * through one call, or through the sequence start, then append_v2 any number of times, then
 * finish. Batch copies return a job id that FilesCopyBatchCheck polls.
 */
using System;
using System.IO;

namespace SBDropboxDataStorage{

public partial class TElDropboxDataStorage: SBDataStorage.TElCustomDataStorage {
protected internal TElDropboxDataStorageFileSystemObject FilesPermanentlyDelete(String Path) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonEntity Response;
Request = new SBJSON.TElJsonObject();
try {
Request.SetStringValue("path", Path);
// Only a status of 200 is accepted here. The response is released in the inner finally, which
// still runs after the return statements below.
Response = this_.PerformPost("https://api.dropboxapi.com/2/files/permanently_delete", Request, "application/json", 200, false);
try {
// Anything other than a JSON object yields null instead of an error, unlike most methods in this
// file.
if (Response is SBJSON.TElJsonObject) {
try {
return this_.CreateFileSystemObjectFromMetadataJSON(Response);
}
catch (Exception) {
// Any failure to build the object returns null, whatever LiberalMode says, so a caller cannot tell
// a bad reply from an odd response type.
return null;
}
} else {
return null;
}
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
}
protected internal void FilesSearch(String Path, String Query, int Start, int MaxResults, TSBDropboxSearchMode SearchMode, SBDataStorage.TElDataStorageObjectList Objects, ref bool MoreResultsAvailable, ref int NextStart) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonEntity Res;
SBJSON.TElJsonObject Metadata;
SBJSON.TElJsonObject TmpObj;
SBJSON.TElJsonArray Matches;
int I;
TElDropboxDataStorageFileSystemObject Item;
Request = new SBJSON.TElJsonObject();
try {
Request.SetStringValue("path", Path);
Request.SetStringValue("query", Query);
Request.SetIntegerValue("start", Start);
Request.SetIntegerValue("max_results", MaxResults);
Request.SetStringValue("mode", __Global.SearchModeToStr(SearchMode));
Res = this_.PerformPost("https://api.dropboxapi.com/2/files/search", Request, "application/json", 200, false);
try {
// A non-object reply is an error here, even in LiberalMode, because the "more" and "start" fields
// read below depend on it.
if (!(Res is SBJSON.TElJsonObject)) {
throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
}
Matches = (Res as SBJSON.TElJsonObject).GetArrayIfExists("matches");
// A reply with no "matches" array adds nothing, but the paging values are still read.
if (Matches != null) {
int stop = Matches.Length-1;
I = 0;
if (I <= stop) do {
// Entries that are not objects, or that have no "metadata" object, are skipped silently in every
// mode.
if (Matches[I] is SBJSON.TElJsonObject) {
TmpObj = (Matches[I] as SBJSON.TElJsonObject);
Metadata = TmpObj.GetObjectIfExists("metadata");
if (Metadata != null) {
try {
Item = this_.CreateFileSystemObjectFromMetadataJSON(Metadata);
Item.AddToList(Objects);
}
catch (Exception) {
// In LiberalMode a match that fails to convert is dropped and the scan goes on. Otherwise the
// first failure aborts the search, and items already added stay in Objects.
if (!this_.LiberalMode) {
throw ;
}
}
}
}
} while (I++ != stop);
}
// The defaults apply when the fields are missing: no more results, and a next start of 0. The
// 64-bit integer value is narrowed to int.
MoreResultsAvailable = (Res as SBJSON.TElJsonObject).GetBooleanValue("more", false);
NextStart = (int)(Res as SBJSON.TElJsonObject).GetIntegerValue("start", 0);
} finally {
{
Object _ = Res; SBUtils.__Global.FreeAndNil(ref _); Res = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
}
protected internal void FilesListRevisions(String Path, int MaxRevisions, SBDataStorage.TElDataStorageObjectList Objects, ref bool IsDeleted) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonEntity Res;
SBJSON.TElJsonArray Entries;
int I;
TElDropboxDataStorageFileSystemObject Item;
Request = new SBJSON.TElJsonObject();
try {
// A limit of zero or less is replaced by 100. For example, MaxRevisions = -5 sends "limit": 100.
if (MaxRevisions <= 0) {
MaxRevisions = 100;
}
Request.SetStringValue("path", Path);
Request.SetIntegerValue("limit", MaxRevisions);
Res = this_.PerformPost("https://api.dropboxapi.com/2/files/list_revisions", Request, "application/json", 200, false);
try {
if (!(Res is SBJSON.TElJsonObject)) {
throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
}
// Set before the entries are walked, so IsDeleted is filled even if a later entry throws.
IsDeleted = (Res as SBJSON.TElJsonObject).GetBooleanValue("is_deleted", false);
Entries = (Res as SBJSON.TElJsonObject).GetArrayIfExists("entries");
if (Entries != null) {
int stop = Entries.Length-1;
I = 0;
if (I <= stop) do {
if (Entries[I] is SBJSON.TElJsonObject) {
// Each revision entry is loaded directly as a file object, not through
// CreateFileSystemObjectFromMetadataJSON.
Item = new TElDropboxDataStorageFile(this);
try {
Item.LoadFromJSON(Entries[I] as SBJSON.TElJsonObject);
Item.AddToList(Objects);
}
catch (Exception) {
{
// A half-built item is released before the LiberalMode check, so it is never left in Objects and
// is never leaked, whichever branch follows.
Object _ = Item; SBUtils.__Global.FreeAndNil(ref _); Item = (TElDropboxDataStorageFileSystemObject) _;
}if (!this_.LiberalMode) {
throw ;
}
}
}
} while (I++ != stop);
}
} finally {
{
Object _ = Res; SBUtils.__Global.FreeAndNil(ref _); Res = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
}
protected internal TElDropboxDataStorageFileSystemObject FilesDownload(String Path, long Offset, long Size, Stream Stream, TElDropboxDataStorageFileSystemObject OrigObject) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonEntity Response;
String RangeStr;
SBStringList.TElStringList Headers;
TElDropboxDataStorageFileSystemObject Result;
Request = new SBJSON.TElJsonObject();
try {
Request.SetStringValue("path", Path);
Headers = new SBStringList.TElStringList();
try {
// -1 in either Offset or Size means unset. When both are -1, no Range header is sent and the whole
// file is requested.
if (Offset != -1 || Size != -1) {
RangeStr = "bytes=";
// A missing offset means start at byte 0. So Offset = -1 with Size = 50 gives "bytes=0-49", the
// first 50 bytes.
if (Offset == -1) {
Offset = 0;
}
RangeStr = RangeStr+SBStrUtils.__Global.IntToStr(Offset)+"-";
if (Size != -1) {
// The end is inclusive, hence the -1. For example, Offset = 100 and Size = 50 give
// "bytes=100-149", while Size = -1 leaves the open form "bytes=100-".
RangeStr = RangeStr+SBStrUtils.__Global.IntToStr(Offset+Size-1);
}
Headers.Add("Range:"+RangeStr);
}
// Both 200 and 206 are accepted, since a ranged request may be answered with partial content. The
// file bytes go to Stream, and the returned entity must still be a JSON object.
Response = this_.PerformContentPost("https://content.dropboxapi.com/2/files/download", Request, Headers, new int[] {200, 206}, null, Stream);
try {
if (!(Response is SBJSON.TElJsonObject)) {
throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
}
// A caller-supplied object is refreshed in place. Otherwise a new file object is created, which
// this method owns until it is returned.
if (!(OrigObject == null)) {
Result = OrigObject;
} else {
Result = new TElDropboxDataStorageFile(this);
}
try {
Result.LoadFromJSON(Response as SBJSON.TElJsonObject);
}
catch (Exception) {
// Only an object created here is freed on failure. A caller's OrigObject is left to the caller,
// and in LiberalMode it is returned even though it may be partly loaded.
if (OrigObject == null) {
{
Object _ = Result; SBUtils.__Global.FreeAndNil(ref _); Result = (TElDropboxDataStorageFileSystemObject) _;
}}
if (!this_.LiberalMode) {
throw ;
}
}
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Headers; SBUtils.__Global.FreeAndNil(ref _); Headers = (SBStringList.TElStringList) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
return Result;
}
protected internal TElDropboxDataStorageFileSystemObject FilesUpload(String Path, String ContentType, TSBDropboxDataStorageWriteMode WriteMode, String Rev, bool AutoRename, DateTime ClientModified, bool Mute, Stream Stream, TElDropboxDataStorageFileSystemObject OrigObject) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonObject Mode;
SBJSON.TElJsonEntity Response;
SBStringList.TElStringList Headers;
TElDropboxDataStorageFileSystemObject Result;
Request = new SBJSON.TElJsonObject();
try {
Request.SetStringValue("path", Path);
// Update mode needs the expected revision, so it becomes a nested object {".tag": "update",
// "update": Rev}. Add and overwrite are plain strings. Any other enum value sends no "mode" key at
// all.
switch (WriteMode) {
case TSBDropboxDataStorageWriteMode.dswmAdd:
Request.SetStringValue("mode", "add");
break;
case TSBDropboxDataStorageWriteMode.dswmOverwrite:
Request.SetStringValue("mode", "overwrite");
break;
case TSBDropboxDataStorageWriteMode.dswmUpdate:
Mode = new SBJSON.TElJsonObject();
try {
Mode.SetStringValue(".tag", "update");
Mode.SetStringValue("update", Rev);
Request.SetObject("mode", Mode);
} finally {
{
// The temporary Mode object is released in a finally right after it is attached, so it is released
// even if SetObject throws.
Object _ = Mode; SBUtils.__Global.FreeAndNil(ref _); Mode = (SBJSON.TElJsonObject) _;
}}
break;
}
Request.SetBooleanValue("autorename", AutoRename);
Request.SetBooleanValue("mute", Mute);
// An empty DateTime leaves "client_modified" out of the request, rather than sending a placeholder
// time.
if (!SBUtils.__Global.IsEmptyDateTime(ClientModified)) {
Request.SetStringValue("client_modified", SBUtils.__Global.DateTimeToISO8601Time(ClientModified, false));
}
Headers = new SBStringList.TElStringList();
try {
// The Content-Type header is added only for a non-empty ContentType.
if (!SBStrUtils.__Global.StringIsEmpty(ContentType)) {
Headers.Add("Content-Type: "+ContentType);
}
// The stream is sent as the upload body, and nothing is downloaded. Only a 200 status is accepted.
Response = this_.PerformContentPost("https://content.dropboxapi.com/2/files/upload", Request, Headers, new int[] {200}, Stream, null);
try {
if (!(Response is SBJSON.TElJsonObject)) {
throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
}
// The handling of OrigObject and of failures matches FilesDownload: refresh in place, or create,
// and free only what was created here.
if (!(OrigObject == null)) {
Result = OrigObject;
} else {
Result = new TElDropboxDataStorageFile(this);
}
try {
Result.LoadFromJSON(Response as SBJSON.TElJsonObject);
}
catch (Exception) {
if (OrigObject == null) {
{
Object _ = Result; SBUtils.__Global.FreeAndNil(ref _); Result = (TElDropboxDataStorageFileSystemObject) _;
}}
if (!this_.LiberalMode) {
throw ;
}
}
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Headers; SBUtils.__Global.FreeAndNil(ref _); Headers = (SBStringList.TElStringList) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
return Result;
}
protected internal String FilesUploadSessionStart(bool Close, String ContentType, Stream Stream) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBStringList.TElStringList Headers;
SBJSON.TElJsonEntity Response;
String Result;
Request = new SBJSON.TElJsonObject();
try {
// A true value for close marks this first chunk as the last one appended to the session.
Request.SetBooleanValue("close", Close);
Headers = new SBStringList.TElStringList();
try {
if (ContentType != null && ContentType.Length > 0) {
Headers.Add("Content-Type:"+ContentType);
}
Response = this_.PerformContentPost("https://content.dropboxapi.com/2/files/upload_session/start", Request, Headers, new int[] {200}, Stream, null);
try {
if (!(Response is SBJSON.TElJsonObject)) {
throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
}
// A reply without "session_id" gives an empty string, so callers should check for that before
// appending.
Result = (Response as SBJSON.TElJsonObject).GetStringValue("session_id", "");
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Headers; SBUtils.__Global.FreeAndNil(ref _); Headers = (SBStringList.TElStringList) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
return Result;
}
protected internal void FilesUploadSessionAppendV2(String SessionID, long CurrOffset, bool Close, String ContentType, Stream Stream) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonObject Cursor;
SBStringList.TElStringList Headers;
SBJSON.TElJsonEntity Response;
Request = new SBJSON.TElJsonObject();
try {
// The cursor pairs the session id with the caller's running offset. That offset has to match the
// bytes already sent in the session, so the caller must advance CurrOffset after each chunk.
Request.SetBooleanValue("close", Close);
Cursor = new SBJSON.TElJsonObject();
try {
Cursor.SetStringValue("session_id", SessionID);
Cursor.SetIntegerValue("offset", CurrOffset);
Request.SetObject("cursor", Cursor);
} finally {
{
// Cursor is released right after it is attached to Request, in the same way as Mode in
// FilesUpload.
Object _ = Cursor; SBUtils.__Global.FreeAndNil(ref _); Cursor = (SBJSON.TElJsonObject) _;
}}
Headers = new SBStringList.TElStringList();
try {
if (ContentType != null && ContentType.Length > 0) {
Headers.Add("Content-Type:"+ContentType);
}
// Only the status of this call is checked. Its JSON body, if any, is not inspected.
Response = this_.PerformContentPost("https://content.dropboxapi.com/2/files/upload_session/append_v2", Request, Headers, new int[] {200}, Stream, null);
// The response is released only when one was returned. It is not wrapped in try/finally, so an
// exception from PerformContentPost skips this step.
if (Response != null) {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Headers; SBUtils.__Global.FreeAndNil(ref _); Headers = (SBStringList.TElStringList) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
}
/// <summary>
/// Finishes a session opened by FilesUploadSessionStart. The request carries a cursor (session id
/// and final offset) and a commit (target path and write options), and Stream may hold the last
/// bytes.
/// </summary>
protected internal TElDropboxDataStorageFileSystemObject FilesUploadSessionFinish(String SessionID, long CurrOffset, String Path, TSBDropboxDataStorageWriteMode WriteMode, String Rev, bool AutoRename, DateTime ClientModified, bool Mute, String ContentType, Stream Stream, TElDropboxDataStorageFileSystemObject OrigObject) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonObject Cursor;
SBJSON.TElJsonObject Commit;
SBJSON.TElJsonObject Mode;
SBStringList.TElStringList Headers;
SBJSON.TElJsonEntity Response;
TElDropboxDataStorageFileSystemObject Result;
Request = new SBJSON.TElJsonObject();
try {
Cursor = new SBJSON.TElJsonObject();
try {
Cursor.SetStringValue("session_id", SessionID);
Cursor.SetIntegerValue("offset", CurrOffset);
Request.SetObject("cursor", Cursor);
} finally {
{
Object _ = Cursor; SBUtils.__Global.FreeAndNil(ref _); Cursor = (SBJSON.TElJsonObject) _;
}}
Commit = new SBJSON.TElJsonObject();
try {
Commit.SetStringValue("path", Path);
// Same write-mode encoding as FilesUpload, but placed inside "commit" and not at the top level.
switch (WriteMode) {
case TSBDropboxDataStorageWriteMode.dswmAdd:
Commit.SetStringValue("mode", "add");
break;
case TSBDropboxDataStorageWriteMode.dswmOverwrite:
Commit.SetStringValue("mode", "overwrite");
break;
case TSBDropboxDataStorageWriteMode.dswmUpdate:
Mode = new SBJSON.TElJsonObject();
try {
Mode.SetStringValue(".tag", "update");
Mode.SetStringValue("update", Rev);
Commit.SetObject("mode", Mode);
} finally {
{
Object _ = Mode; SBUtils.__Global.FreeAndNil(ref _); Mode = (SBJSON.TElJsonObject) _;
}}
break;
}
Commit.SetBooleanValue("autorename", AutoRename);
Commit.SetBooleanValue("mute", Mute);
// As in FilesUpload, an empty ClientModified leaves the timestamp out of the commit.
if (!SBUtils.__Global.IsEmptyDateTime(ClientModified)) {
Commit.SetStringValue("client_modified", SBUtils.__Global.DateTimeToISO8601Time(ClientModified, false));
}
Request.SetObject("commit", Commit);
} finally {
{
Object _ = Commit; SBUtils.__Global.FreeAndNil(ref _); Commit = (SBJSON.TElJsonObject) _;
}}
Headers = new SBStringList.TElStringList();
try {
if (ContentType != null && ContentType.Length > 0) {
Headers.Add("Content-Type:"+ContentType);
}
Response = this_.PerformContentPost("https://content.dropboxapi.com/2/files/upload_session/finish", Request, Headers, new int[] {200}, Stream, null);
try {
if (!(Response is SBJSON.TElJsonObject)) {
throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
}
// The result object is handled as in FilesUpload, including freeing a newly created object when
// LoadFromJSON fails.
if (!(OrigObject == null)) {
Result = OrigObject;
} else {
Result = new TElDropboxDataStorageFile(this);
}
try {
Result.LoadFromJSON(Response as SBJSON.TElJsonObject);
}
catch (Exception) {
if (OrigObject == null) {
{
Object _ = Result; SBUtils.__Global.FreeAndNil(ref _); Result = (TElDropboxDataStorageFileSystemObject) _;
}}
if (!this_.LiberalMode) {
throw ;
}
}
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Headers; SBUtils.__Global.FreeAndNil(ref _); Headers = (SBStringList.TElStringList) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
return Result;
}
protected internal TElDropboxDataStorageFileSystemObject FilesCopy(String SourcePath, String DestPath, bool AllowSharedFolder, bool AutoRename) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonEntity Response;
TElDropboxDataStorageFileSystemObject Result = null;
Request = new SBJSON.TElJsonObject();
try {
Request.SetStringValue("from_path", SourcePath);
Request.SetStringValue("to_path", DestPath);
Request.SetBooleanValue("allow_shared_folder", AllowSharedFolder);
Request.SetBooleanValue("autorename", AutoRename);
Response = this_.PerformPost("https://api.dropboxapi.com/2/files/copy", Request, "application/json", 200, false);
try {
// A non-object reply returns null. A conversion failure returns null only in LiberalMode, and
// otherwise propagates.
if (Response is SBJSON.TElJsonObject) {
try {
Result = this_.CreateFileSystemObjectFromMetadataJSON(Response);
}
catch (Exception) {
if (this_.LiberalMode) {
Result = null;
} else {
throw ;
}
}
} else {
Result = null;
}
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
return Result;
}
protected internal String FilesCopyBatch(SBStringList.TElStringList SourcePaths, SBStringList.TElStringList DestPaths, bool AllowSharedFolder, bool AutoRename) {
TElDropboxDataStorage this_ = this;
// Paths are paired by index, so unequal counts are rejected with 129030 before any request is
// built.
if (SourcePaths.Count != DestPaths.Count) {
throw new EElDropboxDataStorageError(129030, "Bad parameters");
}
SBJSON.TElJsonObject Request;
SBJSON.TElJsonObject TmpObj;
SBJSON.TElJsonArray Entries;
SBJSON.TElJsonEntity Response;
int I;
String Tag;
Request = new SBJSON.TElJsonObject();
try {
Entries = new SBJSON.TElJsonArray();
try {
// Builds one {"from_path", "to_path"} object per pair. Empty lists give stop1 = -1, and the loop
// body never runs, so an empty "entries" array is sent.
int stop1 = SourcePaths.Count-1;
I = 0;
if (I <= stop1) do {
TmpObj = new SBJSON.TElJsonObject();
TmpObj.SetStringValue("from_path", SourcePaths.Strings[I]);
TmpObj.SetStringValue("to_path", DestPaths.Strings[I]);
Entries.Append(TmpObj);
} while (I++ != stop1);
Request.SetArray("entries", Entries);
} finally {
{
// The local Entries array is released once it has been attached with SetArray, as with the other
// nested objects.
Object _ = Entries; SBUtils.__Global.FreeAndNil(ref _); Entries = (SBJSON.TElJsonArray) _;
}}
Request.SetBooleanValue("allow_shared_folder", AllowSharedFolder);
Request.SetBooleanValue("autorename", AutoRename);
Response = this_.PerformPost("https://api.dropboxapi.com/2/files/copy_batch", Request, "application/json", 200, false);
try {
if (!(Response is SBJSON.TElJsonObject)) {
throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
}
// The reply's ".tag" decides the result: "complete" returns an empty string, "async_job_id"
// returns the job id for FilesCopyBatchCheck, and any other tag throws 129035.
Tag = (Response as SBJSON.TElJsonObject).GetStringValue(".tag", "");
if (SBStrUtils.__Global.StringEquals(Tag, "complete")) {
// An empty string is therefore the signal that no polling is needed. The finally blocks still
// release Response and Request.
return "";
} else if (SBStrUtils.__Global.StringEquals(Tag, "async_job_id")) {
return (Response as SBJSON.TElJsonObject).GetStringValue("async_job_id", "");
} else {
throw new EElDropboxDataStorageError(129035, "Unexpected message");
}
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
}
protected internal bool FilesCopyBatchCheck(String AsyncJobID) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonEntity Response;
String Tag;
bool Result = false;
Request = new SBJSON.TElJsonObject();
try {
Request.SetStringValue("async_job_id", AsyncJobID);
Response = this_.PerformPost("https://api.dropboxapi.com/2/files/copy_batch/check", Request, "application/json", 200, false);
try {
if (!(Response is SBJSON.TElJsonObject)) {
throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
}
// "complete" gives true and "in_progress" gives false. Every other tag, including a failure tag,
// throws 129035, so the caller should poll only while this returns false.
Tag = (Response as SBJSON.TElJsonObject).GetStringValue(".tag", "");
if (SBStrUtils.__Global.StringEquals(Tag, "complete")) {
Result = true;
} else if (SBStrUtils.__Global.StringEquals(Tag, "in_progress")) {
Result = false;
} else {
throw new EElDropboxDataStorageError(129035, "Unexpected message");
}
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
return Result;
}
protected internal TElDropboxDataStorageFileSystemObject FilesCopyReferenceSave(String CopyRef, String DestPath) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonEntity Response;
SBJSON.TElJsonEntity MetadataObj;
TElDropboxDataStorageFileSystemObject Result = null;
Request = new SBJSON.TElJsonObject();
try {
Request.SetStringValue("copy_reference", CopyRef);
Request.SetStringValue("path", DestPath);
Response = this_.PerformPost("https://api.dropboxapi.com/2/files/copy_reference/save", Request, "application/json", 200, false);
try {
if (Response is SBJSON.TElJsonObject) {
// GetObjectIfExists may return null when "metadata" is missing, and that null is passed straight
// to CreateFileSystemObjectFromMetadataJSON.
MetadataObj = (Response as SBJSON.TElJsonObject).GetObjectIfExists("metadata");
try {
Result = this_.CreateFileSystemObjectFromMetadataJSON(MetadataObj as SBJSON.TElJsonObject);
}
catch (Exception) {
if (this_.LiberalMode) {
Result = null;
} else {
throw ;
}
}
} else {
// A non-object reply throws 129061 here, not the generic 129060 used elsewhere.
throw new EElDropboxDataStorageError(129061, "Failed to get copy reference");
}
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
return Result;
}
protected internal TElDropboxDataStorageFileSystemObject FilesCopyReferenceGet(String Path, ref String Reference, ref DateTime Expires) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonEntity Response;
SBJSON.TElJsonEntity MetadataObj;
TElDropboxDataStorageFileSystemObject Result = null;
String TimeStr;
Request = new SBJSON.TElJsonObject();
try {
Request.SetStringValue("path", Path);
Response = this_.PerformPost("https://api.dropboxapi.com/2/files/copy_reference/get", Request, "application/json", 200, false);
try {
if (Response is SBJSON.TElJsonObject) {
// Reference and Expires are assigned only when the reply is a JSON object. A missing
// "copy_reference" gives an empty string.
Reference = (Response as SBJSON.TElJsonObject).GetStringValue("copy_reference", "");
TimeStr = (Response as SBJSON.TElJsonObject).GetStringValue("expires", "");
// A missing or empty "expires" field sets Expires to the empty DateTime rather than leaving the
// caller's value.
if (TimeStr != null && TimeStr.Length > 0) {
Expires = SBUtils.__Global.ISO8601TimeToDateTime(TimeStr);
} else {
Expires = SBUtils.__Global.EmptyDateTime();
}
MetadataObj = (Response as SBJSON.TElJsonObject).GetObjectIfExists("metadata");
try {
Result = this_.CreateFileSystemObjectFromMetadataJSON(MetadataObj as SBJSON.TElJsonObject);
}
catch (Exception) {
if (this_.LiberalMode) {
Result = null;
} else {
throw ;
}
}
} else {
throw new EElDropboxDataStorageError(129061, "Failed to get copy reference");
}
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
return Result;
}
protected internal TElDropboxDataStorageFileSystemObject FilesGetPreview(String Identifier, TSBDropboxDataStorageIdentifierType IdentifierType, Stream Stream, TElDropboxDataStorageFileSystemObject OrigObject) {
TElDropboxDataStorage this_ = this;
SBJSON.TElJsonObject Request;
SBJSON.TElJsonEntity Response;
String Pathstr;
TElDropboxDataStorageFileSystemObject Result;
Request = new SBJSON.TElJsonObject();
try {
Pathstr = Identifier;
// Old-style revision identifiers need a "rev:" prefix in the path field. For example, "abc"
// becomes "rev:abc", while "rev:abc" is kept as it is and path-type identifiers are never changed.
if (IdentifierType == TSBDropboxDataStorageIdentifierType.sditOldStyleRevision && !SBStrUtils.__Global.StringStartsWith(Pathstr, "rev:")) {
Pathstr = "rev:"+Pathstr;
}
Request.SetStringValue("path", Pathstr);
// No extra headers are passed. The preview bytes are written to Stream, and the JSON entity that
// comes back is loaded into the result object.
Response = this_.PerformContentPost("https://content.dropboxapi.com/2/files/get_preview", Request, null, new int[] {200}, null, Stream);
try {
if (!(Response is SBJSON.TElJsonObject)) {
throw new EElDropboxDataStorageError(129060, "Invalid JSON response");
}
// The result is handled as in FilesDownload: OrigObject is reused if given, and only a new object
// is freed when loading fails.
if (!(OrigObject == null)) {
Result = OrigObject;
} else {
Result = new TElDropboxDataStorageFile(this);
}
try {
Result.LoadFromJSON(Response as SBJSON.TElJsonObject);
}
catch (Exception) {
if (OrigObject == null) {
{
Object _ = Result; SBUtils.__Global.FreeAndNil(ref _); Result = (TElDropboxDataStorageFileSystemObject) _;
}}
if (!this_.LiberalMode) {
throw ;
}
}
} finally {
{
Object _ = Response; SBUtils.__Global.FreeAndNil(ref _); Response = (SBJSON.TElJsonEntity) _;
}}
} finally {
{
Object _ = Request; SBUtils.__Global.FreeAndNil(ref _); Request = (SBJSON.TElJsonObject) _;
}}
return Result;
}
/// <summary>
/// The path of the Index-th copy beside SrcPath: "/a/b.txt" gives "/a/b (copy).txt", then
/// "/a/b (copy 2).txt" and so on.
/// </summary>
protected internal static string ConstructCopyPath(string SrcPath, int Index) {
// The slash and dot positions split the name, so the suffix goes before the last extension of the
// file name only.
int Slash = SrcPath.LastIndexOf('/');
int Dot = SrcPath.LastIndexOf('.');
// A dot at the very start of the file name, or a dot only inside a directory part, puts the suffix
// at the end. For example, "/a/.bashrc" gives "/a/.bashrc (copy)", and "/a.b/c" gives "/a.b/c
// (copy)".
if (Dot <= Slash + 1) Dot = SrcPath.Length;
// Index 0 gives " (copy)", and Index n gives " (copy n+1)". For example, Index 1 on "/a/b.txt"
// gives "/a/b (copy 2).txt", so numbering starts at 2.
return SrcPath.Substring(0, Dot) + (Index == 0 ? " (copy)" : " (copy " + (Index + 1).ToString() + ")") + SrcPath.Substring(Dot);
}
}




}
