/*
 * Supplies shared pieces for a SAML identity provider: error message texts, an HTML login form
 * template, a helper that reduces a URL to its path, an exception type, and a per-user session
 * class. The session records the authentication stage and the login name or client certificate
 * that counts as being logged in. It also keeps two dictionaries: service provider infos keyed by
 * session index, and per-provider data keyed by each provider's unique ID. The SessionIndex
 * property reads and writes through LastSP, so LastSP must be set first. Destroy frees the
 * certificate, name ID and both dictionaries that the session owns.
 */
using System;
using System.Collections.Generic;
using SBXMLSAMLCore;
using SBXMLSAMLCommon;
using SBDictionary;
using SBX509;
using System.IO;
using SBStrUtils;
using SBUtils;

namespace SBSAMLIdentityProvider
{
    public class __Global
    {
        public const int idcoMicrosoft = 1;
        public const int idcoGoogleNoLogout = 2;

        internal const string SServerName = "SecureBlackbox SAML IDP";
        internal const string SNoSessionManager = "SessionManager property is not assigned";
        internal const string SWrongBinding = "Wrong binding type";
        internal const string SNoEndpointToSendResponse = "Can't find endpoint to send response to";
        internal const string SNoArtifactStorage = "ArtifactStorage property is not assigned";
        internal const string SNoAuthSource = "AuthSource property is not assigned";
        internal const string SIdentTypeNotSupported = "Identifier type if not supported by the storage";
        internal const string SInternalError = "Internal error";
        internal const string SAuthnContextClassRefIsNotPassive = "This AuthnContextClassRef value is not for passive authentication";
        internal const string SSPNotFound = "Failed to find SP in known list";

        /// <summary>
        /// The form posts two fields named login and password to whatever text replaces the %URL%
        /// token in the action attribute.
        /// </summary>
        internal const string SAuthFormTemplate =
            "<html><head>" +
            "<title>SecureBlackbox SAML Login</title>" +
            "</head>" +
            "<body><center>" +
            "<h1>Enter login credentials</h2>" +
            "<form action=\"%URL%\" method=\"post\">Login:<br/><input type=\"text\" name=\"login\"/><br/>Password:<br/><input type=\"password\" name=\"password\"/><br/><input type=\"submit\" value=\"Login\"/></form>" +
            "</center></body>" +
            "</html>";

        /// <summary>
        /// Returns only the path part of a URL. Input that already starts with '/' is taken as a
        /// path and returned unchanged, so "/saml/sso" yields "/saml/sso". Anything else, including
        /// null or empty input, goes through ParseURL, and the Path it fills in is the result.
        /// </summary>
        internal static string URLExtractPath(string URL)
        {
            string UserName = null;
            string Password = null;
            string Host = null;
            string Port = null;
            ushort nPort = 0;
            string Path = null;
            string Query = null;
            string Anchor = null;

            string Result;

            // The null/empty check must come before indexing URL[0], which would throw on an empty
            // string.
            if (!string.IsNullOrEmpty(URL) && (URL[0] == '/'))
                Result = URL;
            else
            {
                SBStrUtils.__Global.ParseURL(URL, true, ref UserName, ref Password, ref Host, ref Port, ref nPort, ref Path, ref Query, ref Anchor);
                Result = Path;
            }

            // Result holds its own reference to the path string, so releasing the locals through
            // ref parameters cannot change the value returned below.
            SBUtils.__Global.ReleaseString(ref UserName);
            SBUtils.__Global.ReleaseString(ref Password);
            SBUtils.__Global.ReleaseString(ref Host);
            SBUtils.__Global.ReleaseString(ref Port);
            SBUtils.__Global.ReleaseString(ref Path);
            SBUtils.__Global.ReleaseString(ref Query);
            SBUtils.__Global.ReleaseString(ref Anchor);

            return Result;
        }
    }

    /// <summary>
    /// Inherits from __Global, so the public constants and helpers can also be reached through the
    /// name Unit.
    /// </summary>
    public class Unit : __Global
    {
    }

    /// <summary>
    /// Identity-provider error type whose constructors all pass their arguments unchanged to the
    /// matching EElSAMLError constructor, so code that catches the base type also catches these
    /// errors.
    /// </summary>
    internal class EElSAMLIDPError : EElSAMLError
    {
        public EElSAMLIDPError(string AMessage)
            : base(AMessage)
        {
        }

        public EElSAMLIDPError(int AErrorCode, string AMessage)
            : base(AErrorCode, AMessage)
        {
        }

        public EElSAMLIDPError(int AErrorCode, int ASupplErrorCode, string AMessage)
            : base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }

        public EElSAMLIDPError(int AErrorCode, string AMessage, Exception InnerException)
            : base(AErrorCode, AMessage, InnerException)
        {
        }

        public EElSAMLIDPError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
            : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
		}

        public EElSAMLIDPError(int AErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElSAMLIDPError(int AErrorCode, string AMessageFormat, int Param1)
            : base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElSAMLIDPError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElSAMLIDPError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElSAMLIDPError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
		}

        public EElSAMLIDPError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElSAMLIDPError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
		}

        public EElSAMLIDPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
		}

        public EElSAMLIDPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
		}

        public EElSAMLIDPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElSAMLIDPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElSAMLIDPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
		}

        public EElSAMLIDPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
		}

        public EElSAMLIDPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    }

    public class TElSAMLIDPSession : TElSAMLSession
    {
        /// <summary>
        /// Starts at idpsStart in the constructor and is otherwise changed only through the Stage
        /// property.
        /// </summary>
        private TSBSAMLIDPStage FStage;

        private string FLogin;

        /// <summary>
        /// Owned by the session: freed when a new certificate is assigned and in Destroy.
        /// </summary>
        private SBX509.TElX509Certificate FCertificate;

        private bool FSAMLCookieSet;

        private SBXMLSAMLCore.TElSAMLID FNameID;

        /// <summary>
        /// Maps a session index string to the TElSAMLServiceProviderInfo added under it.
        /// </summary>
        private SBDictionary.TElDictionary FServiceProviders;

        /// <summary>
        /// Maps a service provider's unique ID to its TElSAMLSPData, which holds that provider's
        /// session index.
        /// </summary>
        private SBDictionary.TElDictionary FSPData;

        /// <summary>
        /// Starts at 0. Nothing in this class increments it, so callers keep the count through
        /// LoginAttempts.
        /// </summary>
        private int FLoginAttempts;

        private short FBinding;

        private string FResponseLocation;

        private string FAuthnContextClassRef;

        private string FNameIDPolicyFormat;

        /// <summary>
        /// Chooses which FSPData entry the SessionIndex property reads and writes.
        /// </summary>
        private TElSAMLServiceProviderInfo FLastSP;

        private bool FIdPSSO;

        /// <summary>
        /// Either credential is enough. A non-empty Login with no certificate is logged in, and so
        /// is a certificate with an empty Login.
        /// </summary>
        private bool GetLoggedIn()
        {
            return (!string.IsNullOrEmpty(Login) || (Certificate != null));
        }

        /// <summary>
        /// Frees the current certificate before storing the new one. Assigning null therefore frees
        /// the old certificate and leaves the session without one.
        /// </summary>
        private void SetCertificate(SBX509.TElX509Certificate Cert)
        {
            if (FCertificate != null)
                SBUtils.__Global.FreeAndNil(ref FCertificate);

            FCertificate = Cert;
        }

        /// <summary>
        /// Looks up the entry for LastSP's unique ID and throws "Internal error" if LastSP is unset
        /// or no index has been stored yet for that provider. Read it only after SessionIndex has
        /// been set while the same provider was LastSP.
        /// </summary>
        private string GetSessionIndex()
        {
            if (FLastSP == null)
                throw new EElSAMLIDPError("Internal error");

            string UniqueID = FLastSP.GetUniqueID();
            TElSAMLSPData Data = FSPData.GetItem(UniqueID) as TElSAMLSPData;
            string Result;
            if (Data != null)
                Result = Data.SessionIndex;
            else
                throw new EElSAMLIDPError("Internal error");

            return Result;
        }

        /// <summary>
        /// Updates the entry for LastSP in place, or creates one on first use. For example, setting
        /// "idx1" with LastSP = A and no entry for A adds A's unique ID → data{SessionIndex =
        /// "idx1"}. Setting "idx2" later only changes that data's field.
        /// </summary>
        private void SetSessionIndex(string Value)
        {
            if (FLastSP == null)
                throw new EElSAMLIDPError("Internal error");

            string UniqueID = FLastSP.GetUniqueID();
            TElSAMLSPData Data = FSPData.GetItem(UniqueID) as TElSAMLSPData;
            if (Data != null)
            {
                Data.SessionIndex = Value;
            }
            else
            {
                // The new data object is stored in FSPData, which is freed in Destroy.
                Data = new TElSAMLSPData();
                Data.SessionIndex = Value;
                FSPData.Add(UniqueID, Data);
            }

            SBUtils.__Global.ReleaseString(ref UniqueID);
        }

        /// <summary>
        /// The strings start as the empty string rather than null, and the certificate starts
        /// unassigned, so LoggedIn is false for a new session. Both dictionaries are created here
        /// and must exist before any provider or session index is stored.
        /// </summary>
        public TElSAMLIDPSession()
            : base()
        {
            FLogin = SBStrUtils.__Global.EmptyString;
            FResponseLocation = SBStrUtils.__Global.EmptyString;
            FAuthnContextClassRef = SBStrUtils.__Global.EmptyString;
            FNameIDPolicyFormat = SBStrUtils.__Global.EmptyString;
            FStage = TSBSAMLIDPStage.idpsStart;
            FSAMLCookieSet = false;
            FLoginAttempts = 0;
            FIdPSSO = false;

            FServiceProviders = new TElDictionary();
            FSPData = new TElDictionary();
        }

        /// <summary>
        /// Frees what the session owns, the certificate, NameID and both dictionaries, then calls
        /// the base Destroy last. The session must not be used after this, because SessionIndex and
        /// the ServiceProviders property would reach freed dictionaries.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FLogin);
            SBUtils.__Global.ReleaseString(ref FResponseLocation);
            SBUtils.__Global.ReleaseString(ref FAuthnContextClassRef);
            SBUtils.__Global.ReleaseString(ref FNameIDPolicyFormat);

            if (FCertificate != null)
                SBUtils.__Global.FreeAndNil(ref FCertificate);

            if (FNameID != null)
                SBUtils.__Global.FreeAndNil(ref FNameID);

            SBUtils.__Global.FreeAndNil(ref FServiceProviders);

            SBUtils.__Global.FreeAndNil(ref FSPData);

            base.Destroy();
        }

        /// <summary>
        /// The key is the session index issued for this provider, so RemoveServiceProvider needs
        /// that same string to drop the entry.
        /// </summary>
        public void AddServiceProvider(string SessionIndex, TElSAMLServiceProviderInfo SPInfo)
        {
            FServiceProviders.Add(SessionIndex, SPInfo);
        }

        public void RemoveServiceProvider(string SessionIndex)
        {
            FServiceProviders.Remove(SessionIndex);
        }

        /// <summary>
        /// Derived on each read from Login and Certificate, not stored.
        /// </summary>
        public bool LoggedIn { get { return GetLoggedIn(); } }
        public TSBSAMLIDPStage Stage { get { return FStage; } set { FStage = value; } }
        public string Login { get { return FLogin; } set { FLogin = value; } }
        /// <summary>
        /// The setter goes through SetCertificate, so assigning a new certificate frees the
        /// previous one.
        /// </summary>
        public SBX509.TElX509Certificate Certificate { get { return FCertificate; } set { SetCertificate(value); } }
        public bool SAMLCookieSet { get { return FSAMLCookieSet; } set { FSAMLCookieSet = value; } }
        /// <summary>
        /// Unlike Certificate, the setter does not free the previous name ID. Only the object held
        /// at Destroy time is freed.
        /// </summary>
        public SBXMLSAMLCore.TElSAMLID NameID { get { return FNameID; } set { FNameID = value; } }
        public int LoginAttempts { get { return FLoginAttempts; } set { FLoginAttempts = value; } }
        public TElDictionary ServiceProviders { get { return FServiceProviders; } }
        public TElSAMLServiceProviderInfo LastSP { get { return FLastSP; } set { FLastSP = value; } }
        public short Binding { get { return FBinding; } set { FBinding = value; } }
        public string ResponseLocation { get { return FResponseLocation; } set { FResponseLocation = value; } }
        public string AuthnContextClassRef { get { return FAuthnContextClassRef; } set { FAuthnContextClassRef = value; } }
        public string NameIDPolicyFormat { get { return FNameIDPolicyFormat; } set { FNameIDPolicyFormat = value; } }
        /// <summary>
        /// Each service provider has its own session index, chosen by LastSP. See GetSessionIndex
        /// and SetSessionIndex for the order they need.
        /// </summary>
        public string SessionIndex { get { return GetSessionIndex(); } set { SetSessionIndex(value); } }
		public bool IdPSSO { get { return FIdPSSO; } set { FIdPSSO = value; } }
	}
}
