/*
 * Issuer name identifier whose format defaults to the SAML 2.0 entity format and falls back to
 * that format after loading.
 */
using SBXMLCore;

namespace SBXMLSAMLCore
{
  public class TElSAMLIssuerElement : TElSAMLNameIDElement
  {
    public TElSAMLIssuerElement() : base()
    {
      FElementName = "Issuer";
      FFormat = "urn:oasis:names:tc:SAML:2.0:nameid-format:entity";
    }

    public override void LoadFromXML(TElXMLDOMElement Element)
    {
      base.LoadFromXML(Element);
      // An empty or SAML 1.1 unspecified format is replaced by the entity format.
      if ((FFormat == SBStrUtils.__Global.EmptyString) || (FFormat == "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified"))
        FFormat = "urn:oasis:names:tc:SAML:2.0:nameid-format:entity";
    }
  }
}
