/*
 * Models an Include element that names data by URI and feeds that data into a hash. LoadFromXML
 * and SaveToXML handle only the URI and referencedData attributes. URIData, URINode and
 * URIReference are assigned by the caller, and ProcessIncludeData picks among them in that order
 * of precedence. With referencedData set, the hashed data is the output of a ds:Reference
 * transform chain instead of the node's own canonical XML.
 */
using System;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBStrUtils;
using SBXMLSec;
using SBXMLUtils;
using SBHashFunction;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBXMLUtils.__Global;
using static SBXMLDefs.__Global;

namespace SBXMLAdES
{
    public class TElXMLInclude : TElXMLAdESElement
    {
        /// <summary>
        /// When true, URINode or URIReference is handled as a Reference whose transformed target is
        /// hashed. When false, the node's own canonical XML is hashed.
        /// </summary>
        protected bool FReferencedData;
        protected string FURI;
        /// <summary>
        /// If these bytes are non-empty, ProcessIncludeData hashes them directly and ignores the
        /// node and the reference.
        /// </summary>
        protected byte[] FURIData;
        /// <summary>
        /// Neither this node nor FURIReference is read from or written to XML. Both must be
        /// assigned before ProcessIncludeData.
        /// </summary>
        protected TElXMLDOMNode FURINode;
        protected TElXMLReference FURIReference;

        public TElXMLInclude(short AVersion): this(AVersion, @"Include", false)
        {
        }

        public TElXMLInclude(short AVersion, string AName): this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// Every field starts empty. Version, name and the V1.4.1 flag are handled by the base
        /// element.
        /// </summary>
        public TElXMLInclude(short AVersion, string AName, bool SupportedV141): base(AVersion, AName, SupportedV141)
        {
            FURI = EmptyXMLString;
            SetLength(ref FURIData, 0);
            FURINode = null;
            FURIReference = null;
            FReferencedData = false;
        }

        public override void Destroy()
        {
            ReleaseString(ref FURI);
            ReleaseArray(ref FURIData);
            // The node and reference are only dropped here; they are not freed.
            FURINode = null;
            FURIReference = null;
            base.Destroy();
        }

        public override void Clear()
        {
            base.Clear();
            FURI = EmptyXMLString;
            SetLength(ref FURIData, 0);
            FURINode = null;
            FURIReference = null;
            FReferencedData = false;
        }

        /// <summary>
        /// Only the URI counts: a null or empty URI reports empty even when URIData or URINode is
        /// set.
        /// </summary>
        public override bool IsEmpty()
        {
            return (FURI?.Length ?? 0) == 0;
        }

        /// <summary>
        /// Clear runs first, so a failed load leaves the include empty, not partly filled.
        /// </summary>
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            Clear();

            String lPnt;
            if (Element == null)
                throw new EElXMLAdESError(725003, "No XML element available.");

            // The local name is matched case-insensitively, while the namespace must match
            // exactly.
            if (!(Element is TElXMLDOMElement) || 
                StringToLowerInvariant(Element.LocalName) != StringToLowerInvariant(this.FName) ||
                Element.NamespaceURI != FNamespaceURI)
                throw new EElXMLAdESError(725009, "Invalid XML element.");

            FXMLElement = Element;

            // After trimming and lower-casing, only "true" or "1" turn the flag on. For example "
            // TRUE " gives true, while "yes" or a missing attribute gives false.
            lPnt = StringToLowerInvariant(StringTrim(Element.get_AttribStrings(@"referencedData")));
            FReferencedData = ((lPnt == @"true") || (lPnt == @"1"));
            // A lower-case "uri" attribute is used only when "URI" is missing or empty.
            FURI = Element.get_AttribStrings(@"URI");
            if ((FURI?.Length ?? 0) == 0)
                FURI = Element.get_AttribStrings(@"uri");

            ReleaseString(ref lPnt);
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new EElXMLAdESError(725002, "No XML document available.");

            TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = result;

            // The URI attribute is always written, even when empty.
            result.set_AttribStrings(@"URI", FURI);
            // If the flag is set, referencedData="true" is written. If not, "false" is written
            // only when a URIReference exists or URINode is an element (node type 1) named
            // reference in the XML-DSig namespace. Otherwise the attribute is omitted.
            if (this.ReferencedData)
            {
                result.set_AttribStrings(@"referencedData", @"true");
            }
            else if ((URIReference != null) || 
                ((URINode != null && URINode.NodeType == 1 && (URINode as TElXMLDOMElement).NamespaceURI == @"http://www.w3.org/2000/09/xmldsig#") &&
                (StringToLowerInvariant((URINode as TElXMLDOMElement).LocalName) == @"reference")))
            {
                result.set_AttribStrings(@"referencedData", @"false");
            }

            return result;
        }

        /// <summary>
        /// Adds the included data to HashFunc; it does not call Finish. Callers can therefore hash
        /// several includes into one digest.
        /// </summary>
        public void ProcessIncludeData(short CanonicalizationMethod, TElHashFunction HashFunc)
        {
            string strData = null;
            TElXMLReference reference;
            byte[] s = EmptyArray();
            TElXMLDOMNode node;

            try
            {
                // Sources are tried in order: raw URIData, then URINode, then URIReference. If
                // none is present, error 726281 is raised.
                if ((FURIData?.Length ?? 0) > 0)
                    s = FURIData;
                else if (URINode != null)
                {
                    if (!this.FReferencedData)
                    {
                        // Without referencedData, the node's own outer XML is canonicalized with
                        // the given method and hashed as UTF-8.
                        strData = URINode.GetOuterXMLCanonical(CanonicalizationMethod);
                        s = StrToUTF8(strData);
                    }
                    else
                    {
                        // A referenced node must be an element (node type 1), because it is parsed
                        // as a Reference.
                        if (URINode.NodeType != 1)
                            throw new EElXMLAdESError(726282, "Include has a wrong context.");

                        reference = new TElXMLReference();
                        try
                        {
                            reference.LoadFromXML(URINode as TElXMLDOMElement);
                            node = null;
                            // An empty Reference URI selects the whole document's root element.
                            // Otherwise the target is found by the id taken from a local URI. A
                            // URI that yields no id or no matching element leaves node null.
                            if ((reference.URI?.Length ?? 0) == 0)
                            {
                                node = URINode.OwnerDocument.DocumentElement;
                            }
                            else if (ExtractIdFromLocalURI(reference.URI, out strData) && (strData?.Length ?? 0) > 0)
                                node = FindElementById(URINode.OwnerDocument.DocumentElement, strData);

                            if (node == null)
                                throw new EElXMLAdESError(725505, "Reference requires a context");

                            // The Reference's own transform chain turns the target node into the
                            // bytes to hash.
                            s = reference.TransformChain.TransformData(node, CanonicalizationMethod);
                        }
                        finally
                        {
                            // The temporary Reference is freed in every case, including when a
                            // transform throws.
                            object obj = reference;
                            FreeAndNil(ref obj);
                            reference = null;
                        }
                    }
                }
                else
                {
                    if (FURIReference != null)
                    {
                        // A bare URIReference is accepted only when referencedData is set.
                        if (!this.FReferencedData)
                            throw new EElXMLAdESError(726282, "Include has a wrong context.");

                        // The Reference does its own hashing into HashFunc. The early return skips
                        // the Update below.
                        FURIReference.ProcessData(HashFunc, CanonicalizationMethod);
                        return;
                    }
                    else
                        throw new EElXMLAdESError(726281, "Include require context.");
                }

                // Empty data adds nothing to the hash.
                if ((s?.Length ?? 0) > 0)
                    HashFunc.Update(s, 0, s?.Length ?? 0);
            }
            finally
            {
                ReleaseArray(ref s);
                ReleaseString(ref strData);
            }
        }

        public bool ReferencedData
        {
            get { return FReferencedData; }
            set { FReferencedData = value; }
        }

        public string URI
        {
            get { return FURI; }
            set { FURI = value; }
        }

        public byte[] URIData
        {
            get { return FURIData; }
            set { FURIData = value; }
        }

        public TElXMLDOMNode URINode
        {
            get { return FURINode; }
            set { FURINode = value; }
        }

        public TElXMLReference URIReference
        {
            get { return FURIReference; }
            set { FURIReference = value; }
        }

        /// <summary>
        /// Returns the one shared MetaClass instance instead of creating a new one per call.
        /// </summary>
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly MetaClass fInstance;

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get { return fInstance; }
            }

            public override Type ActualType
            {
                get { return typeof(TElXMLInclude); }
            }

            public object @new(short AVersion)
            {
                return new TElXMLInclude(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLInclude(AVersion, AName);
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLInclude(AVersion, AName, SupportedV141);
            }
        }
    }
}
