/*
 * Holds the download and preview flags of a shared link. Load reads them from JSON and, in update
 * mode, keeps a flag whose key is missing. Assign copies both flags, or resets them for a null
 * source, and Clone keeps the same owning link.
 */
using SBUtils;
using SBTypes;
using SBJSON;

namespace SBBoxDataStorage
{
public class TElBoxSharedLinkPermissions
{
protected internal bool FCanDownload;
protected internal bool FCanPreview;
protected internal TElBoxSharedLink FOwner;

protected internal void Clear()
{
	FCanDownload = false;
	FCanPreview = false;
}

protected internal void Load(TElJsonObject Data, bool Update)
{
	if (!Update)
		Clear();
	FCanDownload = Data.GetBooleanValue("can_download", FCanDownload);
	FCanPreview = Data.GetBooleanValue("can_preview", FCanPreview);
}

public TElBoxSharedLinkPermissions(TElBoxSharedLink AOwner)
{
	FOwner = AOwner;
	FCanDownload = false;
	FCanPreview = false;
}

public void Assign(TElBoxSharedLinkPermissions Source)
{
	// A null source resets both flags to false rather than leaving them unchanged.
	if (Source == null)
		Clear();
	else
	{
		FCanDownload = Source.FCanDownload;
		FCanPreview = Source.FCanPreview;
	}
}

public TElBoxSharedLinkPermissions Clone()
{
	TElBoxSharedLinkPermissions Result = new TElBoxSharedLinkPermissions(FOwner);
	Result.Assign(this);
	return Result;
}

public bool CanDownload
{
	get
	{
		return FCanDownload;
	}
}

public bool CanPreview
{
	get
	{
		return FCanPreview;
	}
}
}

}
