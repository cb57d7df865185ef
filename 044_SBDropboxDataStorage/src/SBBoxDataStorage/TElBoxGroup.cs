namespace SBBoxDataStorage
{
/// <summary>
/// A group of the account, with its members listed from the server on first use.
/// </summary>
public class TElBoxGroup : TElBoxGroupInfo
{
protected internal TElBoxGroupMembers FMembers;
protected internal TElBoxDataStorage FStorage;

protected internal TElBoxDataStorage GetStorage()
{
	if (FStorage == null)
		throw new EElBoxDataStorageError(129043, "Box data storage not found");
	return FStorage;
}

public TElBoxGroup(TElBoxDataStorage AStorage)
{
	FStorage = AStorage;
	FMembers = new TElBoxGroupMembers(this);
}

public override void Destroy()
{
	object LObj = FMembers;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FMembers = null;
	FStorage = null;
	base.Destroy();
}

/// <summary>
/// Deletes the group on the server, then takes it out of the storage's group list; the object is
/// not freed here.
/// </summary>
public void Delete()
{
	GetStorage().GroupDelete(FID);
	FStorage.Groups.Remove(this);
}

public TElBoxGroupMembers Members
{
	get
	{
		return FMembers;
	}
}
}

}
