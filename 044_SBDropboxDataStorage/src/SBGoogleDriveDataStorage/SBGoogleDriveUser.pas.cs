/*
 * Describes a Google Drive user, such as a comment author or the account holder, by display name,
 * authenticated flag, permission ID and picture URL. Load fills it from JSON of kind drive#user,
 * either from scratch or as an update that keeps values for absent keys. Assign and Clone copy all
 * four fields.
 */
using SBGoogleDriveDataStorage;
using SBJSON;
using SBStrUtils;
using SBUtils;
using static SBUtils.__Global;
using static SBStrUtils.__Global;

namespace SBGoogleDriveDataStorage
{
public class TElGoogleDriveUser : TSBDisposableBase
{
    protected internal string FDisplayName;

    protected internal bool FIsAuthenticated;

    protected internal string FPermissionID;

    protected internal string FPictureURL;

    protected internal void Assign(TElGoogleDriveUser Source)
    {
        // A null source clears this user instead of throwing.
        if (Source == null)
            Clear();
        else
        {
            FDisplayName = Source.FDisplayName;
            FIsAuthenticated = Source.FIsAuthenticated;
            FPermissionID = Source.FPermissionID;
            FPictureURL = Source.FPictureURL;
        }
    }

    protected internal void Clear()
    {
        FDisplayName = EmptyString;
        FIsAuthenticated = false;
        FPermissionID = EmptyString;
        FPictureURL = EmptyString;
    }
    
    protected internal void Load(TElJsonObject Data, bool Update)
    {
        // With Update true an absent key keeps the current value; e.g. JSON holding only
        // displayName changes nothing else.
        if(!Update)
            Clear();
        string kind = Data.GetStringValue("kind", EmptyString);
        // A missing or empty kind is accepted; any kind other than drive#user raises error 129067.
        if(!StringIsEmpty(kind) && (!StringEquals(kind, "drive#user")))
            throw new EElGoogleDriveDataStorageError(129067, "Unexpected object kind: {0}; expected: {1}", kind, "drive#user");
        FDisplayName = Data.GetStringValue("displayName", FDisplayName);
        FIsAuthenticated = Data.GetBooleanValue("isAuthenticatedUser", FIsAuthenticated);
        FPermissionID = Data.GetStringValue("permissionId", FPermissionID);
        // The picture URL sits inside a nested picture object; without that object the URL is left
        // as it was.
        TElJsonObject picture = Data.GetObjectIfExists("picture");
        if(picture != null)
            FPictureURL = picture.GetStringValue("url", FPictureURL);
    }

    public TElGoogleDriveUser()
    {
        FDisplayName = EmptyString;
        FIsAuthenticated = false;
        FPermissionID = EmptyString;
        FPictureURL = EmptyString;

    }

    public override void Destroy()
    {
        ReleaseString(ref FDisplayName);
        ReleaseString(ref FPermissionID);
        ReleaseString(ref FPictureURL);
        base.Destroy();
    }

    public TElGoogleDriveUser Clone()
    {
        TElGoogleDriveUser User = new TElGoogleDriveUser();
        User.Assign(this);
        return User;
    }
    
    public string DisplayName { get { return FDisplayName; }} 

    public bool IsAuthenticated { get { return FIsAuthenticated; }} 

    public string PermissionID { get { return FPermissionID; }} 

    public string PictureURL { get { return FPictureURL; }} 
}
}
