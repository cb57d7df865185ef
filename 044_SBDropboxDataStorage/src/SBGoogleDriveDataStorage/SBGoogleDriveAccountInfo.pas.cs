/*
 * Holds the account-level details of a Google Drive connection, such as quota counters, change
 * IDs, root folder ID and the signed-in user, filled from a JSON object whose kind must be
 * drive#about when present. The constructor keeps the owning storage and creates the nested user.
 * Refresh calls that storage's AboutGet, passing this instance as the target. Load either starts
 * from a cleared state or, in update mode, keeps earlier values for keys the JSON omits, and it
 * hands the user sub-object to the nested user's own Load.
 */
using SBGoogleDriveDataStorage;
using SBJSON;
using SBStrUtils;
using SBTypes;
using SBUtils;
using static SBUtils.__Global;
using static SBStrUtils.__Global;

namespace SBGoogleDriveDataStorage
{
[PopulateAsyncMethods(true)]
public class TElGoogleDriveAccountInfo : TSBDisposableBase
{
    protected internal string FDomainSharingPolicy;

    protected internal string FETag;

    protected internal string FLanguageCode;

    protected internal long FLargestChangeID;

    protected internal string FName;

    protected internal string FPermissionID;

    protected internal long FQuotaBytesTotal;

    protected internal long FQuotaBytesUsed;

    protected internal long FQuotaBytesUsedAggregate;

    protected internal long FQuotaBytesUsedInTrash;

    protected internal long FRemainingChangeIDs;

    protected internal string FRootFolderID;

    /// <summary>
    /// Back reference to the storage that serves Refresh; this class does not free it, and Destroy
    /// only sets it to null.
    /// </summary>
    protected internal TElGoogleDriveDataStorage FStorage;

    /// <summary>
    /// Owned nested user: created in the constructor, reset by Clear and freed in Destroy.
    /// </summary>
    protected internal TElGoogleDriveUser FUser;

    protected internal void Clear()
{
            FDomainSharingPolicy = EmptyString;
            FETag = EmptyString;
            FLanguageCode = EmptyString;
            FLargestChangeID = 0;
            FName = EmptyString;
            FPermissionID =EmptyString;
            FQuotaBytesTotal = 0;
            FQuotaBytesUsed = 0;
            FQuotaBytesUsedAggregate = 0;
            FQuotaBytesUsedInTrash = 0;
            FRemainingChangeIDs = 0;
            FRootFolderID = EmptyString;
            // The nested user is reset in place rather than replaced, so the User property keeps
            // returning the same object.
            FUser.Clear();
}
    
    protected internal void Load(TElJsonObject Data, bool Update)
    {
        // With Update false every field is reset first, so a key missing from Data leaves its
        // default; with Update true the current values act as fallbacks, e.g. a response without
        // quotaBytesUsed keeps the earlier count.
        if (!Update)
                Clear();
        string kind = Data.GetStringValue("kind", EmptyString);
        // A missing or empty kind is accepted; any kind other than drive#about raises error 129067
        // before any field is read from Data.
        if (!StringIsEmpty(kind) && (!StringEquals(kind, "drive#about")))
            throw new EElGoogleDriveDataStorageError(129067, "Unexpected object kind: {0}; expected: {1}", kind, "drive#about");
        FDomainSharingPolicy = Data.GetStringValue("domainSharingPolicy", FDomainSharingPolicy);
        FETag = Data.GetStringValue("etag", EmptyString);
        FLanguageCode = Data.GetStringValue("languageCode", EmptyString);
        FLargestChangeID = Data.GetIntegerValue("largestChangeId", FLargestChangeID);
        FName = Data.GetStringValue("name", FName);
        FPermissionID = Data.GetStringValue("permissionId", FPermissionID);
        FQuotaBytesTotal = Data.GetIntegerValue("quotaBytesTotal", FQuotaBytesTotal);
        FQuotaBytesUsed = Data.GetIntegerValue("quotaBytesUsed", FQuotaBytesUsed);
        FQuotaBytesUsedAggregate = Data.GetIntegerValue("quotaBytesUsedAggregate", FQuotaBytesUsedAggregate);
        FQuotaBytesUsedInTrash = Data.GetIntegerValue("quotaBytesUsedInTrash", FQuotaBytesUsedInTrash);
        FRemainingChangeIDs = Data.GetIntegerValue("remainingChangeIds", FRemainingChangeIDs);
        FRootFolderID = Data.GetStringValue("rootFolderId", FRootFolderID);
        TElJsonObject userData = Data.GetObjectIfExists("user");
        // The user is loaded with the same Update flag; when the user object is absent, a full
        // load clears the user but an update leaves it as it was.
        if(userData != null)
            FUser.Load(userData, Update);
        else if(!Update)
            FUser.Clear();
    }

    public TElGoogleDriveAccountInfo(TElGoogleDriveDataStorage AStorage)
    {
        FStorage = AStorage;
        FUser = new TElGoogleDriveUser();
        // Clear runs only after FUser exists, because Clear also resets the nested user.
        Clear();
    }

    public override void Destroy()
    {
        object user = FUser;
        FreeAndNil(ref user);
        FUser = (TElGoogleDriveUser)user;
        FStorage = null;
        base.Destroy();
    }

    public void Refresh()
    {
        // Without an owning storage there is nowhere to fetch from, so error 129043 is raised
        // instead of sending a request.
        if(FStorage == null)
            throw new EElGoogleDriveDataStorageError(129043, "Google Drive data storage not found");
        FStorage.AboutGet(EmptyString, this);
    }

    public string DomainSharingPolicy { get { return FDomainSharingPolicy; }}

    public string ETag { get { return FETag; }}
            
    public string LanguageCode { get { return FLanguageCode; }} 

    public long LargestChangeID { get { return FLargestChangeID; }} 

    public string Name { get { return FName; }} 

    public string PermissionID { get { return FPermissionID; }} 

    public long QuotaBytesTotal { get { return FQuotaBytesTotal; }} 

    public long QuotaBytesUsed { get { return FQuotaBytesUsed; }}

    public long QuotaBytesUsedAggregate { get { return FQuotaBytesUsedAggregate; }} 

    public long QuotaBytesUsedInTrash { get { return FQuotaBytesUsedInTrash; }} 

    public long RemainingChangeIDs { get { return FRemainingChangeIDs; }} 

    public string RootFolderID { get { return FRootFolderID; }} 

    public TElGoogleDriveUser User { get { return FUser; }} 
}
}
