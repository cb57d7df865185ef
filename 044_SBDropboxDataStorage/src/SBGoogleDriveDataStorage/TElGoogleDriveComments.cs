using System;
using SBJSON;

namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// Represents a collection of comments attached to a file or folder.
	/// </summary>
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElGoogleDriveComments : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// FList stays null until the first load. Null means "not fetched yet", which is not the
		/// same as an empty list; Count and the indexer call Refresh while it is null.
		/// </summary>
		protected internal System.Collections.ArrayList FList;

		protected internal TElGoogleDriveDataStorageObject FOwner;

		/// <summary>
		/// This is a deep copy: each comment is cloned, so this collection owns its copies and can
		/// free them without touching Source. If Source was never loaded, this collection is left
		/// unloaded (null) as well.
		/// </summary>
		protected internal void Assign(TElGoogleDriveComments Source)
		{
			Clear();

			if (Source.FList == null)
				return;

			FList = new System.Collections.ArrayList();
			for (int i = 0; i <= Source.FList.Count - 1; i++)
				FList.Add((Source.FList[i] as TElGoogleDriveComment).Clone());
		}

		protected internal void Clear() 
		{
			if (FList != null) 
			{
				TElGoogleDriveComment Comment;
				for (int i = 0; i <= FList.Count - 1; i++)
				{
					Comment = FList[i] as TElGoogleDriveComment;
					// The slot is nulled before the comment is freed, so the list never holds a
					// freed object.
					FList[i] = null;
					object tmpVar = Comment;
					SBUtils.__Global.FreeAndNil(ref tmpVar);
					Comment = (TElGoogleDriveComment) tmpVar;
				}

				object tmpVar2 = FList;
				// FreeAndNil returns FList to null, the unloaded state, so the next Count or
				// indexer access fetches the list again.
				SBUtils.__Global.FreeAndNil(ref tmpVar2);
				FList = (System.Collections.ArrayList) tmpVar2;
			}
		}

		/// <summary>
		/// Gets the <see cref="TElGoogleDriveDataStorage"/> instance this object belongs to.
		/// </summary>
		/// <returns>The <see cref="TElGoogleDriveDataStorage"/> instance this object belongs to.</returns>
		/// <exception cref="EElGoogleDriveDataStorageError">Google Drive storage not found.</exception>
		protected internal TElGoogleDriveDataStorage GetStorage()
		{
			if (FOwner == null)
				throw new EElGoogleDriveDataStorageError(129043,
					"Google Drive data storage not found");

			return FOwner.GetStorage();
		}

		/// <summary>
		/// Loads a list of comment from a JSON object.
		/// </summary>
		/// <param name="Data">A JSON object containing comment properties.</param>
		/// <exception cref="EElGoogleDriveDataStorageError">Unexpected object kind.</exception>
		protected internal void Load(TElJsonObject Data)
		{
			// A missing kind is accepted. Only a present kind that differs, compared
			// case-insensitively, is rejected.
			string Kind = Data.GetStringValue("kind", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringIsEmpty(Kind) && !SBStrUtils.__Global.StringEquals(Kind, "drive#commentList", true))
				throw new EElGoogleDriveDataStorageError(129067,
					"Unexpected object kind: {0}; expected: {1}", Kind, "drive#commentList");

			// Load appends and never replaces, so Refresh can call it once per page and collect
			// every page. Any caller that wants a fresh list must Clear first.
			if (FList == null)
				FList = new System.Collections.ArrayList();

			TElJsonArray Items = Data.GetArrayIfExists("items");
			// FList is already non-null here, so a reply with no items still counts as loaded and
			// does not trigger another fetch.
			if (Items == null || Items.Length == 0)
				return;

			for (int i = 0; i <= Items.Length - 1; i++)
			{
				// Entries that are not JSON objects are skipped.
				TElJsonObject ItemVal = Items.GetObjectIfExists(i);
				if (ItemVal != null)
				{
					TElGoogleDriveComment Comment = new TElGoogleDriveComment(FOwner);
					try
					{
						// If an item fails to load, only that comment is freed before the rethrow.
						// Comments added from earlier items stay in the list.
						Comment.Load(ItemVal, false);
						FList.Add(Comment);
					}
					catch (Exception)
					{
						object tmpVar = Comment;
						SBUtils.__Global.FreeAndNil(ref tmpVar);
						Comment = (TElGoogleDriveComment) tmpVar;
						throw;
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

		protected internal TElGoogleDriveComment GetItem(int Index) 
		{
			if (FList == null)
				Refresh();
			return FList[Index] as TElGoogleDriveComment;
		}

		public TElGoogleDriveComments(TElGoogleDriveDataStorageObject AOwner) 
		{
			FOwner = AOwner;
			FList = null;
		}

		public override void Destroy()
		{
			Clear();
			FOwner = null;
			base.Destroy();
		}

		/// <summary>
		/// Adds a comment to the comment collection.
		/// </summary>
		/// <param name="Content">The content of the comment. This may contain HTML markup.</param>
		/// <returns>New comment index in the list.</returns>
		public int Add(string Content)
		{
			int Result = -1;
			// Loading first makes sure FList exists, and the new comment is appended to the full
			// server list rather than becoming its only entry.
			if (FList == null)
				Refresh();

			// The field list asks only for the properties that the comment's Load reads.
			TElJsonObject Data = GetStorage().CommentInsert(FOwner.ID, Content, "author,commentId,content,createdDate,deleted,htmlContent,kind,modifiedDate,status");
			try
			{
				TElGoogleDriveComment Comment = new TElGoogleDriveComment(FOwner);
				try
				{
					Comment.Load(Data, false);
				}
				catch (Exception)
				{
					object tmpVar = Comment;
					SBUtils.__Global.FreeAndNil(ref tmpVar);
					Comment = (TElGoogleDriveComment) tmpVar;
					throw;
				}

				// Result only comes back as the list index; any failure above propagates instead
				// of returning -1.
				Result = FList.Add(Comment);
			}
			finally
			{
				object tmpVar2 = Data;
				SBUtils.__Global.FreeAndNil(ref tmpVar2);
				Data = (TElJsonObject) tmpVar2;
			}

			return Result;
		}

		/// <summary>
		/// Refreshes the properties of this object with the latest available values obtained from the server.
		/// </summary>
		/// <param name="IncludeDeleted">Indicates whether or not to include deleted comments in the list.</param>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public void Refresh(bool IncludeDeleted = false)
		{
			Refresh(SBUtils.__Global.EmptyDateTime(), IncludeDeleted);
		}

		/// <summary>
		/// Retrieves all file comments newer than the given date.
		/// </summary>
		/// <param name="UpdatedAfter">A date after which to return comments.</param>
		/// <param name="IncludeDeleted">Indicates whether or not to include deleted comments in the list.</param>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public void Refresh(DateTime UpdatedAfter, bool IncludeDeleted = false)
		{
			// Load appends, so without this Clear a refresh would duplicate every comment already
			// held.
			Clear();

			string PageToken = SBStrUtils.__Global.EmptyString;
			// The first request goes out with an empty token. Each reply's nextPageToken is fed
			// into the next request, and the loop ends when a reply has no token.
			do
			{
				TElJsonObject Data = GetStorage().CommentList(FOwner.ID, IncludeDeleted, UpdatedAfter, 0, PageToken,
					"kind,nextPageToken,items(author,commentId,content,createdDate,deleted,htmlContent,kind,modifiedDate,status)");
				try
				{
					Load(Data);
					PageToken = Data.GetStringValue("nextPageToken", SBStrUtils.__Global.EmptyString);
				}
				finally
				{
					object tmpVar = Data;
					SBUtils.__Global.FreeAndNil(ref tmpVar);
					Data = (TElJsonObject) tmpVar;
				}
			} while (!SBStrUtils.__Global.StringIsEmpty(PageToken));
		}

		/// <summary>
		/// Number of items in the list.
		/// </summary>
		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		/// <summary>
		/// A default property allowing access to individual comments from the list.
		/// </summary>
		/// <param name="Index">The index of the comment.</param>
		/// <value>A <see cref="TElGoogleDriveComment"/> instance correspoding to the given index.</value>
		/// <exception cref="EListError">Invalid item index.</exception>
		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElGoogleDriveComment this[int Index]
		{
			get
			{
				return GetItem(Index);
			}
		}

		/// <summary>
		/// Gets the <see cref="TElGoogleDriveDataStorageObject"/> instance this object belongs to.
		/// </summary>
		public TElGoogleDriveDataStorageObject Owner
		{
			get
			{
				return FOwner;
			}
		}
	}
}
