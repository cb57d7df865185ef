/*
 * Reads and writes WebDAV access control data as XML elements in the "DAV:" namespace.
 * TElWebDAVACE holds one entry: a principal, possibly inverted, plus grant and deny privilege
 * bitmasks and protected and inherited markers. TElWebDAVACL owns a list of entries and maps each
 * one to an "ace" child element. TElWebDAVACLRestrictions holds the restriction flags and a
 * required principal, given either as a kind or as lists of hrefs or properties. Each LoadFromXML
 * fills fields from a given element and throws on structure it cannot read; each SaveToXML appends
 * new children to a given element through its owner document.
 */
using System;
using SBUtils;
using System.Collections;
using SBXMLCore;
using SBStrUtils;
using SBXMLUtils;

namespace SBWebDAVCommon
{
    public class TElWebDAVACE : TSBDisposableBase
    {
        private TSBPrincipalType FPrincipalType;
        private string FValue;
        private TElWebDAVPropertyInfo FProperty;
        private bool FInvert;
        private bool FProtected;
        private bool FInherited;
        private string FInheritedHref;
        /// <summary>
        /// Privilege bitmasks: LoadFromXML ORs in the value StrToPrivilege returns for each
        /// privilege element, so a grant listing two privileges yields the OR of their two bits.
        /// </summary>
        private short FGrant;
        private short FDeny;

        public TElWebDAVACE()
        {
            FValue = SBStrUtils.__Global.EmptyString;
            FInheritedHref = SBStrUtils.__Global.EmptyString;
            FPrincipalType = TSBPrincipalType.wptNone;
            FGrant = 0;
            FDeny = 0;
            FProperty = null;
        }

        public override void Destroy()
        {
            // FreeAndNil takes an object by reference, so the field goes through Obj and is cast
            // back; a null cast back leaves the field null.
            object Obj = FProperty;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FProperty = (TElWebDAVPropertyInfo)Obj;
            SBUtils.__Global.ReleaseString(ref FValue);
            SBUtils.__Global.ReleaseString(ref FInheritedHref);
            base.Destroy();
        }

        /// <summary>
        /// Reads an "ace" element. Fields missing from the XML keep their earlier values, and
        /// privilege bits are ORed onto the current masks instead of replacing them.
        /// </summary>
        public void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMElement NPrincipal, NChild1, NChild2;
            bool Deny;
            TElXMLNamespaceMap NS, NSP;
            TElXMLNodeSet Nodes = default(TElXMLNodeSet), NodesP = default(TElXMLNodeSet);
            object Obj;
            Deny = false;
            NS = new TElXMLNamespaceMap();
            try
            {
                NS.AddNamespace("D", "DAV:");
                // Protected is only a presence flag; the element's content is not read.
                FProtected = (SBXMLUtils.__Global.FindChildElementByLocalName(Element, "protected") != null);
                NChild1 = SBXMLUtils.__Global.FindChildElementByLocalName(Element, "inherited");
                FInherited = NChild1 != null;
                if (FInherited)
                {
                    // The inherited href is the text of the single child element of "inherited".
                    NChild2 = SBWebDAVCommon.__Global.SingleChildElement(NChild1);
                    FInheritedHref = NChild2.TextContent;
                }

                // A principal is accepted only when exactly one matching element is found;
                // otherwise the entry must carry exactly one "invert" element.
                Nodes = Element.SelectNodes("D:principal", NS);
#pragma warning disable
                if ((Nodes.Count == 1) && ((Nodes.get_NodeDefault(0)) is TElXMLDOMElement))
#pragma warning restore
                    NPrincipal = (Nodes.get_NodeDefault(0)) as TElXMLDOMElement;
                else
                {
                    // The first node set is freed before the variable is reused, because the
                    // finally block frees only the set the variable holds at the end.
                    Obj = Nodes;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    Nodes = (TElXMLNodeSet)Obj;
                    Nodes = Element.SelectNodes("D:invert", NS);
#pragma warning disable
                    if ((Nodes.Count == 1) &&
                        ((Nodes.get_NodeDefault(0)) is TElXMLDOMElement))
#pragma warning restore
                    {
                        // The "principal" element wrapped by "invert" is used as the principal
                        // container, so the href/all/... lookups below search its direct children.
                        NPrincipal = (Nodes.get_NodeDefault(0)) as TElXMLDOMElement;
                        NChild1 = SBXMLUtils.__Global.FindChildElementByLocalName(NPrincipal, "principal");
                        // If "invert" has no "principal" child, the "invert" element itself is
                        // searched for the principal kind below.
                        if (NChild1 != null)
                            NPrincipal = NChild1;
                        FInvert = true;
                    }
                    else
                        throw new EElWebDAVServerError("Invalid XML structure");
                }

                // "grant" is checked first and "deny" only when no grant exists, so an entry
                // holding both is read as a grant alone.
                NChild1 = SBXMLUtils.__Global.FindChildElementByLocalName(Element, "grant");
                if (NChild1 == null)
                {
                    NChild1 = SBXMLUtils.__Global.FindChildElementByLocalName(Element, "deny");
                    Deny = (NChild1 != null);
                }

                if (NChild1 == null)
                    throw new EElWebDAVServerError("Invalid XML structure");
                NSP = new TElXMLNamespaceMap();
                try
                {
                    NSP.AddNamespace("D", "DAV:");
                    // At least one privilege is required. Each privilege element must wrap exactly
                    // one element, whose namespace and local name StrToPrivilege turns into a bit.
                    NodesP = NChild1.SelectNodes("D:privilege", NSP);
                    if (NodesP.Count == 0)
                        throw new EElWebDAVServerError("Invalid XML structure");
                    short tmpPrivilege;
                    int Last = NodesP.Count - 1;
                    for (int i = 0; i <= Last; i++)
                    {
                        NChild2 = SBWebDAVCommon.__Global.SingleChildElement((NodesP.get_NodeDefault(i)) as TElXMLDOMElement);
                        if (NChild2 == null)
                            throw new EElWebDAVServerError("Invalid XML structure");
                        tmpPrivilege = SBWebDAVCommon.__Global.StrToPrivilege(NChild2.NamespaceURI, NChild2.LocalName);
                        if (Deny)
                            FDeny |= tmpPrivilege;
                        else
                            FGrant |= tmpPrivilege;

                    }

                }
                finally
                {
                    Obj = NodesP;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    NodesP = (TElXMLNodeSet)Obj;
                    Obj = NSP;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    NSP = (TElXMLNamespaceMap)Obj;
                }

                // The principal kind is chosen by the first child found in the order href, all,
                // authenticated, unauthenticated, property, self; each match returns early, and
                // the outer finally still frees the node set and namespace map. If none is found,
                // FPrincipalType is left unchanged, which is wptNone for a new entry.
                NChild1 = SBXMLUtils.__Global.FindChildElementByLocalName(NPrincipal, "href");
                if (NChild1 != null)
                {
                    FPrincipalType = TSBPrincipalType.wptHref;
                    FValue = NChild1.TextContent;
                    return;
                }

                NChild1 = SBXMLUtils.__Global.FindChildElementByLocalName(NPrincipal, "all");
                if (NChild1 != null)
                {
                    FPrincipalType = TSBPrincipalType.wptAll;
                    return;
                }

                NChild1 = SBXMLUtils.__Global.FindChildElementByLocalName(NPrincipal, "authenticated");
                if (NChild1 != null)
                {
                    FPrincipalType = TSBPrincipalType.wptAuthenticated;
                    return;
                }

                NChild1 = SBXMLUtils.__Global.FindChildElementByLocalName(NPrincipal, "unauthenticated");
                if (NChild1 != null)
                {
                    FPrincipalType = TSBPrincipalType.wptUnauthenticated;
                    return;
                }

                NChild1 = SBXMLUtils.__Global.FindChildElementByLocalName(NPrincipal, "property");
                if (NChild1 != null)
                {
                    FPrincipalType = TSBPrincipalType.wptProperty;
                    // For a property principal, FValue takes the whole text of the "property"
                    // element, and the property itself comes from its single child element.
                    FValue = NChild1.TextContent;
                    NChild2 = SBWebDAVCommon.__Global.SingleChildElement(NChild1);
                    if (NChild2 != null)
                        FProperty = new TElWebDAVPropertyInfo(NChild2.NamespaceURI, NChild2.LocalName, "");
                    if (FProperty != null)
                    {
                        // Only the local name is compared here, so "owner" or "group" in any
                        // namespace switches to the owner or group kind.
                        if (SBStrUtils.__Global.StringEquals(FProperty.Name, "owner"))
                            FPrincipalType = TSBPrincipalType.wptPropertyOwner;
                        else
                            if (SBStrUtils.__Global.StringEquals(FProperty.Name, "group"))
                                FPrincipalType = TSBPrincipalType.wptPropertyGroup;
                    }

                    return;
                }

                NChild1 = SBXMLUtils.__Global.FindChildElementByLocalName(NPrincipal, "self");
                if (NChild1 != null)
                {
                    FPrincipalType = TSBPrincipalType.wptSelf;
                    return;
                }
            }
            finally
            {
                Obj = Nodes;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Nodes = (TElXMLNodeSet)Obj;
                Obj = NS;
                SBUtils.__Global.FreeAndNil(ref Obj);
                NS = (TElXMLNamespaceMap)Obj;
            }

        }

        /// <summary>
        /// Appends the principal (wrapped in "invert" when FInvert is set), then a grant or deny
        /// block, then "protected" and "inherited", in that child order.
        /// </summary>
        public void SaveToXML(TElXMLDOMElement Element)
        {
            TElXMLDOMDocument Doc;
            TElXMLDOMElement NPrincipal, NP;
            TElXMLDOMElement NParent = null;
            Doc = Element.OwnerDocument;
            if (FInvert)
            {
                NParent = Doc.CreateElementNS("DAV:", "invert");
                NPrincipal = Doc.CreateElementNS("DAV:", "principal");
                NParent.AppendChild(NPrincipal);
                Element.AppendChild(NParent);
            }
            else
            {
                NPrincipal = Doc.CreateElementNS("DAV:", "principal");
                Element.AppendChild(NPrincipal);
            }

            // wptNone and any kind not listed leave the "principal" element empty.
            switch (FPrincipalType)
            {
                case TSBPrincipalType.wptHref:
                    NParent = Doc.CreateElementNS("DAV:", "href");
                    NParent.TextContent = FValue;
                    NPrincipal.AppendChild(NParent);
                    break;
                case TSBPrincipalType.wptAll:
                    NParent = Doc.CreateElementNS("DAV:", "all");
                    NPrincipal.AppendChild(NParent);
                    break;
                case TSBPrincipalType.wptAuthenticated:
                    NParent = Doc.CreateElementNS("DAV:", "authenticated");
                    NPrincipal.AppendChild(NParent);
                    break;
                case TSBPrincipalType.wptUnauthenticated:
                    NParent = Doc.CreateElementNS("DAV:", "unauthenticated");
                    NPrincipal.AppendChild(NParent);
                    break;
                case TSBPrincipalType.wptProperty:
                    NParent = Doc.CreateElementNS("DAV:", "property");
                    NPrincipal.AppendChild(NParent);
                    // This case reads FProperty's namespace and name, so a wptProperty entry needs
                    // FProperty set before saving.
                    NP = Doc.CreateElementNS(FProperty.NS, FProperty.Name);
                    NParent.AppendChild(NP);
                    break;
                case TSBPrincipalType.wptPropertyOwner:
                    NParent = Doc.CreateElementNS("DAV:", "property");
                    NPrincipal.AppendChild(NParent);
                    NP = Doc.CreateElementNS("DAV:", "owner");
                    NParent.AppendChild(NP);
                    break;
                case TSBPrincipalType.wptPropertyGroup:
                    NParent = Doc.CreateElementNS("DAV:", "property");
                    NPrincipal.AppendChild(NParent);
                    NP = Doc.CreateElementNS("DAV:", "group");
                    NParent.AppendChild(NP);
                    break;
                case TSBPrincipalType.wptSelf:
                    NParent = Doc.CreateElementNS("DAV:", "self");
                    NPrincipal.AppendChild(NParent);
                    break;
            }

            TElXMLDOMElement N;
            short[] A;
            int i;
            // Only one block is written: when FGrant is positive the grant block is written and
            // FDeny is not; otherwise the deny block comes from FDeny.
            if (FGrant > 0)
            {
                // PrivilegesArray splits the mask into the separate privilege values that are
                // written as elements.
                A = SBWebDAVCommon.__Global.PrivilegesArray(FGrant, true, true, true);
                // No "grant" element is made for an empty array, and the loop below then runs zero
                // times.
                if ((A != null ? A.Length : 0) > 0)
                {
                    NParent = Doc.CreateElementNS("DAV:", "grant");
                    Element.AppendChild(NParent);
                }

                if (A != null)
                    for (i = 0; i < A.Length; i++)
                    {
                        // Each privilege becomes "privilege" wrapping an empty element named by
                        // PrivilegeToStr; NPrincipal is reused here only as scratch.
                        N = Doc.CreateElementNS("DAV:", "privilege");
                        NParent.AppendChild(N);
                        NPrincipal = Doc.CreateElementNS("DAV:", SBWebDAVCommon.__Global.PrivilegeToStr(A[i]));
                        N.AppendChild(NPrincipal);
                    }

            }
            else
            {
                // When FDeny is also zero and yields no privileges, neither "grant" nor "deny" is
                // written.
                A = SBWebDAVCommon.__Global.PrivilegesArray(FDeny, true, true, true);
                if ((A != null ? A.Length : 0) > 0)
                {
                    NParent = Doc.CreateElementNS("DAV:", "deny");
                    Element.AppendChild(NParent);
                }

                if (A != null)
                    for (i = 0; i < A.Length; i++)
                    {
                        N = Doc.CreateElementNS("DAV:", "privilege");
                        NParent.AppendChild(N);
                        NPrincipal = Doc.CreateElementNS("DAV:", SBWebDAVCommon.__Global.PrivilegeToStr(A[i]));
                        N.AppendChild(NPrincipal);
                    }

            }

            if (FProtected)
            {
                NParent = Doc.CreateElementNS("DAV:", "protected");
                Element.AppendChild(NParent);
            }

            if (FInherited)
            {
                NParent = Doc.CreateElementNS("DAV:", "inherited");
                Element.AppendChild(NParent);
                NPrincipal = Doc.CreateElementNS("DAV:", "href");
                // The inherited href is written even when FInheritedHref is empty.
                NPrincipal.TextContent = FInheritedHref;
                NParent.AppendChild(NPrincipal);
            }

        }

        public TSBPrincipalType PrincipalType
        {
            get { return FPrincipalType; }
            set { FPrincipalType = value; }
        }
        public string Value
        {
            get { return FValue; }
            set { FValue = value; }
        }
        /// <summary>
        /// Destroy frees whatever object this property holds, so an assigned property info becomes
        /// owned by the entry.
        /// </summary>
        public TElWebDAVPropertyInfo _Property
        {
            get { return FProperty; }
            set { FProperty = value; }
        }
        public bool Invert
        {
            get { return FInvert; }
            set { FInvert = value; }
        }
        public bool _Protected
        {
            get { return FProtected; }
            set { FProtected = value; }
        }
        public bool _Inherited
        {
            get { return FInherited; }
            set { FInherited = value; }
        }
        public string InheritedHref
        {
            get { return FInheritedHref; }
            set { FInheritedHref = value; }
        }
        /// <summary>
        /// Grant and Deny expose the raw bitmasks that SaveToXML expands through PrivilegesArray.
        /// </summary>
        public short Grant
        {
            get { return FGrant; }
            set { FGrant = value; }
        }
        public short Deny
        {
            get { return FDeny; }
            set { FDeny = value; }
        }
    } // class TElWebDAVACE

    /// <summary>
    /// An ordered list of entries that it owns: Destroy frees each entry and then the list.
    /// </summary>
    public class TElWebDAVACL : TSBDisposableBase
    {
        private ArrayList FList;

        private TElWebDAVACE GetACE(int Index)
        {
            // The "as" cast yields null for an item that is not an entry; an index out of range
            // throws from ArrayList.
            return (FList[Index]) as TElWebDAVACE;
        }

        private int GetCount()
        {
            return FList.Count;
        }

        public TElWebDAVACL()
        {
            FList = new ArrayList();
        }

        public override void Destroy()
        {
            for (int i = 0; i < FList.Count; i++)
                (FList[i] as TElWebDAVACE).Free();
            object Obj = FList;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FList = (ArrayList)Obj;
            base.Destroy();
        }

        /// <summary>
        /// Returns the new item's index; from then on the list frees the entry in Destroy.
        /// </summary>
        public int Add(TElWebDAVACE Ace)
        {
            return FList.Add(Ace);
        }

        /// <summary>
        /// Only drops the reference: the removed entry is not freed here, and Destroy no longer
        /// reaches it.
        /// </summary>
        public void Remove(int Index)
        {
            FList.RemoveAt(Index);
        }

        /// <summary>
        /// Only the local name "acl" is checked, not its namespace. Parsed entries are appended
        /// after any entries already in the list.
        /// </summary>
        public void LoadFromXML(TElXMLDOMElement Element)
        {
            if (!SBStrUtils.__Global.StringEquals(Element.LocalName, "acl"))
                throw new EElWebDAVError(178177, "Invalid XML structure");
            TElXMLNamespaceMap NS;
            TElWebDAVACE ACE;
            TElXMLNodeSet Nodes = default(TElXMLNodeSet);
            object Obj;
            NS = new TElXMLNamespaceMap();
            try
            {
                NS.AddNamespace("D", "DAV:");
                Nodes = Element.SelectNodes("D:ace", NS);
                int Last = Nodes.Count - 1;
                for (int i = 0; i <= Last; i++)
                {
                    // Each entry is fully loaded before it is added; on failure it is freed and
                    // the exception rethrown, while entries added earlier stay in the list.
                    ACE = new TElWebDAVACE();
                    try
                    {
                        ACE.LoadFromXML((Nodes.get_NodeDefault(i)) as TElXMLDOMElement);
                    }
                    catch (System.Exception)
                    {
                        Obj = ACE;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        ACE = (TElWebDAVACE)Obj;
                        throw;
                    }

                    FList.Add(ACE);
                }

            }
            finally
            {
                Obj = Nodes;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Nodes = (TElXMLNodeSet)Obj;
                Obj = NS;
                SBUtils.__Global.FreeAndNil(ref Obj);
                NS = (TElXMLNamespaceMap)Obj;
            }

        }

        public void SaveToXML(TElXMLDOMElement Element)
        {
            TElXMLDOMElement NParent;
            int Last = FList.Count - 1;
            for (int i = 0; i <= Last; i++)
            {
                // Writes one "ace" element per entry, in list order, and lets the entry fill it.
                NParent = Element.OwnerDocument.CreateElementNS("DAV:", "ace");
                Element.AppendChild(NParent);
                GetACE(i).SaveToXML(NParent);
            }

        }

        public int Count
        {
            get { return this.GetCount(); }
        }
        /// <summary>
        /// IndexerName makes other .NET languages see this indexer as a property named "ACEs".
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("ACEs")]
        public TElWebDAVACE this[int Index]
        {
            get { return this.GetACE(Index); }
        }
    } // class TElWebDAVACL

    /// <summary>
    /// Holds restriction flags and one required principal; FHrefs is used for the href kind and
    /// FProperties for the property kinds, and both lists are owned and freed in Destroy.
    /// </summary>
    public class TElWebDAVACLRestrictions : TSBDisposableBase
    {
        private bool FGrantOnly;
        private bool FNoInvert;
        private bool FDenyBeforeGrant;
        private TSBPrincipalType FRequiredPrincipal;
        private SBStringList.TElStringList FHrefs;
        private TElWebDAVPropertyInfoList FProperties;

        public TElWebDAVACLRestrictions()
        {
            FHrefs = new SBStringList.TElStringList();
            FProperties = new TElWebDAVPropertyInfoList();
            FRequiredPrincipal = TSBPrincipalType.wptNone;
        }

        public override void Destroy()
        {
            object Obj = FProperties;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FProperties = (TElWebDAVPropertyInfoList)Obj;
            Obj = FHrefs;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FHrefs = (SBStringList.TElStringList)Obj;
            base.Destroy();
        }

        public void LoadFromXML(TElXMLDOMElement Element)
        {
            if (!SBStrUtils.__Global.StringEquals(Element.LocalName, "acl-restrictions"))
                throw new EElWebDAVError(178177, "Invalid XML structure");
            // The three restriction flags are set from the presence of their "DAV:" elements;
            // their content is not read.
            FGrantOnly = (SBXMLUtils.__Global.FindElementByName(Element, "grant-only", "DAV:") != null);
            FNoInvert = (SBXMLUtils.__Global.FindElementByName(Element, "no-invert", "DAV:") != null);
            FDenyBeforeGrant = (SBXMLUtils.__Global.FindElementByName(Element, "deny-before-grant", "DAV:") != null);
            TElXMLDOMElement NRequired = SBXMLUtils.__Global.FindElementByName(Element, "required-principal", "DAV:");
            // Without "required-principal", the method returns and FRequiredPrincipal, FHrefs and
            // FProperties keep their earlier values.
            if (NRequired == null)
                return;
            // The outer "required-principal" element is kept because hrefs and properties are
            // selected beneath it, while NRequired moves to its single child.
            TElXMLDOMElement NRequiredElem = NRequired;
            NRequired = SBWebDAVCommon.__Global.SingleChildElement(NRequired);
            // The namespace test here checks the acl-restrictions element itself, not the child.
            if ((NRequired == null) || !SBStrUtils.__Global.StringEquals(Element.NamespaceURI, "DAV:"))
                throw new EElWebDAVError(178177, "Invalid XML structure");
            // The final else binds to the "self" test, so the href/property block runs for every
            // child name other than all, authenticated, unauthenticated and self.
            FRequiredPrincipal = TSBPrincipalType.wptNone;
            if (SBStrUtils.__Global.StringEquals(NRequired.LocalName, "all"))
                FRequiredPrincipal = TSBPrincipalType.wptAll;
            else
                if (SBStrUtils.__Global.StringEquals(NRequired.LocalName, "authenticated"))
                    FRequiredPrincipal = TSBPrincipalType.wptAuthenticated;
                else
                    if (SBStrUtils.__Global.StringEquals(NRequired.LocalName, "unauthenticated"))
                        FRequiredPrincipal = TSBPrincipalType.wptUnauthenticated;
                    else
                        if (SBStrUtils.__Global.StringEquals(NRequired.LocalName, "self"))
                            FRequiredPrincipal = TSBPrincipalType.wptSelf;
            else
            {
                TElXMLNamespaceMap NS = new TElXMLNamespaceMap();
                TElXMLNodeSet Nodes = default(TElXMLNodeSet);
                try
                {
                    NS.AddNamespace("D", "DAV:");
                    // hrefs and properties are selected under "required-principal". An href found
                    // here wins, and properties are then skipped.
                    Nodes = NRequiredElem.SelectNodes("D:href", NS);
                    // For example, two href children give wptHref, and FHrefs holds both texts in
                    // document order after being cleared.
                    if (Nodes.Count > 0)
                    {
                        FRequiredPrincipal = TSBPrincipalType.wptHref;
                        FHrefs.Clear();
                        int Last = Nodes.Count - 1;
                        for (int i = 0; i <= Last; i++)
                            FHrefs.Add((Nodes.get_NodeDefault(i) as TElXMLDOMElement).TextContent);
                    }

                    // Returning here still runs the finally block below.
                    if (FRequiredPrincipal != TSBPrincipalType.wptNone)
                        return;
                    Nodes = NRequiredElem.SelectNodes("D:property", NS);
                    if (Nodes.Count > 0)
                    {
                        FRequiredPrincipal = TSBPrincipalType.wptProperty;
                        FProperties.Clear();
                        TElWebDAVPropertyInfo Property;
                        int Last = Nodes.Count - 1;
                        for (int i = 0; i <= Last; i++)
                        {
                            // Every "property" must wrap exactly one element, or the whole load
                            // fails partway, with FProperties only partly filled.
                            TElXMLDOMElement PChild = SBWebDAVCommon.__Global.SingleChildElement((Nodes.get_NodeDefault(i)) as TElXMLDOMElement);
                            if (PChild == null)
                                throw new EElWebDAVError(178177, "Invalid XML structure");
                            Property = new TElWebDAVPropertyInfo(PChild.NamespaceURI,
                                PChild.LocalName, "");
                            FProperties.Add(Property);
                        }

                        // Only a single DAV: property named group or owner becomes a special kind;
                        // one DAV:owner gives wptPropertyOwner, while two properties stay
                        // wptProperty.
                        if ((Nodes.Count == 1) && SBStrUtils.__Global.StringEquals(FProperties[0].NS, "DAV:"))
                        {
                            if (SBStrUtils.__Global.StringEquals(FProperties[0].Name, "group"))
                                FRequiredPrincipal = TSBPrincipalType.wptPropertyGroup;
                            else
                                if (SBStrUtils.__Global.StringEquals(FProperties[0].Name, "owner"))
                                    FRequiredPrincipal = TSBPrincipalType.wptPropertyOwner;
                        }

                    }

                }
                finally
                {
                    object Obj = Nodes;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    Nodes = (TElXMLNodeSet)Obj;
                    Obj = NS;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    NS = (TElXMLNamespaceMap)Obj;
                }

            }

        }

        /// <summary>
        /// Appends the set flags first, then "required-principal" filled according to
        /// RequiredPrincipal.
        /// </summary>
        public void SaveToXML(TElXMLDOMElement Element)
        {
            TElWebDAVACLRestrictions Current = this;
            TElXMLDOMDocument Doc;
            TElXMLDOMElement NParent, NP, NChild;
            NParent = null;
            Doc = Element.OwnerDocument;
            if (Current.GrantOnly)
            {
                NParent = Doc.CreateElementNS("DAV:", "grant-only");
                Element.AppendChild(NParent);
            }

            if (Current.NoInvert)
            {
                NParent = Doc.CreateElementNS("DAV:", "no-invert");
                Element.AppendChild(NParent);
            }

            if (Current.DenyBeforeGrant)
            {
                NParent = Doc.CreateElementNS("DAV:", "deny-before-grant");
                Element.AppendChild(NParent);
            }

            // The container is created only when a principal is required; wptNone reaches the
            // default case, so NParent is not used.
            if (Current.RequiredPrincipal != TSBPrincipalType.wptNone)
            {
                NParent = Doc.CreateElementNS("DAV:", "required-principal");
                Element.AppendChild(NParent);
            }

            switch (Current.RequiredPrincipal)
            {
                case TSBPrincipalType.wptAll:
                    NP = Doc.CreateElementNS("DAV:", "all");
                    NParent.AppendChild(NP);
                    break;
                case TSBPrincipalType.wptAuthenticated:
                    NP = Doc.CreateElementNS("DAV:", "authenticated");
                    NParent.AppendChild(NP);
                    break;
                case TSBPrincipalType.wptUnauthenticated:
                    NP = Doc.CreateElementNS("DAV:", "unauthenticated");
                    NParent.AppendChild(NP);
                    break;
                case TSBPrincipalType.wptSelf:
                    NP = Doc.CreateElementNS("DAV:", "self");
                    NParent.AppendChild(NP);
                    break;
                case TSBPrincipalType.wptPropertyOwner:
                    NP = Doc.CreateElementNS("DAV:", "property");
                    NParent.AppendChild(NP);
                    NChild = Doc.CreateElementNS("DAV:", "owner");
                    NP.AppendChild(NChild);
                    break;
                case TSBPrincipalType.wptPropertyGroup:
                    NP = Doc.CreateElementNS("DAV:", "property");
                    NParent.AppendChild(NP);
                    NChild = Doc.CreateElementNS("DAV:", "group");
                    NP.AppendChild(NChild);
                    break;
                case TSBPrincipalType.wptHref:
                    // Each stored href becomes its own "href" element; an empty list leaves
                    // "required-principal" empty.
                    for (int i = 0; i <= Current.Hrefs.Count - 1; i++)
                    {
                        NP = Doc.CreateElementNS("DAV:", "href");
                        NP.TextContent = Current.Hrefs[i];
                        NParent.AppendChild(NP);
                    }

                    break;
                case TSBPrincipalType.wptProperty:
                    // Each property gets its own "property" wrapper holding an empty element with
                    // the property's namespace and name.
                    for (int i = 0; i <= Current.Properties.Count - 1; i++)
                    {
                        NP = Doc.CreateElementNS("DAV:", "property");
                        NParent.AppendChild(NP);
                        NChild = Doc.CreateElementNS(Current.Properties[i].NS, Current.Properties[i].Name);
                        NP.AppendChild(NChild);
                    }

                    break;
                default:
                    break;
            }
        }

        public bool GrantOnly
        {
            get { return FGrantOnly; }
            set { FGrantOnly = value; }
        }
        public bool NoInvert
        {
            get { return FNoInvert; }
            set { FNoInvert = value; }
        }
        public bool DenyBeforeGrant
        {
            get { return FDenyBeforeGrant; }
            set { FDenyBeforeGrant = value; }
        }
        public TSBPrincipalType RequiredPrincipal
        {
            get { return FRequiredPrincipal; }
            set { FRequiredPrincipal = value; }
        }
        /// <summary>
        /// Read-only reference: the list cannot be replaced, but its contents can be edited and are
        /// used when RequiredPrincipal is wptHref.
        /// </summary>
        public SBStringList.TElStringList Hrefs
        {
            get { return FHrefs; }
        }
        public TElWebDAVPropertyInfoList Properties
        {
            get { return FProperties; }
        }
    } // class TElWebDAVACLRestrictions
} // namespace SBWebDAVCommon
