/*
 * Models the W3C XML Encryption structures CipherReference, CipherData, EncryptionMethod,
 * EncryptionProperties, EncryptedType and EncryptedKey as objects that are read from and written
 * to an XML DOM. Each class runs the same cycle: LoadFromXML calls Clear, checks the element's
 * local name and namespace, then fills fields from attributes and from child elements found by
 * name. SaveToXML builds a fresh element and appends only the parts that are set.
 * TElXMLEncryptedType owns its method, cipher data, key info and properties objects, and its
 * property getters create each one on first read. TElXMLEncryptedKey fixes the element name and
 * adds a recipient and a carried key name. Owned parts are freed and reset in Clear and Destroy.
 */
using SBUtils;

namespace SBXMLEnc
{
	using System;
	using SBStrUtils;

	using SBXMLDefs;
	using SBXMLTransform;
	using SBXMLCore;
	using SBXMLUtils;

	using SBXMLSec;
	using SBCryptoProv;

	// Represents xenc:CipherReferenceType complex type.
	
	public class TElXMLCipherReference : TElXMLCustomElement
	{
		
		/// <summary>
		/// Raw cipher bytes for this reference. LoadFromXML and SaveToXML of this class neither
		/// read nor write it.
		/// </summary>
		protected internal byte[] FCipherValue;
		/// <summary>
		/// Stays null until something reads TransformChain. SaveToXML reads this field directly, so
		/// saving never creates a chain.
		/// </summary>
		protected internal TElXMLTransformChain FTransformChain;
		
		protected internal string FURI;
		
		/// <summary>
		/// Lazy getter behind TransformChain. The first call builds an empty chain bound to the
		/// xenc namespace, and later calls return that same instance.
		/// </summary>
		protected internal TElXMLTransformChain GetTransformChain()
		{
			TElXMLTransformChain result = default(TElXMLTransformChain);
			if (FTransformChain == null)
			{
				FTransformChain = new TElXMLTransformChain("http://www.w3.org/2001/04/xmlenc#");
			}
			result = FTransformChain;
			return result;
		}
		
		/// <summary>
		/// Setter path for CipherValue; it stores the result of CloneArray on the incoming array.
		/// </summary>
		protected internal void SetCipherValue(byte[] Value)
		{
			FCipherValue = SBUtils.__Global.CloneArray(Value);
		}
		
		/// <summary>
		/// Starts with an empty URI, a zero-length cipher value and no chain, which is the state
		/// IsEmpty reports as empty.
		/// </summary>
		public TElXMLCipherReference()
		{
			FURI = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FCipherValue, 0);
			FTransformChain = null;
		}
		
		public override void  Destroy()
		{
			// The field goes through an object temporary because FreeAndNil takes its argument by
			// ref as object. Whatever that call leaves is cast back into the field.
			object tempObj = FTransformChain;
			SBUtils.__Global.FreeAndNil(ref tempObj);
            FTransformChain = (TElXMLTransformChain)tempObj;
            SBUtils.__Global.ReleaseArray(ref FCipherValue);
            SBUtils.__Global.ReleaseString(ref FURI);
			base.Destroy();
		}
		
		/// <summary>
		/// Returns to the constructed state. The chain is freed rather than emptied, so the next
		/// read of TransformChain builds a new one.
		/// </summary>
		public override void  Clear()
		{
			base.Clear();
			FURI = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FCipherValue, 0);
			object tempObj = FTransformChain;
			SBUtils.__Global.FreeAndNil(ref tempObj);
            FTransformChain = (TElXMLTransformChain)tempObj;
        }
		
		/// <summary>
		/// Empty means no URI, and either no chain or an empty one; the cipher value plays no part.
		/// Example: an empty URI with a chain holding one transform is not empty.
		/// </summary>
		public bool IsEmpty()
		{
            return string.IsNullOrEmpty(FURI) && ((FTransformChain != null) ? FTransformChain.IsEmpty() : true);
		}
		
		public override void  LoadFromXML(TElXMLDOMElement Element)
		{
			// Clear runs before the null check, so even a failed load leaves the object reset.
			Clear();


			if (Element == null)
			{
				throw new EElXMLEncryptedDataStructureError(725003, "No XML element available.");
			}


            // Passes when the local name matches and either the namespace is the xenc URI or the
            // prefix is xenc. So a wrong local name always fails, while an element with prefix
            // xenc bound to some other namespace still passes.
            if ((Element.LocalName != "CipherReference") || ((Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#") && (Element.Prefix != "xenc")))
            {
                throw new EElXMLEncryptedDataStructureError(725009, "Invalid XML element.");
            }

            FXMLElement = Element;

            FURI = Element.get_AttribStrings("URI");

            // Transforms is looked up with the xenc-namespace helper. Reaching it through the
            // TransformChain property creates the chain only when this child exists.
            TElXMLDOMElement temp_element = SBXMLSec.__Global.FindChildElementEnc(Element, "Transforms");
            if (temp_element != null)
            {
                TransformChain.LoadFromXML(temp_element);
            }
        }

		/// <summary>
		/// Writes the URI only when it is non-empty, and the transform chain only when it exists
		/// and holds something. The cipher value is not serialized here.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
			{
				throw new EElXMLEncryptionError(725002, "No XML document available.");
			}


            TElXMLDOMElement result = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CipherReference");
            FXMLElement = result;
            if (!string.IsNullOrEmpty(FURI))
            {
                result.set_AttribStrings("URI", FURI);
            }
            // If appending the chain fails, the new element is freed before the exception is
            // rethrown, so the caller never gets a partly built element.
            try
            {
                if ((FTransformChain != null) && !FTransformChain.IsEmpty())
                {
                    // With a formatter, the formatter appends the chain. Without one, the chain
                    // builds its own element, which is appended directly.
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(result, FTransformChain, Document);
                    }
                    else
                    {
                        TElXMLDOMElement temp_node = FTransformChain.SaveToXML(Document, Formatter);
                        result.AppendChild(temp_node);
                    }
                }
            }
            catch (Exception)
            {
                object tempObj = result;
                SBUtils.__Global.FreeAndNil(ref tempObj);
                result = (TElXMLDOMElement)tempObj;
                throw;
            }
            return result;
        }
		
        public byte[] CipherValue
        {
            get { return FCipherValue; }
            set { SetCipherValue(value); }
        }
        public TElXMLTransformChain TransformChain
        {
            get { return GetTransformChain(); }
            set { FTransformChain = value; }
        }
        public string URI
        {
            get { return FURI; }
            set { FURI = value; }
        }

	}
	// Represents xenc:CipherDataType complex type.
	
	public class TElXMLCipherData : TElXMLCustomElement
	{
		
		/// <summary>
		/// Inline cipher bytes, written as base64 text in a CipherValue child. The setter stores
		/// the array as given, with no CloneArray step.
		/// </summary>
		protected internal byte[] FCipherValue;
		/// <summary>
		/// Created on first read by GetCipherReference. LoadFromXML goes through the property,
		/// while SaveToXML tests the field.
		/// </summary>
		protected internal TElXMLCipherReference FCipherReference;
		
		protected internal TElXMLCipherReference GetCipherReference()
		{
			TElXMLCipherReference result = default(TElXMLCipherReference);
			if (FCipherReference == null)
			{
				FCipherReference = new TElXMLCipherReference();
			}
			result = FCipherReference;
			return result;
		}
		
		/// <summary>
		/// Starts with zero bytes and no reference, which IsEmpty reports as empty.
		/// </summary>
		public TElXMLCipherData()
		{
			SBUtils.__Global.SetLength(ref FCipherValue, 0);
			FCipherReference = null;
		}
		
		public override void  Destroy()
		{
			object tempObj = FCipherReference;
			SBUtils.__Global.FreeAndNil(ref tempObj);
            FCipherReference = (TElXMLCipherReference)tempObj;
            SBUtils.__Global.ReleaseArray(ref FCipherValue);
			base.Destroy();
		}
		
		public override void  Clear()
		{
			base.Clear();
			SBUtils.__Global.SetLength(ref FCipherValue, 0);
			object tempObj = FCipherReference;
			SBUtils.__Global.FreeAndNil(ref tempObj);
            FCipherReference = (TElXMLCipherReference)tempObj;
        }
		
		/// <summary>
		/// Empty when no bytes are held, with null and zero-length counting the same, and there is
		/// no non-empty cipher reference.
		/// </summary>
		public bool IsEmpty()
		{
            return (FCipherValue == null || FCipherValue.Length == 0) && ((FCipherReference != null) ? FCipherReference.IsEmpty() : true);
		}
		
		public override void  LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();


			if (Element == null)
			{
				throw new EElXMLEncryptedDataStructureError(725003, "No XML element available.");
			}


            if ((Element.LocalName != "CipherData") || ((Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#") && (Element.Prefix != "xenc")))
            {
                throw new EElXMLEncryptedDataStructureError(725009, "Invalid XML element.");
            }

            FXMLElement = Element;

            // The CipherValue text is read strictly and base64-decoded. If both a CipherValue and
            // a CipherReference child are present, both are loaded.
            TElXMLDOMElement temp_element = SBXMLSec.__Global.FindChildElementEnc(Element, "CipherValue");
            if (temp_element != null)
            {
                FCipherValue = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(temp_element));
            }

            temp_element = SBXMLSec.__Global.FindChildElementEnc(Element, "CipherReference");
            if (temp_element != null)
            {
                CipherReference.LoadFromXML(temp_element);
            }

        }

        /// <summary>
        /// Writes exactly one child: CipherValue when bytes are held, otherwise CipherReference
        /// when it is non-empty. If neither is set, the element is freed and error 726041 is
        /// thrown.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            string encodedString = null;
            TElXMLDOMElement node;

            if (Document == null)
            {
                throw new EElXMLEncryptionError(725002, "No XML document available.");
            }


            TElXMLDOMElement result = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CipherData");
            FXMLElement = result;

            try
            {
                // Inline bytes take precedence, so with both a value and a reference set, the
                // reference is left out of the output. Example: bytes {1,2,3} are written as a
                // CipherValue child with the text AQID.
                if ((FCipherValue != null) && (FCipherValue.Length > 0))
                {
                    node = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CipherValue");
                    encodedString = SBXMLUtils.__Global.ConvertToBase64String(FCipherValue);
                    if (Formatter != null)
                    {
                        Formatter.AppendElementWithText(result, node, encodedString, 1);
                    }
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(encodedString, node);
                        result.AppendChild(node);
                    }
                }
                else
                {
                    if ((FCipherReference != null) && !FCipherReference.IsEmpty())
                    {
                        if (Formatter != null)
                        {
                            Formatter.AppendElement(result, FCipherReference, Document);
                        }
                        else
                        {
                            node = FCipherReference.SaveToXML(Document);
                            result.AppendChild(node);
                        }
                    }
                    else
                    {
                        // The element is freed here, before the throw, because this try has only a
                        // finally and no catch that would free it.
                        object tempObj = result;
                        SBUtils.__Global.FreeAndNil(ref tempObj);
                        result = (TElXMLDOMElement)tempObj;
                        throw new EElXMLEncryptionError(726041, "CipherValue is missing");
                    }
                }
            }
            finally
            {
                // Runs on both success and failure and releases the temporary base64 string.
                SBUtils.__Global.ReleaseString(ref encodedString);
            }
            return result;
        }
        
        public byte[] CipherValue
        {
            get { return FCipherValue; }
            set { FCipherValue = value; }
        }
        public TElXMLCipherReference CipherReference
        {
            get { return GetCipherReference(); }
            set { FCipherReference = value; }
        }

	}
	// Represents EncryptionMethodType complex type.
	
	public class TElXMLEncryptionMethodType : TElXMLCustomElement
	{
		
		/// <summary>
		/// Algorithm identifier, written as an attribute of EncryptionMethod only when non-empty.
		/// </summary>
		protected internal string FAlgorithm;
		/// <summary>
		/// Written as a KeySize child only when greater than zero, so zero or a negative value
		/// means absent.
		/// </summary>
		protected internal int FKeySize;
		protected internal byte[] FOAEPparams;
		protected internal string FDigestMethod;
		
		/// <summary>
		/// Setter path for OAEPparams; it stores the result of CloneArray on the incoming array.
		/// </summary>
		protected internal void SetOAEPparams(byte[] Value)
		{
			FOAEPparams = SBUtils.__Global.CloneArray(Value);
		}
		
		public TElXMLEncryptionMethodType()
		{
			FAlgorithm = SBXMLDefs.__Global.EmptyXMLString;
			FDigestMethod = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FOAEPparams, 0);
			FKeySize = 0;
		}
		
		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FOAEPparams);
			SBUtils.__Global.ReleaseString(ref FAlgorithm);
			SBUtils.__Global.ReleaseString(ref FDigestMethod);
			base.Destroy();
		}
		
		public override void  Clear()
		{
			base.Clear();
			FAlgorithm = SBXMLDefs.__Global.EmptyXMLString;
			FKeySize = 0;
			SBUtils.__Global.SetLength(ref FOAEPparams, 0);
			FDigestMethod = SBXMLDefs.__Global.EmptyXMLString;
		}
		
		/// <summary>
		/// All four fields must be unset. A KeySize of zero or below counts as unset, which matches
		/// SaveToXML skipping the child for those values.
		/// </summary>
		public bool IsEmpty()
		{
            return string.IsNullOrEmpty(FAlgorithm) && FKeySize <= 0 && (FOAEPparams == null || FOAEPparams.Length == 0) && string.IsNullOrEmpty(FDigestMethod);
		}
		
		public override void  LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();


			if (Element == null)
			{
				throw new EElXMLEncryptedDataStructureError(725003, "No XML element available.");
			}


            if (Element.LocalName != "EncryptionMethod" || (Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" && Element.Prefix != "xenc"))
            {
                throw new EElXMLEncryptedDataStructureError(725009, "Invalid XML element.");
            }

            FXMLElement = Element;

            FAlgorithm = Element.get_AttribStrings("Algorithm");

            TElXMLDOMElement temp_element = SBXMLSec.__Global.FindChildElementEnc(Element, "KeySize");
            if (temp_element != null)
            {
                // The text is trimmed before conversion, so a KeySize child holding " 256 " yields
                // 256.
                FKeySize = SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringTrim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(temp_element)));
            }

            temp_element = SBXMLSec.__Global.FindChildElementEnc(Element, "OAEPparams");
            if (temp_element != null)
            {
                FOAEPparams = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(temp_element));
            }
            // DigestMethod belongs to the XML Signature namespace, so it is found with the
            // signature-namespace helper, and only its Algorithm attribute is kept.
            temp_element = SBXMLSec.__Global.FindChildElementSig(Element, "DigestMethod");
            if (temp_element != null)
            {
                FDigestMethod = temp_element.get_AttribStrings("Algorithm");
            }
        }

        /// <summary>
        /// Algorithm goes on the element itself. Children follow in the order KeySize, OAEPparams,
        /// DigestMethod, each one only when it is set.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement node;

            string encodedString = null;

            if (Document == null)
            {
                throw new EElXMLEncryptionError(725002, "No XML document available.");
            }


            TElXMLDOMElement result = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "EncryptionMethod");
            FXMLElement = result;

            if (!string.IsNullOrEmpty(FAlgorithm))
            {
                result.set_AttribStrings("Algorithm", FAlgorithm);
            }
            try
            {
                // Reads the KeySize property, which returns FKeySize. Example: 256 becomes the
                // text "256" inside a KeySize child.
                if (KeySize > 0)
                {
                    node = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "KeySize");
                    encodedString = SBStrUtils.__Global.IntToStr(FKeySize);
                    if (Formatter != null)
                    {
                        Formatter.AppendElementWithText(result, node, encodedString, 0);
                    }
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(encodedString, node);
                        result.AppendChild(node);
                    }
                }
                // OAEP parameters are base64-encoded in the same way as cipher values.
                if ((FOAEPparams != null) && (FOAEPparams.Length > 0))
                {
                    node = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "OAEPparams");
                    encodedString = SBXMLUtils.__Global.ConvertToBase64String(FOAEPparams);
                    if (Formatter != null)
                    {
                        Formatter.AppendElementWithText(result, node, encodedString, 1);
                    }
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(encodedString, node);
                        result.AppendChild(node);
                    }
                }
                if (!string.IsNullOrEmpty(FDigestMethod))
                {
                    // Created in the XML Signature namespace, which matches how LoadFromXML looks
                    // it up.
                    node = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
                    node.set_AttribStrings("Algorithm", FDigestMethod);
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(result, node);
                    }
                    else
                    {
                        result.AppendChild(node);
                    }
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref encodedString);
            }
            return result;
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
	
	// Represents Encryption property tag
	
	public class TElXMLEncryptionProperties : TElXMLProperties
	{
		
		/// <summary>
		/// The constructor is this class's only member. It fills the inherited naming fields with
		/// the Encryption name prefix, the xenc namespace and the xenc prefix.
		/// </summary>
		public TElXMLEncryptionProperties()
		{
			FNamePrefix = "Encryption";
			FNamespaceURI = "http://www.w3.org/2001/04/xmlenc#";
			FPrefix = "xenc";
		}
	}
	
	// Represents xenc:EncryptedType complex type.
	
	public class TElXMLEncryptedType : TElXMLCustomElement
	{
		
		/// <summary>
		/// Local name of the element to read and write. It is empty here, and TElXMLEncryptedKey
		/// sets it to "EncryptedKey". Clear leaves it untouched, so LoadFromXML can still compare
		/// against it after its own Clear call.
		/// </summary>
		protected internal string FName;
		protected internal TElXMLEncryptionMethodType FEncryptionMethod;
		protected internal TElXMLCipherData FCipherData;
		protected internal TElXMLKeyInfo FKeyInfo;
		protected internal TElXMLEncryptionProperties FEncryptionProperties;
		
		protected internal string FID;
		protected internal string FMimeType;
		protected internal string FType;
		protected internal string FEncoding;
		/// <summary>
		/// Handed to the KeyInfo only when GetKeyInfo first creates it. A later change to this
		/// property does not reach a KeyInfo that already exists.
		/// </summary>
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		/// <summary>
		/// GetCipherData, GetEncryptionMethod, GetEncryptionProperties and GetKeyInfo each create
		/// their part on first read and return the same object afterwards.
		/// </summary>
		protected internal TElXMLCipherData GetCipherData()
		{
			TElXMLCipherData result = default(TElXMLCipherData);
			if (FCipherData == null)
			{
				FCipherData = new TElXMLCipherData();
			}
			result = FCipherData;
			return result;
		}
		
		protected internal TElXMLEncryptionMethodType GetEncryptionMethod()
		{
			TElXMLEncryptionMethodType result = default(TElXMLEncryptionMethodType);
			if (FEncryptionMethod == null)
			{
				FEncryptionMethod = new TElXMLEncryptionMethodType();
			}
			result = FEncryptionMethod;
			return result;
		}
		
		protected internal TElXMLEncryptionProperties GetEncryptionProperties()
		{
			TElXMLEncryptionProperties result = default(TElXMLEncryptionProperties);
			if (FEncryptionProperties == null)
			{
				FEncryptionProperties = new TElXMLEncryptionProperties();
			}
			result = FEncryptionProperties;
			return result;
		}
		
		protected internal TElXMLKeyInfo GetKeyInfo()
		{
			TElXMLKeyInfo result = default(TElXMLKeyInfo);
			if (FKeyInfo == null)
			{
				FKeyInfo = new TElXMLKeyInfo();
				FKeyInfo.CryptoProviderManager = FCryptoProviderManager;
			}
			result = FKeyInfo;
			return result;
		}
		
		public TElXMLEncryptedType()
		{
			FName = SBXMLDefs.__Global.EmptyXMLString;
			FID = SBXMLDefs.__Global.EmptyXMLString;
			FMimeType = SBXMLDefs.__Global.EmptyXMLString;
			FType = SBXMLDefs.__Global.EmptyXMLString;
			FEncoding = SBXMLDefs.__Global.EmptyXMLString;
			FEncryptionMethod = null;
			FCipherData = null;
			FKeyInfo = null;
			FEncryptionProperties = null;
			FCryptoProviderManager = null;
		}
		
		/// <summary>
		/// Frees the four owned parts, releases the string fields, and runs the base teardown last.
		/// </summary>
		public override void  Destroy()
		{
			object tempObj = FEncryptionMethod;
			SBUtils.__Global.FreeAndNil(ref tempObj);
            FEncryptionMethod = (TElXMLEncryptionMethodType)tempObj;
			object tempObj2 = FCipherData;
			SBUtils.__Global.FreeAndNil(ref tempObj2);
            FCipherData = (TElXMLCipherData)tempObj2;
			object tempObj3 = FKeyInfo;
			SBUtils.__Global.FreeAndNil(ref tempObj3);
            FKeyInfo = (TElXMLKeyInfo)tempObj3;
			object tempObj4 = FEncryptionProperties;
			SBUtils.__Global.FreeAndNil(ref tempObj4);
            FEncryptionProperties = (TElXMLEncryptionProperties)tempObj4;
            SBUtils.__Global.ReleaseString(ref FName);
            SBUtils.__Global.ReleaseString(ref FID);
            SBUtils.__Global.ReleaseString(ref FMimeType);
            SBUtils.__Global.ReleaseString(ref FType);
            SBUtils.__Global.ReleaseString(ref FEncoding);
            base.Destroy();
		}
		
		/// <summary>
		/// Resets the four attributes and frees all four owned parts, but keeps FName.
		/// </summary>
		public override void  Clear()
		{
			base.Clear();
			FID = SBXMLDefs.__Global.EmptyXMLString;
			FMimeType = SBXMLDefs.__Global.EmptyXMLString;
			FType = SBXMLDefs.__Global.EmptyXMLString;
			FEncoding = SBXMLDefs.__Global.EmptyXMLString;
			object tempObj = FEncryptionMethod;
			SBUtils.__Global.FreeAndNil(ref tempObj);
            FEncryptionMethod = (TElXMLEncryptionMethodType)tempObj;
			object tempObj2 = FCipherData;
			SBUtils.__Global.FreeAndNil(ref tempObj2);
            FCipherData = (TElXMLCipherData)tempObj2;
			object tempObj3 = FKeyInfo;
			SBUtils.__Global.FreeAndNil(ref tempObj3);
            FKeyInfo = (TElXMLKeyInfo)tempObj3;
			object tempObj4 = FEncryptionProperties;
			SBUtils.__Global.FreeAndNil(ref tempObj4);
            FEncryptionProperties = (TElXMLEncryptionProperties)tempObj4;
        }
		
		/// <summary>
		/// Virtual so that TElXMLEncryptedKey can add its own fields. FName is not tested, and a
		/// part that was never created counts as empty.
		/// </summary>
		public virtual bool IsEmpty()
		{
            return string.IsNullOrEmpty(FID) && string.IsNullOrEmpty(FType) && string.IsNullOrEmpty(FMimeType) && string.IsNullOrEmpty(FEncoding) && ((FEncryptionMethod != null) ? FEncryptionMethod.IsEmpty() : true) && ((FCipherData != null) ? FCipherData.IsEmpty() : true) && ((FKeyInfo != null) ? FKeyInfo.IsEmpty() : true) && ((FEncryptionProperties != null) ? FEncryptionProperties.IsEmpty() : true);
		}
		
		public override void  LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();


			if (Element == null)
			{
				throw new EElXMLEncryptedDataStructureError(725003, "No XML element available.");
			}

            // The expected local name is FName, so this same code reads an EncryptedKey element
            // when the subclass has set it. The namespace rule is the same as in the other
            // classes.
            if ((Element.LocalName != FName) || ((Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#") && (Element.Prefix != "xenc")))
            {
                throw new EElXMLEncryptedDataStructureError(725009, "Invalid XML element.");
            }

            FXMLElement = Element;

            // The Type attribute is exposed through the DataType property. The other three
            // attributes keep their own names.
            FID = Element.get_AttribStrings("Id");
            FType = Element.get_AttribStrings("Type");
            FMimeType = Element.get_AttribStrings("MimeType");
            FEncoding = Element.get_AttribStrings("Encoding");

            TElXMLDOMElement temp_element = SBXMLSec.__Global.FindChildElementEnc(Element, "EncryptionMethod");
            if (temp_element != null)
            {
                EncryptionMethod.LoadFromXML(temp_element);
            }

            // KeyInfo is an XML Signature element, so the signature-namespace helper finds it.
            // Reading it through the KeyInfo property hands the current crypto provider manager to
            // a newly created KeyInfo.
            temp_element = SBXMLSec.__Global.FindChildElementSig(Element, "KeyInfo");
            if (temp_element != null)
            {
                KeyInfo.LoadFromXML(temp_element);
            }

            temp_element = SBXMLSec.__Global.FindChildElementEnc(Element, "CipherData");
            if (temp_element != null)
            {
                CipherData.LoadFromXML(temp_element);
            }

            temp_element = SBXMLSec.__Global.FindChildElementEnc(Element, "EncryptionProperties");
            if (temp_element != null)
            {
                EncryptionProperties.LoadFromXML(temp_element);
            }

        }

        /// <summary>
        /// Attributes are set first, then children in the xenc:EncryptedType order:
        /// EncryptionMethod, KeyInfo, CipherData, EncryptionProperties. Missing or empty parts are
        /// skipped, so an empty CipherData never reaches its own SaveToXML and never raises the
        /// missing-value error.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {

            if (Document == null)
            {
                throw new EElXMLEncryptionError(725002, "No XML document available.");
            }


            TElXMLDOMElement result = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", FName);
            FXMLElement = result;
            if (!string.IsNullOrEmpty(FID))
            {
                result.set_AttribStrings("Id", FID);
            }
            if (!string.IsNullOrEmpty(FType))
            {
                result.set_AttribStrings("Type", FType);
            }
            if (!string.IsNullOrEmpty(FMimeType))
            {
                result.set_AttribStrings("MimeType", FMimeType);
            }
            if (!string.IsNullOrEmpty(FEncoding))
            {
                result.set_AttribStrings("Encoding", FEncoding);
            }
            try
            {
                if ((FEncryptionMethod != null) && !FEncryptionMethod.IsEmpty())
                {
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(result, FEncryptionMethod, Document);
                    }
                    else
                    {
                        result.AppendChild(FEncryptionMethod.SaveToXML(Document));
                    }
                }
                if ((FKeyInfo != null) && !FKeyInfo.IsEmpty())
                {
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(result, FKeyInfo, Document);
                    }
                    else
                    {
                        result.AppendChild(FKeyInfo.SaveToXML(Document));
                    }
                }
                if ((FCipherData != null) && !FCipherData.IsEmpty())
                {
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(result, FCipherData, Document);
                    }
                    else
                    {
                        result.AppendChild(FCipherData.SaveToXML(Document));
                    }
                }
                if ((FEncryptionProperties != null) && !FEncryptionProperties.IsEmpty())
                {
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(result, FEncryptionProperties, Document);
                    }
                    else
                    {
                        result.AppendChild(FEncryptionProperties.SaveToXML(Document));
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while appending children frees the element, and the exception is
                // then rethrown.
                object tempObj = result;
                SBUtils.__Global.FreeAndNil(ref tempObj);
                result = (TElXMLDOMElement)tempObj;
                throw;
            }
            return result;
        }

        public TElXMLCipherData CipherData
        {
            get { return GetCipherData(); }
            set { FCipherData = value; }
        }
        public TElXMLEncryptionMethodType EncryptionMethod
        {
            get { return GetEncryptionMethod(); }
            set { FEncryptionMethod = value; }
        }
        public TElXMLKeyInfo KeyInfo
        {
            get { return GetKeyInfo(); }
            set { FKeyInfo = value; }
        }
        public TElXMLEncryptionProperties EncryptionProperties
        {
            get { return GetEncryptionProperties(); }
            set { FEncryptionProperties = value; }
        }
        public string ID
        {
            get { return FID; }
            set { FID = value; }
        }
        public string DataType
        {
            get { return FType; }
            set { FType = value; }
        }
        public string MimeType
        {
            get { return FMimeType; }
            set { FMimeType = value; }
        }
        public string Encoding
        {
            get { return FEncoding; }
            set { FEncoding = value; }
        }
        public TElCustomCryptoProviderManager CryptoProviderManager
        {
            get { return FCryptoProviderManager; }
            set { FCryptoProviderManager = value; }
        }

    }
	
	// Represents xenc:EncryptedKeyType complex type.
	
	public class TElXMLEncryptedKey : TElXMLEncryptedType
	{
		
		/// <summary>
		/// Text of the CarriedKeyName child, appended after all children written by the base class.
		/// </summary>
		protected internal string FCarriedKeyName;
		protected internal string FRecipient;

		/// <summary>
		/// Sets the element name that the base class checks on load and uses on save.
		/// </summary>
		public TElXMLEncryptedKey()
		{
			FName = "EncryptedKey";
			FRecipient = SBXMLDefs.__Global.EmptyXMLString;
			FCarriedKeyName = SBXMLDefs.__Global.EmptyXMLString;
		}
		
		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FRecipient);
			SBUtils.__Global.ReleaseString(ref FCarriedKeyName);
			base.Destroy();
		}
		
		/// <summary>
		/// Because Clear is virtual, the Clear call inside the base LoadFromXML runs this override,
		/// so the recipient and carried key name are reset before each load.
		/// </summary>
		public override void  Clear()
		{
			base.Clear();
			FRecipient = SBXMLDefs.__Global.EmptyXMLString;
			FCarriedKeyName = SBXMLDefs.__Global.EmptyXMLString;
		}
		
		public override bool IsEmpty()
		{
            // Adds the two key-specific fields to the base emptiness test. All of them must be
            // unset for the key to count as empty.
            return base.IsEmpty() && string.IsNullOrEmpty(FRecipient) && string.IsNullOrEmpty(FCarriedKeyName);
        }
		
		public override void  LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement temp_element;


			// The base load rejects a null or wrongly named element by throwing, so Element is
			// non-null when the Recipient attribute is read.
			base.LoadFromXML(Element);



			FRecipient = Element.get_AttribStrings("Recipient");


			temp_element = SBXMLSec.__Global.FindChildElementEnc(Element, "CarriedKeyName");
			if (temp_element != null)
			{
				FCarriedKeyName = SBXMLUtils.__Global.GetStrictTextFromXMLElement(temp_element);
			}
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
            TElXMLDOMElement temp_element;


            // The base builds the complete element first. If it throws, no key-specific data is
            // ever added.
            TElXMLDOMElement result = base.SaveToXML(Document, Formatter);



            if (!string.IsNullOrEmpty(FRecipient))
            {
                result.set_AttribStrings("Recipient", FRecipient);
            }


            // CarriedKeyName is appended directly even when a Formatter is given, and its text is
            // added after the child is attached.
            if (!string.IsNullOrEmpty(FCarriedKeyName))
            {
                temp_element = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CarriedKeyName");
                result.AppendChild(temp_element);
                SBXMLUtils.__Global.AddTextToXMLElement(FCarriedKeyName, temp_element);
            }
            return result;
        }

        public string CarriedKeyName
        {
            get { return FCarriedKeyName; }
            set { FCarriedKeyName = value; }
        }
        public string Recipient
        {
            get { return FRecipient; }
            set { FRecipient = value; }
        }
    }
}
