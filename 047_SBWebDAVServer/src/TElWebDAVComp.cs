/*
 * Holds a CalDAV comp selection tree. Each node has a component name, and it selects either all
 * properties or a list of property names, and either all subcomponents or a list of child nodes
 * that point back to it as parent. LoadFromXML fills a node from an element and recurses into its
 * comp children, and FullPath walks the parent chain to build a slash-separated path. Destroy
 * frees the child nodes, then the lists.
 */
using System;
using System.Collections;
using SBXMLCore;
using SBUtils;
using SBStringList;
using SBStrUtils;
using SBXMLUtils;

namespace SBWebDAVServer
{
    public class TElWebDAVComp : TSBDisposableBase
    {

        #region Private Members
        /// <summary>
        /// The parent node, or null for the root; Destroy does not free it.
        /// </summary>
        private TElWebDAVComp FParent;

        private string FName;

        private bool FAllProp;

        private bool FAllComp;

        /// <summary>
        /// Property names from C:prop children; stays empty when allprop was given.
        /// </summary>
        private TElStringList FProps;

        /// <summary>
        /// Child TElWebDAVComp nodes created by LoadFromXML and freed in Destroy.
        /// </summary>
        private ArrayList FComps;

        #endregion


        #region Private Functions
        /// <summary>
        /// Builds the path from this node up to the root, prepending each non-empty name. For a
        /// VEVENT node under a VCALENDAR root this gives "/VCALENDAR/VEVENT"; a chain with only
        /// empty names gives the empty string.
        /// </summary>
        private string GetFullPath()
        {
            TElWebDAVComp _curr;

            string result = SBStrUtils.__Global.EmptyString;
            for (_curr = this; _curr!=null; _curr = _curr.Parent) {
                if (!(String.IsNullOrEmpty(_curr.Name))){
                    result = "/" + _curr.Name + result;
                }
            }
            return result;
        }
        #endregion

        public TElWebDAVComp(TElWebDAVComp Parent)
            : base()
        {
            FParent = Parent;
            FName = SBStrUtils.__Global.EmptyString;
            FAllProp = false;
            FAllComp = false;
            FProps = new TElStringList();
            FComps = new ArrayList();
        }

        public override void Destroy()
        {
            int i;
            object _obj;

            // Each child is freed before the list that holds it.
            for (i = 0; i <= FComps.Count - 1; i++)
                (FComps[i] as TElWebDAVComp).Free();

            _obj = FProps;
            SBUtils.__Global.FreeAndNil(ref _obj);
            FProps = (TElStringList)_obj;
            _obj = FComps;
            SBUtils.__Global.FreeAndNil(ref _obj);
            FComps = (ArrayList)_obj;
            SBUtils.__Global.ReleaseString(ref FName);
            base.Destroy();
        }



        public bool LoadFromXML(TElXMLDOMElement Element)
        {
            bool result;
            TElXMLDOMAttr _attr;
            TElXMLNodeSet _nodes = null;
            TElXMLNamespaceMap _nsmap;
            TElWebDAVComp _comp;
            object _obj;

            result = false;

            // The name attribute is required; without it the element is rejected before any child
            // is read.
            _attr = Element.GetAttributeNode("name");

            if (_attr != null)
                FName = _attr.Value;
            else
                return result;


            // A CalDAV allprop child makes the prop list irrelevant, so prop elements are not
            // scanned.
            FAllProp = !(SBXMLUtils.__Global.FindChildElement(Element, "allprop", "urn:ietf:params:xml:ns:caldav", "") == null);

            if (!FAllProp)
            {
                _nsmap = new TElXMLNamespaceMap();
                try {
                    _nsmap.AddNamespace("C", "urn:ietf:params:xml:ns:caldav");

                    // The prefix C is bound to the CalDAV namespace so the XPath matches whatever
                    // prefix the document used.
                    _nodes = Element.SelectNodes("C:prop", _nsmap);

                    if (_nodes != null)
                    {
                        int i;

                        for (i = 0; i <= _nodes.Count - 1; i++)
                        {
                            _attr = (_nodes.get_NodeDefault(i) as TElXMLDOMElement).GetAttributeNode("name");

                            // A prop without a name attribute rejects the component; names read
                            // before it remain in FProps.
                            if (_attr == null)
                                return result;
                            FProps.Add(_attr.Value);
                        }
                    }
                } finally { _obj = _nodes; SBUtils.__Global.FreeAndNil(ref _obj); _nodes = (TElXMLNodeSet)_obj; _obj = _nsmap; SBUtils.__Global.FreeAndNil(ref _obj); _nsmap = (TElXMLNamespaceMap)_obj; }
            }

            // A CalDAV allcomp child likewise skips reading the comp children.
            FAllComp =!(SBXMLUtils.__Global.FindChildElement(Element, "allcomp", "urn:ietf:params:xml:ns:caldav", "") == null);

            if (!FAllComp)
            {
                _nsmap = new TElXMLNamespaceMap();
                try {
                    _nsmap.AddNamespace("C", "urn:ietf:params:xml:ns:caldav");

                    _nodes = Element.SelectNodes("C:comp", _nsmap);

                    if (_nodes != null)
                    {
                        int i;

                        for (i = 0; i <= _nodes.Count - 1; i++)
                        {
                            // Each child gets this node as its parent, so the child's FullPath
                            // includes this node's name.
                            _comp = new TElWebDAVComp(this);

                            try
                            {
                                // The child parses its own subtree, so nesting of any depth is
                                // read depth-first; a child that returns false rejects this node
                                // too.
                                if (!_comp.LoadFromXML(_nodes.get_NodeDefault(i) as TElXMLDOMElement))
                                    return result;
                                FComps.Add(_comp);
                            }
                            catch (Exception)
                            {
                                // to make sure we release the object even if error happens
                                _obj = _comp;
                                // An exception while loading a child frees that child and becomes
                                // a false result instead of propagating.
                                SBUtils.__Global.FreeAndNil(ref _obj);
                                _comp = (TElWebDAVComp)_obj;
                                return result;
                            }
                        }
                    }
                } finally { _obj = _nodes; SBUtils.__Global.FreeAndNil(ref _obj); _nodes = (TElXMLNodeSet)_obj; _obj = _nsmap; SBUtils.__Global.FreeAndNil(ref _obj); _nsmap = (TElXMLNamespaceMap)_obj; }
            }
            // Reached only when the name was present and every listed prop and comp loaded.
            return true;
        }


        public TElWebDAVComp Parent { get { return FParent; } }

        public string Name
        {
            get {return FName;}
            set {FName = value;}
        }

        public bool AllProp
        {
            get {return FAllProp;}
            set  {FAllProp = value;}
        }

        public bool AllComp
        {
            get {return FAllComp;}
            set  {FAllComp = value;}
        }

        public TElStringList Props { get { return FProps; } }

        public ArrayList Comps { get { return FComps; } }

        public string FullPath
        {
            get
            {
                // Delegates to GetFullPath, so the path is recomputed on each read and reflects
                // later Name changes in any ancestor.
                TElWebDAVComp _this = this; return _this.GetFullPath();
            }
        }
    }
}
