/*
 * Handles lock refresh, UNLOCK, ACL, REPORT, MKCALENDAR and unsupported methods for a WebDAV
 * server, then builds and sends the HTTP reply. Each handler reads the current request, its body
 * in FData and its headers, and records its outcome through DoStatusCode, putting any XML body
 * either in FRespXML or directly into the FResponse stream. SendResponse runs afterwards: it
 * appends FRespXML to FResponse, sets the content length, lets SetResponseHeaders decide
 * keep-alive, and passes everything to the HTTPS server. Handlers that look up or change locks
 * bracket that work with Enter and Done on the shared global lock list.
 */
using System;
using System.Collections;
using SBUtils;
using SBWebDAVCommon;
using SBHTTPSCommon;
using SBHTTPSServer;
using SBCustomFSAdapter;
using SBStrUtils;
using SBXMLCore;
using SBXMLUtils;
using SBXMLCharsets;
using System.Collections.Generic;

namespace SBWebDAVServer
{
    public partial class TElWebDAVServer: TSBDisposableBase
	{
		//
		// Request handlers
		//

		// REFRESHLOCK
		protected internal void ProcessRefreshLockReq()
		{
			// Renews the lock named by the If header and returns its lockdiscovery XML. Without a
			// global lock list there is nothing to refresh, so the request is rejected before the
			// resource is even looked up.
			if (FGlobalLockList == null)
			{
				DoStatusCode(400 /* sc400 */);
				return;
			}
			
            {
                // Kept in its own block so IsCollection stays local; a missing resource ends with
                // 404.
                bool IsCollection = false;
                if (!ResourceExists(FCurrentRequest.URL, ref IsCollection))
                {
                    DoStatusCode(404 /* sc404 */);
                    return;
                }
            }

			int Privileges = 0;
            // Privileges are enforced only when DoGetUserPrivileges returns true; when it returns
            // false the check is skipped. Otherwise bit 2 must be set.
            if (DoGetUserPrivileges(FCurrentRequest.URL, ref Privileges) && ((Privileges & 2) != 2))
			{
				ReportNeedPrivileges(FCurrentRequest.URL, 2);
				return;
			}

			TElWebDAVIfHeader ifh = new TElWebDAVIfHeader(FCurrentRequest.URL);
			string sIfHdr = null;
			string str1 = null;
			TElWebDAVLock Lock;

			// The list stays entered until the finally block calls Done, so every early return
			// below still leaves it and frees ifh.
			FGlobalLockList.Enter(false);
			try
			{

				sIfHdr = TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "If");
				// A header that fails to parse gives 400; one that parses but evaluates false
				// gives 412.
				if (!ifh.Process(sIfHdr))
				{
					DoStatusCode(400 /* sc400 */);
					return;
				}
				if (!EvaluateIfHeader(ifh))
				{
					DoStatusCode(412 /* sc412 */);
					return;
				}
				// Only the form with exactly one list holding exactly one condition, and that
				// condition a lock token, is accepted. A list with a token plus an entity tag has
				// two conditions and gets 400.
				if (ifh.Count == 1 && ifh[0].Count == 1 && ifh[0][0].AType == TSBWebDAVIfStateType.stLockToken)
					Lock = FGlobalLockList.Find(ifh[0][0].Value);
				else
				{
					DoStatusCode(400 /* sc400 */);
					return;
				}

				if (Lock != null)
				{
					long Timeout;
					try
					{
						// A missing or unparsable Timeout header leaves Timeout at 0, and a zero
						// value renews with the lock's current Timeout.
						Timeout = TElWebDAVLock.StringToTimeout(TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Timeout"));
					}
					catch (Exception E)
					{if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
						Timeout = 0;
					}
					if (Timeout != 0)
						Lock.Refresh(Timeout);
					else
						Lock.Refresh(Lock.Timeout);

					
					// Read fills str1 with the lockdiscovery content for the URL; it is wrapped in
					// prop and lockdiscovery elements using the DAV: prefix from FNSMap.
					TElWebDAVProperty prop = GetProperty("DAV:", "lockdiscovery");
					
					try
					{
                        prop.Read(FCurrentRequest.URL, ref str1);

						FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><" + FNSMap.GetPrefix("DAV:") +
							":prop xmlns:" + FNSMap.GetPrefix("DAV:") + "=\"DAV:\">" +
							"<" + FNSMap.GetPrefix("DAV:") + ":lockdiscovery>" + str1 + "</" + FNSMap.GetPrefix("DAV:") + ":lockdiscovery>" +
							"</" + FNSMap.GetPrefix("DAV:") + ":prop>";
						DoStatusCode(200 /* sc200 */);
					}
					finally
					{
						// str1 is released even when Read throws.
						SBUtils.__Global.ReleaseString(ref str1);
					}
				}
				else
				{
					// The token passed If evaluation but is not in the global list, so 412 is
					// returned.
					DoStatusCode(412 /* sc412 */);
				}
			}
			finally
			{
				// ifh is freed before Done is called.
				object IfhObj = ifh; SBUtils.__Global.FreeAndNil(ref IfhObj); ifh = (TElWebDAVIfHeader) IfhObj;
				FGlobalLockList.Done();
				SBUtils.__Global.ReleaseString(ref sIfHdr);
			}
		}
				
		// UNLOCK
		protected internal void ProcessUnlockReq()
		{
			/*
			 * (from RFC 2518)
			 * UNLOCK removes the lock identified by the lock token in the Lock-Token request header.
			 * The Request-URI must identify a resource within the scope of the lock.
			 */

            {
                // A missing resource ends with 404.
                bool IsCollection = false;
                if (!ResourceExists(FCurrentRequest.URL, ref IsCollection))
                {
                    DoStatusCode(404 /* sc404 */);
                    return;
                }
            }			

			string lt = TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Lock-Token");
			// The Lock-Token header must be non-empty and start with '<' and end with '>'. A null
			// header has length 0, so the test stops before it indexes into the string.
			if ((FGlobalLockList == null) ||
                ((lt != null) ? lt.Length : 0) == 0 || (lt[0] != '<') || (lt[((lt != null) ? lt.Length : 0) - 1] != '>'))
			{
				DoStatusCode(400 /* sc400 */);
				return;
			}
			// Strips the angle brackets: for a 5-character "<abc>" the count passed is 5-1-1 = 3.
			lt = SBWebDAVCommon.__Global.Substring(lt, 1, ((lt != null) ? lt.Length : 0) - 1 - 1);

			TElWebDAVLock Lock;
			FGlobalLockList.Enter(false);
			try
			{
				// An unknown token gives 409.
				Lock = FGlobalLockList.Find(lt);
				if (Lock == null)
				{
					DoStatusCode(409 /* sc409 */);
				}
				else
				{
					// The lock must cover the request URL; otherwise 412 is returned and the lock
					// is kept.
					if (Lock.LocksURL(FCurrentRequest.URL))
					{
						int Privileges = 0;
						// The lock's owner may always unlock. Any other principal needs bit 128,
						// but only when privileges are reported. When FPrincipal is null this
						// whole check is skipped.
						if (FPrincipal != null && 
							SBStrUtils.__Global.StringEquals(Lock.Owner, FPrincipal.URL) == false &&
                            DoGetUserPrivileges(FCurrentRequest.URL, ref Privileges) && ((Privileges & 128) != 128))
						{
							ReportNeedPrivileges(FCurrentRequest.URL, 128);
							return;
						}

						// The lock is removed from the shared list before its object is freed, so
						// no later Find can return it. 204 carries no body.
						FGlobalLockList.Remove(Lock);
						object LockObj = Lock; SBUtils.__Global.FreeAndNil(ref LockObj); Lock = (TElWebDAVLock) LockObj;

						DoStatusCode(204 /* sc204 */);
					}
					else
					{
						DoStatusCode(412 /* sc412 */);
					}
				}
			}
			finally
			{
				// Done runs on every path, including the privilege return.
				FGlobalLockList.Done();
				SBUtils.__Global.ReleaseString(ref lt);
			}
		}

		// ACL		
		protected internal void ProcessACLReq()
		{
			// ACL changes need UseACL, a principal backend and the lock list; missing any of them
			// gives 403.
			if (!this.ACLOptions.UseACL || this.ACLOptions.PrincipalBackend == null ||
				this.FGlobalLockList == null)
			{
				DoStatusCode(403 /* sc403 */);
				return;
			}

            {
                bool IsCollection = false;
                if (!ResourceExists(FCurrentRequest.URL, ref IsCollection))
                {
                    DoStatusCode(404 /* sc404 */);
                    return;
                }
            }

			int Privileges = 0;
            // Bit 4 is required when DoGetUserPrivileges reports privileges.
            if (DoGetUserPrivileges(FCurrentRequest.URL, ref Privileges) && ((Privileges & 4) != 4))
			{
				ReportNeedPrivileges(FCurrentRequest.URL, 4);
				return;
			}

			string Ifh = TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "If");

			int ResponseCode = 0;
			ArrayList LockedURLs = null;
			FGlobalLockList.Enter(false);
			try
			{
                // UnlockURL checks the If header against locks on FPutURL. On failure it supplies
                // the status code to send and may fill FRespXML with a body.
                if (!UnlockURL(FPutURL, Ifh, ref LockedURLs, ref FCurrentLock, ref ResponseCode, ref FRespXML))
				{
					DoStatusCode(ResponseCode);
					return							;
				}

				// A lock that cannot be put into use is answered with 423.
				if (FCurrentLock != null && !FCurrentLock.BeginUse())
				{
					DoStatusCode(423 /* sc423 */);
					return						;
				}
			}
			finally
			{
				// The list is left and LockedURLs freed before the body is parsed, so XML parsing
				// and the ACL callbacks run outside the lock list.
				FGlobalLockList.Done();
				object LockedURLsObj = LockedURLs; SBUtils.__Global.FreeAndNil(ref LockedURLsObj); LockedURLs = (ArrayList) LockedURLsObj;
			}

			// An empty body gives 400.
			if (FData.Length == 0)
			{
				DoStatusCode(400 /* sc400 */);
				return;
			}
			TElXMLDOMDocument doc = new TElXMLDOMDocument();
			try
			{
				try
				{
					// A parse exception that DefaultExceptionHandler does not rethrow is answered
					// with 400.
					doc.LoadFromStream(FData);
				}
				catch (Exception E)
				{if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
					DoStatusCode(400 /* sc400 */);
					return;
				}
                TElXMLDOMElement el = doc.DocumentElement;
                // The root must be the acl element in the DAV: namespace.
                if (el == null || SBStrUtils.__Global.StringEquals(el.LocalName, "acl") == false || SBStrUtils.__Global.StringEquals(el.NamespaceURI, "DAV:") == false)
				{
					DoStatusCode(400 /* sc400 */);
					return;
				}

				// aces holds every parsed ACE; the matching finally frees each entry and then the
				// list, also on early returns.
				ArrayList aces = new ArrayList();
				try
				{
					TElXMLNamespaceMap nsmap;
					TElXMLNodeSet ns;

					{
						nsmap = new TElXMLNamespaceMap();
						try
						{
							nsmap.AddNamespace("D", "DAV:");
							// Only direct ace children in the DAV: namespace are selected, using
							// the prefix D from this private namespace map.
							ns = el.SelectNodes("D:ace", nsmap);
							try
							{
								for (int i = 0, u = ns.Count - 1; i <= u; i++)
								{
									TElWebDAVACE ace = new TElWebDAVACE();
									try
									{
										// Any exception while loading a single ACE rejects the
										// whole request with 400.
										ace.LoadFromXML(ns.get_NodeDefault(i) as TElXMLDOMElement);
										aces.Add(ace);
									}
									catch (Exception)
									{
										DoStatusCode(400 /* sc400 */);
										return						;
									}
								}
							}
							finally
							{
								object NodeSetObj = ns; SBUtils.__Global.FreeAndNil(ref NodeSetObj); ns = (TElXMLNodeSet) NodeSetObj;
							}
						}
						finally
						{
							object NsMapObj = nsmap; SBUtils.__Global.FreeAndNil(ref NsMapObj); nsmap = (TElXMLNamespaceMap) NsMapObj;
						}
					}

					TElWebDAVACLRestrictions restrictions = new TElWebDAVACLRestrictions();
					try
					{
						// Restrictions are filled only by this handler. Without one, none of the
						// checks below run.
						if (this.ACLOptions.FOnGetACLRestrictions != null)
						{
							this.ACLOptions.FOnGetACLRestrictions(this, FCurrentRequest.URL, FPrincipal, restrictions);

							// With GrantOnly, any ACE with a non-zero Deny gets 403 and a
							// grant-only error.
							if (restrictions.GrantOnly)
							{
								for (int i = 0, u = aces.Count - 1; i <= u; i++)
									if (((aces [i] as TElWebDAVACE)).Deny > 0)
									{
										DoStatusCode(403 /* sc403 */);
										FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:error xmlns:D=\"DAV:\"><D:grant-only/></D:error>";
										return;
									}
							}

							// With NoInvert, any inverted ACE gets 403 and a no-invert error.
							if (restrictions.NoInvert)
							{
								for (int i = 0, u = aces.Count - 1; i <= u; i++)
									if ((aces [i] as TElWebDAVACE).Invert)
									{
										DoStatusCode(403 /* sc403 */);
										FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:error xmlns:D=\"DAV:\"><D:no-invert/></D:error>";
										return;
									}
							}

							if (restrictions.DenyBeforeGrant)
							{
								// An ACE with both Grant and Deny set counts only as granting,
								// because the Deny test sits in the else branch. For deny, grant,
								// deny, the check fails at the third ACE; for deny, deny, grant,
								// it passes.
								bool GrantSeen = false;
								// GrantSeen becomes true at the first granting ACE. Any denying ACE after
								// that point breaks deny-before-grant. Denying ACEs before the
								// first grant are allowed.
								for (int i = 0, u = aces.Count - 1; i <= u; i++)
								{
									if ((aces [i] as TElWebDAVACE).Grant > 0)
										GrantSeen = true;
									else if (GrantSeen && (aces [i] as TElWebDAVACE).Deny > 0)
									{
										DoStatusCode(403 /* sc403 */);
										FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:error xmlns:D=\"DAV:\"><D:deny-before-grant/></D:error>";
										return;
									}
								}
							}

							// At least one ACE must have the required principal type. For wptHref,
							// its Value must also equal the first entry of restrictions.Hrefs. If
							// authenticated is required and the ACEs are all then authenticated,
							// the loop stops at the second one.
							if (restrictions.RequiredPrincipal != TSBPrincipalType.wptNone)
							{
								bool PrincipalFound = false;
								for (int i = 0, u = aces.Count - 1; i <= u; i++)
								{
									if (restrictions.RequiredPrincipal == TSBPrincipalType.wptAll && (aces [i] as TElWebDAVACE).PrincipalType == TSBPrincipalType.wptAll ||
										restrictions.RequiredPrincipal == TSBPrincipalType.wptAuthenticated &&
										(aces [i] as TElWebDAVACE).PrincipalType == TSBPrincipalType.wptAuthenticated ||
										restrictions.RequiredPrincipal == TSBPrincipalType.wptUnauthenticated &&
										(aces [i] as TElWebDAVACE).PrincipalType == TSBPrincipalType.wptUnauthenticated ||
										restrictions.RequiredPrincipal == TSBPrincipalType.wptSelf &&
										(aces [i] as TElWebDAVACE).PrincipalType == TSBPrincipalType.wptSelf ||
										restrictions.RequiredPrincipal == TSBPrincipalType.wptPropertyOwner &&
										(aces [i] as TElWebDAVACE).PrincipalType == TSBPrincipalType.wptPropertyOwner ||
										restrictions.RequiredPrincipal == TSBPrincipalType.wptPropertyGroup &&
										(aces [i] as TElWebDAVACE).PrincipalType == TSBPrincipalType.wptPropertyGroup)
									{
										PrincipalFound = true;
										break							;
									}
									else if (restrictions.RequiredPrincipal == TSBPrincipalType.wptHref &&
										(aces [i] as TElWebDAVACE).PrincipalType == TSBPrincipalType.wptHref && SBStrUtils.__Global.StringEquals((aces [i] as TElWebDAVACE).Value, restrictions.Hrefs.get_Strings(0)))
									{
										PrincipalFound = true;
										break							;
									}
								}
								if (!PrincipalFound)
								{
									DoStatusCode(403 /* sc403 */);
									FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:error xmlns:D=\"DAV:\"><D:missing-required-principal/></D:error>";
									return;
								}
							}
						}
					}
					finally
					{
						// restrictions is freed before FOnSetACL runs.
						object RestrictionsObj = restrictions; SBUtils.__Global.FreeAndNil(ref RestrictionsObj); restrictions = (TElWebDAVACLRestrictions) RestrictionsObj;
					}

					// FOnSetACL stores the ACEs. Any SCode other than 200 is sent as it is, with a
					// DAV: error element named by ACLErrorToString when ACLError is set.
					if (this.ACLOptions.FOnSetACL != null)
					{
						int SCode = 200;
						TSBWebDAVACLError ACLError = TSBWebDAVACLError.waeNone;
						this.ACLOptions.FOnSetACL(this, FCurrentRequest.URL, FPrincipal, aces, ref ACLError, ref SCode);

						if (SCode != 200)
						{
							DoStatusCode(SCode);
							if (ACLError != TSBWebDAVACLError.waeNone)
								FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:error xmlns:D=\"DAV:\"><D:" +
									ACLErrorToString(ACLError) +
									"/></D:error>";
							return;
						}
					}

					// Without an FOnSetACL handler, 200 is still returned.
					DoStatusCode(200 /* sc200 */);
				}
				finally
				{
					// Each ACE is freed first, then the list itself.
					for (int i = 0, u = aces.Count - 1; i <= u; i++)
						(aces [i] as TElWebDAVACE).Free();
					object AcesObj = aces; SBUtils.__Global.FreeAndNil(ref AcesObj); aces = (ArrayList) AcesObj;
				}
			}
			finally
			{
				object DocObj = doc; SBUtils.__Global.FreeAndNil(ref DocObj); doc = (TElXMLDOMDocument) DocObj;
			}
		}

		// REPORT	
		protected internal void ProcessReportReq()
		{
			// A REPORT needs a body; an empty one gives 400.
			if (FData.Length == 0)
			{
				DoStatusCode(400 /* sc400 */);
				return;
			}
			
            {
                bool IsCollection = false;
                if (!ResourceExists(FCurrentRequest.URL, ref IsCollection))
                {
                    DoStatusCode(404 /* sc404 */);
                    return;
                }
            }

			// Privileges starts at -1, which has every bit set. If DoGetUserPrivileges returns
			// false, the two principal report handlers receive that value unchanged.
			int Privileges = -1;
			if (DoGetUserPrivileges(FCurrentRequest.URL, ref Privileges) && ((Privileges & __Global.wdpRead) != __Global.wdpRead))
			{
				ReportNeedPrivileges(FCurrentRequest.URL, __Global.wdpRead);
				return;
			}

			TSBWebDAVDepth Depth;
			try
			{
				// A Depth header that fails to parse falls back to depth zero.
				Depth = SBWebDAVCommon.__Global.StrToDepth(TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Depth"));
			}
			catch (Exception E)
			{
					if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
					Depth = TSBWebDAVDepth.wddZero;
			}
			TElXMLDOMDocument doc = new TElXMLDOMDocument();
			try
			{
				try
				{
					doc.LoadFromStream(FData);
				}
				catch (Exception E)
				{if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
					DoStatusCode(400 /* sc400 */);
					return;
				}
				TElXMLDOMElement el = doc.DocumentElement;
				// The report is chosen by the root element. principal-property-search and
				// principal-search-property-set match on local name in any namespace. The CardDAV
				// and CalDAV reports apply only when those options are enabled and the namespace
				// matches. Anything else gives 400.
				if (SBStrUtils.__Global.StringEquals(el.LocalName, "acl-principal-prop-set") && SBStrUtils.__Global.StringEquals(el.NamespaceURI, "DAV:"))
					ProcessACLPrincipalPropSetReport(Depth, el);
				else if (SBStrUtils.__Global.StringEquals(el.LocalName, "principal-match") && SBStrUtils.__Global.StringEquals(el.NamespaceURI, "DAV:"))
					ProcessPrincipalMatchReport(Depth, el, Privileges);
				else if (SBStrUtils.__Global.StringEquals(el.LocalName, "principal-property-search"))
					ProcessPrincipalPropertySearchReport(Depth, el, Privileges);
				else if (SBStrUtils.__Global.StringEquals(el.LocalName, "principal-search-property-set"))
					ProcessPrincipalSearchPropertySetReport(Depth, el);
				else if (FCardDAVOptions.UseCardDAV && ((SBStrUtils.__Global.StringEquals(el.LocalName, "addressbook-query") ||
					SBStrUtils.__Global.StringEquals(el.LocalName, "addressbook-multiget"))) && SBStrUtils.__Global.StringEquals(el.NamespaceURI, "urn:ietf:params:xml:ns:carddav"))
					ProcessAddressBookQueryReport(Depth, el);
				else if (FCalDAVOptions.UseCalDAV && (SBStrUtils.__Global.StringEquals(el.LocalName, "calendar-query") || 
					SBStrUtils.__Global.StringEquals(el.LocalName, "calendar-multiget") || SBStrUtils.__Global.StringEquals(el.LocalName, "free-busy-query")) && 
					SBStrUtils.__Global.StringEquals(el.NamespaceURI, "urn:ietf:params:xml:ns:caldav"))
					ProcessCalendarQueryReport(Depth, el);
				else
				{
					DoStatusCode(400 /* sc400 */);
					return;
				}
			}
			finally
			{
				object DocObj = doc; SBUtils.__Global.FreeAndNil(ref DocObj); doc = (TElXMLDOMDocument) DocObj;
			}
		}

		// MKCALENDAR	
		protected internal void ProcessMkCalendarReq()
		{
			// MKCALENDAR needs CalDAV enabled and a request body.
			if (this.CalDAVOptions.UseCalDAV == false || FData.Length == 0)
			{
				DoStatusCode(400 /* sc400 */);
				return;
			}

            {
                bool IsCollection = false;
                // The target must not exist yet; an existing resource gives 423 with a
                // resource-must-be-null error.
                if (ResourceExists(FCurrentRequest.URL, ref IsCollection))
                {
                    FRespXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:error xmlns:D=\"DAV:\"><D:resource-must-be-null/></D:error>";
                    DoStatusCode(423 /* sc423 */);
                    return;
                }
            }

			// Bit 8 is checked on the parent URL, not the new calendar. sParent is released before
			// the directory is created.
			string sParent = SBWebDAVCommon.__Global.URLExtractParent(FCurrentRequest.URL);
			try
			{
				int Privileges = 0;
                if (DoGetUserPrivileges(sParent, ref Privileges) && ((Privileges & 8) != 8))
				{
					ReportNeedPrivileges(sParent, 8);
					return;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref sParent);
			}

			// DirectoryMake returns 0 on success. The code 103427 maps to 409, and any other
			// non-zero code maps to 500.
			int ret = FFSAdapter.DirectoryMake(FCurrentRequest.URL);
			if (ret != 0)
			{
				if (ret == 103427)
					DoStatusCode(409 /* sc409 */);
				else
					DoStatusCode(500 /* sc500 */);
				return;
			}

			// From here: in case of error, remove created calendar
			bool DoDelete = true;

			TElWebDAVProperty Prop;
			// Default properties are written before the body is read: content type, language from
			// the Content-Language header, a 20-character random etag, and a display name taken
			// from the URL's last segment.
			Prop = this.GetProperty("DAV:", "getcontenttype");
			Prop.Write(FCurrentRequest.URL, "httpd/unix-directory");
			Prop = this.GetProperty("DAV:", "getcontentlanguage");
			Prop.Write(FCurrentRequest.URL, TElHTTPUtils.GetHeaderByName(FCurrentRequest.CustomHeaders, "Content-Language"));
            Prop = this.GetProperty("DAV:", "getetag");
            Prop.Write(FCurrentRequest.URL, SBWebDAVCommon.__Global.GenerateRandomStr(20));
            Prop = GetProperty("DAV:", "displayname");
            Prop.Write(FCurrentRequest.URL, SBWebDAVCommon.__Global.URLExtractResourceName(FCurrentRequest.URL));
			
			// 201 is recorded now; later steps may replace it with 400, 500 or 207.
			DoStatusCode(201 /* sc201 */);

			TElXMLDOMDocument Doc1, Doc2;
			TElXMLCodec Cdc;
			TElXMLDOMNode Ms, Elt, Resp, Prop2;
			ArrayList PropList;
			SBStringList.TElStringList PropValues;

			Doc1 = new TElXMLDOMDocument();
			Doc2 = new TElXMLDOMDocument();
			// The response document is saved through a UTF-8 codec that writes no BOM.
			Cdc = new TElXMLUTF8Codec();
			Cdc.WriteBOM = false;
			PropList = new ArrayList();
			PropValues = new SBStringList.TElStringList();
			
			try
			{
				try
				{
					Doc1.LoadFromStream(FData);
				}
				catch (Exception E)
				{if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
					DoStatusCode(400 /* sc400 */);
					return;
				}

			    Ms = Doc1.DocumentElement;
			    // The root must be mkcalendar in the CalDAV namespace, compared with ordinal
			    // string equality.
			    if (Ms == null || Ms.LocalName != "mkcalendar" || Ms.NamespaceURI != "urn:ietf:params:xml:ns:caldav")
			    {
			        DoStatusCode(400 /* sc400 */);
			        return;
			    }

			    Resp = Doc2.CreateElementNS("urn:ietf:params:xml:ns:caldav", AppendPrefix("urn:ietf:params:xml:ns:caldav", "mkcalendar-response"));

				Doc2.AppendChild(Resp);

				// A missing set element gives 400, and the finally block then removes the new
				// directory.
				Elt = SBXMLUtils.__Global.FindChildElementByLocalName(Ms as TElXMLDOMElement, "set");
				if (Elt == null)
				{
					DoStatusCode(400 /* sc400 */);
					return;
				}

			    TElXMLDOMElement EltElement;
			    if (Elt != null)
				{
					// Only the DAV: properties getcontentlanguage, getetag, displayname and
					// resourcetype are queued, each with its inner XML. Other children of prop are
					// skipped.
					Elt = SBXMLUtils.__Global.FindChildElementByLocalName(Elt as TElXMLDOMElement, "prop");
					Elt = Elt.FirstChild;
					while (Elt != null)
					{
						Prop = GetProperty(Elt.NamespaceURI, Elt.LocalName);
						if (Prop != null && SBStrUtils.__Global.StringEquals(Prop.NS, "DAV:") && 
							(SBStrUtils.__Global.StringEquals(Prop.Name, "getcontentlanguage") || SBStrUtils.__Global.StringEquals(Prop.Name, "getetag") ||
							SBStrUtils.__Global.StringEquals(Prop.Name, "displayname") || SBStrUtils.__Global.StringEquals(Prop.Name, "resourcetype")))
						{
							PropList.Add(Prop);
							PropValues.Add(((EltElement = Elt as TElXMLDOMElement)) != null ? EltElement.InnerXML : null);
						}

						Elt = Elt.NextSibling;
					}
				}

				if (this.CalDAVOptions.FOnSetAsCalendar != null)
				{
					bool SCode = false;
					// When the handler leaves SCode false, 500 is returned and the directory is
					// removed.
					this.CalDAVOptions.FOnSetAsCalendar(this, FCurrentRequest.URL, FPrincipal, ref SCode);
					if (!SCode)
					{
						DoStatusCode(500 /* sc500 */);
						return;
					}
				}

				// WritePropertiesReportStatus applies the queued values. When it returns a node,
				// that node is serialized into FResponse and 207 replaces 201; a null result
				// leaves 201 in place.
				Prop2 = this.WritePropertiesReportStatus(Doc2, FCurrentRequest.URL, PropList, PropValues);
				if (Prop2 != null)
				{
					Resp.AppendChild(Prop2);

					Doc2.SaveToStream(FResponse, 0, Cdc);

					DoStatusCode(207 /* sc207 */);
				}

				// Only this line clears DoDelete, so any earlier return or exception removes the
				// created directory in the finally block.
				DoDelete = false;
			}
			finally
			{
				// The directory is removed before the XML objects are freed.
				if (DoDelete)
					FFSAdapter.DirectoryRemove(FCurrentRequest.URL);

				object Doc1Obj = Doc1; SBUtils.__Global.FreeAndNil(ref Doc1Obj); Doc1 = (TElXMLDOMDocument) Doc1Obj;
				object Doc2Obj = Doc2; SBUtils.__Global.FreeAndNil(ref Doc2Obj); Doc2 = (TElXMLDOMDocument) Doc2Obj;
				object CdcObj = Cdc; SBUtils.__Global.FreeAndNil(ref CdcObj); Cdc = (TElXMLCodec) CdcObj;
				object PropListObj = PropList; SBUtils.__Global.FreeAndNil(ref PropListObj); PropList = (ArrayList) PropListObj;
				object PropValuesObj = PropValues; SBUtils.__Global.FreeAndNil(ref PropValuesObj); PropValues = (SBStringList.TElStringList) PropValuesObj;
			}
		}

		protected internal void ProcessUnknownReq()
		{
            // Any method without a handler is answered with 501.
            DoStatusCode(501 /* sc501 */);
        }

	    /// <summary>
	    /// The Server header is set only for a non-empty name, and the content type only if nothing
	    /// set it earlier. FOnResponse sees the response before keep-alive is decided.
	    /// </summary>
	    protected internal void SetResponseHeaders(ref bool DoClose)
		{
			/*
			 * After calling this function the DoClose variable contains the indicator that
			 * the connection must be closed after this response.
			 */
			if ((FServerName != null ? FServerName.Length : 0) > 0)
				FCurrentResponse.Server = FServerName;

			if ((FCurrentResponse.ContentType != null ? FCurrentResponse.ContentType.Length : 0) == 0)
				FCurrentResponse.ContentType = FResponseContentType;
			
			if (FOnResponse != null)
				FOnResponse(this, FCurrentResponse, FResponse);
			// The connection is closed when the request's Connection header (as the HTTP server
			// read it into KeepAlive) does not keep it alive.
			DoClose = !FCurrentRequest.KeepAlive;
			// The response's keep-alive flag is always the opposite of DoClose.
			FCurrentResponse.UseKeepAlive = !DoClose;
		}

		protected internal void SendResponse()
		{
			bool doClose = false;

			// No response is sent when no request came through IntProcessHeaders.
			if (FCurrentRequest == null)
				return;

			byte[] Bts;

			// A redirect replaces the whole body. The first home-set URL from the principal
			// backend becomes a 303 Location; an empty set gives 404. ContentLength 0 keeps
			// anything already in FResponse from being sent.
			if (FRedirectToAddressBook || FRedirectToCalendar)
			{
				SBStringList.TElStringList ls = new SBStringList.TElStringList();

				try
				{
					if (FRedirectToAddressBook)
						this.ACLOptions.PrincipalBackend.GetPrincipalAddressBookHomeSet(FPrincipal.URL, ls);
					else if (FRedirectToCalendar)
						this.ACLOptions.PrincipalBackend.GetPrincipalCalendarHomeSet(FPrincipal.URL, ls);

					if (ls.Count > 0)
					{
						FCurrentResponse.StatusCode = 303;
						FCurrentResponse.ReasonPhrase = SBHTTPSServer.__Global.GetDefaultReasonPhrase(303);
						FCurrentResponse.Location = ls.get_Strings(0);
					}
					else
					{
						FCurrentResponse.StatusCode = 404;
						FCurrentResponse.ReasonPhrase = SBHTTPSServer.__Global.GetDefaultReasonPhrase(404);
					}

					FCurrentResponse.ContentLength = 0;
				}
				finally
				{
					object ListObj = ls; SBUtils.__Global.FreeAndNil(ref ListObj); ls = (SBStringList.TElStringList) ListObj;
				}
			}
			else
			{
				// FRespXML is appended after anything a handler already wrote to FResponse. It is
				// then cleared so the next request does not resend it.
				if ((FRespXML != null ? FRespXML.Length : 0) > 0)
				{
					Bts = SBUtils.__Global.BytesOfString(FRespXML);
					FResponse.Write(Bts, 0, (Bts != null ? Bts.Length : 0));
					SBUtils.__Global.ReleaseArray(ref Bts);
					FRespXML = "";
				}

				// The stream is rewound so SendResponseData reads from the start, and its full
				// length becomes the content length.
				FResponse.Position = 0;
				FCurrentResponse.ContentLength = FResponse.Length;
			}

			this.SetResponseHeaders(ref doClose);

			this.SendResponseHeaders(FCurrentRequest, FCurrentResponse);
			// A body is sent only when the content length is above zero.
			if (FCurrentResponse.ContentLength > 0)
				FHTTPSServer.SendResponseData(FResponse);
			// The response is completed first, and the connection is closed afterwards when
			// SetResponseHeaders asked for it.
			FHTTPSServer.ResponseComplete();
			if (doClose)
				FHTTPSServer.Close(false);
		}
	}
}
