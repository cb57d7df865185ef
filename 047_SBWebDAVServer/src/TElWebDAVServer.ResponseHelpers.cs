/*
 * Helpers of the WebDAV server that build multistatus response elements and handle some request
 * details. CreatePropResponse and the two limited-result builders each create a DAV:response
 * element in the given document and return it without appending it anywhere. WriteBodyToFile
 * copies an uploaded body into FCurrentFile through FFSAdapter, feeds each written chunk to
 * FCurrentHash and reports failure through DoStatusCode. The remaining helpers read calendar or
 * address data through registered properties, normalize paths, match property text, name ACL
 * errors and detect the well-known CardDAV and CalDAV URLs.
 */
using System.IO;
using System.Collections;
using SBUtils;
using SBHashFunction;
using SBXMLCore;
using SBXMLUtils;
using SBPEM;
using SBASN1;
using SBHTTPSServer;
using SBX509;
using SBStrUtils;
using SBWebDAVCommon;
using SBStringList;
using SBCustomFSAdapter;
using SBVCard;

namespace SBWebDAVServer
{
    public partial class TElWebDAVServer : TSBDisposableBase
    {
        /// <summary>
        /// Builds one DAV:response with up to three propstat groups: readable properties with their
        /// values under 200, denied or unreadable ones as empty elements under 403, and NotFound
        /// entries as empty elements under 404. Example: List holding three properties where one
        /// Read fails, plus one NotFound entry, gives 200 with two elements, 403 with one and 404
        /// with one.
        /// </summary>
        private TElXMLDOMElement CreatePropResponse(TElXMLDOMDocument Doc, string URL, int Privileges, ArrayList List, ArrayList NotFound)
        {
            ArrayList forbidden = new ArrayList();
            TElWebDAVProperty prop;
            TElWebDAVPropertyInfo propInfo;
            TElXMLDOMElement propStat, propElem, valueElem;
            string value = null;
            TElXMLDOMElement response = null;
            try
            {
                // The href carries the URL in URL-encoded form.
                response = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "response"));
                propStat = Doc.CreateElement(AppendPrefix("DAV:", "href"));
                propStat.TextContent = SBWebDAVCommon.__Global.URLEncodeEx(URL);
                response.AppendChild(propStat);
                propStat = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
                response.AppendChild(propStat);
                propElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
                propStat.AppendChild(propElem);
                // Each element is appended before its value is read and removed again on failure,
                // so the successful properties keep their order from List.
                for (int i = 0; i < List.Count; i++)
                {
                    prop = List[i] as TElWebDAVProperty;
                    valueElem = Doc.CreateElementNS(prop.NS, AppendPrefix(prop.NS, prop.Name));
                    propElem.AppendChild(valueElem);
                    // A negative Privileges value skips both checks. Otherwise bit 64 must be set
                    // to read current-user-privilege-set and bit 32 to read acl; for example,
                    // Privileges = 32 denies the first and allows the second.
                    bool denied = Privileges >= 0 &&
                        ((SBStrUtils.__Global.StringEquals(prop.NS, "DAV:") && SBStrUtils.__Global.StringEquals(prop.Name, "current-user-privilege-set") && !((Privileges & 64) == 64)) ||
                         (SBStrUtils.__Global.StringEquals(prop.NS, "DAV:") && SBStrUtils.__Global.StringEquals(prop.Name, "acl") && !((Privileges & 32) == 32)));
                    // A denied property is never read; the short-circuit skips prop.Read.
                    if (denied || !prop.Read(URL, ref value, valueElem, null))
                    {
                        forbidden.Add(prop);
                        propElem.RemoveChild(valueElem);
                    }
                    else if (!prop.AsXML)
                    {
                        // displayname is added as text, so its characters are escaped, while other
                        // non-XML values are parsed as markup through InnerXML; properties with
                        // AsXML set get no content from value here.
                        if (SBStrUtils.__Global.StringEquals(prop.NS, "DAV:") && SBStrUtils.__Global.StringEquals(prop.Name, "displayname"))
                            SBXMLUtils.__Global.AddTextToXMLElement(value, valueElem);
                        else
                            valueElem.InnerXML = value;
                    }
                }
                // The 200 status is added even when every property ended up in the forbidden list.
                propElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
                propElem.InnerXML = "HTTP/1.1 200 OK";
                propStat.AppendChild(propElem);
                if (forbidden.Count > 0)
                {
                    propStat = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
                    response.AppendChild(propStat);
                    propElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
                    propStat.AppendChild(propElem);
                    for (int i = 0; i < forbidden.Count; i++)
                    {
                        prop = forbidden[i] as TElWebDAVProperty;
                        valueElem = Doc.CreateElementNS(prop.NS, AppendPrefix(prop.NS, prop.Name));
                        propElem.AppendChild(valueElem);
                    }
                    propElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
                    propElem.InnerXML = "HTTP/1.1 403 Forbidden";
                    propStat.AppendChild(propElem);
                }
                // NotFound may be null; its items are TElWebDAVPropertyInfo descriptions, not
                // readable properties.
                if (NotFound != null && NotFound.Count > 0)
                {
                    propStat = Doc.CreateElement(AppendPrefix("DAV:", "propstat"));
                    response.AppendChild(propStat);
                    propElem = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
                    propStat.AppendChild(propElem);
                    for (int i = 0; i < NotFound.Count; i++)
                    {
                        propInfo = NotFound[i] as TElWebDAVPropertyInfo;
                        valueElem = Doc.CreateElementNS(propInfo.NS, AppendPrefix(propInfo.NS, propInfo.Name));
                        propElem.AppendChild(valueElem);
                    }
                    propElem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
                    propElem.InnerXML = "HTTP/1.1 404 Not Found";
                    propStat.AppendChild(propElem);
                }
            }
            finally
            {
                // The temporary forbidden list is freed whether or not building the response
                // throws.
                object list = forbidden;
                SBUtils.__Global.FreeAndNil(ref list);
                forbidden = (ArrayList)list;
            }

            return response;
        }

        /// <summary>
        /// Replaces the content of FCurrentFile with the whole stream and updates FCurrentHash with
        /// every chunk that was written.
        /// </summary>
        private void WriteBodyToFile(Stream Strm)
        {
            byte[] buffer = null;
            int count, fileSize, written;
            int errorCode = 0;
            count = (int)Strm.Length;
            fileSize = (int)FFSAdapter.FileGetSize(FCurrentFile);
            // A file longer than the body is truncated to the body length so none of its old tail
            // remains; a shorter file grows as the writes proceed.
            if (fileSize > count)
                FFSAdapter.FileSetSize(FCurrentFile, count);
            // Writing starts at offset 0, and the stream is read in 10240-byte chunks until Read
            // returns 0.
            FFSAdapter.FileSeek(FCurrentFile, 0, TSBFileSeekOrigin.soBeginning);
            SBUtils.__Global.SetLength(ref buffer, 10240);
            do
            {
                count = Strm.Read(buffer, 0, (buffer != null ? buffer.Length : 0));
                if (count > 0)
                {
                    written = FFSAdapter.FileWrite(FCurrentFile, buffer, 0, count, ref errorCode);
                    // This particular adapter error code yields status 507 with a DAV error body
                    // in FRespXML; any other error code or a short write yields 500. Both paths
                    // stop copying at once.
                    if (errorCode == 103456)
                    {
                        DoStatusCode(507);
                        FRespXML = "<?xml version=\"1.0\"?><error xmlns=\"DAV:\"><quota-not-exceeded/></error>";
                        return;
                    }
                    else
                    {
                        // The hash is updated only after a full, error-free write, so it covers
                        // exactly the bytes stored.
                        if (errorCode != 0 || written != count)
                        {
                            DoStatusCode(500);
                            return;
                        }
                        else
                            FCurrentHash.Update(buffer, 0, count);
                    }
                }
            }
            while (count > 0);
            SBUtils.__Global.ReleaseArray(ref buffer);
        }

        /// <summary>
        /// Builds a response that tells the client the result set was cut short: href, a 507
        /// status, a DAV:error holding number-of-matches-within-limits, and an English description.
        /// </summary>
        private TElXMLDOMElement CreateLimitedMatchesResponse(TElXMLDOMDocument Doc, string URL)
        {
            TElXMLDOMElement elem, child;
            TElXMLDOMElement response = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "response"));
            elem = Doc.CreateElement(AppendPrefix("DAV:", "href"));
            elem.TextContent = SBWebDAVCommon.__Global.URLEncodeEx(URL);
            response.AppendChild(elem);
            elem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
            elem.TextContent = "HTTP/1.1 507 Insufficient Storage";
            response.AppendChild(elem);
            elem = Doc.CreateElement(AppendPrefix("DAV:", "error"));
            response.AppendChild(elem);
            child = Doc.CreateElement(AppendPrefix("DAV:", "number-of-matches-within-limits"));
            elem.AppendChild(child);
            elem = Doc.CreateElement(AppendPrefix("DAV:", "responsedescription"));
            elem.TextContent = "Only limited number of matching records were returned";
            // xml:lang is set through the XML namespace URI, so it serializes with the reserved
            // xml prefix.
            elem.SetAttributeNS("http://www.w3.org/XML/1998/namespace", "lang", "en");
            response.AppendChild(elem);
            return response;
        }

        /// <summary>
        /// Builds the same response element structure as CreateLimitedMatchesResponse.
        /// </summary>
        private TElXMLDOMElement CreateLimitedResultsResponse(TElXMLDOMDocument Doc, string URL)
        {
            TElXMLDOMElement elem, child;
            TElXMLDOMElement response = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "response"));
            elem = Doc.CreateElement(AppendPrefix("DAV:", "href"));
            elem.TextContent = SBWebDAVCommon.__Global.URLEncodeEx(URL);
            response.AppendChild(elem);
            elem = Doc.CreateElement(AppendPrefix("DAV:", "status"));
            elem.TextContent = "HTTP/1.1 507 Insufficient Storage";
            response.AppendChild(elem);
            elem = Doc.CreateElement(AppendPrefix("DAV:", "error"));
            response.AppendChild(elem);
            child = Doc.CreateElement(AppendPrefix("DAV:", "number-of-matches-within-limits"));
            elem.AppendChild(child);
            elem = Doc.CreateElement(AppendPrefix("DAV:", "responsedescription"));
            elem.TextContent = "Only limited number of matching records were returned";
            elem.SetAttributeNS("http://www.w3.org/XML/1998/namespace", "lang", "en");
            response.AppendChild(elem);
            return response;
        }

        /// <summary>
        /// Reads the address or calendar data of the resource at URL through its registered
        /// property and reports in Skip whether the request's evaluation rejected it. It returns a
        /// parsed TElVCalendar only when NeedResult is true, the read succeeds and Skip is false;
        /// otherwise it returns null.
        /// </summary>
        private TElVCalendar ReadExtendedData(TElXMLDOMDocument Doc, string URL, object Param, bool NeedResult, ref bool Skip)
        {
            string ns = default, name = default;
            TElWebDAVProperty prop = default;
            TElXMLDOMElement elem = default;
            string value = null;
            TElVCalendar result = null;
            // The request type picks the property: an address book request uses CardDAV
            // address-data, a calendar request uses CalDAV calendar-data, and any other Param
            // throws.
            if (Param is TElWebDAVAddressBookRequest)
            {
                ns = "urn:ietf:params:xml:ns:carddav";
                name = "address-data";
            }
            else if (Param is TElWebDAVCalendarRequest)
            {
                ns = "urn:ietf:params:xml:ns:caldav";
                name = "calendar-data";
            }
            else
                throw new EElWebDAVError("Internal error");
            // The chosen property must be registered with the server; otherwise an internal error
            // is thrown.
            prop = GetProperty(ns, name);
            if (prop == null)
                throw new EElWebDAVError("Internal error");
            // The element serves only as a target for Read; it is never attached to Doc and is
            // freed in the finally block.
            elem = Doc.CreateElementNS(prop.NS, AppendPrefix(prop.NS, prop.Name));
            object obj;
            try
            {
                if (prop.Read(URL, ref value, elem, Param) && NeedResult)
                {
                    result = new TElVCalendar();
                    result.LoadFromString(elem.TextContent);
                }
            }
            finally
            {
                obj = elem;
                SBUtils.__Global.FreeAndNil(ref obj);
                elem = (TElXMLDOMElement)obj;
            }
            // Skip is the negation of the request's EvaluationResult, taken after Read has run;
            // when skipping, an already parsed calendar is freed so the caller receives null.
            Skip = !((Param as TElWebDAVExtendedRequest).EvaluationResult);
            if (Skip && NeedResult)
            {
                obj = result;
                SBUtils.__Global.FreeAndNil(ref obj);
                result = (TElVCalendar)obj;
            }

            return result;
        }

        /// <summary>
        /// Creates a property with only a namespace and name, no handler object and all eight flags
        /// false.
        /// </summary>
        private TElWebDAVProperty CreateEmptyProperty(string NS, string Name)
        {
            return new TElWebDAVProperty(null, NS, Name, false, false, false, false, false, false, false, false);
        }

        /// <summary>
        /// Takes the path of URL after slash fixing and deletes every ".." together with a slash
        /// that follows it. Example: "/a/../b" gives "/a/b", and "/a/.." gives "/a/"; the segment
        /// before ".." stays in place.
        /// </summary>
        private string NormalizeURLPath(string URL)
        {
            int index, count;
            string path = SBWebDAVCommon.__Global.URLExtractPath(SBWebDAVCommon.__Global.URLFixSlashes(URL));
            index = SBStrUtils.__Global.StringIndexOf(path, "..");
            while (index >= 0)
            {
                // Removes three characters when ".." is followed by '/', and two when ".." ends
                // the path or is followed by anything else.
                count = (index + 2) > (((path) != null ? ((path).Length) : 0)) - (1) || path[index + 2] != '/' ? 2 : 3;
                path = SBStrUtils.__Global.StringRemove(path, index, count);
                index = SBStrUtils.__Global.StringIndexOf(path, "..");
            }

            return path;
        }

        /// <summary>
        /// Case-insensitive substring test on the property value at URL; a failed Read gives false
        /// without comparing.
        /// </summary>
        private bool PropertyContains(string URL, TElWebDAVProperty Prop, string S)
        {
            string value = null;
            bool result = false;
            if (!Prop.Read(URL, ref value))
                return result;
            value = SBStrUtils.__Global.StringToLower(value);
            S = SBStrUtils.__Global.StringToLower(S);
            return SBStrUtils.__Global.StringIndexOf(value, S) >= 0;
        }

        /// <summary>
        /// Maps an ACL error code to the DAV precondition element name; a code not listed in the
        /// switch returns null.
        /// </summary>
        private string ACLErrorToString(TSBWebDAVACLError ErrorCode)
        {
            string result = default;
            switch (ErrorCode)
            {
                case TSBWebDAVACLError.waeNoACEConflict:
                  result = "no-ace-conflict";
                  break;
                case TSBWebDAVACLError.waeNoProtectedACEConflict:
                  result = "no-protected-ace-conflict";
                  break;
                case TSBWebDAVACLError.waeNoInheritedACEConflict:
                  result = "no-inherited-ace-conflict";
                  break;
                case TSBWebDAVACLError.waeLimitedNumberOfACEs:
                  result = "limited-number-of-aces";
                  break;
                case TSBWebDAVACLError.waeDenyBeforeGrant:
                  result = "deny-before-grant";
                  break;
                case TSBWebDAVACLError.waeGrantOnly:
                  result = "grant-only";
                  break;
                case TSBWebDAVACLError.waeNoInvert:
                  result = "no-invert";
                  break;
                case TSBWebDAVACLError.waeNoAbstract:
                  result = "no-abstract";
                  break;
                case TSBWebDAVACLError.waeNoSupportedPrivilege:
                  result = "not-supported-privilege";
                  break;
                case TSBWebDAVACLError.waeMissingRequiredPrincipal:
                  result = "missing-required-principal";
                  break;
                case TSBWebDAVACLError.waeRecognizedPrincipal:
                  result = "recognized-principal";
                  break;
                case TSBWebDAVACLError.wasAllowedPrincipal:
                  result = "allowed-principal";
                  break;
            }

            return result;
        }

        /// <summary>
        /// Sets both flags on every call by exact comparison with the request URL, so a variant
        /// such as a trailing slash matches neither; the result is true when either flag is set.
        /// </summary>
        private bool IsWellKnownURL(ref bool CardDAVURL, ref bool CalDAVURL)
        {
            CardDAVURL = SBStrUtils.__Global.StringEquals(FCurrentRequest.URL, "/.well-known/carddav");
            CalDAVURL = SBStrUtils.__Global.StringEquals(FCurrentRequest.URL, "/.well-known/caldav");
            return CardDAVURL || CalDAVURL;
        }
    }
}
