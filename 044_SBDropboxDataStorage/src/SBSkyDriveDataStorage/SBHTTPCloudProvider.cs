/*
 * Turns JSON objects from the service into typed storage items (plain files, tagged uploads,
 * photos, audio and notebooks), plus the small records they hold for people, comments, tags and
 * photo sizes. Each item class extends the one above it. Load, Assign and Clear call the base
 * first and then handle the class's own fields, so a photo is filled by the file, tagged-object
 * and photo steps in turn. Destroy frees its own members before calling the base. Photo and audio
 * loads throw when the loaded FType does not match. Each item class has a nested MetaClass
 * singleton that creates instances bound to a storage, and content transfer and audio edits are
 * handed to the storage from GetStorage.
 */
using System;
using System.IO;

using System.Runtime.InteropServices;

using SBEncoding;
using SBUtils;

using SBStrUtils;
using SBTypes;
using SBMIME;
using SBJSON;

using SBDataStorage;

namespace SBSkyDriveDataStorage 
{
	/// <summary>
	/// A file (or rather a photo, document or another upload) having tags with people in the photo
	/// </summary>
	[ComVisible(false)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveTaggedObject : TElSkyDriveFile
	{
		// [protected] 
		protected internal TElSkyDriveTags FTags;

		// [internal] 
		protected internal override void Load(TElJsonObject Data)
		{
			// The base load runs first so the inherited fields are filled before the tags. FTags
			// is handed the whole item object rather than a sub-object, so finding the tag data
			// inside it is left to TElSkyDriveTags.
			base.Load(Data);
			FTags.Load(Data);
		}

		// [public] 
		public TElSkyDriveTaggedObject(TElSkyDriveDataStorage AStorage) : base(AStorage)
		{
			// The tag list is created with this object as its owner and is freed in Destroy, so it
			// lives exactly as long as this item.
			FTags = new TElSkyDriveTags(this);
		}

		// [public] 
		public override void Destroy()
		{
			// FreeAndNil takes an object variable by ref, and C# only passes a variable by ref
			// when its type matches exactly. The field is therefore copied into an object local,
			// and whatever FreeAndNil leaves there is written back to FTags.
			object TagsObj = FTags;
			SBUtils.__Global.FreeAndNil(ref TagsObj);
			FTags = (TElSkyDriveTags) TagsObj;
			// The base is destroyed last, after this class's own members, which reverses the order
			// of construction.
			base.Destroy();
		}

		/// <summary> 
		/// Assigns the properties of this item to another
		/// </summary>
		// [public] 
		public override void Assign(TElCustomDataStorageObject Source)
		{
			base.Assign(Source);

			// Tags are copied only when the source is also a tagged object. For any other source
			// this object keeps its current tags, because nothing here clears them.
			if (Source is TElSkyDriveTaggedObject)
			{
				FTags.Assign((Source as TElSkyDriveTaggedObject).FTags);
			}
		}

		/// <summary> 
		/// Clears the local properties of this item
		/// </summary>
		// [public] 
		public override void Clear()
		{
			base.Clear();
			// The list is emptied in place, so Tags returns the same instance after Clear as
			// before it.
			FTags.Clear();
		}

		// [public] 
		public override TElSkyDriveDataStorageObject.MetaClass GetMetaClass()
		{
			// Returning the shared singleton lets code holding any item create a new, empty item
			// of the same concrete class through the metaclass's @new.
			return TElSkyDriveTaggedObject.MetaClass.fInstance;
		}

		/// <summary> 
		/// The set of people tagged in the object
		/// </summary>
		public TElSkyDriveTags Tags
		{
			get
			{
				return FTags;
			}
		}

		/// <summary> 
		/// <see cref='SBSkyDriveDataStorage.TElSkyDriveTaggedObject'/> is a file
		/// (or rather a photo, document or another upload) having tags with people in the photo.
		/// objects.
		/// </summary>
		[ComVisible(false)]
		public class MetaClass : TElSkyDriveFile.MetaClass
		{
					
			/// <summary>
			/// One instance per class, created by the static constructor before the class is first
			/// used and never replaced, since the field is readonly.
			/// </summary>
			internal static readonly TElSkyDriveTaggedObject.MetaClass fInstance;

			public MetaClass() : base()
			{
			}

			public static TElSkyDriveTaggedObject.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElSkyDriveTaggedObject);
				}
			}

			// [public] 
			public override Object @new(TElSkyDriveDataStorage AStorage)
			{
				// Each call gives a new, unloaded object tied to the storage passed in; nothing is
				// copied from an existing item.
				Object result = new TElSkyDriveTaggedObject(AStorage);
				return result;
			}
			static MetaClass()
			{
				{
					fInstance = new TElSkyDriveTaggedObject.MetaClass();
				}
			}
		}

	}

	/// <summary>
	/// Represents a person in a stream of SkyDrive
	/// </summary>
	[ComVisible(false)]
    public class TElSkyDriveFriend : TSBDisposableBase
    {
		// [protected] 
		protected internal string FID;

		// [protected] 
		protected internal string FName;

		// [internal] 
		protected internal void Load(TElJsonObject Data)
		{
			// Missing keys become empty strings rather than leaving old values, so loading over an
			// existing friend replaces both fields.
			FID = Data.GetStringValue("id", SBStrUtils.__Global.EmptyString);
			FName = Data.GetStringValue("name", SBStrUtils.__Global.EmptyString);
		}

		// [public] 
		public TElSkyDriveFriend() : base()
		{
			FID = SBStrUtils.__Global.EmptyString;
			FName = SBStrUtils.__Global.EmptyString;
		}

		// [public] 
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FName);
			base.Destroy();
		}

		// [public] 
		public void Assign(TElSkyDriveFriend Source)
		{
			// Strings are immutable, so copying the references yields an independent copy. Source
			// must not be null.
			FID = Source.FID;
			FName = Source.FName;
		}

		// [public] 
		public void Clear()
		{
			// Setting the length to zero empties both strings, the same state the constructor sets
			// up.
			SBUtils.__Global.SetLength(ref FID, 0);
			SBUtils.__Global.SetLength(ref FName, 0);
		}

		// [public] 
		public TElSkyDriveFriend Clone()
		{
			// Unlike Assign, this builds a separate friend object, which the caller then holds on
			// its own.
			TElSkyDriveFriend result = new TElSkyDriveFriend();
			result.FID = FID;
			result.FName = FName;
			return result;
		}

		public string ID
		{
			get
			{
				return FID;
			}
		}

		public string Name
		{
			get
			{
				return FName;
			}
		}
	}

	/// <summary> 
	/// A comment for a resource (such as a photo) in a collection of the user of an application.
	/// </summary>
	[ComVisible(false)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveComment : TSBDisposableBase
	{
		// [protected] 
		protected internal System.DateTime FCreatedTime;

		// [protected] 
		protected internal TElSkyDriveFriend FFrom;

		// [protected] 
		protected internal string FID;

		// [protected] 
		protected internal string FMessage;

		// [protected] 
		protected internal TElSkyDriveComments FOwner;

		// [internal] 
		protected internal void Load(TElJsonObject Data)
		{
			// Unlike the keys below, id is read without a default value.
			FID = Data.GetStringValue("id");
			var From1 = Data.GetValueIfExists("from");
			// The sender is loaded only when from is present and is a JSON object. Otherwise FFrom
			// keeps whatever an earlier load put there.
			if ((From1 != null) && (From1 is TElJsonObject))
			{
				FFrom.Load(From1 as TElJsonObject);
			}
			FMessage = Data.GetStringValue("message", SBStrUtils.__Global.EmptyString);
			// The parse result is not checked, so what FCreatedTime holds after a missing or
			// unparsable time is whatever TrySkyDriveStrToDateTime writes to its out parameter.
			__Global.TrySkyDriveStrToDateTime(Data.GetStringValue("created_time", SBStrUtils.__Global.EmptyString), out FCreatedTime);
		}

		// [public] 
		public TElSkyDriveComment(TElSkyDriveComments AOwner) : base()
		{
			// The owner is kept for Delete, which calls straight into it, so a comment built with
			// a null owner cannot be deleted.
			FOwner = AOwner;
			FCreatedTime = SBUtils.__Global.EmptyDateTime();
			FFrom = new TElSkyDriveFriend();
			FID = SBStrUtils.__Global.EmptyString;
			FMessage = SBStrUtils.__Global.EmptyString;
		}

		// [public] 
		public override void Destroy()
		{
			// Same copy-to-object pattern as in the tagged object, needed because FreeAndNil takes
			// an object variable by ref.
			object FromObj = FFrom;
			SBUtils.__Global.FreeAndNil(ref FromObj);
			FFrom = (TElSkyDriveFriend) FromObj;
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FMessage);
			base.Destroy();
		}

		// [public] 
		public TElSkyDriveComment Clone()
		{
			// The clone shares the owner collection but gets its own sender from FFrom.Clone, so
			// the two comments do not share a friend object.
			TElSkyDriveComment result = new TElSkyDriveComment(FOwner);
			result.FCreatedTime = SBUtils.__Global.DateTimeClone(FCreatedTime);
			result.FFrom = FFrom.Clone();
			result.FID = FID;
			result.FMessage = FMessage;
			return result;
		}

		// [public] 
		public void Delete()
		{
			// Removal is left entirely to the owning collection's DeleteItem; this object does
			// nothing else here.
			FOwner.DeleteItem(this);
		}

		public System.DateTime CreatedTime
		{
			get
			{
				return FCreatedTime;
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

		public string Message
		{
			get
			{
				return FMessage;
			}
		}
	}


	/// <summary>
	/// File stored in the data storage
	/// </summary>
	[ComVisible(false)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveFile : TElSkyDriveDataStorageObject
	{
		// [protected] 
		protected internal string FSource;

		// [internal] 
		protected internal override void Load(TElJsonObject Data)
		{
			base.Load(Data);
			// The download address is read after the shared fields; a missing source becomes an
			// empty string.
			FSource = Data.GetStringValue("source", SBStrUtils.__Global.EmptyString);
		}

		// [public] 
		public TElSkyDriveFile(TElSkyDriveDataStorage AStorage) : base(AStorage)
		{
			// FSize is inherited and is zeroed here along with the source, so a new file starts
			// with size 0 before any load.
			FSize = 0;
			FSource = SBStrUtils.__Global.EmptyString;
		}

		// [public] 
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FSource);
			base.Destroy();
		}

		/// <summary> 
		/// Assigns the properties of this item to another
		/// </summary>
		// [public] 
		public override void Assign(TElCustomDataStorageObject Source)
		{
			base.Assign(Source);
			// Size and source are copied when the source is also a file; the base class handles
			// shared fields, size among them, for any source.
			if (Source is TElSkyDriveFile)
			{
				FSize = (Source as TElSkyDriveFile).FSize;
				FSource = (Source as TElSkyDriveFile).FSource;
			}
		}

		/// <summary> 
		/// Clears the local properties of this item
		/// </summary>
		// [public] 
		public override void Clear()
		{
			base.Clear();
			FSize = 0L;
			// After the base has cleared the shared fields, size and source return to their
			// constructor values.
			FSource = SBStrUtils.__Global.EmptyString;
		}

		/// <summary> 
		/// Makes a duplicate copy of this item
		/// </summary>
		// [public] 
		public override TElCustomDataStorageObject Clone()
		{
			// A new object on the same storage is filled through Assign, so the clone carries
			// exactly the fields Assign copies. Audio and photo override this so that their clones
			// keep their own class.
			TElCustomDataStorageObject result = new TElSkyDriveFile(FStorage);
			result.Assign(this);
			return result;
		}

		/// <summary> 
		/// Reads the content of the file
		/// </summary>
		// [public] 
		public void Read(Stream Target)
		{
			// The storage does all of the transfer; this object only identifies which item to read
			// into Target.
			GetStorage().ReadObject(this, Target);
		}

		/// <summary> 
		/// Writes the content of the file
		/// </summary>
		// [public] 
		public void Write(Stream Source)
		{
			// This overload passes no security handler, while the two-argument overload below
			// passes the caller's handler through to the same WriteObject call.
			GetStorage().WriteObject(this, Source, null);
		}

		/// <summary> 
		/// Writes the content of the file encrypted by the provided security handler
		/// </summary>
		// [public] 
		public void Write(Stream Source, TElCustomDataStorageSecurityHandler Handler)
		{
			GetStorage().WriteObject(this, Source, Handler);
		}

		// [public] 
		public override TElSkyDriveDataStorageObject.MetaClass GetMetaClass()
		{
			return TElSkyDriveFile.MetaClass.fInstance;
		}

		// [public] 
		public string Source
		{
			get
			{
				return FSource;
			}
		}

		/// <summary> 
		/// <see cref='SBSkyDriveDataStorage.TElSkyDriveFile'/> is a file
		/// stored in the data storage.
		/// objects.
		/// </summary>
		[ComVisible(false)]
		public class MetaClass : TElSkyDriveDataStorageObject.MetaClass
		{
					
			/// <summary>
			/// Single shared instance for files, built once by the static constructor.
			/// </summary>
			internal static readonly TElSkyDriveFile.MetaClass fInstance;

			public MetaClass() : base()
			{
			}

			public static TElSkyDriveFile.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElSkyDriveFile);
				}
			}

			// [public] 
			public override Object @new(TElSkyDriveDataStorage AStorage)
			{
				// Produces a plain file bound to the given storage; the subclasses' metaclasses
				// override this to produce their own types.
				Object result = new TElSkyDriveFile(AStorage);
				return result;
			}
			static MetaClass()
			{
				{
					fInstance = new TElSkyDriveFile.MetaClass();
				}
			}
		}

	}

	[ComVisible(false)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveTag : TSBDisposableBase
	{
		// [protected] 
		protected internal DateTime FCreatedTime;

		// [protected] 
		protected internal string FID;

		// [protected] 
		protected internal TElSkyDriveTags FOwner;

		// [protected] 
		protected internal TElSkyDriveFriend FUser;

		// [protected] 
		protected internal double FX;

		// [protected] FY
		protected internal double FY;

		// [internal] 
		protected internal void Load(TElJsonObject Data)
		{
			// id has no default here either, while x and y fall back to 0 when absent.
			FID = Data.GetStringValue("id");
			var UserOb = Data.GetValueIfExists("user");
			// The tagged user is loaded only when user is a JSON object; otherwise FUser keeps its
			// earlier values.
			if ((UserOb != null) && (UserOb is TElJsonObject))
			{
				FUser.Load(UserOb as TElJsonObject);
			}
			FX = Data.GetDoubleValue("x", 0);
			FY = Data.GetDoubleValue("y", 0);
			// As with comments, the parse result is not checked, so a missing created_time leaves
			// FCreatedTime as set by TrySkyDriveStrToDateTime.
			__Global.TrySkyDriveStrToDateTime(Data.GetStringValue("created_time", SBStrUtils.__Global.EmptyString), out FCreatedTime);
		}

		// [public] 
		public TElSkyDriveTag(TElSkyDriveTags AOwner) : base()
		{
			// The owner is stored so that clones can be made for the same tag list; the user
			// object is created here and freed in Destroy.
			FOwner = AOwner;
			FCreatedTime = SBUtils.__Global.EmptyDateTime();
			FID = SBStrUtils.__Global.EmptyString;
			FUser = new TElSkyDriveFriend();
			FX = 0;
			FY = 0;
		}

		// [public] 
		public override void Destroy()
		{
			object UserObj = FUser;
			SBUtils.__Global.FreeAndNil(ref UserObj);
			FUser = (TElSkyDriveFriend) UserObj;
			SBUtils.__Global.ReleaseString(ref FID);
			base.Destroy();
		}

		// [public] 
		public TElSkyDriveTag Clone()
		{
			// Unlike TElSkyDriveComment.Clone, the user is copied with Assign into the friend that
			// the new tag's constructor already made, so no friend object is swapped out.
			TElSkyDriveTag result = new TElSkyDriveTag(FOwner);
			result.FCreatedTime = SBUtils.__Global.DateTimeClone(FCreatedTime);
			result.FID = FID;
			result.FUser.Assign(FUser);
			// Example: a tag loaded without x and y has position (0, 0), and the clone carries the
			// same values, indistinguishable from a tag with explicit zeros.
			result.FX = FX;
			result.FY = FY;
			return result;
		}

		public System.DateTime CreatedTime
		{
			get
			{
				return FCreatedTime;
			}
		}

		public string ID
		{
			get
			{
				return FID;
			}
		}

		public TElSkyDriveFriend User
		{
			get
			{
				return FUser;
			}
		}

		public double X
		{
			get
			{
				return FX;
			}
		}

		public double Y
		{
			get
			{
				return FY;
			}
		}
	}

	/// <summary>
	/// A notebook stored in SkyDrive
	/// </summary>
	[ComVisible(false)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveNotebook : TElSkyDriveFile
	{
		// [public] 
		public override TElSkyDriveDataStorageObject.MetaClass GetMetaClass()
		{
			// The notebook adds no fields and no type check. Only its metaclass differs from a
			// plain file, so @new and ActualType report TElSkyDriveNotebook.
			return TElSkyDriveNotebook.MetaClass.fInstance;
		}
		// [public] 
		public TElSkyDriveNotebook(TElSkyDriveDataStorage AStorage) : base(AStorage)
		{
		}

		/// <summary> 
		/// <see cref='SBSkyDriveDataStorage.TElSkyDriveNotebook'/> is a
		/// notebook stored in SkyDrive.
		/// objects.
		/// </summary>
		[ComVisible(false)]
		public class MetaClass : TElSkyDriveFile.MetaClass
		{
					
			internal static readonly TElSkyDriveNotebook.MetaClass fInstance;

			public MetaClass() : base()
			{
			}

			public static TElSkyDriveNotebook.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElSkyDriveNotebook);
				}
			}

			// [public] 
			public override Object @new(TElSkyDriveDataStorage AStorage)
			{
				Object result = new TElSkyDriveNotebook(AStorage);
				return result;
			}
			static MetaClass()
			{
				{
					fInstance = new TElSkyDriveNotebook.MetaClass();
				}
			}
		}

	}

	/// <summary>
	/// An audio recording or a song stored in SkyDrive
	/// </summary>
	[ComVisible(false)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDriveAudio : TElSkyDriveFile
	{
		// [protected] 
		protected internal string FAlbum;

		// [protected] 
		protected internal string FAlbumArtist;

		// [protected] 
		protected internal string FArtist;

		// [protected] 
		protected internal long FDuration;

		// [protected] 
		protected internal string FGenre;

		// [protected] 
		protected internal string FPicture;

		// [protected] 
		protected internal string FTitle;

		// [internal] 
		protected internal override void Load(TElJsonObject Data)
		{
			base.Load(Data);
			// FType is checked only after base.Load has run. When this throws, the inherited
			// fields already hold the new data, while the audio fields below keep their previous
			// values.
			if (!(SBStrUtils.__Global.StringEquals(FType, "audio", false)))
			{
				throw new EElSkyDriveDataStorageError(string.Format("Invalid data object created for type \"{0}\"; expected \"{1}\"", new object[]{FType, "audio"}));
			}
			FAlbum = Data.GetStringValue("album", SBStrUtils.__Global.EmptyString);
			FAlbumArtist = Data.GetStringValue("album_artist", SBStrUtils.__Global.EmptyString);
			FArtist = Data.GetStringValue("artist", SBStrUtils.__Global.EmptyString);
			// Duration is stored as read, with no cast, and is 0 when the key is absent.
			FDuration = Data.GetIntegerValue("duration", 0);
			FGenre = Data.GetStringValue("genre", SBStrUtils.__Global.EmptyString);
			FPicture = Data.GetStringValue("picture", SBStrUtils.__Global.EmptyString);
			FTitle = Data.GetStringValue("title", SBStrUtils.__Global.EmptyString);
		}

		// [protected] 
		protected internal void SetAlbum(string Value)
		{
			// An unchanged value sends no request. The field itself is never assigned here; it
			// changes only through the reload done in SetProperty.
			if (!(SBStrUtils.__Global.StringEquals(FAlbum, Value)))
			{
				SetProperty("album", Value);
			}
		}

		// [protected] 
		protected internal void SetAlbumArtist(string Value)
		{
			// Same rule as the album setter, sent under the album_artist key.
			if (!(SBStrUtils.__Global.StringEquals(FAlbumArtist, Value)))
			{
				SetProperty("album_artist", Value);
			}
		}

		// [protected] 
		protected internal void SetArtist(string Value)
		{
			if (!(SBStrUtils.__Global.StringEquals(FArtist, Value)))
			{
				// Same rule, sent under the artist key.
				SetProperty("artist", Value);
			}
		}

		// [protected] 
		protected internal void SetGenre(string Value)
		{
			if (!(SBStrUtils.__Global.StringEquals(FGenre, Value)))
			{
				// Same rule, sent under the genre key.
				SetProperty("genre", Value);
			}
		}

		// [protected] 
		protected internal void SetTitle(string Value)
		{
			if (!(SBStrUtils.__Global.StringEquals(FTitle, Value)))
			{
				// Same rule, sent under the title key.
				SetProperty("title", Value);
			}
		}

		// [protected] 
		protected internal void SetProperty(string Name, string Value)
		{
			TElJsonObject Data;
			// Builds a one-key JSON object, for example {"title": "New"}, and sends it for this
			// item. The try/finally frees the JSON object even when either storage call throws.
			Data = new TElJsonObject();
			try
			{
				Data.SetStringValue(Name, Value);
				GetStorage().SetObjectProperties(this, Data);
				// The item is reloaded from the service; the one-field request alone would fail
				// the type check and clear the other fields.
				GetStorage().RefreshObject(this);
			}
			finally
			{
				object DataObj = Data;
				SBUtils.__Global.FreeAndNil(ref DataObj);
				Data = (TElJsonObject) DataObj;
			}
		}

		// [public] 
		public TElSkyDriveAudio(TElSkyDriveDataStorage AStorage) : base(AStorage)
		{
			// All text fields start empty and the duration starts at 0 until Load fills them from
			// the service.
			FAlbum = SBStrUtils.__Global.EmptyString;
			FAlbumArtist = SBStrUtils.__Global.EmptyString;
			FArtist = SBStrUtils.__Global.EmptyString;
			FDuration = 0;
			FGenre = SBStrUtils.__Global.EmptyString;
			FPicture = SBStrUtils.__Global.EmptyString;
			FTitle = SBStrUtils.__Global.EmptyString;
		}

		// [public] 
		public override void Destroy()
		{
			// Only the strings are released here; the base destroy runs last.
			SBUtils.__Global.ReleaseString(ref FAlbum);
			SBUtils.__Global.ReleaseString(ref FAlbumArtist);
			SBUtils.__Global.ReleaseString(ref FArtist);
			SBUtils.__Global.ReleaseString(ref FGenre);
			SBUtils.__Global.ReleaseString(ref FPicture);
			SBUtils.__Global.ReleaseString(ref FTitle);
			base.Destroy();
		}

		/// <summary> 
		/// Assigns the properties of this item to another
		/// </summary>
		// [public] 
		public override void Assign(TElCustomDataStorageObject Source)
		{
			base.Assign(Source);
			// Audio fields are copied only from another audio item; any other source changes just
			// the inherited fields.
			if (Source is TElSkyDriveAudio)
			{
				FAlbum = (Source as TElSkyDriveAudio).FAlbum;
				FAlbumArtist = (Source as TElSkyDriveAudio).FAlbumArtist;
				FArtist = (Source as TElSkyDriveAudio).FArtist;
				FDuration = (Source as TElSkyDriveAudio).FDuration;
				FGenre = (Source as TElSkyDriveAudio).FGenre;
				FPicture = (Source as TElSkyDriveAudio).FPicture;
				FTitle = (Source as TElSkyDriveAudio).FTitle;
			}
		}

		/// <summary> 
		/// Clears the local properties of this item
		/// </summary>
		// [public] 
		public override void Clear()
		{
			base.Clear();
			// Clear resets every audio field to its constructor value after the base has cleared
			// its own.
			FAlbum = SBStrUtils.__Global.EmptyString;
			FAlbumArtist = SBStrUtils.__Global.EmptyString;
			FArtist = SBStrUtils.__Global.EmptyString;
			FDuration = 0;
			FGenre = SBStrUtils.__Global.EmptyString;
			FPicture = SBStrUtils.__Global.EmptyString;
			FTitle = SBStrUtils.__Global.EmptyString;
		}

		/// <summary> 
		/// Makes a duplicate copy of this item
		/// </summary>
		// [public] 
		public override TElCustomDataStorageObject Clone()
		{
			// Creating a TElSkyDriveAudio here, rather than relying on the file's Clone, keeps the
			// audio fields, since Assign copies them only into an audio object.
			TElCustomDataStorageObject result = new TElSkyDriveAudio(FStorage);
			result.Assign(this);
			return result;
		}

		// [public] 
		public string Album
		{
			get
			{
				return FAlbum;
			}

			set
			{
				// Setting this property sends a request to the service and reloads the item,
				// rather than only changing local state.
				SetAlbum(value);
			}
		}

		// [public] 
		public string AlbumArtist
		{
			get
			{
				return FAlbumArtist;
			}

			set
			{
				SetAlbumArtist(value);
			}
		}

		// [public] 
		public string Artist
		{
			get
			{
				return FArtist;
			}

			set
			{
				SetArtist(value);
			}
		}

		/// <summary>
		/// Duration has no setter, so it changes only when data is loaded from the service.
		/// </summary>
		public long Duration
		{
			get
			{
				return FDuration;
			}
		}

		// [public] 
		public string Genre
		{
			get
			{
				return FGenre;
			}

			set
			{
				SetGenre(value);
			}
		}

		/// <summary>
		/// Picture is also read-only and comes only from the picture key on load.
		/// </summary>
		public string Picture
		{
			get
			{
				return FPicture;
			}
		}

		// [public] 
		public string Title
		{
			get
			{
				return FTitle;
			}

			set
			{
				SetTitle(value);
			}
		}

		// [public] 
		public override TElSkyDriveDataStorageObject.MetaClass GetMetaClass()
		{
			// Returns the audio singleton, so @new on it creates audio objects.
			return TElSkyDriveAudio.MetaClass.fInstance;
		}

		/// <summary> 
		/// <see cref='SBSkyDriveDataStorage.TElSkyDriveAudio'/> is an
		/// audio file or a song stored in SkyDrive.
		/// objects.
		/// </summary>
		[ComVisible(false)]
		public class MetaClass : TElSkyDriveFile.MetaClass
		{
					
			internal static readonly TElSkyDriveAudio.MetaClass fInstance;

			public MetaClass() : base()
			{
			}

			public static TElSkyDriveAudio.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElSkyDriveAudio);
				}
			}

			// [public] 
			public override Object @new(TElSkyDriveDataStorage AStorage)
			{
				Object result = new TElSkyDriveAudio(AStorage);
				return result;
			}
			static MetaClass()
			{
				{
					fInstance = new TElSkyDriveAudio.MetaClass();
				}
			}
		}

	}

	/// <summary> 
	/// SkyDrive picture object.
	/// Decorated with a tag list that includes tags for people in the photo.
	/// </summary>
	[ComVisible(false)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDrivePhoto : TElSkyDriveTaggedObject
	{
		// [protected] 
		protected internal double FAltitude;

		// [protected] 
		protected internal string FCameraMaker;

		// [protected] 
		protected internal string FCameraModel;

		// [protected] 
		protected internal double FExposureDenominator;

		// [protected] 
		protected internal double FExposureNumerator;

		// [protected] 
		protected internal double FFocalLength;

		// [protected] 
		protected internal double FFocalRatio;

		// [protected] 
		protected internal int FHeight;

		// [protected] 
		protected internal TElSkyDrivePhotoImages FImages;

		// [protected] 
		protected internal double FLatitude;

		// [protected] 
		protected internal double FLongitude;

		// [protected] 
		protected internal string FPicture;

		// [protected] 
		protected internal DateTime FWhenTaken;

		// [protected] 
		protected internal int FWidth;

		// [internal] 
		protected internal override void Load(TElJsonObject Data)
		{
			base.Load(Data);
			// Checked after base.Load, as in the audio class, so a mismatch throws before any
			// photo field is read.
			if (!(SBStrUtils.__Global.StringEquals(FType, "photo")))
			{
				throw new EElSkyDriveDataStorageError(string.Format("Invalid data object created for type \"{0}\"; expected \"{1}\"", new object[]{FType, "photo"}));
			}
			FCameraMaker = Data.GetStringValue("camera_make", SBStrUtils.__Global.EmptyString);
			FCameraModel = Data.GetStringValue("camera_model", SBStrUtils.__Global.EmptyString);
			FExposureDenominator = Data.GetDoubleValue("exposure_denominator", 0);
			FExposureNumerator = Data.GetDoubleValue("exposure_numerator", 0);
			FFocalLength = Data.GetDoubleValue("focal_length", 0);
			FFocalRatio = Data.GetDoubleValue("focal_ratio", 0);
			// height and width are read as integers and narrowed to int with an explicit cast; 0
			// is used when they are absent.
			FHeight = (int)Data.GetIntegerValue("height", 0);
			FPicture = Data.GetStringValue("picture", SBStrUtils.__Global.EmptyString);
			// Unlike comments and tags, a missing or unparsable when_taken is explicitly reset to
			// the empty date.
			if (!(__Global.TrySkyDriveStrToDateTime(Data.GetStringValue("when_taken", SBStrUtils.__Global.EmptyString), out FWhenTaken)))
			{
				FWhenTaken = SBUtils.__Global.EmptyDateTime();
			}
			FWidth = (int)Data.GetIntegerValue("width", 0);
			var LocObj = Data.GetValueIfExists("location");
			// Coordinates are read only when location is a JSON object. Without it, altitude,
			// latitude and longitude keep their earlier values: a second Load on the same photo
			// with JSON that lacks location still reports the first load's coordinates.
			if ((LocObj != null) && (LocObj is TElJsonObject))
			{
				FAltitude = (LocObj as TElJsonObject).GetDoubleValue("altitude", 0);
				FLatitude = (LocObj as TElJsonObject).GetDoubleValue("latitude", 0);
				FLongitude = (LocObj as TElJsonObject).GetDoubleValue("longitude", 0);
			}
			var ImagesList = Data.GetValueIfExists("images");
			// images must be a JSON array; anything else leaves the current image list as it was.
			if ((ImagesList != null) && (ImagesList is TElJsonArray))
			{
				FImages.Load(ImagesList as TElJsonArray);
			}
		}

		// [public] 
		public TElSkyDrivePhoto(TElSkyDriveDataStorage Storage) : base(Storage)
		{
			FAltitude = 0;
			FCameraMaker = SBStrUtils.__Global.EmptyString;
			FCameraModel = SBStrUtils.__Global.EmptyString;
			FExposureDenominator = 0;
			FExposureNumerator = 0;
			FFocalLength = 0;
			FFocalRatio = 0;
			FHeight = 0;
			// The image list is owned by this photo and is freed in Destroy.
			FImages = new TElSkyDrivePhotoImages();
			FLatitude = 0;
			FLongitude = 0;
			FPicture = SBStrUtils.__Global.EmptyString;
            FWhenTaken = SBUtils.__Global.EmptyDateTime();
			FWidth = 0;
		}

		// [public] 
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FCameraMaker);
			SBUtils.__Global.ReleaseString(ref FCameraModel);
			SBUtils.__Global.ReleaseString(ref FPicture);
			// Same copy-to-object pattern for FreeAndNil as in the other classes, done before the
			// base destroy.
			object ImagesObj = FImages;
			SBUtils.__Global.FreeAndNil(ref ImagesObj);
			FImages = (TElSkyDrivePhotoImages) ImagesObj;
			base.Destroy();
		}

		/// <summary> 
		/// Assigns the properties of this item to another
		/// </summary>
		// [public] 
		public override void Assign(TElCustomDataStorageObject Source)
		{
			base.Assign(Source);
			if (Source is TElSkyDrivePhoto)
			{
				// base.Assign has already copied the file and tag data. The image list is copied
				// into the existing FImages object rather than replaced, and the date goes through
				// DateTimeClone.
				FImages.Assign((Source as TElSkyDrivePhoto).FImages);
				FAltitude = (Source as TElSkyDrivePhoto).FAltitude;
				FCameraMaker = (Source as TElSkyDrivePhoto).FCameraMaker;
				FCameraModel = (Source as TElSkyDrivePhoto).FCameraModel;
				FExposureDenominator = (Source as TElSkyDrivePhoto).FExposureDenominator;
				FExposureNumerator = (Source as TElSkyDrivePhoto).FExposureNumerator;
				FFocalLength = (Source as TElSkyDrivePhoto).FFocalLength;
				FFocalRatio = (Source as TElSkyDrivePhoto).FFocalRatio;
				FHeight = (Source as TElSkyDrivePhoto).FHeight;
				FLatitude = (Source as TElSkyDrivePhoto).FLatitude;
				FLongitude = (Source as TElSkyDrivePhoto).FLongitude;
				FPicture = (Source as TElSkyDrivePhoto).FPicture;
				FWhenTaken = SBUtils.__Global.DateTimeClone((Source as TElSkyDrivePhoto).FWhenTaken);
				FWidth = (Source as TElSkyDrivePhoto).FWidth;
			}
		}

		/// <summary> 
		/// Clears the local properties of this item 
		/// </summary>
		// [public] 
		public override void Clear()
		{
			base.Clear();
			// The image list is emptied in place, so Images keeps returning the same object.
			FImages.Clear();
			FAltitude = 0;
			FCameraMaker = SBStrUtils.__Global.EmptyString;
			FCameraModel = SBStrUtils.__Global.EmptyString;
			FExposureDenominator = 0;
			FExposureNumerator = 0;
			FFocalLength = 0;
			FFocalRatio = 0;
			FHeight = 0;
			FLatitude = 0;
			FLongitude = 0;
			FPicture = SBStrUtils.__Global.EmptyString;
			FWhenTaken = SBUtils.__Global.EmptyDateTime();
			FWidth = 0;
		}

		/// <summary> 
		/// Makes a duplicate copy of this item
		/// </summary>
		// [public] 
		public override TElCustomDataStorageObject Clone()
		{
			// A new photo on the same storage, filled through Assign, so images, tags and all
			// photo fields are carried over.
			TElCustomDataStorageObject result = new TElSkyDrivePhoto(FStorage);
			result.Assign(this);
			return result;
		}

		// [public] 
		public override TElSkyDriveDataStorageObject.MetaClass GetMetaClass()
		{
			// Returns the photo singleton, so @new on it creates photos.
			return TElSkyDrivePhoto.MetaClass.fInstance;
		}

		// [public] 
		public double Altitude
		{
			get
			{
				return FAltitude;
			}
		}

		// [public] 
		public string CameraMaker
		{
			get
			{
				return FCameraMaker;
			}
		}

		// [public] 
		public string CameraModel
		{
			get
			{
				return FCameraModel;
			}
		}

		public double ExposureDenominator
		{
			get
			{
				return FExposureDenominator;
			}
		}

		public double ExposureNumerator
		{
			get
			{
				return FExposureNumerator;
			}
		}

		public double FocalLength
		{
			get
			{
				return FFocalLength;
			}
		}

		public double FocalRatio
		{
			get
			{
				return FFocalRatio;
			}
		}

		// [public] 
		public int Height
		{
			get
			{
				return FHeight;
			}
		}

		// [public] 
		public TElSkyDrivePhotoImages Images
		{
			get
			{
				return FImages;
			}
		}

		public double Latitude
		{
			get
			{
				return FLatitude;
			}
		}

		public double Longitude
		{
			get
			{
				return FLongitude;
			}
		}

		public string Picture
		{
			get
			{
				return FPicture;
			}
		}

		public DateTime WhenTaken
		{
			get
			{
				return FWhenTaken;
			}
		}

		public int Width
		{
			get
			{
				return FWidth;
			}
		}

		// [public] 
		public class MetaClass : TElSkyDriveTaggedObject.MetaClass
		{
					
			/// <summary>
			/// Single shared instance for photos, created by the static constructor below.
			/// </summary>
			internal static readonly TElSkyDrivePhoto.MetaClass fInstance;

			public MetaClass() : base()
			{
			}

			public static TElSkyDrivePhoto.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElSkyDrivePhoto);
				}
			}

			// [public] 
			public override Object @new(TElSkyDriveDataStorage Storage)
			{
				// Creates an unloaded photo bound to the given storage.
				Object result = new TElSkyDrivePhoto(Storage);
				return result;
			}
			static MetaClass()
			{
				{
					fInstance = new TElSkyDrivePhoto.MetaClass();
				}
			}
		}

	}

	/// <summary> 
    /// A representation of a size of a picture in SkyDrive
	/// </summary>
	[ComVisible(false)]
	[PopulateAsyncMethods(true)]
	public class TElSkyDrivePhotoImage : TSBDisposableBase
	{
		// [protected] 
		protected internal int FHeight;

		// [protected] 
		protected internal string FSource;

		// [protected] 
		protected internal string FType;

		// [protected] 
		protected internal int FWidth;

		// [internal] 
		protected internal void Load(TElJsonObject Data)
		{
			// Each entry describes one size of the picture. Missing keys give 0 or an empty
			// string, and height and width are cast to int.
			FHeight = (int)Data.GetIntegerValue("height", 0);
			FSource = Data.GetStringValue("source", SBStrUtils.__Global.EmptyString);
			FType = Data.GetStringValue("type", SBStrUtils.__Global.EmptyString);
			FWidth = (int)Data.GetIntegerValue("width", 0);
		}

		// [public] 
		public TElSkyDrivePhotoImage() : base()
		{
			// A new image is all zero and empty until Load fills it; Clear returns it to this same
			// state.
			FHeight = 0;
			FSource = SBStrUtils.__Global.EmptyString;
			FType = SBStrUtils.__Global.EmptyString;
			FWidth = 0;
		}

		// [public] 
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FSource);
			SBUtils.__Global.ReleaseString(ref FType);
			base.Destroy();
		}

		// [public] 
		public void Clear()
		{
			FHeight = 0;
			FSource = SBStrUtils.__Global.EmptyString;
			FType = SBStrUtils.__Global.EmptyString;
			FWidth = 0;
		}

		// [public] 
		public TElSkyDrivePhotoImage Clone()
		{
			// All four fields are copied; because strings are immutable, the clone does not depend
			// on the original.
			TElSkyDrivePhotoImage result = new TElSkyDrivePhotoImage();
			result.FHeight = FHeight;
			result.FSource = FSource;
			result.FType = FType;
			result.FWidth = FWidth;
			return result;
		}

		public int Height
		{
			get
			{
				return FHeight;
			}
		}

		/// <summary>
		/// ImageType exposes FType, which is read from the entry's type key.
		/// </summary>
		public string ImageType
		{
			get
			{
				return FType;
			}
		}

		public string Source
		{
			get
			{
				return FSource;
			}
		}

		public int Width
		{
			get
			{
				return FWidth;
			}
		}
	}
}
