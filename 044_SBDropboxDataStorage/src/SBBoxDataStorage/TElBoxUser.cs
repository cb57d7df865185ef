using SBJSON;

namespace SBBoxDataStorage
{
/// <summary>
/// A user of the account, read from a JSON object of type "user": its role, status and space, with
/// its group memberships and e-mail aliases, both listed from the server on first use.
/// </summary>
public class TElBoxUser : TElBoxUserInfo
{
protected internal TElBoxUserEmailAliases FEmailAliases;
protected internal TElBoxGroupMemberships FMemberships;
protected internal TSBBoxUserRole FRole;
protected internal long FSpaceAmount;
protected internal long FSpaceUsed;
protected internal TSBBoxUserStatus FStatus;
protected internal TElBoxDataStorage FStorage;

protected internal override void Clear()
{
	base.Clear();
	FRole = TSBBoxUserRole.burUnknown;
	FStatus = TSBBoxUserStatus.busUnknown;
	FSpaceAmount = 0;
	FSpaceUsed = 0;
}

protected internal TElBoxDataStorage GetStorage()
{
	if (FStorage == null)
		throw new EElBoxDataStorageError(129043, "Box data storage not found");
	return FStorage;
}

/// <summary>
/// With Update true, members missing from Data keep their values.
/// </summary>
protected internal override void Load(TElJsonObject Data, bool Update)
{
	base.Load(Data, Update);
	if (Data == null)
		return;
	FRole = __Global.StrToUserRoleDef(Data.GetStringValue("role", SBStrUtils.__Global.EmptyString), FRole);
	FStatus = __Global.StrToUserStatusDef(Data.GetStringValue("status", SBStrUtils.__Global.EmptyString), FStatus);
	FSpaceAmount = Data.GetIntegerValue("space_amount", FSpaceAmount);
	FSpaceUsed = Data.GetIntegerValue("space_used", FSpaceUsed);
}

public TElBoxUser(TElBoxDataStorage AStorage)
{
	FStorage = AStorage;
	FMemberships = new TElBoxGroupMemberships(this);
	FEmailAliases = new TElBoxUserEmailAliases(this);
}

public override void Destroy()
{
	object LObj = FMemberships;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FMemberships = null;
	LObj = FEmailAliases;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FEmailAliases = null;
	FStorage = null;
	base.Destroy();
}

/// <summary>
/// Deletes the user on the server, then takes it out of the storage's user list; the object is
/// not freed here.
/// </summary>
public void Delete()
{
	GetStorage().UserDelete(FID);
	FStorage.Users.Remove(this);
}

public TElBoxUserEmailAliases EmailAliases
{
	get
	{
		return FEmailAliases;
	}
}

public TElBoxGroupMemberships Memberships
{
	get
	{
		return FMemberships;
	}
}

public TSBBoxUserRole Role
{
	get
	{
		return FRole;
	}
}

public long SpaceAmount
{
	get
	{
		return FSpaceAmount;
	}
}

public long SpaceUsed
{
	get
	{
		return FSpaceUsed;
	}
}

public TSBBoxUserStatus Status
{
	get
	{
		return FStatus;
	}
}
}

}
