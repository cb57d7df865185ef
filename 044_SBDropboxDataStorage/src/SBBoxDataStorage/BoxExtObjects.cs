/*
 * Five internal holders, each keeping the arguments of one kind of Box request: acquire, list,
 * copy, create and write. Each is filled once by its constructor and then read through read-only
 * properties or the protected internal fields. Each Destroy releases the string fields with
 * ReleaseString before calling the base Destroy. The create and write holders store their
 * timestamps through DateTimeClone, and the create holder has an FResult slot that it does not
 * own.
 */
using System;

using SBUtils;
using SBConstants;
using SBStrUtils;
using SBJSON;
using SBX509;

namespace SBBoxDataStorage {
/// <summary>
/// The fields are protected internal, so code in this assembly can read or change them directly;
/// the properties only read them.
/// </summary>
internal class TElBoxAcquireParams : TSBDisposableBase
{
	protected internal string FETag;
	protected internal string FFields;
	protected internal bool FFolder;
	protected internal string FID;
	protected internal bool FTrashed;
	
	public TElBoxAcquireParams(string AID, string AETag, string AFields, 
		bool AFolder, bool ATrashed)
	{
		FID = AID;
		FETag = AETag;
		FFields = AFields;
		FFolder = AFolder;
		FTrashed = ATrashed;
	}
	
	/// <summary>
	/// Only the strings are released, because the bool flags need no cleanup.
	/// </summary>
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FID);
		SBUtils.__Global.ReleaseString(ref FETag);
		SBUtils.__Global.ReleaseString(ref FFields);
		base.Destroy();
	}
	
	public string ETag
	{
		get {return FETag;}
	}
	
	public string Fields
	{
		get {return FFields;}
	}
	
	public bool Folder
	{
		get {return FFolder;}
	}
	
	public string ID
	{
		get {return FID;}
	}
	
	public bool Trashed
	{
		get {return FTrashed;}
	}
}

/// <summary>
/// Offset and Limit are stored as given, with no range or sign check here.
/// </summary>
internal class TElBoxListParams : TSBDisposableBase
{
	protected internal string FFields;
	protected internal string FID;
	protected internal int FLimit;
	protected internal int FOffset;

	public TElBoxListParams(string AID, string AFields, int AOffset, int ALimit)
	{
		FID = AID;
		FFields = AFields;
		FOffset = AOffset;
		FLimit = ALimit;
	}
	
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FID);
		SBUtils.__Global.ReleaseString(ref FFields);
		base.Destroy();
	}
	
	public string Fields
	{
		get {return FFields;}
	}
	
	public string ID
	{
		get {return FID;}
	}
	
	public int Limit
	{
		get {return FLimit;}
	}
	
	public int Offset
	{
		get {return FOffset;}
	}
}

/// <summary>
/// Holds a destination ID, an optional new name and a field list, and releases all three strings on
/// Destroy.
/// </summary>
internal class TElBoxCopyParams : TSBDisposableBase
{
	protected internal string FDestID;
	protected internal string FFields;
	protected internal string FNewName;
	
	public TElBoxCopyParams(string ADestID, string ANewName, string AFields)
	{
		FDestID = ADestID;
		FFields = AFields;
		FNewName = ANewName;
	}
	
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FDestID);
		SBUtils.__Global.ReleaseString(ref FFields);
		SBUtils.__Global.ReleaseString(ref FNewName);
		base.Destroy();
	}
	
	public string DestID
	{
		get {return FDestID;}
	}
	
	public string Fields
	{
		get {return FFields;}
	}
	
	public string NewName
	{
		get {return FNewName;}
	}
}

/// <summary>
/// Unlike the other holders, this one has an FResult slot that starts as null.
/// </summary>
internal class TElBoxCreateParams : TSBDisposableBase
{
	protected internal DateTime FCreatedAt;
	protected internal DateTime FModifiedAt;
	protected internal string FName;
	protected internal string FParentID;
	protected internal TElBoxDataStorageObject FResult;
	
	public TElBoxCreateParams(string AName, DateTime ACreatedAt, DateTime AModifiedAt, string AParentID)
	{
		FName = AName;
		FParentID = AParentID;
		// DateTimeClone gives the holder its own copies of the caller's timestamps.
		FCreatedAt = SBUtils.__Global.DateTimeClone(ACreatedAt);
		FModifiedAt = SBUtils.__Global.DateTimeClone(AModifiedAt);
		FResult = null;
	}
	
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FName);
		SBUtils.__Global.ReleaseString(ref FParentID);
		// FResult is only cleared, not freed, so the object it points to stays owned elsewhere.
		FResult = null;
		base.Destroy();
	}
	
	public DateTime CreatedAt
	{
		get {return FCreatedAt;}
	}
	
	public DateTime ModifiedAt
	{
		get {return FModifiedAt;}
	}
	
	public string Name
	{
		get {return FName;}
	}
	
	public string ParentID
	{
		get {return FParentID;}
	}
}

/// <summary>
/// This has the same release pattern as the create holder, but it has no result slot.
/// </summary>
internal class TElBoxWriteParams : TSBDisposableBase
{
	protected internal string FETag;
	protected internal string FID;
	protected internal DateTime FModifiedAt;
	protected internal string FName;
	
	public TElBoxWriteParams(string AID, string AName, string AETag, DateTime AModifiedAt)
	{
		FID = AID;
		FName = AName;
		FETag = AETag;
		FModifiedAt = SBUtils.__Global.DateTimeClone(AModifiedAt);
	}

	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FID);
		SBUtils.__Global.ReleaseString(ref FName);
		SBUtils.__Global.ReleaseString(ref FETag);
		base.Destroy();
	}

	public string ETag
	{
		get {return FETag;}
	}
	
	public string ID
	{
		get {return FID;}
	}
	
	public DateTime ModifiedAt
	{
		get {return FModifiedAt;}
	}
	
	public string Name
	{
		get {return FName;}
	}
}

}
