/*
 * A lazily loaded, paged list of the replies to one Google Drive comment. Count, the indexer and
 * Add call Refresh when the list is null. Refresh clears the list and then keeps requesting pages
 * from the storage's ReplyList, appending each page through Load, until no nextPageToken comes
 * back. Add posts a new reply, optionally with a resolve or reopen action, and appends the reply
 * built from the server response. Each storage call uses the ID of the comment's owner and the
 * comment's own ID, and the storage is reached through the owning comment.
 */
using System;
using System.Collections;
using SBDataStorage;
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
public class TElGoogleDriveReplies : TSBDisposableBase
{
    /// <summary>
    /// Null means not yet loaded; Clear frees every reply and sets this back to null, so the next
    /// access fetches again.
    /// </summary>
    protected internal ArrayList FList;

    protected internal TElGoogleDriveComment FOwner;

    /// <summary>
    /// Each reply is cloned, so source and copy never share reply objects; a never-loaded source
    /// leaves this list null as well.
    /// </summary>
    protected internal void Assign(TElGoogleDriveReplies Source)
    {
        Clear();
        if (Source.FList == null)
            return;
        FList = new ArrayList();
        var loopTo = Source.FList.Count - 1;
        for (int i = 0; i <= loopTo; i++)
            FList.Add(((TElGoogleDriveReply)Source.FList[i]).Clone());
    }

    protected internal void Clear()
    {
        if (FList != null)
        {
            TElGoogleDriveReply t;
            var loopTo = FList.Count - 1;
            for (int i = 0; i <= loopTo; i++)
            {
                t = (TElGoogleDriveReply)FList[i];
                // The slot is nulled before the reply is freed, so the list never points at a
                // freed reply while the loop runs.
                FList[i] = null;
                object obj = t;
                FreeAndNil(ref obj);
            }
            object list = FList;
            FreeAndNil(ref list);
            FList = (ArrayList)list;
        }
    }

    protected internal TElGoogleDriveDataStorage GetStorage()
    {
        if (FOwner == null)
            throw new EElGoogleDriveDataStorageError(129043, "Google Drive data storage not found");
        return FOwner.GetStorage();
    }

    protected internal void Load(TElJsonObject Data)
    {
        string kind = Data.GetStringValue("kind", EmptyString);
        if (!StringIsEmpty(kind) && (!StringEquals(kind, "drive#commentReplyList", true)))
            throw new EElGoogleDriveDataStorageError(129067, "Unexpected object kind: {0}; expected: {1}", kind, "drive#commentReplyList");
        // Load appends rather than replaces, which lets Refresh collect several pages into one
        // list. The list is created even when items is empty, so a thread with no replies is not
        // fetched again on every access.
        if (FList == null)
            FList = new ArrayList();


        var replies = Data.GetArrayIfExists("items");
        if ((replies != null) && (replies.Length > 0))
        {
            TElJsonObject replyData;
            TElGoogleDriveReply reply;
            var loopTo = replies.Length - 1;
            for (int i = 0; i <= loopTo; i++)
            {
                // Entries of items that are not objects are skipped.
                replyData = replies.GetObjectIfExists(i);
                if (replyData != null)
                {
                    // A reply whose Load throws is freed before the exception continues upward.
                    reply = new TElGoogleDriveReply(FOwner);
                    try
                    {
                        reply.Load(replyData, false);
                        FList.Add(reply);
                    }
                    catch (Exception)
                    {
                        object obj = reply;
                        FreeAndNil(ref obj);
                        throw;
                    }

                }
            }
        }
    }

    protected internal int GetCount()
    {
        if (FList == null)
            Refresh();
        return FList.Count;
    }

    protected internal TElGoogleDriveReply GetItem(int Index)
    {
        if (FList == null)
            Refresh();
        return FList[Index] as TElGoogleDriveReply;
    }
    
    public TElGoogleDriveReplies(TElGoogleDriveComment AOwner)
    {
        FOwner = AOwner;

    }

    public override void Destroy()
    {
        Clear();
        FOwner = null;
        base.Destroy();
    }

    public int Add(string Content, TSBGoogleDriveReplyAction Action = TSBGoogleDriveReplyAction.gdraNoAction)
    {
        if(FList == null)
            Refresh();
        int result = -1;
        
        string action;
        // Only resolve and reopen are sent as actions; gdraNoAction and any other value send an
        // empty action string.
        switch (Action)
        {
            case TSBGoogleDriveReplyAction.gdraResolve: action = "resolve"; break;
            case TSBGoogleDriveReplyAction.gdraReopen:  action = "reopen"; break;
            default:                                    action = EmptyString;  break;
        }
        // The response JSON is owned here and freed in the finally block, after Load has copied
        // what the reply needs.
        TElJsonObject data = GetStorage().ReplyInsert(FOwner.Owner.ID, FOwner.ID, Content, action, EmptyString);
        
        try
        {
            TElGoogleDriveReply reply = new TElGoogleDriveReply(FOwner);
            try
            {
                reply.Load(data, false);
            }
            catch(Exception)
            {
                object replyObj = reply;
                FreeAndNil(ref replyObj);
                throw;
            }
            result = FList.Add(reply);
        }
        finally
        {
            object dataObj = data;
            FreeAndNil(ref dataObj);
        }
        return result;
    }

    public void Refresh(bool IncludeDeleted = false)
    {
        Clear();
        string token = EmptyString;
        // Paging example: a first response carrying nextPageToken p2 triggers a second ReplyList
        // call with that token, and a second response without a token ends the loop, leaving the
        // replies from both pages in the list.
        do
        {
            TElJsonObject data = GetStorage().ReplyList(FOwner.Owner.ID, FOwner.ID, IncludeDeleted, 0, token, 
                "kind,nextPageToken,items");
            try
            {
                Load(data);
                token = data.GetStringValue("nextPageToken", EmptyString);
            }
            finally
            {
                object obj = data;
                FreeAndNil(ref obj);
            }
        } while (!StringIsEmpty(token));
    }
    
    public int Count { get { return GetCount(); }}
    
    [System.Runtime.CompilerServices.IndexerName("Items")]
    public TElGoogleDriveReply this[int Index] { get { return GetItem(Index); }}
}
}
