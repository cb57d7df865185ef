/*
 * Models a SAML 2.0 AuthnRequest, which adds optional attributes and five optional child elements
 * to the base request type. LoadFromXML reads each attribute and child it finds, creating a new
 * child object for each element and letting that object parse its own subtree. SaveToXML writes
 * back only the values marked present. Presence is tracked per kind: the two booleans use separate
 * Use flags, strings are compared with EmptyString, the two indexes use -1 and child objects use
 * null. Cleanup, called from both Clear and Destroy, frees the child objects and returns the
 * markers to their absent state.
 */
namespace SBXMLSAMLProtocol {
    using SBXMLCore;
    using SBXMLSAMLCore;
    using SBXMLSAMLProtocol;
    //
    //Used when making a request for authentication.
    //
    //ForceAuthn, IsPassive - written only when UseForceAuthn / UseIsPassive are set.
    //
    //AssertionConsumerServiceIndex is used to locate the consuming service. Either this or
    //AssertionConsumerServiceURL can be used. Both indexes range from 0 to 65535,
    //-1 means that the attribute is absent.
    //
    //AttributeConsumingServiceIndex is only a hint and denotes what is likely to be issued.
    //ProviderName - identifies the requesting provider name.
    //Subject - identifies the local user, that is to be authenticated.
    //
    //NameIDPolicy is used to form a response subject identifier.
    //
    //Conditions - Used to construct audience, lifetime, proxy restrictions.
    //
    //Scoping - used for proxying purposes.
    //
    public class TElSAMLAuthnRequestElement : TElSAMLRequestAbstractType {
        /// <summary>
        /// Value of ForceAuthn; it is written only when FUseForceAuthn is true, so false here means
        /// nothing without the flag.
        /// </summary>
        protected bool FForceAuthn;
        /// <summary>
        /// Set by LoadFromXML when the attribute is present; otherwise the caller must set it
        /// through UseForceAuthn for SaveToXML to emit the attribute.
        /// </summary>
        protected bool FUseForceAuthn;
        protected bool FIsPassive;
        /// <summary>
        /// Same role as FUseForceAuthn, for IsPassive.
        /// </summary>
        protected bool FUseIsPassive;
        protected string FProtocolBinding;
        /// <summary>
        /// -1 marks the attribute as absent; any other stored value lies in 0..65535, because every
        /// assignment outside Cleanup and the constructor goes through the range-checking setter.
        /// </summary>
        protected int FAssertionConsumerServiceIndex;
        protected string FAssertionConsumerServiceURL;
        /// <summary>
        /// Same -1 convention and 0..65535 range as FAssertionConsumerServiceIndex.
        /// </summary>
        protected int FAttributeConsumingServiceIndex;
        protected string FProviderName;
        /// <summary>
        /// The child objects below are owned by this element: Cleanup frees whichever instances
        /// they reference when Clear or Destroy runs.
        /// </summary>
        protected TElSAMLSubjectElement FSubject;
        protected TElSAMLNameIDPolicyElement FNameIDPolicy;
        protected TElSAMLConditionsElement FConditions;
        protected TElSAMLRequestedAuthnContextElement FRequestedAuthnContext;
        protected TElSAMLScopingElement FScoping;
        
        /// <summary>
        /// Returns every optional value to its absent state. FForceAuthn and FIsPassive keep their
        /// values and only their Use flags are cleared, which is enough to stop SaveToXML from
        /// writing them.
        /// </summary>
        void  Cleanup() {
            SBUtils.__Global.ReleaseString(ref FProtocolBinding);
            SBUtils.__Global.ReleaseString(ref FAssertionConsumerServiceURL);
            SBUtils.__Global.ReleaseString(ref FProviderName);
            // Each field goes through an object temporary because FreeAndNil takes an object by
            // ref; the cast back stores the null result in the typed field.
            object Obj = FSubject;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FSubject = (TElSAMLSubjectElement)Obj;
            Obj = FNameIDPolicy;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FNameIDPolicy = (TElSAMLNameIDPolicyElement)Obj;
            Obj = FConditions;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FConditions = (TElSAMLConditionsElement)Obj;
            Obj = FRequestedAuthnContext;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FRequestedAuthnContext = (TElSAMLRequestedAuthnContextElement)Obj;
            Obj = FScoping;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FScoping = (TElSAMLScopingElement)Obj;
            // Resetting to -1 here is the only way an index returns to absent, since the property
            // setters refuse -1.
            FAssertionConsumerServiceIndex = -1;
            FAttributeConsumingServiceIndex = -1;
            FUseForceAuthn = false;
            FUseIsPassive = false;
        }

        protected void  SetAssertionConsumerServiceIndex(int Value) {
            // Accepts 0..65535 (0xffff): for example 70000 or -1 throws, while 0 and 65535 are
            // stored.
            if ((Value < 0) || (Value > 0xffff)) {
                throw new EElSAMLError("Invalid attribute value");
            }
            FAssertionConsumerServiceIndex = Value;
        }

        protected void  SetAttributeConsumingServiceIndex(int Value) {
            if ((Value < 0) || (Value > 0xffff)) {
                throw new EElSAMLError("Invalid attribute value");
            }
            FAttributeConsumingServiceIndex = Value;
        }

        public TElSAMLAuthnRequestElement() {
            FElementName = "AuthnRequest";
            FProviderName = SBStrUtils.__Global.EmptyString;
            FProtocolBinding = SBStrUtils.__Global.EmptyString;
            FAssertionConsumerServiceURL = SBStrUtils.__Global.EmptyString;
            // Both indexes start at -1, so a new request writes neither index attribute.
            FAssertionConsumerServiceIndex = -1;
            FAttributeConsumingServiceIndex = -1;
        }
        
        public override void  Destroy() {
            Cleanup();
            base.Destroy();
        }

        public override void  Clear() {
            Cleanup();
            base.Clear();
        }

        /// <summary>
        /// base.LoadFromXML runs first, then the attributes, then the child elements.
        /// </summary>
        public override void  LoadFromXML(TElXMLDOMElement Element) {
            base.LoadFromXML(Element);
            TElXMLDOMNode Node = Element.Attributes.GetNamedItem("ForceAuthn");
            if (Node != null) {
                // A present ForceAuthn attribute both sets the value and marks it used, so a
                // loaded request writes it back on save even when it was false.
                FForceAuthn = SBXMLSAMLCore.__Global.XMLStrToBool(((TElXMLDOMAttr)Node).Value);
                FUseForceAuthn = true;
            }
            Node = Element.Attributes.GetNamedItem("IsPassive");
            if (Node != null) {
                FIsPassive = SBXMLSAMLCore.__Global.XMLStrToBool(((TElXMLDOMAttr)Node).Value);
                FUseIsPassive = true;
            }
            Node = Element.Attributes.GetNamedItem("ProtocolBinding");
            if (Node != null) {
                FProtocolBinding = ((TElXMLDOMAttr)Node).Value;
            }
            Node = Element.Attributes.GetNamedItem("AssertionConsumerServiceIndex");
            if (Node != null) {
                // The parsed number goes through the range check. An out-of-range index in the XML
                // therefore makes loading throw partway through, with the earlier attributes
                // already stored.
                SetAssertionConsumerServiceIndex(SBStrUtils.__Global.StrToInt(((TElXMLDOMAttr)Node).Value));
            }
            Node = Element.Attributes.GetNamedItem("AssertionConsumerServiceURL");
            if (Node != null) {
                FAssertionConsumerServiceURL = ((TElXMLDOMAttr)Node).Value;
            }
            Node = Element.Attributes.GetNamedItem("AttributeConsumingServiceIndex");
            if (Node != null) {
                SetAttributeConsumingServiceIndex(SBStrUtils.__Global.StrToInt(((TElXMLDOMAttr)Node).Value));
            }
            Node = Element.Attributes.GetNamedItem("ProviderName");
            if (Node != null) {
                FProviderName = ((TElXMLDOMAttr)Node).Value;
            }
            // Subject and Conditions are looked up in the SAML assertion namespace; NameIDPolicy,
            // RequestedAuthnContext and Scoping are looked up in the protocol namespace.
            TElXMLDOMElement Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "Subject", "urn:oasis:names:tc:SAML:2.0:assertion");
            if (Child != null) {
                // A fresh child object is created for each element found, and it parses its own
                // subtree.
                FSubject = new TElSAMLSubjectElement();
                FSubject.LoadFromXML(Child);
            }
            Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "NameIDPolicy", "urn:oasis:names:tc:SAML:2.0:protocol");
            if (Child != null) {
                FNameIDPolicy = new TElSAMLNameIDPolicyElement();
                FNameIDPolicy.LoadFromXML(Child);
            }
            Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "Conditions", "urn:oasis:names:tc:SAML:2.0:assertion");
            if (Child != null) {
                FConditions = new TElSAMLConditionsElement();
                FConditions.LoadFromXML(Child);
            }
            Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "RequestedAuthnContext", "urn:oasis:names:tc:SAML:2.0:protocol");
            if (Child != null) {
                FRequestedAuthnContext = new TElSAMLRequestedAuthnContextElement();
                FRequestedAuthnContext.LoadFromXML(Child);
            }
            Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "Scoping", "urn:oasis:names:tc:SAML:2.0:protocol");
            if (Child != null) {
                FScoping = new TElSAMLScopingElement();
                FScoping.LoadFromXML(Child);
            }
        }

        /// <summary>
        /// Attributes are set on the element returned by base.SaveToXML. Children are then appended
        /// in the fixed order Subject, NameIDPolicy, Conditions, RequestedAuthnContext, Scoping,
        /// whatever order they were loaded in.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
            TElXMLDOMElement Child;
            TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
            // Only the Use flag decides whether the attribute appears: ForceAuthn = true with
            // UseForceAuthn = false writes nothing.
            if (FUseForceAuthn) {
                Result.SetAttribute("ForceAuthn", SBXMLSAMLCore.__Global.BoolToXMLStr(FForceAuthn));
            }
            if (FUseIsPassive) {
                Result.SetAttribute("IsPassive", SBXMLSAMLCore.__Global.BoolToXMLStr(FIsPassive));
            }
            if (FProtocolBinding != SBStrUtils.__Global.EmptyString) {
                Result.SetAttribute("ProtocolBinding", FProtocolBinding);
            }
            // Any index other than -1 is written, including 0.
            if (FAssertionConsumerServiceIndex != -1) {
                Result.SetAttribute("AssertionConsumerServiceIndex", SBStrUtils.__Global.IntToStr(FAssertionConsumerServiceIndex));
            }
            if (FAssertionConsumerServiceURL != SBStrUtils.__Global.EmptyString) {
                Result.SetAttribute("AssertionConsumerServiceURL", FAssertionConsumerServiceURL);
            }
            if (FAttributeConsumingServiceIndex != -1) {
                Result.SetAttribute("AttributeConsumingServiceIndex", SBStrUtils.__Global.IntToStr(FAttributeConsumingServiceIndex));
            }
            if (FProviderName != SBStrUtils.__Global.EmptyString) {
                Result.SetAttribute("ProviderName", FProviderName);
            }
            if (FSubject != null) {
                Child = FSubject.SaveToXML(Document, Formatter);
                Result.AppendChild(Child);
            }
            if (FNameIDPolicy != null) {
                Child = FNameIDPolicy.SaveToXML(Document, Formatter);
                Result.AppendChild(Child);
            }
            if (FConditions != null) {
                Child = FConditions.SaveToXML(Document, Formatter);
                Result.AppendChild(Child);
            }
            if (FRequestedAuthnContext != null) {
                Child = FRequestedAuthnContext.SaveToXML(Document, Formatter);
                Result.AppendChild(Child);
            }
            if (FScoping != null) {
                Child = FScoping.SaveToXML(Document, Formatter);
                Result.AppendChild(Child);
            }
            // DoAfterSave runs after every attribute and child has been added.
            DoAfterSave(Document, Result);
            return Result;
        }

        /// <summary>
        /// Setting this alone does not change the output; UseForceAuthn must also be true.
        /// </summary>
        public bool ForceAuthn {
            get {
                return FForceAuthn;
            }
            set {
                FForceAuthn = value;
            }
        }

        public bool IsPassive {
            get {
                return FIsPassive;
            }
            set {
                FIsPassive = value;
            }
        }

        /// <summary>
        /// Controls whether ForceAuthn is serialized at all; Clear resets it to false.
        /// </summary>
        public bool UseForceAuthn {
            get {
                return FUseForceAuthn;
            }
            set {
                FUseForceAuthn = value;
            }
        }

        /// <summary>
        /// Controls whether IsPassive is serialized at all; Clear resets it to false.
        /// </summary>
        public bool UseIsPassive {
            get {
                return FUseIsPassive;
            }
            set {
                FUseIsPassive = value;
            }
        }

        /// <summary>
        /// Assigning EmptyString makes SaveToXML omit ProtocolBinding.
        /// </summary>
        public string ProtocolBinding {
            get {
                return FProtocolBinding;
            }
            set {
                FProtocolBinding = value;
            }
        }

        /// <summary>
        /// The setter range-checks 0..65535 and throws otherwise, so -1 (absent) can be restored
        /// only by Clear.
        /// </summary>
        public int AssertionConsumerServiceIndex {
            get {
                return FAssertionConsumerServiceIndex;
            }
            set {
                SetAssertionConsumerServiceIndex(value);
            }
        }

        /// <summary>
        /// Assigning EmptyString makes SaveToXML omit the attribute.
        /// </summary>
        public string AssertionConsumerServiceURL {
            get {
                return FAssertionConsumerServiceURL;
            }
            set {
                FAssertionConsumerServiceURL = value;
            }
        }

        /// <summary>
        /// Same range check as AssertionConsumerServiceIndex; -1 comes back only through Clear.
        /// </summary>
        public int AttributeConsumingServiceIndex {
            get {
                return FAttributeConsumingServiceIndex;
            }
            set {
                SetAttributeConsumingServiceIndex(value);
            }
        }

        /// <summary>
        /// Assigning EmptyString makes SaveToXML omit ProviderName.
        /// </summary>
        public string ProviderName {
            get {
                return FProviderName;
            }
            set {
                FProviderName = value;
            }
        }

        /// <summary>
        /// The setter only stores the reference, and Cleanup frees the assigned object on Clear or
        /// Destroy.
        /// </summary>
        public TElSAMLSubjectElement Subject {
            get {
                return FSubject;
            }
            set {
                FSubject = value;
            }
        }

        /// <summary>
        /// Same ownership as Subject: stored by reference and freed by Cleanup.
        /// </summary>
        public TElSAMLNameIDPolicyElement NameIDPolicy {
            get {
                return FNameIDPolicy;
            }
            set {
                FNameIDPolicy = value;
            }
        }

        /// <summary>
        /// Same ownership as Subject: stored by reference and freed by Cleanup.
        /// </summary>
        public TElSAMLConditionsElement Conditions {
            get {
                return FConditions;
            }
            set {
                FConditions = value;
            }
        }

        /// <summary>
        /// Same ownership as Subject: stored by reference and freed by Cleanup.
        /// </summary>
        public TElSAMLRequestedAuthnContextElement RequestedAuthnContext {
            get {
                return FRequestedAuthnContext;
            }
            set {
                FRequestedAuthnContext = value;
            }
        }

        /// <summary>
        /// Same ownership as Subject: stored by reference and freed by Cleanup.
        /// </summary>
        public TElSAMLScopingElement Scoping {
            get {
                return FScoping;
            }
            set {
                FScoping = value;
            }
        }
    }
}
