using System;
using SBUtils;
using SBStrUtils;
using SBTypes;
using SBJSON;
using SBDataStorage;
namespace SBOneDriveDataStorage
{
/// <summary>
/// An item (file or folder) on a OneDrive drive, loaded from a Graph driveItem resource. It keeps
/// the drive it was read from, its ID and its parent's ID, which the storage builds its URLs from.
/// </summary>
[PopulateAsyncMethods(true)]
public class TElOneDriveDataStorageObject : TElCustomDataStorageObject
{
	protected internal TElOneDriveDataStorage FStorage;
	protected internal string FDriveId;
	protected internal string FId;
	protected internal string FParentId;
	protected internal long FSize;
	protected internal void AssignError(TElCustomDataStorageObject Source, TElCustomDataStorageObject Target)
	{
		throw new EElOneDriveDataStorageError(129030, "Cannot assign a \"{0}\" to a \"{1}\"", (Source == null) ? "NULL" : Source.GetType().FullName, Target.GetType().FullName);
	}
	protected internal virtual void Clear()
	{
		SBUtils.__Global.ReleaseString(ref FId);
		SBUtils.__Global.ReleaseString(ref FParentId);
		SBUtils.__Global.ReleaseString(ref FName);
		FSize = 0;
	}
	protected internal TElOneDriveDataStorage GetStorage()
	{
		if (FStorage == null)
		{
			throw new EElOneDriveDataStorageError(129043, "OneDrive data storage not found");
		}
		return FStorage;
	}
	/// <summary>
	/// With Update set, values the response leaves out keep their current values. An object made
	/// without a drive ID takes the one of its parent reference.
	/// </summary>
	protected internal virtual void Load(TElJsonObject Data, bool Update)
	{
		if (!Update)
		{
			Clear();
		}
		FId = Data.GetStringValue("id", FId);
		FName = Data.GetStringValue("name", FName);
		FSize = Data.GetIntegerValue("size", FSize);
		TElJsonObject Parent = Data.GetObjectIfExists("parentReference");
		if (Parent != null)
		{
			FParentId = Parent.GetStringValue("id", FParentId);
			if (SBStrUtils.__Global.StringIsEmpty(FDriveId))
			{
				FDriveId = Parent.GetStringValue("driveId", FDriveId);
			}
		}
	}
	public TElOneDriveDataStorageObject(TElOneDriveDataStorage Storage, string DriveID) : base()
	{
		FStorage = Storage;
		FDriveId = DriveID ?? SBStrUtils.__Global.EmptyString;
		FId = SBStrUtils.__Global.EmptyString;
		FParentId = SBStrUtils.__Global.EmptyString;
		FSize = 0;
	}
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FDriveId);
		SBUtils.__Global.ReleaseString(ref FId);
		SBUtils.__Global.ReleaseString(ref FParentId);
		FStorage = null;
		base.Destroy();
	}
	public override void Assign(TElCustomDataStorageObject Source)
	{
		if (!(Source is TElOneDriveDataStorageObject))
		{
			AssignError(Source, this);
		}
		base.Assign(Source);
		FDriveId = (Source as TElOneDriveDataStorageObject).FDriveId;
		FId = (Source as TElOneDriveDataStorageObject).FId;
		FParentId = (Source as TElOneDriveDataStorageObject).FParentId;
		FSize = (Source as TElOneDriveDataStorageObject).FSize;
	}
	/// <summary>
	/// The copy is queued by the service; nothing is returned for it.
	/// </summary>
	public void Copy(TElOneDriveFolder Destination, string NewName)
	{
		GetStorage().CopyObject(this, Destination, NewName);
	}
	public void Refresh()
	{
		GetStorage().RefreshObject(this);
	}
	public string DriveID
	{
		get
		{
			return FDriveId;
		}
	}
	public string ID
	{
		get
		{
			return FId;
		}
	}
	public string ParentID
	{
		get
		{
			return FParentId;
		}
	}
	public long Size
	{
		get
		{
			return FSize;
		}
	}
}
}
