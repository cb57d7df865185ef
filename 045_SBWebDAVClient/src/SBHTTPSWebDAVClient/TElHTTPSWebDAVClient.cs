/*
 * Implements the WebDAV and CardDAV verbs (PROPFIND, PROPPATCH, REPORT, ACL, MKCOL, COPY, MOVE,
 * LOCK, UNLOCK) on top of the inherited HTTPS client. Nearly every method follows the same path:
 * it clears FRequestParameters.CustomHeaders, adds the headers it needs (Depth, If, Destination
 * and so on), builds an XML body with a DOM document and a namespace prefix map, saves it into a
 * MemoryStream, rewinds the stream and passes it to CustomRequest with the verb name. The int that
 * CustomRequest returns is returned unchanged. Because the custom headers live in shared request
 * parameters and each call clears them first, headers never carry over from one call to the next.
 * The DOM objects are freed in an inner finally before the request is sent, and the stream is
 * freed only after CustomRequest has returned.
 */
using System;
using System.ComponentModel;
using System.IO;
using SBHTTPSClient;
using SBStringList;
using SBWebDAVCommon;
using SBXMLCharsets;
using SBXMLCore;

namespace SBHTTPSWebDAVClient
{
	/// <summary>
	/// The HTTPS client subclass that adds the WebDAV and CardDAV verbs. Its methods have no state
	/// of their own beyond the inherited request parameters.
	/// </summary>
	[SBTypes.PopulateAsyncMethods(true)]
	[ToolboxItem(true)]
	public class TElHTTPSWebDAVClient : TElHTTPSClient
	{
		/// <summary>
		/// This namespace URI is passed both to CreateElementNS and to the prefix map's GetPrefix,
		/// so that every core WebDAV element is qualified as the DAV namespace.
		/// </summary>
		private const string DavNamespace = "DAV:";
		/// <summary>
		/// Qualifies the addressbook-query, addressbook-multiget, address-data, filter and limit
		/// elements. MkColEx also uses it for the addressbook resource type.
		/// </summary>
		private const string CardDavNamespace = "urn:ietf:params:xml:ns:carddav";

		public TElHTTPSWebDAVClient()
		{
			// Set once here for every request the client sends. None of the methods below change
			// ContentType, so all generated XML bodies go out labelled as XML.
			FRequestParameters.ContentType = "application/xml";
		}

		public override void Destroy()
		{
			// Adds no cleanup of its own. The DOM objects used by the methods are created and
			// freed within each call.
			base.Destroy();
		}

		protected internal bool IsURL(string S)
		{
			return !string.IsNullOrEmpty(S) && (SBStrUtils.__Global.StringIndexOf(S, "://") > 0 || S[0] == '/');
		}

		/// <summary>
		/// Sends a PROPFIND with allprop. When Properties is not empty, the fixed body is parsed
		/// back into a DOM and a DAV include element listing those properties is appended under the
		/// root. Properties must be non-null, because its Count is read without a check.
		/// </summary>
		protected internal int PropFindAll(string URL, TElWebDAVPropertyInfoList Properties, TSBWebDAVDepth Depth)
		{
			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Depth: " + SBWebDAVCommon.__Global.DepthToStr(Depth));
			MemoryStream stream = new MemoryStream();
			byte[] request = null;
			object temp;
			try
			{
				// The fixed allprop body. When Properties is empty it is sent exactly as written,
				// without going through the DOM.
				request = SBUtils.__Global.BytesOfString("<?xml version=\"1.0\" encoding=\"utf-8\" ?><A:propfind xmlns:A=\"DAV:\"><A:allprop/></A:propfind>");
				stream.Write(request, 0, request != null ? request.Length : 0);
				// Rewinding matters on both branches: LoadFromStream must read from the start, and
				// CustomRequest must send the bytes from the start.
				stream.Position = 0;
				if (Properties.Count > 0)
				{
					TElWebDAVNamespacePrefixMap prefixes = new TElWebDAVNamespacePrefixMap(true);
					TElXMLDOMDocument document = new TElXMLDOMDocument();
					TElXMLCodec codec = new TElXMLUTF8Codec();
					codec.WriteBOM = false;
					try
					{
						document.LoadFromStream(stream);
						TElXMLDOMNode parent = document.DocumentElement;
						TElXMLDOMElement element = document.CreateElementNS(DavNamespace, "include");
						parent = parent.AppendChild(element);
						// Every property namespace is registered before any element is created, so
						// GetPrefix in the next loop returns a prefix for each of them. Duplicate
						// namespaces are handed to AddNS again.
						for (int i = 0; i < Properties.Count; i++)
							prefixes.AddNS(Properties[i].NS);
						for (int i = 0; i < Properties.Count; i++)
						{
							// Each property becomes an empty element named prefix:Name in its own
							// namespace. For example, a property in a namespace mapped to "B"
							// named "getetag" becomes B:getetag.
							element = document.CreateElementNS(Properties[i].NS, prefixes.GetPrefix(Properties[i].NS) + ":" + Properties[i].Name);
							parent.AppendChild(element);
						}
						// The stream is truncated before saving, so no bytes of the longer or
						// shorter template are left behind the re-serialized document.
						stream.SetLength(0);
						document.SaveToStream(stream, (short)0, "utf-8");
						// Rewound so that CustomRequest reads the new body from its first byte.
						stream.Position = 0;
					}
					finally
					{
						temp = document;
						SBUtils.__Global.FreeAndNil(ref temp);
						temp = codec;
						SBUtils.__Global.FreeAndNil(ref temp);
						temp = prefixes;
						SBUtils.__Global.FreeAndNil(ref temp);
					}
				}
				// The request is sent inside the try. The outer finally therefore frees the stream
				// only after CustomRequest has returned.
				return CustomRequest(URL, "PROPFIND", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
				SBUtils.__Global.ReleaseArray(ref request);
			}
		}

		/// <summary>
		/// Sends a propname PROPFIND, which asks for property names without their values. Depth
		/// defaults to infinity when the caller gives none.
		/// </summary>
		public int PropFind(string URL, TSBWebDAVDepth Depth = TSBWebDAVDepth.wddInfinity)
		{
			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Depth: " + SBWebDAVCommon.__Global.DepthToStr(Depth));
			MemoryStream stream = new MemoryStream();
			byte[] request = null;
			try
			{
				request = SBUtils.__Global.BytesOfString("<?xml version=\"1.0\" encoding=\"utf-8\" ?><propfind xmlns=\"DAV:\"><propname/></propfind>");
				stream.Write(request, 0, request != null ? request.Length : 0);
				stream.Position = 0;
				return CustomRequest(URL, "PROPFIND", stream, false);
			}
			finally
			{
				object temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
				SBUtils.__Global.ReleaseArray(ref request);
			}
		}

		/// <summary>
		/// With All set, the whole call is handed to PropFindAll, which sets its own headers.
		/// Otherwise the body is propfind/prop listing exactly the given properties. Properties
		/// must be non-null; an empty list gives an empty prop element.
		/// </summary>
		public int PropFind(string URL, TElWebDAVPropertyInfoList Properties, bool All = false, TSBWebDAVDepth Depth = TSBWebDAVDepth.wddInfinity)
		{
			if (All)
				return PropFindAll(URL, Properties, Depth);

			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Depth: " + SBWebDAVCommon.__Global.DepthToStr(Depth));
			MemoryStream stream = new MemoryStream();
			object temp;
			try
			{
				TElWebDAVNamespacePrefixMap prefixes = new TElWebDAVNamespacePrefixMap(true);
				TElXMLDOMDocument document = new TElXMLDOMDocument();
				TElXMLCodec codec = new TElXMLUTF8Codec();
				codec.WriteBOM = false;
				try
				{
					// The root is prefixed through the map. The prop child created below has no
					// prefix, and it takes the root's namespace URI so that it is still in the DAV
					// namespace.
					TElXMLDOMNode parent = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":propfind");
					document.AppendChild(parent);
					TElXMLDOMElement element = document.CreateElementNS(parent.NamespaceURI, "prop");
					parent = parent.AppendChild(element);
					for (int i = 0; i < Properties.Count; i++)
						prefixes.AddNS(Properties[i].NS);
					for (int i = 0; i < Properties.Count; i++)
					{
						element = document.CreateElementNS(Properties[i].NS, prefixes.GetPrefix(Properties[i].NS) + ":" + Properties[i].Name);
						parent.AppendChild(element);
					}
					// Serialized through the UTF-8 codec that was created with WriteBOM off, so
					// the body does not start with a byte order mark.
					document.SaveToStream(stream, (short)0, codec);
				}
				finally
				{
					temp = document;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = codec;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = prefixes;
					SBUtils.__Global.FreeAndNil(ref temp);
				}
				// Rewound after the inner finally has freed the document, because only the
				// stream's bytes are needed from here on.
				stream.Position = 0;
				return CustomRequest(URL, "PROPFIND", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
			}
		}

		/// <summary>
		/// Builds a CardDAV REPORT body. A non-empty Hrefs selects addressbook-multiget; a null or
		/// empty Hrefs selects addressbook-query. The children are appended in a fixed order: prop
		/// or allprop, then filter, then limit, then the hrefs. When All is false, both Properties
		/// and AddressDataProps must be non-null.
		/// </summary>
		public int AddressBookReport(string URL, TElWebDAVPropertyInfoList Properties, TElStringList AddressDataProps, TElCardDavFilter Filter, int Limit, TElStringList Hrefs, bool All = false, TSBWebDAVDepth Depth = TSBWebDAVDepth.wddInfinity)
		{
			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Depth: " + SBWebDAVCommon.__Global.DepthToStr(Depth));
			MemoryStream stream = new MemoryStream();
			object temp;
			try
			{
				TElWebDAVNamespacePrefixMap prefixes = new TElWebDAVNamespacePrefixMap(true);
				TElXMLDOMDocument document = new TElXMLDOMDocument();
				TElXMLCodec codec = new TElXMLUTF8Codec();
				codec.WriteBOM = false;
				try
				{
					TElXMLDOMElement root;
					// For example, Hrefs holding two entries, Filter null and All false produce a
					// multiget root containing a prop section followed by two href elements.
					if (Hrefs == null || Hrefs.Count == 0)
						root = document.CreateElementNS(CardDavNamespace, prefixes.GetPrefix(CardDavNamespace) + ":addressbook-query");
					else
						root = document.CreateElementNS(CardDavNamespace, prefixes.GetPrefix(CardDavNamespace) + ":addressbook-multiget");
					document.AppendChild(root);

					TElXMLDOMElement section;
					TElXMLDOMElement element;
					if (!All)
					{
						section = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":prop");
						root.AppendChild(section);
						for (int i = 0; i < Properties.Count; i++)
							prefixes.AddNS(Properties[i].NS);
						for (int i = 0; i < Properties.Count; i++)
						{
							element = document.CreateElementNS(Properties[i].NS, prefixes.GetPrefix(Properties[i].NS) + ":" + Properties[i].Name);
							section.AppendChild(element);
						}
						// address-data is always added to the prop section, after the caller's
						// properties. Its children are filled in just below.
						element = document.CreateElementNS(CardDavNamespace, prefixes.GetPrefix(CardDavNamespace) + ":address-data");
						section.AppendChild(element);
						// Each name in AddressDataProps becomes a CardDAV prop element carrying a
						// name attribute. With no names, a CardDAV allprop child is added instead,
						// which asks for the full address data.
						if (AddressDataProps.Count > 0)
						{
							for (int i = 0; i < AddressDataProps.Count; i++)
							{
								TElXMLDOMElement prop = document.CreateElementNS(CardDavNamespace, prefixes.GetPrefix(CardDavNamespace) + ":prop");
								prop.SetAttribute("name", AddressDataProps.get_Strings(i));
								element.AppendChild(prop);
							}
						}
						else
						{
							TElXMLDOMElement allProp = document.CreateElementNS(CardDavNamespace, prefixes.GetPrefix(CardDavNamespace) + ":allprop");
							element.AppendChild(allProp);
						}
					}
					else
					{
						// With All set, a single DAV allprop replaces the prop section, and both
						// Properties and AddressDataProps are ignored.
						section = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":allprop");
						root.AppendChild(section);
					}

					if (Filter != null)
					{
						section = document.CreateElementNS(CardDavNamespace, prefixes.GetPrefix(CardDavNamespace) + ":filter");
						root.AppendChild(section);
						Filter.SaveToXML(section);
						// The limit is written only when a filter is present and Limit is
						// positive. A Limit of 25 becomes limit/nresults with the text "25"; a
						// Limit of zero or less adds nothing.
						if (Limit > 0)
						{
							section = document.CreateElementNS(CardDavNamespace, prefixes.GetPrefix(CardDavNamespace) + ":limit");
							root.AppendChild(section);
							element = document.CreateElementNS(CardDavNamespace, prefixes.GetPrefix(CardDavNamespace) + ":nresults");
							element.TextContent = SBStrUtils.__Global.IntToStr(Limit);
							section.AppendChild(element);
						}
					}

					// Hrefs that is non-null but empty adds nothing here. It has already selected
					// the query root above.
					if (Hrefs != null)
					{
						for (int i = 0; i < Hrefs.Count; i++)
						{
							section = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":href");
							section.TextContent = Hrefs.get_Strings(i);
							root.AppendChild(section);
						}
					}
					document.SaveToStream(stream, (short)0, codec);
				}
				finally
				{
					temp = document;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = codec;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = prefixes;
					SBUtils.__Global.FreeAndNil(ref temp);
				}
				stream.Position = 0;
				return CustomRequest(URL, "REPORT", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
			}
		}

		/// <summary>
		/// Builds an acl-principal-prop-set REPORT that lists the requested properties under a DAV
		/// prop element. Depth is always sent as 0, and Properties must be non-null.
		/// </summary>
		public int AclPrincipalPropSetReport(string URL, TElWebDAVPropertyInfoList Properties)
		{
			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Depth: 0");
			MemoryStream stream = new MemoryStream();
			object temp;
			try
			{
				TElWebDAVNamespacePrefixMap prefixes = new TElWebDAVNamespacePrefixMap(true);
				TElXMLDOMDocument document = new TElXMLDOMDocument();
				TElXMLCodec codec = new TElXMLUTF8Codec();
				codec.WriteBOM = false;
				try
				{
					TElXMLDOMElement root = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":acl-principal-prop-set");
					document.AppendChild(root);
					TElXMLDOMElement prop = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":prop");
					root.AppendChild(prop);
					for (int i = 0; i < Properties.Count; i++)
						prefixes.AddNS(Properties[i].NS);
					for (int i = 0; i < Properties.Count; i++)
					{
						TElXMLDOMElement element = document.CreateElementNS(Properties[i].NS, prefixes.GetPrefix(Properties[i].NS) + ":" + Properties[i].Name);
						prop.AppendChild(element);
					}
					document.SaveToStream(stream, (short)0, codec);
				}
				finally
				{
					temp = document;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = codec;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = prefixes;
					SBUtils.__Global.FreeAndNil(ref temp);
				}
				stream.Position = 0;
				return CustomRequest(URL, "REPORT", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
			}
		}

		/// <summary>
		/// Builds a principal-match REPORT. A non-null PrincipalProperty is wrapped in
		/// principal-property; a null one gives a self element instead. The prop section is added
		/// only when Properties is non-null. Depth is fixed at 0.
		/// </summary>
		public int AclPrincipalMatchReport(string URL, TElWebDAVPropertyInfo PrincipalProperty, TElWebDAVPropertyInfoList Properties)
		{
			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Depth: 0");
			MemoryStream stream = new MemoryStream();
			object temp;
			try
			{
				TElWebDAVNamespacePrefixMap prefixes = new TElWebDAVNamespacePrefixMap(true);
				TElXMLDOMDocument document = new TElXMLDOMDocument();
				TElXMLCodec codec = new TElXMLUTF8Codec();
				codec.WriteBOM = false;
				try
				{
					TElXMLDOMElement root = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":principal-match");
					document.AppendChild(root);
					TElXMLDOMElement section;
					TElXMLDOMElement element;
					if (PrincipalProperty != null)
					{
						// The principal property's namespace is registered before its element is
						// built, so GetPrefix returns a prefix for it two lines below.
						prefixes.AddNS(PrincipalProperty.NS);
						section = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":principal-property");
						root.AppendChild(section);
						element = document.CreateElementNS(PrincipalProperty.NS, prefixes.GetPrefix(PrincipalProperty.NS) + ":" + PrincipalProperty.Name);
						section.AppendChild(element);
					}
					else
					{
						section = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":self");
						root.AppendChild(section);
					}
					if (Properties != null)
					{
						for (int i = 0; i < Properties.Count; i++)
							prefixes.AddNS(Properties[i].NS);
						section = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":prop");
						root.AppendChild(section);
						for (int i = 0; i < Properties.Count; i++)
						{
							element = document.CreateElementNS(Properties[i].NS, prefixes.GetPrefix(Properties[i].NS) + ":" + Properties[i].Name);
							section.AppendChild(element);
						}
					}
					document.SaveToStream(stream, (short)0, codec);
				}
				finally
				{
					temp = document;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = codec;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = prefixes;
					SBUtils.__Global.FreeAndNil(ref temp);
				}
				stream.Position = 0;
				return CustomRequest(URL, "REPORT", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
			}
		}

		/// <summary>
		/// Sends a REPORT whose body is only an empty principal-search-property-set root, with
		/// Depth fixed at 0.
		/// </summary>
		public int PrincipalSearchPropertySetReport(string URL)
		{
			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Depth: 0");
			MemoryStream stream = new MemoryStream();
			object temp;
			try
			{
				TElWebDAVNamespacePrefixMap prefixes = new TElWebDAVNamespacePrefixMap(true);
				TElXMLDOMDocument document = new TElXMLDOMDocument();
				TElXMLCodec codec = new TElXMLUTF8Codec();
				codec.WriteBOM = false;
				try
				{
					TElXMLDOMElement root = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":principal-search-property-set");
					document.AppendChild(root);
					document.SaveToStream(stream, (short)0, codec);
				}
				finally
				{
					temp = document;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = codec;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = prefixes;
					SBUtils.__Global.FreeAndNil(ref temp);
				}
				stream.Position = 0;
				return CustomRequest(URL, "REPORT", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
			}
		}

		/// <summary>
		/// Builds a principal-property-search REPORT. MatchProperties and Matches are paired by
		/// index, and Properties lists what to return for each principal found. The three lists
		/// must be non-null.
		/// </summary>
		public int PrincipalPropertySearchReport(string URL, TElWebDAVPropertyInfoList MatchProperties, TElStringList Matches, TElWebDAVPropertyInfoList Properties, bool ApplyToPrincipalCollectionSet)
		{
			// The pairing needs equal counts. For example, two match properties with one match
			// string raise EElWebDAVClientError before any header or body is touched.
			if (MatchProperties.Count != Matches.Count)
				throw new EElWebDAVClientError("Invalid method parameters");

			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Depth: 0");
			MemoryStream stream = new MemoryStream();
			object temp;
			try
			{
				TElWebDAVNamespacePrefixMap prefixes = new TElWebDAVNamespacePrefixMap(true);
				TElXMLDOMDocument document = new TElXMLDOMDocument();
				TElXMLCodec codec = new TElXMLUTF8Codec();
				codec.WriteBOM = false;
				try
				{
					// Both lists' namespaces are registered before the root is created, so every
					// GetPrefix call below returns a prefix for them.
					for (int i = 0; i < MatchProperties.Count; i++)
						prefixes.AddNS(MatchProperties[i].NS);
					for (int i = 0; i < Properties.Count; i++)
						prefixes.AddNS(Properties[i].NS);

					TElXMLDOMElement root = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":principal-property-search");
					document.AppendChild(root);
					TElXMLDOMElement section;
					TElXMLDOMElement element;
					// For each pair i, one property-search element is added, holding
					// prop/MatchProperties[i] and a match element whose text is Matches[i].
					for (int i = 0; i < MatchProperties.Count; i++)
					{
						section = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":property-search");
						root.AppendChild(section);
						element = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":prop");
						section.AppendChild(element);
						TElXMLDOMElement matchProp = document.CreateElementNS(MatchProperties[i].NS, prefixes.GetPrefix(MatchProperties[i].NS) + ":" + MatchProperties[i].Name);
						element.AppendChild(matchProp);
						element = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":match");
						element.TextContent = Matches.get_Strings(i);
						section.AppendChild(element);
					}
					// The prop section is always appended, even when Properties is empty. It
					// follows all the property-search elements.
					section = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":prop");
					root.AppendChild(section);
					for (int i = 0; i < Properties.Count; i++)
					{
						element = document.CreateElementNS(Properties[i].NS, prefixes.GetPrefix(Properties[i].NS) + ":" + Properties[i].Name);
						section.AppendChild(element);
					}
					// When requested, this flag element is appended last, after the prop section.
					if (ApplyToPrincipalCollectionSet)
					{
						section = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":apply-to-principal-collection-set");
						root.AppendChild(section);
					}
					document.SaveToStream(stream, (short)0, codec);
				}
				finally
				{
					temp = document;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = codec;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = prefixes;
					SBUtils.__Global.FreeAndNil(ref temp);
				}
				stream.Position = 0;
				return CustomRequest(URL, "REPORT", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
			}
		}

		/// <summary>
		/// This method clears the custom headers first, so none left in FRequestParameters by an
		/// earlier call are sent with the ACL request. The ACL's contents are written by
		/// NewAcl.SaveToXML under the DAV acl root.
		/// </summary>
		public int Acl(string URL, TElWebDAVACL NewAcl)
		{
			FRequestParameters.CustomHeaders.Clear();
			MemoryStream stream = new MemoryStream();
			object temp;
			try
			{
				TElWebDAVNamespacePrefixMap prefixes = new TElWebDAVNamespacePrefixMap(true);
				TElXMLDOMDocument document = new TElXMLDOMDocument();
				TElXMLCodec codec = new TElXMLUTF8Codec();
				codec.WriteBOM = false;
				try
				{
					TElXMLDOMElement root = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":acl");
					document.AppendChild(root);
					// NewAcl must be non-null, because SaveToXML is called on it without a check.
					NewAcl.SaveToXML(root);
					document.SaveToStream(stream, (short)0, codec);
				}
				finally
				{
					temp = document;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = codec;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = prefixes;
					SBUtils.__Global.FreeAndNil(ref temp);
				}
				stream.Position = 0;
				return CustomRequest(URL, "ACL", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
			}
		}

		/// <summary>
		/// Sends PROPPATCH with a propertyupdate body. A set section comes first, then a remove
		/// section; each is present only when its list is non-null and not empty. With both lists
		/// null or empty, the body is an empty propertyupdate root. An If header is added only for
		/// a non-empty IfHeader.
		/// </summary>
		public int PropPatch(string URL, TElWebDAVPropertyInfoList SetProperties, TElWebDAVPropertyInfoList RemoveProperties, string IfHeader = "")
		{
			FRequestParameters.CustomHeaders.Clear();
			if (!string.IsNullOrEmpty(IfHeader))
				FRequestParameters.CustomHeaders.Add("If: " + IfHeader);

			MemoryStream stream = new MemoryStream();
			object temp;
			try
			{
				// Unlike the other methods, this one constructs the prefix map with false.
				// GetPrefix is still used for the DAV root and for each property's namespace.
				TElWebDAVNamespacePrefixMap prefixes = new TElWebDAVNamespacePrefixMap(false);
				TElXMLDOMDocument document = new TElXMLDOMDocument();
				TElXMLCodec codec = new TElXMLUTF8Codec();
				codec.WriteBOM = false;
				try
				{
					if (SetProperties != null)
						for (int i = 0; i < SetProperties.Count; i++)
							prefixes.AddNS(SetProperties[i].NS);
					if (RemoveProperties != null)
						for (int i = 0; i < RemoveProperties.Count; i++)
							prefixes.AddNS(RemoveProperties[i].NS);

					TElXMLDOMNode parent = document.CreateElementNS(DavNamespace, prefixes.GetPrefix(DavNamespace) + ":propertyupdate");
					document.AppendChild(parent);
					TElXMLDOMNode root = parent;
					TElXMLDOMElement element;
					if (SetProperties != null && SetProperties.Count > 0)
					{
						// set and prop are created without a prefix in the root's namespace URI,
						// so they stay in the DAV namespace.
						element = document.CreateElementNS(parent.NamespaceURI, "set");
						parent = parent.AppendChild(element);
						element = document.CreateElementNS(parent.NamespaceURI, "prop");
						parent = parent.AppendChild(element);
						for (int i = 0; i < SetProperties.Count; i++)
						{
							element = document.CreateElementNS(SetProperties[i].NS, prefixes.GetPrefix(SetProperties[i].NS) + ":" + SetProperties[i].Name);
							// Value is assigned as InnerXML, not as text, so it is treated as XML
							// markup that becomes the property element's content.
							element.InnerXML = SetProperties[i].Value;
							parent.AppendChild(element);
						}
					}
					// parent is reset to the root, so that remove is appended as a sibling of set
					// rather than inside set/prop.
					parent = root;
					if (RemoveProperties != null && RemoveProperties.Count > 0)
					{
						element = document.CreateElementNS(parent.NamespaceURI, "remove");
						parent = parent.AppendChild(element);
						element = document.CreateElementNS(parent.NamespaceURI, "prop");
						parent = parent.AppendChild(element);
						for (int i = 0; i < RemoveProperties.Count; i++)
						{
							// Elements in the remove section get no value, only their qualified
							// name.
							element = document.CreateElementNS(RemoveProperties[i].NS, prefixes.GetPrefix(RemoveProperties[i].NS) + ":" + RemoveProperties[i].Name);
							parent.AppendChild(element);
						}
					}
					document.SaveToStream(stream, (short)0, codec);
				}
				finally
				{
					temp = document;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = codec;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = prefixes;
					SBUtils.__Global.FreeAndNil(ref temp);
				}
				stream.Position = 0;
				return CustomRequest(URL, "PROPPATCH", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
			}
		}

		/// <summary>
		/// Sends MKCOL with no body, and with an If header only when IfHeader is not empty.
		/// </summary>
		public int MkCol(string URL, string IfHeader = "")
		{
			FRequestParameters.CustomHeaders.Clear();
			if (!string.IsNullOrEmpty(IfHeader))
				FRequestParameters.CustomHeaders.Add("If: " + IfHeader);
			return CustomRequest(URL, "MKCOL");
		}

		/// <summary>
		/// Sends an extended MKCOL whose set/prop gives the new collection a resourcetype of
		/// collection plus CardDAV addressbook, a displayname and an addressbook-description. The
		/// prefixes D and C are written directly instead of coming from a prefix map.
		/// </summary>
		public int MkColEx(string URL, string DisplayName, string Description, string Lang, string IfHeader = "")
		{
			MemoryStream stream = new MemoryStream();
			object temp;
			try
			{
				TElXMLDOMDocument document = new TElXMLDOMDocument();
				try
				{
					TElXMLDOMElement root = document.CreateElementNS(DavNamespace, "D:mkcol");
					document.AppendChild(root);
					TElXMLDOMElement set = document.CreateElementNS(DavNamespace, "D:set");
					root.AppendChild(set);
					TElXMLDOMElement prop = document.CreateElementNS(DavNamespace, "D:prop");
					set.AppendChild(prop);
					TElXMLDOMElement element = document.CreateElementNS(DavNamespace, "D:resourcetype");
					element.AppendChild(document.CreateElementNS(DavNamespace, "D:collection"));
					element.AppendChild(document.CreateElementNS(CardDavNamespace, "C:addressbook"));
					prop.AppendChild(element);
					element = document.CreateElementNS(DavNamespace, "D:displayname");
					element.TextContent = DisplayName;
					prop.AppendChild(element);
					element = document.CreateElementNS(CardDavNamespace, "C:addressbook-description");
					// Lang is placed on the description as an xml:lang attribute in the standard
					// XML namespace.
					element.SetAttributeNS("http://www.w3.org/XML/1998/namespace", "lang", Lang);
					element.TextContent = Description;
					prop.AppendChild(element);
					// Saved with the "utf-8" encoding name rather than a codec object, then
					// rewound so that CustomRequest sends it from the start.
					document.SaveToStream(stream, (short)0, "utf-8");
					stream.Position = 0;
				}
				finally
				{
					temp = document;
					SBUtils.__Global.FreeAndNil(ref temp);
				}
				// The headers are cleared only after the body has been built. If building throws,
				// no request is sent, so the stale headers are never used.
				FRequestParameters.CustomHeaders.Clear();
				if (!string.IsNullOrEmpty(IfHeader))
					FRequestParameters.CustomHeaders.Add("If: " + IfHeader);
				return CustomRequest(URL, "MKCOL", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
			}
		}

		/// <summary>
		/// Overwrite defaults to false here. The header "Overwrite: F" is sent only when Overwrite
		/// is false, and no Overwrite header is sent when it is true. IncludeDepth set to false
		/// leaves out the Depth header entirely.
		/// </summary>
		public int Copy(string SrcURL, string DestURL, TSBWebDAVDepth Depth = TSBWebDAVDepth.wddInfinity, bool Overwrite = false, bool IncludeDepth = true, string IfHeader = "")
		{
			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Destination: " + DestURL);
			if (IncludeDepth)
				FRequestParameters.CustomHeaders.Add("Depth: " + SBWebDAVCommon.__Global.DepthToStr(Depth));
			if (!Overwrite)
				FRequestParameters.CustomHeaders.Add("Overwrite: F");
			if (!string.IsNullOrEmpty(IfHeader))
				FRequestParameters.CustomHeaders.Add("If: " + IfHeader);
			return CustomRequest(SrcURL, "COPY");
		}

		/// <summary>
		/// Unlike Copy, Overwrite defaults to true and Depth is always sent.
		/// </summary>
		public int Move(string SrcURL, string DestURL, TSBWebDAVDepth Depth = TSBWebDAVDepth.wddInfinity, bool Overwrite = true, string IfHeader = "")
		{
			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Destination: " + DestURL);
			FRequestParameters.CustomHeaders.Add("Depth: " + SBWebDAVCommon.__Global.DepthToStr(Depth));
			if (!Overwrite)
				FRequestParameters.CustomHeaders.Add("Overwrite: F");
			if (!string.IsNullOrEmpty(IfHeader))
				FRequestParameters.CustomHeaders.Add("If: " + IfHeader);
			return CustomRequest(SrcURL, "MOVE");
		}

		/// <summary>
		/// Sends a LOCK request. With a non-empty IfHeader it sends no body, so Owner and Scope are
		/// ignored. Otherwise it fills a fixed lockinfo template with the lock scope and the owner.
		/// Timeout is formatted by TElWebDAVLock.TimeoutToString.
		/// </summary>
		public int Lock(string URL, string IfHeader = "", string Owner = "", TSBWebDAVLockScope Scope = TSBWebDAVLockScope.wlsExclusive, TSBWebDAVDepth Depth = TSBWebDAVDepth.wddInfinity, int Timeout = 0)
		{
			// Only depth zero and depth infinity are accepted. Any other value throws before any
			// header is changed.
			if (Depth != TSBWebDAVDepth.wddZero && Depth != TSBWebDAVDepth.wddInfinity)
				throw new EElWebDAVClientError("Invalid depth parameter");

			FRequestParameters.CustomHeaders.Clear();
			FRequestParameters.CustomHeaders.Add("Depth: " + SBWebDAVCommon.__Global.DepthToStr(Depth));
			FRequestParameters.CustomHeaders.Add("Timeout: " + TElWebDAVLock.TimeoutToString(Timeout));

			if (!string.IsNullOrEmpty(IfHeader))
			{
				// A non-empty If header sends the request with headers only.
				FRequestParameters.CustomHeaders.Add("If: " + IfHeader);
				return CustomRequest(URL, "LOCK");
			}

			MemoryStream stream = new MemoryStream();
			byte[] request = null;
			object temp;
			try
			{
				request = SBUtils.__Global.BytesOfString("<?xml version=\"1.0\" encoding=\"utf-8\" ?><A:lockinfo xmlns:A='DAV:'><A:lockscope></A:lockscope><A:locktype><A:write/></A:locktype><A:owner></A:owner></A:lockinfo>");
				stream.Write(request, 0, request != null ? request.Length : 0);
				stream.Position = 0;
				TElXMLDOMDocument document = new TElXMLDOMDocument();
				TElXMLCodec codec = new TElXMLUTF8Codec();
				codec.WriteBOM = false;
				try
				{
					document.LoadFromStream(stream);
					// The children of the document's first child are matched by LocalName, so the
					// template's A: prefix does not affect which element is found.
					TElXMLDOMNodeList children = document.FirstChild.ChildNodes;
					if (children != null)
					{
						int count = children.Length;
						for (int i = 0; i < count; i++)
						{
							TElXMLDOMNode child = children.get_Item(i);
							if (child.LocalName == "lockscope")
							{
								// Exclusive and shared each add the matching child element. Any
								// other Scope value leaves lockscope empty.
								if (Scope == TSBWebDAVLockScope.wlsExclusive)
									child.AppendChild(document.CreateElementNS(child.NamespaceURI, "exclusive"));
								else if (Scope == TSBWebDAVLockScope.wlsShared)
									child.AppendChild(document.CreateElementNS(child.NamespaceURI, "shared"));
							}
							if (child.LocalName == "owner")
							{
								if (IsURL(Owner))
								{
									TElXMLDOMElement href = document.CreateElementNS(child.NamespaceURI, "href");
									href.InnerXML = Owner;
									child.AppendChild(href);
								}
								else
								{
									(child as TElXMLDOMElement).InnerXML = Owner;
								}
							}
						}
					}
					// Truncated before saving, so the serialized document fully replaces the
					// template bytes.
					stream.SetLength(0);
					document.SaveToStream(stream, (short)0, codec);
				}
				finally
				{
					temp = document;
					SBUtils.__Global.FreeAndNil(ref temp);
					temp = codec;
					SBUtils.__Global.FreeAndNil(ref temp);
				}
				stream.Position = 0;
				return CustomRequest(URL, "LOCK", stream, false);
			}
			finally
			{
				temp = stream;
				SBUtils.__Global.FreeAndNil(ref temp);
				SBUtils.__Global.ReleaseArray(ref request);
			}
		}

		public int Unlock(string URL, string Token)
		{
			FRequestParameters.CustomHeaders.Clear();
			// Token is sent exactly as it is passed. Any angle brackets that the Lock-Token header
			// syntax of RFC 4918 requires must already be part of Token.
			FRequestParameters.CustomHeaders.Add("Lock-Token: " + Token);
			return CustomRequest(URL, "UNLOCK");
		}

		/// <summary>
		/// Adds an optional If header and then hands the request to the inherited Delete, which
		/// sends it.
		/// </summary>
		public int Delete(string URL, string IfHeader = "")
		{
			FRequestParameters.CustomHeaders.Clear();
			if (!string.IsNullOrEmpty(IfHeader))
				FRequestParameters.CustomHeaders.Add("If: " + IfHeader);
			return base.Delete(URL);
		}

		/// <summary>
		/// This Put overload and the three that follow differ only in the content form they
		/// forward. Each one clears the headers, adds an optional If header and delegates to the
		/// matching inherited Put.
		/// </summary>
		public int Put(string URL, string Content, string IfHeader = "")
		{
			FRequestParameters.CustomHeaders.Clear();
			if (!string.IsNullOrEmpty(IfHeader))
				FRequestParameters.CustomHeaders.Add("If: " + IfHeader);
			return base.Put(URL, Content);
		}

		public int Put(string URL, byte[] Content, string IfHeader = "")
		{
			FRequestParameters.CustomHeaders.Clear();
			if (!string.IsNullOrEmpty(IfHeader))
				FRequestParameters.CustomHeaders.Add("If: " + IfHeader);
			return base.Put(URL, Content);
		}

		public int Put(string URL, byte[] Content, int StartIndex, int Count, string IfHeader = "")
		{
			FRequestParameters.CustomHeaders.Clear();
			if (!string.IsNullOrEmpty(IfHeader))
				FRequestParameters.CustomHeaders.Add("If: " + IfHeader);
			return base.Put(URL, Content, StartIndex, Count);
		}

		public int Put(string URL, Stream Content, bool CloseStream = false, string IfHeader = "")
		{
			FRequestParameters.CustomHeaders.Clear();
			if (!string.IsNullOrEmpty(IfHeader))
				FRequestParameters.CustomHeaders.Add("If: " + IfHeader);
			// CloseStream is forwarded unchanged. What it does with Content is decided by the
			// inherited Put.
			return base.Put(URL, Content, CloseStream);
		}
	}
}
