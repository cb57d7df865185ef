/*
 * Maps SAML 2.0 logout and name-identifier-mapping protocol messages, and metadata entity
 * descriptors, between objects and DOM elements. In each element class, LoadFromXML lets the base
 * class read the shared request or response parts first, then reads its own attributes and child
 * elements. SaveToXML works the other way: it calls the base first, appends its own children in
 * schema order, and finally calls DoAfterSave or the signature handler. Clear and Destroy both run
 * a private Cleanup that frees owned children and resets fields; Destroy also frees the list
 * containers. The metadata helpers convert contact types and key uses between enum values and
 * attribute strings.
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
using SBXMLSAMLProtocol;

namespace SBXMLSAMLProtocol
{
	/// <summary>
	/// Logout request: an optional reason and expiry, exactly one subject identifier, and any
	/// number of session indexes.
	/// </summary>
	public class TElSAMLLogoutRequestElement : TElSAMLRequestAbstractType
	{
		protected string FReason;
		protected DateTime FNotOnOrAfter;
		/// <summary>
		/// Holds a BaseID, NameID or EncryptedID element, whichever LoadFromXML found first; it is
		/// freed by Cleanup.
		/// </summary>
		protected TElSAMLID FNameID;
		protected TElStringList FSessionIndexes;

		/// <summary>
		/// Frees the identifier and resets reason and expiry to their empty values. The session
		/// index list is only emptied, not freed, so the object can be reused after Clear.
		/// </summary>
		private void Cleanup()
		{
			object Obj = FNameID;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FNameID = (TElSAMLID)Obj;
			SBUtils.__Global.ReleaseString(ref FReason);
			FNotOnOrAfter = SBUtils.__Global.EmptyDateTime();
			FSessionIndexes.Clear();
		}

		public TElSAMLLogoutRequestElement() : base()
		{
			FSessionIndexes = new TElStringList();
			FElementName = "LogoutRequest";
		}

		/// <summary>
		/// Cleanup must run before FSessionIndexes is freed, because Cleanup calls Clear on that
		/// list.
		/// </summary>
		public override void Destroy()
		{
			Cleanup();
			object Obj = FSessionIndexes;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FSessionIndexes = (TElStringList)Obj;
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// The base reads the shared request attributes and children before the logout-specific
			// ones below.
			base.LoadFromXML(Element);

			TElXMLDOMNode e = Element.Attributes.GetNamedItem("Reason");
			if (e != null)
				FReason = (e as TElXMLDOMAttr).Value;
			e = Element.Attributes.GetNamedItem("NotOnOrAfter");
			if (e != null)
				FNotOnOrAfter = SBXMLUtils.__Global.XMLStringToDateTime((e as TElXMLDOMAttr).Value);

			// The identifier kinds are tried in the order BaseID, NameID, EncryptedID, and the
			// first match wins. For example, if both NameID and EncryptedID are present, only
			// NameID is loaded.
			TElXMLDOMElement Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "BaseID", "urn:oasis:names:tc:SAML:2.0:assertion");
			if (Child != null)
			{
				FNameID = new TElSAMLBaseIDElement();
				((TElSAMLElement)FNameID).LoadFromXML(Child);
			}
			else
			{
				Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "NameID", "urn:oasis:names:tc:SAML:2.0:assertion");
				if (Child != null)
				{
					FNameID = new TElSAMLNameIDElement();
					((TElSAMLElement)FNameID).LoadFromXML(Child);
				}
				else
				{
					Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "EncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion");
					if (Child != null)
					{
						FNameID = new TElSAMLEncryptedIDElement();
						((TElSAMLElement)FNameID).LoadFromXML(Child);
					}
				}
			}
			// A request without any of the three identifier kinds is rejected with code 725009.
			if (FNameID == null)
				throw new EElSAMLError(725009, "Invalid XML element.");

			// SessionIndex children are selected with the samlp prefix bound to the protocol
			// namespace. Their text is appended in document order to the existing list.
			TElXMLNamespaceMap Mapper = new TElXMLNamespaceMap();
			TElXMLNodeSet Entries = null;
			try
			{
				Mapper.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
				Entries = Element.SelectNodes("samlp:SessionIndex", Mapper);
				if (Entries != null)
					for (int i = 0; i <= Entries.Count - 1; i++)
						FSessionIndexes.Add((Entries.get_NodeDefault(i) as TElXMLDOMElement).TextContent);
			}
			finally
			{
				// The node set and the namespace map are freed in finally, even if the query or a
				// text read throws.
				object Obj = Entries;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Entries = (TElXMLNodeSet)Obj;
				Obj = Mapper;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Mapper = (TElXMLNamespaceMap)Obj;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement E;
			TElXMLDOMElement result = base.SaveToXML(Document, Formatter);
			// Reason is written only when it is non-empty, and NotOnOrAfter only when it differs
			// from the empty DateTime value, so unset fields produce no attribute.
			if (FReason != SBStrUtils.__Global.EmptyString)
				result.SetAttribute("Reason", FReason);
			if (FNotOnOrAfter != SBUtils.__Global.EmptyDateTime())
				result.SetAttribute("NotOnOrAfter", SBXMLSAMLCore.__Global.DateTimeToString(FNotOnOrAfter));

			// NameID must be set before saving; the identifier saves itself and becomes the first
			// child after the base content.
			E = ((TElSAMLElement)FNameID).SaveToXML(Document, Formatter);
			result.AppendChild(E);
			// Writes one protocol-namespace SessionIndex element per list entry, keeping list
			// order.
			for (int i = 0; i <= FSessionIndexes.Count - 1; i++)
			{
				E = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:protocol", "SessionIndex");
				E.TextContent = FSessionIndexes.get_Strings(i);
				result.AppendChild(E);
			}

			// DoAfterSave runs only after all children are appended, so it sees the complete
			// element.
			DoAfterSave(Document, result);

			return result;
		}

		/// <summary>
		/// The setter stores the reference as given; Cleanup later frees whatever object is held
		/// here.
		/// </summary>
		public TElSAMLID NameID
		{
			get { return FNameID; }
			set { FNameID = value; }
		}

		public string Reason
		{
			get { return FReason; }
			set { FReason = value; }
		}

		public DateTime NotOnOrAfter
		{
			get { return FNotOnOrAfter; }
			set { FNotOnOrAfter = value; }
		}

		/// <summary>
		/// Read-only: callers change the owned list's contents, not the list itself.
		/// </summary>
		public TElStringList SessionIndexes
		{
			get { return FSessionIndexes; }
		}
	}

	//	SAML2 LogoutResponse element
	public class TElSAMLLogoutResponseElement : TElSAMLStatusResponseType
	{
		/// <summary>
		/// Only the element name is set here; status and other response content come from
		/// TElSAMLStatusResponseType.
		/// </summary>
		public TElSAMLLogoutResponseElement() : base()
		{
			FElementName = "LogoutResponse";
		}

		public override void Destroy()
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Name identifier mapping request: exactly one subject identifier plus a required
	/// NameIDPolicy.
	/// </summary>
	public class TElSAMLNameIDMappingRequestElement : TElSAMLRequestAbstractType
	{
		protected TElSAMLID FNameID;
		protected TElSAMLNameIDPolicyElement FNameIDPolicy;

		/// <summary>
		/// Frees the inherited FID through FreeAndNil, along with the identifier and the policy
		/// element.
		/// </summary>
		private void Cleanup()
		{
			object Obj = FID;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FID = (string)Obj;
			Obj = FNameID;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FNameID = (TElSAMLID)Obj;
			Obj = FNameIDPolicy;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FNameIDPolicy = (TElSAMLNameIDPolicyElement)Obj;
		}

		public TElSAMLNameIDMappingRequestElement() : base()
		{
			FElementName = "NameIDMappingRequest";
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
			// The base request parts load first; this class then requires both an identifier and a
			// NameIDPolicy.
			base.LoadFromXML(Element);
			// Same BaseID, NameID, EncryptedID priority as the logout request; the first kind
			// found is loaded.
			TElXMLDOMElement Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "BaseID", "urn:oasis:names:tc:SAML:2.0:assertion");
			if (Child != null)
			{
				FNameID = new TElSAMLBaseIDElement();
				((TElSAMLElement)FNameID).LoadFromXML(Child);
			}
			else
			{
				Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "NameID", "urn:oasis:names:tc:SAML:2.0:assertion");
				if (Child != null)
				{
					FNameID = new TElSAMLNameIDElement();
					((TElSAMLElement)FNameID).LoadFromXML(Child);
				}
				else
				{
					Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "EncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion");
					if (Child != null)
					{
						FNameID = new TElSAMLEncryptedIDElement();
						((TElSAMLElement)FNameID).LoadFromXML(Child);
					}
				}
			}
			if (FNameID == null)
				throw new EElSAMLError(725009, "Invalid XML element.");

			// A missing NameIDPolicy fails the load with 725009, after the identifier has already
			// been loaded.
			Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "NameIDPolicy", "urn:oasis:names:tc:SAML:2.0:protocol");
			if (Child != null)
			{
				FNameIDPolicy = new TElSAMLNameIDPolicyElement();
				FNameIDPolicy.LoadFromXML(Child);
			}
			else
				throw new EElSAMLError(725009, "Invalid XML element.");
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement E;
			TElXMLDOMElement result = base.SaveToXML(Document, Formatter);

			// Both NameID and NameIDPolicy must be set. They are appended in that order after the
			// base content.
			E = ((TElSAMLElement)FNameID).SaveToXML(Document, Formatter);
			result.AppendChild(E);
			E = FNameIDPolicy.SaveToXML(Document, Formatter);
			result.AppendChild(E);

			DoAfterSave(Document, result);

			return result;
		}

		public TElSAMLID NameID
		{
			get { return FNameID; }
			set { FNameID = value; }
		}

		public TElSAMLNameIDPolicyElement NameIDPolicy
		{
			get { return FNameIDPolicy; }
			set { FNameIDPolicy = value; }
		}
	}

	/// <summary>
	/// Mapping response: the base status content plus one NameID or EncryptedID; BaseID is not
	/// accepted here.
	/// </summary>
	public class TElSAMLNameIDMappingResponseElement : TElSAMLStatusResponseType
	{
		protected TElSAMLID FNameID;

		private void Cleanup()
		{
			object Obj = FID;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FID = (string)Obj;
			Obj = FNameID;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FNameID = (TElSAMLID)Obj;
		}

		public TElSAMLNameIDMappingResponseElement() : base()
		{
			FElementName = "NameIDMappingResponse";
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
			base.LoadFromXML(Element);
			// NameID is tried before EncryptedID; if both exist, only NameID is kept.
			TElXMLDOMElement Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "NameID", "urn:oasis:names:tc:SAML:2.0:assertion");
			if (Child != null)
			{
				FNameID = new TElSAMLNameIDElement();
				((TElSAMLElement)FNameID).LoadFromXML(Child);
			}
			else
			{
				Child = SBXMLSAMLCore.__Global.FindChildElement(Element, "EncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion");
				if (Child != null)
				{
					FNameID = new TElSAMLEncryptedIDElement();
					((TElSAMLElement)FNameID).LoadFromXML(Child);
				}
			}
			// A response without either identifier kind raises 725009.
			if (FNameID == null)
				throw new EElSAMLError(725009, "Invalid XML element.");
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement E;
			TElXMLDOMElement result = base.SaveToXML(Document, Formatter);

			// NameID must be set before saving; it is appended after the base status content.
			E = ((TElSAMLElement)FNameID).SaveToXML(Document, Formatter);
			result.AppendChild(E);

			DoAfterSave(Document, result);

			return result;
		}

		public TElSAMLID NameID
		{
			get { return FNameID; }
			set { FNameID = value; }
		}
	}

}

namespace SBXMLSAMLMetadata
{
	/// <summary>
	/// Static conversions between metadata enum values and their attribute strings.
	/// </summary>
	public class __Global
	{
		internal const string SWrongEntityIDTypeValue = "md:entityIDType values are limited to 1024 characters length";

		/// <summary>
		/// Returns null for any value other than the five listed contact types.
		/// </summary>
		public static string ContactTypeToStr(TSBSAMLContactType T)
		{
			string result = null;
			if (T == TSBSAMLContactType.sctTechnical)
				result = "technical";
			else if (T == TSBSAMLContactType.sctSupport)
				result = "support";
			else if (T == TSBSAMLContactType.sctAdministrative)
				result = "administrative";
			else if (T == TSBSAMLContactType.sctBilling)
				result = "billing";
			else if (T == TSBSAMLContactType.sctOther)
				result = "other";
			return result;
		}

		/// <summary>
		/// Matching uses StringEquals against the five names. Any other string throws 725009, so
		/// one bad contactType value fails the whole element load.
		/// </summary>
		public static TSBSAMLContactType StrToContactType(string S)
		{
			TSBSAMLContactType result;
			if (SBStrUtils.__Global.StringEquals(S, "technical"))
				result = TSBSAMLContactType.sctTechnical;
			else if (SBStrUtils.__Global.StringEquals(S, "support"))
				result = TSBSAMLContactType.sctSupport;
			else if (SBStrUtils.__Global.StringEquals(S, "administrative"))
				result = TSBSAMLContactType.sctAdministrative;
			else if (SBStrUtils.__Global.StringEquals(S, "billing"))
				result = TSBSAMLContactType.sctBilling;
			else if (SBStrUtils.__Global.StringEquals(S, "other"))
				result = TSBSAMLContactType.sctOther;
			else
				throw new EElSAMLError(725009, "Invalid XML element.");
			return result;
		}

		/// <summary>
		/// Returns null for any value other than encryption or signing.
		/// </summary>
		public static string KeyUsageToStr(TSBSAMLKeyUse U)
		{
			string result = null;
			if (U == TSBSAMLKeyUse.skuEncryption)
				result = "encryption";
			else if (U == TSBSAMLKeyUse.skuSigning)
				result = "signing";
			return result;
		}

		/// <summary>
		/// Accepts only "encryption" or "signing"; anything else throws 725009.
		/// </summary>
		public static TSBSAMLKeyUse StrToKeyUsage(string S)
		{
			TSBSAMLKeyUse result;
			if (SBStrUtils.__Global.StringEquals(S, "encryption"))
				result = TSBSAMLKeyUse.skuEncryption;
			else if (SBStrUtils.__Global.StringEquals(S, "signing"))
				result = TSBSAMLKeyUse.skuSigning;
			else
				throw new EElSAMLError(725009, "Invalid XML element.");
			return result;
		}
	}

	/// <summary>
	/// Exposes the same static helpers under the name Unit.
	/// </summary>
	public class Unit : __Global
	{
	}

	// SAML2 entity descriptor element (SAML 2.0 metadata spec)
	public class TElSAMLEntityDescriptorElement : TElSAMLMetadataRootElement
	{
		protected string FElementName;
		/// <summary>
		/// Set by LoadFromXML when a Signature child exists; when true, SaveToXML asks the
		/// signature handler to protect the output.
		/// </summary>
		protected bool FSigned;
		protected string FID;
		protected DateTime FValidUntil;
		protected string FCacheDuration;
		/// <summary>
		/// Parsed Signature child kept for inspection; it is not used when saving.
		/// </summary>
		protected TElXMLSignature FSignature;
		protected ArrayList FExtensions;
		protected string FEntityID;
		/// <summary>
		/// Excludes FDescriptors in both directions: when an affiliation is loaded, role
		/// descriptors are not read, and when it is set, they are not written.
		/// </summary>
		protected TElSAMLAffiliationDescriptorElement FAffiliationDescriptor;
		/// <summary>
		/// Holds descriptor elements of the six recognized kinds, in document order.
		/// </summary>
		protected ArrayList FDescriptors;
		protected TElSAMLOrganizationElement FOrganization;
		protected ArrayList FContactPersons;
		protected ArrayList FAdditionalMetadataLocations;

		/// <summary>
		/// Resets scalars and frees owned children. The four lists go through FreeList but the
		/// containers stay allocated; Destroy frees those afterwards.
		/// </summary>
		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FEntityID);
			SBUtils.__Global.ReleaseString(ref FID);
			FValidUntil = SBUtils.__Global.EmptyDateTime();
			SBUtils.__Global.ReleaseString(ref FCacheDuration);
			object Obj = FSignature;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FSignature = (TElXMLSignature)Obj;
			FSigned = false;
			Obj = FAffiliationDescriptor;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAffiliationDescriptor = (TElSAMLAffiliationDescriptorElement)Obj;
			Obj = FOrganization;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FOrganization = (TElSAMLOrganizationElement)Obj;
			SBXMLSAMLCore.__Global.FreeList(FExtensions);
			SBXMLSAMLCore.__Global.FreeList(FDescriptors);
			SBXMLSAMLCore.__Global.FreeList(FContactPersons);
			SBXMLSAMLCore.__Global.FreeList(FAdditionalMetadataLocations);
		}

		public TElSAMLEntityDescriptorElement() : base()
		{
			FElementName = "EntityDescriptor";
			FID = SBStrUtils.__Global.EmptyString;
			FEntityID = SBStrUtils.__Global.EmptyString;
			FValidUntil = SBUtils.__Global.EmptyDateTime();
			FCacheDuration = SBStrUtils.__Global.EmptyString;
			FSignature = null;
			FExtensions = new ArrayList();
			FDescriptors = new ArrayList();
			FContactPersons = new ArrayList();
			FAdditionalMetadataLocations = new ArrayList();
		}

		public override void Destroy()
		{
			Cleanup();
			SBUtils.__Global.ReleaseString(ref FElementName);
			object Obj = FExtensions;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FExtensions = (ArrayList)Obj;
			Obj = FDescriptors;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FDescriptors = (ArrayList)Obj;
			Obj = FContactPersons;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FContactPersons = (ArrayList)Obj;
			Obj = FAdditionalMetadataLocations;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FAdditionalMetadataLocations = (ArrayList)Obj;
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// A null element raises 725003; an element with a different local name raises 725009.
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");

			if (Element.LocalName != FElementName)
				throw new EElSAMLError(725009, "Invalid XML element.");

			// Clear runs first, so children from any earlier load are released before new ones are
			// read.
			Clear();
			FXMLElement = Element;

			TElXMLDOMNode E;
			// The Signature is looked up as a direct child in the XML-DSig namespace. With a
			// TElSAMLSignatureHandler installed, Unprotect must succeed or loading stops with an
			// error.
			TElXMLDOMElement E2 = SBXMLSAMLCore.__Global.FindChildElement(Element, "Signature", "http://www.w3.org/2000/09/xmldsig#");
			if (E2 != null)
			{
				FSigned = true;
				FSignature = new TElXMLSignature();
				FSignature.LoadFromXML(E2);
				if (FHandler != null && FHandler is TElSAMLSignatureHandler)
				{
					if (!FHandler.Unprotect(Element.OwnerDocument, Element, out E2))
						throw new EElSAMLError("Element signature is invalid");
				}
			}

			// entityID is mandatory; without it the load fails with 725009.
			E = Element.Attributes.GetNamedItem("entityID");
			if (E != null)
				FEntityID = (E as TElXMLDOMAttr).Value;
			else
				throw new EElSAMLError(725009, "Invalid XML element.");
			E = Element.Attributes.GetNamedItem("validUntil");
			if (E != null)
				FValidUntil = SBXMLUtils.__Global.XMLStringToDateTime((E as TElXMLDOMAttr).Value);
			// cacheDuration is kept as the raw attribute string and is not parsed.
			E = Element.Attributes.GetNamedItem("cacheDuration");
			if (E != null)
				FCacheDuration = (E as TElXMLDOMAttr).Value;
			E = Element.Attributes.GetNamedItem("ID");
			if (E != null)
				FID = (E as TElXMLDOMAttr).Value;

			// Only element children outside the metadata namespace become generic extension
			// entries. Metadata-namespace elements and text nodes inside Extensions are skipped.
			E2 = SBXMLSAMLCore.__Global.FindChildElement(Element, "Extensions", "urn:oasis:names:tc:SAML:2.0:metadata");
			if (E2 != null)
			{
				E = E2.FirstChild;
				while (E != null)
				{
					if (E is TElXMLDOMElement && E.NamespaceURI != "urn:oasis:names:tc:SAML:2.0:metadata")
					{
						TElSAMLElement Ext = new TElSAMLElement();
						Ext.LoadFromXML(E as TElXMLDOMElement);
						FExtensions.Add(Ext);
					}
					E = E.NextSibling;
				}
			}

			// If an AffiliationDescriptor is present, the role descriptor scan below is skipped
			// entirely.
			E2 = SBXMLSAMLCore.__Global.FindChildElement(Element, "AffiliationDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");
			if (E2 != null)
			{
				FAffiliationDescriptor = new TElSAMLAffiliationDescriptorElement();
				FAffiliationDescriptor.LoadFromXML(E2);
			}
			else
			{
				// Walks the direct children and instantiates a typed object for each of six local
				// names in the metadata namespace. Other children, such as Organization, are
				// ignored here.
				E = Element.FirstChild;
				while (E != null)
				{
					if (E is TElXMLDOMElement && E.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata")
					{
						if (E.LocalName == "RoleDescriptor")
						{
							TElSAMLRoleDescriptorElement Dscr = new TElSAMLRoleDescriptorElement();
							Dscr.LoadFromXML(E as TElXMLDOMElement);
							FDescriptors.Add(Dscr);
						}
						else if (E.LocalName == "IDPSSODescriptor")
						{
							TElSAMLIDPSSODescriptorElement Dscr = new TElSAMLIDPSSODescriptorElement();
							Dscr.LoadFromXML(E as TElXMLDOMElement);
							FDescriptors.Add(Dscr);
						}
						else if (E.LocalName == "SPSSODescriptor")
						{
							TElSAMLSPSSODescriptorElement Dscr = new TElSAMLSPSSODescriptorElement();
							Dscr.LoadFromXML(E as TElXMLDOMElement);
							FDescriptors.Add(Dscr);
						}
						else if (E.LocalName == "AuthnAuthorityDescriptor")
						{
							TElSAMLAuthnAuthorityDescriptorElement Dscr = new TElSAMLAuthnAuthorityDescriptorElement();
							Dscr.LoadFromXML(E as TElXMLDOMElement);
							FDescriptors.Add(Dscr);
						}
						else if (E.LocalName == "AttributeAuthorityDescriptor")
						{
							TElSAMLAttributeAuthorityDescriptorElement Dscr = new TElSAMLAttributeAuthorityDescriptorElement();
							Dscr.LoadFromXML(E as TElXMLDOMElement);
							FDescriptors.Add(Dscr);
						}
						else if (E.LocalName == "PDPDescriptor")
						{
							TElSAMLPDPDescriptorElement Dscr = new TElSAMLPDPDescriptorElement();
							Dscr.LoadFromXML(E as TElXMLDOMElement);
							FDescriptors.Add(Dscr);
						}
					}
					E = E.NextSibling;
				}
			}

			E2 = SBXMLSAMLCore.__Global.FindChildElement(Element, "Organization", "urn:oasis:names:tc:SAML:2.0:metadata");
			if (E2 != null)
			{
				FOrganization = new TElSAMLOrganizationElement();
				FOrganization.LoadFromXML(E2);
			}
			// load contact persons
			TElXMLNamespaceMap Mapper = new TElXMLNamespaceMap();
			TElXMLNodeSet Entries = null;
			try
			{
				Mapper.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Entries = Element.SelectNodes("md:ContactPerson", Mapper);
				if (Entries != null)
				{
					for (int i = 0; i <= Entries.Count - 1; i++)
					{
						TElSAMLContactPersonElement CP = new TElSAMLContactPersonElement();
						CP.LoadFromXML(Entries.get_NodeDefault(i) as TElXMLDOMElement);
						FContactPersons.Add(CP);
					}
				}
			}
			finally
			{
				object Obj = Entries;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Entries = (TElXMLNodeSet)Obj;
				Obj = Mapper;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Mapper = (TElXMLNamespaceMap)Obj;
			}
			// load additional metadata locations
			Mapper = new TElXMLNamespaceMap();
			Entries = null;
			try
			{
				Mapper.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Entries = Element.SelectNodes("md:AdditionalMetadataLocation", Mapper);
				if (Entries != null)
				{
					for (int i = 0; i <= Entries.Count - 1; i++)
					{
						TElSAMLAdditionalMetadataLocationElement CP = new TElSAMLAdditionalMetadataLocationElement();
						CP.LoadFromXML(Entries.get_NodeDefault(i) as TElXMLDOMElement);
						FAdditionalMetadataLocations.Add(CP);
					}
				}
			}
			finally
			{
				object Obj = Entries;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Entries = (TElXMLNodeSet)Obj;
				Obj = Mapper;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Mapper = (TElXMLNamespaceMap)Obj;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			// entityID is always written, even when it is empty.
			TElXMLDOMElement result = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", FElementName);
			result.SetAttribute("entityID", FEntityID);
			// validUntil takes precedence over cacheDuration. If both are set, only validUntil is
			// written; cacheDuration is written only when validUntil holds the empty value.
			if (FValidUntil != SBUtils.__Global.EmptyDateTime())
				result.SetAttribute("validUntil", SBXMLSAMLCore.__Global.DateTimeToString(FValidUntil));
			else if (!string.IsNullOrEmpty(FCacheDuration))
				result.SetAttribute("cacheDuration", FCacheDuration);
			if (!string.IsNullOrEmpty(FID))
				result.SetAttribute("ID", FID);

			TElXMLDOMElement E, E2;
			// The Extensions wrapper is emitted only when at least one extension exists.
			if (FExtensions.Count > 0)
			{
				E2 = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "Extensions");
				result.AppendChild(E2);

				for (int i = 0; i <= FExtensions.Count - 1; i++)
				{
					E = (FExtensions[i] as TElSAMLElement).SaveToXML(Document);
					E2.AppendChild(E);
				}
			}
			// Writes either the affiliation or the role descriptors, never both, matching the
			// choice made in LoadFromXML.
			if (FAffiliationDescriptor != null)
			{
				E = FAffiliationDescriptor.SaveToXML(Document);
				result.AppendChild(E);
			}
			else
				for (int i = 0; i <= FDescriptors.Count - 1; i++)
				{
					E = (FDescriptors[i] as TElSAMLElement).SaveToXML(Document);
					result.AppendChild(E);
				}
			if (FOrganization != null)
			{
				E = FOrganization.SaveToXML(Document);
				result.AppendChild(E);
			}
			for (int i = 0; i <= FContactPersons.Count - 1; i++)
			{
				E = (FContactPersons[i] as TElSAMLElement).SaveToXML(Document);
				result.AppendChild(E);
			}

			for (int i = 0; i <= FAdditionalMetadataLocations.Count - 1; i++)
			{
				E = (FAdditionalMetadataLocations[i] as TElSAMLElement).SaveToXML(Document);
				result.AppendChild(E);
			}

			// Protect runs last, after every child has been appended, so the handler receives the
			// finished element.
			if (FSigned && FHandler != null && FHandler is TElSAMLSignatureHandler)
				FHandler.Protect(Document, result);

			return result;
		}

		/// <summary>
		/// Setting this to true requests signing on the next save, provided a
		/// TElSAMLSignatureHandler is installed.
		/// </summary>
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

		public DateTime ValidUntil
		{
			get { return FValidUntil; }
			set { FValidUntil = value; }
		}

		public string CacheDuration
		{
			get { return FCacheDuration; }
			set { FCacheDuration = value; }
		}

		public TElXMLSignature Signature
		{
			get { return FSignature; }
		}

		/// <summary>
		/// Read-only list access: callers add or remove items, and the element frees them in
		/// Cleanup.
		/// </summary>
		public ArrayList Extensions
		{
			get { return FExtensions; }
		}

		public string EntityID
		{
			get { return FEntityID; }
			set { FEntityID = value; }
		}

		public TElSAMLAffiliationDescriptorElement AffiliationDescriptor
		{
			get { return FAffiliationDescriptor; }
			set { FAffiliationDescriptor = value; }
		}

		public ArrayList Descriptors
		{
			get { return FDescriptors; }
		}

		public TElSAMLOrganizationElement Organization
		{
			get { return FOrganization; }
			set { FOrganization = value; }
		}

		public ArrayList ContactPersons
		{
			get { return FContactPersons; }
		}

		public ArrayList AdditionalMetadataLocations
		{
			get { return FAdditionalMetadataLocations; }
		}
	}
}
