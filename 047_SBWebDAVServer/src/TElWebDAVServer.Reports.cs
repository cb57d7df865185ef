/*
 * Answers WebDAV REPORT requests and prepares PUT uploads for the server. The ACL principal-match
 * and principal-property-search reports pick principals, either from a directory listing or from
 * the principal backend. For each match they build a DAV:multistatus document, which is written as
 * UTF-8 without a byte order mark into FResponse, and only then is status 207 set. Address book
 * and calendar query reports go to the PROPFIND handler, except free-busy queries, which go to a
 * configured calculation callback. InitProcessPutReq runs validation, quota, privilege, lock and
 * If-Match checks in sequence and stops at the first failing one with a status code. On success it
 * leaves FPutURL, FPutVCard, FPutCal, FCurrentLock, FCurrentFile and, for ranged writes,
 * FUploadLimit set for the upload and returns true.
 */
using System;
using System.Collections;
using SBUtils;
using SBStringList;
using SBStrUtils;
using SBHTTPSCommon;
using SBHTTPSServer;
using SBWebDAVCommon;
using SBCustomFSAdapter;
using SBXMLCore;
using SBXMLCharsets;
using SBXMLUtils;
using SBVCard;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBWebDAVCommon.__Global;
using static SBXMLUtils.__Global;
using static SBHTTPSCommon.TElHTTPUtils;
using static SBWebDAVServer.__Global;

namespace SBWebDAVServer
{
    public partial class TElWebDAVServer : TSBDisposableBase
    {
        /// <summary>
        /// Answers a principal-match report by listing the principals under the request URL whose
        /// principal-property value equals the authenticated principal's URL. For each such
        /// principal it adds a response carrying the requested properties, filtered by Privileges.
        /// Every failed precondition sets a status code and returns with no body. Returns placed
        /// inside the try blocks still run the finally blocks, so every list, codec and document
        /// created so far is freed.
        /// </summary>
        protected internal void ProcessPrincipalMatchReport(TSBWebDAVDepth Depth, TElXMLDOMElement Base, int Privileges)
        {
            TSBFileType FResType;
            bool Redirect = false;
            TElVFSEntryInformationList vfsei = default(TElVFSEntryInformationList);
            TElXMLDOMDocument reqDoc;
            TElXMLCodec codec;
            TElXMLDOMNode node, child, mr;
            TElWebDAVProperty pmp, pr;
            TElWebDAVPropertyInfo prInfo;
            TElStringList principals;
            ArrayList sourceProps;
            TSBDisposableObjectList unknownProps;
            int i, ct;
            string pmv = null;
            FResType = default(TSBFileType);
            // Matching compares against FPrincipal.URL, so an unauthenticated request cannot be
            // answered and gets 401.
            if (FPrincipal == null)
            {
                this.DoStatusCode(401);
                return;
            }
            // This report only applies to the target resource itself, so any Depth other than zero
            // is rejected.
            if (Depth != TSBWebDAVDepth.wddZero)
            {
                this.DoStatusCode(400);
                return;
            }
            // The body must contain either a principal-property or a self element, matched by
            // local name only; the namespace is checked later.
            if ((FindChildElementByLocalName(Base, "principal-property")) == null && (FindChildElementByLocalName(Base, "self")) == null)
            {
                this.DoStatusCode(400);
                return;
            }
            if (!(ACLOptions.PrincipalBackend.CollectionExists(FCurrentRequest.URL)))
            {
                FResType = ResourceType(FCurrentRequest.URL, ref Redirect);
                if (FResType != TSBFileType.ftDirectory)
                {
                    this.DoStatusCode(400);
                    return;
                }
            }
            principals = new TElStringList();
            try
            {
                if (FResType == TSBFileType.ftDirectory)
                {
                    try
                    {
                        // Lists every entry of the directory; a failed enumeration is answered
                        // with 500 before any XML is built.
                        if (FFSAdapter.EnumDirectoryEntries(FCurrentRequest.URL, "*", true, out vfsei) != TSBFileSystemResult.fsrSuccess)
                        {
                            this.DoStatusCode(500);
                            return;
                        }
                        if (vfsei != null)
                        {
                            // Loops over indexes 0 to Count-1 and skips the body when the list is
                            // empty; with Count 3, ct becomes 2, is raised to 3, and i runs 0, 1,
                            // 2. The same loop shape is used throughout this file.
                            ct = vfsei.Count - 1;
                            i = 0;
                            if (i <= ct)
                            {
                                ct++;
                                do
                                {
                                    // Each entry's principal URL is the request URL with a
                                    // trailing slash, followed by the entry's full name with its
                                    // slashes normalised.
                                    principals.Add(URLAddPostfixSlash(FCurrentRequest.URL) + URLFixSlashes(vfsei[i].FullName));
                                    i++;
                                }
                                while (!(i == ct));
                            }
                        }
                    }
                    finally
                    {
                        // FreeAndNil takes an object by reference, so the typed local goes through
                        // an object temporary and the nulled result is assigned back. The same
                        // pattern is used for every release below.
                        object tempObj = vfsei;
                        FreeAndNil(ref tempObj);
                        vfsei = (TElVFSEntryInformationList)(tempObj);
                    }
                }
                else
                {
                    ACLOptions.PrincipalBackend.EnumPrincipals(FCurrentRequest.URL, principals);
                }
                reqDoc = new TElXMLDOMDocument();
                codec = new TElXMLUTF8Codec();
                // Without the byte order mark, the response body starts directly with the XML
                // text.
                codec.WriteBOM = false;
                try
                {
                    sourceProps = new ArrayList();
                    unknownProps = new TSBDisposableObjectList();
                    try
                    {
                        // The principal-property element must be in the DAV: namespace and hold
                        // exactly one child element, which names the property to compare.
                        node = FindChildElement(Base, "principal-property", "DAV:", "");
                        if (node == null)
                        {
                            this.DoStatusCode(400);
                            return;
                        }
                        mr = SingleChildElement(node);
                        if (mr == null)
                        {
                            this.DoStatusCode(400);
                            return;
                        }
                        // The named property must be registered with the server and flagged
                        // PrincipalMatch; otherwise the request cannot be evaluated and gets 400.
                        pmp = this.GetProperty(mr.NamespaceURI, mr.LocalName);
                        if (pmp == null || !pmp.PrincipalMatch)
                        {
                            this.DoStatusCode(400);
                            return;
                        }
                        // Sorts the requested properties. Registered ones go into sourceProps, and
                        // unregistered ones become property-info entries with an empty value in
                        // unknownProps; both lists are passed unchanged to every response built
                        // below.
                        node = FindChildElementByLocalName(Base, "prop");
                        if (node != null)
                        {
                            node = node.FirstChild;
                            while (node != null)
                            {
                                // Node type 1 is an element node, so text and comment nodes
                                // between the property elements are skipped.
                                if (node.NodeType == 1)
                                {
                                    pr = this.GetProperty(node.NamespaceURI, node.LocalName);
                                    if (pr != null)
                                    {
                                        sourceProps.Add(pr);
                                    }
                                    else
                                    {
                                        prInfo = new TElWebDAVPropertyInfo(node.NamespaceURI, node.LocalName, "");
                                        unknownProps.Add(prInfo);
                                    }
                                }
                                node = node.NextSibling;
                            }
                        }
                        child = reqDoc.CreateElementNS("DAV:", AppendPrefix("DAV:", "multistatus"));
                        reqDoc.AppendChild(child);
                        ct = principals.Count - 1;
                        i = 0;
                        if (i <= ct)
                        {
                            ct++;
                            do
                            {
                                // pmv is filled by reading the match property for this principal
                                // URL. A principal is included only if the read succeeds and the
                                // value equals the requester's URL.
                                if (pmp.Read(principals.get_Strings(i), ref pmv) && StringEquals(pmv, FPrincipal.URL))
                                {
                                    mr = BuildPropResponseWithPrivileges(reqDoc, principals.get_Strings(i), Privileges, sourceProps, unknownProps);
                                    child.AppendChild(mr);
                                }
                                i++;
                            }
                            while (!(i == ct));
                        }
                    }
                    finally
                    {
                        object tempObj2 = sourceProps;
                        FreeAndNil(ref tempObj2);
                        sourceProps = (ArrayList)(tempObj2);
                        object tempObj3 = unknownProps;
                        FreeAndNil(ref tempObj3);
                        unknownProps = (TSBDisposableObjectList)(tempObj3);
                    }
                    // The document is serialised before the status is set, so 207 is only reported
                    // after the whole multistatus body has been written.
                    reqDoc.SaveToStream(FResponse, 0, codec);
                    this.DoStatusCode(207);
                }
                finally
                {
                    object tempObj4 = codec;
                    FreeAndNil(ref tempObj4);
                    codec = (TElXMLCodec)(tempObj4);
                    object tempObj5 = reqDoc;
                    FreeAndNil(ref tempObj5);
                    reqDoc = (TElXMLDOMDocument)(tempObj5);
                }
            }
            finally
            {
                object tempObj6 = principals;
                FreeAndNil(ref tempObj6);
                principals = (TElStringList)(tempObj6);
            }
        }

        /// <summary>
        /// Ignores Depth and Base and answers the address book query with the server's PROPFIND
        /// handling.
        /// </summary>
        protected internal void ProcessAddressBookQueryReport(TSBWebDAVDepth Depth, TElXMLDOMElement Base)
        {
            this.ProcessPropfindReq();
        }

        /// <summary>
        /// Lists every registered property flagged Search as a principal-search-property. Each
        /// entry holds a description with an xml:lang attribute and an empty element naming the
        /// property. Depth must be zero, and the result is sent with status 200, not as a
        /// multistatus.
        /// </summary>
        protected internal void ProcessPrincipalSearchPropertySetReport(TSBWebDAVDepth Depth, TElXMLDOMElement Base)
        {
            if (Depth != TSBWebDAVDepth.wddZero)
            {
                this.DoStatusCode(400);
                return;
            }
            TElXMLDOMDocument reqDoc = new TElXMLDOMDocument();
            TElXMLCodec codec = new TElXMLUTF8Codec();
            codec.WriteBOM = false;
            try
            {
                TElXMLDOMElement n = reqDoc.CreateElementNS("DAV:", AppendPrefix("DAV:", "principal-search-property-set"));
                reqDoc.AppendChild(n);
                TElXMLDOMElement p;
                TElWebDAVProperty pr;
                int i;
                // Walks the whole property list by index, so properties appear in registration
                // order.
                int ct = FPropList.Count - 1;
                i = 0;
                if (i <= ct)
                {
                    ct++;
                    do
                    {
                        pr = this.GetPropertyByIndex(i);
                        if (pr.Search)
                        {
                            p = reqDoc.CreateElementNS("DAV:", AppendPrefix("DAV:", "principal-search-property"));
                            n.AppendChild(p);
                            TElXMLDOMElement dn = reqDoc.CreateElementNS("DAV:", AppendPrefix("DAV:", "description"));
                            dn.TextContent = pr.Description;
                            // The language attribute goes into the XML namespace, so it is written
                            // as xml:lang.
                            dn.SetAttributeNS("http://www.w3.org/XML/1998/namespace", "lang", pr.DescLang);
                            p.AppendChild(dn);
                            dn = reqDoc.CreateElementNS("DAV:", AppendPrefix("DAV:", "prop"));
                            p.AppendChild(dn);
                            // The property element is created in its own namespace, not DAV:, and
                            // is left empty because only its name is announced.
                            TElXMLDOMElement pn = reqDoc.CreateElementNS(pr.NS, AppendPrefix(pr.NS, pr.Name));
                            dn.AppendChild(pn);
                        }
                        i++;
                    }
                    while (!(i == ct));
                }
                reqDoc.SaveToStream(FResponse, 0, codec);
                this.DoStatusCode(200);
            }
            finally
            {
                object tempObj = codec;
                FreeAndNil(ref tempObj);
                codec = (TElXMLCodec)(tempObj);
                object tempObj2 = reqDoc;
                FreeAndNil(ref tempObj2);
                reqDoc = (TElXMLDOMDocument)(tempObj2);
            }
        }

        /// <summary>
        /// Answers a principal-property-search report. It collects the property-search conditions,
        /// enumerates candidate principals, and keeps those that satisfy every condition. It then
        /// builds a multistatus with one response per match, up to
        /// ACLOptions.MatchingPrincipalsLimit. Depth must be zero.
        /// </summary>
        protected internal void ProcessPrincipalPropertySearchReport(TSBWebDAVDepth Depth, TElXMLDOMElement Base, int Privileges)
        {
            if (Depth != TSBWebDAVDepth.wddZero)
            {
                this.DoStatusCode(400);
                return;
            }
            TElXMLDOMDocument reqDoc;
            TElXMLCodec codec;
            TElStringList principals;
            TElStringList enumlist;
            TElWebDAVProperty pr;
            TElXMLNamespaceMap ns;
            TElXMLNodeSet rs = default(TElXMLNodeSet);
            TElXMLDOMNode n, child;
            TElXMLDOMElement resp, el;
            TElStringList match;
            TElStringList collSet;
            TElWebDAVPropertyInfo pri;
            ArrayList sourceProps;
            TSBDisposableObjectList unknownProps;
            int i, ct;
            // test records whether the search applies to the principal collection set instead of
            // the request URL; only in the latter case must the URL be a collection in the
            // principal backend.
            bool test = (FindChildElement(Base, "apply-to-principal-collection-set", "DAV:", "")) != null;
            if (!test && !(ACLOptions.PrincipalBackend.CollectionExists(FCurrentRequest.URL)))
            {
                this.DoStatusCode(400);
                return;
            }
            // testedProps and match are parallel lists: entry j of each holds the property and the
            // match text of the j-th property-search element.
            ArrayList testedProps = new ArrayList();
            match = new TElStringList();
            try
            {
                ns = new TElXMLNamespaceMap();
                try
                {
                    ns.AddNamespace("D", "DAV:");
                    // Selects the property-search children in the DAV: namespace through the D
                    // prefix mapped just above. A body without any such child is rejected with
                    // 400.
                    rs = Base.SelectNodes("D:property-search", ns);
                    if (rs.Count == 0)
                    {
                        this.DoStatusCode(400);
                        return;
                    }
                    ct = rs.Count - 1;
                    i = 0;
                    if (i <= ct)
                    {
                        ct++;
                        do
                        {
                            // Each property-search needs a DAV:prop holding exactly one element
                            // that names a registered property, plus a DAV:match element. Any
                            // missing part fails the whole request with 400.
                            n = FindChildElement(rs.get_NodeDefault(i) as TElXMLDOMElement, "prop", "DAV:", "");
                            if (n == null)
                            {
                                this.DoStatusCode(400);
                                return;
                            }
                            child = SingleChildElement(n);
                            if (child == null)
                            {
                                this.DoStatusCode(400);
                                return;
                            }
                            pr = this.GetProperty(child.NamespaceURI, child.LocalName);
                            if (pr == null)
                            {
                                this.DoStatusCode(400);
                                return;
                            }
                            n = FindChildElement(rs.get_NodeDefault(i) as TElXMLDOMElement, "match", "DAV:", "");
                            if (n == null)
                            {
                                this.DoStatusCode(400);
                                return;
                            }
                            testedProps.Add(pr);
                            match.Add(((TElXMLDOMElement)(n)).TextContent);
                            i++;
                        }
                        while (!(i == ct));
                    }
                }
                finally
                {
                    object tempObj = rs;
                    FreeAndNil(ref tempObj);
                    rs = (TElXMLNodeSet)(tempObj);
                    object tempObj2 = ns;
                    FreeAndNil(ref tempObj2);
                    ns = (TElXMLNamespaceMap)(tempObj2);
                }
                principals = new TElStringList();
                enumlist = new TElStringList();
                try
                {
                    // With apply-to-principal-collection-set, principals are gathered from every
                    // collection in the principal collection set of the request URL; otherwise
                    // they come from the request URL alone.
                    if (test)
                    {
                        collSet = new TElStringList();
                        try
                        {
                            ACLOptions.PrincipalBackend.GetPrincipalCollectionSet(FCurrentRequest.URL, collSet);
                            ct = collSet.Count - 1;
                            i = 0;
                            if (i <= ct)
                            {
                                ct++;
                                do
                                {
                                    ACLOptions.PrincipalBackend.EnumPrincipals(collSet.get_Strings(i), principals);
                                    i++;
                                }
                                while (!(i == ct));
                            }
                        }
                        finally
                        {
                            object tempObj3 = collSet;
                            FreeAndNil(ref tempObj3);
                            collSet = (TElStringList)(tempObj3);
                        }
                    }
                    else
                    {
                        ACLOptions.PrincipalBackend.EnumPrincipals(FCurrentRequest.URL, principals);
                    }
                    ct = principals.Count - 1;
                    i = 0;
                    if (i <= ct)
                    {
                        ct++;
                        do
                        {
                            // test is reused here as the match flag, since the collection-set
                            // choice has already been acted on.
                            test = true;
                            int ct2 = testedProps.Count - 1;
                            int j = 0;
                            if (j <= ct2)
                            {
                                ct2++;
                                do
                                {
                                    if (!(PropertyContains(principals.get_Strings(i), testedProps[j] as TElWebDAVProperty, match.get_Strings(j))))
                                    {
                                        test = false;
                                        break;
                                    }
                                    j++;
                                }
                                while (!(j == ct2));
                            }
                            if (test)
                            {
                                enumlist.Add(principals.get_Strings(i));
                            }
                            i++;
                        }
                        while (!(i == ct));
                    }
                    reqDoc = new TElXMLDOMDocument();
                    codec = new TElXMLUTF8Codec();
                    codec.WriteBOM = false;
                    try
                    {
                        sourceProps = new ArrayList();
                        unknownProps = new TSBDisposableObjectList();
                        try
                        {
                            // Properties to return are sorted into registered and unknown lists,
                            // as in the principal-match report.
                            n = FindChildElement(Base, "prop", "DAV:", "");
                            if (n != null)
                            {
                                n = n.FirstChild;
                                while (n != null)
                                {
                                    if (n.NodeType == 1)
                                    {
                                        pr = this.GetProperty(n.NamespaceURI, n.LocalName);
                                        if (pr != null)
                                        {
                                            sourceProps.Add(pr);
                                        }
                                        else
                                        {
                                            pri = new TElWebDAVPropertyInfo(n.NamespaceURI, n.LocalName, "");
                                            unknownProps.Add(pri);
                                        }
                                    }
                                    n = n.NextSibling;
                                }
                            }
                            resp = reqDoc.CreateElementNS("DAV:", AppendPrefix("DAV:", "multistatus"));
                            reqDoc.AppendChild(resp);
                            ct = enumlist.Count - 1;
                            i = 0;
                            if (i <= ct)
                            {
                                ct++;
                                do
                                {
                                    // After MatchingPrincipalsLimit responses, a limited-matches
                                    // response for the request URL is appended and the loop stops.
                                    // With a limit of 2 and five matches, two principal responses
                                    // are followed by that element; with a limit of 0, only the
                                    // limited-matches response is written.
                                    if (i == ACLOptions.MatchingPrincipalsLimit)
                                    {
                                        el = CreateLimitedMatchesResponse(reqDoc, FCurrentRequest.URL);
                                        resp.AppendChild(el);
                                        break;
                                    }
                                    el = BuildPropResponseWithPrivileges(reqDoc, enumlist.get_Strings(i), Privileges, sourceProps, unknownProps);
                                    resp.AppendChild(el);
                                    i++;
                                }
                                while (!(i == ct));
                            }
                        }
                        finally
                        {
                            object tempObj4 = sourceProps;
                            FreeAndNil(ref tempObj4);
                            sourceProps = (ArrayList)(tempObj4);
                            object tempObj5 = unknownProps;
                            FreeAndNil(ref tempObj5);
                            unknownProps = (TSBDisposableObjectList)(tempObj5);
                        }
                        reqDoc.SaveToStream(FResponse, 0, codec);
                        this.DoStatusCode(207);
                    }
                    finally
                    {
                        object tempObj6 = codec;
                        FreeAndNil(ref tempObj6);
                        codec = (TElXMLUTF8Codec)(tempObj6);
                        object tempObj7 = reqDoc;
                        FreeAndNil(ref tempObj7);
                        reqDoc = (TElXMLDOMDocument)(tempObj7);
                    }
                }
                finally
                {
                    object tempObj8 = enumlist;
                    FreeAndNil(ref tempObj8);
                    enumlist = (TElStringList)(tempObj8);
                    object tempObj9 = principals;
                    FreeAndNil(ref tempObj9);
                    principals = (TElStringList)(tempObj9);
                }
            }
            finally
            {
                object tempObj10 = match;
                FreeAndNil(ref tempObj10);
                match = (TElStringList)(tempObj10);
                object tempObj11 = testedProps;
                FreeAndNil(ref tempObj11);
                testedProps = (ArrayList)(tempObj11);
            }
        }

        /// <summary>
        /// A calendar query whose root element is named free-busy-query is answered as a free-busy
        /// report; every other query is answered as a PROPFIND with the report body.
        /// </summary>
        protected internal void ProcessCalendarQueryReport(TSBWebDAVDepth Depth, TElXMLDOMElement Base)
        {
            if (StringEquals(Base.LocalName, "free-busy-query"))
            {
                this.ProcessFreeBusyReport(Base);
            }
            else
            {
                this.ProcessPropfindReq(Base, true);
            }
        }

        /// <summary>
        /// Answers a free-busy query by passing the requested time range to the
        /// FOnCalculateFreeBusy callback and returning the calendar it builds as text/calendar with
        /// status 200. This method frees the returned calendar after writing it.
        /// </summary>
        protected internal void ProcessFreeBusyReport(TElXMLDOMElement Base)
        {
            // Without a calculation callback, free-busy information cannot be produced, so the
            // request is refused with 403.
            if (CalDAVOptions.FOnCalculateFreeBusy == null)
            {
                this.DoStatusCode(403);
                return;
            }
            // Only a directory can be queried; a file or missing resource gets 403.
            TSBFileType rt = this.ResourceType(FCurrentRequest.URL);
            if (rt != TSBFileType.ftDirectory)
            {
                this.DoStatusCode(403);
                return;
            }
            int privs = -1;
            // The privilege bit is only enforced when privileges can be obtained for the URL. If
            // DoGetUserPrivileges returns false, the check is skipped.
            if (this.DoGetUserPrivileges(FCurrentRequest.URL, ref privs) && (privs & 256) != 256)
            {
                this.ReportNeedPrivileges(FCurrentRequest.URL, 256);
                return;
            }
            TElWebDAVFreeBusyRequest req = new TElWebDAVFreeBusyRequest();
            object tempObj;
            try
            {
                // The body must parse into a free-busy request with a time range, whose start and
                // end are passed to the callback.
                if (!req.LoadFromXML(Base))
                {
                    this.DoStatusCode(400);
                    return;
                }
                TElVCalendar cal = CalDAVOptions.FOnCalculateFreeBusy(this, FCurrentRequest.URL, req.TimeRange.Start, req.TimeRange.End_);
                // A null calendar from the callback is answered with 500, and nothing is written
                // to the response.
                if (cal == null)
                {
                    this.DoStatusCode(500);
                    return;
                }
                try
                {
                    cal.SaveToStream(FResponse);
                    FCurrentResponse.ContentType = "text/calendar";
                    this.DoStatusCode(200);
                }
                finally
                {
                    tempObj = cal;
                    FreeAndNil(ref tempObj);
                    cal = (TElVCalendar)(tempObj);
                }
            }
            finally
            {
                tempObj = req;
                FreeAndNil(ref tempObj);
                req = (TElWebDAVFreeBusyRequest)(tempObj);
            }
        }

        /// <summary>
        /// Validates a PUT request and opens the target file for writing. Each failed check sets a
        /// status code and returns false. On success it records in fields whether the target is a
        /// vCard or calendar resource, holds the lock in use, opens the file and sets the content
        /// properties, then returns true.
        /// </summary>
        protected internal bool InitProcessPutReq()
        {
            ArrayList locks = null;
            TElWebDAVProperty pr;
            string etag = null;
            string cType;
            string
            tmp = null;
            int statusCode = 0;
            uint openMode;
			bool lockTest;
			bool redirTest = false;
            bool existsTest = false;
            int userPrivileges = 0;
            long sl = 0;
            long su = 0;
            bool result = false;
            // init flags
            FPutStarted = true;
            // lockTest starts true so that, without an OnBeforeUpload handler, the upload goes
            // ahead; the handler can clear it to refuse the upload with 403.
            lockTest = true;
            FPutURL = FCurrentRequest.URL;
            if (FOnBeforeUpload != null)
            {
                // The handler may also rewrite FPutURL, and every later check and write uses the
                // rewritten URL.
                FOnBeforeUpload(this, ref FPutURL, ref lockTest);
            }
            if (!(lockTest))
            {
                this.DoStatusCode(403);
                return result;
            }
            // An existing resource that resolves to a redirect cannot be overwritten and is
            // refused with 403.
            existsTest = this.ResourceExists(FPutURL, ref redirTest);
            if (existsTest && redirTest)
            {
                this.DoStatusCode(403);
                return result;
            }
			if (existsTest && ResourceType(FPutURL) == TSBFileType.ftDirectory)
			{
				this.DoStatusCode(405);
				return result;
			}
			// If-None-Match set to * means the client only wants to create the resource, so an
			// existing target fails with 412.
			if (existsTest && StringEquals(FCurrentRequest.IfNoneMatch, "*"))
			{
				this.DoStatusCode(412);
				return result;
			}
            // check for available quota
            if (FOnQueryQuota != null && FCurrentRequest.ContentLength > 0)
            {
                // sl and su start at zero and are filled by the quota handler. The upload is
                // refused with 507 when used space plus the body length exceeds the limit: a limit
                // of 1000, 900 used and a length of 200 give 1100, which is over the limit.
                FOnQueryQuota(this, ref sl, ref su);
                if (su + FCurrentRequest.ContentLength > sl)
                {
                    this.DoStatusCode(507);
                    FRespXML = "<?xml version=\"1.0\"?><error xmlns=\"DAV:\"><quota-not-exceeded/></error>";
                    return result;
                }
            }
            // check privileges
            if (this.DoGetUserPrivileges(FCurrentRequest.URL, ref userPrivileges))
            {
                // Privileges are read for the request URL. Overwriting an existing resource
                // requires bit 2 and creating a new one requires bit 8; a missing bit is reported
                // through ReportNeedPrivileges.
                if (existsTest && ((userPrivileges & 2) != 2))
                {
                    this.ReportNeedPrivileges(FCurrentRequest.URL, 2);
                    return result;
                }
                if (!(existsTest) && ((userPrivileges & 8) != 8))
                {
                    this.ReportNeedPrivileges(FCurrentRequest.URL, 8);
                    return result;
                }
            }
            // process locks
            if (FGlobalLockList != null)
            {
                tmp = GetHeaderByName(FCurrentRequest.CustomHeaders, "If");
                // The global lock list is held while the If header is checked against the locks
                // covering FPutURL. Done is called in the finally block, so the list is released
                // on every path, including early returns.
                FGlobalLockList.Enter(false);
                try
                {
                    // UnlockURL supplies the status code and error XML when the If header does not
                    // satisfy the locks, and may set FCurrentLock to the lock this request works
                    // under.
                    if (!(this.UnlockURL(FPutURL, tmp, ref locks, ref FCurrentLock, ref statusCode, ref FRespXML)))
                    {
                        this.DoStatusCode(statusCode);
                        return result;
                    }
                    // A lock that cannot be taken into use makes the resource locked for this
                    // request, so the upload fails with 423.
                    if (FCurrentLock != null && !(FCurrentLock.BeginUse()))
                    {
                        this.DoStatusCode(423);
                        return result;
                    }
                }
                finally
                {
                    FGlobalLockList.Done();
                    object tempObj = locks;
                    FreeAndNil(ref tempObj);
                    locks = (ArrayList)(tempObj);
                }
            }
            // check whether we save the vcard
            if (CardDAVOptions.UseCardDAV)
            {
                tmp = URLExtractParent(FPutURL);
                // The target is a vCard resource when its parent URL is in the configured address
                // book list, or when the OnCheckIfAddressBook handler says so.
                FPutVCard = CardDAVOptions.AddressBookURLs.IndexOf(tmp) >= 0;
                if (!(FPutVCard) && CardDAVOptions.FOnCheckIfAddressBook != null)
                {
                    CardDAVOptions.FOnCheckIfAddressBook(this, tmp, ref FPutVCard);
                }
                ReleaseString(ref tmp);
            }
            // check whether we save the calendar
            if (CalDAVOptions.UseCalDAV)
            {
                tmp = URLExtractParent(FPutURL);
                // FPutCal is reset before the handler is consulted, so without a handler a target
                // is never treated as a calendar resource.
                FPutCal = false;
                if (CalDAVOptions.FOnCheckIfCalendar != null)
                {
                    CalDAVOptions.FOnCheckIfCalendar(this, tmp, ref FPutCal);
                }
                ReleaseString(ref tmp);
            }
            // check existing ranges
            if ((FPutVCard || FPutCal) && ContentRangePresent(FCurrentRequest))
            {
                this.DoStatusCode(400);
                return result;
            }
            // The content type comes first from the MIME map for the URL's extension, falling back
            // to the request's Content-Type header.
            cType = FMIMETypesMap.Value(URLExtractExtension(FPutURL));
            if ((cType != null? cType.Length : 0) == 0)
            {
                cType = GetHeaderByName(FCurrentRequest.CustomHeaders, "Content-Type");
            }
            // An empty type is accepted, but a known type must be text/vcard for an address book
            // target or text/calendar for a calendar target; anything else gets 415.
            if ((cType != null? cType.Length : 0) > 0 && ((FPutVCard && !StringEquals(cType, "text/vcard")) || (FPutCal && !StringEquals(cType, "text/calendar"))))
            {
                this.DoStatusCode(415);
                return result;
            }
            // A Content-Range header makes this a partial write into the existing file at a given
            // offset, so If-Match and deletion are skipped.
            if (ContentRangePresent(FCurrentRequest))
            {
                openMode = 2;
            }
            else
            {
                // If-Match turns the PUT into a conditional overwrite. The target must exist and
                // have a readable etag equal to the value given, or any etag for "*".
                tmp = FCurrentRequest.IfMatch;
                if ((tmp != null? tmp.Length : 0) > 0)
                {
                    if (!(existsTest))
                    {
                        this.DoStatusCode(412);
                        return result;
                    }
                    pr = this.GetProperty("DAV:", "getetag");
                    if (pr == null || !pr.Read(FPutURL, ref etag))
                    {
                        this.DoStatusCode(412);
                        return result;
                    }
                    // A quoted value loses its first and last characters before comparison, so a
                    // quoted abc is compared as abc.
                    if (FCurrentRequest.IfMatch[0] == '"')
                    {
                        FCurrentRequest.IfMatch = StringSubstring(FCurrentRequest.IfMatch, 1, ((FCurrentRequest.IfMatch != null? FCurrentRequest.IfMatch.Length : 0)) - 2);
                    }
                    if (!StringEquals(FCurrentRequest.IfMatch, "*") && !(StringEquals(FCurrentRequest.IfMatch, etag)))
                    {
                        this.DoStatusCode(412);
                        return result;
                    }
                    // Open mode 2 (used for ranged writes) opens the existing file for rewriting.
                    // Mode 4 is used only after any old file has been deleted, so a full upload
                    // never keeps bytes from the previous content.
                    if (this.FFSAdapter.FileExists(FPutURL) && this.FFSAdapter.FileDelete(FPutURL) != TSBFileSystemResult.fsrSuccess)
                    {
                        this.DoStatusCode(500);
                        return result;
                    }
                    openMode = 4;
                }
                else
                {
                    // A plain PUT replaces the whole file; an existing file that cannot be deleted
                    // ends the request with 500.
                    if (this.FFSAdapter.FileExists(FPutURL) && this.FFSAdapter.FileDelete(FPutURL) != TSBFileSystemResult.fsrSuccess)
                    {
                        this.DoStatusCode(500);
                        return result;
                    }
                    openMode = 4;
                }
            }
            // The file is opened allowing shared access, and the handle is kept in FCurrentFile
            // for writing the body.
            if (this.FFSAdapter.FileOpen(FPutURL, openMode, TSBFileShareMode.smDenyNoneMode, ref FCurrentFile) != TSBFileSystemResult.fsrSuccess)
            {
                this.DoStatusCode(500);
                return result;
            }
            if (ContentRangePresent(FCurrentRequest))
            {
                // The response repeats the requested range; -1 is stored as its full size.
                FCurrentResponse.ContentRangeStart = FCurrentRequest.ContentRangeStart;
                FCurrentResponse.ContentRangeEnd = FCurrentRequest.ContentRangeEnd;
                FCurrentResponse.ContentRangeFullSize = -1;
                if (!(CheckContentRange(FCurrentRequest)))
                {
                    this.DoStatusCode(416);
                    return result;
                }
                // The write position is moved to the range start, so the body overwrites bytes
                // from that offset onward; a failed seek is answered with 416.
                if (this.FFSAdapter.FileSeek(FCurrentFile, FCurrentRequest.ContentRangeStart, TSBFileSeekOrigin.soBeginning) < 0)
                {
                    this.DoStatusCode(416);
                    return result;
                }
                // since added length specified in header is added to the previous stream length
                FUploadLimit = FCurrentResponse.ContentRangeEnd - FCurrentResponse.ContentRangeStart + 1;
            }
            // Content type, the Content-Language header and the resource name as display name are
            // stored as properties of the new resource after the file is opened.
            pr = this.GetProperty("DAV:", "getcontenttype");
            pr.Write(FPutURL, cType);
            pr = this.GetProperty("DAV:", "getcontentlanguage");
            pr.Write(FPutURL, GetHeaderByName(FCurrentRequest.CustomHeaders, "Content-Language"));
            pr = this.GetProperty("DAV:", "displayname");
            pr.Write(FPutURL, URLExtractResourceName(FPutURL));
            ReleaseString(ref tmp);
            ReleaseString(ref cType);
            return true;
        }
    }
}
