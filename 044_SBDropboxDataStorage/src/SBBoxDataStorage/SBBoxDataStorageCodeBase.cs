/*
 * Holds the message texts, Box API endpoint strings, JSON key and value strings and
 * comma-separated field lists used by the Box storage code. It also provides static helpers that
 * convert between Box's JSON string values and the library's enum types. Each StrTo...Def helper
 * compares its input against fixed strings and falls back to a caller-supplied default. Each
 * ...ToStr helper does the reverse and yields null for any enum value its switch does not list.
 * The two ParseBoxDateTime overloads read ISO 8601 timestamps and substitute a fallback when the
 * text is empty or cannot be parsed.
 */
namespace SBBoxDataStorage
{
	using System;
	using SBUtils;
	using SBStrUtils;
/// <summary>
/// Static-style holder class: every member here is either a compile-time constant or an internal
/// static method, so nothing needs an instance and no state is shared between calls.
/// </summary>
public class __Global {
	/// <summary>
	/// User-facing error texts. The ones with {0} or {1} are format templates, and the rest are
	/// used verbatim.
	/// </summary>
	internal const string SHttpClientNotFound = "The property TElBoxDataStorage.HTTPClient does not point to a transport component";
	internal const string SAuthorizationNotStarted = "Authorization not started; call StartAuthorization() method first";
	internal const string SEmptyAuthorizationCode = "Authorization code must not be empty";
	internal const string SEmptyRedirectURL = "Redirect URL must not be empty";
	internal const string SAuthorizationFailed = "Authorization failed";
	internal const string SEmptyServerResponse = "Empty server response received";
	internal const string SInvalidServerResponse = "Invalid server response received";
	internal const string SServerErrorNoCode = "<no code>";
	internal const string SServerErrorNoDesc = "<no description>";
	internal const string SNoDataStorage = "Box data storage not found";
	internal const string SInvalidOperation = "This operation must not be executed";
	internal const string SInvalidOperationParameter = "Invalid operation parameter(s)";
	internal const string SCannotReadFolder = "Cannot read from a folder object";
	internal const string SCannotWriteFolder = "Cannot write to a folder object";
	internal const string SOperationInterruptedByUser = "Operation interrupted by user";
	internal const string SCannotFindOriginalItem = "Cannot find original file or comment";
	/// <summary>
	/// Two positional placeholders, code first and description second, so any caller must pass its
	/// arguments in that order. SServerErrorNoCode and SServerErrorNoDesc are plain texts that can
	/// fill either slot.
	/// </summary>
	internal const string SServerErrorTemplate = "Box server reports the following error.\r\nCode: {0}\r\nDescription: {1}";
	internal const string SInvalidObjectType = "Unexpected object type: \"{0}\"; expected: \"{1}\"";
	internal const string SInvalidUserRole = "Invalid user role: {0}";
	internal const string SInvalidUserStatus = "Invalid user status: {0}";
	internal const string SInvalidGroupRole = "Invalid group member role: {0}";
	internal const string SInvalidSyncState = "Invalid sync state: {0}";
	internal const string SInvalidAccess = "Invalid access: {0}";
	internal const string SInvalidObjectStatus = "Invalid object status: {0}";
	internal const string SInvalidCollaborationStatus = "Invalid collaboration status: {0}";
	internal const string SInvalidCollaborationRole = "Invalid collaboration role: {0}";
	internal const string SHttpRequestFailed = "HTTP request to Box server failed. Status: {0}. Message: {1}.";
	internal const string SFileContentNotReady = "File content is not ready yet. Please try again in {0} seconds";
	internal const string BoxProtocol = "https://";
	internal const string BoxHost = "api.box.com";
	internal const string BoxPath = "/2.0";
	internal const string BoxRootUrl = "https://api.box.com/2.0";
	internal const string BoxUploadHost = "upload.box.com";
	internal const string BoxUploadPath = "/api/2.0";
	internal const string BoxUploadUrl = "https://upload.box.com/api/2.0";
	/// <summary>
	/// Path pieces all start with a slash and are appended directly to a base URL without adding a
	/// separator. For example, BoxCollaborationsUrl = BoxRootUrl + "/collaborations".
	/// </summary>
	internal const string BoxCollaborationsPath = "/collaborations";
	internal const string BoxCollaborationsUrl = "https://api.box.com/2.0/collaborations";
	internal const string BoxCommentsPath = "/comments";
	internal const string BoxCommentsUrl = "https://api.box.com/2.0/comments";
	/// <summary>
	/// These paths have no precombined URL in this class, so they only become usable once joined
	/// onto another URL.
	/// </summary>
	internal const string BoxContentPath = "/content";
	internal const string BoxCopyPath = "/copy";
	internal const string BoxEmailAliasesPath = "/email_aliases";
	internal const string BoxFilesPath = "/files";
	internal const string BoxFilesUrl = "https://api.box.com/2.0/files";
	internal const string BoxUploadFilesUrl = "https://upload.box.com/api/2.0/files";
	internal const string BoxFoldersPath = "/folders";
	internal const string BoxFoldersUrl = "https://api.box.com/2.0/folders";
	internal const string BoxGroupMembershipsPath = "/group_memberships";
	internal const string BoxGroupMembershipsUrl = "https://api.box.com/2.0/group_memberships";
	internal const string BoxGroupsPath = "/groups";
	internal const string BoxGroupsUrl = "https://api.box.com/2.0/groups";
	internal const string BoxItemsPath = "/items";
	internal const string BoxMembershipsPath = "/memberships";
	internal const string BoxTrashPath = "/trash";
	internal const string BoxUsersPath = "/users";
	internal const string BoxUsersUrl = "https://api.box.com/2.0/users";
	internal const string BoxVersionsPath = "/versions";
	/// <summary>
	/// Declared as a char, unlike BoxCurrentId and every other identifier here, which are strings.
	/// Any use in a URL or comparison needs a char-to-string step.
	/// </summary>
	internal const char BoxRootId = '0';
	internal const string BoxCurrentId = "current";
	/// <summary>
	/// Content-type strings for JSON bodies and raw binary bodies.
	/// </summary>
	internal const string CApplicationJson = "application/json";
	internal const string CApplicationOctetStream = "application/octet-stream";
	/// <summary>
	/// JSON keys and enum-value strings, matched exactly by the converters below. Some strings
	/// serve more than one purpose: "active" is both a user status and an object status, and
	/// "admin" is both a user role and a group role.
	/// </summary>
	internal const string CAccepted = "accepted";
	internal const string CAccess = "access";
	internal const string CAccessibleBy = "accessible_by";
	internal const string CAcknowledgedAt = "acknowledged_at";
	internal const string CActive = "active";
	internal const string CAddress = "address";
	internal const string CAdmin = "admin";
	internal const string CAvatarUrl = "avatar_url";
	internal const string CCanComment = "can_comment";
	internal const string CCanDelete = "can_delete";
	internal const string CCanDownload = "can_download";
	internal const string CCanInviteCollaborator = "can_invite_collaborator";
	internal const string CCanRename = "can_rename";
	internal const string CCanPreview = "can_preview";
	internal const string CCanSetShareAccess = "can_set_share_access";
	internal const string CCanShare = "can_share";
	internal const string CCanSeeManagedUsers = "can_see_managed_users";
	internal const string CCanUpload = "can_upload";
	internal const string CCoadmin = "coadmin";
	internal const string CCode = "code";
	internal const string CCollaboration = "collaboration";
	internal const string CCollaborators = "collaborators";
	internal const string CComment = "comment";
	internal const string CCommentCount = "comment_count";
	internal const string CCompany = "company";
	internal const string CContentCreatedAt = "content_created_at";
	internal const string CContentModifiedAt = "content_modified_at";
	/// <summary>
	/// Uses a hyphen, whereas most multi-word keys here use underscores. The converters compare it
	/// character for character.
	/// </summary>
	internal const string CCoOwner = "co-owner";
	internal const string CCreatedAt = "created_at";
	internal const string CCreatedBy = "created_by";
	internal const string CDescription = "description";
	internal const string CDownloadCount = "download_count";
	internal const string CDownloadUrl = "download_url";
	internal const string CEditor = "editor";
	internal const string CEmail = "email";
	internal const string CEmailAlias = "email_alias";
	internal const string CEnterprise = "enterprise";
	internal const string CEntries = "entries";
	internal const string CError = "error";
	internal const string CETag = "etag";
	internal const string CExpiresAt = "expires_at";
	/// <summary>
	/// Boolean values are kept as strings, for building or comparing JSON text rather than as .NET
	/// bool values.
	/// </summary>
	internal const string CFalse = "false";
	internal const string CFields = "fields";
	internal const string CFile = "file";
	internal const string CFileName = "filename";
	internal const string CFileVersion = "file_version";
	internal const string CFolder = "folder";
	internal const string CFolderUploadEmail = "folder_upload_email";
	internal const string CGroup = "group";
	internal const string CGroupMembership = "group_membership";
	internal const string CHasCollaborations = "has_collaborations";
	internal const string CHelpUrl = "help_url";
	internal const string CId = "id";
	internal const string CInactive = "inactive";
	internal const string CIsConfirmed = "is_confirmed";
	internal const string CIsExemptFromDeviceLimits = "is_exempt_from_device_limits";
	internal const string CIsExemptFromLoginVerification = "is_exempt_from_login_verification";
	internal const string CIsPasswordEnabled = "is_password_enabled";
	internal const string CIsPasswordResetRequried = "is_password_reset_required";
	internal const string CIsReplyComment = "is_reply_comment";
	internal const string CIsSyncEnabled = "is_sync_enabled";
	internal const string CItem = "item";
	internal const string CItemCollection = "item_collection";
	internal const string CItemStatus = "item_status";
	internal const string CJobTitle = "job_title";
	internal const string CLanguage = "language";
	internal const string CLimit = "limit";
	internal const string CLogin = "login";
	internal const string CMaxUploadSize = "max_upload_size";
	internal const string CMember = "member";
	internal const string CMessage = "message";
	internal const string CModifiedAt = "modified_at";
	internal const string CModifiedBy = "modified_by";
	internal const string CName = "name";
	internal const string CNotify = "notify";
	internal const string CNotSynced = "not_synced";
	internal const string COffset = "offset";
	internal const string COpen = "open";
	internal const string COwnedBy = "owned_by";
	internal const string CParent = "parent";
	internal const string CParentId = "parent_id";
	internal const string CPartiallySynced = "partially_synced";
	internal const string CPathCollection = "path_collection";
	internal const string CPending = "pending";
	internal const string CPermissions = "permissions";
	internal const string CPhone = "phone";
	internal const string CPreviewCount = "preview_count";
	internal const string CPreviewer = "previewer";
	/// <summary>
	/// The value contains a space, not an underscore. "previewer uploader" and "previewer" are
	/// distinct strings, so exact matching keeps them apart.
	/// </summary>
	internal const string CPreviewerUploader = "previewer uploader";
	internal const string CPurgedAt = "purged_at";
	internal const string CRecursive = "recursive";
	internal const string CRejected = "rejected";
	internal const string CRequestId = "request_id";
	internal const string CRole = "role";
	internal const string CSequenceId = "sequence_id";
	internal const string CSha1 = "sha1";
	internal const string CSharedLink = "shared_link";
	internal const string CSize = "size";
	internal const string CSpaceAmount = "space_amount";
	internal const string CSpaceUsed = "space_used";
	internal const string CStatus = "status";
	internal const string CSynced = "synced";
	internal const string CSyncState = "sync_state";
	internal const string CTaggedMessage = "tagged_message";
	internal const string CTotalCount = "total_count";
	internal const string CTrackingCodes = "tracking_codes";
	internal const string CTrash = "trash";
	internal const string CTrashed = "trashed";
	internal const string CTrashedAt = "trashed_at";
	internal const string CTrue = "true";
	internal const string CType = "type";
	internal const string CUnsharedAt = "unshared_at";
	internal const string CUploader = "uploader";
	internal const string CUrl = "url";
	/// <summary>
	/// Serves as the user role value in StrToUserRoleDef and UserRoleToStr, besides its use as a
	/// key.
	/// </summary>
	internal const string CUser = "user";
	internal const string CVanityUrl = "vanity_url";
	internal const string CVersionNumber = "version_number";
	internal const string CViewer = "viewer";
	internal const string CViewerUploader = "viewer uploader";
	/// <summary>
	/// Each ...FieldsAll list is written out as its Standard list, a comma, then its Special list.
	/// Here that is CCommentFieldsStandard + "," + "tagged_message". Editing one part means editing
	/// the All literal too.
	/// </summary>
	internal const string CCommentFieldsStandard = "type,id,is_reply_comment,message,created_by,created_at,modified_at";
	internal const string CCommentFieldsSpecial = "tagged_message";
	internal const string CCommentFieldsAll = "type,id,is_reply_comment,message,created_by,created_at,modified_at,tagged_message";
	/// <summary>
	/// CFileFieldsAll equals this list followed by ",version_number,comment_count".
	/// </summary>
	internal const string CFileFieldsStandard = "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,path_collection,item_status";
	internal const string CFileFieldsSpecials = "version_number,comment_count";
	internal const string CFileFieldsAll = "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,path_collection,item_status,version_number,comment_count";
	/// <summary>
	/// CFolderFieldsAll equals this list followed by ",sync_state,has_collaborations". Its field
	/// order differs from the file list, for example name comes before created_at.
	/// </summary>
	internal const string CFolderFieldsStandard = "sequence_id,etag,name,created_at,modified_at,description,size,created_by,modified_by,trashed_at,purged_at,content_created_at,content_modified_at,owned_by,shared_link,folder_upload_email,parent,path_collection,item_status";
	internal const string CFolderFieldsSpecials = "sync_state,has_collaborations";
	internal const string CFolderFieldsAll = "sequence_id,etag,name,created_at,modified_at,description,size,created_by,modified_by,trashed_at,purged_at,content_created_at,content_modified_at,owned_by,shared_link,folder_upload_email,parent,path_collection,item_status,sync_state,has_collaborations";
	/// <summary>
	/// Equals CFileFieldsAll followed by the two folder specials, sync_state and
	/// has_collaborations.
	/// </summary>
	internal const string CObjectFieldsAll = "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,path_collection,item_status,version_number,comment_count,sync_state,has_collaborations";
	/// <summary>
	/// Same fields as CObjectFieldsAll except that path_collection is absent and
	/// folder_upload_email is inserted after item_status.
	/// </summary>
	internal const string CListFields = "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,item_status,folder_upload_email,version_number,comment_count,sync_state,has_collaborations";
	/// <summary>
	/// CUserFieldsAll equals this list + "," + CUserFieldsSpecials, in that order.
	/// </summary>
	internal const string CUserFieldsStandard = "name,login,created_at,modified_at,language,space_amount,space_used,max_upload_size,status,job_title,phone,address,avatar_url";
	internal const string CUserFieldsSpecials = "role,tracking_codes,can_see_managed_users,is_sync_enabled,is_exempt_from_device_limits,is_exempt_from_login_verification,enterprise";
	internal const string CUserFieldsAll = "name,login,created_at,modified_at,language,space_amount,space_used,max_upload_size,status,job_title,phone,address,avatar_url,role,tracking_codes,can_see_managed_users,is_sync_enabled,is_exempt_from_device_limits,is_exempt_from_login_verification,enterprise";

/// <summary>
/// Parses a Box timestamp through ISO8601TimeToDateTime. Empty input skips parsing and yields
/// EmptyDateTime(). For example, "" returns EmptyDateTime() at once, while a parseable string
/// returns its converted value.
/// </summary>
internal static DateTime ParseBoxDateTime(string S)
{
	DateTime result = default(DateTime);
	if (SBStrUtils.__Global.StringIsEmpty(S))
	{
		result = SBUtils.__Global.EmptyDateTime();
	}
	else
	{
		// A parse failure does not automatically reach the caller. DefaultExceptionHandler decides
		// whether to rethrow or to degrade to the empty date.
		try
		{
			result = SBUtils.__Global.ISO8601TimeToDateTime(S);
		}
		catch (Exception E)
		{
			// A true result rethrows with the bare throw, keeping the original stack trace. A
			// false result swallows the error.
			if (SBUtils.__Global.DefaultExceptionHandler(E))
			{
				throw;
			}
			else
			{
				result = SBUtils.__Global.EmptyDateTime();
			}
		}
	}
	return result;
}

/// <summary>
/// Same flow as the one-argument overload, except the caller's Default replaces EmptyDateTime() on
/// both the empty-input path and the swallowed-failure path.
/// </summary>
internal static DateTime ParseBoxDateTime(string S, DateTime Default)
{
	DateTime result = default(DateTime);
	if (SBStrUtils.__Global.StringIsEmpty(S))
	{
		result = Default;
	}
	else
	{
		try
		{
			result = SBUtils.__Global.ISO8601TimeToDateTime(S);
		}
		catch (Exception E)
		{
			// If the handler returns true, the exception propagates and Default is not returned.
			if (SBUtils.__Global.DefaultExceptionHandler(E))
			{
				throw;
			}
			else
			{
				result = Default;
			}
		}
	}
	return result;
}

/// <summary>
/// Exact comparison against "active" and "inactive". For example, "inactive" gives busInactive,
/// while an unrecognised value such as "locked" gives the caller's Default. This lets unknown
/// server values pass without an exception.
/// </summary>
internal static TSBBoxUserStatus StrToUserStatusDef(string S, TSBBoxUserStatus Default)
{
	TSBBoxUserStatus result = default(TSBBoxUserStatus);
	if (SBStrUtils.__Global.StringEquals(S, CActive))
	{
		result = TSBBoxUserStatus.busActive;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CInactive))
	{
		result = TSBBoxUserStatus.busInactive;
	}
	else
	{
		result = Default;
	}
	return result;
}

/// <summary>
/// Inverse of StrToUserStatusDef for the two listed members. Any other value leaves result at
/// default(string), which is null. For a listed value, UserStatusToStr(StrToUserStatusDef("active",
/// d)) returns "active".
/// </summary>
internal static string UserStatusToStr(TSBBoxUserStatus Status)
{
	string result = default(string);
	TSBBoxUserStatus _V1 = Status;
	switch (_V1)
	{
		case TSBBoxUserStatus.busActive:
			result = CActive;
			break;
		case TSBBoxUserStatus.busInactive:
			result = CInactive;
			break;
	}
	return result;
}

/// <summary>
/// Maps "admin", "coadmin" and "user" to the three roles, and anything else to Default. "admin" is
/// shared with the group-role converter, so the same string yields different enum types depending
/// on which helper is called.
/// </summary>
internal static TSBBoxUserRole StrToUserRoleDef(string S, TSBBoxUserRole Default)
{
	TSBBoxUserRole result = default(TSBBoxUserRole);
	if (SBStrUtils.__Global.StringEquals(S, CAdmin))
	{
		result = TSBBoxUserRole.burAdmin;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CCoadmin))
	{
		result = TSBBoxUserRole.burCoadmin;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CUser))
	{
		result = TSBBoxUserRole.burUser;
	}
	else
	{
		result = Default;
	}
	return result;
}

/// <summary>
/// Returns null for any role outside the three cases, so the result must be checked before it is
/// written into a request.
/// </summary>
internal static string UserRoleToStr(TSBBoxUserRole Role)
{
	string result = default(string);
	TSBBoxUserRole _V1 = Role;
	switch (_V1)
	{
		case TSBBoxUserRole.burAdmin:
			result = CAdmin;
			break;
		case TSBBoxUserRole.burCoadmin:
			result = CCoadmin;
			break;
		case TSBBoxUserRole.burUser:
			result = CUser;
			break;
	}
	return result;
}

/// <summary>
/// Only "admin" and "member" are recognised. A user-level value such as "coadmin" falls through to
/// Default here.
/// </summary>
internal static TSBBoxGroupRole StrToGroupRoleDef(string S, TSBBoxGroupRole Default)
{
	TSBBoxGroupRole result = default(TSBBoxGroupRole);
	if (SBStrUtils.__Global.StringEquals(S, CAdmin))
	{
		result = TSBBoxGroupRole.bgrAdmin;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CMember))
	{
		result = TSBBoxGroupRole.bgrMember;
	}
	else
	{
		result = Default;
	}
	return result;
}

/// <summary>
/// The case order differs from the parser, but the mapping is the same in both directions:
/// bgrMember becomes "member" and bgrAdmin becomes "admin".
/// </summary>
internal static string GroupRoleToStr(TSBBoxGroupRole Role)
{
	string result = default(string);
	TSBBoxGroupRole _V1 = Role;
	switch (_V1)
	{
		case TSBBoxGroupRole.bgrMember:
			result = CMember;
			break;
		case TSBBoxGroupRole.bgrAdmin:
			result = CAdmin;
			break;
	}
	return result;
}

/// <summary>
/// Produces "not_synced", "partially_synced" or "synced". Any other value yields null.
/// </summary>
internal static string SyncStateToStr(TSBBoxSyncState State)
{
	string result = default(string);
	TSBBoxSyncState _V1 = State;
	switch (_V1)
	{
		case TSBBoxSyncState.bssNotSynced:
			result = CNotSynced;
			break;
		case TSBBoxSyncState.bssPartiallySynced:
			result = CPartiallySynced;
			break;
		case TSBBoxSyncState.bssSynced:
			result = CSynced;
			break;
	}
	return result;
}

/// <summary>
/// Each test is a whole-string comparison, so "synced" does not match "partially_synced" or
/// "not_synced" despite being their suffix.
/// </summary>
internal static TSBBoxSyncState StrToSyncStateDef(string S, TSBBoxSyncState Default)
{
	TSBBoxSyncState result = default(TSBBoxSyncState);
	if (SBStrUtils.__Global.StringEquals(S, CNotSynced))
	{
		result = TSBBoxSyncState.bssNotSynced;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CPartiallySynced))
	{
		result = TSBBoxSyncState.bssPartiallySynced;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CSynced))
	{
		result = TSBBoxSyncState.bssSynced;
	}
	else
	{
		result = Default;
	}
	return result;
}

/// <summary>
/// Shared-link access strings. An access value outside the three cases returns null.
/// </summary>
internal static string AccessToStr(TSBBoxSharedLinkAccess Access)
{
	string result = default(string);
	TSBBoxSharedLinkAccess _V1 = Access;
	switch (_V1)
	{
		case TSBBoxSharedLinkAccess.bslOpen:
			result = COpen;
			break;
		case TSBBoxSharedLinkAccess.bslCollaborators:
			result = CCollaborators;
			break;
		case TSBBoxSharedLinkAccess.bslCompany:
			result = CCompany;
			break;
	}
	return result;
}

/// <summary>
/// Recognises "open", "collaborators" and "company". Any other input, including other enum
/// spellings, returns Default.
/// </summary>
internal static TSBBoxSharedLinkAccess StrToAccessDef(string S, TSBBoxSharedLinkAccess Default)
{
	TSBBoxSharedLinkAccess result = default(TSBBoxSharedLinkAccess);
	if (SBStrUtils.__Global.StringEquals(S, COpen))
	{
		result = TSBBoxSharedLinkAccess.bslOpen;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CCollaborators))
	{
		result = TSBBoxSharedLinkAccess.bslCollaborators;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CCompany))
	{
		result = TSBBoxSharedLinkAccess.bslCompany;
	}
	else
	{
		result = Default;
	}
	return result;
}

/// <summary>
/// Object status becomes "active" or "trashed". Other values yield null.
/// </summary>
internal static string ObjectStatusToStr(TSBBoxObjectStatus Status)
{
	string result = default(string);
	TSBBoxObjectStatus _V1 = Status;
	switch (_V1)
	{
		case TSBBoxObjectStatus.bosActive:
			result = CActive;
			break;
		case TSBBoxObjectStatus.bosTrashed:
			result = CTrashed;
			break;
	}
	return result;
}

/// <summary>
/// "trashed" is the status value, distinct from CTrash ("trash") and CTrashedAt. Only the exact
/// string "trashed" selects bosTrashed.
/// </summary>
internal static TSBBoxObjectStatus StrToObjectStatusDef(string S, TSBBoxObjectStatus Default)
{
	TSBBoxObjectStatus result = default(TSBBoxObjectStatus);
	if (SBStrUtils.__Global.StringEquals(S, CActive))
	{
		result = TSBBoxObjectStatus.bosActive;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CTrashed))
	{
		result = TSBBoxObjectStatus.bosTrashed;
	}
	else
	{
		result = Default;
	}
	return result;
}

/// <summary>
/// Seven roles map to strings that include spaces ("viewer uploader") and a hyphen ("co-owner").
/// Any value outside these cases returns null.
/// </summary>
internal static string CollaborationRoleToStr(TSBBoxCollaborationRole Role)
{
	string result = default(string);
	TSBBoxCollaborationRole _V1 = Role;
	switch (_V1)
	{
		case TSBBoxCollaborationRole.bcrEditor:
			result = CEditor;
			break;
		case TSBBoxCollaborationRole.bcrViewer:
			result = CViewer;
			break;
		case TSBBoxCollaborationRole.bcrPreviewer:
			result = CPreviewer;
			break;
		case TSBBoxCollaborationRole.bcrUploader:
			result = CUploader;
			break;
		case TSBBoxCollaborationRole.bcrPreviewerUploader:
			result = CPreviewerUploader;
			break;
		case TSBBoxCollaborationRole.bcrViewerUploader:
			result = CViewerUploader;
			break;
		case TSBBoxCollaborationRole.bcrCoOwner:
			result = CCoOwner;
			break;
	}
	return result;
}

/// <summary>
/// Checks run in order but never overlap, because each is an exact comparison. For example, "viewer
/// uploader" fails the "viewer" test and matches only bcrViewerUploader. An unlisted role falls
/// back to Default.
/// </summary>
internal static TSBBoxCollaborationRole StrToCollaborationRoleDef(string S, TSBBoxCollaborationRole Default)
{
	TSBBoxCollaborationRole result = default(TSBBoxCollaborationRole);
	if (SBStrUtils.__Global.StringEquals(S, CEditor))
	{
		result = TSBBoxCollaborationRole.bcrEditor;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CViewer))
	{
		result = TSBBoxCollaborationRole.bcrViewer;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CPreviewer))
	{
		result = TSBBoxCollaborationRole.bcrPreviewer;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CUploader))
	{
		result = TSBBoxCollaborationRole.bcrUploader;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CPreviewerUploader))
	{
		result = TSBBoxCollaborationRole.bcrPreviewerUploader;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CViewerUploader))
	{
		result = TSBBoxCollaborationRole.bcrViewerUploader;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CCoOwner))
	{
		result = TSBBoxCollaborationRole.bcrCoOwner;
	}
	else
	{
		result = Default;
	}
	return result;
}

/// <summary>
/// Pending, rejected and accepted map to their lowercase strings. Any other value yields null.
/// </summary>
internal static string CollaborationStatusToStr(TSBBoxCollaborationStatus Status)
{
	string result = default(string);
	TSBBoxCollaborationStatus _V1 = Status;
	switch (_V1)
	{
		case TSBBoxCollaborationStatus.bcsPending:
			result = CPending;
			break;
		case TSBBoxCollaborationStatus.bcsRejected:
			result = CRejected;
			break;
		case TSBBoxCollaborationStatus.bcsAccepted:
			result = CAccepted;
			break;
	}
	return result;
}

/// <summary>
/// The acceptance check comes first, but since every comparison is exact the order does not change
/// the result. "declined", for example, returns Default.
/// </summary>
internal static TSBBoxCollaborationStatus StrToCollaborationStatusDef(string S, TSBBoxCollaborationStatus Default)
{
	TSBBoxCollaborationStatus result = default(TSBBoxCollaborationStatus);
	if (SBStrUtils.__Global.StringEquals(S, CAccepted))
	{
		result = TSBBoxCollaborationStatus.bcsAccepted;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CPending))
	{
		result = TSBBoxCollaborationStatus.bcsPending;
	}
	else if (SBStrUtils.__Global.StringEquals(S, CRejected))
	{
		result = TSBBoxCollaborationStatus.bcsRejected;
	}
	else
	{
		result = Default;
	}
	return result;
}
}
/// <summary>
/// Derives from __Global and adds nothing, so its internal constants and static helpers can also be
/// reached through the name Unit from within this assembly.
/// </summary>
public class Unit : __Global {}
}
