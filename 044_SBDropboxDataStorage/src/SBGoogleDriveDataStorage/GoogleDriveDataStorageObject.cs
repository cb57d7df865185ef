/*
 * Represents one Google Drive file or folder as a local object that is filled from the service's
 * JSON file resource and passes changes and actions to its owning storage. Load copies values out
 * of a parsed JSON object, either rebuilding all state or overlaying only the keys present. The
 * setters for description, modified date and labels build a small JSON patch and hand it, with the
 * cached ID and ETag, to the storage's FilePatch. Copy, delete, move, trash and similar actions
 * delegate to the storage through GetStorage, which throws when no storage is attached. The folder
 * subclass adds a web view link plus listing and creation calls, and each class exposes a
 * MetaClass singleton that builds instances bound to a given storage.
 */
namespace SBGoogleDriveDataStorage
{
	using System;
	using System.Collections;
	using System.IO;
	
	using SBTypes;
	using SBUtils;
	
	using SBJSON;
	using SBStrUtils;
	
	using SBDataStorage;
	
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElGoogleDriveDataStorageObject : TElCustomDataStorageObject
	{
		/// <summary>
		/// Fields below cache the last loaded JSON values; only the Set* methods and Load change
		/// them after construction.
		/// </summary>
		protected internal System.String FAlternateLink;
		protected internal System.Boolean FAppDataContents;
		protected internal TElGoogleDriveComments FComments;
		protected internal System.DateTime FCreatedDate;
		protected internal System.String FDescription;
		protected internal System.Boolean FEditable;
		/// <summary>
		/// Passed with every patch, get, touch and trash call to the storage; Load replaces it on
		/// each call, even in update mode.
		/// </summary>
		protected internal System.String FETag;
		protected internal System.Boolean FExplicitlyTrashed;
		protected internal System.String FIconLink;
		protected internal System.String FID;
		protected internal System.Boolean FHidden;
		protected internal System.String FKind;
		protected internal TElGoogleDriveUser FLastModifyingUser;
		protected internal System.String FLastModifyingUserName;
		protected internal System.DateTime FLastViewedByMeDate;
		protected internal System.String FMimeType;
		protected internal System.DateTime FModifiedByMeDate;
		protected internal System.DateTime FModifiedDate;
		/// <summary>
		/// Holds the strings of the "ownerNames" JSON array in order; this array is returned
		/// directly by OwnerNames.
		/// </summary>
		protected internal System.String[] FOwnerNames;
		/// <summary>
		/// Holds TElGoogleDriveUser instances created by LoadOwners; ClearOwners frees them, so
		/// entries must not be shared with other objects.
		/// </summary>
		protected internal ArrayList FOwners;
		/// <summary>
		/// Parent folder IDs taken from the "id" member of each "parents" entry; GetParent reads
		/// it.
		/// </summary>
		protected internal System.String[] FParents;
		protected internal TElGoogleDrivePermissions FPermissions;
		protected internal TElGoogleDriveProperties FProperties;
		protected internal System.Boolean FRestricted;
		protected internal System.String FSelfLink;
		protected internal System.Boolean FShared;
		protected internal System.DateTime FSharedWithMeDate;
		protected internal System.Boolean FStarred;
		/// <summary>
		/// Set once by the constructor and cleared in Destroy; GetStorage throws while it is null.
		/// </summary>
		protected internal TElGoogleDriveDataStorage FStorage;
		protected internal System.String FThumbnailLink;
		protected internal System.Boolean FTrashed;
		/// <summary>
		/// Stays null until a JSON response carries "userPermission"; Clear, Destroy and a failed
		/// full load free it again.
		/// </summary>
		protected internal TElGoogleDrivePermission FUserPermission;
		protected internal System.Boolean FViewed;
		protected internal System.String FWebContentLink;
		protected internal System.Boolean FWritersCanShare;
        /// <summary>
        /// Frees every owner object and empties the list. Each slot is set to null before its owner
        /// is freed, so the list never points at a freed object while the loop runs.
        /// </summary>
        protected internal void ClearOwners()
        {
         	Int32 I;
         	TElGoogleDriveUser Owner;
         	object Obj;
         	
         	// An empty list skips both the loop and the Clear call.
         	if (FOwners.Count != 0)
         	{
         		for (I = 0; I <= FOwners.Count - 1; I++)
         		{
         			Owner = FOwners[I] as TElGoogleDriveUser;
         			
         			FOwners[I] = null;
         			Obj = Owner;
         			SBUtils.__Global.FreeAndNil(ref Obj);
         		}
         		
         		FOwners.Clear();
         	}
        }
        
        /// <summary>
        /// Virtual so the ID property can be served differently by a subclass; here it returns the
        /// cached value.
        /// </summary>
        protected internal virtual System.String GetID()
        {
        	return FID;
        }
        
        /// <summary>
        /// Every storage-backed action goes through here, so an object whose storage was never set,
        /// or was dropped by Destroy, fails with error 129043 instead of a NullReferenceException.
        /// </summary>
        protected internal TElGoogleDriveDataStorage GetStorage()
        {
        	if (FStorage == null)
        		throw new EElGoogleDriveDataStorageError(129043, "Google Drive data storage not found");
        	
        	
        	return FStorage;
        }
        
        /// <summary>
        /// With Update false, the object is reset and rebuilt from Data, and the resource kind is
        /// checked. With Update true, a key missing from Data keeps its current value, so a partial
        /// response can be merged into an existing object. Clear is virtual, so a subclass reset
        /// also runs during a full load.
        /// </summary>
        protected internal virtual void Load(TElJsonObject Data, System.Boolean Update)
        {
        	System.Int32 I;
        	TElJsonObject Tmp;
        	TElJsonArray Arr;
        	object Owner;
        	
        	if (!Update)
        	{
        		Clear();
        		
        		// A full load requires kind "drive#file"; any other value throws error 129069.
        		// Folders pass through this same check via base.Load.
        		FKind = Data.GetStringValue("kind");
        		if (!SBStrUtils.__Global.StringEquals(FKind, "drive#file"))
        			throw new EElGoogleDriveDataStorageError(129069, "Invalid server response received");
        		// No fallback here: after Clear, a missing "id" leaves the ID at the
        		// GetStringValue default.
        		FID = Data.GetStringValue("id");
        	}
        	else
        	{
        		// In update mode kind is not validated; the old value is kept when the key is
        		// absent.
        		FKind = Data.GetStringValue("kind", FKind);
        		FID = Data.GetStringValue("id", FID);
        	}
        	
        	FAlternateLink = Data.GetStringValue("alternateLink", FAlternateLink);
        	FAppDataContents = Data.GetBooleanValue("appDataContents", FAppDataContents);
        	FDescription = Data.GetStringValue("description", FDescription);
        	FEditable = Data.GetBooleanValue("editable", FEditable);
        	// Unlike the other strings, the fallback is the empty string rather than the current
        	// value, so a response without "etag" drops the cached one even in update mode.
        	FETag = Data.GetStringValue("etag", SBStrUtils.__Global.EmptyString);
        	FExplicitlyTrashed = Data.GetBooleanValue("explicitlyTrashed", FExplicitlyTrashed);
        	FIconLink = Data.GetStringValue("iconLink", FIconLink);
        	FLastModifyingUserName = Data.GetStringValue("lastModifyingUserName", FLastModifyingUserName);
        	FMimeType = Data.GetStringValue("mimeType", FMimeType);
        	// The display name comes from the "title" key and goes into the base class FName
        	// field.
        	FName = Data.GetStringValue("title", FName);
        	FSelfLink = Data.GetStringValue("selfLink", FSelfLink);
        	FShared = Data.GetBooleanValue("shared", FShared);
        	FThumbnailLink = Data.GetStringValue("thumbnailLink", FThumbnailLink);
        	FWebContentLink = Data.GetStringValue("webContentLink", FWebContentLink);
        	FWritersCanShare = Data.GetBooleanValue("writersCanShare", FWritersCanShare);
        	
        	// Each date is re-parsed on every load, with an empty string used when the key is
        	// absent, so these fields are overwritten rather than kept in update mode.
        	FCreatedDate = __Global.ParseGoogleDriveDateTime(Data.GetStringValue("createdDate", SBStrUtils.__Global.EmptyString));
        	FLastViewedByMeDate = __Global.ParseGoogleDriveDateTime(Data.GetStringValue("lastViewedByMeDate", SBStrUtils.__Global.EmptyString));
        	FModifiedByMeDate = __Global.ParseGoogleDriveDateTime(Data.GetStringValue("modifiedByMeDate", SBStrUtils.__Global.EmptyString));
        	FModifiedDate = __Global.ParseGoogleDriveDateTime(Data.GetStringValue("modifiedDate", SBStrUtils.__Global.EmptyString));
        	FSharedWithMeDate = __Global.ParseGoogleDriveDateTime(Data.GetStringValue("sharedWithMeDate", SBStrUtils.__Global.EmptyString));
        	
        	// Label flags live in a nested "labels" object; when it is absent all five flags keep
        	// their values.
        	Tmp = Data.GetObjectIfExists("labels");
        	if (Tmp != null)
        	{
        		FHidden = Tmp.GetBooleanValue("hidden", FHidden);
        		FRestricted = Tmp.GetBooleanValue("restricted", FRestricted);
        		FStarred = Tmp.GetBooleanValue("starred", FStarred);
        		FTrashed = Tmp.GetBooleanValue("trashed", FTrashed);
        		FViewed = Tmp.GetBooleanValue("viewed", FViewed);
        	}
        	Arr = Data.GetArrayIfExists("ownerNames");
        	if (Arr != null)
        	{
        		// The array is resized to match the JSON array, so entries from an earlier, longer
        		// list do not linger; a non-string item becomes the empty string.
        		SBUtils.__Global.SetLength(ref FOwnerNames, Arr.Length);
        		for (I = 0; I <= Arr.Length - 1; I++)
        		{
         			FOwnerNames[I] = Arr.GetStringValue(I, SBStrUtils.__Global.EmptyString);
        		}
        	}
        	
        	// Owners are rebuilt from scratch by LoadOwners whenever the key is present; when it
        	// is absent the existing list stays as is.
        	Arr = Data.GetArrayIfExists("owners");
        	if (Arr != null)
        		LoadOwners(Arr);
        	
        	Arr = Data.GetArrayIfExists("parents");
        	if (Arr != null)
        	{
        		// Only object entries with an "id" fill a slot. For example
        		// [{"id":"A"},{"id":"B"}] gives Parents ["A","B"], and Parent then returns empty
        		// because there are two.
        		SBUtils.__Global.SetLength(ref FParents, Arr.Length);
        		for (I = 0; I <= Arr.Length - 1; I++)
        		{
         			Tmp = Arr.GetObjectIfExists(I);
         			if (Tmp != null)
         				FParents[I] = Tmp.GetStringValue("id", SBStrUtils.__Global.EmptyString);
        		}
        	}
        	
        	Tmp = Data.GetObjectIfExists("lastModifyingUser");
        	if (Tmp != null)
        	{
        		// The user object is created lazily and reused on later loads, so an update merges
        		// into the existing instance.
        		if (FLastModifyingUser == null)
        			FLastModifyingUser = new TElGoogleDriveUser();
        		
        		
        		try
        		{
        			FLastModifyingUser.Load(Tmp, Update);
        		}
        		catch (System.Exception E)
        		{
         			// When the handler returns true the exception propagates unchanged. Otherwise
         			// the failure is swallowed and the rest of the fields stay loaded.
         			if (SBUtils.__Global.DefaultExceptionHandler(E))
        				throw;
        			
        			
        			// After a failed full load the partly filled user is discarded; after a failed
        			// update the previous object is kept.
        			if (!Update)
        			{
        				Owner = FLastModifyingUser;
        				SBUtils.__Global.FreeAndNil(ref Owner);
        				FLastModifyingUser = (TElGoogleDriveUser)Owner;
        			}
        		}
        	}
        	
        	Tmp = Data.GetObjectIfExists("userPermission");
        	if (Tmp != null)
        	{
        		// The permission is created with this object as its argument, and follows the same
        		// create-once, reuse-on-update pattern as the user above.
        		if (FUserPermission == null)
        			FUserPermission = new TElGoogleDrivePermission(this);
        		
        		
        		try
        		{
        			FUserPermission.Load(Tmp, Update);
        		}
        		catch (System.Exception E)
        		{
         			if (SBUtils.__Global.DefaultExceptionHandler(E))
        				throw;
        			
        			
        			// As with the user, only a full load frees the permission when its load fails.
        			if (!Update)
        			{
        				Owner = FUserPermission;
        				SBUtils.__Global.FreeAndNil(ref Owner);
        				FUserPermission = (TElGoogleDrivePermission)Owner;
        			}
        		}
        	}
        }
        
        /// <summary>
        /// Replaces the owner list with users built from each object element of Arr; non-object
        /// elements are skipped.
        /// </summary>
        protected internal void LoadOwners(TElJsonArray Arr)
        {
         	Int32 I;
         	TElJsonObject Tmp;
         	TElGoogleDriveUser Owner;
         	object Obj;
         	
         	// Existing owners are freed first, so calling this twice does not duplicate entries.
         	ClearOwners();
         	
         	for (I = 0; I <= Arr.Length - 1; I++)
         	{
         		Tmp = Arr.GetObjectIfExists(I);
         		if (Tmp != null) 
         		{
         			Owner = new TElGoogleDriveUser();
         			try
         			{
         				Owner.Load(Tmp, false);
         				// An owner is added only after its Load succeeds, so the list never holds
         				// a half-loaded user.
         				FOwners.Add(Owner);
         			}
         			catch (System.Exception E)
         			{
         				if (SBUtils.__Global.DefaultExceptionHandler(E))
         					throw;
         				
         				
         				// A failed owner is freed and not added, unless the handler asked for the
         				// exception to be rethrown.
         				Obj = Owner;
         				SBUtils.__Global.FreeAndNil(ref Obj);
         				Owner = (TElGoogleDriveUser)Obj;
         			}
         		}
         	}
        }
        
        /// <summary>
        /// Sends only when the value differs from the cached one, as a patch body {"description":
        /// Value}. The local field is not assigned here; this object is passed as FilePatch's last
        /// argument.
        /// </summary>
        protected internal void SetDescription(System.String Value)
        {
        	TElJsonObject Entry;
        	
        	if (!SBStrUtils.__Global.StringEquals(FDescription, Value))
        	{
        		Entry = new TElJsonObject();
        		try
        		{
        			Entry.SetStringValue("description", Value);
        			GetStorage().FilePatch(FID, FETag, false, false, false, false, Entry, SBStrUtils.__Global.EmptyString, this);
        		}
        		finally
        		{
        			// The finally block frees the patch body even when FilePatch throws.
        			object tempObject = Entry;
        			SBUtils.__Global.FreeAndNil(ref tempObject);
        			Entry = (TElJsonObject)tempObject;
        		}
        	}
        }
        
        protected internal void SetHidden(System.Boolean Value)
        {
        	// Comparing with the cached flag avoids a request when nothing would change; the same
        	// pattern is used by SetRestricted and SetStarred.
        	if (FHidden != Value)
        		SetLabel("hidden", Value);
        }
        
        /// <summary>
        /// Builds {"labels": {LabelName: LabelValue}} and patches it. A patch carries only the one
        /// label, so the other labels are not included in the request.
        /// </summary>
        protected internal void SetLabel(System.String LabelName, System.Boolean LabelValue)
        {
        	TElJsonObject Entry;
        	TElJsonObject Labels;
        	
        	Entry = new TElJsonObject();
        	try
        	{
        		Labels = new TElJsonObject();
        		
        		Labels.SetBooleanValue(LabelName, LabelValue);
        		
        		Entry.set_Value("labels", Labels);
        		
        		// The four boolean flags are all false here, as in SetDescription.
        		GetStorage().FilePatch(FID, FETag, false, false, false, false, Entry, SBStrUtils.__Global.EmptyString, this);
        	}
        	finally
        	{
        		object tempObject = Entry;
        		SBUtils.__Global.FreeAndNil(ref tempObject);
        		Entry = (TElJsonObject)tempObject;
        	}
        }
        
        protected internal void SetModifiedDate(System.DateTime Value)
        {
        	TElJsonObject Entry;
        	
        	// DateTimeCompare decides equality, so assigning the same moment again sends nothing.
        	if (SBUtils.__Global.DateTimeCompare(FModifiedDate, Value) != 0)
        	{
        		Entry = new TElJsonObject();
        		try
        		{
        			// The date is sent as an RFC 3339 string under "modifiedDate".
        			Entry.SetStringValue("modifiedDate", SBUtils.__Global.DateTimeToRFC3339(Value, true));
        			// Unlike the description and label patches, the fifth argument is true here.
        			GetStorage().FilePatch(FID, FETag, false, false, true, false, Entry, SBStrUtils.__Global.EmptyString, this);
        		}
        		finally
        		{
        			object tempObject = Entry;
        			SBUtils.__Global.FreeAndNil(ref tempObject);
        			Entry = (TElJsonObject)tempObject;
        		}
        	}
        }
        
        protected internal void SetRestricted(System.Boolean Value)
        {
        	if (FRestricted != Value)
        		SetLabel("restricted", Value);
        }
        
        protected internal void SetStarred(System.Boolean Value)
        {
        	if (FStarred != Value)
        		SetLabel("starred", Value);
        }
        
        protected internal TElGoogleDriveUser GetOwner(System.Int32 Index)
        {
        	// The "as" cast yields null for a non-user entry; an index outside 0..OwnerCount-1
        	// throws from ArrayList.
        	return FOwners[Index] as TElGoogleDriveUser;
        }
        
        protected internal System.Int32 GetOwnerCount()
        {
        	return FOwners.Count;
        }
        
        /// <summary>
        /// Returns a value only when the object has exactly one parent. With zero parents or
        /// several, for example ["A","B"], it returns the empty string, so callers must read
        /// Parents to see them all.
        /// </summary>
        protected internal System.String GetParent()
        {
        	System.String result;
        	
        	if (FParents != null && FParents.Length == 1)
        		result = FParents[0];
        	else
        		result = SBStrUtils.__Global.EmptyString;
        	
        	return result;
        }
        
		/// <summary>
		/// The comments, permissions and properties collections are created once here, bound to
		/// this object, and later only cleared, never recreated. A null AStorage is accepted;
		/// failure is deferred to the first GetStorage call.
		/// </summary>
		public TElGoogleDriveDataStorageObject(TElGoogleDriveDataStorage AStorage)
		{
			FStorage = AStorage;
			
			FAlternateLink = SBStrUtils.__Global.EmptyString;
			FAppDataContents = false;
			FComments = new TElGoogleDriveComments(this);
			FCreatedDate = SBUtils.__Global.EmptyDateTime();
			FDescription = SBStrUtils.__Global.EmptyString;
			FETag = SBStrUtils.__Global.EmptyString;
			FExplicitlyTrashed = false;
			FIconLink = SBStrUtils.__Global.EmptyString;
			FID = SBStrUtils.__Global.EmptyString;
			FHidden = false;
			FKind = SBStrUtils.__Global.EmptyString;
			FLastModifyingUser = null;
			FLastModifyingUserName = SBStrUtils.__Global.EmptyString;
			FLastViewedByMeDate = SBUtils.__Global.EmptyDateTime();
			FMimeType = SBStrUtils.__Global.EmptyString;
			FModifiedByMeDate = SBUtils.__Global.EmptyDateTime();
			FModifiedDate = SBUtils.__Global.EmptyDateTime();
			// Both arrays start empty rather than null, so OwnerNames and Parents are non-null on
			// a new object.
			SBUtils.__Global.SetLength(ref FOwnerNames, 0);
			FOwners = new ArrayList();
			SBUtils.__Global.SetLength(ref FParents, 0);
			FPermissions = new TElGoogleDrivePermissions(this);
			FProperties = new TElGoogleDriveProperties(this);
			FRestricted = false;
			FSelfLink = SBStrUtils.__Global.EmptyString;
			FShared = false;
			FSharedWithMeDate = SBUtils.__Global.EmptyDateTime();
			FStarred = false;
			FThumbnailLink = SBStrUtils.__Global.EmptyString;
			FTrashed = false;
			FUserPermission = null;
			FViewed = false;
			FWebContentLink = SBStrUtils.__Global.EmptyString;
			FWritersCanShare = false;
        }
        
        /// <summary>
        /// Releases strings and arrays, frees every owned sub-object, then detaches from the
        /// storage before the base teardown.
        /// </summary>
        public override void Destroy()
        {
        	object Owner;
        	
        	SBUtils.__Global.ReleaseString(ref FAlternateLink);
        	SBUtils.__Global.ReleaseString(ref FDescription);
        	SBUtils.__Global.ReleaseString(ref FETag);
        	SBUtils.__Global.ReleaseString(ref FIconLink);
        	SBUtils.__Global.ReleaseString(ref FID);
        	SBUtils.__Global.ReleaseString(ref FKind);
        	SBUtils.__Global.ReleaseString(ref FLastModifyingUserName);
        	SBUtils.__Global.ReleaseString(ref FMimeType);
        	SBUtils.__Global.ReleaseString(ref FSelfLink);
        	SBUtils.__Global.ReleaseString(ref FThumbnailLink);
        	SBUtils.__Global.ReleaseString(ref FWebContentLink);
        	
        	SBUtils.__Global.ReleaseArray(ref FOwnerNames);
        	SBUtils.__Global.ReleaseArray(ref FParents);
        	
        	Owner = FLastModifyingUser;
        	SBUtils.__Global.FreeAndNil(ref Owner);
        	FLastModifyingUser = (TElGoogleDriveUser)Owner;
        	
        	Owner = FPermissions;
        	SBUtils.__Global.FreeAndNil(ref Owner);
        	FPermissions = (TElGoogleDrivePermissions)Owner;
        	
        	Owner = FProperties;
        	SBUtils.__Global.FreeAndNil(ref Owner);
        	FProperties = (TElGoogleDriveProperties)Owner;
        	
        	Owner = FUserPermission;
        	SBUtils.__Global.FreeAndNil(ref Owner);
        	FUserPermission = (TElGoogleDrivePermission)Owner;
        	
        	Owner = FComments;
        	SBUtils.__Global.FreeAndNil(ref Owner);
        	FComments = (TElGoogleDriveComments)Owner;
        	
        	// ClearOwners must run before FOwners itself is freed, because it reads the list to
        	// free each owner.
        	ClearOwners();
        	Owner = FOwners;
        	SBUtils.__Global.FreeAndNil(ref Owner);
        	FOwners = (ArrayList)Owner;
        	
        	// Dropping the storage reference makes any later action on this object fail in
        	// GetStorage.
        	FStorage = null;
        	
        	base.Destroy();
        }
        
        /// <summary>
        /// The base copy always runs; the Drive fields are copied only when Source is also a Drive
        /// object, otherwise they stay as they were.
        /// </summary>
        public override void Assign(TElCustomDataStorageObject Source)
        {
        	TElGoogleDriveDataStorageObject DSObj;
        	
        	base.Assign(Source);
        	
        	if (Source is TElGoogleDriveDataStorageObject)
        	{
        		DSObj = Source as TElGoogleDriveDataStorageObject;
        		
        		FAlternateLink = DSObj.FAlternateLink;
        		FAppDataContents = DSObj.FAppDataContents;
        		// Dates are cloned and arrays are copied via CloneArray, while strings are
        		// assigned directly.
        		FCreatedDate = SBUtils.__Global.DateTimeClone(DSObj.FCreatedDate);
        		FDescription = DSObj.FDescription;
        		FETag = DSObj.FETag;
        		FExplicitlyTrashed = DSObj.FExplicitlyTrashed;
        		FIconLink = DSObj.FIconLink;
        		FID = DSObj.FID;
        		FHidden = DSObj.FHidden;
        		FKind = DSObj.FKind;
        		FLastModifyingUserName = DSObj.FLastModifyingUserName;
        		FLastViewedByMeDate = SBUtils.__Global.DateTimeClone(DSObj.FLastViewedByMeDate);
        		FMimeType = DSObj.FMimeType;
        		FModifiedByMeDate = SBUtils.__Global.DateTimeClone(DSObj.FModifiedByMeDate);
        		FModifiedDate = SBUtils.__Global.DateTimeClone(DSObj.FModifiedDate);
        		FOwnerNames = SBUtils.__Global.CloneArray(DSObj.FOwnerNames);
        		FParents = SBUtils.__Global.CloneArray(DSObj.FParents);
        		// The collections are filled by Assign into this object's own instances, so their
        		// binding to this object is kept.
        		FPermissions.Assign(DSObj.FPermissions);
        		FProperties.Assign(DSObj.FProperties);
        		FRestricted = DSObj.FRestricted;
        		FSelfLink = DSObj.FSelfLink;
        		FShared = DSObj.FShared;
        		FSharedWithMeDate = SBUtils.__Global.DateTimeClone(DSObj.FSharedWithMeDate);
        		FStarred = DSObj.FStarred;
        		FThumbnailLink = DSObj.FThumbnailLink;
        		FTrashed = DSObj.FTrashed;
        		FViewed = DSObj.FViewed;
        		FWebContentLink = DSObj.FWebContentLink;
        		FWritersCanShare = DSObj.FWritersCanShare;
        		
        		// A source without a last modifying user frees this object's user; otherwise a
        		// clone is stored, so the two objects never share the instance.
        		if (DSObj.FLastModifyingUser == null)
        		{
        			object tmp;
        			tmp = FLastModifyingUser;
        			SBUtils.__Global.FreeAndNil(ref tmp);
        			FLastModifyingUser = (TElGoogleDriveUser)tmp;
        		}
        		else
        			FLastModifyingUser = DSObj.FLastModifyingUser.Clone();
        		
        		// Same rule as above for the user permission.
        		if (DSObj.FUserPermission == null)
        		{
        			object tmp1;
        			tmp1 = FUserPermission;
        			SBUtils.__Global.FreeAndNil(ref tmp1);
        			FUserPermission = (TElGoogleDrivePermission)tmp1;
        		}
        		else
        			FUserPermission = DSObj.FUserPermission.Clone();
        	}
         }
        
        /// <summary>
        /// Resets cached values, frees the optional user and permission, and empties the owned
        /// collections in place; FolderClear runs this after resetting its own field.
        /// </summary>
        public virtual void Clear()
        {
        	object Owner;
        	
        	FAlternateLink = SBStrUtils.__Global.EmptyString;
        	FAppDataContents = false;
        	FCreatedDate = SBUtils.__Global.EmptyDateTime();
        	FDescription = SBStrUtils.__Global.EmptyString;
        	FETag = SBStrUtils.__Global.EmptyString;
        	FExplicitlyTrashed = false;
        	FIconLink = SBStrUtils.__Global.EmptyString;
        	FID = SBStrUtils.__Global.EmptyString;
        	FHidden = false;
        	FKind = SBStrUtils.__Global.EmptyString;
        	FLastModifyingUserName = SBStrUtils.__Global.EmptyString;
        	FMimeType = SBStrUtils.__Global.EmptyString;
        	FModifiedByMeDate = SBUtils.__Global.EmptyDateTime();
        	FModifiedDate = SBUtils.__Global.EmptyDateTime();
        	FName = SBStrUtils.__Global.EmptyString;
        	SBUtils.__Global.SetLength(ref FOwnerNames, 0);
        	SBUtils.__Global.SetLength(ref FParents, 0);
        	FRestricted = false;
        	FSelfLink = SBStrUtils.__Global.EmptyString;
        	FShared = false;
        	FSharedWithMeDate = SBUtils.__Global.EmptyDateTime();
        	FStarred = false;
        	FThumbnailLink = SBStrUtils.__Global.EmptyString;
        	FTrashed = false;
        	FViewed = false;
        	FWebContentLink = SBStrUtils.__Global.EmptyString;
        	FWritersCanShare = false;
        	
        	Owner = FLastModifyingUser;
        	SBUtils.__Global.FreeAndNil(ref Owner);
        	FLastModifyingUser = (TElGoogleDriveUser)Owner;
        	
        	Owner = FUserPermission;
        	SBUtils.__Global.FreeAndNil(ref Owner);
        	FUserPermission = (TElGoogleDrivePermission)Owner;
        	
        	// The collections are cleared, not freed, because the constructor creates them only
        	// once and the properties return them directly.
        	FPermissions.Clear();
        	FProperties.Clear();
        	FComments.Clear();
        	ClearOwners();
        }
        
        public TElGoogleDriveDataStorageObject Copy(TElGoogleDriveFolder Destination)
        {
        	// The storage performs the copy and returns the new object.
        	return GetStorage().CopyObject(this, Destination);
        }
        
        public void Delete()
        {
        	TElCustomDataStorageObject Obj;
        	
        	// The storage receives a reference to a local copy, so whatever it does to that
        	// reference does not change the caller's variable.
        	Obj = this;
        	GetStorage().DeleteObject(ref Obj);
        }
        
        /// <summary>
        /// The thumbnail is written into Stream by the storage; the boolean result is returned
        /// unchanged.
        /// </summary>
        public System.Boolean GetThumbnail(Stream Stream)
        {
        	return GetStorage().GetObjectThumbnail(this, Stream);
        }
        
        public void Move(TElGoogleDriveFolder Destination)
        {
        	GetStorage().MoveObject(this, Destination);
        }
        
        public void Move(TElGoogleDriveFolder[] Destinations)
        {
        	GetStorage().MoveObject(this, Destinations);
        }
        
        public void Refresh(System.Boolean UpdateViewedDate)
        {
        	// Re-reads the resource for this ID and ETag into this object; UpdateViewedDate is
        	// passed straight through.
        	GetStorage().FileGet(FID, FETag, SBStrUtils.__Global.EmptyString, UpdateViewedDate, this);
        }
        
        public void Release()
        {
        	TElCustomDataStorageObject Obj;
        	
        	// As in Delete, only the local reference is handed over by ref.
        	Obj = this;
        	GetStorage().ReleaseObject(ref Obj);
        }
        
        public void Rename(System.String NewName)
        {
        	GetStorage().RenameObject(this, NewName);
        }
        
        /// <summary>
        /// Touch, Trash and Untrash each pass the cached ID and ETag plus this object to the
        /// matching storage call.
        /// </summary>
        public void Touch()
        {
        	GetStorage().FileTouch(FID, FETag, SBStrUtils.__Global.EmptyString, this);
        }
        
        public void Trash()
        {
        	GetStorage().FileTrash(FID, FETag, SBStrUtils.__Global.EmptyString, this);
        }
        
        public void Untrash()
        {
        	GetStorage().FileUntrash(FID, FETag, SBStrUtils.__Global.EmptyString, this);
        }
        
		public System.String AlternateLink
		{
			get { return FAlternateLink; }
		}
		
		public System.Boolean AppDataContents
		{
			get { return FAppDataContents; }
		}
		
		public TElGoogleDriveComments Comments
		{
			get { return FComments; }
		}
		
		public System.DateTime CreatedDate
		{
			get { return FCreatedDate; }
		}
		
		/// <summary>
		/// Assigning calls SetDescription, which sends a patch request instead of just storing the
		/// value; the getter returns the cached field.
		/// </summary>
		public System.String Description
		{
			set { SetDescription(value); }
			
			get { return FDescription; }
		}
		
		public System.Boolean Editable
		{
			get { return FEditable; }
		}
		
		public System.String ETag
		{
			get { return FETag; }
		}
		
		public System.Boolean ExplicitlyTrashed
		{
			get { return FExplicitlyTrashed; }
		}
		
		/// <summary>
		/// Hidden, Restricted and Starred setters each patch one label on the server through
		/// SetLabel.
		/// </summary>
		public System.Boolean Hidden
		{
			set { SetHidden(value); }
			
			get { return FHidden; }
		}
		
		public System.String IconLink
		{
			get { return FIconLink; }
		}
		
		public System.String ID
		{
			get { return GetID(); }
		}
		
		public System.String Kind
		{
			get { return FKind; }
		}
		
		public TElGoogleDriveUser LastModifyingUser
		{
			get { return FLastModifyingUser; }
		}
		
		public System.String LastModifyingUserName
		{
			get { return FLastModifyingUserName; }
		}
		
		public System.DateTime LastViewedByMeDate
		{
			get { return FLastViewedByMeDate; }
		}
		
		public System.String MimeType
		{
			get { return FMimeType; }
		}
		
		public System.DateTime ModifiedByMeDate
		{
			get { return FModifiedByMeDate; }
		}
		
		/// <summary>
		/// Assigning sends a patch with the new date; reading returns the last loaded value.
		/// </summary>
		public System.DateTime ModifiedDate
		{
			set { SetModifiedDate(value); }
			
			get { return FModifiedDate; }
		}

		/// <summary>
		/// Returns the internal array itself, so a change to its items changes this object.
		/// </summary>
		public System.String[] OwnerNames
		{
			get { return FOwnerNames; }
		}
		
		public System.Int32 OwnerCount
		{
			get { return GetOwnerCount(); }
		}
		
		/// <summary>
		/// IndexerName exposes the indexer under the name Owners; valid indexes run from 0 to
		/// OwnerCount - 1.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Owners")]
		public TElGoogleDriveUser this[System.Int32 Index]
		{
			get { return GetOwner(Index); }
		}
		
		/// <summary>
		/// Empty unless there is exactly one parent; see GetParent.
		/// </summary>
		public System.String Parent
		{
			get { return GetParent(); }
		}
		
		/// <summary>
		/// Like OwnerNames, this is the live internal array, not a copy.
		/// </summary>
		public System.String[] Parents
		{
			get { return FParents; }
		}
		
		public TElGoogleDrivePermissions Permissions
		{
			get { return FPermissions; }
		}
		
		public TElGoogleDriveProperties Properties
		{
			get { return FProperties; }
		}
		
		public System.Boolean Restricted
		{
			set { SetRestricted(value); }
			
			get { return FRestricted; }
		}
		
		public System.String SelfLink
		{
			get { return FSelfLink; }
		}
		
		public System.Boolean Shared
		{
			get { return FShared; }
		}
		
		public System.DateTime SharedWithMeDate
		{
			get { return FSharedWithMeDate; }
		}
		
		public System.Boolean Starred
		{
			set { SetStarred(value); }
			
			get { return FStarred; }
		}
		
		public System.String ThumbnailLink
		{
			get { return FThumbnailLink; }
		}
		
		public System.Boolean Trashed
		{
			get { return FTrashed; }
		}
		
		public System.Boolean Viewed
		{
			get { return FViewed; }
		}
		
		public System.String WebContentLink
		{
			get { return FWebContentLink; }
		}
		
		public System.Boolean WritersCanShare
		{
			get { return FWritersCanShare; }
		}
		
		/// <summary>
		/// Virtual, so a folder returns its own factory and callers can create an instance of the
		/// right subtype from an existing object.
		/// </summary>
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		
		/// <summary>
		/// A single factory instance per class, created by the static constructor, that reports the
		/// class type and builds new objects bound to a storage.
		/// </summary>
		public class MetaClass
		{
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public static MetaClass Instance
			{
				get { return fInstance; }
			}
			
			public virtual Type ActualType
			{
				get { return typeof(TElGoogleDriveDataStorageObject); }
			}
			
			/// <summary>
			/// Returns object, so callers cast the result; the new instance starts in its
			/// constructor defaults.
			/// </summary>
			public virtual System.Object @new(TElGoogleDriveDataStorage AStorage)
			{
				return new TElGoogleDriveDataStorageObject(AStorage);
			}
			
			internal static readonly MetaClass fInstance;
		}
	}
	
	/// <summary>
	/// Adds the folder web view link and calls that list or create children with this folder as
	/// parent.
	/// </summary>
	public class TElGoogleDriveFolder : TElGoogleDriveDataStorageObject
	{
		protected internal System.String FWebViewLink;
        /// <summary>
        /// base.Load may call the overridden Clear, which resets FWebViewLink, so on a full load a
        /// missing "webViewLink" leaves it empty, while an update keeps the old link.
        /// </summary>
        protected internal override void Load(TElJsonObject Data, System.Boolean Update)
        {
        	base.Load(Data, Update);
        	
        	FWebViewLink = Data.GetStringValue("webViewLink", FWebViewLink);
        }
        
		public TElGoogleDriveFolder(TElGoogleDriveDataStorage Storage) :
			base(Storage)
		{
			FWebViewLink = SBStrUtils.__Global.EmptyString;
        }
        
        public override void Destroy()
        {
        	SBUtils.__Global.ReleaseString(ref FWebViewLink);
        	
        	base.Destroy();
        }
        
        /// <summary>
        /// Copies the link only from another folder; a plain file source leaves it unchanged.
        /// </summary>
        public override void Assign(TElCustomDataStorageObject Source)
        {
        	base.Assign(Source);
        	
        	if (Source is TElGoogleDriveFolder)
        	{
        		FWebViewLink = (Source as TElGoogleDriveFolder).FWebViewLink;
        	}
        }
        
         /// <summary>
         /// Resets the link first, then the shared fields, so a full Load through the base class
         /// resets both.
         /// </summary>
         public override void Clear()
        {
        	FWebViewLink = SBStrUtils.__Global.EmptyString;
        	
        	base.Clear();
        }
         
        public TElGoogleDriveFolder CreateFolder(System.String Name)
        {
        	// This overload creates the folder with an empty description.
        	return GetStorage().CreateFolder(this, Name, SBStrUtils.__Global.EmptyString);
        }
        
        public TElGoogleDriveFolder CreateFolder(System.String Name, System.String Description)
        {
        	return GetStorage().CreateFolder(this, Name, Description);
        }
        
        public TElGoogleDriveDataStorageObject CreateObject(System.String Name, 
			System.String Description, System.String MimeType, System.Boolean Hidden, 
			System.Boolean Restricted, System.Boolean Starred, 
			TElCustomDataStorageSecurityHandler Handler)
		{
			// All arguments are passed through unchanged, with this folder as the parent.
			return GetStorage().CreateObject(this, Name, Description, MimeType, 
				Hidden, Restricted, Starred, Handler);
		}
			
         public override TElCustomDataStorageObject Clone()
        {
        	TElCustomDataStorageObject result;
        	
        	// The clone shares the same storage and gets all field values through Assign.
        	result = new TElGoogleDriveFolder(FStorage);
        	result.Assign(this);
        	
        	return result;
        }
        
        /// <summary>
        /// Each listing call fills the caller's Objects list through the storage with this folder
        /// as parent.
        /// </summary>
        public void List(TElDataStorageObjectList Objects)
        {
        	GetStorage().List(this, Objects);
        }
        
        public void List(System.String ObjectName, TElDataStorageObjectList Objects)
        {
        	GetStorage().List(this, ObjectName, Objects);
        }
        
        public void ListFolders(TElDataStorageObjectList Objects)
        {
        	GetStorage().ListFolders(this, Objects);
        }
        
        public void ListTrashed(TElDataStorageObjectList Objects)
        {
        	GetStorage().ListTrashed(this, Objects);
        }
        
		public System.String WebViewLink
		{
			get { return FWebViewLink; }
		}
		
		
		public override TElGoogleDriveDataStorageObject.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}
		

		public new class MetaClass : TElGoogleDriveDataStorageObject.MetaClass
		{
			static MetaClass()
			{
				fInstance = new MetaClass();
				
			}
			
			public new static MetaClass Instance
			{
				get { return fInstance; }
			}
			
			public override Type ActualType
			{
				get { return typeof(TElGoogleDriveFolder); }
			}
			
			public override System.Object @new(TElGoogleDriveDataStorage Storage)
			{
				return new TElGoogleDriveFolder(Storage);
			}
			
			/// <summary>
			/// Separate from the base class field, so each class keeps its own singleton.
			/// </summary>
			internal new static readonly MetaClass fInstance;
		
		}
	}
}
