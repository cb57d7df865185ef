using System;
using SBXMLCore;
using SBOfficeCommon;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBXMLUtils.__Global;

namespace SBOfficeXMLCore
{
	/// <summary>The keyData element of an agile encryption descriptor: the data cipher, hash and salt.</summary>
	public class TElOfficeXMLKeyData : TElXMLCustomElement
	{
		private const string EncryptionNamespace = "http://schemas.microsoft.com/office/2006/encryption";

		public int SaltSize, BlockSize, KeyBits, HashSize;
		public string CipherAlgorithm = "", CipherChaining = "", HashAlgorithm = "";
		public byte[] SaltValue = new byte[0];

		public override void Clear()
		{
			base.Clear();
			SaltSize = BlockSize = KeyBits = HashSize = 0;
			CipherAlgorithm = CipherChaining = HashAlgorithm = "";
			SaltValue = new byte[0];
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null || Element.LocalName != "keyData" || Element.NamespaceURI != EncryptionNamespace)
				throw new EElOfficeXMLParseError(734210, "Invalid XML element");
			FXMLElement = Element;
			SaltSize = StrToIntDef(Element.get_AttribStrings("saltSize"), 0);
			BlockSize = StrToIntDef(Element.get_AttribStrings("blockSize"), 0);
			KeyBits = StrToIntDef(Element.get_AttribStrings("keyBits"), 0);
			HashSize = StrToIntDef(Element.get_AttribStrings("hashSize"), 0);
			CipherAlgorithm = Element.get_AttribStrings("cipherAlgorithm");
			CipherChaining = Element.get_AttribStrings("cipherChaining");
			HashAlgorithm = Element.get_AttribStrings("hashAlgorithm");
			SaltValue = ConvertFromBase64String(Element.get_AttribStrings("saltValue"));
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElOfficeXMLError(734212, "No XML document available");
			TElXMLDOMElement Element = Document.CreateElementNS(EncryptionNamespace, "keyData");
			FXMLElement = Element;
			Element.set_AttribStrings("saltSize", IntToStr(SaltSize));
			Element.set_AttribStrings("blockSize", IntToStr(BlockSize));
			Element.set_AttribStrings("keyBits", IntToStr(KeyBits));
			Element.set_AttribStrings("hashSize", IntToStr(HashSize));
			Element.set_AttribStrings("cipherAlgorithm", CipherAlgorithm);
			Element.set_AttribStrings("cipherChaining", CipherChaining);
			Element.set_AttribStrings("hashAlgorithm", HashAlgorithm);
			Element.set_AttribStrings("saltValue", ConvertToBase64String(SaltValue));
			return Element;
		}
	}
}
