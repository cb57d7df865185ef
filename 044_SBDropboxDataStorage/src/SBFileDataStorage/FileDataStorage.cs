using System;

using SBConstants;
using SBDataStorage;
using SBStrUtils;
using SBX509;

#if !SB_UNIX
using Microsoft.Win32;
#endif

namespace SBFileDataStorage {
public class __Global {
	public const int fdscETag = 1;
	public const int fdscModTime = 2;

	internal const string SOperationInterruptedByUser = "Operation interrupted by user";
	internal const string SObjectAlreadyExists = "Object already exists";
	internal const string SObjectDoesNotExist = "Object does not exist";
	internal const string SBadParameters = "Bad parameters";
	internal const string SFailedToCopyObject = "Failed to copy object";
	internal const string SFileInaccessible = "Storage file is inaccessible";
	internal const string SPreconditionFailed = "Precondition failed";
	internal const string SAttemptToAccessMetadataFilesInEmbMDMode = "An attempt to access external metadata objects was performed while in embedded metadata mode";
	internal const string SInvalidFileExtensions = "Data file extension cannot equal metadata file extension";
public static byte[] ComposeETag(DateTime ModTime, long Size)
{
	byte[] result = null;
	long unixTime = SBUtils.__Global.DateTimeToUnixTime(ModTime);
	SBUtils.__Global.SetLength(ref result, 2 * sizeof(long));
	SBUtils.__Global.GetBytes64(unixTime, ref result, 0);
	SBUtils.__Global.GetBytes64(Size, ref result, 8);
	return result;
}

}

public class Unit : __Global {
}

/// <summary>
/// This class stores information about an object within a file data storage.
/// </summary>
[SBTypes.PopulateAsyncMethods(true)]
public class TElFileDataStorageObject : TElCustomDataStorageObject 
{
	protected internal long FSize;
	protected internal DateTime FModificationTime;
	protected internal byte[] FETag;

	public TElFileDataStorageObject() : base() 
	{
		FHandler = null;
		FSize = 0;
		FName = "";
		FSecured = false;
	}
	
	public override void Destroy()
	{
		object handler = FHandler;
		SBUtils.__Global.FreeAndNil(ref handler);
		FHandler = (TElCustomDataStorageSecurityHandler)handler;
		SBUtils.__Global.ReleaseString(ref FName);
		SBUtils.__Global.ReleaseArray(ref FETag);
		base.Destroy();
	}

	public override void Assign(TElCustomDataStorageObject Source)
	{
		if (!(Source is TElFileDataStorageObject))
			throw new EElFileDataStorageError(129030, __Global.SBadParameters);
		
		base.Assign(Source);
		FSize = ((TElFileDataStorageObject)Source).FSize;
		FName = ((TElFileDataStorageObject)Source).FName;
		FModificationTime = ((TElFileDataStorageObject)Source).FModificationTime;
		FETag = ((TElFileDataStorageObject)Source).FETag == null ? null : (byte[])((TElFileDataStorageObject)Source).FETag.Clone();
	}

	public override TElCustomDataStorageObject Clone()
	{
		TElCustomDataStorageObject result = new TElFileDataStorageObject();
		result.Assign(this);
		return result;
	}

	/// <summary>
	/// Contains object size, in bytes.
	/// </summary>
	public long Size
	{
		get {return FSize;}
	}

	/// <summary>
	/// Contains last object modification time.
	/// </summary>
	public DateTime ModificationTime
	{
		get {return FModificationTime;}
	}

	/// <summary>
	/// Contains the ETag of the object.
	/// </summary>
	public byte[] ETag
	{
		get {return FETag;}
	}
}
}
