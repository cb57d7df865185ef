/*
 * Fetches X.509 certificates from LDAP for the certificate retriever manager. A single lazily
 * built factory is registered with the manager, which gets a new TElLDAPCertificateRetriever per
 * request. RetrieveCertificate expands the location into LDAP URLs, and SearchURL runs each one
 * through the retriever's own LDAPS client. Every value of every attribute in the returned entry
 * is tried as a certificate until one loads.
 */
using System;
using System.ComponentModel;
using System.Globalization;
namespace SBLDAPCertRetriever 
{
    public class __Global 
    {
        /// <summary>
        /// Created on the first DefaultLDAPCertificateRetrieverFactory call and returned unchanged
        /// by later ones.
        /// </summary>
        internal static SBLDAPCertRetriever.TElLDAPCertificateRetrieverFactory G_Factory;

        public static void RegisterLDAPCertificateRetrieverFactory()
        {
            SBLDAPCertRetriever.TElLDAPCertificateRetrieverFactory Factory = DefaultLDAPCertificateRetrieverFactory();
            // Every call registers the same shared factory instance with the manager from
            // CertificateRetrieverManagerAddRef.
            SBCertRetriever.__Global.CertificateRetrieverManagerAddRef().RegisterCertificateRetrieverFactory(Factory);
        }

        internal static SBLDAPCertRetriever.TElLDAPCertificateRetrieverFactory DefaultLDAPCertificateRetrieverFactory()
        {
            if (G_Factory == null)
            {
                G_Factory = new SBLDAPCertRetriever.TElLDAPCertificateRetrieverFactory();
                SBUtils.__Global.RegisterGlobalObject(G_Factory);
            }
            return G_Factory;
        }
    }


    public class Unit : SBLDAPCertRetriever.__Global 
    {
    }


    [ToolboxItem(true)]
    public class TElLDAPCertificateRetriever : SBCertRetriever.TElCustomCertificateRetriever 
    {
        /// <summary>
        /// Shared by all lookups of this retriever; each SearchURL call sets its address and port
        /// from the URL being searched.
        /// </summary>
        protected internal SBLDAPSClient.TElLDAPSClient FLDAPSClient;
        /// <summary>
        /// Prefixes for directory-name locations, freed by Destroy; there is no setter, so callers
        /// fill this list in place.
        /// </summary>
        protected internal SBStringList.TElStringList FServerList;

        /// <summary>
        /// Parses the URL and points the client at its host and port, then binds. It searches the
        /// URL's DN, scope, filter and attributes only if the client is active afterwards, and
        /// otherwise returns null. Unbind follows any Bind that returned. The parsed URL and the
        /// attribute array are released on every path, while exceptions pass to the caller.
        /// </summary>
        protected internal SBLDAPSClient.TElLDAPResponse SearchURL(System.String URL)
        {
            string[] Attributes = null;
            SBLDAPSClient.TElLDAPResponse Response = null;
            SBLDAPSClient.TElLDAPURL LDAPURL = new SBLDAPSClient.TElLDAPURL(URL);
            try
            {
                FLDAPSClient.Address = LDAPURL.Host;
                FLDAPSClient.Port = (int)LDAPURL.Port;
                Attributes = new string[LDAPURL.Attributes.Count];
                for (int i = 0; i < LDAPURL.Attributes.Count; i++)
                    Attributes[i] = LDAPURL.Attributes.get_Strings(i);
                FLDAPSClient.Bind();
                try
                {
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

        public TElLDAPCertificateRetriever()
        {
            FLDAPSClient = new SBLDAPSClient.TElLDAPSClient();
            FServerList = new SBStringList.TElStringList();
        }

        /// <summary>
        /// Frees the server list, then the client, then runs the base teardown.
        /// </summary>
        public override void Destroy()
        {
            object Obj = FServerList;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FServerList = (SBStringList.TElStringList)Obj;
            Obj = FLDAPSClient;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FLDAPSClient = (SBLDAPSClient.TElLDAPSClient)Obj;
            base.Destroy();
        }

        public override bool SupportsLocation(SBX509Ext.TSBGeneralName NameType, System.String URI)
        {
            return (NameType == SBX509Ext.TSBGeneralName.gnUniformResourceIdentifier && URI != null && URI.ToUpper(CultureInfo.InvariantCulture).IndexOf("LDAP") == 0)
                || NameType == SBX509Ext.TSBGeneralName.gnDirectoryName;
        }

        /// <summary>
        /// Returns the first certificate loaded from any candidate URL, or null. An LDAP URL is
        /// used alone, while other text is appended to each entry of ServerList. Searches that
        /// throw are skipped unless DefaultExceptionHandler asks to rethrow. A response is examined
        /// only if it holds exactly one message with code 100, the search-entry code.
        /// </summary>
        public override SBX509.TElX509Certificate RetrieveCertificate(SBX509.TElX509Certificate Certificate, SBX509Ext.TSBGeneralName NameType, System.String URL)
        {
            SBX509.TElX509Certificate Result = null;
            if ((NameType != SBX509Ext.TSBGeneralName.gnUniformResourceIdentifier && NameType != SBX509Ext.TSBGeneralName.gnDirectoryName) || SBStrUtils.__Global.StringIsEmpty(URL))
                return Result;
            try
            {
                SBStringList.TElStringList URLs = new SBStringList.TElStringList();
                object Obj;
                try
                {
                    if (URL.ToUpper(CultureInfo.InvariantCulture).IndexOf("LDAP") == 0)
                        URLs.Add(URL);
                    else
                    {
                        for (int i = 0; i < FServerList.Count; i++)
                            URLs.Add(BuildServerURL(FServerList.get_Strings(i), URL));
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
                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                                throw;
                            continue;
                        }
                        if (Response == null || Response.Count != 1 || Response[0].Code != 100)
                            continue;
                        try
                        {
                            SBLDAPSCore.TElLDAPSearchEntryMessage Entry = Response[0] as SBLDAPSCore.TElLDAPSearchEntryMessage;
                            // No attribute name is checked: attributes are scanned in entry order
                            // and values in attribute order. So if the first attribute holds two
                            // values, both are tried before any value of the second attribute.
                            for (int j = 0; j < Entry.Count; j++)
                            {
                                SBLDAPSCore.TElLDAPPartialAttribute Attr = Entry[j];
                                if (Attr == null || Attr.Count == 0)
                                    continue;
                                for (int k = 0; k < Attr.Count; k++)
                                {
                                    byte[] Data = Attr[k].Value;
                                    // Null or empty values are skipped without allocating a
                                    // certificate.
                                    if (Data == null || Data.Length == 0)
                                        continue;
                                    Result = new SBX509.TElX509Certificate();
                                    try
                                    {
                                        // LoadFromBufferAuto gets an empty string as its last
                                        // argument; the first value it loads without throwing is
                                        // returned at once, and the finally blocks still free the
                                        // response and the URL list.
                                        Result.LoadFromBufferAuto(Data, 0, Data.Length, "");
                                        return Result;
                                    }
                                    catch (System.Exception E)
                                    {
                                        // A value that fails to load frees the partial certificate
                                        // and, unless the handler rethrows, the scan moves to the
                                        // next value.
                                        if (SBUtils.__Global.DefaultExceptionHandler(E))
                                            throw;
                                        Obj = Result;
                                        SBUtils.__Global.FreeAndNil(ref Obj);
                                        Result = (SBX509.TElX509Certificate)Obj;
                                    }
                                }
                            }
                        }
                        finally
                        {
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
                // normally null, unless the handler rethrows.
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
            }
            return Result;
        }

        public SBLDAPSClient.TElLDAPSClient LDAPSClient { get { return FLDAPSClient; } }
        public SBStringList.TElStringList ServerList { get { return FServerList; } }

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


    public class TElLDAPCertificateRetrieverFactory : SBCertRetriever.TElCustomCertificateRetrieverFactory 
    {
        public override bool SupportsLocation(SBX509Ext.TSBGeneralName NameType, System.String URI)
        {
            return (NameType == SBX509Ext.TSBGeneralName.gnUniformResourceIdentifier && URI != null && URI.ToUpper(CultureInfo.InvariantCulture).IndexOf("LDAP") == 0)
                || NameType == SBX509Ext.TSBGeneralName.gnDirectoryName;
        }

        /// <summary>
        /// Ignores Validator and returns a new retriever, with its own client and an empty server
        /// list, on each call.
        /// </summary>
        public override SBCertRetriever.TElCustomCertificateRetriever GetClientInstance(object Validator)
        {
            return new TElLDAPCertificateRetriever();
        }
    }


}
