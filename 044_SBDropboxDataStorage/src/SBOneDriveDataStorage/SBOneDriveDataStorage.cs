/*
 * Provides the OneDrive file object, the storage error types and the small parameter holders that
 * are passed to storage operations. TElOneDriveFile keeps a download URL loaded from JSON and an
 * upload session URL. It hands reading, writing and upload cancellation to the
 * TElOneDriveDataStorage from GetStorage, passing itself as the target.
 * EElOneDriveDataStorageError only forwards its constructors to EElDataStorageError, while
 * EElOneDriveServerError exposes a code and a description. The internal params classes carry a
 * drive ID and an object ID, plus one value specific to the operation: a filter, a new name, or a
 * name with a slot for the created object.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using SBUtils;
using SBStrUtils;
using SBWinCertStorage;
using SBX509;
using SBTypes;
using SBJSON;
using SBSSLCommon;
using SBSSLClient;
using SBEncoding;
using SBDataStorage;
namespace SBOneDriveDataStorage
{
/// <summary>
/// A file on a OneDrive drive. The fields below add state that only files have, and each I/O method
/// passes this instance to the owning storage.
/// </summary>
[PopulateAsyncMethods(true)]
public class TElOneDriveFile : TElOneDriveDataStorageObject
{
	protected internal string FDownloadUrl;
	/// <summary>
	/// Released by Clear and Destroy together with the download URL.
	/// </summary>
	protected internal string FUploadSessionUrl;
	/// <summary>
	/// The base state is cleared first, then both URL strings are released.
	/// </summary>
	protected internal override void Clear()
	{
		base.Clear();
		SBUtils.__Global.ReleaseString(ref FDownloadUrl);
		SBUtils.__Global.ReleaseString(ref FUploadSessionUrl);
	}
	
	/// <summary>
	/// Base fields load first. The download URL is then read with an empty default, not its old
	/// value, so it is reset to empty when the JSON lacks the key, even when Update is true.
	/// </summary>
	protected internal override void Load(TElJsonObject Data, bool Update)
	{
		base.Load(Data, Update);
		FDownloadUrl = Data.GetStringValue("@microsoft.graph.downloadUrl", SBStrUtils.__Global.EmptyString);
	}
	
	/// <summary>
	/// Both URLs start as the empty string rather than null.
	/// </summary>
	public TElOneDriveFile(TElOneDriveDataStorage Storage, string DriveID) : base(Storage, DriveID)
	{
		FDownloadUrl = SBStrUtils.__Global.EmptyString;
		FUploadSessionUrl = SBStrUtils.__Global.EmptyString;
	}
	/// <summary>
	/// This class's strings are released before the base tears down its own state.
	/// </summary>
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FDownloadUrl);
		SBUtils.__Global.ReleaseString(ref FUploadSessionUrl);
		base.Destroy();
	}
	/// <summary>
	/// Only another TElOneDriveFile is accepted, and any other source is first passed to
	/// AssignError. The base copies the shared fields, then the download URL is copied straight
	/// from the source.
	/// </summary>
	public override void Assign(TElCustomDataStorageObject Source)
	{
		if (!(Source is TElOneDriveFile))
		{
			AssignError(Source, this);
		}
		base.Assign(Source);
		FDownloadUrl = (Source as TElOneDriveFile).FDownloadUrl;
	}
	
	
	/// <summary>
	/// Cancellation is handed to the storage with this file as the target.
	/// </summary>
	public void CancelUpload()
	{
		GetStorage().CancelUpload(this);
	}
	/// <summary>
	/// A new file is built on the same storage and drive ID, then Assign copies this object's state
	/// into it, so the clone carries the same download URL.
	/// </summary>
	public override TElCustomDataStorageObject Clone()
	{
		TElCustomDataStorageObject result;
		result = new TElOneDriveFile(FStorage, FDriveId);
		result.Assign(this);
		return result;
	}
	/// <summary>
	/// The storage reads this file's content into the given Stream.
	/// </summary>
	public void Read(Stream Stream)
	{
		GetStorage().ReadObject(this, Stream);
	}
	
	/// <summary>
	/// Same as the two-argument Write with a null security handler.
	/// </summary>
	public void Write(Stream Data)
	{
		Write(Data, null);
	}
	/// <summary>
	/// The storage receives this file, the data stream and Handler unchanged through WriteObject.
	/// </summary>
	public void Write(Stream Data, TElCustomDataStorageSecurityHandler Handler)
	{
		GetStorage().WriteObject(this, Data, Handler);
	}}

/// <summary>
/// Storage-level error. Each constructor forwards its error codes, message or format, and
/// parameters unchanged to EElDataStorageError.
/// </summary>
public class EElOneDriveDataStorageError : EElDataStorageError
{
	public EElOneDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
	{
	}
	public EElOneDriveDataStorageError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
	{
	}
	public EElOneDriveDataStorageError(string AMessage) : base(AMessage)
	{
	}}

public partial class EElOneDriveServerError : ESecureBlackboxError
{
	/// <summary>
	/// Server error code and description, returned as they are by the Code and Description
	/// properties.
	/// </summary>
	protected string FCode;
	protected string FDescription;
	/// <summary>
	/// Forwards to this class's three-argument constructor with 0 as the supplementary error code.
	/// </summary>
	public EElOneDriveServerError(int AErrorCode, TElJsonObject AError) : this(AErrorCode, 0, AError)
	{
	}
	
	public EElOneDriveServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	public string Code
	{
		get
		{
				return FCode;
		}
	}
	public string Description
	{
		get
		{
				return FDescription;
		}
	}
}
    /// <summary>
    /// Base class for operation parameters. It holds the target drive ID and object ID, which are
    /// read back through DriveID and ObjectID.
    /// </summary>
    internal class TElOneDriveOperationParams : TSBDisposableBase
    {

		private string FDriveId;
		private string FObjectId;
		public TElOneDriveOperationParams(string ADriveId, string AObjectId)
		{
			FDriveId = ADriveId;
			FObjectId = AObjectId;
        }
        
        
        
		/// <summary>
		/// The parameterless form sets both IDs to empty strings.
		/// </summary>
		public TElOneDriveOperationParams()
		{
			FDriveId = "";
			FObjectId = "";
        }
        
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FDriveId);
            SBUtils.__Global.ReleaseString(ref FObjectId);
            base.Destroy();
        }
        public string DriveID
        {
            get
            {
                return FDriveId;
            }
        }
        public string ObjectID
        {
            get
            {
                return FObjectId;
            }
        }
    }

    /// <summary>
    /// Adds a filter string to the IDs. The two-argument constructor leaves the filter empty.
    /// </summary>
    internal class TElOneDriveListParams : TElOneDriveOperationParams
    {

		private string FFilter;
		public TElOneDriveListParams(string ADriveId, string AObjectId) : base(ADriveId, AObjectId)
		{
			FFilter = SBStrUtils.__Global.EmptyString;
        }
        
        
        public TElOneDriveListParams(string ADriveId, string AObjectId, string AFilter) : base(ADriveId, AObjectId)
		{
			this.FFilter = AFilter;
        }
        
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FFilter);
            base.Destroy();
        }
        public string Filter
        {
            get
            {
                return FFilter;
            }
        }
    }

    /// <summary>
    /// Adds a new name to the IDs. The name is empty when only the IDs are given.
    /// </summary>
    internal class TElOneDriveCopyParams : TElOneDriveOperationParams
    {

		private string FNewName;
		public TElOneDriveCopyParams(string ADriveId, string AObjectId) : base(ADriveId, AObjectId)
		{
			FNewName = SBStrUtils.__Global.EmptyString;
        }
        
        
        
		public TElOneDriveCopyParams(string ADriveId, string AObjectId, string ANewName) : base(ADriveId, AObjectId)
		{
			this.FNewName = ANewName;
        }
        
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FNewName);
            base.Destroy();
        }
        public string NewName
        {
            get
            {
                return FNewName;
            }
        }
    }

    /// <summary>
    /// Parameters for a create call: the name, whether an object is expected back, and a slot for
    /// the resulting file. The slot starts as null and is set through CreatedObject.
    /// </summary>
    internal class TElOneDriveCreateParams : TElOneDriveOperationParams
    {

		private TElOneDriveFile FCreatedObject;
		private string FName;
		private bool FObjectExpected;
		public TElOneDriveCreateParams(string ADriveId, string AObjectId, string AName, bool AObjectExpected) : base(ADriveId, AObjectId)
		{
			FCreatedObject = null;
			FName = AName;
			FObjectExpected = AObjectExpected;
        }
        
        /// <summary>
        /// Only the reference to the created file is cleared here; the file itself is not freed.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FName);
            FCreatedObject = null;
            base.Destroy();
        }
        public TElOneDriveFile CreatedObject
        {
            get
            {
                return FCreatedObject;
            }
            set
            {
                this.FCreatedObject = value;
            }
        }
        public string Name
        {
            get
            {
                return FName;
            }
        }
        public bool ObjectExpected
        {
            get
            {
                return FObjectExpected;
            }
        }
    }
}
