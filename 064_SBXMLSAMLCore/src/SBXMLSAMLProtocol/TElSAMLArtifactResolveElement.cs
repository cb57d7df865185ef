/*
 * Represents a SAML 2.0 ArtifactResolve request. On top of the base request data it carries one
 * artifact string, which is read from and written to an Artifact child element in the SAML
 * protocol namespace. LoadFromXML requires that child, while SaveToXML writes it only when the
 * artifact differs from EmptyString.
 */
namespace SBXMLSAMLProtocol {
    using SBXMLCore;
    using SBXMLSAMLCore;
    using SBXMLSAMLProtocol;
    //Used when making a request for an assertion using artifact.
    //The artifact is an opaque string.
    public class TElSAMLArtifactResolveElement : TElSAMLRequestAbstractType {
        /// <summary>
        /// Artifact text; the constructor leaves it unassigned (null) until LoadFromXML or the
        /// Artifact setter fills it.
        /// </summary>
        protected string FArtifact;
        
        void  Cleanup() {
            SBUtils.__Global.ReleaseString(ref FArtifact);
        }

        public TElSAMLArtifactResolveElement() {
            FElementName = "ArtifactResolve";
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
            // The child is looked up by local name and the SAML protocol namespace, and its text
            // is stored as is, with no trimming or validation.
            TElXMLDOMElement Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "Artifact", "urn:oasis:names:tc:SAML:2.0:protocol");
            if (Child != null) {
                FArtifact = Child.TextContent;
            } else {
                throw new EElSAMLError(725009, "Invalid XML element.");
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
            TElXMLDOMElement Child;
            TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
            if (FArtifact != SBStrUtils.__Global.EmptyString) {
                Child = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "Artifact");
                Child.TextContent = FArtifact;
                Result.AppendChild(Child);
            }
            // DoAfterSave runs only after the Artifact child is appended, so it sees the finished
            // element.
            DoAfterSave(Document, Result);
            return Result;
        }

        public string Artifact {
            get {
                return FArtifact;
            }
            set {
                FArtifact = value;
            }
        }
    }
}
