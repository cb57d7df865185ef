/*
 * Wraps a SOAP message held in an XML DOM as a tree of view objects: an envelope that owns at most
 * one header and one body, the header listing header-block wrappers and the body listing entry
 * wrappers. Loading runs top-down: each LoadFromXML first calls Clear, checks the element and
 * stores it, then the envelope looks for Header and Body children in its own namespace, and each
 * of those wraps every element child it has. The wrappers read and write attributes directly on
 * the underlying DOM elements, and none of them can serialize itself, because every SaveToXML here
 * throws. To build a new message, create an envelope on an empty document and then call
 * CreateHeader and CreateBody, which add DOM elements as they go.
 */
using System;
using SBXMLDefs;
using SBXMLCore;
using SBUtils;
using SBStrUtils;

namespace SBXMLSOAPCore
{
    //===========
    // Exceptions
    //===========

    public class EElXMLSOAPSecurityError : EElXMLSOAPError
    {
        /// <summary>
        /// Every overload only forwards its arguments to the matching EElXMLSOAPError constructor,
        /// so callers can catch security failures separately while keeping the same error codes and
        /// message formatting.
        /// </summary>
        public EElXMLSOAPSecurityError(string AMessage)
            : base(AMessage) {}
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessage)
            : base(AErrorCode, AMessage) {}
        public EElXMLSOAPSecurityError(int AErrorCode, int ASupplErrorCode, string AMessage)
            : base(AErrorCode, ASupplErrorCode, AMessage) {}
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessage, Exception InnerException)
            : base(AErrorCode, AMessage, InnerException) { }
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
            : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) { }

        public EElXMLSOAPSecurityError(int AErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, AMessageFormat, Param1) { }
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessageFormat, int Param1)
            : base(AErrorCode, AMessageFormat, Param1) { }
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }
        public EElXMLSOAPSecurityError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) { }

        public EElXMLSOAPSecurityError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
        public EElXMLSOAPSecurityError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
        public EElXMLSOAPSecurityError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
        public EElXMLSOAPSecurityError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
        public EElXMLSOAPSecurityError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
    }

    //====================
    // Generic SOAP base
    //====================

    public abstract class TElXMLSOAPElement : TElXMLCustomElement
    {
        /// <summary>
        /// Local name of the wrapped element; it is used both to create the DOM element and to
        /// check a loaded element's name.
        /// </summary>
        protected internal string FName;
        /// <summary>
        /// SOAP namespace for this element; the constructors fill it from the version when the
        /// caller passes null or empty.
        /// </summary>
        protected internal string FNamespaceURI;
        /// <summary>
        /// SOAP version used to pick the default namespace; Envelope.LoadFromXML passes it on to
        /// the Header and Body it creates.
        /// </summary>
        protected internal short FVersion;

        public class MetaClass
        {
            /// <summary>
            /// One shared instance per MetaClass type, returned through Instance and by
            /// GetMetaClass.
            /// </summary>
            internal static readonly MetaClass fInstance = new MetaClass();

            public static MetaClass Instance { get { return fInstance; } }

            /// <summary>
            /// Subclass MetaClasses override this so callers can find out which wrapper type the
            /// factory builds.
            /// </summary>
            public virtual Type ActualType { get { return typeof(TElXMLSOAPElement); } }

            public object @new(short AVersion, string ANamespaceURI) { throw new Exception("abstract method"); }
            public virtual object @new(short AVersion, string ANamespaceURI, string AName) { throw new Exception("abstract method"); }
            public object @new(TElXMLDOMElement ParentElement, short AVersion, string ANamespaceURI) { throw new Exception("abstract method"); }
            public virtual object @new(TElXMLDOMElement ParentElement, TElXMLDOMElement BeforeChild, short AVersion, string ANamespaceURI, string AName) { throw new Exception("abstract method"); }
        }

        public TElXMLSOAPElement(short AVersion, string ANamespaceURI) : this(AVersion, "", "") { }

        public TElXMLSOAPElement(short AVersion, string ANamespaceURI, string AName)
        {
            // Version and name are stored before the namespace is resolved, because the default
            // namespace is derived from FVersion.
            FVersion = AVersion;
            FName = AName;
            if ((ANamespaceURI == null) || (ANamespaceURI.Length == 0))
                FNamespaceURI = __Global.GetSOAPNamespaceURI(FVersion);
            else
                FNamespaceURI = ANamespaceURI;
        }

        public TElXMLSOAPElement(TElXMLDOMElement ParentElement, short AVersion, string ANamespaceURI)
        {
            throw new EElXMLSOAPError(729093, "This operation is not supported");
        }

        /// <summary>
        /// Creates a new DOM element in the parent's owner document and attaches it. With a null
        /// BeforeChild it is appended as the last child; otherwise it is inserted before that
        /// sibling.
        /// </summary>
        public TElXMLSOAPElement(TElXMLDOMElement ParentElement, TElXMLDOMElement BeforeChild, short AVersion, string ANamespaceURI, string AName)
        {
            if (ParentElement == null)
                throw new EElXMLSOAPError(725003, "No XML element available.");
            FVersion = AVersion;
            FName = AName;
            if ((ANamespaceURI == null) || (ANamespaceURI.Length == 0))
                FNamespaceURI = __Global.GetSOAPNamespaceURI(FVersion);
            else
                FNamespaceURI = ANamespaceURI;
            // The element is created with the resolved namespace, so a null or empty ANamespaceURI
            // still gives a namespaced element for the version's default SOAP namespace.
            FXMLElement = ParentElement.OwnerDocument.CreateElementNS(FNamespaceURI, FName);
            if (BeforeChild == null)
                ParentElement.AppendChild(FXMLElement);
            else
                ParentElement.InsertBefore(FXMLElement, BeforeChild);
        }

        /// <summary>
        /// Releases the two strings before handing control to the base destructor.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FName);
            SBUtils.__Global.ReleaseString(ref FNamespaceURI);
            base.Destroy();
        }

        /// <summary>
        /// Clear runs before validation, so a failed load still leaves the wrapper emptied. A load
        /// succeeds only when the element's local name and namespace both match this wrapper's
        /// exactly; for example, a "Body" element given to a Header wrapper raises 725009.
        /// </summary>
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
                throw new EElXMLSOAPError(725003, "No XML element available.");
            if ((Element.LocalName != FName) || (Element.NamespaceURI != FNamespaceURI))
                throw new EElXMLSOAPError(725009, "Invalid XML element.");
            // The wrapper keeps a reference to the live DOM element rather than a copy, so later
            // attribute reads see the document as it is at that time.
            FXMLElement = Element;
        }

        /// <summary>
        /// Serialization is refused; changes reach the XML only through the DOM element the wrapper
        /// points at.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            throw new EElXMLSOAPError(729093, "This operation is not supported");
        }

        public short SOAPVersion { get { return FVersion; } }
        public string NamespaceURI { get { return FNamespaceURI; }}

        /// <summary>
        /// Subclasses override this to return their own MetaClass singleton.
        /// </summary>
        public virtual MetaClass GetMetaClass() { return MetaClass.Instance; }
    }


    //===========
    // TElXMLSOAPHeaderBlock
    //===========

    public class TElXMLSOAPHeaderBlock : TElXMLCustomElement
    {
	    /// <summary>
	    /// Namespace in which the SOAP attributes (actor, role, mustUnderstand, relay,
	    /// encodingStyle) are looked up on the block element; the owning header passes its own
	    /// namespace.
	    /// </summary>
	    private string FSOAPNamespaceURI;

	    /// <summary>
	    /// Every getter and setter below needs a loaded element and raises 729104 otherwise; each
	    /// one then reads or writes one namespaced attribute on the live DOM element.
	    /// </summary>
	    private string GetActor()
	    {
		    if (this.FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    return this.FXMLElement.GetAttributeNS(this.FSOAPNamespaceURI, "actor");

	    }

	    private string GetEncodingStyle()
	    {
		    if (this.FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    return this.FXMLElement.GetAttributeNS(this.FSOAPNamespaceURI, "encodingStyle");
	    }

	    private string GetMustUnderstand()
	    {
		    if (this.FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    return this.FXMLElement.GetAttributeNS(this.FSOAPNamespaceURI, "mustUnderstand");
	    }

	    private string GetRelay()
	    {
		    if (this.FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    return this.FXMLElement.GetAttributeNS(this.FSOAPNamespaceURI, "relay");
	    }

	    private string GetRole()
	    {
		    if (this.FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    return this.FXMLElement.GetAttributeNS(this.FSOAPNamespaceURI, "role");
	    }

	    /// <summary>
	    /// Setters change the underlying document immediately; no separate save step is needed.
	    /// </summary>
	    private void SetActor(string Value)
	    {
		    if (this.FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    this.FXMLElement.SetAttributeNS(this.FSOAPNamespaceURI, "actor", Value);

	    }

	    private void SetEncodingStyle(string Value)
	    {
		    if (this.FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");

		    this.FXMLElement.SetAttributeNS(this.FSOAPNamespaceURI, "encodingStyle", Value);
	    }

	    private void SetMustUnderstand(string Value)
	    {
		    if (this.FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    this.FXMLElement.SetAttributeNS(this.FSOAPNamespaceURI, "mustUnderstand", Value);
	    }

	    private void SetRelay(string Value)
	    {
		    if (this.FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    this.FXMLElement.SetAttributeNS(this.FSOAPNamespaceURI, "relay", Value);
	    }

	    private void SetRole(string Value)
	    {
		    if (this.FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    this.FXMLElement.SetAttributeNS(this.FSOAPNamespaceURI, "role", Value);
	    }

	    /// <summary>
	    /// The block starts unloaded; LoadFromXML must run before any attribute property is used.
	    /// </summary>
	    public TElXMLSOAPHeaderBlock(string ASOAPNamespaceURI) : base()
	    {
		    this.FSOAPNamespaceURI = ASOAPNamespaceURI;
	    }

	    public override void Destroy()
	    {
		    SBUtils.__Global.ReleaseString(ref this.FSOAPNamespaceURI);
		    base.Destroy();
	    }

	    /// <summary>
	    /// Unlike the SOAP element base class, this accepts any non-null element whatever its name
	    /// or namespace, because header blocks are arbitrary application elements.
	    /// </summary>
	    public override void LoadFromXML(TElXMLDOMElement Element)
	    {
		    this.Clear();
		    if (Element == null)
			    throw new EElXMLSOAPError(725003, "No XML element available.");
		    this.FXMLElement = Element;
	    }

	    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document,
		    TElXMLCustomFormatter Formatter)
	    {
		    throw new EElXMLSOAPError(729093, "This operation is not supported");
	    }

	    /// <summary>
	    /// Actor and Role are separate attribute names and each property touches only its own one.
	    /// </summary>
	    public string Actor
	    {
            get { return GetActor(); }
            set { SetActor(value); }
	    }

	    public string EncodingStyle
	    {
            get { return GetEncodingStyle(); }
            set { SetEncodingStyle(value); }
	    }

	    public string Role
	    {
            get { return GetRole(); }
            set { SetRole(value); }
	    }

	    /// <summary>
	    /// Exposed as raw attribute text; no conversion to a boolean takes place.
	    /// </summary>
	    public string MustUnderstand
	    {
            get { return GetMustUnderstand(); }
            set { SetMustUnderstand(value); }
	    }

	    public string Relay
	    {
            get { return GetRelay(); }
            set { SetRelay(value); }
	    }

	    public string SOAPNamespaceURI
	    {
          get { return FSOAPNamespaceURI; }
	    }
    }

    //===========
    // TElXMLSOAPHeader
    //===========

    public class TElXMLSOAPHeader :  TElXMLSOAPElement
    {
	    /// <summary>
	    /// Owned header-block wrappers, in document order; they are freed by ClearBlocks.
	    /// </summary>
	    private ArrayList FBlocks;

	    /// <summary>
	    /// Frees every block and then empties the list. With an empty list, stop is -1, so the
	    /// do-while body is skipped entirely.
	    /// </summary>
	    private void ClearBlocks()
	    {
		    int i = 0;
            int stop = FBlocks.Count - 1;
            if (i <= stop)
                do
                {
                    ((TSBDisposableBase)(FBlocks[i])).Free();
                    FBlocks[i] = null;
                    i++;
                } while (i != stop + 1);
            FBlocks.Clear();
	    }



	    /// <summary>
	    /// Valid indexes run from 0 to BlockCount-1; for example, with 3 blocks, index 3 raises
	    /// 724995 with "3" formatted into the message.
	    /// </summary>
	    private TElXMLSOAPHeaderBlock GetBlock(int Index)
	    {
		    if ((Index >= 0) && (Index < FBlocks.Count))
			    return (TElXMLSOAPHeaderBlock)(FBlocks[Index]);
		    else
			    throw new EElXMLSOAPError(724995, "Index out of bounds ({0}).",  Index);
	    }

	    private int GetBlockCount()
	    {
		    return FBlocks.Count;
	    }

        /// <summary>
        /// Factory for header wrappers; the overloads without a name default it to "Header".
        /// </summary>
        public new class MetaClass : TElXMLSOAPElement.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();

            public static MetaClass Instance { get { return fInstance; } }

            public override Type ActualType { get { return typeof(TElXMLSOAPHeader); } }

            new public object @new(short AVersion, string ANamespaceURI) { return new TElXMLSOAPHeader(AVersion, ANamespaceURI); }
            public override object @new(short AVersion, string ANamespaceURI, string AName) { return new TElXMLSOAPHeader(AVersion, ANamespaceURI, AName); }
            new public object @new(TElXMLDOMElement ParentElement, short AVersion, string ANamespaceURI) { return new TElXMLSOAPHeader(ParentElement, AVersion, ANamespaceURI); }
            public override object @new(TElXMLDOMElement ParentElement, TElXMLDOMElement BeforeChild, short AVersion, string ANamespaceURI, string AName) { return new TElXMLSOAPHeader(ParentElement, BeforeChild, AVersion, ANamespaceURI, AName); }
        }

	    /// <summary>
	    /// The default local name is "Header", which LoadFromXML then requires the loaded element
	    /// to have.
	    /// </summary>
	    public TElXMLSOAPHeader(short AVersion, string ANamespaceURI) : this(AVersion, ANamespaceURI, "Header") { }

	    public TElXMLSOAPHeader(short AVersion, string ANamespaceURI, string AName)
            : base(AVersion, ANamespaceURI, AName)
	    {
		    FBlocks = new ArrayList();
	    }

        public TElXMLSOAPHeader(TElXMLDOMElement ParentElement, short AVersion, string ANamespaceURI)
            : this(ParentElement, null, AVersion, ANamespaceURI, "Header")
	    { }

	    /// <summary>
	    /// The element is created and attached by the base constructor before the block list
	    /// exists, so the header starts with no blocks.
	    /// </summary>
	    public TElXMLSOAPHeader(TElXMLDOMElement ParentElement,
		    TElXMLDOMElement BeforeChild, short AVersion, string ANamespaceURI, string AName)
            : base(ParentElement, BeforeChild, AVersion, ANamespaceURI, AName)
	    {
		    FBlocks = new ArrayList();
	    }

	    /// <summary>
	    /// Clear frees the blocks while the list still exists; only after that is the list itself
	    /// freed.
	    /// </summary>
	    public override void Destroy()
	    {
		    this.Clear();
		    object tmpFBlocks = this.FBlocks;
		    SBUtils.__Global.FreeAndNil(ref tmpFBlocks);
		    this.FBlocks = (ArrayList)tmpFBlocks;
		    base.Destroy();
	    }


	    /// <summary>
	    /// Base state is reset first and the owned block wrappers are freed after it. Base
	    /// LoadFromXML calls this virtual Clear, so reloading never leaks old blocks.
	    /// </summary>
	    public override void Clear()
	    {
		    TElXMLSOAPHeader _xself = this;
		    base.Clear();
		    _xself.ClearBlocks();
	    }


	    /// <summary>
	    /// Discards the current blocks and rebuilds one wrapper for each element child, in document
	    /// order. Text, comment and other non-element children are skipped. Blocks are cleared
	    /// before the loaded check, so a call on an unloaded header still empties the list before
	    /// it throws 729103.
	    /// </summary>
	    public void ReloadBlocks()
	    {
		    TElXMLSOAPHeader _xself = this;
		    _xself.ClearBlocks();
		    if (FXMLElement == null)
			    throw new EElXMLSOAPError(729103, "Header element is not loaded");

		    TElXMLDOMNode Node = FXMLElement.FirstChild;
		    for (;;)
		    {
			    if (Node == null)
				    break;
			    // Only element nodes become blocks; the cast yields null only if an element-typed
			    // node is not a TElXMLDOMElement, and then the block load raises 725003.
			    if (Node.NodeType == SBXMLCore.__Global.ntElement)
				    _xself.LoadBlockFromXML((Node is TElXMLDOMElement ? (TElXMLDOMElement)Node : null));

			    Node = Node.NextSibling;
		    }
	    }

	    /// <summary>
	    /// The base load checks the name and namespace and stores the element; only after that can
	    /// the children be walked.
	    /// </summary>
	    public override void LoadFromXML(TElXMLDOMElement Element)
	    {
		    TElXMLSOAPHeader _xself = this;
		    base.LoadFromXML(Element);
		    _xself.ReloadBlocks();
	    }

	    /// <summary>
	    /// The new block takes the header's namespace for its attribute lookups. If loading fails,
	    /// the block is freed and the error is rethrown; blocks already added remain in the list.
	    /// </summary>
	    public TElXMLSOAPHeaderBlock LoadBlockFromXML(TElXMLDOMElement Element)
	    {
		    // This is public, so calling it directly appends a wrapper without checking that the
		    // element is really a child of this header.
		    TElXMLSOAPHeaderBlock Result = new TElXMLSOAPHeaderBlock(FNamespaceURI);
		    try
		    {
			    Result.LoadFromXML(Element);
			    FBlocks.Add(Result);
		    }
		    catch (Exception)
		    {
			    object tmpResult = Result;
			    SBUtils.__Global.FreeAndNil(ref tmpResult);
			    Result = (TElXMLSOAPHeaderBlock)tmpResult;
			    throw;
		    }
		    return Result;
	    }

	    public int BlockCount
	    {
            get { return GetBlockCount(); }
	    }

	    /// <summary>
	    /// IndexerName makes the indexer appear as "Blocks" to other .NET languages instead of the
	    /// default "Item".
	    /// </summary>
	    [System.Runtime.CompilerServices.IndexerName("Blocks")]
	    public TElXMLSOAPHeaderBlock this[int Index]
	    {
            get { return GetBlock(Index); }
	    }

        public override TElXMLSOAPElement.MetaClass GetMetaClass() { return TElXMLSOAPHeader.MetaClass.Instance; }
    }

    //===========
    // TElXMLSOAPBodyEntry
    //===========

    public class TElXMLSOAPBodyEntry : TElXMLCustomElement
    {
	    /// <summary>
	    /// Namespace used for the encodingStyle attribute; the owning body passes its own SOAP
	    /// namespace.
	    /// </summary>
	    private string FNamespaceURI;

	    /// <summary>
	    /// Needs a loaded element and raises 729104 otherwise; reads the namespaced encodingStyle
	    /// attribute from the live element.
	    /// </summary>
	    private string GetEncodingStyle()
	    {
		    if (FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    return FXMLElement.GetAttributeNS(FNamespaceURI, "encodingStyle");
	    }

	    /// <summary>
	    /// Writes straight into the DOM element; there is no separate save step.
	    /// </summary>
	    private void SetEncodingStyle(string Value)
	    {
		    if (FXMLElement == null)
			    throw new EElXMLSOAPError(729104, "Header block is not loaded");
		    FXMLElement.SetAttributeNS(FNamespaceURI, "encodingStyle", Value);
	    }

	    public TElXMLSOAPBodyEntry(string ANamespaceURI) : base()
	    {
		    FNamespaceURI = ANamespaceURI;
	    }

	    public override void Destroy()
	    {
		    SBUtils.__Global.ReleaseString(ref FNamespaceURI);
		    base.Destroy();
	    }

	    /// <summary>
	    /// Accepts any non-null element, because body entries are application-defined payload
	    /// elements.
	    /// </summary>
	    public override void LoadFromXML(TElXMLDOMElement Element)
	    {
		    Clear();
		    if (Element == null)
			    throw new EElXMLSOAPError(725003, "No XML element available.");
		    FXMLElement = Element;
	    }

	    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document,
		    TElXMLCustomFormatter Formatter)
	    {
		    throw new EElXMLSOAPError(729093, "This operation is not supported");
	    }

	    public string EncodingStyle
	    {
            get { return GetEncodingStyle(); }
            set { SetEncodingStyle(value); }
	    }

	    public string NamespaceURI
	    {
          get { return FNamespaceURI; }
	    }
    }

    //===========
    // TElXMLSOAPBody
    //===========

    public class TElXMLSOAPBody : TElXMLSOAPElement
    {
        /// <summary>
        /// Owned entry wrappers in document order; they are freed by ClearEntries.
        /// </summary>
        private ArrayList FEntries;

        /// <summary>
        /// Same pattern as the header's block cleanup: free each entry, null the slot, then empty
        /// the list. An empty list skips the loop, because stop is -1.
        /// </summary>
        private void ClearEntries()
        {
            int i = 0;
            int stop = FEntries.Count - 1;
            if (i <= stop)
                do
                {
                    ((TSBDisposableBase)FEntries[i]).Free();
                    FEntries[i] = null;
                    i++;
                } while (i != stop + 1);
            FEntries.Clear();
        }

	    /// <summary>
	    /// Valid indexes run from 0 to EntryCount-1; anything else raises 724995 with the index in
	    /// the message.
	    /// </summary>
	    private TElXMLSOAPBodyEntry GetEntry(int Index)
	    {
		    if ((Index >= 0) && (Index < FEntries.Count))
			    return (TElXMLSOAPBodyEntry)(FEntries[Index]);
		    else
			    throw new EElXMLSOAPError(724995, "Index out of bounds ({0}).",  Index);
	    }

	    private int GetEntryCount()
	    {
		    return FEntries.Count;
	    }

        public new class MetaClass : TElXMLSOAPElement.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();

            public static MetaClass Instance { get { return fInstance; } }

            public override Type ActualType { get { return typeof(TElXMLSOAPBody); } }

            new public object @new(short AVersion, string ANamespaceURI) { return new TElXMLSOAPBody(AVersion, ANamespaceURI); }
            public override object @new(short AVersion, string ANamespaceURI, string AName) { return new TElXMLSOAPBody(AVersion, ANamespaceURI, AName); }
            new public object @new(TElXMLDOMElement ParentElement, short AVersion, string ANamespaceURI) { return new TElXMLSOAPBody(ParentElement, AVersion, ANamespaceURI); }
            public override object @new(TElXMLDOMElement ParentElement, TElXMLDOMElement BeforeChild, short AVersion, string ANamespaceURI, string AName) { return new TElXMLSOAPBody(ParentElement, BeforeChild, AVersion, ANamespaceURI, AName); }
        }

        /// <summary>
        /// The default local name is "Body", which LoadFromXML then requires.
        /// </summary>
        public TElXMLSOAPBody(short AVersion, string ANamespaceURI) : this(AVersion, ANamespaceURI, "Body") {}

	    public TElXMLSOAPBody(short AVersion, string ANamespaceURI, string AName) :
            base(AVersion, ANamespaceURI, AName)
	    {
		    FEntries = new ArrayList();
	    }

        public TElXMLSOAPBody(TElXMLDOMElement ParentElement, short AVersion, string ANamespaceURI) :
            this(ParentElement, null, AVersion, ANamespaceURI, "Body")
	    {
	    }

        public TElXMLSOAPBody(TElXMLDOMElement ParentElement, TElXMLDOMElement BeforeChild,
                            short AVersion, string ANamespaceURI, string AName) :
            base(ParentElement, BeforeChild, AVersion, ANamespaceURI, AName)
	    {
		    FEntries = new ArrayList();
	    }

	    /// <summary>
	    /// Entries are freed through Clear before the list that holds them is released.
	    /// </summary>
	    public override void Destroy()
	    {
		    Clear();
		    object tmpFEntries = FEntries;
		    SBUtils.__Global.FreeAndNil(ref tmpFEntries);
		    FEntries = (ArrayList)tmpFEntries;
		    base.Destroy();
	    }


	    /// <summary>
	    /// Base LoadFromXML calls this, so each reload starts from an empty entry list.
	    /// </summary>
	    public override void Clear()
	    {
		    TElXMLSOAPBody _xself = this;
		    base.Clear();
		    _xself.ClearEntries();
	    }

	    /// <summary>
	    /// Builds one entry wrapper for each element child in document order and skips non-element
	    /// nodes. Entries are cleared before the loaded check, so an unloaded body is still emptied
	    /// before 729102 is raised.
	    /// </summary>
	    public void ReloadEntries()
	    {
		    TElXMLSOAPBody _xself = this;
		    _xself.ClearEntries();
		    if (FXMLElement == null)
			    throw new EElXMLSOAPError(729102, "Body element is not loaded");

		    TElXMLDOMNode Node = FXMLElement.FirstChild;
		    for (;;)
		    {
			    if (Node == null)
				    break;
			    if (Node.NodeType == SBXMLCore.__Global.ntElement)
			    {
				    // Each entry shares the body's namespace for its encodingStyle lookups.
				    TElXMLSOAPBodyEntry Element = new TElXMLSOAPBodyEntry(FNamespaceURI);
				    try
				    {
					    Element.LoadFromXML(Node is TElXMLDOMElement ? (TElXMLDOMElement) Node : null);
					    FEntries.Add(Element);
				    }
				    catch(Exception)
				    {
					    // A failed entry load frees only that wrapper before rethrowing; earlier
					    // entries stay in the list.
					    object tmpElement = Element;
					    SBUtils.__Global.FreeAndNil(ref tmpElement);
					    Element = (TElXMLSOAPBodyEntry)tmpElement;
					    throw;
				    }
			    }

			    Node = Node.NextSibling;
		    }
	    }

	    /// <summary>
	    /// The element is validated and stored by the base first, then its children are wrapped.
	    /// </summary>
	    public override void LoadFromXML(TElXMLDOMElement Element)
	    {
		    TElXMLSOAPBody _xself = this;
		    base.LoadFromXML(Element);
		    _xself.ReloadEntries();
	    }

	    public int EntryCount
	    {
            get { return GetEntryCount(); }
	    }

	    [System.Runtime.CompilerServices.IndexerName("Entries")]
	    public TElXMLSOAPBodyEntry this[int Index]
	    {
            get { return GetEntry(Index); }
	    }

        public override TElXMLSOAPElement.MetaClass GetMetaClass() { return TElXMLSOAPBody.MetaClass.Instance; }
    }

    //===========
    // TElXMLSOAPEnvelope
    //===========

    public class TElXMLSOAPEnvelope :  TElXMLSOAPElement
    {
	    /// <summary>
	    /// Owned wrappers; both are null until LoadFromXML finds the matching child or CreateHeader
	    /// or CreateBody is called.
	    /// </summary>
	    private TElXMLSOAPHeader FHeader;
	    private TElXMLSOAPBody FBody;

        /// <summary>
        /// Adds two document-based factory overloads on top of the inherited ones.
        /// </summary>
        public new class MetaClass : TElXMLSOAPElement.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();

            public static MetaClass Instance { get { return fInstance; } }

            public override Type ActualType { get { return typeof(TElXMLSOAPEnvelope); } }

            new public object @new(short AVersion, string ANamespaceURI) { return new TElXMLSOAPEnvelope(AVersion, ANamespaceURI); }
            public override object @new(short AVersion, string ANamespaceURI, string AName) { return new TElXMLSOAPEnvelope(AVersion, ANamespaceURI, AName); }
            new public object @new(TElXMLDOMElement ParentElement, short AVersion, string ANamespaceURI) { return new TElXMLSOAPEnvelope(ParentElement, AVersion, ANamespaceURI); }
            public override object @new(TElXMLDOMElement ParentElement, TElXMLDOMElement BeforeChild, short AVersion, string ANamespaceURI, string AName) { return new TElXMLSOAPEnvelope(ParentElement, BeforeChild, AVersion, ANamespaceURI, AName); }
            public object @new(TElXMLDOMDocument Document, short AVersion, string ANamespaceURI) { return new TElXMLSOAPEnvelope(Document, AVersion, ANamespaceURI); }
            public object @new(TElXMLDOMDocument Document, short AVersion, string ANamespaceURI, string AName) { return new TElXMLSOAPEnvelope(Document, AVersion, ANamespaceURI, AName); }
        }

        public TElXMLSOAPEnvelope(short AVersion, string ANamespaceURI) : this(AVersion, ANamespaceURI, "Envelope")
	    { }

	    public TElXMLSOAPEnvelope(short AVersion, string ANamespaceURI, string AName) :
            base(AVersion, ANamespaceURI, AName)
	    { }

        public TElXMLSOAPEnvelope(TElXMLDOMElement ParentElement, short AVersion, string ANamespaceURI) :
            this(ParentElement, null, AVersion, ANamespaceURI, "Envelope")
	    { }

	    public TElXMLSOAPEnvelope(TElXMLDOMElement ParentElement,
                            TElXMLDOMElement BeforeChild, short AVersion,
                            string ANamespaceURI, string AName) :
            base(ParentElement, BeforeChild, AVersion, ANamespaceURI, AName)
	    { }

        public TElXMLSOAPEnvelope(TElXMLDOMDocument Document, short AVersion, string ANamespaceURI) :
            this(Document, AVersion, ANamespaceURI, "Envelope")
	    { }

        /// <summary>
        /// Builds a new message root: the document must exist and must not have a root yet. The
        /// envelope element is created in the resolved namespace and appended as the document
        /// element.
        /// </summary>
        public TElXMLSOAPEnvelope(TElXMLDOMDocument Document, short AVersion,
                            string ANamespaceURI, string AName) :
            base(AVersion, ANamespaceURI, AName)
	    {
		    if (Document == null)
			    throw new EElXMLSOAPError(725002, "No XML document available.");
		    if (Document.DocumentElement != null)
			    throw new EElXMLSOAPError(729099, "The XML document already contains a DocumentElement");

		    FXMLElement = Document.CreateElementNS(FNamespaceURI, FName);
		    Document.AppendChild(FXMLElement);
	    }

	    /// <summary>
	    /// Clear frees the header and body wrappers before the base state is destroyed.
	    /// </summary>
	    public override void Destroy()
	    {
		    Clear();
		    base.Destroy();
	    }
        
	    /// <summary>
	    /// Frees the wrappers only; the DOM elements they pointed at stay in the document.
	    /// FreeAndNil leaves both fields null, so Header and Body return null afterwards.
	    /// </summary>
	    public override void Clear()
	    {
            base.Clear();
            object tmpFHeader = FHeader;
            SBUtils.__Global.FreeAndNil(ref tmpFHeader);
            FHeader = (TElXMLSOAPHeader)tmpFHeader;
            object tmpFBody = FBody;
            SBUtils.__Global.FreeAndNil(ref tmpFBody);
            FBody = (TElXMLSOAPBody)tmpFBody;
	    }

	    /// <summary>
	    /// Base LoadFromXML calls the overridden Clear, so any earlier Header and Body wrappers are
	    /// freed before new ones are created. Only Header and Body children in the envelope's own
	    /// namespace are picked up, and a missing one leaves its property null.
	    /// </summary>
	    public override void LoadFromXML(TElXMLDOMElement Element)
	    {
		    base.LoadFromXML(Element);
		    TElXMLDOMElement Elem = SBXMLUtils.__Global.FindChildElement(Element, "Header", FNamespaceURI, "");
		    if (Elem != null)
		    {
			    // The child wrapper gets the envelope's version and namespace, so its own name and
			    // namespace check matches what FindChildElement located.
			    FHeader = new TElXMLSOAPHeader(FVersion, FNamespaceURI);
			    FHeader.LoadFromXML(Elem);
		    }
		    Elem = SBXMLUtils.__Global.FindChildElement(Element, "Body", FNamespaceURI, "");
		    if (Elem != null)
		    {
			    FBody = new TElXMLSOAPBody(FVersion, FNamespaceURI);
			    FBody.LoadFromXML(Elem);
		    }
	    }


	    /// <summary>
	    /// Adds a Header element to the envelope's DOM element. If a Body already exists, the
	    /// header is inserted before it so that Header comes first; otherwise it is appended. A
	    /// second call raises 729101.
	    /// </summary>
	    public void CreateHeader()
	    {
		    TElXMLSOAPEnvelope _xself = this;
		    if (FHeader != null)
			    throw new EElXMLSOAPError(729101, "SOAP envelope already contain a Header element");
		    if (_xself.Body != null)
			    FHeader = new TElXMLSOAPHeader(base.XMLElement, _xself.Body.XMLElement,
                    _xself.SOAPVersion, _xself.NamespaceURI, "Header");
		    else
                FHeader = new TElXMLSOAPHeader(base.XMLElement, _xself.SOAPVersion, _xself.NamespaceURI);
	    }

	    /// <summary>
	    /// Appends a Body element as the last child of the envelope element; a second call raises
	    /// 729100. Used after CreateHeader, this yields Header followed by Body.
	    /// </summary>
	    public void CreateBody()
	    {
		    TElXMLSOAPEnvelope _xself = this;
		    if (FBody != null)
			    throw new EElXMLSOAPError(729100, "SOAP envelope already contain a Body element");

		    FBody = new TElXMLSOAPBody(base.XMLElement, _xself.SOAPVersion, _xself.NamespaceURI);
	    }

	    /// <summary>
	    /// Null until a header is loaded or created.
	    /// </summary>
	    public TElXMLSOAPHeader Header
	    {
            get { return FHeader; }
	    }

	    /// <summary>
	    /// Null until a body is loaded or created; CreateHeader checks it to decide where to
	    /// insert.
	    /// </summary>
	    public TElXMLSOAPBody Body
	    {
            get { return FBody; }
	    }

        public override TElXMLSOAPElement.MetaClass GetMetaClass() { return TElXMLSOAPEnvelope.MetaClass.Instance; }

    }
}
