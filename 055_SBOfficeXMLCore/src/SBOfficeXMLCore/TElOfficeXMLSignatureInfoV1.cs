/*
 * Holds the Office-specific details for a SignatureInfoV1 block of an XML signature, and moves
 * them between this object and the signature's object and reference lists. When Included is true,
 * CreateObjects writes an idOfficeObject object whose signature property wraps a SignatureInfoV1
 * element. When SignatureType is 2 it also writes two image objects. CreateReferences adds a
 * matching '#'-prefixed reference for each of those objects. CheckReferences confirms that a
 * reference list contains them, and LoadFromObjectList reads the same layout back after resetting
 * every field. Several setters enforce length or non-negative limits before storing.
 */
namespace SBOfficeXMLCore {
using System;
using SBUtils;
using SBOfficeCommon;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;
using SBStrUtils;
using SBXMLSec;
using SBXMLSig;
using static SBUtils.__Global;
using static SBXMLDefs.__Global;
using static SBXMLUtils.__Global;
using static SBStrUtils.__Global;

/// <summary>
/// Validated properties go through the private Set methods, which throw before assigning, so a
/// rejected value leaves the previous one in place; the other properties assign their field
/// directly.
/// </summary>
public class TElOfficeXMLSignatureInfoV1 : TSBDisposableBase  {
    private string FApplicationVersion;
    private int FColorDepth;
    private String FDelegateSuggestedSigner;
    private String FDelegateSuggestedSigner2;
    private String FDelegateSuggestedSignerEmail;
    private int FHorizontalResolution;
    private String FManifestHashAlgorithm;
    private int FMonitors;
    private string FOfficeVersion;
    private string FSetupID;
    private string FSignatureComments;
    private byte[] FSignatureImage;
    private int FSignatureProviderDetails;
    private string FSignatureProviderId;
    private string FSignatureProviderUrl;
    private string FSignatureText;
    /// <summary>
    /// The value 2 switches on the two extra signature-line image objects and their references; any
    /// other value produces only idOfficeObject.
    /// </summary>
    private int FSignatureType;
    private int FVerticalResolution;
    private string FWindowsVersion;
    /// <summary>
    /// Gates CreateReferences, CreateObjects and CheckReferences; LoadFromObjectList sets it true
    /// only after every required child element has been read.
    /// </summary>
    private bool FIncluded;
    /// <summary>
    /// Written as base64 text in the idInvalidSigLnImg object, and only when SignatureType is 2.
    /// </summary>
    private byte[] FInvalidSigLnImg;
    /// <summary>
    /// Written as base64 text in the idValidSigLnImg object, and only when SignatureType is 2.
    /// </summary>
    private byte[] FValidSigLnImg;

    private void SetApplicationVersion(string Value) {
      // Null passes the check and is stored; only non-null strings over 64 characters are
      // rejected, so a 65-character version throws 734216.
      if ((Value != null) && (Value.Length > 64))
        throw new EElOfficeXMLError(734216, "Version string is too long");

      FApplicationVersion = Value;
    }

    private void SetColorDepth(int Value) {
      // Zero is accepted and only negatives throw, so the constructor default of 0 stays valid.
      if (Value < 0)
        throw new EElOfficeXMLError(734215, "A positive integer is expected");
      FColorDepth = Value;
    }

    private void SetHorizontalResolution(int Value) {
      if (Value < 0)
        throw new EElOfficeXMLError(734215, "A positive integer is expected");
      FHorizontalResolution = Value;
    }

    private void SetMonitors(int Value) {
      if (Value < 0)
        throw new EElOfficeXMLError(734215, "A positive integer is expected");
      FMonitors = Value;
    }

    private void SetOfficeVersion(string Value) {
      if ((Value != null) && (Value.Length > 64)) 
        throw new EElOfficeXMLError(734216, "Version string is too long");

      FOfficeVersion = Value;
    }

    private void SetSignatureComments(string Value) {
      // 255 characters is the limit; null passes the check.
      if ((Value != null) && (Value.Length > 255))
        throw new EElOfficeXMLError(734217, "Signature comments string is too long");

      FSignatureComments = Value;
    }

    private void SetSignatureProviderUrl(string Value) {
      // 2083 characters is the limit; a longer URL throws 734218 and the old value is kept.
      if ((Value != null) && (Value.Length > 2083))
        throw new EElOfficeXMLError(734218, "Signature provider url string is too long");

      FSignatureProviderUrl = Value;
    }

    private void SetSignatureText(string Value) {
      // 100 characters is the limit for the signature text.
      if ((Value != null) && (Value.Length > 100))
        throw new EElOfficeXMLError(734219, "Signature text string is too long");

      FSignatureText = Value;

    }
    private void SetVerticalResolution(int Value) {
      if (Value < 0)
        throw new EElOfficeXMLError(734215, "A positive integer is expected");
      FVerticalResolution = Value;
    }

    private void SetSignatureImage(byte[] Value) {
      // Stores whatever CloneArray returns for the argument, while the getter returns the stored
      // field directly.
      FSignatureImage = (byte[])(CloneArray(Value)); 
    }

    private void SetValidSigLnImg(byte[] Value) {
      FValidSigLnImg = (byte[])(CloneArray(Value));
    }
    private void SetInvalidSigLnImg(byte[] Value) {
      FInvalidSigLnImg = (byte[])(CloneArray(Value));
    }

    /// <summary>
    /// These defaults must stay identical to Clear: the SHA-1 XML-DSig manifest hash identifier,
    /// provider details 9, SignatureType 1, the fixed provider id string, empty strings and
    /// zero-length arrays. Included is false, so nothing is emitted until a caller sets Included or
    /// loads data.
    /// </summary>
    public TElOfficeXMLSignatureInfoV1() : base () {
      FIncluded = false;
      FApplicationVersion = EmptyXMLString;
      FColorDepth = 0;
      FDelegateSuggestedSigner = EmptyXMLString;
      FDelegateSuggestedSigner2 = EmptyXMLString;
      FDelegateSuggestedSignerEmail = EmptyXMLString;
      FHorizontalResolution = 0;
      FManifestHashAlgorithm = "http://www.w3.org/2000/09/xmldsig#sha1";
      FMonitors = 0;
      FOfficeVersion = EmptyXMLString;
      FSetupID = EmptyXMLString;
      FSignatureComments = EmptyXMLString;
      SetLength(ref FSignatureImage, 0);
      FSignatureProviderDetails = 9;
      FSignatureProviderId = "{00000000-0000-0000-0000-000000000000}";
      FSignatureProviderUrl = EmptyXMLString;
      FSignatureText = EmptyXMLString;
      FSignatureType = 1;
      FVerticalResolution = 0;
      FWindowsVersion = EmptyXMLString;

      SetLength(ref FInvalidSigLnImg, 0);
      SetLength(ref FValidSigLnImg, 0);
    }

    /// <summary>
    /// Releases all three byte arrays and all twelve string fields before calling the base Destroy;
    /// the integer and bool fields need no release.
    /// </summary>
    public override void Destroy() {
      ReleaseArray(ref FSignatureImage);
      ReleaseArray(ref FInvalidSigLnImg);
      ReleaseArray(ref FValidSigLnImg);

      ReleaseString(ref FApplicationVersion);
      ReleaseString(ref FDelegateSuggestedSigner);
      ReleaseString(ref FDelegateSuggestedSigner2);
      ReleaseString(ref FDelegateSuggestedSignerEmail);
      ReleaseString(ref FManifestHashAlgorithm);
      ReleaseString(ref FOfficeVersion);
      ReleaseString(ref FSetupID);
      ReleaseString(ref FSignatureComments);
      ReleaseString(ref FSignatureProviderId);
      ReleaseString(ref FSignatureProviderUrl);
      ReleaseString(ref FSignatureText);
      ReleaseString(ref FWindowsVersion);
      base.Destroy();
    }

    /// <summary>
    /// Restores exactly the constructor defaults, including Included = false. LoadFromObjectList
    /// relies on this, so any optional element missing from the XML keeps its default value.
    /// </summary>
    public void Clear() {
      FIncluded = false;
      FApplicationVersion = EmptyXMLString;
      FColorDepth = 0;
      FDelegateSuggestedSigner = EmptyXMLString;
      FDelegateSuggestedSigner2 = EmptyXMLString;
      FDelegateSuggestedSignerEmail = EmptyXMLString;
      FHorizontalResolution = 0;
      FManifestHashAlgorithm = "http://www.w3.org/2000/09/xmldsig#sha1";
      FMonitors = 0;
      FOfficeVersion = EmptyXMLString;
      FSetupID = EmptyXMLString;
      FSignatureComments = EmptyXMLString;
      SetLength(ref FSignatureImage, 0);
      FSignatureProviderDetails = 9;
      FSignatureProviderId = "{00000000-0000-0000-0000-000000000000}";
      FSignatureProviderUrl = EmptyXMLString;
      FSignatureText = EmptyXMLString;
      FSignatureType = 1;
      FVerticalResolution = 0;
      FWindowsVersion = EmptyXMLString;

      SetLength(ref FInvalidSigLnImg, 0);
      SetLength(ref FValidSigLnImg, 0);
    }

    /// <summary>
    /// Returns true without looking at Refs when Included is false. Otherwise it ORs a bit per
    /// reference URI: 1 for #idOfficeObject, 2 for #idValidSigLnImg, 4 for #idInvalidSigLnImg, so
    /// duplicate references change nothing.
    /// </summary>
    public bool CheckReferences(TElXMLReferenceList Refs)
    {
      if (!FIncluded)
        return true;

      int cnt = 0;
      for (int i = 0; i <= Refs.Count-1; i++)
      {
        if (Refs.get_ReferenceDefault(i).URI == "#idOfficeObject")
          cnt |= 0x01;
        else if (Refs.get_ReferenceDefault(i).URI == "#idValidSigLnImg")
          cnt |= 0x02;
        else if (Refs.get_ReferenceDefault(i).URI == "#idInvalidSigLnImg")
          cnt |= 0x04;
      }

      // Only bit 1 matters for types other than 2, while type 2 needs all three. Example: type 2
      // with references to the office object and the valid image gives 3, and 3 & 7 is not 7, so
      // the result is false.
      if (SignatureType != 2)
        return (cnt & 1) == 1;
      else
        return (cnt & 7) == 7;
    }

    /// <summary>
    /// Adds references in the order office object, valid image, invalid image, each using the
    /// caller's DigestMethod. The URIs are CreateObjects' object IDs with a leading '#', which is
    /// exactly what CheckReferences looks for.
    /// </summary>
    public void CreateReferences(TElXMLReferenceList Refs, short DigestMethod)
    {
      if (!Included)
        return;

      TElXMLReference Ref = new TElXMLReference();
      Ref.URI = "#idOfficeObject";
      Ref.RefType = "http://www.w3.org/2000/09/xmldsig#Object";
      Ref.DigestMethod = DigestMethod;
      Refs.Add(Ref);

      if (SignatureType != 2)
        return;

      Ref = new TElXMLReference();
      Ref.URI = "#idValidSigLnImg";
      Ref.RefType = "http://www.w3.org/2000/09/xmldsig#Object";
      Ref.DigestMethod = DigestMethod;
      Refs.Add(Ref);

      Ref = new TElXMLReference();
      Ref.URI = "#idInvalidSigLnImg";
      Ref.RefType = "http://www.w3.org/2000/09/xmldsig#Object";
      Ref.DigestMethod = DigestMethod;
      Refs.Add(Ref);
    }

    /// <summary>
    /// Does nothing unless Included. It builds idOfficeObject with one SignatureProperties entry
    /// holding a single property whose ID is idOfficeV1Details and whose Target comes from the
    /// caller.
    /// </summary>
    public void CreateObjects(TElXMLObjectList Objects, string Target, TElXMLDOMDocument Document,
      TElXMLCustomFormatter Formatter) {
      if (!Included)
        return;

      TElXMLObject obj = new TElXMLObject();
      obj.ID = "idOfficeObject";
      Objects.Add(obj);

      TElXMLSignatureProperties props;
      TElXMLProperty prop = new  TElXMLProperty();
      prop.ID = "idOfficeV1Details";
      prop.Target = Target;
      // The property node is a placeholder 'dummy' element owned by the property
      // (OwnPropertyNode). The real SignatureInfoV1 becomes its child, which is where
      // LoadFromObjectList later searches with FindChildElement.
      prop.PropertyNode = (TElXMLDOMElement)(Document.CreateElement("dummy"));
      prop.OwnPropertyNode = true;
      props = new TElXMLSignatureProperties();
      props.Add(prop);
      obj.DataList.Add(props);
      TElXMLDOMElement SignatureInfoV1 = Document.CreateElementNS("http://schemas.microsoft.com/office/2006/digsig", "SignatureInfoV1");
      prop.PropertyNode.AppendChild(SignatureInfoV1);

      // These fifteen mandatory children are always written in this fixed order, whatever their
      // values. Integers go through IntToStr and the signature image is converted to base64, so an
      // empty image array still yields a SignatureImage element.
      CreateTextElement(SignatureInfoV1, "ApplicationVersion", FApplicationVersion, Document, Formatter);
      CreateTextElement(SignatureInfoV1, "ColorDepth", IntToStr(FColorDepth), Document, Formatter);
      CreateTextElement(SignatureInfoV1, "HorizontalResolution", IntToStr(FHorizontalResolution), Document, Formatter);
      CreateTextElement(SignatureInfoV1, "Monitors", IntToStr(FMonitors), Document, Formatter);
      CreateTextElement(SignatureInfoV1, "OfficeVersion", FOfficeVersion, Document, Formatter);
      CreateTextElement(SignatureInfoV1, "SetupID", FSetupID, Document, Formatter);
      CreateTextElement(SignatureInfoV1, "SignatureComments", FSignatureComments, Document, Formatter);
      CreateTextElement(SignatureInfoV1, "SignatureImage", ConvertToBase64String(FSignatureImage), Document, Formatter);
      CreateTextElement(SignatureInfoV1, "SignatureProviderDetails", IntToStr(FSignatureProviderDetails), Document, Formatter);
      CreateTextElement(SignatureInfoV1, "SignatureProviderId", FSignatureProviderId, Document, Formatter);
      CreateTextElement(SignatureInfoV1, "SignatureProviderUrl", FSignatureProviderUrl, Document, Formatter);
      CreateTextElement(SignatureInfoV1, "SignatureText", FSignatureText, Document, Formatter);
      CreateTextElement(SignatureInfoV1, "SignatureType", IntToStr(FSignatureType), Document, Formatter);
      CreateTextElement(SignatureInfoV1, "VerticalResolution", IntToStr(FVerticalResolution), Document, Formatter);
      CreateTextElement(SignatureInfoV1, "WindowsVersion", FWindowsVersion, Document, Formatter);

      // The four optional children are written only when non-null and non-empty, so setting
      // ManifestHashAlgorithm to an empty string omits it.
      if (FDelegateSuggestedSigner != null)
        if (FDelegateSuggestedSigner.Length > 0)
          CreateTextElement(SignatureInfoV1, "DelegateSuggestedSigner", FDelegateSuggestedSigner, Document, Formatter);
      if (FDelegateSuggestedSigner2 != null)
        if (FDelegateSuggestedSigner2.Length > 0)
          CreateTextElement(SignatureInfoV1, "DelegateSuggestedSigner2", FDelegateSuggestedSigner2, Document, Formatter);
      if (FDelegateSuggestedSignerEmail != null)
        if (FDelegateSuggestedSignerEmail.Length > 0)
          CreateTextElement(SignatureInfoV1, "DelegateSuggestedSignerEmail", FDelegateSuggestedSignerEmail, Document, Formatter);
      if (FManifestHashAlgorithm != null)
        if (FManifestHashAlgorithm.Length > 0)
          CreateTextElement(SignatureInfoV1, "ManifestHashAlgorithm", FManifestHashAlgorithm, Document, Formatter);

      // Image objects are added only for SignatureType 2. Each holds a single base64 text node
      // directly rather than a wrapping element.
      if (FSignatureType != 2)
        return;

      obj = new TElXMLObject();
      obj.ID = "idValidSigLnImg";
      Objects.Add(obj);
      obj.DataList.Add(Document.CreateTextNode(ConvertToBase64String(FValidSigLnImg)));

      obj = new TElXMLObject();
      obj.ID = "idInvalidSigLnImg";
      Objects.Add(obj);
      obj.DataList.Add(Document.CreateTextNode(ConvertToBase64String(FInvalidSigLnImg)));
    }

    /// <summary>
    /// Creates the child in the digsig namespace. With a Formatter, the formatter appends the
    /// element and its text, passing 0 as the last argument; without one, the text is added and the
    /// element is appended directly.
    /// </summary>
    private void CreateTextElement(TElXMLDOMElement Parent, string ElementName, string Value, TElXMLDOMDocument
      Document, TElXMLCustomFormatter Formatter) {
      TElXMLDOMElement Element = 
        Document.CreateElementNS("http://schemas.microsoft.com/office/2006/digsig", ElementName);

      if (Formatter != null)
        Formatter.AppendElementWithText(Parent, Element, Value, 0);
      else
      {
        AddTextToXMLElement(Value, Element);
        Parent.AppendChild(Element);
      }
    }

    /// <summary>
    /// Clears first, so a null list, a list without idOfficeObject, or an object without
    /// SignatureInfoV1 all leave the defaults in place with Included false.
    /// </summary>
    public void LoadFromObjectList(TElXMLObjectList Objects) {
      Clear();

      if (Objects == null)
        return;

      TElXMLObject obj = null;
      TElXMLObject validSigLnImgEl = null;
      TElXMLObject invalidSigLnImgEl = null;
      // Scans every object by ID; if an ID occurs more than once, the last match wins.
      for (int i = 0; i <= Objects.Count-1; i++) {
        if (Objects.get_ObjectsDefault(i).ID == "idOfficeObject")
          obj = Objects.get_ObjectsDefault(i);
        else if (Objects.get_ObjectsDefault(i).ID == "idValidSigLnImg")
          validSigLnImgEl = Objects.get_ObjectsDefault(i);
        else if (Objects.get_ObjectsDefault(i).ID == "idInvalidSigLnImg")
          invalidSigLnImgEl = Objects.get_ObjectsDefault(i);
      }

      if (obj == null)
        return;

      TElXMLDOMElement SignatureInfoV1 = null;
      TElXMLSignatureProperties props;
      // Takes the first SignatureInfoV1 found under any property node of any SignatureProperties
      // entry; the two breaks stop both loops at that first hit.
      for (int i = 0; i <= (obj.DataList.Count)-1; i++) {
        if (obj.DataList[i] is TElXMLSignatureProperties) {
          props = (obj.DataList[i] as TElXMLSignatureProperties);
          for (int j = 0; j <= (props.Count-1); j++) {
            SignatureInfoV1 = FindChildElement(props.get_PropertiesDefault(j).PropertyNode,
              "SignatureInfoV1", "http://schemas.microsoft.com/office/2006/digsig", "");
            if (SignatureInfoV1 != null)
              break;
          }

          if (SignatureInfoV1 != null)
            break;
        }
      }

      if (SignatureInfoV1 == null)
        return;

      if (SignatureInfoV1.LocalName != "SignatureInfoV1" ||
        SignatureInfoV1.NamespaceURI != "http://schemas.microsoft.com/office/2006/digsig")

        throw new EElOfficeXMLParseError(734210, "Invalid XML element");

      // Required children: a missing one throws 734214, leaving the fields loaded so far filled in
      // and Included still false.
      LoadStringFromChildElement(SignatureInfoV1, "ApplicationVersion", ref FApplicationVersion, true);
      LoadIntFromChildElement(SignatureInfoV1, "ColorDepth", ref FColorDepth, true);
      LoadIntFromChildElement(SignatureInfoV1, "HorizontalResolution", ref FHorizontalResolution, true);
      LoadIntFromChildElement(SignatureInfoV1, "Monitors", ref FMonitors, true);
      LoadStringFromChildElement(SignatureInfoV1, "OfficeVersion", ref FOfficeVersion, true);
      LoadStringFromChildElement(SignatureInfoV1, "SetupID", ref FSetupID, true);
      LoadStringFromChildElement(SignatureInfoV1, "SignatureComments", ref FSignatureComments, true);

      // SignatureImage is handled separately because its text is base64-decoded into a byte array;
      // it is required as well.
      TElXMLDOMElement Element = FindChildElement(SignatureInfoV1, "SignatureImage",
        "http://schemas.microsoft.com/office/2006/digsig", "");
      if (Element != null)
        FSignatureImage = ConvertFromBase64String(GetStrictTextFromXMLElement(Element));
      else
        throw new EElOfficeXMLError(734214, "Required element is missing (in SignatureInfoV1 element)");

      LoadIntFromChildElement(SignatureInfoV1, "SignatureProviderDetails", ref FSignatureProviderDetails, true);
      LoadStringFromChildElement(SignatureInfoV1, "SignatureProviderId", ref FSignatureProviderId, true);
      LoadStringFromChildElement(SignatureInfoV1, "SignatureProviderUrl", ref FSignatureProviderUrl, true);
      LoadStringFromChildElement(SignatureInfoV1, "SignatureText", ref FSignatureText, true);
      LoadIntFromChildElement(SignatureInfoV1, "SignatureType", ref FSignatureType, true);
      LoadIntFromChildElement(SignatureInfoV1, "VerticalResolution", ref FVerticalResolution, true);
      LoadStringFromChildElement(SignatureInfoV1, "WindowsVersion", ref FWindowsVersion, true);

      // Optional children pass false, so an absent one keeps its Clear default; for example,
      // ManifestHashAlgorithm stays the SHA-1 identifier.
      LoadStringFromChildElement(SignatureInfoV1, "DelegateSuggestedSigner", ref FDelegateSuggestedSigner, false);
      LoadStringFromChildElement(SignatureInfoV1, "DelegateSuggestedSigner2", ref FDelegateSuggestedSigner2, false);
      LoadStringFromChildElement(SignatureInfoV1, "DelegateSuggestedSignerEmail", ref FDelegateSuggestedSignerEmail, false);
      LoadStringFromChildElement(SignatureInfoV1, "ManifestHashAlgorithm", ref FManifestHashAlgorithm, false);

      // Set only after all required children have loaded. The image objects are then decoded
      // whenever present, whatever SignatureType is, reading text from each object's XMLElement.
      FIncluded = true;

      if (validSigLnImgEl != null)
        FValidSigLnImg = ConvertFromBase64String(GetStrictTextFromXMLElement(validSigLnImgEl.XMLElement));
      if (invalidSigLnImgEl != null)
        FInvalidSigLnImg = ConvertFromBase64String(GetStrictTextFromXMLElement(invalidSigLnImgEl.XMLElement));
    }

    /// <summary>
    /// Finds the named child in the digsig namespace and stores its text. When the child is absent,
    /// it throws 734214, or with RaiseException false leaves Value untouched.
    /// </summary>
    private void LoadStringFromChildElement(TElXMLDOMElement Element, string LocalName, ref string Value, bool RaiseException) {
      TElXMLDOMElement el = FindChildElement(Element, LocalName, "http://schemas.microsoft.com/office/2006/digsig", "");
      if (el != null)
        Value = GetStrictTextFromXMLElement(el);
      else if (RaiseException)
        throw new EElOfficeXMLError(734214, "Required element is missing (in SignatureInfoV1 element)");
    }
    /// <summary>
    /// Same lookup, but the text is trimmed before StrToInt, so " 24 " loads as 24.
    /// </summary>
    private void LoadIntFromChildElement(TElXMLDOMElement Element, string LocalName, ref int Value, bool RaiseException) {
      TElXMLDOMElement el = FindChildElement(Element, LocalName, "http://schemas.microsoft.com/office/2006/digsig", "");
      if (el != null)
        Value = StrToInt(StringTrim(GetStrictTextFromXMLElement(el)));
      else if (RaiseException)
        throw new EElOfficeXMLError(734214, "Required element is missing (in SignatureInfoV1 element)");
    }

    /// <summary>
    /// Setting this true without loading data makes CreateObjects and CreateReferences emit the
    /// current field values.
    /// </summary>
    public bool Included {
       get { return FIncluded; }
       set { FIncluded = value; }
    }

    public string ApplicationVersion {
      get { return FApplicationVersion; }
      set { SetApplicationVersion(value); }
    }

    public int ColorDepth {
      get { return FColorDepth; }
      set { SetColorDepth(value); }
    }

    /// <summary>
    /// No length check: any string, including null, is stored; it is emitted only when non-empty.
    /// </summary>
    public string DelegateSuggestedSigner {
      get {
        return FDelegateSuggestedSigner;
      }
      set {
        FDelegateSuggestedSigner = value;
      }
    }

    public string DelegateSuggestedSigner2 {
      get {
        return FDelegateSuggestedSigner2;
      }
      set {
        FDelegateSuggestedSigner2 = value;
      }
    }

    public string DelegateSuggestedSignerEmail {
      get {
        return FDelegateSuggestedSignerEmail;
      }
      set {
        FDelegateSuggestedSignerEmail = value;
      }
    }

    public int HorizontalResolution {
      get {
        return FHorizontalResolution;
      }
      set {
        SetHorizontalResolution(value);
      }
    }
    public string ManifestHashAlgorithm {
      get {
        return FManifestHashAlgorithm;
      }
      set {
        FManifestHashAlgorithm = value;
      }
    }

    public int Monitors {
      get {
        return FMonitors;
      }
      set {
        SetMonitors(value);
      }
    }

    public string OfficeVersion {
      get {
        return FOfficeVersion;
      }
      set {
        SetOfficeVersion(value);
      }
    }

    public string SetupID {
      get {
        return FSetupID;
      }
      set {
        FSetupID = value;
      }
    }

    public string SignatureComments {
      get {
        return FSignatureComments;
      }
      set {
        SetSignatureComments(value);
      }
    }

    public byte[] SignatureImage {
      get {
        return FSignatureImage;
      }
      set {
        SetSignatureImage(value);
      }
    }

    public int SignatureProviderDetails {
      get {
        return FSignatureProviderDetails;
      }
      set {
        FSignatureProviderDetails = value;
      }
    }

    public string SignatureProviderId {
      get {
        return FSignatureProviderId;
      }
      set {
        FSignatureProviderId = value;
      }
    }

    public string SignatureProviderUrl {
      get {
        return FSignatureProviderUrl;
      }
      set {
        SetSignatureProviderUrl(value);
      }
    }

    public string SignatureText {
      get {
        return FSignatureText;
      }
      set {
        SetSignatureText(value);
      }
    }

    /// <summary>
    /// Any integer is accepted; only 2 changes the object and reference layout.
    /// </summary>
    public int SignatureType {
      get {
        return FSignatureType;
      }
      set {
        FSignatureType = value;
      }
    }

    public int VerticalResolution {
      get {
        return FVerticalResolution;
      }
      set {
        SetVerticalResolution(value);
      }
    }

    public string WindowsVersion {
      get {
        return FWindowsVersion;
      }
      set {
        FWindowsVersion = value;
      }
    }

    public byte[] ValidSignatureLnImage {
      get {
        return FValidSigLnImg;
      }
      set {
        SetValidSigLnImg(value);
      }
    }

    public byte[] InvalidSignatureLnImage {
      get {
        return FInvalidSigLnImg;
      }
      set {
        SetInvalidSigLnImg(value);
      }
    }
  }

}
