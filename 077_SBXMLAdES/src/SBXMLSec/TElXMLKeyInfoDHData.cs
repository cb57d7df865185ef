/*
 * Holds the Diffie-Hellman key parameters (P, Q, generator, public value, seed and
 * prime-generation counter) as byte arrays and moves them to and from an XML Signature KeyValue
 * element that wraps an XML Encryption DHKeyValue child. LoadFromXML clears all six fields, checks
 * the outer element, then base64-decodes each recognised child into the matching field. SaveToXML
 * goes the other way, encoding each field and writing only the non-empty ones, optionally through
 * a formatter. A nested singleton MetaClass reports this type and builds instances through either
 * constructor.
 */
namespace SBXMLSec
{
    using System;

    public class TElXMLKeyInfoDHData : TElXMLKeyInfoAsymmetricData
    {
        /// <summary>
        /// The six arrays hold raw decoded bytes; the constructors and the start of LoadFromXML
        /// reset each one to zero length.
        /// </summary>
        protected internal byte[] FP;
        protected internal byte[] FQ;
        protected internal byte[] FGenerator;
        protected internal byte[] FPublicKey;
        protected internal byte[] FSeed;
        protected internal byte[] FPgenCounter;

        /// <summary>
        /// Replaces the whole key state from a KeyValue element; only the public value is
        /// mandatory, so a DHKeyValue holding just Public loads with the other five left at zero
        /// length.
        /// </summary>
        protected internal override void LoadFromXML(SBXMLCore.TElXMLDOMNode Element)
        {
            SBXMLCore.TElXMLDOMElement elm;
            SBXMLCore.TElXMLDOMNode tmp;
            byte[] vb = null;

            // Clearing happens before any check, so a load that throws leaves no values from an
            // earlier load behind.
            SBUtils.__Global.SetLength(ref FP, 0);
            SBUtils.__Global.SetLength(ref FQ, 0);
            SBUtils.__Global.SetLength(ref FGenerator, 0);
            SBUtils.__Global.SetLength(ref FPublicKey, 0);
            SBUtils.__Global.SetLength(ref FSeed, 0);
            SBUtils.__Global.SetLength(ref FPgenCounter, 0);

            if (Element == null)
                throw new SBXMLDefs.EElXMLError(725003, "No XML element available.");

            // The namespace test passes when the namespace is XML-DSig or, failing that, when the
            // prefix is ds; the local name must be exactly KeyValue.
            if (!(Element is SBXMLCore.TElXMLDOMElement) || Element.LocalName != "KeyValue" || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds"))
                throw new SBXMLDefs.EElXMLError(725009, "Invalid XML element.");

            // A KeyValue without a DHKeyValue child fails with code 725010 and the field name as
            // argument.
            elm = __Global.FindChildElementEnc(Element as SBXMLCore.TElXMLDOMElement, "DHKeyValue");
            if (elm == null)
                throw new SBXMLDefs.EElXMLError(725010, "XML element '{0}' not found.", "DHKeyValue");

            try
            {
                // Walks the direct children in document order; if a name repeats, the later child
                // overwrites the earlier one's field.
                tmp = elm.FirstChild;
                while (tmp != null)
                {
                    // Only elements in the XML Encryption namespace or with prefix xenc are read;
                    // text and comments are skipped, and anything else fails with 725008,
                    // including an element from another namespace such as a ds:P child.
                    if (tmp.NodeType == SBXMLCore.TElXMLNodeType.ntElement && (tmp.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#" || tmp.Prefix == "xenc"))
                    {
                        // The text is decoded before the name is checked, so an unknown xenc
                        // element is still decoded and only then rejected with 725009.
                        vb = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(tmp as SBXMLCore.TElXMLDOMElement));
                        if (tmp.LocalName == "P")
                            FP = vb;
                        else if (tmp.LocalName == "Q")
                            FQ = vb;
                        else if (tmp.LocalName == "Generator")
                            FGenerator = vb;
                        else if (tmp.LocalName == "Public")
                            FPublicKey = vb;
                        else if (tmp.LocalName == "Seed")
                            FSeed = vb;
                        else if (tmp.LocalName == "PgenCounter")
                            FPgenCounter = vb;
                        else throw new SBXMLDefs.EElXMLError(725009, "Invalid XML element.");
                    }
                    else if (tmp.NodeType != SBXMLCore.TElXMLNodeType.ntText && tmp.NodeType != SBXMLCore.TElXMLNodeType.ntComment)
                        throw new SBXMLDefs.EElXMLError(725008, "Invalid XML node.");

                    tmp = tmp.NextSibling;
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref vb);
            }

            // A missing or empty Public child leaves FPublicKey at zero length, which is rejected
            // here after the walk.
            if (FPublicKey == null || FPublicKey.Length <= 0)
                throw new SBXMLDefs.EElXMLError(725009, "Invalid XML element.");
        }

        /// <summary>
        /// Builds a detached KeyValue element holding DHKeyValue and returns it; the caller decides
        /// where to attach it in Document.
        /// </summary>
        protected internal override SBXMLCore.TElXMLDOMNode SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter = null)
        {
            if (Document == null)
                throw new SBXMLDefs.EElXMLError(725002, "No XML document available.");

            SBXMLCore.TElXMLDOMElement elm;
            SBXMLCore.TElXMLDOMNode parent_node;
            string sp, sq, sch, spub, ssec, spg;
            sp = null;
            sq = null;
            sch = null;
            spub = null;
            ssec = null;
            spg = null;

            try
            {
                // All six strings are produced before any element is created, each field first
                // passing through ToCryptoBinary and then base64 encoding.
                sp = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FP));
                sq = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FQ));
                sch = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FGenerator));
                spub = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FPublicKey));
                ssec = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FSeed));
                spg = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FPgenCounter));

                parent_node = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");
                elm = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "DHKeyValue");
            
                // With a formatter, the KeyValue element is pushed before the children are added
                // and popped afterwards.
                if (Formatter != null)
                    Formatter.Push(parent_node as SBXMLCore.TElXMLDOMElement);

                // Each parameter is written only when its encoded string is non-empty, so the
                // element order stays P, Q, Generator, Public, Seed, PgenCounter with absent
                // fields left out. Nothing here requires Public, so an object with every field
                // empty produces an empty DHKeyValue.
                if (sp != null && sp.Length > 0)
                {
                    SBXMLCore.TElXMLDOMElement e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "P");
                    // With a formatter, the formatter adds the text and appends the child; without
                    // one, the text is set and the child appended directly.
                    if (Formatter != null)
                        Formatter.AppendElementWithText(elm, e, sp, 1);
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(sp, e);
                        elm.AppendChild(e);
                    }
                }

                if (sq != null && sq.Length > 0)
                {
                    SBXMLCore.TElXMLDOMElement e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Q");
                    if (Formatter != null)
                        Formatter.AppendElementWithText(elm, e, sq, 1);
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(sq, e);
                        elm.AppendChild(e);
                    }
                }

                if (sch != null && sch.Length > 0)
                {
                    SBXMLCore.TElXMLDOMElement e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Generator");
                    if (Formatter != null)
                        Formatter.AppendElementWithText(elm, e, sch, 1);
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(sch, e);
                        elm.AppendChild(e);
                    }
                }

                if (spub != null && spub.Length > 0)
                {
                    SBXMLCore.TElXMLDOMElement e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Public");
                    if (Formatter != null)
                        Formatter.AppendElementWithText(elm, e, spub, 1);
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(spub, e);
                        elm.AppendChild(e);
                    }
                }

                if (ssec != null && ssec.Length > 0)
                {
                    SBXMLCore.TElXMLDOMElement e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Seed");
                    if (Formatter != null)
                        Formatter.AppendElementWithText(elm, e, ssec, 1);
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(ssec, e);
                        elm.AppendChild(e);
                    }
                }

                if (spg != null && spg.Length > 0)
                {
                    SBXMLCore.TElXMLDOMElement e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "PgenCounter");
                    if (Formatter != null)
                        Formatter.AppendElementWithText(elm, e, spg, 1);
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(spg, e);
                        elm.AppendChild(e);
                    }
                }

                // Pop comes before DHKeyValue is attached to KeyValue, closing the Push made
                // above.
                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(parent_node as SBXMLCore.TElXMLDOMElement, elm);
                }
                else
                    parent_node.AppendChild(elm);
            }
            finally
            {
                // The encoded strings are released whether or not building the elements threw.
                SBUtils.__Global.ReleaseString(ref sp);
                SBUtils.__Global.ReleaseString(ref sq);
                SBUtils.__Global.ReleaseString(ref sch);
                SBUtils.__Global.ReleaseString(ref spub);
                SBUtils.__Global.ReleaseString(ref ssec);
                SBUtils.__Global.ReleaseString(ref spg);
            }

            return parent_node;
        }

        /// <summary>
        /// Each field starts at zero length, so LoadFromXML and SaveToXML see empty parameters on a
        /// fresh object rather than stale data.
        /// </summary>
        public TElXMLKeyInfoDHData(bool OwnResources)
            : base(OwnResources)
        {
            SBUtils.__Global.SetLength(ref FP, 0);
            SBUtils.__Global.SetLength(ref FQ, 0);
            SBUtils.__Global.SetLength(ref FGenerator, 0);
            SBUtils.__Global.SetLength(ref FPublicKey, 0);
            SBUtils.__Global.SetLength(ref FSeed, 0);
            SBUtils.__Global.SetLength(ref FPgenCounter, 0);
        }

        /// <summary>
        /// Same initialisation as the other constructor, with the crypto provider manager and
        /// provider passed to the base class.
        /// </summary>
        public TElXMLKeyInfoDHData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
            : base(AOwnResources, Manager, Prov)
        {
            SBUtils.__Global.SetLength(ref FP, 0);
            SBUtils.__Global.SetLength(ref FQ, 0);
            SBUtils.__Global.SetLength(ref FGenerator, 0);
            SBUtils.__Global.SetLength(ref FPublicKey, 0);
            SBUtils.__Global.SetLength(ref FSeed, 0);
            SBUtils.__Global.SetLength(ref FPgenCounter, 0);
        }

        /// <summary>
        /// The six parameter arrays are released before the base class tears down its own state.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArray(ref FP);
            SBUtils.__Global.ReleaseArray(ref FQ);
            SBUtils.__Global.ReleaseArray(ref FGenerator);
            SBUtils.__Global.ReleaseArray(ref FPublicKey);
            SBUtils.__Global.ReleaseArray(ref FSeed);
            SBUtils.__Global.ReleaseArray(ref FPgenCounter);
            base.Destroy();
        }

        /// <summary>
        /// Each property returns the stored array itself, not a copy, so a caller changing its
        /// contents changes what SaveToXML writes.
        /// </summary>
        public byte[] P
        {
            get { return FP; }
        }

        public byte[] Q
        {
            get { return FQ; }
        }

        public byte[] Generator
        {
            get { return FGenerator; }
        }

        public byte[] PublicKey
        {
            get { return FPublicKey; }
        }

        public byte[] Seed
        {
            get { return FSeed; }
        }

        public byte[] PgenCounter
        {
            get { return FPgenCounter; }
        }

        /// <summary>
        /// Returns the shared MetaClass singleton rather than a new instance per call.
        /// </summary>
        public override TElXMLKeyInfoData.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        /// <summary>
        /// Describes TElXMLKeyInfoDHData to code that works through the base MetaClass, reporting
        /// the actual type and creating instances.
        /// </summary>
        public new class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
        {
            /// <summary>
            /// Set once by the static constructor; Instance returns this same object on every call.
            /// </summary>
            internal static readonly MetaClass fInstance;
            public new static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }
            public MetaClass()
            {
            }


            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLKeyInfoDHData);
                }
            }
            static MetaClass()
            {
                fInstance = new SBXMLSec.TElXMLKeyInfoDHData.MetaClass();
            }
            /// <summary>
            /// Mirrors the single-argument constructor.
            /// </summary>
            public override object @new(bool OwnResources)
            {
                return new SBXMLSec.TElXMLKeyInfoDHData(OwnResources);
            }

            /// <summary>
            /// Mirrors the provider-aware constructor and passes manager and provider through
            /// unchanged.
            /// </summary>
            public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
            {
                return new SBXMLSec.TElXMLKeyInfoDHData(AOwnResources, Manager, Prov);
            }
        }
    }
}
