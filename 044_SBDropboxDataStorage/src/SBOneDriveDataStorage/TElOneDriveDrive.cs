/*
 * Models one OneDrive drive: its identity, creator, modifier and owner names, timestamps, quota
 * figures, and a set of well-known folders. Load fills the fields from a drive JSON object, and
 * Refresh fetches new JSON through the storage's DriveGet and reloads it in update mode. Folder
 * properties are lazy: the first read asks the storage for the root or a named special folder,
 * loads a TElOneDriveFolder from that JSON and caches it. Destroy frees all cached folders. Each
 * storage call goes through GetStorage, which raises an error once the storage reference is null.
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
	public class TElOneDriveDrive : TSBDisposableBase
	{

		/// <summary>
		/// Cached special folders. Each stays null until its getter first loads it, and Destroy
		/// frees each one.
		/// </summary>
		protected internal TElOneDriveFolder FAppRoot;
		protected internal TElOneDriveFolder FCameraRoll;
		protected internal DateTime FCreated;
		protected internal string FCreatedBy;
		protected internal string FDescription;
		protected internal TElOneDriveFolder FDocuments;
		protected internal string FId;
		protected internal DateTime FLastModified;
		protected internal string FLastModifiedBy;
		protected internal string FName;
		protected internal TElOneDriveFolder FMusic;
		protected internal string FOwner;
		protected internal TElOneDriveFolder FPhotos;
		/// <summary>
		/// Quota figures parsed from the "quota" object in Load. They stay 0 until a value is
		/// parsed.
		/// </summary>
		protected internal long FQuotaDeleted;
		protected internal long FQuotaRemaining;
		/// <summary>
		/// Stays odqUnknown until Load parses a "state" value.
		/// </summary>
		protected internal TSBOneDriveQuotaState FQuotaState;
		protected internal long FQuotaTotal;
		protected internal long FQuotaUsed;
		/// <summary>
		/// Cached root folder. GetRoot loads it through DriveGetRoot rather than GetSpecialFolder.
		/// </summary>
		protected internal TElOneDriveFolder FRoot;
		/// <summary>
		/// Owning storage, reached through GetStorage for each remote call. Destroy sets it to
		/// null.
		/// </summary>
		protected internal TElOneDriveDataStorage FStorage;
		/// <summary>
		/// Changed only when Load sees a non-empty driveType. A group drive makes GetSpecialFolder
		/// return null.
		/// </summary>
		protected internal TSBOneDriveDriveType FType;
		protected internal string FWebUrl;
        
        /// <summary>
        /// Resets strings, dates and quota to their empty values. FId, FType, FStorage and the
        /// cached folders are left alone, so a non-update Load that follows still checks the
        /// incoming id against FId.
        /// </summary>
        protected internal void Clear()
        {
            SBUtils.__Global.ReleaseString(ref FCreatedBy);
            SBUtils.__Global.ReleaseString(ref FDescription);
            SBUtils.__Global.ReleaseString(ref FLastModifiedBy);
            SBUtils.__Global.ReleaseString(ref FName);
            SBUtils.__Global.ReleaseString(ref FOwner);
            SBUtils.__Global.ReleaseString(ref FWebUrl);
            FCreated = SBUtils.__Global.EmptyDateTime();
            FLastModified = SBUtils.__Global.EmptyDateTime();
            FQuotaDeleted = 0;
            FQuotaRemaining = 0;
            FQuotaState = TSBOneDriveQuotaState.odqUnknown;
            FQuotaTotal = 0;
            FQuotaUsed = 0;
        }
        
        /// <summary>
        /// Lazy: the first call loads the "approot" special folder, and later calls return the
        /// cached instance. On a group drive GetSpecialFolder returns null, so the field stays null
        /// and each call goes through GetSpecialFolder again.
        /// </summary>
        protected internal TElOneDriveFolder GetAppRoot()
        {
            if (FAppRoot == null)
            {
                FAppRoot = GetSpecialFolder("approot");
            }
            return FAppRoot;
        }
        
        /// <summary>
        /// Same lazy caching as GetAppRoot, for "cameraroll".
        /// </summary>
        protected internal TElOneDriveFolder GetCameraRoll()
        {
            if (FCameraRoll == null)
            {
                FCameraRoll = GetSpecialFolder("cameraroll");
            }
            return FCameraRoll;
        }
        
        /// <summary>
        /// Same lazy caching as GetAppRoot, for "documents".
        /// </summary>
        protected internal TElOneDriveFolder GetDocuments()
        {
            if (FDocuments == null)
            {
                FDocuments = GetSpecialFolder("documents");
            }
            return FDocuments;
        }
        
        /// <summary>
        /// Same lazy caching as GetAppRoot, for "music".
        /// </summary>
        protected internal TElOneDriveFolder GetMusic()
        {
            if (FMusic == null)
            {
                FMusic = GetSpecialFolder("music");
            }
            return FMusic;
        }
        
        /// <summary>
        /// Same lazy caching as GetAppRoot, for "photos".
        /// </summary>
        protected internal TElOneDriveFolder GetPhotos()
        {
            if (FPhotos == null)
            {
                FPhotos = GetSpecialFolder("photos");
            }
            return FPhotos;
        }
        
        /// <summary>
        /// Loads the root folder once through DriveGetRoot and caches it. Unlike the special
        /// folders, it is fetched for group drives too.
        /// </summary>
        protected internal TElOneDriveFolder GetRoot()
        {
            if (FRoot == null)
            {
                TElJsonObject Data;
                Data = GetStorage().DriveGetRoot(FId);
                try
                {
                    FRoot = new TElOneDriveFolder(FStorage, FId);
                    try
                    {
                        // If loading fails, the half-built folder is freed and FRoot goes back to
                        // null, so the next call tries again instead of returning a broken cache.
                        // The exception is then rethrown.
                        FRoot.Load(Data, false);
                    }
                    catch (Exception)
                    {
                        object FailedFolder = FRoot;
                        SBUtils.__Global.FreeAndNil(ref FailedFolder);
                        FRoot = null;
                        throw;
                    }
                }
                finally
                {
                    // The JSON returned by the storage is freed in every case, on success or
                    // failure.
                    object FreedData = Data;
                    SBUtils.__Global.FreeAndNil(ref FreedData);
                    Data = null;
                }
            }
            return FRoot;
        }
        
        /// <summary>
        /// Returns a newly loaded folder for SpecialName. For a group drive it returns null without
        /// calling the storage. The result is not cached here; the Get* callers store it.
        /// </summary>
        protected internal TElOneDriveFolder GetSpecialFolder(string SpecialName)
        {
            TElJsonObject Data;
            TElOneDriveFolder result = null;
            if (FType == TSBOneDriveDriveType.odtGroup)
            {
                return result;
            }
            Data = GetStorage().DriveGetSpecial(FId, SpecialName);
            try
            {
                result = new TElOneDriveFolder(FStorage, FId);
                try
                {
                    result.Load(Data, false);
                }
                catch (Exception)
                {
                    // Same cleanup as in GetRoot: the failed folder is freed and null is kept
                    // before the exception is rethrown.
                    object FailedFolder = result;
                    SBUtils.__Global.FreeAndNil(ref FailedFolder);
                    result = null;
                    throw;
                }
            }
            finally
            {
                object FreedData = Data;
                SBUtils.__Global.FreeAndNil(ref FreedData);
                Data = null;
            }
            return result;
        }
        
        protected internal TElOneDriveDataStorage GetStorage()
        {
            // Raises error 129043 when there is no storage, for example after Destroy has set
            // FStorage to null.
            if (FStorage == null)
            {
                throw new EElOneDriveDataStorageError(129043, "OneDrive data storage not found");
            }
            return FStorage;
        }
        /// <summary>
        /// True for the root and for the app root, camera roll, documents, music and photos folders
        /// cached on this drive.
        /// </summary>
        protected internal bool IsRetainedlFolder(TElOneDriveFolder Folder)
        {
            return (Folder != null) && ((Folder == FRoot) || (Folder == FAppRoot) || (Folder == FCameraRoll) || (Folder == FDocuments) || (Folder == FMusic) || (Folder == FPhotos));
        }
        
        /// <summary>
        /// Fills the drive from a drive JSON object. With Update false, Clear runs first, so fields
        /// missing from Data end up empty. With Update true, most fields default to their current
        /// values, so they survive when their keys are absent.
        /// </summary>
        protected internal void Load(TElJsonObject Data, bool Update)
        {
            string Context;
            TElJsonObject Obj;
            TElJsonObject Obj2;
            Context = Data.GetStringValue("@odata.context", SBStrUtils.__Global.EmptyString);
            // An absent "@odata.context" is accepted. Any other value must match the drive-entity
            // metadata URL, or error 129069 is raised before any field is changed.
            if ((!SBStrUtils.__Global.StringIsEmpty(Context)) && (!SBStrUtils.__Global.StringEquals(Context, "https://graph.microsoft.com/v1.0/$metadata#drives/$entity", true)))
            {
                throw new EElOneDriveDataStorageError(129069, "Invalid context specified for the object: {0} (expected: {1})", Context, "https://graph.microsoft.com/v1.0/$metadata#drives/$entity");
            }
            if (!Update)
            {
                Clear();
            }
            // The first load takes the id from Data. Once FId is set, later loads must carry the
            // same id or error 129078 is raised. Example: a drive loaded with id "a" and then
            // loaded with Update false from JSON whose id is "b" throws after Clear has already
            // emptied its fields.
            if (SBStrUtils.__Global.StringIsEmpty(FId))
            {
                FId = Data.GetStringValue("id");
            }
            else
            {
                Context = Data.GetStringValue("id", SBStrUtils.__Global.EmptyString);
                if (!SBStrUtils.__Global.StringEquals(Context, FId))
                {
                    throw new EElOneDriveDataStorageError(129078, "Invalid object identifier");
                }
            }
            FDescription = Data.GetStringValue("description", FDescription);
            FName = Data.GetStringValue("name", FName);
            // The web URL is stored in URL-decoded form.
            FWebUrl = SBEncoding.__Global.URLDecode(Data.GetStringValue("webUrl", FWebUrl), false);
            // driveType, the quota state and the dates are converted with Try* helpers only when
            // their strings are non-empty. An absent or empty value therefore leaves the current
            // field unchanged.
            Context = Data.GetStringValue("driveType", SBStrUtils.__Global.EmptyString);
            if (!SBStrUtils.__Global.StringIsEmpty(Context))
            {
                __Global.TryStrToDriveType(Context, out FType);
            }
            // Quota numbers are read as strings and parsed to 64-bit values. For example, a "used"
            // value of 1048576 sets FQuotaUsed to 1048576. Keys missing from the quota object keep
            // their present values.
            Obj = Data.GetObjectIfExists("quota");
            if (Obj != null)
            {
                Context = Obj.GetStringValue("state", SBStrUtils.__Global.EmptyString);
                if (!SBStrUtils.__Global.StringIsEmpty(Context))
                {
                    __Global.TryStrToQuotaState(Context, out FQuotaState);
                }
                Context = Obj.GetStringValue("deleted", SBStrUtils.__Global.EmptyString);
                if (!SBStrUtils.__Global.StringIsEmpty(Context))
                {
                    SBStrUtils.__Global.TryStrToInt64(Context, out FQuotaDeleted);
                }
                Context = Obj.GetStringValue("remaining", SBStrUtils.__Global.EmptyString);
                if (!SBStrUtils.__Global.StringIsEmpty(Context))
                {
                    SBStrUtils.__Global.TryStrToInt64(Context, out FQuotaRemaining);
                }
                Context = Obj.GetStringValue("total", SBStrUtils.__Global.EmptyString);
                if (!SBStrUtils.__Global.StringIsEmpty(Context))
                {
                    SBStrUtils.__Global.TryStrToInt64(Context, out FQuotaTotal);
                }
                Context = Obj.GetStringValue("used", SBStrUtils.__Global.EmptyString);
                if (!SBStrUtils.__Global.StringIsEmpty(Context))
                {
                    SBStrUtils.__Global.TryStrToInt64(Context, out FQuotaUsed);
                }
            }
            Context = Data.GetStringValue("createdDateTime", SBStrUtils.__Global.EmptyString);
            if (!SBStrUtils.__Global.StringIsEmpty(Context))
            {
                __Global.TryOneDriveStrToDateTime(Context, out FCreated);
            }
            Context = Data.GetStringValue("lastModifiedDateTime", SBStrUtils.__Global.EmptyString);
            if (!SBStrUtils.__Global.StringIsEmpty(Context))
            {
                __Global.TryOneDriveStrToDateTime(Context, out FLastModified);
            }
            // Names come from createdBy.user.displayName, and the same nested path under
            // lastModifiedBy and owner. If the outer object or its "user" object is missing, the
            // field keeps its current value.
            Obj = Data.GetObjectIfExists("createdBy");
            if (Obj != null)
            {
                Obj2 = Obj.GetObjectIfExists("user");
                if (Obj2 != null)
                {
                    FCreatedBy = Obj2.GetStringValue("displayName", FCreatedBy);
                }
            }
            Obj = Data.GetObjectIfExists("lastModifiedBy");
            if (Obj != null)
            {
                Obj2 = Obj.GetObjectIfExists("user");
                if (Obj2 != null)
                {
                    FLastModifiedBy = Obj2.GetStringValue("displayName", FLastModifiedBy);
                }
            }
            Obj = Data.GetObjectIfExists("owner");
            if (Obj != null)
            {
                Obj2 = Obj.GetObjectIfExists("user");
                if (Obj2 != null)
                {
                    FOwner = Obj2.GetStringValue("displayName", FOwner);
                }
            }
        }
        
        /// <summary>
        /// Drops the cached reference in whichever special-folder slots hold Folder, without
        /// freeing it. FRoot is not touched, and a null Folder is ignored.
        /// </summary>
        protected internal void RemoveSpecialFolder(TElOneDriveFolder Folder)
        {
            if (Folder == null)
            {
                return;
            }
            if (FAppRoot == Folder)
            {
                FAppRoot = null;
            }
            if (FCameraRoll == Folder)
            {
                FCameraRoll = null;
            }
            if (FDocuments == Folder)
            {
                FDocuments = null;
            }
            if (FMusic == Folder)
            {
                FMusic = null;
            }
            if (FPhotos == Folder)
            {
                FPhotos = null;
            }
        }
        /// <summary>
        /// Only the storage comes from the caller. FId starts empty so the first Load adopts the id
        /// from the JSON, and FType keeps its default value.
        /// </summary>
        public TElOneDriveDrive(TElOneDriveDataStorage AStorage)
        {
            FStorage = AStorage;
            FCreatedBy = SBStrUtils.__Global.EmptyString;
            FCreated = SBUtils.__Global.EmptyDateTime();
            FDescription = SBStrUtils.__Global.EmptyString;
            FId = SBStrUtils.__Global.EmptyString;
            FLastModifiedBy = SBStrUtils.__Global.EmptyString;
            FLastModified = SBUtils.__Global.EmptyDateTime();
            FName = SBStrUtils.__Global.EmptyString;
            FOwner = SBStrUtils.__Global.EmptyString;
            FQuotaDeleted = 0;
            FQuotaRemaining = 0;
            FQuotaState = TSBOneDriveQuotaState.odqUnknown;
            FQuotaTotal = 0;
            FQuotaUsed = 0;
            FWebUrl = SBStrUtils.__Global.EmptyString;
        }
        
        /// <summary>
        /// Clear and the id release run first. Each cached folder, root last, is then freed and set
        /// to null. FStorage is only set to null, not freed.
        /// </summary>
        public override void Destroy()
        {
            Clear();
            SBUtils.__Global.ReleaseString(ref FId);
            object Folder = FAppRoot;
            SBUtils.__Global.FreeAndNil(ref Folder);
            FAppRoot = null;
            Folder = FCameraRoll;
            SBUtils.__Global.FreeAndNil(ref Folder);
            FCameraRoll = null;
            Folder = FDocuments;
            SBUtils.__Global.FreeAndNil(ref Folder);
            FDocuments = null;
            Folder = FMusic;
            SBUtils.__Global.FreeAndNil(ref Folder);
            FMusic = null;
            Folder = FPhotos;
            SBUtils.__Global.FreeAndNil(ref Folder);
            FPhotos = null;
            Folder = FRoot;
            SBUtils.__Global.FreeAndNil(ref Folder);
            FRoot = null;
            FStorage = null;
            base.Destroy();
        }
        /// <summary>
        /// The lookup is handed to the storage and scoped to this drive's id.
        /// </summary>
        public TElOneDriveDataStorageObject AcquireObject(string ObjectIDorPath)
        {
            return GetStorage().AcquireObject(FId, ObjectIDorPath);
        }
        
        /// <summary>
        /// Fetches the drive's JSON again and loads it in update mode, so values missing from the
        /// response keep their present settings. The JSON is freed even if Load throws.
        /// </summary>
        public void Refresh()
        {
            TElJsonObject Data;
            Data = GetStorage().DriveGet(FId);
            try
            {
                Load(Data, true);
            }
            finally
            {
                object FreedData = Data;
                SBUtils.__Global.FreeAndNil(ref FreedData);
                Data = null;
            }
        }
        /// <summary>
        /// The first read of AppRoot, CameraRoll, Documents, Music, Photos or Root may call the
        /// storage. The other properties return stored fields.
        /// </summary>
        public TElOneDriveFolder AppRoot
        {
            get
            {
                return GetAppRoot();
            }
        }
        public TElOneDriveFolder CameraRoll
        {
            get
            {
                return GetCameraRoll();
            }
        }
        public DateTime Created
        {
            get
            {
                return FCreated;
            }
        }
        public string CreatedBy
        {
            get
            {
                return FCreatedBy;
            }
        }
        public string Description
        {
            get
            {
                return FDescription;
            }
        }
        public TElOneDriveFolder Documents
        {
            get
            {
                return GetDocuments();
            }
        }
        public TSBOneDriveDriveType DriveType
        {
            get
            {
                return FType;
            }
        }
        public string ID
        {
            get
            {
                return FId;
            }
        }
        public DateTime LastModified
        {
            get
            {
                return FLastModified;
            }
        }
        public string LastModifiedBy
        {
            get
            {
                return FLastModifiedBy;
            }
        }
        public string Name
        {
            get
            {
                return FName;
            }
        }
        public TElOneDriveFolder Music
        {
            get
            {
                return GetMusic();
            }
        }
        public string Owner
        {
            get
            {
                return FOwner;
            }
        }
        public TElOneDriveFolder Photos
        {
            get
            {
                return GetPhotos();
            }
        }
        public TElOneDriveFolder Root
        {
            get
            {
                return GetRoot();
            }
        }
        /// <summary>
        /// Quota values as parsed by Load, or 0 if Load never found them.
        /// </summary>
        public long QuotaDeleted
        {
            get
            {
                return FQuotaDeleted;
            }
        }
        public long QuotaRemaining
        {
            get
            {
                return FQuotaRemaining;
            }
        }
        public TSBOneDriveQuotaState QuotaState
        {
            get
            {
                return FQuotaState;
            }
        }
        public long QuotaTotal
        {
            get
            {
                return FQuotaTotal;
            }
        }
        public long QuotaUsed
        {
            get
            {
                return FQuotaUsed;
            }
        }
        /// <summary>
        /// Holds the decoded form of the JSON webUrl.
        /// </summary>
        public string WebURL
        {
            get
            {
                return FWebUrl;
            }
        }
    }

}
