    /*
     * Models Google Drive objects that are filled from JSON replies, an exception built from a
     * server's error reply, and small holders for list, acquire, create and copy request
     * parameters. Each object class has a nested MetaClass singleton whose @new builds an instance
     * bound to a storage, so code holding only a class reference can create the right subclass.
     * Files and documents take their fields from JSON keys in Load, on top of what the base class
     * loads. Read, Write and GetID on a file hand the work to the owning storage. The parameter
     * holders take all values in their constructors and release their strings and arrays in
     * Destroy.
     */
    using System;
    using System.IO;
    using SBASN1;
    using SBASN1Tree;
    using SBConstants;
    using SBCustomCertStorage;
    using SBHTTPSClient;
    using SBJSON;
    using SBPEM;
    using SBPKCS12;
    using SBSharedResource;
    using SBSocket;
    using SBStrUtils;
    using SBSymmetricCrypto;
    using SBUtils;
    using SBX509;
    using SBX509Ext;
    using SBDataStorage;
namespace SBGoogleDriveDataStorage
{
    /// <summary>
    /// Common base for file-like Drive objects; it adds no fields, only its own metaclass, so the
    /// storage can tell plain files and Google documents apart from other objects through the class
    /// hierarchy.
    /// </summary>
    public class TElGoogleDriveCustomFile : TElGoogleDriveDataStorageObject
    {
        /// <summary>
        /// Each subclass overrides this to return its own singleton, so the metaclass returned
        /// always matches the runtime type of the object.
        /// </summary>
        public override TElGoogleDriveDataStorageObject.MetaClass GetMetaClass()
        {
            return TElGoogleDriveCustomFile.MetaClass.fInstance;
        }
        
        public TElGoogleDriveCustomFile(TElGoogleDriveDataStorage AStorage) : base(AStorage)
        {
        }

        public class MetaClass : TElGoogleDriveDataStorageObject.MetaClass
        {
            internal static readonly MetaClass fInstance;

            
            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public MetaClass()
            {
            }

            /// <summary>
            /// Runs once before the first use of the type, so fInstance and Instance are set before
            /// any caller can read them.
            /// </summary>
            static MetaClass()
            {
                fInstance = new MetaClass();
            }


            public override Type ActualType
            {
				get
				{
					return typeof(TElGoogleDriveCustomFile);
				}
            }

            /// <summary>
            /// Returns object, so callers must cast the result; the new object is tied to AStorage
            /// through the base constructor.
            /// </summary>
            public override object @new(TElGoogleDriveDataStorage AStorage)
            {
                return new TElGoogleDriveCustomFile(AStorage);
            }
        }
    }
    
    /// <summary>
    /// A regular Drive file with download link, extension, size, MD5 checksum, original name, quota
    /// use and a resumable upload URL.
    /// </summary>
    public class TElGoogleDriveFile : TElGoogleDriveCustomFile
    {
        protected internal string FDownloadUrl;
        protected internal string FFileExtension;
        protected internal long FFileSize;
        protected internal string FMD5Checksum;
        protected internal string FOriginalFileName;
        protected internal long FQuotaBytesUsed;
        /// <summary>
        /// Constructor, Clear and every Load reset this to empty, and only Assign copies a value
        /// in, so a URL on this object is never kept across a reload.
        /// </summary>
        protected internal string FResumableUploadUrl;

        protected internal string ResumableUploadUrl
        {
            get
            {
                return FResumableUploadUrl;
            }
        }
        
        /// <summary>
        /// Asks the storage to finish uploading this file before the ID is returned, so a caller
        /// reading the ID of a file being written first triggers completion of that upload through
        /// FinishUploading. The local variable is only another reference to this object.
        /// </summary>
        protected internal override string GetID()
        {
            TElGoogleDriveFile file = this;
            file.GetStorage().FinishUploading(this);
            return base.GetID();
        }
        
        /// <summary>
        /// Base fields load first, then the file-specific keys. Each read passes the field's
        /// current value as the fallback argument, and the resumable upload URL is cleared on every
        /// load.
        /// </summary>
        protected internal override void Load(TElJsonObject Data, bool Update)
        {
            base.Load(Data, Update);
            FDownloadUrl = Data.GetStringValue("downloadUrl", FDownloadUrl);
            FFileExtension = Data.GetStringValue("fileExtension", FFileExtension);
            // Size and quota come through GetIntegerValue into long fields, so files larger than 2
            // GB fit without overflow.
            FFileSize = Data.GetIntegerValue("fileSize", FFileSize);
            FMD5Checksum = Data.GetStringValue("md5Checksum", FMD5Checksum);
            FOriginalFileName = Data.GetStringValue("originalFilename", FOriginalFileName);
            FQuotaBytesUsed = Data.GetIntegerValue("quotaBytesUsed", FQuotaBytesUsed);
            FResumableUploadUrl = SBStrUtils.__Global.EmptyString;
        }

        public string DownloadURL
        {
            get
            {
                return FDownloadUrl;
            }
        }
        
        public string FileExtension
        {
            get
            {
                return FFileExtension;
            }
        }
        
        public long FileSize
        {
            get
            {
                return FFileSize;
            }
        }
        
        public string MD5Checksum
        {
            get
            {
                return FMD5Checksum;
            }
        }
        
        public string OriginalFileName
        {
            get
            {
                return FOriginalFileName;
            }
        }
        
        public long QuotaBytesUsed
        {
            get
            {
                return FQuotaBytesUsed;
            }
        }
        
        /// <summary>
        /// Returns the same value as QuotaBytesUsed, not FileSize.
        /// </summary>
        public long Size
        {
            get
            {
                return FQuotaBytesUsed;
            }
        }
        
        /// <summary>
        /// Every string starts empty and both sizes start at zero, so an object that was never
        /// loaded reports empty text and zero sizes rather than null.
        /// </summary>
        public TElGoogleDriveFile(TElGoogleDriveDataStorage AStorage) : base (AStorage)
        {
            FDownloadUrl = SBStrUtils.__Global.EmptyString;
            FFileExtension = SBStrUtils.__Global.EmptyString;
            FFileSize = 0L;
            FMD5Checksum = SBStrUtils.__Global.EmptyString;
            FOriginalFileName = SBStrUtils.__Global.EmptyString;
            FQuotaBytesUsed = 0L;
            FResumableUploadUrl = SBStrUtils.__Global.EmptyString;
        }
        
        /// <summary>
        /// Releases this class's strings before calling the base, so base cleanup runs last; the
        /// two long fields need no release.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FDownloadUrl);
            SBUtils.__Global.ReleaseString(ref FFileExtension);
            SBUtils.__Global.ReleaseString(ref FMD5Checksum);
            SBUtils.__Global.ReleaseString(ref FOriginalFileName);
            SBUtils.__Global.ReleaseString(ref FResumableUploadUrl);
            base.Destroy();
        }
        
        /// <summary>
        /// Base fields are copied first. The file-specific fields are copied only when Source is a
        /// TElGoogleDriveFile; for any other source they keep their current values.
        /// </summary>
        public override void Assign(TElCustomDataStorageObject Source)
        {
            base.Assign(Source);
            if (Source is TElGoogleDriveFile)
            {
                FDownloadUrl = (Source as TElGoogleDriveFile).FDownloadUrl;
                FFileExtension = (Source as TElGoogleDriveFile).FFileExtension;
                FFileSize = (Source as TElGoogleDriveFile).FFileSize;
                FMD5Checksum = (Source as TElGoogleDriveFile).FMD5Checksum;
                FOriginalFileName = (Source as TElGoogleDriveFile).FOriginalFileName;
                FQuotaBytesUsed = (Source as TElGoogleDriveFile).FQuotaBytesUsed;
                FResumableUploadUrl = (Source as TElGoogleDriveFile).FResumableUploadUrl;
            }
        }
        
        /// <summary>
        /// Resets the same fields the constructor sets, then lets the base clear its own, leaving
        /// the object as if newly built for the same storage.
        /// </summary>
        public override void Clear()
        {
            FDownloadUrl = SBStrUtils.__Global.EmptyString;
            FFileExtension = SBStrUtils.__Global.EmptyString;
            FFileSize = 0L;
            FMD5Checksum = SBStrUtils.__Global.EmptyString;
            FOriginalFileName = SBStrUtils.__Global.EmptyString;
            FQuotaBytesUsed = 0L;
            FResumableUploadUrl = SBStrUtils.__Global.EmptyString;
            base.Clear();
        }
        
        /// <summary>
        /// The copy is bound to the same storage as this object, and Assign fills in every field,
        /// including the resumable upload URL.
        /// </summary>
        public override TElCustomDataStorageObject Clone()
        {
            TElCustomDataStorageObject result = new TElGoogleDriveFile(FStorage);
            result.Assign(this);
            return result;
        }
        
        /// <summary>
        /// Forwards to the owning storage's ReadObject, passing this object and the caller's
        /// stream.
        /// </summary>
        public void Read(Stream Data)
        {
            TElGoogleDriveFile file = this;
            file.GetStorage().ReadObject(this, Data);
        }
        
        /// <summary>
        /// Forwards to the owning storage's WriteObject with the caller's stream; Handler is passed
        /// through unchanged and may be whatever the storage accepts.
        /// </summary>
        public void Write(Stream Data, TElCustomDataStorageSecurityHandler Handler)
        {
            TElGoogleDriveFile file = this;
            file.GetStorage().WriteObject(this, Data, Handler);
        }

        public override TElGoogleDriveDataStorageObject.MetaClass GetMetaClass()
        {
            return TElGoogleDriveFile.MetaClass.fInstance;
        }

        public class MetaClass : TElGoogleDriveCustomFile.MetaClass
        {
            internal static readonly MetaClass fInstance;

            
            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }
            
            public MetaClass()
            {
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            
            public override Type ActualType
            {
				get
				{
					return typeof(TElGoogleDriveFile);
				}
            }

            public override object @new(TElGoogleDriveDataStorage AStorage)
            {
                return new TElGoogleDriveFile(AStorage);
            }
        }
    }
    
    /// <summary>
    /// A Google document, which adds only the embed link to the common file fields.
    /// </summary>
    public class TElGoogleDocument : TElGoogleDriveCustomFile
    {
        protected internal string FEmbedLink;
        
        /// <summary>
        /// The base loads the common fields first; the embed link keeps its current value as the
        /// fallback argument when read from the "embedLink" key.
        /// </summary>
        protected internal override void Load(TElJsonObject Data, bool Update)
        {
            base.Load(Data, Update);
            FEmbedLink = Data.GetStringValue("embedLink", FEmbedLink);
        }
        
        public string EmbedLink
        {
            get
            {
                return FEmbedLink;
            }
        }
        
        public TElGoogleDocument(TElGoogleDriveDataStorage AStorage) : base (AStorage)
        {
            FEmbedLink = SBStrUtils.__Global.EmptyString;
        }
        
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FEmbedLink);
            base.Destroy();
        }
        
        /// <summary>
        /// The embed link is copied only when Source is a TElGoogleDocument; other sources change
        /// only the base fields.
        /// </summary>
        public override void Assign(TElCustomDataStorageObject Source)
        {
            base.Assign(Source);
            if (Source is TElGoogleDocument)
            {
                FEmbedLink = (Source as TElGoogleDocument).FEmbedLink;
            }
        }
        
        public override void Clear()
        {
            FEmbedLink = SBStrUtils.__Global.EmptyString;
            base.Clear();
        }
        
        /// <summary>
        /// The copy shares this object's storage and receives all fields through Assign.
        /// </summary>
        public override TElCustomDataStorageObject Clone()
        {
            TElCustomDataStorageObject result = new TElGoogleDocument(FStorage);
            result.Assign(this);
            return result;
        }

        public override TElGoogleDriveDataStorageObject.MetaClass GetMetaClass()
        {
            return TElGoogleDocument.MetaClass.fInstance;
        }

        
        public class MetaClass : TElGoogleDriveCustomFile.MetaClass
        {
            internal static readonly MetaClass fInstance;

            
            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }
            
            public MetaClass()
            {
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            
            public override Type ActualType
            {
				get
				{
					return typeof(TElGoogleDocument);
				}
            }

            public override object @new(TElGoogleDriveDataStorage AStorage)
            {
                return new TElGoogleDocument(AStorage);
            }
        }
    }
    
    /// <summary>
    /// Adds no state of its own; each constructor passes its arguments unchanged to the matching
    /// EElDataStorageError overload, so message formatting and error codes behave as in the base
    /// exception.
    /// </summary>
    public class EElGoogleDriveDataStorageError : EElDataStorageError
        {
        public EElGoogleDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat,
            string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat,
            int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat,
            int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat,
            int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat,
            string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2,
            int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2,
            int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2,
            int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1, string Param2) 
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2) 
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1) 
            : base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) 
            : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessage, Exception InnerException) 
            : base(AErrorCode, AMessage, InnerException)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessage) 
            : base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }

        public EElGoogleDriveDataStorageError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
        {
        }

        public EElGoogleDriveDataStorageError(string AMessage) : base(AMessage)
        {
        }
    }

    public partial class EElGoogleDriveServerError : ESecureBlackboxError
    {
        protected string FCode;
        protected string FDescription;
        protected string FDomain;

        public string Code
        {
            get
            {
                return FCode;
            }
        }
        
        public string Description
        {
            get
            {
                return FDescription;
            }
        }

        /// <summary>
        /// Forwards with a supplementary error code of 0, for replies where no HTTP status is
        /// passed in.
        /// </summary>
        public EElGoogleDriveServerError(int AErrorCode, TElJsonObject AError) : this(AErrorCode, 0, AError)
        {
        }

        /// <summary>
        /// AError is the reply's "error" object; its first entry of "errors" gives the reason (Code),
        /// message (Description) and domain. ASupplErrorCode carries the HTTP status.
        /// </summary>
        public EElGoogleDriveServerError(int AErrorCode, int ASupplErrorCode, TElJsonObject AError)
            : base(AErrorCode, ASupplErrorCode, FormatMessage(AError))
        {
            // The first error entry is found again here because the base constructor call runs
            // before this body and cannot share locals with it. Without an errors array, Code and
            // the domain are empty and Description falls back to the top-level "message" value.
            TElJsonObject First = FirstError(AError);
            FCode = First != null ? First.GetStringValue(SBGoogleDriveDataStorage.__Global.CReason) : SBStrUtils.__Global.EmptyString;
            FDescription = First != null ? First.GetStringValue(SBGoogleDriveDataStorage.__Global.CMessage) : AError.GetStringValue(SBGoogleDriveDataStorage.__Global.CMessage);
            FDomain = First != null ? First.GetStringValue(SBGoogleDriveDataStorage.__Global.CDomain) : SBStrUtils.__Global.EmptyString;
        }

        /// <summary>
        /// Returns null when the "errors" array is missing or empty, otherwise the object at index
        /// 0; callers treat null as the case with no usable entry.
        /// </summary>
        static TElJsonObject FirstError(TElJsonObject AError)
        {
            TElJsonArray Errors = AError.GetArrayIfExists(SBGoogleDriveDataStorage.__Global.CErrors);
            return Errors != null && Errors.Length > 0 ? Errors.GetObjectIfExists(0) : null;
        }

        /// <summary>
        /// Static so that it can run inside the base constructor call, before the instance exists.
        /// More than one entry in "errors" selects the multiple-errors template. For example, two
        /// entries whose first has reason "notFound" and message "File not found" give that
        /// template filled with those two strings, and an empty reason or message is replaced with
        /// the no-code or no-description text.
        /// </summary>
        static string FormatMessage(TElJsonObject AError)
        {
            TElJsonArray Errors = AError.GetArrayIfExists(SBGoogleDriveDataStorage.__Global.CErrors);
            TElJsonObject First = FirstError(AError);
            string Code = First != null ? First.GetStringValue(SBGoogleDriveDataStorage.__Global.CReason) : SBStrUtils.__Global.EmptyString;
            string Desc = First != null ? First.GetStringValue(SBGoogleDriveDataStorage.__Global.CMessage) : AError.GetStringValue(SBGoogleDriveDataStorage.__Global.CMessage);
            return string.Format(Errors != null && Errors.Length > 1 ? SBGoogleDriveDataStorage.__Global.SMultipleServerErrorsTemlate : SBGoogleDriveDataStorage.__Global.SServerErrorTemplate,
                SBStrUtils.__Global.StringIsEmpty(Code) ? SBGoogleDriveDataStorage.__Global.SServerErrorNoCode : Code,
                SBStrUtils.__Global.StringIsEmpty(Desc) ? SBGoogleDriveDataStorage.__Global.SServerErrorNoDesc : Desc);
        }

    }
    
    /// <summary>
    /// Parameters for one list request: query, field selection, page token and page size.
    /// </summary>
    internal class TElGoogleDriveListParams : TSBDisposableBase
    {
        protected internal string FFields;
        protected internal int FMaxResults;
        protected internal string FNextPageToken;
        protected internal string FPageToken;
        protected internal string FQuery;

        
        public string Fields
        {
            get
            {
                return FFields;
            }
        }

        public int MaxResults
        {
            get
            {
                return FMaxResults;
            }
        }

        public string NextPageToken
        {
            get
            {
                return FNextPageToken;
            }
        }

        public string PageToken
        {
            get
            {
                return FPageToken;
            }
        }

        public string Query
        {
            get
            {
                return FQuery;
            }
        }
        
        
        public TElGoogleDriveListParams(string AQuery, string AFields, string APageToken, int AMaxResults)
        {
            FFields = AFields;
            FMaxResults = AMaxResults;
            // The constructor never sets the next page token from an argument; it starts empty and
            // has only a getter here, so it is written through the protected internal field.
            FNextPageToken = SBStrUtils.__Global.EmptyString;
            FPageToken = APageToken;
            FQuery = AQuery;
        }
        
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FFields);
            SBUtils.__Global.ReleaseString(ref FNextPageToken);
            SBUtils.__Global.ReleaseString(ref FPageToken);
            SBUtils.__Global.ReleaseString(ref FQuery);
            base.Destroy();
        }
    }
    
    /// <summary>
    /// Parameters for fetching one object by ID, with an ETag, a field selection and a flag for
    /// updating the viewed date.
    /// </summary>
    internal class TElGoogleDriveAcquireParams : TSBDisposableBase
    {
        protected internal string FETag;
        protected internal string FFields;
        protected internal string FID;
        protected internal bool FUpdateViewedDate;
        
        public TElGoogleDriveAcquireParams(string AID, string AETag, string AFields, bool AUpdateViewedData)
        {
            FETag = AETag;
            FFields = AFields;
            FID = AID;
            FUpdateViewedDate = AUpdateViewedData;
        }
        
        public string ETag
        {
            get
            {
                return FETag;
            }
        }
        
        public string Fields
        {
            get
            {
                return FFields;
            }
        }

        public string ID
        {
            get
            {
                return FID;
            }
        }

        public bool UpdateViewedDate
        {
            get
            {
                return FUpdateViewedDate;
            }
        }
        
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FETag);
            SBUtils.__Global.ReleaseString(ref FFields);
            SBUtils.__Global.ReleaseString(ref FID);
            base.Destroy();
        }
    }

    /// <summary>
    /// Parameters for creating an object: name, description, MIME type, flags, parent IDs and a
    /// field selection.
    /// </summary>
    internal class TElGoogleDriveCreateParams : TSBDisposableBase
    {
        protected internal string FDescription;
        protected internal string FFields;
        protected internal bool FHidden;
        protected internal string FMimeType;
        protected internal string FName;
        protected internal TElGoogleDriveDataStorageObject FObj;
        protected internal string[] FParents;
        protected internal bool FPinned;
        protected internal bool FRestricted;
        protected internal bool FStarred;
        protected internal bool FTrashed;
        protected internal bool FViewed;

        
        public TElGoogleDriveCreateParams(string AName, string ADescription, string AMimeType, bool AHidden,
            bool ARestricted, bool AStarred, bool ATrashed, bool AViewed, string[] AParents, bool APinned, string AFields)
        {
            FDescription = ADescription;
            FFields = AFields;
            FHidden = AHidden;
            FMimeType = AMimeType;
            FName = AName;
            // FObj starts null, but Destroy frees whatever is stored in it later, so this params
            // object owns that object.
            FObj = null;
            FParents = SBUtils.__Global.CloneArray(AParents);
            FPinned = APinned;
            FRestricted = ARestricted;
            FStarred = AStarred;
            FTrashed = ATrashed;
            FViewed = AViewed;
        }
        
        public string Description
        {
            get
            {
                return FDescription;
            }
        }

        public string Fields
        {
            get
            {
                return FFields;
            }
        }
        
        public bool Hidden
        {
            get
            {
                return FHidden;
            }
        }

        public string MimeType
        {
            get
            {
                return FMimeType;
            }
        }

        public string Name
        {
            get
            {
                return FName;
            }
        }
        
        public string[] Parents
        {
            get
            {
                return FParents;
            }
        }

        public bool Pinned
        {
            get
            {
                return FPinned;
            }
        }

        public bool Restricted
        {
            get
            {
                return FRestricted;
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

        public bool Viewed
        {
            get
            {
                return FViewed;
            }
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FDescription);
            SBUtils.__Global.ReleaseString(ref FFields);
            SBUtils.__Global.ReleaseString(ref FMimeType);
            SBUtils.__Global.ReleaseString(ref FName);
            SBUtils.__Global.ReleaseArray(ref FParents);
            // FreeAndNil takes a ref object, so the field goes through a local of type object and
            // the result is cast back; the cast yields null for anything that is not a
            // TElGoogleDriveDataStorageObject.
            object obj = FObj;
            SBUtils.__Global.FreeAndNil(ref obj);
            FObj = obj as TElGoogleDriveDataStorageObject;
            base.Destroy();
        }
    }
    
    /// <summary>
    /// Parameters for copying an object; like the create parameters, but with destination IDs in
    /// place of parents and with no MIME type or owned object.
    /// </summary>
    internal class TElGoogleDriveCopyParams : TSBDisposableBase
    {
        protected internal string FDescription;
        protected internal string[] FDestinations;
        protected internal string FFields;
        protected internal bool FHidden;
        protected internal string FName;
        protected internal bool FPinned;
        protected internal bool FRestricted;
        protected internal bool FStarred;
        protected internal bool FTrashed;
        protected internal bool FViewed;
        

        public TElGoogleDriveCopyParams(string AName, string ADescription, bool AHidden, bool ARestricted, bool AStarred,
            bool ATrashed, bool AViewed, string[] ADestinations, bool APinned, string AFields)
        {
            FDescription = ADescription;
            FDestinations = SBUtils.__Global.CloneArray(ADestinations);
            FFields = AFields;
            FHidden = AHidden;
            FName = AName;
            FPinned = APinned;
            FRestricted = ARestricted;
            FStarred = AStarred;
            FTrashed = ATrashed;
            FViewed = AViewed;
        }
        
        public string Description
        {
            get
            {
                return FDescription;
            }
        }
        
        public string[] Destinations
        {
            get
            {
                return FDestinations;
            }
        }

        public string Fields
        {
            get
            {
                return FFields;
            }
        }
        
        public bool Hidden
        {
            get
            {
                return FHidden;
            }
        }

        public string Name
        {
            get
            {
                return FName;
            }
        }

        public bool Pinned
        {
            get
            {
                return FPinned;
            }
        }

        public bool Restricted
        {
            get
            {
                return FRestricted;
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

        public bool Viewed
        {
            get
            {
                return FViewed;
            }
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FDescription);
            SBUtils.__Global.ReleaseString(ref FFields);
            SBUtils.__Global.ReleaseString(ref FName);
            SBUtils.__Global.ReleaseArray(ref FDestinations);
            base.Destroy();
        }
    }
}
