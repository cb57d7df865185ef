/*
 * Defines key-info items that read themselves from XML DOM elements and write themselves back,
 * through overridden LoadFromXML and SaveToXML. The raw node item keeps a reference to the loaded
 * element and returns a clone made for the target document on save. The RetrievalMethod item
 * round-trips its Type and URI attributes. The AgreementMethod item round-trips its algorithm,
 * KA-Nonce, digest method and two nested key-info blocks, which are created on first access.
 * TElXMLProperty only holds an ID, a target and an element, with no XML logic.
 */
using System;
using System.Runtime.InteropServices;
using SBXMLCore;
using SBRDN;
using SBX509;
using SBUtils;
using SBXMLDefs;
using SBCryptoProv;
using SBCustomCertStorage;
namespace SBXMLSec
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public  class TElXMLKeyInfoNode : TElXMLKeyInfoItem
  {
    /// <summary>
    /// Holds whatever node was loaded or assigned; while it is null, SaveToXML returns null instead
    /// of an element.
    /// </summary>
    private TElXMLDOMNode FValue;

    protected internal override void LoadFromXML(TElXMLDOMNode Element)
    {
      // Stores a reference to the element itself rather than a copy, so later changes to the
      // source document are visible through Value.
      FValue = Element;
    }

    protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, [System.Runtime.InteropServices.DefaultParameterValue(null)] TElXMLCustomFormatter Formatter)
    {
      // Returns a clone made for Document rather than the stored node, so the stored node is never
      // moved into the caller's tree.
      if (FValue != null)
        return FValue.CloneNode(true, Document);
      else
        return null;
    }

    public TElXMLKeyInfoNode()
      : base()
    {
    }
    public TElXMLDOMNode Value   { get { return FValue; }  set { FValue = value; }   }
}

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public  class TElXMLKeyInfoRetrievalMethod : TElXMLKeyInfoItem
  {
    private string FDataType;
    private string FURI;

    protected internal override void LoadFromXML(TElXMLDOMNode Element)
    {
      if (Element == null)
        throw new EElXMLError("No XML element available.");

      // Because && binds tighter than ||, the namespace test fails only when the namespace differs
      // and the prefix is also not "ds". For example, ds:RetrievalMethod bound to another
      // namespace is still accepted.
      if (!(Element is TElXMLDOMElement) || Element.LocalName != "RetrievalMethod" ||
        Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" &&
        Element.Prefix != "ds")
        throw new EElXMLError("Invalid XML element.");

      FDataType = (Element as TElXMLDOMElement)["Type"];
      FURI = (Element as TElXMLDOMElement)["URI"];
    }

    protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, [System.Runtime.InteropServices.DefaultParameterValue(null)] TElXMLCustomFormatter Formatter)
    {
      TElXMLDOMNode Result;
    
      Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "RetrievalMethod");
    

      // Null or empty values are left out, so a default-constructed item saves as a bare
      // RetrievalMethod element with no attributes.
      if (FDataType!=null? FDataType.Length > 0: false)
        (Result as TElXMLDOMElement)["Type"] = FDataType;

      if (FURI != null? FURI.Length > 0: false)
        (Result as TElXMLDOMElement)["URI"] = FURI;
    
      return Result;
    }

    public TElXMLKeyInfoRetrievalMethod()
      : base()
    {
    }

    public string DataType   { get { return FDataType; }  set { FDataType = value; }   }
	
    public string URI   { get { return FURI; }  set { FURI = value; }   }
}

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public  class TElXMLKeyInfoAgreementMethod : TElXMLKeyInfoItem
  {
    protected internal string FAlgorithm;
    protected internal string FDigestMethod;
    protected internal byte[] FKANonce;
    /// <summary>
    /// The nested key-info fields stay null until a property getter creates them. SaveToXML reads
    /// the fields, not the properties, so saving never creates these blocks.
    /// </summary>
    protected internal TElXMLKeyInfo FOriginatorKeyInfo;
    protected internal TElXMLKeyInfo FRecipientKeyInfo;
    protected internal TElCustomCryptoProviderManager FCryptoProviderManager;

    /// <summary>
    /// Creates the recipient block on first use and gives it the xenc RecipientKeyInfo name, the
    /// xenc namespace and the current crypto provider manager. A manager assigned after that is not
    /// passed on to a block that already exists.
    /// </summary>
    protected internal TElXMLKeyInfo GetRecipientKeyInfo()
    {
      if (FRecipientKeyInfo == null)
      {
        FRecipientKeyInfo = new TElXMLKeyInfo();
      
        FRecipientKeyInfo.FCryptoProviderManager = FCryptoProviderManager;
        FRecipientKeyInfo.FName = "RecipientKeyInfo";
        FRecipientKeyInfo.FNamespaceURI = "http://www.w3.org/2001/04/xmlenc#";
        FRecipientKeyInfo.FPrefix = "xenc";
      }
    
      return FRecipientKeyInfo;
    }

    /// <summary>
    /// Follows the same on-demand pattern for OriginatorKeyInfo, but here the manager is assigned
    /// through the property instead of the field.
    /// </summary>
    protected internal TElXMLKeyInfo GetOriginatorKeyInfo()
    {
      if (FOriginatorKeyInfo == null)
      {
        FOriginatorKeyInfo = new TElXMLKeyInfo();
      
        FOriginatorKeyInfo.CryptoProviderManager = FCryptoProviderManager;
        FOriginatorKeyInfo.FName = "OriginatorKeyInfo";
        FOriginatorKeyInfo.FNamespaceURI = "http://www.w3.org/2001/04/xmlenc#";
        FOriginatorKeyInfo.FPrefix = "xenc";
      }
    
      return FOriginatorKeyInfo;
    }

    protected internal override void LoadFromXML(TElXMLDOMNode Element)
    {
      TElXMLDOMElement SubElement;

      // These fields are reset before the element is checked, so a call that throws still leaves
      // the algorithm, nonce and digest empty. The nested key infos are not reset.
      FAlgorithm = "";
      SBUtils.__Global.SetLength(ref FKANonce, 0);
      FDigestMethod = "";

      if (Element == null)
        throw new EElXMLEncryptedDataStructureError("No XML element available.");

      if (!(Element is TElXMLDOMElement) || Element.LocalName != "AgreementMethod" ||
        Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" &&
        Element.Prefix != "xenc")
        throw new EElXMLEncryptedDataStructureError("Invalid XML element.");

      FAlgorithm = (Element as TElXMLDOMElement)["Algorithm"];
      // The nonce is searched for with the encryption-namespace helper, while DigestMethod uses
      // the signature-namespace helper. This matches the namespaces SaveToXML writes them in.
      SubElement = __Global.FindChildElementEnc(Element as TElXMLDOMElement, "KA-Nonce");
      if (SubElement != null)
        FKANonce = __Global.ConvertFromBase64String(__Global.GetStrictTextFromXMLElement(SubElement));

      SubElement = __Global.FindChildElementSig(Element as TElXMLDOMElement, "DigestMethod");
      if (SubElement != null)
        FDigestMethod = SubElement["Algorithm"];
      SubElement = __Global.FindChildElementEnc(Element as TElXMLDOMElement, "OriginatorKeyInfo");
      // Goes through the property, so the originator block is created on demand before it is
      // loaded.
      if (SubElement != null)
        OriginatorKeyInfo.LoadFromXML(SubElement);
      SubElement = __Global.FindChildElementEnc(Element as TElXMLDOMElement, "RecipientKeyInfo");
      if (SubElement != null)
      {
        RecipientKeyInfo.LoadFromXML(SubElement);
      }
    }

    protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, [System.Runtime.InteropServices.DefaultParameterValue(null)] TElXMLCustomFormatter Formatter)
    {
      TElXMLDOMNode Result; string s; TElXMLDOMElement Element;

     

      if (Document == null)
        throw new EElXMLError("No XML document available.");
      
      Result = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "AgreementMethod");
    
      try
      {
        // Output order is the Algorithm attribute, then KA-Nonce, DigestMethod, OriginatorKeyInfo
        // and RecipientKeyInfo. Empty values, and key infos that are empty or were never created,
        // are skipped.
        if (FAlgorithm!=null? FAlgorithm.Length > 0: false)
          (Result as TElXMLDOMElement)["Algorithm"] = FAlgorithm;

        if (FKANonce!=null? FKANonce.Length > 0: false)
        {
          Element = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#",  "KA-Nonce");
                  s = __Global.ConvertToBase64String(this.FKANonce);
          if (Formatter != null)
            Formatter.AppendElementWithText(Result as TElXMLDOMElement, Element, s, 1);
          else
          {
            __Global.AddTextToXMLElement(s, Element);
            Result.AppendChild(Element);
          }
        }

        if (FDigestMethod!=null? FDigestMethod.Length > 0: false)
        {
          Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",  "DigestMethod");
          Element["Algorithm"] = FDigestMethod;
          if (Formatter != null)
            Formatter.AppendElement(Result as TElXMLDOMElement, Element);
          else
            Result.AppendChild(Element);
        }

        // The two nested key infos are appended between a Push of Result on the formatter and the
        // matching Pop below.
        if (Formatter != null)
          Formatter.Push(Result as TElXMLDOMElement);

        if (FOriginatorKeyInfo != null && !FOriginatorKeyInfo.IsEmpty())
        {
          Element = FOriginatorKeyInfo.SaveToXML(Document, Formatter as TElXMLCustomFormatter);
          if (Formatter != null)
            Formatter.AppendElement(Result as TElXMLDOMElement, Element);
          else
            Result.AppendChild(Element);
        }

        if (FRecipientKeyInfo != null && !FRecipientKeyInfo.IsEmpty())
        {
          Element = FRecipientKeyInfo.SaveToXML(Document);
          if (Formatter != null)
            Formatter.AppendElement(Result as TElXMLDOMElement, Element);
          else
            Result.AppendChild(Element);
        }

        if (Formatter != null)
          Formatter.Pop();
      }
      catch
      {
        // On any failure the partly built element is freed and the exception is rethrown, so a
        // caller never gets a half-filled node.
        object Obj = Result;
        SBUtils.__Global.FreeAndNil(ref Obj);
        Result = Obj as TElXMLDOMNode;
        throw;
      }
      return Result;
    }


    public TElXMLKeyInfoAgreementMethod()
      : base()
    {
    }

    public string Algorithm   { get { return FAlgorithm; }  set { FAlgorithm = value; }   }
	
    public string DigestMethod   { get { return FDigestMethod; }  set { FDigestMethod = value; }   }
	
    public byte[] KANonce   { get { return FKANonce; }  set { FKANonce = value; }   }
	
    public TElCustomCryptoProviderManager CryptoProviderManager   { get { return FCryptoProviderManager; }  set { FCryptoProviderManager = value; }   }
	
    public TElXMLKeyInfo OriginatorKeyInfo   { get { return GetOriginatorKeyInfo(); }  set { FOriginatorKeyInfo = value; }   }
	
    public TElXMLKeyInfo RecipientKeyInfo   { get { return GetRecipientKeyInfo(); }  set { FRecipientKeyInfo = value; }   }
}

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public  class TElXMLProperty
  {
    protected string FID;
    protected string FTarget;
    protected TElXMLDOMElement FPropertyNode;

    public TElXMLProperty()
      : base()
    {
    }

    public string ID   { get { return FID; }  set { FID = value; }   }
	
    public string Target   { get { return FTarget; }  set { FTarget = value; }   }
	
    public TElXMLDOMElement PropertyNode   { get { return FPropertyNode; }  set { FPropertyNode = value; }   }
}



}
