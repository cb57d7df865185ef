/*
 * Holds the shared constants and small helpers for a OneDrive data storage component. These
 * include user-facing error texts (some are format templates), OAuth scope lists and login
 * endpoints, and BITS header lines for chunked uploads. It also has base URLs and paths for the
 * apis.live.net v5.0 REST interface and the JSON field names read from or written to server
 * objects. Three static helpers cover parsing server date strings, naming an object's runtime type
 * with a placeholder for null, and deciding whether list parameters target a real folder. Unit
 * derives from __Global and adds nothing, so every member is reachable through either class name.
 */
using System;

using SecureBlackbox;

namespace SBOneDriveDataStorageV1
{
    /// <summary>
    /// Static container only; it has no instance state, and all members are internal constants or
    /// internal static methods.
    /// </summary>
    public class __Global
    {

        internal const string SHTTPClientNotFound = "The property TElOneDriveDataStorageV1.HTTPClient does not point to a transport component";

        internal const string SAuthorizationNotStarted = "Authorization not started; call StartAuthorization() method first";

        internal const string SEmptyAuthorizationCode = "Authorization code could not be empty";

        internal const string SAuthorizationFailed = "Authorization failed";

        internal const string SInvalidObjectId = "No object ID specified";

        internal const string SEmptyServerResponse = "Empty server response";

        internal const string SInvalidServerResponse = "Invalid server response";

        internal const string SServerErrorNoCode = "<no code>";

        internal const string SServerErrorNoDesc = "<no description>";

        internal const string SCommentsNotEnabled = "Comments are not allowed for non-shared objects";

        internal const string STagsNotEnabled = "Comments are not allowed for this object";

        internal const string SInvalidOperationParameter = "Invalid operation parameter specified";

        internal const string SOperationInterruptedByUser = "Operation interrupted by user";

        internal const string SOneDriveDataStorageNotFound = "OneDrive data storage not found";

        internal const string SUnsupportedOperation = "OneDrive data storage does not support this operation";

        internal const string SInvalidOperation = "Invalid operation; this operation must not be executed";

        internal const string SFailedOpenSession = "Failed to open BITS session";

        internal const string SFailedCloseSession = "Failed to close BITS session";

        internal const string SFailedChunkUpload = "Failed to upload chunk";

        internal const string SChunkedNotSupportedForProtected = "Cannot write protected objects in chunked mode.";

        internal const string SEmpty = "NULL";

        /// <summary>
        /// Format template where {0} takes the HTTP status and {1} the message text.
        /// </summary>
        internal const string SHttpRequestFailed = "HTTP request to OneDriver server failed. Status: {0}. Message: {1}.";

        /// <summary>
        /// Format template that puts the code and description on their own lines, separated by CR
        /// LF pairs.
        /// </summary>
        internal const string SServerErrorTemplate = "OneDrive server reports the following error." + "\r\n" + "Code: {0}" + "\r\n" + "Description: {1}";

        /// <summary>
        /// Both placeholders take type names; GetObjectClassName below produces such text,
        /// including NULL when no object is given.
        /// </summary>
        internal const string SInvalidObjectType = "Invalid data object created for type \"{0}\"; expected \"{1}\"";

        /// <summary>
        /// {0} takes the moment the access token expired; the next template uses the same
        /// placeholder.
        /// </summary>
        internal const string SAccessTokenExpiredNoRefresh = "Access token has expired at {0} but no required refresh token available to renew it";

        internal const string SAccessTokenExpiredRefreshFailed = "Access token has expired at {0} but token refreshing process failed";

        /// <summary>
        /// Its placeholders are %s, not the indexed {0} form the other templates here use.
        /// </summary>
        internal const string SCannotAssign = "Cannot assign a \"%s\" to a \"%s\"";

        /// <summary>
        /// Space-separated scope list; it differs from the read-only list below only in
        /// wl.skydrive_update taking the place of wl.skydrive.
        /// </summary>
        internal const string OneDriveFullAccess = "wl.offline_access wl.skydrive_update wl.contacts_skydrive wl.contacts_photos";

        internal const string OneDriveReadOnly = "wl.offline_access wl.skydrive wl.contacts_skydrive wl.contacts_photos";

        /// <summary>
        /// Three indexed placeholders; the root variant below also has three but puts a literal 0x
        /// before the second one.
        /// </summary>
        internal const string OneDriveChunkUploadFolderUrl = "https://cid-{0}.users.storage.live.com/items/{1}/{2}";

        internal const string OneDriveChunkUploadRootUrl = "https://cid-{0}.users.storage.live.com/users/0x{1}/LiveFolders/{2}";

        internal const string OneDriveAuthURL = "https://login.live.com/oauth20_authorize.srf";

        internal const string OneDriveTokenURL = "https://login.live.com/oauth20_token.srf";

        internal const string OneDriveOldRedirectURL = "https://login.live.com/oauth20_desktop.srf";

        /// <summary>
        /// The standard OAuth out-of-band redirect value used by installed applications that have
        /// no web redirect endpoint.
        /// </summary>
        internal const string OneDriveNewRedirectURL = "urn:ietf:wg:oauth:2.0:oob";

        /// <summary>
        /// Each BITS constant from here on is a complete "Name: value" header line, except the two
        /// bare header names further down.
        /// </summary>
        internal const string OneDriveBitsHeader = "X-Http-Method-Override: BITS_POST";

        internal const string OneDriveCreateSessionHeader = "BITS-Packet-Type: Create-Session";

        internal const string OneDriveSupportedProtocolHeader = ("BITS-Supported-Protocols: {7df0354d-249b-430f-820d-3d2a9bef4931}");

        /// <summary>
        /// Bare header names with no colon or value, unlike the full header lines around them.
        /// </summary>
        internal const string OneDriveBitsSessionID = "BITS-Session-Id";

        internal const string OneDriveBitsFileID = "X-Resource-Id";

        internal const string OneDriveBitsFragmentHeader = "BITS-Packet-Type: Fragment";

        internal const string OneDriveBitsCloseHeader = "BITS-Packet-Type: Close-Session";

        internal const string OneDriveBitsCancelHeader = "BITS-Packet-Type: Cancel-Session";

        internal const string OneDriveHost = "apis.live.net";

        internal const string OneDriveRootURL = "https://apis.live.net/v5.0";

        internal const string OneDriveRootPath = "/me/skydrive";

        /// <summary>
        /// Equals OneDriveRootURL followed by OneDriveRootPath; the shared, recent and search URLs
        /// below extend this same string.
        /// </summary>
        internal const string OneDriveURL = "https://apis.live.net/v5.0/me/skydrive";

        internal const string OneDriveFilesPath = "/files";

        internal const string OneDriveSharedURL = "https://apis.live.net/v5.0/me/skydrive/shared";

        internal const string OneDriveRecentURL = "https://apis.live.net/v5.0/me/skydrive/recent_docs";

        internal const string OneDriveCommentsPath = "/comments";

        internal const string OneDriveTagsPath = "/tags";

        internal const string OneDriveQuotaPath = "/quota";

        internal const string OneDriveContentPath = "/content";

        /// <summary>
        /// Comma-separated list of two container kinds inside one string.
        /// </summary>
        internal const string OneDriveFilterContainers = "folders,albums";

        internal const string OneDriveMePath = "/me";

        internal const string OneDriveSearchURL = "https://apis.live.net/v5.0/me/skydrive/search";

        internal const string CJsonMimeType = "application/json";

        /// <summary>
        /// The C-prefixed strings from here to CWidth are lower-case JSON field names, with
        /// underscores between words.
        /// </summary>
        internal const string CAccess = "access";

        internal const string CAlbum = "album";

        internal const string CAlbumArtist = "album_artist";

        internal const string CAltitude = "altitude";

        internal const string CArtist = "artist";

        internal const string CAudio = "audio";

        internal const string CAvailable = "available";

        internal const string CBitrate = "bitrate";

        /// <summary>
        /// The constant name says Maker but the field text is camera_make.
        /// </summary>
        internal const string CCameraMaker = "camera_make";

        internal const string CCameraModel = "camera_model";

        internal const string CClientUpdatedTime = "client_updated_time";

        internal const string CCode = "code";

        internal const string CCommentsCount = "comments_count";

        internal const string CCommentsEnabled = "comments_enabled";

        internal const string CCount = "count";

        internal const string CCreatedTime = "created_time";

        internal const string CData = "data";

        internal const string CDescription = "description";

        internal const string CDestination = "destination";

        internal const string CDuration = "duration";

        internal const string CError = "error";

        internal const string CExposureDenominator = "exposure_denominator";

        internal const string CExposureNumerator = "exposure_numerator";

        internal const string CFile = "file";

        internal const string CFirstName = "first_name";

        internal const string CFocalLength = "focal_length";

        internal const string CFocalRatio = "focal_ratio";

        internal const string CFolder = "folder";

        internal const string CFrom = "from";

        internal const string CFull = "full";

        internal const string CGender = "gender";

        internal const string CGenre = "genre";

        internal const string CHeight = "height";

        internal const string CId = "id";

        internal const string CImages = "images";

        internal const string CIsEmbeddable = "is_embeddable";

        internal const string CLastName = "last_name";

        internal const string CLatitude = "latitude";

        internal const string CLink = "link";

        internal const string CLocale = "locale";

        internal const string CLocation = "location";

        internal const string CLongitude = "longitude";

        internal const string CMessage = "message";

        internal const string CName = "name";

        internal const string CNext = "next";

        internal const string CNormal = "normal";

        internal const string CNotebook = "notebook";

        internal const string CPaging = "paging";

        internal const string CParentId = "parent_id";

        internal const string CPhoto = "photo";

        internal const string CPicture = "picture";

        internal const string CQuota = "quota";

        internal const string COverwrite = "overwrite";

        internal const string CSharedWith = "shared_with";

        internal const string CSize = "size";

        internal const string CSource = "source";

        internal const string CSuppressRedirects = "suppress_redirects";

        internal const string CTagsCount = "tags_count";

        internal const string CTagsEnabled = "tags_enabled";

        internal const string CThumbnail = "thumbnail";

        internal const string CTitle = "title";

        internal const string CType = "type";

        internal const string CUpdatedTime = "updated_time";

        internal const string CUploadLocation = "upload_location";

        internal const string CUser = "user";

        internal const string CVideo = "video";

        internal const string CWhenTaken = "when_taken";

        internal const string CWidth = "width";

        /// <summary>
        /// Single characters rather than strings, unlike every other constant in this class.
        /// </summary>
        internal const char CX = 'x';
        internal const char CY = 'y';

        /// <summary>
        /// Returns true and the parsed value when S parses. For empty input, or a parse error the
        /// default handler chooses not to rethrow, it returns false with EmptyDateTime in DT. DT is
        /// assigned on every path, as an out parameter requires.
        /// </summary>
        internal static bool TryOneDriveStrToDateTime(string S, out DateTime DT)
        {
            bool Result;
            // Empty input returns before the parser runs, so it never reaches the exception path.
            if (SBStrUtils.__Global.StringIsEmpty(S))
            {
                DT = SBUtils.__Global.EmptyDateTime();
                Result = false;
                return Result;
            }

            try
            {
                // The library's ISO 8601 conversion; any exception it raises is handled below.
                DT = SBUtils.__Global.ISO8601TimeToDateTime(S);
                Result = true;
            }
            catch (Exception E)
            {
                // A true result from DefaultExceptionHandler rethrows with the original stack
                // trace kept; otherwise the failure turns into a false result.
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;

                DT = SBUtils.__Global.EmptyDateTime();
                Result = false;
            }

            return Result;
        }

        /// <summary>
        /// Returns the runtime type's full name including namespace, for example System.String for
        /// a string argument, or the SEmpty text NULL when Obj is null.
        /// </summary>
        internal static string GetObjectClassName(object Obj)
        {
            string Result;
            if (Obj == null)
            {
                Result = SEmpty;
            }
            else
            {
                Result = Obj.GetType().FullName;
            }

            return Result;
        }

        /// <summary>
        /// Decides from the list parameters whether the listing targets a real folder; a null
        /// Params counts as true.
        /// </summary>
        internal static bool IsRealFolder(TElOneDriveListParams Params)
        {
            // Tracing the nested conditionals: null gives true. With owAll the inner test is true,
            // so the result is true. With owShared the inner test compares equal, so true. With
            // owRoot the inner test is false, and the final Where == owRoot comparison gives true.
            // Any other Where value gives false.
            return Params != null ? 
                        (Params.Where != TElOneDriveListObjectsWhere.owAll ? 
                            Params.Where == TElOneDriveListObjectsWhere.owShared : 
                            true) ? 
                                true : 
                            Params.Where == TElOneDriveListObjectsWhere.owRoot : 
                        true ;
        }
    }

    /// <summary>
    /// Empty subclass; it only exposes the inherited __Global members under the name Unit.
    /// </summary>
    public class Unit : __Global
    {
    }
}
