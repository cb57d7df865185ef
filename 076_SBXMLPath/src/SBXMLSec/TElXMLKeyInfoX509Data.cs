/*
 * Models the XML-DSig X509Data key-info block: certificates, issuer/serial pairs, subject names,
 * subject key identifiers and a CRL. LoadFromXML fills three lists, a single certificate or a
 * certificate storage, and the CRL bytes from the child elements, setting one bit of
 * IncludeDataParams for each kind it finds. SaveToXML writes only the kinds whose bit is set,
 * taking issuer serials, subject names and SKIs from the lists. Update rebuilds those lists from
 * the held certificates. Without Update, a certificate assigned through the property produces no
 * issuer serial or subject name on save, because the lists stay empty. Dispose always releases the
 * lists, but frees the certificate objects only when OwnResources is set.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBXMLCore;
using System.Collections;
using SBRDN;
using SBX509;
using SBUtils;
using SBXMLDefs;
using SBCryptoProv;
using SBCustomCertStorage;
namespace SBXMLSec
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public  class TElXMLKeyInfoX509Data : TElXMLKeyInfoAsymmetricData
  {
    protected internal TElX509Certificate FCertificate;
    protected internal TElCustomCertStorage FCertStorage;
    /// <summary>
    /// Bit flags: 1 = issuer serials, 2 = SKIs, 4 = subject names, 8 = certificates, 16 = CRL. The
    /// constructors set 13 (1|4|8), so by default SKIs and the CRL are not written.
    /// </summary>
    protected internal short FIncludeDataParams;
    protected internal bool FIncludeKeyValue;

    /// <summary>
    /// Holds TElXMLIssuerSerial objects, filled by LoadFromXML or Update.
    /// </summary>
    protected internal System.Collections.ArrayList FIssuerSerials;

    /// <summary>
    /// Holds TElRelativeDistinguishedName objects for the X509SubjectName entries.
    /// </summary>
    protected internal System.Collections.ArrayList FSubjectRDNs;

    /// <summary>
    /// Holds raw byte[] key identifiers.
    /// </summary>
    protected internal System.Collections.ArrayList FSKIs;

    protected internal byte[] FCRLData;
    protected internal bool FHexSerialNumber;

    /// <summary>
    /// Wraps the library FreeAndNil, which takes an object by ref, so that typed fields and locals
    /// can be passed to it.
    /// </summary>
    private static void FreeAndNil<T>(ref T Value) where T : class
    {
      object Obj = Value;
      SBUtils.__Global.FreeAndNil(ref Obj);
      Value = Obj as T;
    }

    /// <summary>
    /// Empties only the three lists; Certificate, CertStorage and the CRL bytes are left unchanged.
    /// </summary>
    protected internal void Clear()
    {
      FIssuerSerials.Clear();
      FSubjectRDNs.Clear();
      FSKIs.Clear();
    }

    protected internal int GetIssuerSerialCount()
    {
      int Result = 0;
      Result = FIssuerSerials.Count;
      return Result;
    }

    protected internal int GetSubjectRDNCount()
    {
      int Result = 0;
      Result = FSubjectRDNs.Count;
      return Result;
    }

    protected internal int GetSKICount()
    {
      int Result = 0;
      Result = FSKIs.Count;
      return Result;
    }

    protected internal override void LoadFromXML(TElXMLDOMNode Element)
    {
      TElRelativeDistinguishedName RDN;
      TElXMLIssuerSerial IssuerSerial;
      byte[] SKI;
      TElX509Certificate Cert;
      string stringData;

      // Flags restart at zero, so after loading they record exactly which kinds were present. For
      // example, an X509Data holding only X509Certificate children ends with 8.
      Clear();
      FIncludeDataParams = 0;
      if (Element == null)
        throw new EElXMLError("No XML element available.");

      // Accepted when the namespace is XML-DSig or the prefix is ds, because of the same && over
      // || precedence.
      if (!(Element is TElXMLDOMElement) || Element.LocalName != "X509Data" ||
        Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" &&
        Element.Prefix != "ds")
        throw new EElXMLError("Invalid XML element.");


      Element = Element.FirstChild;
      while (Element != null)
      {
        // Only element nodes (NodeType 1) in the signature namespace or with the ds prefix are
        // read. Text, comments and unrecognised names are passed over.
        if (Element.NodeType == 1 &&
          (Element.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" ||
          Element.Prefix == "ds"))
        {
          if (Element.LocalName == "X509IssuerSerial")
          {
            IssuerSerial = new TElXMLIssuerSerial();
            IssuerSerial.LoadFromXML(Element as TElXMLDOMElement);
            // An issuer serial with neither an issuer RDN nor serial bytes is freed and does not
            // set bit 1.
            if (IssuerSerial.IssuerRDN.Count > 0 || IssuerSerial.SerialNumber != null && IssuerSerial.SerialNumber.Length > 0)
            {
              FIssuerSerials.Add(IssuerSerial);
              FIncludeDataParams = (short)(FIncludeDataParams | 1);
            }
            else
              FreeAndNil(ref IssuerSerial);
          }
          else if (Element.LocalName == "X509SubjectName")
          {
            RDN = new TElRelativeDistinguishedName();
            __Global.ExtractRDN(__Global.GetStrictTextFromXMLElement(Element as TElXMLDOMElement), RDN);
            if (RDN.Count > 0)
            {
              FSubjectRDNs.Add(RDN);
              // Only subject names that parse to at least one RDN entry are kept and set bit 4.
              FIncludeDataParams = (short)(FIncludeDataParams | 4);
            }
            else
              FreeAndNil(ref RDN);
          }
          else if (Element.LocalName == "X509SKI")
          {
            // If decoding yields null or no bytes, the SKI is dropped and bit 2 stays clear.
            SKI = __Global.ConvertFromBase64String(__Global.GetStrictTextFromXMLElement(Element as TElXMLDOMElement));
            if (SKI != null && SKI.Length > 0)
            {
              FSKIs.Add(SKI);
              FIncludeDataParams = (short)(FIncludeDataParams | 2);
            }
          }
          else if (Element.LocalName == "X509Certificate")
          {
            stringData = __Global.GetStrictTextFromXMLElement(Element as TElXMLDOMElement);
            SKI = __Global.ConvertFromBase64String(stringData);
            if (SKI != null && SKI.Length > 0)
            {
              // A parse failure frees the new certificate and rethrows, which aborts the whole
              // load with the lists partly filled.
              Cert = new TElX509Certificate((TSBComponentBase)null);
              Cert.CryptoProviderManager = FCryptoProviderManager;
            
              try
              {
                Cert.LoadFromBuffer(SKI, 0, SKI != null?SKI.Length: 0);
                FIncludeDataParams = (short)(FIncludeDataParams | 8);
              }
              catch
              {
                FreeAndNil(ref Cert);
                throw;
              }
              // Certificates created here belong to this object, so OwnResources is switched on
              // and Dispose will free them.
              FOwnResources = true;
              // The first certificate goes into Certificate while no storage exists. A second one
              // creates a memory storage, adds the first certificate to it, frees that instance,
              // then adds itself, leaving Certificate null. For example, three X509Certificate
              // children end as three storage entries. A storage that already exists, including
              // one left from an earlier load, just receives each new certificate.
              if (FCertificate != null)
              {
                if (FCertStorage == null)
                {
                  FCertStorage = new TElMemoryCertStorage((Component)null);
                  FCertStorage.CryptoProviderManager = FCryptoProviderManager;
                }
                FCertStorage.Add(FCertificate, true);
                FreeAndNil(ref FCertificate);
                FCertStorage.Add(Cert, true);
                FreeAndNil(ref Cert);
              }
              else if (FCertStorage == null)
                FCertificate = Cert;
              else
              {
                FCertStorage.Add(Cert, true);
                FreeAndNil(ref Cert);
              }
            }
          }
          else if (Element.LocalName == "X509CRL")
          {
            // Each X509CRL replaces the previous bytes, so only the last one is kept. Bit 16 is
            // set even when decoding yields nothing.
            FCRLData = __Global.ConvertFromBase64String(__Global.GetStrictTextFromXMLElement(Element as TElXMLDOMElement));
            FIncludeDataParams = (short)(FIncludeDataParams | 16);
          }
        }


          Element = Element.NextSibling;
      }
    }

    protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, [System.Runtime.InteropServices.DefaultParameterValue(null)] TElXMLCustomFormatter Formatter)
    {
      TElXMLDOMNode Result;
      TElXMLDOMElement Element;
      byte[] temp = null;
      string s;

      if (Document == null)
        throw new EElXMLError("No XML document available.");

      Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",  "X509Data");
    
      try
      {
        // Writes in a fixed order: issuer serials, subject names, SKIs, certificates, CRL, each
        // gated by its own bit. A set bit with an empty list writes nothing.
        if (((1 & IncludeDataParams) > 0))
        {
          // The object's HexSerialNumber is copied onto each issuer serial just before it is
          // saved, overriding whatever that serial held.
          for (int n = 0, stop = (FIssuerSerials.Count - 1); n <= stop; n++)
          {
            (FIssuerSerials[n] as TElXMLIssuerSerial).HexSerialNumber = HexSerialNumber;
            if (Formatter != null)
              Formatter.AppendElement(Result as TElXMLDOMElement, FIssuerSerials[n] as TElXMLIssuerSerial, Document);
            else
            {
              Element = (FIssuerSerials[n] as TElXMLIssuerSerial).SaveToXML(Document);
              Result.AppendChild(Element);
            }
          }
          
        }
          

        if (((4 & IncludeDataParams) > 0))
        {
          for (int n = 0, stop = (FSubjectRDNs.Count - 1); n <= stop; n++)
          {
            Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",  "X509SubjectName");
            // Turns the RDN back into text with FormatRDN, the counterpart of the ExtractRDN call
            // used when loading.
            s = __Global.FormatRDN(FSubjectRDNs[n] as TElRelativeDistinguishedName);
            if (Formatter != null)
              Formatter.AppendElementWithText(Result as TElXMLDOMElement, Element, s, 0);
            else
            {
              __Global.AddTextToXMLElement(s, Element);
              Result.AppendChild(Element);
            }
          }
          

        }


          if (((2 & IncludeDataParams) > 0))
        {
          
          for (int n = 0, stop = (FSKIs.Count - 1); n <= stop; n++)
          {
           
           Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",  "X509SKI");
                  s = __Global.ConvertToBase64String(FSKIs[n] as byte[]);
            if (Formatter != null)
              Formatter.AppendElementWithText(Result as TElXMLDOMElement, Element, s, 1);
            else
            {
              __Global.AddTextToXMLElement(s, Element);
              Result.AppendChild(Element);
            }
           
          }
          
        }


        if (((8 & IncludeDataParams) > 0))
        {
          // When a storage exists, all of its entries are written and Certificate is ignored; only
          // otherwise is the single certificate written.
          if (FCertStorage != null)
          {
           
            for (int n = 0, stop = (FCertStorage.Count - 1); n <= stop; n++)
            {
             
             Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",  "X509Certificate");
              // Copies exactly CertificateSize bytes of the certificate binary into temp before
              // base64-encoding it.
              SBUtils.__Global.SetLength(ref temp, FCertStorage.get_Certificates(n).CertificateSize);
             SBUtils.__Global.Move(FCertStorage.get_Certificates(n).CertificateBinary, 0, temp, 0, FCertStorage.get_Certificates(n).CertificateSize);
              s = __Global.ConvertToBase64String(temp);
              if (Formatter != null)
                Formatter.AppendElementWithText(Result as TElXMLDOMElement, Element, s, 1);
              else
              {
                __Global.AddTextToXMLElement(s, Element);
                Result.AppendChild(Element);
              }
             
            }
            
          }
          else if (FCertificate != null)
          {
           
           Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",  "X509Certificate");
                  SBUtils.__Global.SetLength(ref temp, Certificate.CertificateSize);
           SBUtils.__Global.Move(Certificate.CertificateBinary, 0, temp, 0, Certificate.CertificateSize);
            s = __Global.ConvertToBase64String(temp);
            if (Formatter != null)
              Formatter.AppendElementWithText(Result as TElXMLDOMElement, Element, s, 1);
            else
            {
              __Global.AddTextToXMLElement(s, Element);
              Result.AppendChild(Element);
            }
           
          }
        }


          if (((16 & IncludeDataParams) > 0))
          {  
          // The CRL element needs both bit 16 and non-empty CRL bytes.
          if (CRLData!=null?CRLData.Length > 0: false)
          {
            Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "X509CRL");
            s = __Global.ConvertToBase64String(FCRLData);
            if (Formatter != null)
              Formatter.AppendElementWithText(Result as TElXMLDOMElement, Element, s, 1);
            else
            {
              __Global.AddTextToXMLElement(s, Element);
              Result.AppendChild(Element);
            }
          }
          }
      }
      catch
      {
        // Frees the partly built element and rethrows, so no incomplete node is returned.
        FreeAndNil(ref Result);
        throw;
      }

      return Result;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public  SBRDN.TElRelativeDistinguishedName GetIssuerRDNs(int Index)
    {
      SBRDN.TElRelativeDistinguishedName Result = null;
      // Valid indexes are 0 to IssuerSerialCount - 1. For example, with 2 pairs, Index 2 throws
      // EElXMLError whose message ends "(2).". GetSerialNumbers applies the same check.
      if ((Index < 0 || Index >= IssuerSerialCount))
      {
        string tmpStr1 = "Index out of bounds ({0}).";
        object[] tmpArgs1 = new object[1];
        tmpArgs1[0] = Index;
        throw new EElXMLError(string.Format(tmpStr1, tmpArgs1));
      }
      else
        Result = (FIssuerSerials[Index] as TElXMLIssuerSerial).IssuerRDN;
      return Result;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public  byte[] GetSerialNumbers(int Index)
    {
      byte[] Result = null;
      if ((Index < 0 || Index >= IssuerSerialCount))
      {
        string tmpStr2 = "Index out of bounds ({0}).";
        object[] tmpArgs2 = new object[1];
        tmpArgs2[0] = Index;
        throw new EElXMLError(string.Format(tmpStr2, tmpArgs2));
      }
      else
        Result = (FIssuerSerials[Index] as TElXMLIssuerSerial).SerialNumber;
      return Result;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public  TElRelativeDistinguishedName GetSubjectRDNs(int Index)
    {
      TElRelativeDistinguishedName Result = null; 
      // Bounds are checked against SubjectRDNCount, which can differ from the issuer serial count
      // after a load.
      if (Index < 0 || Index >= SubjectRDNCount)
      {
        string tmpStr3 = "Index out of bounds ({0}).";
        object[] tmpArgs3 = new object[1];
        tmpArgs3[0] = Index;
        throw new EElXMLError(string.Format(tmpStr3, tmpArgs3));
      }
      else
        Result =  FSubjectRDNs[Index] as TElRelativeDistinguishedName;
      return Result;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public  byte[] GetSKIs(int Index)
    {
      byte[] Result = null;  
      // Bounds are checked against SKICount. After Update this list can be shorter than the other
      // two.
      if (Index < 0 || Index >= SKICount)
      {
        string tmpStr4 = "Index out of bounds ({0}).";
        object[] tmpArgs4 = new object[1];
        tmpArgs4[0] = Index;
        throw new EElXMLError(string.Format(tmpStr4, tmpArgs4));
      }
      else
        Result = FSKIs[Index] as byte[];
      return Result;
    }

    public TElXMLKeyInfoX509Data(bool OwnResources)
      : base(OwnResources)
    {
      // 13 = 1|4|8: issuer serials, subject names and certificates are written; SKIs and the CRL
      // are not.
      FIncludeDataParams = 13;
      FIncludeKeyValue = true;
      FIssuerSerials = new System.Collections.ArrayList();
      FSubjectRDNs = new System.Collections.ArrayList();
      FSKIs = new System.Collections.ArrayList();
      FHexSerialNumber = false;
    }
    public TElXMLKeyInfoX509Data(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
      : base(AOwnResources, Manager, Prov)
    {
      FIncludeDataParams = 13;
      FIncludeKeyValue = true;
      FIssuerSerials = new System.Collections.ArrayList();
      FSubjectRDNs = new System.Collections.ArrayList();
      FSKIs = new System.Collections.ArrayList();
      FHexSerialNumber = false;
    }

    /// <summary>
    /// The FDisposed guard makes repeated calls do nothing. The certificate and storage are freed
    /// only when OwnResources is set; the lists are always emptied and released.
    /// </summary>
    public override void Dispose()
{		
      if (!FDisposed)
      {
        FDisposed = true;
        try
        {
          if (OwnResources)
          {
            FreeAndNil(ref FCertificate);
            FreeAndNil(ref FCertStorage);
          }

          Clear();
          FreeAndNil(ref FIssuerSerials);
          FreeAndNil(ref FSubjectRDNs);
          FreeAndNil(ref FSKIs);
      } finally {
        } 
      }
}


    /// <summary>
    /// Rebuilds the three lists from the held certificates; IncludeDataParams is left unchanged.
    /// </summary>
    public void Update()
    {
      TElXMLIssuerSerial IssuerSerial;
      TElRelativeDistinguishedName RDN;

      Clear();
      // The storage takes precedence over Certificate, as in SaveToXML. With neither set, the
      // lists simply end up empty.
      if (FCertStorage != null)
      {
        // If Certificate is also set, it must be one of the storage entries. Otherwise
        // EElXMLSecurityError is raised after the lists have already been cleared.
        if (FCertificate != null && FCertStorage.IndexOf(FCertificate) < 0)
          throw new EElXMLSecurityError("Signing Certificate not present in the Certificate Storage");
    
        // Each certificate adds one issuer serial and one subject name, so both lists end with as
        // many entries as the storage holds.
        for (int n = 0, stop = (FCertStorage.Count - 1); n <= stop; n++)
        {
          IssuerSerial = new TElXMLIssuerSerial();
          IssuerSerial.IssuerRDN.Assign(FCertStorage.get_Certificates(n).IssuerRDN);
          IssuerSerial.SerialNumber = SBUtils.__Global.CloneBuffer(FCertStorage.get_Certificates(n).SerialNumber);
          FIssuerSerials.Add(IssuerSerial);

          RDN = new TElRelativeDistinguishedName();
          RDN.Assign(FCertStorage.get_Certificates(n).SubjectRDN);
          FSubjectRDNs.Add(RDN);

          // An SKI is added only when bit 2 of the certificate's included extensions is set. SKI
          // positions therefore need not line up with certificate positions.
          if ((2  & FCertStorage.get_Certificates(n).Extensions.Included) > 0)
            FSKIs.Add(FCertStorage.get_Certificates(n).Extensions.SubjectKeyIdentifier.KeyIdentifier);
        }
      }
      else if (FCertificate != null)
      {
	    
          IssuerSerial = new TElXMLIssuerSerial();
          IssuerSerial.IssuerRDN.Assign(Certificate.IssuerRDN);
      IssuerSerial.SerialNumber = SBUtils.__Global.CloneBuffer(Certificate.SerialNumber);
          FIssuerSerials.Add(IssuerSerial);

          RDN = new TElRelativeDistinguishedName();
          RDN.Assign(Certificate.SubjectRDN);
          FSubjectRDNs.Add(RDN);

          if ((2 & Certificate.Extensions.Included) > 0)
            FSKIs.Add(Certificate.Extensions.SubjectKeyIdentifier.KeyIdentifier);
      }
    }
      
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    new public class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
    {
      protected internal  MetaClass()
        : base()
      {
      }

      public static TElXMLKeyInfoX509Data.MetaClass Instance   { get { return instance; } }
		
		
      /// <summary>
      /// The single shared instance, returned by both Instance and GetMetaClass.
      /// </summary>
      internal static readonly TElXMLKeyInfoX509Data.MetaClass instance = new TElXMLKeyInfoX509Data.MetaClass();

      public override System.Type ActualType               { get { return typeof(TElXMLKeyInfoX509Data); } }
		
		
      public override object @new(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
      {
        return new TElXMLKeyInfoX509Data(AOwnResources, Manager, Prov);
      }
		
      public override object @new(bool OwnResources)
      {
        return new TElXMLKeyInfoX509Data(OwnResources);
      }
    }
	
    public override TElXMLKeyInfoData.MetaClass GetMetaClass()      { return TElXMLKeyInfoX509Data.MetaClass.instance;  }

	
    public  short IncludeDataParams
    {
      get { return FIncludeDataParams;} 
      set { FIncludeDataParams = value;}		
    }
	
    public  bool IncludeKeyValue    { get { return FIncludeKeyValue;} set {FIncludeKeyValue = value;}		}
	
    public TElX509Certificate Certificate    { get { return FCertificate;} set {FCertificate = value;}		}
	
    public TElCustomCertStorage CertStorage    { get { return FCertStorage;} set {FCertStorage = value;}		}
	
    /// <summary>
    /// Copied onto every issuer serial when SaveToXML runs, not when it is set.
    /// </summary>
    public bool HexSerialNumber    { get { return FHexSerialNumber;} set {FHexSerialNumber = value;}		}
	
    public int IssuerSerialCount    { get { return GetIssuerSerialCount(); } }
	
    public int SubjectRDNCount    { get { return GetSubjectRDNCount(); } }
	
    public int SKICount    { get { return GetSKICount(); } }
       /// <summary>
       /// The default indexer is exposed under the name IssuerRDNs and returns the issuer RDN of
       /// the pair at Index.
       /// </summary>
       [System.Runtime.CompilerServices.IndexerName("IssuerRDNs")]
    public SBRDN.TElRelativeDistinguishedName this[int Index]
        {
          get { return GetIssuerRDNs(Index);      }
        }

    /// <summary>
    /// SpecialName accessors give indexed-property access to serial numbers, subject RDNs and SKIs,
    /// each going through the bounds-checked Get method.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public  byte[] get_SerialNumbers(int Index)       { return GetSerialNumbers(Index); }
	
    [System.Runtime.CompilerServices.SpecialName]
    public  TElRelativeDistinguishedName get_SubjectRDNs(int Index)       { return  GetSubjectRDNs(Index); }
	
    [System.Runtime.CompilerServices.SpecialName]
    public  byte[] get_SKIs(int Index)       { return GetSKIs(Index); }
	
    /// <summary>
    /// Read-only here; only LoadFromXML sets the CRL bytes.
    /// </summary>
    public  byte[] CRLData    { get { return FCRLData;} }
  }
    
}
