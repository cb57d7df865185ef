/*
 * Converts the SAML 2.0 metadata elements Organization and ContactPerson between XML DOM elements
 * and object models. LoadFromXML checks the element and then calls Clear. It records the source
 * element and fills lists and strings from the children found in the metadata namespace. SaveToXML
 * rebuilds a detached element tree in the given document from the same state. Children of
 * Extensions that lie outside the metadata namespace are kept as generic TElSAMLElement wrappers.
 * Destroy runs Cleanup before freeing the list objects themselves, so the fields are unusable
 * afterwards.
 */
using System;
using System.Collections;

using SBUtils;
using SBStringList;
using SBXMLCore;
using SBXMLSAMLCore;

namespace SBXMLSAMLMetadata
{
	public class TElSAMLOrganizationElement : SBXMLSAMLCore.TElSAMLElement
	{
		/// <summary>
		/// Generic wrappers for foreign-namespace children of md:Extensions. SaveToXML writes them
		/// back under one Extensions element, and only when the list is non-empty.
		/// </summary>
		protected ArrayList FExtensions;
		/// <summary>
		/// The three typed lists are filled in document order, and each must hold at least one item
		/// for both loading and saving to succeed.
		/// </summary>
		protected ArrayList FOrganizationNames;
		protected ArrayList FOrganizationDisplayNames;
		protected ArrayList FOrganizationURLs;

		
		/// <summary>
		/// Shared by Clear and Destroy. The list references are passed by value, so the fields keep
		/// pointing at the same ArrayList objects afterwards, and LoadFromXML can add to them right
		/// after Clear.
		/// </summary>
		private void Cleanup()
		{
			SBXMLSAMLCore.__Global.FreeList(FExtensions);
			SBXMLSAMLCore.__Global.FreeList(FOrganizationNames);
			SBXMLSAMLCore.__Global.FreeList(FOrganizationDisplayNames);
			SBXMLSAMLCore.__Global.FreeList(FOrganizationURLs);
		}
		
		public TElSAMLOrganizationElement() : base()
		{
			FExtensions = new ArrayList();
			FOrganizationNames = new ArrayList();
			FOrganizationDisplayNames = new ArrayList();
			FOrganizationURLs = new ArrayList();
		}

		/// <summary>
		/// Each list goes through an object temporary because a ref argument must match the
		/// parameter type exactly. Once this runs, the fields hold whatever FreeAndNil left, so
		/// Clear or LoadFromXML must not be called again.
		/// </summary>
		public override void Destroy()
		{
			this.Cleanup();
			object __tempObject0 = FExtensions;
			SBUtils.__Global.FreeAndNil(ref __tempObject0);
			FExtensions = (ArrayList)__tempObject0;
			object __tempObject1 = FOrganizationNames;
			SBUtils.__Global.FreeAndNil(ref __tempObject1);
			FOrganizationNames = (ArrayList)__tempObject1;
			object __tempObject2 = FOrganizationDisplayNames;
			SBUtils.__Global.FreeAndNil(ref __tempObject2);
			FOrganizationDisplayNames = (ArrayList)__tempObject2;
			object __tempObject3 = FOrganizationURLs;
			SBUtils.__Global.FreeAndNil(ref __tempObject3);
			FOrganizationURLs = (ArrayList)__tempObject3;
			base.Destroy();
		}

		public override void Clear()
		{
			this.Cleanup();
			base.Clear();
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement ntmp;
			TElXMLDOMNode node;
			TElXMLNamespaceMap NSMap;
			TElXMLNodeSet Nodes = null;
			TElSAMLElement obj;
			object tmp;
			int i, ii;
			
			// Both checks run before Clear, so a null or misnamed element leaves the existing
			// content untouched.
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");
			if (Element.LocalName != "Organization")
				throw new EElSAMLError(725009, "Invalid XML element.");
			
			// Everything after Clear can throw part-way, leaving the object partly refilled from
			// the new element.
			Clear();
			FXMLElement = Element;
			
			// Inside Extensions, text nodes, comments and elements in the metadata namespace
			// itself are skipped.
			ntmp = SBXMLSAMLCore.__Global.FindChildElement(Element, "Extensions", "urn:oasis:names:tc:SAML:2.0:metadata");
			if (ntmp != null)
				for (node = ntmp.FirstChild; node != null; node = node.NextSibling)
					if ((node is TElXMLDOMElement) && (node.NamespaceURI != "urn:oasis:names:tc:SAML:2.0:metadata"))
					{
						obj = new TElSAMLElement();
						obj.LoadFromXML(node as TElXMLDOMElement);
						FExtensions.Add(obj);
					}
						
			// Each query gets its own map binding the prefix md. The finally block frees the node
			// set and the map even if a child's LoadFromXML throws.
			NSMap = new TElXMLNamespaceMap();
			try
			{
				NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Nodes = Element.SelectNodes("md:OrganizationName", NSMap);
				if (Nodes != null)
				{
					// The bound is inclusive, so with zero matches ii is -1 and the loop body
					// never runs.
					ii = Nodes.Count - 1;
					for (i = 0; i <= ii; i++)
					{
						obj = new TElSAMLOrganizationNameElement();
						obj.LoadFromXML(Nodes[i] as TElXMLDOMElement);
						FOrganizationNames.Add(obj);
					}
				}
			}
			finally
			{
				tmp = Nodes;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Nodes = (TElXMLNodeSet)tmp;
				tmp = NSMap;
				SBUtils.__Global.FreeAndNil(ref tmp);
				NSMap = (TElXMLNamespaceMap)tmp;
			}
			// For example, an Organization with two OrganizationName children but no
			// OrganizationDisplayName loads both names and then throws at the display-name check,
			// with the names still in the list.
			if (FOrganizationNames.Count < 1)
							throw new EElSAMLError(725009, "Invalid XML element.");
			
			NSMap = new TElXMLNamespaceMap();
			try
			{
				NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Nodes = Element.SelectNodes("md:OrganizationDisplayName", NSMap);
				if (Nodes != null)
				{
					ii = Nodes.Count - 1;
					for (i = 0; i <= ii; i++)
					{
						obj = new TElSAMLOrganizationDisplayNameElement();
						obj.LoadFromXML(Nodes[i] as TElXMLDOMElement);
						FOrganizationDisplayNames.Add(obj);
					}
				}
			}
			finally
			{
				tmp = Nodes;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Nodes = (TElXMLNodeSet)tmp;
				tmp = NSMap;
				SBUtils.__Global.FreeAndNil(ref tmp);
				NSMap = (TElXMLNamespaceMap)tmp;
			}
			if (FOrganizationDisplayNames.Count < 1)
							throw new EElSAMLError(725009, "Invalid XML element.");
			
			NSMap = new TElXMLNamespaceMap();
			try
			{
				NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Nodes = Element.SelectNodes("md:OrganizationURL", NSMap);
				if (Nodes != null)
				{
					ii = Nodes.Count - 1;
					for (i = 0; i <= ii; i++)
					{
						obj = new TElSAMLOrganizationURLElement();
						obj.LoadFromXML(Nodes[i] as TElXMLDOMElement);
						FOrganizationURLs.Add(obj);
					}
				}
			}
			finally
			{
				tmp = Nodes;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Nodes = (TElXMLNodeSet)tmp;
				tmp = NSMap;
				SBUtils.__Global.FreeAndNil(ref tmp);
				NSMap = (TElXMLNamespaceMap)tmp;
			}
			if (FOrganizationURLs.Count < 1)
							throw new EElSAMLError(725009, "Invalid XML element.");
		}
		
		/// <summary>
		/// Output order is Extensions, names, display names, then URLs. The returned element is
		/// created in Document but not attached to it here; the caller appends it.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement RV, node, extNode;
			int i, ii;
			
			RV = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "Organization");
			
			if (FExtensions.Count > 0)
			{
				node = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "Extensions");
				RV.AppendChild(node);
				ii = FExtensions.Count - 1;
				for (i = 0; i <= ii; i++)
				{
					// Extensions use the one-argument SaveToXML, with no formatter passed on.
					extNode = (FExtensions[i] as TElSAMLElement).SaveToXML(Document);
					node.AppendChild(extNode);
				}
			}
			
			// The count checks sit between building steps, so an empty list throws after earlier
			// children were already appended to the discarded RV.
			if (FOrganizationNames.Count < 1)
							throw new EElSAMLError(725009, "Invalid XML element.");
			ii = FOrganizationNames.Count - 1;
			for (i = 0; i <= ii; i++)
			{
				node = (FOrganizationNames[i] as TElSAMLElement).SaveToXML(Document);
				RV.AppendChild(node);
			}
			
			if (FOrganizationDisplayNames.Count < 1)
							throw new EElSAMLError(725009, "Invalid XML element.");
			ii = FOrganizationDisplayNames.Count - 1;
			for (i = 0; i <= ii; i++)
			{
				node = (FOrganizationDisplayNames[i] as TElSAMLElement).SaveToXML(Document);
				RV.AppendChild(node);
			}
			
			if (FOrganizationURLs.Count < 1)
							throw new EElSAMLError(725009, "Invalid XML element.");
			ii = FOrganizationURLs.Count - 1;
			for (i = 0; i <= ii; i++)
			{
				node = (FOrganizationURLs[i] as TElSAMLElement).SaveToXML(Document);
				RV.AppendChild(node);
			}
			
			
			return RV;
		}
		
		public ArrayList Extensions
		{
			get { return FExtensions; }
		}

		public ArrayList OrganizationNames
		{
			get { return FOrganizationNames; }
		}

		public ArrayList OrganizationDisplayNames
		{
			get { return FOrganizationDisplayNames; }
		}

		public ArrayList OrganizationURLs
		{
			get { return FOrganizationURLs; }
		}
	}

	/// <summary>
	/// Holds one ContactPerson entry. The contact type is mandatory, the three name fields are
	/// optional, and email and telephone entries are kept as plain strings rather than element
	/// objects.
	/// </summary>
	public class TElSAMLContactPersonElement : SBXMLSAMLCore.TElSAMLElement
	{
		protected TSBSAMLContactType FContactType;
		protected ArrayList FExtensions;
		protected string FCompany;
		protected string FGivenName;
		protected string FSurName;
		protected TElStringList FEmailAddresses;
		protected TElStringList FTelephoneNumbers;


		/// <summary>
		/// FContactType is not reset here. LoadFromXML either overwrites it or throws, and Clear
		/// alone leaves the previous type in place.
		/// </summary>
		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FCompany);
			SBUtils.__Global.ReleaseString(ref FGivenName);
			SBUtils.__Global.ReleaseString(ref FSurName);
			SBXMLSAMLCore.__Global.FreeList(FExtensions);
			FEmailAddresses.Clear();
			FTelephoneNumbers.Clear();
		}

		public TElSAMLContactPersonElement() : base()
		{
			FExtensions = new ArrayList();
			FCompany = "";
			FGivenName = "";
			FSurName = "";
			FEmailAddresses = new TElStringList();
			FTelephoneNumbers = new TElStringList();
		}

		public override void Destroy()
		{
			this.Cleanup();
			object __tempObject0 = FEmailAddresses;
			SBUtils.__Global.FreeAndNil(ref __tempObject0);
			FEmailAddresses = (TElStringList)__tempObject0;
			object __tempObject1 = FTelephoneNumbers;
			SBUtils.__Global.FreeAndNil(ref __tempObject1);
			FTelephoneNumbers = (TElStringList)__tempObject1;
			object __tempObject2 = FExtensions;
			SBUtils.__Global.FreeAndNil(ref __tempObject2);
			FExtensions = (ArrayList)__tempObject2;
			base.Destroy();
		}

		public override void Clear()
		{
			this.Cleanup();
			base.Clear();
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement ntmp;
			TElXMLDOMNode node;
			TElXMLDOMNode attrib;
			TElXMLNamespaceMap NSMap;
			TElXMLNodeSet Nodes = null;
			TElSAMLElement obj;
			object tmp;
			int i, ii;
			
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");
			if (Element.LocalName != "ContactPerson")
				throw new EElSAMLError(725009, "Invalid XML element.");
			// Clear runs before the contactType check, so an element without that attribute still
			// wipes the previous content before the error.
			Clear();
			FXMLElement = Element;
			
			// The attribute is looked up by the plain name contactType. Its text is mapped to the
			// enum by StrToContactType.
			attrib = Element.Attributes.GetNamedItem("contactType");
			if (attrib != null)
				FContactType = __Global.StrToContactType((attrib as TElXMLDOMAttr).Value);
			else throw new EElSAMLError(725009, "Invalid XML element.");
			
			// The filtering is the same as in the Organization element: only element children
			// outside the metadata namespace become generic wrappers.
			ntmp = SBXMLSAMLCore.__Global.FindChildElement(Element, "Extensions", "urn:oasis:names:tc:SAML:2.0:metadata");
			if (ntmp != null)
				for (node = ntmp.FirstChild; node != null; node = node.NextSibling)
					if ((node is TElXMLDOMElement) && (node.NamespaceURI != "urn:oasis:names:tc:SAML:2.0:metadata"))
					{
						obj = new TElSAMLElement();
						obj.LoadFromXML(node as TElXMLDOMElement);
						FExtensions.Add(obj);
					}
			
			// When Company, GivenName or SurName is absent, the field keeps whatever Cleanup left
			// in it.
			ntmp = SBXMLSAMLCore.__Global.FindChildElement(Element, "Company", "urn:oasis:names:tc:SAML:2.0:metadata");
			if (ntmp != null)
				FCompany = ntmp.TextContent;
			
			ntmp = SBXMLSAMLCore.__Global.FindChildElement(Element, "GivenName", "urn:oasis:names:tc:SAML:2.0:metadata");
			if (ntmp != null)
				FGivenName = ntmp.TextContent;
			
			ntmp = SBXMLSAMLCore.__Global.FindChildElement(Element, "SurName", "urn:oasis:names:tc:SAML:2.0:metadata");
			if (ntmp != null)
				FSurName = ntmp.TextContent;
			
			// Any number of EmailAddress children is accepted, including none. Each one
			// contributes its TextContent in document order.
			NSMap = new TElXMLNamespaceMap();
			try
			{
				NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Nodes = Element.SelectNodes("md:EmailAddress", NSMap);
				if (Nodes != null)
				{
					ii = Nodes.Count - 1;
					for (i = 0; i <= ii; i++)
						FEmailAddresses.Add((Nodes[i] as TElXMLDOMElement).TextContent);
				}
			}
			finally
			{
				tmp = Nodes;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Nodes = (TElXMLNodeSet)tmp;
				tmp = NSMap;
				SBUtils.__Global.FreeAndNil(ref tmp);
				NSMap = (TElXMLNamespaceMap)tmp;
			}
			
			// Telephone numbers follow the same pattern as the email addresses, under their own
			// namespace map and node set.
			NSMap = new TElXMLNamespaceMap();
			try
			{
				NSMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Nodes = Element.SelectNodes("md:TelephoneNumber", NSMap);
				if (Nodes != null)
				{
					ii = Nodes.Count - 1;
					for (i = 0; i <= ii; i++)
						FTelephoneNumbers.Add((Nodes[i] as TElXMLDOMElement).TextContent);
				}
			}
			finally
			{
				tmp = Nodes;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Nodes = (TElXMLNodeSet)tmp;
				tmp = NSMap;
				SBUtils.__Global.FreeAndNil(ref tmp);
				NSMap = (TElXMLNamespaceMap)tmp;
			}
		}
		
		/// <summary>
		/// Output order is the contactType attribute, Extensions, Company, GivenName, SurName, then
		/// the email and telephone elements.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement RV;
			TElXMLDOMElement node;
			TElXMLDOMElement extNode;
			int i, ii;
			
			RV = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "ContactPerson");
			RV.SetAttribute("contactType", __Global.ContactTypeToStr(FContactType));
			
			if (FExtensions.Count > 0)
			{
				node = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "Extensions");
				RV.AppendChild(node);
				ii = FExtensions.Count - 1;
				for (i = 0; i <= ii; i++)
				{
					extNode = (FExtensions[i] as TElSAMLElement).SaveToXML(Document);
					node.AppendChild(extNode);
				}
			}
			
			// Null or empty strings produce no element, so a loaded empty Company element is
			// dropped when saved again.
			if (!string.IsNullOrEmpty(FCompany))
			{
				node = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "Company");
				node.TextContent = FCompany;
				RV.AppendChild(node);
			}
			
			if (!string.IsNullOrEmpty(FGivenName))
			{
				node = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "GivenName");
				node.TextContent = FGivenName;
				RV.AppendChild(node);
			}
			
			if (!string.IsNullOrEmpty(FSurName))
			{
				node = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "SurName");
				node.TextContent = FSurName;
				RV.AppendChild(node);
			}
			
			// Each stored string becomes its own EmailAddress element in list order, and an empty
			// list writes none.
			ii = FEmailAddresses.Count - 1;
			for (i = 0; i <= ii; i++)
			{
				node = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "EmailAddress");
				node.TextContent = FEmailAddresses[i];
				RV.AppendChild(node);
			}
			
			// Telephone numbers are written after all email addresses, whatever their order in the
			// source XML.
			ii = FTelephoneNumbers.Count - 1;
			for (i = 0; i <= ii; i++)
			{
				node = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "TelephoneNumber");
				node.TextContent = FTelephoneNumbers[i];
				RV.AppendChild(node);
			}
			
			return RV;
		}
		
		/// <summary>
		/// The setter is not checked against any range here; SaveToXML passes the value to
		/// ContactTypeToStr as is.
		/// </summary>
		public TSBSAMLContactType ContactType
		{
			get { return FContactType; }
			set { FContactType = value; }
		}

		/// <summary>
		/// Returns the live list, so callers add or remove extension wrappers directly, and
		/// SaveToXML casts every item to TElSAMLElement.
		/// </summary>
		public ArrayList Extensions
		{
			get { return FExtensions; }
		}

		/// <summary>
		/// The setters assign directly; setting an empty string makes SaveToXML omit the matching
		/// element.
		/// </summary>
		public string Company
		{
			get { return FCompany; }
			set { FCompany = value; }
		}

		public string GivenName
		{
			get { return FGivenName; }
			set { FGivenName = value; }
		}

		public string SurName
		{
			get { return FSurName; }
			set { FSurName = value; }
		}

		/// <summary>
		/// Returns the live string list; edits by callers show up in the next SaveToXML and are
		/// emptied by the next Clear or LoadFromXML.
		/// </summary>
		public TElStringList EmailAddresses
		{
			get { return FEmailAddresses; }
		}

		public TElStringList TelephoneNumbers
		{
			get { return FTelephoneNumbers; }
		}
	}
}
