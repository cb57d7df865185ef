/*
 * Models three SAML 2.0 assertion elements that hold lists of child objects, an AttributeStatement
 * of attributes, an Evidence of assertions and an AuthzDecisionStatement of Actions with optional
 * Evidence, plus the Action element itself. Each LoadFromXML checks the local name, calls Clear,
 * keeps the DOM element in FXMLElement and builds child objects whose own LoadFromXML parses them.
 * SaveToXML walks the same lists in order to build a new element in the assertion namespace. The
 * lists own their entries: Cleanup frees each one, Clear and Destroy both run it, and Destroy then
 * frees the list. Index lookups return null when out of range instead of throwing.
 */
using System;
using SBXMLCore;

namespace SBXMLSAMLCore
{
	public class TElSAMLAttributeStatementElement : TElSAMLStatementAbstractType
	{
		protected System.Collections.ArrayList FAttributes;

		/// <summary>
		/// Frees every attribute and empties the list; stop only counts the passes while i walks
		/// from 0 upward, so for three attributes indexes 0, 1 and 2 are freed in that order.
		/// </summary>
		private void Cleanup()
		{
			int i = 0;
			SBXMLSAMLCore.TElSAMLAttributeType Attr = null;

			for (int stop = FAttributes.Count - 1; stop >= 0; stop--)
			{
				Attr = FAttributes[i] as TElSAMLAttributeType;
				object tempObject = Attr;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Attr = (TElSAMLAttributeType)tempObject;
				i++;
			}
			FAttributes.Clear();
		}

		/// <summary>
		/// Any index outside 0..Count-1, such as -1 or Count, gives null, so callers must check the
		/// result rather than expect an exception.
		/// </summary>
		protected TElSAMLAttributeType GetAttribute(int Index)
		{
			if (Index >= 0 && Index < FAttributes.Count)
			{
				return FAttributes[Index] as TElSAMLAttributeType;
			}
			else
			{
				return null;
			}
		}

		protected int GetAttributeCount()
		{
			return FAttributes.Count;
		}

		public TElSAMLAttributeStatementElement() : base()
		{
			FAttributes = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Cleanup must run before the list is freed, because it reads FAttributes to reach and
		/// free each entry.
		/// </summary>
		public override void Destroy()
		{
			Cleanup();
			object tempObject = FAttributes;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FAttributes = (System.Collections.ArrayList)tempObject;
			base.Destroy();
		}

		/// <summary>
		/// Frees the held attributes but keeps the empty list, so the object can be loaded or
		/// filled again.
		/// </summary>
		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		/// <summary>
		/// Throws 725003 for a null element and 725009 when the local name is not
		/// AttributeStatement; the element's own namespace is not checked.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElSAMLAttributeType Attr = null;
			TElXMLDOMNode Nd = null;
			if (Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			if (Element.LocalName != "AttributeStatement")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			// Clearing first drops attributes from an earlier load, so a reload replaces them
			// instead of appending.
			Clear();
			FXMLElement = Element;
			Nd = Element.FirstChild;
			while (Nd != null)
			{
				// Text, comments and elements in other namespaces are passed over; in the
				// assertion namespace only Attribute and EncryptedAttribute are accepted, and any
				// other name aborts with 725009, leaving attributes read before it in the list.
				if (Nd is TElXMLDOMElement && Nd.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion")
				{
					if (Nd.LocalName == "Attribute")
					{
						Attr = new TElSAMLAttributeElement();
					}
					else if (Nd.LocalName == "EncryptedAttribute")
					{
						Attr = new TElSAMLEncryptedAttributeElement();
					}
					else 
					{
						throw new EElSAMLError(725009, "Invalid XML element.");
					}
					// The child is parsed before it is added, so the list only gains entries whose
					// own load returned.
					Attr.LoadFromXML(Nd as TElXMLDOMElement);
					FAttributes.Add(Attr);
				}
				Nd = Nd.NextSibling;
			}
		}

		/// <summary>
		/// Writes attributes in list order through their own SaveToXML; an empty list yields an
		/// AttributeStatement with no children.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = null;
			TElXMLDOMElement El = null;
			int i = 0;
			Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AttributeStatement");
			for (int stop = FAttributes.Count - 1; stop >= 0; stop--)
			{
				El = (FAttributes[i] as TElSAMLAttributeType).SaveToXML(Document, Formatter);
				Result.AppendChild(El);
				i++;
			}
			return Result;
		}

		/// <summary>
		/// The list takes the attribute as its own, so Clear or Destroy will free it; the return
		/// value is its index, equal to the AttributeCount before the call.
		/// </summary>
		public int AddAttribute(TElSAMLAttributeType Attr)
		{
			return FAttributes.Add(Attr);
		}

		/// <summary>
		/// Out-of-range indexes are ignored; removal shifts later entries down, so removing index 2
		/// of four makes the old index 3 become 2.
		/// </summary>
		public void RemoveAttribute(int Index)
		{
			if (Index >= 0 && Index < FAttributes.Count)
			{
				FAttributes.RemoveAt(Index);
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Attributes")]
		public TElSAMLAttributeType this[int Index]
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
	}

	public class TElSAMLActionElement : TElSAMLElement
	{
		protected string FNamespace;

		/// <summary>
		/// Releases the Namespace string; both Destroy and Clear rely on it.
		/// </summary>
		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FNamespace);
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

		/// <summary>
		/// Accepts only an element named Action; its Namespace attribute is required, and a missing
		/// one throws an EElSAMLError without a numeric code.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if (Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			if (Element.LocalName != "Action")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			// Clear runs before reading, so a load that fails on the attribute leaves FNamespace
			// released rather than holding the previous value.
			Clear();
			FXMLElement = Element;
			TElXMLDOMNode Nd = Element.Attributes.GetNamedItem("Namespace");
			if (Nd != null)
			{
				FNamespace = (Nd as TElXMLDOMAttr).Value;
			}
			else
			{
				throw new EElSAMLError("Missing required attribute");
			}
		}

		/// <summary>
		/// Builds an Action element in the assertion namespace and sets its Namespace attribute
		/// from FNamespace.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "Action");
			Result.SetAttribute("Namespace", FNamespace);
			return Result;
		}

		public string _Namespace
		{
			get
			{
				return FNamespace;
			}
			set
			{
				FNamespace = value;
			}
		}

		public TElSAMLActionElement()
		{
		}
	}


	public class TElSAMLEvidenceElement : TElSAMLElement
	{
		protected System.Collections.ArrayList FAssertions;

		/// <summary>
		/// Frees each held assertion from index 0 upward and empties the list; the list object
		/// itself lives on until Destroy.
		/// </summary>
		private void Cleanup()
		{
			int i = 0;
			SBXMLSAMLCore.TElSAMLAssertionType Assertion = null;

			for (int stop = FAssertions.Count - 1; stop >= 0; stop--)
			{
				Assertion = FAssertions[i] as TElSAMLAssertionType;
				object tempObject = Assertion;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Assertion = (TElSAMLAssertionType)tempObject;
				i++;
			}
			FAssertions.Clear();
		}

		protected TElSAMLAssertionType GetAssertion(int Index)
		{
			if (Index >= 0 && Index < FAssertions.Count)
			{
				return FAssertions[Index] as TElSAMLAssertionType;
			}
			else
			{
				return null;
			}
		}

		protected int GetAssertionCount()
		{
			return FAssertions.Count;
		}

		public TElSAMLEvidenceElement() : base()
		{
			FAssertions = new System.Collections.ArrayList();
		}

		public override void Destroy()
		{
			Cleanup();
			object tempObject = FAssertions;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FAssertions = (System.Collections.ArrayList)tempObject;
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		/// <summary>
		/// Accepts four child kinds in the assertion namespace, AssertionIDRef, AssertionURIRef,
		/// Assertion and EncryptedAssertion, each parsed by its own class; any other SAML element
		/// throws 725009, while non-element nodes and other namespaces are skipped.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElSAMLAssertionType Assertion = null;
			if (Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			if (Element.LocalName != "Evidence")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			Clear();
			FXMLElement = Element;
			TElXMLDOMNode Nd = Element.FirstChild;
			while (Nd != null)
			{
				if (Nd is TElXMLDOMElement && Nd.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion")
				{
					if (Nd.LocalName == "AssertionIDRef")
					{
						Assertion = new TElSAMLAssertionIDRefElement();
					}
					else if (Nd.LocalName == "AssertionURIRef")
					{
						Assertion = new TElSAMLAssertionURIRefElement();
					}
					else if (Nd.LocalName == "Assertion")
					{
						Assertion = new TElSAMLAssertionElement();
					}
					else if (Nd.LocalName == "EncryptedAssertion")
					{
						Assertion = new TElSAMLEncryptedAssertionElement();
					}
					else
					{
						throw new EElSAMLError(725009, "Invalid XML element.");
					}
					Assertion.LoadFromXML(Nd as TElXMLDOMElement);
					FAssertions.Add(Assertion);
				}
				Nd = Nd.NextSibling;
			}
		}

		/// <summary>
		/// Writes assertions in list order, so children keep the order in which they were loaded or
		/// added.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement El = null;
			TElXMLDOMElement Result = null;
			int i = 0;
			Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "Evidence");
			for (int stop = FAssertions.Count - 1; stop >= 0; stop--)
			{
				El = (FAssertions[i] as TElSAMLAssertionType).SaveToXML(Document, Formatter);
				Result.AppendChild(El);
				i++;
			}
			return Result;
		}

		/// <summary>
		/// An added assertion becomes owned by the list and is freed by Clear or Destroy; the
		/// return value is its index.
		/// </summary>
		public int AddAssertion(TElSAMLAssertionType Assertion)
		{
			return FAssertions.Add(Assertion);
		}

		public void RemoveAssertion(int Index)
		{
			if (Index >= 0 && Index < FAssertions.Count)
			{
				FAssertions.RemoveAt(Index);
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Assertions")]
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
	}

	public class TElSAMLAuthzDecisionStatementElement : TElSAMLStatementAbstractType
	{
		protected string FResource;

		/// <summary>
		/// Starts as sadnPermit, the first enum member, and Cleanup does not reset it, so after
		/// Clear it keeps the last value until set or loaded again.
		/// </summary>
		protected TSBSAMLDecision FDecision;

		protected System.Collections.ArrayList FActions;

		/// <summary>
		/// Optional: null when the loaded element had no Evidence child; whatever is stored here is
		/// freed by Cleanup.
		/// </summary>
		protected TElSAMLEvidenceElement FEvidence;

		/// <summary>
		/// Frees every Action, then the Evidence, and releases Resource; FEvidence ends null, so a
		/// later load only has Evidence if the new element carries one.
		/// </summary>
		private void Cleanup()
		{
			int i = 0;
			TElSAMLActionElement Action = null;

			for (int stop = FActions.Count - 1; stop >= 0; stop--)
			{
				Action = FActions[i] as TElSAMLActionElement;
				object tempObject = Action;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Action = (TElSAMLActionElement)tempObject;
				i++;
			}
			FActions.Clear();
			object tempObject2 = FEvidence;
			SBUtils.__Global.FreeAndNil(ref tempObject2);
			FEvidence = (TElSAMLEvidenceElement)tempObject2;
			SBUtils.__Global.ReleaseString(ref FResource);
		}

		/// <summary>
		/// Matches case-sensitively against the three schema values, so "permit" or an empty string
		/// throws 725009.
		/// </summary>
		protected TSBSAMLDecision StrToDecision(string S)
		{
			TSBSAMLDecision result;
			if (S == "Permit")
			{
				result = TSBSAMLDecision.sadnPermit;
			}
			else if (S == "Deny")
			{
				result = TSBSAMLDecision.sadnDeny;
			}
			else if (S == "Indeterminate")
			{
				result = TSBSAMLDecision.sadnIndeterminate;
			}
			else 
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			return result;
		}

		/// <summary>
		/// Reverse of StrToDecision; a value outside the three members leaves the result null.
		/// </summary>
		protected string DecisionToStr(TSBSAMLDecision D)
		{
			String result = default(string);
			if (D == TSBSAMLDecision.sadnPermit)
			{
				result = "Permit";
			}
			else if (D == TSBSAMLDecision.sadnDeny)
			{
				result = "Deny";
			}
			else if (D == TSBSAMLDecision.sadnIndeterminate)
			{
				result = "Indeterminate";
			}
			return result;
		}

		protected TElSAMLActionElement GetAction(int Index)
		{
			if (Index >= 0 && Index < FActions.Count)
			{
				return FActions[Index] as TElSAMLActionElement;
			}
			else
			{
				return null;
			}
		}

		protected int GetActionCount()
		{
			return FActions.Count;
		}

		public TElSAMLAuthzDecisionStatementElement() : base()
		{
			FActions = new System.Collections.ArrayList();
		}

		public override void Destroy()
		{
			Cleanup();
			object tempObject = FActions;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FActions = (System.Collections.ArrayList)tempObject;
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		/// <summary>
		/// Resource and Decision are required and checked in that order, so an element missing both
		/// reports the missing Resource.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if (Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			if (Element.LocalName != "AuthzDecisionStatement")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			Clear();
			FXMLElement = Element;
			TElXMLDOMElement El = null;
			TElXMLDOMNode Nd = Element.Attributes.GetNamedItem("Resource");
			if (Nd != null)
			{
				FResource = (Nd as TElXMLDOMAttr).Value;
			}
			else
			{
				throw new EElSAMLError("Missing required attribute");
			}
			Nd = Element.Attributes.GetNamedItem("Decision");
			if (Nd != null)
			{
				FDecision = StrToDecision((Nd as TElXMLDOMAttr).Value);
			}
			else
			{
				throw new EElSAMLError("Missing required attribute");
			}
			// Evidence is optional; when found it is loaded before the Actions.
			El = __Global.FindChildElement(Element, "Evidence", "urn:oasis:names:tc:SAML:2.0:assertion");
			if (El != null)
			{
				FEvidence = new TElSAMLEvidenceElement();
				FEvidence.LoadFromXML(El);
			}
			// Binding the prefix saml to the assertion namespace lets the relative path
			// saml:Action select only direct Action children in that namespace, in document order.
			TElXMLNamespaceMap NSM = new TElXMLNamespaceMap(); 
			TElXMLNodeSet Nodes = null;
			try
			{
				NSM.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
				Nodes = Element.SelectNodes("saml:Action", NSM);
				if (Nodes != null)
				{
					TElSAMLActionElement Action = null;
					int i = 0;
					// i runs from 0 to Nodes.Count - 1; each node goes to a new Action, whose own
					// LoadFromXML requires the Namespace attribute.
					for (int stop = Nodes.Count - 1; i <= stop; i++)
					{
						Action = new TElSAMLActionElement();
						Action.LoadFromXML(Nodes.get_NodeDefault(i) as TElXMLDOMElement);
						FActions.Add(Action);
					}
				}
			}
			finally
			{
				// The node set and namespace map are freed even when an Action fails to load,
				// while Actions parsed before the failure stay in FActions.
				object tempObject = Nodes;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Nodes = (TElXMLNodeSet)tempObject;
				object tempObject2 = NSM;
				SBUtils.__Global.FreeAndNil(ref tempObject2);
				NSM = (TElXMLNamespaceMap)tempObject2;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement El = null;
			TElXMLDOMElement Result = null;
			int i = 0;
			Result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AuthzDecisionStatement");
			Result.SetAttribute("Resource", FResource);
			// The enum is turned back into Permit, Deny or Indeterminate through DecisionToStr.
			Result.SetAttribute("Decision", DecisionToStr(FDecision));
			for (int stop = FActions.Count - 1; i <= stop; i++)
			{
				El = (FActions[i] as TElSAMLActionElement).SaveToXML(Document, Formatter);
				Result.AppendChild(El);
			}
			// Evidence is written after the Actions, as the schema's sequence has them.
			if (FEvidence != null)
			{
				El = FEvidence.SaveToXML(Document, Formatter);
				Result.AppendChild(El);
			}
			return Result;
		}

		/// <summary>
		/// Adds an empty Action owned by the list and returns its index; on an empty statement the
		/// first call returns 0, and Actions[0] then gives that Action for setting its _Namespace.
		/// </summary>
		public int AddAction()
		{
			return FActions.Add(new TElSAMLActionElement());
		}

		public void RemoveAction(int Index)
		{
			if (Index >= 0 && Index < FActions.Count)
			{
				FActions.RemoveAt(Index);
			}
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

		public TSBSAMLDecision Decision
		{
			get
			{
				return FDecision;
			}
			set
			{
				FDecision = value;
			}
		}

		/// <summary>
		/// The statement treats an assigned Evidence as its own: Cleanup frees whatever this field
		/// holds on Clear or Destroy.
		/// </summary>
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

		/// <summary>
		/// An out-of-range index gives null, as GetAction does.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Actions")]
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
	}
}
