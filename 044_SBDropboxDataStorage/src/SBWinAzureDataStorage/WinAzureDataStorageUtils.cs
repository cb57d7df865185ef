/*
 * Models a blob listing that spans several requests, and Windows Azure stored access policies that
 * are read from and written to SignedIdentifiers XML. TElWinAzureAccessPolicy owns a list of
 * TElWinAzureSingleAccessPolicy items and disposes them when they are removed or cleared. Loading
 * parses the document, clears existing items and adds one item per SignedIdentifier element, and
 * each item fills itself from that element. Saving builds the XML text by concatenation, gives any
 * item with an empty ID a random one, and leaves out unset times and empty permissions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SBUtils;
using SBTypes;
using SBXMLCore;
using SBConstants;
using System.Collections;
using SBX509;
using SBStringList;
using SBDataStorageUtils;
using SBEncoding;
using SBStrUtils;
using SBCryptoProv;

namespace SBWinAzureDataStorage
{
    /// <summary>
    /// Holds the settings of one container listing across its requests, and creates its own
    /// Prefixes and Headers lists, which it frees on dispose.
    /// </summary>
    public class TElWinAzureDataStorageListState : TSBDisposableBase
    {
        protected internal string FContainerName;
        protected internal string FSharedAccessSignature;
        protected internal string FPrefix;
        protected internal string FDelimiter;
        protected internal TElStringList FPrefixes;
        protected internal bool FIncludeSnapshots;
        protected internal bool FIncludeMetadata;
        protected internal bool FIncludeUncommittedBlobs;
        protected internal TElStringList FHeaders;
        /// <summary>
        /// Read together with FExecuted by Completed, where a null or empty marker after execution
        /// means no further page is pending.
        /// </summary>
        protected internal string FLastMarker;
        /// <summary>
        /// Starts false, so a new state never reads as completed even though its marker is empty.
        /// </summary>
        protected internal bool FExecuted;
        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        // FreeAndNil takes an object by ref, so each list goes through a local and
                        // the result, null, is written back to the field.
                        object Obj = FPrefixes;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        FPrefixes = (TElStringList)Obj;
                        Obj = FHeaders;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        FHeaders = (TElStringList)Obj;
                    };
                }
                finally
                {
                    // Runs in finally so the base cleanup happens even if freeing a list throws.
                    base.Dispose(Disposing);
                }
            };
        }

        public TElWinAzureDataStorageListState(string ContainerName, string SharedAccessSignature, string Prefix, string Delimiter, TElStringList Prefixes, bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs, TElStringList Headers) : base()
        {
            FContainerName = ContainerName;
            FSharedAccessSignature = SharedAccessSignature;
            FPrefix = Prefix;
            FDelimiter = Delimiter;
            FPrefixes = new TElStringList();
            // A null Prefixes argument leaves an empty list, so FPrefixes is never null after
            // construction, and the same holds for FHeaders.
            if (Prefixes != null)
                FPrefixes.Assign(Prefixes);
            FIncludeSnapshots = IncludeSnapshots;
            FIncludeMetadata = IncludeMetadata;
            FIncludeUncommittedBlobs = IncludeUncommittedBlobs;
            FHeaders = new TElStringList();
            if (Headers != null)
                FHeaders.Assign(Headers);
            FExecuted = false;
        }

        /// <summary>
        /// With FExecuted true and FLastMarker null, the ?? "" gives length 0 and the result is
        /// true; with marker "abc" it is false; before execution it is false whatever the marker.
        /// </summary>
        public bool Completed()
        {
            return FExecuted && ((FLastMarker ?? "").Length == 0);
        }
    }

    /// <summary>
    /// One signed identifier; a time equal to DateTime.FromOADate(0) counts as unset, the value
    /// Reset writes and SaveToXml checks for.
    /// </summary>
    public class TElWinAzureSingleAccessPolicy : TSBDisposableBase
    {
        protected internal string FID;

        protected internal DateTime FStartTime;

        protected internal DateTime FExpiryTime;

        protected internal string FPermissions;

        protected internal void LoadFromXml(TElXMLDOMElement Elem)
        {
            var This = this;
            // The element must be named SignedIdentifier; otherwise error 129035 is thrown before
            // any field is changed.
            if (SBUtils.__Global.CompareStr(Elem.LocalName, "SignedIdentifier") != 0)
                throw new EElWinAzureDataStorageError(129035, "Unexpected message");
            // Clears earlier values first, so fields missing from the element end empty or unset
            // instead of stale.
            This.Reset();
            TElXMLDOMNode N = Elem.FindNode("Id");
            this.FID = __Global.GetNodeText(N);
            // Without an AccessPolicy child only the ID is set, and times and permissions keep
            // their reset values.
            N = Elem.FindNode("AccessPolicy");
            if (N != null)
            {
                TElXMLDOMNode N2 = N.FindNode("Start");
                string T = __Global.GetNodeText(N2);
                // The time is URL-decoded before parsing, so both plain and URL-encoded times can
                // be read. A time left out (as SaveToXml leaves an unset one out) stays unset.
                if (N2 != null)
                    FStartTime = SBUtils.__Global.ISO8601TimeToDateTime(SBEncoding.__Global.URLDecode(T, false));
                N2 = N.FindNode("Expiry");
                T = __Global.GetNodeText(N2);
                if (N2 != null)
                    FExpiryTime = SBUtils.__Global.ISO8601TimeToDateTime(SBEncoding.__Global.URLDecode(T, false));
                N2 = N.FindNode("Permission");
                FPermissions = __Global.GetNodeText(N2);
            }
        }

        protected override void Dispose(bool Disposing)
        {
            base.Dispose(Disposing);
        }

        public TElWinAzureSingleAccessPolicy() : base()
        {
            var This = this;
            This.Reset();
        }

        public void Reset()
        {
            SBUtils.__Global.SetLength(ref FID, 0);
            FStartTime = DateTime.FromOADate(0);
            FExpiryTime = DateTime.FromOADate(0);
            FPermissions = "";
        }

        /// <summary>
        /// Only an empty ID is replaced: 16 random bytes, each written as two hex digits, give a
        /// 32-character ID; an ID already set is left untouched.
        /// </summary>
        public void PrepareID()
        {
            byte[] Rnd = null;
            int i;
            if ((FID ?? "").Length == 0)
            {
                SBUtils.__Global.SetLength(ref Rnd, 16);
                SBRandom.__Global.SBRndGenerate(Rnd, 0, (Rnd != null) ? (Rnd.Length) : 0);
                if (Rnd != null)
                    for (i = 0; i <= Rnd.Length - 1; i++)
                        FID += SBUtils.__Global.IntToHex(Rnd[i], 2);
            };
        }

        public string ID
        {
            get { return FID; }
            set { FID = value; }
        }

        public DateTime StartTime
        {
            get { return FStartTime; }
            set { FStartTime = value; }
        }

        public DateTime ExpiryTime
        {
            get { return FExpiryTime; }
            set { FExpiryTime = value; }
        }

        public string Permissions
        {
            get { return FPermissions; }
            set { FPermissions = value; }
        }
    }

    /// <summary>
    /// Owns its items: Clear, RemovePolicy and Dispose each dispose the items they drop.
    /// </summary>
    public class TElWinAzureAccessPolicy : TSBDisposableBase
    {
        protected ArrayList FPolicies;

        protected bool FUseURLEncoding;

        /// <summary>
        /// Used only for the Start and Expiry times in SaveToXml; ID and Permission text are
        /// written as they stand.
        /// </summary>
        protected string OptionalURLEncode(string S)
        {
            string res;
            if (FUseURLEncoding)
                res = SBEncoding.__Global.URLEncode(S);
            else
                res = S;
            return res;
        }

        protected override void Dispose(bool Disposing)
        {
            var This = this;
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        // Disposes every item before the list itself is freed.
                        This.Clear();
                        object Obj = FPolicies;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        FPolicies = (ArrayList)Obj;
                    }
                    FDisposed = true;
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

        /// <summary>
        /// The index is not checked here, so an out-of-range index throws from the ArrayList
        /// indexer.
        /// </summary>
        protected TElWinAzureSingleAccessPolicy GetAccessPolicy(int Index)
        {
            return (FPolicies[Index] as TElWinAzureSingleAccessPolicy);
        }

        protected int GetCount()
        {
            return FPolicies.Count;
        }

        public TElWinAzureAccessPolicy() : base()
        {
            FPolicies = new ArrayList();
            FUseURLEncoding = false;
        }

        /// <summary>
        /// ArrayList.Add returns the new item's position, which equals the Count before the call.
        /// </summary>
        public int AddPolicy()
        {
            return FPolicies.Add(new TElWinAzureSingleAccessPolicy());
        }

        /// <summary>
        /// Disposes the item and then removes it, so every later item's index drops by one.
        /// </summary>
        public void RemovePolicy(int Index)
        {
            (FPolicies[Index] as TElWinAzureSingleAccessPolicy).Dispose();
            FPolicies.RemoveAt(Index);
        }

        public void Clear()
        {
            int i;
            for (i = 0; i <= FPolicies.Count - 1; i++)
                (FPolicies[i] as TElWinAzureSingleAccessPolicy).Dispose();
            FPolicies.Clear();
        }

        /// <summary>
        /// The text is encoded as UTF-8 and the stream rewound to position 0 so the stream overload
        /// parses from the start; the stream is freed in finally.
        /// </summary>
        public void LoadFromXml(string Xml)
        {
            var This = this;
            MemoryStream S = new MemoryStream();
            try
            {
                byte[] Source = SBStrUtils.__Global.StrToUTF8(Xml);
                S.Write(Source, 0, (Source != null) ? (Source.Length) : 0);
                S.Position = 0;
                This.LoadFromXml(S);
            }
            finally
            {
                object Obj = S;
                SBUtils.__Global.FreeAndNil(ref Obj);
                S = (MemoryStream)Obj;
            }
        }

        public void LoadFromXml(Stream Stream)
        {
            var This = this;
            TElXMLDOMDocument Doc = new TElXMLDOMDocument();
            try
            {
                Doc.LoadFromStream(Stream, false, TElXMLDOMParserReadMode.rmAuto, "utf-8", false);
                // The root check comes before Clear, so a document with the wrong root throws and
                // keeps the existing policies.
                if (SBUtils.__Global.CompareStr(Doc.DocumentElement.LocalName, "SignedIdentifiers") != 0)
                    throw new EElWinAzureDataStorageError(129035, "Unexpected message");
                This.Clear();
                TElXMLDOMNodeList List = Doc.DocumentElement.ChildNodes;
                if (List != null)
                {
                    int i;
					int j;
                    for (i = 0; i <= List.Length - 1; i++)
                        if ((List[i] is TElXMLDOMElement) && (SBUtils.__Global.CompareStr(List[i].LocalName, "SignedIdentifier") == 0))
                        {
                            j = This.AddPolicy();
                            try
                            {
                                This.GetAccessPolicy(j).LoadFromXml((List[i] as TElXMLDOMElement));
                            }
                            catch (Exception e)
                            {
                                // When the handler returns true the error is rethrown and loading
                                // stops, with the document still freed; otherwise the half-filled
                                // item at j, always the last one, is removed and the loop goes on.
                                if (SBUtils.__Global.DefaultExceptionHandler(e))
                                    throw;
                                This.RemovePolicy(j);
                            }
                        }
                }
            }
            finally
            {
                object Obj = Doc;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Doc = (TElXMLDOMDocument)Obj;
            }
        }

        /// <summary>
        /// Example: one item with ID abc, no times and permission r gives the header, then
        /// &lt;SignedIdentifiers&gt;&lt;SignedIdentifier&gt;&lt;Id&gt;abc&lt;/Id&gt;&lt;AccessPolicy&gt;&lt;Permission&gt;r&lt;/Permission&gt;&lt;/AccessPolicy&gt;&lt;/SignedIdentifier&gt;&lt;/SignedIdentifiers&gt;.
        /// </summary>
        public string SaveToXml()
        {
            var This = this;
            int i;
            string res = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SignedIdentifiers>";
            for (i = 0; i <= This.Count - 1; i++)
            {
                res += "<SignedIdentifier><Id>";
                // PrepareID stores the generated ID in the item, so saving again writes the same
                // ID.
                This[i].PrepareID();
                res += This[i].ID;
                res += "</Id><AccessPolicy>";
                // An unset start is left out, matching LoadFromXml, which leaves a missing Start
                // unset.
                if (This[i].StartTime != DateTime.FromOADate(0))
                    res += "<Start>" + This.OptionalURLEncode(SBUtils.__Global.DateTimeToISO8601Time(This[i].StartTime, false)) + "</Start>";
                if (This[i].ExpiryTime != DateTime.FromOADate(0))
                    res += "<Expiry>" + This.OptionalURLEncode(SBUtils.__Global.DateTimeToISO8601Time(This[i].ExpiryTime, false)) + "</Expiry>";
                if ((This[i].Permissions ?? "").Length > 0)
                    res += "<Permission>" + This[i].Permissions + "</Permission>";
                res += "</AccessPolicy></SignedIdentifier>";
            }
            return res + "</SignedIdentifiers>";
        }

        /// <summary>
        /// Writes at the stream's current position and neither rewinds nor closes it.
        /// </summary>
        public void SaveToXml(Stream Stream)
        {
            var This = this;
            string s = This.SaveToXml();
            byte[] Src = SBStrUtils.__Global.StrToUTF8(s);
            Stream.Write(Src, 0, (Src != null) ? (Src.Length) : 0);
        }

        /// <summary>
        /// Read-only; IndexerName gives the indexer the name AccessPolicies for languages that call
        /// it by name.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("AccessPolicies")]
        public TElWinAzureSingleAccessPolicy this[int Index]
        {
            get
            {
                TElWinAzureAccessPolicy This = this;
                return This.GetAccessPolicy(Index);
            }
        }

        public int Count
        {
            get
            {
                TElWinAzureAccessPolicy This = this;
                return This.GetCount();
            }
        }

        /// <summary>
        /// False by default, so times are written as plain ISO 8601 text unless this is set.
        /// </summary>
        public bool UseURLEncoding
        {
            get { return FUseURLEncoding; }
            set { FUseURLEncoding = value; }
        }
    }
}
