/*
 * Models a generic timestamp element: an Id, a canonicalization method, Include references and any
 * number of encapsulated or XML timestamp tokens, read from and written to a DOM element. To
 * create tokens, callers may feed data through AddTimestampData, which lazily builds one hash
 * function per distinct algorithm used by the TSPClients list; Timestamp() then finishes those
 * digests, or hashes the Includes when nothing was fed, and asks each client for a token. To
 * verify, StartTimestampCheck sets up a single hash function from a token's message imprint,
 * AddTimestampData feeds it, and FinishTimestampCheck compares the digests; CheckTimestamp does
 * the same in one call over the Includes. FHashFuncs is the state these calls share, and both
 * Timestamp() and FinishTimestampCheck free it when they end.
 */
namespace SBXMLAdES;
using System;
using SBXMLDefs;
using SBXMLCore;
using SBTSPClient;
using SBUtils;
using SBCryptoProv;
using SBPEM;
using SBHashFunction;
using SBXMLSec;
using SBStrUtils;
using SBXMLUtils;
using static SBUtils.__Global;
using static SBXMLDefs.__Global;
using static SBStrUtils.__Global;
using static SBXMLSec.__Global;
using static SBXMLUtils.__Global;
using static SBXMLAdES.__Global;

public class TElXMLGenericTimestamp : TElXMLCustomTimestamp {

  protected string FID;
  protected short FCanonicalizationMethod;
  protected TElXMLEncapsulatedPKIDataList FEncapsulatedTimestamps;
  protected TElXMLAnyTypeList FXMLTimestamps;
  protected TElXMLIncludeList FIncludes;
  protected TElCustomTSPClientList FTSPClients;
  /// <summary>
  /// Holds TElHashFunction objects, or null. Null tells Timestamp() that no data was fed and that
  /// the Includes must be hashed instead. It holds one entry per distinct client algorithm after
  /// CreateHashFuncs, or exactly one after StartTimestampCheck.
  /// </summary>
  protected ArrayList FHashFuncs;
  /// <summary>
  /// Expected digest taken from a token's message imprint by StartTimestampCheck and compared by
  /// FinishTimestampCheck.
  /// </summary>
  protected byte[] FSrcDigestData;
  protected TElCustomCryptoProviderManager FCryptoProviderManager;  

  /// <summary>
  /// Builds one hash function per distinct HashAlgorithm among FTSPClients. For example, clients
  /// using algorithms A, B and A give two functions, A and B, so data fed once serves every client.
  /// </summary>
  protected void CreateHashFuncs() {
    // Drops any earlier functions so digests start from an empty state.
    if (FHashFuncs != null) FreeHashFuncs();

    FHashFuncs = new ArrayList();

    TElHashFunction fff;
    for (var i = 0; i <= FTSPClients.Count - 1; i++) {
      var found = false;
      for (var j = 0; j <= FHashFuncs.Count - 1; j++) {
        if ((FHashFuncs[j] as TElHashFunction).Algorithm == FTSPClients[i].HashAlgorithm) {
          found = true;
          break;
        }
      }

      if (!found) {
        // Uses the manager set through CryptoProviderManager, which may be null.
        fff = new TElHashFunction(FTSPClients[i].HashAlgorithm, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
        FHashFuncs.Add(fff);
      }
    }
  }

  /// <summary>
  /// Disposes every hash function and sets the field back to null, so the next AddTimestampData or
  /// Timestamp call rebuilds them. A second call returns at once.
  /// </summary>
  protected void FreeHashFuncs() {
    if (FHashFuncs == null) return;

    for (var i = 0; i <= FHashFuncs.Count - 1; i++) {
      (FHashFuncs[i] as TElHashFunction).Dispose();
      FHashFuncs[i] = null;
    }
    FHashFuncs.Clear();
    FHashFuncs = null;
  }

  protected Int32 GetTimestampInfoCount() {
    return FEncapsulatedTimestamps.Count;
  }

  /// <summary>
  /// Uses the element name "GenericTimeStamp" with SupportedV141 false.
  /// </summary>
  public TElXMLGenericTimestamp(Int16 AVersion)
    : this(AVersion, "GenericTimeStamp", false) {
  }

  public TElXMLGenericTimestamp(Int16 AVersion, string AName)
    : this(AVersion, AName, false) {
  }

  public TElXMLGenericTimestamp(Int16 AVersion, string AName, bool SupportedV141)
    : base(AVersion, AName, SupportedV141) {
    FID = EmptyXMLString;
    FCanonicalizationMethod = 1;
    FEncapsulatedTimestamps = new TElXMLEncapsulatedPKIDataList();
    FXMLTimestamps = new TElXMLAnyTypeList();
    FIncludes = new TElXMLIncludeList();
    FTSPClients = new TElCustomTSPClientList(false);
    FHashFuncs = null;
    SetLength(ref FSrcDigestData, 0);
    FCryptoProviderManager = null;
  }

  /// <summary>
  /// Hash functions are freed before the client list is disposed. After this call the lists are
  /// null and the object must not be used.
  /// </summary>
  public override void Destroy() {
    FreeHashFuncs();
    FTSPClients.Dispose();
    FTSPClients = null;
    FEncapsulatedTimestamps.Dispose();
    FEncapsulatedTimestamps = null;
    FXMLTimestamps.Dispose();
    FXMLTimestamps = null;
    FIncludes.Dispose();
    FIncludes = null;
    ReleaseString(ref FID);
    base.Destroy();
  }

  /// <summary>
  /// Also empties TSPClients and discards any data already fed through AddTimestampData.
  /// </summary>
  public override void Clear() {
    base.Clear();
    FID = EmptyXMLString;
    FCanonicalizationMethod = 1;
    FEncapsulatedTimestamps.Clear();
    FXMLTimestamps.Clear();
    FIncludes.Clear();
    FTSPClients.Clear();
    FreeHashFuncs();
    SetLength(ref FSrcDigestData, 0);
  }

  /// <summary>
  /// Only the Id and the three content lists count; TSPClients and the canonicalization method are
  /// ignored.
  /// </summary>
  public override bool IsEmpty() {
    return ((string.IsNullOrEmpty(FID))) &&
      (FEncapsulatedTimestamps.Count == 0) &&
      (FXMLTimestamps.Count == 0) &&
      (FIncludes.Count == 0);
  }

  /// <summary>
  /// Calls Clear first, so a failed load still leaves the earlier content gone. The local name is
  /// matched case-insensitively, but the namespace must match exactly.
  /// </summary>
  public override void LoadFromXML(TElXMLDOMElement Element) {
    TElXMLDOMElement SigMethod;
    TElXMLDOMNode Child;

    Clear();
    if (Element == null)
      throw (new EElXMLAdESError(725003, "No XML element available."));

    if (!((Element is TElXMLDOMElement) &&
        (StringToLowerInvariant(Element.LocalName) == StringToLowerInvariant(FName)) &&
        (Element.NamespaceURI == FNamespaceURI)))
      throw (new EElXMLAdESError(725009, "Invalid XML element."));

    FXMLElement = Element;
    FID = Element.get_AttribStrings("Id");

    // A missing CanonicalizationMethod child falls back to the same default, 1, that the
    // constructor sets.
    SigMethod = FindChildElementSig(Element, "CanonicalizationMethod");
    if (SigMethod != null)
      FCanonicalizationMethod = URIToCanonicalizationMethod(SigMethod.get_AttribStrings("Algorithm"));
    else
      FCanonicalizationMethod = 1;

    // Walks only the direct children. Only element nodes (DOM node type 1) with the three
    // recognized local names, matched in any case, are kept; every other child is skipped, and
    // document order is preserved within each list.
    Child = Element.FirstChild;
    while (Child != null) {
      if ((Child.NodeType == 1) && (StringToLowerInvariant(Child.LocalName) == "include")) {
        var inc = new TElXMLInclude(FVersion);
        try {
          inc.LoadFromXML(Child as TElXMLDOMElement);
          FIncludes.Add(inc);
        } catch (System.Exception) {
          object obj = inc;
          FreeAndNil(ref obj);
          throw;
        }
      } else if ((Child.NodeType == 1) && (StringToLowerInvariant(Child.LocalName) == "encapsulatedtimestamp")) {
        var ts = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
        try {
          ts.LoadFromXML(Child as TElXMLDOMElement);
          FEncapsulatedTimestamps.Add(ts);
        } catch (System.Exception) {
          object obj = ts;
          FreeAndNil(ref obj);
          throw;
        }
      } else if ((Child.NodeType == 1) && (StringToLowerInvariant(Child.LocalName) == "xmltimestamp")) {
        var xts = new TElXMLAnyType(FVersion, "XMLTimeStamp");
        try {
          xts.LoadFromXML(Child as TElXMLDOMElement);
          FXMLTimestamps.Add(xts);
        } catch (System.Exception) {
          object obj = xts;
          FreeAndNil(ref obj);
          throw;
        }
      }

      Child = Child.NextSibling;
    }
  }

  /// <summary>
  /// Writes the children in a fixed order: the Includes, then CanonicalizationMethod, then the
  /// encapsulated tokens, then the XML tokens. A formatter, when given, appends each child in place
  /// of a plain AppendChild.
  /// </summary>
  public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
    if (Document == null)
      throw (new EElXMLAdESError(725002, "No XML document available."));

    TElXMLDOMElement Resulting;
    Resulting = Document.CreateElementNS(FNamespaceURI, FName);
    FXMLElement = Resulting;

    // Appending "" turns a null ID into an empty string, so a null Id writes no attribute.
    if (((( FID )+"").Length) > 0)
      Resulting.set_AttribStrings("Id", FID);

    for (var i = 0; i <= FIncludes.Count - 1; i++) {
      if (Formatter != null) 
        Formatter.AppendElement(Resulting, FIncludes[i], Document);
      else {
        var Node = FIncludes[i].SaveToXML(Document);
        Resulting.AppendChild((Node));
      }
    }

    TElXMLDOMElement Element;
    // This child is always created in the XML-DSig namespace, not in FNamespaceURI.
    Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "CanonicalizationMethod");
    Element.set_AttribStrings("Algorithm", CanonicalizationMethodToURI(FCanonicalizationMethod));

    if (Formatter != null) 
      Formatter.AppendElement(Resulting, Element);
    else {
      Resulting.AppendChild((Element));
    }

    // Empty tokens are not written. The name is forced so that each token is saved under this tag,
    // whatever name it was loaded with.
    for (var i = 0; i <= FEncapsulatedTimestamps.Count - 1; i++) {
      if (!FEncapsulatedTimestamps[i].IsEmpty()) {
        FEncapsulatedTimestamps[i].FName = "EncapsulatedTimeStamp";
        if (Formatter != null) 
          Formatter.AppendElement(Resulting, FEncapsulatedTimestamps[i], Document);
        else {
          var Node = FEncapsulatedTimestamps[i].SaveToXML(Document);
          Resulting.AppendChild((Node));
        }
      }
    }

    for (var i = 0; i <= FXMLTimestamps.Count - 1; i++) {
      if (!FXMLTimestamps[i].IsEmpty()) {
        FXMLTimestamps[i].FName = "XMLTimeStamp";
        if (Formatter != null) 
          Formatter.AppendElement(Resulting, FXMLTimestamps[i], Document);
        else {
          var Node = FXMLTimestamps[i].SaveToXML(Document);
          Resulting.AppendChild((Node));
        }
      }
    }
    return Resulting;
  }

  /// <summary>
  /// Parses only the first encapsulated token and returns null when there is none; XML tokens are
  /// not consulted.
  /// </summary>
  public override TElClientTSPInfo GetTimestampInfo() {
    TElClientTSPInfo Result;
    Result = null;
    if (FEncapsulatedTimestamps.Count == 0)
      return Result;
    Result = ParseTimestampInfo(FEncapsulatedTimestamps[0].Data);
    return Result;
  }

  public TElClientTSPInfo GetTimestampInfo(Int32 Index) {
    if (Index < 0 || Index >= FEncapsulatedTimestamps.Count)
      throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);

    var Result = ParseTimestampInfo(FEncapsulatedTimestamps[Index].Data);
    return Result;
  }

  /// <summary>
  /// Feeds the bytes to every pending hash function. Null or empty data hashes nothing, but the
  /// hash functions are still created, so a later Timestamp() will no longer hash the Includes.
  /// </summary>
  public void AddTimestampData(byte[] Data) {
    if (FHashFuncs == null)
      CreateHashFuncs();

    if ((Data != null ? ((Array)Data).Length : 0) > 0) {
      for (var i = 0; i <= FHashFuncs.Count - 1; i++) {
        var HashFunc = FHashFuncs[i] as TElHashFunction;
        HashFunc.Update(Data, 0, (Data != null ? ((Array)Data).Length : 0));
      }
    }
  }

  /// <summary>
  /// Serializes the node with the current canonicalization method, encodes it as UTF-8 and hashes
  /// it. The temporary string and bytes are released even when an exception is thrown.
  /// </summary>
  public void AddTimestampData(TElXMLDOMNode Node) {
    if (Node == null)
      throw (new EElXMLAdESError(725004, "No XML node available."));

    if (FHashFuncs == null)
      CreateHashFuncs();

    byte[] Data;
    string Key;
    Data = null;
    Key = null;

    try {
      Key = Node.GetOuterXMLCanonical(FCanonicalizationMethod);
      Data = StrToUTF8(Key);
      if ((Data != null ? ((Array)Data).Length : 0) > 0)
        for (var i = 0; i <= FHashFuncs.Count - 1; i++) {
          var HashFunc = FHashFuncs[i] as TElHashFunction;
          HashFunc.Update(Data, 0, (Data != null ? ((Array)Data).Length : 0));
        }
    } finally {
      ReleaseArray(ref Data);
      ReleaseString(ref Key);
    }
  }

  public void AddTimestampData(TElXMLReference Ref) {
    if (FHashFuncs == null)
      CreateHashFuncs();

    // A null reference returns only after the hash functions have been created, with the same
    // effect on Timestamp() as empty byte data.
    if (Ref == null)
      return;

    for (var i = 0; i <= FHashFuncs.Count - 1; i++) {
      Ref.ProcessData((FHashFuncs[i] as TElHashFunction), CanonicalizationMethod);
    }
  }

  /// <summary>
  /// Discards any pending hash state. When Info is null, or the imprint yields algorithm 0, no hash
  /// function is created here.
  /// </summary>
  public void StartTimestampCheck(TElClientTSPInfo Info) {
    FreeHashFuncs();

    if (Info == null)
      return;

    var Alg = ParseTimestampMessageImprint(Info, ref FSrcDigestData);
    if (Alg == 0)
      return;

    FHashFuncs = new ArrayList();
    FHashFuncs.Add(new TElHashFunction(Alg, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null));
  }

  /// <summary>
  /// Without a hash function, the result is false. Only the first function is finished, and the
  /// lengths must match before the contents are compared. The functions are then freed, so each
  /// check needs a new StartTimestampCheck.
  /// </summary>
  public bool FinishTimestampCheck() {
    byte[] ComputedDigest;
    var Result = false;

    if ((FHashFuncs == null) || (FHashFuncs.Count <= 0))
      return Result;

    ComputedDigest = (FHashFuncs[0] as TElHashFunction).Finish();

    Result = ((FSrcDigestData != null ? ((Array)FSrcDigestData).Length : 0) == (ComputedDigest != null ? ((Array)ComputedDigest).Length : 0)) &&
      (CompareContent(FSrcDigestData, ComputedDigest));

    ReleaseArray(ref ComputedDigest);
    FreeHashFuncs();
    return Result;
  }

  /// <summary>
  /// A self-contained check. It hashes only the Includes, not data fed through AddTimestampData,
  /// using the given Manager and Prov rather than FCryptoProviderManager. The hash function and
  /// both digests are released on every path.
  /// </summary>
  public override bool CheckTimestamp(TElClientTSPInfo Info, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) {
    TElHashFunction HashFunc;
    byte[] Digest, temp1;
    Digest = null;
    temp1 = null;
    Int32 Hash;
    var Result = false;

    if (Info == null)
      return Result;

    Hash = ParseTimestampMessageImprint(Info, ref Digest);
    if (Hash == 0)
      return Result;

    HashFunc = new TElHashFunction(Hash, (TElCPParameters)null, Manager, Prov);
    try {
      for (var i = 0; i <= FIncludes.Count - 1; i++)
        FIncludes[i].ProcessIncludeData(FCanonicalizationMethod, HashFunc);
      temp1 = HashFunc.Finish();
      Result = ((Digest != null ? ((Array)Digest).Length : 0) == (temp1 != null ? ((Array)temp1).Length : 0)) && CompareContent(Digest, temp1);
    } finally {
      object obj = HashFunc;
      FreeAndNil(ref obj);
      HashFunc = (TElHashFunction)obj;
      ReleaseArray(ref Digest);
      ReleaseArray(ref temp1);
    }
    return Result;
  }

  /// <summary>
  /// Needs at least one client, and either fed data or Includes. When data was fed, the Includes
  /// are not hashed at all.
  /// </summary>
  public Int32 Timestamp() {
    TElXMLEncapsulatedPKIData EncapsulatedTimestamp;
    byte[][] Digests;
    Digests = null;
    byte[] ReceivedTimestamp, Digest;
    Digest = null;
    ReceivedTimestamp = null;
    Int32 Encoding = 0, Message = 0;
    Int32 Result = 0;

    if (FTSPClients.Count == 0)
      throw (new EElXMLAdESError(726283, "No TSP Client available."));

    if ((FHashFuncs == null) && (FIncludes.Count == 0))
      throw (new EElXMLAdESError(724993, "Internal error: No data to hash specified."));

    try {
      if (FHashFuncs == null) {
        CreateHashFuncs();
        for (var i = 0; i <= FIncludes.Count - 1; i++)
          for (var j_ = 0; j_ <= FHashFuncs.Count - 1; j_++)
            FIncludes[i].ProcessIncludeData(FCanonicalizationMethod, FHashFuncs[j_] as TElHashFunction);
      }

      // Digests is indexed by client. For clients A, B, A with functions A and B, entries 0 and 2
      // share A's digest array and entry 1 gets B's.
      SetLength(ref Digests, FTSPClients.Count);
      for (var i = 0; i <= FHashFuncs.Count - 1; i++) {
        Digest = (FHashFuncs[i] as TElHashFunction).Finish();
        for (var j_ = 0; j_ <= FTSPClients.Count - 1; j_++)
          if ((FHashFuncs[i] as TElHashFunction).Algorithm == FTSPClients[j_].HashAlgorithm)
            Digests[j_] = Digest;
      }

      // Every client must have received a non-empty digest before any request is sent.
      for (var i = 0; i <= FTSPClients.Count - 1; i++)
        if (((Digests[i] != null ? ((Array)Digests[i]).Length : 0)) == 0)
          throw (new EElXMLAdESError(724993, "Internal error: There is no HashFunction corresponds to a TSPClient."));

      // Stops at the first non-zero result and returns it. Tokens from the clients before it stay
      // in FEncapsulatedTimestamps.
      for (var i = 0; i <= FTSPClients.Count - 1; i++) {
        Result = FTSPClients[i].Timestamp(Digests[i], out Message, out Encoding, out ReceivedTimestamp);
        if (Result != 0)
          break;

        EncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
        EncapsulatedTimestamp.FData = ReceivedTimestamp;
        EncapsulatedTimestamp.FEncoding = 1;
        FEncapsulatedTimestamps.Add(EncapsulatedTimestamp);
      }
    } finally {
      // Hash state is freed even on failure, so fed data must be fed again before a retry.
      FreeHashFuncs();
      ReleaseArray(ref Digests);
      ReleaseArray(ref Digest);
    }
    return Result;
  }

  /// <summary>
  /// Only for the case where TSPClients is empty and Includes exist. A null client returns 0 and
  /// adds nothing.
  /// </summary>
  public override Int32 Timestamp(TElCustomTSPClient TSPClient, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) {
    TElXMLEncapsulatedPKIData EncapsulatedTimestamp;
    TElHashFunction HashFunc;
    byte[] Digest, ReceivedTimestamp;
    Digest = null;
    ReceivedTimestamp = null;
    Int32 Encoding = 0, Message = 0;
    Int32 Result = 0;

    if (FTSPClients.Count > 0)
      throw (new EElXMLAdESError(724993, "Internal error: Cann't use this method when TSPClients specified."));

    if (FIncludes.Count == 0)
      throw (new EElXMLAdESError(724993, "Internal error: Implicit mechanism should be used."));

    SetLength(ref Digest, 0);
    if (TSPClient == null)
      return Result;
    try {
      // The digest uses the client's own algorithm, with the Manager and Prov passed in.
      HashFunc = new TElHashFunction(TSPClient.HashAlgorithm, (TElCPParameters)null, Manager, Prov);
      try {
        for (var i = 0; i <= FIncludes.Count - 1; i++)
          FIncludes[i].ProcessIncludeData(FCanonicalizationMethod, HashFunc);
        Digest = HashFunc.Finish();
      } finally {
        object obj = HashFunc;
        FreeAndNil(ref obj);
        HashFunc = (TElHashFunction)obj;
      }

      Result = TSPClient.Timestamp(Digest, out Message, out Encoding, out ReceivedTimestamp);
      // A token is stored only when the client reports 0.
      if (Result == 0) {
        EncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
        EncapsulatedTimestamp.FData = ReceivedTimestamp;
        EncapsulatedTimestamp.FEncoding = 1;
        FEncapsulatedTimestamps.Add(EncapsulatedTimestamp);
      }
    } finally {
      ReleaseArray(ref Digest);
      ReleaseArray(ref ReceivedTimestamp);
    }
    return Result;
  }

  public Int32 TimestampInfoCount {
    get {
      return GetTimestampInfoCount();
    }
  }

  public TElCustomTSPClientList TSPClients {
    get {
      return FTSPClients;
    }
  }

  public TElCustomCryptoProviderManager CryptoProviderManager {
    get {
      return FCryptoProviderManager;
    }
    set {
      FCryptoProviderManager = value;
    }
  }

  public string ID {
    get {
      return FID;
    }
    set {
      FID = value;
    }
  }

  /// <summary>
  /// Affects how AddTimestampData(Node) serializes nodes, how Includes are processed, and the saved
  /// CanonicalizationMethod element, so set it before feeding data.
  /// </summary>
  public Int16 CanonicalizationMethod {
    get {
      return FCanonicalizationMethod;
    }
    set {
      FCanonicalizationMethod = value;
    }
  }

  public TElXMLEncapsulatedPKIDataList EncapsulatedTimestamps {
    get {
      return FEncapsulatedTimestamps;
    }
  }

  public TElXMLAnyTypeList XMLTimestamps {
    get {
      return FXMLTimestamps;
    }
  }

  public TElXMLIncludeList Includes {
    get {
      return FIncludes;
    }
  }

  public class MetaClass : TElXMLCustomTimestamp.MetaClass {
    internal static readonly TElXMLGenericTimestamp.MetaClass fInstance = new TElXMLGenericTimestamp.MetaClass();

    public MetaClass() {}

    public object @new(short AVersion) { return new TElXMLGenericTimestamp(AVersion); }
    public object @new(short AVersion, string AName) { return new TElXMLGenericTimestamp(AVersion, AName); }
    public override object @new(short AVersion, string AName, bool SupportedV141) { return new TElXMLGenericTimestamp(AVersion, AName, SupportedV141); }

    public static MetaClass Instance { get { return fInstance; } }
    public override System.Type ActualType { get { return typeof(TElXMLGenericTimestamp); } }
  }

  public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLGenericTimestamp.MetaClass.fInstance; }
}
