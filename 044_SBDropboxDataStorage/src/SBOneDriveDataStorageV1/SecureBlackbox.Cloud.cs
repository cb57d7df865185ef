/*
 * Models items of a remote storage service that is reached through JSON over HTTP: a base storage
 * object, a folder subclass, and the comment and tag collections attached to objects. Objects are
 * filled from server JSON by Load, and every remote operation (rename, move, copy, delete, set
 * description, create, list) is passed to the owning storage through GetStorage, which throws
 * error 129043 when no storage is attached. The comment and tag collections first learn only a
 * count and an enabled flag from the object's JSON. Their items are fetched on demand: reading an
 * index while fewer items are held than the count triggers Refresh, which fetches the object and
 * then its comments or tags list. Each collection owns its items, so clearing frees them and
 * Assign clones them and sets the clones' owner to the copying collection.
 */
using System;
using System.Collections;
using SBStrUtils;
using SBUtils;
using SBTypes;
using SBX509;
using SBJSON;
using SBDataStorage;
using SBOneDriveDataStorageV1;
using SBConstants;

namespace SBOneDriveDataStorageV1 {
[PopulateAsyncMethods(true)]
public  partial class TElOneDriveDataStorageObjectV1 : TElCustomDataStorageObject {
	
	internal DateTime FClientUpdatedTime;
	
	internal TElOneDriveComments FComments;
	
	internal DateTime FCreatedTime;
	
	internal string FDescription;
	
	internal TElOneDriveFriend FFrom;
	
	internal string FID;
	
	internal bool FIsEmbeddable;
	
	internal string FLink;
	
	internal string FParentID;
	
	/// <summary>
	/// Holds only the "access" string of the JSON "shared_with" node, not the whole node.
	/// </summary>
	internal string FSharedWith;
	
	internal long FSize;
	
	/// <summary>
	/// May be null; every remote operation and the Storage property then fail with error 129043
	/// through GetStorage.
	/// </summary>
	internal TElOneDriveDataStorageV1 FStorage;
	
	internal string FType;
	
	internal DateTime FUpdatedTime;
	
	internal string FUploadLocation;
	
	/// <summary>
	/// Always throws, so an Assign that calls it never reaches its field copying.
	/// </summary>
	internal void AssignError(object Source, object Target)
	{
		throw new EElOneDriveDataStorageError(129030, "Cannot assign a \"%s\" to a \"%s\"", __Global.GetObjectClassName(Source), __Global.GetObjectClassName(Target));
	}
	
	/// <summary>
	/// With Update false the object is cleared first and id and name are read with no fallback;
	/// with Update true current values act as defaults for missing keys. Fields that Clear leaves
	/// untouched keep their earlier values in both modes when a key is absent.
	/// </summary>
	internal virtual void Load(TElJsonObject Data, bool Update)
	{
		if (!Update)
		{
			Clear();
			FID = Data.GetStringValue("id");
			FName = Data.GetStringValue("name");
		}
		else
		{
			FID = Data.GetStringValue("id", FID);
			FName = Data.GetStringValue("name", FName);
		}
		FType = Data.GetStringValue("type", FType);
		FDescription = Data.GetStringValue("description", FDescription);
		FIsEmbeddable = Data.GetBooleanValue("is_embeddable", FIsEmbeddable);
		FLink = Data.GetStringValue("link", FLink);
		FParentID = Data.GetStringValue("parent_id", FParentID);
		FSize = Data.GetIntegerValue("size", FSize);
		FUploadLocation = Data.GetStringValue("upload_location", FUploadLocation);
		// "from" and "shared_with" are read only when present, so a missing node leaves FFrom and
		// FSharedWith as they were.
		TElJsonObject Node = Data.GetObjectIfExists("from");
		if (Node != null)
		{
			FFrom.Load(Node);
		}
		Node = Data.GetObjectIfExists("shared_with");
		if (Node != null)
		{
			FSharedWith = Node.GetStringValue("access", FSharedWith);
		}
		// Timestamps are parsed only when non-empty. The Try result is ignored, so the field takes
		// whatever the parser writes to its out argument.
		String StrValue = Data.GetStringValue("created_time", SBStrUtils.__Global.EmptyString);
		if (!SBStrUtils.__Global.StringIsEmpty(StrValue))
		{
			__Global.TryOneDriveStrToDateTime(StrValue, out FCreatedTime);
		}
		StrValue = Data.GetStringValue("updated_time", SBStrUtils.__Global.EmptyString);
		if (!SBStrUtils.__Global.StringIsEmpty(StrValue))
		{
			__Global.TryOneDriveStrToDateTime(StrValue, out FUpdatedTime);
		}
		StrValue = Data.GetStringValue("client_updated_time", SBStrUtils.__Global.EmptyString);
		if (!SBStrUtils.__Global.StringIsEmpty(StrValue))
		{
			__Global.TryOneDriveStrToDateTime(StrValue, out FClientUpdatedTime);
		}
		// Receives the whole object JSON, so the comments collection reads comments_count and
		// comments_enabled here, not a list of comments.
		FComments.Load(Data);
	}
	
	/// <summary>
	/// Does nothing when the value is unchanged. The server update runs first, so if
	/// SetObjectProperties throws, FDescription keeps its old value.
	/// </summary>
	internal void SetDescription(String Value)
	{
		if (!SBStrUtils.__Global.StringEquals(FDescription, Value))
		{
			TElJsonObject Data = new TElJsonObject();
			try
			{
				Data.SetStringValue("description", Value);
				GetStorage().SetObjectProperties(this, Data);
				// Only the stored description is changed locally, so the other fields stay as
				// they were.
				FDescription = Value;
			} finally
			{
				// The request JSON is freed on both the success and the exception path.
				object Obj = Data;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Data = (TElJsonObject)Obj;
			}
		}
	}
	
	internal TElOneDriveDataStorageV1 GetStorage()
	{
		if (FStorage == null)
		{
			throw new EElOneDriveDataStorageError(129043, "OneDrive data storage not found");
		}
		return FStorage;
	}
	
	/// <summary>
	/// AStorage may be null. FSize is not set here and so starts at 0. The comments collection is
	/// created with this object as its owner, and Destroy frees it.
	/// </summary>
	public TElOneDriveDataStorageObjectV1(TElOneDriveDataStorageV1 AStorage)
	{
		FStorage = AStorage;
		FComments = new TElOneDriveComments(this);
		FFrom = new TElOneDriveFriend();
		FClientUpdatedTime = SBUtils.__Global.EmptyDateTime();
		FCreatedTime = SBUtils.__Global.EmptyDateTime();
		FDescription = SBStrUtils.__Global.EmptyString;
		FID = SBStrUtils.__Global.EmptyString;
		FIsEmbeddable = false;
		FLink = SBStrUtils.__Global.EmptyString;
		FParentID = SBStrUtils.__Global.EmptyString;
		FSharedWith = SBStrUtils.__Global.EmptyString;
		FType = SBStrUtils.__Global.EmptyString;
		FUpdatedTime = SBUtils.__Global.EmptyDateTime();
		FUploadLocation = SBStrUtils.__Global.EmptyString;
	}
	
	/// <summary>
	/// Frees the owned From and Comments objects and detaches the storage before the base teardown
	/// runs.
	/// </summary>
	public override void Destroy()
	{
		object Obj = FFrom;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FFrom = (TElOneDriveFriend)Obj;
		Obj = FComments;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FComments = (TElOneDriveComments)Obj;
		SBUtils.__Global.ReleaseString(ref FDescription);
		SBUtils.__Global.ReleaseString(ref FID);
		SBUtils.__Global.ReleaseString(ref FLink);
		SBUtils.__Global.ReleaseString(ref FParentID);
		SBUtils.__Global.ReleaseString(ref FSharedWith);
		SBUtils.__Global.ReleaseString(ref FType);
		SBUtils.__Global.ReleaseString(ref FUploadLocation);
		FStorage = null;
		base.Destroy();
	}

public class MetaClass {
	internal static readonly MetaClass fInstance;
		
	static MetaClass()
	{
		fInstance = new TElOneDriveDataStorageObjectV1.MetaClass();
	}
	
	public static MetaClass Instance {
		get { return fInstance; }
	}
	
	public virtual Type ActualType {
		get { return typeof(TElOneDriveDataStorageObjectV1); }
	}

	public virtual Object @new(TElOneDriveDataStorageV1 AStorage)
	{
		return new TElOneDriveDataStorageObjectV1(AStorage);
	}
}
}


[PopulateAsyncMethods(true)]
public partial class TElOneDriveDataStorageObjectV1 {
	
	/// <summary>
	/// Accepts any object of this type or a subclass. Comments are deep-copied through
	/// FComments.Assign, while strings and dates are copied field by field after base.Assign.
	/// </summary>
	public override void Assign(TElCustomDataStorageObject Source)
	{
		if (!(Source is TElOneDriveDataStorageObjectV1))
		{
			AssignError(Source, this);
		}
		base.Assign(Source);
		FComments.Assign(((TElOneDriveDataStorageObjectV1)Source).Comments);
		FFrom.Assign(((TElOneDriveDataStorageObjectV1)Source).FFrom);
		FClientUpdatedTime = SBUtils.__Global.DateTimeClone(((TElOneDriveDataStorageObjectV1)Source).FClientUpdatedTime);
		FCreatedTime = SBUtils.__Global.DateTimeClone(((TElOneDriveDataStorageObjectV1)Source).FCreatedTime);
		FDescription = ((TElOneDriveDataStorageObjectV1)Source).FDescription;
		FID = ((TElOneDriveDataStorageObjectV1)Source).FID;
		FIsEmbeddable = ((TElOneDriveDataStorageObjectV1)Source).FIsEmbeddable;
		FLink = ((TElOneDriveDataStorageObjectV1)Source).FLink;
		FParentID = ((TElOneDriveDataStorageObjectV1)Source).FParentID;
		FSharedWith = ((TElOneDriveDataStorageObjectV1)Source).FSharedWith;
		FSize = ((TElOneDriveDataStorageObjectV1)Source).Size;
		FType = ((TElOneDriveDataStorageObjectV1)Source).FType;
		FUpdatedTime = SBUtils.__Global.DateTimeClone(((TElOneDriveDataStorageObjectV1)Source).FUpdatedTime);
		FUploadLocation = ((TElOneDriveDataStorageObjectV1)Source).FUploadLocation;
	}
	
	/// <summary>
	/// Resets the comments, the sender, the timestamps, the embeddable flag, the description, the
	/// ID, the link and the parent ID only. FType, FSize, FSharedWith and FUploadLocation are left
	/// as they are.
	/// </summary>
	public virtual void Clear()
	{
		FComments.Clear();
		FFrom.Clear();
		FClientUpdatedTime = SBUtils.__Global.EmptyDateTime();
		FCreatedTime = SBUtils.__Global.EmptyDateTime();
		FUpdatedTime = SBUtils.__Global.EmptyDateTime();
		FIsEmbeddable = false;
		SBUtils.__Global.ReleaseString(ref FDescription);
		SBUtils.__Global.ReleaseString(ref FID);
		SBUtils.__Global.ReleaseString(ref FLink);
		SBUtils.__Global.ReleaseString(ref FParentID);
	}
	
	/// <summary>
	/// Builds an instance bound to the same storage and copies into it. The folder class overrides
	/// this so the copy stays a folder, because folder Assign rejects non-folder sources.
	/// </summary>
	public override TElCustomDataStorageObject Clone()
	{
		TElCustomDataStorageObject Result = new TElOneDriveDataStorageObjectV1(FStorage);
		Result.Assign(this);
		return Result;
	}
	
	public System.DateTime ClientUpdatedTime {
		get { return FClientUpdatedTime; }
	}
	
	public TElOneDriveComments Comments {
		get { return FComments; }
	}
	
	/// <summary>
	/// Returns whatever object the storage creates for the copy; this instance is not changed here.
	/// </summary>
	public TElOneDriveDataStorageObjectV1 Copy(TElOneDriveFolderV1 Destination)
	{
		return GetStorage().CopyObject(this, Destination);
	}
	
	public System.DateTime CreatedTime {
		get { return FCreatedTime; }
	}
	
	/// <summary>
	/// Passes a local copy of the reference, so any change DeleteObject makes to its ref argument
	/// does not reach the caller's variable.
	/// </summary>
	public void Delete()
	{
		TElCustomDataStorageObject Dummy = this;
		GetStorage().DeleteObject(ref Dummy);
	}
	
	public string Description {
		get { return FDescription; }
		set { SetDescription(value); }
	}
	
	public TElOneDriveFriend From {
		get { return FFrom; }
	}
	
	public virtual MetaClass GetMetaClass()
	{
		return MetaClass.fInstance;
	}
	
	public string ID {
		get { return FID; }
	}
	
	public bool IsEmbeddable {
		get { return FIsEmbeddable; }
	}
	
	public string Link {
		get { return FLink; }
	}
	
	public void Move(TElOneDriveFolderV1 Destination)
	{
		GetStorage().MoveObject(this, Destination);
	}
	
	public string ObjectType {
		get { return FType; }
	}
	
	public string ParentID {
		get { return FParentID; }
	}
	
	public void Refresh()
	{
		GetStorage().RefreshObject(this);
	}
	
	/// <summary>
	/// Same local-reference pattern as Delete: the caller's variable is not changed by
	/// ReleaseObject.
	/// </summary>
	public void Release()
	{
		TElCustomDataStorageObject Dummy = this;
		GetStorage().ReleaseObject(ref Dummy);
	}
	
	public void Rename(String NewName)
	{
		GetStorage().RenameObject(this, NewName);
	}
	
	public string SharedWith {
		get { return FSharedWith; }
	}
	
	public long Size {
		get { return FSize; }
	}
	
	/// <summary>
	/// Throws instead of returning null when no storage is attached.
	/// </summary>
	public TElOneDriveDataStorageV1 Storage {
		get { return GetStorage(); }
	}
	
	public System.DateTime UpdatedTime {
		get { return FUpdatedTime; }
	}
	
	public string UploadLocation {
		get { return FUploadLocation; }
	}
}


[PopulateAsyncMethods(true)]
public  partial class TElOneDriveFolderV1 : TElOneDriveDataStorageObjectV1 {
	
	/// <summary>
	/// Child count taken from the folder JSON "count" key and cast from the integer getter's long
	/// result to uint.
	/// </summary>
	internal uint FCount;
	
	/// <summary>
	/// Runs the base load, then reads several keys again with different defaults. is_embeddable,
	/// link and upload_location fall back to false or empty, so a refresh that omits them resets
	/// them even in Update mode. The three timestamps are parsed without the base class's empty
	/// check.
	/// </summary>
	internal override void Load(TElJsonObject Data, bool Update)
	{
		base.Load(Data, Update);
		FDescription = Data.GetStringValue("description", FDescription);
		FCount = (uint)Data.GetIntegerValue("count", FCount);
		FIsEmbeddable = Data.GetBooleanValue("is_embeddable", false);
		FLink = Data.GetStringValue("link", SBStrUtils.__Global.EmptyString);
		FParentID = Data.GetStringValue("parent_id", FParentID);
		FUploadLocation = Data.GetStringValue("upload_location", SBStrUtils.__Global.EmptyString);
		__Global.TryOneDriveStrToDateTime(Data.GetStringValue("client_updated_time", SBStrUtils.__Global.EmptyString), out FClientUpdatedTime);
		__Global.TryOneDriveStrToDateTime(Data.GetStringValue("created_time", SBStrUtils.__Global.EmptyString), out FCreatedTime);
		__Global.TryOneDriveStrToDateTime(Data.GetStringValue("updated_time", SBStrUtils.__Global.EmptyString), out FUpdatedTime);
	}
	
	/// <summary>
	/// FType starts as "folder" before any Load; a "type" key in the JSON then overwrites it.
	/// </summary>
	public TElOneDriveFolderV1(TElOneDriveDataStorageV1 Storage) : base(Storage)
	{
		FType = "folder";
		FCount = 0;
	}

public new class MetaClass : TElOneDriveDataStorageObjectV1.MetaClass {
	internal static new readonly MetaClass fInstance;
		
	static MetaClass()
	{
		fInstance = new TElOneDriveFolderV1.MetaClass();
	}
	
	public static new MetaClass Instance {
		get { return fInstance; }
	}
	
	public override Type ActualType {
		get { return typeof(TElOneDriveFolderV1); }
	}

	public override Object @new(TElOneDriveDataStorageV1 Storage)
	{
		return new TElOneDriveFolderV1(Storage);
	}
}
}


[PopulateAsyncMethods(true)]
public partial class TElOneDriveFolderV1 {
	
	/// <summary>
	/// Only a folder source is accepted; the base then copies the common fields and the child count
	/// is copied last.
	/// </summary>
	public override void Assign(TElCustomDataStorageObject Source)
	{
		if (!(Source is TElOneDriveFolderV1))
		{
			AssignError(Source, this);
		}
		base.Assign(Source);
		FCount = ((TElOneDriveFolderV1)Source).FCount;
	}
	
	/// <summary>
	/// Runs the base clear, then also zeroes the child count and resets the created time,
	/// description, embeddable flag and link.
	/// </summary>
	public override void Clear()
	{
		base.Clear();
		FCount = 0;
		FCreatedTime = SBUtils.__Global.EmptyDateTime();
		FDescription = SBStrUtils.__Global.EmptyString;
		FIsEmbeddable = false;
		FLink = SBStrUtils.__Global.EmptyString;
	}
	
	public override TElCustomDataStorageObject Clone()
	{
		TElCustomDataStorageObject Result = new TElOneDriveFolderV1(FStorage);
		Result.Assign(this);
		return Result;
	}
	
	public TElOneDriveFolderV1 CreateFolder(String Name)
	{
		return CreateFolder(Name, SBStrUtils.__Global.EmptyString);
	}
	
	public TElOneDriveFolderV1 CreateFolder(String Name, String Description)
	{
		return GetStorage().CreateFolder(this, Name, Description);
	}
	
	public TElOneDriveFileV1 CreateObject(String Name, bool OverwriteIfExists)
	{
		return CreateObject(Name, OverwriteIfExists, null);
	}
	
	public TElOneDriveFileV1 CreateObject(String Name, bool OverwriteIfExists, TElCustomDataStorageSecurityHandler Handler)
	{
		return GetStorage().CreateObject(this, Name, OverwriteIfExists, Handler);
	}
	
	public uint Count {
		get { return FCount; }
	}
	
	public override TElOneDriveDataStorageObjectV1.MetaClass GetMetaClass()
	{
		return MetaClass.fInstance;
	}
	
	public void List(TElDataStorageObjectList Objects)
	{
		GetStorage().List(this, Objects);
	}
	
	/// <summary>
	/// Lists the children of this folder by its ID with the type filter "folders,albums" and the
	/// storage's locale; Params is freed even if DSList throws.
	/// </summary>
	public void ListFolders(TElDataStorageObjectList Objects)
	{
		TElOneDriveListParams Params = new TElOneDriveListParams(FID, TSBOneDriveListWhere.sdlwID, "folders,albums", 0, 0, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, GetStorage().Locale);
		try
		{
			GetStorage().DSList(Params, Objects);
		} finally
		{
			object Obj = Params;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Params = (TElOneDriveListParams)Obj;
		}
	}
}


[PopulateAsyncMethods(true)]
public partial class TElOneDriveComments : SBUtils.TSBDisposableBase {
	
	/// <summary>
	/// Count reported by the server; it can exceed FItems.Count until the items are fetched, and
	/// GetItem uses that gap to decide on a refresh.
	/// </summary>
	internal int FCount;
	
	internal bool FEnabled;
	
	/// <summary>
	/// Null means comments are unavailable for the owner, and GetItem then throws 129076. An empty
	/// list means they are available but not yet loaded.
	/// </summary>
	internal ArrayList FItems;
	
	internal TElOneDriveDataStorageObjectV1 FOwner;
	
	/// <summary>
	/// Clears each slot before freeing its entry, then empties the list but keeps the list object.
	/// Does nothing when the list is null.
	/// </summary>
	internal void ClearItems()
	{
		if (FItems == null)
		{
			return;
		}
		int i;
		TElOneDriveComment CmtEntry;
		int stop = FItems.Count - 1;
		for (i = 0; i <= stop; i++)
		{
			CmtEntry = FItems[i] as TElOneDriveComment;
			FItems[i] = null;
			object Obj = CmtEntry;
			SBUtils.__Global.FreeAndNil(ref Obj);
		}
		FItems.Clear();
	}
	
	/// <summary>
	/// Expects status 204 and passes any other status with the response to RaiseServerError. The
	/// item is then removed from the list and the count is lowered, but the item itself is not
	/// freed here.
	/// </summary>
	internal void DeleteItem(TElOneDriveComment Item)
	{
		TElJsonObject ResultJSON;
		int StatusCode = GetStorage().PerformDelete("https://apis.live.net/v5.0/" + Item.FID, out ResultJSON);
		if (StatusCode != 204)
		{
			GetStorage().RaiseServerError(StatusCode, ResultJSON);
		}
		FItems.Remove(Item);
		FCount--;
		object Obj = ResultJSON;
		SBUtils.__Global.FreeAndNil(ref Obj);
	}
	
	/// <summary>
	/// Lazy loading: with FCount 3 and no items held, the first index access calls Refresh, which
	/// clears and refetches everything, so references to earlier items become invalid. The index is
	/// checked only by ArrayList.
	/// </summary>
	internal TElOneDriveComment GetItem(int Index)
	{
		if (FItems == null)
		{
			throw new EElOneDriveDataStorageError(129076, "Comments are not allowed for non-shared objects");
		}
		if (FItems.Count < FCount)
		{
			Refresh();
		}
		return FItems[Index] as TElOneDriveComment;
	}
	
	internal TElOneDriveDataStorageV1 GetStorage()
	{
		if ((FOwner == null) || (FOwner.Storage == null))
		{
			throw new EElOneDriveDataStorageError(129043, "OneDrive data storage not found");
		}
		return FOwner.Storage;
	}
	
	/// <summary>
	/// Accepts two shapes. An object supplies the count and enabled flag, and the list is kept
	/// (emptied) when comments are enabled or the count is non-zero, or freed otherwise. An array
	/// supplies the comments themselves.
	/// </summary>
	internal void Load(TElJsonEntity Data)
	{
		if (Data is TElJsonObject)
		{
			FCount = (int)((TElJsonObject)Data).GetIntegerValue("comments_count", 0);
			FEnabled = ((TElJsonObject)Data).GetBooleanValue("comments_enabled", false);
			if (FEnabled || (FCount != 0))
			{
				if (FItems == null)
				{
					FItems = new ArrayList();
				}
				else
				{
					ClearItems();
				}
			}
			else
			{
				ClearItems();
				object Obj = FItems;
				SBUtils.__Global.FreeAndNil(ref Obj);
				FItems = (ArrayList)Obj;
			}
		}
		else if (Data is TElJsonArray)
		{
			if (FItems == null)
			{
				FItems = new ArrayList();
			}
			else
			{
				ClearItems();
			}
			int i;
			TElJsonEntity LvNode;
			TElOneDriveComment CmtEntry;
			int stop = ((TElJsonArray)Data).Length - 1;
			for (i = 0; i <= stop; i++)
			{
				LvNode = ((TElJsonArray)Data)[i];
				// Non-object entries are skipped, and an entry that fails to load is freed and
				// dropped unless DefaultExceptionHandler asks for a rethrow.
				if ((LvNode != null) && (LvNode is TElJsonObject))
				{
					CmtEntry = new TElOneDriveComment(this);
					try
					{
						CmtEntry.Load((TElJsonObject)LvNode);
						FItems.Add(CmtEntry);
					} catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
						{
							throw;
						}
						object Temp = CmtEntry;
						SBUtils.__Global.FreeAndNil(ref Temp);
						CmtEntry = (TElOneDriveComment)Temp;
					}
				}
			}
			// The count is taken from the parsed items, so an array of 4 with one skipped entry
			// leaves FCount 3 and stops GetItem from refreshing again.
			FCount = FItems.Count;
		}
	}
	
	public TElOneDriveComments(TElOneDriveDataStorageObjectV1 AOwner)
	{
		FOwner = AOwner;
		FCount = 0;
		FItems = null;
	}
	
	public override void Destroy()
	{
		Clear();
		base.Destroy();
	}
	
	/// <summary>
	/// POSTs the message to the owner's comments endpoint and expects status 201. The request body
	/// is always freed, and the new comment is built from the response JSON.
	/// </summary>
	public TElOneDriveComment Add(String Message)
	{
		String URL = "https://apis.live.net/v5.0/" + FOwner.ID + "/comments";
		TElJsonObject Data = new TElJsonObject();
		TElJsonObject ResultJSON;
		int StatusCode;
		TElOneDriveComment ResultObj;
		try
		{
			Data.SetStringValue("message", Message);
			StatusCode = GetStorage().PerformPost(URL, Data, false, out ResultJSON);
			if (StatusCode != 201)
			{
				GetStorage().RaiseServerError(StatusCode, ResultJSON);
			}
		} finally
		{
			object Obj = Data;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Data = (TElJsonObject)Obj;
		}
		ResultObj = new TElOneDriveComment(this);
		try
		{
			ResultObj.Load(ResultJSON);
			object Temp = ResultJSON;
			SBUtils.__Global.FreeAndNil(ref Temp);
			ResultJSON = (TElJsonObject)Temp;
			FItems.Add(ResultObj);
			FCount++;
		} catch (Exception)
		{
			object Temp = ResultObj;
			SBUtils.__Global.FreeAndNil(ref Temp);
			ResultObj = (TElOneDriveComment)Temp;
			Temp = ResultJSON;
			SBUtils.__Global.FreeAndNil(ref Temp);
			ResultJSON = (TElJsonObject)Temp;
			throw;
		}
		return ResultObj;
	}
	
	/// <summary>
	/// A null source empties this collection. Otherwise the count and flag are copied, and each
	/// item is cloned and re-owned so the two collections never share comment objects.
	/// </summary>
	public void Assign(TElOneDriveComments Source)
	{
		if (Source == null)
		{
			Clear();
			return;
		}
		ClearItems();
		FCount = Source.FCount;
		FEnabled = Source.FEnabled;
		int i;
		if (Source.FItems == null)
		{
			object Obj = FItems;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FItems = (ArrayList)Obj;
		}
		else
		{
			if (FItems == null)
			{
				FItems = new ArrayList();
			}
			int stop = Source.FItems.Count - 1;
			for (i = 0; i <= stop; i++)
			{
				FItems.Add((Source.FItems[i] as TElOneDriveComment).Clone());
				(FItems[i] as TElOneDriveComment).FOwner = this;
			}
		}
	}
	
	/// <summary>
	/// Also frees the list itself, so GetItem throws 129076 until a later Load recreates it.
	/// </summary>
	public void Clear()
	{
		ClearItems();
		object Obj = FItems;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FItems = (ArrayList)Obj;
		FCount = 0;
	}
	
	public int Count {
		get { return FCount; }
	}
	
	public bool Enabled {
		get { return FEnabled; }
	}
	
	[System.Runtime.CompilerServices.IndexerName("Items")]
	public TElOneDriveComment this[int Index] { 
		get {
			return GetItem(Index);
		} 
	}
	
	public TElOneDriveDataStorageObjectV1 Owner {
		get { return FOwner; }
	}
	
	/// <summary>
	/// Two requests: the object itself, for the count and flag, then its comments list only when
	/// comments are enabled or the count is positive. If the response has no "data" array, the list
	/// stays short of the count and each later GetItem call repeats both requests.
	/// </summary>
	public void Refresh()
	{
		Clear();
		TElJsonObject ResultJSON;
		GetStorage().PerformGet("https://apis.live.net/v5.0/" + FOwner.ID, false, out ResultJSON);
		try
		{
			Load(ResultJSON);
		} finally
		{
			object Obj = ResultJSON;
			SBUtils.__Global.FreeAndNil(ref Obj);
		}
		if (FEnabled || (FCount > 0))
		{
			GetStorage().PerformGet("https://apis.live.net/v5.0/" + FOwner.ID + "/comments", false, out ResultJSON);
			try
			{
				TElJsonEntity Data = ResultJSON.GetValueIfExists("data");
				if ((Data != null) && (Data is TElJsonArray))
				{
					Load(Data as TElJsonArray);
				}
			} finally
			{
				object Obj = ResultJSON;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
		}
	}
}


[PopulateAsyncMethods(true)]
public partial class TElOneDriveTags : SBUtils.TSBDisposableBase {
	
	internal int FCount;
	
	internal ArrayList FItems;
	
	/// <summary>
	/// Unlike the comments collection, it has no separate enabled flag; Enabled is true only while
	/// FItems is non-null.
	/// </summary>
	internal TElOneDriveTaggedObject FOwner;
	
	internal void ClearItems()
	{
		if (FItems == null)
		{
			return;
		}
		int i;
		TElOneDriveTag TagEntry;
		int stop = FItems.Count - 1;
		for (i = 0; i <= stop; i++)
		{
			TagEntry = FItems[i] as TElOneDriveTag;
			FItems[i] = null;
			object Obj = TagEntry;
			SBUtils.__Global.FreeAndNil(ref Obj);
		}
		FItems.Clear();
	}
	
	internal bool GetEnabled()
	{
		return !(FItems == null);
	}
	
	/// <summary>
	/// Throws 129077 when the tag list is absent. Otherwise it refreshes lazily, as comments do,
	/// when fewer tags are held than FCount.
	/// </summary>
	internal TElOneDriveTag GetItem(int Index)
	{
		if (!Enabled)
		{
			throw new EElOneDriveDataStorageError(129077, "Comments are not allowed for this object");
		}
		if (FItems.Count < FCount)
		{
			Refresh();
		}
		return FItems[Index] as TElOneDriveTag;
	}
	
	/// <summary>
	/// For an object, the list is kept only when tags_enabled is true; a non-zero tags_count alone
	/// does not keep it, unlike comments. For an array, entries are parsed as for comments and
	/// FCount becomes the number of tags that loaded.
	/// </summary>
	internal void Load(TElJsonEntity Data)
	{
		if (Data is TElJsonObject)
		{
			FCount = (int)((TElJsonObject)Data).GetIntegerValue("tags_count", 0);
			if (((TElJsonObject)Data).GetBooleanValue("tags_enabled", false))
			{
				if (FItems == null)
				{
					FItems = new ArrayList();
				}
				else
				{
					ClearItems();
				}
			}
			else
			{
				ClearItems();
				object Obj = FItems;
				SBUtils.__Global.FreeAndNil(ref Obj);
				FItems = (ArrayList)Obj;
			}
		}
		else if (Data is TElJsonArray)
		{
			if (FItems == null)
			{
				FItems = new ArrayList();
			}
			else
			{
				ClearItems();
			}
			int i;
			TElJsonEntity LvNode;
			TElOneDriveTag TagEntry;
			int stop = ((TElJsonArray)Data).Length - 1;
			for (i = 0; i <= stop; i++)
			{
				LvNode = ((TElJsonArray)Data)[i];
				if ((LvNode != null) && (LvNode is TElJsonObject))
				{
					TagEntry = new TElOneDriveTag(this);
					try
					{
						TagEntry.Load((TElJsonObject)LvNode);
						FItems.Add(TagEntry);
					} catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
						{
							throw;
						}
						object Temp = TagEntry;
						SBUtils.__Global.FreeAndNil(ref Temp);
						TagEntry = (TElOneDriveTag)Temp;
					}
				}
			}
			FCount = FItems.Count;
		}
	}
	
	public TElOneDriveTags(TElOneDriveTaggedObject AOwner)
	{
		FOwner = AOwner;
		FCount = 0;
		FItems = null;
	}
	
	/// <summary>
	/// Clear keeps the list object, so Destroy frees it separately.
	/// </summary>
	public override void Destroy()
	{
		Clear();
		object Obj = FItems;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FItems = (ArrayList)Obj;
		base.Destroy();
	}
	
	/// <summary>
	/// The source must not be null. When the source has no list, this collection keeps its own, now
	/// empty, list, so Enabled keeps its previous value.
	/// </summary>
	public void Assign(TElOneDriveTags Source)
	{
		Clear();
		FCount = Source.FCount;
		if (Source.FItems != null)
		{
			if (FItems == null)
			{
				FItems = new ArrayList();
			}
			int i;
			int stop = Source.FItems.Count - 1;
			for (i = 0; i <= stop; i++)
			{
				FItems.Add((Source.FItems[i] as TElOneDriveTag).Clone());
				(FItems[i] as TElOneDriveTag).FOwner = this;
			}
		}
	}
	
	/// <summary>
	/// Frees the tags but keeps the list, so Enabled does not change.
	/// </summary>
	public void Clear()
	{
		ClearItems();
		FCount = 0;
	}
	
	public int Count {
		get { return FCount; }
	}
	
	public bool Enabled {
		get { return GetEnabled(); }
	}

	[System.Runtime.CompilerServices.IndexerName("Items")]
	public TElOneDriveTag this[int Index] { 
		get {
			return GetItem(Index);
		} 
	}

	public TElOneDriveTaggedObject Owner {
		get { return FOwner; }
	}
	
	/// <summary>
	/// Checks for a storage before any request. The tags list is fetched only when tags are enabled
	/// and the count is positive, both being required.
	/// </summary>
	public void Refresh()
	{
		Clear();
		if ((FOwner == null) || (FOwner.Storage == null))
		{
			throw new EElOneDriveDataStorageError(129043, "OneDrive data storage not found");
		}
		TElJsonObject ResultJSON;
		FOwner.Storage.PerformGet("https://apis.live.net/v5.0/" + FOwner.ID, false, out ResultJSON);
		try
		{
			Load(ResultJSON);
		} finally
		{
			object Obj = ResultJSON;
			SBUtils.__Global.FreeAndNil(ref Obj);
		}
		if (Enabled && (FCount > 0))
		{
			FOwner.Storage.PerformGet("https://apis.live.net/v5.0/" + FOwner.ID + "/tags", false, out ResultJSON);
			try
			{
				TElJsonEntity Data = ResultJSON.GetValueIfExists("data");
				if ((Data != null) && (Data is TElJsonArray))
				{
					Load(Data as TElJsonArray);
				}
			} finally
			{
				object Obj = ResultJSON;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
		}
	}
}

}
