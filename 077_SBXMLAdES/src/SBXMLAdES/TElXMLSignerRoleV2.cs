/*
 * Serializes a signer-role element made of three owned lists (claimed roles, certified roles and
 * signed assertions), each stored under its own container child. LoadFromXML clears all three
 * lists, checks the element's name and namespace, then walks each container's children and loads
 * every item whose local name matches. SaveToXML writes a container only when its list is
 * non-empty, and renames each item to the child name that LoadFromXML looks for before writing it,
 * so a saved element can be loaded back. Assign copies the lists from another instance of the same
 * class, and a nested MetaClass singleton creates instances by version and name.
 */
using System;
using SBUtils;

using SBStrUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;
using SBXMLSec;
using SBCustomCertStorage;



namespace SBXMLAdES
{
    /// <summary>
    /// The three lists are owned by this element: they are created in the constructor, emptied by
    /// Clear and freed by Destroy.
    /// </summary>
    public class TElXMLSignerRoleV2 : TElXMLAdESElement
    {
        protected TElXMLClaimedRolesList FClaimedRoles;
        protected TElXMLCertifiedRolesListV2 FCertifiedRolesV2;
        protected TElXMLSignedAssertionsList FSignedAssertions;

        public TElXMLSignerRoleV2(short AVersion) : this(AVersion, "SignerRoleV2", false)
        {
        }

        public TElXMLSignerRoleV2(short AVersion, String AName) : this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// The lists exist from construction onward, so the other members use them without null
        /// checks.
        /// </summary>
        public TElXMLSignerRoleV2(short AVersion, String AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
            FClaimedRoles = new TElXMLClaimedRolesList();
            FCertifiedRolesV2 = new TElXMLCertifiedRolesListV2();
            FSignedAssertions = new TElXMLSignedAssertionsList();
        }

        /// <summary>
        /// Each list passes through a temporary object because FreeAndNil takes a ref object; the
        /// nulled result is cast back into the field before the base is destroyed.
        /// </summary>
        public override void Destroy()
        {
            object __FC = FClaimedRoles;
            SBUtils.__Global.FreeAndNil(ref __FC);
            FClaimedRoles = (TElXMLClaimedRolesList)__FC;
            object __FC1 = FCertifiedRolesV2;
            SBUtils.__Global.FreeAndNil(ref __FC1);
            FCertifiedRolesV2 = (TElXMLCertifiedRolesListV2)__FC1;
            object __FC2 = FSignedAssertions;
            SBUtils.__Global.FreeAndNil(ref __FC2);
            FSignedAssertions = (TElXMLSignedAssertionsList)__FC2;
            base.Destroy();
        }

        /// <summary>
        /// Any other source type raises error 726275 before any state changes; after the base copy,
        /// each list is assigned using this object's FVersion rather than the source's.
        /// </summary>
        public override void Assign(TElXMLAdESElement Source)
        {
            if (!(Source is TElXMLSignerRoleV2))
            {
                throw new EElXMLAdESError(726275, "Invalid type cast");
            }

            base.Assign(Source);

            TElXMLSignerRoleV2 T = Source as TElXMLSignerRoleV2;
            FClaimedRoles.Assign(T.FClaimedRoles, FVersion);
            FCertifiedRolesV2.Assign(T.FCertifiedRolesV2, FVersion);
            FSignedAssertions.Assign(T.FSignedAssertions, FVersion);
        }

        public override void Clear()
        {
            base.Clear();
            FClaimedRoles.Clear();
            FCertifiedRolesV2.Clear();
            FSignedAssertions.Clear();
        }

        public override bool IsEmpty()
        {
            // Only the three lists are checked; nothing from the base class affects emptiness.
            return FClaimedRoles.Count == 0 && FCertifiedRolesV2.Count == 0 && FSignedAssertions.Count == 0;
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLClaimedRole CR;
            TElXMLCertifiedRoleV2 CRV2;
            TElXMLSignedAssertion SA;
            TElXMLDOMNode N;
            TElXMLDOMElement CL;
            object Tmp;
            // Reset happens before validation, so a rejected element still leaves all three lists
            // empty.
            Clear();

            if (Element == null)
            {
                throw new EElXMLAdESError(725003, "No XML element available.");
            }

            // The element name match ignores case because both sides are lowercased, while the
            // namespace URI must match exactly.
            if (SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName) || Element.NamespaceURI != FNamespaceURI)
            {
                throw new EElXMLAdESError(725009, "Invalid XML element.");
            }

            FXMLElement = Element;

            CL = SBXMLSec.__Global.FindChildElementXAdES(Element, "ClaimedRoles", FNamespaceURI);

            if (CL != null)
            {
                N = CL.FirstChild;

                while (N != null)
                {
                    // Item names here are matched case-sensitively, unlike the outer element; for
                    // example "claimedRole" is skipped without error.
                    if (N.NodeType == SBXMLCore.__Global.XML_ELEMENT_NODE && N.LocalName == "ClaimedRole")
                    {
                        CR = new TElXMLClaimedRole(FVersion);

                        // A failing item is freed and the exception rethrown; items already added,
                        // including those from earlier containers, remain in the lists.
                        try
                        {
                            CR.LoadFromXML(N as TElXMLDOMElement);
                            FClaimedRoles.Add(CR);
                        }
                        catch (Exception)
                        {
                            Tmp = CR;
                            SBUtils.__Global.FreeAndNil(ref Tmp);
                            throw;
                        }
                    }

                    N = N.NextSibling;
                }
            }

            // The container is named "CertifiedRolesV2", but each item inside it must be named
            // "CertifiedRole".
            CL = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertifiedRolesV2", FNamespaceURI);

            if (CL != null)
            {
                N = CL.FirstChild;

                while (N != null)
                {
                    if (N.NodeType == SBXMLCore.__Global.XML_ELEMENT_NODE && N.LocalName == "CertifiedRole")
                    {
                        CRV2 = new TElXMLCertifiedRoleV2(FVersion);

                        try
                        {
                            CRV2.LoadFromXML(N as TElXMLDOMElement);
                            FCertifiedRolesV2.Add(CRV2);
                        }
                        catch (Exception)
                        {
                            Tmp = CRV2;
                            SBUtils.__Global.FreeAndNil(ref Tmp);
                            throw;
                        }
                    }

                    N = N.NextSibling;
                }
            }

            // Missing containers are not errors; the matching list just stays empty.
            CL = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignedAssertions", FNamespaceURI);

            if (CL != null)
            {
                N = CL.FirstChild;

                while (N != null)
                {
                    if (N.NodeType == SBXMLCore.__Global.XML_ELEMENT_NODE && N.LocalName == "SignedAssertion")
                    {
                        SA = new TElXMLSignedAssertion(FVersion);

                        try
                        {
                            SA.LoadFromXML(N as TElXMLDOMElement);
                            FSignedAssertions.Add(SA);
                        }
                        catch (Exception)
                        {
                            Tmp = SA;
                            SBUtils.__Global.FreeAndNil(ref Tmp);
                            throw;
                        }
                    }

                    N = N.NextSibling;
                }
            }
        }

        /// <summary>
        /// Containers are written in the order ClaimedRoles, CertifiedRolesV2, SignedAssertions,
        /// and any empty list is left out, so an object with no items saves as a bare element.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMNode RetNode;
            TElXMLDOMElement Ret, CL;
            int I;

            if (Document == null)
            {
                throw new EElXMLAdESError(725002, "No XML document available.");
            }

            Ret = Document.CreateElementNS(FNamespaceURI, this.FName);
            FXMLElement = Ret;

            if (FClaimedRoles.Count > 0)
            {
                CL = Document.CreateElementNS(FNamespaceURI, "ClaimedRoles");

                // Ret is pushed before the items are appended to the container and popped before
                // the container is appended, giving one Pop per Push within each block.
                if (Formatter != null)
                {
                    Formatter.Push(Ret);
                }

                for (I = 0; I <= FClaimedRoles.Count - 1; I++)
                {
                    // Overwrites the stored item's element name so it is saved as "ClaimedRole"
                    // regardless of the name it was created with; this change persists on the
                    // item.
                    FClaimedRoles[I].FName = "ClaimedRole";

                    if (Formatter != null)
                    {
                        Formatter.AppendElement(CL, FClaimedRoles[I] as TElXMLCustomElement, Document);
                    }
                    else
                    {
                        RetNode = FClaimedRoles[I].SaveToXML(Document);
                        CL.AppendChild(RetNode);
                    }
                }

                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Ret, CL);
                }
                else
                {
                    Ret.AppendChild(CL);
                }
            }

            if (FCertifiedRolesV2.Count > 0)
            {
                CL = Document.CreateElementNS(FNamespaceURI, "CertifiedRolesV2");

                if (Formatter != null)
                {
                    Formatter.Push(Ret);
                }

                for (I = 0; I <= FCertifiedRolesV2.Count - 1; I++)
                {
                    // Renamed to "CertifiedRole" so the output matches the item name LoadFromXML
                    // expects inside CertifiedRolesV2.
                    FCertifiedRolesV2[I].FName = "CertifiedRole";

                    if (Formatter != null)
                    {
                        Formatter.AppendElement(CL, FCertifiedRolesV2[I] as TElXMLCustomElement, Document);
                    }
                    else
                    {
                        RetNode = FCertifiedRolesV2[I].SaveToXML(Document);
                        CL.AppendChild(RetNode);
                    }
                }

                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Ret, CL);
                }
                else
                {
                    Ret.AppendChild(CL);
                }
            }

            if (FSignedAssertions.Count > 0)
            {
                CL = Document.CreateElementNS(FNamespaceURI, "SignedAssertions");

                if (Formatter != null)
                {
                    Formatter.Push(Ret);
                }

                for (I = 0; I <= FSignedAssertions.Count - 1; I++)
                {
                    // Renamed to "SignedAssertion", matching the item name LoadFromXML accepts.
                    FSignedAssertions[I].FName = "SignedAssertion";

                    if (Formatter != null)
                    {
                        Formatter.AppendElement(CL, FSignedAssertions[I] as TElXMLCustomElement, Document);
                    }
                    else
                    {
                        RetNode = FSignedAssertions[I].SaveToXML(Document);
                        CL.AppendChild(RetNode);
                    }
                }

                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Ret, CL);
                }
                else
                {
                    Ret.AppendChild(CL);
                }
            }

            return Ret;
        }

        /// <summary>
        /// The lists are exposed without setters; callers fill them directly, and Clear or Destroy
        /// act on these same instances.
        /// </summary>
        public TElXMLClaimedRolesList ClaimedRoles { get { return FClaimedRoles; } }
        public TElXMLCertifiedRolesListV2 CertifiedRolesV2 { get { return FCertifiedRolesV2; } }
        public TElXMLSignedAssertionsList SignedAssertions { get { return FSignedAssertions; } }

        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            new internal static readonly MetaClass fInstance;

            public MetaClass() : base()
            {
            }

            public static new MetaClass Instance { get { return fInstance; } }

            public override System.Type ActualType { get { return typeof(TElXMLSignerRoleV2); } }

            public new object @new(short AVersion)
            {
                return new TElXMLSignerRoleV2(AVersion);
            }

            public new object @new(short AVersion, string AName)
            {
                return new TElXMLSignerRoleV2(AVersion, AName);
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLSignerRoleV2(AVersion, AName, SupportedV141);
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }
        }

        /// <summary>
        /// Returns the shared factory for this type.
        /// </summary>
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLSignerRoleV2.MetaClass.Instance;
        }
    }
}
