using SBX509;

namespace SBX509Ext
{
// IMPLEMENTATION: TElNetscapeRevokeURL
    
    /// <summary>
    /// Encapsulates Netscape Certificate Revocation URL extension.
    /// </summary>
    /// <remarks>
    /// When the browser receives a certificate with this extension, it will automatically check the URL, 
    /// beginning with the query string. The browser expects an HTTP response from the server in Distinguished
    /// Encoding Rules (DER) format. In the HTTP content type header, expect type <i>application/x-x509-ca-cert</i>.
    /// Should this check fail, the browser will present a warning to the user.
    /// </remarks>
    public partial class TElNetscapeRevokeURL : TElNetscapeString {
        /// <summary>
        /// Adds no behaviour of its own. The URL is handled entirely by TElNetscapeString.
        /// </summary>
        public TElNetscapeRevokeURL() 
            : base()
        { }
    }
}
