using System;
using System.IO;
using System.Text;
using SBDataStorage;
using SBHTTPSClient;
using SBJSON;
using SBStrUtils;

namespace SBGoogleDriveDataStorage
{
	/// <summary>
	/// The drive v2 store. Its objects (folders, files, documents, their permissions, properties and
	/// comments) call it for every request. Requests carry AccessToken as the OAuth2 bearer token and
	/// go to GoogleDriveRootUrl and GoogleDriveUploadUrl; ServiceURL, when set, takes the place of their
	/// scheme and host (a local stand-in of the service). Security metadata is embedded in the content.
	/// </summary>
	public class TElGoogleDriveDataStorage : TElCustomDataStorage
	{
		protected internal string FAccessToken = "";
		protected internal string FServiceURL = "";
		protected internal TElHTTPSClient FHttpClient;
		protected internal MemoryStream FHttpOutput;

		public TElGoogleDriveDataStorage()
		{
			FEmbeddedMetadataMode = true;
			FOverwrite = true;
		}

		public override void Destroy()
		{
			SetHttpClient(null);
			base.Destroy();
		}

		/// <summary>
		/// The buffer is detached from the old client only while that client still writes into it.
		/// </summary>
		protected internal void SetHttpClient(TElHTTPSClient Value)
		{
			if (FHttpClient != null && FHttpClient.OutputStream == FHttpOutput)
				FHttpClient.OutputStream = null;
			object Tmp = FHttpOutput;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FHttpOutput = null;
			FHttpClient = Value;
		}

		/// <summary>
		/// The URL with its scheme and host replaced by ServiceURL when that is set; else as given.
		/// </summary>
		protected internal string ToServiceURL(string Url)
		{
			return RedirectToServiceURL(FServiceURL, Url);
		}

		/// <summary>
		/// Root (GoogleDriveRootUrl or GoogleDriveUploadUrl) + Path + "?", then fields and the Query
		/// name/value pairs whose values are not empty, each URL-encoded.
		/// </summary>
		protected internal string ComposeUrl(string Root, string Path, string Fields, params string[] Query)
		{
			StringBuilder Url = new StringBuilder(Root);
			Url.Append(Path).Append('?');
			if (!SBStrUtils.__Global.StringIsEmpty(Fields))
				Url.Append(__Global.CFields).Append('=').Append(SBEncoding.__Global.URLEncode(Fields)).Append('&');
			for (int i = 0; i + 1 < Query.Length; i += 2)
				if (!SBStrUtils.__Global.StringIsEmpty(Query[i + 1]))
					Url.Append(Query[i]).Append('=').Append(SBEncoding.__Global.URLEncode(Query[i + 1])).Append('&');
			return Url.ToString(0, Url.Length - 1);
		}

		static string BoolStr(bool Value)
		{
			return Value ? __Global.CTrue : __Global.CFalse;
		}

		/// <summary>
		/// One request with the bearer token. A non-empty ETag goes out as If-Match (reads are sent
		/// unconditionally). PATCH travels as POST with X-HTTP-Method-Override. The reply body goes to
		/// Output, or to the component's buffer. Returns the HTTP status.
		/// </summary>
		protected internal int PerformRequest(string Method, string Url, string ETag, Stream Body, string ContentType, Stream Output)
		{
			if (FHttpClient == null)
				throw new EElGoogleDriveDataStorageError(129039, __Global.SHttpClientNotFound);
			if (FHttpOutput == null)
				FHttpOutput = new MemoryStream();
			SBStreams.__Global.StreamClear(FHttpOutput);
			FHttpClient.OutputStream = Output ?? FHttpOutput;
			FHttpClient.RequestParameters.Password = FAccessToken;
			FHttpClient.UseOAuth2 = true;
			FHttpClient.RequestParameters.ContentType = ContentType ?? "";
			FHttpClient.RequestParameters.IfMatch = ETag ?? "";
			FHttpClient.RequestParameters.CustomHeaders.Clear();
			if (Method == __Global.GoogleDrivePatchVerb)
			{
				FHttpClient.RequestParameters.CustomHeaders.Add(__Global.GoogleDriveMethodOverride + ": " + __Global.GoogleDrivePatchVerb);
				Method = "POST";
			}
			Url = ToServiceURL(Url);
			try
			{
				if (Method == "GET")
					return FHttpClient.Get(Url);
				if (Method == "DELETE")
					return FHttpClient.Delete(Url);
				return FHttpClient.CustomRequest(Url, Method, Body ?? new MemoryStream(), false);
			}
			finally
			{
				FHttpClient.RequestParameters.ContentType = "";
				FHttpClient.RequestParameters.IfMatch = "";
				FHttpClient.RequestParameters.CustomHeaders.Clear();
				FHttpClient.OutputStream = FHttpOutput;
			}
		}

		/// <summary>
		/// The buffered reply as a JSON object; an empty body gives null when AllowEmpty, else error.
		/// </summary>
		protected internal TElJsonObject ParseServerResponse(bool AllowEmpty)
		{
			if (SBStreams.__Global.StreamSize(FHttpOutput) == 0)
			{
				if (AllowEmpty)
					return null;
				throw new EElGoogleDriveDataStorageError(129069, __Global.SEmptyServerResponse);
			}
			FHttpOutput.Position = 0;
			byte[] Data = SBStreams.__Global.StreamReadAll(FHttpOutput);
			TElJsonEntity Result;
			try
			{
				Result = TElJsonEntity.Read(Data);
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				Result = null;
			}
			if (!(Result is TElJsonObject))
			{
				if (AllowEmpty)
					return null;
				throw new EElGoogleDriveDataStorageError(129069, __Global.SInvalidServerResponse);
			}
			return (TElJsonObject)Result;
		}

		/// <summary>
		/// A status outside 2xx raises EElGoogleDriveServerError from the reply's "error" object, or,
		/// without one, the plain HTTP failure. Else the reply (null when empty and AllowEmpty).
		/// </summary>
		protected internal TElJsonObject CheckResponse(int Status, bool AllowEmpty)
		{
			bool Failed = Status < 200 || Status > 299;
			TElJsonObject Response = ParseServerResponse(AllowEmpty || Failed);
			if (!Failed)
				return Response;
			TElJsonObject Error = Response != null ? Response.GetObjectIfExists(__Global.CError) : null;
			if (Error != null)
				throw new EElGoogleDriveServerError(129072, Status, Error);
			throw new EElGoogleDriveDataStorageError(129029, __Global.SHttpRequestFailed, Status, FHttpClient.ServerReasonPhrase);
		}

		/// <summary>
		/// A request whose body, if any, is the JSON Entry; returns the reply checked by CheckResponse.
		/// </summary>
		protected internal TElJsonObject PerformJson(string Method, string Url, string ETag, TElJsonObject Entry, bool AllowEmpty)
		{
			MemoryStream Body = null;
			if (Entry != null)
			{
				Body = new MemoryStream();
				Entry.Write(Body);
				Body.Position = 0;
			}
			return CheckResponse(PerformRequest(Method, Url, ETag, Body, Entry != null ? "application/json" : "", null), AllowEmpty);
		}

		/// <summary>
		/// Hands the reply to Load (Update when a field list was asked for) and frees it; without a
		/// target the caller gets the reply.
		/// </summary>
		protected internal static TElJsonObject LoadReply(TElJsonObject Reply, string Fields, Action<TElJsonObject, bool> Load)
		{
			if (Load == null || Reply == null)
				return Reply;
			try
			{
				Load(Reply, !SBStrUtils.__Global.StringIsEmpty(Fields));
			}
			finally
			{
				object Tmp = Reply;
				SBUtils.__Global.FreeAndNil(ref Tmp);
			}
			return null;
		}

		protected internal string FileUrl(string FileID, string Path)
		{
			return __Global.GoogleDriveFilesUrl + (SBStrUtils.__Global.StringIsEmpty(FileID) ? "" : "/" + SBEncoding.__Global.URLEncode(FileID)) + Path;
		}

		/// <summary>
		/// A folder, a document (any other vnd.google-apps type) or a file, by the entry's mimeType.
		/// </summary>
		protected internal TElGoogleDriveDataStorageObject CreateDataObject(TElJsonObject Data)
		{
			string Mime = Data.GetStringValue(__Global.CMimeType);
			if (SBStrUtils.__Global.StringEquals(Mime, __Global.CMimeTypeFolder))
				return new TElGoogleDriveFolder(this);
			if (SBStrUtils.__Global.StringStartsWith(Mime, __Global.CMimeTypeDocumentPrefix))
				return new TElGoogleDocument(this);
			return new TElGoogleDriveFile(this);
		}

		/// <summary>
		/// A new object loaded from a file entry; the entry is freed.
		/// </summary>
		protected internal TElGoogleDriveDataStorageObject LoadDataObject(TElJsonObject Data)
		{
			TElGoogleDriveDataStorageObject Result = null;
			try
			{
				Result = CreateDataObject(Data);
				Result.Load(Data, false);
			}
			catch (Exception)
			{
				object Tmp = Result;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				throw;
			}
			finally
			{
				object Tmp = Data;
				SBUtils.__Global.FreeAndNil(ref Tmp);
			}
			return Result;
		}

		// files

		protected internal TElJsonObject FileGet(string FileID, string ETag, string Fields, bool UpdateViewedDate, TElGoogleDriveDataStorageObject Obj)
		{
			TElJsonObject Reply = PerformJson("GET", ComposeUrl(FileUrl(FileID, ""), "", Fields, __Global.CUpdateViewedDate, BoolStr(UpdateViewedDate)), "", null, false);
			return LoadReply(Reply, Fields, Obj == null ? null : new Action<TElJsonObject, bool>(Obj.Load));
		}

		/// <summary>
		/// files.patch: Entry holds the changed members; the updated entry is loaded into Obj.
		/// </summary>
		protected internal TElJsonObject FilePatch(string FileID, string ETag, bool NewRevision, bool Pinned, bool SetModifiedDate, bool UpdateViewedDate, TElJsonObject Entry, string Fields, TElGoogleDriveDataStorageObject Obj)
		{
			string Url = ComposeUrl(FileUrl(FileID, ""), "", Fields, __Global.CNewRevision, BoolStr(NewRevision), __Global.CPinned, BoolStr(Pinned),
				__Global.CSetModifiedDate, BoolStr(SetModifiedDate), __Global.CUpdateViewedDate, BoolStr(UpdateViewedDate));
			return LoadReply(PerformJson(__Global.GoogleDrivePatchVerb, Url, ETag, Entry, false), Fields, Obj == null ? null : new Action<TElJsonObject, bool>(Obj.Load));
		}

		protected internal TElJsonObject FileAction(string FileID, string ETag, string Path, string Fields, TElGoogleDriveDataStorageObject Obj)
		{
			TElJsonObject Reply = PerformJson("POST", ComposeUrl(FileUrl(FileID, Path), "", Fields), ETag, null, false);
			return LoadReply(Reply, Fields, Obj == null ? null : new Action<TElJsonObject, bool>(Obj.Load));
		}

		protected internal TElJsonObject FileTouch(string FileID, string ETag, string Fields, TElGoogleDriveDataStorageObject Obj)
		{
			return FileAction(FileID, ETag, __Global.GoogleDriveTouchPath, Fields, Obj);
		}

		protected internal TElJsonObject FileTrash(string FileID, string ETag, string Fields, TElGoogleDriveDataStorageObject Obj)
		{
			return FileAction(FileID, ETag, __Global.GoogleDriveTrashPath, Fields, Obj);
		}

		protected internal TElJsonObject FileUntrash(string FileID, string ETag, string Fields, TElGoogleDriveDataStorageObject Obj)
		{
			return FileAction(FileID, ETag, __Global.GoogleDriveUntrashPath, Fields, Obj);
		}

		/// <summary>
		/// The entry of a new object or copy: title, description, mime type, labels and parents.
		/// </summary>
		protected internal static TElJsonObject NewEntry(string Name, string Description, string MimeType, bool Hidden, bool Restricted, bool Starred, bool Trashed, bool Viewed, string[] Parents)
		{
			TElJsonObject Entry = new TElJsonObject();
			if (!SBStrUtils.__Global.StringIsEmpty(Name))
				Entry.SetStringValue(__Global.CTitle, Name);
			if (!SBStrUtils.__Global.StringIsEmpty(Description))
				Entry.SetStringValue(__Global.CDescription, Description);
			if (!SBStrUtils.__Global.StringIsEmpty(MimeType))
				Entry.SetStringValue(__Global.CMimeType, MimeType);
			TElJsonObject Labels = new TElJsonObject();
			Labels.SetBooleanValue(__Global.CHidden, Hidden);
			Labels.SetBooleanValue(__Global.CRestricted, Restricted);
			Labels.SetBooleanValue(__Global.CStarred, Starred);
			Labels.SetBooleanValue(__Global.CTrashed, Trashed);
			Labels.SetBooleanValue(__Global.CViewed, Viewed);
			Entry.set_Value(__Global.CLabels, Labels);
			if (Parents != null && Parents.Length > 0)
				Entry.SetArray(__Global.CParents, ParentsArray(Parents));
			return Entry;
		}

		protected internal static TElJsonArray ParentsArray(string[] Parents)
		{
			TElJsonArray Result = new TElJsonArray();
			for (int i = 0; i < Parents.Length; i++)
			{
				TElJsonObject Parent = new TElJsonObject();
				Parent.SetStringValue(__Global.CId, Parents[i]);
				Result.Append(Parent);
			}
			return Result;
		}

		/// <summary>
		/// files.insert: the entry alone (Content null), or the entry and Content as one
		/// multipart/related upload.
		/// </summary>
		internal TElJsonObject FileInsert(TElGoogleDriveCreateParams Params, Stream Content, long Count)
		{
			TElJsonObject Entry = NewEntry(Params.Name, Params.Description, Params.MimeType, Params.Hidden, Params.Restricted, Params.Starred, Params.Trashed, Params.Viewed, Params.Parents);
			try
			{
				if (Content == null)
					return PerformJson("POST", ComposeUrl(FileUrl("", ""), "", Params.Fields, __Global.CPinned, BoolStr(Params.Pinned)), "", Entry, false);
				string Boundary = "part_" + Guid.NewGuid().ToString("N");
				MemoryStream Body = new MemoryStream();
				WriteText(Body, "--" + Boundary + "\r\n" + __Global.CContentType + ": application/json; charset=UTF-8\r\n\r\n");
				Entry.Write(Body);
				WriteText(Body, "\r\n--" + Boundary + "\r\n" + __Global.CContentType + ": " + Params.MimeType + "\r\n\r\n");
				SBStreams.__Global.CopyStream(Content, Body, Count);
				WriteText(Body, "\r\n--" + Boundary + "--\r\n");
				Body.Position = 0;
				string Url = ComposeUrl(__Global.GoogleDriveUploadUrl, __Global.GoogleDriveFilesPath, Params.Fields, __Global.CUploadType, __Global.CMultipart, __Global.CPinned, BoolStr(Params.Pinned));
				return CheckResponse(PerformRequest("POST", Url, "", Body, __Global.CMultipartRelated + "; " + __Global.CBoundary + "=" + Boundary, null), false);
			}
			finally
			{
				object Tmp = Entry;
				SBUtils.__Global.FreeAndNil(ref Tmp);
			}
		}

		static void WriteText(Stream S, string Text)
		{
			byte[] B = Encoding.UTF8.GetBytes(Text);
			S.Write(B, 0, B.Length);
		}

		/// <summary>
		/// files.update with uploadType=media: the content of an existing file, loaded back into Obj.
		/// </summary>
		protected internal void FileUpdateContent(TElGoogleDriveFile Obj, Stream Content, long Count)
		{
			MemoryStream Body = new MemoryStream();
			SBStreams.__Global.CopyStream(Content, Body, Count);
			Body.Position = 0;
			string Url = ComposeUrl(__Global.GoogleDriveUploadUrl, __Global.GoogleDriveFilesPath + "/" + SBEncoding.__Global.URLEncode(Obj.FID), "", __Global.CUploadType, __Global.CMedia);
			string Mime = SBStrUtils.__Global.StringIsEmpty(Obj.FMimeType) ? __Global.CApplicationOctetStream : Obj.FMimeType;
			LoadReply(CheckResponse(PerformRequest("PUT", Url, Obj.FETag, Body, Mime, null), false), "", Obj.Load);
		}

		/// <summary>
		/// Called before a file's ID is handed out: a file left with a resumable upload URL is loaded
		/// again from the service, which gives its final entry. Uploads here go in one request
		/// (FileInsert, FileUpdateContent), so they leave none.
		/// </summary>
		protected internal void FinishUploading(TElGoogleDriveFile Obj)
		{
			if (!SBStrUtils.__Global.StringIsEmpty(Obj.FResumableUploadUrl))
				FileGet(Obj.FID, "", "", false, Obj);
		}

		protected internal TElGoogleDriveFolder CreateFolder(TElGoogleDriveFolder Parent, string Name, string Description)
		{
			return (TElGoogleDriveFolder)CreateObject(Parent, Name, Description, __Global.CMimeTypeFolder, false, false, false, null);
		}

		/// <summary>
		/// A new object in Parent. Folders and documents are created by their entry alone and cannot
		/// be protected; a file is written empty through Handler (protected when one is given).
		/// </summary>
		protected internal TElGoogleDriveDataStorageObject CreateObject(TElGoogleDriveFolder Parent, string Name, string Description, string MimeType, bool Hidden, bool Restricted, bool Starred, TElCustomDataStorageSecurityHandler Handler)
		{
			if (SBStrUtils.__Global.StringIsEmpty(MimeType))
				MimeType = __Global.CApplicationOctetStream;
			TElGoogleDriveCreateParams Params = new TElGoogleDriveCreateParams(Name, Description, MimeType, Hidden, Restricted, Starred, false, false, new string[] { Parent.ID }, false, "");
			try
			{
				if (SBStrUtils.__Global.StringStartsWith(MimeType, __Global.CMimeTypeDocumentPrefix))
				{
					if (Handler != null)
						throw new EElGoogleDriveDataStorageError(129030, __Global.SNotSecurableObject);
					DSStartOperation(TSBDataStorageOperation.dsoWriteInfo);
					Params.FObj = LoadDataObject(FileInsert(Params, null, 0));
					DSFinishOperation(TSBDataStorageOperation.dsoWriteInfo);
				}
				else
					DSWriteObject(new MemoryStream(), 0, null, Params, Handler);
				TElGoogleDriveDataStorageObject Result = Params.FObj;
				Params.FObj = null;
				return Result;
			}
			finally
			{
				Params.Destroy();
			}
		}

		protected internal void RenameObject(TElGoogleDriveDataStorageObject Obj, string NewName)
		{
			TElJsonObject Entry = new TElJsonObject();
			Entry.SetStringValue(__Global.CTitle, NewName);
			FilePatch(Obj.FID, Obj.FETag, false, false, false, false, Entry, "", Obj);
		}

		protected internal void MoveObject(TElGoogleDriveDataStorageObject Obj, TElGoogleDriveFolder Destination)
		{
			MoveObject(Obj, new TElGoogleDriveFolder[] { Destination });
		}

		/// <summary>
		/// The object's parents become the given folders.
		/// </summary>
		protected internal void MoveObject(TElGoogleDriveDataStorageObject Obj, TElGoogleDriveFolder[] Destinations)
		{
			string[] Parents = new string[Destinations.Length];
			for (int i = 0; i < Destinations.Length; i++)
				Parents[i] = Destinations[i].ID;
			TElJsonObject Entry = new TElJsonObject();
			Entry.SetArray(__Global.CParents, ParentsArray(Parents));
			FilePatch(Obj.FID, Obj.FETag, false, false, false, false, Entry, "", Obj);
		}

		/// <summary>
		/// A copy of Obj (same title, description and labels) in Destination; the content is copied as
		/// stored, embedded security metadata included.
		/// </summary>
		protected internal TElGoogleDriveDataStorageObject CopyObject(TElGoogleDriveDataStorageObject Obj, TElGoogleDriveFolder Destination)
		{
			TElGoogleDriveCopyParams Params = new TElGoogleDriveCopyParams(Obj.FName, Obj.FDescription, Obj.FHidden, Obj.FRestricted, Obj.FStarred, false, Obj.FViewed, new string[] { Destination.ID }, false, "");
			try
			{
				return (TElGoogleDriveDataStorageObject)DSRawCopyObject(Obj, Params, SBUtils.__Global.EmptyArray(), true, DSDefaultProgressFunc);
			}
			finally
			{
				Params.Destroy();
			}
		}

		/// <summary>
		/// Writes the object's thumbnail to Stream; false when the service gives it none.
		/// </summary>
		protected internal bool GetObjectThumbnail(TElGoogleDriveDataStorageObject Obj, Stream Stream)
		{
			if (SBStrUtils.__Global.StringIsEmpty(Obj.FThumbnailLink))
				return false;
			int Status = PerformRequest("GET", Obj.FThumbnailLink, "", null, "", Stream);
			if (Status != 200)
				throw new EElGoogleDriveDataStorageError(129029, __Global.SHttpRequestFailed, Status, FHttpClient.ServerReasonPhrase);
			return true;
		}

		/// <summary>
		/// files.list with the q expression "'ID' in parents and trashed = ..." and the extra terms.
		/// </summary>
		protected internal void ListChildren(TElGoogleDriveFolder Folder, bool Trashed, string Terms, TElDataStorageObjectList Objects)
		{
			string Query = "'" + QuoteQuery(Folder.ID) + "' in " + __Global.CParents + " and " + __Global.CTrashed + " = " + BoolStr(Trashed) + Terms;
			TElGoogleDriveListParams Params = new TElGoogleDriveListParams(Query, "", "", 0);
			try
			{
				DSList(Params, Objects);
			}
			finally
			{
				Params.Destroy();
			}
		}

		static string QuoteQuery(string S)
		{
			return S.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		protected internal void List(TElGoogleDriveFolder Folder, TElDataStorageObjectList Objects)
		{
			ListChildren(Folder, false, "", Objects);
		}

		protected internal void List(TElGoogleDriveFolder Folder, string ObjectName, TElDataStorageObjectList Objects)
		{
			ListChildren(Folder, false, " and " + __Global.CTitle + " = '" + QuoteQuery(ObjectName) + "'", Objects);
		}

		protected internal void ListFolders(TElGoogleDriveFolder Folder, TElDataStorageObjectList Objects)
		{
			ListChildren(Folder, false, " and " + __Global.CMimeType + " = '" + __Global.CMimeTypeFolder + "'", Objects);
		}

		protected internal void ListTrashed(TElGoogleDriveFolder Folder, TElDataStorageObjectList Objects)
		{
			ListChildren(Folder, true, "", Objects);
		}

		// the account

		protected internal TElJsonObject AboutGet(string Fields, TElGoogleDriveAccountInfo Info)
		{
			TElJsonObject Reply = PerformJson("GET", ComposeUrl(__Global.GoogleDriveRootUrl + __Global.GoogleDriveAboutPath, "", Fields), "", null, false);
			return LoadReply(Reply, Fields, Info == null ? null : new Action<TElJsonObject, bool>(Info.Load));
		}

		// comments and replies

		protected internal string CommentUrl(string FileID, string CommentID, string Path)
		{
			return FileUrl(FileID, __Global.GoogleDriveCommentsPath) + (SBStrUtils.__Global.StringIsEmpty(CommentID) ? "" : "/" + SBEncoding.__Global.URLEncode(CommentID)) + Path;
		}

		protected internal TElJsonObject CommentList(string FileID, bool IncludeDeleted, DateTime UpdatedAfter, int MaxResults, string PageToken, string Fields)
		{
			string Url = ComposeUrl(CommentUrl(FileID, "", ""), "", Fields, __Global.CIncludeDeleted, BoolStr(IncludeDeleted),
				__Global.CUpdatedMin, SBUtils.__Global.IsEmptyDateTime(UpdatedAfter) ? "" : SBUtils.__Global.DateTimeToRFC3339(UpdatedAfter, true),
				__Global.CMaxResults, MaxResults > 0 ? MaxResults.ToString() : "", __Global.CPageToken, PageToken);
			return PerformJson("GET", Url, "", null, false);
		}

		protected internal TElJsonObject CommentInsert(string FileID, string Content, string Fields)
		{
			TElJsonObject Entry = new TElJsonObject();
			Entry.SetStringValue(__Global.CContent, Content);
			return PerformJson("POST", ComposeUrl(CommentUrl(FileID, "", ""), "", Fields), "", Entry, false);
		}

		protected internal TElJsonObject CommentGet(string FileID, string CommentID, bool IncludeDeleted, string Fields, TElGoogleDriveComment Comment)
		{
			TElJsonObject Reply = PerformJson("GET", ComposeUrl(CommentUrl(FileID, CommentID, ""), "", Fields, __Global.CIncludeDeleted, BoolStr(IncludeDeleted)), "", null, false);
			return LoadReply(Reply, Fields, Comment == null ? null : new Action<TElJsonObject, bool>(Comment.Load));
		}

		protected internal TElJsonObject CommentUpdate(string FileID, string CommentID, string Content, string Fields, TElGoogleDriveComment Comment)
		{
			TElJsonObject Entry = new TElJsonObject();
			Entry.SetStringValue(__Global.CContent, Content);
			TElJsonObject Reply = PerformJson(__Global.GoogleDrivePatchVerb, ComposeUrl(CommentUrl(FileID, CommentID, ""), "", Fields), "", Entry, false);
			return LoadReply(Reply, Fields, Comment == null ? null : new Action<TElJsonObject, bool>(Comment.Load));
		}

		protected internal void CommentDelete(string FileID, string CommentID)
		{
			PerformJson("DELETE", CommentUrl(FileID, CommentID, ""), "", null, true);
		}

		protected internal string ReplyUrl(string FileID, string CommentID, string ReplyID)
		{
			return CommentUrl(FileID, CommentID, __Global.GoogleDriveRepliesPath) + (SBStrUtils.__Global.StringIsEmpty(ReplyID) ? "" : "/" + SBEncoding.__Global.URLEncode(ReplyID));
		}

		protected internal TElJsonObject ReplyList(string FileID, string CommentID, bool IncludeDeleted, int MaxResults, string PageToken, string Fields)
		{
			string Url = ComposeUrl(ReplyUrl(FileID, CommentID, ""), "", Fields, __Global.CIncludeDeleted, BoolStr(IncludeDeleted),
				__Global.CMaxResults, MaxResults > 0 ? MaxResults.ToString() : "", __Global.CPageToken, PageToken);
			return PerformJson("GET", Url, "", null, false);
		}

		/// <summary>
		/// A reply; a non-empty Verb ("resolve", "reopen") also changes the comment's status.
		/// </summary>
		protected internal TElJsonObject ReplyInsert(string FileID, string CommentID, string Content, string Verb, string Fields)
		{
			TElJsonObject Entry = new TElJsonObject();
			Entry.SetStringValue(__Global.CContent, Content);
			if (!SBStrUtils.__Global.StringIsEmpty(Verb))
				Entry.SetStringValue(__Global.CVerb, Verb);
			return PerformJson("POST", ComposeUrl(ReplyUrl(FileID, CommentID, ""), "", Fields), "", Entry, false);
		}

		protected internal TElJsonObject ReplyUpdate(string FileID, string CommentID, string ReplyID, string Content, string Fields, TElGoogleDriveReply Reply)
		{
			TElJsonObject Entry = new TElJsonObject();
			Entry.SetStringValue(__Global.CContent, Content);
			TElJsonObject Result = PerformJson(__Global.GoogleDrivePatchVerb, ComposeUrl(ReplyUrl(FileID, CommentID, ReplyID), "", Fields), "", Entry, false);
			return LoadReply(Result, Fields, Reply == null ? null : new Action<TElJsonObject, bool>(Reply.Load));
		}

		protected internal void ReplyDelete(string FileID, string CommentID, string ReplyID)
		{
			PerformJson("DELETE", ReplyUrl(FileID, CommentID, ReplyID), "", null, true);
		}

		// permissions

		protected internal string PermissionUrl(string FileID, string PermissionID)
		{
			return FileUrl(FileID, __Global.GoogleDrivePermissionsPath) + (SBStrUtils.__Global.StringIsEmpty(PermissionID) ? "" : "/" + SBEncoding.__Global.URLEncode(PermissionID));
		}

		protected internal TElJsonObject PermissionList(string FileID, string ETag, string Fields)
		{
			return PerformJson("GET", ComposeUrl(PermissionUrl(FileID, ""), "", Fields), "", null, false);
		}

		protected internal TElJsonObject PermissionGet(string FileID, string PermissionID, string ETag, string Fields, TElGoogleDrivePermission Permission)
		{
			TElJsonObject Reply = PerformJson("GET", ComposeUrl(PermissionUrl(FileID, PermissionID), "", Fields), "", null, false);
			return LoadReply(Reply, Fields, Permission == null ? null : new Action<TElJsonObject, bool>(Permission.Load));
		}

		/// <summary>
		/// permissions.insert: grants Role to Value (an e-mail address or domain; none for anyone).
		/// </summary>
		protected internal TElJsonObject PermissionInsert(string FileID, string ETag, TSBGoogleDriveUserRole Role, TSBGoogleDrivePermissionScope Scope, string Value, string[] AdditionalRoles, bool WithLink, string EMailMessage, bool SendNotificationEMails, string Fields)
		{
			TElJsonObject Entry = new TElJsonObject();
			Entry.SetStringValue(__Global.CRole, __Global.UserRoleToStr(Role));
			Entry.SetStringValue(__Global.CType, __Global.AccountTypeToStr(Scope));
			if (!SBStrUtils.__Global.StringIsEmpty(Value))
				Entry.SetStringValue(__Global.CValue, Value);
			Entry.SetArray(__Global.CAdditionalRoles, __Global.StringArrayToJsonArray(AdditionalRoles));
			Entry.SetBooleanValue(__Global.CWithLink, WithLink);
			string Url = ComposeUrl(PermissionUrl(FileID, ""), "", Fields, __Global.CSendNotificationEMails, BoolStr(SendNotificationEMails),
				__Global.CEMailMessage, SendNotificationEMails ? EMailMessage : "");
			return PerformJson("POST", Url, "", Entry, false);
		}

		/// <summary>
		/// permissions.patch: the role (when UpdateRole) and the additional roles (when
		/// UpdateAdditionalRoles); TransferOwnership makes the grantee the owner.
		/// </summary>
		protected internal TElJsonObject PermissionSet(string FileID, string PermissionID, string ETag, TSBGoogleDriveUserRole Role, string[] AdditionalRoles, bool UpdateRole, bool UpdateAdditionalRoles, bool TransferOwnership, string Fields, TElGoogleDrivePermission Permission)
		{
			TElJsonObject Entry = new TElJsonObject();
			if (UpdateRole)
				Entry.SetStringValue(__Global.CRole, __Global.UserRoleToStr(Role));
			if (UpdateAdditionalRoles)
				Entry.SetArray(__Global.CAdditionalRoles, __Global.StringArrayToJsonArray(AdditionalRoles));
			string Url = ComposeUrl(PermissionUrl(FileID, PermissionID), "", Fields, __Global.CTransferOwnership, BoolStr(TransferOwnership));
			TElJsonObject Reply = PerformJson(__Global.GoogleDrivePatchVerb, Url, ETag, Entry, false);
			return LoadReply(Reply, Fields, Permission == null ? null : new Action<TElJsonObject, bool>(Permission.Load));
		}

		protected internal void PermissionDelete(string FileID, string PermissionID, string ETag)
		{
			PerformJson("DELETE", PermissionUrl(FileID, PermissionID), ETag, null, true);
		}

		// custom properties

		protected internal string PropertyUrl(string FileID, string Key)
		{
			return FileUrl(FileID, __Global.GoogleDrivePropertiesPath) + (SBStrUtils.__Global.StringIsEmpty(Key) ? "" : "/" + SBEncoding.__Global.URLEncode(Key));
		}

		static string VisibilityStr(TSBGoogleDrivePropertyVisibility Visibility)
		{
			return Visibility == TSBGoogleDrivePropertyVisibility.gdpvPublic ? __Global.CPublic : __Global.CPrivate;
		}

		protected internal TElJsonObject PropertyList(string FileID, string ETag, string Fields)
		{
			return PerformJson("GET", ComposeUrl(PropertyUrl(FileID, ""), "", Fields), "", null, false);
		}

		protected internal TElJsonObject PropertyGet(string FileID, string Key, TSBGoogleDrivePropertyVisibility Visibility, string ETag, string Fields, bool Update, TElGoogleDriveProperty Prop)
		{
			TElJsonObject Reply = PerformJson("GET", ComposeUrl(PropertyUrl(FileID, Key), "", Fields, __Global.CVisibility, VisibilityStr(Visibility)), "", null, false);
			if (Prop == null)
				return Reply;
			return LoadReply(Reply, Fields, delegate(TElJsonObject Data, bool U) { Prop.Load(Data, Update); });
		}

		/// <summary>
		/// properties.insert, which adds the property or replaces the value of the one with this key
		/// and visibility; the stored property is loaded into Prop.
		/// </summary>
		protected internal TElJsonObject PropertySet(string FileID, string Key, TSBGoogleDrivePropertyVisibility Visibility, string Value, string ETag, string Fields, TElGoogleDriveProperty Prop)
		{
			TElJsonObject Entry = new TElJsonObject();
			Entry.SetStringValue(__Global.CKey, Key);
			Entry.SetStringValue(__Global.CValue, Value);
			Entry.SetStringValue(__Global.CVisibility, VisibilityStr(Visibility));
			TElJsonObject Reply = PerformJson("POST", ComposeUrl(PropertyUrl(FileID, ""), "", Fields), "", Entry, false);
			if (Prop == null)
				return Reply;
			return LoadReply(Reply, Fields, delegate(TElJsonObject Data, bool U) { Prop.Load(Data, false); });
		}

		protected internal void PropertyDelete(string FileID, string Key, TSBGoogleDrivePropertyVisibility Visibility, string ETag)
		{
			PerformJson("DELETE", ComposeUrl(PropertyUrl(FileID, Key), "", "", __Global.CVisibility, VisibilityStr(Visibility)), "", null, true);
		}

		// the data storage operations

		/// <summary>
		/// No Data: the root folder. TElGoogleDriveAcquireParams: the object of that ID.
		/// </summary>
		protected internal override TElCustomDataStorageObject DSAcquireObject(object Data)
		{
			TElGoogleDriveAcquireParams Params = Data as TElGoogleDriveAcquireParams;
			if (Data != null && Params == null)
				throw new EElGoogleDriveDataStorageError(129030, __Global.SInvalidOperationParameter);
			DSStartOperation(TSBDataStorageOperation.dsoReadInfo);
			TElCustomDataStorageObject Result = Params == null
				? LoadDataObject(FileGet(__Global.GoogleDriveRootId, "", "", false, null))
				: LoadDataObject(FileGet(Params.ID, Params.ETag, Params.Fields, Params.UpdateViewedDate, null));
			DSFinishOperation(TSBDataStorageOperation.dsoReadInfo);
			return Result;
		}

		/// <summary>
		/// Lists by TElGoogleDriveListParams (no Data: the root folder's children). With MaxResults 0
		/// every page is read; else one page, and its nextPageToken is kept in the params.
		/// </summary>
		protected internal override void DSList(object Data, TElDataStorageObjectList Objects)
		{
			TElGoogleDriveListParams Params = Data as TElGoogleDriveListParams;
			if (Data != null && Params == null)
				throw new EElGoogleDriveDataStorageError(129030, __Global.SInvalidOperationParameter);
			string Query = Params != null ? Params.Query : "'" + __Global.GoogleDriveRootId + "' in " + __Global.CParents + " and " + __Global.CTrashed + " = " + __Global.CFalse;
			string Token = Params != null ? Params.PageToken : "";
			int Max = Params != null ? Params.MaxResults : 0;
			DSStartOperation(TSBDataStorageOperation.dsoList);
			do
			{
				string Url = ComposeUrl(FileUrl("", ""), "", Params != null ? Params.Fields : "", __Global.CQuery.ToString(), Query,
					__Global.CMaxResults, Max > 0 ? Max.ToString() : "", __Global.CPageToken, Token);
				TElJsonObject Reply = PerformJson("GET", Url, "", null, false);
				try
				{
					string Kind = Reply.GetStringValue(__Global.CKind);
					if (!SBStrUtils.__Global.StringIsEmpty(Kind) && !SBStrUtils.__Global.StringEquals(Kind, __Global.CKindFileList))
						throw new EElGoogleDriveDataStorageError(129067, __Global.SInvalidObjectKind, Kind, __Global.CKindFileList);
					TElJsonArray Items = Reply.GetArrayIfExists(__Global.CItems);
					for (int i = 0; Items != null && i < Items.Length; i++)
					{
						TElJsonObject Item = Items.GetObjectIfExists(i);
						if (Item == null)
							continue;
						TElGoogleDriveDataStorageObject Obj = CreateDataObject(Item);
						Obj.Load(Item, false);
						Obj.AddToList(Objects);
					}
					Token = Reply.GetStringValue(__Global.CNextPageToken);
				}
				finally
				{
					object Tmp = Reply;
					SBUtils.__Global.FreeAndNil(ref Tmp);
				}
			}
			while (Max == 0 && !SBStrUtils.__Global.StringIsEmpty(Token));
			if (Params != null)
				Params.FNextPageToken = Token;
			DSFinishOperation(TSBDataStorageOperation.dsoList);
		}

		protected internal override void DSDeleteObject(ref TElCustomDataStorageObject Obj, object Data)
		{
			TElGoogleDriveDataStorageObject DSObj = Obj as TElGoogleDriveDataStorageObject;
			if (DSObj == null)
				throw new EElGoogleDriveDataStorageError(129030, __Global.SInvalidOperationParameter);
			DSStartOperation(TSBDataStorageOperation.dsoDelete);
			PerformJson("DELETE", FileUrl(DSObj.ID, ""), DSObj.FETag, null, true);
			DSFinishOperation(TSBDataStorageOperation.dsoDelete);
			base.DSDeleteObject(ref Obj, Data);
		}

		protected internal override void DSReleaseObject(ref TElCustomDataStorageObject Obj, object Data)
		{
			if (!(Obj is TElGoogleDriveDataStorageObject))
				throw new EElGoogleDriveDataStorageError(129030, __Global.SInvalidOperationParameter);
			base.DSReleaseObject(ref Obj, Data);
		}

		protected internal override bool DSIsFeatureSupported(TSBDSDataStorageFeature Feat)
		{
			return Feat == TSBDSDataStorageFeature.dsfObjectRead || Feat == TSBDSDataStorageFeature.dsfObjectWrite || Feat == TSBDSDataStorageFeature.dsfBlockRead
				|| Feat == TSBDSDataStorageFeature.dsfCopy || Feat == TSBDSDataStorageFeature.dsfDelete;
		}

		/// <summary>
		/// Security metadata is embedded in the content, so the external metadata calls are not made.
		/// </summary>
		protected internal override bool DSGetSecMetadata(TElCustomDataStorageObject Obj, object Data, ref byte[] SecMetadata)
		{
			throw new EElGoogleDriveDataStorageError(129067, __Global.SInvalidOperation);
		}

		protected internal override void DSSetSecMetadata(byte[] SecMetadata, TElCustomDataStorageObject Obj, object Data)
		{
			throw new EElGoogleDriveDataStorageError(129067, __Global.SInvalidOperation);
		}

		/// <summary>
		/// Downloads a file's content (Offset -1, Size -1: all of it; else that byte range).
		/// Folders and documents have none.
		/// </summary>
		protected internal override void DSRawReadBlock(long Offset, long Size, Stream Stream, ref long Read, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			if (Obj is TElGoogleDriveFolder)
				throw new EElGoogleDriveDataStorageError(129074, __Global.SCannotReadFolder);
			if (Obj is TElGoogleDocument)
				throw new EElGoogleDriveDataStorageError(129074, __Global.SCannotReadDocument);
			TElGoogleDriveFile File = Obj as TElGoogleDriveFile;
			if (File == null)
				throw new EElGoogleDriveDataStorageError(129030, __Global.SInvalidOperationParameter);
			string Url = SBStrUtils.__Global.StringIsEmpty(File.FDownloadUrl) ? ComposeUrl(FileUrl(File.ID, ""), "", "", "alt", __Global.CMedia) : File.FDownloadUrl;
			long Start = Stream.Position;
			DSStartOperation(TSBDataStorageOperation.dsoRead);
			int Status = PerformRangedGet(Url, Stream, Offset >= 0 || Size > 0 ? Math.Max(Offset, 0) : -1, Size);
			if (Status != 200 && Status != 206)
				throw new EElGoogleDriveDataStorageError(129029, __Global.SHttpRequestFailed, Status, FHttpClient.ServerReasonPhrase);
			Read = Stream.Position - Start;
			DSFinishOperation(TSBDataStorageOperation.dsoRead);
		}

		/// <summary>
		/// GET into Stream, with a Range header when From is not negative.
		/// </summary>
		protected internal int PerformRangedGet(string Url, Stream Stream, long From, long Size)
		{
			if (FHttpClient == null)
				throw new EElGoogleDriveDataStorageError(129039, __Global.SHttpClientNotFound);
			FHttpClient.OutputStream = Stream;
			FHttpClient.RequestParameters.Password = FAccessToken;
			FHttpClient.UseOAuth2 = true;
			FHttpClient.RequestParameters.CustomHeaders.Clear();
			if (From >= 0)
				FHttpClient.RequestParameters.CustomHeaders.Add("Range: bytes=" + From + "-" + (Size > 0 ? (From + Size - 1).ToString() : ""));
			try
			{
				return FHttpClient.Get(ToServiceURL(Url));
			}
			finally
			{
				FHttpClient.RequestParameters.CustomHeaders.Clear();
				FHttpClient.OutputStream = FHttpOutput;
			}
		}

		protected internal override void DSRawReadObject(Stream Stream, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			long Read = 0;
			DSRawReadBlock(-1, -1, Stream, ref Read, Obj, Data, ProgressFunc);
		}

		protected internal override void DSRawWriteBlock(Stream Stream, long Count, long Offset, byte[] SecMetadata, bool OverwriteMetadata, ref long Written, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			throw new EElGoogleDriveDataStorageError(129067, __Global.SInvalidOperation);
		}

		/// <summary>
		/// TElGoogleDriveCreateParams: a new file with this content, left in the params' FObj. Else Obj,
		/// a file, gets the content (Count 0: the rest of Stream).
		/// </summary>
		protected internal override void DSRawWriteObject(Stream Stream, long Count, byte[] SecMetadata, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			if ((SecMetadata != null ? SecMetadata.Length : 0) != 0)
				throw new EElGoogleDriveDataStorageError(129030, __Global.SInvalidOperationParameter);
			DSStartOperation(TSBDataStorageOperation.dsoWrite);
			if (Data is TElGoogleDriveCreateParams)
				((TElGoogleDriveCreateParams)Data).FObj = LoadDataObject(FileInsert((TElGoogleDriveCreateParams)Data, Stream, Count));
			else if (Obj is TElGoogleDriveFolder)
				throw new EElGoogleDriveDataStorageError(129074, __Global.SCannotWriteFolder);
			else if (Obj is TElGoogleDriveFile)
				FileUpdateContent((TElGoogleDriveFile)Obj, Stream, Count);
			else
				throw new EElGoogleDriveDataStorageError(129030, __Global.SInvalidOperationParameter);
			DSFinishOperation(TSBDataStorageOperation.dsoWrite);
		}

		/// <summary>
		/// files.copy by TElGoogleDriveCopyParams (no Data: same title, beside the original).
		/// </summary>
		protected internal override TElCustomDataStorageObject DSRawCopyObject(TElCustomDataStorageObject Obj, object Data, byte[] SecMetadata, bool PreserveMetadata, TSBDataStorageProgressFunc ProgressFunc)
		{
			TElGoogleDriveDataStorageObject Src = Obj as TElGoogleDriveDataStorageObject;
			TElGoogleDriveCopyParams Params = Data as TElGoogleDriveCopyParams;
			if (Src == null || (Data != null && Params == null))
				throw new EElGoogleDriveDataStorageError(129030, __Global.SInvalidOperationParameter);
			TElJsonObject Entry = Params == null ? NewEntry(Src.FName, Src.FDescription, "", Src.FHidden, Src.FRestricted, Src.FStarred, false, Src.FViewed, null)
				: NewEntry(Params.Name, Params.Description, "", Params.Hidden, Params.Restricted, Params.Starred, Params.Trashed, Params.Viewed, Params.Destinations);
			DSStartOperation(TSBDataStorageOperation.dsoCopy);
			TElJsonObject Reply;
			try
			{
				Reply = PerformJson("POST", ComposeUrl(FileUrl(Src.ID, __Global.GoogleDriveCopyPath), "", Params != null ? Params.Fields : "", __Global.CPinned, BoolStr(Params != null && Params.Pinned)), "", Entry, false);
			}
			finally
			{
				object Tmp = Entry;
				SBUtils.__Global.FreeAndNil(ref Tmp);
			}
			TElCustomDataStorageObject Result = LoadDataObject(Reply);
			DSFinishOperation(TSBDataStorageOperation.dsoCopy);
			return Result;
		}

		/// <summary>
		/// The transport component the requests go through.
		/// </summary>
		public TElHTTPSClient HTTPClient
		{
			get { return FHttpClient; }
			set { SetHttpClient(value); }
		}

		/// <summary>
		/// The OAuth2 access token sent with every request.
		/// </summary>
		public string AccessToken
		{
			get { return FAccessToken; }
			set { FAccessToken = value ?? ""; }
		}

		/// <summary>
		/// Scheme and host (e.g. "http://127.0.0.1:8080") that take the place of the service's own in
		/// every request; empty means the service's hosts.
		/// </summary>
		public string ServiceURL
		{
			get { return FServiceURL; }
			set { FServiceURL = value ?? ""; }
		}
	}
}
