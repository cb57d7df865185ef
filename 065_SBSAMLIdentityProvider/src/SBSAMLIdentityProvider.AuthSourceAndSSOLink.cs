/*
 * Keeps SAML identity-provider user records in memory and answers the provider's lookups against
 * them. Each record is keyed by a user ID in a dictionary and holds an auth token, an email and a
 * per-format table of name identifiers. The auth source checks tokens and reads or writes
 * identifiers for three accepted formats. It serves the "IDPEmail" attribute from the record and
 * hands any other attribute to the OnGetAttribute or OnSetAttribute handlers. Every access to the
 * shared dictionary goes through one shared-resource lock, released in a finally block; a separate
 * small class carries an SSO link's URL, relay state and service-provider index.
 */
using System;
using System.ComponentModel;
using SBUtils;
using SBStrUtils;
using SBTypes;
using SBSharedResource;
using SBXMLSAMLCore;
using SBDictionary;
using static SBUtils.__Global;
using static SBStrUtils.__Global;

namespace SBSAMLIdentityProvider
{
    /// <summary>
    /// One user's entry in the auth source dictionary; Identifiers maps an identifier format string
    /// to the identifier value for that format.
    /// </summary>
    internal class TElSAMLIDRecord : TSBDisposableBase
    {
        private string FEmail;
        private string FAuthToken;
        private TElDictionary FIdentifiers;
        public TElSAMLIDRecord()
        {
            FAuthToken = EmptyString;
            FIdentifiers = new TElDictionary();
        }

        /// <summary>
        /// Frees the identifier dictionary through an object-typed temporary, because the ref
        /// parameter needs a variable of type object, then writes the cleared value back to the
        /// field.
        /// </summary>
        public override void Destroy()
        {
            object tmpObject;
            tmpObject = FIdentifiers;
            FreeAndNil(ref tmpObject);
            FIdentifiers = (TElDictionary)tmpObject;
            ReleaseString(ref FAuthToken);
        }

        public TElDictionary Identifiers { get { return FIdentifiers; } }

        public string AuthToken { get { return FAuthToken; } set { FAuthToken = value; } }

        public string Email { get { return FEmail; } set { FEmail = value; } }
    }

    [System.ComponentModel.ToolboxItem(true)]
    [PopulateAsyncMethods(true)]
    public class TElSAMLIDPPasswordMemoryAuthSource : TElSAMLIDPCustomAuthSource
    {
        /// <summary>
        /// Guards FDict: lookups take it with WaitToRead, while Add, Remove and SetIdentifier take
        /// it with WaitToWrite. Every path calls Done in finally, so an exception inside does not
        /// leave it held.
        /// </summary>
        protected TElSharedResource FLock;
        /// <summary>
        /// Maps a user ID to its TElSAMLIDRecord.
        /// </summary>
        protected TElDictionary FDict;
        /// <summary>
        /// Format URIs accepted by SetIdentifier; GetSupportedIdentifierTypes returns this same
        /// array rather than a copy.
        /// </summary>
        protected string[] FSupportedIdentTypes;
        protected TSBSAMLIDPGetAttributeEvent FOnGetAttribute;
        protected TSBSAMLIDPSetAttributeEvent FOnSetAttribute;
        protected void DoDeleteValue(object Sender, object Value)
        {
            object tmpObject;
            tmpObject = Value;
            FreeAndNil(ref tmpObject);
            Value = tmpObject;
        }

        // Constructor

        public TElSAMLIDPPasswordMemoryAuthSource()
        {
            // Filled with the persistent, transient and email formats, and SetIdentifier rejects
            // any other format.
            SetLength(ref FSupportedIdentTypes, 3);
            FSupportedIdentTypes[0] = "urn:oasis:names:tc:SAML:2.0:nameid-format:persistent";
            FSupportedIdentTypes[1] = "urn:oasis:names:tc:SAML:2.0:nameid-format:transient";
            FSupportedIdentTypes[2] = "urn:oasis:names:tc:SAML:2.0:nameid-format:email";
            FLock = new TElSharedResource();
            FDict = new TElDictionary();
        }

        // Destructor

        public override void Destroy()
        {
            object tmpObject;
            tmpObject = FDict;
            FreeAndNil(ref tmpObject);
            FDict = (TElDictionary)tmpObject;
            tmpObject = FLock;
            FreeAndNil(ref tmpObject);
            FLock = (TElSharedResource)tmpObject;
        }

        public override string[] GetSupportedIdentifierTypes()
        {
            return FSupportedIdentTypes;
        }

        /// <summary>
        /// Returns the identifier stored under Format for user ID, or an empty string when either
        /// the user or the format is absent; a stored value that is not a string yields null from
        /// the as cast.
        /// </summary>
        public override string GetIdentifier(string ID, string Format)
        {
            TElSAMLIDRecord Rec;
            TElDictionary Dict;
            object Tmp;
            string Result = EmptyString;
            FLock.WaitToRead();
            try
            {
                Rec = FDict.GetItem(ID) as TElSAMLIDRecord;
                if (Rec != null)
                {
                    Dict = Rec.Identifiers;
                    Tmp = Dict.GetItem(Format);
                    if (Tmp != null) Result = Tmp as string;
                };
            }
            finally
            {
                FLock.Done();
            };
            return Result;
        }

        /// <summary>
        /// Format is checked against the supported list before the lock is taken, so an unsupported
        /// format throws without touching the dictionary. If ID has no record, the call returns
        /// with nothing stored.
        /// </summary>
        public override void SetIdentifier(string ID, string Format, string Value)
        {
            TElSAMLIDRecord Rec;
            TElDictionary Dict;
            int I;
            bool Found;
            Found = false;
            // A null list counts as empty, in which case every format is rejected.
            int Count = FSupportedIdentTypes != null ? FSupportedIdentTypes.Length : 0;
            for (I = 0; I < Count; I++)
            {
                if (StringEquals(FSupportedIdentTypes[I], Format))
                {
                    Found = true;
                    break;
                };
            };
            if (!Found) throw new EElSAMLError("Identifier type if not supported by the storage");
            FLock.WaitToWrite();
            try
            {
                Rec = FDict.GetItem(ID) as TElSAMLIDRecord;
                if (Rec != null)
                {
                    Dict = Rec.Identifiers;
                    Dict.Add(Format, Value);
                };
            }
            finally
            {
                FLock.Done();
            };
        }

        /// <summary>
        /// Only "IDPEmail" is answered from the record, as a new element with one value holding the
        /// stored email, and the result is null for an unknown ID. Other names go to
        /// OnGetAttribute, which receives a fresh empty element to fill; with no handler the result
        /// is null.
        /// </summary>
        public override TElSAMLAttributeElement GetAttribute(string ID, string Format, TElSAMLAttributeElement Attribute)
        {
            TElSAMLIDRecord Rec;
            TElSAMLAttributeElement Result;
            Result = null;
            if (StringEquals(Attribute.Name, "IDPEmail"))
            {
                FLock.WaitToRead();
                try
                {
                    Rec = FDict.GetItem(ID) as TElSAMLIDRecord;
                    if (Rec != null)
                    {
                        Result = new TElSAMLAttributeElement();
                        Result.Name = "IDPEmail";
                        Result[Result.AddValue()].Value = Rec.Email;
                    };
                }
                finally
                {
                    FLock.Done();
                };
            }
            else if (FOnGetAttribute != null)
            {
                Result = new TElSAMLAttributeElement();
                FOnGetAttribute(this, ID, Format, Attribute, Result);
            };
            return Result;
        }

        /// <summary>
        /// Stores the email only when the attribute is "IDPEmail" with exactly one value and the ID
        /// exists, returning true. An "IDPEmail" attribute with zero or two values is not stored
        /// and falls through to OnSetAttribute, whose Accept flag, initially false, becomes the
        /// result.
        /// </summary>
        public override bool SetAttribute(string ID, string Format, TElSAMLAttributeElement Attribute)
        {
            TElSAMLIDRecord Rec;
            bool Accept = false;
            bool Result = false;
            if (StringEquals(Attribute.Name, "IDPEmail") && Attribute.ValueCount == 1)
            {
                FLock.WaitToRead();
                try
                {
                    Rec = FDict.GetItem(ID) as TElSAMLIDRecord;
                    if (Rec != null)
                    {
                        Rec.Email = Attribute[0].Value;
                        Result = true;
                    };
                }
                finally
                {
                    FLock.Done();
                };
            }
            else if (FOnSetAttribute != null)
            {
                FOnSetAttribute(this, ID, Format, Attribute, ref Accept);
                Result = Accept;
            };
            return Result;
        }

        /// <summary>
        /// The two-argument overload stores the user with an empty email.
        /// </summary>
        public override void Add(string ID, string AuthToken)
        {
            Add(ID, EmptyString, AuthToken);
        }

        public void Add(string ID, string Email, string AuthToken)
        {
            TElSAMLIDRecord Rec;
            FLock.WaitToWrite();
            try
            {
                Rec = new TElSAMLIDRecord();
                Rec.Email = Email;
                Rec.AuthToken = AuthToken;
                FDict.Add(ID, Rec);
            }
            finally
            {
                FLock.Done();
            };
        }

        public override void Remove(string ID)
        {
            FLock.WaitToWrite();
            try
            {
                FDict.Remove(ID);
            }
            finally
            {
                FLock.Done();
            };
        }

        /// <summary>
        /// True only when ID exists and AuthToken compares equal to the stored token via
        /// StringEquals. The return inside try still runs the finally block, so the lock is
        /// released.
        /// </summary>
        public override bool Check(string ID, string AuthToken)
        {
            TElSAMLIDRecord Rec;
            FLock.WaitToRead();
            try
            {
                Rec = FDict.GetItem(ID) as TElSAMLIDRecord;
                if (Rec != null)
                {
                    return StringEquals(AuthToken, Rec.AuthToken);
                }
                else
                {
                    return false;
                };
            }
            finally
            {
                FLock.Done();
            };
        }

        /// <summary>
        /// Handlers are combined into one multicast delegate, which GetAttribute invokes whenever
        /// an attribute other than "IDPEmail" is requested.
        /// </summary>
        public event TSBSAMLIDPGetAttributeEvent OnGetAttribute
        {
            add
            {
                FOnGetAttribute = Delegate.Combine(FOnGetAttribute, value) as TSBSAMLIDPGetAttributeEvent;
            }
            remove
            {
                FOnGetAttribute = Delegate.Remove(FOnGetAttribute, value) as TSBSAMLIDPGetAttributeEvent;
            }
        }

        public event TSBSAMLIDPSetAttributeEvent OnSetAttribute
        {
            add
            {
                FOnSetAttribute = Delegate.Combine(FOnSetAttribute, value) as TSBSAMLIDPSetAttributeEvent;
            }
            remove
            {
                FOnSetAttribute = Delegate.Remove(FOnSetAttribute, value) as TSBSAMLIDPSetAttributeEvent;
            }
        }
    }

    /// <summary>
    /// Holds the pieces of a single sign-on link: target URL, relay state and an integer
    /// service-provider index that defaults to zero.
    /// </summary>
    public class TElSAMLIdPSSOLink : TSBDisposableBase
    {
        private string FURL;
        private string FRelayState;
        private int FSPIndex;
        public TElSAMLIdPSSOLink()
        {
            FURL = EmptyString;
            FRelayState = EmptyString;
        }

        /// <summary>
        /// Releases both strings before calling the base destroy.
        /// </summary>
        public override void Destroy()
        {
            ReleaseString(ref FURL);
            ReleaseString(ref FRelayState);
            base.Destroy();
        }

        public string URL { get { return FURL; } set { FURL = value; } }

        public string RelayState { get { return FRelayState; } set { FRelayState = value; } }

        public int SPIndex { get { return FSPIndex; } set { FSPIndex = value; } }
    }

}
