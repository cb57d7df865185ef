/*
 * Defines model classes for a Dropbox-style storage backend. They turn JSON response objects into
 * typed fields and expose operations that forward to the owning TElDropboxDataStorage. Each class
 * has a Reset that restores unknown, empty or false defaults, and each LoadFromJSON calls Reset
 * first, so a key missing from the JSON ends up at its default rather than keeping an earlier
 * value. Folders and shared files pass their lower-case path, shared folder ID or file ID to the
 * storage. Sharing calls throw error 129088 or 129089 when that ID is empty. Owned sub-objects
 * such as permission sets, sharing info and the property group list are created in constructors
 * and released in Destroy.
 */
using System;
using System.Security.Cryptography;
using System.Collections;
using System.IO;

using SBUtils;
using SBStrUtils;
using SBJSON;
using SBDataStorage;
using SBStringList;
using SBConstants;

#pragma warning disable 1591
namespace SBDropboxDataStorage
{
	#region TElDropboxGroupMembershipInfo

	/// <summary>
	/// One group's entry in a membership listing: the access level, the group's descriptive fields
	/// and flags, and an owned permission set.
	/// </summary>
	public class TElDropboxGroupMembershipInfo : TSBDisposableBase
	{
		/// <summary>
		/// FPermissions must be created before Reset runs, because Reset calls FPermissions.Reset()
		/// and would fail on a null field.
		/// </summary>
		public TElDropboxGroupMembershipInfo() : base(){
			FPermissions = new TElDropboxUserPermissions();
			
			Reset();
		}

		/// <summary>
		/// Reset and the freeing of the permission set run inside try, so base.Destroy still runs
		/// if either throws. The object temporary is needed because a ref argument must match the
		/// parameter type exactly; the result is cast back into the typed field.
		/// </summary>
		public override void Destroy()
		{
			try{
				Reset();
				
				object Tmp = FPermissions;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FPermissions = (TElDropboxUserPermissions)Tmp;
			}
				finally{
				base.Destroy();
			}
		}

		/// <summary>
		/// Every field is returned to its unknown, empty, false or zero value, and the owned
		/// permission set is reset in place rather than replaced.
		/// </summary>
		public void Reset()
		{
			// ObjectAccessLevel
			FAccessLevel = TSBDropboxObjectAccessLevel.alUnknown;

			FGroupName = "";
			FGroupID = "";

			FGroupManagementType = TSBDropboxGroupManagementType.gmtUnknown;
			FGroupType = TSBDropboxGroupType.gtUnknown;

			FIsMember = false;
			FIsOwner = false;
			FSameTeam = false;

			FGroupExternalID = "";
			FMemberCount = 0;

			FPermissions.Reset();

			FInitials = "";
			FIsInherited = false;
		}

		public void LoadFromJSON(TElJsonObject Obj)
		{
			var bObj = default(TElJsonObject);
			var AccLevelStr = default(string);
			
			Reset();
			
			// access_type is an object whose ".tag" string names the level; when the object is
			// absent, FAccessLevel stays alUnknown from the Reset above.
			bObj = Obj.GetObjectIfExists("access_type");
			
			if (bObj != null){
				AccLevelStr = bObj.GetStringValue(".tag", "");
				FAccessLevel = __Global.StrToObjectAccessLevel(AccLevelStr);
			}
			
			// All group-level fields are read only when the "group" object exists; otherwise they
			// keep their Reset defaults, for example FMemberCount stays 0.
			bObj = Obj.GetObjectIfExists("group");
			
			if (bObj != null){
				FGroupName = bObj.GetStringValue("group_name", "");
				FGroupID = bObj.GetStringValue("group_id", "");
			
				var bObj1 = default(TElJsonObject);
				// The management type and group type are nested tagged objects inside "group",
				// each converted from its ".tag" string, and each is skipped independently when
				// absent.
				bObj1 = bObj.GetObjectIfExists("group_management_type");
				
				if (bObj1 != null){
					AccLevelStr = bObj1.GetStringValue(".tag", "");
					FGroupManagementType = __Global.StrToGroupManagementType(AccLevelStr);
				}
				
				bObj1 = bObj.GetObjectIfExists("group_type");
				
				if (bObj1 != null){
					AccLevelStr = bObj1.GetStringValue(".tag", "");
					FGroupType = __Global.StrToGroupType(AccLevelStr);
				}
				
				FIsMember = bObj.GetBooleanValue("is_member", false);
				FIsOwner = bObj.GetBooleanValue("is_owner", false);
				FSameTeam = bObj.GetBooleanValue("same_team", false);
			
				FGroupExternalID = bObj.GetStringValue("group_external_id", "");
				// The integer read is narrowed to int with an explicit cast before storing.
				FMemberCount = (int)bObj.GetIntegerValue("member_count", 0);
			}
			
			var PermissionsArr = default(TElJsonArray);
			// Permissions arrive as an array and are loaded into the existing owned object; with
			// no array the object keeps the state Reset gave it.
			PermissionsArr = Obj.GetArrayIfExists("permissions");
			
			if (PermissionsArr != null){
				FPermissions.LoadFromJSON(PermissionsArr);
			}

			// initials and is_inherited are read from the top-level object, not from the nested
			// "group" object.
			FInitials = Obj.GetStringValue("initials", "");
			FIsInherited = Obj.GetBooleanValue("is_inherited", false);
		}
		public TSBDropboxObjectAccessLevel AccessLevel { get{ return FAccessLevel; } }
		public string GroupName { get{ return FGroupName; } }
		public string GroupID { get{ return FGroupID; } }
		public TSBDropboxGroupManagementType GroupManagementType { get{ return FGroupManagementType; } }
		public TSBDropboxGroupType GroupType { get{ return FGroupType; } }
		public bool IsMember { get{ return FIsMember; } }
		public bool IsOwner { get{ return FIsOwner; } }
		public bool SameTeam { get{ return FSameTeam; } }
		public string GroupExternalID { get{ return FGroupExternalID; } }
		public int MemberCount { get{ return FMemberCount; } }
		public TElDropboxUserPermissions Permissions { get{ return FPermissions; } }
		public string Initials { get{ return FInitials; } }
		public bool IsInherited { get{ return FIsInherited; } }

		protected internal TSBDropboxObjectAccessLevel FAccessLevel;
		protected internal string FGroupName;
		protected internal string FGroupID;
		protected internal TSBDropboxGroupManagementType FGroupManagementType;
		protected internal TSBDropboxGroupType FGroupType;
		protected internal bool FIsMember;
		protected internal bool FIsOwner;
		protected internal bool FSameTeam;
		protected internal string FGroupExternalID;
		protected internal int FMemberCount;
		protected internal TElDropboxUserPermissions FPermissions;
		protected internal string FInitials;
		protected internal bool FIsInherited;
	}
	
	#endregion

	#region TElDropboxInviteeMembershipInfo

	/// <summary>
	/// One invitee's entry in a membership listing: access level, the invitee's email when given,
	/// an owned permission set, and optional details of the matching user account.
	/// </summary>
	public class TElDropboxInviteeMembershipInfo : TSBDisposableBase
	{
		/// <summary>
		/// As with the group entry, the permission set is created before Reset, which resets it.
		/// </summary>
		public TElDropboxInviteeMembershipInfo() : base(){
			FPermissions = new TElDropboxUserPermissions();
			
			Reset();
		}
		public override void Destroy()
		{
			try{
				Reset();
				
				object Tmp = FPermissions;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FPermissions = (TElDropboxUserPermissions)Tmp;
			}
				finally{
				base.Destroy();
			}
		}
		
		/// <summary>
		/// Restores every field to its empty or false default and resets the owned permission set
		/// in place.
		/// </summary>
		public void Reset()
		{
			FAccessLevel = TSBDropboxObjectAccessLevel.alUnknown;
			
			FInviteeEmail = "";
			
			FPermissions.Reset();
			
			FInitials = "";
			FIsInherited = false;
			
			FUserAccountID = "";
			FUserSameTeam = false;
			FUserTeamMemberID = "";
		}
		
		public void LoadFromJSON(TElJsonObject Obj)
		{
			var bObj = default(TElJsonObject);
			var AccLevelStr = default(string);
			
			Reset();
			
			bObj = Obj.GetObjectIfExists("access_type");
			
			if (bObj != null){
				AccLevelStr = bObj.GetStringValue(".tag", "");
				FAccessLevel = __Global.StrToObjectAccessLevel(AccLevelStr);
			}
			
			// "invitee" is a tagged object; only the variant tagged "email" is read, and any other
			// tag leaves FInviteeEmail empty.
			bObj = Obj.GetObjectIfExists("invitee");
			
			if (bObj != null){
				AccLevelStr = bObj.GetStringValue(".tag", "");
			
				if (SBStrUtils.__Global.StringEquals(AccLevelStr, "email")){
					FInviteeEmail = bObj.GetStringValue("email", "");			
				}
			}
			
			var PermissionsArr = default(TElJsonArray);
			PermissionsArr = Obj.GetArrayIfExists("permissions");
			
			if (PermissionsArr != null){
				FPermissions.LoadFromJSON(PermissionsArr);
			}
			
			FInitials = Obj.GetStringValue("initials", "");
			FIsInherited = Obj.GetBooleanValue("is_inherited", false);
			
			// The "user" object is optional; without it the account ID, team flag and team member
			// ID keep their Reset defaults.
			bObj = Obj.GetObjectIfExists("user");
			
			if (bObj != null){
				FUserAccountID = bObj.GetStringValue("account_id", "");
				FUserSameTeam = bObj.GetBooleanValue("same_team", false);
				FUserTeamMemberID = bObj.GetStringValue("team_member_id", "");
			}			
		}
		public TSBDropboxObjectAccessLevel AccessLevel { get{ return FAccessLevel; } }
		public string InviteeEmail { get{ return FInviteeEmail; } }
		public TElDropboxUserPermissions Permissions { get{ return FPermissions; } }
		public string Initials { get{ return FInitials; } }
		public bool IsInherited { get{ return FIsInherited; } }
		public string UserAccountID { get{ return FUserAccountID; } }
		public bool UserSameTeam { get{ return FUserSameTeam; } }
		public string UserTeamMemberID { get{ return FUserTeamMemberID; } }

		protected internal TSBDropboxObjectAccessLevel FAccessLevel;
		protected internal string FInviteeEmail;
		protected internal TElDropboxUserPermissions FPermissions;
		protected internal string FInitials;
		protected internal bool FIsInherited;
	
		protected internal string FUserAccountID;
		protected internal bool FUserSameTeam;
		protected internal string FUserTeamMemberID;
	}
	
	#endregion
	
	#region TElDropboxDataStorageFileSystemObject
	
	/// <summary>
	/// Shared base for file and folder entries. It holds the owning storage, the lower-case and
	/// display paths, the entry's ".tag" string and a search match type, and declares the
	/// operations that subclasses forward to the storage.
	/// </summary>
	public abstract class TElDropboxDataStorageFileSystemObject : TElDropboxDataStorageObject
	{
		public abstract bool IsMetadataObject();
		public abstract bool IsMetadataDirectory();

		public abstract void Delete();
		public abstract void DeletePermanently();
		public abstract TElDropboxDataStorageFileSystemObject Copy(string DestPath, TElCustomDataStorageSecurityHandler NewHandler);
		public abstract TElDropboxDataStorageFileSystemObject Copy(string DestPath, bool AllowSharedFolder, bool AutoRename, TElCustomDataStorageSecurityHandler NewHandler);
		public abstract string CreateCopyReference();
		public abstract void Rename(string DestPath);
		public abstract void Rename(string SourcePath, string DestPath, bool AllowSharedFolder, bool AutoRename);

		/// <summary>
		/// Throws error 129043 when no storage was assigned; Release goes through this check rather
		/// than reading FStorage directly.
		/// </summary>
		protected internal TElDropboxDataStorage GetStorage(){
			if (FStorage == null)
				throw new EElDropboxDataStorageError(129043, "No owner storage assigned");
			return FStorage;
		}
		
		/// <summary>
		/// Reset is virtual, so on a folder this runs the folder override, which also clears ID,
		/// shared folder ID and sharing info before the subclass reads them again. Paths and tag
		/// default to empty strings when missing.
		/// </summary>
		protected internal virtual void LoadFromJSON(TElJsonObject Obj)
		{
			Reset();
		
			FName = Obj.GetStringValue("name");
			
			FTag = Obj.GetStringValue(".tag", "");
			
			FPathLower = Obj.GetStringValue("path_lower", "");
			FPathDisplay = Obj.GetStringValue("path_display", "");
		}
		/// <summary>
		/// Only the storage and match type are set here, and Reset is not called. If it were, a
		/// subclass override such as the folder's would run before the subclass constructor had
		/// created its own sub-objects. Path and tag fields stay at the C# default until Reset or
		/// LoadFromJSON runs.
		/// </summary>
		public TElDropboxDataStorageFileSystemObject(TElDropboxDataStorage AStorage) : base()
		{
			this.FStorage = AStorage;
			FSearchMatchType = TSBDropboxSearchMatchType.dsmtUnspecified;
		}
		/// <summary>
		/// A null source resets this object. Otherwise the base class copies its own fields, and
		/// the Dropbox-specific fields are copied only when the source is also a file-system
		/// object; for other source types they keep their current values.
		/// </summary>
		public override void Assign(TElCustomDataStorageObject Source)
		{
			if (Source == null){
				Reset();
				return;	
			}
			
			base.Assign(Source);
			
			if (Source is TElDropboxDataStorageFileSystemObject){
				FPathLower = (Source as TElDropboxDataStorageFileSystemObject).FPathLower;
				FPathDisplay = (Source as TElDropboxDataStorageFileSystemObject).FPathDisplay;
				FTag = (Source as TElDropboxDataStorageFileSystemObject).FTag;
				FSearchMatchType = (Source as TElDropboxDataStorageFileSystemObject).FSearchMatchType;
			}
		}
		public virtual void Reset()
		{
			FName = "";
			FPathLower = "";
			FPathDisplay = "";
			
			FTag = "";
			FSearchMatchType = TSBDropboxSearchMatchType.dsmtUnspecified;
		}
		/// <summary>
		/// The base accepts any tag; subclasses narrow it, and the folder accepts only "folder".
		/// </summary>
		public virtual bool MatchesTag(string Tag){
			return true;
		}

		/// <summary>
		/// A local variable is used because `this` cannot be passed by ref. The storage receives
		/// its own reference, and the call throws if no storage is assigned.
		/// </summary>
		public void Release()
		{
			TElCustomDataStorageObject Obj = this;
			GetStorage().ReleaseObject(ref Obj);
		}
		
		public string PathLower { get{ return FPathLower; } }
		public string PathDisplay { get{ return FPathDisplay; } }
		
		public string Tag { get{ return FTag; } }
		public TSBDropboxSearchMatchType SearchMatchType { get{ return FSearchMatchType; } }
		
		protected internal string FPathLower;
		protected internal string FPathDisplay;
		protected internal TElDropboxDataStorage FStorage;
		protected internal string FTag;
		protected internal TSBDropboxSearchMatchType FSearchMatchType;
	}
	
	#endregion

	#region  TElDropboxDataStorageFolder
	
	/// <summary>
	/// A folder entry whose queries and changes are forwarded to the storage using its lower-case
	/// path. Shared-folder operations use FSharedFolderID instead.
	/// </summary>
	public class TElDropboxDataStorageFolder : TElDropboxDataStorageFileSystemObject
	{
		protected internal void ClearPropertyGroups()
		{
			
		}

		/// <summary>
		/// The base call resets and reads name, tag and paths first. Then id, the shared folder ID
		/// (empty when the folder is not shared) and, when present, the sharing_info object are
		/// read.
		/// </summary>
		protected internal override void LoadFromJSON(TElJsonObject Obj)
		{
			base.LoadFromJSON(Obj);
			FID = Obj.GetStringValue("id");
			
			FSharedFolderID = Obj.GetStringValue("shared_folder_id", "");
			
			var SharingInfoObj = default(TElJsonObject);
			SharingInfoObj = Obj.GetObjectIfExists("sharing_info");
			
			if (SharingInfoObj != null)
				FSharingInfo.LoadFromJSON(SharingInfoObj);
		}
		/// <summary>
		/// The sharing info and property list are created after the base constructor returns, and
		/// the base constructor does not call the virtual Reset that uses them.
		/// </summary>
		public TElDropboxDataStorageFolder(TElDropboxDataStorage AStorage) : base(AStorage)
		{
			FSharingInfo = new TElDropboxFolderSharingInfo();
			
			FPropertyGroups = new ArrayList();
		}
		/// <summary>
		/// Clears and frees the property list, then frees the sharing info, then runs the base
		/// destruction; the same object temporary pattern is used for each ref call.
		/// </summary>
		public override void Destroy()
		{
			ClearPropertyGroups();
			
			object Tmp = FPropertyGroups;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FPropertyGroups = (ArrayList)Tmp;
			
			Tmp = FSharingInfo;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FSharingInfo = (TElDropboxFolderSharingInfo)Tmp;
			base.Destroy();
		}
		/// <summary>
		/// For a null source the base Reset runs, and the type test below is false, so nothing more
		/// is copied. Sharing info is copied into this folder's own instance through Assign, so the
		/// two folders do not share one object.
		/// </summary>
		public override void Assign(TElCustomDataStorageObject Source)
		{
			base.Assign(Source);
			
			if (Source is TElDropboxDataStorageFolder){
				FID = (Source as TElDropboxDataStorageFolder).FID;
			
				FSharedFolderID = (Source as TElDropboxDataStorageFolder).FSharedFolderID;
			
				FSharingInfo.Assign((Source as TElDropboxDataStorageFolder).FSharingInfo);
			}
		}
		/// <summary>
		/// The copy is bound to the same storage and receives every field through Assign.
		/// </summary>
		public override TElCustomDataStorageObject Clone()
		{
			TElCustomDataStorageObject Res = new TElDropboxDataStorageFolder(FStorage);
			
			Res.Assign(this);
			
			return Res;
		}
		public override void Reset()
		{
			base.Reset();
			
			FID = "";
			
			FSharedFolderID = "";
			FSharingInfo.Reset();
			
			ClearPropertyGroups();
		}
		public override bool MatchesTag(string Tag)
		{
			return SBStrUtils.__Global.StringEquals(Tag, "folder");
		}
		public override bool IsMetadataObject()
		{
			return FStorage.IsMetadataObject(FPathLower);
		}
		public override bool IsMetadataDirectory()
		{
			return FStorage.IsMetadataDirectory(FPathLower);
		}
		/// <summary>
		/// Asks the storage each time using the lower-case path, rather than relying on the fields
		/// loaded earlier.
		/// </summary>
		public override bool Exists()
		{
			return FStorage.ObjectExists(FPathLower);
		}
		/// <summary>
		/// The storage reloads this object's fields in place.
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
		/// The storage's result is cast to the file-system base type; a null result stays null, and
		/// a non-null result of another type throws InvalidCastException.
		/// </summary>
		public override TElDropboxDataStorageFileSystemObject Copy(string DestPath, TElCustomDataStorageSecurityHandler NewHandler)
		{
			var r = default(TElCustomDataStorageObject);
			
			r = FStorage.CopyObject(FPathLower, DestPath, NewHandler);
			
			return (TElDropboxDataStorageFileSystemObject) r;
		}
		public override TElDropboxDataStorageFileSystemObject Copy(string DestPath, bool AllowSharedFolder, bool AutoRename, TElCustomDataStorageSecurityHandler NewHandler)
		{
			var r = default(TElCustomDataStorageObject);
			
			r = FStorage.CopyObject(FPathLower, DestPath, AllowSharedFolder, AutoRename, NewHandler);
			
			return (TElDropboxDataStorageFileSystemObject) r;
		}
		/// <summary>
		/// Returns whatever reference string the storage produces for this folder's lower-case
		/// path.
		/// </summary>
		public override string CreateCopyReference()
		{
			var res = "";
			
			res = FStorage.CreateCopyReference(FPathLower);
			
			return res;
		}
		/// <summary>
		/// This overload passes the folder object itself to the storage, while the four-argument
		/// one passes only this folder's lower-case path.
		/// </summary>
		public override void Rename(string DestPath)
		{
			FStorage.RenameObject(this, DestPath);
		}
		public override void Rename(string SourcePath, string DestPath, bool AllowSharedFolder, bool AutoRename)
		{
			FStorage.RenameObject(FPathLower, DestPath, AllowSharedFolder, AutoRename);
		}
		/// <summary>
		/// The storage fills the caller's list with this folder's contents.
		/// </summary>
		public void List(TElDataStorageObjectList Objects){
			FStorage.List(this, Objects);
		}
		/// <summary>
		/// All search overloads limit the search to this folder's lower-case path.
		/// </summary>
		public void Search(string Query, bool IncludeDeleted, TElDataStorageObjectList Objects){
			FStorage.Search(FPathLower, Query, IncludeDeleted, Objects);
		}
		public void Search(string Query, TElDataStorageObjectList Objects){
			FStorage.Search(FPathLower, Query, Objects);
		}
		public void Search(string Query, TSBDropboxSearchMode SearchMode, TElDataStorageObjectList Objects)
		{
			FStorage.Search(FPathLower, Query, SearchMode, Objects);
		}
		/// <summary>
		/// Paged form: Start and MaxResults select the window, and the storage reports through the
		/// ref parameters whether more results exist and where the next call should start.
		/// </summary>
		public void Search(string Query, int Start, int MaxResults, TSBDropboxSearchMode SearchMode, TElDataStorageObjectList Objects, ref bool MoreResultsAvailable, ref int NextStart)
		{
			FStorage.Search(FPathLower, Query, Start, MaxResults, SearchMode, Objects, ref MoreResultsAvailable, ref NextStart);
		}
		/// <summary>
		/// Each shared-folder operation below requires FSharedFolderID, which is filled by
		/// LoadFromJSON or Share. When it is empty, error 129088 is thrown before any storage call.
		/// </summary>
		public void InviteUsers(TElStringList Users, TSBDropboxObjectAccessLevel AccessLevel, string InvitationMessage, bool Quiet)
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.InviteFolderUsers(FSharedFolderID, Users, AccessLevel, InvitationMessage, Quiet);
		}
		public void RemoveUser(string User, bool LeaveACopy)
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.RemoveFolderUser(FSharedFolderID, User, LeaveACopy);
		}
		public void UpdateUser(string User, TSBDropboxObjectAccessLevel AccessLevel)
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.UpdateFolderUser(FSharedFolderID, User, AccessLevel);
		}
		public void UpdatePolicy(TSBDropboxObjectUserPolicy UserPolicy, TSBDropboxACLUpdatePolicy AclUpdatePolicy, TSBDropboxSharedLinkPolicy SharedLinkPolicy)
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.UpdateFolderPolicy(FSharedFolderID, UserPolicy, AclUpdatePolicy, SharedLinkPolicy);
		}
		/// <summary>
		/// Unlike the other sharing calls, this one does not require an existing ID.
		/// FSharedFolderID is passed by ref so the storage can store the new ID in this object,
		/// which the other sharing calls then use.
		/// </summary>
		public void Share(TSBDropboxObjectUserPolicy UserPolicy, TSBDropboxACLUpdatePolicy AclUpdatePolicy, TSBDropboxSharedLinkPolicy SharedLinkPolicy)
		{
			FStorage.ShareFolder(FPathLower, UserPolicy, AclUpdatePolicy, SharedLinkPolicy, ref FSharedFolderID);
		}
		public void Unshare(bool LeaveACopy)
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.UnshareFolder(FSharedFolderID, LeaveACopy);
		}
		public void Mount()
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.MountFolder(FSharedFolderID);
		}
		public void Unmount()
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.UnmountFolder(FSharedFolderID);
		}
		public void RelinquishAccess(bool LeaveACopy)
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.RelinquishFolderAccess(FSharedFolderID, LeaveACopy);
		}
		/// <summary>
		/// This overload also passes an action set to the storage along with the caller's list to
		/// fill.
		/// </summary>
		public void ListUsers(TElSet Actions, ArrayList List)
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.ListSharedFolderUsers(FSharedFolderID, Actions, List);
		}
		public void ListUsers(ArrayList List)
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.ListSharedFolderUsers(FSharedFolderID, List);
		}
		/// <summary>
		/// Passes the shared folder ID and the target user ID to the storage; the folder must
		/// already be shared.
		/// </summary>
		public void TransferOwnership(string DropboxUserID)
		{
			if (string.IsNullOrEmpty(FSharedFolderID))
				throw new EElDropboxDataStorageError(129088, "Folder is not shared");
			FStorage.TransferSharedFolderOwnership(FSharedFolderID, DropboxUserID);
		}
		public string ID { get{ return FID; } }
		public string SharedFolderID { get{ return FSharedFolderID; } }
		public TElDropboxFolderSharingInfo SharingInfo { get{ return FSharingInfo; } }
		protected internal string FID;

		protected internal string FSharedFolderID;
		protected internal TElDropboxFolderSharingInfo FSharingInfo;

		/// <summary>
		/// Created in the constructor, cleared by Reset and Destroy through ClearPropertyGroups,
		/// and freed in Destroy.
		/// </summary>
		protected internal ArrayList FPropertyGroups;
	}
	
	#endregion
	
	#region TElDropboxDataStorageSharedFile
	
	/// <summary>
	/// A shared file's metadata: policies, preview link, ID, an owned permission set, owner team,
	/// parent shared folder, paths and invitation time. Its operations forward to the storage using
	/// FID.
	/// </summary>
	public class TElDropboxDataStorageSharedFile : TElDropboxDataStorageSharedObject
	{
		/// <summary>
		/// The storage is kept in this class's own field; the permission set is created before
		/// Reset, which resets it.
		/// </summary>
		public TElDropboxDataStorageSharedFile(TElDropboxDataStorage AStorage) : base(){
			FStorage = AStorage;
			
			FPermissions = new TElDropboxSharedFilePermissions();
			
			Reset();
		}
		
		/// <summary>
		/// Reset and the freeing of the permission set are in try, so base.Destroy runs even if
		/// they throw.
		/// </summary>
		public override void Destroy()
		{
			try{
				Reset();
				
				object Tmp = FPermissions;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FPermissions = (TElDropboxSharedFilePermissions)Tmp;
			}
				finally{
				base.Destroy();
			}
		}
		
		/// <summary>
		/// FTimeInvited is set to the library's empty date value so that a missing time_invited can
		/// be told apart.
		/// </summary>
		public void Reset()
		{
			FAclUpdatePolicy = TSBDropboxACLUpdatePolicy.aupUnknown;
			
			FSharedLinkPolicy = TSBDropboxSharedLinkPolicy.slpUnknown;
			
			FMemberPolicy = TSBDropboxObjectUserPolicy.oupUnknown;
			FResolvedMemberPolicy = TSBDropboxObjectUserPolicy.oupUnknown;
			
			FPreviewURL = "";
			
			FName = "";
			FID = "";
			
			FPermissions.Reset();
			
			FOwnerTeamID = "";
			FOwnerTeamName = "";
			
			FParentSharedFolderID = "";
			
			FPathLower = "";
			FPathDisplay = "";
			
			FTimeInvited = SBUtils.__Global.EmptyDateTime();
		}
		
		public void LoadFromJSON(TElJsonObject Obj)
		{
			var bObj1 = default(TElJsonObject);
			var bObj = default(TElJsonObject);
			var arr = default(TElJsonArray);
			var tagStr = default(string);
			
			Reset();
			
			// Each of the four policies sits in its own tagged object under "policy". A policy is
			// converted only when its ".tag" is non-empty; otherwise it stays at the Unknown value
			// from Reset.
			bObj = Obj.GetObjectIfExists("policy");
			
			if (bObj != null){
				bObj1 = bObj.GetObjectIfExists("acl_update_policy");
				
				if (bObj1 != null){
					tagStr = bObj1.GetStringValue(".tag", "");
					
					if (!string.IsNullOrEmpty(tagStr))
						FAclUpdatePolicy = __Global.StrToACLUpdatePolicy(tagStr);
				}
				
				bObj1 = bObj.GetObjectIfExists("shared_link_policy");
				
				if (bObj1 != null){
					tagStr = bObj1.GetStringValue(".tag", "");
					
					if (!string.IsNullOrEmpty(tagStr))
						FSharedLinkPolicy = __Global.StrToSharedLinkPolicy(tagStr);
				}
				
				bObj1 = bObj.GetObjectIfExists("member_policy");
				
				if (bObj1 != null){
					tagStr = bObj1.GetStringValue(".tag", "");
					
					if (!string.IsNullOrEmpty(tagStr))
						FMemberPolicy = __Global.StrToObjectUserPolicy(tagStr);
				}
				
				bObj1 = bObj.GetObjectIfExists("resolved_member_policy");
				
				if (bObj1 != null){
					tagStr = bObj1.GetStringValue(".tag", "");
					
					if (!string.IsNullOrEmpty(tagStr))
						FResolvedMemberPolicy = __Global.StrToObjectUserPolicy(tagStr);
				}
			}
			
			FPreviewURL = Obj.GetStringValue("preview_url", "");
			
			FName = Obj.GetStringValue("name", "");
			FID = Obj.GetStringValue("id", "");
			
			arr = Obj.GetArrayIfExists("permissions");
			
			if (arr != null){
				FPermissions.LoadFromJSON(arr);
			}
			
			// owner_team is optional; its id and name are stored as separate strings.
			bObj = Obj.GetObjectIfExists("owner_team");
			
			if (bObj != null){
				FOwnerTeamID = bObj.GetStringValue("id", "");
				FOwnerTeamName = bObj.GetStringValue("name", "");
			}
			
			FParentSharedFolderID = Obj.GetStringValue("parent_shared_folder_id", "");
			
			FPathLower = Obj.GetStringValue("path_lower", "");
			FPathDisplay = Obj.GetStringValue("path_display", "");
			
			// time_invited is parsed as ISO 8601 only when present and non-empty; otherwise
			// FTimeInvited keeps the empty date.
			tagStr = Obj.GetStringValue("time_invited", "");
			
			if (!string.IsNullOrEmpty(tagStr)){
				FTimeInvited = SBUtils.__Global.ISO8601TimeToDateTime(tagStr);
			}
		}
		
		/// <summary>
		/// Decides existence by fetching a fresh copy by ID. An empty ID returns false with no
		/// request, and any exception during the fetch also gives false. The temporary copy is
		/// freed in finally whether or not the fetch succeeded.
		/// </summary>
		public override bool Exists()
		{
			TElDropboxDataStorageSharedFile f;
			
			bool res = false;
			f = null;
			if (!string.IsNullOrEmpty(FID)){
				
				try{
					f = FStorage.AcquireSharedFile(FID);
					
					res = f != null;
				}
				catch(System.Exception){
					// ignore
				}				
				finally{
					object Tmp = f;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					f = (TElDropboxDataStorageSharedFile)Tmp;
				}
			}
			
			return res;
		}
		
		/// <summary>
		/// Requires FID, else error 129089. The storage reloads this object's metadata in place,
		/// using an empty set built from an empty array.
		/// </summary>
		public override void Refresh()
		{
			if (string.IsNullOrEmpty(FID))
				throw new EElDropboxDataStorageError(129089, "File is not shared");
			FStorage.SharingGetFileMetadata(FID, (TElSet)(new object[]{}), this);
		}
		/// <summary>
		/// Each file sharing operation below requires FID and throws error 129089 before calling
		/// the storage when it is empty.
		/// </summary>
		public void InviteUsers(TElStringList Users, string InvitationMessage, bool IsComment, bool Quiet, TSBDropboxObjectAccessLevel AccessLevel)
		{
			if (string.IsNullOrEmpty(FID))
				throw new EElDropboxDataStorageError(129089, "File is not shared");
			FStorage.InviteFileUsers(FID, Users, InvitationMessage, IsComment, Quiet, AccessLevel);
		}
		public void RemoveUser(string User)
		{
			if (string.IsNullOrEmpty(FID))
				throw new EElDropboxDataStorageError(129089, "File is not shared");
			FStorage.RemoveFileUser(FID, User);
		}
		public void Unshare()
		{
			if (string.IsNullOrEmpty(FID))
				throw new EElDropboxDataStorageError(129089, "File is not shared");
			FStorage.UnshareFile(FID);
		}
		public void UpdateUser(string User, TSBDropboxObjectAccessLevel AccessLevel)
		{
			if (string.IsNullOrEmpty(FID))
				throw new EElDropboxDataStorageError(129089, "File is not shared");
			FStorage.UpdateFileUser(FID, User, AccessLevel);
		}
		public void RelinquishAccess()
		{
			if (string.IsNullOrEmpty(FID))
				throw new EElDropboxDataStorageError(129089, "File is not shared");
			FStorage.RelinquishFileAccess(FID);
		}
		public TSBDropboxACLUpdatePolicy AclUpdatePolicy { get{ return FAclUpdatePolicy; } }
		public TSBDropboxSharedLinkPolicy SharedLinkPolicy { get{ return FSharedLinkPolicy; } }
		public TSBDropboxObjectUserPolicy MemberPolicy { get{ return FMemberPolicy; } }
		public TSBDropboxObjectUserPolicy ResolvedMemberPolicy { get{ return FResolvedMemberPolicy; } }
		public string PreviewURL { get{ return FPreviewURL; } }
		public string ID { get{ return FID; } }
		public TElDropboxSharedFilePermissions Permissions { get{ return FPermissions; } }
		public string OwnerTeamID { get{ return FOwnerTeamID; } }
		public string OwnerTeamName { get{ return FOwnerTeamName; } }
		public string ParentSharedFolderID { get{ return FParentSharedFolderID; } }
		public string PathLower { get{ return FPathLower; } }
		public string PathDisplay { get{ return FPathDisplay; } }
		public DateTime TimeInvited { get{ return FTimeInvited; } }
		
		protected internal TElDropboxDataStorage FStorage;
		
		protected internal TSBDropboxACLUpdatePolicy FAclUpdatePolicy;
		
		protected internal TSBDropboxSharedLinkPolicy FSharedLinkPolicy;
		
		protected internal TSBDropboxObjectUserPolicy FMemberPolicy;
		protected internal TSBDropboxObjectUserPolicy FResolvedMemberPolicy;
		
		protected internal string FPreviewURL;
		
		protected internal string FID;
		protected internal TElDropboxSharedFilePermissions FPermissions;
		
		protected internal string FOwnerTeamID;
		protected internal string FOwnerTeamName;
		
		protected internal string FParentSharedFolderID;
		
		protected internal string FPathLower;
		protected internal string FPathDisplay;
		
		protected internal DateTime FTimeInvited;
	}
	#endregion

}

#pragma warning restore 1591
