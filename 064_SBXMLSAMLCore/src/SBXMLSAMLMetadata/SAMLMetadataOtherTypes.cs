/*
 * Maps several SAML 2.0 metadata elements to and from an XML DOM. They are an additional metadata
 * location, endpoint kinds that differ only in their element name, the SSO descriptor base and the
 * identity-provider descriptor built on it, requested attributes and localized service names.
 * LoadFromXML reads attributes and selects children in the metadata namespace into typed lists or
 * string lists, and SaveToXML starts from the base element and appends children in a fixed order.
 * Each class's private Cleanup is shared by Clear and Destroy, and Destroy also frees the list
 * containers, so an instance is not usable after it.
 */
using SBXMLCore;
using SBStringList;
using SBStrUtils;
using SBUtils;
using SBXMLSAMLCore;

namespace SBXMLSAMLMetadata
{
	/// <summary>
	/// Reads and writes an AdditionalMetadataLocation element, which has a required namespace
	/// attribute plus a location held in the element's text.
	/// </summary>
	public class TElSAMLAdditionalMetadataLocationElement : TElSAMLElement
	{
		/// <summary>
		/// Holds the namespace attribute; it is empty after construction and after a Clear.
		/// </summary>
		protected string FNamespace;

		/// <summary>
		/// Called by both Destroy and Clear; LoadFromXML goes through Clear, so the previous
		/// namespace is dropped before each load.
		/// </summary>
		private void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FNamespace);
		}

		public TElSAMLAdditionalMetadataLocationElement() : base()
		{
			FNamespace = SBStrUtils.__Global.EmptyString;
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
		/// Only the local name is compared, so an element with this name in any namespace passes.
		/// Clear runs and FXMLElement is set before the namespace attribute is read, so a missing
		/// attribute throws 725009 and leaves the element referenced with an empty namespace.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode ItemNode;

			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");

			if (Element.LocalName != "AdditionalMetadataLocation")
				throw new EElSAMLError(725009, "Invalid XML element.");

			Clear();
			FXMLElement = Element;

			ItemNode = Element.Attributes.GetNamedItem("namespace");
			if (ItemNode != null)
				FNamespace = ((TElXMLDOMAttr)ItemNode).Value;
			else
				throw new EElSAMLError(725009, "Invalid XML element.");
		}

		/// <summary>
		/// The namespace attribute and the loaded location URI are written; the Formatter argument
		/// is not used.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			// A new element in the metadata namespace is built on every call rather than reusing
			// the loaded one.
			TElXMLDOMElement СurElement = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "AdditionalMetadataLocation");
			СurElement.SetAttribute("namespace", FNamespace);
			// Text is copied only from a loaded element, so an instance filled only through
			// _Namespace is saved with the attribute and no location text.
			if (FXMLElement != null)
				СurElement.TextContent = FXMLElement.TextContent;

			return СurElement;
		}

		/// <summary>
		/// The value set here is what SaveToXML writes as the namespace attribute.
		/// </summary>
		public string _Namespace { get { return FNamespace; } set { FNamespace = value; } }

		/// <summary>
		/// Has no setter; the location text on save comes only from the element given to
		/// LoadFromXML.
		/// </summary>
		public string URI { get { return GetTextValue(); } }
	}

	/// <summary>
	/// Differs from TElSAMLIndexedEndpointType only by the element name stored in FElementName; its
	/// index can be overwritten by the owning descriptor's AutoAssignIndexes on save.
	/// </summary>
	public class TElSAMLArtifactResolutionServiceElement : TElSAMLIndexedEndpointType
	{
		public TElSAMLArtifactResolutionServiceElement() : base()
		{
			FElementName = "ArtifactResolutionService";
		}

		public override void Destroy()
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Plain endpoint whose only change from TElSAMLEndpointType is the element name.
	/// </summary>
	public class TElSAMLSingleLogoutServiceElement : TElSAMLEndpointType
	{
		public TElSAMLSingleLogoutServiceElement() : base()
		{
			FElementName = "SingleLogoutService";
		}

		public override void Destroy()
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Plain endpoint whose only change from TElSAMLEndpointType is the element name.
	/// </summary>
	public class TElSAMLManageNameIDServiceElement : TElSAMLEndpointType
	{
		public TElSAMLManageNameIDServiceElement() : base()
		{
			FElementName = "ManageNameIDService";
		}

		public override void Destroy()
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Plain endpoint that TElSAMLIDPSSODescriptorElement requires at least one of, both on load
	/// and on save.
	/// </summary>
	public class TElSAMLSingleSignOnServiceElement : TElSAMLEndpointType
	{
		public TElSAMLSingleSignOnServiceElement() : base()
		{
			FElementName = "SingleSignOnService";
		}

		public override void Destroy()
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Plain endpoint whose only change from TElSAMLEndpointType is the element name.
	/// </summary>
	public class TElSAMLNameIDMappingServiceElement : TElSAMLEndpointType
	{
		public TElSAMLNameIDMappingServiceElement() : base()
		{
			FElementName = "NameIDMappingService";
		}

		public override void Destroy()
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Adds to the role descriptor the endpoint lists and name ID formats common to SSO
	/// descriptors, and is extended by the identity-provider descriptor below.
	/// </summary>
	public class TElSAMLSSODescriptorType : TElSAMLRoleDescriptorElement
	{
		/// <summary>
		/// Each list holds objects of the matching service class; SaveToXML casts every item
		/// explicitly, so an item of another type raises InvalidCastException during save.
		/// </summary>
		protected System.Collections.ArrayList FArtifactResolutionServices;
		protected System.Collections.ArrayList FSingleLogoutServices;
		protected System.Collections.ArrayList FManageNameIDServices;
		/// <summary>
		/// Name ID formats are kept as plain strings, one per NameIDFormat child, not as element
		/// objects.
		/// </summary>
		protected TElStringList FNameIDFormats;
		/// <summary>
		/// True by default; when set, SaveToXML overwrites each artifact resolution service's index
		/// with its 1-based list position.
		/// </summary>
		protected bool FAutoAssignIndexes;

		/// <summary>
		/// Passes the endpoint lists to FreeList and empties the formats, but keeps the containers,
		/// so the object stays usable after Clear.
		/// </summary>
		private void Cleanup()
		{
			SBXMLSAMLCore.__Global.FreeList(FArtifactResolutionServices);
			SBXMLSAMLCore.__Global.FreeList(FSingleLogoutServices);
			SBXMLSAMLCore.__Global.FreeList(FManageNameIDServices);
			FNameIDFormats.Clear();
		}

		public TElSAMLSSODescriptorType() : base()
		{
			FArtifactResolutionServices = new System.Collections.ArrayList();
			FSingleLogoutServices = new System.Collections.ArrayList();
			FManageNameIDServices = new System.Collections.ArrayList();
			FNameIDFormats = new TElStringList();
			FAutoAssignIndexes = true;
		}

		/// <summary>
		/// Cleanup must run first, while the containers still exist. The temporary object variable
		/// is needed because a typed field cannot be passed as a ref object argument; each field
		/// ends up null.
		/// </summary>
		public override void Destroy()
		{
			Cleanup();
			object tmpRef = FArtifactResolutionServices;
			SBUtils.__Global.FreeAndNil(ref tmpRef);
			FArtifactResolutionServices = (System.Collections.ArrayList)tmpRef;
			tmpRef = FSingleLogoutServices;
			SBUtils.__Global.FreeAndNil(ref tmpRef);
			FSingleLogoutServices = (System.Collections.ArrayList)tmpRef;
			tmpRef = FManageNameIDServices;
			SBUtils.__Global.FreeAndNil(ref tmpRef);
			FManageNameIDServices = (System.Collections.ArrayList)tmpRef;
			tmpRef = FNameIDFormats;
			SBUtils.__Global.FreeAndNil(ref tmpRef);
			FNameIDFormats = (TElStringList)tmpRef;
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();

			base.Clear();
		}

		/// <summary>
		/// The base load runs first, then four passes each select one child name and append
		/// results. Lists are appended to, so repeated loads rely on the lists being empty
		/// beforehand.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			base.LoadFromXML(Element);

			TElSAMLElement NewElement;
			TElXMLNodeSet Services = null;
			// A fresh namespace map binds the prefix "md" for the query, and the finally block
			// frees both the map and the node set even if a child fails to load.
			TElXMLNamespaceMap NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Services = Element.SelectNodes("md:ArtifactResolutionService", NamespaceMap);
				if (Services != null)
				{
					// Loop idiom used throughout: with Count 3, index1 becomes 2, then 3, and i
					// runs 0, 1, 2. With Count 0 the test 0 <= -1 fails and the body is skipped.
					int index1 = Services.Count - 1;
					int i = 0;
					if (i <= index1)
					{
						index1++;
						do
						{
							NewElement = new TElSAMLArtifactResolutionServiceElement();
							NewElement.LoadFromXML(Services.get_NodeDefault(i) as TElXMLDOMElement);
							// A child is added only after its own load succeeds; if one throws,
							// the ones before it stay in the list and the exception passes out
							// through the finally block.
							FArtifactResolutionServices.Add(NewElement);
							i++;
						}
						while (i != index1);
					}
				}
			}
			finally
			{
				object tmpRef = Services;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				Services = (TElXMLNodeSet)tmpRef;
				tmpRef = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				NamespaceMap = (TElXMLNamespaceMap)tmpRef;
			}

			// A new map is needed because the previous one was freed and set to null in the
			// finally block.
			NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Services = Element.SelectNodes("md:SingleLogoutService", NamespaceMap);
				if (Services != null)
				{
					int index1 = Services.Count - 1;
					int i = 0;
					if (i <= index1)
					{
						index1++;
						do
						{
							NewElement = new TElSAMLSingleLogoutServiceElement();
							NewElement.LoadFromXML(Services.get_NodeDefault(i) as TElXMLDOMElement);
							FSingleLogoutServices.Add(NewElement);
							i++;
						}
						while (i != index1);
					}
				}
			}
			finally
			{
				object tmpRef = Services;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				Services = (TElXMLNodeSet)tmpRef;
				tmpRef = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				NamespaceMap = (TElXMLNamespaceMap)tmpRef;
			}

			NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Services = Element.SelectNodes("md:ManageNameIDService", NamespaceMap);
				if (Services != null)
				{
					int index1 = Services.Count - 1;
					int i = 0;
					if (i <= index1)
					{
						index1++;
						do
						{
							NewElement = new TElSAMLManageNameIDServiceElement();
							NewElement.LoadFromXML(Services.get_NodeDefault(i) as TElXMLDOMElement);
							FManageNameIDServices.Add(NewElement);
							i++;
						}
						while (i != index1);
					}
				}
			}
			finally
			{
				object tmpRef = Services;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				Services = (TElXMLNodeSet)tmpRef;
				tmpRef = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				NamespaceMap = (TElXMLNamespaceMap)tmpRef;
			}

			NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Services = Element.SelectNodes("md:NameIDFormat", NamespaceMap);
				if (Services != null)
				{
					int index1 = Services.Count - 1;
					int i = 0;
					if (i <= index1)
					{
						index1++;
						do
						{
							// Only the text content of each NameIDFormat element is kept.
							FNameIDFormats.Add((Services.get_NodeDefault(i) as TElXMLDOMElement).TextContent);
							i++;
						}
						while (i != index1);
					}
				}
			}
			finally
			{
				object tmpRef = Services;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				Services = (TElXMLNodeSet)tmpRef;
				tmpRef = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				NamespaceMap = (TElXMLNamespaceMap)tmpRef;
			}
		}

		/// <summary>
		/// Children are appended after whatever the base element contains, in the order artifact
		/// resolution, single logout, manage name ID, then name ID formats.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement СurElement, Result;

			int i;

			Result = base.SaveToXML(Document, Formatter);
			int index2 = FArtifactResolutionServices.Count - 1;
			i = 0;
			if (i <= index2)
			{
				index2++;
				do
				{
					// Changes the stored objects themselves, so the new indexes remain after the
					// save. For example, three services are saved with indexes 1, 2 and 3 whatever
					// they held before; with the flag off, each keeps its own index.
					if (FAutoAssignIndexes)
						((TElSAMLArtifactResolutionServiceElement)FArtifactResolutionServices[i])._Index = i + 1;
					СurElement = ((TElSAMLArtifactResolutionServiceElement)FArtifactResolutionServices[i]).SaveToXML(Document);
					Result.AppendChild(СurElement);
					i++;
				}
				while (i != index2);
			}

			index2 = FSingleLogoutServices.Count - 1;
			i = 0;
			if (i <= index2)
			{
				index2++;
				do
				{
					СurElement = ((TElSAMLSingleLogoutServiceElement)FSingleLogoutServices[i]).SaveToXML(Document);
					Result.AppendChild(СurElement);
					i++;
				}
				while (i != index2);
			}

			index2 = FManageNameIDServices.Count - 1;
			i = 0;
			if (i <= index2)
			{
				index2++;
				do
				{
					СurElement = ((TElSAMLManageNameIDServiceElement)FManageNameIDServices[i]).SaveToXML(Document);
					Result.AppendChild(СurElement);
					i++;
				}
				while (i != index2);
			}

			index2 = FNameIDFormats.Count - 1;
			i = 0;
			if (i <= index2)
			{
				index2++;
				do
				{
					// Every string in FNameIDFormats becomes its own NameIDFormat element in the
					// metadata namespace.
					СurElement = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "NameIDFormat");
					СurElement.TextContent = FNameIDFormats.get_Strings(i);
					Result.AppendChild(СurElement);
					i++;
				}
				while (i != index2);
			}

			return Result;
		}

		/// <summary>
		/// This and the next three properties return the live containers, so callers add or remove
		/// items directly and must keep item types matching the save casts.
		/// </summary>
		public System.Collections.ArrayList ArtifactResolutionServices { get { return FArtifactResolutionServices; } }

		public System.Collections.ArrayList SingleLogoutServices { get { return FSingleLogoutServices; } }

		public System.Collections.ArrayList ManageNameIDService { get { return FManageNameIDServices; } }

		public TElStringList NameIDFormats { get { return FNameIDFormats; } }

		/// <summary>
		/// Turn off to keep indexes set by the caller or read from XML when saving.
		/// </summary>
		public bool AutoAssignIndexes { get { return FAutoAssignIndexes; } set { FAutoAssignIndexes = value; } }
	}

	/// <summary>
	/// Identity-provider SSO descriptor: adds the signing-request flag, single sign-on, name ID
	/// mapping and assertion ID request services, attribute profiles and attributes.
	/// </summary>
	public class TElSAMLIDPSSODescriptorElement : TElSAMLSSODescriptorType
	{
		protected bool FWantAuthnRequestsSigned;
		/// <summary>
		/// Tracks whether WantAuthnRequestsSigned is present; the attribute is written only when
		/// this is true, whatever FWantAuthnRequestsSigned holds.
		/// </summary>
		protected bool FUseWantAuthnRequestsSigned;
		protected System.Collections.ArrayList FSingleSignOnServices;
		protected System.Collections.ArrayList FNameIDMappingServices;
		protected System.Collections.ArrayList FAssertionIDRequestServices;
		protected TElStringList FAttributeProfiles;
		protected System.Collections.ArrayList FAttributes;

		/// <summary>
		/// Resets both flags, so after Clear the attribute is omitted on save until
		/// UseWantAuthnRequestsSigned is set again.
		/// </summary>
		private void Cleanup()
		{
			FWantAuthnRequestsSigned = false;
			FUseWantAuthnRequestsSigned = false;
			SBXMLSAMLCore.__Global.FreeList(FSingleSignOnServices);
			SBXMLSAMLCore.__Global.FreeList(FNameIDMappingServices);
			SBXMLSAMLCore.__Global.FreeList(FAssertionIDRequestServices);
			SBXMLSAMLCore.__Global.FreeList(FAttributes);
			FAttributeProfiles.Clear();
		}

		/// <summary>
		/// FWantAuthnRequestsSigned keeps the default false of a bool field.
		/// </summary>
		public TElSAMLIDPSSODescriptorElement() : base()
		{
			FElementName = "IDPSSODescriptor";
			FUseWantAuthnRequestsSigned = false;
			FUseWantAuthnRequestsSigned = false;
			FSingleSignOnServices = new System.Collections.ArrayList();
			FNameIDMappingServices = new System.Collections.ArrayList();
			FAssertionIDRequestServices = new System.Collections.ArrayList();
			FAttributeProfiles = new TElStringList();
			FAttributes = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Like the base Destroy it empties, then frees and sets to null each container. It also
		/// releases FElementName before the base Destroy runs.
		/// </summary>
		public override void Destroy()
		{
			Cleanup();
			object tmpRef = FSingleSignOnServices;
			SBUtils.__Global.FreeAndNil(ref tmpRef);
			FSingleSignOnServices = (System.Collections.ArrayList)tmpRef;
			tmpRef = FNameIDMappingServices;
			SBUtils.__Global.FreeAndNil(ref tmpRef);
			FNameIDMappingServices = (System.Collections.ArrayList)tmpRef;
			tmpRef = FAssertionIDRequestServices;
			SBUtils.__Global.FreeAndNil(ref tmpRef);
			FAssertionIDRequestServices = (System.Collections.ArrayList)tmpRef;
			tmpRef = FAttributeProfiles;
			SBUtils.__Global.FreeAndNil(ref tmpRef);
			FAttributeProfiles = (TElStringList)tmpRef;
			tmpRef = FAttributes;
			SBUtils.__Global.FreeAndNil(ref tmpRef);
			FAttributes = (System.Collections.ArrayList)tmpRef;
			SBUtils.__Global.ReleaseString(ref FElementName);
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		/// <summary>
		/// Runs the inherited load first, then reads the attribute and five child kinds, each in
		/// its own namespace-map block.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElSAMLElement NewElement;
			TElXMLDOMNode ItemNode;

			base.LoadFromXML(Element);

			ItemNode = Element.Attributes.GetNamedItem("WantAuthnRequestsSigned");
			if (ItemNode != null)
			{
				// A present attribute sets both the value and the flag, so a loaded descriptor
				// writes the attribute back on save.
				FWantAuthnRequestsSigned = SBXMLSAMLCore.__Global.XMLStrToBool(((TElXMLDOMAttr)ItemNode).Value);
				FUseWantAuthnRequestsSigned = true;
			}

			TElXMLNodeSet Services = null;
			TElXMLNamespaceMap NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Services = Element.SelectNodes("md:SingleSignOnService", NamespaceMap);
				if (Services != null)
				{
					int index1 = Services.Count - 1;
					int i = 0;
					if (i <= index1)
					{
						index1++;
						do
						{
							NewElement = new TElSAMLSingleSignOnServiceElement();
							NewElement.LoadFromXML(Services.get_NodeDefault(i) as TElXMLDOMElement);
							FSingleSignOnServices.Add(NewElement);
							i++;
						}
						while (i != index1);
					}
				}
			}
			finally
			{
				object tmpRef = Services;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				Services = (TElXMLNodeSet)tmpRef;
				tmpRef = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				NamespaceMap = (TElXMLNamespaceMap)tmpRef;
			}

			// At least one SingleSignOnService is required. Without one, the remaining kinds are
			// not read and 725009 is thrown after the inherited data has already been loaded.
			if (FSingleSignOnServices.Count < 1)
				throw new EElSAMLError(725009, "Invalid XML element.");

			NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Services = Element.SelectNodes("md:AssertionIDRequestService", NamespaceMap);
				if (Services != null)
				{
					int index1 = Services.Count - 1;
					int i = 0;
					if (i <= index1)
					{
						index1++;
						do
						{
							NewElement = new TElSAMLAssertionIDRequestServiceElement();
							NewElement.LoadFromXML(Services.get_NodeDefault(i) as TElXMLDOMElement);
							FAssertionIDRequestServices.Add(NewElement);
							i++;
						}
						while (i != index1);
					}
				}
			}
			finally
			{
				object tmpRef = Services;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				Services = (TElXMLNodeSet)tmpRef;
				tmpRef = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				NamespaceMap = (TElXMLNamespaceMap)tmpRef;
			}

			NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Services = Element.SelectNodes("md:NameIDMappingService", NamespaceMap);
				if (Services != null)
				{
					int index1 = Services.Count - 1;
					int i = 0;
					if (i <= index1)
					{
						index1++;
						do
						{
							NewElement = new TElSAMLNameIDMappingServiceElement();
							NewElement.LoadFromXML(Services.get_NodeDefault(i) as TElXMLDOMElement);
							FNameIDMappingServices.Add(NewElement);
							i++;
						}
						while (i != index1);
					}
				}
			}
			finally
			{
				object tmpRef = Services;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				Services = (TElXMLNodeSet)tmpRef;
				tmpRef = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				NamespaceMap = (TElXMLNamespaceMap)tmpRef;
			}

			NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				NamespaceMap.AddNamespace("md", "urn:oasis:names:tc:SAML:2.0:metadata");
				Services = Element.SelectNodes("md:AttributeProfile", NamespaceMap);
				if (Services != null)
				{
					int index1 = Services.Count - 1;
					int i = 0;
					if (i <= index1)
					{
						index1++;
						do
						{
							FAttributeProfiles.Add((Services.get_NodeDefault(i) as TElXMLDOMElement).TextContent);
							i++;
						}
						while (i != index1);
					}
				}
			}
			finally
			{
				object tmpRef = Services;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				Services = (TElXMLNodeSet)tmpRef;
				tmpRef = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				NamespaceMap = (TElXMLNamespaceMap)tmpRef;
			}

			NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				// Attributes are looked up in the assertion namespace under the prefix "saml", not
				// in the metadata namespace used by the other children.
				NamespaceMap.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
				Services = Element.SelectNodes("saml:Attribute", NamespaceMap);
				if (Services != null)
				{
					int index1 = Services.Count - 1;
					int i = 0;
					if (i <= index1)
					{
						index1++;
						do
						{
							NewElement = new TElSAMLAttributeElement();
							NewElement.LoadFromXML(Services.get_NodeDefault(i) as TElXMLDOMElement);
							FAttributes.Add(NewElement);
							i++;
						}
						while (i != index1);
					}
				}
			}
			finally
			{
				object tmpRef = Services;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				Services = (TElXMLNodeSet)tmpRef;
				tmpRef = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref tmpRef);
				NamespaceMap = (TElXMLNamespaceMap)tmpRef;
			}
		}

		/// <summary>
		/// After the inherited children come single sign-on, name ID mapping and assertion ID
		/// request services, then attribute profiles and attributes, in the metadata schema's order.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement СurElement, Result;
			int i;

			Result = base.SaveToXML(Document, Formatter);

			// Set on the element returned by the base, after the inherited children have been
			// appended.
			if (FUseWantAuthnRequestsSigned)
				Result.SetAttribute("WantAuthnRequestsSigned", SBXMLSAMLCore.__Global.BoolToXMLStr(FWantAuthnRequestsSigned));

			// The same one-service rule as on load. The exception comes after the base element has
			// been built and the attribute set, so nothing is returned.
			if (FSingleSignOnServices.Count < 1)
				throw new EElSAMLError(725009, "Invalid XML element.");

			int index2 = FSingleSignOnServices.Count - 1;
			i = 0;
			if (i <= index2)
			{
				index2++;
				do
				{
					СurElement = ((TElSAMLSingleSignOnServiceElement)FSingleSignOnServices[i]).SaveToXML(Document);
					Result.AppendChild(СurElement);
					i++;
				}
				while (i != index2);
			}

			index2 = FNameIDMappingServices.Count - 1;
			i = 0;
			if (i <= index2)
			{
				index2++;
				do
				{
					СurElement = ((TElSAMLNameIDMappingServiceElement)FNameIDMappingServices[i]).SaveToXML(Document);
					Result.AppendChild(СurElement);
					i++;
				}
				while (i != index2);
			}

			index2 = FAssertionIDRequestServices.Count - 1;
			i = 0;
			if (i <= index2)
			{
				index2++;
				do
				{
					СurElement = ((TElSAMLAssertionIDRequestServiceElement)FAssertionIDRequestServices[i]).SaveToXML(Document);
					Result.AppendChild(СurElement);
					i++;
				}
				while (i != index2);
			}

			index2 = FAttributeProfiles.Count - 1;
			i = 0;
			if (i <= index2)
			{
				index2++;
				do
				{
					СurElement = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "AttributeProfile");
					СurElement.TextContent = FAttributeProfiles.get_Strings(i);
					Result.AppendChild(СurElement);
					i++;
				}
				while (i != index2);
			}

			index2 = FAttributes.Count - 1;
			i = 0;
			if (i <= index2)
			{
				index2++;
				do
				{
					СurElement = ((TElSAMLAttributeElement)FAttributes[i]).SaveToXML(Document);
					Result.AppendChild(СurElement);
					i++;
				}
				while (i != index2);
			}

			return Result;
		}

		/// <summary>
		/// Changing only this value does not affect output unless UseWantAuthnRequestsSigned is
		/// true.
		/// </summary>
		public bool WantAuthnRequestsSigned { get { return FWantAuthnRequestsSigned; } set { FWantAuthnRequestsSigned = value; } }

		public bool UseWantAuthnRequestsSigned { get { return FUseWantAuthnRequestsSigned; } set { FUseWantAuthnRequestsSigned = value; } }

		public System.Collections.ArrayList SingleSignOnServices { get { return FSingleSignOnServices; } }

		public System.Collections.ArrayList NameIDMappingServices { get { return FNameIDMappingServices; } }

		public System.Collections.ArrayList AssertionIDRequestServices { get { return FAssertionIDRequestServices; } }

		public TElStringList AttributeProfiles { get { return FAttributeProfiles; } }

		public System.Collections.ArrayList Attributes { get { return FAttributes; } }
	}

	/// <summary>
	/// Indexed endpoint whose only change from TElSAMLIndexedEndpointType is the element name.
	/// </summary>
	public class TElSAMLAssertionConsumerServiceElement : TElSAMLIndexedEndpointType
	{
		public TElSAMLAssertionConsumerServiceElement() : base()
		{
			FElementName = "AssertionConsumerService";
		}

		public override void Destroy()
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Its own load and save handle only the isRequired and Name attributes, on top of
	/// TElSAMLAttributeType.
	/// </summary>
	public class TElSAMLRequestedAttributeElement : TElSAMLAttributeType
	{
		protected bool FIsRequired;
		/// <summary>
		/// Set when isRequired was present on load; only then is the attribute written on save.
		/// </summary>
		protected bool FUseIsRequired;
		/// <summary>
		/// Empty after construction; an empty or null name is left out on save.
		/// </summary>
		protected string FName;

		private void Cleanup()
		{
			FIsRequired = false;
			FUseIsRequired = false;
			SBUtils.__Global.ReleaseString(ref FName);
		}

		public TElSAMLRequestedAttributeElement() : base()
		{
			FIsRequired = false;
			FUseIsRequired = false;
			FName = SBStrUtils.__Global.EmptyString;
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
		/// Clear runs before FXMLElement is set, so a failed name check leaves the previous data in
		/// place, while a passed check always starts from reset fields.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode ItemNode;
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");

			if (Element.LocalName != "RequestedAttribute")
				throw new EElSAMLError(725009, "Invalid XML element.");

			Clear();
			FXMLElement = Element;

			ItemNode = Element.Attributes.GetNamedItem("isRequired");
			if (ItemNode != null)
			{
				FIsRequired = SBXMLSAMLCore.__Global.XMLStrToBool(((TElXMLDOMAttr)ItemNode).Value);
				FUseIsRequired = true;
			}

			// Name is optional here; a missing attribute leaves FName as Cleanup left it, with no
			// error.
			ItemNode = Element.Attributes.GetNamedItem("Name");
			if (ItemNode != null)
				FName = ((TElXMLDOMAttr)ItemNode).Value;
		}

		/// <summary>
		/// Builds a fresh RequestedAttribute element in the metadata namespace; the Formatter
		/// argument is not used.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement СurElement = SBXMLSAMLCore.__Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:metadata", "RequestedAttribute");
			if (FUseIsRequired)
				СurElement.SetAttribute("isRequired", SBXMLSAMLCore.__Global.BoolToXMLStr(FIsRequired));
			// The length test treats null and empty alike. For example, FName "" writes no Name
			// attribute, while "mail" writes Name="mail".
			if ((FName != null ? FName.Length : 0) > 0)
				СurElement.SetAttribute("Name", FName);

			return СurElement;
		}

		public bool IsRequired { get { return FIsRequired; } set { FIsRequired = value; } }

		/// <summary>
		/// Set to true to have IsRequired written on save, even when it is false.
		/// </summary>
		public bool UseIsRequired { get { return FUseIsRequired; } set { FUseIsRequired = value; } }

		public string Name { get { return FName; } set { FName = value; } }
	}

	/// <summary>
	/// Localized name element that takes everything from TElSAMLLocalizedNameType except its
	/// element name.
	/// </summary>
	public class TElSAMLServiceNameElement : TElSAMLLocalizedNameType
	{
		public TElSAMLServiceNameElement() : base()
		{
			FElementName = "ServiceName";
		}

		public override void Destroy()
		{
			base.Destroy();
		}
	}

	/// <summary>
	/// Localized description element that takes everything from TElSAMLLocalizedNameType except its
	/// element name.
	/// </summary>
	public class TElSAMLServiceDescriptionElement : TElSAMLLocalizedNameType
	{
		public TElSAMLServiceDescriptionElement() : base()
		{
			FElementName = "ServiceDescription";
		}

		public override void Destroy()
		{
			base.Destroy();
		}
	}
}
