using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;

namespace BatteryCalender.Helper
{
    /// <summary>
    /// The OAuth client of calendar B and its authorization and token endpoints.
    /// </summary>
    public class GoogleInfo
    {
        public string clientId;
        public string clientSecret;
        public string authorizationServerUrl = GoogleAuthConsts.OidcAuthorizationUrl;
        public string tokenServerUrl = GoogleAuthConsts.OidcTokenUrl;

        /// <summary>
        /// The code flow settings on this client's endpoints.
        /// </summary>
        public class Initializer : GoogleAuthorizationCodeFlow.Initializer
        {
            public Initializer(GoogleInfo info) : base(info.authorizationServerUrl, info.tokenServerUrl, GoogleAuthConsts.RevokeTokenUrl)
            {
            }
        }
    }

    /// <summary>
    /// The app registration of calendar A and the title of the settings app window that parents
    /// the sign-in.
    /// </summary>
    public class OutlookInfo
    {
        public string clientId;
        public string appName;
        public string authority = "https://login.microsoftonline.com";
    }
}
