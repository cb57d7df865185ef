using System.IO;
using SBJSON;
using SBDataStorage;

namespace SBBoxDataStorage
{
/// <summary>
/// A folder of the storage: lists its items, creates subfolders and files in it, and holds its
/// collaborations (the users and groups it is shared with).
/// </summary>
public class TElBoxFolder : TElBoxDataStorageObject
{
protected internal TElBoxCollaborations FCollaborations;
protected internal TSBBoxSyncState FSyncState;

protected internal override string GetObjectType()
{
	return "folder";
}

protected internal override void Load(TElJsonObject Data, bool Update)
{
	if (!Update)
		FSyncState = TSBBoxSyncState.bssUnknown;
	base.Load(Data, Update);
	if (Data != null)
		FSyncState = __Global.StrToSyncStateDef(Data.GetStringValue("sync_state", SBStrUtils.__Global.EmptyString), FSyncState);
}

public TElBoxFolder(TElBoxDataStorage AStorage) : base(AStorage)
{
	FCollaborations = new TElBoxCollaborations(this);
}

public override void Destroy()
{
	object LObj = FCollaborations;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FCollaborations = null;
	base.Destroy();
}

/// <summary>
/// Creates a subfolder named Name; the caller owns the returned folder.
/// </summary>
public TElBoxFolder CreateFolder(string Name)
{
	TElJsonObject LResponse = GetStorage().FolderCreate(FID, Name);
	TElBoxFolder Result = new TElBoxFolder(FStorage);
	try
	{
		Result.Load(LResponse, false);
	}
	catch (System.Exception)
	{
		object LObj = Result;
		SBUtils.__Global.FreeAndNil(ref LObj);
		throw;
	}
	finally
	{
		object LObj = LResponse;
		SBUtils.__Global.FreeAndNil(ref LObj);
	}
	return Result;
}

/// <summary>
/// Adds this folder's items (files and folders) to Objects.
/// </summary>
public void List(TElDataStorageObjectList Objects)
{
	TElBoxListParams LParams = new TElBoxListParams(FID, "sequence_id,etag,sha1,name,description,size,created_at,modified_at,trashed_at,purged_at,content_created_at,content_modified_at,created_by,modified_by,owned_by,shared_link,parent,item_status,folder_upload_email,version_number,comment_count,sync_state,has_collaborations", 0, 0);
	try
	{
		GetStorage().DSList(LParams, Objects);
	}
	finally
	{
		object LObj = LParams;
		SBUtils.__Global.FreeAndNil(ref LObj);
	}
}

/// <summary>
/// Uploads Data as a new file named Name in this folder, protected by Handler when one is given;
/// the caller owns the returned file.
/// </summary>
public TElBoxFile WriteObject(string Name, Stream Data, TElCustomDataStorageSecurityHandler Handler)
{
	TElBoxCreateParams LParams = new TElBoxCreateParams(Name, SBUtils.__Global.EmptyDateTime(), SBUtils.__Global.EmptyDateTime(), FID);
	try
	{
		GetStorage().DSWriteObject(Data, 0, null, LParams, Handler);
		return LParams.FResult as TElBoxFile;
	}
	finally
	{
		object LObj = LParams;
		SBUtils.__Global.FreeAndNil(ref LObj);
	}
}

public TElBoxCollaborations Collaborations
{
	get
	{
		return FCollaborations;
	}
}

public TSBBoxSyncState SyncState
{
	get
	{
		return FSyncState;
	}
}
}

}
