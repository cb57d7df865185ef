/*
 * Implements an XML decryption transform. It takes a node or node list, finds the
 * xenc:EncryptedData elements in it, decrypts them with configured key data or with keys supplied
 * through a callback, and returns a copy of the input with the plaintext spliced in where each
 * encrypted element stood. TElXMLDecryptionExcept records an Id/URI pair. The custom base class
 * owns a list of these pairs, loads and saves it as Except child elements, and leaves out of
 * decryption any element whose Id matches a '#'-prefixed except URI. In the concrete transform,
 * the TransformData overloads call Decrypt, which calls DecryptXML once per encrypted element, and
 * then fill the reference-node array in step with the output nodes.
 */
using System;
using SBUtils;
using SBXMLDefs;

namespace SBXMLEnc
{
    /// <summary>
    /// One Id/URI pair from an Except entry. Only URI takes part in matching, in
    /// GetEncryptedDataElements, while ID is kept only so that SaveToXML can write it back out.
    /// </summary>
    public class TElXMLDecryptionExcept : TSBDisposableBase
    {

        protected string FID;
        protected string FURI;
        public TElXMLDecryptionExcept() : base()
        {
            FID = SBXMLDefs.__Global.EmptyXMLString;
            FURI = SBXMLDefs.__Global.EmptyXMLString;
        }
        /// <summary>
        /// Releases both strings before the base teardown runs.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FID);
            SBUtils.__Global.ReleaseString(ref FURI);
            base.Destroy();
        }
        /// <summary>
        /// Returns a new object owned by the caller, holding the same two strings.
        /// TElXMLDecryptionTransform.Clone uses it so that a copied transform never shares except
        /// objects with its source.
        /// </summary>
        public TElXMLDecryptionExcept Clone()
        {
            TElXMLDecryptionExcept Result = new TElXMLDecryptionExcept();
            Result.FID = FID;
            Result.FURI = FURI;
            return Result;
        }

        public string ID {
            get {
                return FID;
            }
            set {
                FID = value;
            }
        }

        public string URI {
            get {
                return FURI;
            }
            set {
                FURI = value;
            }
        }
    } // TElXMLDecryptionExcept

    /// <summary>
    /// Shared state for decryption transforms: an owned list of excepts, key data, and a callback
    /// that DecryptXML uses to get more keys when decryption fails.
    /// </summary>
    public abstract class TElXMLCustomDecryptionTransform : SBXMLTransform.TElXMLTransform
    {
        /// <summary>
        /// Owns its TElXMLDecryptionExcept items: Delete, Clear and Destroy free them, so a caller
        /// must not free an object after adding it here.
        /// </summary>
        protected internal System.Collections.ArrayList FExcepts;
        /// <summary>
        /// Held by reference only: Destroy does not free it, and Clone copies the same reference
        /// into the new transform.
        /// </summary>
        protected internal SBXMLSec.TElXMLKeyInfoData FKeyData;
        protected internal TSBXMLDecryptKeyDataEvent FOnKeyData;

        /// <summary>
        /// Passes the reference to the object-typed helper and casts the result back, so Obj ends
        /// up holding whatever the helper leaves, which is null once the object is freed.
        /// </summary>
        internal static void FreeAndNil<T>(ref T Obj) where T : class
        {
            object tmp = Obj;
            SBUtils.__Global.FreeAndNil(ref tmp);
            Obj = tmp as T;
        }

        /// <summary>
        /// Frees every except and nulls its slot before emptying the list, so no freed object stays
        /// reachable through FExcepts.
        /// </summary>
        protected internal void ClearDecryptionExcept()
        {
            int i;
            int stop;
            stop = FExcepts.Count - 1;
            for (i = 0; i <= stop; i++)
            {
                (FExcepts[i] as TElXMLDecryptionExcept).Free();
                FExcepts[i] = null;
            }
            FExcepts.Clear();
        }
        
        protected internal int GetCount()
        {
            return FExcepts.Count;
        }
        
        /// <summary>
        /// Collects the EncryptedData elements found from Node, then drops those named by an
        /// except. Decrypt calls it on the input and again on a deep copy, and pairs the two
        /// results by index, so both calls must apply the same filtering.
        /// </summary>
        protected internal SBXMLCore.TElXMLNodeSet GetEncryptedDataElements(SBXMLCore.TElXMLDOMNode Node)
        {
            SBXMLCore.TElXMLNodeSet Result = default(SBXMLCore.TElXMLNodeSet);
            SBXMLCore.TElXMLNamespaceMap nsMap = default(SBXMLCore.TElXMLNamespaceMap);
            int i = 0;
            SBXMLCore.TElXMLDOMElement el = default(SBXMLCore.TElXMLDOMElement);
            string ss = null;
            nsMap = new SBXMLCore.TElXMLNamespaceMap();
            try
            {
                nsMap.AddNamespace("xenc", "http://www.w3.org/2001/04/xmlenc#");
                Result = Node.SelectNodes("//xenc:EncryptedData", nsMap);
                // A null selection is returned as is, with no except filtering.
                if (Result == null)
                {
                	return Result;
                }
                for (i = 0; i <= FExcepts.Count - 1; i++)
                {
                    ss = (FExcepts[i] as TElXMLDecryptionExcept).URI;
                    // Only fragment URIs starting with '#' are honoured. Any other except URI is
                    // silently ignored.
                    if (((ss != null) ? ss.Length : 0) > 0 && ss[0] == '#')
                    {
                        // When the id cannot be extracted, or comes out empty, this except is
                        // skipped rather than reported.
                        if (SBXMLUtils.__Global.ExtractIdFromLocalURI(ss, out ss) && ((ss != null) ? ss.Length : 0) > 0)
                        {
                            int k = 0;
                            // Walks backwards so that Delete(k) only shifts entries that have
                            // already been checked.
                            for (k = Result.Count - 1; k >= 0; k--)
                            {
                                if (Result[k].NodeType == SBXMLCore.__Global.XML_ELEMENT_NODE)
                                {
                                    el = Result[k] as SBXMLCore.TElXMLDOMElement;
                                    // Matches the id against three attribute spellings. A hit on
                                    // any of them removes the element from the set.
                                    if (el.get_AttribStrings("Id") == ss || el.get_AttribStrings("id") == ss || el.get_AttribStrings("ID") == ss)
                                    {
                                        Result.Delete(k);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when SelectNodes throws, so the namespace map is always freed.
                FreeAndNil(ref nsMap);
                SBUtils.__Global.ReleaseString(ref ss);
            }
            return Result;
        }
        
        /// <summary>
        /// Returns the stored object itself, not a copy. Any index outside 0..Count-1 raises error
        /// 724995.
        /// </summary>
        public TElXMLDecryptionExcept GetExcept(int Index)
        {
            TElXMLDecryptionExcept Result = default(TElXMLDecryptionExcept);
            if (Index >= 0 && Index < FExcepts.Count)
            {
                Result = FExcepts[Index] as TElXMLDecryptionExcept;
            }
            else
            {
                throw new EElXMLTransformError(724995, "Index out of bounds ({0}).", Index);
            }
            return Result;
        }
        
        /// <summary>
        /// Starts with an empty transform-property set and an empty except list.
        /// </summary>
        public TElXMLCustomDecryptionTransform() : base()
        {
            FTransformProperties = new SBUtils.TElSet() ;
            FExcepts = new System.Collections.ArrayList() ;
        }
        /// <summary>
        /// Frees the excepts before freeing the list that holds them, and only then lets the base
        /// class tear down.
        /// </summary>
        public override void Destroy()
        {
            TElXMLCustomDecryptionTransform self = this;
            self.ClearDecryptionExcept();
            FreeAndNil(ref FExcepts);
            base.Destroy();
        }
        /// <summary>
        /// Reads Except children into the list after the base class has parsed the element. Entries
        /// are appended to whatever the list already holds, and text and comment children are
        /// skipped.
        /// </summary>
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            TElXMLCustomDecryptionTransform self = this;
            base.LoadFromXML(Element);
            SBXMLCore.TElXMLDOMNode node = default(SBXMLCore.TElXMLDOMNode);
            node = Element.FirstChild;
            while (true) {
                if (node == null) {
                    break;
                }
                // Only the local name is checked, so an Except element in any namespace is
                // accepted.
                if (node.NodeType == SBXMLCore.__Global.XML_ELEMENT_NODE && node.LocalName == "Except")
                {
                    SBXMLCore.TElXMLDOMElement l_el = default(SBXMLCore.TElXMLDOMElement);
                    l_el = node as SBXMLCore.TElXMLDOMElement;
                    self.Add(l_el.get_AttribStrings("Id"), l_el.get_AttribStrings("URI"));
                }
                else if (node.NodeType != SBXMLCore.__Global.XML_TEXT_NODE && node.NodeType != SBXMLCore.__Global.XML_COMMENT_NODE)
                {
                    // Processing instructions, CDATA or any other element name abort the load, but
                    // excepts added earlier in the loop stay in the list.
                    throw new EElXMLTransformError(725009, "Invalid XML element.");
                }
                node = node.NextSibling;
            }
        }
        /// <summary>
        /// Writes one Except element in the decrypt namespace per list entry, in list order, under
        /// the element built by the base class.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            TElXMLCustomDecryptionTransform self = this;
            SBXMLCore.TElXMLDOMElement Result = default(SBXMLCore.TElXMLDOMElement);
            SBXMLCore.TElXMLDOMElement l_el = default(SBXMLCore.TElXMLDOMElement);
            TElXMLDecryptionExcept exc = default(TElXMLDecryptionExcept);
            int i = 0;
            Result = base.SaveToXML(Document, Formatter);
            for (i = 0; i <= self.Count - 1; i++)
            {
                l_el = Document.CreateElementNS("http://www.w3.org/2002/07/decrypt#", "Except");
                exc = FExcepts[i] as TElXMLDecryptionExcept;
                // The Id attribute is written only when non-empty. URI is written always, even
                // when it is empty.
                if (((exc.ID != null) ? exc.ID.Length : 0) > 0)
                {
                    l_el.set_AttribStrings("Id", exc.ID);
                }
                l_el.set_AttribStrings("URI", exc.URI);
                // With a formatter the child goes through it; otherwise it is appended directly.
                if (Formatter != null)
                {
                    Formatter.AppendElement(Result, l_el);
                }
                else
                {
                    Result.AppendChild(l_el);
                }
            }
            return Result;
        }
        /// <summary>
        /// Takes ownership of AExcept and returns its list index. A null argument adds nothing and
        /// returns -1.
        /// </summary>
        public int Add(TElXMLDecryptionExcept AExcept)
        {
            int Result = 0;
            if (AExcept != null)
            {
                Result = FExcepts.Add(AExcept);
            }
            else
            {
                Result = -1;
            }
            return Result;
        }
        
        /// <summary>
        /// Builds a new except from the two strings, and the list owns it. The return value is the
        /// same as from the object overload.
        /// </summary>
        public int Add(string ExceptID, string ExceptURI)
        {
            int Result = 0;
            TElXMLCustomDecryptionTransform self = this;
            TElXMLDecryptionExcept exc = default(TElXMLDecryptionExcept);
            exc = new TElXMLDecryptionExcept();
            exc.ID = ExceptID;
            exc.URI = ExceptURI;
            Result = self.Add(exc);
            return Result;
        }

        
        /// <summary>
        /// No bounds check here: an Index equal to Count appends, and anything outside 0..Count
        /// makes ArrayList throw ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int Index, TElXMLDecryptionExcept AExcept)
        {
            FExcepts.Insert(Index, AExcept);
        }

        
        /// <summary>
        /// Frees the except at Index and then removes its slot. An out-of-range index raises error
        /// 724995 and changes nothing.
        /// </summary>
        public void Delete(int Index)
        {
            if (Index >= 0 && Index < FExcepts.Count)
            {
                (FExcepts[Index] as TElXMLDecryptionExcept).Free();
                FExcepts.RemoveAt(Index);
            }
            else
            {
                throw new EElXMLTransformError(724995, "Index out of bounds ({0}).", Index);
            }
        }

        /// <summary>
        /// Clears base-class state first, then frees and removes every except.
        /// </summary>
        public override void Clear()
        {
            TElXMLCustomDecryptionTransform self = this;
            base.Clear();
            self.ClearDecryptionExcept();
        }

        public int Count {
            get {
                TElXMLCustomDecryptionTransform self = this;
                return self.GetCount();
            }
        }

        /// <summary>
        /// Read-only indexer exposed under the name Excepts. It goes through GetExcept, so it
        /// shares that method's bounds check.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Excepts")]
        public TElXMLDecryptionExcept this[int Index] {
            get {
                TElXMLCustomDecryptionTransform self = this;
                return self.GetExcept(Index);
            }
        }

        public SBXMLSec.TElXMLKeyInfoData KeyData {
            get {
                return FKeyData;
            }
            set {
                FKeyData = value;
            }
        }

        /// <summary>
        /// Handlers are combined into one multicast delegate. When it is invoked, the bool returned
        /// is the last handler's.
        /// </summary>
        public event TSBXMLDecryptKeyDataEvent OnKeyData
        {
            add
            {
                FOnKeyData = System.Delegate.Combine(FOnKeyData, value) as TSBXMLDecryptKeyDataEvent;
            }
            remove
            {
                FOnKeyData = System.Delegate.Remove(FOnKeyData, value) as TSBXMLDecryptKeyDataEvent;
            }
        }
        public override SBXMLTransform.TElXMLTransform.MetaClass GetMetaClass()
        {
            return TElXMLCustomDecryptionTransform.MetaClass.fInstance;
        }
        /// <summary>
        /// Singleton metaclass describing the abstract type. Its factory method refuses to create
        /// an instance.
        /// </summary>
        public new class MetaClass : SBXMLTransform.TElXMLTransform.MetaClass
        {
            internal static readonly TElXMLCustomDecryptionTransform.MetaClass fInstance;
            public MetaClass() : base() {
            }
            public static TElXMLCustomDecryptionTransform.MetaClass Instance { 
                get { return fInstance; }
            }

            public override Type ActualType {
                get { return typeof(TElXMLCustomDecryptionTransform); }
            }
            static MetaClass() {
                fInstance = new TElXMLCustomDecryptionTransform.MetaClass();
            }
            public override object @new()
            {
                throw new System.Exception("abstract method");
            }
        }
    }

    /// <summary>
    /// Concrete transform for the decrypt#XML algorithm. It turns node input into decrypted node
    /// lists and rejects binary input.
    /// </summary>
    public class TElXMLDecryptionTransform : TElXMLCustomDecryptionTransform
    {
        /// <summary>
        /// The copy shares the key data and handler references with this transform but owns fresh
        /// clones of every except.
        /// </summary>
        protected internal override SBXMLTransform.TElXMLTransform Clone()
        {
            TElXMLDecryptionTransform self = this;
            SBXMLTransform.TElXMLTransform Result = default(SBXMLTransform.TElXMLTransform);
            int i;
            Result = new TElXMLDecryptionTransform();
            Result.TransformAlgorithmURI = this.FTransformAlgorithmURI;
            (Result as TElXMLCustomDecryptionTransform).FKeyData = this.FKeyData;
            (Result as TElXMLCustomDecryptionTransform).FOnKeyData = this.FOnKeyData;
            for (i = 0; i <= FExcepts.Count - 1; i++)
            {
                (Result as TElXMLCustomDecryptionTransform).Add(self[i].Clone());
            }
            return Result;
        }
        
        /// <summary>
        /// Produces a decrypted copy of Node, leaving Node itself untouched. The copy is made by
        /// replacing each encrypted element with a numbered text placeholder, canonicalizing and
        /// reparsing, then swapping each placeholder for its plaintext. For example, with
        /// EncryptedData children A and B and an except "#b" matching B's Id: A's copy becomes
        /// ENCRYPTED_DATA_0, B's copy is removed, A is decrypted, and its nodes replace the
        /// placeholder.
        /// </summary>
        protected internal SBXMLCore.TElXMLDOMNodeList Decrypt(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode ReferenceNode)
        {
            SBXMLCore.TElXMLDOMNodeList Result = default(SBXMLCore.TElXMLDOMNodeList);
            string ss = null;
            TElXMLDecryptionTransform self = this;
            SBXMLCore.TElXMLDOMDocument doc = default(SBXMLCore.TElXMLDOMDocument);
            SBXMLCore.TElXMLNamespaceMap nsMap = default(SBXMLCore.TElXMLNamespaceMap);
            SBXMLCore.TElXMLNodeSet l_nodes = default(SBXMLCore.TElXMLNodeSet);
            SBXMLCore.TElXMLNodeSet decryptedNodes = default(SBXMLCore.TElXMLNodeSet);
            SBXMLCore.TElXMLNodeSet innerNodes = default(SBXMLCore.TElXMLNodeSet);
            SBXMLCore.TElXMLDOMNodeList nl = default(SBXMLCore.TElXMLDOMNodeList);
            SBXMLCore.TElXMLDOMNodeList nl2 = default(SBXMLCore.TElXMLDOMNodeList);
            SBXMLCore.TElXMLDOMNode el = default(SBXMLCore.TElXMLDOMNode);
            SBXMLCore.TElXMLDOMNode p = default(SBXMLCore.TElXMLDOMNode);
            SBXMLCore.TElXMLDOMText ed = default(SBXMLCore.TElXMLDOMText);
            int i = 0;
            int j = 0;
            int k = 0;
            int l = 0;
            try
            {
                doc = Node.OwnerDocument;
                l_nodes = self.GetEncryptedDataElements(Node);
                // With nothing to decrypt, the result is still a reparsed canonical copy of Node
                // within doc, not Node itself.
                if (l_nodes.Count == 0)
                {
                    if (Node is SBXMLCore.TElXMLDOMElement)
                    {
                        ss = (Node as SBXMLCore.TElXMLDOMElement).GetOuterXMLCanonical(1, ReferenceNode);
                    }
                    else
                    {
                        ss = Node.GetOuterXMLCanonical(1);
                    }
                    Result = SBXMLUtils.__Global.ParseNodeListFromXMLString(ss, doc);
                    FreeAndNil(ref l_nodes);
                    return Result;
                }
                // All edits below happen on a deep copy, so the caller's tree keeps its
                // EncryptedData elements.
                el = Node.CloneNode(true);
                decryptedNodes = self.GetEncryptedDataElements(el);
                for (i = 0; i <= decryptedNodes.Count - 1; i++)
                {
                    // The placeholder number i matches index i in l_nodes, which is how the second
                    // loop pairs each original encrypted element with its slot in the copy.
                    ed = doc.CreateTextNode("ENCRYPTED_DATA_" + SBStrUtils.__Global.IntToStr(i));
                    // When the copied node is itself the encrypted element, the placeholder text
                    // node takes its place as the whole result.
                    if (decryptedNodes[i] == el)
                    {
                        FreeAndNil(ref el);
                        el = ed;
                    }
                    else
                    {
                        decryptedNodes[i].ParentNode.ReplaceChild(ed, decryptedNodes[i]);
                    }
                }
                FreeAndNil(ref decryptedNodes);
                nsMap = new SBXMLCore.TElXMLNamespaceMap() ;
                try
                {
                    nsMap.AddNamespace("xenc", "http://www.w3.org/2001/04/xmlenc#");
                    // Whatever EncryptedData survives here was kept out by the except list, and it
                    // is detached from the copy.
                    decryptedNodes = el.SelectNodes("//xenc:EncryptedData") ;
                    for (i = 0; i <= decryptedNodes.Count - 1; i++)
                    {
                        if (decryptedNodes[i].ParentNode != null)
                        {
                            decryptedNodes[i].ParentNode.RemoveChild(decryptedNodes[i]);
                        }
                    }
                    FreeAndNil(ref decryptedNodes);
                }
                finally
                {
                    FreeAndNil(ref nsMap);
                }
                if (el is SBXMLCore.TElXMLDOMElement)
                {
                    ss = (el as SBXMLCore.TElXMLDOMElement).GetOuterXMLCanonical(1, ReferenceNode);
                }
                else
                {
                    ss = el.GetOuterXMLCanonical(1);
                }
                // Reparsing the canonical form gives an element owned by Node's document, and the
                // placeholders are looked up in that new tree.
                el = SBXMLUtils.__Global.ParseElementFromXMLString(ss, Node.OwnerDocument);
                for (i = 0; i <= l_nodes.Count - 1; i++)
                {
                    // A missing placeholder means the copy and l_nodes fell out of step, which
                    // raises error 724993.
                    ed = self.FindTextNode(el, "ENCRYPTED_DATA_" + SBStrUtils.__Global.IntToStr(i)) as SBXMLCore.TElXMLDOMText;
                    if (ed == null)
                    {
                        throw new EElXMLTransformError(724993, "Transform internal error");
                    }
                    // Decrypts the original element, not its copy, so the decryptor sees the
                    // source document.
                    nl = self.DecryptXML(l_nodes[i] as SBXMLCore.TElXMLDOMElement);
                    if (nl == null)
                    {
                        // When there is no plaintext, the loop moves on and leaves the placeholder
                        // text in place.
                        continue;
                    }
                    j = 0;
                    // j only advances once nl[j] contains no EncryptedData, so a node is scanned
                    // again after each round of inner decryption until nested layers are gone.
                    while (j < nl.Length)
                    {
                        innerNodes = self.GetEncryptedDataElements(nl[j]);
                        if (innerNodes != null && innerNodes.Count > 0)
                        {
                            for (k = 0; k <= innerNodes.Count - 1; k++)
                            {
                                nl2 = self.DecryptXML(innerNodes[k] as SBXMLCore.TElXMLDOMElement);
                                if (innerNodes[k] == l_nodes[j])
                                {
                                    if (nl.Length == 0)
                                    {
                                        FreeAndNil(ref nl);
                                        nl = nl2;
                                    }
                                    else
                                    {
                                        p = nl[0].ParentNode;
                                        for (l = 0; l <= nl2.Length - 1; l++)
                                        {
                                            p.InsertBefore(nl2[l].CloneNode(true), nl[j]);
                                        }
                                        FreeAndNil(ref nl2);
                                    }
                                    break;
                                }
                                // Inner plaintext is inserted as clones before the inner encrypted
                                // element, which is then removed.
                                for (l = 0; l <= nl2.Length - 1; l++)
                                {
                                    innerNodes[k].ParentNode.InsertBefore(nl2[l].CloneNode(true), innerNodes[k]);
                                }
                                innerNodes[k].ParentNode.RemoveChild(innerNodes[k]);
                                FreeAndNil(ref nl2);
                            }
                        }
                        else
                        {
                            j++;
                        }
                        FreeAndNil(ref innerNodes);
                    }
                    // The whole input was one encrypted element, so the decrypted list is returned
                    // directly instead of being spliced into a parent.
                    if (ed == el)
                    {
                        FreeAndNil(ref el);
                        Result = nl;
                        return Result;
                    }
                    // Inserts clones of the plaintext nodes before the placeholder, then removes
                    // the placeholder, which keeps document order.
                    for (j = 0; j <= nl.Length - 1; j++)
                    {
                        ed.ParentNode.InsertBefore(nl[j].CloneNode(true), ed);
                    }
                    ed.ParentNode.RemoveChild(ed);
                    FreeAndNil(ref nl);
                }
                // Wraps the finished copy as a node list.
                Result = SBXMLTransform.__Global.NodeToNodeList(el);
            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref ss);
            }
            return Result;
        }
        
        /// <summary>
        /// Decrypts one EncryptedData element into a node list. It tries the configured KeyData
        /// first, then keeps asking OnKeyData for keys while decryption fails. It returns only on
        /// success and raises an error otherwise.
        /// </summary>
        protected internal SBXMLCore.TElXMLDOMNodeList DecryptXML(SBXMLCore.TElXMLDOMElement EncryptedData)
        {
            SBXMLCore.TElXMLDOMNodeList Result = default(SBXMLCore.TElXMLDOMNodeList);
            TElXMLDecryptor decr = null;
            SBXMLSec.TElXMLKeyInfoData ed = null;
            int res = 0;
            decr = new TElXMLDecryptor((System.ComponentModel.Component)null) ;
            try
            {
                decr.Load(EncryptedData);
                // The same key data serves as the key-encryption key when the element carries an
                // encrypted key, and as the data key otherwise.
                if (FKeyData != null)
                {
                    if (decr.EncryptKey)
                    {
                        decr.KeyEncryptionKeyData = FKeyData;
                    }
                    else
                    {
                        decr.KeyData = FKeyData;
                    }
                    res = decr.Decrypt(EncryptedData.OwnerDocument);
                }
                else
                {
                    // With no configured key data, a nonzero result is set so that the handler
                    // loop below runs at least once.
                    res = 34303;
                }
                if (FOnKeyData != null)
                {
                    // Keeps retrying until decryption returns 0 or the handler returns false.
                    // Without a handler, one failure is final.
                    while (true)
                    {
                        if (res == 0)
                        {
                            break;
                        }
                        if (!FOnKeyData(this, EncryptedData, decr, res, ref ed))
                        {
                            break;
                        }
                        // A null from the handler keeps the previously assigned keys, and the
                        // decryption is simply attempted again.
                        if (ed != null)
                        {
                            if (decr.EncryptKey)
                            {
                                decr.KeyEncryptionKeyData = ed;
                            }
                            else
                            {
                                decr.KeyData = ed;
                            }
                        }
                        res = decr.Decrypt(EncryptedData.OwnerDocument);
                    }
                }
                if (res == 0)
                {
                    if (decr.DecryptedNode != null)
                    {
                        Result = SBXMLTransform.__Global.NodeToNodeList(decr.DecryptedNode);
                        // Clears the decryptor's reference so the result is not released when the
                        // decryptor is freed below.
                        decr.DecryptedNode = null;
                    }
                    else if (decr.DecryptedNodeList != null)
                    {
                        Result = decr.DecryptedNodeList;
                        decr.DecryptedNodeList = null;
                    }
                    else
                    {
                        // Success that yields neither a node nor a node list means binary
                        // plaintext, which this transform cannot output.
                        throw new EElXMLTransformError(725517, "Decryption transform returned binary data");
                    }
                }
                else
                {
                    // The code is shown in hex: a result of 1234 appears as 0x4d2.
                    throw new EElXMLTransformError(725515, "Decryption transform failed. Error code: 0x{0:x}", res);
                }
            }
            finally
            {
                // The decryptor is freed on every path, including the exception paths.
                FreeAndNil(ref decr);
            }
            return Result;
        }
        
        /// <summary>
        /// Defers to the metaclass singleton, so the static call and a call through MetaClass give
        /// the same answer.
        /// </summary>
        public static string GetDefaultTransformAlgorithmURI()
        {
            return TElXMLDecryptionTransform.MetaClass.fInstance.GetDefaultTransformAlgorithmURI();
        }
        
        public static bool IsTransformAlgorithmSupported(string Algorithm)
        {
            return TElXMLDecryptionTransform.MetaClass.fInstance.IsTransformAlgorithmSupported(Algorithm);

        }
        
        /// <summary>
        /// Binary input is never accepted. Previous output is cleared, then error 725514 is raised.
        /// </summary>
        public override short TransformData(byte[] Data)
        {
            ClearData();
            throw new EElXMLTransformError(725514, "Cann't apply {0} transform to binary data. ({1})", "Decryption", "");
        }
        
        /// <summary>
        /// Decrypts one node and attaches the same Reference to every output node. For example,
        /// three output nodes get three copies of Reference. A null Node leaves the output empty.
        /// </summary>
        public override short TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode Reference)
        {
            short Result = 0;
            TElXMLDecryptionTransform self = this;
            int i = 0;
            ClearData();
            // Every path shown returns 4. Failures surface as exceptions instead.
            Result = 4;
            if (Node == null)
            {
                return Result;
            }
            FTransformedNodes = self.Decrypt(Node, Reference);
            FReferenceNodes = new SBXMLCore.TElXMLDOMNode[FTransformedNodes.Length];
            for (i = 0; i <= ((FReferenceNodes != null) ? FReferenceNodes.Length : 0) - 1; i++)
            {
                FReferenceNodes[i] = Reference;
            }
            return Result;
        }
        
        /// <summary>
        /// Decrypts each node in turn and gathers all outputs under the parent of the first
        /// non-empty result. Reference nodes are tracked per output node.
        /// </summary>
        public override short TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] Reference)
        {
            short Result = 0;
            TElXMLDecryptionTransform self = this;
            SBXMLCore.TElXMLDOMNodeList l_nodes = default(SBXMLCore.TElXMLDOMNodeList);
            SBXMLCore.TElXMLDOMNode el = default(SBXMLCore.TElXMLDOMNode);
            int i = 0;
            int j = 0;
            int k = 0;
            ClearData();
            Result = 4;
            if (Nodes == null)
            {
                return Result;
            }
            k = 0;
            // References are tracked only when an array was given. Reference[i] is then read for
            // each i, so it must be at least as long as Nodes.
            if (((Reference != null) ? Reference.Length : 0) > 0)
            {
                FReferenceNodes = new SBXMLCore.TElXMLDOMNode[0];
            }
            for (i = 0; i <= Nodes.Length - 1; i++)
            {
                if (((Reference != null) ? Reference.Length : 0) > 0)
                {
                    l_nodes = self.Decrypt(Nodes[i], Reference[i]);
                }
                else
                {
                    l_nodes = self.Decrypt(Nodes[i], null);
                }
                if (l_nodes == null)
                {
                    continue;
                }
                // Empty results are freed and add nothing to the output.
                if (l_nodes.Length == 0)
                {
                    FreeAndNil(ref l_nodes);
                    continue;
                }
                if (FTransformedNodes == null)
                {
                    FTransformedNodes = l_nodes;
                }
                else
                {
                    // Later results are cloned and appended under the first result's parent. The
                    // reference bookkeeping below reads FTransformedNodes.Length afterwards, so it
                    // relies on that list growing with the appended children.
                    el = FTransformedNodes[0].ParentNode;
                    for (j = 0; j <= (l_nodes.Length - 1); j++)
                    {
                        el.AppendChild(l_nodes[j].CloneNode(true));
                    }
                    FreeAndNil(ref l_nodes);
                }
                if (((Reference != null) ? Reference.Length : 0) > 0)
                {
                    // Only the slots added by this node get Reference[i]. For example, node 0
                    // yields 2 nodes, giving [R0,R0] and k=2; node 1 yields 3, so slots 2..4 get
                    // R1.
                    Array.Resize(ref FReferenceNodes, FTransformedNodes.Length);
                    for (j = k; j <= (FTransformedNodes.Length - 1); j++)
                    {
                        FReferenceNodes[j] = Reference[i];
                    }
                    k = FTransformedNodes.Length;
                }
            }
            return Result;
        }
        public override SBXMLTransform.TElXMLTransform.MetaClass GetMetaClass()
        {
            return TElXMLDecryptionTransform.MetaClass.fInstance;
        }
        
    	public TElXMLDecryptionTransform() : base()
    	{
    	}
        
        #region Auxiliary Functions
        
        
        /// <summary>
        /// Depth-first, parent-first search for the first text node whose data equals Text exactly.
        /// Returns null when no such node exists.
        /// </summary>
        private SBXMLCore.TElXMLDOMNode FindTextNode(SBXMLCore.TElXMLDOMNode Node, string Text)
        {
            TElXMLDecryptionTransform self = this;
            SBXMLCore.TElXMLDOMNode Result = default(SBXMLCore.TElXMLDOMNode);
            Result = null;
            if (Node.NodeType == SBXMLCore.__Global.XML_TEXT_NODE && (Node as SBXMLCore.TElXMLDOMText).Data == Text)
            {
                Result = Node;
                return Result;
            }
            Node = Node.FirstChild;
            while (true) {
                // Stops at the first match, so later siblings are not searched.
                if (!(Node != null && Result == null)) {
                    break;
                }
                Result = self.FindTextNode(Node, Text);
                Node = Node.NextSibling;
            }
            return Result;
        }
        #endregion
        /// <summary>
        /// Singleton metaclass that creates TElXMLDecryptionTransform instances and advertises
        /// decrypt#XML as its only algorithm.
        /// </summary>
        public new class MetaClass : TElXMLCustomDecryptionTransform.MetaClass
        {
            internal static new readonly TElXMLDecryptionTransform.MetaClass fInstance;
            public MetaClass() : base() {
            }
            public static new TElXMLDecryptionTransform.MetaClass Instance { 
                get { return fInstance; }
            }

            public override Type ActualType {
                get { return typeof(TElXMLDecryptionTransform); }
            }
            static MetaClass() {
                fInstance = new TElXMLDecryptionTransform.MetaClass();
            }
            public override string GetDefaultTransformAlgorithmURI()
            {
                return "http://www.w3.org/2002/07/decrypt#XML";
            }

            /// <summary>
            /// Exact string comparison, so a URI that differs only in case or trailing characters
            /// is not supported.
            /// </summary>
            public override bool IsTransformAlgorithmSupported(string Algorithm)
            {
                return Algorithm == "http://www.w3.org/2002/07/decrypt#XML";
            }
            public override object @new() {
                return new TElXMLDecryptionTransform();
            }
        }
    }
}
