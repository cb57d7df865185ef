/*
 * Fetches certificate revocation lists over LDAP and plugs that ability into the CRL manager. The
 * static helpers build one shared TElLDAPCRLRetrieverFactory on first use and register it. The
 * manager asks that factory whether a location is supported and gets a fresh TElLDAPCRLRetriever
 * per request. GetCRL turns the location into one or more LDAP URLs and runs SearchURL on each
 * through the retriever's own LDAPS client. It then loads the first revocation-list attribute
 * found, trying LoadFromStream and then PEM.
 */
using System;
using System.ComponentModel;
using System.Globalization;
namespace SBLDAPCRL 
{
    public class __Global 
    {
        /// <summary>
        /// Shared factory: null until the first DefaultLDAPCRLRetrieverFactory call, then kept and
        /// returned by every later call.
        /// </summary>
        internal static SBLDAPCRL.TElLDAPCRLRetrieverFactory G_Factory;

        public static void RegisterLDAPCRLRetrieverFactory()
        {
            // Each call hands the same shared factory instance to the manager obtained through
            // CRLManagerAddRef.
            SBLDAPCRL.TElLDAPCRLRetrieverFactory Factory = DefaultLDAPCRLRetrieverFactory();
            SBCRLStorage.__Global.CRLManagerAddRef().RegisterCRLRetrieverFactory(Factory);
        }

        internal static SBLDAPCRL.TElLDAPCRLRetrieverFactory DefaultLDAPCRLRetrieverFactory()
        {
            if (G_Factory == null)
            {
                G_Factory = new SBLDAPCRL.TElLDAPCRLRetrieverFactory();
                SBUtils.__Global.RegisterGlobalObject(G_Factory);
            }
            return G_Factory;
        }
    }


    /// <summary>
    /// Empty subclass that exposes the __Global statics under the name Unit.
    /// </summary>
    public class Unit : SBLDAPCRL.__Global 
    {
    }


    [ToolboxItem(true)]
    public class TElLDAPCRLRetriever : SBCRLStorage.TElCustomCRLRetriever 
    {
        /// <summary>
        /// One client is reused for every URL; SearchURL overwrites its Address and Port on each
        /// lookup.
        /// </summary>
        protected SBLDAPSClient.TElLDAPSClient FLDAPSClient;
        /// <summary>
        /// Server prefixes used when the location is a bare directory name rather than an LDAP URL;
        /// Destroy frees whichever list is held at that time.
        /// </summary>
        protected SBStringList.TElStringList FServerList;
        /// <summary>
        /// Extra attribute name, tried only after the four standard revocation-list names; an empty
        /// string means none is tried.
        /// </summary>
        protected System.String FCustomAttributeName;

        /// <summary>
        /// Runs the single search that an LDAP URL describes: host, port, base DN, scope, filter
        /// and requested attributes all come from the parsed URL. It returns null when Bind leaves
        /// the client inactive. Unbind runs after any Bind that returned, even if Search throws.
        /// The parsed URL and the attribute array are released on every path, while exceptions
        /// reach the caller.
        /// </summary>
        protected SBLDAPSClient.TElLDAPResponse SearchURL(System.String URL)
        {
            string[] Attributes = null;
            SBLDAPSClient.TElLDAPResponse Response = null;
            SBLDAPSClient.TElLDAPURL LDAPURL = new SBLDAPSClient.TElLDAPURL(URL);
            try
            {
                FLDAPSClient.Address = LDAPURL.Host;
                FLDAPSClient.Port = (int)LDAPURL.Port;
                // Search takes a plain string array, so the URL's attribute list is copied into
                // one; a URL naming no attributes gives an empty array.
                Attributes = new string[LDAPURL.Attributes.Count];
                for (int i = 0; i < LDAPURL.Attributes.Count; i++)
                    Attributes[i] = LDAPURL.Attributes.get_Strings(i);
                FLDAPSClient.Bind();
                try
                {
                    // Search runs only if Bind left the client active; otherwise Response stays
                    // null and GetCRL moves on to the next URL.
                    if (FLDAPSClient.Active)
                        Response = FLDAPSClient.Search(LDAPURL.DN, LDAPURL.Scope, LDAPURL.Filter, Attributes, false);
                }
                finally
                {
                    FLDAPSClient.Unbind();
                }
            }
            finally
            {
                object Obj = LDAPURL;
                SBUtils.__Global.FreeAndNil(ref Obj);
                LDAPURL = (SBLDAPSClient.TElLDAPURL)Obj;
                SBUtils.__Global.ReleaseArray(ref Attributes);
            }
            return Response;
        }

        public TElLDAPCRLRetriever()
        {
            FLDAPSClient = new SBLDAPSClient.TElLDAPSClient();
            FServerList = new SBStringList.TElStringList();
            FCustomAttributeName = "";
        }

        /// <summary>
        /// Frees the server list, then the client, then runs the base teardown; the ref round-trip
        /// through object writes back whatever FreeAndNil leaves in Obj.
        /// </summary>
        public override void Destroy()
        {
            object Obj = FServerList;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FServerList = (SBStringList.TElStringList)Obj;
            Obj = FLDAPSClient;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FLDAPSClient = (SBLDAPSClient.TElLDAPSClient)Obj;
            SBUtils.__Global.ReleaseString(ref FCustomAttributeName);
            base.Destroy();
        }

        public override bool Supports(SBX509Ext.TSBGeneralName NameType, System.String Location)
        {
            return (NameType == SBX509Ext.TSBGeneralName.gnUniformResourceIdentifier && Location != null && Location.ToUpper(CultureInfo.InvariantCulture).IndexOf("LDAP") == 0)
                || NameType == SBX509Ext.TSBGeneralName.gnDirectoryName;
        }

        /// <summary>
        /// Returns the first CRL that loads from any candidate URL, or null. Only URI and
        /// directory-name locations with non-empty text are tried. A response is used only when it
        /// holds exactly one message with code 100, the code the TElLDAPSearchEntryMessage
        /// constructor requires.
        /// </summary>
        public override SBCRL.TElAbstractCRL GetCRL(SBX509.TElX509Certificate Certificate, SBX509.TElX509Certificate CACertificate, SBX509Ext.TSBGeneralName NameType, System.String Location)
        {
            SBCRL.TElAbstractCRL Result = null;
            if ((NameType != SBX509Ext.TSBGeneralName.gnUniformResourceIdentifier && NameType != SBX509Ext.TSBGeneralName.gnDirectoryName) || SBStrUtils.__Global.StringIsEmpty(Location))
                return Result;
            try
            {
                SBStringList.TElStringList URLs = new SBStringList.TElStringList();
                object Obj;
                try
                {
                    // A location starting with "LDAP" is used as the whole URL. Anything else,
                    // such as "cn=CA,o=Org", is appended to each configured server, so two servers
                    // give two URLs tried in list order and an empty server list gives none.
                    if (Location.ToUpper(CultureInfo.InvariantCulture).IndexOf("LDAP") == 0)
                        URLs.Add(Location);
                    else
                    {
                        for (int i = 0; i < FServerList.Count; i++)
                            URLs.Add(BuildServerURL(FServerList.get_Strings(i), Location));
                    }
                    for (int i = 0; i < URLs.Count; i++)
                    {
                        SBLDAPSClient.TElLDAPResponse Response;
                        try
                        {
                            Response = SearchURL(URLs.get_Strings(i));
                        }
                        catch (System.Exception E)
                        {
                            // The exception is rethrown only if the handler returns true;
                            // otherwise this URL is skipped and the next one is tried.
                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                                throw;
                            continue;
                        }
                        if (Response == null || Response.Count != 1 || Response[0].Code != 100)
                            continue;
                        try
                        {
                            // get_ByType compares names case-insensitively and returns the first
                            // match. The order below sets precedence: the ";binary" forms first,
                            // certificate list before authority list, then the plain names, then
                            // the custom name.
                            SBLDAPSCore.TElLDAPSearchEntryMessage Entry = Response[0] as SBLDAPSCore.TElLDAPSearchEntryMessage;
                            SBLDAPSCore.TElLDAPPartialAttribute Attr = Entry.get_ByType("certificateRevocationList;binary");
                            if (Attr == null)
                                Attr = Entry.get_ByType("authorityRevocationList;binary");
                            if (Attr == null)
                                Attr = Entry.get_ByType("authorityRevocationList");
                            if (Attr == null)
                                Attr = Entry.get_ByType("certificateRevocationList");
                            if (!string.IsNullOrEmpty(FCustomAttributeName) && Attr == null)
                                Attr = Entry.get_ByType(FCustomAttributeName);
                            // An entry with none of these attributes, or with a matching attribute
                            // that has no values, moves on to the next URL; only the first value
                            // is ever decoded.
                            if (Attr == null || Attr.Count == 0)
                                continue;
                            byte[] Data = Attr[0].Value;
                            System.IO.MemoryStream Stream = new System.IO.MemoryStream(Data);
                            try
                            {
                                Result = new SBCRL.TElCertificateRevocationList();
                                try
                                {
                                    // A non-zero result from LoadFromStream rewinds the stream to
                                    // position 0, because the first attempt has read from it,
                                    // before a PEM load is tried with an empty string as its
                                    // second argument.
                                    int Err = Result.LoadFromStream(Stream, 0);
                                    if (Err != 0)
                                    {
                                        Stream.Position = 0L;
                                        Err = Result.LoadFromStreamPEM(Stream, "", 0);
                                        if (Err != 0)
                                        {
                                            Obj = Result;
                                            SBUtils.__Global.FreeAndNil(ref Obj);
                                            Result = (SBCRL.TElAbstractCRL)Obj;
                                        }
                                    }
                                    return Result;
                                }
                                catch (System.Exception E)
                                {
                                    // A load that throws frees the partial CRL and, unless the
                                    // handler rethrows, the loop goes on with the next URL.
                                    if (SBUtils.__Global.DefaultExceptionHandler(E))
                                        throw;
                                    Obj = Result;
                                    SBUtils.__Global.FreeAndNil(ref Obj);
                                    Result = (SBCRL.TElAbstractCRL)Obj;
                                }
                            }
                            finally
                            {
                                Obj = Stream;
                                SBUtils.__Global.FreeAndNil(ref Obj);
                                Stream = (System.IO.MemoryStream)Obj;
                            }
                        }
                        finally
                        {
                            // The response is freed on every path out of the attribute handling,
                            // including the return of a loaded CRL; the URL list below is freed
                            // the same way.
                            Obj = Response;
                            SBUtils.__Global.FreeAndNil(ref Obj);
                            Response = (SBLDAPSClient.TElLDAPResponse)Obj;
                        }
                    }
                }
                finally
                {
                    Obj = URLs;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    URLs = (SBStringList.TElStringList)Obj;
                }
            }
            catch (System.Exception E)
            {
                // A failure outside the per-URL handling ends the call with the current Result,
                // normally null, unless the handler asks to rethrow.
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
            }
            return Result;
        }

        public SBLDAPSClient.TElLDAPSClient LDAPSClient { get { return FLDAPSClient; } }
        public SBStringList.TElStringList ServerList {
            get { return FServerList; }
            set { FServerList = value; }
        }
        public System.String CustomAttributeName {
            get { return FCustomAttributeName; }
            set { FCustomAttributeName = value; }
        }

        private string BuildServerURL(string Server, string Directory)
        {
            string Result = "";
            if (!string.IsNullOrEmpty(Server))
            {
                if (Server[Server.Length - 1] != '/')
                    Server += "/";
                Result = Server + Directory;
            }
            return Result;
        }
    }


    public class TElLDAPCRLRetrieverFactory : SBCRLStorage.TElCustomCRLRetrieverFactory 
    {
        public override bool Supports(SBX509Ext.TSBGeneralName NameType, System.String Location)
        {
            return (NameType == SBX509Ext.TSBGeneralName.gnUniformResourceIdentifier && Location != null && Location.ToUpper(CultureInfo.InvariantCulture).IndexOf("LDAP") == 0)
                || NameType == SBX509Ext.TSBGeneralName.gnDirectoryName;
        }

        /// <summary>
        /// Validator is not used; each call returns a new retriever with its own client and an
        /// empty server list.
        /// </summary>
        public override SBCRLStorage.TElCustomCRLRetriever GetRetrieverInstance(object Validator)
        {
            return new TElLDAPCRLRetriever();
        }
    }


}
