/*
 * Wraps the service's sharing, account and storage settings for a Dropbox-backed data storage, and
 * defines the small model objects that sharing and account responses are parsed into. Each List*
 * helper requests one page of up to 100 entries, then keeps calling the matching Continue method
 * with the returned cursor until the server reports no more. Results from every page are appended
 * to the caller's list. The account, team member, permission and membership classes each reset to
 * empty or Unknown values first, then fill themselves from JSON objects. Permission collections
 * own their items and free them on Reset and Destroy.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using SBUtils;
using SBStrUtils;
using SBSharedResource;
using SBDataStorage;
using SBHTTPSClient;
using SBJSON;

using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBDropboxDataStorage.__Global;

namespace SBDropboxDataStorage 
{
	public partial class TElDropboxDataStorage : TElCustomDataStorage
	{
		/// <summary>
		/// Pages through all shared folders, appending each page to List. Cursor and HasMore are
		/// updated by reference after every call, so the loop stops only when the last response
		/// clears HasMore. A call that throws ends the listing, and the entries from earlier pages
		/// stay in List.
		/// </summary>
		public void ListSharedFolders(TElSet Actions, TElDataStorageObjectList List)
		{
			bool HasMore = false;
			string Cursor = null;
			// The first request takes false and the mountable variant takes true; everything else
			// in the two loops is the same.
			SharingListFolders(false, Actions, 100, List, ref Cursor, ref HasMore);
			while (HasMore)
				SharingListFoldersContinue(false, Cursor, List, ref Cursor, ref HasMore);
		}

		public void ListMountableSharedFolders(TElDataStorageObjectList List)
		{
			// An empty action set is passed when the caller does not ask about particular actions.
			ListMountableSharedFolders(new TElSet(new int[] {}), List);
		}

		public void ListMountableSharedFolders(TElSet Actions, TElDataStorageObjectList List)
		{
			bool HasMore = false;
			string Cursor = null;
			// Same paging as ListSharedFolders, but with true as the first argument of both the
			// initial and the continuation calls.
			SharingListFolders(true, Actions, 100, List, ref Cursor, ref HasMore);
			while (HasMore)
				SharingListFoldersContinue(true, Cursor, List, ref Cursor, ref HasMore);
		}

		public void ListSharedFiles(TElDataStorageObjectList List)
		{
			ListSharedFiles(new TElSet(new int[] {}), List);
		}

		public void ListSharedFiles(TElSet Actions, TElDataStorageObjectList List)
		{
			bool HasMore = false;
			string Cursor = null;
			// Received files use their own pair of start and continue calls; page size and cursor
			// handling match the folder listings.
			SharingListReceivedFiles(Actions, 100, List, ref Cursor, ref HasMore);
			while (HasMore)
				SharingListReceivedFilesContinue(Cursor, List, ref Cursor, ref HasMore);
		}
		
		public void TransferSharedFolderOwnership(String SharedFolderID, String DropboxUserID)
		{
			// Passes the shared folder ID and the target user ID straight through; no checks are
			// made here.
			SharingTransferFolder(SharedFolderID, DropboxUserID);
		}

		public void ListSharedFileUsers(String Identifier, bool IncludeInherited, ArrayList List)
		{
			// Delegates with an empty action set, keeping the caller's IncludeInherited choice.
			ListSharedFileUsers(Identifier, new TElSet(new int[] {}), IncludeInherited, List);
		}


		public void ListSharedFileUsers(String Identifier, TElSet Actions, bool IncludeInherited, ArrayList List)
		{
			bool HasMore = false;
			String Cursor = null;
			// IncludeInherited and Actions are sent only on the first request; continuation calls
			// carry just the cursor, so the server has to keep those choices across pages.
			SharingListFileMembers(Identifier, Actions, IncludeInherited, 100, List, ref Cursor, ref HasMore);
			while (HasMore)
				SharingListFileMembersContinue(Cursor, List, ref Cursor, ref HasMore);
		}

		public void ListSharedFolderUsers(String SharedFolderID, TElSet Actions, ArrayList List)
		{
			bool HasMore = false;
			String Cursor = null;

			// Members are appended to a plain ArrayList rather than a storage object list; paging
			// works as in the other listings.
			SharingListFolderMembers(SharedFolderID, Actions, 100, List, ref Cursor, ref HasMore);
			while (HasMore)
				SharingListFolderMembersContinue(Cursor, List, ref Cursor, ref HasMore);
		}

		public void ListSharedFolderUsers(String SharedFolderID, ArrayList List)
		{
			ListSharedFolderUsers(SharedFolderID, new TElSet(new int[] {}), List);
		}

		/// <summary>
		/// Builds a copy name from a base name and an index. For "report.txt", index 0 gives
		/// "report.txt.copy" and index 2 gives "report.txt.copy.2". Any index other than 0 is
		/// appended as is, negatives included.
		/// </summary>
		private string GetCopyName(string OrigName, int NameIdx)
		{
			if (NameIdx == 0)
                return OrigName + ".copy";
			else
				return OrigName + ".copy." + IntToStr(NameIdx);
		}

		[Browsable(false)]
		public TElDropboxAccountInfo AccountInfo
		{
			get
			{
				// Calls GetAccountInfo on every read; this property caches nothing itself.
				return GetAccountInfo();
			}
		}

		[Browsable(false)]
		public long SpaceAllocated
		{
			get
			{
				// Only returns the stored field; this property never refreshes it.
				return FSpaceAllocated;
			}
		}

		[Browsable(false)]
		public long SpaceUsed
		{
			get
			{
				return FSpaceUsed;
			}
		}

		[Browsable(false)]
		public long SpaceUsedByTeam
		{
			get
			{
				return FSpaceUsedByTeam;
			}
		}

		public string AccessToken
		{
			get
			{
				return FAccessToken;
			}
			set
			{
				FAccessToken = value;
			}
		}

		/// <summary>
		/// Empty for the service's own hosts; else the scheme and host, such as
		/// "http://127.0.0.1:8080", that every API and content request goes to instead.
		/// </summary>
		public string ServiceURL
		{
			get
			{
				return FServiceURL;
			}
			set
			{
				// A null value is stored as an empty string, so readers never see null here.
				FServiceURL = value ?? "";
			}
		}

		public DateTime AccessTokenExpiration
		{
			get
			{
				return FAccessTokenExpiresAt;
			}
			set
			{
				FAccessTokenExpiresAt = value;
			}
		}

		public string ClientID
		{
			get
			{
				return FClientID;
			}
			set
			{
				FClientID = value;
			}
		}

		public string ClientSecret
		{
			get
			{
				return FClientSecret;
			}
			set
			{
				FClientSecret = value;
			}
		}

		public TElHTTPSClient HTTPClient
		{
			get
			{
				return FHttpClient;
			}
			set
			{
				// Assignment goes through SetHttpClient instead of writing the field directly, so
				// any extra work on a client swap happens there.
				SetHttpClient(value);
			}
		}

		public string RedirectURL
		{
			get
			{
				return FRedirectUrl;
			}
			set
			{
				FRedirectUrl = value;
			}
		}

		/// <summary>
		/// DefaultValue attributes on these properties only inform designers and serializers; they
		/// do not assign the backing field.
		/// </summary>
		[DefaultValue(false)]
		public bool LiberalMode
		{
			get
			{
				return FLiberalMode;
			}
			set
			{
				FLiberalMode = value;
			}
		}

		[DefaultValue(TSBDropboxMetadataLocation.dmlColocatedObjects)]
		public TSBDropboxMetadataLocation MetadataLocation
		{
			get
			{
				return FMetadataLocation;
			}
			set
			{
				FMetadataLocation = value;
			}
		}

		public string MetadataExtension
		{
			get
			{
				return FMetadataExtension;
			}
			set
			{
				FMetadataExtension = value;
			}
		}

		public string MetadataDirName
		{
			get
			{
				return FMetadataDirName;
			}
			set
			{
				FMetadataDirName = value;
			}
		}

		[DefaultValue(true)]
		public bool PickMetadataOnList
		{
			get
			{
				return FPickMetadataOnList;
			}
			set
			{
				FPickMetadataOnList = value;
			}
		}

		[DefaultValue(true)]
		public bool HideMetadataObjects
		{
			get
			{
				return FHideMetadataObjects;
			}
			set
			{
				FHideMetadataObjects = value;
			}
		}

		/// <summary>
		/// 157286400 bytes is 150 × 1024 × 1024, and the chunk size default of 4194304 is 4 × 1024
		/// × 1024.
		/// </summary>
		[DefaultValue(157286400)]
		public long ChunkedUploadThreshold
		{
			get
			{
				return FChunkedUploadThreshold;
			}
			set
			{
				FChunkedUploadThreshold = value;
			}
		}

		[DefaultValue(4194304)]
		public long ChunkedUploadChunkSize
		{
			get
			{
				return FChunkedUploadChunkSize;
			}
			set
			{
				FChunkedUploadChunkSize = value;
			}
		}

		[DefaultValue(60000)]
		public int AsyncOperationTimeout
		{
			get
			{
				return FAsyncOperationTimeout;
			}
			set
			{
				FAsyncOperationTimeout = value;
			}
		}

		/// <summary>
		/// Overrides the base class's mode so that its value is kept in this class's own field.
		/// </summary>
		[DefaultValue(true)]
		protected internal override bool EmbeddedMetadataMode
		{
			get
			{
				return FEmbeddedMetadataMode;
			}
			set
			{
				FEmbeddedMetadataMode = value;
			}
		}

		[DefaultValue(true)]
		public override bool Overwrite
		{
			get
			{
				return FOverwrite;
			}
			set
			{
				FOverwrite = value;
			}
		}
	}

	/// <summary>
	/// Holds one account's profile and team sharing policies as loaded from a JSON response. It
	/// keeps a link to its storage so that Refresh can ask for the data again.
	/// </summary>
	public class TElDropboxAccountInfo : TSBDisposableBase
	{
		protected internal String FAbbreviatedName;
		protected internal String FAccountID;
		protected internal TSBDropboxAccountType FAccountType;
		protected internal String FCountry;
		protected internal bool FDisabled;
		protected internal String FDisplayName;
		protected internal String FEmail;
		protected internal bool FEmailVerified;
		protected internal String FFamiliarName;
		protected internal String FGivenName;
		protected internal bool FIsPaired;
		protected internal String FLocale;
		protected internal String FProfilePhotoUrl;
		protected internal String FReferralLink;
		/// <summary>
		/// Owner storage, used only by Refresh through GetStorage; Destroy sets it to null.
		/// </summary>
		protected internal TElDropboxDataStorage FStorage;
		protected internal String FSurname;
		protected internal String FTeamID;
		protected internal String FTeamMemberID;
		protected internal String FTeamName;
		protected internal TSBDropboxSharedFolderJoinPolicy FTeamSharedFolderJoinPolicy;
		protected internal TSBDropboxSharedFolderMemberPolicy FTeamSharedFolderMemberPolicy;
		protected internal TSBDropboxSharedLinkCreatePolicy FTeamSharedLinkCreatePolicy;

		protected internal TElDropboxDataStorage GetStorage()
		{
			// Refresh fails with error 129043 once Destroy has cleared the storage, or when the
			// object was built with a null storage.
			if (FStorage == null)
				throw new EElDropboxDataStorageError(129043, "No owner storage assigned");
			return FStorage;
		}

		protected internal void Load(TElJsonObject Data)
		{
			// account_id is read with no fallback, while most other fields below default to
			// EmptyString.
			FAccountID = Data.GetStringValue("account_id");

			TElJsonObject fieldData;
			// Account type, name fields, team fields and team policies change only when their JSON
			// objects are present. Otherwise they keep their values from the constructor or from
			// an earlier Load, because Load does not reset first.
			TElJsonObject subfieldData = Data.GetObjectIfExists("account_type");
			if (subfieldData != null)
				FAccountType = StrToAccountType(subfieldData.GetStringValue(".tag"));
			FCountry = Data.GetStringValue("country", EmptyString);
			FDisabled = Data.GetBooleanValue("disabled", false);
			FEmail = Data.GetStringValue("email", EmptyString);
			FEmailVerified = Data.GetBooleanValue("email_verified", false);
			FIsPaired = Data.GetBooleanValue("is_paired", false);
			FLocale = Data.GetStringValue("locale", EmptyString);
			FProfilePhotoUrl = Data.GetStringValue("profile_photo_url", EmptyString);
			FReferralLink = Data.GetStringValue("referral_link", EmptyString);
			FTeamMemberID = Data.GetStringValue("team_member_id", EmptyString);

			fieldData = Data.GetObjectIfExists("name");
			if (fieldData != null)
			{
				FAbbreviatedName = fieldData.GetStringValue("abbreviated_name", EmptyString);
				FDisplayName = fieldData.GetStringValue("display_name", EmptyString);
				FFamiliarName = fieldData.GetStringValue("familiar_name", EmptyString);
				FGivenName = fieldData.GetStringValue("given_name", EmptyString);
				FSurname = fieldData.GetStringValue("surname", EmptyString);
			}

			// Team data is read only for team members. A personal account whose response has an
			// empty team_member_id keeps empty team fields even if a "team" object is present.
			if (!StringIsEmpty(FTeamMemberID))
			{
				fieldData = Data.GetObjectIfExists("team");
				if (fieldData != null)
				{
					FTeamID = fieldData.GetStringValue("id");
					FTeamName = fieldData.GetStringValue("name");

					// fieldData is reused here, so from this point on it points to the nested
					// sharing_policies object inside "team", not to "team" itself.
					fieldData = fieldData.GetObjectIfExists("sharing_policies");
					if (fieldData != null)
					{
						subfieldData = fieldData.GetObjectIfExists("shared_folder_join_policy");
						if (subfieldData != null)
							FTeamSharedFolderJoinPolicy = StrToSharedFolderJoinPolicy(subfieldData.GetStringValue(".tag", EmptyString));

						subfieldData = fieldData.GetObjectIfExists("shared_folder_member_policy");
						if (subfieldData != null)
							FTeamSharedFolderMemberPolicy = StrToSharedFolderMemberPolicy(subfieldData.GetStringValue(".tag", EmptyString));

						subfieldData = fieldData.GetObjectIfExists("shared_link_create_policy");
						if (subfieldData != null)
							FTeamSharedLinkCreatePolicy = StrToSharedLinkCreatePolicy(subfieldData.GetStringValue(".tag", EmptyString));
					}
				}
			}
		}

		/// <summary>
		/// Sets every string to "" and every enum to Unknown, so a new instance never returns null
		/// or stale values before Load.
		/// </summary>
		public TElDropboxAccountInfo(TElDropboxDataStorage AStorage)
		{
			FStorage = AStorage;
			FAbbreviatedName = "";
			FAccountID = "";
			FAccountType = TSBDropboxAccountType.datUnknown;
			FCountry = "";
			FDisabled = false;
			FDisplayName = "";
			FEmail = "";
			FEmailVerified = false;
			FFamiliarName = "";
			FGivenName = "";
			FIsPaired = false;
			FLocale = "";
			FProfilePhotoUrl = "";
			FReferralLink = "";
			FSurname = "";
			FTeamID = "";
			FTeamMemberID = "";
			FTeamName = "";
			FTeamSharedFolderJoinPolicy = TSBDropboxSharedFolderJoinPolicy.djpUnknown;
			FTeamSharedFolderMemberPolicy = TSBDropboxSharedFolderMemberPolicy.dmpUnknown;
			FTeamSharedLinkCreatePolicy = TSBDropboxSharedLinkCreatePolicy.dcpUnknown;
		}

		public override void Destroy()
		{
			// Releases each string field, then drops the storage link, before the base class is
			// destroyed.
			ReleaseString(ref FAbbreviatedName);
			ReleaseString(ref FAccountID);
			ReleaseString(ref FCountry);
			ReleaseString(ref FDisplayName);
			ReleaseString(ref FEmail);
			ReleaseString(ref FFamiliarName);
			ReleaseString(ref FGivenName);
			ReleaseString(ref FLocale);
			ReleaseString(ref FProfilePhotoUrl);
			ReleaseString(ref FReferralLink);
			ReleaseString(ref FSurname);
			ReleaseString(ref FTeamID);
			ReleaseString(ref FTeamMemberID);
			ReleaseString(ref FTeamName);
			FStorage = null;
			base.Destroy();
		}

		/// <summary>
		/// Asks the storage to fetch this account by its ID and passes this instance as the target.
		/// It needs both a storage and an account ID from an earlier Load; after construction the
		/// ID is "".
		/// </summary>
		public void Refresh()
		{
			GetStorage().UsersGetAccount(FAccountID, this);
		}

		public string AbbreviatedName
		{
			get
			{
				return FAbbreviatedName;
			}
		}

		public string AccountID
		{
			get
			{
				return FAccountID;
			}
		}

		public string Country
		{
			get
			{
				return FCountry;
			}
		}

		public bool Disabled
		{
			get
			{
				return FDisabled;
			}
		}

		public string DisplayName
		{
			get
			{
				return FDisplayName;
			}
		}

		public string Email
		{
			get
			{
				return FEmail;
			}
		}

		public bool EmailVerified
		{
			get
			{
				return FEmailVerified;
			}
		}

		public string FamiliarName
		{
			get
			{
				return FFamiliarName;
			}
		}

		public string GivenName
		{
			get
			{
				return FGivenName;
			}
		}

		public bool IsPaired
		{
			get
			{
				return FIsPaired;
			}
		}

		public string Locale
		{
			get
			{
				return FLocale;
			}
		}

		public string ProfilePhotoUrl
		{
			get
			{
				return FProfilePhotoUrl;
			}
		}

		public string ReferralLink
		{
			get
			{
				return FReferralLink;
			}
		}

		public string Surname
		{
			get
			{
				return FSurname;
			}
		}

		public string TeamID
		{
			get
			{
				return FTeamID;
			}
		}

		public string TeamMemberID
		{
			   get
		  {
				return FTeamMemberID;
			}
		}

		public string TeamName
		{
			get
			{
				return FTeamName;
			}
		}

		public TSBDropboxSharedFolderJoinPolicy TeamSharedFolderJoinPolicy
		{
			get
			{
				return FTeamSharedFolderJoinPolicy;
			}
		}

		public TSBDropboxSharedFolderMemberPolicy TeamSharedFolderMemberPolicy
		{
			get
			{
				return FTeamSharedFolderMemberPolicy;
			}
		}

		public TSBDropboxSharedLinkCreatePolicy TeamSharedLinkCreatePolicy
		{
			get
			{
				return FTeamSharedLinkCreatePolicy;
			}
		}

		/// <summary>
		/// Another name for AccountID; both return the same field.
		/// </summary>
		public string UID
		{
			get
			{
				return FAccountID;
			}
		}

	}

	/// <summary>
	/// Holds team membership details: team ID and name, display name and member ID. Reset sets them
	/// all to empty strings. The properties are read-only, so other code in the assembly fills the
	/// protected internal fields.
	/// </summary>
	public class TElDropboxTeamMemberInfo : TSBDisposableBase
	{
		protected internal String FTeamID;
		protected internal String FTeamName;
		protected internal String FDisplayName;
		protected internal String FMemberID;

		public TElDropboxTeamMemberInfo()
		{
			Reset();
		}

		public override void Destroy()
		{
			try
			{
				// Reset runs inside try, so base.Destroy in the finally block still runs if Reset
				// throws.
				Reset();
			}
			finally
			{
				base.Destroy();
			}
		}

		public void Reset()
		{
			FTeamID = "";
			FTeamName = "";
			FDisplayName = "";
			FMemberID = "";
		}

		public string TeamID
		{
			get
			{
				return FTeamID;
			}
		}

		public string TeamName
		{
			get
			{
				return FTeamName;
			}
		}

		public string DisplayName
		{
			get
			{
				return FDisplayName;
			}
		}

		public string MemberID
		{
			get
			{
				return FMemberID;
			}
		}
	}

	/// <summary>
	/// One entry of a shared file's permission list: an action, whether it is allowed, and the
	/// reason when it is denied.
	/// </summary>
	public class TElDropboxSharedFilePermission : TSBDisposableBase
	{
		protected internal TSBDropboxSharedFileAction FAction;
		protected internal bool FAllow;
		protected internal TSBDropboxPermissionDeniedReason FReason;

		public TElDropboxSharedFilePermission()
		{
			Reset();
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public void Reset()
		{
			FAction = TSBDropboxSharedFileAction.sfaUnknown;
			FAllow = false;
			FReason = TSBDropboxPermissionDeniedReason.pdrUnknown;
		}

		public void LoadFromJSON(TElJsonObject Obj)
		{
			String label;

			// Resetting first means any key missing from Obj leaves Unknown or false, never a
			// value from an earlier load.
			Reset();

			label = Obj.GetStringValue("action", "");
			// Converters are called only for non-empty labels; an empty or missing label keeps
			// sfaUnknown or pdrUnknown.
			if (label != null && label.Length > 0)
				FAction = StrToSharedFileAction(label);

			FAllow = Obj.GetBooleanValue("allow", false);

			label = Obj.GetStringValue("reason", "");
			if (label != null && label.Length > 0)
				FReason = ParsePermissionDeniedReasonLabel(label);
		}

		public TSBDropboxSharedFileAction Action
		{
			get
			{
				return FAction;
			}
		}

		public bool Allow
		{
			get
			{
				return FAllow;
			}
		}

		public TSBDropboxPermissionDeniedReason Reason
		{
			get
			{
				return FReason;
			}
		}
	}

	/// <summary>
	/// Owns a list of file permission objects. Reset and Destroy free every item, so callers must
	/// not keep items past either call.
	/// </summary>
	public class TElDropboxSharedFilePermissions : TSBDisposableBase
	{
		protected internal ArrayList FList;

		protected internal TElDropboxSharedFilePermission GetPermission(int Index)
		{
			return FList[Index] as TElDropboxSharedFilePermission;
		}

		protected internal int GetCount()
		{
			return FList.Count;
		}

		public TElDropboxSharedFilePermissions()
		{
			FList = new ArrayList();
			Reset();
		}

		public override void Destroy()
		{
			try
			{
				Reset();
				object list = FList;
				// Reset has to run before the list is freed, because it walks FList to free the
				// items.
				FreeAndNil(ref list);
				FList = (ArrayList)list;
			}
			finally
			{
				base.Destroy();
			}
		}

		public void Reset()
		{
			// Each item is freed before Clear removes the references.
			for (int i = 0; i < FList.Count; i++)
				(FList[i] as TElDropboxSharedFilePermission).Free();
			FList.Clear();
		}

		/// <summary>
		/// Rebuilds the list from a JSON array. A null array leaves it empty, and elements that are
		/// not JSON objects are skipped. If creating or loading an entry throws, the exception is
		/// swallowed, el is freed and the loop goes on. For example, with [obj, 5, obj] as input,
		/// Count ends at 2.
		/// </summary>
		public void LoadFromJSON(TElJsonArray Obj)
		{
			TElDropboxSharedFilePermission el = null;

			Reset();
			if (Obj != null)
			{
				for (int i = 0; i < Obj.Length; i++)
				{
					if (Obj[i] is TElJsonObject)
					{
						try
						{
							el = new TElDropboxSharedFilePermission();
							el.LoadFromJSON(Obj[i] as TElJsonObject);
							FList.Add(el);
						}
						catch (Exception)
						{
							object item = el;
							FreeAndNil(ref item);
							el = (TElDropboxSharedFilePermission)item;
						}
					}				
				}
			}
		}
		   
		[IndexerName("Permissions")]
		public TElDropboxSharedFilePermission this[int Index]
		{
			get
			{
				// An index outside 0..Count-1 makes ArrayList throw ArgumentOutOfRangeException.
				return GetPermission(Index);
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}

	/// <summary>
	/// The same shape as the file permission entry, but it takes its action from the shared-folder
	/// action set; denial reasons use the same parser.
	/// </summary>
	public class TElDropboxSharedFolderPermission : TSBDisposableBase
	{
		protected internal TSBDropboxSharedFolderAction FAction;
		protected internal bool FAllow;
		protected internal TSBDropboxPermissionDeniedReason FReason;

		public TElDropboxSharedFolderPermission()
		{
			Reset();
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public void Reset()
		{
			FAction = TSBDropboxSharedFolderAction.sdaUnknown;
			FAllow = false;
			FReason = TSBDropboxPermissionDeniedReason.pdrUnknown;
		}

		public void LoadFromJSON(TElJsonObject Obj)
		{
			String label;

			// Reset comes first so absent keys fall back to sdaUnknown, false and pdrUnknown.
			Reset();

			label = Obj.GetStringValue("action", "");
			if (label != null && label.Length > 0)
				FAction = StrToSharedFolderAction(label);

			FAllow = Obj.GetBooleanValue("allow", false);

			label = Obj.GetStringValue("reason", "");
			if (label != null && label.Length > 0)
				FReason = ParsePermissionDeniedReasonLabel(label);
		}

		public TSBDropboxSharedFolderAction Action
		{
			get
			{
				return FAction;
			}
		}

		public bool Allow
		{
			get
			{
				return FAllow;
			}
		}

		public TSBDropboxPermissionDeniedReason Reason
		{
			get
			{
				return FReason;
			}
		}
	}

	/// <summary>
	/// Owning collection of folder permissions; it loads, resets and frees its items exactly like
	/// the file permission collection.
	/// </summary>
	public class TElDropboxSharedFolderPermissions : TSBDisposableBase
	{
		protected internal ArrayList FList;

		protected internal TElDropboxSharedFolderPermission GetPermission(int Index)
		{
			return FList[Index] as TElDropboxSharedFolderPermission;
		}

		protected internal int GetCount()
		{
			return FList.Count;
		}

		public TElDropboxSharedFolderPermissions()
		{
			FList = new ArrayList();
			Reset();
		}

		public override void Destroy()
		{
			try
			{
				Reset();
				object list = FList;
				FreeAndNil(ref list);
				FList = (ArrayList)list;
			}
			finally
			{
				base.Destroy();
			}
		}

		public void Reset()
		{
			for (int i = 0; i < FList.Count; i++)
				(FList[i] as TElDropboxSharedFolderPermission).Free();
			FList.Clear();
		}

		/// <summary>
		/// Null arrays give an empty list, non-object elements are skipped, and an entry whose load
		/// throws is freed and left out.
		/// </summary>
		public void LoadFromJSON(TElJsonArray Obj)
		{
			TElDropboxSharedFolderPermission el = null;

			Reset();
			if (Obj != null)
			{
				for (int i = 0; i < Obj.Length; i++)
				{
					if (Obj[i] is TElJsonObject)
					{
						try
						{
							el = new TElDropboxSharedFolderPermission();
							el.LoadFromJSON(Obj[i] as TElJsonObject);
							FList.Add(el);
						}
						catch (Exception)
						{
							object item = el;
							FreeAndNil(ref item);
							el = (TElDropboxSharedFolderPermission)item;
						}
					}				
				}
			}
		}
		   
		[IndexerName("Permissions")]
		public TElDropboxSharedFolderPermission this[int Index]
		{
			get
			{
				return GetPermission(Index);
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}

	/// <summary>
	/// Permission entry for actions on a user; it is parsed the same way as the file and folder
	/// entries, with its action going through StrToUserAction.
	/// </summary>
	public class TElDropboxUserPermission : TSBDisposableBase
	{
		protected internal TSBDropboxUserAction FAction;
		protected internal bool FAllow;
		protected internal TSBDropboxPermissionDeniedReason FReason;

		public TElDropboxUserPermission()
		{
			Reset();
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public void Reset()
		{
			FAction = TSBDropboxUserAction.uaUnknown;
			FAllow = false;
			FReason = TSBDropboxPermissionDeniedReason.pdrUnknown;
		}

		public void LoadFromJSON(TElJsonObject Obj)
		{
			String label;

			// Reset gives uaUnknown, false and pdrUnknown for any key the object lacks.
			Reset();

			label = Obj.GetStringValue("action", "");
			if (label != null && label.Length > 0)
				FAction = StrToUserAction(label);

			FAllow = Obj.GetBooleanValue("allow", false);

			label = Obj.GetStringValue("reason", "");
			if (label != null && label.Length > 0)
				FReason = ParsePermissionDeniedReasonLabel(label);

		}

		public TSBDropboxUserAction Action
		{
			get
			{
				return FAction;
			}
		}

		public bool Allow
		{
			get
			{
				return FAllow;
			}
		}

		public TSBDropboxPermissionDeniedReason Reason
		{
			get
			{
				return FReason;
			}
		}
	}

	/// <summary>
	/// Owning collection of user permissions. Its constructor only creates the empty list, which is
	/// already the state Reset would leave.
	/// </summary>
	public class TElDropboxUserPermissions : TSBDisposableBase
	{
		protected internal ArrayList FList;

		protected internal TElDropboxUserPermission GetPermission(int Index)
		{
			return FList[Index] as TElDropboxUserPermission;
		}

		protected internal int GetCount()
		{
			return FList.Count;
		}

		public TElDropboxUserPermissions()
		{
			FList = new ArrayList();
		}

		public override void Destroy()
		{
			try
			{
				Reset();
				object list = FList;
				FreeAndNil(ref list);
				FList = (ArrayList)list;
			}
			finally
			{
				base.Destroy();
			}
		}

		public void Reset()
		{
			for (int i = 0; i < FList.Count; i++)
				(FList[i] as TElDropboxUserPermission).Free();
			FList.Clear();
		}

		/// <summary>
		/// Same rules as the other permission collections: reset first, skip non-objects, and drop
		/// any entry that throws while loading.
		/// </summary>
		public void LoadFromJSON(TElJsonArray Obj)
		{
			TElDropboxUserPermission el = null;

			Reset();
			if (Obj != null)
			{
				for (int i = 0; i < Obj.Length; i++)
				{
					if (Obj[i] is TElJsonObject)
					{
						try
						{
							el = new TElDropboxUserPermission();
							el.LoadFromJSON(Obj[i] as TElJsonObject);
							FList.Add(el);
						}
						catch (Exception)
						{
							object item = el;
							FreeAndNil(ref item);
							el = (TElDropboxUserPermission)item;
						}
					}				
				}
			}
		}

		[IndexerName("Permissions")]
		public TElDropboxUserPermission this[int Index]
		{
			get
			{
				return GetPermission(Index);
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}

	/// <summary>
	/// One member of a shared file or folder: access level, user identity, initials, whether the
	/// membership is inherited, and a permission list owned by this object.
	/// </summary>
	public class TElDropboxUserMembershipInfo : TSBDisposableBase
	{
		protected internal TSBDropboxObjectAccessLevel FAccessLevel;
		protected internal String FUserAccountID;
		protected internal bool FUserSameTeam;
		protected internal String FUserTeamMemberID;
		protected internal TElDropboxUserPermissions FPermissions;
		protected internal String FInitials;
		protected internal bool FIsInherited;

		public TElDropboxUserMembershipInfo()
		{
			// The permission list has to exist before Reset, because Reset calls
			// FPermissions.Reset.
			FPermissions = new TElDropboxUserPermissions();
			Reset();
		}

		public override void Destroy()
		{
			try
			{
				Reset();
				// Reset first frees the permission items; then the collection itself is freed.
				object permissions = FPermissions;
				FreeAndNil(ref permissions);
				FPermissions = (TElDropboxUserPermissions)permissions;
			}
			finally
			{
				base.Destroy();
			}
		}

		public void Reset()
		{
			FAccessLevel = TSBDropboxObjectAccessLevel.alUnknown;
			FUserAccountID = "";
			FUserSameTeam = false;
			FUserTeamMemberID = "";
			FPermissions.Reset();
			FInitials = "";
			FIsInherited = false;
		}

		public void LoadFromJSON(TElJsonObject Obj)
		{
			string label;
			TElJsonObject subobj;

			// Because Reset runs first, a response without "user", "access_type" or "permissions"
			// leaves those parts empty or Unknown, not holding earlier values.
			Reset();

			subobj = Obj.GetObjectIfExists("access_type");
			if (subobj != null)
			{
				// A missing ".tag" turns into "", and that empty label is still passed to
				// StrToObjectAccessLevel.
				label = subobj.GetStringValue(".tag", "");
				FAccessLevel = StrToObjectAccessLevel(label);
			}

			subobj = Obj.GetObjectIfExists("user");
			if (subobj != null)
			{
				FUserAccountID = subobj.GetStringValue("account_id", "");
				FUserSameTeam = subobj.GetBooleanValue("same_team", false);
				FUserTeamMemberID = subobj.GetStringValue("team_member_id", "");
			}

			// Without a "permissions" array the list stays empty from Reset; with one, the
			// collection's own loader replaces its contents.
			TElJsonArray arr = Obj.GetArrayIfExists("permissions");
			if (arr != null)
				FPermissions.LoadFromJSON(arr);

			FInitials = Obj.GetStringValue("initials", "");
			FIsInherited = Obj.GetBooleanValue("is_inherited", false);
		}

		public TSBDropboxObjectAccessLevel AccessLevel
		{
			get
			{
				return FAccessLevel;
			}
		}

		public string UserAccountID
		{
			get
			{
				return FUserAccountID;
			}
		}

		public bool UserSameTeam
		{
			get
			{
				return FUserSameTeam;
			}
		}

		public string UserTeamMemberID
		{
			get
			{
				return FUserTeamMemberID;
			}
		}

		public TElDropboxUserPermissions Permissions
		{
			get
			{
				return FPermissions;
			}
		}

		public string Initials
		{
			get
			{
				return FInitials;
			}
		}

		public bool IsInherited
		{
			get
			{
				return FIsInherited;
			}
		}
	}
}
