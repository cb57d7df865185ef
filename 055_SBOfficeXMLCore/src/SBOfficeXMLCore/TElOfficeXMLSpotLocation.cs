/*
 * Represents an OXPS SpotLocation element, which carries a page URI and a start point, and
 * converts it to and from XML. LoadFromXML checks the element's name and namespace, then reads the
 * PageURI, StartX and StartY attributes. SaveToXML creates a new element under the namespace's
 * DefaultVersion and writes the same three attributes. Both directions keep the element in
 * FXMLElement and use '.' as the decimal separator, so the numbers do not depend on the current
 * culture.
 */
namespace SBOfficeXMLCore {
using System;
using System.Globalization;
using SBUtils;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;
using SBOfficeCommon;
using static SBUtils.__Global;
using static SBXMLDefs.__Global;

public class TElOfficeXMLSpotLocation : TElXMLCustomElement  {
    private double FStartY;
    private double FStartX;
    private String FPageURI;

    public TElOfficeXMLSpotLocation() : base() {
      FPageURI = EmptyXMLString;
      FStartX = 0;
      FStartY = 0;
    }

    public override void Destroy() {
      ReleaseString(ref FPageURI);
      base.Destroy();
    }

    public override void Clear()
    {
      base.Clear();
      FPageURI = EmptyXMLString;
      FStartX = 0;
      FStartY = 0;
    }

    /// <summary>
    /// Clears before checking, so a rejected element still leaves empty values. The namespace is
    /// matched with IsEqual, while SaveToXML writes DefaultVersion.
    /// </summary>
    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      Clear();

      if (Element == null)
        throw new EElOfficeXMLParseError(734211, "No XML element available");
      if (!(Element is TElXMLDOMElement) || (Element as TElXMLDOMElement).LocalName != "SpotLocation" ||
        !__Global.oxpsSignatureDefinitionsNamespace.IsEqual(Element.NamespaceURI))
        throw new EElOfficeXMLParseError(734210, "Invalid XML element");

      FXMLElement = Element;
      FPageURI = Element.get_AttribStrings("PageURI");
      NumberFormatInfo Format = new NumberFormatInfo();
      Format.NumberDecimalSeparator = ".";

      // An unparsable StartX falls back to 0 instead of throwing. A new NumberFormatInfo keeps ','
      // as the group separator, so with AllowThousands "1,250.5" reads as 1250.5.
      if (!double.TryParse(Element.get_AttribStrings("StartX"), NumberStyles.AllowDecimalPoint | 
        NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite |
        NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite, Format, out FStartX))
      {
        FStartX = 0;
      }

      if (!double.TryParse(Element.get_AttribStrings("StartY"), NumberStyles.AllowDecimalPoint |
        NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite |
        NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite, Format, out FStartY))
      {
        FStartY = 0;
      }
    }

    /// <summary>
    /// Returns the new element without attaching it to Document, leaving its placement to the
    /// caller. 'G' formatting with '.' writes 12.5 as "12.5".
    /// </summary>
    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
      if (Document == null)
        throw new EElOfficeXMLError(734212, "No XML document available");

      TElXMLDOMElement Element;

      Element = Document.CreateElementNS(__Global.oxpsSignatureDefinitionsNamespace.DefaultVersion, "SpotLocation");
      FXMLElement = Element;
      
      Element.set_AttribStrings("PageURI", FPageURI);

      NumberFormatInfo Format = new NumberFormatInfo();
      Format.NumberDecimalSeparator = ".";

      Element.set_AttribStrings("StartX", string.Format(Format, "{0:G}", FStartX));
      Element.set_AttribStrings("StartY", string.Format(Format, "{0:G}", FStartY));

      return Element;
    }

    public string PageURI {
      get {
        return FPageURI;
      }
      set {
        FPageURI = value;
      }
    }

    public double StartX {
      get {
        return FStartX;
      }
      set {
        FStartX = value;
      }
    }

    public double StartY {
      get {
        return FStartY;
      }
      set {
        FStartY = value;
      }
    }
  }
}
