using System;
using SBXMLCore;
using SBOfficeCommon;
using static SBXMLUtils.__Global;

namespace SBOfficeXMLCore
{
	/// <summary>The dataIntegrity element of an agile encryption descriptor: the encrypted HMAC key and value.</summary>
	public class TElOfficeXMLDataIntegrity : TElXMLCustomElement
	{
		private const string EncryptionNamespace = "http://schemas.microsoft.com/office/2006/encryption";

		public byte[] EncryptedHmacKey = new byte[0];
		public byte[] EncryptedHmacValue = new byte[0];

		public override void Clear()
		{
			base.Clear();
			EncryptedHmacKey = new byte[0];
			EncryptedHmacValue = new byte[0];
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null || Element.LocalName != "dataIntegrity" || Element.NamespaceURI != EncryptionNamespace)
				throw new EElOfficeXMLParseError(734210, "Invalid XML element");
			FXMLElement = Element;
			EncryptedHmacKey = ConvertFromBase64String(Element.get_AttribStrings("encryptedHmacKey"));
			EncryptedHmacValue = ConvertFromBase64String(Element.get_AttribStrings("encryptedHmacValue"));
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElOfficeXMLError(734212, "No XML document available");
			TElXMLDOMElement Element = Document.CreateElementNS(EncryptionNamespace, "dataIntegrity");
			FXMLElement = Element;
			Element.set_AttribStrings("encryptedHmacKey", ConvertToBase64String(EncryptedHmacKey));
			Element.set_AttribStrings("encryptedHmacValue", ConvertToBase64String(EncryptedHmacValue));
			return Element;
		}
	}
}
