/*
 * Holds what an identity provider knows about one SAML service provider: entity ID, lists of
 * assertion consumer, single logout and artifact resolution endpoints, certificates and accepted
 * name ID formats. Settings come either from code, through properties and the Add/Remove methods,
 * or from metadata. LoadMetadata reads a file or downloads over HTTP(S), parses it and hands off
 * to ConfigureFromMetadata, which copies the first SP SSO descriptor into the fields; when the
 * root holds several entities it asks ChooseEntityDescriptor. Lookups scan the endpoint lists in
 * order and return the first match or null. A small per-session data holder and an authentication
 * source base class, whose members all throw until overridden, complete the file.
 */
namespace SBSAMLIdentityProvider
{
using System;
using System.IO;
using SBUtils;
using SBTypes;
using SBStrUtils;
using SBStringList;
using SBX509;
using SBHashFunction;
using SBCustomCertStorage;
using SBHTTPSClient;
using SBXMLSAMLCommon;
using SBXMLSAMLCore;
using SBXMLSAMLMetadata;
using SBXMLSAMLBind;

/* TElSAMLServiceProviderInfo type */
[PopulateAsyncMethods(true)]
public class TElSAMLServiceProviderInfo : TSBDisposableBase
{
  /// <summary>
  /// Raised in LoadMetadata with the newly created HTTPS client before the download starts, so a
  /// handler can configure that client.
  /// </summary>
  protected TSBSAMLBeforeHTTPSClientUseEvent FOnBeforeHTTPSClientUse;

  /// <summary>
  /// Needed only when the metadata root is a group of entities; without a handler
  /// ConfigureFromMetadata throws.
  /// </summary>
  protected TSBSAMLChooseMetadataDescriptorEvent FOnChooseMetadataSPDescriptor;

  protected string FEntityID = SBStrUtils.__Global.EmptyString;
  /// <summary>
  /// The endpoint lists hold TElSAMLEndpoint objects; ConfigureFromMetadata clears and refills
  /// them, while the Add methods append the caller's object as is.
  /// </summary>
  protected System.Collections.ArrayList FAssertionConsumerServices = new System.Collections.ArrayList();
  protected System.Collections.ArrayList FSingleLogoutServices = new System.Collections.ArrayList();
  protected System.Collections.ArrayList FArtifactResolutionServices = new System.Collections.ArrayList();
  /// <summary>
  /// Name ID formats in metadata order; ChooseNameIDFormat uses entry 0.
  /// </summary>
  protected TElStringList FIDPNameIDFormats = new TElStringList();
  /// <summary>
  /// The certificate fields hold copies made by the setters, and Destroy frees them.
  /// </summary>
  protected TElX509Certificate FSigningCertificate;
  protected TElX509Certificate FEncryptionCertificate;
  protected TElX509Certificate FMetaSigningCertificate;

  protected TElSAMLMetadata FMetadata;
  /// <summary>
  /// Empty means GetSourceID derives the value from the entity ID.
  /// </summary>
  protected byte[] FSourceID = SBUtils.__Global.EmptyArray();
  protected string FSPNameQualifier = SBStrUtils.__Global.EmptyString;

  /// <summary>
  /// Generated once per instance; GetUniqueID falls back to it when no other identifier is set.
  /// </summary>
  protected string FID = SBXMLSAMLCore.__Global.GenerateID();

  /// <summary>
  /// Out-of-range indexes return null instead of throwing; the indexer and the get_ methods pass
  /// that null on.
  /// </summary>
  protected TElSAMLEndpoint GetAssertionConsumerService(int Index)
  {
    if ((Index >= 0) && (Index < FAssertionConsumerServices.Count))
      return FAssertionConsumerServices[Index] as TElSAMLEndpoint;
    else
      return null;
  }

  protected TElSAMLEndpoint GetSingleLogoutService(int Index)
  {
    if ((Index >= 0) && (Index < FSingleLogoutServices.Count))
      return FSingleLogoutServices[Index] as TElSAMLEndpoint;
    else
      return null;
  }

  protected TElSAMLEndpoint GetArtifactResolutionService(int Index)
  {
    if ((Index >= 0) && (Index < FArtifactResolutionServices.Count))
      return FArtifactResolutionServices[Index] as TElSAMLEndpoint;
    else
      return null;
  }

  protected int GetAssertionConsumerServiceCount()
  {
    return FAssertionConsumerServices.Count;
  }

  protected int GetSingleLogoutServiceCount()
  {
    return FSingleLogoutServices.Count;
  }

  protected int GetArtifactResolutionServiceCount()
  {
    return FArtifactResolutionServices.Count;
  }

  /// <summary>
  /// Frees the previous copy, then clones the given certificate into a new object, so the field
  /// never refers to the caller's instance; null just clears the field.
  /// </summary>
  protected void SetSigningCertificate(TElX509Certificate Cert)
  {
    if (FSigningCertificate != null)
    {
      // FreeAndNil takes an object by ref, so the field is boxed into a temporary, freed, and the
      // nulled temporary cast back into the field.
      System.Object __temp0 = FSigningCertificate;
      SBUtils.__Global.FreeAndNil(ref __temp0);
      FSigningCertificate = (TElX509Certificate) __temp0;
    }
    if (Cert != null)
    {
      FSigningCertificate = new TElX509Certificate();
      Cert.Clone(FSigningCertificate, true);
    }
    else
      FSigningCertificate = null;
  }

  /// <summary>
  /// Same free-then-clone rule as SetSigningCertificate.
  /// </summary>
  protected void SetEncryptionCertificate(TElX509Certificate Cert)
  {
    if (FEncryptionCertificate != null)
    {
      System.Object __temp1 = FEncryptionCertificate;
      SBUtils.__Global.FreeAndNil(ref __temp1);
      FEncryptionCertificate = (TElX509Certificate) __temp1;
    }
    if (Cert != null)
    {
      FEncryptionCertificate = new TElX509Certificate();
      Cert.Clone(FEncryptionCertificate, true);
    }
    else
      FEncryptionCertificate = null;
  }

  /// <summary>
  /// Same rule; LoadMetadata sets up a signature handler only while this field is non-null.
  /// </summary>
  protected void SetMetaSigningCertificate(TElX509Certificate Cert)
  {
    if (FMetaSigningCertificate != null)
    {
      System.Object __temp2 = FMetaSigningCertificate;
      SBUtils.__Global.FreeAndNil(ref __temp2);
      FMetaSigningCertificate = (TElX509Certificate) __temp2;
    }
    if (Cert != null)
    {
      FMetaSigningCertificate = new TElX509Certificate();
      Cert.Clone(FMetaSigningCertificate, true);
    }
    else
      FMetaSigningCertificate = null;
  }

  /// <summary>
  /// Returns the set value, or else a hash of the UTF-8 bytes of FEntityID. The derived value is
  /// not stored, so it is recomputed on each call and follows later EntityID changes.
  /// </summary>
  protected byte[] GetSourceID()
  {
    if ((FSourceID == null ? 0 : FSourceID.Length) == 0)
    {
      byte[] EntityIDBytes = SBStrUtils.__Global.StrToUTF8(FEntityID);
      byte[] Result = SBHashFunction.TElHashFunction.Hash(28929, EntityIDBytes, 0, EntityIDBytes == null ? 0 : EntityIDBytes.Length);
      SBUtils.__Global.ReleaseArray(ref EntityIDBytes);
      return Result;
    }
    else
      return FSourceID;
  }

  /// <summary>
  /// Stores a copy made by SBCopy; setting an empty array brings back the derived value.
  /// </summary>
  protected void SetSourceID(byte[] Value)
  {
    FSourceID = SBStrUtils.__Global.SBCopy(Value);
  }

  /// <summary>
  /// Takes the entity descriptor, finds its first SP SSO descriptor, rejects it if expired, then
  /// overwrites the entity ID, certificates, endpoint lists and name ID formats from it.
  /// </summary>
  protected void ConfigureFromMetadata()
  {
    int J;
    int l;
    TElSAMLEntityDescriptorElement Eit = null;
    
    // -1 marks that no SP SSO descriptor has been found yet.
    l = -1;
    
    if (FMetadata.RootElement is TElSAMLEntityDescriptorElement)
      Eit = FMetadata.RootElement as TElSAMLEntityDescriptorElement;
    else
    if (FMetadata.RootElement is TElSAMLEntitiesDescriptorElement)
    {
  /* event hander */
      if (FOnChooseMetadataSPDescriptor == null)
        throw new EElSAMLError("Multiple descriptors are stored in metadata file. Please assign OnChooseMetadataIDPDescriptor event handler to choose the one to use.");
      // Res stays null unless a handler marks some entity as chosen, which leads to the throw
      // below.
      ChooseEntityDescriptor(this, FMetadata.RootElement as TElSAMLEntitiesDescriptorElement, ref Eit);
      if (Eit == null)
        throw new EElSAMLError("Multiple descriptors are stored in metadata file. Please assign OnChooseMetadataIDPDescriptor event handler to choose the one to use.");
    }
    else
      throw new EElSAMLError("Metadata is incomplete");
    
    TElSAMLSPSSODescriptorElement SSOIt;
    TElSAMLKeyDescriptorElement KDit;
    TElMemoryCertStorage CertStor;
    TElSAMLAssertionConsumerServiceElement ACSit;
    TElSAMLSingleLogoutServiceElement SLOit;
    TElSAMLArtifactResolutionServiceElement ARSit;
    TElSAMLEndpoint TmpEP;
    System.Object DescrIt;
  
    // Only the first SP SSO descriptor is used; any later ones are ignored.
    for (J = 0; J <= Eit.Descriptors.Count - 1; J++)
    {
      DescrIt = Eit.Descriptors[J];
      if (DescrIt is TElSAMLSPSSODescriptorElement)
      {
        l = J;
        break;
      }
    }
    
    if (l == -1)
      throw new EElSAMLError("Metadata is incomplete");
    SSOIt = Eit.Descriptors[l] as TElSAMLSPSSODescriptorElement;
    
    // An empty ValidUntil means no expiry. Otherwise a descriptor whose ValidUntil has passed is
    // rejected before any field has been changed.
    if ((!SBUtils.__Global.DateTimeEquals(SSOIt.ValidUntil, SBUtils.__Global.EmptyDateTime())) && (SBUtils.__Global.DateTimeAfter(SBXMLSAMLCore.__Global.CurrentDateTime(), SSOIt.ValidUntil)))
      throw new EElSAMLError("Matadata expired");
    
    FEntityID = Eit.EntityID;
  
    // Each key descriptor must yield at least one certificate, and only the first is used. Later
    // descriptors overwrite earlier ones: a signing descriptor followed by one with no use leaves
    // both fields holding the second one's certificate. Fields are not cleared first, so a
    // descriptor set without signing keys keeps the old signing certificate.
    for (J = 0; J <= SSOIt.KeyDescriptors.Count - 1; J++)
    {
      KDit = SSOIt.KeyDescriptors[J] as TElSAMLKeyDescriptorElement;
      // Fresh storage per descriptor, freed in finally even when the descriptor is rejected; the
      // setters clone, so the stored certificates outlive the storage.
      CertStor = new TElMemoryCertStorage();
      try
      {
        KDit.KeyInfo.ExtractAllCertificates(CertStor);
        if (CertStor.Count == 0)
          throw new EElSAMLError("Metadata: wrong KeyDescriptor element");
        
        if (KDit.Use == TSBSAMLKeyUse.skuEncryption)
        {
          SetEncryptionCertificate(CertStor.get_Certificates(0));
        }
        else
        if (KDit.Use == TSBSAMLKeyUse.skuSigning)
        {
          SetSigningCertificate(CertStor.get_Certificates(0));
        }
        else
        if (KDit.Use == TSBSAMLKeyUse.skuNone)
        {
          SetEncryptionCertificate(CertStor.get_Certificates(0));
          SetSigningCertificate(CertStor.get_Certificates(0));
        }
        else
          throw new EElSAMLError("Metadata: wrong KeyDescriptor element");
      }
      finally
      {
        System.Object __tempStor = CertStor;
        SBUtils.__Global.FreeAndNil(ref __tempStor);
        CertStor = (TElMemoryCertStorage) __tempStor;
      }
    }

    // Rebuilt from scratch; single logout endpoints take only binding and location.
    FSingleLogoutServices.Clear();
    for (J = 0; J <= SSOIt.SingleLogoutServices.Count - 1; J++)
    {
      SLOit = SSOIt.SingleLogoutServices[J] as TElSAMLSingleLogoutServiceElement;
      TmpEP = new TElSAMLEndpoint();
      // The binding URI string becomes the numeric code that the Find…EP(short) methods compare.
      TmpEP.Binding = SBXMLSAMLBind.TElSAMLBinding.StrToBinding(SLOit.Binding);
      TmpEP.Location = SLOit.Location;
      FSingleLogoutServices.Add(TmpEP);
    }

    FAssertionConsumerServices.Clear();
    for (J = 0; J <= SSOIt.AssertionConsumerServices.Count - 1; J++)
    {
      ACSit = SSOIt.AssertionConsumerServices[J] as TElSAMLAssertionConsumerServiceElement;
      TmpEP = new TElSAMLEndpoint();
      TmpEP.Binding = SBXMLSAMLBind.TElSAMLBinding.StrToBinding(ACSit.Binding);
      TmpEP.Location = ACSit.Location;
      // Keeping the metadata index and default flag is what FindAssertionConsumerServiceEP(int)
      // and FindDefaultAssertionConsumerServiceEP look at.
      TmpEP._Index = ACSit._Index;
      TmpEP.IsDefault = ACSit.IsDefault;
      FAssertionConsumerServices.Add(TmpEP);
    }

    FArtifactResolutionServices.Clear();
    for (J = 0; J <= SSOIt.ArtifactResolutionServices.Count - 1; J++)
    {
      // Artifact resolution endpoints keep the default flag but no index.
      ARSit = SSOIt.ArtifactResolutionServices[J] as TElSAMLArtifactResolutionServiceElement;
      TmpEP = new TElSAMLEndpoint();
      TmpEP.Binding = SBXMLSAMLBind.TElSAMLBinding.StrToBinding(ARSit.Binding);
      TmpEP.Location = ARSit.Location;
      TmpEP.IsDefault = ARSit.IsDefault;
      FArtifactResolutionServices.Add(TmpEP);
    }

    // Replaces the old formats rather than merging with them.
    FIDPNameIDFormats.Clear();
    for (J = 0; J <= SSOIt.NameIDFormats.Count - 1; J++)
      FIDPNameIDFormats.Add(SSOIt.NameIDFormats.get_Strings(J));
  }

  public TElSAMLServiceProviderInfo() : base()
  {
  }

  /// <summary>
  /// Releases the strings, passes each endpoint list to FreeList, then frees the lists, the
  /// metadata and the three certificate copies before the base Destroy.
  /// </summary>
  public override void Destroy()
  {
    SBUtils.__Global.ReleaseString(ref FEntityID);
    SBUtils.__Global.ReleaseString(ref FSPNameQualifier);
    SBUtils.__Global.ReleaseString(ref FID);
    SBUtils.__Global.ReleaseArray(ref FSourceID);

    SBXMLSAMLCore.__Global.FreeList(FAssertionConsumerServices);
    SBXMLSAMLCore.__Global.FreeList(FSingleLogoutServices);
    SBXMLSAMLCore.__Global.FreeList(FArtifactResolutionServices);
    {System.Object __temp3 = FAssertionConsumerServices; SBUtils.__Global.FreeAndNil(ref __temp3); FAssertionConsumerServices = (System.Collections.ArrayList) __temp3;}
    {System.Object __temp4 = FSingleLogoutServices; SBUtils.__Global.FreeAndNil(ref __temp4); FSingleLogoutServices = (System.Collections.ArrayList) __temp4;}
    {System.Object __temp5 = FIDPNameIDFormats; SBUtils.__Global.FreeAndNil(ref __temp5); FIDPNameIDFormats = (TElStringList) __temp5;}
    {System.Object __temp6 = FArtifactResolutionServices; SBUtils.__Global.FreeAndNil(ref __temp6); FArtifactResolutionServices = (System.Collections.ArrayList) __temp6;}

    {System.Object __temp7 = FMetadata; SBUtils.__Global.FreeAndNil(ref __temp7); FMetadata = (TElSAMLMetadata) __temp7;}

    {System.Object __temp8 = FSigningCertificate; SBUtils.__Global.FreeAndNil(ref __temp8); FSigningCertificate = (TElX509Certificate) __temp8;}
    {System.Object __temp9 = FEncryptionCertificate; SBUtils.__Global.FreeAndNil(ref __temp9); FEncryptionCertificate = (TElX509Certificate) __temp9;}
    {System.Object __temp10 = FMetaSigningCertificate; SBUtils.__Global.FreeAndNil(ref __temp10); FMetaSigningCertificate = (TElX509Certificate) __temp10;}

    base.Destroy();
    
  }

  /// <summary>
  /// Builds a service provider whose entity ID and single ACS endpoint location are the same URL
  /// formed from Domain under a fixed host, with binding code 16 and a fixed SPNameQualifier.
  /// Domain is inserted into the URL as given.
  /// </summary>
  public static TElSAMLServiceProviderInfo CreateForGoogleAppEngine(string Domain)
  {
    
    TElSAMLEndpoint EP = new TElSAMLEndpoint();
    EP.Binding = 16;
    EP.Location = "https://www.google.com/a/"+Domain+"/acs";
  
    TElSAMLServiceProviderInfo Result = new TElSAMLServiceProviderInfo();
    Result.EntityID = "https://www.google.com/a/"+Domain+"/acs";
    Result.SPNameQualifier = "google.com";
    Result.AddAssertionConsumerService(EP);

    return Result;
    
  }

  /// <summary>
  /// Stores the caller's endpoint object itself, not a copy, and returns its list position (0 for
  /// the first one). Destroy later passes it to FreeList with the rest.
  /// </summary>
  public int AddAssertionConsumerService(TElSAMLEndpoint Endpoint)
  {
    
    return FAssertionConsumerServices.Add(Endpoint);
    
  }

  public int AddSingleLogoutService(TElSAMLEndpoint Endpoint)
  {
    
    return FSingleLogoutServices.Add(Endpoint);
    
  }

  public int AddArtifactResolutionService(TElSAMLEndpoint Endpoint)
  {
    
    return FArtifactResolutionServices.Add(Endpoint);
    
  }

  /// <summary>
  /// Out-of-range indexes are ignored. RemoveAt only drops the reference and does not free the
  /// endpoint.
  /// </summary>
  public void RemoveAssertionConsumerService(int Index)
  {
    
    if ((Index >= 0) && (Index < FAssertionConsumerServices.Count))
      FAssertionConsumerServices.RemoveAt(Index);
    
  }

  public void RemoveSingleLogoutService(int Index)
  {
    
    if ((Index >= 0) && (Index < FSingleLogoutServices.Count))
      FSingleLogoutServices.RemoveAt(Index);
    
  }

  public void RemoveArtifactResolutionService(int Index)
  {
    
    if ((Index >= 0) && (Index < FArtifactResolutionServices.Count))
      FArtifactResolutionServices.RemoveAt(Index);
    
  }

  /// <summary>
  /// Returns the first endpoint flagged IsDefault, or null if none is flagged; it does not fall
  /// back to the first entry.
  /// </summary>
  public TElSAMLEndpoint FindDefaultAssertionConsumerServiceEP()
  {
    int i;
    TElSAMLEndpoint Result = null;
    
    for (i = 0; i <= FAssertionConsumerServices.Count - 1; i++)
      if ((FAssertionConsumerServices[i] as TElSAMLEndpoint).IsDefault)
      {
        Result = FAssertionConsumerServices[i] as TElSAMLEndpoint;
        return Result;
      }

    return Result;
    
  }

  /// <summary>
  /// Binding is short: a plain int argument such as 16 binds to the int overload below, which
  /// matches _Index instead, so binding lookups need a short.
  /// </summary>
  public TElSAMLEndpoint FindAssertionConsumerServiceEP(short Binding)
  {
    int i;
    TElSAMLEndpoint Result = null;
    
    for (i = 0; i <= FAssertionConsumerServices.Count - 1; i++)
      if ((FAssertionConsumerServices[i] as TElSAMLEndpoint).Binding == Binding)
      {
        Result = FAssertionConsumerServices[i] as TElSAMLEndpoint;
        return Result;
      }

    return Result;
    
  }

  /// <summary>
  /// Returns a new list of every endpoint whose Location matches by StringEquals; it is empty when
  /// none match and holds the same endpoint objects as this instance.
  /// </summary>
  public System.Collections.ArrayList FindAssertionConsumerServiceEP(string Location)
  {
    System.Collections.ArrayList Result = new System.Collections.ArrayList();
    
    for (int i = 0; i <= FAssertionConsumerServices.Count - 1; i++)
      if (SBStrUtils.__Global.StringEquals((FAssertionConsumerServices[i] as TElSAMLEndpoint).Location, Location))
      {
        Result.Add(FAssertionConsumerServices[i]);
      }

    return Result;
    
  }

  /// <summary>
  /// Matches the metadata index, not the list position. With positions 0 and 1 holding _Index 1 and
  /// 0, an argument of 0 returns the endpoint at position 1.
  /// </summary>
  public TElSAMLEndpoint FindAssertionConsumerServiceEP(int Idx)
  {
    int i;
    TElSAMLEndpoint Result = null;
    
    for (i = 0; i <= FAssertionConsumerServices.Count - 1; i++)
      if ((FAssertionConsumerServices[i] as TElSAMLEndpoint)._Index == Idx)
      {
        Result = FAssertionConsumerServices[i] as TElSAMLEndpoint;
        return Result;
      }

    return Result;
    
  }

  /// <summary>
  /// First endpoint with that binding code, or null.
  /// </summary>
  public TElSAMLEndpoint FindSingleLogoutServiceEP(short Binding)
  {
    int i;
    TElSAMLEndpoint Result = null;
    
    for (i = 0; i <= FSingleLogoutServices.Count - 1; i++)
      if ((FSingleLogoutServices[i] as TElSAMLEndpoint).Binding == Binding)
      {
        Result = FSingleLogoutServices[i] as TElSAMLEndpoint;
        return Result;
      }

    return Result;
    
  }

  public TElSAMLEndpoint FindArtifactResolutionServiceEP(short Binding)
  {
    int i;
    TElSAMLEndpoint Result = null;
    
    for (i = 0; i <= FArtifactResolutionServices.Count - 1; i++)
      if ((FArtifactResolutionServices[i] as TElSAMLEndpoint).Binding == Binding)
      {
        Result = FArtifactResolutionServices[i] as TElSAMLEndpoint;
        return Result;
      }

    return Result;
    
  }

  /// <summary>
  /// Empty string when no metadata formats were loaded or the list was emptied.
  /// </summary>
  public string ChooseNameIDFormat()
  {
    
    if (FIDPNameIDFormats.Count > 0)
      return FIDPNameIDFormats.get_Strings(0);
    else
      return SBStrUtils.__Global.EmptyString;
    
  }

  public void LoadMetadata(string URI)
  {
    string lURI;
    
    TElHTTPSClient Client;
    Stream MS;
    int Code;
    bool Done;
  
    lURI = SBStrUtils.__Global.StringToLower(URI);
    Done = SBStrUtils.__Global.StringStartsWith(lURI, "http://");
    if (!(Done))
      Done = SBStrUtils.__Global.StringStartsWith(lURI, "https://");
    
    if (Done)
    {
      Client = new TElHTTPSClient();
      try
      {
        if (FOnBeforeHTTPSClientUse != null)
          FOnBeforeHTTPSClientUse(this, Client);
        // The download is buffered in memory, so the client can be freed in finally while the
        // stream lives on for parsing.
        MS = new MemoryStream();
        Client.OutputStream = MS;
        // Any status other than 200 throws with the code in the message.
        Code = Client.Get(URI);
        if (Code != 200)
          throw new EElSAMLError("Failed to download metadata: "+SBStrUtils.__Global.IntToStr(Code));
      }
      finally
      {
        System.Object __tempClient = Client;
        SBUtils.__Global.FreeAndNil(ref __tempClient);
        Client = (TElHTTPSClient) __tempClient;
      }
    }
    else
      MS = new System.IO.FileStream(URI, FileMode.Open, FileAccess.Read, FileShare.Read);
    
    SBUtils.__Global.ReleaseString(ref lURI);
    // Rewinds because the client has just written to the memory stream; a newly opened file is
    // already at 0.
    MS.Position = 0;
    FMetadata = new TElSAMLMetadata(true);
    try
    {
      // Without a metadata signing certificate no signature handler is set on the metadata here.
      if (FMetaSigningCertificate != null)
      {
        FMetadata.Handler = new TElSAMLSignatureHandler();
        (FMetadata.Handler as TElSAMLSignatureHandler).Certificate = FMetaSigningCertificate;
      }
      FMetadata.LoadFromStream(MS);
      ConfigureFromMetadata();
    }
    catch(Exception)
    {
      {System.Object __temp11 = FMetadata; SBUtils.__Global.FreeAndNil(ref __temp11); FMetadata = (TElSAMLMetadata) __temp11;}
      // On failure the metadata object is freed and the exception is rethrown, but settings
      // already applied by ConfigureFromMetadata stay in place. The stream is closed on this
      // path and on success.
      throw;
    }
    finally
    {
      MS.Close();
    }
  }

  /// <summary>
  /// Precedence is entity ID, then SPNameQualifier, then FID. For example, an empty entity ID with
  /// SPNameQualifier "x" returns "x"; if both are empty, FID is returned.
  /// </summary>
  public string GetUniqueID()
  {
    
    if ((FEntityID != null ? FEntityID.Length : 0) > 0)
      return FEntityID;
    else
    if ((FSPNameQualifier != null ? FSPNameQualifier.Length : 0) > 0)
      return FSPNameQualifier;
    else
      return FID;
    
  }

  public string EntityID
  {
    get
    {
      return FEntityID;
    }
    set
    {
      FEntityID = value;
    }
  }

  public string SPNameQualifier
  {
    get
    {
      return FSPNameQualifier;
    }
    set
    {
      FSPNameQualifier = value;
    }
  }

  /// <summary>
  /// Returns the live list, so changes through it change what ChooseNameIDFormat returns.
  /// </summary>
  public TElStringList IDPNameIDFormats
  {
    get
    {
      return FIDPNameIDFormats;
    }
  }

  /// <summary>
  /// Exposed under the name AssertionConsumerServices; an out-of-range index yields null.
  /// </summary>
  [System.Runtime.CompilerServices.IndexerName("AssertionConsumerServices")]
  public TElSAMLEndpoint this[int Index]
  {
    get
    {
      return GetAssertionConsumerService(Index);
    }
  }

  public TElSAMLEndpoint get_SingleLogoutServices(int Index)
  {
    return GetSingleLogoutService(Index);
  }

  public TElSAMLEndpoint get_ArtifactResolutionServices(int Index)
  {
    return GetArtifactResolutionService(Index);
  }

  public int AssertionConsumerServiceCount
  {
    get
    {
      return GetAssertionConsumerServiceCount();
    }
  }

  public int SingleLogoutServiceCount
  {
    get
    {
      return GetSingleLogoutServiceCount();
    }
  }

  public int ArtifactResolutionServiceCount
  {
    get
    {
      return GetArtifactResolutionServiceCount();
    }
  }

  /// <summary>
  /// The getter returns the internal copy, which the next set or Destroy frees.
  /// </summary>
  public TElX509Certificate SigningCertificate
  {
    get
    {
      return FSigningCertificate;
    }
    set
    {
      SetSigningCertificate(value);
    }
  }

  public TElX509Certificate EncryptionCertificate
  {
    get
    {
      return FEncryptionCertificate;
    }
    set
    {
      SetEncryptionCertificate(value);
    }
  }

  public TElX509Certificate MetaSigningCertificate
  {
    get
    {
      return FMetaSigningCertificate;
    }
    set
    {
      SetMetaSigningCertificate(value);
    }
  }

  /// <summary>
  /// Reading may return a value derived from EntityID rather than a stored one.
  /// </summary>
  public byte[] SourceID
  {
    get
    {
      return GetSourceID();
    }
    set
    {
      SetSourceID(value);
    }
  }

  /// <summary>
  /// Delegate.Combine allows several handlers; each receives the same client before the download.
  /// </summary>
  public event TSBSAMLBeforeHTTPSClientUseEvent OnBeforeHTTPSClientUse
  {
    add
    {
      FOnBeforeHTTPSClientUse = Delegate.Combine(FOnBeforeHTTPSClientUse, value) as TSBSAMLBeforeHTTPSClientUseEvent;
    }
    remove
    {
      FOnBeforeHTTPSClientUse = Delegate.Remove(FOnBeforeHTTPSClientUse, value) as TSBSAMLBeforeHTTPSClientUseEvent;
    }
  }

  /// <summary>
  /// Combined handlers all run for each candidate entity, sharing the same ref Done flag.
  /// </summary>
  public event TSBSAMLChooseMetadataDescriptorEvent OnChooseMetadataSPDescriptor
  {
    add
    {
      FOnChooseMetadataSPDescriptor = Delegate.Combine(FOnChooseMetadataSPDescriptor, value) as TSBSAMLChooseMetadataDescriptorEvent;
    }
    remove
    {
      FOnChooseMetadataSPDescriptor = Delegate.Remove(FOnChooseMetadataSPDescriptor, value) as TSBSAMLChooseMetadataDescriptorEvent;
    }
  }

  /// <summary>
  /// Walks the group depth-first. The handler is asked about each entity descriptor in order, and
  /// the first one it marks Done becomes Res. Nested groups are walked with the same Res, and any
  /// other element type throws "Metadata is incomplete".
  /// </summary>
  private void ChooseEntityDescriptor(Object Sender, TElSAMLEntitiesDescriptorElement Root, ref TElSAMLEntityDescriptorElement Res)
  {
    bool Done;
    int I;
    
    // Set false once per call; the handler turns it true through its ref parameter.
    Done = false;
    for (I = 0; I <= Root.Entities.Count - 1; I++)
    {
      if (Root.Entities[I] is TElSAMLEntityDescriptorElement)
      {
        FOnChooseMetadataSPDescriptor(Sender, Root.Entities[I] as TElSAMLEntityDescriptorElement, ref Done);
        if (Done)
        {
          Res = Root.Entities[I] as TElSAMLEntityDescriptorElement;
          return;
        }
      }
      else
      if (Root.Entities[I] is TElSAMLEntitiesDescriptorElement)
        ChooseEntityDescriptor(Sender, Root.Entities[I] as TElSAMLEntitiesDescriptorElement, ref Res);
      else
        throw new EElSAMLError("Metadata is incomplete");
    }
  }

}

/* TElSAMLSPData type */
public class TElSAMLSPData : TSBDisposableBase
{
  /// <summary>
  /// Holds the session index for one service provider session; empty until set.
  /// </summary>
  private string FSessionIndex = SBStrUtils.__Global.EmptyString;

  public TElSAMLSPData() : base()
  {
  }

  public override void Destroy()
  {
    // Releases the string before the base class cleanup.
    SBUtils.__Global.ReleaseString(ref FSessionIndex);

    base.Destroy();
    
  }

  public string SessionIndex
  {
    get
    {
      return FSessionIndex;
    }
    set
    {
      FSessionIndex = value;
    }
  }

}

/* TElSAMLIDPCustomAuthSource type */
[PopulateAsyncMethods(true)]
public class TElSAMLIDPCustomAuthSource : TSBDisposableBase
{
  /// <summary>
  /// Every virtual member of this authentication source base throws EElSAMLError "Not implemented",
  /// so a usable source must override each member that gets called.
  /// </summary>
  public virtual void Add(string ID, string AuthToken)
  {
    throw new EElSAMLError("Not implemented");
  }

  public virtual void Remove(string ID)
  {
    throw new EElSAMLError("Not implemented");
  }

  /// <summary>
  /// Unless overridden, this throws rather than returning false.
  /// </summary>
  public virtual bool Check(string ID, string AuthToken)
  {
    throw new EElSAMLError("Not implemented");
  }

  public virtual string[] GetSupportedIdentifierTypes()
  {
    throw new EElSAMLError("Not implemented");
  }

  public virtual string GetIdentifier(string ID, string Format)
  {
    throw new EElSAMLError("Not implemented");
  }

  public virtual void SetIdentifier(string ID, string Format, string Value)
  {
    throw new EElSAMLError("Not implemented");
  }

  /// <summary>
  /// Unless overridden, this throws rather than returning the given attribute or null.
  /// </summary>
  public virtual TElSAMLAttributeElement GetAttribute(string ID, string Format, TElSAMLAttributeElement Attribute)
  {
    throw new EElSAMLError("Not implemented");
  }

  public virtual bool SetAttribute(string ID, string Format, TElSAMLAttributeElement Attribute)
  {
    throw new EElSAMLError("Not implemented");
  }

}

}
