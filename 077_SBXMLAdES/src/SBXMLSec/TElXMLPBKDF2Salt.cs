/*
 * Holds a salt as raw bytes and maps it to and from an xenc11 Salt element. The salt travels in a
 * Specified child element as Base64 text. LoadFromXML decodes that child's text into FSpecified,
 * SaveToXML encodes it back, and the Specified property lets callers set the bytes directly.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;
using SBXMLDefs;
using SBXMLUtils;
using SBStrUtils;
using SBUtils;
using SBCustomCertStorage;
using SBPEM;
using System.Security.Cryptography.X509Certificates;
using SBHashFunction;
using SBRandom;
using SBRSA;
using SBASN1Tree;
using SBASN1;
using SBDSA;
using SBCustomCertStorage;
using SBPublicKeyCrypto;
using SBConstants;
using SBX509;
using SBX509Ext;
using SBMessages;
using SBCryptoProv;
using SBConstants;
using SBOCSPCommon;
using SBOCSPClient;
using SBX509Ext;
using SBSymmetricCrypto;
using SBXMLCore;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Runtime.Versioning;
using System.Runtime.ExceptionServices;

namespace SBXMLSec
{
	#pragma warning disable 1591, 1573, 1572, 3021

	public class TElXMLPBKDF2Salt : TElXMLCustomElement
	{

		protected byte[] FSpecified;

		public TElXMLPBKDF2Salt() : base() {
			FSpecified = SBUtils.__Global.EmptyArray();
		}

		public override void Destroy()  {
			SBUtils.__Global.ReleaseArray(ref FSpecified);
			base.Destroy();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)  {
			if (Element == null)
			{
				throw new EElXMLError(725003, "No XML element available.");
			}
			// Since && binds tighter than ||, the element is accepted when its local name is Salt
			// and either its namespace or its prefix is xenc11.
			if (Element.LocalName != "Salt" || Element.NamespaceURI != "http://www.w3.org/2009/xmlenc11#" && Element.Prefix != "xenc11")
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			TElXMLDOMElement SpecifiedElement;
			// A Salt element without a Specified child throws; no other salt form is read.
			SpecifiedElement = SBXMLUtils.__Global.FindElementByName(Element, "Specified", "http://www.w3.org/2009/xmlenc11#");
			if (SpecifiedElement != null)
			{
				String S;
				S = SpecifiedElement.TextContent;
				FSpecified = SBEncoding.__Global.Base64DecodeArray(S);
			}
			else
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)  {
			if (Document == null)
			{
				throw new EElXMLError(725002, "No XML document available.");
			}
			TElXMLDOMElement Result, SaltElement;
			Result = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#", "Salt");
			// Only a non-empty salt can be saved. A null or empty FSpecified throws instead of
			// producing a Salt element with no content.
			if (FSpecified != null && FSpecified.Length > 0)
			{
				SaltElement = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#", "Specified");
				SaltElement.TextContent = SBEncoding.__Global.Base64EncodeArray(FSpecified, false);
				Result.AppendChild(SaltElement);
			}
			else
			{
				throw new EElXMLError(725003, "No XML element available.");
			}
			return Result;
		}

		public byte[] Specified
		{
			get
			{
				return FSpecified;
			}

			set
			{
				FSpecified = value;
			}
		}
	}

	#pragma warning restore 1591, 1573, 1572, 3021
}
