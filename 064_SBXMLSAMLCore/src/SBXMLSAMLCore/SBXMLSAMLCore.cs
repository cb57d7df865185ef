/*
 * Models parts of a SAML 2.0 assertion (conditions, advice, subject confirmation and its data) as
 * objects that load themselves from a DOM element and write themselves back. The loaders follow
 * the same pattern: LoadFromXML checks the element's local name, calls Clear (whose Cleanup frees
 * owned children), then rebuilds fields and child lists from attributes and child elements.
 * SaveToXML builds a fresh element in the SAML assertion namespace and appends each child's own
 * SaveToXML output. Child objects held in the lists and fields belong to the parent and are freed
 * by Cleanup on Clear or Destroy. Bad input is reported through EElSAMLError, and an abstract
 * security handler declares a protect/unprotect pair for derived classes.
 */
namespace SBXMLSAMLCore
{
	using SBRDN;
	using SBPKCS12;
	using SBUtils;
	using System;
	using System.Collections;
	using System.Security;
	using System.Security.Cryptography;
	using SBHashFunction;
	using SBSHA;
	using SBHMAC;
	using SBASN1;
	using SBASN1Tree;
	using SBConstants;
	using SBStrUtils;
	using SBX509Ext;
	using SBPEM;
	using SBSHA2;
	using SBCustomCertStorage;
	using SBX509;
	using SBAlgorithmIdentifier;
	using SBRSA;
	using SBPKCS8;
	using SBRandom;
	using SBXMLDefs;
	using SBXMLCore;
	using SBXMLUtils;
	using SBWinCertStorage;
	using SBXMLEnc;
	using SBRC2;
	using SBCryptoProv;
	using SBDES;
	using SBAES;
	using SBTwofish;
	using SBCAdES;
	using SBTypes;
	using SBSSHCommon;
	using SBRC4;
	using SBOCSPCommon;
	using SBSymmetricCrypto;
	using SBSessionPool;
	using SBStringList;
	using SBTSPCommon;

/// <summary>
/// A Conditions element.
/// </summary>
public class TElSAMLConditionsElement : TElSAMLElement
{
	/// <summary>
	/// Owned list of condition objects in document order; Cleanup frees every entry, so anything
	/// added through AddCondition or LoadFromXML belongs to this element from then on.
	/// </summary>
	protected ArrayList FConditions;
	/// <summary>
	/// LoadFromXML assigns each date only when its attribute is present; SaveToXML writes each only
	/// when it differs from EmptyDateTime(), which acts as the unset marker.
	/// </summary>
	protected DateTime FNotBefore;
	protected DateTime FNotOnOrAfter;
	/// <summary>
	/// Frees every condition object, then empties the list but keeps the list itself for reuse by
	/// Clear; Destroy frees the list afterwards.
	/// </summary>
	private void Cleanup()
	{
		TElSAMLConditionAbstractType Cond;
		object Obj;
			int I;
		int stop1 = FConditions.Count - 1;
		I = 0;
		if (I <= stop1)
			do
			{
		Cond = FConditions[I] as TElSAMLConditionAbstractType;
		Obj = Cond;
		// FreeAndNil takes an object reference, so the entry goes through Obj and is cast back;
		// the list slot keeps its old reference until the Clear below.
		SBUtils.__Global.FreeAndNil( ref Obj );
		Cond = (TElSAMLConditionAbstractType)Obj;
		
		I++;
			} while(!(I == stop1 + 1));
		FConditions.Clear();
	}

	/// <summary>
	/// Returns the OneTimeUse condition only when it is the sole entry; with conditions
	/// [AudienceRestriction, OneTimeUse] the count is 2 and the result is null, so mixed lists must
	/// be searched through the indexer.
	/// </summary>
	protected TElSAMLOneTimeUseElement GetOneTimeUse()
	{
		TElSAMLOneTimeUseElement result = default(TElSAMLOneTimeUseElement);
		if ((FConditions.Count == 1) && (FConditions[0] is TElSAMLOneTimeUseElement))
			result = FConditions[0] as TElSAMLOneTimeUseElement;
		else
			result = null;
		return result;
	}

	/// <summary>
	/// Same single-entry rule as GetOneTimeUse: a ProxyRestriction is returned only when it is the
	/// list's one condition.
	/// </summary>
	protected TElSAMLProxyRestrictionElement GetProxyRestriction()
	{
		TElSAMLProxyRestrictionElement result = default(TElSAMLProxyRestrictionElement);
		if ((FConditions.Count == 1) && (FConditions[0] is TElSAMLProxyRestrictionElement))
			result = FConditions[0] as TElSAMLProxyRestrictionElement;
		else
			result = null;
		return result;
	}

	/// <summary>
	/// Out-of-range indexes, negatives included, give null rather than an exception.
	/// </summary>
	protected TElSAMLConditionAbstractType GetCondition(int Index)
	{
		TElSAMLConditionAbstractType result = default(TElSAMLConditionAbstractType);
		if ((Index >= 0) && (Index < FConditions.Count))
			result = FConditions[Index] as TElSAMLConditionAbstractType;
		else
			result = null;
		return result;
	}

	protected int GetConditionCount()
	{
		int result = 0;
		result = FConditions.Count;
		return result;
	}

	public TElSAMLConditionsElement()
	{
		FConditions = new ArrayList();
	}

	/// <summary>
	/// Frees the condition objects through Cleanup before freeing the list, so the list is never
	/// freed while it still references live conditions.
	/// </summary>
	public override void Destroy()
	{
		Cleanup();
		object Obj = FConditions;
		SBUtils.__Global.FreeAndNil( ref Obj );
		FConditions = (ArrayList)Obj;
	}

	/// <summary>
	/// Cleanup runs before base.Clear so the owned conditions are freed while the list still
	/// references them.
	/// </summary>
	public override void Clear()
	{
		Cleanup();
		base.Clear();
	}

	public override void LoadFromXML(TElXMLDOMElement Element)
	{
		TElSAMLConditionAbstractType cond;
		TElXMLDOMNode p;
		if (Element == null)
			throw new EElSAMLError(725003, "No XML element available.");
		
		// Only the local name is checked here, so a Conditions element in any namespace passes;
		// its children, by contrast, must be in the SAML assertion namespace.
		if (Element.LocalName != "Conditions")
			throw new EElSAMLError(725009, "Invalid XML element.");
		
		// Clear frees conditions from any earlier load, so a second LoadFromXML starts from an
		// empty list.
		Clear();
		FXMLElement = Element;
		p = Element.Attributes.GetNamedItem("NotBefore");
		if (p != null)
			FNotBefore = SBXMLUtils.__Global.XMLStringToDateTime((p as TElXMLDOMAttr).Value);
		
		p = Element.Attributes.GetNamedItem("NotOnOrAfter");
		if (p != null)
			FNotOnOrAfter = SBXMLUtils.__Global.XMLStringToDateTime((p as TElXMLDOMAttr).Value);
		
		// Walks direct children only: text, comments and other non-element nodes are skipped,
		// while any element that is not one of the three known condition names in the assertion
		// namespace aborts the load with 725009; conditions built before that child stay in the
		// list.
		p = Element.FirstChild;
		while (p != null)
		{
			if (p is TElXMLDOMElement)
			{
				if ((p.LocalName == "AudienceRestriction") && (p.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion"))
					cond = new TElSAMLAudienceRestrictionElement();
				else
					if ((p.LocalName == "OneTimeUse") && (p.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion"))
						cond = new TElSAMLOneTimeUseElement();
					else
						if ((p.LocalName == "ProxyRestriction") && (p.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion"))
							cond = new TElSAMLProxyRestrictionElement();
						else
							throw new EElSAMLError(725009, "Invalid XML element.");
				
				// A condition is added only after its own LoadFromXML returns, so a child that
				// throws never reaches the list.
				cond.LoadFromXML(p as TElXMLDOMElement);
				FConditions.Add(cond);
			}
			
			p = p.NextSibling;
		}
	}

	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	{
		TElXMLDOMElement result = default(TElXMLDOMElement);
		TElXMLDOMElement Child;
		TElXMLDOMElement Element;
		int I;
		// A new element is built on each call rather than reusing FXMLElement, so what the
		// properties and list hold now is what gets written.
		Element = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "Conditions");
		if (FNotBefore != SBUtils.__Global.EmptyDateTime())
			Element.SetAttribute("NotBefore", __Global.DateTimeToString(FNotBefore));
		
		if (FNotOnOrAfter != SBUtils.__Global.EmptyDateTime())
			Element.SetAttribute("NotOnOrAfter", __Global.DateTimeToString(FNotOnOrAfter));
		
		// Children are written in list order, which is the loaded document order followed by any
		// AddCondition additions.
		int stop1 = FConditions.Count - 1;
		I = 0;
		if (I <= stop1)
			do
			{
				Child = (FConditions[I] as TElSAMLConditionAbstractType).SaveToXML(Document, Formatter);
				Element.AppendChild(Child);
				I++;
			} while(!(I == stop1 + 1));
		result = Element;
		return result;
	}

	/// <summary>
	/// Returns the new entry's index from ArrayList.Add; Cleanup frees every entry on Clear or
	/// Destroy, so the list takes ownership.
	/// </summary>
	public int AddCondition(TElSAMLConditionAbstractType Cond)
	{
		int result = 0;
		result = FConditions.Add(Cond);
		return result;
	}

	/// <summary>
	/// Removes the entry without freeing it, so the caller keeps the object; an out-of-range index
	/// is ignored.
	/// </summary>
	public void RemoveCondition(int Index)
	{
		if ((Index >= 0) && (Index < FConditions.Count))
			FConditions.RemoveAt(Index);
	}

	public TElSAMLOneTimeUseElement OneTimeUse
	{
		get
		{
			return GetOneTimeUse();
		}
	}
	public TElSAMLProxyRestrictionElement ProxyRestriction
	{
		get
		{
			return GetProxyRestriction();
		}
	}
	public DateTime NotBefore
	{
		get
		{
			return FNotBefore;
		}
		set
		{
			FNotBefore = value;
		}
	}
	public DateTime NotOnOrAfter
	{
		get
		{
			return FNotOnOrAfter;
		}
		set
		{
			FNotOnOrAfter = value;
		}
	}
	/// <summary>
	/// IndexerName makes the indexer appear as a property named Conditions to languages that use
	/// named indexed properties.
	/// </summary>
	[System.Runtime.CompilerServices.IndexerName("Conditions")]
	public TElSAMLConditionAbstractType this[int Index]
	{
		get
		{
			return GetCondition(Index);
		}
	}
	
	public int ConditionCount
	{
		get
		{
			return GetConditionCount();
		}
	}
}

public class TElSAMLAdviceElement : TElSAMLElement
{
	/// <summary>
	/// Owned list of assertion-type children (ID refs, URI refs, plain and encrypted assertions),
	/// filled by LoadFromXML and AddAssertion and freed by Cleanup.
	/// </summary>
	protected ArrayList FAssertions;
	/// <summary>
	/// Exposed through Others for callers to fill; LoadFromXML here does not add to it and
	/// SaveToXML does not read it, but Cleanup frees each entry, so objects put here become owned
	/// by this element.
	/// </summary>
	protected ArrayList FOthers;
	/// <summary>
	/// Frees the assertions, then the entries of FOthers, then empties both lists; both loops use
	/// the guarded do-while, so empty lists are skipped.
	/// </summary>
	private void Cleanup()
	{
		TElSAMLAssertionType I;
		object O;
		object Obj;
			int J;
		int stop1 = FAssertions.Count - 1;
		J = 0;
		if (J <= stop1)
			do
			{
		I = FAssertions[J] as TElSAMLAssertionType;
		Obj = I;
		SBUtils.__Global.FreeAndNil( ref Obj );
		I = (TElSAMLAssertionType)Obj;
		
		J++;
			} while(!(J == stop1 + 1));
		int stop2 = FOthers.Count - 1;
		J = 0;
		if (J <= stop2)
			do
			{
		O = FOthers[J];
		SBUtils.__Global.FreeAndNil( ref O );
		
		J++;
			} while(!(J == stop2 + 1));
		FAssertions.Clear();
		FOthers.Clear();
	}

	protected TElSAMLAssertionType GetAssertion(int Index)
	{
		TElSAMLAssertionType result = default(TElSAMLAssertionType);
		if ((Index >= 0) && (Index < FAssertions.Count))
			result = FAssertions[Index] as TElSAMLAssertionType;
		else
			result = null;
		return result;
	}

	protected int GetAssertionCount()
	{
		int result = 0;
		result = FAssertions.Count;
		return result;
	}

	public TElSAMLAdviceElement()
	{
		FAssertions = new ArrayList();
		FOthers = new ArrayList();
	}

	/// <summary>
	/// Frees the contents through Cleanup before freeing each list, and only then calls
	/// base.Destroy.
	/// </summary>
	public override void Destroy()
	{
		Cleanup();
		object Obj = FAssertions;
		SBUtils.__Global.FreeAndNil( ref Obj );
		FAssertions = (ArrayList)Obj;
		Obj = FOthers;
		SBUtils.__Global.FreeAndNil( ref Obj );
		FOthers = (ArrayList)Obj;
		base.Destroy();
	}

	public override void Clear()
	{
		Cleanup();
		base.Clear();
	}

	public override void LoadFromXML(TElXMLDOMElement Element)
	{
		TElSAMLAssertionType assertion;
		TElXMLDOMNode p;
		if (Element == null)
			throw new EElSAMLError(725003, "No XML element available.");
		
		if (Element.LocalName != "Advice")
			throw new EElSAMLError(725009, "Invalid XML element.");
		
		Clear();
		FXMLElement = Element;
		p = Element.FirstChild;
		while (p != null)
		{
			// Child elements outside the SAML assertion namespace are skipped without error;
			// elements inside it must carry one of the four assertion names or the load fails with
			// 725009.
			if ((p is TElXMLDOMElement) && (p.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion"))
			{
				// The local name picks the concrete TElSAMLAssertionType subclass, and that
				// subclass parses the child itself.
				if (p.LocalName == "AssertionIDRef")
					assertion = new TElSAMLAssertionIDRefElement();
				else
					if (p.LocalName == "AssertionURIRef")
						assertion = new TElSAMLAssertionURIRefElement();
					else
						if (p.LocalName == "Assertion")
							assertion = new TElSAMLAssertionElement();
						else
							if (p.LocalName == "EncryptedAssertion")
								assertion = new TElSAMLEncryptedAssertionElement();
							else
								throw new EElSAMLError(725009, "Invalid XML element.");
				
				assertion.LoadFromXML(p as TElXMLDOMElement);
				FAssertions.Add(assertion);
			}
			
			p = p.NextSibling;
		}
	}

	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	{
		TElXMLDOMElement result = default(TElXMLDOMElement);
		TElXMLDOMElement Child;
		TElXMLDOMElement Element;
		int I;
		Element = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "Advice");
		int stop1 = FAssertions.Count - 1;
		I = 0;
		if (I <= stop1)
			do
			{
				Child = (FAssertions[I] as TElSAMLAssertionType).SaveToXML(Document, Formatter);
				Element.AppendChild(Child);
				I++;
			} while(!(I == stop1 + 1));
		result = Element;
		return result;
	}

	public int AddAssertion(TElSAMLAssertionType Assertion)
	{
		int result = 0;
		result = FAssertions.Add(Assertion);
		return result;
	}

	/// <summary>
	/// Removes without freeing, so the object stays with the caller; out-of-range indexes are
	/// ignored.
	/// </summary>
	public void RemoveAssertion(int Index)
	{
		if ((Index >= 0) && (Index < FAssertions.Count))
			FAssertions.RemoveAt(Index);
	}

	public ArrayList Others
	{
		get
		{
			return FOthers;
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

public class TElSAMLSubjectConfirmationDataElement : TElSAMLElement
{
	/// <summary>
	/// Value of the xsi:type attribute; the exact string saml:KeyInfoConfirmationDataType switches
	/// LoadFromXML to keeping only ds:KeyInfo children.
	/// </summary>
	protected string FType;
	/// <summary>
	/// Child elements kept as TElSAMLElement wrappers around the DOM nodes rather than parsed into
	/// typed objects.
	/// </summary>
	protected ArrayList FArbitraryElements;
	/// <summary>
	/// Namespaced attributes whose namespace is not the SAML assertion one, written back by
	/// SaveToXML through SetAttributeNode.
	/// </summary>
	protected ArrayList FArbitraryAttributes;
	protected DateTime FNotBefore;
	protected DateTime FNotOnOrAfter;
	protected string FRecipient;
	protected string FInResponseTo;
	protected string FAddress;
	/// <summary>
	/// Frees both lists' contents through FreeList and releases the four string fields.
	/// </summary>
	private void Cleanup()
	{
		__Global.FreeList(FArbitraryElements);
		__Global.FreeList(FArbitraryAttributes);
		SBUtils.__Global.ReleaseString( ref FType );
		SBUtils.__Global.ReleaseString( ref FRecipient );
		SBUtils.__Global.ReleaseString( ref FInResponseTo );
		SBUtils.__Global.ReleaseString( ref FAddress );
	}

	protected TElXMLCustomElement GetArbitraryElement(int Index)
	{
		TElXMLCustomElement result = default(TElXMLCustomElement);
		if ((Index >= 0) && (Index < FArbitraryElements.Count))
			result = FArbitraryElements[Index] as TElXMLCustomElement;
		else
			result = null;
		return result;
	}

	protected TElXMLDOMAttr GetArbitraryAttribute(int Index)
	{
		TElXMLDOMAttr result = default(TElXMLDOMAttr);
		if ((Index >= 0) && (Index < FArbitraryAttributes.Count))
			result = FArbitraryAttributes[Index] as TElXMLDOMAttr;
		else
			result = null;
		return result;
	}

	protected int GetArbitraryElementCount()
	{
		int result = 0;
		result = FArbitraryElements.Count;
		return result;
	}

	protected int GetArbitraryAttributeCount()
	{
		int result = 0;
		result = FArbitraryAttributes.Count;
		return result;
	}

	/// <summary>
	/// Strings start as EmptyString because SaveToXML compares against EmptyString to decide which
	/// attributes to omit.
	/// </summary>
	public TElSAMLSubjectConfirmationDataElement()
	{
		FArbitraryElements = new ArrayList();
		FArbitraryAttributes = new ArrayList();
		FType = SBStrUtils.__Global.EmptyString;
		FRecipient = SBStrUtils.__Global.EmptyString;
		FInResponseTo = SBStrUtils.__Global.EmptyString;
		FAddress = SBStrUtils.__Global.EmptyString;
	}

	public override void Destroy()
	{
		Cleanup();
		object Obj = FArbitraryElements;
		SBUtils.__Global.FreeAndNil( ref Obj );
		FArbitraryElements = (ArrayList)Obj;
		Obj = FArbitraryAttributes;
		SBUtils.__Global.FreeAndNil( ref Obj );
		FArbitraryAttributes = (ArrayList)Obj;
		base.Destroy();
	}

	public override void Clear()
	{
		Cleanup();
		base.Clear();
	}

	public override void LoadFromXML(TElXMLDOMElement Element)
	{
		TElXMLCustomElement ce;
		TElXMLDOMNode p;
		bool saml = false;
		if (Element == null)
			throw new EElSAMLError(725003, "No XML element available.");
		
		if (Element.LocalName != "SubjectConfirmationData")
			throw new EElSAMLError(725009, "Invalid XML element.");
		
		Clear();
		FXMLElement = Element;
		// xsi:type is looked up by namespace and local name, while the SAML attributes below are
		// looked up by plain name because they carry no namespace.
		p = Element.Attributes.GetNamedItemNS("http://www.w3.org/2001/XMLSchema-instance", "type");
		if (p != null)
			FType = (p as TElXMLDOMAttr).Value;
		
		p = Element.Attributes.GetNamedItem("NotBefore");
		if (p != null)
			FNotBefore = SBXMLUtils.__Global.XMLStringToDateTime((p as TElXMLDOMAttr).Value);
		
		p = Element.Attributes.GetNamedItem("NotOnOrAfter");
		if (p != null)
			FNotOnOrAfter = SBXMLUtils.__Global.XMLStringToDateTime((p as TElXMLDOMAttr).Value);
		
		p = Element.Attributes.GetNamedItem("Recipient");
		if (p != null)
			FRecipient = (p as TElXMLDOMAttr).Value;
		
		p = Element.Attributes.GetNamedItem("InResponseTo");
		if (p != null)
			FInResponseTo = (p as TElXMLDOMAttr).Value;
		
		p = Element.Attributes.GetNamedItem("Address");
		if (p != null)
			FAddress = (p as TElXMLDOMAttr).Value;
		
			int I;
		// Second pass over every attribute: one with a non-empty namespace other than the SAML
		// assertion namespace is cloned into FArbitraryAttributes; xsi:type has a namespace, so it
		// is kept here as well as in FType.
		int stop1 = Element.Attributes.Count - 1;
		I = 0;
		if (I <= stop1)
			do
			{
		// A null NamespaceURI counts as length 0, so unqualified attributes such as Recipient are
		// never copied into the list.
		if (((Element.Attributes[I].NamespaceURI != null) ? Element.Attributes[I].NamespaceURI.Length : 0) > 0)
		{
			if (Element.Attributes[I].NamespaceURI != "urn:oasis:names:tc:SAML:2.0:assertion")
			{
				p = Element.Attributes[I].CloneNode(true);
				FArbitraryAttributes.Add(p);
			}
		}
		
		I++;
			} while(!(I == stop1 + 1));
		// With the type matched, only KeyInfo in the XML-DSig namespace is kept; otherwise every
		// child element is kept. Example: type saml:KeyInfoConfirmationDataType with children
		// [KeyInfo, Foo] keeps only KeyInfo, and any other type keeps both.
		saml = SBStrUtils.__Global.StringEquals(FType, "saml:KeyInfoConfirmationDataType");
		p = Element.FirstChild;
		while (p != null)
		{
			if (p is TElXMLDOMElement)
			{
				if ((saml && (p.LocalName == "KeyInfo") && (p.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#")) || !saml)
				{
					// The wrapper only holds the DOM element through XMLElement; the child gets no
					// SAML parsing here.
					ce = new TElSAMLElement();
					ce.XMLElement = p as TElXMLDOMElement;
					FArbitraryElements.Add(ce);
				}
			}
			
			p = p.NextSibling;
		}
	}

	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	{
		TElXMLDOMElement result = default(TElXMLDOMElement);
		TElXMLDOMElement Child;
		TElXMLDOMElement Element;
		int I;
		Element = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "SubjectConfirmationData");
		// Each optional attribute is written only when it differs from its empty marker, so unset
		// values produce no attribute.
		if (FType != SBStrUtils.__Global.EmptyString)
			Element.SetAttributeNS("http://www.w3.org/2001/XMLSchema-instance", "type", FType);
		
		if (FNotBefore != SBUtils.__Global.EmptyDateTime())
			Element.SetAttribute("NotBefore", __Global.DateTimeToString(FNotBefore));
		
		if (FNotOnOrAfter != SBUtils.__Global.EmptyDateTime())
			Element.SetAttribute("NotOnOrAfter", __Global.DateTimeToString(FNotOnOrAfter));
		
		if (FRecipient != SBStrUtils.__Global.EmptyString)
			Element.SetAttribute("Recipient", FRecipient);
		
		if (FInResponseTo != SBStrUtils.__Global.EmptyString)
			Element.SetAttribute("InResponseTo", FInResponseTo);
		
		if (FAddress != SBStrUtils.__Global.EmptyString)
			Element.SetAttribute("Address", FAddress);
		
		// Arbitrary attributes are set after the named ones, so a stored xsi:type clone is applied
		// after the one written from FType.
		int stop1 = FArbitraryAttributes.Count - 1;
		I = 0;
		if (I <= stop1)
			do
			{
		Element.SetAttributeNode(FArbitraryAttributes[I] as TElXMLDOMAttr);
		I++;
			} while(!(I == stop1 + 1));
		int stop2 = FArbitraryElements.Count - 1;
		I = 0;
		if (I <= stop2)
			do
			{
				Child = (FArbitraryElements[I] as TElXMLCustomElement).SaveToXML(Document, Formatter);
				Element.AppendChild(Child);
				I++;
			} while(!(I == stop2 + 1));
		result = Element;
		return result;
	}

	public int AddArbitraryElement(TElXMLCustomElement Elem)
	{
		int result = 0;
		result = FArbitraryElements.Add(Elem);
		return result;
	}

	public int AddArbitraryAttribute(TElXMLDOMAttr Attr)
	{
		int result = 0;
		result = FArbitraryAttributes.Add(Attr);
		return result;
	}

	public void RemoveArbitraryElement(int Index)
	{
		if ((Index >= 0) && (Index < FArbitraryElements.Count))
			FArbitraryElements.RemoveAt(Index);
	}

	public void RemoveArbitraryAttribute(int Index)
	{
		if ((Index >= 0) && (Index < FArbitraryAttributes.Count))
			FArbitraryAttributes.RemoveAt(Index);
	}

	public string AType
	{
		get
		{
			return FType;
		}
		set
		{
			FType = value;
		}
	}
	public DateTime NotBefore
	{
		get
		{
			return FNotBefore;
		}
		set
		{
			FNotBefore = value;
		}
	}
	public DateTime NotOnOrAfter
	{
		get
		{
			return FNotOnOrAfter;
		}
		set
		{
			FNotOnOrAfter = value;
		}
	}
	public string Recipient
	{
		get
		{
			return FRecipient;
		}
		set
		{
			FRecipient = value;
		}
	}
	public string InResponseTo
	{
		get
		{
			return FInResponseTo;
		}
		set
		{
			FInResponseTo = value;
		}
	}
	public string Address
	{
		get
		{
			return FAddress;
		}
		set
		{
			FAddress = value;
		}
	}
	[System.Runtime.CompilerServices.IndexerName("ArbitraryElements")]
	public TElXMLCustomElement this[int Index]
	{
		get
		{
			return GetArbitraryElement(Index);
		}
	}
	
	/// <summary>
	/// A class can have only one indexer per parameter list, and the int indexer already serves
	/// ArbitraryElements, so attributes are reached through this method.
	/// </summary>
	public TElXMLDOMAttr get_ArbitraryAttributes(int Index)
	{
		return GetArbitraryAttribute(Index);
	}
	
	public int ArbitraryElementCount
	{
		get
		{
			return GetArbitraryElementCount();
		}
	}
	
	public int ArbitraryAttributeCount
	{
		get
		{
			return GetArbitraryAttributeCount();
		}
	}
}

/// <summary>
/// Declares no members of its own, so loading, saving and clearing all come from TElSAMLElement.
/// </summary>
public class TElSAMLStatementAbstractType : TElSAMLElement
{
}

/// <summary>
/// A SubjectConfirmation element
/// </summary>
public class TElSAMLSubjectConfirmationElement : TElSAMLElement
{
	/// <summary>
	/// Holds whichever of BaseID, NameID or EncryptedID LoadFromXML found, or null when none was
	/// present; Cleanup frees it.
	/// </summary>
	protected TElSAMLID FID;
	protected TElSAMLSubjectConfirmationDataElement FSubjectConfirmationData;
	protected string FMethod;
	/// <summary>
	/// Frees the confirmation data and ID objects and releases Method; since whatever these fields
	/// hold is freed, an object assigned through ID or SubjectConfirmationData belongs to this
	/// element afterwards.
	/// </summary>
	private void Cleanup()
	{
		object Obj = FSubjectConfirmationData;
		SBUtils.__Global.FreeAndNil( ref Obj );
		FSubjectConfirmationData = (TElSAMLSubjectConfirmationDataElement)Obj;
		Obj = FID;
		SBUtils.__Global.FreeAndNil( ref Obj );
		FID = (TElSAMLID)Obj;
		SBUtils.__Global.ReleaseString( ref FMethod );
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
		TElXMLDOMElement e;
		TElXMLDOMNode p;
		if (Element == null)
			throw new EElSAMLError(725003, "No XML element available.");
		
		if (Element.LocalName != "SubjectConfirmation")
			throw new EElSAMLError(725009, "Invalid XML element.");
		
		Clear();
		FXMLElement = Element;
		// Method is the one required attribute: without it the load stops with a message-only
		// EElSAMLError, after Clear has already emptied the object.
		p = Element.Attributes.GetNamedItem("Method");
		if (p != null)
			FMethod = (p as TElXMLDOMAttr).Value;
		else
			throw new EElSAMLError("Missing required attribute");
		
		// Identifier lookups run in a fixed order (BaseID, then NameID, then EncryptedID), and
		// only the first kind found is loaded; later kinds are not searched once one matches.
		e = __Global.FindChildElement(Element, "BaseID", "urn:oasis:names:tc:SAML:2.0:assertion");
		if (e != null)
		{
			FID = new TElSAMLBaseIDElement();
			FID.LoadFromXML(e);
		}
		else
		{
			e = __Global.FindChildElement(Element, "NameID", "urn:oasis:names:tc:SAML:2.0:assertion");
			if (e != null)
			{
				FID = new TElSAMLNameIDElement();
				FID.LoadFromXML(e);
			}
			else
			{
				e = __Global.FindChildElement(Element, "EncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion");
				if (e != null)
				{
					FID = new TElSAMLEncryptedIDElement();
					FID.LoadFromXML(e);
				}
			}
		}
		
		// SubjectConfirmationData is optional and stays null when absent.
		e = __Global.FindChildElement(Element, "SubjectConfirmationData", "urn:oasis:names:tc:SAML:2.0:assertion");
		if (e != null)
		{
			FSubjectConfirmationData = new TElSAMLSubjectConfirmationDataElement();
			FSubjectConfirmationData.LoadFromXML(e);
		}
	}

	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	{
		TElXMLDOMElement result = default(TElXMLDOMElement);
		TElXMLDOMElement ce;
		TElXMLDOMElement e;
		e = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "SubjectConfirmation");
		// Method is written unconditionally, unlike the optional attributes elsewhere; the ID and
		// data children follow only when set, in that order.
		e.SetAttribute("Method", FMethod);
		if (FID != null)
		{
			ce = FID.SaveToXML(Document, Formatter);
			e.AppendChild(ce);
		}
		
		if (FSubjectConfirmationData != null)
		{
			ce = FSubjectConfirmationData.SaveToXML(Document, Formatter);
			e.AppendChild(ce);
		}
		
		result = e;
		return result;
	}

	/// <summary>
	/// The setter replaces the reference without freeing the previous object.
	/// </summary>
	public TElSAMLID ID
	{
		get
		{
			return FID;
		}
		set
		{
			FID = value;
		}
	}
	public TElSAMLSubjectConfirmationDataElement SubjectConfirmationData
	{
		get
		{
			return FSubjectConfirmationData;
		}
		set
		{
			FSubjectConfirmationData = value;
		}
	}
	public string _Method
	{
		get
		{
			return FMethod;
		}
		set
		{
			FMethod = value;
		}
	}
	public TElSAMLSubjectConfirmationElement()
	{
	}
}

/// <summary>
/// Each constructor passes its arguments unchanged to ESecureBlackboxError; the loaders here use
/// the code-plus-message form with 725003 for a null element and 725009 for a wrong element, and
/// the message-only form for a missing Method.
/// </summary>
public class EElSAMLError : SBUtils.ESecureBlackboxError
{
	public EElSAMLError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}
	public EElSAMLError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}
	public EElSAMLError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}
	public EElSAMLError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}
	public EElSAMLError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}
	public EElSAMLError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {}
	public EElSAMLError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}
	public EElSAMLError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}
	public EElSAMLError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
	public EElSAMLError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
	public EElSAMLError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
	public EElSAMLError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
	public EElSAMLError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {}
	public EElSAMLError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {}
	public EElSAMLError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}
	public EElSAMLError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException) {}
	public EElSAMLError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}
	public EElSAMLError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}
	public EElSAMLError(string AMessage) : base(AMessage) {}
}

/// <summary>
/// Derived handlers supply both directions: Protect returns an element for Node within Document,
/// and Unprotect returns a flag together with the element it places in Output.
/// </summary>
public abstract class TElSAMLSecurityHandler : SBUtils.TSBDisposableBase
{
	/// <summary>
	/// Set only by a caller past the licence checks (tests): the XML signer, verifier, encryptor
	/// and decryptor are called at their checked entries.
	/// </summary>
	internal bool FLicensed;

	public abstract TElXMLDOMElement Protect(TElXMLDOMDocument Document, TElXMLDOMElement Node);
	
	public abstract bool Unprotect(TElXMLDOMDocument Document, TElXMLDOMElement Input, out TElXMLDOMElement Output);
	
}
}
