/*
 * Represents an XAdES generic timestamp element that names the data it covers through a list of
 * Include references. The element is read from or written to XML, and the covered data can be sent
 * to a TSP client for a timestamp or checked against an existing one. LoadFromXML and SaveToXML
 * exchange the Id, Include list, canonicalization method and the two optional token children with
 * the DOM. Timestamp and CheckTimestamp both digest the includes in list order with the stored
 * canonicalization method. So a token is only verifiable when the includes and that method are
 * unchanged since it was obtained.
 */
namespace SBXMLAdES
{
    using System;

    using SBCryptoProv;
    using SBHashFunction;
    using SBTSPClient;
    using SBUtils;
    using SBStrUtils;
    using SBXMLCore;
    using SBXMLDefs;
    using SBXMLSec;
    using SBXMLUtils;

    using static SBUtils.__Global;
    using static SBStrUtils.__Global;
    using static SBXMLDefs.__Global;
    using static SBXMLSec.__Global;
    using static SBXMLUtils.__Global;
    using static SBXMLAdES.__Global;



    public class TElXMLTimestamp_v1_2_2 : TElXMLCustomTimestamp
    {
    #region Protected Members

        /// <summary>
        /// Optional Id attribute; an empty string means no attribute is written.
        /// </summary>
        protected string                        FID;
        /// <summary>
        /// Canonicalization code applied to every include before hashing; it defaults to 1 when
        /// none is given or loaded.
        /// </summary>
        protected  short                        FCanonicalizationMethod;
        /// <summary>
        /// Holds the token bytes from Timestamp; it is null until first requested through the
        /// property, loaded, or timestamped.
        /// </summary>
        protected  TElXMLEncapsulatedPKIData    FEncapsulatedTimestamp;
        protected  TElXMLAnyType                FXMLTimestamp;
        protected  TElXMLIncludeList            FIncludes;


        /// <summary>
        /// Lazily creates the child, so reading the EncapsulatedTimestamp property always yields an
        /// object even on an empty timestamp.
        /// </summary>
        protected TElXMLEncapsulatedPKIData GetEncapsulatedTimestamp()
        {
            if (FEncapsulatedTimestamp == null)
                FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
            return FEncapsulatedTimestamp;
        }

        protected TElXMLAnyType GetXMLTimestamp()
        {
            if (FXMLTimestamp == null)
                FXMLTimestamp = new TElXMLAnyType(FVersion, "XMLTimeStamp");
            return FXMLTimestamp;
        }
    #endregion
    #region Public Members

        /// <summary>
        /// The default element name is GenericTimeStamp, with SupportedV141 false.
        /// </summary>
        public TElXMLTimestamp_v1_2_2( short AVersion ) : this(AVersion, "GenericTimeStamp", false)
        {
        }

        public TElXMLTimestamp_v1_2_2( short AVersion, string AName ) : this(AVersion, AName, false)
        {
        }

        public TElXMLTimestamp_v1_2_2( short AVersion, string AName, bool SupportedV141 ) : base( AVersion, AName, SupportedV141 )
        {
            FID = EmptyXMLString;
            FCanonicalizationMethod = 1;
            FIncludes = new TElXMLIncludeList();
            FEncapsulatedTimestamp = null;
            FXMLTimestamp = null;
        }

        /// <summary>
        /// Frees the owned child objects and the include list before the base teardown.
        /// </summary>
        public override void  Destroy()
        {
            FreeAndNil(ref FEncapsulatedTimestamp);
            FreeAndNil(ref FXMLTimestamp);
            FreeAndNil(ref FIncludes);
            ReleaseString(ref FID);
            base.Destroy();
        }

        /// <summary>
        /// Returns the object to its constructed state; the token children are freed rather than
        /// cleared, so later property reads create fresh ones.
        /// </summary>
        public override void  Clear()
        {
            base.Clear();
            FID = EmptyXMLString;
            FCanonicalizationMethod = 1;
            FIncludes.Clear();
            FreeAndNil(ref FEncapsulatedTimestamp);
            FreeAndNil(ref FXMLTimestamp);
        }

        /// <summary>
        /// A null child and an empty child count the same, so lazily created but unfilled children
        /// do not make the timestamp non-empty.
        /// </summary>
        public override bool IsEmpty()
        {
            return (FID == null || FID.Length == 0)
                && (FEncapsulatedTimestamp == null || FEncapsulatedTimestamp.IsEmpty())
                && (FXMLTimestamp == null || FXMLTimestamp.IsEmpty())
                && FIncludes.Count == 0;
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMElement    el;
            TElXMLInclude       inc;
            TElXMLDOMNode       n;

            // State is cleared before validation, so a rejected element still leaves the object
            // empty.
            Clear();

            if (Element == null)
                throw new EElXMLAdESError(725003, "No XML element available.");

            // The local name is matched case-insensitively, but the namespace must match
            // FNamespaceURI exactly.
            if (!((Element is TElXMLDOMElement) &&
                    (StringToLowerInvariant(Element.LocalName) == StringToLowerInvariant(FName)) &&
                    (Element.NamespaceURI == FNamespaceURI) ))
                throw new EElXMLAdESError(725009, "Invalid XML element.");

            FXMLElement = Element;
            
            FID = Element.get_AttribStrings("Id");

            // Without a CanonicalizationMethod child the default code 1 is kept, the same value
            // the constructor sets.
            el = FindChildElementSig(Element, "CanonicalizationMethod");
            if (el != null)
                FCanonicalizationMethod = URIToCanonicalizationMethod(el.get_AttribStrings("Algorithm"));
            else
                FCanonicalizationMethod = 1;

            // These go through the properties so that a child object is only created when the
            // matching element exists.
            el = FindChildElementXAdES(Element, "EncapsulatedTimeStamp", FNamespaceURI);
            if (el != null)
                EncapsulatedTimestamp.LoadFromXML(el);

            el = FindChildElementXAdES(Element, "XMLTimeStamp", FNamespaceURI);
            if (el != null)
                XMLTimestamp.LoadFromXML(el);


            // Includes are taken from every direct element child whose local name is include in
            // any case, whatever its namespace, and they are kept in document order because that
            // order drives hashing.
            n = Element.FirstChild;
            while (n != null)
            {
                if ((n.NodeType == 1) && 
                (StringToLowerInvariant(n.LocalName) == "include"))
                {
                    inc = new TElXMLInclude(FVersion);
                    try
                    {
                        // On a failed load only the current include is freed and the error
                        // rethrown; includes added earlier stay in the list.
                        inc.LoadFromXML(n as TElXMLDOMElement);
                        FIncludes.Add(inc);
                    }
                    catch (Exception)
                    {
                        FreeAndNil(ref inc);
                        throw;
                    }
                    
                }
                n = n.NextSibling;
            }
        }

        /// <summary>
        /// Children are written in a fixed order: Include elements, CanonicalizationMethod in the
        /// XML-DSig namespace, then each token child that is not empty. When a Formatter is given
        /// it appends each child; otherwise the children are appended directly.
        /// </summary>
        public override TElXMLDOMElement SaveToXML( TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter )
        {
            TElXMLDOMElement    el, res;

            if (Document == null)
                throw new EElXMLAdESError(725002, "No XML document available.");

            res = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = res;

            if (FID != null && FID.Length > 0)
                res.set_AttribStrings("Id", FID);

            for (int i = 0, stop_ = FIncludes.Count - 1; i <= stop_; i++)
            {
                if (Formatter != null)
                    Formatter.AppendElement(res, FIncludes[i], Document);
                else
                {
                    el = FIncludes[i].SaveToXML(Document);
                    res.AppendChild(el);
                }
            }

            // This element is always written, even when the method is still the default.
            el = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "CanonicalizationMethod");
            el.set_AttribStrings("Algorithm", CanonicalizationMethodToURI(FCanonicalizationMethod));
            if (Formatter != null)
                Formatter.AppendElement(res, el);
            else
                res.AppendChild(el);

            if (FEncapsulatedTimestamp != null && !FEncapsulatedTimestamp.IsEmpty())
            {
                if (Formatter != null)
                    Formatter.AppendElement(res, FEncapsulatedTimestamp, Document);
                else
                {
                    el = FEncapsulatedTimestamp.SaveToXML(Document);
                    res.AppendChild(el);
                }
            }

            if (FXMLTimestamp != null && !FXMLTimestamp.IsEmpty())
            {
                if (Formatter != null)
                    Formatter.AppendElement(res, FXMLTimestamp, Document);
                else
                {
                    el = FXMLTimestamp.SaveToXML(Document);
                    res.AppendChild(el);
                }
            }
                
            return res;
        }

        /// <summary>
        /// Returns null when no encapsulated token has been set; otherwise the token bytes are
        /// parsed.
        /// </summary>
        public override TElClientTSPInfo GetTimestampInfo()
        {
            TElClientTSPInfo result;

            result = null;
            if (FEncapsulatedTimestamp == null)
                return result;

            return ParseTimestampInfo(FEncapsulatedTimestamp.Data);
        }

        /// <summary>
        /// Takes the hash algorithm and expected digest from the token's message imprint, and an
        /// algorithm id of 0 yields false. The includes are then rehashed in list order with the
        /// stored canonicalization method. True requires equal lengths and equal content; for
        /// example, a 32-byte imprint never matches a 20-byte digest.
        /// </summary>
        public override bool CheckTimestamp(TElClientTSPInfo Info, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
        {
            TElHashFunction hashfun;
            byte[]  tsphash;
            byte[]  hash;
            int     h_alg_id;

            bool result = false;
            tsphash = null;
            hash = null;
            if (Info == null)
                return result;
            h_alg_id = ParseTimestampMessageImprint(Info, ref tsphash);
            if (h_alg_id == 0)
                return result;
            hashfun = new TElHashFunction(h_alg_id, (SBCryptoProv.TElCPParameters)null, Manager, Prov);
            try
            {
                for (int i = 0, stop_ = FIncludes.Count - 1; i <= stop_; i++)
                    FIncludes[i].ProcessIncludeData(FCanonicalizationMethod, hashfun);
                hash = hashfun.Finish();
                // A null array counts as length 0 here.
                result = (tsphash != null ? tsphash.Length : 0) == (hash != null ? hash.Length : 0) && CompareContent(tsphash, hash);
            }
            finally
            {
                FreeAndNil(ref hashfun);
                ReleaseArray(ref tsphash);
                ReleaseArray(ref hash);
            }
            return result;
        }

        /// <summary>
        /// Clears any previous token first, so a failed or skipped request leaves the encapsulated
        /// data empty. The digest of all includes uses the client's own hash algorithm. The
        /// client's return code is passed back, and the token is stored only when that code is 0.
        /// </summary>
        public override int Timestamp(TElCustomTSPClient TSPClient, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
        {
            TElHashFunction hashfun = null;
            byte[] tsphash = null;
            int success = 0;
            byte[] tstoken;
            int    ts_status = 0;

            int result = 0;
            

            if (FEncapsulatedTimestamp == null)
                FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
            SetLength(ref FEncapsulatedTimestamp.FData, 0);
            SetLength(ref tsphash, 0);
            tstoken = null;
            try
            {
                if (TSPClient == null)
                {
                    return result;
                }

                hashfun = new TElHashFunction(TSPClient.HashAlgorithm, (SBCryptoProv.TElCPParameters)null, Manager, Prov);
                try
                {
                    for (int i = 0, stop_ = FIncludes.Count - 1; i <= stop_; i++)
                        FIncludes[i].ProcessIncludeData(FCanonicalizationMethod, hashfun);
                    tsphash = hashfun.Finish();
                }
                finally
                {
                    FreeAndNil(ref hashfun);
                }
                // Success and status outputs are not inspected; only the return code decides
                // whether the token is kept.
                result = TSPClient.Timestamp(tsphash, out success, out ts_status, out tstoken);

                if (result == 0)
                    FEncapsulatedTimestamp.FData = tstoken;
                return result;
            }
            finally
            {
                ReleaseArray(ref tsphash);
                ReleaseArray(ref tstoken);
            }
        }


        public string ID
        {
            get
            {
                return FID;
            }
            set
            {
                FID = value;
            }
        }

        public short CanonicalizationMethod
        {
            get
            {
                return FCanonicalizationMethod;
            }
            set
            {
                FCanonicalizationMethod = value;
            }
        }

        /// <summary>
        /// The getter creates the child on demand; the setter replaces the reference without
        /// freeing the previous object.
        /// </summary>
        public TElXMLEncapsulatedPKIData EncapsulatedTimestamp 
        {
            get
            {
                return GetEncapsulatedTimestamp();
            }

            set
            {
                FEncapsulatedTimestamp = value;
            }
            
        }

        public TElXMLAnyType XMLTimestamp
        {
            get
            {
                return GetXMLTimestamp();
            }

            set
            {
                FXMLTimestamp = value;
            }
        }

        public TElXMLIncludeList Includes
        {
            get
            {
                return FIncludes;
            }
        }

    #endregion
    #region MetaClass Machinery

    public class MetaClass : TElXMLCustomTimestamp.MetaClass
    {
        internal static readonly MetaClass fInstance = new MetaClass();

        public static MetaClass Instance
        {
            get
            {
                return fInstance;
            }
        }

        public override Type ActualType
        {
            get
            {
                return typeof(TElXMLTimestamp_v1_2_2);
            }
        }

        public object @new(  short AVersion  )
        {
            return new TElXMLTimestamp_v1_2_2( AVersion );
        }

        public object @new(  short AVersion,  string AName  )
        {
            return new TElXMLTimestamp_v1_2_2( AVersion, AName );
        }

        public override object @new(  short AVersion,  string AName,  bool SupportedV141 )
        {
            return new TElXMLTimestamp_v1_2_2( AVersion, AName, SupportedV141 );
        }
    }

    public override TElXMLAdESElement.MetaClass GetMetaClass()
    {
        return TElXMLTimestamp_v1_2_2.MetaClass.fInstance;
    }

    #endregion

    }
}
