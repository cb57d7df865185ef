/*
 * Keeps the ordered comments of one Box file, with each top-level comment followed directly by its
 * replies, as FindOriginal, InsertReply and Remove all assume. Loading is lazy: FCount can hold a
 * count before FList exists, and GetItem and Add call Refresh when FList is missing or its length
 * differs from FCount. Refresh gets the list from the owner's storage and rebuilds FList, reusing
 * existing comment objects matched by ID. Add, InsertReply and Remove keep FCount in step with the
 * list, and all server access goes through GetStorage, which needs an owning file.
 */
using System;
using System.Collections;

using SBUtils;
using SBJSON;
using SBStrUtils;
using SBX509;
using SBDataStorage;

namespace SBBoxDataStorage {
/// <summary>
/// This class implements Box Data Storage file comments.
/// </summary>
public class TElBoxComments : TSBDisposableBase 
{
	/// <summary>
	/// This may be known before any items are loaded; GetCount returns it only while FList is null.
	/// </summary>
	protected internal int FCount;
	protected internal ArrayList FList;
	/// <summary>
	/// The file that owns these comments supplies the storage and the ID for every server call.
	/// </summary>
	protected internal TElBoxFile FOwner;
	
	/// <summary>
	/// Replaces the contents with clones of Source's comments, each pointed at this list's owner. A
	/// null Source empties everything, and a Source with no loaded list copies only its count and
	/// leaves FList null.
	/// </summary>
	protected internal void Assign(TElBoxComments Source)
	{
		if (Source == null)
		{
			this.Clear();
			return;
		}
		
		ClearItems();
		
		FCount = Source.FCount;
		if (Source.FList == null)
		{
			object list = FList;
			SBUtils.__Global.FreeAndNil(ref list);
			FList = (ArrayList)list;
		}
		else
		{
			if (FList == null)
				FList = new ArrayList();
			int sourceCount = Source.FList.Count;
			for (int i = 0; i < sourceCount; i++)
			{
				// FList was emptied by ClearItems, so the i-th clone lands at index i and the
				// owner assignment on the next line reaches it.
				FList.Add(((TElBoxComment)(Source.FList[i])).Clone());
				((TElBoxComment)(FList[i])).FOwner = FOwner;
			}
		}
	}
	
	/// <summary>
	/// Frees every item and the list itself and sets the count to 0, so nothing is treated as
	/// pending a load.
	/// </summary>
	protected internal void Clear()
	{
		ClearItems();
		object list = FList;
		SBUtils.__Global.FreeAndNil(ref list);
		FList = (ArrayList)list;
		FCount = 0;
	}
	
	/// <summary>
	/// Frees each comment but keeps the ArrayList, which is left empty.
	/// </summary>
	protected internal void ClearItems()
	{
		if (FList == null || FList.Count == 0)
			return;
		
		int listCount = FList.Count;
		for (int i = 0; i < listCount; i++)
		{
			TElBoxComment comment = FList[i] as TElBoxComment;
			if (comment != null)
			{
				// The slot is nulled before freeing, so the list holds no reference to a freed
				// comment.
				FList[i] = null;
				object obj = comment;
				SBUtils.__Global.FreeAndNil(ref obj);
				comment = (TElBoxComment)obj;
			}
		}
		FList.Clear();
	}
	
	/// <summary>
	/// Walks back from Comment to the nearest non-reply entry and returns its ID; for [A, r1, r2]
	/// with Comment r2 it returns A's ID. It returns an empty string if Comment is not listed or no
	/// earlier top-level entry exists.
	/// </summary>
	protected internal string FindOriginal(TElBoxComment Comment)
	{
		string result = SBStrUtils.__Global.EmptyString;
		if (FList == null || FList.Count == 0)
			return result;
		
		int index = FList.IndexOf(Comment);
		if (index < 0)
			return result;
		
		for (int i = index - 1; i >= 0; i--)
		{
			TElBoxComment comment = FList[i] as TElBoxComment;
			if (comment != null && !comment.IsReply)
			{
				result = comment.ID;
				return result;
			}
		}
		
		return result;
	}
	
	protected internal int GetCount()
	{
		if (FList == null)
			return FCount;
		else
			return FList.Count;
	}
	
	/// <summary>
	/// Loads from the server if needed; Index is not range-checked here, so an out-of-range value
	/// fails inside ArrayList.
	/// </summary>
	protected internal TElBoxComment GetItem(int Index)
	{
		if (FCount != 0 && (FList == null || FList.Count != FCount))
			this.Refresh();
		return FList[Index] as TElBoxComment;
	}
	
	/// <summary>
	/// Without an owning file there is no storage to reach, so this raises error 129043.
	/// </summary>
	protected internal TElBoxDataStorage GetStorage()
	{
		if (FOwner == null)
			throw new EElBoxDataStorageError(129043, "Box data storage not found");
		return FOwner.GetStorage();
	}
	
	/// <summary>
	/// Skips past the entries marked IsReply that follow Comment and inserts before the next
	/// top-level entry or at the end. For [A, r1, B] and Comment A the index becomes 2, giving [A,
	/// r1, Reply, B]. If Comment is not found it returns -1 and inserts nothing.
	/// </summary>
	protected internal int InsertReply(TElBoxComment Comment, TElBoxComment Reply)
	{
		int index = FList.IndexOf(Comment);
		if (index < 0)
			return index;
		
		do
		{
			index++;
		}
		while (!(index == FList.Count || !((TElBoxComment)(FList[index])).IsReply));
		
		FList.Insert(index, Reply);
		FCount++;
		return index;
	}

	/// <summary>
	/// Removing a top-level comment also frees and removes the run of replies that follows it,
	/// while a reply removes only itself. Comment itself is taken out of the list without being
	/// freed.
	/// </summary>
	protected internal void Remove(TElBoxComment Comment)
	{
		if (FList == null)
			return;
		int index = FList.IndexOf(Comment);
		if (index < 0)
			return;
		
		if (!Comment.IsReply)
		{
			int i = index + 1;
			while (i < FList.Count)
			{
				TElBoxComment otherComment = FList[i] as TElBoxComment;
				if (!otherComment.IsReply)
					break;
				
				object obj = otherComment;
				SBUtils.__Global.FreeAndNil(ref obj);
				otherComment = (TElBoxComment)obj;
				// RemoveAt shifts the next entry into position i, so i stays the same.
				FList.RemoveAt(i);
				FCount--;
			}
		}
		
		FList.RemoveAt(index);
		FCount--;
	}
	
	
	public TElBoxComments(TElBoxFile AOwner)
	{
		FOwner = AOwner;
		FCount = 0;
		FList = null;
	}
	
	public override void Destroy()
	{
		this.Clear();
		FOwner = null;
		base.Destroy();
	}
	
	/// <summary>
	/// Adds a comment to the end of the list.
	/// </summary>
	/// <param name="Message">Comment to add.</param>
	/// <returns>A newly created and added comment.</returns>
	public TElBoxComment Add(string Message)
	{
		// Loads the list first so the new comment is appended after the server's existing ones and
		// FCount stays consistent.
		if (FCount != 0 && (FList == null || FList.Count != FCount))
			this.Refresh();
		
		TElBoxDataStorage storage = this.GetStorage();
		// The JSON reply belongs to this method and is freed in the finally block whether or not
		// loading succeeds.
		TElJsonObject source = storage.CommentAdd(FOwner.ID, Message, false);
		try
		{
			TElBoxComment comment = new TElBoxComment(FOwner);
			try
			{
				comment.Load(source, false);
				if (FList == null)
					FList = new ArrayList();
				FList.Add(comment);
				FCount++;
			}
			catch 
			{
				// If Load fails, the comment was never added, so only it is freed before
				// rethrowing; the list and the count are unchanged.
				object obj = comment;
				SBUtils.__Global.FreeAndNil(ref obj);
				comment = (TElBoxComment)obj;
				throw;
			}
			return comment;
		}
		finally
		{
			object sourceObj = source;
			SBUtils.__Global.FreeAndNil(ref sourceObj);
			source = (TElJsonObject)sourceObj;
		}
	}

	/// <summary>
	/// Returns the index of a comment with the specified unique ID, or -1 if no comment is found.
	/// </summary>
	public int IndexOf(string ID)
	{
		// Matches IDs with StringEquals and returns the first hit.
		if (FList != null && FList.Count > 0)
		{
			int count = FList.Count;
			for (int i = 0; i < count; i++)
			{
				TElBoxComment comment = FList[i] as TElBoxComment;
				if (comment != null && SBStrUtils.__Global.StringEquals(comment.ID, ID))
					return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Returns the index of the specified comment object, or -1 if the comment is not found.
	/// </summary>
	public int IndexOf(TElBoxComment Comment)
	{
		if (FList == null)
			return -1;
		return FList.IndexOf(Comment);
	}
	
	/// <summary>
	/// Refreshes comments themselves and the ordering of comments.
	/// </summary>
	public void Refresh()
	{
		// Asks the server for the listed fields of the owner's comments; a response without an
		// "entries" array raises error 129069.
		TElBoxDataStorage storage = this.GetStorage();
		TElJsonObject jobj = storage.CommentList(FOwner.ID, "type,id,is_reply_comment,message,created_by,created_at,modified_at,tagged_message");
		try
		{
			TElJsonArray entries = jobj.GetArrayIfExists("entries");
			if (entries == null)
				throw new EElBoxDataStorageError(129069, "Invalid server response received");
			
			// Set from the raw entry count before any entries are skipped below, so it can exceed
			// the rebuilt list's length.
			FCount = entries.Length;
			// An empty response empties an existing list but keeps it.
			if (FList != null && entries.Length == 0)
			{
				this.ClearItems();
				return;
			}
			
			ArrayList newList = new ArrayList();
			newList.Capacity = entries.Length;
			int entryCount = entries.Length;
			for (int i = 0; i < entryCount; i++)
			{
				TElJsonObject commentEntry = entries.GetObjectIfExists(i);
				if (commentEntry == null)
					continue;
				
				string objType = commentEntry.GetStringValue("type", SBStrUtils.__Global.EmptyString);
				if (!SBStrUtils.__Global.StringEquals(objType, "comment"))
					continue;
				objType = commentEntry.GetStringValue("id", SBStrUtils.__Global.EmptyString);
				if (SBStrUtils.__Global.StringIsEmpty(objType))
					continue;
				
				// Existing objects are matched by ID and reloaded in place, and their old slot is
				// nulled so the ClearItems below does not free them.
				int index = (FList != null ? IndexOf(objType) : -1);
				
				TElBoxComment comment;
				if (index < 0)
				{
					comment = new TElBoxComment(FOwner);
					try 
					{
						comment.Load(commentEntry, false);
					}
					catch (Exception E)
					{
						// When DefaultExceptionHandler returns true the error propagates;
						// otherwise the comment, even a reused one, is freed and the entry is
						// dropped.
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						
						object obj = comment;
						SBUtils.__Global.FreeAndNil(ref obj);
						comment = (TElBoxComment)obj;
						continue;
					}
				}
				else
				{
					comment = FList[index] as TElBoxComment;
					FList[index] = null;
					try
					{
						comment.Load(commentEntry, true);
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						
						object obj = comment;
						SBUtils.__Global.FreeAndNil(ref obj);
						comment = (TElBoxComment)obj;
						continue;
					}
				}
				
				newList.Add(comment);
			}
			
			// Frees the comments the server no longer returned, which are still in the old list,
			// then puts in the new list in server order.
			ClearItems();
			object oldList = FList;
			SBUtils.__Global.FreeAndNil(ref oldList);
			FList = (ArrayList)oldList;
			FList = newList;
		}
		finally
		{
			object jobjObj = jobj;
			SBUtils.__Global.FreeAndNil(ref jobjObj);
			jobj = (TElJsonObject)jobjObj;
		}
	}
	
	/// <summary>
	/// Specifies the number of comments.
	/// </summary>
	public int Count
	{
		// Returns the count without triggering a Refresh.
		get 
		{
			return this.GetCount();
		}
	}
	
	/// <summary>
	/// Provides access to individual comments by their numeric indices. Indices start from 0. If the index is out
	/// of bounds, an exception will be thrown.
	/// </summary>
	public TElBoxComment this[int Index]
	{
		get 
		{
			return this.GetItem(Index);
		}
	}
}

}
