/*
 * Models a folder's Box collaborations, the list of them, per-object permission flags and file
 * comments as objects filled from JSON responses. Each Load checks the "type" field and copies
 * values, either from a cleared state or, in update mode, on top of the current values. Writes
 * such as role, status and message are sent through the storage object reached via the owner, and
 * the collaboration, list and comment classes raise error 129043 once their owner is gone. The
 * collaboration list is fetched lazily: Count, the indexer and the Add overloads call Refresh
 * while nothing is loaded, and Refresh rebuilds the list while reusing items matched by ID. Nested
 * user and group objects belong to their item and are freed with it, while owners are only
 * referenced.
 */
using System;

using SBStrUtils;
using SBUtils;

namespace SBBoxDataStorage
{
	
/// <summary>
/// One collaboration entry of a folder, filled by Load from a response whose "type" is
/// "collaboration"; at most one of FUser and FGroup is set at a time by Load.
/// </summary>
public class TElBoxCollaboration : SBUtils.TSBDisposableBase
{
	protected internal System.DateTime FAcknowledgedAt;
	protected internal System.DateTime FCreatedAt;
	protected internal TElBoxUserInfo FCreatedBy;
	protected internal System.DateTime FExpiresAt;
	protected internal TElBoxGroupInfo FGroup;
	protected internal string FID;
	protected internal System.DateTime FModifiedAt;
	/// <summary>
	/// Back-reference to the folder, used to reach the storage and to remove this entry from the
	/// folder's list; Delete sets it to null, after which every storage call throws 129043.
	/// </summary>
	protected internal TElBoxFolder FOwner;
	protected internal TSBBoxCollaborationRole FRole;
	protected internal TSBBoxCollaborationStatus FStatus;
	protected internal TElBoxUserInfo FUser;
	
	/// <summary>
	/// Returns the entry to its unloaded state: frees the owned user and group objects and resets
	/// dates, role and status to their empty or unknown values, so that a non-update Load starts
	/// from scratch.
	/// </summary>
	protected internal void Clear()
	{
		SBUtils.__Global.ReleaseString(ref FID);
		FID = SBStrUtils.__Global.EmptyString;
		
		object TempObj;
		TempObj = FCreatedBy;
		SBUtils.__Global.FreeAndNil(ref TempObj);
		FCreatedBy = (TElBoxUserInfo) (TempObj);
		TempObj = FGroup;
		SBUtils.__Global.FreeAndNil(ref TempObj);
		FGroup = (TElBoxGroupInfo) (TempObj);
		TempObj = FUser;
		SBUtils.__Global.FreeAndNil(ref TempObj);
		FUser = (TElBoxUserInfo) (TempObj);
		FAcknowledgedAt = SBUtils.__Global.EmptyDateTime();
		FCreatedAt = SBUtils.__Global.EmptyDateTime();
		FExpiresAt = SBUtils.__Global.EmptyDateTime();
		FModifiedAt = SBUtils.__Global.EmptyDateTime();
		FRole = TSBBoxCollaborationRole.bcrUnknown;
		FStatus = TSBBoxCollaborationStatus.bcsUnknown;
	}
	
	/// <summary>
	/// Resolves the storage through the owning folder; an entry that is detached, for example after
	/// Delete, has no way to reach the server.
	/// </summary>
	protected internal TElBoxDataStorage GetStorage()
	{
		if (FOwner == null)
		{
			throw new EElBoxDataStorageError(129043, "Box data storage not found");
		}
		return FOwner.GetStorage();
	}
	
	/// <summary>
	/// With Update false the object is cleared first; with Update true, fields not in Data keep the
	/// values they had. Nested objects are created only when needed and are loaded with the same
	/// Update flag.
	/// </summary>
	protected internal void Load(SBJSON.TElJsonObject Data, bool Update)
	{
		if (!Update)
		{
			Clear();
		}
		System.String StrValue = Data.GetStringValue("type");
		// A response of any other kind is rejected with error 129067 before any field is touched,
		// though with Update false the object has already been cleared by then.
		if (!SBStrUtils.__Global.StringEquals(StrValue, "collaboration"))
		{
			throw new EElBoxDataStorageError(129067, "Unexpected object type: \"{0}\"; expected: \"{1}\"", StrValue, "collaboration");
		}
		FID = Data.GetStringValue("id");
		SBJSON.TElJsonObject Obj = Data.GetObjectIfExists("created_by");
		if (Obj != null)
		{
			if (FCreatedBy == null)
			{
				FCreatedBy = new TElBoxUserInfo();
			}
			FCreatedBy.Load(Obj, Update);
		}
		// Each date, the role and the status are read with an empty-string default, and the
		// current field value is passed in as the second argument, which is the value left by
		// Clear or by the previous load.
		FAcknowledgedAt = SBBoxDataStorage.__Global.ParseBoxDateTime(Data.GetStringValue("acknowledged_at", SBStrUtils.__Global.EmptyString), FAcknowledgedAt);
		FCreatedAt = SBBoxDataStorage.__Global.ParseBoxDateTime(Data.GetStringValue("created_at", SBStrUtils.__Global.EmptyString), FCreatedAt);
		FExpiresAt = SBBoxDataStorage.__Global.ParseBoxDateTime(Data.GetStringValue("expires_at", SBStrUtils.__Global.EmptyString), FExpiresAt);
		FModifiedAt = SBBoxDataStorage.__Global.ParseBoxDateTime(Data.GetStringValue("modified_at", SBStrUtils.__Global.EmptyString), FModifiedAt);
		FRole = SBBoxDataStorage.__Global.StrToCollaborationRoleDef(Data.GetStringValue("role", SBStrUtils.__Global.EmptyString), FRole);
		FStatus = SBBoxDataStorage.__Global.StrToCollaborationStatusDef(Data.GetStringValue("status", SBStrUtils.__Global.EmptyString), FStatus);
		Obj = Data.GetObjectIfExists("accessible_by");
		if (Obj != null)
		{
			// The "accessible_by" object names either a group or a user, and loading one frees the
			// other, so the two are never set at the same time; any other type value leaves both
			// unchanged.
			StrValue = Obj.GetStringValue("type");
			
			object TempObj;
			if (SBStrUtils.__Global.StringEquals(StrValue, "group"))
			{
				TempObj = FUser;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FUser = (TElBoxUserInfo) (TempObj);
				if (FGroup == null)
				{
					FGroup = new TElBoxGroupInfo();
				}
				FGroup.Load(Obj, Update);
			}
			else if (SBStrUtils.__Global.StringEquals(StrValue, "user"))
			{
				TempObj = FGroup;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FGroup = (TElBoxGroupInfo) (TempObj);
				if (FUser == null)
				{
					FUser = new TElBoxUserInfo();
				}
				FUser.Load(Obj, Update);
			}
		}
	}
	
	/// <summary>
	/// Sends only {"role": ...} to the server. FRole is not assigned here, so the new role shows up
	/// locally only if the storage call writes it back into this object, which is passed as the
	/// last argument.
	/// </summary>
	protected internal void SetRole(TSBBoxCollaborationRole Value)
	{
		SBJSON.TElJsonObject Data;
		Data = new SBJSON.TElJsonObject();
		// Data is freed in the finally block, so the request object does not leak when the storage
		// call throws.
		try
		{
			Data.SetStringValue("role", SBBoxDataStorage.__Global.CollaborationRoleToStr(Value));
			GetStorage().CollaborationUpdate(FID, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, Data, this);
		}
		finally
		{
			object TempObj;
			TempObj = Data;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			Data = (SBJSON.TElJsonObject) (TempObj);
		}
	}
	
	/// <summary>
	/// Works the same way as SetRole, but for the "status" key; Accept and Reject are built on this
	/// method.
	/// </summary>
	protected internal void SetStatus(TSBBoxCollaborationStatus Value)
	{
		SBJSON.TElJsonObject Data;
		Data = new SBJSON.TElJsonObject();
		try
		{
			Data.SetStringValue("status", SBBoxDataStorage.__Global.CollaborationStatusToStr(Value));
			GetStorage().CollaborationUpdate(FID, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, Data, this);
		}
		finally
		{
			object TempObj;
			TempObj = Data;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			Data = (SBJSON.TElJsonObject) (TempObj);
		}
	}
	
	/// <summary>
	/// FUser and FGroup are left at their default null here; they are created only when a response
	/// names a user or a group.
	/// </summary>
	public TElBoxCollaboration(TElBoxFolder AOwner) : base()
	{
		FOwner = AOwner;
		FAcknowledgedAt = SBUtils.__Global.EmptyDateTime();
		FCreatedAt = SBUtils.__Global.EmptyDateTime();
		FCreatedBy = null;
		FExpiresAt = SBUtils.__Global.EmptyDateTime();
		FID = SBStrUtils.__Global.EmptyString;
		FModifiedAt = SBUtils.__Global.EmptyDateTime();
		FRole = TSBBoxCollaborationRole.bcrUnknown;
		FStatus = TSBBoxCollaborationStatus.bcsUnknown;
	}
	
	/// <summary>
	/// Frees only the nested user and group objects; the owning folder is merely referenced and is
	/// left alone.
	/// </summary>
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FID);
		
		object TempObj;
		TempObj = FCreatedBy;
		SBUtils.__Global.FreeAndNil(ref TempObj);
		FCreatedBy = (TElBoxUserInfo) (TempObj);
		TempObj = FGroup;
		SBUtils.__Global.FreeAndNil(ref TempObj);
		FGroup = (TElBoxGroupInfo) (TempObj);
		TempObj = FUser;
		SBUtils.__Global.FreeAndNil(ref TempObj);
		FUser = (TElBoxUserInfo) (TempObj);
		base.Destroy();
	}
	
	public void Accept()
	{
		SetStatus(TSBBoxCollaborationStatus.bcsAccepted);
	}
	
	/// <summary>
	/// Deletes on the server first, so if that call throws the entry stays in the folder's list.
	/// The object itself is not freed here, and with FOwner cleared any later Refresh or setter
	/// throws 129043.
	/// </summary>
	public void Delete()
	{
		GetStorage().CollaborationDelete(FID, SBStrUtils.__Global.EmptyString);
		FOwner.FCollaborations.Remove(this);
		 FOwner = null;
	}
	
	/// <summary>
	/// Reloads this entry by ID; the storage receives this object as its target, so the result
	/// lands in the existing instance.
	/// </summary>
	public void Refresh()
	{
		GetStorage().CollaborationGet(FID, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, this);
	}
	
	public void Reject()
	{
		SetStatus(TSBBoxCollaborationStatus.bcsRejected);
	}
	
	public System.DateTime AcknowledgedAt
	{
		get { return FAcknowledgedAt; }
	}
	
	public System.DateTime CreatedAt
	{
		get { return FCreatedAt; }
	}
	
	public TElBoxUserInfo CreatedBy
	{
		get { return FCreatedBy; }
	}
	
	public System.DateTime ExpiresAt
	{
		get { return FExpiresAt; }
	}
	
	public TElBoxGroupInfo Group
	{
		get { return FGroup; }
	}
	
	public string ID
	{
		get { return FID; }
	}
	
	public System.DateTime ModifiedAt
	{
		get { return FModifiedAt; }
	}
	
	public TSBBoxCollaborationRole Role
	{
		get { return FRole; }
		// Setting the role makes a server round trip through SetRole instead of a plain field
		// write.
		set { SetRole(value); }
	}
	
	public TSBBoxCollaborationStatus Status
	{
		get { return FStatus; }
	}
	
	public TElBoxUserInfo User
	{
		get { return FUser; }
	}
}



/// <summary>
/// The folder's list of collaborations. A null FList means the list has not been loaded yet, while
/// an empty non-null list means it was loaded and is empty.
/// </summary>
public class TElBoxCollaborations : SBUtils.TSBDisposableBase
{
	protected internal System.Collections.ArrayList FList;
	protected internal TElBoxFolder FOwner;
	
	/// <summary>
	/// Clear frees the current entries, and in both branches FList ends up null, so this collection
	/// returns to the unloaded state whatever Source holds.
	/// </summary>
	protected internal void Assign(TElBoxCollaborations Source)
	{
		Clear();
		if (Source.FList == null)
		{
			object TempObj;
			TempObj = FList;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FList = (System.Collections.ArrayList) (TempObj);
		}
		else if (FList != null)
		{
			// The source entries are not copied here; the list is left unloaded so that Count or
			// the indexer fetch it on first use.
			object TempObj;
			TempObj = FList;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			FList = (System.Collections.ArrayList) (TempObj);
		}
	}
	
	/// <summary>
	/// Frees every entry and empties the list but keeps FList allocated, so it still counts as
	/// loaded and Count returns 0 without a new fetch. Each slot is set to null before its item is
	/// freed.
	/// </summary>
	protected internal void Clear()
	{
		if ((FList != null)?(FList.Count) != 0:false)
		{
			System.Int32 I;
			for (I = 0;I <= (FList.Count - 1); I += 1)
			{
				TElBoxCollaboration Item;
				Item = FList[I] as TElBoxCollaboration;
				if (Item != null)
				{
					FList[I] = null;
					
					object TempObj;
					TempObj = Item;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					Item = (TElBoxCollaboration) (TempObj);
				}
			}
			FList.Clear();
		}
	}
	
	/// <summary>
	/// Reading Count on an unloaded list triggers a Refresh, that is a server call, and any error
	/// from it reaches the caller.
	/// </summary>
	protected internal System.Int32 GetCount()
	{
		if (FList == null)
		{
			Refresh();
		}
		return FList.Count;
	}
	
	/// <summary>
	/// Loads the list on first use like GetCount; an out-of-range Index is not checked here and
	/// fails in ArrayList.
	/// </summary>
	protected internal TElBoxCollaboration GetItem(System.Int32 Index)
	{
		if (FList == null)
		{
			Refresh();
		}
		return FList[Index] as TElBoxCollaboration;
	}
	
	protected internal TElBoxDataStorage GetStorage()
	{
		if (FOwner == null)
		{
			throw new EElBoxDataStorageError(129043, "Box data storage not found");
		}
		return FOwner.GetStorage();
	}
	
	/// <summary>
	/// Only takes the entry out of the list without freeing it; used by TElBoxCollaboration.Delete,
	/// and does nothing while the list is unloaded.
	/// </summary>
	protected internal void Remove(TElBoxCollaboration Collaboration)
	{
		if (FList != null)
		{
			FList.Remove(Collaboration);
		}
	}
	
	public TElBoxCollaborations(TElBoxFolder AOwner) : base()
	{
		FOwner = AOwner;
		FList = null;
	}
	
	/// <summary>
	/// FOwner is only cleared, never freed, because the folder is not owned by this collection.
	/// </summary>
	public override void Destroy()
	{
		Clear();
		
		object TempObj;
		TempObj = FList;
		SBUtils.__Global.FreeAndNil(ref TempObj);
		FList = (System.Collections.ArrayList) (TempObj);
		 FOwner = null;
		base.Destroy();
	}
	
	/// <summary>
	/// The list is loaded first so that the new entry can be appended to FList; without this
	/// FList.Add would fail on a null list. The request has the form
	/// {"item":{"type":"folder","id":folder ID},"accessible_by":{"type":"group","id":group
	/// ID},"role":role text}.
	/// </summary>
	public TElBoxCollaboration Add(TElBoxGroupInfo Group, TSBBoxCollaborationRole Role, System.Boolean Notify)
	{
		if (FList == null)
		{
			Refresh();
		}
		SBJSON.TElJsonObject Data = new SBJSON.TElJsonObject();
		try
		{
			SBJSON.TElJsonObject _Item_ = new SBJSON.TElJsonObject();
			Data.set_Value("item", _Item_);
			_Item_.SetStringValue("type", "folder");
			_Item_.SetStringValue("id", FOwner.ID);
			SBJSON.TElJsonObject _Accessible_By_ = new SBJSON.TElJsonObject();
			Data.set_Value("accessible_by", _Accessible_By_);
			_Accessible_By_.SetStringValue("type", "group");
			_Accessible_By_.SetStringValue("id", Group.ID);
			Data.SetStringValue("role", SBBoxDataStorage.__Global.CollaborationRoleToStr(Role));
			SBJSON.TElJsonObject ResponseJSON;
			// The response is parsed into a new entry owned by the same folder. If Load throws,
			// for example when the response type is not "collaboration", both the entry and the
			// response are freed and the exception is rethrown, so nothing is added to the list.
			ResponseJSON = GetStorage().CollaborationCreate(Data, Notify, SBStrUtils.__Global.EmptyString);
			TElBoxCollaboration Result;
			Result = new TElBoxCollaboration(FOwner);
			try
			{
				Result.Load(ResponseJSON, false);
				object TempObj;
				TempObj = ResponseJSON;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				ResponseJSON = (SBJSON.TElJsonObject) (TempObj);
				FList.Add(Result);
			}
			catch (System.Exception)
			{
				object TempObj;
				TempObj = Result;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Result = (TElBoxCollaboration) (TempObj);
				
				TempObj = ResponseJSON;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				ResponseJSON = (SBJSON.TElJsonObject) (TempObj);
				throw;
			}
			return Result;
		}
		finally
		{
			object TempObj;
			TempObj = Data;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			Data = (SBJSON.TElJsonObject) (TempObj);
		}
	}
	
	/// <summary>
	/// Same flow as the group overload, but with "accessible_by" of type "user" and the user's ID.
	/// </summary>
	public TElBoxCollaboration Add(TElBoxUserInfo User, TSBBoxCollaborationRole Role, System.Boolean Notify)
	{
		if (FList == null)
		{
			Refresh();
		}
		SBJSON.TElJsonObject Data = new SBJSON.TElJsonObject();
		try
		{
			SBJSON.TElJsonObject _Item_ = new SBJSON.TElJsonObject();
			Data.set_Value("item", _Item_);
			_Item_.SetStringValue("type", "folder");
			_Item_.SetStringValue("id", FOwner.ID);
			SBJSON.TElJsonObject _Accessible_By_ = new SBJSON.TElJsonObject();
			Data.set_Value("accessible_by", _Accessible_By_);
			_Accessible_By_.SetStringValue("type", "user");
			_Accessible_By_.SetStringValue("id", User.ID);
			Data.SetStringValue("role", SBBoxDataStorage.__Global.CollaborationRoleToStr(Role));
			SBJSON.TElJsonObject ResponseJSON;
			ResponseJSON = GetStorage().CollaborationCreate(Data, Notify, SBStrUtils.__Global.EmptyString);
			TElBoxCollaboration Result;
			Result = new TElBoxCollaboration(FOwner);
			try
			{
				Result.Load(ResponseJSON, false);
				object TempObj;
				TempObj = ResponseJSON;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				ResponseJSON = (SBJSON.TElJsonObject) (TempObj);
				FList.Add(Result);
			}
			catch (System.Exception)
			{
				object TempObj;
				TempObj = Result;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Result = (TElBoxCollaboration) (TempObj);
				
				TempObj = ResponseJSON;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				ResponseJSON = (SBJSON.TElJsonObject) (TempObj);
				throw;
			}
			return Result;
		}
		finally
		{
			object TempObj;
			TempObj = Data;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			Data = (SBJSON.TElJsonObject) (TempObj);
		}
	}
	
	/// <summary>
	/// Same flow again, but the user is named by "login" instead of "id", so someone who has no Box
	/// user object here can still be invited.
	/// </summary>
	public TElBoxCollaboration Add(System.String UserLogin, TSBBoxCollaborationRole Role, System.Boolean Notify)
	{
		if (FList == null)
		{
			Refresh();
		}
		SBJSON.TElJsonObject Data = new SBJSON.TElJsonObject();
		try
		{
			SBJSON.TElJsonObject _Item_ = new SBJSON.TElJsonObject();
			Data.set_Value("item", _Item_);
			_Item_.SetStringValue("type", "folder");
			_Item_.SetStringValue("id", FOwner.ID);
			SBJSON.TElJsonObject _Accessible_By_ = new SBJSON.TElJsonObject();
			Data.set_Value("accessible_by", _Accessible_By_);
			_Accessible_By_.SetStringValue("type", "user");
			_Accessible_By_.SetStringValue("login", UserLogin);
			Data.SetStringValue("role", SBBoxDataStorage.__Global.CollaborationRoleToStr(Role));
			SBJSON.TElJsonObject ResponseJSON;
			ResponseJSON = GetStorage().CollaborationCreate(Data, Notify, SBStrUtils.__Global.EmptyString);
			TElBoxCollaboration Result;
			Result = new TElBoxCollaboration(FOwner);
			try
			{
				Result.Load(ResponseJSON, false);
				object TempObj;
				TempObj = ResponseJSON;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				ResponseJSON = (SBJSON.TElJsonObject) (TempObj);
				FList.Add(Result);
			}
			catch (System.Exception)
			{
				object TempObj;
				TempObj = Result;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Result = (TElBoxCollaboration) (TempObj);
				
				TempObj = ResponseJSON;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				ResponseJSON = (SBJSON.TElJsonObject) (TempObj);
				throw;
			}
			return Result;
		}
		finally
		{
			object TempObj;
			TempObj = Data;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			Data = (SBJSON.TElJsonObject) (TempObj);
		}
	}
	
	/// <summary>
	/// A linear scan that returns the index of the first entry with an equal ID, or -1. Unlike
	/// Count, it does not load the list, so on an unloaded list it always returns -1.
	/// </summary>
	public System.Int32 IndexOf(System.String ID)
	{
		if ((FList != null)?(FList.Count != 0):false)
		{
			System.Int32 I;
			TElBoxCollaboration Collaboration;
			for (I = 0;I <= (FList.Count - 1); I += 1)
			{
				Collaboration = FList[I] as TElBoxCollaboration;
				if ((Collaboration != null)?(SBStrUtils.__Global.StringEquals(Collaboration.ID, ID)):false)
				{
					return I;
				}
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Searches with ArrayList.IndexOf and returns -1 while the list is unloaded.
	/// </summary>
	public System.Int32 IndexOf(TElBoxCollaboration Collaboration)
	{
		System.Int32 Result;
		if (FList == null)
		{
			Result = -1;
		}
		else
		{
			Result = FList.IndexOf(Collaboration);
		}
		return Result;
	}
	
	/// <summary>
	/// Rebuilds the list from the server's "entries" array and reuses existing objects whose IDs
	/// match. Example: old list [A, B] and response [B, C]: B is reloaded in place with Update true
	/// and its old slot is set to null, C is created and loaded, then Clear frees only A, and FList
	/// becomes [B, C].
	/// </summary>
	public void Refresh()
	{
		SBJSON.TElJsonObject ResponseJSON;
		ResponseJSON = GetStorage().CollaborationList(FOwner.ID, SBStrUtils.__Global.EmptyString);
		try
		{
			SBJSON.TElJsonArray Items;
			Items = ResponseJSON.GetArrayIfExists("entries");
			// A response without an "entries" array throws 129069, and the finally block still
			// frees the response.
			if (Items == null)
			{
				throw new EElBoxDataStorageError(129069, "Invalid server response received");
			}
			// A loaded list with an empty response is just cleared in place. An unloaded list
			// continues on and ends up as a new empty list, so in both cases it counts as loaded
			// afterwards.
			if ((FList != null) && (Items.Length == 0))
			{
				Clear();
				return;
			}
			System.Collections.ArrayList NewList;
			NewList = new System.Collections.ArrayList();
			NewList.Capacity = Items.Length;
			SBJSON.TElJsonObject Data;
			System.Int32 I;
			System.String ID;
			System.Int32 Index;
			TElBoxCollaboration Item;
			for (I = 0;I <= (Items.Length - 1); I += 1)
			{
				// Entries that are not objects, that are not of type "collaboration" or that have
				// an empty ID are skipped without error.
				Data = Items.GetObjectIfExists(I);
				if (Data == null)
				{
					continue;
				}
				ID = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
				if (!SBStrUtils.__Global.StringEquals(ID, "collaboration"))
				{
					continue;
				}
				ID = Data.GetStringValue("id", SBStrUtils.__Global.EmptyString);
				if (SBStrUtils.__Global.StringIsEmpty(ID))
				{
					continue;
				}
				if (FList == null)
				{
					Index = -1;
				}
				else
				{
					Index = IndexOf(ID);
				}
				if (Index < 0)
				{
					Item = new TElBoxCollaboration(FOwner);
					try
					{
						Item.Load(Data, false);
					}
					catch (System.Exception E)
					{
						// When DefaultExceptionHandler returns true the error is rethrown and
						// Refresh stops. Otherwise the entry that failed to load is freed and
						// skipped, so one bad entry does not lose the rest.
						if (SBUtils.__Global.DefaultExceptionHandler(E))
						{
							throw;
						}
						
						object TempObj;
						TempObj = Item;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						Item = (TElBoxCollaboration) (TempObj);
						
						continue;
					}
				}
				else
				{
					Item = FList[Index] as TElBoxCollaboration;
					// The old slot is set to null before loading so that the Clear after the loop
					// does not free an object that is now in NewList; if the reload fails, the
					// object is freed here and that ID is dropped from the result.
					FList[Index] = null;
					try
					{
						Item.Load(Data, true);
					}
					catch (System.Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
						{
							throw;
						}
						
						object TempObj;
						TempObj = Item;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						Item = (TElBoxCollaboration) (TempObj);
						
						continue;
					}
				}
				NewList.Add(Item);
			}
			// At this point FList holds only the entries that are missing from the response, so
			// Clear frees exactly those before the old list is replaced.
			Clear();
			
			object TempObj1;
			TempObj1 = FList;
			SBUtils.__Global.FreeAndNil(ref TempObj1);
			FList = (System.Collections.ArrayList) (TempObj1);
			FList = NewList;
		}
		finally
		{
			object TempObj;
			TempObj = ResponseJSON;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			ResponseJSON = (SBJSON.TElJsonObject) (TempObj);
		}
	}
	
	public System.Int32 Count
	{
		get { return GetCount(); }
	}
	
	public TElBoxCollaboration this[System.Int32 Index]
	{
		get { return GetItem(Index); }
	}
}



/// <summary>
/// Nine permission flags of a storage object. They are not disposable, and Load takes its values
/// from JSON booleans.
/// </summary>
public class TElBoxDataStorageObjectPermissions
{
	protected internal bool FCanComment;
	protected internal bool FCanDelete;
	protected internal bool FCanDownload;
	protected internal bool FCanInviteCollaborator;
	protected internal bool FCanPreview;
	protected internal bool FCanRename;
	protected internal bool FCanSetShareAccess;
	protected internal bool FCanShare;
	protected internal bool FCanUpload;
	protected internal TElBoxDataStorageObject FOwner;
	
	protected internal void Clear()
	{
		FCanComment = false;
		FCanDelete = false;
		FCanDownload = false;
		FCanInviteCollaborator = false;
		FCanPreview = false;
		FCanRename = false;
		FCanSetShareAccess = false;
		FCanShare = false;
		FCanUpload = false;
	}
	
	/// <summary>
	/// In update mode, each flag missing from Data keeps its current value because that value is
	/// passed as the default; otherwise Clear first resets all flags to false.
	/// </summary>
	protected internal void Load(SBJSON.TElJsonObject Data, bool Update)
	{
		if (!Update)
		{
			Clear();
		}
		FCanComment = Data.GetBooleanValue("can_comment", FCanComment);
		FCanDelete = Data.GetBooleanValue("can_delete", FCanDelete);
		FCanDownload = Data.GetBooleanValue("can_download", FCanDownload);
		FCanInviteCollaborator = Data.GetBooleanValue("can_invite_collaborator", FCanInviteCollaborator);
		FCanPreview = Data.GetBooleanValue("can_preview", FCanPreview);
		FCanRename = Data.GetBooleanValue("can_rename", FCanRename);
		FCanSetShareAccess = Data.GetBooleanValue("can_set_share_access", FCanSetShareAccess);
		FCanShare = Data.GetBooleanValue("can_share", FCanShare);
		FCanUpload = Data.GetBooleanValue("can_upload", FCanUpload);
	}
	
	public TElBoxDataStorageObjectPermissions(TElBoxDataStorageObject AOwner) : base()
	{
		FOwner = AOwner;
		FCanComment = false;
		FCanDelete = false;
		FCanDownload = false;
		FCanInviteCollaborator = false;
		FCanPreview = false;
		FCanRename = false;
		FCanSetShareAccess = false;
		FCanShare = false;
		FCanUpload = false;
	}
	
	/// <summary>
	/// A null Source leaves all flags false. FOwner is not copied, so the target keeps its own
	/// owner.
	/// </summary>
	public void Assign(TElBoxDataStorageObjectPermissions Source)
	{
		Clear();
		if (Source == null)
		{
			return;
		}
		FCanComment = Source.FCanComment;
		FCanDelete = Source.FCanDelete;
		FCanDownload = Source.FCanDownload;
		FCanInviteCollaborator = Source.FCanInviteCollaborator;
		FCanPreview = Source.FCanPreview;
		FCanRename = Source.FCanRename;
		FCanSetShareAccess = Source.FCanSetShareAccess;
		FCanShare = Source.FCanShare;
		FCanUpload = Source.FCanUpload;
	}
	
	/// <summary>
	/// The copy shares the same owner reference but holds its own flag values, so later Loads on
	/// either object do not affect the other.
	/// </summary>
	public TElBoxDataStorageObjectPermissions Clone()
	{
		TElBoxDataStorageObjectPermissions Target;
		Target = new TElBoxDataStorageObjectPermissions(FOwner);
		Target.Assign(this);
		return Target;
	}
	
	public bool CanComment
	{
		get { return FCanComment; }
	}
	
	public bool CanDelete
	{
		get { return FCanDelete; }
	}
	
	public bool CanDownload
	{
		get { return FCanDownload; }
	}
	
	public bool CanInviteCollaborator
	{
		get { return FCanInviteCollaborator; }
	}
	
	public bool CanPreview
	{
		get { return FCanPreview; }
	}
	
	public bool CanRename
	{
		get { return FCanRename; }
	}
	
	public bool CanSetShareAccess
	{
		get { return FCanSetShareAccess; }
	}
	
	public bool CanShare
	{
		get { return FCanShare; }
	}
	
	public bool CanUpload
	{
		get { return FCanUpload; }
	}
}



/// <summary>
/// A comment on a file, filled by Load from a response whose "type" is "comment"; it owns its
/// FCreatedBy user object.
/// </summary>
public class TElBoxComment : SBUtils.TSBDisposableBase
{
	protected internal System.DateTime FCreatedAt;
	protected internal TElBoxUserInfo FCreatedBy;
	protected internal string FID;
	protected internal bool FIsReply;
	protected internal string FMessage;
	protected internal System.DateTime FModifiedAt;
	protected internal TElBoxFile FOwner;
	protected internal string FTaggedMessage;
	
	/// <summary>
	/// Copies the values from Source, with FCreatedBy replaced by a clone so that the two comments
	/// never share a user object; FOwner is not copied, and a null Source clears this comment.
	/// </summary>
	protected internal void Assign(TElBoxComment Source)
	{
		if (Source == null)
		{
			Clear();
		}
		else
		{
			FCreatedAt = SBUtils.__Global.DateTimeClone(Source.FCreatedAt);
			FCreatedBy = (Source.FCreatedBy != null) ? Source.FCreatedBy.Clone() : null;
			FID = Source.FID;
			FIsReply = Source.FIsReply;
			FMessage = Source.FMessage;
			FModifiedAt = SBUtils.__Global.DateTimeClone(Source.FModifiedAt);
			FTaggedMessage = Source.FTaggedMessage;
		}
	}
	
	protected internal void Clear()
	{
		SBUtils.__Global.ReleaseString(ref FID);
		FID = SBStrUtils.__Global.EmptyString;
		SBUtils.__Global.ReleaseString(ref FMessage);
		FMessage = SBStrUtils.__Global.EmptyString;
		SBUtils.__Global.ReleaseString(ref FTaggedMessage);
		FTaggedMessage = SBStrUtils.__Global.EmptyString;
		
		object TempObj;
		TempObj = FCreatedBy;
		SBUtils.__Global.FreeAndNil(ref TempObj);
		FCreatedBy = (TElBoxUserInfo) (TempObj);
		FCreatedAt = SBUtils.__Global.EmptyDateTime();
		FModifiedAt = SBUtils.__Global.EmptyDateTime();
		FIsReply = false;
	}
	
	protected internal TElBoxDataStorage GetStorage()
	{
		if (FOwner == null)
		{
			throw new EElBoxDataStorageError(129043, "Box data storage not found");
		}
		return FOwner.GetStorage();
	}
	
	/// <summary>
	/// Follows the same pattern as TElBoxCollaboration.Load: a type check with error 129067, and
	/// with Update false a cleared start. FIsReply, FMessage and FTaggedMessage get fixed defaults
	/// when they are missing, not their current values.
	/// </summary>
	protected internal void Load(SBJSON.TElJsonObject Data, bool Update)
	{
		if (!Update)
		{
			Clear();
		}
		System.String StrValue = Data.GetStringValue("type");
		if (!SBStrUtils.__Global.StringEquals(StrValue, "comment"))
		{
			throw new EElBoxDataStorageError(129067, "Unexpected object type: \"{0}\"; expected: \"{1}\"", StrValue, "comment");
		}
		FID = Data.GetStringValue("id");
		FIsReply = Data.GetBooleanValue("is_reply_comment", false);
		FMessage = Data.GetStringValue("message", SBStrUtils.__Global.EmptyString);
		FTaggedMessage = Data.GetStringValue("tagged_message", SBStrUtils.__Global.EmptyString);
		FCreatedAt = SBBoxDataStorage.__Global.ParseBoxDateTime(Data.GetStringValue("created_at", SBStrUtils.__Global.EmptyString), FCreatedAt);
		FModifiedAt = SBBoxDataStorage.__Global.ParseBoxDateTime(Data.GetStringValue("modified_at", SBStrUtils.__Global.EmptyString), FModifiedAt);
		SBJSON.TElJsonObject _Createdby_ = Data.GetObjectIfExists("created_by");
		if (_Createdby_ != null)
		{
			if (FCreatedBy == null)
			{
				FCreatedBy = new TElBoxUserInfo();
			}
			FCreatedBy.Load(_Createdby_, Update);
		}
	}
	
	/// <summary>
	/// Makes no server call when the text is unchanged. FMessage is not assigned here, so the new
	/// text shows up locally only if the storage writes it back into this comment; the field list
	/// names what is requested back.
	/// </summary>
	protected internal void SetMessage(string Value)
	{
		if (!SBStrUtils.__Global.StringEquals(FMessage, Value))
		{
			GetStorage().CommentUpdate(FID, SBStrUtils.__Global.EmptyString, "type,id,is_reply_comment,message,created_by,created_at,modified_at,tagged_message", Value, this);
		}
	}
	
	public TElBoxComment(TElBoxFile AOwner) : base()
	{
		FOwner = AOwner;
		FCreatedAt = SBUtils.__Global.EmptyDateTime();
		FCreatedBy = null;
		FID = SBStrUtils.__Global.EmptyString;
		FIsReply = false;
		FMessage = SBStrUtils.__Global.EmptyString;
		FModifiedAt = SBUtils.__Global.EmptyDateTime();
		FTaggedMessage = SBStrUtils.__Global.EmptyString;
	}
	
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FID);
		SBUtils.__Global.ReleaseString(ref FMessage);
		SBUtils.__Global.ReleaseString(ref FTaggedMessage);
		
		object TempObj;
		TempObj = FCreatedBy;
		SBUtils.__Global.FreeAndNil(ref TempObj);
		FCreatedBy = (TElBoxUserInfo) (TempObj);
		base.Destroy();
	}
	
	/// <summary>
	/// Produces a detached copy with the same owner; it is not added to the owner's comment list.
	/// </summary>
	public TElBoxComment Clone()
	{
		TElBoxComment Result;
		Result = new TElBoxComment(FOwner);
		Result.Assign(this);
		return Result;
	}
	
	/// <summary>
	/// Deletes on the server first, then removes the comment from the file's list and clears
	/// FOwner, so that later calls through GetStorage throw 129043; the object itself is not freed
	/// here.
	/// </summary>
	public void Delete()
	{
		GetStorage().CommentDelete(FID, SBStrUtils.__Global.EmptyString);
		FOwner.FComments.Remove(this);
		 FOwner = null;
	}
	
	public void Refresh()
	{
		GetStorage().CommentGet(FID, SBStrUtils.__Global.EmptyString, "type,id,is_reply_comment,message,created_by,created_at,modified_at,tagged_message", this);
	}

	/// <summary>
	/// A reply to a top-level comment is attached to that comment's own ID. A reply to a reply goes
	/// through FindOriginal on the file's comment list, which supplies the ID to attach to, and an
	/// empty result throws 129051.
	/// </summary>
	public TElBoxComment Reply(string Message)
	{
		string ID;
		if (!FIsReply)
		{
			ID = FID;
		}
		else
		{
			ID = FOwner.Comments.FindOriginal(this);
		}
		if (SBStrUtils.__Global.StringIsEmpty(ID))
		{
			throw new EElBoxDataStorageError(129051, "Cannot find original file or comment");
		}

		SBJSON.TElJsonObject ResponseJSON;
		// The new comment is loaded from the server response and inserted via InsertReply relative
		// to this comment. If that fails, it is freed and the error rethrown, and the response is
		// always freed in the finally block.
		ResponseJSON = GetStorage().CommentAdd(ID, Message, true);
		try
		{
			TElBoxComment Item;
			Item = new TElBoxComment(FOwner);
			try
			{
				Item.Load(ResponseJSON, false);
				FOwner.Comments.InsertReply(this, Item);
			}
			catch (System.Exception)
			{
				object TempObj;
				TempObj = Item;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Item = (TElBoxComment) (TempObj);
				throw;
			}
			return Item;
		}
		finally
		{
			object TempObj;
			TempObj = ResponseJSON;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			ResponseJSON = (SBJSON.TElJsonObject) (TempObj);
		}
	}
	
	public System.DateTime CreatedAt
	{
		get { return FCreatedAt; }
	}
	
	public TElBoxUserInfo CreatedBy
	{
		get { return FCreatedBy; }
	}
	
	public string ID
	{
		get { return FID; }
	}
	
	public bool IsReply
	{
		get { return FIsReply; }
	}
	
	public string Message
	{
		get { return FMessage; }
		// Setting Message makes a server round trip through SetMessage instead of a plain field
		// write.
		set { SetMessage(value); }
	}
	
	public System.DateTime ModifiedAt
	{
		get { return FModifiedAt; }
	}
	
	public string TaggedMessage
	{
		get { return FTaggedMessage; }
	}
}

}
