using System;
using SBPublicKeyCrypto;
using SBXMLCore;
using SBXMLDefs;

namespace SBXMLSec
{
	/// <summary>
	/// Holds a GOST R 34.10-2001 public key from a KeyValue/GOSTKeyValue element: the encoded
	/// public key taken from the key material (Update) and written as PublicKey.
	/// </summary>
	public class TElXMLKeyInfoGOST2001Data : TElXMLKeyInfoAsymmetricData
	{
		protected internal TElPublicKeyMaterial FGOST2001KeyMaterial;
		protected internal byte[] FPublicKey;

		const string GOSTNS = "urn:ietf:params:xml:ns:cpxmlsec";

		protected internal override void LoadFromXML(TElXMLDOMNode Element)
		{
			SBUtils.__Global.SetLength(ref FPublicKey, 0);
			if (Element == null)
				throw new EElXMLError(725003, "No XML element available.");
			if (!(Element is TElXMLDOMElement) || Element.LocalName != "KeyValue")
				throw new EElXMLError(725009, "Invalid XML element.");
			TElXMLDOMElement ValueElement = SBXMLUtils.__Global.FindChildElement(Element as TElXMLDOMElement, "GOSTKeyValue", GOSTNS, "");
			if (ValueElement == null)
				throw new EElXMLError(725010, "XML element '{0}' not found.", "GOSTKeyValue");
			TElXMLDOMElement Key = SBXMLUtils.__Global.FindChildElement(ValueElement, "PublicKey", ValueElement.NamespaceURI, ValueElement.Prefix);
			if (Key == null)
				throw new EElXMLError(725009, "Invalid XML element.");
			FPublicKey = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Key));
			FGOST2001KeyMaterial.LoadPublic(FPublicKey, 0, FPublicKey.Length);
		}

		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)
		{
			if (Document == null)
				throw new EElXMLError(725002, "No XML document available.");
			TElXMLDOMElement KeyValNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");
			TElXMLDOMElement ValueNode = Document.CreateElementNS(GOSTNS, "GOSTKeyValue");
			TElXMLDOMElement Child = Document.CreateElementNS(GOSTNS, "PublicKey");
			SBXMLUtils.__Global.AddTextToXMLElement(SBXMLUtils.__Global.ConvertToBase64String(FPublicKey), Child);
			ValueNode.AppendChild(Child);
			KeyValNode.AppendChild(ValueNode);
			return KeyValNode;
		}

		public TElXMLKeyInfoGOST2001Data(bool OwnResources) : base(OwnResources)
		{
			FGOST2001KeyMaterial = new TElPublicKeyMaterial();
		}

		public TElXMLKeyInfoGOST2001Data(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			FGOST2001KeyMaterial = new TElPublicKeyMaterial(Prov);
		}

		public override void Destroy()
		{
			object tmpObject = FGOST2001KeyMaterial;
			SBUtils.__Global.FreeAndNil(ref tmpObject);
			FGOST2001KeyMaterial = null;
			base.Destroy();
		}

		/// <summary>
		/// Takes the public key out of the key material so SaveToXML writes it.
		/// </summary>
		public void Update()
		{
			int Size = 0;
			FGOST2001KeyMaterial.SavePublic(ref FPublicKey, 0, ref Size);
			SBUtils.__Global.SetLength(ref FPublicKey, Size);
			FGOST2001KeyMaterial.SavePublic(ref FPublicKey, 0, ref Size);
		}

		public TElPublicKeyMaterial GOST2001KeyMaterial
		{
			get { return FGOST2001KeyMaterial; }
		}

		public byte[] PublicKey
		{
			get { return FPublicKey; }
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
				get { return typeof(TElXMLKeyInfoGOST2001Data); }
			}
			public override object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoGOST2001Data(OwnResources);
			}
			public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoGOST2001Data(AOwnResources, Manager, Prov);
			}
		}
	}
}
