/*
 * Models the revocation-reference part of an XAdES signature: references to CRLs, to OCSP
 * responses and to other revocation data, and reads and writes them as XML elements. Each element
 * class follows the same cycle: LoadFromXML clears the object, checks the element's local name
 * (case-insensitively) and namespace against FName and FNamespaceURI, then looks up child elements
 * by name; SaveToXML builds a new element in the given document. Without a formatter, children are
 * appended directly; with one, the formatter does the appending. TElXMLCompleteRevocationRefs owns
 * three lists and builds one CRLRef, OCSPRef or OtherRef object for each matching child element.
 * The schema version passed to every constructor is handed down to each child object, and it
 * decides how an OCSP responder is written.
 */
using System;
using System.Collections;
using SBXMLSec;
using SBXMLCore;
using SBXMLDefs;
using SBUtils;
using System.Runtime.InteropServices;

namespace SBXMLAdES
{
    /// <summary>
    /// A CRL reference: a digest of the CRL, which is always present, plus an optional CRL
    /// identifier that is created only when first requested.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
    public class TElXMLCRLRef : TElXMLAdESElement
    {
        /// <summary>
        /// A singleton factory, so code that holds only the base MetaClass can still learn the
        /// concrete type and create instances of it for a given version and element name.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
        new public class MetaClass : SBXMLAdES.TElXMLAdESElement.MetaClass
        {
			protected internal MetaClass(){}

			internal static readonly MetaClass instance = new MetaClass();

			public static MetaClass Instance { get { return instance; } }

            public override Type ActualType { get { return typeof(TElXMLCRLRef); } }
            /// <summary>
            /// Both overloads forward to the matching constructor; the one-argument form gets the
            /// default element name "CRLRef".
            /// </summary>
            public override object @new(short AVersion, string AName) { return new TElXMLCRLRef(AVersion, AName); }
            public override object @new(short AVersion) { return new TElXMLCRLRef(AVersion); }
        }

        /// <summary>
        /// Created in the constructor and never replaced, so it is non-null for the object's whole
        /// life; Clear empties it but keeps the instance.
        /// </summary>
        protected TElXMLDigestAlgAndValue FDigestAlgAndValue;
        /// <summary>
        /// May be null: Clear releases it, and GetCRLIdentifier creates it again on demand with the
        /// current FVersion.
        /// </summary>
        protected TElXMLCRLIdentifier FCRLIdentifier;

		/// <summary>
		/// Lazy getter. Reading CRLIdentifier therefore never returns null, but it does leave an
		/// empty identifier behind, which IsEmpty and SaveToXML then treat as absent.
		/// </summary>
		protected TElXMLCRLIdentifier  GetCRLIdentifier()
		{
			if (FCRLIdentifier == null)
				FCRLIdentifier = new TElXMLCRLIdentifier(FVersion);

			return FCRLIdentifier;
		}


        public TElXMLCRLRef(short AVersion) : this(AVersion, "CRLRef") {}

        /// <summary>
        /// Only the digest child is built here; the identifier waits until it is first requested.
        /// </summary>
        public TElXMLCRLRef(short AVersion, string AName) : base(AVersion, AName)
        {
            FDigestAlgAndValue = new TElXMLDigestAlgAndValue(AVersion);
        }


        override public void Clear() 
        {
		    base.Clear();
            FDigestAlgAndValue.Clear();
			// FreeAndNil takes its argument by ref as object, so the typed field is copied into a
			// local and cast back afterwards to take on whatever the call leaves there.
			object identifier = FCRLIdentifier;
			SBUtils.__Global.FreeAndNil(ref identifier);
			FCRLIdentifier = identifier as TElXMLCRLIdentifier;
        }

        /// <summary>
        /// A missing identifier counts as empty, so a fresh object with an empty digest reports
        /// true.
        /// </summary>
        override public bool IsEmpty() { return (FDigestAlgAndValue.IsEmpty() && (FCRLIdentifier != null ? FCRLIdentifier.IsEmpty() : true)); }

        override public void LoadFromXML(TElXMLDOMElement Element)
        {
            // Clearing first means that nothing from a previous load survives, including an
            // identifier that the new element does not contain.
            Clear();
            if (Element == null)
                throw (new EElXMLAdESError("No XML element available."));
            // The name comparison ignores case, so "crlref" passes for FName "CRLRef"; the
            // namespace must match exactly.
            if ((!(Element is TElXMLDOMElement) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName))) || (Element.NamespaceURI != FNamespaceURI))
                throw (new EElXMLAdESError("Invalid XML element."));
            FXMLElement = Element;
            // Each child is looked up by name, so a missing DigestAlgAndValue just leaves the
            // digest empty instead of raising an error.
            TElXMLDOMElement el = SBXMLSec.__Global.FindChildElementXAdES(Element, "DigestAlgAndValue", FNamespaceURI);
            if (el != null)
                FDigestAlgAndValue.LoadFromXML(el);
            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "CRLIdentifier", FNamespaceURI);
            // This goes through the property rather than the field because Clear has just released
            // FCRLIdentifier; the getter creates a new one.
            if (el != null)
				CRLIdentifier.LoadFromXML(el);
        }

        /// <summary>
        /// The element is cached in FXMLElement before its children are added. The digest is always
        /// written, even when empty, and it comes before the identifier.
        /// </summary>
        override public TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw (new EElXMLAdESError("No XML document available."));
            TElXMLDOMElement el2, el1 = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = el1;
            if (Formatter != null)
                Formatter.AppendElement(el1, FDigestAlgAndValue, Document);
            else 
            {
                el2 = FDigestAlgAndValue.SaveToXML(Document);
                el1.AppendChild(el2);
            }
			// The identifier is written only when it exists and holds data; merely reading the
			// CRLIdentifier property therefore does not add an empty child.
			if (FCRLIdentifier != null && !FCRLIdentifier.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(el1, FCRLIdentifier, Document);
				else 
				{
					el2 = FCRLIdentifier.SaveToXML(Document);
					el1.AppendChild(el2);
				}
			}
            return el1;
        }

        override public TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLCRLRef.MetaClass.instance;
        }

        public TElXMLDigestAlgAndValue DigestAlgAndValue 
        {
			get { return FDigestAlgAndValue; }
        }

        /// <summary>
        /// The setter stores the value as given, so assigning null is allowed; the next read
        /// creates a new identifier.
        /// </summary>
        public TElXMLCRLIdentifier CRLIdentifier
		{ 
			get { return GetCRLIdentifier();  }
			set { FCRLIdentifier = value; }
		}
    }

    /// <summary>
    /// A typed list of CRLRef objects backed by an ArrayList. The bounds checks here raise
    /// EElXMLAdESError, not the ArrayList exceptions.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
    public class TElXMLCRLRefs
    {
        protected ArrayList FCRLRefs;
    
        protected int GetCount() { return FCRLRefs.Count; }

        /// <summary>
        /// Valid indexes run from 0 to Count-1: with Count 3, Index 3 throws "Index out of bounds
        /// (3)."
        /// </summary>
        protected TElXMLCRLRef GetCRLRef(int Index) 
        {
            if ((Index < 0) || (Index >= Count))
                throw (new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index)));
            return ((FCRLRefs[Index] as TElXMLCRLRef));
        }


    public TElXMLCRLRefs()
        {
            FCRLRefs = new ArrayList();
        }


    /// <summary>
    /// Null is ignored and gives -1. Otherwise the result is the new position that ArrayList.Add
    /// reports.
    /// </summary>
    public int Add(TElXMLCRLRef ACRLRef) 
        {
            if (ACRLRef != null)
                return FCRLRefs.Add(ACRLRef);
            else
                return -1;
        }


        /// <summary>
        /// This makes no checks of its own: an index outside 0..Count makes ArrayList throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int Index, TElXMLCRLRef ACRLRef) { FCRLRefs.Insert(Index, ACRLRef); }

    
        /// <summary>
        /// Removing an entry shifts the later entries down by one, so an index held earlier for a
        /// later entry now refers to a different one.
        /// </summary>
        public void Delete(int Index) 
        {
            if ((Index < 0) || (Index >= (Count)))
                throw (new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index)));
            FCRLRefs.RemoveAt(Index);
        }


    public void Clear() { FCRLRefs.Clear(); }
    
        public int Count 
        {
            get { return GetCount(); }
        }

        [System.Runtime.CompilerServices.IndexerNameAttribute("CRLRef")]
        public TElXMLCRLRef this[int Index] 
        {
            get { return GetCRLRef(Index); }
        }

    }

    /// <summary>
    /// Identifies an OCSP response by responder, production time and an optional URI attribute. The
    /// version decides whether the responder is plain text or is wrapped in ByName or ByKey.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
    public class TElXMLOCSPIdentifier : TElXMLAdESElement
    {
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
        new public class MetaClass : SBXMLAdES.TElXMLAdESElement.MetaClass
        {
			protected internal MetaClass(){}

			internal static readonly MetaClass instance = new MetaClass();
			public static MetaClass Instance { get { return instance; } }
            public override Type ActualType { get { return typeof(TElXMLOCSPIdentifier); } }
            public override object @new(short AVersion, string AName) { return new TElXMLOCSPIdentifier(AVersion, AName); }
            public override object @new(short AVersion) { return new TElXMLOCSPIdentifier(AVersion); }
        }

        /// <summary>
        /// These are version numbers compared against FVersion: versions 1 and 2 use the plain-text
        /// ResponderID form, and all other versions use the wrapped form.
        /// </summary>
        private const short XAdESv111 = 1;
        private const short XAdESv122 = 2;
        /// <summary>
        /// The possible values of FResponderIDType. SaveToXML writes ByKey only for 2; every other
        /// value, including one never validated, produces ByName.
        /// </summary>
        private const short XML_RIDT_BYNAME = 1;
        private const short XML_RIDT_BYKEY = 2;

        protected string FResponderID;
        protected string FProducedAt;
        protected string FURI;
        protected short FResponderIDType;

        /// <summary>
        /// ProducedAt is kept as the XML string; these helpers convert it when it is read or
        /// written as a DateTime, so the stored text is what gets written back.
        /// </summary>
        protected DateTime GetProducedAtUTC() { return __Global.XMLStringToDateTime(FProducedAt); }
        protected void SetProducedAtUTC(DateTime Value) { FProducedAt = __Global.DateTimeToXMLString(Value); }

	    /// <summary>
	    /// A responder type can only be set when the version uses the ByName/ByKey form. For
	    /// version 1 or 2 this throws instead of storing a value that SaveToXML would ignore.
	    /// </summary>
	    protected void SetResponderIDType(short Value)
		{
            if (((int) FVersion == (int) XAdESv111) || ((int) FVersion == (int) XAdESv122))
                throw (new EElXMLAdESError("Property not supported in specified XAdES version."));
            FResponderIDType = Value;
		}

        public TElXMLOCSPIdentifier(short AVersion) : this(AVersion, "OCSPIdentifier") { }

        public TElXMLOCSPIdentifier(short AVersion, string AName) : base(AVersion, AName) { }



        /// <summary>
        /// Resets the strings to empty rather than null and sets the responder type back to ByName,
        /// the type that LoadFromXML also assumes by default.
        /// </summary>
        override public void Clear() 
        {
			 base.Clear();
            FResponderID = "";
            FProducedAt = "";
            FURI = "";
            FResponderIDType = XML_RIDT_BYNAME;
        }

        /// <summary>
        /// Null and "" both count as empty. FResponderIDType is not checked, so an object that only
        /// has a type set still reports empty.
        /// </summary>
        override public bool IsEmpty() { return ((FResponderID == null || FResponderID == "") && (FProducedAt == null || FProducedAt == "") 
            && (FURI == null || FURI == "")); }

        override public void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMElement el;
            Clear();
            if (Element == null)
                throw (new EElXMLAdESError("No XML element available."));
            if ((!(Element is TElXMLDOMElement) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName))) || (Element.NamespaceURI != FNamespaceURI))
                throw (new EElXMLAdESError("Invalid XML element."));
            FXMLElement = Element;
            // This reads the URI attribute of the OCSPIdentifier element itself; it is not a child
            // element.
            FURI = Element["URI"];
            TElXMLDOMElement tmpEl = SBXMLSec.__Global.FindChildElementXAdES(Element, "ResponderID", FNamespaceURI);
            // Without a ResponderID child, FResponderID stays at the empty value that Clear set.
            if (tmpEl != null)
                if (((int) FVersion == (int) XAdESv111) || ((int) FVersion == (int) XAdESv122))
                    FResponderID = SBXMLSec.__Global.GetStrictTextFromXMLElement(tmpEl);
                else 
                {
                    // ByName is tried first and is also the type assumed by default. When both
                    // children exist, ByName wins.
                    el = SBXMLSec.__Global.FindChildElementXAdES(tmpEl, "ByName", FNamespaceURI);
                    FResponderIDType = XML_RIDT_BYNAME;
                    if (el != null)
                        FResponderID = SBXMLSec.__Global.GetStrictTextFromXMLElement(el);
                    else 
                    {
                        // When neither ByName nor ByKey is present, the text of ResponderID itself
                        // is used and the type stays ByName, so content in the older form is still
                        // read.
                        el = SBXMLSec.__Global.FindChildElementXAdES(tmpEl, "ByKey", FNamespaceURI);
                        if (el != null) 
                        {
                            FResponderIDType = XML_RIDT_BYKEY;
                            FResponderID = SBXMLSec.__Global.GetStrictTextFromXMLElement(el);
                        }
                        else
                            FResponderID = SBXMLSec.__Global.GetTextFromXMLElement(tmpEl);
                    }
                }
            // ProducedAt is trimmed, so whitespace inside the element does not reach the string or
            // the DateTime conversion.
            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "ProducedAt", FNamespaceURI);
            if (el != null)
                FProducedAt = SBUtils.__Global.Trim(SBXMLSec.__Global.GetStrictTextFromXMLElement(el));
        }

        /// <summary>
        /// URI is optional, but ResponderID and ProducedAt are always written, even when their text
        /// is empty.
        /// </summary>
        override public TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw (new EElXMLAdESError("No XML document available."));
            TElXMLDOMElement tmpEl, el = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = el;
            if ((FURI != null) && (FURI.Length > 0))
                el["URI"] = FURI;
            // Versions 1 and 2 write the responder text directly inside ResponderID, matching how
            // LoadFromXML reads those versions.
            if (((int) FVersion == (int) XAdESv111) || ((int) FVersion == (int) XAdESv122)) 
            {
                tmpEl = Document.CreateElementNS(FNamespaceURI, "ResponderID");
                if (Formatter != null)
                    Formatter.AppendElementWithText(el, tmpEl, FResponderID, 0);
                else 
                {
                    SBXMLSec.__Global.AddTextToXMLElement(FResponderID, tmpEl);
                    el.AppendChild(tmpEl);
                }
            }
            else 
            {
                // Other versions nest a ByKey or ByName element inside ResponderID. Push and Pop
                // are paired around the inner append so the formatter's nesting state is the same
                // after this block as before it.
                tmpEl = Document.CreateElementNS(FNamespaceURI, "ResponderID");
                if (Formatter != null)
                    Formatter.Push(el);
                TElXMLDOMElement el1;
                if (FResponderIDType == XML_RIDT_BYKEY)
                    el1 = Document.CreateElementNS(FNamespaceURI, "ByKey");
                else
                    el1 = Document.CreateElementNS(FNamespaceURI, "ByName");
                if (Formatter != null)
                    Formatter.AppendElementWithText(tmpEl, el1, FResponderID, 0);
                else 
                {
                    SBXMLSec.__Global.AddTextToXMLElement(FResponderID, el1);
                    tmpEl.AppendChild(el1);
                }
                
                // ResponderID is attached to el only after its child has been filled in, whichever
                // path is taken.
                if (Formatter != null) 
                {
                    Formatter.Pop();
                    Formatter.AppendElement(el, tmpEl);
                }
                else 
                    el.AppendChild(tmpEl);
            }
            tmpEl = Document.CreateElementNS(FNamespaceURI, "ProducedAt");
            if (Formatter != null)
                Formatter.AppendElementWithText(el, tmpEl, FProducedAt, 0);
            else 
            {
                SBXMLSec.__Global.AddTextToXMLElement(FProducedAt, tmpEl);
                el.AppendChild(tmpEl);
            }
            return el;
        }

        override public TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLOCSPIdentifier.MetaClass.instance;
        }

        public string ResponderID 
        {
            get { return FResponderID; }
            set { FResponderID = value; }
        }

        public string ProducedAt 
        {
            get { return FProducedAt; }
            set { FProducedAt = value; }
        }

        /// <summary>
        /// The getter parses the stored string, so its result depends on the text that was loaded
        /// or assigned.
        /// </summary>
        public DateTime ProducedAtUTC 
        {
            get { return GetProducedAtUTC(); }
            set { SetProducedAtUTC(value); }
        }

        public string URI 
        {
            get { return FURI; }
            set { FURI = value; }
        }
		
		/// <summary>
		/// The getter returns the stored type even for versions 1 and 2, where it is always ByName
		/// because only Clear and LoadFromXML's newer-version branch set it.
		/// </summary>
		public short ResponderIDType
		{
			get { return FResponderIDType; }
			set { SetResponderIDType(value); }
		}

    }

    /// <summary>
    /// An OCSP reference: the identifier is always present and the digest of the response is
    /// optional, the reverse of how CRLRef treats its two children.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
	public class TElXMLOCSPRef : TElXMLAdESElement
	{
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
		new public class MetaClass : SBXMLAdES.TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass(){}

			internal static readonly MetaClass instance = new MetaClass();
			public static MetaClass Instance { get { return instance; } }
			public override Type ActualType { get { return typeof(TElXMLOCSPRef); } }
			public override object @new(short AVersion, string AName) { return new TElXMLOCSPRef(AVersion, AName); }
			public override object @new(short AVersion) { return new TElXMLOCSPRef(AVersion); }
		}

        /// <summary>
        /// May be null after Clear; GetDigestAlgAndValue creates it again on demand with the
        /// current FVersion.
        /// </summary>
        protected TElXMLDigestAlgAndValue FDigestAlgAndValue;
        /// <summary>
        /// Created in the constructor and never replaced; the property has no setter, so the object
        /// is shared for the whole life of the reference.
        /// </summary>
        protected TElXMLOCSPIdentifier FOCSPIdentifier;
		
		/// <summary>
		/// Lazy getter, so reading DigestAlgAndValue never returns null. It leaves an empty digest
		/// behind, which IsEmpty and SaveToXML treat as absent.
		/// </summary>
		protected TElXMLDigestAlgAndValue  GetDigestAlgAndValue() 
		{
			if (FDigestAlgAndValue == null) 
				FDigestAlgAndValue = new TElXMLDigestAlgAndValue(FVersion);
			return FDigestAlgAndValue;
		}

		public TElXMLOCSPRef(short AVersion) : this(AVersion, "OCSPRef") { }
		
		public TElXMLOCSPRef(short AVersion, string AName) : base(AVersion, AName) {
			FOCSPIdentifier = new TElXMLOCSPIdentifier(AVersion);
		}


		/// <summary>
		/// The digest is released while the identifier is only emptied, keeping the invariant that
		/// FOCSPIdentifier is never null.
		/// </summary>
		override public void Clear() 
        {
		    base.Clear();
			object digest = FDigestAlgAndValue;
			SBUtils.__Global.FreeAndNil(ref digest);
			FDigestAlgAndValue = digest as TElXMLDigestAlgAndValue;
            FOCSPIdentifier.Clear();
        }

        /// <summary>
        /// A missing digest counts as empty, so emptiness comes down to the identifier and, if it
        /// exists, the digest.
        /// </summary>
        override public bool IsEmpty() 
		{ 
			return FOCSPIdentifier.IsEmpty() && (FDigestAlgAndValue != null ? FDigestAlgAndValue.IsEmpty() : true); 
		}
		
        /// <summary>
        /// This is the same shape as CRLRef's load, but the digest is the optional part here.
        /// </summary>
        override public void LoadFromXML(TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
                throw (new EElXMLAdESError("No XML element available."));
            if ((!(Element is TElXMLDOMElement) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName))) || (Element.NamespaceURI != FNamespaceURI))
                throw (new EElXMLAdESError("Invalid XML element."));
            FXMLElement = Element;
            // The digest is loaded through the property, which creates a new instance because
            // Clear has just released the field.
            TElXMLDOMElement el = SBXMLSec.__Global.FindChildElementXAdES(Element, "DigestAlgAndValue", FNamespaceURI);
            if (el != null)
                DigestAlgAndValue.LoadFromXML(el);
            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "OCSPIdentifier", FNamespaceURI);
            if (el != null)
                OCSPIdentifier.LoadFromXML(el);
        }

        /// <summary>
        /// The identifier is written first and always. The digest follows only when it exists and
        /// is non-empty, so the output has either one child or two.
        /// </summary>
        override public TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw (new EElXMLAdESError("No XML document available."));
            TElXMLDOMElement el2, el1 = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = el1;
            if (Formatter != null)
                Formatter.AppendElement(el1, FOCSPIdentifier, Document);
            else 
            {
                el2 = FOCSPIdentifier.SaveToXML(Document);
                el1.AppendChild(el2);
            }

            if (FDigestAlgAndValue != null && !FDigestAlgAndValue.IsEmpty()) 
			{
				if (Formatter != null)
					Formatter.AppendElement(el1, FDigestAlgAndValue, Document);
				else 
				{
					el2 = FDigestAlgAndValue.SaveToXML(Document);
					el1.AppendChild(el2);
				}   
			}
            return el1;
        }

        override public TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLOCSPRef.MetaClass.instance;
        }

		/// <summary>
		/// Assigning null is allowed; the next read creates an empty digest in its place.
		/// </summary>
		public TElXMLDigestAlgAndValue DigestAlgAndValue {
            get { return GetDigestAlgAndValue();  }
            set { FDigestAlgAndValue = value; }
        }

        public TElXMLOCSPIdentifier OCSPIdentifier 
        {
			get { return FOCSPIdentifier; }
        }
    }


    /// <summary>
    /// A typed list of OCSPRef objects with the same rules as the CRL list: Add ignores null, and
    /// Delete and the indexer check bounds themselves.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
    public class TElXMLOCSPRefs
    {
        protected ArrayList FOCSPRefs;
    
        protected int GetCount() { return FOCSPRefs.Count; }

        /// <summary>
        /// The same 0 to Count-1 check as for CRLs; a negative index such as -1 throws "Index out
        /// of bounds (-1)."
        /// </summary>
        protected TElXMLOCSPRef GetOCSPRef(int Index) 
        {
            if ((Index < 0) || (Index >= Count))
                throw (new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index)));
            return ((FOCSPRefs[Index] as TElXMLOCSPRef));
        }



        public TElXMLOCSPRefs()
        {
            FOCSPRefs = new ArrayList();
        }


    /// <summary>
    /// A null argument leaves the list unchanged and returns -1, so a caller can tell it apart from
    /// a real position, which is never negative.
    /// </summary>
    public int Add(TElXMLOCSPRef AOCSPRef) 
        {
            if (AOCSPRef != null)
                return FOCSPRefs.Add(AOCSPRef);
            else
                return -1;
        }


        /// <summary>
        /// There is no bounds check here; ArrayList.Insert accepts 0 to Count and throws
        /// ArgumentOutOfRangeException for anything outside that range.
        /// </summary>
        public void Insert(int Index, TElXMLOCSPRef AOCSPRef) { FOCSPRefs.Insert(Index, AOCSPRef); }

    
        public void Delete(int Index) 
        {
            if ((Index < 0) || (Index >= (Count)))
                throw (new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index)));
            FOCSPRefs.RemoveAt(Index);
        }


    public void Clear() { FOCSPRefs.Clear(); }
    
        public int Count 
        {
            get { return GetCount(); }
        }

        [System.Runtime.CompilerServices.IndexerNameAttribute("OCSPRef")]
        public TElXMLOCSPRef this[int Index] 
        {
            get { return GetOCSPRef(Index); }
        }

    }


    /// <summary>
    /// A reference to other revocation data; all of its content handling comes from TElXMLAnyType,
    /// and this class supplies only the default name and its factory.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
    public class TElXMLOtherRef : TElXMLAnyType
    {
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
        new public class MetaClass : SBXMLAdES.TElXMLAnyType.MetaClass
        {
			protected internal MetaClass(){}

			internal static readonly MetaClass instance = new MetaClass();
			public static MetaClass Instance { get { return instance; } }
            public override Type ActualType { get { return typeof(TElXMLOtherRef); } }
            public override object @new(short AVersion, string AName) { return new TElXMLOtherRef(AVersion, AName); }
            public override object @new(short AVersion) { return new TElXMLOtherRef(AVersion); }
        }

        /// <summary>
        /// This uses "OtherRef" as the element name when none is given; LoadFromXML in
        /// TElXMLCompleteRevocationRefs creates entries through this constructor.
        /// </summary>
        public TElXMLOtherRef(short AVersion) : base(AVersion, "OtherRef") { }
    
        
        public TElXMLOtherRef(short AVersion, string AName) : base(AVersion, AName) { }

        override public TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLOtherRef.MetaClass.instance;
        }

    }


    /// <summary>
    /// The container for all revocation references: an optional Id attribute plus the CRLRefs,
    /// OCSPRefs and OtherRefs groups, each written only when it holds entries.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
    public class TElXMLCompleteRevocationRefs : TElXMLAdESElement
    {
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto )]
        new public class MetaClass : SBXMLAdES.TElXMLAdESElement.MetaClass
        {
			protected internal MetaClass(){}

			internal static readonly MetaClass instance = new MetaClass();

			public static MetaClass Instance { get { return instance; } }
            public override Type ActualType { get { return typeof(TElXMLCompleteRevocationRefs); } }
            public override object @new(short AVersion, string AName) { return new TElXMLCompleteRevocationRefs(AVersion, AName); }
            public override object @new(short AVersion) { return new TElXMLCompleteRevocationRefs(AVersion); }
        }

        /// <summary>
        /// DOM node type 1 is an element node; the load loops use it to skip text, comments and
        /// other non-element children.
        /// </summary>
        private const int XML_ET_ELEMENT = 1;

        /// <summary>
        /// FID is taken from and written to the "Id" attribute; null and "" are both treated as
        /// absent.
        /// </summary>
        protected string FID;
        /// <summary>
        /// The three lists are created in the constructor and exposed through read-only properties,
        /// so callers fill them in place rather than replacing them.
        /// </summary>
        protected TElXMLCRLRefs FCRLRefs;
        protected TElXMLOCSPRefs FOCSPRefs;
        protected TElXMLAnyTypeList FOtherRefs;

        public TElXMLCompleteRevocationRefs(short AVersion) : this(AVersion, "CompleteRevocationRefs") { }

        public TElXMLCompleteRevocationRefs(short AVersion, string AName) : base(AVersion, AName) 
        {
            FCRLRefs = new TElXMLCRLRefs();
            FOCSPRefs = new TElXMLOCSPRefs();
            FOtherRefs = new TElXMLAnyTypeList();
        }

        /// <summary>
        /// Empties the three lists; FID is not reset here, although LoadFromXML overwrites it right
        /// after calling this.
        /// </summary>
        override public void Clear() 
        {
            base.Clear();
            FCRLRefs.Clear();
            FOCSPRefs.Clear();
            FOtherRefs.Clear();
        }

        /// <summary>
        /// Counts as empty only when there is no Id and all three lists are empty; a single entry
        /// in any list makes it non-empty.
        /// </summary>
        override public bool IsEmpty() 
        { return ((FID == null || FID == "") && FCRLRefs.Count == 0 && FOCSPRefs.Count == 0 && FOtherRefs.Count == 0); }
        
        /// <summary>
        /// Each group is looked up by name, and each matching child inside it becomes one entry,
        /// kept in document order. An error in one child stops the load and leaves the entries that
        /// were already added.
        /// </summary>
        override public void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMElement el;
            TElXMLDOMNode nd;
            TElXMLCRLRef CRLRef;
            TElXMLOCSPRef OCSPRef;
            TElXMLOtherRef OtherRef;
            Clear();
            if (Element == null)
                throw (new EElXMLAdESError("No XML element available."));
            if ((!(Element is TElXMLDOMElement) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName))) || (Element.NamespaceURI != FNamespaceURI))
                throw (new EElXMLAdESError("Invalid XML element."));
            FXMLElement = Element;
            // The Id attribute is read as it is; when the element has none, FID takes whatever the
            // indexer returns for a missing attribute.
            FID = Element["Id"];
            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "CRLRefs", FNamespaceURI);
            if (el != null) 
            {
                // Child names are compared in lower case, but the namespace is not checked here;
                // the child's own LoadFromXML rejects a CRLRef in the wrong namespace by throwing.
                for (nd = el.FirstChild; nd != null; nd = nd.NextSibling)
                    if (nd.NodeType == XML_ET_ELEMENT && SBUtils.__Global.LowerCase(nd.LocalName) == "crlref") 
                    {
                        CRLRef = new TElXMLCRLRef(FVersion);
                        // The object is added to the list only after it has loaded, so a failing
                        // child never becomes an entry.
                        try 
                        {
                            CRLRef.LoadFromXML(nd as TElXMLDOMElement);
                            FCRLRefs.Add(CRLRef);
                        }
                        catch ( Exception ) 
						{
							// On failure the partly loaded object is released before the exception
							// is rethrown to the caller.
							object _CRLRef = CRLRef;
                            SBUtils.__Global.FreeAndNil(ref _CRLRef);
                            CRLRef = _CRLRef as TElXMLCRLRef;
                            throw;
                        }
                    }
            }
            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "OCSPRefs", FNamespaceURI);
            if (el != null) 
            {
                for (nd = el.FirstChild; nd != null; nd = nd.NextSibling)
                    if (nd.NodeType == XML_ET_ELEMENT && SBUtils.__Global.LowerCase(nd.LocalName) == "ocspref")
                    {
                        OCSPRef = new TElXMLOCSPRef(FVersion);
                        try 
                        {
                            OCSPRef.LoadFromXML(nd as TElXMLDOMElement);
                            FOCSPRefs.Add(OCSPRef);
                        }
                        catch ( Exception ) 
						{
							object _OCSPRef = OCSPRef;
                            SBUtils.__Global.FreeAndNil(ref _OCSPRef);
                            OCSPRef = _OCSPRef as TElXMLOCSPRef;
                            throw;
                        }
                    }
            }
            // OtherRef entries are stored in the general TElXMLAnyTypeList, so OtherRefs can also
            // hold other TElXMLAnyType objects that callers add.
            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "OtherRefs", FNamespaceURI);
            if (el != null) 
            {
                for (nd = el.FirstChild; nd != null; nd = nd.NextSibling)
                    if (nd.NodeType == XML_ET_ELEMENT && SBUtils.__Global.LowerCase(nd.LocalName) == "otherref")
                    {
                        OtherRef = new TElXMLOtherRef(FVersion);
                        try 
                        {
                            OtherRef.LoadFromXML(nd as TElXMLDOMElement);
                            FOtherRefs.Add(OtherRef);
                        }
                        catch ( Exception ) 
						{
							object _OtherRef = OtherRef;
                            SBUtils.__Global.FreeAndNil(ref _OtherRef);
                            OtherRef = _OtherRef as TElXMLOtherRef;
                            throw;
                        }
                    }
            }
        }

        /// <summary>
        /// Groups are written in a fixed order: CRLRefs, then OCSPRefs, then OtherRefs. An empty
        /// group produces no wrapper element at all.
        /// </summary>
        override public TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw (new EElXMLAdESError("No XML document available."));
            TElXMLDOMElement nd, el = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = el;
            // Id is written only when it is non-empty, matching the way IsEmpty treats both null
            // and "" as absent.
            if (FID != null && FID.Length > 0)
                el["Id"] = FID;
            int i;
            if (FCRLRefs.Count > 0) 
            {
                nd = Document.CreateElementNS(FNamespaceURI, "CRLRefs");
                // With a formatter, el is pushed while the entries go into nd and popped before nd
                // is added to el, so Push and Pop stay balanced for each group.
                if (Formatter != null)
                    Formatter.Push(el);
                for (i = 0; i <= FCRLRefs.Count - 1; i++) 
                {
                    if (Formatter != null)
                        Formatter.AppendElement(nd, FCRLRefs[i], Document);
                    else 
                    {
                        TElXMLDOMElement el1 = FCRLRefs[i].SaveToXML(Document);
                        nd.AppendChild(el1);
                    }
                }
                // nd is attached to el only after all of its entries have been appended.
                if (Formatter != null) 
                {
                    Formatter.Pop();
                    Formatter.AppendElement(el, nd);
                }
                else 
                    el.AppendChild(nd);
            }
            if (FOCSPRefs.Count > 0) 
            {
                nd = Document.CreateElementNS(FNamespaceURI, "OCSPRefs");
                if (Formatter != null)
                    Formatter.Push(el);
                for (i = 0; i <= FOCSPRefs.Count - 1; i++) 
                {
                    if (Formatter != null)
                        Formatter.AppendElement(nd, FOCSPRefs[i], Document);
                    else 
                    {
                        TElXMLDOMElement el2 = FOCSPRefs[i].SaveToXML(Document);
                        nd.AppendChild(el2);
                    }
                }
                if (Formatter != null) 
                {
                    Formatter.Pop();
                    Formatter.AppendElement(el, nd);
                }
                else 
                    el.AppendChild(nd);
            }
            if (FOtherRefs.Count > 0) 
            {
                nd = Document.CreateElementNS(FNamespaceURI, "OtherRefs");
                if (Formatter != null)
                    Formatter.Push(el);
                for (i = 0; i <= FOtherRefs.Count - 1; i++) 
                {
                    // Every entry is renamed before it is saved, so any TElXMLAnyType in the list
                    // is written as an OtherRef element, whatever name it had before.
                    FOtherRefs[i].FName = "OtherRef";
                    if (Formatter != null)
                        Formatter.AppendElement(nd, FOtherRefs[i], Document);
                    else 
                    {
                        TElXMLDOMElement el3 = FOtherRefs[i].SaveToXML(Document);
                        nd.AppendChild(el3);
                    }
                }
                if (Formatter != null) 
                {
                    Formatter.Pop();
                    Formatter.AppendElement(el, nd);
                }
                else 
                    el.AppendChild(nd);
            }
            return el;
        }

        override public TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLCompleteRevocationRefs.MetaClass.instance;
        }

        public string ID 
        {
            get { return FID; }
            set { FID = value; }
        }

        /// <summary>
        /// This returns the live list, so adding to it changes what SaveToXML writes and what
        /// IsEmpty reports.
        /// </summary>
        public TElXMLCRLRefs CRLRefs 
        {
            get { return FCRLRefs; }
        }

        public TElXMLOCSPRefs OCSPRefs 
        {
            get { return FOCSPRefs; }
        }

        public TElXMLAnyTypeList OtherRefs 
        {
            get { return FOtherRefs; }
        }
    }
}
