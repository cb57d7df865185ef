/*
 * Converts SAML 2.0 metadata role descriptors between an XML DOM tree and object fields.
 * TElSAMLRoleDescriptorElement reads the attributes and children that all role descriptors share
 * in LoadFromXML and writes them back in SaveToXML. TElSAMLAuthnAuthorityDescriptorElement calls
 * the base class first and then handles its own service endpoints and NameIDFormat values. The
 * private Cleanup methods reset state and release owned children; Clear and Destroy both run them,
 * and LoadFromXML runs Clear before it reads anything. On save, signing through the handler is
 * always the last step, so the signature covers every child that was written before it.
 */
using System;
using System.Collections;

using SBUtils;
using SBStrUtils;
using SBXMLUtils;
using SBXMLCore;
using SBXMLSig;
using SBStringList;
using SBXMLSAMLCore;
namespace SBXMLSAMLMetadata {
/// <summary>
/// Base for metadata role descriptors. A subclass constructor overwrites FElementName after this
/// constructor runs, and that value sets which tag LoadFromXML accepts and SaveToXML creates.
/// </summary>
public class TElSAMLRoleDescriptorElement : TElSAMLElement {
    protected string FElementName;
    /// <summary>
    /// Set to true when a Signature child is found on load. On save it decides whether the
    /// handler's Protect runs.
    /// </summary>
    protected bool FSigned;
    protected string FID;
    /// <summary>
    /// EmptyDateTime() means "not set". SaveToXML compares against it to decide whether to write
    /// validUntil.
    /// </summary>
    protected DateTime FValidUntil;
    protected string FCacheDuration;
    /// <summary>
    /// Owned list that holds the SAML 2.0 protocol URN by default. Cleanup restores that default.
    /// </summary>
    protected TElStringList FProtocolSupportEnumeration;
    protected string FErrorURL;
    protected TElXMLSignature FSignature;
    /// <summary>
    /// Holds generic TElSAMLElement wrappers, one for each foreign-namespace child of the
    /// Extensions block.
    /// </summary>
    protected ArrayList FExtensions;
    protected ArrayList FKeyDescriptors;
    protected TElSAMLOrganizationElement FOrganization;
    protected ArrayList FContactPersons;
    /// <summary>
    /// Returns every field to its constructor default. The collections are emptied through FreeList
    /// but the containers are kept, so the object stays usable after Clear. FElementName is not
    /// touched.
    /// </summary>
    void Cleanup() {
      SBUtils.__Global.ReleaseString( ref  FID);
      FValidUntil = SBUtils.__Global.EmptyDateTime();
       SBUtils.__Global.ReleaseString( ref  FCacheDuration);

      FProtocolSupportEnumeration.Clear();
      // The default URN is added back so that a cleared descriptor still saves a non-empty
      // protocolSupportEnumeration.
      FProtocolSupportEnumeration.Add(@"urn:oasis:names:tc:SAML:2.0:protocol");
      SBUtils.__Global.ReleaseString( ref  FErrorURL);

      // The ref parameter is typed object, so the field is copied to a local, passed in, and the
      // result is cast back into the field.
      object tmp_obj = FSignature;
      SBUtils.__Global.FreeAndNil( ref  tmp_obj);
      FSignature = (TElXMLSignature)(tmp_obj);
      tmp_obj = FOrganization;
      SBUtils.__Global.FreeAndNil( ref  tmp_obj);
      FOrganization = (TElSAMLOrganizationElement)(tmp_obj);

      // Reset so that a cleared or reloaded element is only signed again if the new source held a
      // signature or the caller sets Signed.
      FSigned = false;

      SBXMLSAMLCore.__Global.FreeList( FExtensions);
      SBXMLSAMLCore.__Global.FreeList( FKeyDescriptors);
      SBXMLSAMLCore.__Global.FreeList( FContactPersons);
    }

    /// <summary>
    /// Signature and organization stay null until LoadFromXML or a caller supplies them. The three
    /// collections start empty.
    /// </summary>
    public TElSAMLRoleDescriptorElement() {
      FElementName = "RoleDescriptor";
      FID = SBStrUtils.__Global.EmptyString;
      FValidUntil = SBUtils.__Global.EmptyDateTime();
      FCacheDuration = SBStrUtils.__Global.EmptyString;
      FProtocolSupportEnumeration = new TElStringList();
      FProtocolSupportEnumeration.Add(@"urn:oasis:names:tc:SAML:2.0:protocol");
      FErrorURL = SBStrUtils.__Global.EmptyString;
      FSignature = null;
      FOrganization = null;
      FExtensions = new ArrayList();
      FKeyDescriptors = new ArrayList();
      FContactPersons = new ArrayList();
    }

    /// <summary>
    /// Cleanup runs first so the collections are emptied before their containers are released.
    /// base.Destroy runs last.
    /// </summary>
    public override void Destroy() {
      Cleanup();
      object tmp_obj = FExtensions;
      SBUtils.__Global.FreeAndNil( ref  tmp_obj);
      FExtensions = (ArrayList)(tmp_obj);
      tmp_obj = FProtocolSupportEnumeration;
      SBUtils.__Global.FreeAndNil( ref  tmp_obj);
      FProtocolSupportEnumeration = (TElStringList)(tmp_obj);
      tmp_obj = FContactPersons;
      SBUtils.__Global.FreeAndNil( ref  tmp_obj);
      FContactPersons = (ArrayList)(tmp_obj);
      tmp_obj = FKeyDescriptors;
      SBUtils.__Global.FreeAndNil( ref  tmp_obj);
      FKeyDescriptors = (ArrayList)(tmp_obj);
      SBUtils.__Global.ReleaseString( ref  FElementName);
      base.Destroy();
    }

    /// <summary>
    /// Clear is virtual, so a subclass's Clear runs its own Cleanup and then reaches this method.
    /// </summary>
    public override void Clear() {
      Cleanup();
      base.Clear();
    }

    /// <summary>
    /// Throws 725003 for a null element. Throws 725009 for a wrong element name, or for a
    /// protocolSupportEnumeration that is missing or lacks the SAML 2.0 URN. The signature is
    /// checked before any attribute is read.
    /// </summary>
    public override void LoadFromXML(TElXMLDOMElement Element) {
      TElXMLDOMNode E;
      TElXMLNamespaceMap NSMap;
      TElXMLNodeSet Nodes = default(TElXMLNodeSet);
      TElXMLDOMElement SE;
      if (Element == null) {
        throw new EElSAMLError(725003 /* SAMLEXCEPTION_NULLINPUT */, "No XML element available."); 
      }

      // Only the local name is compared; the namespace is not checked here.
      if (Element.LocalName != FElementName) {
        throw new EElSAMLError(725009 /* SAMLEXCEPTION_INVALIDELEMENT */, "Invalid XML element.");
      }

      // Because Clear is virtual, a subclass's collections are also emptied here when its
      // LoadFromXML calls this base method.
      Clear();

      FXMLElement = Element;

      // Looks for a Signature child in the XML-DSig namespace.
      SE = SBXMLSAMLCore.__Global.FindChildElement( Element, "Signature", "http://www.w3.org/2000/09/xmldsig#");
      if (SE != null) {
        // signature is present - need to load it
        FSigned = true;
        FSignature = new TElXMLSignature();
        FSignature.LoadFromXML(SE);

        // unprotect
        if (FHandler != null) {
          // The signature is verified only when the handler is a TElSAMLSignatureHandler. With no
          // handler, or a handler of another type, the signature is parsed and FSigned is set, but
          // nothing is checked. A failed Unprotect throws.
          if (FHandler is TElSAMLSignatureHandler) {
            if (!FHandler.Unprotect(Element.OwnerDocument, Element, out SE)) {
              throw new EElSAMLError("Element signature is invalid");
            }
          }
        }
      }

      // read attributes
      E = Element.Attributes.GetNamedItem("validUntil");
      if (E != null) {
        // If the attribute is absent, FValidUntil keeps the EmptyDateTime value set by Clear.
        FValidUntil = SBXMLUtils.__Global.XMLStringToDateTime(((E as TElXMLDOMAttr)).Value);
      }

      E = Element.Attributes.GetNamedItem("cacheDuration");
      if (E != null) {
        FCacheDuration =((E as TElXMLDOMAttr)).Value;
      }

      E = Element.Attributes.GetNamedItem("ID");
      if (E != null) {
        FID =((E as TElXMLDOMAttr)).Value;
      }

      // This attribute is required. Its value is split on spaces, and one token must exactly equal
      // the SAML 2.0 URN. Example: "urn:x urn:oasis:names:tc:SAML:2.0:protocol" gives two entries
      // and sets def to true.
      E = Element.Attributes.GetNamedItem("protocolSupportEnumeration");
      if (E != null) {
        bool def = false;
        FProtocolSupportEnumeration.Clear();
        string[] Values = SBStrUtils.__Global.StringSplit(((E as TElXMLDOMAttr)).Value, ' ', true);
        if (Values != null) {
          int i = 0;
          for (; i < (Values.Length); i++) {
            FProtocolSupportEnumeration.Add(Values[i]);
            if (SBStrUtils.__Global.StringEquals(Values[i], @"urn:oasis:names:tc:SAML:2.0:protocol")) {
              def = true;
            }
          }
        }
        if (!def) {
          throw new EElSAMLError(725009 /* SAMLEXCEPTION_INVALIDELEMENT */, "Invalid XML element.");
        }
      }
      else {
        throw new EElSAMLError(725009 /* SAMLEXCEPTION_INVALIDELEMENT */, "Invalid XML element.");
      }

      E = Element.Attributes.GetNamedItem("errorURL");
      if (E != null) {
        FErrorURL =((E as TElXMLDOMAttr)).Value;
      }
      // Only element children outside the metadata namespace are wrapped as extensions. Text nodes
      // and md-namespace elements are skipped.
      SE = SBXMLSAMLCore.__Global.FindChildElement( Element, "Extensions", "urn:oasis:names:tc:SAML:2.0:metadata");
      if (SE != null) {
        // has extensions block
        E = SE.FirstChild;
        while (E != null) {
          if (((E is TElXMLDOMElement)) && (E.NamespaceURI != "urn:oasis:names:tc:SAML:2.0:metadata")) {
            TElSAMLElement Ext = new TElSAMLElement();
            Ext.LoadFromXML(E as TElXMLDOMElement);
            FExtensions.Add(Ext);
          }

          E = E.NextSibling;
        }
      }

      // Only one Organization child is read.
      SE = SBXMLSAMLCore.__Global.FindChildElement( Element, "Organization", "urn:oasis:names:tc:SAML:2.0:metadata");
      if (SE != null) {
        FOrganization = new TElSAMLOrganizationElement();
        FOrganization.LoadFromXML(SE);
      }

      // The "md" prefix is bound to the metadata namespace for the query. The node set and the map
      // are freed in finally even if a child load throws. Contact persons keep their document
      // order.
      NSMap = new TElXMLNamespaceMap();
      try {
        NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
        Nodes = Element.SelectNodes("md:ContactPerson", NSMap);
        if (Nodes != null) {
          int i = Nodes.Count - 1;
          for (int itmp = 0; itmp <= i; itmp++) {
            TElSAMLElement ContactPerson = new TElSAMLContactPersonElement();
            ContactPerson.LoadFromXML(Nodes.get_NodeDefault(itmp) as TElXMLDOMElement);
            FContactPersons.Add(ContactPerson);
          }
        }

      } finally {
        object tmp_obj = Nodes;
        SBUtils.__Global.FreeAndNil( ref  tmp_obj);
        Nodes = (TElXMLNodeSet)(tmp_obj);
        tmp_obj = NSMap;
        SBUtils.__Global.FreeAndNil( ref  tmp_obj);
        NSMap= (TElXMLNamespaceMap)(tmp_obj);
      }

      // Same pattern as for ContactPerson. KeyDescriptors are read last here, but SaveToXML writes
      // them before Organization.
      NSMap = new TElXMLNamespaceMap();
      try {
        NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
        Nodes = Element.SelectNodes("md:KeyDescriptor", NSMap);
        if (Nodes != null) {
          int i = Nodes.Count - 1;
          for (int itmp = 0; itmp <= i; itmp++) {
            TElSAMLElement KeyDescriptor = new TElSAMLKeyDescriptorElement();
            KeyDescriptor.LoadFromXML(Nodes.get_NodeDefault(itmp) as TElXMLDOMElement);
            FKeyDescriptors.Add(KeyDescriptor);
          }
        }

      } finally {
        object tmp_obj = Nodes;
        SBUtils.__Global.FreeAndNil( ref  tmp_obj);
        Nodes = (TElXMLNodeSet)(tmp_obj);
        tmp_obj = NSMap;
        SBUtils.__Global.FreeAndNil( ref  tmp_obj);
        NSMap= (TElXMLNamespaceMap)(tmp_obj);
      }
    }

    /// <summary>
    /// Children are written in the schema's order: Extensions, KeyDescriptor, Organization,
    /// ContactPerson. Subclasses append their own children after these.
    /// </summary>
    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
      TElXMLDOMElement Result;
      TElXMLDOMElement E;
      string ProtocolEnumeration;
      // The result element is created in the metadata namespace and named with FElementName.
      Result = SBXMLSAMLCore.__Global.CreateElementNS( Document, "urn:oasis:names:tc:SAML:2.0:metadata", FElementName);

      // write attributes
      ProtocolEnumeration = "";
      // Joins the entries with single spaces. Example: ["a","b"]: at itmp 0 (0 < 1) the text
      // becomes "a ", at itmp 1 it becomes "a b". An empty list still writes the attribute with an
      // empty value.
      int i = ((FProtocolSupportEnumeration)).Count - 1;
      for (int itmp = 0; itmp <= i; itmp++) {
        if (itmp < ((FProtocolSupportEnumeration)).Count - 1) {
          ProtocolEnumeration = ProtocolEnumeration + FProtocolSupportEnumeration.get_Strings(itmp) + " ";
        }
        else {
          ProtocolEnumeration += FProtocolSupportEnumeration.get_Strings(itmp);
        }
      }
      Result.SetAttribute("protocolSupportEnumeration", ProtocolEnumeration);
      SBUtils.__Global.ReleaseString( ref  ProtocolEnumeration);

      // validUntil takes precedence. cacheDuration is written only when validUntil is unset, so an
      // element loaded with both saves only validUntil.
      if (FValidUntil != SBUtils.__Global.EmptyDateTime()) {
        Result.SetAttribute("validUntil", SBXMLSAMLCore.__Global.DateTimeToString( FValidUntil));
      }
      else if ((FCacheDuration) != null && (FCacheDuration).Length > 0) {
        Result.SetAttribute("cacheDuration", FCacheDuration);
      }

      if ((FID) != null && (FID).Length > 0) {
        Result.SetAttribute("ID", FID);
      }

      if ((FErrorURL) != null && (FErrorURL).Length > 0) {
        Result.SetAttribute("errorURL", FErrorURL);
      }

      // The Extensions wrapper is created only when at least one extension exists. Each extension
      // is saved with the single-argument SaveToXML overload.
      if (FExtensions.Count > 0) {
        E = SBXMLSAMLCore.__Global.CreateElementNS( Document, "urn:oasis:names:tc:SAML:2.0:metadata", "Extensions");
        Result.AppendChild(E);

        int i0 = FExtensions.Count - 1;
        for (int itmp = 0; itmp <= i0; itmp++) {
          TElXMLDOMElement Extension = (FExtensions[itmp] as TElSAMLElement).SaveToXML(Document);
          E.AppendChild(Extension);
        }
      }

      int i2 = FKeyDescriptors.Count - 1;
      for (int itmp = 0; itmp <= i2; itmp++) {
        E = (FKeyDescriptors[itmp] as TElSAMLElement).SaveToXML(Document);
        Result.AppendChild(E);
      }

      // if there is Organization block, write it
      if (FOrganization != null) {
        E = FOrganization.SaveToXML(Document);
        Result.AppendChild(E);
      }

      int i1 = FContactPersons.Count - 1;
      for (int itmp = 0; itmp <= i1; itmp++) {
        E = (FContactPersons[itmp] as TElSAMLElement).SaveToXML(Document);
        Result.AppendChild(E);
      }

      // Runs after all children are appended, so the protection covers everything written above. A
      // subclass clears FSigned around its base call to move this step after its own children.
      if ((FSigned) && (FHandler != null) && (FHandler is TElSAMLSignatureHandler)) {
        FHandler.Protect(Document, Result);
      }

      return Result;
    }

    /// <summary>
    /// Setting this to true with a TElSAMLSignatureHandler attached makes SaveToXML call Protect.
    /// </summary>
    public bool Signed {
      get { return FSigned; }
      set { FSigned = value; }
    } // property


    public string ID {
      get { return FID; }
      set { FID = value; }
    } // property


    /// <summary>
    /// EmptyDateTime() means unset, and then cacheDuration can be written instead.
    /// </summary>
    public DateTime ValidUntil {
      get { return FValidUntil; }
      set { FValidUntil = value; }
    } // property


    public string CacheDuration {
      get { return FCacheDuration; }
      set { FCacheDuration = value; }
    } // property


    /// <summary>
    /// Read-only reference; callers change its contents in place.
    /// </summary>
    public TElStringList ProtocolSupportEnumeration {
      get { return FProtocolSupportEnumeration; }
    } // property


    public string ErrorURL {
      get { return FErrorURL; }
      set { FErrorURL = value; }
    } // property


    /// <summary>
    /// Filled only by LoadFromXML. SaveToXML does not write this object; the handler produces the
    /// signature on save.
    /// </summary>
    public TElXMLSignature Signature {
      get { return FSignature; }
    } // property


    public ArrayList Extensions {
      get { return FExtensions; }
    } // property


    public ArrayList KeyDescriptors {
      get { return FKeyDescriptors; }
    } // property


    /// <summary>
    /// The assigned object is later passed to FreeAndNil by Cleanup, so the descriptor takes
    /// ownership of it.
    /// </summary>
    public TElSAMLOrganizationElement Organization {
      get { return FOrganization; }
      set { FOrganization = value; }
    } // property


    public ArrayList ContactPersons {
      get { return FContactPersons; }
    } // property

} // class TElSAMLRoleDescriptorElement

/// <summary> 
/// Describes AuthnQueryService endpoint.
/// </summary>
public class TElSAMLAuthnQueryServiceElement : TElSAMLEndpointType {
    /// <summary>
    /// Only the tag name differs from TElSAMLEndpointType.
    /// </summary>
    public TElSAMLAuthnQueryServiceElement() : base () {
      FElementName = "AuthnQueryService";
    }

    public override void Destroy() {
      base.Destroy();
    }
} // class TElSAMLAuthnQueryServiceElement


/// <summary>
/// Describes AssertionIDRequestService endpoint.
/// </summary>
public class TElSAMLAssertionIDRequestServiceElement : TElSAMLEndpointType {
    /// <summary>
    /// Only the tag name differs from TElSAMLEndpointType.
    /// </summary>
    public TElSAMLAssertionIDRequestServiceElement() : base () {
      FElementName = "AssertionIDRequestService";
    }

    public override void Destroy() {
      base.Destroy();
    }
} // class TElSAMLAssertionIDRequestServiceElement


/// <summary>
/// Describes entity acting as (or co-located with) a SAML authentication authority.
/// </summary>
public class TElSAMLAuthnAuthorityDescriptorElement : TElSAMLRoleDescriptorElement {
    /// <summary>
    /// Owned lists of endpoint elements that this class creates on load. FNameIDFormats holds plain
    /// text values.
    /// </summary>
    protected ArrayList FAuthnQueryServices;
    protected ArrayList FAssertionIDRequestServices;
    protected TElStringList FNameIDFormats;
    /// <summary>
    /// Private and separate from the base Cleanup. This class's Clear and Destroy run it before
    /// their base counterparts.
    /// </summary>
    void Cleanup() {
      SBXMLSAMLCore.__Global.FreeList( FAuthnQueryServices);
      SBXMLSAMLCore.__Global.FreeList( FAssertionIDRequestServices);
      // Unlike the base protocol list, NameIDFormats gets no default entry.
      FNameIDFormats.Clear();
    }

    public TElSAMLAuthnAuthorityDescriptorElement() : base () {
      FElementName = "AuthnAuthorityDescriptor";
      FAuthnQueryServices = new ArrayList();
      FAssertionIDRequestServices = new ArrayList();
      FNameIDFormats = new TElStringList();
    }

    public override void Destroy() {
      Cleanup();
      object tmp_obj = FAuthnQueryServices;
      SBUtils.__Global.FreeAndNil( ref  tmp_obj);
      FAuthnQueryServices = (ArrayList)(tmp_obj);
      tmp_obj = FAssertionIDRequestServices;
      SBUtils.__Global.FreeAndNil( ref  tmp_obj);
      FAssertionIDRequestServices = (ArrayList)(tmp_obj);
      tmp_obj = FNameIDFormats;
      SBUtils.__Global.FreeAndNil( ref  tmp_obj);
      FNameIDFormats = (TElStringList)(tmp_obj);
      base.Destroy();
    }

    public override void Clear() {
      Cleanup();
      base.Clear();
    }

    /// <summary>
    /// The base load runs first, validates the shared content, and empties this class's lists
    /// through the virtual Clear. At least one AuthnQueryService is then required.
    /// </summary>
    public override void LoadFromXML(TElXMLDOMElement Element) {
      base.LoadFromXML(Element);

      TElXMLNamespaceMap NSMap = new TElXMLNamespaceMap();
      TElXMLNodeSet Nodes = default(TElXMLNodeSet);
      try {
        NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
        Nodes = Element.SelectNodes("md:AuthnQueryService", NSMap);
        if (Nodes != null) {
          int i = Nodes.Count - 1;
          for (int itmp = 0; itmp <= i; itmp++) {
            TElSAMLElement AuthnQueryService = new TElSAMLAuthnQueryServiceElement();
            AuthnQueryService.LoadFromXML(Nodes.get_NodeDefault(itmp) as TElXMLDOMElement);
            FAuthnQueryServices.Add(AuthnQueryService);
          }
        }

      } finally {
        object tmp_obj = Nodes;
        SBUtils.__Global.FreeAndNil( ref  tmp_obj);
        Nodes = (TElXMLNodeSet)(tmp_obj);
        tmp_obj = NSMap;
        SBUtils.__Global.FreeAndNil( ref  tmp_obj);
        NSMap= (TElXMLNamespaceMap)(tmp_obj);
      }
      // The check runs after finally, so the node set and map are already freed when the error is
      // thrown.
      if (FAuthnQueryServices.Count < 1) {
        throw new EElSAMLError(725009 /* SAMLEXCEPTION_INVALIDELEMENT */, "Invalid XML element.");
      }

      NSMap = new TElXMLNamespaceMap();
      try {
        NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
        Nodes = Element.SelectNodes("md:AssertionIDRequestService", NSMap);
        if (Nodes != null) {
          int i = Nodes.Count - 1;
          for (int itmp = 0; itmp <= i; itmp++) {
            TElSAMLElement AssertionIDRequestService = new TElSAMLAssertionIDRequestServiceElement();
            AssertionIDRequestService.LoadFromXML(Nodes.get_NodeDefault(itmp) as TElXMLDOMElement);
            FAssertionIDRequestServices.Add(AssertionIDRequestService);
          }
        }

      } finally {
        object tmp_obj = Nodes;
        SBUtils.__Global.FreeAndNil( ref  tmp_obj);
        Nodes = (TElXMLNodeSet)(tmp_obj);
        tmp_obj = NSMap;
        SBUtils.__Global.FreeAndNil( ref  tmp_obj);
        NSMap= (TElXMLNamespaceMap)(tmp_obj);
      }

      NSMap = new TElXMLNamespaceMap();
      try {
        NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
        // Each NameIDFormat element is stored only as its text content.
        Nodes = Element.SelectNodes("md:NameIDFormat", NSMap);
        if (Nodes != null) {
          int i = Nodes.Count - 1;
          for (int itmp = 0; itmp <= i; itmp++) {
            FNameIDFormats.Add(((Nodes.get_NodeDefault(itmp) as TElXMLDOMElement)).TextContent);
          }
        }

      } finally {
        object tmp_obj = Nodes;
        SBUtils.__Global.FreeAndNil( ref  tmp_obj);
        Nodes = (TElXMLNodeSet)(tmp_obj);
        tmp_obj = NSMap;
        SBUtils.__Global.FreeAndNil( ref  tmp_obj);
        NSMap= (TElXMLNamespaceMap)(tmp_obj);
      }
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
      TElXMLDOMElement Result;
      TElXMLDOMElement E;
      // Signing is held back in base.SaveToXML and done here, after these children are appended.
      bool WasSigned = FSigned;
      FSigned = false;
      try {
        Result = base.SaveToXML( Document, Formatter);
      } finally {
        // The flag is restored even if the base save throws.
        FSigned = WasSigned;
      }

      // Checked after the base element is built, so a descriptor with no AuthnQueryService cannot
      // be saved.
      if (FAuthnQueryServices.Count < 1) {
        throw new EElSAMLError(725009 /* SAMLEXCEPTION_INVALIDELEMENT */, "Invalid XML element.");
      }
      {
        int i = FAuthnQueryServices.Count - 1;
        for (int itmp = 0; itmp <= i; itmp++) {
          E = (FAuthnQueryServices[itmp] as TElSAMLElement).SaveToXML(Document);
          Result.AppendChild(E);
        }
      }

      {
        int i = FAssertionIDRequestServices.Count - 1;
        for (int itmp = 0; itmp <= i; itmp++) {
          E = (FAssertionIDRequestServices[itmp] as TElSAMLElement).SaveToXML(Document);
          Result.AppendChild(E);
        }
      }

      {
        int i = ((FNameIDFormats)).Count - 1;
        for (int itmp = 0; itmp <= i; itmp++) {
          // Each stored format string becomes its own NameIDFormat element.
          E = SBXMLSAMLCore.__Global.CreateElementNS( Document, "urn:oasis:names:tc:SAML:2.0:metadata", "NameIDFormat");
          E.TextContent = FNameIDFormats.get_Strings(itmp);
          Result.AppendChild(E);
        }
      }

      // Uses the restored flag, so the protection now covers the endpoint and NameIDFormat
      // children too.
      if ((FSigned) && (FHandler != null) && (FHandler is TElSAMLSignatureHandler)) {
        FHandler.Protect(Document, Result);
      }

      return Result;
    }

    /// <summary>
    /// Read-only reference; callers add endpoint elements to the list directly.
    /// </summary>
    public ArrayList AuthnQueryServices {
      get { return FAuthnQueryServices; }
    } // property


    public ArrayList AssertionIDRequestServices {
      get { return FAssertionIDRequestServices; }
    } // property


    public TElStringList NameIDFormats {
      get { return FNameIDFormats; }
    } // property

} // class TElSAMLAuthnAuthorityDescriptorElement

/// <summary>
/// Describes AttributeService endpoint.
/// </summary>
public class TElSAMLAttributeServiceElement : TElSAMLEndpointType {
    /// <summary>
    /// Only the tag name differs from TElSAMLEndpointType.
    /// </summary>
    public TElSAMLAttributeServiceElement() : base () {
      FElementName = "AttributeService";
    }

    public override void Destroy() {
      base.Destroy();
    }
} // class TElSAMLAttributeServiceElement

} // namespace SBXMLSAMLMetadata
