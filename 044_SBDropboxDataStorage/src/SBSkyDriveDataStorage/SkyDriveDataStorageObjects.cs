/*
 * Models items in SkyDrive's REST API as in-memory objects: a generic stored object, a folder
 * subtype, and collections of comments and tags. Objects are filled by Load from a JSON record,
 * and operations such as copy, move, rename, delete and refresh are passed to the owning
 * TElSkyDriveDataStorage. The comment and tag collections load in two steps. The object's own
 * record gives only a count and an enabled flag. The items are fetched from the "/comments" or
 * "/tags" endpoint on first indexed access. Child objects, request bodies and server responses are
 * released through FreeAndNil, with responses and requests freed in finally blocks.
 */
using System;
using System.Runtime.InteropServices;

using SBTypes;
using SBJSON;

namespace SBSkyDriveDataStorage
{
	/// <summary>
	/// Comments attached to one storage object; Count comes from the server record and may be
	/// larger than the number of comments actually loaded.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveComments : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Server-reported comment count; after an item list is loaded it is replaced by the number
		/// of items that loaded successfully.
		/// </summary>
		protected internal int FCount;
		protected internal bool FEnabled;
		/// <summary>
		/// Null means comments are unavailable for the owner, and GetItem then throws; a non-null
		/// but empty list means the items have not been fetched yet.
		/// </summary>
		protected internal System.Collections.ArrayList FItems;
		/// <summary>
		/// Reached through GetStorage and ID to build request URLs; this collection does not free
		/// the owner.
		/// </summary>
		protected internal TElSkyDriveDataStorageObject FOwner;

		/// <summary>
		/// Frees every comment but keeps the list object itself, so callers decide separately
		/// whether FItems stays allocated.
		/// </summary>
		protected internal void ClearItems()
		{
			if (FItems == null)
				return;

			int I = 0;
			var Last = FItems.Count - 1;
			if (I <= Last)
				do
				{
					TElSkyDriveComment C = FItems[I] as TElSkyDriveComment;
					// The slot is emptied before the comment is freed, so the list never holds a
					// freed object even briefly.
					FItems[I] = null;
					object tempObj = C;
					SBUtils.__Global.FreeAndNil(ref tempObj);
					C = (TElSkyDriveComment)(tempObj);
					I++;
				} while (I <= Last);

			FItems.Clear();
		}

		/// <summary>
		/// Deletes the comment on the server by its own ID, then drops it from the list and lowers
		/// the count by one.
		/// </summary>
		protected internal void DeleteItem(TElSkyDriveComment Item)
		{
			TElSkyDriveComments self = this;
			TElJsonObject Response = null;

			try
			{
				// A successful delete returns 204; any other status hands the response to
				// RaiseServerError before the local list is touched.
				if (self.GetStorage().PerformDelete(("https://apis.live.net/v5.0/" + Item.FID), out Response) != 204)
					self.GetStorage().RaiseServerError(Response);

				FItems.Remove(Item);
				FCount--;
			}
			finally
			{
				// The response is freed whether the delete succeeded or failed.
				object tempObj = Response;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				Response = (TElJsonObject)(tempObj);
			}
		}

		/// <summary>
		/// Lazy access: if fewer comments are loaded than the server reported, the whole collection
		/// is refetched first. For example, with a count of 3 and 0 loaded, the first index
		/// triggers Refresh.
		/// </summary>
		protected internal TElSkyDriveComment GetItem(int Index)
		{
			TElSkyDriveComments self = this;
			if (FItems == null)
				throw new EElSkyDriveDataStorageError("Comments are not allowed for non-shared objects");

			// This compares against FCount, so after a refresh in which some comments failed to
			// parse, FCount is lowered to the loaded number and no further refresh is triggered.
			if (FItems.Count < FCount)
				self.Refresh();

			TElSkyDriveComment Result = FItems[Index] as TElSkyDriveComment;
			return Result;
		}

		/// <summary>
		/// Storage is reached through the owner; the call fails when there is no owner or the owner
		/// has no storage.
		/// </summary>
		protected internal TElSkyDriveDataStorage GetStorage()
		{
			if (((FOwner != null) ? (FOwner.Storage == null) : true))
				throw new EElSkyDriveDataStorageError("SkyDrive data storage not found");

			TElSkyDriveDataStorage Result = FOwner.Storage;
			return Result;
		}

		/// <summary>
		/// Handles two input shapes: the owner's full record, which sets the count and flag and
		/// decides whether a list exists, or the "data" array from the comments endpoint, which
		/// fills the list.
		/// </summary>
		protected internal void Load(TElJsonEntity Data)
		{
			TElSkyDriveComments self = this;
			if (Data is TElJsonObject)
			{
				FCount = (int)((Data as TElJsonObject).GetIntegerValue("comments_count", 0L));
				FEnabled = (Data as TElJsonObject).GetBooleanValue("comments_enabled", false);
				// The list is kept when comments are enabled or the count is nonzero. Example:
				// enabled=false and count=2 keeps an empty list, while enabled=false and count=0
				// frees it, so GetItem then throws.
				if ((!FEnabled ? !(FCount == 0) : true))
				{
					if (FItems == null)
						FItems = new System.Collections.ArrayList();
					else
						self.ClearItems();
				}
				else
				{
					self.ClearItems();
					object tempObj = FItems;
					SBUtils.__Global.FreeAndNil(ref tempObj);
					FItems = (System.Collections.ArrayList)(tempObj);
				}
			}
			else if (Data is TElJsonArray)
			{
				if (FItems == null)
					FItems = new System.Collections.ArrayList();
				else
					self.ClearItems();

				// Elements that are not JSON objects are skipped silently.
				int I = 0;
				var Last = (Data as TElJsonArray).Length - 1;
				if (I <= Last)
					do
					{
						TElJsonEntity V = (Data as TElJsonArray)[I];
						if ((V != null) && (V is TElJsonObject))
						{
							TElSkyDriveComment C = new TElSkyDriveComment(this);
							try
							{
								// A comment whose Load throws is freed and dropped, and the loop
								// continues; one bad element does not abort the whole array.
								C.Load(V as TElJsonObject);
								FItems.Add(C);
							}
							catch (Exception)
							{
								object tempObj2 = C;
								SBUtils.__Global.FreeAndNil(ref tempObj2);
								C = (TElSkyDriveComment)(tempObj2);
							}
						}
						I++;
					} while (I <= Last);

				// Example: an array of 4 objects where one fails to load leaves FCount at 3.
				FCount = FItems.Count;
			}
		}

		public TElSkyDriveComments(TElSkyDriveDataStorageObject AOwner)
		{
			FOwner = AOwner;
			FCount = 0;
			FItems = null;
		}

		public override void Destroy()
		{
			TElSkyDriveComments self = this;
			self.Clear();
			base.Destroy();
		}

		/// <summary>
		/// Posts a new comment to the owner's "/comments" endpoint and appends the server's
		/// returned record as a local comment.
		/// </summary>
		public TElSkyDriveComment Add(string Message)
		{
			TElSkyDriveComments self = this;
			string URL;
			TElJsonObject Data;
			TElJsonObject Response = null;
			URL = ("https://apis.live.net/v5.0/" + FOwner.ID + "/comments");
			Data = new TElJsonObject();
			try
			{
				Data.SetStringValue("message", Message);
				// The JSON body is sent and then freed in the finally block; the server must
				// answer 201 for the response to be accepted.
				if (self.GetStorage().PerformPost(URL, Data, false, out Response) != 201)
					self.GetStorage().RaiseServerError(Response);
			}
			finally
			{
				object tempObj = Data;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				Data = (TElJsonObject)(tempObj);
			}

			// The new comment is built from the server's response, so it carries the
			// server-assigned fields, not just the message text.
			TElSkyDriveComment Result = new TElSkyDriveComment(this);
			try
			{
				Result.Load(Response);
				object tempObj2 = Response;
				SBUtils.__Global.FreeAndNil(ref tempObj2);
				Response = (TElJsonObject)(tempObj2);
				// The count is raised only after the comment is in the list, keeping Count and the
				// list length in step.
				FItems.Add(Result);
				FCount++;
			}
			catch (Exception)
			{
				// On any failure while loading or appending, both the half-built comment and the
				// response are freed and the exception is rethrown.
				object tempObj3 = Result;
				SBUtils.__Global.FreeAndNil(ref tempObj3);
				Result = (TElSkyDriveComment)(tempObj3);
				object tempObj4 = Response;
				SBUtils.__Global.FreeAndNil(ref tempObj4);
				Response = (TElJsonObject)(tempObj4);
				throw;
			}

			return Result;
		}

		/// <summary>
		/// Deep copy: each source comment is cloned and re-parented to this collection, so the two
		/// collections share no comment objects.
		/// </summary>
		public void Assign(TElSkyDriveComments Source)
		{
			TElSkyDriveComments self = this;
			self.Clear();
			FCount = Source.FCount;
			FEnabled = Source.FEnabled;
			if (Source.FItems != null)
			{
				if (FItems == null)
					FItems = new System.Collections.ArrayList();

				int I = 0;
				var Last = Source.FItems.Count - 1;
				if (I <= Last)
					do
					{
						FItems.Add((Source.FItems[I] as TElSkyDriveComment).Clone());
						(FItems[I] as TElSkyDriveComment).FOwner = this;
						I++;
					} while (I <= Last);
			}
		}

		/// <summary>
		/// Unlike ClearItems, this also frees the list itself, so after Clear the collection
		/// behaves as unavailable until Load runs again.
		/// </summary>
		public void Clear()
		{
			TElSkyDriveComments self = this;
			self.ClearItems();
			object tempObj = FItems;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			FItems = (System.Collections.ArrayList)(tempObj);
			FCount = 0;
		}

		/// <summary>
		/// Two requests: first the owner's record, for the count and the enabled flag, then, only
		/// if needed, the comments list itself.
		/// </summary>
		public void Refresh()
		{
			TElJsonObject Data;
			TElJsonEntity V;
			TElSkyDriveComments self = this;
			self.Clear();
			// The first GET returns the owner object's full record, which Load reads through its
			// object branch.
			self.GetStorage().PerformGet(("https://apis.live.net/v5.0/" + FOwner.ID), false, out Data);
			try
			{
				self.Load(Data);
			}
			finally
			{
				object tempObj = Data;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				Data = (TElJsonObject)(tempObj);
			}

			// Same test as in Load: the list is fetched when comments are enabled or the count is
			// nonzero.
			if ((!FEnabled ? FCount > 0 : true))
			{
				self.GetStorage().PerformGet(("https://apis.live.net/v5.0/" + FOwner.ID + "/comments"), false, out Data);
				try
				{
					// The comments arrive wrapped in a "data" array; a response without that array
					// leaves the list empty.
					V = Data.GetValueIfExists("data");
					if ((V != null) && (V is TElJsonArray))
						self.Load(V as TElJsonArray);
				}
				finally
				{
					object tempObj2 = Data;
					SBUtils.__Global.FreeAndNil(ref tempObj2);
					Data = (TElJsonObject)(tempObj2);
				}
			}
		}

		public int Count
		{
			get
			{
				return FCount;
			}
		}

		public bool Enabled
		{
			get
			{
				return FEnabled;
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElSkyDriveComment this[int Index]
		{
			get
			{
				TElSkyDriveComments self = this;
				TElSkyDriveComment Result = self.GetItem(Index);
				return Result;
			}
		}

		public TElSkyDriveDataStorageObject Owner
		{
			get
			{
				return FOwner;
			}
		}
	}

	/// <summary>
	/// Base SkyDrive item: holds the fields of one server record and forwards storage operations to
	/// the storage it was created with.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveDataStorageObject : SBDataStorage.TElCustomDataStorageObject
	{
		/// <summary>
		/// Created and freed by this object; Load, Assign and Clear pass through to it.
		/// </summary>
		protected internal TElSkyDriveComments FComments;
		protected internal DateTime FCreatedTime;
		protected internal string FDescription;
		/// <summary>
		/// Owned child that holds the "from" part of the record; it is filled in place, not
		/// replaced.
		/// </summary>
		protected internal TElSkyDriveFriend FFrom;
		protected internal string FID;
		protected internal bool FIsEmbeddable;
		protected internal string FLink;
		protected internal string FParentID;
		/// <summary>
		/// Holds only the "access" value from the record's "shared_with" object.
		/// </summary>
		protected internal string FSharedWith;
		protected internal long FSize;
		/// <summary>
		/// Not owned; Destroy only drops the reference.
		/// </summary>
		protected internal TElSkyDriveDataStorage FStorage;
		protected internal string FType;
		protected internal DateTime FUpdatedTime;
		protected internal string FUploadLocation;
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass
		{
			internal static readonly TElSkyDriveDataStorageObject.MetaClass fInstance;

			public MetaClass()
			{
			}

			public static TElSkyDriveDataStorageObject.MetaClass Instance
			{
				get
				{
					return TElSkyDriveDataStorageObject.MetaClass.fInstance;
				}
			}

			public virtual Type ActualType
			{
				get
				{
					return typeof(TElSkyDriveDataStorageObject);
				}
			}

			static MetaClass()
			{
				fInstance = new TElSkyDriveDataStorageObject.MetaClass();
			}

			/// <summary>
			/// Each subclass's MetaClass overrides this to construct its own type.
			/// </summary>
			public virtual object @new(TElSkyDriveDataStorage AStorage)
			{
				return new TElSkyDriveDataStorageObject(AStorage);
			}
		}

		/// <summary>
		/// Clear runs first, so any field missing from this record falls back to its empty default
		/// rather than keeping an older value.
		/// </summary>
		protected internal virtual void Load(TElJsonObject Data)
		{
			Clear();
			FID = Data.GetStringValue("id");
			FName = Data.GetStringValue("name");
			FType = Data.GetStringValue("type");
			FDescription = Data.GetStringValue("description", SBStrUtils.__Global.EmptyString);
			TElJsonEntity V = Data.GetValueIfExists("from");
			if (((V != null) && (V is TElJsonObject)))
				FFrom.Load(V as TElJsonObject);

			FIsEmbeddable = Data.GetBooleanValue("is_embeddable", false);
			FLink = Data.GetStringValue("link", SBStrUtils.__Global.EmptyString);
			FParentID = Data.GetStringValue("parent_id", SBStrUtils.__Global.EmptyString);
			// shared_with is read here, but FSharedWith is set only when it is a JSON object;
			// FSize is read in between.
			V = Data.GetValueIfExists("shared_with");
			FSize = Data.GetIntegerValue("size", 0L);
			if (((V != null) && (V is TElJsonObject)))
				FSharedWith = (V as TElJsonObject).GetStringValue("access", SBStrUtils.__Global.EmptyString);

			FUploadLocation = Data.GetStringValue("upload_location", SBStrUtils.__Global.EmptyString);
			// Date parse results are written straight into the fields; the return value is not
			// checked.
			__Global.TrySkyDriveStrToDateTime(Data.GetStringValue("created_time", SBStrUtils.__Global.EmptyString), out FCreatedTime);
			__Global.TrySkyDriveStrToDateTime(Data.GetStringValue("updated_time", SBStrUtils.__Global.EmptyString), out FUpdatedTime);
			// The comment count and enabled flag come from this same record; comment items
			// themselves are not loaded here.
			FComments.Load(Data);
		}

		/// <summary>
		/// Sends a one-field property update to the server, then reloads the whole object from the
		/// server.
		/// </summary>
		protected internal void SetDescription(string Value)
		{
			TElSkyDriveDataStorageObject self = this;
			// No request is made when the new value equals the current one.
			if (!SBStrUtils.__Global.StringEquals(FDescription, Value))
			{
				TElJsonObject D = new TElJsonObject();
				try
				{
					D.SetStringValue("description", Value);
					self.GetStorage().SetObjectProperties(this, D);
					// Loading the one-field request in place of the record would clear the ID.
					self.GetStorage().RefreshObject(this);
				}
				finally
				{
					object tempObj = D;
					SBUtils.__Global.FreeAndNil(ref tempObj);
					D = (TElJsonObject)(tempObj);
				}
			}
		}

		/// <summary>
		/// Builds an error naming both runtime types, using "NULL" in place of a null source.
		/// </summary>
		protected internal void AssignError(object Source, object Target)
		{
			throw new EElSkyDriveDataStorageError(129030, "Cannot assign a \"{0}\" to a \"{1}\"", (Source == null) ? "NULL" : Source.GetType().FullName, Target.GetType().FullName);
		}

		protected internal TElSkyDriveDataStorage GetStorage()
		{
			if (FStorage == null)
				throw new EElSkyDriveDataStorageError("SkyDrive data storage not found");

			TElSkyDriveDataStorage Result = FStorage;
			return Result;
		}

		/// <summary>
		/// Every string starts empty and the dates start at EmptyDateTime, so unread fields never
		/// hold null.
		/// </summary>
		public TElSkyDriveDataStorageObject(TElSkyDriveDataStorage AStorage)
		{
			FStorage = AStorage;
			FComments = new TElSkyDriveComments(this);
			FFrom = new TElSkyDriveFriend();
			FCreatedTime = SBUtils.__Global.EmptyDateTime();
			FDescription = SBStrUtils.__Global.EmptyString;
			FID = SBStrUtils.__Global.EmptyString;
			FIsEmbeddable = false;
			FLink = SBStrUtils.__Global.EmptyString;
			FParentID = SBStrUtils.__Global.EmptyString;
			FSharedWith = SBStrUtils.__Global.EmptyString;
			FType = SBStrUtils.__Global.EmptyString;
			FUpdatedTime = SBUtils.__Global.EmptyDateTime();
			FUploadLocation = SBStrUtils.__Global.EmptyString;
		}

		/// <summary>
		/// Frees the owned From and Comments children and releases the strings; the storage is only
		/// unreferenced.
		/// </summary>
		public override void Destroy()
		{
			object tempObj = FFrom;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			FFrom = (TElSkyDriveFriend)(tempObj);
			object tempObj2 = FComments;
			SBUtils.__Global.FreeAndNil(ref tempObj2);
			FComments = (TElSkyDriveComments)(tempObj2);
			SBUtils.__Global.ReleaseString(ref FDescription);
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FLink);
			SBUtils.__Global.ReleaseString(ref FParentID);
			SBUtils.__Global.ReleaseString(ref FSharedWith);
			SBUtils.__Global.ReleaseString(ref FType);
			SBUtils.__Global.ReleaseString(ref FUploadLocation);
			FStorage = null;
			base.Destroy();
		}

		/// <summary>
		/// The base fields are always copied; the SkyDrive fields only when the source is also a
		/// SkyDrive object, and otherwise they keep their current values.
		/// </summary>
		public override void Assign(SBDataStorage.TElCustomDataStorageObject Source)
		{
			base.Assign(Source);
			if (Source is TElSkyDriveDataStorageObject)
			{
				// Comments and From are deep-copied into the existing children rather than shared
				// with the source.
				FComments.Assign((Source as TElSkyDriveDataStorageObject).Comments);
				FFrom.Assign((Source as TElSkyDriveDataStorageObject).FFrom);
				FCreatedTime = SBUtils.__Global.DateTimeClone((Source as TElSkyDriveDataStorageObject).FCreatedTime);
				FDescription = (Source as TElSkyDriveDataStorageObject).FDescription;
				FID = (Source as TElSkyDriveDataStorageObject).FID;
				FIsEmbeddable = (Source as TElSkyDriveDataStorageObject).FIsEmbeddable;
				FLink = (Source as TElSkyDriveDataStorageObject).FLink;
				FParentID = (Source as TElSkyDriveDataStorageObject).FParentID;
				FSharedWith = (Source as TElSkyDriveDataStorageObject).FSharedWith;
				FSize = (Source as TElSkyDriveDataStorageObject).FSize;
				FType = (Source as TElSkyDriveDataStorageObject).FType;
				FUpdatedTime = SBUtils.__Global.DateTimeClone((Source as TElSkyDriveDataStorageObject).FUpdatedTime);
				FUploadLocation = (Source as TElSkyDriveDataStorageObject).FUploadLocation;
			}
		}

		public virtual void Clear()
		{
			FComments.Clear();
			FFrom.Clear();
			FCreatedTime = SBUtils.__Global.EmptyDateTime();
			FDescription = SBStrUtils.__Global.EmptyString;
			FID = SBStrUtils.__Global.EmptyString;
			FIsEmbeddable = false;
			FLink = SBStrUtils.__Global.EmptyString;
			FParentID = SBStrUtils.__Global.EmptyString;
			FSharedWith = SBStrUtils.__Global.EmptyString;
			FType = SBStrUtils.__Global.EmptyString;
			FUpdatedTime = SBUtils.__Global.EmptyDateTime();
			FUploadLocation = SBStrUtils.__Global.EmptyString;
		}

		/// <summary>
		/// The copy is bound to the same storage as this object, and Assign copies all state onto
		/// it.
		/// </summary>
		public override SBDataStorage.TElCustomDataStorageObject Clone()
		{
			SBDataStorage.TElCustomDataStorageObject Result = new TElSkyDriveDataStorageObject(FStorage);
			Result.Assign(this);
			return Result;
		}

		public TElSkyDriveDataStorageObject Copy(TElSkyDriveFolder Destination)
		{
			TElSkyDriveDataStorageObject self = this;
			TElSkyDriveDataStorageObject Result = self.GetStorage().CopyObject(this, Destination);
			return Result;
		}

		public void Delete()
		{
			TElSkyDriveDataStorageObject self = this;
			// DeleteObject takes the reference by ref; passing a local means any change it makes
			// to the reference does not reach the caller's variable.
			SBDataStorage.TElCustomDataStorageObject Obj = this;
			self.GetStorage().DeleteObject(ref Obj);
		}

		public void Move(TElSkyDriveFolder Destination)
		{
			GetStorage().MoveObject(this, Destination);
		}

		public void Refresh()
		{
			GetStorage().RefreshObject(this);
		}

		public void Rename(string NewName)
		{
			GetStorage().RenameObject(this, NewName);
		}

		/// <summary>
		/// Overridden per subclass so the result matches the object's runtime type.
		/// </summary>
		public virtual TElSkyDriveDataStorageObject.MetaClass GetMetaClass()
		{
			return TElSkyDriveDataStorageObject.MetaClass.fInstance;
		}

		public TElSkyDriveComments Comments
		{
			get
			{
				return FComments;
			}
		}

		public DateTime CreatedTime
		{
			get
			{
				return FCreatedTime;
			}
		}

		public string Description
		{
			get
			{
				return FDescription;
			}
			// Assigning makes a server request followed by a refresh, not just a local change.
			set
			{
				SetDescription(value);
			}
		}

		public TElSkyDriveFriend From
		{
			get
			{
				return FFrom;
			}
		}

		public string ID
		{
			get
			{
				return FID;
			}
		}

		public bool IsEmbeddable
		{
			get
			{
				return FIsEmbeddable;
			}
		}

		public string Link
		{
			get
			{
				return FLink;
			}
		}

		public string ObjectType
		{
			get
			{
				return FType;
			}
		}

		public string ParentID
		{
			get
			{
				return FParentID;
			}
		}

		public string SharedWith
		{
			get
			{
				return FSharedWith;
			}
		}

		public long Size
		{
			get
			{
				return FSize;
			}
		}

		/// <summary>
		/// Throws, rather than returning null, when the object has no storage.
		/// </summary>
		public TElSkyDriveDataStorage Storage
		{
			get
			{
				TElSkyDriveDataStorageObject self = this;
				TElSkyDriveDataStorage Result = self.GetStorage();
				return Result;
			}
		}

		public DateTime UpdatedTime
		{
			get
			{
				return FUpdatedTime;
			}
		}

		public string UploadLocation
		{
			get
			{
				return FUploadLocation;
			}
		}
	}

	/// <summary>
	/// Folder or album item: it adds a child count and operations that create and list children in
	/// this folder.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveFolder : TElSkyDriveDataStorageObject
	{
		/// <summary>
		/// Child item count read from the record's "count" field.
		/// </summary>
		protected internal uint FCount;
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public new class MetaClass : TElSkyDriveDataStorageObject.MetaClass
		{
			internal new static readonly TElSkyDriveFolder.MetaClass fInstance;

			public MetaClass()
			{
			}

			public new static TElSkyDriveFolder.MetaClass Instance
			{
				get
				{
					return TElSkyDriveFolder.MetaClass.fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElSkyDriveFolder);
				}
			}

			static MetaClass()
			{
				fInstance = new TElSkyDriveFolder.MetaClass();
			}

			public override object @new(TElSkyDriveDataStorage AStorage)
			{
				return new TElSkyDriveFolder(AStorage);
			}
		}

		/// <summary>
		/// Replaces the base Load entirely, so comments, "from", "shared_with" and size are not
		/// read for folders.
		/// </summary>
		protected internal override void Load(TElJsonObject Data)
		{
			Clear();
			FID = Data.GetStringValue("id", SBStrUtils.__Global.EmptyString);
			// A folder without an ID cannot be used in later requests, so loading fails here.
			if (SBStrUtils.__Global.StringIsEmpty(FID))
				throw new EElSkyDriveDataStorageError("No object ID specified");

			FName = Data.GetStringValue("name", SBStrUtils.__Global.EmptyString);
			FDescription = Data.GetStringValue("description", SBStrUtils.__Global.EmptyString);
			FType = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
			// The type must be present and be "folder" or "album". Example: "file", or a missing
			// type, raises the error.
			if ((!SBStrUtils.__Global.StringIsEmpty(FType) ? !SBStrUtils.__Global.StringEquals(FType, "folder", true) && !SBStrUtils.__Global.StringEquals(FType, "album", true) : true))
				throw new EElSkyDriveDataStorageError(String.Format("Invalid data object created for type \"{0}\"; expected \"{1}\"", FType, "folder"));

			// The count is read as a signed integer and cast to uint.
			FCount = (uint)Data.GetIntegerValue("count", 0L);
			FIsEmbeddable = Data.GetBooleanValue("is_embeddable", false);
			FLink = Data.GetStringValue("link", SBStrUtils.__Global.EmptyString);
			FParentID = Data.GetStringValue("parent_id", SBStrUtils.__Global.EmptyString);
			FUploadLocation = Data.GetStringValue("upload_location", SBStrUtils.__Global.EmptyString);
			__Global.TrySkyDriveStrToDateTime(Data.GetStringValue("created_time", SBStrUtils.__Global.EmptyString), out FCreatedTime);
			__Global.TrySkyDriveStrToDateTime(Data.GetStringValue("updated_time", SBStrUtils.__Global.EmptyString), out FUpdatedTime);
		}

		/// <summary>
		/// base.Assign already copied the shared fields; the folder-specific addition is FCount.
		/// </summary>
		public override void Assign(SBDataStorage.TElCustomDataStorageObject Source)
		{
			base.Assign(Source);
			if (Source is TElSkyDriveFolder)
			{
				FCount = (Source as TElSkyDriveFolder).FCount;
				FCreatedTime = (Source as TElSkyDriveFolder).FCreatedTime;
				FDescription = (Source as TElSkyDriveFolder).FDescription;
				FIsEmbeddable = (Source as TElSkyDriveFolder).FIsEmbeddable;
				FLink = (Source as TElSkyDriveFolder).FLink;
			}
		}

		/// <summary>
		/// Calls the base first, then resets the folder's own count.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FCount = 0;
			FCreatedTime = SBUtils.__Global.EmptyDateTime();
			FDescription = SBStrUtils.__Global.EmptyString;
			FIsEmbeddable = false;
			FLink = SBStrUtils.__Global.EmptyString;
		}

		/// <summary>
		/// Overridden so a clone of a folder is again a folder, not a base object.
		/// </summary>
		public override SBDataStorage.TElCustomDataStorageObject Clone()
		{
			SBDataStorage.TElCustomDataStorageObject Result = new TElSkyDriveFolder(FStorage);
			Result.Assign(this);
			return Result;
		}

		public TElSkyDriveFolder CreateFolder(string Name, string Description)
		{
			TElSkyDriveFolder self = this;
			TElSkyDriveFolder Result = self.GetStorage().CreateFolder(this, Name, Description);
			return Result;
		}

		public TElSkyDriveFile CreateObject(string Name, bool OverwriteIfExists)
		{
			TElSkyDriveFolder self = this;
			// Same as the overload below, with no security handler.
			TElSkyDriveFile Result = self.CreateObject(Name, OverwriteIfExists, null);
			return Result;
		}

		public TElSkyDriveFile CreateObject(string Name, bool OverwriteIfExists, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			TElSkyDriveFolder self = this;
			TElSkyDriveFile Result = self.GetStorage().CreateObject(this, Name, OverwriteIfExists, Handler);
			return Result;
		}

		public void List(SBDataStorage.TElDataStorageObjectList Objects)
		{
			GetStorage().List(this, Objects);
		}

		/// <summary>
		/// Lists only child folders and albums, by sending a list request keyed on this folder's ID
		/// with the storage's locale.
		/// </summary>
		public void ListFolders(SBDataStorage.TElDataStorageObjectList Objects)
		{
			TElSkyDriveFolder self = this;
			TElSkyDriveListParams Params = new TElSkyDriveListParams(FID, TSBSkyDriveListWhere.sdlwID, "folders,albums", 0, 0, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, self.GetStorage().Locale);
			try
			{
				self.GetStorage().DSList(Params, Objects);
			}
			finally
			{
				// The list parameters are freed even if DSList throws.
				object tempObj = Params;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				Params = (TElSkyDriveListParams)(tempObj);
			}
		}

		public override TElSkyDriveDataStorageObject.MetaClass GetMetaClass()
		{
			return TElSkyDriveFolder.MetaClass.fInstance;
		}

		public uint Count
		{
			get
			{
				return FCount;
			}
		}

		public TElSkyDriveFolder(TElSkyDriveDataStorage AStorage) : base(AStorage)
		{
		}
	}

	/// <summary>
	/// Tags on one tagged object; Enabled is derived from whether the item list exists.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveTags : SBUtils.TSBDisposableBase
	{
		protected internal int FCount;
		/// <summary>
		/// Null means tags are disabled; Clear empties the list but keeps it allocated.
		/// </summary>
		protected internal System.Collections.ArrayList FItems;
		protected internal TElSkyDriveTaggedObject FOwner;
		protected internal void ClearItems()
		{
			if (FItems == null)
				return;

			int I = 0;
			var Last = FItems.Count - 1;
			if (I <= Last)
				do
				{
					TElSkyDriveTag T = FItems[I] as TElSkyDriveTag;
					FItems[I] = null;
					object tempObj = T;
					SBUtils.__Global.FreeAndNil(ref tempObj);
					T = (TElSkyDriveTag)(tempObj);
					I++;
				} while (I <= Last);

			FItems.Clear();
		}

		/// <summary>
		/// Tags carry no separate flag; an allocated list means enabled.
		/// </summary>
		protected internal bool GetEnabled()
		{
			bool Result = FItems != null;
			return Result;
		}

		protected internal TElSkyDriveTag GetItem(int Index)
		{
			TElSkyDriveTags self = this;
			if (!self.Enabled)
				throw new EElSkyDriveDataStorageError("Comments are not allowed for this object");

			// Lazy fetch on first access: a reported count of 5 with no loaded tags calls Refresh.
			if (FItems.Count < FCount)
				self.Refresh();

			TElSkyDriveTag Result = FItems[Index] as TElSkyDriveTag;
			return Result;
		}

		/// <summary>
		/// Mirrors the comments Load, but the list is kept only when "tags_enabled" is true; a
		/// nonzero count alone does not keep it.
		/// </summary>
		protected internal void Load(TElJsonEntity Data)
		{
			TElSkyDriveTags self = this;
			if (Data is TElJsonObject)
			{
				FCount = (int)((Data as TElJsonObject).GetIntegerValue("tags_count", 0L));
				if ((Data as TElJsonObject).GetBooleanValue("tags_enabled", false))
				{
					if (FItems == null)
						FItems = new System.Collections.ArrayList();
					else
						self.ClearItems();
				}
				else
				{
					self.ClearItems();
					object tempObj = FItems;
					SBUtils.__Global.FreeAndNil(ref tempObj);
					FItems = (System.Collections.ArrayList)(tempObj);
				}
			}
			else if (Data is TElJsonArray)
			{
				// Array branch: tags that fail to load are freed and skipped, and FCount becomes
				// the number loaded.
				if (FItems == null)
					FItems = new System.Collections.ArrayList();
				else
					self.ClearItems();

				int I = 0;
				var Last = (Data as TElJsonArray).Length - 1;
				if (I <= Last)
					do
					{
						TElJsonEntity V = (Data as TElJsonArray)[I];
						if ((V != null) && (V is TElJsonObject))
						{
							TElSkyDriveTag T = new TElSkyDriveTag(this);
							try
							{
								T.Load(V as TElJsonObject);
								FItems.Add(T);
							}
							catch (Exception)
							{
								object tempObj2 = T;
								SBUtils.__Global.FreeAndNil(ref tempObj2);
								T = (TElSkyDriveTag)(tempObj2);
							}
						}
						I++;
					} while (I <= Last);

				FCount = FItems.Count;
			}
		}

		public TElSkyDriveTags(TElSkyDriveTaggedObject AOwner)
		{
			FOwner = AOwner;
			FCount = 0;
			FItems = null;
		}

		/// <summary>
		/// Clear leaves the list allocated, so it is freed separately here.
		/// </summary>
		public override void Destroy()
		{
			TElSkyDriveTags self = this;
			self.Clear();
			object tempObj = FItems;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			FItems = (System.Collections.ArrayList)(tempObj);
			base.Destroy();
		}

		public void Assign(TElSkyDriveTags Source)
		{
			TElSkyDriveTags self = this;
			self.Clear();
			FCount = Source.FCount;
			if (Source.FItems != null)
			{
				if (FItems == null)
					FItems = new System.Collections.ArrayList();

				int I = 0;
				var Last = Source.FItems.Count - 1;
				if (I <= Last)
					do
					{
						// The cloned tag is re-parented to this collection.
						FItems.Add((Source.FItems[I] as TElSkyDriveTag).Clone());
						(FItems[I] as TElSkyDriveTag).FOwner = this;
						I++;
					} while (I <= Last);
			}
		}

		/// <summary>
		/// Keeps the list allocated, so Enabled stays the same across Clear.
		/// </summary>
		public void Clear()
		{
			TElSkyDriveTags self = this;
			self.ClearItems();
			FCount = 0;
		}

		/// <summary>
		/// Fetches the owner's record for the count and enabled state, then the "/tags" data array
		/// if anything is there.
		/// </summary>
		public void Refresh()
		{
			TElJsonObject Data;
			TElJsonEntity V;
			TElSkyDriveTags self = this;
			self.Clear();
			// The storage is checked directly on the owner because this collection has no
			// GetStorage helper.
			if (((FOwner != null) ? (FOwner.Storage == null) : true))
				throw new EElSkyDriveDataStorageError("SkyDrive data storage not found");

			FOwner.Storage.PerformGet(("https://apis.live.net/v5.0/" + FOwner.ID), false, out Data);
			try
			{
				self.Load(Data);
			}
			finally
			{
				object tempObj = Data;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				Data = (TElJsonObject)(tempObj);
			}

			// The tags list is requested only when tags are enabled and the reported count is
			// above zero.
			if ((self.Enabled ? FCount > 0 : false))
			{
				FOwner.Storage.PerformGet(("https://apis.live.net/v5.0/" + FOwner.ID + "/tags"), false, out Data);
				try
				{
					V = Data.GetValueIfExists("data");
					if ((V != null) && (V is TElJsonArray))
						self.Load(V as TElJsonArray);
				}
				finally
				{
					object tempObj2 = Data;
					SBUtils.__Global.FreeAndNil(ref tempObj2);
					Data = (TElJsonObject)(tempObj2);
				}
			}
		}

		public int Count
		{
			get
			{
				return FCount;
			}
		}

		public bool Enabled
		{
			get
			{
				TElSkyDriveTags self = this;
				bool Result = self.GetEnabled();
				return Result;
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElSkyDriveTag this[int Index]
		{
			get
			{
				TElSkyDriveTags self = this;
				TElSkyDriveTag Result = self.GetItem(Index);
				return Result;
			}
		}

		public TElSkyDriveTaggedObject Owner
		{
			get
			{
				return FOwner;
			}
		}
	}
}
