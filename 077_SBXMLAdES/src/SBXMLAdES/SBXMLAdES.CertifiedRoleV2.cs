/*
 * Models an XML element, named CertifiedRole unless another name is given, that holds up to two
 * optional children: an X509AttributeCertificate encapsulated PKI data element and an
 * OtherAttributeCertificate any-type element. The property getters create the children on first
 * read, and Clear and Destroy free them, so a null field means the child is absent. LoadFromXML
 * clears the object, checks the element and fills in whichever children the XML has. SaveToXML
 * writes back only the children that are present and not empty. The nested MetaClass is a shared
 * factory that builds instances from a version and a name.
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
	public class TElXMLCertifiedRoleV2 : TElXMLEncapsulatedPKIData
	{
		/// <summary>
		/// Null until the X509AttributeCertificate property is first read, or until Assign or
		/// LoadFromXML fills it; SaveToXML and IsEmpty treat null as absent.
		/// </summary>
		protected internal TElXMLEncapsulatedPKIData FX509AttributeCertificate;
		protected internal TElXMLAnyType FOtherAttributeCertificate;
		/// <summary>
		/// Creates the child with this object's version on the first call, so the property never
		/// returns null even when the loaded XML had no such child.
		/// </summary>
		protected internal TElXMLEncapsulatedPKIData GetX509AttributeCertificate()
		{
			if (FX509AttributeCertificate == null)
				FX509AttributeCertificate = new TElXMLEncapsulatedPKIData(FVersion, "X509AttributeCertificate");

			return FX509AttributeCertificate;
		}

		protected internal TElXMLAnyType GetOtherAttributeCertificate()
		{
			if (FOtherAttributeCertificate == null)
				FOtherAttributeCertificate = new TElXMLAnyType(FVersion, "OtherAttributeCertificate");

			return FOtherAttributeCertificate;
		}

		
		/// <summary>
		/// The shorter constructors default the element name to CertifiedRole and SupportedV141 to
		/// false.
		/// </summary>
		public TElXMLCertifiedRoleV2(short AVersion) : this(AVersion, "CertifiedRole", false) {}
		
		public TElXMLCertifiedRoleV2(short AVersion, string AName) : this(AVersion, AName, false) {}
		
		public TElXMLCertifiedRoleV2(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FX509AttributeCertificate = null;
			FOtherAttributeCertificate = null;
		}
		
		public override void Destroy()
		{
			// Frees both children before the base object; FreeAndNil leaves the fields null, which
			// the getters read as absent.
			object __tempVar__ = FX509AttributeCertificate; SBUtils.__Global.FreeAndNil(ref __tempVar__); FX509AttributeCertificate = (TElXMLEncapsulatedPKIData)__tempVar__;
			object __tempVar__1 = FOtherAttributeCertificate; SBUtils.__Global.FreeAndNil(ref __tempVar__1); FOtherAttributeCertificate = (TElXMLAnyType)__tempVar__1;
			base.Destroy();
		}
		public override void Assign(TElXMLAdESElement Source)
		{
			TElXMLCertifiedRoleV2 __functionResult = this;
			// A source of any other type is rejected with EElXMLAdESError before anything is
			// copied.
			if (!(Source is TElXMLCertifiedRoleV2))
				throw new EElXMLAdESError(726275, "Invalid type cast");

			base.Assign(Source);
			TElXMLCertifiedRoleV2 SourceIntf = Source as TElXMLCertifiedRoleV2;
			// Only children that exist in the source are copied, and they go through the
			// properties so the target child is created first; a child this object already has but
			// the source lacks is left as it is.
			if (SourceIntf.FX509AttributeCertificate != null)
				__functionResult.X509AttributeCertificate.Assign(SourceIntf.FX509AttributeCertificate);

			if (SourceIntf.FOtherAttributeCertificate != null)
				__functionResult.OtherAttributeCertificate.Assign(SourceIntf.FOtherAttributeCertificate);
		}
		
		public override void Clear()
		{
			base.Clear();
			// After the base clear, the children are freed rather than emptied, so a later
			// property read builds fresh ones.
			object __tempVar__ = FX509AttributeCertificate; SBUtils.__Global.FreeAndNil(ref __tempVar__); FX509AttributeCertificate = (TElXMLEncapsulatedPKIData)__tempVar__;
			object __tempVar__1 = FOtherAttributeCertificate; SBUtils.__Global.FreeAndNil(ref __tempVar__1); FOtherAttributeCertificate = (TElXMLAnyType)__tempVar__1;
		}
		
		public override bool IsEmpty()
		{
			// The result is true when each child is either null or reports itself empty; with both
			// fields null the result is true.
			return ((FX509AttributeCertificate != null) ? FX509AttributeCertificate.IsEmpty() : true) && 
				((FOtherAttributeCertificate != null) ? FOtherAttributeCertificate.IsEmpty() : true);
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLCertifiedRoleV2 CertifiedRoleIntf = this;
			// Clear runs before the checks, so even a rejected element leaves this object without
			// its former children.
			Clear();
			if (Element == null)
				throw new EElXMLAdESError(725003, "No XML element available.");

			// The local name is compared without regard to case, but the namespace must equal
			// FNamespaceURI exactly.
			if (!(Element is TElXMLDOMElement) || SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName) || Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError(725009, "Invalid XML element.");

			FXMLElement = Element;
			// Each child is looked up by name in the same namespace; a child that is not found
			// stays null.
			TElXMLDOMElement TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "X509AttributeCertificate", FNamespaceURI);
			if (TmpElement != null)
				CertifiedRoleIntf.X509AttributeCertificate.LoadFromXML(TmpElement);

			TmpElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "OtherAttributeCertificate", FNamespaceURI);
			if (TmpElement != null)
				CertifiedRoleIntf.OtherAttributeCertificate.LoadFromXML(TmpElement);
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError(725002, "No XML document available.");

			TElXMLDOMElement xresult = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = xresult;
			// Absent or empty children are skipped, so an object with neither yields a bare
			// element. With a formatter, the formatter appends the child; otherwise the child's
			// own SaveToXML output is appended directly.
			if (FX509AttributeCertificate != null && !FX509AttributeCertificate.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(xresult, FX509AttributeCertificate, Document);
				else
				{
					TElXMLDOMElement TmpElement = FX509AttributeCertificate.SaveToXML(Document);
					xresult.AppendChild(TmpElement);
				}
			}

			if (FOtherAttributeCertificate != null && !FOtherAttributeCertificate.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(xresult, FOtherAttributeCertificate, Document);
				else
				{
					TElXMLDOMElement TmpElement = FOtherAttributeCertificate.SaveToXML(Document);
					xresult.AppendChild(TmpElement);
				}
			}

			
			return xresult;
		}
		
		public TElXMLEncapsulatedPKIData X509AttributeCertificate
		{
			get
			{
				TElXMLCertifiedRoleV2 __functionResult = this;
				return __functionResult.GetX509AttributeCertificate();
			}
		}

		public TElXMLAnyType OtherAttributeCertificate
		{
			get
			{
				TElXMLCertifiedRoleV2 __functionResult = this;
				return __functionResult.GetOtherAttributeCertificate();
			}
		}
	
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		public class MetaClass : TElXMLEncapsulatedPKIData.MetaClass
		{
			/// <summary>
			/// Single shared instance, built by the static constructor and returned by both
			/// GetMetaClass and Instance.
			/// </summary>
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
					return typeof(TElXMLCertifiedRoleV2);
				}
			}

			/// <summary>
			/// Factory overloads that mirror the three constructors; only the three-argument one
			/// overrides the base factory.
			/// </summary>
			public object @new(short AVersion)
			{
				return new TElXMLCertifiedRoleV2(AVersion);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLCertifiedRoleV2(AVersion, AName);
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLCertifiedRoleV2(AVersion, AName, SupportedV141);
			}
		}
	}

}
