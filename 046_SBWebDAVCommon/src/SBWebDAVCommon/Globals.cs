/*
 * Holds the shared constants and static helpers for the WebDAV code: message texts, privilege bit
 * flags, XML namespace URIs, error codes and counts of property classes. Each error code is a
 * facility base plus a general, client or server flag plus an offset; for example,
 * SB_WEBDAV_ERROR_INVALID_XML is 0x2B000 + 0x800 + 1 = 0x2B801, and
 * SB_WEBDAV_SERVER_ERROR_INVALID_DEPTH is 0x2B000 + 0xA00 + 1 = 0x2BA01. The helpers convert dates
 * to and from CalDAV basic format, depth and lock-scope enums, and privilege names. They also
 * compare and rewrite URL paths using the rule that a trailing slash marks a collection,
 * percent-encode paths, and build random hex strings. The parsers raise EElWebDAVError, with one
 * of these codes where a code is given.
 */
using System;
using SBUtils;

namespace SBWebDAVCommon
{
    /// <summary>
    /// Contains only constants and static methods, so nothing here keeps state between calls; Unit
    /// below derives from it, so every member can also be reached through that name.
    /// </summary>
    public class __Global
    {

        public const string SNotImplemented = "Not implemented";
        public const string SInternalError = "Internal error";
        public const string SNotAllPropertiesSet = "Not all standard WebDAV property classes set";
        public const string SNotAllPropertyHandlersSet = "Not all WebDAV property handlers set";
        public const string SFSAdapterNotSet = "FileSystemAdapter property is not set";
        public const string SFSAdapterEventsNotSet = "FileSystemAdapter events are not set";
        public const string SInvalidDepthParameter = "Invalid depth parameter";
        public const string SInvalidMethodParameters = "Invalid method parameters";
        public const string SInvalidScopeParameter = "Invalid scope parameter";
        public const string SInvalidXML = "Invalid XML structure";
        public const string SInvalidLocksXML = "Invalid serialized XML structure";
        public const string SCollectionExpected = "Collection object or URL is expected as a parameter";
        public const string SDocumentExpected = "Document object or URL is expected as a parameter";
        public const string SInvalidTimeout = "Invalid timeout";
        public const string SHttpError = "HTTP error";
        public const string SWrongFileSize = "Can not read file size";
        /// <summary>
        /// The %d placeholder suits the EElWebDAVError overloads that take a message format and an
        /// int parameter.
        /// </summary>
        public const string SResumeOffsetTooLarge = "Resume offset %d is too large";
        /// <summary>
        /// The %s placeholder suits the overloads that take a message format and a string
        /// parameter, as does SFileSystemError below.
        /// </summary>
        public const string SErrorStatusCode = "Status code error: %s";
        public const string SUsernameNotFound = "Username not found";
        public const string SGroupNotFound = "Group name not found";
        public const string SPreconditionError = "Precondition error";
        /// <summary>
        /// Unlike its neighbours, this is a media type value and not an error message.
        /// </summary>
        public const string SVCardContentType = "text/vcard";
        public const string SResourceAlreadyExistsOrProtected = "Resource already exists or is protected";
        public const string SFileSystemError = "File system error: %s";
        
        // TSBWebDAVPrivilege constants
        public const Int32 wdpcRead              = 0x0001;
        /// <summary>
        /// Each privilege flag is a distinct single bit, so a set of privileges is one bitwise OR.
        /// For example, read plus write-acl is 0x0001 | 0x0020 = 0x0021, and PrivilegesArray splits
        /// such a mask back into single flags.
        /// </summary>
        public const Int32 wdpcWrite             = 0x0002;
        public const Int32 wdpcAll               = 0x0004;
        /// <summary>
        /// From here the flags are typed Int16. Every value in this group, including the Int32
        /// ones, fits in Int16, which is the type that StrToPrivilege, PrivilegeToStr and
        /// PrivilegesArray take and return.
        /// </summary>
        public const Int16 wdpcWriteProps        = 0x0008;
        public const Int16 wdpcWriteContent      = 0x0010;
        public const Int16 wdpcWriteACL          = 0x0020;
        public const Int16 wdpcBind              = 0x0040;
        public const Int16 wdpcUnbind            = 0x0080;
        public const Int16 wdpcReadACL           = 0x0100;
        public const Int16 wdpcReadCurrUserPrivilegeSet = 0x0200;
        public const Int16 wdpcUnlock            = 0x0400;
        /// <summary>
        /// StrToPrivilege returns this flag only for the CalDAV namespace and the name
        /// "read-free-busy".
        /// </summary>
        public const Int32 wdpcCalReadFreeBusy   = 0x0800;

        // Default WebDAV property namespace string constant.
        public const string SB_WEBDAV_DEFAULT_PROPERTY_NAMESPACE = "DAV:";

        // Default CardDAV property namespace string constant.
        public const string SB_CARDDAV_DEFAULT_PROPERTY_NAMESPACE = "urn:ietf:params:xml:ns:carddav";

        // Default CalDAV property namespace string constant.
        public const string SB_CALDAV_DEFAULT_PROPERTY_NAMESPACE = "urn:ietf:params:xml:ns:caldav";

        // Default WebDAV property namespace string constant for Microsoft-specific properties.
        public const string SB_MS_DEFAULT_PROPERTY_NAMESPACE = "urn:schemas-microsoft-com:";

        // WebDAV infinite lock timeout value.
        public const int SB_WEBDAV_LOCK_INFINITE_TIMEOUT = 0;

        // WebDAV lock token length, in bytes.
        public const int SB_WEBDAV_LOCK_TOKEN_LEN = 32;

        // WebDAV ETag length, in bytes.
        public const int SB_WEBDAV_ETAG_LEN = 20;
        
        // WebDAV If:header maximum number of resources.
        public const int SB_WEBDAV_IF_HEADER_MAX_RESOURCES = 256;

        // WebDAV error facility.
        public const int ERROR_FACILITY_WEBDAV = 0x2B000;

        // WebDAV error flag.
        public const int ERROR_WEBDAV_ERROR_FLAG = 0x800;

        // WebDAV client error flag.
        public const int ERROR_WEBDAVCLI_ERROR_FLAG = 0x900;

        // WebDAV server error flag.
        public const int ERROR_WEBDAVSRV_ERROR_FLAG = 0xA00;

        // WebDAV XML error.
        public const int SB_WEBDAV_ERROR_INVALID_XML = ERROR_FACILITY_WEBDAV + ERROR_WEBDAV_ERROR_FLAG + 1;

        // WebDAV Locks XML error.
        public const int SB_WEBDAV_ERROR_INVALID_LOCKS_XML = SB_WEBDAV_ERROR_INVALID_XML + 1;

        // WebDAV internal error.
        public const int SB_WEBDAV_ERROR_INTERNAL = ERROR_FACILITY_WEBDAV + ERROR_WEBDAV_ERROR_FLAG + 0x50;

        // WebDAV collection object or URL expected.
        public const int SB_WEBDAV_CLIENT_ERROR_COLLECTION_EXPECTED = ERROR_FACILITY_WEBDAV + ERROR_WEBDAVCLI_ERROR_FLAG + 1;

        // WebDAV document object or URL expected.
        public const int SB_WEBDAV_CLIENT_ERROR_DOCUMENT_EXPECTED = SB_WEBDAV_CLIENT_ERROR_COLLECTION_EXPECTED + 1;

        // Specified HTTPS client is not set.
        public const int SB_WEBDAV_CLIENT_ERROR_HTTPSWEBDAVCLIENT = SB_WEBDAV_CLIENT_ERROR_COLLECTION_EXPECTED + 2;

        // WebDAV status code error.
        public const int SB_WEBDAV_CLIENT_ERROR_STATUSCODE = SB_WEBDAV_CLIENT_ERROR_COLLECTION_EXPECTED + 3;

        // WebDAV file size can not be read.
        public const int SB_WEBDAV_CLIENT_ERROR_NO_FILESIZE = SB_WEBDAV_CLIENT_ERROR_COLLECTION_EXPECTED + 4;

        // WebDAV resume offset is too large.
        public const int SB_WEBDAV_CLIENT_ERROR_OFFSET_TOO_LARGE = SB_WEBDAV_CLIENT_ERROR_COLLECTION_EXPECTED + 5;

        // WebDAV precondition error.
        public const int SB_WEBDAV_CLIENT_ERROR_PRECONDITION_FAILED = SB_WEBDAV_CLIENT_ERROR_COLLECTION_EXPECTED + 6;

        // WebDAV cannot set/inherit an ACE.
        public const int SB_WEBDAV_CLIENT_ERROR_PROTECTED_OR_INHERITED_ACE = SB_WEBDAV_CLIENT_ERROR_COLLECTION_EXPECTED + 7;

        // HTTP error.
        public const int SB_WEBDAV_CLIENT_ERROR_HTTP_ERROR = SB_WEBDAV_CLIENT_ERROR_COLLECTION_EXPECTED + 8;

        // WebDAV invalid Depth header parameter.
        public const int SB_WEBDAV_SERVER_ERROR_INVALID_DEPTH = ERROR_FACILITY_WEBDAV + ERROR_WEBDAVSRV_ERROR_FLAG + 1;

        // WebDAV invalid Scope parameter.
        public const int SB_WEBDAV_SERVER_ERROR_INVALID_SCOPE = SB_WEBDAV_SERVER_ERROR_INVALID_DEPTH + 1;

        // WebDAV invalid Timeout parameter.
        public const int SB_WEBDAV_SERVER_ERROR_INVALID_TIMEOUT = SB_WEBDAV_SERVER_ERROR_INVALID_DEPTH + 2;

        // WebDAV Unsupported Collation DAV:supported-collation precondition error.
        public const int SB_WEBDAV_PRECOND_ERROR_SUPPORTED_COLLATION = SB_WEBDAV_SERVER_ERROR_INVALID_DEPTH + 3;

        // WebDAV cannot create resource due to it being already existing or protected.
        public const int SB_WEBDAV_SERVER_ERROR_RESOUCE_EXISTS_OR_PROTECTED = SB_WEBDAV_SERVER_ERROR_INVALID_DEPTH + 4;

        // WebDAV file system error.
        public const int SB_WEBDAV_SERVER_ERROR_FILESYSTEM = SB_WEBDAV_SERVER_ERROR_INVALID_DEPTH + 5;

        // WebDAV standard property class constant, used when creating new instances of property classes
        public const int SB_WEBDAV_PROPERTY_FIRST = 1;
        /// <summary>
        /// FIRST and LAST bound an inclusive range, so standard properties span ten classes,
        /// matching the ten names in WebDAVStandardProperties. PrivilegesArray also uses this LAST
        /// value as the length of its scratch array.
        /// </summary>
        public const int SB_WEBDAV_PROPERTY_LAST  = 10;

        // WebDAV protected property class constant, used when creating new instances of property classes
        public const int SB_WEBDAV_PROTECTED_PROPERTY_FIRST = 1;
        /// <summary>
        /// With the same inclusive rule, the protected range spans 19 classes.
        /// </summary>
        public const int SB_WEBDAV_PROTECTED_PROPERTY_LAST = 19;

        // WebDAV ACL property class constant, used when creating new instances of property classes
        public const int SB_WEBDAV_ACL_PROPERTY_FIRST = 1;
        /// <summary>
        /// The ACL range spans 12 classes.
        /// </summary>
        public const int SB_WEBDAV_ACL_PROPERTY_LAST = 12;

        // WebDAV Principal property class constant, used when creating new instances of property classes
        public const int SB_WEBDAV_PRINCIPAL_PROPERTY_FIRST = 1;
        /// <summary>
        /// The principal range spans 3 classes.
        /// </summary>
        public const int SB_WEBDAV_PRINCIPAL_PROPERTY_LAST = 3;

        // WebDAV available standard WebDAV property names.
        public static readonly string[] WebDAVStandardProperties = 
        { 
            "creationdate",
            "displayname",
            "getcontentlanguage",
            "getcontentlength",
            "getcontenttype",
            "getetag",
            "getlastmodified",
            "lockdiscovery",
            "resourcetype",
            "supportedlock"
        };
        
        // WebDAV exclusive WebDAV lock XML snippet.
        public const string SB_WEBDAV_SUPPORT_EXCLUSIVE_LOCKS_XML = 
        "<lockentry><lockscope><exclusive/></lockscope><locktype><write/></locktype></lockentry>";
        
        // WebDAV shared WebDAV lock XML snippet.
        public const string SB_WEBDAV_SUPPORT_SHARED_LOCKS_XML =
        "<lockentry><lockscope><shared/></lockscope><locktype><write/></locktype></lockentry>";


        /// <summary>
        /// Reads fixed offsets: year at 0-3, month at 4-5, day at 6-7 and, in the date-time form,
        /// hour, minute and second at 9-10, 11-12 and 13-14. The 'T' is therefore expected at index
        /// 8, and its actual position is never used for slicing. A value shaped yyyyMMddTHHmmssZ is
        /// returned as parsed, while yyyyMMddTHHmmss is treated as local time.
        /// </summary>
        public static DateTime CalDAVTimeToDateTime(string Value)
        {
            DateTime Result = SBUtils.__Global.EmptyDateTime();
            // A value under 8 characters, or one whose fields fail to parse, returns
            // SBUtils.__Global.EmptyDateTime() rather than throwing. For example, "20240115" has no
            // 'T' and yields midnight of that date.
            if (Value == null || Value.Length < 8)
                return Result;
            // All fields start at zero; m receives the index of 'T' and serves only to choose
            // which form is parsed.
            int year = 0, month = 0, day = 0, hh = 0, hm = 0, hs = 0, m;
            string syear = SBStrUtils.__Global.StringSubstring(Value, 0, 4);
            string smonth = SBStrUtils.__Global.StringSubstring(Value, 4, 2);
            string sday = SBStrUtils.__Global.StringSubstring(Value, 6, 2);
            // The year, month and day slices are taken before this test, because both branches
            // need them.
            m = SBStrUtils.__Global.StringIndexOf(Value, 'T');
            if (m < 0)
            {
                // If any of the three fields fails TryStrToInt, Result stays the empty date.
                if ((SBStrUtils.__Global.TryStrToInt(syear, out year)) && (SBStrUtils.__Global.TryStrToInt(smonth, out month))
                    && (SBStrUtils.__Global.TryStrToInt(sday, out day)))
                {
                    // A date-only value gets midnight and no local-to-UTC conversion, unlike the
                    // date-time branch below.
                    Result = SBUtils.__Global.SBEncodeDateTime(year, month, day, 0, 0, 0, 0);
                }
            }
            else
            {
                // Only lengths 15 (no zone marker) and 16 (with the trailing 'Z') are accepted;
                // any other length containing a 'T' returns the empty date.
                if ((Value == null) || (Value.Length < 15) || (Value.Length > 16))
                    return Result;
                string shh = SBStrUtils.__Global.StringSubstring(Value, 9, 2);
                string shm = SBStrUtils.__Global.StringSubstring(Value, 11, 2);
                string shs = SBStrUtils.__Global.StringSubstring(Value, 13, 2);
                
                if ((SBStrUtils.__Global.TryStrToInt(syear, out year)) 
                    && (SBStrUtils.__Global.TryStrToInt(smonth, out month)) 
                    && (SBStrUtils.__Global.TryStrToInt(sday, out day))
                    && (SBStrUtils.__Global.TryStrToInt(shh, out hh))
                    && (SBStrUtils.__Global.TryStrToInt(shm, out hm))
                    && (SBStrUtils.__Global.TryStrToInt(shs, out hs)))
                {
                    Result = SBUtils.__Global.SBEncodeDateTime(year, month, day, hh, hm, hs, 0);
                    // A trailing 'Z' marks the value as UTC, and the value is then returned exactly
                    // as parsed. Without the 'Z', the parsed time is treated as local and passed
                    // through LocalTimeToUTCTime.
                    if (Value[Value.Length - 1] != 'Z')
                        Result = SBUtils.__Global.LocalTimeToUTCTime(Result);
                }
            }
            return Result;
        }

        /// <summary>
        /// Writes DT's fields as they stand in the form yyyyMMddTHHmmssZ, with no zone conversion
        /// and a 'Z' appended in every case. The output is 16 characters long and ends in 'Z', so
        /// CalDAVTimeToDateTime reads it back without calling LocalTimeToUTCTime.
        /// </summary>
        public static string DateTimeToCalDAV(DateTime DT)
        {
            ushort year = (ushort)DT.Year;
            ushort month = (ushort)DT.Month;
            ushort day = (ushort)DT.Day;

            string syear = SBStrUtils.__Global.IntToStr(year);
            string smonth = SBStrUtils.__Global.IntToStr(month);
            string sday = SBStrUtils.__Global.IntToStr(day);

            // A year below 1000 has fewer than four digits, so the loop pads it; for example, 987
            // becomes "0987". Month and day have at most two digits, so a single pad is enough.
            while (syear.Length < 4)
                syear = "0" + syear;
            if (smonth.Length == 1)
                smonth = "0" + smonth;
            if (sday.Length == 1)
                sday = "0" + sday;
            string Result = syear + smonth + sday;
            
            // The three string variables are reused for hour, minute and second, each padded to
            // two digits in the same way.
            syear = DT.Hour.ToString();
            smonth = DT.Minute.ToString();
            sday = DT.Second.ToString();
            if (syear.Length == 1)
                syear = "0" + syear;
            if (smonth.Length == 1)
                smonth = "0" + smonth;
            if (sday.Length == 1)
                sday = "0" + sday;

            Result = Result + "T" + syear + smonth + sday + "Z";
            return Result;
        }

        /// <summary>
        /// Delegates to the XML date-time parser in SBXMLUtils; DateTimeToISOTime below is its
        /// counterpart.
        /// </summary>
        public static DateTime ISOTimeToDateTime(string s)
        {
            return SBXMLUtils.Unit.XMLStringToDateTime(s);
        }

        public static string DateTimeToISOTime(DateTime DT)
        {
            return SBXMLUtils.Unit.DateTimeToXMLString(DT);
        }

        /// <summary>
        /// An enum value other than the three handled here returns null.
        /// </summary>
        public static string DepthToStr(TSBWebDAVDepth Depth)
        {
            string Result = default(string);
            switch (Depth)
            {
                case TSBWebDAVDepth.wddZero:
                    Result = "0";
                    break;
                case TSBWebDAVDepth.wddOne:
                    Result = "1";
                    break;
                case TSBWebDAVDepth.wddInfinity:
                    Result = "Infinity";
                    break;
            }
            return Result;
        }

        /// <summary>
        /// "0" and "1" must match exactly, while "infinity" is matched after LowerCase, so the
        /// "Infinity" written by DepthToStr parses back. Anything else, such as "2" or an empty
        /// string, throws with code 0x2BA01.
        /// </summary>
        public static TSBWebDAVDepth StrToDepth(string Depth)
        {
            TSBWebDAVDepth Result;
            if (SBStrUtils.__Global.StringEquals(Depth, "0"))
                Result = TSBWebDAVDepth.wddZero;
            else if (SBStrUtils.__Global.StringEquals(Depth, "1"))
                Result = TSBWebDAVDepth.wddOne;
            else if (SBStrUtils.__Global.StringEquals(SBUtils.__Global.LowerCase(Depth), "infinity"))
                Result = TSBWebDAVDepth.wddInfinity;
            else
                throw new EElWebDAVError(SB_WEBDAV_SERVER_ERROR_INVALID_DEPTH, SInvalidDepthParameter);

            return Result;
        }
        
        /// <summary>
        /// An enum value other than the two handled here returns null.
        /// </summary>
        public static string ScopeToStr(TSBWebDAVLockScope Scope)
        {
            string Result = default(string);
            switch (Scope)
            {
                case TSBWebDAVLockScope.wlsExclusive:
                    Result = "exclusive";
                    break;
                case TSBWebDAVLockScope.wlsShared:
                    Result = "shared";
                    break;
            }
            return Result;
        }

        /// <summary>
        /// Accepts a bare word or a self-closing tag, in any letter case; for example,
        /// "&lt;Shared/&gt;" gives wlsShared. The tag forms match the inner elements of the lock
        /// XML snippets above. Any other input throws with SB_WEBDAV_SERVER_ERROR_INVALID_SCOPE,
        /// which is 0x2BA02.
        /// </summary>
        public static TSBWebDAVLockScope StrToScope(string Scope)
        {
            TSBWebDAVLockScope Result;
            if ((SBStrUtils.__Global.StringEquals(SBUtils.__Global.LowerCase(Scope), "exclusive")) 
                || (SBStrUtils.__Global.StringEquals(SBUtils.__Global.LowerCase(Scope), "<exclusive/>")))
                Result = TSBWebDAVLockScope.wlsExclusive;
            else if ((SBStrUtils.__Global.StringEquals(SBUtils.__Global.LowerCase(Scope), "shared")) 
                || (SBStrUtils.__Global.StringEquals(SBUtils.__Global.LowerCase(Scope), "<shared/>")))
                Result = TSBWebDAVLockScope.wlsShared;
            else
                throw new EElWebDAVError(SB_WEBDAV_SERVER_ERROR_INVALID_SCOPE, SInvalidScopeParameter);

            return Result;
        }

        /// <summary>
        /// EndIndex is inclusive, unlike the length argument of String.Substring; for example,
        /// ("abcdef", 1, 3) gives "bcd". If EndIndex is less than StartIndex the result is "", and
        /// an index outside S makes S[i] throw IndexOutOfRangeException.
        /// </summary>
        public static string Substring(string S, int StartIndex, int EndIndex)
        {
            int i;
            string Result = "";
            int stop = EndIndex;
            for (i = StartIndex; i <= stop; i++)
                Result = Result + S[i];
            return Result;
        }

        /// <summary>
        /// A null or empty URL counts as the root "/". If exactly one side ends in a slash and the
        /// other side is not the root, the other side gets a slash too, so "/a/" equals "/a". Only
        /// one of the two branches can run.
        /// </summary>
        public static bool URLComparePaths(string URL1, string URL2)
        {
            if (URL1 == null || URL1.Length == 0)
                URL1 = "/";
            if (URL2 == null || URL2.Length == 0)
                URL2 = "/";
                
            if ((CollectionURL(URL1)) && (URL2 != "/") && (!CollectionURL(URL2)))
                URL2 = URL2 + "/";
            else if ((CollectionURL(URL2)) && (URL1 != "/") && (!CollectionURL(URL1)))
                URL1 = URL1 + "/";

            // String == compares ordinally, so letter case and percent-encoding must match
            // exactly.
            return URL1 == URL2;
        }

        /// <summary>
        /// Both sides get a trailing slash before the prefix test, so the test works on whole path
        /// segments. For example, "/a/b" is a child of "/a" because "/a/b/" starts with "/a/", but
        /// "/ab" is not, because "/ab/" does not start with "/a/". A URL also counts as its own
        /// child.
        /// </summary>
        public static bool URLChild(string URL, string SubURL)
        {
            if (URL == null || URL.Length == 0)
                URL = "/";
            else
                URL = URLAddPostfixSlash(URL);
            if (SubURL == null || SubURL.Length == 0)
                SubURL = "/";
            else
                SubURL = URLAddPostfixSlash(SubURL);

            if ((CollectionURL(URL)) && (SubURL != "/") && (!CollectionURL(SubURL)))
                SubURL = SubURL + "/";

            // Index 0 means URL is a prefix of SubURL.
            return SBStrUtils.__Global.StringIndexOf(SubURL, URL) == 0;
        }

        /// <summary>
        /// Removes one trailing slash, then cuts everything after the last '/' but keeps that
        /// slash: "/a/b/" becomes "/a/b" and then "/a/", and "/a" becomes "/". A string with no '/'
        /// gives "". The string must not be empty, because s[n] with n = -1 throws.
        /// </summary>
        public static string URLExtractParent(string s)
        {
            int n = s.Length - 1;
            if (s[n] == '/')
                s = SBStrUtils.__Global.StringRemove(s, n, 1);
            int p = s.LastIndexOf('/') + 1;
            s = s.Remove((p), (s.Length - p));
            return s;
        }

        /// <summary>
        /// Returns the text after the last '.', for example "txt" from "/a/file.txt". With no dot,
        /// LastIndexOf returns -1, so Substring(0) returns the whole input unchanged.
        /// </summary>
        public static string URLExtractExtension(string s)
        {
            if (s == null || s.Length == 0) 
                return  "";
            return s.Substring(s.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// One trailing slash is removed first, so a collection yields its own name: "/a/b/" gives
        /// "b". The root "/" gives "".
        /// </summary>
        public static string URLExtractResourceName(string s)
        {
            int n;
            if (s == null || s.Length == 0)
                return "";
            if (s[s.Length - 1] == '/')
            {
                n = s.Length - 1;
                s = SBStrUtils.__Global.StringRemove(s, n, 1);
            }
            return s.Substring(s.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// This is the collection rule used throughout the file: a URL is a collection only if it
        /// ends in '/'; null and empty are not collections.
        /// </summary>
        public static bool CollectionURL(string URL)
        {
            return (URL != null) && (URL.Length > 0) && (URL[URL.Length - 1] == '/');
        }

        /// <summary>
        /// Input that already starts with '/' is taken as a path and returned without parsing, so
        /// any query or fragment in it stays. Any other input goes through ParseURL, and only the
        /// Path part is returned.
        /// </summary>
        public static string URLExtractPath(string URL)
        {
            string Protocol = null;
            string Username = null;
            string Password = null;
            string Host = null;
            string Query = null;
            string Fragment = null;
            string Path = null;
            ushort Port = 0;

            if ((URL != null) && (URL.Length > 0) && (URL[0] == '/'))
                return URL;

            SBStrUtils.__Global.ParseURL(URL, true, ref Protocol, ref Username, ref Password, ref Host, ref Port, ref Path, ref Fragment, ref Query);

            return Path;
        }

        /// <summary>
        /// Moves a URL from under SrcURL to the same relative place under DestURL. For example,
        /// with SrcURL "/a/", DestURL "/b/" and URL "/a/x/y", Len is 2, the remainder is "/x/y",
        /// DestURL is trimmed to "/b", and the result is "/b/x/y". A URL that does not start with
        /// SrcURL throws a plain Exception carrying SInternalError.
        /// </summary>
        public static string URLCalculateDestPath(string SrcURL, string DestURL, string URL)
        {
            int Len;
            if (SBStrUtils.__Global.StringIndexOf(URL, SrcURL) != 0)
                throw new Exception(SInternalError);
            // For a collection source, its trailing slash stays at the front of the remainder, so
            // that slash joins the trimmed DestURL.
            if (CollectionURL(SrcURL))
                Len = SrcURL.Length - 1;
            else
                Len = SrcURL.Length;
            URL = SBStrUtils.__Global.StringRemove(URL, 0, Len);
            if (CollectionURL(DestURL))
                DestURL = SBStrUtils.__Global.StringRemove(DestURL, (DestURL.Length - 1), 1);
            return DestURL + URL;
        }

        /// <summary>
        /// Null, empty and "/" are returned unchanged; any other string gets a leading '/' unless
        /// it already has one.
        /// </summary>
        public static string URLAddPrefixSlash(string URL)
        {
            if ((URL != null) && (URL.Length > 0) && (URL != "/") && (URL[0] != '/'))
                return "/" + URL;
            else
                return URL;
        }

        /// <summary>
        /// Null, empty and "/" are returned unchanged, so the root never becomes "//".
        /// </summary>
        public static string URLAddPostfixSlash(string URL)
        {
            if ((URL != null) && (URL.Length > 0) && (URL != "/") && (URL[URL.Length - 1] != '/'))
                return URL + "/";
            else
                return URL;
        }

        /// <summary>
        /// Removes only one trailing slash ("a//" becomes "a/") and leaves the root "/" as it is.
        /// </summary>
        public static string URLRemoveSlash(string URL)
        {
            if ((URL != null) && (URL.Length > 0) && (URL != "/") && (URL[URL.Length - 1] == '/'))
            {
                int n = URL.Length - 1;
                return SBStrUtils.__Global.StringRemove(URL, n, 1);
            }
            else
                return URL;
        }

        /// <summary>
        /// Turns each backslash into a forward slash; a null URL throws because Replace is called
        /// on it.
        /// </summary>
        public static string URLFixSlashes(string URL)
        {
            return URL.Replace('\\', '/');
        }

        /// <summary>
        /// The same as calling the overload below with AllowHashSign false, so any fragment of a
        /// full URL is dropped.
        /// </summary>
        public static string URLEncodeEx(string Data)
        {
            return URLEncodeEx(Data, false);
        }

        /// <summary>
        /// An empty value or a path starting with '/' is encoded whole. A full URL is split by
        /// ParseURL, only its path is encoded, and ComposeURL rebuilds the URL with empty strings
        /// in its last two arguments, so the parsed query is not carried over. With AllowHashSign,
        /// the fragment is joined to the path before encoding, and URLEncodeEx_ then writes its '#'
        /// as %23.
        /// </summary>
        public static string URLEncodeEx(string Data, bool AllowHashSign)
        {
            string Protocol = null;
            string Username = null;
            string Password = null;
            string Host = null;
            string Query = null;
            string Fragment = null;
            string Path = null;
            ushort Port = 0;

            string Result;
            if ((Data != null) && (Data.Length > 0) && (Data[0] != '/'))
            {
                SBStrUtils.__Global.ParseURL(Data, true, ref Protocol, ref Username, ref Password, ref Host, ref Port, ref Path, ref Fragment, ref Query);
                if (AllowHashSign && Fragment != null && Fragment.Length > 0)
                    Result = SBStrUtils.__Global.ComposeURL(Protocol, Username, Password, Host, Port, URLEncodeEx_(Path + "#" + Fragment), "", "");
                else
                    Result = SBStrUtils.__Global.ComposeURL(Protocol, Username, Password, Host, Port, URLEncodeEx_(Path), "", "");
            }
            else Result = URLEncodeEx_(Data);

            return Result;
        }

        public static string URLConcat(string URL, string Path)
        {
            if (!SBStrUtils.__Global.StringEndsWith(URL, "/"))
                URL = URL + "/";
            if (SBStrUtils.__Global.StringStartsWith(Path, "/"))
                Path = SBStrUtils.__Global.StringSubstring(Path, 1);

            return URL + Path;
        }

        /// <summary>
        /// A plain substring test, so "HTTP/1.1 200 OK" passes, while other success lines such as
        /// "207 Multi-Status" do not.
        /// </summary>
        public static bool CheckStatusCode(string S)
        {
            return SBStrUtils.__Global.StringIndexOf(S, "200 OK") >= 0;
        }

        /// <summary>
        /// Walks the direct children and returns the first one whose DOM node type is element (1),
        /// skipping text and comment nodes. Later element siblings are not examined, and null is
        /// returned when there is no element child. Elem itself must not be null.
        /// </summary>
        public static SBXMLCore.TElXMLDOMElement SingleChildElement(SBXMLCore.TElXMLDOMNode Elem)
        {
            SBXMLCore.TElXMLDOMNode i;
            SBXMLCore.TElXMLDOMElement Result = null;
            for (i = Elem.FirstChild; (!ReferenceEquals(i, null)); i = i.NextSibling)
            {
                if (i.NodeType == 1)
                {
                    Result = i as SBXMLCore.TElXMLDOMElement;
                    return Result;
                }
            }
            return Result;
        }

        public static DateTime MaxDateTime()
        {
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Fills Len random bytes and maps each byte to one hex digit by taking it modulo 16, so
        /// the result has exactly Len characters; for example, byte 171 gives 171 % 16 = 11, which
        /// is 'B'. A Len of 0 gives "".
        /// </summary>
        public static string GenerateRandomStr(int Len)
        {
            byte[] b = null;
            int i;
            string Result = SBStrUtils.__Global.EmptyString;
            SBUtils.__Global.SetLength(ref b, Len);
            try
            {
                SBRandom.__Global.SBRndGenerate(ref b, Len);
                int stop = Len - 1;
                for (i = 0; i <= stop; i++)
                    Result = Result + "0123456789ABCDEF"[(b[i] % 16) + 0];
            }
            finally
            {
                // The byte buffer is released in finally, so it is freed even if SBRndGenerate
                // throws.
                SBUtils.__Global.ReleaseArray(ref b);
            }
            return Result;
        }

        /// <summary>
        /// The namespace must equal "DAV:" or the CalDAV namespace constant, and each result is a
        /// single privilege flag, never a combination. An unknown name or namespace throws
        /// EElWebDAVError with only the SInternalError message and no WebDAV code.
        /// </summary>
        public static Int16 StrToPrivilege(string NS, string Name)
        {
            Int16 Result;
            if (SBStrUtils.__Global.StringEquals(NS, SB_WEBDAV_DEFAULT_PROPERTY_NAMESPACE))
            {
                if (SBStrUtils.__Global.StringEquals(Name, "write-properties"))
                    Result = wdpcWriteProps;
                else if (SBStrUtils.__Global.StringEquals(Name, "write-content"))
                    Result = wdpcWriteContent;
                else if (SBStrUtils.__Global.StringEquals(Name, "write-acl"))
                    Result = wdpcWriteACL;
                else if (SBStrUtils.__Global.StringEquals(Name, "bind"))
                    Result = wdpcBind;
                else if (SBStrUtils.__Global.StringEquals(Name, "unbind"))
                    Result = wdpcUnbind;
                else if (SBStrUtils.__Global.StringEquals(Name, "read-acl"))
                    Result = wdpcReadACL;
                else if (SBStrUtils.__Global.StringEquals(Name, "read-current-user-privilege-set"))
                    Result = wdpcReadCurrUserPrivilegeSet;
                else if (SBStrUtils.__Global.StringEquals(Name, "unlock"))
                    Result = wdpcUnlock;
                else if (SBStrUtils.__Global.StringEquals(Name, "read"))
                    Result = wdpcRead;
                else if (SBStrUtils.__Global.StringEquals(Name, "write"))
                    Result = wdpcWrite;
                else if (SBStrUtils.__Global.StringEquals(Name, "all"))
                    Result = wdpcAll;
                else
                    throw new EElWebDAVError(SInternalError);
            }
            else if (SBStrUtils.__Global.StringEquals(NS, SB_CALDAV_DEFAULT_PROPERTY_NAMESPACE))
            {
                if (SBStrUtils.__Global.StringEquals(Name, "read-free-busy"))
                    Result = wdpcCalReadFreeBusy;
                else
                    throw new EElWebDAVError(SInternalError);
            }
            else
                throw new EElWebDAVError(SInternalError);

            return Result;
            
        }

        /// <summary>
        /// Expects a single flag, not a mask: a combined value such as 0x0003 matches no branch and
        /// throws. The names returned are the local names that StrToPrivilege accepts under "DAV:".
        /// </summary>
        public static string PrivilegeToStr(Int16 Privilege)
        {
            string Result;
            if (Privilege == wdpcWriteProps)
                Result = "write-properties";
            else if (Privilege == wdpcWriteContent)
                Result = "write-content";
            else if (Privilege == wdpcWriteACL)
                Result = "write-acl";
            else if (Privilege == wdpcBind)
                Result = "bind";
            else if (Privilege == wdpcUnbind)
                Result = "unbind";
            else if (Privilege == wdpcReadACL)
                Result = "read-acl";
            else if (Privilege == wdpcReadCurrUserPrivilegeSet)
                Result = "read-current-user-privilege-set";
            else if (Privilege == wdpcUnlock)
                Result = "unlock";
            else if (Privilege == wdpcRead)
                Result = "read";
            else if (Privilege == wdpcWrite)
                Result = "write";
            else if (Privilege == wdpcAll)
                Result = "all";
            else
                throw new EElWebDAVError(SInternalError);

            return Result;
        }

        /// <summary>
        /// Splits a mask into single flags in a fixed order, grouped by three switches. IncludeAll
        /// covers read, write and unlock; IncludeRead covers read-acl and
        /// read-current-user-privilege-set; IncludeWrite covers write-properties, write-content,
        /// write-acl, bind and unbind. For example, mask 0x0021 with all three switches true gives
        /// [wdpcRead, wdpcWriteACL].
        /// </summary>
        public static Int16[] PrivilegesArray(Int16 Privileges, bool IncludeAll, bool IncludeRead, bool IncludeWrite)
        {
            int Index;
            Int16[] Result = default(Int16[]);
            // The scratch length of 10 equals the most flags the three groups can add (3 + 2 + 5),
            // so Index cannot run past the array.
            SBUtils.__Global.SetLength(ref Result, SB_WEBDAV_PROPERTY_LAST);

            Index = 0;
            if (IncludeAll)
            {
                if ((Privileges & wdpcRead) == wdpcRead)
                {
                    Result[Index] = wdpcRead;
                    Index = Index + 1;
                }
                if ((Privileges & wdpcWrite) == wdpcWrite)
                {
                    Result[Index] = wdpcWrite;
                    Index = Index + 1;
                }
                if ((Privileges & wdpcUnlock) == wdpcUnlock)
                {
                    Result[Index] = wdpcUnlock;
                    Index = Index + 1;
                }
    
            }
            if (IncludeRead)
            {
                if ((Privileges & wdpcReadACL) == wdpcReadACL)
                {
                    Result[Index] = wdpcReadACL;
                    Index = Index + 1;
                }
                if ((Privileges & wdpcReadCurrUserPrivilegeSet) == wdpcReadCurrUserPrivilegeSet)
                {
                    Result[Index] = wdpcReadCurrUserPrivilegeSet;
                    Index = Index + 1;
                }
            }
            if (IncludeWrite)
            {
                if ((Privileges & wdpcWriteProps) == wdpcWriteProps)
                {
                    Result[Index] = wdpcWriteProps;
                    Index = Index + 1;
                }
                if ((Privileges & wdpcWriteContent) == wdpcWriteContent)
                {
                    Result[Index] = wdpcWriteContent;
                    Index = Index + 1;
                }
                if ((Privileges & wdpcWriteACL) == wdpcWriteACL)
                {
                    Result[Index] = wdpcWriteACL;
                    Index = Index + 1;
                }
                if ((Privileges & wdpcBind) == wdpcBind)
                {
                    Result[Index] = wdpcBind;
                    Index = Index + 1;
                }
                if ((Privileges & wdpcUnbind) == wdpcUnbind)
                {
                    Result[Index] = wdpcUnbind;
                    Index = Index + 1;
                }
            }
            // Trims the array to the number of flags found; a mask with none of the checked bits
            // gives an empty array.
            SBUtils.__Global.SetLength(ref Result, Index);
            return Result;
        }

        /// <summary>
        /// Builds an RFC 822 date string and replaces the "+0000" offset with "GMT", the form used
        /// in HTTP date headers; for example, "... 10:30:00 +0000" becomes "... 10:30:00 GMT". DT
        /// is passed on without conversion.
        /// </summary>
        public static string Win32DateTimeToStr(DateTime DT)
        {
            string s = SBUtils.__Global.UniversalDateTimeToRFC822DateTimeString(DT);
            s = SBStrUtils.__Global.StringReplace(s, "+0000", "GMT");
            return s;
        }

        /// <summary>
        /// Works on UTF-8 bytes and keeps ASCII letters, digits, '-', '.', '_', '~' and '/'; every
        /// other byte becomes %XX in uppercase hex. For example, "a b/ü" becomes "a%20b/%C3%BC",
        /// because the space is byte 0x20 and ü is the two bytes C3 BC. Because '/' is kept, a
        /// whole path can be encoded in one call.
        /// </summary>
        internal static string URLEncodeEx_(string Data)
        {
            byte[] Bytes = default(byte[]);
            int Index;
            byte Sym;
            string Result = "";
            try
            {
                Bytes = SBStrUtils.__Global.StrToUTF8(Data);
                if (Bytes != null)
                {
                    for (Index = 0; Index < Bytes.Length; Index++)
                    {
                        Sym = Bytes[Index];
                        if ((((Sym >= 97 && Sym <= 122) || (Sym >= 65 && Sym <= 90) || (Sym >= 48 && Sym <= 57) || Sym == 45)
                            || (Sym == 46)) 
                            || ((Sym == 95) || (Sym == 126)) || (Sym == 47))
                            Result = Result + System.Convert.ToChar(Sym);
                        else
                            Result = Result + "%" + SBUtils.__Global.IntToHex(Sym, 2).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            finally 
            {
                // The UTF-8 buffer is released in finally, so it is freed on every path out of the
                // loop.
                SBUtils.__Global.ReleaseArray(ref Bytes);
            }
            return Result;
        }
    }

    /// <summary>
    /// Adds no members, so every constant and helper above can also be reached through the name
    /// Unit.
    /// </summary>
    public class Unit : __Global
    {
    }
    /// <summary>
    /// Every constructor passes its arguments unchanged to the ESecureBlackboxError constructor
    /// with the same shape, and the class adds no state of its own. The overloads that take a
    /// format and parameters match the %d and %s placeholders in the message constants above.
    /// </summary>
    public class EElWebDAVError : SBUtils.ESecureBlackboxError
    {
        
        public EElWebDAVError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
            :base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElWebDAVError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
            :base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElWebDAVError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
            :base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElWebDAVError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
            :base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElWebDAVError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
            :base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElWebDAVError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            :base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }

        public EElWebDAVError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
            :base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElWebDAVError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
            :base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElWebDAVError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
            :base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElWebDAVError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
            :base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElWebDAVError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
            :base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElWebDAVError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
            :base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElWebDAVError(int AErrorCode, string AMessageFormat, int Param1)
            :base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElWebDAVError(int AErrorCode, string AMessageFormat, string Param1)
            :base(AErrorCode, AMessageFormat, Param1)
        {
        }

        /// <summary>
        /// The flag is passed through as it stands, and the base class decides what it does.
        /// </summary>
        public EElWebDAVError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
            :base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }

        public EElWebDAVError(int AErrorCode, string AMessage, Exception InnerException)
            :base(AErrorCode, AMessage, InnerException)
        {
        }

        public EElWebDAVError(int AErrorCode, int ASupplErrorCode, string AMessage)
            :base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }

        /// <summary>
        /// StrToDepth and StrToScope use this form, pairing a server error code with its message.
        /// </summary>
        public EElWebDAVError(int AErrorCode, string AMessage)
            :base(AErrorCode, AMessage)
        {
        }

        /// <summary>
        /// StrToPrivilege and PrivilegeToStr use this form, which takes a message and no error
        /// code.
        /// </summary>
        public EElWebDAVError(string AMessage)
            :base(AMessage)
        {
        }

    }
}
