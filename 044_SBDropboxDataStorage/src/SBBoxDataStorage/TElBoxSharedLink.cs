/*
 * Holds the shared-link settings of a storage object: URLs, access level, password flag, counters,
 * unshare time and an optional permissions object. Load reads these from JSON and, in update mode,
 * keeps current values for missing fields. Assign and Clone make a copy that has its own
 * permissions object. The link owns its permissions and frees them in Clear and Destroy.
 */
using System;
using SBUtils;
using SBTypes;
using SBJSON;
using SBStrUtils;

namespace SBBoxDataStorage
{
public class TElBoxSharedLink : TSBDisposableBase
{
protected internal TSBBoxSharedLinkAccess FAccess;
protected internal long FDownloadCount;
protected internal string FDownloadUrl;
protected internal bool FIsPasswordEnabled;
protected internal TElBoxDataStorageObject FOwner;
protected internal TElBoxSharedLinkPermissions FPermissions;
protected internal long FPreviewCount;
protected internal DateTime FUnsharedAt;
protected internal string FUrl;
protected internal string FVanityUrl;

protected internal void Clear()
{
	FAccess = TSBBoxSharedLinkAccess.bslUnknown;
	FDownloadCount = 0;
	FIsPasswordEnabled = false;
	FPreviewCount = 0;
	FUnsharedAt = SBUtils.__Global.EmptyDateTime();
	SBUtils.__Global.ReleaseString(ref FDownloadUrl);
	FDownloadUrl = SBStrUtils.__Global.EmptyString;
	SBUtils.__Global.ReleaseString(ref FUrl);
	FUrl = SBStrUtils.__Global.EmptyString;
	SBUtils.__Global.ReleaseString(ref FVanityUrl);
	FVanityUrl = SBStrUtils.__Global.EmptyString;
	object LObj = FPermissions;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FPermissions = null;
}

protected internal void Load(TElJsonObject Data, bool Update)
{
	if (!Update)
		Clear();
	// Each field falls back to its current value, which after the Clear above is the empty or zero
	// default.
	FUrl = Data.GetStringValue("url", FUrl);
	FDownloadUrl = Data.GetStringValue("download_url", FDownloadUrl);
	FVanityUrl = Data.GetStringValue("vanity_url", FVanityUrl);
	FIsPasswordEnabled = Data.GetBooleanValue("is_password_enabled", FIsPasswordEnabled);
	// Unlike the other fields, the unshare time gets no fallback to its current value: it is
	// always parsed from "unshared_at", using an empty string when the key is absent.
	FUnsharedAt = __Global.ParseBoxDateTime(Data.GetStringValue("unshared_at", SBStrUtils.__Global.EmptyString));
	FDownloadCount = Data.GetIntegerValue("download_count", FDownloadCount);
	FPreviewCount = Data.GetIntegerValue("preview_count", FPreviewCount);
	// FAccess is handed to StrToAccessDef as the default value.
	FAccess = __Global.StrToAccessDef(Data.GetStringValue("access", SBStrUtils.__Global.EmptyString), FAccess);
	TElJsonObject LPerms = Data.GetObjectIfExists("permissions");
	if (LPerms != null)
	{
		// The permissions object is created on demand and loaded with the same Update flag. When
		// the key is absent, an update keeps the old permissions while a full load drops them.
		if (FPermissions == null)
			FPermissions = new TElBoxSharedLinkPermissions(this);
		FPermissions.Load(LPerms, Update);
	}
	else
	{
		if (!Update)
		{
			object LObj = FPermissions;
			SBUtils.__Global.FreeAndNil(ref LObj);
			FPermissions = null;
		}
	}
}

public TElBoxSharedLink(TElBoxDataStorageObject AOwner)
{
	FOwner = AOwner;
	FAccess = TSBBoxSharedLinkAccess.bslUnknown;
	FDownloadCount = 0;
	FDownloadUrl = SBStrUtils.__Global.EmptyString;
	FIsPasswordEnabled = false;
	FPermissions = null;
	FPreviewCount = 0;
	FUnsharedAt = SBUtils.__Global.EmptyDateTime();
	FUrl = SBStrUtils.__Global.EmptyString;
	FVanityUrl = SBStrUtils.__Global.EmptyString;
}

public override void Destroy()
{
	SBUtils.__Global.ReleaseString(ref FDownloadUrl);
	SBUtils.__Global.ReleaseString(ref FUrl);
	SBUtils.__Global.ReleaseString(ref FVanityUrl);
	object LObj = FPermissions;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FPermissions = null;
	base.Destroy();
}

public void Assign(TElBoxSharedLink Source)
{
	// Clearing first frees any current permissions, so a null Source leaves an empty link and a
	// source without permissions leaves Permissions null.
	Clear();
	if (Source == null)
		return;
	FAccess = Source.FAccess;
	FDownloadCount = Source.FDownloadCount;
	FDownloadUrl = Source.FDownloadUrl;
	FIsPasswordEnabled = Source.FIsPasswordEnabled;
	FPreviewCount = Source.FPreviewCount;
	FUnsharedAt = SBUtils.__Global.DateTimeClone(Source.FUnsharedAt);
	FUrl = Source.FUrl;
	FVanityUrl = Source.FVanityUrl;
	if (Source.FPermissions != null)
	{
		// The copy gets its own permissions object, owned by this link, rather than sharing the
		// source's object.
		FPermissions = new TElBoxSharedLinkPermissions(this);
		FPermissions.Assign(Source.FPermissions);
	}
}

public TElBoxSharedLink Clone()
{
	// The clone has the same owner as this link.
	TElBoxSharedLink Result = new TElBoxSharedLink(FOwner);
	Result.Assign(this);
	return Result;
}

public TSBBoxSharedLinkAccess Access
{
	get
	{
		return FAccess;
	}
}

public long DownloadCount
{
	get
	{
		return FDownloadCount;
	}
}

public string DownloadURL
{
	get
	{
		return FDownloadUrl;
	}
}

public bool IsPasswordEnabled
{
	get
	{
		return FIsPasswordEnabled;
	}
}

public TElBoxSharedLinkPermissions Permissions
{
	get
	{
		return FPermissions;
	}
}

public long PreviewCount
{
	get
	{
		return FPreviewCount;
	}
}

public DateTime UnsharedAt
{
	get
	{
		return FUnsharedAt;
	}
}

public string URL
{
	get
	{
		return FUrl;
	}
}

public string VanityURL
{
	get
	{
		return FVanityUrl;
	}
}
}

}
