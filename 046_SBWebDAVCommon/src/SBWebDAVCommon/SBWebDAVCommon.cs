/*
 * Holds the shared WebDAV model types: two exception subclasses that separate client-side from
 * server-side failures, a property record and its list, a map that gives XML namespaces letter
 * prefixes, a lock record, and an abstract base for filter trees. TElWebDAVLock is the central
 * type. It is built from explicit values or parsed from an activelock XML fragment. It tracks its
 * own expiry against the current UTC time and writes itself back as activelock XML or as If-header
 * and header-value strings. Each class releases the members it owns in a Destroy override of
 * TSBDisposableBase. Filters form a parent-linked tree whose names build a slash-separated path.
 */
namespace SBWebDAVCommon
{
    /// <summary>
    /// Adds no behaviour of its own. Each constructor passes its arguments unchanged to the
    /// matching EElWebDAVError constructor, so callers can catch client-side failures separately
    /// while keeping the same codes and message formatting.
    /// </summary>
    public class EElWebDAVClientError : SBWebDAVCommon.EElWebDAVError
    {
        public EElWebDAVClientError(int AErrorCode, string AMessage)
            :
                base(AErrorCode, AMessage)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, int ASupplErrorCode, string AMessage)
            :
                base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
            :
                base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessage, System.Exception InnerException)
            :
                base(AErrorCode, AMessage, InnerException)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
            :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
            :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessageFormat, string Param1)
            :
                base(AErrorCode, AMessageFormat, Param1)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessageFormat, int Param1)
            :
                base(AErrorCode, AMessageFormat, Param1)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
            :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
            :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
            :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }
    
        public EElWebDAVClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }
    
        public EElWebDAVClientError(string AMessage)
            :
                base(AMessage)
        {
        }
    }

    /// <summary>
    /// Mirrors EElWebDAVClientError overload for overload and forwards everything to
    /// EElWebDAVError. Only the type differs, which lets handlers tell server-side failures apart.
    /// </summary>
    public class EElWebDAVServerError : SBWebDAVCommon.EElWebDAVError
    {
        public EElWebDAVServerError(int AErrorCode, string AMessage)
            :
                base(AErrorCode, AMessage)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, int ASupplErrorCode, string AMessage)
            :
                base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
            :
                base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessage, System.Exception InnerException)
            :
                base(AErrorCode, AMessage, InnerException)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
            :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
            :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessageFormat, string Param1)
            :
                base(AErrorCode, AMessageFormat, Param1)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessageFormat, int Param1)
            :
                base(AErrorCode, AMessageFormat, Param1)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
            :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
            :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
            :
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }
    
        public EElWebDAVServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            :
                base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }
    
        public EElWebDAVServerError(string AMessage)
            :
                base(AMessage)
        {
        }
    }
    
    /// <summary>
    /// Describes one WebDAV property as a namespace plus a name, with its text value, a status
    /// string, a list of hrefs and a description. Inited is a flag stored for callers and is not
    /// read anywhere in this type.
    /// </summary>
    public class TElWebDAVPropertyInfo : SBUtils.TSBDisposableBase
    {
        protected internal bool FInited;
    
        protected internal string FNS;
    
        protected internal string FName;
    
        protected internal string FValue;
    
        protected internal string FStatus;
    
        /// <summary>
        /// Owned by the instance: it is created in the constructor and freed in Destroy, so callers
        /// must not free the list returned by Hrefs.
        /// </summary>
        protected internal SBStringList.TElStringList FHrefs;
    
        protected internal string FDescription;
    
        /// <summary>
        /// Value defaults to an empty string. Inited starts false, and Status and Description start
        /// from EmptyString.
        /// </summary>
        public TElWebDAVPropertyInfo(string NS, string Name, string Value = "")
        {
            FInited = false;
            FNS = NS;
            FName = Name;
            FValue = Value;
            FStatus = SBStrUtils.__Global.EmptyString;
            FHrefs = new SBStringList.TElStringList();
            FDescription = SBStrUtils.__Global.EmptyString;
        }
    
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FNS);
            SBUtils.__Global.ReleaseString(ref FName);
            SBUtils.__Global.ReleaseString(ref FValue);
            SBUtils.__Global.ReleaseString(ref FStatus);
            SBUtils.__Global.ReleaseString(ref FDescription);
            // FreeAndNil takes an object reference, so the field goes through a temporary and is
            // written back, leaving FHrefs null after destruction.
            object TempHrefs = FHrefs;
            SBUtils.__Global.FreeAndNil(ref TempHrefs);
            FHrefs = (SBStringList.TElStringList)TempHrefs;
            base.Destroy();
        }
    
        /// <summary>
        /// Copies NS, Name, Value, Status and the href entries into a new record. Description and
        /// Inited are not copied, so the clone keeps its constructor defaults for them. The caller
        /// owns the returned object.
        /// </summary>
        public SBWebDAVCommon.TElWebDAVPropertyInfo Clone()
        {
            SBWebDAVCommon.TElWebDAVPropertyInfo result = this;
            SBWebDAVCommon.TElWebDAVPropertyInfo CloneInfo = new SBWebDAVCommon.TElWebDAVPropertyInfo(result.NS, result.Name, result.Value);
            CloneInfo.FStatus = FStatus;
            // The clone keeps the list made by its own constructor and receives the entries
            // through Assign, so the two records never share one list object.
            CloneInfo.FHrefs.Assign(FHrefs);
            return CloneInfo;
        }
    
        public bool Inited
        {
            get
            {
                return FInited;
            }
    
            set
            {
                FInited = value;
            }
        }
    
        public string NS
        {
            get
            {
                return FNS;
            }
    
            set
            {
                FNS = value;
            }
        }
    
        public string Name
        {
            get
            {
                return FName;
            }
    
            set
            {
                FName = value;
            }
        }
    
        public string Value
        {
            get
            {
                return FValue;
            }
    
            set
            {
                FValue = value;
            }
        }
    
        public string Status
        {
            get
            {
                return FStatus;
            }
    
            set
            {
                FStatus = value;
            }
        }
    
        public SBStringList.TElStringList Hrefs
        {
            get
            {
                return FHrefs;
            }
        }
    
        public string Description
        {
            get
            {
                return FDescription;
            }

            set
            {
                FDescription = value;
            }
        }
    }

    /// <summary>
    /// Keeps property records in insertion order in an untyped ArrayList, with lookup by index or
    /// by namespace and name.
    /// </summary>
    public class TElWebDAVPropertyInfoList : SBUtils.TSBDisposableBase
    {
        protected internal System.Collections.ArrayList FList;
    
        protected internal int GetCount()
        {
            return FList.Count;
        }
    
        protected internal SBWebDAVCommon.TElWebDAVPropertyInfo GetItem(int index)
        {
            return FList[index] as SBWebDAVCommon.TElWebDAVPropertyInfo;
        }
    
        public TElWebDAVPropertyInfoList()
        {
            FList = new System.Collections.ArrayList();
        }
    
        /// <summary>
        /// Frees every record still held before freeing the list itself, so the list owns its items
        /// at destruction. Clear and Remove only drop references and leave the dropped records to
        /// the caller.
        /// </summary>
        public override void Destroy()
        {
            int i;
            int stop1 = FList.Count - 1;
            i = 0;
            // The loop is skipped when the list is empty (stop1 is -1). Otherwise it runs i from 0
            // to Count-1 and stops when i reaches stop1 + 1.
            if (i <= stop1)
            {
                int stop2 = stop1 + 1;
                do
                {
                    (FList[i] as SBWebDAVCommon.TElWebDAVPropertyInfo).Free();
                    ++i;
                }
                while (!(i == stop2));
            }
            object TempFList = FList;
            SBUtils.__Global.FreeAndNil(ref TempFList);
            FList = (System.Collections.ArrayList)TempFList;
            base.Destroy();
        }
    
        public void Clear()
        {
            FList.Clear();
        }
    
        public void Add(SBWebDAVCommon.TElWebDAVPropertyInfo PropInfo)
        {
            FList.Add(PropInfo);
        }
    
        public void Remove(SBWebDAVCommon.TElWebDAVPropertyInfo PropInfo)
        {
            FList.Remove(PropInfo);
        }
    
        /// <summary>
        /// Linear scan that returns the first record whose NS and Name both match by ordinal,
        /// case-sensitive string equality, or null when none match. Example: with records (DAV:,
        /// getetag) and (DAV:, displayname), Find("DAV:", "displayname") returns the second.
        /// </summary>
        public SBWebDAVCommon.TElWebDAVPropertyInfo Find(string NS, string Name)
        {
            SBWebDAVCommon.TElWebDAVPropertyInfoList result = this;
            int i;
            SBWebDAVCommon.TElWebDAVPropertyInfo ret;
            ret = null;
            int stop1 = result.Count - 1;
            i = 0;
            if (i <= stop1)
            {
                int stop2 = stop1 + 1;
                do
                {
                    if (result[i].NS == NS && result[i].Name == Name)
                    {
                        ret = result[i];
                        return ret;
                    }
                    ++i;
                }
                while (!(i == stop2));
            }
            return ret;
        }
    
        public int Count
        {
            get
            {
                SBWebDAVCommon.TElWebDAVPropertyInfoList result = this;
                return result.GetCount();
            }
        }
    
        /// <summary>
        /// The index is not range-checked here, so an out-of-range index fails inside ArrayList.
        /// </summary>
        public SBWebDAVCommon.TElWebDAVPropertyInfo this[int index]
        {
            get
            {
                SBWebDAVCommon.TElWebDAVPropertyInfoList result = this;
                return result.GetItem(index);
            }
        }
    }
    
    /// <summary>
    /// Assigns short letter prefixes to XML namespace URIs. The namespaces live in a sorted string
    /// list, and each prefix comes from the namespace's position in that order. Adding or removing
    /// a namespace can therefore change the prefixes of those that sort after it, so prefixes
    /// should be read once the set is final.
    /// </summary>
    public class TElWebDAVNamespacePrefixMap : SBUtils.TSBDisposableBase
    {
        protected internal SBStringList.TElStringList FList;
    
        /// <summary>
        /// With WithDAV the map is seeded with DAV: and the CardDAV namespace. When nothing else is
        /// added, DAV: sorts first and gets prefix A, and the CardDAV namespace gets B.
        /// </summary>
        public TElWebDAVNamespacePrefixMap(bool WithDAV)
        {
            SBWebDAVCommon.TElWebDAVNamespacePrefixMap result = this;
            FList = new SBStringList.TElStringList();
            // GetPrefix depends on each namespace's position in this ordering, so the list is
            // sorted before anything is added.
            FList.Sorted = true;
            if (WithDAV)
            {
                result.AddNS("DAV:");
                result.AddNS("urn:ietf:params:xml:ns:carddav");
            }
        }
    
        public override void Destroy()
        {
            object TempFList = FList;
            SBUtils.__Global.FreeAndNil(ref TempFList);
            FList = (SBStringList.TElStringList)TempFList;
            base.Destroy();
        }
    
        public void Clear()
        {
            FList.Clear();
        }
    
        /// <summary>
        /// Adds NS only when Find does not locate it, so duplicates are ignored. The position
        /// written to i is not used here.
        /// </summary>
        public void AddNS(string NS)
        {
            int i = 0;
            if (!FList.Find(NS, ref i))
            {
                FList.Add(NS);
            }
        }
    
        /// <summary>
        /// Removes the namespace at the position Find reports. An unknown namespace is ignored.
        /// </summary>
        public void RemoveNS(string NS)
        {
            int i = 0;
            if (FList.Find(NS, ref i))
            {
                FList.RemoveAt(i);
            }
        }
    
        /// <summary>
        /// Turns the namespace's index in the sorted list into letters. Indexes 0 to 25 give one
        /// letter, A to Z. Larger indexes give two letters, taken from index div 26 and index mod
        /// 26. Example: index 2 gives C, and index 27 gives 27/26 = 1 and 27%26 = 1, so BB. An
        /// unregistered namespace yields an empty string.
        /// </summary>
        public string GetPrefix(string NS)
        {
            int i = 0;
            string s = "";
            if (FList.Find(NS, ref i))
            {
                if (i >= 0 && i <= 25)
                {
                    s += new string("ABCDEFGHIJKLMNOPQRSTUVWXYZ"[i + 0], 1);
                }
                else if (i >= 26 && i <= 676)
                {
                    s = s + new string("ABCDEFGHIJKLMNOPQRSTUVWXYZ"[(i + 0) / 26], 1) + new string("ABCDEFGHIJKLMNOPQRSTUVWXYZ"[(i + 0) % 26], 1);
                }
                else
                {
                    // Indexes beyond the two-letter range are refused with a plain
                    // System.Exception.
                    throw new System.Exception("TElWebDAVNamespacePrefixMap supports only 2-character prefixes");
                }
            }
            return s;
        }
    }
    
    /// <summary>
    /// Represents one WebDAV write lock on a URL, with owner, token, scope, depth and a timeout in
    /// seconds. Expiry is kept as an absolute UTC unlock time, computed as now plus the timeout.
    /// The Unlocked state becomes true either through Unlock or once that time is reached.
    /// </summary>
    public class TElWebDAVLock : SBUtils.TSBDisposableBase
    {
        protected internal string FURL;
    
        protected internal string FOwner;
    
        protected internal string FToken;
    
        protected internal SBWebDAVCommon.TSBWebDAVLockScope FScope;
    
        protected internal SBWebDAVCommon.TSBWebDAVDepth FDepth;
    
        /// <summary>
        /// Timeout in seconds as given at construction. Refresh changes FUnlockTime but leaves this
        /// value as it is.
        /// </summary>
        protected internal long FTimeout;
    
        protected internal System.DateTime FUnlockTime;
    
        protected internal bool FUnlocked;
    
        /// <summary>
        /// Busy flag managed by BeginUse and EndUse. Clone carries it over.
        /// </summary>
        protected internal bool FInUse;
    
        /// <summary>
        /// Wraps the token for an If header. Example: token abc gives (&lt;abc&gt;), while a token
        /// already written as &lt;abc&gt; only gets the parentheses, giving (&lt;abc&gt;).
        /// </summary>
        protected internal string GetIfHeader()
        {
            string result;
            if (!SBStrUtils.__Global.StringStartsWith(FToken, "<"))
            {
                result = "(<" + FToken + ">)";
            }
            else
            {
                result = "(" + FToken + ")";
            }
            return result;
        }
    
        /// <summary>
        /// Returns the token in angle brackets, adding them only when the token does not already
        /// start with &lt;. Example: abc becomes &lt;abc&gt;, and &lt;abc&gt; stays as it is.
        /// </summary>
        protected internal string GetHeaderValue()
        {
            string result;
            if (!SBStrUtils.__Global.StringStartsWith(FToken, "<"))
            {
                result = "<" + FToken + ">";
            }
            else
            {
                result = FToken;
            }
            return result;
        }
    
        /// <summary>
        /// Seconds left until FUnlockTime, computed from whole Unix-second timestamps and clamped
        /// to zero once the time has passed. Example: unlock time 1000 and now 940 give 60, and now
        /// 1005 gives 0.
        /// </summary>
        protected internal long GetTTL()
        {
            long ttl;
            ttl = SBUtils.__Global.DateTimeToUnixTime(FUnlockTime) - SBUtils.__Global.DateTimeToUnixTime(SBUtils.__Global.UTCNow());
            if (ttl < 0L)
            {
                ttl = 0L;
            }
            return ttl;
        }
    
        /// <summary>
        /// Has a side effect. Once the unlock time is at or before now, FUnlocked is set, and it
        /// stays true even if Refresh later moves the unlock time forward.
        /// </summary>
        protected internal bool GetUnlocked()
        {
            if (SBUtils.__Global.DateTimeToUnixTime(FUnlockTime) - SBUtils.__Global.DateTimeToUnixTime(SBUtils.__Global.UTCNow()) <= 0L)
            {
                FUnlocked = true;
            }
            return FUnlocked;
        }
    
        /// <summary>
        /// Only depth zero or infinity is accepted, and any other depth throws before fields are
        /// set. The unlock time starts at now plus Timeout seconds, so a lock rebuilt from saved
        /// data starts a full timeout again.
        /// </summary>
        public TElWebDAVLock(string URL, string Owner, SBWebDAVCommon.TSBWebDAVLockScope Scope, SBWebDAVCommon.TSBWebDAVDepth Depth, long Timeout, string Token)
        {
            if (Depth != SBWebDAVCommon.TSBWebDAVDepth.wddZero && Depth != SBWebDAVCommon.TSBWebDAVDepth.wddInfinity)
            {
                throw new SBWebDAVCommon.EElWebDAVError(178689, "Invalid depth parameter");
            }
            FURL = URL;
            FOwner = Owner;
            FScope = Scope;
            FDepth = Depth;
            FTimeout = Timeout;
            FToken = Token;
            FUnlocked = false;
            FInUse = false;
            FUnlockTime = SBUtils.__Global.UnixTimeToDateTime(SBUtils.__Global.DateTimeToUnixTime(SBUtils.__Global.UTCNow()) + FTimeout);
        }
    
        public override void Destroy()
        {
            FURL = "";
            FOwner = "";
            FToken = "";
            base.Destroy();
        }
    
        /// <summary>
        /// Formats a timeout as a header value: zero or negative becomes Infinite, anything else
        /// becomes Second-N. Example: 3600 gives Second-3600.
        /// </summary>
        public static string TimeoutToString(int Timeout)
        {
            string result;
            if (Timeout <= 0)
            {
                result = "Infinite";
            }
            else
            {
                result = "Second-" + SBStrUtils.__Global.IntToStr(Timeout);
            }
            return result;
        }
    
        /// <summary>
        /// Parses a timeout header value case-insensitively. Any occurrence of infinite or infinity
        /// yields the fixed value 4100000000. Otherwise everything after the first dash is parsed
        /// as a 64-bit integer, and with no dash the index is -1, so the whole string is parsed.
        /// Example: Second-3600 becomes 3600.
        /// </summary>
        public static long StringToTimeout(string S)
        {
            string lowered;
            long result;
            try
            {
                lowered = S.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                if (SBStrUtils.__Global.StringIndexOf(lowered, "infinite") >= 0 || SBStrUtils.__Global.StringIndexOf(lowered, "infinity") >= 0)
                {
                    result = 4100000000L;
                }
                else
                {
                    int dashPos = SBStrUtils.__Global.StringIndexOf(lowered, '-');
                    result = SBStrUtils.__Global.StrToInt64(SBStrUtils.__Global.StringSubstring(lowered, dashPos + 1));
                }
            }
            catch (System.Exception E)
            {
                // Parse failures go through DefaultExceptionHandler. When it returns true the
                // original exception propagates; otherwise it is replaced by an EElWebDAVError
                // with the invalid-timeout message.
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                {
                    throw;
                }
                throw new SBWebDAVCommon.EElWebDAVError(178691, "Invalid timeout");
            }
            return result;
        }
    
        /// <summary>
        /// Extracts a lock token from an XML stream by walking the document element, lockdiscovery,
        /// activelock and locktoken. It matches local names, so any namespace prefix is accepted.
        /// The token is the inner XML of the href child, or of locktoken itself when there is no
        /// href. Each missing step throws the same invalid-structure error, and the document is
        /// freed in the finally block in every case.
        /// </summary>
        public static string ReadTokenFromXML(System.IO.Stream Strm)
        {
            string result = "";
            SBXMLCore.TElXMLDOMDocument Doc = new SBXMLCore.TElXMLDOMDocument();
            try
            {
                Doc.LoadFromStream(Strm);
                // A document with no nodes is rejected before DocumentElement is read.
                if (!Doc.HasChildNodes())
                {
                    throw new SBWebDAVCommon.EElWebDAVError(178177, "Invalid XML structure");
                }
                SBXMLCore.TElXMLDOMElement Node = Doc.DocumentElement;
                Node = SBXMLUtils.__Global.FindChildElementByLocalName(Node, "lockdiscovery");
                if (Node == null)
                {
                    throw new SBWebDAVCommon.EElWebDAVError(178177, "Invalid XML structure");
                }
                Node = SBXMLUtils.__Global.FindChildElementByLocalName(Node, "activelock");
                if (Node == null)
                {
                    throw new SBWebDAVCommon.EElWebDAVError(178177, "Invalid XML structure");
                }
                Node = SBXMLUtils.__Global.FindChildElementByLocalName(Node, "locktoken");
                if (Node == null)
                {
                    throw new SBWebDAVCommon.EElWebDAVError(178177, "Invalid XML structure");
                }
                SBXMLCore.TElXMLDOMElement HrefNode = SBXMLUtils.__Global.FindChildElementByLocalName(Node, "href");
                if (HrefNode == null)
                {
                    result = Node.InnerXML;
                }
                else
                {
                    result = HrefNode.InnerXML;
                }
            }
            finally
            {
                object TempDoc = Doc;
                SBUtils.__Global.FreeAndNil(ref TempDoc);
                Doc = (SBXMLCore.TElXMLDOMDocument)TempDoc;
            }
            return result;
        }
    
        /// <summary>
        /// Rebuilds a lock from an element that has an activelock child. lockroot/href, locktoken,
        /// lockscope, depth and timeout are required. Owner is optional, and like locktoken it
        /// falls back to its own inner XML when it has no href.
        /// </summary>
        public static SBWebDAVCommon.TElWebDAVLock LoadFromXML(SBXMLCore.TElXMLDOMElement Elem)
        {
            SBXMLCore.TElXMLDOMElement ActiveLock = SBXMLUtils.__Global.FindChildElementByLocalName(Elem, "activelock");
            if (ActiveLock == null)
            {
                throw new SBWebDAVCommon.EElWebDAVError(178178, "Invalid serialized XML structure");
            }
            SBXMLCore.TElXMLDOMElement Node = SBXMLUtils.__Global.FindChildElementByLocalName(ActiveLock, "lockroot");
            if (Node == null)
            {
                throw new SBWebDAVCommon.EElWebDAVError(178178, "Invalid serialized XML structure");
            }
            Node = SBXMLUtils.__Global.FindChildElementByLocalName(Node, "href");
            if (Node == null)
            {
                throw new SBWebDAVCommon.EElWebDAVError(178178, "Invalid serialized XML structure");
            }
            SBXMLCore.TElXMLDOMElement HrefNode;
            string LockURL = Node.InnerXML;
            string LockOwner = SBStrUtils.__Global.EmptyString;
            Node = SBXMLUtils.__Global.FindChildElementByLocalName(ActiveLock, "owner");
            if (Node != null)
            {
                HrefNode = SBXMLUtils.__Global.FindChildElementByLocalName(Node, "href");
                if (HrefNode == null)
                {
                    LockOwner = Node.InnerXML;
                }
                else
                {
                    LockOwner = HrefNode.InnerXML;
                }
            }
            Node = SBXMLUtils.__Global.FindChildElementByLocalName(ActiveLock, "locktoken");
            if (Node == null)
            {
                throw new SBWebDAVCommon.EElWebDAVError(178178, "Invalid serialized XML structure");
            }
            HrefNode = SBXMLUtils.__Global.FindChildElementByLocalName(Node, "href");
            string LockToken;
            if (HrefNode == null)
            {
                LockToken = Node.InnerXML;
            }
            else
            {
                LockToken = HrefNode.InnerXML;
            }
            Node = SBXMLUtils.__Global.FindChildElementByLocalName(ActiveLock, "lockscope");
            if (Node == null)
            {
                throw new SBWebDAVCommon.EElWebDAVError(178178, "Invalid serialized XML structure");
            }
            // Scope and depth are converted from the element's raw inner XML. The depth must come
            // out as zero or infinity, or the constructor call below throws.
            SBWebDAVCommon.TSBWebDAVLockScope LockScope = SBWebDAVCommon.__Global.StrToScope(Node.InnerXML);
            Node = SBXMLUtils.__Global.FindChildElementByLocalName(ActiveLock, "depth");
            if (Node == null)
            {
                throw new SBWebDAVCommon.EElWebDAVError(178178, "Invalid serialized XML structure");
            }
            SBWebDAVCommon.TSBWebDAVDepth LockDepth = SBWebDAVCommon.__Global.StrToDepth(Node.InnerXML);
            Node = SBXMLUtils.__Global.FindChildElementByLocalName(ActiveLock, "timeout");
            if (Node == null)
            {
                throw new SBWebDAVCommon.EElWebDAVError(178178, "Invalid serialized XML structure");
            }
            long LockTimeout = SBWebDAVCommon.TElWebDAVLock.StringToTimeout(Node.InnerXML);
            // The constructor treats the parsed timeout as a fresh timeout, so the unlock time
            // runs from the moment of loading.
            return new SBWebDAVCommon.TElWebDAVLock(LockURL, LockOwner, LockScope, LockDepth, LockTimeout, LockToken);
        }
    
        /// <summary>
        /// Builds the copy through the constructor, then overwrites its unlock time with this
        /// lock's so both expire together. FInUse is copied too; FUnlocked is not copied and starts
        /// false in the copy.
        /// </summary>
        public object Clone()
        {
            SBWebDAVCommon.TElWebDAVLock CloneLock = new SBWebDAVCommon.TElWebDAVLock(FURL, FOwner, FScope, FDepth, FTimeout, FToken);
            CloneLock.FInUse = FInUse;
            CloneLock.FUnlockTime = FUnlockTime;
            return CloneLock;
        }
    
        /// <summary>
        /// Writes the lock as an activelock fragment. When NS is non-empty every element gets that
        /// prefix; otherwise elements are unprefixed. The token is written only when WithToken is
        /// true, and an empty href is left otherwise. The timeout written is the remaining TTL, not
        /// the original Timeout. Example: a TTL of 300 gives Second-300.
        /// </summary>
        public string ToXML(bool WithToken = false, string NS = "", bool EncodeURL = false, bool AllowHashSign = false)
        {
            SBWebDAVCommon.TElWebDAVLock result = this;
            string S;
            // With EncodeURL, the lock root is encoded by URLEncodeEx, and AllowHashSign is passed
            // on.
            if (EncodeURL)
            {
                S = SBWebDAVCommon.__Global.URLEncodeEx(FURL, AllowHashSign);
            }
            else
            {
                S = FURL;
            }
            string nsValue;
            string headXml;
            string typeXml;
            string tokenXml;
            nsValue = NS;
            int nsLength;
            // A null NS is treated like an empty one and gives the unprefixed form.
            if (nsValue != null)
            {
                nsLength = nsValue.Length;
            }
            else
            {
                nsLength = 0;
            }
            string FRES = "";
            string T;
            if (nsLength > 0)
            {
                if (WithToken)
                {
                    tokenXml = "<" + NS + ":locktoken><" + NS + ":href>" + FToken + "</" + NS + ":href></" + NS + ":locktoken>";
                }
                else
                {
                    tokenXml = "<" + NS + ":locktoken><" + NS + ":href></" + NS + ":href></" + NS + ":locktoken>";
                }
                typeXml = "<" + NS + ":activelock><" + NS + ":locktype><" + NS + ":write/></" + NS + ":locktype>";
                headXml = typeXml + "<" + NS + ":lockscope><" + NS + ":" + SBWebDAVCommon.__Global.ScopeToStr(FScope) + "/></" + NS + ":lockscope>";
                FRES = headXml + "<" + NS + ":depth>" + SBWebDAVCommon.__Global.DepthToStr(FDepth) + "</" + NS + ":depth>";
                // The owner is always wrapped in an href element, whichever form it was read from.
                FRES = FRES + "<" + NS + ":owner>" + "<" + NS + ":href>" + FOwner + "</" + NS + ":href>" + "</" + NS + ":owner>";
                FRES = FRES + "<" + NS + ":timeout>" + SBWebDAVCommon.TElWebDAVLock.TimeoutToString((int)result.GetTTL()) + "</" + NS + ":timeout>";
                FRES = FRES + tokenXml + "<" + NS + ":lockroot>" + "<" + NS + ":href>" + S + "</" + NS + ":href>" + "</" + NS + ":lockroot>";
                FRES = FRES + "</" + NS + ":activelock>";
            }
            else
            {
                if (WithToken)
                {
                    T = "<locktoken><href>" + FToken + "</href></locktoken>";
                }
                else
                {
                    T = "<locktoken><href></href></locktoken>";
                }
                FRES = FRES + "<activelock><locktype><write/></locktype><lockscope><" + SBWebDAVCommon.__Global.ScopeToStr(FScope) + "/></lockscope>";
                FRES = FRES + "<depth>" + SBWebDAVCommon.__Global.DepthToStr(FDepth) + "</depth>";
                FRES = FRES + "<owner>" + "<href>" + FOwner + "</href>" + "</owner>";
                FRES = FRES + "<timeout>" + SBWebDAVCommon.TElWebDAVLock.TimeoutToString((int)result.GetTTL()) + "</timeout>";
                FRES = FRES + T + "<lockroot>" + "<href>" + S + "</href>" + "</lockroot>";
                FRES = FRES + "</activelock>";
            }
            S = "";
            T = "";
            return FRES;
        }
    
        /// <summary>
        /// Serialises with the prefix of Base so the new activelock matches its parent's prefix. It
        /// parses that string into an element for Doc and appends it under Base. The token is
        /// included by default here, unlike ToXML.
        /// </summary>
        public void SaveToXML(SBXMLCore.TElXMLDOMDocument Doc, SBXMLCore.TElXMLDOMNode Base, bool WithToken = true, bool EncodeURL = false)
        {
            SBWebDAVCommon.TElWebDAVLock result = this;
            SBXMLCore.TElXMLDOMElement N = SBXMLUtils.__Global.ParseElementFromXMLString(result.ToXML(WithToken, Base.Prefix, EncodeURL, false), Doc);
            Base.AppendChild(N);
        }
    
        /// <summary>
        /// Decides whether this lock covers URL. Depth zero covers only the same path, as judged by
        /// URLComparePaths. Depth infinity also covers anything URLChild reports as beneath FURL.
        /// The constructor admits no other depth, and any other value is reported as an internal
        /// error.
        /// </summary>
        public bool LocksURL(string URL)
        {
            bool result;
            if (FDepth == SBWebDAVCommon.TSBWebDAVDepth.wddZero)
            {
                result = SBWebDAVCommon.__Global.URLComparePaths(FURL, URL);
            }
            else if (FDepth == SBWebDAVCommon.TSBWebDAVDepth.wddInfinity)
            {
                result = !SBWebDAVCommon.__Global.URLComparePaths(FURL, URL) ? SBWebDAVCommon.__Global.URLChild(FURL, URL) : true;
            }
            else
            {
                throw new SBWebDAVCommon.EElWebDAVError( "Internal error");
            }
            return result;
        }
    
        /// <summary>
        /// Two locks count as compatible only when both are shared.
        /// </summary>
        public bool CompatibleWith(SBWebDAVCommon.TElWebDAVLock Lock)
        {
            return FScope == SBWebDAVCommon.TSBWebDAVLockScope.wlsShared && Lock.Scope == SBWebDAVCommon.TSBWebDAVLockScope.wlsShared;
        }
    
        /// <summary>
        /// True when the other lock is exclusive and covers this lock's URL. This lock's own scope
        /// and depth are not considered.
        /// </summary>
        public bool ConflictsWith(SBWebDAVCommon.TElWebDAVLock Lock)
        {
            return Lock.Scope == SBWebDAVCommon.TSBWebDAVLockScope.wlsExclusive && Lock.LocksURL(FURL);
        }
    
        /// <summary>
        /// Moves the unlock time to now plus Timeout seconds without changing FTimeout or
        /// FUnlocked.
        /// </summary>
        public void Refresh(long Timeout)
        {
            FUnlockTime = SBUtils.__Global.UnixTimeToDateTime(SBUtils.__Global.DateTimeToUnixTime(SBUtils.__Global.UTCNow()) + Timeout);
        }
    
        public void Unlock()
        {
            FUnlocked = true;
        }
    
        /// <summary>
        /// Claims the lock, returning true only when it was not already claimed, and EndUse
        /// releases it. A successful BeginUse should be paired with EndUse, or later claims keep
        /// returning false.
        /// </summary>
        public bool BeginUse()
        {
            bool result;
            if (!FInUse)
            {
                FInUse = true;
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }
    
        public void EndUse()
        {
            FInUse = false;
        }
    
        /// <summary>
        /// Returns the angle-bracket token form built by GetHeaderValue.
        /// </summary>
        public override string ToString()
        {
            SBWebDAVCommon.TElWebDAVLock result = this;
            return result.GetHeaderValue();
        }
    
        public string URL
        {
            get
            {
                return FURL;
            }
        }
    
        public string Owner
        {
            get
            {
                return FOwner;
            }
        }
    
        public string Token
        {
            get
            {
                return FToken;
            }
        }

        public SBWebDAVCommon.TSBWebDAVLockScope Scope
        {
            get
            {
                return FScope;
            }
        }
    
        public SBWebDAVCommon.TSBWebDAVDepth Depth
        {
            get
            {
                return FDepth;
            }
        }
    
        public long TTL
        {
            get
            {
                SBWebDAVCommon.TElWebDAVLock result = this;
                return result.GetTTL();
            }
        }
    
        public long Timeout
        {
            get
            {
                return FTimeout;
            }
        }
    
        public System.DateTime UnlockTime
        {
            get
            {
                return FUnlockTime;
            }
        }
    
        /// <summary>
        /// Reading this can set FUnlocked as a side effect, through GetUnlocked.
        /// </summary>
        public bool Unlocked
        {
            get
            {
                SBWebDAVCommon.TElWebDAVLock result = this;
                return result.GetUnlocked();
            }
        }
    
        public bool InUse
        {
            get
            {
                return FInUse;
            }
        }
    
        public string ToIfHeader
        {
            get
            {
                SBWebDAVCommon.TElWebDAVLock result = this;
                return result.GetIfHeader();
            }
        }
    }

    public abstract class TElWebDAVFilter : SBUtils.TSBDisposableBase
    {
        /// <summary>
        /// A plain reference: Destroy does not free the parent.
        /// </summary>
        protected internal SBWebDAVCommon.TElWebDAVFilter FParent;
    
        protected internal string FName;
    
        /// <summary>
        /// Walks from this filter up through Parent, prepending a slash and the name at each level
        /// and skipping unnamed filters. Example: an unnamed root, its child a and a's child b give
        /// /a/b for b. With no named filter on the chain, the EmptyString start value is returned.
        /// </summary>
        protected internal string GetFullPath()
        {
            string result = SBStrUtils.__Global.EmptyString;
            for (SBWebDAVCommon.TElWebDAVFilter fil = this; fil != null; fil = fil.Parent)
            {
                string filterName = fil.Name;
                int nameLength;
                if (filterName != null)
                {
                    nameLength = filterName.Length;
                }
                else
                {
                    nameLength = 0;
                }
                if (nameLength > 0)
                {
                    result = "/" + fil.Name + result;
                }
            }
            return result;
        }
    
        protected internal virtual bool IsEmpty()
        {
            return false;
        }
    
        public TElWebDAVFilter(SBWebDAVCommon.TElWebDAVFilter Parent)
        {
            FParent = Parent;
            FName = SBStrUtils.__Global.EmptyString;
        }
    
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FName);
            base.Destroy();
        }
    
        /// <summary>
        /// Filters that are to be read from XML need to override this, because the base version
        /// always throws.
        /// </summary>
        public virtual bool LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            throw new SBWebDAVCommon.EElWebDAVError(  "Not implemented");
        }
    
        public virtual void SaveToXML(SBXMLCore.TElXMLDOMElement Element)
        {
            throw new SBWebDAVCommon.EElWebDAVError(  "Not implemented");
        }
    
        public SBWebDAVCommon.TElWebDAVFilter Parent
        {
            get
            {
                return FParent;
            }
    
            set
            {
                FParent = value;
            }
        }
    
        public string Name
        {
            get
            {
                return FName;
            }
    
            set
            {
                FName = value;
            }
        }
    
        public string FullPath
        {
            get
            {
                SBWebDAVCommon.TElWebDAVFilter result = this;
                return result.GetFullPath();
            }
        }
    
        public bool Empty
        {
            get
            {
                return IsEmpty();
            }
        }
    
        /// <summary>
        /// Returns the shared base metaclass instance.
        /// </summary>
        public virtual SBWebDAVCommon.TElWebDAVFilter.MetaClass GetMetaClass()
        {
            return TElWebDAVFilter.MetaClass.fInstance;
        }

        public class MetaClass
        {
            internal static readonly SBWebDAVCommon.TElWebDAVFilter.MetaClass fInstance;
    
            public MetaClass()
            {
            }
    
            public static SBWebDAVCommon.TElWebDAVFilter.MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }
    
            public virtual System.Type ActualType
            {
                get
                {
                    return typeof(SBWebDAVCommon.TElWebDAVFilter);
                }
            }
    
            static MetaClass()
            {
                fInstance = new SBWebDAVCommon.TElWebDAVFilter.MetaClass();
            }
    
            public virtual object @new(SBWebDAVCommon.TElWebDAVFilter Parent)
            {
                throw new System.Exception( "abstract method");
            }
        }
    }
}
