/*
 * Models a SAML 2.0 ManageNameIDRequest: the base request plus a required identifier and one
 * change instruction. LoadFromXML takes NameID, or EncryptedID if NameID is missing, as the
 * identifier. It then looks for NewID, NewEncryptedID and Terminate in that order and keeps only
 * the first one found. A missing identifier or a missing instruction raises error 725009.
 * SaveToXML writes the identifier followed by every instruction that is set, and Cleanup frees the
 * owned child objects and resets NewID to EmptyString.
 */
namespace SBXMLSAMLProtocol {
    using SBXMLCore;
    using SBXMLSAMLCore;
    //Used to make a <ManageNameIDRequest> message.
    public class TElSAMLManageNameIDRequestElement : TElSAMLRequestAbstractType {
        /// <summary>
        /// Identifier of the name being managed; it holds either a TElSAMLNameIDElement or a
        /// TElSAMLEncryptedIDElement, both used through TElSAMLID.
        /// </summary>
        protected TElSAMLID FNameID;
        /// <summary>
        /// Plain replacement identifier; EmptyString means absent.
        /// </summary>
        protected string FNewID;
        protected TElSAMLEncryptedElement FNewEncryptedID;
        /// <summary>
        /// Terminate is loaded as a plain TElSAMLElement; only whether it is present matters to the
        /// checks here.
        /// </summary>
        protected TElSAMLElement FTerminate;
        
        void  Cleanup() {
            object Obj = FNameID;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FNameID = (TElSAMLID)Obj;
            Obj = FNewEncryptedID;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FNewEncryptedID = (TElSAMLEncryptedElement)Obj;
            Obj = FTerminate;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FTerminate = (TElSAMLElement)Obj;
            SBUtils.__Global.ReleaseString(ref FNewID);
            // Reassigning EmptyString after ReleaseString restores the absent marker that
            // LoadFromXML and SaveToXML compare against.
            FNewID = SBStrUtils.__Global.EmptyString;
        }

        public TElSAMLManageNameIDRequestElement() {
            FElementName = "ManageNameIDRequest";
            FNewID = SBStrUtils.__Global.EmptyString;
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
            TElXMLDOMElement Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "NameID", "urn:oasis:names:tc:SAML:2.0:assertion");
            if (Child != null) {
                // A NameID child takes priority; EncryptedID is looked for only when NameID is
                // missing.
                FNameID = new TElSAMLNameIDElement();
                FNameID.LoadFromXML(Child);
            } else {
                Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "EncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion");
                if (Child != null) {
                    FNameID = new TElSAMLEncryptedIDElement();
                    FNameID.LoadFromXML(Child);
                }
            }
            if (FNameID == null) {
                throw new EElSAMLError(725009, "Invalid XML element.");
            }
            Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "NewID", "urn:oasis:names:tc:SAML:2.0:protocol");
            if (Child != null) {
                FNewID = Child.TextContent;
            }
            // Child serves as the found flag: once NewID is found, NewEncryptedID and Terminate
            // are not searched, so at most one instruction is loaded.
            if (Child == null) {
                Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "NewEncryptedID", "urn:oasis:names:tc:SAML:2.0:protocol");
                if (Child != null) {
                    FNewEncryptedID = new TElSAMLEncryptedElement();
                    FNewEncryptedID.LoadFromXML(Child);
                }
            }
            if (Child == null) {
                Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "Terminate", "urn:oasis:names:tc:SAML:2.0:protocol");
                if (Child != null) {
                    FTerminate = new TElSAMLElement();
                    FTerminate.LoadFromXML(Child);
                }
            }
            // At least one instruction must have been loaded, so a request that carries only the
            // identifier is rejected.
            if ((FNewID == SBStrUtils.__Global.EmptyString) && (FNewEncryptedID == null) && (FTerminate == null)) {
                throw new EElSAMLError(725009, "Invalid XML element.");
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
            TElXMLDOMElement Child;
            TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
            // NameID must be set before saving, because its SaveToXML is called unconditionally;
            // after a successful LoadFromXML it always is.
            Child = FNameID.SaveToXML(Document, Formatter);
            Result.AppendChild(Child);
            // The setters allow several instructions at once, and each one that is set is written
            // in the order NewID, NewEncryptedID, Terminate.
            if (FNewID != SBStrUtils.__Global.EmptyString) {
                Child = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "NewID");
                Child.TextContent = FNewID;
                Result.AppendChild(Child);
            }
            if (FNewEncryptedID != null) {
                Child = FNewEncryptedID.SaveToXML(Document, Formatter);
                Result.AppendChild(Child);
            }
            if (FTerminate != null) {
                Child = FTerminate.SaveToXML(Document, Formatter);
                Result.AppendChild(Child);
            }
            DoAfterSave(Document, Result);
            return Result;
        }

        /// <summary>
        /// Assigned objects are freed by Cleanup on Clear or Destroy, like the other child objects.
        /// </summary>
        public TElSAMLID NameID {
            get {
                return FNameID;
            }
            set {
                FNameID = value;
            }
        }

        /// <summary>
        /// Assigning EmptyString removes NewID from the output.
        /// </summary>
        public string NewID {
            get {
                return FNewID;
            }
            set {
                FNewID = value;
            }
        }

        public TElSAMLEncryptedElement NewEncryptedID {
            get {
                return FNewEncryptedID;
            }
            set {
                FNewEncryptedID = value;
            }
        }

        public TElSAMLElement Terminate {
            get {
                return FTerminate;
            }
            set {
                FTerminate = value;
            }
        }
    }
}
