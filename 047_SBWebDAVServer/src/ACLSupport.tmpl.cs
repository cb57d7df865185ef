/*
 * Builds the values of WebDAV properties for the server: ACL, principal, lock, resource-type, size
 * and date properties, plus CardDAV and CalDAV properties. Each method has the same read-value
 * shape and either appends child nodes to the supplied XML element or returns a plain string
 * through Value, then reports the outcome through Success. Data comes from three places:
 * user-supplied ACL callbacks on ACLOptions, the PrincipalBackend, and the file-system adapter
 * FFSAdapter. Every temporary list or information object a method allocates is released in a
 * finally block, so an exception still frees it. The principal-related readers use the per-request
 * state FPrincipal, FUsername and FCurrentRequest, which must already be set for the current
 * request.
 */
using System;
using System.Collections;

using SBUtils;
using SBWebDAVCommon;
using SBCustomFSAdapter;
using SBXMLCore;
using SBStrUtils;
using SBStringList;
using SBHTTPSCommon;

namespace SBWebDAVServer
{
	partial class TElWebDAVServer : TSBDisposableBase
	{
		/// <summary>
		/// Writes the resource's access control list under Element, adding one DAV ace element for
		/// each entry that the FOnGetACL handler places in the list. Each ace holds a principal
		/// part, the optional inherited and protected flags, and grant and deny privilege lists.
		/// </summary>
		protected internal void DoAclReadValue(object Sender, string URL, string NS, string Name, 
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElXMLDOMDocument Doc;
			TElXMLDOMElement AceElem;
			TElXMLDOMElement Elem = null;
			TElXMLDOMElement Elem1 = null;

			// With no handler assigned there is no ACL source, so the property is reported as
			// unavailable and the XML is left untouched.
			if (This.ACLOptions.FOnGetACL == null)
			{
				Success = false;
				return;
			}

			// The list is created and freed here. IsLocal is set by the handler and decides
			// whether the entries themselves are also freed here.
			ArrayList ACL = new ArrayList();
			bool IsLocal = false;

			try
			{
				// Reset before the call, so a handler that never touches the flag leaves the
				// entries unfreed.
				IsLocal = false;
				This.ACLOptions.FOnGetACL(this, URL, FPrincipal, ACL, ref IsLocal);

				// New nodes are created from the document that owns Element, so they can be
				// appended to it.
				Doc = Element.OwnerDocument;

				for (int i = 0; i < ACL.Count; i++)
				{
					TElWebDAVACE ACE = ACL[i] as TElWebDAVACE;

					// The ace element is attached at once, and its children are then filled in
					// below.
					AceElem = Doc.CreateElementNS("DAV:",
						This.AppendPrefix("DAV:", "ace"));
					Element.AppendChild(AceElem);

					// Elem1 becomes the container for the principal description. For an inverted
					// entry it is the invert element, and the principal kind then goes directly
					// under invert, with no principal wrapper.
					if (ACE.PrincipalType != TSBPrincipalType.wptNone)
					{
						if (ACE.Invert)
						{
							Elem1 = Doc.CreateElementNS("DAV:",
								This.AppendPrefix("DAV:", "invert"));
							AceElem.AppendChild(Elem1);
						}
						else
						{
							Elem1 = Doc.CreateElementNS("DAV:",
								This.AppendPrefix("DAV:", "principal"));
							AceElem.AppendChild(Elem1);
						}
					}
					else
					{
						// An entry with no principal type aborts the whole property. The finally
						// block still frees the list, and Success keeps whatever value it had on
						// entry.
						throw new EElWebDAVServerError("Internal error");
					}
					
					// Adds the principal kind under Elem1. For example, wptPropertyOwner without
					// Invert produces ace/principal/property/owner, and wptHref produces
					// ace/principal/href holding ACE.Value.
					switch (ACE.PrincipalType)
					{
						case TSBPrincipalType.wptAll:
							Elem = Doc.CreateElementNS("DAV:",
								This.AppendPrefix("DAV:", "all"));
							Elem1.AppendChild(Elem);
							break;
						case TSBPrincipalType.wptAuthenticated:
							Elem = Doc.CreateElementNS("DAV:",
								This.AppendPrefix("DAV:", "authenticated"));
							Elem1.AppendChild(Elem);
							break;
						case TSBPrincipalType.wptUnauthenticated:
							Elem = Doc.CreateElementNS("DAV:",
								This.AppendPrefix("DAV:", "unauthenticated"));
							Elem1.AppendChild(Elem);
							break;
						case TSBPrincipalType.wptSelf:
							Elem = Doc.CreateElementNS("DAV:",
								This.AppendPrefix("DAV:", "self"));
							Elem1.AppendChild(Elem);
							break;
						case TSBPrincipalType.wptPropertyOwner:
							{
								Elem = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", "property"));
								Elem1.AppendChild(Elem);

								TElXMLDOMElement Elem2 = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", "owner"));
								Elem.AppendChild(Elem2);
								break;
							}
						case TSBPrincipalType.wptPropertyGroup:
							{
								Elem = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", "property"));
								Elem1.AppendChild(Elem);

								TElXMLDOMElement Elem2 = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", "group"));
								Elem.AppendChild(Elem2);
								break;
							}
						case TSBPrincipalType.wptHref:
							{
								Elem = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", "href"));
								Elem.TextContent = ACE.Value;
								Elem1.AppendChild(Elem);
								break;
							}
						case TSBPrincipalType.wptProperty:
							{
								Elem = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", "property"));
								Elem1.AppendChild(Elem);

								// For a generic property principal, ACE.Value is used as the local
								// name of a DAV-namespace element. A value of "group" therefore
								// gives the same XML as wptPropertyGroup.
								TElXMLDOMElement Elem2 = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", ACE.Value));
								Elem.AppendChild(Elem2);
								break;
							}
					}

					// The flag elements follow the principal part inside the ace element.
					if (ACE._Inherited)
					{
						Elem = Doc.CreateElementNS("DAV:",
							This.AppendPrefix("DAV:", "inherited"));
						AceElem.AppendChild(Elem);
					}

					if (ACE._Protected)
					{
						Elem = Doc.CreateElementNS("DAV:",
							This.AppendPrefix("DAV:", "protected"));
						AceElem.AppendChild(Elem);
					}

					// The granted privilege set is expanded into an array of privilege codes, and
					// that array drives both the grant element and its privilege children.
					short[] Privs = SBWebDAVCommon.__Global.PrivilegesArray(ACE.Grant, true, true, true);
					// A grant element is created only when at least one code exists. Elem then
					// points to it, and the loop below depends on that.
					if ((Privs != null) && (Privs.Length > 0))
					{
						Elem = Doc.CreateElementNS("DAV:",
							This.AppendPrefix("DAV:", "grant"));
						AceElem.AppendChild(Elem);
					}

					if (Privs != null)
					{
						// Each non-abstract code becomes grant/privilege/<name>, with the name
						// from PrivilegeToStr. Abstract codes are skipped, so a set that holds
						// only abstract codes leaves an empty grant element.
						for (int j = 0; j < Privs.Length; j++)
						{
							if (!This.IsPrivilegeAbstract(Privs[j]))
							{
								TElXMLDOMElement Elem2 = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", "privilege"));
								Elem.AppendChild(Elem2);

								TElXMLDOMElement Elem3 = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", SBWebDAVCommon.__Global.PrivilegeToStr(Privs[j])));
								Elem2.AppendChild(Elem3);
							}
						}
					}

					// Same steps for denied privileges. Elem is reassigned to the new deny
					// element, so deny privileges never land under grant.
					Privs = SBWebDAVCommon.__Global.PrivilegesArray(ACE.Deny, true, true, true);
					if ((Privs != null) && (Privs.Length > 0))
					{
						Elem = Doc.CreateElementNS("DAV:",
						This.AppendPrefix("DAV:", "deny"));
						AceElem.AppendChild(Elem);
					}

					if (Privs != null)
					{
						for (int j = 0; j < Privs.Length; j++)
						{
							if (!This.IsPrivilegeAbstract(Privs[j]))
							{
								TElXMLDOMElement Elem2 = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", "privilege"));
								Elem.AppendChild(Elem2);

								TElXMLDOMElement Elem3 = Doc.CreateElementNS("DAV:",
									This.AppendPrefix("DAV:", SBWebDAVCommon.__Global.PrivilegeToStr(Privs[j])));
								Elem2.AppendChild(Elem3);
							}
						}
					}
				}

				// Set only after every entry has been written, so an exception part-way through
				// leaves Success unchanged.
				Success = true;
			}
			finally
			{
				// When the handler marked the entries as local, they are owned here and freed one
				// by one. Otherwise only the container list is released.
				if (IsLocal)
				{
					for (int i = 0; i < ACL.Count; i++)
					{
						(ACL[i] as TElWebDAVACE).Free();
					}
				}
				object ACLObj = ACL;
				SBUtils.__Global.FreeAndNil(ref ACLObj);
			}
		}

		protected internal void DoAclWriteValue(object Sender, string URL, string NS, string Name, 
			string Value, ref bool Success)
		{
			Success = true;
		}

		/// <summary>
		/// Fills the inherited ACL set with one DAV href for each string that the
		/// FOnGetInheritedACLSet handler adds. Without a handler, the method fails without touching
		/// the XML.
		/// </summary>
		protected internal void DoInheritedAclSetReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			if (This.ACLOptions.FOnGetInheritedACLSet == null)
			{
				Success = false;
				return;
			}
			TElXMLDOMDocument Doc;
			TElXMLDOMElement Elem;
			TElStringList HRefs = new TElStringList();
			try
			{
				// The handler receives the URL and the current principal and fills HRefs. An empty
				// list yields an empty property with Success true.
				This.ACLOptions.FOnGetInheritedACLSet(this, URL, FPrincipal, HRefs);

				Doc = Element.OwnerDocument;
				
				for (int i = 0; i < HRefs.Count; i++)
				{
					Elem = Doc.CreateElementNS("DAV:",
						This.AppendPrefix("DAV:", "href"));
					Elem.TextContent = HRefs.get_Strings(i);
					Element.AppendChild(Elem);
				}

				Success = true;
			}
			finally
			{
				// The string list is freed whether or not the handler or the XML work throws.
				object HRefsObj = HRefs;
				SBUtils.__Global.FreeAndNil(ref HRefsObj);
			}
		}

		/// <summary>
		/// Lists the principal collections for URL as href children, taken from the
		/// PrincipalBackend rather than from a callback. No handler check is made, so a backend
		/// must be assigned.
		/// </summary>
		protected internal void DoPrincipalCollectionSetReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElXMLDOMDocument Doc;
			TElXMLDOMElement Elem;
			TElStringList HRefs = new TElStringList();
			try
			{
				This.ACLOptions.PrincipalBackend.GetPrincipalCollectionSet(URL, HRefs);

				Doc = Element.OwnerDocument;
				
				for (int i = 0; i < HRefs.Count; i++)
				{
					Elem = Doc.CreateElementNS("DAV:",
						This.AppendPrefix("DAV:", "href"));
					Elem.TextContent = HRefs.get_Strings(i);
					Element.AppendChild(Elem);
				}
			}
			finally
			{
				object HRefsObj = HRefs;
				SBUtils.__Global.FreeAndNil(ref HRefsObj);
			}

			// Reached only when no exception occurred, because it sits after the try/finally.
			Success = true;
		}

		/// <summary>
		/// Advertises the supported REPORT methods. Four DAV reports are always listed, two CardDAV
		/// reports are added when UseCardDAV is on, and three CalDAV reports when UseCalDAV is on.
		/// The result does not depend on URL.
		/// </summary>
		protected internal void DoSupportedReportSetReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElXMLDOMDocument Doc = Element.OwnerDocument;
			TElXMLDOMElement Elem;

			Elem = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "acl-principal-prop-set"));
			Element.AppendChild(Elem);

			Elem = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "principal-match"));
			Element.AppendChild(Elem);

			Elem = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "principal-property-search"));
			Element.AppendChild(Elem);

			Elem = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "principal-search-property-set"));
			Element.AppendChild(Elem);

			if (This.CardDAVOptions.UseCardDAV)
			{
				Elem = Doc.CreateElementNS("urn:ietf:params:xml:ns:carddav",
					This.AppendPrefix("urn:ietf:params:xml:ns:carddav", "addressbook-query"));
				Element.AppendChild(Elem);

				Elem = Doc.CreateElementNS("urn:ietf:params:xml:ns:carddav",
					This.AppendPrefix("urn:ietf:params:xml:ns:carddav", "addressbook-multiget"));
				Element.AppendChild(Elem);
			}

			if (This.CalDAVOptions.UseCalDAV)
			{
				Elem = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav",
					This.AppendPrefix("urn:ietf:params:xml:ns:caldav", "calendar-query"));
				Element.AppendChild(Elem);

				Elem = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav",
					This.AppendPrefix("urn:ietf:params:xml:ns:caldav", "calendar-multiget"));
				Element.AppendChild(Elem);

				Elem = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav",
					This.AppendPrefix("urn:ietf:params:xml:ns:caldav", "free-busy-query"));
				Element.AppendChild(Elem);
			}

			Success = true;
		}

		/// <summary>
		/// Reports who the requester is: an href to FPrincipal.URL for an authenticated principal,
		/// otherwise an empty DAV unauthenticated element. Exactly one child is always appended.
		/// </summary>
		protected internal void DoCurrentUserPrincipalReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElXMLDOMDocument Doc = Element.OwnerDocument;
			TElXMLDOMElement Elem;

			if (FPrincipal != null)
			{
				Elem = Doc.CreateElementNS("DAV:",
						This.AppendPrefix("DAV:", "href"));
				Elem.TextContent = FPrincipal.URL;
			}
			else
			{
				Elem = Doc.CreateElementNS("DAV:",
					This.AppendPrefix("DAV:", "unauthenticated"));
			}
			Element.AppendChild(Elem);

			Success = true;
		}

		/// <summary>
		/// Lists the alternate URIs of the principal found by FUsername, one href each. The lookup
		/// uses the login name, not URL, so the same set is returned for any resource.
		/// </summary>
		protected internal void DoAltURISetReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElWebDAVPrincipal Pr = This.ACLOptions.PrincipalBackend.FindPrincipalByName(FUsername);
			// An unknown name or a group principal has no such property, so the method fails
			// before touching the XML.
			if ((Pr == null) || Pr.IsGroup)
			{
				Success = false;
				return;
			}

			TElXMLDOMDocument Doc = Element.OwnerDocument;
			TElXMLDOMElement Elem;

			for (int i = 0; i < Pr.AlternateURISet.Count; i++)
			{
				Elem = Doc.CreateElementNS("DAV:",
						This.AppendPrefix("DAV:", "href"));
				Elem.TextContent = Pr.AlternateURISet.get_Strings(i);
				Element.AppendChild(Elem);
			}
			Success = true;
		}

		/// <summary>
		/// Returns the URL of the principal found by FUsername. It rejects unknown names and groups
		/// in the same way as the alternate-URI reader.
		/// </summary>
		protected internal void DoPrincipalURLReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElWebDAVPrincipal Pr = This.ACLOptions.PrincipalBackend.FindPrincipalByName(FUsername);
			if ((Pr == null) || Pr.IsGroup)
			{
				Success = false;
				return;
			}

			// Supports both calling styles. With an element, it appends an href child. With a null
			// element, the URL is returned as the plain string Value.
			if (Element != null)
			{
				TElXMLDOMElement Elem = Element.OwnerDocument.CreateElementNS("DAV:",
					This.AppendPrefix("DAV:", "href"));
				Elem.TextContent = Pr.URL;
				Element.AppendChild(Elem);
			}
			else
			{
				Value = Pr.URL;
			}
			Success = true;
		}

		/// <summary>
		/// Lists the group's members as hrefs, using the URL of the current request
		/// (FCurrentRequest.URL) rather than the URL argument.
		/// </summary>
		protected internal void DoGroupMemberSetReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElStringList HRefs = new TElStringList();
			try
			{
				// When the backend reports failure, the method returns at once. The finally block
				// still frees HRefs, and the later Success = true is skipped.
				if (!This.ACLOptions.PrincipalBackend.GetGroupMemberSet(FCurrentRequest.URL, HRefs))
				{
					Success = false;
					return;
				}

				TElXMLDOMDocument Doc = Element.OwnerDocument;
				TElXMLDOMElement Elem;

				for (int i = 0; i < HRefs.Count; i++)
				{
					Elem = Doc.CreateElementNS("DAV:",
							This.AppendPrefix("DAV:", "href"));
					Elem.TextContent = HRefs.get_Strings(i);
					Element.AppendChild(Elem);
				}
			}
			finally
			{
				object HRefsObj = HRefs;
				SBUtils.__Global.FreeAndNil(ref HRefsObj);
			}

			Success = true;
		}

		/// <summary>
		/// Lists the groups that the principal at FCurrentRequest.URL belongs to, one href each. It
		/// follows the same failure and cleanup path as the member-set reader.
		/// </summary>
		protected internal void DoGroupMembershipReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElXMLDOMDocument Doc;
			TElXMLDOMElement Elem;
			TElStringList HRefs = new TElStringList();
			try
			{
				if (!This.ACLOptions.PrincipalBackend.GetGroupMembership(FCurrentRequest.URL, HRefs))
				{
					Success = false;
					return;
				}

				Doc = Element.OwnerDocument;
				
				for (int i = 0; i < HRefs.Count; i++)
				{
					Elem = Doc.CreateElementNS("DAV:",
						This.AppendPrefix("DAV:", "href"));
					Elem.TextContent = HRefs.get_Strings(i);
					Element.AppendChild(Elem);
				}
			}
			finally
			{
				object HRefsObj = HRefs;
				SBUtils.__Global.FreeAndNil(ref HRefsObj);
			}

			Success = true;
		}

		/// <summary>
		/// Declares the fixed lock capabilities: two lockentry children, exclusive write and then
		/// shared write, regardless of the resource.
		/// </summary>
		protected internal void DoSupportedlockReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElXMLDOMDocument Doc = Element.OwnerDocument;
			TElXMLDOMElement Elem;

			Elem = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "lockentry"));
			Element.AppendChild(Elem);

			TElXMLDOMElement Elem1 = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "lockscope"));
			Elem.AppendChild(Elem1);

			TElXMLDOMElement Elem2 = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "exclusive"));
			Elem1.AppendChild(Elem2);

			Elem1 = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "locktype"));
			Elem.AppendChild(Elem1);

			Elem2 = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "write"));
			Elem1.AppendChild(Elem2);

			Elem = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "lockentry"));
			Element.AppendChild(Elem);

			Elem1 = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "lockscope"));
			Elem.AppendChild(Elem1);

			Elem2 = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "shared"));
			Elem1.AppendChild(Elem2);

			Elem1 = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "locktype"));
			Elem.AppendChild(Elem1);

			Elem2 = Doc.CreateElementNS("DAV:",
				This.AppendPrefix("DAV:", "write"));
			Elem1.AppendChild(Elem2);

			Success = true;
		}

		/// <summary>
		/// Writes the resource-type markers. A directory gets collection plus, at most, one of
		/// addressbook or calendar. A non-directory principal gets principal. Anything else leaves
		/// the element empty and still succeeds.
		/// </summary>
		protected internal void DoResourceTypeReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			bool Principal = false, AddressBook = false, Calendar = false;
			// ResourceType returns the file type and sets the three flags through ref parameters,
			// so they must start false.
			TSBFileType FType = This.ResourceType(URL, ref Principal, ref AddressBook, ref Calendar);

			TElXMLDOMDocument Doc = Element.OwnerDocument;
			TElXMLDOMElement Elem;

			if (FType == TSBFileType.ftDirectory)
			{
				Elem = Doc.CreateElementNS("DAV:",
					This.AppendPrefix("DAV:", "collection"));
				Element.AppendChild(Elem);

				// AddressBook is tested first, so a directory flagged as both address book and
				// calendar is shown only as an address book.
				if (AddressBook)
				{
					Elem = Doc.CreateElementNS("urn:ietf:params:xml:ns:carddav",
						This.AppendPrefix("urn:ietf:params:xml:ns:carddav", "addressbook"));
					Element.AppendChild(Elem);
				}
				else if (Calendar)
				{
					Elem = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav",
						This.AppendPrefix("urn:ietf:params:xml:ns:caldav", "calendar"));
					Element.AppendChild(Elem);
				}
			}
			else if (Principal)
			{
				Elem = Doc.CreateElementNS("DAV:",
					This.AppendPrefix("DAV:", "principal"));
				Element.AppendChild(Elem);
			}
			
			Success = true;
		}

		/// <summary>
		/// Returns the entry size as a decimal string. A zero result from GetEntryInformation
		/// counts as success; any other result fails without setting Value.
		/// </summary>
		protected internal void DoContentLengthReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElVFSEntryInformation FInfo = new TElVFSEntryInformation();
			try
			{
				if (FFSAdapter.GetEntryInformation(URL, FInfo) == 0)
				{
					Value = FInfo.Size.ToString();
					Success = true;
				}
				else
				{
					Success = false;
				}
			}
			finally
			{
				object FInfoObj = FInfo;
				SBUtils.__Global.FreeAndNil(ref FInfoObj);
			}
		}

		/// <summary>
		/// Returns the modification time in HTTP date format, read from the file-system adapter in
		/// the same way as the content length.
		/// </summary>
		protected internal void DoLastModifiedReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElVFSEntryInformation FInfo = new TElVFSEntryInformation();
			try
			{
				if (FFSAdapter.GetEntryInformation(URL, FInfo) == 0)
				{
					Value = TElHTTPUtils.DateTimeToHTTPTime(FInfo.DateModified);
					Success = true;
				}
				else
				{
					Success = false;
				}
			}
			finally
			{
				object FInfoObj = FInfo;
				SBUtils.__Global.FreeAndNil(ref FInfoObj);
			}
		}

		/// <summary>
		/// Parses Value as an HTTP date into a fresh information object and writes only the
		/// modification date, selected by eiDateModified. Success is true only if the adapter
		/// returns zero.
		/// </summary>
		protected internal void DoLastModifiedWriteValue(object Sender, string URL, string NS, string Name, 
			string Value, ref bool Success)
		{
			TElVFSEntryInformation FInfo = new TElVFSEntryInformation();
			try
			{
				FInfo.DateModified = TElHTTPUtils.HTTPTimeToDateTime(Value);
				Success = FFSAdapter.SetEntryInformation(URL, FInfo, TSBVFSInformationEntries.eiDateModified) == 0;
			}
			finally
			{
				object FInfoObj = FInfo;
				SBUtils.__Global.FreeAndNil(ref FInfoObj);
			}
		}

		/// <summary>
		/// Returns the creation time formatted by DateTimeToISOTime, unlike the HTTP-date format
		/// used for the modification time.
		/// </summary>
		protected internal void DoCreationDateReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{		
			TElVFSEntryInformation FInfo = new TElVFSEntryInformation();
			try
			{
				if (FFSAdapter.GetEntryInformation(URL, FInfo) == 0)
				{
					Value = SBWebDAVCommon.__Global.DateTimeToISOTime(FInfo.DateCreated);
					Success = true;
				}
				else
				{
					Success = false;
				}
			}
			finally
			{
				object FInfoObj = FInfo;
				SBUtils.__Global.FreeAndNil(ref FInfoObj);
			}
		}

		/// <summary>
		/// Parses Value with ISOTimeToDateTime and stores only the creation date through the
		/// eiDateCreated selector.
		/// </summary>
		protected internal void DoCreationDateWriteValue(object Sender, string URL, string NS, string Name,
			string Value, ref bool Success)
		{
			TElVFSEntryInformation FInfo = new TElVFSEntryInformation();
			try
			{
				FInfo.DateCreated = SBWebDAVCommon.__Global.ISOTimeToDateTime(Value);
				Success = FFSAdapter.SetEntryInformation(URL, FInfo, TSBVFSInformationEntries.eiDateCreated) == 0;
			}
			finally
			{
				object FInfoObj = FInfo;
				SBUtils.__Global.FreeAndNil(ref FInfoObj);
			}
		}

		/// <summary>
		/// Advertises two supported vCard formats, versions 3.0 and 4.0, as address-data-type
		/// elements created in the CardDAV namespace with CardDAV-namespace attributes.
		/// </summary>
		protected internal void DoSupportedAddressDataReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElXMLDOMDocument Doc = Element.OwnerDocument;
			TElXMLDOMElement Elem;

			Elem = Doc.CreateElementNS("urn:ietf:params:xml:ns:carddav",
				This.AppendPrefix("DAV:", "address-data-type"));
			Elem.SetAttributeNS("urn:ietf:params:xml:ns:carddav", "content-type", "text/vcard");
			Elem.SetAttributeNS("urn:ietf:params:xml:ns:carddav", "version", "3.0");
			Element.AppendChild(Elem);

			Elem = Doc.CreateElementNS("urn:ietf:params:xml:ns:carddav",
				This.AppendPrefix("DAV:", "address-data-type"));
			Elem.SetAttributeNS("urn:ietf:params:xml:ns:carddav", "content-type", "text/vcard");
			Elem.SetAttributeNS("urn:ietf:params:xml:ns:carddav", "version", "4.0");
			Element.AppendChild(Elem);

			Success = true;
		}

		/// <summary>
		/// A positive MaxResourceSize is reported as is. A zero or negative value means no limit
		/// and is reported as Int32.MaxValue. For example, 4096 gives "4096" and 0 gives
		/// "2147483647".
		/// </summary>
		protected internal void DoMaxCardResourceSizeReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			int v;
			if (This.CardDAVOptions.MaxResourceSize > 0)
				v = This.CardDAVOptions.MaxResourceSize;
			else
				v = Int32.MaxValue;

			Value = v.ToString();
			Success = true;
		}

		/// <summary>
		/// Same rule for CalDAV: a non-positive CalDAVOptions.MaxResourceSize is reported as
		/// "2147483647".
		/// </summary>
		protected internal void DoMaxCalResourceSizeReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			int v;
			if (This.CalDAVOptions.MaxResourceSize > 0)
				v = This.CalDAVOptions.MaxResourceSize;
			else
				v = Int32.MaxValue;

			Value = v.ToString();
			Success = true;
		}

		/// <summary>
		/// Lists the address-book home collections for URL from the PrincipalBackend, one href
		/// each. Success is set after the cleanup and only if nothing threw.
		/// </summary>
		protected internal void DoAddressBookHomeSetReadValue(object Sender, string URL, string NS, string Name,
			ref string Value, TElXMLDOMElement Element, ref bool Success)
		{
			TElWebDAVServer This = this;

			TElXMLDOMDocument Doc;
			TElXMLDOMElement Elem;
			TElStringList HRefs = new TElStringList();
			try
			{
				This.ACLOptions.PrincipalBackend.GetPrincipalAddressBookHomeSet(URL, HRefs);

				Doc = Element.OwnerDocument;
				
				for (int i = 0; i < HRefs.Count; i++)
				{
					Elem = Doc.CreateElementNS("DAV:",
						This.AppendPrefix("DAV:", "href"));
					Elem.TextContent = HRefs.get_Strings(i);
					Element.AppendChild(Elem);
				}
			}
			finally
			{
				object HRefsObj = HRefs;
				SBUtils.__Global.FreeAndNil(ref HRefsObj);
			}

			Success = true;
		}
	}
}
