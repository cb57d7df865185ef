/*
 * Models one Google storage entry and builds a stream that wraps upload data.
 * TElGoogleDataStorageObject holds a snapshot of an entry's metadata, which Assign and Clone copy
 * between instances. Its storage operations hand themselves, or a clone, to the owning
 * TElGoogleDataStorage reached through GetStorage. Categories and links are kept as parallel
 * string lists, one list per attribute, so a single index addresses one whole category or link.
 * TElGooglePrefixedPostfixedUploadStream serves a prefix, then a counted stretch of a source
 * stream, then a postfix, as one forward-only read; in its multipart form the prefix carries an
 * Atom XML part and a part header built from a boundary.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using SBDataStorage;
using SBStringList;
using SBTypes;
using SBUtils;

namespace SBGoogleDataStorage
{
	/// <summary>
	/// Keeps each category as the same index in three parallel lists: scheme, term and label. Only
	/// code inside the assembly can add entries; other callers can only read, clear or copy them.
	/// </summary>
	public class TElGoogleDataStorageObjectCategories : TSBDisposableBase
	{
		protected internal TElStringList FSchemes;
		protected internal TElStringList FTerms;
		protected internal TElStringList FLabels;
		protected internal bool FDisposed = false;

		/// <summary>
		/// Appends one value to every list in the same order so the lists stay the same length.
		/// Adding to only one list would shift the index pairing for every later entry.
		/// </summary>
		protected internal void Add(string Scheme, string Term, string Lab)
		{
			FSchemes.Add(Scheme);
			FTerms.Add(Term);
			FLabels.Add(Lab);
		}

		protected internal string GetScheme(int Index)
		{
			return FSchemes.get_Strings(Index);
		}

		protected internal string GetTerm(int Index)
		{
			return FTerms.get_Strings(Index);
		}

		protected internal string GetLabel(int Index)
		{
			return FLabels.get_Strings(Index);
		}

		/// <summary>
		/// Reads the count from the scheme list alone, which matches the other lists only while
		/// Add, Clear and Assign are the only ways they change.
		/// </summary>
		protected internal int GetCount()
		{
			return FSchemes.Count;
		}

		/// <summary>
		/// The FDisposed flag makes a second call do nothing, including the base call. The lists
		/// are freed only on an explicit dispose, not from a finalizer path. Each field is passed
		/// through an object temporary because FreeAndNil takes an object by reference, and is then
		/// reassigned from it.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object tmpRefParam = FSchemes;
						SBUtils.__Global.FreeAndNil(ref tmpRefParam);
						FSchemes = (TElStringList)tmpRefParam;
						object tmpRefParam2 = FTerms;
						SBUtils.__Global.FreeAndNil(ref tmpRefParam2);
						FTerms = (TElStringList)tmpRefParam2;
						object tmpRefParam3 = FLabels;
						SBUtils.__Global.FreeAndNil(ref tmpRefParam3);
						FLabels = (TElStringList)tmpRefParam3;
					}

					FDisposed = true;
				}
				finally
				{
					// Runs in finally so base cleanup happens even if freeing one of the lists
					// throws.
					base.Dispose(Disposing);
				}
			}
		}

		public TElGoogleDataStorageObjectCategories() : base()
		{
			FSchemes = new TElStringList();
			FTerms = new TElStringList();
			FLabels = new TElStringList();
		}

		/// <summary>
		/// Replaces each list's contents with the matching list of Source, which must not be null.
		/// Source's lists are assumed to have equal lengths, as Add keeps them.
		/// </summary>
		public void Assign(TElGoogleDataStorageObjectCategories Source)
		{
			FSchemes.Assign(Source.FSchemes);
			FTerms.Assign(Source.FTerms);
			FLabels.Assign(Source.FLabels);
		}

		public void Clear()
		{
			FSchemes.Clear();
			FTerms.Clear();
			FLabels.Clear();
		}

		/// <summary>
		/// IndexerName gives the default indexer the name Schemes for other .NET languages. Terms
		/// and labels for the same index are read through get_Terms and get_Labels.
		/// </summary>
		[IndexerName("Schemes")]
		public string this[int Index]
		{
			get
			{
				return GetScheme(Index);
			}
		}

		public string get_Terms(int Index)
		{
			return GetTerm(Index);
		}

		public string get_Labels(int Index)
		{
			return GetLabel(Index);
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}

	/// <summary>
	/// Keeps each link as the same index in four parallel lists: rel, type, href and title. The
	/// lists follow the same rules as the category lists.
	/// </summary>
	public class TElGoogleDataStorageObjectLinks : TSBDisposableBase
	{
		protected internal TElStringList FRels;
		protected internal TElStringList FTypes;
		protected internal TElStringList FHrefs;
		protected internal TElStringList FTitles;
		protected internal bool FDisposed = false;

		/// <summary>
		/// Appends to all four lists together, keeping one index per link across them.
		/// </summary>
		protected internal void Add(string Rel, string Tp, string Href, string Title)
		{
			FRels.Add(Rel);
			FTypes.Add(Tp);
			FHrefs.Add(Href);
			FTitles.Add(Title);
		}

		protected internal string GetRel(int Index)
		{
			return FRels.get_Strings(Index);
		}

		/// <summary>
		/// Takes an index, so it overloads object.GetType() rather than replacing it.
		/// </summary>
		protected internal string GetType(int Index)
		{
			return FTypes.get_Strings(Index);
		}

		protected internal string GetHref(int Index)
		{
			return FHrefs.get_Strings(Index);
		}

		protected internal string GetTitle(int Index)
		{
			return FTitles.get_Strings(Index);
		}

		/// <summary>
		/// Counts links by the rel list, relying on the four lists staying the same length.
		/// </summary>
		protected internal int GetCount()
		{
			return FRels.Count;
		}

		/// <summary>
		/// Same guarded, explicit-only release as the categories class, applied to four lists.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object tmpRefParam = FRels;
						SBUtils.__Global.FreeAndNil(ref tmpRefParam);
						FRels = (TElStringList)tmpRefParam;
						object tmpRefParam2 = FTypes;
						SBUtils.__Global.FreeAndNil(ref tmpRefParam2);
						FTypes = (TElStringList)tmpRefParam2;
						object tmpRefParam3 = FHrefs;
						SBUtils.__Global.FreeAndNil(ref tmpRefParam3);
						FHrefs = (TElStringList)tmpRefParam3;
						object tmpRefParam4 = FTitles;
						SBUtils.__Global.FreeAndNil(ref tmpRefParam4);
						FTitles = (TElStringList)tmpRefParam4;
					}

					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElGoogleDataStorageObjectLinks() : base()
		{
			FRels = new TElStringList();
			FTypes = new TElStringList();
			FHrefs = new TElStringList();
			FTitles = new TElStringList();
		}

		public void Assign(TElGoogleDataStorageObjectLinks Source)
		{
			FRels.Assign(Source.FRels);
			FTypes.Assign(Source.FTypes);
			FHrefs.Assign(Source.FHrefs);
			FTitles.Assign(Source.FTitles);
		}

		public void Clear()
		{
			FRels.Clear();
			FTypes.Clear();
			FHrefs.Clear();
			FTitles.Clear();
		}

		[IndexerName("Rels")]
		public string this[int Index]
		{
			get
			{
				return GetRel(Index);
			}
		}

		public string get_Types(int Index)
		{
			return GetType(Index);
		}

		public string get_Hrefs(int Index)
		{
			return GetHref(Index);
		}

		public string get_Titles(int Index)
		{
			return GetTitle(Index);
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}

	/// <summary>
	/// Has no public setters. Values arrive through Assign, Clear or direct field access inside the
	/// assembly, and every operation goes through the owning storage.
	/// </summary>
	[PopulateAsyncMethods(true)]
	public class TElGoogleDataStorageObject : TElCustomDataStorageObject
	{
		/// <summary>
		/// The owner is given at construction and may be null; GetStorage checks it before any
		/// storage call.
		/// </summary>
		protected internal TElGoogleDataStorage FStorage;
		protected internal string FType;
		protected internal bool FFolder;
		protected internal string FID;
		protected internal string FTitle;
		protected internal string FSummary;
		protected internal string FContentSrc;
		protected internal string FContentType;
		protected internal string FAuthorName;
		protected internal string FAuthorEmail;
		protected internal TElGoogleDataStorageObjectCategories FCategories;
		protected internal DateTime FPublicationDate;
		protected internal DateTime FUpdateDate;
		protected internal TElGoogleDataStorageObjectLinks FLinks;
		protected internal string FResourceID;
		protected internal string FCompleteResourceID;
		protected internal string FResourceType;
		protected internal string FLastModifiedByName;
		protected internal string FLastModifiedByEmail;
		protected internal DateTime FLastViewedDate;
		/// <summary>
		/// Clear sets this to -1, so -1 means no quota figure is known.
		/// </summary>
		protected internal long FQuotaBytesUsed;
		protected internal bool FWritersCanInvite;
		protected internal bool FStarred;
		protected internal bool FTrashed;
		protected internal bool FHidden;
		protected internal bool FViewed;
		protected internal bool FMine;
		protected internal bool FPrivate;
		protected internal bool FSharedWithDomain;
		protected internal TElStringList FContainingFolders;
		protected internal string FETag;
		protected internal TSBGoogleDocType FDocType;
		protected internal bool FDisposed = false;

		/// <summary>
		/// Every storage call goes through here, so an object built with a null owner fails each
		/// operation with this error instead of a null reference.
		/// </summary>
		protected internal TElGoogleDataStorage GetStorage()
		{
			if (FStorage == null)
			{
				throw new EElGoogleDataStorageError("Google storage component not found");
			}

			return FStorage;
		}

		/// <summary>
		/// Frees the three owned collections only on an explicit dispose. The owner is not freed,
		/// because this object does not own it.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object tmpRefParam = FCategories;
						SBUtils.__Global.FreeAndNil(ref tmpRefParam);
						FCategories = (TElGoogleDataStorageObjectCategories)tmpRefParam;
						object tmpRefParam2 = FLinks;
						SBUtils.__Global.FreeAndNil(ref tmpRefParam2);
						FLinks = (TElGoogleDataStorageObjectLinks)tmpRefParam2;
						object tmpRefParam3 = FContainingFolders;
						SBUtils.__Global.FreeAndNil(ref tmpRefParam3);
						FContainingFolders = (TElStringList)tmpRefParam3;
					}

					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// Only the collections are created here. Strings stay null rather than "" until Clear
		/// runs, and Mine, PrivateObj, SharedWithDomain and WritersCanInvite stay false, although
		/// Clear sets them to true.
		/// </summary>
		public TElGoogleDataStorageObject(TElGoogleDataStorage Owner) : base()
		{
			FStorage = Owner;
			FCategories = new TElGoogleDataStorageObjectCategories();
			FLinks = new TElGoogleDataStorageObjectLinks();
			FContainingFolders = new TElStringList();
		}

		/// <summary>
		/// A null Source or another subclass of TElCustomDataStorageObject fails the type test and
		/// throws. The owner and the disposed flag are not copied, so the target stays bound to its
		/// own storage.
		/// </summary>
		public override void Assign(TElCustomDataStorageObject Source)
		{
			if (!(Source is TElGoogleDataStorageObject))
			{
				throw new EElGoogleDataStorageError("Bad parameters");
			}

			// Base fields are copied first; the Google-specific fields then overwrite only their
			// own values.
			base.Assign(Source);
			FType = (Source as TElGoogleDataStorageObject).FType;
			FFolder = (Source as TElGoogleDataStorageObject).FFolder;
			FID = (Source as TElGoogleDataStorageObject).FID;
			FTitle = (Source as TElGoogleDataStorageObject).FTitle;
			FSummary = (Source as TElGoogleDataStorageObject).FSummary;
			FContentSrc = (Source as TElGoogleDataStorageObject).FContentSrc;
			FContentType = (Source as TElGoogleDataStorageObject).FContentType;
			FAuthorName = (Source as TElGoogleDataStorageObject).FAuthorName;
			FAuthorEmail = (Source as TElGoogleDataStorageObject).FAuthorEmail;
			FCategories.Assign((Source as TElGoogleDataStorageObject).FCategories);
			FPublicationDate = (Source as TElGoogleDataStorageObject).FPublicationDate;
			FUpdateDate = (Source as TElGoogleDataStorageObject).FUpdateDate;
			FLinks.Assign((Source as TElGoogleDataStorageObject).FLinks);
			FResourceID = (Source as TElGoogleDataStorageObject).FResourceID;
			FCompleteResourceID = (Source as TElGoogleDataStorageObject).FCompleteResourceID;
			FResourceType = (Source as TElGoogleDataStorageObject).FResourceType;
			FLastModifiedByName = (Source as TElGoogleDataStorageObject).FLastModifiedByName;
			FLastModifiedByEmail = (Source as TElGoogleDataStorageObject).FLastModifiedByEmail;
			FLastViewedDate = (Source as TElGoogleDataStorageObject).FLastViewedDate;
			FQuotaBytesUsed = (Source as TElGoogleDataStorageObject).FQuotaBytesUsed;
			FWritersCanInvite = (Source as TElGoogleDataStorageObject).FWritersCanInvite;
			FStarred = (Source as TElGoogleDataStorageObject).FStarred;
			FTrashed = (Source as TElGoogleDataStorageObject).FTrashed;
			FHidden = (Source as TElGoogleDataStorageObject).FHidden;
			FViewed = (Source as TElGoogleDataStorageObject).FViewed;
			FMine = (Source as TElGoogleDataStorageObject).FMine;
			FPrivate = (Source as TElGoogleDataStorageObject).FPrivate;
			FSharedWithDomain = (Source as TElGoogleDataStorageObject).FSharedWithDomain;
			FContainingFolders.Assign((Source as TElGoogleDataStorageObject).FContainingFolders);
			FDocType = (Source as TElGoogleDataStorageObject).FDocType;
			FETag = (Source as TElGoogleDataStorageObject).FETag;
		}

		/// <summary>
		/// The copy shares the owner, but Assign fills its own category, link and folder lists, so
		/// clearing the clone leaves this object's lists intact.
		/// </summary>
		public override TElCustomDataStorageObject Clone()
		{
			TElCustomDataStorageObject Result = new TElGoogleDataStorageObject(FStorage);
			Result.Assign(this);
			return Result;
		}

		/// <summary>
		/// Dates reset to DateTime.FromOADate(0), the OLE Automation zero date. FDocType and the
		/// owner are left as they were.
		/// </summary>
		public void Clear()
		{
			FType = "";
			FFolder = false;
			FID = "";
			FTitle = "";
			FSummary = "";
			FContentSrc = "";
			FContentType = "";
			FAuthorName = "";
			FAuthorEmail = "";
			FCategories.Clear();
			FPublicationDate = DateTime.FromOADate(0);
			FUpdateDate = DateTime.FromOADate(0);
			FLinks.Clear();
			FResourceID = "";
			FCompleteResourceID = "";
			FResourceType = "";
			FLastModifiedByName = "";
			FLastModifiedByEmail = "";
			FLastViewedDate = DateTime.FromOADate(0);
			FQuotaBytesUsed = -1;
			FWritersCanInvite = true;
			FStarred = false;
			FTrashed = false;
			FHidden = false;
			FViewed = false;
			FMine = true;
			FPrivate = true;
			FSharedWithDomain = true;
			FContainingFolders.Clear();
			FETag = "";
		}

		/// <summary>
		/// Uses a non-permanent delete by default.
		/// </summary>
		public void Delete()
		{
			Delete(false);
		}

		/// <summary>
		/// Works on a clone because DeleteObject takes its object by reference and may change that
		/// variable; this instance is never passed, so the caller's reference stays valid. The
		/// finally releases whatever Obj holds afterwards, even when the delete throws.
		/// </summary>
		public void Delete(bool DeletePermanently)
		{
			TElGoogleDataStorageObject Obj = Clone() as TElGoogleDataStorageObject;
			try
			{
				GetStorage().DeleteObject(ref Obj, DeletePermanently);
			}
			finally
			{
				// Skips the release when DeleteObject left the variable null.
				if (Obj != null)
				{
					TElCustomDataStorageObject tmpRefParam = Obj;
					GetStorage().ReleaseObject(ref tmpRefParam);
				}
			}
		}

		public bool Exists()
		{
			// Passes this instance itself, not a clone, so the check uses its current identifying
			// fields.
			bool Result = GetStorage().ObjectExists(this);

			return Result;
		}

		public void Refresh()
		{
			// Hands this instance to the storage, unlike Delete, which hands over a clone.
			GetStorage().RefreshObject(this);
		}

		public TElCustomDataStorageObject Copy(string DestTitle)
		{
			// Returns the object produced by the storage. This instance stays the source.
			TElCustomDataStorageObject Result = GetStorage().CopyObject(this, DestTitle);

			return Result;
		}

		public void Move(TElGoogleDataStorageObject DestFolder)
		{
			GetStorage().MoveObject(this, DestFolder);
		}

		public void Write(Stream Data, bool OverwriteChanges, bool Append, string ContentType, TSBGoogleDataStorageEncoding Encoding, TElCustomDataStorageSecurityHandler Handler)
		{
			// Passes every argument through unchanged. OverwriteChanges, Append, ContentType,
			// Encoding and Handler are interpreted by the storage.
			GetStorage().WriteObject(this, Data, OverwriteChanges, Append, ContentType, Encoding, Handler);
		}

		public void Read(Stream Strm)
		{
			GetStorage().ReadObject(this, Strm);
		}

		public void Read(Stream Strm, TSBGoogleDataStorageEncoding Encoding)
		{
			GetStorage().ReadObject(this, Strm, Encoding);
		}

		public void Read(Stream Strm, string Format, TSBGoogleDataStorageEncoding Encoding)
		{
			GetStorage().ReadObject(this, Strm, Format, Encoding);
		}

		// for folders only
		public TElGoogleDataStorageObject AcquireObject(string Title)
		{
			// The folder test runs before GetStorage, so a non-folder fails with this message even
			// when it has no owner. The same guard opens every folder-only method below.
			if (!FFolder)
			{
				throw new EElGoogleDataStorageError("Object is not a folder");
			}

			TElGoogleDataStorageObject Result = GetStorage().AcquireObject(this, Title);

			return Result;
		}

		/// <summary>
		/// The child object with the given Title is acquired from this folder, read, and then
		/// released.
		/// </summary>
		public void ReadObject(string Title, Stream Strm, string Format, TSBGoogleDataStorageEncoding Encoding)
		{
			if (!FFolder)
			{
				throw new EElGoogleDataStorageError("Object is not a folder");
			}

			// The acquired child is owned by this method and must be released. The finally below
			// does that even when reading fails.
			TElGoogleDataStorageObject Obj = GetStorage().AcquireObject(this, Title);
			try
			{
				GetStorage().ReadObject(Obj, Strm, Format, Encoding);
			}
			finally
			{
				// Skips the release when AcquireObject returned null.
				if (Obj != null)
				{
					TElCustomDataStorageObject tmpRefParam = Obj;
					GetStorage().ReleaseObject(ref tmpRefParam);
				}
			}
		}

		public void List(TElDataStorageObjectList Objects)
		{
			if (!FFolder)
			{
				throw new EElGoogleDataStorageError("Object is not a folder");
			}

			// Fills the caller's list; ownership of the added objects follows the storage's List.
			GetStorage().List(this, Objects);
		}

		public void List(string Query, bool ShowFolders, bool ShowDeleted, TSBGoogleEntryOrder OrderBy, TElDataStorageObjectList Objects)
		{
			if (!FFolder)
			{
				throw new EElGoogleDataStorageError("Object is not a folder");
			}

			GetStorage().List(this, Query, ShowFolders, ShowDeleted, OrderBy, Objects);
		}

		public void List(string Query, string Alt, string Author, long StartIndex, long MaxResults, DateTime UpdatedMin, DateTime UpdatedMax, string Category, string Title, bool ExactTitle, DateTime OpenedMin, DateTime OpenedMax, string Owner, string Writer, string Reader, bool ShowFolders, bool ShowDeleted, TSBGoogleEntryOrder OrderBy, TElDataStorageObjectList Objects)
		{
			if (!FFolder)
			{
				throw new EElGoogleDataStorageError("Object is not a folder");
			}

			GetStorage().List(this, Query, Alt, Author, StartIndex, MaxResults, UpdatedMin, UpdatedMax, Category, Title, ExactTitle, OpenedMin, OpenedMax, Owner, Writer, Reader, ShowFolders, ShowDeleted, OrderBy, Objects);
		}

		/// <summary>
		/// Returns a string array from the storage instead of filling a caller-supplied list; the
		/// other arguments are the same as in the overload above.
		/// </summary>
		public string[] List(string Query, string Alt, string Author, long StartIndex, long MaxResults, DateTime UpdatedMin, DateTime UpdatedMax, string Category, string Title, bool ExactTitle, DateTime OpenedMin, DateTime OpenedMax, string Owner, string Writer, string Reader, bool ShowFolders, bool ShowDeleted, TSBGoogleEntryOrder OrderBy)
		{
			if (!FFolder)
			{
				throw new EElGoogleDataStorageError("Object is not a folder");
			}

			string[] Result = GetStorage().List(this, Query, Alt, Author, StartIndex, MaxResults, UpdatedMin, UpdatedMax, Category, Title, ExactTitle, OpenedMin, OpenedMax, Owner, Writer, Reader, ShowFolders, ShowDeleted, OrderBy);

			return Result;
		}

		public void DeleteObject(string Title, bool DeletePermanently)
		{
			if (!FFolder)
			{
				throw new EElGoogleDataStorageError("Object is not a folder");
			}

			// Acts on a child named by Title inside this folder, unlike Delete(), which acts on
			// this object.
			GetStorage().DeleteObject(this, Title, DeletePermanently);
		}

		public bool ObjectExists(string Title)
		{
			if (!FFolder)
			{
				throw new EElGoogleDataStorageError("Object is not a folder");
			}

			bool Result = GetStorage().ObjectExists(this, Title);

			return Result;
		}

		public TElCustomDataStorageObject CopyObject(string SrcTitle, string DestTitle)
		{
			if (!FFolder)
			{
				throw new EElGoogleDataStorageError("Object is not a folder");
			}

			// Copies a child named SrcTitle within this folder; Copy(string) copies this object
			// itself.
			TElCustomDataStorageObject Result = GetStorage().CopyObject(this, SrcTitle, DestTitle);

			return Result;
		}

		public void MoveObject(string Title, TElGoogleDataStorageObject DestFolder)
		{
			if (!FFolder)
			{
				throw new EElGoogleDataStorageError("Object is not a folder");
			}

			GetStorage().MoveObject(this, Title, DestFolder);
		}

		/// <summary>
		/// Has no folder guard, so files and folders can both ask for their containing folder.
		/// </summary>
		public TElGoogleDataStorageObject GetFolder()
		{
			TElGoogleDataStorageObject Result = GetStorage().GetObjectFolder(this);

			return Result;
		}

		public bool Folder
		{
			get
			{
				return FFolder;
			}
		}

		public string ObjectType
		{
			get
			{
				return FType;
			}
		}

		public string ID
		{
			get
			{
				return FID;
			}
		}

		public string Title
		{
			get
			{
				return FTitle;
			}
		}

		public string Summary
		{
			get
			{
				return FSummary;
			}
		}

		public string ContentSrc
		{
			get
			{
				return FContentSrc;
			}
		}

		public string ContentType
		{
			get
			{
				return FContentType;
			}
		}

		public string AuthorName
		{
			get
			{
				return FAuthorName;
			}
		}

		public string AuthorEmail
		{
			get
			{
				return FAuthorEmail;
			}
		}

		public TElGoogleDataStorageObjectCategories Categories
		{
			get
			{
				return FCategories;
			}
		}

		public DateTime PublicationDate
		{
			get
			{
				return FPublicationDate;
			}
		}

		public DateTime UpdateDate
		{
			get
			{
				return FUpdateDate;
			}
		}

		public TElGoogleDataStorageObjectLinks Links
		{
			get
			{
				return FLinks;
			}
		}

		public string ResourceID
		{
			get
			{
				return FResourceID;
			}
		}

		public string CompleteResourceID
		{
			get
			{
				return FCompleteResourceID;
			}
		}

		public string ResourceType
		{
			get
			{
				return FResourceType;
			}
		}

		public string LastModifiedByName
		{
			get
			{
				return FLastModifiedByName;
			}
		}

		public string LastModifiedByEmail
		{
			get
			{
				return FLastModifiedByEmail;
			}
		}

		public DateTime LastViewedDate
		{
			get
			{
				return FLastViewedDate;
			}
		}

		public long QuotaBytesUsed
		{
			get
			{
				return FQuotaBytesUsed;
			}
		}

		public bool WritersCanInvite
		{
			get
			{
				return FWritersCanInvite;
			}
		}

		public bool Starred
		{
			get
			{
				return FStarred;
			}
		}

		public bool Trashed
		{
			get
			{
				return FTrashed;
			}
		}

		public bool Hidden
		{
			get
			{
				return FHidden;
			}
		}

		public bool Viewed
		{
			get
			{
				return FViewed;
			}
		}

		public bool Mine
		{
			get
			{
				return FMine;
			}
		}

		/// <summary>
		/// Exposes the private flag under the name PrivateObj, reading FPrivate.
		/// </summary>
		public bool PrivateObj
		{
			get
			{
				return FPrivate;
			}
		}

		public bool SharedWithDomain
		{
			get
			{
				return FSharedWithDomain;
			}
		}

		public TElStringList ContainingFolders
		{
			get
			{
				return FContainingFolders;
			}
		}

		public string ETag
		{
			get
			{
				return FETag;
			}
		}

		public TSBGoogleDocType DocType
		{
			get
			{
				return FDocType;
			}
		}
	}

	/// <summary>
	/// Every constructor forwards its arguments unchanged to ESecureBlackboxError. Errors thrown
	/// here use the message-only form.
	/// </summary>
	internal class EElGoogleDataStorageError : ESecureBlackboxError
	{
		public EElGoogleDataStorageError(string AMessage) : base(AMessage)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElGoogleDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElGoogleDataStorageError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public EElGoogleDataStorageError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	/// <summary>
	/// Length and Position track only bytes served by Read. Seek, SetLength, Write and the Position
	/// setter change nothing.
	/// </summary>
	public class TElGooglePrefixedPostfixedUploadStream : Stream, IDisposable
	{
		protected Stream FSourceStream;
		protected string FBoundary;
		protected byte[] FAtomXmlPart;
		protected string FContentType;
		protected bool FReleaseSourceStream;
		protected byte[] FPrefix;
		protected byte[] FPostfix;
		protected long FDocLen;
		protected long FTotalOut;
		protected long FWritten;
		protected bool FDisposed = false;

		/// <summary>
		/// For boundary B and content type T, the prefix is "--B", CRLF, the Atom header, a blank
		/// line, the XML, a blank line, "--B", CRLF, "Content-Type: T" and a blank line. The
		/// postfix is CRLF then "--B--". The XML bytes pass through StringOfBytes and back through
		/// BytesOfString.
		/// </summary>
		protected void PrepareMultipartRelatedOutput()
		{
			FPrefix = SBUtils.__Global.BytesOfString("--" + FBoundary + "\r\n" + "Content-Type: application/atom+xml" + "\r\n\r\n" + SBUtils.__Global.StringOfBytes(FAtomXmlPart) + "\r\n\r\n" + "--" + FBoundary + "\r\n" + "Content-Type: " + FContentType + "\r\n\r\n");

			FPostfix = SBUtils.__Global.BytesOfString("\r\n--" + FBoundary + "--");
		}

		/// <summary>
		/// IDisposable calls, such as a using statement, reach this method through the explicit
		/// implementation below. The source stream and buffers are freed only when
		/// ReleaseSourceStream was set; otherwise the caller keeps ownership of the source.
		/// </summary>
		protected void Dispose()
		{
			if (!FDisposed)
			{
				if (FReleaseSourceStream)
				{
					object tmpRefParam = FSourceStream;
					SBUtils.__Global.FreeAndNil(ref tmpRefParam);
					FSourceStream = (Stream)tmpRefParam;
					FAtomXmlPart = null;
					FPrefix = null;
					FPostfix = null;
				}

				FDisposed = true;
			}
		}
		void IDisposable.Dispose()
		{
			Dispose();
		}

		/// <summary>
		/// Reading starts at the source's current position, so that position must be set before
		/// construction. Example: source length 100, position 30. Count 0 gives 70 document bytes,
		/// Count 50 gives 50, and Count 200 is capped at 70.
		/// </summary>
		public TElGooglePrefixedPostfixedUploadStream(Stream SourceStream, string Boundary, byte[] AtomXmlPart, string ContentType, long Count = 0, bool ReleaseSourceStream = false) : base()
		{
			FSourceStream = SourceStream;
			FBoundary = Boundary;
			FAtomXmlPart = AtomXmlPart;
			FContentType = ContentType;
			FReleaseSourceStream = ReleaseSourceStream;
			FPrefix = SBUtils.__Global.EmptyArray();
			FPostfix = SBUtils.__Global.EmptyArray();
			PrepareMultipartRelatedOutput();
			if (Count == 0)
			{
				FDocLen = FSourceStream.Length - FSourceStream.Position;
			}
			else
			{
				FDocLen = SBUtils.__Global.Min(Count, FSourceStream.Length - FSourceStream.Position);
			}

			// The total is fixed here, so Length does not follow later growth of the source.
			FTotalOut = SBUtils.__Global.GetLength(FPrefix) + SBUtils.__Global.GetLength(FPostfix) + FDocLen;
			FWritten = 0;
		}

		/// <summary>
		/// Raw-prefix form, with no postfix and no multipart framing; FBoundary, FContentType and
		/// FAtomXmlPart stay unset. The prefix goes through CloneArray rather than being stored
		/// directly, unlike AtomXmlPart above.
		/// </summary>
		public TElGooglePrefixedPostfixedUploadStream(Stream SourceStream, byte[] Prefix, long Count = 0, bool ReleaseSourceStream = false) : base()
		{
			FSourceStream = SourceStream;
			FReleaseSourceStream = ReleaseSourceStream;
			FPrefix = SBUtils.__Global.CloneArray(Prefix);
			FPostfix = SBUtils.__Global.EmptyArray();
			if (Count == 0)
			{
				FDocLen = FSourceStream.Length - FSourceStream.Position;
			}
			else
			{
				FDocLen = SBUtils.__Global.Min(Count, FSourceStream.Length - FSourceStream.Position);
			}

			FTotalOut = SBUtils.__Global.GetLength(FPrefix) + SBUtils.__Global.GetLength(FPostfix) + FDocLen;
			FWritten = 0;
		}

		public override bool CanRead
		{
			get
			{
				bool Result = true;
				return Result;
			}
		}

		public override bool CanSeek
		{
			get
			{
				bool Result = true;
				return Result;
			}
		}

		public override bool CanWrite
		{
			get
			{
				bool Result = true;
				return Result;
			}
		}

		/// <summary>
		/// Reports prefix plus document plus postfix as computed at construction, not the source's
		/// length.
		/// </summary>
		public override long Length
		{
			get
			{
				long Result = FTotalOut;
				return Result;
			}
		}

		/// <summary>
		/// Returns how many bytes Read has produced. Assigning a value is ignored, so the stream
		/// cannot be rewound.
		/// </summary>
		public override long Position
		{
			get
			{
				long Result = FWritten;
				return Result;
			}
			set
			{
			}
		}

		public override void Flush()
		{
		}

		/// <summary>
		/// Answers only the two query forms, end with offset 0 and current with offset 0. Every
		/// other request returns 0 without moving anything.
		/// </summary>
		public override long Seek(long Offset, SeekOrigin Origin)
		{
			long Result;
			if (Origin == SeekOrigin.End && Offset == 0)
			{
				Result = FTotalOut;
			}
			else if (Origin == SeekOrigin.Current && Offset == 0)
			{
				Result = FWritten;
			}
			else
			{
				Result = 0;
			}

			return Result;
		}

		public override void SetLength(long Value)
		{
		}

		/// <summary>
		/// FWritten places the read in one of three regions: prefix [0, P), document [P, P+D) and
		/// postfix [P+D, P+D+Q). Example with P=10, D=5, Q=4 and Count 12: the first call copies 10
		/// prefix bytes, then reads 2 source bytes and returns 12. The next call reads 3 source
		/// bytes and then 4 postfix bytes, returning 7. Later calls return 0.
		/// </summary>
		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			int Result = 0;
			int CanRead;
			int CurrPos = Offset;
			int PrefixLen = SBUtils.__Global.GetLength(FPrefix);
			int PostfixLen = SBUtils.__Global.GetLength(FPostfix);
			if (Count > 0 && FWritten < PrefixLen)
			{
				// Example: with a 10-byte prefix, FWritten 4 and Count 100, 6 bytes are copied
				// from prefix offset 4.
				CanRead = (int)(SBUtils.__Global.Min(PrefixLen - FWritten, Count));
				SBUtils.__Global.SBMove(FPrefix, (int)FWritten, Buffer, CurrPos, CanRead);
				Result += CanRead;
				FWritten += CanRead;
				CurrPos += CanRead;
				Count -= CanRead;
			}

			// Only the bytes the source stream actually returned are counted. After a short read
			// from the source the call returns early, so the postfix is not served until the
			// document region is complete.
			if (Count > 0 && FWritten < PrefixLen + FDocLen)
			{
				CanRead = (int)(SBUtils.__Global.Min(PrefixLen + FDocLen - FWritten, Count));
				CanRead = FSourceStream.Read(Buffer, CurrPos, CanRead);
				Result += CanRead;
				FWritten += CanRead;
				CurrPos += CanRead;
				Count -= CanRead;
				if (FWritten < PrefixLen + FDocLen)
				{
					return Result;
				}
			}

			if (Count > 0 && FWritten < PrefixLen + FDocLen + PostfixLen)
			{
				CanRead = (int)(SBUtils.__Global.Min(PrefixLen + FDocLen + PostfixLen - FWritten, Count));
				// The postfix offset is how far FWritten has passed the end of the document. With
				// P=10, D=5 and FWritten 16, copying starts at postfix byte 1.
				SBUtils.__Global.SBMove(FPostfix, (int)(FWritten - PrefixLen - FDocLen), Buffer, CurrPos, CanRead);
				Result += CanRead;
				FWritten += CanRead;
			}

			return Result;
		}

		/// <summary>
		/// Input is ignored; the stream's content is fixed at construction.
		/// </summary>
		public override void Write(byte[] Buffer, int Offset, int Count)
		{
		}
	}
}
