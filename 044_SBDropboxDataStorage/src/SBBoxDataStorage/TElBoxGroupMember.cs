/*
 * Represents one user's membership in a group and keeps it in step with the server through the
 * storage reached via the owning group. Load fills the fields from a "group_membership" JSON
 * object and Refresh re-reads it by ID. Setting Role sends an update, then pushes the server's
 * answer into the matching membership held by the storage's user record. Remove deletes the
 * membership on the server and drops it from the owner's member list. Every server call goes
 * through GetStorage, which throws when no owner is set.
 */
using System;
using SBUtils;
using SBTypes;
using SBJSON;
using SBConstants;
using SBStrUtils;

namespace SBBoxDataStorage
{
public class TElBoxGroupMember : TSBDisposableBase
{
protected internal string FID;
protected internal DateTime FJoinedAt;
protected internal TElBoxGroup FOwner;
protected internal TSBBoxGroupRole FRole;
protected internal string FUserID;
protected internal string FUserLogin;
protected internal string FUserName;

protected internal void Clear()
{
	SBUtils.__Global.ReleaseString(ref FID);
	FID = SBStrUtils.__Global.EmptyString;
	SBUtils.__Global.ReleaseString(ref FUserID);
	FUserID = SBStrUtils.__Global.EmptyString;
	SBUtils.__Global.ReleaseString(ref FUserLogin);
	FUserLogin = SBStrUtils.__Global.EmptyString;
	SBUtils.__Global.ReleaseString(ref FUserName);
	FUserName = SBStrUtils.__Global.EmptyString;
	FRole = TSBBoxGroupRole.bgrUnknown;
}

protected internal TElBoxDataStorage GetStorage()
{
	if (FOwner == null)
		throw new EElBoxDataStorageError(129043, "Box data storage not found");
	return FOwner.GetStorage();
}

protected internal void Load(TElJsonObject Data, bool Update)
{
	string S;
	if (!Update)
		Clear();
	if (Data == null)
		return;
	S = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
	if (!SBStrUtils.__Global.StringEquals(S, "group_membership"))
		throw new EElBoxDataStorageError(129067, "Unexpected object type: \"{0}\"; expected: \"{1}\"", S, "group_membership");
	SBUtils.__Global.ReleaseString(ref S);
	FID = Data.GetStringValue("id");
	S = Data.GetStringValue("role", SBStrUtils.__Global.EmptyString);
	// An empty or absent "role" leaves FRole as it was, which after a full load is bgrUnknown;
	// bgrUnknown is also the fallback handed to StrToGroupRoleDef.
	if (!SBStrUtils.__Global.StringIsEmpty(S))
	{
		FRole = __Global.StrToGroupRoleDef(S, TSBBoxGroupRole.bgrUnknown);
		SBUtils.__Global.ReleaseString(ref S);
	}
	S = Data.GetStringValue("created_at", SBStrUtils.__Global.EmptyString);
	// The join time comes from the membership's "created_at" field and is replaced only when that
	// field is present.
	if (!SBStrUtils.__Global.StringIsEmpty(S))
	{
		FJoinedAt = __Global.ParseBoxDateTime(S);
		SBUtils.__Global.ReleaseString(ref S);
	}
	TElJsonObject LUser = Data.GetObjectIfExists("user");
	if (LUser == null)
		return;
	S = LUser.GetStringValue("type", SBStrUtils.__Global.EmptyString);
	// A nested object of any other type is ignored, so the user fields keep their previous values.
	if (!SBStrUtils.__Global.StringEquals(S, "user"))
		return;
	SBUtils.__Global.ReleaseString(ref S);
	FUserID = LUser.GetStringValue("id", FUserID);
	FUserLogin = LUser.GetStringValue("login", FUserLogin);
	FUserName = LUser.GetStringValue("name", FUserName);
}

protected internal void NotifyMembership(TElJsonObject Data)
{
	// Copies the server's answer into the same membership as seen from the user side. It stops
	// silently when the storage has no user with FUserID or that user has no membership with FID.
	TElBoxDataStorage LStorage = GetStorage();
	int I = LStorage.Users.IndexOf(FUserID);
	if (I < 0)
		return;
	TElBoxUser LUser = LStorage.Users[I];
	I = LUser.Memberships.IndexOf(FID);
	if (I < 0)
		return;
	LUser.Memberships[I].Load(Data, true);
}

protected internal void SetRole(TSBBoxGroupRole Value)
{
	TElJsonObject LRequest;
	TElJsonObject LResponse;
	LRequest = new TElJsonObject();
	try
	{
		// The request body carries only the new role; FRole changes only after the server answers,
		// through Load with Update true.
		LRequest.SetStringValue("role", __Global.GroupRoleToStr(Value));
		LResponse = GetStorage().MembershipUpdate(FID, LRequest);
		try
		{
			Load(LResponse, true);
			NotifyMembership(LResponse);
		}
		finally
		{
			object LObj = LResponse;
			SBUtils.__Global.FreeAndNil(ref LObj);
		}
	}
	finally
	{
		object LObj = LRequest;
		SBUtils.__Global.FreeAndNil(ref LObj);
	}
}

public TElBoxGroupMember(TElBoxGroup AOwner)
{
	FOwner = AOwner;
	FID = SBStrUtils.__Global.EmptyString;
	FJoinedAt = SBUtils.__Global.EmptyDateTime();
	FRole = TSBBoxGroupRole.bgrUnknown;
	FUserID = SBStrUtils.__Global.EmptyString;
	FUserLogin = SBStrUtils.__Global.EmptyString;
	FUserName = SBStrUtils.__Global.EmptyString;
}

public override void Destroy()
{
	SBUtils.__Global.ReleaseString(ref FID);
	SBUtils.__Global.ReleaseString(ref FUserID);
	SBUtils.__Global.ReleaseString(ref FUserLogin);
	SBUtils.__Global.ReleaseString(ref FUserName);
	FOwner = null;
	base.Destroy();
}

public void Refresh()
{
	TElJsonObject LResponse = GetStorage().MembershipGet(FID, SBStrUtils.__Global.EmptyString);
	try
	{
		Load(LResponse, true);
	}
	finally
	{
		object LObj = LResponse;
		SBUtils.__Global.FreeAndNil(ref LObj);
	}
}

public void Remove()
{
	TElBoxDataStorage LStorage = GetStorage();
	LStorage.MembershipDelete(FID);
	// The member object is only taken out of the owner's list here, not freed.
	FOwner.FMembers.Remove(this);
}

public string ID
{
	get
	{
		return FID;
	}
}

public DateTime JoinedAt
{
	get
	{
		return FJoinedAt;
	}
}

public TSBBoxGroupRole Role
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

public string UserID
{
	get
	{
		return FUserID;
	}
}

public string UserLogin
{
	get
	{
		return FUserLogin;
	}
}

public string UserName
{
	get
	{
		return FUserName;
	}
}
}

}
