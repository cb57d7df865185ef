/*
 * Models the SAML 2.0 Scoping element used inside an AuthnRequest: an optional non-negative
 * ProxyCount, an optional IDPList child and any number of RequesterID strings. Unlike the request
 * classes, it checks and builds its own XML element instead of going through the base load and
 * save. LoadFromXML clears the previous state first, so reloading replaces rather than appends.
 * The RequesterIDs list object lives for the whole instance: Clear only empties it, and Destroy
 * frees it.
 */
namespace SBXMLSAMLProtocol {
    using SBStringList;
    using SBXMLCore;
    using SBXMLSAMLCore;
    //
    //Used when making a <AuthnRequest>. Through IDP List, it is possible
    //to find proxies, possibly capable of doing authentication.
    //
    public class TElSAMLScopingElement : TElSAMLElement {
        /// <summary>
        /// -1 means ProxyCount is absent; otherwise the value is 0 or more.
        /// </summary>
        protected int FProxyCount;
        protected TElSAMLIDPListElement FIDPList;
        /// <summary>
        /// Created once in the constructor, and emptied rather than recreated by Cleanup.
        /// </summary>
        protected TElStringList FRequesterIDs;
        
        private void  Cleanup() {
            object Obj = FIDPList;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FIDPList = (TElSAMLIDPListElement)Obj;
            // The list is emptied in place, so a reference obtained from RequesterIDs stays valid
            // after Clear.
            FRequesterIDs.Clear();
            FProxyCount = -1;
        }

        protected void  SetProxyCount(int Value) {
            // Negative values throw and 0 is accepted, so -1 comes back only through Cleanup.
            if (Value < 0) {
                throw new EElSAMLError("Invalid attribute value");
            }
            FProxyCount = Value;
        }

        public TElSAMLScopingElement() {
            FRequesterIDs = new TElStringList();
            FProxyCount = -1;
        }

        public override void  Destroy() {
            Cleanup();
            // The list is freed only here, after Cleanup; Cleanup must run first because it calls
            // FRequesterIDs.Clear.
            object Obj = FRequesterIDs;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FRequesterIDs = (TElStringList)Obj;
            base.Destroy();
        }

        public override void  Clear() {
            Cleanup();
            base.Clear();
        }

        public override void  LoadFromXML(TElXMLDOMElement Element) {
            if (Element == null) {
                throw new EElSAMLError(725003, "No XML element available.");
            }
            // Only the local name is checked, not the element's namespace.
            if (Element.LocalName != "Scoping") {
                throw new EElSAMLError(725009, "Invalid XML element.");
            }
            // Clearing before reading keeps RequesterIDs from earlier loads out of the result and
            // frees any earlier IDPList.
            Clear();
            FXMLElement = Element;
            TElXMLDOMNode Node = Element.Attributes.GetNamedItem("ProxyCount");
            if (Node != null) {
                SetProxyCount(SBStrUtils.__Global.StrToInt(((TElXMLDOMAttr)Node).Value));
            }
            TElXMLDOMElement Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "IDPList", "urn:oasis:names:tc:SAML:2.0:protocol");
            if (Child != null) {
                FIDPList = new TElSAMLIDPListElement();
                FIDPList.LoadFromXML(Child);
            }
            TElXMLNamespaceMap Map = new TElXMLNamespaceMap();
            TElXMLNodeSet Nodes = null;
            try {
                Map.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
                // Selects RequesterID children in the protocol namespace through the samlp prefix
                // registered in Map; the finally block frees both the node set and the map even if
                // reading fails.
                Nodes = Element.SelectNodes("samlp:RequesterID", Map);
                if (Nodes != null) {
                    for (int i = 0; i <= Nodes.Count - 1; i++) {
                        FRequesterIDs.Add(((TElXMLDOMElement)Nodes[i]).TextContent);
                    }
                }
            } finally {
                object Obj = Nodes;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Obj = Map;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
            // Neither base.SaveToXML nor DoAfterSave is called. The element is built directly:
            // ProxyCount first, then IDPList, then one RequesterID element per list entry in list
            // order.
            TElXMLDOMElement Result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "Scoping");
            if (FProxyCount != -1) {
                Result.SetAttribute("ProxyCount", SBStrUtils.__Global.IntToStr(FProxyCount));
            }
            TElXMLDOMElement Child;
            if (FIDPList != null) {
                Child = FIDPList.SaveToXML(Document, Formatter);
                Result.AppendChild(Child);
            }
            for (int i = 0; i <= FRequesterIDs.Count - 1; i++) {
                Child = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "RequesterID");
                Child.TextContent = FRequesterIDs[i];
                Result.AppendChild(Child);
            }
            return Result;
        }

        /// <summary>
        /// The setter throws on negative values, so this property cannot mark ProxyCount absent.
        /// </summary>
        public int ProxyCount {
            get {
                return FProxyCount;
            }
            set {
                SetProxyCount(value);
            }
        }

        public TElSAMLIDPListElement IDPList {
            get {
                return FIDPList;
            }
            set {
                FIDPList = value;
            }
        }

        /// <summary>
        /// Read-only property; callers add or remove IDs on the returned list itself.
        /// </summary>
        public TElStringList RequesterIDs {
            get {
                return FRequesterIDs;
            }
        }
    }
}
