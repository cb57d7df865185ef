/*
 * Maps SAML 2.0 metadata elements to and from an XML DOM: localized names and URIs, endpoints,
 * indexed endpoints, the EntitiesDescriptor grouping element and KeyDescriptor. Each class follows
 * one pattern: LoadFromXML checks the element's local name, calls the virtual Clear to reset
 * state, remembers the source element, then reads attributes and children, throwing EElSAMLError
 * 725009 when a required part is missing. SaveToXML builds a fresh element in the metadata
 * namespace and writes back the held values, omitting optional attributes that are unset. A
 * private Cleanup holds the releasing logic shared by Clear and Destroy, and Destroy additionally
 * frees owned lists. TElSAMLEntitiesDescriptorElement recurses into nested descriptors and, when a
 * signature handler is attached, verifies the signature on load and protects the element on save.
 */
#region Using directives
using System;
using System.Collections;

using SBUtils;
using SBStrUtils;
using SBXMLCore;
using SBXMLUtils;
using SBX509;
using SBXMLSec;
using SBXMLSig;
using SBXMLSAMLCore;

#endregion

namespace SBXMLSAMLMetadata
{
	#region Types

	public class TElSAMLLocalizedNameType : TElSAMLElement
	{
		/// <summary>
		/// Expected local name: LoadFromXML rejects any element whose name differs, and SaveToXML
		/// uses it as the created element's name. The constructor does not assign it, and Cleanup
		/// does not release it, so it survives Clear and is released only in Destroy.
		/// </summary>
		protected string FElementName;
		protected string FLang;
		protected string FValue;

		/// <summary>
		/// Shared by Clear and Destroy; it touches only the per-instance values read from XML, not
		/// the element name.
		/// </summary>
		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FLang);
			SBUtils.__Global.ReleaseString(ref FValue);
		}

        public TElSAMLLocalizedNameType()
            : base()
        {
            this.FLang = SBStrUtils.__Global.EmptyString;
            this.FValue = SBStrUtils.__Global.EmptyString;
        }

        public override void Destroy()
		{
			this.Cleanup();
			SBUtils.__Global.ReleaseString(ref FElementName);
			base.Destroy();
		}

        public override void Clear()
		{
			this.Cleanup();
			base.Clear();
		}


        public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode AttrNode = null;

			// Order of checks matters: the object is cleared only after the element is known to be
			// the right kind, so a wrong element leaves the previous contents intact.
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");

			if (Element.LocalName != this.FElementName)
				throw new EElSAMLError(725009, "Invalid XML element.");

			// Clear runs before the required xml:lang check, so if that check throws, the object
			// is left cleared but still holding the new element.
			this.Clear();
			this.FXMLElement = Element;

			// Looked up by the XML namespace URI rather than by the literal "xml:" prefix; the
			// attribute is mandatory and its absence raises 725009.
			AttrNode = Element.Attributes.GetNamedItemNS("http://www.w3.org/XML/1998/namespace", "lang");
			if (AttrNode != null)
				this.FLang = ((TElXMLDOMAttr)AttrNode).Value;
			else
				throw new EElSAMLError(725009, "Invalid XML element.");
			
			// FXMLElement was set to Element just above, so this reads the text of the element
			// being loaded, including text of any nested nodes.
			this.FValue = FXMLElement.TextContent;
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = null;

			Result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", FElementName);

			// Lang is always written, even when empty, because this type has no notion of an
			// absent language.
			Result.SetAttributeNS("http://www.w3.org/XML/1998/namespace", "xml:lang", this.Lang);
			Result.TextContent = this.Value;

			return Result;
		}

        public string Lang
		{
			get
			{
				return FLang;
			}
			set
			{
				FLang = value;
			}
		}

        public string Value
		{
			get
			{
				return FValue;
			}
			set
			{
				FValue = value;
			}
		}



    }

	/// <summary>
	/// Same layout and behavior as TElSAMLLocalizedNameType: FElementName must hold the expected
	/// local name, xml:lang is required on load and always written on save, and the element's text
	/// becomes Value.
	/// </summary>
	public class TElSAMLLocalizedURIType : TElSAMLElement
	{
		protected string FElementName;
		protected string FLang;
		protected string FValue;

		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FLang);
			SBUtils.__Global.ReleaseString(ref FValue);
		}

        public TElSAMLLocalizedURIType()
            : base()
        {
            this.FLang = SBStrUtils.__Global.EmptyString;
            this.FValue = SBStrUtils.__Global.EmptyString;
        }

        public override void Destroy()
		{
			this.Cleanup();
			SBUtils.__Global.ReleaseString(ref FElementName);
			base.Destroy();
		}

        public override void Clear()
		{
			this.Cleanup();
			base.Clear();
		}


        public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode AttrNode = null;

			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");

			if (Element.LocalName != this.FElementName)
				throw new EElSAMLError(725009, "Invalid XML element.");

			this.Clear();
			this.FXMLElement = Element;

			AttrNode = Element.Attributes.GetNamedItemNS("http://www.w3.org/XML/1998/namespace", "lang");
			if (AttrNode != null)
				this.FLang = ((TElXMLDOMAttr)AttrNode).Value;
			else
				throw new EElSAMLError(725009, "Invalid XML element.");
			
			this.FValue = Element.TextContent;
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = null;

			Result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", FElementName);

			Result.SetAttributeNS("http://www.w3.org/XML/1998/namespace", "xml:lang", this.Lang);
			Result.TextContent = this.Value;

			return Result;
		}

        public string Lang
		{
			get
			{
				return FLang;
			}
			set
			{
				FLang = value;
			}
		}

        public string Value
		{
			get
			{
				return FValue;
			}
			set
			{
				FValue = value;
			}
		}



    }

	/// <summary>
	/// Endpoint with a required Binding and Location and an optional ResponseLocation; FElementName
	/// selects which concrete element name is accepted and produced.
	/// </summary>
	public class TElSAMLEndpointType : TElSAMLElement
	{
		protected string FElementName;
		protected string FBinding;
		protected string FLocation;
		protected string FResponseLocation;

		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FBinding);
			SBUtils.__Global.ReleaseString(ref FLocation);
			SBUtils.__Global.ReleaseString(ref FResponseLocation);
		}

        public TElSAMLEndpointType()
            : base()
        {
            this.FBinding = SBStrUtils.__Global.EmptyString;
            this.FLocation = SBStrUtils.__Global.EmptyString;
            this.FResponseLocation = SBStrUtils.__Global.EmptyString;
        }

        public override void Destroy()
		{
			this.Cleanup();
			base.Destroy();
		}

        public override void Clear()
		{
			this.Cleanup();
			base.Clear();
		}


        public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode AttrNode = null;

			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");

			if (Element.LocalName != this.FElementName)
				throw new EElSAMLError(725009, "Invalid XML element.");

			this.Clear();
			this.FXMLElement = Element;

			// Attributes are looked up without a namespace, so only unprefixed Binding and
			// Location attributes count; either one missing raises 725009.
			AttrNode = Element.Attributes.GetNamedItem("Binding");
			if (AttrNode != null)
				this.FBinding = ((TElXMLDOMAttr)AttrNode).Value;
			else
				throw new EElSAMLError(725009, "Invalid XML element.");

			AttrNode = Element.Attributes.GetNamedItem("Location");
			if (AttrNode != null)
				this.FLocation = ((TElXMLDOMAttr)AttrNode).Value;
			else
				throw new EElSAMLError(725009, "Invalid XML element.");

			// ResponseLocation is optional; when it is absent, the value left by Clear stays in
			// place.
			AttrNode = Element.Attributes.GetNamedItem("ResponseLocation");
			if (AttrNode != null)
				this.FResponseLocation = ((TElXMLDOMAttr)AttrNode).Value;
		}

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = null;

			Result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", FElementName);
			
			Result.SetAttribute("Binding", this.Binding);
			Result.SetAttribute("Location", this.Location);
			// Written only when it differs from the empty string, so a load without
			// ResponseLocation saves back without it.
			if (this.ResponseLocation != SBStrUtils.__Global.EmptyString)
				Result.SetAttribute("ResponseLocation", this.ResponseLocation);

			return Result;
		}

        public string Binding
		{
			get
			{
				return FBinding;
			}
			set
			{
				FBinding = value;
			}
		}

        public string Location
		{
			get
			{
				return FLocation;
			}
			set
			{
				FLocation = value;
			}
		}

        public string ResponseLocation
		{
			get
			{
				return FResponseLocation;
			}
			set
			{
				FResponseLocation = value;
			}
		}



    }

	/// <summary>
	/// Endpoint with the required numeric index and optional isDefault flag used by indexed
	/// metadata endpoints.
	/// </summary>
	public class TElSAMLIndexedEndpointType : TElSAMLEndpointType
	{
		/// <summary>
		/// -1 marks "not loaded"; a successful load always overwrites it because index is required.
		/// </summary>
		protected Int32 FIndex;
		protected bool FIsDefault;
		/// <summary>
		/// Records whether isDefault was present, so absence round-trips. Example:
		/// isDefault="false" gives UseDefault true and IsDefault false and is written back; no
		/// attribute gives UseDefault false and nothing is written.
		/// </summary>
		protected bool FUseDefault;

        public TElSAMLIndexedEndpointType()
            : base()
        {
            this.FIndex = -1;
            this.FIsDefault = false;
            this.FUseDefault = false;
        }

        public override void Destroy()
		{
			base.Destroy();
		}

        /// <summary>
        /// Because Clear is virtual, the base LoadFromXML's call to this.Clear() also resets these
        /// three fields before a reload.
        /// </summary>
        public override void Clear()
		{
			this.FIndex = -1;
			this.FIsDefault = false;
			this.FUseDefault = false;
			base.Clear();
		}


        public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// The base call validates the element (non-null, matching name), clears state and
			// reads Binding/Location/ResponseLocation, so Element is known to be non-null below.
			base.LoadFromXML(Element);

			TElXMLDOMNode AuxNode = Element.Attributes.GetNamedItem("index");
			if (AuxNode != null)
			{
				// Parsed with StrToInt; a non-numeric value fails inside that call rather than
				// here.
				this.FIndex = SBStrUtils.__Global.StrToInt(((TElXMLDOMAttr)AuxNode).Value);
			}
			else
				throw new EElSAMLError(725009, "Invalid XML element.");

			AuxNode = Element.Attributes.GetNamedItem("isDefault");
			if (AuxNode != null)
			{
				this.FIsDefault = SBXMLSAMLCore.__Global.XMLStrToBool(((TElXMLDOMAttr)AuxNode).Value);
				this.FUseDefault = true;
			}
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = null;

			Result = (TElXMLDOMElement)base.SaveToXML(Document, Formatter);

			// index is always emitted, including -1 when it was never set or loaded.
			Result.SetAttribute("index", SBStrUtils.__Global.IntToStr(this.FIndex));
			if (this.FUseDefault)
			{
				Result.SetAttribute("isDefault", SBXMLSAMLCore.__Global.BoolToXMLStr(this.FIsDefault));
			}

			return Result;
		}

        public Int32 _Index
		{
			get
			{
				return FIndex;
			}
			set
			{
				FIndex = value;
			}
		}

        public bool IsDefault
		{
			get
			{
				return FIsDefault;
			}
			set
			{
				FIsDefault = value;
			}
		}

        public bool UseDefault
		{
			get
			{
				return FUseDefault;
			}
			set
			{
				FUseDefault = value;
			}
		}
    }

	public class TElSAMLMetadataRootElement : TElSAMLElement
	{
		/// <summary>
		/// Classifies a root metadata element by local name only, ignoring namespace:
		/// EntityDescriptor gives mretSingleEntity, EntitiesDescriptor gives mretMultipleEntities,
		/// and any other name gives mretUnknown.
		/// </summary>
		public static TSBSAMLMetaRootElementType DetectType(TElXMLDOMElement Element)
		{
			TSBSAMLMetaRootElementType Result = TSBSAMLMetaRootElementType.mretUnknown;

			if (SBStrUtils.__Global.StringEquals(Element.LocalName, "EntityDescriptor"))
				Result = TSBSAMLMetaRootElementType.mretSingleEntity;
			else
				if (SBStrUtils.__Global.StringEquals(Element.LocalName, "EntitiesDescriptor"))
				Result = TSBSAMLMetaRootElementType.mretMultipleEntities;

			return Result;
		}
        public TElSAMLMetadataRootElement()
            : base()
        {

        }
	}

	/// <summary>
	/// Group of metadata entities. FEntities holds both single EntityDescriptor objects and nested
	/// EntitiesDescriptor objects, and at least one is required on both load and save.
	/// </summary>
	public class TElSAMLEntitiesDescriptorElement : TElSAMLMetadataRootElement
	{
		protected string FElementName;
		protected bool FSigned;
		protected string FID;
		protected DateTime FValidUntil;
		protected string FCacheDuration;
		protected TElXMLSignature FSignature;
		/// <summary>
		/// Holds generic TElSAMLElement wrappers for foreign-namespace children of Extensions;
		/// SaveToXML casts each item to TElSAMLElement.
		/// </summary>
		protected ArrayList FExtensions;
		protected string FName;
		protected ArrayList FEntities;

		/// <summary>
		/// FreeList is applied to both lists without clearing the fields, and the list objects
		/// themselves are freed only in Destroy.
		/// </summary>
		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FName);
			SBUtils.__Global.ReleaseString(ref FID);
			FValidUntil = SBUtils.__Global.EmptyDateTime();
			SBUtils.__Global.ReleaseString(ref FCacheDuration);

			object SignatureObj = FSignature;
			SBUtils.__Global.FreeAndNil(ref SignatureObj);
			FSignature = null;

			FSigned = false;

            SBXMLSAMLCore.__Global.FreeList(this.FExtensions);
            SBXMLSAMLCore.__Global.FreeList(this.FEntities);
		}

        public TElSAMLEntitiesDescriptorElement()
            : base()
        {
            this.FElementName = "EntitiesDescriptor";
            this.FID = SBStrUtils.__Global.EmptyString;
            this.FValidUntil = SBUtils.__Global.EmptyDateTime();
            this.FCacheDuration = SBStrUtils.__Global.EmptyString;
            this.FSignature = null;
            this.FExtensions = new ArrayList();
            this.FName = SBStrUtils.__Global.EmptyString;
            this.FEntities = new ArrayList();
        }

        public override void Destroy()
		{
			this.Cleanup();
			SBUtils.__Global.ReleaseString(ref FElementName);
			object ListObj = FExtensions;
			SBUtils.__Global.FreeAndNil(ref ListObj);
			FExtensions = null;
			ListObj = FEntities;
			SBUtils.__Global.FreeAndNil(ref ListObj);
			FEntities = null;
			base.Destroy();
		}

        public override void Clear()
		{
			this.Cleanup();
			base.Clear();
		}


        public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Int32 i;
			TElXMLDOMNode AuxNode = null;
			TElXMLDOMElement ElementNode = null;
			TElXMLDOMNode Current = null;
			TElSAMLElement SAMLElementObj = null;
			TElSAMLEntityDescriptorElement EntityDescriptorObj = null;
			TElSAMLEntitiesDescriptorElement EntitiesDescriptorObj = null;
			TElXMLNamespaceMap namespaceMap = null;
			TElXMLNodeSet nodeSet = null;
			object FreeObj = null;

			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");

			if (Element.LocalName != this.FElementName)
				throw new EElSAMLError(725009, "Invalid XML element.");

			this.Clear();
			this.FXMLElement = Element;

			// Only a direct Signature child in the XML-DSig namespace counts; it marks the element
			// as signed, so a later SaveToXML re-protects it.
			ElementNode = SBXMLSAMLCore.__Global.FindChildElement(Element, "Signature", "http://www.w3.org/2000/09/xmldsig#");
			if (ElementNode != null)
			{
				this.FSigned = true;

				this.FSignature = new TElXMLSignature();
				this.FSignature.LoadFromXML(ElementNode);

				// Verification happens only when a TElSAMLSignatureHandler is attached; without
				// one, the signature is loaded but not checked. A failed Unprotect aborts loading
				// before any attributes are read.
				if (this.FHandler != null && this.FHandler is TElSAMLSignatureHandler)
				{
					if (!FHandler.Unprotect(Element.OwnerDocument, Element, out ElementNode))
						throw new EElSAMLError("Element signature is invalid");
				}
			}

			AuxNode = Element.Attributes.GetNamedItem("validUntil");
			// The string is converted with XMLStringToDateTime; when absent, FValidUntil keeps the
			// empty date that SaveToXML treats as unset.
			if (AuxNode != null)
				this.FValidUntil = SBXMLUtils.__Global.XMLStringToDateTime(((TElXMLDOMAttr)AuxNode).Value);

			AuxNode = Element.Attributes.GetNamedItem("cacheDuration");
			if (AuxNode != null)
				this.FCacheDuration = ((TElXMLDOMAttr)AuxNode).Value;

			AuxNode = Element.Attributes.GetNamedItem("ID");
			if (AuxNode != null)
				this.FID = ((TElXMLDOMAttr)AuxNode).Value;

			AuxNode = Element.Attributes.GetNamedItem("Name");
			if (AuxNode != null)
				this.FName = ((TElXMLDOMAttr)AuxNode).Value;

			ElementNode = SBXMLSAMLCore.__Global.FindChildElement(Element, "Extensions", "urn:oasis:names:tc:SAML:2.0:metadata");
			if (ElementNode != null)
			{
				for (Current = ElementNode.FirstChild;
					Current != null;
					Current = Current.NextSibling)
				{
					// Text nodes and children in the metadata namespace itself are skipped; each
					// remaining element is kept as an opaque TElSAMLElement.
					if (Current is TElXMLDOMElement &&
						Current.NamespaceURI != "urn:oasis:names:tc:SAML:2.0:metadata")
					{
						SAMLElementObj = new TElSAMLElement();
						SAMLElementObj.LoadFromXML((TElXMLDOMElement)(Current));
						this.FExtensions.Add(SAMLElementObj);
					}
				}
			}

			namespaceMap = new TElXMLNamespaceMap();
			try
			{
				namespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				// A relative path with the md prefix selects only direct children in the metadata
				// namespace, not deeper descendants.
				nodeSet = Element.SelectNodes("md:EntityDescriptor", namespaceMap);

				if (nodeSet != null)
				{
					for (i = 0; i < nodeSet.Count; i++)
					{
						EntityDescriptorObj = new TElSAMLEntityDescriptorElement();
						EntityDescriptorObj.LoadFromXML(nodeSet.get_NodeDefault(i) as TElXMLDOMElement);
						this.FEntities.Add(EntityDescriptorObj);
					}
				}
			}
			finally
			{
				FreeObj = nodeSet;
				SBUtils.__Global.FreeAndNil(ref FreeObj);
				nodeSet = null;
				FreeObj = namespaceMap;
				SBUtils.__Global.FreeAndNil(ref FreeObj);
				namespaceMap = null;
			}

			// Nested EntitiesDescriptor children are collected after all EntityDescriptor
			// children, so saving emits every EntityDescriptor first. Example: children E1, G, E2
			// load as [E1, E2, G].
			namespaceMap = new TElXMLNamespaceMap();
			try
			{
				namespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				nodeSet = Element.SelectNodes("md:EntitiesDescriptor", namespaceMap);

				if (nodeSet != null)
				{
					for (i = 0; i < nodeSet.Count; i++)
					{
						EntitiesDescriptorObj = new TElSAMLEntitiesDescriptorElement();
						// The handler is passed down so signatures on nested groups are verified
						// as well; EntityDescriptor children created above are not given the
						// handler here.
						EntitiesDescriptorObj.FHandler = this.FHandler;
						EntitiesDescriptorObj.LoadFromXML(nodeSet.get_NodeDefault(i) as TElXMLDOMElement);
						this.FEntities.Add(EntitiesDescriptorObj);
					}
				}
			}
			finally
			{
				FreeObj = nodeSet;
				SBUtils.__Global.FreeAndNil(ref FreeObj);
				nodeSet = null;
				FreeObj = namespaceMap;
				SBUtils.__Global.FreeAndNil(ref FreeObj);
				namespaceMap = null;
			}

			// A group with no entities is rejected only after extensions and children have been
			// loaded into this object.
			if (this.FEntities.Count < 1)
				throw new EElSAMLError(725009, "Invalid XML element.");
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			Int32 i;

			TElXMLDOMElement Result = null;
			TElXMLDOMElement ChildNode = null;
			TElXMLDOMElement ExtensionsNode = null;
			TElSAMLElement SAMLElementObj = null;

			Result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", FElementName);

			// validUntil takes precedence: cacheDuration is written only when ValidUntil is the
			// empty date, so setting both saves only validUntil.
			if (FValidUntil != SBUtils.__Global.EmptyDateTime())
				Result.SetAttribute("validUntil", SBXMLSAMLCore.__Global.DateTimeToString(FValidUntil));
			else
				if (FCacheDuration != null && FCacheDuration.Length > 0)
				Result.SetAttribute("cacheDuration", FCacheDuration);

			if (FID != null && FID.Length > 0)
				Result.SetAttribute("ID", FID);

			if (FName != null && FName.Length > 0)
				Result.SetAttribute("Name", FName);

			// The Extensions wrapper is created only when there is at least one extension, so an
			// empty list produces no empty element.
			if (FExtensions.Count > 0)
			{
				ExtensionsNode = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "Extensions");
				Result.AppendChild(ExtensionsNode);
				
				for (i = 0; i < FExtensions.Count; i++)
				{
					SAMLElementObj = (TElSAMLElement)(FExtensions[i]);
					ChildNode = SAMLElementObj.SaveToXML(Document);
					ExtensionsNode.AppendChild(ChildNode);
				}
			}

			// Checked after attributes and extensions have already been added to Result, so the
			// exception discards a partly built element.
			if (this.FEntities.Count < 1)
				throw new EElSAMLError(725009, "Invalid XML element.");

			for (i = 0; i < FEntities.Count; i++)
			{
				SAMLElementObj = (TElSAMLElement)(FEntities[i]);
				ChildNode = SAMLElementObj.SaveToXML(Document);
				Result.AppendChild(ChildNode);
			}

			// Protect runs last, after all children are appended, so the signature covers the
			// complete element; it requires Signed, which a signed load sets, and an attached
			// signature handler.
			if (this.FSigned && this.FHandler != null && this.FHandler is TElSAMLSignatureHandler)
				FHandler.Protect(Document, Result);

			return Result;
		}

        public bool Signed
		{
			get
			{
				return FSigned;
			}
			set
			{
				FSigned = value;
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

        public DateTime ValidUntil
		{
			get
			{
				return FValidUntil;
			}
			set
			{
				FValidUntil = value;
			}
		}

        public string CacheDuration
		{
			get
			{
				return FCacheDuration;
			}
			set
			{
				FCacheDuration = value;
			}
		}

        /// <summary>
        /// Read-only; the signature object is created by LoadFromXML and freed by Clear or Destroy.
        /// </summary>
        public TElXMLSignature Signature
		{
			get
			{
				return FSignature;
			}
		}

        public ArrayList Extensions
		{
			get
			{
				return FExtensions;
			}
		}

        public string Name
		{
			get
			{
				return FName;
			}
			set
			{
				FName = value;
			}
		}

        /// <summary>
        /// Items must be TElSAMLElement descendants, as SaveToXML casts each one; the list is
        /// emptied by Clear and freed by Destroy.
        /// </summary>
        public ArrayList Entities
		{
			get
			{
				return FEntities;
			}
		}



    }

	/// <summary>
	/// Key material for an entity role: an optional use attribute, an optional XML-DSig KeyInfo and
	/// any number of EncryptionMethod children.
	/// </summary>
	public class TElSAMLKeyDescriptorElement : TElSAMLElement
	{
		protected TSBSAMLKeyUse FUse;
		protected TElXMLKeyInfo FKeyInfo;
		protected ArrayList FEncryptionMethods;

		/// <summary>
		/// The KeyInfo object is freed and nulled; encryption methods go through FreeList while the
		/// list object stays for reuse.
		/// </summary>
		private void Cleanup()
		{
			object KeyInfoObj = FKeyInfo;
			SBUtils.__Global.FreeAndNil(ref KeyInfoObj);
			FKeyInfo = null;

            SBXMLSAMLCore.__Global.FreeList(this.FEncryptionMethods);
		}

        public TElSAMLKeyDescriptorElement()
            : base()
        {
            this.FUse = TSBSAMLKeyUse.skuNone;
            this.FEncryptionMethods = new ArrayList();
        }

        public override void Destroy()
		{
			this.Cleanup();
			object ListObj = FEncryptionMethods;
			SBUtils.__Global.FreeAndNil(ref ListObj);
			FEncryptionMethods = null;
			base.Destroy();
		}

        public override void Clear()
		{
			this.Cleanup();
			base.Clear();
		}


        public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Int32 i;
			TElXMLDOMNode AuxNode = null;
			TElXMLDOMElement ElementNode = null;
			TElXMLNamespaceMap namespaceMap = null;
			TElXMLNodeSet nodeSet = null;
			TElSAMLElement EncryptionMethod = null;
			object FreeObj = null;

			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");

			// The element name is fixed here, unlike the endpoint and localized types, which take
			// it from FElementName.
			if (Element.LocalName != "KeyDescriptor")
				throw new EElSAMLError(725009, "Invalid XML element.");

			this.Clear();
			this.FXMLElement = Element;

			AuxNode = Element.Attributes.GetNamedItem("use");
			// Optional; when absent, FUse stays skuNone, and SaveToXML then omits the attribute,
			// so absence round-trips.
			if (AuxNode != null)
				this.FUse = __Global.StrToKeyUsage(((TElXMLDOMAttr)AuxNode).Value);

			// Only a direct KeyInfo child in the XML-DSig namespace is loaded; without one,
			// FKeyInfo stays null and nothing is written on save.
			ElementNode = SBXMLSAMLCore.__Global.FindChildElement(Element, "KeyInfo", "http://www.w3.org/2000/09/xmldsig#");
			if (ElementNode != null)
			{
				this.FKeyInfo = new TElXMLKeyInfo();
				this.FKeyInfo.LoadFromXML(ElementNode);
			}

			namespaceMap = new TElXMLNamespaceMap();
			try
			{
				namespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				nodeSet = Element.SelectNodes("md:EncryptionMethod", namespaceMap);

				if (nodeSet != null)
				{
					for (i = 0; i < nodeSet.Count; i++)
					{
						// Each match is loaded as TElSAMLEncryptionMethodType, the type SaveToXML
						// casts back to, so items added by callers must also be of that type.
						EncryptionMethod = new TElSAMLEncryptionMethodType();
						EncryptionMethod.LoadFromXML(nodeSet.get_NodeDefault(i) as TElXMLDOMElement);
						FEncryptionMethods.Add(EncryptionMethod);
					}
				}
			}
			finally
			{
				FreeObj = nodeSet;
				SBUtils.__Global.FreeAndNil(ref FreeObj);
				nodeSet = null;
				FreeObj = namespaceMap;
				SBUtils.__Global.FreeAndNil(ref FreeObj);
				namespaceMap = null;
			}
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			Int32 i;

			TElXMLDOMElement Result = null;
			TElXMLDOMElement ChildNode = null;

			Result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "KeyDescriptor");

			if (this.FUse != TSBSAMLKeyUse.skuNone)
				Result.SetAttribute("use", __Global.KeyUsageToStr(this.FUse));

			if (this.FKeyInfo != null)
			{
				ChildNode = FKeyInfo.SaveToXML(Document);
				Result.AppendChild(ChildNode);
			}

			for (i = 0; i < this.FEncryptionMethods.Count; i++)
			{
				// The cast throws InvalidCastException if the list holds anything other than
				// TElSAMLEncryptionMethodType.
				ChildNode = ((TElSAMLEncryptionMethodType)(this.FEncryptionMethods[i])).SaveToXML(Document);
				Result.AppendChild(ChildNode);
			}

			return Result;
		}

        /// <summary>
        /// Replaces any existing KeyInfo with one built from the certificate's X.509 data, freeing
        /// the old object first; Use and EncryptionMethods are left unchanged.
        /// </summary>
        public void Init(TElX509Certificate Cert)
		{
			TElXMLKeyInfoX509Data X509Data = null;

			if (this.FKeyInfo != null)
			{
				object KeyInfoObj = FKeyInfo;
				SBUtils.__Global.FreeAndNil(ref KeyInfoObj);
				FKeyInfo = null;
			}

			X509Data = new TElXMLKeyInfoX509Data(false);
			X509Data.Certificate = Cert;
			// The raw key value is left out, so the KeyInfo carries the certificate data rather
			// than a bare public key.
			X509Data.IncludeKeyValue = false;
			X509Data.IncludeDataParams = 8;
			this.FKeyInfo = new TElXMLKeyInfo();
			this.FKeyInfo.SetKeyData(X509Data);
		}

        public TSBSAMLKeyUse Use
		{
			get
			{
				return FUse;
			}
			set
			{
				FUse = value;
			}
		}

        public TElXMLKeyInfo KeyInfo
		{
			get
			{
				return FKeyInfo;
			}
			// The object assigned here is owned afterwards: Clear and Destroy free it through
			// Cleanup.
			set
			{
				FKeyInfo = value;
			}
		}

        public ArrayList EncryptionMethods
		{
			get
			{
				return FEncryptionMethods;
			}
			// The assigned list replaces the field, and its items are then emptied by Clear and
			// the list freed by Destroy.
			set
			{
				FEncryptionMethods = value;
			}
		}



    }


#endregion

}
