/*
 * Gathers the string constants and two small helpers shared by the storage component: error
 * message texts, permission scope lists, the service host, base URLs and path fragments, and JSON
 * property names. The full URL constants repeat the root URL followed by path fragments, so all of
 * them must change together if the root ever changes. The date helper turns a service timestamp
 * into a DateTime without throwing. The folder check tells whether listing parameters point at one
 * of three places that count as real folders.
 */
using System;
using System.Security;
using SBConstants;
using SBStrUtils;
using SBUtils;
using SBX509;
using SBHTTPSClient;
using SBWinCertStorage;
using SBPKCS11;
using SBPKCS11Manager;
using SBSSLCommon;
using SBSSLClient;
using SBXMLDefs;
using SBXMLParser;

namespace SBSkyDriveDataStorage
{
	/// <summary>
	/// Every member is internal, so outside this assembly the class exposes nothing.
	/// </summary>
	public class __Global
	{
		/// <summary>
		/// These messages have no placeholders and read as complete sentences on their own.
		/// </summary>
		internal const string SHTTPClientNotFound = @"The property TElSkyDriveDataStorage.HTTPClient does not point to a transport component";
		internal const string SAuthorizationNotStarted = @"Authorization not started; call StartAuthorization() method first";
		internal const string SEmptyAuthorizationCode = @"Authorization code could not be empty";
		internal const string SAuthorizationFailed = @"Authorization failed";
		internal const string SInvalidObjectId = @"No object ID specified";
		internal const string SEmptyServerResponse = @"Empty server response";
		internal const string SInvalidServerResponse = @"Invalid server response";
		internal const string SServerErrorNoCode = @"<no code>";
		internal const string SServerErrorNoDesc = @"<no description>";
		internal const string SCommentsNotEnabled = @"Comments are not allowed for non-shared objects";
		internal const string STagsNotEnabled = @"Tags are not allowed for this object";
		internal const string SInvalidOperationParameter = @"Invalid operation parameter specified";
		internal const string SOperationInterruptedByUser = @"Operation interrupted by user";
		internal const string SSkyDriveDataStorageNotFound = @"SkyDrive data storage not found";
		internal const string SUnsupportedOperation = @"SkyDrive data storage does not support this operation";
		internal const string SInvalidOperation = @"Invalid operation; this operation must not be executed";
		/// <summary>
		/// This template and the next one each take two format arguments: a status and a message
		/// here, a code and a description in the next.
		/// </summary>
		internal const string SHttpRequestFailed = @"HTTP request to SkyDriver server failed. Status: {0}. Message: {1}.";
		/// <summary>
		/// The CRLF breaks put the header, the code and the description on separate lines.
		/// </summary>
		internal const string SServerErrorTemplate = "SkyDrive server reports the following error.\r\nCode: {0}\r\nDescription: {1}";
		/// <summary>
		/// Argument {0} is the type that was created and {1} is the type that was expected.
		/// </summary>
		internal const string SInvalidObjectType = @"Invalid data object created for type ""{0}""; expected ""{1}""";
		/// <summary>
		/// Space-separated scope lists. The full-access list asks for the update scope where the
		/// read-only list asks for the plain read scope; both include offline access and the same
		/// two contact scopes.
		/// </summary>
		internal const string SkyDriveFullAccess = @"wl.offline_access wl.skydrive_update wl.contacts_skydrive wl.contacts_photos";
		internal const string SkyDriveReadOnly = @"wl.offline_access wl.skydrive wl.contacts_skydrive wl.contacts_photos";
		/// <summary>
		/// SkyDriveURL equals SkyDriveRootURL followed by SkyDriveRootPath, and the shared and
		/// recent URLs extend SkyDriveURL, so these values must stay consistent with one another.
		/// </summary>
		internal const string SkyDriveHost = @"apis.live.net";
		internal const string SkyDriveRootURL = @"https://apis.live.net/v5.0";
		internal const string SkyDriveRootPath = @"/me/skydrive";
		internal const string SkyDriveURL = @"https://apis.live.net/v5.0/me/skydrive";
		internal const string SkyDriveFilesPath = @"/files";
		internal const string SkyDriveSharedURL = @"https://apis.live.net/v5.0/me/skydrive/shared";
		internal const string SkyDriveRecentURL = @"https://apis.live.net/v5.0/me/skydrive/recent_docs";
		/// <summary>
		/// Each path fragment starts with a slash, so it can be appended directly to an object URL
		/// without adding a separator.
		/// </summary>
		internal const string SkyDriveCommentsPath = @"/comments";
		internal const string SkyDriveTagsPath = @"/tags";
		internal const string SkyDriveQuotaPath = @"/quota";
		internal const string SkyDriveContentPath = @"/content";
		/// <summary>
		/// Comma-separated type names with no spaces between them.
		/// </summary>
		internal const string SkyDriveFilterContainers = @"folders,albums";
		internal const string SkyDriveMePath = @"/me";
		internal const string CJsonMimeType = @"application/json";
		/// <summary>
		/// JSON property names, written in lower snake case exactly as the keys appear.
		/// </summary>
		internal const string CAccess = @"access";
		internal const string CAlbum = @"album";
		internal const string CAlbumArtist = @"album_artist";
		internal const string CAltitude = @"altitude";
		internal const string CArtist = @"artist";
		internal const string CAudio = @"audio";
		internal const string CAvailable = @"available";
		internal const string CBitrate = @"bitrate";
		internal const string CCameraMaker = @"camera_make";
		internal const string CCameraModel = @"camera_model";
		internal const string CCode = @"code";
		internal const string CCommentsCount = @"comments_count";
		internal const string CCommentsEnabled = @"comments_enabled";
		internal const string CCount = @"count";
		internal const string CCreatedTime = @"created_time";
		internal const string CData = @"data";
		internal const string CDescription = @"description";
		internal const string CDestination = @"destination";
		internal const string CDuration = @"duration";
		internal const string CError = @"error";
		internal const string CExposureDenominator = @"exposure_denominator";
		internal const string CExposureNumerator = @"exposure_numerator";
		internal const string CFile = @"file";
		internal const string CFirstName = @"first_name";
		internal const string CFocalLength = @"focal_length";
		internal const string CFocalRatio = @"focal_ratio";
		internal const string CFolder = @"folder";
		internal const string CFrom = @"from";
		internal const string CFull = @"full";
		internal const string CGender = @"gender";
		internal const string CGenre = @"genre";
		internal const string CHeight = @"height";
		internal const string CId = @"id";
		internal const string CImages = @"images";
		internal const string CIsEmbeddable = @"is_embeddable";
		internal const string CLastName = @"last_name";
		internal const string CLatitude = @"latitude";
		internal const string CLink = @"link";
		internal const string CLocale = @"locale";
		internal const string CLocation = @"location";
		internal const string CLongitude = @"longitude";
		internal const string CMessage = @"message";
		internal const string CName = @"name";
		internal const string CNormal = @"normal";
		internal const string CNotebook = @"notebook";
		internal const string CParentId = @"parent_id";
		internal const string CPhoto = @"photo";
		internal const string CPicture = @"picture";
		internal const string CQuota = @"quota";
		internal const string COverwrite = @"overwrite";
		internal const string CSharedWith = @"shared_with";
		internal const string CSize = @"size";
		internal const string CSource = @"source";
		internal const string CSuppressRedirects = @"suppress_redirects";
		internal const string CTagsCount = @"tags_count";
		internal const string CTagsEnabled = @"tags_enabled";
		internal const string CThumbnail = @"thumbnail";
		internal const string CTitle = @"title";
		internal const string CType = @"type";
		internal const string CUpdatedTime = @"updated_time";
		internal const string CUploadLocation = @"upload_location";
		internal const string CUser = @"user";
		internal const string CVideo = @"video";
		internal const string CWhenTaken = @"when_taken";
		internal const string CWidth = @"width";
		/// <summary>
		/// These are single characters, not strings.
		/// </summary>
		internal const char CX = 'x';
		internal const char CY = 'y';

		/// <summary>
		/// Returns false instead of letting any parse exception escape. On success DT holds the
		/// parsed value; on failure DT holds EmptyDateTime, so the caller always gets a defined
		/// value.
		/// </summary>
		internal static bool TrySkyDriveStrToDateTime(string S, out DateTime DT)
		{
			try
			{
				DT = SBUtils.__Global.ISO8601TimeToDateTime(S);
				return true;
			}
			catch (Exception)
			{
				// An out parameter must be assigned on every path, so the failure path also sets
				// DT.
				DT = SBUtils.__Global.EmptyDateTime();
				return false;
			}
		}

		/// <summary>
		/// Null parameters count as a real folder, so a listing with no parameters gives true.
		/// </summary>
		internal static bool IsRealFolder(TElSkyDriveListParams Params)
		{
			if (Params == null) return true;
			// Where is cast to TElSkyDrivePlace before each comparison. Only the anywhere,
			// my-drive and shared-app-folder places give true; any other Where value gives false.
			return (((TElSkyDrivePlace)(Params.Where) == TElSkyDrivePlace.sdpAnywhere) || ((TElSkyDrivePlace)(Params.Where) == TElSkyDrivePlace.sdpMySkyDrive) || ((TElSkyDrivePlace)(Params.Where) == TElSkyDrivePlace.sdpSharedAppFolder));
		}
	}

	/// <summary>
	/// Unit declares nothing of its own and only inherits the members of __Global.
	/// </summary>
	public class Unit : __Global
	{
	}
}
