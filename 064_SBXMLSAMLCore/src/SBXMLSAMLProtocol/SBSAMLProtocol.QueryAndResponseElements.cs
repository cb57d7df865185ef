/*
 * Reads and writes several SAML 2.0 protocol elements through the library's XML DOM: the
 * authentication, attribute and authorization-decision queries, the Response, NameIDPolicy,
 * IDPEntry and IDPList. Each class keeps its values in fields, fills them in LoadFromXML and
 * builds a new element from them in SaveToXML. The query and response classes call the base class
 * first, so inherited content is handled there, and then add their own attributes and children.
 * Child objects live in ArrayLists or fields and are released by a private Cleanup, which Clear
 * and Destroy call before the base version. Lists are read through indexers that return null for
 * an index out of range.
 */
using System;

using System.Collections;

using System.Runtime.CompilerServices;



using SBStrUtils;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLSAMLCore;

namespace SBXMLSAMLProtocol
{
	/// <summary>
	/// Extends the subject query with an optional SessionIndex attribute and an optional
	/// RequestedAuthnContext child.
	/// </summary>
	public class TElSAMLAuthnQueryElement : TElSAMLSubjectQueryAbstractType
	{
		protected TElSAMLRequestedAuthnContextElement FRequestedAuthnContext;
		protected string FSessionIndex;

		/// <summary>
		/// Frees the owned RequestedAuthnContext and releases SessionIndex. The field goes through
		/// an object local because FreeAndNil takes a ref object, and the cast writes the result
		/// back to the field.
		/// </summary>
		private void Cleanup()
		{
			object obj = FRequestedAuthnContext;
			SBUtils.__Global.FreeAndNil(ref obj);
			FRequestedAuthnContext = (TElSAMLRequestedAuthnContextElement)obj;
			SBUtils.__Global.ReleaseString(ref FSessionIndex);
		}

		public TElSAMLAuthnQueryElement() : base()
		{
			FElementName = "AuthnQuery";
		}

		public override void Destroy()
		{
			Cleanup();
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// The base class reads the inherited query content first, and this method then adds
			// only what belongs to AuthnQuery.
			base.LoadFromXML(Element);
			

			TElXMLDOMNode Attr = Element.Attributes.GetNamedItem("SessionIndex");
			if (Attr != null)
				FSessionIndex = (Attr as TElXMLDOMAttr).Value;
		

			// The child is matched in the protocol namespace. When it is absent, no
			// RequestedAuthnContext object is created.
			TElXMLDOMElement RequestedAuthnContextElement = SBXMLSAMLCore.__Global.FindChildElement(Element, "RequestedAuthnContext", "urn:oasis:names:tc:SAML:2.0:protocol");
			if (RequestedAuthnContextElement != null)
			{
				FRequestedAuthnContext = new TElSAMLRequestedAuthnContextElement();
				FRequestedAuthnContext.LoadFromXML(RequestedAuthnContextElement);
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			// The base class creates the element and its inherited content, and this method then
			// adds the attribute and the child to that element.
			TElXMLDOMElement result = base.SaveToXML(Document, Formatter);

			// SessionIndex is written only when it is set and not empty, so an empty value and an
			// absent attribute save the same way.
			if (!string.IsNullOrEmpty(FSessionIndex))
				result.SetAttribute("SessionIndex", FSessionIndex);
			
			if (FRequestedAuthnContext != null)
			{
				// The child is built in the same Document so that it can be appended to result.
				TElXMLDOMElement RequestedAuthnContextElement = FRequestedAuthnContext.SaveToXML(Document, Formatter);
				result.AppendChild(RequestedAuthnContextElement);
			}

			return result;
		}

		/// <summary>
		/// The assigned object is stored by reference, and Cleanup later frees whatever object the
		/// field holds.
		/// </summary>
		public TElSAMLRequestedAuthnContextElement RequestedAuthnContext
		{
			get
			{
				 return FRequestedAuthnContext;
			}
			set
			{
				 FRequestedAuthnContext = value;
			}
		}

		public string SessionIndex
		{
			get
			{
				 return FSessionIndex;
			}
			set
			{
				 FSessionIndex = value;
			}
		}

	} // class TElSAMLAuthnQueryElement
	
	/// <summary>
	/// Extends the subject query with zero or more saml:Attribute children, kept in FAttributes in
	/// document order.
	/// </summary>
	public class TElSAMLAttributeQueryElement : TElSAMLSubjectQueryAbstractType
	{
		protected ArrayList FAttributes;

		private void Cleanup()
		{
			// Releases the attribute objects but keeps the ArrayList itself, so Clear leaves a
			// usable query. Destroy frees the list afterwards.
			SBXMLSAMLCore.__Global.FreeList(FAttributes);
		}

		/// <summary>
		/// Returns null rather than throwing when the index is out of range. For example, Index 3
		/// with three attributes gives null.
		/// </summary>
		protected TElSAMLAttributeElement GetAttribute(int Index)
		{
			if (Index >= 0 && Index < FAttributes.Count)
				return  FAttributes[Index] as TElSAMLAttributeElement;
			else
				return  null;
		}

		protected int GetAttributeCount()
		{
			return FAttributes.Count;
		}

		public TElSAMLAttributeQueryElement() : base()
		{
			FAttributes = new ArrayList();
			FElementName = "AttributeQuery";
		}

		public override void Destroy()
		{
			Cleanup();
			object obj = FAttributes;
			SBUtils.__Global.FreeAndNil(ref obj);
			FAttributes = (ArrayList)obj;
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			base.LoadFromXML(Element);
			
			TElXMLNamespaceMap map = new TElXMLNamespaceMap();
			TElXMLNodeSet nodes = null;
			try
			{
				map.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
				// The saml prefix comes from map, not from the document, so a child written with
				// any prefix bound to the assertion namespace still matches.
				nodes = Element.SelectNodes("saml:Attribute", map);
				if (nodes != null)
				{
					TElSAMLAttributeElement Attr;
					for (int i = 0; i < nodes.Count; i++)
					{
						Attr = new TElSAMLAttributeElement();
						Attr.LoadFromXML(nodes.get_NodeDefault(i) as TElXMLDOMElement);
						// Attributes are appended in the order they were selected, and SaveToXML
						// writes them back in that order.
						FAttributes.Add(Attr);
					}
				}
			}
			finally
			{
				// The finally block frees the node set and the map even when a child's LoadFromXML
				// throws. Attributes added before the failure stay in FAttributes.
				object obj = nodes;
				SBUtils.__Global.FreeAndNil(ref obj);
				nodes = (TElXMLNodeSet)obj;
				obj = map;
				SBUtils.__Global.FreeAndNil(ref obj);
				map = (TElXMLNamespaceMap)obj;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement attr;

			TElXMLDOMElement result = base.SaveToXML(Document, Formatter);

			for (int i = 0; i < FAttributes.Count; i++)
			{
				// The cast works because AddAttribute and LoadFromXML only put
				// TElSAMLAttributeElement objects into the list.
				attr = (FAttributes[i] as TElSAMLAttributeElement).SaveToXML(Document, Formatter);
				result.AppendChild(attr);
			}

			return result;
		}

		/// <summary>
		/// Adds an empty attribute and returns its index from ArrayList.Add, which is 0 for the
		/// first one. The caller then fills it in through the Attributes indexer.
		/// </summary>
		public int AddAttribute()
		{
			return FAttributes.Add(new TElSAMLAttributeElement());
		}

		/// <summary>
		/// An out-of-range index is ignored rather than raising an error.
		/// </summary>
		public void RemoveAttribute(int Index)
		{
			if (Index >= 0 && Index < FAttributes.Count)
				FAttributes.RemoveAt(Index);
		}

		/// <summary>
		/// IndexerName gives the indexer the name Attributes in the compiled metadata, so other
		/// .NET languages see it under that name.
		/// </summary>
		[IndexerName("Attributes")]
		public TElSAMLAttributeElement this[int Index]
		{
			get
			{
				 return GetAttribute(Index);
			}
		}

		public int AttributeCount
		{
			get
			{
				 return GetAttributeCount();
			}
		}

	} // class TElSAMLAttributeQueryElement
	
	/// <summary>
	/// Extends the subject query with a required Resource attribute, zero or more saml:Action
	/// children and an optional Evidence child.
	/// </summary>
	public class TElSAMLAuthzDecisionQueryElement : TElSAMLSubjectQueryAbstractType
	{
		protected string FResource;
		protected ArrayList FActions;
		protected TElSAMLEvidenceElement FEvidence;

		/// <summary>
		/// Releases Resource and the Action objects and frees Evidence. The FActions list itself is
		/// kept until Destroy.
		/// </summary>
		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FResource);
			SBXMLSAMLCore.__Global.FreeList(FActions);
			object obj = FEvidence;
			SBUtils.__Global.FreeAndNil(ref obj);
			FEvidence = (TElSAMLEvidenceElement)obj;
		}

		protected TElSAMLActionElement GetAction(int Index)
		{
			if (Index >= 0 && Index < FActions.Count)
				return  FActions[Index] as TElSAMLActionElement;
			else
				return  null;
		}

		protected int GetActionCount()
		{
			return FActions.Count;
		}

		public TElSAMLAuthzDecisionQueryElement() : base()
		{
			FActions = new ArrayList();
			FElementName = "AuthzDecisionQuery";
		}

		public override void Destroy()
		{
			Cleanup();
			object obj = FActions;
			SBUtils.__Global.FreeAndNil(ref obj);
			FActions = (ArrayList)obj;
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			base.LoadFromXML(Element);
			
			// A missing Resource throws after the base content has already been loaded, so the
			// Actions and Evidence are not read.
			TElXMLDOMNode Attr = Element.Attributes.GetNamedItem("Resource");
			if (Attr != null)
				FResource = (Attr as TElXMLDOMAttr).Value;
			else
				throw new EElSAMLError("Missing required attribute");

			TElXMLNamespaceMap map = new TElXMLNamespaceMap();
			TElXMLNodeSet nodes = null;
			try
			{
				map.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
				// Actions are selected in the assertion namespace, just as the attributes are in
				// AttributeQuery.
				nodes = Element.SelectNodes("saml:Action", map);
				if (nodes != null)
				{
					TElSAMLActionElement Action;
					for (int i = 0; i < nodes.Count; i++)
					{
						Action = new TElSAMLActionElement();
						Action.LoadFromXML(nodes.get_NodeDefault(i) as TElXMLDOMElement);
						FActions.Add(Action);
					}
				}
			}
			finally
			{
				object obj = nodes;
				SBUtils.__Global.FreeAndNil(ref obj);
				nodes = (TElXMLNodeSet)obj;
				obj = map;
				SBUtils.__Global.FreeAndNil(ref obj);
				map = (TElXMLNamespaceMap)obj;
			}

			// Evidence is optional (minOccurs 0 in the protocol schema).
			TElXMLDOMElement EvidenceElement = SBXMLSAMLCore.__Global.FindChildElement(Element, "Evidence", "urn:oasis:names:tc:SAML:2.0:assertion");
			if (EvidenceElement != null)
			{
				FEvidence = new TElSAMLEvidenceElement();
				FEvidence.LoadFromXML(EvidenceElement);
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement action;

			TElXMLDOMElement result = base.SaveToXML(Document, Formatter);
			// Resource is always written, even when it is null or empty, because it is a required
			// attribute.
			result.SetAttribute("Resource", FResource);

			for (int i = 0; i < FActions.Count; i++)
			{
				action = (FActions[i] as TElSAMLActionElement).SaveToXML(Document, Formatter);
				result.AppendChild(action);
			}

			// Evidence is optional, on save as on load.
			if (FEvidence != null)
			{
				// The action variable is reused to hold the Evidence element.
				action = FEvidence.SaveToXML(Document, Formatter);
				result.AppendChild(action);
			}

			return result;
		}

		/// <summary>
		/// Returns the index of the new, empty action, which is then filled in through the Actions
		/// indexer.
		/// </summary>
		public int AddAction()
		{
			return FActions.Add(new TElSAMLActionElement());
		}

		public void RemoveAction(int Index)
		{
			if (Index >= 0 && Index < FActions.Count)
				FActions.RemoveAt(Index);
		}

		public string Resource
		{
			get
			{
				 return FResource;
			}
			set
			{
				 FResource = value;
			}
		}

		public TElSAMLEvidenceElement Evidence
		{
			get
			{
				 return FEvidence;
			}
			set
			{
				 FEvidence = value;
			}
		}

		[IndexerName("Actions")]
		public TElSAMLActionElement this[int Index]
		{
			get
			{
				 return GetAction(Index);
			}
		}

		public int ActionCount
		{
			get
			{
				 return GetActionCount();
			}
		}

	} // class TElSAMLAuthzDecisionQueryElement

	/// <summary>
	/// Extends the status response with a single list that holds both plain and encrypted
	/// assertions, in document order.
	/// </summary>
	public class TElSAMLResponseElement : TElSAMLStatusResponseType
	{
		protected ArrayList FAssertions;

		private void Cleanup()
		{
			SBXMLSAMLCore.__Global.FreeList(FAssertions);
		}

		protected TElSAMLAssertionType GetAssertion(int Index)
		{
			if (Index >= 0 && Index < FAssertions.Count)
				return  FAssertions[Index] as TElSAMLAssertionType;
			else
				return  null;
		}

		protected int GetAssertionCount()
		{
			return FAssertions.Count;
		}

		public TElSAMLResponseElement() : base()
		{
			FAssertions = new ArrayList();
			FElementName = "Response";
		}

		public override void Destroy()
		{
			Cleanup();
			object obj = FAssertions;
			SBUtils.__Global.FreeAndNil(ref obj);
			FAssertions = (ArrayList)obj;
			base.Destroy();
		}

		/// <summary>
		/// Creates an empty object of the class that matches the root's local name, and the caller
		/// still has to call LoadFromXML. Only the local name is compared, not the namespace. For
		/// example, a root named LogoutResponse gives a TElSAMLLogoutResponseElement, and any other
		/// name gives null.
		/// </summary>
		public static TElSAMLStatusResponseType GetInstance(TElXMLDOMDocument Doc)
		{
			TElXMLDOMElement Root = Doc.DocumentElement;
			if (Root.LocalName == "Response")
				return new TElSAMLResponseElement();
			else if (Root.LocalName == "LogoutResponse")
				return new TElSAMLLogoutResponseElement();
			else if (Root.LocalName == "ArtifactResponse")
				return new TElSAMLArtifactResponseElement();
			else if (Root.LocalName == "NameIDMappingResponse")
				return new TElSAMLNameIDMappingResponseElement();
			
			return null;
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			base.LoadFromXML(Element);
			
			TElXMLDOMNode Node;
			TElSAMLAssertionType Assertion;
			// Walks the direct children instead of using SelectNodes, so Assertion and
			// EncryptedAssertion keep their relative order in one list. Non-element nodes, other
			// namespaces and other local names are skipped.
			for (Node = Element.FirstChild; Node != null; Node = Node.NextSibling)
			{
				if ((Node is TElXMLDOMElement) && (Node.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion"))
				{
					if (Node.LocalName == "Assertion")
						Assertion = new TElSAMLAssertionElement();
					else if (Node.LocalName == "EncryptedAssertion")
						Assertion = new TElSAMLEncryptedAssertionElement();
					else
						Assertion = null;

					if (Assertion != null)
					{
						Assertion.LoadFromXML(Node as TElXMLDOMElement);
						FAssertions.Add(Assertion);
					}
				}
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement assertion;

			TElXMLDOMElement result = base.SaveToXML(Document, Formatter);
			
			for (int i = 0; i < FAssertions.Count; i++)
			{
				// The cast is to the common TElSAMLElement because the list mixes plain and
				// encrypted assertions.
				assertion = (FAssertions[i] as TElSAMLElement).SaveToXML(Document, Formatter);
				result.AppendChild(assertion);
			}

			// DoAfterSave runs only after every assertion has been appended, so it works on the
			// finished element.
			DoAfterSave(Document, result);

			return result;
		}

		/// <summary>
		/// Stores the caller's object as given and returns its index, which is 0 for the first
		/// assertion.
		/// </summary>
		public int AddAssertion(TElSAMLAssertionType Assertion)
		{
			 return FAssertions.Add(Assertion);
		}

		public void RemoveAssertion(int Index)
		{
			if (Index >= 0 && Index < FAssertions.Count)
				FAssertions.RemoveAt(Index);
		}

		[IndexerName("Assertions")]
		public TElSAMLAssertionType this[int Index]
		{
			get
			{
				 return GetAssertion(Index);
			}
		}

		public int AssertionCount
		{
			get
			{
				 return GetAssertionCount();
			}
		}

	} // class TElSAMLResponseElement

	/// <summary>
	/// A standalone element: it checks the element it is given itself and builds its own element on
	/// save, instead of relying on a base query class.
	/// </summary>
	public class TElSAMLNameIDPolicyElement : TElSAMLElement
	{
		protected string FFormat;
		protected string FSPNameQualifier;
		protected bool FAllowCreate;
		/// <summary>
		/// Records whether AllowCreate was present. FAllowCreate is written only while this flag is
		/// true.
		/// </summary>
		protected bool FUseAllowCreate;

		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FFormat);
			SBUtils.__Global.ReleaseString(ref FSPNameQualifier);
			// Resets only the flag, so FAllowCreate keeps its value but is not saved until the
			// flag is set again.
			FUseAllowCreate = false;
		}

		public TElSAMLNameIDPolicyElement() : base()
		{
			FFormat = SBStrUtils.__Global.EmptyString;
			FSPNameQualifier = SBStrUtils.__Global.EmptyString;
			FUseAllowCreate = false;
		}

		public override void Destroy()
		{
			Cleanup();
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Null input or a wrong local name is rejected before Clear runs, so a failed load
			// leaves the earlier values in place. The namespace is not checked.
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");
			
			if (Element.LocalName != "NameIDPolicy")
				throw new EElSAMLError(725009, "Invalid XML element.");

			// Clearing first means that attributes absent from this element do not keep values
			// from an earlier load.
			Clear();

			// Keeps a reference to the element the object was loaded from.
			FXMLElement = Element;

			TElXMLDOMNode Attr = Element.Attributes.GetNamedItem("Format");
			if (Attr != null)
				FFormat = (Attr as TElXMLDOMAttr).Value;
			
			Attr = Element.Attributes.GetNamedItem("SPNameQualifier");
			if (Attr != null)
				FSPNameQualifier = (Attr as TElXMLDOMAttr).Value;
			
			Attr = Element.Attributes.GetNamedItem("AllowCreate");
			if (Attr != null)
			{
				// The flag is set whatever the value is, so AllowCreate="false" saves back as an
				// explicit false instead of being dropped.
				FAllowCreate = SBXMLSAMLCore.__Global.XMLStrToBool((Attr as TElXMLDOMAttr).Value);
				FUseAllowCreate = true;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "NameIDPolicy");

			// Format and SPNameQualifier are emitted only when set and not empty.
			if (!string.IsNullOrEmpty(FFormat))
				result.SetAttribute("Format", FFormat);

			if (!string.IsNullOrEmpty(FSPNameQualifier))
				result.SetAttribute("SPNameQualifier", FSPNameQualifier);
			
			// For example, UseAllowCreate true with AllowCreate false writes the attribute with
			// false, while UseAllowCreate false writes no attribute at all.
			if (FUseAllowCreate)
				result.SetAttribute("AllowCreate", SBXMLSAMLCore.__Global.BoolToXMLStr(FAllowCreate));

			return result;
		}

		public string Format
		{
			get
			{
				 return FFormat;
			}
			set
			{
				 FFormat = value;
			}
		}

		public string SPNameQualifier
		{
			get
			{
				 return FSPNameQualifier;
			}
			set
			{
				 FSPNameQualifier = value;
			}
		}

		public bool AllowCreate
		{
			get
			{
				 return FAllowCreate;
			}
			set
			{
				 FAllowCreate = value;
			}
		}

		/// <summary>
		/// Setting AllowCreate alone does not make it appear in the output. This flag must also be
		/// true.
		/// </summary>
		public bool UseAllowCreate
		{
			get
			{
				 return FUseAllowCreate;
			}
			set
			{
				 FUseAllowCreate = value;
			}
		}
	} // class TElSAMLNameIDPolicyElement
	
	/// <summary>
	/// Holds a required ProviderID and optional Name and Loc attributes for a single identity
	/// provider.
	/// </summary>
	public class TElSAMLIDPEntryElement : TElSAMLElement
	{
		protected string FProviderID;
		protected string FName;
		protected string FLoc;

		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FProviderID);
			SBUtils.__Global.ReleaseString(ref FName);
			SBUtils.__Global.ReleaseString(ref FLoc);
		}

		public override void Destroy()
		{
			Cleanup();
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");
			
			if (Element.LocalName != "IDPEntry")
				throw new EElSAMLError(725009, "Invalid XML element.");

			Clear();

			FXMLElement = Element;

			// A missing ProviderID throws after Clear has run, so the object is left cleared.
			TElXMLDOMNode Attr = Element.Attributes.GetNamedItem("ProviderID");
			if (Attr != null)
				FProviderID = (Attr as TElXMLDOMAttr).Value;
			else
				throw new EElSAMLError("Missing required attribute");

			Attr = Element.Attributes.GetNamedItem("Name");
			if (Attr != null)
				FName = (Attr as TElXMLDOMAttr).Value;
			
			Attr = Element.Attributes.GetNamedItem("Loc");
			if (Attr != null)
				FLoc = (Attr as TElXMLDOMAttr).Value;
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "IDPEntry");

			// ProviderID is always written, even when it is null or empty.
			result.SetAttribute("ProviderID", FProviderID);

			if (!string.IsNullOrEmpty(FName))
				result.SetAttribute("Name", FName);
			
			if (!string.IsNullOrEmpty(FLoc))
				result.SetAttribute("Loc", FLoc);

			return result;
		}

		public string ProviderID
		{
			get
			{
				 return FProviderID;
			}
			set
			{
				 FProviderID = value;
			}
		}

		public string Name
		{
			get
			{
				 return FName;
			}
			set
			{
				 FName = value;
			}
		}

		public string Loc
		{
			get
			{
				 return FLoc;
			}
			set
			{
				 FLoc = value;
			}
		}

	} // class TElSAMLIDPEntryElement
	
	/// <summary>
	/// Holds an ordered list of IDPEntry children and the text of an optional GetComplete child.
	/// </summary>
	public class TElSAMLIDPListElement : TElSAMLElement
	{
		protected ArrayList FIDPs;
		protected string FGetComplete;

		private void Cleanup()
		{
			SBXMLSAMLCore.__Global.FreeList(FIDPs);
			SBUtils.__Global.ReleaseString(ref FGetComplete);
		}

		protected TElSAMLIDPEntryElement GetIDPEntry(int Index)
		{
			if (Index >= 0 && Index < FIDPs.Count)
				return FIDPs[Index] as TElSAMLIDPEntryElement;
			else
				return null;
		}

		protected int GetIPDEntryCount()
		{
			return FIDPs.Count;
		}

		public TElSAMLIDPListElement() : base()
		{
			FIDPs = new ArrayList();
		}

		public override void Destroy()
		{
			Cleanup();
			object obj = FIDPs;
			SBUtils.__Global.FreeAndNil(ref obj);
			FIDPs = (ArrayList)obj;
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");
			
			if (Element.LocalName != "IDPList")
				throw new EElSAMLError(725009, "Invalid XML element.");

			Clear();

			FXMLElement = Element;

			// GetComplete is found by name and namespace, so it is read before the entries even
			// though it is saved after them.
			TElXMLDOMElement GetCompleteEl = SBXMLSAMLCore.__Global.FindChildElement(Element, "GetComplete", "urn:oasis:names:tc:SAML:2.0:protocol");
			if (GetCompleteEl != null)
				FGetComplete = GetCompleteEl.TextContent;

			TElSAMLIDPEntryElement Entry;
			TElXMLNamespaceMap map = new TElXMLNamespaceMap();
			TElXMLNodeSet nodes = null;
			try
			{
				map.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
				// The samlp prefix is mapped to the protocol namespace, which is the namespace
				// IDPEntry is written in.
				nodes = Element.SelectNodes("samlp:IDPEntry", map);
				if (nodes != null)
				{
					for (int i = 0; i < nodes.Count; i++)
					{
						Entry = new TElSAMLIDPEntryElement();
						// Each entry's LoadFromXML checks the element itself. A missing ProviderID
						// throws, and the entries added before it stay in FIDPs.
						Entry.LoadFromXML(nodes.get_NodeDefault(i) as TElXMLDOMElement);
						FIDPs.Add(Entry);
					}
				}
			}
			finally
			{
				object obj = nodes;
				SBUtils.__Global.FreeAndNil(ref obj);
				nodes = (TElXMLNodeSet)obj;
				obj = map;
				SBUtils.__Global.FreeAndNil(ref obj);
				map = (TElXMLNamespaceMap)obj;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement entry;

			TElXMLDOMElement result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "IDPList");

			for (int i = 0; i < FIDPs.Count; i++)
			{
				entry = (FIDPs[i] as TElSAMLIDPEntryElement).SaveToXML(Document, Formatter);
				result.AppendChild(entry);
			}

			// GetComplete is written after the entries, as the schema has it, and only when it is
			// set and not empty.
			if (!string.IsNullOrEmpty(FGetComplete))
			{
				TElXMLDOMElement GetCompleteEl = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "GetComplete");
				GetCompleteEl.TextContent = FGetComplete;
				result.AppendChild(GetCompleteEl);
			}

			return result;
		}

		/// <summary>
		/// The new entry has no ProviderID until one is set, and SaveToXML writes the attribute
		/// either way.
		/// </summary>
		public int AddIDPEntry()
		{
			return FIDPs.Add(new TElSAMLIDPEntryElement());
		}

		public void RemoveIDPEntry(int Index)
		{
			if (Index >= 0 && Index < FIDPs.Count)
				FIDPs.RemoveAt(Index);
		}

		public string GetComplete
		{
			get
			{
				 return FGetComplete;
			}
			set
			{
				 FGetComplete = value;
			}
		}

		[IndexerName("IDPEntries")]
		public TElSAMLIDPEntryElement this[int Index]
		{
			get
			{
				 return GetIDPEntry(Index);
			}
		}

		public int IDPEntryCount
		{
			get
			{
				 return GetIPDEntryCount();
			}
		}

	} // class TElSAMLIDPListElement
}
