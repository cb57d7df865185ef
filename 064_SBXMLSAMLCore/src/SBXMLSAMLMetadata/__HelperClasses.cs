/*
 * Models pieces of SAML 2.0 metadata as objects that parse themselves from an XML DOM element and
 * write themselves back into a DOM document: an attribute consuming service, an SP SSO descriptor,
 * an encryption method, a plain endpoint record, and a TElSAMLMetadata wrapper that owns the whole
 * document. Loading runs top-down: TElSAMLMetadata parses a stream and picks the root element
 * class. The service and descriptor elements then select their md-namespace children and pass each
 * one to a new child object's LoadFromXML, collecting the children in ArrayLists. Saving mirrors
 * this, with each SaveToXML building its element in the target document and appending the
 * children's output in a fixed order. Optional XML attributes are paired with Use* flags, so an
 * attribute that was absent on load stays absent on save.
 */
using System;
using System.Collections;

using SBUtils;
using SBStrUtils;
using SBRandom;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;
using SBXMLSec;
using SBXMLSAMLCore;

namespace SBXMLSAMLMetadata
{
    /// <summary>
    /// Models one md:AttributeConsumingService: a required integer index, an optional isDefault
    /// flag, at least one ServiceName, and optional ServiceDescription and RequestedAttribute
    /// children, each kept as a SAML element object in its own list.
    /// </summary>
    public class TElSAMLAttributeConsumingServiceElement: TElSAMLElement
	{
        /// <summary>
        /// Written as the required index attribute. Cleanup does not touch it, so Clear leaves the
        /// last value in place until LoadFromXML or the setter replaces it.
        /// </summary>
        protected int FIndex;

        /// <summary>
        /// FUseIsDefault records whether isDefault was present. SaveToXML emits the attribute only
        /// when this flag is true, so loading an element without isDefault and saving it again
        /// produces no isDefault, even though FIsDefault reads false.
        /// </summary>
        protected bool FIsDefault, FUseIsDefault;

        /// <summary>
        /// The three lists hold TElSAMLElement objects, created by LoadFromXML or added by callers
        /// through the read-only list properties. SaveToXML casts each entry back to
        /// TElSAMLElement.
        /// </summary>
        protected ArrayList FServiceNames; 
        
        protected ArrayList FServiceDescriptions;

        protected ArrayList FRequestedAttributes;

        /// <summary>
        /// Shared by Clear and Destroy: resets both flags and hands the three lists to FreeList
        /// without replacing the list fields, so Clear can refill the same lists afterwards.
        /// </summary>
        private void Cleanup()
        {
            FIsDefault = false;
            FUseIsDefault = false;

            SBXMLSAMLCore.__Global.FreeList(FServiceNames);
            SBXMLSAMLCore.__Global.FreeList(FServiceDescriptions);
            SBXMLSAMLCore.__Global.FreeList(FRequestedAttributes);
        }

        public TElSAMLAttributeConsumingServiceElement()
        {
            // A new element starts with an index drawn from SBRndGenerate with a bound of 65536,
            // so it has some index before the caller sets one.
            FIndex = (int)SBRandom.__Global.SBRndGenerate(65536u);
            FIsDefault = false;
            FUseIsDefault = false;

            FServiceNames = new ArrayList();
            FServiceDescriptions = new ArrayList();
            FRequestedAttributes = new ArrayList();
        }

        /// <summary>
        /// Empties the lists through Cleanup, then frees each list object. Each list goes through
        /// an object local because a C# ref argument must be exactly of type object; the result is
        /// then cast and written back to the field.
        /// </summary>
        public override void Destroy()
        {
            Cleanup();
            object Obj = FServiceNames;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FServiceNames = (ArrayList)Obj;
            Obj = FServiceDescriptions;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FServiceDescriptions = (ArrayList)Obj;
            Obj = FRequestedAttributes;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FRequestedAttributes = (ArrayList)Obj;

            base.Destroy();
        }

        public override void Clear()
        {
            Cleanup();
            base.Clear();
        }

        /// <summary>
        /// A null or non-AttributeConsumingService element is rejected before Clear, so in that
        /// case the existing content stays untouched. After Clear, a missing index or zero
        /// ServiceName children throws with the object already partly reloaded.
        /// </summary>
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            if (Element == null)
                throw new SBXMLSAMLCore.EElSAMLError(725003, "No XML element available.");

            if (Element.LocalName != "AttributeConsumingService")
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            Clear();

            FXMLElement = Element;

            // index is mandatory, and a missing attribute throws 725009. The value goes through
            // StrToInt, so index="2" gives FIndex 2.
            TElXMLDOMNode Attr = Element.Attributes.GetNamedItem("index");
            if (Attr != null)
                FIndex = SBStrUtils.__Global.StrToInt(((TElXMLDOMAttr)Attr).Value);
            else
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            // isDefault is optional. When it exists, its text is parsed by XMLStrToBool and the
            // presence flag is set so SaveToXML writes it back.
            Attr = Element.Attributes.GetNamedItem("isDefault");
            if (Attr != null)
            {
                FIsDefault = SBXMLSAMLCore.__Global.XMLStrToBool(((TElXMLDOMAttr)Attr).Value);
                FUseIsDefault = true;
            }

            // Each child kind gets its own namespace map and node set. Both are freed in the
            // finally block even when a child's LoadFromXML throws, and ElSet is reassigned by the
            // next block's SelectNodes.
            TElXMLNamespaceMap NSMap = new TElXMLNamespaceMap();
            TElXMLNodeSet ElSet = null;
            try
            {
                // The md prefix is bound only for the XPath expression, so the source document may
                // use any prefix for the metadata namespace.
                NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
                ElSet = Element.SelectNodes("md:ServiceName", NSMap);
                if (ElSet != null)
                {
                    TElSAMLElement El;
                    // If a child fails to load, the exception leaves this loop before that child
                    // is added; children added earlier stay in the list.
                    for (int i = 0; i <= ElSet.Count - 1; i++)
                    {
                        El = new TElSAMLServiceNameElement();
                        El.LoadFromXML(ElSet.get_NodeDefault(i) as TElXMLDOMElement);
                        FServiceNames.Add(El);
                    }
                }
            }
            finally
            {
                object Obj = ElSet;
                SBUtils.__Global.FreeAndNil(ref Obj);
                ElSet = (TElXMLNodeSet)Obj;
                Obj = NSMap;
                SBUtils.__Global.FreeAndNil(ref Obj);
                NSMap = (TElXMLNamespaceMap)Obj;
            }

            // At least one ServiceName is required. The count is checked only after the finally
            // block has released the node set and the map.
            if (FServiceNames.Count < 1)
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            // ServiceDescription children are optional; finding none leaves the list empty.
            NSMap = new TElXMLNamespaceMap();
            try
            {
                NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
                ElSet = Element.SelectNodes("md:ServiceDescription", NSMap);
                if (ElSet != null)
                {
                    TElSAMLElement El;
                    for (int i = 0; i <= ElSet.Count - 1; i++)
                    {
                        El = new TElSAMLServiceDescriptionElement();
                        El.LoadFromXML(ElSet.get_NodeDefault(i) as TElXMLDOMElement);
                        FServiceDescriptions.Add(El);
                    }
                }
            }
            finally
            {
                object Obj = ElSet;
                SBUtils.__Global.FreeAndNil(ref Obj);
                ElSet = (TElXMLNodeSet)Obj;
                Obj = NSMap;
                SBUtils.__Global.FreeAndNil(ref Obj);
                NSMap = (TElXMLNamespaceMap)Obj;
            }

            // RequestedAttribute children are optional as well and are parsed by their own element
            // class.
            NSMap = new TElXMLNamespaceMap();
            try
            {
                NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
                ElSet = Element.SelectNodes("md:RequestedAttribute", NSMap);
                if (ElSet != null)
                {
                    TElSAMLElement El;
                    for (int i = 0; i <= ElSet.Count - 1; i++)
                    {
                        El = new TElSAMLRequestedAttributeElement();
                        El.LoadFromXML(ElSet.get_NodeDefault(i) as TElXMLDOMElement);
                        FRequestedAttributes.Add(El);
                    }
                }
            }
            finally
            {
                object Obj = ElSet;
                SBUtils.__Global.FreeAndNil(ref Obj);
                ElSet = (TElXMLNodeSet)Obj;
                Obj = NSMap;
                SBUtils.__Global.FreeAndNil(ref Obj);
                NSMap = (TElXMLNamespaceMap)Obj;
            }
        }

        /// <summary>
        /// Creates the element in the metadata namespace of Document and returns it unattached, so
        /// the caller must append it. Children are saved with the one-argument SaveToXML overload.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement Element = SBXMLSAMLCore.__Global.CreateElementNS(Document,
                "urn:oasis:names:tc:SAML:2.0:metadata", "AttributeConsumingService");
            // index is always written, as a decimal string.
            Element.SetAttribute("index", SBStrUtils.__Global.IntToStr(FIndex));
            if (FUseIsDefault)
                Element.SetAttribute("isDefault", SBXMLSAMLCore.__Global.BoolToXMLStr(FIsDefault));

            // Applies the same one-ServiceName rule as LoadFromXML. The check runs after the
            // element and its attributes are created, and the throw discards that element.
            if (FServiceNames.Count < 1)
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            TElXMLDOMElement SubEl;
            // Children are written grouped by kind: names first, then descriptions, then requested
            // attributes, whatever order they had in the source XML.
            for (int i = 0; i <= FServiceNames.Count - 1; i++)
            {
                SubEl = (FServiceNames[i] as SBXMLSAMLCore.TElSAMLElement).SaveToXML(Document);
                Element.AppendChild(SubEl);
            }

            for (int i = 0; i <= FServiceDescriptions.Count - 1; i++)
            {
                SubEl = (FServiceDescriptions[i] as SBXMLSAMLCore.TElSAMLElement).SaveToXML(Document);
                Element.AppendChild(SubEl);
            }

            for (int i = 0; i <= FRequestedAttributes.Count - 1; i++)
            {
                SubEl = (FRequestedAttributes[i] as SBXMLSAMLCore.TElSAMLElement).SaveToXML(Document);
                Element.AppendChild(SubEl);
            }

            return Element;
        }

        public int Index
        {
            get { return FIndex; }
            set { FIndex = value; }
        }

        public bool IsDefault
        {
            get { return FIsDefault; }
            set { FIsDefault = value; }
        }

        /// <summary>
        /// IsDefault appears in saved XML only while this is true.
        /// </summary>
        public bool UseIsDefault
        {
            get { return FUseIsDefault; }
            set { FUseIsDefault = value; }
        }

        /// <summary>
        /// The properties return the live list fields, so adding or removing entries changes what
        /// SaveToXML writes.
        /// </summary>
        public ArrayList ServiceNames { get { return FServiceNames; } }

        public ArrayList ServiceDescriptions { get { return FServiceDescriptions; } }

        public ArrayList RequestedAttributes { get { return FRequestedAttributes; } }
    }

    /// <summary>
    /// Models an md:SPSSODescriptor on top of TElSAMLSSODescriptorType: two optional boolean
    /// attributes, each with a presence flag, at least one AssertionConsumerService, and any number
    /// of AttributeConsumingService children.
    /// </summary>
    public class TElSAMLSPSSODescriptorElement: TElSAMLSSODescriptorType
	{
        protected bool FAuthnRequestsSigned,
            FUseAuthnRequestsSigned;

        protected bool FWantAssertionsSigned,
            FUseWantAssertionsSigned;

        protected ArrayList FAssertionConsumerServices;

        protected ArrayList FAttributeConsumingServices;

        /// <summary>
        /// Shared by Clear and Destroy: resets all four flags and passes both child lists to
        /// FreeList, keeping the list fields for reuse.
        /// </summary>
        private void Cleanup()
        {
            FAuthnRequestsSigned = false;
            FUseAuthnRequestsSigned = false;

            FWantAssertionsSigned = false;
            FUseWantAssertionsSigned = false;

            SBXMLSAMLCore.__Global.FreeList(FAssertionConsumerServices);
            SBXMLSAMLCore.__Global.FreeList(FAttributeConsumingServices);
        }

        public TElSAMLSPSSODescriptorElement()
        {
            FElementName = "SPSSODescriptor";

            FAuthnRequestsSigned = false;
            FUseAuthnRequestsSigned = false;
            FWantAssertionsSigned = false;
            FUseWantAssertionsSigned = false;

            FAssertionConsumerServices = new ArrayList();
            FAttributeConsumingServices = new ArrayList();
        }

        /// <summary>
        /// Frees both lists through object locals, which a ref argument of type object requires,
        /// and releases the element name before the base class tears down.
        /// </summary>
        public override void Destroy()
        {
            Cleanup();
            object Obj = FAssertionConsumerServices;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FAssertionConsumerServices = (ArrayList)Obj;
            Obj = FAttributeConsumingServices;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FAttributeConsumingServices = (ArrayList)Obj;
            SBUtils.__Global.ReleaseString(ref FElementName);

            base.Destroy();
        }

        public override void Clear()
        {
            Cleanup();
            base.Clear();
        }

        /// <summary>
        /// base.LoadFromXML runs first with the same element. This class then reads its two
        /// optional attributes and its two child lists on top.
        /// </summary>
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            base.LoadFromXML(Element);

            // AuthnRequestsSigned and WantAssertionsSigned follow the same pattern: XMLStrToBool
            // parses the value, and the Use* flag is set only when the attribute exists.
            TElXMLDOMNode Attr = Element.Attributes.GetNamedItem("AuthnRequestsSigned");
            if (Attr != null)
            {
                FAuthnRequestsSigned = SBXMLSAMLCore.__Global.XMLStrToBool(((TElXMLDOMAttr)Attr).Value);
                FUseAuthnRequestsSigned = true;
            }

            Attr = Element.Attributes.GetNamedItem("WantAssertionsSigned");
            if (Attr != null)
            {
                FWantAssertionsSigned = SBXMLSAMLCore.__Global.XMLStrToBool(((TElXMLDOMAttr)Attr).Value);
                FUseWantAssertionsSigned = true;
            }

            TElSAMLElement El;
            TElXMLNamespaceMap NSMap = new TElXMLNamespaceMap();
            TElXMLNodeSet ElSet = null;
            try
            {
                NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
                // Each AssertionConsumerService child becomes a
                // TElSAMLAssertionConsumerServiceElement. The node set and the map are freed in
                // the finally block, including when a child throws.
                ElSet = Element.SelectNodes("md:AssertionConsumerService", NSMap);
                if (ElSet != null)
                {
                    for (int i = 0; i <= ElSet.Count - 1; i++)
                    {
                        El = new TElSAMLAssertionConsumerServiceElement();
                        El.LoadFromXML(ElSet.get_NodeDefault(i) as TElXMLDOMElement);
                        FAssertionConsumerServices.Add(El);
                    }
                }
            }
            finally
            {
                object Obj = ElSet;
                SBUtils.__Global.FreeAndNil(ref Obj);
                ElSet = (TElXMLNodeSet)Obj;
                Obj = NSMap;
                SBUtils.__Global.FreeAndNil(ref Obj);
                NSMap = (TElXMLNamespaceMap)Obj;
            }

            // At least one AssertionConsumerService is required; zero throws 725009 after the
            // first node set is freed.
            if (FAssertionConsumerServices.Count < 1)
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            NSMap = new TElXMLNamespaceMap();
            try
            {
                NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
                ElSet = Element.SelectNodes("md:AttributeConsumingService", NSMap);
                if (ElSet != null)
                {
                    for (int i = 0; i <= ElSet.Count - 1; i++)
                    {
                        // Each child is parsed by
                        // TElSAMLAttributeConsumingServiceElement.LoadFromXML, so its mandatory
                        // index and ServiceName rules apply here too and can abort the whole
                        // descriptor load.
                        El = new TElSAMLAttributeConsumingServiceElement();
                        El.LoadFromXML(ElSet.get_NodeDefault(i) as TElXMLDOMElement);
                        FAttributeConsumingServices.Add(El);
                    }
                }
            }
            finally
            {
                object Obj = ElSet;
                SBUtils.__Global.FreeAndNil(ref Obj);
                ElSet = (TElXMLNodeSet)Obj;
                Obj = NSMap;
                SBUtils.__Global.FreeAndNil(ref Obj);
                NSMap = (TElXMLNamespaceMap)Obj;
            }
        }

        /// <summary>
        /// Starts from the element that base.SaveToXML builds, then adds the SP attributes and
        /// appends the children. AssertionConsumerService elements always come before
        /// AttributeConsumingService ones.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement Element = base.SaveToXML(Document, Formatter);

            // An attribute whose Use* flag is false is left out entirely rather than written as
            // false.
            if (FUseAuthnRequestsSigned)
                Element.SetAttribute("AuthnRequestsSigned", SBXMLSAMLCore.__Global.BoolToXMLStr(FAuthnRequestsSigned));

            if (FUseWantAssertionsSigned)
                Element.SetAttribute("WantAssertionsSigned", SBXMLSAMLCore.__Global.BoolToXMLStr(FWantAssertionsSigned));

            if (FAssertionConsumerServices.Count < 1)
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            TElXMLDOMElement SubEl;
            for (int i = 0; i <= FAssertionConsumerServices.Count - 1; i++)
            {
                // When FAutoAssignIndexes is set, each assertion consumer service is renumbered by
                // position before it is saved. With three entries they get _Index 1, 2 and 3,
                // replacing any earlier values, and the new numbers stay on the objects after the
                // call.
                if (FAutoAssignIndexes)
                    (FAssertionConsumerServices[i] as TElSAMLAssertionConsumerServiceElement)._Index = i + 1;

                SubEl = (FAssertionConsumerServices[i] as SBXMLSAMLCore.TElSAMLElement).SaveToXML(Document);
                Element.AppendChild(SubEl);
            }

            for (int i = 0; i <= FAttributeConsumingServices.Count - 1; i++)
            {
                SubEl = (FAttributeConsumingServices[i] as SBXMLSAMLCore.TElSAMLElement).SaveToXML(Document);
                Element.AppendChild(SubEl);
            }

            return Element;
        }

        public bool AuthnRequestsSigned
        {
            get { return FAuthnRequestsSigned; }
            set { FAuthnRequestsSigned = value; }
        }

        public bool UseAuthnRequestsSigned
        {
            get { return FUseAuthnRequestsSigned; }
            set { FUseAuthnRequestsSigned = value; }
        }

        public bool WantAssertionsSigned
        {
            get { return FWantAssertionsSigned; }
            set { FWantAssertionsSigned = value; }
        }

        public bool UseWantAssertionsSigned 
        {
            get { return FUseWantAssertionsSigned; }
            set { FUseWantAssertionsSigned = value; }
        }

        public ArrayList AssertionConsumerServices { get { return FAssertionConsumerServices; } }

        public ArrayList AttributeConsumingServices { get { return FAttributeConsumingServices; } }
    }

    /// <summary>
    /// Models an EncryptionMethod entry: an Algorithm attribute plus optional KeySize, OAEPparams
    /// and DigestMethod children. Empty strings, a key size of zero or below, and empty byte arrays
    /// stand for absent parts.
    /// </summary>
    public class TElSAMLEncryptionMethodType: TElSAMLElement {
        protected string FAlgorithm;

        protected int FKeySize;

        protected byte[] FOAEPparams;

        protected string FDigestMethod;

        /// <summary>
        /// The setter stores the result of CloneArray(Value) rather than Value itself, while the
        /// getter hands out the stored array as is.
        /// </summary>
        protected void SetOAEPparams(byte[] Value)
        {
            FOAEPparams = SBUtils.__Global.CloneArray(Value);
        }

        public TElSAMLEncryptionMethodType()
        {
            FAlgorithm = SBXMLDefs.__Global.EmptyXMLString;
            FDigestMethod = SBXMLDefs.__Global.EmptyXMLString;
            // OAEPparams starts as an empty array rather than null; IsEmpty and SaveToXML treat
            // null and empty alike.
            SBUtils.__Global.SetLength(ref FOAEPparams, 0);
            FKeySize = 0;
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArray(ref FOAEPparams);
            SBUtils.__Global.ReleaseString(ref FAlgorithm);
            SBUtils.__Global.ReleaseString(ref FDigestMethod);

            base.Destroy();
        }

        public override void Clear()
        {
            base.Clear();
            
            FAlgorithm = SBXMLDefs.__Global.EmptyXMLString;
            FKeySize = 0;
            SBUtils.__Global.SetLength(ref FOAEPparams, 0);
            FDigestMethod = SBXMLDefs.__Global.EmptyXMLString;
        }

        /// <summary>
        /// Returns true only when all four parts are absent, counting null and empty alike and any
        /// KeySize of zero or below as absent. This matches SaveToXML, which writes KeySize only
        /// above zero. For example, empty Algorithm, KeySize -1, no params and no digest gives
        /// true, while KeySize 128 alone gives false.
        /// </summary>
        public bool IsEmpty()
        {
            return (((FAlgorithm == null) || (FAlgorithm.Length == 0)) &&
                (FKeySize <= 0) &&
                ((FOAEPparams == null) || (((System.Array)FOAEPparams).Length == 0)) &&
                ((FDigestMethod == null) || (FDigestMethod.Length == 0)));
        }

        /// <summary>
        /// Clears before checking Element, so a null or misnamed element still leaves the object
        /// emptied when the exception is thrown. Errors here use the XML encryption exception
        /// types, not EElSAMLError.
        /// </summary>
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            Clear();

            if (Element == null)
                throw new SBXMLDefs.EElXMLEncryptedDataStructureError(725003, "No XML element available.");            

            if (Element.LocalName != "EncryptionMethod")
                throw new SBXMLDefs.EElXMLEncryptedDataStructureError(725009, "Invalid XML element.");

            FXMLElement = Element;
            FAlgorithm = Element.get_AttribStrings("Algorithm");

            // Each child is optional, and a missing one keeps the value Clear set. KeySize text is
            // trimmed before StrToInt, so " 256 " yields 256.
            TElXMLDOMElement El = SBXMLSec.__Global.FindChildElementEnc(Element, "KeySize");
            if (El != null)
                FKeySize = SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringTrim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(El)));

            El = SBXMLSec.__Global.FindChildElementEnc(Element, "OAEPparams");
            // OAEPparams arrives as Base64 text decoded to bytes; SaveToXML encodes it back with
            // ConvertToBase64String.
            if (El != null)
                FOAEPparams = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(El));

            // DigestMethod is looked up with the signature-side finder, and only its Algorithm
            // attribute is kept. This mirrors SaveToXML, which writes DigestMethod in the xmldsig
            // namespace while KeySize and OAEPparams use xmlenc.
            El = SBXMLSec.__Global.FindChildElementSig(Element, "DigestMethod");
            if (El != null)
                FDigestMethod = El.get_AttribStrings("Algorithm");
        }

        /// <summary>
        /// A null Document throws before anything is built. The new element becomes FXMLElement and
        /// is returned unattached. Each part is written only when present, in the fixed order
        /// KeySize, OAEPparams, DigestMethod.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement El;
            string t = null;

            if (Document == null)
                throw new SBXMLDefs.EElXMLEncryptionError(725002, "No XML document available.");

            TElXMLDOMElement Element = Document.CreateElementNS("urn:oasis:names:tc:SAML:2.0:metadata", "EncryptionMethod");
            FXMLElement = Element;

            if ((FAlgorithm != null) && (FAlgorithm.Length > 0))
                Element.set_AttribStrings("Algorithm", FAlgorithm);

            try
            {
                if (KeySize > 0)
                {
                    El = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "KeySize");
                    t = SBStrUtils.__Global.IntToStr(FKeySize);
                    // With a Formatter, the formatter appends the child together with its text.
                    // Without one, the text is added to the child and the child is appended
                    // directly.
                    if (Formatter != null)
                        Formatter.AppendElementWithText(Element, El, t, 0);
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(t, El);
                        Element.AppendChild(El);
                    }
                }

                if ((FOAEPparams != null) && (((System.Array)FOAEPparams).Length > 0))
                {
                    El = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "OAEPparams");
                    t = SBXMLUtils.__Global.ConvertToBase64String(FOAEPparams);
                    if (Formatter != null)
                        Formatter.AppendElementWithText(Element, El, t, 1);
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(t, El);
                        Element.AppendChild(El);
                    }
                }

                if ((FDigestMethod != null) && (FDigestMethod.Length > 0))
                {
                    El = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
                    El.set_AttribStrings("Algorithm", FDigestMethod);
                    if (Formatter != null)
                        Formatter.AppendElement(Element, El);
                    else
                        Element.AppendChild(El);
                }
            }
            finally
            {
                // t holds the last text written and is released whether or not a formatter call
                // throws.
                SBUtils.__Global.ReleaseString(ref t);
            }

            return Element;
        }

        public string Algorithm
        {
            get { return FAlgorithm; }
            set { FAlgorithm = value; }
        }

        public int KeySize
        {
            get { return FKeySize; }
            set { FKeySize = value; }
        }

        public byte[] OAEPparams
        {
            get { return FOAEPparams; }
            set { SetOAEPparams(value); }
        }

        public string DigestMethod
        {
            get { return FDigestMethod; }
            set { FDigestMethod = value; }
        }
    }

    /// <summary>
    /// Wraps a whole metadata document. It owns the DOM document used for loading and the typed
    /// root element built from it, and it optionally owns the security handler passed to the root
    /// on save.
    /// </summary>
    public class TElSAMLMetadata: SBUtils.TSBDisposableBase
    {
        private TElXMLDOMDocument FDoc;

        private TElSAMLMetadataRootElement FRootElement;

        /// <summary>
        /// True only after LoadFromStream has parsed and loaded a root element; Clear and a failed
        /// load set it back to false.
        /// </summary>
        private bool FLoaded;

        /// <summary>
        /// When FOwnHandler is true, Destroy frees FHandler as well. The parameterless constructor
        /// leaves it false, so the caller keeps ownership of any handler it assigns.
        /// </summary>
        private bool FOwnHandler;
        private SBXMLSAMLCore.TElSAMLSecurityHandler FHandler;

        public TElSAMLMetadata(): base()
	    {
            FDoc = new TElXMLDOMDocument();
            FRootElement = null;
            FOwnHandler = false;
	    }

        public TElSAMLMetadata(bool OwnHandler): base()
	    {
            FDoc = new TElXMLDOMDocument();
            FRootElement = null;
            FOwnHandler = OwnHandler;
	    }

        /// <summary>
        /// Frees the root element, the handler only when owned, and the document. Whatever object
        /// RootElement was last set to is freed here, so assigning one hands it over to this
        /// wrapper.
        /// </summary>
        public override void Destroy()
        {
            object Obj;
            if (FRootElement != null)
            {
                Obj = FRootElement;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FRootElement = (TElSAMLMetadataRootElement)Obj;
            }
            if (FOwnHandler && (FHandler != null))
            {
                Obj = FHandler;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FHandler = (SBXMLSAMLCore.TElSAMLSecurityHandler)Obj;
            }

            Obj = FDoc;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FDoc = (TElXMLDOMDocument)Obj;

            base.Destroy();
        }

        /// <summary>
        /// Frees the root element and the document, then creates a new empty document and marks the
        /// object unloaded. Handler and its ownership flag are kept.
        /// </summary>
        public void Clear()
        {
            object Obj;
            if (FRootElement != null)
            {
                Obj = FRootElement;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FRootElement = (TElSAMLMetadataRootElement)Obj;
            }
            
            Obj = FDoc;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FDoc = (TElXMLDOMDocument)Obj;

            FDoc = new TElXMLDOMDocument();
            FLoaded = false;
        }

        /// <summary>
        /// Parses Strm into FDoc, asks TElSAMLMetadataRootElement.DetectType which root class fits
        /// the document element, then creates that class and loads it from the element. Any type
        /// other than a single or multiple entity descriptor throws 725009. Every exception,
        /// whether from parsing, detection or loading, sets Loaded to false and is rethrown with a
        /// bare throw, which keeps its stack trace.
        /// </summary>
        public void LoadFromStream(System.IO.Stream Strm)
        {
            try
            {
                FDoc.LoadFromStream(Strm);

                TSBSAMLMetaRootElementType Tp = TElSAMLMetadataRootElement.DetectType(FDoc.DocumentElement);
                switch (Tp)
                {
                    case TSBSAMLMetaRootElementType.mretSingleEntity:
                        {
                            FRootElement = new TElSAMLEntityDescriptorElement();
                            break;
                        }
                    case TSBSAMLMetaRootElementType.mretMultipleEntities:
                        {
                            FRootElement = new TElSAMLEntitiesDescriptorElement();
                            break;
                        }
                    default:
                        throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");
                }
                FRootElement.LoadFromXML(FDoc.DocumentElement);

                FLoaded = true;
            }
            catch 
            {
                FLoaded = false;
                throw;
            }
        }

        /// <summary>
        /// Writes through a temporary document rather than FDoc, and frees it in the finally block
        /// after the stream write or any failure. RootElement must be set, by a load or by the
        /// setter, before this call.
        /// </summary>
        public void SaveToStream(System.IO.Stream Strm)
        {
            TElXMLDOMDocument Doc = new TElXMLDOMDocument();
            try
            {
                // The current Handler is assigned to the root on every save, so changing Handler
                // between saves takes effect on the next call.
                FRootElement.Handler = FHandler;
                Doc.AppendChild(FRootElement.SaveToXML(Doc));

                Doc.SaveToStream(Strm);
            }
            finally
            {
                object Obj = Doc;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Doc = (TElXMLDOMDocument)Obj;
            }
        }

        public SBXMLSAMLCore.TElSAMLSecurityHandler Handler
        {
            get { return FHandler; }
            set { FHandler = value; }
        }

        public bool Loaded { get { return FLoaded; } }

        public TElSAMLMetadataRootElement RootElement
        {
            get { return FRootElement; }
            set { FRootElement = value; }
        }
    }

    /// <summary>
    /// A plain record of endpoint values with no XML code of its own. _Index starts at -1, Location
    /// at an empty string, Binding at zero and IsDefault at false.
    /// </summary>
    public class TElSAMLEndpoint : SBUtils.TSBDisposableBase
    {
        private short FBinding;

        private string FLocation;

        private int FIndex;
        private bool FIsDefault;

        public TElSAMLEndpoint()
        {
            FLocation = SBStrUtils.__Global.EmptyString;
            FIndex = -1;
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FLocation);

            base.Destroy();
        }

        public short Binding
        {
            get { return FBinding; }
            set { FBinding = value; }
        }

        public string Location
        {
            get { return FLocation; }
            set { FLocation = value; }
        }

        public int _Index
        {
            get { return FIndex; }
            set { FIndex = value; }
        }

        public bool IsDefault
        {
            get { return FIsDefault; }
            set { FIsDefault = value; }
        }
    }
}
