/*
 * Models a SignerRole element that carries two owned lists: claimed roles as any-type entries and
 * certified roles as encapsulated PKI data entries. The constructor creates both lists, Clear
 * empties them and Destroy frees them. LoadFromXML clears the object, then reads the ClaimedRoles
 * and CertifiedRoles wrapper elements and adds one entry for each matching child. SaveToXML writes
 * each wrapper only when its list has entries. Whether the role counts as empty depends only on
 * the two list counts.
 */
using System;
using SBXMLCore;
using SBASN1Tree;
using SBASN1;
using SBUtils;
using SBStrUtils;
using SBX509;
using SBPKCS7;
using SBXMLDefs;
using SBHTTPSClient;
using SBTSPClient;
using TimeSpan = System.TimeSpan;
using SBOCSPCommon;
using SBXMLSec;

namespace SBXMLAdES
{
	public class TElXMLSignerRole : TElXMLAdESElement
	{
		/// <summary>
		/// Owned lists created in the constructor and not replaced until Destroy frees them and
		/// sets them to null.
		/// </summary>
		protected TElXMLClaimedRolesList FClaimedRoles;
		protected TElXMLCertifiedRolesList FCertifiedRoles;
		
		public TElXMLSignerRole(short AVersion) : this(AVersion, "SignerRole", false) {}
		
		public TElXMLSignerRole(short AVersion, string AName) : this(AVersion, AName, false) {}
		
		public TElXMLSignerRole(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FClaimedRoles = new TElXMLClaimedRolesList();
			FCertifiedRoles = new TElXMLCertifiedRolesList();
		}
		
		public override void Destroy()
		{
			object __tempVar__ = FClaimedRoles; SBUtils.__Global.FreeAndNil(ref __tempVar__); FClaimedRoles = (TElXMLClaimedRolesList)__tempVar__;
			object __tempVar__1 = FCertifiedRoles; SBUtils.__Global.FreeAndNil(ref __tempVar__1); FCertifiedRoles = (TElXMLCertifiedRolesList)__tempVar__1;
			base.Destroy();
		}
		public override void Assign(TElXMLAdESElement Source)
		{
			// Other types are rejected. The lists are copied as new entries built with this
			// object's own version, not the source's.
			if (!(Source is TElXMLSignerRole))
				throw new EElXMLAdESError(726275, "Invalid type cast");

			base.Assign(Source);
			FClaimedRoles.Assign((Source as TElXMLSignerRole).FClaimedRoles, FVersion);
			FCertifiedRoles.Assign((Source as TElXMLSignerRole).FCertifiedRoles, FVersion);
		}
		
		public override void Clear()
		{
			base.Clear();
			FClaimedRoles.Clear();
			FCertifiedRoles.Clear();
		}
		
		public override bool IsEmpty()
		{
			// Ignores base state: the role is empty when both lists have no entries.
			return FClaimedRoles.Count == 0 && FCertifiedRoles.Count == 0;
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clear runs before the checks, so a rejected element still empties both lists. Name
			// matching ignores case, while the namespace must match exactly.
			Clear();
			if (Element == null)
				throw new EElXMLAdESError(725003, "No XML element available.");

			if (!(Element is TElXMLDOMElement) || SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName) || Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError(725009, "Invalid XML element.");

			FXMLElement = Element;
			TElXMLDOMElement TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "ClaimedRoles", FNamespaceURI);
			if (TmpElement != null)
			{
				// Walks every child node. Text, comments and elements with other names are
				// skipped; local names are compared in lower case.
				TElXMLDOMNode Node = TmpElement.FirstChild;
				while (true)
				{
					if (Node == null)
						break;
					if (Node.NodeType == TDOMNodeType.ntElement && SBStrUtils.__Global.StringToLowerInvariant(Node.LocalName) == "claimedrole")
					{
						TElXMLClaimedRole ClaimedRole = new TElXMLClaimedRole(FVersion);
						// If an entry fails to load, it is freed and the exception propagates;
						// entries added before it stay in the list.
						try
						{
							((TElXMLAnyType)ClaimedRole).LoadFromXML(Node as TElXMLDOMElement);
							FClaimedRoles.Add(ClaimedRole);
						}
						catch (System.Exception)
						{
							object __tempVar__ = ClaimedRole; SBUtils.__Global.FreeAndNil(ref __tempVar__); ClaimedRole = (TElXMLClaimedRole)__tempVar__;
							throw;
						}
					}

					Node = Node.NextSibling;
				}
			}

			TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertifiedRoles", FNamespaceURI);
			if (TmpElement != null)
			{
				TElXMLDOMNode Node = TmpElement.FirstChild;
				while (true)
				{
					if (Node == null)
						break;
					if (Node.NodeType == TDOMNodeType.ntElement && SBStrUtils.__Global.StringToLowerInvariant(Node.LocalName) == "certifiedrole")
					{
						// Certified roles are loaded through the TElXMLEncapsulatedPKIData path,
						// with the same skip-and-free handling as claimed roles.
						TElXMLCertifiedRole CertifiedRole = new TElXMLCertifiedRole(FVersion);
						try
						{
							((TElXMLEncapsulatedPKIData)CertifiedRole).LoadFromXML(Node as TElXMLDOMElement);
							FCertifiedRoles.Add(CertifiedRole);
						}
						catch (System.Exception)
						{
							object __tempVar__ = CertifiedRole; SBUtils.__Global.FreeAndNil(ref __tempVar__); CertifiedRole = (TElXMLCertifiedRole)__tempVar__;
							throw;
						}
					}

					Node = Node.NextSibling;
				}
			}
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError(725002, "No XML document available.");

			TElXMLDOMElement xresult = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = xresult;
			// The ClaimedRoles wrapper is written only when the list has entries. With a
			// formatter, Push(xresult) before the items and Pop after them bracket the item
			// writes, and the wrapper is then appended through the formatter.
			if (FClaimedRoles.Count > 0)
			{
				TElXMLDOMElement RolesElement = Document.CreateElementNS(FNamespaceURI, "ClaimedRoles");
				if (Formatter != null)
					Formatter.Push(xresult);

				int I1 = FClaimedRoles.Count - 1;
				int tempI = 0;
				if (tempI <= I1)
				{
					++I1;
					do
					{
						// Each entry's FName is set to ClaimedRole before writing, so the output
						// element name does not depend on the name the entry was created with.
						FClaimedRoles[tempI].FName = "ClaimedRole";
						if (Formatter != null)
							Formatter.AppendElement(RolesElement, FClaimedRoles[tempI], Document);
						else
						{
							TElXMLDOMElement TmpElement = FClaimedRoles[tempI].SaveToXML(Document);
							RolesElement.AppendChild(TmpElement);
						}

						++tempI;
					} while (tempI != I1);
				}

				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(xresult, RolesElement);
				}
				else
					xresult.AppendChild(RolesElement);
			}

			if (FCertifiedRoles.Count > 0)
			{
				TElXMLDOMElement RolesElement = Document.CreateElementNS(FNamespaceURI, "CertifiedRoles");
				if (Formatter != null)
					Formatter.Push(xresult);

				int I1 = FCertifiedRoles.Count - 1;
				int tempI = 0;
				if (tempI <= I1)
				{
					++I1;
					do
					{
						((TElXMLEncapsulatedPKIDataList)FCertifiedRoles)[tempI].FName = "CertifiedRole";
						if (Formatter != null)
							Formatter.AppendElement(RolesElement, ((TElXMLEncapsulatedPKIDataList)FCertifiedRoles)[tempI], Document);
						else
						{
							TElXMLDOMElement TmpElement = ((TElXMLEncapsulatedPKIDataList)FCertifiedRoles)[tempI].SaveToXML(Document);
							RolesElement.AppendChild(TmpElement);
						}

						++tempI;
					} while (tempI != I1);
				}

				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(xresult, RolesElement);
				}
				else
					xresult.AppendChild(RolesElement);
			}

			
			return xresult;
		}

		/// <summary>
		/// Returns the owned list itself; callers add to it directly, and Destroy frees it.
		/// </summary>
		public TElXMLClaimedRolesList ClaimedRoles
		{
			get
			{
				return FClaimedRoles;
			}
		}

		public TElXMLCertifiedRolesList CertifiedRoles
		{
			get
			{
				return FCertifiedRoles;
			}
		}
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public MetaClass() : base()
			{
			}

			new public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLSignerRole);
				}
			}

			public object @new(short AVersion)
			{
				return new TElXMLSignerRole(AVersion);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLSignerRole(AVersion, AName);
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLSignerRole(AVersion, AName, SupportedV141);
			}
		}
	}

}
