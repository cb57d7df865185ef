/*
 * Caches the storage's list of groups. The list is filled on the first read of Count or an item by
 * Refresh, which requests the group list and rebuilds the cache from the "entries" array. Group
 * objects are reused for IDs that reappear and built for unknown IDs, and groups no longer
 * returned are freed. Add creates a group by name on the server and appends the result. The
 * collection owns its groups and frees them in Clear and Destroy, while Remove only detaches one.
 */
using System;
using System.Collections;
using SBUtils;
using SBTypes;
using SBJSON;
using SBStrUtils;

namespace SBBoxDataStorage
{

public class TElBoxGroups : TSBDisposableBase
{
protected internal ArrayList FList;
protected internal TElBoxDataStorage FStorage;

protected internal void Clear()
{
	if ((FList == null) || (FList.Count == 0))
		return;
	TElBoxGroup LGroup;
	int I;
	int stop = FList.Count - 1;
	I = 0;
	if (I <= stop)
	{
		stop++;
		do
		{
			LGroup = FList[I] as TElBoxGroup;
			if (LGroup != null)
			{
				FList[I] = null;
				object LObj = LGroup;
				SBUtils.__Global.FreeAndNil(ref LObj);
			}
			I++;
		}
		while (I != stop);
	}
	FList.Clear();
}

protected internal int GetCount()
{
	if (FList == null)
		Refresh();
	return FList.Count;
}

protected internal TElBoxGroup GetItem(int Index)
{
	if (FList == null)
		Refresh();
	return FList[Index] as TElBoxGroup;
}

protected internal TElBoxDataStorage GetStorage()
{
	if (FStorage == null)
		throw new EElBoxDataStorageError(129043, "Box data storage not found");
	return FStorage;
}

protected internal void Remove(TElBoxGroup Group)
{
	// Detaches the group without freeing it, so the caller becomes responsible for it.
	if (FList != null)
		FList.Remove(Group);
}

public TElBoxGroups(TElBoxDataStorage AStorage)
{
	FStorage = AStorage;
	FList = null;
}

public override void Destroy()
{
	Clear();
	object LObj = FList;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FList = null;
	FStorage = null;
	base.Destroy();
}

public TElBoxGroup Add(string Name)
{
	TElJsonObject LInfo = new TElJsonObject();
	TElBoxGroup Result;
	try
	{
		LInfo.SetStringValue("name", Name);
		TElJsonObject LResponse = GetStorage().GroupCreate(LInfo, SBStrUtils.__Global.EmptyString);
		// The group object is created only after the server call returns; if loading the response
		// fails it is freed and the error rethrown, so no half-loaded group reaches the list.
		Result = new TElBoxGroup(FStorage);
		try
		{
			Result.Load(LResponse, false);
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
	}
	finally
	{
		object LObj = LInfo;
		SBUtils.__Global.FreeAndNil(ref LObj);
	}
	return Result;
}

public int IndexOf(string ID)
{
	if ((FList != null) && (FList.Count != 0))
	{
		TElBoxGroup LGroup;
		int I;
		int stop = FList.Count - 1;
		I = 0;
		if (I <= stop)
		{
			stop++;
			do
			{
				LGroup = FList[I] as TElBoxGroup;
				if ((LGroup != null) && (SBStrUtils.__Global.StringEquals((FList[I] as TElBoxGroup).ID, ID)))
					return I;
				I++;
			}
			while (I != stop);
		}
	}
	return -1;
}

/// <summary>
/// Compares object references, unlike the ID overload, which matches by string value and skips null
/// slots.
/// </summary>
public int IndexOf(TElBoxGroup Group)
{
	if (FList == null)
		return -1;
	return FList.IndexOf(Group);
}

public void Refresh()
{
	TElJsonObject LResponse = GetStorage().GroupList(SBStrUtils.__Global.EmptyString);
	try
	{
		TElJsonArray LArr = LResponse.GetArrayIfExists("entries");
		if (LArr == null)
			throw new EElBoxDataStorageError(129069, "Invalid server response received");
		if (FList != null)
		{
			// An existing list that receives no entries is emptied and kept, while a list never
			// loaded becomes an empty list, so later reads send no new request.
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
				TElJsonObject LGroup = LArr.GetObjectIfExists(I);
				if (LGroup == null)
					continue;
				string S = LGroup.GetStringValue("type", SBStrUtils.__Global.EmptyString);
				if (!SBStrUtils.__Global.StringEquals(S, "group"))
					continue;
				S = LGroup.GetStringValue("id", SBStrUtils.__Global.EmptyString);
				if (SBStrUtils.__Global.StringIsEmpty(S))
					continue;
				int J;
				if (FList == null)
					J = -1;
				else
					J = IndexOf(S);
				TElBoxGroup NewItem;
				if (J < 0)
				{
					NewItem = new TElBoxGroup(FStorage);
					try
					{
						NewItem.Load(LGroup, false);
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
				else
				{
					// Taking the reused group out of FList keeps the Clear below from freeing it.
					// Example: an old list [G1,G2] and the entries [G2,G3] give LNew [G2 updated,
					// G3 new], and G1 is freed.
					NewItem = FList[J] as TElBoxGroup;
					FList[J] = null;
					try
					{
						NewItem.Load(LGroup, true);
					}
					catch (Exception E)
					{
						// A true result from the handler rethrows; otherwise the entry is freed
						// and skipped, so one bad entry does not stop the rest.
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

public TElBoxGroup this[int Index]
{
	get
	{
		return GetItem(Index);
	}
}
}

}
