using System;
using SBPublicKeyCrypto;
using SBXMLCore;
using SBXMLDefs;

namespace SBXMLSec
{
	/// <summary>
	/// Holds an elliptic-curve public key from a KeyValue/ECKeyValue element (XML Signature 1.1):
	/// the named curve by OID URN and the public point.
	/// </summary>
	public class TElXMLKeyInfoECData : TElXMLKeyInfoAsymmetricData
	{
		protected internal TElECKeyMaterial FECKeyMaterial;

		const string DSig11NS = "http://www.w3.org/2009/xmldsig11#";

		protected internal override void LoadFromXML(TElXMLDOMNode Element)
		{
			if (Element == null)
				throw new EElXMLError(725003, "No XML element available.");
			if (!(Element is TElXMLDOMElement) || Element.LocalName != "KeyValue")
				throw new EElXMLError(725009, "Invalid XML element.");
			TElXMLDOMElement ValueElement = SBXMLUtils.__Global.FindChildElement(Element as TElXMLDOMElement, "ECKeyValue", DSig11NS, "dsig11")
				?? SBXMLUtils.__Global.FindChildElement(Element as TElXMLDOMElement, "ECDSAKeyValue", DSig11NS, "dsig11");
			if (ValueElement == null)
				throw new EElXMLError(725010, "XML element '{0}' not found.", "ECKeyValue");
			TElXMLDOMElement Curve = SBXMLUtils.__Global.FindChildElement(ValueElement, "NamedCurve", ValueElement.NamespaceURI, ValueElement.Prefix);
			TElXMLDOMElement Point = SBXMLUtils.__Global.FindChildElement(ValueElement, "PublicKey", ValueElement.NamespaceURI, ValueElement.Prefix);
			if (Curve == null || Point == null)
				throw new EElXMLError(725009, "Invalid XML element.");
			string URI = Curve.GetAttribute("URI");
			if (URI.StartsWith("urn:oid:", StringComparison.OrdinalIgnoreCase))
				URI = URI.Substring(8);
			int CurveID = SBCryptoProvBuiltInPKI.TElBuiltInECCryptoKey.CurveByOID(SBStrUtils.__Global.StrToOID(URI));
			if (CurveID == 0)
				throw new EElPublicKeyCryptoError(725761, "Invalid public key");
			FECKeyMaterial.Curve = CurveID;
			FECKeyMaterial.Q = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Point));
		}

		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)
		{
			if (Document == null)
				throw new EElXMLError(725002, "No XML document available.");
			TElXMLDOMElement KeyValNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");
			TElXMLDOMElement ValueNode = Document.CreateElementNS(DSig11NS, "dsig11:ECKeyValue");
			TElXMLDOMElement Child = Document.CreateElementNS(DSig11NS, "dsig11:NamedCurve");
			Child.SetAttribute("URI", "urn:oid:" + SBStrUtils.__Global.OIDToStr(SBCryptoProvBuiltInPKI.TElBuiltInECCryptoKey.CurveOID(FECKeyMaterial.Curve)));
			ValueNode.AppendChild(Child);
			Child = Document.CreateElementNS(DSig11NS, "dsig11:PublicKey");
			SBXMLUtils.__Global.AddTextToXMLElement(SBXMLUtils.__Global.ConvertToBase64String(FECKeyMaterial.Q), Child);
			ValueNode.AppendChild(Child);
			KeyValNode.AppendChild(ValueNode);
			return KeyValNode;
		}

		public TElXMLKeyInfoECData(bool OwnResources) : base(OwnResources)
		{
			FECKeyMaterial = new TElECKeyMaterial();
		}

		public TElXMLKeyInfoECData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			FECKeyMaterial = new TElECKeyMaterial(Manager, Prov);
		}

		public override void Destroy()
		{
			object tmpObject = FECKeyMaterial;
			SBUtils.__Global.FreeAndNil(ref tmpObject);
			FECKeyMaterial = null;
			base.Destroy();
		}

		public TElECKeyMaterial ECKeyMaterial
		{
			get { return FECKeyMaterial; }
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public new class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();
			public static new MetaClass Instance
			{
				get { return fInstance; }
			}
			public override Type ActualType
			{
				get { return typeof(TElXMLKeyInfoECData); }
			}
			public override object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoECData(OwnResources);
			}
			public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoECData(AOwnResources, Manager, Prov);
			}
		}
	}
}
