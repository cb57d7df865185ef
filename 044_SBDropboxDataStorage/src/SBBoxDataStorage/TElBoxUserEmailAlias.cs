using SBUtils;
using SBJSON;

namespace SBBoxDataStorage
{
/// <summary>
/// One e-mail alias of a user, read from a JSON object of type "email_alias".
/// </summary>
public class TElBoxUserEmailAlias : TSBDisposableBase
{
protected internal string FEmail;
protected internal string FID;
protected internal bool FIsConfirmed;
protected internal TElBoxUser FOwner;

/// <summary>
/// Update false resets the fields first; with Update true, members missing from Data keep their
/// values. A wrong "type" throws.
/// </summary>
protected internal void Load(TElJsonObject Data, bool Update)
{
	if (!Update)
	{
		FID = SBStrUtils.__Global.EmptyString;
		FEmail = SBStrUtils.__Global.EmptyString;
		FIsConfirmed = false;
	}
	if (Data == null)
		return;
	string S = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
	if (!SBStrUtils.__Global.StringEquals(S, "email_alias"))
		throw new EElBoxDataStorageError(129067, "Unexpected object type: \"{0}\"; expected: \"{1}\"", S, "email_alias");
	FID = Data.GetStringValue("id", FID);
	FEmail = Data.GetStringValue("email", FEmail);
	FIsConfirmed = Data.GetBooleanValue("is_confirmed", FIsConfirmed);
}

public TElBoxUserEmailAlias(TElBoxUser AOwner)
{
	FOwner = AOwner;
	FID = SBStrUtils.__Global.EmptyString;
	FEmail = SBStrUtils.__Global.EmptyString;
}

public string Email
{
	get
	{
		return FEmail;
	}
}

public string ID
{
	get
	{
		return FID;
	}
}

public bool IsConfirmed
{
	get
	{
		return FIsConfirmed;
	}
}
}

}
