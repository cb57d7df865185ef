using SBJSON;

namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// Represents a custom public or private property attached to a file or a folder.
	/// </summary>
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElGoogleDriveProperty : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// The ETag value of the property.
		/// </summary>
		protected internal string FETag;

		/// <summary>
		/// The key for this property.
		/// </summary>
		protected internal string FKey;

		/// <summary>
		/// The owner object for this property.
		/// </summary>
		protected internal TElGoogleDriveDataStorageObject FOwner;

		/// <summary>
		/// The value of this property.
		/// </summary>
		protected internal string FValue;

		/// <summary>
		/// The visibilty of this property.
		/// </summary>
		protected internal TSBGoogleDrivePropertyVisibility FVisibility;

		/// <summary>
		/// Assigns the specified instance to this one.
		/// </summary>
		/// <param name="Source">Another instance.</param>
		protected internal void Assign(TElGoogleDriveProperty Source)
		{
			// The owner is not copied; Clone sets it through the constructor.
			FETag = Source.FETag;
			FKey = Source.FKey;
			FValue = Source.FValue;
			FVisibility = Source.FVisibility;
		}

		protected internal void Clear()
		{
			FETag = SBStrUtils.__Global.EmptyString;
			FKey = SBStrUtils.__Global.EmptyString;
			FValue = SBStrUtils.__Global.EmptyString;
			// These are the same defaults as the constructor, including private visibility.
			FVisibility = TSBGoogleDrivePropertyVisibility.gdpvPrivate;
		}

		/// <summary>
		/// Gets the <see cref="TElGoogleDriveDataStorage"/> instance this object belongs to.
		/// </summary>
		/// <returns>The <see cref="TElGoogleDriveDataStorage"/> instance this object belongs to.</returns>
		/// <exception cref="EElGoogleDriveDataStorageError">Google Drive storage not found.</exception>
		protected internal TElGoogleDriveDataStorage GetStorage()
		{
			if (FOwner == null)
				throw new EElGoogleDriveDataStorageError(129043,
					"Google Drive data storage not found");

			return FOwner.GetStorage();
		}

		/// <summary>
		/// Loads JSON representation of a property into the object.
		/// </summary>
		/// <param name="Data">A JSON object representing a file property.</param>
		/// <param name="Update">Indicates weather or not nullify instance properties not specified in the JSON string.</param>
		/// <exception cref="EElGoogleDriveDataStorageError">Unexpected object kind.</exception>
		protected internal void Load(TElJsonObject Data, bool Update)
		{
			if (!Update)
				Clear();

			string Kind = Data.GetStringValue("kind", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringIsEmpty(Kind) && !SBStrUtils.__Global.StringEquals(Kind, "drive#property", true))
				throw new EElGoogleDriveDataStorageError(129067,
					"Unexpected object kind: {0}; expected: {1}", Kind, "drive#property");

			FETag = Data.GetStringValue("etag", FETag);
			FKey = Data.GetStringValue("key");
			// The current visibility is passed as the fallback for the visibility string.
			FVisibility = __Global.StrToVisibilityDef(Data.GetStringValue("visibility"), FVisibility);
			FValue = Data.GetStringValue("value", FValue);
		}

		/// <summary>
		/// Updates the property in the cloud.
		/// </summary>
		/// <param name="Value">The new value of the property.</param>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		protected internal void SetValue(string Value)
		{
			// Unlike the reply's content setter, there is no equality check here, so every
			// assignment calls the server. FValue is not set here; the property itself is passed
			// as the last argument. The key, visibility and stored ETag all go with the request.
			GetStorage().PropertySet(FOwner.ID, FKey, FVisibility, Value, FETag, "etag,key,kind,value,visibility", this);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="TElGoogleDriveProperty"/> with the given owner.
		/// </summary>
		/// <param name="AOwner">The owner object of this property.</param>
		public TElGoogleDriveProperty(TElGoogleDriveDataStorageObject AOwner) 
		{
			FOwner = AOwner;
			FETag = SBStrUtils.__Global.EmptyString;
			FKey = SBStrUtils.__Global.EmptyString;
			FValue = SBStrUtils.__Global.EmptyString;
			FVisibility = TSBGoogleDrivePropertyVisibility.gdpvPrivate;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FETag);
			SBUtils.__Global.ReleaseString(ref FKey);
			SBUtils.__Global.ReleaseString(ref FValue);
			FOwner = null;
			base.Destroy();
		}

		/// <summary>
		/// Clones this instance of the <see cref="TElGoogleDriveProperty"/>.
		/// </summary>
		/// <returns>A copy of this instance of the <see cref="TElGoogleDriveProperty"/>.</returns>
		public TElGoogleDriveProperty Clone()
		{
			// The clone shares the owner but is not added to the owner's property list.
			TElGoogleDriveProperty Result = new TElGoogleDriveProperty(FOwner);
			Result.Assign(this);

			return Result;
		}

		/// <summary>
		/// Deletes the property from both local and remote storage.
		/// </summary>
		/// <remarks>The object is unusable after this method returns.</remarks>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public void Delete()
		{
			// The property is identified by key plus visibility, so both must match the server
			// copy. If the delete throws, the local list is left untouched.
			GetStorage().PropertyDelete(FOwner.ID, FKey, FVisibility, FETag);
			// The property is removed but not destroyed. The cleared owner makes later cloud calls
			// throw.
			FOwner.FProperties.FList.Remove(this);
			FOwner = null;
		}

		/// <summary>
		/// Refreshes the instance from the cloud storage.
		/// </summary>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public void Refresh()
		{
			// Like Delete, this identifies the property by key, visibility and ETag.
			GetStorage().PropertyGet(FOwner.ID, FKey, FVisibility, FETag, "etag,key,kind,value,visibility", true, this);
		}

		/// <summary>
		/// The ETag value of the property.
		/// </summary>
		public string ETag
		{
			get
			{
				return FETag;
			}
		}

		/// <summary>
		/// The key for this property.
		/// </summary>
		public string Key
		{
			get
			{
				return FKey;
			}
		}

		/// <summary>
		/// The value of this property.
		/// </summary>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public string Value
		{
			get
			{
				return FValue;
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// The visibilty of this property.
		/// </summary>
		public TSBGoogleDrivePropertyVisibility Visibility
		{
			get
			{
				return FVisibility;
			}
		}
	}
}
