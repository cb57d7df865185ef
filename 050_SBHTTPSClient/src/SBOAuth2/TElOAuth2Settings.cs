using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SBOAuth2
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class TElOAuth2Settings : SBUtils.TSBDisposableBase
	{
		internal string FAuthURL;
		internal string FClientID;
		internal string FClientSecret;
		internal bool FEnabled;
		internal TSBOAuth2GrantType FGrantType;
		internal string FRedirectURL;
		internal string FScope;
		internal string FState;
		internal string FTokenURL;
		internal bool FUseClientParams;

		internal string FAccessToken;
		internal bool FComplete;
		internal DateTime FExpiresAt;
		internal string FRefreshToken;
		internal string FTargetHost;
		internal string FTokenType;

		public TElOAuth2Settings()
		{
			TElOAuth2Settings i = this;

			FAuthURL = SBStrUtils.__Global.EmptyString;
			FClientID = SBStrUtils.__Global.EmptyString;
			FClientSecret = SBStrUtils.__Global.EmptyString;
			FEnabled = false;
			FGrantType = TSBOAuth2GrantType.oauthAuthorizationCode;
			FRedirectURL = SBStrUtils.__Global.EmptyString;
			FScope = SBStrUtils.__Global.EmptyString;
			FState = SBStrUtils.__Global.EmptyString;
			FTokenURL = SBStrUtils.__Global.EmptyString;
			FUseClientParams = false;

			// Token state is reset through Clear, so a new instance starts with the same empty
			// tokens and default expiry that Clear gives.
			i.Clear();
		}

		/// <summary>
		/// Copies only the configuration fields. The access token, refresh token, token type,
		/// completion flag, expiry and TargetHost of this instance are left unchanged.
		/// </summary>
		public void Assign(TElOAuth2Settings Source)
		{

			FAuthURL        = Source.AuthURL;
			FClientID       = Source.ClientID;
			FClientSecret   = Source.ClientSecret;
			FEnabled        = Source.Enabled;
			FGrantType      = Source.GrantType;
			FRedirectURL    = Source.RedirectURL;
			FScope          = Source.Scope;
			FState          = Source.State;
			FTokenURL       = Source.TokenURL;
			FUseClientParams = Source.UseClientParams;
		}

		/// <summary>
		/// Resets only the token results received from the service. The configured URLs, client
		/// credentials, scope, state and grant type keep their values.
		/// </summary>
		public void Clear()
		{

			FAccessToken = SBStrUtils.__Global.EmptyString;
			FComplete = false;
			// A fresh or cleared state expires one year after the current time. For example,
			// clearing at noon on a given day sets ExpiresAt to noon on the same day a year later.
			// It is not left at a minimum or zero date.
			FExpiresAt = SBUtils.__Global.DateTimeAddYears(SBUtils.__Global.DateTimeNow(), 1);
			FRefreshToken = SBStrUtils.__Global.EmptyString;
			FTokenType = SBStrUtils.__Global.EmptyString;
		}

		/// <summary>
		/// Takes the token results from a client into these settings, the reverse of the
		/// configuration copy. Settings fields such as the URLs and credentials are not touched.
		/// </summary>
		public void CopyParams(TElOAuth2Client Client)
		{

			FAccessToken = Client.AccessToken;
			FComplete = Client.Complete;
			FExpiresAt = Client.ExpiresAt;
			FRefreshToken = Client.RefreshToken;
			FTokenType = Client.TokenType;
		}

		/// <summary>
		/// Token results are hidden from property browsers; only the configuration properties below
		/// are shown for editing.
		/// </summary>
		[Browsable(false)]
		public string AccessToken { get { return FAccessToken; } }
		[Browsable(false)]
		public bool Complete { get { return FComplete; } }
		[Browsable(false)]
		public DateTime ExpiresAt { get { return FExpiresAt; } }
		[Browsable(false)]
		public string RefreshToken { get { return FRefreshToken; } set { FRefreshToken = value; } }
		[Browsable(false)]
		public string TargetHost { get { return FTargetHost; } set { FTargetHost = value; } }
		[Browsable(false)]
		public string TokenType { get { return FTokenType; } }

		public string AuthURL { get { return FAuthURL; } set { FAuthURL = value; } }

		public string ClientID { get { return FClientID; } set { FClientID = value; } }

		public string ClientSecret { get { return FClientSecret; } set { FClientSecret = value; } }

		[DefaultValue(false)]
		public bool Enabled { get { return FEnabled; } set { FEnabled = value; } }

		[DefaultValue(TSBOAuth2GrantType.oauthAuthorizationCode)]
		public TSBOAuth2GrantType GrantType { get { return FGrantType; } set { FGrantType = value; } }

		public string RedirectURL { get { return FRedirectURL; } set { FRedirectURL = value; } }

		public string Scope { get { return FScope; } set { FScope = value; } }

		public string State { get { return FState; } set { FState = value; } }

		public string TokenURL { get { return FTokenURL; } set { FTokenURL = value; } }

		[DefaultValue(false)]
		public bool UseClientParams { get { return FUseClientParams; } set { FUseClientParams = value; } }
	}
}
