/*
 * Represents an OCSP reference that pairs an OCSP identifier with an optional digest of the OCSP
 * response. The identifier is created with the element and is only ever cleared. The digest part
 * is created on first access to DigestAlgAndValue and is dropped again by Clear. SaveToXML writes
 * the identifier first and the digest only when it is present and non-empty, and IsMatch hashes a
 * response's encoding with the stored algorithm and compares the result with the stored value.
 */
using System;
using SBUtils;
using SBSharedResource;


using SBXMLUtils;
using SBStrUtils;
using SBXMLDefs;
using SBXMLCore;
using SBOCSPClient;

namespace SBXMLAdES
{
  public class TElXMLOCSPRef : TElXMLAdESElement
  {
    protected TElXMLDigestAlgAndValue FDigestAlgAndValue;
    protected TElXMLOCSPIdentifier FOCSPIdentifier;

    /// <summary>
    /// Builds the digest part lazily with this element's version, so DigestAlgAndValue never
    /// returns null.
    /// </summary>
    protected TElXMLDigestAlgAndValue GetDigestAlgAndValue()
    {
      if (FDigestAlgAndValue == null)
        FDigestAlgAndValue = new TElXMLDigestAlgAndValue(FVersion);
      return FDigestAlgAndValue;
    }

    public TElXMLOCSPRef(short AVersion) : this(AVersion, "OCSPRef", false)
    {
    }


    public TElXMLOCSPRef(short AVersion, string AName) : this(AVersion, AName, false)
    {
    }


    public TElXMLOCSPRef(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
    {
      FOCSPIdentifier = new TElXMLOCSPIdentifier(AVersion);
      // The digest part starts absent; IsEmpty and SaveToXML treat absence like emptiness.
      FDigestAlgAndValue = null;
    }

    public override void Destroy()
    {
      object obj = FDigestAlgAndValue;
      SBUtils.__Global.FreeAndNil(ref obj);
      FDigestAlgAndValue = null;
      obj = FOCSPIdentifier;
      SBUtils.__Global.FreeAndNil(ref obj);
      FOCSPIdentifier = null;
      base.Destroy();
    }

    public override void Clear()
    {
      base.Clear();
      // The digest part is freed rather than cleared, which returns the object to its constructed
      // state; the identifier is kept and cleared.
      object obj = FDigestAlgAndValue;
      SBUtils.__Global.FreeAndNil(ref obj);
      FDigestAlgAndValue = null;
      FOCSPIdentifier.Clear();
    }

    public override bool IsEmpty()
    {
      // A missing digest part counts as empty, and this check does not create one.
      return FOCSPIdentifier.IsEmpty() && (FDigestAlgAndValue == null || FDigestAlgAndValue.IsEmpty());
    }

    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      TElXMLOCSPRef _this = this;

      Clear();
      if (Element == null)
        throw new EElXMLAdESError(725003, "No XML element available.");
      if (!(Element is TElXMLDOMElement && SBStrUtils.__Global.StringToLowerInvariant(((TElXMLDOMElement)Element).LocalName) == SBStrUtils.__Global.StringToLowerInvariant(FName))
        || ((TElXMLDOMElement)Element).NamespaceURI != FNamespaceURI)
        throw new EElXMLAdESError(725009, "Invalid XML element.");
      FXMLElement = Element;
      // Both children are optional; the digest part is created through its getter only when that
      // child exists.
      TElXMLDOMElement elem = SBXMLSec.__Global.FindChildElementXAdES(Element, "DigestAlgAndValue", FNamespaceURI);
      if (elem != null)
        _this.DigestAlgAndValue.LoadFromXML(elem);
      elem = SBXMLSec.__Global.FindChildElementXAdES(Element, "OCSPIdentifier", FNamespaceURI);
      if (elem != null)
        _this.OCSPIdentifier.LoadFromXML(elem);
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      if (Document == null)
        throw new EElXMLAdESError(725002, "No XML document available.");
      TElXMLDOMElement digestAlgAndValue;
      TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
      FXMLElement = Element;
      // The identifier is always written and comes before the digest, the reverse of the CRL
      // reference order.
      if (Formatter != null)
      {
        Formatter.AppendElement(Element, FOCSPIdentifier, Document);
      }
      else
      {
        digestAlgAndValue = FOCSPIdentifier.SaveToXML(Document);
        Element.AppendChild(digestAlgAndValue);
      }

      // Skipped when the digest part was never created or holds nothing.
      if (FDigestAlgAndValue != null && !FDigestAlgAndValue.IsEmpty())
      {
        if (Formatter != null)
        {
          Formatter.AppendElement(Element, FDigestAlgAndValue, Document);
        }
        else
        {
          digestAlgAndValue = FDigestAlgAndValue.SaveToXML(Document);
          Element.AppendChild(digestAlgAndValue);
        }
      }

      return Element;
    }

    /// <summary>
    /// A null response returns false; only the digest is compared, and the identifier fields are
    /// not checked against the response.
    /// </summary>
    public bool IsMatch(TElOCSPResponse OCSPResponse)
    {
      TElXMLOCSPRef _this = this;
      if (OCSPResponse == null)
        return false;
      byte[] digest = null;
      try
      {
        int offset;
        offset = 0;
        // Two Save calls, each followed by a SetLength to the resulting offset, leave the response
        // encoding in digest before hashing.
        OCSPResponse.Save(ref digest, 0, ref offset);
        SBUtils.__Global.SetLength(ref digest, offset);
        OCSPResponse.Save(ref digest, 0, ref offset);
        SBUtils.__Global.SetLength(ref digest, offset);
        // The algorithm comes from the stored DigestMethod URI; reading DigestAlgAndValue here
        // creates an empty digest part if none exists.
        digest = SBXMLSec.__Global.CalculateDigest(digest, SBXMLSec.__Global.URIToDigestMethod(_this.DigestAlgAndValue.DigestMethod));
        if (!SBUtils.__Global.CompareMem(_this.DigestAlgAndValue.DigestValue, digest))
          return false;
        return true;
      }
      finally
      {
        // The buffer is released on both the true and the false return.
        SBUtils.__Global.ReleaseArray(ref digest);
      }
    }


    public TElXMLDigestAlgAndValue DigestAlgAndValue
    {
      get
      {
        TElXMLOCSPRef _this = this;
        return _this.GetDigestAlgAndValue();
      }
      set
      {
        
        // The assigned object is owned from here on: Clear and Destroy free whatever digest part
        // this field holds.
        FDigestAlgAndValue = value;
      }
    }

    public TElXMLOCSPIdentifier OCSPIdentifier
    {
      get
      {
        return FOCSPIdentifier;
      }
    }

    public override TElXMLAdESElement.MetaClass GetMetaClass()
    {
      return TElXMLOCSPRef.MetaClass.fInstance;
    }

    /// <summary>
    /// Singleton factory for TElXMLOCSPRef, built once in the static constructor.
    /// </summary>
    public class MetaClass : TElXMLAdESElement.MetaClass
    {
      internal static readonly TElXMLOCSPRef.MetaClass fInstance;

      public MetaClass()
      {
      }

      static MetaClass()
      {
        fInstance = new TElXMLOCSPRef.MetaClass();
      }

      public static TElXMLOCSPRef.MetaClass Instance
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
          return typeof(TElXMLOCSPRef);
        }
      }

      public object @new(short AVersion)
      {
        return new TElXMLOCSPRef(AVersion);
      }

      public object @new(short AVersion, string AName)
      {
        return new TElXMLOCSPRef(AVersion, AName);
      }

      public override object @new(short AVersion, string AName, bool SupportedV141)
      {
        return new TElXMLOCSPRef(AVersion, AName, SupportedV141);
      }
    }
  }
}
