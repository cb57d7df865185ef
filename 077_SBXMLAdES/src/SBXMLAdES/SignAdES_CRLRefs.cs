/*
 * Maps two XAdES elements between in-memory fields and DOM elements: a certificate-reference
 * container that holds a list of cert IDs under a CertRefs child, and a CRL identifier that
 * carries an issuer, an issue time, a number and a URI. Both follow the same cycle. Clear resets
 * the fields to their defaults, and LoadFromXML calls Clear, checks the element's name and
 * namespace, then reads the optional children. SaveToXML builds a new element in the given
 * document and records it in FXMLElement, appending children through the formatter when one is
 * given and directly otherwise. Each class has a nested MetaClass singleton that creates instances
 * from a version and an element name.
 */
using System;
using SBUtils;

using SBStrUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;
using SBXMLSec;
using SBCustomCertStorage;



namespace SBXMLAdES
{
    /// <summary>
    /// Holds an optional Id and an owned list of TElXMLCertID items; the list is created once in
    /// the constructor and freed only in Destroy.
    /// </summary>
    public class TElXMLCompleteCertificateRefs : TElXMLAdESElement
    {
        protected string FID;
        protected TElXMLCertIDList FCertRefs;

        /// <summary>
        /// Uses the default element name "CompleteCertificateRefs" with SupportedV141 set to false.
        /// </summary>
        public TElXMLCompleteCertificateRefs(short AVersion) : this(AVersion, "CompleteCertificateRefs", false)
        {
        }

        public TElXMLCompleteCertificateRefs(short AVersion, String AName) : this(AVersion, AName, false)
        {
        }

        public TElXMLCompleteCertificateRefs(short AVersion, String AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
            FCertRefs = new TElXMLCertIDList();
            FID = SBXMLDefs.__Global.EmptyXMLString;
        }

        /// <summary>
        /// FreeAndNil takes a ref object, so the list goes through a temporary and the null result
        /// is cast back, leaving the field null before the base class is destroyed.
        /// </summary>
        public override void Destroy()
        {
            object __FC = FCertRefs;
            SBUtils.__Global.FreeAndNil(ref __FC);
            FCertRefs = (TElXMLCertIDList)__FC;
            SBUtils.__Global.ReleaseString(ref FID);
            base.Destroy();
        }

        /// <summary>
        /// Keeps the same list instance and only empties it, so references obtained earlier through
        /// CertRefs remain valid.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            FID = SBXMLDefs.__Global.EmptyXMLString;
            FCertRefs.Clear();
        }

        public override bool IsEmpty()
        {
            // A null Id counts as empty, so the element is empty only when it has no Id and no
            // cert references.
            return (FID ?? "").Length == 0 && this.FCertRefs.Count == 0;
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMNode N;
            TElXMLCertID CID;
            TElXMLDOMElement CL;
            object Tmp;
            // Clear runs before validation, so a throw below still leaves this object reset rather
            // than holding its earlier contents.
            Clear();

            if (Element == null)
            {
                throw new EElXMLAdESError(725003, "No XML element available.");
            }

            // Both local names are lowercased before comparing, so the element name match ignores
            // case, while the namespace URI must match exactly.
            if (SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(this.FName) || Element.NamespaceURI != this.FNamespaceURI)
            {
                throw new EElXMLAdESError(725009, "Invalid XML element.");
            }

            FXMLElement = Element;
            FID = Element.get_AttribStrings("Id");
            // A missing CertRefs child is not an error; the list simply stays empty.
            CL = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertRefs", FNamespaceURI);

            if (CL != null)
            {
                N = CL.FirstChild;

                while (N != null)
                {
                    // Only element nodes whose lowercased local name is "cert" are loaded; text,
                    // comments and other elements are skipped, and the child's namespace is not
                    // checked here.
                    if (N.NodeType == SBXMLCore.__Global.XML_ELEMENT_NODE && SBStrUtils.__Global.StringToLowerInvariant(N.LocalName) == "cert")
                    {
                        CID = new TElXMLCertID(FVersion);

                        // If one Cert fails to load, that new item is freed and the exception is
                        // rethrown; items already added from earlier siblings stay in the list.
                        try
                        {
                            CID.LoadFromXML(N as TElXMLDOMElement);
                            FCertRefs.Add(CID);
                        }
                        catch (Exception)
                        {
                            Tmp = CID;
                            SBUtils.__Global.FreeAndNil(ref Tmp);
                            throw;
                        }
                    }

                    N = N.NextSibling;
                }
            }
        }

        /// <summary>
        /// Writes the Id attribute only when it is non-empty, but always writes a CertRefs child,
        /// even when the list has no entries.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            int I;
            TElXMLDOMNode RetNode;
            TElXMLDOMElement Ret;
            TElXMLDOMElement CR;

            if (Document == null)
            {
                throw new EElXMLAdESError(725002, "No XML document available.");
            }

            Ret = Document.CreateElementNS(FNamespaceURI, this.FName);
            FXMLElement = Ret;

            if ((FID ?? "").Length > 0)
            {
                Ret.set_AttribStrings("Id", FID);
            }

            CR = Document.CreateElementNS(FNamespaceURI, "CertRefs");

            // With a formatter, Ret is pushed before the entries go into CR and popped before CR
            // itself is appended to Ret, so each Push is matched by exactly one Pop.
            if (Formatter != null)
            {
                Formatter.Push(Ret);
            }

            // With zero references the loop body never runs and CR is appended empty.
            for (I = 0; I <= FCertRefs.Count - 1; I++)
            {
                if (Formatter != null)
                {
                    Formatter.AppendElement(CR, FCertRefs[I] as TElXMLCustomElement, Document);
                }
                else
                {
                    RetNode = FCertRefs[I].SaveToXML(Document);
                    CR.AppendChild(RetNode);
                }
            }

            if (Formatter != null)
            {
                Formatter.Pop();
                Formatter.AppendElement(Ret, CR);
            }
            else
            {
                Ret.AppendChild(CR);
            }

            return Ret;
        }

        /// <summary>
        /// The setter stores the value as given; null behaves like an empty Id in IsEmpty and
        /// SaveToXML.
        /// </summary>
        public string ID { get { return FID; } set { FID = value; } }
        /// <summary>
        /// Exposes the owned list without a setter; callers add or remove items on it directly.
        /// </summary>
        public TElXMLCertIDList CertRefs { get { return FCertRefs; } }

        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            new internal static readonly MetaClass fInstance;

            public MetaClass() : base()
            {
            }

            public static new MetaClass Instance { get { return fInstance; } }

            public override System.Type ActualType { get { return typeof(TElXMLCompleteCertificateRefs); } }

            /// <summary>
            /// The one- and two-argument overloads hide the base versions with new, so through a
            /// base MetaClass reference only the three-argument overload dispatches to this type.
            /// </summary>
            public new object @new(short AVersion)
            {
                return new TElXMLCompleteCertificateRefs(AVersion);
            }

            public new object @new(short AVersion, string AName)
            {
                return new TElXMLCompleteCertificateRefs(AVersion, AName);
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLCompleteCertificateRefs(AVersion, AName, SupportedV141);
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLCompleteCertificateRefs.MetaClass.Instance;
        }
    }


    /// <summary>
    /// CRL reference with an issuer string, an issue time kept as XML date text, an optional URI
    /// attribute, and an integer number where -1 means not set.
    /// </summary>
    public class TElXMLCRLIdentifier : TElXMLAdESElement
    {
        protected string FIssuer;
        protected string FIssueTime;
        /// <summary>
        /// A negative value means absent: IsEmpty treats it as unset and SaveToXML leaves out the
        /// Number child.
        /// </summary>
        protected int FNumber;
        protected string FURI;

        /// <summary>
        /// Parses the stored text on every read, so the string in FIssueTime is the only stored
        /// form of the time.
        /// </summary>
        protected DateTime GetIssueTimeUTC()
        {
            return SBXMLUtils.__Global.XMLStringToDateTime(FIssueTime);
        }

        /// <summary>
        /// Replaces the stored text with the XML string form of the given value.
        /// </summary>
        protected void SetIssueTimeUTC(DateTime Value)
        {
            FIssueTime = SBXMLUtils.__Global.DateTimeToXMLString(Value);
        }

        public TElXMLCRLIdentifier(short AVersion) : this(AVersion, "CRLIdentifier", false)
        {
        }

        public TElXMLCRLIdentifier(short AVersion, String AName) : this(AVersion, AName, false)
        {
        }

        public TElXMLCRLIdentifier(short AVersion, String AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
            FIssuer = SBXMLDefs.__Global.EmptyXMLString;
            FIssueTime = SBXMLDefs.__Global.EmptyXMLString;
            FNumber = -1;
            FURI = SBXMLDefs.__Global.EmptyXMLString;
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FIssuer);
            SBUtils.__Global.ReleaseString(ref FIssueTime);
            SBUtils.__Global.ReleaseString(ref FURI);
            base.Destroy();
        }

        public override void Clear()
        {
            base.Clear();
            FIssuer = SBXMLDefs.__Global.EmptyXMLString;
            FIssueTime = SBXMLDefs.__Global.EmptyXMLString;
            FNumber = -1;
            FURI = SBXMLDefs.__Global.EmptyXMLString;
        }

        public override bool IsEmpty()
        {
            // Null strings count as empty; all three strings must be empty and the number negative
            // for the identifier to be empty.
            return (FIssuer ?? "").Length == 0 
                && (FURI ?? "").Length == 0 
                && (FIssueTime ?? "").Length == 0 
                && FNumber < 0;
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMElement T;
            // Resets first, so any child missing from the XML keeps its default: an empty string,
            // or -1 for the number.
            Clear();

            if (Element == null)
            {
                throw new EElXMLAdESError(725003, "No XML element available.");
            }

            if (SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(this.FName) || Element.NamespaceURI != this.FNamespaceURI)
            {
                throw new EElXMLAdESError(725009, "Invalid XML element.");
            }

            FXMLElement = Element;
            // The URI comes from an attribute, while the other values come from child elements.
            FURI = Element.get_AttribStrings("URI");
            T = SBXMLSec.__Global.FindChildElementXAdES(Element, "Issuer", FNamespaceURI);

            if (T != null)
            {
                FIssuer = SBXMLUtils.__Global.GetStrictTextFromXMLElement(T);
            }

            T = SBXMLSec.__Global.FindChildElementXAdES(Element, "IssueTime", FNamespaceURI);

            if (T != null)
            {
                // Issue time text is trimmed before it is stored; issuer text is kept exactly as
                // read.
                FIssueTime = SBStrUtils.__Global.StringTrim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(T));
            }

            T = SBXMLSec.__Global.FindChildElementXAdES(Element, "Number", FNamespaceURI);

            if (T != null)
            {
                // FNumber is -1 after Clear and serves as the fallback, so text such as "abc"
                // leaves -1, while " 42 " trims to "42" and stores 42.
                FNumber = SBStrUtils.__Global.StrToIntDef(SBStrUtils.__Global.StringTrim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(T)), FNumber);
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            // Local alias of this; the Number checks below read through the Number property.
            TElXMLCRLIdentifier This = this;
            TElXMLDOMElement Ret;
            TElXMLDOMElement Child;

            if (Document == null)
            {
                throw new EElXMLAdESError(725002, "No XML document available.");
            }

            Ret = Document.CreateElementNS(FNamespaceURI, this.FName);
            FXMLElement = Ret;

            if ((FURI ?? "").Length > 0)
            {
                Ret.set_AttribStrings("URI", FURI);
            }

            // Issuer and IssueTime children are always written, even when their text is empty.
            Child = Document.CreateElementNS(FNamespaceURI, "Issuer");

            if (Formatter != null)
            {
                Formatter.AppendElementWithText(Ret, Child, FIssuer, 0);
            }
            else
            {
                SBXMLUtils.__Global.AddTextToXMLElement(FIssuer, Child);
                Ret.AppendChild(Child);
            }

            Child = Document.CreateElementNS(FNamespaceURI, "IssueTime");

            if (Formatter != null)
            {
                Formatter.AppendElementWithText(Ret, Child, FIssueTime, 0);
            }
            else
            {
                SBXMLUtils.__Global.AddTextToXMLElement(FIssueTime, Child);
                Ret.AppendChild(Child);
            }

            // Number 0 is written as "0", while -1 leaves out the Number child entirely.
            if (This.Number >= 0)
            {
                Child = Document.CreateElementNS(FNamespaceURI, "Number");

                if (Formatter != null)
                {
                    Formatter.AppendElementWithText(Ret, Child, SBStrUtils.__Global.IntToStr(This.Number), 0);
                }
                else
                {
                    SBXMLUtils.__Global.AddTextToXMLElement(SBStrUtils.__Global.IntToStr(This.Number), Child);
                    Ret.AppendChild(Child);
                }
            }

            return Ret;
        }

        public string Issuer { get { return FIssuer; } set { FIssuer = value; } }
        /// <summary>
        /// The raw string is stored unvalidated; an invalid value surfaces only when IssueTimeUTC
        /// parses it.
        /// </summary>
        public string IssueTime { get { return FIssueTime; } set { FIssueTime = value; } }
        public DateTime IssueTimeUTC 
        { 
            get 
            {
                return GetIssueTimeUTC();
            } 
            set 
            {
                SetIssueTimeUTC(value);
            } 
        }
        public int Number { get { return FNumber; } set { FNumber = value; } }
        public string URI { get { return FURI; } set { FURI = value; } }

        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            new internal static readonly MetaClass fInstance;

            public MetaClass() : base()
            {
            }

            public static new MetaClass Instance { get { return fInstance; } }

            public override System.Type ActualType { get { return typeof(TElXMLCRLIdentifier); } }

            public new object @new(short AVersion)
            {
                return new TElXMLCRLIdentifier(AVersion);
            }

            public new object @new(short AVersion, string AName)
            {
                return new TElXMLCRLIdentifier(AVersion, AName);
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLCRLIdentifier(AVersion, AName, SupportedV141);
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }
        }

        /// <summary>
        /// Returns the shared factory for this type.
        /// </summary>
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLCRLIdentifier.MetaClass.Instance;
        }
    }
}
