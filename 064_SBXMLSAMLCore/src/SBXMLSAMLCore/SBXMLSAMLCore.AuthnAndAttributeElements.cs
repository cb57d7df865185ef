using System;
using SBUtils;
using System.Collections;
using SBStringList;
using SBXMLUtils;
using SBXMLCore;
using SBStrUtils;

namespace SBXMLSAMLCore
{
	/// <summary>
	///  A wrapper for the ProxyRestriction node.
	/// </summary>
	public class TElSAMLProxyRestrictionElement : TElSAMLConditionAbstractType
	{
		
		protected int FCount;
		
		protected ArrayList FAudienceList;

		private void Cleanup()
		{
			
			int i;
			int tmp1 = FAudienceList.Count - 1;
			i = 0;
			if (i <= tmp1)
			{
				// This runs only when the list holds at least one item; every audience is freed
				// before the list is emptied, so the list owns its entries.
				do
				{
					TElSAMLAudienceElement Audience;
					Audience = (TElSAMLAudienceElement)(FAudienceList[i]) as TElSAMLAudienceElement;
					object _tmp2 = Audience;
					SBUtils.__Global.FreeAndNil(ref _tmp2);
					Audience = (TElSAMLAudienceElement)_tmp2;
					i++;
				} while (i != tmp1 + 1);
			}
			FAudienceList.Clear();
			// -1 marks Count as absent, matching the constructor, so a reload without the
			// attribute does not keep an old value.
			FCount = -1;
		}

		protected TElSAMLAudienceElement GetAudience(int Index)
		{
			TElSAMLAudienceElement result;
			// An index out of range returns null and does not throw.
			if (Index >= 0 && Index < FAudienceList.Count)
			{
				result = (TElSAMLAudienceElement)(FAudienceList[Index]) as TElSAMLAudienceElement;
			}
			else
			{
				result = null;
			}
			return result;
		}

		protected int GetAudienceCount()
		{
			return this.FAudienceList.Count;
		}

		public TElSAMLProxyRestrictionElement() 
    	{
    		FAudienceList = new ArrayList();
    		
    		FCount = -1;
		}

		/// <summary> Destroy the object and release all used memory. </summary>
		public override void  Destroy()
		{
			// Cleanup frees the audiences first and then the list itself is freed; reversing these
			// would lose the references to the audiences.
			Cleanup();
			
			object _tmp1 = FAudienceList;
			SBUtils.__Global.FreeAndNil(ref _tmp1);
			FAudienceList = (ArrayList)_tmp1;
			
			base.Destroy();
		}

		/// <summary> Clears the data in the object. </summary>
		public override void  Clear()
		{
			Cleanup();
			
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if ((object)Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			
			if (((TElXMLDOMNode)(Element)).LocalName != "ProxyRestriction")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			
			// Clear runs before anything is read, so a failed load leaves the object reset and not
			// holding partly merged old data.
			this.Clear();
			FXMLElement = Element;
			
			TElXMLDOMNode Node;
			// load attributes
			Node = ((TElXMLDOMNode)(Element)).Attributes.GetNamedItem("Count");
			if ((object)Node != null)
			{
				// Count is parsed as an integer; a negative value is rejected because -1 is kept
				// internally to mean the attribute is absent.
				FCount = SBStrUtils.__Global.StrToInt(((TElXMLDOMAttr)(Node as TElXMLDOMAttr)).Value);
				if (FCount < 0)
				{
					throw new EElSAMLError(725009, "Invalid XML element.");
				}
			}
			for (Node = ((TElXMLDOMNode)(Element)).FirstChild; (object)Node != null; Node = ((TElXMLDOMNode)(Node)).NextSibling)
			{
				// Non-element children such as text and comments are skipped, while any element
				// child other than an assertion-namespace Audience aborts the whole load.
				if ((Node as TElXMLDOMElement) != null)
				{
					TElSAMLAudienceElement SAMLAudience;
					if (Node.LocalName == "Audience" && Node.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:assertion")
					{
						SAMLAudience = new TElSAMLAudienceElement();
					}
					else
					{
						throw new EElSAMLError(725009, "Invalid XML element.");
					}
					SAMLAudience.LoadFromXML((Node as TElXMLDOMElement));
					FAudienceList.Add(SAMLAudience);
				}
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Element = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "ProxyRestriction");
			// A Count of -1 (absent) is not written; a Count of 0 is written.
			if (FCount >= 0)
			{
				Element.SetAttribute("Count", SBStrUtils.__Global.IntToStr(FCount));
			}
			TElXMLDOMElement TempElement;
			int tmp1 = FAudienceList.Count - 1;
			for (int i = 0; i <= tmp1; i++)
			{
				TempElement = ((TElSAMLAudienceElement)(FAudienceList[i]) as TElSAMLAudienceElement).SaveToXML(Document, Formatter);
				((TElXMLDOMNode)(Element)).AppendChild(TempElement);
			}
			
			return Element;
		}

		/// <summary> Adds a new audience to the list of audiences. </summary>
		public int AddAudience()
		{
			// The new audience is empty and the method returns its index; reach it through the
			// AudienceList indexer to fill it in.
			int result = FAudienceList.Add(new TElSAMLAudienceElement());
			return result;
		}

		/// <summary> Deletes an audience with the specified index from the list of audiences. </summary>
		public void  RemoveAudience(int Index)
		{
			if (Index >= 0 && Index < FAudienceList.Count)
			{
				// The removed audience is taken off the list without being freed, unlike the
				// entries released in Cleanup.
				FAudienceList.RemoveAt(Index);
			}
		}

		/// <summary> The value of the Count attribute (0 or greater), or -1 if the attribute is not present.</summary>
		public int Count
		{
			get
			{
				return FCount;
			}
		}

		/// <summary> An array of TElSAMLAudienceElement objects meant to be processed by possibily more than one Audience.</summary>
		[System.Runtime.CompilerServices.IndexerName("AudienceList")]
		public TElSAMLAudienceElement this[int Index]
		{
			get
			{
				return GetAudience(Index);
			}
		}
		
		/// <summary> Total number of the TElSAMLAudienceElement objects meant to be processed by possibily more than one Audience. </summary>
		public int AudienceCount
		{
			get
			{
				return GetAudienceCount();
			}
		}
	}

	/// <summary>
	///  A wrapper for the SubjectLocality node.
	/// </summary>
	public class TElSAMLSubjectLocalityElement : TElSAMLElement
	{
		
		protected string FAddress;
		
		protected string FDNSName;

		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FAddress);
			SBUtils.__Global.ReleaseString(ref FDNSName);
		}

		/// <summary> Destroy the object and release all used memory. </summary>
		public override void  Destroy()
		{
			Cleanup();
			
			base.Destroy();
		}

		/// <summary> Clears the data in the object. </summary>
		public override void  Clear()
		{
			Cleanup();
			
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if ((object)Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			
			if (((TElXMLDOMNode)(Element)).LocalName != "SubjectLocality")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			
			// Clear runs before anything is read, so an attribute absent from this element does
			// not keep a value from an earlier load.
			this.Clear();
			FXMLElement = Element;
			
			TElXMLDOMNode Node;
			Node = ((TElXMLDOMNode)(Element)).Attributes.GetNamedItem("Address");
			if ((object)Node != null)
			{
				FAddress = ((TElXMLDOMAttr)(Node as TElXMLDOMAttr)).Value;
			}
			
			Node = ((TElXMLDOMNode)(Element)).Attributes.GetNamedItem("DNSName");
			if ((object)Node != null)
			{
				FDNSName = ((TElXMLDOMAttr)(Node as TElXMLDOMAttr)).Value;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Element = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "SubjectLocality");
			// Address and DNSName are optional and are written only when they are non-empty.
			if (FAddress != SBStrUtils.__Global.EmptyString)
			{
				Element.SetAttribute("Address", FAddress);
			}
			if (FDNSName != SBStrUtils.__Global.EmptyString)
			{
				Element.SetAttribute("DNSName", FDNSName);
			}
			
			return Element;
		}

		/// <summary> The IP address of the system from which the assertion subject was authenticated.  This can be expressed as either an IPv4 or IPv6 address.</summary>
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
		
		/// <summary> The DNS name of the system from which the assertion subject was authenticated.</summary>
		public string DNSName
		{
			get
			{
				return FDNSName;
			}
			set
			{
				FDNSName = value;
			}
		}

		public TElSAMLSubjectLocalityElement()
		{
		}
	}

	/// <summary>
	///  A wrapper for the AuthnContext node.
	/// </summary>
	public class TElSAMLAuthnContextElement : TElSAMLElement
	{
		
		protected TSBSAMLAuthnContextChoice FChoice;
		
		protected string FAuthnContextClassRef;
		
		protected TElSAMLElement FAuthnContextDecl;
		
		protected string FAuthnContextDeclRef;

		protected TElStringList FAuthenticatingAuthorities;

		private void Cleanup()
		{
			object _tmp1 = FAuthnContextDecl;
			SBUtils.__Global.FreeAndNil(ref _tmp1);
			FAuthnContextDecl = (TElSAMLElement)_tmp1;
			
			SBUtils.__Global.ReleaseString(ref FAuthnContextClassRef);
			SBUtils.__Global.ReleaseString(ref FAuthnContextDeclRef);
			// The authorities list is emptied but kept, since it is created once in the
			// constructor and freed only in Destroy.
			FAuthenticatingAuthorities.Clear();
		}
		
		public TElSAMLAuthnContextElement() 
    	{
    		FAuthenticatingAuthorities = new TElStringList();
    		
    		// A new context starts as sacV2 with empty references, so an unchanged instance saves
    		// no class reference.
    		FChoice = TSBSAMLAuthnContextChoice.sacV2;
			FAuthnContextClassRef = SBStrUtils.__Global.EmptyString;
			FAuthnContextDeclRef = SBStrUtils.__Global.EmptyString;
    	}

		/// <summary> Destroy the object and release all used memory. </summary>
		public override void  Destroy()
		{
			Cleanup();
			
			object _tmp2 = FAuthenticatingAuthorities;
			SBUtils.__Global.FreeAndNil(ref _tmp2);
			FAuthenticatingAuthorities = (TElStringList)_tmp2;
			
			base.Destroy();
		}

		/// <summary> Clears the data in the object. </summary>
		public override void  Clear()
		{
			Cleanup();
			
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if ((object)Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			
			if (((TElXMLDOMNode)(Element)).LocalName != "AuthnContext")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			
			this.Clear();
			FXMLElement = Element;
			
			TElXMLNamespaceMap NamespaceMap = new TElXMLNamespaceMap();
			TElXMLNodeSet Nodes = null;
			try
			{
				NamespaceMap.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
				// Only direct children in the assertion namespace that match the "saml" prefix
				// mapped just above are collected, in document order.
				Nodes = ((TElXMLDOMNode)(Element)).SelectNodes("saml:AuthenticatingAuthority", NamespaceMap);
				if ((object)Nodes != null)
				{
					int tmp3 = Nodes.Count - 1;
					for (int i = 0; i <= tmp3; i++)
					{
						FAuthenticatingAuthorities.Add(((TElXMLDOMElement)(Nodes.get_NodeDefault(i)) as TElXMLDOMElement).TextContent);
					}
				}
			}
			finally
			{
				object _tmp5 = Nodes;
				SBUtils.__Global.FreeAndNil(ref _tmp5);
				Nodes = (TElXMLNodeSet)_tmp5;
				_tmp5 = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref _tmp5);
				NamespaceMap = (TElXMLNamespaceMap)_tmp5;
			}
			
			TElXMLDOMElement Node;
			Node = ((TElXMLDOMElement)(__Global.FindChildElement(Element, "AuthnContextClassRef", "urn:oasis:names:tc:SAML:2.0:assertion")));
			if ((object)Node != null)
			{
				// Having a class reference selects sacV1; with no class reference the choice falls
				// back to sacV2, even when neither a declaration nor a declaration reference is
				// present.
				FChoice = TSBSAMLAuthnContextChoice.sacV1;
				FAuthnContextClassRef = Node.TextContent;
			}
			else
			{
				FChoice = TSBSAMLAuthnContextChoice.sacV2;
			}
			
			Node = ((TElXMLDOMElement)(__Global.FindChildElement(Element, "AuthnContextDecl", "urn:oasis:names:tc:SAML:2.0:assertion")));
			TElXMLDOMElement NodeRef;
			NodeRef = ((TElXMLDOMElement)(__Global.FindChildElement(Element, "AuthnContextDeclRef", "urn:oasis:names:tc:SAML:2.0:assertion")));
			// Declaration and declaration reference are read independently, so both can be set at
			// once; the save writes each one that is present, in the order class reference,
			// declaration, reference.
			if ((object)Node != null)
			{
				FAuthnContextDecl = new TElSAMLElement();
				// The declaration is not parsed; the wrapper only holds the source DOM element,
				// and the save clones that element into the target document.
				FAuthnContextDecl.XMLElement = Node;
			}
			
			if ((object)NodeRef != null)
			{
				FAuthnContextDeclRef = NodeRef.TextContent;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Element = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AuthnContext");			
			TElXMLDOMElement Node;
			// The class reference is written only for sacV1, so setting AuthnContextClassRef has
			// no effect on output while Choice is sacV2.
			if (FChoice == TSBSAMLAuthnContextChoice.sacV1)
			{
				Node = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AuthnContextClassRef");
				Node.TextContent = FAuthnContextClassRef;
				((TElXMLDOMNode)(Element)).AppendChild(Node);
			}
			if ((object)FAuthnContextDecl != null)
			{
				// Cloning into the new element's owner document lets a declaration loaded from one
				// document be written into another.
				Node = (FAuthnContextDecl.XMLElement.CloneNode(true, ((TElXMLDOMNode)(Element)).OwnerDocument) as TElXMLDOMElement);
				((TElXMLDOMNode)(Element)).AppendChild(Node);
			}
			if (FAuthnContextDeclRef != SBStrUtils.__Global.EmptyString)
			{
				Node = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AuthnContextDeclRef");
				Node.TextContent = FAuthnContextDeclRef;
				((TElXMLDOMNode)(Element)).AppendChild(Node);
			}
			int tmp4 = ((ArrayList)(FAuthenticatingAuthorities)).Count - 1;
			for (int i = 0; i <= tmp4; i++)
			{
				Node = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AuthenticatingAuthority");
				Node.TextContent = FAuthenticatingAuthorities.get_Strings(i);
				((TElXMLDOMNode)(Element)).AppendChild(Node);
			}
			
			return Element;
		}

		/// <summary> Authentication context class or declaration reference type to use for authentication. </summary>
		public TSBSAMLAuthnContextChoice Choice
		{
			get
			{
				return FChoice;
			}
			set
			{
				FChoice = value;
			}
		}
		
		/// <summary> A URI that specifies one of a set of predefined authentication contexts, SAML or non-SAML, defined outside this specification, or in the SAML Authentication Context name space. </summary>
		public string AuthnContextClassRef
		{
			get
			{
				return FAuthnContextClassRef;
			}
			set
			{
				FAuthnContextClassRef = value;
			}
		}
		
		/// <summary> Raw XML of an XML schema-based (e.g. WS-Security) authentication context declaration. </summary>
		public TElSAMLElement AuthnContextDecl
		{
			get
			{
				return FAuthnContextDecl;
			}
			set
			{
				FAuthnContextDecl = value;
			}
		}
		
		/// <summary> A URI reference that identifies an authentication context declaration. </summary>
		public string AuthnContextDeclRef
		{
			get
			{
				return FAuthnContextDeclRef;
			}
			set
			{
				FAuthnContextDeclRef = value;
			}
		}

		/// <summary> URIs providing detail about proxied authentication sources. </summary>
		public TElStringList AuthenticatingAuthorities
		{
			get
			{
				return FAuthenticatingAuthorities;
			}
		}
	}

	/// <summary>
	///  A wrapper for the AuthnStatement node.
	/// </summary>
	public class TElSAMLAuthnStatementElement : TElSAMLStatementAbstractType
	{
		
		protected DateTime FAuthnInstant;
		
		protected string FSessionIndex;
		
		protected DateTime FSessionNotOnOrAfter;
		
		protected TElSAMLSubjectLocalityElement FSubjectLocality;

		protected TElSAMLAuthnContextElement FAuthnContext;

		private void Cleanup()
		{
			object _tmp3 = FSubjectLocality;
			SBUtils.__Global.FreeAndNil(ref _tmp3);
			FSubjectLocality = (TElSAMLSubjectLocalityElement)_tmp3;
			
			object _tmp4 = FAuthnContext;
			SBUtils.__Global.FreeAndNil(ref _tmp4);
			FAuthnContext = (TElSAMLAuthnContextElement)_tmp4;
			
			SBUtils.__Global.ReleaseString(ref FSessionIndex);
			FSessionNotOnOrAfter = SBUtils.__Global.EmptyDateTime();
		}
		
		public TElSAMLAuthnStatementElement() 
    	{
    	}

		/// <summary> Destroy the object and release all used memory. </summary>
		public override void  Destroy()
		{
			Cleanup();
			
			base.Destroy();
		}

		/// <summary> Clears the data in the object. </summary>
		public override void  Clear()
		{
			Cleanup();
			
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if ((object)Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			
			if (((TElXMLDOMNode)(Element)).LocalName != "AuthnStatement")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			
			this.Clear();
			FXMLElement = Element;
			
			// load attributes
			TElXMLDOMNode Node;
			Node = ((TElXMLDOMNode)(Element)).Attributes.GetNamedItem("AuthnInstant");
			if ((object)Node != null)
			{
				// AuthnInstant is the only required attribute here; when it is missing the load
				// stops with an error, after Clear has already wiped the earlier state.
				FAuthnInstant = SBXMLUtils.__Global.XMLStringToDateTime(((TElXMLDOMAttr)(Node as TElXMLDOMAttr)).Value);
			}
			else
			{
				throw new EElSAMLError("Missing required attribute");
			}
			
			Node = ((TElXMLDOMNode)(Element)).Attributes.GetNamedItem("SessionIndex");
			if ((object)Node != null)
			{
				FSessionIndex = ((TElXMLDOMAttr)(Node as TElXMLDOMAttr)).Value;
			}
			
			Node = ((TElXMLDOMNode)(Element)).Attributes.GetNamedItem("SessionNotOnOrAfter");
			if ((object)Node != null)
			{
				// When SessionNotOnOrAfter is absent the field stays at its cleared value, which
				// the save compares against the empty date to decide whether to write the
				// attribute.
				FSessionNotOnOrAfter = SBXMLUtils.__Global.XMLStringToDateTime(((TElXMLDOMAttr)(Node as TElXMLDOMAttr)).Value);
			}

			TElXMLDOMElement TempElement;
			TempElement = ((TElXMLDOMElement)(__Global.FindChildElement(Element, "SubjectLocality", "urn:oasis:names:tc:SAML:2.0:assertion")));
			if ((object)TempElement != null)
			{
				FSubjectLocality = new TElSAMLSubjectLocalityElement();
				FSubjectLocality.LoadFromXML(TempElement);
			}
			
			TempElement = ((TElXMLDOMElement)(__Global.FindChildElement(Element, "AuthnContext", "urn:oasis:names:tc:SAML:2.0:assertion")));
			if ((object)TempElement != null)
			{
				FAuthnContext = new TElSAMLAuthnContextElement();
				FAuthnContext.LoadFromXML(TempElement);
			}
			else
			{
				// AuthnContext is required; without it the load fails after SubjectLocality may
				// already have been loaded.
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Element = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AuthnStatement");
			// AuthnInstant is always written, even if it was never set, because it is required on
			// load.
			Element.SetAttribute("AuthnInstant", __Global.DateTimeToString(FAuthnInstant));
			if (FSessionIndex != SBStrUtils.__Global.EmptyString)
			{
				Element.SetAttribute("SessionIndex", FSessionIndex);
			}
			if (FSessionNotOnOrAfter != SBUtils.__Global.EmptyDateTime())
			{
				Element.SetAttribute("SessionNotOnOrAfter", __Global.DateTimeToString(FSessionNotOnOrAfter));
			}
			TElXMLDOMElement TempElement;
			// SubjectLocality is optional and is written before AuthnContext, following the
			// element order used on load.
			if ((object)FSubjectLocality != null)
			{
				TempElement = FSubjectLocality.SaveToXML(Document, Formatter);
				((TElXMLDOMNode)(Element)).AppendChild(TempElement);
			}
			// There is no null check here, so a statement built by hand must have AuthnContext
			// assigned before saving.
			TempElement = FAuthnContext.SaveToXML(Document, Formatter);
			((TElXMLDOMNode)(Element)).AppendChild(TempElement);
			
			return Element;
		}

		/// <summary> The time at which the authentication takes place. </summary>
		public DateTime AuthnInstant
		{
			get
			{
				return FAuthnInstant;
			}
			set
			{
				FAuthnInstant = value;
			}
		}
		
		/// <summary> The index of the session between the principal identified by the subject and the authentication authority. </summary>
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
		
		/// <summary> A time instant at which the session between the principal identified in the statement and the SAML authority becomes invalid. </summary>
		public DateTime SessionNotOnOrAfter
		{
			get
			{
				return FSessionNotOnOrAfter;
			}
			set
			{
				FSessionNotOnOrAfter = value;
			}
		}
		
		/// <summary> The DNS domain name and IP address for the system from which the assertion subject was authenticated. </summary>
		public TElSAMLSubjectLocalityElement SubjectLocality
		{
			get
			{
				return FSubjectLocality;
			}
			set
			{
				FSubjectLocality = value;
			}
		}
		
		/// <summary> Specifies the context used by the authenticating authority to authenticate the subject. </summary>
		public TElSAMLAuthnContextElement AuthnContext
		{
			get
			{
				return FAuthnContext;
			}
			set
			{
				FAuthnContext = value;
			}
		}
	}

	/// <summary>
	///  Base class for the Attribute and EncryptedAttribute node wrappers.
	/// </summary>
	public class TElSAMLAttributeType : TElSAMLElement
	{

		public TElSAMLAttributeType()
		{
		}
	}

	/// <summary>
	///  A wrapper for the AttributeValue node.
	/// </summary>
	public class TElSAMLAttributeValue : TElSAMLElement
	{
		
		protected string FValue;
		
		protected string FContentType;

		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FValue);
			SBUtils.__Global.ReleaseString(ref FContentType);
		}

		/// <summary> Destroy the object and release all used memory. </summary>
		public override void  Destroy()
		{
			Cleanup();
			
			base.Destroy();
		}

		/// <summary> Clears the data in the object. </summary>
		public override void  Clear()
		{
			Cleanup();
			
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if ((object)Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			
			if (((TElXMLDOMNode)(Element)).LocalName != "AttributeValue")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			
			this.Clear();
			FXMLElement = Element;
			// The value is kept as inner XML, not plain text, so nested markup survives a load and
			// save round trip; the save side writes it back through InnerXML, so a value set by
			// hand must be well-formed XML content.
			FValue = Element.InnerXML;
			// The xsi-style type is read from the XML Schema instance namespace URI given here; when the
			// attribute is absent the content type ends up empty or null, and either case makes
			// the save skip the attribute.
			FContentType = Element.GetAttributeNS("http://www.w3.org/2001/XMLSchema-instance", "type");
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Element = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "AttributeValue");
			Element.InnerXML = FValue;
			// Null and empty content types are treated alike: the type attribute is written only
			// when the string has at least one character.
			if ((FContentType != null ? FContentType.Length : 0) > 0)
			{
				Element.SetAttributeNS("http://www.w3.org/2001/XMLSchema-instance", "type", FContentType);
			}
			
			return Element;
		}

		/// <summary> The attribute value. </summary>
		public string Value
		{
			get
			{
				return FValue;
			}
			set
			{
				FValue = value;
			}
		}
		
		/// <summary> The content type of the attribute value. </summary>
		public string ContentType
		{
			get
			{
				return FContentType;
			}
			set
			{
				FContentType = value;
			}
		}

		public TElSAMLAttributeValue()
		{
		}
	}

	/// <summary>
	///  A wrapper for the Attribute node.
	/// </summary>
	public class TElSAMLAttributeElement : TElSAMLAttributeType
	{
		
		protected ArrayList FValues;
		
		protected string FName;
		
		protected string FNameFormat;
		
		protected string FFriendlyName;

		protected ArrayList FArbitraryAttributes;

		private void Cleanup()
		{
			__Global.FreeList(FArbitraryAttributes);
			__Global.FreeList(FValues);
			SBUtils.__Global.ReleaseString(ref FName);
			SBUtils.__Global.ReleaseString(ref FNameFormat);
			SBUtils.__Global.ReleaseString(ref FFriendlyName);
		}

		protected TElXMLDOMAttr GetArbitraryAttribute(int Index)
		{
			TElXMLDOMAttr result;
			// An index out of range returns null and does not throw.
			if (Index >= 0 && Index < FArbitraryAttributes.Count)
			{
				result = (TElXMLDOMAttr)(FArbitraryAttributes[Index]) as TElXMLDOMAttr;
			}
			else
			{
				result = null;
			}
			return result;
		}
		
		protected int GetArbitraryAttributeCount()
		{
			return this.FArbitraryAttributes.Count;
		}

		protected TElSAMLAttributeValue GetValue(int Index)
		{
			TElSAMLAttributeValue result;
			// An index out of range returns null and does not throw.
			if (Index >= 0 && Index < FValues.Count)
			{
				result = (TElSAMLAttributeValue)(FValues[Index]) as TElSAMLAttributeValue;
			}
			else
			{
				result = null;
			}
			return result;
		}
		
		protected int GetValueCount()
		{
			return this.FValues.Count;
		}

		private static bool IsOwnAttribute(TElXMLDOMNode Attr)
		{
			return (Attr.NamespaceURI == null || Attr.NamespaceURI.Length == 0) && (Attr.NodeName == "Name" || Attr.NodeName == "NameFormat" || Attr.NodeName == "FriendlyName");
		}
		
		public TElSAMLAttributeElement() 
    	{
    		FValues = new ArrayList();
    		
    		FArbitraryAttributes = new ArrayList();
    	}

		/// <summary> Destroy the object and release all used memory. </summary>
		public override void  Destroy()
		{
			// Cleanup empties both lists through FreeList before the lists themselves are freed.
			Cleanup();
			
			object _tmp5 = FValues;
			SBUtils.__Global.FreeAndNil(ref _tmp5);
			FValues = (ArrayList)_tmp5;
			
			object _tmp6 = FArbitraryAttributes;
			SBUtils.__Global.FreeAndNil(ref _tmp6);
			FArbitraryAttributes = (ArrayList)_tmp6;
			
			base.Destroy();
		}

		/// <summary> Clears the data in the object. </summary>
		public override void  Clear()
		{
			Cleanup();
			
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if ((object)Element == null)
			{
				throw new EElSAMLError(725003, "No XML element available.");
			}
			
			if (((TElXMLDOMNode)(Element)).LocalName != "Attribute")
			{
				throw new EElSAMLError(725009, "Invalid XML element.");
			}
			
			this.Clear();
			FXMLElement = Element;
			
			TElXMLDOMNode Node;
			Node = ((TElXMLDOMNode)(Element)).Attributes.GetNamedItem("Name");
			if ((object)Node != null)
			{
				FName = ((TElXMLDOMAttr)(Node as TElXMLDOMAttr)).Value;
			}
			else
			{
				// Name is required on load, and it is always written on save even when it is
				// empty.
				throw new EElSAMLError("Missing required attribute");
			}
			
			Node = ((TElXMLDOMNode)(Element)).Attributes.GetNamedItem("NameFormat");
			if ((object)Node != null)
			{
				FNameFormat = ((TElXMLDOMAttr)(Node as TElXMLDOMAttr)).Value;
			}
			
			Node = ((TElXMLDOMNode)(Element)).Attributes.GetNamedItem("FriendlyName");
			if ((object)Node != null)
			{
				FFriendlyName = ((TElXMLDOMAttr)(Node as TElXMLDOMAttr)).Value;
			}
			
			int i;
			// The attribute count is read once before the loop, so the loop visits exactly the
			// attributes present at load time; the do-while is entered only when there is at least
			// one.
			int tmp7 = ((ArrayList)(((TElXMLDOMNode)(Element)).Attributes)).Count - 1;
			i = 0;
			if (i <= tmp7)
			{
				do
				{
					if (((TElXMLDOMNode)(Element)).Attributes.get_ItemDefault(i).NamespaceURI != "urn:oasis:names:tc:SAML:2.0:assertion" && !IsOwnAttribute((TElXMLDOMNode)(((TElXMLDOMNode)(Element)).Attributes.get_ItemDefault(i))))
					{
						// Only attributes outside the SAML assertion namespace are kept, and each
						// is cloned so the stored copy does not depend on the source element.
						// Name, NameFormat and FriendlyName without a namespace are read above
						// and are not kept here.
						FArbitraryAttributes.Add(((TElXMLDOMNode)(Element)).Attributes.get_ItemDefault(i).CloneNode(true));
					}
					i++;
				} while (i != tmp7 + 1);
			}
			TElXMLNamespaceMap NamespaceMap;
			NamespaceMap = new TElXMLNamespaceMap();
			TElXMLNodeSet Nodes = null;
			try
			{
				NamespaceMap.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
				Nodes = ((TElXMLDOMNode)(Element)).SelectNodes("saml:AttributeValue", NamespaceMap);
				if ((object)Nodes != null)
				{
					int tmp8 = Nodes.Count - 1;
					for (int i2 = 0; i2 <= tmp8; i2++)
					{
						TElSAMLAttributeValue Value;
						Value = new TElSAMLAttributeValue();
						Value.LoadFromXML((Nodes.get_NodeDefault(i2) as TElXMLDOMElement) as TElXMLDOMElement);
						FValues.Add(Value);
					}
				}
			}
			finally
			{
				object _tmp11 = Nodes;
				SBUtils.__Global.FreeAndNil(ref _tmp11);
				Nodes = (TElXMLNodeSet)_tmp11;
				_tmp11 = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref _tmp11);
				NamespaceMap = (TElXMLNamespaceMap)_tmp11;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Element = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "Attribute");
			Element.SetAttribute("Name", FName);
			if (FNameFormat != SBStrUtils.__Global.EmptyString)
			{
				Element.SetAttribute("NameFormat", FNameFormat);
			}
			if (FFriendlyName != SBStrUtils.__Global.EmptyString)
			{
				Element.SetAttribute("FriendlyName", FFriendlyName);
			}
			
			TElXMLDOMAttr AttrItem;
			int tmp9 = FArbitraryAttributes.Count - 1;
			for (int i = 0; i <= tmp9; i++)
			{
				AttrItem = (TElXMLDOMAttr)(FArbitraryAttributes[i]) as TElXMLDOMAttr;
				// The same namespace filter is applied again on save because attributes added
				// through AddArbitraryAttribute never went through the load-time filter.
				if (((TElXMLDOMNode)(AttrItem)).NamespaceURI != "urn:oasis:names:tc:SAML:2.0:assertion")
				{
					// Arbitrary attributes are written after Name, NameFormat and FriendlyName, so
					// one with the same name written this way replaces the value set above it.
					Element.SetAttributeNS(((TElXMLDOMNode)(AttrItem)).NamespaceURI, ((TElXMLDOMNode)(AttrItem)).NodeName, ((TElXMLDOMNode)(AttrItem)).NodeValue);
				}
			}
			
			TElXMLDOMElement TempElement;
			int tmp10 = FValues.Count - 1;
			for (int i2 = 0; i2 <= tmp10; i2++)
			{
				TempElement = ((TElSAMLAttributeValue)(FValues[i2]) as TElSAMLAttributeValue).SaveToXML(Document, Formatter);
				((TElXMLDOMNode)(Element)).AppendChild(TempElement);
			}
			
			return Element;
		}

		public int AddArbitraryAttribute(TElXMLDOMAttr Attr)
		{
			int result = FArbitraryAttributes.Add(Attr);
			return result;
		}

		public void  RemoveArbitraryAttribute(int Index)
		{
			if (Index >= 0 && Index < FArbitraryAttributes.Count)
			{
				// The removed attribute is taken off the list without being freed by this method.
				FArbitraryAttributes.RemoveAt(Index);
			}
		}

		/// <summary> Adds a new value to the list of values. </summary>
		public int AddValue()
		{
			// The new value is empty and the method returns its index; fill it in through the
			// Values indexer.
			int result = FValues.Add(new TElSAMLAttributeValue());
			return result;
		}

		/// <summary> Deletes a value with the specified index from the list of values. </summary>
		public void  RemoveValue(int Index)
		{
			if (Index >= 0 && Index < FValues.Count)
			{
				// The removed value is taken off the list without being freed by this method.
				FValues.RemoveAt(Index);
			}
		}

		/// <summary> The name of the attribute.</summary>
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
		
		/// <summary> A URI reference representing the classification of the attribute name for the purpose of interpreting the name. </summary>
		public string NameFormat
		{
			get
			{
				return FNameFormat;
			}
			set
			{
				FNameFormat = value;
			}
		}
		
		/// <summary> A name of the attribute. </summary>
		public string FriendlyName
		{
			get
			{
				return FFriendlyName;
			}
			set
			{
				FFriendlyName = value;
			}
		}

		/// <summary> An array of the attribute value objects. </summary>
		[System.Runtime.CompilerServices.IndexerName("Values")]
		public TElSAMLAttributeValue this[int Index]
		{
			get
			{
				return GetValue(Index);
			}
		}
		
		/// <summary> Attribute values count. </summary>
		public int ValueCount
		{
			get
			{
				return GetValueCount();
			}
		}

		/// <summary> An array of TElXMLDOMAttr object meant to be processed by possibily more than one AttributeValue.</summary>
		public TElXMLDOMAttr get_ArbitraryAttributes(int Index)
		{
			return GetArbitraryAttribute(Index);
		}
		
		/// <summary> Total number of the TElXMLDOMAttr objects meant to be processed by possibily more than one AttributeValue. </summary>
		public int ArbitraryAttributeCount
		{
			get
			{
				return GetArbitraryAttributeCount();
			}
		}
	}

	/// <summary>
	///  A wrapper for the EncryptedAttribute node.
	/// </summary>
	public class TElSAMLEncryptedAttributeElement : TElSAMLAttributeType
	{
		
		protected TElSAMLEncryptedElement FEncryptedElement;

		private void Cleanup()
		{
			object _tmp11 = FEncryptedElement;
			SBUtils.__Global.FreeAndNil(ref _tmp11);
			FEncryptedElement = (TElSAMLEncryptedElement)_tmp11;
		}
		
		/// <summary> Destroy the object and release all used memory. </summary>
		public override void  Destroy()
		{
			Cleanup();
			
			base.Destroy();
		}

		/// <summary> Clears the data in the object. </summary>
		public override void  Clear()
		{
			Cleanup();
			
			base.Clear();
		}

		/// <summary>
		/// Unlike the other wrappers this one neither checks the element for null nor checks its
		/// name here; both are left to the encrypted element loader, which is told to expect
		/// "EncryptedAttribute".
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			this.Clear();
			FXMLElement = Element;
			FEncryptedElement = new TElSAMLEncryptedElement();
			FEncryptedElement.ElementName = "EncryptedAttribute";
			FEncryptedElement.LoadFromXML(Element);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			// Saving delegates entirely to the encrypted element, so the output is whatever it
			// holds; a wrapper that was never loaded and had no EncryptedElement assigned has
			// nothing to save from.
			return FEncryptedElement.SaveToXML(Document, Formatter);
		}

		public TElSAMLEncryptedElement EncryptedElement
		{
			get
			{
				return FEncryptedElement;
			}
			set
			{
				FEncryptedElement = value;
			}
		}

		public TElSAMLEncryptedAttributeElement() 
    	{
    	}
	}
}
