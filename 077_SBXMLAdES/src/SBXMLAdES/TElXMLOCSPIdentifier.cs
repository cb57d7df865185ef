/*
 * Represents an OCSP identifier holding a responder ID, a production time and an optional URI as
 * strings, plus a responder ID type. The XAdES version fixed at construction decides how the
 * responder ID is shaped. For versions 1 and 2 it is plain text inside ResponderID; for any other
 * version it is wrapped in a ByName or ByKey child chosen by ResponderIDType. LoadFromXML resets
 * the object before filling it from an element, SaveToXML rebuilds the same structure with or
 * without a formatter, and ProducedAtUTC converts the stored string on every access.
 */
using System;
using SBUtils;
using SBSharedResource;


using SBStrUtils;
using SBXMLUtils;
using SBXMLDefs;
using SBXMLCore;

namespace SBXMLAdES
{
  public class TElXMLOCSPIdentifier : TElXMLAdESElement
  {
    /// <summary>
    /// These are the version codes that use the plain-text ResponderID form and reject setting
    /// ResponderIDType.
    /// </summary>
    private const short FirstXAdESVersion = 1;
    private const short SecondXAdESVersion = 2;
    /// <summary>
    /// These are the values of FResponderIDType; on save, any value other than ResponderIDByKey is
    /// written as ByName.
    /// </summary>
    private const short ResponderIDByName = 1;
    private const short ResponderIDByKey = 2;
    private const short TextTypeDefault = 0;

    protected string FResponderID;
    protected string FProducedAt;
    protected string FURI;
    protected short FResponderIDType;

    /// <summary>
    /// Parses on each call, so the result always follows the current ProducedAt string.
    /// </summary>
    protected DateTime GetProducedAtUTC()
    {
      return SBXMLUtils.__Global.XMLStringToDateTime(FProducedAt);
    }

    /// <summary>
    /// Replaces ProducedAt with the XML string form of the value; the getter parses it back.
    /// </summary>
    protected void SetProducedAtUTC(DateTime Value)
    {
      FProducedAt = SBXMLUtils.__Global.DateTimeToXMLString(Value);
    }

    protected void SetResponderIDType(short Value)
    {
      // Raises error 726279 for versions 1 and 2, whose ResponderID has no ByName/ByKey form;
      // other versions accept any value unchecked.
      if (FVersion == FirstXAdESVersion || FVersion == SecondXAdESVersion)
        throw new EElXMLAdESError(726279, "Property not supported in specified XAdES version.");
      FResponderIDType = Value;
    }

    public TElXMLOCSPIdentifier(short AVersion) : this(AVersion, "OCSPIdentifier", false)
    {
    }


    public TElXMLOCSPIdentifier(short AVersion, string AName) : this(AVersion, AName, false)
    {
    }


    public TElXMLOCSPIdentifier(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
    {
      FResponderID = SBXMLDefs.__Global.EmptyXMLString;
      FProducedAt = SBXMLDefs.__Global.EmptyXMLString;
      FURI = SBXMLDefs.__Global.EmptyXMLString;
      // ByName is the default, so a new or cleared identifier saves its responder as ByName.
      FResponderIDType = ResponderIDByName;
    }

    public override void Destroy()
    {
      SBUtils.__Global.ReleaseString(ref FResponderID);
      SBUtils.__Global.ReleaseString(ref FProducedAt);
      SBUtils.__Global.ReleaseString(ref FURI);
      base.Destroy();
    }

    public override void Clear()
    {
      base.Clear();
      FResponderID = SBXMLDefs.__Global.EmptyXMLString;
      FProducedAt = SBXMLDefs.__Global.EmptyXMLString;
      FURI = SBXMLDefs.__Global.EmptyXMLString;
      FResponderIDType = ResponderIDByName;
    }

    public override bool IsEmpty()
    {
      // A null string counts as empty, and ResponderIDType is ignored, so an identifier with only
      // a changed type still reports empty.
      return (FResponderID == null ? 0 : FResponderID.Length) == 0 && (FProducedAt == null ? 0 : FProducedAt.Length) == 0 && (FURI == null ? 0 : FURI.Length) == 0;
    }

    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      TElXMLDOMElement elem;
      // Clear runs before validation, so a rejected element still leaves the fields reset, and
      // absent children leave them empty.
      Clear();
      if (Element == null)
        throw new EElXMLAdESError(725003, "No XML element available.");
      if (!(Element is TElXMLDOMElement && SBStrUtils.__Global.StringToLowerInvariant(((TElXMLDOMElement)Element).LocalName) == SBStrUtils.__Global.StringToLowerInvariant(FName)) ||
        ((TElXMLDOMElement)Element).NamespaceURI != FNamespaceURI)
        throw new EElXMLAdESError(725009, "Invalid XML element.");
      FXMLElement = Element;
      // The URI comes from the attribute on this element itself, not from a child.
      FURI = Element.get_AttribStrings("URI");
      elem = SBXMLSec.__Global.FindChildElementXAdES(Element, "ResponderID", FNamespaceURI);
      if (elem != null)
      {
        if (FVersion == FirstXAdESVersion || FVersion == SecondXAdESVersion)
          FResponderID = SBXMLUtils.__Global.GetStrictTextFromXMLElement(elem);
        else
        {
          // For later versions ByName is searched first and the type is set back to ByName; a
          // ByName child wins even if ByKey is also present.
          TElXMLDOMElement child = SBXMLSec.__Global.FindChildElementXAdES(elem, "ByName", FNamespaceURI);
          FResponderIDType = ResponderIDByName;
          if (child != null)
            FResponderID = SBXMLUtils.__Global.GetStrictTextFromXMLElement(child);
          else
          {
            // Only a ByKey match changes the type. Example: a ResponderID with just a ByKey child
            // yields type 2 and that child's text. With neither child, the non-strict text of
            // ResponderID itself is used.
            child = SBXMLSec.__Global.FindChildElementXAdES(elem, "ByKey", FNamespaceURI);
            if (child != null)
            {
              FResponderIDType = ResponderIDByKey;
              FResponderID = SBXMLUtils.__Global.GetStrictTextFromXMLElement(child);
            }
            else
              FResponderID = SBXMLUtils.__Global.GetTextFromXMLElement(elem);
          }
        }
      }
      elem = SBXMLSec.__Global.FindChildElementXAdES(Element, "ProducedAt", FNamespaceURI);
      if (elem != null)
        FProducedAt = SBStrUtils.__Global.StringTrim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(elem));
    }

    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      if (Document == null)
        throw new EElXMLAdESError(725002, "No XML document available.");
      TElXMLDOMElement elem, parent;
      TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
      FXMLElement = Element;
      // The URI attribute is written only when non-empty, while the ResponderID and ProducedAt
      // elements are always written, even with empty text.
      if ((FURI == null ? 0 : FURI.Length) > 0)
        Element.set_AttribStrings("URI", FURI);
      if (FVersion == FirstXAdESVersion || FVersion == SecondXAdESVersion)
      {
        parent = Document.CreateElementNS(FNamespaceURI, "ResponderID");
        if (Formatter != null)
          Formatter.AppendElementWithText(Element, parent, FResponderID, TextTypeDefault);
        else
        {
          SBXMLUtils.__Global.AddTextToXMLElement(FResponderID, parent);
          Element.AppendChild(parent);
        }
      }
      else
      {
        parent = Document.CreateElementNS(FNamespaceURI, "ResponderID");
        // Push and Pop are guarded by the same Formatter check, so they stay balanced around the
        // work on the nested ByKey/ByName child.
        if (Formatter != null)
          Formatter.Push(Element);
        if (FResponderIDType == ResponderIDByKey)
          elem = Document.CreateElementNS(FNamespaceURI, "ByKey");
        else
          elem = Document.CreateElementNS(FNamespaceURI, "ByName");
        if (Formatter != null)
          Formatter.AppendElementWithText(parent, elem, FResponderID, TextTypeDefault);
        else
        {
          SBXMLUtils.__Global.AddTextToXMLElement(FResponderID, elem);
          parent.AppendChild(elem);
        }
        if (Formatter != null)
        {
          Formatter.Pop();
          Formatter.AppendElement(Element, parent);
        }
        else
          Element.AppendChild(parent);
      }
      // ProducedAt is written last in both version branches, after ResponderID.
      parent = Document.CreateElementNS(FNamespaceURI, "ProducedAt");
      if (Formatter != null)
        Formatter.AppendElementWithText(Element, parent, FProducedAt, TextTypeDefault);
      else
      {
        SBXMLUtils.__Global.AddTextToXMLElement(FProducedAt, parent);
        Element.AppendChild(parent);
      }
      return Element;
    }


    public string ResponderID
    {
      get
      {
        return FResponderID;
      }
      set
      {
        
        FResponderID = value;
      }
    }

    public string ProducedAt
    {
      get
      {
        return FProducedAt;
      }
      set
      {
        
        FProducedAt = value;
      }
    }

    public DateTime ProducedAtUTC
    {
      get
      {
        TElXMLOCSPIdentifier _this = this;

        return _this.GetProducedAtUTC();
      }
      set
      {
        TElXMLOCSPIdentifier _this = this;

        _this.SetProducedAtUTC(value);
      }
    }

    public string URI
    {
      get
      {
        return FURI;
      }
      set
      {
        
        FURI = value;
      }
    }

    public short ResponderIDType
    {
      get
      {
        return FResponderIDType;
      }
      // Goes through SetResponderIDType so the version check applies; the ResponderID setter has
      // no such check.
      set
      {
        TElXMLOCSPIdentifier _this = this;

        _this.SetResponderIDType(value);
      }
    }

    public override TElXMLAdESElement.MetaClass GetMetaClass()
    {
      return TElXMLOCSPIdentifier.MetaClass.fInstance;
    }

    /// <summary>
    /// Singleton factory for TElXMLOCSPIdentifier, built once by the static constructor.
    /// </summary>
    public class MetaClass : TElXMLAdESElement.MetaClass
    {
      internal static readonly TElXMLOCSPIdentifier.MetaClass fInstance;

      public MetaClass()
      {
      }

      static MetaClass()
      {
        fInstance = new TElXMLOCSPIdentifier.MetaClass();
      }

      public static TElXMLOCSPIdentifier.MetaClass Instance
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
          return typeof(TElXMLOCSPIdentifier);
        }
      }

      public object @new(short AVersion)
      {
        return new TElXMLOCSPIdentifier(AVersion);
      }

      public object @new(short AVersion, string AName)
      {
        return new TElXMLOCSPIdentifier(AVersion, AName);
      }

      public override object @new(short AVersion, string AName, bool SupportedV141)
      {
        return new TElXMLOCSPIdentifier(AVersion, AName, SupportedV141);
      }
    }
  }
}
