/*
 * Holds the shared constants and helpers for a Google Drive data storage. The constants are error
 * message texts, some with {0}/{1} format slots, and REST endpoint URLs built at compile time from
 * host and path pieces. They also cover JSON field and query names, "drive#" kind tags, and
 * comma-separated field selector strings that name which fields a response should carry. The
 * static helpers are stateless. They map server strings to enums and back, parse ISO 8601 dates
 * with an empty-date fallback, and convert between string arrays and JSON arrays. None of them
 * touches the network.
 */
using System;
using SBUtils;
using SBConstants;
using SBStrUtils;
using SBASN1Tree;
using SBASN1;
using SBTSPClient;
using SBCRL;
using SBStringList;
using SBGoogleDriveDataStorage;

namespace SBGoogleDriveDataStorage {
/// <summary>
/// Holds only constants and static helpers, and declares no instance state. Its members are
/// internal, so code outside this assembly reaches none of them, even through the public class.
/// </summary>
public class __Global {
/// <summary>
/// Messages for exceptions raised elsewhere in the storage. The ones with {0} and {1} slots below
/// are format templates, so they must be filled in with string formatting before use.
/// </summary>
internal const string SHttpClientNotFound = "The property TElGoogleDriveDataStorage.HTTPClient does not point to a transport component";
internal const string SAuthorizationNotStarted = "Authorization not started; call StartAuthorization() method first";
internal const string SEmptyAuthorizationCode = "Authorization code could not be empty";
internal const string SAuthorizationFailed = "Authorization failed";
internal const string SEmptyServerResponse = "Empty server response received";
internal const string SInvalidServerResponse = "Invalid server response received";
internal const string SServerErrorNoCode = "<no code>";
internal const string SServerErrorNoDesc = "<no description>";
internal const string SNoDataStorage = "Google Drive data storage not found";
internal const string SInvalidOperationParameter = "Invalid operation parameter(s)";
internal const string SInvalidOperation = "This operation must not be executed";
internal const string SNotSecurableObject = "Cannot secure folder and documents";
internal const string SCannotReadFolder = "Cannot read from a folder object";
internal const string SCannotWriteFolder = "Cannot write to a folder object";
internal const string SCannotReadDocument = "Cannot read from a Google document object; use export instead";
internal const string SOperationInterruptedByUser = "Operation interrupted by user";
internal const string SResumeUploadNoRangeField = "no Range header field in server response";
internal const string SUploadNotStarted = "Failed to start a resumable upload session: no session id returned";
/// <summary>
/// 262144 is 256 * 1024, which is the 256KB unit the message itself names for chunk sizes.
/// </summary>
internal const string SInvalidChunkSize = "Upload chunk size must be at least and a multiple of 262144 bytes (256KB)";
/// <summary>
/// Pairs with the chunk-size rule above: the threshold must be at least 262144 and never below the
/// chunk size.
/// </summary>
internal const string SInvalidChunkedThreshold = "Chunked upload threshold must be at least 262144 bytes (256KB) and cannot be less then the chunk size";
/// <summary>
/// Ends in a line break after "Reason:", so a caller can append the reason text directly.
/// </summary>
internal const string SResumeUploadFailed = "Cannot resume file upload\r\nReason:\r\n";
internal const string SChunkedNotSupportedForProtected = "Cannot write protected objects in chunked mode.";
/// <summary>
/// Slot {0} takes an error code and slot {1} a description. The multiple-error variant has the same
/// two slots.
/// </summary>
internal const string SServerErrorTemplate = "Google Drive server reports the following error.\r\nCode: {0}\r\nDescription: {1}";
internal const string SMultipleServerErrorsTemlate = "Google Drive server reports multiple errors. The first one is below.\r\nCode: {0}\r\nDescription: {1}";
internal const string SInvalidObjectKind = "Unexpected object kind: {0}; expected: {1}";
internal const string SHttpRequestFailed = "HTTP request to Google Drive server failed\r\nStatus: {0}; message: {1}";
internal const string SPropertyNotFound = "Property with key \"{0}\" and visibility \"{1}\" could not be found";
internal const string SResumeUploadInvalidRangeFormat = "invalid Range field format \"{0}\"";
internal const string SResumeUploadInvalidRangeValue = "invalid integer in Range field \"{0}\"";
internal const string SUploadNotCompleted = "Failed to complete the resumable upload\r\nStatus: {0}; message: {1}";
internal const string GoogleDriveHost = "www.googleapis.com";
internal const string GoogleDrivePath = "/drive/v2";
internal const string GoogleDriveRootUrl = "https://" + GoogleDriveHost + GoogleDrivePath;
internal const string GoogleDriveUploadUrl = "https://" + GoogleDriveHost + "/upload" + GoogleDrivePath;
internal const string GoogleDriveAboutPath = "/about";
internal const string GoogleDriveChildrenPath = "/children";
internal const string GoogleDriveCommentsPath = "/comments";
internal const string GoogleDriveCopyPath = "/copy";
internal const string GoogleDriveFilesPath = "/files";
internal const string GoogleDriveFilesUrl = GoogleDriveRootUrl + GoogleDriveFilesPath;
internal const string GoogleDrivePermissionsPath = "/permissions";
internal const string GoogleDrivePropertiesPath = "/properties";
internal const string GoogleDriveRepliesPath = "/replies";
internal const string GoogleDriveTouchPath = "/touch";
internal const string GoogleDriveTrashPath = "/trash";
internal const string GoogleDriveUntrashPath = "/untrash";
/// <summary>
/// The header name and the PATCH verb below form a pair: a request can carry PATCH in this header
/// while being sent with another HTTP method.
/// </summary>
internal const string GoogleDriveMethodOverride = "X-HTTP-Method-Override";
internal const string GoogleDrivePatchVerb = "PATCH";
/// <summary>
/// An id string for a folder. It is kept separate from the rootFolderId field name further down.
/// </summary>
internal const string GoogleDriveRootId = "root";
/// <summary>
/// Out-of-band OAuth 2.0 redirect URIs. The "auto" variant differs only by its ":auto" suffix.
/// </summary>
internal const string GoogleDriveOAuthRedirectUri = "urn:ietf:wg:oauth:2.0:oob";
internal const string GoogleDriveOAuthRedirectUriAuto = "urn:ietf:wg:oauth:2.0:oob:auto";
/// <summary>
/// From here on the C-prefixed strings are JSON member names, query parameter names and literal
/// values. Their spelling and case must match the server exactly; for example, originalFilename has
/// a lowercase "n".
/// </summary>
internal const string CAccessType = "access_type";
internal const string CAdditionalRoles = "additionalRoles";
internal const string CAlternateLink = "alternateLink";
internal const string CAnyone = "anyone";
internal const string CAppDataContent = "appDataContents";
internal const string CApplicationOctetStream = "application/octet-stream";
internal const string CAuthKey = "authKey";
internal const string CAuthor = "author";
internal const string CBoundary = "boundary";
internal const string CCode = "code";
internal const string CCommenter = "commenter";
internal const string CCommentId = "commentId";
internal const string CContent = "content";
internal const string CCreatedDate = "createdDate";
/// <summary>
/// An HTTP header name, unlike its neighbours. Location and Content-Type are the other header names
/// in this list.
/// </summary>
internal const string CContentType = "Content-Type";
internal const string CDeleted = "deleted";
internal const string CDescription = "description";
internal const string CDisplayName = "displayName";
internal const string CDomain = "domain";
internal const string CDomainSharingPolicy = "domainSharingPolicy";
internal const string CDownloadUrl = "downloadUrl";
internal const string CEditable = "editable";
internal const string CEMailMessage = "emailMessage";
internal const string CEmbedLink = "embedLink";
internal const string CError = "error";
internal const string CErrors = "errors";
internal const string CETag = "etag";
internal const string CExplicitlyTrashed = "explicitlyTrashed";
internal const string CFalse = "false";
internal const string CFields = "fields";
internal const string CFileExtension = "fileExtension";
internal const string CFileSize = "fileSize";
internal const string CGroup = "group";
internal const string CHtmlContent = "htmlContent";
internal const string CIconLink = "iconLink";
internal const string CId = "id";
internal const string CIncludeDeleted = "includeDeleted";
internal const string CIsAuthenticatedUser = "isAuthenticatedUser";
internal const string CItems = "items";
internal const string CHidden = "hidden";
internal const string CKey = "key";
internal const string CKind = "kind";
/// <summary>
/// The "drive#" values are kind tags a response object may carry. They fill the {0}/{1} slots of
/// SInvalidObjectKind when an object's kind differs from the one expected.
/// </summary>
internal const string CKindAbout = "drive#about";
internal const string CKindComment = "drive#comment";
internal const string CKindCommentList = "drive#commentList";
internal const string CKindCommentReply = "drive#commentReply";
internal const string CKindCommentReplyList = "drive#commentReplyList";
internal const string CKindFile = "drive#file";
internal const string CKindFileList = "drive#fileList";
internal const string CKindParentReference = "drive#parentReference";
internal const string CKindPermission = "drive#permission";
internal const string CKindPermissionList = "drive#permissionList";
internal const string CKindProperty = "drive#property";
internal const string CKindPropertyList = "drive#propertyList";
internal const string CKindUser = "drive#user";
internal const string CLabels = "labels";
internal const string CLanguageCode = "languageCode";
internal const string CLargestChangeID = "largestChangeId";
internal const string CLastModifyingUser = "lastModifyingUser";
internal const string CLastModifyingUserName = "lastModifyingUserName";
internal const string CLastViewedByMeDate = "lastViewedByMeDate";
internal const string CLocation = "Location";
internal const string CMaxResults = "maxResults";
internal const string CMD5Checksum = "md5Checksum";
internal const string CMedia = "media";
internal const string CMessage = "message";
internal const string CMimeType = "mimeType";
/// <summary>
/// Every Google-native MIME type starts with this prefix. The folder type on the next line is one
/// of them, so a prefix test also matches folders.
/// </summary>
internal const string CMimeTypeDocumentPrefix = "application/vnd.google-apps.";
internal const string CMimeTypeFolder = "application/vnd.google-apps.folder";
internal const string CModifiedByMeDate = "modifiedByMeDate";
internal const string CModifiedDate = "modifiedDate";
internal const string CMultipart = "multipart";
internal const string CMultipartRelated = "multipart/related";
internal const string CName = "name";
internal const string CNextPageToken = "nextPageToken";
internal const string CNewRevision = "newRevision";
internal const string CNotFound = "notFound";
internal const string COffline = "offline";
internal const string COpen = "open";
internal const string COriginalFileName = "originalFilename";
internal const string COwner = "owner";
internal const string COwnerNames = "ownerNames";
internal const string COwners = "owners";
internal const string CPageToken = "pageToken";
internal const string CParents = "parents";
internal const string CPermissionId = "permissionId";
internal const string CPhotoLink = "photoLink";
internal const string CPicture = "picture";
internal const string CPinned = "pinned";
internal const string CPrivate = "private";
internal const string CPropertyNotFoundPrefix = "Property not found";
internal const string CPublic = "public";
/// <summary>
/// Declared as a char, not a string. Any code that needs it as a string must convert it.
/// </summary>
internal const char CQuery = 'q';
internal const string CQuotaBytesTotal = "quotaBytesTotal";
internal const string CQuotaBytesUsed = "quotaBytesUsed";
internal const string CQuotaBytesUsedAggregate = "quotaBytesUsedAggregate";
internal const string CQuotaBytesUsedInTrash = "quotaBytesUsedInTrash";
internal const string CReader = "reader";
internal const string CReason = "reason";
internal const string CRemainingChangeIDs = "remainingChangeIds";
internal const string CReopen = "reopen";
internal const string CReplyId = "replyId";
internal const string CResolve = "resolve";
internal const string CResolved = "resolved";
internal const string CRestricted = "restricted";
internal const string CResumable = "resumable";
internal const string CRole = "role";
internal const string CRootFolderID = "rootFolderId";
internal const string CSelfLink = "selfLink";
internal const string CSendNotificationEMails = "sendNotificationEmails";
internal const string CSetModifiedDate = "setModifiedDate";
internal const string CShared = "shared";
internal const string CSharedWithMeDate = "sharedWithMeDate";
internal const string CStarred = "starred";
internal const string CStatus = "status";
internal const string CThumbnailLink = "thumbnailLink";
internal const string CTitle = "title";
internal const string CTransferOwnership = "transferOwnership";
internal const string CTrashed = "trashed";
internal const string CTrue = "true";
internal const string CType = "type";
internal const string CUpdatedMin = "updatedMin";
internal const string CUpdateViewedDate = "updateViewedDate";
internal const string CUploadType = "uploadType";
internal const string CUrl = "url";
internal const string CUser = "user";
internal const string CUserPermission = "userPermission";
internal const string CValue = "value";
internal const string CVerb = "verb";
internal const string CViewed = "viewed";
internal const string CVisibility = "visibility";
internal const string CWebContentLink = "webContentLink";
internal const string CWebViewLink = "webViewLink";
internal const string CWithLink = "withLink";
internal const string CWriter = "writer";
internal const string CWritersCanShare = "writersCanShare";
/// <summary>
/// A field selector for a single comment: nine names joined by commas with no spaces.
/// </summary>
internal const string CommentFields = CAuthor + "," + CCommentId + "," + CContent + "," + CCreatedDate + "," + CDeleted + "," + CHtmlContent + "," + CKind + "," + CModifiedDate + "," + CStatus;
/// <summary>
/// Repeats CommentFields inside "items(...)", after "kind,nextPageToken,". The result reads
/// "kind,nextPageToken,items(author,commentId,...,status)". Adding a field to one of the two lists
/// does not update the other.
/// </summary>
internal const string CommentListFields = CKind + "," + CNextPageToken + "," + CItems + "(" + CAuthor + "," + CCommentId + "," + CContent + "," + CCreatedDate + "," + CDeleted + "," + CHtmlContent + "," + CKind + "," + CModifiedDate + "," + CStatus + ")";
/// <summary>
/// Unlike the comment list, this requests whole items with no sub-selection.
/// </summary>
internal const string ReplyListFields = CKind + "," + CNextPageToken + "," + CItems;
/// <summary>
/// "emailAddress" is written inline because no constant is declared for it. The list constant on
/// the next line repeats the same inline name.
/// </summary>
internal const string PermissionFields = CAdditionalRoles + "," + CAuthKey + "," + CDomain + "," + "emailAddress" + "," + CETag + "," + CId + "," + CKind + "," + CName + "," + CPhotoLink + "," + CRole + "," + CType + "," + CValue + "," + CWithLink;
internal const string PermissionListFields = CKind + "," + CETag + "," + CItems + "(" + CAdditionalRoles + "," + CAuthKey + "," + CDomain + "," + "emailAddress" + "," + CETag + "," + CId + "," + CKind + "," + CName + "," + CPhotoLink + "," + CRole + "," + CType + "," + CValue + "," + CWithLink + ")";
/// <summary>
/// The property list selector repeats these five names inside "items(...)", after "kind,etag,".
/// </summary>
internal const string PropertyFields = CETag + "," + CKey + "," + CKind + "," + CValue + "," + CVisibility;
internal const string PropertyListFields = CKind + "," + CETag + "," + CItems + "(" + CETag + "," + CKey + "," + CKind + "," + CValue + "," + CVisibility + ")";
/// <summary>
/// Gives EmptyDateTime() for an empty string. Otherwise it tries ISO 8601 parsing.
/// </summary>
internal static DateTime ParseGoogleDriveDateTime(string S) {
DateTime Result = default;
if (SBStrUtils.__Global.StringIsEmpty(S)) {
Result = SBUtils.__Global.EmptyDateTime();
}
else {
// When parsing throws, DefaultExceptionHandler decides whether to rethrow. If it does not, the
// result is EmptyDateTime(), so a caller sees a malformed date the same way as a missing one.
try {
Result = SBUtils.__Global.ISO8601TimeToDateTime(S);
}
						catch (Exception E) {
						if (SBUtils.__Global.DefaultExceptionHandler(E)) {
							throw;
						}
							Result = SBUtils.__Global.EmptyDateTime();
						}
}
return Result;
}

/// <summary>
/// Compares against "private" and then "public", passing true as the third StringEquals argument.
/// Any other input, including null, yields the caller's Default, so the function never throws on
/// unknown text.
/// </summary>
internal static TSBGoogleDrivePropertyVisibility StrToVisibilityDef(string S, TSBGoogleDrivePropertyVisibility Default) {
TSBGoogleDrivePropertyVisibility Result = default;
if (SBStrUtils.__Global.StringEquals(S, CPrivate, true)) {
Result = TSBGoogleDrivePropertyVisibility.gdpvPrivate;
}
else if (SBStrUtils.__Global.StringEquals(S, CPublic, true)) {
Result = TSBGoogleDrivePropertyVisibility.gdpvPublic;
}
else {
Result = Default;
}
return Result;
}

/// <summary>
/// Recognises "reader", "writer" and "owner". For example, "commenter" is not tested here, so it
/// falls through to Default.
/// </summary>
internal static TSBGoogleDriveUserRole StrToUserRoleDef(string S, TSBGoogleDriveUserRole Default) {
TSBGoogleDriveUserRole Result = default;
if (SBStrUtils.__Global.StringEquals(S, CReader, true)) {
Result = TSBGoogleDriveUserRole.gdurReader;
}
else if (SBStrUtils.__Global.StringEquals(S, CWriter, true)) {
Result = TSBGoogleDriveUserRole.gdurWriter;
}
else if (SBStrUtils.__Global.StringEquals(S, COwner, true)) {
Result = TSBGoogleDriveUserRole.gdurOwner;
}
else {
Result = Default;
}
return Result;
}

/// <summary>
/// Inverse of StrToUserRoleDef for the three roles it lists. Any other enum value matches no case
/// and returns default, which is null for a string.
/// </summary>
internal static string UserRoleToStr(TSBGoogleDriveUserRole Role) {
string Result = default;
switch (Role) {
case TSBGoogleDriveUserRole.gdurReader:
Result = CReader;
break;
case TSBGoogleDriveUserRole.gdurWriter:
Result = CWriter;
break;
case TSBGoogleDriveUserRole.gdurOwner:
Result = COwner;
break;
}
return Result;
}

/// <summary>
/// Maps "user", "group", "domain" and "anyone" to scopes in that order of tests. Unmatched text
/// returns Default.
/// </summary>
internal static TSBGoogleDrivePermissionScope StrToAccountTypeDef(string S, TSBGoogleDrivePermissionScope Default) {
TSBGoogleDrivePermissionScope Result = default;
if (SBStrUtils.__Global.StringEquals(S, CUser, true)) {
Result = TSBGoogleDrivePermissionScope.gdpsUser;
}
else if (SBStrUtils.__Global.StringEquals(S, CGroup, true)) {
Result = TSBGoogleDrivePermissionScope.gdpsGroup;
}
else if (SBStrUtils.__Global.StringEquals(S, CDomain, true)) {
Result = TSBGoogleDrivePermissionScope.gdpsDomain;
}
else if (SBStrUtils.__Global.StringEquals(S, CAnyone, true)) {
Result = TSBGoogleDrivePermissionScope.gdpsAnyone;
}
else {
Result = Default;
}
return Result;
}

/// <summary>
/// Inverse of StrToAccountTypeDef. A value outside the four cases leaves Result as null.
/// </summary>
internal static string AccountTypeToStr(TSBGoogleDrivePermissionScope AccountType) {
string Result = default;
switch (AccountType) {
case TSBGoogleDrivePermissionScope.gdpsUser:
Result = CUser;
break;
case TSBGoogleDrivePermissionScope.gdpsGroup:
Result = CGroup;
break;
case TSBGoogleDrivePermissionScope.gdpsDomain:
Result = CDomain;
break;
case TSBGoogleDrivePermissionScope.gdpsAnyone:
Result = CAnyone;
break;
}
return Result;
}

/// <summary>
/// Always returns a new array object, never null. A null or zero-length input gives an empty JSON
/// array.
/// </summary>
internal static SBJSON.TElJsonArray StringArrayToJsonArray(string[] Arr) {
SBJSON.TElJsonArray Result = new SBJSON.TElJsonArray();
if (Arr != null && Arr != null && ((Arr != null) ? Arr.Length : 0) != 0) {
int i = 0;             
// Wraps each string in its own TElJsonValue and appends it, keeping the input order. For example,
// {"a","b"} becomes a two-element array ["a","b"].
for (i = 0; i <= Arr.Length - 1; i++) {
Result.Append(new SBJSON.TElJsonValue(Arr[i]));
}
}
return Result;
}

/// <summary>
/// A null input gives a zero-length array rather than null, so callers can iterate the result
/// without a null check.
/// </summary>
internal static string[] JsonArrayToStringArray(SBJSON.TElJsonArray Arr) {
string[] Result = default;
if (Arr == null) {
SBUtils.__Global.SetLength(ref Result, 0);
}
else {
// Sizes the result to Arr.Length before reading. stop is Length - 1, so for a length of 3 indexes
// 0, 1 and 2 are read. When the length is 0, stop is -1 and the guard skips the loop.
SBUtils.__Global.SetLength(ref Result, Arr.Length);
int i = 0;
int stop = Result.Length - 1;
if (i <= stop) {
do {
// Passes EmptyString as the default argument of GetStringValue for each index.
Result[i] = Arr.GetStringValue(i, SBStrUtils.__Global.EmptyString);
i++;
}
while (!(i == stop + 1));
}
}
return Result;
}

}

/// <summary>
/// Declares no members of its own. It exposes everything from __Global through inheritance, so
/// members can be referenced through either name.
/// </summary>
public class Unit : __Global {
}
}
