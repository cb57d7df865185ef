/*
 * Maps three XML security structures to objects and back: an XML-DSig RetrievalMethod, an
 * XML-Encryption AgreementMethod with its nonce, digest and two nested key infos, and a Properties
 * list of Property entries. Each LoadFromXML first checks the element's local name and accepts it
 * when either its namespace URI or its prefix matches, then reads attributes and children. Each
 * SaveToXML builds a fresh element in the given document, writing optional values only when
 * non-empty. The agreement method creates its key info objects lazily on first access, and both it
 * and the properties list free the objects they hold in Destroy before calling the base.
 */
using System;

using EEncryptedDataStructureError = SBXMLDefs.EElXMLEncryptedDataStructureError;
using EElXMLError = SBXMLDefs.EElXMLError;

using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBCryptoProv;
using SBXMLUtils;
#pragma warning disable 1591
namespace SBXMLSec
{
	/// <summary>
	/// Key info item for a RetrievalMethod element, carrying only its Type and URI attribute values
	/// as strings.
	/// </summary>
	public class TElXMLKeyInfoRetrievalMethod : TElXMLKeyInfoItem
	{
		private string FDataType;

		private string FURI;

		protected internal override void LoadFromXML(TElXMLDOMNode Element)
		{
			if (Element == null)
			{
				throw new EElXMLError(725003, "No XML element available.");
			}

			// The namespace test passes if either the URI or the prefix matches, so an element
			// prefixed "ds" is accepted even under another namespace URI.
			if (!(Element is TElXMLDOMElement) || (Element.LocalName != "RetrievalMethod") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && (Element.Prefix != "ds")))
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}

			// Both fields are overwritten on every load with whatever the attribute lookup
			// returns.
			FDataType = (Element as TElXMLDOMElement).get_AttribStrings(@"Type");
			FURI = (Element as TElXMLDOMElement).get_AttribStrings(@"URI");
		}

		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)
		{
			TElXMLDOMNode result = Document.CreateElementNS(@"http://www.w3.org/2000/09/xmldsig#", @"RetrievalMethod");

			// A null or empty value leaves the attribute out, so a Type="" attribute does not
			// survive a load and save round trip.
			if ((FDataType != null ? FDataType.Length : 0) > 0)
			{
				(result as TElXMLDOMElement).set_AttribStrings("Type", FDataType);
			}

			if ((FURI != null ? FURI.Length : 0) > 0)
			{
				(result as TElXMLDOMElement).set_AttribStrings("URI", FURI);
			}

			return result;
		}

		public TElXMLKeyInfoRetrievalMethod() : base()
		{
			FDataType = SBXMLDefs.__Global.EmptyXMLString;
			FURI = SBXMLDefs.__Global.EmptyXMLString;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FDataType);
			SBUtils.__Global.ReleaseString(ref FURI);
			base.Destroy();
		}

		public string DataType
		{
			get
			{
				return FDataType;
			}

			set
			{
				FDataType = value;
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
	}

	/// <summary>
	/// Key info item for an xenc AgreementMethod: algorithm, optional KA-Nonce bytes, optional
	/// digest method, and originator and recipient key infos.
	/// </summary>
	public class TElXMLKeyInfoAgreementMethod : TElXMLKeyInfoItem
	{
		/// <summary>
		/// Text format code handed to the formatter when it appends the nonce element with its
		/// text.
		/// </summary>
		private const short etfStandard = 1;

		protected internal string FAlgorithm;

		protected internal string FDigestMethod;

		protected internal byte[] FKANonce;

		protected internal TElXMLKeyInfo FOriginatorKeyInfo;

		protected internal TElXMLKeyInfo FRecipientKeyInfo;

		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;

		protected internal override void LoadFromXML(TElXMLDOMNode Element)
		{
			// These fields are reset before the element checks, so a load that throws leaves them
			// empty rather than holding values from an earlier load.
			SBUtils.__Global.SetLength(ref FKANonce, 0);
			FAlgorithm = SBXMLDefs.__Global.EmptyXMLString;
			FDigestMethod = SBXMLDefs.__Global.EmptyXMLString;
			if (Element == null)
			{
				throw new EEncryptedDataStructureError(725003, "No XML element available.");
			}

			if (!(Element is TElXMLDOMElement) || (Element.LocalName != "AgreementMethod") || ((Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#") && (Element.Prefix != "xenc")))
			{
				throw new EEncryptedDataStructureError(725009, "Invalid XML element.");
			}

			FAlgorithm = (Element as TElXMLDOMElement).get_AttribStrings(@"Algorithm");
			// KA-Nonce is looked up in the encryption namespace but DigestMethod in the signature
			// namespace, the same namespaces SaveToXML writes them in.
			TElXMLDOMElement child = __Global.FindChildElementEnc(Element as TElXMLDOMElement, @"KA-Nonce");
			if (child != null)
			{
				// The nonce is read as the element's text and Base64-decoded into bytes.
				FKANonce = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(child));
			}

			child = __Global.FindChildElementSig(Element as TElXMLDOMElement, @"DigestMethod");
			if (child != null)
			{
				FDigestMethod = child.get_AttribStrings(@"Algorithm");
			}

			child = __Global.FindChildElementEnc(Element as TElXMLDOMElement, @"OriginatorKeyInfo");
			if (child != null)
			{
				// Goes through the property getter, which creates the key info object on first
				// use, so loading works when none was assigned beforehand.
				this.OriginatorKeyInfo.LoadFromXML(child);
			}

			child = __Global.FindChildElementEnc(Element as TElXMLDOMElement, @"RecipientKeyInfo");
			if (child != null)
			{
				this.RecipientKeyInfo.LoadFromXML(child);
			}
		}

		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)
		{
			if (Document == null)
			{
				throw new EElXMLError(725002, "No XML document available.");
			}

			TElXMLDOMElement child;
			string tmpData;
			// Children are written in a fixed order: KA-Nonce, DigestMethod, OriginatorKeyInfo,
			// RecipientKeyInfo.
			TElXMLDOMNode t = Document.CreateElementNS(@"http://www.w3.org/2001/04/xmlenc#", @"AgreementMethod");
			if ((FAlgorithm != null ? FAlgorithm.Length : 0) > 0)
			{
				(t as TElXMLDOMElement).set_AttribStrings(@"Algorithm", FAlgorithm);
			}

			if ((FKANonce != null ? FKANonce.Length : 0) > 0)
			{
				child = Document.CreateElementNS(@"http://www.w3.org/2001/04/xmlenc#", @"KA-Nonce");
				tmpData = SBXMLUtils.__Global.ConvertToBase64String(FKANonce);
				if (Formatter != null)
				{
					// With a formatter, the formatter attaches the child and its text; without one
					// the text is added directly and the child appended.
					Formatter.AppendElementWithText(t as TElXMLDOMElement, child, tmpData, etfStandard);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(tmpData, child);
					t.AppendChild(child);
				}
			}

			if ((FDigestMethod != null ? FDigestMethod.Length : 0) > 0)
			{
				child = Document.CreateElementNS(@"http://www.w3.org/2000/09/xmldsig#", @"DigestMethod");
				child.set_AttribStrings(@"Algorithm", FDigestMethod);
				if (Formatter != null)
				{
					Formatter.AppendElement(t as TElXMLDOMElement, child);
				}
				else
				{
					t.AppendChild(child);
				}
			}

			try
			{
				if (Formatter != null)
				{
					// Pushing the new element lets the formatter treat the key info children as
					// nested one level deeper; the matching Pop follows once both are written.
					Formatter.Push(t as TElXMLDOMElement);
				}

				// Key infos are written only when they exist and are not empty, so a getter call
				// that only created an empty object adds no element.
				if ((FOriginatorKeyInfo != null) && !FOriginatorKeyInfo.IsEmpty())
				{
					child = FOriginatorKeyInfo.SaveToXML(Document, Formatter);
					if (Formatter != null)
					{
						Formatter.AppendElement(t as TElXMLDOMElement, child);
					}
					else
					{
						t.AppendChild(child);
					}
				}

				if ((FRecipientKeyInfo != null) && !FRecipientKeyInfo.IsEmpty())
				{
					child = FRecipientKeyInfo.SaveToXML(Document);
					if (Formatter != null)
					{
						Formatter.AppendElement(t as TElXMLDOMElement, child);
					}
					else
					{
						t.AppendChild(child);
					}
				}

				if (Formatter != null)
				{
					Formatter.Pop();
				}
			}
			catch (Exception)
			{
				// On any failure the partly built element is freed and the exception rethrown; the
				// object temporary is needed because FreeAndNil takes an object by reference.
				object tmpObj = t;
				SBUtils.__Global.FreeAndNil(ref tmpObj);
				t = tmpObj as TElXMLDOMNode;
				throw;
			}

			return t;
		}

		/// <summary>
		/// Creates the recipient key info on demand with element name RecipientKeyInfo in the xenc
		/// namespace and prefix; the crypto provider manager is copied in only at creation, so a
		/// later change to CryptoProviderManager does not reach an existing object.
		/// </summary>
		protected internal TElXMLKeyInfo GetRecipientKeyInfo()
		{
			if (FRecipientKeyInfo == null)
			{
				FRecipientKeyInfo = new TElXMLKeyInfo();
				FRecipientKeyInfo.FCryptoProviderManager = FCryptoProviderManager;
				FRecipientKeyInfo.FName = @"RecipientKeyInfo";
				FRecipientKeyInfo.FNamespaceURI = @"http://www.w3.org/2001/04/xmlenc#";
				FRecipientKeyInfo.FPrefix = @"xenc";
			}

			return FRecipientKeyInfo;
		}

		/// <summary>
		/// Same lazy creation as for the recipient, here for the OriginatorKeyInfo element.
		/// </summary>
		protected internal TElXMLKeyInfo GetOriginatorKeyInfo()
		{
			if (FOriginatorKeyInfo == null)
			{
				FOriginatorKeyInfo = new TElXMLKeyInfo();
				FOriginatorKeyInfo.CryptoProviderManager = FCryptoProviderManager;
				FOriginatorKeyInfo.FName = @"OriginatorKeyInfo";
				FOriginatorKeyInfo.FNamespaceURI = @"http://www.w3.org/2001/04/xmlenc#";
				FOriginatorKeyInfo.FPrefix = @"xenc";
			}

			return FOriginatorKeyInfo;
		}

		protected internal void SetKANonce(byte[] Value)
		{
			FKANonce = SBUtils.__Global.CloneArray(Value);
		}

		public TElXMLKeyInfoAgreementMethod() : base()
		{
			FAlgorithm = SBXMLDefs.__Global.EmptyXMLString;
			FDigestMethod = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FKANonce, 0);
			FOriginatorKeyInfo = null;
			FRecipientKeyInfo = null;
			FCryptoProviderManager = null;
		}

		public override void Destroy()
		{
			// Both key infos are freed and their fields set to null, including any objects
			// assigned through the setters, so this object treats them as its own.
			object tmpObj = FOriginatorKeyInfo;
			SBUtils.__Global.FreeAndNil(ref tmpObj);
			FOriginatorKeyInfo = tmpObj as TElXMLKeyInfo;
			tmpObj = FRecipientKeyInfo;
			SBUtils.__Global.FreeAndNil(ref tmpObj);
			FRecipientKeyInfo = tmpObj as TElXMLKeyInfo;
			SBUtils.__Global.ReleaseArray(ref FKANonce);
			SBUtils.__Global.ReleaseString(ref FAlgorithm);
			SBUtils.__Global.ReleaseString(ref FDigestMethod);
			base.Destroy();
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

		public byte[] KANonce
		{
			get
			{
				// Returns the stored array itself, so changing its bytes changes this object's
				// nonce.
				return FKANonce;
			}

			set
			{
				SetKANonce(value);
			}
		}

		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}

			set
			{
				FCryptoProviderManager = value;
			}
		}

		public TElXMLKeyInfo OriginatorKeyInfo
		{
			get
			{
				// Never returns null: the first read creates the key info.
				return GetOriginatorKeyInfo();
			}

			set
			{
				FOriginatorKeyInfo = value;
			}
		}

		public TElXMLKeyInfo RecipientKeyInfo
		{
			get
			{
				return GetRecipientKeyInfo();
			}

			set
			{
				FRecipientKeyInfo = value;
			}
		}
	}

	/// <summary>
	/// One Property entry: its Id and Target values and a DOM element whose children carry the
	/// property's content.
	/// </summary>
	public class TElXMLProperty : TSBDisposableBase
	{
		protected string FID;

		protected string FTarget;

		protected TElXMLDOMElement FPropertyNode;

		protected bool FOwnPropertyNode;

		public TElXMLProperty() : base()
		{
			FID = SBXMLDefs.__Global.EmptyXMLString;
			FTarget = SBXMLDefs.__Global.EmptyXMLString;
			FPropertyNode = null;
			FOwnPropertyNode = false;
		}

		public override void Destroy()
		{
			// The node is freed only when owned; otherwise the reference is just dropped, since
			// the node then belongs to a DOM tree held elsewhere.
			if (FOwnPropertyNode)
			{
				object tmpObj = FPropertyNode;
				SBUtils.__Global.FreeAndNil(ref tmpObj);
				FPropertyNode = tmpObj as TElXMLDOMElement;
			}
			else
			{
				FPropertyNode = null;
			}

			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FTarget);
			base.Destroy();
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

		public TElXMLDOMElement PropertyNode
		{
			get
			{
				return FPropertyNode;
			}

			set
			{
				FPropertyNode = value;
			}
		}

		public bool OwnPropertyNode
		{
			get
			{
				return FOwnPropertyNode;
			}

			set
			{
				FOwnPropertyNode = value;
			}
		}
	}

	/// <summary>
	/// Ordered list of Property entries under a Properties element, with element names built from a
	/// name prefix, namespace URI and prefix.
	/// </summary>
	public class TElXMLProperties : TElXMLCustomElement
	{
		/// <summary>
		/// DOM node type codes as returned by NodeType: element 1, text 3, comment 8.
		/// </summary>
		private const short ntElement = 1;

		private const short ntText = 3;

		private const short ntComment = 8;

		/// <summary>
		/// Prepended to the local names; when empty the elements are simply Properties and
		/// Property.
		/// </summary>
		protected string FNamePrefix;

		protected string FNamespaceURI;

		protected string FPrefix;

		protected string FID;

		protected System.Collections.ArrayList FProperies;

		/// <summary>
		/// The list owns its entries: each property is freed before the list is emptied.
		/// </summary>
		protected void ClearProperties()
		{
			for (int i = 0; i < FProperies.Count; i++)
			{
				(FProperies[i] as TElXMLProperty).Free();
				FProperies[i] = null;
			}

			FProperies.Clear();
		}

		protected int GetCount()
		{
			return FProperies.Count;
		}

		protected TElXMLProperty GetPropery(int Index)
		{
			TElXMLProperty result;
			// Valid indexes run from 0 to Count-1; with Count 3, Index 3 raises error 724995.
			if ((Index >= 0) && (Index < this.Count))
			{
				result = FProperies[Index] as TElXMLProperty;
			}
			else
			{
				throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
			}

			return result;
		}

		public TElXMLProperties() : base()
		{
			FProperies = new System.Collections.ArrayList();
		}

		public override void Destroy()
		{
			ClearProperties();
			object tmpObj = FProperies;
			SBUtils.__Global.FreeAndNil(ref tmpObj);
			FProperies = tmpObj as System.Collections.ArrayList;
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FNamePrefix);
			SBUtils.__Global.ReleaseString(ref FNamespaceURI);
			SBUtils.__Global.ReleaseString(ref FPrefix);
			base.Destroy();
		}

		public bool IsEmpty()
		{
			string tmpStr = FID;
			// Counts as empty only when there is no Id and no properties.
			return ((tmpStr != null ? tmpStr.Length : 0) == 0) && (FProperies.Count == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clear runs before the checks, so even a load that throws drops the existing
			// properties and Id.
			Clear();
			if (Element == null)
			{
				throw new EElXMLError(725003, "No XML element available.");
			}

			if ((Element.LocalName != (FNamePrefix + @"Properties")) || ((Element.NamespaceURI != FNamespaceURI) && (Element.Prefix != FPrefix)))
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}

			// Keeps a reference to the loaded element itself.
			FXMLElement = Element;
			FID = Element.get_AttribStrings(@"Id");
			TElXMLDOMNode child = Element.FirstChild;
			while (child != null)
			{
				// A child element in the namespace must be a Property or it fails with 725009; any
				// element outside the namespace and prefix, and any node other than text or
				// comment, fails with 725008; whitespace text and comments are skipped.
				if ((child.NodeType == ntElement) && ((child.NamespaceURI == FNamespaceURI) || (child.Prefix == FPrefix)))
				{
					if (child.LocalName == (FNamePrefix + @"Property"))
					{
						TElXMLDOMElement childElement = child as TElXMLDOMElement;
						TElXMLProperty newProperty = new TElXMLProperty();
						newProperty.ID = childElement.get_AttribStrings(@"Id");
						newProperty.Target = childElement.get_AttribStrings(@"Target");
						// The property points into the loaded document and stays non-owning, so
						// freeing the list does not free those nodes.
						newProperty.PropertyNode = childElement;
						this.Add(newProperty);
					}
					else
					{
						throw new EElXMLError(725009, "Invalid XML element.");
					}
				}
				else if ((child.NodeType != ntText) && (child.NodeType != ntComment))
				{
					throw new EElXMLError(725008, "Invalid XML node.");
				}

				child = child.NextSibling;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMNode child;
			TElXMLDOMElement propElement;
			TElXMLDOMElement tmpElement = Document.CreateElementNS(FNamespaceURI, FNamePrefix + @"Properties");
			// The newly created element becomes the current XML element of this object.
			FXMLElement = tmpElement;
			if ((FID != null ? FID.Length : 0) > 0)
			{
				tmpElement.set_AttribStrings(@"Id", FID);
			}

			for (int j = 0; j < FProperies.Count; j++)
			{
				propElement = Document.CreateElementNS(FNamespaceURI, FNamePrefix + @"Property");
				if (((FProperies[j] as TElXMLProperty).ID != null ? (FProperies[j] as TElXMLProperty).ID.Length : 0) > 0)
				{
					propElement.set_AttribStrings(@"Id", (FProperies[j] as TElXMLProperty).ID);
				}

				// Target is always written, even when empty, unlike Id.
				propElement.set_AttribStrings(@"Target", (FProperies[j] as TElXMLProperty).Target);
				if ((FProperies[j] as TElXMLProperty).PropertyNode != null)
				{
					// Only the children of the stored node are deep-cloned into the target
					// document; the stored node itself is not modified and its own attributes are
					// not copied, as Id and Target come from the property fields.
					child = (FProperies[j] as TElXMLProperty).PropertyNode.FirstChild;
					while (child != null)
					{
						propElement.AppendChild(child.CloneNode(true, Document));
						child = child.NextSibling;
					}
				}

				if (Formatter != null)
				{
					Formatter.AppendElement(tmpElement, propElement);
				}
				else
				{
					tmpElement.AppendChild(propElement);
				}
			}

			return tmpElement;
		}

		/// <summary>
		/// Returns the position from the list, or -1 for a null property, which is not stored.
		/// </summary>
		public int Add(TElXMLProperty AProperty)
		{
			int result;
			if (AProperty != null)
			{
				result = FProperies.Add(AProperty);
			}
			else
			{
				result = -1;
			}

			return result;
		}

		/// <summary>
		/// A null property is ignored; an out-of-range index is rejected by ArrayList with
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void Insert(int Index, TElXMLProperty AProperty)
		{
			if (AProperty != null)
			{
				FProperies.Insert(Index, AProperty);
			}
		}

		public void Delete(int Index)
		{
			// The entry is freed before it is removed, since the list owns it.
			if ((Index >= 0) && (Index < this.Count))
			{
				(FProperies[Index] as TElXMLProperty).Free();
				FProperies.RemoveAt(Index);
			}
			else
			{
				throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
			}
		}

		/// <summary>
		/// Empties the list and the Id, but leaves the name prefix, namespace and prefix settings
		/// unchanged.
		/// </summary>
		public override void Clear()
		{
			ClearProperties();
			FID = SBXMLDefs.__Global.EmptyXMLString;
		}

		public int Count
		{
			get
			{
				return GetCount();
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
		/// IndexerName exposes this indexer as Properties to other .NET languages;
		/// get_PropertiesDefault gives the same bounds-checked access as a method.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Properties")]
		public TElXMLProperty this[int Index]
		{
			get
			{
				return GetPropery(Index);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElXMLProperty get_PropertiesDefault(int Index)
		{
			return GetPropery(Index);
		}
	}
}
#pragma warning restore 1591
