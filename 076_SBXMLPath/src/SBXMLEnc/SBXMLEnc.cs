/*
 * Models XML Encryption elements and the base transform as objects that load from and save to a
 * DOM tree. The element classes follow one cycle. LoadFromXML first calls Clear, checks the
 * element's local name and namespace, keeps the element in FXMLElement, and reads attributes and
 * child elements into fields. SaveToXML builds a new element in the given document and writes only
 * non-empty fields, either handing each child to an optional formatter or appending it directly.
 * Nested objects such as a transform chain or cipher reference are created lazily by property
 * getters, and per-class MetaClass singletons act as virtual factories.
 */
using System;
using System.Collections;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLTransform;

namespace SBXMLEnc
{
	/// <summary>
	/// Reference to the encrypted data (key or message).
	/// </summary>
	public class TElXMLCipherReference : TElXMLCustomElement
	{
		protected internal byte[] FCipherValue;
		/// <summary>
		/// Null until first read through TransformChain; IsEmpty and SaveToXML test this field
		/// directly so that they never create a chain.
		/// </summary>
		protected internal TElXMLTransformChain FTransformChain;
		protected internal string FURI;

		/// <summary>
		/// Creates the chain on first use, passing the xmlenc namespace URI to its constructor.
		/// </summary>
		protected internal TElXMLTransformChain GetTransformChain()
		{
			if (FTransformChain == null)
				FTransformChain = new TElXMLTransformChain("http://www.w3.org/2001/04/xmlenc#");
			return FTransformChain;
		}

		/// <summary>
		/// Empties the URI and releases the chain. FreeAndNil takes a ref object, so the field goes
		/// through an object local and is then cast back into the field.
		/// </summary>
		public override void  Clear()
		{
			base.Clear();
			FURI = "";
			object transformChain = FTransformChain;
			SBUtils.__Global.FreeAndNil(ref transformChain);
			FTransformChain = transformChain as TElXMLTransformChain;
		}

		/// <summary>
		/// A URI that is null or empty, together with no chain or an empty chain, counts as empty.
		/// </summary>
		public bool IsEmpty()
		{
			return (FURI == null || FURI.Length == 0) && (FTransformChain == null || FTransformChain.IsEmpty());
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clear runs before validation, so a call that throws still leaves the object emptied.
			Clear();
			if (Element == null)
				throw new SBXMLDefs.EElXMLEncryptedDataStructureError("No XML element available.");
			
			// Accepted when the local name matches and either the namespace is xmlenc or the
			// prefix is xenc. For example, xenc:CipherReference bound to another namespace passes,
			// and so does a CipherReference in the xenc namespace under prefix e.
			if (Element.LocalName != "CipherReference" || (Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" && Element.Prefix != "xenc"))
				throw new SBXMLDefs.EElXMLEncryptedDataStructureError("Invalid XML element.");

			FXMLElement = Element;
			
			FURI = Element["URI"];

			// load transform chain
			TElXMLDOMElement xmlElemTransforms = SBXMLSec.__Global.FindChildElementEnc(Element, "Transforms");
			// Using the TransformChain property here creates the chain only when a Transforms
			// child actually exists.
			if (xmlElemTransforms != null)
				TransformChain.LoadFromXML(xmlElemTransforms);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBXMLDefs.EElXMLEncryptionError("No XML document available.");

			TElXMLDOMElement xmlElemTransforms;

			// A fresh element is built on each call and replaces any element kept from an earlier
			// load.
			TElXMLDOMElement result = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CipherReference");
			FXMLElement = result;
			
			// URI is written only when non-empty, so an object with nothing set saves as a bare
			// CipherReference element.
			if (FURI != null && FURI.Length > 0)
				result["URI"] = FURI;

			try
			{
				if (FTransformChain != null && !FTransformChain.IsEmpty())
				{
					// With a formatter, the formatter appends the chain; otherwise the chain
					// serializes itself with a null formatter and its element is appended
					// directly.
					if (Formatter != null)
						Formatter.AppendElement(result, FTransformChain, Document);
					else
					{
						xmlElemTransforms = FTransformChain.SaveToXML(Document, Formatter);
						result.AppendChild(xmlElemTransforms);
					}
				}
			}
			catch
			{
				// On any failure while adding transforms, the half-built element is passed to
				// FreeAndNil and the original exception is rethrown unchanged.
				object resultObject = result;
				SBUtils.__Global.FreeAndNil(ref resultObject);
				result = resultObject as TElXMLDOMElement;
				throw;
			}
			return result;
		}

		public byte[] CipherValue
		{
			get { return FCipherValue; }
			set { FCipherValue = value; }
		}

		public TElXMLTransformChain TransformChain
		{
			get { return GetTransformChain(); }
			set	{ FTransformChain = value; }
		}

		public string URI
		{
			get { return FURI; }
			set	{ FURI = value; }
		}
	}
}

namespace SBXMLEnc
{
	/// <summary>
	/// Container for the encrypted data (key or message).
	/// </summary>
	public class TElXMLCipherData : TElXMLCustomElement
	{
		/// <summary>
		/// Inline ciphertext; when saving, it takes precedence over FCipherReference.
		/// </summary>
		protected internal byte[] FCipherValue;
		protected internal TElXMLCipherReference FCipherReference;

		/// <summary>
		/// Creates an empty reference on first access, so reading CipherReference never returns
		/// null.
		/// </summary>
		protected internal TElXMLCipherReference GetCipherReference()
		{
			if (FCipherReference == null)
				FCipherReference = new TElXMLCipherReference();
			return FCipherReference;
		}

		public override void  Clear()
		{
			base.Clear();
			// SetLength to 0 leaves an empty array rather than null; IsEmpty treats both alike.
			SBUtils.__Global.SetLength(ref FCipherValue, 0);
			object cipherReference = FCipherReference;
			SBUtils.__Global.FreeAndNil(ref cipherReference);
			FCipherReference = cipherReference as TElXMLCipherReference;
		}

		public bool IsEmpty()
		{
			return (FCipherValue == null || FCipherValue.Length == 0) && (FCipherReference == null || FCipherReference.IsEmpty());
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new SBXMLDefs.EElXMLEncryptedDataStructureError("No XML element available.");
			
			if (Element.LocalName != "CipherData" || (Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" && Element.Prefix != "xenc"))
				throw new SBXMLDefs.EElXMLEncryptedDataStructureError("Invalid XML element.");
			
			FXMLElement = Element;

			// load cipher data
			TElXMLDOMElement xmlElemCipherData = SBXMLSec.__Global.FindChildElementEnc(Element, "CipherValue");
			if (xmlElemCipherData != null)
				FCipherValue = SBXMLSec.__Global.ConvertFromBase64String(SBXMLSec.__Global.GetStrictTextFromXMLElement(xmlElemCipherData));
			xmlElemCipherData = SBXMLSec.__Global.FindChildElementEnc(Element, "CipherReference");
			if (xmlElemCipherData != null)
				CipherReference.LoadFromXML(xmlElemCipherData);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBXMLDefs.EElXMLEncryptionError("No XML document available.");
			
			TElXMLDOMElement xmlElemCipherData;

			TElXMLDOMElement result = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CipherData");
			FXMLElement = result;
			
			// Exactly one child is written: CipherValue when there are bytes, otherwise
			// CipherReference when it is non-empty. For example, bytes 01 02 03 save as
			// CipherValue text AQID.
			if (FCipherValue != null && FCipherValue.Length > 0)
			{
				xmlElemCipherData = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CipherValue");
				String cipherData = SBXMLSec.__Global.ConvertToBase64String(FCipherValue);
				if (Formatter != null)
					Formatter.AppendElementWithText(result, xmlElemCipherData, cipherData, 1);
				else
				{
					SBXMLSec.__Global.AddTextToXMLElement(cipherData, xmlElemCipherData);
					result.AppendChild(xmlElemCipherData);
				}
			}
			else if (FCipherReference != null && !FCipherReference.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(result, FCipherReference, Document);
				else
				{
					// Without a formatter, the reference saves itself through its own SaveToXML.
					xmlElemCipherData = FCipherReference.SaveToXML(Document);
					result.AppendChild(xmlElemCipherData);
				}
			}
			else
			{
				// With neither form present, the new element is released and saving fails, so a
				// CipherData is never written without content.
				object resultObject = result;
				SBUtils.__Global.FreeAndNil(ref resultObject);
				result = resultObject as TElXMLDOMElement;
				throw new SBXMLDefs.EElXMLEncryptionError("CipherValue is missing");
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
}

namespace SBXMLEnc
{
	/// <summary>
	/// A description of the encryption method used to encrypt the CipherData.
	/// </summary>
	public class TElXMLEncryptionMethodType : TElXMLCustomElement
	{
		// element contents

		protected internal string FAlgorithm;
		/// <summary>
		/// Zero or a negative value means no KeySize element is written.
		/// </summary>
		protected internal int FKeySize;
		protected internal byte[] FOAEPparams;
		/// <summary>
		/// Holds only the Algorithm attribute of an xmldsig DigestMethod child; it has no element
		/// of its own in this class.
		/// </summary>
		protected internal string FDigestMethod;

		public override void  Clear()
		{
			base.Clear();
			FAlgorithm = "";
			FKeySize = 0;
			SBUtils.__Global.SetLength(ref FOAEPparams, 0);
			FDigestMethod = "";
		}

		public bool IsEmpty()
		{
			// Empty only when all four fields are unset; a KeySize of 0 or below counts as unset.
			return (FAlgorithm == null || FAlgorithm.Length == 0)
				 && FKeySize <= 0 &&
				(FOAEPparams == null || FOAEPparams.Length == 0) &&
				(FDigestMethod == null || FDigestMethod.Length == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new SBXMLDefs.EElXMLEncryptedDataStructureError("No XML element available.");
			
			if (Element.LocalName != "EncryptionMethod" || (Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" && Element.Prefix != "xenc"))
				throw new SBXMLDefs.EElXMLEncryptedDataStructureError("Invalid XML element.");
			
			FXMLElement = Element;

			FAlgorithm = Element["Algorithm"];
			
			// load key size (optional)
			TElXMLDOMElement xmlElemKeySize = SBXMLSec.__Global.FindChildElementEnc(Element, "KeySize");
			if (xmlElemKeySize != null)
				FKeySize = SBStrUtils.__Global.StrToInt(SBUtils.__Global.Trim(SBXMLSec.__Global.GetStrictTextFromXMLElement(xmlElemKeySize)));
			
			// load OAEP params (optional)
			TElXMLDOMElement xmlElemOAEPparams = SBXMLSec.__Global.FindChildElementEnc(Element, "OAEPparams");
			if (xmlElemOAEPparams != null)
				FOAEPparams = SBXMLSec.__Global.ConvertFromBase64String(SBXMLSec.__Global.GetStrictTextFromXMLElement(xmlElemOAEPparams));

			// DigestMethod is looked up with the signature-namespace finder, matching the xmldsig
			// namespace it is written in on save.
			TElXMLDOMElement xmlElemDigestMethod = SBXMLSec.__Global.FindChildElementSig(Element, "DigestMethod");
			if (xmlElemDigestMethod != null)
				FDigestMethod = xmlElemDigestMethod["Algorithm"];
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBXMLDefs.EElXMLEncryptionError("No XML document available.");

			TElXMLDOMElement xmlElemKeySize;
			TElXMLDOMElement xmlElemOAEPparam;
			TElXMLDOMElement xmlElemDigestMethod;
			string elemData;


			// Children are written in a fixed order: KeySize, then OAEPparams, then DigestMethod,
			// each only when set.
			TElXMLDOMElement result = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "EncryptionMethod");
			FXMLElement = result;
			
			if (FAlgorithm != null && FAlgorithm.Length > 0)
				result["Algorithm"] = FAlgorithm;
			
			// save key size (optional)
			if (KeySize > 0)
			{
				xmlElemKeySize = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "KeySize");
				elemData = SBStrUtils.__Global.IntToStr(FKeySize);
				
				if (Formatter != null)
					Formatter.AppendElementWithText(result, xmlElemKeySize, elemData, 0);
				else
				{
					SBXMLSec.__Global.AddTextToXMLElement(elemData, xmlElemKeySize);
					result.AppendChild(xmlElemKeySize);
				}
			}
			
			// save OAEP params (optional)
			if (FOAEPparams != null && FOAEPparams.Length > 0)
			{
				xmlElemOAEPparam = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "OAEPparams");
				if (Formatter != null)
					Formatter.AppendElementWithText(result, xmlElemOAEPparam, SBXMLSec.__Global.ConvertToBase64String(FOAEPparams), 1);
				else
				{
					SBXMLSec.__Global.AddTextToXMLElement(SBXMLSec.__Global.ConvertToBase64String(FOAEPparams), xmlElemOAEPparam);
					result.AppendChild(xmlElemOAEPparam);
				}
			}

			if (FDigestMethod != null && FDigestMethod.Length > 0)
			{
				// Written as an empty element in the xmldsig namespace whose only content is the
				// Algorithm attribute.
				xmlElemDigestMethod = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
				xmlElemDigestMethod["Algorithm"] = FDigestMethod;
				
				if (Formatter != null)
					Formatter.AppendElement(result, xmlElemDigestMethod);
				else
					result.AppendChild(xmlElemDigestMethod);
			}
			return result;
		}

		public string Algorithm
		{
			get
			{
				return FAlgorithm;
			}

			set
			{
				FAlgorithm = value;
			}
		}

		public int KeySize
		{
			get
			{
				return FKeySize;
			}

			set
			{
				FKeySize = value;
			}
		}

		public byte[] OAEPparams
		{
			get
			{
				return FOAEPparams;
			}

			set
			{
				FOAEPparams = value;
			}
		}

		public string DigestMethod
		{
			get
			{
				return FDigestMethod;
			}

			set
			{
				FDigestMethod = value;
			}
		}
	}
}
namespace SBXMLSec
{
	/// <summary>
	/// Represents the EncryptionProperties element.
	/// </summary>
	public class TElXMLProperties : TElXMLCustomElement
	{
		/// <summary>
		/// Standard DOM node type codes for element, text and comment nodes.
		/// </summary>
		private const int XML_ELEMENT_NODE = 1;
		private const int XML_TEXT_NODE = 3;
		private const int XML_COMMENT_NODE = 8;

		/// <summary>
		/// Only the list is created here. FNamePrefix, FNamespaceURI and FPrefix stay null until a
		/// subclass constructor sets them, and both LoadFromXML and SaveToXML build element names
		/// from them.
		/// </summary>
		public TElXMLProperties()
		{
			FProperies = new ArrayList();
		}

		protected String FNamePrefix;
		protected String FNamespaceURI;
		protected String FPrefix;
		protected String FID;
		/// <summary>
		/// Holds TElXMLProperty objects; Add and Insert keep null out of it.
		/// </summary>
		protected ArrayList FProperies;

		protected int GetCount()
		{
			return FProperies.Count;
		}

		/// <summary>
		/// Checked against Count. For example, index 2 in a list of two throws EElXMLError "Index
		/// out of bounds (2).".
		/// </summary>
		protected TElXMLProperty GetPropery(int Index)
		{
			if (Index >= 0 && Index < Count)
				return FProperies[Index] as TElXMLProperty;
			else
				throw new SBXMLDefs.EElXMLError(String.Format("Index out of bounds ({0}).", Index));
		}

		/// <summary>
		/// Checks whether this instance holds any XML element data.
		/// </summary>
		/// <returns>True if this instance holds no XML element data, False otherwise.</returns>
		public bool IsEmpty()
		{
			// Empty when there is no Id and no property entries.
			return (FID == null || FID.Length == 0) && (FProperies.Count == 0);
		}

		/// <summary>
		/// Loads properties from the specified XML element.
		/// </summary>
		/// <param name="Element">An XML element to load properties from.</param>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new SBXMLDefs.EElXMLError("No XML element available.");

			// The expected local name is FNamePrefix plus "Properties", for example
			// EncryptionProperties in the encryption subclass. As elsewhere, a matching namespace
			// or a matching prefix is enough.
			if (Element.LocalName != FNamePrefix + "Properties" || (Element.NamespaceURI != FNamespaceURI && Element.Prefix != FPrefix))
				throw new SBXMLDefs.EElXMLError("Invalid XML element.");
			
			FXMLElement = Element;
			
			FID = Element["Id"];
			
			TElXMLProperty property;
			TElXMLDOMElement propertyElement;

			TElXMLDOMNode node = Element.FirstChild;
			while (node != null)
			{
				// Child elements in this namespace, or with this prefix, must be named FNamePrefix
				// plus "Property"; any other such element throws.
				if (node.NodeType == XML_ELEMENT_NODE &&
					(node.NamespaceURI == FNamespaceURI || node.Prefix == FPrefix))
				{
					if (node.LocalName == FNamePrefix + "Property")
					{
						propertyElement = node as TElXMLDOMElement;
						property = new TElXMLProperty();
						property.ID = propertyElement["Id"];
						property.Target = propertyElement["Target"];
						// The property keeps a reference to the source element itself; SaveToXML
						// later clones that element's children.
						property.PropertyNode = propertyElement;
						Add(property);
					}
					else
						throw new SBXMLDefs.EElXMLError("Invalid XML element.");
				}
				else if (node.NodeType != XML_TEXT_NODE &&
					node.NodeType != XML_COMMENT_NODE)
					throw new SBXMLDefs.EElXMLError("Invalid XML element.");
				node = node.NextSibling;
			}
		}


		/// <summary>
		/// Converts this object into an XML element and attaches it to the document.
		/// </summary>
		/// <param name="Document">Document to which the element is attached.</param>
		/// <returns>XML element that represents this object.</returns>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{			
			TElXMLDOMNode propertyNode;
			TElXMLDOMElement propertyElement;

			TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FNamePrefix + "Properties");
			FXMLElement = result;

			if (FID != null && FID.Length > 0)
				result["Id"] = FID;

			for (int i = 0; i < FProperies.Count; i++)
			{
				propertyElement = Document.CreateElementNS(FNamespaceURI, FNamePrefix + "Property");
				// Id is written only when non-empty, but Target is always assigned, even when null
				// or empty.
				if ((FProperies[i] as TElXMLProperty).ID != null && (FProperies[i] as TElXMLProperty).ID.Length > 0)
					propertyElement["Id"] = (FProperies[i] as TElXMLProperty).ID;
				propertyElement["Target"] = (FProperies[i] as TElXMLProperty).Target;
				// Children of the stored PropertyNode are deep-cloned into the target document, so
				// the source element is left untouched and the output can belong to a different
				// document.
				if ((FProperies[i] as TElXMLProperty).PropertyNode != null)
				{
					propertyNode = (FProperies[i] as TElXMLProperty).PropertyNode.FirstChild;
					while (propertyNode != null)
					{
						propertyElement.AppendChild(propertyNode.CloneNode(true, Document));
						propertyNode = propertyNode.NextSibling;
					}
				}
				// Properties are appended in list order, through the formatter when one is given.
				if (Formatter != null)
					Formatter.AppendElement(result, propertyElement);
				else
					result.AppendChild(propertyElement);
			}

			return result;
		}

		/// <summary>
		/// Appends the specified object to this Properties object.
		/// </summary>
		/// <param name="AProperty">Object to be appended.</param>
		public int Add(TElXMLProperty AProperty)
		{
			// Returns the position reported by ArrayList.Add, or -1 for null, which is not stored.
			if (AProperty != null)
				return FProperies.Add(AProperty);
			else
				return -1;
		}

		/// <summary>
		/// Insert the specified object into this Properties object to the specified position.
		/// </summary>
		/// <param name="Index">Position to which the new object is inserted.</param>
		/// <param name="AProperty">Object to be inserted.</param>
		public void Insert(int Index, TElXMLProperty AProperty)
		{
			// Null is ignored silently. An out-of-range Index is left to ArrayList.Insert, which
			// throws ArgumentOutOfRangeException.
			if (AProperty != null)
				FProperies.Insert(Index, AProperty);
		}

		/// <summary>
		/// Deletes the Property specified by the index parameter.
		/// </summary>
		/// <param name="Index">Index of the child to be deleted.</param>
		public void Delete(int Index)
		{
			// Uses the same bounds check and message as GetPropery.
			if (Index >= 0 && Index < Count)
				FProperies.RemoveAt(Index);
			else
				throw new SBXMLDefs.EElXMLError(String.Format("Index out of bounds ({0}).", Index));
		}

		/// <summary>
		/// Clears the object and the XML element properties.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FProperies.Clear();
		}

		/// <summary>
		/// Virtual, so code holding a TElXMLProperties reference reaches the MetaClass of the
		/// actual runtime class.
		/// </summary>
		public virtual TElXMLProperties.MetaClass GetMetaClass() { return TElXMLProperties.MetaClass.instance; }

		/// <summary>
		/// Number of properties in this object.
		/// </summary>
		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		/// <summary>
		/// Contains Id attribute value of the Properties XML element.
		/// </summary>
		public String ID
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
		/// Returns the TElXMLProperty object specified by the Index.
		/// </summary>
		/// <param name="Index">Index of the object to be returned.</param>
		/// <returns>The object specified by the index parameter.</returns>
		[System.Runtime.CompilerServices.IndexerName("Properties")]
		public TElXMLProperty this[int Index]
		{
			get
			{
				return GetPropery(Index);
			}
		}

		/// <summary>
		/// Same range-checked lookup as the indexer, offered as a plain method.
		/// </summary>
		public TElXMLProperty get_PropertiesDefault(int Index)
		{
			return GetPropery(Index);
		}

	#region DummyMetaClass
		public class MetaClass
		{
			internal static readonly MetaClass instance = new MetaClass();
			/// <summary>
			/// Gets an instance of the MetaClass associated with the current class.
			/// </summary>
			public static MetaClass Instance { get { return instance; } }

			protected internal MetaClass() { }
			#region Class operations

			public virtual Type ActualType { get { return typeof(SBXMLSec.TElXMLProperties); } }

			public virtual object @new() 
			{
				return new SBXMLSec.TElXMLProperties();
			}
			#endregion
		}
		#endregion
	}
}

namespace SBXMLEnc
{
	/// <summary>
	/// Represents the EncryptionProperties element.
	/// </summary>
	public class TElXMLEncryptionProperties : TElXMLProperties
	{
		/// <summary>
		/// These three values make the base class load and save EncryptionProperties and
		/// EncryptionProperty elements in the xmlenc namespace, also accepting the xenc prefix.
		/// </summary>
		public TElXMLEncryptionProperties()
		{
			FNamePrefix = "Encryption";
			FNamespaceURI = "http://www.w3.org/2001/04/xmlenc#";
			FPrefix = "xenc";
		}

		public override TElXMLProperties.MetaClass GetMetaClass() { return TElXMLEncryptionProperties.MetaClass.instance; }

	#region DummyMetaClass
		/// <summary>
		/// Hides the base static instance with new while overriding the virtual members, so each
		/// class keeps its own singleton.
		/// </summary>
		public new class MetaClass : TElXMLProperties.MetaClass
		{
			internal new static readonly MetaClass instance = new MetaClass();
			/// <summary>
			/// Gets an instance of the MetaClass associated with the current class.
			/// </summary>
			public new static MetaClass Instance { get { return instance; } }

			protected internal MetaClass() { }
			#region Class operations

			public override Type ActualType { get { return typeof(SBXMLEnc.TElXMLEncryptionProperties); } }

			public override object @new() 
			{
				return new SBXMLEnc.TElXMLEncryptionProperties();
			}
			#endregion
		}
		#endregion
	}
}

namespace SBXMLEnc
{
	/// <summary>
	/// Represents the EncryptedKey element from XML.
	/// </summary>
	public class TElXMLEncryptedKey : TElXMLEncryptedType
	{
		public TElXMLEncryptedKey()
		{
			// Sets the inherited FName at construction, before any load or save runs in the base
			// class.
			FName = "EncryptedKey";
		}

		protected internal string FCarriedKeyName;
		protected internal string FRecipient;

		public override void  Clear()
		{
			base.Clear();
			FRecipient = "";
			FCarriedKeyName = "";
		}

		public override bool IsEmpty()
		{
			// Empty only when the base content is empty and both Recipient and CarriedKeyName are
			// null or empty.
			return base.IsEmpty() && (FRecipient == null || FRecipient.Length == 0) &&
				(FCarriedKeyName == null || FCarriedKeyName.Length == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// The base load runs first; if it throws, Recipient and CarriedKeyName are not read.
			base.LoadFromXML(Element);
			FRecipient = Element["Recipient"];

			TElXMLDOMElement encryptionPropertiesElement = SBXMLSec.__Global.FindChildElementEnc(Element, "CarriedKeyName");
			// Only the text of the CarriedKeyName child is kept; when the child is missing, the
			// field keeps its previous value.
			if (encryptionPropertiesElement != null)
				FCarriedKeyName = SBXMLSec.__Global.GetStrictTextFromXMLElement(encryptionPropertiesElement);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			// The base builds the element and its shared content; Recipient and CarriedKeyName are
			// then added to the returned element.
			TElXMLDOMElement result = base.SaveToXML(Document, Formatter);
			if (FRecipient != null && FRecipient.Length > 0)
				result["Recipient"] = FRecipient;


			if (FCarriedKeyName != null && FCarriedKeyName.Length > 0)
			{
				// CarriedKeyName bypasses the formatter and is appended after every child the base
				// wrote, so it always comes last.
				TElXMLDOMElement carriedKeyNameElement = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CarriedKeyName");
				result.AppendChild(carriedKeyNameElement);
				SBXMLSec.__Global.AddTextToXMLElement(FCarriedKeyName, carriedKeyNameElement);
			}
			return result;
		}

		public string CarriedKeyName
		{
			get
			{
				return FCarriedKeyName;
			}

			set
			{
				FCarriedKeyName = value;
			}
		}

		public string Recipient
		{
			get
			{
				return FRecipient;
			}

			set
			{
				FRecipient = value;
			}
		}
	}
}

namespace SBXMLEnc
{
	/// <summary>
	/// An object for keeping information about an exception from the decryption procedure.
	/// </summary>
	public class TElXMLDecryptionExcept
	{
		// element contents

		protected string FID;
		protected string FURI;

		//  clones this instance
		public TElXMLDecryptionExcept Clone()
		{
			// Copies both fields into a new instance; strings are immutable, so the copy does not
			// change when the original does.
			TElXMLDecryptionExcept result = new TElXMLDecryptionExcept();
			result.FID = FID;
			result.FURI = FURI;
			return result;
		}

		/// <summary>
		/// XML element ID
		/// </summary>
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
		/// XML element URI
		/// </summary>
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
	}
}
namespace SBXMLTransform
{
	/// <summary>
	/// Base class for all transforms.
	/// </summary>
	public abstract class TElXMLTransform : TElXMLCustomElement
	{
		public TElXMLTransform()
		{
			// GetMetaClass is virtual, so a subclass overriding it supplies its own default
			// algorithm URI, even though this runs before the subclass constructor body.
			FTransformAlgorithmURI = GetMetaClass().GetDefaultTransformAlgorithmURI();
			FTransformProperties = new TSBTransformProperties(new ulong[1]);
		}

		protected internal string FTransformAlgorithmURI;
		protected internal TSBTransformProperties FTransformProperties;
		/// <summary>
		/// These fields hold the results and inputs of the last transform call; ClearData resets
		/// all of them.
		/// </summary>
		protected internal byte[] FTransformedData;
		protected internal TElXMLDOMNode FTransformedNode;
		protected internal TElXMLDOMNodeList FTransformedNodes;
		protected internal TElXMLDOMNode FReferenceNode;
		protected internal TElXMLDOMNode[] FReferenceNodes;
		protected internal TElXMLDOMDocument FLoadedDocument;

		/// <summary>
		/// Applies the transformation to the supplied data.
		/// </summary>
		public abstract short TransformData(byte[] Data);
		
		/// <summary>
		/// Transforms a node with a reference node.
		/// </summary>
		/// <param name="Node">Node to be transformed.</param>
		/// <param name="Reference">Node where Node is found.</param>
		public abstract short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference);
		
		/// <summary>
		/// Transforms a node with several reference nodes.
		/// </summary>
		/// <param name="Nodes">Nodes to be transformed.</param>
		/// <param name="Reference">Nodes where Node is found.</param>
		public abstract short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference);
		/// <summary>
		/// Empties the result bytes and passes the transformed node, the transformed node list and
		/// the loaded document through FreeAndNil, using the same object-local pattern as Clear.
		/// </summary>
		protected internal virtual void ClearData()
		{
			SBUtils.__Global.SetLength(ref FTransformedData, 0);
			object item = FTransformedNode;
			SBUtils.__Global.FreeAndNil(ref item);
			FTransformedNode = item as TElXMLDOMNode;
			item = FTransformedNodes;
			SBUtils.__Global.FreeAndNil(ref item);
			FTransformedNodes = item as TElXMLDOMNodeList;
			// Reference nodes are only dropped, not passed to FreeAndNil, and the array becomes
			// empty rather than null.
			FReferenceNode = null;
			FReferenceNodes = new TElXMLDOMNode[0];
			item = FLoadedDocument;
			SBUtils.__Global.FreeAndNil(ref item);
			FLoadedDocument = item as TElXMLDOMDocument;
		}

		/// <summary>
		/// Base defaults: Clone returns null and ConcatTransforms returns false unless a subclass
		/// overrides them.
		/// </summary>
		protected internal virtual TElXMLTransform Clone()
		{
			return null;
		}

		protected internal virtual bool ConcatTransforms(TElXMLTransform Transform)
		{
			return false;
		}
		public override void  Clear()
		{
			base.Clear();
			// Clear empties the algorithm URI instead of restoring the default that the
			// constructor set.
			FTransformAlgorithmURI = "";
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new SBXMLDefs.EElXMLTransformError("No XML element available.");
			
			FXMLElement = Element;
			
			// load URI/Algorithm
			FTransformAlgorithmURI = Element["Algorithm"];
			// The check goes through the virtual GetMetaClass. The base MetaClass rejects every
			// algorithm, so a load succeeds only for a subclass whose MetaClass overrides the
			// check.
			if (!GetMetaClass().IsTransformAlgorithmSupported(FTransformAlgorithmURI))
				throw new SBXMLDefs.EElXMLTransformError("Bad transform algorithm.");
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBXMLDefs.EElXMLTransformError("No XML document available.");
			
			// Transform elements are written in the xmldsig namespace, and Algorithm is always
			// set, even when empty.
			TElXMLDOMElement result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Transform");
			FXMLElement = result;
			
			result["Algorithm"] = FTransformAlgorithmURI;

			return result;
		}

		public virtual TElXMLTransform.MetaClass GetMetaClass() { return TElXMLTransform.MetaClass.instance; }

		/// <summary>
		/// These static helpers query the base MetaClass singleton directly, so they return false
		/// and an empty string whatever subclass exists.
		/// </summary>
		public static bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return TElXMLTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
		}

		public static string GetDefaultTransformAlgorithmURI()
		{
			return TElXMLTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
		}
		public string TransformAlgorithmURI
		{
			get
			{
				return FTransformAlgorithmURI;
			}
			set
			{
				FTransformAlgorithmURI = value;
			}
		}

		/// <summary>
		/// Returns the processing result of the transform.
		/// </summary>
		public byte[] TransformedData
		{
			get
			{
				return FTransformedData;
			}

			set
			{
				FTransformedData = value;
			}
		}

		/// <summary>
		/// This XML node is the result of the transformation
		/// </summary>
		public TElXMLDOMNode TransformedNode
		{
			get
			{
				return FTransformedNode;
			}

			set
			{
				FTransformedNode = value;
			}
		}

		public TElXMLDOMNodeList TransformedNodes
		{
			get
			{
				return FTransformedNodes;
			}

			set
			{
				FTransformedNodes = value;
			}
		}

		public TElXMLDOMNode ReferenceNode
		{
			get
			{
				return FReferenceNode;
			}

			set
			{
				FReferenceNode = value;
			}
		}

		public TElXMLDOMNode[] ReferenceNodes
		{
			get
			{
				return FReferenceNodes;
			}

			set
			{
				FReferenceNodes = value;
			}
		}

	#region DummyMetaClass
		public class MetaClass
		{
			internal static readonly MetaClass instance = new MetaClass();
			/// <summary>
			/// Gets an instance of the MetaClass associated with the current class.
			/// </summary>
			public static MetaClass Instance { get { return instance; } }

			protected internal MetaClass() { }
			#region Class operations

			public virtual Type ActualType { get { return typeof(SBXMLTransform.TElXMLTransform); } }

			/// <summary>
			/// Base answers: no algorithm is supported and the default URI is an empty string.
			/// </summary>
			public virtual bool IsTransformAlgorithmSupported(string Algorithm) { return false; }
			public virtual string GetDefaultTransformAlgorithmURI() { return ""; }

			public virtual object @new() 
			{
				// Throws because the base class is abstract; a concrete subclass's MetaClass has
				// to override @new to create instances.
				throw new Exception("Abstract Class");
			}
			#endregion
		}
		#endregion
	}
}
