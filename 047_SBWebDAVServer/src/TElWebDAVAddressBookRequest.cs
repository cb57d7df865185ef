/*
 * Parses a CardDAV REPORT body into filter and property-selection settings. LoadFromXML runs the
 * base parse first. Only for an addressbook-query report, it then reads the optional result limit,
 * the filter's anyof/allof test and each prop-filter child into a TElCardDavPropFilter. Finally it
 * reads which properties the client wants back: DAV allprop, or prop/propname with a CardDAV
 * address-data list of names. The parsed values are exposed through Test, Filters, Limit and
 * Names, and Destroy frees each stored filter before freeing the lists themselves.
 */
using SBWebDAVCommon;
using System.Collections;
using SBXMLCore;
using SBStringList;
using SBXMLUtils;
using SBUtils;
using SBStrUtils;

namespace SBWebDAVServer
{
    public class TElWebDAVAddressBookRequest : TElWebDAVExtendedRequest
    {
        /// <summary>
        /// Defaults to anyof, so a filter element without a test attribute combines its
        /// prop-filters as anyof.
        /// </summary>
        private TSBWebDAVFilterTest FTest;
        private ArrayList FFilters;
        /// <summary>
        /// Stays -1 when the request has no limit element; otherwise holds the nresults text
        /// converted to an integer.
        /// </summary>
        private int FLimit;
        /// <summary>
        /// Property names listed under address-data; left empty when address-data asks for allprop
        /// or is absent.
        /// </summary>
        private TElStringList FNames;

        public TElWebDAVAddressBookRequest() : base()
        {
            FTest = TSBWebDAVFilterTest.wdftAnyOf;
            FFilters = new ArrayList();
            FLimit = -1;
            FNames = new TElStringList();

            // FEvaluationResult is inherited from the base request and starts false here.
            FEvaluationResult = false;
        }

        public override void Destroy()
        {
            int i;
            object _obj;

            for (i = 0; i <= FFilters.Count - 1; i++)
                ((FFilters[i] as TElCardDavPropFilter)).Free();
            _obj = FFilters;
            // The field goes through an object variable because a ref argument must have exactly
            // the parameter's type; the typed field is then reassigned from it.
            SBUtils.__Global.FreeAndNil(ref _obj);
            FFilters = (ArrayList)_obj;
            _obj = FNames;
            SBUtils.__Global.FreeAndNil(ref _obj);
            FNames = (TElStringList)_obj;
            base.Destroy();
        }

        public override bool LoadFromXML(TElXMLDOMElement Element)
        {
            bool result;
            TElXMLNodeSet nodes = null;
            object _obj;

            // When the base class rejects the element nothing else is parsed and its false result
            // is passed on.
            result = base.LoadFromXML(Element);

            if (!result)
                return result;

            // From here every early return reports failure; only the allprop shortcut and the
            // final line return true.
            result = false;

            // Other report names skip the filter block and go straight to property selection.
            if (SBStrUtils.__Global.StringEquals(FReportName, "addressbook-query"))
            {
                var limitElem = SBXMLUtils.__Global.FindChildElement(Element, "limit", "urn:ietf:params:xml:ns:carddav", "");

                var filterElem = SBXMLUtils.__Global.FindChildElement(Element, "filter", "urn:ietf:params:xml:ns:carddav", "");

                // An addressbook-query without a CardDAV filter child is rejected, even when a
                // limit is present.
                if (filterElem == null)
                    return result;

                if (limitElem != null)
                {
                    var nresultsElem = SBXMLUtils.__Global.FindChildElement(limitElem, "nresults", "urn:ietf:params:xml:ns:carddav", "");

                    // A limit element must contain nresults; a limit without it rejects the
                    // request.
                    if (nresultsElem == null)
                        return result;
                    
                    FLimit = SBStrUtils.__Global.StrToInt(nresultsElem.TextContent);
                }


                TElXMLDOMAttr _testNode = filterElem.GetAttributeNode("test");
                if (_testNode != null)
                {
                    // Any test value other than anyof or allof, for example "noneof", rejects the
                    // whole request.
                    if (SBStrUtils.__Global.StringEquals(_testNode.Value, "anyof"))
                        FTest = TSBWebDAVFilterTest.wdftAnyOf;
                    else if (SBStrUtils.__Global.StringEquals(_testNode.Value, "allof"))
                        FTest = TSBWebDAVFilterTest.wdftAllOf;
                    else
                        return result;
                }

                TElXMLNamespaceMap _nsmap = new TElXMLNamespaceMap();
                try {
                    // The XPath prefix C is bound here so the query matches CardDAV elements
                    // whatever prefix the client used in the document.
                    _nsmap.AddNamespace("C", "urn:ietf:params:xml:ns:carddav");

                    nodes = filterElem.SelectNodes("C:prop-filter", _nsmap);

                    if (nodes != null)
                    {
                        int i;
                        TElCardDavPropFilter _filter;

                        for (i = 0; i <= nodes.Count - 1; i++)
                        {
                            _filter = new TElCardDavPropFilter(null);

                            // A prop-filter that fails to load stops the loop and rejects the
                            // request; filters loaded before it stay in FFilters.
                            if (!_filter.LoadFromXML(nodes.get_NodeDefault(i) as TElXMLDOMElement))
                                return result;
                            FFilters.Add(_filter);
                        }
                    }
                } finally { _obj = nodes; SBUtils.__Global.FreeAndNil(ref _obj); nodes = (TElXMLNodeSet)_obj; _obj = _nsmap; SBUtils.__Global.FreeAndNil(ref _obj); _nsmap = (TElXMLNamespaceMap)_obj; }
            }


            TElXMLDOMElement _propElement;
            TElXMLDOMElement _childElement;
            TElXMLDOMAttr _attr;
            TElXMLNamespaceMap _nsmap1;

            _propElement = SBXMLUtils.__Global.FindChildElement(Element, "allprop", "DAV:", "");


            // DAV allprop takes priority: the method succeeds at once and address-data is not
            // examined.
            if (_propElement != null)
            {
                result = true;
                return result;
            }

            _propElement = SBXMLUtils.__Global.FindChildElement(Element, "prop", "DAV:", "");


            if (_propElement == null)
            {
                // propname is only looked for when prop is absent; with neither present, the
                // request is rejected.
                _propElement = SBXMLUtils.__Global.FindChildElement(Element, "propname", "DAV:", "");

                if (_propElement == null)
                    return result;
            }

            _childElement = SBXMLUtils.__Global.FindChildElement(_propElement, "address-data", "urn:ietf:params:xml:ns:carddav", "");

            if (_childElement != null)
            {
                // FAllProp is inherited; it becomes true only when address-data holds a CardDAV
                // allprop child, and then no names are collected.
                FAllProp =!(SBXMLUtils.__Global.FindChildElement(_childElement, "allprop", "urn:ietf:params:xml:ns:carddav", "") == null);

                if (!FAllProp)
                {
                    _nsmap1 = new TElXMLNamespaceMap();
                    try {
                        _nsmap1.AddNamespace("C", "urn:ietf:params:xml:ns:carddav");

                        nodes = _childElement.SelectNodes("C:prop", _nsmap1);

                        if (nodes != null)
                        {
                            int i;

                            for (i = 0; i <= nodes.Count - 1; i++)
                            {
                                _attr = (nodes.get_NodeDefault(i) as TElXMLDOMElement).GetAttributeNode("name");

                                // Each CardDAV prop must carry a name attribute; one without it
                                // rejects the request, leaving the names read so far in FNames.
                                if (_attr == null)
                                    return result;

                                FNames.Add(_attr.Value);

                            }
                        }
                    } finally { _obj = nodes; SBUtils.__Global.FreeAndNil(ref _obj); nodes = (TElXMLNodeSet)_obj; _obj = _nsmap1; SBUtils.__Global.FreeAndNil(ref _obj); _nsmap1 = (TElXMLNamespaceMap)_obj; }
                }
            }

            // Also reached when address-data is absent, in which case Names stays empty and
            // FAllProp keeps its earlier value.
            return true;
        }

        public TSBWebDAVFilterTest Test
        {
            get { return FTest; }
            set { FTest = value; }
        }

        public ArrayList Filters { get { return FFilters; }  }

        public int Limit
        {
            get {return FLimit;}
            set  {FLimit = value;}
        }

        public TElStringList Names { get { return FNames; } }
    }
}
