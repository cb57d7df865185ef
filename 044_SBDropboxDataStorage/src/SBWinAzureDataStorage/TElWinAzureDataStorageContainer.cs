/*
 * Gives a handle on one named container of a TElWinAzureDataStorage: it keeps the container's
 * name, address, last-modified time, ETag, metadata and custom headers, and nearly every operation
 * forwards to the storage with FName put in front of the caller's own arguments. The storage is
 * bound either through the second constructor or by code with protected internal access, and it
 * must be set before any forwarding method runs, because GetStorage hands back FStorage as is.
 * Most operations come in two forms, one without and one with a SharedAccessSignature; the forms
 * without a signature that carry content or metadata details pass this container's FCustomHeaders
 * to the storage, while their signature twins pass null in that slot. Listing runs either in one
 * call or page by page through ListInit, ListNext and ListFinal, where the last two carry the
 * container in the state object instead of FName. Dispose frees the two string lists the
 * constructor made and leaves the storage alone.
 */
using System;
using System.IO;
using SBUtils;
using SBConstants;
using SBTypes;
using SBDataStorage;
using SBHMAC;
using SBWinAzureDataStorage;
using SBStringList;
using SBXMLDefs;
using SBXMLParser;
using SBASN1Tree;
using SBX509;

namespace SBWinAzureDataStorage
{
	/// <summary>
	/// Owns FMetadata and FCustomHeaders, which it creates and frees, but only points at FStorage;
	/// Dispose never touches the storage, so one storage can serve many containers and outlive
	/// them.
	/// </summary>
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElWinAzureDataStorageContainer : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Container name given as the first argument to the storage by almost every method below;
		/// it starts empty and has no public setter, so it is set only by code with protected
		/// internal access.
		/// </summary>
		protected internal string FName;
		/// <summary>
		/// Exposed only through Address; nothing in this class reads it, and after the constructor
		/// sets it to an empty string nothing here changes it.
		/// </summary>
		protected internal string FAddress;
		/// <summary>
		/// Starts as the local clock time at construction, not a time reported by the service,
		/// until code with protected internal access overwrites it.
		/// </summary>
		protected internal DateTime FLastModified;
		/// <summary>
		/// The container's own ETag as stored on this object; it is separate from the per-object
		/// value GetRemoteETag asks the storage for.
		/// </summary>
		protected internal string FETag;
		/// <summary>
		/// Created in the constructor and freed in Dispose; handed to the storage by the
		/// non-signature CreateObject, WriteObject, ReadObject and ReadBlock forms that take
		/// content details, and by the conditional non-signature CopyObject, so entries added
		/// through CustomHeaders travel with those calls only.
		/// </summary>
		protected internal SBStringList.TElStringList FCustomHeaders;
		/// <summary>
		/// Created and freed here but never passed to the storage by this class; every Metadata
		/// argument of the forwarding methods is a separate list supplied by the caller.
		/// </summary>
		protected internal SBStringList.TElStringList FMetadata;
		/// <summary>
		/// Storage that all forwarding goes through; null after the parameterless constructor, and
		/// not freed by Dispose.
		/// </summary>
		protected internal TElWinAzureDataStorage FStorage;
		
		/// <summary>
		/// Returns FStorage with no null check, so on a container built without a storage every
		/// forwarding method fails with a NullReferenceException before any request is made.
		/// </summary>
		protected internal TElWinAzureDataStorage GetStorage()
		{
			return FStorage;
		}
		
		/// <summary>
		/// The FDisposed guard makes a second call do nothing, and the finally block makes sure the
		/// base class sees Disposing even if freeing a list throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					// The lists are managed objects, so they are released only on an explicit
					// Dispose(true) and left alone when Disposing is false.
					if (Disposing)
					{
                        // FreeAndNil takes an object by reference, so each field is copied into an
                        // object local, passed, and cast back, letting the field hold whatever the
                        // call leaves in that reference.
                        object tempObject = FMetadata;
						SBUtils.__Global.FreeAndNil(ref tempObject);
                        FMetadata = (SBStringList.TElStringList)tempObject;
                        tempObject = FCustomHeaders;
						SBUtils.__Global.FreeAndNil(ref tempObject);
                        FCustomHeaders = (SBStringList.TElStringList)tempObject;
					}
					// Sits inside the try after both frees, so if freeing throws, FDisposed stays
					// false while base.Dispose in the finally block still runs.
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		/// <summary>
		/// Gives every field a usable starting value except FStorage: Name, Address and ETag read
		/// as empty strings and both lists exist and are empty, so the properties never return null
		/// before Dispose.
		/// </summary>
		public TElWinAzureDataStorageContainer() : base()
		{
			FName = "";
			FAddress = "";
			// DateTime.Now is local time, so LastModified reflects when this object was built, not
			// when the container changed on the service.
			FLastModified = DateTime.Now;
			FETag = "";
			FMetadata = new SBStringList.TElStringList();
			FCustomHeaders = new SBStringList.TElStringList();
			FStorage = null;
		}
		
		/// <summary>
		/// Chains to the parameterless constructor first, so the lists exist before the storage is
		/// bound; only the reference to Storage is kept.
		/// </summary>
		public TElWinAzureDataStorageContainer(TElWinAzureDataStorage Storage) : this()
		{
			FStorage = Storage;
		}
		
		/// <summary>
		/// The storage gets the container name and the object name, so for a container named
		/// photos, AcquireObject("a.jpg") becomes Storage.AcquireObject("photos", "a.jpg"), and the
		/// result comes straight back from the storage.
		/// </summary>
		public TElWinAzureDataStorageObject AcquireObject(string Name)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().AcquireObject(FName, Name);
		}
		
		/// <summary>
		/// Same as the one-argument form, with the signature passed through unchanged as the third
		/// argument.
		/// </summary>
		public TElWinAzureDataStorageObject AcquireObject(string Name, string SharedAccessSignature)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().AcquireObject(FName, Name, SharedAccessSignature);
		}
		
		/// <summary>
		/// Fills the caller's Objects list through the storage; this method neither creates nor
		/// clears the list itself.
		/// </summary>
		public void List(SBDataStorage.TElDataStorageObjectList Objects)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().List(FName, Objects);
		}
		
		/// <summary>
		/// Prefix, Delimiter, MaxCount and the Prefixes output list reach the storage unchanged;
		/// Headers is the caller's own list, not FCustomHeaders, which no List overload uses.
		/// </summary>
		public void List(SBDataStorage.TElDataStorageObjectList Objects, string Prefix, string Delimiter, 
			int MaxCount, SBStringList.TElStringList Prefixes, SBStringList.TElStringList Headers)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().List(FName, Objects, Prefix, Delimiter, MaxCount, Prefixes, Headers);
		}
		
		/// <summary>
		/// Adds the three include flags, passed as given, to the previous overload's arguments.
		/// </summary>
		public void List(SBDataStorage.TElDataStorageObjectList Objects, string Prefix, string Delimiter, 
			int MaxCount, SBStringList.TElStringList Prefixes, bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs, SBStringList.TElStringList Headers)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().List(FName, Objects, Prefix, Delimiter, MaxCount, Prefixes, IncludeSnapshots, IncludeMetadata, IncludeUncommittedBlobs, Headers);
		}
		
		/// <summary>
		/// Fills the fourth argument of the storage's List with null, so the storage gets no extra
		/// list in that slot.
		/// </summary>
		public void List(string SharedAccessSignature, SBDataStorage.TElDataStorageObjectList Objects)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().List(FName, SharedAccessSignature, Objects, null);
		}
		
		/// <summary>
		/// Signature form of the prefix and delimiter listing; the caller's Headers is passed, not
		/// null.
		/// </summary>
		public void List(string SharedAccessSignature, SBDataStorage.TElDataStorageObjectList Objects, string Prefix, string Delimiter, int MaxCount, SBStringList.TElStringList Prefixes, SBStringList.TElStringList Headers)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().List(FName, SharedAccessSignature, Objects, Prefix, Delimiter, MaxCount, Prefixes, Headers);
		}

		/// <summary>
		/// Signature form with the include flags; every argument reaches the storage in the same
		/// order after FName.
		/// </summary>
		public void List(string SharedAccessSignature, SBDataStorage.TElDataStorageObjectList Objects, string Prefix, string Delimiter, int MaxCount, SBStringList.TElStringList Prefixes, bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs, SBStringList.TElStringList Headers)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().List(FName, SharedAccessSignature, Objects, Prefix, Delimiter, MaxCount, Prefixes, IncludeSnapshots, IncludeMetadata, IncludeUncommittedBlobs, Headers);
		}
		
		/// <summary>
		/// Lists by name only and returns a string array built by the storage instead of filling an
		/// object list.
		/// </summary>
		public string[] List()
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().List(FName);
		}
		
		/// <summary>
		/// Prefix and MaxCount reach the storage unchanged; there is no delimiter in the
		/// string-array forms.
		/// </summary>
		public string[] List(string Prefix, int MaxCount)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().List(FName, Prefix, MaxCount);
		}
		
		/// <summary>
		/// Adds the include flags and the caller's Headers to the previous form.
		/// </summary>
		public string[] List(string Prefix, int MaxCount, bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs, SBStringList.TElStringList Headers)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().List(FName, Prefix, MaxCount, IncludeSnapshots, IncludeMetadata, IncludeUncommittedBlobs, Headers);
		}
		
		/// <summary>
		/// A lone string here is read as a signature, not a prefix; List(Prefix, MaxCount) is the
		/// prefix form, so a caller wanting a prefix must also pass MaxCount.
		/// </summary>
		public string[] List(string SharedAccessSignature)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().List(FName, SharedAccessSignature);
		}
		
		/// <summary>
		/// Fills all three include flags with false and Headers with null, so this behaves like the
		/// longer signature overload below called with those values.
		/// </summary>
		public string[] List(string SharedAccessSignature, string Prefix, int MaxCount)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().List(FName, SharedAccessSignature, Prefix, MaxCount, false, false, false, null);
		}
		
		/// <summary>
		/// Signature form where the caller chooses the include flags and Headers.
		/// </summary>
		public string[] List(string SharedAccessSignature, string Prefix, int MaxCount, bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs, SBStringList.TElStringList Headers)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().List(FName, SharedAccessSignature, Prefix, MaxCount, IncludeSnapshots, IncludeMetadata, IncludeUncommittedBlobs, Headers);
		}
							
		/// <summary>
		/// Opens a paged listing of this container and returns the state object that ListNext and
		/// ListFinal take; this is the last step here that uses FName.
		/// </summary>
		public TElWinAzureDataStorageListState ListInit()
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().ListInit(FName);
		}
		
		/// <summary>
		/// Same as the simple ListInit with a prefix, delimiter, Prefixes output list and the
		/// caller's Headers added.
		/// </summary>
		public TElWinAzureDataStorageListState ListInit(string Prefix, string Delimiter, SBStringList.TElStringList Prefixes, 
			SBStringList.TElStringList Headers)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().ListInit(FName, Prefix, Delimiter, Prefixes, Headers);
		}
		
		/// <summary>
		/// Only the signature form of ListInit offers the include flags; every argument after FName
		/// goes through in order.
		/// </summary>
		public TElWinAzureDataStorageListState ListInit(string SharedAccessSignature, string Prefix, string Delimiter, SBStringList.TElStringList Prefixes, 
			bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs, SBStringList.TElStringList Headers)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().ListInit(FName, SharedAccessSignature, Prefix, Delimiter, Prefixes, IncludeSnapshots, IncludeMetadata, IncludeUncommittedBlobs, Headers);
		}

		/// <summary>
		/// Passes only State, not FName, so the page read belongs to whichever container the state
		/// was opened for, even if that is another container's state.
		/// </summary>
		public void ListNext(SBWinAzureDataStorage.TElWinAzureDataStorageListState State, SBDataStorage.TElDataStorageObjectList Objects)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().ListNext(State, Objects);
		}
		
		/// <summary>
		/// MaxCount is handed to the storage for this page only; the state itself is not changed
		/// here.
		/// </summary>
		public void ListNext(SBWinAzureDataStorage.TElWinAzureDataStorageListState State, SBDataStorage.TElDataStorageObjectList Objects, int MaxCount)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().ListNext(State, Objects, MaxCount);
		}
		
		/// <summary>
		/// Returns the next page as a string array instead of filling an object list; like the
		/// other ListNext forms, it does not use FName.
		/// </summary>
		public string[] ListNext(SBWinAzureDataStorage.TElWinAzureDataStorageListState State)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().ListNext(State);
		}
		
		/// <summary>
		/// Same as the previous form with a page limit passed through.
		/// </summary>
		public string[] ListNext(SBWinAzureDataStorage.TElWinAzureDataStorageListState State, int MaxCount)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().ListNext(State, MaxCount);
		}
		
		/// <summary>
		/// State is passed by reference so the storage can change the caller's own variable when it
		/// ends the listing.
		/// </summary>
		public void ListFinal(ref SBWinAzureDataStorage.TElWinAzureDataStorageListState State)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().ListFinal(ref State);
		}
		
		/// <summary>
		/// Shortest create form; the storage's own two-name overload chooses every other setting.
		/// </summary>
		public TElWinAzureDataStorageObject CreateObject(string Name)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().CreateObject(FName, Name);
		}
		
		/// <summary>
		/// Passes the security handler through as given.
		/// </summary>
		public TElWinAzureDataStorageObject CreateObject(string Name, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().CreateObject(FName, Name, Handler);
		}
		
		public TElWinAzureDataStorageObject CreateObject(string Name, string ContentType, string ContentEncoding, string ContentLanguage, SBStringList.TElStringList Metadata, 
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Sends FCustomHeaders in the headers slot and -1 as InitialSize, the value every
			// sizeless create form here uses.
			return _this.GetStorage().CreateObject(FName, Name, ContentType, ContentEncoding, ContentLanguage, Metadata, FCustomHeaders, Handler, -1);
		}
		
		public TElWinAzureDataStorageObject CreateObject(string Name, string ContentType, string ContentEncoding, string ContentLanguage, string ContentMD5, 
			SBStringList.TElStringList Metadata)
		{
			TElWinAzureDataStorageContainer _this = this;
			// ContentMD5 variant; like the previous form it sends FCustomHeaders and an
			// InitialSize of -1.
			return _this.GetStorage().CreateObject(FName, Name, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, FCustomHeaders, -1);
		}
		
		/// <summary>
		/// Size-only create; InitialSize reaches the storage unchanged.
		/// </summary>
		public TElWinAzureDataStorageObject CreateObject(string Name, long InitialSize)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().CreateObject(FName, Name, InitialSize);
		}
		
		/// <summary>
		/// Handler and InitialSize together, passed in the same order.
		/// </summary>
		public TElWinAzureDataStorageObject CreateObject(string Name, SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().CreateObject(FName, Name, Handler, InitialSize);
		}
		
		/// <summary>
		/// Like the handler form with content details, but the caller's InitialSize replaces -1.
		/// </summary>
		public TElWinAzureDataStorageObject CreateObject(string Name, string ContentType, string ContentEncoding, string ContentLanguage, SBStringList.TElStringList Metadata, 
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().CreateObject(FName, Name, ContentType, ContentEncoding, ContentLanguage, Metadata, FCustomHeaders, Handler, InitialSize);
		}
		
		/// <summary>
		/// Like the ContentMD5 form, but the caller's InitialSize replaces -1.
		/// </summary>
		public TElWinAzureDataStorageObject CreateObject(string Name, string ContentType, string ContentEncoding, string ContentLanguage, string ContentMD5, 
			SBStringList.TElStringList Metadata, long InitialSize)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().CreateObject(FName, Name, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, FCustomHeaders, InitialSize);
		}

		/// <summary>
		/// With two strings the second is the signature; the content-detail forms take more
		/// arguments and come further down.
		/// </summary>
		public TElWinAzureDataStorageObject CreateObject(string Name, string SharedAccessSignature)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().CreateObject(FName, Name, SharedAccessSignature);
		}
		
		/// <summary>
		/// Signature plus handler, passed in that order after the object name.
		/// </summary>
		public TElWinAzureDataStorageObject CreateObject(string Name, string SharedAccessSignature, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().CreateObject(FName, Name, SharedAccessSignature, Handler);
		}
		
		public TElWinAzureDataStorageObject CreateObject(string Name, string ContentType, string ContentEncoding, string ContentLanguage, SBStringList.TElStringList Metadata, 
			string SharedAccessSignature, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature forms pass null where the matching non-signature forms pass
			// FCustomHeaders, so entries in CustomHeaders do not reach this call; InitialSize is
			// again -1.
			return _this.GetStorage().CreateObject(FName, Name, ContentType, ContentEncoding, ContentLanguage, Metadata, null, SharedAccessSignature, Handler, -1);
		}
		
		public TElWinAzureDataStorageObject CreateObject(string Name, string ContentType, string ContentEncoding, string ContentLanguage, string ContentMD5, 
			SBStringList.TElStringList Metadata, string SharedAccessSignature)
		{
			TElWinAzureDataStorageContainer _this = this;
			// ContentMD5 signature form; null in the headers slot and -1 as InitialSize.
			return _this.GetStorage().CreateObject(FName, Name, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, null, SharedAccessSignature, -1);
		}

		public TElWinAzureDataStorageObject CreateObject(string Name, string SharedAccessSignature, long InitialSize)
		{
			TElWinAzureDataStorageContainer _this = this;
			// InitialSize goes before SharedAccessSignature here, which is the order of the
			// storage overload it calls, unlike this method's own parameter order.
			return _this.GetStorage().CreateObject(FName, Name, InitialSize, SharedAccessSignature);
		}
		
		public TElWinAzureDataStorageObject CreateObject(string Name, string SharedAccessSignature, SBDataStorage.TElCustomDataStorageSecurityHandler Handler, 
			long InitialSize)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Fills content type, encoding and language with empty strings and both metadata and
			// headers with null, so only the handler and size are chosen by the caller.
			return _this.GetStorage().CreateObject(FName, Name, "", "", "", null, null, SharedAccessSignature, Handler, InitialSize);
		}
		
		public TElWinAzureDataStorageObject CreateObject(string Name, string ContentType, string ContentEncoding, string ContentLanguage, SBStringList.TElStringList Metadata, 
			string SharedAccessSignature, SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Full signature form with a handler; headers are null and InitialSize comes from the
			// caller.
			return _this.GetStorage().CreateObject(FName, Name, ContentType, ContentEncoding, ContentLanguage, Metadata, null, SharedAccessSignature, Handler, InitialSize);
		}
		
		public TElWinAzureDataStorageObject CreateObject(string Name, string ContentType, string ContentEncoding, string ContentLanguage, string ContentMD5, 
			SBStringList.TElStringList Metadata, string SharedAccessSignature, long InitialSize)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Full ContentMD5 signature form; headers are null and InitialSize comes from the
			// caller.
			return _this.GetStorage().CreateObject(FName, Name, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, null, SharedAccessSignature, InitialSize);
		}
		
		/// <summary>
		/// Deletes the named object inside this container; the container itself is kept.
		/// </summary>
		public void DeleteObject(string Name)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().DeleteObject(FName, Name);
		}
		
		/// <summary>
		/// Signature form of the object delete.
		/// </summary>
		public void DeleteObject(string Name, string SharedAccessSignature)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().DeleteObject(FName, Name, SharedAccessSignature);
		}
		
		/// <summary>
		/// The answer is whatever the storage returns for this container name and object name.
		/// </summary>
		public bool ObjectExists(string Name)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().ObjectExists(FName, Name);
		}
		
		/// <summary>
		/// Signature form of the existence check.
		/// </summary>
		public bool ObjectExists(string Name, string SharedAccessSignature)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().ObjectExists(FName, Name, SharedAccessSignature);
		}
		
		/// <summary>
		/// Data and Handler go through as given; this method neither reads nor rewinds the stream,
		/// leaving its position to the storage call.
		/// </summary>
		public void WriteObject(string Name, System.IO.Stream Data, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			TElWinAzureDataStorageContainer _this = this;
			_this.GetStorage().WriteObject(FName, Name, Data, Handler);
		}
		
		public void WriteObject(string Name, System.IO.Stream Data, string ContentType, string ContentEncoding, string ContentLanguage, 
			SBStringList.TElStringList Metadata, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Adds FCustomHeaders after the caller's Metadata, so the two lists reach the storage
			// as separate arguments.
			_this.GetStorage().WriteObject(FName, Name, Data, ContentType, ContentEncoding, ContentLanguage, Metadata, FCustomHeaders, Handler);
		}

		public void WriteObject(string Name, System.IO.Stream Data, string ContentType, string ContentEncoding, string ContentLanguage, string ContentMD5, 
			SBStringList.TElStringList Metadata)
		{
			TElWinAzureDataStorageContainer _this = this;
			// ContentMD5 form; FCustomHeaders is added after Metadata as in the previous form.
			_this.GetStorage().WriteObject(FName, Name, Data, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, FCustomHeaders);
		}
		
		public void WriteObject(string Name, string SharedAccessSignature, System.IO.Stream Data, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form; the signature goes between the object name and the stream.
			_this.GetStorage().WriteObject(FName, Name, SharedAccessSignature, Data, Handler);
		}
		
		public void WriteObject(string Name, string SharedAccessSignature, System.IO.Stream Data, string ContentType, string ContentEncoding, string ContentLanguage, 
			SBStringList.TElStringList Metadata, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form with content details; null takes the place of FCustomHeaders.
			_this.GetStorage().WriteObject(FName, Name, SharedAccessSignature, Data, ContentType, ContentEncoding, ContentLanguage, Metadata, null, Handler);
		}
		
		public void WriteObject(string Name, string SharedAccessSignature, System.IO.Stream Data, string ContentType, string ContentEncoding, string ContentLanguage, 
			string ContentMD5, SBStringList.TElStringList Metadata)
		{
			TElWinAzureDataStorageContainer _this = this;
			// ContentMD5 signature form; null again replaces FCustomHeaders.
			_this.GetStorage().WriteObject(FName, Name, SharedAccessSignature, Data, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, null);
		}

		public void ReadObject(string Name, System.IO.Stream Strm)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Strm receives what the storage writes; this method does not reset or check the
			// stream.
			_this.GetStorage().ReadObject(FName, Name, Strm);
		}
		
		public void ReadObject(string Name, System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, 
			string ETag, long SeqNum)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Condition, DateTime, ETag and SeqNum are all passed as given, whichever condition is
			// chosen; any use of them is up to the storage.
			_this.GetStorage().ReadObject(FName, Name, Strm, Condition, DateTime, ETag, SeqNum);
		}
		
		public void ReadObject(string Name, System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, 
			string ETag, long SeqNum, SBStringList.TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
		{
			TElWinAzureDataStorageContainer _this = this;
			// The ref strings are handed straight on by reference, so anything the storage assigns
			// to them ends up in the caller's variables; FCustomHeaders goes after Metadata.
			_this.GetStorage().ReadObject(FName, Name, Strm, Condition, DateTime, ETag, SeqNum, Metadata, FCustomHeaders, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
		}
		
		public void ReadObject(string Name, System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, 
			string ETag, long SeqNum, SBStringList.TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, 
			ref string ObjContentMD5, ref string ObjETag)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Adds ObjContentMD5 before ObjETag, in the same order the storage overload takes
			// them.
			_this.GetStorage().ReadObject(FName, Name, Strm, Condition, DateTime, ETag, SeqNum, Metadata, FCustomHeaders, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjContentMD5, ref ObjETag);
		}
		
		public void ReadObject(string Name, string SharedAccessSignature, System.IO.Stream Strm)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form of the plain read.
			_this.GetStorage().ReadObject(FName, Name, SharedAccessSignature, Strm);
		}
		
		public void ReadObject(string Name, string SharedAccessSignature, System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, 
			string ETag, long SeqNum)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form of the conditional read, with the conditions passed in the same
			// order.
			_this.GetStorage().ReadObject(FName, Name, SharedAccessSignature, Strm, Condition, DateTime, ETag, SeqNum);
		}
		
		public void ReadObject(string Name, string SharedAccessSignature, System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, 
			string ETag, long SeqNum, SBStringList.TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form returning object details; null replaces FCustomHeaders in the headers
			// slot.
			_this.GetStorage().ReadObject(FName, Name, SharedAccessSignature, Strm, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
		}

		public void ReadObject(string Name, string SharedAccessSignature, System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, 
			string ETag, long SeqNum, SBStringList.TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, 
			ref string ObjContentMD5, ref string ObjETag)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form with ObjContentMD5; null replaces FCustomHeaders here as well.
			_this.GetStorage().ReadObject(FName, Name, SharedAccessSignature, Strm, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjContentMD5, ref ObjETag);
		}

		public void ReadBlock(string Name, System.IO.Stream Strm, long Offset, long Size, ref long Read)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Offset and Size reach the storage unchanged and Read is by reference, so the count
			// the storage writes comes back to the caller; for example, Offset 1024 and Size 512
			// arrive as 1024 and 512, with no check or clamping here.
			_this.GetStorage().ReadBlock(FName, Name, Strm, Offset, Size, ref Read);
		}
		
		public void ReadBlock(string Name, System.IO.Stream Strm, long Offset, long Size, ref long Read, 
			TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Adds the access condition arguments to the ranged read, passed in the same order.
			_this.GetStorage().ReadBlock(FName, Name, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum);
		}
		
		public void ReadBlock(string Name, System.IO.Stream Strm, long Offset, long Size, ref long Read, 
			TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, SBStringList.TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, 
			ref string ObjETag)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Ranged read that also returns object details; FCustomHeaders goes after Metadata, as
			// in ReadObject.
			_this.GetStorage().ReadBlock(FName, Name, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum, Metadata, FCustomHeaders, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, 
				ref ObjETag);
		}
		
		public void ReadBlock(string Name, System.IO.Stream Strm, long Offset, long Size, ref long Read, 
			TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, SBStringList.TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, 
			ref string ObjContentMD5, ref string ObjETag)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Same as above with ObjContentMD5 returned before ObjETag.
			_this.GetStorage().ReadBlock(FName, Name, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum, Metadata, FCustomHeaders, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, 
				ref ObjContentMD5, ref ObjETag);
		}
		
		public void ReadBlock(string Name, string SharedAccessSignature, System.IO.Stream Strm, long Offset, long Size, ref long Read)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form of the ranged read.
			_this.GetStorage().ReadBlock(FName, Name, SharedAccessSignature, Strm, Offset, Size, ref Read);
		}
		
		public void ReadBlock(string Name, string SharedAccessSignature, System.IO.Stream Strm, long Offset, long Size, ref long Read, 
			TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form of the conditional ranged read.
			_this.GetStorage().ReadBlock(FName, Name, SharedAccessSignature, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum);
		}
		
		public void ReadBlock(string Name, string SharedAccessSignature, System.IO.Stream Strm, long Offset, long Size, ref long Read, 
			TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, SBStringList.TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, 
			ref string ObjETag)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form with object details; null stands where the non-signature form passes
			// FCustomHeaders.
			_this.GetStorage().ReadBlock(FName, Name, SharedAccessSignature, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, 
				ref ObjETag);
		}

		public void ReadBlock(string Name, string SharedAccessSignature, System.IO.Stream Strm, long Offset, long Size, ref long Read, 
			TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, SBStringList.TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, 
			ref string ObjContentMD5, ref string ObjETag)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form with ObjContentMD5; null again replaces FCustomHeaders.
			_this.GetStorage().ReadBlock(FName, Name, SharedAccessSignature, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, 
				ref ObjContentMD5, ref ObjETag);
		}

		/// <summary>
		/// The source is always this container, as FName, while the destination container is named
		/// separately, so a copy can land in another container.
		/// </summary>
		public SBDataStorage.TElCustomDataStorageObject CopyObject(string SourceName, string DestContainerName, string DestName, SBDataStorage.TElCustomDataStorageSecurityHandler NewHandler)
		{
			TElWinAzureDataStorageContainer _this = this;
			return _this.GetStorage().CopyObject(FName, SourceName, DestContainerName, DestName, NewHandler);
		}
		
		public SBDataStorage.TElCustomDataStorageObject CopyObject(string SourceName, string DestContainerName, string DestName, bool PreserveMetadata, SBStringList.TElStringList Metadata)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Passes PreserveMetadata and the caller's Metadata unchanged; no headers slot is
			// passed.
			return _this.GetStorage().CopyObject(FName, SourceName, DestContainerName, DestName, PreserveMetadata, Metadata);
		}
		
		public SBDataStorage.TElCustomDataStorageObject CopyObject(string SourceName, 
			string DestContainerName, string DestName, 
			SBWinAzureDataStorage.TSBWinAzureObjectAccessCondition Condition, 
			System.DateTime DateTime, string ETag, 
			SBWinAzureDataStorage.TSBWinAzureObjectAccessCondition DestCondition, 
			System.DateTime DestDateTime, 
			string DestETag, 
			bool PreserveMetadata, SBStringList.TElStringList Metadata)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Of the CopyObject forms here, only this conditional non-signature one passes
			// FCustomHeaders; the source condition comes first and the destination condition after
			// it.
			return _this.GetStorage().CopyObject(FName, SourceName, DestContainerName, DestName, Condition, DateTime, ETag, DestCondition, DestDateTime, DestETag, PreserveMetadata, Metadata, FCustomHeaders);
		}
		
		public SBDataStorage.TElCustomDataStorageObject CopyObject(string SourceName, string SharedAccessSignature, string DestContainerName, string DestName, string DestSharedAccessSignature, 
			SBDataStorage.TElCustomDataStorageSecurityHandler NewHandler)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Takes one signature for the source and a separate DestSharedAccessSignature for the
			// destination, both passed unchanged.
			return _this.GetStorage().CopyObject(FName, SourceName, SharedAccessSignature, DestContainerName, DestName, DestSharedAccessSignature, NewHandler);
		}
		
		public SBDataStorage.TElCustomDataStorageObject CopyObject(string SourceName, string SharedAccessSignature, string DestContainerName, string DestName, string DestSharedAccessSignature, 
			bool PreserveMetadata, SBStringList.TElStringList Metadata)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form with the metadata choice and no headers slot.
			return _this.GetStorage().CopyObject(FName, SourceName, SharedAccessSignature, DestContainerName, DestName, DestSharedAccessSignature, PreserveMetadata, Metadata);
		}
		
		public SBDataStorage.TElCustomDataStorageObject CopyObject(string SourceName, string SharedAccessSignature, string DestContainerName, string DestName, string DestSharedAccessSignature, 
			SBWinAzureDataStorage.TSBWinAzureObjectAccessCondition Condition, 
			System.DateTime DateTime, 
			string ETag, 
			SBWinAzureDataStorage.TSBWinAzureObjectAccessCondition DestCondition, 
			System.DateTime DestDateTime, 
			string DestETag, 
			bool PreserveMetadata, SBStringList.TElStringList Metadata)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form with both conditions; null takes the headers slot that the
			// non-signature form fills with FCustomHeaders.
			return _this.GetStorage().CopyObject(FName, SourceName, SharedAccessSignature, DestContainerName, DestName, DestSharedAccessSignature, Condition, DateTime, ETag, DestCondition, DestDateTime, DestETag, PreserveMetadata, Metadata, null);
		}
		
		public string GetObjectACL(string Name)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Returns the storage's ACL string for the named object unchanged; no parsing happens
			// here.
			return _this.GetStorage().GetObjectACL(FName, Name);
		}
		
		public void SetObjectACL(string Name, string ACL)
		{
			TElWinAzureDataStorageContainer _this = this;
			// The ACL string goes to the storage exactly as given.
			_this.GetStorage().SetObjectACL(FName, Name, ACL);
		}
		
		public string GetRemoteETag(string Name)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Asks the storage for the named object's ETag; it does not update FETag or the ETag
			// property.
			return _this.GetStorage().GetRemoteETag(FName, Name);
		}

		public void Delete()
		{
			TElWinAzureDataStorageContainer _this = this;
			// Deletes the container through the storage by name; this object and its fields stay
			// as they were, so Name and the lists are still readable afterwards.
			_this.GetStorage().DeleteContainer(FName);
		}
		
		public void Delete(string SharedAccessSignature)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form of the container delete.
			_this.GetStorage().DeleteContainer(FName, SharedAccessSignature);
		}
		
		public bool Exists()
		{
			TElWinAzureDataStorageContainer _this = this;
			// Checks by FName only, so a container whose FName is still empty asks about an empty
			// name.
			return _this.GetStorage().ContainerExists(FName);
		}
		
		public bool Exists(string SharedAccessSignature)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form of the container existence check.
			return _this.GetStorage().ContainerExists(FName, SharedAccessSignature);
		}
		
		public TSBWinAzureContainerAccessLevel GetACL(SBWinAzureDataStorage.TElWinAzureAccessPolicy Policy)
		{
			TElWinAzureDataStorageContainer _this = this;
			// The Policy object goes to the storage as given; the access level comes back as the
			// return value.
			return _this.GetStorage().GetContainerACL(FName, Policy);
		}
		
		public TSBWinAzureContainerAccessLevel GetACL(string SharedAccessSignature, SBWinAzureDataStorage.TElWinAzureAccessPolicy Policy)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form of the container ACL read.
			return _this.GetStorage().GetContainerACL(FName, SharedAccessSignature, Policy);
		}
		
		public void SetACL(SBWinAzureDataStorage.TSBWinAzureContainerAccessLevel Level, SBWinAzureDataStorage.TElWinAzureAccessPolicy Policy)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Level and Policy reach the storage unchanged for this container name.
			_this.GetStorage().SetContainerACL(FName, Level, Policy);
		}
							
		public void SetACL(string SharedAccessSignature, SBWinAzureDataStorage.TSBWinAzureContainerAccessLevel Level, SBWinAzureDataStorage.TElWinAzureAccessPolicy Policy)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Signature form of the container ACL write.
			_this.GetStorage().SetContainerACL(FName, SharedAccessSignature, Level, Policy);
		}

		public string CreateSharedAccessSignature(SBWinAzureDataStorage.TElWinAzureSingleAccessPolicy Policy)
		{
			TElWinAzureDataStorageContainer _this = this;
			// Unlike every other method here, passes this object itself rather than FName, so the
			// storage receives the whole container.
			return _this.GetStorage().CreateSharedAccessSignature(this, Policy);
		}
		
		/// <summary>
		/// Read-only views of the fields; the two lists are returned by reference, so callers
		/// change FMetadata and FCustomHeaders directly, and edits to CustomHeaders affect later
		/// calls that pass it.
		/// </summary>
		public string Name { get { return FName; } }
		public string Address { get { return FAddress; } }
		public System.DateTime LastModified { get { return FLastModified; } }
		public string ETag { get { return FETag; } }
		public SBStringList.TElStringList Metadata { get { return FMetadata; } }
		public SBStringList.TElStringList CustomHeaders { get { return FCustomHeaders; } }
	}
}
