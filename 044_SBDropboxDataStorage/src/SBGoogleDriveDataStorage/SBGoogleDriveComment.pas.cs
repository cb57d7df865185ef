/*
 * Represents one comment on a Google Drive object, loaded from JSON of kind drive#comment,
 * together with its author and a replies collection. Server calls go through the storage reached
 * via the owning object: SetContent, Refresh and Delete call CommentUpdate, CommentGet and
 * CommentDelete with the owner's ID and this comment's ID, and the first two pass this instance as
 * the target. Assign and Clone copy a comment, deep-copying the author, dates and replies. Delete
 * also removes the comment from its owner's comment list and detaches it, after which further
 * storage calls raise error 129043.
 */
using System;
using SBDataStorage;
using SBGoogleDriveDataStorage;
using SBJSON;
using SBStrUtils;
using SBTypes;
using SBUtils;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBGoogleDriveDataStorage.__Global;

namespace SBGoogleDriveDataStorage
{
[PopulateAsyncMethods(true)]
public class TElGoogleDriveComment : TSBDisposableBase
{
    /// <summary>
    /// The author is optional: null until a JSON author object is loaded or assigned, created on
    /// demand, and freed when a full reload happens or an assignment source has none.
    /// </summary>
    protected internal TElGoogleDriveUser FAuthor;

    protected internal string FContent;

    protected internal DateTime FCreatedDate;

    protected internal bool FDeleted;

    protected internal string FHtmlContent;

    protected internal string FID;

    protected internal DateTime FModifiedDate;

    /// <summary>
    /// Object the comment belongs to; its ID is the first key in every storage call, and its
    /// GetStorage supplies the storage. It is null after Delete.
    /// </summary>
    protected internal TElGoogleDriveDataStorageObject FOwner;

    /// <summary>
    /// Created once in the constructor and bound to this comment; Load never touches it.
    /// </summary>
    protected internal TElGoogleDriveReplies FReplies;

    protected internal TSBGoogleDriveCommentStatus FStatus;

    protected internal TElGoogleDriveDataStorage GetStorage()
    {
        if(FOwner == null)
            throw new EElGoogleDriveDataStorageError(129043, "Google Drive data storage not found");
        return FOwner.GetStorage();
    }

    protected internal void Load(TElJsonObject Data, bool Update)
    {
        // A full load drops the author and resets text, ID, dates and status to open; with Update
        // the current values stay as fallbacks for keys that Data omits.
        if(!Update)
        {
            object author = FAuthor;
            FreeAndNil(ref author);
            FAuthor = (TElGoogleDriveUser)author;
            ReleaseString(ref FContent);
            ReleaseString(ref FHtmlContent);
            ReleaseString(ref FID);
            FCreatedDate = EmptyDateTime();
            FModifiedDate = EmptyDateTime();
            FStatus = TSBGoogleDriveCommentStatus.gdcsOpen;
        }

        string kind = Data.GetStringValue("kind", EmptyString);
        if(!StringIsEmpty(kind) && (!StringEquals(kind, "drive#comment")))
            throw new EElGoogleDriveDataStorageError(129067, "Unexpected object kind: {0}; expected: {1}", kind, "drive#comment");

        FID = Data.GetStringValue("commentId", FID);
        FContent = Data.GetStringValue("content", FContent);
        FHtmlContent = Data.GetStringValue("htmlContent", FHtmlContent);
        FDeleted = Data.GetBooleanValue("deleted", FDeleted);

        // A date is parsed only when its string is non-empty, so an empty or missing value keeps
        // the reset or earlier date.
        string dateTimeStr = Data.GetStringValue("createdDate", EmptyString);
        if(!StringIsEmpty(dateTimeStr))
            FCreatedDate = ParseGoogleDriveDateTime(dateTimeStr);

        dateTimeStr = Data.GetStringValue("modifiedDate", EmptyString);
        if(!StringIsEmpty(dateTimeStr))
            FModifiedDate = ParseGoogleDriveDateTime(dateTimeStr);

        string statusStr = Data.GetStringValue("status", EmptyString);
        // Only "open" and "resolved" change the status; any other or missing value keeps the
        // current one, which after a full load is open.
        if(StringEquals(statusStr, "open", true))
            FStatus = TSBGoogleDriveCommentStatus.gdcsOpen;
        else if(StringEquals(statusStr, "resolved", true))
            FStatus = TSBGoogleDriveCommentStatus.gdcsResolved;

        TElJsonObject authorData = Data.GetObjectIfExists("author");
        if(authorData != null)
        {
            if(FAuthor == null)
                FAuthor = new TElGoogleDriveUser();
            // The author is always loaded with Update false, so no field from a previous author
            // survives.
            FAuthor.Load(authorData, false);
        }
    }

    protected internal void SetContent(string Value)
    {
        // No request is sent when the new text equals the current one. Otherwise the storage is
        // asked to update the comment and return the listed fields, with this instance as the
        // target; FContent itself is not assigned here.
        if(!StringEquals(FContent, Value))
            GetStorage().CommentUpdate(FOwner.ID, FID, Value, 
                "author,commentId,content,createdDate,deleted,htmlContent,kind,modifiedDate,status", this);
    }

    public TElGoogleDriveComment(TElGoogleDriveDataStorageObject AOwner)
    {
        FOwner = AOwner;
        FAuthor = null;
        FContent = EmptyString;
        FCreatedDate = EmptyDateTime();
        FDeleted = false;
        FHtmlContent = EmptyString;
        FID = EmptyString;
        FModifiedDate = EmptyDateTime();
        FReplies = new TElGoogleDriveReplies(this);
        FStatus = TSBGoogleDriveCommentStatus.gdcsOpen;
    }

    public override void Destroy()
    {
        ReleaseString(ref FContent);
        ReleaseString(ref FHtmlContent);
        ReleaseString(ref FID);
        object author = FAuthor;
        FreeAndNil(ref author);
        FAuthor = (TElGoogleDriveUser)author;
        FOwner = null;
        base.Destroy();
    }

    public void Assign(TElGoogleDriveComment Source)
    {
        if(Source == null)
            return;
        if(Source.FAuthor == null)
        {
            object author = FAuthor;
            FreeAndNil(ref author);
            FAuthor = (TElGoogleDriveUser)author;
        }
        else
        {
            if(FAuthor == null)
                FAuthor = new TElGoogleDriveUser();
            FAuthor.Assign(Source.FAuthor);
        }
        FContent = Source.FContent;
        FCreatedDate = DateTimeClone(Source.FCreatedDate);
        FDeleted = Source.FDeleted;
        FHtmlContent = Source.FHtmlContent;
        FID = Source.FID;
        FModifiedDate = DateTimeClone(Source.FModifiedDate);
        FStatus = Source.FStatus;
        // Replies are copied as clones; if the source replies were never loaded, this list stays
        // null and is fetched on first access.
        FReplies.Assign(Source.Replies);
    }

    public TElGoogleDriveComment Clone()
    {
        // The clone shares the owner object, while the author and replies are copied through
        // Assign.
        TElGoogleDriveComment comment = new TElGoogleDriveComment(FOwner);
        comment.Assign(this);
        return comment;
    }

    public void Delete()
    {
        GetStorage().CommentDelete(FOwner.ID, FID);
        // The server delete runs first, so if CommentDelete throws, the comment stays in its
        // owner's list with its owner intact.
        FOwner.FComments.FList.Remove(this);
        FOwner = null;
    }

    public void Refresh()
    {
        GetStorage().CommentGet(FOwner.ID, FID, true, 
            "author,commentId,content,createdDate,deleted,htmlContent,kind,modifiedDate,status", this);
    }

    public TElGoogleDriveUser Author { get { return FAuthor; }} 

    public string Content { get { return FContent; } set { SetContent(value); }} 

    public DateTime CreatedDate { get { return FCreatedDate; }} 

    public bool Deleted { get { return FDeleted; }} 

    public string HtmlContent { get { return FHtmlContent; }} 

    public string ID { get { return FID; }} 

    public DateTime ModifiedDate { get { return FModifiedDate; }} 

    public TElGoogleDriveDataStorageObject Owner { get { return FOwner; }} 

    public TElGoogleDriveReplies Replies { get { return FReplies; }} 

    public TSBGoogleDriveCommentStatus Status { get { return FStatus; }} 
}
}
