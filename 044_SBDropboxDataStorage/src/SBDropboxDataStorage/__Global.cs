/*
 * Holds the shared constants and conversion helpers for a storage component backed by the Dropbox
 * HTTP API. The constants are error message templates, endpoint addresses built from a host and a
 * version path, and JSON field names and tag values. The static functions translate between
 * enumeration values and the strings the service sends and expects. Parsers compare an incoming
 * string against each known constant in turn and fall back to an Unknown member, while writers
 * switch on the enumeration and return the wire string. The ...ActionsToJsonArray functions turn a
 * set of actions into an array of tagged JSON objects by calling the matching writer. The
 * FormatWith... functions build a readable server error message, falling back to status code and
 * status text when no JSON object or text body is given.
 */
using System;
using SBUtils;
using SBJSON;
using SBStrUtils;
using static SBStrUtils.__Global;


namespace SBDropboxDataStorage
{

#pragma warning disable 1591

/// <summary>
/// Every member of this class is a const or a static method, so no instance state is shared and the
/// helpers can be called in any order.
/// </summary>
public class __Global {

/// <summary>
/// Paired with the default timeout below: 60000 is twelve times 5000, so the default timeout spans
/// twelve of these sleep periods.
/// </summary>
public const int SB_ASYNC_WAITING_SLEEP_PERIOD = 5000;
public const int SB_DEF_ASYNC_OPERATION_TIMEOUT = 60000;

/// <summary>
/// Plain message texts with no placeholders; only SHttpRequestFailed and the three SServer...
/// templates further down contain String.Format placeholders.
/// </summary>
internal const string SHttpClientNotFound = "TElDropboxDataStorage.HTTPClient property does not point to a transport component";
internal const string SStorageNotFound = "No owner storage assigned";
internal const string SAuthorizationNotStarted = "Authorization has not been started; call StartAuthorization method first";
internal const string SAuthorizationFailed = "Authorization failed";
internal const string SEmptyAuthorizationCode = "Authorization code could not be empty";
internal const string SUnexpectedEmptyResponse = "Unexpected empty response received";
internal const string SCannotConstructMetadataPathForDirectory = "Cannot construct metadata path for the directory";
internal const string SUnsupportedMetadataLocation = "Unsupported metadata location";
internal const string SChunkedNotSupportedForProtected = "Chunked upload is not supported for protected objects";
internal const string SCannotPreserveMetadataOnCopyByRef = "Cannot preserve metadata on copy by reference";
internal const string SFailedToGetCopyRef = "Failed to get copy reference";
internal const string SFileIDExpected = "File ID expected";
internal const string SUnsupportedVisibilityValue = "Unsupported object visibility value";
/// <summary>
/// Takes two format arguments, the code in {0} and the message in {1}; String.Format throws
/// FormatException if fewer arguments are passed than the highest index needs.
/// </summary>
internal const string SHttpRequestFailed = "HTTP request failed with code {0}, message is {1}";
/// <summary>
/// Filled by FormatWithHttp with the status code in {0} and the status text in {1}; the escaped
/// quotes make the status text appear in double quotes.
/// </summary>
internal const string SServerHttpErrorTemplate = "Dropbox server reports the following error: {0} \"{1}\"";
/// <summary>
/// Extends the HTTP template with three lines separated by CRLF. FormatWithJson passes the error
/// tag as {2}, the error summary as {3} and the user message as {4}, so the argument order there
/// must match these indices.
/// </summary>
internal const string SServerJsonErrorTemplate = "Dropbox server reports the following error: {0} \"{1}\"" + "\r\n" + "Error code: {2}" + "\r\n" + "Summary: {3}" + "\r\n" + "Details: {4}";
/// <summary>
/// Filled by FormatWithText; {2} is the raw response text, placed on its own line after a CRLF.
/// </summary>
internal const string SServerTextErrorTemplate = "Dropbox server reports the following error: {0} \"{1}\"" + "\r\n" + "{2}";

/// <summary>
/// The API host serves most endpoints below, and the content host serves the download, upload,
/// upload session, preview, thumbnail and shared link file addresses.
/// </summary>
internal const string DropboxHost = "api.dropboxapi.com";
internal const string DropboxContentHost = "content.dropboxapi.com";
/// <summary>
/// Version segment used by the two roots and the two content groups; the users, files, paper and
/// sharing groups and the revoke address spell out "/2" in their own literals, so changing this
/// value does not move them.
/// </summary>
internal const string DropboxPath = "/2";
/// <summary>
/// Every operand here is a constant, so the compiler folds each address into a single literal and
/// no string is built at run time.
/// </summary>
internal const string DropboxRoot = "https://" + DropboxHost + DropboxPath;
internal const string DropboxContentRoot = "https://" + DropboxContentHost + DropboxPath;

/// <summary>
/// The authorization page is on the www host, while token exchange and token revocation go to the
/// API host.
/// </summary>
internal const string DropboxAuthUrl = "https://www.dropbox.com/oauth2/authorize";
internal const string DropboxTokenUrl = "https://" + DropboxHost + "/oauth2/token";
internal const string DropboxRevokeUrl = "https://" + DropboxHost + "/2/auth/token/revoke";
internal const string DropboxRedirectUrl = "https://www.dropbox.com/1/oauth2/redirect_receiver";

internal const string DropboxUsers = "https://" + DropboxHost + "/2/users";
internal const string DropboxFiles = "https://" + DropboxHost + "/2/files";
internal const string DropboxPaper = "https://" + DropboxHost + "/2/paper";
internal const string DropboxSharing = "https://" + DropboxHost + "/2/sharing";
internal const string DropboxContentFiles = "https://" + DropboxContentHost + DropboxPath + "/files";
internal const string DropboxContentSharing = "https://" + DropboxContentHost + DropboxPath + "/sharing";

/// <summary>
/// Each endpoint constant appends one path to its group prefix; all four account calls go to the
/// API host.
/// </summary>
internal const string DropboxGetAccountUrl = DropboxUsers + "/get_account";
internal const string DropboxGetAccountBatchUrl = DropboxUsers + "/get_account_batch";
internal const string DropboxGetCurrentAccountUrl = DropboxUsers + "/get_current_account";
internal const string DropboxGetSpaceUsageUrl = DropboxUsers + "/get_space_usage";

// Requests
internal const string DropboxListFolderUrl = DropboxFiles + "/list_folder";
/// <summary>
/// Paged listings come in base and continue pairs, here and again for Paper documents, shared
/// folders, mountable folders, received files, file members and folder members; each continue
/// address is the base path plus "/continue".
/// </summary>
internal const string DropboxListFolderContinueUrl = DropboxFiles + "/list_folder/continue";
internal const string DropboxCreateFolderUrl = DropboxFiles + "/create_folder";
internal const string DropboxGetMetadataUrl = DropboxFiles + "/get_metadata";
internal const string DropboxDeleteUrl = DropboxFiles + "/delete";
/// <summary>
/// The batch forms of delete, copy and move each have a matching "/check" address, and save_url has
/// its own check_job_status address, so these operations are started with one address and polled
/// with another.
/// </summary>
internal const string DropboxDeleteBatchUrl = DropboxFiles + "/delete_batch";
internal const string DropboxDeleteBatchCheckUrl = DropboxFiles + "/delete_batch/check";
internal const string DropboxPermanentlyDeleteUrl = DropboxFiles + "/permanently_delete";
internal const string DropboxSearchUrl = DropboxFiles + "/search";
internal const string DropboxListRevisionsUrl = DropboxFiles + "/list_revisions";
/// <summary>
/// Download, upload and the three upload session steps are built from the content-host prefix,
/// unlike the surrounding file operations.
/// </summary>
internal const string DropboxDownloadUrl = DropboxContentFiles + "/download";
internal const string DropboxUploadUrl = DropboxContentFiles + "/upload";
/// <summary>
/// The names of these three addresses give the order of a chunked upload: start, append, finish;
/// SChunkedNotSupportedForProtected is the message text for chunked upload of protected objects.
/// </summary>
internal const string DropboxUploadSessionStartUrl = DropboxContentFiles + "/upload_session/start";
internal const string DropboxUploadSessionAppendV2Url = DropboxContentFiles + "/upload_session/append_v2";
internal const string DropboxUploadSessionFinishUrl = DropboxContentFiles + "/upload_session/finish";
internal const string DropboxCopyUrl = DropboxFiles + "/copy";
internal const string DropboxCopyBatchUrl = DropboxFiles + "/copy_batch";
internal const string DropboxCopyBatchCheckUrl = DropboxFiles + "/copy_batch/check";
/// <summary>
/// Copy references have a get address and a save address; SFailedToGetCopyRef and
/// SCannotPreserveMetadataOnCopyByRef are the message texts for this path.
/// </summary>
internal const string DropboxCopyReferenceSaveUrl = DropboxFiles + "/copy_reference/save";
internal const string DropboxCopyReferenceGetUrl = DropboxFiles + "/copy_reference/get";
/// <summary>
/// Preview and thumbnail use the content-host prefix, while get_temporary_link in between uses the
/// API host.
/// </summary>
internal const string DropboxGetPreviewUrl = DropboxContentFiles + "/get_preview";
internal const string DropboxGetTempLinkUrl = DropboxFiles + "/get_temporary_link";
internal const string DropboxGetThumbnailUrl = DropboxContentFiles + "/get_thumbnail";
internal const string DropboxMoveUrl = DropboxFiles + "/move";
internal const string DropboxMoveBatchUrl = DropboxFiles + "/move_batch";
internal const string DropboxMoveBatchCheckUrl = DropboxFiles + "/move_batch/check";
internal const string DropboxRestoreUrl = DropboxFiles + "/restore";
internal const string DropboxSaveURLUrl = DropboxFiles + "/save_url";
internal const string DropboxSaveURLCheckJobStatusURL = DropboxFiles + "/save_url/check_job_status";
/// <summary>
/// Paper document listing; DocumentFilterToStr, DocumentSortModeToStr and DocumentSortOrderToStr at
/// the end of this class produce strings for document filter and sort values.
/// </summary>
internal const string DropboxDocsListUrl = DropboxPaper + "/docs/list";
internal const string DropboxDocsListContinueUrl = DropboxPaper + "/docs/list/continue";
internal const string DropboxAddFileMemberUrl = DropboxSharing + "/add_file_member";
internal const string DropboxRemoveFileMember2Url = DropboxSharing + "/remove_file_member_2";
internal const string DropboxUnshareFileUrl = DropboxSharing + "/unshare_file";
internal const string DropboxUpdateFileMemberUrl = DropboxSharing + "/update_file_member";
internal const string DropboxAddFolderMemberUrl = DropboxSharing + "/add_folder_member";
internal const string DropboxRemoveFolderMemberUrl = DropboxSharing + "/remove_folder_member";
internal const string DropboxUpdateFolderMemberUrl = DropboxSharing + "/update_folder_member";
internal const string DropboxCheckRemoveMemberJobStatusUrl = DropboxSharing + "/check_remove_member_job_status";
internal const string DropboxShareFolderUrl = DropboxSharing + "/share_folder";
internal const string DropboxUnshareFolderUrl = DropboxSharing + "/unshare_folder";
internal const string DropboxUpdateFolderPolicyUrl = DropboxSharing + "/update_folder_policy";
internal const string DropboxMountFolderUrl = DropboxSharing + "/mount_folder";
internal const string DropboxUnmountFolderUrl = DropboxSharing + "/unmount_folder";
internal const string DropboxRelinquishFileMembershipUrl = DropboxSharing + "/relinquish_file_membership";
internal const string DropboxRelinquishFolderMembershipUrl = DropboxSharing + "/relinquish_folder_membership";
internal const string DropboxCheckShareJobStatusUrl = DropboxSharing + "/check_share_job_status";
internal const string DropboxCreateSharedLinkWithSettingsUrl = DropboxSharing + "/create_shared_link_with_settings";
internal const string DropboxGetSharedLinkMetadataUrl = DropboxSharing + "/get_shared_link_metadata";
internal const string DropboxModifySharedLinkSettingsUrl = DropboxSharing + "/modify_shared_link_settings";
internal const string DropboxRevokeSharedLinkUrl = DropboxSharing + "/revoke_shared_link";
internal const string DropboxListSharedLinksUrl = DropboxSharing + "/list_shared_links";
/// <summary>
/// The only sharing address built from the content-host prefix; every other sharing address uses
/// the API host.
/// </summary>
internal const string DropboxGetSharedLinkFileUrl = DropboxContentSharing + "/get_shared_link_file";
internal const string DropboxGetFileMetadataUrl = DropboxSharing + "/get_file_metadata";
internal const string DropboxGetFolderMetadataUrl = DropboxSharing + "/get_folder_metadata";
internal const string DropboxListFoldersUrl = DropboxSharing + "/list_folders";
internal const string DropboxListFoldersContinueUrl = DropboxSharing + "/list_folders/continue";
internal const string DropboxListMountableFoldersUrl = DropboxSharing + "/list_mountable_folders";
internal const string DropboxListMountableFoldersContinueUrl = DropboxSharing + "/list_mountable_folders/continue";
internal const string DropboxListReceivedFilesUrl = DropboxSharing + "/list_received_files";
internal const string DropboxListReceivedFilesContinueUrl = DropboxSharing + "/list_received_files/continue";
internal const string DropboxTransferFolderUrl = DropboxSharing + "/transfer_folder";
internal const string DropboxListFileMembersUrl = DropboxSharing + "/list_file_members";
internal const string DropboxListFileMembersContinueUrl = DropboxSharing + "/list_file_members/continue";
internal const string DropboxListFolderMembersUrl = DropboxSharing + "/list_folder_members";
internal const string DropboxListFolderMembersContinueUrl = DropboxSharing + "/list_folder_members/continue";

/// <summary>
/// JSON field names and tag values, mostly in alphabetical order of the constant names. Several
/// serve more than one enumeration mapping below, for example CTeam (folder member policy, object
/// user policy, group type) and COwner (access level, ACL update policy), so changing one of them
/// changes every mapping that uses it.
/// </summary>
internal const string CAbbreviatedName = "abbreviated_name";
internal const string CAccessLevel = "access_level";
internal const string CAccessType = "access_type";
internal const string CAccountId = "account_id";
internal const string CAccountIds = "account_ids";
internal const string CAccountType = "account_type";
internal const string CACLUpdatePolicy = "acl_update_policy";
internal const string CAction = "action";
internal const string CActions = "actions";
internal const string CAdd = "add";
internal const string CAddMessageAsComment = "add_message_as_comment";
internal const string CAllocated = "allocated";
internal const string CAllocation = "allocation";
internal const string CAllow = "allow";
internal const string CAllowSharedFolder = "allow_shared_folder";
internal const string CAnyone = "anyone";
/// <summary>
/// MIME type values, not JSON keys; CTextPlain further down is a third one.
/// </summary>
internal const string CApplicationJson = "application/json";
internal const string CApplicationOctetStream = "application/octet-stream";
internal const string CAsyncJobID = "async_job_id";
internal const string CAutoRename = "autorename";
internal const string CBasic = "basic";
internal const string CBusiness = "business";
internal const string CCanRevoke = "can_revoke";
internal const string CChangeOptions = "change_options";
internal const string CClientModified = "client_modified";
internal const string CClose = "close";
internal const string CCommit = "commit";
internal const string CCompanyManaged = "company_managed";
internal const string CComplete = "complete";
internal const string CContentOwnerTeamInfo = "content_owner_team_info";
/// <summary>
/// An HTTP header name, not a JSON key; CDropboxAPIArg and CDropboxAPIResult below are header names
/// too.
/// </summary>
internal const string CContentType = "Content-Type";
internal const string CCopyReference = "copy_reference";
internal const string CCountry = "country";
internal const string CCreateLink = "create_link";
internal const string CCursor = "cursor";
internal const string CCustomMessage = "custom_message";
/// <summary>
/// Ends in a colon, as do CIdColon and CRevColon: these three are string prefixes rather than whole
/// keys or values.
/// </summary>
internal const string CDbIdColon = "dbid:";
internal const string CDefaultPublic = "default_public";
internal const string CDefaultTeamOnly = "default_team_only";
internal const string CDeleted = "deleted";
internal const string CDeletedFilename = "deleted_filename";
internal const string CDimensions = "dimensions";
internal const string CDirectOnly = "direct_only";
internal const string CDisabled = "disabled";
internal const string CDisplayName = "display_name";
internal const string CDocIds = "doc_ids";
internal const string CDropboxAPIArg = "Dropbox-API-Arg";
internal const string CDropboxAPIResult = "Dropbox-API-Result";
internal const string CDropboxID = "dropbox_id";
internal const string CDuration = "duration";
internal const string CEditContents = "edit_contents";
internal const string CEditor = "editor";
internal const string CEditors = "editors";
internal const string CEmail = "email";
/// <summary>
/// The only char constant in the class, for comparisons against single characters rather than
/// strings.
/// </summary>
internal const char CEmailAt = '@';
internal const string CEmailVerified = "email_verified";
internal const string CEntries = "entries";
internal const string CError = "error";
internal const string CErrorSummary = "error_summary";
internal const string CExpires = "expires";
internal const string CFamiliarName = "familiar_name";
internal const string CFile = "file";
internal const string CFilename = "filename";
internal const string CFilenameAndContent = "filename_and_content";
internal const string CFilterBy = "filter_by";
internal const string CFolder = "folder";
internal const string CFolderIsLimitedTeamFolder = "folder_is_limited_team_folder";
internal const string CForceAsync = "force_async";
internal const string CFormat = "format";
internal const string CFromPath = "from_path";
internal const string CFromAnyone = "from_anyone";
internal const string CFromTeamOnly = "from_team_only";
internal const string CGivenName = "given_name";
internal const string CGroup = "group";
internal const string CGroupExternalID = "group_external_id";
internal const string CGroupID = "group_id";
internal const string CGroupManagementType = "group_management_type";
internal const string CGroupName = "group_name";
internal const string CGroups = "groups";
internal const string CGroupType = "group_type";
internal const string CHasExplicitSharedMembers = "has_explicit_shared_members";
internal const string CHasMore = "has_more";
internal const string CHeight = "height";
internal const string CId = "id";
internal const string CIdColon = "id:";
internal const string CIncludeInherited = "include_inherited";
internal const string CIncludeMediaInfo = "include_media_info";
internal const string CIncludeDeleted = "include_deleted";
internal const string CIncludeHasExplicitSharedMembers = "include_has_explicit_shared_members";
internal const string CInitials = "initials";
internal const string CInProgress = "in_progress";
internal const string CInvitee = "invitee";
internal const string CInviteEditor = "invite_editor";
internal const string CInvitees = "invitees";
internal const string CInviteViewer = "invite_viewer";
internal const string CInviteViewerNoComment = "invite_viewer_no_comment";
internal const string CIsDeleted = "is_deleted";
internal const string CIsInherited = "is_inherited";
internal const string CIsInsideTeamFolder = "is_inside_team_folder";
internal const string CIsMember = "is_member";
internal const string CIsOwner = "is_owner";
internal const string CIsTeamFolder = "is_team_folder";
internal const string CIsPaired = "is_paired";
internal const string CLatitude = "latitude";
internal const string CLeaveACopy = "leave_a_copy";
internal const string CLimit = "limit";
internal const string CLink = "link";
internal const string CLinkPassword = "link_password";
internal const string CLinkPermissions = "link_permissions";
internal const string CLinks = "links";
internal const string CLocale = "locale";
internal const string CLocation = "location";
internal const string CLongitude = "longitude";
internal const string CMakeEditor = "make_editor";
internal const string CMakeOwner = "make_owner";
internal const string CMakeViewer = "make_viewer";
internal const string CMakeViewerNoComment = "make_viewer_no_comment";
internal const string CMatches = "matches";
internal const string CMatchType = "match_type";
internal const string CMaxResults = "max_results";
internal const string CMediaInfo = "media_info";
internal const string CMember = "member";
internal const string CMemberCount = "member_count";
internal const string CMemberID = "member_id";
internal const string CMemberPolicy = "member_policy";
internal const string CMembers = "members";
internal const string CMetadata = "metadata";
internal const string CMode = "mode";
internal const string CModifiedBy = "modified_by";
internal const string CMore = "more";
internal const string CMute = "mute";
internal const string CName = "name";
internal const string CNoAccess = "no_access";
internal const string COffset = "offset";
internal const string COverwrite = "overwrite";
internal const string COwner = "owner";
internal const string COwnerTeam = "owner_team";
internal const string CParentSharedFolderID = "parent_shared_folder_id";
internal const string CPath = "path";
internal const string CPathLower = "path_lower";
internal const string CPathDisplay = "path_display";
internal const string CPending = "pending";
internal const string CPermissions = "permissions";
internal const string CPolicy = "policy";
internal const string CPreviewURL = "preview_url";
internal const string CPro = "pro";
internal const string CProfilePhotoUrl = "profile_photo_url";
internal const string CQuery = "query";
internal const string CQuiet = "quiet";
internal const string CReadOnly = "read_only";
internal const string CReason = "reason";
internal const string CRecursive = "recursive";
internal const string CReferralLink = "referral_link";
internal const string CRelinquishMembership = "relinquish_membership";
internal const string CRemove = "remove";
internal const string CRemoveExpiration = "remove_expiration";
internal const string CRequestedVisibility = "requested_visibility";
internal const string CResolvedMemberPolicy = "resolved_member_policy";
internal const string CResolvedVisibility = "resolved_visibility";
internal const string CRev = "rev";
internal const string CRevColon = "rev:";
internal const string CRevokeFailureReason = "revoke_failure_reason";
internal const string CSameTeam = "same_team";
internal const string CServerModified = "server_modified";
internal const string CSessionID = "session_id";
internal const string CSettings = "settings";
internal const string CSharedFolderID = "shared_folder_id";
internal const string CSharedFolderJoinPolicy = "shared_folder_join_policy";
internal const string CSharedFolderMemberPolicy = "shared_folder_member_policy";
internal const string CSharedLinkCreatePolicy = "shared_link_create_policy";
internal const string CSharedLinkPolicy = "shared_link_policy";
internal const string CSharingInfo = "sharing_info";
internal const string CSharingPolicies = "sharing_policies";
internal const string CSize = "size";
internal const string CSortBy = "sort_by";
internal const string CSortOrder = "sort_order";
internal const string CStart = "start";
internal const string CSurname = "surname";
internal const string CSystemManaged = "system_managed";
/// <summary>
/// Key of the discriminator field in tagged JSON objects: the three action-array builders write
/// each action under it, and FormatWithJson reads the error tag from it.
/// </summary>
internal const string CTag = ".tag";
internal const string CTargetIsIndirectMember = "target_is_indirect_member";
internal const string CTargetIsOwner = "target_is_owner";
internal const string CTargetIsSelf = "target_is_self";
internal const string CTargetNotActive = "target_not_active";
internal const string CTeam = "team";
internal const string CTeamInfo = "team_info";
internal const string CTeamMemberId = "team_member_id";
internal const string CTeamMemberInfo = "team_member_info";
internal const string CTeamOnly = "team_only";
internal const string CTextPlain = "text/plain";
internal const string CTimeInvited = "time_invited";
internal const string CTimeTaken = "time_taken";
internal const string CToDropboxID = "to_dropbox_id";
internal const string CToPath = "to_path";
internal const string CTraverseOnly = "traverse_only";
internal const string CUnmount = "unmount";
internal const string CUnshare = "unshare";
internal const string CUpdate = "update";
internal const string CUserManaged = "user_managed";
internal const string CUserNotAllowedByOwner = "user_not_allowed_by_owner";
internal const string CUserNotSameTeamAsOwner = "user_not_same_team_as_owner";
internal const string CURL = "url";
internal const string CUsed = "used";
internal const string CUser = "user";
internal const string CUserMessage = "user_message";
internal const string CUsers = "users";
internal const string CValue = "value";
internal const string CViewer = "viewer";
internal const string CViewerNoComment = "viewer_no_comment";
/// <summary>
/// Thumbnail size strings written by ImageSizeToStr, each of the form
/// w&lt;width&gt;h&lt;height&gt;.
/// </summary>
internal const string CW32H32 = "w32h32";
internal const string CW64H64 = "w64h64";
internal const string CW128H128 = "w128h128";
internal const string CW640H480 = "w640h480";
internal const string CW1024H768 = "w1024h768";
internal const string CWidth = "width";

/// <summary>
/// Maps an account type string to the enumeration, and any string other than the three listed gives
/// datUnknown. This parser and the next three pass true as the third argument of StringEquals,
/// which the later parsers leave out, so the two groups may match strings by different rules.
/// </summary>
internal static TSBDropboxAccountType StrToAccountType(string Value) {
  TSBDropboxAccountType result;
  
  if (StringEquals(Value, CBasic, true)) {
    result = TSBDropboxAccountType.datBasic;
  } else if (StringEquals(Value, CPro, true)) {
    result = TSBDropboxAccountType.datPro;
  } else if (StringEquals(Value, CBusiness, true)) {
    result = TSBDropboxAccountType.datBusiness;
  } else
    result = TSBDropboxAccountType.datUnknown;
  return result;
}



/// <summary>
/// Only two join policies are recognized; every other string yields djpUnknown.
/// </summary>
internal static TSBDropboxSharedFolderJoinPolicy StrToSharedFolderJoinPolicy(string Value) {
  TSBDropboxSharedFolderJoinPolicy result;

  if (StringEquals(Value, CFromTeamOnly, true)) {
    result = TSBDropboxSharedFolderJoinPolicy.djpFromTeamOnly;
  } else if (StringEquals(Value, CFromAnyone, true)) {
    result = TSBDropboxSharedFolderJoinPolicy.djpFromAnyone;
  } else
    result = TSBDropboxSharedFolderJoinPolicy.djpUnknown;
  return result;
}


/// <summary>
/// CTeam and CAnyone are also the wire values read by StrToObjectUserPolicy, so both parsers accept
/// the same two strings but return different enumerations.
/// </summary>
internal static TSBDropboxSharedFolderMemberPolicy StrToSharedFolderMemberPolicy(string Value) {
  TSBDropboxSharedFolderMemberPolicy result;

  if (StringEquals(Value, CTeam, true)) {
    result = TSBDropboxSharedFolderMemberPolicy.dmpTeam;
  } else if (StringEquals(Value, CAnyone, true)) {
    result = TSBDropboxSharedFolderMemberPolicy.dmpAnyone;
  } else
    result = TSBDropboxSharedFolderMemberPolicy.dmpUnknown;
  return result;
}


/// <summary>
/// Three distinct strings are checked: "default_public", "default_team_only" and "team_only"; the
/// second maps to dcpDefaultTeampOnly, and anything else gives dcpUnknown.
/// </summary>
internal static TSBDropboxSharedLinkCreatePolicy StrToSharedLinkCreatePolicy(string Value) {
  TSBDropboxSharedLinkCreatePolicy result;

  if (StringEquals(Value, CDefaultPublic, true)) {
    result = TSBDropboxSharedLinkCreatePolicy.dcpDefaultPublic;
  } else if (StringEquals(Value, CDefaultTeamOnly, true)) {
    result = TSBDropboxSharedLinkCreatePolicy.dcpDefaultTeampOnly;
  } else if (StringEquals(Value, CTeamOnly, true)) {
    result = TSBDropboxSharedLinkCreatePolicy.dcpTeamOnly;
  } else
    result = TSBDropboxSharedLinkCreatePolicy.dcpUnknown;
  return result;
}


/// <summary>
/// Writer for the search mode; smDeleted is sent as "deleted_filename", and any value other than
/// the three listed gives an empty string.
/// </summary>
internal static string SearchModeToStr(TSBDropboxSearchMode SearchMode) {
  string result;

  switch (SearchMode) {
    case TSBDropboxSearchMode.smFilename:
      result = CFilename;
      break;

    case TSBDropboxSearchMode.smFilenameAndContent:
      result = CFilenameAndContent;
      break;

    case TSBDropboxSearchMode.smDeleted:
      result = CDeletedFilename;
      break;

    default:
      result = "";
      break;
  }

  return result;
}


/// <summary>
/// Compares against inline literals except for team_only, and SharedObjectVisibilityToStr writes
/// the same literals, so a spelling change must be made in both functions to keep the round trip.
/// Any unmatched string gives sovUnknown.
/// </summary>
internal static TSBDropboxSharedObjectVisibility StrToSharedObjectVisibility(string S) {
  TSBDropboxSharedObjectVisibility result;
  
  if (StringEquals(S, "public")) {
    result = TSBDropboxSharedObjectVisibility.sovPublic;
  } else if (StringEquals(S, CTeamOnly)) {
    result = TSBDropboxSharedObjectVisibility.sovTeamOnly;
  } else if (StringEquals(S, "password")) {
    result = TSBDropboxSharedObjectVisibility.sovPassword;
  } else if (StringEquals(S, "team_and_password")) {
    result = TSBDropboxSharedObjectVisibility.sovTeamAndPassword;
  } else if (StringEquals(S, "shared_folder_only")) {
    result = TSBDropboxSharedObjectVisibility.sovSharedFolderOnly;
  } else
    result = TSBDropboxSharedObjectVisibility.sovUnknown;
  return result;
}


/// <summary>
/// Five failure reasons; "team_only" is shared with the visibility parser through CTeamOnly, and
/// any other string gives afrUnknown.
/// </summary>
internal static TSBDropboxSharedObjectAccessFailureReason StrToObjectAccessFailureReason(string S) {
  TSBDropboxSharedObjectAccessFailureReason result;
  
  if (StringEquals(S, "login_required")) {
    result = TSBDropboxSharedObjectAccessFailureReason.afrLoginRequired;
  } else if (StringEquals(S, "email_verify_required")) {
    result = TSBDropboxSharedObjectAccessFailureReason.afrEmailVerifyRequired;
  } else if (StringEquals(S, "password_required")) {
    result = TSBDropboxSharedObjectAccessFailureReason.afrPasswordRequired;
  } else if (StringEquals(S, CTeamOnly)) {
    result = TSBDropboxSharedObjectAccessFailureReason.afrTeamOnly;
  } else if (StringEquals(S, "owner_only")) {
    result = TSBDropboxSharedObjectAccessFailureReason.afrOwnerOnly;
  } else
    result = TSBDropboxSharedObjectAccessFailureReason.afrUnknown;
  return result;
}


/// <summary>
/// Inverse of SharedFileActionToStr: both use the same six constants, so for each of the six known
/// actions, parsing the written string gives back the same action.
/// </summary>
internal static TSBDropboxSharedFileAction StrToSharedFileAction(string S) {
  TSBDropboxSharedFileAction result;
  
  if (StringEquals(S, CEditContents)) {
    result = TSBDropboxSharedFileAction.sfaEditContents;
  } else if (StringEquals(S, CInviteViewer)) {
    result = TSBDropboxSharedFileAction.sfaInviteViewer;
  } else if (StringEquals(S, CInviteViewerNoComment)) {
    result = TSBDropboxSharedFileAction.sfaInviteViewerNoComment;
  } else if (StringEquals(S, CUnshare)) {
    result = TSBDropboxSharedFileAction.sfaUnshare;
  } else if (StringEquals(S, CRelinquishMembership)) {
    result = TSBDropboxSharedFileAction.sfaRelinquishMembership;
  } else if (StringEquals(S, CCreateLink)) {
    result = TSBDropboxSharedFileAction.sfaCreateLink;
  } else
    result = TSBDropboxSharedFileAction.sfaUnknown;
  return result;
}


/// <summary>
/// sfaUnknown and any value other than the six listed fall to the default branch and become an
/// empty string.
/// </summary>
internal static string SharedFileActionToStr(TSBDropboxSharedFileAction Value) {
  string result;

  switch (Value) {
    case TSBDropboxSharedFileAction.sfaEditContents:
      result = CEditContents;
      break;

    case TSBDropboxSharedFileAction.sfaInviteViewer:
      result = CInviteViewer;
      break;

    case TSBDropboxSharedFileAction.sfaInviteViewerNoComment:
      result = CInviteViewerNoComment;
      break;

    case TSBDropboxSharedFileAction.sfaUnshare:
      result = CUnshare;
      break;

    case TSBDropboxSharedFileAction.sfaRelinquishMembership:
      result = CRelinquishMembership;
      break;

    case TSBDropboxSharedFileAction.sfaCreateLink:
      result = CCreateLink;
      break;

    default:
      result = "";
      break;
  }
  return result;
}


/// <summary>
/// Recognizes ten folder actions. Six of the strings (edit_contents, invite_viewer,
/// invite_viewer_no_comment, unshare, relinquish_membership, create_link) are also file actions;
/// here they map to sda members, while StrToSharedFileAction maps them to sfa members.
/// </summary>
internal static TSBDropboxSharedFolderAction StrToSharedFolderAction(string S) {
  TSBDropboxSharedFolderAction result;
  
  if (StringEquals(S, CChangeOptions)) {
    result = TSBDropboxSharedFolderAction.sdaChangeOptions;
  } else if (StringEquals(S, CEditContents)) {
    result = TSBDropboxSharedFolderAction.sdaEditContents;
  } else if (StringEquals(S, CInviteEditor)) {
    result = TSBDropboxSharedFolderAction.sdaInviteEditor;
  } else if (StringEquals(S, CInviteViewer)) {
    result = TSBDropboxSharedFolderAction.sdaInviteViewer;
  } else if (StringEquals(S, CInviteViewerNoComment)) {
    result = TSBDropboxSharedFolderAction.sdaInviteViewerNoComment;
  } else if (StringEquals(S, CRelinquishMembership)) {
    result = TSBDropboxSharedFolderAction.sdaRelinquishMembership;
  } else if (StringEquals(S, CUnmount)) {
    result = TSBDropboxSharedFolderAction.sdaUnmount;
  } else if (StringEquals(S, CUnshare)) {
    result = TSBDropboxSharedFolderAction.sdaUnshare;
  } else if (StringEquals(S, CLeaveACopy)) {
    result = TSBDropboxSharedFolderAction.sdaLeaveACopy;
  } else if (StringEquals(S, CCreateLink)) {
    result = TSBDropboxSharedFolderAction.sdaCreateLink;
  } else
    result = TSBDropboxSharedFolderAction.sdaUnknown;
  return result;
}


/// <summary>
/// Inverse of StrToSharedFolderAction for the ten known actions; sdaUnknown and other values give
/// an empty string.
/// </summary>
internal static string SharedFolderActionToStr(TSBDropboxSharedFolderAction Value) {
  string result;

  switch (Value) {
    case TSBDropboxSharedFolderAction.sdaChangeOptions:
      result = CChangeOptions;
      break;

    case TSBDropboxSharedFolderAction.sdaEditContents:
      result = CEditContents;
      break;

    case TSBDropboxSharedFolderAction.sdaInviteEditor:
      result = CInviteEditor;
      break;

    case TSBDropboxSharedFolderAction.sdaInviteViewer:
      result = CInviteViewer;
      break;

    case TSBDropboxSharedFolderAction.sdaInviteViewerNoComment:
      result = CInviteViewerNoComment;
      break;

    case TSBDropboxSharedFolderAction.sdaRelinquishMembership:
      result = CRelinquishMembership;
      break;

    case TSBDropboxSharedFolderAction.sdaUnmount:
      result = CUnmount;
      break;

    case TSBDropboxSharedFolderAction.sdaUnshare:
      result = CUnshare;
      break;

    case TSBDropboxSharedFolderAction.sdaLeaveACopy:
      result = CLeaveACopy;
      break;

    case TSBDropboxSharedFolderAction.sdaCreateLink:
      result = CCreateLink;
      break;

    default:
      result = "";
      break;
  }
  return result;
}


/// <summary>
/// Writer for member actions; CLeaveACopy is shared with the folder actions, and StrToUserAction
/// further down reads the same six strings back.
/// </summary>
internal static string UserActionToStr(TSBDropboxUserAction Value) {
  string result;

  switch (Value) {
    case TSBDropboxUserAction.uaLeaveACopy:
      result = CLeaveACopy;
      break;

    case TSBDropboxUserAction.uaMakeEditor:
      result = CMakeEditor;
      break;

    case TSBDropboxUserAction.uaMakeOwner:
      result = CMakeOwner;
      break;

    case TSBDropboxUserAction.uaMakeViewer:
      result = CMakeViewer;
      break;

    case TSBDropboxUserAction.uaMakeViewerNoComment:
      result = CMakeViewerNoComment;
      break;

    case TSBDropboxUserAction.uaRemove:
      result = CRemove;
      break;

    default:
      result = "";
      break;
  }
  return result;
}


/// <summary>
/// Unlike the other writers, the default branch returns the 64x64 size string instead of an empty
/// string, so a value not listed still yields a non-empty size string.
/// </summary>
internal static string ImageSizeToStr(TSBDropboxImageSize ImageSize) {
  string result;

  switch (ImageSize) {
    case TSBDropboxImageSize.isW32H32:
      result = CW32H32;
      break;

    case TSBDropboxImageSize.isW64H64:
      result = CW64H64;
      break;

    case TSBDropboxImageSize.isW128H128:
      result = CW128H128;
      break;

    case TSBDropboxImageSize.isW640H480:
      result = CW640H480;
      break;

    case TSBDropboxImageSize.isW1024H768:
      result = CW1024H768;
      break;

    default:
      result = CW64H64;
      break;
  }

  return result;
}


/// <summary>
/// Two filters written as inline literals; any other value gives an empty string.
/// </summary>
internal static string DocumentFilterToStr(TSBDropboxDocumentFilter FilterBy) {
  string result;

  switch (FilterBy) {
    case TSBDropboxDocumentFilter.dfAccessed:
      result = "docs_accessed";
      break;

    case TSBDropboxDocumentFilter.dfCreated:
      result = "docs_created";
      break;

    default:
      result = "";
      break;
  }
  return result;
}


/// <summary>
/// Three sort keys written as inline literals; any other value gives an empty string.
/// </summary>
internal static string DocumentSortModeToStr(TSBDropboxDocumentSortMode SortBy) {
  string result;

  switch (SortBy) {
    case TSBDropboxDocumentSortMode.soAccessed:
      result = "accessed";
      break;

    case TSBDropboxDocumentSortMode.soModified:
      result = "modified";
      break;

    case TSBDropboxDocumentSortMode.soCreated:
      result = "created";
      break;

    default:
      result = "";
      break;
  }
  return result;
}


/// <summary>
/// Two sort directions written as inline literals; any other value gives an empty string.
/// </summary>
internal static string DocumentSortOrderToStr(TSBDropboxDocumentSortOrder SortOrder) {
  string result;

  switch (SortOrder) {
    case TSBDropboxDocumentSortOrder.soAscending:
      result = "ascending";
      break;

    case TSBDropboxDocumentSortOrder.soDescending:
      result = "descending";
      break;

    default:
      result = "";
      break;
  }
  return result;
}



/// <summary>
/// This writer and StrToObjectAccessLevel below use the same four constants, so the four known
/// levels round-trip. alUnknown is written as an empty string, and an unmatched string is parsed as
/// alUnknown.
/// </summary>
internal static string ObjectAccessLevelToStr(TSBDropboxObjectAccessLevel AccessLevel) {
  string result;

  switch (AccessLevel) {
    case TSBDropboxObjectAccessLevel.alOwner:
      result = COwner;
      break;

    case TSBDropboxObjectAccessLevel.alEditor:
      result = CEditor;
      break;

    case TSBDropboxObjectAccessLevel.alViewer:
      result = CViewer;
      break;

    case TSBDropboxObjectAccessLevel.alViewerNoComment:
      result = CViewerNoComment;
      break;

    default:
      result = "";
      break;
  }
  return result;
}


internal static TSBDropboxObjectAccessLevel StrToObjectAccessLevel(string S) {
  TSBDropboxObjectAccessLevel result;
  
  if (StringEquals(S, COwner)) {
    result = TSBDropboxObjectAccessLevel.alOwner;
  } else if (StringEquals(S, CEditor)) {
    result = TSBDropboxObjectAccessLevel.alEditor;
  } else if (StringEquals(S, CViewer)) {
    result = TSBDropboxObjectAccessLevel.alViewer;
  } else if (StringEquals(S, CViewerNoComment)) {
    result = TSBDropboxObjectAccessLevel.alViewerNoComment;
  } else
    result = TSBDropboxObjectAccessLevel.alUnknown;
  return result;
}



/// <summary>
/// Uses the same strings as the shared folder member policy parser (CTeam, CAnyone), here for the
/// object user policy enumeration; other values give an empty string.
/// </summary>
internal static string ObjectUserPolicyToStr(TSBDropboxObjectUserPolicy UserPolicy) {
  string result;

  switch (UserPolicy) {
    case TSBDropboxObjectUserPolicy.oupTeam:
      result = CTeam;
      break;

    case TSBDropboxObjectUserPolicy.oupAnyone:
      result = CAnyone;
      break;

    default:
      result = "";
      break;
  }
  return result;
}


/// <summary>
/// Reverse of ObjectUserPolicyToStr; an unmatched string gives oupUnknown.
/// </summary>
internal static TSBDropboxObjectUserPolicy StrToObjectUserPolicy(string S) {
  TSBDropboxObjectUserPolicy result;
  
  if (StringEquals(S, CTeam)) {
    result = TSBDropboxObjectUserPolicy.oupTeam;
  } else if (StringEquals(S, CAnyone)) {
    result = TSBDropboxObjectUserPolicy.oupAnyone;
  } else
    result = TSBDropboxObjectUserPolicy.oupUnknown;
  return result;
}


/// <summary>
/// COwner is also the access level string for alOwner; the two enumerations share it but have
/// separate parsers, so the caller's choice of parser decides which meaning applies.
/// </summary>
internal static string ACLUpdatePolicyToStr(TSBDropboxACLUpdatePolicy UpdPolicy) {
  string result;

  switch (UpdPolicy) {
    case TSBDropboxACLUpdatePolicy.aupOwner:
      result = COwner;
      break;

    case TSBDropboxACLUpdatePolicy.aupEditors:
      result = CEditors;
      break;

    default:
      result = "";
      break;
  }
  return result;
}


/// <summary>
/// Reverse of ACLUpdatePolicyToStr; only "owner" and "editors" are recognized, and any other string
/// gives aupUnknown.
/// </summary>
internal static TSBDropboxACLUpdatePolicy StrToACLUpdatePolicy(string S) {
  TSBDropboxACLUpdatePolicy result;
  
  if (StringEquals(S, COwner)) {
    result = TSBDropboxACLUpdatePolicy.aupOwner;
  } else if (StringEquals(S, CEditors)) {
    result = TSBDropboxACLUpdatePolicy.aupEditors;
  } else
    result = TSBDropboxACLUpdatePolicy.aupUnknown;
  return result;
}


/// <summary>
/// slpUsers is written as "members" (CMembers), not as "users", and StrToSharedLinkPolicy reads
/// "members" back as slpUsers.
/// </summary>
internal static string SharedLinkPolicyToStr(TSBDropboxSharedLinkPolicy LinkPolicy) {
  string result;

  switch (LinkPolicy) {
    case TSBDropboxSharedLinkPolicy.slpAnyone:
      result = CAnyone;
      break;

    case TSBDropboxSharedLinkPolicy.slpUsers:
      result = CMembers;
      break;

    default:
      result = "";
      break;
  }
  return result;
}


internal static TSBDropboxSharedLinkPolicy StrToSharedLinkPolicy(string S) {
  TSBDropboxSharedLinkPolicy result;
  
  if (StringEquals(S, CAnyone)) {
    result = TSBDropboxSharedLinkPolicy.slpAnyone;
  } else if (StringEquals(S, CMembers)) {
    result = TSBDropboxSharedLinkPolicy.slpUsers;
  } else
    result = TSBDropboxSharedLinkPolicy.slpUnknown;
  return result;
}


/// <summary>
/// Inverse of StrToSharedObjectVisibility over the five listed values; sovUnknown and any other
/// value give an empty string.
/// </summary>
internal static string SharedObjectVisibilityToStr(TSBDropboxSharedObjectVisibility Visibility) {
  string result;

  switch (Visibility) {
    case TSBDropboxSharedObjectVisibility.sovPublic:
      result = "public";
      break;

    case TSBDropboxSharedObjectVisibility.sovTeamOnly:
      result = CTeamOnly;
      break;

    case TSBDropboxSharedObjectVisibility.sovPassword:
      result = "password";
      break;

    case TSBDropboxSharedObjectVisibility.sovTeamAndPassword:
      result = "team_and_password";
      break;

    case TSBDropboxSharedObjectVisibility.sovSharedFolderOnly:
      result = "shared_folder_only";
      break;

    default:
      result = "";
      break;
  }
  return result;
}



/// <summary>
/// Inverse of UserActionToStr over its six known actions; any other string gives uaUnknown.
/// </summary>
internal static TSBDropboxUserAction StrToUserAction(string S) {
  TSBDropboxUserAction result;
  
  if (StringEquals(S, CLeaveACopy)) {
    result = TSBDropboxUserAction.uaLeaveACopy;
  } else if (StringEquals(S, CMakeEditor)) {
    result = TSBDropboxUserAction.uaMakeEditor;
  } else if (StringEquals(S, CMakeOwner)) {
    result = TSBDropboxUserAction.uaMakeOwner;
  } else if (StringEquals(S, CMakeViewer)) {
    result = TSBDropboxUserAction.uaMakeViewer;
  } else if (StringEquals(S, CMakeViewerNoComment)) {
    result = TSBDropboxUserAction.uaMakeViewerNoComment;
  } else if (StringEquals(S, CRemove)) {
    result = TSBDropboxUserAction.uaRemove;
  } else
    result = TSBDropboxUserAction.uaUnknown;
  return result;
}



/// <summary>
/// Three management types; CUserManaged is also read by StrToGroupType as gtUserManaged.
/// </summary>
internal static TSBDropboxGroupManagementType StrToGroupManagementType(string S) {
  TSBDropboxGroupManagementType result;
  
  if (StringEquals(S, CUserManaged)) {
    result = TSBDropboxGroupManagementType.gmtUserManaged;
  } else if (StringEquals(S, CCompanyManaged)) {
    result = TSBDropboxGroupManagementType.gmtCompanyManaged;
  } else if (StringEquals(S, CSystemManaged)) {
    result = TSBDropboxGroupManagementType.gmtSystemManaged;
  } else
    result = TSBDropboxGroupManagementType.gmtUnknown;
  return result;
}


/// <summary>
/// Only two group types are recognized, so "company_managed", which the previous parser accepts,
/// gives gtUnknown here.
/// </summary>
internal static TSBDropboxGroupType StrToGroupType(string S) {
  TSBDropboxGroupType result;
  
  if (StringEquals(S, CTeam)) {
    result = TSBDropboxGroupType.gtTeam;
  } else if (StringEquals(S, CUserManaged)) {
    result = TSBDropboxGroupType.gtUserManaged;
  } else
    result = TSBDropboxGroupType.gtUnknown;
  return result;
}


/// <summary>
/// Builds one JSON object per action found in the set, each holding only the tag key with the
/// action string. Entries follow the fixed order of the checks below, not any order inside the set,
/// and each action appears at most once; an empty set gives an empty array. Example: a set with
/// sfaUnshare and sfaEditContents yields an array whose first object is tagged edit_contents and
/// whose second is tagged unshare.
/// </summary>
internal static TElJsonArray SharedFileActionsToJsonArray(TElSet Actions) {
  TElJsonArray result = new TElJsonArray();
  
  if (TElSet.op_In(TSBDropboxSharedFileAction.sfaEditContents, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFileActionToStr(TSBDropboxSharedFileAction.sfaEditContents));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFileAction.sfaInviteViewer, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFileActionToStr(TSBDropboxSharedFileAction.sfaInviteViewer));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFileAction.sfaInviteViewerNoComment, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFileActionToStr(TSBDropboxSharedFileAction.sfaInviteViewerNoComment));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFileAction.sfaUnshare, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFileActionToStr(TSBDropboxSharedFileAction.sfaUnshare));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFileAction.sfaRelinquishMembership, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFileActionToStr(TSBDropboxSharedFileAction.sfaRelinquishMembership));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFileAction.sfaCreateLink, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFileActionToStr(TSBDropboxSharedFileAction.sfaCreateLink));
    result.Append(Item);
  }
  
  return result;
}

/// <summary>
/// Same scheme as the file version over the ten folder actions; the array order is the order of the
/// checks, from change_options to create_link, and sdaUnknown never produces an entry because no
/// check tests for it.
/// </summary>
internal static TElJsonArray SharedFolderActionsToJsonArray(TElSet Actions) {
  TElJsonArray result = new TElJsonArray();
  
  if (TElSet.op_In(TSBDropboxSharedFolderAction.sdaChangeOptions, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFolderActionToStr(TSBDropboxSharedFolderAction.sdaChangeOptions));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFolderAction.sdaEditContents, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFolderActionToStr(TSBDropboxSharedFolderAction.sdaEditContents));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFolderAction.sdaInviteEditor, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFolderActionToStr(TSBDropboxSharedFolderAction.sdaInviteEditor));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFolderAction.sdaInviteViewer, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFolderActionToStr(TSBDropboxSharedFolderAction.sdaInviteViewer));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFolderAction.sdaInviteViewerNoComment, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFolderActionToStr(TSBDropboxSharedFolderAction.sdaInviteViewerNoComment));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFolderAction.sdaRelinquishMembership, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFolderActionToStr(TSBDropboxSharedFolderAction.sdaRelinquishMembership));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFolderAction.sdaUnmount, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFolderActionToStr(TSBDropboxSharedFolderAction.sdaUnmount));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFolderAction.sdaUnshare, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFolderActionToStr(TSBDropboxSharedFolderAction.sdaUnshare));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFolderAction.sdaLeaveACopy, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFolderActionToStr(TSBDropboxSharedFolderAction.sdaLeaveACopy));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxSharedFolderAction.sdaCreateLink, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, SharedFolderActionToStr(TSBDropboxSharedFolderAction.sdaCreateLink));
    result.Append(Item);
  }
  
  return result;
}

/// <summary>
/// Same scheme for the six member actions; uaUnknown is never written because no check tests for
/// it, and a set holding only unknown values gives an empty array.
/// </summary>
internal static TElJsonArray UserActionsToJsonArray(TElSet Actions) {
  TElJsonArray result = new TElJsonArray();
  
  if (TElSet.op_In(TSBDropboxUserAction.uaLeaveACopy, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, UserActionToStr(TSBDropboxUserAction.uaLeaveACopy));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxUserAction.uaMakeEditor, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, UserActionToStr(TSBDropboxUserAction.uaMakeEditor));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxUserAction.uaMakeOwner, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, UserActionToStr(TSBDropboxUserAction.uaMakeOwner));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxUserAction.uaMakeViewer, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, UserActionToStr(TSBDropboxUserAction.uaMakeViewer));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxUserAction.uaMakeViewerNoComment, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, UserActionToStr(TSBDropboxUserAction.uaMakeViewerNoComment));
    result.Append(Item);
  }
  
  if (TElSet.op_In(TSBDropboxUserAction.uaRemove, Actions)) {
    TElJsonObject Item = new TElJsonObject();
    Item.SetStringValue(CTag, UserActionToStr(TSBDropboxUserAction.uaRemove));
    result.Append(Item);
  }
  
  return result;
}

/// <summary>
/// Maps seven permission denied labels to the enumeration; any other label gives pdrUnknown.
/// </summary>
internal static TSBDropboxPermissionDeniedReason ParsePermissionDeniedReasonLabel(string S) {
  TSBDropboxPermissionDeniedReason result;
  
  if (StringEquals(S, CUserNotSameTeamAsOwner)) {
    result = TSBDropboxPermissionDeniedReason.pdrUserNotSameTeamAsOwner;
  } else if (StringEquals(S, CUserNotAllowedByOwner)) {
    result = TSBDropboxPermissionDeniedReason.pdrUserNotAllowedByOwner;
  } else if (StringEquals(S, CTargetIsIndirectMember)) {
    result = TSBDropboxPermissionDeniedReason.pdrTargetIsIndirectMember;
  } else if (StringEquals(S, CTargetIsOwner)) {
    result = TSBDropboxPermissionDeniedReason.pdrTargetIsOwner;
  } else if (StringEquals(S, CTargetIsSelf)) {
    result = TSBDropboxPermissionDeniedReason.pdrTargetIsSelf;
  } else if (StringEquals(S, CTargetNotActive)) {
    result = TSBDropboxPermissionDeniedReason.pdrTargetNotActive;
  } else if (StringEquals(S, CFolderIsLimitedTeamFolder)) {
    result = TSBDropboxPermissionDeniedReason.pdrFolderIsLimitedTeamFolder;
  } else
    result = TSBDropboxPermissionDeniedReason.pdrUnknown;
  return result;
}


/// <summary>
/// Fills the HTTP-only template. Example: status 404 with message "Not Found" gives: Dropbox server
/// reports the following error: 404 "Not Found".
/// </summary>
internal static string FormatWithHttp(int AHttpStatus, string AHttpMessage) {
  return String.Format(SServerHttpErrorTemplate, new Object[]{AHttpStatus, AHttpMessage});
}


/// <summary>
/// Builds the detailed message from a parsed JSON error body, and returns the HTTP-only form when
/// no body entity is passed.
/// </summary>
internal static string FormatWithJson(int HttpStatus, string HttpMessage, TElJsonEntity ErrorData) {
  string result;

  if (ErrorData == null)
  {
    result = FormatWithHttp(HttpStatus, HttpMessage);
  }
  else
  {
    // Starting with empty strings means that missing fields, or a body that is not a JSON object,
    // still produce the full template with blank tag, summary and details parts.
    string ErrorTag = EmptyString;
    string ErrorSummary = EmptyString;
    string ErrorUserMessage = EmptyString;
    // Only an object carries these fields; an array or other entity skips the lookups and is
    // formatted with the three empty strings.
    if (ErrorData is TElJsonObject) 
    {
      ErrorSummary = (ErrorData as TElJsonObject).GetStringValue(CErrorSummary, EmptyString);
      ErrorUserMessage = (ErrorData as TElJsonObject).GetStringValue(CUserMessage, EmptyString);
      // The tag sits one level down, inside the object under the error key; when that object is
      // absent, the tag stays empty.
      TElJsonObject Obj = (ErrorData as TElJsonObject).GetObjectIfExists(CError);
      if (Obj != null)
        ErrorTag = Obj.GetStringValue(CTag);
    }

    // Example: status 409, message "Conflict", an error object tagged "path" and the summary
    // "path/not_found/" give the quoted status line, then "Error code: path", "Summary:
    // path/not_found/" and "Details: " with nothing after it when the body has no user message.
    result = String.Format(SServerJsonErrorTemplate, new Object[]{HttpStatus, HttpMessage, ErrorTag, ErrorSummary, 
        ErrorUserMessage});
  }

  return result;
}

/// <summary>
/// Uses the text template only when the response text is not empty; otherwise it returns the
/// HTTP-only message, so no empty line is appended.
/// </summary>
internal static string FormatWithText(int HttpStatus, string HttpMessage, string ErrorText) {
  string result;

  if (StringIsEmpty(ErrorText))
    result = FormatWithHttp(HttpStatus, HttpMessage);
  else
    result = String.Format(SServerTextErrorTemplate, new Object[]{HttpStatus, HttpMessage, ErrorText});
    
  return result;
}

}

#pragma warning restore 1591

}
