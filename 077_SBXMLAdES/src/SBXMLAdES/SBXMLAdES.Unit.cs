/*
 * Maps XAdES form and version codes to and from namespace URIs and display strings, and defines
 * the base element type plus a free-form element that keeps copied DOM content. Versions resolve
 * from namespace URIs and back, with unknown input falling to 1.1.1. Forms are compared only after
 * being mapped to the extended numbering. Timestamp loading picks a timestamp class per version
 * and hands the loaded object to a list. Timestamp replies are parsed as CMS directly or, if that
 * fails, through a file-exchange TSP reply. Elements own their cloned DOM nodes and lists own
 * their elements, freeing them on clear, delete and destroy.
 */
using System;
using System.Collections;
using System.Runtime;
using SBXMLDefs;
using SBUtils;
using SBXMLSec;
using SBConstants;
using SBX509;
using SBXMLCore;
using SBStrUtils;
using SBPKCS12;
using SBCRL;
using SBOCSPCommon;
using SBOCSPClient;
using SBTSPClient;
using SBPKCS7;
using SBASN1Tree;
using SBCrypto;
using SBSHA;

namespace SBXMLAdES
{
    public partial class __Global
    {
        /// <summary>
        /// Standard form codes; XAdESFormToExtendedForm maps each of them to a code in the 9–16
        /// range before any comparison is made.
        /// </summary>
        public const short XAdES = 1;
        public const short XAdES_BES = 2;
        public const short XAdES_EPES = 3;
        public const short XAdES_T = 4;
        public const short XAdES_C = 5;
        public const short XAdES_X = 6;
        public const short XAdES_X_L = 7;
        public const short XAdES_A = 8;
        /// <summary>
        /// Extended form codes, compared numerically by XAdESFormGreaterThan and
        /// XAdESFormGreaterOrEqual, so their relative order decides which form counts as higher;
        /// E_X_Long and E_X_L both map back to X_L.
        /// </summary>
        public const short XAdES_E_BES = 9;
        public const short XAdES_E_EPES = 10;
        public const short XAdES_E_T = 11;
        public const short XAdES_E_C = 12;
        public const short XAdES_E_X = 13;
        public const short XAdES_E_X_Long = 14;
        public const short XAdES_E_X_L = 15;
        public const short XAdES_E_A = 16;
        
        /// <summary>
        /// Version codes; GetXAdESVersion, GetXAdESNamespaceURI and GetXAdESReferenceType translate
        /// between these and URIs, falling back to 1.1.1 for unknown input.
        /// </summary>
        public const short XAdES_v1_1_1 = 1;
        public const short XAdES_v1_2_2 = 2;
        public const short XAdES_v1_3_2 = 3;
        public const short XAdES_v1_4_1 = 4;
        
        public const short xqtNone = 1;
        public const short xqtOIDAsURN = 2;
        public const short xqtOIDAsURI = 3;
        
        public const short xemDER = 1;
        public const short xemCER = 2;
        public const short xemBER = 3;
        public const short xemPER = 4;
        public const short xemXER = 5;

        public const short xrtByName = 1;                  // Construction of ResponderID by name.
        public const short xrtByKey = 2;                   // Construction of ResponderID by public key.
        
        /// <summary>
        /// This group starts at zero, unlike the others, so xrttBoth is also the value of a short
        /// that has never been assigned.
        /// </summary>
        public const short xrttBoth = 0;
        public const short xrttRefsOnly = 1;
        public const short xrttSigAndRefs = 2;
        public const short xrttNone = 3;
        
        /// <summary>
        /// Aliases equal in value to the 1.1.1 and 1.3.2 version codes.
        /// </summary>
        public const short XAdESVersion_111 = XAdES_v1_1_1;
        public const short XAdESVersion_132 = XAdES_v1_3_2;
        public const string XMLAdES_111_NS = "http://uri.etsi.org/01903/v1.1.1#";
        public const string XMLAdES_122_NS = "http://uri.etsi.org/01903/v1.2.2#";
        public const string XMLAdES_132_NS = "http://uri.etsi.org/01903/v1.3.2#";
        public const string xmlPKIDataEncodingDER = "http://uri.etsi.org/01903/v1.2.2#DER";
        public const string xmlPKIDataEncodingBER = "http://uri.etsi.org/01903/v1.2.2#BER";
        public const string xmlPKIDataEncodingCER = "http://uri.etsi.org/01903/v1.2.2#CER";
        public const string xmlPKIDataEncodingPER = "http://uri.etsi.org/01903/v1.2.2#PER";
        public const string xmlPKIDataEncodingXER = "http://uri.etsi.org/01903/v1.2.2#XER";
        public const string xmlCTIProofOfOrigin = "http://uri.etsi.org/01903/v1.2.2#ProofOfOrigin";
        public const string xmlCTIProofOfReceipt = "http://uri.etsi.org/01903/v1.2.2#ProofOfReceipt";
        public const string xmlCTIProofOfDelivery = "http://uri.etsi.org/01903/v1.2.2#ProofOfDelivery";
        public const string xmlCTIProofOfSender = "http://uri.etsi.org/01903/v1.2.2#ProofOfSender";
        public const string xmlCTIProofOfApproval = "http://uri.etsi.org/01903/v1.2.2#ProofOfApproval";
        public const string xmlCTIProofOfCreation = "http://uri.etsi.org/01903/v1.2.2#ProofOfCreation";

        public const string SXMLUnsupportedXAdESForm = "XAdES form not supported by this XAdES version.";
        internal const string SXMLInvalidTypeCast = "Invalid type cast";
        internal const string SXMLUnsupportedProperty = "Property not supported in specified XAdES version.";
        internal const string SXMLUnsupportedXAdESVersion = "XAdES version not supported.";
        internal const string SXMLUnsupportedQualifierType = "Qualifier type not supported.";
        internal const string SXMLUnsupportedEncodingMethod = "ASN.1 data encoding method not supported.";
        internal const string SXMLIncludeNoContext = "Include require context.";
        internal const string SXMLIncludeBadContext = "Include has a wrong context.";
        internal const string SXMLNoTSPClientAvailable = "No TSP Client available.";
        
        /// <summary>
        /// Matches the whole URI exactly and case-sensitively; any other string, including null (a
        /// string switch sends it to default) or a URI without the trailing '#', yields
        /// XAdES_v1_1_1, so the result alone can't tell an unknown namespace from 1.1.1.
        /// </summary>
        public static short GetXAdESVersion(string NamespaceURI)
        {
            short Result;
            
            switch (NamespaceURI)
            {
            case "http://uri.etsi.org/01903/v1.1.1#":
                Result = XAdES_v1_1_1;
                break;
            
            case "http://uri.etsi.org/01903/v1.2.2#":
                Result = XAdES_v1_2_2;
                break;
            
            case "http://uri.etsi.org/01903/v1.3.2#":
                Result = XAdES_v1_3_2;
                break;
            
            case "http://uri.etsi.org/01903/v1.4.1#":
                Result = XAdES_v1_4_1;
                break;
            
            default:    
                Result = XAdES_v1_1_1;
                break;
            }
            
            return Result;
        }
        
        /// <summary>
        /// Passes true, so the 1.4.1 code yields its own namespace here, unlike the element
        /// constructors that pass false.
        /// </summary>
        public static string GetXAdESNamespaceURI(short Version)
        {
            return GetXAdESNamespaceURI(Version, true);
        }

        /// <summary>
        /// With SupportedV141 false the 1.4.1 code is downgraded, e.g. (XAdES_v1_4_1, false) gives
        /// the v1.3.2 URI; unknown codes, including 0, give the 1.1.1 URI.
        /// </summary>
        public static string GetXAdESNamespaceURI(short Version, bool SupportedV141)
        {
            string Result;
            
            switch (Version)
            {
            
            case XAdES_v1_1_1:
                Result = "http://uri.etsi.org/01903/v1.1.1#";
                break;
            
            case XAdES_v1_2_2:
                Result = "http://uri.etsi.org/01903/v1.2.2#";
                break;
            
            case XAdES_v1_3_2:
                Result = "http://uri.etsi.org/01903/v1.3.2#";
                break;

            case XAdES_v1_4_1:
                if (SupportedV141)
					Result = "http://uri.etsi.org/01903/v1.4.1#";
				else
					Result = "http://uri.etsi.org/01903/v1.3.2#";
                break;

            default:
                Result = "http://uri.etsi.org/01903/v1.1.1#";
                break;
            }
            
            return Result;
        }
        
        /// <summary>
        /// Type URI for the SignedProperties reference; 1.3.2 and 1.4.1 share one URI without a
        /// version segment, while 1.1.1, 1.2.2 and unknown codes use versioned URIs, unknown
        /// falling back to 1.1.1.
        /// </summary>
        public static string GetXAdESReferenceType(short Version)
        {
            string Result;
            
            switch (Version)
            {
            case XAdES_v1_1_1:
                Result = "http://uri.etsi.org/01903/v1.1.1#SignedProperties";
                break;
            
            case XAdES_v1_2_2:
                Result = "http://uri.etsi.org/01903/v1.2.2#SignedProperties";
                break;
            
            case XAdES_v1_3_2:
                Result = "http://uri.etsi.org/01903#SignedProperties";
                break;

            case XAdES_v1_4_1:
                Result = "http://uri.etsi.org/01903#SignedProperties";
                break;

            default:
                Result = "http://uri.etsi.org/01903/v1.1.1#SignedProperties";
                break;
            }
            
            return Result;
        }
        
        /// <summary>
        /// Unknown codes give "Unknown" instead of throwing.
        /// </summary>
        public static string XAdESVersionToString(short XAdESVersion)
        {
            string Result;
            
            switch (XAdESVersion) 
            {
            case XAdES_v1_1_1:
                Result = "1.1.1";
                break;
            
            case XAdES_v1_2_2:
                Result = "1.2.2";
                break;
            
            case XAdES_v1_3_2:
                Result = "1.3.2";
                break;

            case XAdES_v1_4_1:
                Result = "1.4.1";
                break;

            default:
                Result = "Unknown";
                break;
            }
            
            return Result;
        }
        
        /// <summary>
        /// As with versions, any code outside 1–16 returns "Unknown".
        /// </summary>
        public static string XAdESFormToString(short XAdESForm) 
        {
            string Result;
            
            switch (XAdESForm) 
            {
            case XAdES:
                Result = "XAdES";
                break;
            
            case XAdES_BES:
                Result = "XAdES-BES";
                break;
            
            case XAdES_EPES:
                Result = "XAdES-EPES";
                break;
            
            case XAdES_T:
                Result = "XAdES-T";
                break;
            
            case XAdES_C:
                Result = "XAdES-C";
                break;
            
            case XAdES_X:
                Result = "XAdES-X";
                break;
            
            case XAdES_X_L:
                Result = "XAdES-X-L";
                break;
            
            case XAdES_A:
                Result = "XAdES-A";
                break;
            
            case XAdES_E_BES:
                Result = "XAdES-E-BES";
                break;
            
            case XAdES_E_EPES:
                Result = "XAdES-E-EPES";
                break;
            
            case XAdES_E_T:
                Result = "XAdES-E-T";
                break;
            
            case XAdES_E_C:
                Result = "XAdES-E-C";
                break;
            
            case XAdES_E_X:
                Result = "XAdES-E-X";
                break;
            
            case XAdES_E_X_Long:
                Result = "XAdES-E-X-Long";
                break;

            case XAdES_E_X_L:
                Result = "XAdES-E-X-L";
                break;
            
            case XAdES_E_A:
                Result = "XAdES-E-A";
                break;
            
            default:
                Result = "Unknown";
                break;
            }
            
            return Result;
        }
        
        /// <summary>
        /// Strict order on extended codes, e.g. XAdES_C (5) becomes E_C (12) and XAdES_T (4)
        /// becomes E_T (11), so (C, T) is true; here E_X_L (15) ranks above E_X_Long (14).
        /// </summary>
        public static bool XAdESFormGreaterThan(short XAdESForm, short XAdESForm2)
        {
            return (XAdESFormToExtendedForm(XAdESForm) > XAdESFormToExtendedForm(XAdESForm2));
        }

        /// <summary>
        /// Only the second form is lowered from E_X_L to E_X_Long, so an X-Long form meets an X-L
        /// requirement: (XAdES_E_X_Long, XAdES_X_L) gives 14 &gt;= 14, true, while
        /// XAdESFormGreaterThan(XAdES_E_X_Long, XAdES_X_L) gives 14 &gt; 15, false.
        /// </summary>
        public static bool XAdESFormGreaterOrEqual(short XAdESForm, short XAdESForm2)
        {
            XAdESForm2 = XAdESFormToExtendedForm(XAdESForm2);
            if (XAdESForm2 == XAdES_E_X_L)
                XAdESForm2 = XAdES_E_X_Long;
            return (XAdESFormToExtendedForm(XAdESForm) >= XAdESForm2);
        }
        
        /// <summary>
        /// True for codes 9–16 only; standard codes and unknown values give false.
        /// </summary>
        public static bool IsExtendedXAdESForm(short XAdESForm)
        {
            bool Result;
            switch (XAdESForm)
            {
            case XAdES_E_BES:
            case XAdES_E_EPES:
            case XAdES_E_T:
            case XAdES_E_C:
            case XAdES_E_X:
            case XAdES_E_X_Long:
            case XAdES_E_X_L:
            case XAdES_E_A:
                Result = true;
                break;

            default:
                Result = false;
                break;
            }

            return Result;
        }
        
        /// <summary>
        /// Plain XAdES maps to E_EPES, not E_BES; extended codes and unknown values pass through
        /// unchanged, so applying this twice gives the same result as once.
        /// </summary>
        public static short XAdESFormToExtendedForm(short XAdESForm)
        {
            short Result;
            if (XAdESForm == XAdES)
                Result = XAdES_E_EPES;
            else
            if (XAdESForm == XAdES_BES)
                Result = XAdES_E_BES;
            else
                if (XAdESForm == XAdES_EPES)
                    Result = XAdES_E_EPES;
                else
                    if (XAdESForm == XAdES_T)
                        Result = XAdES_E_T;
                    else
                        if (XAdESForm == XAdES_C)
                            Result = XAdES_E_C;
                        else
                            if (XAdESForm == XAdES_X)
                                Result = XAdES_E_X;
                            else
                                if (XAdESForm == XAdES_X_L)
                                    Result = XAdES_E_X_L;
                                else
                                    if (XAdESForm == XAdES_A)
                                        Result = XAdES_E_A;
                                    else
                                        Result = XAdESForm;
            
            return Result;
        }
        
        /// <summary>
        /// Reverses the mapping above, except that E_X_Long and E_X_L both collapse to X_L and no
        /// code returns plain XAdES, so ToStandard(ToExtended(XAdES)) is XAdES_EPES.
        /// </summary>
        public static short XAdESFormToStandardForm(short XAdESForm)
        {
            short Result;
            if (XAdESForm == XAdES_E_BES)
                Result = XAdES_BES;
            else if (XAdESForm == XAdES_E_EPES)
                Result = XAdES_EPES;
            else if (XAdESForm == XAdES_E_T)
                Result = XAdES_T;
            else if (XAdESForm == XAdES_E_C)
                Result = XAdES_C;
            else if (XAdESForm == XAdES_E_X)
                Result = XAdES_X;
            else if (XAdESForm == XAdES_E_X_Long)
                Result = XAdES_X_L;
            else if (XAdESForm == XAdES_E_X_L)
                Result = XAdES_X_L;
            else if (XAdESForm == XAdES_E_A)
                Result = XAdES_A;
            else
                Result = XAdESForm;

            return Result;            
        }
        
        /// <summary>
        /// Creates the timestamp class for Version, loads it from Element and appends it to
        /// TimestampList, which then holds it; if loading or adding throws, the new object is freed
        /// before the exception is rethrown, so a timestamp that fails to load is not added.
        /// </summary>
        internal static void LoadTimestamp(TElXMLCustomTimestampList TimestampList, TElXMLDOMElement Element, short Version, string Name)
        {
            TElXMLTimestamp T;
            TElXMLTimestamp_v1_2_2 T2;
            TElXMLGenericTimestamp T3;
            object Obj;
            
            switch (Version) {
            case XAdES_v1_1_1:
                T = new TElXMLTimestamp(Version, Name);
                try {
                    T.LoadFromXML(Element);
                    TimestampList.Add(T);
                }
                catch (Exception) {
                    Obj = T;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    throw;
                }
                break;
            
            case XAdES_v1_2_2:
                T2 = new TElXMLTimestamp_v1_2_2(Version, Name);
                try {
                    T2.LoadFromXML(Element);
                    TimestampList.Add(T2);
                }
                catch (Exception) {
                    Obj = T2;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    throw;
                }
                break;
            
            case XAdES_v1_3_2:
            case XAdES_v1_4_1:
                // The third constructor argument is true only for these three names when the
                // element itself is in the 1.4.1 namespace; a 1.4.1 Version with the element in
                // another namespace still gets false.
                if (((Name == "ArchiveTimeStamp") || (Name == "SigAndRefsTimeStampV2") || (Name == "RefsOnlyTimeStampV2"))
                    && (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#"))
                    T3 = new TElXMLGenericTimestamp(Version, Name, true);
				else
                    T3 = new TElXMLGenericTimestamp(Version, Name, false);
                try {
                    T3.LoadFromXML(Element);
                    TimestampList.Add(T3);
                }
                catch (Exception) {
                    Obj = T3;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    throw;
                }
                break;
            
            default:
                // Any version code outside 1–4 is rejected before an object is created.
                throw new EElXMLAdESError(726274, SXMLUnsupportedXAdESVersion);

            }
            
        }

        /// <summary>
        /// Expects Info.MessageImprint to hold one constrained field of type 48 with exactly two
        /// fields: a constrained algorithm identifier of type 48 and a simple field of type 4 whose
        /// content becomes DigestData. Returns the hash algorithm looked up from the identifier's
        /// OID; if the buffer fails to load, the shape differs or the identifier can't be
        /// processed, it returns 0 and leaves DigestData unchanged.
        /// </summary>
        internal static int ParseTimestampMessageImprint(TElClientTSPInfo Info, ref byte[] DigestData)
        {
            TElASN1ConstrainedTag Tag = null;
            TElASN1ConstrainedTag AID = null;
            byte[] IntOid = null;
            byte[] SOid = null;
            byte[] Buffer = null;
            int Result;
            int ResultHashAlg;
            
            ResultHashAlg = 0;
            Tag = TElASN1ConstrainedTag.CreateInstance();
            try {
                Buffer = Info.MessageImprint;
                if (Tag.LoadFromBuffer(Buffer) 
                    && (Tag.Count == 1)
                    && Tag.GetField(0).CheckType(48, true)) 
                {
                    AID = (TElASN1ConstrainedTag)Tag.GetField(0);
                    if ((AID.Count == 2)
                        && AID.GetField(0).CheckType(48, true)
                        && AID.GetField(1).CheckType(4, false)) 
                    {
                        // The OID is used only when this returns 0; the code itself is not passed
                        // on to the caller.
                        Result = SBPKCS7Utils.__Global.ProcessAlgorithmIdentifier(AID.GetField(0),
                            ref IntOid, ref SOid, false);
                        if (Result == 0) 
                        {
                            ResultHashAlg = SBConstants.__Global.GetHashAlgorithmByOID(IntOid);
                            DigestData = ((TElASN1SimpleTag)AID.GetField(1)).Content;
                        }
                    }
                }
            }
            finally {
                // Frees the tag tree and releases the temporary arrays on every path, including an
                // exception from LoadFromBuffer.
                object Obj = Tag;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Tag = null;
                SBUtils.__Global.ReleaseArray(ref IntOid);
                SBUtils.__Global.ReleaseArray(ref SOid);
                SBUtils.__Global.ReleaseArray(ref Buffer);
            }
            
            return ResultHashAlg;
        }

        /// <summary>
        /// Returns parsed timestamp info for Data, or null when it can't be parsed; the caller owns
        /// a non-null result. Data is tried first as CMS, and only after that fails is it read as a
        /// file-exchange TSP reply whose extracted timestamp reply is parsed as CMS instead.
        /// </summary>
        internal static TElClientTSPInfo ParseTimestampInfo(byte[] Data)
        {
            TElClientTSPInfo Info;
            TElFileTSPClientExt Client;
            byte[] TSReply;
            int Status;
            int eServer;
            int Result;
            object Obj;
            
            Info = new TElClientTSPInfo();
            Result = Info.ParseCMS(Data);
            
			// no response could be parsed
			if (Result != 0)
			{
				// maybe file exchange?
				TSReply = SBUtils.__Global.EmptyArray();
				// Both are read after the try/catch, and the catch path may skip ProcessReply's
				// out assignments, so they need starting values; 2 keeps the reply-parsing branch
				// from running in that case.
				eServer = 2;
				Status = 0;
				Client = new TElFileTSPClientExt(null);
				try
				{
					// If this throws, the assignment to Result never happens, so Result keeps the
					// first nonzero ParseCMS code and Info is freed below.
					Result = Client.ProcessReply(Data, out eServer, out Status, out TSReply);
				}
				catch (Exception ex)
				{
					// Rethrown only when the default handler returns true; otherwise the exception
					// is swallowed and the method goes on toward a null result.
					if (SBUtils.__Global.DefaultExceptionHandler(ex))
						throw;
				}
				Obj = Client;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Client = null;
				
				// timestamp reply extracted
				if ((Result == 0) && ((eServer == 0) || (eServer == 1)))
				{
					Result = Info.ParseCMS(TSReply);
				}
				SBUtils.__Global.ReleaseArray(ref TSReply);
				if (Result != 0)
				{
					// still no response could be parsed
					Obj = Info;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Info = null;
				}
            }
            return Info;
        }
}

    /// <summary>
    /// Empty subclass that exposes the __Global members under the name Unit.
    /// </summary>
    public class Unit : __Global
    {
    }

    /// <summary>
    /// Base class for all XAdES elements.
    /// </summary>
    public abstract class TElXMLAdESElement : TElXMLCustomElement
    {
        public class MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();

            public MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get { return fInstance; }
            }

            public virtual System.Type ActualType
            {
                get { return typeof(TElXMLAdESElement); }
            }

            /// <summary>
            /// Not virtual, so subclasses can only hide it with new; only the three-argument form
            /// can be overridden.
            /// </summary>
            public object @new(short AVersion)
            {
                throw new Exception("abstract method");
            }

            public object @new(short AVersion, string AName)
            {
                throw new Exception("abstract method");
            }

            public virtual object @new(short AVersion, string AName, bool SupportedV141)
            {
                throw new Exception("abstract method");
            }
        }

        public virtual MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        /// <summary>
        /// Local name checked on load and used as the tag when saving; in TElXMLAnyType an empty
        /// name means the stored node is saved without a new wrapper.
        /// </summary>
        protected internal string FName;
        /// <summary>
        /// Set once in the constructor from the version; Assign does not copy it, so an assigned
        /// target keeps its own namespace.
        /// </summary>
        protected internal string FNamespaceURI;
        protected internal short FVersion;
        
        public TElXMLAdESElement(short AVersion) : this(AVersion, "", false)
        {
            
        }
        
        public TElXMLAdESElement(short AVersion, string AName) : this(AVersion, AName, false)
        {

        }

        /// <summary>
        /// The one- and two-argument constructors pass false here, so a 1.4.1 element built through
        /// them gets the 1.3.2 namespace.
        /// </summary>
        public TElXMLAdESElement(short AVersion, string AName, bool SupportedV141)
        {
            
            FVersion = AVersion;
            FName = AName;
			FNamespaceURI = __Global.GetXAdESNamespaceURI(FVersion, SupportedV141);
        }
        

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FName);
            SBUtils.__Global.ReleaseString(ref FNamespaceURI);

            base.Destroy();
        }
        

        /// <summary>
        /// Copies only the name; version and namespace stay those of the target, and subclasses
        /// copy their own data after calling this.
        /// </summary>
        public virtual void  Assign(TElXMLAdESElement Source)
        {
            FName = Source.FName;
        }
        

        public short XAdESVersion
        {
            get { return FVersion; }
        }

        public abstract bool IsEmpty();
    }
    
    /// <summary>
    ///  Character data that may contain element markup.
    /// </summary>
    public class TElXMLAnyType : TElXMLAdESElement
    {
        /// <summary>
        /// Deep clone owned by this object; it is freed when replaced, cleared, reassigned or
        /// destroyed.
        /// </summary>
        protected TElXMLDOMNode FValue;
        
        /// <summary>
        /// Frees the current node and takes Value without cloning it, so this object then owns
        /// Value and frees it on Clear or Destroy.
        /// </summary>
        protected void SetValue(TElXMLDOMNode Value)
        {
            object Obj = FValue;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FValue = Value;
        }
        
        public override void Destroy()
        {
            object Obj = FValue;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FValue = null;
            base.Destroy();
        }
        

        /// <summary>
        /// Throws for any source that is not a TElXMLAnyType; otherwise copies the name and
        /// replaces the value with a deep clone, or with null when the source is empty.
        /// </summary>
        public override void Assign(TElXMLAdESElement Source)
        {
            if (!(Source is TElXMLAnyType)) 
                throw new EElXMLAdESError(726275, __Global.SXMLInvalidTypeCast);
            
            base.Assign(Source);
            object Obj = FValue;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FValue = null;
            if ((Source as TElXMLAnyType).FValue != null)
                FValue = (Source as TElXMLAnyType).FValue.CloneNode(true);
        }
        
        /// <summary>
        /// Resets the base state as well as dropping the value, so IsEmpty becomes true.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            object Obj = FValue;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FValue = null;
        }
        
        public override bool IsEmpty()
        {
            return FValue == null;
        }
        
        /// <summary>
        /// Clears first, so a rejected element leaves this object empty. The local name must match
        /// FName ignoring case, and the namespace must equal this object's exactly, so a 1.4.1
        /// element loads only into an object built with SupportedV141 true. The element is kept as
        /// FXMLElement and cloned whole, its own tag included, into FValue.
        /// </summary>
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            
            
            this.Clear();
            if (Element == null)
                throw new EElXMLAdESError(725003, "No XML element available.");
            
            if ((!(Element is TElXMLDOMElement)) || (SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName)) || (Element.NamespaceURI != FNamespaceURI))
                throw new EElXMLAdESError(725009, "Invalid XML element.");
            
            FXMLElement = Element;
            FValue = Element.CloneNode(true);
            
        }
        
        /// <summary>
        /// With a name, a new element in this object's namespace receives clones of FValue's
        /// children, so the stored outer tag is replaced: a loaded
        /// &lt;Foo&gt;a&lt;b/&gt;&lt;/Foo&gt; saves as a new Foo holding "a" and &lt;b/&gt;.
        /// Without a name the stored node is cloned as it is, giving null if it is not an element;
        /// no name and no value also give null.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            
            TElXMLDOMElement Result;
            TElXMLDOMNode Node;
            
            if (Document == null)
                throw new EElXMLAdESError(725002, "No XML document available.");

            if ((FName != null ? FName.Length : 0) > 0)
            {
                Result = Document.CreateElementNS(FNamespaceURI, FName);
                if (FValue != null)
                {
                    Node = FValue.FirstChild;
                    while (Node != null)
                    {
                        Result.AppendChild(Node.CloneNode(true, Document));
                        Node = Node.NextSibling;
                    }
                }
            }
            else if (FValue != null)
            {

                Result = FValue.CloneNode(true, Document) as TElXMLDOMElement;

            }
            else
                Result = null;
            
            FXMLElement = Result;
            return Result;
            
        }
        
        /// <summary>
        /// Setting hands ownership to this object, as SetValue does.
        /// </summary>
        public TElXMLDOMNode Value
        {
            get { return FValue; }
            set { this.SetValue(value); }
        }
        public new class MetaClass : TElXMLAdESElement.MetaClass {
            internal static readonly MetaClass fInstance = new MetaClass();

            public MetaClass() {
            }

            public static new MetaClass Instance
            {
                get { return fInstance; }
            }

            public override System.Type ActualType
            {
                get { return typeof(TElXMLAnyType); }
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLAnyType(AVersion, AName, SupportedV141);
            }

            public new object @new(short AVersion)
            {
                return new TElXMLAnyType(AVersion);
            }
        }
        
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        public TElXMLAnyType(short AVersion) : base(AVersion)
        {
        }
        
        public TElXMLAnyType(short AVersion, string AName) : base(AVersion, AName)
        {
        }

        public TElXMLAnyType(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
        }
    }
    
    /// <summary>
    /// A list of charater data that may contain element markup.
    /// </summary>
    public class TElXMLAnyTypeList : TSBDisposableBase
    {
        /// <summary>
        /// Holds TElXMLAnyType items that this list owns; Delete, Clear and Destroy free them.
        /// </summary>
        protected System.Collections.ArrayList FItems;
        
        protected int GetCount()
        {
            return FItems.Count;
        }
        
        protected TElXMLAnyType GetItem(int Index)
        {
            if ((Index >= 0) && (Index < Count))
                return FItems[Index] as TElXMLAnyType;
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        }
        
        public TElXMLAnyTypeList() : base()
        {
            FItems = new System.Collections.ArrayList();
        }
        

        /// <summary>
        /// Items are freed through Clear before the backing list itself is freed.
        /// </summary>
        public override void Destroy()
        {
            Clear();
            object Obj = FItems;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FItems = null;
            base.Destroy();
        }
        
        /// <summary>
        /// Replaces the contents with copies: each new item is built for AVersion, with the
        /// namespace the one-argument constructor gives, then takes the source item's name and a
        /// deep clone of its value, so no item is shared with Source.
        /// </summary>
        public void Assign(TElXMLAnyTypeList Source, short AVersion)
        {
            Clear();
            
            TElXMLAnyType TempItem;
            
            for (int i = 0; i < Source.FItems.Count; i++)
            {
                TempItem = new TElXMLAnyType(AVersion);
                TempItem.Assign(Source.FItems[i] as TElXMLAnyType);
                FItems.Add(TempItem);
            }
            
        }
        
        /// <summary>
        /// A null item is not stored and -1 is returned in place of an index; otherwise the list
        /// owns AItem from here on.
        /// </summary>
        public int Add(TElXMLAnyType AItem)
        {
            if (AItem != null)
                return FItems.Add(AItem);
            else
                return -1;
        }
        
        /// <summary>
        /// Index may equal Count to append; ArrayList throws ArgumentOutOfRangeException for any
        /// index outside 0..Count.
        /// </summary>
        public void Insert(int Index, TElXMLAnyType AItem)
        {
            FItems.Insert(Index, AItem);
        }
        
        /// <summary>
        /// Frees the item before removing its slot; an out-of-range index raises the library's
        /// bounds error instead of an ArgumentOutOfRangeException.
        /// </summary>
        public void Delete(int Index)
        {
            if ((Index >= 0) && (Index < Count))
            {
                (FItems[Index] as TElXMLAnyType).Free();
                FItems.RemoveAt(Index);
            }
            else
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
        }
        
        /// <summary>
        /// Frees each item and nulls its slot before emptying the list.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < FItems.Count; i++) 
            {
                (FItems[i] as TElXMLAnyType).Free();
                FItems[i] = null;
            }
            
            FItems.Clear();
        }

        public int Count
        {
            get { return GetCount(); }
        }
        
        /// <summary>
        /// Read-only; the list changes only through Add, Insert, Delete, Clear and Assign.
        /// </summary>
        public TElXMLAnyType this[int Index]
        {
            get { return GetItem(Index); }
        }
    }

}
