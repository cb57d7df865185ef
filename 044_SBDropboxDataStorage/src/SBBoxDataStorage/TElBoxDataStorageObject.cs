using SBUtils;
using SBJSON;
using SBDataStorage;

namespace SBBoxDataStorage
{
/// <summary>
/// A file or folder of the storage, read from a JSON object of type "file" or "folder". Server
/// calls go through the storage that made it.
/// </summary>
public abstract class TElBoxDataStorageObject : TElCustomDataStorageObject
{
protected internal string FETag;
protected internal string FID;
protected internal TElBoxDataStorageObjectPermissions FPermissions;
protected internal TElBoxSharedLink FSharedLink;
protected internal TSBBoxObjectStatus FStatus;
protected internal TElBoxDataStorage FStorage;

/// <summary>
/// The "type" value this object is loaded from.
/// </summary>
protected internal abstract string GetObjectType();

protected internal virtual void Clear()
{
	FID = SBStrUtils.__Global.EmptyString;
	FETag = SBStrUtils.__Global.EmptyString;
	FName = SBStrUtils.__Global.EmptyString;
	FRawSize = -1;
	FStatus = TSBBoxObjectStatus.bosUnknown;
	object LObj = FSharedLink;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FSharedLink = null;
	FPermissions = null;
}

protected internal TElBoxDataStorage GetStorage()
{
	if (FStorage == null)
		throw new EElBoxDataStorageError(129043, "Box data storage not found");
	return FStorage;
}

/// <summary>
/// Update false resets every field first; with Update true, members missing from Data keep their
/// values. A wrong "type" throws. A null shared link (none set) drops the one held.
/// </summary>
protected internal virtual void Load(TElJsonObject Data, bool Update)
{
	if (!Update)
		Clear();
	if (Data == null)
		return;
	string S = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
	if (!SBStrUtils.__Global.StringEquals(S, GetObjectType()))
		throw new EElBoxDataStorageError(129067, "Unexpected object type: \"{0}\"; expected: \"{1}\"", S, GetObjectType());
	FID = Data.GetStringValue("id", FID);
	FETag = Data.GetStringValue("etag", FETag);
	FName = Data.GetStringValue("name", FName);
	FRawSize = Data.GetIntegerValue("size", FRawSize);
	FStatus = __Global.StrToObjectStatusDef(Data.GetStringValue("item_status", SBStrUtils.__Global.EmptyString), FStatus);
	TElJsonObject LLink = Data.GetObjectIfExists("shared_link");
	if (LLink != null)
	{
		if (FSharedLink == null)
			FSharedLink = new TElBoxSharedLink(this);
		FSharedLink.Load(LLink, Update);
	}
	else if (Data.IndexOf("shared_link") >= 0)
	{
		object LObj = FSharedLink;
		SBUtils.__Global.FreeAndNil(ref LObj);
		FSharedLink = null;
	}
	TElJsonObject LPerms = Data.GetObjectIfExists("permissions");
	if (LPerms != null)
	{
		if (FPermissions == null)
			FPermissions = new TElBoxDataStorageObjectPermissions(this);
		FPermissions.Load(LPerms, Update);
	}
}

public TElBoxDataStorageObject(TElBoxDataStorage AStorage)
{
	FStorage = AStorage;
	FID = SBStrUtils.__Global.EmptyString;
	FETag = SBStrUtils.__Global.EmptyString;
	FStatus = TSBBoxObjectStatus.bosUnknown;
}

public override void Destroy()
{
	object LObj = FSharedLink;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FSharedLink = null;
	FPermissions = null;
	FStorage = null;
	base.Destroy();
}

/// <summary>
/// Sets the object's shared link with the given access (a new link, or the access of the one it
/// has) by updating the object; the reply is loaded, so SharedLink then holds the link.
/// </summary>
public TElBoxSharedLink CreateSharedLink(TSBBoxSharedLinkAccess Access)
{
	TElJsonObject LInfo = new TElJsonObject();
	try
	{
		TElJsonObject LLink = new TElJsonObject();
		LInfo.set_Value("shared_link", LLink);
		LLink.SetStringValue("access", __Global.AccessToStr(Access));
		if (this is TElBoxFolder)
			GetStorage().FolderUpdate(FID, FETag, __Global.CFolderFieldsAll, LInfo, this);
		else
			GetStorage().FileUpdate(FID, FETag, __Global.CFileFieldsAll, LInfo, this);
	}
	finally
	{
		object LObj = LInfo;
		SBUtils.__Global.FreeAndNil(ref LObj);
	}
	return FSharedLink;
}

public string ETag
{
	get
	{
		return FETag;
	}
}

public string ID
{
	get
	{
		return FID;
	}
}

/// <summary>
/// Null until a reply carries "permissions".
/// </summary>
public TElBoxDataStorageObjectPermissions Permissions
{
	get
	{
		return FPermissions;
	}
}

/// <summary>
/// Null while the object has no shared link.
/// </summary>
public TElBoxSharedLink SharedLink
{
	get
	{
		return FSharedLink;
	}
}

public TSBBoxObjectStatus Status
{
	get
	{
		return FStatus;
	}
}
}

}
