/*
 * Reads and writes SAML 2.0 metadata elements: the attribute authority and policy decision point
 * role descriptors, the affiliation descriptor, the authorization service endpoint, and the
 * organization name, display name and URL elements. The descriptor classes keep their children in
 * ArrayList and TElStringList fields. LoadFromXML fills them from namespace-qualified child
 * queries, and SaveToXML writes them back in a fixed order. Cleanup empties the collections, Clear
 * runs Cleanup and then the base Clear, and Destroy runs Cleanup, frees the containers and finally
 * calls the base Destroy. The role descriptors let their base handle shared content first, while
 * the affiliation descriptor parses and builds its whole element itself.
 */
using System;
using System.Collections;
using SBXMLCore;
using SBUtils;
using SBStrUtils;
using SBXMLSig;
using SBStringList;
using SBXMLUtils;
using SBXMLSAMLCore;

namespace SBXMLSAMLMetadata
{
	// SAML MetadataRoleDescriptorElement element (TElSAMLAttributeAuthorityDescriptorElement class)
	// 
	// The attribute authority role descriptor element is an extension of the role descriptor element that is used to describe
	// the acceptable communications and metadata for an attribute authority. It MUST contain at least one 
	// md:AttributeService element.
	// Reference to the published specification
	// http://docs.oasis-open.org/security/saml/v2.0/saml-metadata-2.0-os.pdf
	  public class  TElSAMLAttributeAuthorityDescriptorElement : TElSAMLRoleDescriptorElement
	  {
		/// <summary>
		/// Holds the TElSAMLAttributeServiceElement children. At least one is required: LoadFromXML
		/// and SaveToXML both throw error 725009 when this list is empty.
		/// </summary>
		protected ArrayList FAttributeServices; /* of TElSAMLAttributeServiceElement */
		protected ArrayList FAssertionIDRequestServices; /* of TElSAMLAssertionIDRequestServiceElement */
		/// <summary>
		/// Plain strings taken from the text content of md:NameIDFormat children, written back as
		/// one NameIDFormat element per string.
		/// </summary>
		protected TElStringList /* of string */ FNameIDFormats;
		protected TElStringList /* of string */ FAttributeProfiles;
		/// <summary>
		/// Unlike the other child lists, these are read from the SAML assertion namespace
		/// (saml:Attribute), not the metadata namespace.
		/// </summary>
		protected ArrayList FAttributes; /* of TElSAMLAttributeElement */

	    /// <summary>
	    /// Hands the three object lists to FreeList and clears the two string lists. The fields
	    /// keep their container references, so the object stays usable after Clear; only Destroy
	    /// frees the containers.
	    /// </summary>
	    private void  Cleanup()
	    {
		  SBXMLSAMLCore.__Global.FreeList(FAttributeServices);
		  SBXMLSAMLCore.__Global.FreeList(FAssertionIDRequestServices);
		  FNameIDFormats.Clear();
		  FAttributeProfiles.Clear();
		  SBXMLSAMLCore.__Global.FreeList(FAttributes);
	    }
	    public TElSAMLAttributeAuthorityDescriptorElement() : base()
	    {
		  FElementName = "AttributeAuthorityDescriptor";
		  FAttributeServices = new ArrayList();
		  FAssertionIDRequestServices = new ArrayList();
		  FNameIDFormats = new TElStringList();
		  FAttributeProfiles = new TElStringList();
		  FAttributes = new ArrayList();
	    }

	    /// <summary>
	    /// Cleanup runs first so the contents are released before their containers are freed. Each
	    /// FreeAndNil goes through an object temporary because a ref argument must match the
	    /// parameter type exactly; the result is then cast back into the typed field.
	    /// </summary>
	    public override void  Destroy()
	    {
		this.Cleanup();
		object Obj = FAttributeServices;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FAttributeServices = (ArrayList)Obj;
		Obj = FAssertionIDRequestServices;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FAssertionIDRequestServices = (ArrayList)Obj;
		Obj = FNameIDFormats;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FNameIDFormats = (TElStringList)Obj;
		Obj = FAttributeProfiles;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FAttributeProfiles = (TElStringList)Obj;
		Obj = FAttributes;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FAttributes = (ArrayList)Obj;
		base.Destroy();
	    }

	    public override void  Clear()
	    {
		this.Cleanup();
		base.Clear();
	    }

	    public override void  LoadFromXML(TElXMLDOMElement Element)
	    {

		// The base role descriptor parses its shared content first. The calls below only append to
		// the collections; they never reset them.
		base.LoadFromXML(Element);
		TElXMLNamespaceMap NamespaceMap = new TElXMLNamespaceMap();
		TElXMLNodeSet Nodes = null;
		TElSAMLElement El;
		try {
			// Each query block builds its own namespace map and frees both the map and the node
			// set in finally, so nothing leaks if a child's LoadFromXML throws partway through.
			NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
			Nodes = Element.SelectNodes("md:AttributeService", NamespaceMap);
			if (Nodes != null)
			{
				for (int I = 0, stop_ = (int)Nodes.Count - 1; I <= stop_; I++)
				{
					El = new TElSAMLAttributeServiceElement();
					El.LoadFromXML(Nodes[I] as TElXMLDOMElement);
					FAttributeServices.Add(El);
				}
			}
		}
		finally {
			object Obj = Nodes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Nodes = (TElXMLNodeSet)Obj;
			Obj = NamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			NamespaceMap = (TElXMLNamespaceMap)Obj;
		}

		// The check runs after the finally block, so the node set is already freed when the error
		// is thrown. With zero AttributeService children the load fails with 725009, but any
		// elements already added stay in the list.
		if (FAttributeServices.Count < 1)
		{
			throw new EElSAMLError(725009, "Invalid XML element.");
		}

		NamespaceMap = new TElXMLNamespaceMap();
		try {
			NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
			// AssertionIDRequestService children are optional; an empty or null node set leaves
			// the list unchanged.
			Nodes = Element.SelectNodes("md:AssertionIDRequestService", NamespaceMap);
			if (Nodes != null)
			{
				for (int I = 0, stop_ = (int)Nodes.Count - 1; I <= stop_; I++)
				{
					El = new TElSAMLAssertionIDRequestServiceElement();
					El.LoadFromXML(Nodes[I] as TElXMLDOMElement);
					FAssertionIDRequestServices.Add(El);
				}
			}
		}
		finally {
			object Obj = Nodes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Nodes = (TElXMLNodeSet)Obj;
			Obj = NamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			NamespaceMap = (TElXMLNamespaceMap)Obj;
		}

		NamespaceMap = new TElXMLNamespaceMap();
		try {
			NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
			Nodes = Element.SelectNodes("md:NameIDFormat", NamespaceMap);
			if (Nodes != null)
			{
				for (int I = 0, stop_ = (int)Nodes.Count - 1; I <= stop_; I++)
				{
					// Only the element's text is kept; any attributes on NameIDFormat are dropped.
					FNameIDFormats.Add((Nodes[I] as TElXMLDOMElement).TextContent);
				}
			}
		}
		finally {
			object Obj = Nodes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Nodes = (TElXMLNodeSet)Obj;
			Obj = NamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			NamespaceMap = (TElXMLNamespaceMap)Obj;
		}

		NamespaceMap = new TElXMLNamespaceMap();
		try {
			NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
			Nodes = Element.SelectNodes("md:AttributeProfile", NamespaceMap);
			if (Nodes != null)
			{
				for (int I = 0, stop_ = (int)Nodes.Count - 1; I <= stop_; I++)
				{
					FAttributeProfiles.Add((Nodes[I] as TElXMLDOMElement).TextContent);
				}
			}
		}
		finally {
			object Obj = Nodes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Nodes = (TElXMLNodeSet)Obj;
			Obj = NamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			NamespaceMap = (TElXMLNamespaceMap)Obj;
		}

		NamespaceMap = new TElXMLNamespaceMap();
		try {
			// The saml prefix is bound to the assertion namespace here because Attribute children
			// come from that schema.
			NamespaceMap.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
			Nodes = Element.SelectNodes("saml:Attribute", NamespaceMap);
			if (Nodes != null)
			{
				for (int I = 0, stop_ = (int)Nodes.Count - 1; I <= stop_; I++)
				{
					El = new TElSAMLAttributeElement();
					El.LoadFromXML(Nodes[I] as TElXMLDOMElement);
					FAttributes.Add(El);
				}
			}
		}
		finally {
			object Obj = Nodes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Nodes = (TElXMLNodeSet)Obj;
			Obj = NamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			NamespaceMap = (TElXMLNamespaceMap)Obj;
		}
	    }

	    /// <summary>
	    /// The base builds the element with its shared content. Children are then appended in this
	    /// order: AttributeService, AssertionIDRequestService, NameIDFormat, AttributeProfile,
	    /// Attribute. The Formatter is passed only to the base; children use the one-argument
	    /// SaveToXML.
	    /// </summary>
	    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	    {

		TElXMLDOMElement Element;
		TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);

		// This runs after base.SaveToXML has already created Result, so an empty service list
		// throws after the base element exists but before it is returned.
		if (FAttributeServices.Count < 1)
		{
			throw new EElSAMLError(725009, "Invalid XML element.");
		}

		for (int I = 0, stop_ = (int)FAttributeServices.Count - 1; I <= stop_; I++)
		{
			// Items are cast with "as", so an item that is not a TElSAMLElement becomes null and
			// the SaveToXML call on it throws a NullReferenceException.
			Element = (FAttributeServices[I] as TElSAMLElement).SaveToXML(Document);
			Result.AppendChild(Element);
		}

		for (int I = 0, stop_ = (int)FAssertionIDRequestServices.Count - 1; I <= stop_; I++)
		{
			Element = (FAssertionIDRequestServices[I] as TElSAMLElement).SaveToXML(Document);
			Result.AppendChild(Element);
		}

		for (int I = 0, stop_ = (int)FNameIDFormats.Count - 1; I <= stop_; I++)
		{
			Element = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "NameIDFormat");
			Element.TextContent = FNameIDFormats.get_Strings(I);
			Result.AppendChild(Element);
		}

		for (int I = 0, stop_ = (int)FAttributeProfiles.Count - 1; I <= stop_; I++)
		{
			Element = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "AttributeProfile");
			Element.TextContent = FAttributeProfiles.get_Strings(I);
			Result.AppendChild(Element);
		}

		for (int I = 0, stop_ = (int)FAttributes.Count - 1; I <= stop_; I++)
		{
			Element = (FAttributes[I] as TElSAMLElement).SaveToXML(Document);
			Result.AppendChild(Element);
		}

		return Result;
	    }

  /// <summary>
  /// These properties return the live collections, so callers add and remove children directly; the
  /// object lists must hold TElSAMLElement descendants for SaveToXML to work.
  /// </summary>
  public ArrayList AttributeServices{get{ return FAttributeServices;}}
  public ArrayList AssertionIDRequestServices{get{ return FAssertionIDRequestServices;}}
  public TElStringList NameIDFormats{get{ return FNameIDFormats;}}
  public TElStringList AttributeProfiles{get{ return FAttributeProfiles;}}
  public ArrayList Attributes{get{ return FAttributes;}}
  }

	
	// SAML Metadata AuthzService element
	// 
	// This endpoint is used to invoke a SAML policy decision point.
	// Reference to the published specification
	// http://docs.oasis-open.org/security/saml/v2.0/saml-metadata-2.0-os.pdf
	  public class  TElSAMLAuthzServiceElement : TElSAMLEndpointType
	  {
	    /// <summary>
	    /// Adds nothing to TElSAMLEndpointType; the only difference is the type used when
	    /// PDPDescriptor children are loaded.
	    /// </summary>
	    public TElSAMLAuthzServiceElement() : base()
	    {
	    }
	  }

	
	// SAML Metadata PDPDescriptor element
	// 
	// The role descriptor element that is used to describe a SAML policy decision point.
	// Reference to the published specification
	// http://docs.oasis-open.org/security/saml/v2.0/saml-metadata-2.0-os.pdf
	  public class  TElSAMLPDPDescriptorElement : TElSAMLRoleDescriptorElement
	  {
		/// <summary>
		/// The required AuthzService children; an empty list makes both LoadFromXML and SaveToXML
		/// throw 725009.
		/// </summary>
		protected ArrayList FAuthzServices; /* of TElSAMLAuthzServiceElement */
		protected ArrayList FAssertionIDRequestServices; /* of TElSAMLAssertionIDRequestServiceElement */
		protected TElStringList /* of string */ FNameIDFormats;

	    /// <summary>
	    /// Like the attribute authority Cleanup, this empties the lists but leaves the containers
	    /// in place for reuse.
	    /// </summary>
	    private void  Cleanup()
	    {
		  SBXMLSAMLCore.__Global.FreeList(FAuthzServices);
		  SBXMLSAMLCore.__Global.FreeList(FAssertionIDRequestServices);
		  FNameIDFormats.Clear();
	    }
	    public TElSAMLPDPDescriptorElement() : base()
	    {
		  FElementName = "PDPDescriptor";
		  FAuthzServices = new ArrayList();
		  FAssertionIDRequestServices = new ArrayList();
		  FNameIDFormats = new TElStringList();
	    }

	    public override void  Destroy()
	    {
		this.Cleanup();
		object Obj = FAuthzServices;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FAuthzServices = (ArrayList)Obj;
		Obj = FAssertionIDRequestServices;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FAssertionIDRequestServices = (ArrayList)Obj;
		Obj = FNameIDFormats;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FNameIDFormats = (TElStringList)Obj;
		base.Destroy();
	    }

	    public override void  Clear()
	    {
		this.Cleanup();
		base.Clear();
	    }

	    /// <summary>
	    /// Same pattern as the attribute authority loader: base content first, then AuthzService
	    /// (required), AssertionIDRequestService and NameIDFormat, each appended to the existing
	    /// lists.
	    /// </summary>
	    public override void  LoadFromXML(TElXMLDOMElement Element)
	    {

		base.LoadFromXML(Element);
		TElXMLNamespaceMap NamespaceMap = new TElXMLNamespaceMap();
		TElXMLNodeSet Nodes = null;
		TElSAMLElement El;
		try {
			NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
			Nodes = Element.SelectNodes("md:AuthzService", NamespaceMap);
			if (Nodes != null)
			{
				for (int I = 0, stop_ = (int)Nodes.Count - 1; I <= stop_; I++)
				{
					El = new TElSAMLAuthzServiceElement();
					El.LoadFromXML(Nodes[I] as TElXMLDOMElement);
					FAuthzServices.Add(El);
				}
			}
		}
		finally {
			object Obj = Nodes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Nodes = (TElXMLNodeSet)Obj;
			Obj = NamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			NamespaceMap = (TElXMLNamespaceMap)Obj;
		}

		// The check sits outside the finally block, so the node set and namespace map are freed
		// before the error is raised.
		if (FAuthzServices.Count < 1)
		{
			throw new EElSAMLError(725009, "Invalid XML element.");
		}

		NamespaceMap = new TElXMLNamespaceMap();
		try {
			NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
			Nodes = Element.SelectNodes("md:AssertionIDRequestService", NamespaceMap);
			if (Nodes != null)
			{
				for (int I = 0, stop_ = (int)Nodes.Count - 1; I <= stop_; I++)
				{
					El = new TElSAMLAssertionIDRequestServiceElement();
					El.LoadFromXML(Nodes[I] as TElXMLDOMElement);
					FAssertionIDRequestServices.Add(El);
				}
			}
		}
		finally {
			object Obj = Nodes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Nodes = (TElXMLNodeSet)Obj;
			Obj = NamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			NamespaceMap = (TElXMLNamespaceMap)Obj;
		}

		NamespaceMap = new TElXMLNamespaceMap();
		try {
			NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
			Nodes = Element.SelectNodes("md:NameIDFormat", NamespaceMap);
			if (Nodes != null)
			{
				for (int I = 0, stop_ = (int)Nodes.Count - 1; I <= stop_; I++)
				{
					FNameIDFormats.Add((Nodes[I] as TElXMLDOMElement).TextContent);
				}
			}
		}
		finally {
			object Obj = Nodes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Nodes = (TElXMLNodeSet)Obj;
			Obj = NamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			NamespaceMap = (TElXMLNamespaceMap)Obj;
		}
	    }

	    /// <summary>
	    /// Writes base content, then AuthzService, AssertionIDRequestService and NameIDFormat
	    /// children in that order. Zero AuthzService entries throws before any child is appended.
	    /// </summary>
	    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	    {

		TElXMLDOMElement Element;
		TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);

		if (FAuthzServices.Count < 1)
		{
			throw new EElSAMLError(725009, "Invalid XML element.");
		}

		for (int I = 0, stop_ = (int)FAuthzServices.Count - 1; I <= stop_; I++)
		{
			Element = (FAuthzServices[I] as TElSAMLElement).SaveToXML(Document);
			Result.AppendChild(Element);
		}

		for (int I = 0, stop_ = (int)FAssertionIDRequestServices.Count - 1; I <= stop_; I++)
		{
			Element = (FAssertionIDRequestServices[I] as TElSAMLElement).SaveToXML(Document);
			Result.AppendChild(Element);
		}

		for (int I = 0, stop_ = (int)FNameIDFormats.Count - 1; I <= stop_; I++)
		{
			Element = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "NameIDFormat");
			Element.TextContent = FNameIDFormats.get_Strings(I);
			Result.AppendChild(Element);
		}

		return Result;
	    }

  /// <summary>
  /// These properties expose the live lists that SaveToXML writes out.
  /// </summary>
  public ArrayList AuthzServices{get{ return FAuthzServices;}}
  public ArrayList AssertionIDRequestServices{get{ return FAssertionIDRequestServices;}}
  public TElStringList NameIDFormats{get{ return FNameIDFormats;}}
  }

	
	// SAML MetadataAffiliationDescriptorElement element (TElSAMLAffiliationDescriptorElement class)
	// 
	// SAML AffiliationDescriptor element indicates that an entity is a member of a group.
	// Reference to the published specification
	// http://docs.oasis-open.org/security/saml/v2.0/saml-metadata-2.0-os.pdf
	  public class  TElSAMLAffiliationDescriptorElement : TElSAMLElement
	  {
		/// <summary>
		/// Set when a loaded element carried a Signature child, or by the caller. When true,
		/// SaveToXML asks a signature handler to protect the output.
		/// </summary>
		protected bool FSigned;
		protected string FAffiliationOwnerID;
		protected string FID;
		/// <summary>
		/// EmptyDateTime() serves as the marker for a missing validUntil. SaveToXML writes the
		/// attribute only when the value differs from that marker.
		/// </summary>
		protected System.DateTime FValidUntil;
		protected string FCacheDuration;
		/// <summary>
		/// Non-null only after loading an element that had a ds:Signature child; Cleanup frees it
		/// and sets it back to null.
		/// </summary>
		protected TElXMLSignature FSignature;
		protected ArrayList FExtensions; /* of TElSAMLElement */
		protected TElStringList /* of string */ FAffiliateMembers;
		protected ArrayList FKeyDescriptors; /* of TElSAMLKeyDescriptorElement */

	    /// <summary>
	    /// Releases the strings, resets validUntil to the empty marker, frees the signature, clears
	    /// Signed and empties the lists. The containers themselves are kept.
	    /// </summary>
	    private void  Cleanup()
	    {
		SBUtils.__Global.ReleaseString(ref FAffiliationOwnerID);
		SBUtils.__Global.ReleaseString(ref FID);
		FValidUntil = SBUtils.__Global.EmptyDateTime();
		SBUtils.__Global.ReleaseString(ref FCacheDuration);
		object Obj = FSignature;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FSignature = (TElXMLSignature)Obj;
		FSigned = false;
		SBXMLSAMLCore.__Global.FreeList(FExtensions);
		SBXMLSAMLCore.__Global.FreeList(FKeyDescriptors);
		FAffiliateMembers.Clear();
	    }

	    /// <summary>
	    /// Values over 1024 characters are rejected; null counts as length 0 and is accepted. For
	    /// example, a 1024-character value is stored, while a 1025-character value throws.
	    /// </summary>
	    protected void  SetAffiliationOwnerID(string Value)
	    {
		if ((Value != null ? Value.Length : 0) > 1024)
		{
		  throw new EElSAMLError("md:entityIDType values are limited to 1024 characters length");
		}
		FAffiliationOwnerID = Value;
	    }

	    public TElSAMLAffiliationDescriptorElement()
	    {
		FAffiliationOwnerID = SBStrUtils.__Global.EmptyString;
		FID = SBStrUtils.__Global.EmptyString;
		FValidUntil = SBUtils.__Global.EmptyDateTime();
		FCacheDuration = SBStrUtils.__Global.EmptyString;
		FSignature = null;
		FExtensions = new ArrayList();
		FAffiliateMembers = new TElStringList();
		FKeyDescriptors = new ArrayList();
	    }

	    public override void  Destroy()
	    {
		this.Cleanup();
		object Obj = FExtensions;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FExtensions = (ArrayList)Obj;
		Obj = FAffiliateMembers;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FAffiliateMembers = (TElStringList)Obj;
		Obj = FKeyDescriptors;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FKeyDescriptors = (ArrayList)Obj;
		base.Destroy();
	    }

	    public override void  Clear()
	    {

		this.Cleanup();
		base.Clear();
	    }

	    /// <summary>
	    /// The steps run in a fixed order: validate the element, Clear, check the signature, read
	    /// attributes, then read Extensions, AffiliateMember and KeyDescriptor children. A failure
	    /// at any step throws and leaves the fields partly filled.
	    /// </summary>
	    public override void  LoadFromXML(TElXMLDOMElement Element)
	    {

		if (Element == null)
		{
			throw new EElSAMLError(725003, "No XML element available.");
		}

		// Only the local name is compared, so an element called AffiliationDescriptor in any
		// namespace passes this check.
		if (Element.LocalName != "AffiliationDescriptor")
		{
			throw new EElSAMLError(725009, "Invalid XML element.");
		}

		// Clear runs before parsing so that earlier members, extensions, key descriptors and the
		// signature are released rather than mixed with the new content.
		Clear();


		FXMLElement = Element;
		TElXMLDOMNode Attr, Child;
		string StrValue;
		// The signature is verified only when FHandler is a TElSAMLSignatureHandler; if Unprotect
		// returns false, loading stops with an error. Without such a handler the signature is
		// parsed but not checked.
		TElXMLDOMElement SignatureElement = SBXMLSAMLCore.__Global.FindChildElement(Element, "Signature", "http://www.w3.org/2000/09/xmldsig#");
		if (SignatureElement != null)
		{
			FSigned = true;
			FSignature = new TElXMLSignature();
			FSignature.LoadFromXML(SignatureElement);
			if (FHandler != null && FHandler is TElSAMLSignatureHandler)
				if (!FHandler.Unprotect(Element.OwnerDocument, Element, out SignatureElement))
					throw new EElSAMLError("Element signature is invalid");
		}

		// affiliationOwnerID is required; a missing attribute throws 725009. The value is stored
		// straight into the field.
		Attr = Element.Attributes.GetNamedItem("affiliationOwnerID");
		if (Attr != null)
		{
			FAffiliationOwnerID = (Attr as TElXMLDOMAttr).Value;
		}
		else
		{
			throw new EElSAMLError(725009, "Invalid XML element.");
		}

		Attr = Element.Attributes.GetNamedItem("validUntil");
		if (Attr != null)
		{
			// The validUntil text is converted with XMLStringToDateTime; cacheDuration below is
			// kept as raw text.
			FValidUntil = SBXMLUtils.__Global.XMLStringToDateTime((Attr as TElXMLDOMAttr).Value);
		}

		Attr = Element.Attributes.GetNamedItem("cacheDuration");
		if (Attr != null)
		{
			FCacheDuration = (Attr as TElXMLDOMAttr).Value;
		}

		Attr = Element.Attributes.GetNamedItem("ID");
		if (Attr != null)
		{
			FID = (Attr as TElXMLDOMAttr).Value;
		}

		// SignatureElement is reused here to hold the Extensions element, if there is one.
		SignatureElement = SBXMLSAMLCore.__Global.FindChildElement(Element, "Extensions", "urn:oasis:names:tc:SAML:2.0:metadata");
		if (SignatureElement != null)
		{
			Child = SignatureElement.FirstChild;
			while (Child != null)
			{

				// Only element children outside the metadata namespace become generic
				// TElSAMLElement extensions; text nodes and md-namespace elements are skipped.
				if (Child is TElXMLDOMElement && (Child as TElXMLDOMElement).NamespaceURI != "urn:oasis:names:tc:SAML:2.0:metadata")
				{
					TElSAMLElement Extension = new TElSAMLElement();
					Extension.LoadFromXML(Child as TElXMLDOMElement);
					FExtensions.Add(Extension);
				}

				Child = Child.NextSibling;
			}
		}

		TElXMLNamespaceMap NamespaceMap = new TElXMLNamespaceMap();
		TElXMLNodeSet Nodes = null;
		try {
			NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
			Nodes = Element.SelectNodes("md:AffiliateMember", NamespaceMap);
			if (Nodes != null)
			{
				for (int I = 0, stop_ = (int)Nodes.Count - 1; I <= stop_; I++)
				{
					StrValue = (Nodes[I] as TElXMLDOMElement).TextContent;
					// Each member value may be at most 1024 characters, with null counting as 0;
					// one 1025-character member makes the whole load throw 725009.
					if ((StrValue != null ? StrValue.Length : 0) <= 1024)
					{
						FAffiliateMembers.Add((Nodes[I] as TElXMLDOMElement).TextContent);
					}
					else
					{
						throw new EElSAMLError(725009, "Invalid XML element.");
					}
				}
			}
		}
		finally {
			object Obj = Nodes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Nodes = (TElXMLNodeSet)Obj;
			Obj = NamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			NamespaceMap = (TElXMLNamespaceMap)Obj;
		}

		// At least one AffiliateMember is required; an element with none throws 725009 even though
		// its attributes have already been read.
		if (FAffiliateMembers.Count < 1)
		{
			throw new EElSAMLError(725009, "Invalid XML element.");
		}

		NamespaceMap = new TElXMLNamespaceMap();
		try {
			NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
			Nodes = Element.SelectNodes("md:KeyDescriptor", NamespaceMap);
			if (Nodes != null)
			{
				for (int I = 0, stop_ = (int)Nodes.Count - 1; I <= stop_; I++)
				{
					TElSAMLElement El = new TElSAMLKeyDescriptorElement();
					El.LoadFromXML(Nodes[I] as TElXMLDOMElement);
					FKeyDescriptors.Add(El);
				}
			}
		}
		finally {
			object Obj = Nodes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Nodes = (TElXMLNodeSet)Obj;
			Obj = NamespaceMap;
			SBUtils.__Global.FreeAndNil(ref Obj);
			NamespaceMap = (TElXMLNamespaceMap)Obj;
		}
	    }

	    /// <summary>
	    /// Builds a new md:AffiliationDescriptor element without calling a base SaveToXML, and this
	    /// method does not use the Formatter. Attributes come first, then Extensions,
	    /// AffiliateMember and KeyDescriptor children.
	    /// </summary>
	    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	    {

		TElXMLDOMElement Element;
		TElXMLDOMElement TempElement;
		TElXMLDOMElement Result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "AffiliationDescriptor");
		// validUntil takes priority: when both values are set, only validUntil is written and
		// cacheDuration is dropped. cacheDuration appears only when validUntil is the empty marker
		// and the cacheDuration string is non-empty.
		if (FValidUntil != SBUtils.__Global.EmptyDateTime())
		{
			Result.SetAttribute("validUntil", SBXMLSAMLCore.__Global.DateTimeToString(FValidUntil));
		}
		else if ((FCacheDuration != null ? FCacheDuration.Length : 0) > 0)
		{
			Result.SetAttribute("cacheDuration", FCacheDuration);
		}

		if ((FID != null ? FID.Length : 0) > 0)
		{
			Result.SetAttribute("ID", FID);
		}

		// affiliationOwnerID is always written, even when it is empty.
		Result.SetAttribute("affiliationOwnerID", FAffiliationOwnerID);
		// The Extensions wrapper is created only when there is at least one extension, and each
		// saved extension is placed inside it.
		if (FExtensions.Count > 0)
		{
			Element = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "Extensions");
			Result.AppendChild(Element);
			for (int I = 0, stop_ = (int)FExtensions.Count - 1; I <= stop_; I++)
			{
				TempElement = (FExtensions[I] as TElSAMLElement).SaveToXML(Document);
				Element.AppendChild(TempElement);
			}
		}

		// The member check comes after the attributes and extensions have been built, so an empty
		// member list throws only at this point.
		if (FAffiliateMembers.Count < 1)
		{
			throw new EElSAMLError(725009, "Invalid XML element.");
		}

		for (int I = 0, stop_ = (int)FAffiliateMembers.Count - 1; I <= stop_; I++)
		{
			Element = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "AffiliateMember");
			Element.TextContent = FAffiliateMembers.get_Strings(I);
			Result.AppendChild(Element);
		}

		for (int I = 0, stop_ = (int)FKeyDescriptors.Count - 1; I <= stop_; I++)
		{
			Element = (FKeyDescriptors[I] as TElSAMLElement).SaveToXML(Document);
			Result.AppendChild(Element);
		}

		// Protect runs after every child has been appended, so the handler receives the finished
		// element. Without a TElSAMLSignatureHandler, Signed has no effect here.
		if (FSigned && FHandler != null && FHandler is TElSAMLSignatureHandler)
		{
			FHandler.Protect(Document, Result);
		}

		return Result;
	    }

  public bool Signed{get{ return FSigned;} set{ FSigned = value;}}
  /// <summary>
  /// The setter applies the 1024-character limit through SetAffiliationOwnerID.
  /// </summary>
  public string AffiliationOwnerID{get{ return FAffiliationOwnerID;} set{ SetAffiliationOwnerID(value);}}
  public string ID{get{ return FID;} set{ FID = value;}}
  /// <summary>
  /// Assigning EmptyDateTime() makes SaveToXML leave out validUntil and consider cacheDuration
  /// instead.
  /// </summary>
  public System.DateTime ValidUntil{get{ return FValidUntil;} set{ FValidUntil = value;}}
  public string CacheDuration{get{ return FCacheDuration;} set{ FCacheDuration = value;}}
  /// <summary>
  /// Read-only; it stays null unless LoadFromXML found a Signature child.
  /// </summary>
  public TElXMLSignature Signature{get{ return FSignature;}}
  public ArrayList Extensions{get{ return FExtensions;}}
  public TElStringList AffiliateMembers{get{ return FAffiliateMembers;}}
  public ArrayList KeyDescriptors{get{ return FKeyDescriptors;}}
  }

	
	// MetadataOrganizationName SAML Element
	// 
	// This element describes the name of the organization responsible for the SAML entity.
	// Reference to the published specification
	// http://docs.oasis-open.org/security/saml/v2.0/saml-metadata-2.0-os.pdf
	  public class  TElSAMLOrganizationNameElement : TElSAMLLocalizedNameType
	  {
	    /// <summary>
	    /// Only sets the element name; localized name handling is left to TElSAMLLocalizedNameType.
	    /// </summary>
	    public TElSAMLOrganizationNameElement() : base()
	    {
		  FElementName = "OrganizationName";
	    }

	    public override void  Destroy()
	    {
		base.Destroy();
	    }
	  }

	
	// MetadataOrganizationDisplayName SAML Element
	// 
	// This element describes the display name of the organization responsible for the SAML entity.
	// Reference to the published specification
	// http://docs.oasis-open.org/security/saml/v2.0/saml-metadata-2.0-os.pdf
	  public class  TElSAMLOrganizationDisplayNameElement : TElSAMLLocalizedNameType
	  {
	    /// <summary>
	    /// Same as the OrganizationName class, apart from the element name.
	    /// </summary>
	    public TElSAMLOrganizationDisplayNameElement() : base()
	    {
		  FElementName = "OrganizationDisplayName";
	    }

		  public override void Destroy()
	    {
		base.Destroy();
	    }
	  }

	
	// MetadataOrganizationURL SAML Element
	// 
	// This element describes the URL of the organization responsible for the SAML entity.
	// Reference to the published specification
	// http://docs.oasis-open.org/security/saml/v2.0/saml-metadata-2.0-os.pdf
	  public class  TElSAMLOrganizationURLElement : TElSAMLLocalizedURIType
	  {
	    /// <summary>
	    /// Sets the element name; localized URI handling is left to TElSAMLLocalizedURIType.
	    /// Destroy only forwards to the base.
	    /// </summary>
	    public TElSAMLOrganizationURLElement() : base()
	    {
		  FElementName = "OrganizationURL";
	    }

	    public override void Destroy()
	    {
		base.Destroy();
	    }
	  }
}
