/*
 * Represents a SAML 2.0 ArtifactResponse: the base status-response data plus one extra DOM element
 * carried verbatim. LoadFromXML takes the first child element whose local name is not in
 * FBaseElementNames. SaveToXML appends that same DOM node after the base content.
 */
namespace SBXMLSAMLProtocol {
    using SBXMLCore;
    using SBXMLSAMLCore;
    //Contains status information along with one protocol message element.
    public class TElSAMLArtifactResponseElement : TElSAMLStatusResponseType {
        /// <summary>
        /// Foreign-content element kept as a raw DOM node; Cleanup only drops the reference and
        /// does not free it.
        /// </summary>
        protected TElXMLDOMElement FOptional;
        
        void  Cleanup() {
            FOptional = null;
        }

        public TElSAMLArtifactResponseElement() {
            FElementName = "ArtifactResponse";
        }
        
        public override void  Destroy() {
            Cleanup();
            base.Destroy();
        }

        public override void  Clear() {
            Cleanup();
            base.Clear();
        }

        public override void  LoadFromXML(TElXMLDOMElement Element) {
            base.LoadFromXML(Element);
            // Walks children in document order, skipping text and other non-element nodes, and
            // compares by local name only, ignoring the namespace. For example, with children
            // Issuer, Status and Response, and with Issuer and Status in FBaseElementNames,
            // Response becomes FOptional and the loop stops there.
            for (TElXMLDOMNode i = Element.FirstChild; i != null; i = i.NextSibling) {
                if (i is TElXMLDOMElement) {
                    bool Child = false;
                    int Count = (FBaseElementNames != null) ? FBaseElementNames.Length : 0;
                    for (int j = 0; j <= Count - 1; j++) {
                        if (SBStrUtils.__Global.StringEquals(i.LocalName, FBaseElementNames[j])) {
                            Child = true;
                            break;
                        }
                    }
                    if (!Child) {
                        FOptional = i as TElXMLDOMElement;
                        break;
                    }
                }
            }
            // A response that holds only base elements is rejected with code 725009.
            if (FOptional == null) {
                throw new EElSAMLError(725009, "Invalid XML element.");
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
            TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
            if (FOptional != null) {
                Result.AppendChild(FOptional);
            }
            DoAfterSave(Document, Result);
            return Result;
        }

        public TElXMLDOMElement Optional {
            get {
                return FOptional;
            }
            set {
                FOptional = value;
            }
        }
    }
}
