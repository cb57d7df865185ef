/*
 * Holds the ID and name of a group read from a JSON object whose "type" must be "group". A full
 * load starts from a cleared record, while an update keeps the current name when the JSON lacks
 * one; Clear and Destroy release both strings.
 */
using SBUtils;
using SBTypes;
using SBJSON;
using SBConstants;
using SBStrUtils;

namespace SBBoxDataStorage
{
public class TElBoxGroupInfo : TSBDisposableBase
{
protected internal string FID;
protected internal string FName;

protected internal virtual void Clear()
{
	SBUtils.__Global.ReleaseString(ref FID);
	FID = SBStrUtils.__Global.EmptyString;
	SBUtils.__Global.ReleaseString(ref FName);
	FName = SBStrUtils.__Global.EmptyString;
}

protected internal virtual void Load(TElJsonObject Data, bool Update)
{
	// With Update false the old values are wiped first, so a null Data leaves an empty record; a
	// wrong "type" throws before any field changes.
	if (!Update)
		Clear();
	if (Data == null)
		return;
	string S = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
	if (!SBStrUtils.__Global.StringEquals(S, "group"))
		throw new EElBoxDataStorageError(129067, "Unexpected object type: \"{0}\"; expected: \"{1}\"", S, "group");
	SBUtils.__Global.ReleaseString(ref S);
	FID = Data.GetStringValue("id");
	FName = Data.GetStringValue("name", FName);
}

public TElBoxGroupInfo()
{
	FID = SBStrUtils.__Global.EmptyString;
	FName = SBStrUtils.__Global.EmptyString;
}

public override void Destroy()
{
	SBUtils.__Global.ReleaseString(ref FID);
	SBUtils.__Global.ReleaseString(ref FName);
	base.Destroy();
}

public string ID
{
	get
	{
		return FID;
	}
}

public string Name
{
	get
	{
		return FName;
	}
}
}

}
