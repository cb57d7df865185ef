/*
 * Runs each HTTP request through header, body and dispatch stages for a WebDAV server, and builds
 * the property and MIME tables the request handlers use. DoRequestHeadersReceived leads to
 * IntProcessHeaders and then IntProcessLicensedHeaders, which check the licence and configuration,
 * reset the per-request fields and run OnBeforeRequest. DoAfterAuthorization prepares POST and PUT
 * and handles requests without a body at once. Requests with a body are collected by
 * IntProcessBodyPart, either in FData or written straight to the file-system adapter, and are
 * handled in IntBodyReceived. ProcessRequest picks the handler for the HTTP method; every stage
 * reads and writes the same per-request fields on the server instance.
 */
using System;
using System.ComponentModel;
using SBUtils;
using SBStrUtils;
using SBHTTPSCommon;
using SBWebDAVCommon;
using SBHTTPSServer;

namespace SBWebDAVServer
{
public partial class TElWebDAVServer : SBUtils.TSBDisposableBase
{
	/// <summary>
	/// Calls the one handler that matches the current request's method; the handlers build the
	/// reply in the shared response fields, and the callers send it after this returns.
	/// </summary>
	protected internal void ProcessRequest()
	{
		TElWebDAVServer e = this;

		string method = null;
		bool isCardRoot = false, isCalRoot = false;

		// IsWellKnownURL is the leftmost operand, so it always runs and sets isCardRoot and
		// isCalRoot; the branch is taken only when well-known URIs and ACL are both enabled.
		if ((e.IsWellKnownURL(ref isCardRoot, ref isCalRoot) && (FUseWellKnownURIs)) && (e.ACLOptions.UseACL))
		{
			
			// At most one redirect flag is set, and the address book is checked first. A URL that
			// is both a card root and a calendar root with CardDAV on sets only
			// FRedirectToAddressBook.
			if ((e.CardDAVOptions.UseCardDAV) && (isCardRoot))
				FRedirectToAddressBook = true;
			else if ((e.CalDAVOptions.UseCalDAV) && (isCalRoot))
				FRedirectToCalendar = true;	
			
				// This return runs whenever the outer branch is taken, even if neither flag was
				// set, so no method handler runs for such a URL and the flags are all this branch
				// produces.
				return;
		}
		
		switch (FCurrentRequest.Method)
		{
			case TSBHTTPMethod.hmGet:
				e.ProcessGetReq();
				break;
			case TSBHTTPMethod.hmHead:
				e.ProcessHeadReq();
				break;
			case TSBHTTPMethod.hmOptions:
				e.ProcessOptionsReq();
				break;
			case TSBHTTPMethod.hmDelete:
				e.ProcessDeleteReq();
				break;
			// POST and PUT share one handler, which matches DoAfterAuthorization calling
			// InitProcessPutReq for both methods.
			case TSBHTTPMethod.hmPost:
			case TSBHTTPMethod.hmPut:
				e.ProcessPutReq();
				break;
			case TSBHTTPMethod.hmCustom:
				// Methods that HTTP does not name arrive as hmCustom with the verb as text; it is
				// upper-cased with the invariant culture, so "propfind" and "PROPFIND" reach the
				// same case.
				switch (method = SBStrUtils.__Global.StringToUpperInvariant(FCurrentRequest.CustomMethod))
				{
					case "LOCK":
					// FData holds the request body. A LOCK with a body asks for a new lock, and an
					// empty LOCK is treated as a refresh of an existing one.
					if (FData.Length > 0)
						e.ProcessLockReq();
					else
						e.ProcessRefreshLockReq();
					break;
					case "MKCOL":
					e.ProcessMkColReq();
					break;
					case "MOVE":
					// MOVE and COPY share ProcessCopyReq, and the flag tells the two apart: true
					// for MOVE, false for COPY.
					e.ProcessCopyReq(true);
					break;
					case "COPY":
					e.ProcessCopyReq(false);
					break;
					case "UNLOCK":
					e.ProcessUnlockReq();
					break;
					case "PROPFIND":
					e.ProcessPropfindReq();
					break;
					case "PROPPATCH":
					e.ProcessProppatchReq();
					break;
					case "ACL":
					e.ProcessACLReq();
					break;
					case "REPORT":
					e.ProcessReportReq();
					break;
					case "MKCALENDAR":
					e.ProcessMkCalendarReq();
					break;
					// Custom verbs not listed here get the same unknown-method handling as
					// standard methods that have no case.
					default:
					e.ProcessUnknownReq();
						break;
				}
				break;
			default:
				e.ProcessUnknownReq();
				break;
		}
	}

	/// <summary>
	/// Rebuilds FPropList from scratch. The options read here (FMSCompatible, FOnQueryQuota, ACL,
	/// CardDAV, CalDAV) are checked only when this runs, so changing them later has no effect on
	/// the list until it is called again.
	/// </summary>
	protected internal void SetupStandardProperties()
	{
		TElWebDAVServer e = this;

		TElWebDAVProperty prop;
		int i;
		// Releases every property already registered before the list is cleared, so running this
		// again neither keeps stale objects alive nor adds duplicates.
		for (i = 0; i <= FPropList.Count - 1; ++i)
		{
			prop = FPropList[i] as TElWebDAVProperty;
			object obj = prop;
			SBUtils.__Global.FreeAndNil(ref obj);
		}
		FPropList.Clear();

		// Properties built with the server as first argument get no handlers here. Those built
		// with null get explicit read, write and remove handlers attached below.
		prop = new TElWebDAVProperty(this, "DAV:", "displayname", true, 
			false, false, false, false, false, false, true);
		prop.Search = true;
		prop.Description = "Full name";
		e.AddProperty(prop);
		e.AddProperty(new TElWebDAVProperty(this, "DAV:", "getcontentlanguage", true, 
			false, false, false, false, false, false, true));
		e.AddProperty(new TElWebDAVProperty(this, "DAV:", "getcontenttype", true, 
			false, false, false, false, false, false, true));
		e.AddProperty(new TElWebDAVProperty(this, "DAV:", "getetag", true, 
			false, false, false, false, false, false, true));

		// creationdate and getlastmodified have their own write handlers. The other computed
		// properties send writes and removes to the shared stub handlers.
		prop = new TElWebDAVProperty(null, "DAV:", "creationdate", true,
			true, false, false, false, false, false, false);
		prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoCreationDateReadValue);
		prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoCreationDateWriteValue);
		prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
		e.AddProperty(prop);

		// These ten DAV: properties are added whatever the options are; IntProcessLicensedHeaders
		// refuses to handle requests unless its standard DAV: names are all present in the list.
		prop = new TElWebDAVProperty(null, "DAV:", "getlastmodified", true, 
			true, false, false, false, false, false, false);
		prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoLastModifiedReadValue);
		prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoLastModifiedWriteValue);
		prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
		e.AddProperty(prop);

		prop = new TElWebDAVProperty(null, "DAV:", "getcontentlength", true, 
			true, false, false, false, false, false, false);
		prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoContentLengthReadValue);
		prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
		prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
		e.AddProperty(prop);

		prop = new TElWebDAVProperty(null, "DAV:", "resourcetype", true,
			true, true, false, false, false, false, false);
		prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoResourceTypeReadValue);
		prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
		prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
		e.AddProperty(prop);

		prop = new TElWebDAVProperty(null, "DAV:", "lockdiscovery", true,
			true, true, false, false, false, false, false);
		prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoLockdiscoveryReadValue);
		prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
		prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
		e.AddProperty(prop);

		prop = new TElWebDAVProperty(null, "DAV:", "supportedlock", true,
			true, true, false, false, false, false, false);
		prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoSupportedlockReadValue);
		prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
		prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
		e.AddProperty(prop);

		// The Microsoft-namespace properties exist only in MS-compatible mode. Each one removes
		// any DoReadProperty read handler and adds its own Win32 reader, so reads are answered
		// only by that reader.
		if (FMSCompatible)
		{
			prop = new TElWebDAVProperty(this, "urn:schemas-microsoft-com:", 
				"Win32FileAttributes", true, false, false, false, false, false, false, true);
			// Removing a newly created delegate works because .NET compares delegates by target
			// and method, not by instance.
			prop.OnReadValue -= new TSBWebDAVPropertyReadValueEvent(this.DoReadProperty);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoWin32FileAttributesReadValue);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(this, "urn:schemas-microsoft-com:", 
				"Win32CreationTime", false, false, false, false, false, false, false, true);
			prop.OnReadValue -= new TSBWebDAVPropertyReadValueEvent(this.DoReadProperty);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoWin32CreationTimeReadValue);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(this, "urn:schemas-microsoft-com:", 
				"Win32LastAccessTime", false, false, false, false, false, false, false, true);
			prop.OnReadValue -= new TSBWebDAVPropertyReadValueEvent(this.DoReadProperty);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoWin32LastAccessTimeReadValue);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(this, "urn:schemas-microsoft-com:", 
				"Win32LastModifiedTime", false, false, false, false, false, false, false, true);
			prop.OnReadValue -= new TSBWebDAVPropertyReadValueEvent(this.DoReadProperty);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoWin32LastModifiedTimeReadValue);
			e.AddProperty(prop);
		}

		// The quota properties are offered only when a quota query handler is assigned, because
		// their read handlers need it to get values.
		if (FOnQueryQuota != null)
		{
			prop = new TElWebDAVProperty(null, "DAV:", "quota-available-bytes", true,
				true, false, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoQuotaAvailableReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "quota-used-bytes", true,
				true, false, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoQuotaUsedReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);
		}

		// The ACL and principal properties need both UseACL and a principal backend. With ACL on
		// but no backend, none of them is registered.
		if ((e.ACLOptions.UseACL) && (e.ACLOptions.PrincipalBackend != null))
		{
			prop = new TElWebDAVProperty(null, "DAV:", "alternate-URI-set", true,
				true, true, false, true, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoAltURISetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "principal-URL", true,
				true, true, true, true, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoPrincipalURLReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "group-member-set", true,
				true, true, false, true, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoGroupMemberSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "group-membership", true,
				true, true, false, true, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoGroupMembershipReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "owner", true,
				true, true, true, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoOwnerReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "group", true,
				true, true, true, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoGroupReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "current-user-privilege-set", true,
				true, true, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoCurrentUserPrivilegeSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "supported-privilege-set", true,
				true, true, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoSupportedPrivilegeSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "acl-restrictions", true,
				true, true, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoAclRestrictionsReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			// acl is the one ACL property with a real write handler, DoAclWriteValue; the other
			// ACL properties send writes to the stub.
			prop = new TElWebDAVProperty(null, "DAV:", "acl", true,
				true, true, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoAclReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoAclWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "inherited-acl-set", true,
				true, true, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoInheritedAclSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "principal-collection-set", true,
				true, true, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoPrincipalCollectionSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "DAV:", "supported-report-set", true,
				true, true, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoSupportedReportSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			// Principal properties

			prop = new TElWebDAVProperty(null, "DAV:", "current-user-principal", true,
				true, true, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoCurrentUserPrincipalReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);
		}

		// The CardDAV properties use the carddav namespace. addressbook-description and
		// principal-address are built with the server as owner, and the rest are computed.
		if (e.CardDAVOptions.UseCardDAV)
		{
			prop = new TElWebDAVProperty(this, "urn:ietf:params:xml:ns:carddav", "addressbook-description", true,
				false, false, false, false, true, false, true);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:carddav", "supported-address-data", true,
				true, true, false, false, true, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoSupportedAddressDataReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:carddav", "max-resource-size", true,
				true, false, false, false, true, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoMaxCardResourceSizeReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:carddav", "addressbook-home-set", true,
				true, true, true, true, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoAddressBookHomeSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(this, "urn:ietf:params:xml:ns:carddav", "principal-address", true,
				true, true, true, true, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoPrincipalAddressReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:carddav", "supported-collation-set", true,
				true, true, false, false, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoCardSupportedCollationSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			// address-data and calendar-data use OnReadExValue, the extended read event, and not
			// OnReadValue.
			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:carddav", "address-data", true,
				true, true, false, false, false, false, false);
			prop.OnReadExValue += new TSBWebDAVPropertyReadExValueEvent(this.DoAddressDataReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);
		}

		if (e.CalDAVOptions.UseCalDAV)
		{
			// calendar-description and calendar-timezone are built with the server as owner and
			// get no explicit handlers, like the other owner-built properties.
			prop = new TElWebDAVProperty(this, "urn:ietf:params:xml:ns:caldav", "calendar-description", true,
				false, false, false, false, false, true, true);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(this, "urn:ietf:params:xml:ns:caldav", "calendar-timezone", true,
				false, false, false, false, false, true, true);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:caldav", "supported-calendar-data", true,
				true, true, false, false, false, true, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoSupportedCalendarDataReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:caldav", "supported-calendar-component-set", true,
				true, true, false, false, false, true, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoSupportedCalendarComponentSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:caldav", "max-resource-size", true,
				true, false, false, false, false, true, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoMaxCalResourceSizeReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:caldav", "min-date-time", true,
				true, false, false, false, false, true, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoMinDataTimeReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:caldav", "max-date-time", true,
				true, false, false, false, false, true, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoMaxDataTimeReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:caldav", "max-instances", true,
				true, false, false, false, false, true, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoMaxInstancesReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:caldav", "max-attendees-per-instance", true,
				true, false, false, false, false, true, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoMaxAttendeesPerInstanceReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:caldav", "calendar-home-set", true,
				true, true, false, true, false, false, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoCalendarHomeSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:caldav", "supported-collation-set", true,
				true, true, false, false, false, true, false);
			prop.OnReadValue += new TSBWebDAVPropertyReadValueEvent(this.DoCalSupportedCollationSetReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);

			prop = new TElWebDAVProperty(null, "urn:ietf:params:xml:ns:caldav", "calendar-data", true,
				true, true, false, false, false, false, false);
			prop.OnReadExValue += new TSBWebDAVPropertyReadExValueEvent(this.DoCalendarDataReadValue);
			prop.OnWriteValue += new TSBWebDAVPropertyWriteValueEvent(this.DoSuccessStubWriteValue);
			prop.OnRemove += new TSBWebDAVPropertyRemoveEvent(this.DoSuccessStubRemove);
			e.AddProperty(prop);
		}
	}

	/// <summary>
	/// Adds extension=type pairs, with no leading dot, to FMIMETypesMap. The map is not cleared
	/// first, so a second call adds each pair again.
	/// </summary>
	protected internal void SetupStandardMimeTypes()
	{

		FMIMETypesMap.Add(@"txt=text/plain");
		FMIMETypesMap.Add(@"html=text/html");
		FMIMETypesMap.Add(@"rtf=text/rtf");
		FMIMETypesMap.Add(@"xml=text/xml");
		FMIMETypesMap.Add(@"pdf=application/pdf");
		FMIMETypesMap.Add(@"zip=application/zip");
		FMIMETypesMap.Add(@"png=image/png");
		FMIMETypesMap.Add(@"jpg=image/jpeg");
		FMIMETypesMap.Add(@"vcf=text/vcard");
		FMIMETypesMap.Add(@"ics=text/calendar");
	}

	/// <summary>
	/// Entry point for request headers. The licence check runs before any request state is touched,
	/// and a failure throws EElLicenseError, so none of the fields from the previous request are
	/// reset.
	/// </summary>
	protected internal void IntProcessHeaders(TElHTTPServerRequestParams RequestInfo, bool SendHeaders, ref bool Accepted)
	{
		TElWebDAVServer e = this;

		int TmpResult;
		int ResultCode;
		string ResultString;

		SBUtils.__Global.CheckLicenseKey(8);
		if (!SBUtils.__Global.SwSPackageIncluded(18))
		{
			throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
		}
		// All header work past the licence check is done by IntProcessLicensedHeaders, with the
		// same arguments.
		e.IntProcessLicensedHeaders(RequestInfo, SendHeaders, ref Accepted);
	}

	/// <summary>What IntProcessHeaders does once the licence check has passed.</summary>
	internal void IntProcessLicensedHeaders(TElHTTPServerRequestParams RequestInfo, bool SendHeaders, ref bool Accepted)
	{
		TElWebDAVServer e = this;

		int TmpResult;
		int ResultCode;
		string ResultString;

		// Stored so that SendResponseHeaders can skip writing headers when the caller asked for
		// none.
		FSendHeaders = SendHeaders;

		// Every file operation goes through FFSAdapter, so a request is refused with an exception
		// when no adapter is set.
		if (FFSAdapter == null)
			throw new EElWebDAVServerError(@"FileSystemAdapter property is not set");

		// Checks the first ten names in WebDAVStandardProperties under DAV:. If FPropList is
		// cleared or SetupStandardProperties never ran, every request throws at this point.
		for (TmpResult = 1; TmpResult <= 10; ++TmpResult)
		{
			if (e.GetProperty("DAV:", SBWebDAVCommon.__Global.WebDAVStandardProperties[TmpResult - 1]) == null)
			{
				throw new EElWebDAVServerError(@"Not all standard WebDAV property classes set");
			}
		}

		// The server keeps one request's state in fields, so each header stage resets them all.
		// Without this, body bytes, upload counters, the open file, the lock or the redirect flags
		// from the last request would carry into this one.
		FCurrentRequest = RequestInfo;
		FCurrentResponse = new TElHTTPServerResponseParams();
		// The URL is decoded and reduced to its path, its ".." dropped, once here, so every handler
		// works on the decoded path and not on the raw request target.
		FCurrentRequest.URL = NormalizeURLPath(SBEncoding.__Global.URLDecode(FCurrentRequest.URL, false));
		// Each response starts with no body and no chunked transfer; the handlers change this when
		// they produce content.
		FCurrentResponse.ContentLength = 0;
		FCurrentResponse.UseChunkedTransfer = false;
		FData.SetLength(0);
		FResponse.SetLength(0);
		FSkipData = false;
		FPutStarted = false;
		FPutURL = "";
		FPutVCard = false;
		FPutCal = false;
		FUploaded = 0;
		// -1 means no upload limit, as IntProcessBodyPart reads it; any other value counts the
		// bytes still allowed.
		FUploadLimit = -1;
		FRespXML = SBStrUtils.__Global.EmptyString;
		FCurrentFile = null;
		FCurrentLock = null;
		FRedirectToCalendar = false;
		FRedirectToAddressBook = false;
		// The hash covers only bytes that are written to the file during a streamed PUT, so it
		// must start empty for each request.
		FCurrentHash.Reset();

		// Requests are accepted by default. 403 and an empty reason are used only if
		// OnBeforeRequest rejects the request and does not set its own code.
		Accepted = true;
		ResultCode = 403;
		ResultString = SBStrUtils.__Global.EmptyString;
		// When the request needs authentication and has no Authorization header, the stored
		// username is released so a name from an earlier request is not used for this one.
		if (FCurrentRequest.RequireAuth && SBStrUtils.__Global.StringIsEmpty(FCurrentRequest.Authorization))
		{
			SBUtils.__Global.ReleaseString(ref FUsername);
		}
		if (FOnBeforeRequest != null)
		{
			FOnBeforeRequest(this, FCurrentRequest, ref Accepted, ref ResultCode, ref ResultString);
		}

		// A rejected request gets its status and reason sent now, and FSkipData makes the body
		// stages ignore anything that follows.
		if (!Accepted)
		{
			e.DoStatusCode(ResultCode);
			FCurrentResponse.ReasonPhrase = ResultString;
			e.SendResponse();
			FSkipData = true;
			return;
		}

		// Requests without a body fire OnRequest here with the empty FData; requests with a body
		// fire it in IntBodyReceived, so it fires once in either case.
		if ((FOnRequest != null) && (FCurrentRequest.ContentLength <= 0) && (!FCurrentRequest.Chunked))
		{
			FOnRequest(this, FCurrentRequest, FData);
		}
	}

	/// <summary>
	/// Handles each received part of the body. The checks below keep the body out of FData, and
	/// stop the upload, once a response has already been sent.
	/// </summary>
	protected internal void IntProcessBodyPart(byte[] Buffer)
	{
		TElWebDAVServer e = this;

		int c3;
		int Len, Written = 0;

		if (FSkipData)
		{
			return;
		}

		// Same as !FPutStarted || FPutVCard || FPutCal. Everything except a streamed PUT of an
		// ordinary file is collected in FData; vCard and calendar uploads are collected in memory
		// too.
		if (!FPutStarted || (FPutStarted && FPutVCard) || (FPutStarted && FPutCal))
		{
			FData.Write(Buffer, 0, (Buffer != null ? Buffer.Length : 0));
		}
		else
		{
			// No limit is set, so the whole buffer is written.
			if (FUploadLimit == -1)
			{
				Len = (Buffer != null ? Buffer.Length : 0);
			}
			else
			{
				// The limit has run out, so the rest of the body is ignored. No error status is
				// set here.
				if (FUploadLimit == 0)
				{
					FSkipData = true;
					return;
				}
				// Caps the write at the bytes still allowed. For example, a limit of 1000 and a
				// 4096-byte buffer give Len 1000 and a limit of 0, so the other 3096 bytes are
				// dropped and the next part is skipped.
				Len = (int)(SBUtils.__Global.Min(FUploadLimit, (Buffer != null ? Buffer.Length : 0)));
				FUploadLimit = FUploadLimit - Len;
			}

			// c3 is the count the adapter reports, and Written is used as a status code, not as a
			// byte count.
			c3 = FFSAdapter.FileWrite(FCurrentFile, Buffer, 0, Len, ref Written);

			// One particular status value from the adapter is answered with 507 and a DAV: error
			// body, and the rest of the upload is skipped.
			if (Written == 103456)
			{
				e.DoStatusCode(507);
				FRespXML = @"<?xml version=""1.0""?><error xmlns=""DAV:""><quota-not-exceeded/></error>";
				e.SendResponse();
				FSkipData = true;
			}
			else if ((Written != 0) || (c3 != Len))
			{
				e.DoStatusCode(500);
				e.SendResponse();
				FSkipData = true;
			}
			else
			{
				// The hash and FUploaded advance only after a write fully succeeds, so both cover
				// just the bytes stored.
				FCurrentHash.Update(Buffer, 0, Len);
				FUploaded = FUploaded + Len;
			}
		}
	}

	/// <summary>
	/// Runs after the last part of the body. FData is rewound first so that OnRequest and the
	/// handlers read the body from its start.
	/// </summary>
	protected internal void IntBodyReceived()
	{
		TElWebDAVServer e = this;

		FData.Position = 0;

		if (FOnRequest != null)
		{
			FOnRequest(this, FCurrentRequest, FData);
		}

		// Handles only requests that had a body, since bodyless ones were handled in
		// DoAfterAuthorization. It also needs IsAuthorized to pass, and is skipped when an earlier
		// stage already responded.
		if (((FCurrentRequest.ContentLength > 0) || (FCurrentRequest.Chunked)) && e.IsAuthorized() && !FSkipData)
		{
			e.ProcessRequest();
			e.SendResponse();
		}
	}

	/// <summary>
	/// Headers go out only when the header stage was called with SendHeaders true, which
	/// DoRequestHeadersReceived always passes.
	/// </summary>
	protected internal void SendResponseHeaders(TElHTTPServerRequestParams RequestParameters, TElHTTPServerResponseParams ResponseParameters)
	{
		if (FSendHeaders)
		{
			FHTTPSServer.SendResponseHeaders(RequestParameters, ResponseParameters);
		}
	}
	
	/// <summary>
	/// Handler for the HTTPS server's headers-received event; it forwards to IntProcessHeaders and
	/// asks for headers to be sent.
	/// </summary>
	protected internal void DoRequestHeadersReceived(Object Sender, TElHTTPServerRequestParams RequestInfo, ref bool Accepted)
	{
		TElWebDAVServer e = this;

		e.IntProcessHeaders(RequestInfo, true, ref Accepted);
	}

	/// <summary>
	/// Runs after authorization, once the header stage has set FCurrentRequest. It prepares uploads
	/// and handles requests that have no body.
	/// </summary>
	protected internal void DoAfterAuthorization(Object Sender, TElHTTPServerRequestParams RequestInfo, ref bool Accepted)
	{
		TElWebDAVServer e = this;

		// POST and PUT are prepared before any body arrives. If preparing fails, its response is
		// sent and FSkipData makes the body stages ignore the upload.
		if (((FCurrentRequest.Method == TSBHTTPMethod.hmPost) || (FCurrentRequest.Method == TSBHTTPMethod.hmPut)) && (!e.InitProcessPutReq()))
		{
			e.SendResponse();
			FSkipData = true;
			return;
		}

		// With no Content-Length and no chunked body, no body stage will follow, so the request is
		// handled and answered here.
		if ((FCurrentRequest.ContentLength <= 0) && (!FCurrentRequest.Chunked))
		{
			e.ProcessRequest();
			e.SendResponse();
		}
	}
}
}
