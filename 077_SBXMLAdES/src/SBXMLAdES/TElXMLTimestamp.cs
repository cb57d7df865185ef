/*
 * Represents a timestamp element made of an ordered list of HashDataInfo entries plus optional
 * encapsulated and XML timestamp tokens. Timestamp() concatenates each entry's GetHashData output,
 * hashes it with the TSP client's algorithm, asks the client for a token and stores it as
 * EncapsulatedTimeStamp. CheckTimestamp re-hashes the same entries with the algorithm named in a
 * parsed token's message imprint and compares the digests. As a result, the entries and their
 * order must be the same when stamping and when checking. TElXMLTimestampList is a typed view over
 * the shared timestamp list.
 */
using System;
using SBXMLCore;
using SBUtils;
using SBHashFunction;
using SBCryptoProv;
using SBTSPCommon;
using SBTSPClient;
using SBX509;
using SBXMLDefs;
using SBConstants;
using SBStrUtils;
using SBXMLSec;
using SBXMLUtils;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBXMLSec.__Global;

namespace SBXMLAdES
{
    /// <summary>
    /// Hides the base members with TElXMLTimestamp-typed versions. Items added through the base
    /// type are still stored, and the indexer gives null for any entry that is not a
    /// TElXMLTimestamp.
    /// </summary>
    public class TElXMLTimestampList : TElXMLCustomTimestampList
    {
        protected new TElXMLTimestamp GetTimestamp(int Index)
        {
            if ((Index >= 0) && (Index < Count))
                return FTimestamps[Index] as TElXMLTimestamp;
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        }

        /// <summary>
        /// A null timestamp is not stored and -1 is returned.
        /// </summary>
        public int Add(TElXMLTimestamp ATimestamp)
        {
            if (ATimestamp != null)
                return FTimestamps.Add(ATimestamp);
            else
                return -1;
        }

        public void Insert(int Index, TElXMLTimestamp ATimestamp)
        {
            FTimestamps.Insert(Index, ATimestamp);
        }

        [System.Runtime.CompilerServices.IndexerName("Timestamp")]
        public new TElXMLTimestamp this[int Index]
        {
            get { return GetTimestamp(Index); }
        }
    }

    public class TElXMLTimestamp : TElXMLCustomTimestamp
    {
        /// <summary>
        /// List order matters: the entries are hashed in this order both when stamping and when
        /// checking.
        /// </summary>
        protected TElXMLHashDataInfoList FHashDataInfos;
        protected TElXMLEncapsulatedPKIData FEncapsulatedTimestamp;
        protected TElXMLAnyType FXMLTimestamp;

        /// <summary>
        /// Created on first access, so reading the EncapsulatedTimestamp property always yields an
        /// object.
        /// </summary>
        protected TElXMLEncapsulatedPKIData GetEncapsulatedTimestamp()
        {
            if (FEncapsulatedTimestamp == null)
                FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, @"EncapsulatedTimeStamp");

            return FEncapsulatedTimestamp;
        }

        /// <summary>
        /// Created lazily with the element name "XMLTimeStamp", in the same way as the encapsulated
        /// token.
        /// </summary>
        protected TElXMLAnyType GetXMLTimestamp()
        {
            if (FXMLTimestamp == null)
                FXMLTimestamp = new TElXMLAnyType(FVersion, @"XMLTimeStamp");

            return FXMLTimestamp;
        }

        public TElXMLTimestamp(short AVersion): this(AVersion, @"TimeStamp", false)
        {
        }

        public TElXMLTimestamp(short AVersion, string AName): this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// Both token objects start null and are only built through their property getters or by
        /// Timestamp().
        /// </summary>
        public TElXMLTimestamp(short AVersion, string AName, bool SupportedV141): base(AVersion, AName, SupportedV141)
        {
            FHashDataInfos = new TElXMLHashDataInfoList();
            FEncapsulatedTimestamp = null;
            FXMLTimestamp = null;
        }

        /// <summary>
        /// The two tokens and the hash-data list are owned and freed here.
        /// </summary>
        public override void Destroy()
        {
            object obj = FEncapsulatedTimestamp;
            FreeAndNil(ref obj);
            FEncapsulatedTimestamp = null;
            obj = FXMLTimestamp;
            FreeAndNil(ref obj);
            FXMLTimestamp = null;
            obj = FHashDataInfos;
            FreeAndNil(ref obj);
            FHashDataInfos = null;
            base.Destroy();
        }

        /// <summary>
        /// The tokens are freed, not just emptied, while the HashDataInfo list is kept but emptied.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            FHashDataInfos.Clear();
            object obj = FEncapsulatedTimestamp;
            FreeAndNil(ref obj);
            FEncapsulatedTimestamp = null;
            obj = FXMLTimestamp;
            FreeAndNil(ref obj);
            FXMLTimestamp = null;
        }

        /// <summary>
        /// Empty means no hash entries, and each token is either absent or itself empty.
        /// </summary>
        public override bool IsEmpty()
        {
            return (FHashDataInfos.Count == 0) &&
                ((FXMLTimestamp != null) ? FXMLTimestamp.IsEmpty() : true) &&
                ((FEncapsulatedTimestamp != null) ? FEncapsulatedTimestamp.IsEmpty() : true);
        }

        /// <summary>
        /// Clear runs first, so reloading replaces all earlier content.
        /// </summary>
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            Clear();
            TElXMLDOMNode n;
            TElXMLDOMElement e;
            TElXMLHashDataInfo aInf;

            if (Element == null)
                throw new EElXMLAdESError(725003, "No XML element available.");
            
            if (!(Element is TElXMLDOMElement) || 
                StringToLowerInvariant(Element.LocalName) != StringToLowerInvariant(this.FName) ||
                Element.NamespaceURI != FNamespaceURI)
                throw new EElXMLAdESError(725009, "Invalid XML element.");

            FXMLElement = Element;

            // A token object is created through its property only when a matching child element
            // exists.
            e = FindChildElementXAdES(Element, @"EncapsulatedTimeStamp", FNamespaceURI);
            if (e != null)
                EncapsulatedTimestamp.LoadFromXML(e);

            e = FindChildElementXAdES(Element, @"XMLTimeStamp", FNamespaceURI);
            if (e != null)
                XMLTimestamp.LoadFromXML(e);

            // Only direct children are scanned, with local names matched case-insensitively and no
            // namespace check. An include child becomes a HashDataInfo holding only its URI, so
            // both kinds share one list in document order.
            n = Element.FirstChild;
            while (n != null)
            {
                if (n.NodeType == 1 && StringToLowerInvariant(n.LocalName) == @"hashdatainfo")
                {
                    aInf = new TElXMLHashDataInfo(FVersion);
                    try
                    {
                        aInf.LoadFromXML(n as TElXMLDOMElement);
                        FHashDataInfos.Add(aInf);
                    }
                    catch (Exception)
                    {
                        // A failed HashDataInfo is freed and the error rethrown. Entries loaded
                        // before it stay in the list.
                        object obj = aInf;
                        FreeAndNil(ref obj);
                        aInf = null;
                        throw;
                    }
                }
                else if (n.NodeType == 1 && StringToLowerInvariant(n.LocalName) == @"include")
                {
                    aInf = new TElXMLHashDataInfo(FVersion);
                    aInf.URI = (n as TElXMLDOMElement).get_AttribStrings(@"URI");
                    FHashDataInfos.Add(aInf);
                }
                n = n.NextSibling;
            }
        }

        /// <summary>
        /// Output order is the hash entries first, then the encapsulated token, then the XML token.
        /// Tokens that are absent or empty are left out. When a Formatter is given, it appends each
        /// child in place of a direct AppendChild.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new EElXMLAdESError(725002, "No XML document available.");

            TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = result;

            TElXMLDOMElement temp;
            for (int i = 0; i <= FHashDataInfos.Count - 1; i++)
            {
                if (Formatter != null)
                    Formatter.AppendElement(result, FHashDataInfos[i], Document);
                else
                {
                    temp = FHashDataInfos[i].SaveToXML(Document);
                    result.AppendChild(temp);
                }
            }

            if (FEncapsulatedTimestamp != null && !FEncapsulatedTimestamp.IsEmpty())
            {
                if (Formatter != null)
                    Formatter.AppendElement(result, FEncapsulatedTimestamp, Document);
                else
                {
                    temp = FEncapsulatedTimestamp.SaveToXML(Document);
                    result.AppendChild(temp);
                }
            }

            if (FXMLTimestamp != null && !FXMLTimestamp.IsEmpty())
            {
                if (Formatter != null)
                    Formatter.AppendElement(result, FXMLTimestamp, Document);
                else
                {
                    temp = FXMLTimestamp.SaveToXML(Document);
                    result.AppendChild(temp);
                }
            }

            return result;
        }

        /// <summary>
        /// Only the encapsulated token is parsed; the XML token is ignored. Without an encapsulated
        /// token, the result is null.
        /// </summary>
        public override TElClientTSPInfo GetTimestampInfo()
        {
            TElClientTSPInfo result = null;
            if (FEncapsulatedTimestamp == null)
                return result;

            return __Global.ParseTimestampInfo(FEncapsulatedTimestamp.Data);
        }

        /// <summary>
        /// Returns false for a null Info or when no hash algorithm can be read from the imprint
        /// (OID 0). Otherwise the entries' data are hashed as one stream: for entries with data A
        /// and B, the digest is H(A||B). The result is true only when that digest equals the
        /// imprint in both length and bytes.
        /// </summary>
        public override bool CheckTimestamp(TElClientTSPInfo Info, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
        {
            if (Info == null)
                return false;

            byte[] hd = null, imp = null, fin = null;

            try
            {
                int hashOID = __Global.ParseTimestampMessageImprint(Info, ref imp);

                if (hashOID == 0)
                    return false;

                // The hash algorithm comes from the token itself, not from any local setting.
                TElHashFunction hash = new TElHashFunction(hashOID, (SBCryptoProv.TElCPParameters)null, Manager, Prov);
                try
                {
                    for (int i = 0; i <= FHashDataInfos.Count - 1; i++)
                    {
                        hd = FHashDataInfos[i].GetHashData();

                        // Entries with no hash data add nothing to the digest.
                        if ((hd?.Length ?? 0) > 0)
                            hash.Update(hd, 0, hd?.Length ?? 0);
                    }

                    fin = hash.Finish();

                    // Lengths are compared first, so digests of different sizes fail without
                    // comparing content.
                    return (imp?.Length ?? 0) == (fin?.Length ?? 0) && CompareContent(imp, fin);
                }
                finally
                {
                    // The hash object is freed even when GetHashData throws.
                    object obj = hash;
                    FreeAndNil(ref obj);
                }
            }
            finally
            {
                ReleaseArray(ref hd);
                ReleaseArray(ref imp);
                ReleaseArray(ref fin);
            }
        }

        /// <summary>
        /// Hashes the entries with TSPClient.HashAlgorithm and returns the client's result code,
        /// where 0 means a token was stored.
        /// </summary>
        public override int Timestamp(TElCustomTSPClient TSPClient, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
        {
            byte[] hd = null, tok = null;

            if (FEncapsulatedTimestamp == null)
                FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, @"EncapsulatedTimeStamp");

            // Any earlier token bytes are cleared before the request. A failed or skipped request
            // therefore leaves an empty token, not a stale one.
            SetLength(ref FEncapsulatedTimestamp.FData, 0);
            SetLength(ref hd, 0);

            try
            {
                // With no client, 0 is returned and the cleared token stays empty.
                if (TSPClient == null)
                    return 0;

                TElHashFunction hash = new TElHashFunction(TSPClient.HashAlgorithm, (SBCryptoProv.TElCPParameters)null, Manager, Prov);

                try
                {
                    for (int i = 0; i <= FHashDataInfos.Count - 1; i++)
                    {
                        hd = FHashDataInfos[i].GetHashData();

                        // Entries without hash data are skipped, in the same way as in
                        // CheckTimestamp.
                        if ((hd?.Length ?? 0) > 0)
                            hash.Update(hd, 0, hd?.Length ?? 0);
                    }

                    // hd now holds the final digest that is sent to the TSP client.
                    hd = hash.Finish();
                }
                finally
                {
                    object obj = hash;
                    FreeAndNil(ref obj);
                }

                int statusCode = 0, failureInfo = 0;
                // statusCode and failureInfo are not kept. Only a zero result stores the returned
                // token.
                int result = TSPClient.Timestamp(hd, out statusCode, out failureInfo, out tok);
                if (result == 0)
                    FEncapsulatedTimestamp.FData = tok;

                return result;
            }
            finally
            {
                ReleaseArray(ref hd);
            }
        }

        /// <summary>
        /// Returns the owned list itself, so changes made through it directly change what is hashed
        /// and saved.
        /// </summary>
        public TElXMLHashDataInfoList HashDataInfos
        {
            get { return FHashDataInfos; }
        }

        /// <summary>
        /// The getter creates the object on first use. The setter replaces the field as given.
        /// </summary>
        public TElXMLEncapsulatedPKIData EncapsulatedTimestamp
        {
            get { return GetEncapsulatedTimestamp(); }
            set { FEncapsulatedTimestamp = value; }
        }

        /// <summary>
        /// Works like EncapsulatedTimestamp: created on demand when read, stored as given when
        /// written.
        /// </summary>
        public TElXMLAnyType XMLTimestamp
        {
            get { return GetXMLTimestamp(); }
            set { FXMLTimestamp = value; }
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public new class MetaClass : TElXMLCustomTimestamp.MetaClass
        {
            internal static readonly MetaClass fInstance;

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get { return fInstance; }
            }

            public override Type ActualType
            {
                get { return typeof(TElXMLTimestamp); }
            }

            public object @new(short AVersion)
            {
                return new TElXMLTimestamp(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLTimestamp(AVersion, AName);
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLTimestamp(AVersion, AName, SupportedV141);
            }
        }
    }
}
