/*
 * Exposes the WebDAV server's settings as properties and stores event subscriptions in private
 * multicast delegate fields. It also holds private helpers for request handling. One checks an
 * If-header resource's state list against FGlobalLockList and the resource's getetag property.
 * Others parse iCalendar date values, duration strings and free-busy periods, apply durations to
 * dates, and prefix vCard filter paths. The rest build DAV XML elements for supported privileges
 * and for the per-property results of a property write. The helpers get data through
 * DoReadProperty, AppendPrefix and DoGetPrivilegeDescription.
 */
using System;
using System.Collections;

using SBUtils;
using SBX509;
using SBMessages;
using SBXMLCore;
using SBXMLDefs;
using SBXMLUtils;
using SBVCard;
using SBSSLConstants;
using SBSSLCommon;
using SBSSLServer;
using SBHTTPSServer;
using SBWebDAVCommon;
using SBCustomFSAdapter;
using SBStrUtils;
using SBStringList;
using SBTypes;

namespace SBWebDAVServer
{
	/// <summary>
	/// Provides access to WebDAV services.
	/// </summary>
	public partial class TElWebDAVServer : TSBDisposableBase
	{
		/// <summary>
		/// Occurs when keys are needed for SRP ciphersuite.
		/// </summary>
		public event TSBServerSrpDbNeededEvent OnGetSrpDb
		{
			add
			{
				// Delegate.Combine returns the base Delegate type, so the cast back to the event's
				// delegate type is needed. Combining with a null field yields just the new
				// handler, so the first subscription needs no special case.
				FSRPDbNeeded = (TSBServerSrpDbNeededEvent) MulticastDelegate.Combine(FSRPDbNeeded, value);
			}
			remove
			{
				// Delegate.Remove returns null once the last handler is gone, so the field may be
				// null again and must be checked before it is invoked.
				FSRPDbNeeded = (TSBServerSrpDbNeededEvent) MulticastDelegate.Remove(FSRPDbNeeded, value);
			}
		}

		/// <summary>
		/// Specifies the file system adapter used by the server.
		/// </summary>
		public TElCustomFileSystemAdapter FileSystemAdapter
		{
			get
			{
				return FFSAdapter;
			}
			set
			{
				// Assignment goes through SetFileSystemAdapter rather than writing FFSAdapter
				// directly, so whatever that method does on a change also happens here.
				SetFileSystemAdapter(value);
			}
		}

		/// <summary>
		/// Specifies the global lock list used by the server.
		/// </summary>
		public TElWebDAVCustomLockList GlobalLockList
		{
			get
			{
				return FGlobalLockList;
			}
			set
			{
				// As with FileSystemAdapter, the setter delegates to SetGlobalLockList instead of
				// assigning FGlobalLockList. CheckIfResource later looks lock tokens up in that
				// field.
				SetGlobalLockList(value);
			}
		}

		/// <summary>
		/// Size of the transfer buffer.
		/// </summary>
		public int SendBufferSize
		{
			get
			{
				return FSendBufferSize;
			}
			set
			{
				// Stored exactly as given; this setter applies no range check.
				FSendBufferSize = value;
			}
		}

		/// <summary>
		/// Default timeout for locks.
		/// </summary>
		public long DefaultLockTimeout
		{
			get
			{
				return FDefaultLockTimeout;
			}
			set
			{
				FDefaultLockTimeout = value;
			}
		}

		/// <summary>
		/// Allows locks with Infinity timeout.
		/// </summary>
		public bool AllowInfinity
		{
			get
			{
				return FAllowInfinity;
			}
			set
			{
				FAllowInfinity = value;
			}
		}

		/// <summary>
		/// Allows to publish exclusive locks through DAV:lockdiscovery.
		/// </summary>
		public bool PublishExclusiveLocks
		{
			get
			{
				return FPublishExclusiveLocks;
			}
			set
			{
				FPublishExclusiveLocks = value;
			}
		}

		/// <summary>
		/// Allows to publish shared locks through DAV:lockdiscovery.
		/// </summary>
		public bool PublishSharedLocks
		{
			get
			{
				return FPublishSharedLocks;
			}
			set
			{
				FPublishSharedLocks = value;
			}
		}

		/// <summary>
		/// Allows to define the Content-Type response header.
		/// </summary>
		public string ResponseContentType
		{
			get
			{
				return FResponseContentType;
			}
			set
			{
				FResponseContentType = value;
			}
		}

		/// <summary>
		/// Allows to make the server compatible with Microsoft WebDAV Mini-redirector.
		/// </summary>
		public bool MicrosoftCompatible
		{
			get
			{
				return FMSCompatible;
			}
			set
			{
				FMSCompatible = value;
			}
		}

		/// <summary>
		/// Server name.
		/// </summary>
		public string ServerName
		{
			get
			{
				return FServerName;
			}
			set
			{
				FServerName = value;
			}
		}

		/// <summary>
		/// A plain flag held in FUseWellKnownURIs; getting or setting it has no side effects here.
		/// </summary>
		public bool UseWellKnownURIs
		{
			get
			{
				return FUseWellKnownURIs;
			}
			set
			{
				FUseWellKnownURIs = value;
			}
		}

		/// <summary>
		/// Fires when the server starts processing an HTTP request.
		/// </summary>
		public event TSBWebDAVBeforeRequestEvent OnBeforeRequest
		{
			add
			{
				FOnBeforeRequest = (TSBWebDAVBeforeRequestEvent) MulticastDelegate.Combine(FOnBeforeRequest, value);
			}
			remove
			{
				FOnBeforeRequest = (TSBWebDAVBeforeRequestEvent) MulticastDelegate.Remove(FOnBeforeRequest, value);
			}
		}

		/// <summary>
		/// Fires when the server receives an HTTP request. 
		/// </summary>
		public event TSBWebDAVRequestEvent OnRequest
		{
			add
			{
				FOnRequest = (TSBWebDAVRequestEvent) MulticastDelegate.Combine(FOnRequest, value);
			}
			remove
			{
				FOnRequest = (TSBWebDAVRequestEvent) MulticastDelegate.Remove(FOnRequest, value);
			}
		}

		/// <summary>
		/// Fires before sending an HTTP response.
		/// </summary>
		public event TSBWebDAVResponseEvent OnResponse
		{
			add
			{
				FOnResponse = (TSBWebDAVResponseEvent) MulticastDelegate.Combine(FOnResponse, value);
			}
			remove
			{
				FOnResponse = (TSBWebDAVResponseEvent) MulticastDelegate.Remove(FOnResponse, value);
			}
		}

		/// <summary>
		/// Fires before sending an HTTP response status code.
		/// </summary>
		public event TSBWebDAVStatusCodeEvent OnStatusCode
		{
			add
			{
				FOnStatusCode = (TSBWebDAVStatusCodeEvent) MulticastDelegate.Combine(FOnStatusCode, value);
			}
			remove
			{
				FOnStatusCode = (TSBWebDAVStatusCodeEvent) MulticastDelegate.Remove(FOnStatusCode, value);
			}
		}

		/// <summary>
		/// Fires when the client requests upload, sending an HTTP PUT request.
		/// </summary>
		public event TSBWebDAVBeforeUploadEvent OnBeforeUpload
		{
			add
			{
				FOnBeforeUpload = (TSBWebDAVBeforeUploadEvent) MulticastDelegate.Combine(FOnBeforeUpload, value);
			}
			remove
			{
				FOnBeforeUpload = (TSBWebDAVBeforeUploadEvent) MulticastDelegate.Remove(FOnBeforeUpload, value);
			}
		}

		/// <summary>
		/// Fires when the client requests download, sending an HTTP GET or HTTP HEAD request.
		/// </summary>
		public event TSBWebDAVBeforeDownloadEvent OnBeforeDownload
		{
			add
			{
				FOnBeforeDownload = (TSBWebDAVBeforeDownloadEvent) MulticastDelegate.Combine(FOnBeforeDownload, value);
			}
			remove
			{
				FOnBeforeDownload = (TSBWebDAVBeforeDownloadEvent) MulticastDelegate.Remove(FOnBeforeDownload, value);
			}
		}

		/// <summary>
		/// Fires when the file transfer is finished.
		/// </summary>
		public event TSBWebDAVTransferFinishedEvent OnTransferFinished
		{
			add
			{
				FOnTransferFinished = (TSBWebDAVTransferFinishedEvent) MulticastDelegate.Combine(FOnTransferFinished, value);
			}
			remove
			{
				FOnTransferFinished = (TSBWebDAVTransferFinishedEvent) MulticastDelegate.Remove(FOnTransferFinished, value);
			}
		}

		/// <summary>
		/// Fires when the authentication data is obtained from the request.
		/// </summary>
		public event TSBOnGetUserPasswordEvent OnGetUserPassword
		{
			add
			{
				FOnGetUserPassword = (TSBOnGetUserPasswordEvent) MulticastDelegate.Combine(FOnGetUserPassword, value);
			}
			remove
			{
				FOnGetUserPassword = (TSBOnGetUserPasswordEvent) MulticastDelegate.Remove(FOnGetUserPassword, value);
			}
		}

		/// <summary>
		/// Provides quota information.
		/// </summary>
		public event TSBWebDAVQueryQuotaEvent OnQueryQuota
		{
			add
			{
				FOnQueryQuota = (TSBWebDAVQueryQuotaEvent) MulticastDelegate.Combine(FOnQueryQuota, value);
			}
			remove
			{
				FOnQueryQuota = (TSBWebDAVQueryQuotaEvent) MulticastDelegate.Remove(FOnQueryQuota, value);
			}
		}

		/// <summary>
		/// Sends data to the remote host from an internal buffer.
		/// </summary>
		public event TSBSendEvent OnSend
		{
			add
			{
				FOnSend = (TSBSendEvent) MulticastDelegate.Combine(FOnSend, value);
			}
			remove
			{
				FOnSend = (TSBSendEvent) MulticastDelegate.Remove(FOnSend, value);
			}
		}

		/// <summary>
		/// Receives incoming data into an internal buffer.
		/// </summary>
		public event TSBReceiveEvent OnReceive
		{
			add
			{
				FOnReceive = (TSBReceiveEvent) MulticastDelegate.Combine(FOnReceive, value);
			}
			remove
			{
				FOnReceive = (TSBReceiveEvent) MulticastDelegate.Remove(FOnReceive, value);
			}
		}

		/// <summary>
		/// Fires when the client opens the connection.
		/// </summary>
		public event TSBOpenConnectionEvent OnOpenConnection
		{
			add
			{
				FOnOpenConnection = (TSBOpenConnectionEvent) MulticastDelegate.Combine(FOnOpenConnection, value);
			}
			remove
			{
				FOnOpenConnection = (TSBOpenConnectionEvent) MulticastDelegate.Remove(FOnOpenConnection, value);
			}
		}

		/// <summary>
		/// Validates the certificate.
		/// </summary>
		public event TSBCertificateValidateEvent OnCertificateValidate
		{
			add
			{
				FOnCertificateValidate = (TSBCertificateValidateEvent) MulticastDelegate.Combine(FOnCertificateValidate, value);
			}
			remove
			{
				FOnCertificateValidate = (TSBCertificateValidateEvent) MulticastDelegate.Remove(FOnCertificateValidate, value);
			}
		}

		/// <summary>
		/// Fires after ciphersuites are negotiated.
		/// </summary>
		public event TNotifyEvent OnCiphersNegotiated
		{
			add
			{
				FOnCiphersNegotiated = (TNotifyEvent) MulticastDelegate.Combine(FOnCiphersNegotiated, value);
			}
			remove
			{
				FOnCiphersNegotiated = (TNotifyEvent) MulticastDelegate.Remove(FOnCiphersNegotiated, value);
			}
		}

		/// <summary>
		/// Internally used to log SSL errors.
		/// </summary>
		public event TSBErrorEvent OnSSLError
		{
			add
			{
				FOnSSLError = (TSBErrorEvent) MulticastDelegate.Combine(FOnSSLError, value);
			}
			remove
			{
				FOnSSLError = (TSBErrorEvent) MulticastDelegate.Remove(FOnSSLError, value);
			}
		}

		/// <summary>
		/// Fires when a TLS extension is received.
		/// </summary>
		public event TSBExtensionsReceivedEvent OnExtensionsReceived
		{
			add
			{
				FOnExtensionsReceived = (TSBExtensionsReceivedEvent) MulticastDelegate.Combine(FOnExtensionsReceived, value);
			}
			remove
			{
				FOnExtensionsReceived = (TSBExtensionsReceivedEvent) MulticastDelegate.Remove(FOnExtensionsReceived, value);
			}
		}

		/// <summary>
		/// Fires when a TLS extension is prepared.
		/// </summary>
		public event TSBExtensionsPreparedEvent OnExtensionsPrepared
		{
			add
			{
				FOnExtensionsPrepared = (TSBExtensionsPreparedEvent) MulticastDelegate.Combine(FOnExtensionsPrepared, value);
			}
			remove
			{
				FOnExtensionsPrepared = (TSBExtensionsPreparedEvent) MulticastDelegate.Remove(FOnExtensionsPrepared, value);
			}
		}

		/// <summary>
		/// Fires if a private key is needed.
		/// </summary>
		public event TSBServerKeyNeededEvent OnKeyNeeded
		{
			add
			{
				FOnKeyNeeded = (TSBServerKeyNeededEvent) MulticastDelegate.Combine(FOnKeyNeeded, value);
			}
			remove
			{
				FOnKeyNeeded = (TSBServerKeyNeededEvent) MulticastDelegate.Remove(FOnKeyNeeded, value);
			}
		}

		/// <summary>
		/// Fires when the client closes the connection.
		/// </summary>
		public event TSBCloseConnectionEvent OnCloseConnection
		{
			add
			{
				FOnCloseConnection = (TSBCloseConnectionEvent) MulticastDelegate.Combine(FOnCloseConnection, value);
			}
			remove
			{
				FOnCloseConnection = (TSBCloseConnectionEvent) MulticastDelegate.Remove(FOnCloseConnection, value);
			}
		}

		/// <summary>
		/// Fires when a renegotiation starts.
		/// </summary>
		public event TSBRenegotiationStartEvent OnRenegotiationStart
		{
			add
			{
				FOnRenegotiationStart = (TSBRenegotiationStartEvent) MulticastDelegate.Combine(FOnRenegotiationStart, value);
			}
			remove
			{
				FOnRenegotiationStart = (TSBRenegotiationStartEvent) MulticastDelegate.Remove(FOnRenegotiationStart, value);
			}
		}

		/// <summary>
		/// Fires when remote server advertises certificate URLs.
		/// </summary>
		public event TSBCertificateURLsEvent OnCertificateURLs
		{
			add
			{
				FOnCertificateURLs = (TSBCertificateURLsEvent) MulticastDelegate.Combine(FOnCertificateURLs, value);
			}
			remove
			{
				FOnCertificateURLs = (TSBCertificateURLsEvent) MulticastDelegate.Remove(FOnCertificateURLs, value);
			}
		}

		/// <summary>
		/// Treats the state list of one If-header resource as a conjunction, returning false at the
		/// first state that does not hold and true if every state holds. Condition true means the
		/// state must match, false means it must not. An empty list returns true. A state of any
		/// other type leaves Result as it was, which is always true at that point, so it does not
		/// fail the check.
		/// </summary>
		bool CheckIfResource(TElWebDAVIfResource Resource, TElWebDAVIfHeader Header)
		{
			int i;
			TElWebDAVLock l;
			string s = null;
			bool B = false;
			bool Result = true;
			for (i = 0; i <= Resource.Count - 1; i++)
			{
				switch (Resource[i].AType)
				{
					case TSBWebDAVIfStateType.stLockToken:
						// The state's Value is used as a lock token and looked up in the
						// server-wide lock list.
						l = FGlobalLockList.Find(Resource[i].Value);
						if (l != null)
						{
							if (Resource[i].Condition)
							{
								// The token must exist and its lock must cover the URL named by
								// the header. Under a negated condition, the lock must not cover
								// that URL.
								Result = l.LocksURL(Header.URL);
							}
							else
							{
								Result = !l.LocksURL(Header.URL);
							}
						}
						else
						{
							// An unknown token fails a positive condition and satisfies a negated
							// one. For example, a negated state naming a token absent from the
							// list yields true.
							Result = !Resource[i].Condition;
						}
						break;
					case TSBWebDAVIfStateType.stEtag:
						// Reads the resource's DAV:getetag into s, and B reports whether a value
						// was obtained. If none is obtained, the state fails whether or not it is
						// negated.
						DoReadProperty(this, Header.URL, "DAV:", "getetag", ref s, null, ref B);
						if (!B)
						{
							Result = false;
						}
						else if (Resource[i].Condition)
						{
							// This is an ordinal, case-sensitive string comparison, so the stored
							// ETag and the header value must match character for character,
							// including any quotes.
							Result = s == Resource[i].Value;
						}
						else
						{
							Result = s != Resource[i].Value;
						}
						break;
				}
				// Stops at the first failing state; later states are not evaluated.
				if (!Result)
				{
					return Result;
				}
			}
			return Result;
		}

		/// <summary>
		/// Converts a single calendar property to a DateTime. IsDateTime tells the caller whether
		/// the value carried a time part or was a bare date.
		/// </summary>
		DateTime GetDirInfoDateTime(TElDirInfoPropertiesList Pl, ref bool IsDateTime)
		{
			TElDirInfoAttribute a;
			int Y, M, D;
			string s, ys, ms, ds;
			DateTime Result = new DateTime(0);
			s = Pl.SingleProperty.Value;
			a = Pl.SingleProperty.AttributeByName("VALUE");
			// With VALUE=DATE the value is read at fixed positions: four year digits, then two
			// month digits, then two day digits. The result is at midnight, with zero hours,
			// minutes, seconds and milliseconds.
			if (a != null && SBStrUtils.__Global.StringEquals(a.Value, "DATE"))
			{
				IsDateTime = false;
				ys = SBStrUtils.__Global.StringSubstring(s, 0, 4);
				ms = SBStrUtils.__Global.StringSubstring(s, 4, 2);
				ds = SBStrUtils.__Global.StringSubstring(s, 6, 2);
				Y = SBStrUtils.__Global.StrToInt(ys);
				M = SBStrUtils.__Global.StrToInt(ms);
				D = SBStrUtils.__Global.StrToInt(ds);
				Result = SBUtils.__Global.SBEncodeDateTime(Y, M, D, 0, 0, 0, 0);
			}
			else
			{
				IsDateTime = true;
				// Any other value, including one with no VALUE attribute, is handed whole to
				// CalDAVTimeToDateTime.
				Result = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(s);
			}
			return Result;
		}

		/// <summary>
		/// Parses a duration such as "-P1W2DT3H" into its parts and returns true only if the whole
		/// string was consumed. For that example, Negative is true, Weeks is 1, Days is 2 and Hours
		/// is 3, with Mins and Secs left at 0. A letter seen twice overwrites the earlier count.
		/// 'M' always sets Mins, whether or not it follows 'T'.
		/// </summary>
		bool ParseDuration(string Duration, ref bool Negative, ref int Weeks, ref int Days, 
			ref int Hours, ref int Mins, ref int Secs)
		{
			string s;
			string tmp;
			int i, j;
			bool Result = false;
			// A null or empty input returns false before any out value is touched, so the caller's
			// values stay as they were.
			if ((Duration == null) || (Duration.Length == 0))
			{
				return Result;
			}
			// Parts not named in the string end up zero, so "PT5M" yields only Mins = 5.
			Weeks = 0;
			Days = 0;
			Hours = 0;
			Mins = 0;
			Secs = 0;
			s = Duration;
			tmp = SBStrUtils.__Global.EmptyString;
			// Negative is set before the 'P' check, so it may be updated even when parsing then
			// fails.
			Negative = s[0] == '-';
			if (s[0] == '-' || s[0] == '+')
			{
				s = SBStrUtils.__Global.StringSubstring(s, 1);
			}
			if (s[0] != 'P')
			{
				return Result;
			}
			// Digits build up in tmp until a unit letter consumes them. The letter 'T' only
			// separates the date part from the time part, as in "PT5M".
			for (i = 1; i <= s.Length - 1; i++)
			{
				j = s[i];
				// Character codes 48 to 57 are the ASCII digits '0' to '9'. Any other character,
				// such as a lowercase letter or '.', reaches the switch and ends in the default
				// branch.
				if (j >= 48 && j <= 57)
				{
					tmp += new string(s[i], 1);
				}
				else
				{
					try
					{
						switch (j)
						{
							case 84:
								/* T */
								if (tmp.Length > 0)
								{
									// Digits pending at a 'T', as in "P5T", have no unit, so the
									// string is rejected.
									return Result;
								}
								break;
							case 87:
								/* W */
								Weeks = SBStrUtils.__Global.StrToInt(tmp);
								break;
							case 68:
								/* D */
								Days = SBStrUtils.__Global.StrToInt(tmp);
								break;
							case 72:
								/* H */
								Hours = SBStrUtils.__Global.StrToInt(tmp);
								break;
							case 77:
								/* M */
								Mins = SBStrUtils.__Global.StrToInt(tmp);
								break;
							case 83:
								/* S */
								Secs = SBStrUtils.__Global.StrToInt(tmp);
								break;
							default:
								/* unknown symbol */
								return Result;
						}
					}
					catch (Exception)
					{
						// A failed conversion of the collected digits is reported as an unparsable
						// duration rather than thrown to the caller.
						return Result;
					}
					// Cleared after each unit letter so that the next number starts fresh.
					tmp = SBStrUtils.__Global.EmptyString;
				}
			}
			// Digits with no closing unit letter, as in "P5", make the string invalid.
			if (tmp.Length > 0)
			{
				return Result;
			}
			return true;
		}

		/// <summary>
		/// Applies a parsed duration to DT. Weeks become days at 7 each, then days, hours, minutes
		/// and seconds are added in that order, all subtracted when Negative is set. For example,
		/// Weeks = 1, Days = 2 and Hours = 3 move DT forward 9 days and 3 hours.
		/// </summary>
		DateTime AddDuration(DateTime DT, bool Negative, int Weeks, int Days, int Hours, int Mins, int Secs)
		{
			DateTime Result;

			if (!Negative)
			{
				Result = SBUtils.__Global.DateTimeAddDays(DT, Weeks * 7);
				Result = SBUtils.__Global.DateTimeAddDays(Result, Days);
				Result = SBUtils.__Global.DateTimeAddHours(Result, Hours);
				Result = SBUtils.__Global.DateTimeAddMinutes(Result, Mins);
				Result = SBUtils.__Global.DateTimeAddSeconds(Result, Secs);
			}
			else
			{
				Result = SBUtils.__Global.DateTimeAddDays(DT, -(Weeks * 7));
				Result = SBUtils.__Global.DateTimeAddDays(Result, -Days);
				Result = SBUtils.__Global.DateTimeAddHours(Result, -Hours);
				Result = SBUtils.__Global.DateTimeAddMinutes(Result, -Mins);
				Result = SBUtils.__Global.DateTimeAddSeconds(Result, -Secs);
			}

			return Result;
		}

		/// <summary>
		/// Accepts only text of the form "start/end" with exactly one '/'. Each side is converted
		/// by CalDAVTimeToDateTime, so the second part must itself be a time value. Returns true
		/// only if neither side converted to EmptyDateTime.
		/// </summary>
		bool ParseFreeBusyPeriod(string FB, ref DateTime Start, ref DateTime End_)
		{
			bool Result = false;
			string[] spl;

			spl = SBStrUtils.__Global.StringSplit(FB, '/');
			if (spl == null || spl.Length != 2)
			{
				return Result;
			}
			// Start and End_ are assigned before validation, so the caller sees the converted
			// values even when false is returned.
			Start = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(spl[0]);
			End_ = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(spl[1]);
			return !SBUtils.__Global.DateTimeEquals(Start, SBUtils.__Global.EmptyDateTime()) && !SBUtils.__Global.DateTimeEquals(End_, SBUtils.__Global.EmptyDateTime());
		}

		/// <summary>
		/// Turns a list of vCard property names into filter paths. An empty input yields an empty
		/// list with no "C:/VCARD" entry. Otherwise, ["FN", "EMAIL"] becomes ["C:/VCARD",
		/// "P:/VCARD/FN", "P:/VCARD/EMAIL"].
		/// </summary>
		TElStringList PreparseVCardFilter(TElStringList SL)
		{
			TElStringList Preparsed = new TElStringList();
			if (SL.Count == 0)
			{
				return Preparsed;
			}
			Preparsed.Add("C:/VCARD");
			for (int i = 0; i <= SL.Count - 1; i++)
			{
				Preparsed.Add("P:/VCARD/" + SL[i]);
			}
			return Preparsed;
		}

		/// <summary>
		/// Builds a DAV:supported-privilege element. It holds a DAV:privilege child wrapping the
		/// element named by PrivilegeToStr, a DAV:abstract marker when IsPrivilegeAbstract says so,
		/// and a DAV:description element.
		/// </summary>
		TElXMLDOMElement CreateSupportedPrivilege(TElXMLDOMDocument Doc, short Privilege)
		{
			TElXMLDOMElement Result, n, priv;
			string s1 = null, s2 = null;

			Result = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "supported-privilege"));
			n = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "privilege"));
			Result.AppendChild(n);
			priv = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", __Global.PrivilegeToStr(Privilege)));
			n.AppendChild(priv);
			if (IsPrivilegeAbstract(Privilege))
			{
				n = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "abstract"));
				Result.AppendChild(n);
			}
			// s1 becomes the description text and s2 its xml:lang value. Both start null and stay
			// null if DoGetPrivilegeDescription does not set them.
			DoGetPrivilegeDescription(Privilege, ref s1, ref s2);
			n = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "description"));
			n.SetAttributeNS("http://www.w3.org/XML/1998/namespace", "lang", s2);
			n.TextContent = s1;
			Result.AppendChild(n);
			
			return Result;
		}

		/// <summary>
		/// Writes each property in List with the value at the same index in NewValues, and stops at
		/// the first one that fails. Returns null when every write succeeds. Otherwise it returns a
		/// DAV:propstat in which each property has its own DAV:prop element holding its name and a
		/// status.
		/// </summary>
		TElXMLDOMElement WritePropertiesReportErrors(TElXMLDOMDocument Doc, string URL, ArrayList List, TElStringList NewValues)
		{
			TElXMLDOMElement Result, n1, n2;
			int ErrorItem, i;
			TElWebDAVProperty Prop;

			Result = null;
			ErrorItem = -1;
			try
			{
				for (i = 0; i <= List.Count - 1; i++)
				{
					Prop = List[i] as TElWebDAVProperty;
					// Because || short-circuits, Write is never called for a protected property.
					// NewValues must have at least List.Count entries, since it is indexed in step
					// with List.
					if (Prop.Protect || !Prop.Write(URL, NewValues[i]))
					{
						ErrorItem = i;
						break;
					}
				}
			}
			finally
			{
				// No report is built when every write succeeded. If Write throws, ErrorItem is
				// still -1 here and the exception continues to the caller.
				if (ErrorItem >= 0)
				{
					Result = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "propstat"));
					for (i = 0; i <= List.Count - 1; i++)
					{
						n1 = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
						Result.AppendChild(n1);
						Prop = List[i] as TElWebDAVProperty;
						n2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
						n1.AppendChild(n2);
						n2 = Doc.CreateElement(AppendPrefix("DAV:", "status"));
						n1.AppendChild(n2);
						// Only the failing item gets its own cause: 403 if it is protected, 409 if
						// Write returned false. For example, with three properties where the
						// second fails, the statuses are 424, 409 and 424. The first was already
						// written and is not reverted here, while the third was never attempted.
						if (i == ErrorItem)
						{
							if ((List[ErrorItem] as TElWebDAVProperty).Protect)
							{
								n2.InnerXML = "HTTP/1.1 403 Forbidden";
							}
							else
							{
								n2.InnerXML = "HTTP/1.1 409 Conflict";
							}
						}
						else
						{
							n2.InnerXML = "HTTP/1.1 424 Failed Dependency";
						}
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Performs the same sequential writes as WritePropertiesReportErrors but always returns a
		/// DAV:propstat, including on success.
		/// </summary>
		TElXMLDOMElement WritePropertiesReportStatus(TElXMLDOMDocument Doc, string URL, ArrayList List, TElStringList NewValues)
		{
			TElXMLDOMElement Result, n1, n2;
			int i, ErrorItem;
			TElWebDAVProperty Prop;

			Result = null;
			ErrorItem = -1;
			try
			{
				for (i = 0; i <= List.Count - 1; i++)
				{
					Prop = List[i] as TElWebDAVProperty;
					if (Prop.Protect || !Prop.Write(URL, NewValues[i]))
					{
						ErrorItem = i;
						break;
					}
				}
			}
			finally
			{
				Result = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "propstat"));
				// On success, one DAV:prop element lists every property name, followed by a single
				// "200 OK" status for all of them.
				if (ErrorItem == -1)
				{
					n1 = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
					Result.AppendChild(n1);
					for (i = 0; i <= List.Count - 1; i++)
					{
						Prop = List[i] as TElWebDAVProperty;
						n2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
						n1.AppendChild(n2);
					}
					n1 = Doc.CreateElement(AppendPrefix("DAV:", "status"));
					n1.InnerXML = "HTTP/1.1 200 OK";
					Result.AppendChild(n1);
				}
				else
				{
					// On failure, the layout matches WritePropertiesReportErrors: one DAV:prop per
					// property, with 403 or 409 for the failing item and 424 for every other item.
					for (i = 0; i <= List.Count - 1; i++)
					{
						n1 = Doc.CreateElement(AppendPrefix("DAV:", "prop"));
						Result.AppendChild(n1);
						Prop = List[i] as TElWebDAVProperty;
						n2 = Doc.CreateElementNS(Prop.NS, AppendPrefix(Prop.NS, Prop.Name));
						n1.AppendChild(n2);
						n2 = Doc.CreateElement(AppendPrefix("DAV:", "status"));
						n1.AppendChild(n2);
						if (i == ErrorItem)
						{
							if ((List[ErrorItem] as TElWebDAVProperty).Protect)
							{
								n2.InnerXML = "HTTP/1.1 403 Forbidden";
							}
							else
							{
								n2.InnerXML = "HTTP/1.1 409 Conflict";
							}
						}
						else
						{
							n2.InnerXML = "HTTP/1.1 424 Failed Dependency";
						}
					}
				}
			}
			return Result;
		}
	}
}
