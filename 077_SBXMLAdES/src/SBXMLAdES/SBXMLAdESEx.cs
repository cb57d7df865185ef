/*
 * Defines four XAdES model items: a signature policy identifier (SignaturePolicyId), the wrapper
 * that holds either that policy or an implied-policy marker (SignaturePolicyIdentifier), a single
 * counter signature, and an owning list of counter signatures. Each element class follows the same
 * life cycle from its base class. LoadFromXML first calls Clear and then fills the object from a
 * DOM element whose local name matches FName case-insensitively and whose namespace matches
 * exactly. SaveToXML builds a fresh element in a target document, either appending children
 * directly or routing them through an optional formatter. Assign deep-copies from another instance
 * of the same type, and Destroy releases child objects before calling the base Destroy.
 */
using System;
using SBXMLDefs;

/// Model items for XAdES

namespace SBXMLAdES
{

    internal static class SBXMLAdESExUtils
    {
        /// <summary>
        /// Lets typed fields be passed to the object-typed SBUtils FreeAndNil, so callers need no
        /// cast at each call site.
        /// </summary>
        internal static void FreeAndNil<T>(ref T Obj) where T : class
        {
            // A ref argument must match the parameter type exactly, so the value is copied into an
            // object-typed local, released through it, and then written back.
            object Temp = Obj;
            SBUtils.__Global.FreeAndNil(ref Temp);
            // The released value is cast back to T and stored in the caller's variable, so the
            // caller sees whatever FreeAndNil left in Temp.
            Obj = (T)Temp;
        }
    }

    // TElXMLSignaturePolicyId implementation class

    public class TElXMLSignaturePolicyId : TElXMLAdESElement
    {

        /// <summary>
        /// Per-type factory and type descriptor. A single shared instance is created in the static
        /// constructor and is returned by Instance and by GetMetaClass.
        /// </summary>
        public class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly MetaClass fInstance;

            static MetaClass()
            {
                fInstance = new SBXMLAdES.TElXMLSignaturePolicyId.MetaClass();
            }

            public MetaClass() : base()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            /// <summary>
            /// Reports the concrete element type, so code holding only a base MetaClass reference
            /// can tell which class it will create.
            /// </summary>
            public override System.Type ActualType
            {
                get
                {
                    return typeof(TElXMLSignaturePolicyId);
                }
            }

            /// <summary>
            /// The one- and two-argument factories forward to the matching constructors, which fill
            /// in the default name "SignaturePolicyId" and SupportedV141 = false.
            /// </summary>
            public Object @new(short AVersion)
            {
                return new TElXMLSignaturePolicyId(AVersion);
            }

            public Object @new(short AVersion, string AName)
            {
                return new TElXMLSignaturePolicyId(AVersion, AName);
            }

            /// <summary>
            /// Only this overload overrides the base factory, so a caller holding a base MetaClass
            /// reference reaches the three-argument constructor.
            /// </summary>
            public override Object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLSignaturePolicyId(AVersion, AName, SupportedV141);
            }
        }

        /// <summary>
        /// These children are created in the constructor and replaced or reset in place, never set
        /// to null while the object is alive. IsEmpty, Clear and SaveToXML therefore dereference
        /// them without null checks.
        /// </summary>
        protected TElXMLObjectIdentifier FSigPolicyId;
        protected TElXMLDigestAlgAndValue FSigPolicyHash;
        protected TElXMLAnyTypeList FSigPolicyQualifiers;
#pragma warning disable
        /// <summary>
        /// Holds the optional Transforms child. SaveToXML writes it only when the chain has at
        /// least one transform.
        /// </summary>
        protected SBXMLTransform.TElXMLTransformChain FTransformChain;
#pragma warning restore

        public TElXMLSignaturePolicyId(short AVersion)
        : this(AVersion, "SignaturePolicyId", false)
        {
        }

        public TElXMLSignaturePolicyId(short AVersion, string AName)
        : this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// The base constructor runs first, so FVersion and FNamespaceURI are already available for
        /// building the child elements and the transform chain.
        /// </summary>
        public TElXMLSignaturePolicyId(short AVersion, string AName, bool SupportedV141)
        : base(AVersion, AName, SupportedV141)
        {
            FSigPolicyId = new TElXMLObjectIdentifier(AVersion, "SigPolicyId");
            FSigPolicyHash = new TElXMLDigestAlgAndValue(AVersion, "SigPolicyHash");
            FSigPolicyQualifiers = new TElXMLAnyTypeList();
            // The chain is bound to this element's namespace. Assign also rebuilds the chain for
            // FNamespaceURI when it clones a source chain.
            FTransformChain = new SBXMLTransform.TElXMLTransformChain(FNamespaceURI);
        }

        /// <summary>
        /// Releases the children in the reverse order of their creation, then lets the base class
        /// release its own state.
        /// </summary>
        override public void Destroy()
        {
            SBXMLAdESExUtils.FreeAndNil(ref FTransformChain);
            SBXMLAdESExUtils.FreeAndNil(ref FSigPolicyQualifiers);
            SBXMLAdESExUtils.FreeAndNil(ref FSigPolicyHash);
            SBXMLAdESExUtils.FreeAndNil(ref FSigPolicyId);

            base.Destroy();
        }


        /// <summary>
        /// Deep-copies a source of the same type. The base state comes first, then each child
        /// copies from its counterpart, so the two objects share no child instances afterwards.
        /// </summary>
        override public void Assign(TElXMLAdESElement Source)
        {
            if (!(Source is TElXMLSignaturePolicyId))
            {
                // Any other element type is rejected before anything is changed, so a failed
                // Assign leaves this object untouched.
                throw new EElXMLAdESError(726275,"Invalid type cast");
            }

            base.Assign(Source);

            FSigPolicyId.Assign((Source as TElXMLSignaturePolicyId).FSigPolicyId);
            FSigPolicyHash.Assign((Source as TElXMLSignaturePolicyId).FSigPolicyHash);

            // The qualifiers are copied under this object's FVersion, not the source's, so copies
            // across versions take on the target's version.
            FSigPolicyQualifiers.Assign((Source as TElXMLSignaturePolicyId).FSigPolicyQualifiers, FVersion);

            // The transform chain is not copied in place. The old chain is released and replaced
            // by a clone of the source chain bound to this element's namespace.
            SBXMLAdESExUtils.FreeAndNil(ref FTransformChain);
            FTransformChain = (Source as TElXMLSignaturePolicyId).FTransformChain.CloneTransforms(FNamespaceURI);
        }

        /// <summary>
        /// Resets each child in place rather than releasing it, so the child references stay valid
        /// for later calls.
        /// </summary>
        override public void Clear()
        {
            base.Clear();

            FSigPolicyId.Clear();
            FSigPolicyHash.Clear();
            FSigPolicyQualifiers.Clear();
            FTransformChain.Clear();
        }

        /// <summary>
        /// The element counts as empty only when all four parts are empty: no policy identifier, no
        /// hash, no qualifiers and no transforms.
        /// </summary>
        override public bool IsEmpty()
        {
            return FSigPolicyId.IsEmpty() && FSigPolicyHash.IsEmpty() && (FSigPolicyQualifiers.Count == 0) && (FTransformChain.Count == 0);
        }

        /// <summary>
        /// Clear runs before any validation, so the previous content is discarded even if the call
        /// then throws for a null or mismatched element.
        /// </summary>
        override public void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();

            if (Element == null)
            {
                throw new EElXMLAdESError(725003, "No XML element available.");
            }

            // The local name is compared case-insensitively against FName, but the namespace URI
            // must match exactly. For example, "signaturepolicyid" in the right namespace is
            // accepted, while the correct name in another namespace throws 725009.
            if ((!(Element is SBXMLCore.TElXMLDOMElement) || (SBStrUtils.__Global.StringToLowerInvariant((Element as SBXMLCore.TElXMLDOMElement).LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName))) || ((Element as SBXMLCore.TElXMLDOMElement).NamespaceURI != FNamespaceURI))
            {
                throw new EElXMLAdESError(725009, "Invalid XML element.");
            }

            // Keeps a reference to the source element. SaveToXML later replaces it with the
            // element it creates.
            FXMLElement = Element;

            // Each known child is looked up by name in this element's namespace. A missing child
            // is skipped and that part keeps the cleared state it received above.
            SBXMLCore.TElXMLDOMElement ElementChild = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigPolicyId", FNamespaceURI);
            if (ElementChild != null)
            {
                FSigPolicyId.LoadFromXML(ElementChild);
            }

            ElementChild = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigPolicyHash", FNamespaceURI);
            if (ElementChild != null)
            {
                FSigPolicyHash.LoadFromXML(ElementChild);
            }

            ElementChild = SBXMLSec.__Global.FindChildElementXAdES(Element, "Transforms", FNamespaceURI);
            if (ElementChild != null)
            {
                FTransformChain.LoadFromXML(ElementChild);
            }

            // Qualifiers are read from the direct children of SigPolicyQualifiers. Text and other
            // non-element nodes are stepped over.
            ElementChild = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigPolicyQualifiers", FNamespaceURI);
            if (ElementChild != null)
            {
                SBXMLCore.TElXMLDOMNode CurrNode = ElementChild.FirstChild;
                while (CurrNode != null)
                {
                    // Node type 1 is the DOM element node type.
                    if (CurrNode.NodeType == 1)
                    {
                        // The child's local name is matched case-insensitively, and its namespace
                        // is not checked here.
                        if (SBStrUtils.__Global.StringToLowerInvariant(CurrNode.LocalName) == "sigpolicyqualifier")
                        {
                            TElXMLSigPolicyQualifier Qualifier = new SBXMLAdES.TElXMLSigPolicyQualifier(FVersion);
                            // If a qualifier fails to load, it is released and the error is
                            // rethrown. Qualifiers already added before it stay in the list.
                            try
                            {
                                Qualifier.LoadFromXML(CurrNode as SBXMLCore.TElXMLDOMElement);
                                FSigPolicyQualifiers.Add(Qualifier);
                            }
                            catch (Exception)
                            {
                                SBXMLAdESExUtils.FreeAndNil(ref Qualifier);
                                throw;
                            }
                        }
                    }

                    CurrNode = CurrNode.NextSibling;
                }
            }
        }

        /// <summary>
        /// Writes the children in a fixed order: SigPolicyId, then Transforms if any, then
        /// SigPolicyHash, then SigPolicyQualifiers if any. SigPolicyId and SigPolicyHash are
        /// written even when they are empty.
        /// </summary>
        override public SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
            {
                throw new EElXMLAdESError(725002, "No XML document available.");
            }

            int i;
            // Creates a new element on every call and records it as FXMLElement, replacing any
            // element kept by LoadFromXML.
            SBXMLCore.TElXMLDOMElement RetNode = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = RetNode;

            SBXMLCore.TElXMLDOMElement ElementChild;
            // With a formatter, the formatter is given the child object to append. Without one,
            // the child serializes itself and is appended directly.
            if (Formatter != null)
            {
                Formatter.AppendElement(RetNode, FSigPolicyId, Document);
            }
            else
            {
                ElementChild = FSigPolicyId.SaveToXML(Document);
                RetNode.AppendChild(ElementChild);
            }

            // An empty transform chain produces no Transforms element at all.
            if (FTransformChain.Count > 0)
            {
                if (Formatter != null)
                {
                    Formatter.AppendElement(RetNode, FTransformChain, Document);
                }
                else
                {
                    ElementChild = FTransformChain.SaveToXML(Document, Formatter);
                    RetNode.AppendChild(ElementChild);
                }
            }

            // SigPolicyHash is placed after Transforms, so the transform chain always precedes the
            // hash in the output.
            if (Formatter != null)
            {
                Formatter.AppendElement(RetNode, FSigPolicyHash, Document);
            }
            else
            {
                ElementChild = FSigPolicyHash.SaveToXML(Document);
                RetNode.AppendChild(ElementChild);
            }

            // The SigPolicyQualifiers container is created only when at least one qualifier
            // exists, and it is filled before it is attached to RetNode.
            if (FSigPolicyQualifiers.Count > 0)
            {
                ElementChild = Document.CreateElementNS(FNamespaceURI, "SigPolicyQualifiers");

                if (Formatter != null)
                {
                    // RetNode is pushed while the qualifiers are appended into the detached
                    // container. The matching Pop below must run before the container itself is
                    // appended to RetNode.
                    Formatter.Push(RetNode);
                }

                int stop = FSigPolicyQualifiers.Count - 1;
                for (i = 0; i <= stop; i++)
                {
                    // Each item's name is forced to "SigPolicyQualifier" before saving. This
                    // changes the stored items themselves, not just the output.
                    FSigPolicyQualifiers[i].FName = "SigPolicyQualifier";

                    if (Formatter != null)
                    {
                        Formatter.AppendElement(ElementChild, FSigPolicyQualifiers[i], Document);
                    }
                    else
                    {
                        SBXMLCore.TElXMLDOMElement ElSigPolicyQualifier = FSigPolicyQualifiers[i].SaveToXML(Document);
                        ElementChild.AppendChild(ElSigPolicyQualifier);
                    }
                }

                // The formatter path pops the state pushed above and then appends the container.
                // The plain path simply attaches the container.
                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(RetNode, ElementChild);
                }
                else
                {
                    RetNode.AppendChild(ElementChild);
                }
            }

            return RetNode;
        }


        public TElXMLObjectIdentifier SigPolicyId
        {
            get
            {
                return FSigPolicyId;
            }
        }

        public TElXMLDigestAlgAndValue SigPolicyHash
        {
            get
            {
                return FSigPolicyHash;
            }
        }

        public TElXMLAnyTypeList SigPolicyQualifiers
        {
            get
            {
                return FSigPolicyQualifiers;
            }
        }

        public SBXMLTransform.TElXMLTransformChain TransformChain
        {
            get
            {
                return FTransformChain;
            }
        }

        /// <summary>
        /// Returns the shared singleton, so every instance of this type reports the same MetaClass
        /// object.
        /// </summary>
        override public TElXMLAdESElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

    } // class TElXMLSignaturePolicyId

    // TElXMLSignaturePolicyIdentifier implementation class

    public class TElXMLSignaturePolicyIdentifier : TElXMLAdESElement
    {

        /// <summary>
        /// Same singleton-factory pattern as the policy-id MetaClass, producing
        /// TElXMLSignaturePolicyIdentifier instances with default name "SignaturePolicyIdentifier".
        /// </summary>
        public class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly MetaClass fInstance;

            static MetaClass()
            {
                fInstance = new SBXMLAdES.TElXMLSignaturePolicyIdentifier.MetaClass();
            }

            public MetaClass() : base()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override System.Type ActualType
            {
                get
                {
                    return typeof(TElXMLSignaturePolicyIdentifier);
                }
            }
            
            public Object @new(short AVersion)
            {
                return new TElXMLSignaturePolicyIdentifier(AVersion);
            }
            
            public Object @new(short AVersion, string AName)
            {
                return new TElXMLSignaturePolicyIdentifier(AVersion, AName);
            }
            
            public override Object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLSignaturePolicyIdentifier(AVersion, AName, SupportedV141);
            }
        }

        /// <summary>
        /// FSignaturePolicyId may be null. It is created lazily through GetSignaturePolicyId.
        /// FSignaturePolicyImplied chooses which of the two forms SaveToXML writes.
        /// </summary>
        protected TElXMLSignaturePolicyId FSignaturePolicyId;
        protected bool FSignaturePolicyImplied;

        /// <summary>
        /// Reading the SignaturePolicyId property never yields null. A default, empty policy id for
        /// the current FVersion is created on first access.
        /// </summary>
        protected TElXMLSignaturePolicyId GetSignaturePolicyId()
        {
            if (FSignaturePolicyId == null)
            {
                FSignaturePolicyId = new TElXMLSignaturePolicyId(FVersion);
            }

            return FSignaturePolicyId;
        }

        /// <summary>
        /// Clearing the implied flag makes sure a policy object exists. Setting the flag keeps any
        /// existing policy object, which stays in memory but is no longer written.
        /// </summary>
        protected void SetSignaturePolicyImplied(bool Value)
        {
            FSignaturePolicyImplied = Value;

            if ((!FSignaturePolicyImplied) && (FSignaturePolicyId == null))
            {
                FSignaturePolicyId = new SBXMLAdES.TElXMLSignaturePolicyId(FVersion);
            }
        }

        public TElXMLSignaturePolicyIdentifier(short AVersion)
        : this(AVersion, "SignaturePolicyIdentifier", false)
        {
        }

        public TElXMLSignaturePolicyIdentifier(short AVersion, string AName)
        : this(AVersion, AName, false)
        {
        }

        public TElXMLSignaturePolicyIdentifier(short AVersion, string AName, bool SupportedV141)
        : base(AVersion, AName, SupportedV141)
        {
            // Version 1 starts in implied mode and other versions start with an explicit policy.
            // For example, AVersion 1 saves an empty SignaturePolicyImplied child, while AVersion
            // 2 saves a default SignaturePolicyId.
            FSignaturePolicyImplied = (AVersion == 1);
        }

        override public void Destroy()
        {
            SBXMLAdESExUtils.FreeAndNil(ref FSignaturePolicyId);

            base.Destroy();
        }

        /// <summary>
        /// Copies the implied flag and replaces the policy object. The local one is always
        /// released, and a new one is created through the property only when the source has one.
        /// </summary>
        override public void Assign(TElXMLAdESElement Source)
        {
            if (!(Source is TElXMLSignaturePolicyIdentifier))
            {
                throw new EElXMLAdESError(726275,"Invalid type cast");
            }

            base.Assign(Source);

            FSignaturePolicyImplied = (Source as TElXMLSignaturePolicyIdentifier).FSignaturePolicyImplied;

            // If the source has no policy object, this object ends up with none either, and a
            // later property read creates an empty one.
            SBXMLAdESExUtils.FreeAndNil(ref FSignaturePolicyId);
            if ((Source as TElXMLSignaturePolicyIdentifier).FSignaturePolicyId != null)
            {
                SignaturePolicyId.Assign((Source as TElXMLSignaturePolicyIdentifier).FSignaturePolicyId);
            }
        }

        /// <summary>
        /// Releases the policy object and restores the version-dependent default flag, matching the
        /// state right after construction.
        /// </summary>
        override public void Clear()
        {
            base.Clear();

            SBXMLAdESExUtils.FreeAndNil(ref FSignaturePolicyId);
            FSignaturePolicyImplied = (FVersion == 1);
        }

        /// <summary>
        /// Not empty whenever the implied flag is set. For example, a version-1 object that has
        /// just been cleared has no policy but implied = true, so IsEmpty returns false.
        /// </summary>
        override public bool IsEmpty()
        {
            return ((FSignaturePolicyId != null) ? FSignaturePolicyId.IsEmpty() : true) && (!FSignaturePolicyImplied);
        }

        /// <summary>
        /// Clear runs first, so the version default for the flag is set before it is overwritten by
        /// what the XML contains.
        /// </summary>
        override public void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();

            if (Element == null)
            {
                throw new EElXMLAdESError(725003, "No XML element available.");
            }

            if ((!(Element is SBXMLCore.TElXMLDOMElement) || (SBStrUtils.__Global.StringToLowerInvariant((Element as SBXMLCore.TElXMLDOMElement).LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName))) || ((Element as SBXMLCore.TElXMLDOMElement).NamespaceURI != FNamespaceURI))
            {
                throw new EElXMLAdESError(725009, "Invalid XML element.");
            }

            FXMLElement = Element;

            // Loads through the property, which creates the policy object on demand before it is
            // filled.
            SBXMLCore.TElXMLDOMElement ElementChild = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignaturePolicyId", FNamespaceURI);
            if (ElementChild != null)
            {
                SignaturePolicyId.LoadFromXML(ElementChild);
            }

            // The implied flag is taken only from whether the child exists, regardless of version.
            // If both children are present, the flag is true and SaveToXML will write only
            // SignaturePolicyImplied.
            ElementChild = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignaturePolicyImplied", FNamespaceURI);
            FSignaturePolicyImplied = (ElementChild != null);
        }

        /// <summary>
        /// Writes exactly one child: the policy id when not implied, otherwise an empty
        /// SignaturePolicyImplied element.
        /// </summary>
        override public SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
            {
                throw new EElXMLAdESError(725002, "No XML document available.");
            }

            SBXMLCore.TElXMLDOMElement ElementChild;
            SBXMLCore.TElXMLDOMElement RetNode = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = RetNode;
            if (!FSignaturePolicyImplied)
            {
                if (Formatter != null)
                {
                    Formatter.AppendElement(RetNode, SignaturePolicyId, Document);
                }
                else
                {
                    // Goes through the property, so an empty policy is created here if none
                    // exists yet.
                    RetNode.AppendChild(SignaturePolicyId.SaveToXML(Document));
                }
            }
            else
            {
                // The implied marker carries no content. Only its presence is significant, as
                // LoadFromXML shows.
                ElementChild = Document.CreateElementNS(FNamespaceURI, "SignaturePolicyImplied");

                if (Formatter != null)
                {
                    Formatter.AppendElement(RetNode, ElementChild);
                }
                else
                {
                    RetNode.AppendChild(ElementChild);
                }
            }
            
            return RetNode;
        }
        
        /// <summary>
        /// The getter creates the object on demand.
        /// </summary>
        public TElXMLSignaturePolicyId SignaturePolicyId
        {
            get
            {
                return GetSignaturePolicyId();
            }
            // The setter stores the reference as given, without copying and without releasing the
            // previous object. A null value is allowed and is replaced lazily on the next read.
            set
            {
                FSignaturePolicyId = value;
            }
        }

        public bool SignaturePolicyImplied
        {
            get
            {
                return FSignaturePolicyImplied;
            }
            set
            {
                SetSignaturePolicyImplied(value);
            }
        }

        override public TElXMLAdESElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

    } // class TElXMLSignaturePolicyIdentifier

    // TElXMLCounterSignature implementation class

    public class TElXMLCounterSignature : TElXMLAdESElement
    {
        /// <summary>
        /// Same singleton-factory pattern, producing TElXMLCounterSignature instances with default
        /// name "CounterSignature".
        /// </summary>
        public class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly MetaClass fInstance;

            static MetaClass()
            {
                fInstance = new SBXMLAdES.TElXMLCounterSignature.MetaClass();
            }

            public MetaClass() : base()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override System.Type ActualType
            {
                get
                {
                    return typeof(TElXMLCounterSignature);
                }
            }

            public Object @new(short AVersion)
            {
                return new TElXMLCounterSignature(AVersion);
            }

            public Object @new(short AVersion, string AName)
            {
                return new TElXMLCounterSignature(AVersion, AName);
            }

            public override Object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLCounterSignature(AVersion, AName, SupportedV141);
            }
        }

        /// <summary>
        /// FOwnSignatureNode records whether FSignature is a private deep copy made by SetSignature
        /// (true) or a node borrowed from a loaded document (false). Only owned nodes are released
        /// by this object.
        /// </summary>
        protected SBXMLCore.TElXMLDOMElement FSignature;
        protected bool FOwnSignatureNode;

        /// <summary>
        /// Replaces the held signature with a deep copy of Value. The caller keeps its own node,
        /// and this object owns and later releases the copy.
        /// </summary>
        protected void SetSignature(SBXMLCore.TElXMLDOMElement Value)
        {
            // Assigning the node already held is a no-op. Without this check, the node would be
            // released and then cloned after release.
            if (Value == FSignature)
            {
                return;
            }

            // The old node is released only if it was owned. A borrowed node is just dropped,
            // because it still belongs to its source document.
            if (FOwnSignatureNode)
            {
                SBXMLAdESExUtils.FreeAndNil(ref FSignature);
            }
            else
            {
                FSignature = null;
            }

            if (Value == null)
            {
                return;
            }

            // A null Value leaves no signature. Otherwise the deep copy is stored and marked as
            // owned.
            FSignature = Value.CloneNode(true) as SBXMLCore.TElXMLDOMElement;
            FOwnSignatureNode = true;
        }

        public TElXMLCounterSignature(short AVersion)
        : this(AVersion, "CounterSignature", false)
        {
        }

        public TElXMLCounterSignature(short AVersion, string AName)
        : this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// Starts with no signature and no ownership.
        /// </summary>
        public TElXMLCounterSignature(short AVersion, string AName, bool SupportedV141)
        : base(AVersion, AName, SupportedV141)
        {
            FSignature = null;
            FOwnSignatureNode = false;
        }

        /// <summary>
        /// Uses the same ownership rule as SetSignature, so a node borrowed from a loaded document
        /// is never released here.
        /// </summary>
        override public void Destroy()
        {
            if (FOwnSignatureNode)
            {
                SBXMLAdESExUtils.FreeAndNil(ref FSignature);
            }
            else
            {
                FSignature = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Drops the signature using the same ownership rule, so IsEmpty reports true afterwards.
        /// </summary>
        override public void Clear()
        {
            base.Clear();

            if (FOwnSignatureNode)
            {
                SBXMLAdESExUtils.FreeAndNil(ref FSignature);
            }
            else
            {
                FSignature = null;
            }
        }

        /// <summary>
        /// Empty means no Signature node is held, whether it is owned or borrowed.
        /// </summary>
        override public bool IsEmpty()
        {
            return FSignature == null;
        }

        /// <summary>
        /// Clear runs first, so any previous signature is dropped even when validation then throws.
        /// </summary>
        override public void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();

            if (Element == null)
            {
                throw new EElXMLAdESError(725003, "No XML element available.");
            }

            if ((!(Element is SBXMLCore.TElXMLDOMElement) || (SBStrUtils.__Global.StringToLowerInvariant((Element as SBXMLCore.TElXMLDOMElement).LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName))) || ((Element as SBXMLCore.TElXMLDOMElement).NamespaceURI != FNamespaceURI))
            {
                throw new EElXMLAdESError(725009, "Invalid XML element.");
            }

            FXMLElement = Element;

            // The Signature child is found with the signature lookup helper, not the XAdES one
            // used for the other children.
            SBXMLCore.TElXMLDOMElement ElementChild = SBXMLSec.__Global.FindChildElementSig(Element, "Signature");
            if (ElementChild != null)
            {
                // The found node is referenced, not copied. It stays part of the source document
                // and is marked as borrowed so it is not released here.
                FOwnSignatureNode = false;
                FSignature = ElementChild;
            }
        }

        /// <summary>
        /// Always creates the wrapper element. The Signature child is added only when one is held,
        /// so an empty object saves as an empty wrapper.
        /// </summary>
        override public SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
            {
                throw new EElXMLAdESError(725002, "No XML document available.");
            }

            SBXMLCore.TElXMLDOMElement RetNode = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = RetNode;

            if (FSignature != null)
            {
                // Appends a copy made for Document rather than the held node, so the stored node
                // stays where it is and each save gets its own copy.
                SBXMLCore.TElXMLDOMElement Sig = FSignature.CloneNode(true, Document) as SBXMLCore.TElXMLDOMElement;
                if (Formatter != null)
                {
                    Formatter.AppendElement(RetNode, Sig);
                }
                else
                {
                    RetNode.AppendChild(Sig);
                }
            }

            return RetNode;
        }

        /// <summary>
        /// The getter returns the held node directly, owned or borrowed. The setter copies its
        /// argument through SetSignature.
        /// </summary>
        public SBXMLCore.TElXMLDOMElement Signature
        {
            get
            {
                return FSignature;
            }
            set
            {
                SetSignature(value);
            }
        }

        override public TElXMLAdESElement.MetaClass GetMetaClass() { return MetaClass.Instance; }

    } // class TElXMLCounterSignature

    // TElXMLCounterSignatureList Implementation class

    public class TElXMLCounterSignatureList : SBUtils.TSBDisposableBase
    {
        /// <summary>
        /// Count reflects the underlying ArrayList and is used by the bounds checks below.
        /// </summary>
        protected int GetCount()
        {
            return FCounterSignatures.Count;
        }

        /// <summary>
        /// Valid indexes run from 0 to Count - 1. For example, with Count 3, index 3 or -1 throws
        /// error 724995 carrying the index.
        /// </summary>
        protected TElXMLCounterSignature GetCounterSignature(int Index)
        {
            if ((Index >= 0) && (Index < Count))
            {
                return FCounterSignatures[Index] as TElXMLCounterSignature;
            }

            throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        }

        /// <summary>
        /// The list owns its items: Delete, Clear and Destroy release each item they remove.
        /// </summary>
        protected System.Collections.ArrayList FCounterSignatures;

        public TElXMLCounterSignatureList()
        {
            FCounterSignatures = new System.Collections.ArrayList();
        }

        override public void Destroy()
        {
            Clear();

            SBXMLAdESExUtils.FreeAndNil(ref FCounterSignatures);

            base.Destroy();
        }

        /// <summary>
        /// A null item is not stored and yields -1. Otherwise the result is the new item's index
        /// from ArrayList.Add, which equals the previous Count.
        /// </summary>
        public int Add(TElXMLCounterSignature ACounterSignature)
        {
            int result;
            if (ACounterSignature != null)
            {
                result = FCounterSignatures.Add(ACounterSignature);
            }
            else
            {
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Insert has no null check and no bounds check of its own. Index is passed straight to
        /// ArrayList.Insert, which accepts 0 to Count.
        /// </summary>
        public void Insert(int Index, TElXMLCounterSignature ACounterSignature)
        {
            FCounterSignatures.Insert(Index, ACounterSignature);
        }

        /// <summary>
        /// Releases the item before removing its slot, so the removed item must not be used
        /// afterwards.
        /// </summary>
        public void Delete(int Index)
        {
            if ((Index >= 0) && (Index < Count))
            {
                (FCounterSignatures[Index] as TElXMLCounterSignature).Free();
                FCounterSignatures.RemoveAt(Index);
            }
            else
            {
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
            }
        }

        /// <summary>
        /// Releases every item and then empties the list. Destroy calls this before releasing the
        /// list itself.
        /// </summary>
        public void Clear()
        {
            int i;
            int stop = FCounterSignatures.Count - 1;
            for (i = 0; i <= stop; i++)
            {
                (FCounterSignatures[i] as TElXMLCounterSignature).Free();
                // Each slot is nulled as soon as its item is released, so no slot keeps a
                // reference to a released item before the list is emptied.
                FCounterSignatures[i] = null;
            }
            FCounterSignatures.Clear();
        }

        public int Count
        {
            get
            {
                return GetCount();
            }
        }

        /// <summary>
        /// IndexerName gives the indexer the member name CounterSignature instead of the default
        /// Item. Reads go through GetCounterSignature and its bounds check.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("CounterSignature")]
        public TElXMLCounterSignature this[int Index]
        {
            get
            {
                return GetCounterSignature(Index);
            }
        }
    } // class TElXMLCounterSignatureList

} // namespace SBXMLAdES
