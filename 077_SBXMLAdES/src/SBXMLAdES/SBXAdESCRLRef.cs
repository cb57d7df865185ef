/*
 * Models a CRL reference as a digest element plus an identifier element, and keeps an ordered list
 * of such references. TElXMLCRLRef creates its digest part up front but creates its identifier
 * only on first access. It reads and writes both parts as child elements, and it tests a CRL by
 * hashing the CRL's encoding and comparing issuers. TElXMLCRLRefs owns its entries: AddCRL fills a
 * new reference from a CRL's encoding, issuer, ThisUpdate and CRL number, and Delete, Clear and
 * Destroy free the entries they remove.
 */
using System;
using SBUtils;
using SBSharedResource;
using System.Collections;


using SBStrUtils;
using SBXMLUtils;
using SBRDN;
using SBXMLDefs;
using SBXMLCore;
using SBCRL;

namespace SBXMLAdES
{
  public class TElXMLCRLRef : TElXMLAdESElement
  {
    protected TElXMLDigestAlgAndValue FDigestAlgAndValue;
    protected TElXMLCRLIdentifier FCRLIdentifier;

    /// <summary>
    /// Builds the identifier on demand with this element's version, so CRLIdentifier never returns
    /// null; after Clear the next access creates a fresh empty one.
    /// </summary>
    protected TElXMLCRLIdentifier GetCRLIdentifier()
    {
      if (FCRLIdentifier == null)
        FCRLIdentifier = new TElXMLCRLIdentifier(FVersion);
      return FCRLIdentifier;
    }

    public TElXMLCRLRef(short AVersion) : this(AVersion, "CRLRef", false)
    {
    }


    public TElXMLCRLRef(short AVersion, string AName) : this(AVersion, AName, false)
    {
    }


    public TElXMLCRLRef(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
    {
      FDigestAlgAndValue = new TElXMLDigestAlgAndValue(AVersion);
      // The identifier stays null until first read; IsEmpty and SaveToXML treat null the same as
      // an empty identifier.
      FCRLIdentifier = null;
    }

    public override void Destroy()
    {
      object obj = FDigestAlgAndValue;
      SBUtils.__Global.FreeAndNil(ref obj);
      FDigestAlgAndValue = null;
      obj = FCRLIdentifier;
      SBUtils.__Global.FreeAndNil(ref obj);
      FCRLIdentifier = null;
      base.Destroy();
    }

    public override void Clear()
    {
      base.Clear();
      FDigestAlgAndValue.Clear();
      // Dropping the identifier rather than clearing it returns the object to its constructed
      // state; the digest part is kept and only cleared.
      object obj = FCRLIdentifier;
      SBUtils.__Global.FreeAndNil(ref obj);
      FCRLIdentifier = null;
    }

    public override bool IsEmpty()
    {
      // A missing identifier counts as empty, and this check does not create one.
      return FDigestAlgAndValue.IsEmpty() && (FCRLIdentifier == null || FCRLIdentifier.IsEmpty());
    }

    /// <summary>
    /// Returns false for a null CRL, a digest mismatch or an issuer mismatch; the identifier's
    /// issue time and number are not compared.
    /// </summary>
    public bool IsMatch(TElAbstractCRL ACRL)
    {
      TElXMLCRLRef _this = this;

      if (ACRL == null)
        return false;

      byte[] digest = null;
      try
      {
        int offset;
        offset = 0;
        // Two SaveToBuffer calls, each followed by a SetLength to the resulting offset, leave the
        // CRL's encoded bytes in digest before hashing.
        ACRL.SaveToBuffer(ref digest, ref offset);
        SBUtils.__Global.SetLength(ref digest, offset);
        ACRL.SaveToBuffer(ref digest, ref offset);
        SBUtils.__Global.SetLength(ref digest, offset);
        // The algorithm is re-derived from the stored DigestMethod URI, so the CRL is hashed the
        // way the reference was built.
        digest = SBXMLSec.__Global.CalculateDigest(digest, SBXMLSec.__Global.URIToDigestMethod(_this.DigestAlgAndValue.DigestMethod));
        if (!SBUtils.__Global.CompareMem(_this.DigestAlgAndValue.DigestValue, digest))
          return false;
        TElRelativeDistinguishedName rdn = new TElRelativeDistinguishedName();
        try
        {
          // Reading CRLIdentifier here creates an empty identifier if none was loaded; the issuer
          // comparison is non-strict and string based.
          SBXMLSec.__Global.ExtractRDN(_this.CRLIdentifier.Issuer, rdn);
          if (!SBRDN.__Global.NonstrictCompareRDNAsStrings(rdn, ACRL.Issuer))
            return false;
        }
        finally
        {
          // The RDN is freed on every path, including the early false return.
          object obj = rdn;
          SBUtils.__Global.FreeAndNil(ref obj);
          rdn = null;
        }
      }
      finally
      {
        SBUtils.__Global.ReleaseArray(ref digest);
      }

      return true;
    }

    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      Clear();
      if (Element == null)
        throw new EElXMLAdESError(725003, "No XML element available.");
      // The local name must equal FName ignoring case, and the namespace must match exactly;
      // either mismatch raises error 725009.
      if (!(Element is TElXMLDOMElement && SBStrUtils.__Global.StringToLowerInvariant(((TElXMLDOMElement)Element).LocalName) == SBStrUtils.__Global.StringToLowerInvariant(FName)) ||
        ((TElXMLDOMElement)Element).NamespaceURI != FNamespaceURI)
        throw new EElXMLAdESError(725009, "Invalid XML element.");
      FXMLElement = Element;
      // Both children are optional: a missing DigestAlgAndValue leaves the cleared digest, and a
      // missing CRLIdentifier leaves the identifier null.
      TElXMLDOMElement elem = SBXMLSec.__Global.FindChildElementXAdES(Element, "DigestAlgAndValue", FNamespaceURI);
      if (elem != null)
        FDigestAlgAndValue.LoadFromXML(elem);
      elem = SBXMLSec.__Global.FindChildElementXAdES(Element, "CRLIdentifier", FNamespaceURI);
      if (elem != null)
        this.CRLIdentifier.LoadFromXML(elem);
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      if (Document == null)
        throw new EElXMLAdESError(725002, "No XML document available.");
      TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
      FXMLElement = Element;
      TElXMLDOMElement digestAlgAndValue;
      if (Formatter != null)
      {
        // The digest part is always written, even when empty, and comes before the identifier.
        Formatter.AppendElement(Element, FDigestAlgAndValue, Document);
      }
      else
      {
        digestAlgAndValue = FDigestAlgAndValue.SaveToXML(Document);
        Element.AppendChild(digestAlgAndValue);
      }

      // An identifier that was never created or holds no data adds no child.
      if (FCRLIdentifier != null && !FCRLIdentifier.IsEmpty())
      {
        if (Formatter != null)
        {
          Formatter.AppendElement(Element, FCRLIdentifier, Document);
        }
        else
        {
          digestAlgAndValue = FCRLIdentifier.SaveToXML(Document);
          Element.AppendChild(digestAlgAndValue);
        }
      }

      return Element;
    }


    public TElXMLDigestAlgAndValue DigestAlgAndValue
    {
      get
      {
        return FDigestAlgAndValue;
      }
    }

    public TElXMLCRLIdentifier CRLIdentifier
    {
      get
      {
        TElXMLCRLRef _this = this;
        return _this.GetCRLIdentifier();
      }
      set
      {
        
        // The assigned object is owned from here on: Clear and Destroy free whatever identifier
        // this field holds.
        FCRLIdentifier = value;
      }
    }

    public override TElXMLAdESElement.MetaClass GetMetaClass()
    {
      return TElXMLCRLRef.MetaClass.fInstance;
    }

    /// <summary>
    /// Factory singleton for TElXMLCRLRef; fInstance is built once in the static constructor and is
    /// returned by both Instance and GetMetaClass.
    /// </summary>
    public class MetaClass : TElXMLAdESElement.MetaClass
    {
      internal static readonly TElXMLCRLRef.MetaClass fInstance;

      public MetaClass()
      {
      }

      static MetaClass()
      {
        fInstance = new TElXMLCRLRef.MetaClass();
      }

      public static TElXMLCRLRef.MetaClass Instance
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
          return typeof(TElXMLCRLRef);
        }
      }

      public object @new(short AVersion)
      {
        return new TElXMLCRLRef(AVersion);
      }

      public object @new(short AVersion, string AName)
      {
        return new TElXMLCRLRef(AVersion, AName);
      }

      public override object @new(short AVersion, string AName, bool SupportedV141)
      {
        return new TElXMLCRLRef(AVersion, AName, SupportedV141);
      }
    }
  }

  public class TElXMLCRLRefs : SBUtils.TSBDisposableBase
  {
    private const short DefaultDigestMethod = 1;

    protected System.Collections.ArrayList FCRLRefs;

    protected int GetCount()
    {
      return FCRLRefs.Count;
    }

    protected TElXMLCRLRef GetCRLRef(int Index)
    {
      TElXMLCRLRefs _this = this;
      TElXMLCRLRef result;
      // Valid indexes run from 0 to Count - 1; anything else raises error 724995.
      if (Index >= 0 && Index < _this.Count)
      {
        result = FCRLRefs[Index] as TElXMLCRLRef;
      }
      else
      {
        throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
      }

      return result;
    }

    public TElXMLCRLRefs() : base()
    {
      FCRLRefs = new System.Collections.ArrayList();
    }

    public override void Destroy()
    {
      TElXMLCRLRefs _this = this;
      // Every entry is freed before the list itself is released.
      _this.Clear();
      object obj = FCRLRefs;
      SBUtils.__Global.FreeAndNil(ref obj);
      FCRLRefs = null;
      base.Destroy();
    }

    public int AddCRL(TElAbstractCRL ACRL, short AXAdESVersion)
    {
      TElXMLCRLRefs _this = this;

      return _this.AddCRL(ACRL, DefaultDigestMethod, AXAdESVersion);
    }

    public int AddCRL(TElAbstractCRL ACRL, short DigestMethod, short AXAdESVersion)
    {
      TElXMLCRLRefs _this = this;

      // A null CRL adds nothing and returns -1, the same value Add returns for a null reference.
      if (ACRL == null)
        return -1;
      byte[] digest = null;
      TElXMLCRLRef crlRef;
      try
      {
        int offset;
        offset = 0;
        ACRL.SaveToBuffer(ref digest, ref offset);
        SBUtils.__Global.SetLength(ref digest, offset);
        ACRL.SaveToBuffer(ref digest, ref offset);
        SBUtils.__Global.SetLength(ref digest, offset);
        crlRef = new TElXMLCRLRef(AXAdESVersion);
        // The method code is stored as its URI and also hashes the encoding, so IsMatch can
        // recover the same algorithm from the URI.
        crlRef.DigestAlgAndValue.DigestMethod = SBXMLSec.__Global.DigestMethodToURI(DigestMethod);
        crlRef.DigestAlgAndValue.DigestValue = SBXMLSec.__Global.CalculateDigest(digest, DigestMethod);
        // The first access creates the identifier, which is then filled from the issuer,
        // ThisUpdate and the CRL number extension.
        crlRef.CRLIdentifier.Issuer = SBXMLSec.__Global.FormatRDN(ACRL.Issuer);
        crlRef.CRLIdentifier.IssueTimeUTC = ACRL.ThisUpdate;
        crlRef.CRLIdentifier.Number = ACRL.Extensions.CRLNumber.Number;
        return _this.Add(crlRef);
      }
      finally
      {
        SBUtils.__Global.ReleaseArray(ref digest);
      }
    }

    public int Add(TElXMLCRLRef ACRLRef)
    {
      int result;
      if (ACRLRef != null)
      {
        result = FCRLRefs.Add(ACRLRef);
      }
      else
      {
        result = -1;
      }

      return result;
    }

    public void Insert(int Index, TElXMLCRLRef ACRLRef)
    {
      // Unlike Add, a null reference is inserted as is; Index may range from 0 to Count.
      FCRLRefs.Insert(Index, ACRLRef);
    }

    public void Delete(int Index)
    {
      TElXMLCRLRefs _this = this;

      // The entry is freed before removal, so a reference taken earlier through the indexer must
      // not be used afterwards.
      if (Index >= 0 && Index < _this.Count)
      {
        (FCRLRefs[Index] as TElXMLCRLRef).Free();
        FCRLRefs.RemoveAt(Index);
      }
      else
        throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
    }

    public void Clear()
    {
      int i;
      int stop;
      // The loop runs i from 0 to Count - 1. With three entries, stop starts at 2 and becomes 3,
      // and the body runs for i = 0, 1 and 2; an empty list skips the body.
      stop = FCRLRefs.Count - 1;
      i = 0;
      if (i <= stop)
      {
        stop++;
        do
        {
          (FCRLRefs[i] as TElXMLCRLRef).Free();
          FCRLRefs[i] = null;
          i++;
        } while (!(i == stop));
      }

      FCRLRefs.Clear();
    }


    public int Count
    {
      get
      {
        TElXMLCRLRefs _this = this;
        return _this.GetCount();
      }
    }

    /// <summary>
    /// The indexer is read only and appears under the name CRLRef to other .NET languages.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("CRLRef")]
    public TElXMLCRLRef this[int Index]
    {
      get
      {
        TElXMLCRLRefs _this = this;
        return _this.GetCRLRef(Index);
      }
      
    }
  }
}
