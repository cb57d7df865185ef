/*
 * Provides an OpenPGP key store client over LDAP that finds, uploads and deletes public keys on a
 * keyserver. Before it searches, adds or removes, it runs a discovery step once. That step reads
 * the root entry's naming contexts and the server's pgpServerInfo entry, then caches the base DN
 * under which keys are stored, the server name and version, and the attribute that holds key data.
 * Searches send a filter string, built from an ID or a typed filter, and load the returned key
 * blobs into a keyring. Adds first try to replace an existing entry and create it only when the
 * server reports that no such object exists.
 */
namespace SBLDAPSKeyserverClient
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Collections;

    using SBTypes;
    using SBUtils;
    using SBStrUtils;
    using SBPGPKeys;
    using SBX509;
    using SBLDAPSCore;
    using SBLDAPSClient;
    using SBPGPUtils;

    /// <summary>
    /// Exception class associated with 
    /// <see cref="TElLDAPSKeyserverClient">TElLDAPSKeyserverClient</see>.
    /// </summary>
    public class EElLDAPSKeyserverClientError : ESecureBlackboxError
    {
        /// <summary>
        /// Every overload passes its arguments unchanged to the matching base constructor, so the
        /// formatting of messages and codes is decided entirely by the base error class.
        /// </summary>
        public EElLDAPSKeyserverClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessageFormat, int Param1)
            : base(AErrorCode, AMessageFormat, Param1)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, AMessageFormat, Param1)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
            : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessage, Exception InnerException)
            : base(AErrorCode, AMessage, InnerException)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, int ASupplErrorCode, string AMessage)
            : base(AErrorCode, ASupplErrorCode, AMessage)
        { }

        public EElLDAPSKeyserverClientError(int AErrorCode, string AMessage)
            : base(AErrorCode, AMessage)
        { }

        public EElLDAPSKeyserverClientError(string AMessage)
            : base(AMessage)
        { }
    }

    /// <summary>
    /// Attributes a typed search filter can test; AddCondition maps each member to the schema name
    /// prefixed with "pgp", for example lkaSubKeyID32 becomes pgpSubKeyID32.
    /// </summary>
    public enum TSBLDAPSKeyserverAttribute
    {
        lkaCertID, lkaDisabled, lkaKeyID, lkaKeyType, lkaUserID,
        lkaKeyCreateTime, lkaSignerID, lkaRevoked, lkaSubKeyID,
        lkaSubKeyID32, lkaKeySize, lkaKeyExpireTime, 
    }

    public class __Global
    {
        /// <summary>
        /// The "%s" in the wrong-parameter message is filled with the rejected ID that is passed as
        /// the exception parameter.
        /// </summary>
        public const string SUnknownBaseKeyspaceDN = "Can not get base keyspace DN";
        public const string SWrongSearchParam = "Wrong search parameter (%s)";
        public const string SNoSearchConditions = "Can not use search filter without conditions";

        /// <summary>
        /// Error codes passed as AErrorCode when the client throws: missing base DN after
        /// discovery, an ID whose shape cannot be classified, and a typed filter with no
        /// conditions.
        /// </summary>
        public const int SB_LDAP_KEYSERVER_CLIENT_ERROR_BASE = 0x0;
        public const int SB_LDAP_KEYSERVER_CLIENT_NO_BASE_DN = 0x1;
        public const int SB_LDAP_KEYSERVER_WRONG_SEARCH_PARAM = 0x2;
        public const int SB_LDAP_KEYSERVER_NO_SEARCH_CONDITIONS = 0x3;
    }

    /// <summary>
    /// Inherits the message and error constants, so they can also be reached under this name.
    /// </summary>
    public class Unit : __Global
    {
    }

    /// <summary>
    /// Classification produced by DetectSearchIDType: an ID containing '@' after its first
    /// character, an 8-character ID, or a 16-character ID.
    /// </summary>
    internal enum TSBSearchRequestType
    {

        srtEmail, srtShortID, srtLongID

    } // enum TSBSearchRequestType


    /// <summary>
    /// The class representing a search filter used by 
    /// <see cref="TElLDAPSKeyserverClient.Search">TElLDAPSKeyserverClient.Search</see>
    /// method of the 
    /// <see cref="TElLDAPSKeyserverClient">TElLDAPSKeyserverClient</see> class.
    /// </summary>
    public class TElLDAPSKeyserverSearchFilter : TElLDAPSSearchFilter
    {
        public TElLDAPSKeyserverSearchFilter()
        {}

        /// <summary>
        /// Convenience constructor that creates the filter with a single condition already added.
        /// </summary>
        public TElLDAPSKeyserverSearchFilter(TSBLDAPSLogicalOperator LogicalOperator, TSBLDAPSKeyserverAttribute Attribute, TSBLDAPSEquality Equality, string Value)
        {
	        AddCondition(LogicalOperator, Attribute, Equality, Value);
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        /// Translates the enum member to its LDAP attribute name and hands the condition to the
        /// base filter, which renders it in ToString. Value defaults to an empty string.
        /// </summary>
        public void AddCondition(TSBLDAPSLogicalOperator LogicalOperator, TSBLDAPSKeyserverAttribute Attribute, TSBLDAPSEquality Equality, string Value = "")
        {   
            string Attr = null;
            switch (Attribute)
            {
                case TSBLDAPSKeyserverAttribute.lkaCertID:
                    Attr = "pgpCertID";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaDisabled:
                    Attr = "pgpDisabled";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaKeyID:
                    Attr = "pgpKeyID";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaKeyType:
                    Attr = "pgpKeyType";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaUserID:
                    Attr = "pgpUserID";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaKeyCreateTime:
                    Attr = "pgpKeyCreateTime";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaSignerID:
                    Attr = "pgpSignerID";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaRevoked:
                    Attr = "pgpRevoked";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaSubKeyID:
                    Attr = "pgpSubKeyID";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaSubKeyID32:
                    Attr = "pgpSubKeyID32";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaKeySize:
                    Attr = "pgpKeySize";
                    break;
                case TSBLDAPSKeyserverAttribute.lkaKeyExpireTime:
                    Attr = "pgpKeyExpireTime";
                    break;
            }; // switch

			// The base class receives the translated name. A value outside the enum leaves Attr
			// null here.
			base.AddCondition(LogicalOperator, Attr, Equality, Value);
			
			SBUtils.__Global.ReleaseString(ref Attr);
        }

    } // class TElLDAPSKeyserverSearchFilter


    /// <summary>
    /// Provides LDAP keyserver protocol support.
    /// </summary>
    /// <remarks>
    /// <para>The class implements communications with the keyservers compatible 
    /// with the protocol (SKS, PGP Keyserver, etc.).</para>
    /// </remarks>
    [ToolboxItem(true)]
    [PopulateAsyncMethods(true)]
    public class TElLDAPSKeyserverClient : TElLDAPSClient
    {  
        private string FPGPKeyStr;
        private string FBaseKeyspaceDN;
        private string FServerSoftwareName;
        private string FServerSoftwareVersion;
        private int FKeySearchRetryCount;
        private bool FIncludeSubkeys;
        private bool FIncludeDisabledKeys;
        private bool FIncludeRevokedKeys;

        /// <summary>
        /// Adapts the library's object-typed FreeAndNil to strongly typed references. The result is
        /// written back so that the caller's variable ends up with whatever the helper leaves in
        /// it.
        /// </summary>
        private static void FreeAndNil<T>(ref T Obj) where T : class
        {
            object Tmp = Obj;
            SBUtils.__Global.FreeAndNil(ref Tmp);
            Obj = (T)Tmp;
        }

        /// <summary>
        /// Escapes characters that are special in LDAP search filters as a backslash followed by
        /// two hex digits. For example, a*(b becomes a\2a\28b. Null and empty input are returned as
        /// they are. Only the value is escaped; the caller adds the attribute name and parentheses.
        /// </summary>
        private static string EscapeFilterValue(string Value)
        {
            if (string.IsNullOrEmpty(Value))
                return Value;

            StringBuilder Builder = new StringBuilder(Value.Length);
            foreach (char C in Value)
            {
                switch (C)
                {
                    case '\\':
                        Builder.Append("\\5c");
                        break;
                    case '*':
                        Builder.Append("\\2a");
                        break;
                    case '(':
                        Builder.Append("\\28");
                        break;
                    case ')':
                        Builder.Append("\\29");
                        break;
                    case '\0':
                        Builder.Append("\\00");
                        break;
                    default:
                        Builder.Append(C);
                        break;
                }
            }
            return Builder.ToString();
        }
        
        /// <summary>
        /// Discovers and caches the keyspace base DN plus server name and version; it does nothing
        /// once a base DN is known. It first reads namingContexts from the root entry (empty DN,
        /// base scope). If the root entry is returned, it probes cn=pgpServerInfo under each
        /// context. If not, it reads cn=pgpServerInfo directly, using the unprefixed attribute
        /// names. It throws if no base DN was found, so every public operation that calls it fails
        /// early on a server without this schema.
        /// </summary>
        private void FindBaseKeyspaceDN()
        {
            TElLDAPResponse SearchResult = null;
            TElLDAPResponse ActualSearchResult = null;
            TElLDAPPartialAttribute NamingContexts = null;
            TElLDAPPartialAttribute Attr = null;
            int I;

            if (!SBStrUtils.__Global.StringIsEmpty(FBaseKeyspaceDN))
                return ;

            try
            {
                // The root entry is read with an empty DN and an empty filter, asking only for
                // namingContexts.
                SearchResult = Search("", TSBLDAPScope.scBase, "", new [] { "namingContexts" }, false);

                if (SearchResult != null && SearchResult.Count > 0)
                {
                    NamingContexts = (SearchResult[0] as TElLDAPSearchEntryMessage).get_ByType("namingContexts");
                    if (NamingContexts.Count > 0)
                    {
                        // The naming contexts are tried in order. The first context whose
                        // pgpServerInfo entry yields pgpBaseKeySpaceDN ends the loop, so later
                        // contexts are never queried.
                        for (I = 0; I <= NamingContexts.Count - 1; I++)
                        {
                            try
                            {
                                // Asks for the prefixed attribute names. Each attribute is copied
                                // only if present, so a server without pgpSoftware leaves the
                                // cached name unchanged.
                                ActualSearchResult = Search("cn=pgpServerInfo," + NamingContexts[I].ToString(), TSBLDAPScope.scBase, "", new [] { "pgpBaseKeySpaceDN", "pgpVersion", "pgpSoftware" }, false);

                                if (ActualSearchResult != null && ActualSearchResult.Count > 0)
                                {
                                    Attr = (ActualSearchResult[0] as TElLDAPSearchEntryMessage).get_ByType("pgpBaseKeySpaceDN");
                                    if (Attr.Count > 0)
                                        FBaseKeyspaceDN = Attr[0].ToString();
                                    Attr = (ActualSearchResult[0] as TElLDAPSearchEntryMessage).get_ByType("pgpVersion");
                                    if (Attr.Count > 0)
                                        FServerSoftwareVersion = Attr[0].ToString();
                                    Attr = (ActualSearchResult[0] as TElLDAPSearchEntryMessage).get_ByType("pgpSoftware");
                                    if (Attr.Count > 0)
                                        FServerSoftwareName = Attr[0].ToString();
                                }
                            }
                            catch (EElLDAPSClientError E)
                            {
                                // A missing pgpServerInfo under one context is expected; the loop
                                // moves on to the next context, and the finally block still frees
                                // the result. Any other LDAP error aborts discovery.
                                if (NoSuchObject(E))
                                    continue;
                                else
                                    throw;
                            }
                            finally
                            {
                                FreeAndNil(ref ActualSearchResult);
                            }

                            // The loop stops only on a non-empty base DN; version and name found
                            // in a context without a base DN stay cached while the search
                            // continues.
                            if (!SBStrUtils.__Global.StringIsEmpty(FBaseKeyspaceDN))
                                break;
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Used when the root entry returns nothing: a single probe at the fixed DN
                        // cn=pgpServerInfo with unprefixed attribute names.
                        ActualSearchResult = Search("cn=pgpServerInfo", TSBLDAPScope.scBase, "", new [] { "baseKeySpaceDN", "version", "software" }, false);
                        if (ActualSearchResult != null && ActualSearchResult.Count > 0)
                        {
                            Attr = (ActualSearchResult[0] as TElLDAPSearchEntryMessage).get_ByType("baseKeySpaceDN");
                            if (Attr.Count > 0)
                                FBaseKeyspaceDN = Attr[0].ToString();
                            Attr = (ActualSearchResult[0] as TElLDAPSearchEntryMessage).get_ByType("version");
                            if (Attr.Count > 0)
                            {
                                FServerSoftwareVersion = Attr[0].ToString();
                                try 
                                {
                                    // A numeric version above zero switches the key attribute to
                                    // pgpKeyV2 for all later searches and uploads. For example,
                                    // "2" switches it, while "0" keeps pgpKey. A non-numeric
                                    // version raises from StrToInt, and DefaultExceptionHandler
                                    // decides whether that error propagates or is ignored.
                                    if (SBStrUtils.__Global.StrToInt(Attr[0].ToString()) > 0)
                                        FPGPKeyStr = "pgpKeyV2";
                                }
                                catch (Exception E)
                                {
	                                if (SBUtils.__Global.DefaultExceptionHandler(E))
	                                {
		                                throw;
	                                }
                                }
                            }
                            Attr = (ActualSearchResult[0] as TElLDAPSearchEntryMessage).get_ByType("software");
                            if (Attr.Count > 0)
                                FServerSoftwareName = Attr[0].ToString();

                        }
                    }
                    finally
                    {
                        FreeAndNil(ref ActualSearchResult);
                    }
                }
            }
            finally
            {
                FreeAndNil(ref SearchResult);
            }

            // Reached when no branch produced a base DN, including the case where the root entry
            // had no namingContexts values.
            if (SBStrUtils.__Global.StringIsEmpty(FBaseKeyspaceDN))
                throw new EElLDAPSKeyserverClientError(__Global.SB_LDAP_KEYSERVER_CLIENT_NO_BASE_DN, __Global.SUnknownBaseKeyspaceDN);
        }

        /// <summary>
        /// Runs discovery if needed and then checks for the product string anywhere in the reported
        /// software name. BuildAttrs uses the result to decide whether to add pgpSubKeyID32.
        /// </summary>
        private bool IsPGPUniversalServer()
        {
            FindBaseKeyspaceDN();

            return SBStrUtils.__Global.StringIndexOf(FServerSoftwareName, "PGP Universal Server") >= 0;
        }

        /// <summary>
        /// Classifies an ID by shape only. The '@' test comes first and needs the character after
        /// index 0. Otherwise the length decides: 16 characters means a long ID, 8 characters means
        /// a short ID, and anything else, including null, throws with the ID in the message. The
        /// characters are not checked to be hex, and the ref argument is not changed.
        /// </summary>
        private TSBSearchRequestType DetectSearchIDType(ref string ID)
        {
            TSBSearchRequestType Result;

            if (SBStrUtils.__Global.StringIndexOf(ID, '@') > 0)
                Result = TSBSearchRequestType.srtEmail;
            else if (ID != null && ID.Length == 16)
                Result = TSBSearchRequestType.srtLongID;
            else if (ID != null && ID.Length == 8)
                Result = TSBSearchRequestType.srtShortID;
            else
                throw new EElLDAPSKeyserverClientError(__Global.SB_LDAP_KEYSERVER_WRONG_SEARCH_PARAM, __Global.SWrongSearchParam, ID);

            return Result;
        }

        /// <summary>
        /// Runs the filter under the base DN with subtree scope and asks only for the key
        /// attribute. An empty result is retried until FKeySearchRetryCount attempts are used up.
        /// For example, with the default of 2, two empty replies produce an empty keyring. The
        /// first non-empty reply ends the loop. LDAP exceptions are not retried and propagate. Keys
        /// are collected in a private keyring and exported into the caller's keyring only after the
        /// loop succeeds.
        /// </summary>
        private void SearchKey(TElPGPKeyring KeyRing, string FilterStr)
        {
            TElLDAPResponse SearchResult = null;
            MemoryStream S = null;
            byte[] Buf;
            TElPGPKeyring Keyring2 = null;
            int I;
            int ErrCount;

            ErrCount = FKeySearchRetryCount;
            try
            {
                Keyring2 = new TElPGPKeyring();

                // A retry count of zero or less skips searching altogether, and an empty keyring
                // is exported.
                while (ErrCount > 0)
                {
                    try
                    {
                        SearchResult = Search(FBaseKeyspaceDN, TSBLDAPScope.scSubTree, FilterStr, new [] { FPGPKeyStr }, false);

                        if (SearchResult != null && SearchResult.Count > 0)
                        {
                            for (I = 0; I <= SearchResult.Count - 1; I++)
                            {
                                try
                                {
                                    // Only the first value of the key attribute in each entry is
                                    // loaded. Entries are loaded in server order into the same
                                    // temporary keyring.
                                    Buf = ((SearchResult[I] as TElLDAPSearchEntryMessage).get_ByType(FPGPKeyStr)[0].Value);
                                    S = new MemoryStream(Buf);
                                    Keyring2.Load(S, null, false);
                                }
                                finally
                                {
                                    FreeAndNil(ref S);
                                }
                            }

                            break;
                        }
                        else
                            ErrCount--;
                    }
                    finally
                    {
                        FreeAndNil(ref SearchResult);
                    }
                }

                Keyring2.ExportTo(KeyRing);
            }
            finally
            {
                FreeAndNil(ref Keyring2);
            }
        }

        /// <summary>
        /// LDAP result code 32 is noSuchObject. The client error stores it in SupplErrorCode, and
        /// discovery and Add treat that case as "entry absent".
        /// </summary>
        private bool NoSuchObject(EElLDAPSClientError Ex)
        {
            return Ex.SupplErrorCode == 32;
        }

        /// <summary>
        /// Renders LDAP GeneralizedTime as a 4-digit year followed by 2-digit month, day, hour,
        /// minute and second, then "Z". The DateTime fields are written as they are, without
        /// checking or converting its Kind.
        /// </summary>
        private string DateTime2LDAPTime(DateTime DT)
        {
            return string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}Z", DT.Year, DT.Month, DT.Day, DT.Hour, DT.Minute, DT.Second);
        }

        /// <summary>
        /// Builds the full attribute set of a pgpKeyInfo entry for one public key, with every
        /// attribute tagged with the given modify operation. Add calls it twice, once for creating
        /// and once for replacing. The returned attributes belong to the caller, which frees them.
        /// Only the ArrayList that collects them is freed here.
        /// </summary>
        private TElLDAPPartialAttribute[] BuildAttrs(TElPGPPublicKey Key, TSBLDAPModifyOperation Operation)
        {
            ArrayList Attrs;
            MemoryStream keyStr;
            TElLDAPPartialAttribute Attr;
            string BitsStr;
            byte[] KeyID = new byte[8];
            int I;
            TElLDAPPartialAttribute[] Result;

            Attrs = new ArrayList();

            try
            {
                // The bit count is zero-padded to five digits, so 2048 becomes "02048".
                BitsStr = string.Format("{0:D5}", ((TElPGPCustomPublicKey)Key).BitsInKey);
                if (BitsStr[0] == ' ')
                {
                    BitsStr.Remove(0, 1);
                    BitsStr = "0" + BitsStr;
                }

                KeyID = ((TElPGPCustomPublicKey)Key).KeyID();

                Attrs.Add(SBLDAPSCore.__Global.AttrFromString("objectClass", "pgpKeyInfo", Operation));
                Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpDisabled", "0", Operation));
                // The certificate ID uses the KeyID2Str form with false and the key ID uses the
                // form with true. These are the forms that Search matches for 16-character and
                // 8-character IDs, and that both Remove methods use in the DN.
                Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpCertID", SBPGPUtils.__Global.KeyID2Str(KeyID, false), Operation));
                Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpKeyID", SBPGPUtils.__Global.KeyID2Str(KeyID, true), Operation));
                Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpKeyCreateTime", DateTime2LDAPTime(((TElPGPCustomPublicKey)Key).Timestamp), Operation));
                Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpKeySize", BitsStr, Operation));

                // Expires is a count of days added to the creation time. For example, a value of
                // 365 stores the creation time plus 365 days. A value of zero or less stores the
                // fixed epoch value instead.
                if (((TElPGPCustomPublicKey)Key).Expires > 0)
                    Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpKeyExpireTime", DateTime2LDAPTime(((TElPGPCustomPublicKey)Key).Timestamp.AddDays((double)((TElPGPCustomPublicKey)Key).Expires)), Operation));
                else
                    Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpKeyExpireTime", "19700101000000Z", Operation));

                if (((TElPGPCustomPublicKey)Key).Revoked)
                    Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpRevoked", "1", Operation));
                else
                    Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpRevoked", "0", Operation));

                // OpenPGP public-key algorithm IDs 1, 2 and 3 are the RSA variants. Every other
                // algorithm is labelled DSS/DH.
                switch (((TElPGPCustomPublicKey)Key).PublicKeyAlgorithm)
                {
                    case 1:
                    case 2:
                    case 3:
                        Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpKeyType", "RSA", Operation));
                        break;
                    default:
                        Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpKeyType", "DSS/DH", Operation));
                        break;
                }

                // pgpSignerID is multi-valued, with the short form of each signature's signer key
                // ID.
                if (((TElPGPCustomPublicKey)Key).SignatureCount > 0)
                {
                    Attr = new TElLDAPPartialAttribute("pgpSignerID", Operation);
                    for (I = 0; I <= ((TElPGPCustomPublicKey)Key).SignatureCount - 1; I++)
                    {
                        KeyID = ((TElPGPCustomPublicKey)Key).get_Signatures(I).SignerKeyID();
                        Attr.Add(SBUtils.__Global.BytesOfString(SBPGPUtils.__Global.KeyID2Str(KeyID, true)));
                    }
                    Attrs.Add(Attr);
                }
                else
                {
                    // With no signatures the loop above never ran, so KeyID still holds the key's
                    // own ID, and its long form is stored as the single signer value.
                    Attrs.Add(SBLDAPSCore.__Global.AttrFromString("pgpSignerID", SBPGPUtils.__Global.KeyID2Str(KeyID, false), Operation));
                }

                if (Key.UserIDCount > 0)
                {
                    Attr = new TElLDAPPartialAttribute("pgpUserID", Operation);
                    for (I = 0; I <= Key.UserIDCount - 1; I++)
                        Attr.Add(SBUtils.__Global.BytesOfString(Key.get_UserIDs(I).Name));
                    Attrs.Add(Attr);
                }

                // Subkey IDs are stored in long form as pgpSubKeyID, which is what an ID search
                // with IncludeSubkeys and a 16-character ID matches.
                if (Key.SubkeyCount > 0)
                {
                    Attr = new TElLDAPPartialAttribute("pgpSubKeyID", Operation);
                    for (I = 0; I <= Key.SubkeyCount - 1; I++)
                    {
                        KeyID = ((TElPGPCustomPublicKey)Key.get_Subkeys(I)).KeyID();
                        Attr.Add(SBUtils.__Global.BytesOfString(SBPGPUtils.__Global.KeyID2Str(KeyID, false)));
                    }
                    Attrs.Add(Attr);
                }
                keyStr = new MemoryStream();
                try
                {
                    Key.SaveToStream(keyStr, true);
                    // The stream's buffer can be larger than the data written, so exactly Length
                    // bytes are copied into the attribute named by FPGPKeyStr, pgpKey or pgpKeyV2.
                    Attrs.Add(SBLDAPSCore.__Global.AttrFromBuffer(FPGPKeyStr, SBUtils.__Global.CloneArray(SBUtils.__Global.GetMemoryStreamBuffer(keyStr), 0, (int)keyStr.Length), Operation));
                }
                finally
                {
                    FreeAndNil(ref keyStr);
                }

                // For that server the short subkey IDs are also stored as pgpSubKeyID32, which
                // 8-character subkey searches match. Discovery results are cached, so the second
                // BuildAttrs call from Add causes no further queries.
                if (IsPGPUniversalServer() && Key.SubkeyCount > 0)
                {
                    Attr = new TElLDAPPartialAttribute("pgpSubKeyID32", Operation);
                    for (I = 0; I<= Key.SubkeyCount - 1; I++)
                    {
                        KeyID = ((TElPGPCustomPublicKey)Key.get_Subkeys(I)).KeyID();
                        Attr.Add(SBUtils.__Global.BytesOfString(SBPGPUtils.__Global.KeyID2Str(KeyID, true)));
                    }
                    Attrs.Add(Attr);
                }

                Result = new TElLDAPPartialAttribute[Attrs.Count];
                for (I = 0; I <= Attrs.Count - 1; I++)
                    Result[I] = Attrs[I] as TElLDAPPartialAttribute;
            }
            finally
            {
                FreeAndNil(ref Attrs);
                BitsStr = "";
            }

            return Result;
        }

        /// <summary>
        /// Property getters for the server name and version run discovery first. Reading them can
        /// therefore cause LDAP traffic, or throw when no base DN exists.
        /// </summary>
        private string GetServerSoftwareName()
        {
            FindBaseKeyspaceDN();
            return FServerSoftwareName;
        }

        private string GetServerSoftwareVersion()
        {
            FindBaseKeyspaceDN();
            return FServerSoftwareVersion;
        }

        /// <summary>
        /// Defaults: key data is read from pgpKey until discovery finds a version server, each
        /// search makes up to two attempts, and ID searches exclude subkeys, disabled keys and
        /// revoked keys.
        /// </summary>
        public TElLDAPSKeyserverClient()
        {
            FBaseKeyspaceDN = "";
            FPGPKeyStr = "pgpKey";
            FKeySearchRetryCount = 2;
            FIncludeSubkeys = false;
            FIncludeDisabledKeys = false;
            FIncludeRevokedKeys = false;
        }

        /// <summary>
        /// Clears the cached discovery results and the key attribute name before base cleanup.
        /// </summary>
        public override void Destroy()
        {
            FBaseKeyspaceDN = "";
            FPGPKeyStr = "";
            FServerSoftwareName = "";
            FServerSoftwareVersion = "";
            base.Destroy();
        }

        /// <summary>
        /// Returns a new unowned keyring filled by the ID search below. Errors from discovery or
        /// the search propagate.
        /// </summary>
        public TElPGPKeyring Search(string ID)
        {
            FindBaseKeyspaceDN();

            TElPGPKeyring Result = new TElPGPKeyring((Component)null);
            Search(ref Result, ID);
            return Result;
        }

        /// <summary>
        /// Builds an LDAP filter from a key ID or an e-mail fragment and loads the matches into
        /// KeyRing. The ref keyring is filled in place and never replaced.
        /// </summary>
        public void Search(ref TElPGPKeyring KeyRing, string ID)
        {
            string FilterStr = null;
            string SearchID;
            TSBSearchRequestType IDType;

            FindBaseKeyspaceDN();

            SearchID = ID;

            // remove '0x'
            if (SBStrUtils.__Global.StringIndexOf(SearchID, "0x") == 0)
            {
                // A leading "0x" is dropped before classification, so "0x1234ABCD" is treated as
                // the 8-character short ID "1234ABCD".
                SearchID = SBStrUtils.__Global.StringRemove(SearchID, 0, 2);
            }

            // An AND group is opened only when at least one exclusion term will follow. FilterStr
            // starts null, and C# string concatenation treats null as empty, so the result is
            // "(&".
            if (!FIncludeDisabledKeys || !FIncludeRevokedKeys)
                FilterStr += "(&";

            // Classification uses the unescaped ID, so escaping cannot change its length-based
            // type. Escaping happens before the value is inserted into the filter.
            IDType = DetectSearchIDType(ref SearchID);
            SearchID = EscapeFilterValue(SearchID);

            switch (IDType)
            {
                case TSBSearchRequestType.srtEmail:
                    // E-mail searches are substring matches on any user ID, so "bob" style
                    // fragments match every user ID that contains them.
                    FilterStr = FilterStr + "(pgpUserID=*" + SearchID + "*)";
                    break;
                case TSBSearchRequestType.srtShortID:
                    if (FIncludeSubkeys)
                        FilterStr = FilterStr + "(|(pgpKeyID=" + SearchID + ")(pgpSubKeyID32=" + SearchID + "))";
                    else
                        FilterStr = FilterStr + "(pgpKeyID=" + SearchID + ")";
                    break;
                case TSBSearchRequestType.srtLongID:
                    if (FIncludeSubkeys)
                        FilterStr = FilterStr + "(|(pgpCertID=" + SearchID + ")(pgpSubKeyID=" + SearchID + "))";
                    else
                        FilterStr = FilterStr + "(pgpCertID=" + SearchID + ")";
                    break;
            } // switch

            if (!FIncludeDisabledKeys)
                FilterStr += "(pgpDisabled=0)";

            if (!FIncludeRevokedKeys)
                FilterStr += "(pgpRevoked=0)";

            // Closes the AND group. With defaults and the ID 1234ABCD, the finished filter is
            // (&(pgpKeyID=1234ABCD)(pgpDisabled=0)(pgpRevoked=0)). With both Include flags set, it
            // is just (pgpKeyID=1234ABCD).
            if (!FIncludeDisabledKeys || !FIncludeRevokedKeys)
                FilterStr += ")";

            SearchKey(KeyRing, FilterStr);
			
			FilterStr = "";
			SearchID = "";
        }

        /// <summary>
        /// The empty-filter check runs before discovery, so an empty filter fails without any
        /// network traffic. The filter's own string is sent as it is; the Include properties do not
        /// add terms to it.
        /// </summary>
        public TElPGPKeyring Search(TElLDAPSKeyserverSearchFilter Filter)
        {
            if (Filter.IsEmpty)
                throw new EElLDAPSKeyserverClientError(__Global.SB_LDAP_KEYSERVER_NO_SEARCH_CONDITIONS, __Global.SNoSearchConditions);

            FindBaseKeyspaceDN();
            TElPGPKeyring Result = new TElPGPKeyring((Component)null);
            SearchKey(Result, Filter.ToString());

            return Result;
        }

        /// <summary>
        /// Same checks as the overload above, but the results go into the caller's keyring instead
        /// of a new one.
        /// </summary>
        public void Search(ref TElPGPKeyring KeyRing, TElLDAPSKeyserverSearchFilter Filter)
        {
            if (Filter.IsEmpty)
                throw new EElLDAPSKeyserverClientError(__Global.SB_LDAP_KEYSERVER_NO_SEARCH_CONDITIONS, __Global.SNoSearchConditions);

            FindBaseKeyspaceDN();
            SearchKey(KeyRing, Filter.ToString());
        }

        /// <summary>
        /// Deletes the entry whose DN is the key's long certificate ID under the base DN, the same
        /// DN that Add writes to.
        /// </summary>
        public void Remove(TElPGPPublicKey Key)
        {
            byte[] KeyID = new byte[8];

            FindBaseKeyspaceDN();
            KeyID = ((TElPGPCustomPublicKey)Key).KeyID();
            base.Remove("pgpCertID=" + SBPGPUtils.__Global.KeyID2Str(KeyID, false) + "," + FBaseKeyspaceDN);
        }

        /// <summary>
        /// Accepts only a 16-character long ID, with an optional leading "0x". The error message
        /// reports the ID as passed in, prefix included. The ID is placed in the DN without
        /// escaping.
        /// </summary>
        public override void Remove(string KeyID)
        {
            FindBaseKeyspaceDN();

            string TempKeyID = KeyID;
            if (SBStrUtils.__Global.StringIndexOf(TempKeyID, "0x") == 0)
                TempKeyID = SBStrUtils.__Global.StringRemove(TempKeyID, 0, 2);

            if (TempKeyID == null || TempKeyID.Length != 16)
                throw new EElLDAPSKeyserverClientError(__Global.SB_LDAP_KEYSERVER_WRONG_SEARCH_PARAM, __Global.SWrongSearchParam, KeyID);

            base.Remove("pgpCertID=" + TempKeyID + "," + FBaseKeyspaceDN);

            TempKeyID = "";
        }

        /// <summary>
        /// Uploads a key as an upsert. It first replaces the attributes of the existing pgpCertID
        /// entry. Only when the server answers noSuchObject does it create the entry with the
        /// add-tagged attributes. Any other modify error propagates, and no add is attempted.
        /// </summary>
        public void Add(TElPGPPublicKey Key)
        {
			TElLDAPPartialAttribute[] AddAttrs = null;
			TElLDAPPartialAttribute[] ModAttrs = null;
            bool NeedAdd;
            string ObjectDN = null;
            byte[] KeyID = new byte[8];

            FindBaseKeyspaceDN();
            try
            {
                NeedAdd = false;
                // Both attribute sets are built before any request, so a failure while building
                // them happens before anything is written.
                AddAttrs = BuildAttrs(Key, TSBLDAPModifyOperation.moAdd);
                ModAttrs = BuildAttrs(Key, TSBLDAPModifyOperation.moReplace);
                KeyID = ((TElPGPCustomPublicKey)Key).KeyID();

                ObjectDN = "pgpCertID=" + SBPGPUtils.__Global.KeyID2Str(KeyID, false) + "," + FBaseKeyspaceDN;

                try
                {
                    Modify(ObjectDN, ModAttrs);
                }
                catch (EElLDAPSClientError Ex)
                {
                    if (NoSuchObject(Ex))
                        NeedAdd = true;
                    else
                        throw;
                }

                if (NeedAdd)
                    Add(ObjectDN, AddAttrs);
            }
			finally
			{
				// Each attribute built by BuildAttrs is freed here, and then the arrays themselves
				// are released. This runs on success and on failure alike.
				if (AddAttrs != null)
				{
					for (int i = 0; i < AddAttrs.Length; i++)
					{
						FreeAndNil(ref AddAttrs[i]);
					}
				}

				if (ModAttrs != null)
				{
					for (int i = 0; i < ModAttrs.Length; i++)
					{
						FreeAndNil(ref ModAttrs[i]);
					}
				}
				
				SBLDAPSCore.__Global.ReleaseAttributes(ref AddAttrs);
				SBLDAPSCore.__Global.ReleaseAttributes(ref ModAttrs);
				
				SBUtils.__Global.ReleaseString(ref ObjectDN);
			}
        }

        public string ServerSoftwareName
        {
            get
            {
                return GetServerSoftwareName();
            }
        }

        public string ServerSoftwareVersion
        {
            get
            {
                return GetServerSoftwareVersion();
            }
        }

        /// <summary>
        /// Number of search attempts made while the server returns no entries. Zero or less means
        /// no query is sent.
        /// </summary>
        public int KeySearchRetryCount
        {
            get
            {
                return FKeySearchRetryCount;
            }
            set
            {
                FKeySearchRetryCount = value;
            }
        }

        /// <summary>
        /// Affects only searches by ID string: short IDs also match pgpSubKeyID32, and long IDs
        /// also match pgpSubKeyID.
        /// </summary>
        public bool IncludeSubkeys
        {
            get
            {
                return FIncludeSubkeys;
            }
            set
            {
                FIncludeSubkeys = value;
            }
        }

        /// <summary>
        /// When false, ID searches add (pgpDisabled=0). Searches with a typed filter ignore this
        /// setting.
        /// </summary>
        public bool IncludeDisabledKeys
        {
            get
            {
                return FIncludeDisabledKeys;
            }
            set
            {
                FIncludeDisabledKeys = value;
            }
        }

        /// <summary>
        /// When false, ID searches add (pgpRevoked=0). Searches with a typed filter ignore this
        /// setting.
        /// </summary>
        public bool IncludeRevokedKeys
        {
            get
            {
                return FIncludeRevokedKeys;
            }
            set
            {
                FIncludeRevokedKeys = value;
            }
        }

    } // class TElLDAPSKeyserverClient

} // namespace SBLDAPSKeyserverClient
