/*
 * Represents one stored object inside a container of a TElWinAzureDataStorage component, keeping a
 * local cache of its properties (size, ETag, content headers, sequence number, metadata) and
 * forwarding every operation to that component. Each action first goes through GetStorage, so an
 * object with no storage attached fails with a library error before anything is sent. Overloads
 * without a shared access signature mostly pass the object itself to the storage. Most signature
 * overloads pass only the container name and object name. Init resets the cached state, Assign and
 * Clone copy it between objects, and Dispose frees the two owned string lists.
 */
using SBStringList;
using SBUtils;

namespace SBWinAzureDataStorage
{

	[SBTypes.PopulateAsyncMethods(true)]
	public class TElWinAzureDataStorageObject : SBDataStorage.TElCustomDataStorageObject
	{
		/// <summary>
		/// Component every operation is routed to; may be null, which GetStorage turns into an
		/// error instead of a null dereference.
		/// </summary>
		protected internal TElWinAzureDataStorage FStorage;
		/// <summary>
		/// Set only by the three-argument constructor or by Assign in this class; the one-argument
		/// constructor leaves it null.
		/// </summary>
		protected internal string FContainerName;
		protected internal System.DateTime FLastModified;
		protected internal bool FLocked;
		protected internal string FETag;
		/// <summary>
		/// Init sets this to -1, so a negative value means no size has been stored since
		/// construction or the last Init.
		/// </summary>
		protected internal long FSize;
		/// <summary>
		/// Starts at 0 after Init; Resize sends a new allocated size to the storage but does not
		/// update this cached value.
		/// </summary>
		protected internal long FAllocatedSize;
		protected internal string FContentType;
		protected internal string FContentEncoding;
		protected internal string FContentLanguage;
		protected internal string FContentMD5;
		protected internal long FSequenceNumber;
		protected internal string FCopyStatus;
		protected internal string FLeaseStatus;
		/// <summary>
		/// Owned by this object: created in each constructor, emptied (not replaced) by Init,
		/// filled by Assign and freed in Dispose.
		/// </summary>
		protected internal TElStringList FMetadata;
		/// <summary>
		/// Reset to an empty array by Init and deep-copied by Assign through CloneArray, so two
		/// objects never share one array; no property exposes it.
		/// </summary>
		protected internal byte[] FPlainSecMetadata;

		/// <summary>
		/// Created in each constructor and freed in Dispose, but neither reset by Init nor copied
		/// by Assign, so a clone starts with an empty header list.
		/// </summary>
		protected internal TElStringList FCustomHeaders;
		/// <summary>
		/// Resets the cached properties to defaults but leaves FStorage, FContainerName, FName and
		/// FCustomHeaders alone. It calls FMetadata.Clear, so FMetadata must already exist; the
		/// constructors create the lists before calling it.
		/// </summary>
		protected internal void Init()
		{
			// Local time of the reset, not a time reported by the storage.
			FLastModified = System.DateTime.Now;
			FETag = "";
			FSize = -1;
			FContentType = "";
			FContentEncoding = "";
			FContentLanguage = "";
			FContentMD5 = "";
			FLocked = false;
			FSequenceNumber = 0;
			FAllocatedSize = 0;
			FMetadata.Clear();
			FCopyStatus = "";
			FLeaseStatus = "";
			FPlainSecMetadata = SBUtils.__Global.EmptyArray();
		}

		/// <summary>
		/// Shared gate for all forwarding methods: returns the attached storage or throws
		/// EElWinAzureDataStorageError 129043 when none is set.
		/// </summary>
		protected internal TElWinAzureDataStorage GetStorage()
		{
			if (FStorage == null)
			{
				throw new EElWinAzureDataStorageError(129043, "Windows Azure storage component not found");
			}
			return FStorage;
		}

		/// <summary>
		/// The FDisposed check makes a second call skip the whole block, including the base call.
		/// Lists are freed only when Disposing is true, and the finally ensures base.Dispose runs
		/// even if freeing a list throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
				try
				{
					if (Disposing)
					{
						// FreeAndNil takes a ref object, so each field is copied to a temporary,
						// freed there, and the nulled temporary is cast back so the field ends up
						// null.
						object tmpMetadata = FMetadata;
						SBUtils.__Global.FreeAndNil(ref tmpMetadata);
						FMetadata = (TElStringList)tmpMetadata;
						object tmpFCustomHeaders = FCustomHeaders;
						SBUtils.__Global.FreeAndNil(ref tmpFCustomHeaders);
						FCustomHeaders = (TElStringList)tmpFCustomHeaders;
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
		}

		/// <summary>
		/// Leaves container name and name unset; Clone uses this constructor and then fills them
		/// through Assign.
		/// </summary>
		public TElWinAzureDataStorageObject(TElWinAzureDataStorage Storage)
		{
			FStorage = Storage;
			FMetadata = new TElStringList();
			FCustomHeaders = new TElStringList();
			// Must follow the list allocation above, because Init clears FMetadata.
			Init();
		}

		public TElWinAzureDataStorageObject(TElWinAzureDataStorage Storage, string ContainerName, string Name)
		{
			FStorage = Storage;
			FMetadata = new TElStringList();
			FCustomHeaders = new TElStringList();
			FContainerName = ContainerName;
			FName = Name;
			Init();
		}

		/// <summary>
		/// Accepts only another TElWinAzureDataStorageObject and throws error 129030 for any other
		/// type. FCopyStatus, FLeaseStatus, FCustomHeaders and FStorage are not copied, so the
		/// target keeps its own values for those.
		/// </summary>
		public override void Assign(SBDataStorage.TElCustomDataStorageObject Source)
		{
			if (!(Source is TElWinAzureDataStorageObject))
			{
				throw new EElWinAzureDataStorageError(129030, "Bad parameters");
			}
			// Runs the base copy first; FName is then set again explicitly from the source.
			base.Assign(Source);
			this.FContainerName = (Source as TElWinAzureDataStorageObject).FContainerName;
			this.FName = (Source as TElWinAzureDataStorageObject).FName;
			this.FLastModified = (Source as TElWinAzureDataStorageObject).FLastModified;
			this.FETag = (Source as TElWinAzureDataStorageObject).FETag;
			this.FSize = (Source as TElWinAzureDataStorageObject).FSize;
			this.FContentType = (Source as TElWinAzureDataStorageObject).FContentType;
			this.FContentEncoding = (Source as TElWinAzureDataStorageObject).FContentEncoding;
			this.FContentLanguage = (Source as TElWinAzureDataStorageObject).FContentLanguage;
			this.FContentMD5 = (Source as TElWinAzureDataStorageObject).FContentMD5;
			this.FLocked = (Source as TElWinAzureDataStorageObject).FLocked;
			this.FSequenceNumber = (Source as TElWinAzureDataStorageObject).FSequenceNumber;
			this.FAllocatedSize = (Source as TElWinAzureDataStorageObject).FAllocatedSize;
			// Copies entries into the existing list rather than sharing the source's list, so
			// later edits to one object's metadata do not reach the other.
			FMetadata.Assign(((Source as TElWinAzureDataStorageObject).FMetadata));
			FPlainSecMetadata = SBUtils.__Global.CloneArray((Source as TElWinAzureDataStorageObject).FPlainSecMetadata);
		}

		/// <summary>
		/// The copy is bound to the same storage; copy status and lease status keep the empty
		/// strings from Init because Assign skips them.
		/// </summary>
		public override SBDataStorage.TElCustomDataStorageObject Clone()
		{
			SBDataStorage.TElCustomDataStorageObject result = new TElWinAzureDataStorageObject(FStorage);
			result.Assign(this);
			return result;
		}

		/// <summary>
		/// Deletes by container name and object name only; the cached properties here are not
		/// cleared.
		/// </summary>
		public void Delete()
		{
			GetStorage().DeleteObject(FContainerName, FName);
		}

		public void Delete(string SharedAccessSignature)
		{
			GetStorage().DeleteObject(FContainerName, FName, SharedAccessSignature);
		}

		public bool Exists()
		{
			return GetStorage().ObjectExists(FContainerName, FName);
		}

		public bool Exists(string SharedAccessSignature)
		{
			return GetStorage().ObjectExists(FContainerName, FName, SharedAccessSignature);
		}

		/// <summary>
		/// Hands the object itself to the storage rather than its names.
		/// </summary>
		public void Refresh()
		{
			GetStorage().RefreshObject(this);
		}

		public void Refresh(string SharedAccessSignature)
		{
			GetStorage().RefreshObject(this, SharedAccessSignature);
		}

		/// <summary>
		/// Overloads without a signature pass this object; the signature overloads below pass only
		/// the container name and name.
		/// </summary>
		public void Write(System.IO.Stream Data, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			GetStorage().WriteObject(this, Data, Handler);
		}

		public void Write(System.IO.Stream Data, string ContentType, string ContentEncoding, string ContentLanguage, TElStringList Metadata, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			GetStorage().WriteObject(this, Data, ContentType, ContentEncoding, ContentLanguage, Metadata, null, Handler);
		}

		public void Write(string SharedAccessSignature, System.IO.Stream Data, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			GetStorage().WriteObject(FContainerName, FName, SharedAccessSignature, Data, Handler);
		}

		public void Write(string SharedAccessSignature, System.IO.Stream Data, string ContentType, string ContentEncoding, string ContentLanguage, TElStringList Metadata, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			GetStorage().WriteObject(FContainerName, FName, SharedAccessSignature, Data, ContentType, ContentEncoding, ContentLanguage, Metadata, null, Handler);
		}

		/// <summary>
		/// The only Write overload without a security handler; it also takes an explicit ContentMD5
		/// and passes null as the last argument.
		/// </summary>
		public void Write(string SharedAccessSignature, System.IO.Stream Data, string ContentType, string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata)
		{
			GetStorage().WriteObject(FContainerName, FName, SharedAccessSignature, Data, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, null);
		}

		public void Read(System.IO.Stream Strm)
		{
			GetStorage().ReadObject(this, Strm);
		}

		/// <summary>
		/// Condition, DateTime, ETag and SeqNum are forwarded unchanged; how they restrict the read
		/// is decided by the storage.
		/// </summary>
		public void Read(System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum)
		{
			GetStorage().ReadObject(this, Strm, Condition, DateTime, ETag, SeqNum);
		}

		/// <summary>
		/// The ref strings are passed straight through, so whatever the storage writes to them
		/// reaches the caller's variables.
		/// </summary>
		public void Read(System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
		{
			GetStorage().ReadObject(this, Strm, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
		}

		/// <summary>
		/// Same as the previous overload plus a ref ContentMD5 slot placed before the ETag.
		/// </summary>
		public void Read(System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
		{
			GetStorage().ReadObject(this, Strm, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjContentMD5, ref ObjETag);
		}

		/// <summary>
		/// Unlike the conditional signature overload below, this one passes the names instead of
		/// the object.
		/// </summary>
		public void Read(string SharedAccessSignature, System.IO.Stream Strm)
		{
			GetStorage().ReadObject(FContainerName, FName, SharedAccessSignature, Strm);
		}

		/// <summary>
		/// Passes this object together with the signature, unlike the other signature Read
		/// overloads, which pass the names.
		/// </summary>
		public void Read(string SharedAccessSignature, System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum)
		{
			GetStorage().ReadObject(this, SharedAccessSignature, Strm, Condition, DateTime, ETag, SeqNum);
		}

		public void Read(string SharedAccessSignature, System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
		{
			GetStorage().ReadObject(FContainerName, FName, SharedAccessSignature, Strm, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
		}

		public void Read(string SharedAccessSignature, System.IO.Stream Strm, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
		{
			GetStorage().ReadObject(FContainerName, FName, SharedAccessSignature, Strm, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjContentMD5, ref ObjETag);
		}

		/// <summary>
		/// Offset and Size are forwarded as given; Read is a ref, so the count the storage writes
		/// back lands in the caller's variable.
		/// </summary>
		public void ReadBlock(System.IO.Stream Strm, long Offset, long Size, ref long Read)
		{
			GetStorage().ReadBlock(this, Strm, Offset, Size, ref Read);
		}

		public void ReadBlock(System.IO.Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum)
		{
			GetStorage().ReadBlock(this, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum);
		}

		public void ReadBlock(System.IO.Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
		{
			GetStorage().ReadBlock(this, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
		}

		public void ReadBlock(System.IO.Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
		{
			GetStorage().ReadBlock(this, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjContentMD5, ref ObjETag);
		}

		/// <summary>
		/// Signature variants of ReadBlock address the object by container name and name instead of
		/// passing this.
		/// </summary>
		public void ReadBlock(string SharedAccessSignature, System.IO.Stream Strm, long Offset, long Size, ref long Read)
		{
			GetStorage().ReadBlock(FContainerName, FName, SharedAccessSignature, Strm, Offset, Size, ref Read);
		}

		public void ReadBlock(string SharedAccessSignature, System.IO.Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum)
		{
			GetStorage().ReadBlock(FContainerName, FName, SharedAccessSignature, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum);
		}

		public void ReadBlock(string SharedAccessSignature, System.IO.Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjETag)
		{
			GetStorage().ReadBlock(FContainerName, FName, SharedAccessSignature, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjETag);
		}

		public void ReadBlock(string SharedAccessSignature, System.IO.Stream Strm, long Offset, long Size, ref long Read, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, long SeqNum, TElStringList Metadata, ref string ObjContentType, ref string ObjContentEncoding, ref string ObjContentLanguage, ref string ObjContentMD5, ref string ObjETag)
		{
			GetStorage().ReadBlock(FContainerName, FName, SharedAccessSignature, Strm, Offset, Size, ref Read, Condition, DateTime, ETag, SeqNum, Metadata, null, ref ObjContentType, ref ObjContentEncoding, ref ObjContentLanguage, ref ObjContentMD5, ref ObjETag);
		}

		/// <summary>
		/// Only this overload and the handler-based signature variant take a security handler; the
		/// result is whatever object the storage's CopyObject returns.
		/// </summary>
		public SBDataStorage.TElCustomDataStorageObject Copy(string DestContainerName, string DestName, SBDataStorage.TElCustomDataStorageSecurityHandler NewHandler)
		{
			return GetStorage().CopyObject(this, DestContainerName, DestName, NewHandler);
		}

		/// <summary>
		/// PreserveMetadata and Metadata are forwarded as given; how they combine on the
		/// destination is up to the storage.
		/// </summary>
		public SBDataStorage.TElCustomDataStorageObject Copy(string DestContainerName, string DestName, bool PreserveMetadata, TElStringList Metadata)
		{
			return GetStorage().CopyObject(FContainerName, FName, DestContainerName, DestName, PreserveMetadata, Metadata);
		}

		/// <summary>
		/// Takes two sets of condition, date and ETag: the first for the source, the Dest ones for
		/// the destination.
		/// </summary>
		public SBDataStorage.TElCustomDataStorageObject Copy(string DestContainerName, string DestName, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, TSBWinAzureObjectAccessCondition DestCondition, System.DateTime DestDateTime, string DestETag, bool PreserveMetadata, TElStringList Metadata)
		{
			return GetStorage().CopyObject(FContainerName, FName, DestContainerName, DestName, Condition, DateTime, ETag, DestCondition, DestDateTime, DestETag, PreserveMetadata, Metadata, null);
		}

		public SBDataStorage.TElCustomDataStorageObject Copy(string SharedAccessSignature, string DestContainerName, string DestName, string DestSharedAccessSignature, SBDataStorage.TElCustomDataStorageSecurityHandler NewHandler)
		{
			return GetStorage().CopyObject(FContainerName, FName, SharedAccessSignature, DestContainerName, DestName, DestSharedAccessSignature, NewHandler);
		}

		public SBDataStorage.TElCustomDataStorageObject Copy(string SharedAccessSignature, string DestContainerName, string DestName, string DestSharedAccessSignature, bool PreserveMetadata, TElStringList Metadata)
		{
			return GetStorage().CopyObject(FContainerName, FName, SharedAccessSignature, DestContainerName, DestName, DestSharedAccessSignature, PreserveMetadata, Metadata);
		}

		/// <summary>
		/// Separate signatures are forwarded for the source and for the destination, together with
		/// both condition sets.
		/// </summary>
		public SBDataStorage.TElCustomDataStorageObject Copy(string SharedAccessSignature, string DestContainerName, string DestName, string DestSharedAccessSignature, TSBWinAzureObjectAccessCondition Condition, System.DateTime DateTime, string ETag, TSBWinAzureObjectAccessCondition DestCondition, System.DateTime DestDateTime, string DestETag, bool PreserveMetadata, TElStringList Metadata)
		{
			return GetStorage().CopyObject(FContainerName, FName, SharedAccessSignature, DestContainerName, DestName, DestSharedAccessSignature, Condition, DateTime, ETag, DestCondition, DestDateTime, DestETag, PreserveMetadata, Metadata, null);
		}

		/// <summary>
		/// ACL text is exchanged as a plain string for this object.
		/// </summary>
		public string GetACL()
		{
			return GetStorage().GetObjectACL(this);
		}

		public void SetACL(string ACL)
		{
			GetStorage().SetObjectACL(this, ACL);
		}

		/// <summary>
		/// Uses none of this object's state; it only forwards the stream, or the file name below,
		/// to the storage's local ETag calculation.
		/// </summary>
		public string GetLocalETag(System.IO.Stream Stream)
		{
			return GetStorage().GetLocalETag(Stream);
		}

		public string GetLocalETag(string Filename)
		{
			return GetStorage().GetLocalETag(Filename);
		}

		/// <summary>
		/// Passes this object, so the remote ETag is looked up for its container and name; the
		/// cached ETag field is not updated here.
		/// </summary>
		public string GetRemoteETag()
		{
			return GetStorage().GetRemoteETag(this);
		}

		/// <summary>
		/// Sends the new allocated size by container name and name; the cached AllocatedSize keeps
		/// its old value.
		/// </summary>
		public void Resize(long NewSize)
		{
			GetStorage().SetObjectAllocatedSize(FContainerName, FName, NewSize);
		}

		/// <summary>
		/// The resulting signature string can be passed to the signature overloads of Read, Write,
		/// Delete, Exists, Refresh and Copy.
		/// </summary>
		public string CreateSharedAccessSignature(TElWinAzureSingleAccessPolicy Policy)
		{
			return GetStorage().CreateSharedAccessSignature(this, Policy);
		}

		public string ContainerName
		{
			get
			{
				return FContainerName;
			}
		}

		public System.DateTime LastModified
		{
			get
			{
				return FLastModified;
			}
		}

		public string ETag
		{
			get
			{
				return FETag;
			}
		}

		/// <summary>
		/// Returns -1 until a size has been stored after Init.
		/// </summary>
		public long Size
		{
			get
			{
				return FSize;
			}
		}

		public long AllocatedSize
		{
			get
			{
				return FAllocatedSize;
			}
		}

		public string ContentType
		{
			get
			{
				return FContentType;
			}
		}

		public string ContentEncoding
		{
			get
			{
				return FContentEncoding;
			}
		}

		public string ContentLanguage
		{
			get
			{
				return FContentLanguage;
			}
		}

		/// <summary>
		/// The only property with a setter; Assign copies it, while Init resets it to an empty
		/// string.
		/// </summary>
		public string ContentMD5
		{
			get
			{
				return FContentMD5;
			}
			set
			{
				FContentMD5 = value;
			}
		}

		public long SequenceNumber
		{
			get
			{
				return FSequenceNumber;
			}
		}

		public bool Locked
		{
			get
			{
				return FLocked;
			}
		}

		public string CopyStatus
		{
			get
			{
				return FCopyStatus;
			}
		}

		public string LeaseStatus
		{
			get
			{
				return FLeaseStatus;
			}
		}

		/// <summary>
		/// Returns the live list, not a copy: changes by the caller alter this object, and the list
		/// is freed when the object is disposed.
		/// </summary>
		public TElStringList Metadata
		{
			get
			{
				return FMetadata;
			}
		}

		/// <summary>
		/// Also the live list owned by this object; it is not carried over by Assign or Clone.
		/// </summary>
		public TElStringList CustomHeaders
		{
			get
			{
				return FCustomHeaders;
			}
		}
	}
}
