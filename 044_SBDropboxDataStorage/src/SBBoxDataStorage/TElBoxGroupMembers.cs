/*
 * Caches the memberships of one group and loads them lazily: reading Count or an item before the
 * list was ever filled calls Refresh. Refresh asks the storage for the group's memberships and
 * rebuilds the list, reusing member objects whose ID reappears, creating new ones for unknown IDs
 * and freeing the rest. Add creates a membership on the server and records it both here and in the
 * user's memberships. The list owns its members and frees them in Clear and Destroy.
 */
using System;
using System.Collections;
using SBUtils;
using SBTypes;
using SBJSON;
using SBStrUtils;

namespace SBBoxDataStorage
{

public class TElBoxGroupMembers : TSBDisposableBase
{
protected internal ArrayList FList;
protected internal TElBoxGroup FOwner;

protected internal TElBoxGroupMember AddMember(TElJsonObject Data)
{
	TElBoxGroupMember Result = new TElBoxGroupMember(FOwner);
	try
	{
		Result.Load(Data, false);
		if (FList == null)
			FList = new ArrayList();
		FList.Add(Result);
	}
	catch (Exception)
	{
		object LObj = Result;
		SBUtils.__Global.FreeAndNil(ref LObj);
		throw;
	}
	return Result;
}

protected internal void Clear()
{
	if (FList != null)
	{
		TElBoxGroupMember LMember;
		int I;
		int stop = FList.Count - 1;
		I = 0;
		if (I <= stop)
		{
			stop++;
			do
			{
				LMember = FList[I] as TElBoxGroupMember;
				if (LMember != null)
				{
					// Each slot is emptied before its member is freed, so no freed object stays
					// reachable through the list.
					FList[I] = null;
					object LObj = LMember;
					SBUtils.__Global.FreeAndNil(ref LObj);
				}
				I++;
			}
			while (I != stop);
		}
		FList.Clear();
	}
}

protected internal int GetCount()
{
	// Unless Refresh throws, it leaves FList set even for an empty server answer, so only the
	// first read sends a request.
	if (FList == null)
		Refresh();
	return FList.Count;
}

protected internal TElBoxGroupMember GetItem(int Index)
{
	if (FList == null)
		Refresh();
	return FList[Index] as TElBoxGroupMember;
}

protected internal TElBoxDataStorage GetStorage()
{
	if (FOwner == null)
		throw new EElBoxDataStorageError(129043, "Box data storage not found");
	return FOwner.GetStorage();
}

protected internal int IndexOf(string ID)
{
	if ((FList != null) && (FList.Count != 0))
	{
		TElBoxGroupMember LMember;
		int I;
		int stop = FList.Count - 1;
		I = 0;
		if (I <= stop)
		{
			stop++;
			do
			{
				LMember = FList[I] as TElBoxGroupMember;
				if ((LMember != null) && (SBStrUtils.__Global.StringEquals(LMember.ID, ID)))
					return I;
				I++;
			}
			while (I != stop);
		}
	}
	return -1;
}

protected internal void Remove(TElBoxGroupMember Member)
{
	if (FList != null)
		FList.Remove(Member);
}

public TElBoxGroupMembers(TElBoxGroup AOwner)
{
	FOwner = AOwner;
	FList = null;
}

public override void Destroy()
{
	Clear();
	object LObj = FList;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FList = null;
	FOwner = null;
	base.Destroy();
}

public TElBoxGroupMember Add(TElBoxUser User)
{
	TElJsonObject LInfo = new TElJsonObject();
	TElBoxGroupMember Result;
	try
	{
		TElJsonObject LRef = new TElJsonObject();
		// Builds the body {"user":{"id":user ID},"group":{"id":group ID}}; each nested object is
		// attached to LInfo before it is filled.
		LInfo.set_Value("user", LRef);
		LRef.SetStringValue("id", User.ID);
		LRef = new TElJsonObject();
		LInfo.set_Value("group", LRef);
		LRef.SetStringValue("id", FOwner.ID);
		TElJsonObject LMembership = GetStorage().MembershipCreate(LInfo, SBStrUtils.__Global.EmptyString);
		try
		{
			Result = AddMember(LMembership);
			// The same response feeds both sides, so the group's member list and the user's
			// membership list each hold a record for one server membership.
			User.Memberships.AddMembership(LMembership);
		}
		finally
		{
			object LObj = LMembership;
			SBUtils.__Global.FreeAndNil(ref LObj);
		}
	}
	finally
	{
		object LObj = LInfo;
		SBUtils.__Global.FreeAndNil(ref LObj);
	}
	return Result;
}

public void Refresh()
{
	TElJsonObject LResponse = GetStorage().MembershipListByGroup(FOwner.ID, SBStrUtils.__Global.EmptyString);
	try
	{
		TElJsonArray LArr = LResponse.GetArrayIfExists("entries");
		if (LArr == null)
			throw new EElBoxDataStorageError(129069, "Invalid server response received");
		if (FList != null)
		{
			// An existing list that gets an empty answer is just emptied and kept; a list that was
			// never loaded falls through and becomes an empty list.
			if (LArr.Length == 0)
			{
				Clear();
				return;
			}
		}
		ArrayList LNew = new ArrayList();
		LNew.Capacity = LArr.Length;
		{
			int stop1 = LArr.Length - 1;
			for (int I = 0; I <= stop1; I++)
			{
				TElJsonObject LMembership = LArr.GetObjectIfExists(I);
				if (LMembership == null)
					continue;
				string S = LMembership.GetStringValue("type", SBStrUtils.__Global.EmptyString);
				if (!SBStrUtils.__Global.StringEquals(S, "group_membership"))
					continue;
				S = LMembership.GetStringValue("id", SBStrUtils.__Global.EmptyString);
				if (SBStrUtils.__Global.StringIsEmpty(S))
					continue;
				// A matched member is moved out of FList by nulling its slot, so the Clear at the
				// end frees only members missing from the answer. Example: an old list [A,B] and
				// the answer [B,C] give LNew [B,C], with B reused and updated, C new and A freed.
				// A repeated ID finds its slot already null and gets a fresh object.
				int J;
				if (FList == null)
					J = -1;
				else
					J = IndexOf(S);
				TElBoxGroupMember NewItem;
				if (J < 0)
				{
					NewItem = new TElBoxGroupMember(FOwner);
					try
					{
						NewItem.Load(LMembership, false);
					}
					catch (Exception E)
					{
						// When the handler returns true the load error propagates; otherwise the
						// entry is freed, even a reused one already taken out of FList, and
						// skipped.
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						object LItem = NewItem;
						SBUtils.__Global.FreeAndNil(ref LItem);
						continue;
					}
				}
				else
				{
					NewItem = FList[J] as TElBoxGroupMember;
					FList[J] = null;
					try
					{
						NewItem.Load(LMembership, true);
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						object LItem = NewItem;
						SBUtils.__Global.FreeAndNil(ref LItem);
						continue;
					}
				}
				LNew.Add(NewItem);
			}
		}
		Clear();
		object LOld = FList;
		SBUtils.__Global.FreeAndNil(ref LOld);
		FList = LNew;
	}
	finally
	{
		object LObj = LResponse;
		SBUtils.__Global.FreeAndNil(ref LObj);
	}
}

public int Count
{
	get
	{
		return GetCount();
	}
}

[System.Runtime.CompilerServices.IndexerName("Items")]
public TElBoxGroupMember this[int Index]
{
	get
	{
		return GetItem(Index);
	}
}
}

}
