/*
 * Fetches certificate revocation lists over HTTP for the engine's CRL checks, through one lazily
 * created instance and one static HttpClient. GetCRL turns a directory-name distribution point
 * into a fixed HTTPS address for one named root CA, downloads URI locations by blocking on the
 * async calls, and parses the body into a TElCertificateRevocationList. Any other case returns an
 * empty list, including a directory name under a different CA.
 */
using SBCRL;
using SBCRLStorage;
using SBX509;
using SBX509Ext;
using System.Net.Http;


namespace OblaTec.PDF.SBB
{
    internal class SolrabexCrlRetriever : TElCustomCRLRetriever
    {
        /// <summary>
        /// Shared by every request so that connections are reused.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        private static TElCustomCRLRetriever instance;

        /// <summary>
        /// Created on first access and returned on every later access.
        /// </summary>
        internal static TElCustomCRLRetriever Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new SolrabexCrlRetriever();
                }

                return instance;
            }
        }

        public override TElAbstractCRL GetCRL(TElX509Certificate ACertificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location)
        {
            TElCertificateRevocationList result = new TElCertificateRevocationList();

            byte[] content = null;

            if( NameType == TSBGeneralName.gnDirectoryName)
            {
                // For this root, a directory name distribution point is replaced by its HTTPS address
                if( CACertificate?.SubjectName.CommonName == "Thailand National Root Certification Authority - G1")
                {
                    Location = "https://www.nrca.go.th/crl/THNRCA_arlfile.crl";
                    // Switching the name type lets the download branch below handle the rewritten
                    // location.
                    NameType = TSBGeneralName.gnUniformResourceIdentifier;
                }
            }

            if (NameType == TSBGeneralName.gnUniformResourceIdentifier)
            {
                using (HttpRequestMessage requestMsg = new HttpRequestMessage(HttpMethod.Get, Location))
                {
                    // Result blocks until the response arrives. The status code is not checked, so
                    // whatever body comes back is parsed.
                    var responseMsg = client.SendAsync(requestMsg).Result;

                    try
                    {
                        content = responseMsg.Content.ReadAsByteArrayAsync().Result;
                    }
                    finally
                    {
                        // The response is disposed even when reading its body throws.
                        responseMsg.Dispose();
                    }
                }
            }

            // Content is still null here for name types other than URI, so an empty list is
            // returned.
            if (content != null) {
                result.LoadFromBuffer(content);
            }

            return result;
        }

        public override bool Supports(TSBGeneralName NameType, string Location)
        {
            return (NameType == TSBGeneralName.gnDirectoryName || NameType == TSBGeneralName.gnUniformResourceIdentifier);
        }
    }
}
