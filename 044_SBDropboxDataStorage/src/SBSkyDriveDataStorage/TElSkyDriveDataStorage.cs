using System;
using System.IO;
using SBUtils;
using SBStrUtils;
using SBTypes;
using SBJSON;
using SBHTTPSClient;
using SBDataStorage;

namespace SBSkyDriveDataStorage
{
	/// <summary>
	/// The storage behind the legacy drive objects (REST v5.0 JSON API): objects by ID under
	/// https://apis.live.net/v5.0, a folder's items at ID/files, contents at ID/content. Requests
	/// carry AccessToken as a bearer token. Written with the members its object classes call.
	/// </summary>
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveDataStorage : TElCustomDataStorage
	{
		protected internal string FAccessToken;
		protected internal TElHTTPSClient FHttpClient;
		protected internal MemoryStream FHttpOutput;
		protected internal string FLocale;
		protected internal string FServiceURL = "";

		public TElSkyDriveDataStorage() : base()
		{
			FAccessToken = SBStrUtils.__Global.EmptyString;
			FLocale = SBStrUtils.__Global.EmptyString;
			FEmbeddedMetadataMode = true;
		}

		public string AccessToken
		{
			get { return FAccessToken; }
			set { FAccessToken = value ?? ""; }
		}

		public TElHTTPSClient HTTPClient
		{
			get { return FHttpClient; }
			set { FHttpClient = value; }
		}

		/// <summary>
		/// Sent with listings as the "locale" parameter when set.
		/// </summary>
		public string Locale
		{
			get { return FLocale; }
			set { FLocale = value ?? ""; }
		}

		/// <summary>
		/// Empty for the service's own host; else the scheme and host, such as
		/// "http://127.0.0.1:8080", that every request goes to instead.
		/// </summary>
		public string ServiceURL
		{
			get { return FServiceURL; }
			set { FServiceURL = value ?? ""; }
		}

		protected internal string ToServiceURL(string URL)
		{
			return RedirectToServiceURL(FServiceURL, URL);
		}

		protected internal void CheckTransport()
		{
			if (FHttpClient == null)
				throw new EElSkyDriveDataStorageError(__Global.SHTTPClientNotFound);
			if (FHttpOutput == null)
				FHttpOutput = new MemoryStream();
			FHttpOutput.SetLength(0);
			FHttpClient.OutputStream = FHttpOutput;
			FHttpClient.UseOAuth2 = true;
			FHttpClient.RequestParameters.Password = FAccessToken;
		}

		/// <summary>
		/// The reply as a JSON object; null for an empty or non-object reply.
		/// </summary>
		protected internal TElJsonObject ParseResponse()
		{
			if (FHttpOutput.Length == 0)
				return null;
			TElJsonEntity E;
			try
			{
				E = TElJsonEntity.Read(FHttpOutput.ToArray());
			}
			catch (Exception Er)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(Er))
					throw;
				throw new EElSkyDriveDataStorageError(__Global.SInvalidServerResponse);
			}
			return E as TElJsonObject;
		}

		/// <summary>
		/// A method other than GET and DELETE sends Data (when given) as JSON.
		/// </summary>
		protected internal int Perform(string Method, string URL, TElJsonObject Data, bool AllowEmptyResponse, out TElJsonObject Response)
		{
			CheckTransport();
			URL = ToServiceURL(URL);
			MemoryStream Body = new MemoryStream();
			try
			{
				if (Data != null)
				{
					Data.Write(Body);
					Body.Position = 0;
					FHttpClient.RequestParameters.ContentType = __Global.CJsonMimeType;
				}
				if (Method == "GET")
					FHttpClient.Get(URL);
				else if (Method == "DELETE")
					FHttpClient.Delete(URL);
				else
					FHttpClient.CustomRequest(URL, Method, Body, false);
			}
			finally
			{
				FHttpClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
				Body.Dispose();
			}
			Response = ParseResponse();
			int Status = FHttpClient.ServerStatusCode;
			if ((Response == null) && !AllowEmptyResponse && (Status >= 200) && (Status < 300) && (Status != 204))
				throw new EElSkyDriveDataStorageError(__Global.SEmptyServerResponse);
			return Status;
		}

		/// <summary>
		/// Any status but 200 raises the service's error.
		/// </summary>
		protected internal int PerformGet(string URL, bool AllowEmptyResponse, out TElJsonObject Response)
		{
			int Status = Perform("GET", URL, null, AllowEmptyResponse, out Response);
			if (Status != 200)
				RaiseServerError(Response);
			return Status;
		}

		protected internal int PerformPost(string URL, TElJsonObject Data, bool AllowEmptyResponse, out TElJsonObject Response)
		{
			return Perform("POST", URL, Data, AllowEmptyResponse, out Response);
		}

		protected internal int PerformDelete(string URL, out TElJsonObject Response)
		{
			return Perform("DELETE", URL, null, true, out Response);
		}

		/// <summary>
		/// Always throws: the service's error when the reply holds one, else an invalid-response
		/// error.
		/// </summary>
		protected internal void RaiseServerError(TElJsonObject Response)
		{
			TElJsonObject Err = (Response == null) ? null : Response.GetObjectIfExists("error");
			if (Err == null)
				throw new EElSkyDriveDataStorageError(__Global.SInvalidServerResponse);
			throw new EElSkyDriveServerError(129072, FHttpClient.ServerStatusCode, Err);
		}

		protected internal static string ObjectURL(string ID)
		{
			return __Global.SkyDriveRootURL + "/" + ID;
		}

		/// <summary>
		/// The object class for a record's "type"; null for a type this unit has no class for.
		/// </summary>
		protected internal TElSkyDriveDataStorageObject CreateDataObject(TElJsonObject Data)
		{
			string T = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString).ToLowerInvariant();
			TElSkyDriveDataStorageObject.MetaClass M =
				(T == "folder") ? TElSkyDriveFolder.MetaClass.Instance :
				(T == "album") ? TElSkyDriveAlbum.MetaClass.Instance :
				(T == "file") ? TElSkyDriveFile.MetaClass.Instance :
				(T == "photo") ? TElSkyDrivePhoto.MetaClass.Instance :
				(T == "video") ? TElSkyDriveVideo.MetaClass.Instance :
				(T == "audio") ? TElSkyDriveAudio.MetaClass.Instance :
				(T == "notebook") ? TElSkyDriveNotebook.MetaClass.Instance : null;
			if (M == null)
				return null;
			TElSkyDriveDataStorageObject Obj = (TElSkyDriveDataStorageObject)M.@new(this);
			try
			{
				Obj.Load(Data);
			}
			catch (Exception)
			{
				object O = Obj;
				SBUtils.__Global.FreeAndNil(ref O);
				throw;
			}
			return Obj;
		}

		/// <summary>
		/// Sends the changed properties (PUT); the object itself is not reloaded.
		/// </summary>
		protected internal void SetObjectProperties(TElSkyDriveDataStorageObject Obj, TElJsonObject Data)
		{
			TElJsonObject Response;
			if (Perform("PUT", ObjectURL(Obj.ID), Data, true, out Response) != 200)
				RaiseServerError(Response);
		}

		protected internal void RefreshObject(TElSkyDriveDataStorageObject Obj)
		{
			TElJsonObject Response;
			PerformGet(ObjectURL(Obj.ID), false, out Response);
			Obj.Load(Response);
		}

		protected internal void RenameObject(TElSkyDriveDataStorageObject Obj, string NewName)
		{
			TElJsonObject Data = new TElJsonObject();
			Data.SetStringValue("name", NewName);
			SetObjectProperties(Obj, Data);
			RefreshObject(Obj);
		}

		/// <summary>
		/// COPY gives the new object, MOVE reloads Obj from the moved record; both want 201.
		/// </summary>
		protected internal TElSkyDriveDataStorageObject CopyOrMove(string Method, TElSkyDriveDataStorageObject Obj, TElSkyDriveFolder Destination)
		{
			TElJsonObject Data = new TElJsonObject();
			Data.SetStringValue("destination", Destination.ID);
			TElJsonObject Response;
			if (Perform(Method, ObjectURL(Obj.ID), Data, false, out Response) != 201)
				RaiseServerError(Response);
			if (Method == "MOVE")
			{
				Obj.Load(Response);
				return Obj;
			}
			return CreateDataObject(Response);
		}

		protected internal TElSkyDriveDataStorageObject CopyObject(TElSkyDriveDataStorageObject Obj, TElSkyDriveFolder Destination)
		{
			return CopyOrMove("COPY", Obj, Destination);
		}

		protected internal void MoveObject(TElSkyDriveDataStorageObject Obj, TElSkyDriveFolder Destination)
		{
			CopyOrMove("MOVE", Obj, Destination);
		}

		protected internal TElSkyDriveFolder CreateFolder(TElSkyDriveFolder Parent, string Name, string Description)
		{
			TElJsonObject Data = new TElJsonObject();
			Data.SetStringValue("name", Name);
			if (!SBStrUtils.__Global.StringIsEmpty(Description))
				Data.SetStringValue("description", Description);
			TElJsonObject Response;
			if (PerformPost(ObjectURL(Parent.ID), Data, false, out Response) != 201)
				RaiseServerError(Response);
			TElSkyDriveFolder Result = new TElSkyDriveFolder(this);
			Result.Load(Response);
			return Result;
		}

		/// <summary>
		/// Uploads Data (PUT ID/files/Name) and reads back the new file's record.
		/// </summary>
		protected internal TElSkyDriveFile Upload(string ParentID, string Name, bool Overwrite, Stream Data)
		{
			CheckTransport();
			string URL = ToServiceURL(ObjectURL(ParentID)) + "/files/" + SBEncoding.__Global.URLEncode(Name) + "?overwrite=" + (Overwrite ? "true" : "false");
			FHttpClient.RequestParameters.ContentType = "application/octet-stream";
			try
			{
				FHttpClient.Put(URL, Data, false);
			}
			finally
			{
				FHttpClient.RequestParameters.ContentType = SBStrUtils.__Global.EmptyString;
			}
			TElJsonObject Response = ParseResponse();
			if ((FHttpClient.ServerStatusCode != 200) && (FHttpClient.ServerStatusCode != 201))
				RaiseServerError(Response);
			if (Response == null)
				throw new EElSkyDriveDataStorageError(__Global.SEmptyServerResponse);
			TElSkyDriveFile Result = new TElSkyDriveFile(this);
			Result.FID = Response.GetStringValue("id", SBStrUtils.__Global.EmptyString);
			RefreshObject(Result);
			return Result;
		}

		protected internal TElSkyDriveFile CreateObject(TElSkyDriveFolder Parent, string Name, bool OverwriteIfExists, TElCustomDataStorageSecurityHandler Handler)
		{
			TElSkyDriveFile Result = Upload(Parent.ID, Name, OverwriteIfExists, new MemoryStream());
			if (Handler != null)
				WriteObject(Result, new MemoryStream(), Handler);
			return Result;
		}

		protected internal void List(TElSkyDriveFolder Folder, TElDataStorageObjectList Objects)
		{
			TElSkyDriveListParams Params = new TElSkyDriveListParams(Folder.ID, TSBSkyDriveListWhere.sdlwID, SBStrUtils.__Global.EmptyString, 0, 0, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, FLocale);
			try
			{
				DSList(Params, Objects);
			}
			finally
			{
				object O = Params;
				SBUtils.__Global.FreeAndNil(ref O);
			}
		}

		protected internal void UserGet(string ID, TElSkyDriveUserInfo Info)
		{
			TElJsonObject Response;
			PerformGet(ObjectURL(SBStrUtils.__Global.StringIsEmpty(ID) ? "me" : ID), false, out Response);
			Info.Load(Response);
		}

		/// <summary>
		/// Without parameters, the user's root folder. Records of types this unit has no class for
		/// are skipped; "paging"/"next" pages are followed.
		/// </summary>
		protected internal override void DSList(object Params, TElDataStorageObjectList ObjList)
		{
			TElSkyDriveListParams P = Params as TElSkyDriveListParams;
			if ((Params != null) && (P == null))
				throw new EElSkyDriveDataStorageError(__Global.SInvalidOperationParameter);
			string URL = (P == null) || ((P.Where == TSBSkyDriveListWhere.sdlwID) && SBStrUtils.__Global.StringIsEmpty(P.ObjectID)) ? __Global.SkyDriveURL + "/files" :
				(P.Where == TSBSkyDriveListWhere.sdlwShared) ? __Global.SkyDriveSharedURL :
				(P.Where == TSBSkyDriveListWhere.sdlwRecentDocs) ? __Global.SkyDriveRecentURL : ObjectURL(P.ObjectID) + "/files";
			string Query = "";
			if (P != null)
			{
				if (!SBStrUtils.__Global.StringIsEmpty(P.Filter)) Query += "&filter=" + SBEncoding.__Global.URLEncode(P.Filter);
				if (P.Limit > 0) Query += "&limit=" + P.Limit;
				if (P.Offset > 0) Query += "&offset=" + P.Offset;
				if (!SBStrUtils.__Global.StringIsEmpty(P.SortBy)) Query += "&sort_by=" + SBEncoding.__Global.URLEncode(P.SortBy);
				if (!SBStrUtils.__Global.StringIsEmpty(P.SortOrder)) Query += "&sort_order=" + SBEncoding.__Global.URLEncode(P.SortOrder);
				if (!SBStrUtils.__Global.StringIsEmpty(P.Locale)) Query += "&locale=" + SBEncoding.__Global.URLEncode(P.Locale);
			}
			if (Query.Length > 0)
				URL += "?" + Query.Substring(1);
			DSStartOperation(TSBDataStorageOperation.dsoList);
			while (!SBStrUtils.__Global.StringIsEmpty(URL))
			{
				TElJsonObject Response;
				PerformGet(URL, false, out Response);
				TElJsonArray Items = Response.GetArrayIfExists("data");
				for (int i = 0; (Items != null) && (i < Items.Length); i++)
				{
					TElJsonObject Node = Items.GetObjectIfExists(i);
					TElSkyDriveDataStorageObject Obj = (Node == null) ? null : CreateDataObject(Node);
					if (Obj != null)
						Obj.AddToList(ObjList);
				}
				TElJsonObject Paging = Response.GetObjectIfExists("paging");
				URL = (Paging == null) ? "" : Paging.GetStringValue("next", "");
			}
			DSFinishOperation(TSBDataStorageOperation.dsoList);
		}

		/// <summary>
		/// Params is the object's ID.
		/// </summary>
		protected internal override TElCustomDataStorageObject DSAcquireObject(object Params)
		{
			if (!(Params is string) || SBStrUtils.__Global.StringIsEmpty((string)Params))
				throw new EElSkyDriveDataStorageError(__Global.SInvalidObjectId);
			TElJsonObject Response;
			PerformGet(ObjectURL((string)Params), false, out Response);
			return CreateDataObject(Response);
		}

		protected internal override void DSDeleteObject(ref TElCustomDataStorageObject Obj, object Params)
		{
			TElJsonObject Response;
			if (PerformDelete(ObjectURL((Obj as TElSkyDriveDataStorageObject).ID), out Response) != 204)
				RaiseServerError(Response);
			base.DSDeleteObject(ref Obj, Params);
		}

		protected internal override void DSRawReadObject(Stream Stream, TElCustomDataStorageObject Obj, object Params, TSBDataStorageProgressFunc ProgressFunc)
		{
			if (!(Obj is TElSkyDriveFile))
				throw new EElSkyDriveDataStorageError(__Global.SInvalidOperationParameter);
			CheckTransport();
			FHttpClient.OutputStream = Stream;
			try
			{
				FHttpClient.Get(ToServiceURL(ObjectURL((Obj as TElSkyDriveFile).ID) + __Global.SkyDriveContentPath));
				if (FHttpClient.ServerStatusCode != 200)
					throw new EElSkyDriveDataStorageError(string.Format(__Global.SHttpRequestFailed, FHttpClient.ServerStatusCode, FHttpClient.ServerReasonPhrase));
			}
			finally
			{
				FHttpClient.OutputStream = FHttpOutput;
			}
		}

		protected internal override void DSRawWriteObject(Stream Stream, long Count, byte[] SecMetadata, TElCustomDataStorageObject Obj, object Params, TSBDataStorageProgressFunc ProgressFunc)
		{
			TElSkyDriveFile F = Obj as TElSkyDriveFile;
			if ((F == null) || ((SecMetadata?.Length ?? 0) != 0))
				throw new EElSkyDriveDataStorageError(__Global.SInvalidOperationParameter);
			TElSkyDriveFile Written = Upload(F.ParentID, F.Name, true, Stream);
			F.Assign(Written);
			object O = Written;
			SBUtils.__Global.FreeAndNil(ref O);
		}

		protected internal override bool DSGetSecMetadata(TElCustomDataStorageObject Obj, object Params, ref byte[] SecMetadata)
		{
			throw new EElSkyDriveDataStorageError(__Global.SUnsupportedOperation);
		}

		protected internal override void DSSetSecMetadata(byte[] SecMetadata, TElCustomDataStorageObject Obj, object Params)
		{
			throw new EElSkyDriveDataStorageError(__Global.SUnsupportedOperation);
		}

		protected internal override bool DSIsFeatureSupported(TSBDSDataStorageFeature Feature)
		{
			return (Feature == TSBDSDataStorageFeature.dsfObjectRead) || (Feature == TSBDSDataStorageFeature.dsfObjectWrite) || (Feature == TSBDSDataStorageFeature.dsfDelete);
		}
	}
}
