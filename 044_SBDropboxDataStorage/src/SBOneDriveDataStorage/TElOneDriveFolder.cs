using System;
using SBUtils;
using SBStrUtils;
using SBTypes;
using SBJSON;
using SBDataStorage;
namespace SBOneDriveDataStorage
{
/// <summary>
/// Folder on a OneDrive drive. A drive's root carries the "root" facet; the storage keeps roots
/// (and the special folders) with their drive rather than releasing them.
/// </summary>
[PopulateAsyncMethods(true)]
public class TElOneDriveFolder : TElOneDriveDataStorageObject
{
	protected internal bool FRoot;
	protected internal override void Clear()
	{
		base.Clear();
		FRoot = false;
	}
	protected internal override void Load(TElJsonObject Data, bool Update)
	{
		base.Load(Data, Update);
		// Clear has reset the flag unless this is an update.
		if (Data.GetObjectIfExists("root") != null)
		{
			FRoot = true;
		}
	}
	public TElOneDriveFolder(TElOneDriveDataStorage Storage, string DriveID) : base(Storage, DriveID)
	{
		FRoot = false;
	}
	public override void Assign(TElCustomDataStorageObject Source)
	{
		if (!(Source is TElOneDriveFolder))
		{
			AssignError(Source, this);
		}
		base.Assign(Source);
		FRoot = (Source as TElOneDriveFolder).FRoot;
	}
	public override TElCustomDataStorageObject Clone()
	{
		TElCustomDataStorageObject result = new TElOneDriveFolder(FStorage, FDriveId);
		result.Assign(this);
		return result;
	}
	/// <summary>
	/// Name is a path below this folder, such as "a.txt" or "docs/a.txt".
	/// </summary>
	public TElOneDriveDataStorageObject AcquireObject(string Name)
	{
		return GetStorage().AcquireObject(this, Name);
	}
	public TElOneDriveFile CreateObject(string Name)
	{
		return GetStorage().CreateObject(this, Name, null);
	}
	public TElOneDriveFile CreateObject(string Name, TElCustomDataStorageSecurityHandler Handler)
	{
		return GetStorage().CreateObject(this, Name, Handler);
	}
	public void List(TElDataStorageObjectList Objects)
	{
		GetStorage().ListAll(this, Objects);
	}
	public void ListFolders(TElDataStorageObjectList Objects)
	{
		GetStorage().ListFolders(this, Objects);
	}
	/// <summary>
	/// The drive this folder was read from, while the storage still lists it; else null.
	/// </summary>
	public TElOneDriveDrive Drive
	{
		get
		{
			return GetStorage().FindDrive(FDriveId);
		}
	}
	public bool IsRoot
	{
		get
		{
			return FRoot;
		}
	}
}
}
