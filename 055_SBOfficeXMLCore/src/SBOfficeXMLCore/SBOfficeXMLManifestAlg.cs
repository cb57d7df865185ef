/*
 * Maps three encryption-related elements of the OpenDocument manifest namespace (algorithm,
 * key-derivation and start-key-generation) to typed fields and back. Each LoadFromXML first calls
 * Clear, then checks the element's local name and namespace URI, keeps the element in FXMLElement,
 * and reads attributes through GetManifestAttribute. Each SaveToXML builds a fresh element in that
 * namespace, records it as FXMLElement and writes the fields back as attributes. Byte arrays
 * travel as base64 text, and a key size of -1 means "not present", so that attribute is left out
 * on save. Public property setters go through private Set methods that raise FModified, while
 * Clear and LoadFromXML assign the fields directly.
 */
using SBXMLCore;
using SBUtils;
using SBXMLUtils;
using SBOfficeCommon;
using static SBXMLDefs.__Global;
using static SBUtils.__Global;
using static SBXMLUtils.__Global;
using static SBStrUtils.__Global;
using static SBOfficeXMLCore.__Global;

namespace SBOfficeXMLCore
{
    /// <summary>
    /// Holds the algorithm-name and initialisation-vector attributes of a manifest algorithm
    /// element, with the vector kept as decoded bytes.
    /// </summary>
    public class TElOpenOfficeXMLManifestAlgorithm : TElOfficeOpenXMLElement
    {
        /// <summary>
        /// Raw initialisation-vector bytes; they are base64-decoded on load and base64-encoded on
        /// save.
        /// </summary>
        private byte[] FIV;
        private string FAlgorithmName;
        private void SetAlgorithmName(string Value)
        {
            FAlgorithmName = Value;
            FModified = true;
        }

        /// <summary>
        /// Stores the result of CloneArray rather than the caller's reference, then flags the
        /// element as changed.
        /// </summary>
        private void SetIV(byte[] Value)
        {
            FIV = CloneArray(Value);
            FModified = true;
        }
        public TElOpenOfficeXMLManifestAlgorithm() : base()
        {
            FAlgorithmName = EmptyXMLString;
            // Starts with an empty vector, so a new object can be saved before any IV is assigned.
            SetLength(ref FIV, 0);
        }

        public override void Destroy()
        {
            ReleaseArray(ref FIV);
            ReleaseString(ref FAlgorithmName);
            base.Destroy();
        }

        public override void Clear()
        {
            base.Clear();
            FAlgorithmName = EmptyXMLString;
            SetLength(ref FIV, 0);
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            // Clear runs before validation, so a failed load still leaves the object reset.
            Clear();
            if (Element == null)
            {
                throw new EElOfficeXMLParseError(734211, "No XML element available");
            }

            // Accepted only when the local name is "algorithm" and the namespace URI equals the
            // manifest URI exactly; the prefix plays no part.
            if (!((Element is TElXMLDOMElement) && (((TElXMLDOMElement)Element).LocalName == "algorithm")) || 
                (Element.NamespaceURI != "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0"))
            {
                throw new EElOfficeXMLParseError(734210, "Invalid XML element");
            }

            // Keeps the parsed element as this object's current XML backing.
            FXMLElement = Element;
            FAlgorithmName = GetManifestAttribute(Element, "algorithm-name");
            // The attribute text is base64-decoded into bytes, and the new array replaces FIV
            // directly without going through SetIV.
            FIV = ConvertFromBase64String(GetManifestAttribute(Element, "initialisation-vector"));
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
            {
                throw new EElOfficeXMLError(734212, "No XML document available");
            }

            // Builds a new element on every call and makes it the new FXMLElement, replacing any
            // element kept from a load.
            TElXMLDOMElement result = Document.CreateElementNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "algorithm");
            FXMLElement = result;
            result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "algorithm-name", FAlgorithmName);
            result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "initialisation-vector", ConvertToBase64String(FIV));
            return result;
        }

        public string AlgorithmName
        {
            get { return FAlgorithmName; }

            set { SetAlgorithmName(value); }
        }

        public byte[] IV
        {
            // Returns the stored array itself, so a caller that edits it changes this object's IV
            // without FModified being set.
            get { return FIV; }

            set { SetIV(value); }
        }
    }

    /// <summary>
    /// Holds the key-derivation element's attributes: iteration count, derivation name, optional
    /// key size and salt bytes.
    /// </summary>
    public class TElOpenOfficeXMLManifestKeyDerivation : TElOfficeOpenXMLElement
    {
        private byte[] FSalt;
        /// <summary>
        /// -1 means no key-size attribute; it is the default and the fallback for unparsable text.
        /// </summary>
        private int FKeySize;
        /// <summary>
        /// Defaults to 0, which is also the result when the attribute is missing or not an integer.
        /// </summary>
        private int FIterationCount;
        private string FKeyDerivationName;
        private void SetIterationCount(int Value)
        {
            FIterationCount = Value;
            FModified = true;
        }

        private void SetKeyDerivationName(string Value)
        {
            FKeyDerivationName = Value;
            FModified = true;
        }

        private void SetKeySize(int Value)
        {
            FKeySize = Value;
            FModified = true;
        }

        private void SetSalt(byte[] Value)
        {
            FSalt = CloneArray(Value);
            FModified = true;
        }
        public TElOpenOfficeXMLManifestKeyDerivation() : base()
        {
            FIterationCount = 0;
            FKeyDerivationName = EmptyXMLString;
            // The -1 sentinel keeps key-size out of the XML until a size is set.
            FKeySize = -1;
            SetLength(ref FSalt, 0);
        }

        public override void Destroy()
        {
            ReleaseArray(ref FSalt);
            ReleaseString(ref FKeyDerivationName);
            base.Destroy();
        }

        public override void Clear()
        {
            base.Clear();
            FIterationCount = 0;
            FKeyDerivationName = EmptyXMLString;
            FKeySize = -1;
            SetLength(ref FSalt, 0);
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
            {
                throw new EElOfficeXMLParseError(734211, "No XML element available");
            }

            if (!((Element is TElXMLDOMElement) && (((TElXMLDOMElement)Element).LocalName == "key-derivation")) || 
                (Element.NamespaceURI != "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0"))
            {
                throw new EElOfficeXMLParseError(734210, "Invalid XML element");
            }

            FXMLElement = Element;
            // StrToIntDef turns a missing or non-numeric attribute into 0. For example, "1024"
            // loads as 1024 and "abc" loads as 0.
            FIterationCount = StrToIntDef(GetManifestAttribute(Element, "iteration-count"), 0);
            FKeyDerivationName = GetManifestAttribute(Element, "key-derivation-name");
            // A missing key-size attribute becomes -1 here, which SaveToXML then skips. For
            // example, key-size="16" loads as 16 and is written back, while an absent one stays
            // absent.
            FKeySize = StrToIntDef(GetManifestAttribute(Element, "key-size"), -1);
            FSalt = ConvertFromBase64String(GetManifestAttribute(Element, "salt"));
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
            {
                throw new EElOfficeXMLError(734212, "No XML document available");
            }

            TElXMLDOMElement result = Document.CreateElementNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "key-derivation");
            FXMLElement = result;
            // iteration-count is written on every save, even when it is 0.
            result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "iteration-count", IntToStr(FIterationCount));
            result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "key-derivation-name", FKeyDerivationName);
            // Only non-negative sizes are written, so the -1 default leaves the attribute out.
            if (FKeySize >= 0)
            {
                result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "key-size", IntToStr(FKeySize));
            }

            // The salt is written on every save; with an empty array this is the base64 text of
            // zero bytes.
            result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "salt", ConvertToBase64String(FSalt));
            return result;
        }

        public int IterationCount
        {
            get { return FIterationCount; }

            set { SetIterationCount(value); }
        }

        public string KeyDerivationName
        {
            get { return FKeyDerivationName; }

            set { SetKeyDerivationName(value); }
        }

        public int KeySize
        {
            get { return FKeySize; }

            set { SetKeySize(value); }
        }

        public byte[] Salt
        {
            get { return FSalt; }

            set { SetSalt(value); }
        }
    }

    
    /// <summary>
    /// Holds the start-key-generation element: the generation name and an optional key size using
    /// the same -1 "absent" rule as key-derivation.
    /// </summary>
    public class TElOpenOfficeXMLManifestStartKeyGeneration : TElOfficeOpenXMLElement
    {
        private int FKeySize;
        private string FStartKeyGenerationName;
        private void SetKeySize(int Value)
        {
            FKeySize = Value;
            FModified = true;
        }

        private void SetStartKeyGenerationName(string Value)
        {
            FStartKeyGenerationName = Value;
            FModified = true;
        }
        public TElOpenOfficeXMLManifestStartKeyGeneration() : base()
        {
            // -1 marks the key size as absent until it is set or loaded.
            FKeySize = -1;
            FStartKeyGenerationName = EmptyXMLString;
        }

        public override void Destroy()
        {
            ReleaseString(ref FStartKeyGenerationName);
            base.Destroy();
        }

        public override void Clear()
        {
            base.Clear();
            FKeySize = -1;
            FStartKeyGenerationName = EmptyXMLString;
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
            {
                throw new EElOfficeXMLParseError(734211, "No XML element available");
            }

            if (!((Element is TElXMLDOMElement) && (((TElXMLDOMElement)Element).LocalName == "start-key-generation")) || 
                (Element.NamespaceURI != "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0"))
            {
                throw new EElOfficeXMLParseError(734210, "Invalid XML element");
            }

            FXMLElement = Element;
            // A missing or non-numeric key-size loads as -1, so it is not written back on save.
            FKeySize = StrToIntDef(GetManifestAttribute(Element, "key-size"), -1);
            FStartKeyGenerationName = GetManifestAttribute(Element, "start-key-generation-name");
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
            {
                throw new EElOfficeXMLError(734212, "No XML document available");
            }

            TElXMLDOMElement result = Document.CreateElementNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "start-key-generation");
            FXMLElement = result;
            // Negative sizes, including the -1 default, cause key-size to be omitted.
            if (FKeySize >= 0)
            {
                result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "key-size", IntToStr(FKeySize));
            }

            result.SetAttributeNS("urn:oasis:names:tc:opendocument:xmlns:manifest:1.0", "start-key-generation-name", FStartKeyGenerationName);
            return result;
        }

        public int KeySize
        {
            get { return FKeySize; }

            set { SetKeySize(value); }
        }

        public string StartKeyGenerationName
        {
            get { return FStartKeyGenerationName; }

            set { SetStartKeyGenerationName(value); }
        }
    }
}
