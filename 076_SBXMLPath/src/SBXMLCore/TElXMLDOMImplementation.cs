/*
 * Creates standalone document types and new documents with a root element, and reports which
 * features are supported. CreateDocument links the new document to this implementation and adopts
 * an optional document type before adding the root. It rejects a root with an empty name.
 */
using System;

namespace SBXMLCore {
    public class TElXMLDOMImplementation {
        public bool HasFeature(string Feature, string Version) {
            // True only for the feature "xml" in any letter case with a version of exactly "1.0",
            // "1.1" or "2.0"; for example, ("XML", "2.0") gives true and ("xml", "3.0") gives
            // false.
            return ((Version == "1.0" || Version == "1.1" || Version == "2.0") && (SBStrUtils.__Global.StringToLowerInvariant(Feature) == "xml"));
        }

        public TElXMLDOMDocumentType CreateDocumentType(string QualifiedName, string PublicID, string SystemID) {
            // The type starts with no owner document and an empty internal subset until
            // CreateDocument adopts it.
            return new TElXMLDOMDocumentType(null, QualifiedName, PublicID, SystemID, "");
        }

        public TElXMLDOMDocumentType CreateDocumentType(string QualifiedName, string PublicID, string SystemID, string InternalSubset) {
            return new TElXMLDOMDocumentType(null, QualifiedName, PublicID, SystemID, InternalSubset);
        }

        public TElXMLDOMDocument CreateDocument(string NamespaceURI, string QualifiedName, TElXMLDOMDocumentType DocType) {
            TElXMLDOMDocument result = new TElXMLDOMDocument();
            result.fImplementation = this;
            if (DocType != null) {
                // The owner is set before the subset is reapplied and the type is appended, so the
                // type comes ahead of the root element.
                DocType.fOwnerDocument = result;
                DocType.SetInternalSubset(DocType.fInternalSubset);
                result.AppendChild(DocType);
            }

            result.AppendChild(result.CreateElementNS(NamespaceURI, QualifiedName));
            // The root is already appended when this check runs, so throwing here discards the
            // whole new document.
            if ((result.DocumentElement.fNodeName == null) || (result.DocumentElement.fNodeName.Length == 0)) {
                throw new EXMLDOMSyntax(725043, "CreateDocument w/ empty root tag name");
            }

            return result;
        }
    }
}
