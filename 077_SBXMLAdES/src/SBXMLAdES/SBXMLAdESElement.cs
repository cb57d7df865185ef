using System;

using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLAdES;
using SBXMLTransform;
using SBXMLSec;

namespace SBXMLAdES
{
    /// <summary>
    /// Container of xades:SignedProperties element.
    /// </summary>
    public class TElXMLSignedProperties : TElXMLAdESElement
    {
        /// <summary>
        /// Value of the Id attribute; while null or empty, SaveToXML omits the attribute and
        /// IsEmpty ignores it.
        /// </summary>
        protected string FID;
        /// <summary>
        /// Owned child, null until first read through its property or filled by LoadFromXML; Clear
        /// and Destroy free it and set it back to null.
        /// </summary>
        protected TElXMLSignedSignatureProperties FSignedSignatureProperties;
        protected TElXMLSignedDataObjectProperties FSignedDataObjectProperties;

        /// <summary>
        /// Lazily creates the child with this element's FVersion, so the property getter never
        /// returns null. An object created only by reading the property stays in the field, but
        /// SaveToXML still skips it while its IsEmpty reports true.
        /// </summary>
        protected TElXMLSignedDataObjectProperties GetSignedDataObjectProperties()
        {
            if (this.FSignedDataObjectProperties == null)
                this.FSignedDataObjectProperties = new TElXMLSignedDataObjectProperties(FVersion);

            return this.FSignedDataObjectProperties;
        }

        protected TElXMLSignedSignatureProperties GetSignedSignatureProperties()
        {
            if (this.FSignedSignatureProperties == null)
                this.FSignedSignatureProperties = new TElXMLSignedSignatureProperties(FVersion);

            return this.FSignedSignatureProperties;
        }

        /// <summary>
        /// Default element name "SignedProperties" with v1.4.1 support off; the two shorter
        /// constructors both funnel into the three-argument one.
        /// </summary>
        public TElXMLSignedProperties(short AVersion)
            : this(AVersion, "SignedProperties", false)
        {
        }

        public TElXMLSignedProperties(short AVersion, string AName)
            : this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// Children start as null and are created on demand, so a fresh instance reports IsEmpty as
        /// true.
        /// </summary>
        public TElXMLSignedProperties(short AVersion, string AName, bool SupportedV141)
            : base(AVersion, AName, SupportedV141)
        {
            this.FID = SBXMLDefs.__Global.EmptyXMLString;
            this.FSignedSignatureProperties = null;
            this.FSignedDataObjectProperties = null;
        }

        /// <summary>
        /// FreeAndNil takes its argument by ref as object, and a ref argument must match that type
        /// exactly, so each field is copied to a local, freed, and the resulting value is cast back
        /// into the field.
        /// </summary>
        public override void Destroy()
        {
            object Obj = this.FSignedSignatureProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            this.FSignedSignatureProperties = (TElXMLSignedSignatureProperties)Obj;
            Obj = this.FSignedDataObjectProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            this.FSignedDataObjectProperties = (TElXMLSignedDataObjectProperties)Obj;

            SBUtils.__Global.ReleaseString(ref this.FID);

            base.Destroy();
        }

        /// <summary>
        /// Runs the base reset first, then drops the Id and frees both children. The next property
        /// read creates fresh, empty children. Any object handed in through a property setter is
        /// freed here as well.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

              this.FID = SBXMLDefs.__Global.EmptyXMLString;

            object Obj = this.FSignedSignatureProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            this.FSignedSignatureProperties = (TElXMLSignedSignatureProperties)Obj;
            Obj = this.FSignedDataObjectProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            this.FSignedDataObjectProperties = (TElXMLSignedDataObjectProperties)Obj;
        }

        /// <summary>
        /// True only when there is no Id and each child is either absent or itself empty. The
        /// parent qualifying-properties object uses this result to decide whether to write this
        /// element at all.
        /// </summary>
        public override bool IsEmpty()
        {
            return ((FID == null) || (FID.Length == 0))
                && (FSignedSignatureProperties == null || FSignedSignatureProperties.IsEmpty())
                && (FSignedDataObjectProperties == null || FSignedDataObjectProperties.IsEmpty());
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            // Clear runs before the null check, so even a call that throws leaves this object
            // emptied of its previous content.
            this.Clear();

            if (Element == null)
                throw new EElXMLAdESError(725003, "No XML element available.");

            // Because && binds tighter than ||, this reads as "local name differs ignoring case,
            // or namespace differs exactly"; the type test is always true for a non-null element.
            // For example, "signedProperties" in FNamespaceURI is accepted, but the correct name
            // in any other namespace is rejected.
            if (((object)Element is TElXMLDOMElement) && (SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName)) || Element.NamespaceURI != FNamespaceURI)
                throw new EElXMLAdESError(725009, "Invalid XML element.");

            // Remembers the DOM element this object was loaded from; SaveToXML replaces it with
            // the newly built element.
            FXMLElement = Element;

            this.FID = Element.get_AttribStrings("Id");
            // Children are looked up in the same namespace as this element. Loading goes through
            // the property getter, which creates the child object only when the XML child exists;
            // a missing child leaves the field null.
            TElXMLDOMElement SSPElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignedSignatureProperties", FNamespaceURI);
            if (SSPElement != null)
                this.SignedSignatureProperties.LoadFromXML(SSPElement);
            TElXMLDOMElement SDOPElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignedDataObjectProperties", FNamespaceURI);
            if (SDOPElement != null)
                this.SignedDataObjectProperties.LoadFromXML(SDOPElement);
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new EElXMLAdESError(725002, "No XML document available.");

            // The new element takes FName, so a name passed to the constructor, not the class
            // default, decides the tag that is written.
            TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName) as TElXMLDOMElement;
            FXMLElement = Result;

            // The Id attribute is written only when non-empty, which matches how IsEmpty treats
            // it.
            if ((FID != null) && (FID.Length > 0))
                Result.set_AttribStrings("Id", FID);

            // Children are written in a fixed order: signature properties first, then data-object
            // properties. Absent or empty children are skipped entirely.
            if ((FSignedSignatureProperties != null) && !FSignedSignatureProperties.IsEmpty())
            {
                // With a formatter, the child is handed to AppendElement to be attached to Result.
                // Without one, the child serializes itself into Document and is appended as-is.
                if (Formatter != null)
                    Formatter.AppendElement(Result, FSignedSignatureProperties, Document);
                else
                {
                    TElXMLDOMElement XMLElem = FSignedSignatureProperties.SaveToXML(Document);
                    Result.AppendChild(XMLElem);
                }
            }

            if ((FSignedDataObjectProperties != null) && !FSignedDataObjectProperties.IsEmpty())
            {
                if (Formatter != null)
                    Formatter.AppendElement(Result, FSignedDataObjectProperties, Document);
                else
                {
                    TElXMLDOMElement XMLElem = FSignedDataObjectProperties.SaveToXML(Document);
                    Result.AppendChild(XMLElem);
                }
            }

            return Result;
        }

        public string ID
        {
            get
            {
                return FID;
            }
            set
            {
                FID = value;
            }
        }

        /// <summary>
        /// The setter replaces the field without freeing the previous object. The assigned object
        /// then becomes owned by this instance and is freed by Clear or Destroy.
        /// </summary>
        public TElXMLSignedSignatureProperties SignedSignatureProperties
        {
            get
            {
                return GetSignedSignatureProperties();
            }
            set
            {
                FSignedSignatureProperties = value;
            }
        }

        public TElXMLSignedDataObjectProperties SignedDataObjectProperties
        {
            get
            {
                return GetSignedDataObjectProperties();
            }
            set
            {
                FSignedDataObjectProperties = value;
            }
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();

            public MetaClass() : base()
            {
            }
            public static MetaClass Instance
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
                    return typeof(TElXMLSignedProperties);
                }
            }
            public object @new(short AVersion)
            {
                return new TElXMLSignedProperties(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLSignedProperties(AVersion, AName);
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLSignedProperties(AVersion, AName, SupportedV141);
            }
        }
    }

    /// <summary>
    /// Container of xades:UnsignedProperties element.
    /// </summary>
    public class TElXMLUnsignedProperties : TElXMLAdESElement
    {
        /// <summary>
        /// Id attribute value; an empty value suppresses the attribute on save and counts as empty.
        /// </summary>
        protected string FID;
        /// <summary>
        /// Owned child, created lazily by GetUnsignedSignatureProperties, freed on Clear and
        /// Destroy.
        /// </summary>
        protected TElXMLUnsignedSignatureProperties FUnsignedSignatureProperties;
        /// <summary>
        /// List of unsigned data-object property objects, created once in the constructor and kept
        /// for the object's whole life. Clear empties it rather than freeing it, so code may index
        /// it without a null check.
        /// </summary>
        protected TElXMLAnyTypeList FUnsignedDataObjectProperties;

        protected TElXMLUnsignedSignatureProperties GetUnsignedSignatureProperties()
        {
            if (this.FUnsignedSignatureProperties == null)
                this.FUnsignedSignatureProperties = new TElXMLUnsignedSignatureProperties(FVersion);

            return this.FUnsignedSignatureProperties;
        }

        public TElXMLUnsignedProperties(short AVersion)
            : this(AVersion, "UnsignedProperties", false)
        {
        }

        public TElXMLUnsignedProperties(short AVersion, string AName)
            : this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// Default name "UnsignedProperties"; unlike the signature-properties child, the
        /// data-object list exists from construction.
        /// </summary>
        public TElXMLUnsignedProperties(short AVersion, string AName, bool SupportedV141)
            : base(AVersion, AName, SupportedV141)
        {
            this.FID = SBXMLDefs.__Global.EmptyXMLString;
            this.FUnsignedDataObjectProperties = new TElXMLAnyTypeList();
            this.FUnsignedSignatureProperties = null;
        }

        public override void Destroy()
        {
            object Obj = this.FUnsignedSignatureProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            this.FUnsignedSignatureProperties = (TElXMLUnsignedSignatureProperties)Obj;
            Obj = this.FUnsignedDataObjectProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            this.FUnsignedDataObjectProperties = (TElXMLAnyTypeList)Obj;

            SBUtils.__Global.ReleaseString(ref this.FID);

            base.Destroy();
        }

        /// <summary>
        /// Frees the signature-properties child but only empties the data-object list, preserving
        /// the invariant that the list is never null.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

              this.FID = SBXMLDefs.__Global.EmptyXMLString;

            object Obj = this.FUnsignedSignatureProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            this.FUnsignedSignatureProperties = (TElXMLUnsignedSignatureProperties)Obj;
            this.FUnsignedDataObjectProperties.Clear();
        }

        /// <summary>
        /// Empty means: no Id, no non-empty signature-properties child, and a list with zero
        /// entries.
        /// </summary>
        public override bool IsEmpty()
        {
            return ((FID == null) || (FID.Length == 0))
                && ((FUnsignedSignatureProperties == null) || (FUnsignedSignatureProperties.IsEmpty()))
                && (FUnsignedDataObjectProperties.Count == 0);
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            // Clearing first means entries left over from an earlier load do not mix with the ones
            // read below.
            this.Clear();

            if (Element == null)
                throw new EElXMLAdESError(725003, "No XML element available.");

            if (((object)Element is TElXMLDOMElement) && (SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName)) || Element.NamespaceURI != FNamespaceURI)
                throw new EElXMLAdESError(725009, "Invalid XML element.");

            FXMLElement = Element;

            this.FID = Element.get_AttribStrings("Id");
            TElXMLDOMElement USPElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "UnsignedSignatureProperties", FNamespaceURI);
            if (USPElement != null)
                this.UnsignedSignatureProperties.LoadFromXML(USPElement);
            // Scans only the direct children of UnsignedDataObjectProperties. NodeType 1 is the
            // DOM element node type, so text and comments are skipped. The local name is matched
            // ignoring case, and no namespace check is made at this level.
            TElXMLDOMElement UDOPElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "UnsignedDataObjectProperties", FNamespaceURI);
            if (UDOPElement != null)
                for (TElXMLDOMNode Node = UDOPElement.FirstChild; Node != null; Node = Node.NextSibling)
                {
                    if ((Node.NodeType == 1) && (SBStrUtils.__Global.StringToLowerInvariant(Node.LocalName) == SBStrUtils.__Global.StringToLowerInvariant("UnsignedDataObjectProperty")))
                    {
                        // Each entry is created with this element's FVersion. If its LoadFromXML
                        // throws, the partly loaded object is freed before rethrowing, so the list
                        // never holds it. Entries added before the failure stay in the list.
                        TElXMLUnsignedDataObjectProperty UDOProp = new TElXMLUnsignedDataObjectProperty(FVersion);
                        try
                        {
                            UDOProp.LoadFromXML(Node as TElXMLDOMElement);
                            this.FUnsignedDataObjectProperties.Add(UDOProp);
                        }
                        catch (Exception) { object Obj = UDOProp; SBUtils.__Global.FreeAndNil(ref Obj); throw; }
                    }
                }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new EElXMLAdESError(725002, "No XML document available.");

            TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName) as TElXMLDOMElement;
            FXMLElement = Result;

            if ((FID != null) && (FID.Length > 0))
                Result.set_AttribStrings("Id", FID);

            // Writes the signature-properties child when it exists and either its XAdESForm is
            // something other than 1, 2 or 3, or it is not empty. For example, form 4 with no
            // content is still written, while form 2 with no content is skipped.
            if (FUnsignedSignatureProperties != null && 
                (((FUnsignedSignatureProperties.XAdESForm != 1) &&
                (FUnsignedSignatureProperties.XAdESForm != 2) &&
                (FUnsignedSignatureProperties.XAdESForm != 3)) ||
                !FUnsignedSignatureProperties.IsEmpty()))
            {
                if (Formatter != null)
                    Formatter.AppendElement(Result, FUnsignedSignatureProperties, Document);
                else
                {
                    TElXMLDOMElement USPElement = FUnsignedSignatureProperties.SaveToXML(Document);
                    Result.AppendChild(USPElement);
                }
            }

            // The UnsignedDataObjectProperties wrapper is created only when the list has entries,
            // so an empty list leaves no trace in the output.
            if (FUnsignedDataObjectProperties.Count > 0)
            {
                TElXMLDOMElement XMLElem = Document.CreateElementNS(FNamespaceURI, "UnsignedDataObjectProperties");

                // With a formatter, appending the entries into the wrapper is bracketed by
                // Push(Result) and Pop. The wrapper is then attached to Result through the
                // two-argument AppendElement, keeping the formatter's Push and Pop balanced.
                if (Formatter != null)
                    Formatter.Push(Result);

                for (int i = 0; i < FUnsignedDataObjectProperties.Count; i++)
                {
                    // Each entry's element name is forced to "UnsignedDataObjectProperty" before
                    // saving, so entries are written under that tag however they were created.
                    FUnsignedDataObjectProperties[i].FName = "UnsignedDataObjectProperty";

                    if (Formatter != null)
                        Formatter.AppendElement(XMLElem, FUnsignedDataObjectProperties[i], Document);
                    else
                    {
                        TElXMLDOMElement UDOPElement = FUnsignedDataObjectProperties[i].SaveToXML(Document);
                        XMLElem.AppendChild(UDOPElement);
                    }
                }
                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Result, XMLElem);
                }
                else
                    Result.AppendChild(XMLElem);
            }

            return Result;
        }

        public string ID
        {
            get
            {
                return FID;
            }
            set
            {
                FID = value;
            }
        }

        /// <summary>
        /// The setter stores the object without freeing the old one; the new object is then freed
        /// by this instance's Clear or Destroy.
        /// </summary>
        public TElXMLUnsignedSignatureProperties UnsignedSignatureProperties
        {
            get
            {
                return GetUnsignedSignatureProperties();
            }
            set
            {
                FUnsignedSignatureProperties = value;
            }
        }

        /// <summary>
        /// Read-only: callers add or remove entries in the owned list directly, and Destroy frees
        /// the list.
        /// </summary>
        public TElXMLAnyTypeList UnsignedDataObjectProperties
        {
            get
            {
                return FUnsignedDataObjectProperties;
            }
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();

            public MetaClass() : base()
            {
            }
            public static MetaClass Instance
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
                    return typeof(TElXMLUnsignedProperties);
                }
            }
            public object @new(short AVersion)
            {
                return new TElXMLUnsignedProperties(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLUnsignedProperties(AVersion, AName);
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLUnsignedProperties(AVersion, AName, SupportedV141);
            }
        }
    }

    /// <summary>
    /// Container of xades:QualifyingProperties element.
    /// </summary>
    public class TElXMLQualifyingProperties : TElXMLAdESElement
    {
        /// <summary>
        /// Id attribute value; written only when non-empty.
        /// </summary>
        protected string FID;
        /// <summary>
        /// Target attribute value; unlike Id, SaveToXML always writes it, even when empty.
        /// </summary>
        protected string FTarget;
        protected TElXMLSignedProperties FSignedProperties;
        protected TElXMLUnsignedProperties FUnsignedProperties;

        /// <summary>
        /// Namespace prefixes declared on the saved element, defaulting to "xades" and "xadesv141".
        /// They are not read by LoadFromXML and not reset by Clear.
        /// </summary>
        protected string FXAdESPrefix;
        protected string FXAdESv141Prefix;

        /// <summary>
        /// Lazily creates the signed-properties child with this element's FVersion and default
        /// name.
        /// </summary>
        protected TElXMLSignedProperties GetSignedProperties()
        {
            if (this.FSignedProperties == null)
                this.FSignedProperties = new TElXMLSignedProperties(FVersion);

            return this.FSignedProperties;
        }

        /// <summary>
        /// Lazily creates the unsigned-properties child the same way.
        /// </summary>
        protected TElXMLUnsignedProperties GetUnsignedProperties()
        {
            if (this.FUnsignedProperties == null)
                this.FUnsignedProperties = new TElXMLUnsignedProperties(FVersion);

            return this.FUnsignedProperties;
        }

        public TElXMLQualifyingProperties(short AVersion)
            : this(AVersion, "QualifyingProperties", false) { }

        public TElXMLQualifyingProperties(short AVersion, string AName)
            : this(AVersion, AName, false) { }

        /// <summary>
        /// Sets both prefix defaults, then starts with empty Id and Target and no children.
        /// </summary>
        public TElXMLQualifyingProperties(short AVersion, string AName, bool SupportedV141)
            : base(AVersion, AName, SupportedV141)
        {
            FXAdESPrefix = "xades";
            FXAdESv141Prefix = "xadesv141";

            this.FID = SBXMLDefs.__Global.EmptyXMLString;
            this.FTarget = SBXMLDefs.__Global.EmptyXMLString;
            this.FSignedProperties = null;
            this.FUnsignedProperties = null;
        }

        /// <summary>
        /// Frees both owned children through object-typed locals, as FreeAndNil requires, then
        /// nulls the strings directly.
        /// </summary>
        public override void Destroy()
        {
            object Obj = FSignedProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FSignedProperties = (TElXMLSignedProperties)Obj;
            Obj = FUnsignedProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FUnsignedProperties = (TElXMLUnsignedProperties)Obj;

            FID = null;
            FTarget = null;
            FXAdESPrefix = null;
            FXAdESv141Prefix = null;

            base.Destroy();
        }

        /// <summary>
        /// Resets only Id, Target and the two children; prefix settings survive Clear and therefore
        /// survive LoadFromXML as well.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

              this.FID = SBXMLDefs.__Global.EmptyXMLString;
              this.FTarget = SBXMLDefs.__Global.EmptyXMLString;

            object Obj = FSignedProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FSignedProperties = (TElXMLSignedProperties)Obj;
            Obj = FUnsignedProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FUnsignedProperties = (TElXMLUnsignedProperties)Obj;
        }

        /// <summary>
        /// Target counts toward emptiness here, in addition to Id and the two children.
        /// </summary>
        public override bool IsEmpty()
        {
            return ((FID == null) || (FID.Length == 0))
                && ((FTarget == null) || (FTarget.Length == 0))
                && ((FSignedProperties == null) || FSignedProperties.IsEmpty())
                && ((FUnsignedProperties == null) || FUnsignedProperties.IsEmpty());
        }

        /// <summary>
        /// Reads Id and Target, then loads the SignedProperties and UnsignedProperties children
        /// when present. Each child performs its own name and namespace validation when it loads.
        /// </summary>
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            this.Clear();

            if (Element == null)
                throw new EElXMLAdESError(725003, "No XML element available.");

            if (((object)Element is TElXMLDOMElement) && (SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName)) || Element.NamespaceURI != FNamespaceURI)
                throw new EElXMLAdESError(725009, "Invalid XML element.");

            FXMLElement = Element;

            this.FID = Element.get_AttribStrings("Id");
            this.FTarget = Element.get_AttribStrings("Target");
            TElXMLDOMElement SPElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignedProperties", FNamespaceURI);
            if (SPElement != null)
                this.SignedProperties.LoadFromXML(SPElement);
            TElXMLDOMElement USPElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "UnsignedProperties", FNamespaceURI);
            if (USPElement != null)
                this.UnsignedProperties.LoadFromXML(USPElement);
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new EElXMLAdESError(725002, "No XML document available.");

        TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName) as TElXMLDOMElement;
			FXMLElement = Result;

		    // Declares FXAdESPrefix for this element's namespace on Result. When FVersion is 4, it
		    // also declares FXAdESv141Prefix for the v1.4.1 namespace URI, so descendants in
		    // either namespace can use those prefixes.
		    SBXMLUtils.__Global.AddPrefixes(Result, FXAdESPrefix, FNamespaceURI);
			if (FVersion == 4)
				SBXMLUtils.__Global.AddPrefixes(Result, FXAdESv141Prefix, "http://uri.etsi.org/01903/v1.4.1#");

            // Target is written unconditionally, so an empty Target still produces the attribute.
            Result.set_AttribStrings("Target", FTarget);
            if ((FID != null) && (FID.Length > 0))
                Result.set_AttribStrings("Id", FID);

            // Signed properties are written before unsigned properties; absent or empty children
            // are omitted.
            if ((FSignedProperties != null) && (!FSignedProperties.IsEmpty()))
            {
                if (Formatter != null)
                    Formatter.AppendElement(Result, FSignedProperties, Document);
                else
                {
                    TElXMLDOMElement SPElement = FSignedProperties.SaveToXML(Document);
                    Result.AppendChild(SPElement);
                }
            }

            if ((FUnsignedProperties != null) && (!FUnsignedProperties.IsEmpty()))
            {
                if (Formatter != null)
                    Formatter.AppendElement(Result, FUnsignedProperties, Document);
                else
                {
                    TElXMLDOMElement USPElement = FUnsignedProperties.SaveToXML(Document);
                    Result.AppendChild(USPElement);
                }
            }

            return Result;
        }

        /// <summary>
        /// Changing a prefix affects only later SaveToXML calls; already built elements are not
        /// updated.
        /// </summary>
        public string XAdESPrefix
        {
            get
            {
                return FXAdESPrefix;
            }
            set
            {
                FXAdESPrefix = value;
            }
        }

        public string XAdESv141Prefix
        {
            get
            {
                return FXAdESv141Prefix;
            }
            set
            {
                FXAdESv141Prefix = value;
            }
        }

        public string ID
        {
            get
            {
                return FID;
            }
            set
            {
                FID = value;
            }
        }

        /// <summary>
        /// Target value, read from and written to the Target attribute; it is also part of the
        /// IsEmpty test.
        /// </summary>
        public string Target
        {
            get
            {
                return FTarget;
            }
            set
            {
                FTarget = value;
            }
        }

        /// <summary>
        /// Getter creates the child on demand. Setter replaces the field without freeing the
        /// previous object and makes this instance the owner of the new one.
        /// </summary>
        public TElXMLSignedProperties SignedProperties
        {
            get
            {
                return GetSignedProperties();
            }
            set
            {
                FSignedProperties = value;
            }
        }

        public TElXMLUnsignedProperties UnsignedProperties
        {
            get
            {
                return GetUnsignedProperties();
            }
            set
            {
                FUnsignedProperties = value;
            }
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        /// <summary>
        /// Instance is declared "new" here, hiding the base class's static member of the same name.
        /// </summary>
        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();

            public MetaClass() : base()
            {
            }
            public static new MetaClass Instance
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
                    return typeof(TElXMLQualifyingProperties);
                }
            }
            public object @new(short AVersion)
            {
                return new TElXMLQualifyingProperties(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLQualifyingProperties(AVersion, AName);
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLQualifyingProperties(AVersion, AName, SupportedV141);
            }
        }
    }

    /// <summary>
    /// Container of the xades:QualifyingPropertiesReference element.
    /// </summary>
    public class TElXMLQualifyingPropertiesReference : TElXMLAdESElement
    {
        /// <summary>
        /// Id attribute value; written only when non-empty.
        /// </summary>
        protected string FID;
        /// <summary>
        /// URI attribute value; SaveToXML writes it even when empty.
        /// </summary>
        protected string FURI;
        /// <summary>
        /// Owned transform chain, created in the constructor and kept until Destroy; Clear only
        /// empties it.
        /// </summary>
        protected TElXMLTransformChain FTransformChain;
        /// <summary>
        /// Plain reference to a DOM element, set only through its property. Clear and Destroy drop
        /// it without freeing it, LoadFromXML and SaveToXML never touch it, and IsEmpty ignores it.
        /// </summary>
        protected TElXMLDOMElement FQualifyingProperties;

        public TElXMLQualifyingPropertiesReference(short AVersion)
            : this(AVersion, "QualifyingPropertiesReference", false)
        {
        }

        public TElXMLQualifyingPropertiesReference(short AVersion, string AName)
            : this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// The transform chain is created with this element's namespace URI before the string
        /// fields are initialised.
        /// </summary>
        public TElXMLQualifyingPropertiesReference(short AVersion, string AName, bool SupportedV141)
            : base(AVersion, AName, SupportedV141)
        {
            FTransformChain = new TElXMLTransformChain(FNamespaceURI);

            this.FID = SBXMLDefs.__Global.EmptyXMLString;
            this.FURI = SBXMLDefs.__Global.EmptyXMLString;
            this.FQualifyingProperties = null;
        }

        /// <summary>
        /// Frees the transform chain, releases the two strings, and drops the element reference
        /// without freeing it.
        /// </summary>
        public override void Destroy()
        {
            object Obj = FTransformChain;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FTransformChain = (TElXMLTransformChain)Obj;

            SBUtils.__Global.ReleaseString(ref FID);
            SBUtils.__Global.ReleaseString(ref FURI);

            this.FQualifyingProperties = null;

            base.Destroy();
        }

        /// <summary>
        /// Empties the chain but keeps the object, so TransformChain stays non-null across Clear
        /// and LoadFromXML.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

              this.FID = SBXMLDefs.__Global.EmptyXMLString;
              this.FURI = SBXMLDefs.__Global.EmptyXMLString;

            this.FTransformChain.Clear();
            this.FQualifyingProperties = null;
        }

        /// <summary>
        /// Empty when Id and URI are blank and the chain holds no transforms.
        /// </summary>
        public override bool IsEmpty()
        {
            return ((FID == null) || (FID.Length == 0))
                && ((FURI == null) || (FURI.Length == 0))
                && (FTransformChain.Count == 0);
        }

        /// <summary>
        /// Reads Id and URI, then loads the Transforms child, looked up in this element's
        /// namespace, into the existing chain.
        /// </summary>
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            this.Clear();

            if (Element == null)
                throw new EElXMLAdESError(725003, "No XML element available.");

            if (((object)Element is TElXMLDOMElement) && (SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName)) || Element.NamespaceURI != FNamespaceURI)
                throw new EElXMLAdESError(725009, "Invalid XML element.");

            FXMLElement = Element;

            this.FID = Element.get_AttribStrings("Id");
            this.FURI = Element.get_AttribStrings("URI");
            TElXMLDOMElement TransformElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "Transforms", FNamespaceURI);
            if (TransformElement != null)
                this.FTransformChain.LoadFromXML(TransformElement);
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new EElXMLAdESError(725002, "No XML document available.");

            TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName) as TElXMLDOMElement;
            FXMLElement = Result;

            // Adds an explicit default-namespace declaration for FNamespaceURI on this element, in
            // addition to the namespace given when the element was created.
            Result.SetAttributeNS("", "xmlns", FNamespaceURI);

            Result.set_AttribStrings("URI", FURI);
            if ((FID != null) && (FID.Length > 0))
            	Result.set_AttribStrings("Id", FID);

            // The Transforms element is appended even when the chain is empty, unlike the skipped
            // empty children in the other classes. In the direct path, Formatter is null when
            // passed to the chain's SaveToXML.
            if (Formatter != null)
                Formatter.AppendElement(Result, FTransformChain, Document);
            else
            {
                TElXMLDOMElement TElem = FTransformChain.SaveToXML(Document, Formatter);
                Result.AppendChild(TElem);
            }

            return Result;
        }

        public string ID
        {
            get
            {
                return FID;
            }
            set
            {
                FID = value;
            }
        }

        public string URI
        {
            get
            {
                return FURI;
            }
            set
            {
                FURI = value;
            }
        }

        /// <summary>
        /// Read-only: callers modify the owned chain in place rather than replacing it.
        /// </summary>
        public TElXMLTransformChain TransformChain
        {
            get
            {
                return FTransformChain;
            }
        }

        /// <summary>
        /// Stored as given; SaveToXML does not write it and Clear resets it to null.
        /// </summary>
        public TElXMLDOMElement QualifyingProperties
        {
            get
            {
                return FQualifyingProperties;
            }
            set
            {
                FQualifyingProperties = value;
            }
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();

            public MetaClass() : base()
            {
            }
            public static new MetaClass Instance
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
                    return typeof(TElXMLQualifyingPropertiesReference);
                }
            }
            public object @new(short AVersion)
            {
                return new TElXMLQualifyingPropertiesReference(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLQualifyingPropertiesReference(AVersion, AName);
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLQualifyingPropertiesReference(AVersion, AName, SupportedV141);
            }
        }
    }
}
