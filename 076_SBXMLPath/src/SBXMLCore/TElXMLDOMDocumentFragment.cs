/*
 * Represents a DOM document fragment node: it reports node type 11 and the name
 * "#document-fragment", and its stream hooks do nothing.
 */
namespace SBXMLCore {
    public class TElXMLDOMDocumentFragment : TElXMLDOMNode {
        internal protected override int GetNodeType() {
            return 11;
        }

        internal protected override string GetLocalName() {
            return "#document-fragment";
        }

        internal protected TElXMLDOMDocumentFragment(TElXMLDOMDocument aOwner) : base(aOwner) {
        }

        /// <summary>
        /// Returns false without reading anything, whatever the mode or reload flag.
        /// </summary>
        internal protected override bool ParseFromStream(short Mode, bool aReload) {
            return false;
        }

        internal protected override void InternalSaveToStream(short aMethod) {
        }
    }
}
