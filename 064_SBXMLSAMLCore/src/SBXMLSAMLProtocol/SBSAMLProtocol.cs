/*
 * Models SAML 2.0 protocol elements (Status, the common status-response base, AssertionIDRequest,
 * subject queries and RequestedAuthnContext) that read themselves from an XML DOM element and
 * write themselves back into a document. Each class keeps its child objects in fields and frees
 * them in a private Cleanup, which both Clear and Destroy call. LoadFromXML checks the element,
 * calls Clear, keeps the source element in FXMLElement, then fills fields from attributes and from
 * child elements found by local name and namespace, throwing EElSAMLError when a required part is
 * missing. SaveToXML builds a fresh element in the same child order. The request subclasses call
 * the inherited load and save first, add their own children, then call DoAfterSave.
 */
using System;
using System.Collections;

using SBUtils;
using SBStrUtils;
using SBStringList;

using SBXMLCore;
using SBXMLUtils;
using SBXMLSig;

using SBXMLSAMLCore;

using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBXMLUtils.__Global;
using static SBXMLSAMLCore.__Global;

namespace SBXMLSAMLProtocol
{
	internal static class SAMLProtocolObjectUtils
	{
		/// <summary>
		/// Passes the reference through an object-typed local to the global helper, then stores
		/// whatever that helper leaves in Tmp back into Obj; the as cast makes Obj null when Tmp
		/// comes back null.
		/// </summary>
		public static void FreeAndNil<T>(ref T Obj) where T : class
		{
			object Tmp = Obj;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			Obj = Tmp as T;
		}
	}

	/// <summary>
	/// Holds a required StatusCode and an optional StatusMessage and StatusDetail, and owns all
	/// three: Clear and Destroy free them through Cleanup.
	/// </summary>
	public class TElSAMLStatusElement : TElSAMLElement
	{
		protected TElSAMLStatusCodeElement FStatusCode;
		protected TElSAMLStatusMessageElement FStatusMessage;
		protected TElSAMLStatusDetailElement FStatusDetail;

		private void Cleanup()
		{
			FreeAndNil(ref FStatusCode);
			FreeAndNil(ref FStatusMessage);
			FreeAndNil(ref FStatusDetail);
		}

		public override void Destroy()
		{
			Cleanup();
			base.Destroy();
		}

		/// <summary>
		/// Any other type throws before anything changes, so a failed cast leaves this element as
		/// it was.
		/// </summary>
		public override void Assign(TElSAMLElement Other)
		{
			if (!(Other is TElSAMLStatusElement))
				throw new EElSAMLError("Invalid type cast");

			base.Assign(Other);

			// Own children are freed after the base copy and before copying, so a child absent in
			// Other ends up null here rather than keeping its old value.
			Cleanup();

			TElSAMLStatusElement O = Other as TElSAMLStatusElement;

			// Each present child is copied into a new object via Assign instead of sharing Other's
			// instance, so freeing one element never frees the other's children.
			if (O.StatusCode != null)
			{
				FStatusCode = new TElSAMLStatusCodeElement();
				FStatusCode.Assign(O.StatusCode);
			}

			if (O.StatusMessage != null)
			{
				FStatusMessage = new TElSAMLStatusMessageElement();
				FStatusMessage.Assign(O.StatusMessage);
			}

			if (O.StatusDetail != null)
			{
				FStatusDetail = new TElSAMLStatusDetailElement();
				FStatusDetail.Assign(O.StatusDetail);
			}
		}

		public override void Clear()
		{
			Cleanup();

			base.Clear();
		}

		public override void
			LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement El;

			if (Element == null)
				throw new
					EElSAMLError(725003,
						"No XML element available.");

			if (Element.LocalName != "Status")
				throw new
					EElSAMLError(725009,
						"Invalid XML element.");

			// Clear runs only after both checks pass, so a rejected element leaves the current
			// contents untouched.
			Clear();

			FXMLElement = Element;

			// StatusCode is mandatory: a Status without it throws, while StatusMessage and
			// StatusDetail stay null when absent.
			El = FindChildElement(Element, "StatusCode", "urn:oasis:names:tc:SAML:2.0:protocol");

			if (El != null)
			{
				FStatusCode = new TElSAMLStatusCodeElement();
				FStatusCode.LoadFromXML(El);
			}
			else
				throw new
					EElSAMLError(725009,
						"Invalid XML element.");

			El = FindChildElement(Element, "StatusMessage", "urn:oasis:names:tc:SAML:2.0:protocol");

			if (El != null)
			{
				FStatusMessage = new TElSAMLStatusMessageElement();
				FStatusMessage.LoadFromXML(El);
			}

			El = FindChildElement(Element, "StatusDetail", "urn:oasis:names:tc:SAML:2.0:protocol");

			if (El != null)
			{
				FStatusDetail = new TElSAMLStatusDetailElement();
				FStatusDetail.LoadFromXML(El);
			}
		}

		public override TElXMLDOMElement
			SaveToXML(TElXMLDOMDocument Document,
				TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result, El;

			Result = CreateElementNS(Document,
				"urn:oasis:names:tc:SAML:2.0:protocol", "Status");

			// SaveToXML calls StatusCode without a null check, so StatusCode must be set before
			// saving, either by loading or through the property.
			El = FStatusCode.SaveToXML(Document, Formatter);
			Result.AppendChild(El);

			if (FStatusMessage != null)
			{
				El = FStatusMessage.SaveToXML(Document, Formatter);
				Result.AppendChild(El);
			}

			if (FStatusDetail != null)
			{
				El = FStatusDetail.SaveToXML(Document, Formatter);
				Result.AppendChild(El);
			}

			return Result;
		}

		/// <summary>
		/// The setters only store the reference, and the old child is not freed here; the assigned
		/// object becomes owned by this element and is freed on Clear or Destroy.
		/// </summary>
		public TElSAMLStatusCodeElement StatusCode
		{
			get { return FStatusCode; }
			set { FStatusCode = value; }
		}

		public TElSAMLStatusMessageElement StatusMessage
		{
			get { return FStatusMessage; }
			set { FStatusMessage = value; }
		}

		public TElSAMLStatusDetailElement StatusDetail
		{
			get { return FStatusDetail; }
			set { FStatusDetail = value; }
		}
	}

	/// <summary>
	/// Base for the SAML response messages. It carries the common attributes (ID, InResponseTo,
	/// Version, IssueInstant, Destination, Consent) and the Issuer, Signature, Extensions and
	/// Status children. FElementName selects the XML local name that load expects and save writes.
	/// </summary>
	public class TElSAMLStatusResponseType : TElSAMLElement
	{
		protected string FElementName;
		protected bool FSigned;

		protected string FID;
		protected string FInResponseTo;
		protected string FVersion;
		protected DateTime FIssueInstant;
		protected string FDestination;
		protected string FConsent;

		protected TElSAMLIssuerElement FIssuer;
		protected TElXMLSignature FSignature;
		protected TElSAMLExtensionsElement FExtensions;

		protected TElSAMLStatusElement FStatus;

        /// <summary>
        /// Child element names this base type handles, in the order LoadFromXML looks for them:
        /// Issuer, Signature, Extensions, Status.
        /// </summary>
        protected String[] FBaseElementNames;

		/// <summary>
		/// FElementName and FVersion are not released here, so Clear (run by LoadFromXML) keeps them
		/// and only Destroy drops them.
		/// FConsent is reset to EmptyString rather than left released, because SaveToXML compares
		/// against EmptyString.
		/// </summary>
		private void Cleanup()
		{
			ReleaseString(ref FID);
			ReleaseString(ref FInResponseTo);
			ReleaseString(ref FDestination);
			ReleaseString(ref FConsent);
			FreeAndNil(ref FIssuer);
			FreeAndNil(ref FSignature);
			FreeAndNil(ref FExtensions);
			FreeAndNil(ref FStatus);

			FConsent = EmptyString;
			FSigned = false;
		}

		/// <summary>
		/// Signs the saved element only when Signed is true and the attached handler is a
		/// TElSAMLSignatureHandler; in every other case the output is left unsigned.
		/// </summary>
		protected void DoAfterSave(TElXMLDOMDocument Document, TElXMLDOMElement Res)
        {
			if (FSigned && FHandler != null && FHandler is TElSAMLSignatureHandler)
				FHandler.Protect(Document, Res);
		}

		public TElSAMLStatusResponseType()
			: base()
		{
			FVersion = "2.0";
			FSigned = false;
			// A new response defaults to the current UTC time, so IssueInstant needs to be set
			// only when another time is wanted.
			FIssueInstant = UTCNow();
			FConsent = EmptyString;
            SetLength(ref FBaseElementNames, 4);
			FBaseElementNames[0] = "Issuer";
			FBaseElementNames[1] = "Signature";
			FBaseElementNames[2] = "Extensions";
			FBaseElementNames[3] = "Status";
		}

		public override void Destroy()
		{
			Cleanup();
			ReleaseString(ref FElementName);
			ReleaseString(ref FVersion);
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();

			base.Clear();
		}

		/// <summary>
		/// Maps an element local name to a new instance of the matching response subclass; for
		/// example "LogoutResponse" yields a TElSAMLLogoutResponseElement, and any name outside the
		/// five listed throws.
		/// </summary>
		public static TElSAMLStatusResponseType
			CreateByName(string Name)
		{
			TElSAMLStatusResponseType Result;

			if (StringEquals(Name, "Response"))
			{
				Result = new TElSAMLResponseElement();
			}
			else if (StringEquals(Name, "LogoutResponse"))
			{
				Result = new TElSAMLLogoutResponseElement();
			}
			else if (StringEquals(Name, "ArtifactResponse"))
			{
				Result = new TElSAMLArtifactResponseElement();
			}
			else if (StringEquals(Name, "ManageNameIDResponse"))
			{
				Result = new TElSAMLManageNameIDResponseElement();
			}
			else if (StringEquals(Name, "NameIDMappingResponse"))
			{
				Result = new TElSAMLNameIDMappingResponseElement();
			}
			else
				throw new EElSAMLError("Wrong response name");

			return Result;
		}

		/// <summary>
		/// Picks the response class that answers a request object. The first six request kinds all
		/// yield the generic TElSAMLResponseElement, so their order among themselves has no effect;
		/// the four remaining kinds get their own response classes.
		/// </summary>
		public static TElSAMLStatusResponseType
			CreateByRequest(TElSAMLRequestAbstractType Req)
		{
			TElSAMLStatusResponseType Result;

			if (Req is TElSAMLAssertionIDRequestElement)
			{
				Result = new TElSAMLResponseElement();
			}
			else if (Req is TElSAMLSubjectQueryElement)
			{
				Result = new TElSAMLResponseElement();
			}
			else if (Req is TElSAMLAuthnQueryElement)
			{
				Result = new TElSAMLResponseElement();
			}
			else if (Req is TElSAMLAttributeQueryElement)
			{
				Result = new TElSAMLResponseElement();
			}
			else if (Req is TElSAMLAuthzDecisionQueryElement)
			{
				Result = new TElSAMLResponseElement();
			}
			else if (Req is TElSAMLAuthnRequestElement)
			{
				Result = new TElSAMLResponseElement();
			}
			else if (Req is TElSAMLLogoutRequestElement)
			{
				Result = new TElSAMLLogoutResponseElement();
			}
			else if (Req is TElSAMLArtifactResolveElement)
			{
				Result = new TElSAMLArtifactResponseElement();
			}
			else if (Req is TElSAMLManageNameIDRequestElement)
			{
				Result = new TElSAMLManageNameIDResponseElement();
			}
			else if (Req is TElSAMLNameIDMappingRequestElement)
			{
				Result = new TElSAMLNameIDMappingResponseElement();
			}
			else
			{
				// A null Req matches none of the is tests and also ends here.
				throw new EElSAMLError("Wrong request type");
			}

			return Result;
		}

		public override void
			LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode Attr;
			TElXMLDOMElement El;

			if (Element == null)
				throw new
					EElSAMLError(725003,
						"No XML element available.");

			// FElementName must be set, normally by the subclass, before loading, because the
			// local name is compared against it.
			if (Element.LocalName != FElementName)
				throw new
					EElSAMLError(725009,
						"Invalid XML element.");

			// Clear releases the optional strings and children, so values from an earlier load do
			// not survive. Version is not released, but it is overwritten below because it is
			// required.
			Clear();


			FXMLElement = Element;

			// ID, Version and IssueInstant are required and throw when missing; InResponseTo,
			// Destination and Consent keep their cleared values when absent. A throw partway
			// through leaves the fields read before it in place.
			Attr = Element.Attributes.GetNamedItem("ID");
			if (Attr != null)
				FID = (Attr as TElXMLDOMAttr).Value;
			else
				throw new EElSAMLError("Missing required attribute");

			Attr = Element.Attributes.GetNamedItem("InResponseTo");
			if (Attr != null)
				FInResponseTo = (Attr as TElXMLDOMAttr).Value;

			Attr = Element.Attributes.GetNamedItem("Version");
			if (Attr != null)
				FVersion = (Attr as TElXMLDOMAttr).Value;
			else
				throw new EElSAMLError("Missing required attribute");

			Attr = Element.Attributes.GetNamedItem("IssueInstant");
			if (Attr != null)
				FIssueInstant = XMLStringToDateTime((Attr as TElXMLDOMAttr).Value);
			else
				throw new EElSAMLError("Missing required attribute");

			Attr = Element.Attributes.GetNamedItem("Destination");
			if (Attr != null)
				FDestination = (Attr as TElXMLDOMAttr).Value;

			Attr = Element.Attributes.GetNamedItem("Consent");
			if (Attr != null)
				FConsent = (Attr as TElXMLDOMAttr).Value;

			El = FindChildElement(Element, "Issuer", "urn:oasis:names:tc:SAML:2.0:assertion");
			if (El != null)
			{
				FIssuer = new TElSAMLIssuerElement();
				FIssuer.LoadFromXML(El);
			}

			// Finding a Signature child marks the response Signed, so saving the loaded object
			// again signs it through DoAfterSave when a signature handler is attached.
			El = FindChildElement(Element, "Signature", "http://www.w3.org/2000/09/xmldsig#");
			if (El != null)
			{
				FSigned = true;
				FSignature = new TElXMLSignature();
				FSignature.LoadFromXML(El);
				// With a signature handler attached, verification runs over the whole response
				// element in its owner document, and a failed check aborts the load. The out value
				// overwrites El, which is reassigned by the next lookup.
				if (FHandler != null && FHandler is TElSAMLSignatureHandler)
					if (!FHandler.Unprotect(Element.OwnerDocument, Element, out El))
						throw new EElSAMLError("Element signature is invalid");
			}

			El = FindChildElement(Element, "Extensions", "urn:oasis:names:tc:SAML:2.0:protocol");
			if (El != null)
			{
				FExtensions = new TElSAMLExtensionsElement();
				FExtensions.LoadFromXML(El);
			}

			// Status is the one required child element; without it the load throws after the
			// earlier fields are already filled.
			El = FindChildElement(Element, "Status", "urn:oasis:names:tc:SAML:2.0:protocol");
			if (El != null)
			{
				FStatus = new TElSAMLStatusElement();
				FStatus.LoadFromXML(El);
			}
			else
				throw new
					EElSAMLError(725009,
						"Invalid XML element.");
		}

		/// <summary>
		/// Writes attributes first, then the children Issuer, Extensions and Status in that order.
		/// The loaded FSignature is not written; a signature on output comes only from DoAfterSave.
		/// FStatus is saved without a null check, so it must be set.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result, El;

			Result = CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", FElementName);

			Result.SetAttribute("ID", FID);
			Result.SetAttribute("Version", FVersion);
			Result.SetAttribute("IssueInstant", SBXMLSAMLCore.__Global.DateTimeToString(FIssueInstant));
			// Optional attributes are omitted when they equal EmptyString, InResponseTo and
			// Destination also when unset.
			if (!string.IsNullOrEmpty(FInResponseTo))
				Result.SetAttribute("InResponseTo", FInResponseTo);
			if (!string.IsNullOrEmpty(FDestination))
				Result.SetAttribute("Destination", FDestination);
			if (FConsent != EmptyString)
				Result.SetAttribute("Consent", FConsent);

			if (FIssuer != null)
			{
				El = FIssuer.SaveToXML(Document, Formatter);
				Result.AppendChild(El);
			}

			if (FExtensions != null)
			{
				El = FExtensions.SaveToXML(Document, Formatter);
				Result.AppendChild(El);
			}

			El = FStatus.SaveToXML(Document, Formatter);
			Result.AppendChild(El);

			return Result;
		}

		public string ElementName
		{
			get { return FElementName; }
			set { FElementName = value; }
		}

		public bool Signed
		{
			get { return FSigned; }
			set { FSigned = value; }
		}

		public string ID
		{
			get { return FID; }
			set { FID = value; }
		}

		public string InResponseTo
		{
			get { return FInResponseTo; }
			set { FInResponseTo = value; }
		}

		public string Version
		{
			get { return FVersion; }
			set { FVersion = value; }
		}

		public DateTime IssueInstant
		{
			get { return FIssueInstant; }
			set { FIssueInstant = value; }
		}

		public string Destination
		{
			get { return FDestination; }
			set { FDestination = value; }
		}

		public string Consent
		{
			get { return FConsent; }
			set { FConsent = value; }
		}

		public TElSAMLIssuerElement Issuer
		{
			get { return FIssuer; }
			set { FIssuer = value; }
		}

		/// <summary>
		/// Read-only: the signature object is set only when a Signature element is loaded.
		/// </summary>
		public TElXMLSignature Signature
		{
			get { return FSignature; }
		}

		public TElSAMLExtensionsElement Extensions
		{
			get { return FExtensions; }
			set { FExtensions = value; }
		}

		public TElSAMLStatusElement Status
		{
			get { return FStatus; }
			set { FStatus = value; }
		}
	}

    public class TElSAMLAssertionIDRequestElement :
    	TElSAMLRequestAbstractType
	{
    	/// <summary>
    	/// Owns each TElSAMLAssertionIDRefElement it lists: Cleanup frees them on Clear and
    	/// Destroy.
    	/// </summary>
    	protected ArrayList /* of TElSAMLAssertionIDRefElement */ FReferences;

    	private void Cleanup()
    	{
    		int i;
    		TElSAMLAssertionIDRefElement El;

    		// Each entry is freed before the list is emptied, so Clear leaves the list itself
    		// usable for later loads.
    		for (i = 0; i < FReferences.Count; i++)
    		{
				El = FReferences[i] as TElSAMLAssertionIDRefElement;

    			FreeAndNil(ref El);
			}

    		FReferences.Clear();
    	}

    	/// <summary>
    	/// Returns null instead of throwing for an out-of-range index; for example, with two
    	/// references, index 2 or -1 gives null.
    	/// </summary>
    	protected TElSAMLAssertionIDRefElement
    		GetReference(int Index)
    	{
    		TElSAMLAssertionIDRefElement Result;

    		if (Index >= 0 && Index < FReferences.Count)
    		{
				Result = FReferences[Index] as TElSAMLAssertionIDRefElement;
			} else
				Result = null;

			return Result;
		}

		protected int GetReferenceCount()
		{
			return FReferences.Count;
		}

		public TElSAMLAssertionIDRequestElement()
			: base()
		{
			FReferences = new ArrayList();
			FElementName = "AssertionIDRequest";
		}

		public override void Destroy()
		{
			// Cleanup must run while FReferences still exists, since it walks the list before the
			// list object is freed.
			Cleanup();
			FreeAndNil(ref FReferences);
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void
			LoadFromXML(TElXMLDOMElement Element)
		{
			TElSAMLAssertionIDRefElement El;
			TElXMLNamespaceMap NSMap;
        	TElXMLNodeSet Refs = null;
        	int i;

			// The inherited load runs first, so its checks on the element and its attributes fail
			// before any reference is read.
			base.LoadFromXML(Element);

        	NSMap = new TElXMLNamespaceMap();

			try
			{      	
	            NSMap.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");

				// The relative path with the saml prefix matches only direct AssertionIDRef
				// children in the SAML assertion namespace; each match is loaded into a new object
				// and appended.
				Refs = Element.SelectNodes("saml:AssertionIDRef", NSMap);
            	if (Refs != null)
            	{
	    			for (i = 0; i < Refs.Count; i++)
	    			{
	    				El = new TElSAMLAssertionIDRefElement();
	    				El.LoadFromXML(Refs.get_NodeDefault(i) as TElXMLDOMElement);
	    				FReferences.Add(El);
			    	}
				}
			}
			finally
			{
				// The node set and namespace map are freed in finally, so they are released even
				// when loading a reference throws.
				FreeAndNil(ref Refs);
    			FreeAndNil(ref NSMap);
			}
		}

		public override TElXMLDOMElement
			SaveToXML(TElXMLDOMDocument Document,
				TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result, El;
			int i;

			// References are appended after whatever children the inherited save writes, keeping
			// them last in the element.
			Result = base.SaveToXML(Document, Formatter);

           	for (i = 0; i < FReferences.Count; i++)
           	{
    			El = (FReferences[i] as
					TElSAMLAssertionIDRefElement).SaveToXML(
						Document, Formatter);

    			Result.AppendChild(El);
    		}

			// Called only after every reference has been appended, so the handler receives the
			// finished element.
			DoAfterSave(Document, Result);

    		return Result;
		}

		/// <summary>
		/// Appends an empty reference and returns its index from ArrayList.Add; on an empty list
		/// the result is 0, and the caller fills the entry through the indexer.
		/// </summary>
		public int AddReference()
		{
			return FReferences.Add(new TElSAMLAssertionIDRefElement());
		}

		/// <summary>
		/// Out-of-range indexes are ignored. The entry is only removed from the list, not freed
		/// here.
		/// </summary>
		public void RemoveReference(int Index)
		{
			if (Index >= 0 && Index < FReferences.Count)
				FReferences.RemoveAt(Index);
		}

		/// <summary>
		/// IndexerName exposes the indexer under the name References to languages that use named
		/// indexed properties.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("References")]
		public TElSAMLAssertionIDRefElement this[int Index]
		{
			get { return GetReference(Index); }
		}

		public int ReferenceCount
		{
			get { return GetReferenceCount(); }
		}
	}

    /// <summary>
    /// Adds a required Subject child to a request, appended after the inherited children on save.
    /// </summary>
    public class TElSAMLSubjectQueryAbstractType :
    	TElSAMLRequestAbstractType
    {
    	protected TElSAMLSubjectElement FSubject;

    	private void Cleanup()
    	{
    		FreeAndNil(ref FSubject);
    	}

		public TElSAMLSubjectQueryAbstractType()
			: base()
		{
			FVersion = "2.0";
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

    	public override void
			LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement El;

			base.LoadFromXML(Element);

			// A query without a Subject in the SAML assertion namespace throws, after the
			// inherited fields have already been loaded.
			El = FindChildElement(Element, "Subject", "urn:oasis:names:tc:SAML:2.0:assertion");
			if (El != null)
			{
				FSubject = new TElSAMLSubjectElement();
				FSubject.LoadFromXML(El);
			}
			else
				throw new
					EElSAMLError(725009,
						"Invalid XML element.");
		}

		public override TElXMLDOMElement
			SaveToXML(TElXMLDOMDocument Document,
				TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result, El;

			Result = base.SaveToXML(Document, Formatter);

			// Subject is saved without a null check, so it must be set before saving.
			El = FSubject.SaveToXML(Document, Formatter);

			Result.AppendChild(El);

			DoAfterSave(Document, Result);

			return Result;
		}

		public TElSAMLSubjectElement Subject
		{
			get { return FSubject; }
			set { FSubject = value; }
		}
    }

   	public class TElSAMLSubjectQueryElement :
   		TElSAMLSubjectQueryAbstractType
   	{
   		public TElSAMLSubjectQueryElement()
   			: base()
   		{
   			FElementName = "SubjectQuery";
   		}
   	}

   	/// <summary>
   	/// Holds either class references or declaration references, never both, as strings in FList,
   	/// plus an optional Comparison mode.
   	/// </summary>
   	public class TElSAMLRequestedAuthnContextElement : TElSAMLElement
   	{
   		protected TElStringList FList;
   		/// <summary>
   		/// Comparison code: 0 means none (no attribute is written), 1 exact, 2 minimum, 3 maximum,
   		/// 4 better.
   		/// </summary>
   		protected short FComparison;
   		/// <summary>
   		/// Which kind the FList strings are: 0 none, 1 AuthnContextClassRef, 2 AuthnContextDeclRef.
   		/// Save throws when it is 0.
   		/// </summary>
   		protected short FRefType;

   		private void Cleanup()
   		{
   			FList.Clear();
   			FComparison = 0;
   			FRefType = 0;
   		}

   		/// <summary>
   		/// Values outside 1 to 4 leave the result null; for example C = 5 returns null.
   		/// </summary>
   		protected string ComparisonToStr(short C)
   		{
   			string Result = default(string);

   			if (C == 1)
    			Result = "exact";
    		else if (C == 2)
    			Result = "minimum";
    		else if (C == 3)
    			Result = "maximum";
    		else if (C == 4)
    			Result = "better";

			return Result;
        }

		/// <summary>
		/// Any text other than the four listed words throws, so an unknown Comparison value rejects
		/// the whole element.
		/// </summary>
		protected short StrToComparison(string S)
		{
			short Result;

			if (StringEquals(S, "exact"))
				Result = 1;
			else if (StringEquals(S, "minimum"))
				Result = 2;
			else if (StringEquals(S, "maximum"))
				Result = 3;
			else if (StringEquals(S, "better"))
				Result = 4;
			else
				throw new EElSAMLError("Invalid attribute value");

			return Result;
		}

		public TElSAMLRequestedAuthnContextElement()
			: base()
		{
			FList = new TElStringList();
			FComparison = 0;
			FRefType = 0;
		}

		public override void Destroy()
		{
			// Cleanup clears FList, so it has to run before FList is freed.
			Cleanup();
			FreeAndNil(ref FList);
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();

			base.Clear();
		}

		public override void
			LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode Attr;
        	TElXMLNamespaceMap NSMap;
        	TElXMLNodeSet Refs = null;
			int i;

			if (Element == null)
				throw new
					EElSAMLError(725003,
						"No XML element available.");

			if (Element.LocalName != "RequestedAuthnContext")
				throw new
					EElSAMLError(725009,
						"Invalid XML element.");

			Clear();

			FXMLElement = Element;

			// Comparison is an unqualified attribute, as it is written on save. When it is absent,
			// FComparison stays 0 and no attribute is written back.
			Attr = Element.Attributes.GetNamedItem("Comparison");
			if (Attr != null)
				FComparison = StrToComparison((Attr as TElXMLDOMAttr).Value);

        	NSMap = new TElXMLNamespaceMap();

			try
			{
	            NSMap.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");

				// Class references are collected first; if at least one is found, FRefType becomes
				// 1.
				Refs = Element.SelectNodes("saml:AuthnContextClassRef", NSMap);
            	if (Refs != null)
            	{
	    			for (i = 0; i < Refs.Count; i++)
						FList.Add((Refs.get_NodeDefault(i) as TElXMLDOMElement).
							TextContent);
			    }

				if (FList.Count > 0)
					FRefType = 1;
			}
			finally
			{
				FreeAndNil(ref Refs);
    			FreeAndNil(ref NSMap);
			}

			// Declaration references are read only when no class reference was found. For example,
			// two AuthnContextClassRef children and one AuthnContextDeclRef give FRefType 1 and
			// two strings, and the declaration reference is ignored.
			if (FRefType == 0)
			{
	        	NSMap = new TElXMLNamespaceMap();

				try
				{
		            NSMap.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");

					Refs = Element.SelectNodes("saml:AuthnContextDeclRef", NSMap);
            		if (Refs != null)
            		{
		    			for (i = 0; i < Refs.Count; i++)
							FList.Add((Refs.get_NodeDefault(i) as TElXMLDOMElement).TextContent);
			        }

					if (FList.Count > 0)
						FRefType = 2;
				}
				finally
				{
					FreeAndNil(ref Refs);
    				FreeAndNil(ref NSMap);
				}
			}

			// An element with neither kind of reference is rejected after Comparison has already
			// been set.
			if (FRefType == 0)
				throw new
					EElSAMLError(725009,
						"Invalid XML element.");
		}

		public override TElXMLDOMElement
			SaveToXML(TElXMLDOMDocument Document,
				TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = null, El;
			int i;
			string Key;

			try
			{
				Result = CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "RequestedAuthnContext");

				if (FComparison != 0)
					Result.SetAttribute("Comparison", ComparisonToStr(FComparison));

				// The stored FRefType chooses the child element name used for every string in
				// FList; a value other than 1 or 2 throws.
				if (FRefType == 1)
					Key = "AuthnContextClassRef";
				else if (FRefType == 2)
					Key = "AuthnContextDeclRef";
				else
					throw new
						EElSAMLError(725009,
							"Invalid XML element.");

				for (i = 0; i < FList.Count; i++)
				{
					El = CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", Key);
					El.TextContent = FList.get_Strings(i);
					Result.AppendChild(El);
				}

				ReleaseString(ref Key);
			}
			catch (Exception)
			{
				// On any failure the partly built element is freed and the exception rethrown, so
				// the caller never receives a half-filled element.
				FreeAndNil(ref Result);
				throw;
			}

			return Result;
		}

		public short RefType
		{
			get { return FRefType; }
			set { FRefType = value; }
		}

		/// <summary>
		/// Read-only so the list object stays owned here, but its contents can be changed; RefType
		/// must agree with what they hold before saving.
		/// </summary>
		public TElStringList List
		{
			get { return FList; }
		}

		public short Comparison
		{
			get { return FComparison; }
			set { FComparison = value; }
		}
	}
}
