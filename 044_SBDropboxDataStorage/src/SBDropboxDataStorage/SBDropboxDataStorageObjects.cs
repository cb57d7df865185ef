/*
 * Holds the client-side state of a Dropbox shared folder and a shared link, parsed from JSON, and
 * forwards sharing operations to the TElDropboxDataStorage each object was built with. Each object
 * keeps a reference to that storage. Each also owns one sub-object, folder permissions or team
 * member info, which is created in the constructor before Reset and freed in Destroy after Reset.
 * LoadFromJSON fills fields from a JSON object, and Refresh hands the object itself to a storage
 * metadata call as the target. Folder operations other than Share need a non-empty shared folder
 * ID, which LoadFromJSON or Share supplies; link operations are keyed by the link URL.
 */
using System;

using SBUtils;
using SBJSON;
using SBStrUtils;
using SBStringList;
using System.IO;
using SBDropboxDataStorage;
using static SBUtils.__Global;
using static SBDropboxDataStorage.__Global;
using static SBStrUtils.__Global;

namespace SBDropboxDataStorage
{
	/// <summary>
	/// A folder as seen through sharing: its access level, policies, team flags, owner team and
	/// member permissions, plus the shared folder ID that every remote operation except Share
	/// depends on.
	/// </summary>
	public class TElDropboxDataStorageSharedFolder : TElDropboxDataStorageSharedObject
	{
		/// <summary>
		/// Storage that performs every remote call; it is assigned in the constructor and never
		/// freed here, so it must stay alive while this object is used.
		/// </summary>
		protected internal TElDropboxDataStorage FStorage;
		protected internal TSBDropboxObjectAccessLevel FAccessLevel;
		protected internal bool FIsInsideTeamFolder;
		protected internal bool FIsTeamFolder;
		protected internal TSBDropboxACLUpdatePolicy FAclUpdatePolicy;
		protected internal TSBDropboxSharedLinkPolicy FSharedLinkPolicy;
		protected internal TSBDropboxObjectUserPolicy FMemberPolicy;
		protected internal TSBDropboxObjectUserPolicy FResolvedMemberPolicy;
		protected internal string FPreviewURL;
		/// <summary>
		/// Null or empty means the folder is not shared: guarded methods then throw error 129088,
		/// Exists returns false, and Share can fill it through its ref argument.
		/// </summary>
		protected internal string FSharedFolderID;
		protected internal DateTime FTimeInvited;
		protected internal string FOwnerTeamID;
		protected internal string FOwnerTeamName;
		protected internal string FParentSharedFolderID;
		/// <summary>
		/// Path handed to Share to identify the folder; set only by LoadFromJSON and cleared by
		/// Reset.
		/// </summary>
		protected internal string FPathLower;
		/// <summary>
		/// Owned permission list: created once in the constructor, cleared in place by Reset and
		/// freed in Destroy.
		/// </summary>
		protected internal TElDropboxSharedFolderPermissions FPermissions;

		/// <summary>
		/// Permissions must exist before Reset runs, because Reset calls FPermissions.Reset().
		/// </summary>
		public TElDropboxDataStorageSharedFolder(TElDropboxDataStorage AStorage) : base()
		{
			FStorage = AStorage;
			FPermissions = new TElDropboxSharedFolderPermissions();
			Reset();
		}

		/// <summary>
		/// Reset runs while FPermissions is still alive; base.Destroy sits in finally so it still
		/// runs if freeing the permissions throws.
		/// </summary>
		public override void Destroy()
		{
			try
			{
				Reset();
				object tmpPermissions = FPermissions;
				FreeAndNil(ref tmpPermissions);
				FPermissions = null;
			}
			finally
			{
				base.Destroy();
			}
		}

		/// <summary>
		/// Returns every parsed field to its unknown or empty value, including the inherited FName,
		/// but keeps the storage reference and the same permissions object.
		/// </summary>
		public void Reset()
		{
			FAccessLevel = TSBDropboxObjectAccessLevel.alUnknown;
			FIsInsideTeamFolder = false;
			FIsTeamFolder = false;
			FAclUpdatePolicy = TSBDropboxACLUpdatePolicy.aupUnknown;
			FSharedLinkPolicy = TSBDropboxSharedLinkPolicy.slpUnknown;
			FMemberPolicy = TSBDropboxObjectUserPolicy.oupUnknown;
			FResolvedMemberPolicy = TSBDropboxObjectUserPolicy.oupUnknown;
			FPreviewURL = "";
			FSharedFolderID = "";
			FTimeInvited = EmptyDateTime();
			FOwnerTeamID = "";
			FOwnerTeamName = "";
			FParentSharedFolderID = "";
			FPathLower = "";
			FName = "";
			FPermissions.Reset();
		}

		/// <summary>
		/// This loader does not call Reset first. The URL, IDs, path, name and both team flags are always
		/// overwritten, with missing keys becoming "" or false. Access level, the four policies,
		/// invite time, owner team and permissions change only when their keys are present, so a
		/// reused object keeps its earlier values for those.
		/// </summary>
		public void LoadFromJSON(SBJSON.TElJsonObject Obj)
		{
			// An access_type object with an empty or missing .tag is still passed to the
			// converter, unlike the policy tags below, which are skipped when empty so the
			// previous value stays.
			TElJsonObject tmpObj = Obj.GetObjectIfExists("access_type");
			if (tmpObj != null)
			{
				string tmpStr = tmpObj.GetStringValue(".tag", "");
				FAccessLevel = StrToObjectAccessLevel(tmpStr);
			}
			FIsInsideTeamFolder = Obj.GetBooleanValue("is_inside_team_folder", false);
			FIsTeamFolder = Obj.GetBooleanValue("is_team_folder", false);
			// Each of the four policies is a nested object carrying its value in .tag; a missing
			// object or an empty tag leaves that policy unchanged.
			tmpObj = Obj.GetObjectIfExists("policy");
			if (tmpObj != null)
			{
				TElJsonObject tmpObj2 = tmpObj.GetObjectIfExists("acl_update_policy");
				if (tmpObj2 != null)
				{
					string tmpStr = tmpObj2.GetStringValue(".tag", "");
					if (!String.IsNullOrEmpty(tmpStr))
					{
						FAclUpdatePolicy = StrToACLUpdatePolicy(tmpStr);
					}
				}
				tmpObj2 = tmpObj.GetObjectIfExists("shared_link_policy");
				if (tmpObj2 != null)
				{
					string tmpStr = tmpObj2.GetStringValue(".tag", "");
					if (!String.IsNullOrEmpty(tmpStr))
					{
						FSharedLinkPolicy = StrToSharedLinkPolicy(tmpStr);
					}
				}
				tmpObj2 = tmpObj.GetObjectIfExists("member_policy");
				if (tmpObj2 != null)
				{
					string tmpStr = tmpObj2.GetStringValue(".tag", "");
					if (!String.IsNullOrEmpty(tmpStr))
					{
						FMemberPolicy = StrToObjectUserPolicy(tmpStr);
					}
				}
				tmpObj2 = tmpObj.GetObjectIfExists("resolved_member_policy");
				if (tmpObj2 != null)
				{
					string tmpStr = tmpObj2.GetStringValue(".tag", "");
					if (!String.IsNullOrEmpty(tmpStr))
					{
						FResolvedMemberPolicy = StrToObjectUserPolicy(tmpStr);
					}
				}
			}
			FPreviewURL = Obj.GetStringValue("preview_url", "");
			FSharedFolderID = Obj.GetStringValue("shared_folder_id", "");
			// Parsed as ISO 8601 only when present and non-empty; otherwise FTimeInvited keeps its
			// current value.
			string tmpStr2 = Obj.GetStringValue("time_invited", "");
			if (!String.IsNullOrEmpty(tmpStr2))
			{
				FTimeInvited = ISO8601TimeToDateTime(tmpStr2);
	        }
			// ID and name are both replaced whenever owner_team exists, so a key missing inside it
			// becomes an empty string.
			tmpObj = Obj.GetObjectIfExists("owner_team");
			if (tmpObj != null)
			{
				FOwnerTeamID = tmpObj.GetStringValue("id", "");
				FOwnerTeamName = tmpObj.GetStringValue("name", "");
			}
			FParentSharedFolderID = Obj.GetStringValue("parent_shared_folder_id", "");
			FPathLower = Obj.GetStringValue("path_lower", "");
			FName = Obj.GetStringValue("name", "");
			// The array goes to the owned list's own loader; without the key the list is not
			// touched.
			TElJsonArray tmpArr = Obj.GetArrayIfExists("permissions");
			if (tmpArr != null)
			{
				FPermissions.LoadFromJSON(tmpArr);
			}
		}

		/// <summary>
		/// Checks remotely by asking the storage for a fresh copy by ID and testing it for null,
		/// then frees that copy. An empty ID returns false without a call, and any exception,
		/// including a failed request, is swallowed and also gives false.
		/// </summary>
		public override bool Exists()
		{
			bool result = false;
			string tmpStr = FSharedFolderID;
			if (!String.IsNullOrEmpty(tmpStr))
			{
				try
				{
                    TElDropboxDataStorageSharedFolder tmpFolder = FStorage.AcquireSharedFolder(FSharedFolderID);
					try
					{
						result = (tmpFolder != null);
					}
					finally
					{
						object tmpRef = tmpFolder;
						FreeAndNil(ref tmpRef);
					}
				}
				catch (Exception)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Throws if the folder has no shared ID; otherwise passes an empty set and this object to
		/// the storage's folder metadata call, so this instance is the target the storage receives.
		/// </summary>
		public override void Refresh()
		{
			string tmpStr = FSharedFolderID;
			int tmpStrLen;
			// Null counts as length 0, so null and empty both mean not shared; the same check and
			// error code appear in each guarded method below.
			tmpStrLen = (tmpStr == null) ? 0 : tmpStr.Length;
			if (tmpStrLen == 0)
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.SharingGetFolderMetadata(FSharedFolderID, new TElSet(), this);
		}

		/// <summary>
		/// Forwards the user list, access level, message and quiet flag unchanged; the call does
		/// not receive this object, so Permissions only shows new members after Refresh.
		/// </summary>
		public void InviteUsers(TElStringList Users, TSBDropboxObjectAccessLevel AccessLevel, string InvitationMessage, bool Quiet)
		{
			string tmpStr = FSharedFolderID;
			int tmpStrLen;
			tmpStrLen = (tmpStr == null) ? 0 : tmpStr.Length;
			if (tmpStrLen == 0)
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.InviteFolderUsers(FSharedFolderID, Users, AccessLevel, InvitationMessage, Quiet);
		}

		/// <summary>
		/// Removes one member by the given identifier; LeaveACopy is forwarded as given.
		/// </summary>
		public void RemoveUser(string User, bool LeaveACopy)
		{
			string tmpStr = FSharedFolderID;
			int tmpStrLen;
			tmpStrLen = (tmpStr == null) ? 0 : tmpStr.Length;
			if (tmpStrLen == 0)
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.RemoveFolderUser(FSharedFolderID, User, LeaveACopy);
		}

		public void UpdateUser(string User, TSBDropboxObjectAccessLevel AccessLevel)
		{
			string tmpStr = FSharedFolderID;
			int tmpStrLen;
			tmpStrLen = (tmpStr == null) ? 0 : tmpStr.Length;
			if (tmpStrLen == 0)
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.UpdateFolderUser(FSharedFolderID, User, AccessLevel);
		}

		/// <summary>
		/// Sends the three new policies to the storage; the local policy fields keep their old
		/// values until Refresh or LoadFromJSON.
		/// </summary>
		public void UpdatePolicy(TSBDropboxObjectUserPolicy UserPolicy, TSBDropboxACLUpdatePolicy AclUpdatePolicy, TSBDropboxSharedLinkPolicy SharedLinkPolicy)
		{
			string tmpStr = FSharedFolderID;
			int tmpStrLen;
			tmpStrLen = (tmpStr == null) ? 0 : tmpStr.Length;
			if (tmpStrLen == 0)
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.UpdateFolderPolicy(FSharedFolderID, UserPolicy, AclUpdatePolicy, SharedLinkPolicy);
		}

        /// <summary>
        /// The only operation without the shared-ID check: it identifies the folder by FPathLower
        /// and passes FSharedFolderID by ref, so the storage call can set the ID directly, after
        /// which the guarded methods become usable.
        /// </summary>
        public void Share(TSBDropboxObjectUserPolicy UserPolicy, TSBDropboxACLUpdatePolicy AclUpdatePolicy, TSBDropboxSharedLinkPolicy SharedLinkPolicy)
        {
            FStorage.ShareFolder(FPathLower, UserPolicy, AclUpdatePolicy, SharedLinkPolicy, ref FSharedFolderID);
        }

        public void Unshare(bool LeaveACopy)
		{
			string tmpStr = FSharedFolderID;
			int tmpStrLen;
			tmpStrLen = (tmpStr == null) ? 0 : tmpStr.Length;
			if (tmpStrLen == 0)
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.UnshareFolder(FSharedFolderID, LeaveACopy);
		}

        /// <summary>
        /// Mount and Unmount send only the shared folder ID; no local field changes.
        /// </summary>
        public void Mount()
        {
            string tmpStr = FSharedFolderID;
            int tmpStrLen;
            tmpStrLen = (tmpStr == null) ? 0 : tmpStr.Length;
            if (tmpStrLen == 0)
                throw new EElDropboxDataStorageError(129088, "Folder is not shared");
            FStorage.MountFolder(FSharedFolderID);
        }

        public void Unmount()
        {
            string tmpStr = FSharedFolderID;
            int tmpStrLen;
            tmpStrLen = (tmpStr == null) ? 0 : tmpStr.Length;
            if (tmpStrLen == 0)
                throw new EElDropboxDataStorageError(129088, "Folder is not shared");
            FStorage.UnmountFolder(FSharedFolderID);
        }

		/// <summary>
		/// Same guard as Unshare; LeaveACopy is forwarded unchanged.
		/// </summary>
		public void RelinquishAccess(bool LeaveACopy)
		{
			string tmpStr = FSharedFolderID;
			int tmpStrLen;
			tmpStrLen = (tmpStr == null) ? 0 : tmpStr.Length;
			if (tmpStrLen == 0)
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.RelinquishFolderAccess(FSharedFolderID, LeaveACopy);
		}

		public TSBDropboxObjectAccessLevel AccessLevel
		{
			get
			{
				return FAccessLevel;
			}
		}

		public bool IsInsideTeamFolder
		{
			get
			{
				return FIsInsideTeamFolder;
			}
		}

		public bool IsTeamFolder
		{
			get
			{
				return FIsTeamFolder;
			}
		}

		public TSBDropboxACLUpdatePolicy AclUpdatePolicy
		{
			get
			{
				return FAclUpdatePolicy;
			}
		}

		public TSBDropboxSharedLinkPolicy SharedLinkPolicy
		{
			get
			{
				return FSharedLinkPolicy;
			}
		}

		public TSBDropboxObjectUserPolicy MemberPolicy
		{
			get
			{
				return FMemberPolicy;
			}
		}

		public TSBDropboxObjectUserPolicy ResolvedMemberPolicy
		{
			get
			{
				return FResolvedMemberPolicy;
			}
		}

		public string PreviewURL
		{
			get
			{
				return FPreviewURL;
			}
		}

		public string SharedFolderID
		{
			get
			{
				return FSharedFolderID;
			}
		}

		public DateTime TimeInvited
		{
			get
			{
				return FTimeInvited;
			}
		}
	
		public string OwnerTeamID
		{
			get
			{
				return FOwnerTeamID;
			}
		}

		public string OwnerTeamName
		{
			get
			{
				return FOwnerTeamName;
			}
		}

		public string ParentSharedFolderID
		{
			get
			{
				return FParentSharedFolderID;
			}
		}

		public string PathLower
		{
			get
			{
				return FPathLower;
			}
		}

		/// <summary>
		/// Returns the owned list itself, not a copy; it is freed in Destroy, so callers must not
		/// free it or keep it afterwards.
		/// </summary>
		public TElDropboxSharedFolderPermissions Permissions
		{
			get
			{
				return FPermissions;
			}
		}
	}
	
    /// <summary>
    /// A shared link to a file or folder, keyed by its URL; file-only fields such as modification
    /// times, revision and size stay at their reset values for folder links.
    /// </summary>
    public class TElDropboxDataStorageSharedLink : TElDropboxDataStorageSharedObject
    {
        protected internal TElDropboxDataStorage FStorage;
        /// <summary>
        /// The .tag read by the last LoadFromJSON, whatever its value; Reset does not clear it.
        /// </summary>
        protected internal string FTag;
        protected internal string FLink;
        protected internal bool FCanRevoke;
        protected internal TSBDropboxSharedObjectVisibility FResolvedVisibility;
        protected internal TSBDropboxSharedObjectVisibility FRequestedVisibility;
        protected internal TSBDropboxSharedObjectAccessFailureReason FRevokeFailureReason;
        protected internal DateTime FClientModified;
        protected internal DateTime FServerModified;
        protected internal string FRevision;
        /// <summary>
        /// -1 after Reset, and stays -1 for folder links or when loading stopped at an unrecognised
        /// tag.
        /// </summary>
        protected internal long FSize;
        protected internal string FID;
        protected internal DateTime FExpires;
        protected internal string FPathLower;
        /// <summary>
        /// Owned team member details, created in the constructor and filled field by field by
        /// LoadFromJSON.
        /// </summary>
        protected internal TElDropboxTeamMemberInfo FTeamMemberInfo;
		protected internal string FContentOwnerTeamID;
		protected internal string FContentOwnerTeamName;
        protected internal bool FFolder;
	
        /// <summary>
        /// FTeamMemberInfo must exist before Reset, which resets it.
        /// </summary>
        public TElDropboxDataStorageSharedLink(TElDropboxDataStorage AStorage) : base()
        {
            FStorage = AStorage;
            FTeamMemberInfo = new TElDropboxTeamMemberInfo();
            Reset();
        }

        /// <summary>
        /// Same order as the folder class: reset, free the owned member info, then base.Destroy in
        /// finally.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                Reset();
                object tmpTeamMemberInfo = FTeamMemberInfo;
                FreeAndNil(ref tmpTeamMemberInfo);
                FTeamMemberInfo = null;
            }
            finally
            {
                base.Destroy();
            }
        }

        public void Reset()
        {
            FLink = "";
            FName = "";
            FCanRevoke = false;
            FResolvedVisibility = TSBDropboxSharedObjectVisibility.sovUnknown;
            FRequestedVisibility = TSBDropboxSharedObjectVisibility.sovUnknown;
            FRevokeFailureReason = TSBDropboxSharedObjectAccessFailureReason.afrUnknown;
            FClientModified = EmptyDateTime();
            FServerModified = EmptyDateTime();
            FRevision = "";
            FSize = -1;
            FID = "";
            FExpires = EmptyDateTime();
            FPathLower = "";
            FTeamMemberInfo.Reset();
            FContentOwnerTeamID = "";
            FContentOwnerTeamName = "";
            FFolder = false;
        }

        /// <summary>
        /// Unlike the folder loader, this one calls Reset first, so every key missing from Obj
        /// yields its default rather than a stale value.
        /// </summary>
        public void LoadFromJSON(SBJSON.TElJsonObject Obj)
        {
            Reset();
            FTag = Obj.GetStringValue(".tag", "");
            // Any tag other than file or folder stops here: only FTag is set, every other field
            // stays reset and Folder reads false. For example, a tag of "other" leaves Link empty
            // and Size at -1.
            if (!StringEquals(FTag, "file") && !StringEquals(FTag, "folder"))
                return;
            FLink = Obj.GetStringValue("url", "");
            FName = Obj.GetStringValue("name", "");
            // can_revoke defaults to false, and each visibility or failure reason comes from its
            // object's .tag, skipped when missing or empty so the reset value of unknown remains.
            TElJsonObject tmpObj = Obj.GetObjectIfExists("link_permissions");
            if (tmpObj != null)
            {
                FCanRevoke = tmpObj.GetBooleanValue("can_revoke", false);
                TElJsonObject tmpObj2 = tmpObj.GetObjectIfExists("resolved_visibility");
                if (tmpObj2 != null)
                {
                    string tmpStr = tmpObj2.GetStringValue(".tag", "");
                    if (!String.IsNullOrEmpty(tmpStr))
                    {
                        FResolvedVisibility = StrToSharedObjectVisibility(tmpStr);
                    }
                }
                tmpObj2 = tmpObj.GetObjectIfExists("requested_visibility");
                if (tmpObj2 != null)
                {
                    string tmpStr = tmpObj2.GetStringValue(".tag", "");
                    if (!String.IsNullOrEmpty(tmpStr))
                    {
                        FRequestedVisibility = StrToSharedObjectVisibility(tmpStr);
                    }
                }
                tmpObj2 = tmpObj.GetObjectIfExists("revoke_failure_reason");
                if (tmpObj2 != null)
                {
                    string tmpStr = tmpObj2.GetStringValue(".tag", "");
                    if (!String.IsNullOrEmpty(tmpStr))
                    {
                        FRevokeFailureReason = StrToObjectAccessFailureReason(tmpStr);
                    }
                }
            }
            FID = Obj.GetStringValue("id", "");
            string tmpStr2 = Obj.GetStringValue("expires", "");
            if (!String.IsNullOrEmpty(tmpStr2))
            {
                FExpires = ISO8601TimeToDateTime(tmpStr2);
            }
            FPathLower = Obj.GetStringValue("path_lower", "");
            // Display name and member ID are set whenever team_member_info exists; team ID and
            // name only when its nested team_info object is also present.
            tmpObj = Obj.GetObjectIfExists("team_member_info");
            if (tmpObj != null)
            {
                TElJsonObject tmpObj2 = tmpObj.GetObjectIfExists("team_info");
                if (tmpObj2 != null)
                {
                    FTeamMemberInfo.FTeamID = tmpObj2.GetStringValue("id", "");
                    FTeamMemberInfo.FTeamName = tmpObj2.GetStringValue("name", "");
                }
                FTeamMemberInfo.FDisplayName = tmpObj.GetStringValue("display_name", "");
                FTeamMemberInfo.FMemberID = tmpObj.GetStringValue("member_id", "");					
            }
            tmpObj = Obj.GetObjectIfExists("content_owner_team_info");
            if (tmpObj != null)
            {
                FContentOwnerTeamID = tmpObj.GetStringValue("id", "");
                FContentOwnerTeamName = tmpObj.GetStringValue("name", "");
            }

            // File links also carry modification times, revision and size; folder links only set
            // FFolder.
            if (StringEquals(FTag, "file"))
            {
                //is file
                FFolder = false;
                tmpStr2 = Obj.GetStringValue("client_modified", "");
                if (!String.IsNullOrEmpty(tmpStr2))
                {
                    FClientModified = ISO8601TimeToDateTime(tmpStr2);
                }
                // This read uses the GetStringValue overload without a default; an empty result
                // leaves FServerModified as an empty date.
                tmpStr2 = Obj.GetStringValue("server_modified");
                if (!String.IsNullOrEmpty(tmpStr2))
                {
                    FServerModified = ISO8601TimeToDateTime(tmpStr2);
                } else {
                    FServerModified = EmptyDateTime();
                }
                FRevision = Obj.GetStringValue("rev");
                FSize = Obj.GetIntegerValue("size");
            }
            else
            {
                //is folder
                FFolder = true;
            }
        }

        /// <summary>
        /// Same pattern as the folder's Exists, keyed by the link URL: an empty link gives false at
        /// once, otherwise a fresh link is acquired, tested for null and freed, and any exception
        /// counts as false.
        /// </summary>
        public override bool Exists()
        {
            bool result = false;
            string tmpStr = FLink;
            if (!String.IsNullOrEmpty(tmpStr))
            {
                try
                {
                    TElDropboxDataStorageSharedLink tmpLink = FStorage.AcquireSharedLink(FLink);
                    try
                    {
                        result = (tmpLink != null);
                    }
                    finally
                    {
                        object tmpRef = tmpLink;
                        FreeAndNil(ref tmpRef);
                    }
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the folder methods, nothing checks that FLink is set; the call gets two empty
        /// strings and this object as the target.
        /// </summary>
        public override void Refresh()
        {
            FStorage.SharingGetSharedLinkMetadata(FLink, "", "", this);
        }

        public void Read(System.IO.Stream Stream)
        {
            FStorage.ReadSharedLink(FLink, Stream);
        }

        /// <summary>
        /// Adds a sub-path and a password, both forwarded as given alongside the link URL.
        /// </summary>
        public void Read(string SubPath, string Password, System.IO.Stream Stream)
        {
            FStorage.ReadSharedLink(FLink, SubPath, Password, Stream);
        }

        /// <summary>
        /// Forwards the new settings with the link URL; this object's fields are not changed, so
        /// read them again through Refresh.
        /// </summary>
        public void Modify(TSBDropboxSharedObjectVisibility Visibility, string Password, DateTime Expires, bool RemoveExpiration)
        {
            FStorage.ModifySharedLink(FLink, Visibility, Password, Expires, RemoveExpiration);
        }

        /// <summary>
        /// Revokes by URL only; FLink and the other fields stay as they were.
        /// </summary>
        public void Revoke()
        {
            FStorage.RevokeSharedLink(FLink);
        }

        public string Link
        {
            get
            {
                return FLink;
            }
        }

        public bool CanRevoke
        {
            get
            {
                return FCanRevoke;
            }
        }

        public TSBDropboxSharedObjectVisibility ResolvedVisibility
        {
            get
            {
                return FResolvedVisibility;
            }
        }

        public TSBDropboxSharedObjectVisibility RequestedVisibility
        {
            get
            {
                return FRequestedVisibility;
            }
        }

        public TSBDropboxSharedObjectAccessFailureReason RevokeFailureReason
        {
            get
            {
                return FRevokeFailureReason;
            }
        }

        public DateTime ClientModified
        {
            get
            {
                return FClientModified;
            }
        }

        public DateTime ServerModified
        {
            get
            {
                return FServerModified;
            }
        }

        public string Revision
        {
            get
            {
                return FRevision;
            }
        }

        public long Size
        {
            get
            {
                return FSize;
            }
        }

        public string ID
        {
            get
            {
                return FID;
            }
        }

        public DateTime Expires
        {
            get
            {
                return FExpires;
            }
        }

        public string PathLower
        {
            get
            {
                return FPathLower;
            }
        }

        public TElDropboxTeamMemberInfo TeamMemberInfo
        {
            get
            {
                return FTeamMemberInfo;
            }
        }

        public string ContentOwnerTeamID
        {
            get
            {
                return FContentOwnerTeamID;
            }
        }

        public string ContentOwnerTeamName
        {
            get
            {
                return FContentOwnerTeamName;
            }
        }

        public bool Folder
        {
            get
            {
                return FFolder;
            }
        }
		
		public string Tag
		{
			get
			{
				return FTag;
			}
		}

    }
}
