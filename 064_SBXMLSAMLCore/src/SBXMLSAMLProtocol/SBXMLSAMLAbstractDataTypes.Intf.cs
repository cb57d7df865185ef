/*
 * Reads and writes SAML 2.0 protocol requests. TElSAMLRequestAbstractType handles the parts every
 * request shares: the ID, Version and IssueInstant attributes, the optional Destination and
 * Consent attributes, and the optional Issuer, Signature and Extensions children.
 * TElSAMLExtensionsElement only keeps the raw Extensions DOM element. GetInstance picks a concrete
 * request class from the root element's local name, and the caller then calls LoadFromXML on it.
 * Signature work goes to the inherited FHandler, but only when it is a TElSAMLSignatureHandler:
 * LoadFromXML calls Unprotect, and DoAfterSave calls Protect. Clear and Destroy both run Cleanup,
 * which frees the child objects this element owns.
 */
namespace SBXMLSAMLProtocol
{
    /// <summary>
    /// Extension point for protocol-specific settings and properties.
    /// </summary>
    /// <remarks>There are no properties or settings in this class, its only purpose is to be subclassed on protocol-level.</remarks>
    /// <important>
    /// You should avoid using this type of elements in your applications. 
    /// Refer to the ExtensionElements section of the object model overview for the detailed description of the right way to use extensions.
    /// </important>
    public class TElSAMLExtensionsElement : SBXMLSAMLCore.TElSAMLElement
    {
        /// <summary>
        /// Does not parse any children. After the name check and Clear, the whole Extensions
        /// subtree is kept only as the stored DOM element.
        /// </summary>
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            if (Element == null)
                throw new SBXMLSAMLCore.EElSAMLError(725003, "No XML element available.");

            // Only the local name is compared, so an element named Extensions in any namespace is
            // accepted.
            if (Element.LocalName != (string)"Extensions")
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            // Clear runs before the new element is stored, so state from an earlier load does not
            // survive.
            this.Clear();
            this.FXMLElement = Element;
        }
    }

    /// <summary>
    /// Abstract base class for request entities.
    /// </summary>
    /// <remarks>Contains properties that are common to all SAML 2.0 request element classes.</remarks>
    public class TElSAMLRequestAbstractType : SBXMLSAMLCore.TElSAMLElement
    {
        /// <summary>
        /// The local name LoadFromXML expects and SaveToXML writes. The constructor leaves it null,
        /// so it must be set through ElementName before either call, or every load is rejected.
        /// </summary>
        protected string FElementName;
        /// <summary>
        /// Becomes true when a loaded element has a Signature child. When true, DoAfterSave signs
        /// the output.
        /// </summary>
        protected bool FSigned;
        protected string FID;
        protected string FVersion;
        protected System.DateTime FIssueInstant;
        protected string FDestination;
        protected string FConsent;
        protected SBXMLSAMLCore.TElSAMLIssuerElement FIssuer;
        /// <summary>
        /// Has no public setter and is only filled by LoadFromXML. Cleanup frees it, and SaveToXML
        /// does not write it.
        /// </summary>
        protected SBXMLSig.TElXMLSignature FSignature;
        protected TElSAMLExtensionsElement FExtensions;

        /// <summary>
        /// Releases the strings and frees the Issuer, Signature and Extensions objects, because
        /// this element owns them. FElementName and FIssueInstant are not touched, so a cleared
        /// element keeps its expected name for the next load.
        /// </summary>
        private void Cleanup()
        {
            SBUtils.__Global.ReleaseString(ref this.FID);
            SBUtils.__Global.ReleaseString(ref this.FVersion);
            SBUtils.__Global.ReleaseString(ref this.FDestination);
            SBUtils.__Global.ReleaseString(ref this.FConsent);
            {
                // FreeAndNil takes a ref object, so the field goes through an object local and the
                // nulled result is cast back into the field.
                object Obj = this.FIssuer;
                SBUtils.__Global.FreeAndNil(ref Obj);
                this.FIssuer = (SBXMLSAMLCore.TElSAMLIssuerElement)Obj;
            }
            {
                object Obj = this.FSignature;
                SBUtils.__Global.FreeAndNil(ref Obj);
                this.FSignature = (SBXMLSig.TElXMLSignature)Obj;
            }
            {
                object Obj = this.FExtensions;
                SBUtils.__Global.FreeAndNil(ref Obj);
                this.FExtensions = (TElSAMLExtensionsElement)Obj;
            }
            // Resets the flag so a cleared element is not signed again on its next save.
            this.FSigned = false;
        }

        /// <summary>
        /// Signs the element that was just saved, and only when Signed is true and the handler is a
        /// TElSAMLSignatureHandler. SaveToXML in this class does not call it, so the caller must
        /// call it after saving.
        /// </summary>
        protected void DoAfterSave(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLDOMElement Res)
        {
            if (this.FSigned && ((object)this.FHandler != null) && (this.FHandler is SBXMLSAMLCore.TElSAMLSignatureHandler))
                this.FHandler.Protect(Document, Res);
        }

        /// <summary>
        /// A new request starts with Version "2.0", an empty Consent and a fresh ID from
        /// GenerateID. IssueInstant keeps the default DateTime value until it is set.
        /// </summary>
        public TElSAMLRequestAbstractType()
        {
            this.FVersion = "2.0";
            this.FConsent = SBStrUtils.__Global.EmptyString;
            this.FSigned = false;
            this.FID = SBXMLSAMLCore.__Global.GenerateID();
        }

        /// <summary>
        /// FElementName is released only here, not in Cleanup, so Clear keeps it.
        /// </summary>
        public override void Destroy()
        {
            this.Cleanup();

            SBUtils.__Global.ReleaseString(ref this.FElementName);

            base.Destroy();
        }

        /// <summary>
        /// Creates a particular entity depending on the type provided by the given XML document.
        /// </summary>
        /// <param name="Doc">The XML document containing the entity to be loaded.</param>
        /// <returns></returns>
        public static TElSAMLRequestAbstractType GetInstance(SBXMLCore.TElXMLDOMDocument Doc)
        {
            // Takes the document root without a null check and matches only its local name,
            // ignoring the namespace. The result is an empty instance that the caller must still
            // load. For example, a root named LogoutRequest gives a new
            // TElSAMLLogoutRequestElement.
            SBXMLCore.TElXMLDOMElement Root = Doc.DocumentElement;
            TElSAMLRequestAbstractType Result = null;
            if (Root.LocalName == (string)"AssertionIDRequest")
            {
                Result = new TElSAMLAssertionIDRequestElement();
            }
            else if (Root.LocalName == (string)"SubjectQuery")
            {
                Result = new TElSAMLSubjectQueryElement();
            }
            else if (Root.LocalName == (string)"AuthnQuery")
            {
                Result = new TElSAMLAuthnQueryElement();
            }
            else if ((Root.LocalName == (string)"AttributeQuery"))
            {
                Result = new TElSAMLAttributeQueryElement();
            }
            else if ((Root.LocalName == (string)"AuthzDecisionQuery"))
            {
                Result = new TElSAMLAuthzDecisionQueryElement();
            }
            else if ((Root.LocalName == (string)"AuthnRequest"))
            {
                Result = new TElSAMLAuthnRequestElement();
            }
            else if ((Root.LocalName == (string)"ManageNameIDRequest"))
            {
                Result = new TElSAMLManageNameIDRequestElement();
            }
            else if ((Root.LocalName == (string)"LogoutRequest"))
            {
                Result = new TElSAMLLogoutRequestElement();
            }
            else if ((Root.LocalName == (string)"NameIDMappingRequest"))
            {
                Result = new TElSAMLNameIDMappingRequestElement();
            }
            else if ((Root.LocalName == (string)"ArtifactResolve"))
            {
                Result = new TElSAMLArtifactResolveElement();
            }
            else
            {
                // Any other root name, including Response, gives null, so callers must check the
                // result.
                Result = null;
            }
            return Result;
        }

        public override void Clear()
        {
            // Frees this class's owned objects first, then lets the base class reset its own
            // state.
            this.Cleanup();
            base.Clear();
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            if (Element == null)
                throw new SBXMLSAMLCore.EElSAMLError(725003, "No XML element available.");

            // FElementName is checked before Clear, so a wrong element is rejected before any
            // existing state is touched.
            if (Element.LocalName != (string)this.FElementName)
                throw new SBXMLSAMLCore.EElSAMLError(725009, "Invalid XML element.");

            // Everything is cleared before parsing starts. If a later attribute is missing, the
            // exception leaves the object only partly filled.
            this.Clear();
            this.FXMLElement = Element;

            // ID, Version and IssueInstant are required. If any one is absent, loading stops with
            // an EElSAMLError.
            SBXMLCore.TElXMLDOMNode Node = Element.Attributes.GetNamedItem("ID");
            if (Node != null)
                this.FID = (Node as SBXMLCore.TElXMLDOMAttr).Value;
            else
                throw new SBXMLSAMLCore.EElSAMLError("Missing required attribute");

            Node = Element.Attributes.GetNamedItem("Version");
            if (Node != null)
                this.FVersion = (Node as SBXMLCore.TElXMLDOMAttr).Value;
            else
                throw new SBXMLSAMLCore.EElSAMLError("Missing required attribute");

            Node = Element.Attributes.GetNamedItem("IssueInstant");
            if (Node != null)
                this.FIssueInstant = SBXMLUtils.__Global.XMLStringToDateTime((Node as SBXMLCore.TElXMLDOMAttr).Value);
            else
                throw new SBXMLSAMLCore.EElSAMLError("Missing required attribute");

            // Destination and Consent are optional. When absent, the values left by Clear stay in
            // place.
            Node = Element.Attributes.GetNamedItem("Destination");
            if (Node != null)
                this.FDestination = (Node as SBXMLCore.TElXMLDOMAttr).Value;

            Node = Element.Attributes.GetNamedItem("Consent");
            if (Node != null)
                this.FConsent = (Node as SBXMLCore.TElXMLDOMAttr).Value;

            // Issuer is looked up in the assertion namespace, while Extensions is looked up in the
            // protocol namespace.
            SBXMLCore.TElXMLDOMElement ChildElement = SBXMLSAMLCore.__Global.FindChildElement(Element, "Issuer", "urn:oasis:names:tc:SAML:2.0:assertion");
            if (ChildElement != null)
            {
                this.FIssuer = new SBXMLSAMLCore.TElSAMLIssuerElement();
                this.FIssuer.LoadFromXML(ChildElement);
            }

            ChildElement = SBXMLSAMLCore.__Global.FindChildElement(Element, "Signature", "http://www.w3.org/2000/09/xmldsig#");
            if (ChildElement != null)
            {
                // Marks the request as signed so that a later DoAfterSave signs it again.
                this.FSigned = true;
                this.FSignature = new SBXMLSig.TElXMLSignature();
                this.FSignature.LoadFromXML(ChildElement);

                if ((this.FHandler != null) && (this.FHandler is SBXMLSAMLCore.TElSAMLSignatureHandler))
                {
                    // Unprotect is given the whole request element. If it returns false, loading
                    // throws. Its out value overwrites ChildElement but is not used, because
                    // ChildElement is reassigned just below. Without a signature handler, the
                    // signature is parsed but not checked here.
                    if (!this.FHandler.Unprotect(Element.OwnerDocument, Element, out ChildElement))
                        throw new SBXMLSAMLCore.EElSAMLError("Element signature is invalid");
                }
            }

            ChildElement = SBXMLSAMLCore.__Global.FindChildElement(Element, "Extensions", "urn:oasis:names:tc:SAML:2.0:protocol");
            if (ChildElement != null)
            {
                this.FExtensions = new TElSAMLExtensionsElement();
                this.FExtensions.LoadFromXML(ChildElement);
            }
        }

        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            // The root is created in the protocol namespace under FElementName.
            SBXMLCore.TElXMLDOMElement MainPart = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", this.FElementName);
            // Declares the assertion namespace prefix from NSMap on the root, so the Issuer child
            // can use that prefix without declaring it itself.
            MainPart.SetAttributeNS("", (string)("xmlns:" + SBXMLSAMLCore.__Global.NSMap.FindPrefix("urn:oasis:names:tc:SAML:2.0:assertion")), "urn:oasis:names:tc:SAML:2.0:assertion");
            MainPart.SetAttribute("ID", this.FID);
            MainPart.SetAttribute("Version", this.FVersion);
            MainPart.SetAttribute("IssueInstant", SBXMLSAMLCore.__Global.DateTimeToString(this.FIssueInstant));
            // Destination is left out when it is unset or empty, Consent when it equals the empty string.
            if (!string.IsNullOrEmpty(this.FDestination))
                MainPart.SetAttribute("Destination", this.FDestination);
            if (this.FConsent != SBStrUtils.__Global.EmptyString)
                MainPart.SetAttribute("Consent", this.FConsent);

            SBXMLCore.TElXMLDOMElement ChildElement;
            // Children are written in the order Issuer, then Extensions. A stored Signature is not
            // written here.
            if (this.FIssuer != null)
            {
                ChildElement = this.FIssuer.SaveToXML(Document, Formatter);
                MainPart.AppendChild(ChildElement);
            }

            if (this.FExtensions != null)
            {
                ChildElement = this.FExtensions.SaveToXML(Document, Formatter);
                MainPart.AppendChild(ChildElement);
            }

            return MainPart;
        }

        /// <summary>
        /// The type of this particular element.
        /// </summary>
        /// <important>
        /// This is an internal property. Do not use it unless you fully know what you are doing.
        /// </important>
        public string ElementName
        {
            get
            {
                return this.FElementName;
            }

            set
            {
                // Changing the name also changes which element LoadFromXML accepts.
                this.FElementName = value;
            }
        }

        /// <summary>
        /// Indicates whether the message must be signed.
        /// </summary>
        public bool Signed
        {
            get
            {
                return this.FSigned;
            }

            set
            {
                // Setting this to true makes DoAfterSave sign the saved output, provided a
                // signature handler is attached.
                this.FSigned = value;
            }
        }

        /// <summary>
        /// Gets and sets the message ID.
        /// </summary>
        public string ID
        {
            get
            {
                return this.FID;
            }

            set
            {
                this.FID = value;
            }
        }

        /// <summary>
        /// Contains and sets SAML version.
        /// </summary>
        public string Version
        {
            get
            {
                return this.FVersion;
            }

            set
            {
                this.FVersion = value;
            }
        }

        /// <summary>
        /// Gets and sets issue timestamp.
        /// </summary>
        public System.DateTime IssueInstant
        {
            get
            {
                return this.FIssueInstant;
            }

            set
            {
                this.FIssueInstant = value;
            }
        }

        /// <summary>
        /// Gets and sets the destination address for the request.
        /// </summary>
        public string Destination
        {
            get
            {
                return this.FDestination;
            }

            set
            {
                this.FDestination = value;
            }
        }

        /// <summary>
        /// This element specifies whether and how the user agent has been involved in the system's obtaining consent to the information contained in the SAML message.
        /// </summary>
        public string Consent
        {
            get
            {
                return this.FConsent;
            }

            set
            {
                this.FConsent = value;
            }
        }
        /// <summary>
        /// The issuer of the message.
        /// </summary>
        public SBXMLSAMLCore.TElSAMLIssuerElement Issuer
        {
            get
            {
                return this.FIssuer;
            }

            set
            {
                // The assigned object is freed by Clear and Destroy, so the element takes
                // ownership of it. The previous value is replaced without being freed here.
                this.FIssuer = value;
            }
        }

        /// <summary>
        /// Gets the message signature.
        /// </summary>
        public SBXMLSig.TElXMLSignature Signature
        {
            get
            {
                // Null until a loaded element contained a Signature child.
                return this.FSignature;
            }
        }

        /// <summary>
        /// Extensions element for request.
        /// </summary>
        public TElSAMLExtensionsElement Extensions
        {
            get
            {
                return this.FExtensions;
            }

            set
            {
                // As with Issuer, the assigned object is freed by Cleanup.
                this.FExtensions = value;
            }
        }
    }
}
