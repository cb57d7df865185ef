using SBJSON;

namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// Represents a permission object descrining access rigths to the object throughout the cloud.
	/// These objects can describe a concrete user, all users in a certain domain or all users at all.
	/// </summary>
	public class TElGoogleDrivePermission : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// A list of additional roles for this user.
		/// </summary>
		protected internal string[] FAdditionalRoles;

		/// <summary>
		/// The authentication key this permission pertains to.
		/// </summary>
		protected internal string FAuthKey;

		/// <summary>
		/// The ETag of the permission.
		/// </summary>
		protected internal string FETag;

		/// <summary>
		/// The ID of this permission.
		/// </summary>
		protected internal string FID;

		/// <summary>
		/// The name for this permission.
		/// </summary>
		protected internal string FName;

		/// <summary>
		/// The object this permission pertains to.
		/// </summary>
		protected internal TElGoogleDriveDataStorageObject FOwner;

		/// <summary>
		/// A link to the profile photo, if available.
		/// </summary>
		protected internal string FPhotoLink;

		/// <summary>
		/// The user role for this permission.
		/// </summary>
		protected internal TSBGoogleDriveUserRole FRole;

		/// <summary>
		/// The scope of this permission.
		/// </summary>
		protected internal TSBGoogleDrivePermissionScope FScope;

		/// <summary>
		/// The email address or domain for this permission.
		/// </summary>
		protected internal string FValue;

		/// <summary>
		/// Indicates whether or not access to this object is granted to users who have a link to it.
		/// </summary>
		protected internal bool FWithLink;

		/// <summary>
		/// Assigns the specified object.
		/// </summary>
		/// <param name="Source">Another object to take data from.</param>
		protected internal void Assign(TElGoogleDrivePermission Source)
		{
			// The roles array is cloned so each instance owns its own array. The owner is not
			// copied; Clone sets it through the constructor.
			FScope = Source.FScope;
			FAdditionalRoles = SBUtils.__Global.CloneArray(Source.FAdditionalRoles);
			FAuthKey = Source.FAuthKey;
			FETag = Source.FETag;
			FID = Source.FID;
			FName = Source.FName;
			FPhotoLink = Source.FPhotoLink;
			FRole = Source.FRole;
			FValue = Source.FValue;
			FWithLink = Source.FWithLink;
		}

		protected internal void Clear()
		{
			FAuthKey = SBStrUtils.__Global.EmptyString;
			FETag = SBStrUtils.__Global.EmptyString;
			FID = SBStrUtils.__Global.EmptyString;
			FName = SBStrUtils.__Global.EmptyString;
			FPhotoLink = SBStrUtils.__Global.EmptyString;
			FRole = TSBGoogleDriveUserRole.gdurReader;
			FScope = TSBGoogleDrivePermissionScope.gdpsUser;
			FValue = SBStrUtils.__Global.EmptyString;
			FWithLink = false;
			// These are the same defaults as the constructor: reader role, user scope and no
			// additional roles.
			SBUtils.__Global.SetLength(ref FAdditionalRoles, 0);
		}

		/// <summary>
		/// Gets the <see cref="TElGoogleDriveDataStorage"/> instance this object belongs to.
		/// </summary>
		/// <returns>The <see cref="TElGoogleDriveDataStorage"/> instance this object belongs to.</returns>
		/// <exception cref="EElGoogleDriveDataStorageError">Google Drive storage not found.</exception>
		protected internal TElGoogleDriveDataStorage GetStorage()
		{
			if (FOwner == null)
				throw new EElGoogleDriveDataStorageError(129043, "Google Drive data storage not found");

			return FOwner.GetStorage();
		}

		/// <summary>
		/// Loads JSON representation of a permission into the current instance.
		/// </summary>
		/// <param name="Data">A JSON object representing a permission.</param>
		/// <param name="Update">Indicates weather or not nullify instance properties not specified in the JSON string.</param>
		/// <exception cref="EElGoogleDriveDataStorageError">Unexpected object kind.</exception>
		protected internal void Load(TElJsonObject Data, bool Update)
		{
			if (!Update)
				Clear();

			string Kind = Data.GetStringValue("kind", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringIsEmpty(Kind) && !SBStrUtils.__Global.StringEquals(Kind, "drive#permission", true))
				throw new EElGoogleDriveDataStorageError(129067,
					"Unexpected object kind: {0}; expected: {1}", Kind, "drive#permission");

			// Unlike the fields below, a missing etag resets FETag to empty even when Update is
			// set, so a reply without an etag drops the stored one.
			FETag = Data.GetStringValue("etag", SBStrUtils.__Global.EmptyString);
			FID = Data.GetStringValue("id", FID);
			FName = Data.GetStringValue("name", FName);
			FAuthKey = Data.GetStringValue("authKey", FAuthKey);
			FWithLink = Data.GetBooleanValue("withLink", FWithLink);
			FPhotoLink = Data.GetStringValue("photoLink", FPhotoLink);
			FValue = Data.GetStringValue("value", FValue);
			// An absent type or role is passed as an empty string, and the current scope or role
			// serves as the fallback.
			FScope = __Global.StrToAccountTypeDef(Data.GetStringValue("type", SBStrUtils.__Global.EmptyString), FScope);
			FRole = __Global.StrToUserRoleDef(Data.GetStringValue("role", SBStrUtils.__Global.EmptyString), FRole);
			// Additional roles are replaced only when the array is present. On a full load Clear
			// has already emptied them.
			LoadAdditionalRoles(Data.GetArrayIfExists("additionalRoles"));
		}

		/// <summary>
		/// Loads an array of additional roles from a JSON array.
		/// </summary>
		/// <param name="Data">A JSON array containing role names.</param>
		protected internal void LoadAdditionalRoles(TElJsonArray Data)
		{
			// A missing array leaves the current roles untouched.
			if (Data == null)
				return;

			SBUtils.__Global.ReleaseArray(ref FAdditionalRoles);
			FAdditionalRoles = __Global.JsonArrayToStringArray(Data);
		}

		/// <summary>
		/// Checks whether the commenter role is among the additional roles.
		/// </summary>
		/// <returns><c>true</c> if the commenter role is present; otherwise <c>false</c>.</returns>
		protected internal bool GetCommenter()
		{
			// A null array is treated as empty, and the role name is matched case-insensitively.
			int Length = FAdditionalRoles != null ? FAdditionalRoles.Length : 0;
			for (int i = 0; i <= Length - 1; i++)
				if (SBStrUtils.__Global.StringEquals(FAdditionalRoles[i], "commenter", true))
					return true;

			return false;
		}

		/// <summary>
		/// Updates the property in the cloud.
		/// </summary>
		/// <param name="Value">New value of the property.</param>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		protected internal void SetCommenter(bool Value)
		{
			// True sends exactly one additional role, "commenter", and false sends none. Other
			// additional roles held locally are not included.
			string[] Roles = null;
			if (Value)
			{
				SBUtils.__Global.SetLength(ref Roles, 1);
				Roles[0] = "commenter";
			}
			else
				SBUtils.__Global.SetLength(ref Roles, 0);

			// The current role is sent again unchanged together with the stored ETag. Local fields
			// change only through the instance passed as the last argument.
			GetStorage().PermissionSet(FOwner.ID, FID, FETag, FRole, Roles, false, true, false, SBStrUtils.__Global.EmptyString, this);
		}

		/// <summary>
		/// Updates the property in the cloud.
		/// </summary>
		/// <param name="Value">New value of the property.</param>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		protected internal void SetRole(TSBGoogleDriveUserRole Value)
		{
			string[] Roles = null;
			SBUtils.__Global.SetLength(ref Roles, 0);

			// The server is called only when the role actually differs, and no additional roles
			// are sent. FRole itself is not assigned here.
			if (FRole != Value)
				GetStorage().PermissionSet(FOwner.ID, FID, FETag, Value, Roles, true, false, false, SBStrUtils.__Global.EmptyString, this);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="TElGoogleDrivePermission"/> with the specified owner object.
		/// </summary>
		/// <param name="AOwner">The object this permission pertains to.</param>
		public TElGoogleDrivePermission(TElGoogleDriveDataStorageObject AOwner) 
		{
			FOwner = AOwner;
			FAuthKey = SBStrUtils.__Global.EmptyString;
			FETag = SBStrUtils.__Global.EmptyString;
			FID = SBStrUtils.__Global.EmptyString;
			FName = SBStrUtils.__Global.EmptyString;
			FPhotoLink = SBStrUtils.__Global.EmptyString;
			FRole = TSBGoogleDriveUserRole.gdurReader;
			FScope = TSBGoogleDrivePermissionScope.gdpsUser;
			FValue = SBStrUtils.__Global.EmptyString;
			FWithLink = false;
			SBUtils.__Global.SetLength(ref FAdditionalRoles, 0);
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FAuthKey);
			SBUtils.__Global.ReleaseString(ref FETag);
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FName);
			SBUtils.__Global.ReleaseString(ref FPhotoLink);
			SBUtils.__Global.ReleaseString(ref FValue);
			SBUtils.__Global.ReleaseArray(ref FAdditionalRoles);
			base.Destroy();
		}

		/// <summary>
		/// Clones this instance of the <see cref="TElGoogleDrivePermission"/>.
		/// </summary>
		/// <returns>A copy of this instance of the <see cref="TElGoogleDrivePermission"/>.</returns>
		public TElGoogleDrivePermission Clone()
		{
			// The clone shares the owner but is not added to the owner's permission list.
			TElGoogleDrivePermission Result = new TElGoogleDrivePermission(FOwner);
			Result.Assign(this);

			return Result;
		}

		/// <summary>
		/// Deletes this permission from storage.
		/// </summary>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public void Delete()
		{
			// The server delete runs first. If it throws, the permission stays in the list and
			// keeps its owner.
			GetStorage().PermissionDelete(FOwner.ID, FID, FETag);
			// The permission is removed but not destroyed. The cleared owner makes later cloud
			// calls throw.
			FOwner.Permissions.FList.Remove(this);
			FOwner = null;
		}

		/// <summary>
		/// Refreshes this instance of the <see cref="TElGoogleDrivePermission"/>.
		/// </summary>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public void Refresh()
		{
			// This field list matches the one used by the collection's Add and Refresh, so Load
			// sees the same keys every time.
			GetStorage().PermissionGet(FOwner.ID, FID, FETag, "additionalRoles,authKey,domain,emailAddress,etag,id,kind,name,photoLink,role,type,value,withLink", this);
		}

		/// <summary>
		/// Makes a new user with this permission the owner of the file.
		/// </summary>
		/// <remarks>
		/// The object will be unusable after this method returns.
		/// </remarks>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public void TransferOwnership()
		{
			string[] Roles = null;
			SBUtils.__Global.SetLength(ref Roles, 0);
			// The owner role is sent with an empty additional-roles array.
			GetStorage().PermissionSet(FOwner.ID, FID, FETag, TSBGoogleDriveUserRole.gdurOwner, Roles, true, false, true, SBStrUtils.__Global.EmptyString, this);
		}

		/// <summary>
		/// The authentication key this permission pertains to.
		/// </summary>
		public string AuthKey
		{
			get
			{
				return FAuthKey;
			}
		}

		/// <summary>
		/// Indicates whether the commenter role is granted with this permission.
		/// </summary>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public bool Commenter
		{
			get
			{
				return GetCommenter();
			}
			set
			{
				SetCommenter(value);
			}
		}

		/// <summary>
		/// The ETag of the permission.
		/// </summary>
		public string ETag
		{
			get
			{
				return FETag;
			}
		}

		/// <summary>
		/// The ID of this permission.
		/// </summary>
		public string ID
		{
			get
			{
				return FID;
			}
		}

		/// <summary>
		/// The name for this permission.
		/// </summary>
		public string Name
		{
			get
			{
				return FName;
			}
		}

		/// <summary>
		/// The object this permission pertains to.
		/// </summary>
		public TElGoogleDriveDataStorageObject Owner
		{
			get
			{
				return FOwner;
			}
		}

		/// <summary>
		/// A link to the profile photo, if available.
		/// </summary>
		public string PhotoLink
		{
			get
			{
				return FPhotoLink;
			}
		}

		/// <summary>
		/// Indicates the user role for this permission.
		/// </summary>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public TSBGoogleDriveUserRole Role
		{
			get
			{
				return FRole;
			}
			set
			{
				SetRole(value);
			}
		}

		/// <summary>
		/// The scope of the permission object.
		/// </summary>
		public TSBGoogleDrivePermissionScope Scope
		{
			get
			{
				return FScope;
			}
		}

		/// <summary>
		/// The email address or domain for this permission.
		/// </summary>
		public string Value
		{
			get
			{
				return FValue;
			}
		}

		/// <summary>
		/// Indicates whether or not access to this object is granted to users who have a link to it.
		/// </summary>
		public bool WithLink
		{
			get
			{
				return FWithLink;
			}
		}
	}
}
