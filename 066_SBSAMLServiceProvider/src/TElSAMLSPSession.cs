using System;

using SBStringList;
using SBXMLSAMLCommon;
using SBXMLSAMLCore;

namespace SBSAMLServiceProvider
{
	/// <summary>
	/// A browser session of the service provider: its stage in the SSO exchange, the request
	/// ids it waits for, the subject and session indexes the identity provider gave, and the
	/// value of the SAML session cookie.
	/// </summary>
	public class TElSAMLSPSession : TElSAMLSession
	{
		protected TSBSAMLSPStage FStage = TSBSAMLSPStage.spsStart;
		protected string FSAMLSession = "";
		protected bool FSAMLCookieSet;
		protected bool FRedirected;
		protected string FAuthnRequestID = "";
		protected string FLogoutRequestID = "";
		protected TElSAMLID FNameID;
		protected TElStringList FSessionIndexes = new TElStringList();

		public override void Destroy()
		{
			SBUtils.__Global.FreeAndNil(ref FNameID);
			SBUtils.__Global.FreeAndNil(ref FSessionIndexes);
			base.Destroy();
		}

		/// <summary>
		/// The SAML session cookie gets a value of its own beside the session's.
		/// </summary>
		public override void Generate(int TTL)
		{
			base.Generate(TTL);
			FSAMLSession = SBXMLSAMLCore.__Global.RandomString();
		}

		public TSBSAMLSPStage Stage
		{
			get { return FStage; }
			set { FStage = value; }
		}

		public string SAMLSession
		{
			get { return FSAMLSession; }
			set { FSAMLSession = value; }
		}

		public bool SAMLCookieSet
		{
			get { return FSAMLCookieSet; }
			set { FSAMLCookieSet = value; }
		}

		public bool Redirected
		{
			get { return FRedirected; }
			set { FRedirected = value; }
		}

		public string AuthnRequestID
		{
			get { return FAuthnRequestID; }
			set { FAuthnRequestID = value; }
		}

		public string LogoutRequestID
		{
			get { return FLogoutRequestID; }
			set { FLogoutRequestID = value; }
		}

		/// <summary>
		/// The subject's name id from the assertion; the session owns it.
		/// </summary>
		public TElSAMLID NameID
		{
			get { return FNameID; }
			set
			{
				if (FNameID != value)
					SBUtils.__Global.FreeAndNil(ref FNameID);
				FNameID = value;
			}
		}

		public TElStringList SessionIndexes
		{
			get { return FSessionIndexes; }
		}
	}
}
