using System;
using System.IO;
using System.Text;
using SBDataStorage;
using SBHTTPSClient;
using SBStringList;
using SBXMLCore;

namespace SBGoogleDataStorage
{
	/// <summary>
	/// The document-feed (GData document list, version 3) store. Its objects call it for every request:
	/// Atom entries are read into the objects, content goes up as multipart/related (the Atom entry and
	/// the data) and down from the entries' content links. Requests carry AccessToken as the OAuth2
	/// bearer token; ServiceURL, when set, takes the place of the scheme and host of every request (a
	/// local stand-in of the service). Security metadata is embedded in the content.
	/// </summary>
	public class TElGoogleDataStorage : TElCustomDataStorage
	{
		internal const string FeedUrl = "https://docs.google.com/feeds/default/private/full";
		internal const string RootFolderID = "folder%3Aroot";
		internal const string KindScheme = "http://schemas.google.com/g/2005#kind";
		internal const string LabelsScheme = "http://schemas.google.com/g/2005/labels";
		internal const string ParentRel = "http://schemas.google.com/docs/2007#parent";

		protected internal string FAccessToken = "";
		protected internal string FServiceURL = "";
		protected internal TElHTTPSClient FHttpClient;
		protected internal MemoryStream FHttpOutput;

		public TElGoogleDataStorage()
		{
			FEmbeddedMetadataMode = true;
			FOverwrite = true;
		}

		/// <summary>
		/// The URL with its scheme and host replaced by ServiceURL when that is set; else as given.
		/// </summary>
		protected internal string ToServiceURL(string Url)
		{
			return RedirectToServiceURL(FServiceURL, Url);
		}

		/// <summary>
		/// One request of protocol version 3 with the bearer token; a non-empty IfMatch goes out as
		/// If-Match. The reply body goes to Output, or to the component's buffer. Returns the status.
		/// </summary>
		protected internal int PerformRequest(string Method, string Url, string IfMatch, Stream Body, string ContentType, Stream Output)
		{
			if (FHttpClient == null)
				throw new EElGoogleDataStorageError(__Global.SHTTPClientNotFound);
			if (FHttpOutput == null)
				FHttpOutput = new MemoryStream();
			SBStreams.__Global.StreamClear(FHttpOutput);
			FHttpClient.OutputStream = Output ?? FHttpOutput;
			FHttpClient.RequestParameters.Password = FAccessToken;
			FHttpClient.UseOAuth2 = true;
			FHttpClient.RequestParameters.ContentType = ContentType ?? "";
			FHttpClient.RequestParameters.IfMatch = IfMatch ?? "";
			FHttpClient.RequestParameters.CustomHeaders.Clear();
			FHttpClient.RequestParameters.CustomHeaders.Add("GData-Version: 3.0");
			try
			{
				Url = ToServiceURL(Url);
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
		/// A status other than the expected ones raises the HTTP failure, with the reply's text.
		/// </summary>
		protected internal void CheckStatus(int Status, params int[] Expected)
		{
			if (Array.IndexOf(Expected, Status) < 0)
				throw new EElGoogleDataStorageError(Status, __Global.SHTTPRequestFailed, Status, Encoding.UTF8.GetString(FHttpOutput.ToArray()));
		}

		/// <summary>
		/// The buffered reply as an XML document (an Atom entry or feed).
		/// </summary>
		protected internal TElXMLDOMDocument LoadReply()
		{
			TElXMLDOMDocument Doc = new TElXMLDOMDocument();
			FHttpOutput.Position = 0;
			Doc.LoadFromStream(FHttpOutput);
			if (Doc.DocumentElement == null)
				throw new EElGoogleDataStorageError(__Global.SUnexpectedMessage);
			return Doc;
		}

		static string Attr(TElXMLDOMNode Node, string Name)
		{
			return __Global.GetNodeAttribute(Node, Name, "");
		}

		static DateTime ParseDate(string S)
		{
			return SBStrUtils.__Global.StringIsEmpty(S) ? DateTime.FromOADate(0) : SBUtils.__Global.ISO8601TimeToDateTime(S);
		}

		/// <summary>
		/// Fills Obj from an Atom entry: title, summary, content link, author, dates, categories (the
		/// kind and the labels), links (the parents among them), resource id, etag and the gd:/docs:
		/// extensions.
		/// </summary>
		protected internal void ParseEntry(TElXMLDOMNode Entry, TElGoogleDataStorageObject Obj)
		{
			Obj.Clear();
			Obj.FID = __Global.GetSubNodeInnerXML(Entry, "id", "");
			Obj.FTitle = __Global.GetSubNodeInnerXML(Entry, "title", "");
			Obj.FName = Obj.FTitle;
			Obj.FSummary = __Global.GetSubNodeInnerXML(Entry, "summary", "");
			Obj.FETag = Attr(Entry, "gd:etag");
			Obj.FPublicationDate = ParseDate(__Global.GetSubNodeInnerXML(Entry, "published", ""));
			Obj.FUpdateDate = ParseDate(__Global.GetSubNodeInnerXML(Entry, "updated", ""));
			Obj.FLastViewedDate = ParseDate(__Global.GetSubNodeInnerXML(Entry, "gd:lastViewed", ""));
			Obj.FQuotaBytesUsed = long.Parse(__Global.GetSubNodeInnerXML(Entry, "gd:quotaBytesUsed", "-1"));
			Obj.FWritersCanInvite = Attr(Entry.FindNode("docs:writersCanInvite"), "value") != "false";
			TElXMLDOMNode Node = Entry.FindNode("content");
			Obj.FContentSrc = Attr(Node, "src");
			Obj.FContentType = Attr(Node, "type");
			Node = Entry.FindNode("author");
			if (Node != null)
			{
				Obj.FAuthorName = __Global.GetSubNodeInnerXML(Node, "name", "");
				Obj.FAuthorEmail = __Global.GetSubNodeInnerXML(Node, "email", "");
			}
			Node = Entry.FindNode("gd:lastModifiedBy");
			if (Node != null)
			{
				Obj.FLastModifiedByName = __Global.GetSubNodeInnerXML(Node, "name", "");
				Obj.FLastModifiedByEmail = __Global.GetSubNodeInnerXML(Node, "email", "");
			}
			// "document:abc" gives the type "document" and the id "abc"
			Obj.FCompleteResourceID = __Global.GetSubNodeInnerXML(Entry, "gd:resourceId", "");
			int p = Obj.FCompleteResourceID.IndexOf(':');
			Obj.FResourceType = p < 0 ? "" : Obj.FCompleteResourceID.Substring(0, p);
			Obj.FResourceID = Obj.FCompleteResourceID.Substring(p + 1);
			Obj.FDocType = Obj.FResourceType == "document" ? TSBGoogleDocType.gdtDocument : Obj.FResourceType == "spreadsheet" ? TSBGoogleDocType.gdtSpreadsheet
				: Obj.FResourceType == "presentation" ? TSBGoogleDocType.gdtPresentation : TSBGoogleDocType.gdtUnknown;
			for (Node = Entry.FirstChild; Node != null; Node = Node.NextSibling)
			{
				if (Node.NodeName == "category")
				{
					string Scheme = Attr(Node, "scheme"), Term = Attr(Node, "term"), Label = Attr(Node, "label");
					Obj.FCategories.Add(Scheme, Term, Label);
					if (Scheme == KindScheme)
					{
						Obj.FType = Label;
						Obj.FFolder = Label == "folder";
					}
					else if (Scheme == LabelsScheme)
						SetLabel(Obj, Term.Substring(Term.IndexOf('#') + 1));
				}
				else if (Node.NodeName == "link")
				{
					Obj.FLinks.Add(Attr(Node, "rel"), Attr(Node, "type"), Attr(Node, "href"), Attr(Node, "title"));
					if (Attr(Node, "rel") == ParentRel)
						Obj.FContainingFolders.Add(Attr(Node, "href"));
				}
			}
		}

		static void SetLabel(TElGoogleDataStorageObject Obj, string Label)
		{
			switch (Label)
			{
				case "starred": Obj.FStarred = true; break;
				case "trashed": Obj.FTrashed = true; break;
				case "hidden": Obj.FHidden = true; break;
				case "viewed": Obj.FViewed = true; break;
				case "mine": Obj.FMine = true; break;
				case "private": Obj.FPrivate = true; break;
				case "shared-with-domain": Obj.FSharedWithDomain = true; break;
			}
		}

		/// <summary>
		/// The href of the object's link with this rel, or "".
		/// </summary>
		protected internal static string LinkHref(TElGoogleDataStorageObject Obj, string Rel)
		{
			for (int i = 0; i < Obj.FLinks.Count; i++)
				if (Obj.FLinks[i] == Rel)
					return Obj.FLinks.get_Hrefs(i);
			return "";
		}

		protected internal static string SelfUrl(TElGoogleDataStorageObject Obj)
		{
			string Url = LinkHref(Obj, "self");
			if (SBStrUtils.__Global.StringIsEmpty(Url))
				throw new EElGoogleDataStorageError(__Global.SObjectURLNotAvailable);
			return Url;
		}

		/// <summary>
		/// A folder's contents feed: its content link (the folder's self URL + "/contents" without one).
		/// </summary>
		protected internal static string ContentsUrl(TElGoogleDataStorageObject Folder)
		{
			if (!Folder.FFolder)
				throw new EElGoogleDataStorageError(__Global.SObjectIsNotAFolder);
			return SBStrUtils.__Global.StringIsEmpty(Folder.FContentSrc) ? SelfUrl(Folder) + "/contents" : Folder.FContentSrc;
		}

		/// <summary>
		/// The entry at Url as a new object; null when the service has none (404).
		/// </summary>
		protected internal TElGoogleDataStorageObject GetEntry(string Url)
		{
			int Status = PerformRequest("GET", Url, "", null, "", null);
			if (Status == 404)
				return null;
			CheckStatus(Status, 200);
			TElGoogleDataStorageObject Result = new TElGoogleDataStorageObject(this);
			ParseEntry(LoadReply().DocumentElement, Result);
			return Result;
		}

		/// <summary>
		/// Sends an Atom entry (with an optional source id and title) to Url and reads the entry the
		/// service answers with into a new object.
		/// </summary>
		protected internal TElGoogleDataStorageObject PostEntry(string Url, string SourceID, string Title)
		{
			string Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><entry xmlns=\"http://www.w3.org/2005/Atom\">"
				+ (SBStrUtils.__Global.StringIsEmpty(SourceID) ? "" : "<id>" + System.Security.SecurityElement.Escape(SourceID) + "</id>")
				+ (SBStrUtils.__Global.StringIsEmpty(Title) ? "" : "<title>" + System.Security.SecurityElement.Escape(Title) + "</title>") + "</entry>";
			CheckStatus(PerformRequest("POST", Url, "", new MemoryStream(Encoding.UTF8.GetBytes(Xml)), "application/atom+xml", null), 200, 201);
			TElGoogleDataStorageObject Result = new TElGoogleDataStorageObject(this);
			ParseEntry(LoadReply().DocumentElement, Result);
			return Result;
		}

		// listing

		protected internal void List(TElGoogleDataStorageObject Folder, TElDataStorageObjectList Objects)
		{
			List(Folder, "", true, false, TSBGoogleEntryOrder.geoUnspecified, Objects);
		}

		protected internal void List(TElGoogleDataStorageObject Folder, string Query, bool ShowFolders, bool ShowDeleted, TSBGoogleEntryOrder OrderBy, TElDataStorageObjectList Objects)
		{
			List(Folder, Query, "", "", 0, 0, DateTime.FromOADate(0), DateTime.FromOADate(0), "", "", false, DateTime.FromOADate(0), DateTime.FromOADate(0), "", "", "", ShowFolders, ShowDeleted, OrderBy, Objects);
		}

		protected internal void List(TElGoogleDataStorageObject Folder, string Query, string Alt, string Author, long StartIndex, long MaxResults, DateTime UpdatedMin, DateTime UpdatedMax, string Category, string Title, bool ExactTitle, DateTime OpenedMin, DateTime OpenedMax, string Owner, string Writer, string Reader, bool ShowFolders, bool ShowDeleted, TSBGoogleEntryOrder OrderBy, TElDataStorageObjectList Objects)
		{
			DSList(new TElGoogleObjectListParams(ContentsUrl(Folder), Query, Alt, Author, StartIndex, MaxResults, UpdatedMin, UpdatedMax, Category, Title, ExactTitle, OpenedMin, OpenedMax, Owner, Writer, Reader, ShowFolders, ShowDeleted, OrderBy), Objects);
		}

		/// <summary>
		/// The feed as the service writes it in the Alt format, a string per page.
		/// </summary>
		protected internal string[] List(TElGoogleDataStorageObject Folder, string Query, string Alt, string Author, long StartIndex, long MaxResults, DateTime UpdatedMin, DateTime UpdatedMax, string Category, string Title, bool ExactTitle, DateTime OpenedMin, DateTime OpenedMax, string Owner, string Writer, string Reader, bool ShowFolders, bool ShowDeleted, TSBGoogleEntryOrder OrderBy)
		{
			TElGoogleObjectListParams Params = new TElGoogleObjectListParams(ContentsUrl(Folder), Query, Alt, Author, StartIndex, MaxResults, UpdatedMin, UpdatedMax, Category, Title, ExactTitle, OpenedMin, OpenedMax, Owner, Writer, Reader, ShowFolders, ShowDeleted, OrderBy);
			CheckStatus(PerformRequest("GET", ListUrl(Params), "", null, "", null), 200);
			return new string[] { Encoding.UTF8.GetString(FHttpOutput.ToArray()) };
		}

		static string DateParam(DateTime D)
		{
			return D == DateTime.FromOADate(0) ? "" : SBUtils.__Global.DateTimeToRFC3339(D, false);
		}

		/// <summary>
		/// The folder's contents feed with the query parameters of the list params that are set.
		/// </summary>
		internal static string ListUrl(TElGoogleObjectListParams P)
		{
			StringBuilder Url = new StringBuilder(P.BaseFolderID);
			if (!SBStrUtils.__Global.StringIsEmpty(P.Category))
				Url.Append("/-/").Append(P.Category);
			Url.Append('?');
			string[] Pairs = { "q", P.Query, "alt", P.Alt, "author", P.Author, "start-index", P.StartIndex > 0 ? P.StartIndex.ToString() : "",
				"max-results", P.MaxResults > 0 ? P.MaxResults.ToString() : "", "updated-min", DateParam(P.UpdatedMin), "updated-max", DateParam(P.UpdatedMax),
				"title", P.Title, "title-exact", P.ExactTitle && !SBStrUtils.__Global.StringIsEmpty(P.Title) ? "true" : "",
				"opened-min", DateParam(P.OpenedMin), "opened-max", DateParam(P.OpenedMax), "owner", P.Owner, "writer", P.Writer, "reader", P.Reader,
				"showfolders", P.ShowFolders ? "true" : "false", "showdeleted", P.ShowDeleted ? "true" : "false",
				"orderby", P.OrderBy == TSBGoogleEntryOrder.geoTitle ? "title" : P.OrderBy == TSBGoogleEntryOrder.geoStarred ? "starred"
					: P.OrderBy == TSBGoogleEntryOrder.geoLastModified ? "last-modified" : P.OrderBy == TSBGoogleEntryOrder.geoLastViewed ? "last-viewed" : "" };
			for (int i = 0; i < Pairs.Length; i += 2)
				if (!SBStrUtils.__Global.StringIsEmpty(Pairs[i + 1]))
					Url.Append(Pairs[i]).Append('=').Append(SBEncoding.__Global.URLEncode(Pairs[i + 1])).Append('&');
			return Url.ToString(0, Url.Length - 1);
		}

		/// <summary>
		/// The entries of the feed (the root folder's without Data), following its "next" links unless
		/// MaxResults bounds the list to one page.
		/// </summary>
		protected internal override void DSList(object Data, TElDataStorageObjectList Objects)
		{
			TElGoogleObjectListParams Params = Data as TElGoogleObjectListParams;
			if (Data != null && Params == null)
				throw new EElGoogleDataStorageError(__Global.SBadParameters);
			if (Params == null)
				Params = new TElGoogleObjectListParams(FeedUrl + "/" + RootFolderID + "/contents", "", "", "", 0, 0, DateTime.FromOADate(0), DateTime.FromOADate(0), "", "", false,
					DateTime.FromOADate(0), DateTime.FromOADate(0), "", "", "", true, false, TSBGoogleEntryOrder.geoUnspecified);
			DSStartOperation(TSBDataStorageOperation.dsoList);
			string Url = ListUrl(Params);
			while (!SBStrUtils.__Global.StringIsEmpty(Url))
			{
				CheckStatus(PerformRequest("GET", Url, "", null, "", null), 200);
				Url = "";
				for (TElXMLDOMNode Node = LoadReply().DocumentElement.FirstChild; Node != null; Node = Node.NextSibling)
				{
					if (Node.NodeName == "entry")
					{
						TElGoogleDataStorageObject Obj = new TElGoogleDataStorageObject(this);
						ParseEntry(Node, Obj);
						Obj.AddToList(Objects);
					}
					else if (Node.NodeName == "link" && Attr(Node, "rel") == "next" && Params.MaxResults <= 0)
						Url = Attr(Node, "href");
				}
			}
			DSFinishOperation(TSBDataStorageOperation.dsoList);
		}

		/// <summary>
		/// The entry titled Title in the folder, or null.
		/// </summary>
		protected internal TElGoogleDataStorageObject FindObject(TElGoogleDataStorageObject Folder, string Title)
		{
			TElDataStorageObjectList Found = new TElDataStorageObjectList();
			List(Folder, "", "", "", 0, 0, DateTime.FromOADate(0), DateTime.FromOADate(0), "", Title, true, DateTime.FromOADate(0), DateTime.FromOADate(0), "", "", "", true, false, TSBGoogleEntryOrder.geoUnspecified, Found);
			for (int i = 0; i < Found.Count; i++)
				if (((TElGoogleDataStorageObject)Found[i]).FTitle == Title)
					return (TElGoogleDataStorageObject)Found[i];
			return null;
		}

		// objects

		/// <summary>
		/// No Data: the root folder. TElGoogleObjectAcquireParams: the object titled so in its folder,
		/// or, when there is none, a new object of that title there (written by Write).
		/// </summary>
		protected internal override TElCustomDataStorageObject DSAcquireObject(object Data)
		{
			TElGoogleObjectAcquireParams Params = Data as TElGoogleObjectAcquireParams;
			if (Data != null && Params == null)
				throw new EElGoogleDataStorageError(__Global.SBadParameters);
			DSStartOperation(TSBDataStorageOperation.dsoReadInfo);
			TElGoogleDataStorageObject Result;
			if (Params == null)
				Result = GetEntry(FeedUrl + "/" + RootFolderID);
			else if (!SBStrUtils.__Global.StringIsEmpty(Params.DocID))
				Result = GetEntry(FeedUrl + "/" + SBEncoding.__Global.URLEncode(Params.DocID));
			else
				Result = FindObject(Params.Folder, Params.Title);
			if (Result == null && Params != null && SBStrUtils.__Global.StringIsEmpty(Params.DocID))
			{
				Result = new TElGoogleDataStorageObject(this);
				Result.Clear();
				Result.FTitle = Params.Title;
				Result.FName = Params.Title;
				Result.FDocType = Params.DocType;
				Result.FContainingFolders.Add(SelfUrl(Params.Folder));
			}
			if (Result == null)
				throw new EElGoogleDataStorageError(__Global.SObjectNotFound);
			DSFinishOperation(TSBDataStorageOperation.dsoReadInfo);
			return Result;
		}

		protected internal TElGoogleDataStorageObject AcquireObject(TElGoogleDataStorageObject Folder, string Title)
		{
			return (TElGoogleDataStorageObject)DSAcquireObject(new TElGoogleObjectAcquireParams(Folder, Title, TSBGoogleDocType.gdtUnknown, ""));
		}

		protected internal bool ObjectExists(TElGoogleDataStorageObject Obj)
		{
			if (SBStrUtils.__Global.StringIsEmpty(Obj.FID))
				return false;
			int Status = PerformRequest("GET", SelfUrl(Obj), "", null, "", null);
			if (Status == 404)
				return false;
			CheckStatus(Status, 200);
			return true;
		}

		protected internal bool ObjectExists(TElGoogleDataStorageObject Folder, string Title)
		{
			return FindObject(Folder, Title) != null;
		}

		protected internal void RefreshObject(TElGoogleDataStorageObject Obj)
		{
			CheckStatus(PerformRequest("GET", SelfUrl(Obj), "", null, "", null), 200);
			ParseEntry(LoadReply().DocumentElement, Obj);
		}

		/// <summary>
		/// The folder holding the object (its first parent), or null when it has none.
		/// </summary>
		protected internal TElGoogleDataStorageObject GetObjectFolder(TElGoogleDataStorageObject Obj)
		{
			return Obj.FContainingFolders.Count == 0 ? null : GetEntry(Obj.FContainingFolders.get_Strings(0));
		}

		/// <summary>
		/// Removes the object: to the trash, or for good with DeletePermanently. Obj is freed.
		/// </summary>
		protected internal void DeleteObject(ref TElGoogleDataStorageObject Obj, bool DeletePermanently)
		{
			TElCustomDataStorageObject Tmp = Obj;
			DSDeleteObject(ref Tmp, new TElGoogleObjectDeleteParams(DeletePermanently));
			Obj = (TElGoogleDataStorageObject)Tmp;
		}

		protected internal void DeleteObject(TElGoogleDataStorageObject Folder, string Title, bool DeletePermanently)
		{
			TElGoogleDataStorageObject Obj = FindObject(Folder, Title);
			if (Obj == null)
				throw new EElGoogleDataStorageError(__Global.SObjectNotFound);
			DeleteObject(ref Obj, DeletePermanently);
		}

		protected internal override void DSDeleteObject(ref TElCustomDataStorageObject Obj, object Data)
		{
			TElGoogleDataStorageObject GObj = Obj as TElGoogleDataStorageObject;
			if (GObj == null || (Data != null && !(Data is TElGoogleObjectDeleteParams)))
				throw new EElGoogleDataStorageError(__Global.SBadParameters);
			string Url = LinkHref(GObj, "edit");
			if (SBStrUtils.__Global.StringIsEmpty(Url))
				throw new EElGoogleDataStorageError(__Global.SEditURLNotFound);
			if (Data != null && ((TElGoogleObjectDeleteParams)Data).DeletePermanently)
				Url += (Url.IndexOf('?') < 0 ? "?" : "&") + "delete=true";
			DSStartOperation(TSBDataStorageOperation.dsoDelete);
			CheckStatus(PerformRequest("DELETE", Url, SBStrUtils.__Global.StringIsEmpty(GObj.FETag) ? "*" : GObj.FETag, null, "", null), 200, 204);
			DSFinishOperation(TSBDataStorageOperation.dsoDelete);
			base.DSDeleteObject(ref Obj, Data);
		}

		protected internal override void DSReleaseObject(ref TElCustomDataStorageObject Obj, object Data)
		{
			if (!(Obj is TElGoogleDataStorageObject))
				throw new EElGoogleDataStorageError(__Global.SBadParameters);
			base.DSReleaseObject(ref Obj, Data);
		}

		/// <summary>
		/// A copy of the object titled DestTitle, moved into the object's folder (the service makes
		/// copies in the root folder); folders are not copied.
		/// </summary>
		protected internal TElCustomDataStorageObject CopyObject(TElGoogleDataStorageObject Obj, string DestTitle)
		{
			return DSRawCopyObject(Obj, new TElGoogleObjectCopyParams(DestTitle), SBUtils.__Global.EmptyArray(), true, DSDefaultProgressFunc);
		}

		protected internal TElCustomDataStorageObject CopyObject(TElGoogleDataStorageObject Folder, string SrcTitle, string DestTitle)
		{
			TElGoogleDataStorageObject Obj = FindObject(Folder, SrcTitle);
			if (Obj == null)
				throw new EElGoogleDataStorageError(__Global.SObjectNotFound);
			return CopyObject(Obj, DestTitle);
		}

		protected internal override TElCustomDataStorageObject DSRawCopyObject(TElCustomDataStorageObject Obj, object Data, byte[] SecMetadata, bool PreserveMetadata, TSBDataStorageProgressFunc ProgressFunc)
		{
			TElGoogleDataStorageObject Src = Obj as TElGoogleDataStorageObject;
			if (Src == null || (Data != null && !(Data is TElGoogleObjectCopyParams)))
				throw new EElGoogleDataStorageError(__Global.SBadParameters);
			if (Src.FFolder)
				throw new EElGoogleDataStorageError(__Global.SCannotCopyFolders);
			DSStartOperation(TSBDataStorageOperation.dsoCopy);
			TElGoogleDataStorageObject Result = PostEntry(FeedUrl, Src.FID, Data != null ? ((TElGoogleObjectCopyParams)Data).DestTitle : Src.FTitle);
			TElGoogleDataStorageObject Folder = GetObjectFolder(Src);
			if (Folder != null && Result.FContainingFolders.IndexOf(SelfUrl(Folder)) < 0)
				MoveObject(Result, Folder);
			DSFinishOperation(TSBDataStorageOperation.dsoCopy);
			return Result;
		}

		/// <summary>
		/// Puts the object into DestFolder and takes it out of the folders it was in.
		/// </summary>
		protected internal void MoveObject(TElGoogleDataStorageObject Obj, TElGoogleDataStorageObject DestFolder)
		{
			TElStringList Old = new TElStringList();
			Old.Assign(Obj.FContainingFolders);
			PostEntry(ContentsUrl(DestFolder), Obj.FID, "");
			for (int i = 0; i < Old.Count; i++)
				if (Old.get_Strings(i) != SelfUrl(DestFolder))
					CheckStatus(PerformRequest("DELETE", Old.get_Strings(i) + "/contents/" + SBEncoding.__Global.URLEncode(Obj.FCompleteResourceID), "*", null, "", null), 200, 204);
			RefreshObject(Obj);
		}

		protected internal void MoveObject(TElGoogleDataStorageObject Folder, string Title, TElGoogleDataStorageObject DestFolder)
		{
			TElGoogleDataStorageObject Obj = FindObject(Folder, Title);
			if (Obj == null)
				throw new EElGoogleDataStorageError(__Global.SObjectNotFound);
			MoveObject(Obj, DestFolder);
		}

		// content

		protected internal void ReadObject(TElGoogleDataStorageObject Obj, Stream Strm, TSBGoogleDataStorageEncoding Encoding)
		{
			ReadObject(Obj, Strm, "", Encoding);
		}

		/// <summary>
		/// The content (exported in Format for documents), decoded from base64 when stored so; the
		/// object's security handler, if any, as ReadObject(Obj, Strm) does.
		/// </summary>
		protected internal void ReadObject(TElGoogleDataStorageObject Obj, Stream Strm, string Format, TSBGoogleDataStorageEncoding Encoding)
		{
			TElCustomDataStorageSecurityHandler Handler = Obj.FHandler;
			DSReadObject(Strm, Obj, new TElGoogleObjectReadParams(Obj.FContentSrc, Format, Encoding), ref Handler);
			if (Handler != null && Handler != Obj.FHandler)
			{
				object Tmp = Obj.FHandler;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Obj.FHandler = Handler;
			}
		}

		protected internal override void DSRawReadObject(Stream Stream, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			TElGoogleDataStorageObject GObj = Obj as TElGoogleDataStorageObject;
			TElGoogleObjectReadParams Params = Data as TElGoogleObjectReadParams;
			if (GObj == null || (Data != null && Params == null))
				throw new EElGoogleDataStorageError(__Global.SBadParameters);
			string Url = Params != null && !SBStrUtils.__Global.StringIsEmpty(Params.ContentSrc) ? Params.ContentSrc : GObj.FContentSrc;
			if (SBStrUtils.__Global.StringIsEmpty(Url) || GObj.FFolder)
				throw new EElGoogleDataStorageError(__Global.SObjectURLNotAvailable);
			if (Params != null && !SBStrUtils.__Global.StringIsEmpty(Params.ExportFormat))
				Url += (Url.IndexOf('?') < 0 ? "?" : "&") + "exportFormat=" + SBEncoding.__Global.URLEncode(Params.ExportFormat)
					+ (Params.SpreadsheetPage >= 0 ? "&gid=" + Params.SpreadsheetPage : "");
			bool Base64 = Params != null && Params.Encoding == TSBGoogleDataStorageEncoding.gdeBase64;
			TElGoogleBase64DecodingStream Decoder = Base64 ? new TElGoogleBase64DecodingStream(Stream) : null;
			DSStartOperation(TSBDataStorageOperation.dsoRead);
			int Status = PerformRequest("GET", Url, "", null, "", Decoder != null ? Decoder : Stream);
			if (Decoder != null)
				((IDisposable)Decoder).Dispose();
			CheckStatus(Status, 200);
			DSFinishOperation(TSBDataStorageOperation.dsoRead);
		}

		/// <summary>
		/// Uploads Data as the object's content: a new object goes into its folder as Atom entry and
		/// data in one multipart/related request, an existing one gets its content replaced (under its
		/// ETag unless OverwriteChanges; after its present content with Append).
		/// </summary>
		protected internal void WriteObject(TElGoogleDataStorageObject Obj, Stream Data, bool OverwriteChanges, bool Append, string ContentType, TSBGoogleDataStorageEncoding Encoding, TElCustomDataStorageSecurityHandler Handler)
		{
			TElGoogleObjectWriteParams Params = new TElGoogleObjectWriteParams(Obj.FTitle, Obj.FDocType, ContentType, Obj.FWritersCanInvite, false, Encoding,
				!SBStrUtils.__Global.StringIsEmpty(Obj.FID), OverwriteChanges, Append);
			DSWriteObject(Data, 0, Obj, Params, Handler);
		}

		protected internal override void DSRawWriteObject(Stream Stream, long Count, byte[] SecMetadata, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			TElGoogleDataStorageObject GObj = Obj as TElGoogleDataStorageObject;
			TElGoogleObjectWriteParams Params = Data as TElGoogleObjectWriteParams;
			if (GObj == null || Params == null || (SecMetadata != null && SecMetadata.Length != 0))
				throw new EElGoogleDataStorageError(__Global.SBadParameters);
			if (GObj.FFolder)
				throw new EElGoogleDataStorageError(__Global.SObjectIsNotAFolder);
			DSStartOperation(TSBDataStorageOperation.dsoWrite);
			Stream Source = Stream;
			if (Params.Append && Params.UpdateObject)
			{
				MemoryStream All = new MemoryStream();
				DSRawReadObject(All, GObj, new TElGoogleObjectReadParams(GObj.FContentSrc, "", Params.Encoding), null);
				SBStreams.__Global.CopyStream(Stream, All, Count);
				All.Position = 0;
				Source = All;
				Count = 0;
			}
			if (Params.Encoding == TSBGoogleDataStorageEncoding.gdeBase64)
			{
				Source = new TElGoogleBase64EncodingStream(Source, Count);
				Count = 0;
			}
			string ContentType = SBStrUtils.__Global.StringIsEmpty(Params.ContentType) ? "application/octet-stream" : Params.ContentType;
			int Status;
			if (Params.UpdateObject)
			{
				string Url = LinkHref(GObj, "edit-media");
				if (SBStrUtils.__Global.StringIsEmpty(Url))
					throw new EElGoogleDataStorageError(__Global.SEditMediaURLNotFound);
				MemoryStream Body = new MemoryStream();
				SBStreams.__Global.CopyStream(Source, Body, Count);
				Body.Position = 0;
				Status = PerformRequest("PUT", Url, Params.OverwriteChanges || SBStrUtils.__Global.StringIsEmpty(GObj.FETag) ? "*" : GObj.FETag, Body, ContentType, null);
			}
			else
			{
				if (GObj.FContainingFolders.Count == 0)
					throw new EElGoogleDataStorageError(__Global.SObjectURLNotAvailable);
				string Atom = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><entry xmlns=\"http://www.w3.org/2005/Atom\" xmlns:docs=\"http://schemas.google.com/docs/2007\"><title>"
					+ System.Security.SecurityElement.Escape(Params.Title) + "</title><docs:writersCanInvite value=\"" + (Params.WritersCanInvite ? "true" : "false") + "\"/></entry>";
				string Boundary = "END_OF_PART_" + Guid.NewGuid().ToString("N");
				Stream Body = new TElGooglePrefixedPostfixedUploadStream(Source, Boundary, SBUtils.__Global.BytesOfString(Atom), ContentType, Count);
				Status = PerformRequest("POST", GObj.FContainingFolders.get_Strings(0) + "/contents?convert=" + (Params.Convert ? "true" : "false"), "", Body,
					"multipart/related; boundary=" + Boundary, null);
			}
			CheckStatus(Status, 200, 201);
			ParseEntry(LoadReply().DocumentElement, GObj);
			DSFinishOperation(TSBDataStorageOperation.dsoWrite);
		}

		protected internal override void DSRawWriteBlock(Stream Stream, long Count, long Offset, byte[] SecMetadata, bool OverwriteMetadata, ref long Written, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			throw new EElGoogleDataStorageError(__Global.SCannotModifyObjectMetadata);
		}

		/// <summary>
		/// Security metadata is embedded in the content, so the external metadata calls are not made.
		/// </summary>
		protected internal override bool DSGetSecMetadata(TElCustomDataStorageObject Obj, object Data, ref byte[] SecMetadata)
		{
			throw new EElGoogleDataStorageError(__Global.SFeatureUnsupportedByStorageVersion);
		}

		protected internal override void DSSetSecMetadata(byte[] SecMetadata, TElCustomDataStorageObject Obj, object Data)
		{
			throw new EElGoogleDataStorageError(__Global.SFeatureUnsupportedByStorageVersion);
		}

		protected internal override bool DSIsFeatureSupported(TSBDSDataStorageFeature Feat)
		{
			return Feat == TSBDSDataStorageFeature.dsfObjectRead || Feat == TSBDSDataStorageFeature.dsfObjectWrite || Feat == TSBDSDataStorageFeature.dsfCopy || Feat == TSBDSDataStorageFeature.dsfDelete;
		}

		/// <summary>
		/// The transport component the requests go through.
		/// </summary>
		public TElHTTPSClient HTTPClient
		{
			get { return FHttpClient; }
			set
			{
				if (FHttpClient != null && FHttpClient.OutputStream == FHttpOutput)
					FHttpClient.OutputStream = null;
				FHttpClient = value;
			}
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
