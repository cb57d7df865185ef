using System;
using SBJSON;

namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// Represents a reply to a comment attached to a file or a folder.
	/// </summary>
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElGoogleDriveReply : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// The action the reply performed on the parent comment.
		/// </summary>
		protected internal TSBGoogleDriveReplyAction FAction;

		/// <summary>
		/// The user who left the reply.
		/// </summary>
		protected internal TElGoogleDriveUser FAuthor;

		/// <summary>
		/// The content of the reply. This may contain HTML markup.
		/// </summary>
		protected internal string FContent;

		/// <summary>
		/// The date when the reply was created.
		/// </summary>
		protected internal DateTime FCreatedDate;

		/// <summary>
		/// Indicates whether or not the reply has been deleted. 
		/// If a reply has been deleted the content will be cleared and this value will be true.
		/// </summary>
		protected internal bool FDeleted;

		/// <summary>
		/// The content of the reply with HTML formatting.
		/// </summary>
		protected internal string FHtmlContent;

		/// <summary>
		/// The ID of the reply.
		/// </summary>
		protected internal string FID;

		/// <summary>
		/// The date when the reply was last modified.
		/// </summary>
		protected internal DateTime FModifiedDate;

		/// <summary>
		/// The parent comment of the reply.
		/// </summary>
		protected internal TElGoogleDriveComment FOwner;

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
		/// Loads JSON representation of a reply into the current instance.
		/// </summary>
		/// <param name="Data">A JSON representation of a reply.</param>
		/// <param name="Update">Indicates weather or not nullify instance properties not specified in the JSON string.</param>
		/// <exception cref="EElGoogleDriveDataStorageError">Unexpected object kind.</exception>
		protected internal void Load(TElJsonObject Data, bool Update)
		{
			// A full load resets the author, content, HTML content, ID and dates. FDeleted and
			// FAction are not reset, so they keep their previous values when the JSON omits them.
			if (!Update)
			{
				object tmpVar = FAuthor;
				SBUtils.__Global.FreeAndNil(ref tmpVar);
				FAuthor = (TElGoogleDriveUser) tmpVar;
				SBUtils.__Global.ReleaseString(ref FContent);
				SBUtils.__Global.ReleaseString(ref FHtmlContent);
				SBUtils.__Global.ReleaseString(ref FID);
				FCreatedDate = SBUtils.__Global.EmptyDateTime();
				FModifiedDate = SBUtils.__Global.EmptyDateTime();
			}

			string SDateTime;

			string Kind = Data.GetStringValue("kind", SBStrUtils.__Global.EmptyString);
			// A missing kind is accepted; only a present kind that differs is rejected.
			if (!SBStrUtils.__Global.StringIsEmpty(Kind) && !SBStrUtils.__Global.StringEquals(Kind, "drive#commentReply"))
				throw new EElGoogleDriveDataStorageError(129067,
					"Unexpected object kind: {0}; expected: {1}", Kind, "drive#commentReply");

			// Each field falls back to its current value when its key is missing, so with Update
			// set only the keys present in the JSON change anything.
			FID = Data.GetStringValue("replyId", FID);
			FContent = Data.GetStringValue("content", FContent);
			FHtmlContent = Data.GetStringValue("htmlContent", FHtmlContent);
			FDeleted = Data.GetBooleanValue("deleted", FDeleted);
			// A date is replaced only by a non-empty string. A missing date keeps the current
			// value, which is the empty date after a reset.
			SDateTime = Data.GetStringValue("createdDate", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringIsEmpty(SDateTime))
				FCreatedDate = __Global.ParseGoogleDriveDateTime(SDateTime);

			SDateTime = Data.GetStringValue("modifiedDate", SBStrUtils.__Global.EmptyString);
			if (!SBStrUtils.__Global.StringIsEmpty(SDateTime))
				FModifiedDate = __Global.ParseGoogleDriveDateTime(SDateTime);

			// The verb is matched case-insensitively. Any other or missing verb leaves FAction as
			// it was; it is not set back to no action.
			string Verb = Data.GetStringValue("verb", SBStrUtils.__Global.EmptyString);
			if (SBStrUtils.__Global.StringEquals(Verb, "resolve", true))
				FAction = TSBGoogleDriveReplyAction.gdraResolve;
			else if (SBStrUtils.__Global.StringEquals(Verb, "reopen", true))
				FAction = TSBGoogleDriveReplyAction.gdraReopen;

			TElJsonObject AuthorObj = Data.GetObjectIfExists("author");
			if (AuthorObj != null)
			{
				// An existing author object is reused and fully reloaded. With no author in the
				// JSON, the old author stays on update and is null after a reset.
				if (FAuthor == null)
					FAuthor = new TElGoogleDriveUser();
				FAuthor.Load(AuthorObj, false);
			}
		}

		/// <summary>
		/// Assignment method corresponding to <see cref="Content"/> property.
		/// Change the <see cref="Content"/> property to update the property in the cloud.
		/// </summary>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		protected internal void SetContent(string Value)
		{
			// The server is called only when the content actually differs. FContent is never
			// assigned here; the reply itself is passed to ReplyUpdate as the last argument.
			if (!SBStrUtils.__Global.StringEquals(FContent, Value))
				GetStorage().ReplyUpdate(FOwner.Owner.ID, FOwner.ID, FID, Value, SBStrUtils.__Global.EmptyString, this);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="TElGoogleDriveReply"/> with the specified owner.
		/// </summary>
		/// <param name="AOwner">The parent comment for this reply.</param>
		public TElGoogleDriveReply(TElGoogleDriveComment AOwner) 
		{
			FOwner = AOwner;
			FAction = TSBGoogleDriveReplyAction.gdraNoAction;
			FAuthor = null;
			FContent = SBStrUtils.__Global.EmptyString;
			FCreatedDate = SBUtils.__Global.EmptyDateTime();
			FDeleted = false;
			FHtmlContent = SBStrUtils.__Global.EmptyString;
			FID = SBStrUtils.__Global.EmptyString;
			FModifiedDate = SBUtils.__Global.EmptyDateTime();
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FContent);
			SBUtils.__Global.ReleaseString(ref FHtmlContent);
			SBUtils.__Global.ReleaseString(ref FID);

			object tmpVar = FAuthor;
			SBUtils.__Global.FreeAndNil(ref tmpVar);
			FAuthor = (TElGoogleDriveUser) tmpVar;

			FOwner = null;

			base.Destroy();
		}

		/// <summary>
		/// Assigns property values from another <see cref="TElGoogleDriveReply"/> instance.
		/// </summary>
		/// <param name="Source">A <see cref="TElGoogleDriveReply"/> instance to assign the values from.</param>
		public void Assign(TElGoogleDriveReply Source)
		{
			// A null Source is ignored and leaves this instance unchanged.
			if (Source == null)
				return;

			// The author is copied into this reply's own instance because Destroy frees FAuthor.
			// Sharing Source's object would free it twice.
			if (Source.FAuthor == null)
			{
				object tmpVar = FAuthor;
				SBUtils.__Global.FreeAndNil(ref tmpVar);
				FAuthor = (TElGoogleDriveUser) tmpVar;
			}
			else
			{
				if (FAuthor == null)
					FAuthor = new TElGoogleDriveUser();

				FAuthor.Assign(Source.FAuthor);
			}

			FAction = Source.FAction;
			FContent = Source.FContent;
			FCreatedDate = SBUtils.__Global.DateTimeClone(Source.FCreatedDate);
			FDeleted = Source.FDeleted;
			FHtmlContent = Source.FHtmlContent;
			FID = Source.FID;
			FModifiedDate = SBUtils.__Global.DateTimeClone(Source.FModifiedDate);
		}

		/// <summary>
		/// Clones the current <see cref="TElGoogleDriveReply"/> instance.
		/// </summary>
		/// <returns>A copy of the current instance.</returns>
		public TElGoogleDriveReply Clone()
		{
			// The clone shares the parent comment but is not added to that comment's reply list.
			TElGoogleDriveReply Result = new TElGoogleDriveReply(FOwner);
			Result.Assign(this);

			return Result;
		}

		/// <summary>
		/// Deletes the reply from its owner's list of replies in both local and cloud storage.
		/// </summary>
		/// <remarks>The instance in unusable after this method returns.</remarks>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public void Delete()
		{
			// The server delete runs first. If it throws, the reply stays in the local list and
			// keeps its owner.
			GetStorage().ReplyDelete(FOwner.Owner.ID, FOwner.ID, FID);
			// The reply is removed from the list but not destroyed. Clearing FOwner makes
			// GetStorage throw on any later cloud call.
			FOwner.FReplies.FList.Remove(this);
			FOwner = null;
		}

		/// <summary>
		/// The user who left the reply.
		/// </summary>
		public TElGoogleDriveUser Author
		{
			get
			{
				return FAuthor;
			}
		}

		/// <summary>
		/// The content of the reply. This may contain HTML markup.
		/// </summary>
		/// <exception cref="EOAuth2Error">OAuth2 server returned an error.</exception>
		/// <exception cref="ENetHTTPClientError">HTTP client error.</exception>
		public string Content
		{
			get
			{
				return FContent;
			}
			set
			{
				SetContent(value);
			}
		}

		/// <summary>
		/// The date when the reply was created.
		/// </summary>
		public DateTime CreatedDate
		{
			get
			{
				return FCreatedDate;
			}
		}

		/// <summary>
		/// Indicates whether or not the reply has been deleted. 
		/// If a reply has been deleted the content will be cleared and this value will be true.
		/// </summary>
		public bool Deleted
		{
			get
			{
				return FDeleted;
			}
		}

		/// <summary>
		/// The content of the reply with HTML formatting.
		/// </summary>
		public string HtmlContent
		{
			get
			{
				return FHtmlContent;
			}
		}

		/// <summary>
		/// The ID of the reply.
		/// </summary>
		public string ID
		{
			get
			{
				return FID;
			}
		}

		/// <summary>
		/// The date when the reply was last modified.
		/// </summary>
		public DateTime ModifiedDate
		{
			get
			{
				return FModifiedDate;
			}
		}

		/// <summary>
		/// The parent comment of the reply.
		/// </summary>
		public TElGoogleDriveComment Owner
		{
			get
			{
				return FOwner;
			}
		}
	}
}
