/*
 * Builds, reads and writes XAdES elements that hold revocation references, certificate values and
 * CRL values. TElXMLOCSPRefs owns a list of OCSP reference objects and can make one from an OCSP
 * response by serializing it, digesting the bytes and copying its production time and responder
 * identity. TElXMLCompleteRevocationRefs and TElXMLCertificateValues convert between a DOM element
 * and in-memory lists. Their LoadFromXML clears state, checks the element's name and namespace,
 * then walks its children. Their SaveToXML builds a fresh element either directly or through an
 * optional formatter. TElXMLCRLValues keeps a cache of parsed CRL objects beside its encapsulated
 * byte entries and fills it only when an entry is read. The four classes that nest a MetaClass
 * expose a singleton whose @new overloads construct instances by version and name.
 */
using System;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLUtils;
using SBCRL;
using SBOCSPClient;

namespace SBXMLAdES
{

/// <summary>
/// Owning list of OCSP references: each held object is freed by Delete, Clear or Destroy, so
/// references taken from the indexer become invalid after those calls.
/// </summary>
public class TElXMLOCSPRefs : TSBDisposableBase
{
  /// <summary>
  /// Holds only TElXMLOCSPRef objects; the getters cast each slot back to that type.
  /// </summary>
  protected ArrayList FOCSPRefs;
  
  protected int GetCount()
  {
    TElXMLOCSPRefs _ = this;
    return FOCSPRefs.Count;
  }
  
  protected TElXMLOCSPRef GetOCSPRef(int Index)
  {
    TElXMLOCSPRefs _ = this;
    // Valid indexes run from 0 to Count-1; with Count 3, index 3 or -1 throws error 724995 with
    // the index in the message.
    if (Index >= 0 && Index < _.Count)
    {
      return FOCSPRefs[Index] as TElXMLOCSPRef;
    }
    else
    {
      throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
    }
  }
  
  public TElXMLOCSPRefs() : base()
  {
    FOCSPRefs = new ArrayList();
  }
  
  public override void Destroy()
  {
    TElXMLOCSPRefs _ = this;
    // Clear must run before the list is released, because it walks FOCSPRefs to free every item.
    _.Clear();
    object o = FOCSPRefs ;
    SBUtils.__Global.FreeAndNil( ref o);
    FOCSPRefs = (ArrayList) o;
    base.Destroy();
  }
  
  /// <summary>
  /// Adds an OCSP object and calculates the necessary digest according to the algorithm supplied.
  /// </summary>
  /// <param name="OCSPResponse"> The OCSP object to add.</param>
  /// <param name="ByKey">Specifies whether the OCSP object should be referred by the cert/CRL issuer public key or name.</param>
  /// <param name="AXAdESVersion">Indicated the XAdES version.</param>
  public int AddOCSP(TElOCSPResponse OCSPResponse, bool ByKey, short AXAdESVersion)
  {
    TElXMLOCSPRefs _ = this;
    // Delegates to the four-argument overload with digest method 1 as the default.
    return _.AddOCSP(OCSPResponse, ByKey, (short) 1, AXAdESVersion);
  }
  
  /// <summary>
  /// Returns -1 for a null response and adds nothing; otherwise returns the position that Add
  /// assigns to the new reference.
  /// </summary>
  public int AddOCSP(TElOCSPResponse OCSPResponse, bool ByKey, short DigestMethod, short AXAdESVersion)
  {
    TElXMLOCSPRefs _ = this;
    TElXMLOCSPRef OCSPRef = default(TElXMLOCSPRef);
    byte[] TempBuffer = null;
    int Size = 0;
    
    int temp_ = -1;
    if ((object) OCSPResponse == null)
    {
      return temp_;
    }
    try
    {
      Size = 0;
      // The first Save call, with an empty buffer and Size 0, is used to learn the required length
      // in Size. The buffer is then sized, filled by the second call and trimmed to the final
      // Size.
      OCSPResponse.Save( ref TempBuffer, 0, ref Size);
      SBUtils.__Global.SetLength( ref TempBuffer, Size);
      OCSPResponse.Save( ref TempBuffer, 0, ref Size);
      SBUtils.__Global.SetLength( ref TempBuffer, Size);
      OCSPRef = new TElXMLOCSPRef(AXAdESVersion);
      // The digest is computed over the serialized response bytes, and the method's URI is stored
      // with it so the reference names its algorithm.
      OCSPRef.DigestAlgAndValue.DigestMethod = SBXMLSec.__Global.DigestMethodToURI(DigestMethod);
      OCSPRef.DigestAlgAndValue.DigestValue = SBXMLSec.__Global.CalculateDigest(TempBuffer, DigestMethod);
      OCSPRef.OCSPIdentifier.ProducedAtUTC = OCSPResponse.ProducedAt;
      // The responder name is used when it is non-empty and either ByKey is false or there is no
      // key hash. The key hash is used when it is present and either ByKey is true or there is no
      // name. For example, ByKey true with an empty key hash and a non-empty name still yields the
      // name. If both are empty, neither branch runs and ResponderID keeps its initial value.
      if (OCSPResponse.ResponderID.Name.Count > 0 && (!(ByKey) || OCSPResponse.ResponderID.SHA1KeyHash == null || OCSPResponse.ResponderID.SHA1KeyHash.Length == 0))
      {
        OCSPRef.OCSPIdentifier.ResponderID = SBXMLSec.__Global.FormatRDN(OCSPResponse.ResponderID.Name);
        // The ResponderIDType marker is set only for XAdES versions other than 1 and 2; for those
        // two versions only ResponderID is filled.
        if (AXAdESVersion != 1 && AXAdESVersion != 2)
        {
          OCSPRef.OCSPIdentifier.ResponderIDType = SBXMLAdES.__Global.xrtByName;
        }
      }
      else if (OCSPResponse.ResponderID.SHA1KeyHash != null && OCSPResponse.ResponderID.SHA1KeyHash.Length > 0 &&
        (ByKey || OCSPResponse.ResponderID.Name.Count == 0))
      {
        // The SHA-1 key hash is stored as Base64 text.
        OCSPRef.OCSPIdentifier.ResponderID = SBXMLUtils.__Global.ConvertToBase64String(OCSPResponse.ResponderID.SHA1KeyHash);
        if (AXAdESVersion != 1 && AXAdESVersion != 2)
        {
          OCSPRef.OCSPIdentifier.ResponderIDType = SBXMLAdES.__Global.xrtByKey;
        }
      }
            
      temp_ = _.Add(OCSPRef);
    }
    finally
    {
      // The temporary buffer is released whether serialization, digesting or adding succeeds or
      // throws.
      SBUtils.__Global.ReleaseArray( ref TempBuffer);
    }
    return temp_;
  }
  
  /// <summary>
  /// This method adds an OCSP object to this container.
  /// </summary>
  public int Add(TElXMLOCSPRef AOCSPRef)
  {
    TElXMLOCSPRefs _ = this;
    // A null reference is not stored; -1 signals that nothing was added. Otherwise the ArrayList
    // index of the new item is returned.
    if ((object) AOCSPRef != null)
    {
      return FOCSPRefs.Add(AOCSPRef);
    }
    else
    {
      return -1;
    }
  }
  
  /// <summary>
  /// This method inserts an OCSP object into this container at the specified position.
  /// </summary>
  public void Insert(int Index, TElXMLOCSPRef AOCSPRef)
  {
    // ArrayList.Insert accepts Index from 0 to Count inclusive, so Index equal to Count appends;
    // anything outside that range throws ArgumentOutOfRangeException.
    FOCSPRefs.Insert(Index, AOCSPRef);
  }
  
  /// <summary>
  /// This method deletes an OCSP object from this container at the specified position.
  /// </summary>
  public void Delete(int Index)
  {
    TElXMLOCSPRefs _ = this;
    // The object is freed before its slot is removed, so any outside reference to it must not be
    // used afterwards.
    if (Index >= 0 && Index < _.Count)
    {
      (FOCSPRefs[Index] as TElXMLOCSPRef).Free();
      FOCSPRefs.RemoveAt(Index);
    }
    else
    {
      throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
    }
  }
  
  /// <summary>
  /// This method clears this container making it empty.
  /// </summary>
  public void Clear()
  {
    // Frees every held reference and nulls its slot, then empties the list. On an empty list stop
    // is -1 and the loop body never runs.
    int i = 0;
    i = 0;
    {
      int stop = FOCSPRefs.Count - 1;
      if (i <= stop)
      {
        do 
        {
          (FOCSPRefs[i] as TElXMLOCSPRef).Free();
          FOCSPRefs[i] = null;
          i++;
        } while (!(i == stop + 1));
      }
    }
    // The ArrayList itself is kept for reuse; only its contents are dropped.
    FOCSPRefs.Clear();
  }
  
  /// <summary>
  /// This property returns the number of OCSP references in this container.
  /// </summary>
  public int Count
  {
    get
    {
      TElXMLOCSPRefs _ = this;
      return _.GetCount();
    }
    
  }
  
  /// <summary>
  /// This property allows you to access the OCSP references in this container one at a time.
  /// </summary>
  [System.Runtime.CompilerServices.IndexerName("OCSPRef")]
  public TElXMLOCSPRef this[int Index]
  {
    get
    {
      TElXMLOCSPRefs _ = this;
      return _.GetOCSPRef(Index);
    }
    
  }
}


/// <summary>
/// Generic any-type element whose default element name is "OtherRef". It is used for the OtherRef
/// children of CompleteRevocationRefs.
/// </summary>
public class TElXMLOtherRef : TElXMLAnyType
{
  public TElXMLOtherRef(short AVersion) : 
    this(AVersion, "OtherRef", false)
  {
  }
  
  public TElXMLOtherRef(short AVersion, string AName) : 
    this(AVersion, AName, false)
  {
  }
  
  public TElXMLOtherRef(short AVersion, string AName, bool SupportedV141) : 
    base(AVersion, AName, SupportedV141)
  {
  }
  
  public override TElXMLAdESElement.MetaClass GetMetaClass()
  {
    // Returns the shared singleton, so every instance reports the same MetaClass object.
    return TElXMLOtherRef.MetaClass.fInstance;
  }
  
  public new class MetaClass : TElXMLAnyType.MetaClass
  {
    /// <summary>
    /// Created once per type when the nested class is initialized; Instance and GetMetaClass both
    /// hand out this object.
    /// </summary>
    internal static readonly MetaClass fInstance = new MetaClass();

    
    static public MetaClass Instance
    {
      get
      {
        return fInstance;
      }
    }
    
    public override Type ActualType
    {
      get
      {
        return typeof(TElXMLOtherRef);
      }
    }
    
    public new object @new(short AVersion)
    {
      return new TElXMLOtherRef(AVersion);
    }
    
    public new object @new(short AVersion, string AName)
    {
      return new TElXMLOtherRef(AVersion, AName);
    }
    
    public override object @new(short AVersion, string AName, bool SupportedV141)
    {
      return new TElXMLOtherRef(AVersion, AName, SupportedV141);
    }
  }
}


/// <summary>
/// Container for the CRL, OCSP and other revocation references of one element, plus its optional
/// Id. The three lists are created in the constructor and owned until Destroy.
/// </summary>
public class TElXMLCompleteRevocationRefs : TElXMLAdESElement
{
  protected string FID;
  protected TElXMLCRLRefs FCRLRefs;
  protected TElXMLOCSPRefs FOCSPRefs;
  protected TElXMLAnyTypeList FOtherRefs;
  
  public TElXMLCompleteRevocationRefs(short AVersion) : 
    this(AVersion, "CompleteRevocationRefs", false)
  {
  }
  
  public TElXMLCompleteRevocationRefs(short AVersion, string AName) : 
    this(AVersion, AName, false)
  {
  }
  
  public TElXMLCompleteRevocationRefs(short AVersion, string AName, bool SupportedV141) : 
    base(AVersion, AName, SupportedV141)
  {
    FCRLRefs = new TElXMLCRLRefs();
    FOCSPRefs = new TElXMLOCSPRefs();
    FOtherRefs = new TElXMLAnyTypeList();
    // FID starts as EmptyXMLString, and Clear restores that same value.
    FID = SBXMLDefs.__Global.EmptyXMLString;
  }
  
  public override void Destroy()
  {
    // Each owned list is freed and its field set back to null before the base class is destroyed.
    object o = FCRLRefs ;
    SBUtils.__Global.FreeAndNil( ref o);
    FCRLRefs = (TElXMLCRLRefs) o;
    o = FOCSPRefs ;
    SBUtils.__Global.FreeAndNil( ref o);
    FOCSPRefs = (TElXMLOCSPRefs) o;
    o = FOtherRefs ;
    SBUtils.__Global.FreeAndNil( ref o);
    FOtherRefs = (TElXMLAnyTypeList) o;
    SBUtils.__Global.ReleaseString( ref FID);
    base.Destroy();
  }
  
  public override void Clear()
  {
    // Clear empties the three lists in place, so references obtained earlier from CRLRefs,
    // OCSPRefs or OtherRefs stay usable as containers.
    base.Clear();
    FCRLRefs.Clear();
    FOCSPRefs.Clear();
    FOtherRefs.Clear();
    FID = SBXMLDefs.__Global.EmptyXMLString;
  }
  
  public override bool IsEmpty()
  {
    // True only when the Id is null or empty and all three lists are empty; a lone Id makes the
    // element non-empty.
    return String.IsNullOrEmpty(FID) && FCRLRefs.Count == 0 && FOCSPRefs.Count == 0 && FOtherRefs.Count == 0;
  }
  
  public override void LoadFromXML(TElXMLDOMElement Element)
  {
    // Clearing first drops old content even if the element is then rejected, leaving the object
    // empty rather than half old and half new.
    Clear();
    
    if (Element == null)
    {
      throw new EElXMLAdESError(725003, "No XML element available.");
    }
    
    // The local name is compared case-insensitively through invariant lower-casing, so
    // "completerevocationrefs" matches the default name. The namespace URI must match exactly.
    if (!(Element is null) && Element.LocalName.ToLower(System.Globalization.CultureInfo.InvariantCulture) != FName.ToLower(System.Globalization.CultureInfo.InvariantCulture) || 
      Element.NamespaceURI != FNamespaceURI)
    {
      throw new EElXMLAdESError(725009, "Invalid XML element.");
    }
    
    FXMLElement = Element;
    FID = Element.get_AttribStrings("Id");
    // Each group is looked up as a child in the XAdES namespace; a missing group is skipped and
    // leaves its list empty.
    TElXMLDOMElement SubEl = SBXMLSec.__Global.FindChildElementXAdES(Element, "CRLRefs", FNamespaceURI);
    if (SubEl != null)
    {
      TElXMLDOMNode Node = SubEl.FirstChild;
      for (; Node != null; Node = Node.NextSibling)
      {
        // Only element children named crlref in any letter case are loaded; text, comments and
        // other elements inside CRLRefs are ignored without error.
        if (Node.NodeType == (int) (TXMLNodeType.ntElement) && Node.LocalName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == 
          "crlref")
        {
          TElXMLCRLRef CRLRef = new TElXMLCRLRef(FVersion);
          try
          {
            CRLRef.LoadFromXML(Node as TElXMLDOMElement);
            FCRLRefs.Add(CRLRef);
          }
          catch (Exception)
          {
            // A reference that fails to parse is freed and the exception rethrown. References
            // already added stay in their lists, so a failed load can leave partial content.
            object o = CRLRef ;
            SBUtils.__Global.FreeAndNil( ref o);
            CRLRef = (TElXMLCRLRef) o;
            throw;
          }
        }
      }
    }
    SubEl = SBXMLSec.__Global.FindChildElementXAdES(Element, "OCSPRefs", FNamespaceURI);
    if (SubEl != null)
    {
      TElXMLDOMNode Node = SubEl.FirstChild;
      for (; Node != null; Node = Node.NextSibling)
      {
        if (Node.NodeType == (int) (TXMLNodeType.ntElement) && Node.LocalName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == 
          "ocspref")
        {
          TElXMLOCSPRef OCSPRef = new TElXMLOCSPRef(FVersion);
          try
          {
            OCSPRef.LoadFromXML(Node as TElXMLDOMElement);
            FOCSPRefs.Add(OCSPRef);
          }
          catch (Exception)
          {
            object o = OCSPRef ;
            SBUtils.__Global.FreeAndNil( ref o);
            OCSPRef = (TElXMLOCSPRef) o;
            throw;
          }
        }
      }
    }
    SubEl = SBXMLSec.__Global.FindChildElementXAdES(Element, "OtherRefs", FNamespaceURI);
    if (SubEl != null)
    {
      TElXMLDOMNode Node = SubEl.FirstChild;
      for (; Node != null; Node = Node.NextSibling)
      {
        if (Node.NodeType == (int) (TXMLNodeType.ntElement) && Node.LocalName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == 
          "otherref")
        {
          // OtherRef children are parsed as TElXMLOtherRef objects and stored in the any-type
          // list.
          TElXMLOtherRef elRef = new TElXMLOtherRef(FVersion);
          try
          {
            elRef.LoadFromXML(Node as TElXMLDOMElement);
            FOtherRefs.Add(elRef);
          }
          catch (Exception)
          {
            object o = elRef ;
            SBUtils.__Global.FreeAndNil( ref o);
            elRef = (TElXMLOtherRef) o;
            throw;
          }
        }
      }
    }
  }
  
  public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
  {
    if (Document == null)
    {
      throw new EElXMLAdESError(725002, "No XML document available.");
    }
    
    // Each call creates a new element and stores it in FXMLElement, replacing any element
    // remembered from a load or an earlier save.
    TElXMLDOMElement RetVal0 = Document.CreateElementNS(FNamespaceURI, FName);
    FXMLElement = RetVal0;
    if (!String.IsNullOrEmpty(FID))
    {
      RetVal0.set_AttribStrings("Id", FID);
    }
    TElXMLDOMElement SubEl;
    // The groups are written in the fixed order CRLRefs, OCSPRefs, OtherRefs. A group with no
    // items is omitted entirely rather than written empty.
    if (FCRLRefs.Count > 0)
    {
      SubEl = Document.CreateElementNS(FNamespaceURI, "CRLRefs");
      if (Formatter != null)
      {
        // The parent is pushed on the formatter before the children are appended to SubEl and
        // popped afterwards. SubEl is only then attached to the parent through the formatter, so
        // every Push must be matched by the Pop below.
        Formatter.Push(RetVal0);
      }
      int i = 0;
      i = 0;
      {
        int stop = FCRLRefs.Count - 1;
        if (i <= stop)
        {
          do 
          {
            if (Formatter != null)
            {
              Formatter.AppendElement(SubEl, FCRLRefs[i], Document);
            }
            else
            {
              // Without a formatter, each reference serializes itself into the same document and
              // is appended directly.
              TElXMLDOMElement cRLAdESRef = FCRLRefs[i].SaveToXML(Document) ;
              SubEl.AppendChild(cRLAdESRef);
            }
            i++;
          } while (!(i == stop + 1));
        }
      }
      if (Formatter != null)
      {
        Formatter.Pop();
        Formatter.AppendElement(RetVal0, SubEl);
      }
      else
      {
        RetVal0.AppendChild(SubEl);
      }
    }
    if (FOCSPRefs.Count > 0)
    {
      SubEl = Document.CreateElementNS(FNamespaceURI, "OCSPRefs");
      if (Formatter != null)
      {
        Formatter.Push(RetVal0);
      }
      int i = 0;
      i = 0;
      {
        int stop = FOCSPRefs.Count - 1;
        if (i <= stop)
        {
          do 
          {
            if (Formatter != null)
            {
              Formatter.AppendElement(SubEl, FOCSPRefs[i], Document);
            }
            else
            {
              TElXMLDOMElement oCSPRef = FOCSPRefs[i].SaveToXML(Document) ;
              SubEl.AppendChild(oCSPRef);
            }
            i++;
          } while (!(i == stop + 1));
        }
      }
      if (Formatter != null)
      {
        Formatter.Pop();
        Formatter.AppendElement(RetVal0, SubEl);
      }
      else
      {
        RetVal0.AppendChild(SubEl);
      }
    }
    if (FOtherRefs.Count > 0)
    {
      SubEl = Document.CreateElementNS(FNamespaceURI, "OtherRefs");
      if (Formatter != null)
      {
        Formatter.Push(RetVal0);
      }
      int i = 0;
      i = 0;
      {
        int stop = FOtherRefs.Count - 1;
        if (i <= stop)
        {
          do 
          {
            // The name is forced to "OtherRef" before saving, so every item in OtherRefs is
            // written under that element name whatever name it was created with.
            FOtherRefs[i].FName = "OtherRef";
            if (Formatter != null)
            {
              Formatter.AppendElement(SubEl, FOtherRefs[i], Document);
            }
            else
            {
              TElXMLDOMElement oCSPRef = FOtherRefs[i].SaveToXML(Document) ;
              SubEl.AppendChild(oCSPRef);
            }
            i++;
          } while (!(i == stop + 1));
        }
      }
      if (Formatter != null)
      {
        Formatter.Pop();
        Formatter.AppendElement(RetVal0, SubEl);
      }
      else
      {
        RetVal0.AppendChild(SubEl);
      }
    }
    return RetVal0;
  }
  
  /// <summary>
  /// The Id attribute is the optional identifier for this element.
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
  /// The CRL references container.
  /// </summary>
  public TElXMLCRLRefs CRLRefs
  {
    get
    {
      return FCRLRefs;
    }
  }
  
  /// <summary>
  /// The OCSP references container.
  /// </summary>
  public TElXMLOCSPRefs OCSPRefs
  {
    get
    {
      return FOCSPRefs;
    }
  }
  
  /// <summary>
  /// The OtherRef's container.
  /// </summary>
  public TElXMLAnyTypeList OtherRefs
  {
    get
    {
      return FOtherRefs;
    }
  }
  
  public override TElXMLAdESElement.MetaClass GetMetaClass()
  {
    return TElXMLCompleteRevocationRefs.MetaClass.fInstance;
  }
  
  public new class MetaClass : TElXMLAdESElement.MetaClass
  {
    internal static readonly MetaClass fInstance = new MetaClass();

    
    static public MetaClass Instance
    {
      get
      {
        return fInstance;
      }
    }
    
    public override Type ActualType
    {
      get
      {
        return typeof(TElXMLCompleteRevocationRefs);
      }
    }
    
    public new object @new(short AVersion)
    {
      return new TElXMLCompleteRevocationRefs(AVersion);
    }
    
    public new object @new(short AVersion, string AName)
    {
      return new TElXMLCompleteRevocationRefs(AVersion, AName);
    }
    
    public override object @new(short AVersion, string AName, bool SupportedV141)
    {
      return new TElXMLCompleteRevocationRefs(AVersion, AName, SupportedV141);
    }
  }
}


/// <summary>
/// Container for the certificate values of one element: encapsulated X.509 certificates, other
/// certificates and an optional Id. Both lists are owned and freed in Destroy.
/// </summary>
public class TElXMLCertificateValues : TElXMLAdESElement
{
  protected string FID;
  protected TElXMLEncapsulatedX509Certificates FEncapsulatedX509Certificates;
  protected TElXMLAnyTypeList FOtherCertificates;
  
  public TElXMLCertificateValues(short AVersion) : 
    this(AVersion, "CertificateValues", false)
  {
  }
  
  public TElXMLCertificateValues(short AVersion, string AName) : 
    this(AVersion, AName, false)
  {
  }
  
  public TElXMLCertificateValues(short AVersion, string AName, bool SupportedV141) : 
    base(AVersion, AName, SupportedV141)
  {
    FEncapsulatedX509Certificates = new TElXMLEncapsulatedX509Certificates();
    FOtherCertificates = new TElXMLAnyTypeList();
    FID = SBXMLDefs.__Global.EmptyXMLString;
  }
  
  public override void Destroy()
  {
    object o = FEncapsulatedX509Certificates ;
    SBUtils.__Global.FreeAndNil( ref o);
    FEncapsulatedX509Certificates = (TElXMLEncapsulatedX509Certificates) o;
    o = FOtherCertificates ;
    SBUtils.__Global.FreeAndNil( ref o);
    FOtherCertificates = (TElXMLAnyTypeList) o;
    SBUtils.__Global.ReleaseString( ref FID);
    base.Destroy();
  }
  
  public override void Clear()
  {
    base.Clear();
    FID = SBXMLDefs.__Global.EmptyXMLString;
    FEncapsulatedX509Certificates.Clear();
    FOtherCertificates.Clear();
  }
  
  public override bool IsEmpty()
  {
    // True only when the Id is null or empty and both certificate lists are empty.
    return String.IsNullOrEmpty(FID) && FEncapsulatedX509Certificates.Count == 0 && FOtherCertificates.Count == 0;
  }
  
  public override void LoadFromXML(TElXMLDOMElement Element)
  {
    Clear();
    
    if (Element == null)
    {
      throw new EElXMLAdESError(725003, "No XML element available.");
    }
    
    // The same check as in CompleteRevocationRefs: a case-insensitive local name and an exact
    // namespace URI.
    if (!(Element is null) && Element.LocalName.ToLower(System.Globalization.CultureInfo.InvariantCulture) != FName.ToLower(System.Globalization.CultureInfo.InvariantCulture) || 
      Element.NamespaceURI != FNamespaceURI)
    {
      throw new EElXMLAdESError(725009, "Invalid XML element.");
    }
    
    FXMLElement = Element;
    FID = Element.get_AttribStrings("Id");
    // The children sit directly under this element with no wrapper group. Non-element nodes are
    // skipped, but any element child other than the two known names aborts the load with error
    // 725009.
    TElXMLDOMNode subEl = Element.FirstChild;
    for (; subEl != null; subEl = subEl.NextSibling)
    {
      if (subEl.NodeType == (int) (TXMLNodeType.ntElement))
      {
        if (subEl.LocalName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "encapsulatedx509certificate")
        {
          // Each encapsulated certificate is kept as a generic encapsulated PKI data object named
          // EncapsulatedX509Certificate.
          TElXMLEncapsulatedPKIData encapCert = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedX509Certificate");
          try
          {
            encapCert.LoadFromXML(subEl as TElXMLDOMElement);
            FEncapsulatedX509Certificates.Add(encapCert);
          }
          catch (Exception)
          {
            // On a parse failure only the current object is freed; items loaded before it remain
            // in the lists.
            object o = encapCert ;
            SBUtils.__Global.FreeAndNil( ref o);
            encapCert = (TElXMLEncapsulatedPKIData) o;
            throw;
          }
        }
        else if (subEl.LocalName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "othercertificate")
        {
          TElXMLAnyType oCert = new TElXMLAnyType(FVersion, "OtherCertificate");
          try
          {
            oCert.LoadFromXML(subEl as TElXMLDOMElement);
            FOtherCertificates.Add(oCert);
          }
          catch (Exception)
          {
            object o = oCert ;
            SBUtils.__Global.FreeAndNil( ref o);
            oCert = (TElXMLAnyType) o;
            throw;
          }
        }
        else
        {
          throw new EElXMLAdESError(725009, "Invalid XML element.");
        }
      }
    }
  }
  
  public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
  {
    if (Document == null)
    {
      throw new EElXMLAdESError(725002, "No XML document available.");
    }
    
    // Unlike CompleteRevocationRefs, no formatter Push or Pop is done here, because children are
    // appended straight to this element.
    TElXMLDOMElement RetVal0 = Document.CreateElementNS(FNamespaceURI, FName);
    FXMLElement = RetVal0;
    if (!String.IsNullOrEmpty(FID))
    {
      RetVal0.set_AttribStrings("Id", FID);
    }
    TElXMLDOMElement SubEl;
    int i = 0;
    i = 0;
    {
      // All encapsulated certificates are written first, then all other certificates, so the saved
      // order groups items by kind even if the loaded document mixed them.
      int stop = FEncapsulatedX509Certificates.Count - 1;
      if (i <= stop)
      {
        do 
        {
          ((TElXMLEncapsulatedPKIDataList)FEncapsulatedX509Certificates)[i].FName = "EncapsulatedX509Certificate";
          if (Formatter != null)
          {
            Formatter.AppendElement(RetVal0, ((TElXMLEncapsulatedPKIDataList)FEncapsulatedX509Certificates)[i], Document);
          }
          else
          {
            SubEl = ((TElXMLEncapsulatedPKIDataList)FEncapsulatedX509Certificates)[i].SaveToXML(Document) ;
            RetVal0.AppendChild(SubEl);
          }
          i++;
        } while (!(i == stop + 1));
      }
    }
    i = 0;
    i = 0;
    {
      int stop = FOtherCertificates.Count - 1;
      if (i <= stop)
      {
        do 
        {
          // The name is forced to "OtherCertificate" so each item is written under the name the
          // loader expects.
          FOtherCertificates[i].FName = "OtherCertificate";
          if (Formatter != null)
          {
            Formatter.AppendElement(RetVal0, FOtherCertificates[i], Document);
          }
          else
          {
            SubEl = FOtherCertificates[i].SaveToXML(Document) ;
            RetVal0.AppendChild(SubEl);
          }
          i++;
        } while (!(i == stop + 1));
      }
    }
    return RetVal0;
  }
  
  /// <summary>
  /// The Id attribute is the optional identifier for this element.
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
  /// The X509Certificates container.
  /// </summary>
  public TElXMLEncapsulatedX509Certificates EncapsulatedX509Certificates
  {
    get
    {
      return FEncapsulatedX509Certificates;
    }
  }
  
  /// <summary>
  /// The OtherCertificates container.
  /// </summary>
  public TElXMLAnyTypeList OtherCertificates
  {
    get
    {
      return FOtherCertificates;
    }
  }
  
  public override TElXMLAdESElement.MetaClass GetMetaClass()
  {
    return TElXMLCertificateValues.MetaClass.fInstance;
  }
  
  public new class MetaClass : TElXMLAdESElement.MetaClass
  {
    internal static readonly MetaClass fInstance = new MetaClass();

    
    static public MetaClass Instance
    {
      get
      {
        return fInstance;
      }
    }
    
    public override Type ActualType
    {
      get
      {
        return typeof(TElXMLCertificateValues);
      }
    }
    
    public new object @new(short AVersion)
    {
      return new TElXMLCertificateValues(AVersion);
    }
    
    public new object @new(short AVersion, string AName)
    {
      return new TElXMLCertificateValues(AVersion, AName);
    }
    
    public override object @new(short AVersion, string AName, bool SupportedV141)
    {
      return new TElXMLCertificateValues(AVersion, AName, SupportedV141);
    }
  }
}


/// <summary>
/// Encapsulated PKI data whose default element name is "EncapsulatedCRLValue"; AddCRL creates these
/// to wrap encoded CRLs.
/// </summary>
public class TElXMLEncapsulatedCRLValue : TElXMLEncapsulatedPKIData
{
  public TElXMLEncapsulatedCRLValue(short AVersion) : 
    this(AVersion, "EncapsulatedCRLValue", false)
  {
  }
  
  public TElXMLEncapsulatedCRLValue(short AVersion, string AName) : 
    this(AVersion, AName, false)
  {
  }
  
  public TElXMLEncapsulatedCRLValue(short AVersion, string AName, bool SupportedV141) : 
    base(AVersion, AName, SupportedV141)
  {
  }
  
  public override TElXMLAdESElement.MetaClass GetMetaClass()
  {
    return TElXMLEncapsulatedCRLValue.MetaClass.fInstance;
  }
  
  public new class MetaClass : TElXMLEncapsulatedPKIData.MetaClass
  {
    internal static readonly MetaClass fInstance = new MetaClass();

    
    static public MetaClass Instance
    {
      get
      {
        return fInstance;
      }
    }
    
    public override Type ActualType
    {
      get
      {
        return typeof(TElXMLEncapsulatedCRLValue);
      }
    }
    
    public new object @new(short AVersion)
    {
      return new TElXMLEncapsulatedCRLValue(AVersion);
    }
    
    public new object @new(short AVersion, string AName)
    {
      return new TElXMLEncapsulatedCRLValue(AVersion, AName);
    }
    
    public override object @new(short AVersion, string AName, bool SupportedV141)
    {
      return new TElXMLEncapsulatedCRLValue(AVersion, AName, SupportedV141);
    }
  }
}


/// <summary>
/// List of encapsulated CRL values with a parallel cache: slot i of FCRLs holds the parsed CRL for
/// entry i, or null if it has not been parsed yet.
/// </summary>
public class TElXMLCRLValues : TElXMLEncapsulatedPKIDataList
{
  /// <summary>
  /// FCRLs may be shorter than Count; GetCRL pads it with nulls on demand.
  /// </summary>
  protected ArrayList FCRLs;
  
  protected TElAbstractCRL GetCRL(int Index)
  {
    TElXMLCRLValues _ = this;
    // Bounds are checked against the encapsulated entries, not against the cache.
    if (Index < 0 || Index >= _.Count)
    {
      throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
    }
    
    // Pads the cache with nulls until Index is a valid slot. For example, with FCRLs.Count 2 and
    // Index 3, two nulls are added, making FCRLs.Count 4.
    if (Index >= FCRLs.Count)
    {
      while (true)
      {
        if (Index < FCRLs.Count)
        {
          break;
        }
        FCRLs.Add(null);
      }
    }
    TElAbstractCRL RetVal = FCRLs[Index] as TElAbstractCRL;
    // On first access the CRL is parsed from the entry's encoded Data and cached, so later reads
    // return the same object.
    if (RetVal == null)
    {
      TElXMLEncapsulatedPKIData EncapsulatedCRLValue = _.GetPKIData(Index);
      TElAbstractCRL crlObj = SBCRL.__Global.CRLObjectFactory().CreateDefaultCRLObject();
      try
      {
        crlObj.LoadFromBuffer(EncapsulatedCRLValue.Data);
        FCRLs[Index] = crlObj;
        RetVal = crlObj;
      }
      catch (Exception)
      {
        // If parsing fails, the new object is freed and the slot stays null, so the next call
        // retries the parse and throws again.
        object o = crlObj ;
        SBUtils.__Global.FreeAndNil( ref o);
        crlObj = (TElAbstractCRL) o;
        throw;
      }
    }
    return RetVal;
  }
  
  public TElXMLCRLValues() : base()
  {
    FCRLs = new ArrayList();
  }
  
  public override void Destroy()
  {
    // Clear frees the cached CRL objects before the cache list is released.
    Clear();
    object o = FCRLs ;
    SBUtils.__Global.FreeAndNil( ref o);
    FCRLs = (ArrayList) o;
    base.Destroy();
  }
  
  /// <summary>
  /// This method takes an ASN.1 encoded CRL object and adds it to this container.
  /// </summary>
  public int AddCRL(TElAbstractCRL ACRL, short AXAdESVersion)
  {
    TElXMLCRLValues _ = this;
    TElXMLEncapsulatedCRLValue cRLVal = default(TElXMLEncapsulatedCRLValue);
    byte[] buf = null;
    try
    {
      int Size = 0;
      // The same two-pass sizing as in AddOCSP: the first call learns the length, the second fills
      // the sized buffer, and the buffer is trimmed to the final Size.
      ACRL.SaveToBuffer( ref buf,  ref Size);
      SBUtils.__Global.SetLength( ref buf, Size);
      ACRL.SaveToBuffer( ref buf,  ref Size);
      SBUtils.__Global.SetLength( ref buf, Size);
      cRLVal = new TElXMLEncapsulatedCRLValue(AXAdESVersion);
      cRLVal.Data = buf;
      // The Encoding is set to DER for every XAdES version except 1.
      if (AXAdESVersion != 1)
      {
        cRLVal.Encoding = SBXMLAdES.__Global.xemDER;
      }
      return _.Add(cRLVal);
    }
    finally
    {
      SBUtils.__Global.ReleaseArray( ref buf);
    }
  }
  
  public override void Clear()
  {
    base.Clear();
    // base.Clear runs first, and the null check lets Clear still complete when the cache list does
    // not exist, skipping only the cache part.
    if (FCRLs == null)
    {
      return;
    }
    int i = 0;
    i = 0;
    {
      int stop = FCRLs.Count - 1;
      if (i <= stop)
      {
        do 
        {
          // Slots that were never parsed are null, so only existing CRL objects are freed.
          if (FCRLs[i] != null)
          {
            (FCRLs[i] as TElAbstractCRL).Free();
            FCRLs[i] = null;
          }
          i++;
        } while (!(i == stop + 1));
      }
    }
    FCRLs.Clear();
  }
  
  /// <summary>
  /// This property allows you to access the ASN.1 CRL objects in this container one at 
  /// a time.
  /// </summary>
  [System.Runtime.CompilerServices.IndexerName("CRLs")]
  public TElAbstractCRL this[int Index]
  {
      get
      {
        TElXMLCRLValues _ = this;
        // The returned CRL is owned by this container and is freed by Clear or Destroy.
        return _.GetCRL(Index);
      }
  }
}
}
