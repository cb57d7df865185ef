/*
 * Defines the signature handlers for three document families: binary compound-file documents, Open
 * XML packages and OpenOffice packages. An abstract root tracks through FCalculated whether a
 * signature location has been loaded. Each family's abstract base records where its signature
 * lives (a stream entry, a package part, or an XML element with a path) through a Load method.
 * That method first calls the virtual Reset chain, then stores the location, then marks the
 * handler calculated. Each family has an Unsupported and an Invalid concrete handler, and the
 * Invalid one also holds an error message. Every class pairs with a nested MetaClass singleton
 * that reports its type and, for concrete classes, constructs instances, so code holding only a
 * base reference can create a matching handler.
 */
using System;
using System.ComponentModel;

using TElXMLDOMElement = SBXMLCore.TElXMLDOMElement;

using TElXMLDOMDocument = SBXMLCore.TElXMLDOMDocument;

using TElOpenOfficePackage = SBOfficePackage.TElOpenOfficePackage;

using TElOfficePackage = SBOfficePackage.TElOfficePackage;

using TElOfficePackagePart = SBOfficePackage.TElOfficePackagePart;

using TElCompoundFileStorage = SBCompoundFile.TElCompoundFileStorage;

using TElCompoundFileStreamEntry = SBCompoundFile.TElCompoundFileStreamEntry;

using TElOfficeCertificateInfo = SBOfficeBinaryCore.TElOfficeCertificateInfo;

using TElCustomCertStorage = SBCustomCertStorage.TElCustomCertStorage;

using EElOfficeDocumentError = SBOfficeCommon.EElOfficeDocumentError;

using TElDCAsyncState = SBDC.TElDCAsyncState;

using TSBComponentBase = SBUtils.TSBComponentBase;

#pragma warning disable 1591

namespace SBOffice
{
    /// <summary>
    /// Root of all signature handlers, holding the loaded flag shared by the three families and the
    /// asynchronous signing hook. ToolboxItem(false) keeps design-time tools from listing it.
    /// </summary>
    [ToolboxItem (false)]
    public abstract class TElOfficeCustomSignatureHandler : TElOfficeCustomSecurityHandler
    {
        /// <summary>
        /// True once a Load method has recorded a signature location. Every Reset clears it,
        /// because each subclass override chains back to this class.
        /// </summary>
        protected bool FCalculated;
        
        /// <summary>
        /// Subclass overrides call this first, so the flag is already false before they clear their
        /// own fields.
        /// </summary>
        public override void Reset()
        {
            FCalculated = false;
        }
        
        /// <summary>
        /// Default for handlers that cannot finish an asynchronous signing. It always raises
        /// EElOfficeDocumentError, so only a class that overrides it can complete a pending state.
        /// </summary>
        public virtual void  CompleteAsyncSign(TElDCAsyncState State)
        {
            throw new EElOfficeDocumentError(733186, "Not implemented");
        }
        
        /// <summary>
        /// False after construction or Reset, and true after a Load call has stored a location.
        /// </summary>
        public bool IsCalculated
        {
            get { return FCalculated; }
        }
        
        /// <summary>
        /// Per-type descriptor. The new modifier hides the parent's descriptor, so each class in
        /// the hierarchy gets its own singleton instead of sharing one.
        /// </summary>
        public new class MetaClass : TElOfficeCustomSecurityHandler.MetaClass
        {
            /// <summary>
            /// Assigned once by the static constructor before any static member is used, so
            /// Instance and GetMetaClass never see null.
            /// </summary>
            internal new static readonly MetaClass fInstance;
            
            public MetaClass() : base()
            {
            }
            
            public new static MetaClass Instance
            {
                get { return fInstance; }
            }
            
            /// <summary>
            /// Lets a caller learn which class the descriptor stands for without holding an object
            /// of it.
            /// </summary>
            public override Type ActualType
            {
                get { return typeof(TElOfficeCustomSignatureHandler); }
            }
            
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            /// <summary>
            /// The class is abstract and cannot be instantiated, so both factory overloads throw;
            /// only the descriptors of concrete handlers build objects.
            /// </summary>
            public override object @new(TSBComponentBase Owner)
            {
                throw new System.Exception("abstract method");
            }

            public override object @new()
            {
                throw new System.Exception("abstract method");
            }
        }
        
        /// <summary>
        /// Virtual, so a call through a base reference returns the descriptor of the object's real
        /// class rather than this one.
        /// </summary>
        public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        protected internal TElOfficeCustomSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
        }

        protected internal TElOfficeCustomSignatureHandler() : base()
        {
        }
    }
    
    /// <summary>
    /// Common base for signatures kept in a compound-file storage. It records the stream entry that
    /// holds the signature and the storage that entry belongs to.
    /// </summary>
    [ToolboxItem (false)]
    public abstract class TElOfficeBinaryCustomSignatureHandler : TElOfficeCustomSignatureHandler
    {
        /// <summary>
        /// Taken from the entry's Storage during loading, so it always matches
        /// FSignatureStreamEntry while the handler is loaded.
        /// </summary>
        protected internal TElCompoundFileStorage FStorage;
        
        protected internal TElCompoundFileStreamEntry FSignatureStreamEntry;
        
        /// <summary>
        /// Reset leaves this untouched, so it survives reloading; only Destroy drops it.
        /// </summary>
        protected internal TElCustomCertStorage FIntermediateCertificatesStorage;
        
        /// <summary>
        /// Returns null at this level; subclasses may override it to build certificate information
        /// for their signature format.
        /// </summary>
        protected internal virtual TElOfficeCertificateInfo CreateCertificateInfo()
        {
            return null;
        }
        
        /// <summary>
        /// The virtual Reset runs first, so a derived Reset, such as the one that empties an error
        /// message, also clears its state before the new location is stored. StreamEntry must be
        /// non-null because its Storage is read.
        /// </summary>
        protected internal virtual void  LoadFromCertificateInfo(TElOfficeCertificateInfo CertInfo, TElCompoundFileStreamEntry StreamEntry)
        {
            Reset();
            
            FSignatureStreamEntry = StreamEntry;
            FStorage = StreamEntry.Storage;
            
            // Set last, so the handler reports itself calculated only after both the entry and the
            // storage are in place.
            FCalculated = true;
        }
        
        /// <summary>
        /// Follows the same three steps as LoadFromCertificateInfo. At this level only the entry
        /// and its storage are recorded, and overrides can parse Stream themselves.
        /// </summary>
        protected internal virtual void  LoadFromStream(System.IO.Stream Stream, TElCompoundFileStreamEntry StreamEntry)
        {
            Reset();
            
            FSignatureStreamEntry = StreamEntry;
            FStorage = StreamEntry.Storage;
            
            FCalculated = true;
        }
        
        /// <summary>
        /// Also drops the intermediate certificate storage that Reset keeps, then lets the base run
        /// its own teardown.
        /// </summary>
        public override void  Destroy()
        {
            FStorage = null;
            FSignatureStreamEntry = null;
            FIntermediateCertificatesStorage = null;
            
            base.Destroy();
        }
        
        /// <summary>
        /// Base state is cleared first, then the location, while the intermediate certificate
        /// storage is kept.
        /// </summary>
        public override void  Reset()
        {
            base.Reset();
            
            FStorage = null;
            FSignatureStreamEntry = null;
        }
        
        public TElCompoundFileStorage Storage
        {
            get { return FStorage; }
        }
        
        public TElCompoundFileStreamEntry SignatureStreamEntry
        {
            get { return FSignatureStreamEntry; }
        }
        
        public new class MetaClass : TElOfficeCustomSignatureHandler.MetaClass
        {
            internal new static readonly MetaClass fInstance;
            
            public MetaClass() : base()
            {
            }
            
            public new static MetaClass Instance
            {
                get { return fInstance; }
            }
            
            public override Type ActualType
            {
                get { return typeof(TElOfficeBinaryCustomSignatureHandler); }
            }
            
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new(TSBComponentBase Owner)
            {
                throw new System.Exception("abstract method");
            }

            public override object @new()
            {
                throw new System.Exception("abstract method");
            }
        }
        
        public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
        
        protected internal TElOfficeBinaryCustomSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
        }

        protected internal TElOfficeBinaryCustomSignatureHandler() : base()
        {
        }
    }
    
    /// <summary>
    /// Concrete handler for a binary signature that no specialised handler covers. It adds only a
    /// name and factories, so it carries just the location and loaded flag from its base.
    /// </summary>
    [ToolboxItem(false)]
    public class TElOfficeBinaryUnsupportedSignatureHandler : TElOfficeBinaryCustomSignatureHandler
    {
        /// <summary>
        /// Produces a fresh owner-less object of this same class, not a copy of the current state.
        /// </summary>
        protected internal override TElOfficeCustomSecurityHandler NewInstance()
        {
            return new TElOfficeBinaryUnsupportedSignatureHandler();
        }
        
        /// <summary>
        /// Fixed display name that tells this handler apart from the Invalid variant of the same
        /// family.
        /// </summary>
        public override string GetName()
        {
            return "Unsupported Binary Signature Handler";
        }
        
        public new class MetaClass : TElOfficeBinaryCustomSignatureHandler.MetaClass
        {
            internal new static readonly MetaClass fInstance;
            
            public MetaClass() : base()
            {
            }
            
            public new static MetaClass Instance
            {
                get { return fInstance; }
            }
            
            public override Type ActualType
            {
                get { return typeof(TElOfficeBinaryUnsupportedSignatureHandler); }
            }
            
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            /// <summary>
            /// Concrete, so both overloads really construct a handler, one passing the owner
            /// component on and one without it.
            /// </summary>
            public override object @new(TSBComponentBase Owner)
            {
                return new TElOfficeBinaryUnsupportedSignatureHandler(Owner);
            }

            public override object @new()
            {
                return new TElOfficeBinaryUnsupportedSignatureHandler();
            }
        }
        
        public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
        
        public TElOfficeBinaryUnsupportedSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
        }

        public TElOfficeBinaryUnsupportedSignatureHandler() : base()
        {
        }
    }
    
    /// <summary>
    /// Concrete handler for a binary signature that was found but could not be processed;
    /// FErrorMessage carries the reason.
    /// </summary>
    [ToolboxItem(false)]
    public class TElOfficeBinaryInvalidSignatureHandler : TElOfficeBinaryCustomSignatureHandler
    {
        /// <summary>
        /// Internal, so other code in this assembly writes it. The Load methods call the virtual
        /// Reset, which empties this field, so any message has to be assigned after loading, not
        /// before.
        /// </summary>
        internal String FErrorMessage;
        
        protected internal override TElOfficeCustomSecurityHandler NewInstance()
        {
            return new TElOfficeBinaryInvalidSignatureHandler();
        }
        
        public override void  Destroy()
        {
            // Releases the message through the shared helper before the base drops the storage
            // references.
            SBUtils.__Global.ReleaseString(ref FErrorMessage);
            
            base.Destroy();
        }
        
        /// <summary>
        /// Empties the message after the base has cleared the location and the flag, so a reused
        /// handler never shows an earlier error.
        /// </summary>
        public override void  Reset()
        {
            base.Reset();
            
            FErrorMessage = "";
        }
        
        public override string GetName()
        {
            return "Invalid Binary Signature Handler";
        }
        
        public string ErrorMessage
        {
            get { return FErrorMessage; }
        }
        
        public new class MetaClass : TElOfficeBinaryCustomSignatureHandler.MetaClass
        {
            internal new static readonly MetaClass fInstance;
            
            public MetaClass() : base()
            {
            }
            
            public new static MetaClass Instance
            {
                get { return fInstance; }
            }
            
            public override Type ActualType
            {
                get { return typeof(TElOfficeBinaryInvalidSignatureHandler); }
            }
            
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            /// <summary>
            /// Same factory shape as the other concrete handlers; the new object starts with an
            /// empty message only after a Reset, since construction alone does not assign one here.
            /// </summary>
            public override object @new(TSBComponentBase Owner)
            {
                return new TElOfficeBinaryInvalidSignatureHandler(Owner);
            }

            public override object @new()
            {
                return new TElOfficeBinaryInvalidSignatureHandler();
            }
        }
        
        public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
        
        public TElOfficeBinaryInvalidSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
        }

        public TElOfficeBinaryInvalidSignatureHandler() : base()
        {
        }
    }
    
    /// <summary>
    /// Common base for signatures stored as parts of an Open XML package. It records the signature
    /// part, its package, an origin part and a signature view.
    /// </summary>
    [ToolboxItem (false)]
    public abstract class TElOfficeOpenXMLCustomSignatureHandler : TElOfficeCustomSignatureHandler
    {
        /// <summary>
        /// Taken from the part's Package during loading, so it always matches FSignaturePart.
        /// </summary>
        protected internal TElOfficePackage FPackage;
        
        protected internal TElOfficePackagePart FSignaturePart;
        
        /// <summary>
        /// Neither this nor FSignatureView is cleared by Reset; only Destroy releases them.
        /// </summary>
        protected internal TElOfficePackagePart FOriginPart;
        
        protected internal TElOfficeOpenXMLSignatureView FSignatureView;
        
        /// <summary>
        /// Both the attach and detach defaults raise EElOfficeDocumentError 733201, so only
        /// subclasses that override them can be bound to a signature view.
        /// </summary>
        protected internal virtual void  AttachToSignatureView(TElOfficeOpenXMLSignatureView ASignatureView)
        {
            throw new EElOfficeDocumentError(733201, "Invalid signature handler");
        }
        
        protected internal virtual void  DetachFromSignatureView(TElOfficeOpenXMLSignatureView ASignatureView)
        {
            throw new EElOfficeDocumentError(733201, "Invalid signature handler");
        }
        
        /// <summary>
        /// Matches the refusing defaults above by reporting that no view is attached.
        /// </summary>
        protected internal virtual bool  IsAttachedToSignatureView(TElOfficeOpenXMLSignatureView ASignatureView)
        {
            return false;
        }
        
        /// <summary>
        /// Reset runs first, then Part and Part.Package are stored, so Part must be non-null; the
        /// flag is set last.
        /// </summary>
        protected internal virtual void  LoadFromPart(TElOfficePackagePart Part)
        {
            Reset();
            
            FSignaturePart = Part;
            FPackage = Part.Package;
            
            FCalculated = true;
        }
        
        /// <summary>
        /// Releases all four references, including the origin part and the view that Reset keeps,
        /// before the base teardown.
        /// </summary>
        public override void  Destroy()
        {
            FPackage = null;
            FSignaturePart = null;
            FOriginPart = null;
            FSignatureView = null;
            
            base.Destroy();
        }
        
        /// <summary>
        /// Clears the base flag first, then the part and the package, leaving the origin part and
        /// the view in place.
        /// </summary>
        public override void  Reset()
        {
            base.Reset();
            
            FPackage = null;
            FSignaturePart = null;
        }
        
        public TElOfficePackage Package
        {
            get { return FPackage; }
        }
        
        public TElOfficePackagePart SignaturePart
        {
            get { return FSignaturePart; }
        }
        
        public new class MetaClass : TElOfficeCustomSignatureHandler.MetaClass
        {
            internal new static readonly MetaClass fInstance;
            
            public MetaClass() : base()
            {
            }
            
            public new static MetaClass Instance
            {
                get { return fInstance; }
            }
            
            public override Type ActualType
            {
                get { return typeof(TElOfficeOpenXMLCustomSignatureHandler); }
            }
            
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new(TSBComponentBase Owner)
            {
                throw new System.Exception("abstract method");
            }

            public override object @new()
            {
                throw new System.Exception("abstract method");
            }
        }
        
        public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
        
        protected internal TElOfficeOpenXMLCustomSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
        }

        protected internal TElOfficeOpenXMLCustomSignatureHandler() : base()
        {
        }
    }
    
    /// <summary>
    /// Concrete Open XML handler for a signature that no specialised handler covers; it only adds a
    /// name and factories.
    /// </summary>
    [ToolboxItem(false)]
    public class TElOfficeOpenXMLUnsupportedSignatureHandler : TElOfficeOpenXMLCustomSignatureHandler
    {
        /// <summary>
        /// Returns a new owner-less object of this class, used where a handler of the same kind is
        /// needed without a descriptor.
        /// </summary>
        protected internal override TElOfficeCustomSecurityHandler NewInstance()
        {
            return new TElOfficeOpenXMLUnsupportedSignatureHandler();
        }
        
        public override string GetName()
        {
            return "Unsupported Open XML Signature Handler";
        }
        
        public new class MetaClass : TElOfficeOpenXMLCustomSignatureHandler.MetaClass
        {
            internal new static readonly MetaClass fInstance;
            
            public MetaClass() : base()
            {
            }
            
            public new static MetaClass Instance
            {
                get { return fInstance; }
            }
            
            public override Type ActualType
            {
                get { return typeof(TElOfficeOpenXMLUnsupportedSignatureHandler); }
            }
            
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            /// <summary>
            /// Concrete, so both overloads construct a handler instead of throwing like the
            /// abstract parent.
            /// </summary>
            public override object @new(TSBComponentBase Owner)
            {
                return new TElOfficeOpenXMLUnsupportedSignatureHandler(Owner);
            }

            public override object @new()
            {
                return new TElOfficeOpenXMLUnsupportedSignatureHandler();
            }
        }
        
        public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
        
        public TElOfficeOpenXMLUnsupportedSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
        }

        public TElOfficeOpenXMLUnsupportedSignatureHandler() : base()
        {
        }
    }
    
    /// <summary>
    /// Concrete Open XML handler for a signature that was found but could not be processed, with
    /// the reason in FErrorMessage.
    /// </summary>
    [ToolboxItem(false)]
    public class TElOfficeOpenXMLInvalidSignatureHandler : TElOfficeOpenXMLCustomSignatureHandler
    {
        /// <summary>
        /// LoadFromPart calls the virtual Reset, which empties this field, so an error text set
        /// before loading is lost and must be written afterwards.
        /// </summary>
        internal String FErrorMessage;
        
        protected internal override TElOfficeCustomSecurityHandler NewInstance()
        {
            return new TElOfficeOpenXMLInvalidSignatureHandler();
        }
        
        public override void  Destroy()
        {
            // Releases the message first, then lets the base drop the package, parts and view.
            SBUtils.__Global.ReleaseString(ref FErrorMessage);
            
            base.Destroy();
        }
        
        public override void  Reset()
        {
            base.Reset();
            
            // Runs after the base has cleared the part, package and flag, so the error text is
            // always reset together with the location.
            FErrorMessage = "";
        }
        
        public override string GetName()
        {
            return "Invalid Open XML Signature Handler";
        }
        
        public string ErrorMessage
        {
            get { return FErrorMessage; }
        }
        
        public new class MetaClass : TElOfficeOpenXMLCustomSignatureHandler.MetaClass
        {
            internal new static readonly MetaClass fInstance;
            
            public MetaClass() : base()
            {
            }
            
            public new static MetaClass Instance
            {
                get { return fInstance; }
            }
            
            public override Type ActualType
            {
                get { return typeof(TElOfficeOpenXMLInvalidSignatureHandler); }
            }
            
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new(TSBComponentBase Owner)
            {
                return new TElOfficeOpenXMLInvalidSignatureHandler(Owner);
            }

            public override object @new()
            {
                return new TElOfficeOpenXMLInvalidSignatureHandler();
            }
        }
        
        public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
        
        public TElOfficeOpenXMLInvalidSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
        }

        public TElOfficeOpenXMLInvalidSignatureHandler() : base()
        {
        }
    }
    
    /// <summary>
    /// Common base for signatures held as XML inside an OpenOffice package. It records the
    /// signature element, the element's owner document, the package and the signature's path.
    /// </summary>
    [ToolboxItem (false)]
    public abstract class TElOpenOfficeCustomSignatureHandler : TElOfficeCustomSignatureHandler
    {
        protected internal TElOpenOfficePackage FPackage;
        
        /// <summary>
        /// Reset sets this to an empty string rather than null, so a reset handler reports an empty
        /// path.
        /// </summary>
        protected internal String FSignaturePath;
        
        protected internal TElXMLDOMDocument FXMLDocument;
        
        protected internal TElXMLDOMElement FXMLElement;
        
        /// <summary>
        /// True when this handler is responsible for freeing FXMLDocument. LoadFromXML sets it to
        /// false because the document there belongs to the element passed in.
        /// </summary>
        protected internal bool FOwnXMLDocument;
        
        /// <summary>
        /// Reset runs first and may free a document this handler owned earlier; only then are the
        /// new element and its owner document recorded.
        /// </summary>
        protected internal virtual void  LoadFromXML(TElXMLDOMElement AElement, TElOpenOfficePackage APackage, System.String ASignaturePath)
        {
            Reset();
            
            FXMLElement = AElement;
            // A null element is accepted: the document then stays null as Reset left it, while the
            // package and path are still stored and the flag is still set.
            if (AElement != null)
                FXMLDocument = AElement.OwnerDocument;
            
            FPackage = APackage;
            FSignaturePath = ASignaturePath;
            FOwnXMLDocument = false;
            
            FCalculated = true;
        }
        
        public override void  Destroy()
        {
            // An owned document is freed, and a borrowed one is only dereferenced so that its real
            // owner keeps it intact.
            if (FOwnXMLDocument)
            {
                // A ref argument must have exactly the parameter's type, so the document goes
                // through an object variable, is passed by reference, and whatever the helper
                // leaves there is cast back.
                object tmpDocument = FXMLDocument;
                SBUtils.__Global.FreeAndNil(ref tmpDocument);
                FXMLDocument = (TElXMLDOMDocument) tmpDocument;
            }
            else
                FXMLDocument = null;
            // Released only after the document step, followed by dropping the package and element
            // references.
            SBUtils.__Global.ReleaseString(ref FSignaturePath);
            
            FPackage = null;
            FXMLElement = null;
            
            base.Destroy();
        }
        
        /// <summary>
        /// Order matters: the ownership flag is read before it is cleared, so an owned document is
        /// freed once here, and a second Reset finds the flag false and just nulls the field.
        /// </summary>
        public override void  Reset()
        {
            base.Reset();
            
            FPackage = null;
            FSignaturePath = "";
            FXMLElement = null;
            if (FOwnXMLDocument)
            {
                object tmpDocument = FXMLDocument;
                SBUtils.__Global.FreeAndNil(ref tmpDocument);
                FXMLDocument = (TElXMLDOMDocument) tmpDocument;
            }
            else
                FXMLDocument = null;
            // Cleared last, after the document has been handled, so the next Load starts with a
            // borrowed document.
            FOwnXMLDocument = false;
        }
        
        public TElOpenOfficePackage Package
        {
            get { return FPackage; }
        }
        
        public TElXMLDOMElement XMLElement
        {
            get { return FXMLElement; }
        }
        
        public String SignaturePath
        {
            get { return FSignaturePath; }
        }
        
        public new class MetaClass : TElOfficeCustomSignatureHandler.MetaClass
        {
            internal new static readonly MetaClass fInstance;
            
            public MetaClass() : base()
            {
            }
            
            public new static MetaClass Instance
            {
                get { return fInstance; }
            }
            
            public override Type ActualType
            {
                get { return typeof(TElOpenOfficeCustomSignatureHandler); }
            }
            
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new(TSBComponentBase Owner)
            {
                throw new System.Exception("abstract method");
            }

            public override object @new()
            {
                throw new System.Exception("abstract method");
            }
        }
        
        public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        protected internal TElOpenOfficeCustomSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
        }

        protected internal TElOpenOfficeCustomSignatureHandler() : base()
        {
        }
    }
    
    /// <summary>
    /// Concrete OpenOffice handler for a signature that no specialised handler covers; it only adds
    /// a name and factories.
    /// </summary>
    [ToolboxItem (false)]
    public class TElOpenOfficeUnsupportedSignatureHandler : TElOpenOfficeCustomSignatureHandler
    {
        protected internal override TElOfficeCustomSecurityHandler NewInstance()
        {
            return new TElOpenOfficeUnsupportedSignatureHandler();
        }
        
        public override string GetName()
        {
            return "Unsupported Open Office Signature Handler";
        }
        
        public new class MetaClass : TElOpenOfficeCustomSignatureHandler.MetaClass
        {
            internal new static readonly MetaClass fInstance;
            
            public MetaClass() : base()
            {
            }
            
            public new static MetaClass Instance
            {
                get { return fInstance; }
            }
            
            public override Type ActualType
            {
                get { return typeof(TElOpenOfficeUnsupportedSignatureHandler); }
            }
            
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            /// <summary>
            /// Concrete, so both overloads build a handler, unlike the abstract parent's throwing
            /// factories.
            /// </summary>
            public override object @new(TSBComponentBase Owner)
            {
                return new TElOpenOfficeUnsupportedSignatureHandler(Owner);
            }

            public override object @new()
            {
                return new TElOpenOfficeUnsupportedSignatureHandler();
            }
        }
        
        public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
        
        public TElOpenOfficeUnsupportedSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
        }

        public TElOpenOfficeUnsupportedSignatureHandler() : base()
        {
        }
    }
    
    /// <summary>
    /// Concrete OpenOffice handler for a signature that was found but could not be processed, with
    /// the reason kept in FErrorMessage.
    /// </summary>
    [ToolboxItem (false)]
    public class TElOpenOfficeInvalidSignatureHandler : TElOpenOfficeCustomSignatureHandler
    {
        /// <summary>
        /// LoadFromXML calls the virtual Reset, which empties this field, so any error text has to
        /// be set after loading.
        /// </summary>
        internal String FErrorMessage;
        
        protected internal override TElOfficeCustomSecurityHandler NewInstance()
        {
            return new TElOpenOfficeInvalidSignatureHandler();
        }
        
        public override void  Destroy()
        {
            // Released before the base frees or drops the XML document and clears the path.
            SBUtils.__Global.ReleaseString(ref FErrorMessage);
            
            base.Destroy();
        }
        
        public override void  Reset()
        {
            base.Reset();
            
            // Runs after the base has freed any owned document and cleared the element, package
            // and path, so the message is reset together with them.
            FErrorMessage = "";
        }
        
        public override string GetName()
        {
            return "Invalid Open Office Signature Handler";
        }
        
        public string ErrorMessage
        {
            get { return FErrorMessage; }
        }
        
        public new class MetaClass : TElOpenOfficeCustomSignatureHandler.MetaClass
        {
            internal new static readonly MetaClass fInstance;
            
            public MetaClass() : base()
            {
            }
            
            public new static MetaClass Instance
            {
                get { return fInstance; }
            }
            
            public override Type ActualType
            {
                get { return typeof(TElOpenOfficeInvalidSignatureHandler); }
            }
            
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            /// <summary>
            /// Both overloads return a new handler of this class, with or without an owner
            /// component.
            /// </summary>
            public override object @new(TSBComponentBase Owner)
            {
                return new TElOpenOfficeInvalidSignatureHandler(Owner);
            }

            public override object @new()
            {
                return new TElOpenOfficeInvalidSignatureHandler();
            }
        }
        
        public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public TElOpenOfficeInvalidSignatureHandler(TSBComponentBase Owner) : base(Owner)
        {
        }

        public TElOpenOfficeInvalidSignatureHandler() : base()
        {
        }
    }
}
#pragma warning restore 1591 // xmldoc warnings
